/*
 * Drives a boss that drifts sideways across the room and alternates between a firing phase and a
 * bombing phase. The factory hook registers two map names, and both go to Create, which picks the
 * fire-rate multiplier and the aiming mode. Each UpdateInternal call scales speed, phase length
 * and fire rate by how damaged the boss is. It then moves a general position that is clamped
 * inside an inset of the room and adds a wave offset to get the drawn position. One counter paces
 * volleys in both phases and is reset on every state switch, and Draw tints the sprite on a
 * four-beat colour cycle.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THSecurityWorm))]
    class THSecurityWorm : THBoss
    {
        /// <summary>
        /// FIRING tracks the hero's side and sprays aux bullets. BOMBING sweeps the room end to end
        /// dropping bombs and returns to FIRING after BOMB_PASSES edge hits.
        /// </summary>
        internal enum THSecurityWormState
        {
            FIRING,
            BOMBING,
        };

        /// <summary>
        /// Amplitudes and per-beat rates passed to ComputeWaveMotion. The room clamp is applied to
        /// mGeneralPosition before this offset is added.
        /// </summary>
        static float WAVE_AMPLITUDE_Y = 10.0f;
        static float WAVE_PER_BEAT_Y = 1.0f;
        static float WAVE_AMPLITUDE_X = 10.0f;
        static float WAVE_PER_BEAT_X = 0.5f;
        static float MAX_IDLE_VELOCITY = 1.0f;
        static float IDLE_ACCELERATION = 0.025f;
        /// <summary>
        /// Pixels kept clear of each side of the room. Reaching this inset is what counts as
        /// hitting a room end, both for entering bombing and for counting bomb passes.
        /// </summary>
        static float ROOM_BOUNDS_INSET = 120.0f;
        static float MIN_FLIP_FRAMES = 30.0f;
        /// <summary>
        /// Rates of fire are frame intervals between volleys, so MAX is used at zero damage and MIN
        /// at full damage. Before mROFMultiplier, bullets go from every 50 frames to every 25, and
        /// bombs from every 60 to every 40.
        /// </summary>
        static float MAX_FIRING_ROF = 50.0f;
        static float MIN_FIRING_ROF = 25.0f;
        static float MAX_BOMBING_ROF = 60.0f;
        static float MIN_BOMBING_ROF = 40.0f;
        static float AUX_FIRE_SPREAD = 60.0f;
        /// <summary>
        /// Length of the roaming part of the firing phase at factor 1. It is divided by the
        /// adrenaline factor, so it lasts 300 frames at factor 3.
        /// </summary>
        static float FIRE_FRAMES = 900.0f;
        static int BOMB_PASSES = 2;
        /// <summary>
        /// Upper end of the damage-driven factor that scales acceleration, top speed and the
        /// roaming window during firing.
        /// </summary>
        static float MAX_ADRENALINE_FACTOR = 3.0f;
        static float BASE_TIMESTRETCH = 1.0714285f;

        /// <summary>
        /// Running frame total used only as the phase of the wave motion.
        /// </summary>
        public float mElapsedFrames;

        /// <summary>
        /// Set for the advanced variant. Aux volleys aim at the hero instead of using the fixed
        /// fan.
        /// </summary>
        bool mDeadReckoning;
        /// <summary>
        /// Multiplies both fire intervals. A value of 0.5 halves the gap between volleys, which
        /// doubles the rate.
        /// </summary>
        float mROFMultiplier = 1.0f;
        float mROFCounter;
        float mFireFrames;
        int mBombPass;
        /// <summary>
        /// Unwaved position that velocity moves and the room clamp holds. Hero-side checks and edge
        /// checks compare against this, not against mPosition.
        /// </summary>
        Vector2 mGeneralPosition;
        /// <summary>
        /// Consecutive frames the hero has spent on the side opposite the facing. Any frame back on
        /// the facing side resets it.
        /// </summary>
        float mFlipFrames;
        THWeapon mAuxWeapon;
        THWeapon mBombWeapon;

        THSecurityWormState mState;

        public static void AddToFactory()
        {
            // Both names route to Create, which tells the variants apart by the map object's name.
            THCreatureFactory.AddDelegate("SecurityWorm", THSecurityWorm.Create);
            THCreatureFactory.AddDelegate("SecurityWormAdvanced", THSecurityWorm.Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            // The boss is not spawned once the save marks this map object completed. Any name
            // other than the two handled here also falls through to null.
            if (!THGame.mGame.GetCurrentSave().IsCompleted(mapObject.mName))
            {
                if (mapObject.mName == "SecurityWorm")
                {
                    // Standard variant: full fire interval and the fixed-angle spread.
                    return new THSecurityWorm(content, creatureData, position, flipH, 1.0f, false);
                }
                else if (mapObject.mName == "SecurityWormAdvanced")
                {
                    // Advanced variant: fires twice as often, aims at the hero, and music keeps
                    // playing after it dies.
                    THSecurityWorm securityWorm = new THSecurityWorm(content, creatureData, position, flipH, 0.5f, true);
                    securityWorm.SetPauseMusicOnDeath(false);
                    return securityWorm;
                }
            }

            return null;
        }

        public THSecurityWorm(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH, float rofMultiplier, bool deadReckon) : base(content, creatureData, position)
        {
            // Only resets state, counters and the sprite, none of which depend on the fields
            // assigned below.
            SwitchToFiringState();

            mROFMultiplier = rofMultiplier;
            mDeadReckoning = deadReckon;
            mGeneralPosition = position;
            mSprite.SetPosition(position);

            // With flipH the boss starts facing right with the sprite mirrored. Otherwise it faces
            // left with the sprite unmirrored.
            if (flipH == true)
            {
                mFacing = THFacingDirs.Right;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }

            // Weapon names are built from the creature data name, so the data decides which bullet
            // and bomb definitions are loaded.
            mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(creatureData.mName + "Bullet1");
            mBombWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(creatureData.mName + "Bomb");
        }

        /// <summary>
        /// Restarts the firing phase. Zeroing mFireFrames gives a full roaming window, and zeroing
        /// the volley counter makes the first shot wait a full interval.
        /// </summary>
        internal void SwitchToFiringState()
        {
            mState = THSecurityWormState.FIRING;
            mFireFrames = 0.0f;
            mBombPass = 0;
            mROFCounter = 0.0f;
            mSprite.PlayAnimation("SecurityWormIdle", true);
            mSprite.SetTimeStretch(BASE_TIMESTRETCH);
        }

        /// <summary>
        /// Starts bombing with a roar and the attack clip. The time stretch is the bombing interval
        /// divided by the clip duration; at damage 0.5 that is lerp(60, 40, 0.5) = 50 frames over
        /// the duration. UpdateInternal recomputes this every frame, with mROFMultiplier included.
        /// </summary>
        internal void SwitchToBombingState(float damageAmount)
        {
            GetAdditionalSound("Roar2").Play();
            mState = THSecurityWormState.BOMBING;
            mBombPass = 0;
            mROFCounter = 0.0f;
            mSprite.PlayAnimation("SecurityWormAttack", true);

            float rof = MathHelper.Lerp(MAX_BOMBING_ROF, MIN_BOMBING_ROF, damageAmount);
            float stretch = rof;
            float stretchPerBeat = stretch / mSprite.GetCurrentAnimation().GetDuration();
            mSprite.SetTimeStretch(stretchPerBeat);
        }

        /// <summary>
        /// Only a living, non-dying boss moves or fires, but base.UpdateInternal runs in every
        /// case. At half damage, factor = lerp(1, 3, 0.5) = 2, giving acceleration 0.05 and top
        /// speed 2. The firing interval is 37.5 frames and the bombing interval 50, each times
        /// mROFMultiplier.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mIsDying)
            {
                float damageAmount = GetDamageAmount();

                float factor = MathHelper.Lerp(1.0f, MAX_ADRENALINE_FACTOR, damageAmount);

                float acceleration = IDLE_ACCELERATION * factor;
                float maxVelocity = MAX_IDLE_VELOCITY * factor;
                float bombingRof = MathHelper.Lerp(MAX_BOMBING_ROF, MIN_BOMBING_ROF, damageAmount) * mROFMultiplier;
                float firingRof = MathHelper.Lerp(MAX_FIRING_ROF, MIN_FIRING_ROF, damageAmount) * mROFMultiplier;

                // Bounds are fetched every frame, so the inset edges follow whichever room is
                // current.
                RectangleF roomBounds = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();

                if (mState == THSecurityWormState.FIRING)
                {
                    // Counts the whole firing phase, including frames spent heading for a room end
                    // after the roaming window has closed.
                    mFireFrames += elapsedFrames;

                    if (mFacing == THFacingDirs.Left)
                    {
                        // Turning needs the hero to stay past the general position for
                        // MIN_FLIP_FRAMES in a row. This stops the boss flipping back and forth
                        // while the hero hovers near its centre.
                        if (THGame.GetGameplay().GetHero().mPosition.X > mGeneralPosition.X)
                        {
                            // hero location has flipped across our general position, time to change directions
                            mFlipFrames += elapsedFrames;

                            if (mFlipFrames >= MIN_FLIP_FRAMES)
                            {
                                mFacing = THFacingDirs.Right;
                                mFlipFrames = 0.0f;
                            }
                        }
                        else
                        {
                            // otherwise, reset flip timer
                            mFlipFrames = 0.0f;
                        }
                    }
                    else if (mFacing == THFacingDirs.Right)
                    {
                        if (THGame.GetGameplay().GetHero().mPosition.X < mGeneralPosition.X)
                        {
                            // hero location has flipped across our general position, time to change directions
                            mFlipFrames += elapsedFrames;

                            if (mFlipFrames >= MIN_FLIP_FRAMES)
                            {
                                mFacing = THFacingDirs.Left;
                                mFlipFrames = 0.0f;
                            }
                        }
                        else
                        {
                            // otherwise, reset flip timer
                            mFlipFrames = 0.0f;
                        }
                    }

                    // The roaming window shrinks with damage: 900 frames at factor 1, 450 at
                    // factor 2. While it lasts, the boss accelerates toward its facing side,
                    // capped at maxVelocity.
                    if (mFireFrames < FIRE_FRAMES / factor)
                    {
                        if (mFacing == THFacingDirs.Left)
                        {
                            mVelocity.X -= acceleration * elapsedFrames;

                            if (mVelocity.X < -maxVelocity)
                            {
                                mVelocity.X = -maxVelocity;
                            }
                        }
                        else
                        {
                            mVelocity.X += acceleration * elapsedFrames;

                            if (mVelocity.X > maxVelocity)
                            {
                                mVelocity.X = maxVelocity;
                            }
                        }
                    }
                    else
                    {
                        //
                        // switch to bombing when we hit the end of a room
                        //

                        // first check x bounds to see if we're at either the right or left
                        float xDistanceToLeft = mGeneralPosition.X - (roomBounds.Left + ROOM_BOUNDS_INSET);
                        // A positive distance means the general position is still inside the inset
                        // on that side. The clamp below can bring it to exactly zero, so the <=
                        // checks are reachable.
                        float xDistanceToRight = roomBounds.Right - ROOM_BOUNDS_INSET - mGeneralPosition.X;

                        // Facing is turned inward before switching, so the first bombing pass
                        // heads across the room toward the opposite end.
                        if (xDistanceToLeft <= 0.0f)
                        {
                            mFacing = THFacingDirs.Right;
                            SwitchToBombingState(damageAmount);
                        }
                        else if (xDistanceToRight <= 0.0f)
                        {
                            mFacing = THFacingDirs.Left;
                            SwitchToBombingState(damageAmount);
                        }
                        else
                        {
                            // switch to bombing whenever we hit either end of the spectrum
                            if (Math.Abs(xDistanceToLeft) < Math.Abs(xDistanceToRight))
                            {
                                // Not at an end yet, so the boss accelerates toward the nearer
                                // end. Facing is left alone, so the hero tracking above can still
                                // turn the sprite while it travels.
                                mVelocity.X -= acceleration * elapsedFrames;

                                if (mVelocity.X < -maxVelocity)
                                {
                                    mVelocity.X = -maxVelocity;
                                }
                            }
                            else
                            {
                                mVelocity.X += acceleration * elapsedFrames;

                                if (mVelocity.X > maxVelocity)
                                {
                                    mVelocity.X = maxVelocity;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The animation stretch is refreshed every frame, so it follows damage changes
                    // and mROFMultiplier during the sweep.
                    float stretch = bombingRof;
                    float stretchPerBeat = stretch / mSprite.GetCurrentAnimation().GetDuration();
                    mSprite.SetTimeStretch(stretchPerBeat);

                    // Bombing moves at idle acceleration and speed, with no damage scaling. Each
                    // time the general position reaches an inset edge, the pass count rises and
                    // the boss turns around.
                    if (mFacing == THFacingDirs.Left)
                    {
                        float xDistanceToLeft = mGeneralPosition.X - (roomBounds.Left + ROOM_BOUNDS_INSET);

                        if (xDistanceToLeft <= 0.0f)
                        {
                            ++mBombPass;
                            mFacing = THFacingDirs.Right;
                        }
                        else
                        {
                            mVelocity.X -= IDLE_ACCELERATION * elapsedFrames;

                            if (mVelocity.X < -MAX_IDLE_VELOCITY)
                            {
                                mVelocity.X = -MAX_IDLE_VELOCITY;
                            }
                        }
                    }
                    else
                    {
                        float xDistanceToRight = roomBounds.Right - ROOM_BOUNDS_INSET - mGeneralPosition.X;

                        if (xDistanceToRight <= 0.0f)
                        {
                            mBombPass++;
                            mFacing = THFacingDirs.Left;
                        }
                        else
                        {
                            mVelocity.X += IDLE_ACCELERATION * elapsedFrames;

                            if (mVelocity.X > MAX_IDLE_VELOCITY)
                            {
                                mVelocity.X = MAX_IDLE_VELOCITY;
                            }
                        }
                    }

                    // Starting at one end facing inward, the first pass ends at the far edge and
                    // the second back at the starting edge. BOMB_PASSES = 2 is therefore one round
                    // trip.
                    if (mBombPass >= BOMB_PASSES)
                    {
                        SwitchToFiringState();
                    }
                }

                // Velocity is integrated, then X is clamped to the inset edges. The clamp stops
                // overshoot and guarantees the edge distances can reach zero.
                mGeneralPosition += mVelocity * elapsedFrames;

                // clamp within bounds of the current room
                mGeneralPosition.X = MathHelper.Clamp(mGeneralPosition.X, roomBounds.X + ROOM_BOUNDS_INSET, roomBounds.Right - ROOM_BOUNDS_INSET);

                mElapsedFrames += elapsedFrames;
                // The drawn position is the clamped general position plus a wave offset driven by
                // mElapsedFrames. The bob never feeds back into movement or edge checks.
                mPosition = mGeneralPosition + ComputeWaveMotion(mElapsedFrames, 0.0f, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);

                // re-orient
                if (mFacing == THFacingDirs.Left)
                {
                    // Unmirrored art faces left, and facing right mirrors it.
                    mSprite.SetFlip(SpriteEffects.None);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }

                // One counter paces both phases and is reset on each state switch.
                mROFCounter += elapsedFrames;

                if (mState == THSecurityWormState.FIRING)
                {
                    // Subtracting the interval in a loop keeps leftover frames, so a long frame
                    // fires several volleys and the cadence does not drift. With interval 37.5 and
                    // the counter at 80, two volleys fire and 5 frames are left.
                    while (mROFCounter >= firingRof)
                    {
                        mROFCounter -= firingRof;

                        if (mDeadReckoning)
                        {
                            // The aim is computed once from the Aux2 attachment point and shared
                            // by all three barrels. The three shots therefore travel in the same
                            // direction from different points.
                            Vector2 origin = mSprite.GetAttachmentPoint("Aux2");
                            Vector2 deadReckonedHeroPos = THGame.GetGameplay().GetHero().GetPosition() - origin;
                            deadReckonedHeroPos.Normalize();

                            float deadReckonAngle = THUtil.GetAngleFromVector(deadReckonedHeroPos);
                            mAuxWeapon.Fire(this, "Aux3", mAllegiance, deadReckonAngle);
                            mAuxWeapon.Fire(this, "Aux2", mAllegiance, deadReckonAngle);
                            mAuxWeapon.Fire(this, "Aux1", mAllegiance, deadReckonAngle);
                        }
                        else if (mFacing == THFacingDirs.Right)
                        {
                            // Fixed fan of ±AUX_FIRE_SPREAD degrees, centred on 0 when facing
                            // right or on 180 when facing left.
                            mAuxWeapon.Fire(this, "Aux3", mAllegiance, MathHelper.ToRadians(AUX_FIRE_SPREAD));
                            mAuxWeapon.Fire(this, "Aux2", mAllegiance, MathHelper.ToRadians(0.0f));
                            mAuxWeapon.Fire(this, "Aux1", mAllegiance, MathHelper.ToRadians(-AUX_FIRE_SPREAD));
                        }
                        else if (mFacing == THFacingDirs.Left)
                        {
                            mAuxWeapon.Fire(this, "Aux3", mAllegiance, MathHelper.ToRadians(180.0f - AUX_FIRE_SPREAD));
                            mAuxWeapon.Fire(this, "Aux2", mAllegiance, MathHelper.ToRadians(180.0f));
                            mAuxWeapon.Fire(this, "Aux1", mAllegiance, MathHelper.ToRadians(180.0f + AUX_FIRE_SPREAD));
                        }
                    }
                }
                else if (mState == THSecurityWormState.BOMBING)
                {
                    while (mROFCounter >= bombingRof)
                    {
                        mROFCounter -= bombingRof;

                        if (mFacing == THFacingDirs.Right)
                        {
                            // Bombs leave Muzzle0 at 30 degrees facing right or 150 degrees facing
                            // left, mirror images about the vertical.
                            mBombWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(30.0f));
                        }
                        else if (mFacing == THFacingDirs.Left)
                        {
                            mBombWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(150.0f));
                        }
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Unlocks the boss trophy after the base death start. The IsUnlocked check keeps it from
        /// being unlocked twice.
        /// </summary>
        public override void BeginDeath()
        {
            base.BeginDeath();

            if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Xedur))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Xedur);
            }
        }

        /// <summary>
        /// Records a speedrun checkpoint under the creature data name after the base death logic.
        /// </summary>
        public override void Die()
        {
            base.Die();

            THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
        }

        /// <summary>
        /// Draws only while alive and visible. The non-synced beat count drives both the tint cycle
        /// and the brightness pulse.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive && mSprite.GetVisible())
            {
                float counter = THGame.mGame.mAudio.GetNonSyncedBeatCount();

                Vector4 color;
                // The tint repeats every four beats: red, dark red, red, then white for the last
                // beat. A count of 6.5 gives 2.5, which is red.
                float colorCounter = counter % 4.0f;

                if (colorCounter < 1.0f)
                {
                    color = Color.Red.ToVector4();
                }
                else if (colorCounter < 2.0f)
                {
                    color = Color.DarkRed.ToVector4();
                }
                else if (colorCounter < 3.0f)
                {
                    color = Color.Red.ToVector4();
                }
                else
                {
                    color = Color.White.ToVector4();
                }

                // Brightness is sin(count·π·pulseRate + π/2) times 1.5, clamped to [-1, 1] and
                // mapped to [0, 1]. The gain flattens peaks and troughs, so brightness holds at
                // full or zero for part of each cycle. At count 0 the sine is 1, so a = 1.
                counter *= (float)Math.PI;
                counter *= mCreatureData.mPulseRate;
                counter += (float)Math.PI * 0.5f;
                float a = (float)Math.Sin(counter);
                a *= 1.5f;
                a = MathHelper.Clamp(a, -1.0f, 1.0f);
                a = (a + 1.0f) * 0.5f;

                color *= a;

                // damage
                float damageAmount = 1.0f - ((float)mHitPoints / (float)mMaxHitPoints);
                // Fraction of hit points lost, clamped to [0, 1]. With 300 of 1000 left it is 0.7.
                damageAmount = MathHelper.Clamp(damageAmount, 0.0f, 1.0f);

                // Flash strength scales with the remaining flash frames: 20 frames gives 0.75 and
                // 10 gives 0.375.
                float damageFlash = mDamageFlashFrames * 0.75f / 20.0f;

                // dying
                if (IsDying() && mCreatureData.mDeathDuration > 0)
                {
                    // While dying, the flash is at least 0.75 times the squared fraction (1 -
                    // ticks/duration). With ticks at half the duration that is 0.25 × 0.75 =
                    // 0.1875. The duration > 0 check guards the division.
                    float dyingDamage = 1.0f - (mDeathTicks / mCreatureData.mDeathDuration);

                    dyingDamage = (float)Math.Pow(dyingDamage, 2.0);

                    damageFlash = MathHelper.Max(damageFlash, (dyingDamage * 0.75f));
                }

                // The damage technique is used while flashing or dying, and the default technique
                // otherwise.
                if (mDamageFlashFrames > 0 || IsDying())
                {
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }

                // The shader receives flash strength in x and the damage fraction in y.
                THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(damageFlash, damageAmount, 0.0f, 0.0f));
                THGraphics.SetEffectParameter(effect, "PulseColor", color);

                // Texture sort with non-premultiplied blending and point-wrap sampling. The effect
                // configured above applies to everything in this batch.
                spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    mSprite.Draw(spriteBatch);
                    pass.Apply();
                }

                spriteBatch.End();
            }
        }
    }
}
