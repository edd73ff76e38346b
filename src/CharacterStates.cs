/*
 * State objects for the drone's ground movement and its hatching. Each Init prepares the drone and
 * returns the state that should become current. Each Update returns the state for the next frame,
 * sometimes after calling another state's Init and Update in the same frame so the handoff costs
 * no frame. States reach drone data through the mDrone reference set in THDroneState.Init, so Init
 * must run before Update. Emerge plays the hatch animation and then hands over to idle. Idle and
 * run switch between each other on movement input, and both pass to the jump state on a jump press
 * or when no terrain is found under the drone.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THDroneState : THCharacterState
    {
        /// <summary>
        /// Same object as the base mCharacter, cast to THDrone so state code can reach drone-only
        /// fields such as the sibling states and sounds; the cast throws if Init receives a
        /// character that is not a THDrone.
        /// </summary>
        public THDrone mDrone;
        /// <summary>
        /// No state in this file assigns this, so GetGrounded reports true for all of them.
        /// </summary>
        protected bool mGrounded = true;

        public override THCharacterState Init(THCharacter character)
        {
            base.Init(character);
            mDrone = (THDrone)character;
            return this;
        }

        public bool GetGrounded()
        {
            return mGrounded;
        }
    }

    class THDroneEmergeState : THDroneState
    {
        private bool mInFlight;

        /// <summary>
        /// An overload rather than an override; callers that want emerge behaviour must pass
        /// inFlight. base.Init sets mDrone, which everything below depends on. In flight, the drone
        /// skips the Emerge animation, unpauses input and returns the jump state in FALL, so the
        /// caller installs the jump state as current. On the ground, Emerge restarts, velocity is
        /// zeroed, and Update(0) applies the first frame without advancing time.
        /// </summary>
        public THCharacterState Init(THCharacter character, bool inFlight)
        {
            base.Init(character);
            mInFlight = inFlight;
            if (mInFlight)
            {
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneHatchInFlight", mDrone.GetPosition(), null, null, THAllegiance.FRIEND);
                mDrone.mEmergeSound.Play(0.5f);
                mDrone.SetInputPaused(false);
                return mDrone.mJumpState.Init(mDrone, THJumpSubState.FALL);
            }
            mDrone.GetSprite().PlayAnimation("Emerge", true);
            mDrone.mVelocity = new Vector2(0, 0);
            mDrone.GetSprite().Update(0);
            mDrone.SetIsAlive(true);
            return this;
        }

        /// <summary>
        /// Blocks firing during the emerge animation; THDrone.CanFire consults the current state's
        /// CanFire.
        /// </summary>
        public override bool CanFire()
        {
            return false;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            THBaseSprite sprite = mCharacter.GetSprite();
            // Input stays paused until the hatch animation finishes; then IdleAggro starts and
            // idle becomes current.
            if (sprite.IsFinished())
            {
                mDrone.SetInputPaused(false);
                mDrone.mSprite.PlayAnimation("IdleAggro", true);
                return mDrone.mIdleState.Init(mDrone);
            }
            // Plays only on the step from frame 0 to frame 1, not on every update spent on frame
            // 1.
            if (sprite.GetFrameIndex() == 1 && sprite.GetPreviousFrameIndex() == 0)
            {
                mDrone.mEmergeSound.Play(0.5f);
            }
            return this;
        }
    }

    class THDroneIdleState : THDroneState
    {
        public override THCharacterState Init(THCharacter character)
        {
            base.Init(character);
            mDrone.mVelocity = new Vector2(0, 0);
            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            // Only a purely horizontal push is applied while idle, passed through room collision
            // so walls stop it; a push with any vertical part is ignored here.
            if (THUtil.IsEqualFloat(mDrone.mPushVector.Y, 0.0f) && !THUtil.IsEqualFloat(mDrone.mPushVector.X, 0.0f))
            {
                Vector2 pushVector = new Vector2(mDrone.mPushVector.X, 0);
                THCollisionResults pushResults;
                THRectanglePhysics.ComputeCharacterVersusRoomCollision(mDrone, THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds(), pushVector, elapsedFrames, true, out pushResults);
                mDrone.mPosition = pushResults.mNewPosition;
                mDrone.mSprite.SetPosition(mDrone.mPosition);
            }

            // The ground creature is read before the terrain check and written back after it
            // succeeds, so a drone riding a creature keeps it.
            THCreature groundCreature = mDrone.GetGroundCreature();
            int height;
            // No terrain under the collision box means falling, with no grace frames, unlike the
            // run state.
            if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), true, true, out height, mDrone))
            {
                return mDrone.mJumpState.Init(mDrone, THJumpSubState.FALL);
            }

            mDrone.SetGroundCreature(groundCreature);
            // The jump state's Update runs in this same frame so the jump starts without a
            // one-frame delay.
            if (mDrone.GetInput().ActionDepressed(THInputActions.Jump) == true)
            {
                mDrone.mJumpState.Init(mDrone, THJumpSubState.STARTJUMP);
                return mDrone.mJumpState.Update(elapsedFrames);
            }

            // When holding Down moves the drone through a door below, the state is left unchanged
            // for this frame.
            if (mDrone.GetInput().ActionDown(THInputActions.Down) == true)
            {
                if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mDrone) == true)
                {
                    // Entered door from above, exit
                    return this;
                }
            }

            // Any movement direction without LockPosition switches to run, and run's Update moves
            // the drone this frame.
            if (mDrone.GetInput().ActionDown(THInputActions.LockPosition) == false &&
                mDrone.mMovingDir != THFacingDirs.None)
            {
                mDrone.mSprite.PlayAnimation("Run", true);
                mDrone.mRunState.Init(mDrone);
                return mDrone.mRunState.Update(elapsedFrames);
            }

            return this;
        }
    }

    class THDroneRunState : THDroneState
    {
        public override THCharacterState Init(THCharacter character)
        {
            base.Init(character);
            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            // Jump is checked before terrain, so a jump press wins even on the frame the ground
            // disappears.
            if (mDrone.GetInput().ActionDepressed(THInputActions.Jump) == true)
            {
                mDrone.mJumpState.Init(mDrone, THJumpSubState.STARTJUMP);
                return mDrone.mJumpState.Update(elapsedFrames);
            }

            int height;
            // Walking off an edge allows 4 grace frames in the fall state; crumbling ground gives
            // 0.
            if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), true, true, out height, mDrone))
            {
                float fallingGraceFrames;
                if (mDrone.GetGroundCrumbled() == true)
                {
                    fallingGraceFrames = 0.0f;
                }
                else
                {
                    fallingGraceFrames = 4.0f;
                }

                return mDrone.mJumpState.Init(mDrone, THJumpSubState.FALL, fallingGraceFrames);
            }

            if (mDrone.GetInput().ActionDown(THInputActions.LockPosition) == true ||
                mDrone.mMovingDir == THFacingDirs.None)
            {
                // Let go or pressed opposite
                mDrone.mSprite.PlayAnimation("IdleAggro", true);
                mDrone.mIdleState.Init(mDrone);
                // Idle's own run check fails under the same conditions, so this handoff cannot
                // bounce straight back to run.
                return mDrone.mIdleState.Update(elapsedFrames);
            }

            if (mDrone.GetInput().ActionDown(THInputActions.Down) == true)
            {
                if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mDrone) == true)
                {
                    // Entered door from above, exit
                    return this;
                }
            }

            // Base run step of 2 in the moving direction; any other direction leaves it at zero.
            Vector2 runDistance = new Vector2(0.0f, 0.0f);
            if (mDrone.mMovingDir == THFacingDirs.Right)
            {
                runDistance = new Vector2(2.0f, 0.0f);
            }
            else if (mDrone.mMovingDir == THFacingDirs.Left)
            {
                runDistance = new Vector2(-2.0f, 0.0f);
            }

            // A push is added only when its sign differs from the run's. Running right (2) with
            // push -0.5 gives 1.5. A push of +0.5 is skipped, so a push never speeds up a run in
            // its own direction.
            if (Math.Sign(runDistance.X) != Math.Sign(mDrone.mPushVector.X))
            {
                runDistance.X = runDistance.X + mDrone.mPushVector.X;

            }

            // Scaled by the current surface drag; a drag of 0.5 turns a step of 2 into 1.
            runDistance *= mDrone.GetCurrentSurfaceEffect().GetDrag();

            // The door test comes before collision, so a room switch stops this frame's movement.
            if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mDrone, runDistance, elapsedFrames) == true)
            {
                return this; // Means the character has switch rooms
            }

            // Try to go
            THCollisionResults results;
            // Position and velocity both come from the collision result, so walls zero or reduce
            // the motion.
            THRectanglePhysics.ComputeCharacterVersusRoomCollision(mDrone, THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds(), runDistance, elapsedFrames, true, out results);
            mDrone.mPosition = results.mNewPosition;
            mDrone.mVelocity = results.mNewVelocity;

            // A footstep plays only when the animation advances onto frame 1 or 3, once per
            // change.
            if (mDrone.mSprite.GetFrameIndex() != mDrone.mSprite.GetPreviousFrameIndex())
            {
                if (mDrone.mSprite.GetFrameIndex() == 1 || mDrone.mSprite.GetFrameIndex() == 3)
                {
                    mDrone.GetCurrentSurfaceEffect().PlayFootstep();
                }
            }

            return this;
        }
    }

}
