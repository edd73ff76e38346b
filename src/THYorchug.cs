/*
 * Runs a hovering enemy that drifts toward the hero, bobs along a wave path and shoots
 * horizontally when level with the shifted hero point. Movement keeps two positions.
 * mGeneralPosition follows a speed-limited velocity toward a point beside the hero, and the drawn
 * mPosition is that point plus a wave offset, driven by the accumulated frame count and moved
 * through tile collision. A fire-rate countdown gates the switch from IDLE to FIRE, and FIRE
 * shoots once on its fire frame before going back to IDLE.
 */
using System;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    // Yorchug -- hovers towards the hero and fires a projectile when level with him
    class THYorchug : THCreature
    {
        private enum THYorchugState
        {
            IDLE,
            FIRE
        };

        private const float RADIUS_X = 16.0f;
        private const float RADIUS_Y = 24.0f;

        private const float WAVE_PER_BEAT_X = 0.5f;
        private const float WAVE_PER_BEAT_Y = 0.25f;

        /// <summary>
        /// Velocity grows by ACCELERATION per frame toward the target and is capped at MAX_SPEED
        /// pixels per frame.
        /// </summary>
        private const float MAX_SPEED = 1.25f;
        private const float ACCELERATION = 0.05f;

        /// <summary>
        /// The hero position is shifted by this amount in Y before any distance or height test, so
        /// all aiming uses that shifted point rather than the hero's own position.
        /// </summary>
        private const float TRACE_HEAD_HEIGHT = 33.0f;

        /// <summary>
        /// Largest vertical gap in pixels between the shifted hero point and the muzzle at which a
        /// shot can start.
        /// </summary>
        private const float FIRING_RANGE = 12.0f;
        private const float AGGRO_RANGE = 192.0f;

        /// <summary>
        /// Horizontal gap kept between the movement target and the hero.
        /// </summary>
        private const float MIN_X_DISTANCE = 64.0f;

        private const int FIRE_FRAME = 3;
        private const float FIRING_RATE = 20.0f;

        private THYorchugState mState = THYorchugState.IDLE;

        private Vector2 mStartPosition;
        /// <summary>
        /// Center of the wave motion. Facing is judged from it rather than from mPosition, so the
        /// bobbing never flips the sprite.
        /// </summary>
        private Vector2 mGeneralPosition;

        /// <summary>
        /// Total frames spent moving, used as the phase of the wave.
        /// </summary>
        private float mElapsedFrames = 0;
        private float mROFCounter = FIRING_RATE;

        private THWeapon mWeapon;

        public THYorchug(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("YorchugIdle", true);
            mPosition = position;
            mStartPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);

            mVelocity = Vector2.Zero;

            Vector2 heroPos = THGame.GetGameplay().GetHero().mPosition;

            // If the hero is exactly level in X, neither test passes and the facing keeps its
            // existing value.
            if (heroPos.X > mGeneralPosition.X)
            {
                mFacing = THFacingDirs.Right;
            }
            if (heroPos.X < mGeneralPosition.X)
            {
                mFacing = THFacingDirs.Left;
            }

            mMaxDamageStunFrames = 3;

            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("YorchugLaser");
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                Vector2 heroPosition = THGame.GetGameplay().GetHero().mPosition;
                heroPosition.Y -= TRACE_HEAD_HEIGHT;

                if (heroPosition.X > mGeneralPosition.X)
                {
                    mFacing = THFacingDirs.Right;
                }
                if (heroPosition.X < mGeneralPosition.X)
                {
                    mFacing = THFacingDirs.Left;
                }

                switch (mState)
                {
                    case THYorchugState.IDLE:
                        // Movement and the fire countdown only run while the creature is not
                        // stunned. The FIRE state below runs even during stun.
                        if (mDamageStunFrames == 0)
                        {
                            mElapsedFrames += elapsedFrames;

                            Vector2 muzzlePos = mSprite.GetAttachmentPoint("Muzzle0");

                            Vector2 d = heroPosition - muzzlePos;
                            if (d.Length() < AGGRO_RANGE)
                            {
                                // If the hero is close enough to be aggro'ed, accelerate towards a point
                                // that keeps some horizontal distance from him.
                                Vector2 target = heroPosition;
                                // The target sits MIN_X_DISTANCE from the hero on the muzzle's
                                // side. With the muzzle at X 300 and the hero at 200, the target X
                                // is 264.
                                if (target.X < muzzlePos.X)
                                {
                                    target.X += MIN_X_DISTANCE;
                                }
                                else
                                {
                                    target.X -= MIN_X_DISTANCE;
                                }

                                Vector2 newV = target - muzzlePos;
                                if (newV != Vector2.Zero)
                                {
                                    newV.Normalize();
                                    Vector2 dv = newV * ACCELERATION * elapsedFrames;
                                    mVelocity += dv;

                                    // Speed is clamped by rescaling: velocity (1.25, 0) plus a
                                    // step of (0.05, 0) gives length 1.30, which is scaled back to
                                    // (1.25, 0).
                                    float limitedSpeed = MathHelper.Min(MAX_SPEED, mVelocity.Length());
                                    if (limitedSpeed != 0)
                                    {
                                        Vector2 limitedVel = Vector2.Normalize(mVelocity);
                                        mVelocity = limitedVel * limitedSpeed;
                                    }
                                }
                            }
                            else
                            {
                                // Out of aggro range the drift stops at once, but the wave bobbing
                                // continues.
                                mVelocity = Vector2.Zero;
                            }

                            mGeneralPosition += mVelocity * elapsedFrames;

                            Vector2 newPosition = THGameObject.ComputeWaveMotion(mElapsedFrames, 0, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, RADIUS_X, RADIUS_Y);
                            Vector2 target2 = mGeneralPosition + newPosition;

                            // Just move to the general target position.
                            if (elapsedFrames > 0)
                            {
                                // The velocity that would reach the wave target in this step goes
                                // to the tile collision, which returns where the body can actually
                                // go.
                                Vector2 v = (target2 - mPosition) / elapsedFrames;

                                bool hit = false;
                                THCollisionResults collisionResults;
                                hit = THRectanglePhysics.ComputeCollision(
                                    THGame.GetGameplay().GetCurrentTileMap(),
                                    mPosition,
                                    mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                                    v,
                                    elapsedFrames,
                                    false,
                                    out collisionResults);

                                mPosition = collisionResults.mNewPosition;
                                // Rebasing the center on the position actually reached keeps a
                                // blocked creature from building up distance behind a wall. The
                                // wave offset is added back on the next update.
                                mGeneralPosition = mPosition - newPosition;

                                if (hit)
                                {
                                    // Side hits take priority. The speed moves onto the vertical
                                    // axis with the sign of the old vertical velocity, so a purely
                                    // horizontal velocity such as (1, 0) becomes (0, 0).
                                    if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                                    {
                                        // Revert to a vertical motion
                                        float speed = mVelocity.Length();
                                        mVelocity.X = 0;
                                        mVelocity.Y = Math.Sign(mVelocity.Y) * speed;
                                    }
                                    else if ((collisionResults.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                                    {
                                        // Revert to a horizontal motion
                                        float speed = mVelocity.Length();
                                        mVelocity.Y = 0;
                                        mVelocity.X = Math.Sign(mVelocity.X) * speed;
                                    }
                                }
                            }
                            else
                            {
                                // With no elapsed time there is no velocity to compute, so the
                                // creature is placed on the wave target without collision.
                                mPosition = target2;
                            }

                            mROFCounter -= elapsedFrames;

                            // If ready, and the hero is close enough and level with the muzzle, then fire.
                            if (mROFCounter < 0.0f)
                            {
                                mROFCounter = 0.0f;
                                float heightDiff = Math.Abs(heroPosition.Y - muzzlePos.Y);
                                // Both tests use d and muzzlePos from the start of this update,
                                // before movement.
                                if (d.Length() < AGGRO_RANGE && heightDiff <= FIRING_RANGE)
                                {
                                    mSprite.PlayAnimation("YorchugFire", true);
                                    mState = THYorchugState.FIRE;
                                }
                            }
                        }

                        break;
                    case THYorchugState.FIRE:
                        {
                            // The shot leaves on the update that enters FIRE_FRAME, at 0 degrees
                            // when facing right or 180 degrees when facing left. The creature then
                            // goes straight back to IDLE with the countdown reset, without waiting
                            // for the animation to end.
                            if (mSprite.GetFrameIndex() == FIRE_FRAME && mSprite.GetPreviousFrameIndex() != FIRE_FRAME)
                            {
                                if (mFacing == THFacingDirs.Right)
                                {
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(0));
                                }
                                else if (mFacing == THFacingDirs.Left)
                                {
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(180));
                                }

                                mSprite.QueueAnimation("YorchugIdle");
                                mState = THYorchugState.IDLE;
                                mROFCounter = FIRING_RATE;
                            }
                        }
                        break;
                }

                // Facing left is drawn flipped here, so the unflipped art faces right.
                if (mFacing == THFacingDirs.Left)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
