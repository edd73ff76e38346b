/*
 * Shows a horizontal strip of item icons with a cursor on the selected one, widening from one icon
 * to the full strip when it first appears. The constructor lays out one animated sprite per item
 * in a render target that is items.Count icons wide and one icon high. DrawItemSelectTexture
 * repaints that target with the icons and their quick-select badges, and Draw copies a window of
 * the current width, centred on the cursor, to (mX, mY) on screen. Draw only copies what the
 * target last received, so DrawItemSelectTexture has to run first. Update turns left/right input
 * into index steps, slides the cursor between slots, repeats steps while a direction is held, and
 * advances the opening animation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
    /// <summary>
    /// Only the opening animation is driven by state; once open, the strip stays at full width.
    /// </summary>
    internal class THLinearItemSelectUI : THItemSelectUI {
        private enum THLinearItemSelectState {
            ITEM_SELECT_OPENING,
            ITEM_SELECT_OPEN
        }

        /// <summary>
        /// Sets the height of the render target and the y coordinate of each sprite, so icons are
        /// anchored at the bottom edge of the strip.
        /// </summary>
        public static int ITEM_SELECT_HEIGHT = 16;
        public static int ITEM_ICON_WIDTH = 16;

        private const int ITEM_SELECT_BG_STROKE = 2;
        /// <summary>
        /// Durations are in the same frame units as elapsedFrames. A first press slides over 6
        /// ticks. After a hold of 15 ticks, each further step slides over 4.
        /// </summary>
        private const float CURSOR_SLIDE_TICKS = 6.0f;
        private const float CONTINUOUS_SLIDE_TICKS = 4.0f;
        private const float CONTINUOUS_SLIDE_HOLD_DURATION = 15.0f;
        private const float OPEN_CLOSE_TICKS = 16.0f;
        private const float REMAIN_OPEN_TICKS = 180.0f;

        private RenderTarget2D mRenderTarget;
        private Texture2D[] mQuickSelect;
        private List<THSprite> mItemSelectSprites;
        private THLinearItemSelectState mState;
        private float mCursorSlideTicks;
        /// <summary>
        /// Accumulates while a direction stays down after its first press and is reset when both
        /// are released. It is capped at the hold duration, so held repeats keep firing as soon as
        /// each slide ends.
        /// </summary>
        private float mWeaponSelectButtonHeldTicks;
        /// <summary>
        /// Cursor positions are x offsets in render-target pixels, which is the slot index times
        /// ITEM_ICON_WIDTH.
        /// </summary>
        private float mCurrentCursorPos;
        private float mTargetCursorPos;
        private float mPreviousCursorPos;
        /// <summary>
        /// Minimum is one icon and maximum is the full strip (at least three icons wide). The
        /// current width is what Draw shows, and zero disables the whole component.
        /// </summary>
        private float mMinimumWidth;
        private float mMaximumWidth;
        private float mCurrentWidth;
        private float mOpenCloseTicks;
        /// <summary>
        /// This is the length of the slide in progress, used as the divisor for slide progress, so
        /// it must be set before BeginWeaponSelectScroll restarts the slide timer.
        /// </summary>
        private float mMaxSlideTicks = CONTINUOUS_SLIDE_TICKS;

        public THLinearItemSelectUI(ContentManager content, int x, int y, List<THItemData> items, int selectedIndex) : base(content, x, y, items) {
            mItemSelectSprites = new List<THSprite>();

            if(mRenderTarget != null) {
                mRenderTarget.Dispose();
                mRenderTarget = null;
            }

            mOpenCloseTicks = OPEN_CLOSE_TICKS;
            mState = THLinearItemSelectState.ITEM_SELECT_OPENING;
            mCurrentWidth = mMinimumWidth = mMaximumWidth = 0;
            // A null list skips all setup and leaves every width at zero, so Update and both draw
            // methods return at once.
            if(items != null) {
                if(items.Count == 0) {
                    mCurrentWidth = mMinimumWidth = mMaximumWidth = 0;
                    // Returning here leaves no render target, no sprites and no badge textures.
                    // The zero width keeps every later call away from them.
                    return;
                } else if(items.Count == 1) {
                    // With a single item, minimum and maximum are equal, so UpdateOpenClose never
                    // animates.
                    mCurrentWidth = mMinimumWidth = mMaximumWidth = ITEM_ICON_WIDTH;
                } else if(items.Count > 1) {
                    mCurrentWidth = mMinimumWidth = ITEM_ICON_WIDTH;
                    mMaximumWidth = items.Count * ITEM_ICON_WIDTH;
                    // Example: two items give 32, raised to 48. Five items give 80. The render
                    // target still uses the plain items.Count width.
                    mMaximumWidth = System.Math.Max(mMaximumWidth, 3 * ITEM_ICON_WIDTH);
                }
                mRenderTarget = THGame.mGraphics.CreateRenderTarget(items.Count * ITEM_ICON_WIDTH, ITEM_SELECT_HEIGHT, "ItemSelectUI_RenderTarget");

                mItemSelectSprites.Clear();
                for (int i = 0; i < items.Count; i++) {
                    THItemData itemData = items[i];
                    THSprite itemSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
                    itemSprite.PlayAnimation(itemData.mIconAnimation, true);
                    // Each sprite is centred horizontally in its own 16-pixel slot (slot 2 gives x
                    // = 40), with y at the strip's bottom edge.
                    itemSprite.SetPosition(new Vector2(i * ITEM_ICON_WIDTH + ITEM_ICON_WIDTH * 0.5f, ITEM_SELECT_HEIGHT));
                    mItemSelectSprites.Add(itemSprite);
                }

                // One badge texture per quick-select slot; slot j uses texture number j + 1.
                mQuickSelect = new Texture2D[10];
                for (int i = 0; i < mQuickSelect.Length; i++) {
                    mQuickSelect[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect" + (i + 1));
                }

                // The cursor starts on the selected slot with no slide pending.
                mTargetCursorPos = selectedIndex * ITEM_ICON_WIDTH;
                mCurrentCursorPos = mTargetCursorPos;
            }
        }

        public override void Shutdown() {
            if(mRenderTarget != null) {
                mRenderTarget.Dispose();
                mRenderTarget = null;
            }
        }

        /// <summary>
        /// The bounds cover the fully open strip, centred on the selected slot at mX. Example: five
        /// items give width 80 starting at mX - 32.
        /// </summary>
        public override RectangleF GetBounds() {
            return new RectangleF(mX - (mMaximumWidth - ITEM_ICON_WIDTH) * 0.5f, mY, mMaximumWidth, ITEM_SELECT_HEIGHT);
        }

        /// <summary>
        /// Starts a slide from the cursor's present (possibly mid-slide) position to the
        /// neighbouring slot and plays the select sound. If both directions are down, left wins
        /// because it is tested first.
        /// </summary>
        private int BeginWeaponSelectScroll(int currentIndex) {
            int newIndex = currentIndex;
            mCursorSlideTicks = mMaxSlideTicks;
            mPreviousCursorPos = mCurrentCursorPos;
            if(THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectLeft)) {
                newIndex = currentIndex - 1;
                mTargetCursorPos = newIndex * ITEM_ICON_WIDTH;
            } else if(THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectRight)) {
                newIndex = currentIndex + 1;
                mTargetCursorPos = newIndex * ITEM_ICON_WIDTH;
            }
            THGame.mGame.mAudio.mGenericSelectSound.Play();
            return newIndex;
        }

        private int UpdateScroll(float elapsedFrames, int currentIndex) {
            int newIndex = currentIndex;

            if(mItems.Count > 1) {
                // A fresh press starts a 6-tick slide right away. While the button stays down,
                // only the hold timer grows until the repeat condition below is met.
                if(THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponSelectLeft)
                    || THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponSelectRight)) {
                    //Start immediate slide
                    mMaxSlideTicks = CURSOR_SLIDE_TICKS;
                    newIndex = BeginWeaponSelectScroll(currentIndex);
                } else if(THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectLeft)
                    || THGame.mGame.mInput.ActionDown(THInputActions.WeaponSelectRight)) {
                    //Increment timer
                    mWeaponSelectButtonHeldTicks += elapsedFrames;
                } else {
                    //Reset timer
                    mWeaponSelectButtonHeldTicks = 0.0f;
                }

                if(mCursorSlideTicks > 0.0f) {
                    //Update slide
                    mCursorSlideTicks -= elapsedFrames;
                    mCursorSlideTicks = System.Math.Max(mCursorSlideTicks, 0.0f);
                    // Example: a 6-tick slide with elapsedFrames 1 leaves 5 ticks, so progress is
                    // 1/6 and the cursor moves one sixth of the way from the previous to the
                    // target position.
                    float progress = 1.0f - mCursorSlideTicks / mMaxSlideTicks;
                    mCurrentCursorPos = MathHelper.Lerp(mPreviousCursorPos, mTargetCursorPos, progress);
                } else {
                    mCurrentCursorPos = mTargetCursorPos;
                    mCursorSlideTicks = 0.0f;
                    //Check if we've held to trigger continuous slide
                    if(mWeaponSelectButtonHeldTicks >= CONTINUOUS_SLIDE_HOLD_DURATION) {
                        // Capping at the threshold instead of resetting makes every later frame
                        // that is still held qualify, so repeats come one per 4-tick slide.
                        mWeaponSelectButtonHeldTicks = CONTINUOUS_SLIDE_HOLD_DURATION;
                        
                        mMaxSlideTicks = CONTINUOUS_SLIDE_TICKS;
                        newIndex = BeginWeaponSelectScroll(currentIndex);
                    }
                }
            }

            return newIndex;
        }

        private void UpdateOpenClose(float elapsedFrames) {
            // Equal widths mean one item or none, so there is nothing to widen.
            if(mMinimumWidth == mMaximumWidth) {
                return;
            }
            switch (mState) {
                case THLinearItemSelectState.ITEM_SELECT_OPENING:
                    mOpenCloseTicks -= elapsedFrames;
                    if(mOpenCloseTicks <= 0.0f) {
                        //Snap to open
                        mCurrentWidth = mMaximumWidth;
                        mState = THLinearItemSelectState.ITEM_SELECT_OPEN;
                        mOpenCloseTicks = REMAIN_OPEN_TICKS;
                    } else {
                        //Lerp open
                        float progress = 1.0f - mOpenCloseTicks / OPEN_CLOSE_TICKS;
                        mCurrentWidth = MathHelper.Lerp(mMinimumWidth, mMaximumWidth, progress);
                    }
                    break;
                case THLinearItemSelectState.ITEM_SELECT_OPEN:
                    //Remain open
                    break;
            }
        }

        /// <summary>
        /// Scrolling runs before the open animation, and the returned index is what the caller
        /// should treat as selected.
        /// </summary>
        public override int Update(float elapsedFrames, int currentIndex) {
            if(mCurrentWidth == 0) {
                return currentIndex;
            }
            int newIndex = UpdateScroll(elapsedFrames, currentIndex);
            UpdateOpenClose(elapsedFrames);
            return newIndex;
        }

        public override void DrawItemSelectTexture(SpriteBatch spriteBatch, Effect effect) {
            if(mCurrentWidth == 0) {
                return;
            }
            THGame.mGraphics.SetRenderTarget(mRenderTarget);
            THGame.mGame.GraphicsDevice.Clear(Color.Transparent);
            // The effect is sized to the render target so the sprites draw in its own pixel space,
            // not the screen's.
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGraphics.SetEffectParameter(effect, "RenderTargetSize", new Vector2(mRenderTarget.Width, mRenderTarget.Height));
            THGraphics.SetEffectParameter(effect, "ViewportSize", new Vector2(mRenderTarget.Width, mRenderTarget.Height));

            // Opaque blending writes each sprite's texels straight over the transparent clear.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);

            for (int i = 0; i < mItemSelectSprites.Count; i++) {
                THSprite sp = mItemSelectSprites[i];
                sp.Draw(spriteBatch);
                //Draw quick select numbers
                Vector2 position = sp.GetPosition(); position.X += 4; position.Y -= 6;
                // Every quick-select slot whose saved name equals this item's record name draws
                // its badge, so an item bound to several slots stacks badges at the same spot.
                for(int j = 0; j < 10; j++) {
                    if(mItems[i].mItemRecord.mName == THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(j)) {
                        spriteBatch.Draw(mQuickSelect[j], position, Color.White);
                    }
                }
            }

            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch, Effect effect) {
            if(mCurrentWidth == 0) {
                return;
            }
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetUIViewport(effect);

            // With PointWrap, any part of the window that reaches past either end of the render
            // target samples wrapped texels.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
            
            // Example: the cursor at slot 2 (32) with width 48 gives a source x of 16, showing
            // slots 1 to 3. The screen x shifts left by the same 16, so the selected icon lands at
            // mX.
            RectangleF visibleRenderTargetRect = new Rectangle((int)mCurrentCursorPos, 0, (int)mCurrentWidth, ITEM_SELECT_HEIGHT);
            visibleRenderTargetRect.X -= (int)((mCurrentWidth - ITEM_ICON_WIDTH) * 0.5f);
            Vector2 drawPosition = new Vector2(mX, mY);
            drawPosition.X -= (int)((mCurrentWidth - ITEM_ICON_WIDTH) * 0.5f);
            spriteBatch.Draw(mRenderTarget, drawPosition, visibleRenderTargetRect, Color.White);

            spriteBatch.End();
        }


    }
}
