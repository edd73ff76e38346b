/*
 * Lays out a string as wrapped lines, splits them into pages, and draws one page at a time. It can
 * reveal a page character by character with a periodic blip sound, and can blink a small square
 * cursor once the page is complete. SetText is the hub: it wraps the text, derives lines per page,
 * page count and bounds, then calls SetPage, which picks that page's line range and character
 * total. The wrap-width, height-limit and spacing setters all rerun SetText. Update advances the
 * revealed character count from accumulated frames, and Draw hands that count and the line range
 * to the font, drawing black shadow or outline copies first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THTextBlock : THUIRenderableComponent
    {
        /// <summary>
        /// Taken from the font's premultiplied flag in SetFont; THWindow reads it through
        /// UsesCustomDraw to decide whether this block draws in its own batch via CustomDraw.
        /// </summary>
        private bool mUsesCustomDraw;
        private String mText;
        private List<String> mLines;

        private THFont mFont;
        private bool mTeletype;
        private bool mTeletypeStarted;
        private float mFrameCount;

        private float mFramesPerCharacter = 1;
        private int mCharsPerSoundBlip = 4;
        /// <summary>
        /// Characters of the current page revealed so far, from 0 up to mTotalCharsInPage; the two
        /// being equal is what TeletypeFinished reports.
        /// </summary>
        private int mCharsDisplayed;
        private int mTotalCharsInPage;
        private bool mPlayTeletypeSound = true;
        private bool mUsePromptCursor;

        private THTextAlignment mAlignment;
        private float mSpacing = 1.0f;
        private int mWrapWidth;
        private int mLinesPerPage;
        private int mCurrentPage;
        private int mStartingLine;
        private int mEndingLine;
        private int mNumPages;

        private THTextEffectsEnum mTextEffects;
        private float mEffectOffset = 1.0f;
        /// <summary>
        /// Pixel height limit for one page; at this default the division in SetText yields more
        /// lines than any text has, so all lines fall on one page.
        /// </summary>
        private int mMaxHeight = Int32.MaxValue;

        public THTextBlock(THFont font, String text, Vector2 position, int wrapWidth, bool teletype = false)
            : base(position)
        {
            // The font must be in place before SetText, which wraps and measures with it;
            // mTeletype must also be set first so SetPage starts the page hidden instead of fully
            // shown.
            SetFont(font);
            mFont = font;
            mWrapWidth = wrapWidth;
            mTeletype = teletype;
            SetText(text);
        }

        internal void SetFont(THFont font)
        {
            mFont = font;
            mUsesCustomDraw = font.IsPremultiplied();
        }

        internal THFont GetFont()
        {
            return mFont;
        }

        public override Boolean UsesCustomDraw()
        {
            return mUsesCustomDraw;
        }

        public override String GetText()
        {
            return mText;
        }

        public override void SetText(String text)
        {
            mText = text;


            int maxLength = 0;
            int height = 0;
            mTotalCharsInPage = 0;

            mLines = mFont.WrapText(text, mWrapWidth);

            // Lines per page is the height limit divided by the truncated spaced line height: with
            // mMaxHeight 100, line height 8 and spacing 1.5 the divisor is 12, giving 8 lines.
            mLinesPerPage = mMaxHeight / (int)(mFont.GetLineHeight() * mSpacing);

            mLinesPerPage = Math.Min(mLinesPerPage, mLines.Count);
            // Continuing the example with 20 wrapped lines gives Ceiling(20 / 8) = 3 pages.
            mNumPages = (int)Math.Ceiling((float)mLines.Count / (float)mLinesPerPage);

            // Height covers one page, not the whole text; in the example 8 * 8 = 64, spaced to 96,
            // which stays under the 100 limit.
            height = mLinesPerPage * mFont.GetLineHeight();

            // The page index survives the re-layout, so new text keeps the current page number
            // and, with teletype on, restarts its reveal.
            SetPage(mCurrentPage);

            foreach (String line in mLines)
            {
                int lineWidth = (int)mFont.MeasureWidth(line);
                if (lineWidth > maxLength)
                {
                    maxLength = lineWidth;
                }
            }

            height = (int)(height * mSpacing);

            height = Math.Min(height, mMaxHeight);

            // Width is the widest wrapped line as measured, which can be less than the wrap width.
            mBounds.Width = maxLength;
            mBounds.Height = height;
        }

        internal void SetWrapWidth(int wrapWidth)
        {
            mWrapWidth = wrapWidth;
            SetText(mText);
        }

        internal void SetMaxHeight(int maxHeight)
        {
            mMaxHeight = maxHeight;
            SetText(mText);
        }

        internal void SetTextEffects(THTextEffectsEnum newEffects)
        {
            mTextEffects = newEffects;
        }

        internal void SetEffectOffset(float offset)
        {
            mEffectOffset = offset;
        }

        public int GetPageCount()
        {
            return mNumPages;
        }

        public int GetPage()
        {
            return mCurrentPage;
        }

        internal void SetPage(int page)
        {
            mCurrentPage = page;
            mStartingLine = page * mLinesPerPage;
            mEndingLine = mStartingLine + mLinesPerPage;
            mEndingLine = Math.Min(mEndingLine, mLines.Count);

            mTotalCharsInPage = 0;
            for (int i = mStartingLine; i < mEndingLine; i++)
            {
                mTotalCharsInPage += mLines[i].Length;
            }

            // With teletype on, the page starts empty and waits for StartTeletype; otherwise it is
            // shown whole at once.
            if (mTeletype)
            {
                mFrameCount = 0;
                mCharsDisplayed = 0;
                mTeletypeStarted = false;
            }
            else
            {
                mCharsDisplayed = mTotalCharsInPage;
            }
        }

        internal void SetAlignment(THTextAlignment alignment)
        {
            mAlignment = alignment;
        }

        internal void SetFramesPerCharacter(float value)
        {
            mFramesPerCharacter = value;
        }

        internal void SetCharsPerSoundBlip(int value)
        {
            mCharsPerSoundBlip = value;
        }

        internal void SetSpacing(float spacing)
        {
            mSpacing = spacing;
            SetText(mText);
        }

        internal void SetPlayTeletypeSound(bool onoff)
        {
            mPlayTeletypeSound = onoff;
        }

        internal void SetUsePromptCursor(bool onoff)
        {
            mUsePromptCursor = onoff;
        }

        internal void StartTeletype()
        {
            mFrameCount = 0;
            mCharsDisplayed = 0;
            mTeletypeStarted = true;
        }

        public Boolean TeletypeStarted()
        {
            return mTeletypeStarted;
        }

        public Boolean TeletypeFinished()
        {
            return mCharsDisplayed == mTotalCharsInPage;
        }

        /// <summary>
        /// Shows the whole page and marks the reveal as started, so TeletypeStarted and
        /// TeletypeFinished both report true.
        /// </summary>
        internal void SkipTeletype()
        {
            mCharsDisplayed = mTotalCharsInPage;
            mTeletypeStarted = true;
        }

        public override void Update(float elapsedFrames)
        {
            if (mTeletypeStarted && mCharsDisplayed < mTotalCharsInPage)
            {
                int oldCharsDisplayed;
                mFrameCount += elapsedFrames;
                oldCharsDisplayed = mCharsDisplayed;
                // Characters shown are accumulated frames divided by frames per character,
                // truncated and capped at the page total: at 1.5 frames per character, 10 frames
                // show 6.
                mCharsDisplayed = (int)Math.Min(mTotalCharsInPage, (int)(mFrameCount / mFramesPerCharacter));
                // A blip plays when the count crosses a multiple of mCharsPerSoundBlip: with 4,
                // going from 3 to 5 characters moves 3 / 4 = 0 to 5 / 4 = 1; crossing several
                // multiples in one update still plays one blip.
                if (mPlayTeletypeSound && mCharsDisplayed / mCharsPerSoundBlip > oldCharsDisplayed /
                    mCharsPerSoundBlip)
                {
                    THGame.mGame.mAudio.mTeletypeBlipSound.Play();
                }
            }
        }

        public override void CustomDraw(SpriteBatch spriteBatch, RasterizerState rasterizerState)
        {
            // Opens its own batch with AlphaBlend, which matches the premultiplied fonts that make
            // UsesCustomDraw true, then reuses Draw inside it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone);
            Draw(spriteBatch);
            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = mBounds.Location;
            Color color;

            if (mParent != null)
            {
                pos += mParent.GetBounds().Location;
            }

            if (mVisible)
            {
                color = mColor;
                if (!mEnabled)
                {
                    // Disabled text halves each colour channel by a right shift, so 200 becomes
                    // 100; alpha is then set from mAlpha, so 0.5 gives 127.
                    color.R = (byte)(color.R >> 1);
                    color.G = (byte)(color.G >> 1);
                    color.B = (byte)(color.B >> 1);
                }

                color.A = (byte)(255 * mAlpha);

                // Black effect copies are drawn before the main text so it sits on top: a shadow
                // is one copy shifted down-right by mEffectOffset, an outline two copies shifted
                // up-left and down-right.
                switch (mTextEffects)
                {
                    case THTextEffectsEnum.SHADOWED:
                        mFont.DrawLines(spriteBatch, mLines, mStartingLine, mEndingLine,
                            pos + new Vector2(mEffectOffset, mEffectOffset), mWrapWidth, mCharsDisplayed,
                            mSpacing, mAlignment, Color.Black);
                        break;
                    case THTextEffectsEnum.OUTLINE:
                        mFont.DrawLines(spriteBatch, mLines, mStartingLine, mEndingLine,
                            pos + new Vector2(-mEffectOffset, -mEffectOffset), mWrapWidth,
                            mCharsDisplayed, mSpacing, mAlignment, Color.Black);
                        mFont.DrawLines(spriteBatch, mLines, mStartingLine, mEndingLine,
                            pos + new Vector2(mEffectOffset, mEffectOffset), mWrapWidth, mCharsDisplayed,
                            mSpacing, mAlignment, Color.Black);
                        break;
                }

                mFont.DrawLines(spriteBatch, mLines, mStartingLine, mEndingLine, pos, mWrapWidth,
                    mCharsDisplayed, mSpacing, mAlignment, color);

                // The cursor shows only on a fully revealed page and blinks, drawn while the logic
                // frame count modulo 45 is below 23, that is 23 of every 45 frames.
                if (mUsePromptCursor && mCharsDisplayed == mTotalCharsInPage && mLines.Count > 0 &&
                    THGame.mGame.GetTotalLogicFrames() % 45 < 23)
                {
                    Rectangle rectangle;
                    rectangle.Width = 4;
                    rectangle.Height = 4;

                    int spacedLineHeight = (int)(mSpacing * mFont.GetLineHeight());

                    String lastLine = mLines[mEndingLine - 1];
                    int lastLineWidth = (int)mFont.MeasureWidth(lastLine);


                    int linesOnCurPage = mEndingLine - mStartingLine;

                    // The cursor sits on the page's last line, (lines on page - 1) spaced line
                    // heights below the top, then 3 pixels lower.
                    rectangle.Y = (int)pos.Y + (linesOnCurPage - 1) * spacedLineHeight;


                    // With wrap width 200 and a 100-pixel last line, centre alignment gives 100 +
                    // 50 = 150, left gives 100, and any other alignment puts the cursor at the
                    // wrap width.
                    if (mAlignment == THTextAlignment.Center)
                    {
                        rectangle.X = (int)pos.X + (lastLineWidth + (mWrapWidth - lastLineWidth) / 2);
                    }
                    else if (mAlignment == THTextAlignment.Left)
                    {
                        rectangle.X = (int)pos.X + lastLineWidth;
                    }
                    else
                    {
                        rectangle.X = (int)pos.X + mWrapWidth;
                    }

                    rectangle.Y += 3;

                    spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), rectangle, color);
                }
            }
        }
    }
}
