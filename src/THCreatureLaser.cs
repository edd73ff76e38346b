/*
 * Drives a continuous laser, through one THLaser, for several creature weapons that share this
 * class under different factory names. Each frame, Update sets two values from canFire. The growth
 * fraction mLaserLerp rises while firing and resets when firing stops. The width mWidth jumps to
 * the weapon's width while firing, then thins out after firing stops. UpdateLaser turns these into
 * start and end points, width and impact visibility. The laser is visible and drawn only while its
 * width is above zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	[THFactory(typeof(THCreatureLaser))]
	internal class THCreatureLaser : THWeapon
	{
		private const float ACCELERATION = 0.05f;

		private const float DEELERATION = 0.66f;

		private const float LASER_START_SCROLL_RATE = 4f;

		private const float LASER_END_SCROLL_RATE = 4f;

		private const float LASER_START_BASE_SCALE = 1f;

		private const float LASER_END_BASE_SCALE = 0.4f;

		private const float LASER_LERP_POWER = 8f;

		public THLaser mLaser;

		/// <summary>
		/// Growth of the beam from 0 to 1, going up 0.05 per frame while firing, so it takes 20
		/// frames to reach full length.
		/// </summary>
		private float mLaserLerp;

		/// <summary>
		/// Current beam width; it starts at zero so the laser stays hidden until the first shot.
		/// </summary>
		private float mWidth;

		public static void AddToFactory()
		{
			THWeaponFactory.AddDelegate("GillLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("GlitchedGillLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("SlugShoulderCannon", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("DiskkoLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("TieFlighterLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("SentinelEyeLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
			THWeaponFactory.AddDelegate("DonaughtLaser", new THWeaponCreationDelegate(THCreatureLaser.Create));
		}

		public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
		{
			return new THCreatureLaser(content, weaponData, spriteData, texture);
		}

		private Vector2 mMuzzlePos = Vector2.Zero;

		public THCreatureLaser(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
		{
			this.mWidth = 0f;
			// The laser texture comes from the effects folder under the name returned by
			// GetLaserTexture.
			Texture2D laserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + this.GetLaserTexture());
			this.mLaser = new THLaser(this, content, laserTexture, this.mWidth, spriteData, texture, this.GetImpactName());
			this.mLaser.SetVisible(false);
		}

		public override void Shutdown()
		{
			// The laser is shut down before the base weapon, since this class owns it.
			this.mLaser.Shutdown();
			base.Shutdown();
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);
			this.mMuzzlePos = position;
			if (canFire)
			{
				this.mLaserLerp += elapsedFrames * THCreatureLaser.ACCELERATION;
				this.mWidth = this.mWeaponData.mWidth;
				this.mLaser.ToggleDamage(true);
			}
			else
			{
				this.mLaser.ToggleDamage(false);
				this.mLaserLerp = 0f;
				// After release the width drops by 0.66 per frame. For example, a width of 12
				// reaches zero after about 18 frames, and the laser is then hidden.
				this.mWidth -= elapsedFrames * THCreatureLaser.DEELERATION;
			}
			this.mLaserLerp = MathHelper.Clamp(this.mLaserLerp, 0f, 1f);
			this.mWidth = Math.Max(this.mWidth, 0f);
			if (this.mWidth > 0f)
			{
				this.mLaser.SetVisible(true);
				// Uses the smoothed angle with the raw muzzle position, so the beam's direction
				// follows the smoothed aim.
				this.UpdateLaser(elapsedFrames, this.mMuzzlePos, smoothedAngle, character);
			}
			else
			{
				this.mLaser.SetVisible(false);
			}
			return true;
		}

		internal void UpdateLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
		{
			Matrix rotation = Matrix.CreateRotationZ(muzzleAngle);
			float amount = this.mLaserLerp;
			float scrollRate = MathHelper.Lerp(THCreatureLaser.LASER_START_SCROLL_RATE, THCreatureLaser.LASER_END_SCROLL_RATE, amount);
			float minLength = 0.01f;
			float x;
			// While growing, length goes from 0.01 toward the full length. For example, after 10
			// frames the fraction is 0.5, giving 0.01 + 0.5 × (length − 0.01). At fraction zero,
			// which happens only after release, the full length is kept so the beam thins without
			// shortening.
			if (this.mLaserLerp > 0f)
			{
				x = MathHelper.Lerp(minLength, this.mWeaponData.mLength, this.mLaserLerp);
			}
			else
			{
				x = this.mWeaponData.mLength;
			}
			Vector2 laserOffset = Vector2.Zero;
			laserOffset.X += x;
			this.mLaser.SetStartPos(muzzlePos);
			this.mLaser.SetEndPos(muzzlePos + Vector2.Transform(laserOffset, rotation));
			// The impact effect shows only while the beam is growing or held, not while it fades.
			if (this.mLaserLerp <= 0f)
			{
				this.mLaser.ShowImpact(false);
			}
			else
			{
				this.mLaser.ShowImpact(true);
			}
			this.mLaser.SetScrollRate(scrollRate);
			this.mLaser.SetWidth(this.mWidth);
			this.mLaser.Update(elapsedFrames, character);
		}

		public override void DrawFront(SpriteBatch spriteBatch, THCamera camera)
		{
			// A zero width means the laser is hidden, so nothing is drawn.
			if (this.mWidth == 0f)
			{
				return;
			}
			this.mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
		}
	}
}
