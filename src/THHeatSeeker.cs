/*
 * Registers one heat-seeking weapon class under two weapon names with the weapon factory and
 * builds it through Create. In Update it re-fires while Fire is held whenever the hero has not
 * already fired this frame. Each shot becomes a THHeatSeekerProjectile that is handed the firing
 * character's current target opponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	[THFactory(typeof(THHeatSeeker))]
	class THHeatSeeker : THWeapon
	{
		// Heat seeking missle-specific data
		float mFrameCount = 0;

		public static void AddToFactory()
		{
			// Both names map to the same Create, so "HeatSeeker" and "SentinelHeatSeeker" weapon
			// data both produce this class.
			THWeaponFactory.AddDelegate("HeatSeeker", THHeatSeeker.Create);
			THWeaponFactory.AddDelegate("SentinelHeatSeeker", THHeatSeeker.Create);
		}

		public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
		{
			return new THHeatSeeker(content, weaponData, spriteData, texture);
		}
		
		public THHeatSeeker(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) :
			base(content, weaponData, spriteData, texture)
		{
			mFrameCount = 0;
		}

		/// <summary>
		/// This should emit the weapon and its associated data (sound, particles, etc)
		/// </summary>
		
		public override void Fire(THCharacter character, float angle)
		{
			base.Fire(character, angle);
		}

		/// <summary>
		/// mIsFiring is cleared on every call. Only a THTrace reads Fire input here, so any other
		/// character gets false back.
		/// </summary>
		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			mIsFiring = false;
			if (mEquipped)
			{
				if (canFire)
				{
					THTrace trace = character as THTrace;
					if (trace != null)
					{
						mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
						// The press itself is fired by the hero (mFiredWeaponThisFrame); holding
						// Fire fires again each time the cooldown allows.
						if (mIsFiring && !trace.mFiredWeaponThisFrame)
						{
							trace.FireWeapon();
						}
					}
				}
			}
			return mIsFiring;		
		}
		
		public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
		{
			// The opponent is looked up once, when the projectile is created, and passed into its
			// constructor.
			THCharacter opponent = character.GetTargetOpponent();
			return new THHeatSeekerProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned, opponent);
		}
	}
}
