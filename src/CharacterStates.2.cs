/*
 * Character behaviour runs as a state machine. Each state's Update returns the state to run next
 * frame, and Init resets a state object and hands the same object back, so a transition reads as
 * return someState.Init(...). THCharacterState supplies the defaults. THDroneJumpState drives the
 * drone through the air: Init puts it either rising from a launch or falling from rest. Each
 * Update applies input, gravity scaled by surface drag, a door check and room collision. On
 * landing it hands off to the run or idle state, and during grace frames a Jump press restarts it
 * as a fresh jump.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Base state whose defaults let the character fire, leave aiming alone and stay in the same
    /// state; subclasses override only what they change.
    /// </summary>
    class THCharacterState
    {
        public THCharacter mCharacter;

        /// <summary>
        /// Returns this so a caller can chain the reset into its return statement.
        /// </summary>
        public virtual THCharacterState Init(THCharacter character)
        {
            mCharacter = character;
            return this;
        }

        public virtual bool CanFire()
        {
            return true;
        }

        public virtual THAimingDirs GetAimingDirOverride()
        {
            return THAimingDirs.NONE;
        }

        /// <summary>
        /// Returning this keeps the current state for the next frame; any other state returned
        /// becomes the active one.
        /// </summary>
        public virtual THCharacterState Update(float elapsedFrames)
        {
            return this;
        }

        public virtual void DebugDraw(SpriteBatch spriteBatch, THCamera camera)
        {
        }
    }

    class THDroneJumpState : THDroneState
    {
        /// <summary>
        /// Once true, rising uses the jump-release gravity instead of normal gravity, cutting the
        /// jump short; only Init clears it.
        /// </summary>
        private bool mJumpReleased;
        public bool mRising;
        /// <summary>
        /// Horizontal drift stays zero until LockPosition has been seen up at least once since
        /// Init; after that it stays allowed.
        /// </summary>
        private bool mLockReleased;
        /// <summary>
        /// While above zero during FALL, a Jump press still starts a full jump.
        /// </summary>
        private float mFallingGraceFrames;
        private THJumpSubState mSubState;

        /// <summary>
        /// restart is passed to PlayAnimation; any substate other than the three listed is stored
        /// but leaves the animation as it is.
        /// </summary>
        internal void SetSubState(THJumpSubState subState, bool restart)
        {
            mSubState = subState;
            THSprite sprite = mDrone.mSprite;
            switch (subState)
            {
                case THJumpSubState.STARTJUMP:
                    {
                        sprite.PlayAnimation("Jump", restart);
                        break;
                    }
                case THJumpSubState.FALL:
                    {
                        sprite.PlayAnimation("Fall", restart);
                        break;
                    }
                case THJumpSubState.LAND:
                    {
                        sprite.PlayAnimation("Land", restart);
                        break;
                    }
            }
        }

        public THCharacterState Init(THCharacter character, THJumpSubState subState)
        {
            // Zero grace frames, so a fall entered through this overload can't be turned into a
            // jump.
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

            // Up is negative Y here. A launch gets the initial jump velocity and starts rising.
            // Any other entry counts as already released, and upward speed is zeroed, so the fall
            // starts from rest rather than carrying on upward.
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
                if (mDrone.mVelocity.Y < 0)
                {
                    mDrone.mVelocity.Y = 0;
                }
            }
            SetSubState(subState, true);
            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            // Example: grace 3.0 with elapsedFrames 1.0 checks for Jump in the three updates that
            // start at 3, 2 and 1. A value that has reached zero or below is clamped to 0. A press
            // re-inits the drone's jump state and runs its Update at once, so the launch moves in
            // this same frame.
            if (mSubState == THJumpSubState.FALL)
            {
                if (mFallingGraceFrames > 0.0f)
                {
                    mFallingGraceFrames -= elapsedFrames;
                    if (mDrone.GetInput().ActionDepressed(THInputActions.Jump) == true)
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

            mDrone.SetGroundCreature(null);

            if (mDrone.GetInput().ActionDown(THInputActions.LockPosition) == false)
            {
                mLockReleased = true;
            }

            if (mRising == true)
            {
                if (mDrone.GetInput().ActionDown(THInputActions.Jump) == false)
                {
                    mJumpReleased = true;
                }

                // Positive Y velocity means the drone has started downward, so the peak was
                // passed. Speed is zeroed there and the animation switches to falling.
                if (mDrone.mVelocity.Y > 0.0f)
                {
                    // Reached top of jump
                    mRising = false;
                    mDrone.mVelocity.Y = 0;
                    if (mSubState != THJumpSubState.FALL)
                    {
                        SetSubState(THJumpSubState.FALL, true);
                    }
                }
            }

            // Update physics. Only stop rising when the peak is reached.
            float gravity = mDrone.GetGravity();
            // With base gravity g and drag.Y of 0.5, rising uses g / 0.5 = 2g and falling uses g *
            // 0.5; the result is then scaled by elapsedFrames.
            if (mRising == true)
            {
                if (mJumpReleased == true)
                {
                    gravity = mDrone.GetJumpReleaseGravity();
                }
                // The less drag, the faster we want gravity to apply. This is not natural
                gravity /= mDrone.GetCurrentSurfaceEffect().GetDrag().Y;
            }
            else
            {
                gravity *= mDrone.GetCurrentSurfaceEffect().GetDrag().Y;
            }

            gravity *= elapsedFrames;

            mDrone.mVelocity.Y += gravity;
            // The fall speed cap scales with drag: drag.Y 1.0 caps at 5, and 0.5 caps at 2.5.
            if (mDrone.mVelocity.Y > (5.0f * mDrone.GetCurrentSurfaceEffect().GetDrag().Y))
            {
                // Velocity starts to seem odd when we are really falling
                mDrone.mVelocity.Y = (5.0f * mDrone.GetCurrentSurfaceEffect().GetDrag().Y);
            }

            Vector2 lockPositionVelocity;

            float horizontalX = 0.0f;

            // Only the drone's Y speed carries over between frames. X is rebuilt each frame as ±2
            // from the moving direction, or 0 for None, then scaled by drag.X.
            if (mLockReleased == true)
            {
                if (mDrone.mMovingDir == THFacingDirs.Right)
                {
                    horizontalX = 2.0f;
                }
                else if (mDrone.mMovingDir == THFacingDirs.Left)
                {
                    horizontalX = -2.0f;
                }
            }
            lockPositionVelocity = new Vector2(horizontalX, mDrone.mVelocity.Y);
            lockPositionVelocity.X = lockPositionVelocity.X * mDrone.GetCurrentSurfaceEffect().GetDrag().X;

            Vector2 oldPosition = mDrone.mPosition;
            // The door check runs before collision. When it reports a room change, the fall speed
            // is cleared and the rest of the frame is skipped.
            if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mDrone, lockPositionVelocity, elapsedFrames) == true)
            {
                mDrone.mVelocity.Y = 0.0f;
                return this; // Means the character has switch rooms
            }

            THCollisionResults results;

            // The collision result replaces both the position and the whole velocity, X included.
            THRectanglePhysics.ComputeCharacterVersusRoomCollision(mDrone, THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds(), lockPositionVelocity, elapsedFrames, false, out results);
            mDrone.mPosition = results.mNewPosition;
            mDrone.mVelocity = results.mNewVelocity;

            // Deal with glancing corner hits
            if ((results.mCollisionDirs & THCollisionDirs.Top) != 0 &&
                (results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
            {
                // For a ceiling hit combined with a side hit, Y goes back to its pre-move value
                // and the move is redone with X zeroed. The X reached by the first pass is kept,
                // so the vertical move is retried without the sideways push that caught the
                // corner.
                lockPositionVelocity.X = 0.0f;
                mDrone.mPosition.Y = oldPosition.Y;

                THRectanglePhysics.ComputeCharacterVersusRoomCollision(mDrone, THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds(), lockPositionVelocity, elapsedFrames, false, out results);
                mDrone.mPosition = results.mNewPosition;
                mDrone.mVelocity = results.mNewVelocity;
            }

            mDrone.mSprite.SetPosition(mDrone.mPosition);

            // lockPositionVelocity.Y still holds the pre-collision speed, so this means the drone
            // hit something above it while moving up. It switches to falling and applies any
            // ground-creature Y delta.
            if ((results.mCollisionDirs & THCollisionDirs.Top) != 0 &&
                lockPositionVelocity.Y <= 0.0f)
            {
                SetSubState(THJumpSubState.FALL, true);

                Vector2 delta = Vector2.Zero;
                if (THRectanglePhysics.UpdateGroundCreature(THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), ref delta, mDrone))
                {
                    mDrone.mPosition.Y += delta.Y;
                }
                mDrone.SetGroundCreature(null);
            } // Top
            else if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0 &&
                mDrone.mVelocity.Y >= 0.0f)
            {
                int terrainHeight;
                Vector2 toPosition = mDrone.mPosition;
                // toPosition is a copy, so a failed search leaves the drone's position untouched.
                bool foundGround = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref toPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out terrainHeight, mDrone);
                if (foundGround)
                {
                    mDrone.mPosition = toPosition;
                    mDrone.mSprite.SetPosition(mDrone.mPosition);
                }
                // No ground was found under the reported bottom hit. Y and the pre-collision Y
                // speed are restored, so the drone keeps falling next frame instead of stopping in
                // mid-air.
                if (!foundGround)
                {
                    mDrone.mPosition.Y = oldPosition.Y;
                    mDrone.mVelocity.Y = lockPositionVelocity.Y;
                }
                else
                {
                    mDrone.mLandSound.Play();
                    if (mDrone.GetInput().ActionDown(THInputActions.Down) == true)
                    {
                        // When Down is held and the area map reports a door entered from above,
                        // the frame ends with this state returned.
                        if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mDrone) == true)
                        {
                            // Entered door from above, exit
                            return this;
                        }
                    }
                    // Both outcomes play the landing animation first. A moving drone that isn't
                    // holding LockPosition switches to run; otherwise IdleAggro is queued after
                    // the landing and the drone goes idle.
                    if (mDrone.mMovingDir != THFacingDirs.None &&
                        mDrone.GetInput().ActionDown(THInputActions.LockPosition) == false)
                    {
                        SetSubState(THJumpSubState.LAND, true);
                        mDrone.mSprite.PlayAnimation("Run", true);
                        return mDrone.mRunState.Init(mDrone);
                    }
                    else
                    {
                        // Landing, then idle
                        SetSubState(THJumpSubState.LAND, true);
                        mDrone.mSprite.QueueAnimation("IdleAggro", 0);
                        return mDrone.mIdleState.Init(mDrone);
                    }
                }
            } // Bottom
            else
            {
                // With no ceiling or floor contact, only a ground-creature delta is applied to Y,
                // and the sprite is resynced.
                Vector2 delta = Vector2.Zero;
                if (THRectanglePhysics.UpdateGroundCreature(THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), ref delta, mDrone))
                {
                    mDrone.mPosition.Y += delta.Y;
                    mDrone.mSprite.SetPosition(mDrone.mPosition);
                }
            }

            return this;
        }
    }
}
