/*
 * Holds the character while it stands latched to a grapple point and decides each frame whether to
 * stay or leave. Init picks a straight-up or diagonal aiming pose from the grapple angle. Update
 * first checks the footing. It then reads input in priority order: grapple, jump, movement or
 * crouch (skipped while LockPosition is held), save request and fire, and last it checks the
 * length of the line. Most exits release the grapple and hand off to another state, often running
 * that state's Update in the same frame.
 */
using System;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	internal class THTraceGrappleLatchState : THTraceState
	{
		private THAimingDirs mAimingDirOverride;
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);
			Vector2 distToLatchPos = mTrace.mGrapple.GetLatchPosition() - mTrace.GetPosition();
			float grappleAngle = THUtil.GetAngleFromVector(distToLatchPos);
			float targetAngle = -MathHelper.PiOver2;
			// The difference is in radians. Within 5 degrees of −π/2 the pose is U, otherwise UH.
			// Example: a grapple angle of −1.50 gives a difference of about 0.071 rad, about 4.1°,
			// so the pose is U.
			float angleDiff = System.Math.Abs(grappleAngle - targetAngle);
			float angleDiffInDegrees = MathHelper.ToDegrees(angleDiff);
			if (angleDiffInDegrees <= 5f)
			{
				mAimingDirOverride = THAimingDirs.U;
			}
			else
			{
				mAimingDirOverride = THAimingDirs.UH;
			}
			return this;
		}
		public override THAimingDirs GetAimingDirOverride()
		{
			return mAimingDirOverride;
		}
		public override THCharacterState Update(float elapsedFrames)
		{
			int groundTile;
			// With no ground under the character, it goes straight to reeling in (when aiming up)
			// or swinging, passing false instead of the true used after a fresh grapple press.
			if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), true, true, out groundTile, mTrace))
			{
				if (mTrace.GetAimingDir() == THAimingDirs.U)
				{
					return mTrace.mGrappleReelInState.Init(mTrace, false);
				}
				return mTrace.mGrappleSwingState.Init(mTrace, false);
			}
			// A fresh grapple press starts a swing or reel-in. If no swing radius can be computed,
			// the grapple detaches fully and the character idles.
			if (mTrace.GetInput().ActionDepressed(THInputActions.Grapple))
			{
				Vector2 radiusStart;
				float grappleRadius;
				float grappleUpperThresh;
				float grappleLowerThresh;
				float oppAngVel;
				Vector2 tangentialVel;
				if (!THTraceGrappleSwingState.ComputeSwingRadius(mTrace, out radiusStart, out grappleRadius, out grappleUpperThresh, out grappleLowerThresh, out oppAngVel, out tangentialVel))
				{
					mTrace.mGrapple.GetDetachSound().Play();
					mTrace.mGrapple.Detach();
					mTrace.mSprite.PlayAnimation("IdleAggro", true);
					return mTrace.mIdleState.Init(mTrace);
				}
				if (mTrace.GetAimingDir() == THAimingDirs.U)
				{
					return mTrace.mGrappleReelInState.Init(mTrace, true);
				}
				return mTrace.mGrappleSwingState.Init(mTrace, true);
			}
			else if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
			{
				// A jump releases the grapple and runs the jump state's Update this frame, so the
				// jump starts at once.
				mTrace.mGrapple.GetDetachSound().Play();
				mTrace.mGrapple.RevertToBaseState();
				mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
				return mTrace.mJumpState.Update(elapsedFrames);
			}
			else if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{
				// When moving sideways without Down, the swing goes on only if the character moves
				// toward the latch side and a radius exists; otherwise it releases and runs.
				// Example: latch at X=100, character at X=120 moving Right means moving away, so
				// it runs.
				if (mTrace.mMovingDir != 0)
				{
					if (!mTrace.GetInput().ActionDown(THInputActions.Down))
					{
						Vector2 latchPos = mTrace.mGrapple.GetLatchPosition();
						Vector2 radiusStart;
						float grappleRadius;
						float grappleUpperThresh;
						float grappleLowerThresh;
						float oppAngVel;
						Vector2 tangentialVel;
						if (latchPos.X < mTrace.mPosition.X && mTrace.mMovingDir == THFacingDirs.Right || (latchPos.X > mTrace.mPosition.X && mTrace.mMovingDir == THFacingDirs.Left) || !THTraceGrappleSwingState.ComputeSwingRadius(mTrace, out radiusStart, out grappleRadius, out grappleUpperThresh, out grappleLowerThresh, out oppAngVel, out tangentialVel))
						{
							mTrace.mGrapple.GetDetachSound().Play();
							mTrace.mGrapple.RevertToBaseState();
							mTrace.mSprite.PlayAnimation("Run", true);
							mTrace.mRunState.Init(mTrace);
							return mTrace.mRunState.Update(elapsedFrames);
						}
						return mTrace.mGrappleSwingState.Init(mTrace, false);
					}
					// Moving while holding Down releases into a crawl, unless the area map reports
					// a door entered from above, which forces idle.
					mTrace.mGrapple.GetDetachSound().Play();
					mTrace.mGrapple.RevertToBaseState();
					if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
					{
						mTrace.mIdleState.Init(mTrace);
						return mTrace.mIdleState.Update(elapsedFrames);
					}
					mTrace.mSprite.PlayAnimation("Crawl", true);
					mTrace.mCrawlState.Init(mTrace);
					return mTrace.mCrawlState.Update(elapsedFrames);
				}
				if (mTrace.GetInput().ActionDown(THInputActions.Down))
				{
					mTrace.mGrapple.GetDetachSound().Play();
					mTrace.mGrapple.RevertToBaseState();
					if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
					{
						mTrace.mIdleState.Init(mTrace);
						return mTrace.mIdleState.Update(elapsedFrames);
					}
					mTrace.mSprite.PlayAnimation("Crouch", true);
					mTrace.mCrouchState.Init(mTrace);
					return mTrace.mCrouchState.Update(elapsedFrames);
				}
				// An Up press that the room accepts as a save request keeps the latch for this
				// frame.
				if (mTrace.GetInput().ActionDepressed(THInputActions.Up) && THGame.GetGameplay().GetCurrentRoom().RequestSave(mTrace))
				{
					return this;
				}
			}
			// Fire is checked even while LockPosition is held, and it drops the grapple without
			// the detach sound.
			if (mTrace.GetInput().ActionDepressed(THInputActions.Fire))
			{
				mTrace.mGrapple.RevertToBaseState();
				mTrace.mIdleState.Init(mTrace);
				return mTrace.mIdleState.Update(elapsedFrames);
			}
			Vector2 distToLatchPos = mTrace.mGrapple.GetLatchPosition() - mTrace.GetMuzzlePos();
			// When the latch point is more than 84 units from the muzzle, the grapple detaches and
			// the character idles.
			if (distToLatchPos.Length() > 84f)
			{
				mTrace.mGrapple.GetDetachSound().Play();
				mTrace.mGrapple.RevertToBaseState();
				mTrace.mIdleState.Init(mTrace);
				return mTrace.mIdleState.Update(elapsedFrames);
			}
			return this;
		}
	}
}
