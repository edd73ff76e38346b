/*
 * Base for game characters, layering hit points, glitch status, allegiance-based opponent search,
 * aiming and a pluggable state object on top of THGameObject. Each frame UpdateInternal drops a
 * last attacker that is dead or dying, lets the current THCharacterState return the next state,
 * and counts down the flash, stun and glitch-cooldown timers before the base update runs. Update
 * and UpdateVisualOnly first scale elapsed time while ThroughputGlitched is true. Glitch applies a
 * glitch type, starts the cooldown and scatters explosion effects over the collision bounds.
 * GetTargetOpponent prefers the last attacker and otherwise picks the nearest entry that
 * GetOpponents writes into a static scratch list shared by every character.
 */
namespace WelveRex
{
    class THCharacter : THGameObject
    {
        public THCharacter(Microsoft.Xna.Framework.Vector2 position)
            : base(position)
        {
            // Starts with no state, so the state step in UpdateInternal does nothing until
            // SetState is called.
            mCurrentState = null;
            mInitialized = true;

            // Outside gameplay the seed stays 0, so the per-character random sequence is the same
            // every run; in gameplay it is drawn from the current room's spawn random.
            int seed = 0;
            if (THGame.IsGameplay())
            {
                seed = THGame.GetGameplay().GetCurrentRoom().GetSpawnRandom().Next();
            }

            mRandom = new THFastRandom(seed);
        }

        public THFastRandom GetRandom()
        {
            return mRandom;
        }

        public virtual void BeginDeath()
        {
            mIsDying = true;
            Die();
        }

        public virtual void InstaKill()
        {
            // Only a character that is still alive and not already dying begins death, so repeated
            // InstaKill calls don't start BeginDeath again while a death is under way.
            if (mIsAlive &&
                !IsDying())
            {
                BeginDeath();
            }
        }

        internal void SetState(THCharacterState state)
        {
            // The state is stored before Init runs and Init's return value is ignored, so the
            // stored object is always the one passed in.
            mCurrentState = state;
            state.Init(this);
        }

        internal void SetFacing(THFacingDirs facing)
        {
            mFacing = facing;
        }

        public THFacingDirs GetFacing()
        {
            return mFacing;
        }

        public float GetGlitchCooldown()
        {
            return mGlitchCooldownFrames;
        }

        internal void SetGlitchCooldown(float value)
        {
            mGlitchCooldownFrames = value;
        }

        public virtual bool IsGlitchable()
        {
            return true;
        }

        public virtual int GetGlitchLevel()
        {
            return 0;
        }

        /// <summary>
        /// True if any bit of glitchType is set, so passing a combined mask asks whether at least
        /// one of those types is active.
        /// </summary>
        public bool IsGlitched(THGlitchType glitchType)
        {
            return (mGlitchTypes & glitchType) != 0;
        }

        public THGlitchType GetGlitchTypes()
        {
            return mGlitchTypes;
        }

        public virtual int GetHardness()
        {
            return 0;
        }

        internal void SetGlitchTypes(THGlitchType types)
        {
            mGlitchTypes = types;
        }

        /// <summary>
        /// Turning a type on makes it the last glitch type. Turning one off clears only its bits,
        /// and the last type then falls back to ADDRESS if that bit is still set, otherwise to
        /// NONE, even when other types remain set.
        /// </summary>
        internal void SetGlitched(bool onoff, THGlitchType glitchType)
        {
            if (onoff)
            {
                mGlitchTypes |= glitchType;
                mLastGlitchType = glitchType;
                return;
            }

            mGlitchTypes = mGlitchTypes & ~glitchType;

            if (IsGlitched(THGlitchType.ADDRESS))
            {
                mLastGlitchType = THGlitchType.ADDRESS;
            }
            else
            {
                mLastGlitchType = THGlitchType.NONE;
            }
        }

        internal void SetDamageFlashFrames(float frames)
        {
            mDamageFlashFrames = frames;
        }

        public virtual THAllegiance GetAllegiance()
        {
            return mAllegiance;
        }

        internal void SetWhiteFade(float fade)
        {
            mWhiteFade = fade;
        }

        public virtual void SetInputPaused(bool onoff)
        {
        }

        public virtual bool GetInputPaused()
        {
            return false;
        }

