/*
 * Plays the end of the demo as a sequence of steps: a wait, a fade of the screen and music to
 * black, a thank-you message shown while gameplay is paused, a second fade once the message
 * closes, and then a scheduled switch to the final score state. Update handles only the current
 * step on each call, and it returns false when the sequence is finished. Draw layers a black
 * overlay whose opacity follows mBrightness, then draws the message box. The constructor builds
 * the message box and pauses the hero's input before Initialize runs. AddToFactory registers
 * Create under the name "DemoEndState".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Tharsis.Core;
using log4net;

namespace WelveRex
{
    [THFactory(typeof(THDemoEndState))]
    class THDemoEndState : THGameState
    {
        /// <summary>
        /// The steps run in the order they are declared, and each one hands over to the next by
        /// setting mSubState.
        /// </summary>
        private enum THDemoEndSubState
        {
            WAIT_FOR_BOSS_TO_EXPLODE,
            FADE_OUT1,
            DISPLAY_MESSAGE,
            FADE_OUT2,
            LOAD_NEXT
        }

        private const float FADE_OUT_DURATION = 120.0f;
        /// <summary>
        /// With zero, the wait step subtracts elapsedFrames from 0 and gets a value of 0 or less,
        /// so it ends on the first Update.
        /// </summary>
        private const float BOSS_EXPLODE_DURATION = 0.0f; // no pause

        static public void AddToFactory()
        {
            THGameStateFactory.AddDelegate("DemoEndState", Create);
        }
        public static THGameState Create(ContentManager content)
        {
            return new THDemoEndState();
        }

        private THDemoEndSubState mSubState;
        public float mFadeDuration = 30.0f;
        private float mFrameCount;
        private float mTotalElapsedFrames;
        public float mBrightness = 1.0f;
        private THMessageBox mMessageBox;

        public THDemoEndState()
        {
            THGame.GetGameplay().GetHero().SetInputPaused(true);

            string messageText = THGame.mGame.GetText().GetText("THANK_YOU");
            this.mMessageBox = new THMessageBox(messageText, THGame.mGame.mContent);
            this.mMessageBox.Initialize();
            this.mMessageBox.GetTextBlock().SetFramesPerCharacter(3);
            this.mMessageBox.GetTextBlock().SetCharsPerSoundBlip(2);
        }

        public override void Initialize()
        {
            THSettingsData settings = THGame.mGame.GetSettingsData();
            // Copies the current save's effective frame count into the settings before the
            // sequence starts.
            settings.mLastEffectiveTimeFrames = THGame.mGame.GetCurrentSave().mEffectiveFrames;

            this.mSubState = THDemoEndSubState.WAIT_FOR_BOSS_TO_EXPLODE;
            this.mFrameCount = BOSS_EXPLODE_DURATION;

            base.Initialize();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mTotalElapsedFrames += elapsedFrames;

            switch (mSubState)
            {
                case THDemoEndSubState.WAIT_FOR_BOSS_TO_EXPLODE:
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        // The count is reset because FADE_OUT1 counts upward from zero.
                        mFrameCount = 0.0f;
                        mSubState = THDemoEndSubState.FADE_OUT1;
                    }
                    break;

                case THDemoEndSubState.FADE_OUT1:
                    mFrameCount += elapsedFrames;
                    // For example, at 60 of 120 frames p is 0.5, so brightness and music volume
                    // are both 0.5.
                    if (mFrameCount < FADE_OUT_DURATION)
                    {
                        float p = mFrameCount / FADE_OUT_DURATION;
                        mBrightness = 1.0f - p;
                        THGame.mGame.mAudio.SetMusicVolume(mBrightness);
                    }
                    else
                    {
                        mBrightness = 0.0f;
                        THGame.mGame.mAudio.SetMusicVolume(0.0f);

                        // Stop music (otherwise it gets stuck looping so the UZI song won't
                        // play the fanfare).
                        THGame.mGame.mAudio.StopSong();

                        // Pause gameplay during the message
                        THGame.mGame.SetGameplayPaused(true);

                        mMessageBox.Open(true);
                        mSubState = THDemoEndSubState.DISPLAY_MESSAGE;
                    }
                    break;

                case THDemoEndSubState.DISPLAY_MESSAGE:
                    // Any result other than CONTINUE means the player has closed the message, and
                    // ends the message step.
                    THMessageboxResult res = mMessageBox.UpdateLoop(elapsedFrames);
                    if (res != THMessageboxResult.CONTINUE)
                    {
                        // The count is reset so the second fade also counts up from zero.
                        mFrameCount = 0.0f;
                        mSubState = THDemoEndSubState.FADE_OUT2;
                    }
                    break;

                case THDemoEndSubState.FADE_OUT2:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < FADE_OUT_DURATION)
                    {
                        // This fade drives the graphics screen brightness, not mBrightness, which
                        // stays at 0 from the first fade so the overlay stays fully black. For
                        // example, at 30 frames p is 0.75.
                        float p = 1.0f - mFrameCount / FADE_OUT_DURATION;
                        THGame.mGraphics.SetScreenBrightness(p);
                        THGame.mGame.mAudio.SetMusicVolume(p);
                    }
                    else
                    {
                        THGame.mGraphics.SetScreenBrightness(0.0f);
                        THGame.mGame.mAudio.SetMusicVolume(0.0f);
                        // The render target scale and camera screen scale are set back to 1 before
                        // the next state takes over.
                        THGame.mGraphics.SetRenderTargetScale(1.0f);
                        THGame.GetGameplay().mCamera.SetScreenScale(1.0f);
                        mSubState = THDemoEndSubState.LOAD_NEXT;
                    }
                    break;

                case THDemoEndSubState.LOAD_NEXT:
                    // This step runs on the Update after the second fade ends. Gameplay is
                    // unpaused here, and returning false ends this state.
                    THGame.GetGameplay().ScheduleShutdown(new THFinalScoreState(THGame.mGraphics.GetDeviceManager(),
                                                                                THGame.mGame.mContent,
                                                                                THGame.mGame.GetCurrentSave()));
                    THGame.mGame.SetGameplayPaused(false);
                    return false;
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            Rectangle bounds = THGame.mGraphics.GetDefaultBounds();

            // The overlay is skipped at full brightness. Lerping from Black to Transparent makes
            // it fully opaque at 0 and about half transparent at 0.5.
            if (mBrightness < 1.0f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred,
                                    BlendState.NonPremultiplied,
                                    SamplerState.PointClamp,
                                    DepthStencilState.None,
                                    RasterizerState.CullNone);
                Color color = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), bounds, color);
                spriteBatch.End();
            }

            // The message box is drawn after the overlay, so it stays visible on top of the black
            // screen.
            this.mMessageBox.Draw(spriteBatch);

            THCamera camera = THGame.GetGameplay().GetCamera();

            return (base.Draw(spriteBatch));
        }
    }
}
