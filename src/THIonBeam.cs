/*
 * Drives a THLaser beam from the Fire button each frame. While Fire is held, mLaserLerp ramps from
 * 0 to 1, the width jumps to the weapon data width and damage is on. On release the lerp drops to
 * 0, damage stops and the width shrinks until the laser is hidden. The looping beam sound resumes
 * while the lerp is above zero and pauses otherwise, and its pitch follows the lerp. Shutdown
 * disposes the laser's GPU buffers before the base shutdown runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace WelveRex
{
	class THIonBeam : THWeapon
	{
		/// <summary>
		/// This is added to mLaserLerp per elapsed frame, so the beam reaches full length after 20
		/// frames of holding Fire.
		/// </summary>
		private const float ACCELERATION = 0.05f;
		/// <summary>
		/// After release, the width shrinks by this much per frame. A width of 10 reaches zero and
		/// is hidden on the 16th frame.
		/// </summary>
		private const float DEELERATION = 0.66f;

		/// <summary>
		/// The start and end rates are equal, so the Lerp in UpdateLaser gives 4 at every lerp
		/// value.
		/// </summary>
		private const float LASER_START_SCROLL_RATE = 4.0f;
		private const float LASER_END_SCROLL_RATE = 4.0f;

		private const float LASER_START_BASE_SCALE = 1.0f;
		private const float LASER_END_BASE_SCALE = 0.40f;

		private const float LASER_LERP_POWER = 8.0f;

		private const float PUSHBACK_MULTIPLIER = 0.25f;

		private THSoundEffect mIonBeamSound;
		private bool mSoundPlaying;

		// Ion beam-specific data
		public THLaser mLaser;

		/// <summary>
		/// This is the charge between 0 and 1. It is 0 whenever Fire is not held.
		/// </summary>
		private float mLaserLerp;
		
		/// <summary>
		/// The pitch is kept across frames, so a fading beam keeps the last pitch it had while
		/// firing.
		/// </summary>
		private float mPitch;
		private float mWidth;
		private Vector2 mMuzzlePos = Vector2.Zero;

		public THIonBeam(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) :
			base(content, weaponData, spriteData, texture)
		{
			// The sound object is shared from the game audio. It is looped and paused here so that
			// Resume can start it when firing begins.
			mIonBeamSound = THGame.mGame.mAudio.mIonBeamSound;
			mIonBeamSound.SetLooped(true);
			mIonBeamSound.Pause();

			mWidth = 0.0f;

			Texture2D laserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());
			// The laser starts at width 0, so nothing is drawn until the first firing frame sets a
			// width.
			mLaser = new THLaser(this, content, laserTexture, mWidth, spriteData, texture, GetImpactName());
			mLaser.SetRenderType(THRenderType.Alpha);
			mLaser.SetVisible(false);

			mLaser.SetImpactColor(new Color(246, 0, 0));
		}

		public override void Shutdown()
		{
			mLaser.Shutdown();
			base.Shutdown();
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}

		/// <summary>
		/// This stays true after unequipping while the lerp is above zero, so one more Update runs,
		/// sees no firing and resets the lerp.
		/// </summary>
		public override bool RequiresUpdate()
		{
			return (IsEquipped() || mLaserLerp > 0.0f);
		}

		public override void Unequip()
		{
			base.Unequip();			
			// Zeroing the width here skips the fade-out, so the beam vanishes at once on unequip.
			mWidth = 0.0f;
			THGame.mGame.mAudio.mIonBeamSound.Pause();
			mSoundPlaying = false;
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			THTrace trace = character as THTrace;
			mIsFiring = false;
			if (mEquipped)
			{
				if (canFire)
				{
					// While equipped and allowed to fire, the character must be a THTrace, because
					// the cast result is used without a check.
					mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
				}
			}
			mMuzzlePos = position;

			if (mIsFiring)
			{
				mLaserLerp += elapsedFrames * ACCELERATION;
				mWidth = mWeaponData.mWidth;
				mLaser.ToggleDamage(true);
			}
			else
			{
				mLaser.ToggleDamage(false);
				// The lerp resets at once on release. This makes UpdateLaser switch to the full
				// length while only the width fades.
				mLaserLerp = 0.0f;
				mWidth -= elapsedFrames * DEELERATION;
			}
			mLaserLerp = MathHelper.Clamp(mLaserLerp, 0.0f, 1.0f);
			mWidth = Math.Max(mWidth, 0.0f);

			if (mWidth > 0.0f)
			{
				mLaser.SetVisible(true);
				UpdateLaser(elapsedFrames, mMuzzlePos, angle, character);
				// A lerp of 0 with a positive width means the beam is fading after release, and a
				// fading beam plays no sound.
				if (mLaserLerp == 0.0f)
				{
					if (mSoundPlaying)
					{
						mIonBeamSound.Pause();
						mSoundPlaying = false;
					}
				}
				else
				{
					if (!mSoundPlaying)
					{
						mIonBeamSound.Resume();
						mSoundPlaying = true;
					}
				}
				if (mIsFiring)
				{
					// The pitch falls as the beam charges. For example, a lerp of 0.5 gives 1 +
					// (-1.5 × 0.5) = 0.25.
					mPitch = MathHelper.Lerp(1.0f, -0.5f, mLaserLerp);
				}
				mIonBeamSound.SetPitch(mPitch);
			}
			else
			{
				mLaser.SetVisible(false);
			}
			return mIsFiring;
		}

		/// <summary>
		/// Builds the ray along +X, rotates it by the muzzle angle and offsets it by the muzzle
		/// position. It pushes width, scroll rate and impact settings into the laser, then calls
		/// the laser's Update, which resolves collisions and damage.
		/// </summary>
		internal void UpdateLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
		{
			Matrix matrix = Matrix.CreateRotationZ(muzzleAngle);

			float lerp = mLaserLerp;
			Color low = Color.LightGray;
			Color high = Color.White;
			Color.Lerp(low, high, lerp);

			low = Color.DarkGray;
			high = Color.White;

			float scrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, lerp);
			float startWidth = 0.01f;
			float length;
			if (mLaserLerp > 0.0f)
			{
				// The length grows with the charge. With GetLength() at 200 and a lerp of 0.5, the
				// length is 0.01 + 199.99 × 0.5 ≈ 100.
				length = MathHelper.Lerp(startWidth, GetLength(), mLaserLerp);
			}
			else
			{
				length = GetLength();
			}

			Vector2 pos = Vector2.Zero;
			Vector2 end = pos;
			end.X += length;
			mLaser.SetStartPos(muzzlePos);
			mLaser.SetEndPos(muzzlePos + Vector2.Transform(end, matrix));
			if (mLaserLerp <= 0.0f)
			{
				mLaser.ShowImpact(false);
			}
			else
			{
				// The impact sprite grows from half size to full size as the beam charges.
				Vector2 impactScale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(1.0f, 1.0f), lerp);
				mLaser.SetImpactScale(impactScale);
				mLaser.ShowImpact(true);
			}
			mLaser.SetScrollRate(scrollRate);
			mLaser.SetWidth(mWidth);
			mLaser.Update(elapsedFrames, character);
		}

		public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
		{
			// The beam is skipped entirely once its width has faded to zero.
			if (mWidth == 0.0f)
				return;

			mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
		}
	}
}
