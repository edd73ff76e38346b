/*
 * Airborne movement for a drone, covering jump start, falling and landing. Init chooses whether
 * the drone launches upward with the jump sound or begins falling, and each Update applies gravity
 * scaled by surface drag, caps falling speed, moves horizontally in the moving direction, resolves
 * room collision and picks the next state. A ceiling hit switches to falling; ground that
 * ElevateToTerrain can settle onto plays the land sound and hands control to the run or idle
 * state. While falling with grace frames left, a jump press still restarts the jump.
 */
namespace WelveRex
{
    class THDroneJumpState : THDroneState
    {
        /// <summary>
        /// Set once the jump button is seen up during the rise; from then the rise uses
        /// GetJumpReleaseGravity.
        /// </summary>
        bool mJumpReleased = false;
        public bool mRising = false;
        /// <summary>
        /// Stays false until LockPosition is seen released, and until then no horizontal movement
        /// is applied.
        /// </summary>
        bool mLockReleased = false;
        /// <summary>
        /// Frames in which a jump press while falling still starts a new jump; it counts down only
        /// in the FALL sub-state.
        /// </summary>
        float mFallingGraceFrames = 0.0f;

        THJumpSubState mSubState;

        internal void SetSubState(THJumpSubState subState, bool restart)
        {
            mSubState = subState;

            THSprite sprite = (THSprite)mDrone.mSprite;

            // Only these three sub-states start an animation; any other value keeps the current
            // one.
            switch (subState)
            {
                case THJumpSubState.STARTJUMP:
                    sprite.PlayAnimation("Jump", restart);
                    break;

                case THJumpSubState.FALL:
                    sprite.PlayAnimation("Fall", restart);
                    break;

                case THJumpSubState.LAND:
                    sprite.PlayAnimation("Land", restart);
                    break;

                default:
                    break;
            }
        }

        public THCharacterState Init(THCharacter character, THJumpSubState subState)
        {
            return Init(character, subState, 0.0f);
        }

        public THCharacterState Init(THCharacter character, THJumpSubState subState, float fallingGraceFrames)
        {
            base.Init(character);

            mJumpReleased = false;
            mLockReleased = false;
            mGrounded = false;
            mDrone.SetGroundCreature(null);
            mFallingGraceFrames = fallingGraceFrames;

            // Starting a jump sets the launch speed; any other starting sub-state counts as
            // already released and removes upward velocity, so the drone begins its fall without
            // rising.
            if (subState == THJumpSubState.STARTJUMP)
            {
                mDrone.mVelocity.Y = mDrone.GetInitialJumpVelocity();
                mDrone.mJumpSound.Play();
                mRising = true;
            }
            else
            {
                mJumpReleased = true;
                mRising = false;

                if (mDrone.mVelocity.Y < 0.0f)
                    mDrone.mVelocity.Y = 0.0f;
            }

            SetSubState(subState, true);

            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            if (mSubState == THJumpSubState.FALL)
            {
                if (mFallingGraceFrames > 0.0f)
                {
                    mFallingGraceFrames -= elapsedFrames;
                    // Restarts through mDrone.mJumpState and runs its Update in the same frame, so
                    // the new jump moves the drone immediately instead of a frame later.
                    if (mDrone.GetInput().ActionDepressed(THInputActions.Jump))
                    {
                        mDrone.mJumpState.Init(mDrone, THJumpSubState.STARTJUMP);
                        return mDrone.mJumpState.Update(elapsedFrames);
                    }
                }
                else
                {
                    mFallingGraceFrames = 0.0f;
                }
            }

            // Any ground creature is dropped at the start of each airborne update.
            mDrone.SetGroundCreature(null);

            if (!mDrone.GetInput().ActionDown(THInputActions.LockPosition))
                mLockReleased = true;

            if (mRising)
            {
                if (!mDrone.GetInput().ActionDown(THInputActions.Jump))
                    mJumpReleased = true;

                // Positive Y is downward here, so the rise ends once gravity turns vertical
                // velocity positive; it is zeroed at the apex and the fall animation starts.
                if (mDrone.mVelocity.Y > 0.0f)
                {
                    mRising = false;
                    mDrone.mVelocity.Y = 0.0f;

                    if (mSubState != THJumpSubState.FALL)
                        SetSubState(THJumpSubState.FALL, true);
                }
            }

            float gravity = mDrone.GetGravity();

            // Rising divides gravity by the vertical drag and falling multiplies it; e.g. drag 0.5
            // doubles gravity on the way up and halves it on the way down.
            if (mRising)
            {
                if (mJumpReleased)
                    gravity = mDrone.GetJumpReleaseGravity();

                gravity /= mDrone.GetCurrentSurfaceEffect().GetDrag().Y;
            }
            else
            {
                gravity *= mDrone.GetCurrentSurfaceEffect().GetDrag().Y;
            }

            gravity *= elapsedFrames;
            mDrone.mVelocity.Y += gravity;

            // Falling speed is capped at 5 times the vertical drag; e.g. drag 0.5 caps it at 2.5
            // per frame.
            if (mDrone.mVelocity.Y > 5.0f * mDrone.GetCurrentSurfaceEffect().GetDrag().Y)
                mDrone.mVelocity.Y = 5.0f * mDrone.GetCurrentSurfaceEffect().GetDrag().Y;

            Microsoft.Xna.Framework.Vector2 velocity;
            float dx = 0.0f;

            // Horizontal speed is a fixed 2 per frame in the moving direction, 0 when that
            // direction is neither Right nor Left, then scaled by horizontal drag.
            if (mLockReleased)
            {
                if (mDrone.mMovingDir == THFacingDirs.Right)
                    dx = 2.0f;
                else if (mDrone.mMovingDir == THFacingDirs.Left)
                    dx = -2.0f;
            }

            velocity = new Microsoft.Xna.Framework.Vector2(dx, mDrone.mVelocity.Y);
            velocity.X *= mDrone.GetCurrentSurfaceEffect().GetDrag().X;

            // Kept so a failed landing or the ceiling-corner retry can restore the vertical
            // position.
            Microsoft.Xna.Framework.Vector2 oldPosition = mDrone.mPosition;

            // Entering a door takes the whole update: vertical velocity is dropped and collision
            // is skipped.
            if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mDrone, velocity, elapsedFrames))
            {
                mDrone.mVelocity.Y = 0.0f;
                return this;
            }

