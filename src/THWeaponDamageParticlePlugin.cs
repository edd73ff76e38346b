/*
 * A particle plugin that hands damage work to its buffer on every update. It stores the weapon,
 * the attacking character and an age limit at construction, and passes all three to the buffer's
 * ComputeDamage.
 */
namespace WelveRex
{
    //=============================================================================
    // THWeaponDamageParticlePlugin
    //=============================================================================
    internal class THWeaponDamageParticlePlugin : THParticlePlugin
    {
        private THCharacter mCharacter;
        private THWeapon mWeapon;
        private float mDamageEndAge;

        //-----------------------------------------------------------------------------------
        public THWeaponDamageParticlePlugin(THWeapon weapon, THCharacter character, float damageEndAge)
        {
            mWeapon = weapon;
            mCharacter = character;
            mDamageEndAge = damageEndAge;
        }

        //-----------------------------------------------------------------------------------
        public override void Update(float elapsedFrames)
        {
            // The same weapon, character and age limit are passed on every frame. The buffer's
            // ComputeDamage does all particle checks.
            mBuffer.ComputeDamage(mCharacter, mWeapon, mDamageEndAge);
        }
    }
}
