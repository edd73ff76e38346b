/*
 * Extends the game object with what a fighting character needs: hit points, glitch flags and
 * counters, facing and aiming, allegiance, a last attacker and a pluggable state machine. Each
 * update, run at half rate while throughput is glitched, steps the current state and counts down
 * the damage flash, stun and glitch cooldown timers, then lets the base object position and
 * animate the sprite. Glitch() applies a glitch by setting flags through SetGlitched, starting the
 * cooldown and spawning explosion effects. Targeting combines allegiance bit tests with the hero
 * and the current room's creature list, and prefers the last attacker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THCharacter : THGameObject
	{
        public THCharacterState mCurrentState;
        public THCharacterState mLastState;

        /// <summary>
        /// Allegiance is a bit set; IsEnemy treats two characters as enemies when their allegiances
        /// share no bits.
        /// </summary>
        protected THAllegiance mAllegiance = THAllegiance.FOE;
        /// <summary>
        /// Set by TakeDamage, and cleared in UpdateInternal once that character is dead or dying,
        /// so targeting then falls back to the nearest opponent.
        /// </summary>
        protected THCharacter mLastAttacker;
        public THFacingDirs mFacing;

        /// <summary>
        /// Counted down by elapsed frames in UpdateInternal; a count can go briefly negative before
        /// it is clamped to zero on a later update.
        /// </summary>
        public float mDamageFlashFrames;
        public float mMaxDamageFlashFrames = 20;
        public float mDamageStunFrames;
        public float mMaxDamageStunFrames = 3;
        /// <summary>
        /// Glitch() sets this to 120 and only acts again after UpdateInternal has counted it down
        /// and reset it to exactly zero.
        /// </summary>
        protected float mGlitchCooldownFrames;

        public int mHitPoints;
        public int mMaxHitPoints;

        public int mGlitchPoints;
        public int mMaxGlitchPoints;

        public bool mInitialized;

        protected THGlitchType mGlitchTypes;

        /// <summary>
        /// Tracks the most recently applied glitch; when a glitch is cleared it falls back to
        /// ADDRESS if that bit is still set, otherwise NONE.
        /// </summary>
        protected THGlitchType mLastGlitchType = THGlitchType.ADDRESS;
        protected int mLastGlitchLevel = 1;

        public float mWhiteFade;


		public THCharacter(Vector2 position) : base(position)
		{
			mCurrentState = null;	
            mInitialized = true;

            // Seed stays zero when no gameplay session is active; otherwise it is drawn from the
            // current room's spawn random, so each character's sequence follows from that room's
            // spawn sequence.
            int seed = 0;
            if (THGame.IsGameplay()) //a little bit of a hack, can't always count on there being a current room running.
            {
                seed = THGame.GetGameplay().GetCurrentRoom().GetSpawnRandom().Next();
            }
            mRandom = new WelveRex.THFastRandom(seed);
		}

        protected THFastRandom mRandom;
        public THFastRandom GetRandom()
        {
            return mRandom;
        }

        /// <summary>
        /// Marks the dying phase before calling Die(); the base Die() calls SetDead, which clears
        /// both the dying and alive flags at once, so a lasting dying phase only exists if a
        /// subclass overrides Die.
        /// </summary>
        public virtual void BeginDeath()
        {
            mIsDying = true;
            Die();
        }

        public virtual void InstaKill()
        {
            // Skips characters already dead or mid-death, so repeated calls do not restart the
            // death.
            if (mIsAlive && !IsDying())
            {
                BeginDeath();
            }
        }

        internal void SetState(THCharacterState state)
		{
			// The state is assigned before Init runs, so Init sees this character with the new
			// state already current.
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

        public bool IsGlitched(THGlitchType glitchType)
        {
            // True if any bit of glitchType is set, so passing a combined mask asks whether any of
            // those glitches is active.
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

        internal void SetGlitched(bool onoff,THGlitchType glitchType)
        {
            if (onoff)
            {
                // glitch type
                mGlitchTypes = mGlitchTypes | glitchType;
                mLastGlitchType = glitchType;
            }
            else
            {
                // clear the glitch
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

        private float ComputeAimingAngle()
        {
            // Screen Y grows downward, so negative angles point up: facing right, UH gives -45
            // degrees and U gives -90.
            THAimingDirs effAimingDir = mSprite.GetEffectiveAimingDir();
            float angle = 0;

            if (mFacing == THFacingDirs.Right)
            {
                // Facing right with H or None matches no branch and falls through to the zero
                // angle at the end.
                if (effAimingDir == THAimingDirs.UH)
                {
                    return MathHelper.ToRadians(-45);
                }
                else if (effAimingDir == THAimingDirs.U)
                {
                    return MathHelper.ToRadians(-90);
                }
                else if (effAimingDir == THAimingDirs.DH)
                {
                    return MathHelper.ToRadians(45);
                }
                else if (effAimingDir == THAimingDirs.D)
                {
                    return MathHelper.ToRadians(90);
                }
            }
            else if (mFacing == THFacingDirs.Left)
            {
                // Facing left, the angles mirror the right-facing ones around 180 degrees: UH 225,
                // U 270, DH 135, while D stays 90 as it does facing right.
                if (effAimingDir == THAimingDirs.H || effAimingDir == THAimingDirs.None)
                {
                    return MathHelper.ToRadians(180);
                }
                else if (effAimingDir == THAimingDirs.UH)
                {
                    return MathHelper.ToRadians(225);
                }
                else if (effAimingDir == THAimingDirs.U)
                {
                    return MathHelper.ToRadians(270);
                }
                else if (effAimingDir == THAimingDirs.DH)
                {
                    return MathHelper.ToRadians(135);
                }
                else if (effAimingDir == THAimingDirs.D)
                {
                    return MathHelper.ToRadians(90);
                }
            }

            //error
            return angle;
        }

        /// <summary>
        /// computes the angle in radians and effect to flip the sprite as necessary to get the correct aiming for that angle.
        /// </summary>
        protected void ComputeAimingAngleAndFlip(out float angle, out SpriteEffects flip)
        {
            angle = ComputeAimingAngle();

            // Any facing other than Right takes the flipped branch.
            if (mFacing == THFacingDirs.Right)
            {
                flip = SpriteEffects.None;
            }
            else
            {
                //flip vertical, which together with the rotation mirrors the sprite horizontally
                flip = SpriteEffects.FlipVertically;
            }
        }

        public virtual void GetAimingAngleAndFlip(out float angle, out SpriteEffects flip)
        {
            ComputeAimingAngleAndFlip(out angle, out flip);
        }

        public virtual THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            // The base version only records the attacker and reports no damage; the overload below
            // ignores the collision directions and forwards here.
            mLastAttacker = attacker;
            return THDamageResult.NONE;
        }

        public virtual THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults, THCollisionDirs collisionDirs)
        {
            return TakeDamage(weapon, attacker, ref collisionResults);
        }

        public virtual void AddHitPoints(int hitPoints)
        {
            // Clamped at the maximum only: 8 hit points plus 5 with a maximum of 10 gives 10.
            mHitPoints = Math.Min(mHitPoints + hitPoints, mMaxHitPoints);
        }

        public virtual void SubtractHitPoints(int damage)
        {
            // Floored at zero: 3 hit points minus 5 damage gives 0.
            mHitPoints -= damage;
            if (mHitPoints < 0)
            {
                mHitPoints = 0;
            }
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
			if (mMaxGlitchPoints > 0)
			{
				// Grows as glitch points fall: 30 of 120 gives 0.75. Glitch() refills the points,
				// so the amount is 0 right after a glitch. This value is not clamped, unlike the
				// damage amount below.
				return 1.0f - (mGlitchPoints / (float)mMaxGlitchPoints);
			}
			else
			{
				return 0.0f;
			}
		}

        public float GetDamageAmount()
        {
            if (mMaxHitPoints > 0)
            {
                // Clamped to 0..1: 25 of 100 hit points gives 0.75. A zero maximum returns 0
                // instead of dividing by zero.
                return MathHelper.Clamp(1.0f - (mHitPoints / (float)mMaxHitPoints), 0, 1);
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
            // An allegiance with no bits set shares nothing with any other, so it counts as an
            // enemy of everyone.
            if ((GetAllegiance() & allegience) == 0)
            {
                return true;
            }
            return false;
        }

        //return the closest opponent or the one that attacked last
        public virtual THCharacter GetTargetOpponent()
        {
            // The last attacker wins regardless of distance.
            if (mLastAttacker != null)
            {
                return mLastAttacker;
            }
            // Fills the shared static scratch list, so its contents are only valid until the next
            // call from any character.
            GetOpponents(mOpponentsScratch);
            // Squared distances are compared to skip the square root; the order of the distances
            // is the same. With no opponents the result is null.
            float distSqr = float.MaxValue;
            THCharacter resultOpponent = null;
            foreach (THCharacter opponent in mOpponentsScratch)
            {
                float thisDist = (opponent.GetPosition() - GetPosition()).LengthSquared();
                if (thisDist < distSqr)
                {
                    resultOpponent = opponent;
                    distSqr = thisDist;
                }
            }
            return resultOpponent;
        }

        public virtual void GetOpponents(List<THCharacter> opponents)
		{
			opponents.Clear();
			// The hero is added on allegiance alone, without an alive check, unlike the creatures
			// below.
			if (IsEnemy(THGame.GetGameplay().GetHero().GetAllegiance()))
			{
				opponents.Add(THGame.GetGameplay().GetHero());
			}
			THRoom thisRoom = THGame.GetGameplay().GetCurrentRoom();
			List<THGameObject> creatures = thisRoom.GetCreatures();
			for (int i = 0; i < creatures.Count; i++)
			{
				// Every entry in the room's creature list is cast to THCreature; this character
				// itself and dead or dying creatures are skipped.
				THCreature currentCreature = (THCreature)creatures[i];
                if (currentCreature.IsAlive() && !currentCreature.IsDyingOrDead() && currentCreature != this && IsEnemy(currentCreature.GetAllegiance()))
				{
					opponents.Add(currentCreature);
				}
			}
		}

        public override void Update(float elapsedFrames)
        {
            float throughputMultiplier = 1.0f;
            if (ThroughputGlitched())
            {
                // Halving the elapsed time slows everything the base update drives, including the
                // state machine, the timers and sprite animation: 2 elapsed frames become 1.
                throughputMultiplier = 0.5f;
            }

            base.Update(elapsedFrames * throughputMultiplier);
        }

        public override void UpdateVisualOnly(float elapsedFrames)
        {
            float throughputMultiplier = 1.0f;
            if (ThroughputGlitched())
            {
                throughputMultiplier = 0.5f;
            }

            base.UpdateVisualOnly(elapsedFrames * throughputMultiplier);
        }

        public virtual void Glitch(THGlitchType glitchType)
        {
            // Ignored while the cooldown is nonzero, and re-glitching ADDRESS while it is already
            // active is also ignored.
            if (mGlitchCooldownFrames == 0)
            {
                if (glitchType == THGlitchType.ADDRESS && IsGlitched(THGlitchType.ADDRESS))
                {
                    return;
                }
                mGlitchCooldownFrames = 120.0f;
                // Refilling the glitch points resets GetGlitchAmount to 0.
                mGlitchPoints = mMaxGlitchPoints;
                SetGlitched(true, glitchType);
                THGame.mGame.mAudio.mGlitchDestructSound.Play();

                RectangleF bounds = mSprite.GetWorldCollisionBounds().CreateBoundingRect();

                // Small bounds, under 24 in both width and height, get one burst at the collision
                // center.
                if (bounds.Width < 24 && bounds.Height < 24)
                {
                    Vector2 explosionPos = mSprite.GetWorldCollisionBounds().mCenter;

                    // Glitch level 1 or below uses the plain tile explosion and higher levels the
                    // address disruptor one; the distortion sprite is added in both cases.
                    if (GetGlitchLevel() <= 1)
                    {
                        THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("GlitchTileExplosion", explosionPos, null, null, THAllegiance.NONE);
                    }
                    else
                    {
                        THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("AddressDisruptorTileExplosion", explosionPos, null, null, THAllegiance.NONE);
                    }
                    THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("GlitchTileDistortion", explosionPos, null, null, THAllegiance.NONE);
                }
                else
                {
                    // One burst per 16x16 cell of the bounding rect, with the float product
                    // truncated: 32x48 gives 2*3 = 6.
                    int numExplosions = (int)((bounds.Width / 16) * (bounds.Height / 16));
                    for (int i = 0; i < numExplosions; i++)
                    {
                        // Positions are random offsets inside the rect, taken from the game's
                        // date-time random rather than this character's seeded mRandom.
                        Vector2 explosionPos = new Vector2(THGame.mGame.GetDateTimeRandom().Next(0, (int)bounds.Width), THGame.mGame.GetDateTimeRandom().Next(0, (int)bounds.Height));
                        explosionPos += bounds.Location;

                        if (GetGlitchLevel() <= 1)
                        {
                            THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("GlitchTileExplosion", explosionPos, null, null, THAllegiance.NONE);
                        }
                        else
                        {
                            THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("AddressDisruptorTileExplosion", explosionPos, null, null, THAllegiance.NONE);
                        }
                        THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("GlitchTileDistortion", explosionPos, null, null, THAllegiance.NONE);
                    }
                }
            }
        }

		protected override void UpdateInternal(float elapsedFrames)
		{
			// While paused, the attacker check, the state machine and all timers are frozen, but
			// the base update still runs below.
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
					//before updating the state machine, back up to the last state so we can check for transitions
					mLastState = mCurrentState;

					//step the state machine and get next state
					mCurrentState = mCurrentState.Update(elapsedFrames);
				}

                // Each timer is clamped to zero only on the update after it drops to zero or
                // below.
                if (mDamageFlashFrames > 0)
                {
                    mDamageFlashFrames -= elapsedFrames;
                }
                else
                {
                    mDamageFlashFrames = 0;
                }

                if (mDamageStunFrames > 0)
                {
                    mDamageStunFrames -= elapsedFrames;
                }
                else
                {
                    mDamageStunFrames = 0;
                }

                if (mGlitchCooldownFrames > 0)
                {
                    mGlitchCooldownFrames -= elapsedFrames;
                }
                else
                {
                    mGlitchCooldownFrames = 0;
                }
			}

            // Runs even when paused; the base then syncs the sprite position but skips sprite
            // animation.
            base.UpdateInternal(elapsedFrames);
		}

        /// <summary>
        /// One list shared by all characters and preallocated for 32 entries, so it is not
        /// allocated on every targeting call; callers must not keep it.
        /// </summary>
        protected static List<THCharacter> mOpponentsScratch = new List<THCharacter>(32);
    }
}
