/*
 * Drives a flying spawn that hovers around a slowly moving anchor point, dives at the hero in a
 * straight line, then rises back to hover again. mGeneralPosition is the anchor, and the drawn
 * position mPosition is the anchor plus a wave offset whose phase comes from mElapsedFrames and a
 * per-spawn mBeatOffset. UpdateInternal cycles through IDLE, DIVE and RISE. IDLE steers the anchor
 * toward the hero and starts a dive when close horizontally and off cooldown. DIVE moves a fixed
 * distance along the stored direction, and RISE returns to the wave point at a shifted anchor and
 * restarts the cooldown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THSpitBugBossSpawn))]
    class THSpitBugBossSpawn : THCreature
    {
        const float WAVE_PER_BEAT_X = 2f;
        const float WAVE_PER_BEAT_Y = 2f;
        const float WAVE_AMPLITUDE_X = 4f;
        const float WAVE_AMPLITUDE_Y = 4f;

        /// <summary>
        /// In IDLE the anchor's X speed builds by 0.075 per frame up to 3, while Y moves at a fixed
        /// 1 or not at all.
        /// </summary>
        const float MAX_X_SPEED = 3.0f;
        const float Y_SPEED = 1.0f;
        const float ACCELERATION = 0.075f;

        /// <summary>
        /// Dive and rise speeds per frame.
        /// </summary>
        const float DIVE_SPEED = 5.0f;
        const float RISE_SPEED = 2.0f;

        /// <summary>
        /// A dive can start only while the anchor is within 96 units of the hero horizontally.
        /// </summary>
        const float DIVING_RANGE = 96.0f;

        const float COOLDOWN_TICKS = 60f;

        /// <summary>
        /// Half-height of the vertical band the anchor keeps around the hero.
        /// </summary>
        const float PREFERRED_HEIGHT = 192f;

        THSpitBugBossSpawnState mState;

        Vector2 mGeneralPosition;

        float mElapsedFrames = 0;
        /// <summary>
        /// Wave phase offset of 0.5 per creature already spawned, so spawns hover out of step.
        /// </summary>
        float mBeatOffset = 0;

        // how far we'll dive before leveling off
        float mDiveDistance = 0f;
        /// <summary>
        /// mDiveDir and mDiveStartPos fix the dive's direction and origin when it begins.
        /// </summary>
        Vector2 mDiveDir;
        Vector2 mDiveStartPos;
        /// <summary>
        /// Starting at 60 holds off the first dive for 60 idle frames.
        /// </summary>
        float mCoolDownTicks = COOLDOWN_TICKS;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpitBugBossSpawn", Create);            
        }

        public static THCreature Create(ContentManager content,
            THMapObject mapObject,
            THCreatureData creatureData, 
            Vector2 position,
            bool flipH,
            bool flipV)
        {
            return new THSpitBugBossSpawn(content, creatureData, position, mapObject);
        }

        public THSpitBugBossSpawn(ContentManager content,
            THCreatureData creatureData,
            Vector2 position,
            THMapObject mapObject) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("SpitBugBossSpawnIdle", true);

            mGeneralPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;

            // Pay attention to flipping spawns
            if (mapObject != null)
            {
                if (mapObject.mFlipH)
                {
                    mFacing = THFacingDirs.Right;
                }
                else
                {
                    mFacing = THFacingDirs.Left;
                }
            }

            mBeatOffset = THCreature.mCreaturesSpawned * 0.5f;

            // With mElapsedFrames at zero, the first drawn position is the anchor plus the
            // phase-shifted wave offset.
            mPosition = mGeneralPosition + ComputeWaveMotion(
                mElapsedFrames,
                mBeatOffset,
                WAVE_PER_BEAT_X,
                WAVE_PER_BEAT_Y,
                WAVE_AMPLITUDE_X,
                WAVE_AMPLITUDE_Y
            );
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // A nonzero stun counter freezes the whole state machine and the facing flip.
                if (mDamageStunFrames == 0)
                {
                    switch (mState)
                    {
                        // Fly towards hero until in position to dive
                        case THSpitBugBossSpawnState.IDLE:
                        {
                            // The cooldown keeps counting below zero while the hero is out of
                            // range; starting a dive clamps it to 0.
                            mCoolDownTicks -= elapsedFrames;

                            // Distance is measured from the anchor, not from the wave-offset
                            // position.
                            Vector2 distance = THGame.GetGameplay().GetHero().mPosition - mGeneralPosition;

                            if (distance.X < 0)
                            {
                                mFacing = THFacingDirs.Left;
                            }
                            else
                            {
                                mFacing = THFacingDirs.Right;
                            }

                            // Recorded on every idle frame, so a dive travels the anchor-to-hero
                            // distance as it stood when the dive began.
                            mDiveDistance = distance.Length();

                            if (Math.Abs(distance.X) <= DIVING_RANGE && mCoolDownTicks <= 0)
                            {
                                mCoolDownTicks = 0;

                                // We dive along this vector
                                mVelocity = Vector2.Zero;
                                mDiveStartPos = mPosition;
                                Vector2 direction = Vector2.Normalize(distance);
                                mDiveDir = direction;
                                mSprite.PlayAnimation("SpitBugBossSpawnAttack", true);
                                THSoundEffect diveSound = GetAdditionalSound("Roar1");
                                diveSound.Play();
                                mState = THSpitBugBossSpawnState.DIVE;
                            }
                            else
                            {
                                // Move on X-axis
                                if (distance.X < 0)
                                {
                                    // X velocity ramps toward the hero and is clamped to plus or
                                    // minus 3 below; nothing damps it, so passing the hero
                                    // reverses it gradually.
                                    mVelocity.X -= elapsedFrames * ACCELERATION;
                                }
                                else if (distance.X > 0)
                                {
                                    mVelocity.X += elapsedFrames * ACCELERATION;
                                }

                                // Y-axis
                                if (distance.Y < (0 - PREFERRED_HEIGHT))
                                {
                                    // Y moves only once the hero is more than 192 units away
                                    // vertically, at speed 1 toward the hero, e.g. a gap of -300
                                    // moves at -1 until it shrinks to -192.
                                    mVelocity.Y = 0 - Y_SPEED;
                                }
                                else if (distance.Y > PREFERRED_HEIGHT)
                                {
                                    mVelocity.Y = Y_SPEED;
                                }
                                else
                                {
                                    mVelocity.Y = 0;
                                }

                                // Bound X velocity
                                mVelocity.X = MathHelper.Clamp(mVelocity.X, 0 - MAX_X_SPEED, MAX_X_SPEED);
                            }

                            // Wave time advances only in IDLE, so the wave freezes during DIVE and
                            // RISE and the rise target stays fixed.
                            mElapsedFrames += elapsedFrames;
                            mGeneralPosition += mVelocity * elapsedFrames;

                            mPosition = mGeneralPosition + ComputeWaveMotion(
                                mElapsedFrames,
                                mBeatOffset,
                                WAVE_PER_BEAT_X,
                                WAVE_PER_BEAT_Y,
                                WAVE_AMPLITUDE_X,
                                WAVE_AMPLITUDE_Y
                            );

                            break;
                        } // IDLE CASE

                        // Dive along specific vector
                        case THSpitBugBossSpawnState.DIVE:
                        {
                            // The dive moves in a straight line, unaffected by the wave or the
                            // anchor.
                            mPosition += mDiveDir * DIVE_SPEED * elapsedFrames;

                            // Once this dive has gone its distance, switch to RISE
                            if ((mPosition - mDiveStartPos).Length() >= mDiveDistance)
                            {
                                mState = THSpitBugBossSpawnState.RISE;
                                mSprite.PlayAnimation("SpitBugBossSpawnIdle", true);

                                // Adjust general position for spawner - move hover position past the dive
                                float length = mPosition.Y - mGeneralPosition.Y;
                                if (mDiveDir.X > 0)
                                {
                                    mGeneralPosition.X = mPosition.X + Math.Abs(length) * 0.5f;
                                    mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    mGeneralPosition.X = mPosition.X - Math.Abs(length) * 0.5f;
                                    mFacing = THFacingDirs.Right;
                                }
                            }

                            break;
                        } // DIVE CASE

                        // Rise back to set height and place in idle
                        case THSpitBugBossSpawnState.RISE:
                        {
                            // The rise aims at the anchor plus the frozen wave offset.
                            Vector2 mTargetPos = mGeneralPosition + ComputeWaveMotion(
                                mElapsedFrames,
                                mBeatOffset,
                                WAVE_PER_BEAT_X,
                                WAVE_PER_BEAT_Y,
                                WAVE_AMPLITUDE_X,
                                WAVE_AMPLITUDE_Y
                            );

                            Vector2 distance = mTargetPos - mPosition;
                            float length = distance.Length();

                            // Animation positioning
                            if (length > RISE_SPEED * 2)
                            {
                                distance.Normalize();
                                mPosition += distance * RISE_SPEED * elapsedFrames;
                            }
                            else
                            {
                                mPosition = mTargetPos;
                                mState = THSpitBugBossSpawnState.IDLE;
                                mCoolDownTicks = COOLDOWN_TICKS;
                            }

                            break;
                        } // RISE CASE
                    }

                    // Facing is applied to the sprite after every state update, with left drawn
                    // unflipped.
                    if (mFacing == THFacingDirs.Left)
                    {
                        mSprite.SetFlip(SpriteEffects.None);
                    }
                    else
                    {
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    };
}
