/*
 * A Cortant walks horizontally at a fixed speed in the direction chosen at creation. It is killed
 * once it is more than 16 pixels from its spawn point and both edges of its collision box sit in
 * impassable tiles. The factory delegate turns the map's horizontal flip into the facing. The
 * update writes the position back to the sprite only after the wall test.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

#endregion

namespace WelveRex
{
    [THFactory(typeof(THCortant))]
    class THCortant : THCreature
    {
        // Constants

        private static float SPEED = 2.0f;

        // Instance Members

        private Vector2 mSpawnPosition;

        // Factory

        public static void AddToFactory()
        {
            // Registers Create under the name that the spawner asks the creature factory for.
            THCreatureFactory.AddDelegate("Cortant", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject /* optional */, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            // The map object and the vertical flip are ignored.
            return new THCortant(content, creatureData, position, flipH);
        }

        // Core

        public THCortant(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH)
            : base(content, creatureData, position)
        {
            // The base sprite faces left, so only a right-facing Cortant needs the horizontal
            // flip.
            if(flipH)
            {
                mFacing = THFacingDirs.Right;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally); // base sprite faces Left
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }

            mPosition = position;
            // The spawn point is kept for the minimum-travel check in UpdateInternal.
            mSpawnPosition = position;
            mSprite.PlayAnimation("CortantIdle", true);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // Update 
                if(mFacing == THFacingDirs.Left)
                {
                    mVelocity.X = -SPEED;
                }
                else
                {
                    mVelocity.X = SPEED;
                }

                // Only X is set here; Y velocity keeps whatever value the base state holds.
                mPosition += mVelocity * elapsedFrames;

                Vector2 gridCheck1, gridCheck2;
                // The check points are the leading and trailing edges of the collision bounds,
                // both at the creature's current Y.
                if(mFacing == THFacingDirs.Left)
                {
                    gridCheck1 = new Vector2(mSprite.GetWorldCollisionBounds().GetLeft(), mPosition.Y);
                    gridCheck2 = new Vector2(mSprite.GetWorldCollisionBounds().GetRight(), mPosition.Y);
                }
                else
                {
                    gridCheck1 = new Vector2(mSprite.GetWorldCollisionBounds().GetRight(), mPosition.Y); 
                    gridCheck2 = new Vector2(mSprite.GetWorldCollisionBounds().GetLeft(), mPosition.Y);
                }

                // Requiring both edges to be blocked means the whole box has entered solid tiles,
                // not just touched them. The 16-pixel margin stops the test from firing until the
                // Cortant has moved away from its spawn point. At 2 pixels per frame, the margin
                // is first exceeded on the ninth frame of movement.
                if (Math.Abs(mPosition.X - mSpawnPosition.X) > 16
                        && !THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(gridCheck1)
                        && !THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(gridCheck2))
                {
                    SetDead();
                }

                mSprite.SetPosition(mPosition);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
