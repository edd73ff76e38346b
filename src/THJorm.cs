/*
 * Drives a crawler that moves around tile surfaces, with the sprite rotated to match the face it
 * clings to: floor, either wall, or ceiling. Two factory names create it with different step
 * sizes. It moves one step of mSpeed only when its crawl animation finishes, then restarts the
 * animation. The step is therefore a distance per animation cycle, not per frame. After each step
 * it probes ahead of the surface it is attached to. If the surface ended, it casts a ray to wrap
 * around the outer corner. If a wall blocks the way ahead, it casts a ray to climb onto it. A turn
 * changes mVelocity, mAttachedDir and mMovingDir together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class JormFlags
    {
        public const float MINIMUM_Z = 16;
    }

    [THFactory(typeof(THJorm))]
    class THJorm : THCreature
    {
        const float OFFSET_TEST = 2;

        public JormMovingDirs mMovingDir = JormMovingDirs.Left;
        public THCollisionDirs mAttachedDir = THCollisionDirs.Bottom;

        /// <summary>
        /// Step length per finished crawl animation, not per frame. Jorm uses 19 and Jormite uses
        /// 6.
        /// </summary>
        public float mSpeed = 19;

        /// <summary>
        /// Prefix for the animation names, so both kinds share this code and differ only in art and
        /// speed.
        /// </summary>
        string mBaseName;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Jorm", CreateJorm);
            THCreatureFactory.AddDelegate("Jormite", CreateJormite);
        }

        public static THCreature CreateJorm(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            THJorm jorm = new THJorm(content, creatureData, position, "Jorm", 19);

            return jorm;
        }

        public static THCreature CreateJormite(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            THJorm jormite = new THJorm(content, creatureData, position, "Jormite", 6);

            return jormite;
        }

        public THJorm(ContentManager content, THCreatureData creatureData, Vector2 position, String baseName, float speed)
            : base(content, creatureData, position)
        {
            mBaseName = baseName;
            mSpeed = speed;

            mSprite.PlayAnimation(baseName + "Crawl", true);
            mSprite.SetLockToBeat(false);
            // Offsets the start frame by creature index, so neighbouring crawlers step on
            // different ticks.
            mSprite.SetFrameIndex(mCreatureIndex % 4);

            // Converts to 16-unit tile coordinates, using the point just above the spawn position.
            // For example, (40, 64) becomes tile (2, 3).
            Vector2 tilePos = new Vector2((float)Math.Floor(position.X / 16f),
                (float)Math.Floor((position.Y - 1) / 16f));

            // Checks the neighbour tiles in a fixed order: left, right, above, and otherwise the
            // floor. With tile (2, 3) and a solid left neighbour, X snaps to 32 and the crawler
            // heads down the wall.
            if (THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X - 1, tilePos.Y)) == false)
            {
                Attach(THCollisionDirs.Left);
                mPosition.X = tilePos.X * 16f;
                mPosition.Y -= 8;
                mMovingDir = JormMovingDirs.DOWN;
                mVelocity.Y = mSpeed;
            }
            else if (THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X + 1, tilePos.Y)) == false)
            {
                // With tile (2, 3), X snaps to 48, the right edge of the tile, and the crawler
                // heads up the wall.
                Attach(THCollisionDirs.Right);
                mPosition.X = (tilePos.X + 1) * 16f;
                mPosition.Y -= 8;
                mMovingDir = JormMovingDirs.UP;
                mVelocity.Y = -mSpeed;
            }
            else if (THGame.GetGameplay().GetCurrentTileMap().GetTilePassable(new Vector2(tilePos.X, tilePos.Y - 1)) == false)
            {
                // Snaps Y to the top of the spawn tile, for example 3 × 16 = 48, and the crawler
                // walks left along the ceiling.
                mPosition.Y = tilePos.Y * 16f;
                Attach(THCollisionDirs.Top);
                mMovingDir = JormMovingDirs.Left;
                mVelocity.X = -mSpeed;
            }
            else
            {
                // The fallback is the floor, moving right, with the position left as given.
                Attach(THCollisionDirs.Bottom);
                mMovingDir = JormMovingDirs.Right;
                mVelocity.X = mSpeed;
            }

            mSprite.SetPosition(position);
        }

        /// <summary>
        /// Sets the sprite rotation for the face the crawler clings to: 0° on the floor, 90° on a
        /// left wall, 270° on a right wall, and 180° on the ceiling. Any other direction leaves the
        /// angle unchanged but still records it.
        /// </summary>
        internal void Attach(THCollisionDirs AttachDir)
        {
            switch (AttachDir)
            {
                case THCollisionDirs.Bottom:
                    mSprite.SetAngle(THUtil.DegreesToRadians(0));
                    break;

                case THCollisionDirs.Left:
                    mSprite.SetAngle(THUtil.DegreesToRadians(90));
                    break;

                case THCollisionDirs.Right:
                    mSprite.SetAngle(THUtil.DegreesToRadians(270));
                    break;

                case THCollisionDirs.Top:
                    mSprite.SetAngle(THUtil.DegreesToRadians(180));
                    break;

                default:
                    break;
            }

            mAttachedDir = AttachDir;
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        bool PointPassable(Vector2 point)
        {
            return THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(point);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Waiting for IsFinished makes each move happen once per crawl animation cycle, and
            // mVelocity is added without elapsedFrames for the same reason.
            if (mIsAlive == true && mPaused == false && mDamageStunFrames == 0 && mSprite.IsFinished() == true)
            {
                mPosition = mPosition + mVelocity;

                mSprite.PlayAnimation(mBaseName + "Crawl", true);
                mSprite.RestartAnimation();

                THCollidable bounds = GetWorldCollisionBounds();
                RectangleF rect = bounds.CreateBoundingRect();

                if (mGlitchTypes != 0)
                {
                    // Jorm is unique in that it has no collision to move it along levels, 
                    // thus it has no 'hurt the sides' mechanic; instead we just hurt the surrounding area

                    bounds.mCenter = bounds.mCenter + mVelocity;
                    mMeleeWeapon.DamageTilesInBounds(bounds);
                }

                // Check for collision out of bounds
                THCollisionResults collisionResults = new THCollisionResults(mPosition, mVelocity, elapsedFrames, THCollisionDirs.None);

                if (mAttachedDir == THCollisionDirs.Bottom)
                {
                    // On the floor moving right, this probes just ahead and below. An open point
                    // there means the floor ended, so a ray is cast back left along that row to
                    // find the edge, and the crawler wraps down the far side with the wall on its
                    // left.
                    if (PointPassable(new Vector2(mPosition.X + 2, mPosition.Y + 1)) == true)
                    {
                        Vector2 start = new Vector2(mPosition.X + 2, mPosition.Y + 1);
                        Vector2 pointTest = new Vector2(rect.Left - mSpeed, start.Y);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            true, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = 0;
                            mVelocity.Y = mSpeed;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.X = THUtil.Round(mPosition.X, 16f); // Snap to grid
                            Attach(THCollisionDirs.Left);
                            mMovingDir = JormMovingDirs.DOWN;
                        }
                    }
                    else
                    {
                        // The floor continues, so this casts forward at roughly mid-body height,
                        // half the width minus 1 above the feet. A hit means a wall is ahead, and
                        // the crawler climbs it with the wall on its right, moving up.
                        Vector2 start = new Vector2(mPosition.X, mPosition.Y - (rect.Width / 2 - 1));
                        Vector2 pointTest = new Vector2(rect.Right + mSpeed, start.Y);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            false, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = 0;
                            mVelocity.Y = -mSpeed;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.X = THUtil.Round(mPosition.X, 16f); // Snap to grid
                            Attach(THCollisionDirs.Right);
                            mMovingDir = JormMovingDirs.UP;
                        }
                    }
                }
                else if (mAttachedDir == THCollisionDirs.Left)
                {
                    // On a left wall moving down, this probes just left and below. An open point
                    // means the wall ended, so a ray is cast upward to find the wall's underside,
                    // and the crawler turns to move left along it as a ceiling.
                    if (PointPassable(new Vector2(mPosition.X - 1, mPosition.Y + 2)) == true)
                    {
                        Vector2 start = new Vector2(mPosition.X - 1, mPosition.Y + 2);
                        Vector2 pointTest = new Vector2(start.X, rect.Top - mSpeed);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            true, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = -mSpeed;
                            mVelocity.Y = 0;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.Y = THUtil.Round(mPosition.Y, 16f); // Snap to grid
                            Attach(THCollisionDirs.Top);
                            mMovingDir = JormMovingDirs.Left;
                        }
                    }
                    else
                    {
                        // The wall continues, so this casts downward from a point about half the
                        // height out from the wall. A hit means floor ahead, and the crawler lands
                        // on it, moving right.
                        Vector2 start = new Vector2(mPosition.X + (rect.Height / 2 - 1), mPosition.Y);
                        Vector2 pointTest = new Vector2(start.X, rect.Bottom + mSpeed);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            false, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = mSpeed;
                            mVelocity.Y = 0;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.Y = THUtil.Round(mPosition.Y, 16f); // Snap to grid
                            Attach(THCollisionDirs.Bottom);
                            mMovingDir = JormMovingDirs.Right;
                        }
                    }
                }
                else if (mAttachedDir == THCollisionDirs.Top)
                {
                    // On the ceiling moving left, this probes just ahead and above. An open point
                    // means the ceiling ended, so a ray is cast right along that row, and the
                    // crawler wraps up the edge with the wall on its right, moving up.
                    if (PointPassable(new Vector2(mPosition.X - 2, mPosition.Y - 1)) == true)
                    {
                        Vector2 start = new Vector2(mPosition.X - 2, mPosition.Y - 1);
                        Vector2 pointTest = new Vector2(rect.Right + mSpeed, start.Y);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            true, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = 0;
                            mVelocity.Y = -mSpeed;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.X = THUtil.Round(mPosition.X, 16f); // Snap to grid
                            Attach(THCollisionDirs.Right);
                            mMovingDir = JormMovingDirs.UP;
                        }
                    }
                    else
                    {
                        // The ceiling continues, so this casts left from about half the width
                        // below the ceiling. A hit means a wall ahead, and the crawler goes down
                        // it with the wall on its left.
                        Vector2 start = new Vector2(mPosition.X, mPosition.Y + (rect.Width / 2 - 1));
                        Vector2 pointTest = new Vector2(rect.Left - mSpeed, start.Y);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            false, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = 0;
                            mVelocity.Y = mSpeed;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.X = THUtil.Round(mPosition.X, 16f); // Snap to grid
                            Attach(THCollisionDirs.Left);
                            mMovingDir = JormMovingDirs.DOWN;
                        }
                    }
                }
                else if (mAttachedDir == THCollisionDirs.Right)
                {
                    // On a right wall moving up, this probes just right and above. An open point
                    // means the wall ended, so a ray is cast downward to find its top, and the
                    // crawler steps onto it as a floor, moving right.
                    if (PointPassable(new Vector2(mPosition.X + 1, mPosition.Y - 2)) == true)
                    {
                        Vector2 start = new Vector2(mPosition.X + 1, mPosition.Y - 2);
                        Vector2 pointTest = new Vector2(start.X, rect.Bottom + mSpeed);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            true, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = mSpeed;
                            mVelocity.Y = 0;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.Y = THUtil.Round(mPosition.Y, 16f); // Snap to grid
                            Attach(THCollisionDirs.Bottom);
                            mMovingDir = JormMovingDirs.Right;
                        }
                    }
                    else
                    {
                        // The wall continues, so this casts upward from about half the height out
                        // from the wall. A hit means a ceiling ahead, and the crawler moves left
                        // along it.
                        Vector2 start = new Vector2(mPosition.X - (rect.Height / 2 - 1), mPosition.Y);
                        Vector2 pointTest = new Vector2(start.X, rect.Top - mSpeed);

                        THRay ray = new THRay(start, pointTest);
                        if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(),
                            false, true, false, 0x0, ref collisionResults) == true)
                        {
                            mVelocity.X = -mSpeed;
                            mVelocity.Y = 0;
                            mPosition = collisionResults.mCollisionPos;
                            mPosition.Y = THUtil.Round(mPosition.Y, 16f); // Snap to grid
                            Attach(THCollisionDirs.Top);
                            mMovingDir = JormMovingDirs.Left;
                        }
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
