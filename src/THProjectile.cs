/*
 * A weapon's projectile that moves each frame under its own acceleration, collides with tiles and
 * damageable flagged tiles, damages characters, and explodes or dies. The weapon-only constructor
 * builds the sprite but leaves the projectile dead, so it must go through Fire or the full
 * constructor, which both reach Launch, before Update does anything. Update ages it, integrates
 * velocity with a speed cap, resolves tile collisions, then picks the next velocity (pass through,
 * reflect or stop), tests screen and room bounds, applies character damage and decides on
 * detonation. Draw sets mRenderedOnce, and ShouldRemove needs that flag as well as death, so a
 * projectile killed before its first draw is still drawn once.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THProjectile
	{
		/// <summary>
		/// Only the default until Launch overwrites it with the shooter's allegiance.
		/// </summary>
		public THAllegiance		mAllegiance		= THAllegiance.FRIEND;
		public THWeapon			mWeapon;
		public THCharacter				mCharacter;
		public Vector2			mPosition;
		public Vector2			mVelocity;
		/// <summary>
		/// The constructor fills Y from the weapon's gravity; SetAcceleration replaces the whole
		/// vector.
		/// </summary>
		public Vector2			mAcceleration	= Vector2.Zero;
		protected float			mAngle;
		/// <summary>
		/// Counted in elapsed frames and compared with the weapon's lifespan; Launch resets it so a
		/// projectile can be fired again.
		/// </summary>
		private float			mAge;
		protected THSprite		mSprite;

		protected bool	mIsAlive;
		/// <summary>
		/// Until the first Draw this stays false, and Update passes that state to the sweeps as
		/// hitFirstTile.
		/// </summary>
		protected bool	mRenderedOnce;

		public THProjectile(THWeapon weapon)
		{
			mWeapon = weapon;
			mSprite = new THSprite(weapon.mSpriteData, weapon.mSpriteTexture);
			mSprite.PlayAnimation(mWeapon.GetProjectileAnimation(), true);
			mIsAlive = false;
			mAge = 0;
			mAcceleration.Y = mWeapon.mWeaponData.mGravity;
		}
		/// <summary>
		/// Builds the projectile already in flight, with the tint and angle alignment the caller
		/// chooses instead of the weapon's.
		/// </summary>
		public THProjectile(THCharacter character, THAllegiance allegiance, THWeapon weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned)
			: this(weapon)
		{
			Launch(character, allegiance, position, angle, tint, angleAligned);
		}
		public virtual void Fire(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
		{
			Launch(character, allegiance, position, angle, mWeapon.GetProjectileTint(), mWeapon.mWeaponData.mAngleAligned);
		}
		private void Launch(THCharacter character, THAllegiance allegiance, Vector2 position, float angle, Vector4 tint, bool angleAligned)
		{
			mCharacter = character;
			mAllegiance = allegiance;
			mSprite.SetPosition(position);
			mSprite.SetVisible(true);
			mSprite.SetTint(tint);
			mSprite.SetScale(mWeapon.GetProjectileScale());
			mIsAlive = true;
			mRenderedOnce = false;
			mAge = 0;
			mPosition = position;
			// Unit vector from the firing angle scaled by the weapon's speed.
			float speed = mWeapon.GetProjectileSpeed();
			mVelocity = THUtil.GetVectorFromAngle(angle) * speed;
			// Inheriting the shooter's motion is skipped for NPC-owned weapons and when there is
			// no character.
			if(mWeapon.mWeaponData.mInheritVelocity && mWeapon.mWeaponData.mOwnerType != THOwnerType.NPC && mCharacter != null)
			{
				// Any shot with horizontal speed gains the full horizontal character velocity. A
				// purely vertical shot gains the character's vertical velocity only when both
				// share a sign, so moving against the shot never slows it.
				if(!THUtil.IsEqualFloat(mVelocity.X, 0))
					mVelocity.X += mCharacter.mVelocity.X;
				else if(!THUtil.IsEqualFloat(mVelocity.Y, 0))
				{
					if((mVelocity.Y > 0 && mCharacter.mVelocity.Y > 0) || 
						(mVelocity.Y < 0 && mCharacter.mVelocity.Y < 0))
						mVelocity.Y += mCharacter.mVelocity.Y;
				}
			}

			if(angleAligned)
			{
				mAngle = angle;
				mSprite.SetAngle(angle);
			}
			// Runs after the angle-aligned step, so velocity alignment wins the sprite angle while
			// mAngle keeps the firing angle.
			if(mWeapon.mWeaponData.mVelocityAligned && mVelocity != Vector2.Zero)
			{
				float veloAngle = THUtil.GetAngleFromVector(Vector2.Normalize(mVelocity));
				mSprite.SetAngle(veloAngle);
			}
		}

		public THSprite	GetSprite() { return mSprite; }

		public virtual void OnRoomExit()
		{
			Die();
		}
		public bool		IsDestroyed() { return !mIsAlive; }

		internal void SetAcceleration(Vector2 acceleration)
		{
			mAcceleration = acceleration;
		}

		/// <summary>
		/// Dead but never drawn returns false, giving the projectile one rendered frame before
		/// removal.
		/// </summary>
		public bool	ShouldRemove() { return !mIsAlive && mRenderedOnce; }

		public virtual void	Update(float elapsedFrames)
		{
			// Dead projectiles are frozen: no movement, collision or sprite animation.
			if(IsDestroyed()) return;
			THWeaponData	data = mWeapon.mWeaponData;

			var gameplay = THGame.GetGameplay();

			// A glitched shooter halves the time step, so its projectiles move and age at half
			// speed, and blinks them by age: at mAge 2.5 the remainder 0.5 shows the sprite, at
			// 3.5 the remainder 1.5 hides it.
			if (mCharacter != null && mCharacter.ThroughputGlitched())
			{
				bool show = true;
				if ((mAge % 2) > 1) show = false;
				mSprite.SetVisible(show);
				elapsedFrames *= 0.5f;
			}

			mAge += elapsedFrames;

			// Checked before any movement, so an expired projectile does not move on its last
			// frame.
			if (mWeapon.ProjectileHasLifeSpan() && mAge >= mWeapon.GetProjectileLifeSpan())
			{
				mWeapon.OnProjectileAgeDeath();
				AgeDeath();
				return;
			}

			if(!data.mBypassPhysics)
			{
				Vector2 dVelocity = mAcceleration * elapsedFrames;
				mVelocity += dVelocity;

				float speed = mVelocity.Length();
				if (speed != 0.0f)
				{
					// Caps the speed but keeps the direction: velocity (6, 8) has length 10, and
					// with a max of 5 it becomes (3, 4).
					if (speed > data.mMaxProjectileSpeed)
					{
						Vector2 normVelocity = mVelocity / speed;
						speed = data.mMaxProjectileSpeed;
						mVelocity = normVelocity * speed;
					}
				}
			}
			UInt32 damageMask = (UInt32)mWeapon.GetDamageTypeMask();

			bool hitSomething = false;
			bool passedCollision = false;
			bool destroyedTile = false;
			bool hitCharacter = false;
			THCollisionDirs collisionDirs = THCollisionDirs.None;
			THCollisionResults collisionResults = new THCollisionResults(mPosition, mVelocity, elapsedFrames, THCollisionDirs.None);
			RectangleF localBounds = mSprite.GetScaledLocalBounds().CreateBoundingRect();
			// Elongated sprites, such as 32 by 8 (ratio 4), are swept as a line across their width
			// instead of as a single point.
			float aspectRatio = localBounds.Width / localBounds.Height;
			THTileMap tileMap = gameplay.GetCurrentTileMap();
			bool hitFirstTile = !mRenderedOnce;
			// Collision
			if(!data.mBypassPhysics)
			{
				if (data.mCollidesWithTiles)
                {
                    // Player shots that detonate on contact use the line or point sweep; all other
                    // tile-colliding shots use a rectangle sweep, which also records the collision
                    // directions.
                    if (mWeapon.mWeaponData.mOwnerType == THOwnerType.PC && mWeapon.mWeaponData.mDetonateOnCollision)
                    {
                        if (aspectRatio >= 2)
                        {
                            hitSomething = THPhysics.ComputeMovingLineCollision(mPosition, mVelocity, localBounds.X, localBounds.Width, elapsedFrames, tileMap, hitFirstTile, true, false, damageMask, out collisionResults);
                            passedCollision = hitSomething;
                        }
                        else
                        {
                            hitSomething = THPhysics.ComputeMovingPointCollision(mPosition, mVelocity, elapsedFrames, tileMap, hitFirstTile, true, false, damageMask, out collisionResults);
                            passedCollision = hitSomething;
                        }
                    }
                    else
                    {
                        RectangleF collisionBounds = mSprite.GetLocalCollisionBounds().CreateBoundingRect();
                        hitSomething = THRectanglePhysics.ComputeCollision(tileMap, mPosition, collisionBounds, mVelocity, elapsedFrames, false, out collisionResults);
                        if (hitSomething)
                        {
                            collisionDirs = (THCollisionDirs)(collisionDirs | collisionResults.mCollisionDirs);
                            passedCollision = hitSomething;
                        }
                    }
                }
				else
				{
					// Without tile collision the projectile simply advances by velocity times
					// elapsed frames.
					collisionResults.mNewPosition = mPosition + mVelocity * elapsedFrames;
					collisionResults.mNewVelocity = mVelocity;
				}
			}

			// Get collision for flagged tiles
			bool hitFlaggedTile = false;
			// A separate pass against damage-flagged tiles, run even when the projectile does not
			// collide with ordinary tiles.
			if (mWeapon.mWeaponData.mProjectileCausesDamage)
			{
				THCollisionResults flaggedCr;
				if (aspectRatio >= 2 && !data.mForceFullCollisionOnFlaggedTiles)
				{
					hitFlaggedTile = THPhysics.ComputeMovingLineCollision(mPosition, mVelocity, localBounds.X, localBounds.Width, elapsedFrames, tileMap, hitFirstTile, false, true, damageMask, out flaggedCr);
				}
				else
				{
					hitFlaggedTile = THRectanglePhysics.ComputeMovingRectToFlaggedTileCollision(tileMap, mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, damageMask, out flaggedCr);
				}

				if (hitFlaggedTile)
				{
					if (data.mCollidesWithTiles || data.mDetonateOnCollision)
					{
						// Shots that do not collide with enemies keep the main pass's position.
						// They keep their current velocity if the main pass hit the same tile, and
						// otherwise take the main pass's velocity.
						if (!data.mCollidesWithEnemies)
						{
							flaggedCr.mNewPosition = collisionResults.mNewPosition;
							if (flaggedCr.mTileIndex == collisionResults.mTileIndex)
								flaggedCr.mNewVelocity = mVelocity;
							else
								flaggedCr.mNewVelocity = collisionResults.mNewVelocity;
						}
						collisionResults = flaggedCr;
						hitSomething = true;
						passedCollision = true;
						collisionDirs = (THCollisionDirs)(collisionDirs | collisionResults.mCollisionDirs);
					}
					// Any flagged tile hit is damaged, blocking or not; a damaging hit clears
					// passedCollision, which the detonation rules read later.
					if (gameplay.GetCurrentRoom().DamageTile(flaggedCr.mTileIndex, mWeapon) != THDamageResult.NONE)
					{
						destroyedTile = true;
						passedCollision = false;
					}
				}
			}

			if(!data.mBypassPhysics)
			{
                // The position comes from the collision results whether or not anything was hit.
                mPosition = collisionResults.mNewPosition;

				if (hitSomething)        // Was there any collision at all?
				{
					if (destroyedTile)    // We destroyed the tile.
					{
						if (!data.mCollidesWithEnemies)
						{
							// In the case of lasers that can destroy tiles, pass-thru the results.
							// Just make sure to increment the position.
							mVelocity = collisionResults.mNewVelocity;
						}
						else
						{
							mVelocity = Vector2.Zero;
						}
					}
					else if (data.mReflect)
					{
						// Reflect lasers.  The rest are kaboomers.
						Vector2 reverse = mVelocity - collisionResults.mNormal * 2 * Vector2.Dot(mVelocity, collisionResults.mNormal);
						mVelocity = reverse;
						gameplay.GetEffectsManager().StartExplosion(mWeapon.GetImpactName(), collisionResults.mCollisionPos, mWeapon, mCharacter);
					}
					else
					{
						mVelocity = Vector2.Zero;
					}                
				}
				else
				{
					mVelocity = collisionResults.mNewVelocity;
				}
			}

			// Angle align.
			if(data.mVelocityAligned && mVelocity != Vector2.Zero)
			{
				float veloAngle = THUtil.GetAngleFromVector(Vector2.Normalize(mVelocity));
				mSprite.SetAngle(veloAngle);
			}
			mSprite.SetPosition(mPosition);

			// Camera bounds are grown by 120 and 68 pixels on each side. Leaving them, or leaving
			// the room while still on camera, counts as a hit. hitSomething is read again only for
			// detonation, so this ends only projectiles that detonate on collision.
			if(!hitSomething)
			{
				RectangleF bounds = (RectangleF)gameplay.GetCamera().GetPixelBounds();
				bounds.Inflate(120f, 68f);
				RectangleF spriteBounds = mSprite.GetVisualBounds();
				hitSomething = !bounds.Intersects(spriteBounds);
				// My projectile is still in the Arena, in which case it might still hit the boss
				if (!hitSomething)
				{
					hitSomething = !((RectangleF)gameplay.GetCurrentRoom().GetPixelBounds()).Intersects(spriteBounds);
				}
			}

			if (mWeapon.mWeaponData.mProjectileCausesDamage)
			{
				THCollisionResults charCr = new THCollisionResults();
				// A character hit replaces the collision results, so any detonation happens at the
				// character collision point.
				if (mWeapon.ComputeCharacterCollisionAndDamage(mCharacter, mAllegiance, mSprite.GetWorldCollisionBounds(), ref charCr))
				{
					hitSomething = true;
					hitCharacter = true;
					collisionDirs = (THCollisionDirs)(collisionDirs | charCr.mCollisionDirs);
					collisionResults = charCr;
				}
			}

			// Perform Detonate only where sensible.
			if (hitSomething && mWeapon.mWeaponData.mDetonateOnCollision)
			{
				// Reflecting or physics-bypassing shots detonate only on a destroyed tile or a
				// character. A destroyed tile or character hit also cancels detonation when the
				// collision was not passed and the shot does not collide with enemies.
				bool detonate = true;
				if(data.mReflect || data.mBypassPhysics)
				{
					// The Old Laser only Detonates when it Collides with Tiles or Enemies.
					if(!(destroyedTile || hitCharacter))
						detonate = false;
				}
				if(hitCharacter || destroyedTile)
				{
					if(!passedCollision && !data.mCollidesWithEnemies)
						detonate = false;
				}

				if(detonate)
				{
					Vector2 pos = collisionResults.mCollisionPos;
					Detonate(pos);
				}
			}
			mSprite.Update(elapsedFrames);
		}
		/// <summary>
		/// Plays the impact effect at the weapon's detonation scale, lets it deal damage if the
		/// weapon says so, and adds a distortion effect when graphics detail is above zero. The
		/// projectile then dies.
		/// </summary>
		public virtual void	Detonate(Vector2 position)
		{
			var effect = THGame.GetGameplay().GetEffectsManager().StartExplosion(mWeapon.GetImpactName(), position, mWeapon, mCharacter);
			if (effect != null)
			{
				effect.SetOverallScale(mWeapon.GetDetonationScale());
				if (mWeapon.mWeaponData.mExplosionCausesDamage)
				{
					effect.SetCausesDamage(true);
				}
			}
			if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
			{
				THGame.GetGameplay().GetEffectsManager().StartExplosion(mWeapon.GetImpactDistortionName(), position, mWeapon, mCharacter);
			}
			Die();
		}

		// This is called when the gun explicitly tells us to die (OnHoldToFire stops firing).
		public virtual void Die()
		{
			// Only the flag changes; the sprite stays until Draw has run once and ShouldRemove
			// allows removal.
			mIsAlive = false;
		}

		// This is called when we naturally die.
		public virtual void AgeDeath()
		{
			var effect = THGame.GetGameplay().GetEffectsManager().StartExplosion(mWeapon.GetProjectileDeathExplosionName(), mPosition, mWeapon, mCharacter);
			if (effect != null)
			{
				if (mWeapon.mWeaponData.mExplosionCausesDamage)
				{
					effect.SetCausesDamage(true);
				}
			}
			if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
			{
				THGame.GetGameplay().GetEffectsManager().StartExplosion(mWeapon.GetImpactDistortionName(), mPosition, mWeapon, mCharacter);
			}
			Die();
		}

		public virtual void	Draw(SpriteBatch spriteBatch)
		{
			// Marks the frame as drawn and syncs the sprite, since the glitch blink or a skipped
			// Update may have left it stale.
			mRenderedOnce = true;
			mSprite.SetPosition(mPosition);
			mSprite.Draw(spriteBatch);
		}
	}

}
