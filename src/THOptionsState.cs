/*
 * Runs the options menu: it fades the screen in, lets the player move a cursor over text stops,
 * and then saves the settings and fades out to the next state. The stops cover controller and
 * keyboard input setup, video, audio, weapon-select style and language. Initialize builds every
 * text block and registers the stops, UpdateLayout positions them, and UpdateHighlighting enables
 * the stops that match the current settings. UpdateLanguage reloads fonts and strings and then
 * lays the screen out again. Update drives a sub-state machine and sends input either to an open
 * input-config window or to the main window. Draw renders the background and the windows into a
 * private off-screen buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;


namespace WelveRex {
  class THOptionsState : THGameState {
    // Pink color for selected elements
    public static Color SELECTION_COLOR = new Color(255, 141, 160);
    
    // The dimensions for the THWindow we will fill with options
    public static RectangleF WINDOW_BOUNDS = new RectangleF(0, 0, 480, 270);
    
    /// <summary>
    /// The device manager and content manager are kept only to be handed on to the next states and
    /// windows this screen creates.
    /// </summary>
    private GraphicsDeviceManager mDeviceManager;
    private ContentManager mContent;
    /// <summary>
    /// All drawing goes into this off-screen target. RebuildRenderTargets recreates it and Shutdown
    /// disposes it.
    /// </summary>
    private RenderTarget2D mDrawBuffer = null;
    
    private THBackgroundSet mBackgroundSet = null;
    public THCamera mCamera = null;
    private THWindow mWindow = null;
    /// <summary>
    /// While this is non-null, Update sends input to this window and not to mWindow or the cursor.
    /// It is set back to null once the window reports that it has finished.
    /// </summary>
    private THInputConfigWindow mInputConfigWindow = null;
    
    /// <summary>
    /// Counts the frames elapsed during the fade-in. Fade-out does not use it; it lowers the
    /// current screen brightness instead.
    /// </summary>
    private float mFadeCount = 0;
    private const float FADE_IN_DURATION = 30;
    private const float FADE_OUT_DURATION = 30;
    
    private THCursorGroup mCursorGroup = null;
    
    private THTextBlock mHeadingText = null;
    private THTextBlock mVideoText = null;
    private THTextBlock mAudioText = null;
    private THTextBlock mControllerConfigurationText = null;
    private THTextBlock mKeyboardConfigurationText = null;
    
    private THTextBlock mWeaponSelectUITitle = null;
    private THTextBlock mWeaponSelectUILinearText = null;
    private THTextBlock mWeaponSelectUIRingText = null;
    
    private THTextBlock mLanguageTitle = null;
    /// <summary>
    /// The list index equals the THLanguageOption value. Highlighting, layout and the language
    /// choice in Update all rely on this.
    /// </summary>
    private List<THTextBlock> mLanguageOptions = new List<THTextBlock>();
    
    /// <summary>
    /// MENU_Y is the y position of the first menu row. MENU_INDENT is both the x indent of the
    /// weapon-style options and the row height of the language grid.
    /// </summary>
    private const int MENU_Y = 56;
    private const int MENU_WIDTH = 256;
    private const int MENU_INDENT = 16;
    
    /// <summary>
    /// The number of language options placed side by side on one row of the grid.
    /// </summary>
    private const int NUM_LANGUAGE_COLUMNS = 4;
    private const float LANGUAGE_COLUMN_SPACING = 16.0f;
    
    
    /// <summary>
    /// The usual flow is FADE_IN, then MAKE_SELECTION (which can switch to INPUT_CONFIG and back),
    /// then FADE_OUT, then LOAD_NEXT.
    /// </summary>
    private enum THOptionsSubState {
      FADE_IN,
      MAKE_SELECTION,
      INPUT_CONFIG,
      FADE_OUT,
      LOAD_NEXT,
      EXIT,
    }
    
    /// <summary>
    /// Initialize does not reset this field, so it starts at FADE_IN only because that is the
    /// enum's first member and the field's default value.
    /// </summary>
    private THOptionsSubState mSubState;

    
    /// <summary>
    /// The window and cursor group are created here, once, and Initialize then fills them.
    /// </summary>
    public THOptionsState(GraphicsDeviceManager deviceManager, ContentManager content) {
      mDeviceManager = deviceManager;
      mContent = content;
      
      mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
      mWindow.SetWindowFrameVisible(false);
      mCursorGroup = new THNearestCursorGroup(mWindow);
    }
    
    /// <summary>
    /// Rebuilds every text block and cursor stop, creates the draw buffer and loads the background.
    /// It must run before Update, Draw or Shutdown.
    /// </summary>
    public override void Initialize() {
      this.SetPaused(false);
      
      mFadeCount = 0;
      
      // Creates mDrawBuffer. Shutdown disposes it without a null check, so Shutdown must not run
      // before this call.
      this.RebuildRenderTargets();
      
      // Set background technique
      THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
      
      // Set up background
      THBackgroundXML backgroundData =
        (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml",
                                                     typeof(THBackgroundXML));
      // Only the first background set is used. If the XML lists none, mBackgroundSet stays null
      // and Update and Draw skip it.
      if (backgroundData.mBackgroundSets.Count > 0) {
        THBackgroundSetData backgroundSetData = backgroundData.mBackgroundSets[0];
        mBackgroundSet = THBackgroundSet.Create(mContent, backgroundSetData);
      }
      
      // Centered camera as usual
      mCamera = new THCamera();
      mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
      mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight()/2);
      
      // Cursor belongs to the menu window
      mCursorGroup.Initialize("CursorSprite");
      mCursorGroup.SetEnableDisableSelections(false);
      
      // The heading sits at y = 16 and is 480 wide, the full window width, so centered alignment
      // centers it across the window.
      mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(),
                                     THGame.mGame.GetText().GetText("OPTIONS_TITLE"),
                                     new Vector2(0, LANGUAGE_COLUMN_SPACING * 1.0f),
                                     480, false);
      mHeadingText.SetAlignment(THTextAlignment.Center);
      // The same RGB value as SELECTION_COLOR.
      mHeadingText.SetColor(new Color(255, 141, 160));
      mWindow.AddComponent(mHeadingText);
      
      mControllerConfigurationText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                                     THGame.mGame.GetText().GetText("OPTIONS_CONTROLLER_CONFIG_TITLE"),
                                                     Vector2.Zero,
                                                     MENU_WIDTH, false);
      // Stops are indexed in the order they are added: controller 0, keyboard 1, video 2, audio 3,
      // linear 4, ring 5, and then the languages. SetCursorAtStop(0) below therefore starts the
      // cursor on controller config.
      mCursorGroup.AddStop(mControllerConfigurationText);
      
      mKeyboardConfigurationText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                                   THGame.mGame.GetText().GetText("OPTIONS_KEYBOARD_CONFIG_TITLE"),
                                                   Vector2.Zero,
                                                   MENU_WIDTH, false);
      mCursorGroup.AddStop(mKeyboardConfigurationText);
      
      mVideoText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                   THGame.mGame.GetText().GetText("VIDEO_TITLE"),
                                   Vector2.Zero,
                                   MENU_WIDTH, false);
      mCursorGroup.AddStop(mVideoText);
      
      mAudioText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                   THGame.mGame.GetText().GetText("AUDIO_TITLE"),
                                   Vector2.Zero,
                                   MENU_WIDTH, false);
      mCursorGroup.AddStop(mAudioText);
      
      mWeaponSelectUITitle = new THTextBlock(THGame.mGame.GetMediumFont(),
                                             THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_UI_TITLE"),
                                             Vector2.Zero,
                                             MENU_WIDTH, false);
      // The weapon-select title and the language title are added as window components and not as
      // stops, so the cursor can't land on them.
      mWindow.AddComponent(mWeaponSelectUITitle);
      
      mWeaponSelectUILinearText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                                  THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_LINEAR"),
                                                  Vector2.Zero,
                                                  240, false);
      mWeaponSelectUILinearText.SetColor(THOptionsState.SELECTION_COLOR);
      mCursorGroup.AddStop(mWeaponSelectUILinearText);
      
      mWeaponSelectUIRingText = new THTextBlock(THGame.mGame.GetMediumFont(),
                                                THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_RING"),
                                                Vector2.Zero,
                                                240, false);
      mWeaponSelectUIRingText.SetColor(THOptionsState.SELECTION_COLOR);
      mCursorGroup.AddStop(mWeaponSelectUIRingText);
      
      mLanguageTitle = new THTextBlock(THGame.mGame.GetMediumFont(),
                                       THGame.mGame.GetText().GetText("OPTIONS_LANGUAGE_TITLE"),
                                       Vector2.Zero,
                                       MENU_WIDTH, false);
      mWindow.AddComponent(mLanguageTitle);
      
      // Casting the loop index to THLanguageOption assumes the enum values run 0..n-1 in
      // declaration order. Each label key is "OPTIONS_" plus the member name, and each label is
      // drawn in that language's own font.
      string[] languageNames = Enum.GetNames(typeof(THLanguageOption));
      
      for (int optionNum = 0 ; optionNum < languageNames.Length ; optionNum++) {
        THLanguageOption language = (THLanguageOption)optionNum;
        THTextBlock languageOption = new THTextBlock(THGame.mGame.GetMediumFont(language),
                                                     THGame.mGame.GetText().GetText("OPTIONS_" + languageNames[optionNum]),
                                                     Vector2.Zero,
                                                     240, false);
        languageOption.SetColor(THOptionsState.SELECTION_COLOR);
        mCursorGroup.AddStop(languageOption);
        
        mLanguageOptions.Add(languageOption);
      }
      
      // Start the cursor at controller config
      mCursorGroup.SetCursorAtStop(0, false);
      
      // Layout measures text bounds, so it must come after every block exists. Highlighting then
      // reflects the saved settings.
      this.UpdateLayout();
      this.UpdateHighlighting();
    }
    
    public override void Shutdown() {
      if (mBackgroundSet != null) {
        mBackgroundSet.Shutdown();
      }
      mDrawBuffer.Dispose();
      
      base.Shutdown();
    }
    
    /// <summary>
    /// Disposes the old buffer before allocating a new one at the current draw size, so a rebuild
    /// does not leave the previous target allocated.
    /// </summary>
    public override void RebuildRenderTargets() {
      if (mDrawBuffer != null) {
        mDrawBuffer.Dispose();
      }
      mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(),
                                                        THGame.mGraphics.GetDrawHeight(), 
                                                        "OptionsState_DrawBuffer");
    }
    
    /*
    Lays out the options screen.
    */
    internal void UpdateLayout() {
      // Finds the widest element, so the whole menu can be centered as one column.
      float longestOptionLength = mControllerConfigurationText.GetBounds().Width;
      longestOptionLength = Math.Max(longestOptionLength, mKeyboardConfigurationText.GetBounds().Width);
      longestOptionLength = Math.Max(longestOptionLength, mVideoText.GetBounds().Width);
      longestOptionLength = Math.Max(longestOptionLength, mAudioText.GetBounds().Width);
      longestOptionLength = Math.Max(longestOptionLength, mWeaponSelectUITitle.GetBounds().Width);
      longestOptionLength = Math.Max(longestOptionLength, mLanguageTitle.GetBounds().Width);
      
      string[] languageNames = Enum.GetNames(typeof(THLanguageOption));
      // Rows are ceil(count / 4), so 6 languages give 2 rows. Both loops below use this: the outer
      // loop steps through rows and the inner loop through the positions within a row.
      int numLanguageRows = (int)(Math.Ceiling((double)languageNames.Length / (double)NUM_LANGUAGE_COLUMNS));
      
      
      int optionNum = 0;
      float longestColumnLength = 0.0f;
      for (int column = 0 ; column < numLanguageRows ; column++) {
        for (int row = 0 ; (row < NUM_LANGUAGE_COLUMNS) && (optionNum < languageNames.Length); optionNum++, row++) {
          THTextBlock optionTextBlock = mLanguageOptions[optionNum];
          // Every grid column takes the widest label plus 16 px of spacing.
          longestColumnLength = Math.Max(longestColumnLength, optionTextBlock.GetBounds().Width + LANGUAGE_COLUMN_SPACING);
        }
      }
      // The grid width is four column widths. A widest label of 60 gives columns of 76 and a grid
      // of 304.
      longestOptionLength = Math.Max(longestOptionLength, longestColumnLength * (float)NUM_LANGUAGE_COLUMNS);

      
      // The width is cast to int before dividing, so the division is integer. A longest width of
      // 304 gives (480 - 304) / 2 = 88.
      int menuX = (int)(THOptionsState.WINDOW_BOUNDS.Width - longestOptionLength) / 2;
      int menuY = MENU_Y;
      mControllerConfigurationText.SetPosition(new Vector2(menuX, menuY));
      // The fixed rows are spaced 24 px apart.
      menuY += 24;
      
      mKeyboardConfigurationText.SetPosition(new Vector2(menuX, menuY));
      menuY += 24;
      
      mVideoText.SetPosition(new Vector2(menuX, menuY));
      menuY += 24;
      
      mAudioText.SetPosition(new Vector2(menuX, menuY));
      menuY += 24;
      
      // Weapon Select UI indented on one row
      mWeaponSelectUITitle.SetPosition(new Vector2(menuX, menuY));
      menuY += 24;
      mWeaponSelectUILinearText.SetPosition(new Vector2(menuX + MENU_INDENT, menuY));
      // Ring follows on the same row as linear: its x is linear's x plus linear's width plus a 16
      // px gap.
      mWeaponSelectUIRingText.SetPosition(new Vector2(menuX + MENU_INDENT + mWeaponSelectUILinearText.GetBounds().Width + LANGUAGE_COLUMN_SPACING,
                                                      menuY));
      menuY += 24;
      
      // Language title
      mLanguageTitle.SetPosition(new Vector2(menuX, menuY));
      menuY += 24;
      
      // Language options in columns
      optionNum = 0;
      for (int column = 0 ; column < numLanguageRows ; column++) {
        for (int row = 0 ; (row < NUM_LANGUAGE_COLUMNS) && (optionNum < mLanguageOptions.Count); optionNum++, row++) {
          THTextBlock optionTextBlock = mLanguageOptions[optionNum];
          // Each label starts one extra 16 px spacing in from menuX. With menuX 88 and columns of
          // 76, the third label lands at 88 + 2 × 76 + 16 = 256.
          optionTextBlock.SetPosition(new Vector2(menuX + row * longestColumnLength + LANGUAGE_COLUMN_SPACING, menuY));
        }
        // Language rows advance by 16 px, not by the 24 px used for the other rows.
        menuY += MENU_INDENT;
      }

      
      // Re-places the cursor on its current stop so that it follows the stop's new position.
      mCursorGroup.SetCursorAtStop(mCursorGroup.GetCurrentIndex());
    }
    
    /// <summary>
    /// Switches the game language and then re-fetches the font and string for every block, because
    /// both depend on the language. Each language label keeps its own language's font, but its text
    /// is re-fetched in the new language. The layout is redone because text widths change.
    /// </summary>
    internal void UpdateLanguage(THLanguageOption option) {
      THGame.mGame.InitializeLanguage(option);
      
      mHeadingText.SetFont(THGame.mGame.GetHeadingFont());
      mHeadingText.SetText(THGame.mGame.GetText().GetText("OPTIONS_TITLE"));
      
      mVideoText.SetFont(THGame.mGame.GetMediumFont());
      mVideoText.SetText(THGame.mGame.GetText().GetText("VIDEO_TITLE"));
      
      mAudioText.SetFont(THGame.mGame.GetMediumFont());
      mAudioText.SetText(THGame.mGame.GetText().GetText("AUDIO_TITLE"));
      
      mControllerConfigurationText.SetFont(THGame.mGame.GetMediumFont());
      mControllerConfigurationText.SetText(THGame.mGame.GetText().GetText("OPTIONS_CONTROLLER_CONFIG_TITLE"));
      
      mKeyboardConfigurationText.SetFont(THGame.mGame.GetMediumFont());
      mKeyboardConfigurationText.SetText(THGame.mGame.GetText().GetText("OPTIONS_KEYBOARD_CONFIG_TITLE"));
      
      mWeaponSelectUITitle.SetFont(THGame.mGame.GetMediumFont());
      mWeaponSelectUITitle.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_UI_TITLE"));
      
      mWeaponSelectUILinearText.SetFont(THGame.mGame.GetMediumFont());
      mWeaponSelectUILinearText.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_LINEAR"));
      
      mWeaponSelectUIRingText.SetFont(THGame.mGame.GetMediumFont());
      mWeaponSelectUIRingText.SetText(THGame.mGame.GetText().GetText("OPTIONS_WEAPON_SELECT_RING"));
      
      mLanguageTitle.SetFont(THGame.mGame.GetMediumFont());
      mLanguageTitle.SetText(THGame.mGame.GetText().GetText("OPTIONS_LANGUAGE_TITLE"));
      
      for (int optionNum = 0 ; optionNum < mLanguageOptions.Count ; optionNum++) {
        THLanguageOption langOption = (THLanguageOption)optionNum;
        mLanguageOptions[optionNum].SetFont(THGame.mGame.GetMediumFont(langOption));
        mLanguageOptions[optionNum].SetText(THGame.mGame.GetText().GetText("OPTIONS_" + langOption.ToString()));
      }
      
      this.UpdateLayout();
    }
    
    /// <summary>
    /// Enables exactly one weapon-style option: linear for LINEAR, and ring for any other style.
    /// </summary>
    internal void UpdateHighlighting() {
      // Update weapon select UI highlighting
      if ((THGame.mGame.GetSettingsData().mItemSelectUI == THItemSelectUIStyle.LINEAR)) {
        mWeaponSelectUILinearText.SetEnabled(true);
        mWeaponSelectUIRingText.SetEnabled(false);
      }
      else {
        mWeaponSelectUILinearText.SetEnabled(false);
        mWeaponSelectUIRingText.SetEnabled(true);
      }
      
      // Update language highlighting
      THLanguageOption language;
      // Uses the player's saved choice only if one was made; otherwise it uses the language the
      // game is currently running in.
      if (THGame.mGame.GetSettingsData().mLanguageSet == true) {
        language = THGame.mGame.GetSettingsData().mLanguage;
      }
      else {
        language = THGame.mGame.GetLanguage();
      }
      // If the language value has no matching index, no language option is enabled.
      for (int i = 0 ; i < mLanguageOptions.Count ; i++) {
        if (i == (int)language) {
          mLanguageOptions[i].SetEnabled(true);
        }
        else {
          mLanguageOptions[i].SetEnabled(false);
        }
      }
    }

    
    /// <summary>
    /// The background always animates. Input reaches either the input-config window or the main
    /// window and cursor, never both in the same frame. The method returns false only in LOAD_NEXT
    /// and true in every other case.
    /// </summary>
    public override bool Update(float elapsedFrames, float elapsedMusicFrames) {
      if (mBackgroundSet != null) {
        mBackgroundSet.Update(elapsedFrames, mCamera);
      }
      
      if (mInputConfigWindow != null) {
        mInputConfigWindow.Update(elapsedFrames);
        if (mInputConfigWindow.IsFinished()) {
          // During INPUT_CONFIG the window is closed first and the state returns to
          // MAKE_SELECTION. The main window still gets no updates until this reports that the
          // config window has finished.
          mInputConfigWindow = null;
        }
      }
      else if (mWindow != null) {
        mWindow.Update(elapsedFrames);
        mCursorGroup.Update(elapsedFrames);
      }
      
      switch (mSubState) {
      case THOptionsSubState.FADE_IN:
        mFadeCount += elapsedFrames;
        // The brightness ramps linearly: after 15 of the 30 frames it is 0.5. The clamp keeps any
        // overshoot at 1.
        float brightness = mFadeCount / FADE_IN_DURATION;
        brightness = MathHelper.Clamp(brightness, 0.0f, 1.0f);
        THGame.mGraphics.SetScreenBrightness(brightness);
        
        if (mFadeCount >= FADE_IN_DURATION) {
          mSubState = THOptionsSubState.MAKE_SELECTION;
        }
        break;
      case THOptionsSubState.MAKE_SELECTION:
        if (THGame.mGame.mInput.CancelDepressed()) {
          // Settings are saved on every cancel, before the code checks whether leaving is allowed.
          THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(),
                                                   "Settings.xml");
          
          bool doFade = true;
          // Only a fresh out-of-disk-space result blocks leaving; it shows the dialog instead.
          // Clearing the dirty flag means a second cancel with the same result goes ahead. Any
          // other failure also lets the screen leave.
          if (THSaveManager.GetSaveResult() != THSaveResult.Ok) {
            if (THSaveManager.mSaveResultDirty == true) {
              THSaveManager.mSaveResultDirty = false;
              
              if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace) {
                THSaveManager.DisplayOutOfSpaceDialog();
                doFade = false;
              }
            }
          }
          
          if (doFade == true) {
            THGame.mGame.mAudio.mDialogCloseSound.Play();
            // Cancel always returns to the title state.
            mNextState = new THTitleState(mDeviceManager, mContent, false);
            mSubState = THOptionsSubState.FADE_OUT;
          }
        }
        else if ((THGame.mGame.mInput.ActionDepressed(THInputActions.Jump)) ||
                 (THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))) {
          THGame.mGame.mAudio.mGenericConfirmSound.Play();
          // The cast uses 'as', so a stop that is not a text block becomes null and will not match
          // any language.
          THTextBlock currentStop = mCursorGroup.GetCurrentStop() as THTextBlock;
          
          // Stops are matched by reference, and the list index is the language enum value. Text is
          // rebuilt when the choice differs from the stored language or no language has been set yet.
          if (mLanguageOptions.Contains(currentStop)) {
            THLanguageOption language = (THLanguageOption)mLanguageOptions.IndexOf(currentStop);
            if ((THGame.mGame.GetSettingsData().mLanguage != language) ||
                (THGame.mGame.GetSettingsData().mLanguageSet == false)) {
              THGame.mGame.GetSettingsData().mLanguage = language;
              THGame.mGame.GetSettingsData().mLanguageSet = true;
              
              this.UpdateLanguage(language);
            }
          }
          else if (mCursorGroup.GetCurrentStop() == mControllerConfigurationText) {
            // Both config windows are built with the same 464 × 256 bounds, set 8 px in from the
            // left and top of the 480 × 270 window.
            mInputConfigWindow = new THControllerConfigWindow(mContent, "FramePink", new RectangleF(8.0f, 8.0f, 464.0f, 256.0f), false);
            mInputConfigWindow.Initialize();
            mInputConfigWindow.Open(true);
            
            mSubState = THOptionsSubState.INPUT_CONFIG;
          }
          else if (mCursorGroup.GetCurrentStop() == mKeyboardConfigurationText) {
            mInputConfigWindow = new THKeyboardConfigWindow(mContent, "FramePink", new RectangleF(8.0f, 8.0f, 464.0f, 256.0f), false);
            mInputConfigWindow.Initialize();
            mInputConfigWindow.Open(true);
            
            mSubState = THOptionsSubState.INPUT_CONFIG;
          }
          else if (mCursorGroup.GetCurrentStop() == mVideoText) {
            mNextState = new THVideoOptionsState(mDeviceManager, mContent);
            mSubState = THOptionsSubState.FADE_OUT;
            // Breaks out of the switch, so the highlighting refresh is skipped when the screen is
            // leaving.
            break;
          }
          else if (mCursorGroup.GetCurrentStop() == mAudioText) {
            mNextState = new THAudioOptionsState(mDeviceManager, mContent);
            mSubState = THOptionsSubState.FADE_OUT;
            break;
          }
          else if (mCursorGroup.GetCurrentStop() == mWeaponSelectUILinearText) {
            THGame.mGame.GetSettingsData().mItemSelectUI = THItemSelectUIStyle.LINEAR;
          }
          else if (mCursorGroup.GetCurrentStop() == mWeaponSelectUIRingText) {
            THGame.mGame.GetSettingsData().mItemSelectUI = THItemSelectUIStyle.RING;
          }
          
          // Runs after a language, input-config or weapon-style confirm, so the enabled options
          // always match the settings.
          this.UpdateHighlighting();
        }
        break;
      case THOptionsSubState.INPUT_CONFIG:
        // Adjust input bindings
        THInputConfigResult result = mInputConfigWindow.GetInput(elapsedFrames);
        if (result != THInputConfigResult.CONTINUE) {
          mInputConfigWindow.Close();
          mSubState = THOptionsSubState.MAKE_SELECTION;
        }
        break;
      case THOptionsSubState.FADE_OUT:
        // Fade-out lowers the current brightness, not a counter. From full brightness it takes 30
        // frames, and from a partial level it takes fewer.
        float brightness2 = THGame.mGraphics.GetScreenBrightness();
        brightness2 -= elapsedFrames / FADE_OUT_DURATION;
        brightness2 = MathHelper.Clamp(brightness2, 0.0f, 1.0f);
        THGame.mGraphics.SetScreenBrightness(brightness2);
        
        // The clamp makes brightness land on exactly 0, so this equality test is reached.
        if (brightness2 == 0.0f) {
          mSubState = THOptionsSubState.LOAD_NEXT;
        }
        break;
      case THOptionsSubState.LOAD_NEXT:
        // By this point an earlier branch has set mNextState to the title, video or audio state.
        return false;
      }
      
      return true;
    }
    
    public override RenderTarget2D Draw(SpriteBatch spriteBatch) {
      THGame.mGame.mAudio.GetBeatCount();
      // The draw order is background, then the main window, then the config window on top. The
      // filled buffer is returned to the caller.
      THGame.mGraphics.SetRenderTarget(mDrawBuffer);
      if (mBackgroundSet != null) {
        mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
      }

      if (mWindow != null) {
        mWindow.Draw(spriteBatch);
      }
      if (mInputConfigWindow != null) {
        mInputConfigWindow.Draw(spriteBatch);
      }
      
      return mDrawBuffer;
    }
  }
}
