/*
 * Grapple state in which the character hangs straight below the latch point while the rope length
 * changes. Pressing Grapple reels in toward the 12-unit minimum, Down lengthens the rope up to the
 * maximum and Up shortens it. Init reuses THTraceGrappleSwingState.ComputeSwingRadius for the
 * lengths and places the character. Each Update moves the character toward its new spot and tests
 * that move against the room. A collision lands the character if it can be raised onto terrain and
 * otherwise drops it into a fall; Jump also exits to a fall, and horizontal movement hands over to
 * the swing state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    class THTraceGrappleReelInState : THTraceState
    {
        public THTraceGrappleReelInState()
        {
            mGrappling = true;
        }

        /// <summary>
        /// Firing is disabled while reeling.
        /// </summary>
        public override bool CanFire()
        {
            return false;
        }

        Vector2 mLatchPosition;
        float mRadius;
        float mReelInRadius;
        float mMaxRadius;
        float mMuzzleToFeetDistance;

        bool mRetract = false;

        const float REEL_SPEED = 2.0f;

        public override THCharacterState Init(THCharacter character)
        {
            mGrounded = false;
            mGrappling = true;

            return Init(character, false);
        }

        public THCharacterState Init(THCharacter character, bool retract)
        {
            base.Init(character);

            mGrounded = false;
            mGrappling = true;

            mTrace.SetGroundCreature(null);

            THSprite sprite = (THSprite)mTrace.GetSprite();

            mRetract = retract;

            Vector2 muzzlePos;

            // When ComputeSwingRadius rejects the lengths, the grapple detaches and the character
            // falls with zero elapsed frames.
            if (!THTraceGrappleSwingState.ComputeSwingRadius(
                mTrace,
                out mLatchPosition,
                out mMuzzleToFeetDistance,
                out mRadius,
                out mReelInRadius,
                out mMaxRadius,
                out muzzlePos))
            {
                mTrace.mGrapple.GetDetachSound().Play();
                return THTraceGrappleSwingState.ExitSwing(mTrace,
                    THJumpSubState.FALL,
                    0);
            }

            mTrace.mSprite.PlayAnimation("GrappleReelIn", true);

            Vector2 muzzleOffset = sprite.GetAttachmentOffset(0);
            // Replaces the distance from ComputeSwingRadius with the attachment height of the
            // sprite's current frame.
            mMuzzleToFeetDistance = Math.Abs(muzzleOffset.Y);

            // A retracting entry aims for the 12-unit minimum rope length straight away.
            if (mRetract)
            {
                mReelInRadius = 12.0f;
            }
            THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);

            Vector2 direction = -Vector2.UnitY;
            Vector2 deltaPos = direction * mRadius;

            // Hangs the character directly below the latch. With the latch at (100, 50) and a
            // radius of 30, feetPos is (100, 80), and a muzzle offset of (4, -20) then gives a
            // position of (96, 100).
            Vector2 feetPos = mLatchPosition - deltaPos;

            Vector2 position = feetPos - muzzleOffset;

            mTrace.SetPosition(position);

            mTrace.mGrapple.EnterSwing();

            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            if (!mRetract && mTrace.mInput.ActionDepressed(THInputActions.Grapple))
            {
                mRetract = true;
            }

            if (mRetract)
            {
                // Retracting lowers the target by 2 units per frame down to 12, where retraction
                // stops.
                mReelInRadius -= elapsedFrames * REEL_SPEED;

                if (mReelInRadius < 12.0f)
                {
                    mReelInRadius = 12.0f;
                    mRetract = false;
                }
            }

            // mRadius chases mReelInRadius at REEL_SPEED. Only after it has caught up do Down and
            // Up change the length directly, by 1 unit per frame between 12 and mMaxRadius,
            // dragging mReelInRadius along so that the rope is not pulled back.
            if (mRadius > mReelInRadius)
            {
                mRadius -= elapsedFrames * REEL_SPEED;

                if (mRadius < mReelInRadius)
                {
                    mRadius = mReelInRadius;
                    mRetract = false;
                }
            }
            else if (mTrace.mInput.ActionDown(THInputActions.Down))
            {
                mRadius += elapsedFrames * 1.0f;

                if (mRadius > mMaxRadius)
                {
                    mRadius = mMaxRadius;
                }

                mReelInRadius = mRadius;
            }
            else if (mTrace.mInput.ActionDown(THInputActions.Up))
            {
                mRadius -= elapsedFrames * 1.0f;

                if (mRadius < 12.0f)
                {
                    mRadius = 12.0f;
                }

                mReelInRadius = mRadius;
            }

            Vector2 currentPos = mTrace.mPosition;
            Vector2 desiredPosition = mLatchPosition + (Vector2.UnitY * mRadius);

            Vector2 muzzleOffset = mTrace.mSprite.GetAttachmentOffset(0);

            Vector2 desiredOrigin = desiredPosition - muzzleOffset;       // When we're in reel state, the sprite position is the same as the origin.
            Vector2 velocity = Vector2.Zero;
            // Velocity is this frame's displacement divided by the elapsed frames; a zero-frame
            // update tests the move with zero velocity.
            if (elapsedFrames > 0)
            {
                velocity = desiredOrigin - currentPos;
                velocity = velocity / elapsedFrames;
            }

            THCollisionResults results;

            THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
                currentPos, mTrace.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, false, out results);

            if (results.mCollisionDirs != THCollisionDirs.None)
            {
                // Use the non-predictive bounds.
                mTrace.SetPosition(results.mNewPosition);
                mTrace.mVelocity = Vector2.Zero;
                mTrace.mGrapple.GetDetachSound().Play();

                // Only a collision reported as exactly Bottom tries to settle the character onto
                // terrain and switch to idle; every other collision detaches into a fall.
                if (results.mCollisionDirs == THCollisionDirs.Bottom)
                {
                    Vector2 tryMe = mTrace.mPosition;
                    int tile;
                    bool elevated = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(),
                        ref tryMe, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                        false, false, out tile, mTrace);

                    if (elevated)
                    {
                        mTrace.SetPosition(tryMe);
                        mTrace.mLandSound.Play();
                        mTrace.mSprite.PlayAnimation("IdleAggro", true);
                        THTraceGrappleSwingState.Cleanup(mTrace);
                        return mTrace.mIdleState.Init(mTrace);
                    }
                }

                mTrace.mGrapple.GetDetachSound().Play();
                return THTraceGrappleSwingState.ExitSwing(mTrace, THJumpSubState.FALL, elapsedFrames);
            }
            else
            {
                mTrace.SetPosition(desiredOrigin);
            }

            if (mTrace.mInput.ActionDepressed(THInputActions.Jump))
            {
                return THTraceGrappleSwingState.ExitSwing(mTrace,
                    THJumpSubState.FALL, elapsedFrames);
            }
            else if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition) && mTrace.mMovingDir != THFacingDirs.None)
            {
                // Any movement direction, unless LockPosition is held, switches to the pendulum
                // swing without forced retraction.
                return mTrace.mGrappleSwingState.Init(mTrace, false);
            }

            return this;
        }
    }
}
