/*
 * Shows the end-of-run score screen for a randomized playthrough. The screen has a background, a
 * heading and a window of label/value rows that are typed out one after another. It then fades out
 * and either starts one of two alternate ending cutscenes or goes straight to the title screen.
 * Initialize builds the background, camera and score window; CreateScoreWindow lays the rows out
 * from top to bottom and records each label in mLabels, in display order, paired with its value in
 * mLabelToText. Update drives a sub-state machine through fade-in, display, fade-out, an optional
 * cutscene wait and a final load step, while Draw renders into mDrawBuffer and lays a black
 * overlay driven by mBrightness over it. The item percentage and total hours computed while
 * building the window are kept in fields because Update later uses them to choose the ending.
 */
namespace WelveRex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Source.Engine;
    
    /// <summary>
    /// Game state for the final score screen; it must be given the save being scored, which
    /// CreateScoreWindow and the difficulty and progression helpers read.
    /// </summary>
    internal class THRandoFinalScoreState : THGameState
    {
        /// <summary>
        /// Initial window rectangle; CreateScoreWindow replaces its height with the height of the
        /// laid-out rows, so only X, Y and Width matter here.
        /// </summary>
        public static RectangleF SCORE_WINDOW_BOUNDS = new(110, 35, 260, 232);
        public static Vector2 HEADING_POS = new(104, 12);
        private const float FADE_IN_DURATION = 90f;
        private const float FADE_OUT_DURATION = 90f;
        private const float PAUSE_DURATION = 30f;
        /// <summary>
        /// Teletype speed given to every label and value block, so a six-character label takes
        /// about 24 frames to type out.
        /// </summary>
        private const float FRAMES_PER_CHARACTER = 4f;
        private const int CHARS_PER_SOUND_BLIP = 1;
        /// <summary>
        /// Delay before the first label starts typing once DISPLAY_SCORE begins; TEXT_PAUSE_TICKS
        /// is the gap before each value after its label, and LINE_PAUSE_TICKS the gap before the
        /// next row's label.
        /// </summary>
        private const float INITIAL_PAUSE_TICKS = 60f;
        private const float TEXT_PAUSE_TICKS = 30f;
        private const float LINE_PAUSE_TICKS = 60f;
        /// <summary>
        /// Time the score stays up before the fade-out starts on its own; at the 60 frames per
        /// second that CreateScoreWindow assumes, 3600 frames is one minute.
        /// </summary>
        private const float DISPLAY_SCORE_DURATION = 3600f;
        private const float TEXT_X = 8f;
        private const float TEXT_Y = 4f;
        /// <summary>
        /// A run of four hours or less counts as fast: its time is drawn green and, if the item
        /// threshold is not met, it gets the second alternate ending.
        /// </summary>
        private const float FAST_TIME_HOURS = 4f;
        /// <summary>
        /// Item percentage at or above which the item value is drawn light green and the first
        /// alternate ending is played.
        /// </summary>
        private const float HIGH_PERCENT = 80f;
        private const float LOW_PERCENT = 40f;
        private const int LOW_DEATHS = 1;
        /// <summary>
        /// Set in CreateScoreWindow and read in Update's FADE_OUT case to choose the ending.
        /// </summary>
        private float mItemPercent;
        /// <summary>
        /// Hours played, counted in whole-minute steps (the frame total is cut down to whole
        /// minutes before dividing by 60).
        /// </summary>
        private float mTotalFractionalHours;

        /// <summary>
        /// Opacity complement of the black overlay in Draw: 1 draws no overlay and 0 draws a fully
        /// black one. Until the first FADE_IN update it is still 0, so the first frame is fully
        /// covered.
        /// </summary>
        private float mBrightness;
        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private THBackgroundSet mBackgroundSet;
        public THCamera mCamera;
        private THWindow mScoreWindow;
        private THTextBlock mHeadingText;
        /// <summary>
        /// Frames spent in FADE_IN, compared with FADE_IN_DURATION.
        /// </summary>
        private float mFadeCount;
        /// <summary>
        /// Shared countdown for the pauses between typing steps; it is reloaded with a different
        /// length depending on which step comes next.
        /// </summary>
        private float mPauseTicks;
        private float mDisplayScoreTicks;
 
        private THSaveData mSaveData;


        /// <summary>
        /// Stages run in declaration order, and Draw relies on that order: it stops redrawing the
        /// scene from WAIT_FOR_ALTERNATE_ENDING_TO_FINISH on. FADE_IN is the default value, so a
        /// new state starts fading in.
        /// </summary>
        private enum THFinalScoreSubState
        {
            FADE_IN,
            DISPLAY_SCORE,
            FADE_OUT,
            WAIT_FOR_ALTERNATE_ENDING_TO_FINISH,
            LOAD_NEXT,
            EXIT
        }

        private THFinalScoreSubState mSubState;

        /// <summary>
        /// Labels in the order they are typed; the rows are revealed by walking this list with
        /// mCurrentLabel.
        /// </summary>
        private List<THTextBlock> mLabels = new List<THTextBlock>();
        private THTextBlock mElapsedTimeLabel;
        private THTextBlock mElapsedTimeText;
        private THTextBlock mItemPercentLabel;
        private THTextBlock mItemPercentText;
        private THTextBlock mMapPercentLabel;
        private THTextBlock mMapPercentText;
        private THTextBlock mDeathCountLabel;
        private THTextBlock mDeathCountText;
        private THTextBlock mSeedLabel;
        private THTextBlock mSeedText;
        private THTextBlock mCheatsLabel;
        private THTextBlock mCheatsText;
        private THTextBlock mDifficultyLabel;
        private THTextBlock mDifficultyText;
        private THTextBlock mProgressionLabel;
        private THTextBlock mProgressionText;

        /// <summary>
        /// Maps each label to the value block typed after it; every label in mLabels has an entry
        /// here.
        /// </summary>
        private Dictionary<THTextBlock, THTextBlock> mLabelToText = new Dictionary<THTextBlock, THTextBlock>();
        /// <summary>
        /// Index into mLabels of the row now being revealed; when it reaches mLabels.Count every
        /// row is fully shown.
        /// </summary>
        private int mCurrentLabel;
        /// <summary>
        /// Alternate ending cutscene, set only when FADE_OUT chooses one, and polled in
        /// WAIT_FOR_ALTERNATE_ENDING_TO_FINISH.
        /// </summary>
        private THCutsceneState mCutscene;

        public THRandoFinalScoreState(GraphicsDeviceManager deviceManager, ContentManager content, THSaveData saveData)
        {
            mDeviceManager = deviceManager;
            mContent = content;
            mSaveData = saveData;
        }

        public override void Initialize()
        {
            // Resets the fade counter and builds the draw buffer before anything can be drawn into
            // it.
            SetPaused(false);
            mFadeCount = 0f;
            RebuildRenderTargets();
            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];

            THBackgroundXML lBackgrounds = (THBackgroundXML)THXMLDataLoader.Deserialize(
                "Content/Art/Backgrounds/XML/FinalScoreScreenBackgrounds.xml", typeof(THBackgroundXML));

            // Only the first background set in the file is used; if the file has none,
            // mBackgroundSet stays null and Update, Draw and Shutdown skip it.
            if (lBackgrounds.mBackgroundSets.Count > 0)
            {
                THBackgroundSetData lBackgroundData = lBackgrounds.mBackgroundSets[0];
                mBackgroundSet = THBackgroundSet.Create(mContent, lBackgroundData);
            }

            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            // Centres the camera on the draw area so the background is framed over the full
            // screen.
            mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);
            // Any failure while building the window or heading is logged and swallowed, so the
            // screen still runs; Update and Draw check mScoreWindow for null for this reason.
            try
            {
                THDebug.PrintVerbose(THLogPriority.DEBUG, "Initializing score window.");
                RectangleF lWindowBounds = SCORE_WINDOW_BOUNDS;
                mScoreWindow = CreateScoreWindow(mSaveData, lWindowBounds);
                mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_SCORE"), HEADING_POS, 272, false);
                mHeadingText.SetAlignment(THTextAlignment.Center);
                mHeadingText.SetColor(new Color(255, 141, 160));
                mHeadingText.SetTextEffects(THTextEffectsEnum.OUTLINE);
                mHeadingText.SetEffectOffset(1f);
            }
            catch (Exception e)
            {
                THDebug.PrintException(THLogPriority.ERROR, "Caught exception initializing score window.", e);
            }

            THGame.mGame.mAudio.PlaySong("WelveRex2IntroCutscene", true);
            THGame.mGame.mAudio.SetMusicVolume(1f);
        }

        public override void Shutdown()
        {
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Shutdown();
            }
            // The buffer is always created in Initialize through RebuildRenderTargets, so it is
            // disposed without a null check here.
            mDrawBuffer.Dispose();
            base.Shutdown();
        }

        public override void RebuildRenderTargets()
        {
            // Disposes the old buffer before allocating one at the current draw size, so
            // rebuilding after a resize does not leak the previous target.
            mDrawBuffer?.Dispose();
            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "FinalScoreState_DrawBuffer");
        }
        
        /// <summary>
        /// Builds the score window one row at a time. lTextPosition is the cursor: each label is
        /// placed at the cursor, the cursor moves right by the label's width for its value, then
        /// moves down by the value's height plus TEXT_Y and back to TEXT_X for the next row. Every
        /// block is created with teletype enabled and shows nothing until Update starts it.
        /// </summary>
        public THWindow CreateScoreWindow(THSaveData saveData, RectangleF windowBounds)
        {
            THWindow lWindow = new THWindow(mContent, "FramePink", windowBounds, true);
            // Only the text rows are visible; the frame is hidden.
            lWindow.SetWindowFrameVisible(false);
            THDebug.Print(THLogPriority.DEBUG, "Creating time played display.");
            
            String lDifficulty = null;
            
            lDifficulty = GetDifficultyString();
            
            Vector2 lTextPosition = new(TEXT_X, TEXT_Y);
            mDifficultyLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_DIFFICULTY"), lTextPosition, int.MaxValue, true);
            mDifficultyLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mDifficultyLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mDifficultyLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mDifficultyLabel.SetEffectOffset(1f);
            lTextPosition.X += mDifficultyLabel.GetBounds().Width;
            lWindow.AddComponent(mDifficultyLabel);
            mDifficultyText = new THTextBlock(THGame.mGame.GetHeadingFont(), lDifficulty, lTextPosition, int.MaxValue, true);
            mDifficultyText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mDifficultyText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mDifficultyText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mDifficultyText.SetEffectOffset(1f);
            // Value colour depends on the save's difficulty: red for HARD, green otherwise.
            mDifficultyText.SetColor(GetDifficultyColor());
            lTextPosition.Y += mDifficultyText.GetBounds().Height + TEXT_Y;
            lWindow.AddComponent(mDifficultyText);
            mLabels.Add(mDifficultyLabel);
            mLabelToText[mDifficultyLabel] = mDifficultyText;
            
            lTextPosition.X = TEXT_X;
            
            String lProgression = null;
            
            lProgression = GetProgressionString();
            
            mProgressionLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_PROGRESSION"), lTextPosition, int.MaxValue, true);
            mProgressionLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mProgressionLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mProgressionLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mProgressionLabel.SetEffectOffset(1f);
            lTextPosition.X += mProgressionLabel.GetBounds().Width;
            lWindow.AddComponent(mProgressionLabel);
            mProgressionText = new THTextBlock(THGame.mGame.GetHeadingFont(), lProgression, lTextPosition, int.MaxValue, true);
            mProgressionText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mProgressionText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mProgressionText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mProgressionText.SetEffectOffset(1f);
            // The colour comes from the settings' randomizer difficulty, while the text itself
            // comes from GetProgressionString, which reads the save data.
            mProgressionText.SetColor(GetProgressionColor(THGame.mGame.GetSettingsData().mRandomizerDifficulty));
            lTextPosition.Y += mProgressionText.GetBounds().Height + TEXT_Y;
            lWindow.AddComponent(mProgressionText);
            mLabels.Add(mProgressionLabel);
            mLabelToText[mProgressionLabel] = mProgressionText;

            // The cheats row exists only when the save records cheat use, so mLabels holds one row
            // more in that case.
            if (saveData.mCheatsUsed)
            {
                lTextPosition.X = TEXT_X;
                mCheatsLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_CHEATS"), lTextPosition, int.MaxValue, true);
                mCheatsLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
                mCheatsLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
                mCheatsLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
                mCheatsLabel.SetEffectOffset(1f);
                lTextPosition.X += mCheatsLabel.GetBounds().Width;
                lWindow.AddComponent(mCheatsLabel);
                mCheatsText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("ON"), lTextPosition, int.MaxValue, true);
                mCheatsText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
                mCheatsText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
                mCheatsText.SetTextEffects(THTextEffectsEnum.OUTLINE);
                mCheatsText.SetEffectOffset(1f);
                lTextPosition.Y += mCheatsText.GetBounds().Height + TEXT_Y;
                mCheatsText.SetColor(Color.CustomRed);
                lWindow.AddComponent(mCheatsText);
                mLabels.Add(mCheatsLabel);
                mLabelToText[mCheatsLabel] = mCheatsText;
            }

            // Converts effective frames to time at 60 frames per second using integer division.
            // For example, 870000 frames give 14500 seconds and 241 whole minutes, so the hours
            // come to about 4.02, which is just over FAST_TIME_HOURS and is drawn light gray.
            Int64 lTotalTicks = (Int64)Math.Round(THGame.mGame.GetCurrentSave().mEffectiveFrames);
            Int64 lTotalSeconds = lTotalTicks / 60;
            Int64 lTotalMinutes = lTotalSeconds / 60;
            mTotalFractionalHours = lTotalMinutes / 60f;
            
            String lElapsedTime = THUtil.FramesToString(lTotalTicks, true);
            lTextPosition.X = TEXT_X;
            mElapsedTimeLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_TIME"), lTextPosition, int.MaxValue, true);
            mElapsedTimeLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mElapsedTimeLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mElapsedTimeLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mElapsedTimeLabel.SetEffectOffset(1f);
            lTextPosition.X += mElapsedTimeLabel.GetBounds().Width;
            lWindow.AddComponent(mElapsedTimeLabel);
            mElapsedTimeText = new THTextBlock(THGame.mGame.GetHeadingFont(), lElapsedTime, lTextPosition, int.MaxValue, true);
            mElapsedTimeText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mElapsedTimeText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mElapsedTimeText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mElapsedTimeText.SetEffectOffset(1f);
            lTextPosition.Y += mElapsedTimeText.GetBounds().Height + TEXT_Y;
            if (mTotalFractionalHours <= FAST_TIME_HOURS)
            {
                mElapsedTimeText.SetColor(Color.CustomGreen);
            }
            else
            {
                mElapsedTimeText.SetColor(Color.LightGray);
            }
            lWindow.AddComponent(mElapsedTimeText);
            mLabels.Add(mElapsedTimeLabel);
            mLabelToText[mElapsedTimeLabel] = mElapsedTimeText;

            // The item percentage is measured against a fixed total of 125. For example, 100 items
            // give exactly 80, which meets HIGH_PERCENT; 5 items give 4, shown as " 04%" because
            // of the two-digit D2 format.
            float lTotalItemCount = 125;
            float lItemCount = (float)saveData.mItems.Count;
            mItemPercent = (100f * lItemCount) / lTotalItemCount;
            String lItemCountString = " " + ((Int32)Math.Round(mItemPercent)).ToString("D2") + "%";
            lTextPosition.X = TEXT_X;
            mItemPercentLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_ITEM_PERCENT"), lTextPosition, int.MaxValue, true);
            mItemPercentLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mItemPercentLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mItemPercentLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mItemPercentLabel.SetEffectOffset(1f);
            lTextPosition.X += mItemPercentLabel.GetBounds().Width;
            lWindow.AddComponent(mItemPercentLabel);
            mItemPercentText = new THTextBlock(THGame.mGame.GetHeadingFont(), lItemCountString, lTextPosition, int.MaxValue, true);
            mItemPercentText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mItemPercentText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mItemPercentText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mItemPercentText.SetEffectOffset(1f);
            if (mItemPercent >= HIGH_PERCENT)
            {
                mItemPercentText.SetColor(Color.LightGreen);
            }
            else
            {
                mItemPercentText.SetColor(Color.LightGray);
            }
            lWindow.AddComponent(mItemPercentText);
            mLabels.Add(mItemPercentLabel);
            mLabelToText[mItemPercentLabel] = mItemPercentText;

            //item percent and map percent on the same line for space purposes
            float lTotalScreenCount = saveData.ComputeTotalScreenCount();
            float lScreenCount = saveData.GetScreenCount();
            
            // The map percentage is floored rather than rounded, so 199 of 200 screens shows "
            // 99%", not 100.
            String lScreenCountString = " " + ((Int32)Math.Floor((100 * lScreenCount) / lTotalScreenCount)).ToString("D2") + "%";
            
            // Places the map label 24 pixels past the end of the item value, measured from the
            // left edge of the window without TEXT_X.
            lTextPosition.X = mItemPercentLabel.GetBounds().Width+mItemPercentText.GetBounds().Width+24;
            mMapPercentLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_SCREEN_COUNT"), lTextPosition, int.MaxValue, true);
            mMapPercentLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mMapPercentLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mMapPercentLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mMapPercentLabel.SetEffectOffset(1f);
            lTextPosition.X += mMapPercentLabel.GetBounds().Width;
            lWindow.AddComponent(mMapPercentLabel);
            mMapPercentText = new THTextBlock(THGame.mGame.GetHeadingFont(), lScreenCountString, lTextPosition, int.MaxValue, true);
            mMapPercentText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mMapPercentText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mMapPercentText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mMapPercentText.SetEffectOffset(1f);
            mMapPercentText.SetColor(Color.LightGreen);
            // This row's height advance moves the cursor down past the shared item/map line.
            lTextPosition.Y += mMapPercentText.GetBounds().Height + TEXT_Y;
            lWindow.AddComponent(mMapPercentText);
            mLabels.Add(mMapPercentLabel);
            mLabelToText[mMapPercentLabel] = mMapPercentText;
            
            float lDeaths = saveData.mNumDeaths;
            String lDeathCountString = " " + lDeaths.ToString();
            lTextPosition.X = TEXT_X;
            mDeathCountLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_DEATH_COUNT"), lTextPosition, int.MaxValue, true);
            mDeathCountLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mDeathCountLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mDeathCountLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mDeathCountLabel.SetEffectOffset(1f);
            lTextPosition.X += mDeathCountLabel.GetBounds().Width;
            lWindow.AddComponent(mDeathCountLabel);
            mDeathCountText = new THTextBlock(THGame.mGame.GetHeadingFont(), lDeathCountString, lTextPosition, int.MaxValue, true);
            mDeathCountText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mDeathCountText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mDeathCountText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mDeathCountText.SetEffectOffset(1f);
            // A double gap separates the death count from the seed row below it.
            lTextPosition.Y += mDeathCountText.GetBounds().Height + TEXT_Y*2;
            // One death or none is drawn light green.
            if (saveData.mNumDeaths <= LOW_DEATHS)
            {
                mDeathCountText.SetColor(Color.LightGreen);
            }
            else
            {
                mDeathCountText.SetColor(Color.LightGray);
            }
            lWindow.AddComponent(mDeathCountText);
            mLabels.Add(mDeathCountLabel);
            mLabelToText[mDeathCountLabel] = mDeathCountText;
            
            lTextPosition.X = TEXT_X;
            mSeedLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_SEED"), lTextPosition, int.MaxValue, true);
            mSeedLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mSeedLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mSeedLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mSeedLabel.SetEffectOffset(1f);
            lTextPosition.X += mSeedLabel.GetBounds().Width;
            lWindow.AddComponent(mSeedLabel);
            mSeedText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetCurrentSave().mRandomizerSeed, lTextPosition, int.MaxValue, true);
            mSeedText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
            mSeedText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
            mSeedText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mSeedText.SetEffectOffset(1f);
            lTextPosition.Y += mSeedText.GetBounds().Height + TEXT_Y;
            lWindow.AddComponent(mSeedText);
            mLabels.Add(mSeedLabel);
            mLabelToText[mSeedLabel] = mSeedText;
            
            // The window's height ends where the cursor stopped, so it fits however many rows were
            // added, including the optional cheats row.
            windowBounds.Height = lTextPosition.Y;
            lWindow.SetBounds(windowBounds);
            return lWindow;
        }

        /// <summary>
        /// Runs one frame of the screen. It returns true while the screen is active and false only
        /// from LOAD_NEXT, by which point mNextState has been set to the title state.
        /// </summary>
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Update(elapsedFrames, mCamera);
            }
            
            if (mScoreWindow != null)
            {
                mScoreWindow.Update(elapsedFrames);
            }
            
            switch (mSubState)
            {
                case THFinalScoreSubState.FADE_IN:
                    // Screen brightness ramps from 0 to 1 over FADE_IN_DURATION; after 45 of 90
                    // frames it is 0.5. mBrightness is pinned at 1 so Draw adds no black overlay
                    // on top of this fade.
                    mFadeCount += elapsedFrames;

                    float lFade = mFadeCount / FADE_IN_DURATION;
                    lFade = MathHelper.Clamp(lFade, 0f, 1f);

                    THGame.mGraphics.SetScreenBrightness(lFade);
                    mBrightness = 1f;
                    if (mFadeCount >= FADE_IN_DURATION)
                    {
                        mSubState = THFinalScoreSubState.DISPLAY_SCORE;
                        // The countdown for the first label and the one-minute display timer both
                        // start only once the fade-in is complete.
                        mPauseTicks = INITIAL_PAUSE_TICKS;
                        mDisplayScoreTicks = DISPLAY_SCORE_DURATION;
                    }
                    break;
                case THFinalScoreSubState.DISPLAY_SCORE:

                    // The display timer runs at the same time as the typing, so the screen can
                    // fade out before every row has been revealed.
                    mDisplayScoreTicks -= elapsedFrames;

                    if (mCurrentLabel < mLabels.Count)
                    {
                        THTextBlock lLabel = mLabels[mCurrentLabel];
                                
                        // Each row goes through four steps: wait out the pause, type the label,
                        // wait TEXT_PAUSE_TICKS, then type the value. The pause counter only
                        // counts down while something is waiting to start, not while text is
                        // typing.
                        if (!lLabel.TeletypeStarted())
                        {
                            mPauseTicks -= elapsedFrames;
                            if (mPauseTicks <= 0)
                            {
                                lLabel.StartTeletype();
                                mPauseTicks = TEXT_PAUSE_TICKS;
                            }
                        }
                        else if (lLabel.TeletypeFinished())
                        {
                            THTextBlock lText = mLabelToText[lLabel];

                            if (!lText.TeletypeStarted())
                            {
                                mPauseTicks -= elapsedFrames;
                                if (mPauseTicks <= 0)
                                {
                                    lText.StartTeletype();
                                    mPauseTicks = TEXT_PAUSE_TICKS;
                                }
                            }
                            else if (lText.TeletypeFinished())
                            {
                                // Once the value has finished, the next row's label waits
                                // LINE_PAUSE_TICKS before it starts.
                                mPauseTicks = LINE_PAUSE_TICKS;
                                mCurrentLabel++;
                            }
                        }
                    }

                    // Either the timer running out or a press of cancel skips straight to the
                    // fade-out, whatever the typing progress.
                    if (mDisplayScoreTicks <= 0 || THGame.mGame.mInput.CancelDepressed())
                    {
                        mSubState = THFinalScoreSubState.FADE_OUT;
                    }

                    break;
                case THFinalScoreSubState.FADE_OUT:
                    // Brightness falls from 1 to 0 over FADE_OUT_DURATION frames. The clamp makes
                    // it reach exactly 0, which is what the equality test below depends on.
                    mBrightness -= elapsedFrames / FADE_OUT_DURATION;
                    mBrightness = MathHelper.Clamp(mBrightness, 0f, 1f);
                    if (mBrightness == 0)
                    {
                        // The item threshold is checked before the fast-time threshold, so a run
                        // that meets both gets only the first alternate ending.
                        if (mItemPercent >= HIGH_PERCENT)
                        {
                            mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_EndingAlt1", mContent);
                            // The cutscene is pushed as a separate UI state; this state keeps
                            // updating and polls it until it finishes.
                            THGame.mGame.AddUIState(mCutscene);
                            mSubState = THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH;
                        }
                        else if (mTotalFractionalHours <= FAST_TIME_HOURS)
                        {
                            mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_EndingAlt2", mContent);
                            THGame.mGame.AddUIState(mCutscene);
                            mSubState = THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH;
                        }
                        else
                        {
                            // A run that meets neither threshold goes straight to the title screen
                            // without a cutscene.
                            mNextState = new THTitleState(mDeviceManager, mContent, true);
                            mSubState = THFinalScoreSubState.LOAD_NEXT;
                        }
                    }
                    break;
                case THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH:
                    if (mCutscene.IsFinished())
                    {
                        // Keeps both the overlay and the screen brightness fully dark for the
                        // switch to the title screen.
                        mNextState = new THTitleState(mDeviceManager, mContent, true);
                        mSubState = THFinalScoreSubState.LOAD_NEXT;
                        mBrightness = 0;
                        THGame.mGraphics.SetScreenBrightness(0);
                    }
                    break;
                case THFinalScoreSubState.LOAD_NEXT:
                    // Counts the completed seed in the settings just before the state reports that
                    // it has ended.
                    THGame.mGame.GetSettingsData().mSeedsCompleted += 1;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the save's difficulty to the text shown on the difficulty row. EASY uses the
        /// DIFFICULTY_NORMAL text, and any value other than EASY or HARD uses the HARD text.
        /// </summary>
        public String GetDifficultyString()
        {
            switch (mSaveData.mDifficulty)
            {
                case THDifficultySetting.EASY:
                    return THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL");
                case THDifficultySetting.HARD:
                    return THGame.mGame.GetText().GetText("DIFFICULTY_HARD");
                default:
                    return THGame.mGame.GetText().GetText("DIFFICULTY_HARD");
            }
        }
        
        /// <summary>
        /// Difficulty row colour: red for HARD, green for EASY and any other value.
        /// </summary>
        public Color GetDifficultyColor()
        {
            var lDifficulty = mSaveData.mDifficulty;
            switch (lDifficulty)
            {
                case THDifficultySetting.HARD:
                    return Color.CustomRed;
                case THDifficultySetting.EASY:
                default:
                    return Color.CustomGreen;
            }
        }
        
        /// <summary>
        /// Maps the save's randomizer difficulty to progression text; LIGHT and any value not
        /// listed use the easy text.
        /// </summary>
        public String GetProgressionString()
        {
            switch (mSaveData.mRandomizerDifficulty)
            {
                case Source.Engine.RandomizerDifficultySetting.ADVANCED:
                    return THGame.mGame.GetText().GetText("PROGRESSION_NORMAL");
                case Source.Engine.RandomizerDifficultySetting.MASOCHIST:
                    return THGame.mGame.GetText().GetText("PROGRESSION_HARD");
                case Source.Engine.RandomizerDifficultySetting.LIGHT:
                default:
                    return THGame.mGame.GetText().GetText("PROGRESSION_EASY");
            }
        }

        /// <summary>
        /// Progression row colour: green for ADVANCED, red for MASOCHIST, blue for LIGHT and
        /// anything else.
        /// </summary>
        public Color GetProgressionColor(Source.Engine.RandomizerDifficultySetting progression)
        {
            switch (progression)
            {
                case Source.Engine.RandomizerDifficultySetting.ADVANCED:
                    return Color.CustomGreen;
                case Source.Engine.RandomizerDifficultySetting.MASOCHIST:
                    return Color.CustomRed;
                case Source.Engine.RandomizerDifficultySetting.LIGHT:
                default:
                    return Color.CustomBlue;
            }
        }

        /// <summary>
        /// Draws the scene into mDrawBuffer and returns it. Once a cutscene is playing or the next
        /// state is loading, the scene is no longer redrawn and only the overlay step runs.
        /// </summary>
        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            if (mSubState < THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH)
            {
                THGame.mGame.mAudio.GetBeatCount();
                if (mBackgroundSet != null)
                {
                    // The cellular automata step runs before the draw buffer is bound as the
                    // render target.
                    mBackgroundSet.DrawCellularAutomata(spriteBatch);
                }
                THGame.mGraphics.SetRenderTarget(mDrawBuffer);
                if (mBackgroundSet != null)
                {
                    mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1f, THRenderLayer.BACK);
                }
                if (mScoreWindow != null)
                {
                    mScoreWindow.Draw(spriteBatch);
                    // The heading is drawn only when the window exists, since both are built in
                    // the same try block in Initialize.
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                    mHeadingText.Draw(spriteBatch);
                    spriteBatch.End();
                }
            }
            
            Rectangle lDefaultBounds = THGame.mGraphics.GetDefaultBounds();
            // The black overlay fades the scene out. With NonPremultiplied blending, lerping from
            // black to transparent by mBrightness gives, for example, half-opaque black at 0.5 and
            // no visible overlay at 1.
            if (mBrightness < 1f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                Color lColor = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), lDefaultBounds, lColor);
                spriteBatch.End();
            }
            return mDrawBuffer;
        }
    }
}
