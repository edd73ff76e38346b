/*
 * Weapon whose projectiles periodically shed side shots. Each THVerticalSpreadProjectile counts
 * down FRAMES_PER_SHOT. When the count drops below zero, it fires the weapon's shard weapon twice
 * from its current position, at right angles to either side of its heading. THVerticalSpread
 * registers with the weapon factory under "VerticalSpread", creates these projectiles and loads
 * the shard weapon the first time Fire runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THVerticalSpreadProjectile : THProjectile
    {
        const float FRAMES_PER_SHOT = 15;

        float mFiringFrames = FRAMES_PER_SHOT;

        public THVerticalSpreadProjectile(THCharacter character, THAllegiance allegiance, THWeapon weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned)
            : base(character, allegiance, weapon, position, angle, tint, angleAligned)
        {
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);

            if (mIsAlive)
            {
                mFiringFrames -= elapsedFrames;
                // The comparison is strict and the count resets to a full 15, discarding
                // overshoot. At 1 elapsed frame per update, side shots fire every 16 updates.
                if (mFiringFrames < 0)
                {
                    // mWeapon is cast to THVerticalSpread, so this projectile must have been
                    // created by that weapon, as CreateProjectile does.
                    THWeapon bloom = ((THVerticalSpread)mWeapon).GetShardWeapon();
                    bloom.Fire(null, mPosition, null, mAllegiance, mAngle + MathHelper.PiOver2);
                    bloom.Fire(null, mPosition, null, mAllegiance, mAngle - MathHelper.PiOver2);

                    mFiringFrames = FRAMES_PER_SHOT;
                }
            }
        }
    }

    [THFactory( typeof( THVerticalSpread ) )]
    class THVerticalSpread : THWeapon
    {
        private THWeapon mShardWeapon;

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("VerticalSpread", Create);
        }

        public static THWeapon Create(
            ContentManager content,
            THWeaponData weaponData,
            THSpriteData spriteData,
            Texture2D texture)
        {
            return new THVerticalSpread(content, weaponData, spriteData, texture);
        }

        public THVerticalSpread(
            ContentManager content,
            THWeaponData weaponData,
            THSpriteData spriteData,
            Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
        }

        /// <summary>
        /// Returns null until Fire has run at least once.
        /// </summary>
        public THWeapon GetShardWeapon()
        {
            return mShardWeapon;
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            return new THVerticalSpreadProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned);
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            if (mShardWeapon == null)
            {
                // Loaded before base.Fire, so the shard weapon is already set when anything fired
                // by this call asks for it.
                mShardWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("VerticalSpreadShard");
            }

            base.Fire(character, muzzleName, allegiance, angle);
        }
    }
}
