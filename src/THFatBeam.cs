/*
 * Runs a beam weapon that charges and then fires, deriving its phase each frame from one frame
 * counter instead of stored transitions. Update advances mFiringFrames while fire is held or while
 * the beam is firing or cooling down, maps the counter to IDLE, TARGETING, FIRING, COOLDOWN or
 * FINISHED, and runs each state's entry work only on the frame the state changes. Targeting grows
 * a thin non-damaging laser through UpdateLaser. Firing and cooldown size and place two sprites
 * through UpdateBeam, which also applies area damage. DrawFront reads mCurrentState, so it shows
 * whatever the latest Update chose.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THFatBeam : THWeapon
    {
        /// <summary>
        /// Growth of mLaserLerp per elapsed frame during targeting; at 0.05 the laser reaches full
        /// length after 20 frames, well inside the 45-frame targeting phase.
        /// </summary>
        const float ACCELERATION = 0.05f;

        /// <summary>
        /// Both scroll rates are 4.0, so the lerp in UpdateLaser always yields a constant scroll
        /// rate.
        /// </summary>
        const float LASER_START_SCROLL_RATE = 4.0f;
        const float LASER_END_SCROLL_RATE = 4.0f;
        const float LASER_START_BASE_SCALE = 1.0f;
        const float LASER_END_BASE_SCALE = 0.4f;
        const float LASER_LERP_POWER = 8.0f;

        /// <summary>
        /// Phase boundaries on mFiringFrames: targeting covers (0, 45], firing (45, 125], cooldown
        /// (125, 185], and anything above 185 is FINISHED.
        /// </summary>
        const float TARGETING_DURATION = 45.0f;
        const float FIRING_DURATION = 80.0f;
        const float FIRING_END_TIME = TARGETING_DURATION + FIRING_DURATION; // 125.0f;
        const float COOLDOWN_DURATION = 60.0f;
        const float COOLDOWN_END_TIME = TARGETING_DURATION + FIRING_DURATION + COOLDOWN_DURATION; // 185.0f;

        /// <summary>
        /// Step size for quantizing the cooldown width, so the beam shrinks in visible steps rather
        /// than smoothly.
        /// </summary>
        const float SPUTTER_INCREMENT = 0.15f;

        const float MAX_TARGETING_WIDTH = 3.0f;

        public THLaser mTargetingLaser;
        Texture2D mLaserTexture;
        public THSprite mBeamEndCapSprite;
        public THSprite mBeamBodySprite;
        /// <summary>
        /// Targeting progress in 0..1; it is zeroed only on entering IDLE, and while it is above
        /// zero RequiresUpdate keeps the weapon updating even when unequipped.
        /// </summary>
        float mLaserLerp;
        /// <summary>
        /// The counter the phase is derived from; it is only zeroed by the reset rule in Update or
        /// by the FINISHED case.
        /// </summary>
        float mFiringFrames;
        /// <summary>
        /// Counts down from COOLDOWN_DURATION during cooldown to give the shrinking beam width.
        /// </summary>
        float mTaperOffFrames;

        /// <summary>
        /// Set when fire is released during firing or cooldown, so that FINISHED can restart the
        /// cycle right away even if the button is pressed again before the beam ends.
        /// </summary>
        public bool mReleasedButtonWhileFiring;

        public THFatBeamState mCurrentState;

        Vector2 mMuzzlePos = Vector2.Zero;

        /// <summary>
        /// Builds the targeting laser as a hidden, alpha-rendered yellow beam that does no damage
        /// and shows no impact, plus looping end-cap and body sprites that stay hidden until the
        /// state machine reveals them.
        /// </summary>
        public THFatBeam(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            mLaserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());
            mTargetingLaser = new THLaser(this, content, mLaserTexture, MAX_TARGETING_WIDTH, spriteData, texture, GetImpactName());
            mTargetingLaser.SetColor(Color.Yellow);
            mTargetingLaser.SetVisible(false);
            mTargetingLaser.SetRenderType(THRenderType.Alpha);
            mTargetingLaser.ToggleDamage(false);
            mTargetingLaser.ShowImpact(false);

            mBeamEndCapSprite = new THSprite(spriteData, texture);
            mBeamEndCapSprite.PlayAnimation("FatBeamEndCap", true);
            mBeamEndCapSprite.SetVisible(false);
            mBeamBodySprite = new THSprite(spriteData, texture);
            mBeamBodySprite.PlayAnimation("FatBeamBody", true);
            mBeamBodySprite.SetVisible(false);
        }

        public override void Shutdown()
        {
            mTargetingLaser.Shutdown();
            base.Shutdown();
        }

        /// <summary>
        /// Left empty because shots are driven by Update polling the fire input.
        /// </summary>
        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
        }

        public override bool RequiresUpdate()
        {
            return IsEquipped() || mLaserLerp > 0.0f;
        }

        public override void Unequip()
        {
            base.Unequip();
            mCurrentState = THFatBeamState.IDLE;
            THGame.mGame.mAudio.mFatBeamFireSound.Stop();
            THGame.mGame.mAudio.mFatBeamTargetSound.Stop();
        }

        /// <summary>
        /// The character is cast to THTrace and its input is read, so a character of another type
        /// would leave trace null.
        /// </summary>
        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity,
            float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;

            mIsFiring = false;

            if (mEquipped)
            {
                if (canFire)
                {
                    mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
                }
            }

            mMuzzlePos = position;

            // The counter resets only while the button is up and the beam is not firing or cooling
            // down. Releasing during TARGETING therefore cancels back to IDLE, while releasing
            // during FIRING or COOLDOWN lets the shot finish. Holding through FINISHED keeps the
            // counter above 185.
            if (!mIsFiring && mCurrentState != THFatBeamState.FIRING && mCurrentState != THFatBeamState.COOLDOWN)
            {
                mFiringFrames = 0.0f;
            }
            else
            {
                mFiringFrames += elapsedFrames;
            }

            // Snapshot of the previous state, so each case can run its entry block exactly once.
            THFatBeamState oldState = mCurrentState;
            // Check to see which phase we're currently in.

            if (mFiringFrames > COOLDOWN_END_TIME)
            {
                // The thresholds are tested from highest to lowest; for example, a counter of 130
                // fails the 185 test and passes the 125 test, giving COOLDOWN.
                mCurrentState = THFatBeamState.FINISHED;
            }
            else if (mFiringFrames > FIRING_END_TIME)
            {
                mCurrentState = THFatBeamState.COOLDOWN;
            }
            else if (mFiringFrames > TARGETING_DURATION)
            {
                mCurrentState = THFatBeamState.FIRING;
            }
            else if (mFiringFrames > 0.0)
            {
                mCurrentState = THFatBeamState.TARGETING;
            }
            else
            {
                mCurrentState = THFatBeamState.IDLE;
            }

            switch (mCurrentState)
            {
                case THFatBeamState.IDLE:
                    if (mCurrentState != oldState)
                    {
                        mReleasedButtonWhileFiring = false;
                        mTargetingLaser.SetVisible(false);
                        mBeamBodySprite.SetVisible(false);
                        mBeamEndCapSprite.SetVisible(false);
                        mLaserLerp = 0.0f;
                    }
                    break;
                case THFatBeamState.TARGETING:
                    // Hey, we haven't been targeting before!
                    if (mCurrentState != oldState)
                    {
                        THGame.mGame.mAudio.mFatBeamTargetSound.Play();
                        mTargetingLaser.SetVisible(true);
                        mBeamBodySprite.SetVisible(false);
                        mBeamEndCapSprite.SetVisible(false);
                        mReleasedButtonWhileFiring = false;
                    }
                    // With one elapsed frame per update this adds 0.05, and the clamp keeps it
                    // from passing 1.
                    mLaserLerp += elapsedFrames * ACCELERATION;
                    mLaserLerp = MathHelper.Clamp(mLaserLerp, 0.0f, 1.0f);
                    UpdateLaser(elapsedFrames, mMuzzlePos, angle, character);
                    break;
                case THFatBeamState.FIRING:
                    if (mCurrentState != oldState)
                    {
                        THGame.mGame.mAudio.mFatBeamFireSound.Play();
                        mTargetingLaser.SetVisible(false);
                        mBeamBodySprite.SetVisible(true);
                        mBeamEndCapSprite.SetVisible(true);
                    }
                    // Releasing the fire button no longer stops the beam at this point; it only
                    // marks the release for FINISHED.
                    if (trace.mInput.ActionUp(THInputActions.Fire))
                    {
                        mReleasedButtonWhileFiring = true;
                    }
                    UpdateBeam(elapsedFrames, character, position, angle, GetWidth());
                    break;
                case THFatBeamState.COOLDOWN:
                    if (mCurrentState != oldState)
                    {
                        // Runs on entry only, so the taper starts from full width.
                        mTaperOffFrames = COOLDOWN_DURATION;
                    }
                    if (trace.mInput.ActionUp(THInputActions.Fire))
                    {
                        mReleasedButtonWhileFiring = true;
                    }
                    mTaperOffFrames -= elapsedFrames;
                    mTaperOffFrames = Math.Max(mTaperOffFrames, 0.0f);

                    // Fraction of full width remaining, running from 1 down to 0 over the
                    // cooldown.
                    float width = mTaperOffFrames / COOLDOWN_DURATION;

                    // Rounds the fraction down to a multiple of 0.15. For example, with 40 frames
                    // left, 40/60 ≈ 0.667, the remainder is 0.067 and the width becomes 0.6. At
                    // 0.15 or below no rounding happens, so the last step shrinks smoothly to
                    // zero.
                    if (width > SPUTTER_INCREMENT)
                    {
                        float diff = width % SPUTTER_INCREMENT;
                        width -= diff;
                    }

                    UpdateBeam(elapsedFrames, character, position, angle, GetWidth() * width);

                    break;
                case THFatBeamState.FINISHED:
                    if (mCurrentState != oldState)
                    {
                        mTargetingLaser.SetVisible(false);
                        mBeamBodySprite.SetVisible(false);
                        mBeamEndCapSprite.SetVisible(false);
                    }
                    // A release seen during the beam zeroes the counter, so the next update starts
                    // again from IDLE or TARGETING depending on the button. Without a release, the
                    // counter stays high until the button is let go.
                    if (mReleasedButtonWhileFiring)
                    {
                        mFiringFrames = 0.0f;
                        mReleasedButtonWhileFiring = false;
                    }
                    break;
            }
            return mIsFiring;
        }

        /// <summary>
        /// Points the targeting laser from the muzzle along muzzleAngle. Its length is lerped from
        /// 0.01 to GetLength() by mLaserLerp, so at 0.5 the laser is roughly half length.
        /// </summary>
        internal void UpdateLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
        {
            Matrix rotMatrix = Matrix.CreateRotationZ(muzzleAngle);

            Color startCol = Color.Lerp(Color.LightGray, Color.White, mLaserLerp);
            Color endCol = Color.Lerp(Color.DarkGray, Color.White, mLaserLerp);
            float scrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, mLaserLerp);

            float minLength = 0.01f;
            float currLength;

            if (mLaserLerp > 0)
            {
                currLength = MathHelper.Lerp(minLength, GetLength(), mLaserLerp);
            }
            else
            {
                // A lerp of exactly zero gives the full length rather than the minimum.
                currLength = GetLength();
            }

            // The end point is built along +X from the origin, then rotated by the muzzle angle
            // and offset by the muzzle position.
            Vector2 orig = Vector2.Zero;
            Vector2 endPos = orig;
            endPos.X += currLength;

            mTargetingLaser.SetStartPos(muzzlePos);
            mTargetingLaser.SetEndPos(muzzlePos + Vector2.Transform(endPos, rotMatrix));
            mTargetingLaser.SetScrollRate(scrollRate);

            mTargetingLaser.Update(elapsedFrames, character);
        }

        /// <summary>
        /// Sizes the beam by scaling sprites against their visual bounds, lines up the end cap and
        /// body along the angle, and then applies damage from both.
        /// </summary>
        internal void UpdateBeam(float elapsedFrames, THCharacter character, Vector2 position, float angle, float width)
        {
            // bounds about the body sprite. We want to derive a scale that makes the body bigger.
            RectangleF bodyBounds = mBeamBodySprite.GetVisualBounds();
            // Derives scale factors by dividing the wanted size by the body's visual size; for
            // example, a length of 300 over a bounds width of 30 gives an X scale of 10.
            float length = GetLength();

            Vector2 desiredSize = new Vector2(length/bodyBounds.Width, width/bodyBounds.Height);

            mBeamBodySprite.SetScale(desiredSize);

            // The end cap keeps its natural length but takes the same height scale, so cap and
            // body match in thickness.
            desiredSize.X = 1.0f;
            mBeamEndCapSprite.SetScale(desiredSize);

            // Angle should be the same for the whole thing.
            mBeamEndCapSprite.SetAngle(angle);
            // The end cap sits at the muzzle. The body is placed one cap width along the beam,
            // less 2 pixels so the two overlap, with the offset rotated by the same angle.
            mBeamBodySprite.SetAngle(angle);

            mBeamEndCapSprite.SetPosition(position);

            Vector2 bodyDist = new Vector2(mBeamEndCapSprite.GetVisualBounds().Width - 2.0f,0.0f);

            Matrix rotMatrix = Matrix.CreateRotationZ(angle);
            
            bodyDist = Vector2.Transform(bodyDist, rotMatrix);
            mBeamBodySprite.SetPosition(position + bodyDist);

            mBeamBodySprite.Update(elapsedFrames);
            mBeamEndCapSprite.Update(elapsedFrames);

            // Characters and tiles inside each sprite's world collision bounds take damage on
            // every call, that is on every firing or cooldown frame.
            ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), mBeamEndCapSprite.GetWorldCollisionBounds());
            ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), mBeamBodySprite.GetWorldCollisionBounds());

            DamageTilesInBounds(mBeamEndCapSprite.GetWorldCollisionBounds());
            DamageTilesInBounds(mBeamBodySprite.GetWorldCollisionBounds());
        }

        /// <summary>
        /// TARGETING draws only the laser, while FIRING and COOLDOWN draw the cap and then the
        /// body. IDLE returns early, and FINISHED matches no case, so neither draws anything.
        /// </summary>
        public override void DrawFront(SpriteBatch spriteBatch, THCamera camera)
        {
            if (mCurrentState == THFatBeamState.IDLE)
            {
                return;
            }

            switch (mCurrentState)
            {
                case THFatBeamState.TARGETING:
                    mTargetingLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
                    break;
                case THFatBeamState.FIRING:
                case THFatBeamState.COOLDOWN:
                        // The beam sprites get their own sprite batch, with non-premultiplied
                        // blending and point sampling, opened and closed here.
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());

                        mBeamEndCapSprite.Draw(spriteBatch);
                        mBeamBodySprite.Draw(spriteBatch);

                        spriteBatch.End();

                        break;
            }
        }
    }

}
