/*
 * Runs a modal screen for rebinding controls. The constructor picks a controller or keyboard
 * config window, and Initialize pauses gameplay and opens that window. Update then moves through
 * two sub-states: reading input, then waiting for the window to finish closing. When the window's
 * GetInput first returns something other than CONTINUE after the delay, the window starts closing.
 * Once it reports IsFinished, gameplay is unpaused and Update returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THInputConfigState : THGameState
    {
        public const float DELAY_FRAMES = 4.0f;
        public const float SCREEN_WIDTH = 480;

        private const int FRAME_BORDER = 8;
        /// <summary>
        /// The window is inset FRAME_BORDER from the left and top. Its width is 480 - (8 &lt;&lt;
        /// 1) = 464 and its height is a fixed 256.
        /// </summary>
        protected static RectangleF WINDOW_BOUNDS             = new RectangleF(FRAME_BORDER,
                                                                               FRAME_BORDER,
                                                                               SCREEN_WIDTH - (FRAME_BORDER << 1),
                                                                               256);

        private THInputConfigWindow mWindow;
        private float mFrameCount;

        private THInputConfigSubState mSubState;

        public THInputConfigState(THInputConfigType configType)
        {
            // Both window kinds share the same frame asset and bounds, so only the concrete window
            // type differs between cases.
            switch (configType)
            {
            case THInputConfigType.CONTROLLER:
            {
                mWindow = new THControllerConfigWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
                break;
            }
            case THInputConfigType.KEYBOARD:
            {
                mWindow = new THKeyboardConfigWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
                break;
            }
            }
        }

        public override void Initialize()
        {
            // set the game to paused while in this screen
            THGame.mGame.SetGameplayPaused(true);

            mWindow.Initialize();
            mWindow.SetVisible(true);
            mWindow.Open(true);

            base.Initialize();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mWindow.Update(elapsedFrames);

            // The constructor never sets mSubState, so it starts at its default, the first enum
            // member, GET_INPUT.
            switch( mSubState )
            {
            case THInputConfigSubState.GET_INPUT:
            {
                mFrameCount += elapsedFrames;

                // The && short-circuits, so GetInput is not called at all until mFrameCount
                // reaches 4. At one elapsed frame per update, the fourth Update is the first to
                // read input.
                if( mFrameCount >= DELAY_FRAMES &&
                    mWindow.GetInput(elapsedFrames) != THInputConfigResult.CONTINUE )
                {
                    // Close(true) only starts the close. RETURN_TO_GAME waits for IsFinished
                    // before leaving, so the close can play out.
                    mWindow.Close(true);
                    mSubState = THInputConfigSubState.RETURN_TO_GAME;
                }

                break;
            }

            case THInputConfigSubState.RETURN_TO_GAME:
            {
                if( mWindow.IsFinished()   )
                {
                    THGame.mGame.SetGameplayPaused(false);
                    // Returning false, after unpausing, is this screen's only way out; every other
                    // path returns true.
                    return false;
                }

                break;
            }
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            mWindow.Draw(spriteBatch);
        
            return base.Draw(spriteBatch);
        }

        /// <summary>
        /// GET_INPUT must stay first because the field relies on the enum default to start there.
        /// </summary>
        enum THInputConfigSubState
        {
            GET_INPUT,
            RETURN_TO_GAME,
        }
    }
}
