using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// A doorway between an area and one of its secret areas, built from a SecretWorldEntrance
    /// map object (or a chosen "SecretWorlds" object). Wall names the wall it sits in; the hero
    /// comes out on the opposite side. DestinationDoor and DestinationRoom name the entrance at
    /// the other end.
    /// </summary>
    class THSecretWorldEntrance : THGameObject
    {
        /// <summary>
        /// Depth, in pixels, of the strip along the wall that the hero must reach to pass.
        /// </summary>
        const float PASS_DEPTH = 2 * THTileSet.TILE_SIZE;

        THMapObject mMapObject;
        THCollidable mDoorBounds;
        THCollisionDirs mWall;

        public THSecretWorldEntrance(THMapObject mapObject)
            : base(new Vector2(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels))
        {
            mMapObject = mapObject;
            mDoorBounds = new THCollidable(new RectangleF(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels, mapObject.mObjectData.mWidthPixels, mapObject.mObjectData.mHeightPixels));
            mWall = (THCollisionDirs)Enum.Parse(typeof(THCollisionDirs), mapObject.GetProperty("Wall"), true);
        }

        public string GetName()
        {
            return mMapObject.mName;
        }

        public THMapObject GetMapObject()
        {
            return mMapObject;
        }

        public THCollidable GetDoorBounds()
        {
            return mDoorBounds;
        }

        public THCollisionDirs GetWall()
        {
            return mWall;
        }

        /// <summary>
        /// The side the hero leaves by: the opposite of the wall.
        /// </summary>
        public THCollisionDirs GetOpeningDir()
        {
            switch (mWall)
            {
                case THCollisionDirs.Left: return THCollisionDirs.Right;
                case THCollisionDirs.Right: return THCollisionDirs.Left;
                case THCollisionDirs.Top: return THCollisionDirs.Bottom;
                case THCollisionDirs.Bottom: return THCollisionDirs.Top;
            }

            return THCollisionDirs.None;
        }

        /// <summary>
        /// True when the hero's bounds reach the strip of the doorway that lies deepest in the
        /// wall (the whole doorway when it is shallower than the strip).
        /// </summary>
        internal bool Entered(THHero hero)
        {
            RectangleF strip = mDoorBounds.CreateBoundingRect();
            switch (mWall)
            {
                case THCollisionDirs.Left:
                    strip.Width = Math.Min(strip.Width, PASS_DEPTH);
                    break;
                case THCollisionDirs.Right:
                    strip.X = strip.Right - Math.Min(strip.Width, PASS_DEPTH);
                    strip.Width = Math.Min(strip.Width, PASS_DEPTH);
                    break;
                case THCollisionDirs.Top:
                    strip.Height = Math.Min(strip.Height, PASS_DEPTH);
                    break;
                case THCollisionDirs.Bottom:
                    strip.Y = strip.Bottom - Math.Min(strip.Height, PASS_DEPTH);
                    strip.Height = Math.Min(strip.Height, PASS_DEPTH);
                    break;
            }

            return strip.Intersects(hero.GetWorldCollisionBounds().CreateBoundingRect());
        }
    }
}
