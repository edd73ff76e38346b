/*
 * Runs a boss that cycles idle, reload, firing and walking, driven once per frame by
 * UpdateInternal through the SwitchTo methods, which reset the shared frame counters. The damage
 * amount speeds up its animations, shortens its idle and reload waits, and raises the rate of the
 * auxiliary fire it keeps up while idle. After BeginDeath, the same update explodes growth nodes
 * on a fixed interval and then starts the death ticks. Draw tints the sprite through shader
 * parameters that pulse with the music beat and scale with lost hit points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THSoldierBoss : THBoss
	{
		public THSoldierBoss(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			// The sprite built by the base class is expected to be a multi-sprite; the "BodyGroup"
			// layer is what the walk animation moves.
			this.mMultiSprite = (THMultiSprite)this.mSprite;
			this.mMultiSprite.SetPosition(position);
			this.mBodyGroup = this.mMultiSprite.GetLayer("BodyGroup");
			this.mFacing = THFacingDirs.Left;
			this.mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SoldierBossBullet1");
			this.mMainWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SoldierBossDisruptor");
		}

		/// <summary>
		/// The idle animation loops, and the rate-of-fire counter restarts so auxiliary volleys
		/// resume a full interval after this call.
		/// </summary>
		internal void SwitchToIdleState()
		{
			this.mState = THSoldierBoss.THSoldierBossState.IDLE;
			this.mIdleFrames = 0f;
			this.mReloadFrames = 0f;
			this.mROFCounter = 0f;
			this.mSprite.PlayAnimation("SoldierBossIdle_H", true);
			this.mMultiSprite.SetLooping(true);
		}

		internal void SwitchToReloadState()
		{
			this.GetAdditionalSound("Roar2").Play();
			this.mState = THSoldierBoss.THSoldierBossState.RELOAD;
			this.mIdleFrames = 0f;
			this.mReloadFrames = 0f;
			this.mROFCounter = 0f;
		}

		/// <summary>
		/// Each pass of the fire animation fires one primary volley, so two shots means two passes
		/// before the boss walks.
		/// </summary>
		internal void SwitchToFiringState()
		{
			this.mState = THSoldierBoss.THSoldierBossState.FIRING;
			if (this.GetDamageAmount() > 0.66)
			{
				this.mShotsRemaining = 2;
			}
			else
			{
				this.mShotsRemaining = 2;
			}
			this.mIdleFrames = 0f;
			this.mROFCounter = 0f;
			this.mSprite.PlayAnimation("SoldierBossFire_H", true);
			this.mMultiSprite.SetLooping(false);
		}

		/// <summary>
		/// The step count stays within -1..1. From 0 facing FORWARD the walks go forward, back,
		/// back, forward, forward and so on, so the boss never ends more than one step from where
		/// it started.
		/// </summary>
		internal void SwitchToWalkingState()
		{
			if (this.mStepsTaken == 1)
			{
				this.mStepsTaken--;
				this.mSprite.PlayAnimation("SoldierBossBackup", true);
				this.mMovementDir = THSoldierBoss.THSoldierBossMovementDir.BACKWARD;
			}
			else if (this.mStepsTaken == -1)
			{
				this.mStepsTaken++;
				this.mSprite.PlayAnimation("SoldierBossWalk", true);
				this.mMovementDir = THSoldierBoss.THSoldierBossMovementDir.FORWARD;
			}
			else if (this.mMovementDir == THSoldierBoss.THSoldierBossMovementDir.FORWARD)
			{
				this.mStepsTaken++;
				this.mSprite.PlayAnimation("SoldierBossWalk", true);
			}
			else if (this.mMovementDir == THSoldierBoss.THSoldierBossMovementDir.BACKWARD)
			{
				this.mStepsTaken--;
				this.mSprite.PlayAnimation("SoldierBossBackup", true);
			}
			this.mState = THSoldierBoss.THSoldierBossState.WALKING;
			this.mROFCounter = 0f;
			// Updating at zero time applies the new animation's first frame, so the recorded start
			// X is the body's position before it moves.
			this.mSprite.Update(0f);
			this.mWalkStartX = this.mBodyGroup.GetPosition().X;
			this.mMultiSprite.SetLooping(false);
		}

		public override void BeginDeath()
		{
			this.mIsDying = true;
			if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Telal))
			{
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.Telal);
			}
			this.mGrowthDeathCounter = 0f;
			this.mGrowthNodesExploded = 0;
			this.mDeathTicks = 0f;
			this.mMultiSprite.SetPauseTransformAnimation(true);
			if (this.mPauseMusicOnDeath)
			{
				THGame.mGame.mAudio.SetMusicVolume(0f);
			}
			THGame.mGame.GetCurrentSave().AddKeyPoint(this.mCreatureData.mName);
		}

		public override void Die()
		{
			base.Die();
			THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(this.mCreatureData.mName);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (this.mIsAlive && !this.mIsDying)
			{
				float damageAmount = this.GetDamageAmount();
				// At damage 0.5, speed is 1.25 and the time stretch is 0.8, the adrenaline factor
				// is 2 (idle 200 frames, reload 30), and auxiliary volleys come every 60 frames.
				float animationSpeed = MathHelper.Lerp(THSoldierBoss.MIN_ANIMATION_SPEED, THSoldierBoss.MAX_ANIMATION_SPEED, damageAmount);
				this.mSprite.SetTimeStretch(1f / animationSpeed);
				float adrenalineFactor = MathHelper.Lerp(1f, 3f, damageAmount);
				float amount = MathHelper.Lerp(80f, 40f, damageAmount);
				RectangleF pixelBounds = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
				if (this.mState == THSoldierBoss.THSoldierBossState.IDLE)
				{
					this.mIdleFrames += elapsedFrames;
					if (this.mIdleFrames >= 400f / adrenalineFactor)
					{
						this.SwitchToReloadState();
					}
				}
				else if (this.mState == THSoldierBoss.THSoldierBossState.RELOAD)
				{
					this.mReloadFrames += elapsedFrames;
					if (this.mReloadFrames >= 60f / adrenalineFactor)
					{
						this.SwitchToFiringState();
					}
				}
				else if (this.mState == THSoldierBoss.THSoldierBossState.WALKING)
				{
					// Comparing the previous and current frame index plays the sound once, when
					// frame 48 is crossed, whatever the frame step.
					if (this.mSprite.GetPreviousFrameIndex() < 48f && this.mSprite.GetFrameIndex() >= 48f)
					{
						THGame.mGame.mAudio.mEggHitTopSound.Play();
					}
					if (this.mSprite.IsFinished())
					{
						THGame.mGame.mAudio.mEggHitTopSound.Play();
						// The walk moves only the body layer, so the root position takes the
						// body's offset before idle resets it. A start of 500 and an end of 440
						// shift the position by -60.
						float bodyX = this.mBodyGroup.GetPosition().X;
						float walkOffset = this.mWalkStartX - bodyX;
						this.SwitchToIdleState();
						this.mPosition.X = this.mPosition.X - walkOffset;
						this.mSprite.SetPosition(this.mPosition);
						this.mSprite.Update(0f);
					}
				}
				if (this.mState == THSoldierBoss.THSoldierBossState.IDLE)
				{
					this.mROFCounter += elapsedFrames;
					// The loop keeps the remainder, so a long frame can fire several volleys and
					// none of the interval is lost.
					while (this.mROFCounter >= amount)
					{
						this.mROFCounter -= amount;
						// Even counts fire muzzles 0 and 1 and odd counts fire 2 and 3, so the
						// pairs alternate volley by volley.
						if ((this.mMuzzleAlternator & 1) == 0)
						{
							this.mAuxWeapon.Fire(this, "MUZ_Aux0", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Aux0").mAngle);
							this.mAuxWeapon.Fire(this, "MUZ_Aux1", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Aux1").mAngle);
						}
						else
						{
							this.mAuxWeapon.Fire(this, "MUZ_Aux2", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Aux2").mAngle);
							this.mAuxWeapon.Fire(this, "MUZ_Aux3", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Aux3").mAngle);
						}
						this.mMuzzleAlternator++;
					}
				}
				else if (this.mState == THSoldierBoss.THSoldierBossState.FIRING)
				{
					// The volley fires when the fire animation first reaches frame 1, and the next
					// clip is chosen only after the animation finishes.
					if (this.mSprite.GetPreviousFrameIndex() < 1f && this.mSprite.GetFrameIndex() >= 1f)
					{
						this.mMainWeapon.Fire(this, "MUZ_Primary0", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Primary0").mAngle);
						this.mMainWeapon.Fire(this, "MUZ_Primary1", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Primary1").mAngle);
						this.mMainWeapon.Fire(this, "MUZ_Primary2", this.mAllegiance, this.mMultiSprite.GetMuzzle("MUZ_Primary2").mAngle);
						this.mShotsRemaining--;
					}
					else if (this.mSprite.IsFinished())
					{
						if (this.mShotsRemaining == 0)
						{
							this.SwitchToWalkingState();
						}
						else
						{
							this.mSprite.PlayAnimation("SoldierBossFire_H", true);
						}
					}
				}
			}
			else if (this.IsDying() && this.mGrowthNodesExploded <= 5)
			{
				// BeginDeath sets this counter to zero, so the first node goes on the first dying
				// update and each later one 30 frames after.
				this.mGrowthDeathCounter -= elapsedFrames;
				if (this.mGrowthDeathCounter <= 0f)
				{
					this.mGrowthDeathCounter = THSoldierBoss.GROWTH_DEATH_TIMING;
					THMSHierarchyLayer proxyLayer = this.mMultiSprite.GetProxyLayer("Node" + this.mGrowthNodesExploded);
					if (proxyLayer != null)
					{
						proxyLayer.mSprite.SetLockToBeat(false);
					}
					int nodeIndex;
					// The node index takes the value from before the increment. Index 4 does
					// nothing, index 5 starts the death ticks, and the count then reaches 6, which
					// ends this branch.
					this.mGrowthNodesExploded = (nodeIndex = this.mGrowthNodesExploded) + 1;
					switch (nodeIndex)
					{
					case 0:
						this.GetAdditionalSound("Roar3").Play();
						proxyLayer.mSprite.PlayAnimation("SoldierNodeBDeath", true);
						break;
					case 1:
						this.GetAdditionalSound("Roar3").Play();
						proxyLayer.mSprite.PlayAnimation("SoldierNodeADeath", true);
						break;
					case 2:
						this.GetAdditionalSound("Roar3").Play();
						proxyLayer.mSprite.PlayAnimation("SoldierNodeADeath", true);
						break;
					case 3:
						this.GetAdditionalSound("Roar3").Play();
						proxyLayer.mSprite.PlayAnimation("SoldierGrowthDeath", true);
						break;
					case 5:
						this.mDeathTicks = (float)this.mCreatureData.mDeathDuration;
						this.mDeathExplosionTicks = 0f;
						break;
					}
				}
			}
			base.UpdateInternal(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (this.mIsAlive)
			{
				// The beat's position within a bar of four picks red, dark red, red, then white.
				float beat = THGame.mGame.mAudio.GetNonSyncedBeatCount();
				Vector4 pulseColor;
				float beatPhase = beat % 4f;
				if (beatPhase < 1f)
				{
					pulseColor = Color.Red.ToVector4();
				}
				else if (beatPhase < 2f)
				{
					pulseColor = Color.DarkRed.ToVector4();
				}
				else if (beatPhase < 3f)
				{
					pulseColor = Color.Red.ToVector4();
				}
				else
				{
					pulseColor = Color.White.ToVector4();
				}
				beat *= MathHelper.Pi;
				beat *= this.mCreatureData.mPulseRate;
				// Adding half pi turns the sine into a cosine of the beat, so the pulse peaks on
				// each whole beat when the rate is 1.
				beat += MathHelper.PiOver2;
				float pulse = (float)Math.Sin((double)beat);
				// Scaling by 1.5 before clamping holds the pulse at full or zero for part of each
				// cycle, and the last step maps -1..1 onto 0..1.
				pulse *= 1.5f;
				pulse = MathHelper.Clamp(pulse, -1f, 1f);
				pulse = (pulse + 1f) * 0.5f;
				pulseColor *= pulse;
				// At 25 of 100 hit points the ratio is 0.75, and the clamp keeps it within 0..1
				// when hit points go past either end.
				float damageRatio = 1f - (float)this.mHitPoints / (float)this.mMaxHitPoints;
				damageRatio = MathHelper.Clamp(damageRatio, 0f, 1f);
				if (this.mDamageFlashFrames > 0f)
				{
					effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
				}
				else
				{
					effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
				}
				// Twenty flash frames give 0.75, and the value falls linearly as the frames count
				// down.
				float flashAmount = this.mDamageFlashFrames * 0.75f / 20f;
				THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(flashAmount, damageRatio, 0f, 0f));
				THGraphics.SetEffectParameter(effect, "PulseColor", pulseColor);
				this.mMultiSprite.Draw(spriteBatch);
			}
		}

		public float mElapsedFrames;

		private int mGrowthNodesExploded;

		private float mGrowthDeathCounter;

		private float mROFCounter;

		private int mMuzzleAlternator;

		private float mIdleFrames;

		private float mReloadFrames;

		private float mWalkStartX;

		/// <summary>
		/// Positive values mean steps taken forward and negative values steps taken back from the
		/// starting spot.
		/// </summary>
		private int mStepsTaken;

		/// <summary>
		/// The enum's default value is FORWARD, so the first walk goes forward.
		/// </summary>
		private THSoldierBoss.THSoldierBossMovementDir mMovementDir;

		private int mShotsRemaining;

		private THWeapon mAuxWeapon;

		private THWeapon mMainWeapon;

		private THSoldierBoss.THSoldierBossState mState;

		private THMultiSprite mMultiSprite;

		/// <summary>
		/// Holds the layer whose X is compared before and after a walk to move the root position.
		/// </summary>
		private THMSHierarchyLayer mBodyGroup;

		private const float MAX_ANIMATION_SPEED = 1.5f;

		private const float MIN_ANIMATION_SPEED = 1f;

		private const int MAX_STEPS_FORWARD = 1;

		private const int MAX_STEPS_BACKWARD = -1;

		private static float MAX_FIRING_ROF = 80f;

		private static float MIN_FIRING_ROF = 40f;

		private static float IDLE_FRAMES = 400f;

		private static float RELOAD_FRAMES = 60f;

		private static float MAX_ADRENALINE_FACTOR = 3f;

		private const float GROWTH_DEATH_TIMING = 30f;

		private enum THSoldierBossMovementDir
		{
			FORWARD,
			BACKWARD
		}

		private enum THSoldierBossState
		{
			IDLE,
			RELOAD,
			WALKING,
			FIRING
		}
	}
}
