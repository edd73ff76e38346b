/*
 * Builds a creature from its data record (hit points, glitch points, sprite, sounds, melee weapon)
 * and runs its combat life. Incoming hits go through TakeDamage, which subtracts hit and glitch
 * points and may start death or a glitch. Death is either immediate or timed: BeginDeath sets
 * mDeathTicks, and UpdateInternal counts it down with periodic explosions before calling Die. Die
 * plays shatter and explosion effects and rolls for an item drop. Each frame, Update scales time
 * by GetSpeedFactor, and a living creature with a melee weapon damages overlapping opponents
 * through its skewer list. Draw picks a shader technique from the glitch and damage-flash state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THCreature : THCharacter
    {
        static THCreature()
        {
        }

        /// <summary>
        /// Starting and maximum hit and glitch points are both copied from the data, so a fresh
        /// creature is at full health. A separate drop generator is seeded from mRandom, so
        /// item-drop rolls come from their own sequence.
        /// </summary>
        public THCreature(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(position)
        {
            mDropRandom = new THFastRandom(mRandom.Next());
            mCreatureData = creatureData;
            mAllegiance = creatureData.mAllegiance;

            mHitPoints = creatureData.mHitPoints;
            mMaxHitPoints = creatureData.mHitPoints;

            mGlitchPoints = creatureData.mGlitchPoints;
            mMaxGlitchPoints = creatureData.mGlitchPoints;

            // A multi-sprite XML takes precedence over a plain sprite sheet. When neither name is
            // set, this constructor assigns no sprite; UpdateInternal and Draw check mSprite for
            // null.
            if (!String.IsNullOrEmpty(creatureData.mMultiSpriteXML))
            {
                mSprite = new THMultiSprite(content, creatureData.mMultiSpriteXML, "Content/Art/Sprites/Packed/" + creatureData.mProxySpriteSheet);
            }
            else if (!String.IsNullOrEmpty(creatureData.mSpriteSheet))
            {
                mSprite = new THSprite(content, "Content/Art/Sprites/Packed/" + creatureData.mSpriteSheet, creatureData.mColorScheme);
            }

            mMeleeWeapon = THGame.GetGameplay().GetCreatureFactory().GetMeleeWeapon(mCreatureData.mName);
            mMeleeSkewerList = new THSkewerList(10, -1, 6);

            if (!String.IsNullOrEmpty(creatureData.mHurtSound))
            {
                mHurtSound = THGame.mGame.mAudio.CreateSoundEffect(creatureData.mHurtSound, 4);
            }

            // The named sound table is built only when the data lists extra sounds. A later entry
            // with a repeated name replaces the earlier one.
            if (mCreatureData.mAdditionalSounds != null && mCreatureData.mAdditionalSounds.Count > 0)
            {
                mAdditionalSounds = new Dictionary<string, THSoundEffect>();

                foreach (var additionalSoundData in mCreatureData.mAdditionalSounds)
                {
                    THSoundEffect soundEffect = THGame.mGame.mAudio.CreateSoundEffect(additionalSoundData.mFileName, additionalSoundData.mMaxInstances);
                    mAdditionalSounds[additionalSoundData.mName] = soundEffect;
                }
            }

            // mCreatureIndex is the number of creatures of any type constructed before this one.
            // Draw uses it so that each creature feeds a different value to the pulse and the
            // glitch visual.
            mCreatureIndex = mCreaturesSpawned;
            mCreaturesSpawned++;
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
        /// Returns null both when the creature has no extra sounds and when the name is unknown.
        /// </summary>
        public THSoundEffect GetAdditionalSound(string name)
        {
            if (mAdditionalSounds != null && mAdditionalSounds.ContainsKey(name))
            {
                return mAdditionalSounds[name];
            }
            return null;
        }

        /// <summary>
        /// Subclasses can override this; the default is the gameplay's shared creature effect.
        /// </summary>
        public virtual Effect GetEffect()
        {
            return THGame.GetGameplay().GetCreatureEffect();
        }

        public override bool IsGlitchable()
        {
            return mCreatureData.mGlitchable;
        }

        public override bool ThroughputGlitched()
        {
            return IsGlitched(THGlitchType.ADDRESS) && mCreatureData.mGlitchAffectsThroughput;
        }

        /// <summary>
        /// Order matters here. Hit points drop first, and a lethal hit returns DIED before any
        /// glitch damage is applied. Otherwise glitch points are only reduced while the glitch
        /// cooldown is zero.
        /// </summary>
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            base.TakeDamage(weapon, attacker, ref collisionResults);

            // The hurt sound uses the weapon's raw damage, so it still plays when the HARD scaling
            // below rounds the hit down to zero.
            if (weapon.GetDamage() > 0 && mHurtSound != null)
            {
                mHurtSound.Play();
            }

            int damage = weapon.GetDamage();
            // On HARD, hits from FRIEND attackers are cut to 90 percent and truncated. A hit of 15
            // becomes 13 (13.5 truncated), and a hit of 1 becomes 0, which then skips the flash
            // and stun below.
            if (attacker != null && attacker.GetAllegiance() == THAllegiance.FRIEND && THGame.mGame.GetCurrentSave().mDifficulty == THDifficultySetting.HARD)
            {
                damage = (int)(damage * 0.9f);
            }
            SubtractHitPoints(damage);
            if (GetHitPoints() <= 0)
            {
                BeginDeath();
                return THDamageResult.DIED;
            }
            else if (damage > 0)
            {
                mDamageFlashFrames = mMaxDamageFlashFrames;
                if (weapon.CausesStun())
                {
                    mDamageStunFrames = mMaxDamageStunFrames;
                }
            }

            int glitchDamage = weapon.GetGlitchDamage();
            if (mGlitchCooldownFrames == 0 && glitchDamage > 0)
            {
                // A second ADDRESS glitch on a creature that is already address-glitched is
                // refused and reported as NONE, even though hit points were already taken above.
                if (weapon.mWeaponData.mGlitchType == THGlitchType.ADDRESS && IsGlitched(THGlitchType.ADDRESS))
                {
                    return THDamageResult.NONE;
                }

                mGlitchPoints -= glitchDamage;
                mLastGlitchType = weapon.mWeaponData.mGlitchType;
                mLastGlitchLevel = weapon.mWeaponData.mGlitchLevel;

                // When glitch points run out they are clamped at zero and the creature glitches. A
                // partial hit only plays the glitch damage sound, with a random value between -1
                // and 1 passed to Play.
                if (mGlitchPoints <= 0)
                {
                    mGlitchPoints = 0;
                    Glitch(weapon.mWeaponData.mGlitchType);
                }
                else
                {
                    THSoundEffect snd = THGame.mGame.mAudio.mGlitchDamageSound;
                    if (snd != null)
                    {
                        snd.Play((float)(THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f));
                    }
                }
            }
            return THDamageResult.WOUNDED;
        }

        /// <summary>
        /// Repeat calls do nothing once the creature is dying or dead. A positive mDeathDuration
        /// starts a timed death that UpdateInternal counts down before calling Die; a duration of
        /// zero dies at once.
        /// </summary>
        public override void BeginDeath()
        {
            if (!mIsDying && mIsAlive)
            {
                mHitPoints = 0;

                if (mCreatureData.mDeathDuration > 0)
                {
                    mIsDying = true;
                    mDeathTicks = mCreatureData.mDeathDuration;
                    mDeathExplosionTicks = 0;
                }
                else
                {
                    Die();
                }
            }
        }

        public override void Die()
        {
            Die(true);
        }

        /// <summary>
        /// The mIsAlive guard means the effects and drops happen once. The collision centre is read
        /// after base.Die and used for the explosions. Bosses get a clone of the shared creature
        /// effect for their shatter particles.
        /// </summary>
        public virtual void Die(bool enableItemDrop)
        {
            if (!mIsAlive) return;

            mHitPoints = 0;

            base.Die();

            Vector2 center = mSprite.GetWorldCollisionBounds().mCenter;

            Effect creatureEffect = THGame.GetGameplay().GetCreatureEffect();
            if (this is THBoss)
            {
                creatureEffect = creatureEffect.Clone();
            }

            if (!String.IsNullOrEmpty(mCreatureData.mDeathShatter))
            {
                THSpriteShatterData spriteShatterData = THGame.GetGameplay().GetEffectsManager().GetSpriteShatterData(mCreatureData.mDeathShatter);
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

                for (int it = 0; it < spriteShatterData.GetNumIterations(); it++)
                {
                    THSpriteShatter.DoSpriteShatter(particleManager, spriteShatterData, mSprite, creatureEffect, Vector2.Zero);
                }
            }

            // Only instant deaths get the explosion here; timed deaths spawn theirs periodically
            // in UpdateInternal.
            if (mCreatureData.mDeathDuration == 0 && !String.IsNullOrEmpty(mCreatureData.mDeathExplosion))
            {
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(mCreatureData.mDeathExplosion, center, null, null, THAllegiance.NONE);
            }

            if (!String.IsNullOrEmpty(mCreatureData.mDeathDistortion))
            {
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(mCreatureData.mDeathDistortion, center, null, null, THAllegiance.NONE);
            }

            if (enableItemDrop)
            {
                CreateItemDrop();
            }
        }

        /// <summary>
        /// Every glitch is recorded in the save. An ADDRESS glitch with a mGlitchCreature entry
        /// swaps this creature for the factory's corrupted version. It sets mIsAlive false directly
        /// instead of calling Die, so no death effects or item drop run here.
        /// </summary>
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
            THGame.mGame.GetCurrentSave().AddGlitchedCreature(mCreatureData.mName);

            if (glitchType == THGlitchType.ADDRESS)
            {
                if (!String.IsNullOrEmpty(mCreatureData.mGlitchCreature))
                {
                    THCreature creature = THGame.GetGameplay().GetCreatureFactory().CorruptCreature(this);
                    THGame.GetGameplay().GetCurrentRoom().AddCreature(creature);

                    mIsAlive = false;
                }

                // Once a glitch visual is assigned, Draw takes the GlitchTechnique path for this
                // creature.
                if (!String.IsNullOrEmpty(mCreatureData.mGlitchVisual))
                {
                    THGlitchManager glitchManager = THGame.GetGameplay().GetCurrentRoom().GetGlitchManager();
                    mGlitchVisual = glitchManager.CreateGlitchVisual(mCreatureData.mGlitchVisual);
                }
            }
        }

        public virtual float GetHealthDropChance()
        {
            return mCreatureData.mHealthDropChance;
        }

        /// <summary>
        /// The bomb chance is half the data's health drop chance, so 0.2 gives 0.1.
        /// </summary>
        public virtual float GetBombDropChance()
        {
            return mCreatureData.mHealthDropChance * 0.5f;
        }

        internal void CreateItemDrop()
        {
            CreateItemDrop(false);
        }

        /// <summary>
        /// One roll picks at most one outcome: health pickups when the roll is below the health
        /// chance, a glitch bomb when it is below health plus bomb chance, otherwise nothing. force
        /// sets the health chance to 1 and skips both health adjustments.
        /// </summary>
        internal void CreateItemDrop(bool force)
        {
            float healthDropPercent;
            if (force)
            {
                healthDropPercent = 1;
            }
            else
            {
                healthDropPercent = GetHealthDropChance();
                float heroHealthPercent = (float)THGame.GetGameplay().GetHero().GetHitPoints() / (float)THGame.GetGameplay().GetHero().GetMaxHitPoints();
                // A hero at or below a quarter health doubles the chance before the difficulty
                // multiplier. For example, 0.1 with the hero at 20 of 100 becomes 0.2.
                if (heroHealthPercent <= 0.25f)
                {
                    healthDropPercent *= 2;
                }

                healthDropPercent *= THGame.mGame.GetCurrentSave().GetHealthDropPercentDifficultyMultiplier();
            }

            float bombDropPercent = GetBombDropChance();
            // With no bomb capacity in the save, bombs never drop. Otherwise a stock at a quarter
            // or less doubles the chance.
            if (THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() == 0)
            {
                bombDropPercent = 0;
            }
            else
            {
                float heroBombPercent = (float)THGame.mGame.GetCurrentSave().GetGlitchBombs() / (float)THGame.mGame.GetCurrentSave().GetMaxGlitchBombs();
                if (heroBombPercent <= 0.25f)
                {
                    bombDropPercent *= 2;
                }
            }

            var bounds = mSprite.GetWorldCollisionBounds().CreateBoundingRect();
            Vector2 center = bounds.Center;
            float dropValue = mDropRandom.NextFloat();
            if (dropValue < healthDropPercent)
            {
                THItemData smallHeal = THGame.mGame.GetItemFactory().GetItemData("HealthDrop0");
                THItemData largeHeal = THGame.mGame.GetItemFactory().GetItemData("HealthDrop1");

                // The amount to drop is a fifth of the data's hit points, truncated, then scaled
                // by difficulty. For example, 23 hit points give 4 before scaling.
                int healthToDrop = mCreatureData.mHitPoints / 5;
                healthToDrop = (int)(healthToDrop * THGame.mGame.GetCurrentSave().GetHealthDropAmountDifficultyMultiplier());

                // leftoverHealth holds the amount covered by large pickups, lowered by one when
                // that equals the whole amount. With large worth 10 and small worth 1, an amount
                // of 20 yields two large pickups and one small, and 23 yields two large and three
                // small.
                int numLargeHealth = healthToDrop / (int)largeHeal.mValue;
                int leftoverHealth = numLargeHealth * (int)largeHeal.mValue;
                if (leftoverHealth == healthToDrop)
                {
                    leftoverHealth--;
                }

                // Large pickups are counted from the whole amount and small ones from the
                // remainder, each truncated. An amount below a pickup's value spawns none of that kind.
                int numSmallHealth = (healthToDrop - leftoverHealth) / (int)smallHeal.mValue;

                // Pickups scatter within half the larger side of the bounding box, but at least 8
                // units. A 10 by 30 box gives a radius of 15.
                float nearbyDist = Math.Max(bounds.Width, bounds.Height);
                nearbyDist = Math.Max(nearbyDist, 16);
                float maxDist = nearbyDist * 0.5f;

                for (int i = 0; i < numSmallHealth; i++)
                {
                    float finalDist = (float)(mDropRandom.NextDouble());
                    // Taking the square root of the uniform fraction spreads points evenly over
                    // the disc's area instead of bunching them at the centre.
                    finalDist = (float)Math.Sqrt(finalDist);
                    finalDist *= maxDist;

                    float finalDir = (float)(mDropRandom.NextDouble()) * MathHelper.TwoPi;

                    float xOffset = (float)Math.Cos(finalDir) * finalDist;
                    float yOffset = (float)Math.Sin(finalDir) * finalDist;

                    Vector2 spawnPos = new Vector2(xOffset, yOffset) + center;

                    THConsumableItem smallHealth = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop0", spawnPos);
                    THGame.GetGameplay().GetCurrentRoom().AddConsumable(smallHealth);
                }

                // Large pickups use the same placement, drawing from the drop generator after all
                // the small ones.
                for (int i = 0; i < numLargeHealth; i++)
                {
                    float finalDist = (float)(mDropRandom.NextDouble());
                    finalDist = (float)Math.Sqrt(finalDist);
                    finalDist *= maxDist;

                    float finalDir = (float)(mDropRandom.NextDouble()) * MathHelper.TwoPi;

                    float xOffset = (float)Math.Cos(finalDir) * finalDist;
                    float yOffset = (float)Math.Sin(finalDir) * finalDist;

                    Vector2 spawnPos = new Vector2(xOffset, yOffset) + center;

                    THConsumableItem largeHealth = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop1", spawnPos);
                    THGame.GetGameplay().GetCurrentRoom().AddConsumable(largeHealth);
                }
            }
            else if (dropValue < healthDropPercent + bombDropPercent)
            {
                THConsumableItem bomb = THGame.mGame.GetItemFactory().CreateConsumable("GlitchBombDrop", center);
                THGame.GetGameplay().GetCurrentRoom().AddConsumable(bomb);
            }
        }

        protected virtual void OnDamageDealt()
        {
        }

        /// <summary>
        /// The list is created on the first mount and never holds the same hero twice.
        /// GetMountedHeroes returns null until some hero has mounted.
        /// </summary>
        public virtual void OnHeroMount(THHero hero)
        {
            if (mMountedHeroes == null)
            {
                mMountedHeroes = new List<THHero>();
            }

            if (!mMountedHeroes.Contains(hero))
            {
                mMountedHeroes.Add(hero);
            }
        }

        public virtual void OnHeroDismount(THHero hero)
        {
            if (mMountedHeroes != null && mMountedHeroes.Contains(hero))
            {
                mMountedHeroes.Remove(hero);
            }
        }

        public override void OnRoomExit(THRoom room)
        {
            base.OnRoomExit(room);
        }

        public List<THHero> GetMountedHeroes()
        {
            return mMountedHeroes;
        }

        /// <summary>
        /// Only living, non-dying enemies of the wielder that have a sprite are tested. The main
        /// body and every attached sprite are checked with the |= operator, so every piece adds its
        /// hits to resultsList.
        /// </summary>
        public bool ComputeAOECharacterCollisionAndDamage(THAllegiance wielderAllegiance, THCollidable weaponBounds, List<THCollisionResults> resultsList)
        {
            bool collided = false;
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                collided = weaponBounds.ComputeAOECollision(mSprite.GetWorldCollisionBounds(), resultsList);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    collided |= weaponBounds.ComputeAOECollision(mSprite.GetAttachedSprite(i).GetWorldCollisionBounds(), resultsList);
                }
            }

            return collided;
        }

        /// <summary>
        /// The same maxDepth and collisionResults are passed to every piece, so a caller looping
        /// over creatures can keep one running deepest hit. mCharacter is set to this creature
        /// whenever any piece reports a collision.
        /// </summary>
        public virtual void ComputeDeepestEnemyCollision(THAllegiance wielderAllegiance, THCollidable weaponBounds, ref float maxDepth, ref THCollisionResults collisionResults)
        {
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                bool collided = false;
                collided = weaponBounds.ComputeDeepestCollision(mSprite.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    collided |= weaponBounds.ComputeDeepestCollision(mSprite.GetAttachedSprite(i).GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);
                }

                if (collided)
                {
                    collisionResults.mCharacter = this;
                }
            }
        }

        public bool ComputeAOERayCharacterCollisionAndDamage(THAllegiance wielderAllegiance, THRay ray, List<THCollisionResults> resultsList)
        {
            bool collided = false;
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null)
            {
                THCollidable characterBounds = mSprite.GetWorldCollisionBounds();
                collided = characterBounds.ComputeAOERayCollision(ref ray, resultsList, this);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    collided |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeAOERayCollision(ref ray, resultsList, this);
                }
            }

            return collided;
        }

        /// <summary>
        /// Unlike the non-ray deepest test, this leaves the results' character unset and only
        /// returns whether any piece was hit.
        /// </summary>
        public virtual bool ComputeDeepestRayEnemyCollision(THAllegiance wielderAllegiance, ref THRay ray, ref THCollisionResults results)
        {
            bool collided = false;
            if (IsAlive() && !IsDying() && IsEnemy(wielderAllegiance) && GetSprite() != null) 
            {
                THCollidable charBounds = mSprite.GetWorldCollisionBounds();
                collided = charBounds.ComputeDeepestRayCollision(ref ray, ref results);

                for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                {
                    collided |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeDeepestRayCollision(ref ray, ref results);
                }
            }

            return collided;
        }

        public virtual float GetSpeedFactor()
        {
            return mCreatureData.mSpeedFactor;
        }

        /// <summary>
        /// Time is scaled by GetSpeedFactor before the base update, so a factor of 0.5 turns a
        /// 2-frame step into 1 frame.
        /// </summary>
        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames * GetSpeedFactor());
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !IsDying() && mSprite != null)
            {
                // Melee contact damage. The skewer list is advanced first, then each opponent is
                // tested against the body and the attached sprites.
                if (!mPaused && mMeleeWeapon != null)
                {
                    mMeleeSkewerList.Update(elapsedFrames);
                    GetOpponents(mOpponentsScratch);
                    foreach (THCharacter opponent in mOpponentsScratch)
                    {
                        float maxDepth = 0;
                        THCollisionResults collisionResults = new THCollisionResults();
                        
                        THCollidable myBounds = mSprite.GetWorldCollisionBounds();
                        
                        bool collided = myBounds.ComputeDeepestCollision(opponent.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);
                        for (int i = 0; i < mSprite.GetNumAttachedSprites(); i++)
                        {
                            collided |= mSprite.GetAttachedSprite(i).GetWorldCollisionBounds().ComputeDeepestCollision(opponent.GetWorldCollisionBounds(), ref maxDepth, ref collisionResults);
                        }

                        // Contact counts only when bit 0 of the source flags is set and the weapon
                        // accepts both the target flags and the opponent.
                        if (collided && (collisionResults.mSourceFlags & 1u) != 0 && mMeleeWeapon.CanDamageCharacter(collisionResults.mTargetFlags, opponent))
                        {
                            THCollisionDirs meleeDirs = THCollisionDirs.None;
                            // The hit direction is chosen from this creature's position relative
                            // to the hero, not to the opponent. Equal coordinates fall to Right
                            // and Bottom.
                            if (mPosition.X < THGame.GetGameplay().GetHero().mPosition.X)
                            {
                                meleeDirs |= THCollisionDirs.Left;
                            }
                            else
                            {
                                meleeDirs |= THCollisionDirs.Right;
                            }

                            if (mPosition.Y < THGame.GetGameplay().GetHero().mPosition.Y)
                            {
                                meleeDirs |= THCollisionDirs.Top;
                            }
                            else
                            {
                                meleeDirs |= THCollisionDirs.Bottom;
                            }

                            THDamageResult damageResult = mMeleeSkewerList.SkewerCharacter(mMeleeWeapon, opponent, this, ref collisionResults, meleeDirs);

                            // OnDamageDealt is an empty hook for subclasses, called only when the
                            // skewer returns something other than NONE.
                            if (damageResult != THDamageResult.NONE)
                            {
                                OnDamageDealt();
                            }
                        }
                    }
                }
            }
            else if (IsDying() && mDeathTicks > 0)
            {
                // Timed death: the countdown calls Die once it reaches zero. The explosion timer
                // starts at 0, so the first update fires an explosion at once and then one every
                // mDeathExplosionPeriod frames. With a period of 10 and 1-frame steps, explosions
                // fire at frames 1, 11 and 21.
                mDeathTicks -= elapsedFrames;
                if (mDeathTicks <= 0)
                {
                    Die();
                }

                mDeathExplosionTicks -= elapsedFrames;
                if (mDeathExplosionTicks < 0)
                {
                    mDeathExplosionTicks += mCreatureData.mDeathExplosionPeriod;
                    if (!String.IsNullOrEmpty(mCreatureData.mDeathExplosion))
                    {
                        // Each explosion lands at a random point inside the collision bounding
                        // box.
                        Rectangle collisionBoundingBox = (Rectangle)mSprite.GetWorldCollisionBounds().CreateBoundingRect();
                        float x = THGame.mGame.GetDateTimeRandom().Next(collisionBoundingBox.Left, collisionBoundingBox.Right);
                        float y = THGame.mGame.GetDateTimeRandom().Next(collisionBoundingBox.Top, collisionBoundingBox.Bottom);
                        Vector2 offset = new Vector2(x, y);
                        THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(mCreatureData.mDeathExplosion, offset, null, null, THAllegiance.NONE);
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Nothing is drawn unless the creature is alive and has a visible sprite. The technique
        /// priority is glitch visual, then partial glitch amount, then damage flash, then default;
        /// the default path zeroes the static parameter.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive && mSprite != null && mSprite.GetVisible())
            {
                if (mCreatureData.mPulseColor != Vector4.Zero)
                {
                    float pulseValue = THGame.mGame.mAudio.GetPulseValue(1.0f / mCreatureData.mPulseRate, 1.5f, mCreatureIndex + 0.5f);
                    // The pulse colour is stored in 0 to 255 units, so a component of 255 at a
                    // pulse value of 1 becomes 1.0. mCreatureIndex feeds the third argument, so
                    // each creature gets a different input.
                    Vector4 color = mCreatureData.mPulseColor * pulseValue / 255.0f;
                    THGraphics.SetEffectParameter(effect, "PulseColor", color);
                }

                if (mGlitchVisual != null)
                {
                    effect.CurrentTechnique = effect.Techniques["GlitchTechnique"];

                    Texture2D texture = ((THSprite)mSprite).GetTexture();
                    THFrameData frameData = ((THSprite)mSprite).GetCurrentFrame();
                    Vector2 atlasPosition = new Vector2(frameData.mU, frameData.mV);
                    Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasPosition);
                    THGraphics.SetEffectParameter(effect, "Origin", origin);

                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(texture.Width, texture.Height));
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20, 0, GetGlitchAmount(), 0));

                    Vector3 cellColor;
                    Vector3 outlineColor;
                    // Glitch level 1 or less uses the cyan cell and blue outline colours; higher
                    // levels use the red cell and magenta outline.
                    if (mLastGlitchLevel <= 1)
                    {
                        cellColor = new Vector3(0.4f, 0.99f, 0.99f);
                        outlineColor = new Vector3(0, 0.4f, 0.8f);
                    }
                    else
                    {
                        cellColor = new Vector3(0.99f, 0.3f, 0.3f);
                        outlineColor = new Vector3(0.8f, 0.0f, 0.4f);
                    }

                    THGraphics.SetEffectParameter(effect, "GlitchCellColor", cellColor);
                    THGraphics.SetEffectParameter(effect, "GlitchOutlineColor", outlineColor);

                    // The glitch visual brackets the sprite batch: BeginDrawCommon runs here and
                    // EndDrawCommon runs after spriteBatch.End.
                    mGlitchVisual.BeginDrawCommon(mCreatureIndex, spriteBatch, effect);
                }
                else if (GetGlitchAmount() > 0)
                {
                    effect.CurrentTechnique = effect.Techniques["GlitchDamageTechnique"];

                    Texture2D texture = ((THSprite)mSprite).GetTexture();
                    THFrameData frameData = ((THSprite)mSprite).GetCurrentFrame();
                    Vector2 atlasPosition = new Vector2(frameData.mU, frameData.mV);
                    Vector2 origin = new Vector2(frameData.mOriginX - frameData.mCropX, frameData.mOriginY - frameData.mCropY);
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasPosition);
                    THGraphics.SetEffectParameter(effect, "Origin", origin);

                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(texture.Width, texture.Height));
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20, 0, GetGlitchAmount(), 0));

                    Vector3 cellColor;
                    Vector3 outlineColor;
                    if (mLastGlitchLevel <= 1)
                    {
                        cellColor = new Vector3(0.4f, 0.99f, 0.99f);
                        outlineColor = new Vector3(0, 0.4f, 0.8f);
                    }
                    else
                    {
                        cellColor = new Vector3(0.99f, 0.3f, 0.3f);
                        outlineColor = new Vector3(0.8f, 0.0f, 0.4f);
                    }

                    THGraphics.SetEffectParameter(effect, "GlitchCellColor", cellColor);
                    THGraphics.SetEffectParameter(effect, "GlitchOutlineColor", outlineColor);
                }
                else if (mDamageFlashFrames > 0)
                {
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(mDamageFlashFrames / 20, 0, 0, 0));
                }
                else
                {
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(0, 0, 0, 0));
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                // Each pass of the chosen technique draws the sprite once inside this single
                // batch.
                foreach (var pass in effect.CurrentTechnique.Passes)
                {
                    mSprite.Draw(spriteBatch);
                    pass.Apply();
                }
                spriteBatch.End();

                if (mGlitchVisual != null)
                {
                    mGlitchVisual.EndDrawCommon(spriteBatch);
                }
            }
        }

        /// <summary>
        /// The creature's data record. Hit points, drops, death timing and glitch rules are all
        /// read from it.
        /// </summary>
        public THCreatureData mCreatureData;

        protected THWeapon mMeleeWeapon;
        private THSkewerList mMeleeSkewerList;
        public THSoundEffect mHurtSound;
        Dictionary<string, THSoundEffect> mAdditionalSounds;
        /// <summary>
        /// Countdowns for a timed death, in frames as scaled by GetSpeedFactor.
        /// </summary>
        public float mDeathTicks = 0;
        public float mDeathExplosionTicks = 0;

        /// <summary>
        /// A static count of every creature constructed; nothing here ever decrements it.
        /// </summary>
        public static int mCreaturesSpawned = 0;
        public int mCreatureIndex;

        THGlitchVisual mGlitchVisual;
        protected List<THHero> mMountedHeroes;
        /// <summary>
        /// Seeded from mRandom at construction; here it drives the item-drop roll and the pickup
        /// placement.
        /// </summary>
        protected THFastRandom mDropRandom;
    }
}
