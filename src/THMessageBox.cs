/*
 * Implements a modal message box: a paged text block shown with a teletype effect and, when option
 * flags are given, a row of OK/YES, NO and CANCEL choices with a cursor. A constructor stores the
 * text, flags, default choice and preferred bounds, and Initialize must then run to build and size
 * the layout before the box is opened. Each frame the caller calls UpdateLoop, which returns
 * CONTINUE until the window reports finished, then returns the recorded result. Jump and Fire go
 * through Advance, which first reveals the full text, then turns pages, then closes.
 */
namespace WelveRex
{
    /// <summary>
    /// Bit flags combined with | to choose which options a box offers and which one is selected
    /// first; a value of 0 means a prompt with no choices.
    /// </summary>
    internal static class THMessageBoxFlags
    {
        public static uint OK = 1 << 0,
            YES = 1 << 1,
            NO = 1 << 2,
            CANCEL = 1 << 3;
    }

    internal class THMessageBox : THWindow
    {
        protected static RectangleF DEFAULT_BOUNDS = new RectangleF(112, 48, 256, 36);
        protected static RectangleF CONFIRMATION_BOUNDS = new RectangleF(176, 48, 128, 36);

        public static int MARGIN_LEFT = 16;
        public static int MARGIN_RIGHT = 16;
        public static int MARGIN_TOP = 12;
        public static int MARGIN_BOTTOM = 16;
        public static int SPACING_Y = 8;
        public static int SPACING_X = 8;
        public static int OPTION_SPACING = 24;

        /// <summary>
        /// The short form uses the narrower confirmation bounds and centres the box on screen.
        /// </summary>
        public THMessageBox(string text, uint flags, uint defaultSelection, Microsoft.Xna.Framework.Content.ContentManager content)
            : this(text, flags, defaultSelection, content, CONFIRMATION_BOUNDS, true)
        { }

        public THMessageBox(string text, uint flags, uint defaultSelection, Microsoft.Xna.Framework.Content.ContentManager content, RectangleF bounds, bool center = true)
            : this(text, content)
        {
            mMessageBoxFlags = flags;
            mDefaultSelection = defaultSelection;
            mPreferredBounds = bounds;
            mDoCenter = center;

            // A cursor group exists only when at least one option flag is set; UpdateLoop and
            // Initialize check or rely on this.
            if (mMessageBoxFlags != 0)
            {
                mCursorGroup = new THSequentialCursorGroup(this);
            }
        }

        /// <summary>
        /// These initialisers also apply to boxes built with the text-only constructor: NO as
        /// default, the default bounds, and centring on.
        /// </summary>
        protected uint mDefaultSelection = THMessageBoxFlags.NO;
        protected RectangleF mPreferredBounds = DEFAULT_BOUNDS;

        protected bool mDoCenter = true;

        public THMessageBox(string text, Microsoft.Xna.Framework.Content.ContentManager content)
            : base(content, "FramePink", Microsoft.Xna.Framework.Rectangle.Empty, false)
        {
            mText = text;
        }

        /// <summary>
        /// Lays out the box using the bounds stored by the constructor.
        /// </summary>
        public virtual void Initialize()
        {
            Initialize(mPreferredBounds);
        }

        /// <summary>
        /// Call this one instead if you want to set size programmatically
        /// </summary>
        internal void Initialize(RectangleF preferredBounds)
        {
            if (mCursorGroup != null)
            {
                mCursorGroup.Initialize("CursorSprite");
            }

            RectangleF bounds = preferredBounds;

            int curY = MARGIN_TOP;
            // The text wrap width is the box width minus the left and right margins, so 128 - 32 =
            // 96 for the confirmation bounds.
            int wrapWidth = (int)bounds.Width - (MARGIN_LEFT + MARGIN_RIGHT);

            // Create and position the message text
            Microsoft.Xna.Framework.Vector2 messagePos = new Microsoft.Xna.Framework.Vector2(MARGIN_LEFT, curY);
            mTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), mText, messagePos, wrapWidth, true);
            AddComponent(mTextBlock);
            curY += (int)mTextBlock.GetBounds().Height;

