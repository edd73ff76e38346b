/*
 * Drives a continuous flamethrower through a single particle spawner allocated at construction.
 * mGasLerp ramps up while fire is held and down after release, and it sets both the spawner's
 * emission scale and the looped sound's volume. The sound is paused and resumed only when the gas
 * crosses zero. Damage is computed from the spawner's buffer on every update.
 */
using WelveRex;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THFlameThrower : THWeapon
    {
        /// <summary>
        /// The ramp up is faster than the fade. At one elapsed frame per update, 0.15 reaches full
        /// after about 7 frames, while 0.05 takes 20 frames to fade out.
        /// </summary>
        const float ACCELERATION = 0.15f;
        const float DECELERATION = 0.05f;

        THParticleSpawner mCentralSpawner;
        THSoundEffect mFlameThrowerSound;
        bool mSoundPlaying;
        float mGasLerp;

        public THFlameThrower(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            // The sound is set to loop and paused up front, so later Resume calls continue it
            // rather than restarting it.
            mFlameThrowerSound = THGame.mGame.mAudio.mFlameThrowerSound;
            mFlameThrowerSound.SetLooped(true);
            mFlameThrowerSound.Pause();

            THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            mCentralSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("FlameThrower"), THGame.mGame.GetSpriteEffect());
        }

        // disable old way of firing
        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
        }

        /// <summary>
        /// Keeps updating after unequip until the gas has fully faded.
        /// </summary>
        public override bool RequiresUpdate()
        {
            if (IsEquipped())
            {
                return true;
            }

            if (mGasLerp > 0.0f)
            {
                return true;
            }

            return false;
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity,
            float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;

            mIsFiring = false;

            if (mEquipped)
            {
                if (canFire)
                {
                    mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
                }
            }

            if (mIsFiring)
            {
                mGasLerp += elapsedFrames * ACCELERATION;
            }
            else
            {
                mGasLerp -= elapsedFrames * DECELERATION;
            }
            mGasLerp = MathHelper.Clamp(mGasLerp, 0.0f, 1.0f);

            // adjust velocity to counter act the person shooting the weapon
            velocity.X *= 0.2f;
            // Only the velocity passed to the spawner is damped. When aiming exactly at PiOver2
            // while moving with positive Y, 75% of the vertical velocity is kept; otherwise both
            // axes keep 20%.
            if (velocity.Y > 0.0f && angle == MathHelper.PiOver2)
            {
                velocity.Y *= 0.75f;
            }
            else
            {
                velocity.Y *= 0.2f;
            }

            //
            // pass the spawner the updated information about where to spawn the particles
            //

            mCentralSpawner.SetPosition(smoothedPosition);
            // The spawner follows the smoothed position and angle, and its emission and extra
            // particle age and scale are refreshed every update.
            mCentralSpawner.SetVelocity(velocity);
            mCentralSpawner.SetRotation(smoothedAngle);
            mCentralSpawner.SetEmissionScale(mGasLerp);
            mCentralSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mCentralSpawner.SetAdditionalScale(GetParticleAdditionalScale());

            // mSoundPlaying records whether the sound is running, so Pause and Resume are called
            // only when that changes.
            if (mGasLerp == 0.0f && mSoundPlaying)
            {
                mFlameThrowerSound.Pause();
                mSoundPlaying = false;
            }
            else if (mGasLerp > 0.0f)
            {
                if (!mSoundPlaying)
                {
                    mFlameThrowerSound.Resume();
                    mSoundPlaying = true;
                }
                
                // A lerp from 0 to 1 returns mGasLerp unchanged, so the volume equals the gas
                // level.
                float gasLerp = MathHelper.Lerp(0.0f, 1.0f, mGasLerp);
                mFlameThrowerSound.SetVolume(gasLerp);
            }
            
            //
            // damage any enemies that are caught within FlameThrower's particle buffer
            //
            mCentralSpawner.GetBuffer().ComputeDamage(character, this, 1.0f);

            // Returns whether fire was held this frame, which is not the same as whether flames
            // are still visible.
            return mIsFiring;
        }
    }
}
