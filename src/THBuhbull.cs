/*
 * A Buhbull rises at a constant upward speed while its horizontal speed drifts at random, and it
 * is removed once it leaves the room's pixel bounds or damages something. The constructor picks
 * one of five sprite variants, and that index selects both the idle and the burst animation, so
 * each variant needs both. Each running update integrates position from velocity, writes it to the
 * sprite, and then hands off to the base creature update.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
#endregion

namespace WelveRex
{
    class THBuhbull : THCreature
    {
        // Members

        private const float SMOOTH_FRAMES = 8;
        private const float RANDOMIZE_TICKS = 2;
        private const float SPEED = 0.5f;

        private int mBuhbullIndex;
        /// <summary>
        /// Starting at the threshold makes the first running update pick a new horizontal goal at
        /// once.
        /// </summary>
        private float mTicks = RANDOMIZE_TICKS;

        // Implementation

        public THBuhbull(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            // Next(1, 6) excludes 6, so the variant is 1 to 5.
            mBuhbullIndex = mRandom.Next(1, 6);
            mSprite.PlayAnimation("Buhbull" + mBuhbullIndex + "Idle", true);
            mSprite.SetLockToBeat(true);

            mPosition = position;
            mSprite.SetPosition(position);

            // Only the X component changes later; Y stays at -SPEED for the creature's whole life.
            mVelocity = new Vector2(0, -SPEED);
        }

        // Monster Interface

        public override void BeginDeath()
        {
            mIsDying = true;
            mSprite.SetLockToBeat(false);

            GetAdditionalSound("Roar1").Play();
            mSprite.PlayAnimation("Buhbull" + mBuhbullIndex + "Burst", true);

            // The death timer equals the burst animation's length, so the creature lasts until the
            // burst has played.
            mDeathTicks = mSprite.GetDuration();
        }

        protected override void OnDamageDealt()
        {
            // Any damage this Buhbull deals also kills it: after the base handling, hit points
            // drop to zero and the burst begins.
            base.OnDamageDealt();

            // Die on contact
            mHitPoints = 0;
            BeginDeath();
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                mTicks += elapsedFrames;

                if (mTicks >= RANDOMIZE_TICKS)
                {
                    mTicks -= RANDOMIZE_TICKS;

                    float goalVelocity = MathHelper.Lerp(-SPEED, SPEED, (float)mRandom.NextDouble());

                    // Exponential smoothing moves X one eighth of the way toward each new goal.
                    // From X = 0 with a goal of 0.5 it becomes 0.0625, and a second identical goal
                    // gives 0.117.
                    mVelocity.X = (goalVelocity / SMOOTH_FRAMES) + (mVelocity.X * (SMOOTH_FRAMES - 1) / SMOOTH_FRAMES);
                }

                // Integrate
                mPosition += mVelocity * elapsedFrames;

                // update transform
                mSprite.SetPosition(mPosition);

                // die when offscreen
                if (!THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Contains((int)mPosition.X, (int)mPosition.Y))
                {
                    // Runs when the position, truncated to ints, falls outside the current room's
                    // pixel bounds.
                    Die();
                }
            }

            // Runs even while dead or paused, so the base creature logic keeps going.
            base.UpdateInternal(elapsedFrames);
        }
    }
}
