/*
 * Trace's movement runs as a state machine: each frame the current state's Update returns the
 * state to use next, which is either itself or one of Trace's shared state instances (mIdleState,
 * mRunState, mCrouchState, mCrawlState, mJumpState). Those shared instances are re-armed with Init
 * before they are returned. Many transitions call the new state's Update in the same frame so the
 * frame's input and movement are not lost. All states read and write Trace's position, velocity,
 * sprite and input. The ground states keep Trace on the terrain with ElevateToTerrain and hand
 * over to the jump state's FALL substate when no ground is found. The jump state adds gravity,
 * resolves room collisions and returns to a ground state through DoLand. The hatch state plays the
 * opening animation and queues at most one dialogue cutscene before handing over to idle.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    /// <summary>
    /// Base for every Trace state. It stores the character cast to THTrace so subclasses can reach
    /// Trace's own fields, and it holds the grounded, grappling and airborne flags that the getters
    /// report.
    /// </summary>
    class THTraceState : THCharacterState
    {
		public THTrace mTrace;
		protected bool mGrappling;
		protected bool mAirborne;

		/// <summary>
		/// Init must run before Update on every entry, because subclasses rely on mTrace being set.
		/// The cast throws if the character is not a THTrace. It returns this so callers can hand
		/// back the Init result directly as the next state.
		/// </summary>
		public override THCharacterState Init(THCharacter character) 
		{
			base.Init(character);
			mTrace = (THTrace)character;
			return this; 
		}

		public bool GetGrounded() { return mGrounded; }
		public bool GetGrappling() { return mGrappling;  }
		public bool GetAirborne() { return mAirborne; }

		/// <summary>
		/// Starts true. In the code shown, only the jump state's Init clears it, and that same Init
		/// also sets mAirborne.
		/// </summary>
		protected bool mGrounded = true;
    }

    /// <summary>
    /// Opening state. Trace is held facing right with zero velocity and cannot fire until the Hatch
    /// animation finishes.
    /// </summary>
    class THTraceHatchState : THTraceState
    {
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);

			// The Hatch animation is restarted, and the sprite is updated with zero elapsed time
			// so the new animation and facing are applied at once.
			mTrace.GetSprite().PlayAnimation("Hatch", true);
			mTrace.mFacing = THFacingDirs.Right;
			mTrace.GetSprite().SetFacing(THFacingDirs.Right);
			mTrace.GetSprite().Update(0.0f);
			mTrace.mVelocity = new Vector2(0.0f, 0.0f);
			
			// Trace is marked alive as soon as this state is entered.
			mTrace.SetIsAlive(true);

			return this;
		}

		/// <summary>
		/// Firing stays blocked for the whole hatch sequence.
		/// </summary>
		public override bool CanFire()
		{
			return(false);
		}

		/// <summary>
		/// Facing is forced right on every frame, so movement input cannot turn the sprite while
		/// hatching.
		/// </summary>
		public override THCharacterState Update(float elapsedFrames)
		{
			mTrace.mFacing = THFacingDirs.Right;
			mTrace.GetSprite().SetFacing(THFacingDirs.Right);

            THBaseSprite baseSprite = mCharacter.GetSprite();

			// Once the animation ends, exactly one of four outcomes is taken, in priority order:
			// the intro dialogue, then the TraceKilledByElsenova dialogue, then the first-death
			// dialogue, and otherwise input is unpaused. For example, a save with WhatIsThisPlace
			// and DeformedTraceDefeat completed, but not TraceKilledByElsenova, gets the
			// TraceKilledByElsenova cutscene and clears mFirstDeath.
			if (baseSprite.IsFinished())
			{
				// we play the intro dialogue once at the start of the game, during which input is paused
				if (!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_WhatIsThisPlace"))
				{
					THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_WhatIsThisPlace", THGame.GetGameplay().GetContent(), null);
					THGame.mGame.AddUIState(cutscene);
				}
                else if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_DeformedTraceDefeat") && !THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_TraceKilledByElsenova"))
				{
					THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_TraceKilledByElsenova", THGame.GetGameplay().GetContent(), null);
					THGame.mGame.AddUIState(cutscene);
					// Get rid of first death flag
					mTrace.mFirstDeath = false;

                }
                else if (mTrace.mFirstDeath)
				{
					THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_FirstDeathElsenovaShadowed", THGame.GetGameplay().GetContent(), null);
					THGame.mGame.AddUIState(cutscene);
				}
				else
				{
					// we only end input pausing here if we won't be pushed into a cutscene
					mTrace.SetInputPaused(false);
				}
				
				// The idle state's Init is returned without calling its Update, so idle first runs
				// on the next frame.
				mTrace.mSprite.PlayAnimation("IdleAggro", true);
				return mTrace.mIdleState.Init(mTrace);
			}

			return this;
		}
    }


	/// <summary>
	/// Standing state. It applies horizontal pushes, keeps Trace on the ground, and branches to
	/// jump, run, crawl or crouch, or asks the room for a save.
	/// </summary>
	class THTraceIdleState : THTraceState
	{
		/// <summary>
		/// Set only through the two-argument Init, which DoLand uses when the drill is pressed on
		/// landing. While it is true, holding Down does not enter crouch. Once it is cleared, it
		/// stays cleared until the next Init.
		/// </summary>
		bool mDrillJump;

		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);
			mDrillJump = false;

			mTrace.mVelocity = new Vector2(0.0f, 0.0f);

			return this;
		}

		/// <summary>
		/// Same as the one-argument Init, except the drill-jump flag is taken from the caller
		/// instead of being reset.
		/// </summary>
		public THCharacterState Init(THCharacter character, bool drillJump)
		{
			base.Init(character);
			mTrace.mVelocity = new Vector2(0.0f, 0.0f);
			mDrillJump = drillJump;

			return this;
		}

		public override THCharacterState Update(float elapsedFrames)
        {
			// The flag is dropped as soon as any condition fails: there is no drill, the drill
			// press falls to zero or below, or Down is no longer held.
			if (mDrillJump)
			{
				//if the drill press is released during that hold, then the action is cancelled.
				if (mTrace.mDrill == null || mTrace.GetInput().GetDrillPress() <= 0.0f || !mTrace.GetInput().ActionDown(THInputActions.Down))
				{
					mDrillJump = false;
				}
			}

			THCollisionResults results;

			// Trace in surge freeze state and a jet in the room. we need to push Trace.
			if (THUtil.IsEqualFloat(mTrace.mPushVector.Y, 0.0f) && !THUtil.IsEqualFloat(mTrace.mPushVector.X, 0.0f))
			{
				Vector2 velocity = new Vector2(mTrace.mPushVector.X, 0.0f);
				THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
							mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, true, out results);
				mTrace.mPosition = results.mNewPosition;
				mTrace.mSprite.SetPosition(mTrace.mPosition);
			}

			int overlap;
			// ElevateToTerrain adjusts the position through ref. A false result means no ground
			// under Trace, so Trace falls with no grace frames; only the run state grants grace.
			if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
														true, true, out overlap, mTrace))
			{
				return mTrace.mJumpState.Init(mTrace, THJumpSubState.FALL);
			}

			// Jump is checked before movement, so a jump press wins over run, crawl and crouch.
			// The jump state is updated in the same frame so the take-off velocity applies
			// immediately.
			if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
			{
				mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
				return mTrace.mJumpState.Update(elapsedFrames);
			}

			// Holding LockPosition skips every movement transition, but the recoil animation below
			// still plays.
			if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{ 
				if (mTrace.mMovingDir != THFacingDirs.None)
				{
					if (!mTrace.GetInput().ActionDown(THInputActions.Down))
					{
						mTrace.mSprite.PlayAnimation("Run", true);
						mTrace.mRunState.Init(mTrace);
						return mTrace.mRunState.Update(elapsedFrames);
					}
					else
					{
						// are we pushing against the room?
						if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
							return this;

						mTrace.mSprite.PlayAnimation("Crawl", true);
						mTrace.mCrawlState.Init(mTrace);
						return mTrace.mCrawlState.Update(elapsedFrames);
					}
				}
				else if (mTrace.GetInput().ActionDown(THInputActions.Down))
				{
					// are we pushing against the room?
					if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
						return this;

					// With a drill jump pending, holding Down keeps Trace idle instead of
					// crouching, and control falls through to the recoil check.
					if (!mDrillJump)
					{
						mTrace.mSprite.PlayAnimation("Crouch", true);
						mTrace.mCrouchState.Init(mTrace);
						return mTrace.mCrouchState.Update(elapsedFrames);
					}
				}
				else if (mTrace.GetInput().ActionDepressed(THInputActions.Up))
				{
					// Check for save point
					if (THGame.GetGameplay().GetCurrentRoom().RequestSave(mTrace)) 
						return this;
				}
			}
			// play recoil animates when we aren't moving
			if (mTrace.mFiredWeaponThisFrame && mTrace.GetCurrentWeapon().HasRecoil() || 
				mTrace.mFiredToolThisFrame && mTrace.GetCurrentTool().HasRecoil())
			{
				mTrace.mSprite.PlayAnimation("IdleAggroFire", true);
				mTrace.mSprite.QueueAnimation("IdleAggro");
			}
			
			return this;
		}
    }

	/// <summary>
	/// Crouching state. It shares idle's push and ground handling and leads to idle, crawl or jump.
	/// </summary>
	class THTraceCrouchState : THTraceState
	{
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);

			mTrace.mVelocity = new Vector2(0.0f, 0.0f);

			return this;
		}

		/// <summary>
		/// The steps follow the same order as idle's Update: push, ground check, then input.
		/// </summary>
		public override THCharacterState Update(float elapsedFrames)
		{
			THCollisionResults results;

			// Trace in surge freeze state and a jet in the room. we need to push Trace.
			if (THUtil.IsEqualFloat(mTrace.mPushVector.Y, 0.0f) && !THUtil.IsEqualFloat(mTrace.mPushVector.X, 0.0f))
			{
				Vector2 velocity = new Vector2(mTrace.mPushVector.X, 0.0f);
				THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
							mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(), velocity, elapsedFrames, true, out results);
				mTrace.mPosition = results.mNewPosition;
				mTrace.mSprite.SetPosition(mTrace.mPosition);
			}

			int overlap;
			if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
														true, true, out overlap, mTrace))
			{
				return mTrace.mJumpState.Init(mTrace, THJumpSubState.FALL);
			}

			if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{
				// Standing up needs room for the taller IdleAggro bounds. The collision is tested
				// at the current position with zero velocity and zero elapsed time. A Top hit
				// means a ceiling overlaps, so Trace stays crouched even though Down was released.
				if (mTrace.GetInput().ActionUp(THInputActions.Down))
				{
					// check whether we're safe to transition to idle
					Vector2 position = mTrace.mPosition;
					// GetAnimation is reached through THSprite, so this cast throws if Trace's
					// sprite is any other type.
					THCollidable localBounds = ((THSprite)mTrace.mSprite).GetAnimation("IdleAggro").GetLocalCollisionBounds();
					THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(), position, localBounds, Vector2.Zero, 0.0f, true, out results);
					if ((results.mCollisionDirs & THCollisionDirs.Top) == 0)
					{
						mTrace.mSprite.PlayAnimation("IdleAggro", true);
						mTrace.mIdleState.Init(mTrace);
						return mTrace.mIdleState.Update(elapsedFrames);
					}
				}

				// Check for door
				if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
					return this;

				// Jump is only reachable here when Down is still held or the headroom check
				// failed, because a successful stand-up returns earlier.
				if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
				{
					mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
					return mTrace.mJumpState.Update(elapsedFrames);
				}

				// We may slide down if moving
				if (mTrace.mMovingDir != THFacingDirs.None)
				{
					mTrace.mSprite.PlayAnimation("Crawl", true);
					mTrace.mCrawlState.Init(mTrace);
					return mTrace.mCrawlState.Update(elapsedFrames);
				}
			}
			// play recoil animates when we aren't moving
			if (mTrace.mFiredWeaponThisFrame && mTrace.GetCurrentWeapon().HasRecoil() ||
				mTrace.mFiredToolThisFrame && mTrace.GetCurrentTool().HasRecoil())
			{
				mTrace.mSprite.PlayAnimation("CrouchFire", true);
				mTrace.mSprite.QueueAnimation("Crouch");
			}

			return this;
		}
	}

	/// <summary>
	/// Running state. It moves Trace horizontally along the ground, plays footsteps, and leads to
	/// jump, fall, idle or crawl.
	/// </summary>
	class THTraceRunState : THTraceState
	{
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);

			return this;
		}

		/// <summary>
		/// Jump is tested even before the ground check, so a jump pressed on the frame Trace runs
		/// off a ledge still takes off from the ground.
		/// </summary>
		public override THCharacterState Update(float elapsedFrames)
		{
			if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
			{
				mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
				return mTrace.mJumpState.Update(elapsedFrames);
			}

			int overlap;
			if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
														true, true, out overlap, mTrace))
			{
				// Leaving a ledge normally gives 4 frames in which a jump press still starts a
				// full jump. A crumbled floor gives 0 frames, so Trace falls without that window.
				float fallingGraceFrames;
				if (mTrace.GetGroundCrumbled())
				{
					fallingGraceFrames = 0.0f;
				}
				else
				{
					fallingGraceFrames = 4.0f;
				}
				return mTrace.mJumpState.Init(mTrace, THJumpSubState.FALL, fallingGraceFrames);
			}

			// Lock or no direction returns to idle, and Down leads to crawl; both are checked
			// before any movement is computed.
			if (mTrace.GetInput().ActionDown(THInputActions.LockPosition) || mTrace.mMovingDir == THFacingDirs.None)
			{
				mTrace.mSprite.PlayAnimation("IdleAggro", true);
				mTrace.mIdleState.Init(mTrace);
				return mTrace.mIdleState.Update(elapsedFrames);
			}
			else if (mTrace.GetInput().ActionDown(THInputActions.Down))
			{
                // Check for door
                if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
					return this;

                mTrace.mSprite.PlayAnimation("Crawl", true);
				mTrace.mCrawlState.Init(mTrace);
				return mTrace.mCrawlState.Update(elapsedFrames);
			}

			// The base run speed is 2 units per frame in the moving direction, and 0 with no
			// direction.
			Vector2 vel = new Vector2(0.0f, 0.0f);
			if (mTrace.mMovingDir == THFacingDirs.Right)
			{
				vel = new Vector2(2.0f, 0.0f);
			}
			else if (mTrace.mMovingDir == THFacingDirs.Left)
			{
				vel = new Vector2(-2.0f, 0.0f);
			}

			// If we're in overclock mode, we double trace's speed
			if (mTrace.GetGlitchTeleportLevel() == THGlitchTeleportLevel.Overclock && !mTrace.LastTeleportFailed()) {
				// Overclock scales speed linearly with GetOverclockPercent. A bonus of 0 keeps 2,
				// 0.5 gives 3 and 1 gives 4, and a failed last teleport disables it.
				float bonus = mTrace.GetOverclockPercent();
				vel.X = MathHelper.Lerp(vel.X, vel.X * 2.0f, bonus);
			}

			// if we're being pushed by a force, avoid slow-downs from running into that force.
			unchecked
			{
				// The push is added only when its sign differs from the run's sign. Running right
				// at 2 against a push of -0.5 gives 1.5. Running with a push of +0.5 keeps 2,
				// because the push is not added on top. A run speed of 0 takes any nonzero push in
				// full.
				if (Math.Sign(vel.X) != Math.Sign(mTrace.mPushVector.X))
				{
					vel.X += mTrace.mPushVector.X;
				}
			}

            /// Compute new velocity
            vel *= mTrace.GetCurrentSurfaceEffect().GetDrag();

            // Check for door
            if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mTrace, vel, elapsedFrames))
				return this;

			THCollisionResults results;
			// The true flag is passed by every ground state, while the jump state passes false.
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
								mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(),
								vel, elapsedFrames, true, out results);
			mTrace.mPosition = results.mNewPosition;
			mTrace.mVelocity = results.mNewVelocity;

            /// If the sprite's frame changes (A-A+R architecture), then play the footstep sound
            if (mTrace.mSprite.GetFrameIndex() != mTrace.mSprite.GetPreviousFrameIndex())
            {
                // Trace's running animation only has two footstep frames right now
                if ((mTrace.mSprite.GetFrameIndex() == 3) ||
                    (mTrace.mSprite.GetFrameIndex() == 7))
                {
                    mTrace.GetCurrentSurfaceEffect().PlayFootstep();
                }
            }

            return this;
		}
	}


	/// <summary>
	/// Crawling state. It moves Trace at a third of running speed and leads to idle, run, crouch,
	/// jump or fall.
	/// </summary>
	class THTraceCrawlState : THTraceState
	{
		public override THCharacterState Init(THCharacter character)
		{
			base.Init(character);

            return this;
		}

		public override THCharacterState Update(float elapsedFrames)
		{
			int overlap;
			if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
														true, true, out overlap, mTrace))
			{
				return mTrace.mJumpState.Init(mTrace, THJumpSubState.FALL);
			}

            THCollisionResults results;
			// Releasing Down without lock tries to stand, testing the IdleAggro bounds with
			// Trace's current velocity. If the Top is blocked, Trace stays in this state and does
			// not move this frame.
			if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition) && mTrace.GetInput().ActionUp(THInputActions.Down))
			{
				// Transition to run or idle... only if there's enough headroom above
				THCollidable localBounds = ((THSprite)mTrace.mSprite).GetAnimation("IdleAggro").GetLocalCollisionBounds();
				THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(), 
							mTrace.mPosition, localBounds, mTrace.mVelocity, elapsedFrames, true, out results);
				// check whether we're safe to transition to idle or run
				if ((results.mCollisionDirs & THCollisionDirs.Top) == 0)
				{
					if (mTrace.mMovingDir == THFacingDirs.None)
					{
						mTrace.mSprite.PlayAnimation("IdleAggro", true);
						mTrace.mIdleState.Init(mTrace);
						return mTrace.mIdleState.Update(elapsedFrames);
					}
					else
					{
						mTrace.mSprite.PlayAnimation("Run", true);
						mTrace.mRunState.Init(mTrace);
						return mTrace.mRunState.Update(elapsedFrames);
					}
				}
			} 
			else 
			{ 
				// This branch runs when Down is held or lock is active. With lock on, or no
				// direction, Trace stops into a crouch.
				if((mTrace.GetInput().ActionDown(THInputActions.LockPosition) || mTrace.mMovingDir == THFacingDirs.None))
				{
					// Check for door
					if(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
						return this;

					mTrace.mSprite.PlayAnimation("Crouch", true);
					mTrace.mCrouchState.Init(mTrace);
					return mTrace.mCrouchState.Update(elapsedFrames);
				}
				else
				{
					// Check for door
					if(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
						return this;

					if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
					{
						mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
						return mTrace.mJumpState.Update(elapsedFrames);
					}

					Vector2 vel = new Vector2(0.0f, 0.0f);
					if (mTrace.mMovingDir == THFacingDirs.Right)
					{
						// Crawl speed is 0.67, about a third of the run speed of 2. Overclock
						// raises it up to 1.34, and push and drag are applied the same way as in
						// the run state.
						vel = new Vector2(0.67f, 0.0f);
					}
					else if (mTrace.mMovingDir == THFacingDirs.Left)
					{
						vel = new Vector2(-0.67f, 0.0f);
					}

                    // If we're in overclock mode, we double trace's crawling speed
					if (mTrace.GetGlitchTeleportLevel() == THGlitchTeleportLevel.Overclock && !mTrace.LastTeleportFailed())
					{
						float bonus = mTrace.GetOverclockPercent();
						vel.X = MathHelper.Lerp(vel.X, vel.X * 2.0f, bonus);
					}

					// if we're being pushed by a force, avoid slow-downs from crawling into that force.
					unchecked
					{
						if (Math.Sign(vel.X) != Math.Sign(mTrace.mPushVector.X))
						{
							vel.X += mTrace.mPushVector.X;
						}
					}

					/// Compute new velocity
                    // Change drag based on surface type
					vel *= mTrace.GetCurrentSurfaceEffect().GetDrag();

                    // Check for door
                    if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mTrace, vel, elapsedFrames))
						return this;

					THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
										mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(),
										vel, elapsedFrames, true, out results);
					mTrace.mPosition = results.mNewPosition;
					mTrace.mVelocity = results.mNewVelocity;
				}
			}

			return this;
		}
	}

	/// <summary>
	/// Airborne state covering take-off, rising, falling and landing. Its substate picks the
	/// animation, and its flags decide gravity and horizontal control.
	/// </summary>
	class THTraceJumpState : THTraceState
	{
		/// <summary>
		/// Once set while rising, the lighter-or-heavier jump-release gravity is used instead of
		/// normal gravity, so letting go of Jump early changes the jump height.
		/// </summary>
		bool mJumpReleased;
		public bool mRising;
		/// <summary>
		/// Horizontal control stays off until LockPosition has been seen released during this
		/// airborne spell.
		/// </summary>
		bool mLockReleased;
		/// <summary>
		/// Chooses the Running or Standing version of each jump animation.
		/// </summary>
		bool mRunning;
		float mFallingGraceFrames;
		THJumpSubState mSubState;

		/// <summary>
		/// Maps the substate and mRunning to an animation. MIDJUMP plays the jump animation and
		/// jumps straight to its last key frame, so Trace appears already at the top of the
		/// take-off. When restart is false, the animation is not restarted.
		/// </summary>
		internal void SetSubState(THJumpSubState subState, bool restart)
		{
			mSubState = subState;
			THSprite sprite = (THSprite)mTrace.mSprite;
			switch (subState)
			{
				case THJumpSubState.STARTJUMP:
					if (mRunning)
					{
						sprite.PlayAnimation("RunningJump", restart);
					}
					else
					{
						sprite.PlayAnimation("StandingJump", restart);
					}
					break;

				case THJumpSubState.MIDJUMP:
					if (mRunning)
					{
						sprite.PlayAnimation("RunningJump", restart);
						sprite.SetFrameIndex(sprite.GetCurrentAnimation().GetKeyFrameCount() - 1);
					}
					else
					{
						sprite.PlayAnimation("StandingJump", restart);
						sprite.SetFrameIndex(sprite.GetCurrentAnimation().GetKeyFrameCount() - 1);
					}
					break;

				case THJumpSubState.FALL:
					if (mRunning)
					{
						sprite.PlayAnimation("RunningFall", restart);
					}
					else
					{
						sprite.PlayAnimation("StandingFall", restart);
					}
					break;

				case THJumpSubState.LAND:
					if (mRunning)
					{
						sprite.PlayAnimation("RunningLand", restart);
					}
					else
					{
						sprite.PlayAnimation("StandingLand", restart);
					}
					break;
			}
		}

		/// <summary>
		/// Enters the jump state with no grace frames.
		/// </summary>
		public THCharacterState Init(THCharacter character, THJumpSubState subState)
		{
			return Init(character, subState, 0.0f);
		}

		/// <summary>
		/// Resets the per-jump flags and detaches Trace from any ground creature. STARTJUMP sets
		/// the take-off velocity and plays the jump sound. MIDJUMP keeps the current velocity but
		/// counts the jump as released. Any other substate, LAND included, takes the FALL path,
		/// which removes upward speed and uses the standing animations.
		/// </summary>
		public THCharacterState Init(THCharacter character, THJumpSubState subState, float fallingGraceFrames)
		{
			base.Init(character);
			mJumpReleased = false;
			mLockReleased = false;
			mGrounded = false;
			mAirborne = true;
			mTrace.SetGroundCreature(null);
			mFallingGraceFrames = fallingGraceFrames;

			if (subState == THJumpSubState.STARTJUMP)
			{
				mTrace.mVelocity.Y = mTrace.GetInitialJumpVelocity();

                /// Play jump sound based on surface type
                mTrace.mJumpSound.Play();

				mRising = true;
				if (mTrace.mMovingDir != THFacingDirs.None)
				{
					mRunning = true;
				}
				else
				{
					mRunning = false;
				}
			}
			else if (subState == THJumpSubState.MIDJUMP)
			{
				mJumpReleased = true;
				mRising = true;
				if (mTrace.mMovingDir != THFacingDirs.None)
				{
					mRunning = true;
				}
				else
				{
					mRunning = false;
				}
			}
			else	// subState == THJumpSubState.FALL
			{ 
				mJumpReleased = true;
				mRising = false;
				if (mTrace.mVelocity.Y < 0.0f)
				{
					mTrace.mVelocity.Y = 0;
				}
				mRunning = false;
			}

			SetSubState(subState, true);

			return this;
		}

		/// <summary>
		/// Plays the landing sound and returns the ground state that matches the held input. Each
		/// branch returns a state from Init without updating it, so that state first runs on the
		/// next frame. If EnteredDoorFromAbove holds, this jump state is returned instead.
		/// </summary>
		public THCharacterState DoLand()
		{
            /// Play land sound based on surface type
            mTrace.mLandSound.Play();

			if (mTrace.ForceShieldActive())
			{
				// Enter control pad state
				return mTrace.EnterDroneControlAnimation();
			}

			// Moving without lock or Down leads to run, with the landing animation followed by
			// Run. Moving with Down held leads to crawl.
			if (mTrace.mMovingDir != THFacingDirs.None && !mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{
				if (!mTrace.GetInput().ActionDown(THInputActions.Down))
				{
					mRunning = true;
					SetSubState(THJumpSubState.LAND, true);
					mTrace.mSprite.QueueAnimation("Run", 7);
					return mTrace.mRunState.Init(mTrace);
				}
				else
				{
					// are we pushing against the room?
					if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
						return this;

					mTrace.mSprite.PlayAnimation("Crawl", true);
					return mTrace.mCrawlState.Init(mTrace);
				}
			}
			else if (mTrace.GetInput().ActionDown(THInputActions.Down))
			{
				// are we pushing against the room?
				if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnteredDoorFromAbove(mTrace))
					return this;
			}

			bool drillJump = false;
			// Drill pressed at landing gives an idle with a pending drill jump, even while Down is
			// held, because drillJump satisfies the condition below.
			if (mTrace.mDrill != null && mTrace.GetInput().GetDrillPress() > 0.0f)
			{
				drillJump = true;
			}

			if (!mTrace.GetInput().ActionDown(THInputActions.Down) || drillJump || mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{
				mRunning = false;
				SetSubState(THJumpSubState.LAND, true);
				mTrace.mSprite.QueueAnimation("IdleAggro");
				return mTrace.mIdleState.Init(mTrace, drillJump);
			}
			else
			{
				mTrace.mSprite.PlayAnimation("Crouch", true);
				return mTrace.mCrouchState.Init(mTrace);
			}
		}


		// used for NPC dialogue where we'll teleport while jumping and just want him to reset
		// jump halfway and begin falling
		internal void OnAirTeleport()
		{			
			// Holding Down cuts any upward motion and drops Trace to FALL.
			if (mTrace.GetInput().ActionDown(THInputActions.Down))
			{
				mJumpReleased = true;

				// there's still an upwards portion of the jump
				if (mSubState != THJumpSubState.FALL)
				{
					if (mTrace.mVelocity.Y < 0.0f)
					{
						mTrace.mVelocity.Y = 0;
					}

					SetSubState(THJumpSubState.FALL, true);
				}
			}
			// else if holding up 
			else if (mTrace.GetInput().ActionDown(THInputActions.Up))
			{
				mRising = true;
				// Holding Up keeps Trace rising at no less than a quarter of the take-off speed,
				// because the take-off velocity is upward (at or below zero). For example, with a
				// take-off of -8 the cap is -2, so a fall speed of 3 becomes -2.
				mTrace.mVelocity.Y = Math.Min(mTrace.mVelocity.Y, mTrace.GetInitialJumpVelocity() * 0.25f);
			}
		}

		/// <summary>
		/// Each frame the state handles grace frames, tracks releases and the apex, adds gravity,
		/// clamps fall speed, resolves collision, checks for landing, and adjusts the animation for
		/// vertical aim.
		/// </summary>
		public override THCharacterState Update(float elapsedFrames)
		{
			// If we're falling and just stepped off a ledge, we get some grace frames where the player can start a jump again.
			if (mSubState == THJumpSubState.FALL)
			{
				// Grace frames count down by elapsedFrames. With 4 frames of grace at 1 frame per
				// update, Jump can be pressed on any of the next four updates to restart as
				// STARTJUMP.
				if (mFallingGraceFrames > 0.0f)
				{
					mFallingGraceFrames -= elapsedFrames;
					if (mTrace.GetInput().ActionDepressed(THInputActions.Jump))
					{
						mTrace.mJumpState.Init(mTrace, THJumpSubState.STARTJUMP);
						return mTrace.mJumpState.Update(elapsedFrames);
					}
				}
				else
				{
					mFallingGraceFrames = 0.0f;
				}
			}

			mTrace.SetGroundCreature(null);

			if (!mTrace.GetInput().ActionDown(THInputActions.LockPosition))
			{
				mLockReleased = true;
			}

			if (mRising)
			{
				if (!mTrace.GetInput().ActionDown(THInputActions.Jump))
				{
					mJumpReleased = true;
				}

				// The apex is the first update with positive vertical speed. That speed is zeroed
				// and Trace switches to FALL.
				if (mTrace.mVelocity.Y > 0.0f)
				{
					mRising = false;
					mTrace.mVelocity.Y = 0;
					if (mSubState != THJumpSubState.FALL)
					{
						SetSubState(THJumpSubState.FALL, true);
					}
				}
			}

			// Compute physics
			float gravity = mTrace.GetGravity();
			// Drag divides gravity while rising and multiplies it while falling. For example, with
			// gravity 0.25 and drag Y 0.5, rising adds 0.5 per frame and falling adds 0.125.
			if (mRising)
			{
				if (mJumpReleased)
				{
					gravity = mTrace.GetJumpReleaseGravity();
				}

				gravity /= mTrace.GetCurrentSurfaceEffect().GetDrag().Y;
			} 
			else 
			{
				gravity *= mTrace.GetCurrentSurfaceEffect().GetDrag().Y;
			}

            gravity *= elapsedFrames;
			mTrace.mVelocity.Y += gravity;

			// Falling speed is capped at 5 times the surface's Y drag, which gives 5 with drag 1.
			if (mTrace.mVelocity.Y > 5.0f * mTrace.GetCurrentSurfaceEffect().GetDrag().Y)
			{
				mTrace.mVelocity.Y = 5.0f * mTrace.GetCurrentSurfaceEffect().GetDrag().Y;
			}

			Vector2 vel;
			float horzVelocity = 0.0f;
			// Horizontal speed matches the run state's 2 units per frame, with the same overclock
			// scaling; it stays 0 until lock has been released.
			if (mLockReleased)
			{
				if (mTrace.mMovingDir == THFacingDirs.Right)
				{
					horzVelocity = 2.0f;
			    }
			    else if (mTrace.mMovingDir == THFacingDirs.Left)
			    {
				    horzVelocity = -2.0f;
			    }

				// If we're in overclock mode, we double trace's jumping speed
				if (mTrace.GetGlitchTeleportLevel() == THGlitchTeleportLevel.Overclock && !mTrace.LastTeleportFailed())
				{
					float bonus = mTrace.GetOverclockPercent();
					horzVelocity = MathHelper.Lerp(horzVelocity, horzVelocity * 2.0f, bonus);
				}
			}

			vel = new Vector2(horzVelocity, mTrace.mVelocity.Y);

			// Change drag based on surface type
			vel.X *= mTrace.GetCurrentSurfaceEffect().GetDrag().X;

			// Compute new velocity
			Vector2 oldPosition = mTrace.mPosition;

			// Check for door
			if (THGame.GetGameplay().GetCurrentRoom().GetAreaMap().EnterDoor(mTrace, vel, elapsedFrames))
			{
				mTrace.mVelocity.Y = 0; // important...
				return this;
			}

			THCollisionResults results;
			THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
								mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(), vel, elapsedFrames, false, out results);
			mTrace.mPosition = results.mNewPosition;
			mTrace.mVelocity = results.mNewVelocity;

			// if we crash into corner... counteract possible car-wheeling
			if ((results.mCollisionDirs & THCollisionDirs.Top) != 0 && (results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
			{
				vel.X = 0;
				mTrace.mPosition.Y = oldPosition.Y;
				THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace, THGame.GetGameplay().GetCurrentRoom(),
									mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds(), vel, elapsedFrames, false, out results);
				mTrace.mPosition = results.mNewPosition;
				mTrace.mVelocity = results.mNewVelocity;
			}

			mTrace.mSprite.SetPosition(mTrace.mPosition);

			// Input processing
			if ((results.mCollisionDirs & THCollisionDirs.Top) != 0 && vel.Y <= 0.0f)
			{
				// Hit a ceiling
				if (horzVelocity == 0.0f)
				{
					mRunning = false;
				}
				SetSubState(THJumpSubState.FALL, true);

				Vector2 correction = Vector2.Zero;
				if (THRectanglePhysics.UpdateGroundCreature((THGame.GetGameplay().GetCurrentRoom()), 
															mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
															ref correction, mTrace))
				{
					mTrace.mPosition.Y += correction.Y;
					return DoLand();
				}
			}
			else if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0 && mTrace.mVelocity.Y >= 0.0f)
			{
				// check against palette platforms. Since this is ToP there's no reason to worry about the last correction vector.
				Vector2 newPos = mTrace.mPosition;
				int overlap;
				bool success = THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref newPos, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
															false, false, out overlap, mTrace);
                if (success)
                {
                    mTrace.mPosition = newPos;
                    mTrace.mSprite.SetPosition(mTrace.mPosition);
                }

				if (!success)
				{
					// we didn't find a palette platform, so undo the vertical movement that caused us to fall
					mTrace.mPosition.Y = oldPosition.Y;
					mTrace.mVelocity.Y = vel.Y;
				}
				else
				{
					// Done jumping
					return DoLand();
				}
			}
			else
			{
				// With no ceiling or floor hit, a ground creature can still catch Trace. During
				// FALL Trace lands on it, while during a rise it is detached again at once.
				Vector2 correction = Vector2.Zero;
				if (THRectanglePhysics.UpdateGroundCreature(THGame.GetGameplay().GetCurrentRoom(), mTrace.mPosition, mTrace.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), ref correction, mTrace))
				{
					mTrace.mPosition.Y += correction.Y;
					mTrace.mSprite.SetPosition(mTrace.mPosition);
					if (mSubState == THJumpSubState.FALL)
					{
						return DoLand();
					}
					else
					{
						// horizontal platform
						mTrace.SetGroundCreature(null);
					}
				}
			}

			THAimingDirs aimDirection = mTrace.GetAimingDir();
			// Aiming straight up or down switches a running jump to the standing animations
			// without restarting them, so the current frame position is kept.
			if (aimDirection == THAimingDirs.U || aimDirection == THAimingDirs.D)
			{
				if (mRunning)
				{
					mRunning = false;
					SetSubState(mSubState, false);
				}
			}

			return this;
		}
	}

}
