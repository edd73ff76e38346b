/*
 * Fires no projectiles; holding fire makes one particle spawner emit shards that stay tied to this
 * weapon. Each Update reads input, plays a sound on the press and then at a fixed cadence, and
 * moves the spawner to the weapon's position, angle and damped velocity. Emission is on while
 * firing and off otherwise, including on unequip. Updates continue while equipped or still firing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THShards : THWeapon
	{
		// Constants
		private const float FRAMES_PER_SOUND = 4f;
		
		// General
		private THSoundEffect mShardsSound;
		private THParticleSpawner mCentralSpawner;
		private float mSoundTicks;
		
		public THShards(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Microsoft.Xna.Framework.Graphics.Texture2D texture) :
            base(content, weaponData, spriteData, texture)
        {
			mShardsSound = THGame.mGame.mAudio.mShardsSound;
			
			THParticleManager pm = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
			mCentralSpawner = pm.AllocateSpawner(content, pm.GetSpawnerData("Shards"), THGame.mGame.GetSpriteEffect());
			THParticleBuffer buffer = mCentralSpawner.GetBuffer();
			// This plugin runs before each particle update and is given this weapon.
			buffer.AddPreUpdatePlugin(new THStickToTargetParticlePlugin(buffer, this));
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}

		public override bool RequiresUpdate()
		{
			return IsEquipped() || mIsFiring;
		}

		public override void Unequip()
		{
			base.Unequip();
			
			mCentralSpawner.SetEmissionScale(0f);
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition,
			Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			THTrace trace = character as THTrace;
			
			// Input
			bool oldIsFiring = mIsFiring;
			mIsFiring = false;
			if(mEquipped)
			{
				if(canFire)
				{
					mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
				}
			}

			// The sound plays on the press, then every 4 frames while held. Adding the period
			// rather than resetting keeps the cadence even when a frame overshoots.
			if (!oldIsFiring && mIsFiring)
			{
				mShardsSound.Play();
				mSoundTicks = FRAMES_PER_SOUND;
			}
			
			// The spawner inherits damped velocity: 20% on X, and 20% on Y except when moving with
			// positive Y while aimed exactly at π/2, where 75% is kept.
			velocity.X = velocity.X * 0.2f;
			if (velocity.Y > 0 && angle == MathHelper.PiOver2)
			{
				velocity.Y = velocity.Y * 0.75f;
			}
			else
			{
				velocity.Y = velocity.Y * 0.2f;
			}
			
			mCentralSpawner.SetPosition(position);
			mCentralSpawner.SetVelocity(velocity);
			mCentralSpawner.SetRotation(angle);
			
			if(mIsFiring)
			{
				mSoundTicks -= elapsedFrames;
				if(mSoundTicks <= 0f) 
				{
					mShardsSound.Play();
					mSoundTicks += FRAMES_PER_SOUND;
				}

				// While firing, full emission is used, with lifespan and scale extras taken from
				// the weapon.
				mCentralSpawner.SetEmissionScale(1f);
				mCentralSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
				mCentralSpawner.SetAdditionalScale(GetParticleAdditionalScale());
			}
			else
			{
				mCentralSpawner.SetEmissionScale(0f);
			}

			return mIsFiring;
		}
	}
}
