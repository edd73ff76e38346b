/*
 * Defines two weapons that register with THWeaponFactory by name through AddToFactory and do all
 * their work in Update, leaving Fire empty. THDrill turns analog trigger pressure into a rotation
 * rate that rises at once and then decays. That rate sets damage, damage period, sound pitch and
 * volume, and the sprite's spin frame. Four THLaser lines, spaced a quarter turn apart, are placed
 * around the muzzle each frame to draw a spinning cone, and their tile contacts add up to pushback
 * and drive looping impact sounds. THDroneDrill ramps a 0..1 gas value while Fire is held and lets
 * it decay afterwards; that value scales a particle ring spawner and a looping sound. Both weapons
 * keep updating after they are unequipped until their ramp value returns to zero.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Drill state runs RETRACTED, then EMERGING when the trigger is pressed, then EMERGED when the
    /// spin frame wraps to 0; Retract moves it to RETRACTING, and it returns to RETRACTED once that
    /// animation finishes.
    /// </summary>
    [THFactoryAttribute(typeof(THDrill))]
    class THDrill : THWeapon
    {
        /// <summary>
        /// Trigger pressure maps linearly from 15 to 160 RPM, so a half press asks for 87.5.
        /// </summary>
        const float START_RPM = 15.0f;
        const float END_RPM = 160.0f;
        /// <summary>
        /// RPM drops 2 per elapsed frame, so a full spin winds down to START_RPM in (160 - 15) / 2
        /// = 72.5 frames.
        /// </summary>
        const float FRAME_DECELERATION = 2.0f;
        const float LASER_START_SCROLL_RATE = 2.0f;
        const float LASER_END_SCROLL_RATE = 8.0f;
        const float LASER_START_BASE_SCALE = 1.0f;
        const float LASER_END_BASE_SCALE = 0.750f;
        /// <summary>
        /// Visual and pushback values use pressure to the 8th power, so 0.5 gives about 0.004 and
        /// 0.9 about 0.43; most of the change happens near a full press.
        /// </summary>
        const float LASER_LERP_POWER = 8.0f;
        /// <summary>
        /// Also the lower damage factor in GetDamage, so a drill that is not spinning deals a
        /// quarter of base damage.
        /// </summary>
        const float PUSHBACK_MULTIPLIER = 0.25f;
        const float DRILL_SPRITE_WIDTH = 10.0f;

        /// <summary>
        /// Delegates are checked before the built-in names in CreateWeapon, and a second
        /// registration under "Drill" is ignored.
        /// </summary>
        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("Drill", Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THDrill(content, weaponData, spriteData, texture);
        }

        THDrillState mDrillState;

        public THDrillLaser[] mDrillLasers = new THDrillLaser[4];

        public THSprite mSprite;
        /// <summary>
        /// RPM is raised to the requested value and otherwise only decays; the last decrement can
        /// leave it just under START_RPM, and Update treats that as stopped.
        /// </summary>
        float mCurrentRPM = START_RPM;

        int mAnimationFrame;

        THSoundEffect mDrillSound;
        bool mSoundPlaying;

        bool mImpactSoundPlaying;
        bool mDamageSoundPlaying;

        /// <summary>
        /// mDrillLerp is the spin fraction derived from RPM, while mTriggerLerp is the raw analog
        /// press for this frame.
        /// </summary>
        float mDrillLerp;
        float mTriggerLerp;

        /// <summary>
        /// Accumulates without wrapping; the sprite frame is taken modulo the key-frame count, and
        /// the laser phases go through cosine and sine.
        /// </summary>
        float mDrillRadians;

        /// <summary>
        /// Recomputed in UpdateLasers while firing and cleared to zero whenever the drill is not
        /// firing.
        /// </summary>
        Vector2 mPushBack = new Vector2(0.0f, 0.0f);

        public THDrill(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            mDrillSound = THGame.mGame.mAudio.mDrillSound;

            mImpactSoundPlaying = false;
            mDamageSoundPlaying = false;

            // The sprite stays hidden and paused until the trigger is first pressed.
            mSprite = new THSprite(mSpriteData, mSpriteTexture);
            mSprite.PlayAnimation(GetMeleeAnimation(), true);
            mSprite.SetVisible(false);
            mSprite.SetPaused(true);

            // All four lasers share this texture, loaded from the effects folder under the name
            // GetLaserTexture returns.
            Texture2D laserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());

            for (int Index = 0; Index < mDrillLasers.Length; ++Index)
            {
                mDrillLasers[Index].mLaser = new THLaser(this, content, laserTexture, laserTexture.Height, spriteData, texture, GetImpactName());
                mDrillLasers[Index].mLaser.SetVisible(false);
                mDrillLasers[Index].mLaser.SetRenderType(THRenderType.Alpha);
            }

            mCurrentRPM = START_RPM;
        }

        public override void Shutdown()
        {
            for (int Index = 0; Index < mDrillLasers.Length; ++Index)
            {
                mDrillLasers[Index].mLaser.Shutdown();
            }
            base.Shutdown();
        }

        public override Vector2 GetPushBack()
        {
            return mPushBack;
        }

        /// <summary>
        /// For example, with base damage 100: a spin of 0 gives 25, a spin of 0.9 gives 25 + 75 *
        /// 0.43, about 57, and a full spin gives 100.
        /// </summary>
        public override int GetDamage()
        {
            float BaseAmount = base.GetDamage();
            return (int)MathHelper.Lerp(BaseAmount * PUSHBACK_MULTIPLIER, BaseAmount, (float)Math.Pow(mDrillLerp, LASER_LERP_POWER));
        }

        /// <summary>
        /// Hits come half as often when not spinning; with a period of 10, it is 20 at rest, 15 at
        /// half spin and 10 at full.
        /// </summary>
        public override float GetDamagePeriod()
        {
            return MathHelper.Lerp(mWeaponData.mDamagePeriod * 2.0f, mWeaponData.mDamagePeriod, mDrillLerp);
        }

        public override void Equip()
        {
            base.Equip();
        }

        /// <summary>
        /// Unlike Retract, the sprite is hidden at once instead of playing the retract animation.
        /// mDrillLerp is not reset, so RequiresUpdate keeps the spin decaying.
        /// </summary>
        public override void Unequip()
        {
            base.Unequip();

            if (mSprite != null)
            {
                mSprite.PlayAnimation("Drill1Retract_H", true);
                mSprite.SetVisible(false);
            }

            mDrillState = THDrillState.RETRACTED;

            if (mSoundPlaying)
            {
                mDrillSound.Pause();
                mSoundPlaying = false;
            }

            for (int Index = 0; Index < mDrillLasers.Length; ++Index)
            {
                mDrillLasers[Index].mLaser.SetVisible(false);
            }
        }

        /// <summary>
        /// While mDrillLerp is above zero after unequipping, Update keeps running so RPM decays and
        /// the drill sound is paused when it stops.
        /// </summary>
        public override bool RequiresUpdate()
        {
            return IsEquipped() || mDrillLerp > 0.0f;
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            Vector2 AngleV = THUtil.GetVectorFromAngle(angle);
            // The shifted position is what the base update, the sprite and the lasers all receive.
            position -= AngleV * 2.0f;

            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            // While equipped, the owner is used as a THTrace, whose input supplies the analog
            // drill press.
            THTrace Character = character as THTrace;
            if (IsEquipped())
            {
                mTriggerLerp = Character.mInput.GetDrillPress();
            }
            else
            {
                mTriggerLerp = 0.0f;
            }

            // Starting to fire from RETRACTED begins the emerge animation; without a sprite the
            // drill goes straight to EMERGED.
            if (mTriggerLerp > 0.0f && canFire)
            {
                if (mDrillState == THDrillState.RETRACTED)
                {
                    if (mSprite != null)
                    {
                        mSprite.PlayAnimation("Drill1Emerge_H", true);
                        // Paused because its frames are set by hand from the spin angle below, not
                        // by playback time.
                        mSprite.SetPaused(true);
                        mDrillState = THDrillState.EMERGING;
                    }
                    else
                    {
                        mDrillState = THDrillState.EMERGED;
                    }
                }

                if (mSprite != null)
                {
                    mSprite.SetVisible(true);
                }

                mIsFiring = true;

                float RPMLerp = mTriggerLerp;
                float RequestedRPM = MathHelper.Lerp(START_RPM, END_RPM, RPMLerp);
                // A light press never lowers the RPM, so letting go of the trigger leaves the spin
                // to decay at FRAME_DECELERATION.
                mCurrentRPM = Math.Max(mCurrentRPM, RequestedRPM);
            }
            else
            {
                mIsFiring = false;
            }

            // While retracting, the spin fraction is held at 0, which also keeps the spin-driven
            // sound and frames still.
            if (mDrillState == THDrillState.RETRACTING)
            {
                if (mSprite != null)
                {
                    if (mSprite.IsFinished())
                    {
                        mDrillState = THDrillState.RETRACTED;
                        mSprite.SetVisible(false);
                        mSprite.SetPaused(true);
                    }
                }
                else
                {
                    mDrillState = THDrillState.RETRACTED;
                }
                mDrillLerp = 0.0f;
            }
            else if (mCurrentRPM > START_RPM)
            {
                // Computed before the decrement, so it lags by one frame; RPM 87.5 gives (87.5 -
                // 15) / 145 = 0.5.
                mDrillLerp = (mCurrentRPM - START_RPM) / (END_RPM - START_RPM);
                mCurrentRPM -= FRAME_DECELERATION * elapsedFrames;
            }
            else
            {
                mDrillLerp = 0.0f;
                if (mSoundPlaying)
                {
                    mDrillSound.Pause();
                    mSoundPlaying = false;
                }
            }

            // The sprite follows the shifted muzzle every frame unless it is fully retracted.
            if (mSprite != null && mDrillState != THDrillState.RETRACTED)
            {
                mSprite.SetPosition(position);
                mSprite.SetAngle(angle);
                mSprite.SetFlip(flip);
                mSprite.Update(elapsedFrames);
            }

            if (mDrillLerp > 0.0f)
            {
                if (!mSoundPlaying)
                {
                    mDrillSound.Resume();
                    mSoundPlaying = true;
                }

                mDrillLerp = MathHelper.Clamp(mDrillLerp, 0.0f, 1.0f);

                float PitchLerp = MathHelper.Lerp(-1.0f, 1.0f, mDrillLerp);
                float VolumeLerp = MathHelper.Lerp(0.125f, 1.0f, mDrillLerp);
                VolumeLerp = MathHelper.Clamp(VolumeLerp, 0.0f, 1.0f);
                mDrillSound.SetPitch(PitchLerp);
                mDrillSound.SetVolume(VolumeLerp);

                float Revolution = MathHelper.TwoPi;
                // Treats a minute as 3600 frames, so 160 RPM gives 160 * 2π / 3600, about 0.279
                // radians per frame.
                float RotationRate = mCurrentRPM * Revolution / 3600.0f;
                float AdditionalRadians = elapsedFrames * RotationRate;
                mDrillRadians += AdditionalRadians;

                if (mSprite != null)
                {
                    // A turn is split into 16 steps of π/8; 1.0 radian gives step 2, and the step
                    // is then wrapped by the animation's key-frame count.
                    float Interval = (float)((Math.PI * 2.0) / 16.0);
                    int AnimationFrame = (int)(mDrillRadians / Interval);
                    AnimationFrame %= mSprite.GetCurrentAnimation().GetKeyFrameCount();
                    if (AnimationFrame != mAnimationFrame)
                    {
                        mAnimationFrame = AnimationFrame;

                        // Emergence ends when the spin frame wraps back to 0, and the looping
                        // melee animation then takes over.
                        if (mAnimationFrame == 0)
                        {
                            switch (mDrillState)
                            {
                                case THDrillState.EMERGED:
                                    break;
                                case THDrillState.EMERGING:
                                    mDrillState = THDrillState.EMERGED;
                                    mSprite.PlayAnimation(GetMeleeAnimation(), true);
                                    break;
                            }
                        }

                        mSprite.SetFrameIndex(mAnimationFrame);
                    }
                }
                else
                {
                    mDrillState = THDrillState.EMERGED;
                }
            }

            // Lasers show and collide only while the trigger is pressed and firing is allowed;
            // otherwise both loop sounds pause and the pushback is cleared.
            if (mTriggerLerp > 0.0f && canFire)
            {
                // Launch the laser
                for (int Index = 0; Index < mDrillLasers.Length; ++Index)
                {
                    mDrillLasers[Index].mLaser.SetVisible(true);
                }

                UpdateLasers(elapsedFrames, position, angle, character);
            }
            else
            {
                for (int Index = 0; Index < mDrillLasers.Length; ++Index)
                {
                    mDrillLasers[Index].mLaser.SetVisible(false);
                }

                mImpactLoopSoundEffect.Pause();
                mImpactSoundPlaying = false;
                mDamageLoopSoundEffect.Pause();
                mDamageSoundPlaying = false;
                mPushBack = Vector2.Zero;
            }

            return mIsFiring;
        }

        /// <summary>
        /// Each laser is placed in muzzle space, along +X with spread on Y, and then rotated by the
        /// muzzle angle. Its start and end Y offsets are scaled by the cosine of its own phase, so
        /// the four lines sweep across the axis and look like a spinning cone. Updating each laser
        /// afterwards gives the tile contacts that set the sounds and mPushBack.
        /// </summary>
        internal void UpdateLasers(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
        {
            Matrix ReflectionMatrix = Matrix.CreateRotationZ(muzzleAngle);

            // Visual ramps use trigger pressure, not spin, so they follow the press at once.
            float LerpPower = (float)Math.Pow(mTriggerLerp, LASER_LERP_POWER);

            Color LineColor = Color.Lerp(Color.LightGray, Color.White, LerpPower);
            Color EndColor = Color.Lerp(Color.DarkGray, Color.White, LerpPower);

            float ScrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, LerpPower);

            float Height = GetWidth();
            float EmergingWidthAdjust = 0.0f;
            float EmergingOffsetAdjust = 0.0f;
            if (mSprite != null)
            {
                EmergingOffsetAdjust = 2.0f;
                EmergingWidthAdjust = 1.0f;
            }
            // The cone's base half-width shrinks from 1x to 0.75x of GetWidth as pressure rises.
            float RotatedBaseScale = Height * MathHelper.Lerp(LASER_START_BASE_SCALE, LASER_END_BASE_SCALE, LerpPower);
            if (mSprite != null)
            {
                // During emergence the base width and offset move from fixed starting values
                // toward their normal values as the spin frame advances through the animation.
                if (mDrillState == THDrillState.EMERGING)
                {
                    float animationCompletionLerpValue = mAnimationFrame / (float)mSprite.GetCurrentAnimation().GetKeyFrameCount();
                    RotatedBaseScale = MathHelper.Lerp(LASER_START_SCROLL_RATE, RotatedBaseScale, animationCompletionLerpValue);
                    EmergingOffsetAdjust = MathHelper.Lerp(LASER_START_BASE_SCALE, EmergingOffsetAdjust, animationCompletionLerpValue);
                }

                // Only the sprite's Y scale follows the cone width; for example, a width of 8 at
                // zero pressure gives 8 / 10 * 1.1 = 0.88.
                float horiScaleAmount = RotatedBaseScale / DRILL_SPRITE_WIDTH;

                horiScaleAmount *= 1.1f;

                Vector2 vScale = new Vector2(LASER_START_BASE_SCALE, horiScaleAmount);

                mSprite.SetScale(vScale);
            }

            Vector2 ImpactScale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(1.0f, 1.0f), LerpPower);

            float UnfiredLength = 0.01f;
            // The cone length grows from 0.01 to GetLength in step with pressure.
            float Length = MathHelper.Lerp(UnfiredLength, GetLength(), mTriggerLerp);

            float PhaseAngle = 0.0f;
            float MinAngle = 0.0f;
            // The full tilt is the angle whose tangent is the base width over the length. The tip
            // is rotated toward the axis by up to that much, and pressure to the 0.1 power reaches
            // most of it early.
            float MaxAngle = (RotatedBaseScale - EmergingWidthAdjust) / Length;
            float CirclePhase = MinAngle;
            CirclePhase = -(float)Math.Atan(MaxAngle);
            float AngleT = (float)Math.Pow(LerpPower, 0.1f);
            PhaseAngle = MathHelper.Lerp(MinAngle, CirclePhase, AngleT);

            // The slanted distance from base edge to tip, itself scaled toward 0.01 at low
            // pressure.
            float BasePhaseLength = new Vector2(RotatedBaseScale - EmergingWidthAdjust, Length).Length();
            BasePhaseLength = MathHelper.Lerp(UnfiredLength, BasePhaseLength, mTriggerLerp);

            float LocalMuzzleVertOffset = (float)Math.Sin(PhaseAngle) * BasePhaseLength;
            float LocalMuzzleForeOffset = (float)Math.Cos(PhaseAngle) * BasePhaseLength;

            Vector2 ProximalOffset = new Vector2(EmergingOffsetAdjust, -RotatedBaseScale);
            Vector2 DistalOffset = new Vector2(LocalMuzzleForeOffset, -LocalMuzzleVertOffset);
            DistalOffset += ProximalOffset;

            float PushBack = 0.0f;
            bool DamageableTiles = false;
            bool PlayMetalImpact = false;

            THTileMap TileMap = THGame.GetGameplay().GetCurrentTileMap();

            int ArrayLength = mDrillLasers.Length;
            for (int Index = 0; Index < ArrayLength; ++Index)
            {
                float PatternSlowdown = (float)Math.PI * 0.1f;

                // Lasers are spaced 2π / 4 apart, offset from the shared spin angle by -0.1π; a
                // vertically flipped sprite mirrors the phase.
                float BaseRadians = mDrillRadians + (Index * (float)Math.PI * 2.0f / ArrayLength) - PatternSlowdown;
                if (mSprite != null && mSprite.GetFlip() == SpriteEffects.FlipVertically)
                    BaseRadians = -BaseRadians;

                // A cosine of 1 puts the point a full base offset to one side of the axis, 0 puts
                // it on the axis, and -1 puts it on the other side.
                Vector2 Proximal = new Vector2(ProximalOffset.X, ProximalOffset.Y * (float)Math.Cos(BaseRadians));
                mDrillLasers[Index].mLaser.SetStartPos(muzzlePos + Vector2.Transform(Proximal, ReflectionMatrix));
                Vector2 Distal = new Vector2(DistalOffset.X, DistalOffset.Y * (float)Math.Cos(BaseRadians));
                mDrillLasers[Index].mLaser.SetEndPos(muzzlePos + Vector2.Transform(Distal, ReflectionMatrix));

                // When the ray from the muzzle to a laser's start hits tiles and that start point
                // is not itself in collision, the laser's length is set to 0 before its update.
                THRay CamRay = new THRay(muzzlePos, mDrillLasers[Index].mLaser.GetStartPos());
                THCollisionResults results = new THCollisionResults();
                results.mIntersectionPoint = CamRay.mLength;
                if (THRectanglePhysics.ComputeDeepestRayIntersection(ref CamRay, TileMap, false, true, true, GetDamageTypeMask(), ref results))
                {
                    THCollisionResults Tempresults;
                    if (!THPhysics.ComputePointCollision(mDrillLasers[Index].mLaser.GetStartPos(), TileMap, true, true, GetDamageTypeMask(), out Tempresults))
                    {
                        mDrillLasers[Index].mLaser.SetLength(0.0f);
                    }
                }

                // Shading runs from 0 at a sine of 1 to 1 at a sine of -1, so lasers dim as they
                // pass through the far half of the turn.
                float grayscaleLerp = ((float)-Math.Sin(BaseRadians) + 1.0f) * 0.5f;
                mDrillLasers[Index].mLaser.SetColor(Color.Lerp(Color.Gray, LineColor, grayscaleLerp));
                mDrillLasers[Index].mLaser.SetImpactColor(Color.Lerp(Color.DarkGray, EndColor, grayscaleLerp));
                mDrillLasers[Index].mLaser.SetImpactScale(ImpactScale);
                mDrillLasers[Index].mLaser.SetScrollRate(ScrollRate);

                mDrillLasers[Index].mLaser.Update(elapsedFrames, character);

                if (mDrillLasers[Index].mLaser.GetSurfaceContact())
                {
                    PlayMetalImpact = true;
                    // Pushback adds up over every laser in contact, so more lasers touching a
                    // surface push harder.
                    PushBack += mDrillLasers[Index].mLaser.GetPushBack();
                    if (mDrillLasers[Index].mLaser.GetDamageableTileContact())
                    {
                        DamageableTiles = true;
                    }
                }
            }

            // The damage loop plays while any laser touches a damageable tile, with volume going
            // from 0.5 to 1 as pressure rises.
            if (DamageableTiles)
            {
                if (!mDamageSoundPlaying)
                {
                    mDamageLoopSoundEffect.Resume();
                    mDamageSoundPlaying = true;
                }

                mDamageLoopSoundEffect.SetVolume(MathHelper.Lerp(0.5f, 1.0f, LerpPower));
            }
            else
            {
                if (mDamageSoundPlaying)
                {
                    mDamageLoopSoundEffect.Pause();
                    mDamageSoundPlaying = false;
                }
            }

            if (PlayMetalImpact)
            {
                if (!mImpactSoundPlaying)
                {
                    mImpactLoopSoundEffect.Resume();
                    mImpactSoundPlaying = true;
                }

                mImpactLoopSoundEffect.SetVolume(MathHelper.Lerp(0.5f, 1.0f, LerpPower));
            }
            else
            {
                if (mImpactSoundPlaying)
                {
                    mImpactLoopSoundEffect.Pause();
                    mImpactSoundPlaying = false;
                }
            }

            Vector2 ShootForward = new Vector2(1.0f, 0.0f);
            ShootForward = Vector2.Transform(ShootForward, ReflectionMatrix);
            // Points against the aim direction; two lasers reporting 4 each at full pressure give
            // 8 * 0.25 = 2.
            mPushBack = -ShootForward * PushBack * PUSHBACK_MULTIPLIER * LerpPower;
        }

        /// <summary>
        /// Lasers are drawn first, then the sprite in its own immediate batch with the sprite
        /// effect, so the drill body covers the lines.
        /// </summary>
        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            for (int Index = 0; Index < mDrillLasers.Length; ++Index)
            {
                mDrillLasers[Index].mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
            }

            if (mSprite != null && mDrillState != THDrillState.RETRACTED)
            {
                Effect SpriteEffect = THGame.mGame.GetSpriteEffect();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, SpriteEffect);
                mSprite.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Acts only from EMERGING or EMERGED. Without a sprite the state stays as it is, but the
        /// drill sound still pauses.
        /// </summary>
        internal void Retract()
        {
            if (mDrillState != THDrillState.RETRACTING)
            {
                if (mDrillState != THDrillState.RETRACTED)
                {
                    if (mSprite != null)
                    {
                        mSprite.PlayAnimation("Drill1Retract_H", true);
                        mSprite.SetPaused(false);
                        mDrillState = THDrillState.RETRACTING;
                    }

                    if (mSoundPlaying)
                    {
                        mDrillSound.Pause();
                        mSoundPlaying = false;
                    }
                }
            }
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Handled in Update for THDrill
        }
    }

    /// <summary>
    /// Gas rises 0.15 per frame while firing, full in about 7 frames, and falls 0.05 per frame,
    /// empty in 20 frames.
    /// </summary>
    [THFactoryAttribute(typeof(THDroneDrill))]
    class THDroneDrill : THWeapon
    {
        const float ACCELERATION = 0.15f;
        const float DECELERATION = 0.05f;

        THSoundEffect mDroneDrillSound;
        THParticleSpawner mRingSpawner;
        float mGasLerp;
        bool mSoundPlaying;
        /// <summary>
        /// Ensures the particle plugin is attached to the ring spawner's buffer only once, on the
        /// first frame of firing.
        /// </summary>
        bool mInitialized;

        public THDroneDrill(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            mDroneDrillSound = THGame.mGame.mAudio.mDroneDrillSound;
            // The sound is set to loop and starts paused, so Update only switches it between
            // Resume and Pause.
            mDroneDrillSound.SetLooped(true);
            mDroneDrillSound.Pause();

            THParticleManager ParticleMgr = THGame.GetGameplay().GetEffectsManager().GetParticleManager();

            mRingSpawner = ParticleMgr.AllocateSpawner(content, ParticleMgr.GetSpawnerData("DroneDrill"), THGame.mGame.GetSpriteEffect());
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
        }

        public override bool RequiresUpdate()
        {
            return IsEquipped() || mGasLerp > 0.0f;
        }

        /// <summary>
        /// Stops everything at once instead of letting the gas decay.
        /// </summary>
        internal void Deactivate()
        {
            mRingSpawner.SetEmissionScale(0.0f);
            mIsFiring = false;
            mGasLerp = 0.0f;
            mDroneDrillSound.Pause();
            mSoundPlaying = false;
        }

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("DroneDrill", Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THDroneDrill(content, weaponData, spriteData, texture);
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            // Drone is used only when the weapon is equipped and firing is allowed, where the
            // owner's input decides mIsFiring.
            THDrone Drone = character as THDrone;

            mIsFiring = false;
            if (mEquipped && canFire)
            {
                mIsFiring = Drone.mInput.ActionDown(THInputActions.Fire);
            }

            if (mIsFiring)
            {
                if (!mInitialized)
                {
                    mRingSpawner.GetBuffer().AddPostUpdatePlugin(new THDroneDrillParticlePlugin(this, Drone, 0.75f));
                    mInitialized = true;
                }

                mGasLerp += (elapsedFrames * ACCELERATION);
            }
            else
            {
                mGasLerp -= (elapsedFrames * DECELERATION);
            }

            mGasLerp = MathHelper.Clamp(mGasLerp, 0.0f, 1.0f);

            // Spawned rings keep 20% of the owner's velocity, except 75% of positive Y velocity
            // when the angle is exactly π/2.
            velocity.X *= 0.2f;
            if (velocity.Y > 0.0f && angle == MathHelper.PiOver2)
                velocity.Y *= 0.75f;
            else
                velocity.Y *= 0.2f;

            mRingSpawner.SetPosition(position);
            mRingSpawner.SetVelocity(velocity);
            mRingSpawner.SetRotation(angle);

            // Emission scales directly with the gas value, so rings thin out as it decays after
            // release.
            mRingSpawner.SetEmissionScale(mGasLerp);
            mRingSpawner.SetAdditionalMaxAge(GetParticleAdditionalLifeSpan());
            mRingSpawner.SetAdditionalScale(GetParticleAdditionalScale());

            // Update sound.
            if (mGasLerp == 0.0f && mSoundPlaying)
            {
                mDroneDrillSound.Pause();
                mSoundPlaying = false;
            }
            else if (mGasLerp > 0.0f)
            {
                if (!mSoundPlaying)
                {
                    mDroneDrillSound.Resume();
                    mSoundPlaying = true;
                }

                // Lerping 0 to 1 returns mGasLerp itself, so volume equals the gas value.
                float VolumeLerp = MathHelper.Lerp(0.0f, 1.0f, mGasLerp);
                mDroneDrillSound.SetVolume(VolumeLerp);
            }

            return mIsFiring;
        }
    }
}
