/*
 * Registers a variant of the glitch ray weapon under the key "AddressDisruptor2". It keeps all of
 * THGlitchRay's firing, fading, sound and drawing behaviour but uses its own looping sound and its
 * own main, concentric-wave, outline and shadow particle data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
namespace WelveRex
{
    [THFactory(typeof(THAddressDisruptor))]
    class THAddressDisruptor : THGlitchRay
    {
        public static void AddToFactory()
        {
            // This is the factory key that builds this variant; the base class registers
            // "AddressDisruptor1" for the plain glitch ray.
            THWeaponFactory.AddDelegate("AddressDisruptor2", Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THAddressDisruptor(content, weaponData, spriteData, texture);
        }

        public THAddressDisruptor(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            // This runs after the base constructor has already taken, looped and paused the glitch
            // ray sound, so it replaces that sound and repeats the loop and pause setup on the new
            // one.
            mGlitchRaySound = THGame.mGame.mAudio.mAddressDisruptorSound;
            mGlitchRaySound.SetLooped(true);
            mGlitchRaySound.Pause();
        }

        /// <summary>
        /// The base constructor calls this virtually before this class's constructor body runs.
        /// Because of that, the spawners, and the muzzle flash tint read from mCentralSpawner,
        /// already use these data sets.
        /// </summary>
        public override void CreateSpawners(ContentManager content)
        {
            THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

            mDistortionSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunDistortion"), THGame.mGame.GetSpriteEffect());
            mDistortionSpawner2 = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunDistortion2"), THGame.mGame.GetSpriteEffect());
            mMainSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("AddressDisruptorMain"), THGame.GetGameplay().GetGridEffect());
            mCentralSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("AddressDisruptorConcentricWave"), THGame.mGame.GetSpriteEffect());
            mOutlineSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("AddressDisruptorOutline"), THGame.GetGameplay().GetGridEffect());
            mShadowSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("AddressDisruptorShadows"), THGame.GetGameplay().GetGridEffect());
        }
    }
}
