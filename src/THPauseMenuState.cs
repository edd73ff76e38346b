using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	/// <summary>
	/// Pause menu, added as a UI state when the Trace or the drone presses Menu. It pauses gameplay
	/// and offers resume, keyboard and controller configuration (THInputConfigState) and warp to
	/// start (THWarpState). Menu or Cancel resumes.
	/// </summary>
	internal class THPauseMenuState : THGameState
	{
		public const float DELAY_FRAMES = 4.0f;

		/// <summary>
		/// 128 + 224 + 128 = 480, so the window is centred on the 480-wide screen.
		/// </summary>
		protected static RectangleF WINDOW_BOUNDS = new RectangleF(128, 64, 224, 136);

		private const int MARGIN_X = 24;
		private const int MARGIN_Y = 16;
		private const int ROW_SPACING = 20;

		private enum THPauseMenuSubState
		{
			GET_INPUT,
			RETURN_TO_GAME
		}

		private THWindow mWindow;
		private THCursorGroup mCursorGroup;
		private THTextBlock mResumeText;
		private THTextBlock mKeyboardConfigText;
		private THTextBlock mControllerConfigText;
		private THTextBlock mWarpText;

		private float mFrameCount;
		private THPauseMenuSubState mSubState;
		private bool mWarp;

		public THPauseMenuState()
		{
			mWindow = new THWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mCursorGroup = new THSequentialCursorGroup(mWindow);
		}

		public override void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);

			mCursorGroup.Initialize("CursorSprite");
			mCursorGroup.SetEnableDisableSelections(false);

			THTextBlock headingText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PAUSE_TITLE"), new Vector2(0, MARGIN_Y), (int)WINDOW_BOUNDS.Width, false);
			headingText.SetAlignment(THTextAlignment.Center);
			headingText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
			mWindow.AddComponent(headingText);

			Vector2 pos = new Vector2(MARGIN_X, MARGIN_Y + ROW_SPACING + 4);
			mResumeText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PAUSE_RESUME"), pos, (int)WINDOW_BOUNDS.Width - MARGIN_X * 2, false);
			mCursorGroup.AddStop(mResumeText);
			pos.Y += ROW_SPACING;
			mKeyboardConfigText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("OPTIONS_KEYBOARD_CONFIG_TITLE"), pos, (int)WINDOW_BOUNDS.Width - MARGIN_X * 2, false);
			mCursorGroup.AddStop(mKeyboardConfigText);
			pos.Y += ROW_SPACING;
			mControllerConfigText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("OPTIONS_CONTROLLER_CONFIG_TITLE"), pos, (int)WINDOW_BOUNDS.Width - MARGIN_X * 2, false);
			mCursorGroup.AddStop(mControllerConfigText);
			pos.Y += ROW_SPACING;
			mWarpText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PAUSE_WARP_TO_START"), pos, (int)WINDOW_BOUNDS.Width - MARGIN_X * 2, false);
			mCursorGroup.AddStop(mWarpText);

			mCursorGroup.SetCursorAtStop(0, false);
			mWindow.SetVisible(true);
			mWindow.Open(true);
			base.Initialize();
		}

		/// <summary>
		/// Closes the window; Update ends the state once it has finished closing.
		/// </summary>
		private void Leave()
		{
			mWindow.Close(true);
			mSubState = THPauseMenuSubState.RETURN_TO_GAME;
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			mWindow.Update(elapsedFrames);

			switch (mSubState)
			{
				case THPauseMenuSubState.GET_INPUT:
					// Input is read only after 4 frames, so the Menu press that opened the menu
					// does not close it.
					mFrameCount += elapsedFrames;
					if (mFrameCount < DELAY_FRAMES)
					{
						break;
					}
					mCursorGroup.Update(elapsedFrames);
					if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
					{
						THGame.mGame.mAudio.mDialogCloseSound.Play();
						Leave();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						THGame.mGame.mAudio.mGenericConfirmSound.Play();
						if (mCursorGroup.GetCurrentStop() == mKeyboardConfigText)
						{
							mNextState = new THInputConfigState(THInputConfigType.KEYBOARD);
						}
						else if (mCursorGroup.GetCurrentStop() == mControllerConfigText)
						{
							mNextState = new THInputConfigState(THInputConfigType.CONTROLLER);
						}
						else if (mCursorGroup.GetCurrentStop() == mWarpText)
						{
							mWarp = true;
						}
						Leave();
					}
					break;
				case THPauseMenuSubState.RETURN_TO_GAME:
					if (mWindow.IsFinished())
					{
						// Unpaused before any next state starts, since THInputConfigState pauses
						// gameplay again itself.
						THGame.mGame.SetGameplayPaused(false);
						if (mWarp)
						{
							// Like a death, the warp follows the Trace, so control goes back to
							// him if the drone was out.
							THGameplayState gameplay = THGame.GetGameplay();
							THTrace trace = gameplay.GetTrace();
							if (gameplay.GetHero() == gameplay.GetDrone())
							{
								gameplay.SetHero(trace);
							}
							trace.SetInputPaused(true);
							gameplay.GetStateManager().AddState(new THWarpState(gameplay.GetCurrentRoom(), trace));
						}
						return false;
					}
					break;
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
