/*
 * Implements a hold-to-fire beam weapon whose intensity ramps between 0 and 1 instead of switching
 * on and off. Each Update reads the fire input, moves mGlitchLerp up or down, and pushes position,
 * half the carrier's velocity, rotation and that intensity into six particle spawners. The same
 * value drives the muzzle flash alpha, the looping sound volume and whether the HUD glitch ray
 * panel is shown. Damage is computed from the central spawner's particle buffer on every update.
 * RequiresUpdate keeps updates coming after unequipping until the fade reaches zero, so the sound
 * and HUD are shut off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
namespace WelveRex
{
    [THFactory(typeof(THGlitchRay))]
    class THGlitchRay : THWeapon
    {
        public THSprite mMuzzleFlashSprite;
        /// <summary>
        /// These are the per-frame changes to mGlitchLerp. At one frame per update, holding fire
        /// takes 1/0.15, about 7 updates, to go from 0 to full; releasing takes 1/0.05 = 20 updates
        /// to fade out.
        /// </summary>
        private const float ACCELERATION = 0.15f;
        private const float DECELERATION = 0.05f;
        protected THSoundEffect mGlitchRaySound;

        protected THParticleSpawner mMainSpawner;
        protected THParticleSpawner mCentralSpawner;
        protected THParticleSpawner mDistortionSpawner;
        protected THParticleSpawner mDistortionSpawner2;
        protected THParticleSpawner mOutlineSpawner;
        protected THParticleSpawner mShadowSpawner;

        /// <summary>
        /// True between the Resume and Pause calls, so the sound pause and HUD hide happen once per
        /// transition rather than every frame.
        /// </summary>
        private bool mSoundPlaying;
        /// <summary>
        /// Beam intensity, clamped to 0..1 on each update.
        /// </summary>
        private float mGlitchLerp;

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("AddressDisruptor1", Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THGlitchRay(content, weaponData, spriteData, texture);
        }

        public THGlitchRay(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            mGlitchRaySound = THGame.mGame.mAudio.mGlitchRaySound;
            mGlitchRaySound.SetLooped(true);
            mGlitchRaySound.Pause();
            
            // Must come before the muzzle flash setup, which reads its tint from mCentralSpawner.
            CreateSpawners(content);

            mMuzzleFlashSprite = new THSprite(mSpriteData, mSpriteTexture);
            mMuzzleFlashSprite.PlayAnimation(GetMeleeAnimation(), true);
            mMuzzleFlashSprite.SetVisible(false);
            mMuzzleFlashSprite.SetPaused(false);
            mMuzzleFlashSprite.SetTint(mCentralSpawner.GetSpawnerData().mColor);
        }

        /// <summary>
        /// Allocates six spawners from the gameplay particle manager. The distortion and
        /// concentric-wave spawners use the sprite effect; the main, outline and shadow spawners
        /// use the grid effect. Subclasses override this to swap spawner data, and it runs during
        /// base construction.
        /// </summary>
        public virtual void CreateSpawners(ContentManager content)
        {
            THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

            mDistortionSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunDistortion"), THGame.mGame.GetSpriteEffect());
            mDistortionSpawner2 = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunDistortion2"), THGame.mGame.GetSpriteEffect());
            mMainSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunMain"), THGame.GetGameplay().GetGridEffect());
            mCentralSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GlitchGunConcentricWave"), THGame.mGame.GetSpriteEffect());
            mOutlineSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GridOutline"), THGame.GetGameplay().GetGridEffect());
            mShadowSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("GridShadows"), THGame.GetGameplay().GetGridEffect());
        }

        public override bool RequiresUpdate()
        {
            // Stays true after unequipping while mGlitchLerp is still above zero, so Update can
            // finish the fade, pause the sound and hide the HUD.
            return IsEquipped() || mGlitchLerp > 0.0f;
        }

        /// <summary>
        /// Firing is driven by polling input in Update, not through this call.
        /// </summary>
        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;

            // Reset every frame; it can only become true while firing is allowed and the weapon is
            // equipped, so unequipping or a blocked frame starts the fade.
            mIsFiring = false;
            if (canFire && IsEquipped())
            {
                mIsFiring = trace.mInput.ActionDown(THInputActions.AddressDisruptor);
            } 
            
            if (mIsFiring)
            {
                mGlitchLerp += elapsedFrames * ACCELERATION;
            }
            else
            {
                mGlitchLerp -= elapsedFrames * DECELERATION;
            }

            // For example, at 0.95 with one held frame the sum is 1.1 and is clamped to 1. At 0.03
            // after release it would drop to -0.02 and is clamped to 0, which the exact-zero test
            // below relies on.
            mGlitchLerp = MathHelper.Clamp(mGlitchLerp, 0.0f, 1.0f);

            // Vector2 is a value type, so halving it here only changes what the spawners inherit,
            // not the caller's velocity.
            velocity *= 0.5f;

            // All six spawners get the same smoothed pose, halved velocity and intensity-based
            // emission scale, plus the weapon's additional particle life span and scale.
            mShadowSpawner.SetPosition(smoothedPosition);
            mShadowSpawner.SetVelocity(velocity);
            mShadowSpawner.SetRotation(smoothedAngle);
            mShadowSpawner.SetEmissionScale(mGlitchLerp);
            mShadowSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mShadowSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mCentralSpawner.SetPosition(smoothedPosition);
            mCentralSpawner.SetVelocity(velocity);
            mCentralSpawner.SetRotation(smoothedAngle);
            mCentralSpawner.SetEmissionScale(mGlitchLerp);
            mCentralSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mCentralSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mMainSpawner.SetPosition(smoothedPosition);
            mMainSpawner.SetVelocity(velocity);
            mMainSpawner.SetRotation(smoothedAngle);
            mMainSpawner.SetEmissionScale(mGlitchLerp);
            mMainSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mMainSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mOutlineSpawner.SetPosition(smoothedPosition);
            mOutlineSpawner.SetVelocity(velocity);
            mOutlineSpawner.SetRotation(smoothedAngle);
            mOutlineSpawner.SetEmissionScale(mGlitchLerp);
            mOutlineSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mOutlineSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mDistortionSpawner.SetPosition(smoothedPosition);
            mDistortionSpawner.SetVelocity(velocity);
            mDistortionSpawner.SetRotation(smoothedAngle);
            mDistortionSpawner.SetEmissionScale(mGlitchLerp);
            mDistortionSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mDistortionSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            mDistortionSpawner2.SetPosition(smoothedPosition);
            mDistortionSpawner2.SetVelocity(velocity);
            mDistortionSpawner2.SetRotation(smoothedAngle);
            mDistortionSpawner2.SetEmissionScale(mGlitchLerp);
            mDistortionSpawner2.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mDistortionSpawner2.SetAdditionalScale(GetParticleAdditionalScale());

            // Shuts off the sound, muzzle flash and HUD only on the frame the fade reaches zero,
            // guarded by mSoundPlaying.
            if (mGlitchLerp == 0.0f)
            {
                if (mSoundPlaying)
                {
                    mGlitchRaySound.Pause();
                    mSoundPlaying = false;
                    mMuzzleFlashSprite.SetVisible(false);

                    THGame.GetGameplay().GetHUD().GetGlitchRayUI().Hide();
                }
            }
            else if (mGlitchLerp > 0.0f)
            {
                // Show is called on every frame while intensity is above zero; Resume is called
                // only on the first such frame.
                THGame.GetGameplay().GetHUD().GetGlitchRayUI().Show();

                if (!mSoundPlaying)
                {
                    mGlitchRaySound.Resume();
                    mSoundPlaying = true;
                }

                Vector4 color = mCentralSpawner.GetSpawnerData().mColor;
                // Fades the flash with the beam: an alpha of 1 at intensity 0.5 becomes 0.5.
                color.W *= mGlitchLerp;
                mMuzzleFlashSprite.SetTint(color);
                mMuzzleFlashSprite.SetVisible(true);
                mMuzzleFlashSprite.SetPosition(position);
                mMuzzleFlashSprite.SetAngle(angle);
                mMuzzleFlashSprite.SetFlip(flip);
                mMuzzleFlashSprite.Update(elapsedFrames);

                // A lerp from 0 to 1 returns mGlitchLerp unchanged, so the volume equals the
                // intensity.
                float percent = MathHelper.Lerp(0.0f, 1.0f, mGlitchLerp);
                mGlitchRaySound.SetVolume(percent);
            }

            // Runs on every update, firing or not, and passes 0.75 through to the buffer.
            mCentralSpawner.GetBuffer().ComputeDamage(character, this, 0.75f);

            // Tells the caller whether the fire input was held this frame.
            return mIsFiring;
        }

        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            // Drawn with additive blending and point sampling, and only while intensity is above
            // zero, which matches when Update keeps the sprite visible.
            if (mGlitchLerp > 0.0f)
            {
                Effect spriteEffect = THGame.mGame.GetSpriteEffect();

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);

                mMuzzleFlashSprite.Draw(spriteBatch);

                spriteBatch.End();
            }
        }
    }
}