            int curX = 0;
            // Options are first laid out left to right from x 0, with their widths summed and
            // OPTION_SPACING between them. If both OK and YES are set, only OK is used.
            if (mMessageBoxFlags != 0)
            {
                curY += SPACING_Y;

                // Create and position the affirmative option
                if ((mMessageBoxFlags & THMessageBoxFlags.OK) != 0)
                {
                    mYesOKTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MB_OK"), new Microsoft.Xna.Framework.Vector2(curX, curY), wrapWidth, false);
                    curX += (int)mYesOKTextBlock.GetBounds().Width;
                }
                else if ((mMessageBoxFlags & THMessageBoxFlags.YES) != 0)
                {
                    mYesOKTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MB_YES"), new Microsoft.Xna.Framework.Vector2(curX, curY), wrapWidth, false);
                    curX += (int)mYesOKTextBlock.GetBounds().Width;
                }

                if ((mMessageBoxFlags & THMessageBoxFlags.NO) != 0)
                {
                    curX += OPTION_SPACING;

                    // Create and position the negative option
                    mNoTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MB_NO"), new Microsoft.Xna.Framework.Vector2(curX, curY), wrapWidth, false);
                    curX += (int)mNoTextBlock.GetBounds().Width;
                }

                if ((mMessageBoxFlags & THMessageBoxFlags.CANCEL) != 0)
                {
                    curX += OPTION_SPACING;

                    mCancelTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MB_CANCEL"), new Microsoft.Xna.Framework.Vector2(curX, curY), wrapWidth, false);
                    curX += (int)mCancelTextBlock.GetBounds().Width;
                }
                int optionsWidth = curX;

                // The box grows when needed so that one OPTION_SPACING of room is left on each
                // side of the options, and the text is rewrapped to match. The options are then
                // shifted right by half the spare width. Example: YES 24 and NO 16 wide give 24 +
                // 24 + 16 = 64, width stays max(128, 112) = 128, and the shift is 32.
                bounds.Width = System.Math.Max(bounds.Width, optionsWidth + (OPTION_SPACING * 2));
                wrapWidth = (int)bounds.Width - (MARGIN_LEFT + MARGIN_RIGHT);
                mTextBlock.SetWrapWidth(wrapWidth);
                int halfDifferenceX = ((int)bounds.Width - optionsWidth) / 2;

                if (mYesOKTextBlock != null)
                {
                    Microsoft.Xna.Framework.Vector2 offset = mYesOKTextBlock.GetPosition();
                    offset.X += halfDifferenceX;
                    mYesOKTextBlock.SetPosition(offset);
                    mCursorGroup.AddStop(mYesOKTextBlock);

                    if ((mDefaultSelection & THMessageBoxFlags.YES) != 0 || (mDefaultSelection & THMessageBoxFlags.OK) != 0)
                    {
                        // Stops are added in the order OK/YES, NO, CANCEL, and the cursor is set
                        // to the newest stop when its flag is in mDefaultSelection; if several
                        // match, the last one wins.
                        mCursorGroup.SetCursorAtStop(mCursorGroup.NumStops() - 1);
                    }
                }

                if (mNoTextBlock != null)
                {
                    Microsoft.Xna.Framework.Vector2 offset = mNoTextBlock.GetPosition();
                    offset.X += halfDifferenceX;
                    mNoTextBlock.SetPosition(offset);
                    mCursorGroup.AddStop(mNoTextBlock);

                    if ((mDefaultSelection & THMessageBoxFlags.NO) != 0)
                    {
                        mCursorGroup.SetCursorAtStop(mCursorGroup.NumStops() - 1);
                    }
                }

                if (mCancelTextBlock != null)
                {
                    Microsoft.Xna.Framework.Vector2 offset = mCancelTextBlock.GetPosition();
                    offset.X += halfDifferenceX;
                    mCancelTextBlock.SetPosition(offset);
                    mCursorGroup.AddStop(mCancelTextBlock);

                    if ((mDefaultSelection & THMessageBoxFlags.CANCEL) != 0)
                    {
                        mCursorGroup.SetCursorAtStop(mCursorGroup.NumStops() - 1);
                    }
                }

                curY += THGame.mGame.GetMediumFont().GetLineHeight();
            }
            else
            {
                // A box without options shows the prompt cursor on its text instead.
                mTextBlock.SetUsePromptCursor(true);
            }

