/*
 * Runs a rolling hazard that falls under gravity, then rolls along the ground in a direction
 * picked at random on creation. A floor hit while falling calls EnterRoll; while rolling, it dies
 * on reaching a solid tile ahead and drops back to falling when ElevateToTerrain finds no ground.
 * Landing, roll and death sounds play only when the hero is within 480 pixels, and leaving the
 * room's pixel bounds calls Die.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THNrok : THCreature
    {
        const float ROLL_SPEED = 2.0f;
        const float GRAVITY = 0.5f;
        const float MAX_FALL_SPEED = 5.0f;
        const float ROLL_REPEAT_TICKS = 30.0f;

        /// <summary>
        /// The constructor never sets this, so every Nrok starts in FALL, the enum's default value.
        /// </summary>
        THNrokState mState;
        THSoundEffect mDeathSound;
        THSoundEffect mLandSound;
        THSoundEffect mRollSound;
        /// <summary>
        /// Countdown between repeats of the roll sound while rolling.
        /// </summary>
        float mSoundTicks;

        private enum THNrokState
        {
            FALL,
            ROLL
        };

        public THNrok(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mPosition = position;
            mSprite.SetPosition(position);
            mSprite.PlayAnimation("NrokRoll", true);

            // Facing is a coin toss, so spawned Nroks roll left or right with equal odds.
            if (mRandom.NextDouble() < 0.5)
            {
                mFacing = THFacingDirs.Left;
            }
            else
            {
                mFacing = THFacingDirs.Right;
            }

            mDeathSound = GetAdditionalSound("Death");
            mLandSound = GetAdditionalSound("Land");
            mRollSound = GetAdditionalSound("Roll");
        }

        public override void BeginDeath()
        {
            mIsDying = true;
            mSprite.PlayAnimation("NrokDeath", true);
            // Death lasts exactly as long as the death animation.
            mDeathTicks = mSprite.GetDuration();
            Vector2 distanceToHero = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() - GetWorldCollisionBounds().GetCenter();
            // 40 × 12 = 480 pixels is the distance within which the hero hears this Nrok.
            if (distanceToHero.Length() < 40.0f * 12.0f)
            {
                mDeathSound.Play();
            }
        }

        /// <summary>
        /// Replaces velocity with a flat horizontal roll, dropping any fall speed, and restarts the
        /// roll-sound timer.
        /// </summary>
        internal void EnterRoll()
        {
            if (mFacing == THFacingDirs.Left)
            {
                mVelocity = new Vector2(-ROLL_SPEED, 0);
            }
            else
            {
                mVelocity = new Vector2(ROLL_SPEED, 0);
            }
            mState = THNrokState.ROLL;
            Vector2 distanceToHero = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() - GetWorldCollisionBounds().GetCenter();
            if (distanceToHero.Length() < 40.0f * 12.0f)
            {
                mLandSound.Play();
                mRollSound.Play();
            }
            mSoundTicks = ROLL_REPEAT_TICKS;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // A dying Nrok skips movement here, so its death animation plays in place.
            if (mIsAlive && !mIsDying && !mPaused)
            {
                switch (mState)
                {
                    case THNrokState.FALL:
                        {
                            // Speed grows by 0.5 per frame up to 5, reaching the cap after 10
                            // frames from rest.
                            mVelocity.Y += GRAVITY * elapsedFrames;
                            if (mVelocity.Y > MAX_FALL_SPEED)
                            {
                                mVelocity.Y = MAX_FALL_SPEED;
                            }

                            Vector2 prevPosition = mPosition;
                            Vector2 prevVelocity = mVelocity;
                            THCollidable collidable = mSprite.GetLocalCollisionBounds();
                            THCollisionResults results;
                            THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, collidable.CreateBoundingRect(), mVelocity, elapsedFrames, false, out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;
                            // Hitting a floor or ceiling and a wall in one step is retried from
                            // the previous height with no horizontal motion, so the contact
                            // resolves as a vertical move only.
                            if ((results.mCollisionDirs & (THCollisionDirs.Top | THCollisionDirs.Bottom)) != 0 &&
                                (results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                            {
                                prevVelocity.X = 0.0f;
                                mPosition.Y = prevPosition.Y;
                                THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), prevVelocity, elapsedFrames, false, out results);
                                mPosition = results.mNewPosition;
                                mVelocity = results.mNewVelocity;
                            }
                            if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                EnterRoll();
                            }
                            break;
                        }

                    case THNrokState.ROLL:
                        {
                            // The sprite is moved first so its world collision bounds reflect the
                            // tentative new position.
                            Vector2 newPosition = mPosition + mVelocity * elapsedFrames;
                            mSprite.SetPosition(newPosition);
                            THCollidable collidable = mSprite.GetWorldCollisionBounds();
                            RectangleF boundingRect = collidable.CreateBoundingRect();
                            bool turnAround = false;
                            if (mFacing == THFacingDirs.Right)
                            {
                                // A solid tile at the leading bottom corner, one pixel above the
                                // base, kills the Nrok rather than reversing it; turnAround only
                                // causes the ground snap to be skipped.
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingRect.Right, boundingRect.Bottom - 1.0f)))
                                {
                                    BeginDeath();
                                    turnAround = true;
                                }
                            }
                            else if (mFacing == THFacingDirs.Left)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingRect.Left, boundingRect.Bottom - 1.0f)))
                                {
                                    BeginDeath();
                                    turnAround = true;
                                }
                            }
                            mPosition = newPosition;
                            mSprite.SetPosition(newPosition);
                            if (!turnAround)
                            {
                                collidable = mSprite.GetLocalCollisionBounds();
                                boundingRect = collidable.CreateBoundingRect();
                                int level;
                                // Snaps the new position onto terrain; failure means no ground
                                // underneath, so the Nrok falls from its current position on the
                                // next frame.
                                if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref newPosition, boundingRect, true, true, out level, null))
                                {
                                    mState = THNrokState.FALL;
                                }
                                else
                                {
                                    mPosition = newPosition;
                                    mSoundTicks -= elapsedFrames;
                                    // While the roll continues, the sound repeats every 30 frames
                                    // if the hero is close enough.
                                    if (mSoundTicks <= 0.0f)
                                    {
                                        mSoundTicks = ROLL_REPEAT_TICKS;
                                        collidable = THGame.GetGameplay().GetHero().GetWorldCollisionBounds();
                                        Vector2 distanceToHero = collidable.GetCenter() - GetWorldCollisionBounds().GetCenter();
                                        if (distanceToHero.Length() < 40.0f * 12.0f)
                                        {
                                            mRollSound.Play();
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }

                if (mFacing == THFacingDirs.Right)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }

                mSprite.SetPosition(mPosition);
                // The position, truncated to integers, must lie inside the room's pixel rectangle
                // or Die is called.
                if (!THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Contains((int)mPosition.X, (int)mPosition.Y))
                {
                    Die();
                }
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
