/*
 * Throws scythe projectiles that accelerate against their launch direction, so they slow down
 * after the throw. While alive, each projectile replays the weapon's fire sound as a repeating
 * whoosh. THScythe only swaps in this projectile type through CreateProjectile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THScytheProjectile : THProjectile
	{
		private const float ACCELERATION = 0.085f;
		private const float FRAMES_PER_WHOOSH = 20f;
		
		// Logic
		private float mFrameCount;

		public THScytheProjectile(THCharacter character, THAllegiance allegiance, THWeapon weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned) :
			base(character, allegiance, weapon, position, angle, tint, angleAligned)
		{
			// The acceleration of 0.085 points against the velocity at launch and is set once
			// here.
			SetAcceleration(-Vector2.Normalize(mVelocity) * ACCELERATION);
			mFrameCount = FRAMES_PER_WHOOSH;
		}
		
		public override void Update(float elapsedFrames)
		{
			base.Update(elapsedFrames);

			if (mIsAlive)
			{
				// While alive, the fire sound replays every 20 frames, called with an argument of
				// -0.5.
				mFrameCount -= elapsedFrames;
				if (mFrameCount <= 0f)
				{
					mWeapon.GetFireSoundEffect().Play(-0.5f);
					mFrameCount = FRAMES_PER_WHOOSH;
				}
			}
		}
	}
	
	class THScythe : THWeapon
	{
		public THScythe(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Microsoft.Xna.Framework.Graphics.Texture2D texture) :
            base(content, weaponData, spriteData, texture)
        {
		}

		public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            return new THScytheProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned);
		}
	}
}
