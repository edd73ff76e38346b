/*
 * Drives a hopping creature that waits on the ground, jumps left or right, lands, and fires a
 * projectile when aggroed. UpdateInternal runs a two-state machine. IDLE counts down a cooldown
 * and launches a jump. JUMP applies constant gravity, resolves the motion against the tile map and
 * returns to IDLE on landing. Aggro is entered once, either when the hero comes inside a box
 * around the creature or when a hit wounds it; from then on jumps aim at the hero and shots fire
 * while the hero is close horizontally. This logic runs only while the creature is alive, unpaused
 * and not damage-stunned, and the base update runs afterwards in every case.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    /// <summary>
    /// Direction of the current or next jump; it also sets the sprite flip and the sign of the
    /// horizontal jump speed.
    /// </summary>
    enum QuadropusMovingDirs
    {
        Left,
        Right
    };
    
    class THQuadropus : THCreature
    {
        /// <summary>
        /// Aggro box half-extents: the hero must be within 128 units horizontally and 256
        /// vertically for TryToEnterAggro to trigger.
        /// </summary>
        const float AGGRO_RANGE_X = 128;
        const float AGGRO_RANGE_Y = 256;
        /// <summary>
        /// Shots fire only while the hero is within 48 units horizontally; vertical distance is not
        /// checked.
        /// </summary>
        const float ATTACK_RANGE_X = 48;
        /// <summary>
        /// Used both as the upward launch speed and as the horizontal jump speed before mMultiplier
        /// scales it.
        /// </summary>
        const float JUMPING_SPEED = 2.0f;
        /// <summary>
        /// JUMP_HEIGHT and JUMP_TIME give mGravity = -2 * 24 / (24 * 24), about -0.083 per frame,
        /// so the 2.0 launch speed falls to zero after 24 frames.
        /// </summary>
        const float JUMP_HEIGHT = 24.0f;
        const float JUMP_TIME = 24.0f;
        const float AGGRO_JUMP_HEIGHT = 24f;
        const float AGGRO_JUMP_TIME = 24;
        /// <summary>
        /// Vertical speed is clamped at this value while falling; with the gravity above, it is
        /// reached about 60 frames after the peak.
        /// </summary>
        const float MAX_FALL_SPEED = -5.0f;
        /// <summary>
        /// Cooldowns are in frames: after landing the creature waits 10 frames when aggroed and 60
        /// otherwise before jumping again.
        /// </summary>
        const float AGGRO_COOLDOWN_TICKS = 10f;
        const float COOLDOWN_TICKS = 60f;
        const float AGGRO_MULTIPLIER = 1f;
        /// <summary>
        /// Frames between shots; an aggroed jump also sets the idle cooldown to this value at
        /// launch.
        /// </summary>
        const float ROF = 40f;
        
        bool mAggro = false;
        /// <summary>
        /// Starting at the full cooldown delays a fresh creature's first jump by 60 frames.
        /// </summary>
        float mCoolDownTicks = COOLDOWN_TICKS;
        float mMultiplier = AGGRO_MULTIPLIER;
        THWeapon mWeapon;
        /// <summary>
        /// Starts at zero, so the first shot fires on the first aggroed frame that has the hero in
        /// range.
        /// </summary>
        float mFireTicks = 0;

        enum QuadropusState
        {
            IDLE,
            JUMP
        };

        QuadropusState mState = QuadropusState.IDLE;
        /// <summary>
        /// True from launch until the frame on which the vertical velocity first turns negative.
        /// </summary>
        bool mRising;
        float mJumpVelocity;
        float mGravity;
        public QuadropusMovingDirs mMovingDir = QuadropusMovingDirs.Left;

        public THQuadropus(ContentManager content, THCreatureData creatureData,
            Vector2 position) : base(content, creatureData, position)
        {
            // Moves the stored position 16 units on Y before any update uses it.
            mPosition.Y -= 16;
            mSprite.PlayAnimation("QuadropusIdle", true);
            mMovingDir = QuadropusMovingDirs.Right;
            mSprite.SetPosition(position);
            mJumpVelocity = JUMPING_SPEED;
            // The constant per-frame change in vertical velocity during a jump, derived as in the
            // JUMP_HEIGHT comment.
            mGravity = -2 * JUMP_HEIGHT / (JUMP_TIME * JUMP_TIME);
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("QuadropusProj");
        }

        /// <summary>
        /// On a damage result, if the quadropus is wounded, enter aggro.
        /// </summary>
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker,
            ref THCollisionResults collisionResults)
        {
            THDamageResult result = base.TakeDamage(weapon, attacker, ref collisionResults);

            // Results other than WOUNDED pass through without touching aggro.
            if (result == THDamageResult.WOUNDED)
            {
                EnterAggro();
            }

            return result;
        }

        /// <summary>
        /// Switches into aggro once; calls after the first do nothing, so the roar plays only one
        /// time.
        /// </summary>
        private void EnterAggro()
        {
            if (!mAggro)
            {
                mAggro = true;
                mMultiplier = AGGRO_MULTIPLIER;
                // Shortens a pending idle wait to at most 10 frames but keeps a shorter one, e.g.
                // 45 becomes 10 while 3 stays 3.
                mCoolDownTicks = Math.Min(mCoolDownTicks, AGGRO_COOLDOWN_TICKS);
                mJumpVelocity = JUMPING_SPEED;
                mGravity = -2 * JUMP_HEIGHT / (JUMP_TIME * JUMP_TIME);
                THSoundEffect sfx = GetAdditionalSound("Roar3");
                sfx.Play(-0.5f);
            }
        }

        /// <summary>
        /// Enters aggro when the hero is inside the aggro box and returns the resulting aggro flag,
        /// which stays true once set.
        /// </summary>
        private bool TryToEnterAggro(float elapsedFrames)
        {
            Vector2 distance = THGame.GetGameplay().GetHero().mPosition - mPosition;

            if (Math.Abs(distance.X) <= AGGRO_RANGE_X &&
                Math.Abs(distance.Y) <= AGGRO_RANGE_Y)
            {
                EnterAggro();
            }

            return mAggro;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // While the damage stun is nonzero, the jump state, facing and firing all freeze;
                // only the base update runs.
                if (mDamageStunFrames == 0)
                {
                    if (mMovingDir == QuadropusMovingDirs.Left)
                    {
                        // The flip is reapplied from mMovingDir on every frame, so a direction
                        // chosen at launch shows at once.
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }
                    else
                    {
                        mSprite.SetFlip(SpriteEffects.None);
                    }

                    THCollisionResults results;
                    switch (mState)
                    {
                        case QuadropusState.IDLE:
                        {
                            // Potentially enter aggro
                            if (!mAggro)
                            {
                                TryToEnterAggro(elapsedFrames);
                            }

                            // Update cooldown counter
                            mCoolDownTicks -= elapsedFrames;

                            // When the countdown runs out the creature picks a direction and
                            // launches; an aggroed creature faces the hero, and any other picks
                            // left or right with equal odds from mRandom.Next(0, 2).
                            if (mCoolDownTicks <= 0)
                            {
                                mCoolDownTicks = 0f;

                                if (mAggro)
                                {
                                    if (THGame.GetGameplay().GetHero().mPosition.X < mPosition.X)
                                    {
                                        mMovingDir = QuadropusMovingDirs.Left;
                                    }
                                    else
                                    {
                                        mMovingDir = QuadropusMovingDirs.Right;
                                    }
                                    mCoolDownTicks = ROF;
                                }
                                else
                                {
                                    if (mRandom.Next(0, 2) == 0)
                                    {
                                        mMovingDir = QuadropusMovingDirs.Left;
                                    }
                                    else
                                    {
                                        mMovingDir = QuadropusMovingDirs.Right;
                                    }
                                }
                                
                                // Start jump
                                mSprite.PlayAnimation("QuadropusJump", true);
                                // The launch speed is positive and gravity negative, so vertical
                                // velocity drops by about 0.083 per frame from 2.0 until the peak.
                                mVelocity.Y = mJumpVelocity;
                                THSoundEffect sfx2 = GetAdditionalSound("Roar1");
                                sfx2.Play();

                                mState = QuadropusState.JUMP;
                                // mRising lets the JUMP case detect the peak exactly once.
                                mRising = true;
                            }
                            break;
                        } // IDLE CASE
                        case QuadropusState.JUMP:
                        {
                            // Check for peak
                            if (mRising && mVelocity.Y < 0)
                            {
                                // At the first negative velocity it is reset to zero, so the
                                // descent starts from rest, and gravity is applied again on the
                                // same frame.
                                mRising = false;
                                mVelocity.Y = 0;
                            }

                            // Jump motion
                            mVelocity.Y += mGravity * elapsedFrames;

                            // Terminal velocity
                            if (mVelocity.Y < MAX_FALL_SPEED)
                            {
                                mVelocity.Y = MAX_FALL_SPEED;
                            }

                            // Horizontal speed is rebuilt from the direction every frame, so a
                            // collision that zeroes it does not carry over to the next frame.
                            if (mMovingDir == QuadropusMovingDirs.Right)
                            {
                                mVelocity.X = JUMPING_SPEED * mMultiplier;
                            }
                            else
                            {
                                mVelocity.X = -JUMPING_SPEED * mMultiplier;
                            }

                            // Position and velocity from before the collision are kept so the
                            // second pass below can retry from the starting height.
                            Vector2 initialPosition = mPosition;
                            Vector2 peakIntialVelocity = mVelocity;
                            // Resolves this frame's motion against the tile map and reports in
                            // mCollisionDirs which sides were hit.
                            THRectanglePhysics.ComputeCollision(
                                THGame.GetGameplay().GetCurrentTileMap(),
                                mPosition,
                                mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                                peakIntialVelocity,
                                elapsedFrames,
                                false,
                                out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;

                            // Collision beneath head!
                            if ((results.mCollisionDirs & THCollisionDirs.Top) != 0 ||
                                (results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                // Compute horizontal collisions
                                if ((results.mCollisionDirs & THCollisionDirs.Left) != 0 ||
                                    (results.mCollisionDirs & THCollisionDirs.Right) != 0)
                                {
                                    // When a vertical hit and a horizontal hit happen on the same
                                    // frame, the move is redone from the original height with no
                                    // horizontal speed, this time through the room collision call,
                                    // and its results replace the tile-map results.
                                    peakIntialVelocity.X = 0.0f;
                                    mPosition.Y = initialPosition.Y;

                                    THRectanglePhysics.ComputeCharacterVersusRoomCollision(
                                        this,
                                        THGame.GetGameplay().GetCurrentRoom(),
                                        mPosition,
                                        mSprite.GetLocalCollisionBounds(),
                                        peakIntialVelocity,
                                        elapsedFrames,
                                        false,
                                        out results);
                                    mPosition = results.mNewPosition;
                                    mVelocity = results.mNewVelocity;
                                }
                            }

                            // Collision with floor, land!
                            if ((results.mCollisionDirs & THCollisionDirs.Top) != 0)
                            {
                                // Landing is judged from whichever collision pass ran last; a Top
                                // hit ends the jump.
                                THSoundEffect sfx = GetAdditionalSound("Roar2");
                                sfx.Play(-1f);

                                mSprite.PlayAnimation("QuadropusLand", true);
                                // The land animation plays first, and the idle animation is queued
                                // to follow it.
                                mSprite.QueueAnimation("QuadropusIdle", 0);
                                mState = QuadropusState.IDLE;

                                if (mAggro)
                                {
                                    mCoolDownTicks = AGGRO_COOLDOWN_TICKS;
                                }
                                else
                                {
                                    mCoolDownTicks = COOLDOWN_TICKS;
                                }
                            }
                            break;
                        } // JUMP CASE
                    }

                    // Firing is checked after the state switch, so an aggroed creature shoots
                    // mid-jump as well as on the ground.
                    if (mAggro)
                    {                        
                        Vector2 distance = THGame.GetGameplay().GetHero().mPosition - mPosition;

                        if (Math.Abs(distance.X) <= ATTACK_RANGE_X)
                        {
                            mFireTicks -= elapsedFrames;

                            if (mFireTicks <= 0)
                            {
                                // Fires from the Muzzle0 attachment at pi/2 radians with the
                                // creature's allegiance, then waits ROF frames before the next
                                // shot.
                                mWeapon.Fire(this, "Muzzle0", mAllegiance, (float)Math.PI/2);
                                mFireTicks = ROF;
                            }
                        }
                    }
                }
            }

            // The base update runs every frame, including when the creature is dead, paused or
            // stunned.
            base.UpdateInternal(elapsedFrames);
        }

    };
}
