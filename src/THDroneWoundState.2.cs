/*
 * Drone wound state: it knocks the drone back for a fixed number of frames under gravity and room
 * collision, then hands control to idle, falling or death. Init records the hit directions, picks
 * a side from the facing when none is given, clears the ground creature and sets the starting
 * vertical speed. Each Update builds a velocity, resolves it against the current room, follows any
 * ground creature and then picks the next state. A living drone leaves once the knockback time
 * runs out, while a dead drone stays until it lands and then enters the death state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THDroneWoundState : THDroneState
    {
        public float mKnockbackFrames;
        public THCollisionDirs mCollisionDirs;
        bool mKnockBack = false;

        /// <summary>
        /// Returns this state, so the caller can switch to it directly.
        /// </summary>
        public THCharacterState Init(THCharacter character, THCollisionDirs collisionDirs, bool knockBack)
        {
            base.Init(character);

            // The knockback time is the hero's constant of 12 frames.
            mKnockbackFrames = THHeroFlags.KNOCKBACK_FRAMES;
            mCollisionDirs = collisionDirs;
            mGrounded = false;

            mDrone.SetGroundCreature(null);

            // A hit with no direction is treated as coming from the side the drone faces, and that
            // side sets the push direction in Update.
            if (collisionDirs == THCollisionDirs.NONE)
            {
                if (mDrone.mFacing == THFacingDirs.Left)
                    mCollisionDirs |= THCollisionDirs.Left;
                else
                    mCollisionDirs |= THCollisionDirs.Right;
            }
            mKnockBack = knockBack;
            if (mKnockBack)
            {
                // Tests the caller's directions, not the defaulted ones. A hit that includes
                // Bottom starts the drone moving upward at -2; otherwise vertical speed starts at
                // zero.
                if ((collisionDirs & THCollisionDirs.Bottom) != 0)
                    mDrone.mVelocity.Y = -2f; 
                else
                    mDrone.mVelocity.Y = 0f;

            }
            else
            {
                // Without knockback the drone starts from rest and only falls.
                mDrone.mVelocity = Vector2.Zero;
            }

            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            // Horizontal speed is rebuilt on every update rather than carried over, while vertical
            // speed builds on the stored velocity.
            Vector2 velocity = new Vector2(0, 0);

            if (mKnockBack)
            {
                // A hit from the left pushes right at 2, and a hit from any other side pushes left
                // at -2.
                if ((mCollisionDirs & THCollisionDirs.Left) != 0)
                    velocity.X = 2f;
                else
                    velocity.X -= 2f;
            }

            velocity.Y = mDrone.mVelocity.Y + mDrone.GetGravity() * elapsedFrames;

            // The cap applies before drag, so drag can bring the speed lower. For example, 4.8
            // plus 0.5 gravity is 5.3, which is capped to 5 and then scaled by drag.
            if (velocity.Y > THTraceFlags.MAX_FALL_SPEED)
                velocity.Y = THTraceFlags.MAX_FALL_SPEED;
            velocity *= mDrone.GetCurrentSurfaceEffect().GetDrag();

            THCollisionResults results;
            Vector2 oldPosition = mDrone.mPosition;
            THRectanglePhysics.ComputeCharacterVersusRoomCollision(mDrone, THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, false, out results);
            mDrone.mPosition = results.mNewPosition;
            mDrone.mVelocity = results.mNewVelocity;

            Vector2 offset = Vector2.Zero;
            // When the room reports a ground creature under the drone, only the vertical part of
            // the returned offset is applied.
            if ((THRectanglePhysics.UpdateGroundCreature(THGame.GetGameplay().GetCurrentRoom(), mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), ref offset, mDrone)))
                mDrone.mPosition.Y += offset.Y;

            if (mDrone.IsAlive())
            {
                mKnockbackFrames -= elapsedFrames;
                // At one elapsed frame per update, the 12 frames run out after 12 updates.
                if (mKnockbackFrames <= 0)
                {
                    mDrone.mSprite.SetFacing(mDrone.mFacing);

                    Vector2 position = mDrone.mPosition;
                    float slopeElevation = 0;

                    // The drone lands into idle only if the last move hit the floor and it can be
                    // settled onto the terrain; otherwise it continues as a fall in the jump
                    // state.
                    if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                    {
                        int alignedGrid;

                        bool elevationSuccessful = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref position, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out alignedGrid, mDrone);

                        if (elevationSuccessful)
                        {
                            mDrone.mPosition = position;

                            mDrone.mLandSound.Play();

                            mDrone.mSprite.PlayAnimation("IdleAggro", true);
                            return mDrone.mIdleState.Init(mDrone);
                        }
                    }
                    mDrone.mJumpState.Init(mDrone, THJumpSubState.FALL);
                    return mDrone.mJumpState;
                }
            }
            else
            {
                // A dead drone stays in this state, still falling, until it touches the floor.
                if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                {
                    THCollidable boundingBox = mDrone.mSprite.GetLocalCollisionBounds();
                    RectangleF rect2 = boundingBox.CreateBoundingRect();
                    rect2.Offset(mDrone.mPosition);

                    int alignedGrid;

                    bool elevationSuccessful = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mDrone.mPosition, mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out alignedGrid, mDrone);
                    // If settling fails, the vertical move is undone and the pre-collision
                    // vertical speed is restored, so the drone tries to land again on the next
                    // update.
                    if (!elevationSuccessful)
                    {
                        mDrone.mPosition.Y = oldPosition.Y;
                        mDrone.mVelocity.Y = velocity.Y;
                    }
                    else
                    {
                        mDrone.mDeathSound.Play();
                        mDrone.mSprite.PlayAnimation("Death", true);
                        return mDrone.mDeathState.Init(mDrone);
                    }
                }
            }

            return this;
        }
    }
}
