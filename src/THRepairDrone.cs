/*
 * Implements a small walking robot whose behaviour is a frame-timed state machine in
 * UpdateInternal. The constructor picks the starting state from the map object and the
 * "RepairDronesEnabled" save flag. The possible starts are a falling egg, a dormant egg, an
 * invisible placeholder or a normal idle drone. IDLE and RUN handle patrolling, aggro checks and
 * attacks. RUN hands off to JUMP at walls and drops, TryToAttack hands off to DRILL, and
 * TryToEnterDoor hands off to SUCKINTODOOR, which ends in SetDead. mCooldownFrames is shared by
 * the aggro and attack checks, and the weapon is updated on every active frame along the facing.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THRepairDrone : THCreature
    {
        #region Constants
        private const float AGGRO_RANGE_X = 128f;
        private const float AGGRO_RANGE_Y = 64f;
        private const float DRILL_RANGE = 46f;
        private const float RUN_SPEED = 1.5f;
        private const float DEATH_SPEED = 0.5f;
        private const float ATTACK_PERIOD = 24f;

        // Attack timing
        private const float BASE_IDLE_FRAMES = 64f;
        private const float HATCH_IDLE_FRAMES = 80f; // Hatch
        private const float BASE_AGGRO_SPEED_MULTIPLIER = 1.66f;
        private const float BASE_TURN_FRAMES = 20f;
        private const float BASE_JUMP_HEIGHT = 72f;
        private const float JUMP_TIME = 14f;
        private const float MAX_FALL_SPEED = 5f;
        private const float BASE_COOLDOWN_FRAMES = 24f; // Aggro standard, 24frames / 60 = .4secs

        // Death time
        private const float DEATH_TICKS = 60f;

        // Patrol time
        private const float PATROL_TICKS = 120f;

        // Drill time
        private const float DRILL_TICKS = 12f;

        // Door suction
        private const float DOOR_SUCK_SPEED = 1.5f;
        #endregion

        #region Fields
        // States
        private THRepairDroneState mState = THRepairDroneState.RUN;
        /// <summary>
        /// Scales RUN_SPEED for running, jumping and the jump-time estimate. It is 1 while
        /// patrolling and set to mAggroSpeedMultiplier by EnterAggro, so an aggro drone runs at 1.5
        /// × 1.66 ≈ 2.49 px per frame.
        /// </summary>
        private float mSpeedMultiplier = 1f;
        private float mJumpHeight = BASE_JUMP_HEIGHT;
        /// <summary>
        /// True for drones created as an egg, whether falling or placed. In the constructor it
        /// selects the paused Emerge animation instead of the idle one.
        /// </summary>
        private bool mIsEgg;
        /// <summary>
        /// Set by EnterAggro and cleared in JUMP when a wall is hit on the apex frame. It gates
        /// turning toward the enemy, attacking, and jumping instead of idling at obstacles.
        /// </summary>
        private bool mIsAggro;
        /// <summary>
        /// True from EnterJump until the first JUMP update that sees downward velocity; this is how
        /// the apex frame is detected.
        /// </summary>
        private bool mRising;
        /// <summary>
        /// Set when a hatched drone starts running. It makes RUN and JUMP look for a door each
        /// frame and jump obstacles instead of turning back.
        /// </summary>
        private bool mHeadForExit;
        /// <summary>
        /// Set by HeadForTrace. It makes RUN move without tile physics near the room edges, stop
        /// near the trace, and always jump obstacles.
        /// </summary>
        private bool mHeadForTrace;

        /// <summary>
        /// Copied into mSpeedMultiplier on aggro, and used in the constructor to size mJumpRange.
        /// </summary>
        private float mAggroSpeedMultiplier = BASE_AGGRO_SPEED_MULTIPLIER;

        // Door vars
        private THDoor mDoor;

        // Attack
        private float mMaxCooldownFrames = BASE_COOLDOWN_FRAMES;
        /// <summary>
        /// Frames spent in DRILL; TryToAttack resets it to 0 and the DRILL state compares it
        /// against DRILL_TICKS.
        /// </summary>
        private float mDrillFrames;
        /// <summary>
        /// Fetched once in the constructor, fired by TryToAttack and updated on every active frame
        /// at the end of UpdateInternal.
        /// </summary>
        private THWeapon mWeapon;
        
        // Patrol
        private float mPatrolFrames;

        // Idle
        private float mIdleFrames;

        // General Cooldown
        private float mCooldownFrames;

        // Aggro Turning
        private float mAggroTurnFrames;

        // Common Jump Parameters
        private float mBaseJumpVelocity;
        /// <summary>
        /// Derived together with mBaseJumpVelocity by ComputeJumpParameters, so a jump rises
        /// mJumpHeight pixels in about jumpTime frames. EGGFALL also falls under this gravity.
        /// </summary>
        private float mBaseGravity;
        /// <summary>
        /// Upper bound on enemy distance below which ComputeJumpParameters shortens the jump time.
        /// </summary>
        private float mJumpRange;

        // Origin
        private Vector2 mSpawnPosition;
        #endregion

        #region Creation
        /// <summary>
        /// Sets IDLE first, then lets the map object and save flag override it. A null map object
        /// gives a falling egg in EGGFALL with downward velocity 1. A map object with State "Egg"
        /// gives a dormant EGG only while drones are not enabled, and otherwise a normal idle
        /// drone. Any other map object gives an invisible NONEXISTENT placeholder with ALL
        /// allegiance until drones are enabled.
        /// </summary>
        public THRepairDrone(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            :base(content, creatureData, position)
        {
            mState = THRepairDroneState.IDLE;

            mSpawnPosition = position;

            if (mapObject == null)
            {
                this.mState = THRepairDroneState.EGGFALL;
                mIsEgg = true;
                mVelocity.X = 0;
                mVelocity.Y = 1f;
            }
            else if ((mapObject.mTileProperties != null) && (mapObject.mTileProperties.GetProperty("State") == "Egg"))
            {
                if (!THGame.mGame.GetCurrentSave().IsCompleted("RepairDronesEnabled"))
                {
                    this.mState = THRepairDroneState.EGG;
                    mIsEgg = true;
                }
            }
            else if (!THGame.mGame.GetCurrentSave().IsCompleted("RepairDronesEnabled"))
            {
                this.mState = THRepairDroneState.NONEXISTENT;
                this.mAllegiance = THAllegiance.ALL;
                this.mSprite.SetVisible(false);
            }

            if (mIsEgg)
            {
                mSprite.PlayAnimation("Emerge", true); // This loops because egg may spawn before 8 frames of elapsedTime
                // The egg stays on its emerge frames until HatchAndExit or the EGG state unpauses
                // the sprite.
                mSprite.SetPaused(true);
            }
            else
            {
                mSprite.PlayAnimation("IdleAggro_H", true);
            }

            // Facing follows the map object's horizontal flip; a drone without a map object keeps
            // the facing set by the base class.
            if (mapObject != null)
            {
                if (mapObject.mFlipH)
                {
                    this.mFacing = THFacingDirs.Left;
                }
                else
                {
                    this.mFacing = THFacingDirs.Right;
                }
            }

            // With the default multiplier this is 42 × 1.66 − 12 = 57.72 px. Only enemy distances
            // between 12 and that value change the jump timing.
            this.mJumpRange = 42f * mAggroSpeedMultiplier - DRILL_TICKS;

            mSprite.SetPosition(position);
            // float.MaxValue falls outside that window, so the starting jump uses the fixed
            // JUMP_TIME of 14 frames.
            ComputeJumpParameters(float.MaxValue);

            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("RepairDroneZap");
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Chooses v = −2h/t and g = 2h/t², which put the apex at time t and height v²/2g = h. With
        /// h = 72 and t = 14, v ≈ −10.29 px per frame and g ≈ 0.735 px per frame². For an enemy 40
        /// px away at multiplier 1, t = 40 / 1.5 / 2 ≈ 13.3 frames.
        /// </summary>
        private void ComputeJumpParameters(float enemyDistance)
        {
            float jumpTime = JUMP_TIME;

            if (enemyDistance < mJumpRange && enemyDistance > DRILL_TICKS)
            {
                float baseMoveSpeed = RUN_SPEED * mSpeedMultiplier;
                jumpTime = (enemyDistance / baseMoveSpeed);
                jumpTime *= 0.5f;
            }

            mBaseJumpVelocity = (-2 * mJumpHeight) / jumpTime;
            mBaseGravity = (2 * mJumpHeight) / (jumpTime * jumpTime);
        }

        /// <summary>
        /// Once the save flag is set, a dormant placeholder becomes a visible, friendly idle drone
        /// on room entry. Drones in other states are left as they are.
        /// </summary>
        public override void OnRoomEnter(THRoom room)
        {
            base.OnRoomEnter(room);

            if (THGame.mGame.GetCurrentSave().IsCompleted("RepairDronesEnabled"))
            {
                if (mState == THRepairDroneState.NONEXISTENT)
                {
                    mAllegiance = THAllegiance.FRIEND;
                    mState = THRepairDroneState.IDLE;
                    mSprite.SetVisible(true);
                }
            }
        }

        /// <summary>
        /// Eggs, hatching drones and placeholders ignore all damage and report NONE. Any other hit
        /// that wounds a drone not yet in aggro puts it into aggro.
        /// </summary>
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            if (mState == THRepairDroneState.EGG || mState == THRepairDroneState.HATCH || mState == THRepairDroneState.NONEXISTENT)
            {
                return THDamageResult.NONE;
            }

            THDamageResult result = base.TakeDamage(weapon, attacker, ref collisionResults);
            if (result == THDamageResult.WOUNDED && !mIsAggro)
            {
                EnterAggro();
            }
            return result;
        }

        /// <summary>
        /// Resumes the emerge animation, queues the idle one after it and enters HATCH. HATCH waits
        /// idleFrames before the drone runs left toward an exit. EGGFALL calls this with
        /// HATCH_IDLE_FRAMES on landing.
        /// </summary>
        internal void HatchAndExit(float idleFrames)
        {
            mSprite.SetPaused(false);
            mSprite.QueueAnimation("IdleAggro_H", 0);
            GetAdditionalSound("Hatch").Play();
            mState = THRepairDroneState.HATCH;
            mIdleFrames = idleFrames;
        }

        /// <summary>
        /// Sends the drone running right toward the trace; RUN parks it once it is within 32 px of
        /// the trace's position.
        /// </summary>
        internal void HeadForTrace()
        {
            mHeadForTrace = true;
            mFacing = THFacingDirs.Right;
            mState = THRepairDroneState.RUN;
            mSprite.PlayAnimation("Run_H", true);
        }

        /// <summary>
        /// The stored door is read on every SUCKINTODOOR frame to decide when the drone has fully
        /// passed into it.
        /// </summary>
        private void GetSuckedIntoDoor(THDoor door)
        {
            mSprite.SetPaused(true);
            this.mDoor = door;
            mState = THRepairDroneState.SUCKINTODOOR;
        }

        /// <summary>
        /// Calling this again leaves the speed multiplier unchanged.
        /// </summary>
        private void EnterAggro()
        {
            if (!mIsAggro)
            {
                mSpeedMultiplier = mAggroSpeedMultiplier;
                mIsAggro = true;
            }
        }

        private void EnterIdle(float frames)
        {
            mSprite.PlayAnimation("IdleAggro_H", true);
            mState = THRepairDroneState.IDLE;
            mIdleFrames = frames;
        }

        /// <summary>
        /// The caller supplies the initial vertical velocity, which is negative to rise because Y
        /// grows downward. The X speed is set from the facing on every JUMP frame.
        /// </summary>
        private void EnterJump(float jumpVelocity)
        {
            mVelocity.Y = jumpVelocity;
            GetAdditionalSound("Jump").Play();
            mState = THRepairDroneState.JUMP;
            mRising = true;
            mSprite.PlayAnimation("Jump_H", true);
        }

        /// <summary>
        /// Counts the shared cooldown down. Once the cooldown is at or below zero, the drone goes
        /// aggro if the enemy's center is within 128 px horizontally and 64 px vertically. Without
        /// an enemy the distance stays at float.MaxValue, so this cannot succeed; the cooldown is
        /// not reset here.
        /// </summary>
        private bool TryToEnterAggro(float elapsedFrames, Vector2 enemyDistance)
        {
            if (!mIsAggro)
            {
                mCooldownFrames -= elapsedFrames;
                if (mCooldownFrames <= 0f)
                {
                    if (Math.Abs(enemyDistance.X) <= AGGRO_RANGE_X && Math.Abs(enemyDistance.Y) <= AGGRO_RANGE_Y)
                    {
                        EnterAggro();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The cooldown is clamped at 0, so it waits there rather than going further negative. A
        /// true result makes the caller stop handling the state for this frame.
        /// </summary>
        private bool TryToAttack(float elapsedFrames, Vector2 enemyDistance)
        {
            // Attack when cooldown is up 
            mCooldownFrames -= elapsedFrames;
            if (mCooldownFrames <= 0f)
            {
                mCooldownFrames = 0f;

                // And enemy is close enough
                float distance = enemyDistance.Length();
                // Uses straight-line distance between centers. With no enemy the vector is
                // (MaxValue, MaxValue), whose length overflows to infinity, so no attack happens.
                if (distance <= DRILL_RANGE)
                {
                    // An enemy exactly level on X counts as being to the left, and the drone fires
                    // at 180°.
                    if (enemyDistance.X > 0f)
                    {
                        mFacing = THFacingDirs.Right;
                        mWeapon.Fire(this, MathHelper.ToRadians(0f));
                    }
                    else
                    {
                        mFacing = THFacingDirs.Left;
                        mWeapon.Fire(this, MathHelper.ToRadians(180f));
                    }

                    mState = THRepairDroneState.DRILL;
                    mDrillFrames = 0f;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves a copy of the collision rectangle by this frame's velocity and asks each door of
        /// the current area map whether that rectangle enters it. The first door that answers true
        /// starts the suction. The target room and door outputs are not used.
        /// </summary>
        private bool TryToEnterDoor(float elapsedFrames)
        {
            THDoor door = null;
            RectangleF colBox = GetWorldCollisionBounds().CreateBoundingRect();
            colBox.Location += (mVelocity * elapsedFrames);

            string targetRoom = null;
            string targetDoor = null;
            foreach (THDoor eachDoor in THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetDoorList())
            {
                if (eachDoor.EnteredDoor(ref colBox, ref colBox, false, out targetRoom, out targetDoor))
                {
                    door = eachDoor;
                    break;
                }
            }

            if (door != null)
            {
                GetSuckedIntoDoor(door);
                return true;
            }
            return false;

        }
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && (mDamageStunFrames == 0f))
            {
                THCharacter enemy = GetTargetOpponent();

                // Set up enemy vector, in case we need it
                Vector2 enemyDistance = new Vector2(float.MaxValue, float.MaxValue);
                if (enemy != null)
                {
                    THCollidable enemyBounds = enemy.GetWorldCollisionBounds();
                    enemyDistance = enemyBounds.GetCenter() - GetWorldCollisionBounds().GetCenter();
                    float distance = enemyDistance.Length();
                }

                switch (mState)
                {
                    case THRepairDroneState.IDLE:
                        if (!mIsAggro)
                        {
                            TryToEnterAggro(elapsedFrames, enemyDistance);
                        }

                        // Checked again because the call above may have just set aggro.
                        if (mIsAggro)
                        {
                            // Re-faces the enemy once every 20 frames rather than on every frame.
                            mAggroTurnFrames -= elapsedFrames;
                            if (mAggroTurnFrames < 0f)
                            {
                                mAggroTurnFrames = BASE_TURN_FRAMES;
                                if (enemyDistance.X > 0f)
                                {
                                    mFacing = THFacingDirs.Right;
                                }
                                else
                                {
                                    mFacing = THFacingDirs.Left;
                                }
                            }

                            if (TryToAttack(elapsedFrames, enemyDistance))
                            {
                                break;
                            }
                        }

                        // When there is no attack, the idle timer runs. When it ends, the drone
                        // runs again, and a patrolling drone starts a 120-frame patrol in the
                        // opposite direction. Example cycle: run 120 frames, idle 64, turn, run
                        // 120.
                        mIdleFrames -= elapsedFrames;
                        if (mIdleFrames <= 0f)
                        {
                            mIdleFrames = 0f;
                            mState = THRepairDroneState.RUN;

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
                            mSprite.PlayAnimation("Run_H", true);
                        }

                        break;

                    case THRepairDroneState.RUN:
                        if (!mIsAggro)
                        {
                            TryToEnterAggro(elapsedFrames, enemyDistance);
                        }

                        if (mIsAggro)
                        {
                            // Try to attack
                            if (TryToAttack(elapsedFrames, enemyDistance))
                            {
                                break;
                            }

                            // If we're aggro and enemy is behind us, turn around
                            if ((enemyDistance.X > 0 && mFacing == THFacingDirs.Left) || (enemyDistance.X < 0 && mFacing == THFacingDirs.Right))
                            {
                                EnterIdle(BASE_TURN_FRAMES);
                                break;
                            }
                        }

                        // Move
                        if (mFacing == THFacingDirs.Right)
                        {
                            mVelocity = new Vector2((RUN_SPEED * mSpeedMultiplier), 0f);
                        }
                        else
                        {
                            mVelocity = new Vector2((-RUN_SPEED * mSpeedMultiplier), 0f);
                        }

                        // Door checks use this frame's velocity, so a drone heading for an exit
                        // can be caught before it moves.
                        if (mHeadForExit)
                        {
                            if (TryToEnterDoor(elapsedFrames))
                            {
                                break;
                            }
                        }
                        else if (mHeadForTrace)
                        {
                            // The safe box is the room's pixel bounds shrunk by 48 px on each
                            // side. While the drone is not fully inside it, the drone moves
                            // without tile collision. Once inside, coming within 32 px of the
                            // trace parks it in IDLE with an idle time that does not run out in
                            // practice.
                            RectangleF safeBox = (RectangleF)THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
                            safeBox.X += 48f;
                            safeBox.Width -= 96f;
                            THCollidable drDrone = GetWorldCollisionBounds();
                            if (!safeBox.Contains(drDrone.CreateBoundingRect()))
                            {
                                mPosition += mVelocity * elapsedFrames;
                                break;
                            }
                            else if ((mPosition - THGame.GetGameplay().GetTrace().mPosition).Length() < 32f)
                            {
                                EnterIdle(float.MaxValue);
                                break;
                            }
                        }

                        RectangleF entityBox;
                        bool failedMove = false;

                        // Resolve physics
                        {
                            THCollidable localBounds = GetWorldCollisionBounds();
                            // The box is taken before the move, so the edge probe below uses the
                            // leading edge as it was before this frame's movement.
                            entityBox = localBounds.CreateBoundingRect();
                            THCollisionResults results;
                            failedMove = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, this.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, true, out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;

                            // A blocked move, or a passable point one pixel below the position at
                            // the leading edge, means an obstacle or drop ahead. Drones heading
                            // for the trace or an exit jump, and so do aggro drones. Patrolling
                            // drones idle for 64 frames, after which IDLE reverses their facing.
                            if (mFacing == THFacingDirs.Right)
                            {
                                if (failedMove || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(entityBox.Right, mPosition.Y + 1f)))
                                {
                                    if (mHeadForTrace)
                                    {
                                        EnterJump(mBaseJumpVelocity);
                                    }
                                    else if (mHeadForExit || mIsAggro)
                                    {
                                        EnterJump(mBaseJumpVelocity);
                                    }
                                    else
                                    {
                                        EnterIdle(BASE_IDLE_FRAMES);
                                    }
                                }
                            }
                            else if (mFacing == THFacingDirs.Left)
                            {
                                if (failedMove || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(entityBox.Left, mPosition.Y + 1f)))
                                {
                                    if (mHeadForTrace)
                                    {
                                        EnterJump(mBaseJumpVelocity);
                                    }
                                    else if (mHeadForExit || mIsAggro)
                                    {
                                        EnterJump(mBaseJumpVelocity);
                                    }
                                    else
                                    {
                                        EnterIdle(BASE_IDLE_FRAMES);
                                    }
                                }
                            }

                            // Only plain patrolling counts down the patrol timer; when it ends the
                            // drone idles and then turns back.
                            if (!mIsAggro && !mHeadForExit && !mHeadForTrace)
                            {
                                mPatrolFrames -= elapsedFrames;
                                if (mPatrolFrames <= 0f)
                                {
                                    mPatrolFrames = 0f;
                                    EnterIdle(BASE_IDLE_FRAMES);
                                }
                            }

                            // Handle footsteps
                            if (mSprite.GetFrameIndex() != mSprite.GetPreviousFrameIndex())
                            {
                                // A step sound plays each time the run animation enters frame 1 or
                                // 3.
                                if (mSprite.GetFrameIndex() == 1 || mSprite.GetFrameIndex() == 3)
                                {
                                    GetAdditionalSound("Step").Play();
                                }
                            }
                        }

                        break;

                    case THRepairDroneState.JUMP:
                        // Horizontal speed stays constant through the jump, so only the vertical
                        // velocity shapes the arc.
                        if (mFacing == THFacingDirs.Right)
                        {
                            mVelocity.X = (RUN_SPEED * mSpeedMultiplier);
                        }
                        else
                        {
                            mVelocity.X = (-RUN_SPEED * mSpeedMultiplier);
                        }

                        bool reachedApex = false;
                        // The first update that sees downward velocity marks the apex; the
                        // velocity is zeroed there so the descent starts from rest. With the
                        // default parameters at one frame per update, this happens about 15 frames
                        // into the jump.
                        if (mRising && mVelocity.Y > 0f)
                        {
                            mRising = false;
                            mVelocity.Y = 0f;
                            reachedApex = true;
                        }

                        // Gravity is added each frame, and the fall speed is capped at 5 px per
                        // frame.
                        mVelocity.Y += mBaseGravity * elapsedFrames;
                        if (mVelocity.Y > MAX_FALL_SPEED)
                        {
                            mVelocity.Y = MAX_FALL_SPEED;
                        }

                        bool enterDoor = false;
                        if (mHeadForExit)
                        {
                            enterDoor = TryToEnterDoor(elapsedFrames);
                        }
                        else
                        {
                            enterDoor = false;
                        }

                        if (!enterDoor)
                        {
                            // Resolve physics
                            THCollisionResults results;
                            Vector2 prevPosition = mPosition;
                            Vector2 prevVelocity = mVelocity;
                            THCollidable myCollisionBounds = mSprite.GetLocalCollisionBounds();
                            THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, myCollisionBounds.CreateBoundingRect(), prevVelocity, elapsedFrames, false, out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;

                            // A top or bottom hit combined with a side hit is recomputed from the
                            // previous Y with no horizontal velocity, so that frame's movement is
                            // purely vertical.
                            if (((results.mCollisionDirs & THCollisionDirs.Top) != 0) || ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0))
                            {
                                if (((results.mCollisionDirs & THCollisionDirs.Left) != 0) || ((results.mCollisionDirs & THCollisionDirs.Right) != 0))
                                {
                                    prevVelocity.X = 0;
                                    mPosition.Y = prevPosition.Y;
                                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, myCollisionBounds.CreateBoundingRect(), prevVelocity, elapsedFrames, false, out results);
                                    mPosition = results.mNewPosition;
                                    mVelocity = results.mNewVelocity;
                                }
                            }

                            // Landing returns to RUN with a full 24-frame cooldown before the next
                            // aggro or attack check can pass. A drone heading for the trace turns
                            // left if the trace lies to its left.
                            if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                GetAdditionalSound("Land").Play();
                                mSprite.PlayAnimation("Run_H", true);
                                mState = THRepairDroneState.RUN;
                                mCooldownFrames = mMaxCooldownFrames;

                                if (mHeadForTrace && THGame.GetGameplay().GetTrace().mPosition.X < mPosition.X)
                                {
                                    mFacing = THFacingDirs.Left;
                                }
                            }

                            // Check side collision before changing speed
                            if (mIsAggro)
                            {
                                // Hitting a wall on the apex frame takes the drone out of aggro.
                                if (reachedApex && (results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                                {
                                    mIsAggro = false;
                                    mSpeedMultiplier = mAggroSpeedMultiplier;
                                }
                            }
                        }
                        break;

                    case THRepairDroneState.EGGFALL:
                        // Falls under the gravity computed in the constructor, with the same 5 px
                        // cap.
                        mVelocity.Y += mBaseGravity * elapsedFrames;

                        if (mVelocity.Y > MAX_FALL_SPEED)
                        {
                            mVelocity.Y = MAX_FALL_SPEED;
                        }

                        // Tile collision is skipped until the egg is more than 16 px below where
                        // it was created; until then it simply moves by its velocity.
                        if ((mPosition.Y - mSpawnPosition.Y) > 16f)
                        {
                            THCollisionResults results;
                            THCollidable myCollisionBounds = mSprite.GetLocalCollisionBounds();
                            THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, myCollisionBounds.CreateBoundingRect(), mVelocity, elapsedFrames, false, out results);
                            mPosition = results.mNewPosition;
                            mVelocity = results.mNewVelocity;

                            // Landing hatches the egg with an 80-frame wait, after which it heads
                            // for an exit.
                            if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                // Break the egg
                                HatchAndExit(HATCH_IDLE_FRAMES);
                            }
                        }
                        else
                        {
                            mPosition += mVelocity * elapsedFrames;
                        }
                        break;
                    case THRepairDroneState.EGG:
                        // A dormant egg hatches once the save flag is set, but it goes to IDLE
                        // with 80 frames rather than to HATCH. It therefore stays as a patrolling
                        // drone instead of leaving.
                        if (THGame.mGame.GetCurrentSave().IsCompleted("RepairDronesEnabled"))
                        {
                            mSprite.SetPaused(false);
                            mSprite.QueueAnimation("IdleAggro_H", 0);
                            GetAdditionalSound("Hatch").Play();

                            this.mState = THRepairDroneState.IDLE;
                            this.mIdleFrames = HATCH_IDLE_FRAMES;
                        }
                        break;

                    case THRepairDroneState.HATCH:
                        // After the hatch wait the drone runs left with mHeadForExit set.
                        this.mIdleFrames -= elapsedFrames;
                        if (mIdleFrames <= 0f)
                        {
                            mIdleFrames = 0f;
                            this.mState = THRepairDroneState.RUN;
                            this.mFacing = THFacingDirs.Left;
                            mSprite.PlayAnimation("Run_H", true);
                            this.mHeadForExit = true;
                        }
                        break;

                    case THRepairDroneState.SUCKINTODOOR:
                       // Moves 1.5 px per frame along the facing and applies the new position
                       // through SetPosition.
                       switch (this.mFacing)
                        {
                            case THFacingDirs.Right:
                                mPosition.X += (DOOR_SUCK_SPEED * elapsedFrames);
                                break;

                            case THFacingDirs.Left:
                                mPosition.X -= (DOOR_SUCK_SPEED * elapsedFrames);
                                break;
                        }

                        SetPosition(mPosition);

                        {
                            THCollidable positionBounds = GetWorldCollisionBounds();
                            RectangleF myBox = positionBounds.CreateBoundingRect();
                            RectangleF visualBox = GetVisualBounds();
                            // The union of the collision and visual bounds is compared with the
                            // door's collision box. Facing right, the drone is in once the union's
                            // left edge is past the door's left edge. Facing left, it is in once
                            // the union's right edge is before the door's right edge. Then it is
                            // marked dead.
                            RectangleF bounds = RectangleF.Union(myBox, visualBox);

                            bool inDoor = false;
                            RectangleF doorBox = mDoor.GetWorldCollisionBounds().CreateBoundingRect();

                            switch (this.mFacing)
                            {
                                case THFacingDirs.Right:
                                    if (bounds.Left > doorBox.Left)
                                    {
                                        inDoor = true;
                                    }
                                    break;

                                case THFacingDirs.Left:
                                    if (bounds.Right < doorBox.Right)
                                    {
                                        inDoor = true;
                                    }
                                    break;
                            }

                            if (inDoor)
                                SetDead();
                        }
                        break;

                    case THRepairDroneState.DRILL:
                        // The drill lasts 12 frames, after which the drone runs again with a
                        // 24-frame cooldown.
                        mDrillFrames += elapsedFrames;
                        if (mDrillFrames >= DRILL_TICKS)
                        {
                            mSprite.PlayAnimation("Run_H", true);
                            mState = THRepairDroneState.RUN;
                            mCooldownFrames = mMaxCooldownFrames;
                        }
                        break;

                    case THRepairDroneState.DYING:
                        break;
                }

                float weaponAngle;
                // Facing left flips the sprite and aims the weapon at 180°; any other facing draws
                // unflipped and aims at 0°.
                if (mFacing == THFacingDirs.Left)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    weaponAngle = THUtil.DegreesToRadians(180f);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                    weaponAngle = THUtil.DegreesToRadians(0f);
                }

                Vector2 pos = mSprite.GetAttachmentPoint(0);
                // The weapon is updated from attachment point 0 on every active frame, whether or
                // not it fired.
                mWeapon.Update(elapsedFrames, true, this, pos, pos, Vector2.Zero, weaponAngle, weaponAngle, SpriteEffects.None);
            }

            base.UpdateInternal(elapsedFrames);
        }
        #endregion
    }
}
