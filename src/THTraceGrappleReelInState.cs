/*
 * Hangs the character straight below the grapple latch and reels the line in or pays it out
 * vertically. Init takes the latch and radii from the swing state's shared radius calculation and
 * drops into a fall if no valid radius exists. Update moves the radius toward a reel-in target and
 * sweeps the move against the room. It leaves for idle on a landing, for a fall on any other hit
 * or a jump, and for the swing state on sideways input.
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
	internal class THTraceGrappleReelInState : THTraceState
	{
		private Vector2 mLatchPosition;

		private float mRadius;

		/// <summary>
		/// Target the current radius shrinks toward; it never goes below 12 here.
		/// </summary>
		private float mReelInRadius;

		private float mMaxRadius;

		private float mMuzzleToFeetDistance;

		/// <summary>
		/// While set, the reel-in target shrinks by REEL_SPEED per frame until it reaches 12.
		/// </summary>
		private bool mRetract;

		private const float REEL_SPEED = 2f;

		public THTraceGrappleReelInState()
		{
			this.mGrappling = true;
		}

		public override bool CanFire()
		{
			return false;
		}

		public override THCharacterState Init(THCharacter character)
		{
			this.mGrounded = false;
			this.mGrappling = true;
			return this.Init(character, false);
		}

		public THCharacterState Init(THCharacter character, bool retract)
		{
			base.Init(character);
			this.mGrounded = false;
			this.mGrappling = true;
			this.mTrace.SetGroundCreature(null);
			THSprite sprite = (THSprite)this.mTrace.GetSprite();
			this.mRetract = retract;
			Vector2 muzzlePos;
			if (!THTraceGrappleSwingState.ComputeSwingRadius(this.mTrace, out this.mLatchPosition, out this.mMuzzleToFeetDistance, out this.mRadius, out this.mReelInRadius, out this.mMaxRadius, out muzzlePos))
			{
				this.mTrace.mGrapple.GetDetachSound().Play();
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, 0f);
			}
			this.mTrace.mSprite.PlayAnimation("GrappleReelIn", true);
			Vector2 attachmentOffset = sprite.GetAttachmentOffset(0);
			// Replaces the hang-frame distance from the radius calculation with the reel-in
			// animation's attachment offset.
			this.mMuzzleToFeetDistance = Math.Abs(attachmentOffset.Y);
			if (this.mRetract)
			{
				this.mReelInRadius = 12f;
			}
			THGame.GetGameplay().GetCamera().SetPositionSmoothing(30f);
			// Places the attachment point radius units straight below the latch: position = latch
			// + (0, radius) − attachment offset.
			Vector2 latchOffset = -Vector2.UnitY * this.mRadius;
			Vector2 heroPos = this.mLatchPosition - latchOffset - attachmentOffset;
			this.mTrace.SetPosition(heroPos);
			this.mTrace.mGrapple.EnterSwing();
			return this;
		}

		public override THCharacterState Update(float elapsedFrames)
		{
			if (!this.mRetract && this.mTrace.mInput.ActionDepressed(THInputActions.Grapple))
			{
				this.mRetract = true;
			}
			if (this.mRetract)
			{
				// For example, from 40 at 2 per frame the target reaches 12 after 14 frames, and
				// retracting stops.
				this.mReelInRadius = this.mReelInRadius - elapsedFrames * REEL_SPEED;
				if (this.mReelInRadius < 12f)
				{
					this.mReelInRadius = 12f;
					this.mRetract = false;
				}
			}
			// Only once the line has caught up with its target can the player adjust it by one
			// unit per frame, Down capped at the max radius and Up at 12; the target follows so
			// the line does not pull back.
			if (this.mRadius <= this.mReelInRadius)
			{
				if (this.mTrace.mInput.ActionDown(THInputActions.Down))
				{
					this.mRadius = this.mRadius + elapsedFrames * 1f;
					if (this.mRadius > this.mMaxRadius)
					{
						this.mRadius = this.mMaxRadius;
					}
					this.mReelInRadius = this.mRadius;
				}
				else if (this.mTrace.mInput.ActionDown(THInputActions.Up))
				{
					this.mRadius = this.mRadius - elapsedFrames * 1f;
					if (this.mRadius < 12f)
					{
						this.mRadius = 12f;
					}
					this.mReelInRadius = this.mRadius;
				}
			}
			else
			{
				this.mRadius = this.mRadius - elapsedFrames * REEL_SPEED;
				if (this.mRadius < this.mReelInRadius)
				{
					this.mRadius = this.mReelInRadius;
					this.mRetract = false;
				}
			}
			Vector2 startPosition = this.mTrace.mPosition;
			Vector2 attachPos = this.mLatchPosition + Vector2.UnitY * this.mRadius;
			Vector2 attachmentOffset = this.mTrace.mSprite.GetAttachmentOffset(0);
			Vector2 targetPosition = attachPos - attachmentOffset;
			Vector2 velocity = Vector2.Zero;
			if (elapsedFrames > 0)
			{
				// Turning the jump to the target into a velocity lets the collision code sweep the
				// whole move instead of only testing the end point.
				velocity = (targetPosition - startPosition) / elapsedFrames;
			}
			THCollisionResults results;
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(this.mTrace, THGame.GetGameplay().GetCurrentRoom(), startPosition, this.mTrace.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, false, out results);
			if (results.mCollisionDirs != THCollisionDirs.None)
			{
				this.mTrace.SetPosition(results.mNewPosition);
				this.mTrace.mVelocity = Vector2.Zero;
				this.mTrace.mGrapple.GetDetachSound().Play();
				// Only a hit from below that also finds terrain becomes a landing; any other hit
				// drops into a fall.
				if (results.mCollisionDirs == THCollisionDirs.Bottom)
				{
					Vector2 landPosition = this.mTrace.mPosition;
					int groundTile = 0;
					if (THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref landPosition, this.mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), false, false, out groundTile, this.mTrace))
					{
						this.mTrace.SetPosition(landPosition);
						this.mTrace.mLandSound.Play();
						this.mTrace.mSprite.PlayAnimation("IdleAggro", true);
						THTraceGrappleSwingState.Cleanup(this.mTrace);
						return this.mTrace.mIdleState.Init(this.mTrace);
					}
				}
				this.mTrace.mGrapple.GetDetachSound().Play();
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, elapsedFrames);
			}
			this.mTrace.SetPosition(targetPosition);
			if (this.mTrace.mInput.ActionDepressed(THInputActions.Jump))
			{
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, elapsedFrames);
			}
			// Sideways input without the lock-position action hands control to the swing state.
			if (!this.mTrace.GetInput().ActionDown(THInputActions.LockPosition) && this.mTrace.mMovingDir != THFacingDirs.None)
			{
				return this.mTrace.mGrappleSwingState.Init(this.mTrace, false);
			}
			return this;
		}
	}
}
