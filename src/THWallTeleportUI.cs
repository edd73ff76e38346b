/*
 * Shows a short stack of coordinate readouts and a result word at a fixed screen spot while a wall
 * teleport charges. Show records three coordinates from the trace's position, and each line is
 * drawn once the charge passes its threshold. OnSuccess or OnFailure supplies the final word.
 * StartHide keeps everything on screen for a set number of ticks before Update switches the state
 * to hidden, after which Draw returns at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THWallTeleportUI
    {
        private enum THWallTeleportUIState
        {
            HIDDEN,
            HIDING,
            SHOWN
        }

        /// <summary>
        /// Starts as HIDDEN, the enum's first value, so nothing is drawn before Show.
        /// </summary>
        THWallTeleportUIState mState;
        private THHUD mHUD;
        private ContentManager mContent;
        private THFont mFont;
        private String mPos1String;
        private String mPos2String;
        private String mPos3String;
        private String mResultString;
        private float mTotalFrames;
        /// <summary>
        /// Highest charge fraction seen since Show; taking the maximum keeps lines already drawn
        /// from vanishing if the charge drops.
        /// </summary>
        private float mProgress;

        private const float REMAIN_SHOWN_TICKS = 60;
        private float mRemainShownTicks;

        public THWallTeleportUI(ContentManager content, THHUD hud)
        {
            mHUD = hud;
            mContent = content;
            mFont = THGame.mGame.GetPrimordialCodeFont8x8();
            mProgress = 0;
        }

        internal void Show()
        {
            mState = THWallTeleportUIState.SHOWN;
            mProgress = 0;
            Vector2 pos = THGame.GetGameplay().GetTrace().GetPosition();
            // Pixel coordinates are cast to int and divided by 16; the readouts are four-digit
            // hex, so position 4800 gives 300, formatted as 012C.
            int posX = (int)pos.X / 16;
            int posY = (int)pos.Y / 16;
            mPos1String = String.Format("{0:X4}:{1:X4}", posX, posY);
            // The other two readouts lie two steps left and right on the same row.
            mPos2String = String.Format("{0:X4}:{1:X4}", posX - 2, posY);
            mPos3String = String.Format("{0:X4}:{1:X4}", posX + 2, posY);
            mResultString = "";
        }

        internal void OnSuccess()
        {
            mResultString = "kanu";
        }

        internal void OnFailure()
        {
            mResultString = "sarat";
        }

        internal void StartHide()
        {
            // Only a shown UI starts hiding, so repeated calls do not restart the 60-tick
            // countdown.
            if (mState == THWallTeleportUIState.SHOWN)
            {
                mState = THWallTeleportUIState.HIDING;
                mRemainShownTicks = REMAIN_SHOWN_TICKS;
            }
        }

        private void UpdateShowHide(float elapsedFrames)
        {
            switch (mState)
            {
                case THWallTeleportUIState.HIDING:
                    mRemainShownTicks -= elapsedFrames;
                    if (mRemainShownTicks <= 0)
                    {
                        mRemainShownTicks = 0;
                        mState = THWallTeleportUIState.HIDDEN;
                    }
                    break;
            }
        }

        internal void Update(float elapsedFrames)
        {
            UpdateShowHide(elapsedFrames);
            THGame.mGame.mAudio.GetBeatCount();

            if (mState != THWallTeleportUIState.HIDDEN)
            {
                mTotalFrames += elapsedFrames;
            }
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            if (mState == THWallTeleportUIState.HIDDEN)
            {
                return;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone);
            Color color = Color.White;
            mProgress = Math.Max(THGame.GetGameplay().GetTrace().GetWallTeleportChargePercent(), mProgress);

            if (mProgress > 0)
            {
                // Each line is right-aligned at 8 pixels per character: a nine-character readout
                // starts at 480 - 72 - 16 = 392, and each row is 8 pixels below the last.
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos1String, new Vector2(480 - mPos1String.Length * 8 - 16, 56), color);
            }

            if (mProgress > 0.33f)
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos2String, new Vector2(480 - mPos2String.Length * 8 - 16, 64), color);
            }

            if (mProgress > 0.66f)
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos3String, new Vector2(480 - mPos3String.Length * 8 - 16, 72), color);
            }

            // The result word needs full charge and a word from OnSuccess or OnFailure, since Show
            // clears it.
            if (mProgress >= 1 && !String.IsNullOrEmpty(mResultString))
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mResultString, new Vector2(480 - mResultString.Length * 8 - 16, 80), color);
            }
            spriteBatch.End();
        }
    }
}
