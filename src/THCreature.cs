/*
 * Runs one data-driven creature: the constructor builds stats, sprite, melee weapon and sounds
 * from a THCreatureData record. Each update, a live creature tests its own collision bounds and
 * attached sprites against its opponents and deals melee hits through a skewer list. A dying
 * creature instead counts down its death ticks, spawning periodic explosions, and then calls Die.
 * TakeDamage reduces hit points and glitch points and leads into BeginDeath, Die or Glitch; Die
 * spawns shatter, explosions, item drops and the death sound. Draw picks a shader technique from
 * the glitch visual, glitch amount and damage flash state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
    /// <summary>
    /// Creature character whose behaviour comes almost entirely from mCreatureData; subclasses hook
    /// in through the virtual getters, Die(bool), OnDamageDealt and the collision methods.
    /// </summary>
    internal class THCreature : THCharacter
    {
        /// <summary>
        /// Shared spawn counter; each constructor copies it into mCreatureIndex and then increments
        /// it, and nothing shown here resets it.
        /// </summary>
        public static int mCreaturesSpawned;

        /// <summary>
        /// Source record for stats, sprites, sounds, drop chances and death and glitch behaviour;
        /// most getters read straight from it.
        /// </summary>
        public THCreatureData mCreatureData;
        protected THWeapon mMeleeWeapon;
        /// <summary>
        /// Skewer list through which every melee hit in UpdateInternal is applied; it is updated
        /// only while the melee weapon is active.
        /// </summary>
        THSkewerList mMeleeSkewerList;
        public THSoundEffect mHurtSound;
        /// <summary>
        /// Created only when the data lists additional sounds and otherwise left null, which
        /// GetAdditionalSound allows for. A later entry with the same name replaces an earlier one.
        /// </summary>
        Dictionary<string, THSoundEffect> mAdditionalSounds;
        /// <summary>
        /// Frames left in the dying phase; BeginDeath sets it from mDeathDuration and
        /// UpdateInternal counts it down to the final Die call.
        /// </summary>
        public float mDeathTicks;
        /// <summary>
        /// Countdown to the next periodic explosion while dying; it starts at 0, so the first dying
        /// update fires one at once.
        /// </summary>
        public float mDeathExplosionTicks;

        /// <summary>
        /// This creature's position in spawn order; Draw uses it to offset the pulse and to key the
        /// glitch visual.
        /// </summary>
        public int mCreatureIndex;
        /// <summary>
        /// Set only by an ADDRESS glitch whose data names a visual; while non-null, Draw uses
        /// GlitchTechnique.
        /// </summary>
        THGlitchVisual mGlitchVisual;
        /// <summary>
        /// Created lazily on the first mount, so it stays null until a hero mounts.
        /// </summary>
        protected List<THHero> mMountedHeroes;

        // This is used to coordinate item drop amounts between all hits from the same source
        protected THFastRandom mDropRandom;
        
        public THCreature(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(position)
        {
            // Seeded once from the base class generator, so this creature's drop rolls come from a
            // stream of their own.
            mDropRandom = new THFastRandom(mRandom.Next());

            mCreatureData = creatureData;

            mAllegiance = creatureData.mAllegiance;

            // Current and maximum values both start at the data value, so a fresh creature is at
            // full health and full glitch points.
            mHitPoints = creatureData.mHitPoints;
            mMaxHitPoints = creatureData.mHitPoints;
            mGlitchPoints = creatureData.mGlitchPoints;
            mMaxGlitchPoints = creatureData.mGlitchPoints;

            // A multi-sprite takes precedence over a plain sprite sheet. If neither string is set,
            // no sprite is assigned here, which is why several methods check mSprite or GetSprite
            // for null.
            if (!string.IsNullOrEmpty(creatureData.mMultiSpriteXML))
                mSprite = new THMultiSprite(content, creatureData.mMultiSpriteXML, "Content/Art/Sprites/Packed/" + creatureData.mProxySpriteSheet);
            else if (!string.IsNullOrEmpty(creatureData.mSpriteSheet))
                mSprite = new THSprite(content, "Content/Art/Sprites/Packed/" + creatureData.mSpriteSheet, creatureData.mColorScheme);

            // Looked up by creature name; when it is null, UpdateInternal skips all melee checks.
            mMeleeWeapon = THGame.GetGameplay().GetCreatureFactory().GetMeleeWeapon(mCreatureData.mName);
            mMeleeSkewerList = new THSkewerList(10, -1, 6.0f);

            // The second argument is the instance limit, in the same position where the additional
            // sounds pass mMaxInstances.
            if (!string.IsNullOrEmpty(creatureData.mHurtSound))
                mHurtSound = THGame.mGame.mAudio.CreateSoundEffect(creatureData.mHurtSound, 4);

            if (mCreatureData.mAdditionalSounds != null && mCreatureData.mAdditionalSounds.Count > 0)
            {
                mAdditionalSounds = new Dictionary<string, THSoundEffect>();

                foreach (THSoundEffectEntryData dataEntry in mCreatureData.mAdditionalSounds)
                {
                    THSoundEffect newSoundEffect = THGame.mGame.mAudio.CreateSoundEffect(dataEntry.mFileName, dataEntry.mMaxInstances);
                    mAdditionalSounds[dataEntry.mName] = newSoundEffect;
                }
            }

            // Index taken before the increment, so the first creature spawned gets 0 and the next
            // gets 1.
            mCreatureIndex = mCreaturesSpawned;
            mCreaturesSpawned++;
        }

        /// <summary>
        /// Preloads the death explosion and distortion so Die and the dying phase can start them
        /// later. The distortion uses the same graphics-detail test that Die applies when it starts
        /// it.
        /// </summary>
        public override void OnRoomEnter(THRoom room)
        {
            if (!string.IsNullOrEmpty(mCreatureData.mDeathExplosion))
                THGame.GetGameplay().GetEffectsManager().CacheExplosion(mCreatureData.mDeathExplosion);
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0 && !string.IsNullOrEmpty(mCreatureData.mDeathDistortion))
                THGame.GetGameplay().GetEffectsManager().CacheExplosion(mCreatureData.mDeathDistortion);

            base.OnRoomEnter(room);
        }

        public THCreatureData GetCreatureData()
        {
            return mCreatureData;
        }

        public THWeapon GetMeleeWeapon()
        {
            return mMeleeWeapon;
        }

        public override int GetHardness()
        {
            return mCreatureData.mHardness;
        }

        public override int GetGlitchLevel()
        {
            return mCreatureData.mGlitchLevel;
        }

        /// <summary>
        /// Returns null both when no additional sounds exist and when the name is absent; Die looks
        /// up "Death" this way.
        /// </summary>
        public THSoundEffect GetAdditionalSound(string name)
        {
            if (mAdditionalSounds != null && mAdditionalSounds.ContainsKey(name))
                return mAdditionalSounds[name];

            return null;
        }

        
        /// <summary>
        /// Shared creature shader from gameplay; subclasses may override it to return another
        /// effect.
        /// </summary>
        public virtual Effect GetEffect()
        {
            return THGame.GetGameplay().GetCreatureEffect();
        }

        public override bool IsGlitchable()
        {
            return mCreatureData.mGlitchable;
        }

        /// <summary>
        /// True only while the creature is currently ADDRESS-glitched and its data opts into
        /// throughput effects.
        /// </summary>
        public override bool ThroughputGlitched()
        {
            return IsGlitched(THGlitchType.ADDRESS) && mCreatureData.mGlitchAffectsThroughput;
        }

        /// <summary>
        /// Order matters here: base handling first, then the hurt sound, a difficulty-scaled hit
        /// point loss and the death check, and only for survivors the flash, stun and glitch
        /// damage. A killing blow therefore applies no glitch damage.
        /// </summary>
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            base.TakeDamage(weapon, attacker, ref collisionResults);

            // Hit sound
            if (weapon.GetDamage() > 0 && mHurtSound != null)
                mHurtSound.Play();

            int damage = weapon.GetDamage();
            // A null attacker counts as non-friendly and always deals full damage.
            if (attacker != null && attacker.GetAllegiance() == THAllegiance.FRIEND)
            {
                // On HARD, friendly attackers deal 90% and the result is truncated: 15 becomes
                // 13.5 and then 13, and a 1-damage hit becomes 0.
                if (THGame.mGame.GetCurrentSave().mDifficulty == THDifficultySetting.HARD)
                    damage = (int)(damage * 0.9f);
            }

            SubtractHitPoints(damage);

            // Returns DIED as soon as hit points reach zero or below; BeginDeath decides between a
            // timed dying phase and an immediate Die.
            if (GetHitPoints() <= 0)
            {
                BeginDeath();
                return THDamageResult.DIED;
            }
            else
            {
                // Uses the scaled damage, so a hit reduced to 0 on HARD causes no flash and no
                // stun, although the hurt sound above still played.
                if (damage > 0)
                {
                    mDamageFlashFrames = mMaxDamageFlashFrames;

                    if (weapon.CausesStun())
                        mDamageStunFrames = mMaxDamageStunFrames;
                }

                int glitchDamage = weapon.GetGlitchDamage();
                // Glitch damage lands only while the cooldown is exactly zero.
                if (mGlitchCooldownFrames == 0.0f && glitchDamage > 0)
                {
                    // An ADDRESS-glitched creature ignores more ADDRESS glitch damage and reports
                    // NONE, even though hit points were already reduced above.
                    if (weapon.mWeaponData.mGlitchType == THGlitchType.ADDRESS && IsGlitched(THGlitchType.ADDRESS))
                        return THDamageResult.NONE;

                    // Worked example: 10 glitch points and 4 glitch damage leave 6 and play the
                    // damage sound; a further 6 reaches 0 and triggers Glitch.
                    mGlitchPoints -= glitchDamage;
                    // Recorded even when the creature does not glitch yet; Draw reads
                    // mLastGlitchLevel to choose the glitch colours.
                    mLastGlitchType = weapon.mWeaponData.mGlitchType;
                    mLastGlitchLevel = weapon.mWeaponData.mGlitchLevel;

                    if (mGlitchPoints <= 0)
                    {
                        // Clamped so negative overflow such as -3 is stored as 0 before Glitch
                        // runs.
                        mGlitchPoints = 0;
                        Glitch(weapon.mWeaponData.mGlitchType);
                    }
                    else
                    {
                        // Generic glitch damaged sound
                        THSoundEffect sound = THGame.mGame.mAudio.mGlitchDamageSound;

                        // Play the sound with a random pan amount
                        if (sound != null)
                            sound.Play((float)(THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f));
                    }
                }

                return THDamageResult.WOUNDED;
            }
        }


        /// <summary>
        /// Guarded so that repeated killing blows, or calls on an already dead creature, do
        /// nothing.
        /// </summary>
        public override void BeginDeath()
        {
            if (!mIsDying && mIsAlive)
            {
                mHitPoints = 0;

                // A positive duration starts the dying phase that UpdateInternal counts down; zero
                // or less dies at once.
                if (mCreatureData.mDeathDuration > 0.0f)
                {
                    mIsDying = true;
                    mDeathTicks = mCreatureData.mDeathDuration;
                    // Zero so that the first dying update spawns an explosion immediately.
                    mDeathExplosionTicks = 0;
                }
                else
                {
                    Die();
                }
            }
        }

        /// <summary>
        /// Default death path with item drops enabled; both TakeDamage and the death timer reach
        /// it.
        /// </summary>
        public override void Die()
        {
            Die(true);
        }


        /// <summary>
        /// Returns early once the creature is no longer alive, so the effects, drops and sound
        /// happen at most once per death through this path.
        /// </summary>
        public virtual void Die(bool enableItemDrop)
        {
            if (!mIsAlive)
                return;

            mHitPoints = 0;

            base.Die();

            // Centre of the sprite's world collision bounds, used as the origin for the death
            // explosion and distortion.
            Vector2 worldOrigin = mSprite.GetWorldCollisionBounds().mCenter;

            if (!string.IsNullOrEmpty(mCreatureData.mDeathShatter))
            {
                Effect effect = THGame.GetGameplay().GetCreatureEffect();
                THSpriteShatterData shatterData = THGame.GetGameplay().GetEffectsManager().GetSpriteShatterData(mCreatureData.mDeathShatter);
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

                // Runs the shatter the number of times given by the shatter data, adding particles
                // on each pass.
                for (int i = 0; i < shatterData.GetNumIterations(); i++)
                    THSpriteShatter.DoSpriteShatter(particleManager, shatterData, mSprite, effect);
            }

            // Only creatures with no dying phase get the explosion here; creatures with a dying
            // phase already spawned periodic explosions in UpdateInternal.
            if (mCreatureData.mDeathDuration == 0.0f && !string.IsNullOrEmpty(mCreatureData.mDeathExplosion))
                THGame.GetGameplay().GetEffectsManager().StartExplosion(mCreatureData.mDeathExplosion, worldOrigin);

            // Same graphics-detail test as the caching in OnRoomEnter.
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0 && !string.IsNullOrEmpty(mCreatureData.mDeathDistortion))
                THGame.GetGameplay().GetEffectsManager().StartExplosion(mCreatureData.mDeathDistortion, worldOrigin);

            // Die(false) lets subclasses die without producing drops.
            if (enableItemDrop)
                CreateItemDrop();

            THSoundEffect deathSound = GetAdditionalSound("Death");

            if (deathSound != null)
                deathSound.Play();
        }

        /// <summary>
        /// Records the glitch in the save. An ADDRESS glitch can replace this creature with a
        /// corrupt one and attach a glitch visual.
        /// </summary>
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            THGame.mGame.GetCurrentSave().AddGlitchedCreature(mCreatureData.mName);

            if (glitchType == THGlitchType.ADDRESS)
            {
                // Spawn a new corrupt version of this creature
                if (!string.IsNullOrEmpty(mCreatureData.mGlitchCreature))
                {
                    // The factory builds the replacement from this creature; the replacement is
                    // added to the current room.
                    THCreature creature = THGame.GetGameplay().GetCreatureFactory().CorruptCreature(this);
                    THGame.GetGameplay().GetCurrentRoom().AddCreature(creature);
                    
                    // And destroy this current creature
                    mIsAlive = false;
                }

                // Spawn a visual effect for the corrupt state
                if (!string.IsNullOrEmpty(mCreatureData.mGlitchVisual))
                {
                    THGlitchManager newManager = THGame.GetGameplay().GetCurrentRoom().GetGlitchManager();
                    mGlitchVisual = newManager.CreateGlitchVisual(mCreatureData.mGlitchVisual);
                }
            }
        }

        public virtual float GetHealthDropChance()
        {
            return mCreatureData.mHealthDropChance;
        }

        /// <summary>
        /// Half the health chance: a health chance of 0.2 gives a bomb chance of 0.1.
        /// </summary>
        public virtual float GetBombDropChance()
        {
            return mCreatureData.mHealthDropChance / 2.0f;
        }

        internal void CreateItemDrop()
        {
            CreateItemDrop(false);
        }

        /// <summary>
        /// A single roll picks one outcome. Rolls below healthDropChance drop health, rolls in
        /// [healthDropChance, healthDropChance + bombDropChance) drop a bomb, and higher rolls drop
        /// nothing.
        /// </summary>
        internal void CreateItemDrop(bool force)
        {
            float healthDropChance;

            if (force)
            {
                // Forcing sets the health band to 1.0, so any roll below 1 drops health.
                healthDropChance = 1.0f;
            }
            else
            {
                // Example: base 0.2, doubled to 0.4 when the hero is at 20/100 hit points, then
                // scaled by the difficulty multiplier.
                healthDropChance = GetHealthDropChance();

                // Increase the item drop percentage if hero's hp is less than or equal to 25% of his maximum hp (to aid in low health gameplay)
                if ((float)THGame.GetGameplay().GetHero().GetHitPoints() / (float)THGame.GetGameplay().GetHero().GetMaxHitPoints() <= 0.25f)
                    healthDropChance *= 2.0f;

                // Forced drops skip both the low-health boost and this difficulty multiplier.
                healthDropChance *= THGame.mGame.GetCurrentSave().GetHealthDropPercentDifficultyMultiplier();
            }

            // Taken from the unboosted data chance, so the health boost above does not change it.
            float bombDropChance = GetBombDropChance();

            // Bombs don't drop if disabled
            if (THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() == 0)
            {
                bombDropChance = 0.0f;
            }
            // Increase the bomb drop percentage if the number of bombs current is less than or equal to 25% of the maximum number of bombs
            else if ((float)THGame.mGame.GetCurrentSave().GetGlitchBombs() / (float)THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() <= 0.25f)
            {
                bombDropChance *= 2.0f;
            }

            RectangleF spriteRect = mSprite.GetWorldCollisionBounds().CreateBoundingRect();
            Vector2 spritePos = spriteRect.Center;
            // One roll decides between health, bomb and nothing, so at most one of these drop
            // types occurs.
            float randomFloat = mDropRandom.NextFloat();

            // Create health
            if (randomFloat < healthDropChance)
            {
                THItemData smallHealthData = THGame.mGame.GetItemFactory().GetItemData("HealthDrop0");
                THItemData largeHealthData = THGame.mGame.GetItemFactory().GetItemData("HealthDrop1");

                // Calculate the total amount of hp we want to drop
                int totalHealthToDrop = mCreatureData.mHitPoints / 5;
                totalHealthToDrop = (int)(totalHealthToDrop * THGame.mGame.GetCurrentSave().GetHealthDropAmountDifficultyMultiplier());

                // Calculate the number of each health item we want to drop
                int maxLargeHealthNeeded = totalHealthToDrop / (int)largeHealthData.mValue;

                int numSmallsToDrop = (totalHealthToDrop - maxLargeHealthNeeded * (int)largeHealthData.mValue) / (int)smallHealthData.mValue;

                // Drop a maximum of half of the largest dimension of the enemy's sprite rect in pixels, or 8 pixels, whichever is greater
                float maxOffset = Math.Max(Math.Max(spriteRect.Width, spriteRect.Height), 16.0f) / 2.0f;

                // Create the smalls
                for (int i = 0; i < numSmallsToDrop; i++)
                {
                    float randomXpercent = (float)mDropRandom.NextDouble();
                    // The square root of a uniform value spreads the points evenly over the disc's
                    // area instead of bunching them at the centre.
                    randomXpercent = (float)Math.Sqrt(randomXpercent);
                    randomXpercent *= maxOffset;

                    // Uniform angle over the full circle; together with the radius this places the
                    // drop at a random point within maxOffset of the centre.
                    float angle = (float)mDropRandom.NextDouble() * MathHelper.TwoPi;
                    float dx = (float)Math.Cos(angle) * randomXpercent;
                    float dy = (float)Math.Sin(angle) * randomXpercent;
                    Vector2 delta = new Vector2(dx, dy);

                    Vector2 newHealthPos = delta + spritePos;

                    THConsumableItem newHealth = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop0", newHealthPos);
                    THGame.GetGameplay().GetCurrentRoom().AddConsumable(newHealth);
                }

                // Create the larges
                for (int i = 0; i < maxLargeHealthNeeded; i++)
                {
                    float randomXpercent = (float)mDropRandom.NextDouble();
                    randomXpercent = (float)Math.Sqrt(randomXpercent);
                    randomXpercent *= maxOffset;

                    float angle = (float)mDropRandom.NextDouble() * MathHelper.TwoPi;
                    float dx = (float)Math.Cos(angle) * randomXpercent;
                    float dy = (float)Math.Sin(angle) * randomXpercent;
                    Vector2 delta = new Vector2(dx, dy);

                    Vector2 newHealthPos = delta + spritePos;

                    THConsumableItem newHealth = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop1", newHealthPos);
                    THGame.GetGameplay().GetCurrentRoom().AddConsumable(newHealth);
                }
            }
            // Create glitch bomb
            else if (randomFloat < healthDropChance + bombDropChance)
            {
                // A bomb is placed exactly at the sprite centre, with no offset.
                THConsumableItem newBomb = THGame.mGame.GetItemFactory().CreateConsumable("GlitchBombDrop", spritePos);
                THGame.GetGameplay().GetCurrentRoom().AddConsumable(newBomb);
            }
        }

        /// <summary>
        /// Hook that UpdateInternal calls whenever a melee skewer returns anything other than NONE;
        /// it does nothing here.
        /// </summary>
        protected virtual void OnDamageDealt() { }

        /// <summary>
        /// Keeps at most one entry per hero; a repeat mount is ignored.
        /// </summary>
        public virtual void OnHeroMount(THHero hero)
        {
            if (mMountedHeroes == null)
                mMountedHeroes = new List<THHero>();

            if (!mMountedHeroes.Contains(hero))
                mMountedHeroes.Add(hero);
        }

        /// <summary>
        /// Does nothing when no list exists or the hero was never mounted.
        /// </summary>
        public virtual void OnHeroDismount(THHero hero)
        {
            if (mMountedHeroes != null && mMountedHeroes.Contains(hero))
                mMountedHeroes.Remove(hero);
        }

        public override void OnRoomExit(THRoom room)
        {
            base.OnRoomExit(room);
        }

        /// <summary>
        /// Returns null if no hero has ever mounted this creature.
        /// </summary>
        public List<THHero> GetMountedHeroes()
        {
            return mMountedHeroes;
        }

        // AOE weapons use this function
        public bool ComputeAOECharacterCollisionAndDamage(THAllegiance wielderAllegiance, THCollidable weaponBounds, List<THCollisionResults> resultsList)
        {
            // Results for every hit are added to resultsList. The |= operator does not
            // short-circuit, so every attached sprite is still tested after a hit.
            bool foundSomething = false;

            // Dead, dying, friendly or sprite-less creatures can never be hit.
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                foundSomething = weaponBounds.ComputeAOECollision(mSprite.GetWorldCollisionBounds(), resultsList);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    foundSomething |= weaponBounds.ComputeAOECollision(mSprite.GetAttachedSprite(i).GetWorldCollisionBounds(), resultsList);
                }
            }

            return foundSomething;
        }

        // Single target weapons use this function
        public virtual void ComputeDeepestEnemyCollision(THAllegiance wielderAllegiance, THCollidable weaponBounds, ref float maxDepth, ref THCollisionResults collisionResults)
        {
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                bool foundSomething = false;
                foundSomething = weaponBounds.ComputeDeepestCollision(mSprite.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    foundSomething |= weaponBounds.ComputeDeepestCollision(mSprite.GetAttachedSprite(i).GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);
                }

                // Claims the results for this creature whenever any of its bounds reports a
                // collision.
                if (foundSomething)
                    collisionResults.mCharacter = this;
            }
        }
        
        public bool ComputeAOERayCharacterCollisionAndDamage(THAllegiance wielderAllegiance, THRay ray, List<THCollisionResults> resultsList)
        {
            bool foundSomething = false;

            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                // Passes this so each added result can name the creature that was hit.
                foundSomething = mSprite.GetWorldCollisionBounds().ComputeAOERayCollision(ref ray, resultsList, this);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    foundSomething |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeAOERayCollision(ref ray, resultsList, this);
                }
            }

            return foundSomething;
        }

        /// <summary>
        /// Same gating as the other queries. This version leaves filling in results to the bounds'
        /// ray test and does not set mCharacter itself.
        /// </summary>
        public virtual bool ComputeDeepestRayEnemyCollision(THAllegiance wielderAllegiance, ref THRay ray, ref THCollisionResults results)
        {
            bool foundSomething = false;

            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance))
            {
                if (GetSprite() != null)
                {
                    foundSomething = mSprite.GetWorldCollisionBounds().ComputeDeepestRayCollision(ref ray, ref results);

                    for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                    {
                        foundSomething |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeDeepestRayCollision(ref ray, ref results);
                    }
                }
            }

            return foundSomething;
        }


        public virtual float GetSpeedFactor()
        {
            return mCreatureData.mSpeedFactor;
        }

        /// <summary>
        /// Scales time for everything in the base update. With a speed factor of 0.5, a 2-frame
        /// step is applied as 1 frame, so timers and the death countdown run at half speed.
        /// </summary>
        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames * GetSpeedFactor());
        }

        /// <summary>
        /// A live creature with a sprite checks its melee contact. A dying creature with ticks left
        /// advances its death timer and explosions. The base update runs in every case.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !IsDying() && mSprite != null)
            {
                if (!mPaused && mMeleeWeapon != null)
                {
                    mMeleeSkewerList.Update(elapsedFrames);

                    // Checked only in debug builds: creature melee weapons must have zero swing
                    // and stab durations.
                    Debug.Assert(mMeleeWeapon.mWeaponData.mSwingDuration == 0.0f && mMeleeWeapon.mWeaponData.mStabDuration == 0.0f, "CreatureMeleeWeapons should currently have a swing and duration of 0.0f");

                    // Fills the reused scratch list with this creature's current opponents.
                    GetOpponents(mOpponentsScratch);

                    foreach (THCharacter targetCharacter in mOpponentsScratch)
                    {
                        // Reset for each target, so the deepest contact is found per opponent and
                        // not across all of them.
                        float maxDepth = 0.0f;
                        THCollisionResults collisionResults = new THCollisionResults();

                        // Tests the body and then each attached sprite; |= keeps earlier hits and
                        // tests all of them.
                        bool foundSomething = mSprite.GetWorldCollisionBounds().ComputeDeepestCollision(targetCharacter.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);

                        for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                        {
                            foundSomething |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeDeepestCollision(targetCharacter.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);
                        }

                        // A hit needs a contact, the lowest bit of mSourceFlags set on the deepest
                        // contact, and the weapon's approval of the target's flags.
                        if (foundSomething && ((collisionResults.mSourceFlags & 1u) != 0) && mMeleeWeapon.CanDamageCharacter(collisionResults.mTargetFlags, targetCharacter))
                        {
                            THCollisionDirs collisionDirs = THCollisionDirs.None;

                            // Direction is worked out from the hero's position, not from
                            // targetCharacter's; equal coordinates fall to Right and Bottom.
                            if (mPosition.X < THGame.GetGameplay().GetHero().mPosition.X)
                                collisionDirs |= THCollisionDirs.Left;
                            else
                                collisionDirs |= THCollisionDirs.Right;

                            if (mPosition.Y < THGame.GetGameplay().GetHero().mPosition.Y)
                                collisionDirs |= THCollisionDirs.Top;
                            else
                                collisionDirs |= THCollisionDirs.Bottom;

                            THDamageResult skewerResult = mMeleeSkewerList.SkewerCharacter(mMeleeWeapon, targetCharacter, this, ref collisionResults, collisionDirs);

                            if (skewerResult != THDamageResult.NONE)
                                OnDamageDealt();
                        }
                    }
                }
            }
            else if (IsDying() && mDeathTicks > 0.0f)
            {
                mDeathTicks -= elapsedFrames;

                // Die runs once the ticks run out, but the explosion step below still runs in this
                // same update.
                if (mDeathTicks <= 0.0f)
                    Die();

                mDeathExplosionTicks -= elapsedFrames;

                if (mDeathExplosionTicks < 0.0f)
                {
                    // The period is added rather than assigned, so overshoot carries over: with a
                    // period of 10, ticks at -3 become 7. A period of 0 fires on every update.
                    mDeathExplosionTicks += mCreatureData.mDeathExplosionPeriod;

                    if (!string.IsNullOrEmpty(mCreatureData.mDeathExplosion))
                    {
                        Rectangle explodeRect = (Rectangle)mSprite.GetWorldCollisionBounds().CreateBoundingRect();
                        // Random.Next excludes the upper bound, so the explosion point lies inside
                        // the bounding rectangle, apart from its right and bottom edges.
                        float explodeX = THGame.mGame.GetDateTimeRandom().Next(explodeRect.Left, explodeRect.Right);
                        float explodeY = THGame.mGame.GetDateTimeRandom().Next(explodeRect.Top, explodeRect.Bottom);

                        Vector2 explodePos = new Vector2(explodeX, explodeY);
                        THGame.GetGameplay().GetEffectsManager().StartExplosion(mCreatureData.mDeathExplosion, explodePos);
                    }
                }
            }
            
            // Runs for live, dying and dead creatures alike.
            base.UpdateInternal(elapsedFrames);
        }
        
        /// <summary>
        /// Draws nothing once the creature is not alive or is hidden. Otherwise it picks one
        /// technique in priority order: glitch visual, then glitch amount, then damage flash, then
        /// default.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive && mSprite != null && mSprite.GetVisible())
            {
                // A zero pulse colour turns pulsing off. Otherwise the rate is passed as
                // 1/mPulseRate and mCreatureIndex feeds the last argument.
                if (mCreatureData.mPulseColor != Vector4.Zero)
                {
                    float pulseValue = THGame.mGame.mAudio.GetPulseValue(1.0f / mCreatureData.mPulseRate, 1.5f, mCreatureIndex + 0.5f);
                    // Divides by 255, so colour data given in 0–255 reaches the shader in the 0–1
                    // range.
                    Vector4 pulseColor = mCreatureData.mPulseColor * pulseValue * (1.0f / 255.0f);
                    THGraphics.SetEffectParameter(effect, "PulseColor", pulseColor);
                }

                if (mGlitchVisual != null)
                {
                    effect.CurrentTechnique = effect.Techniques["GlitchTechnique"];

                    Texture2D tex = ((THSprite)mSprite).GetTexture();
                    THFrameData frameData = ((THSprite)mSprite).GetCurrentFrame();

                    Vector2 atlasOffset = new Vector2(frameData.mU, frameData.mV);
                    // Subtracting the crop expresses the frame's pivot relative to the cropped
                    // image in the atlas.
                    Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
                    THGraphics.SetEffectParameter(effect, "Origin", origin);
                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(tex.Width, tex.Height));
                    // X carries the damage flash scaled by 1/20 and Z the glitch amount; Y and W
                    // stay 0.
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20.0f, 0.0f, GetGlitchAmount(), 0.0f));

                    Vector3 cellColor, outlineColor;

                    // Glitch levels of 1 or below get the cyan-blue pair of colours, and higher
                    // levels get the red-magenta pair.
                    if (mLastGlitchLevel <= 1)
                    {
                        cellColor = new Vector3(0.4f, 0.99f, 0.99f);
                        outlineColor = new Vector3(0.0f, 0.4f, 0.8f);
                    }
                    else
                    {
                        cellColor = new Vector3(0.99f, 0.3f, 0.3f);
                        outlineColor = new Vector3(0.8f, 0.0f, 0.4f);
                    }

                    THGraphics.SetEffectParameter(effect, "GlitchCellColor", cellColor);
                    THGraphics.SetEffectParameter(effect, "GlitchOutlineColor", outlineColor);

                    // Must be called before spriteBatch.Begin and paired with EndDrawCommon after
                    // spriteBatch.End, as done below.
                    mGlitchVisual.BeginDrawCommon(mCreatureIndex, spriteBatch, effect);
                }
                else if (GetGlitchAmount() > 0.0f)
                {
                    effect.CurrentTechnique = effect.Techniques["GlitchDamageTechnique"];

                    Texture2D tex = ((THSprite)mSprite).GetTexture();
                    THFrameData frameData = ((THSprite)mSprite).GetCurrentFrame();

                    Vector2 atlasOffset = new Vector2(frameData.mU, frameData.mV);
                    Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
                    THGraphics.SetEffectParameter(effect, "Origin", origin);
                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(tex.Width, tex.Height));
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20.0f, 0.0f, GetGlitchAmount(), 0.0f));

                    Vector3 cellColor, outlineColor;

                    if (mLastGlitchLevel <= 1)
                    {
                        cellColor = new Vector3(0.4f, 0.99f, 0.99f);
                        outlineColor = new Vector3(0.0f, 0.4f, 0.8f);
                    }
                    else
                    {
                        cellColor = new Vector3(0.99f, 0.3f, 0.3f);
                        outlineColor = new Vector3(0.8f, 0.0f, 0.4f);
                    }

                    THGraphics.SetEffectParameter(effect, "GlitchCellColor", cellColor);
                    THGraphics.SetEffectParameter(effect, "GlitchOutlineColor", outlineColor);
                }
                else if (mDamageFlashFrames > 0.0f)
                {
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20.0f, 0.0f, 0.0f, 0.0f));
                }
                else
                {
                    // Clearing the parameter keeps a flash or glitch value from an earlier draw
                    // from lingering on the shared effect.
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }

                // Immediate mode, so the parameters set above apply to this batch.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                // For each pass of the chosen technique, the sprite is drawn and then that pass is
                // applied.
                foreach (var pass in effect.CurrentTechnique.Passes)
                {
                    mSprite.Draw(spriteBatch);
                    pass.Apply();
                }

                spriteBatch.End();

                // Closes the glitch visual after the batch has ended, matching the BeginDrawCommon
                // call above.
                if (mGlitchVisual != null)
                    mGlitchVisual.EndDrawCommon(spriteBatch);
            }
        }
    }
}
