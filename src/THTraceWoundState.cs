/*
 * Drives the hurt reaction: a short airborne knockback away from the hit, with gravity and surface
 * drag, then a landing or a fall. Init clears the grapple and ground links, settles a hit
 * direction and sets the starting vertical speed. Update moves the character through room
 * collision each frame. A living character leaves when the knockback timer runs out, while a dead
 * one waits for ground contact before entering the death state.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
	internal class THTraceWoundState : THTraceState
	{
		/// <summary>
		/// Counts down from 12 in frame units, and only while the character is alive.
		/// </summary>
		public float mKnockbackFrames;
		public THCollisionDirs mCollisionDirs;
		private bool mKnockBack;
		public THCharacterState Init(THCharacter character, THCollisionDirs collisionDirs, bool knockBack)
		{
			base.Init(character);
			mTrace.SetGroundCreature(null);
			mKnockbackFrames = 12f;
			mCollisionDirs = collisionDirs;
			mGrounded = false;
			mAirborne = true;
			if (mTrace.mGrapple != null)
			{
				THTraceGrappleSwingState.Cleanup(mTrace);
			}
			// With no hit direction, the hit is taken as coming from the facing side, so Update
			// pushes the character backward.
			if (collisionDirs == 0)
			{
				if (mTrace.mFacing == THFacingDirs.Left)
				{
					mCollisionDirs = THCollisionDirs.Left;
				}
				else
				{
					mCollisionDirs = THCollisionDirs.Right;
				}
			}
			mKnockBack = knockBack;
			if (mKnockBack)
			{
				// This tests the original collisionDirs, not the defaulted value. A hit from below
				// sets a vertical speed of −2.
				if ((collisionDirs & THCollisionDirs.Bottom) != 0)
				{
					mTrace.mVelocity.Y = -2f;
				}
				else
				{
					mTrace.mVelocity.Y = 0f;
				}
			}
			else
			{
				mTrace.mVelocity = Vector2.Zero;
			}
			return this;
		}
		public override THCharacterState Update(float elapsedFrames)
		{
			Vector2 velocity = new Vector2(0f, 0f);
			float gravity = mTrace.GetGravity() * mTrace.GetCurrentSurfaceEffect().GetDrag().Y;
			if (mKnockBack)
			{
				// The horizontal push is 2 each frame, rightward for a Left hit and leftward
				// otherwise, and is then scaled by the surface drag.
				if ((mCollisionDirs & THCollisionDirs.Left) != 0)
				{
					velocity.X = 2f;
				}
				else
				{
					velocity.X -= 2f;
				}
			}
			velocity.Y = mTrace.mVelocity.Y + gravity * elapsedFrames;
			// The fall speed is capped at 5 times the vertical drag; for example, a drag of 1
			// allows at most 5.
			if (velocity.Y > 5f * mTrace.GetCurrentSurfaceEffect().GetDrag().Y)
			{
				velocity.Y = 5f * mTrace.GetCurrentSurfaceEffect().GetDrag().Y;
			}
			velocity.X *= mTrace.GetCurrentSurfaceEffect().GetDrag().X;
			Vector2 oldPosition = mTrace.mPosition;
			THCollisionResults cr;
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(), mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, false, out cr);
			mTrace.mPosition = cr.mNewPosition;
			mTrace.mVelocity = cr.mNewVelocity;
			Vector2 groundDelta = Vector2.Zero;
			if (THRectanglePhysics.UpdateGroundCreature(THGame.GetGameplay().GetCurrentRoom(), mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), ref groundDelta, mTrace))
			{
				mTrace.mPosition.Y += groundDelta.Y;
			}
			if (mTrace.IsAlive())
			{
				mKnockbackFrames -= elapsedFrames;
				if (mKnockbackFrames <= 0f)
				{
					mTrace.mSprite.SetFacing(mTrace.mFacing);
					Vector2 adjustedPos = mTrace.mPosition;
					bool result = false;
					int terrainResult = -1;
					// A landing is tried only when this frame's collision hit the bottom;
					// otherwise the character falls through the jump state.
					if ((cr.mCollisionDirs & THCollisionDirs.Bottom) != 0)
					{
						result = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref adjustedPos, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out terrainResult, mTrace);
					}
					if (result)
					{
						mTrace.mPosition = adjustedPos;
						mTrace.mLandSound.Play();
						if (mTrace.ForceShieldActive())
						{
							return mTrace.EnterDroneControlAnimation();
						}
						mTrace.mSprite.PlayAnimation("IdleAggro", true);
						return mTrace.mIdleState.Init(mTrace);
					}
					mTrace.mJumpState.Init(mTrace, THJumpSubState.FALL);
					return mTrace.mJumpState;
				}
			}
			else if ((cr.mCollisionDirs & THCollisionDirs.Bottom) != 0)
			{
				THCollidable sprite = mTrace.mSprite.GetLocalCollisionBounds();
				RectangleF bounds = sprite.CreateBoundingRect();
				bounds.Offset(mTrace.mPosition);
				int deathTerrainResult;
				// When a dead character touches ground and elevation fails, the previous Y and the
				// attempted vertical speed are restored so it retries next frame. When elevation
				// succeeds, the death animation plays.
				if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out deathTerrainResult, mTrace))
				{
					mTrace.mPosition.Y = oldPosition.Y;
					mTrace.mVelocity.Y = velocity.Y;
				}
				else
				{
					mTrace.mDeathSound.Play();
					mTrace.mSprite.PlayAnimation("Death", true);
					return mTrace.mDeathState.Init(mTrace);
				}
			}
			return this;
		}
	}
}
