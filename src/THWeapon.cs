using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    ///<summary>
    ///A weapon, generally used as the main attack for a character.  A weapon has a sprite and
    ///fires a projectile.  Recoil and other effects come from the weapon itself.
    ///THWeapon can be a base class for a melee weapon or a ranged weapon.
    ///</summary>
    class THWeapon
    {
        public THWeaponData mWeaponData;
        public THSpriteData mSpriteData;
        public Texture2D mSpriteTexture;
        protected THProjectile mLastProjectile;
        protected THSoundEffect mFireSoundEffect;
        protected THSoundEffect mImpactLoopSoundEffect;
        protected THSoundEffect mDamageLoopSoundEffect;
        private uint mDamageTypes;
        protected bool mEquipped;
        protected bool mIsFiring;
        protected THSkewerList mSkewerList;

        /// <summary>
        /// Shared by every weapon instance, so hit-tile queries must not nest or overlap; each
        /// caller clears the list before filling it.
        /// </summary>
        private static List<int> mHitTileList = new List<int>(256);
        /// <summary>
        /// Shared scratch list for multi-hit collision results. It is cleared before use and again
        /// on exit so the next caller never sees stale entries.
        /// </summary>
        private static List<THCollisionResults> mCollisionResultsScratch = new List<THCollisionResults>(32);
        
        public THWeapon(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            mWeaponData = weaponData;
            if (!string.IsNullOrEmpty(mWeaponData.mSpriteSheet))
            {
                THSpriteSheetData spriteSheet = null;
                // A weapon that names its own sprite sheet loads its sprite data and texture from
                // that sheet, and the arguments passed in are ignored.
                spriteSheet = (THSpriteSheetData)THXMLDataLoader.Deserialize("Content/Art/Sprites/Packed/" + mWeaponData.mSpriteSheet, typeof(THSpriteSheetData));
                mSpriteData = spriteSheet.mSpriteData;
                mSpriteTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteData.mTextureName);
            }
            else
            {
                mSpriteData = spriteData;
                mSpriteTexture = texture;
            }
            // Compute the mask based on the damage types.
            foreach (THDamageType dt in weaponData.mDamageTypes)
            {
                // The damage types are ORed into one bit mask, which is passed as-is to the tile
                // collision queries. An empty list gives a mask of 0.
                mDamageTypes |= (uint)dt;
            }
            if (!string.IsNullOrEmpty(weaponData.mFireSoundName))
            {
                // The fire sound is created with a second argument of 2, while the loop sounds
                // below use the default.
                mFireSoundEffect = THGame.mGame.mAudio.CreateSoundEffect(weaponData.mFireSoundName, 2);
            }
            if (!string.IsNullOrEmpty(weaponData.mImpactLoopSoundName))
            {
                mImpactLoopSoundEffect = THGame.mGame.mAudio.CreateSoundEffect(weaponData.mImpactLoopSoundName);
                // The loop sounds are created looped and paused, so other code only has to resume
                // and pause them rather than start them.
                mImpactLoopSoundEffect.SetLooped(true);
                mImpactLoopSoundEffect.Pause();
            }
            if (!string.IsNullOrEmpty(weaponData.mDamageLoopSoundName))
            {
                mDamageLoopSoundEffect = THGame.mGame.mAudio.CreateSoundEffect(weaponData.mDamageLoopSoundName);
                mDamageLoopSoundEffect.SetLooped(true);
                mDamageLoopSoundEffect.Pause();
            }
            // The skewer list keeps a back reference to this weapon. It is created last so the
            // weapon's fields are set before it exists.
            mSkewerList = new THSkewerList(this);
        }

        ///<summary>
        ///Cleanup any resources.
        ///</summary>
        public virtual void Shutdown()
        { 
        }

        public virtual void Equip()
        {
            mEquipped = true;
        }

        public virtual void Unequip()
        {
            mEquipped = false;
            mIsFiring = false;
        }

        public bool IsEquipped()
        {
            return mEquipped;
        }

        public virtual bool IsFiring()
        {
            return mIsFiring;
        }

        public virtual bool CanUnequip()
        {
            return true;
        }

        /// <summary>
        /// By default a weapon needs updating only while equipped. Subclasses can override this to
        /// keep updating.
        /// </summary>
        public virtual bool RequiresUpdate()
        {
            return mEquipped;
        }

        public uint GetDamageTypeMask()
        {
            return mDamageTypes;
        }

        public bool HasRecoil()
        {
            return mWeaponData.mHasRecoil;
        }

        public bool CausesStun()
        {
            return mWeaponData.mCausesStun;
        }

        public virtual Vector2 GetPushBack()
        {
            return Vector2.Zero;
        }

        public virtual void TryToAcquireConsumable(THConsumableItem consumable)
        {
        }

        ///<summary>
        ///Used to get substitute animation data for when the weapon is being held by the character.
        ///Animations are loaded for attacking, but not until this point, when we know which weapon is being used to attack.
        ///This is a hook for swapping in a held or niche-specific attack animation.
        ///</summary>
        public string GetProjectileAnimation()
        {
            return mWeaponData.mProjectileAnimation;
        }

        ///<summary>
        ///Used to get substitute animation data for when the weapon is being held by the character.
        ///Animations are loaded for attacking, but not until this point, when we know which weapon is being used to attack.
        ///This is a hook for swapping in a held or niche-specific attack animation.
        ///</summary>
        public string GetMeleeAnimation()
        {
            return mWeaponData.mMeleeAnimation;
        }

        ///<summary>
        ///Get the name of this weapon's muzzle flash.
        ///</summary>
        public string GetMuzzleFlashName()
        {
            return mWeaponData.mMuzzleFlash;
        }

        ///<summary>
        ///Get the name of this weapon's impact.
        ///</summary>
        public string GetImpactName()
        {
            return mWeaponData.mImpact;
        }

        ///<summary>
        ///Get the name of the impact distortion.
        ///</summary>
        public string GetImpactDistortionName()
        {
            return mWeaponData.mImpactDistortion;
        }

        ///<summary>
        ///Get the name of the death explosion.
        ///</summary>
        public string GetProjectileDeathExplosionName()
        {
            return mWeaponData.mProjectileDeathExplosion;
        }

        ///<summary>
        ///Get the fire sound effect.
        ///</summary>
        public THSoundEffect GetFireSoundEffect()
        {
            return mFireSoundEffect;
        }
        
        ///<summary>
        ///Get the speed of the weapon's projectile.
        ///</summary>
        public virtual float GetProjectileSpeed()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // Friendly speed is base speed times the cheat multiplier plus a per-node bonus.
                // The bonus is not multiplied. For example, with base 4, multiplier 1.5, 3 nodes
                // and 0.5 per level: 4*1.5 + 3*0.5 = 7.5.
                return (mWeaponData.mProjectileSpeed * THGame.mGame.GetCurrentSave().GetCheatValues().mPCProjectileSpeed) + (THGame.mGame.GetCurrentSave().GetEffectivePowerNodes() * mWeaponData.mProjectileSpeedPerLevel);
            }
            else
            {
                return mWeaponData.mProjectileSpeed;
            }
        }

        ///<summary>
        ///Get the angular velocity of the weapon's projectile.
        ///</summary>
        public virtual float GetProjectileAngularVelocity()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // Only friendly weapons scale with power nodes. Enemy weapons always use the raw
                // data value.
                return (mWeaponData.mAngularVelocity + (THGame.mGame.GetCurrentSave().GetEffectivePowerNodes() * mWeaponData.mAngularVelocityPerLevel));
            }
            else
            {
                return mWeaponData.mAngularVelocity;
            }
        }

        ///<summary>
        ///Get the cooldown that is applied to this weapon.
        ///</summary>
        public float GetCoolDown()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // The per-node reduction is clamped at 0 before the cheat multiplier is applied,
                // so cooldown can never go negative. For example, with base 10, 4 nodes and 3 per
                // level: max(10-12, 0) = 0.
                return Math.Max(mWeaponData.mCoolDown - (THGame.mGame.GetCurrentSave().GetEffectivePowerNodes() * mWeaponData.mCoolDownPerLevel), 0.0f) * THGame.mGame.GetCurrentSave().GetCheatValues().mPCWeaponCooldown;
            }
            else
            {
                return mWeaponData.mCoolDown;
            }
        }

        ///<summary>
        ///Get the damage for the weapon.
        ///</summary>
        public virtual int GetDamage()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // The damage multiplier applies to base damage plus the node bonus, and the result
                // is truncated toward zero. For example, (5 + 2*1.5) * 1.25 = 10.0, which gives
                // 10.
                return (int)((mWeaponData.mDamage + (THGame.mGame.GetCurrentSave().GetEffectivePowerNodes() * mWeaponData.mDamagePerLevel)) * THGame.mGame.GetCurrentSave().GetPCDamageMultiplier());
            }
            else
            {
                return (int)mWeaponData.mDamage;
            }
        }

        ///<summary>
        ///Get the glitch damage for the weapon.
        ///</summary>
        public virtual int GetGlitchDamage()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // Unlike GetDamage, the multiplier here scales only the per-node bonus and not the
                // base glitch damage. For example, with base 3, 2 nodes, 1 per level and
                // multiplier 2: 3 + 2*1*2 = 7.
                return (int)(mWeaponData.mGlitchDamage + (THGame.mGame.GetCurrentSave().GetEffectivePowerNodes() * mWeaponData.mGlitchDamagePerLevel * THGame.mGame.GetCurrentSave().GetPCDamageMultiplier()));
            }
            else
            {
                return (int)mWeaponData.mGlitchDamage;
            }
        }

        ///<summary>
        ///Returns whether or not this weapon's projectile has a lifespan - could be subjective to distance, or to time.
        ///</summary>
        public bool ProjectileHasLifeSpan()
        {
            return mWeaponData.mProjectileLifeSpan > 0;
        }

        ///<summary>
        ///Lifespan in terms of an arbitrary measure - time, or distance, depending on weapon mechanics and tuning.
        ///</summary>
        public virtual float GetProjectileLifeSpan()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // Lifespan, particle lifespan and length scale with range nodes. Width and the
                // scale getters use size nodes instead.
                return mWeaponData.mProjectileLifeSpan + (THGame.mGame.GetCurrentSave().GetNumRangeNodes() * mWeaponData.mProjectileLifeSpanPerLevel);
            }
            else
            {
                return mWeaponData.mProjectileLifeSpan;
            }
        }

        ///<summary>
        ///Get the additional amount of time a particle will exist past its projectile's demise, for display purposes.
        ///</summary>
        public virtual float GetParticleAdditionalLifeSpan()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mParticleAdditionalLifeSpan + (THGame.mGame.GetCurrentSave().GetNumRangeNodes() * mWeaponData.mParticleLifeSpanPerLevel);
            }
            else
            {
                // Enemy weapons get no extra particle lifespan, rather than the data value.
                return 0.0f;
            }
        }

        ///<summary>
        ///Get the additional scale of the particle for display purposes.
        ///</summary>
        public virtual Vector2 GetParticleAdditionalScale()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                // The scalar additional scale becomes a uniform Vector2, and the per-level Vector2
                // is multiplied by the size node count.
                return new Vector2(mWeaponData.mParticleAdditionalScale) + (mWeaponData.mParticleScalePerLevel * THGame.mGame.GetCurrentSave().GetNumSizeNodes());
            }
            else
            {
                // Enemy weapons get no extra particle scale, rather than the data value.
                return Vector2.Zero;
            }
        }

        ///<summary>
        ///Get the length of this weapon.
        ///</summary>
        public virtual float GetLength()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mLength + (THGame.mGame.GetCurrentSave().GetNumRangeNodes() * mWeaponData.mLengthPerLevel);
            }
            else
            {
                return mWeaponData.mLength;
            }
        }

        ///<summary>
        ///Get the width of this weapon.
        ///</summary>
        public virtual float GetWidth()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mWidth + (THGame.mGame.GetCurrentSave().GetNumSizeNodes() * mWeaponData.mWidthPerLevel);
            }
            else
            {
                return mWeaponData.mWidth;
            }
        }

        ///<summary>
        ///Get the muzzle flash scale for the weapon.
        ///</summary>
        public virtual Vector2 GetMuzzleFlashScale()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mMuzzleFlashScale + (THGame.mGame.GetCurrentSave().GetNumSizeNodes() * mWeaponData.mMuzzleFlashScalePerLevel);
            }
            else
            {
                return mWeaponData.mMuzzleFlashScale;
            }
        }

        ///<summary>
        ///Get the detonation scale for the weapon.
        ///</summary>
        public virtual Vector2 GetDetonationScale()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mDetonationScale + (THGame.mGame.GetCurrentSave().GetNumSizeNodes() * mWeaponData.mDetonationScalePerLevel);
            }
            else
            {
                return mWeaponData.mDetonationScale;
            }
        }

        ///<summary>
        ///Get the projectile scale for the weapon.
        ///</summary>
        public Vector2 GetProjectileScale()
        {
            if (mWeaponData.mOwnerType == THOwnerType.PC)
            {
                return mWeaponData.mProjectileScale + (THGame.mGame.GetCurrentSave().GetNumSizeNodes() * mWeaponData.mProjectileScalePerLevel);
            }
            else
            {
                return mWeaponData.mProjectileScale;
            }
        }

        ///<summary>
        ///Get the projectile tint for the weapon.
        ///</summary>
        public Vector4 GetProjectileTint()
        {
            return mWeaponData.mProjectileTint;
        }

        ///<summary>
        ///Get the name of the laser texture, where applicable.
        ///</summary>
        public string GetLaserTexture()
        {
            return mWeaponData.mLaserTexture;
        }

        ///<summary>
        /// Get the max skewer count for this weapon's projectiles, from data.
        ///</summary>
        public int GetMaxSkewer()
        {
            return mWeaponData.mMaxSkewer;
        }

        ///<summary>
        /// Get the amount of time between damage events in a persistent damage stream.
        ///</summary>
        public virtual float GetDamagePeriod()
        {
            return mWeaponData.mDamagePeriod;
        }

        ///<summary>
        /// Skewer a character with a projectile.
        /// This function represents an attempt to skewer a character from our weapon fire system.
        /// Essentially, BECAUSE we have taken care of collisions as current knowledge, at this point... no further collision checks are required.
        ///</summary>
        public THDamageResult SkewerCharacter(THCharacter attacker, ref THCollisionResults collisionResults)
        {
            return mSkewerList.SkewerCharacter(this, collisionResults.mCharacter, attacker, ref collisionResults, THCollisionDirs.None);
        }

        ///<summary>
        /// Skewer a tile with a projectile.
        ///</summary>
        public bool SkewerTile(int tileIndex)
        {
            return mSkewerList.SkewerTile(this, tileIndex);
        }

        ///<summary>
        ///Return true if the weapon is able to fire.
        ///This method gets called after the hero's movement mode has determined it's possible to attack (but before any projectile
        ///is actually created).  You can use this to disallow firing (for example while reloading).
        ///</summary>
        public virtual bool CanFire()
        {
            return true;
        }

        ///<summary>
        ///Return true if the weapon can damage a character with the given collision flags.
        ///Immunities, invulnerabilities and armor can cause some damage to be ignored.
        ///</summary>
        public bool CanDamageCharacter(uint collisionFlags, THCharacter character)
        {
            // A weapon counts as glitch-only when it has glitch damage but no normal damage. Such
            // a weapon is checked only against glitchability and glitch level, so the NoDamage
            // flag and hardness checks are skipped for it.
            if(GetGlitchDamage() > 0 && GetDamage() <= 0)
            {
                if(!character.IsGlitchable())
                {
                    return false;
                }

                // The weapon's glitch level must be at least the target's level. Equal levels
                // pass.
                if(mWeaponData.mGlitchLevel < character.GetGlitchLevel())
                {
                    return false;
                }
            }
            else
            {
                // Immune - can't do any damage to this character type at all.
                if ((collisionFlags & (UInt32)THSpriteCollisionFlags.INVULNERABLE) != 0)
                {
                    return false;
                }

                // Hard counter on armor.
                if (mWeaponData.mHardness < character.GetHardness())
                {
                    return false;
                }
            }

            return true;
        }

        ///<summary>
        ///Compute the collision and damage for a character.
        ///This method will check the given character to see if it collides with the 
        ///local bounding box, if so, the character may take damage.
        ///This should only be called after it is determined that the weapon can fire.
        ///Return true if the weapon collides with the character.
        ///</summary>
        public bool ComputeAOECharacterCollisionAndDamage(THCharacter wielder, THAllegiance wielderAllegiance, THCollidable bounds)
        {
            bool collided = false;

            // The scratch list is cleared first because a creature's AOE query appends its results
            // to it.
            mCollisionResultsScratch.Clear();

            // NEUTRAL wielders are tested against both the creatures and the hero.
            if (wielderAllegiance == THAllegiance.FRIEND || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                bool bRepelSound = false;

                List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
                foreach (THGameObject creature in creatures)
                {
                    if (creature.IsDyingOrDead() == false)
                    {
                        // All matching creatures are hit, not just the nearest one. The results of
                        // each creature's query are consumed straight away, before the next
                        // creature is checked.
                        if (((THCreature)creature).ComputeAOECharacterCollisionAndDamage(wielderAllegiance, bounds, mCollisionResultsScratch) == true)
                        {
                            for (int i = 0; i < mCollisionResultsScratch.Count; ++i)
                            {
                                THCollisionResults collisionResults = mCollisionResultsScratch[i];
                                // Every result is tagged with this creature, because
                                // SkewerCharacter reads the target from the collision results.
                                collisionResults.mCharacter = (THCharacter)creature;
                                if (CanDamageCharacter(collisionResults.mTargetFlags, (THCharacter)creature) == true)
                                {
                                    SkewerCharacter(wielder, ref collisionResults);
                                }
                                else if (bRepelSound == false)
                                {
                                    // The repel sound plays at most once per call, no matter how
                                    // many targets repel the shot. Glitch weapons use a randomly
                                    // panned glitch sound in the range [-1, 1).
                                    if(mWeaponData.mGlitchDamage > 0.0f)
                                    {
                                        THGame.mGame.mAudio.mGlitchRepelSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f);
                                    }
                                    else
                                    {
                                        THGame.mGame.mAudio.mMetallicPingSound.Play();
                                    }
                                    bRepelSound = true;
                                }
                                // A hit that causes no damage still counts as a collision.
                                collided = true;
                            }
                        }
                        mCollisionResultsScratch.Clear();
                    }
                }
            }
            if (wielderAllegiance == THAllegiance.FOE || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                THCollisionResults collisionResults;
                if (bounds.ComputeAOECollision(THGame.GetGameplay().GetHero().GetWorldCollisionBounds(), mCollisionResultsScratch) == true)
                {
                    // Only the first result is used, so the hero takes damage at most once per
                    // call.
                    collisionResults = mCollisionResultsScratch[0];
                    collided = true;
                    THCollisionDirs dirs = THCollisionDirs.None;
                    // The hit side is chosen by comparing the bounds centre with the hero's
                    // position. Ties count as Right or Bottom.
                    if (bounds.mCenter.X < THGame.GetGameplay().GetHero().mPosition.X)
                    {
                        dirs |= THCollisionDirs.Left;
                    }
                    else
                    {
                        dirs |= THCollisionDirs.Right;
                    }
                    if (bounds.mCenter.Y < THGame.GetGameplay().GetHero().mPosition.Y)
                    {
                        dirs |= THCollisionDirs.Top;
                    }
                    else
                    {
                        dirs |= THCollisionDirs.Bottom;
                    }
                    THGame.GetGameplay().GetHero().TakeDamage(this, wielder, ref collisionResults, dirs);
                }
            }

            // The list is cleared on exit so the shared scratch list is left empty for other
            // callers.
            mCollisionResultsScratch.Clear();
            return collided;
        }

        ///<summary>
        ///Compute the collision and damage for a character.
        ///This method will check the given character to see if it collides with the 
        ///local bounding box, if so, the character may take damage.
        ///This should only be called after it is determined that the weapon can fire.
        ///Output the collision results for the character that was collided with, for use in effect spawning, etc.
        ///Return true if the weapon collides with the character.
        ///</summary>
        public bool ComputeCharacterCollisionAndDamage(THCharacter wielder, THAllegiance wielderAllegiance, THCollidable bounds, ref THCollisionResults characterCollisionResults)
        {
            bool collided = false;

            if (wielderAllegiance == THAllegiance.FRIEND || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
                // The starting depth of 0 means any real overlap replaces it. The caller's
                // characterCollisionResults is expected to start with mCharacter null, otherwise
                // the null check below sees a stale target.
                float deepest = 0.0f;  // Any collision will be greater than 0.0f
                foreach (THGameObject creature in creatures)
                {
                    if (creature.IsDyingOrDead() == false)
                    {
                        if (((THCreature)creature).IsEnemy(wielderAllegiance) == true)
                        {
                            ((THCreature)creature).ComputeDeepestEnemyCollision(wielderAllegiance, bounds, ref deepest, ref characterCollisionResults);
                        }
                    }
                }
                if (characterCollisionResults.mCharacter != null)
                {
                    if (CanDamageCharacter(characterCollisionResults.mTargetFlags, characterCollisionResults.mCharacter) == true)
                    {
                        SkewerCharacter(wielder, ref characterCollisionResults);
                    }
                    else
                    {
                        if(mWeaponData.mGlitchDamage > 0.0f)
                        {
                            THGame.mGame.mAudio.mGlitchRepelSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f);
                        }
                        else
                        {
                            THGame.mGame.mAudio.mMetallicPingSound.Play();
                        }
                    }
                    collided = true;
                }
            }
            if (wielderAllegiance == THAllegiance.FOE || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                // The hero test starts a fresh depth of 0, so for NEUTRAL wielders a hero hit can
                // overwrite the creature result already stored in characterCollisionResults.
                float deepest = 0.0f;  // Any collision will be greater than 0.0f
                if (bounds.ComputeDeepestCollision(THGame.GetGameplay().GetHero().GetWorldCollisionBounds(), ref deepest, ref characterCollisionResults) == true)
                {
                    collided = true;
                    THCollisionDirs dirs = THCollisionDirs.None;
                    if (bounds.mCenter.X < THGame.GetGameplay().GetHero().mPosition.X)
                    {
                        dirs |= THCollisionDirs.Left;
                    }
                    else
                    {
                        dirs |= THCollisionDirs.Right;
                    }
                    if (bounds.mCenter.Y < THGame.GetGameplay().GetHero().mPosition.Y)
                    {
                        dirs |= THCollisionDirs.Top;
                    }
                    else
                    {
                        dirs |= THCollisionDirs.Bottom;
                    }
                    THGame.GetGameplay().GetHero().TakeDamage(this, wielder, ref characterCollisionResults, dirs);
                }
            }
            return collided;
        }

        ///<summary>
        ///Compute the collision and damage for characters.
        ///This method will check another character to see if it collides with the this weapon's ray, 
        ///if so, the character may take damage.
        ///This should only be called after it is determined that the weapon can fire.
        ///Output the collision results for the characters that were collided with, for use in effect spawning, etc.
        ///Return true if the weapon collides with any character.
        ///</summary>
        public bool ComputeDeepestRayEnemyCollision(THAllegiance wielderAllegiance, ref THRay ray, ref THCollisionResults collisionResults)
        {
            bool collided = false;

            if (wielderAllegiance == THAllegiance.FRIEND || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
                foreach (THGameObject creature in creatures)
                {
                    if (creature.IsDyingOrDead() == false)
                    {
                        // collisionResults is shared across all creatures, so a later creature
                        // only replaces it when its hit is deeper. mCharacter is then set to match
                        // whichever hit was kept.
                        if (((THCreature)creature).ComputeDeepestRayEnemyCollision(wielderAllegiance, ref ray, ref collisionResults) == true)
                        {
                            collisionResults.mCharacter = (THCreature)creature;
                            collided = true;
                        }
                    }
                }
            }
            if (wielderAllegiance == THAllegiance.FOE || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                if (THGame.GetGameplay().GetHero().GetWorldCollisionBounds().ComputeDeepestRayCollision(ref ray, ref collisionResults) == true)
                {
                    collided = true;
                    collisionResults.mCharacter = THGame.GetGameplay().GetHero();
                }
            }
            return collided;
        }

        ///<summary>
        ///Compute the collision and damage for characters.
        ///This method will check another character to see if it collides with the this weapon's AOE ray, 
        ///if so, the character may take damage.
        ///This should only be called after it is determined that the weapon can fire.
        ///Return true if the weapon collides with another character.
        ///</summary>
        public bool ComputeAOERayCharacterCollisionAndDamage(THCharacter wielder, THAllegiance wielderAllegiance, THRay ray)
        {
            bool collided = false;

            if (wielderAllegiance == THAllegiance.FRIEND || wielderAllegiance == THAllegiance.NEUTRAL)
            {
                bool bRepelSound = false;

                // The scratch list is cleared here and again after each creature, so every
                // creature's results are handled on their own.
                mCollisionResultsScratch.Clear();

                List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
                foreach (THGameObject creature in creatures)
                {
                    if (creature.IsDyingOrDead() == false)
                    {
                        if (((THCreature)creature).ComputeAOERayCharacterCollisionAndDamage(wielderAllegiance, ray, mCollisionResultsScratch) == true)
                        {
                            for (int i = 0; i < mCollisionResultsScratch.Count; ++i)
                            {
                                THCollisionResults collisionResults = mCollisionResultsScratch[i];
                                // Unlike the bounds-based AOE version, mCharacter is not set on
                                // these results before skewering.
                                if (CanDamageCharacter(collisionResults.mTargetFlags, (THCharacter)creature) == true)
                                {
                                    SkewerCharacter(wielder, ref collisionResults);
                                }
                                else if (bRepelSound == false)
                                {
                                    if (mWeaponData.mGlitchDamage > 0.0f)
                                    {
                                        THGame.mGame.mAudio.mGlitchRepelSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f);
                                    }
                                    else
                                    {
                                        THGame.mGame.mAudio.mMetallicPingSound.Play();
                                    }
                                    bRepelSound = true;
                                }
                                collided = true;
                            }
                        }
                        mCollisionResultsScratch.Clear();
                    }
                }
            }

            return collided;
        }

        ///<summary>
        ///Compute the collision and damage for tiles in a given collidable.
        ///Since tiles do not "collide" with weapons, this function has to look at tiles differently than characters.
        ///Specifically, the way it works is to look for any overlapping tiles, and attempt to damage the highest-priority tile, 
        ///depending on what damage types it will handle, and what the weapon's capabilities are.
        ///This function is called after collision is resolved, and is based on static collisions.
        ///</summary>
        internal void DamageTilesInBounds(THCollidable collidable)
        {
            mHitTileList.Clear();
            // Only tiles whose flags match this weapon's damage-type mask are collected. Each one
            // is damaged through the room, bypassing the skewer list.
            if(THRectanglePhysics.ComputeStaticCollidableToFlaggedTileCollision(THGame.GetGameplay().GetCurrentTileMap(), collidable, mDamageTypes, mHitTileList))
            {
                foreach(int index in mHitTileList)
                {
                    THGame.GetGameplay().GetCurrentRoom().DamageTile(index, this);
                }
            }
        }

        ///<summary>
        ///Compute the collision and damage for tiles in a given collidable.
        ///Since tiles do not "collide" with weapons, this function has to look at tiles differently than characters.
        ///Specifically, the way it works is to look for any overlapping tiles, and attempt to damage the highest-priority tile, 
        ///depending on what damage types it will handle, and what the weapon's capabilities are.
        ///This function is called after collision is resolved, and is based on static collisions.
        ///It specifically attempts to skewer tiles, and uses the skewer interface to try to deal damage.
        ///</summary>
        internal void SkewerTilesInBounds(THCollidable collidable)
        {
            mHitTileList.Clear();
            if (THRectanglePhysics.ComputeStaticCollidableToFlaggedTileCollision(THGame.GetGameplay().GetCurrentTileMap(), collidable, mDamageTypes, mHitTileList))
            {
                foreach (int index in mHitTileList)
                {
                    // Here tile hits go through the skewer list instead of damaging the room
                    // directly.
                    SkewerTile(index);
                }
            }
        }

        internal void SkewerTilesInRay(THRay ray)
        {
            mHitTileList.Clear();
            if (THRectanglePhysics.ComputeAOERayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(), false, mDamageTypes, mHitTileList))
            {
                foreach (int index in mHitTileList)
                {
                    SkewerTile(index);
                }
            }
        }

        ///<summary>
        /// Fire the weapon (on hero request), given an angle.
        /// Angle should be -90 through 270 in radians.
        /// INITIAL iteration, this call will likely be spawning a projectile.
        /// It is intended to certainly handle the logic pertaining to animating / displaying / creating sprite effects from the shot.
        /// Includes a muzzle velocity, so the sprite module in concert with the current state of animation will be the deciding factor in where / how stuff is fired.
        ///</summary>
        public virtual void Fire(THCharacter character, float angle)
        {
            THBaseSprite sprite = character.GetSprite();
            // The hero path always uses attachment point 0, labelled "Muzzle0", for the muzzle
            // flash.
            Fire(character, sprite, sprite.GetAttachmentPoint(0), "Muzzle0", character.GetAllegiance(), angle);
        }

        ///<summary>
        /// Fire the weapon (on enemy request), given an angle.
        /// Angle should be -90 through 270 in radians.
        /// INITIAL iteration, this call will likely be spawning a projectile.
        /// It is intended to certainly handle the logic pertaining to animating / displaying / creating sprite effects from the shot.
        /// Includes a muzzle velocity, so the sprite module in concert with the current state of animation will be the deciding factor in where / how stuff is fired.
        ///</summary>
        public virtual void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            Fire(character, character.GetSprite(), muzzleName, allegiance, angle);
        }

        ///<summary>
        /// Fire the weapon, given a sprite to get muzzle points from, a muzzle name and the angle.
        /// Angle should be -90 through 270 in radians.
        ///</summary>
        public virtual void Fire(THCharacter character, THBaseSprite weaponSprite, string muzzleName, THAllegiance allegiance, float angle)
        {
            Vector2 position = weaponSprite.GetAttachmentPoint(muzzleName);
            Fire(character, weaponSprite, position, muzzleName, allegiance, angle);
        }

        ///<summary>
        ///Fire the weapon, given a character, position and angle.
        ///Angle should be -90 through 270 in radians.
        ///</summary>
        public virtual void Fire(THCharacter character, Vector2 position, string muzzleName, THAllegiance allegiance, float angle)
        {
            if (character != null)
            {
                Fire(character, character.GetSprite(), position, muzzleName, allegiance, angle);
            }
            else
            {
                // Without a character there is no sprite. The muzzle flash code below then uses
                // the passed allegiance.
                Fire(null, null, position, muzzleName, allegiance, angle);
            }
        }

        public virtual THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            return new THProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned);
        }

        ///<summary>
        /// Fire the weapon, given a sprite to get muzzle points from, a muzzle name, a position, and the angle.
        /// Angle should be -90 through 270 in radians.
        ///</summary>
        public virtual void Fire(THCharacter character, THBaseSprite weaponSprite, Vector2 position, string muzzleName, THAllegiance allegiance, float angle)
        {
            if (mFireSoundEffect != null)
            {
                mFireSoundEffect.Play();
            }

            // A projectile count of 0 or less fires no projectiles, but the sound and muzzle flash
            // still play.
            if (mWeaponData.mNumProjectiles == 1)
            {
                mLastProjectile = CreateProjectile(character, position, allegiance, angle);
                // The null check lets a CreateProjectile override suppress the shot. The spread
                // loop below does not check for null.
                if (mLastProjectile != null)
                {
                    // Add the projectile to the effects manager.
                    THGame.GetGameplay().GetEffectsManager().AddProjectile(mLastProjectile);
                }
            }
            else if (mWeaponData.mNumProjectiles > 1)
            {
                // Multi shot - for now, assume an even spread in a direct line from the firing position at some angular width.
                float spreadAngle = MathHelper.ToRadians(mWeaponData.mProjectileSpreadAngle);
                // The count is above 1 here, so the divisor is at least 1. For example, 30 degrees
                // over 3 shots gives shots at angle-15, angle and angle+15 degrees.
                float spreadInterval = spreadAngle / (mWeaponData.mNumProjectiles - 1);
                float currentAngle = angle - (spreadAngle / 2.0f);
                for (int i = 0; i < mWeaponData.mNumProjectiles; ++i)
                {
                    mLastProjectile = CreateProjectile(character, position, allegiance, currentAngle);

                    // Add the projectile to the effects manager.
                    THGame.GetGameplay().GetEffectsManager().AddProjectile(mLastProjectile);

                    // Add in the spread angle to direct the next shot.
                    currentAngle += spreadInterval;
                }
            }

            if (string.IsNullOrEmpty(GetMuzzleFlashName()) == false)
            {
                THSpriteExplosionData spriteExplosionData = THGame.GetGameplay().GetEffectsManager().GetSpriteExplosionData(GetMuzzleFlashName());
                // The flash is attached to the weapon sprite's named muzzle, so it follows that
                // muzzle rather than the spawn position.
                THSpriteExplosion spriteExplosion = new THSpriteExplosion(spriteExplosionData, this, character, weaponSprite, muzzleName, character != null ? character.GetAllegiance() : allegiance);
                spriteExplosion.SetOverallScale(GetMuzzleFlashScale());
                if(mWeaponData.mFlashCausesDamage == true)
                {
                    spriteExplosion.SetCausesDamage(true);
                }
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(spriteExplosion);
            }
        }

        ///<summary>
        /// Update the weapon - return true if the weapon is actually firing.
        /// This will refresh a weapon's animation, etc.
        ///</summary>
        public virtual bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            // The skewer list is updated every frame, whether or not the weapon fires.
            mSkewerList.Update(elapsedFrames);
            return false;
        }

        ///<summary>
        /// Draw the weapon, if appropriate, in back of the wielder.
        ///</summary>
        public virtual void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
        }

        ///<summary>
        /// Draw the weapon, if appropriate, in front of the wielder.
        ///</summary>
        public virtual void DrawFront(SpriteBatch spriteBatch, THCamera camera)
        {
        }

        public virtual void OnProjectileAgeDeath()
        {
        }
    }
}
