/*
 * Drives a held-fire gas field. While the player holds Fire, a level mGasLerp rises; when they let
 * go, it falls. That level scales emission from two particle spawners, set the volume of a looping
 * sound and, through the distortion particles, decide where damage lands. RequiresUpdate keeps the
 * weapon updating after it is unequipped until the field has fully faded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THDistortionField : THWeapon
	{
		private const float ACCELERATION = 0.15f;

		private const float DECELERATION = 0.05f;

		private THSoundEffect mDistortionFieldSound;

		private THParticleSpawner mDistortionSpawner;

		private THParticleSpawner mRingSpawner;

		private bool mSoundPlaying;

		/// <summary>
		/// Field intensity from 0 to 1. It takes about 7 frames to reach full at 0.15 per frame and
		/// 20 frames to fade at 0.05 per frame.
		/// </summary>
		private float mGasLerp;

		public THDistortionField(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
		{
			this.mDistortionFieldSound = THGame.mGame.mAudio.mDistortionFieldSound;
			this.mDistortionFieldSound.SetLooped(true);
			// The shared looping sound starts paused; Update resumes and pauses it as the field
			// appears and fades.
			this.mDistortionFieldSound.Pause();
			THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
			this.mDistortionSpawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData("DistortionField"), THGame.mGame.GetSpriteEffect());
			this.mRingSpawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData("DistortionFieldCircle"), THGame.mGame.GetSpriteEffect());
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}

		public override bool RequiresUpdate()
		{
			return base.IsEquipped() || this.mGasLerp > 0f;
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);
			THTrace trace = character as THTrace;
			this.mIsFiring = false;
			if (this.mEquipped && canFire)
			{
				// Firing requires the weapon to be equipped, canFire and the character's Fire
				// input held. The character must then be a THTrace, since the cast gives null
				// otherwise.
				this.mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
			}
			if (this.mIsFiring)
			{
				this.mGasLerp += elapsedFrames * THDistortionField.ACCELERATION;
			}
			else
			{
				this.mGasLerp -= elapsedFrames * THDistortionField.DECELERATION;
			}
			this.mGasLerp = MathHelper.Clamp(this.mGasLerp, 0f, 1f);
			// The spawners get a damped copy of the character's velocity so particles drift only
			// slightly with it. Falling while aimed exactly straight down keeps 75% of the
			// vertical speed instead of 20%.
			velocity.X *= 0.2f;
			if (velocity.Y > 0f && angle == MathHelper.PiOver2)
			{
				velocity.Y *= 0.75f;
			}
			else
			{
				velocity.Y *= 0.2f;
			}
			this.mDistortionSpawner.SetPosition(position);
			this.mDistortionSpawner.SetVelocity(velocity);
			this.mDistortionSpawner.SetRotation(angle);
			this.mDistortionSpawner.SetEmissionScale(this.mGasLerp);
			this.mDistortionSpawner.SetAdditionalMaxAge(this.GetParticleAdditionalLifeSpan());
			this.mDistortionSpawner.SetAdditionalScale(this.GetParticleAdditionalScale());
			this.mRingSpawner.SetPosition(position);
			this.mRingSpawner.SetVelocity(velocity);
			this.mRingSpawner.SetRotation(angle);
			this.mRingSpawner.SetEmissionScale(this.mGasLerp);
			this.mRingSpawner.SetAdditionalMaxAge(this.GetParticleAdditionalLifeSpan());
			this.mRingSpawner.SetAdditionalScale(this.GetParticleAdditionalScale());
			// The sound pauses only on the frame the field reaches zero, and mSoundPlaying stops
			// Resume from being called every frame.
			if (this.mGasLerp == 0f && this.mSoundPlaying)
			{
				this.mDistortionFieldSound.Pause();
				this.mSoundPlaying = false;
			}
			else if (this.mGasLerp > 0f)
			{
				if (!this.mSoundPlaying)
				{
					this.mDistortionFieldSound.Resume();
					this.mSoundPlaying = true;
				}
				// Volume equals the field level, so it fades in and out with the particle
				// emission.
				float newVolume = MathHelper.Lerp(0f, 1f, this.mGasLerp);
				this.mDistortionFieldSound.SetVolume(newVolume);
			}
			// Damage is worked out from the particles of the distortion spawner only, not from the
			// ring spawner.
			this.mDistortionSpawner.GetBuffer().ComputeDamage(character, this, 0.6f);
			return this.mIsFiring;
		}
	}
}
