/*
 * Runs the title screen as a small state machine: Update fades the screen in, lets the cursor
 * group move among the menu stops and reads confirm presses, then fades out and returns false once
 * brightness reaches zero, with mNextState already set by the choice that started the fade.
 * Initialize creates the render target, camera, background and all menu text and cursor stops that
 * Update and Draw work with; the constructor only makes the empty window and cursor group. A
 * chosen stop is recognised by comparing references against the text blocks kept in fields. Draw
 * renders the background and then the window into a private buffer, which RebuildRenderTargets
 * replaces and Shutdown disposes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Title screen, the first state at boot and the back target of the options, randomizer and
    /// final score screens. Each of the normal save slots offers new game and, when the slot holds
    /// a save, continue; below them are speedrun, randomizer and options. Entering the Konami code
    /// (Up Up Down Down Left Right Left Right, then Grapple and Jump for B and A) hands
    /// konamiEntered to the randomizer menu.
    /// </summary>
    class THTitleState : THGameState
    {
        /// <summary>
        /// FADE_IN is the first value and so the default, which is why a new instance starts by
        /// fading in without mSubState being set anywhere.
        /// </summary>
        private enum THTitleSubState
        {
            FADE_IN,
            MAKE_SELECTION,
            FADE_OUT,
            LOAD_NEXT
        };

        /// <summary>
        /// The 480 width matches the heading's wrap width, so the centred title spans the whole
        /// window.
        /// </summary>
        public static RectangleF WINDOW_BOUNDS = new RectangleF(0, 0, 480, 270);

        /// <summary>
        /// UpdateKonamiCode checks one entry per press; ten correct presses in a row complete it.
        /// </summary>
        private static readonly THInputActions[] KONAMI_CODE =
        {
            THInputActions.Up, THInputActions.Up, THInputActions.Down, THInputActions.Down,
            THInputActions.Left, THInputActions.Right, THInputActions.Left, THInputActions.Right,
            THInputActions.Grapple, THInputActions.Jump
        };

        /// <summary>
        /// Measured in frames, because Update adds elapsedFrames; at one frame per update each fade
        /// takes 30 updates.
        /// </summary>
        private const float FADE_IN_DURATION = 30.0f;
        private const float FADE_OUT_DURATION = 30.0f;

        /// <summary>
        /// Rows start at (88, 64) and move 20 pixels down each; within a row each item starts 16
        /// pixels after the measured width of the one before it.
        /// </summary>
        private const float MENU_X = 88;
        private const float MENU_Y = 64;
        private const float ROW_SPACING = 20;
        private const int MENU_WIDTH = 256;
        private const int COLUMN_SPACING = 16;

        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private THBackgroundSet mBackgroundSet;
        /// <summary>
        /// Used only to position the background, and centred on the draw area in Initialize.
        /// </summary>
        public THCamera mCamera;
        private THWindow mWindow;
        private THCursorGroup mCursorGroup;

        private THTextBlock mHeadingText;
        /// <summary>
        /// Indexed by slot; a null entry in mSaves marks an empty slot and decides whether continue
        /// becomes a cursor stop.
        /// </summary>
        private THTextBlock[] mNewGameTexts = new THTextBlock[THSaveManager.NUM_NORMAL_SAVES];
        private THTextBlock[] mContinueTexts = new THTextBlock[THSaveManager.NUM_NORMAL_SAVES];
        private THSaveData[] mSaves = new THSaveData[THSaveManager.NUM_NORMAL_SAVES];
        private THTextBlock mSpeedrunText;
        private THTextBlock mRandomizerText;
        private THTextBlock mOptionsText;

        private THTitleSubState mSubState;
        /// <summary>
        /// Counts frames spent in FADE_IN; reset to zero in Initialize so every entry starts from
        /// black.
        /// </summary>
        private float mFadeCount;
        private bool mRestartMusic;     // If true when entered, the music is stopped and restarted
        private bool mFadeMusic = false; // If true when exiting, the music fades with the screen
        private int mKonamiIndex;       // How many steps of the Konami code have been entered
        /// <summary>
        /// Set by a completed code and never cleared while this state lives; it reaches the
        /// randomizer menu only when that option is chosen.
        /// </summary>
        private bool mKonamiEntered;

        public THTitleState(GraphicsDeviceManager deviceManager, ContentManager content, bool restartMusic)
        {
            mDeviceManager = deviceManager;
            mContent = content;
            mRestartMusic = restartMusic;
            // The frame is hidden so only the text components show over the background.
            mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
            mWindow.SetWindowFrameVisible(false);
            mCursorGroup = new THNearestCursorGroup(mWindow);
        }

        public override void Initialize()
        {
            SetPaused(false);
            mFadeCount = 0.0f;
            // RebuildRenderTargets disposes any earlier buffer before making a new one.
            RebuildRenderTargets();

            // The randomizer and speedrun menus are entered without restarting the music, so the
            // title plays the same song they do.
            if (mRestartMusic)
            {
                THGame.mGame.mAudio.PauseSong();
                THGame.mGame.mAudio.PlaySong("WelveRex2", true, false);
            }

            // The default technique is selected before the background set is created and drawn.
            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
            THBackgroundXML xml = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
            // With no background sets in the XML, mBackgroundSet stays null and Update, Draw and
            // Shutdown all skip it.
            if (xml.mBackgroundSets.Count > 0)
            {
                mBackgroundSet = THBackgroundSet.Create(mContent, xml.mBackgroundSets[0]);
            }

            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);

            mCursorGroup.Initialize("CursorSprite");
            mCursorGroup.SetEnableDisableSelections(false);

            mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("GAME_TITLE"), new Vector2(0, 16), 480, false);
            mHeadingText.SetAlignment(THTextAlignment.Center);
            mHeadingText.SetColor(THOptionsState.SELECTION_COLOR);
            mWindow.AddComponent(mHeadingText);

            // One row per normal slot: label, new game, then continue and the time played when the
            // slot holds a save. Stops are added row by row, so stop 0 is new game on slot 0.
            float y = MENU_Y;
            for (int slot = 0; slot < THSaveManager.NUM_NORMAL_SAVES; slot++)
            {
                // LoadGame's result is stored as is; the code below treats null as an empty slot.
                mSaves[slot] = THGame.mGame.GetSaveManager().LoadGame(slot);

                THTextBlock slotText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("TITLE_SLOT") + " " + (slot + 1), new Vector2(MENU_X, y), MENU_WIDTH, false);
                mWindow.AddComponent(slotText);
                // Each column is placed from measured widths; for example a label 60 pixels wide
                // puts new game at 88 + 60 + 16 = 164.
                float x = MENU_X + slotText.GetBounds().Width + COLUMN_SPACING;

                mNewGameTexts[slot] = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("TITLE_NEW_GAME"), new Vector2(x, y), MENU_WIDTH, false);
                mCursorGroup.AddStop(mNewGameTexts[slot]);
                x += mNewGameTexts[slot].GetBounds().Width + COLUMN_SPACING;

                // Created for every slot, since an empty slot still shows it, only disabled.
                mContinueTexts[slot] = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_CONTINUE"), new Vector2(x, y), MENU_WIDTH, false);
                if (mSaves[slot] != null)
                {
                    mCursorGroup.AddStop(mContinueTexts[slot]);
                    x += mContinueTexts[slot].GetBounds().Width + COLUMN_SPACING;

                    // Effective frames are rounded to a whole frame count before being formatted
                    // as the slot's play time.
                    THTextBlock timeText = new THTextBlock(THGame.mGame.GetMediumFont(), THUtil.FramesToString((long)Math.Round(mSaves[slot].mEffectiveFrames), false), new Vector2(x, y), MENU_WIDTH, false);
                    timeText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
                    mWindow.AddComponent(timeText);
                }
                else
                {
                    // Shown greyed out and never a stop, as the randomizer menu does with its
                    // continue.
                    mContinueTexts[slot].SetEnabled(false);
                    mWindow.AddComponent(mContinueTexts[slot]);
                }
                y += ROW_SPACING;
            }
            // Adds a half-row gap of 10 pixels between the slot rows and the speedrun, randomizer
            // and options rows.
            y += ROW_SPACING / 2;

            mSpeedrunText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SPEEDRUN_TITLE"), new Vector2(MENU_X, y), MENU_WIDTH, false);
            mCursorGroup.AddStop(mSpeedrunText);
            y += ROW_SPACING;

            mRandomizerText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("RANDOMIZER_TITLE"), new Vector2(MENU_X, y), MENU_WIDTH, false);
            mCursorGroup.AddStop(mRandomizerText);
            y += ROW_SPACING;

            mOptionsText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("OPTIONS_TITLE"), new Vector2(MENU_X, y), MENU_WIDTH, false);
            mCursorGroup.AddStop(mOptionsText);

            // The cursor starts on the first stop added.
            mCursorGroup.SetCursorAtStop(0, false);
        }

        public override void Shutdown()
        {
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Shutdown();
            }
            // Disposed without a null check, so this expects Initialize to have created the
            // buffer.
            mDrawBuffer.Dispose();
            base.Shutdown();
        }

        public override void RebuildRenderTargets()
        {
            if (mDrawBuffer != null)
            {
                mDrawBuffer.Dispose();
            }
            // Sized to the draw size at the time of the call, so it matches only until that size
            // changes.
            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "TitleState_DrawBuffer");
        }

        /// <summary>
        /// Follows one press of the Konami code. A wrong press restarts the count, or counts as the
        /// first step when it is Up. Returns true on the press that completes the code.
        /// </summary>
        private bool UpdateKonamiCode()
        {
            // For example, after Up, Up (index 2) a third Up is wrong for step 2, so the else
            // branch sets the index to 1 rather than 0.
            if (THGame.mGame.mInput.ActionDepressed(KONAMI_CODE[mKonamiIndex]))
            {
                mKonamiIndex++;
                if (mKonamiIndex == KONAMI_CODE.Length)
                {
                    // Resetting lets the code be entered again and complete a second time.
                    mKonamiIndex = 0;
                    return true;
                }
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up | THInputActions.Down | THInputActions.Left | THInputActions.Right | THInputActions.Grapple | THInputActions.Jump))
            {
                mKonamiIndex = THGame.mGame.mInput.ActionDepressed(KONAMI_CODE[0]) ? 1 : 0;
            }
            return false;
        }

        /// <summary>
        /// Writes the settings and checks the result the way the randomizer menu does. Only an out
        /// of disk space result shows its dialog.
        /// </summary>
        private bool SaveSettings()
        {
            // The outcome is read afterwards through the static GetSaveResult rather than from
            // this call.
            THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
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

        /// <summary>
        /// A new game overwrites the slot with the default save before a copy of it starts, as the
        /// randomizer's Go does with its slot. Continue plays the slot's save as loaded.
        /// </summary>
        private void StartGame(int slot, bool newGame)
        {
            if (newGame)
            {
                THGame.mGame.GetSaveManager().SaveGame(THGame.mGame.GetDefaultSave(), slot);
            }
            // On failure the sub-state stays MAKE_SELECTION, so the player remains on the menu
            // after hearing the invalid sound.
            if (!SaveSettings())
            {
                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                return;
            }

            THGame.mGame.mAudio.mGenericConfirmSound.Play();
            THSaveData saveGame = mSaves[slot];
            if (newGame)
            {
                // A new game plays a fresh copy, so the default save object itself is left
                // unchanged; the secret world manager then receives that copy.
                saveGame = new THSaveData();
                saveGame.CopySaveData(THGame.mGame.GetDefaultSave());
                THGame.mGame.GetSecretWorldManager().GenerateNewSave(saveGame);
            }
            // Both new and continued games are initialized and have hit points restored before
            // becoming the current save and slot.
            saveGame.Initialize();
            saveGame.RestoreHitPoints();
            THGame.mGame.SetCurrentSave(saveGame);
            THGame.mGame.SetCurrentSaveIndex(slot);

            // Only starting a game fades the music; speedrun, randomizer and options leave the
            // song playing.
            mFadeMusic = true;
            mNextState = new THGameplayState(mDeviceManager, mContent);
            mSubState = THTitleSubState.FADE_OUT;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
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
                case THTitleSubState.FADE_IN:
                    {
                        mFadeCount += elapsedFrames;
                        // For example, 15 frames in gives brightness 0.5; the clamp holds the
                        // final step at 1 when mFadeCount overshoots 30.
                        float brightness = MathHelper.Clamp(mFadeCount / FADE_IN_DURATION, 0, 1);
                        THGame.mGraphics.SetScreenBrightness(brightness);
                        if (mFadeCount >= FADE_IN_DURATION)
                        {
                            mSubState = THTitleSubState.MAKE_SELECTION;
                        }
                    }
                    break;
                case THTitleSubState.MAKE_SELECTION:
                    // The cursor moves before confirm is read, so a confirm acts on the stop
                    // reached this frame.
                    mCursorGroup.Update(elapsedFrames);
                    // The press that completes the code is used up here, so its Jump does not
                    // also pick the stop under the cursor.
                    if (UpdateKonamiCode())
                    {
                        mKonamiEntered = true;
                        THGame.mGame.mAudio.mSaveStationActivateSound.Play();
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
                    {
                        // Either Jump or Menu confirms; the stop is identified by reference, not
                        // by its text.
                        THUIComponent currentStop = mCursorGroup.GetCurrentStop();
                        // Every slot is compared, but each stop is a separate object, so at most
                        // one slot matches.
                        for (int slot = 0; slot < THSaveManager.NUM_NORMAL_SAVES; slot++)
                        {
                            if (currentStop == mNewGameTexts[slot])
                            {
                                StartGame(slot, true);
                            }
                            else if (currentStop == mContinueTexts[slot])
                            {
                                StartGame(slot, false);
                            }
                        }

                        // A slot stop never equals these three, so a confirm starts at most one
                        // transition.
                        if (currentStop == mSpeedrunText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            mNextState = new THSpeedrunState(mDeviceManager, mContent, false);
                            mSubState = THTitleSubState.FADE_OUT;
                        }
                        else if (currentStop == mRandomizerText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            mNextState = new THRandomizerState(mDeviceManager, mContent, false, mKonamiEntered);
                            mSubState = THTitleSubState.FADE_OUT;
                        }
                        else if (currentStop == mOptionsText)
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            mNextState = new THOptionsState(mDeviceManager, mContent);
                            mSubState = THTitleSubState.FADE_OUT;
                        }
                    }
                    break;
                case THTitleSubState.FADE_OUT:
                    {
                        // The fade out works from the current brightness rather than a counter, so
                        // from full brightness it falls by 1/30 per frame and reaches zero after
                        // 30 frames.
                        float brightness = THGame.mGraphics.GetScreenBrightness();
                        brightness -= elapsedFrames / FADE_OUT_DURATION;
                        brightness = MathHelper.Clamp(brightness, 0, 1);
                        THGame.mGraphics.SetScreenBrightness(brightness);
                        if (mFadeMusic)
                        {
                            // Music volume follows brightness, so sound and picture reach zero
                            // together.
                            THGame.mGame.mAudio.SetMusicVolume(brightness);
                        }
                        // The clamp makes an exact comparison with zero reliable, since brightness
                        // cannot go below it.
                        if (brightness == 0)
                        {
                            mSubState = THTitleSubState.LOAD_NEXT;
                        }
                    }
                    break;
                case THTitleSubState.LOAD_NEXT:
                    // Once reached, every later Update returns false here.
                    return false;
            }
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            THGame.mGame.mAudio.GetBeatCount();
            // The background is drawn first so the window's text lands on top of it.
            THGame.mGraphics.SetRenderTarget(mDrawBuffer);
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
            }
            if (mWindow != null)
            {
                mWindow.Draw(spriteBatch);
            }
            // The caller receives this state's buffer; it stays owned here and is disposed in
            // Shutdown or replaced by RebuildRenderTargets.
            return mDrawBuffer;
        }
    }
}
