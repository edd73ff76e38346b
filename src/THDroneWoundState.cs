/*
 * Hit reaction for a drone. Init records the side the hit came from and sets the starting vertical
 * speed, and each Update pushes the drone sideways when knockback is on, adds capped gravity,
 * scales by surface drag and resolves room collision. A live drone leaves once the knockback timer
 * runs out, to idle if it can settle on ground or to the jump state's fall otherwise. A dead drone
 * stays until it touches ground, then plays the death sound and animation and enters the death
 * state.
 */
namespace WelveRex
{
    class THDroneWoundState : THDroneState
    {
        /// <summary>
        /// Counts down from the hero's THHeroFlags.KNOCKBACK_FRAMES (12), and only while the drone
        /// is alive.
        /// </summary>
        public float mKnockbackFrames = 0.0f;
        public THCollisionDirs mCollisionDirs;
        bool mKnockBack = false;

        public THCharacterState Init(THCharacter character, THCollisionDirs collisionDirs, bool knockBack)
        {
            base.Init(character);

            mKnockbackFrames = THHeroFlags.KNOCKBACK_FRAMES;
            mCollisionDirs = collisionDirs;
            mGrounded = false;
            mDrone.SetGroundCreature(null);

            // With no hit direction, the side the drone faces is taken as the hit side, so
            // knockback pushes it backward.
            if (collisionDirs == THCollisionDirs.None)
            {
                if (mDrone.mFacing == THFacingDirs.Left)
                    mCollisionDirs |= THCollisionDirs.Left;
                else
                    mCollisionDirs |= THCollisionDirs.Right;
            }

            mKnockBack = knockBack;

            // Tests the collisionDirs passed in: knockback from a hit below pops the drone up at
            // -2, other knockback starts with no vertical speed, and without knockback the drone
            // stops completely.
            if (mKnockBack)
            {
                if ((collisionDirs & THCollisionDirs.Bottom) != 0)
                    mDrone.mVelocity.Y = -2.0f;
                else
                    mDrone.mVelocity.Y = 0.0f;
            }
            else
            {
                mDrone.mVelocity = Microsoft.Xna.Framework.Vector2.Zero;
            }

            return this;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            Microsoft.Xna.Framework.Vector2 velocity = new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f);

            if (mKnockBack)
            {
                // A Left hit pushes right at +2; everything else, including Right, Top or Bottom
                // alone, pushes left at -2.
                if ((mCollisionDirs & THCollisionDirs.Left) != 0)
                    velocity.X = 2.0f;
                else
                    velocity.X -= 2.0f;
            }

            // Apply gravity.
            velocity.Y = mDrone.mVelocity.Y + mDrone.GetGravity() * elapsedFrames;

            // The fall cap of 5 is applied before drag, so drag 0.5 gives an effective 2.5.
            if (velocity.Y > 5.0f)
                velocity.Y = 5.0f;

            velocity *= mDrone.GetCurrentSurfaceEffect().GetDrag();

            THCollisionResults collisionResults;

            Microsoft.Xna.Framework.Vector2 oldPosition = mDrone.mPosition;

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

            Microsoft.Xna.Framework.Vector2 difference = Microsoft.Xna.Framework.Vector2.Zero;

            if (THRectanglePhysics.UpdateGroundCreature(
                THGame.GetGameplay().GetCurrentRoom(),
                mDrone.mPosition,
                mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                ref difference,
                mDrone))
            {
                mDrone.mPosition.Y += difference.Y;
            }

            // The knockback timer runs only for a live drone; a dead drone stays in this state
            // until it lands.
            if (mDrone.IsAlive())
            {
                mKnockbackFrames -= elapsedFrames;

                if (mKnockbackFrames <= 0.0f)
                {
                    mDrone.mSprite.SetFacing(mDrone.mFacing);

                    Microsoft.Xna.Framework.Vector2 elevatedPosition = mDrone.mPosition;
                    bool didElevate = false;
                    int groundCollisionTypes = -1;
                    // Landing is only tried when this frame's collision touched the bottom.
                    if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                    {
                        didElevate = THRectanglePhysics.ElevateToTerrain(
                            THGame.GetGameplay().GetCurrentRoom(),
                            ref elevatedPosition,
                            mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            false,
                            false,
                            out groundCollisionTypes,
                            mDrone);
                    }

                    if (didElevate)
                    {
                        mDrone.mPosition = elevatedPosition;
                        mDrone.mLandSound.Play();
                        mDrone.mSprite.PlayAnimation("IdleAggro", true);
                        return mDrone.mIdleState.Init(mDrone);
                    }
                    else
                    {
                        mDrone.mJumpState.Init(mDrone, THJumpSubState.FALL);
                        return mDrone.mJumpState;
                    }
                }
            }
            else if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
            {
                RectangleF boundingRect = mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect();
                boundingRect.Offset(mDrone.mPosition);
                int groundCollisionTypes;
                // Elevates mDrone.mPosition in place, so a successful settle moves the drone
                // directly.
                bool didElevate = THRectanglePhysics.ElevateToTerrain(
                    THGame.GetGameplay().GetCurrentRoom(),
                    ref mDrone.mPosition,
                    mDrone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                    false,
                    false,
                    out groundCollisionTypes,
                    mDrone);

                // Not settled: the vertical position reverts and the requested fall speed is kept,
                // so the body keeps falling.
                if (!didElevate)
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

            return this;
        }
    }
}
