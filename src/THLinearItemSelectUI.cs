/*
 * Shows a horizontal strip of item icons with a sliding cursor, which animates its width open and
 * returns the selected index each frame. The constructor builds one sprite per item and a render
 * target exactly wide enough to hold all icons side by side. Update first moves the cursor from
 * the weapon-select input, then advances the opening animation. DrawItemSelectTexture redraws the
 * icons and their quick-select badges into the render target. Draw then copies a window of that
 * target, centered on the cursor, to the screen, so DrawItemSelectTexture must have run for the
 * copied pixels to be current.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveRex
{
    class THLinearItemSelectUI : THItemSelectUI
    {
        ////////////////////////////////////////
        //  Private Members
        ///////////////////////////////////////
        enum THLinearItemSelectState
        {
            /// <summary>
            /// Width is growing from mMinimumWidth toward mMaximumWidth.
            /// </summary>
            ITEM_SELECT_OPENING,
            /// <summary>
            /// Fully open; UpdateOpenClose handles nothing in this state, so the width stays at
            /// maximum.
            /// </summary>
            ITEM_SELECT_OPEN
        }
        THLinearItemSelectState mState;
        /// <summary>
        /// Frames left in the current cursor slide; zero means the cursor rests on
        /// mTargetCursorPos.
        /// </summary>
        float mCursorSlideTicks;
        /// <summary>
        /// Frames the select action has been held; capped at CONTINUOUS_SLIDE_HOLD_DURATION once
        /// auto-repeat starts.
        /// </summary>
        float mWeaponSelectButtonHeldTicks;
        /// <summary>
        /// Cursor positions are pixel offsets into the render target, equal to index *
        /// ITEM_ICON_WIDTH; the current one is interpolated from mPreviousCursorPos to
        /// mTargetCursorPos.
        /// </summary>
        float mCurrentCursorPos;
        float mTargetCursorPos;
        float mPreviousCursorPos;
        /// <summary>
        /// Visible width of the strip in pixels; stays zero when there are no items, which Update
        /// and both draw methods use as the signal to do nothing.
        /// </summary>
        float mMinimumWidth;
        float mMaximumWidth;

        float mCurrentWidth;



        /// <summary>
        /// Frames remaining in the opening animation, later reset to REMAIN_OPEN_TICKS.
        /// </summary>
        float mOpenCloseTicks;

        RenderTarget2D mRenderTarget;
        Texture2D[] mQuickSelect;
        List<THSprite> mItemSelectSprites;

        ////////////////////////////////////////
        //  Constants
        ///////////////////////////////////////

        public static int ITEM_SELECT_HEIGHT = 16;
        public static int ITEM_ICON_WIDTH = 16;

        const int ITEM_SELECT_BG_STROKE = 2;
        /// <summary>
        /// Duration in frames of a slide started by a fresh press; CONTINUOUS_SLIDE_TICKS is the
        /// shorter duration used for each auto-repeat step.
        /// </summary>
        const float CURSOR_SLIDE_TICKS = 6;

        const float CONTINUOUS_SLIDE_TICKS = 4;
        /// <summary>
        /// A held button starts auto-repeating after this many frames.
        /// </summary>
        const float CONTINUOUS_SLIDE_HOLD_DURATION = 15;
        /// <summary>
        /// Divisor for the slide interpolation, set by UpdateScroll before each slide begins.
        /// </summary>
        float mMaxSlideTicks = CONTINUOUS_SLIDE_TICKS;

        const float OPEN_CLOSE_TICKS = 16;
        const float REMAIN_OPEN_TICKS = 180;

        ////////////////////////////////////////
        //  Constructors
        ///////////////////////////////////////
        public THLinearItemSelectUI(ContentManager content, int x, int y, List<THItemData> items, int selectedIndex) : base(content, x, y, items)
        {
            mItemSelectSprites = new List<THSprite>();
            if (mRenderTarget != null)
            {
                mRenderTarget.Dispose();
                mRenderTarget = null;
            }

            // Every new strip starts in the opening animation with a full OPEN_CLOSE_TICKS
            // countdown.
            mOpenCloseTicks = OPEN_CLOSE_TICKS;
            mState = THLinearItemSelectState.ITEM_SELECT_OPENING;
            mCurrentWidth = mMinimumWidth = mMaximumWidth = 0;
            if (items != null)
            {
                // With no items nothing is created, so mRenderTarget, mQuickSelect and the sprites
                // stay empty and mCurrentWidth stays 0.
                if (items.Count == 0)
                {
                    mCurrentWidth = mMinimumWidth = mMaximumWidth = 0;
                    return;
                }
                if (items.Count == 1)
                {
                    //  Width of icon
                    mCurrentWidth = mMinimumWidth = mMaximumWidth = ITEM_ICON_WIDTH;
                }
                else if (items.Count > 1)
                {
                    //  Width of icon + item_select_rect
                    mCurrentWidth = mMinimumWidth = ITEM_ICON_WIDTH;
                    // Fully open, the strip shows every icon, but never fewer than three icon
                    // widths; e.g. 2 items give 48 pixels while the render target is only 32 wide,
                    // and the wrapping sampler in Draw fills the extra width.
                    mMaximumWidth = (items.Count * ITEM_ICON_WIDTH);
                    mMaximumWidth = Math.Max(mMaximumWidth, 3 * ITEM_ICON_WIDTH);
                }

                //  Create Render Target for items
                mRenderTarget = THGame.mGraphics.CreateRenderTarget(ITEM_ICON_WIDTH * items.Count, ITEM_SELECT_HEIGHT, "ItemSelectUI_RenderTarget");

                //  Create item sprites
                mItemSelectSprites.Clear();
                // Each item gets a sprite playing its icon animation, and the render target
                // created above is ITEM_ICON_WIDTH times the item count wide.
                for (int i = 0; i < items.Count; i++)
                {
                    THItemData item = items[i];
                    THSprite sprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
                    sprite.PlayAnimation(item.mIconAnimation, true);

                    // The sprite is placed at its slot's horizontal center on the bottom edge,
                    // e.g. index 2 sits at (40, 16).
                    sprite.SetPosition(new Vector2(i * ITEM_ICON_WIDTH + ITEM_ICON_WIDTH * 0.5f, ITEM_SELECT_HEIGHT));
                    mItemSelectSprites.Add(sprite);
                }

                //  Load textures for quick select
                mQuickSelect = new Texture2D[10];
                // Badge textures QuickSelect1 to QuickSelect10 are loaded into slots 0 to 9,
                // matching the save's quick-select slot index.
                for (int i = 0; i < 10; ++i)
                {
                    mQuickSelect[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect" + (i + 1));
                }

                //  Initialize cursor position.
                mTargetCursorPos = selectedIndex * ITEM_ICON_WIDTH;
                // Starts with no slide, so the cursor rests on the selected item.
                mCurrentCursorPos = mTargetCursorPos;
            }
        }

        /// <summary>
        /// Releases the render target; the field is set to null so a second call does nothing.
        /// </summary>
        public override void Shutdown()
        {
            if (mRenderTarget != null)
            {
                mRenderTarget.Dispose();
                mRenderTarget = null;
            }
        }
        ////////////////////////////////////////
        //  Update
        ///////////////////////////////////////

        public override RectangleF GetBounds()
        {
            // Reports the fully open strip centered on the icon at mX, e.g. 5 items give width 80
            // and a left edge at mX - 32.
            return new RectangleF(mX - (mMaximumWidth - ITEM_ICON_WIDTH) * 0.5f, mY, mMaximumWidth, ITEM_SELECT_HEIGHT);
        }

        /// <summary>
        /// Starts a slide of mMaxSlideTicks frames from the cursor's current position and returns
        /// the index one step in the held direction; left is checked before right.
        /// </summary>
        int BeginWeaponSelectScroll(int currentIndex)
        {
            int outIndex = currentIndex;
            mCursorSlideTicks = mMaxSlideTicks;
            mPreviousCursorPos = mCurrentCursorPos;
            if (THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectLeft))
            {
                outIndex = currentIndex - 1;
                mTargetCursorPos = outIndex * ITEM_ICON_WIDTH;
            }
            else if (THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectRight))
            {
                outIndex = currentIndex + 1;
                mTargetCursorPos = outIndex * ITEM_ICON_WIDTH;
            }
            THGame.mGame.mAudio.mGenericSelectSound.Play();
            return outIndex;
        }

        int UpdateScroll(float elapsedFrames, int currentIndex)
        {
            int outIndex = currentIndex;
            // With one item or none there is nowhere to scroll.
            if (mItems.Count <= 1)
            {
                return outIndex;
            }

            // A new press of either direction starts a regular-length slide and returns at once,
            // so this frame adds no hold time and does no interpolation.
            if (first == true)
            {
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponSelectLeft)
                    || THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponSelectRight))
                {
                    mMaxSlideTicks = CURSOR_SLIDE_TICKS;
                    outIndex = BeginWeaponSelectScroll(currentIndex);
                    return outIndex;
                }
            }
            // Hold time builds only while a direction stays down; releasing it restarts the count.
            if (first == true
                && (THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectLeft)
                    || THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectRight)))
            {
                mWeaponSelectButtonHeldTicks += elapsedFrames;
            }
            else
            {
                mWeaponSelectButtonHeldTicks = 0;
            }

            if (mCursorSlideTicks > 0)
            {
                mCursorSlideTicks -= elapsedFrames;
                mCursorSlideTicks = Math.Max(mCursorSlideTicks, 0);

                // Linear progress through the slide, e.g. 3 of 6 frames left gives 0.5, putting a
                // move from 0 to 16 at 8.
                float amount = 1.0f - (mCursorSlideTicks / mMaxSlideTicks);
                mCurrentCursorPos = MathHelper.Lerp(mPreviousCursorPos, mTargetCursorPos, amount);
            }
            else
            {
                mCurrentCursorPos = mTargetCursorPos;
                mCursorSlideTicks = 0;

                // After a slide finishes, a button held long enough starts the next short slide
                // right away; the capped hold value keeps each later finish retriggering, so a
                // held button steps every 4 frames.
                if (mWeaponSelectButtonHeldTicks >= CONTINUOUS_SLIDE_HOLD_DURATION)
                {
                    mWeaponSelectButtonHeldTicks = CONTINUOUS_SLIDE_HOLD_DURATION;
                    mMaxSlideTicks = CONTINUOUS_SLIDE_TICKS;
                    outIndex = BeginWeaponSelectScroll(currentIndex);
                }
            }
            return outIndex;
        }

        void UpdateOpenClose(float elapsedFrames)
        {
            // One item or none: the width never animates.
            if (mMinimumWidth == mMaximumWidth)
            {
                return;
            }
            switch (mState)
            {
                case THLinearItemSelectState.ITEM_SELECT_OPENING:
                    mOpenCloseTicks -= elapsedFrames;
                    if (mOpenCloseTicks <= 0)
                    {
                        mCurrentWidth = mMaximumWidth;
                        mState = THLinearItemSelectState.ITEM_SELECT_OPEN;
                        mOpenCloseTicks = REMAIN_OPEN_TICKS;
                    }
                    else
                    {
                        // Widens linearly over OPEN_CLOSE_TICKS, e.g. 8 of 16 frames left gives 16
                        // + 0.5 * (80 - 16) = 48 for 5 items.
                        float amount = 1.0f - (mOpenCloseTicks / OPEN_CLOSE_TICKS);
                        mCurrentWidth = MathHelper.Lerp(mMinimumWidth, mMaximumWidth, amount);
                    }
                    break;
                default:
                    break;
            }
        }

        public override int Update(float elapsedFrames, int currentIndex)
        {
            // Zero width means the strip has no items, so the index passes through unchanged.
            if (mCurrentWidth == 0)
            {
                return currentIndex;
            }
            int outIndex = currentIndex;
            outIndex = UpdateScroll(elapsedFrames, currentIndex);
            UpdateOpenClose(elapsedFrames);

            return outIndex;
        }
        ////////////////////////////////////////
        //  Draw
        ///////////////////////////////////////
        public override void DrawItemSelectTexture(SpriteBatch spriteBatch, Effect effect)
        {
            if (mCurrentWidth == 0)
            {
                return;
            }
            // Clears the target to transparent before drawing, so stale icons from earlier frames
            // never remain.
            THGame.mGraphics.SetRenderTarget(mRenderTarget);
            THGame.mGame.GraphicsDevice.Clear(Color.Transparent);

            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGraphics.SetEffectParameter(effect, "RenderTargetSize", new Vector2(mRenderTarget.Width, mRenderTarget.Height));
            THGraphics.SetEffectParameter(effect, "ViewportSize", new Vector2(mRenderTarget.Width, mRenderTarget.Height));


            // Opaque blending writes icon pixels, alpha included, straight into the cleared
            // target.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            for (int i = 0; i < mItemSelectSprites.Count; i++)
            {
                THSprite sprite = mItemSelectSprites[i];
                sprite.Draw(spriteBatch);

                Vector2 text_position = sprite.GetPosition();
                text_position.X += 4;
                text_position.Y -= 6;
                // Checks all ten quick-select slots, drawing a badge 4 pixels right of and 6 above
                // the icon's position whenever the item's name matches; an item in several slots
                // gets overlapping badges.
                for (int index = 0; index < 10; ++index)
                {
                    if (mItems[i].mItemRecord.mName == THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(index))
                    {
                        spriteBatch.Draw(mQuickSelect[index], text_position, Color.White);
                    }
                }
            }

            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch, Effect effect)
        {
            if (mCurrentWidth == 0)
            {
                return;
            }
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetUIViewport(effect);

            // PointWrap makes any part of the source window past either end of the render target
            // sample from the opposite end.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
            // The source window starts at the cursor and is as wide as the current strip.
            RectangleF source_rect = (RectangleF)new Rectangle((int)mCurrentCursorPos, 0, (int)mCurrentWidth, ITEM_SELECT_HEIGHT);
            // Shifting the window left by half its extra width centers it on the selected icon,
            // e.g. width 48 and cursor 32 give a source X of 16, covering icons 1 to 3.
            source_rect.X -= (int)((mCurrentWidth - ITEM_ICON_WIDTH) * 0.5f);
            Vector2 position = new Vector2(mX, mY);
            // The screen position shifts by the same amount, so the selected icon always lands at
            // mX while the strip grows evenly on both sides.
            position.X -= (int)((mCurrentWidth - ITEM_ICON_WIDTH) * 0.5f);
            spriteBatch.Draw(mRenderTarget, position, (Rectangle)source_rect, Color.White);

            spriteBatch.End();
        }
    }
}
