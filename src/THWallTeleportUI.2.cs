/*
 * Shows a small right-aligned text readout for a wall teleport. Three coordinate strings derived
 * from the player's position are revealed one by one as the teleport charges, followed by a result
 * line. Show fills the strings and resets progress, OnSuccess or OnFailure picks the result text,
 * and StartHide keeps everything on screen for 60 more frames before Update marks it hidden. Draw
 * uses the highest charge seen since Show, so lines never disappear as the charge drops.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;


namespace WelveRex
{
    class THWallTeleportUI
    {
        /// <summary>
        /// mState starts as HIDDEN because that is the enum's zero value and the constructor never
        /// sets it.
        /// </summary>
        private enum THWallTeleportUIState
        {
            HIDDEN = 0,
            HIDING,
            SHOWN
        }


        THWallTeleportUIState mState;
        THHUD mHUD;
        /// <summary>
        /// Number of frames the readout stays drawn after StartHide.
        /// </summary>
        private const float REMAIN_SHOWN_TICKS = 60;

        float mRemainShownTicks;

        ContentManager mContent;
        THFont mFont;

        string mPos1String;
        string mPos2String;
        string mPos3String;
        string mResultString;

        float mTotalFrames;
        float mProgress;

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
            // Converts the position to 16-pixel tiles, then formats each value as four hex digits.
            // At (100.7, 50) the tile is 6:3, giving "0006:0003"; the other two lines are two
            // tiles left and right, "0004:0003" and "0008:0003". Negative tiles print as eight hex
            // digits.
            int x1 = (int)pos.X / 16;
            int y1 = (int)pos.Y / 16;
            mPos1String = string.Format("{0:X4}:{1:X4}", x1, y1);
            mPos2String = string.Format("{0:X4}:{1:X4}", x1 - 2, y1);
            mPos3String = string.Format("{0:X4}:{1:X4}", x1 + 2, y1);
            // An empty result suppresses the last line until OnSuccess or OnFailure runs.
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
            // Only a shown readout starts hiding, so repeated calls don't restart the 60-frame
            // countdown.
            if (mState == THWallTeleportUIState.SHOWN)
            {
                mState = THWallTeleportUIState.HIDING;
                mRemainShownTicks = THWallTeleportUI.REMAIN_SHOWN_TICKS;
            }
        }

        private void UpdateShowHide(float elapsedFrames)
        {
            switch (mState)
            {
                case THWallTeleportUIState.HIDING:
                    mRemainShownTicks -= elapsedFrames;
                    // The countdown is clamped at zero when it runs out, and the state becomes
                    // HIDDEN.
                    if (mRemainShownTicks <= 0)
                    {
                        mRemainShownTicks = 0;
                        mState = THWallTeleportUIState.HIDDEN;
                    }
                    break;
                default:
                    break;
            }
        }

        internal void Update(float elapsedFrames)
        {
            UpdateShowHide(elapsedFrames);

            int ticks = (int)THGame.mGame.mAudio.GetBeatCount();

            if(mState != THWallTeleportUIState.HIDDEN)
            {
                // Frames are accumulated only while the readout is shown or hiding.
                mTotalFrames += elapsedFrames;
            }
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            if (mState == THWallTeleportUIState.HIDDEN)
            {
                return;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            Color c = Color.White;

            // Taking the max with the stored value keeps progress from falling until the next Show
            // resets it to 0.
            mProgress = Math.Max(THGame.GetGameplay().GetTrace().GetWallTeleportChargePercent(), mProgress);

            if (mProgress > 0)
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos1String, new Vector2(480 - mPos1String.Length * 8 - 16, 56), c);
            }
            // Later lines appear past one third, past two thirds, and at full charge once a result
            // exists.
            if(mProgress > 0.33f)
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos2String, new Vector2(480 - mPos2String.Length * 8 - 16, 64), c);
            }
            if (mProgress > 0.66f)
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mPos3String, new Vector2(480 - mPos3String.Length * 8 - 16, 72), c);
            }
            if(mProgress >= 1 && !string.IsNullOrEmpty(mResultString))
            {
                mHUD.DrawShadowedString(spriteBatch, mFont, mResultString, new Vector2(480 - mResultString.Length * 8 - 16, 80), c);
            }

            spriteBatch.End();
        }
    }
}
