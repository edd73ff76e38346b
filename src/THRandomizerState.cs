/*
 * Runs the randomizer setup menu as one game state. The constructor creates the frame window, the
 * cursor group and the seed entry window. Initialize then lays out the text and cursor stops,
 * reads the continue save from slot 4 and sets the highlighting. Update drives a sub-state machine
 * (fade in, optional corrupted-save message, menu selection, seed entry, fade out) and returns
 * false once the screen is done; by then mNextState has been chosen during selection. Seed,
 * difficulty and progression choices live in the global settings data, which the Go and Continue
 * paths write to disk before play starts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using WelveRex.Source.Engine;

namespace WelveRex
{
    class THRandomizerState : THGameState
    {

        /// <summary>
        /// Built only when Go is chosen, from the numeric value of mCurrentSeed; its OutputDict
        /// becomes the new save's item randomization table.
        /// </summary>
        public Generator RandGen;

        /// <summary>
        /// Update starts in FADE_IN (the enum's first value) and moves to FILE_ERROR or
        /// MAKE_SELECTION. From MAKE_SELECTION it goes to SEED_INPUT and back, or to FADE_OUT and
        /// then LOAD_NEXT, where Update returns false.
        /// </summary>
        private enum THRandomizerSubState
        {
            FADE_IN,
            FILE_ERROR,
            MAKE_SELECTION,
            FADE_OUT,
            LOAD_NEXT,
            SEED_INPUT,
            OPTIONS_INPUT,
            EXIT
        };

        /// <summary>
        /// Full 480x270 screen area used for the main window. It is also used to center the seed
        /// window through mCenterWindow.
        /// </summary>
        public static RectangleF WINDOW_BOUNDS = new RectangleF(0, 0, 480, 270);


        /// <summary>
        /// Field initializers run before this body, so mCenterWindow and mCurrentSeed are already
        /// set here, and mCurrentSeed, mBestSeed and mLastSeed hold the settings as they were when
        /// this state was constructed.
        /// </summary>
        public THRandomizerState(GraphicsDeviceManager deviceManager, ContentManager content, bool restartMusic, bool konamiEntered = false)
        {
            // The two icons show whichever buttons are bound to Jump and Drone. In MAKE_SELECTION
            // on the seed stop, Jump rolls a random seed and Drone opens the seed entry window.
            mSelectButton = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Jump));
            mOptionsButton = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
            mDeviceManager = deviceManager;
            mContent = content;
            mRestartMusic = restartMusic;
            // The window holds every text block and icon added in Initialize, and it draws them as
            // one unit in Draw.
            mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
            mWindow.SetWindowFrameVisible(false);
            // Starts with no stops; Initialize adds them in screen order, and stop indices depend
            // on that order.
            mCursorGroup = new THSequentialCursorGroup(mWindow);

            // Initialize the seed window
            mSeedWindow = new THSeedWindow(content, "FrameInner", new RectangleF(mCenterWindow[0], mCenterWindow[1], SEED_MENU_WIDTH, SEED_MENU_HEIGHT), false);

            // Set up Konami Code entry
            mKonamiEntered = konamiEntered;
        }

        /// <summary>
        /// Both fades are measured in frames. FADE_OUT also divides by FADE_IN_DURATION, so the two
        /// constants are kept equal here.
        /// </summary>
        private const float FADE_IN_DURATION = 30.0f;
        private const float FADE_OUT_DURATION = 30.0f;
        private THRandomizerSubState mSubState; //The state of this state
        private float mFadeCount;  //A generic count for fade in/out times
        private bool mRestartMusic; //If true when entered, the music will be stopped and restarted
        private bool mFadeMusic = true;  //If true when exiting, the music will fade out
        /// <summary>
        /// When true, the Go path adds the PasswordTool item record to the new save.
        /// </summary>
        bool mKonamiEntered;

        /// <summary>
        /// Must run after the constructor, because it fills the window and cursor group the
        /// constructor created. It also creates the draw buffer that Draw renders into.
        /// </summary>
        public override void Initialize()
        {
            SetPaused(false);
            mFadeCount = 0.0f;
            // Disposes any previous buffer and creates one at the current draw size, so Draw
            // always has a target.
            RebuildRenderTargets();

            // Only when the caller asked for it: the current song is paused and the menu song is
            // started again.
            if (mRestartMusic)
            {
                THGame.mGame.mAudio.PauseSong();
                THGame.mGame.mAudio.PlaySong("WelveRex2", true, false);
            }

            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
            THBackgroundXML xml;
            xml = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
            // Only the first background set in the file is used; if the file lists none,
            // mBackgroundSet stays null and Update, Draw and Shutdown skip it.
            if (xml.mBackgroundSets.Count > 0)
            {
                THBackgroundSetData data;
                data = xml.mBackgroundSets[0];
                mBackgroundSet = THBackgroundSet.Create(mContent, data);
            }

            // The camera covers exactly the draw area and is centered on it, so the background is
            // drawn unscrolled.
            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);

            // Stops added below form the cursor order: Continue (only when a save exists), Seed,
            // Go, Normal, Hard, the three progression entries, then Options.
            mCursorGroup.Initialize("CursorSprite");
            mCursorGroup.SetEnableDisableSelections(false);
            mSeedWindow.Initialize();

            // Heading text.
            mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("RANDOMIZER_TITLE"), new Vector2(0, 10), 480, false);
            mHeadingText.SetAlignment(THTextAlignment.Center);
            mHeadingText.SetColor(new Color(255, 141, 160));
            mWindow.AddComponent(mHeadingText);

            // Description text.
            mDescriptionText = new THTextBlock(THGame.mGame.GetRandomizerSmallFont(), THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION"), new Vector2(DESCRIPTION_X, DESCRIPTION_Y), DESCRIPTION_WIDTH, false);
            mDescriptionText.SetSpacing((float)1.5);
            mDescriptionText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            mWindow.AddComponent(mDescriptionText);

            // Action descriptions for Seed.
            mDescriptionAction1 = new THTextBlock(THGame.mGame.GetSmallFont(), "", new Vector2(DESCRIPTION_X, 97), DESCRIPTION_WIDTH, false);
            mDescriptionAction1.SetSpacing((float)1.5);
            mDescriptionAction1.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            mWindow.AddComponent(mDescriptionAction1);

            mDescriptionAction2 = new THTextBlock(THGame.mGame.GetSmallFont(), "", new Vector2(DESCRIPTION_X, 97 + 16), DESCRIPTION_WIDTH, false);
            mDescriptionAction2.SetSpacing((float)1.5);
            mDescriptionAction2.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            mWindow.AddComponent(mDescriptionAction2);

            // The x of 270 is only a starting place; UpdateDesc moves both blocks to sit just
            // right of the button icons.
            mDescriptionText1 = new THTextBlock(THGame.mGame.GetSmallFont(), "", new Vector2(270, 97), DESCRIPTION_WIDTH, false);
            mDescriptionText1.SetSpacing((float)1.5);
            mDescriptionText1.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            mWindow.AddComponent(mDescriptionText1);

            mDescriptionText2 = new THTextBlock(THGame.mGame.GetSmallFont(), "", new Vector2(270, 97 + 16), DESCRIPTION_WIDTH, false);
            mDescriptionText2.SetSpacing((float)1.5);
            mDescriptionText2.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            mWindow.AddComponent(mDescriptionText2);

            // Create the ButtonImages
            xOffset = OPTION_X;
            yOffset = OPTION_Y;

            Vector2 cancelIconPos = new Vector2(xOffset, yOffset);
            Vector2 confirmIconPos = new Vector2(xOffset, yOffset);

            // The Vector2 argument is a copy, so confirmIconPos and cancelIconPos are not changed
            // by the call.
            AddButtonImage(confirmIconPos, xOffset, yOffset, mSelectButton);
            yOffset = (int)mSelectButton.GetPosition().Y + (int)mOptionsButton.GetBounds().Height + 1;
            AddButtonImage(cancelIconPos, xOffset, yOffset, mOptionsButton);

            // Menu text.
            xOffset = MENU_X;
            yOffset = MENU_Y;
            mContinueText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_CONTINUE"), new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            mWindow.AddComponent(mContinueText);

            // Get save file 5 as a potential continue option
            mRandomizerSave = THGame.mGame.GetSaveManager().LoadGame(4);

            // A null result means slot 4 held nothing loadable. In that case Continue is shown
            // disabled and is never a cursor stop.
            if (mRandomizerSave != null)
            {
                // Update Randomizer difficulty save if coming from other randomizer difficulty
                if (mRandomizerSave.mRandomizerDifficulty == RandomizerDifficultySetting.EASY ||
                    mRandomizerSave.mRandomizerDifficulty == RandomizerDifficultySetting.NORMAL ||
                    mRandomizerSave.mRandomizerDifficulty == RandomizerDifficultySetting.HARD
                    )
                {
                    // Only EASY, NORMAL and HARD are rewritten, each to whatever MigrateDifficulty
                    // returns for it; any other value is kept. The change is made only to the
                    // in-memory copy.
                    mRandomizerSave.mRandomizerDifficulty = mRandomizerSave.MigrateDifficulty(mRandomizerSave.mRandomizerDifficulty);
                }

                // Set up the continue button
                mSpeedrunUI = new THSpeedrunUI(null, mRandomizerSave, false);
                mSpeedrunUI.SetFont(THGame.mGame.GetMediumFont());
                // The run timer sits 16 pixels right of the Continue label, on the label's row,
                // because yOffset still equals MENU_Y at this point.
                mSpeedrunUI.SetLeftPosition(new Vector2(mContinueText.GetBounds().Right + 8 * 2, yOffset));
                // Adding Continue as a stop only in this branch guarantees mRandomizerSave is
                // non-null whenever the Continue handler in Update runs.
                mCursorGroup.AddStop(mContinueText);
            }
            else
            {
                // Disabled text is not a stop, so the cursor starts on the seed entry instead.
                mContinueText.SetEnabled(false);
            }
            // Rows below advance by the previous block's height plus 6 pixels, or by a flat 16 for
            // the option lists.
            yOffset += (int)mContinueText.GetBounds().Height;
            yOffset += 6;

            // The flag is cleared before the check, so the corrupted-save message appears at most
            // once per load result.
            if (THSaveManager.mLoadResultDirty)
            {
                THSaveManager.mLoadResultDirty = false;
                if (THSaveManager.GetLoadResult() == THSaveResult.Corrupted)
                {
                    // A non-null mConfirmBox is what sends FADE_IN into FILE_ERROR instead of
                    // straight into the menu. The box opens with its text fully shown.
                    mConfirmBox = new THMessageBox(THGame.mGame.GetText().GetText("PS4_SAVE_CORRUPTED"), THMessageBoxFlags.OK,
                        THMessageBoxFlags.OK, THGame.mGame.mContent, new RectangleF(148, 48, 192, 32), true);
                    mConfirmBox.Initialize();
                    mConfirmBox.SkipTeletype();
                    mConfirmBox.Open(true);
                }
            }

            // Randomized seed
            temp_text = THGame.mGame.GetText().GetText("RANDOMIZER_SEED") + " " + THGame.mGame.GetSettingsData().mRandomizerSeed;
            // Uses the localized seed label here. Later updates in Update and UpdateSeed paths
            // rebuild this text with a fixed "SEED " prefix.
            mSeedText = new THTextBlock(THGame.mGame.GetMediumFont(), temp_text, new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            mCursorGroup.AddStop(mSeedText);
            yOffset += (int)mSeedText.GetBounds().Height;
            yOffset += 6;
          

            // Go
            mGoText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_GO"), new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            // Go must be a stop of its own; Update compares the current stop against mGoText by
            // reference to start a new run.
            mCursorGroup.AddStop(mGoText);
            yOffset += (int)mGoText.GetBounds().Height;
            yOffset += 6;

            // Difficulty
            THTextBlock difficultyText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_DIFFICULTY"), new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            // Section labels are added to the window only, so the cursor skips them.
            mWindow.AddComponent(difficultyText);
            yOffset += 16;

            // Option entries are indented by MENU_INDENT and narrowed by the same amount, so their
            // right edge lines up with the unindented rows.
            mDifficultyNormalText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL"), new Vector2(xOffset + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mDifficultyNormalText.SetColor(new Color(255, 141, 160));
            mCursorGroup.AddStop(mDifficultyNormalText);
            yOffset += 16;

            mDifficultyHardText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("DIFFICULTY_HARD"), new Vector2(xOffset + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mDifficultyHardText.SetColor(new Color(255, 141, 160));
            mCursorGroup.AddStop(mDifficultyHardText);
            yOffset += 16;

            // Progression 
            THTextBlock progressionText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("RANDOMIZER_PROGRESSION"), new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            mWindow.AddComponent(progressionText);
            yOffset += 16;

            // The three progression entries map, in order, to DEFAULT, ADVANCED and MASOCHIST,
            // both in UpdateHighlighting and in the selection handler.
            mProgressionEasyText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PROGRESSION_EASY"), new Vector2(xOffset + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mProgressionEasyText.SetColor(new Color(255, 141, 160));
            mCursorGroup.AddStop(mProgressionEasyText);
            yOffset += 16;

            mProgressionNormalText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PROGRESSION_NORMAL"), new Vector2(xOffset + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mProgressionNormalText.SetColor(new Color(255, 141, 160));
            mCursorGroup.AddStop(mProgressionNormalText);
            yOffset += 16;

            mProgressionHardText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("PROGRESSION_HARD"), new Vector2(xOffset + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mProgressionHardText.SetColor(new Color(255, 141, 160));
            mCursorGroup.AddStop(mProgressionHardText);
            yOffset += 16;

            // Options
            mOptionsText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("OPTIONS_TEXT"), new Vector2(xOffset, yOffset), MENU_WIDTH, false);
            // Choosing this stop leaves for the options screen without fading the music.
            mCursorGroup.AddStop(mOptionsText);
            yOffset += 16;

            // Best speedrun time
            string bestTime = THGame.mGame.GetText().GetText("RANDOMIZER_BEST_TIME") + THUtil.FramesToString((int)Math.Round(THGame.mGame.GetSettingsData().mBestRandoEffectiveTimeFrames), true);
            temp_text = bestTime + "  " + THGame.mGame.GetText().GetText("FINAL_SEED") + mBestSeed;
            // The stored best time is in frames and is rounded to a whole frame before formatting.
            // The seed shown beside it was read from settings when this state was built.
            THTextBlock bestTimeText = new THTextBlock(THGame.mGame.GetMediumFont(), temp_text, new Vector2(0, BEST_TIME_Y), 480, false);
            bestTimeText.SetAlignment(THTextAlignment.Center);
            mWindow.AddComponent(bestTimeText);

            // Last speedrun time
            string lastTime = THGame.mGame.GetText().GetText("RANDOMIZER_LAST_TIME") + THUtil.FramesToString((int)Math.Round(THGame.mGame.GetSettingsData().mLastRandoEffectiveTimeFrames), true);
            temp_text = lastTime + "  " + THGame.mGame.GetText().GetText("FINAL_SEED") + mLastSeed;

            // For Japanese text the last-time line starts 8 pixels right of the best-time block's
            // left edge; otherwise at x 0. Its y of 246 sits 16 below BEST_TIME_Y.
            float last_adjust = THGame.mGame.GetSettingsData().mLanguage == THLanguageOption.Japanese ? bestTimeText.GetBounds().X + 8 : 0;

            THTextBlock lastTimeText = new THTextBlock(THGame.mGame.GetMediumFont(), temp_text, new Vector2(last_adjust, 246), 480, false);
            lastTimeText.SetAlignment(THTextAlignment.Center);
            mWindow.AddComponent(lastTimeText);

            // Sets enabled and disabled looks to match the saved settings before the first frame.
            UpdateHighlighting();
            // Stop 0 is Continue when a save exists, otherwise the seed entry.
            mCursorGroup.SetCursorAtStop(0, false);
        }

        /// <summary>
        /// Sets the component's position from x and y and adds it to the main window. The buttonPos
        /// parameter is only a scratch value whose incoming coordinates are ignored.
        /// </summary>
        public void AddButtonImage(Vector2 buttonPos, float x, float y, THUIComponent mButton)
        {
            buttonPos.X = x;
            buttonPos.Y = y;
            mButton.SetPosition(buttonPos);
            mWindow.AddComponent(mButton);
        }

        /// <summary>
        /// Releases the background set if one was loaded and the draw buffer before base shutdown.
        /// The draw buffer is disposed without a null check, so Initialize must have run first.
        /// </summary>
        public override void Shutdown()
        {
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Shutdown();
            }
            mDrawBuffer.Dispose();
            base.Shutdown();
        }

        /// <summary>
        /// Disposing before replacing keeps only one GPU buffer alive. The same method serves the
        /// first build from Initialize and later rebuilds.
        /// </summary>
        public override void RebuildRenderTargets()
        {
            if (mDrawBuffer != null)
            {
                mDrawBuffer.Dispose();
            }

            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "SpeedrunState_DrawBuffer");
        }

        /// <summary>
        /// Each option group shows its current setting as the one enabled entry, with the others
        /// disabled. A setting value outside the listed cases matches no branch, and those entries
        /// keep whatever state they last had; this includes the EASY, NORMAL and HARD progression
        /// values.
        /// </summary>
        internal void UpdateHighlighting()
        {
            // Difficulty
            if (THGame.mGame.GetSettingsData().mSpeedRunDifficulty == THDifficultySetting.NORMAL)
            {
                mDifficultyNormalText.SetEnabled(true);
                mDifficultyHardText.SetEnabled(false);
            }
            else if (THGame.mGame.GetSettingsData().mSpeedRunDifficulty == THDifficultySetting.HARD)
            {
                mDifficultyNormalText.SetEnabled(false);
                mDifficultyHardText.SetEnabled(true);
            }

            // Progression
            if (THGame.mGame.GetSettingsData().mRandomizerDifficulty == RandomizerDifficultySetting.DEFAULT)
            {
                mProgressionEasyText.SetEnabled(true);
                mProgressionNormalText.SetEnabled(false);
                mProgressionHardText.SetEnabled(false);
            }
            else if (THGame.mGame.GetSettingsData().mRandomizerDifficulty == RandomizerDifficultySetting.ADVANCED)
            {
                mProgressionEasyText.SetEnabled(false);
                mProgressionNormalText.SetEnabled(true);
                mProgressionHardText.SetEnabled(false);
            }
            else if (THGame.mGame.GetSettingsData().mRandomizerDifficulty == RandomizerDifficultySetting.MASOCHIST)
            {
                mProgressionEasyText.SetEnabled(false);
                mProgressionNormalText.SetEnabled(false);
                mProgressionHardText.SetEnabled(true);
            }
        }

        /// <summary>
        /// Called once per frame; returns true while this state stays active and false once the
        /// fade out has finished. The shared updates before the switch run in every sub-state.
        /// </summary>
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // The seed window animates only while visible; it becomes visible when the Drone
            // button opens it.
            if (mSeedWindow.GetVisible())
            {
                mSeedWindow.Update(elapsedFrames);
            }

            // While the menu is up, the loaded save's effective frame count keeps growing by
            // elapsedFrames. That grown value is what the Continue path carries into play.
            if (mSpeedrunUI != null && mRandomizerSave != null)
            {
                mRandomizerSave.mEffectiveFrames += elapsedFrames;
                mSpeedrunUI.Update(elapsedFrames);
            }

            if (mBackgroundSet != null)
            {
                mBackgroundSet.Update(elapsedFrames, mCamera);
            }

            if (mWindow != null)
            {
                mWindow.Update(elapsedFrames);
            }
            // Runs every frame, so the description panel and button icons always follow the
            // current cursor stop, even during fades or seed entry.
            UpdateDesc(mCursorGroup.GetCurrentStop());

            // Only MAKE_SELECTION updates the cursor group, so the cursor cannot move during
            // fades, the error message or seed entry.
            switch (mSubState)
            {
                // Brightness rises linearly from 0 to 1 over FADE_IN_DURATION frames.
                case THRandomizerSubState.FADE_IN:
                    mFadeCount += elapsedFrames;

                    // For example, after 15 frames the brightness is 15 / 30 = 0.5. The clamp
                    // keeps an overshoot such as 31 frames at 1.
                    float brightness = mFadeCount / FADE_IN_DURATION;
                    brightness = MathHelper.Clamp(brightness, 0, 1);
                    THGame.mGraphics.SetScreenBrightness(brightness);

                    if (mFadeCount >= FADE_IN_DURATION)
                    {
                        if (mConfirmBox != null)
                        {
                            mSubState = THRandomizerSubState.FILE_ERROR;
                        }
                        else
                        {
                            mSubState = THRandomizerSubState.MAKE_SELECTION;
                        }
                    }
                    break;
                // Runs the corrupted-save message until it is answered. UpdateLoop reports
                // CONTINUE while the box is still open.
                case THRandomizerSubState.FILE_ERROR:
                    {
                        THMessageboxResult result = mConfirmBox.UpdateLoop(elapsedFrames);
                        // Only OK returns to the menu and drops the box, which also stops Draw
                        // from drawing it. Any other final result leaves the state here.
                        if (result != THMessageboxResult.CONTINUE)
                        {
                            if (result == THMessageboxResult.OK)
                            {
                                mSubState = THRandomizerSubState.MAKE_SELECTION;
                                mConfirmBox = null;
                            }
                        }
                    }
                    break;

                case THRandomizerSubState.MAKE_SELECTION:
                    // Inputs below form an else-if chain, so at most one action is handled per
                    // frame, with Cancel checked first.
                    mCursorGroup.Update(elapsedFrames);
                    if (THGame.mGame.mInput.CancelDepressed())
                    {
                        THGame.mGame.mAudio.mDialogCloseSound.Play();

                        mNextState = new THTitleState(mDeviceManager, mContent, false);
                        // Going back to the title skips the music fade, so the song keeps its
                        // volume.
                        mFadeMusic = false;
                        mSubState = THRandomizerSubState.FADE_OUT;
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
                    {

                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
                    {
                        // Drone only acts on the seed stop; on every other stop it is consumed and
                        // does nothing.
                        if (mCursorGroup.GetCurrentStop() == mSeedText)
                        {
                            if (mSpeedrunUI != null)
                            {
                                // Moves the run timer off screen at y -100 so it is not drawn over
                                // the seed window. SEED_INPUT puts it back when the window closes.
                                mSpeedrunUI.SetLeftPosition(new Vector2(0, -100));
                            }

                            mSeedWindow.SetVisible(true);
                            mSeedWindow.Open(true);
                            mSubState = THRandomizerSubState.SEED_INPUT;
                            // Index 1 is the seed stop only when the Continue stop exists; without
                            // a save, index 1 is Go.
                            mCursorGroup.SetCursorAtStop(1);
                        }
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
                    {
                        // Jump and Menu both confirm. The action depends on which stop is current,
                        // and highlighting is refreshed after any of them.
                        if (mCursorGroup.GetCurrentStop() == mGoText)
                        {
                            // Parses the 10-digit seed string as UInt64, then keeps its low 32
                            // bits as an int in the default unchecked context. For example,
                            // "0000000042" gives 42 and "4294967295" gives -1. Text that is not
                            // digits, or is above UInt64's range, throws during parsing.
                            RandGen = new Generator((int)(uint)UInt64.Parse(mCurrentSeed));

                            // A fresh run starts from a copy of the default save. It is flagged as
                            // both a speedrun and a randomizer run, and it is stamped with the
                            // current seed string and both difficulty settings before Initialize.
                            THSaveData saveGame = new THSaveData();
                            saveGame.CopySaveData(THGame.mGame.GetDefaultSave());
                            saveGame.mIsSpeedRun = true;
                            saveGame.mIsRandomizer = true;
                            // The generator's output table becomes the save's item randomization;
                            // the seed string is stored alongside it.
                            saveGame.mItemRandom = RandGen.OutputDict;
                            saveGame.mRandomizerSeed = THGame.mGame.GetSettingsData().mRandomizerSeed;
                            saveGame.mDifficulty = THGame.mGame.GetSettingsData().mSpeedRunDifficulty;
                            saveGame.mRandomizerDifficulty = THGame.mGame.GetSettingsData().mRandomizerDifficulty;
                            saveGame.Initialize();
                            saveGame.RestoreHitPoints();
                            // Granted after Initialize and RestoreHitPoints, so the extra item is
                            // added to an already prepared save.
                            if (mKonamiEntered)
                            {
                                THItemData data = THGame.mGame.GetItemFactory().GetItemData("PasswordTool");
                                saveGame.AddItemToDictionary(data.mItemRecord);
                            }

                            // Writes the run's save to slot 4, the continue slot, then the
                            // settings. One result check follows both writes.
                            THGame.mGame.GetSaveManager().SaveGame(saveGame, 4);
                            THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
                            // A failed write clears the save-result dirty flag here, shows the
                            // out-of-space dialog when that was the cause, and keeps the menu open
                            // with an invalid sound.
                            bool saveOk = true;
                            if (THSaveManager.GetSaveResult() != THSaveResult.Ok)
                            {
                                saveOk = false;
                                THSaveManager.mSaveResultDirty = false;
                                if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                                {
                                    THSaveManager.DisplayOutOfSpaceDialog();
                                }
                            }
                            if (saveOk)
                            {
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();

                                // The tracker is restarted on the new save only when the player
                                // has opted in.
                                if (THGame.mGame.GetSettingsData().mOptInTracker)
                                {
                                    THGame.mGame.mTracker.Reset();
                                    THGame.mGame.mTracker.Start(saveGame);
                                }

                                // Slot 4 is both where this run was written and where Continue
                                // loads from, so the next visit can resume this run.
                                THGame.mGame.SetCurrentSave(saveGame);
                                THGame.mGame.SetCurrentSaveIndex(4);

                                // The timer for the new run replaces the old one and uses the UI
                                // font. It is drawn during the fade out only.
                                mSpeedrunUI = new THSpeedrunUI(null, saveGame, false);
                                mSpeedrunUI.SetFont(THGame.mGame.GetUIFont());
                                mSpeedrunUI.SetLeftPosition(new Vector2(mContinueText.GetBounds().Right + 16, mContinueText.GetBounds().Y));

                                // Starting play fades the music together with the screen; the next
                                // state is the gameplay state.
                                mFadeMusic = true;
                                mSubState = THRandomizerSubState.FADE_OUT;
                                mNextState = new THGameplayState(mDeviceManager, mContent);
                            }
                            else
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                            }

                        }
                        else if (mCursorGroup.GetCurrentStop() == mContinueText)
                        {
                            // Continue writes only the settings, so seed and difficulty choices
                            // persist. The loaded save itself is not rewritten here.
                            THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
                            bool saveOk = true;
                            if (THSaveManager.GetSaveResult() != THSaveResult.Ok)
                            {
                                saveOk = false;
                                THSaveManager.mSaveResultDirty = false;
                                if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                                {
                                    THSaveManager.DisplayOutOfSpaceDialog();
                                }
                            }
                            if (saveOk)
                            {
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();
                                // The loaded save is re-flagged and re-initialized with full hit
                                // points before it becomes the current save in slot 4.
                                mRandomizerSave.mIsSpeedRun = true;
                                mRandomizerSave.mIsRandomizer = true;
                                mRandomizerSave.Initialize();
                                mRandomizerSave.RestoreHitPoints();
                                THGame.mGame.SetCurrentSave(mRandomizerSave);
                                THGame.mGame.SetCurrentSaveIndex(4);

                                mFadeMusic = true;
                                mSubState = THRandomizerSubState.FADE_OUT;
                                mNextState = new THGameplayState(mDeviceManager, mContent);
                            }
                            else
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();

                            }
                        }
                        else if (mCursorGroup.GetCurrentStop() == mSeedText)
                        {
                            // Rolls a new seed and stores it in mCurrentSeed, the settings and the
                            // seed window, so Go and the entry window both use the same value.
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            String randomSeed;
                            randomSeed = RandomizeSeed();
                            UpdateSeed("" + randomSeed);
                            mSeedWindow.SetSeed("" + randomSeed);
                            temp_text = "SEED " + randomSeed;
                            mSeedText.SetText(temp_text);
                        }
                        else if (mCursorGroup.GetCurrentStop() == mDifficultyNormalText)
                        {
                            // Difficulty and progression choices write straight into the settings;
                            // they reach disk on the next Go or Continue.
                            THGame.mGame.GetSettingsData().mSpeedRunDifficulty = THDifficultySetting.NORMAL;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mDifficultyHardText)
                        {
                            THGame.mGame.GetSettingsData().mSpeedRunDifficulty = THDifficultySetting.HARD;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mProgressionEasyText)
                        {
                            THGame.mGame.GetSettingsData().mRandomizerDifficulty = RandomizerDifficultySetting.DEFAULT;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mProgressionNormalText)
                        {
                            THGame.mGame.GetSettingsData().mRandomizerDifficulty = RandomizerDifficultySetting.ADVANCED;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mProgressionHardText)
                        {
                            THGame.mGame.GetSettingsData().mRandomizerDifficulty = RandomizerDifficultySetting.MASOCHIST;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mOptionsText)
                        {
                            // The options screen is entered with the music still playing at full
                            // volume.
                            mFadeMusic = false;
                            mNextState = new RandomizerOptionsState(mDeviceManager, mContent);
                            mSubState = THRandomizerSubState.FADE_OUT;
                        }
                        UpdateHighlighting();
                    }
                    break;

                // The fade starts from the current screen brightness rather than from 1, so it
                // continues smoothly from wherever the brightness was.
                case THRandomizerSubState.FADE_OUT:
                    {
                        float brightness3 = THGame.mGraphics.GetScreenBrightness();
                        // From full brightness the screen reaches 0 after 30 frames, since each
                        // frame removes elapsedFrames / 30.
                        brightness3 -= (elapsedFrames / FADE_IN_DURATION);
                        brightness3 = MathHelper.Clamp(brightness3, 0, 1);
                        THGame.mGraphics.SetScreenBrightness(brightness3);

                        // When enabled, the music volume tracks brightness, so both reach 0
                        // together.
                        if (mFadeMusic == true)
                        {
                            float scaledVolume = brightness3;
                            THGame.mGame.mAudio.SetMusicVolume(scaledVolume);
                        }

                        // An exact comparison works because the clamp pins any negative result to
                        // 0.
                        if (brightness3 == 0)
                        {
                            mSubState = THRandomizerSubState.LOAD_NEXT;
                        }
                    }

                    break;
                case THRandomizerSubState.SEED_INPUT:
                    // GetInput returns true once the seed window has finished; until then this
                    // sub-state just waits.
                    if (mSeedWindow.GetInput(elapsedFrames))
                    {
                        // A null seed leaves the settings, the label and mCurrentSeed unchanged.
                        // Any other value replaces all three.
                        if (mSeedWindow.GetSeed() != null)
                        {
                            UpdateSeed("" + mSeedWindow.GetSeed());
                            temp_text = "SEED " + mSeedWindow.GetSeed();
                            mSeedText.SetText(temp_text);
                            mCurrentSeed = mSeedWindow.GetSeed();
                        }
                        // The window is closed in both cases, and the run timer goes back beside
                        // the Continue label at MENU_Y.
                        mSeedWindow.Close(true);

                        if (mSpeedrunUI != null)
                        {
                            mSpeedrunUI.SetLeftPosition(new Vector2(mContinueText.GetBounds().Right + 16, MENU_Y));
                        }

                        mSubState = THRandomizerSubState.MAKE_SELECTION;
                    }
                    break;
                // Returning false here reports that the fade has finished and that mNextState
                // should take over.
                case THRandomizerSubState.LOAD_NEXT:
                    {
                        return false;
                    }
                case THRandomizerSubState.OPTIONS_INPUT:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Chooses the description panel text for the current stop. Only the seed stop fills the
        /// two button-help lines and repositions their icons. A stop matching none of these keeps
        /// whatever text was last set.
        /// </summary>
        private void UpdateDesc(THUIComponent getStop)
        {
            UpdateButtons(getStop);
            if (getStop == mGoText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mSeedText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("SEED_DESCRIPTION_HEADER"));
                mDescriptionAction1.SetText(THGame.mGame.GetText().GetText("PRESS_DESCRIPTION"));
                mDescriptionAction2.SetText(THGame.mGame.GetText().GetText("PRESS_DESCRIPTION"));
                Vector2 pos = mDescriptionAction1.GetBounds().GetPosition();
                // Each icon sits just after its label, 3 pixels overlapping, and is lifted by a
                // third of its height. For example, with the label at (199, 97), a width of 40 and
                // an icon 12 high, the icon goes to (236, 93).
                pos.X += mDescriptionAction1.GetBounds().Width - 3;
                pos.Y -= (mOptionsButton.GetBounds().Height / 3);
                mOptionsButton.SetPosition(pos);
                mDescriptionText1.SetText(THGame.mGame.GetText().GetText("SEED_DESCRIPTION_BUTTON_1"));
                // The help text follows the icon with a 3-pixel gap and drops back to the label's
                // baseline. With a 10-wide icon in the example above, it lands at (249, 97).
                pos.X += (mOptionsButton.GetBounds().Width + 3);
                pos.Y += (mOptionsButton.GetBounds().Height / 3);
                mDescriptionText1.SetPosition(pos);
                // The second line repeats the same layout for the Jump icon, starting from its own
                // label's position.
                pos = mDescriptionAction2.GetBounds().GetPosition();
                pos.X += mDescriptionAction2.GetBounds().Width - 3;
                pos.Y -= (mSelectButton.GetBounds().Height / 3);
                mSelectButton.SetPosition(pos);
                mDescriptionText2.SetText(THGame.mGame.GetText().GetText("SEED_DESCRIPTION_BUTTON_2"));
                pos.X += (mSelectButton.GetBounds().Width + 3);
                pos.Y += (mSelectButton.GetBounds().Height / 3);
                mDescriptionText2.SetPosition(pos);
            }
            else if (getStop == mContinueText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mDifficultyNormalText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_NORMAL"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mDifficultyHardText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_HARD"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mProgressionEasyText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_BEGINNER"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mProgressionNormalText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_ADVANCED"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mProgressionHardText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_MASOCHIST"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
            else if (getStop == mOptionsText)
            {
                mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_OPTIONS"));
                mDescriptionAction1.SetText("");
                mDescriptionAction2.SetText("");
                mDescriptionText1.SetText("");
                mDescriptionText2.SetText("");
            }
        }

        /// <summary>
        /// Button icons are visible only while the seed stop is selected, matching the help lines
        /// UpdateDesc writes for that stop.
        /// </summary>
        private void UpdateButtons(THUIComponent getStop)
        {
            if (getStop == mSeedText)
            {
                mSelectButton.SetVisible(true);
                mOptionsButton.SetVisible(true);
            }
            else
            {
                mSelectButton.SetVisible(false);
                mOptionsButton.SetVisible(false);
            }
        }

        /// <summary>
        /// Only changes the in-memory settings; it is written to disk with the settings file on Go
        /// or Continue.
        /// </summary>
        private void UpdateSeed(string seed)
        {
            THGame.mGame.GetSettingsData().mRandomizerSeed = seed;
        }

        /// <summary>
        /// Returns a 10-digit decimal string and also stores it in mCurrentSeed.
        /// </summary>
        private string RandomizeSeed()
        {
            Random rng = new Random();
            // Next excludes int.MaxValue, and the cast to uint maps negatives to the upper half;
            // for example, -1 becomes 4294967295. Padding gives 42 as "0000000042". A uint never
            // exceeds 10 digits, so the result is always exactly 10 characters and parses back to
            // the same value on Go.
            mCurrentSeed = ((uint)rng.Next(int.MinValue, int.MaxValue)).ToString().PadLeft(10, '0');
            return mCurrentSeed;
        }

        /// <summary>
        /// Renders this screen into its own buffer and returns it for the caller to present.
        /// </summary>
        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            THGame.mGame.mAudio.GetBeatCount();
            // Everything below draws into mDrawBuffer. Later draws cover earlier ones: background,
            // main window, seed window, run timer, then the message box.
            THGame.mGraphics.SetRenderTarget(mDrawBuffer);

            // Only the back background layer is drawn, from the fixed camera at full scale.
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
            }
            if (mWindow != null)
            {
                mWindow.Draw(spriteBatch);
            }
            if (mSeedWindow != null)
            {
                mSeedWindow.Draw(spriteBatch);
            }
            if (mSpeedrunUI != null)
            {
                mSpeedrunUI.Draw(spriteBatch);
            }
            // mConfirmBox is non-null only while the corrupted-save message is pending; it is
            // cleared once OK is chosen.
            if (mConfirmBox != null)
            {
                mConfirmBox.Draw(spriteBatch);
            }

            return mDrawBuffer;
        }

        private THBackgroundSet mBackgroundSet;
        public THCamera mCamera;
        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private THWindow mWindow;
        private THSeedWindow mSeedWindow;
        private THMessageBox mConfirmBox;
        /// <summary>
        /// Holds the stops in the order they were added. Update identifies the action by comparing
        /// GetCurrentStop against the text block fields below by reference.
        /// </summary>
        private THCursorGroup mCursorGroup;
        private THTextBlock mHeadingText;
        private THTextBlock mDescriptionText;
        private THTextBlock mDescriptionAction1;
        private THTextBlock mDescriptionAction2;
        private THTextBlock mDescriptionText1;
        private THTextBlock mDescriptionText2;
        private THTextBlock mContinueText;
        private THTextBlock mSeedText;
        private THTextBlock mGoText;
        private THTextBlock mDifficultyNormalText;
        private THTextBlock mDifficultyHardText;
        private THTextBlock mProgressionEasyText;
        private THTextBlock mProgressionNormalText;
        private THTextBlock mProgressionHardText;
        private THTextBlock mOptionsText;
        /// <summary>
        /// Exists only while a run timer should be shown: after a continue save loads, or after Go
        /// creates a new run.
        /// </summary>
        private THSpeedrunUI mSpeedrunUI;
        /// <summary>
        /// Holds the save loaded from slot 4, or null when none loaded. Continue hands this same
        /// object to the game.
        /// </summary>
        private THSaveData mRandomizerSave;
        /// <summary>
        /// Shows the Jump button icon; mOptionsButton shows the Drone button icon.
        /// </summary>
        private THUIComponent mSelectButton;
        private THUIComponent mOptionsButton;

        /// <summary>
        /// Layout cursor shared by the steps of Initialize; each row advances yOffset downward from
        /// MENU_Y.
        /// </summary>
        private float xOffset;
        private float yOffset;
        private const float DESCRIPTION_X = 199;
        private const float DESCRIPTION_Y = 68;
        private const int DESCRIPTION_WIDTH = 232;

        private const float MENU_X = 49;
        private const float MENU_Y = 40;
        private const int MENU_WIDTH = 152;
        private const int MENU_INDENT = 16;

        private const float OPTION_X = 250;
        private const float OPTION_Y = 85;

        /// <summary>
        /// Centers the seed window in the screen: (480 - 460) / 2 = 10 and (270 - 250) / 2 = 10, so
        /// it sits at (10, 10).
        /// </summary>
        float[] mCenterWindow = { (WINDOW_BOUNDS.Width - SEED_MENU_WIDTH) / 2, (WINDOW_BOUNDS.Height - SEED_MENU_HEIGHT) / 2 };
        private const float SEED_MENU_WIDTH = 460;
        private const float SEED_MENU_HEIGHT = 250;

        private const float BEST_TIME_Y = 230;
        int temp_seed_count;
        /// <summary>
        /// Padded to 10 characters so that a seed kept from settings matches the form RandomizeSeed
        /// produces; "42" becomes "0000000042".
        /// </summary>
        private string mCurrentSeed = THGame.mGame.GetSettingsData().mRandomizerSeed.PadLeft(10, '0');
        /// <summary>
        /// Read once at construction for the best-time and last-time lines; later changes to the
        /// settings are not reflected on this screen.
        /// </summary>
        private string mBestSeed = THGame.mGame.GetSettingsData().mBestSeed;
        private string mLastSeed = THGame.mGame.GetSettingsData().mLastSeed;
        string temp_text = "";

    }
}
