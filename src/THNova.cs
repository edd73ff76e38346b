/*
 * Fires one projectile that can be burst early. A second fire while it is alive detonates it, and
 * expiry by age bursts it too. Each burst plays a sound and fires six shards from the projectile's
 * position using a shared shard weapon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	[THFactory(typeof(THNova))]
	class THNova : THWeapon
	{
		// General
		private THSoundEffect mBurstSound;
		private THWeapon mShardWeapon;
		
		public static void AddToFactory()
		{
			THWeaponFactory.AddDelegate("Nova", new THWeaponCreationDelegate(Create));
		}
		
		public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
		{
			return new THNova(content, weaponData, spriteData, texture);
		}
		
		public THNova(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) :
			base(content, weaponData, spriteData, texture)
        {
			mBurstSound = THGame.mGame.mAudio.CreateSoundEffect("NovaBurst", 4);
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
			// With no live projectile tracked this fires normally; otherwise the press detonates
			// and bursts the current projectile instead.
			if (mLastProjectile == null || mLastProjectile.IsDestroyed())
			{
				base.Fire(character, muzzleName, allegiance, angle);
				return;
			}
			
			mLastProjectile.Detonate(mLastProjectile.mPosition);
			Burst(mLastProjectile.mAllegiance);
		}

		public override void OnProjectileAgeDeath()
		{
			base.OnProjectileAgeDeath();

			Burst(mLastProjectile.mAllegiance);
		}

		internal void Burst(THAllegiance allegiance)
		{
			mBurstSound.Play();
			
			// The shard weapon is fetched from the factory on the first burst and then reused.
			if(mShardWeapon == null)
			{
				mShardWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("NovaShard");
			}
			
			// Six shards go out at 45-degree steps, skipping 90 and 270 degrees.
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(225));
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(180));
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(135));			
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(45));
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(0));
			mShardWeapon.Fire(null, mLastProjectile.mPosition, null, allegiance, MathHelper.ToRadians(-45));

			// Clearing the reference makes the next Fire launch a fresh projectile.
			mLastProjectile = null;
		}
	}
}