            // Bottom margin
            curY += MARGIN_BOTTOM;
            // The height is the sum of the vertical layout: the top margin, the text height and,
            // when there are options, the spacing plus one option line, then the bottom margin.
            bounds.Height = curY;

            // Center us on the screen
            if (mDoCenter)
            {
                // Centring assumes a 480 by 270 screen; for example, a 128-wide box gets x = (480
                // - 128) / 2 = 176.
                int y = (270 - (int)bounds.Height) / 2;
                int x = (480 - (int)bounds.Width) / 2;
                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(x, y);
                bounds.SetPosition(pos);
            }

            mWindowFrame.SetFinalBounds(bounds);
            mBounds = bounds;
        }

        public THTextBlock GetTextBlock()
        {
            return mTextBlock;
        }

        internal void SkipTeletype()
        {
            mTextBlock.SkipTeletype();
        }

        /// <summary>
        /// One press first finishes the opening and the teletype, a later press turns to the next
        /// page, and a press on the last page closes the box. A close without a chosen option
        /// records CLOSED.
        /// </summary>
        public virtual void Advance()
        {
            if (!mTextBlock.TeletypeFinished())
            {
                mWindowFrame.OpenImmediate();
                mTextBlock.SkipTeletype();
            }
            else
            {
                int iNextPage = mTextBlock.GetPage() + 1;
                if (iNextPage < mTextBlock.GetPageCount())
                {
                    mTextBlock.SetPage(iNextPage);
                    mTextBlock.StartTeletype();
                }
                else
                {
                    if ((int)mResult == 0)
                    {
                        mResult = THMessageboxResult.CLOSED;
                    }
                    Close();
                }
            }
        }

        /// <summary>
        /// The result is returned only after the window reports finished on a later frame, so a
        /// caller keeps getting CONTINUE while the box is still closing.
        /// </summary>
        public THMessageboxResult UpdateLoop(float elapsedFrames)
        {
            Update(elapsedFrames);
            if (IsFinished())
            {
                return mResult;
            }

            if (mCursorGroup != null)
            {
                mCursorGroup.Update(elapsedFrames);
            }

            // Jump records the option under the cursor before calling Advance, so a press made
            // while the text is still typing records a choice but only reveals the text. Fire
            // always records CANCEL.
            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
            {
                if (mMessageBoxFlags != 0)
                {
                    if (mCursorGroup.GetCurrentStop() == mYesOKTextBlock)
                    {
                        mResult = THMessageboxResult.OK;
                    }
                    else if (mCursorGroup.GetCurrentStop() == mNoTextBlock)
                    {
                        mResult = THMessageboxResult.NO;
                    }
                    else if (mCursorGroup.GetCurrentStop() == mCancelTextBlock)
                    {
                        mResult = THMessageboxResult.CANCEL;
                    }
                }

                Advance();
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
            {
                mResult = THMessageboxResult.CANCEL;
                Advance();
            }

            return THMessageboxResult.CONTINUE;
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);

            // The teletype starts only after the frame has fully opened, and only once.
            if ((mWindowFrame.GetState() == THWindowFrameState.OPEN) && (!mTextBlock.TeletypeStarted()))
            {
                mTextBlock.StartTeletype();
            }
        }

        string mText;

        protected THTextBlock mTextBlock;
        protected THTextBlock mYesOKTextBlock;
        protected THTextBlock mNoTextBlock;
        protected THTextBlock mCancelTextBlock;
        protected THMessageboxResult mResult;
        protected uint mMessageBoxFlags;

        /// <summary>
        /// Null when the box was created with no option flags.
        /// </summary>
        public THSequentialCursorGroup mCursorGroup;
    }
}