        /// <summary>
        /// Maps the sprite's aim direction to a rotation in radians for the facing side. Facing
        /// right, U, UH, DH and D give -90, -45, 45 and 90 degrees. Facing left, H or NONE give
        /// 180, UH gives 225, U 270, DH 135 and D 90. Every other combination, including facing
        /// right with H and any facing other than Left or Right, falls through to 0.
        /// </summary>
        float ComputeAimingAngle()
        {
            THAimingDirs aimingDir = mSprite.GetEffectiveAimingDir();
            float theta = 0.0f;

            if (mFacing == THFacingDirs.Right)
            {
                if (aimingDir == THAimingDirs.U)
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(-90);
                if (aimingDir == THAimingDirs.UH)
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(-45);
                else if (aimingDir == THAimingDirs.DH)
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(45);
                else if (aimingDir == THAimingDirs.D)
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(90);
            }
            else if (mFacing == THFacingDirs.Left)
            {
                if ((aimingDir == THAimingDirs.H) || (aimingDir == THAimingDirs.NONE))
                {
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(180);
                }
                else if (aimingDir == THAimingDirs.UH)
                {
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(225);
                }
                else if (aimingDir == THAimingDirs.U)
                {
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(270);
                }
                else if (aimingDir == THAimingDirs.DH)
                {
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(135);
                }
                else if (aimingDir == THAimingDirs.D)
                {
                    return Microsoft.Xna.Framework.MathHelper.ToRadians(90);
                }
            }

            return theta;
        }

        protected void ComputeAimingAngleAndFlip(out float angle, out Microsoft.Xna.Framework.Graphics.SpriteEffects flip)
        {
            angle = ComputeAimingAngle();

            // Only Right draws unflipped; every other facing value, not only Left, flips
            // horizontally.
            if (mFacing == THFacingDirs.Right)
            {
                flip = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
            }
            else
            {
                flip = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
            }
        }

        public virtual void GetAimingAngleAndFlip(out float angle, out Microsoft.Xna.Framework.Graphics.SpriteEffects flip)
        {
            ComputeAimingAngleAndFlip(out angle, out flip);
        }

        public virtual THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            // Records the attacker for GetTargetOpponent and deals no damage, reporting NONE.
            mLastAttacker = attacker;
            return THDamageResult.NONE;
        }

