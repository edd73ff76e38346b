/*
 * Moves a small creature that trails the hero. An unseen anchor, mGeneralPosition, accelerates
 * toward the hero plus a per-spawn offset, and the drawn position is that anchor plus a wave
 * wobble. Each instance gets its own random speed cap, wave amplitudes and wave phase, so a swarm
 * drifts out of step. SetParent fixes the offset from the parent's first attachment point. Until
 * it is called the offset is zero and the anchor heads straight for the hero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THBlurstSpawn : THCreature
    {
        private const float MIN_START_OFFSET_MULTIPLIER = 2f;
        private const float MAX_START_OFFSET_MULTIPLIER = 8f;
        private const float MIN_AMPLITUDE = 10f;
        private const float MAX_AMPLITUDE = 20f;

        private static float WAVE_PER_BEAT_X = 6.397f;
        private static float WAVE_PER_BEAT_Y = 8.293f;

        static float MAX_FOLLOW_SPEED = 8f;
        static float MIN_FOLLOW_SPEED = 2f;

        static float ACCELERATION = 0.125f;

        static float MIN_TARGET_DISTANCE = MAX_FOLLOW_SPEED;

        Vector2 mGeneralPosition;
        Vector2 mStartOffset = Vector2.Zero;

        float mElapsedFrames;
        float mMaxFollowSpeed = 8f;
        float mCurrentSpeed;

        THBlurst mParent;

        float mAmplitudeX = 20;
        float mAmplitudeY = 20;
        float mBeatOffset;

        public THBlurstSpawn(ContentManager content, THCreatureData creatureData, Vector2 position) :
            base(content, creatureData, position)
        {
            mSprite.PlayAnimation("BlurstSpawn", true);
            mPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;
            mFacing = THFacingDirs.Left;

            // A random phase between -1 and 1 shifts this spawn's wave against its siblings. The
            // speed cap is drawn between 2 and 8.
            mBeatOffset = MathHelper.Lerp(-1, 1, (float)mRandom.NextDouble());
            mMaxFollowSpeed = MathHelper.Lerp(MIN_FOLLOW_SPEED, MAX_FOLLOW_SPEED, (float)mRandom.NextDouble());

            mAmplitudeX = MathHelper.Lerp(MIN_AMPLITUDE, MAX_AMPLITUDE, (float)mRandom.NextDouble());
            mAmplitudeY = MathHelper.Lerp(MIN_AMPLITUDE, MAX_AMPLITUDE, (float)mRandom.NextDouble());
        }

        internal void SetParent(THBlurst parent)
        {
            mParent = parent;
            // The offset from the parent's attachment point 0 is scaled by a random 2 to 8. For
            // example, a spawn 5 units right of that point ends up trailing 10 to 40 units right
            // of the hero.
            mStartOffset = mGeneralPosition - parent.GetSprite().GetAttachmentPoint(0);
            mStartOffset *= MathHelper.Lerp(MIN_START_OFFSET_MULTIPLIER, MAX_START_OFFSET_MULTIPLIER, (float)mRandom.NextDouble());
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Movement and the wave clock only advance while the spawn is alive, unpaused and not
            // stunned, so a stunned spawn freezes in place.
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                if (THGame.GetGameplay().GetHero() != null)
                {
                    THHero hero = THGame.GetGameplay().GetHero();
                    Vector2 catchUpPos = hero.GetPosition() + mStartOffset;
                    Vector2 dirToCatchUpPos = catchUpPos - mGeneralPosition;
                    float distToDestination = dirToCatchUpPos.Length();
                    // Once the anchor is within the speed cap it stops and its speed resets, so
                    // each new chase ramps up from zero. At 0.125 per frame, reaching a cap of 8
                    // takes 64 frames.
                    if (distToDestination > mMaxFollowSpeed)
                    {
                        mCurrentSpeed += ACCELERATION * elapsedFrames;
                        if (mCurrentSpeed > mMaxFollowSpeed)
                        {
                            mCurrentSpeed = mMaxFollowSpeed;
                        }

                        dirToCatchUpPos.Normalize();
                        mGeneralPosition += dirToCatchUpPos * (mCurrentSpeed * elapsedFrames);
                    }
                    else
                    {
                        mCurrentSpeed = 0;
                    }
                }

                mElapsedFrames += elapsedFrames;

                mPosition = mGeneralPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, mAmplitudeX, mAmplitudeY);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
