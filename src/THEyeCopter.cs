/*
 * Moves a flying creature through three states. IDLE bobs around an anchor point on a beat-based
 * wave, DIVE flies in a straight line toward where the hero stood when the dive began, and RISE
 * flies back to a new anchor above the hero. mGeneralPosition is the shared anchor; it is set at
 * spawn and reset at the end of each dive, and mElapsedFrames drives the wave phase. A cooldown
 * after each rise delays the next dive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Linq;

namespace WelveRex
{
    [THFactory(typeof(THEyeCopter))]
    class THEyeCopter : THCreature
    {
        // Constants
        private const float WAVE_PER_BEAT_X = 1;
        private const float WAVE_PER_BEAT_Y = 4;
        private const float WAVE_AMPLITUDE_X = 10;
        private const float WAVE_AMPLITUDE_Y = 5;
        private const float MAX_FOLLOW_SPEED = 2;
        private const float DIVE_SPEED = 5;
        /// <summary>
        /// A dive starts when the hero is within 144 px; afterwards the new anchor lies up to 64 px
        /// left or right of the hero and 128 px above.
        /// </summary>
        private const float DIVING_RANGE = 9 * 16;
        private const float MIN_TARGET_DISTANCE = 2;
        private const float PREFERRED_X_OFFSET = 4 * 16;
        private const float PREFERRED_Y_OFFSET = 8 * 16;
        /// <summary>
        /// Frames to wait after reaching the anchor before another dive can start.
        /// </summary>
        private const float COOLDOWN = 30;

        #region States

        THEyeCopterState mState;

        #endregion


        // Members
        Vector2 mGeneralPosition;
        /// <summary>
        /// Advances only in IDLE, so during RISE the wave phase is frozen and the bob target stays
        /// fixed.
        /// </summary>
        float mElapsedFrames;
        float mMaxFollowSpeed = MAX_FOLLOW_SPEED;
        Vector2 mStartOffset = Vector2.Zero;
        float mCurrentSpeed;
        float mBeatOffset;
        /// <summary>
        /// Starts at 0, so a new EyeCopter can dive on its first idle update.
        /// </summary>
        float mCoolDownTicks;

        Vector2 mDiveDir;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("EyeCopter", THEyeCopter.Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THEyeCopter(content, creatureData, position);
        }

        public THEyeCopter(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            this.mSprite.PlayAnimation("EyeCopterIdle", true);
            this.mSprite.SetLockToBeat(true);
            this.mSprite.SetTimeStretch(0.25f);
            this.mPosition = position;
            this.mGeneralPosition = position;
            this.mSprite.SetPosition(position);
            this.mVelocity = Vector2.Zero;
            this.mFacing = THFacingDirs.Left;

            // offset the wave so the enemies aren't all swimmnig up and down in synch
            this.mBeatOffset = THCreature.mCreaturesSpawned * 0.5f;


            this.mMaxFollowSpeed = (float)this.mRandom.NextDouble() * MAX_FOLLOW_SPEED;
        }

        override protected void UpdateInternal(float elapsedFrames)
        {
            if (this.mIsAlive && !this.mPaused && this.mDamageStunFrames == 0)
            {
                if (this.mState == THEyeCopterState.IDLE)
                {
                    // when cooled down, look for enemies to start diving
                    this.mCoolDownTicks -= elapsedFrames;
                    if (this.mCoolDownTicks <= 0f)
                    {
                        this.mCoolDownTicks = 0f;

                        // Measured between positions, not collision centers.
                        float heroDist = (THGame.GetGameplay().GetHero().mPosition - mPosition).Length();
                        if (heroDist <= DIVING_RANGE)
                        {
                            this.mState = THEyeCopterState.DIVE;

                            // The direction is fixed at dive start, so later hero movement does
                            // not steer the dive.
                            this.mDiveDir = THGame.GetGameplay().GetHero().mPosition - mPosition;
                            this.mDiveDir.Normalize();
                            this.GetAdditionalSound("Dive").Play();
                        }
                    }

                    // bob up and down
                    this.mElapsedFrames += elapsedFrames;
                    // This also runs on the update where a dive starts, so the position snaps to
                    // the bob curve once more, while the dive direction came from the position
                    // before this snap.
                    this.mPosition = this.mGeneralPosition + THGameObject.ComputeWaveMotion(this.mElapsedFrames, this.mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
                }
                else if (this.mState == THEyeCopterState.DIVE)
                {
                    // move toward the hero's position
                    this.mPosition += (this.mDiveDir * DIVE_SPEED * elapsedFrames);

                    // dive until we are even with the player
                    if (this.mPosition.Y >= THGame.GetGameplay().GetHero().mPosition.Y)
                    {
                        // start rising from here toward a preferred position nearish the hero based on their initial approach position
                        this.mGeneralPosition = THGame.GetGameplay().GetHero().mPosition;
                        // Example: a hero at (300, 200) gives an anchor X between 236 and 364 and
                        // a Y of 72, above the hero since Y grows downward.
                        this.mGeneralPosition.X += MathHelper.Lerp(-PREFERRED_X_OFFSET, PREFERRED_X_OFFSET, this.mRandom.NextFloat());
                        this.mGeneralPosition.Y -= PREFERRED_Y_OFFSET;

                        this.mState = THEyeCopterState.RISE;
                    }
                }
                else if (this.mState == THEyeCopterState.RISE)
                {
                    // bob up and down
                    Vector2 bobTarget = this.mGeneralPosition + THGameObject.ComputeWaveMotion(this.mElapsedFrames, this.mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
                    Vector2 offset = bobTarget - this.mPosition;
                    float dist = offset.Length();
                    // Beyond DIVE_SPEED from the target it steps DIVE_SPEED per frame toward it;
                    // within that it snaps onto the target, returns to IDLE and starts the
                    // 30-frame cooldown.
                    if (dist > DIVE_SPEED)
                    {
                        offset.Normalize();
                        this.mPosition = this.mPosition + (offset * DIVE_SPEED * elapsedFrames);
                    }
                    else
                    {
                        this.mPosition = bobTarget;
                        this.mState = THEyeCopterState.IDLE;
                        this.mCoolDownTicks = COOLDOWN;
                    }
                }
            }

            // The base update runs even while dead, paused or stunned.
            base.UpdateInternal(elapsedFrames);
        }
    }
}
