/*
 * Runs a stationary boss that cycles between being out and being retracted. While out, it repeats
 * a cooldown, a targeting line aimed along its head muzzle, and a beam attack, and fires four
 * mandible shots on a fixed timer. Damage taken while not retracted is summed. Passing a threshold
 * makes it retract, turn its head invulnerable, and spray emblem shots for a set time before
 * emerging again. All timers run on elapsed frames scaled by a damage-based factor, and one head
 * muzzle position feeds both the beam and the targeting line each frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THSentinel))]
    class THSentinel : THBoss
    {
        /// <summary>
        /// EMERGING and RETRACTING wait for their one-shot clip to finish. IDLE runs the attacks,
        /// and RETRACTED waits out RETRACT_FRAMES.
        /// </summary>
        enum THSentinelState
        {
            EMERGING,
            IDLE,
            RETRACTING,
            RETRACTED
        };

        /// <summary>
        /// Total weapon damage, taken outside RETRACTED, that triggers a retract. The running sum
        /// resets when it triggers.
        /// </summary>
        const float DAMAGE_BEFORE_RETRACTING = 1500.0f;
        /// <summary>
        /// Frames of blending between clips on each state change.
        /// </summary>
        const float ANIMATION_BLEND_FRAMES = 15;
        const float RETRACT_FRAMES = 300;
        /// <summary>
        /// Range of the damage-based factor applied to elapsedFrames. At full damage every timer
        /// runs 1.5 times as fast.
        /// </summary>
        const float MIN_ADRENALINE_FACTOR = 1.0f;
        const float MAX_ADRENALINE_FACTOR = 1.5f;

        // laser attack constants
        const float LASER_ATTACK_FRAMES = 4 * (240 / 4);

        /// <summary>
        /// LASER_ATTACK_FRAMES above works out to 4 × (240 / 4) = 240 frames of beam. MANDIBLE_ROF
        /// is the number of frames between mandible volleys.
        /// </summary>
        const float MANDIBLE_ROF = 90.0f;

        // emblem
        const float EMBLEM_ROF = 10.0f;

        /// <summary>
        /// Frames from the end of a beam attack, or from a retract, to the next targeting line.
        /// </summary>
        const float COOLDOWN_FRAMES = 180.0f;
        THSentinelState mState = THSentinelState.IDLE;
        public float mElapsedFrames;
        float mRetractFrames;
        /// <summary>
        /// Starts at COOLDOWN_FRAMES, so the first targeting line appears 180 scaled frames after
        /// spawning. The emblem and mandible timers likewise start at a full interval.
        /// </summary>
        float mCoolDownTicks = 180.0f;
        float mEmblemRof = 10.0f;
        float mMandibleRof = 90.0f;
        /// <summary>
        /// In IDLE, only one of the cooldown, targeting and beam timers advances per frame, checked
        /// in that order.
        /// </summary>
        float mTargetingTicks;
        /// <summary>
        /// Damage summed since the last retract.
        /// </summary>
        float mCurrentDamage;
        float mLaserAttackTicks;

        // laser targeting
        const float MAX_TARGETING_WIDTH = 3;
        /// <summary>
        /// Passed to the targeting line's SetScrollRate on every frame it is shown.
        /// </summary>
        const float TARGETING_SCROLL_RATE = 4;
        /// <summary>
        /// Frames the targeting line is shown before the beam starts.
        /// </summary>
        const float TARGETING_DURATION = 90.0f;
        /// <summary>
        /// Visual-only line, built without damage or impact. It is shown only while mTargetingTicks
        /// is above zero.
        /// </summary>
        public THLaser mTargetingLaser; // targeting laser to lock on hero
        Texture2D mLaserTexture;

        // weapons
        THWeapon mMandibleWeapon;
        /// <summary>
        /// Its mLaser is the damaging beam. The weapon's muzzle position and angle are updated on
        /// every living frame.
        /// </summary>
        THCreatureLaser mHeadWeapon;        // beam
        THWeapon mEmblemWeapon;

        THMultiSprite mMultiSprite;
        /// <summary>
        /// Head collision whose flags switch between damaging only (out) and damaging plus
        /// invulnerable (retracted).
        /// </summary>
        THMSCollisionData mHeadCollision;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Sentinel", THSentinel.Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            // Not spawned once the save marks the Sentinel completed.
            if (!THGame.mGame.GetCurrentSave().IsCompleted("Sentinel"))
            {
                THSentinel sentinel = new THSentinel(content, creatureData, position);
                return sentinel;
            }

            return null;
        }

        public THSentinel(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            // The creature's sprite is used as a multi-sprite. This cast throws if mSprite is of
            // another type.
            mMultiSprite = (THMultiSprite)mSprite;
            mMultiSprite.SetPosition(position);
            mMultiSprite.EnableScaleRandomization(false);
            mFacing = THFacingDirs.Left;

            mMandibleWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SentinelHeatSeeker");
            mEmblemWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SentinelSwim");
            mHeadWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SentinelEyeLaser") as THCreatureLaser;

            // custom up targeting laser
            THLaser headLaser = mHeadWeapon.mLaser;
            // The head beam is drawn with alpha rendering and a magenta beam and impact colour.
            headLaser.SetRenderType(THRenderType.Alpha);
            headLaser.SetColor(new Color(255, 0, 255));
            headLaser.SetImpactColor(new Color(255, 0, 255));
            mLaserTexture = content.Load<Texture2D>("Art/Textures/Effects/GreyscaleAlphaBeamWide");
            // The targeting line shares the head weapon's sprite data and texture but uses the
            // wide greyscale beam texture and MAX_TARGETING_WIDTH. It starts hidden, deals no
            // damage and shows no impact.
            mTargetingLaser = new THLaser(mHeadWeapon, content, mLaserTexture, MAX_TARGETING_WIDTH, mHeadWeapon.mSpriteData, mHeadWeapon.mSpriteTexture, "IonBeamSparks");
            mTargetingLaser.SetColor(new Color(255, 0, 255));
            mTargetingLaser.SetVisible(false);
            mTargetingLaser.ToggleDamage(false);
            mTargetingLaser.ShowImpact(false);
            mTargetingLaser.SetRenderType(THRenderType.Alpha);

            // The head can be damaged while out: CAUSES_DAMAGE is set without INVULNERABLE.
            mHeadCollision = mMultiSprite.GetCollision("COL_VulnerableHead");
            mHeadCollision.mCollisionFlags = (uint)(THSpriteCollisionFlags.CAUSES_DAMAGE);

            // Starts in IDLE, so the sentinel begins already out rather than playing the emerge
            // clip.
            SwitchToIdleState();
        }

        /// <summary>
        /// Plays the emerge clip once and makes the head vulnerable again. UpdateInternal moves to
        /// IDLE when the clip finishes.
        /// </summary>
        internal void Emerge()
        {
            GetAdditionalSound("Roar2").Play(-1.0f);
            mState = THSentinelState.EMERGING;
            mMultiSprite.PlayAnimation("SentinelEmerge", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
            mHeadCollision.mCollisionFlags = (uint)(THSpriteCollisionFlags.CAUSES_DAMAGE);
        }

        internal void SwitchToIdleState()
        {
            mState = THSentinelState.IDLE;
            mMultiSprite.PlayAnimation("SentinelIdle", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(true);
        }

        /// <summary>
        /// Plays the retract clip once and zeroes the targeting and beam timers, dropping any
        /// attack in progress. The targeting line hides itself on the next update. Cooldown only
        /// counts down in IDLE, so a full cooldown runs after emerging.
        /// </summary>
        internal void Retract()
        {
            GetAdditionalSound("Roar2").Play(-1.0f);
            mState = THSentinelState.RETRACTING;
            mMultiSprite.PlayAnimation("SentinelRetract", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);

            // attack reset
            mCoolDownTicks = COOLDOWN_FRAMES;
            mTargetingTicks = 0;
            mLaserAttackTicks = 0;
        }

        /// <summary>
        /// The head turns invulnerable and the RETRACT_FRAMES timer starts.
        /// </summary>
        internal void SwitchToRetractedState()
        {
            mState = THSentinelState.RETRACTED;
            mMultiSprite.PlayAnimation("SentinelRetracted", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(true);
            mHeadCollision.mCollisionFlags = (uint)(THSpriteCollisionFlags.CAUSES_DAMAGE | THSpriteCollisionFlags.INVULNERABLE);
            mRetractFrames = RETRACT_FRAMES;
        }

        /// <summary>
        /// Starts the targeting phase. IDLE counts mTargetingTicks down and starts the beam when it
        /// reaches zero.
        /// </summary>
        internal void FireLaser()
        {
            THGame.mGame.mAudio.mFatBeamTargetSound.Play();
            mTargetingLaser.SetVisible(true);
            mTargetingTicks = TARGETING_DURATION;
        }

        /// <summary>
        /// While targeting, draws a 960-pixel line from the muzzle along muzzleAngle by rotating
        /// (960, 0) about Z. An angle of π/2 puts the end at the muzzle plus (0, 960). Otherwise it
        /// only hides the line.
        /// </summary>
        internal void UpdateTargetingLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
        {
            if (mTargetingTicks > 0)
            {
                Matrix r1Matrix = Matrix.CreateRotationZ(muzzleAngle);
                float targetingLength = 960.0f;

                // object coordinates
                Vector2 cr1 = Vector2.Zero;
                Vector2 br1 = cr1;
                br1.X += targetingLength;

                mTargetingLaser.SetVisible(true);
                mTargetingLaser.SetStartPos(muzzlePos);
                mTargetingLaser.SetEndPos(muzzlePos + Vector2.Transform(br1, r1Matrix));
                mTargetingLaser.SetScrollRate(TARGETING_SCROLL_RATE);
                mTargetingLaser.Update(elapsedFrames, character);
            }
            else
            {
                mTargetingLaser.SetVisible(false);
            }
        }

        /// <summary>
        /// Only WOUNDED results count, and nothing accumulates while RETRACTED. Three 600-damage
        /// hits reach 1800 ≥ 1500 on the third, which resets the sum and retracts. The sum also
        /// grows during EMERGING and RETRACTING, where a trigger restarts the retract clip.
        /// </summary>
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            THDamageResult retVal = base.TakeDamage(weapon, attacker, ref collisionResults);

            // retract right away if damaged past a threshold and we are not already retacted
            if (retVal == THDamageResult.WOUNDED && mState != THSentinelState.RETRACTED)
            {
                mCurrentDamage += weapon.GetDamage();

                if (mCurrentDamage >= DAMAGE_BEFORE_RETRACTING)
                {
                    mCurrentDamage = 0;
                    Retract();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Releases the targeting line before the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            mTargetingLaser.Shutdown();

            base.Shutdown();
        }

        /// <summary>
        /// Hides both the beam and the targeting line when the hero dies.
        /// </summary>
        public override void OnHeroDied()
        {
            mHeadWeapon.mLaser.SetVisible(false);
            mTargetingLaser.SetVisible(false);
            base.OnHeroDied();
        }

        /// <summary>
        /// Does not call the base BeginDeath; it sets the dying flag and the death and explosion
        /// timers itself. It also unlocks the trophy once, hides both lasers, pauses transform
        /// animation and records a key point in the save.
        /// </summary>
        public override void BeginDeath()
        {
            mIsDying = true;

            if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Sentinel))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Sentinel);
            }

            // stop the beam
            mHeadWeapon.mLaser.SetVisible(false);
            mTargetingLaser.SetVisible(false);

            mDeathTicks = mCreatureData.mDeathDuration;
            mDeathExplosionTicks = 0;
            mMultiSprite.SetPauseTransformAnimation(true);

            THGame.mGame.GetCurrentSave().AddKeyPoint(mCreatureData.mName);
        }

        /// <summary>
        /// Kills every object attached to the multi-sprite's layers, then runs the base death and
        /// records the speedrun checkpoint.
        /// </summary>
        public override void Die()
        {
            foreach (THMSHierarchyLayer ml in mMultiSprite.GetObjectLayers())
            {
                ml.mObject.Die();
            }

            base.Die();

            THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
        }

        /// <summary>
        /// On hard difficulty the creature data speed factor is raised by 5%. Other difficulties
        /// use the base value.
        /// </summary>
        public override float GetSpeedFactor()
        {
            if (THGame.mGame.GetCurrentSave().mDifficulty == THDifficultySetting.HARD)
            {
                return mCreatureData.mSpeedFactor * 1.05f;
            }
            else
            {
                return base.GetSpeedFactor();
            }
        }

        /// <summary>
        /// At half damage, factor = lerp(1, 1.5, 0.5) = 1.25, so a 1-frame tick advances every
        /// timer, and base.UpdateInternal, by 1.25 frames. A dying or dead sentinel skips this
        /// block and passes the unscaled value to the base.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mIsDying)
            {
                float damageAmount = GetDamageAmount();

                float factor = MathHelper.Lerp(MIN_ADRENALINE_FACTOR, MAX_ADRENALINE_FACTOR, damageAmount);

                elapsedFrames *= factor;

                // True only while the beam timer runs. It is passed as the flag argument of the
                // head weapon's update below.
                bool bTooClose = false;

                switch (mState)
                {
                    case THSentinelState.EMERGING:
                        {
                            // Waits for the non-looping clip to finish before changing state.
                            if (mMultiSprite.IsFinished())
                            {
                                SwitchToIdleState();
                            }
                        }
                        break;

                    case THSentinelState.IDLE:
                        {
                            // The phases run cooldown, then targeting, then beam, and each one
                            // ends by arming the next timer. One full cycle is 180 + 90 + 240
                            // scaled frames.
                            if (mCoolDownTicks > 0)
                            {
                                mCoolDownTicks -= elapsedFrames;

                                if (mCoolDownTicks <= 0)
                                {
                                    mCoolDownTicks = 0;
                                    FireLaser();
                                }
                            }
                            else if (mTargetingTicks > 0)
                            {
                                mTargetingTicks -= elapsedFrames;

                                if (mTargetingTicks <= 0)
                                {
                                    mTargetingTicks = 0;
                                    // Targeting is over: hide the line, play the head weapon's
                                    // fire sound if it has one, and show the beam for
                                    // LASER_ATTACK_FRAMES.
                                    mLaserAttackTicks = LASER_ATTACK_FRAMES;

                                    mTargetingLaser.SetVisible(false);

         
                                    if (mHeadWeapon.GetFireSoundEffect() != null)
                                    {
                                        mHeadWeapon.GetFireSoundEffect().Play();
                                    }

                                    mHeadWeapon.mLaser.SetVisible(true);
                                }
                            }
                            else if (mLaserAttackTicks > 0)
                            {
                                bTooClose = true;

                                mLaserAttackTicks -= elapsedFrames;
                                // Clamped at zero. When it reaches zero the cooldown restarts and
                                // the flag drops back to false for this frame.
                                mLaserAttackTicks = Math.Max(mLaserAttackTicks, 0); // cap at 0

                                if (mLaserAttackTicks <= 0)
                                {
                                    // attack over, reset cool down
                                    mCoolDownTicks = COOLDOWN_FRAMES;
                                    bTooClose = false;
                                }
                            }

                            // mandibles
                            mMandibleRof -= elapsedFrames;
                            // Mandibles fire during every IDLE phase. Adding the interval back
                            // keeps any overshoot, so the cadence holds at 90 scaled frames.
                            if (mMandibleRof <= 0)
                            {
                                mMandibleRof += MANDIBLE_ROF;
                                mMandibleWeapon.Fire(this, "MUZ_Mandible_0", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Mandible_0").mAngle);
                                mMandibleWeapon.Fire(this, "MUZ_Mandible_1", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Mandible_1").mAngle);
                                mMandibleWeapon.Fire(this, "MUZ_Mandible_2", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Mandible_2").mAngle);
                                mMandibleWeapon.Fire(this, "MUZ_Mandible_3", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Mandible_3").mAngle);
                            }

                        }
                        break;

                    case THSentinelState.RETRACTING:
                        {
                            if (mMultiSprite.IsFinished())
                            {
                                SwitchToRetractedState();
                            }
                        }
                        break;

                    case THSentinelState.RETRACTED:
                        {
                            // emblem
                            mEmblemRof -= elapsedFrames;
                            // Every 10 scaled frames, both emblem muzzles fire at one shared
                            // random angle between 0 and π.
                            if (mEmblemRof <= 0)
                            {
                                mEmblemRof += EMBLEM_ROF;
                                float randomEmblemAngle = MathHelper.Lerp(0, MathHelper.Pi, mRandom.NextFloat());
                                mEmblemWeapon.Fire(this, "MUZ_Emblem_0", mAllegiance, randomEmblemAngle);
                                mEmblemWeapon.Fire(this, "MUZ_Emblem_1", mAllegiance, randomEmblemAngle);
                            }

                            // timer
                            mRetractFrames -= elapsedFrames;
                            // After RETRACT_FRAMES scaled frames the sentinel emerges.
                            if (mRetractFrames <= 0)
                            {
                                mRetractFrames = 0;
                                Emerge();
                            }
                        }
                        break;
                }

                // The head muzzle's position and angle feed both the beam and the targeting line,
                // so both start from the same point.
                THMSMuzzleData MUZ_Head_0_data = mMultiSprite.GetMuzzle("MUZ_Head_0");
                Vector2 pos = new Vector2(MUZ_Head_0_data.mX, MUZ_Head_0_data.mY);
                mHeadWeapon.Update(elapsedFrames, bTooClose, this, pos,
                    pos, Vector2.Zero, MUZ_Head_0_data.mAngle,
                    MUZ_Head_0_data.mAngle, SpriteEffects.None);

                // targeting ticks go on top
                UpdateTargetingLaser(elapsedFrames, pos, MUZ_Head_0_data.mAngle, this);
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// The colour comes from the creature data on a 0–255 scale and is divided down to 0–1. It
        /// is then pulsed by sin(count·π·pulseRate + π/2), scaled by 1.5, clamped to [-1, 1] and
        /// mapped to [0, 1].
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive)
            {
                float counter = THGame.mGame.mAudio.GetNonSyncedBeatCount();

                Vector4 color = mCreatureData.mPulseColor / 255.0f;

                counter *= (float)Math.PI;
                counter *= mCreatureData.mPulseRate;
                counter += (float)Math.PI * 0.5f;
                float a = (float)Math.Sin(counter);
                a *= MAX_ADRENALINE_FACTOR;
                a = MathHelper.Clamp(a, -1.0f, 1.0f);
                a = (a + 1.0f) * 0.5f;

                color *= a;

                // damage
                float damageAmount = 1.0f - ((float)mHitPoints / (float)mMaxHitPoints);
                damageAmount = MathHelper.Clamp(damageAmount, 0.0f, 1.0f);

                // damage technique
                if (mDamageFlashFrames > 0)
                {
                    // The damage technique is used while flashing, and the scale technique
                    // otherwise. Dying does not change the technique here.
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["ScaleTechnique"];
                }

                // 20 remaining flash frames give 0.75.
                float damageFlash = mDamageFlashFrames * 0.75f / 20.0f;

                THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(damageFlash, damageAmount, 0.0f, 0.0f));
                THGraphics.SetEffectParameter(effect, "PulseColor", color);

                // The draw order puts the beam, then the targeting line, over the body.
                mMultiSprite.Draw(spriteBatch);

                mHeadWeapon.DrawFront(spriteBatch, camera);

                // targeting tick laser
                if (mTargetingLaser.GetVisible())
                {
                    mTargetingLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
                }
            }
        }
    }
}
