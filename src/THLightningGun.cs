/*
 * Turns a held fire button into a continuous lightning bolt instead of projectiles. Each Update
 * reads input, ramps a charge value up while firing and drops it to zero on release. While firing
 * it sets the beam width from weapon data; after release it shrinks that width frame by frame.
 * UpdateLightning picks a target and feeds length, scale, width and impact settings to the
 * THLightningBolt before updating it. DrawBack draws the bolt and, when nothing is hit, a tip
 * sprite at its end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THLightningGun : THWeapon
	{
		// Constants
		private const float ACCELERATION = 0.05f;
		/// <summary>
		/// After release the width shrinks by this much per frame, so a width of 13 fades out over
		/// 13 frames.
		/// </summary>
		private const float DEELERATION = 1f;
		private const float LASER_START_SCROLL_RATE = 1f;
		private const float LASER_END_SCROLL_RATE = 1f;
		private const float LASER_START_BASE_SCALE = 1f;
		private const float LASER_END_BASE_SCALE = 0.4f;
		private const float LASER_LERP_POWER = 8f;
		private const float PUSHBACK_MULTIPLIER = 0.25f;
		
		// General
		private THSoundEffect mLightningGunSound;
		private bool mSoundPlaying;
		
		// Bolt
		public THLightningBolt mLightningBolt;
		
		// Tip
        public THSprite mTipSprite;
		
		// Logic
		private float mLightningLerp = 0f;
		private float mPitch = 0f;
		private float mWidth = 0f;
		private Vector2 mMuzzlePos = Vector2.Zero;
		
        public THLightningGun(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Microsoft.Xna.Framework.Graphics.Texture2D texture) :
            base(content, weaponData, spriteData, texture)
        {
			mLightningGunSound = THGame.mGame.mAudio.mLightningGunSound;
			mLightningGunSound.SetVolume(0.5f);
			mLightningGunSound.SetLooped(true);
			// The looped sound starts paused; Update later pauses and resumes it rather than
			// restarting it.
			mLightningGunSound.Pause();
			
			mWidth = 0f;
			
			Texture2D lt = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());
			mLightningBolt = new THLightningBolt(this, content, lt, mWidth, spriteData, texture, GetImpactName());
			mLightningBolt.SetVisible(false);
			
			mTipSprite = new THSprite(spriteData, texture);
			mTipSprite.PlayAnimation("LightningGunTip", true);
			mTipSprite.SetVisible(false);
        }

		public override void Shutdown()
		{
			mLightningBolt.Shutdown();
			
			base.Shutdown();
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // No projectiles for lightning gun
        }

		/// <summary>
		/// Updates continue after unequipping while the charge is still above zero.
		/// </summary>
		public override bool RequiresUpdate()
		{
			return IsEquipped() || mLightningLerp > 0f;
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition,
			Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			THTrace trace = character as THTrace;
			
			// Input
			mIsFiring = false;
			if(mEquipped)
			{
				if(canFire)
				{
					mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
				}
			}
			
			mMuzzlePos = position;

			if(mIsFiring)
			{
				// The charge climbs 0.05 per frame and reaches 1 after 20 frames. Release drops it
				// straight to 0 while the width decays, so a released bolt stays visible only
				// while it thins out.
				mLightningLerp += elapsedFrames * ACCELERATION;
				mWidth = mWeaponData.mWidth;
				
				mLightningBolt.ToggleDamage(true);
			}
			else
			{
				mLightningBolt.ToggleDamage(false);
				mLightningLerp = 0f;
				mWidth -= elapsedFrames * DEELERATION;
			}
			mLightningLerp = MathHelper.Clamp(mLightningLerp, 0f, 1f);
			mWidth = Math.Max(mWidth, 0f);

			if(mWidth > 0)
			{
				mLightningBolt.SetVisible(true);
				UpdateLightning(elapsedFrames, mMuzzlePos, angle, character);
			
				if (mLightningBolt.GetSurfaceContact())
				{
					mTipSprite.SetVisible(false);
				}
				else
				{
					mTipSprite.SetVisible(true);
					mTipSprite.SetPosition(mLightningBolt.GetEndPos());
					mTipSprite.Update(elapsedFrames);
				}

				// The sound follows the charge: it pauses on frames with zero charge and resumes
				// once firing raises the charge.
				if (mLightningLerp == 0f)
				{
					if (mSoundPlaying)
					{
						mLightningGunSound.Pause();
						mSoundPlaying = false;
					}
				}
				else if (!mSoundPlaying)
				{
					mLightningGunSound.Resume();
					mSoundPlaying = true;
				}
			}
			else
			{
				mLightningBolt.SetVisible(false);
				mTipSprite.SetVisible(false);
			}

			return mIsFiring;
		}
		

		/// <summary>
		/// Aims along the muzzle angle, or snaps to the nearest living enemy ahead of the muzzle
		/// within weapon range, then configures the bolt and updates it.
		/// </summary>
		internal void UpdateLightning(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
		{
			Matrix rot = Matrix.CreateRotationZ(muzzleAngle);
			float lerp = mLightningLerp;
			Color color = Color.Lerp(Color.LightGray, Color.White, lerp);
			Color impactColor = Color.Lerp(Color.DarkGray, Color.White, lerp);
			float uvScrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, lerp);
			float length = GetLength();
			float baseScale = LASER_START_BASE_SCALE;
			float maxStartDistance = 0.01f;

			{
				// Figure out target
				Vector2 direction = new Vector2(1, 0);
				direction = Vector2.Transform(direction, rot);
				Vector2 selectedDirection = direction;

				// An untargeted bolt uses 0.15 offset scale and 75% width; locking onto an enemy
				// restores full scale and full width.
				mLightningBolt.SetScale(0.15f);
				mLightningBolt.SetWidth(mWidth * 0.75f);

				List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
				foreach (THGameObject go in creatures)
				{
					if (!((THCreature)go).IsEnemy(character.GetAllegiance()) || go.IsDyingOrDead())
					{
						continue;
					}

					Vector2 target = go.GetPosition() - muzzlePos;
					float pointDistance = target.Length();
					target.Normalize();
					// Enemies behind the muzzle (negative dot product) are skipped. Each closer
					// enemy shortens length, so the last one accepted is the nearest.
					if (Vector2.Dot(target, direction) < 0)
					{
						continue;
					}

					if (pointDistance < length)
					{
						length = pointDistance;
						selectedDirection = target;

						mLightningBolt.SetScale(baseScale);
						mLightningBolt.SetWidth(mWidth);
					}
				}

				float startDistance;
				// The bolt grows with charge from 0.01 toward the target distance; at charge 0.5
				// and length 200 it reaches 100.005. At zero charge, after release, it spans the
				// full length.
				if (mLightningLerp > 0f)
				{
					startDistance = MathHelper.Lerp(maxStartDistance, length, mLightningLerp);
				}
				else
				{
					startDistance = length;
				}

				mLightningBolt.SetStartPos(muzzlePos);
				mLightningBolt.SetEndPos(muzzlePos + selectedDirection * startDistance);
			}

			if (mLightningLerp <= 0f)
			{
				mLightningBolt.ShowImpact(false);
			}
			else
			{
				// The impact sprite grows from half size to full as the charge rises.
				Vector2 scale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(baseScale, baseScale), lerp);
				mLightningBolt.SetImpactScale(scale);
				mLightningBolt.ShowImpact(true);
			}

			mLightningBolt.SetScrollRate(uvScrollRate);
			mLightningBolt.Update(elapsedFrames, character);
		}

		public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
		{
			// Nothing is drawn once the width has decayed to zero.
			if(mWidth == 0)
			{
				return;
			}
			
			mLightningBolt.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
			
			if (mTipSprite.GetVisible())
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());
				mTipSprite.Draw(spriteBatch);
				spriteBatch.End();
			}
		}
	}
}
