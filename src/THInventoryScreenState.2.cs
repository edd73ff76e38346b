/*
 * Runs a paused, tabbed menu of map, inventory, notes and password windows. The password window
 * only appears when the save has acquired "PasswordTool". The constructor stores the windows in
 * mWindows, whose indexes double as THMapScreenSubScreen values. It gives each window a header
 * with left/right button prompts and its neighbours' titles. Update first updates every visible
 * window. It then steps a sub-state: GET_INPUT either slides to the next or previous tab with
 * wraparound, or passes input to the current window. SLIDE eases both windows into place, and
 * RETURN_TO_GAME waits for the close to finish. The current sub-screen is written to the save on
 * each frame that keeps the state running.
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
		public const float DELAY_FRAMES = 4.0f;
		public const float SLIDE_IN_DURATION = 12.0f;

		public const float SCREEN_WIDTH = 480;

		private const int FRAME_BORDER = 8;
		/// <summary>
		/// The frame is centred horizontally on the 480-wide screen: 48 + 384 + 48 = 480.
		/// </summary>
		protected static RectangleF WINDOW_BOUNDS = new RectangleF( 48,
																   16,
																   384,
																   240);
		
		private THInventoryWindow mInventoryWindow;
		private THMapWindow mMapWindow;
		private THNotesWindow mNotesWindow;
		private THPasswordWindow mPasswordWindow;
		
		/// <summary>
		/// List positions are cast to and from THMapScreenSubScreen, so the order in which windows
		/// are added decides which window each enum value selects.
		/// </summary>
		private List<THWindow> mWindows = new List<THWindow>(); // must match enum!
        private THWindow mCurrentWindow;
        private THWindow mPreviousWindow;
		private float mFrameCount;
		private float mSlideCount;
		private float mSlideDir;
        private float mNewScreenStartX;
		private float mNewScreenEndX;
        private float mPreviousScreenStartX;
		private float mPreviousScreenEndX;
		
		private THMapScreenSubState mSubState;
		private THMapScreenSubScreen mSubScreen;

		/// <summary>
		/// Update overwrites this before its first use, taking a snapshot of mSubScreen each input
		/// frame so a tab change can be detected.
		/// </summary>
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

            mWindows.Add(mMapWindow);
			mWindows.Add(mInventoryWindow);
			mWindows.Add(mNotesWindow);
			
			// Without the tool, the list holds three windows, so the password tab can't be
			// reached, although its window is still built and initialized.
			if (THGame.mGame.GetCurrentSave().IsAcquired("PasswordTool"))
			{
				mWindows.Add(mPasswordWindow);
			}
			
			// A starting screen beyond the list falls back to START. For example, PASSWORD with
			// only three windows present would index past the end.
			if ((int)startingScreen >= mWindows.Count)
			{
				startingScreen = THMapScreenSubScreen.START;
			}
			
			THUIComponent mLeftButton;
			THUIComponent mRightButton;
			
			// New button components are built on each pass because each one is added to a single
			// window.
			for (int i = 0; i < mWindows.Count; i++)
			{
				THMapScreenSubScreen thisEnum = (THMapScreenSubScreen)i;
				if (THInput.GamePadConnected())
				{
					// If on PS4 controller...
					if (THInput.IsPS4Controller())
					{
						// Use L1/R1 buttons.
						mLeftButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/L1Button");
						mRightButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/R1Button");
					}
					else // Otherwise if on XBox...
					{
						// Use L/R buttons.
						mLeftButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/LButton");
						mRightButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/RButton");
					}
				}
				else
				{
					// Without a gamepad, the prompts are the uppercased key names bound to the
					// inventory left/right actions.
					mLeftButton = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryLeft).ToUpper(), Vector2.Zero, (int)SCREEN_WIDTH, false);
					mLeftButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					mRightButton = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryRight).ToUpper(), Vector2.Zero, (int)SCREEN_WIDTH, false);
					mRightButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
				}
				mLeftButton.SetPosition(new Vector2(FRAME_BORDER, FRAME_BORDER));
				// The left prompt sits at (8, 8). The right prompt is right-aligned inside the
				// window at 384 - 8 - its own width.
				mRightButton.SetPosition(new Vector2(WINDOW_BOUNDS.Width - FRAME_BORDER - mRightButton.GetBounds().Width, FRAME_BORDER));
				
				THWindow currentWindow = mWindows[(int)thisEnum];
				// Neighbours wrap around, so with three windows the first window's left label
				// shows the third window's title.
				THWindow nextWindow = mWindows[(int)GetNextScreen(thisEnum)];
				THWindow prevWindow = mWindows[(int)GetPreviousScreen(thisEnum)];
				
				THTextBlock leftWindowText = new THTextBlock(THGame.mGame.GetFont8x8(), prevWindow.GetText(), Vector2.Zero, (int)SCREEN_WIDTH, false);
				leftWindowText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
				THTextBlock rightWindowText = new THTextBlock(THGame.mGame.GetFont8x8(), nextWindow.GetText(), Vector2.Zero, (int)SCREEN_WIDTH, false);
				rightWindowText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

				float leftRightY = 0;

				Vector2 leftPos;
				Vector2 rightPos;

				RectangleF leftButtonBounds = mLeftButton.GetBounds();
				leftPos = new Vector2(leftButtonBounds.Right + FRAME_BORDER, leftRightY);
				RectangleF rightButtonBounds = mRightButton.GetBounds();
				// The right label ends FRAME_BORDER before the right button, so its X subtracts
				// the label's own width.
				rightPos = new Vector2(rightButtonBounds.Left - rightWindowText.GetBounds().Width - FRAME_BORDER, leftRightY);
				// Both labels are centred vertically on the left button. For example, button top
				// 8, height 16 and text height 8 give 8 + (16 - 8) / 2 = 12, truncated to int.
				leftRightY = (int)(mLeftButton.GetBounds().Top + (mLeftButton.GetBounds().Height - leftWindowText.GetBounds().Height) / 2);
				leftPos.Y = leftRightY;
				rightPos.Y = leftRightY;

				leftWindowText.SetPosition(leftPos);
				rightWindowText.SetPosition(rightPos);

				currentWindow.AddComponent(mLeftButton);
				currentWindow.AddComponent(mRightButton);
				currentWindow.AddComponent(leftWindowText);
				currentWindow.AddComponent(rightWindowText);
			}

			mSubScreen = startingScreen;
			mCurrentWindow = mWindows[(int)startingScreen];
		}

		public override void Initialize()
		{
			// set the game to paused while in this map screen
			THGame.mGame.SetGameplayPaused(true);

			// All four windows are initialized, including the password window when it isn't in the
			// list.
			mInventoryWindow.Initialize();
			mMapWindow.Initialize();
			mNotesWindow.Initialize();
			mPasswordWindow.Initialize();

			// Only the starting window is shown and opened; the others stay hidden until a slide
			// reveals them.
			foreach (THWindow window in mWindows)
			{
				window.SetVisible(false);
			}

			mCurrentWindow.SetVisible(true);
			mCurrentWindow.Open(true);

			base.Initialize();
		}

		private THMapScreenSubScreen GetNextScreen(THMapScreenSubScreen currentSubScreen)
		{
			int nextScreen = (int) currentSubScreen;
			++nextScreen;
			if (nextScreen >= mWindows.Count)
			{
				nextScreen = 0;
			}
			return (THMapScreenSubScreen) nextScreen;
		}

		private THMapScreenSubScreen GetPreviousScreen(THMapScreenSubScreen currentSubScreen)
		{
			int previousScreen = (int) currentSubScreen;
			--previousScreen;
			if (previousScreen < 0)
			{
				previousScreen = mWindows.Count - 1;
			}
			return (THMapScreenSubScreen) previousScreen;
		}

		public override bool Update( float elapsedFrames, float elapsedMusicFrames )
		{
			// HACK: Update sub windows first so they can handle L/R button presses for the
			//       next/previous buttons
			foreach (THWindow window in mWindows)
			{
				// Only visible windows are updated, which during a slide means the incoming and
				// outgoing windows.
				if( window.GetVisible() )
				{
					window.Update(elapsedFrames);
				}
			}
			
			switch( mSubState )
			{
			case THMapScreenSubState.GET_INPUT:
			{
				// mFrameCount is never reset, so the delay only gates input right after the screen
				// opens.
				mFrameCount += elapsedFrames;

				if( mFrameCount >= DELAY_FRAMES )
				{
					mLastSubScreen = mSubScreen;

                    // Right is tested first, so if both actions are pressed in the same frame, the
                    // next tab wins.
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight))
                    {
                        mSlideDir = 1.0f;
                        mSubScreen = GetNextScreen(mSubScreen);
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft))
                    {
                        mSlideDir = -1.0f;
                        mSubScreen = GetPreviousScreen(mSubScreen);
                    }

                    // did something change?
                    if( mSubScreen != mLastSubScreen )
                    {
                        // Every window is hidden, then only the outgoing and incoming windows are
                        // shown for the slide.
                        foreach (THWindow window in mWindows)
                        {
                            window.SetVisible(false);
                        }

                        mPreviousWindow = mWindows[(int)mLastSubScreen];
                        mCurrentWindow = mWindows[(int)mSubScreen];
						
						mPreviousWindow.SetVisible(true);
                        mCurrentWindow.SetVisible(true);
                        
						// maxOffset = 480 - 48 = 432. Moving a 384-wide window at X 48 by this
						// amount puts it fully off either edge.
						float maxOffset = SCREEN_WIDTH - WINDOW_BOUNDS.X;
                        
						// Going left, the new window enters from X 480 to 48 while the old one
						// leaves from 48 to -384. Going right mirrors this: the new window goes
						// from -384 to 48 and the old one from 48 to 480.
						if (mSlideDir < 0.0f)
						{
                            mNewScreenStartX = (int)SCREEN_WIDTH;
							mNewScreenEndX = WINDOW_BOUNDS.X;
                            mPreviousScreenStartX = WINDOW_BOUNDS.X;
							mPreviousScreenEndX = WINDOW_BOUNDS.X - maxOffset;
						}
						else
						{
                            mNewScreenStartX = WINDOW_BOUNDS.X - maxOffset;
							mNewScreenEndX = WINDOW_BOUNDS.X;
                            mPreviousScreenStartX = WINDOW_BOUNDS.X;
							mPreviousScreenEndX = (int)SCREEN_WIDTH;
						}

                        mCurrentWindow.SetPosition(new Vector2(mNewScreenStartX, WINDOW_BOUNDS.Y));
                        mPreviousWindow.SetPosition(new Vector2(mPreviousScreenStartX, WINDOW_BOUNDS.Y));

                        // A window that isn't already open is opened instantly, so it slides in
                        // fully drawn rather than playing its own open animation.
                        if( !mCurrentWindow.IsOpen() )
                        {
                            mCurrentWindow.OpenImmediate();
                        }

                        THGame.mGame.mAudio.mWindowSlideSound.Play();
                        mSubState = THMapScreenSubState.SLIDE;
                        mSlideCount = 0;
                    }
                    else
                    {
                        // With no tab change, input goes to the current window's GetInput. A true
                        // result closes that window and starts the return to the game.
                        switch (mSubScreen)
                        {
                        case THMapScreenSubScreen.START:
							if (mMapWindow.GetInput(elapsedFrames))
							{
								mCurrentWindow.Close(true);
								mSubState = THMapScreenSubState.RETURN_TO_GAME;
							}
							break;
						case THMapScreenSubScreen.INVENTORY:
                            if (mInventoryWindow.GetInput(elapsedFrames) )
                            {
                                mCurrentWindow.Close(true);
                                mSubState = THMapScreenSubState.RETURN_TO_GAME;
                            }
                            break;
						case THMapScreenSubScreen.NOTES:
							if (mNotesWindow.GetInput(elapsedFrames))
							{
								mCurrentWindow.Close(true);
								mSubState = THMapScreenSubState.RETURN_TO_GAME;
							}
							break;
						case THMapScreenSubScreen.PASSWORD:
							if (mPasswordWindow.GetInput(elapsedFrames))
							{
								mCurrentWindow.Close(true);
								mSubState = THMapScreenSubState.RETURN_TO_GAME;
							}
							break;
                        }
                    }
                }

                break;
            }

            case THMapScreenSubState.SLIDE:
            {
                mSlideCount += elapsedFrames;

                // The progress fraction is clamped to 0..1, and SmoothStep eases both windows
                // along the same curve. At 6 of 12 frames the fraction is 0.5, which puts an
                // incoming window travelling 480→48 at 264.
                float lerpAmount = mSlideCount/SLIDE_IN_DURATION;
				lerpAmount = MathHelper.Clamp(lerpAmount, 0.0f, 1.0f);
                
				float pos = MathHelper.SmoothStep(mNewScreenStartX, mNewScreenEndX, lerpAmount);
                float prevPos = MathHelper.SmoothStep(mPreviousScreenStartX, mPreviousScreenEndX, lerpAmount);

                mCurrentWindow.SetPosition(new Vector2(pos, WINDOW_BOUNDS.Y));
                mPreviousWindow.SetPosition(new Vector2(prevPos, WINDOW_BOUNDS.Y));

                // When the slide ends, the outgoing window is hidden. Because mFrameCount already
                // passed the delay, input is read again on the next frame.
                if (mSlideCount >= SLIDE_IN_DURATION)
                {
                    mPreviousWindow.SetVisible(false);
                    mSubState = THMapScreenSubState.GET_INPUT;
                }
                break;
            }

            case THMapScreenSubState.RETURN_TO_GAME:
            {
                // The state stays here until the current window's close has finished.
                if (mCurrentWindow.IsFinished())
                {
                    // resume gameplay
                    THGame.mGame.SetGameplayPaused(false);
                    return false;
                }
                break;
            }
            }

            // The save's last sub-screen is updated every frame, including mid-slide. It is
            // skipped on the exit frame, but RETURN_TO_GAME never changes mSubScreen.
            THGame.mGame.GetCurrentSave().mLastMapSubScreen = mSubScreen;

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
			// Every window in the list gets a Draw call, not only the visible ones.
			foreach (THWindow window in mWindows)
			{
				window.Draw(spriteBatch);
			}
                
            return base.Draw(spriteBatch);
        }

        enum THMapScreenSubState
        {
            GET_INPUT,
            SLIDE,
            RETURN_TO_GAME,
        }
    }
}
