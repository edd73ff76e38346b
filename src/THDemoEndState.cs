/*
 * Runs the end-of-demo sequence as a game state: it fades the scene and music out, shows a
 * thank-you message box, then fades the screen out and schedules a shutdown into the final score
 * state. The constructor pauses the hero's input and builds the message box, and Initialize
 * records the save's effective frames and resets the sub-state. Update then walks the sub-states
 * in order until LOAD_NEXT returns false. Draw lays a black overlay by mBrightness and then draws
 * the message box on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
    //////////////////////////////////////////////////////////////////////
    [THFactory(typeof(THDemoEndState))]
    class THDemoEndState : THGameState {
        //////////////////////////////////////////////////////////////////////
        public static void AddToFactory() {
            // Registers Create under "DemoEndState" so the factory can build this state by name.
            THGameStateFactory.AddDelegate("DemoEndState", new THGameStateCreationDelegate(Create));
        }

        //////////////////////////////////////////////////////////////////////
        public static THGameState Create(ContentManager content) {
            return new THDemoEndState();
        }

        //////////////////////////////////////////////////////////////////////
        enum THDemoEndSubState {
            /// <summary>
            /// These run in this order, and each Update handles one sub-state.
            /// </summary>
            WAIT_FOR_BOSS_TO_EXPLODE,
            FADE_OUT1,            
            DISPLAY_MESSAGE,
            FADE_OUT2,
            LOAD_NEXT
        };

        /// <summary>
        /// Both fade-outs take 120 frames.
        /// </summary>
        private const float FADE_OUT_DURATION = 120f;
        private const float BOSS_EXPLODE_DURATION = 0f;

        //////////////////////////////////////////////////////////////////////
        private THDemoEndSubState mSubState;
        private float mFrameCount;
        private float mTotalElapsedFrames;

        private THMessageBox mMessageBox;

        public float mFadeDuration = 30f;
        public float mBrightness = 1.0f;

        //////////////////////////////////////////////////////////////////////
        public THDemoEndState() {
            // Input is paused as soon as the state is built, before Initialize runs.
            THGame.GetGameplay().GetHero().SetInputPaused(true);            

            string text = THGame.mGame.GetText().GetText("THANK_YOU");
            mMessageBox = new THMessageBox(text, THGame.mGame.mContent);
            mMessageBox.Initialize();
            // Sets the typing rate to 3 frames per character and one sound blip per 2 characters.
            mMessageBox.GetTextBlock().SetFramesPerCharacter(3);
            mMessageBox.GetTextBlock().SetCharsPerSoundBlip(2);
        }

        //////////////////////////////////////////////////////////////////////
        public override void Initialize() {
            // Copies the save's effective frame count into the settings data before the sequence
            // starts.
            THGame.mGame.GetSettingsData().mLastEffectiveTimeFrames = THGame.mGame.GetCurrentSave().mEffectiveFrames;

            mSubState = THDemoEndSubState.WAIT_FOR_BOSS_TO_EXPLODE;
            // Starting at zero, the wait ends on the first update.
            mFrameCount = 0.0f;

            base.Initialize();
        }

        //////////////////////////////////////////////////////////////////////
        public override bool Update(float elapsedFrames, float elapsedMusicFrames) {            
            mTotalElapsedFrames += elapsedFrames;
            switch (mSubState) {
                case THDemoEndSubState.WAIT_FOR_BOSS_TO_EXPLODE:
                    mFrameCount -= elapsedFrames;

                    if (mFrameCount <= 0) {
                        mFrameCount = 0.0f;
                        mSubState = THDemoEndSubState.FADE_OUT1;
                    }
                    break;

                case THDemoEndSubState.FADE_OUT1:
                    mFrameCount += elapsedFrames;

                    if (mFrameCount < FADE_OUT_DURATION) {
                        // The overlay and the music fade together: 30 of 120 frames gives 0.75 for
                        // both.
                        float pct = mFrameCount / FADE_OUT_DURATION;
                        mBrightness = 1 - pct;

                        THGame.mGame.mAudio.SetMusicVolume(mBrightness);
                    } else {
                        mBrightness = 0.0f;
                        THGame.mGame.mAudio.SetMusicVolume(0);

                        THGame.mGame.mAudio.StopSong();

                        // Gameplay is paused while the message is up, and LOAD_NEXT unpauses it.
                        THGame.mGame.SetGameplayPaused(true);
                        mMessageBox.Open(true);
                        mSubState = THDemoEndSubState.DISPLAY_MESSAGE;
                    }
                    break;

                case THDemoEndSubState.DISPLAY_MESSAGE:                    
                    // The state stays here while UpdateLoop returns CONTINUE, and any other result
                    // starts the second fade.
                    THMessageboxResult result = mMessageBox.UpdateLoop(elapsedFrames);
                    if (result != THMessageboxResult.CONTINUE) {
                        mFrameCount = 0.0f;
                        mSubState = THDemoEndSubState.FADE_OUT2;
                    }
                    break;

                case THDemoEndSubState.FADE_OUT2:
                    mFrameCount += elapsedFrames;

                    if (mFrameCount < FADE_OUT_DURATION) {
                        // The second fade uses SetScreenBrightness instead of mBrightness, which
                        // stays at 0 from the first fade.
                        float pct = 1.0f - (mFrameCount / FADE_OUT_DURATION);

                        THGame.mGraphics.SetScreenBrightness(pct);
                        THGame.mGame.mAudio.SetMusicVolume(pct);
                    } else {
                        THGame.mGraphics.SetScreenBrightness(0.0f);
                        THGame.mGame.mAudio.SetMusicVolume(0);

                        THGame.mGraphics.SetRenderTargetScale(1.0f);
                        THGame.GetGameplay().mCamera.SetScreenScale(1.0f);

                        // LOAD_NEXT runs on the next update.
                        mSubState = THDemoEndSubState.LOAD_NEXT;
                    }
                    break;

                case THDemoEndSubState.LOAD_NEXT:
                    // This is the only place where Update returns false.
                    THGame.GetGameplay().ScheduleShutdown(new THFinalScoreState(THGame.mGraphics.GetDeviceManager(), THGame.mGame.mContent, THGame.mGame.GetCurrentSave()));
                    THGame.mGame.SetGameplayPaused(false);
                    
                    return false;
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////
        public override RenderTarget2D Draw(SpriteBatch spriteBatch) {
            Rectangle bounds = THGame.mGraphics.GetDefaultBounds();

            if (mBrightness < 1.0f) {
                // Composite a black overlay over the scene
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                // Alpha is 1 - mBrightness, so 0.75 gives about 25% black.
                Color color = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), bounds, color);
                spriteBatch.End();
            }

            // The message box is drawn after the overlay so it stays visible over full black.
            mMessageBox.Draw(spriteBatch);

            THCamera camera = THGame.GetGameplay().GetCamera();

            return base.Draw(spriteBatch);
        }
    }
}
