/*
 * Holds a fixed ring of projectiles made by the weapon, sized by its mMaxProjectiles, and fires
 * them in order. A slot is reused only once its projectile is destroyed; if the cursor slot is
 * still live, FireProjectile returns null without advancing.
 */
using Microsoft.Xna.Framework;
namespace WelveRex
{
	internal class THProjectileCache
	{
		private THProjectile[] mProjectiles;
		private int mNextIndex;
		public THProjectileCache(THWeapon weapon)
		{
			THWeaponData thWeaponData = weapon.mWeaponData;
			this.mProjectiles = new THProjectile[thWeaponData.mMaxProjectiles];
			for (int i = 0; i < thWeaponData.mMaxProjectiles; i++)
			{
				this.mProjectiles[i] = weapon.CreateProjectile();
			}
		}
		/// <summary>
		/// Direct access by index, separate from the firing cursor.
		/// </summary>
		public THProjectile GetProjectileAtIndex(int index)
		{
			return this.mProjectiles[index];
		}
		public THProjectile FireProjectile(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
		{
			THProjectile thProjectile = null;
			if (this.mProjectiles[this.mNextIndex].IsDestroyed())
			{
				thProjectile = this.mProjectiles[this.mNextIndex];
				this.mNextIndex = (this.mNextIndex + 1) % this.mProjectiles.Length;
				thProjectile.Fire(character, allegiance, position, angle);
				return thProjectile;
			}
			return thProjectile;
		}
	}
}
