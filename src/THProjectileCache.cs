/*
 * Holds a fixed pool of projectiles for one weapon, sized by the weapon's max projectile count and
 * handed out round-robin. FireProjectile reuses the cursor slot only if it is destroyed; otherwise
 * it returns null without advancing, so callers must handle null.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THProjectileCache
    {
        THProjectile[] mProjectiles;
        int mNextIndex = 0;

        public THProjectileCache(THWeapon weapon) {
            THWeaponData projectileData = weapon.mWeaponData;
            mProjectiles = new THProjectile[projectileData.mMaxProjectiles];
            for (int i = 0; i < projectileData.mMaxProjectiles; i++) {
                mProjectiles[i] = new THProjectile(weapon);
                
            }
        }

        public THProjectile GetProjectileAtIndex(int index) {
            return mProjectiles[index];
        }

        public THProjectile FireProjectile(THCharacter character, THAllegiance allegiance, Vector2 position, float angle) {
            THProjectile retVal = null;
            if (mProjectiles[mNextIndex].IsDestroyed()) {
                retVal = mProjectiles[mNextIndex];
                // The cursor advances before Fire and wraps modulo the pool length, e.g. with 3
                // slots it goes 0, 1, 2, 0.
                mNextIndex = (mNextIndex + 1) % mProjectiles.Length;
                retVal.Fire(character, allegiance, position, angle);
                return retVal;
            } else return retVal;
            
        }
       


    }

}
