/*
 * Shows a keyboard or controller input-config window as a modal state that pauses gameplay while
 * it is open. Initialize pauses gameplay and opens the window. Update ignores input for the first
 * DELAY_FRAMES frames and then starts closing the window once GetInput returns anything other than
 * CONTINUE. When the close has finished, Update unpauses gameplay and returns false, so the state
 * manager removes this state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	internal class THInputConfigState : THGameState
	{
		private THInputConfigWindow mWindow;
		
		public const float DELAY_FRAMES = 4.0f;
		public const float SCREEN_WIDTH = 480;

		private const int FRAME_BORDER = 8;
		/// <summary>
		/// The window is 8 pixels in from the left and top, 464 wide (480 - 2 * 8) and 256 tall.
		/// </summary>
		protected static RectangleF WINDOW_BOUNDS = new RectangleF(FRAME_BORDER, FRAME_BORDER, SCREEN_WIDTH - (FRAME_BORDER * 2), 256);

		private enum THInputConfigSubState
		{
			GET_INPUT,
			RETURN_TO_GAME
		}

		private float mFrameCount;
		private THInputConfigSubState mSubState;

		public THInputConfigState(THInputConfigType configType)
		{
			switch (configType)
			{
				case THInputConfigType.KEYBOARD:
					mWindow = new THKeyboardConfigWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
					break;
				case THInputConfigType.CONTROLLER:
					mWindow = new THControllerConfigWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
					break;
			}
		}

		public override void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);
			mWindow.Initialize();
			mWindow.SetVisible(true);
			mWindow.Open(true);
			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// The window is updated in both sub-states so its open and close animations keep
			// running.
			mWindow.Update(elapsedFrames);

			switch (mSubState)
			{
				case THInputConfigSubState.GET_INPUT:
					mFrameCount += elapsedFrames;
					// mFrameCount is never reset, so input is ignored only during the first 4
					// frames after the state starts.
					if (mFrameCount >= DELAY_FRAMES)
					{
						THInputConfigResult result = mWindow.GetInput(elapsedFrames);
	
						if (result != THInputConfigResult.CONTINUE)
						{
							mWindow.Close(true);
							mSubState = THInputConfigSubState.RETURN_TO_GAME;
						}
					}
					break;
				case THInputConfigSubState.RETURN_TO_GAME:
					{
						// Returning false only after the close finishes keeps the window updated
						// and drawn until then.
						if (mWindow.IsFinished())
						{
							THGame.mGame.SetGameplayPaused(false);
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
	}
}
