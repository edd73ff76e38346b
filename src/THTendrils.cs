/*
 * Drives the trace's tendril weapon: one or two aiming sprites that follow the trace's sprite,
 * come out and fire while the fire action is held at full health, and retract after a long spell
 * without firing or as soon as health drops. The constructor builds the sprites through
 * Reinitialize, which also counts two muzzles per sprite. Update keeps the sprites in step with
 * the trace, counts down the weapon cooldown, cycles through the muzzles when firing and moves the
 * state among EMERGED, RETRACTING and RETRACTED. Draw renders the sprites in its own SpriteBatch
 * Begin/End pair whenever the state is not NONE.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THTendrils
    {
        /// <summary>
        /// The idle countdown is refilled on every update where firing is allowed. Once it drops
        /// below zero while the tendrils are out, they retract; at one elapsed frame per update
        /// that takes about 600 updates with fire released.
        /// </summary>
        const float NUM_RETRACT_FRAMES = 600f;
        THTrace mTrace;
        THAimingSprite mTopSprite;
        THAimingSprite mBottomSprite;
        THFacingDirs mFacing = THFacingDirs.Right;
        THTendrilsState mState;
        THWeapon mWeapon;
        /// <summary>
        /// Two per sprite that is present, so it is only 0, 2 or 4 after Reinitialize. It is the
        /// modulus for mCurrentMuzzle and picks the cooldown multiplier.
        /// </summary>
        int mNumMuzzles = 2;

        /// <summary>
        /// Remaining idle frames before an emerged pair retracts.
        /// </summary>
        float mFrameCount;
        /// <summary>
        /// Frames left before the next shot. Update lowers it by the elapsed frames and clamps it
        /// at zero.
        /// </summary>
        float mCoolDownTicks;
        /// <summary>
        /// Index into the muzzle firing order, advanced by one after each shot and wrapped by
        /// mNumMuzzles.
        /// </summary>
        int mCurrentMuzzle;

        public THTendrils(ContentManager content, THTrace trace, bool top, bool bottom)
        {
            // mTrace must be set before Reinitialize, because Reinitialize reads the trace's
            // sprite for its flip and attachment point.
            mTrace = trace;
            Reinitialize(content, top, bottom);
            mFacing = trace.GetFacing();
            // The weapon is looked up once by name and reused for every shot.
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("TendrilsDefault");
        }

        internal void Reinitialize(ContentManager content, bool top, bool bottom)
        {
            // The muzzle count is rebuilt from the flags on each call, while sprites that already
            // exist are kept. Passing false for a side that already has a sprite leaves that
            // sprite in place but stops counting its muzzles.
            mNumMuzzles = 0;
            if (top)
            {
                if (mTopSprite == null)
                {
                    mTopSprite = new THAimingSprite(content, "Content/Art/Sprites/Packed/Tendrils.xml");
                    if (mState == THTendrilsState.EMERGED)
                    {
                        mTopSprite.PlayAnimation("TendrilsIdleTop", true);
                        mTopSprite.SetPaused(false);
                        mTopSprite.SetVisible(true);
                    }
                    else if (mState == THTendrilsState.NONE)
                    {
                        mTopSprite.PlayAnimation("TendrilsEmergeTop", true);
                        mTopSprite.SetPaused(true);
                        mTopSprite.SetVisible(false);
                    }
                    else if (mState == THTendrilsState.RETRACTING)
                    {
                        mTopSprite.SetReverse(true);
                        mTopSprite.PlayAnimation("TendrilsEmergeTop", true);
                        mTopSprite.SetPaused(false);
                        mTopSprite.SetVisible(true);
                    }

                    mTopSprite.SetFlip(mTrace.GetSprite().GetFlip());
                    mTopSprite.SetAiming(mTopSprite.GetAiming());
                    // Both sprites anchor to attachment point 1 of the trace's sprite.
                    mTopSprite.SetPosition(mTrace.GetSprite().GetAttachmentPoint(1));
                }
                mNumMuzzles += 2;
            }
            if (bottom)
            {
                if (mBottomSprite == null)
                {
                    mBottomSprite = new THAimingSprite(content, "Content/Art/Sprites/Packed/Tendrils.xml");
                    if (mState == THTendrilsState.EMERGED)
                    {
                        mBottomSprite.PlayAnimation("TendrilsIdleBottom", true);
                        mBottomSprite.SetPaused(false);
                        mBottomSprite.SetVisible(true);
                    }
                    else if (mState == THTendrilsState.NONE)
                    {
                        mBottomSprite.PlayAnimation("TendrilsEmergeBottom", true);
                        mBottomSprite.SetPaused(true);
                        mBottomSprite.SetVisible(false);
                    }
                    else if (mState == THTendrilsState.RETRACTING)
                    {
                        mBottomSprite.SetReverse(true);
                        mBottomSprite.PlayAnimation("TendrilsEmergeBottom", true);
                        mBottomSprite.SetPaused(false);
                        mBottomSprite.SetVisible(true);
                    }

                    mBottomSprite.SetFlip(mTrace.GetSprite().GetFlip());
                    mBottomSprite.SetAiming(mBottomSprite.GetAiming());
                    mBottomSprite.SetPosition(mTrace.GetSprite().GetAttachmentPoint(1));
                }
                mNumMuzzles += 2;
            }
        }

        internal void Update(float elapsedFrames)
        {
            // Without any muzzles there is nothing to update, fire or retract.
            if (mNumMuzzles == 0)
                return;
            // Position and flip are copied from the trace before the sprite advances, so the
            // tendrils follow the trace's latest pose.
            if (mTopSprite != null)
            {
                mTopSprite.SetPosition(mTrace.GetSprite().GetAttachmentPoint(1));
                mTopSprite.SetFlip(mTrace.GetSprite().GetFlip());
                mTopSprite.SetAiming(mTopSprite.GetAiming());
                mTopSprite.Update(elapsedFrames);
            }
            if (mBottomSprite != null)
            {
                mBottomSprite.SetPosition(mTrace.GetSprite().GetAttachmentPoint(1));
                mBottomSprite.SetFlip(mTrace.GetSprite().GetFlip());
                mBottomSprite.SetAiming(mBottomSprite.GetAiming());
                mBottomSprite.Update(elapsedFrames);
            }
            // The cooldown runs down even when nothing is firing, so after a long enough gap the
            // next shot is ready at once.
            mCoolDownTicks -= elapsedFrames;
            if (mCoolDownTicks < 0f)
                mCoolDownTicks = 0f;

            // Tendrils only work at full health, which means the hit point count has to equal the
            // maximum exactly.
            bool isMaxHealth = THGame.mGame.GetCurrentSave().GetHitPoints() == THGame.mGame.GetCurrentSave().GetMaxHitPoints();
            THInput traceInput = THGame.GetGameplay().GetTrace().GetInput();
            // Firing needs full health, the fire action held and the trace not paused. Otherwise
            // control falls to the retract and finish checks below.
            if (isMaxHealth && traceInput.ActionDown(THInputActions.Fire) && !mTrace.GetPaused()) //emerge
            {
                // Every allowed update refills the idle countdown, so retraction starts only after
                // a run of updates without firing.
                mFrameCount = NUM_RETRACT_FRAMES;
                // The emerge animation and sound start only on the change into EMERGED, and the
                // idle loop is queued to follow the emerge.
                if (mState != THTendrilsState.EMERGED)
                {
                    mState = THTendrilsState.EMERGED;
                    if (mTopSprite != null)
                    {
                        mTopSprite.SetReverse(false);
                        mTopSprite.PlayAnimation("TendrilsEmergeTop", true);
                        mTopSprite.QueueAnimation("TendrilsIdleTop", 0);
                        mTopSprite.SetPaused(false);
                        mTopSprite.SetVisible(true);
                    }
                    if (mBottomSprite != null)
                    {
                        mBottomSprite.SetReverse(false);
                        mBottomSprite.PlayAnimation("TendrilsEmergeBottom", true);
                        mBottomSprite.QueueAnimation("TendrilsIdleBottom", 0);
                        mBottomSprite.SetPaused(false);
                        mBottomSprite.SetVisible(true);
                    }
                    THGame.mGame.mAudio.mTendrilsEmergeSound.Play();
                }
                // Shots go along 0 degrees, or 180 when the trace faces left, and are converted to
                // radians for the weapon.
                float orientation = 0f;
                if (mTrace.GetFacing() == THFacingDirs.Left)
                {
                    orientation = 180f;
                }
                if (mCoolDownTicks <= 0f)
                {
                    if (mTopSprite != null && mBottomSprite != null)
                    {
                        // With both sprites, the four muzzles alternate between the sprites in
                        // this order: top Muzzle0, bottom Muzzle1, top Muzzle1, bottom Muzzle0,
                        // and then back to the start.
                        switch (mCurrentMuzzle)
                        {
                            case 0:
                                mWeapon.Fire(mTrace, mTopSprite, "Muzzle0", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                            case 1:
                                mWeapon.Fire(mTrace, mBottomSprite, "Muzzle1", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                            case 2:
                                mWeapon.Fire(mTrace, mTopSprite, "Muzzle1", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                            case 3:
                                mWeapon.Fire(mTrace, mBottomSprite, "Muzzle0", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                        }
                    }
                    else
                    {
                        // With one sprite, whichever one exists fires Muzzle0 and Muzzle1 in turn.
                        THAimingSprite sprite = null;
                        if (mTopSprite != null)
                        {
                            sprite = mTopSprite;
                        }
                        else
                        {
                            sprite = mBottomSprite;
                        }
                        switch (mCurrentMuzzle)
                        {
                            case 0:
                                mWeapon.Fire(mTrace, sprite, "Muzzle0", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                            case 1:
                                mWeapon.Fire(mTrace, sprite, "Muzzle1", mTrace.GetAllegiance(), MathHelper.ToRadians(orientation));
                                break;
                        }
                    }
                    // Four muzzles shorten the wait to 0.67 of the weapon's cooldown; for example,
                    // a cooldown of 9 frames becomes about 6.03.
                    if (mNumMuzzles == 2)
                        mCoolDownTicks = mWeapon.GetCoolDown();
                    else if (mNumMuzzles == 4)
                        mCoolDownTicks = mWeapon.GetCoolDown() * 0.67f;
                    // With four muzzles the index runs 0, 1, 2, 3, 0, and with two it runs 0, 1,
                    // 0.
                    mCurrentMuzzle = (mCurrentMuzzle + 1) % mNumMuzzles;
                }
            }
            else if (mState == THTendrilsState.EMERGED)
            {
                // This branch runs when firing is not allowed. The countdown runs down, and losing
                // full health retracts the tendrils at once without waiting for it.
                mFrameCount -= elapsedFrames;
                if (mFrameCount < 0 || isMaxHealth == false) //retract
                {
                    // Retracting plays the emerge animation in reverse, and the retract sound
                    // plays once here.
                    mState = THTendrilsState.RETRACTING;
                    if (mTopSprite != null)
                    {
                        mTopSprite.SetReverse(true);
                        mTopSprite.PlayAnimation("TendrilsEmergeTop", true);
                        mTopSprite.SetVisible(true);
                    }
                    if (mBottomSprite != null)
                    {
                        mBottomSprite.SetReverse(true);
                        mBottomSprite.PlayAnimation("TendrilsEmergeBottom", true);
                        mBottomSprite.SetVisible(true);
                    }
                    THGame.mGame.mAudio.mTendrilsRetractSound.Play();
                }
            }
            else if (mState == THTendrilsState.RETRACTING)
            {
                // A sprite whose reversed animation has finished is hidden and paused, and the
                // state moves to RETRACTED.
                if ((mTopSprite != null) && (mTopSprite.IsFinished()))
                {
                    mState = THTendrilsState.RETRACTED;
                    mTopSprite.SetVisible(false);
                    mTopSprite.SetPaused(true);
                }
                if (mBottomSprite != null && mBottomSprite.IsFinished())
                {
                    mState = THTendrilsState.RETRACTED;
                    mBottomSprite.SetVisible(false);
                    mBottomSprite.SetPaused(true);
                }
            }
        }

        internal void Draw(SpriteBatch spriteBatch, THCamera camera)
        {
            // Nothing is drawn in the NONE state.
            if (mState != THTendrilsState.NONE)
            {
                if (mTopSprite != null || mBottomSprite != null)
                {
                    Effect effect = THGame.mGame.GetSpriteEffect();
                    // Opens its own batch with the game's sprite effect, non-premultiplied
                    // blending and point sampling, so the caller must not already have Begin open
                    // on the same SpriteBatch.
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);

                    if (mTopSprite != null)
                        mTopSprite.Draw(spriteBatch);
                    if (mBottomSprite != null)
                        mBottomSprite.Draw(spriteBatch);
                    spriteBatch.End();
                }
            }
        }
    }
}
