/*
 * Draws a nine-piece bordered window that rolls open and closed vertically around its centre.
 * mFinalBounds holds the full rectangle, while mBounds is the part drawn this frame. Update moves
 * through OPENING, a short PAUSE1, OPEN, CLOSING and CLOSED, growing or shrinking mBounds by
 * mRolloutRate pixels per frame; Open, Close and their Immediate forms only choose the state. Draw
 * lays down the stretched middle and side textures first, then the edges and corners, offset by
 * the parent's location when there is a parent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;


namespace WelveRex
{
    class THWindowFrame : THUIComponent
    {
        public static int MESSAGE_Y = 48;
        protected static int DEFAULT_WIDTH = 256;

        Texture2D mTopTexture;
        Texture2D mTopLeftTexture;
        Texture2D mTopRightTexture;
        Texture2D mLeftTexture;
        Texture2D mRightTexture;
        Texture2D mMiddleTexture;
        Texture2D mBottomTexture;
        Texture2D mBottomLeftTexture;
        Texture2D mBottomRightTexture;
        /// <summary>
        /// Pixels of height gained or lost per frame while rolling.
        /// </summary>
        private float mRolloutRate = ROLLOUT_RATE;

        private const float ROLLOUT_RATE = 12;

        /// <summary>
        /// Frames held in PAUSE1 after reaching full height before the state becomes OPEN.
        /// </summary>
        private static float PAUSE_FRAMES = 12;

        /// <summary>
        /// Full target rectangle; mBounds is animated toward or away from it.
        /// </summary>
        protected RectangleF mFinalBounds;

        protected Color mFrameColor;
        private THWindowFrameState mState = THWindowFrameState.OPEN;
        private float mFrameCount;
        /// <summary>
        /// Frames a full roll takes: a 96-pixel-high frame at rate 12 needs 8.
        /// </summary>
        private float mRolloutFrames;
        private float mPauseCount;
        /// <summary>
        /// Set only while Update runs in CLOSED, and cleared by Open and OpenImmediate.
        /// </summary>
        private bool mFinished;

        private bool mStartOpen = true;

        public THWindowFrame(ContentManager content, string frameSet, Rectangle bounds, bool startOpen = true)
            : base(bounds)
        {
            mStartOpen = startOpen;
            // Each piece is loaded by appending a suffix to the frame set name under the frames
            // folder, so every frame set needs all nine textures.
            mTopTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_Top");
            mTopLeftTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_TopLeft");
            mTopRightTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_TopRight");
            mLeftTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_Left");
            mRightTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_Right");
            mMiddleTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_Middle");
            mBottomTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_Bottom");
            mBottomLeftTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_BottomLeft");
            mBottomRightTexture = content.Load<Texture2D>("Art/Textures/UI/Frames/" + frameSet + "_BottomRight");

            mFrameColor = Color.White;

            mFinalBounds = bounds;
            mRolloutFrames = mFinalBounds.Height/mRolloutRate;

            mBounds = bounds;

            // A frame that starts closed is collapsed to zero height, so nothing shows until Open
            // rolls it out.
            if (startOpen == false)
            {
                mBounds.Height = 0;
                this.mState = THWindowFrameState.CLOSED;
            }
            else
            {
                this.mState = THWindowFrameState.OPEN;
            }
            mFrameCount = 0;
        }

        public RectangleF GetFinalBounds()
        {
            return mFinalBounds;
        }

        internal void SetFinalBounds(RectangleF bounds)
        {
            mFinalBounds = bounds;
            // Roll time is recomputed from the new height. A frame created closed collapses again,
            // so changing its bounds doesn't make it pop open.
            mRolloutFrames = mFinalBounds.Height/mRolloutRate;
            mBounds = bounds;
            if (mStartOpen == false)
            {
                mState = THWindowFrameState.CLOSED;
                mBounds.Height = 0;
                mFrameCount = 0;
            }
        }

        public float GetRolloutRate()
        {
            return this.mRolloutRate;
        }

        internal void SetRolloutRate(float rate)
        {
            this.mRolloutRate = rate;
            // Keeps the roll duration consistent with the new rate: height 96 at rate 24 now takes
            // 4 frames.
            this.mRolloutFrames = mFinalBounds.Height/mRolloutRate;
        }

        public override void SetPosition(Vector2 position)
        {
            // Moves both rectangles so the animation keeps rolling around the new position without
            // changing the current height.
            this.mFinalBounds.Location = position;
            this.mBounds.Location = position;
        }

        public int GetTopBorderWidth()
        {
            // Thickness of the top edge, taken from its texture height.
            return mTopTexture.Height;
        }

        public THWindowFrameState GetState()
        {
            return mState;
        }

        internal void Open(bool playSound)
        {
            // Ignored when already open, so the open sound isn't replayed; otherwise the frame
            // rolls out from its current height.
            if (mState != THWindowFrameState.OPEN)
            {
                mState = THWindowFrameState.OPENING;
                if (playSound) THGame.mGame.mAudio.mDialogOpenSound.Play();
                mFinished = false;
            }
        }

        internal void Close(bool playSound)
        {
            // Ignored when already closed; otherwise the frame shrinks from its current frame
            // count, so closing mid-roll reverses smoothly.
            if (mState != THWindowFrameState.CLOSED)
            {
                mState = THWindowFrameState.CLOSING;
                if (playSound) THGame.mGame.mAudio.mDialogCloseSound.Play();
            }
        }

        internal void OpenImmediate()
        {
            mState = THWindowFrameState.OPEN;
            mBounds = mFinalBounds;
            // Frame count is set to a full roll so a later Close shrinks from full height.
            mFrameCount = mRolloutFrames;
            mFinished = false;
        }

        internal void CloseImmediate()
        {
            mState = THWindowFrameState.CLOSED;
            mBounds.Height = 0;
            // Collapses the frame at once; Draw skips it in this state.
            mBounds.Y = mFinalBounds.Y - mFinalBounds.Height / 2;
            mFrameCount = 0;
        }

        public bool IsOpen()
        {
            return (mState == THWindowFrameState.OPEN || mState == THWindowFrameState.OPENING);
        }

        public bool IsFinished()
        {
            return mFinished;
        }

        public override void Update(float elapsedFrames)
        {
            switch (mState)
            {
                case THWindowFrameState.OPENING:
                    mFrameCount += elapsedFrames;
                    // Height grows with the frame count and stays centred on the final rectangle.
                    // With height 96 at rate 12, after 4 frames the frame is 48 pixels tall and
                    // starts 24 pixels below the final top.
                    mBounds.Height = (int)(mFrameCount * mRolloutRate);
                    mBounds.Y = mFinalBounds.Y + (mFinalBounds.Height - mBounds.Height) / 2;

                    // Snaps to the exact final rectangle, since a fractional elapsed time can make
                    // the last step overshoot.
                    if (mBounds.Height >= mFinalBounds.Height)
                    {
                        mBounds.Y = mFinalBounds.Y;
                        mBounds.Height = mFinalBounds.Height;
                        mState = THWindowFrameState.PAUSE1;
                    }
                    break;

                case THWindowFrameState.PAUSE1:
                    mPauseCount += elapsedFrames;
                    if (mPauseCount > PAUSE_FRAMES)
                    {
                        mState = THWindowFrameState.OPEN;
                    }
                    break;

                case THWindowFrameState.OPEN:
                    // Keeps the count at a full roll so CLOSING starts shrinking from the full
                    // height.
                    mFrameCount = mRolloutFrames;
                    break;

                case THWindowFrameState.CLOSING:
                    mFrameCount -= elapsedFrames;
                    // Mirror of opening: the count falls and the height shrinks toward the centre,
                    // truncated to whole pixels.
                    mBounds.Height = (int)(mFrameCount * mRolloutRate);
                    mBounds.Y = mFinalBounds.Y + (mFinalBounds.Height - mBounds.Height) / 2;

                    if (mBounds.Height <= 0)
                    {
                        mFrameCount = 0;
                        mBounds.Height = 0;

                        mBounds.Y = mFinalBounds.Y - mFinalBounds.Height / 2;
                        mState = THWindowFrameState.CLOSED;
                    }
                    break;

                case THWindowFrameState.CLOSED:
                    // Finished is reported only after at least one Update in this state.
                    mFinished = true;
                    mFrameCount = 0;
                    break;
            }
        }

        private void DrawBackground(SpriteBatch spriteBatch)
        {
            RectangleF drawableFrame = mBounds;

            // Bounds are relative to the parent, so the parent's location is added to get the
            // screen placement.
            if (mParent != null)
            {
                drawableFrame.Location = drawableFrame.Location + mParent.GetBounds().Location;
            }

            RectangleF bg = drawableFrame;
            // Space between the top and bottom edges. When the frame is still shorter than both
            // edges together, the middle and sides are skipped; for example, 12 pixels with
            // 8-pixel edges gives -4.
            bg.Height = drawableFrame.Height - (mTopTexture.Height + mBottomTexture.Height);
            if (bg.Height > 0.0f)
            {
                // The middle is inset by the side widths and the top height so it sits inside the
                // border.
                bg.X += mLeftTexture.Width;
                bg.Width = drawableFrame.Width - (mLeftTexture.Width + mRightTexture.Width);
                bg.Y += mTopTexture.Height;

                spriteBatch.Draw(mMiddleTexture, bg, mFrameColor);

                {
                    RectangleF fill = drawableFrame;
                    fill.Y = bg.Top;
                    fill.Width = mLeftTexture.Width;
                    fill.Height = bg.Height;
                    spriteBatch.Draw(mLeftTexture, fill, mFrameColor);
                }
                {
                    RectangleF fill = drawableFrame;
                    fill.Y = bg.Top;
                    fill.X = drawableFrame.Right - mRightTexture.Width;
                    fill.Width = mRightTexture.Width;
                    fill.Height = bg.Height;
                    spriteBatch.Draw(mRightTexture, fill, mFrameColor);
                }
            }
        }

        private void DrawBorders(SpriteBatch spriteBatch)
        {
            RectangleF drawableFrame = mBounds;

            if (mParent != null)
            {
                drawableFrame.Location = drawableFrame.Location + mParent.GetBounds().Location;
            }

            {
                // The bottom edge and corners are anchored to the frame's bottom, with their
                // height capped at the frame height, so during the roll they are squeezed rather
                // than drawn outside it.
                RectangleF topBorder = drawableFrame;
                topBorder.X += mBottomLeftTexture.Width;
                topBorder.Width = drawableFrame.Width - (mBottomLeftTexture.Width + mBottomRightTexture.Width);
                topBorder.Height = Math.Min((float)mBottomTexture.Height, drawableFrame.Height);
                topBorder.Y = drawableFrame.Bottom - topBorder.Height;
                spriteBatch.Draw(mBottomTexture, topBorder, mFrameColor);
            }
            {
                RectangleF fillArea = drawableFrame;
                fillArea.Width = mBottomLeftTexture.Width;
                fillArea.Height = Math.Min((float)mBottomLeftTexture.Height, drawableFrame.Height);
                fillArea.Y = drawableFrame.Bottom - fillArea.Height;
                spriteBatch.Draw(mBottomLeftTexture, fillArea, mFrameColor);
            }
            {
                RectangleF fillArea = drawableFrame;
                fillArea.X = drawableFrame.Right - mBottomRightTexture.Width;
                fillArea.Width = mBottomRightTexture.Width;
                fillArea.Height = Math.Min((float)mBottomRightTexture.Height, drawableFrame.Height);
                fillArea.Y = drawableFrame.Bottom - fillArea.Height;
                spriteBatch.Draw(mBottomRightTexture, fillArea, mFrameColor);
            }
          
            {
                // Top pieces are drawn after the bottom ones, so on very short frames they cover
                // them.
                RectangleF topBorder = drawableFrame;
                topBorder.X += mTopLeftTexture.Width;
                topBorder.Width = drawableFrame.Width - (mTopLeftTexture.Width + mTopRightTexture.Width);
                topBorder.Height = Math.Min((float)mTopTexture.Height, drawableFrame.Height);
                spriteBatch.Draw(mTopTexture, topBorder, mFrameColor);
            }
            {
                RectangleF fillArea = drawableFrame;
                fillArea.Width = mTopLeftTexture.Width;
                fillArea.Height = Math.Min((float)mTopLeftTexture.Height, drawableFrame.Height);
                spriteBatch.Draw(mTopLeftTexture, fillArea, mFrameColor);
            }
            {
                RectangleF fillArea = drawableFrame;
                fillArea.X = drawableFrame.Right - mTopRightTexture.Width;
                fillArea.Width = mTopRightTexture.Width;
                fillArea.Height = Math.Min((float)mTopRightTexture.Height, drawableFrame.Height);
                spriteBatch.Draw(mTopRightTexture, fillArea, mFrameColor);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn once fully closed; the background is drawn before the borders.
            if (mState != THWindowFrameState.CLOSED)
            {
                DrawBackground(spriteBatch);
                DrawBorders(spriteBatch);
            }
        }
    }
}
