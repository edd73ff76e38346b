/*
 * Runs the pause screen's set of sliding windows (map, inventory, notes, and optionally password
 * and console) as one game state. The constructor builds the window list and gives each window
 * left/right button hints plus the titles of its neighbours. Update uses three sub-states. In
 * GET_INPUT, left/right starts a SLIDE that moves the old window out and the new one in; otherwise
 * the current window handles input. When a window asks to close, RETURN_TO_GAME waits for the
 * close to finish, unpauses gameplay and returns false. The current sub-screen is written to the
 * save each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THInventoryScreenState : THGameState
	{
		private enum THMapScreenSubState
		{
			GET_INPUT,
			SLIDE,
			RETURN_TO_GAME
		};

		/// <summary>
		/// At x 48 and 384 wide, the window ends at 432, leaving 48 pixels on each side of the
		/// 480-wide screen.
		/// </summary>
		protected static RectangleF WINDOW_BOUNDS = new RectangleF(48, 16, 384, 240);

		private THInventoryWindow mInventoryWindow;
		private THMapWindow mMapWindow;
		private THNotesWindow mNotesWindow;
		private THPasswordWindow mPasswordWindow;
		private THConsoleWindow mConsoleWindow;

		/// <summary>
		/// The window that receives input; it becomes the incoming window when a slide starts.
		/// </summary>
		private THWindow mCurrentWindow;
		/// <summary>
		/// The outgoing window during a slide; it is hidden when the slide ends.
		/// </summary>
		private THWindow mPreviousWindow;
		private List<THWindow> mWindows = new List<THWindow>();
		
		public const float DELAY_FRAMES = 4.0f;
		public const float SLIDE_IN_DURATION = 12.0f;
		public const float SCREEN_WIDTH = 480;

		private const int FRAME_BORDER = 8;

		/// <summary>
		/// Set through HijackInput. When true, left/right switching is off but the current window
		/// still gets its input.
		/// </summary>
		private bool mHijacked;
		private float mFrameCount;
		private float mSlideCount;
		/// <summary>
		/// +1 after moving right, -1 after moving left; it selects which side the windows slide
		/// from.
		/// </summary>
		private float mSlideDir;
		private float mNewScreenStartX;
		private float mNewScreenEndX;
		private float mPreviousScreenStartX;
		private float mPreviousScreenEndX;

		private THMapScreenSubState mSubState;
		private THMapScreenSubScreen mSubScreen;
		private THMapScreenSubScreen mLastSubScreen = THMapScreenSubScreen.INVENTORY;

		public THInventoryScreenState(THMapScreenSubScreen startingScreen)
		{
			mMapWindow = new THMapWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mMapWindow.SetText(THGame.mGame.GetText().GetText("MAP_TITLE"));
			mInventoryWindow = new THInventoryWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mInventoryWindow.SetText(THGame.mGame.GetText().GetText("INVENTORY_TITLE"));
			mNotesWindow = new THNotesWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mNotesWindow.SetText(THGame.mGame.GetText().GetText("NOTES_TITLE"));
			mPasswordWindow = new THPasswordWindow(THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mPasswordWindow.SetText(THGame.mGame.GetText().GetText("PASSWORD_TITLE"));
			mConsoleWindow = new THConsoleWindow(this, THGame.mGame.mContent, "FrameMap", WINDOW_BOUNDS, false);
			mConsoleWindow.SetText("CONSOLE");

			// A window's position in mWindows is used as its THMapScreenSubScreen value through
			// casts, so this add order must match the sub-screens the Update switch pairs with
			// each window.
			mWindows.Add(mMapWindow);
			mWindows.Add(mInventoryWindow);
			mWindows.Add(mNotesWindow);
			// The password window appears only if PasswordTool is acquired; the console also needs
			// the save's mSecretWindow flag.
			if (THGame.mGame.GetCurrentSave().IsAcquired("PasswordTool"))
			{
				mWindows.Add(mPasswordWindow);

				if (THGame.mGame.GetCurrentSave().mSecretWindow)
				{
					mWindows.Add(mConsoleWindow);
				}
			}

			// A starting screen past the windows that exist falls back to START. For example, with
			// 3 windows, index 3 maps to START.
			if ((int)startingScreen >= mWindows.Count)
			{
				startingScreen = THMapScreenSubScreen.START;
			}

			THUIComponent leftButton, rightButton;

			float lineHeight = THGame.mGame.GetMediumFont().GetLineHeight();

			for(int i=0; i<mWindows.Count; i++)
			{
				THMapScreenSubScreen screen = (THMapScreenSubScreen)i;
				// Hint icons follow the input in use: L1/R1 textures for a PS4 pad, L/R textures
				// for other pads, or the bound key names drawn in the key colour.
				if (THInput.GamePadConnected())
				{
					if (THInput.IsPS4Controller())
					{
						leftButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/L1Button");
						rightButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/R1Button");
					}
					else
					{
						leftButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/LButton");
						rightButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/RButton");
					}
				}
				else
				{
					leftButton = new THTextBlock(THGame.mGame.GetMediumFont(),	THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryLeft).ToUpper(),	Vector2.Zero, (int)SCREEN_WIDTH, false);
					leftButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					rightButton = new THTextBlock(THGame.mGame.GetMediumFont(),	THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryRight).ToUpper(),	Vector2.Zero, (int)SCREEN_WIDTH, false);
					rightButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
				}

				// vertically center button icon in taskbar
				float buttonY = FRAME_BORDER;
				float buttonHeight = leftButton.GetBounds().Height;
				if (buttonHeight < lineHeight)
				{
					// center
					buttonY += (int)((lineHeight - buttonHeight) / 2.0f);
				}
				else
				{
					// don't center
				}
				buttonY -= THGame.mGame.GetMediumFont().GetOffset().Y;

				leftButton.SetPosition(new Vector2(FRAME_BORDER, buttonY));
				// The right hint sits flush right inside the window: 384 - 8 - its own width.
				rightButton.SetPosition(new Vector2(WINDOW_BOUNDS.Width - FRAME_BORDER - rightButton.GetBounds().Width, buttonY));

				THWindow currentWindow = mWindows[(int)screen];
				// Neighbours wrap, so the first window's previous label shows the last window's
				// title.
				THWindow nextWindow = mWindows[(int)GetNextScreen(screen)];
				THWindow prevWindow = mWindows[(int)GetPreviousScreen(screen)];

				THTextBlock prevText = new THTextBlock(THGame.mGame.GetMediumFont(), prevWindow.GetText(), Vector2.Zero, (int)SCREEN_WIDTH, false);
				prevText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
				THTextBlock nextText = new THTextBlock(THGame.mGame.GetMediumFont(), nextWindow.GetText(), Vector2.Zero, (int)SCREEN_WIDTH, false);
				nextText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

				float textY = 0;
				Vector2 prevPosition = new Vector2(leftButton.GetBounds().Right + FRAME_BORDER, textY);
				// The next label ends FRAME_BORDER pixels left of the right button.
				Vector2 nextPosition = new Vector2(rightButton.GetBounds().Left - nextText.GetBounds().Width - FRAME_BORDER, textY);

				// Centres the labels against the button. With button top 11, button height 10 and
				// line height 16, textY = 11 + (10 - 16) / 2 = 8.
				textY = (int)(leftButton.GetBounds().Top + ((buttonHeight - lineHeight) / 2));

				prevPosition.Y = textY;
				nextPosition.Y = textY;

				prevText.SetPosition(prevPosition);
				nextText.SetPosition(nextPosition);

				// Hint components are added to each window once, here in the constructor.
				currentWindow.AddComponent(leftButton);
				currentWindow.AddComponent(rightButton);
				currentWindow.AddComponent(prevText);
				currentWindow.AddComponent(nextText);
				
			}

			mSubScreen = startingScreen;
			mCurrentWindow = mWindows[(int)startingScreen];
		}

		public override void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);
			// All five windows are initialized, including any that were left out of mWindows.
			mInventoryWindow.Initialize();
			mMapWindow.Initialize();
			mNotesWindow.Initialize();
			mConsoleWindow.Initialize();
			mPasswordWindow.Initialize();

			// Every window starts hidden; only the starting window is made visible and opened.
			foreach (THWindow window in mWindows)
			{
				window.SetVisible(false);
			}

			mCurrentWindow.SetVisible(true);
			mCurrentWindow.Open(true);
			base.Initialize();
		}

		/// <summary>
		/// Wraps forward. With 3 windows, screen 2 goes to 0.
		/// </summary>
		private THMapScreenSubScreen GetNextScreen(THMapScreenSubScreen currentSubScreen)
		{
			int next = (int)currentSubScreen;
			next++;
			if (next >= mWindows.Count)
			{
				next = 0;
			}

			return (THMapScreenSubScreen)next;
		}

		/// <summary>
		/// Wraps backward. Screen 0 goes to mWindows.Count - 1.
		/// </summary>
		private THMapScreenSubScreen GetPreviousScreen(THMapScreenSubScreen currentSubScreen)
		{
			int next = (int)currentSubScreen;
			next--;
			if (next < 0)
			{
				next = mWindows.Count - 1;
			}

			return (THMapScreenSubScreen)next;
		}

		public void HijackInput(bool doHijack)
		{
			mHijacked = doHijack;
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// Only visible windows are updated; during a slide both the outgoing and incoming
			// windows are visible.
			foreach (THWindow window in mWindows)
			{
				if (window.GetVisible())
				{
					window.Update(elapsedFrames);
				}
			}

			switch (mSubState)
			{
				case THMapScreenSubState.GET_INPUT:
					mFrameCount += elapsedFrames;
					if (mFrameCount >= DELAY_FRAMES)
					{
						// Recorded each frame so that a change made by this frame's input can be
						// detected below.
						mLastSubScreen = mSubScreen;

						if (!mHijacked)
						{
							// Right is checked first, so if both actions are pressed, right wins.
							if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight))
							{
								mSlideDir = 1;
								mSubScreen = GetNextScreen(mSubScreen);
							}
							else if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft))
							{
								mSlideDir = -1;
								mSubScreen = GetPreviousScreen(mSubScreen);
							}

							if (mSubScreen != mLastSubScreen)
							{
								foreach (THWindow window in mWindows)
								{
									window.SetVisible(false);
								}

								mPreviousWindow = mWindows[(int)mLastSubScreen];
								mCurrentWindow = mWindows[(int)mSubScreen];

								mPreviousWindow.SetVisible(true);
								mCurrentWindow.SetVisible(true);

								// offscreenWidth = 480 - 48 = 432.
								float offscreenWidth = SCREEN_WIDTH - WINDOW_BOUNDS.X;

								// Moving left: the new window goes from x 480 to 48 and the old
								// one from 48 to 48 - 432 = -384. Moving right reverses this: the
								// new window starts at -384 and the old one ends at 480.
								if (mSlideDir < 0)
								{
									mNewScreenStartX = SCREEN_WIDTH;
									mNewScreenEndX = WINDOW_BOUNDS.X;

									mPreviousScreenStartX = WINDOW_BOUNDS.X;
									mPreviousScreenEndX = WINDOW_BOUNDS.X - offscreenWidth;
								}
								else
								{
									mNewScreenStartX = WINDOW_BOUNDS.X - offscreenWidth;
									mNewScreenEndX = WINDOW_BOUNDS.X;

									mPreviousScreenStartX = WINDOW_BOUNDS.X;
									mPreviousScreenEndX = SCREEN_WIDTH;
								}

								mCurrentWindow.SetPosition(new Vector2(mNewScreenStartX, WINDOW_BOUNDS.Y));
								mPreviousWindow.SetPosition(new Vector2(mPreviousScreenStartX, WINDOW_BOUNDS.Y));

								// An incoming window that is not yet open is opened with
								// OpenImmediate rather than Open.
								if (!mCurrentWindow.IsOpen())
								{
									mCurrentWindow.OpenImmediate();
								}

								THGame.mGame.mAudio.mWindowSlideSound.Play();
								mSubState = THMapScreenSubState.SLIDE;
								mSlideCount = 0;

								// This break leaves the sub-state switch, so no window reads input
								// on the frame a slide starts.
								break;
							}
						}

						// Passes input to the window of the current sub-screen. When its GetInput
						// returns true, the window starts closing.
						switch (mSubScreen)
						{
							case THMapScreenSubScreen.START:
								{
									if (mMapWindow.GetInput(elapsedFrames))
									{
										mCurrentWindow.Close(true);
										mSubState = THMapScreenSubState.RETURN_TO_GAME;
									}
									break;
								}
							case THMapScreenSubScreen.INVENTORY:
								{
									if (mInventoryWindow.GetInput(elapsedFrames))
									{
										mCurrentWindow.Close(true);
										mSubState = THMapScreenSubState.RETURN_TO_GAME;
									}
									break;
								}
							case THMapScreenSubScreen.NOTES:
								{
									if (mNotesWindow.GetInput(elapsedFrames))
									{
										mCurrentWindow.Close(true);
										mSubState = THMapScreenSubState.RETURN_TO_GAME;
									}
									break;
								}
							case THMapScreenSubScreen.PASSWORD:
								{
									if (mPasswordWindow.GetInput(elapsedFrames))
									{
										mCurrentWindow.Close(true);
										mSubState = THMapScreenSubState.RETURN_TO_GAME;
									}
									break;
								}
							case THMapScreenSubScreen.CONSOLE:
								{
									if (mConsoleWindow.GetInput(elapsedFrames))
									{
										mCurrentWindow.Close(true);
										mSubState = THMapScreenSubState.RETURN_TO_GAME;
									}
									break;
								}
						}
					}
					break;
				case THMapScreenSubState.SLIDE:
					mSlideCount += elapsedFrames;
					// t runs from 0 to 1 over 12 frames. At 6 frames t = 0.5, and SmoothStep gives
					// the midpoint: for a left slide, the new window is at (480 + 48) / 2 = 264.
					float t = mSlideCount / SLIDE_IN_DURATION;
					t = MathHelper.Clamp(t, 0, 1);
					float newScreenX = MathHelper.SmoothStep(mNewScreenStartX, mNewScreenEndX, t);
					float previousScreenX = MathHelper.SmoothStep(mPreviousScreenStartX, mPreviousScreenEndX, t);
					mCurrentWindow.SetPosition(new Vector2(newScreenX, WINDOW_BOUNDS.Y));
					mPreviousWindow.SetPosition(new Vector2(previousScreenX, WINDOW_BOUNDS.Y));
					// Because t is clamped to 1, the last frame places both windows exactly at
					// their end positions.
					if (mSlideCount >= SLIDE_IN_DURATION)
					{
						mPreviousWindow.SetVisible(false);
						// mFrameCount is not reset, so input is read again on the very next frame.
						mSubState = THMapScreenSubState.GET_INPUT;
					}
					break;
				case THMapScreenSubState.RETURN_TO_GAME:
					{
						if (mCurrentWindow.IsFinished())
						{
							THGame.mGame.SetGameplayPaused(false);
							return false;
						}
						break;
					}

			}

			// Skipped only on the frame RETURN_TO_GAME returns false.
			THGame.mGame.GetCurrentSave().mLastMapSubScreen = mSubScreen;

			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// Only windows in mWindows receive the draw call.
			foreach (THWindow window in mWindows)
			{
				window.Draw(spriteBatch);
			}

			return base.Draw(spriteBatch);
		}
	}
}
