/*
 * Drives a flying creature that hangs idle until the hero comes within 192 units or it is hit,
 * then shrieks and chases a point just above the hero that moves with a wave offset. Movement
 * accelerates toward that point, limits how steeply the bat climbs or dives, caps its speed and
 * resolves against the tile map. Attacking is one-way: no code returns the bat from ATTRACT to
 * IDLE.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THSpaceBat))]
    class THSpaceBat : THCreature
    {
        enum THSpaceBatState
        {
            IDLE,
            ATTRACT
        };

        const float WAVE_PER_BEAT_X = 0.5f;
        const float WAVE_PER_BEAT_Y = 0.5f;
        const float WAVE_AMPLITUDE_X = 20;
        const float WAVE_AMPLITUDE_Y = 10;

        /// <summary>
        /// Chase speed cap and the per-frame pull toward the goal.
        /// </summary>
        const float MAX_SPEED = 4.0f;
        const float ACCELERATION = 0.075f;

        const float AGGRO_RANGE = 192.0f;
        const float MIN_HEIGHT = 16f;

        THSpaceBatState mState;

        Vector2 mStartingPosition;
        float mStrafeTicks = 0f;
        /// <summary>
        /// Total frames spent alive and unpaused; the time input for the wave offset.
        /// </summary>
        float mElapsedFrames = 0f;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpaceBat", Create);
        }

        public static THCreature Create(ContentManager content,
            THMapObject mapObject,
            THCreatureData creatureData, 
            Vector2 position,
            bool flipH,
            bool flipV)
        {
            return new THSpaceBat(content, creatureData, position);
        }

        /// <summary>
        /// Starts the chase; the proximity check and TakeDamage call it only while the bat is not
        /// already attacking.
        /// </summary>
        internal void DoAttack()
        {
            THSoundEffect sfx = GetAdditionalSound("Shriek");
            sfx.Play();
            mSprite.PlayAnimation("SpacebatFly", true);
            mState = THSpaceBatState.ATTRACT;
        }

        public THSpaceBat(ContentManager content,
            THCreatureData creatureData,
            Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("SpacebatIdle", true);
            mPosition = position;
            mSprite.SetPosition(position);
            mStartingPosition = position;
            mState = THSpaceBatState.IDLE;

            ((THSprite)mSprite).SetFrameIndex(mCreatureIndex % 4);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker,
            ref THCollisionResults collisionResults)
        {
            // A hit starts the attack even when the hero is out of range or the bat is stunned.
            if (mState != THSpaceBatState.ATTRACT)
            {
                DoAttack();
            }
            return base.TakeDamage(weapon, attacker, ref collisionResults);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                mElapsedFrames += elapsedFrames;
                THCharacter hero = THGame.GetGameplay().GetHero();
                Vector2 threatPos = hero.GetPosition();

                Vector2 distance = threatPos - mPosition;

                // The wave offset is computed every frame, idle or not, from the running frame
                // total.
                Vector2 waveOffset = ComputeWaveMotion(
                    mElapsedFrames,
                    0f,
                    WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y,
                    WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);

                // Ready to attract? switch state
                if (mState == THSpaceBatState.IDLE)
                {
                    // Proximity aggro needs a zero stun counter.
                    if (mDamageStunFrames == 0)
                    {
                        if (distance.Length() < AGGRO_RANGE)
                        {
                            DoAttack();
                        }
                    }
                }

                // Vector adjustment loop
                if (mState == THSpaceBatState.ATTRACT)
                {
                    mStrafeTicks += elapsedFrames;

                    // Keep spacebat 16px above hero and weave around it
                    Vector2 normDistance = -distance;
                    normDistance.Normalize();
                    float angle = THUtil.GetAngleFromVector(normDistance);
                    angle = THUtil.RadiansToDegrees(angle);
                    angle = MathHelper.Clamp(angle, 225, 315);
                    angle = THUtil.DegreesToRadians(angle);

                    normDistance = THUtil.GetVectorFromAngle(angle);
                    normDistance *= MIN_HEIGHT;
                    Vector2 attackPosition = threatPos;
                    attackPosition.Y -= MIN_HEIGHT;

                    // The goal shifts with the wave each frame, so the bat keeps chasing instead
                    // of settling.
                    attackPosition += waveOffset;

                    Vector2 positionDifference = attackPosition - mPosition;

                    if (positionDifference != Vector2.Zero)
                    {
                        // Boid movement
                        Vector2 normPositionDifference = positionDifference;
                        // Limits the steering slope to 45 degrees: when the vertical gap exceeds
                        // the horizontal one, Y shrinks to the horizontal size with its sign kept,
                        // e.g. (3, -10) becomes (3, -3), which normalises to about (0.707,
                        // -0.707).
                        if (Math.Abs(normPositionDifference.Y) > Math.Abs(normPositionDifference.X))
                        {
                            normPositionDifference.Y = Math.Abs(normPositionDifference.X)
                                * Math.Sign(normPositionDifference.Y);
                        }
                        normPositionDifference.Normalize();

                        // Apply boid movement, apply this velocity
                        Vector2 acceleration = normPositionDifference * ACCELERATION * elapsedFrames;
                        // Velocity grows by 0.075 per frame toward the goal, then its length is
                        // capped at 4 with its direction kept.
                        mVelocity += acceleration;
                        float length = MathHelper.Min(MAX_SPEED, mVelocity.Length());

                        // Normalize velocity for max speed
                        if (length != 0)
                        {
                            Vector2 normVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = normVelocity * length;
                        }

                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                    }

                    THCollisionResults collisionResults;
                    // Collision vs map
                    THRectanglePhysics.ComputeCollision(
                            THGame.GetGameplay().GetCurrentTileMap(),
                            mPosition,
                            mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            mVelocity,
                            elapsedFrames,
                            false,
                            out collisionResults);

                    mPosition = collisionResults.mNewPosition;
                    mVelocity = collisionResults.mNewVelocity;

                    // The flip follows horizontal velocity after collision: movement toward +X
                    // flips the sprite, while zero or negative X leaves it unflipped.
                    if (mVelocity.X > 0)
                    {
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }
                    else
                    {
                        mSprite.SetFlip(SpriteEffects.None);
                    }

                    mSprite.SetPosition(mPosition);
                }// End attraction state vector adjustments
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
