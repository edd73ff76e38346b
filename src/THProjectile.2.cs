/*
 * Weapons and their projectiles, each driven by its Update with the Fire input from a THTrace.
 * Scythe shots slow along their path and replay the fire sound every 20 frames. Shards spray
 * particles from one spawner for as long as Fire is held. Swim fires once per cooldown while Fire
 * is held, and its shots wobble at random, with a narrow wobble on every third shot. Tethered
 * Charge grows a laser on a press and retracts it after release. A progress value from 0 to 1 sets
 * the laser's length, the size of the spheres at its end and the sound's pitch, and that sphere
 * deals area damage and collects consumables.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THScytheProjectile : THProjectile
	{
		/// <summary>
		/// Frames left until the next whoosh.
		/// </summary>
		private float	mFrameCount;

		private const float ACCELERATION = 0.085f;
		private const float FRAMES_PER_WHOOSH = 20;
		public THScytheProjectile(THWeapon weapon)
			: base(weapon)
		{
		}
		public override void	Fire(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
		{
			base.Fire(character, allegiance, position, angle);

			// Set against the launch direction with a length of 0.085, so it acts to slow the shot
			// along its path.
			SetAcceleration(-(Vector2.Normalize(mVelocity) * ACCELERATION));

			// The first whoosh comes 20 frames after launch.
			mFrameCount = FRAMES_PER_WHOOSH;
		}
		public override void	Update(float elapsedFrames)
		{
			// The base update runs first, so a shot that dies during it plays no further whoosh.
			base.Update(elapsedFrames);

			if(mIsAlive)
			{
				mFrameCount -= elapsedFrames;
				if(mFrameCount <= 0)
				{
					mWeapon.GetFireSoundEffect().Play(-0.5f);

					// Reset to the full 20 rather than added to, so any overshoot is dropped.
					mFrameCount = FRAMES_PER_WHOOSH;
				}
			}
		}
	}

    class THScythe : THWeapon
    {
        public THScythe(Microsoft.Xna.Framework.Content.ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture) { }

        public override THProjectile CreateProjectile()
        {
            return new THScytheProjectile(this);
        }
    }

    /// <summary>
    /// Fire is empty: this weapon makes no projectiles and works only through the particle
    /// spawner's emission scale.
    /// </summary>
    class THShards : THWeapon
    {
        private THSoundEffect mShardsSound;
        private const float FRAMES_PER_SOUND = 4f;

        THParticleSpawner mCentralSpawner;
        float mSoundTicks = 0f;

        public THShards(Microsoft.Xna.Framework.Content.ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
        {
            mShardsSound = THGame.mGame.mAudio.mShardsSound;


            var manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

            // One spawner for each weapon instance. Its buffer gets a pre-update plugin that is
            // handed this weapon.
            mCentralSpawner = manager.AllocateSpawner(content, manager.GetSpawnerData("Shards"), THGame.mGame.GetSpriteEffect());


            THParticleBuffer buffer = mCentralSpawner.GetBuffer();

            buffer.AddPreUpdatePlugin(new THStickToTargetParticlePlugin(buffer, this));
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle) { }

        /// <summary>
        /// Keeps updating while mIsFiring is still true, so the update that finds the weapon
        /// unequipped can clear it and stop emission.
        /// </summary>
        public override bool RequiresUpdate()
        {
            return (IsEquipped() || mIsFiring);
        }
        public override void Unequip()
        {
            base.Unequip();
            // Emission stops at once on unequip, without waiting for the next Update.
            mCentralSpawner.SetEmissionScale(0);
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            // Update the fire sound effects.  They're not looped; so just see where we are.
            var trace = character as THTrace;

            // Kept so that the first frame of a hold can be told apart from the frames after it.
            bool wasFiring = mIsFiring;

            mIsFiring = false;
            if (mEquipped && canFire)
            {
                // ActionDown is a held check, so firing lasts as long as Fire stays held.
                mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
            }

            if (!wasFiring && mIsFiring)
            {
                mShardsSound.Play();
                mSoundTicks = FRAMES_PER_SOUND;
            }

            // Damp the velocity.  Otherwise, it builds up to eject the shards when the character.
            // Halt completely when we're completely vertical (what you would expect).
            velocity.X *= 0.2f;
            // The velocity is a copy of a struct, so the damping only changes what the spawner
            // receives. For example, falling at Y 4 straight down gives 3; at any other angle it
            // gives 0.8.
            if (velocity.Y > 0 && angle == MathHelper.PiOver2)
            {
                velocity.Y *= 0.75f;
            }
            else
            {
                velocity.Y *= 0.2f;
            }

            // The spawner follows the position and angle without smoothing on every update, even
            // when not firing.
            mCentralSpawner.SetPosition(position);
            mCentralSpawner.SetVelocity(velocity);
            mCentralSpawner.SetRotation(angle);
            if (mIsFiring)
            {
                mSoundTicks -= elapsedFrames;                
                if (mSoundTicks <= 0f)                
                {
                    mShardsSound.Play();
                    // Adding keeps the overshoot. For example, a countdown at 0.5 with
                    // elapsedFrames 1.5 goes to -1.0, plays, and then becomes 3.0, so over time
                    // the sound keeps a 4-frame spacing.
                    mSoundTicks += FRAMES_PER_SOUND;
                }

                mCentralSpawner.SetEmissionScale(1.0f);
                // Read on every firing frame, so changes to lifespan or scale apply during a hold.
                mCentralSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
                mCentralSpawner.SetAdditionalScale(GetParticleAdditionalScale());
            }
            else
            {
                mCentralSpawner.SetEmissionScale(0.0f);
            }

            return mIsFiring;
        }
    }

	class THSwimProjectile : THProjectile
	{
		private float	mRandomizeFrames;
		private float	mEnvelopeFrames;

		private const float RANDOMIZE_FRAMES = 1;
		private const float RANDOMIZE_ENVELOPE_FRAMES = 3;
		/// <summary>
		/// Full width of the random turn range in radians, centred on zero.
		/// </summary>
		public const float RANDOMIZE_ANGLE = 1.7951958f;
		private float	mRandomizeAngle = RANDOMIZE_ANGLE;

		private float mRandomizeMultiplier = 1f;

		public THSwimProjectile(THWeapon weapon, float randomizeMultiplier)
			: base(weapon)
		{
			mRandomizeFrames = RANDOMIZE_FRAMES;
			mRandomizeMultiplier = randomizeMultiplier;
		}
		public override void Fire(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
		{
			base.Fire(character, allegiance, position, angle);

			// Shot counts 0, 3, 6 and so on get a tenth of the spread. The first shot of a burst
			// sees count 0, so it wobbles least.
			mRandomizeAngle = RANDOMIZE_ANGLE*mRandomizeMultiplier;

			if(((THSwim)mWeapon).GetShotCount() % 3 == 0) 
				mRandomizeAngle *= 0.1f;
		}

		public override void Update(float elapsedFrames)
		{
			base.Update(elapsedFrames);

			if(mIsAlive)
			{
				mEnvelopeFrames += elapsedFrames;
				// With one frame per update the envelope goes 1/3, 2/3 and then stays at 1, so the
				// wobble eases in over the first three frames.
				mEnvelopeFrames = Math.Min(mEnvelopeFrames, RANDOMIZE_ENVELOPE_FRAMES);
				
				mRandomizeFrames -= elapsedFrames;
				if(mRandomizeFrames <= 0)
				{
					// The draw is uniform within plus or minus half the spread and comes from the
					// firing character's random generator.
					float angle = MathHelper.Lerp(-mRandomizeAngle*0.5f, mRandomizeAngle*0.5f, (float)mCharacter.GetRandom().NextDouble());
					float envelope = mEnvelopeFrames / RANDOMIZE_ENVELOPE_FRAMES;

					Matrix rotMat = Matrix.CreateRotationZ(angle * envelope);
					mVelocity = Vector2.Transform(mVelocity, rotMat);

					// Reset rather than added to, so a turn happens on each update on which the
					// countdown has reached zero.
					mRandomizeFrames = RANDOMIZE_FRAMES;
				}
			}
		}
	}

	[THFactory(typeof(THSwim))]
	class THSwim : THWeapon
	{
		/// <summary>
		/// Registers Create with the weapon factory under the key "Swim".
		/// </summary>
		public static void AddToFactory()
		{
			THWeaponFactory.AddDelegate("Swim", Create);
		}
		public static THWeapon Create(Microsoft.Xna.Framework.Content.ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
		{
			return new THSwim(content, weaponData, spriteData, texture);
		}

		/// <summary>
		/// Cooldown countdown. At 0, the next firing update shoots at once.
		/// </summary>
		private float	mFrameCount;
		private int		mShotCount;

		public THSwim(Microsoft.Xna.Framework.Content.ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
		{
			mFrameCount = 0;
		}

		public override THProjectile CreateProjectile()
		{
			return new THSwimProjectile(this, 1f);
		}
		/// <summary>
		/// Empty: shots are fired only from Update.
		/// </summary>
		public override void	Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}
		public virtual int		GetShotCount() { return mShotCount; }

		public override bool	Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			THTrace trace = character as THTrace;
			mIsFiring = false;
			if (mEquipped && canFire)
			{
				mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
			}

			if(mIsFiring)
			{
				// The cooldown carries over. With a cooldown of 6 and one frame per update, shots
				// land on updates 1, 6, 12 and 18.
				mFrameCount -= elapsedFrames;
				if(mFrameCount <= 0)
				{
					// The allegiance comes from the character, not from any caller.
					base.Fire(character, "Muzzle0", character.GetAllegiance(), angle);
					mFrameCount += GetCoolDown();

					// Incremented after base.Fire, so while that call runs, GetShotCount returns
					// the number of earlier shots in this burst.
					mShotCount++;
				}
			}
			else
			{
				// Releasing Fire resets both, so the next press fires at once and the
				// every-third-shot pattern starts again.
				mFrameCount = 0;
				mShotCount = 0;
			}

			return mIsFiring;
		}
	}

    class THTetheredCharge : THWeapon
    {
        public THSprite mCenterSprite;
        public THSprite mOuterSprite;
        public THLaser mLaser;
        /// <summary>
        /// At 0.1 per frame, the laser extends fully in 10 frames and retracts in 10.
        /// </summary>
        private const float ACCELERATION = 0.1f;
        private const float DEELERATION = 0.1f;
        private const float LASER_START_SCROLL_RATE = 4;
        /// <summary>
        /// The start and end rates are equal, so the scroll rate stays at 4.
        /// </summary>
        private const float LASER_END_SCROLL_RATE = 4;
        private const float LASER_START_BASE_SCALE = 1f;
        private const float LASER_END_BASE_SCALE = 0.4f;
        private const float LASER_LERP_POWER = 8;
        private const float PUSHBACK_MULTIPLIER = 0.25f;
        /// <summary>
        /// The largest sphere scale grows by 0.01 for each size node. For example, 5 nodes give
        /// 0.8, and at progress 0.5 the scale is lerp(0.25, 0.8, 0.5) = 0.525.
        /// </summary>
        private const float MAX_SCALE = 0.75f;
        private const float MIN_SCALE = 0.25f;
        private const float SCALE_PER_LEVEL = 0.01f;
        private float mLaserLerp = 0f;
        private float mPitch = 0f;
        private Vector2 mMuzzlePos = Vector2.Zero;
        /// <summary>
        /// Halo spin speed. The direction follows the character's facing.
        /// </summary>
        const float RADIANS_PER_FRAME = 0.2f;
        private float mRotation = 0f;
        bool mExpanding = false;


        public THTetheredCharge(Microsoft.Xna.Framework.Content.ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Microsoft.Xna.Framework.Graphics.Texture2D texture) : base(content, weaponData, spriteData, texture) 
        {
            Microsoft.Xna.Framework.Graphics.Texture2D laserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());
            // The laser starts hidden, with no impact and its own damage switched off; the hits
            // come from the area check in UpdateLaser.
            mLaser = new THLaser(this, content, laserTexture, 1, spriteData, texture, this.GetImpactName());
            mLaser.SetVisible(false);
            mLaser.ShowImpact(false);
            mLaser.ToggleDamage(false);
            mLaser.SetRenderType(THRenderType.Alpha);

            // Create Center Bullet
            mCenterSprite = new THSprite(spriteData, texture);
            mCenterSprite.PlayAnimation("TetheredChargeCenter", true);
            mCenterSprite.SetTint(new Microsoft.Xna.Framework.Color(97, 0, 255));
            mCenterSprite.SetVisible(false);
            mCenterSprite.SetScale(new Vector2(0.5f, 0.5f));

            // Create OuterBullet
            mOuterSprite = new THSprite(spriteData, texture);
            mOuterSprite.PlayAnimation("TetheredChargeOuter", true);
            mOuterSprite.SetTint(new Microsoft.Xna.Framework.Color(221, 35, 255));
            mOuterSprite.SetVisible(false);
            mOuterSprite.SetScale(new Vector2(0.5f, 0.5f));
        }


        public override void Shutdown()
        {
            mLaser.Shutdown();
            base.Shutdown();
        }

        public override void	Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle) {}


        /// <summary>
        /// Keeps updating after unequip until the laser has fully retracted.
        /// </summary>
        public override bool RequiresUpdate()
        {
            return (IsEquipped() || mLaserLerp > 0);
        }
        public override void Unequip()
        {
            base.Unequip();
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;
            // ActionDepressed catches only a fresh press, and only while not firing. A new charge
            // can start only after the last one has retracted to 0.
            if (mEquipped && canFire && !mIsFiring)
            {
                mIsFiring = trace.mInput.ActionDepressed(THInputActions.Fire);
                if (mIsFiring)
                {
                    mExpanding = true;
                    mFireSoundEffect.Play();
                }
            }
            mMuzzlePos = position;

            if (mExpanding)
            {
                // Once expansion stops, holding Fire cannot resume it. For example, a press held
                // for 3 frames reaches 0.3; on release it falls through 0.2, 0.1 and 0.
                if (mLaserLerp >= 1 || trace.mInput.ActionUp(THInputActions.Fire))
                { mExpanding = false; }
            }
             
            if (mExpanding) 
            {
                mLaserLerp += elapsedFrames * ACCELERATION;
            }
            else
            {
                mLaserLerp -= elapsedFrames * DEELERATION;
            }

            // If display or no angle change should occur, then this should not be a problem.
            float moveAngle = 0.0f;

            // Clamping keeps the value in 0 to 1, so an overshoot at full length or below zero on
            // retraction is removed.
            mLaserLerp = MathHelper.Clamp(mLaserLerp, 0, 1);
            if (mLaserLerp > 0f)
            {
                mLaser.SetVisible(true);
                mCenterSprite.SetVisible(true);
                mOuterSprite.SetVisible(true);
                
                float maxScale = MAX_SCALE + (THGame.mGame.GetCurrentSave().GetNumSizeNodes() * SCALE_PER_LEVEL);

                // Scale the spheres, appropriately.
                float newScale = MathHelper.Lerp(MIN_SCALE, maxScale, mLaserLerp);

                mCenterSprite.SetScale(new Vector2(newScale, newScale));
                mOuterSprite.SetScale(new Vector2(newScale, newScale));

                // Rotate the halo.
                if (character.GetFacing() == THFacingDirs.Right) mRotation += RADIANS_PER_FRAME * elapsedFrames;
                else mRotation -= RADIANS_PER_FRAME * elapsedFrames;
                mOuterSprite.SetAngle(mRotation);

                // The laser follows the smoothed muzzle position and angle, so the laser and the
                // spheres move smoothly.
                UpdateLaser(elapsedFrames, smoothedPosition, smoothedAngle + moveAngle, character);

                // Update the firing sound, accordingly.
                mPitch = MathHelper.Lerp(0f, -0.5f, mLaserLerp);
                mFireSoundEffect.SetPitch(mPitch);
            }
            else
            {
                // Firing ends only here, when the value reaches 0.
                mIsFiring = false;
                mLaser.SetVisible(false);
                mCenterSprite.SetVisible(false);
                mOuterSprite.SetVisible(false);
            }


            return mIsFiring;
        }

        /// <summary>
        /// This is the laser's end, where both spheres are placed.
        /// </summary>
        public Vector2 GetChargePos()
        {
            return mLaser.GetEndPos();
        }


        
        public override void TryToAcquireConsumable(THConsumableItem consumable)
        {
            // Only while firing. Whatever the outer sphere touches is acquired for the gameplay's
            // Trace.
            if (mIsFiring)
            {
                RectangleF itemBounds = consumable.GetWorldCollisionBounds().CreateBoundingRect();
                RectangleF laserBounds = mOuterSprite.GetWorldCollisionBounds().CreateBoundingRect();
                
                if(itemBounds.Intersects(laserBounds))
                { 
                    consumable.OnAcquire(THGame.GetGameplay().GetTrace());
                }
            }
        }

        internal void UpdateLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
        {
            Matrix mat = Matrix.CreateRotationZ(muzzleAngle);
            float l = this.mLaserLerp;

            float scrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, l);
            float baseScale = SCALE_PER_LEVEL;
            float endScale;

            if (mLaserLerp > 0f)
            {
                // For example, with a length of 100 at progress 0.5, the end is lerp(0.01, 100,
                // 0.5) = 50.005 along the muzzle angle.
                endScale = MathHelper.Lerp(baseScale, this.GetLength(), this.mLaserLerp);
            }
            else
            {
                endScale = this.GetLength();
            }

            Vector2 offsetVector = Vector2.Zero;
            offsetVector.X += endScale;

            // Perform the update.
            mLaser.SetStartPos(muzzlePos);

            // The length is set along x and then rotated by the muzzle angle, so at angle 0 the
            // end is straight to the right of the muzzle.
            mLaser.SetEndPos(muzzlePos + Vector2.Transform(offsetVector, mat));
            mLaser.SetScrollRate(scrollRate);
            mLaser.SetWidth(LASER_START_BASE_SCALE);

        
            mLaser.Update(elapsedFrames, character);

            this.mCenterSprite.Update(elapsedFrames);
            this.mCenterSprite.SetPosition(mLaser.GetEndPos());
            this.mOuterSprite.Update(elapsedFrames);
            this.mOuterSprite.SetPosition(mLaser.GetEndPos());

            // Uses the outer sphere's bounds after it has moved to the end this frame, so the
            // damage and the tile skewering hit where it is drawn.
            THCollidable myArea = mOuterSprite.GetWorldCollisionBounds();
            this.ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), myArea);
            this.SkewerTilesInBounds(myArea);
        }

        /// <summary>
        /// The laser is drawn first, then the additive outer sphere, then the centre sphere on top.
        /// The effect's technique is reset to default afterwards.
        /// </summary>
        public override void	DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            // Draw the laser first; then the spheres on top on top.

            // Draw the Laser Cylinder.
            mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);

            // Draw the additive outer sphere.
            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());
            {
                mOuterSprite.Draw(spriteBatch);
            }
            spriteBatch.End();

            // Draw the non-additive Spheres on top of it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());
            {
                mCenterSprite.Draw(spriteBatch);
            }
            spriteBatch.End();
            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DefaultTechnique"];
        }
    }
}
