/*
 * Drives a creature that wanders diagonally at a fixed speed and bounces off tile-map walls. The
 * constructor picks one of four diagonal headings and fetches a block-breaking weapon. Each
 * update, while the creature is alive and unpaused, it damages nearby tiles if address-glitched,
 * moves through rectangle physics, reflects velocity on blocked axes and flips the sprite to match
 * its horizontal direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    class THSpiru : THCreature 
    {
        static private float SPEED = 0.6f;
        /// <summary>
        /// Fetched once in the constructor and used only to damage tiles while the creature is
        /// address-glitched.
        /// </summary>
        THWeapon mWeapon;
        public THSpiru(ContentManager content, THCreatureData creatureData, Vector2 position, String animName)
            : base(content, creatureData, position)
        {
            // Start up idle
            mSprite.PlayAnimation(animName, true);

            // Position
            mPosition = position;
            mSprite.SetPosition(position);

            // Velocity
            switch (mRandom.Next(0, 4))
            {
                // Random.Next(0, 4) yields 0 to 3, so every case is reached and each start heading
                // has magnitude SPEED on both axes; case 1, for example, gives (0.6, -0.6).
                case 0:
                    mVelocity = new Vector2(SPEED, SPEED);
                    break;
                case 1:
                    mVelocity = new Vector2(SPEED, -SPEED);
                    break;
                case 2:
                    mVelocity = new Vector2(-SPEED, SPEED);
                    break;
                case 3:
                    mVelocity = new Vector2(-SPEED, -SPEED);
                    break;
            }

            // initial facing is left
            mFacing = THFacingDirs.Left;

            // extract weapons
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SpiruBlockBreaker");
        }
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // Check if glitched, if so then lets break blocks if we need to
                if (IsGlitched(THGlitchType.ADDRESS) && ! ThroughputGlitched())
                {
                    // Destroy any blocks our weapon is colliding with
                    THCollidable weaponCollisionBounds = mSprite.GetWorldCollisionBounds();
                    // The sprite's world collision bounds, with the radius set to 12, serve as the
                    // weapon's damage area for this frame.
                    weaponCollisionBounds.SetRadius(12.0f);
                    mWeapon.DamageTilesInBounds(weaponCollisionBounds); 
                }

                // update  my position
                bool collided = false;
                THCollisionResults cResults;
                // The physics result carries the corrected position, the blocked directions and an
                // adjusted velocity; the corrected position is adopted whether or not a hit
                // occurred.
                collided = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                               mPosition,
                                                               mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                                                               this.mVelocity,
                                                               elapsedFrames,
                                                               false, 
                                                               out cResults);
                this.mPosition = cResults.mNewPosition;

                // On a hit each blocked axis is reflected instead of taking the physics velocity,
                // so (0.6, -0.6) into a right wall becomes (-0.6, -0.6), and a corner hit flips
                // both axes.
                if (collided)
                {
                    // set new cardinal velocity
                    if ((cResults.mCollisionDirs & THCollisionDirs.Right) != 0)
                    {
                        this.mVelocity.X = -this.mVelocity.X;
                    }
                    else if ((cResults.mCollisionDirs & THCollisionDirs.Left) != 0)
                    {
                        this.mVelocity.X = -this.mVelocity.X;
                    }
                    if ((cResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                    {
                        this.mVelocity.Y = -this.mVelocity.Y;
                    }
                    else if ((cResults.mCollisionDirs & THCollisionDirs.Top) != 0)
                    {
                        this.mVelocity.Y = -this.mVelocity.Y;
                    }
                }
                else
                {
                    this.mVelocity = cResults.mNewVelocity;
                }
                // The flip follows the sign of the horizontal velocity, so the sprite turns on the
                // same frame as a bounce.
                if (this.mVelocity.X < 0)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }

                // set up sprite 
                mSprite.SetPosition(mPosition);
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
