/*
 * Implements a spinning drill weapon whose speed is a rotation rate (RPM). The trigger raises that
 * rate and it decays by a fixed amount each frame. Beams, sprite, sounds, damage and push-back all
 * scale from either the speed or the trigger amount. Update reads the trigger, advances the
 * emerge/retract state, turns accumulated rotation into sprite frames, and calls UpdateLasers
 * while the trigger is held and firing is allowed. UpdateLasers lays out four beams around the
 * drill axis, trims them against the tile map, and sums their surface contact into mPushBack,
 * which GetPushBack returns. After unequip the drill keeps updating until its speed has wound
 * down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    /// <summary>
    /// Registered under the key "Drill" through AddToFactory; firing work happens in Update, not in
    /// Fire.
    /// </summary>
    [THFactory(typeof(THDrill))]
    internal class THDrill : THWeapon
    {
        /// <summary>
        /// Speed range of the drill; mDrillLerp maps 15 RPM to 0 and 160 RPM to 1, so 87.5 RPM
        /// gives 0.5.
        /// </summary>
        const float START_RPM = 15.0f;
        const float END_RPM = 160.0f;
        /// <summary>
        /// RPM lost per elapsed frame once the trigger no longer holds the speed up; a full-speed
        /// drill winds down from 160 to 15 in 72.5 frames.
        /// </summary>
        const float FRAME_DECELERATION = 2.0f;

        /// <summary>
        /// Beam texture scroll rate, interpolated by the trigger amount raised to LASER_LERP_POWER.
        /// </summary>
        const float LASER_START_SCROLL_RATE = 2.0f;
        const float LASER_END_SCROLL_RATE = 8.0f;

        /// <summary>
        /// Multiplier on the beam spread from GetWidth; beams pull in to three quarters of that
        /// width at a full press.
        /// </summary>
        const float LASER_START_BASE_SCALE = 1.0f;
        const float LASER_END_BASE_SCALE = 0.75f;

        /// <summary>
        /// Exponent that keeps visuals and damage near their low end until close to full: 0.5
        /// raised to 8 is about 0.004, while 0.9 gives about 0.43.
        /// </summary>
        const float LASER_LERP_POWER = 8.0f;

        /// <summary>
        /// Scales the summed beam push-back, and also sets the damage floor as a fraction of full
        /// damage in GetDamage.
        /// </summary>
        const float PUSHBACK_MULTIPLIER = 0.25f;

        /// <summary>
        /// Sprite height in the same units as the beam half-width, used to stretch the sprite to
        /// match the beam spread.
        /// </summary>
        const float DRILL_SPRITE_WIDTH = 10.0f;

        /// <summary>
        /// Emerge/retract state; in RETRACTED the sprite is neither updated nor drawn.
        /// </summary>
        THDrillState mDrillState = THDrillState.RETRACTED;

        public THSprite mSprite;

        /// <summary>
        /// Four beams spaced a quarter turn apart around the drill axis; each element's laser is
        /// created in the constructor.
        /// </summary>
        public THDrillLaser[] mDrillLasers = new THDrillLaser[4];

        /// <summary>
        /// Track whether each looping sound is currently resumed, so Resume and Pause are only
        /// issued when the state changes.
        /// </summary>
        bool mSoundPlaying = false;
        bool mImpactSoundPlaying = false;
        bool mDamageSoundPlaying = false;

        THSoundEffect mDrillSound;

        /// <summary>
        /// Current speed; raised towards the trigger's target and decayed by FRAME_DECELERATION, so
        /// it only falls gradually after release.
        /// </summary>
        float mCurrentRPM = START_RPM;

        /// <summary>
        /// Normalised speed from 0 to 1 derived from mCurrentRPM; drives sound, damage and damage
        /// period, and keeps RequiresUpdate true while above zero.
        /// </summary>
        float mDrillLerp = 0.0f;
        /// <summary>
        /// Trigger amount read from the character's drill press input this frame; 0 when
        /// unequipped.
        /// </summary>
        float mTriggerLerp = 0.0f;

        /// <summary>
        /// Accumulated drill rotation, used both to pick sprite frames and to turn the beams around
        /// the axis.
        /// </summary>
        float mDrillRadians = 0.0f;

        /// <summary>
        /// Recoil returned by GetPushBack; recomputed in UpdateLasers each firing frame and zeroed
        /// when the beams are off.
        /// </summary>
        Vector2 mPushBack = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Last key frame pushed to the sprite, so SetFrameIndex is only called when the frame
        /// changes.
        /// </summary>
        int mAnimationFrame = 0;

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("Drill",
                                        new THWeaponCreationDelegate(Create));
        }

        public static THWeapon Create(ContentManager content,
                                      THWeaponData weaponData,
                                      THSpriteData spriteData,
                                      Texture2D texture)
        {
            return new THDrill(content, weaponData, spriteData, texture);
        }

        /// <summary>
        /// Starts the sprite hidden and paused on the melee animation, because Update steps its
        /// frames by hand from the rotation. Creates one hidden, alpha-blended laser per beam, all
        /// sharing the impact name.
        /// </summary>
        public THDrill(ContentManager content,
                       THWeaponData weaponData,
                       THSpriteData spriteData,
                       Texture2D texture) : base(content, weaponData, spriteData, texture)
        {
            mDrillSound = THGame.mGame.mAudio.mDrillSound;

            mImpactSoundPlaying = false;
            mDamageSoundPlaying = false;

            mSprite = new THSprite(mSpriteData, mSpriteTexture);
            mSprite.PlayAnimation(GetMeleeAnimation(), true);
            mSprite.SetVisible(false);
            mSprite.SetPaused(true);

            // The laser texture's height is passed into each THLaser; the file name comes from
            // GetLaserTexture.
            Texture2D laserTexture = content.Load<Texture2D>(@"Art/Textures/Effects/" + GetLaserTexture());

            // allocate laser spawners
            for (int i = 0; i < mDrillLasers.Length; ++i)
            {
                mDrillLasers[i].mLaser = new THLaser(this, content, laserTexture, laserTexture.Height, spriteData, texture, GetImpactName());
                mDrillLasers[i].mLaser.SetVisible(false);
                mDrillLasers[i].mLaser.SetRenderType(THRenderType.Alpha);
            }

            mCurrentRPM = START_RPM;
        }

        /// <summary>
        /// Shuts down every beam's laser before the base weapon.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < mDrillLasers.Length; ++i)
            {
                mDrillLasers[i].mLaser.Shutdown();
            }

            base.Shutdown();
        }

        public override Vector2 GetPushBack()
        {
            return mPushBack;
        }

        /// <summary>
        /// Damage runs from a quarter of full damage at rest to full damage at top speed, weighted
        /// by mDrillLerp to the eighth power. With full damage 100 and mDrillLerp 0.5 the weight is
        /// about 0.004, giving 25.3, truncated to 25.
        /// </summary>
        public override int GetDamage()
        {
            float fullDamage = base.GetDamage();
            return (int)(MathHelper.Lerp(fullDamage * PUSHBACK_MULTIPLIER,
                                         fullDamage,
                                         (float)Math.Pow(mDrillLerp, LASER_LERP_POWER)));
        }

        /// <summary>
        /// Time between damage ticks falls linearly from twice the configured period at rest to the
        /// configured period at top speed.
        /// </summary>
        public override float GetDamagePeriod()
        {
            return MathHelper.Lerp(mWeaponData.mDamagePeriod * 2.0f,
                                   mWeaponData.mDamagePeriod,
                                   mDrillLerp);
        }

        public override void Equip()
        {
            base.Equip();
        }

        /// <summary>
        /// Hides the drill at once and sets RETRACTED directly, without waiting for the retract
        /// animation. mCurrentRPM is left alone, so the drill keeps winding down in later updates.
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

            if (mSoundPlaying == true)
            {
                mDrillSound.Pause();
                mSoundPlaying = false;
            }

            for (int i = 0; i < mDrillLasers.Length; ++i)
            {
                mDrillLasers[i].mLaser.SetVisible(false);
            }
        }

        /// <summary>
        /// Keeps updates coming after unequip until the speed has dropped to the start RPM and
        /// mDrillLerp reaches zero.
        /// </summary>
        public override bool RequiresUpdate()
        {
            return (IsEquipped() || mDrillLerp > 0.0f);
        }

        /// <summary>
        /// Returns whether the trigger is held with firing allowed this frame. UpdateLasers relies
        /// on mDrillRadians, mAnimationFrame and mDrillState having been set earlier in the same
        /// call.
        /// </summary>
        public override bool Update(float elapsedFrames,
                                    bool canFire,
                                    THCharacter character,
                                    Vector2 position,
                                    Vector2 smoothedPosition,
                                    Vector2 velocity,
                                    float angle,
                                    float smoothedAngle,
                                    SpriteEffects flip)
        {
            // the position of the sprite is offset a bit when the
            // weapon emerges.  If we don't offset the position
            // back a little, it looks odd when the lasers fire
            // out of the end of the drill.
            Vector2 weaponAxis = THUtil.GetVectorFromAngle(angle);
            position -= weaponAxis * 2.0f;

            base.Update(elapsedFrames,
                        canFire,
                        character,
                        position,
                        smoothedPosition,
                        velocity,
                        angle,
                        smoothedAngle,
                        flip);

            // Drill press input is read through THTrace and only while equipped.
            THTrace trace = character as THTrace;

            if (IsEquipped() == true)
            {
                mTriggerLerp = trace.mInput.GetDrillPress();
            }
            else
            {
                mTriggerLerp = 0.0f;
            }

            if (mTriggerLerp > 0.0f && canFire == true)
            {
                // On the first trigger frame from rest, a sprite starts the emerge animation
                // paused so the rotation can step through it; without a sprite the drill goes
                // straight to EMERGED.
                if (mDrillState == THDrillState.RETRACTED)
                {
                    if (mSprite != null)
                    {
                        mSprite.PlayAnimation("Drill1Emerge_H", true);
                        mSprite.SetPaused(true);
                        mDrillState = THDrillState.EMERGING;
                    }
                    else
                    {
                        mDrillState = THDrillState.EMERGED;
                    }
                }

                if(mSprite != null)
                {
                    mSprite.SetVisible(true);
                }

                mIsFiring = true;

                float triggerRPMLerp = mTriggerLerp;
                // The trigger sets a target speed, e.g. 0.5 gives 87.5 RPM. Math.Max means a
                // lighter press never slows a faster drill; only deceleration does.
                float newRPM = MathHelper.Lerp(START_RPM, END_RPM, triggerRPMLerp);

                mCurrentRPM = Math.Max(mCurrentRPM, newRPM);
            }
            else
            {
                mIsFiring = false;
            }

            // While retracting, no deceleration is applied and mDrillLerp is held at zero, which
            // skips rotation and sound updates until the retract animation finishes.
            if (mDrillState == THDrillState.RETRACTING)
            {
                if (mSprite != null)
                {
                    if (mSprite.IsFinished() == true)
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
                // Normalised speed is taken before this frame's deceleration, e.g. 160 RPM gives
                // 1.0 and then drops to 158 after one elapsed frame.
                mDrillLerp = (mCurrentRPM - START_RPM) / (END_RPM - START_RPM);

                // decelerate the drill speed
                mCurrentRPM -= FRAME_DECELERATION * elapsedFrames;
            }
            else
            {
                // At or below the start speed the drill counts as stopped and its sound is paused.
                mDrillLerp = 0.0f;
                if (mSoundPlaying == true)
                {
                    mDrillSound.Pause();
                    mSoundPlaying = false;
                }
            }

            // The sprite follows the offset muzzle position only while it is not retracted.
            if (mSprite != null && mDrillState != THDrillState.RETRACTED)
            {
                mSprite.SetPosition(position);
                mSprite.SetAngle(angle);
                mSprite.SetFlip(flip);
                mSprite.Update(elapsedFrames);
            }

            if (mDrillLerp > 0.0f)
            {
                if (mSoundPlaying == false)
                {
                    mDrillSound.Resume();
                    mSoundPlaying = true;
                }

                // Clamped to 0..1 because the pitch and volume ranges below are written for that
                // range.
                mDrillLerp = MathHelper.Clamp(mDrillLerp, 0.0f, 1.0f);

                // Pitch sweeps the full -1 to 1 range; volume starts at one eighth so a slow drill
                // is still audible.
                float drillPitch = MathHelper.Lerp(-1.0f, 1.0f, mDrillLerp);
                float drillVolume = MathHelper.Lerp(0.125f, 1.0f, mDrillLerp);
                drillVolume = MathHelper.Clamp(drillVolume, 0.0f, 1.0f);

                mDrillSound.SetPitch(drillPitch);
                mDrillSound.SetVolume(drillVolume);

                // Rotation added per elapsed frame is 2π·RPM/3600: about 0.28 radians at 160 RPM
                // and about 0.026 at 15 RPM.
                float radiansPerSecond = MathHelper.TwoPi * mCurrentRPM;
                float degreesPerSecond = radiansPerSecond / 3600.0f;

                float driveDegrees = elapsedFrames * degreesPerSecond;

                mDrillRadians += driveDegrees;

                // update the animation frame from the drill rotation
                if (mSprite != null)
                {
                    // One key frame per π/8 (about 0.39 radians), so at 160 RPM the frame advances
                    // roughly 0.7 per elapsed frame; the index wraps at the current animation's
                    // key frame count.
                    float radsPerFrame = MathHelper.PiOver4 / 2.0f;

                    int animationFrame = (int)(mDrillRadians / radsPerFrame);
                    animationFrame %= mSprite.GetCurrentAnimation().GetKeyFrameCount();

                    // While EMERGING, the paused emerge animation is stepped by rotation. When the
                    // frame wraps back to 0 it has played through once, so the drill switches to
                    // the spinning melee animation.
                    if (animationFrame != mAnimationFrame)
                    {
                        mAnimationFrame = animationFrame;

                        // switch to the spinning animation once emerged
                        if (animationFrame == 0 &&
                            mDrillState == THDrillState.EMERGING)
                        {
                            mDrillState = THDrillState.EMERGED;
                            mSprite.PlayAnimation(GetMeleeAnimation(), true);
                        }

                        mSprite.SetFrameIndex(mAnimationFrame);
                    }
                }
                else
                {
                    // Without a sprite there is nothing to emerge, so a spinning drill is EMERGED.
                    mDrillState = THDrillState.EMERGED;
                }
            }

            // Beams run under the same condition as firing; otherwise they are hidden, the impact
            // and damage loops are paused and push-back is cleared.
            if (mTriggerLerp > 0.0f && canFire == true)
            {
                for (int i = 0; i < mDrillLasers.Length; ++i)
                {
                    mDrillLasers[i].mLaser.SetVisible(true);
                }

                UpdateLasers(elapsedFrames,
                             position,
                             angle,
                             character);
            }
            else
            {
                for (int i = 0; i < mDrillLasers.Length; ++i)
                {
                    mDrillLasers[i].mLaser.SetVisible(false);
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
        /// Lays out the four beams in weapon space, rotates them by the muzzle angle into world
        /// space, and gathers their contact for the loop sounds and push-back.
        /// </summary>
        internal void UpdateLasers(float elapsedFrames,
                                      Vector2 muzzlePos,
                                      float muzzleAngle,
                                      THCharacter character)
        {
            Matrix weaponMatrix = Matrix.CreateRotationZ(muzzleAngle);

            // Trigger raised to the eighth power, so colour, scroll rate, spread and impact size
            // only reach their full values near a full press.
            float laserLerp = (float)Math.Pow(mTriggerLerp, LASER_LERP_POWER);

            Color laserColor = Color.Lerp(Color.LightGray, Color.White, laserLerp);
            Color impactColor = Color.Lerp(Color.DarkGray, Color.White, laserLerp);

            float scrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE,
                                               LASER_END_SCROLL_RATE,
                                               laserLerp);

            // GetWidth is the beam spread from the axis before scaling.
            float halfWidth = GetWidth();

            float offset = 0.0f;
            float yOffset = 0.0f;
            // With a sprite, beams start 2 units ahead of the muzzle and converge to 1 unit from
            // the axis.
            if (mSprite != null)
            {
                yOffset = 2.0f;
                offset = 1.0f;
            }

            float laserScale = MathHelper.Lerp(LASER_START_BASE_SCALE,
                                               LASER_END_BASE_SCALE,
                                               laserLerp);
            float halfLaserWidth = halfWidth * laserScale;

            if (mSprite != null)
            {
                // During emergence the spread grows from 2 and the forward offset from 1, in step
                // with the emerge animation's progress.
                if (mDrillState == THDrillState.EMERGING)
                {
                    float emergeLerp = (float)mAnimationFrame / (float)mSprite.GetCurrentAnimation().GetKeyFrameCount();
                    halfLaserWidth = MathHelper.Lerp(2.0f, halfLaserWidth, emergeLerp);
                    yOffset = MathHelper.Lerp(1.0f, yOffset, emergeLerp);
                }

                // Stretches the sprite vertically to the beam spread plus 10 percent, e.g. a
                // half-width of 10 gives a Y scale of 1.1.
                float drillYScale = halfLaserWidth / DRILL_SPRITE_WIDTH;
                drillYScale *= 1.1f;

                Vector2 drillScale = new Vector2(1.0f, drillYScale);
                mSprite.SetScale(drillScale);
            }

            Vector2 impactScale = Vector2.Lerp(new Vector2(0.5f, 0.5f),
                                               new Vector2(1.0f, 1.0f),
                                               laserLerp);

            float epsilon = 0.01f;
            // Beam length grows linearly with the trigger from 0.01, which also keeps the division
            // below away from zero.
            float laserLength = MathHelper.Lerp(epsilon,
                                                GetLength(),
                                                mTriggerLerp);
            float minAngle = 0.0f;
            // Tangent of the angle that brings a beam from the spread edge at its start to offset
            // from the axis at its far end; negated so the beam bends in towards the axis.
            float idealAngle = (halfLaserWidth - offset) / laserLength;

            float maxAngle = minAngle;
            maxAngle = -(float)Math.Atan(idealAngle);

            // Raising to 0.1 makes the beams tilt inward almost at once: a laserLerp of 0.004
            // already gives about 0.57 of the full angle.
            float angleLerp = (float)Math.Pow(laserLerp, 0.1);
            float visualAngle = MathHelper.Lerp(minAngle, maxAngle, angleLerp);

            // compute offset beam angle
            float visualLength = new Vector2(halfLaserWidth - offset, laserLength).Length();
            // The hypotenuse keeps the forward reach at laserLength when the beam is fully tilted,
            // and is then scaled back by the trigger.
            visualLength = MathHelper.Lerp(epsilon, visualLength, mTriggerLerp);

            float outX = (float)Math.Sin(visualAngle) * visualLength;
            float outY = (float)Math.Cos(visualAngle) * visualLength;

            // At full press and full tilt, half-width 10, offset 1 and length 100 run a beam from
            // (2, -10) to (102, -1).
            Vector2 startPos = new Vector2(yOffset, -halfLaserWidth);
            Vector2 endPos = new Vector2(outY, -outX);
            endPos += startPos;

            // hack the beams to go right through thin floors
            float yMin = 0.0f;
            bool impactTiles = false;
            bool surfaceContact = false;
            // The tile map is fetched once for all four beam trims.
            THTileMap tileMap = THGame.GetGameplay().GetCurrentTileMap();
            for (int i = 0; i < mDrillLasers.Length; ++i)
            {
                float maxStartOffsetAngle = MathHelper.Pi / 10.0f;
                // Each beam sits a quarter turn from the next, all turned by the drill rotation
                // and shifted back by π/10.
                float startOffsetAngle = mDrillRadians + (i * MathHelper.TwoPi / mDrillLasers.Length) - maxStartOffsetAngle;
                
                // when attached to the right hand, we need to flip the offsets
                if (mSprite != null && mSprite.GetFlip() == SpriteEffects.FlipVertically)
                {
                    // Only the sine-based shading below is changed by this sign flip; the cosine
                    // used for positions gives the same value.
                    startOffsetAngle = -startOffsetAngle;
                }

                // Scaling the lateral coordinate by the cosine projects a circle around the axis
                // onto the screen, so beams sweep between the edge and the centre line as the
                // drill turns.
                Vector2 xStartPos = new Vector2(startPos.X, startPos.Y * (float)Math.Cos(startOffsetAngle));
                mDrillLasers[i].mLaser.SetStartPos(muzzlePos + Vector2.Transform(xStartPos, weaponMatrix));

                Vector2 xEndPos = new Vector2(endPos.X, endPos.Y * (float)Math.Cos(startOffsetAngle));
                mDrillLasers[i].mLaser.SetEndPos(muzzlePos + Vector2.Transform(xEndPos, weaponMatrix));

                // attempt to trim the length of the beam when the muzzle gets
                // close to the ground.  should be more natural when the floating
                // thinfloors section is better defined
                THRay drillRay = new THRay(muzzlePos, mDrillLasers[i].mLaser.GetStartPos());
                THCollisionResults results = new THCollisionResults();
                // The ray runs from the muzzle to the beam start, with the intersection preset to
                // the full ray length.
                results.mIntersectionPoint = drillRay.mLength;

                // Trim the beam if it'll hit a surface
                if (THRectanglePhysics.ComputeDeepestRayIntersection(ref drillRay,
                                                                     tileMap,
                                                                     false,
                                                                     true,
                                                                     true,
                                                                     GetDamageTypeMask(),
                                                                     ref results) == true)
                {
                    // If something lies between the muzzle and the beam start while the start
                    // itself is in open space, the beam gets zero length before its own Update; a
                    // start inside a surface keeps its length.
                    if (THPhysics.ComputePointCollision(mDrillLasers[i].mLaser.GetStartPos(),
                                                        tileMap,
                                                        true,
                                                        true,
                                                        GetDamageTypeMask(),
                                                        out results) == false)
                    {
                        mDrillLasers[i].mLaser.SetLength(0.0f);
                    }
                }

                // spreads the timing of the beams
                float currentColorLerp = ((float)-Math.Sin(startOffsetAngle) + 1.0f) * 0.5f;
                // Shading runs from gray where the beam angle's sine is 1 to the full colour where
                // it is -1, so one side of the rotation reads brighter.
                mDrillLasers[i].mLaser.SetColor(Color.Lerp(Color.Gray, laserColor, currentColorLerp));
                mDrillLasers[i].mLaser.SetImpactColor(Color.Lerp(Color.DarkGray, impactColor, currentColorLerp));
                mDrillLasers[i].mLaser.SetImpactScale(impactScale);
                mDrillLasers[i].mLaser.SetScrollRate(scrollRate);

                mDrillLasers[i].mLaser.Update(elapsedFrames, character);

                // Each beam touching a surface adds its own push-back; contact with a damageable
                // tile also starts the damage loop.
                if (mDrillLasers[i].mLaser.GetSurfaceContact() == true)
                {
                    surfaceContact = true;
                    yMin += mDrillLasers[i].mLaser.GetPushBack();

                    if (mDrillLasers[i].mLaser.GetDamageableTileContact() == true)
                    {
                        impactTiles = true;
                    }
                }
            }

            // Loop volumes run from 0.5 to 1 with laserLerp; loops are resumed or paused only when
            // contact changes.
            if (impactTiles == true)
            {
                if (mDamageSoundPlaying == false)
                {
                    mDamageLoopSoundEffect.Resume();
                    mDamageSoundPlaying = true;
                }

                mDamageLoopSoundEffect.SetVolume(MathHelper.Lerp(0.5f, 1.0f, laserLerp));
            }
            else if (mDamageSoundPlaying == true)
            {
                mDamageLoopSoundEffect.Pause();
                mDamageSoundPlaying = false;
            }

            if (surfaceContact == true)
            {
                if (mImpactSoundPlaying == false)
                {
                    mImpactLoopSoundEffect.Resume();
                    mImpactSoundPlaying = true;
                }

                mImpactLoopSoundEffect.SetVolume(MathHelper.Lerp(0.5f, 1.0f, laserLerp));
            }
            else if (mImpactSoundPlaying == true)
            {
                mImpactLoopSoundEffect.Pause();
                mImpactSoundPlaying = false;
            }

            Vector2 pushVector = new Vector2(1.0f, 0.0f);
            pushVector = Vector2.Transform(pushVector, weaponMatrix);
            // Push-back points against the weapon axis, scaled by the summed contact, a quarter,
            // and laserLerp: two beams pushing 4 each at full press give a length of 2.
            mPushBack = -pushVector * yMin * PUSHBACK_MULTIPLIER * laserLerp;
        }

        /// <summary>
        /// Beams are drawn first and the sprite after, so the drill body sits over them. The sprite
        /// opens its own Begin/End with the game's sprite effect and point sampling.
        /// </summary>
        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            for (int i = 0; i < mDrillLasers.Length; ++i)
            {
                mDrillLasers[i].mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
            }

            if (mSprite != null && mDrillState != THDrillState.RETRACTED)
            {
                Effect effect = THGame.mGame.GetSpriteEffect();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                                  SamplerState.PointClamp, DepthStencilState.None,
                                  RasterizerState.CullNone, effect);
                mSprite.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Starts the retract animation from EMERGING or EMERGED and lets Update set RETRACTED once
        /// it ends. Without a sprite, only the drill sound is paused.
        /// </summary>
        internal void Retract()
        {
            if (mDrillState != THDrillState.RETRACTING &&
                mDrillState != THDrillState.RETRACTED)
            {
                if (mSprite != null)
                {
                    mSprite.PlayAnimation("Drill1Retract_H", true);
                    mSprite.SetPaused(false);
                    mDrillState = THDrillState.RETRACTING;
                }

                if (mSoundPlaying == true)
                {
                    mDrillSound.Pause();
                    mSoundPlaying = false;
                }
            }
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // drill doesn't use fire and recoil in the normal sense
        }
    }
}
