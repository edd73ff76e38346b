/*
 * Runs a boss laser part on a timed cycle. Fire starts it only when the targeting, attack and
 * cooldown countdowns are all zero. A harmless targeting beam shows for 90 frames, then the
 * damaging laser sweeps from 0 to 40 degrees over 240 frames, and then a 180-frame cooldown and a
 * 60-frame sweep back to 0 run together. Each update turns the sprite by the sweep angle and aims
 * both beams 160 degrees further. The adrenaline factor the boss sets speeds up targeting,
 * cooldown and return, but not the attack.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THSlugShoulderCannon : THCreature
	{
		private Texture2D mLaserTexture;
		private THCreatureLaser mWeapon;

		private const float START_ANGLE = 0;
		private const float END_ANGLE = 40;
		private const float MUZZLE_OFFSET_ANGLE = 160;

		private const float TARGETING_DURATION = 90;
		private const float ATTACK_FRAMES = 240;
		private const float COOLDOWN_FRAMES = 180;
		private const float RETURN_FRAMES = 60;

		/// <summary>
		/// Countdowns in frames; zero means that phase is inactive.
		/// </summary>
		private float mAttackTicks;
		private float mCoolDownTicks;
		private float mReturnTicks;
		private float mTargetingTicks;
		private float mAdrenalineFactor = 1.0f;

		private const float MAX_TARGETING_WIDTH = 3;
		private const float TARGETING_SCROLL_RATE = 4;
		public THLaser mTargetingLaser;

		public THSlugShoulderCannon(
			ContentManager content,
			THCreatureData creatureData,
			Vector2 position) : base(content, creatureData, position)
		{
			mSprite.PlayAnimation("SlugShoulderCannonIdle", true);
			mPosition = position;
			mSprite.SetPosition(position);

			// The named weapon must be a THCreatureLaser, since mLaser is read from it next.
			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SlugShoulderCannon") as THCreatureLaser;

			THLaser laser = mWeapon.mLaser;
			laser.SetImpactColor(new Color(230, 255, 0));
			laser.SetImpactScale(new Vector2(2.0f, 2.0f));

			mLaserTexture = content.Load<Texture2D>("Art/Textures/Effects/SlugLaser1");
			// Shares the weapon's sprite data but is thinner, deals no damage, shows no impact and
			// stays hidden until Fire.
			mTargetingLaser = new THLaser(mWeapon, content, mLaserTexture,
				MAX_TARGETING_WIDTH,
				mWeapon.mSpriteData, mWeapon.mSpriteTexture, "IonBeamSparks");
			mTargetingLaser.SetColor(new Color(230, 255, 0));
			mTargetingLaser.SetVisible(false);
			mTargetingLaser.ToggleDamage(false);
			mTargetingLaser.ShowImpact(false);
		}

		/// <summary>
		/// The targeting laser is created by this object, so it is shut down here before the base.
		/// </summary>
		public override void Shutdown()
		{
			mTargetingLaser.Shutdown();

			base.Shutdown();
		}

		internal void Fire()
		{
			if (mIsAlive && mTargetingTicks == 0 && mAttackTicks == 0 && mCoolDownTicks == 0)
			{
				THGame.mGame.mAudio.mFatBeamTargetSound.Play();
				mTargetingLaser.SetVisible(true);
				mTargetingTicks = TARGETING_DURATION;
			}
		}

		internal void SetAdrenalineFactor(float adrenalineFactor)
		{
			mAdrenalineFactor = adrenalineFactor;
		}

		/// <summary>
		/// Points the targeting beam 960 units along muzzleAngle by rotating (960, 0) about the
		/// muzzle.
		/// </summary>
		internal void UpdateTargetingLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
		{
			Matrix theBigOlMatrix = Matrix.CreateRotationZ(muzzleAngle);

			float distance = 60 * 16; // Distance is 60 tiles at 16 pixels per tile
			Vector2 endPos = Vector2.Zero;
			Vector2 zaxis = endPos;
			zaxis.X += distance;

			mTargetingLaser.SetStartPos(muzzlePos);
			mTargetingLaser.SetEndPos(muzzlePos + Vector2.Transform(zaxis, theBigOlMatrix));
			mTargetingLaser.SetScrollRate(TARGETING_SCROLL_RATE);
			mTargetingLaser.Update(elapsedFrames, character);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (mIsAlive && !mPaused)
			{
				mSprite.SetPosition(mPosition);

				Vector2 muzzlePos = mSprite.GetAttachmentPoint(0);
				float laserAngle = START_ANGLE;
				bool doAttack = false;

				if (mTargetingTicks > 0)
				{
					mTargetingTicks -= (elapsedFrames * mAdrenalineFactor);
					if (mTargetingTicks <= 0)
					{
						mTargetingTicks = 0;

						mAttackTicks = ATTACK_FRAMES;

						mTargetingLaser.SetVisible(false);
						mSprite.PlayAnimation("SlugShoulderCannonFire", true);

						if (mWeapon.GetFireSoundEffect() != null)
						{
							mWeapon.GetFireSoundEffect().Play();
						}
					}
				}

				if (mAttackTicks > 0)
				{
					// The angle holds at 0 for about the first 22 frames, is 18 degrees at 120
					// ticks left and reaches 40 only at the end.
					float lerpScale = 1.0f - (mAttackTicks / ATTACK_FRAMES);
					lerpScale = (lerpScale * 1.1f) - 0.1f; // Make the curve ease in and go for less time
					lerpScale = MathHelper.Clamp(lerpScale, 0, 1);
					laserAngle = MathHelper.Lerp(START_ANGLE, END_ANGLE, lerpScale);

					doAttack = true;

					mAttackTicks -= elapsedFrames;
					mAttackTicks = System.Math.Max(mAttackTicks, 0);

					if (mAttackTicks <= 0)
					{
						mSprite.PlayAnimation("SlugShoulderCannonIdle", true);

						mCoolDownTicks = COOLDOWN_FRAMES;
						mReturnTicks = RETURN_FRAMES;
						// The last attack frame sends doAttack as false so the laser stops.
						doAttack = false;
					}
				}

				mCoolDownTicks -= (elapsedFrames * mAdrenalineFactor);
				mCoolDownTicks = System.Math.Max(mCoolDownTicks, 0);

				if (mReturnTicks > 0)
				{
					mReturnTicks -= (elapsedFrames * mAdrenalineFactor);
					// As the ticks fall from 60 to 0 the angle goes from 40 back to 0; with 30
					// ticks left it is 20 degrees.
					float lerpScale = mReturnTicks / RETURN_FRAMES;
					laserAngle = MathHelper.Lerp(START_ANGLE, END_ANGLE, lerpScale);
				}
				else
				{
					mReturnTicks = 0;
				}

				// The sprite uses the plain sweep angle, while both beams add the muzzle offset.
				laserAngle = MathHelper.ToRadians(laserAngle);
				mSprite.SetAngle(laserAngle);
				laserAngle += MathHelper.ToRadians(MUZZLE_OFFSET_ANGLE);

				mWeapon.Update(elapsedFrames, doAttack, this,
					muzzlePos, muzzlePos, Vector2.Zero,
					laserAngle, laserAngle,
					SpriteEffects.None);

				UpdateTargetingLaser(elapsedFrames, muzzlePos, laserAngle, this);
			}

			base.UpdateInternal(elapsedFrames);
		}

		public override void CustomDraw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			base.Draw(spriteBatch, camera, effect);
		}

		public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
		{
			mWeapon.DrawFront(spriteBatch, camera);

			if (mTargetingLaser.GetVisible())
			{
				mTargetingLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
			}
		}
	}
}