        public virtual THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults, THCollisionDirs collisionDirs)
        {
            // Ignores collisionDirs and forwards to the three-argument version, so an override of
            // only that version also receives directional hits.
            return TakeDamage(weapon, attacker, ref collisionResults);
        }

        public virtual void AddHitPoints(int hitPoints)
        {
            // Healing is capped at mMaxHitPoints; e.g. 90 of 100 plus 25 gives 100.
            mHitPoints = System.Math.Min(mHitPoints + hitPoints, mMaxHitPoints);
        }

        public virtual void SubtractHitPoints(int damage)
        {
            // Clamped at zero, so over-damage never leaves negative hit points; e.g. 10 minus 25
            // gives 0.
            mHitPoints -= damage;
            if (mHitPoints < 0)
                mHitPoints = 0;
        }

        public virtual int GetHitPoints()
        {
            return mHitPoints;
        }

        public virtual int GetMaxHitPoints()
        {
            return mMaxHitPoints;
        }

        public float GetGlitchAmount()
        {
            // Returns 0 when glitch points are full and rises toward 1 as they drain; e.g. 3 of 12
            // left gives 0.75. The result is not clamped. A zero or negative maximum yields 0 and
            // avoids dividing by it.
            if (mMaxGlitchPoints > 0.0f)
            {
                return 1.0f - (float)mGlitchPoints / (float)mMaxGlitchPoints;
            }
            else
            {
                return 0.0f;
            }
        }

        public float GetDamageAmount()
        {
            // Fraction of health lost, clamped to 0..1; e.g. 25 of 100 hit points gives 0.75, and
            // a non-positive maximum gives 0.
            if (mMaxHitPoints > 0.0f)
            {
                return Microsoft.Xna.Framework.MathHelper.Clamp(1.0f - (float)mHitPoints / (float)mMaxHitPoints, 0.0f, 1.0f);
            }
            else
            {
                return 0.0f;
            }
        }

        public virtual bool ThroughputGlitched()
        {
            return false;
        }

        public bool IsEnemy(THAllegiance allegience)
        {
            // Two characters are enemies when their allegiance masks share no bit, so any
            // overlapping flag makes them allies.
            if ((GetAllegiance() & allegience) == 0)
                return true;

            return false;
        }

        public virtual THCharacter GetTargetOpponent()
        {
            THCharacter opponent = null;

            // The last attacker takes priority over distance; UpdateInternal clears it once that
            // attacker dies or starts dying, which sends targeting back to the nearest opponent.
            if (mLastAttacker != null)
            {
                opponent = mLastAttacker;
            }
            else
            {
                // Fills the static scratch list that every character shares, so its contents are
                // only valid until the next search by any character.
                GetOpponents(mOpponentsScratch);

                float closestDistanceSquared = float.MaxValue;

                THCharacter closestCharacter = null;

                foreach (THCharacter character in mOpponentsScratch)
                {
                    float distanceSquared = (character.GetPosition() - GetPosition()).LengthSquared();
                    // Strict less-than keeps the earliest of equally distant opponents; with no
                    // opponents the result stays null.
                    if (distanceSquared < closestDistanceSquared)
                    {
                        closestCharacter = character;
                        closestDistanceSquared = distanceSquared;
                    }
                }

                opponent = closestCharacter;
            }

            return opponent;
        }

        public virtual void GetOpponents(System.Collections.Generic.List<THCharacter> opponents)
        {
            // Overwrites the caller's list rather than appending to it.
            opponents.Clear();

            if (IsEnemy(THGame.GetGameplay().GetHero().GetAllegiance()))
                opponents.Add(THGame.GetGameplay().GetHero());

            System.Collections.Generic.List<THGameObject> cumulativeCreatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
            int creatureCount = cumulativeCreatures.Count;

            for (int creatureIndex = 0; creatureIndex < creatureCount; creatureIndex++)
            {
                // Every entry in the room's creature list is cast to THCreature, so an object of
                // another type there would throw InvalidCastException.
                THCreature creature = (THCreature)cumulativeCreatures[creatureIndex];

                // Skips creatures that are not alive or are dying or dead, and skips the caller
                // itself, so a creature never lists itself as an opponent.
                if (!creature.IsAlive() || creature.IsDyingOrDead() || creature == this)
                    continue;

                if (IsEnemy(creature.GetAllegiance()))
                    opponents.Add(creature);
            }
        }

        public override void Update(float elapsedFrames)
        {
            float timeScale = 1.0f;

            // While throughput-glitched, elapsed time is multiplied by GLITCH_TIME_SCALE (0.5), so
            // a 1-frame step reaches the base update as 0.5 frames.
            if (ThroughputGlitched())
            {
                timeScale = THCharacterFlags.GLITCH_TIME_SCALE;
            }

            base.Update(elapsedFrames * timeScale);
        }

        public override void UpdateVisualOnly(float elapsedFrames)
        {
            float timeScale = 1.0f;

            if (ThroughputGlitched())
            {
                timeScale = THCharacterFlags.GLITCH_TIME_SCALE;
            }

            base.UpdateVisualOnly(elapsedFrames * timeScale);
        }

        public virtual void Glitch(THGlitchType glitchType)
        {
            // Glitching needs the cooldown to be exactly zero; UpdateInternal snaps the countdown
            // to 0 on the first update after it reaches or passes zero, and only from then can a
            // new glitch start.
            if (mGlitchCooldownFrames == 0.0f)
            {
                if (glitchType == THGlitchType.ADDRESS)
                {
                    // An ADDRESS glitch on a character already address-glitched returns early, so
                    // the cooldown is not restarted and no effects spawn.
                    if (IsGlitched(THGlitchType.ADDRESS))
                        return;
                }

                mGlitchCooldownFrames = THCharacterFlags.GLITCH_COOLDOWN_FRAMES;
                // Refilling glitch points brings GetGlitchAmount back to 0.
                mGlitchPoints = mMaxGlitchPoints;
                SetGlitched(true, glitchType);
                THGame.mGame.mAudio.mGlitchDestructSound.Play();

                RectangleF boundingRect = mSprite.GetWorldCollisionBounds().CreateBoundingRect();

                // Bounds smaller than 24 units in both width and height get a single effect at
                // their center instead of a scattered set.
                if ((boundingRect.Width < 24.0f) && (boundingRect.Height < 24.0f))
                {
                    Microsoft.Xna.Framework.Vector2 center = mSprite.GetWorldCollisionBounds().mCenter;

                    // Glitch level 1 or below uses the plain glitch tile explosion; higher levels
                    // use the address disruptor explosion.
                    if (GetGlitchLevel() <= 1)
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("GlitchTileExplosion", center, null, null, THAllegiance.NONE);
                    }
                    else
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("AddressDisruptorTileExplosion", center, null, null, THAllegiance.NONE);
                    }

                    // The distortion effect is added only when graphics detail is above zero.
                    if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("GlitchTileDistortion", center, null, null, THAllegiance.NONE);
                    }
                    return;
                }

                // One explosion per 16x16 cell of the bounds, truncated toward zero; e.g. a 32x48
                // rectangle gives 2 x 3 = 6 explosions.
                int numExplosions = (int)((boundingRect.Width / 16.0f) * (boundingRect.Height / 16.0f));

                for (int explosionIndex = 0; explosionIndex < numExplosions; explosionIndex++)
                {
                    // Random.Next excludes its upper bound, so each offset runs from 0 to width-1
                    // and height-1 in whole units before being shifted by the rectangle's Location
                    // into world space.
                    Microsoft.Xna.Framework.Vector2 explosionOffset = new Microsoft.Xna.Framework.Vector2(
                        (float)THGame.mGame.GetDateTimeRandom().Next(0, (int)boundingRect.Width),
                        (float)THGame.mGame.GetDateTimeRandom().Next(0, (int)boundingRect.Height));

                    explosionOffset += boundingRect.Location;

                    if (GetGlitchLevel() <= 1)
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("GlitchTileExplosion", explosionOffset, null, null, THAllegiance.NONE);
                    }
                    else
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("AddressDisruptorTileExplosion", explosionOffset, null, null, THAllegiance.NONE);
                    }

                    if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                    {
                        THGame.GetGameplay().GetEffectsManager().StartExplosion("GlitchTileDistortion", explosionOffset, null, null, THAllegiance.NONE);
                    }
                }
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // While paused, attacker tracking, the state update and all timers freeze, but the
            // base update below still runs.
            if (!mPaused)
            {
                if (mLastAttacker != null)
                {
                    if (!mLastAttacker.IsAlive() || mLastAttacker.IsDying())
                    {
                        mLastAttacker = null;
                    }
                }

                if (mCurrentState != null)
                {
                    // mLastState keeps the state that ran this frame; the returned state becomes
                    // current, and a state that returns itself stays in place.
                    mLastState = mCurrentState;
                    mCurrentState = mCurrentState.Update(elapsedFrames);
                }

                // Each timer counts down by elapsed frames and may sit below zero for one update
                // before the else branch snaps it to exactly 0; e.g. 3 stun frames with steps of 2
                // go 3, 1, -1, then 0.
                if (mDamageFlashFrames > 0.0f)
                {
                    mDamageFlashFrames -= elapsedFrames;
                }
                else
                {
                    mDamageFlashFrames = 0.0f;
                }

                if (mDamageStunFrames > 0.0f)
                {
                    mDamageStunFrames -= elapsedFrames;
                }
                else
                {
                    mDamageStunFrames = 0.0f;
                }

                if (mGlitchCooldownFrames > 0.0f)
                {
                    mGlitchCooldownFrames -= elapsedFrames;
                }
                else
                {
                    mGlitchCooldownFrames = 0.0f;
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        public THCharacterState mCurrentState;
        public THCharacterState mLastState;
        public THFacingDirs mFacing;
        /// <summary>
        /// Most recent character passed to TakeDamage; cleared in UpdateInternal once it dies or
        /// starts dying.
        /// </summary>
        protected THCharacter mLastAttacker;
        /// <summary>
        /// Frames until Glitch can run again; Glitch requires this to be exactly 0.
        /// </summary>
        protected float mGlitchCooldownFrames;

        public float mDamageFlashFrames;
        public float mDamageStunFrames;

        /// <summary>
        /// Full lengths for the flash and stun timers, kept apart from the running counters above.
        /// </summary>
        public float mMaxDamageFlashFrames = THCharacterFlags.DAMAGE_FLASH_FRAMES;
        public float mMaxDamageStunFrames = THCharacterFlags.DAMAGE_STUN_FRAMES;

        public int mHitPoints;
        public int mMaxHitPoints;

        /// <summary>
        /// Refilled to mMaxGlitchPoints by Glitch and read as a fraction by GetGlitchAmount.
        /// </summary>
        public int mGlitchPoints;
        public int mMaxGlitchPoints;

        public bool mInitialized;

        protected THAllegiance mAllegiance = THAllegiance.FOE;
        protected THGlitchType mGlitchTypes;
        protected THGlitchType mLastGlitchType = THGlitchType.ADDRESS;
        protected int mLastGlitchLevel = 1;

        public float mWhiteFade;

        protected THFastRandom mRandom;

        /// <summary>
        /// One list shared by all characters and reused by each opponent search; 32 is only its
        /// starting capacity.
        /// </summary>
        protected static System.Collections.Generic.List<THCharacter> mOpponentsScratch = new System.Collections.Generic.List<THCharacter>(32);
    }
}
