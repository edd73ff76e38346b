/*
 * Runs the options menu as a game state. It shows selectable text rows for controller and keyboard
 * setup, video, audio, the weapon-select style and a grid of languages, all drawn over a scrolling
 * background into its own render target. Initialize must run before Update, Draw or Shutdown,
 * because it creates the text blocks, cursor stops, camera and buffer those methods use. Update
 * drives a substate machine: it fades in, takes cursor selections, hands input to a nested config
 * window while one is open, and fades out before returning false. Choices are written straight
 * into the game's settings data, and UpdateLanguage, UpdateLayout and UpdateHighlighting then
 * bring the text, positions and enabled flags back in line.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THOptionsState : THGameState
    {
        /// <summary>
        /// Update's substate. FADE_IN leads to MAKE_SELECTION, which either goes to INPUT_CONFIG
        /// and back or goes on to FADE_OUT and then LOAD_NEXT. EXIT and any other value fall
        /// through to a branch that does nothing.
        /// </summary>
        private enum THOptionsSubState
        {
            FADE_IN,
            MAKE_SELECTION,
            INPUT_CONFIG,
            FADE_OUT,
            LOAD_NEXT,
            EXIT
        }

        private THOptionsSubState mSubState;
        /// <summary>
        /// The width matches the 480 used by the heading and by UpdateLayout's centering, so
        /// changing one without the others moves the menu off center.
        /// </summary>
        public static RectangleF WINDOW_BOUNDS = new RectangleF(0, 0, 480, 270);
        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private THBackgroundSet mBackgroundSet;
        public THCamera mCamera;
        private THWindow mWindow;
        private THInputConfigWindow mInputConfigWindow;
        /// <summary>
        /// Cursor stops are added in on-screen order in Initialize, so stop index 0 is the
        /// controller-config row where the cursor starts.
        /// </summary>
        private THCursorGroup mCursorGroup;
        private THTextBlock mHeadingText;
        private THTextBlock mVideoText;
        private THTextBlock mAudioText;
        private THTextBlock mControllerConfigurationText;
        private THTextBlock mKeyboardConfigurationText;
        private THTextBlock mWeaponSelectUITitle;
        private THTextBlock mWeaponSelectUILinearText;
        private THTextBlock mWeaponSelectUIRingText;
        private THTextBlock mLanguageTitle;
        /// <summary>
        /// Filled in the order Enum.GetNames returns, which is by underlying value. List index i is
        /// treated as enum value i in UpdateLanguage, UpdateHighlighting and the selection handler.
        /// </summary>
        private List<THTextBlock> mLanguageOptions = new List<THTextBlock>();
        /// <summary>
        /// Both fades are counted in frames, so at one frame per update a full fade takes 30
        /// updates.
        /// </summary>
        private const float FADE_IN_DURATION = 30f;
        private const float FADE_OUT_DURATION = 30f;
        /// <summary>
        /// Pixel layout values: MENU_Y is the top of the first row, and MENU_INDENT is both the gap
        /// between rows and the indent of the weapon-select options.
        /// </summary>
        private const int MENU_Y = 56;
        private const int MENU_WIDTH = 256;
        private const int MENU_INDENT = 16;
        /// <summary>
        /// Languages are laid out in three columns; with, say, seven languages that gives ceil(7 /
        /// 3) = 3 rows.
        /// </summary>
        private const int NUM_LANGUAGE_COLUMNS = 3;
        private const float LANGUAGE_COLUMN_SPACING = 16f; // 'em' space plus some
        private float mFadeCount;
        /// <summary>
        /// Used for the heading and for every selectable option's text.
        /// </summary>
        public static Color SELECTION_COLOR = new Color(0xFF, 0x8D, 0xA0);

		public THOptionsState(GraphicsDeviceManager deviceManager, ContentManager content)
		{
			mDeviceManager = deviceManager;
			mContent = content;

			// The window covers the full 480x270 area with its frame hidden, so it only holds the
			// text blocks.
			mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
			mWindow.SetWindowFrameVisible(false);

            mCursorGroup = new THNearestCursorGroup(mWindow);
        }

		public override void Initialize()
		{
			SetPaused(false);
            mFadeCount = 0f;

            // The buffer is created here, not in the constructor, and Shutdown disposes it without
            // a null check, so Shutdown depends on Initialize having run.
            RebuildRenderTargets();

			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
			// Only the first background set in the file is used; if the file lists none,
			// mBackgroundSet stays null and Update, Draw and Shutdown skip it.
			THBackgroundXML backgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
			if(backgroundXML.mBackgroundSets.Count > 0)
			{
				THBackgroundSetData backgroundSetData;
				backgroundSetData = backgroundXML.mBackgroundSets[0];
				mBackgroundSet = THBackgroundSet.Create(mContent, backgroundSetData);
			}

			// A fixed camera centered on the draw area, used only to update and draw the
			// background.
			mCamera = new THCamera();
			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);

            mCursorGroup.Initialize("CursorSprite");
            mCursorGroup.SetEnableDisableSelections(false);

			// build the window contents
			mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("OPTIONS_TITLE"),
					new Vector2(0, 16), 480, false);
            mHeadingText.SetAlignment(THTextAlignment.Center);
            mHeadingText.SetColor(SELECTION_COLOR);
            // The heading is added to the window, not to the cursor group, so the cursor never
            // stops on it; the weapon-select and language titles are handled the same way.
            mWindow.AddComponent(mHeadingText);

            mControllerConfigurationText = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_CONTROLLER_CONFIG_TITLE"),
                    Vector2.Zero, MENU_WIDTH, false);
            mCursorGroup.AddStop(mControllerConfigurationText);

            mKeyboardConfigurationText = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_KEYBOARD_CONFIG_TITLE"),
                    Vector2.Zero, MENU_WIDTH, false);
            mCursorGroup.AddStop(mKeyboardConfigurationText);

			mVideoText = new THTextBlock(THGame.mGame.GetFont8x8(),
					THGame.mGame.GetText().GetText("VIDEO_TITLE"),
					Vector2.Zero, MENU_WIDTH, false);
			mCursorGroup.AddStop(mVideoText);

			mAudioText = new THTextBlock(THGame.mGame.GetFont8x8(),
					THGame.mGame.GetText().GetText("AUDIO_TITLE"),
					Vector2.Zero, MENU_WIDTH, false);
			mCursorGroup.AddStop(mAudioText);

            mWeaponSelectUITitle = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_UI_TITLE"),
                    Vector2.Zero, MENU_WIDTH, false);
            mWindow.AddComponent(mWeaponSelectUITitle);

            mWeaponSelectUILinearText = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_LINEAR"),
                    Vector2.Zero, 240, false);
            mWeaponSelectUILinearText.SetColor(SELECTION_COLOR);
            // The two weapon-select styles sit side by side on one row under their title, and
            // UpdateLayout places the ring option right after the linear one.
            mCursorGroup.AddStop(mWeaponSelectUILinearText);

            mWeaponSelectUIRingText = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_RING"),
                    Vector2.Zero, 240, false);
            mWeaponSelectUIRingText.SetColor(SELECTION_COLOR);
            mCursorGroup.AddStop(mWeaponSelectUIRingText);

            mLanguageTitle = new THTextBlock(THGame.mGame.GetFont8x8(),
                    THGame.mGame.GetText().GetText("OPTIONS_LANGUAGE_TITLE"),
                    Vector2.Zero, MENU_WIDTH, false);
            mWindow.AddComponent(mLanguageTitle);

            // Creates one text block per language, using the text key "OPTIONS_" plus the enum
            // name. Each block becomes a cursor stop after the weapon-select options and is also
            // kept in mLanguageOptions for layout and lookup.
            string[] names = Enum.GetNames(typeof(THLanguageOption));
            foreach (string name in names)
            {
                var languageText = new THTextBlock(THGame.mGame.GetFont8x8(),
                        THGame.mGame.GetText().GetText("OPTIONS_" + name),
                        Vector2.Zero, 240, false);
                languageText.SetColor(SELECTION_COLOR);
                mCursorGroup.AddStop(languageText);
                mLanguageOptions.Add(languageText);
            }

            // Starts on the first stop, the controller configuration row.
            mCursorGroup.SetCursorAtStop(0, false);

            // Lays out first so every block has a position, then sets the enabled flags from the
            // saved settings.
            UpdateLayout();
            UpdateHighlighting();
		}

		public override void Shutdown()
		{
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Shutdown();
			}
			mDrawBuffer.Dispose();
			base.Shutdown();
		}

		public override void RebuildRenderTargets()
		{
			// Disposes any existing buffer before replacing it, so calling this again does not
			// leave the old target behind.
			if (mDrawBuffer != null) mDrawBuffer.Dispose();
			mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "OptionsState_DrawBuffer");
		}

        /// <summary>
        /// Positions every block. It finds the widest of the menu rows and of the whole language
        /// grid, centers that width across 480 pixels, then stacks the rows downward from MENU_Y.
        /// Text widths change with the language, so UpdateLanguage calls this again.
        /// </summary>
        internal void UpdateLayout()
        {
            // first get widest
            float widestWidth = mControllerConfigurationText.GetBounds().Width;
            widestWidth = Math.Max(widestWidth, mKeyboardConfigurationText.GetBounds().Width);
            widestWidth = Math.Max(widestWidth, mVideoText.GetBounds().Width);
            widestWidth = Math.Max(widestWidth, mAudioText.GetBounds().Width);
            widestWidth = Math.Max(widestWidth, mWeaponSelectUITitle.GetBounds().Width);
            widestWidth = Math.Max(widestWidth, mLanguageTitle.GetBounds().Width);
            string[] names = Enum.GetNames(typeof(THLanguageOption));
            // Rounds up so a partly filled last row still gets laid out.
            int rows = (int)Math.Ceiling(((double)names.Length) / NUM_LANGUAGE_COLUMNS);
            int languageIndex = 0;
            float languageWidth = 0f;
            for (int row = 0; row < rows; row++)
            {
                // Each language column is as wide as the widest language name plus 16, so all
                // columns share one width.
                for (int col = 0; col < NUM_LANGUAGE_COLUMNS && languageIndex < names.Length;
                        languageIndex++, col++)
                {
                    var option = mLanguageOptions[languageIndex];
                    languageWidth = Math.Max(languageWidth,
                            option.GetBounds().Width + LANGUAGE_COLUMN_SPACING);
                }
            }
            // The grid spans three such columns; for example, a widest name of 60 gives 76 per
            // column and 228 in all.
            widestWidth = Math.Max(widestWidth, languageWidth * NUM_LANGUAGE_COLUMNS);

            // The difference is cast to int before halving; for example, a widest width of 228
            // gives x = (480 - 228) / 2 = 126.
            int x = (int)(480 - widestWidth) / 2;
            int y = MENU_Y;
            mControllerConfigurationText.SetPosition(new Vector2(x, y));
            y += (int)mControllerConfigurationText.GetBounds().Height;
            // Each row moves y down by its own height plus the 16-pixel gap.
            y += MENU_INDENT;

            mKeyboardConfigurationText.SetPosition(new Vector2(x, y));
            y += (int)mKeyboardConfigurationText.GetBounds().Height;
            y += MENU_INDENT;

            mVideoText.SetPosition(new Vector2(x, y));
            y += (int)mVideoText.GetBounds().Height;
            y += MENU_INDENT;

            mAudioText.SetPosition(new Vector2(x, y));
            y += (int)mAudioText.GetBounds().Height;
            y += MENU_INDENT;

            mWeaponSelectUITitle.SetPosition(new Vector2(x, y));
            y += (int)mWeaponSelectUITitle.GetBounds().Height;
            y += MENU_INDENT;

            // Both weapon-select options share one row, indented 16 under their title. The ring
            // option starts after the linear text plus 16 pixels, and only the linear text's
            // height moves y down.
            mWeaponSelectUILinearText.SetPosition(new Vector2(x + MENU_INDENT, y));
            mWeaponSelectUIRingText.SetPosition(new Vector2(x + MENU_INDENT
                        + mWeaponSelectUILinearText.GetBounds().Width
                        + LANGUAGE_COLUMN_SPACING,
                    y));
            y += (int)mWeaponSelectUILinearText.GetBounds().Height;
            y += MENU_INDENT;

            mLanguageTitle.SetPosition(new Vector2(x, y));
            y += (int)mLanguageTitle.GetBounds().Height;
            y += MENU_INDENT;

            languageIndex = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < NUM_LANGUAGE_COLUMNS && languageIndex < mLanguageOptions.Count;
                        languageIndex++, col++)
                {
                    var option = mLanguageOptions[languageIndex];
                    // Column c starts at x + c * languageWidth + 16, so the grid is indented by
                    // the spacing; with languageWidth 76, the columns start at x + 16, x + 92 and
                    // x + 168.
                    option.SetPosition(new Vector2(x + (col * languageWidth) + LANGUAGE_COLUMN_SPACING, y));
                }
                // Each row moves y down by the first language's height plus 8, which assumes every
                // name has the same height.
                y += (int)mLanguageOptions[0].GetBounds().Height;
                y += 8; // extra spacing
            }

            // Puts the cursor back on its current stop so it moves with the repositioned text.
            mCursorGroup.SetCursorAtStop(mCursorGroup.GetCurrentIndex());
        }

        /// <summary>
        /// Switches the game language, then reloads every label from the new text table and lays
        /// the screen out again, since the new strings can have other widths.
        /// </summary>
        internal void UpdateLanguage(THLanguageOption option)
        {
            THGame.mGame.InitializeLanguage(option);

		    mHeadingText.SetText(THGame.mGame.GetText().GetText("OPTIONS_TITLE"));
            mVideoText.SetText(THGame.mGame.GetText().GetText("VIDEO_TITLE"));
            mAudioText.SetText(THGame.mGame.GetText().GetText("AUDIO_TITLE"));
            mControllerConfigurationText.SetText(THGame.mGame.GetText().GetText("OPTIONS_CONTROLLER_CONFIG_TITLE"));
            mKeyboardConfigurationText.SetText(THGame.mGame.GetText().GetText("OPTIONS_KEYBOARD_CONFIG_TITLE"));
            mWeaponSelectUITitle.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_UI_TITLE"));
            mWeaponSelectUILinearText.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_LINEAR"));
            mWeaponSelectUIRingText.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_RING"));
            mLanguageTitle.SetText(THGame.mGame.GetText().GetText("OPTIONS_LANGUAGE_TITLE"));
            for (int i = 0; i < mLanguageOptions.Count; i++)
            {
                // Casts index i back to the enum, which lines up only while the enum values run 0,
                // 1, 2, ... in the order the blocks were built.
                var opt = (THLanguageOption)i;
                mLanguageOptions[i].SetText(THGame.mGame.GetText().GetText("OPTIONS_" + opt.ToString()));
            }
		
            UpdateLayout();
        }

        /// <summary>
        /// Enables the block matching each current setting and disables the others: one of the two
        /// weapon-select styles and one language. It runs after every confirm press that does not
        /// start a fade out.
        /// </summary>
        internal void UpdateHighlighting()
        {
            if (THGame.mGame.GetSettingsData().mItemSelectUI == THItemSelectUIStyle.LINEAR)
            {
                mWeaponSelectUILinearText.SetEnabled(true);
                mWeaponSelectUIRingText.SetEnabled(false);
            }
            else
            {
                mWeaponSelectUILinearText.SetEnabled(false);
                mWeaponSelectUIRingText.SetEnabled(true);
            }

            THLanguageOption currentOption;
            // Until the player has picked a language, the game's active language is treated as the
            // current one instead of the stored setting.
            if (THGame.mGame.GetSettingsData().mLanguageSet)
            {
                currentOption = THGame.mGame.GetSettingsData().mLanguage;
            }
            else
            {
                currentOption = THGame.mGame.GetLanguage();
            }
            for (int i = 0; i < mLanguageOptions.Count; i++)
            {
                if (((int)currentOption) == i)
                {
                    mLanguageOptions[i].SetEnabled(true);
                }
                else
                {
                    mLanguageOptions[i].SetEnabled(false);
                }
            }
        }

		/// <summary>
		/// Updates the background and whichever window has input, then steps the substate. It
		/// returns false only in LOAD_NEXT, after the fade out reaches zero; every other path
		/// returns true.
		/// </summary>
		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			if(mBackgroundSet != null)
			{
				mBackgroundSet.Update(elapsedFrames, mCamera);
			}

            // While a config window exists it gets all the updates, and the menu and cursor stay
            // frozen. Once it reports finished it is dropped, and updates go back to the menu.
            if (mInputConfigWindow != null)
            {
                mInputConfigWindow.Update(elapsedFrames);
                if (mInputConfigWindow.IsFinished())
                {
                    mInputConfigWindow = null;
                }
            }
            else if (mWindow != null)
            {
                mWindow.Update(elapsedFrames);
                mCursorGroup.Update(elapsedFrames);
            }

			switch(mSubState)
			{
				case THOptionsSubState.FADE_IN:
					mFadeCount += elapsedFrames;
					// Brightness rises linearly with the frame count; for example, 15 frames in
					// gives 15 / 30 = 0.5.
					float brightness = mFadeCount / FADE_IN_DURATION;
					brightness = MathHelper.Clamp(brightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);

					if(mFadeCount >= FADE_IN_DURATION)
					{
						mSubState = THOptionsSubState.MAKE_SELECTION;
					}
					break;
				case THOptionsSubState.MAKE_SELECTION:
					// Cancel saves the settings and heads back to the title screen.
					if (THGame.mGame.mInput.CancelDepressed())
					{
						// save settings
                        THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
                        bool doMove = true;
                        // A failed save is handled once per result by clearing the dirty flag.
                        // Only out-of-disk-space stops the exit: it shows its dialog and the
                        // screen stays. Any other failure still leaves.
                        if (THSaveManager.GetSaveResult() != THSaveResult.Success && THSaveManager.mSaveResultDirty)
                        {
                            THSaveManager.mSaveResultDirty = false;
                            if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                            {
                                THSaveManager.DisplayOutOfSpaceDialog();
                                doMove = false;
                            }
                        }
                        if (doMove)
                        {
                            THGame.mGame.mAudio.mDialogCloseSound.Play();
                            mNextState = new THTitleState(mDeviceManager, mContent, false);
                            mSubState = THOptionsSubState.FADE_OUT;
                        }
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
					{ 
                        THGame.mGame.mAudio.mGenericConfirmSound.Play();

                        // A stop that isn't a text block becomes null here and matches none of the
                        // branches below.
                        var stop = mCursorGroup.GetCurrentStop() as THTextBlock;
                        if (mLanguageOptions.Contains(stop))
                        {
                            // The stop's position in mLanguageOptions is taken as the enum value.
                            THLanguageOption chosenLanguage = (THLanguageOption)mLanguageOptions.IndexOf(stop);
                            // Picking the language that is already chosen does nothing, so the
                            // text is not reloaded.
                            if (!THGame.mGame.GetSettingsData().mLanguageSet || THGame.mGame.GetSettingsData().mLanguage != chosenLanguage)
                            {
                                THGame.mGame.GetSettingsData().mLanguage = chosenLanguage;
                                THGame.mGame.GetSettingsData().mLanguageSet = true;
                                UpdateLanguage(chosenLanguage);
                            }
                        }
                        else if (mCursorGroup.GetCurrentStop() == mControllerConfigurationText)
                        {
                            // Both config windows open at the same 464x256 rectangle, inset 8
                            // pixels from the screen edge, and the substate change makes
                            // INPUT_CONFIG poll them.
                            mInputConfigWindow = new THControllerConfigWindow(mContent, "FramePink", new RectangleF(8, 8, 464, 256), false);
                            mInputConfigWindow.Initialize();
                            mInputConfigWindow.Open(true);
                            mSubState = THOptionsSubState.INPUT_CONFIG;
                        }
						else if (mCursorGroup.GetCurrentStop() == mKeyboardConfigurationText)
						{
                            mInputConfigWindow = new THKeyboardConfigWindow(mContent, "FramePink", new RectangleF(8, 8, 464, 256), false);
                            mInputConfigWindow.Initialize();
                            mInputConfigWindow.Open(true);
                            mSubState = THOptionsSubState.INPUT_CONFIG;
                        }
						else if (mCursorGroup.GetCurrentStop() == mVideoText)
						{
                            mNextState = new THVideoOptionsState(mDeviceManager, mContent);
                            mSubState = THOptionsSubState.FADE_OUT;
                            // This break leaves the switch, so UpdateHighlighting is skipped while
                            // the screen fades out.
                            break;
						}
						else if (mCursorGroup.GetCurrentStop() == mAudioText)
						{
                            mNextState = new THAudioOptionsState(mDeviceManager, mContent);
                            mSubState = THOptionsSubState.FADE_OUT;
                            break;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mWeaponSelectUILinearText)
                        {
                            THGame.mGame.GetSettingsData().mItemSelectUI = THItemSelectUIStyle.LINEAR;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mWeaponSelectUIRingText)
                        {
                            THGame.mGame.GetSettingsData().mItemSelectUI = THItemSelectUIStyle.RING;
                        }
                        // Runs after language and weapon-style picks, and also after a config
                        // window opens.
                        UpdateHighlighting();
					}
					break;
				case THOptionsSubState.INPUT_CONFIG:
				{
                    // The window returns CONTINUE while it is in use; any other result closes it
                    // and goes back to menu selection, and Update's first block drops it once it
                    // reports finished.
                    THInputConfigResult result = mInputConfigWindow.GetInput(elapsedFrames);
                    if (result != THInputConfigResult.CONTINUE)
                    {
                        mInputConfigWindow.Close();
                        mSubState = THOptionsSubState.MAKE_SELECTION;
                    }
                    break;
                }
				case THOptionsSubState.FADE_OUT:
				{
					// The fade out starts from the current brightness and drops by elapsedFrames /
					// 30 each update, so from full brightness it takes 30 frames; the clamp makes
					// the zero test below exact.
					float finalBrightness = THGame.mGraphics.GetScreenBrightness();
					finalBrightness -= (elapsedFrames / FADE_OUT_DURATION);
					finalBrightness = MathHelper.Clamp(finalBrightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(finalBrightness);
					if(finalBrightness == 0)
					{
						mSubState = THOptionsSubState.LOAD_NEXT;
					}
					break;
				}
				case THOptionsSubState.LOAD_NEXT:
					// Returning false ends this state; mNextState was set on every path that led
					// into FADE_OUT.
					return false;
				case THOptionsSubState.EXIT:
				default:
					break;
			}

			return true;
		}

		/// <summary>
		/// Draws the background, then the menu window, then any open config window on top, all into
		/// mDrawBuffer, and returns that buffer rather than drawing to the screen.
		/// </summary>
		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
            THGame.mGame.mAudio.GetBeatCount();

            THGame.mGraphics.SetRenderTarget(mDrawBuffer);
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
			}

			if(mWindow != null)
				mWindow.Draw(spriteBatch);

            if (mInputConfigWindow != null)
                mInputConfigWindow.Draw(spriteBatch);

			return mDrawBuffer;
		}
	}
}
