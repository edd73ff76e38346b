/*
 * Drives one member of a swarm that trails a parent creature, weaves in a wave and dives at the
 * hero. In idle it steers its own center toward the parent's center plus the offset it had when
 * linked, and it draws itself at that center plus a wave offset. When the hero comes within 64
 * units horizontally, it dives in a fixed direction until it reaches the hero's height. It then
 * rises back to its wave point and returns to idle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    [THFactory(typeof(THSwarmilyChild))]
    class THSwarmilyChild : THCreature
    {
        private THSwarmilyChildState mState;
        static private float WAVE_PER_BEAT_X = 1.0f;
        static private float WAVE_PER_BEAT_Y = 4.0f;
        static private float WAVE_AMPLITUDE_X = 10.0f;
        static private float WAVE_AMPLITUDE_Y = 5.0f;
        private Vector2 mGeneralPosition;
        private float mElapsedFrames;
        private float mCurrentSpeed;
        /// <summary>
        /// Offset from the parent's center at the moment SetParent ran; the child holds this place
        /// in the formation.
        /// </summary>
        private Vector2 mStartOffset = Vector2.Zero;
        static private float MAX_FOLLOW_SPEED = 2.0f;
        private float mMaxFollowSpeed = MAX_FOLLOW_SPEED;
        static private float DIVE_SPEED = 4.0f;
        static private float ACCELERATION = 0.025f;
        static private float DIVING_RANGE = 64f;
        static private float MIN_TARGET_DISTANCE = MAX_FOLLOW_SPEED;
        private THSwarmilyParent mParent;
        private float mBeatOffset;
        private Vector2 mDiveDir;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SwarmilyChild", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject,
            THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THSwarmilyChild(content, creatureData, position);
        }

        public THSwarmilyChild(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            // start as idle
            mSprite.PlayAnimation("SwarmilyChildIdle", true);

            // Position
            mPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;

            // initial facing is left
            mFacing = THFacingDirs.Left;

            // offset motion
            mBeatOffset = THCreature.mCreaturesSpawned * 0.5f;
            // Each child gets a random top follow speed from 0 to 2, so swarm members lag the
            // parent by different amounts. The same value is the distance at which following
            // stops. The wave phase offset above comes from the shared spawned-creature count, so
            // children created when that count differs weave out of step.
            mMaxFollowSpeed = (float)mRandom.NextDouble() * MAX_FOLLOW_SPEED;
        }
        internal void SetParent(THSwarmilyParent parent)
        {
            mParent = parent;
            // Call this after the child's position is set, because the offset is taken from both
            // creatures' current centers.
            mStartOffset = mGeneralPosition - parent.mGeneralPosition;
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                if (mState == THSwarmilyChildState.IDLE)
                {
                    if (mParent != null)
                    {
                        // compute new target
                        Vector2 target = mParent.mGeneralPosition + mStartOffset;
                        Vector2 direction = target - mGeneralPosition;
                        float distance = direction.Length();
                        // Speed ramps by ACCELERATION per frame up to the child's own cap. Inside
                        // that distance the speed resets to zero, so the next approach starts
                        // slowly again.
                        if (distance > mMaxFollowSpeed)
                        {
                            mCurrentSpeed += ACCELERATION * elapsedFrames;
                            if (mCurrentSpeed > mMaxFollowSpeed)
                                mCurrentSpeed = mMaxFollowSpeed; 
                            direction.Normalize();
                            mGeneralPosition += direction * (mCurrentSpeed * elapsedFrames);
                        }
                        else
                        {
                            mCurrentSpeed = 0.0f;
                        }
                    }

                    // if hero is close, begin dive attack
                    float xDist = Math.Abs(THGame.GetGameplay().GetHero().mPosition.X - mPosition.X);
                    if (xDist <= DIVING_RANGE)
                    {
                        mState = THSwarmilyChildState.DIVE;
                        // The dive direction is fixed from the hero's position on this frame and
                        // does not change during the dive.
                        mDiveDir = THGame.GetGameplay().GetHero().mPosition - mPosition;
                        mDiveDir.Normalize();
                    }

                    // sprite position
                    mElapsedFrames += elapsedFrames;
                    // The wave clock advances only in idle, so after a dive the wave resumes from
                    // the phase where it stopped.
                    mPosition = mGeneralPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
                }
                else if (mState == THSwarmilyChildState.DIVE)
                {
                    // move in diving direction
                    mPosition += mDiveDir * (DIVE_SPEED * elapsedFrames);

                    // if by Y it has passed hero's position
                    if (mPosition.Y >= THGame.GetGameplay().GetHero().mPosition.Y)
                        mState = THSwarmilyChildState.RISE;
                }
                else if (mState == THSwarmilyChildState.RISE)
                {
                    // move back to wherever general position has gone
                    Vector2 target = mGeneralPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
                    // A dive ends once the child's Y reaches the hero's Y. The center does not
                    // move outside idle, so the rise heads for the wave point around the center
                    // where the dive left it. The child moves DIVE_SPEED per frame and snaps onto
                    // the target, back in idle, once within that distance.
                    Vector2 diff = target - mPosition;
                    float distance = diff.Length();
                    if (distance > DIVE_SPEED)
                    {
                        diff.Normalize();
                        mPosition += diff * (DIVE_SPEED * elapsedFrames);
                    }
                    else
                    {
                        mPosition = target;
                        mState = THSwarmilyChildState.IDLE;
                    }
                }
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
