/*
 * Drives a mutant enemy as a per-frame state machine. It may start buried, asleep or idle, patrols
 * back and forth while calm, and once aggressive chases its opponent with leaping or tongue
 * attacks. The constructor reads map properties to pick the start state and the Tongue or Strong
 * variant, and the fields set there feed ComputeJumpParameters, TryToAttack and the IDLE and RUN
 * branches of UpdateInternal. EnterAggro is the only place that sets aggression, reached from
 * proximity checks, from wounds in TakeDamage and from an ADDRESS glitch. Jump velocity and
 * gravity are computed ahead of time and applied only when EnterJump starts a jump; landing
 * returns the mutant to RUN with its cooldown reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THMutant : THCreature
    {
        /// <summary>
        /// Distances are in world pixels and times in frames; the wakeup and underground ranges are
        /// compared with the straight-line distance to the opponent, the aggro pair with each axis
        /// separately.
        /// </summary>
        const float WAKEUP_RANGE = 32.0f;
        const float UNDERGROUND_ATTACK_RANGE = 38.0f;
        const float AGGRO_RANGE_X = 128.0f;
        const float AGGRO_RANGE_Y = 64.0f;
        const float CLAW_RANGE = 48.0f;
        const float TONGUE_RANGE = 46.0f;
        const float RUN_SPEED = 1.5f;
        const float DEATH_SPEED = 0.5f;
        const float ATTACK_PERIOD = 24.0f;
        const float BASE_IDLE_FRAMES = 64.0f;
        const float STRONG_IDLE_FRAMES = 32.0f;
        const float BASE_AGGRO_SPEED_MULTIPLIER = 1.66f;
        const float STRONG_AGGRO_SPEED_MULTIPLIER = 2.0f;
        const float STARTLE_FRAMES = 10.0f;
        const float BASE_TURN_FRAMES = 40.0f;
        const float STRONG_TURN_FRAMES = 20.0f;
        const float AGGRO_TURN_FRAMES = 20.0f;
        const float BASE_JUMP_HEIGHT = 40.0f;
        const float STRONG_JUMP_HEIGHT = 64.0f;
        const float SURPRISE_JUMP_HEIGHT = 72.0f;
        const float JUMP_TIME = 14.0f;
        const float MAX_FALL_SPEED = 5.0f;
        const float BASE_COOLDOWN_FRAMES = 40.0f;
        const float STRONG_COOLDOWN_FRAMES = 10.0f;
        const float DEATH_TICKS = 60.0f;
        const float PATROL_TICKS = 120.0f;
        /// <summary>
        /// The constructor always replaces this RUN default with UNDERGROUND, SLEEP or IDLE.
        /// </summary>
        THMutantState mState = THMutantState.RUN;
        float mPatrolFrames;
        float mIdleFrames;
        /// <summary>
        /// One countdown shared by aggro checks and attacks; it starts at zero so the first check
        /// can fire at once, and is reset to mMaxCooldownFrames on each landing or finished tongue
        /// attack.
        /// </summary>
        float mCooldownFrames;
        /// <summary>
        /// Scales RUN_SPEED for running and jumping: 1 while calm, mAggroSpeedMultiplier once
        /// aggressive, so a base mutant moves 1.5 and then about 2.49 pixels per frame.
        /// </summary>
        float mSpeedMultiplier = 1.0f;
        /// <summary>
        /// Countdown between re-facing the opponent while idle and aggressive; it starts at zero,
        /// so the first aggressive idle frame turns at once.
        /// </summary>
        float mAggroTurnFrames;
        bool mIsAggro = false;
        /// <summary>
        /// True from takeoff until vertical velocity turns downward; while true no claw swing is
        /// tried and a leap out of the ground ignores tile collision.
        /// </summary>
        bool mRising = false;
        bool mClawing = false;
        float mJumpHeight = BASE_JUMP_HEIGHT;
        /// <summary>
        /// Set only for the surprise leap out of the ground: horizontal speed is left alone during
        /// that jump and the rise passes through solid tiles until the apex.
        /// </summary>
        bool mIsJumpingFromUnderground = false;
        bool mUseTongue = false;
        /// <summary>
        /// Takeoff velocity and gravity pairs for normal and surprise jumps, rebuilt by
        /// ComputeJumpParameters; mCurrentGravity holds whichever gravity EnterJump applied.
        /// </summary>
        float mBaseJumpVelocity;
        float mBaseGravity;
        float mSurpriseJumpVelocity;
        float mSurpriseGravity;
        float mCurrentGravity;
        float mJumpRange;
        float mAggroSpeedMultiplier = BASE_AGGRO_SPEED_MULTIPLIER;
        /// <summary>
        /// Variant settings: the Strong subtype swaps these base values in the constructor for a
        /// higher jump, faster aggro, shorter cooldown, turn and idle times, and also retunes its
        /// jump arc every frame.
        /// </summary>
        bool mIsStrong = false;
        float mMaxCooldownFrames = BASE_COOLDOWN_FRAMES;
        float mTurnFrames = BASE_TURN_FRAMES;
        float mMaxIdleFrames = BASE_IDLE_FRAMES;

        public THMutant(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            // A blocked point 8 pixels above the spawn position means the mutant sits inside
            // terrain, so it starts buried and waits to burst out.
            if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(position.X, position.Y - 8.0f)))
            {
                mState = THMutantState.UNDERGROUND;
                mSprite.PlayAnimation("MutantSleep", true);
            }
            else if (mapObject != null && mapObject.mTileProperties.GetProperty("State") == "Sleeping")
            {
                mState = THMutantState.SLEEP;
                mSprite.PlayAnimation("MutantSleep", true);
            }
            else
            {
                mState = THMutantState.IDLE;
                mSprite.PlayAnimation("MutantIdleAggro", true);
            }
            // Subtype and facing come only from the map object; without one the mutant keeps the
            // base variant and the inherited facing.
            if (mapObject != null)
            {
                if (mapObject.mTileProperties.GetProperty("SubType") == "Tongue")
                {
                    mUseTongue = true;
                }
                else if (mapObject.mTileProperties.GetProperty("SubType") == "Strong")
                {
                    mIsStrong = true;
                    mJumpHeight = STRONG_JUMP_HEIGHT;
                    mAggroSpeedMultiplier = STRONG_AGGRO_SPEED_MULTIPLIER;
                    mMaxCooldownFrames = STRONG_COOLDOWN_FRAMES;
                    mTurnFrames = STRONG_TURN_FRAMES;
                    mMaxIdleFrames = STRONG_IDLE_FRAMES;
                }
                if (mapObject.mFlipH)
                {
                    mFacing = THFacingDirs.Right;
                }
                else
                {
                    mFacing = THFacingDirs.Left;
                }
            }

            // Reach of a leap attack, growing with aggro speed: base 42 × 1.66 − 12 ≈ 57.7 pixels,
            // Strong 42 × 2 − 12 = 72 pixels.
            mJumpRange = 42.0f * mAggroSpeedMultiplier - 12.0f;
            mSprite.SetPosition(position);

            // float.MaxValue fails the range test inside, so the initial arc uses the fixed
            // JUMP_TIME.
            ComputeJumpParameters(float.MaxValue);
        }

        override public void OnRoomEnter(THRoom room)
        {
            base.OnRoomEnter(room);
            // Preloads the debris burst that UpdateInternal starts when a buried mutant surfaces.
            THGame.GetGameplay().GetEffectsManager().CacheExplosion("MutantDebris");
        }

        /// <summary>
        /// Solves an arc of height mJumpHeight whose apex comes after jumpTimeFrames: velocity
        /// −2h/t and gravity 2h/t² peak at exactly h on frame t. With 40 pixels and 14 frames that
        /// is about −5.71 and 0.408 per frame. The surprise pair uses a fixed 144 in place of 2h,
        /// about −10.29 and 0.735, which peaks at 72 pixels on the same frame.
        /// </summary>
        void ComputeJumpParameters(float enemyDistance)
        {
            float jumpTimeFrames = JUMP_TIME;

            // Between 12 pixels and mJumpRange the apex time becomes half the frames needed to
            // cover the distance at the current run speed, so the arc comes down near the target.
            // Example: Strong and aggressive, speed 1.5 × 2 = 3, distance 48 gives 16 frames and
            // an apex at frame 8. Otherwise, including when there is no opponent, JUMP_TIME is
            // used.
            if (enemyDistance < mJumpRange && enemyDistance > 12.0f)
            {
                float speed = RUN_SPEED * mSpeedMultiplier;
                jumpTimeFrames = enemyDistance / speed;
                jumpTimeFrames *= 0.5f;
            }

            mBaseJumpVelocity = -2.0f * mJumpHeight / jumpTimeFrames;
            mBaseGravity = 2.0f * mJumpHeight / (jumpTimeFrames * jumpTimeFrames);

            mSurpriseJumpVelocity = -12.0f * 12.0f / jumpTimeFrames;
            mSurpriseGravity = 12.0f * 12.0f / (jumpTimeFrames * jumpTimeFrames);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            // Only a WOUNDED result rouses the mutant; every result is passed back unchanged.
            THDamageResult ret = base.TakeDamage(weapon, attacker, ref collisionResults);
            if (ret == THDamageResult.WOUNDED)
            {
                if (!mIsAggro)
                {
                    EnterAggro();
                }
            }
            return ret;
        }

        /// <summary>
        /// Does nothing once aggressive. It raises speed for all later running and jumping; a
        /// sleeper is first startled in idle for STARTLE_FRAMES, a buried one leaps out on the
        /// surprise arc, and any other state carries on as it was.
        /// </summary>
        void EnterAggro()
        {
            if (!mIsAggro)
            {
                GetAdditionalSound("Roar1").Play();
                mSpeedMultiplier = mAggroSpeedMultiplier;
                mIsAggro = true;
                if (mState == THMutantState.SLEEP)
                {
                    EnterIdle(STARTLE_FRAMES);
                }
                else if (mState == THMutantState.UNDERGROUND)
                {
                    EnterJump(mSurpriseJumpVelocity, mSurpriseGravity);
                    // Set after EnterJump so UpdateInternal skips collision while the mutant rises
                    // out of the ground.
                    mIsJumpingFromUnderground = true;
                }
            }
        }

        /// <summary>
        /// Also used as a pause before turning: while idle, the aggressive branch re-faces the
        /// opponent and the calm branch flips facing when the time runs out.
        /// </summary>
        void EnterIdle(float frames)
        {
            mSprite.PlayAnimation("MutantIdleAggro", true);
            mState = THMutantState.IDLE;
            mIdleFrames = frames;
        }

        /// <summary>
        /// Starts upward motion; each following JUMP frame adds mCurrentGravity, and mRising marks
        /// the part before the apex.
        /// </summary>
        void EnterJump(float jumpVelocity, float gravity)
        {
            mVelocity.Y = jumpVelocity;
            mCurrentGravity = gravity;
            GetAdditionalSound("Roar2").Play();
            mState = THMutantState.JUMP;
            mRising = true;
            mSprite.PlayAnimation("MutantJump", true);
        }

        /// <summary>
        /// Only a calm mutant counts down the shared cooldown here; once it has run out, an
        /// opponent within 128 pixels horizontally and 64 vertically triggers aggro. With no
        /// opponent both axes are float.MaxValue and never qualify.
        /// </summary>
        bool TryToEnterAggro(float elapsedFrames, Vector2 enemyDistance)
        {
            if (!mIsAggro)
            {
                mCooldownFrames -= elapsedFrames;
                if (mCooldownFrames <= 0.0f)
                {
                    if (Math.Abs(enemyDistance.X) <= AGGRO_RANGE_X &&
                        Math.Abs(enemyDistance.Y) <= AGGRO_RANGE_Y)
                    {
                        EnterAggro();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts down the same cooldown and, once it has run out, clamps it to zero so an attack
        /// starts the moment an opponent is in reach. Returns true only when an attack began, so
        /// callers end the frame's processing.
        /// </summary>
        bool TryToAttack(float elapsedFrames, Vector2 enemyDistance)
        {
            mCooldownFrames -= elapsedFrames;
            if (mCooldownFrames <= 0.0f)
            {
                mCooldownFrames = 0.0f;

                // Tongue mutants lash out within 46 pixels and never leap to attack; others leap
                // within mJumpRange using the base arc. Both first turn toward the opponent.
                if (mUseTongue)
                {
                    if (enemyDistance.Length() <= TONGUE_RANGE)
                    {
                        if (enemyDistance.X > 0.0f)
                        {
                            mFacing = THFacingDirs.Right;
                        }
                        else
                        {
                            mFacing = THFacingDirs.Left;
                        }
                        GetAdditionalSound("Tongue").Play();
                        mSprite.PlayAnimation("MutantTongueAttack", true);
                        mState = THMutantState.TONGUE;
                        return true;
                    }
                }
                else
                {
                    if (enemyDistance.Length() <= mJumpRange)
                    {
                        if (enemyDistance.X > 0.0f)
                        {
                            mFacing = THFacingDirs.Right;
                        }
                        else
                        {
                            mFacing = THFacingDirs.Left;
                        }
                        EnterJump(mBaseJumpVelocity, mBaseGravity);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does not call the base version; it sets DYING so UpdateInternal drifts and flickers the
        /// body for DEATH_TICKS.
        /// </summary>
        public override void BeginDeath()
        {
            mIsDying = true;
            GetAdditionalSound("MutantDeath").Play();
            mSprite.PlayAnimation("MutantWoundDeath", true);
            mDeathTicks = DEATH_TICKS;
            mState = THMutantState.DYING;
        }

        public override void Glitch(THGlitchType glitchType) //when we take an ADDRESS hit, make all mutants enter aggro
        {
            base.Glitch(glitchType);
            if (glitchType == THGlitchType.ADDRESS)
            {
                // EnterAggro is private but callable on other instances of the same class, so
                // every mutant in the current room, this one included, turns aggressive.
                List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
                for (int i = 0; i < creatures.Count; ++i)
                {
                    THMutant mutant = creatures[i] as THMutant;
                    if (mutant != null)
                    {
                        mutant.EnterAggro();
                    }
                }
            }
        }

        /// <summary>
        /// Refills the list from scratch on each call. Every entry in the room's creature list must
        /// be a THCreature, or the cast throws InvalidCastException.
        /// </summary>
        public override void GetOpponents(List<THCharacter> opponents)
        {
            opponents.Clear();
            List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();

            if (IsGlitched(THGlitchType.ADDRESS)) // if we are glitched, all other enemies are opponents
            {
                for (int i = 0; i < creatures.Count; ++i)
                {
                    THCreature creature = (THCreature)creatures[i];
                    if (creature.IsAlive() && !creature.IsDying() && creature != this)
                    {
                        opponents.Add(creature);
                    }
                }
                // The hero is added last and unconditionally while this mutant is glitched.
                opponents.Add(THGame.GetGameplay().GetHero());
            }
            else // otherwise, if any enemies are glitched, those are the only opponents
            {
                for (int i = 0; i < creatures.Count; ++i)
                {
                    THCreature creature = (THCreature)creatures[i];
                    if (creature.IsGlitched(THGlitchType.ADDRESS) && creature.IsAlive() && !creature.IsDying())
                    {
                        opponents.Add(creature);
                    }
                }
                // This mutant is never listed in this branch because it is not glitched; with no
                // glitched creatures the base selection applies.
                if (opponents.Count == 0)
                {
                    base.GetOpponents(opponents);
                }
            }
        }

        /// <summary>
        /// A dead, paused or damage-stunned mutant skips all behaviour and facing updates but still
        /// reaches base.UpdateInternal at the end.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                // With no opponent, enemyDistance stays at float.MaxValue on both axes, so every
                // range check below fails and the mutant only patrols.
                THCharacter opponent = GetTargetOpponent();
                Vector2 enemyDistance = new Vector2(float.MaxValue, float.MaxValue);
                float distanceSquared = float.MaxValue;
                if (opponent != null)
                {
                    enemyDistance = opponent.GetWorldCollisionBounds().GetCenter() - GetWorldCollisionBounds().GetCenter();
                    // distanceSquared holds the straight-line distance between collision centres
                    // and is compared directly with the pixel ranges.
                    distanceSquared = enemyDistance.Length();
                }

                // Strong mutants retune their arc every frame so that a leap launched now lands
                // near the opponent.
                if (mIsStrong)
                {
                    ComputeJumpParameters(distanceSquared);
                }

                switch (mState)
                {
                    case THMutantState.UNDERGROUND:
                        {
                            if (distanceSquared < UNDERGROUND_ATTACK_RANGE)
                            {
                                // Surfacing throws debris 32 pixels above the feet, then
                                // EnterAggro starts the surprise leap.
                                Vector2 debrisLoc = mPosition;
                                debrisLoc.Y -= 32.0f;
                                THGame.GetGameplay().GetEffectsManager().StartExplosion("MutantDebris", debrisLoc, null, null, THAllegiance.NONE);
                                EnterAggro();
                            }
                            break;
                        }

                    case THMutantState.SLEEP:
                        {
                            if (distanceSquared < WAKEUP_RANGE)
                            {
                                EnterAggro();
                            }
                            break;
                        }

                    case THMutantState.IDLE:
                        {
                            if (!mIsAggro)
                            {
                                TryToEnterAggro(elapsedFrames, enemyDistance);
                            }
                            // This is a second check rather than an else, so a mutant that has
                            // just turned aggressive acts in the same frame.
                            if (mIsAggro)
                            {
                                // Facing changes at most once every AGGRO_TURN_FRAMES instead of
                                // on every frame.
                                mAggroTurnFrames -= elapsedFrames;
                                if (mAggroTurnFrames < 0.0f)
                                {
                                    mAggroTurnFrames = AGGRO_TURN_FRAMES;
                                    if (enemyDistance.X > 0.0f)
                                    {
                                        mFacing = THFacingDirs.Right;
                                    }
                                    else
                                    {
                                        mFacing = THFacingDirs.Left;
                                    }
                                }
                                // A started attack ends the frame and leaves the idle timer
                                // untouched.
                                if (TryToAttack(elapsedFrames, enemyDistance))
                                {
                                    break;
                                }
                            }
                            // When idle time runs out the mutant runs; a calm one also turns
                            // around and starts a fresh 120-frame patrol leg, which produces
                            // back-and-forth patrolling.
                            mIdleFrames -= elapsedFrames;
                            if (mIdleFrames <= 0.0f)
                            {
                                mIdleFrames = 0.0f;
                                mState = THMutantState.RUN;
                                if (!mIsAggro)
                                {
                                    mPatrolFrames = PATROL_TICKS;
                                    if (mFacing == THFacingDirs.Right)
                                    {
                                        mFacing = THFacingDirs.Left;
                                    }
                                    else
                                    {
                                        mFacing = THFacingDirs.Right;
                                    }
                                }
                                mSprite.PlayAnimation("MutantRun", true);
                            }
                            break;
                        }

                    case THMutantState.RUN:
                        {
                            if (!mIsAggro)
                            {
                                TryToEnterAggro(elapsedFrames, enemyDistance);
                            }
                            if (mIsAggro)
                            {
                                // An aggressive runner attacks if it can; if the opponent is
                                // behind it, it stops in idle for mTurnFrames (40, or 20 for
                                // Strong), and the aggressive idle logic turns it round.
                                if (TryToAttack(elapsedFrames, enemyDistance))
                                {
                                    break;
                                }
                                else if ((enemyDistance.X > 0.0f && mFacing == THFacingDirs.Left) ||
                                         (enemyDistance.X < 0.0f && mFacing == THFacingDirs.Right))
                                {
                                    EnterIdle(mTurnFrames);
                                    break;
                                }
                            }
                            if (mFacing == THFacingDirs.Right)
                            {
                                mVelocity.X = RUN_SPEED * mSpeedMultiplier;
                            }
                            else
                            {
                                mVelocity.X = -RUN_SPEED * mSpeedMultiplier;
                            }
                            // The bounding rect is taken before the move; its leading edge, one
                            // pixel below the new feet, is probed for a drop.
                            RectangleF boundingRect = GetWorldCollisionBounds().CreateBoundingRect();
                            THCollisionResults results;
                            // The return value of ComputeCollision is used as the falling flag.
                            bool falling = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, true, out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;
                            if (mFacing == THFacingDirs.Right)
                            {
                                // Running off an edge makes an aggressive mutant leap across and a
                                // calm one stop in idle, which then turns it back.
                                if (falling || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingRect.Right, mPosition.Y + 1.0f)))
                                {
                                    if (mIsAggro)
                                    {
                                        EnterJump(mBaseJumpVelocity, mBaseGravity);
                                    }
                                    else
                                    {
                                        EnterIdle(mMaxIdleFrames);
                                    }
                                }
                            }
                            else if (mFacing == THFacingDirs.Left)
                            {
                                if (falling || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingRect.Left, mPosition.Y + 1.0f)))
                                {
                                    if (mIsAggro)
                                    {
                                        EnterJump(mBaseJumpVelocity, mBaseGravity);
                                    }
                                    else
                                    {
                                        EnterIdle(mMaxIdleFrames);
                                    }
                                }
                            }
                            // A calm runner stops after its 120-frame patrol leg even if no edge
                            // was reached.
                            if (!mIsAggro)
                            {
                                mPatrolFrames -= elapsedFrames;
                                if (mPatrolFrames <= 0.0f)
                                {
                                    mPatrolFrames = 0.0f;
                                    EnterIdle(mMaxIdleFrames);
                                }
                            }

                            // Footsteps play once per change of run-animation frame, on frames 3
                            // and 7.
                            if (mSprite.GetFrameIndex() != mSprite.GetPreviousFrameIndex())
                            {
                                if (mSprite.GetFrameIndex() == 3 || mSprite.GetFrameIndex() == 7)
                                {
                                    THGame.mGame.mAudio.mFootstepSound.Play();
                                }
                            }
                            break;
                        }

                    case THMutantState.JUMP:
                        {
                            // Horizontal speed is reapplied on every frame of a normal jump; the
                            // surprise leap keeps whatever X velocity it had.
                            if (!mIsJumpingFromUnderground)
                            {
                                if (mFacing == THFacingDirs.Right)
                                {
                                    mVelocity.X = RUN_SPEED * mSpeedMultiplier;
                                }
                                else
                                {
                                    mVelocity.X = -RUN_SPEED * mSpeedMultiplier;
                                }
                            }

                            bool trueAggroJump = false;
                            // At the apex the upward motion is cut to zero, and trueAggroJump
                            // marks that single frame.
                            if (mRising)
                            {
                                if (mVelocity.Y > 0.0f)
                                {
                                    mRising = false;
                                    mVelocity.Y = 0.0f;
                                    trueAggroJump = true;
                                }
                            }
                            else if (!mClawing && distanceSquared < CLAW_RANGE)
                            {
                                // After the apex, an opponent within 48 pixels triggers one claw
                                // swing per jump; mClawing clears on landing.
                                mSprite.PlayAnimation("MutantJumpAttack", true);
                                mClawing = true;
                            }
                            // Fall speed is capped at 5 pixels per frame.
                            mVelocity.Y += mCurrentGravity * elapsedFrames;
                            if (mVelocity.Y > MAX_FALL_SPEED)
                            {
                                mVelocity.Y = MAX_FALL_SPEED;
                            }
                            // A buried mutant rises straight through terrain without collision
                            // until its apex.
                            if (mRising && mIsJumpingFromUnderground)
                            {
                                mPosition += mVelocity * elapsedFrames;
                            }
                            else
                            {
                                THCollisionResults results;
                                Vector2 prevPosition = mPosition;
                                Vector2 prevVelocity = mVelocity;
                                THCollidable collidable = mSprite.GetLocalCollisionBounds();
                                // For a multi-part collider only the first child box is used for
                                // terrain collision while jumping.
                                if (collidable.mType == THCollidableType.MULTI)
                                {
                                    collidable = collidable.GetChildCollision(0);
                                }
                                THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, collidable.CreateBoundingRect(), mVelocity, elapsedFrames, false, out results);
                                mPosition = results.mNewPosition;
                                mVelocity = results.mNewVelocity;
                                // Hitting a floor or ceiling and a wall in the same step is
                                // retried from the previous height with no horizontal motion, so a
                                // corner contact resolves as a vertical move only.
                                if ((results.mCollisionDirs & (THCollisionDirs.Top | THCollisionDirs.Bottom)) != 0 &&
                                    (results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                                {
                                    prevVelocity.X = 0.0f;
                                    mPosition.Y = prevPosition.Y;
                                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, collidable.CreateBoundingRect(), prevVelocity, elapsedFrames, false, out results);
                                    mPosition = results.mNewPosition;
                                    mVelocity = results.mNewVelocity;
                                }
                                if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                                {
                                    GetAdditionalSound("Roar3").Play();
                                    mSprite.PlayAnimation("MutantRun", true);
                                    mState = THMutantState.RUN;
                                    // The cooldown restarts on landing: 40 frames, or 10 for
                                    // Strong, before the next attack or aggro check.
                                    mCooldownFrames = mMaxCooldownFrames;
                                    mClawing = false;
                                    mIsJumpingFromUnderground = false;
                                }
                                // A wall struck on the apex frame of an aggressive jump drops
                                // aggro, so the mutant returns to calm behaviour until something
                                // rouses it again.
                                if ((mIsAggro && trueAggroJump) &&
                                    ((results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0))
                                {
                                    mIsAggro = false;
                                    mSpeedMultiplier = mAggroSpeedMultiplier;
                                }
                            }
                            break;
                        }

                    case THMutantState.TONGUE:
                        {
                            // The mutant stays rooted until the tongue animation finishes, then
                            // resumes running with a full cooldown.
                            if (mSprite.IsFinished())
                            {
                                mSprite.PlayAnimation("MutantRun", true);
                                mState = THMutantState.RUN;
                                mCooldownFrames = mMaxCooldownFrames;
                            }
                            break;
                        }

                    case THMutantState.DYING:
                        {
                            // The body slides backward against its facing at DEATH_SPEED, with no
                            // vertical motion and no collision.
                            if (mFacing == THFacingDirs.Right)
                            {
                                mVelocity.X = -DEATH_SPEED;
                            }
                            else
                            {
                                mVelocity.X = DEATH_SPEED;
                            }
                            mVelocity.Y = 0.0f;
                            mPosition += mVelocity * elapsedFrames;
                            mSprite.SetPosition(mPosition);
                            // alpha grows from 0 to 1 as mDeathTicks falls from 60, shortening the
                            // flicker period from 4 to 2 ticks. Example: at 60 ticks the period is
                            // 4, and the sprite is hidden whenever mDeathTicks mod 4 exceeds 2.
                            float alpha = 1.0f - mDeathTicks / DEATH_TICKS;
                            float flickerPeriod = MathHelper.Lerp(4.0f, 2.0f, alpha);
                            if ((mDeathTicks % flickerPeriod) > (flickerPeriod * 0.5f))
                            {
                                mSprite.SetVisible(false);
                            }
                            else
                            {
                                mSprite.SetVisible(true);
                            }
                            break;
                        }
                }
                // The sprite art faces left, so facing Right is drawn flipped.
                if (mFacing == THFacingDirs.Right)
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
