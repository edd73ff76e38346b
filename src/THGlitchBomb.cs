using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Address bomb tool. Each use spends one glitch bomb from the save (THGlitchBombDrop refills
    /// them) and bursts "GlitchBomb" particles around the user for the projectile lifespan; every
    /// live particle glitches the creatures and tiles it touches. The particles are drawn with the
    /// gameplay's clone of the randomized grid effect, so the bomb has its own grid settings.
    /// </summary>
    class THGlitchBomb : THWeapon
    {
        THParticleSpawner mSpawner;
        float mBlastFrames;

        public THGlitchBomb(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            mSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchBomb"), THGame.GetGameplay().GetGlitchBombEffect());
        }

        /// <summary>
        /// Needs a bomb in the save and no blast still running.
        /// </summary>
        public override bool CanFire()
        {
            return mBlastFrames <= 0.0f && THGame.mGame.GetCurrentSave().GetGlitchBombs() > 0;
        }

        /// <summary>
        /// Keeps updating after unequip while the blast's particles can still do damage.
        /// </summary>
        public override bool RequiresUpdate()
        {
            return IsEquipped() || mBlastFrames > 0.0f || mSpawner.GetBuffer().GetAliveCount() > 0;
        }

        public override void Fire(THCharacter character, THBaseSprite weaponSprite, Vector2 position, string muzzleName, THAllegiance allegiance, float angle)
        {
            if (!CanFire())
            {
                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                return;
            }

            THGame.mGame.GetCurrentSave().SubtractGlitchBombs(1);

            if (mFireSoundEffect != null)
            {
                mFireSoundEffect.Play();
            }

            if (character != null)
            {
                position = character.GetWorldCollisionBounds().mCenter;
            }
            THGame.GetGameplay().GetEffectsManager().StartExplosion(GetImpactName(), position, this, character);

            mSpawner.SetPosition(position);
            mSpawner.SetVelocity(Vector2.Zero);
            mSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mSpawner.SetEmissionScale(1.0f);
            // A lifespan under one frame still emits for one frame.
            mBlastFrames = Math.Max(GetProjectileLifeSpan(), 1.0f);
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            if (mBlastFrames > 0.0f)
            {
                mBlastFrames -= elapsedFrames;
                if (mBlastFrames <= 0.0f)
                {
                    mSpawner.SetEmissionScale(0.0f);
                }
            }

            // Every live particle damages, for its whole life.
            mSpawner.GetBuffer().ComputeDamage(character, this, 1.0f);

            mIsFiring = mBlastFrames > 0.0f;
            return mIsFiring;
        }
    }
}
