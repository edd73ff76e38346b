/*
 * Drives a drone's drill effect as a particle ring and a looping sound, both scaled by a gas level
 * between 0 and 1. Update decides firing from the drone's fire action when equipped and allowed.
 * It raises the gas by 0.15 per elapsed frame while firing and lowers it by 0.05 otherwise. It
 * then moves the ring spawner with the drone and scales its emission and the sound volume by the
 * gas level. A particle plugin is attached to the spawner on the first firing frame, and
 * Deactivate cuts everything off at once instead of letting the gas decay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THDroneDrill))]
    internal class THDroneDrill : THWeapon
    {
        /// <summary>
        /// Gas rises from 0 to full in about 6.7 elapsed frames of firing and falls back to 0 in 20
        /// frames after release.
        /// </summary>
        const float ACCELERATION = 0.15f;
        const float DECELERATION = 0.05f;

        THSoundEffect mDroneDrillSound;
        THParticleSpawner mRingSpawner;
        bool mSoundPlaying = false;

        /// <summary>
        /// Set once the particle plugin has been attached, so it is added only once.
        /// </summary>
        bool mInitialized = false;

        /// <summary>
        /// Gas level scaling emission and volume; RequiresUpdate stays true while it is above zero,
        /// so the effect fades out after unequip.
        /// </summary>
        float mGasLerp = 0.0f;

        /// <summary>
        /// The sound is set to loop and left paused until the gas first rises; the ring spawner is
        /// built from the particle manager's "DroneDrill" spawner data.
        /// </summary>
        public THDroneDrill(ContentManager content,
                            THWeaponData weaponData,
                            THSpriteData spriteData,
                            Texture2D texture)
           : base(content, weaponData, spriteData, texture)
        {
            mDroneDrillSound = THGame.mGame.mAudio.mDroneDrillSound;
            mDroneDrillSound.SetLooped(true);
            mDroneDrillSound.Pause();

            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

            mRingSpawner = particleManager.AllocateSpawner(content,
                                                           particleManager.GetSpawnerData("DroneDrill"),
                                                           THGame.mGame.GetSpriteEffect());
        }

        public override void Fire(THCharacter character,
                                  string muzzleName,
                                  THAllegiance allegiance,
                                  float angle)
        {
            // drill doesn't use fire and recoil in the normal sense
        }

        public override bool RequiresUpdate()
        {
            return (IsEquipped() || mGasLerp > 0.0f);
        }

        /// <summary>
        /// Immediate stop: emission, firing, gas and sound are all cleared in one call.
        /// </summary>
        internal void Deactivate()
        {
            mRingSpawner.SetEmissionScale(0.0f);

            mIsFiring = false;
            mGasLerp = 0.0f;

            mDroneDrillSound.Pause();
            mSoundPlaying = false;
        }

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("DroneDrill",
                                        new THWeaponCreationDelegate(Create));
        }

        public static THWeapon Create(ContentManager content,
                                      THWeaponData weaponData,
                                      THSpriteData spriteData,
                                      Texture2D texture)
        {
            return new THDroneDrill(content, weaponData, spriteData, texture);
        }

        public override bool Update(float elapsedFrames,
                                    bool canFire,
                                    THCharacter character,
                                    Vector2 position,
                                    Vector2 smoothedPosition,
                                    Vector2 velocity,
                                    float angle,
                                    float smoothedAngle,
                                    SpriteEffects flip)
        {
            base.Update(elapsedFrames,
                        canFire,
                        character,
                        position,
                        smoothedPosition,
                        velocity,
                        angle,
                        smoothedAngle,
                        flip);

            THDrone drone = character as THDrone;

            // Firing is recomputed each frame and needs the weapon equipped, canFire, and the fire
            // action held on the drone's input.
            mIsFiring = false;
            if (mEquipped)
            {
                if (canFire)
                {
                    mIsFiring = drone.mInput.ActionDown(THInputActions.Fire);
                }
            }

            if (mIsFiring)
            {
                if (mInitialized == false)
                {
                    // The plugin receives this weapon, the drone and 0.75.
                    mRingSpawner.GetBuffer().AddPostUpdatePlugin(new THDroneDrillParticlePlugin(this,
                                                                                                drone,
                                                                                                0.75f));
                    mInitialized = true;
                }

                mGasLerp += elapsedFrames * ACCELERATION;
            }
            else
            {
                mGasLerp -= elapsedFrames * DECELERATION;
            }

            // clamp the lerp
            mGasLerp = MathHelper.Clamp(mGasLerp, 0.0f, 1.0f);

            // dampen directional velocity
            velocity.X = velocity.X * 0.2f;

            // velocity is a local copy, so damping only affects what the spawner inherits.
            // Vertical speed keeps three quarters when it is positive and the angle is exactly
            // π/2, and a fifth otherwise, e.g. (10, 10) at π/2 becomes (2, 7.5).
            if (velocity.Y > 0.0f &&
                angle == MathHelper.PiOver2)
            {
                velocity.Y = velocity.Y * 0.75f;
            }
            else
            {
                velocity.Y = velocity.Y * 0.2f;
            }

            // update emitter to follow character
            mRingSpawner.SetPosition(position);
            mRingSpawner.SetVelocity(velocity);
            mRingSpawner.SetRotation(angle);

            mRingSpawner.SetEmissionScale(mGasLerp);

            // Extra particle life and scale come from the weapon's own getters.
            mRingSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mRingSpawner.SetAdditionalScale(GetParticleAdditionalScale());

            // Clamping makes a fully decayed gas level exactly 0, which is when the sound pauses.
            if (mGasLerp == 0.0f && mSoundPlaying == true)
            {
                mDroneDrillSound.Pause();
                mSoundPlaying = false;
            }
            else if (mGasLerp > 0.0f)
            {
                if (mSoundPlaying == false)
                {
                    mDroneDrillSound.Resume();
                    mSoundPlaying = true;
                }

                // volume
                float droneDrillVolume = MathHelper.Lerp(0.0f, 1.0f, mGasLerp);
                mDroneDrillSound.SetVolume(droneDrillVolume);
            }

            return mIsFiring;
        }
    }
}
