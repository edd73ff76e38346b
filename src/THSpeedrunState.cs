/*
 * Lays out the speedrun menu and runs its fades and choices. The constructor builds only the
 * window and cursor group; Initialize sets up the music, background, camera and text rows, and
 * reads the speedrun save slot. Update drives a sub-state machine that moves from FADE_IN to
 * MAKE_SELECTION to FADE_OUT to LOAD_NEXT. In LOAD_NEXT it returns false, and by then mNextState
 * already holds the chosen state. Draw renders into mDrawBuffer, which RebuildRenderTargets
 * recreates and Shutdown disposes. Initialize must therefore run before either of those.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Speedrun menu, reached from the title screen and from the leaderboards. Continue (when the
    /// speedrun slot holds a save), Go, the speedrun difficulty and the leaderboards; cancel goes
    /// back to the title. The randomizer menu is built the same way.
    /// </summary>
    class THSpeedrunState : THGameState
    {
        /// <summary>
        /// mSubState is never assigned in the constructor or Initialize, so a new state starts as
        /// FADE_IN, the enum's default value.
        /// </summary>
        private enum THSpeedrunSubState
        {
            FADE_IN,
            MAKE_SELECTION,
            FADE_OUT,
            LOAD_NEXT
        };

        /// <summary>
        /// Matches the draw size the layout assumes. The heading and time rows use its 480 width to
        /// centre themselves.
        /// </summary>
        public static RectangleF WINDOW_BOUNDS = new RectangleF(0, 0, 480, 270);

        /// <summary>
        /// Durations are in frames, the same unit as elapsedFrames. With elapsedFrames of 1 per
        /// update, each fade takes 30 updates.
        /// </summary>
        private const float FADE_IN_DURATION = 30.0f;
        private const float FADE_OUT_DURATION = 30.0f;

        /// <summary>
        /// An x of 160 with a width of 160 centres the menu column in the 480-wide window (160 +
        /// 160 + 160 = 480).
        /// </summary>
        private const float MENU_X = 160;
        private const float MENU_Y = 64;
        private const int MENU_WIDTH = 160;
        private const int MENU_INDENT = 16;
        /// <summary>
        /// The best time sits at y 230 and the last time 16 below it at 246. Both stay inside the
        /// 270-high window.
        /// </summary>
        private const float BEST_TIME_Y = 230;

        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private THBackgroundSet mBackgroundSet;
        public THCamera mCamera;
        private THWindow mWindow;
        /// <summary>
        /// Created in the constructor on mWindow, so it exists before Initialize calls its
        /// Initialize and adds stops.
        /// </summary>
        private THCursorGroup mCursorGroup;

        private THTextBlock mHeadingText;
        private THTextBlock mContinueText;
        private THTextBlock mGoText;
        private THTextBlock mDifficultyNormalText;
        private THTextBlock mDifficultyHardText;
        private THTextBlock mLeaderboardsText;
        /// <summary>
        /// Set only when the speedrun slot loads, so Update and Draw check it for null.
        /// </summary>
        private THSpeedrunUI mSpeedrunUI;
        private THSaveData mSpeedrunSave;

        private THSpeedrunSubState mSubState;
        /// <summary>
        /// Counts up only during FADE_IN. FADE_OUT works from the current screen brightness
        /// instead.
        /// </summary>
        private float mFadeCount;
        private bool mRestartMusic;     // If true when entered, the music is stopped and restarted
        private bool mFadeMusic = true; // If true when exiting, the music fades with the screen

        public THSpeedrunState(GraphicsDeviceManager deviceManager, ContentManager content, bool restartMusic)
        {
            mDeviceManager = deviceManager;
            mContent = content;
            mRestartMusic = restartMusic;
            mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
            mWindow.SetWindowFrameVisible(false);
            mCursorGroup = new THSequentialCursorGroup(mWindow);
        }

        public override void Initialize()
        {
            SetPaused(false);
            mFadeCount = 0.0f;
            // Disposes any earlier buffer before creating one at the current draw size.
            RebuildRenderTargets();

            if (mRestartMusic)
            {
                // Runs only when restartMusic was passed; otherwise whatever song is already
                // playing carries on.
                THGame.mGame.mAudio.PauseSong();
                THGame.mGame.mAudio.PlaySong("WelveRex2", true, false);
            }

            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
            THBackgroundXML xml = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
            // Only the first background set in the XML is used. With none, mBackgroundSet stays
            // null and background update and draw are skipped.
            if (xml.mBackgroundSets.Count > 0)
            {
                mBackgroundSet = THBackgroundSet.Create(mContent, xml.mBackgroundSets[0]);
            }

            // Camera bounds equal the draw size and the camera sits at the centre, so the
            // background covers the whole screen.
            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);

            mCursorGroup.Initialize("CursorSprite");
            // Enabled marks the chosen difficulty, not a blocked stop.
            mCursorGroup.SetEnableDisableSelections(false);

            // The heading spans the full 480 width at y 16 and is centred within it.
            mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("SPEEDRUN_TITLE"), new Vector2(0, 16), 480, false);
            mHeadingText.SetAlignment(THTextAlignment.Center);
            mHeadingText.SetColor(THOptionsState.SELECTION_COLOR);
            mWindow.AddComponent(mHeadingText);

            // yOffset walks down the column. Text rows add their own height plus a 6 px gap; the
            // difficulty label and choices add a fixed 16.
            float yOffset = MENU_Y;
            mContinueText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_CONTINUE"), new Vector2(MENU_X, yOffset), MENU_WIDTH, false);
            mWindow.AddComponent(mContinueText);

            // Continue is a stop only when the speedrun slot holds a save, so stop 0 is continue
            // or Go.
            mSpeedrunSave = THGame.mGame.GetSaveManager().LoadGame(THSaveManager.SPEEDRUN_SAVE);
            if (mSpeedrunSave != null)
            {
                // The saved run's timer is drawn to the right of the Continue text, 16 px past its
                // bounds.
                mSpeedrunUI = new THSpeedrunUI(null, mSpeedrunSave, false);
                mSpeedrunUI.SetFont(THGame.mGame.GetMediumFont());
                mSpeedrunUI.SetLeftPosition(new Vector2(mContinueText.GetBounds().Right + 16, yOffset));
                mCursorGroup.AddStop(mContinueText);
            }
            else
            {
                // Continue is never added as a stop here, so the cursor cannot land on it.
                mContinueText.SetEnabled(false);
            }
            // The offset advances even without a save, so Go stays on the same row either way.
            yOffset += mContinueText.GetBounds().Height + 6;

            mGoText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_GO"), new Vector2(MENU_X, yOffset), MENU_WIDTH, false);
            mCursorGroup.AddStop(mGoText);
            yOffset += mGoText.GetBounds().Height + 6;

            THTextBlock difficultyText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_DIFFICULTY"), new Vector2(MENU_X, yOffset), MENU_WIDTH, false);
            mWindow.AddComponent(difficultyText);
            yOffset += 16;

            mDifficultyNormalText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL"), new Vector2(MENU_X + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            // Both difficulty rows use the selection colour. UpdateHighlighting then enables only
            // the current one to mark it.
            mDifficultyNormalText.SetColor(THOptionsState.SELECTION_COLOR);
            mCursorGroup.AddStop(mDifficultyNormalText);
            yOffset += 16;

            mDifficultyHardText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("DIFFICULTY_HARD"), new Vector2(MENU_X + MENU_INDENT, yOffset), MENU_WIDTH - MENU_INDENT, false);
            mDifficultyHardText.SetColor(THOptionsState.SELECTION_COLOR);
            mCursorGroup.AddStop(mDifficultyHardText);
            yOffset += 16 + 6;

            mLeaderboardsText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_TITLE"), new Vector2(MENU_X, yOffset), MENU_WIDTH, false);
            mCursorGroup.AddStop(mLeaderboardsText);

            // Best and last times come from the ending's records in the settings.
            string bestTime = THGame.mGame.GetText().GetText("SPEEDRUN_BEST_TIME") + THUtil.FramesToString((long)Math.Round(THGame.mGame.GetSettingsData().mBestEffectiveTimeFrames), true);
            THTextBlock bestTimeText = new THTextBlock(THGame.mGame.GetMediumFont(), bestTime, new Vector2(0, BEST_TIME_Y), 480, false);
            bestTimeText.SetAlignment(THTextAlignment.Center);
            mWindow.AddComponent(bestTimeText);

            string lastTime = THGame.mGame.GetText().GetText("SPEEDRUN_LAST_TIME") + THUtil.FramesToString((long)Math.Round(THGame.mGame.GetSettingsData().mLastEffectiveTimeFrames), true);
            THTextBlock lastTimeText = new THTextBlock(THGame.mGame.GetMediumFont(), lastTime, new Vector2(0, BEST_TIME_Y + 16), 480, false);
            lastTimeText.SetAlignment(THTextAlignment.Center);
            mWindow.AddComponent(lastTimeText);

            // Highlighting is set before the cursor moves to stop 0.
            UpdateHighlighting();
            mCursorGroup.SetCursorAtStop(0, false);
        }

        public override void Shutdown()
        {
            // Null when the background XML listed no sets.
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Shutdown();
            }
            // mDrawBuffer is created only by RebuildRenderTargets, so Shutdown needs Initialize to
            // have run first.
            mDrawBuffer.Dispose();
            base.Shutdown();
        }

        public override void RebuildRenderTargets()
        {
            if (mDrawBuffer != null)
            {
                mDrawBuffer.Dispose();
            }
            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "SpeedrunState_DrawBuffer");
        }

        internal void UpdateHighlighting()
        {
            // Only HARD counts as hard; any other setting shows Normal as chosen.
            bool hard = THGame.mGame.GetSettingsData().mSpeedRunDifficulty == THDifficultySetting.HARD;
            mDifficultyNormalText.SetEnabled(!hard);
            mDifficultyHardText.SetEnabled(hard);
        }

        /// <summary>
        /// Writes the settings and checks the result the way the randomizer menu does. Only an out
        /// of disk space result shows its dialog.
        /// </summary>
        private bool SaveSettings()
        {
            THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
            // Any non-Ok result clears the dirty flag and returns false. Callers then play the
            // invalid sound and stay on the menu.
            if (THSaveManager.GetSaveResult() != THSaveResult.Ok)
            {
                THSaveManager.mSaveResultDirty = false;
                if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                {
                    THSaveManager.DisplayOutOfSpaceDialog();
                }
                return false;
            }
            return true;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // Both are set together in Initialize, so either both are null or neither is.
            if (mSpeedrunUI != null && mSpeedrunSave != null)
            {
                // The continue save's timer keeps running while this menu is open.
                mSpeedrunSave.mEffectiveFrames += elapsedFrames;
                mSpeedrunUI.Update(elapsedFrames);
            }
            // The background and window keep animating in every sub-state, fades included.
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Update(elapsedFrames, mCamera);
            }
            if (mWindow != null)
            {
                mWindow.Update(elapsedFrames);
            }

            switch (mSubState)
            {
                case THSpeedrunSubState.FADE_IN:
                    {
                        mFadeCount += elapsedFrames;
                        // A linear ramp clamped to 0..1; at mFadeCount 15 the brightness is 0.5.
                        float brightness = MathHelper.Clamp(mFadeCount / FADE_IN_DURATION, 0, 1);
                        THGame.mGraphics.SetScreenBrightness(brightness);
                        if (mFadeCount >= FADE_IN_DURATION)
                        {
                            mSubState = THSpeedrunSubState.MAKE_SELECTION;
                        }
                    }
                    break;
                case THSpeedrunSubState.MAKE_SELECTION:
                    // Cursor input is read only in this sub-state, so presses during either fade
                    // are ignored.
                    mCursorGroup.Update(elapsedFrames);
                    // Cancel is checked first, so it wins over a confirm pressed in the same
                    // update. The music keeps its volume through the fade.
                    if (THGame.mGame.mInput.CancelDepressed())
                    {
                        THGame.mGame.mAudio.mDialogCloseSound.Play();
                        mNextState = new THTitleState(mDeviceManager, mContent, false);
                        mFadeMusic = false;
                        mSubState = THSpeedrunSubState.FADE_OUT;
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
                    {
                        // Stops are matched by reference against the text blocks built in
                        // Initialize.
                        if (mCursorGroup.GetCurrentStop() == mGoText)
                        {
                            // The run starts from a copy of the default save, written to the
                            // speedrun slot so that Continue resumes it.
                            THSaveData saveGame = new THSaveData();
                            saveGame.CopySaveData(THGame.mGame.GetDefaultSave());
                            // The secret world manager works on the copy before the copy is
                            // flagged as a speedrun and initialized.
                            THGame.mGame.GetSecretWorldManager().GenerateNewSave(saveGame);
                            saveGame.mIsSpeedRun = true;
                            saveGame.mDifficulty = THGame.mGame.GetSettingsData().mSpeedRunDifficulty;
                            saveGame.Initialize();
                            saveGame.RestoreHitPoints();
                            // The new run is written to the speedrun slot before SaveSettings
                            // runs, whatever that returns.
                            THGame.mGame.GetSaveManager().SaveGame(saveGame, THSaveManager.SPEEDRUN_SAVE);
                            // The settings are written here so the chosen speedrun difficulty is
                            // stored when a run starts.
                            if (SaveSettings())
                            {
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();
                                THGame.mGame.SetCurrentSave(saveGame);
                                THGame.mGame.SetCurrentSaveIndex(THSaveManager.SPEEDRUN_SAVE);

                                // Gameplay follows Go and Continue, so the music fades out with
                                // the screen.
                                mFadeMusic = true;
                                mSubState = THSpeedrunSubState.FADE_OUT;
                                mNextState = new THGameplayState(mDeviceManager, mContent);
                            }
                            else
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                            }
                        }
                        else if (mCursorGroup.GetCurrentStop() == mContinueText)
                        {
                            if (SaveSettings())
                            {
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();
                                // The loaded save already includes the frames added while this
                                // menu was open, because Update advanced mEffectiveFrames each
                                // update.
                                mSpeedrunSave.mIsSpeedRun = true;
                                mSpeedrunSave.Initialize();
                                mSpeedrunSave.RestoreHitPoints();
                                THGame.mGame.SetCurrentSave(mSpeedrunSave);
                                THGame.mGame.SetCurrentSaveIndex(THSaveManager.SPEEDRUN_SAVE);

                                mFadeMusic = true;
                                mSubState = THSpeedrunSubState.FADE_OUT;
                                mNextState = new THGameplayState(mDeviceManager, mContent);
                            }
                            else
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                            }
                        }
                        else if (mCursorGroup.GetCurrentStop() == mDifficultyNormalText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            // A difficulty change stays in memory; only Go and Continue call
                            // SaveSettings, so cancelling does not write it.
                            THGame.mGame.GetSettingsData().mSpeedRunDifficulty = THDifficultySetting.NORMAL;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mDifficultyHardText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            THGame.mGame.GetSettingsData().mSpeedRunDifficulty = THDifficultySetting.HARD;
                        }
                        else if (mCursorGroup.GetCurrentStop() == mLeaderboardsText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            // The leaderboards are another menu, so the music keeps playing at
                            // full volume.
                            mFadeMusic = false;
                            mNextState = new THLeaderboardState(mDeviceManager, mContent);
                            mSubState = THSpeedrunSubState.FADE_OUT;
                        }
                        // Runs after every confirm, so a difficulty change shows in the same
                        // update.
                        UpdateHighlighting();
                    }
                    break;
                case THSpeedrunSubState.FADE_OUT:
                    {
                        // Fades from the current brightness. From 1.0, losing 1/30 per frame
                        // reaches 0 after 30 frames; the clamp makes it exactly 0, so the equality
                        // test below is met.
                        float brightness = THGame.mGraphics.GetScreenBrightness();
                        brightness -= elapsedFrames / FADE_OUT_DURATION;
                        brightness = MathHelper.Clamp(brightness, 0, 1);
                        THGame.mGraphics.SetScreenBrightness(brightness);
                        if (mFadeMusic)
                        {
                            // Music volume tracks screen brightness only when the next state wants
                            // the music faded.
                            THGame.mGame.mAudio.SetMusicVolume(brightness);
                        }
                        if (brightness == 0)
                        {
                            mSubState = THSpeedrunSubState.LOAD_NEXT;
                        }
                    }
                    break;
                case THSpeedrunSubState.LOAD_NEXT:
                    // Returning false ends this state; mNextState was set before FADE_OUT began.
                    return false;
            }
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            THGame.mGame.mAudio.GetBeatCount();
            // Everything is drawn into this state's own buffer, which is returned to the caller.
            THGame.mGraphics.SetRenderTarget(mDrawBuffer);
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
            }
            if (mWindow != null)
            {
                mWindow.Draw(spriteBatch);
            }
            // The timer is drawn last, on top of the window.
            if (mSpeedrunUI != null)
            {
                mSpeedrunUI.Draw(spriteBatch);
            }
            return mDrawBuffer;
        }
    }
}
