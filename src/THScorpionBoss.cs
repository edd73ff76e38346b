/*
 * Runs a scorpion boss as a state machine (idle, stun, crouch, walking, jump, flamethrower) on one
 * multi-sprite, with a head collision region that can be exposed or retracted. TakeDamage adds
 * hits to two counters and moves the boss into stun, a recoil walk or the flamethrower once a
 * threshold is reached. UpdateInternal advances the current state each frame, then runs a timed
 * arm-projectile cycle in every state except the flamethrower and applies flame particle damage.
 * The walking state keeps a signed step count from the room centre so that idle wandering stays
 * within three steps either way. Draw tints the sprite in time with the audio beat and shows a
 * heat value that rises as hit points fall.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	[THFactory(typeof(THScorpionBoss))]
	internal class THScorpionBoss : THBoss
	{
		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate("ScorpionBoss", new THCreatureCreationDelegate(THScorpionBoss.Create));
		}

		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
		{
			// Returns null once the save marks "ScorpionBoss" completed, so a defeated boss is not
			// spawned again.
			if (!THGame.mGame.GetCurrentSave().IsCompleted("ScorpionBoss"))
			{
				return new THScorpionBoss(content, creatureData, position);
			}
			return null;
		}

		public THScorpionBoss(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			// The room rectangle is inset by negative inflation; the inset bounds are the edge
			// that triggers a jump when walking and the floor line the jump lands on.
			this.mRoomBounds = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
			this.mRoomBounds.Inflate(-112f, -64f);
			// The cast assumes the base class built a THMultiSprite; mSprite and mMultiSprite then
			// refer to the same object throughout.
			this.mMultiSprite = (THMultiSprite)this.mSprite;
			this.mMultiSprite.SetPosition(position);
			this.mBodyGroup = this.mMultiSprite.GetLayer("ScorpionBossGroup");
			this.mFacing = THFacingDirs.Left;
			this.mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ScorpionArmProj");
			this.mMainWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ScorpionFlames");
			THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
			this.mSpawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData("ScorpionFlames"), THGame.mGame.GetSpriteEffect());
			// The flame spawner exists for the whole fight but emits nothing until the
			// flamethrower state raises the scale to 1.
			this.mSpawner.SetEmissionScale(0f);
			this.mFlameThrowerSound = THGame.mGame.mAudio.mFlameThrower2Sound;
			// The looped sound is paused instead of stopped so that the flamethrower state can
			// Resume it and later Pause it again.
			this.mFlameThrowerSound.SetLooped(true);
			this.mFlameThrowerSound.Pause();
			this.mNodeSprites = new List<THSprite>();
			// Looks up proxy layers ScorpionNode0 to ScorpionNode9 and skips any that the sprite
			// lacks, so mNodeSprites can hold fewer than ten entries.
			for (int i = 0; i < THScorpionBoss.NUM_NODE_SPRITES; i++)
			{
				THMSHierarchyLayer proxyLayer = this.mMultiSprite.GetProxyLayer("ScorpionNode" + i);
				if (proxyLayer != null)
				{
					proxyLayer.SetManualSpriteControl(true);
					proxyLayer.mSprite.PlayAnimation("ScorpionNodeIdle", true);
					this.mNodeSprites.Add(proxyLayer.mSprite);
				}
			}
			this.mHeadCollision = this.mMultiSprite.GetCollision("COL_VulnerableHead");
			// The head starts exposed. ExposeHead and RetractHead treat a flag value of 1 as
			// exposed and 3 as retracted.
			this.mHeadCollision.mCollisionFlags = 1U;
			// TakeDamage compares this index with the index in the collision results to tell head
			// hits from body hits.
			this.mHeadCollisionIndex = this.mMultiSprite.GetCollisionIndex("COL_VulnerableHead");
			this.mHeadLayer = this.mMultiSprite.GetProxyLayer("ScorpionHead");
			this.mHeadLayer.SetManualSpriteControl(true);
			this.mHeadLayer.mSprite.PlayAnimation("ScorpionHeadExposed", true);
			this.SwitchToIdleState();
		}

		internal void SwitchToIdleState()
		{
			this.mState = THScorpionBoss.THScorpionBossState.IDLE;
			this.mMultiSprite.SetReverse(false);
			this.mMultiSprite.PlayAnimation("ScorpionIdle", true, THScorpionBoss.ANIMATION_BLEND_FRAMES);
			this.mMultiSprite.SetLooping(true);
			// Picks a wait of 0 to 119 frames. UpdateInternal counts it down faster as the
			// adrenaline factor rises.
			this.mIdleFrames = (float)this.mRandom.Next(0, 120);
		}

		internal void SwitchToStunState()
		{
			this.mState = THScorpionBoss.THScorpionBossState.STUN;
			this.mMultiSprite.SetReverse(false);
			this.mMultiSprite.PlayAnimation("ScorpionIdle", true, THScorpionBoss.ANIMATION_BLEND_FRAMES);
			this.mMultiSprite.SetLooping(true);
			this.ExposeHead();
			// Gives a fixed 90 frames with the head exposed. Resetting the firing timer and
			// counter restarts the arm-projectile cycle from its first step.
			this.mStunFrames = THScorpionBoss.STUN_FRAMES;
			this.mFiringFrames = 0f;
			this.mFireCounter = 0;
		}

		internal void SwitchToCrouchState()
		{
			this.mState = THScorpionBoss.THScorpionBossState.CROUCH;
			this.mMultiSprite.SetReverse(false);
			this.mMultiSprite.PlayAnimation("ScorpionCrouch", true, THScorpionBoss.ANIMATION_BLEND_FRAMES);
			this.mMultiSprite.SetLooping(true);
			this.RetractHead();
			this.mCrouchFrames = 0f;
			// Starting the firing timer at 45 brings the first node pulse sooner. With firingRof
			// 90 and adrenaline 1, it comes 45 frames into the crouch.
			this.mFiringFrames = 45f;
			this.mFireCounter = 0;
		}

		private void SwitchToJumpState()
		{
			this.mState = THScorpionBoss.THScorpionBossState.JUMP;
			// Unlike the other switches, this one does not clear reverse playback, and it uses a
			// 12-frame blend instead of ANIMATION_BLEND_FRAMES.
			this.mMultiSprite.PlayAnimation("ScorpionJump", true, 12f);
			this.mMultiSprite.SetLooping(false);
			this.GetAdditionalSound("Jump").Play();
			Vector2 roomBottomCenter = this.mRoomBounds.GetBottomCenter();
			Vector2 toCenter = roomBottomCenter - this.mPosition;
			float distanceX = Math.Abs(toCenter.X);
			this.mJumpFrames = 0f;
			// The jump always aims at the bottom centre of the inset room at 4 pixels per frame.
			// Example: 400 pixels away gives a 100-frame jump.
			this.mJumpTime = distanceX / THScorpionBoss.JUMP_X_SPEED;
			// Stretches the jump animation so that it lasts exactly as long as the flight.
			this.mMultiSprite.SetTimeStretch(this.mJumpTime / this.mMultiSprite.GetDuration());
			float halfJumpTime = this.mJumpTime * 0.5f;
			// For the 100-frame example, half time is 50, start velocity is -5.12 and gravity is
			// 0.1024. The peak is v²/2g = 26.2144/0.2048 = 128 pixels.
			this.mVelocity.Y = -256f / halfJumpTime;
			this.mGravity = 256f / (halfJumpTime * halfJumpTime);
			this.mRising = true;
			if (roomBottomCenter.X < this.mPosition.X)
			{
				this.mFacing = THFacingDirs.Left;
				this.mMovementDir = THFacingDirs.Left;
				return;
			}
			this.mFacing = THFacingDirs.Right;
			this.mMovementDir = THFacingDirs.Right;
		}

		public override void OnRoomExit(THRoom room)
		{
			this.mFlameThrowerSound.Stop();
			base.OnRoomExit(room);
		}

		public override void OnHeroDied()
		{
			// Stops the flames, sound and emission before idling. Otherwise a flamethrower in
			// progress would keep emitting after the state leaves FLAMETHROWER, because only that
			// state turns them off.
			this.mFlameFiring = false;
			this.mFlameThrowerSound.Stop();
			this.mSpawner.SetEmissionScale(0f);
			this.SwitchToIdleState();
			base.OnHeroDied();
		}

		internal void SwitchToFlameState()
		{
			this.mState = THScorpionBoss.THScorpionBossState.FLAMETHROWER;
			this.GetAdditionalSound("Roar2").Play();
			this.mMultiSprite.SetReverse(false);
			this.mMultiSprite.PlayAnimation("ScorpionFlameThrower", true, THScorpionBoss.ANIMATION_BLEND_FRAMES);
			this.mMultiSprite.SetLooping(true);
			this.RetractHead();
			// Both damage counters restart, and TakeDamage ignores hits while this state lasts.
			this.mFlameDamage = 0;
			this.mStunDamage = 0;
			this.mFlameFrames = 0f;
			this.mFiringFrames = 0f;
			this.mFireCounter = 0;
		}

		public bool UpdateFacing()
		{
			// Only the horizontal offset to the hero counts; a hero exactly level on X makes the
			// boss face right.
			if ((THGame.GetGameplay().GetHero().GetPosition() - this.mPosition).X < 0f)
			{
				this.mFacing = THFacingDirs.Left;
			}
			else
			{
				this.mFacing = THFacingDirs.Right;
			}
			return true;
		}

		internal void SwitchToWalkState(THFacingDirs movementDir, int numSteps, bool blend)
		{
			// mMovementDir can differ from mFacing, so the boss can walk away from the way it
			// faces, as a recoil does.
			this.mMovementDir = movementDir;
			if (blend)
			{
				this.mMultiSprite.PlayAnimation("ScorpionWalk", true, THScorpionBoss.ANIMATION_BLEND_FRAMES);
			}
			else
			{
				this.mMultiSprite.PlayAnimation("ScorpionWalk", true);
			}
			this.mState = THScorpionBoss.THScorpionBossState.WALKING;
			// The step count is consumed in UpdateInternal, one step per finished walk animation.
			this.mWalkSteps = numSteps;
			// Looping is off so that IsFinished marks the end of each step.
			this.mMultiSprite.SetLooping(false);
		}

		public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
		{
			THDamageResult thdamageResult = base.TakeDamage(weapon, attacker, ref collisionResults);
			// Only WOUNDED results outside the jump and flamethrower states add to the counters;
			// hits in those states still pass through the base result unchanged.
			if (thdamageResult == THDamageResult.WOUNDED && this.mState != THScorpionBoss.THScorpionBossState.JUMP && this.mState != THScorpionBoss.THScorpionBossState.FLAMETHROWER)
			{
				// A head hit adds only to flame damage. A body hit adds to both counters, so body
				// hits lead toward stun and toward the flamethrower.
				if (collisionResults.mMultiCollidableIndex == this.mHeadCollisionIndex)
				{
					this.mFlameDamage += weapon.GetDamage();
					// A head hit outside the walking state makes the boss roar, retract the head
					// and back away from where it faces for 3 or 4 steps, since Random.Next
					// excludes 5.
					if (this.mIsAlive && !this.mIsDying && this.mState != THScorpionBoss.THScorpionBossState.WALKING)
					{
						this.GetAdditionalSound("Roar4").Play();
						// Reverse playback stays set during the recoil walk until a later state
						// switch clears it.
						this.mSprite.SetReverse(true);
						THFacingDirs movementDir;
						if (this.mFacing == THFacingDirs.Left)
						{
							movementDir = THFacingDirs.Right;
						}
						else
						{
							movementDir = THFacingDirs.Left;
						}
						// This flag makes the walk's end reset mStepsFromCenter to 0, since a
						// recoil can carry the boss past the wander limits.
						this.mRecoilingFromStun = true;
						this.RetractHead();
						this.SwitchToWalkState(movementDir, this.mRandom.Next(THScorpionBoss.MIN_RECOIL_STEPS, THScorpionBoss.MAX_RECOIL_STEPS), false);
					}
				}
				else
				{
					this.mStunDamage += weapon.GetDamage();
					this.mFlameDamage += weapon.GetDamage();
				}
				float toHeroX = THGame.GetGameplay().GetHero().GetPosition().X - this.mPosition.X;
				// The flame threshold of 500 is checked before the stun threshold of 100. Example:
				// body hits of 60 each give stun on the second hit (120) unless flame damage has
				// already reached 500.
				if (this.mFlameDamage >= THScorpionBoss.DAMAGE_BEFORE_FLAME)
				{
					this.mStunDamage = 0;
					// When the hero is within 64 pixels horizontally, the boss first walks on for
					// 3 or 4 steps. Flame damage is kept, so the walking state starts the
					// flamethrower when the walk ends.
					if (Math.Abs(toHeroX) < 64f)
					{
						this.SwitchToWalkState(this.mMovementDir, this.mRandom.Next(THScorpionBoss.MIN_RECOIL_STEPS, THScorpionBoss.MAX_RECOIL_STEPS), false);
					}
					else
					{
						this.mFlameDamage = 0;
						this.SwitchToFlameState();
					}
				}
				else if (this.mStunDamage >= THScorpionBoss.DAMAGE_BEFORE_STUN)
				{
					this.mStunDamage = 0;
					// A hero within 64 pixels turns the stun into a recoil walk instead, and the
					// stun counter is still cleared.
					if (Math.Abs(toHeroX) < 64f)
					{
						this.mRecoilingFromStun = true;
						this.SwitchToWalkState(this.mMovementDir, this.mRandom.Next(THScorpionBoss.MIN_RECOIL_STEPS, THScorpionBoss.MAX_RECOIL_STEPS), false);
					}
					else
					{
						this.SwitchToStunState();
					}
				}
			}
			return thdamageResult;
		}

		internal void ExposeHead()
		{
			// Guarded by the flag so that an already exposed head does not replay the roar and
			// expose animation.
			if (this.mHeadCollision.mCollisionFlags != 1U)
			{
				this.GetAdditionalSound("Roar2").Play();
				this.mHeadLayer.mSprite.PlayAnimation("ScorpionHeadExpose", true);
				this.mHeadLayer.mSprite.QueueAnimation("ScorpionHeadExposed", 0);
				this.mHeadCollision.mCollisionFlags = 1U;
			}
		}

		internal void RetractHead()
		{
			// Guarded so that a head that is already retracted keeps its idle animation instead of
			// restarting the retract.
			if (this.mHeadCollision.mCollisionFlags == 1U)
			{
				this.mHeadLayer.mSprite.PlayAnimation("ScorpionHeadRetract", true);
				this.mHeadLayer.mSprite.QueueAnimation("ScorpionHeadIdle", 0);
				// Sets the head collision to the retracted value. TakeDamage still tells head hits
				// apart only by collision index.
				this.mHeadCollision.mCollisionFlags = 3U;
			}
		}

		public override void BeginDeath()
		{
			base.BeginDeath();
			if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.GirTab))
			{
				// Unlocks the trophy only if it is not already unlocked.
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.GirTab);
			}
			// Queues a UI zoom from the current camera scale toward 2 over 60 frames as the death
			// begins.
			THZoomState state = new THZoomState(THGame.GetGameplay().mCamera.GetScreenScale(), 2f, 60f);
			THGame.mGame.AddUIState(state);
		}

		public override void Die()
		{
			// Silences the flames before base death handling, because UpdateInternal stops running
			// its state logic once the boss is no longer alive.
			this.mFlameThrowerSound.Stop();
			this.mFlameFiring = false;
			this.mSpawner.SetEmissionScale(0f);
			base.Die();
			THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(this.mCreatureData.mName);
			// The defeat dialogue plays only the first time, tracked by its own completion key in
			// the save.
			if (!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_ScorpionBossDefeat"))
			{
				THCutsceneState state = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_ScorpionBossDefeat", THGame.GetGameplay().GetContent(), null);
				THGame.mGame.AddUIState(state);
			}
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			// All boss logic is skipped while dead or dying, but the base update still runs at the
			// end.
			if (this.mIsAlive && !this.mIsDying)
			{
				THHero hero = THGame.GetGameplay().GetHero();
				float damageAmount = this.GetDamageAmount();
				// The damage amount is the lerp weight for all difficulty ramps. Example: 0.5
				// gives animation speed 2.5, adrenaline 1.125 and a firing interval of 67.5
				// frames.
				float scale = MathHelper.Lerp(THScorpionBoss.MIN_ANIMATION_SPEED, THScorpionBoss.MAX_ANIMATION_SPEED, damageAmount);
				float adrenalineFactor = MathHelper.Lerp(1f, THScorpionBoss.MAX_ADRENALINE_FACTOR, damageAmount);
				float firingRof = MathHelper.Lerp(THScorpionBoss.MAX_FIRING_ROF, THScorpionBoss.MIN_FIRING_ROF, damageAmount);
				if (THGame.GetGameplay().GetCurrentRoom().GetFullyInRoom())
				{
					// The zoom reference point is moved 64 pixels away from the hero's side of the
					// boss before measuring distance.
					Vector2 zoomOrigin = this.mPosition;
					if (hero.GetPosition().X < this.mPosition.X)
					{
						zoomOrigin.X += 64f;
					}
					else
					{
						zoomOrigin.X -= 64f;
					}
					float heroDistanceX = Math.Abs(hero.GetPosition().X - zoomOrigin.X);
					// Maps distance onto 0 to 1 over 192 to 800 pixels (ZOOM_DELTA is 800 − 192).
					// Example: 400 gives (400 − 192)/608 ≈ 0.342, and SmoothStep gives a scale of
					// about 1.27. Distances of 192 or less give 1, and 800 or more give 2.
					float zoomLerp = heroDistanceX - THScorpionBoss.MIN_ZOOM_RANGE;
					zoomLerp /= THScorpionBoss.ZOOM_DELTA;
					zoomLerp = MathHelper.Clamp(zoomLerp, 0f, 1f);
					float zoom = MathHelper.SmoothStep(1f, 2f, zoomLerp);
					THGame.GetGameplay().mCamera.SetScreenScale(zoom, 30f);
				}
				switch (this.mState)
				{
				case THScorpionBoss.THScorpionBossState.IDLE:
				{
					// Time stretch is the inverse of the speed scale, so scale 2 plays animations
					// in half the time.
					this.mSprite.SetTimeStretch(1f / scale);
					this.UpdateFacing();
					this.mIdleFrames -= elapsedFrames * adrenalineFactor;
					if (this.mIdleFrames <= 0f)
					{
						THFacingDirs movementDir;
						// At the +3 or −3 limit the direction is forced back toward the centre;
						// otherwise it is a coin flip.
						if (this.mStepsFromCenter >= THScorpionBoss.MAX_STEPS_FROM_CENTER)
						{
							movementDir = THFacingDirs.Left;
						}
						else if (this.mStepsFromCenter <= -THScorpionBoss.MAX_STEPS_FROM_CENTER)
						{
							movementDir = THFacingDirs.Right;
						}
						else if (this.mRandom.NextDouble() < 0.5)
						{
							movementDir = THFacingDirs.Left;
						}
						else
						{
							movementDir = THFacingDirs.Right;
						}
						int stepsToLimit = 0;
						if (movementDir == THFacingDirs.Left)
						{
							stepsToLimit = Math.Abs(-THScorpionBoss.MAX_STEPS_FROM_CENTER - this.mStepsFromCenter);
						}
						else
						{
							stepsToLimit = THScorpionBoss.MAX_STEPS_FROM_CENTER - this.mStepsFromCenter;
						}
						// Random.Next excludes the upper bound, so the walk never reaches the ±3
						// limit in a single leg. From 0 going left, stepsToLimit is 3, which gives 1 or 2
						// steps. At -3 forced right, stepsToLimit is 6, which gives 1 to 5 steps. If stepsToLimit
						// is 1, Next returns 1.
						int numSteps = this.mRandom.Next(1, stepsToLimit);
						this.SwitchToWalkState(movementDir, numSteps, false);
					}
					break;
				}
				case THScorpionBoss.THScorpionBossState.STUN:
					// Counts down without the adrenaline factor, so a stun always lasts 90 frames.
					this.mStunFrames -= elapsedFrames;
					if (this.mStunFrames <= 0f)
					{
						this.mStunFrames = 0f;
						this.SwitchToCrouchState();
					}
					break;
				case THScorpionBoss.THScorpionBossState.CROUCH:
					this.mSprite.SetTimeStretch(1f / scale);
					this.mCrouchFrames += elapsedFrames;
					if (this.mCrouchFrames >= THScorpionBoss.CROUCH_FRAMES)
					{
						// The hero is treated as Trace when it is the gameplay's Trace object and
						// cast to THDrone otherwise.
						if (hero == THGame.GetGameplay().GetTrace())
						{
							THTrace thtrace = (THTrace)hero;
							// After 240 frames the crouch ends only when Trace is not crawling,
							// crouching or wounded, or when the drone is jumping. Otherwise the
							// boss stays crouched.
							if (thtrace.mCurrentState != thtrace.mCrawlState && thtrace.mCurrentState != thtrace.mCrouchState && thtrace.mCurrentState != thtrace.mWoundState)
							{
								this.SwitchToIdleState();
							}
						}
						else
						{
							THDrone thdrone = (THDrone)hero;
							if (thdrone.mCurrentState == thdrone.mJumpState)
							{
								this.SwitchToIdleState();
							}
						}
					}
					break;
				case THScorpionBoss.THScorpionBossState.WALKING:
					this.mSprite.SetTimeStretch(1f / scale);
					if (this.mSprite.IsFinished())
					{
						// One step is counted each time the non-looping walk animation finishes,
						// and the step count from centre moves with the direction.
						this.mWalkSteps--;
						if (this.mMovementDir == THFacingDirs.Left)
						{
							this.mStepsFromCenter--;
						}
						else
						{
							this.mStepsFromCenter++;
						}
						if (this.mWalkSteps <= 0)
						{
							this.UpdateFacing();
							if (this.mRecoilingFromStun)
							{
								this.mStepsFromCenter = 0;
								this.mRecoilingFromStun = false;
							}
							// Pending flame damage takes priority over the random crouch once a
							// walk ends.
							if (this.mFlameDamage >= THScorpionBoss.DAMAGE_BEFORE_FLAME)
							{
								this.SwitchToFlameState();
							}
							else
							{
								// The crouch chance rises from 10% to 20% with the damage amount;
								// otherwise the boss idles.
								float crouchChance = MathHelper.Lerp(THScorpionBoss.MIN_CROUCH_CHANCE, THScorpionBoss.MAX_CROUCH_CHANCE, damageAmount);
								if (this.mRandom.NextDouble() < (double)crouchChance)
								{
									this.SwitchToCrouchState();
								}
								else
								{
									this.SwitchToIdleState();
								}
							}
						}
						else
						{
							this.mMultiSprite.PlayAnimation("ScorpionWalk", true);
							// Restarts the walk animation for the next step; no blend is passed
							// here.
							this.mSprite.RestartAnimation();
						}
					}
					if (this.mState == THScorpionBoss.THScorpionBossState.WALKING)
					{
						// Walk speed equals the animation scale, so it runs from 2 to 3 pixels per
						// frame and keeps the motion in step with the faster animation.
						this.mVelocity = new Vector2(1f * scale, 0f);
						if (this.mMovementDir == THFacingDirs.Left)
						{
							this.mVelocity.X = -this.mVelocity.X;
						}
						this.mPosition.X = this.mPosition.X + this.mVelocity.X * elapsedFrames;
					}
					// The sprite is moved before the bounds test so that the check uses this
					// frame's position.
					this.mSprite.SetPosition(this.mPosition);
					// Leaving the inset room horizontally starts a jump back toward the centre.
					if (this.mSprite.GetWorldCollisionBounds().CreateBoundingRect().X < this.mRoomBounds.X || this.mSprite.GetWorldCollisionBounds().CreateBoundingRect().Right > this.mRoomBounds.Right)
					{
						this.SwitchToJumpState();
					}
					break;
				case THScorpionBoss.THScorpionBossState.JUMP:
					this.mJumpFrames += elapsedFrames;
					if (this.mMovementDir == THFacingDirs.Left)
					{
						this.mVelocity.X = -THScorpionBoss.JUMP_X_SPEED;
					}
					else
					{
						this.mVelocity.X = THScorpionBoss.JUMP_X_SPEED;
					}
					// At the apex the upward speed is zeroed once so the descent starts from rest.
					if (this.mRising && this.mVelocity.Y > 0f)
					{
						this.mRising = false;
						this.mVelocity.Y = 0f;
					}
					this.mVelocity.Y = this.mVelocity.Y + this.mGravity * elapsedFrames;
					this.mPosition += this.mVelocity * elapsedFrames;
					if (this.mJumpFrames >= this.mJumpTime)
					{
						this.GetAdditionalSound("Land").Play();
						// On landing, height is snapped to the inset floor, because stepping frame
						// by frame may not end exactly there.
						this.mPosition.Y = (float)this.mRoomBounds.Bottom;
						this.mVelocity.Y = 0f;
						this.mMultiSprite.SetPaused(false);
						this.SwitchToIdleState();
						this.mSprite.SetTimeStretch(1f / scale);
					}
					break;
				case THScorpionBoss.THScorpionBossState.FLAMETHROWER:
					this.mFlameFrames += elapsedFrames;
					// The flamethrower lasts 240 frames: 60 priming frames without flames, then
					// 180 frames of firing.
					if (this.mFlameFrames >= 240f)
					{
						this.mFlameFiring = false;
						this.mFlameThrowerSound.Pause();
						this.mSpawner.SetEmissionScale(0f);
						this.SwitchToIdleState();
					}
					else
					{
						if (this.mFlameFrames >= THScorpionBoss.PRIME_FLAMETHROWER_FRAMES && !this.mFlameFiring)
						{
							this.mFlameFiring = true;
							this.mFlameThrowerSound.Resume();
						}
						if (this.mFlameFiring)
						{
							// The spawner follows the tail muzzle's position and angle every frame
							// while firing.
							THMSMuzzleData muzzle = this.mMultiSprite.GetMuzzle("MUZ_Tail_0");
							this.mSpawner.SetPosition(new Vector2(muzzle.mX, muzzle.mY));
							this.mSpawner.SetRotation(muzzle.mAngle);
							this.mSpawner.SetEmissionScale(1f);
						}
					}
					break;
				}
				if (this.mFacing == THFacingDirs.Right)
				{
					this.mSprite.SetFlip(SpriteEffects.FlipHorizontally);
				}
				else
				{
					this.mSprite.SetFlip(SpriteEffects.None);
				}
				// The arm cycle is suspended during the flamethrower and resumes from where its
				// timer stopped.
				if (this.mState != THScorpionBoss.THScorpionBossState.FLAMETHROWER)
				{
					// The adrenaline factor speeds the timer up. At 1.25, a 90-frame interval
					// passes after 72 real frames.
					this.mFiringFrames += elapsedFrames * adrenalineFactor;
					// Firing cycle: once mFiringFrames passes firingRof, the first tick pulses the nodes
					// and roars. Each further 30 frames fires muzzle MUZ_0, MUZ_1, then MUZ_2.
					// When the counter reaches 4, the cycle restarts. For firingRof = 90, the nodes
					// pulse after 90, and shots come after 120, 150 and 180.
					if (this.mFiringFrames > firingRof)
					{
						if (this.mFireCounter == 0)
						{
							this.GetAdditionalSound("Roar3").Play();
							for (int i = 0; i < this.mNodeSprites.Count; i++)
							{
								this.mNodeSprites[i].PlayAnimation("ScorpionNodePulsate", true);
								this.mNodeSprites[i].RestartAnimation();
							}
							this.mFireCounter++;
						}
						else if (this.mFiringFrames > firingRof + THScorpionBoss.ARM_MUZZLE_INTERVAL * (float)this.mFireCounter)
						{
							int muzzleIndex = this.mFireCounter - 1;
							string dbName = "MUZ_" + muzzleIndex;
							this.mAuxWeapon.Fire(this, dbName, this.mAllegiance, this.mMultiSprite.GetMuzzle(dbName).mAngle);
							this.mFireCounter++;
						}
						// The counter reaches 4 after the pulse and the three shots; the timer
						// resets with it so the next interval starts from zero.
						if (this.mFireCounter >= 4)
						{
							this.mFireCounter = 0;
							this.mFiringFrames = 0f;
						}
					}
				}
				// Flame particle damage is applied on every live frame, not only in the
				// flamethrower state.
				this.mSpawner.GetBuffer().ComputeDamage(this, THAllegiance.FOE, this.mMainWeapon, 0.85f);
			}
			base.UpdateInternal(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (this.mIsAlive)
			{
				float beat = THGame.mGame.mAudio.GetNonSyncedBeatCount();
				Color color;
				// The beat modulo 4 picks the tint: red, dark red, red, then white, one beat each.
				if (beat % 4f < 1f)
				{
					color = Color.Red;
				}
				else if (beat % 4f < 2f)
				{
					color = Color.DarkRed;
				}
				else if (beat % 4f < 3f)
				{
					color = Color.Red;
				}
				else
				{
					color = Color.White;
				}
				// The pulse is sin(beat × π × pulse rate + π/2), amplified by 1.5, clamped and
				// mapped to 0 to 1. Example: rate 1 at beat 0 gives full colour, and at beat 0.5
				// gives 0.5.
				beat *= MathHelper.Pi;
				beat *= this.mCreatureData.mPulseRate;
				beat += MathHelper.PiOver2;
				float pulse = (float)Math.Sin((double)beat);
				pulse *= 1.5f;
				pulse = MathHelper.Clamp(pulse, -1f, 1f);
				pulse = (pulse + 1f) * 0.5f;
				Vector4 pulseColor = color.ToVector4();
				pulseColor *= pulse;
				// Heat rises as hit points fall. Example: 300 of 1000 gives 0.7.
				float heat = 1f - (float)this.mHitPoints / (float)this.mMaxHitPoints;
				heat = MathHelper.Clamp(heat, 0f, 1f);
				if (this.mDamageFlashFrames > 0f)
				{
					effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
				}
				else
				{
					effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
				}
				// The flash value is scaled so that 20 remaining flash frames give 0.75.
				float x = this.mDamageFlashFrames * 0.75f / 20f;
				THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(x, heat, 0f, 0f));
				THGraphics.SetEffectParameter(effect, "PulseColor", pulseColor);
				this.mMultiSprite.Draw(spriteBatch);
			}
		}

		private const float MIN_ZOOM_RANGE = 192f;

		private const float MAX_ZOOM_RANGE = 800f;

		private const float ZOOM_DELTA = 608f;

		private const float MAX_FIRING_ROF = 90f;

		private const float MIN_FIRING_ROF = 45f;

		private const float WALK_SPEED = 1f;

		private const float JUMP_X_SPEED = 4f;

		private const float MAX_ANIMATION_SPEED = 3f;

		private const float MIN_ANIMATION_SPEED = 2f;

		private const float MIN_ENEMY_DISTANCE = 128f;

		private const float MAX_ENEMY_DISTANCE = 175f;

		private const int NUM_ARM_MUZZLES = 3;

		private const float ARM_MUZZLE_INTERVAL = 30f;

		private const float CROUCH_FRAMES = 240f;

		private const float STUN_FRAMES = 90f;

		private const float MIN_IDLE_FRAMES = 0f;

		private const float MAX_IDLE_FRAMES = 120f;

		private const float PRIME_FLAMETHROWER_FRAMES = 60f;

		private const float FLAME_FRAMES = 180f;

		private const float ANIMATION_BLEND_FRAMES = 15f;

		private const int DAMAGE_BEFORE_STUN = 100;

		private const int DAMAGE_BEFORE_FLAME = 500;

		private const int NUM_NODE_SPRITES = 10;

		private const int MAX_STEPS_FROM_CENTER = 3;

		private const int MIN_RECOIL_STEPS = 3;

		private const int MAX_RECOIL_STEPS = 5;

		private const float MIN_CROUCH_CHANCE = 0.1f;

		private const float MAX_CROUCH_CHANCE = 0.2f;

		private const float JUMP_HEIGHT = 128f;

		public float mElapsedFrames;

		private int mFireCounter;

		/// <summary>
		/// Body damage toward the stun threshold, cleared whenever either threshold is reached.
		/// </summary>
		private int mStunDamage;

		/// <summary>
		/// Head and body damage toward the flamethrower threshold; it stays set through a walk if
		/// the hero is too close.
		/// </summary>
		private int mFlameDamage;

		private float mFiringFrames;

		private float mCrouchFrames;

		private float mStunFrames;

		private float mIdleFrames;

		private float mFlameFrames;

		private int mWalkSteps;

		/// <summary>
		/// Signed step count from the room centre: negative is left, positive is right. Idle
		/// wandering keeps it within −3 to +3.
		/// </summary>
		private int mStepsFromCenter;

		private bool mRecoilingFromStun;

		private THWeapon mAuxWeapon;

		private THWeapon mMainWeapon;

		private THParticleSpawner mSpawner;

		private THScorpionBoss.THScorpionBossState mState;

		private THMultiSprite mMultiSprite;

		private THMSHierarchyLayer mBodyGroup;

		private List<THSprite> mNodeSprites;

		private THMSHierarchyLayer mHeadLayer;

		private THMSCollisionData mHeadCollision;

		private int mHeadCollisionIndex;

		/// <summary>
		/// The room pixel bounds inset at construction, used as walking limits and the landing
		/// line.
		/// </summary>
		private RectangleF mRoomBounds;

		private float mJumpTime;

		private float mGravity;

		private float mJumpFrames;

		private bool mFlameFiring;

		private THSoundEffect mFlameThrowerSound;

		private THFacingDirs mMovementDir = THFacingDirs.Left;

		/// <summary>
		/// True while the jump is still rising; it clears at the apex.
		/// </summary>
		private bool mRising = true;

		private static float MAX_ADRENALINE_FACTOR = 1.25f;

		private enum THScorpionBossState
		{
			IDLE,
			STUN,
			CROUCH,
			WALKING,
			JUMP,
			FLAMETHROWER
		}
	}
}
