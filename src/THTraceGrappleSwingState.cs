/*
 * Drives a pendulum grapple swing: the character is drawn on one of seven frames at snapped
 * angles, while collision uses an unsnapped feet position on a smooth arc. A swing parameter from
 * 0 to 1 advances by 1/42 per frame in the current direction and is eased by a power curve before
 * it picks frames and angles. Init derives the radii, maps the current line angle back to a swing
 * parameter and pre-simulates up to seven frames to find a clear start. Update reels, swings,
 * reflects at the ends or releases into a jump; Cleanup and ExitSwing are shared with the reel-in
 * state.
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
	internal class THTraceGrappleSwingState : THTraceState
	{
		private Vector2 mLatchPosition;

		private float mRadius;

		private float mReelInRadius;

		private float mMaxRadius;

		private THFacingDirs mSwingDir;

		/// <summary>
		/// Snapped angles bound the drawn frames; unsnapped angles bound the arc that places the
		/// feet for collision.
		/// </summary>
		private float mSnappedMaxAngle;

		private float mSnappedMinAngle;

		private float mUnsnappedMinAngle;

		private float mUnsnappedMaxAngle;

		/// <summary>
		/// Swing parameter in 0..1; swinging left raises it and swinging right lowers it.
		/// </summary>
		private float mSwingLerp;

		private float mMuzzleToFeetDistance;

		/// <summary>
		/// Feet position of the last clear step, used as the start of each collision sweep.
		/// </summary>
		private Vector2 mLastFeetpos;

		private bool mRetractToMinLength;

		private int mLatchTileIndex;

		private RectangleF mLatchTileBounds;

		private const int mMaxPreSimulationFrames = 7;

		private const float SWING_POW = 1.33f;

		private const float SWING_FRAMES = 42f;

		/// <summary>
		/// Equals 1 / SWING_FRAMES, so one end-to-end swing takes 42 frames.
		/// </summary>
		private const float PERCENT_PER_FRAME = 0.0238095243f;

		private const int ANIMATION_FRAMES = 7;

		private const int MID_SWING_FRAME = 3;

		private const float REEL_SPEED = 2f;

		private const float UNSNAPPED_X_OFFSET = 2f;

		private const float UNSNAPPED_Y_OFFSET = 8f;

		public THTraceGrappleSwingState()
		{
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

		/// <summary>
		/// Shared by both grapple states and returns false when no usable radius exists. The
		/// current radius is the muzzle-to-latch distance, the target and max radii are limited by
		/// ground under the character, and the results are clamped into 12..66.
		/// </summary>
		public static bool ComputeSwingRadius(THTrace trace, out Vector2 latchPosition, out float muzzleToFeetDistance, out float currentRadius, out float targetRadius, out float maxRadius, out Vector2 muzzlePos)
		{
			THSprite sprite = (THSprite)trace.GetSprite();
			latchPosition = trace.mGrapple.GetLatchPosition();
			muzzlePos = trace.GetMuzzlePos();
			// Moves the muzzle so the latch is never below it and, when facing left or right,
			// never behind the facing direction.
			if (muzzlePos.Y < latchPosition.Y)
			{
				muzzlePos.Y = latchPosition.Y + 0.1f;
			}
			if (muzzlePos.X < latchPosition.X && trace.GetFacing() == THFacingDirs.Left)
			{
				muzzlePos.X = latchPosition.X + 0.1f;
			}
			else if (muzzlePos.X > latchPosition.X && trace.GetFacing() == THFacingDirs.Right)
			{
				muzzlePos.X = latchPosition.X - 0.1f;
			}
			Vector2 muzzleToLatch = latchPosition - muzzlePos;
			currentRadius = muzzleToLatch.Length();
			maxRadius = 66f;
			THFrameData hangFrame = sprite.GetAnimation("GrappleSwing").GetKeyFrame(MID_SWING_FRAME);
			muzzleToFeetDistance = Math.Abs(hangFrame.mAttachmentPoints[0].mY);
			int groundTile = 0;
			// The character's own position is passed by reference, so this call may move it. On
			// success the latch-to-ground gap minus muzzle-to-feet and a 1-unit margin caps the
			// radius: a gap of 50 with 10 gives 39 as max and target, and a current radius of 30
			// lowers the target to 30; a gap of 20 gives 9, below 12, so it fails.
			if (THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref trace.mPosition, sprite.GetLocalCollisionBounds().CreateBoundingRect(), true, true, out groundTile, trace))
			{
				float latchToGround = trace.mPosition.Y-latchPosition.Y;
				targetRadius = latchToGround - muzzleToFeetDistance;
				targetRadius -= 1f;
				maxRadius = targetRadius;
				if (targetRadius < 12f)
				{
					return false;
				}
				targetRadius = Math.Min(currentRadius, targetRadius);
			}
			else
			{
				targetRadius = currentRadius;
			}
			if (targetRadius < 0f)
			{
				return false;
			}
			// A line shorter than 12 snaps both radii to 12; a target above 66 is capped while the
			// current radius is left to reel in.
			if (targetRadius < 12f)
			{
				targetRadius = 12f;
				currentRadius = 12f;
			}
			else if (targetRadius > 66f)
			{
				targetRadius = 66f;
			}
			return true;
		}

		public THCharacterState Init(THCharacter character, bool retract)
		{
			base.Init(character);
			mGrounded = false;
			mGrappling = true;
			THSprite sprite = (THSprite)this.mTrace.GetSprite();
			this.mTrace.SetGroundCreature(null);
			this.mRetractToMinLength = retract;
			Vector2 muzzlePos;
			if (!THTraceGrappleSwingState.ComputeSwingRadius(this.mTrace, out this.mLatchPosition, out this.mMuzzleToFeetDistance, out this.mRadius, out this.mReelInRadius, out this.mMaxRadius, out muzzlePos))
			{
				this.mTrace.mGrapple.GetDetachSound().Play();
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, 0f);
			}
			// Frames span the directions (-2,-1) to (2,-1); the unsnapped arc scales the max
			// direction by the reel-in radius, shifts it by the offsets and mirrors its X for the
			// minimum, so its width depends on the radius.
			Vector2 minAngleDir = new Vector2(-2f, -1f);
			Vector2 maxAngleDir = new Vector2(2f, -1f);
			minAngleDir.Normalize();
			maxAngleDir.Normalize();
			this.mSnappedMinAngle = THUtil.GetAngleFromVector(minAngleDir);
			this.mSnappedMaxAngle = THUtil.GetAngleFromVector(maxAngleDir);
			maxAngleDir = maxAngleDir * this.mReelInRadius;
			maxAngleDir.X = maxAngleDir.X - UNSNAPPED_X_OFFSET;
			maxAngleDir.Y = maxAngleDir.Y - UNSNAPPED_Y_OFFSET;
			maxAngleDir.Normalize();
			minAngleDir = maxAngleDir;
			minAngleDir.X = -maxAngleDir.X;
			this.mUnsnappedMinAngle = THUtil.GetAngleFromVector(minAngleDir);
			this.mUnsnappedMaxAngle = THUtil.GetAngleFromVector(maxAngleDir);
			THTileMap currentTileMap = THGame.GetGameplay().GetCurrentTileMap();
			this.mLatchTileIndex = this.mTrace.mGrapple.GetLatchTile();
			this.mLatchTileBounds = currentTileMap.GetBounds(this.mLatchTileIndex);
			Vector2 lineVector = this.mLatchPosition - muzzlePos;
			this.mTrace.mSprite.PlayAnimation("GrappleSwing", true);
			if (this.mRetractToMinLength)
			{
				this.mReelInRadius = 12f;
			}
			THGame.GetGameplay().GetCamera().SetPositionSmoothing(30f);
			sprite.SetPaused(true);
			Vector2 lineDirection = lineVector;
			// A zero line falls back to straight up so normalizing cannot divide by zero.
			if (lineDirection == Vector2.Zero)
			{
				lineDirection = -Vector2.UnitY;
			}
			else
			{
				lineDirection.Normalize();
			}
			float angleFromVector = THUtil.GetAngleFromVector(lineDirection);
			if (angleFromVector < this.mUnsnappedMinAngle)
			{
				angleFromVector = this.mUnsnappedMinAngle;
			}
			else if (angleFromVector > this.mUnsnappedMaxAngle)
			{
				angleFromVector = this.mUnsnappedMaxAngle;
			}
			float arcAngle = this.mUnsnappedMaxAngle - this.mUnsnappedMinAngle;
			this.mSwingLerp = (angleFromVector - this.mUnsnappedMinAngle) / arcAngle;
			// The exponent is 1 / SWING_POW, which undoes the easing in ComputeSwingCollision, so
			// the eased parameter reproduces the clamped starting angle.
			this.mSwingLerp = this.ComputeSwingPower(this.mSwingLerp, 0.7518797f);
			if (this.mTrace.GetFacing() == THFacingDirs.Left)
			{
				this.mSwingDir = THFacingDirs.Left;
			}
			else
			{
				this.mSwingDir = THFacingDirs.Right;
			}
			Vector2 startDirection = THUtil.GetVectorFromAngle(angleFromVector);
			float feetRadius = this.mReelInRadius + this.mMuzzleToFeetDistance;
			Vector2 feetPos = this.mLatchPosition - startDirection * feetRadius;
			Vector2 startFeetPos = feetPos;
			Vector2 nextFeetPos = feetPos;
			THCollisionResults results;
			// Pre-simulation moves the sprite and character, so frame, facing and position are
			// saved for restoring if no clear step is found.
			int savedFrameIndex = sprite.GetFrameIndex();
			THFacingDirs facing = this.mTrace.GetFacing();
			Vector2 savedPosition = this.mTrace.GetPosition();
			float stepFrames = 1f;
			int iterations = 0;
			bool foundClearStep = false;
			// Steps one frame at a time while the step collides, stopping at seven iterations or
			// the end of the arc; the first clear step becomes the starting feet position.
			do
			{
				if (this.ComputeSwingCollision(this.mSwingLerp, stepFrames, feetPos, out nextFeetPos, out results))
				{
					feetPos = nextFeetPos;
					stepFrames = 1f;
					iterations++;
					if (this.mSwingDir == THFacingDirs.Right)
					{
						this.mSwingLerp = this.mSwingLerp - stepFrames * PERCENT_PER_FRAME;
						if (this.mSwingLerp > 0f)
						{
							continue;
						}
						break;
					}
					else
					{
						this.mSwingLerp = this.mSwingLerp + stepFrames * PERCENT_PER_FRAME;
						if (this.mSwingLerp < 1f)
						{
							continue;
						}
						break;
					}
				}
				else
				{
					THDebug.Print(string.Concat(new object[] { "GRAPPLE:\tDone pre-simulating. startPos: ", startFeetPos, ", endPos: ", nextFeetPos, ", iterations: ", iterations }));
					this.mLastFeetpos = nextFeetPos;
					foundClearStep = true;
					break;
				}
			}
			while (!foundClearStep && iterations < mMaxPreSimulationFrames);
			if (!foundClearStep)
			{
				sprite.SetFrameIndex(savedFrameIndex);
				this.mTrace.mSprite.SetFacing(facing);
				this.mTrace.SetFacing(facing);
				this.mTrace.SetPosition(savedPosition);
				this.mTrace.mVelocity = Vector2.Zero;
				this.mTrace.mGrapple.GetDetachSound().Play();
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, stepFrames);
			}
			this.mTrace.mGrapple.EnterSwing();
			return this;
		}

		/// <summary>
		/// Eases symmetrically about 0.5 with the ends fixed: mapped to -1..1, the distance d from
		/// the center becomes 1 − (1 − d)^pow. With pow 1.33, 0.75 gives d 0.5 and 1 − 0.5^1.33 ≈
		/// 0.60, so about 0.80; 0.5 stays put because its sign is zero.
		/// </summary>
		private float ComputeSwingPower(float lerp, float pow)
		{
			lerp = (lerp - 0.5f) * 2f;
			float sign = (float)Math.Sign(lerp);
			lerp = Math.Abs(lerp);
			lerp = 1f - lerp;
			lerp = (float)Math.Pow((double)lerp, (double)pow);
			lerp = 1f - lerp;
			lerp = lerp * sign;
			lerp = (lerp + 1f) * 0.5f;
			return lerp;
		}

		/// <summary>
		/// Picks one of numFrames buckets and clamps 1.0 into the last; with 7 frames, 0.8 gives 5
		/// and 1.0 gives 6.
		/// </summary>
		private int ComputeFrameIndex(float lerp, int numFrames)
		{
			return Math.Min((int)Math.Floor((double)(lerp * (float)numFrames)), numFrames - 1);
		}

		/// <summary>
		/// Trims the top of the collision box so it ends 1 unit below the latch tile at the
		/// shallower of the two feet positions, keeping the bottom edge; e.g. height 16 with feet
		/// 10 below the tile becomes 9, shifted down by 7.
		/// </summary>
		private THCollidable ComputeVirtualSwingBounds(Vector2 currentFeetPos, Vector2 lastFeetPos, RectangleF latchTileBounds)
		{
			THCollidable localCollisionBounds = this.mTrace.mSprite.GetLocalCollisionBounds();
			RectangleF bounds = localCollisionBounds.CreateBoundingRect();
			float feetBelowTile = currentFeetPos.Y - latchTileBounds.Bottom;
			float height = Math.Min(lastFeetPos.Y - latchTileBounds.Bottom, feetBelowTile);

			height = height - 1f;
			height = Math.Min(height, bounds.Height);
			float trim = bounds.Height - height;
			bounds.Height = height;
			bounds.Y = bounds.Y + trim;
			localCollisionBounds.InitFromRectangle(bounds);
			return localCollisionBounds;
		}

		/// <summary>
		/// Undoes the swing setup: resumes the sprite paused in Init, reverts the grapple and eases
		/// camera smoothing off if it is on.
		/// </summary>
		public static void Cleanup(THTrace trace)
		{
			trace.mSprite.SetPaused(false);
			trace.mGrapple.RevertToBaseState();
			if (THGame.GetGameplay().GetCamera().GetPositionSmoothing() > 0f)
			{
				THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
			}
		}

		/// <summary>
		/// Common exit into the jump state: cleanup, jump-state init with the given substate, then
		/// a push out of any ceiling overlap and a sweep with the current velocity so the jump does
		/// not start inside terrain.
		/// </summary>
		public static THCharacterState ExitSwing(THTrace trace, THJumpSubState subState, float elapsedFrames)
		{
			THTraceGrappleSwingState.Cleanup(trace);
			trace.mJumpState.Init(trace, subState);
			THCollidable localCollisionBounds = trace.mSprite.GetLocalCollisionBounds();
			RectangleF bounds = localCollisionBounds.CreateBoundingRect();
			bounds.Offset(trace.mPosition);
			float deltaY = 0f;
			THRectanglePhysics.GetCeilingDelta(ref bounds, THGame.GetGameplay().GetCurrentTileMap(), out deltaY);
			if (deltaY > 0f)
			{
				trace.mPosition.Y = trace.mPosition.Y + deltaY;
				trace.mVelocity = Vector2.Zero;
			}
			localCollisionBounds = trace.mSprite.GetLocalCollisionBounds();
			THCollisionResults results;
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(trace, THGame.GetGameplay().GetCurrentRoom(), trace.mPosition, localCollisionBounds, trace.mVelocity, elapsedFrames, false, out results);
			if (results.mCollisionDirs != THCollisionDirs.None)
			{
				trace.SetPosition(results.mNewPosition);
				trace.mVelocity = results.mNewVelocity;
			}
			return trace.mJumpState;
		}

		/// <summary>
		/// Returns true when the step is blocked. It poses the drawn character from the snapped
		/// frame angle and current radius. It then places the unsnapped feet from the eased
		/// parameter and reel-in radius and sweeps trimmed bounds toward them from the last feet
		/// position.
		/// </summary>
		public bool ComputeSwingCollision(float swingLerp, float elapsedFrames, Vector2 lastFeetPos, out Vector2 unsnappedFeetPosition, out THCollisionResults results)
		{
			float lerp = this.ComputeSwingPower(swingLerp, SWING_POW);
			int frameIndex = this.ComputeFrameIndex(lerp, ANIMATION_FRAMES);
			THSprite sprite = (THSprite)this.mTrace.GetSprite();
			float frameLerp = (float)frameIndex;
			// Frames 0..6 map to 0..1 across the snapped angles.
			frameLerp = frameLerp / 6f;
			Vector2 vectorFromAngle = THUtil.GetVectorFromAngle(MathHelper.Lerp(this.mSnappedMinAngle, this.mSnappedMaxAngle, frameLerp));
			Vector2 attachPos = this.mLatchPosition - vectorFromAngle * this.mRadius;
			this.mTrace.SetFacing(this.mSwingDir);
			if (this.mSwingDir == THFacingDirs.Left)
			{
				sprite.SetFacing(THFacingDirs.Left);
			}
			else
			{
				sprite.SetFacing(THFacingDirs.Right);
				// Swinging right mirrors the frame order, so eased frame 1 is shown as frame 5.
				frameIndex = 6 - frameIndex;
			}
			sprite.SetFrameIndex(frameIndex);
			Vector2 attachmentOffset = sprite.GetAttachmentOffset(0);
			Vector2 heroPos = attachPos - attachmentOffset;
			this.mTrace.SetPosition(heroPos);
			Vector2 unsnappedDir = THUtil.GetVectorFromAngle(MathHelper.Lerp(this.mUnsnappedMinAngle, this.mUnsnappedMaxAngle, lerp));
			float feetRadius = this.mReelInRadius + this.mMuzzleToFeetDistance;
			unsnappedFeetPosition = this.mLatchPosition - unsnappedDir * feetRadius;
			Vector2 feetVelocity = Vector2.Zero;
			if (elapsedFrames > 0f)
			{
				feetVelocity = (unsnappedFeetPosition - lastFeetPos) / elapsedFrames;
			}
			// Clamping to 4 units per axis limits how far one sweep can travel.
			feetVelocity.X = MathHelper.Clamp(feetVelocity.X, -4f, 4f);
			feetVelocity.Y = MathHelper.Clamp(feetVelocity.Y, -4f, 4f);
			THCollidable virtualBounds = this.ComputeVirtualSwingBounds(unsnappedFeetPosition, lastFeetPos, this.mLatchTileBounds);
			// Bounds 2 units wide or narrower count as blocked with empty results, which callers
			// turn into a detach.
			if (virtualBounds.GetWidth() <= 2f)
			{
				THDebug.PrintVerbose("virtualBounds width < 2.0f!  Exiting collision.");
				results = new THCollisionResults();
				return true;
			}
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(this.mTrace, THGame.GetGameplay().GetCurrentRoom(), lastFeetPos, virtualBounds, feetVelocity, elapsedFrames, false, out results);
			if (results.mCollisionDirs != THCollisionDirs.None)
			{
				return true;
			}
			return false;
		}

		public override THCharacterState Update(float elapsedFrames)
		{
			if (!this.mRetractToMinLength && this.mTrace.mInput.ActionDepressed(THInputActions.Grapple))
			{
				this.mRetractToMinLength = true;
			}
			if (this.mRetractToMinLength)
			{
				this.mReelInRadius = this.mReelInRadius - elapsedFrames * REEL_SPEED;
				if (this.mReelInRadius < 12f)
				{
					this.mReelInRadius = 12f;
					this.mRetractToMinLength = false;
				}
			}
			// Same reel logic as the reel-in state: one unit per frame of manual adjustment only
			// after the line reaches its target.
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
				}
			}
			bool release = false;
			// Kept so a blocked swing can retry from the previous step in the other direction.
			float previousLerp = this.mSwingLerp;
			if (this.mSwingDir != THFacingDirs.Right)
			{
				this.mSwingLerp = this.mSwingLerp + elapsedFrames * PERCENT_PER_FRAME;
				// At the left end, holding Left releases; otherwise the overshoot reflects, e.g.
				// 1.02 becomes 0.98, and the swing turns right.
				if (this.mSwingLerp >= 1f)
				{
					if (this.mTrace.mInput.ActionDown(THInputActions.Left))
					{
						release = true;
						this.mSwingLerp = 1f;
					}
					else
					{
						this.mSwingLerp = 1f - this.mSwingLerp % 1f;
						this.mSwingDir = THFacingDirs.Right;
					}
				}
			}
			else
			{
				this.mSwingLerp = this.mSwingLerp - elapsedFrames * PERCENT_PER_FRAME;
				// At the right end, holding Right releases; otherwise e.g. -0.01 becomes 0.01, and
				// the swing turns left.
				if (this.mSwingLerp <= 0f)
				{
					if (this.mTrace.mInput.ActionDown(THInputActions.Right))
					{
						release = true;
						this.mSwingLerp = 0f;
					}
					else
					{
						this.mSwingLerp = -this.mSwingLerp;
						this.mSwingDir = THFacingDirs.Left;
					}
				}
			}
			if (!release && this.mTrace.mInput.ActionDepressed(THInputActions.Jump))
			{
				release = true;
			}
			THCollisionResults results;
			Vector2 feetPos;
			if (this.ComputeSwingCollision(this.mSwingLerp, elapsedFrames, this.mLastFeetpos, out feetPos, out results))
			{
				Vector2 blockedPosition = results.mNewPosition;
				if (results.mCollisionDirs != THCollisionDirs.None)
				{
					// A hit in the half the swing is heading into reverses direction at the
					// previous parameter; if that zero-frame retry is clear, the swing continues
					// with a jump sound instead of detaching.
					if (this.mSwingDir != THFacingDirs.Right)
					{
						if (this.mSwingLerp > 0.5f)
						{
							this.mSwingDir = THFacingDirs.Right;
							this.mSwingLerp = previousLerp;
							if (!this.ComputeSwingCollision(this.mSwingLerp, 0f, this.mLastFeetpos, out feetPos, out results))
							{
								this.mTrace.mJumpSound.Play();
								return this;
							}
						}
					}
					else if (this.mSwingLerp < 0.5f)
					{
						this.mSwingDir = THFacingDirs.Left;
						this.mSwingLerp = previousLerp;
						if (!this.ComputeSwingCollision(this.mSwingLerp, 0f, this.mLastFeetpos, out feetPos, out results))
						{
							this.mTrace.mJumpSound.Play();
							return this;
						}
					}
					// Otherwise the character stays where the sweep stopped it, then detaches into
					// a fall.
					this.mTrace.SetPosition(blockedPosition);
				}
				this.mTrace.mVelocity = Vector2.Zero;
				this.mTrace.mGrapple.GetDetachSound().Play();
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, THJumpSubState.FALL, elapsedFrames);
			}
			if (release)
			{
				THJumpSubState jumpSubState;
				this.mTrace.mMovingDir = this.mSwingDir;
				this.mTrace.mVelocity = results.mNewVelocity;
				this.mTrace.SetPosition(feetPos);
				// When the swept velocity is not downward, release becomes a jump scaled by
				// distance from the arc center: |2·lerp − 1| is 0 at 0.5 and 1 at either end, so
				// releasing at an end uses 70% of the initial jump velocity.
				if (results.mNewVelocity.Y <= 0f)
				{
					float edgeLerp = Math.Abs(this.mSwingLerp * 2f - 1f);
					this.mTrace.mVelocity.Y = edgeLerp * this.mTrace.GetInitialJumpVelocity() * 0.7f;
					jumpSubState = THJumpSubState.MIDJUMP;
				}
				else
				{
					jumpSubState = THJumpSubState.FALL;
				}
				return THTraceGrappleSwingState.ExitSwing(this.mTrace, jumpSubState, elapsedFrames);
			}
			this.mLastFeetpos = feetPos;
			return this;
		}
	}
}