            THCollisionResults collisionResults;

            THRectanglePhysics.ComputeCharacterVersusRoomCollision(
                mDrone,
                THGame.GetGameplay().GetCurrentRoom(),
                mDrone.mPosition,
                mDrone.mSprite.GetLocalCollisionBounds(),
                velocity,
                elapsedFrames,
                false,
                out collisionResults);

            mDrone.mPosition = collisionResults.mNewPosition;
            mDrone.mVelocity = collisionResults.mNewVelocity;

            // if stuck on a ceiling corner, retry without horizontal movement.
            if ((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0 &&
                (collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
            {
                velocity.X = 0;
                // The retry keeps X from the first pass but starts again from the pre-move Y, so
                // it moves only vertically.
                mDrone.mPosition.Y = oldPosition.Y;

                THRectanglePhysics.ComputeCharacterVersusRoomCollision(
                    mDrone,
                    THGame.GetGameplay().GetCurrentRoom(),
                    mDrone.mPosition,
                    mDrone.mSprite.GetLocalCollisionBounds(),
                    velocity,
                    elapsedFrames,
                    false,
                    out collisionResults);

                mDrone.mPosition = collisionResults.mNewPosition;
                mDrone.mVelocity = collisionResults.mNewVelocity;
            }

            mDrone.mSprite.SetPosition(mDrone.mPosition);

            // Tests the requested velocity, not the resolved one, to tell a ceiling hit on the way
            // up.
            if ((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0 &&
                velocity.Y <= 0.0f)
            {
                SetSubState(THJumpSubState.FALL, true);

                Microsoft.Xna.Framework.Vector2 difference = Microsoft.Xna.Framework.Vector2.Zero;

                // A creature found here can still shift the drone by its vertical difference,
                // after which the ground creature is cleared again so the drone stays airborne.
                if (THRectanglePhysics.UpdateGroundCreature(
                    THGame.GetGameplay().GetCurrentRoom(),
                    mDrone.mPosition,
                    mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                    ref difference,
                    mDrone))
                {
                    mDrone.mPosition.Y += difference.Y;
                }
                mDrone.SetGroundCreature(null);
            }
            else if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0 &&
                     mDrone.mVelocity.Y >= 0.0f)
            {
                // Works on a copy so the position only changes if ElevateToTerrain succeeds.
                Microsoft.Xna.Framework.Vector2 elevatedPosition = mDrone.mPosition;
                int groundCollisionTypes;
                bool didElevate = THRectanglePhysics.ElevateToTerrain(
                    THGame.GetGameplay().GetCurrentRoom(),
                    ref elevatedPosition,
                    mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                    false,
                    false,
                    out groundCollisionTypes,
                    mDrone);

                if (didElevate)
                {
                    mDrone.mPosition = elevatedPosition;
                    mDrone.mSprite.SetPosition(mDrone.mPosition);
                }

                // With no ground to settle on, the vertical position goes back to where it was and
                // the requested fall speed is restored, so the drone is still falling next frame.
                if (!didElevate)
                {
                    mDrone.mPosition.Y = oldPosition.Y;
                    mDrone.mVelocity.Y = velocity.Y;
                }
                else
                {
                    mDrone.mLandSound.Play();

                    // Holding Down on landing over a door that EnteredDoorFromAbove accepts keeps
                    // this state instead of landing.
                    if (mDrone.GetInput().ActionDown(THInputActions.Down) && THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mDrone))
                        return this;

                    // Landing with a moving direction and LockPosition up goes straight to
                    // running; otherwise Land plays with IdleAggro queued after it and the idle
                    // state takes over.
                    if (mDrone.mMovingDir != THFacingDirs.None && !mDrone.GetInput().ActionDown(THInputActions.LockPosition))
                    {
                        SetSubState(THJumpSubState.LAND, true);
                        mDrone.mSprite.PlayAnimation("Run", true);
                        return mDrone.mRunState.Init(mDrone);
                    }
                    else
                    {
                        SetSubState(THJumpSubState.LAND, true);
                        mDrone.mSprite.QueueAnimation("IdleAggro", 0);
                        return mDrone.mIdleState.Init(mDrone);
                    }
                }
            }
            else
            {
                // In free flight a creature under the drone, if UpdateGroundCreature finds one,
                // can still shift it vertically.
                Microsoft.Xna.Framework.Vector2 difference = Microsoft.Xna.Framework.Vector2.Zero;

                if (THRectanglePhysics.UpdateGroundCreature(
                    THGame.GetGameplay().GetCurrentRoom(),
                    mDrone.mPosition,
                    mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                    ref difference,
                    mDrone))
                {
                    mDrone.mPosition.Y += difference.Y;
                    mDrone.mSprite.SetPosition(mDrone.mPosition);
                }
            }

            return this;
        }
    }
}
