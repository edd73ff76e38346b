/*
 * Drives a flying bug that circles around a drifting center and periodically fires toward the
 * hero's side. While the bug is linked to a nest, that center accelerates straight away from the
 * nest until it is 48 units from where the bug was built, and the circle's radius grows in
 * proportion. The idle state counts down the fire delay and applies the wave motion. The fire
 * state waits for the last key frame, shoots and returns to idle. On death the bug tells its nest
 * so the slot can be freed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    class THSpitBug : THCreature 
    {
        private THSpitBugState mState;

        static private float RADIUS = 32.0f;
        static private float WAVE_PER_BEAT = 1;
        /// <summary>
        /// Where the bug was constructed. Drift distance is measured from here, not from the
        /// attachment point set later through SetPosition.
        /// </summary>
        private Vector2 mStartPosition;
        /// <summary>
        /// Center of the circling motion; the drawn position is this plus a wave offset.
        /// </summary>
        private Vector2 mGeneralPosition;
        private float mElapsedFrames;
        static private float DISTANCE_FROM_START = 48;
        static private float MAX_SPEED = 1.0f;
        static private float ACCELERATION = 0.025f;
        private float mCurrentSpeed;
        private float mCurrentRadius;
        private THSpitbugNest mNest;
        private THWeapon mStinger;
        /// <summary>
        /// Frames left before the bug may fire. It starts full, so a new bug waits FIRING_RATE
        /// frames before its first shot.
        /// </summary>
        private float mROFCounter = FIRING_RATE;
        static private float FIRING_RATE = 90f;
        static private float FIRING_RANGE = 96f;

        public THSpitBug(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            // start in spiral idle state
            mSprite.PlayAnimation("SpitBugIdle", true);

            // Position
            mPosition = position;
            mStartPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;

            // initial facing is left
            mFacing = THFacingDirs.Left;

            mStinger = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SpitBugProj");
        }
        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            // Also moves the circle's center, so the wave is drawn around the new spot instead of
            // snapping back to the old center.
            mGeneralPosition = position;
        }
        internal void SetNest(THSpitbugNest nest)
        {
            mNest = nest;
        }
        public override void BeginDeath()
        {
            base.BeginDeath();

            // Inform nest we are dead
            if (mNest != null)
            {
                // A bug whose nest was cleared skips this report.
                mNest.OnSpitBugDeath(this);
            }
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                // Check if bug should be facing other direction
                if (mFacing == THFacingDirs.Left)
                {
                    if (THGame.GetGameplay().GetHero().mPosition.X > mGeneralPosition.X)
                        mFacing = THFacingDirs.Right;
                }
                else if (mFacing == THFacingDirs.Right)
                {
                    if (THGame.GetGameplay().GetHero().mPosition.X < mGeneralPosition.X)
                        mFacing = THFacingDirs.Left;
                }

                if (mNest != null)
                {
                    // Move Spitbug's general position away from Spitbugnest
                    Vector2 distance = mGeneralPosition - mStartPosition;
                    float currDist = distance.Length();
                    // Below the distance limit, speed grows by ACCELERATION per frame up to
                    // MAX_SPEED. The radius scales linearly: 24 units out gives 24 / 48 * 32 = 16.
                    if (currDist < DISTANCE_FROM_START)
                    {
                        mCurrentSpeed += ACCELERATION * elapsedFrames;
                        if (mCurrentSpeed > MAX_SPEED)
                            mCurrentSpeed = MAX_SPEED;
                        Vector2 dir = mGeneralPosition - mNest.GetPosition();
                        dir.Normalize();
                        mGeneralPosition += dir * (mCurrentSpeed * elapsedFrames);
                    }
                    else
                    {
                        // Clamping the distance holds the radius at exactly RADIUS once the bug
                        // has drifted far enough.
                        currDist = DISTANCE_FROM_START;
                    }
                    mCurrentRadius = currDist / DISTANCE_FROM_START * RADIUS;
                }
                if (mState == THSpitBugState.IDLE)
                {
                    mROFCounter -= elapsedFrames;
                    // After the delay runs out, the counter is held at zero, so the bug fires on
                    // the first frame the hero is within 96 units horizontally.
                    if (mROFCounter < 0.0f)
                    {
                        mROFCounter = 0.0f;
                        float xDist = Math.Abs(THGame.GetGameplay().GetHero().mPosition.X - mPosition.X);
                        if (xDist <= FIRING_RANGE)
                        {
                            mSprite.PlayAnimation("SpitBugFire", true);
                            mState = THSpitBugState.FIRE;
                        }
                    }

                    // Sprite Position
                    mElapsedFrames += elapsedFrames;
                    mPosition = mGeneralPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, 0.0f, WAVE_PER_BEAT, WAVE_PER_BEAT, mCurrentRadius, mCurrentRadius);
                }
                else if (mState == THSpitBugState.FIRE)
                {
                    // The shot leaves on the final key frame of the fire animation. The angles are
                    // 45 degrees facing right and 135 degrees facing left, mirrored across the
                    // vertical. The delay then restarts.
                    if (mSprite.GetFrameIndex() == mSprite.GetKeyFrameCount() - 1)
                    {
                        if (mFacing == THFacingDirs.Right)
                        {
                            mStinger.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(45.0f));
                        }
                        else if (mFacing == THFacingDirs.Left)
                        {
                            mStinger.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(135.0f));
                        }
                        mSprite.QueueAnimation("SpitBugIdle", 0);
                        mROFCounter = FIRING_RATE;
                        mState = THSpitBugState.IDLE;
                    }
                }
                
                // flip orientation if it is wrong
                if (mFacing == THFacingDirs.Left)
                    mSprite.SetFlip(SpriteEffects.None);
                else
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                
             }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
