/*
 * Runs a slug boss built from one multi-sprite whose parts (belly guns, a shoulder cannon, top
 * guns and a center gun) are found by name at construction and driven from its update. Each live
 * frame it zooms the camera by hero distance, speeds its animation as damage grows and runs
 * passive attacks on adrenaline-scaled frames. It then steps three states: IDLE, FIRING (a timed
 * volley through the top guns) and WOUND (a recoil made by scrubbing the wound animation by hand).
 * TakeDamage drives the state changes, and Create spawns the boss only while the save has not
 * completed it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	[THFactory(typeof(THSlugBoss))]
	class THSlugBoss : THBoss
	{
		/// <summary>
		/// Registers Create under the key SlugBoss so the creature factory can build this boss.
		/// </summary>
		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate("SlugBoss", new THCreatureCreationDelegate(Create));
		}

		/// <summary>
		/// Zoom starts at this distance from the mouth point and reaches full after a further
		/// ZOOM_DELTA, so 64 to 512 units map to a factor of 0 to 1.
		/// </summary>
		private const float MIN_ZOOM_RANGE = 64.0f;
		private const float MAX_ZOOM_RANGE = 512.0f;
		private const float ZOOM_DELTA = 7 * 64; // units between min and max zoom

		/// <summary>
		/// These act as frame intervals lerped by damage, so a larger value means slower fire; at
		/// half damage the belly interval is 60.
		/// </summary>
		private const float MAX_BELLY_ROF = 80; // rate of fire when healthy
		private const float MIN_BELLY_ROF = 40; // rate of fire when damaged

		private const float MAX_TOPGUN_ROF = 800; // rate of fire when healthy
		private const float MIN_TOPGUN_ROF = 480; // rate of fire when damaged

		private const float MAX_ANIMATION_SPEED = 1.5f;
		private const float MIN_ANIMATION_SPEED = 1.0f;

		private const float IDLE_FRAMES = 400;
		private const float RELOAD_FRAMES = 60;

		/// <summary>
		/// Caps ComputeAdrenaline's result, and is also the value that damage alone reaches at full
		/// damage.
		/// </summary>
		private const float MAX_ADRENALINE_FACTOR = 3.0f;

		/// <summary>
		/// After a hit, recoil grows by RECOIL_COMPRESS_PER_FRAME each frame while this countdown
		/// is non-negative, then falls by RECOIL_RETURN_PER_FRAME; with one-frame updates that is
		/// five steps up to 1.875, then about 19 frames back to zero.
		/// </summary>
		private const float RECOIL_COMPRESS_DURATION = 4 * 1.0f;
		private const float RECOIL_COMPRESS_PER_HIT = 3.0f / 2.0f;
		private const float RECOIL_COMPRESS_PER_FRAME = 3.0f / 8.0f;
		private const float RECOIL_RETURN_PER_FRAME = 1.0f / 10.0f;

		/// <summary>
		/// Wounding damage accumulated outside FIRING; reaching this total starts a volley and
		/// resets the total.
		/// </summary>
		private const float DAMAGE_BEFORE_FIRING = 500.0f;

		private const float ANIMATION_BLEND_FRAMES = 15;

		private const float LASER_AGGRO_Y = 128;
		private const float LASER_AGGRO_X = 384;

		public float mElapsedFrames;
		private float mCurrentDamage;
		private float mDamageRecoil;
		private float mRecoilCompressFrames;
		private float mBellyROFCounter;
		/// <summary>
		/// Its lowest bit picks belly gun 0 or 1, so successive shots alternate between them.
		/// </summary>
		private int mMuzzleAlternator; // belly gun muzzle always fires from 0 WP

		private THWeapon mAuxWeapon;
		private THWeapon mMainWeapon;

		private THMultiSprite mMultiSprite;

		private THSlugBossState mState;

		private enum THSlugBossState
		{
			IDLE,
			FIRING,
			WOUND,
		}

		private THSprite mHeadSprite;
		private THMSCollisionData mHeadCollision;

		private List<THGameObject> mBellyGuns;
		private THGameObject mShoulderCannon;
		private List<THGameObject> mTopGuns;
		private THGameObject mCenterGun;

		/// <summary>
		/// Shots for FIRING, ordered by mFrame; mSequenceIndex is the next entry and mSequenceTimer
		/// the speed-scaled frames since the volley began.
		/// </summary>
		private List<THSlugFireSequenceEntry> mFireSequence;
		private float mSequenceTimer;
		private int mSequenceIndex;

		/// <summary>
		/// Pairs a gun with the frame it fires on; the cast leaves mGun null for any part that is
		/// not a THSlugTopGun, and THSlugCenterGun is one.
		/// </summary>
		private struct THSlugFireSequenceEntry
		{
			public THSlugTopGun mGun;
			public float mFrame;

			public THSlugFireSequenceEntry(THGameObject gun, float frame)
			{
				mGun = gun as THSlugTopGun;
				mFrame = frame;
			}
		}

		/// <summary>
		/// Returns null once the current save marks SlugBoss completed, so a beaten boss does not
		/// spawn again.
		/// </summary>
		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData,
			Vector2 position, bool flipH, bool flipV)
		{
			if (!THGame.mGame.GetCurrentSave().IsCompleted("SlugBoss"))
			{
				return new THSlugBoss(content, creatureData, position);
			}

			return null;
		}

		public THSlugBoss(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			// The sprite built from the creature data must be a THMultiSprite, or this cast
			// throws.
			mMultiSprite = (THMultiSprite)mSprite;
			mMultiSprite.SetPosition(position);
			mMultiSprite.EnableScaleRandomization(true);

			mFacing = THFacingDirs.Left;

			mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SoldierBossBullet1");
			mMainWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SoldierBossDisruptor");

			mHeadCollision = mMultiSprite.GetCollision("COL_VulnerableHead");
			mHeadSprite = mMultiSprite.GetProxyLayer("SlugHead").mSprite;

			mBellyGuns = new List<THGameObject>();
			mMultiSprite.GetObjectsByName("SlugBellyGun", mBellyGuns);

			mShoulderCannon = mMultiSprite.GetObjectByName("SlugShoulderCannon");

			mTopGuns = new List<THGameObject>();
			mMultiSprite.GetObjectsByName("SlugTopGun", mTopGuns);

			mCenterGun = mMultiSprite.GetObjectByName("SlugCenterGun");

			// Top guns fire in the order 0, 3, 1, 4, 2 twice, six frames apart from frame 96 to
			// 150, then the center gun fires at 176; this needs at least five top guns.
			mFireSequence = new List<THSlugFireSequenceEntry>();
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[0], 96));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[3], 102));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[1], 108));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[4], 114));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[2], 120));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[0], 126));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[3], 132));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[1], 138));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[4], 144));
			mFireSequence.Add(new THSlugFireSequenceEntry(mTopGuns[2], 150));
			mFireSequence.Add(new THSlugFireSequenceEntry(mCenterGun, 176));

			SwitchToIdleState();
		}

		/// <summary>
		/// Also resets the belly counter, so the first belly shot after a volley waits a full
		/// interval.
		/// </summary>
		internal void SwitchToIdleState()
		{
			mState = THSlugBossState.IDLE;
			mBellyROFCounter = 0;

			mMultiSprite.PlayAnimation("SlugBossIdle", true, ANIMATION_BLEND_FRAMES);
			mHeadSprite.SetReverse(false);
			mHeadSprite.PlayAnimation("SlugHead", true);
			mMultiSprite.SetLooping(true);

			// Head collision flags are 1 here, and 3 while the head is closed for a volley.
			mHeadCollision.mCollisionFlags = 1u;

			// Needs at least eleven leg sprites named SlugLegIdle, or the indexing below throws.
			List<THSprite> legSprite = new List<THSprite>();
			mMultiSprite.GetSpritesByName("SlugLegIdle", legSprite);
			for (int i = 0; i < legSprite.Count; ++i)
			{
				legSprite[i].PlayAnimation("SlugLegIdle", true);
			}
			// Stagger the animation of each leg
			legSprite[0].SetFrameCount(4);
			legSprite[1].SetFrameCount(4);
			legSprite[2].SetFrameCount(8);
			legSprite[3].SetFrameCount(8);
			legSprite[4].SetFrameCount(12);
			legSprite[5].SetFrameCount(12);
			legSprite[6].SetFrameCount(16);
			legSprite[7].SetFrameCount(20);
			legSprite[8].SetFrameCount(20);
			legSprite[9].SetFrameCount(24);
			legSprite[10].SetFrameCount(28);
		}

		/// <summary>
		/// Restarts the volley from its first entry and turns looping off, so that IsFinished can
		/// end FIRING once the top-cannon animation ends.
		/// </summary>
		internal void SwitchToFiringState()
		{
			GetAdditionalSound("Roar2").Play(-1);
			mState = THSlugBossState.FIRING;
			mSequenceTimer = 0;
			mSequenceIndex = 0;

			mSprite.SetPaused(false);
			mMultiSprite.PlayAnimation("SlugBossFireTopCannon", true, ANIMATION_BLEND_FRAMES);
			mHeadSprite.PlayAnimation("SlugSphincterClose", true);

			mMultiSprite.SetLooping(false);
			mHeadCollision.mCollisionFlags = 3u;
		}

		public override THDamageResult TakeDamage(THWeapon weapon,
			THCharacter attacker,
			ref THCollisionResults collisionResults)
		{
			THDamageResult damageResult = base.TakeDamage(weapon, attacker, ref collisionResults);

			// Only WOUNDED results count, and hits taken during FIRING add nothing toward the next
			// volley.
			if (damageResult == THDamageResult.WOUNDED && mState != THSlugBossState.FIRING)
			{
				mCurrentDamage += weapon.GetDamage();
				if (mCurrentDamage >= DAMAGE_BEFORE_FIRING)
				{
					mCurrentDamage = 0;
					SwitchToFiringState();
				}
				else
				{
					// The first hit enters WOUND, pauses the body and starts recoil at zero; later
					// hits in WOUND only restart the compress countdown.
					if (mState != THSlugBossState.WOUND && mState != THSlugBossState.FIRING)
					{
						mState = THSlugBossState.WOUND;
						mMultiSprite.SetPaused(false);
						mMultiSprite.PlayAnimation("SlugBossWound", false);
						mMultiSprite.SetLooping(false);
						mHeadSprite.SetReverse(false);
						mHeadSprite.PlayAnimation("SlugHead", true);

						mHeadCollision.mCollisionFlags = 1u;

						mDamageRecoil = 0;
						mMultiSprite.SetPaused(true);
					}

					mRecoilCompressFrames = RECOIL_COMPRESS_DURATION;
					// Shows the current recoil frame at once rather than waiting for the next
					// update.
					mMultiSprite.GoToFrame(mDamageRecoil);
				}
			}

			return damageResult;
		}

		/// <summary>
		/// Does not call the base: it sets the death timers itself, unlocks the trophy if needed,
		/// starts a zoom to 2.0 over RELOAD_FRAMES and records a save key point.
		/// </summary>
		public override void BeginDeath()
		{
			mIsDying = true;
			if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Uruku))
			{
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.Uruku);
			}

			mDeathTicks = mCreatureData.mDeathDuration;
			mDeathExplosionTicks = 0;
			mMultiSprite.SetPauseTransformAnimation(true);

			THZoomState zoomState = new THZoomState(THGame.GetGameplay().mCamera.GetScreenScale(),
				2.0f, RELOAD_FRAMES);
			THGame.mGame.AddUIState(zoomState);
			if (mPauseMusicOnDeath)
			{
				THGame.mGame.mAudio.SetMusicVolume(0);
			}

			THGame.mGame.GetCurrentSave().AddKeyPoint(mCreatureData.mName);
		}

		public override void Die()
		{
			// Kills every attached part before the body itself.
			foreach (THMSHierarchyLayer layer in mMultiSprite.GetObjectLayers())
			{
				layer.mObject.Die();
			}

			base.Die();

			THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
		}

		/// <summary>
		/// Lerps from 1 to 3 by damage, adds 0.5 for each lost belly gun or the lost shoulder
		/// cannon, 0.25 for the center gun and 0.1 for each lost top gun, then caps at 3; at damage
		/// 0.25 with both belly guns lost that is 1.5 + 1.0 = 2.5.
		/// </summary>
		private float ComputeAdrenaline()
		{
			float damageAmount = GetDamageAmount();

			float adrenaline = MathHelper.Lerp(1.0f, MAX_ADRENALINE_FACTOR, damageAmount);

			if (!mBellyGuns[0].IsAlive()) { adrenaline += 0.5f; }
			if (!mBellyGuns[1].IsAlive()) { adrenaline += 0.5f; }
			if (!mShoulderCannon.IsAlive()) { adrenaline += 0.5f; }
			if (!mCenterGun.IsAlive()) { adrenaline += 0.25f; }
			foreach (THGameObject topGun in mTopGuns)
			{
				// Reuses the 0.1 value of RECOIL_RETURN_PER_FRAME as the bonus for each lost top
				// gun.
				if (!topGun.IsAlive()) { adrenaline += RECOIL_RETURN_PER_FRAME; }
			}

			adrenaline = Math.Min(MAX_ADRENALINE_FACTOR, adrenaline);

			return adrenaline;
		}

		/// <summary>
		/// Starts at the full interval, so the first eligible update triggers a volley at once.
		/// </summary>
		private float mTopGunROFCounter = MAX_TOPGUN_ROF;
		private void DoPassiveAttacks(float elapsedFrames)
		{
			// Counts how many of the two belly guns and the shoulder cannon are destroyed.
			int currentHealthyGuns = 0;
			currentHealthyGuns += mBellyGuns[0].IsAlive() ? 0 : 1;
			currentHealthyGuns += mBellyGuns[1].IsAlive() ? 0 : 1;
			currentHealthyGuns += mShoulderCannon.IsAlive() ? 0 : 1;

			// Volleys begin once two of those three parts are gone or damage passes half; calling
			// SwitchToFiringState here also restarts any volley already running.
			if (currentHealthyGuns >= 2 ||
				GetDamageAmount() > 0.5f)
			{
				// Remote fire the top weapons at intervals
				float maxTopGunROF = MathHelper.Lerp(MAX_TOPGUN_ROF, MIN_TOPGUN_ROF, GetDamageAmount());
				mTopGunROFCounter += elapsedFrames;
				if (mTopGunROFCounter >= maxTopGunROF)
				{
					mTopGunROFCounter = 0;
					SwitchToFiringState();
				}
			}

			// Remote fire the below belly guns - always fire one at a time, alternating
			float maxBellyROF = MathHelper.Lerp(MAX_BELLY_ROF, MIN_BELLY_ROF, GetDamageAmount());
			mBellyROFCounter += elapsedFrames;
			// A loop rather than an if, so a large frame step fires several shots and keeps the
			// remainder; at an interval of 80, a 200-frame step fires twice and leaves 40.
			while (mBellyROFCounter >= maxBellyROF)
			{
				mBellyROFCounter -= maxBellyROF;
				// The first two belly parts must be THSlugBellyGun instances for this call to
				// work.
				var belly0 = mBellyGuns[mMuzzleAlternator & 0x01] as THSlugBellyGun;
				belly0.Fire();
				++mMuzzleAlternator;
			}

			// Remote fire the shoulder cannon
			float adrenalineFactor = ComputeAdrenaline();
			THSlugShoulderCannon shoulderCannon = mShoulderCannon as THSlugShoulderCannon;
			shoulderCannon.SetAdrenalineFactor(adrenalineFactor);

			Vector2 cannonDist = mPosition - THGame.GetGameplay().GetHero().GetPosition();
			// Fires when the boss's Y exceeds the hero's by more than 128, or when its X exceeds
			// the hero's by less than 384, which includes any hero to its right; the cannon
			// ignores the call while busy.
			if (cannonDist.Y > LASER_AGGRO_Y || cannonDist.X < LASER_AGGRO_X)
			{
				shoulderCannon.Fire();
			}
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (mIsAlive && !mIsDying)
			{
				if (THGame.GetGameplay().GetCurrentRoom().GetFullyInRoom())
				{
					// Camera Zoom to keep the mouth in frame

					Vector2 centerJoint = new Vector2(-6, -13) * 16; // 16 pixels per tile
					centerJoint += mPosition; // I need the world position

					Vector2 centerHeroDelta = THGame.GetGameplay().GetHero().mPosition - centerJoint;
					float dist = centerHeroDelta.Length();

					// At 288 units from the joint the factor is (288 - 64) / 448 = 0.5, which
					// SmoothStep turns into a scale of 1.625.
					float factor = dist - MIN_ZOOM_RANGE;
					factor /= ZOOM_DELTA;
					factor = MathHelper.Clamp(factor, 0, 1);

					float scaleScale = MathHelper.SmoothStep(1.25f, 2.0f, factor);

					THGame.GetGameplay().mCamera.SetScreenScale(scaleScale, 30.0f);
				}

				float damageAmount = GetDamageAmount();
				float animationSpeed = MathHelper.Lerp(MIN_ANIMATION_SPEED, MAX_ANIMATION_SPEED, damageAmount);
				// Time stretch is the inverse of speed; at full damage a speed of 1.5 gives a
				// stretch of about 0.667.
				mSprite.SetTimeStretch(1.0f / animationSpeed);

				float adrenalineFactor = ComputeAdrenaline();
				DoPassiveAttacks(elapsedFrames * adrenalineFactor);

				if (mState != THSlugBossState.IDLE)
				{
					if (mState == THSlugBossState.FIRING)
					{
						// Scaled by the same speed as the animation so shots stay in step with it;
						// at most one entry fires per update.
						mSequenceTimer += elapsedFrames * animationSpeed;
						if (mSequenceIndex < mFireSequence.Count && mSequenceTimer >= mFireSequence[mSequenceIndex].mFrame)
						{
							mFireSequence[mSequenceIndex].mGun.Fire();
							// After the first shot the head plays its close animation in reverse
							// and then idles, and the head collision flags return to 1.
							if (mSequenceIndex == 0)
							{
								mHeadSprite.SetReverse(true);
								mHeadSprite.PlayAnimation("SlugSphincterClose", true);
								mHeadSprite.QueueAnimation("SlugHead", 0);

								mHeadCollision.mCollisionFlags = 1u;
							}
							++mSequenceIndex;
						}

						// The firing animation does not loop, so FIRING ends when it finishes,
						// even if entries remain.
						if (mSprite.IsFinished())
						{
							SwitchToIdleState();
						}
					}
					else if (mState == THSlugBossState.WOUND)
					{
						// Recoil builds while the countdown set by TakeDamage is non-negative,
						// clamped just under the animation duration, and then decays.
						if (mRecoilCompressFrames >= 0)
						{
							mDamageRecoil += elapsedFrames * RECOIL_COMPRESS_PER_FRAME;
							if (mDamageRecoil >= mSprite.GetDuration())
							{
								mDamageRecoil = mSprite.GetDuration() - 0.01f;
							}

							mRecoilCompressFrames -= elapsedFrames;
						}
						else
						{
							mDamageRecoil -= elapsedFrames * RECOIL_RETURN_PER_FRAME;
						}

						// Back at frame zero the boss returns to IDLE directly, without the head,
						// leg and belly-counter resets that SwitchToIdleState does.
						if (mDamageRecoil <= 0)
						{
							mDamageRecoil = 0;
							mState = THSlugBossState.IDLE;
							mMultiSprite.PlayAnimation("SlugBossIdle", true);
							mMultiSprite.SetPaused(false);
						}
						else
						{
							mMultiSprite.GoToFrame(mDamageRecoil);
						}
					}
				}
			}
			else
			{
				IsDying();
			}

			base.UpdateInternal(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (mIsAlive)
			{
				// The phase is the beat count times pi times the pulse rate, shifted by a quarter
				// turn, so at beat 0 the sine is 1.
				float syncpoint = THGame.mGame.mAudio.GetNonSyncedBeatCount();
				Vector4 pulseColor = mCreatureData.mPulseColor / 255.0f;

				syncpoint *= MathHelper.Pi;
				syncpoint *= mCreatureData.mPulseRate;
				syncpoint += MathHelper.Pi / 2.0f;

				float frequency = (float)Math.Sin(syncpoint);
				// Scaling by 1.5 and then clamping flattens the peak and trough; at the peak 1
				// becomes 1.5, is clamped to 1 and maps to 1, giving full pulse color.
				frequency *= 3 / 2.0f;
				frequency = MathHelper.Clamp(frequency, -1, 1);
				frequency = (frequency + 1) / 2;

				pulseColor = pulseColor * frequency;

				// The fraction of hit points lost: 0 at full health, 1 when empty.
				float healthPercent = 1 - ((float)mHitPoints / (float)mMaxHitPoints);
				healthPercent = MathHelper.Clamp(healthPercent, 0, 1);

				if (mDamageFlashFrames > 0)
				{
					effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
				}
				else
				{
					effect.CurrentTechnique = effect.Techniques["ScaleTechnique"];
				}

				// Flash strength; 20 flash frames give 0.75.
				float damageValue = (mDamageFlashFrames * 0.75f) / 20.0f;

				THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(damageValue, healthPercent, 0, 0));
				THGraphics.SetEffectParameter(effect, "PulseColor", pulseColor);

				mMultiSprite.Draw(spriteBatch);
			}
		}
	}
}
