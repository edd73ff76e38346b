/*
 * Runs the end-of-game score screen. Initialize loads the background, centres the camera and calls
 * CreateScoreWindow, which builds one label/value row per statistic from the save data, stores the
 * rows in mLabels and mLabelToText, and keeps the item percentage and play hours in fields. Update
 * then steps a substate machine each frame: fade in, type out the rows one at a time, fade out,
 * and then either start an alternate ending cutscene and wait for it, or go straight to the title
 * state. Draw renders the background, window and heading into mDrawBuffer and lays a black fade
 * overlay over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
namespace WelveRex
{
	internal class THFinalScoreState : THGameState
	{
		/// <summary>
		/// Declaration order matters: Draw compares mSubState with
		/// WAIT_FOR_ALTERNATE_ENDING_TO_FINISH, so only the three states declared before it redraw
		/// the scene.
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
		/// <summary>
		/// CreateScoreWindow replaces the height with the height of the stacked rows it builds.
		/// </summary>
		public static RectangleF SCORE_WINDOW_BOUNDS = new RectangleF(104f, 48f, 272f, 64f);
		/// <summary>
		/// The heading block is 272 wide, the same as the window, so its centred text lines up over
		/// the window.
		/// </summary>
		public static Vector2 HEADING_POS = new Vector2(104f, 24f);
		/// <summary>
		/// All durations and tick counts below are in frames, because Update counts them against
		/// elapsedFrames.
		/// </summary>
		private const float FADE_IN_DURATION = 90f;
		private const float FADE_OUT_DURATION = 90f;
		private const float PAUSE_DURATION = 30f;
		private const float FRAMES_PER_CHARACTER = 4f;
		private const int CHARS_PER_SOUND_BLIP = 1;
		/// <summary>
		/// Wait before the first label starts typing, counted from the end of the fade in.
		/// </summary>
		private const float INITIAL_PAUSE_TICKS = 60f;
		/// <summary>
		/// Wait between a label finishing and its value starting.
		/// </summary>
		private const float TEXT_PAUSE_TICKS = 30f;
		/// <summary>
		/// Wait between a value finishing and the next row's label starting.
		/// </summary>
		private const float LINE_PAUSE_TICKS = 60f;
		/// <summary>
		/// Upper limit on the whole DISPLAY_SCORE substate, after which the fade out starts even if
		/// rows are still typing.
		/// </summary>
		private const float DISPLAY_SCORE_DURATION = 3600f;
		private const float TEXT_X = 8f;
		private const float TEXT_Y = 8f;
		/// <summary>
		/// Play time at or below this turns the time green, unlocks Overclocked and, when the item
		/// percentage is below HIGH_PERCENT, selects the second alternate ending.
		/// </summary>
		private const float FAST_TIME_HOURS = 4f;
		/// <summary>
		/// Item percentage at or above this turns it green and selects the first alternate ending.
		/// </summary>
		private const float HIGH_PERCENT = 80f;
		/// <summary>
		/// Item percentage at or below this unlocks the LowPercent trophy.
		/// </summary>
		private const float LOW_PERCENT = 40f;
		/// <summary>
		/// A death count at or below this turns it green and unlocks MostlyInvincible.
		/// </summary>
		private const int LOW_DEATHS = 1;
		/// <summary>
		/// Not assigned before the first Update, so it starts at the enum default, FADE_IN.
		/// </summary>
		private THFinalScoreState.THFinalScoreSubState mSubState;
		/// <summary>
		/// Labels in display order; Update types them in this order.
		/// </summary>
		private List<THTextBlock> mLabels = new List<THTextBlock>();
		/// <summary>
		/// Maps each label to the value block typed after it on the same row.
		/// </summary>
		private Dictionary<THTextBlock, THTextBlock> mLabelToText = new Dictionary<THTextBlock, THTextBlock>();
		private THTextBlock mElapsedTimeLabel;
		private THTextBlock mElapsedTimeText;
		private THTextBlock mItemPercentLabel;
		private THTextBlock mItemPercentText;
		private THTextBlock mMapPercentLabel;
		private THTextBlock mMapPercentText;
		private THTextBlock mDeathCountLabel;
		private THTextBlock mDeathCountText;
		private THTextBlock mCheatsLabel;
		private THTextBlock mCheatsText;
		private THTextBlock mDifficultyLabel;
		private THTextBlock mDifficultyText;
		/// <summary>
		/// Index of the row now being typed in mLabels; equal to mLabels.Count once every row is
		/// finished.
		/// </summary>
		private int mCurrentLabel;
		/// <summary>
		/// Unrounded item percentage, so FADE_OUT tests the exact value rather than the displayed
		/// one.
		/// </summary>
		private float mItemPercent;
		private float mTotalFractionalHours;
		/// <summary>
		/// Opacity control for Draw's black overlay: 1 hides it, 0 is fully black.
		/// </summary>
		private float mBrightness;
		private GraphicsDeviceManager mDeviceManager;
		private ContentManager mContent;
		/// <summary>
		/// Off-screen target that Draw fills and returns; RebuildRenderTargets recreates it.
		/// </summary>
		private RenderTarget2D mDrawBuffer;
		private THBackgroundSet mBackgroundSet;
		public THCamera mCamera;
		private THWindow mScoreWindow;
		private THTextBlock mHeadingText;
		private float mFadeCount;
		private float mPauseTicks;
		private float mDisplayScoreTicks;
		private THSaveData mSaveData;
		/// <summary>
		/// Alternate ending cutscene; Update polls it in WAIT_FOR_ALTERNATE_ENDING_TO_FINISH.
		/// </summary>
		private THCutsceneState mCutscene;
		/// <summary>
		/// Stores dependencies only; Initialize builds every resource.
		/// </summary>
		public THFinalScoreState(GraphicsDeviceManager deviceManager, ContentManager content, THSaveData saveData)
		{
			this.mDeviceManager = deviceManager;
			this.mContent = content;
			this.mSaveData = saveData;
		}
		/// <summary>
		/// Must run before Update and Draw, since it creates the draw buffer, camera, window and
		/// heading they use.
		/// </summary>
		public override void Initialize()
		{
			base.SetPaused(false);
			this.mFadeCount = 0f;
			this.RebuildRenderTargets();
			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
			// Only the first background set in the file is used. If the file has none,
			// mBackgroundSet stays null, and Update, Draw and Shutdown check for that.
			THBackgroundXML backgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/FinalScoreScreenBackgrounds.xml", typeof(THBackgroundXML));
			if (backgroundXML.mBackgroundSets.Count > 0)
			{
				THBackgroundSetData bgData = backgroundXML.mBackgroundSets[0];
				this.mBackgroundSet = THBackgroundSet.Create(this.mContent, bgData);
			}
			// The camera is centred on the draw area, so the background lines up with the full
			// screen.
			this.mCamera = new THCamera();
			this.mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			this.mCamera.SetPosition((float)(THGame.mGraphics.GetDrawWidth() / 2), (float)(THGame.mGraphics.GetDrawHeight() / 2));
			// An exception here is logged and the state carries on; Update and Draw skip the
			// window when mScoreWindow is null.
			try
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Initializing score window.");
				RectangleF bounds = THFinalScoreState.SCORE_WINDOW_BOUNDS;
				this.mScoreWindow = this.CreateScoreWindow(this.mSaveData, bounds);
				this.mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_SCORE"), THFinalScoreState.HEADING_POS, 272, false);
				this.mHeadingText.SetAlignment(THTextAlignment.Center);
				this.mHeadingText.SetColor(new Color(255, 141, 160));
				this.mHeadingText.SetTextEffects(THTextEffectsEnum.OUTLINE);
				this.mHeadingText.SetEffectOffset(1f);
			}
			catch (Exception exc)
			{
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception initializing score window.", exc);
			}
			THGame.mGame.mAudio.PlaySong("WelveRex2IntroCutscene", true);
			THGame.mGame.mAudio.SetMusicVolume(1f);
		}
		/// <summary>
		/// Releases the background and draw buffer before the base shutdown.
		/// </summary>
		public override void Shutdown()
		{
			if (this.mBackgroundSet != null)
			{
				this.mBackgroundSet.Shutdown();
			}
			this.mDrawBuffer.Dispose();
			base.Shutdown();
		}
		/// <summary>
		/// The old target is disposed before a new one sized to the current draw area replaces it.
		/// </summary>
		public override void RebuildRenderTargets()
		{
			if (this.mDrawBuffer != null)
			{
				this.mDrawBuffer.Dispose();
			}
			this.mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "FinalScoreState_DrawBuffer");
		}
		/// <summary>
		/// Each row puts a label at TEXT_X and its value just right of the label's width; Y then
		/// moves down by the value's height plus a TEXT_Y gap, and the window height is set to the
		/// final Y. Rows are added to mLabels rather than replacing them, and trophies may unlock
		/// here as the statistics are checked.
		/// </summary>
		public THWindow CreateScoreWindow(THSaveData saveData, RectangleF windowBounds)
		{
			THWindow window = new THWindow(this.mContent, "FramePink", windowBounds, true);
			// The window frame is hidden; only its components are shown.
			window.SetWindowFrameVisible(false);
			THDebug.Print(THLogPriority.DEBUG, "Creating time played display.");
			string difficulty = null;
			// Any setting other than NORMAL shows the hard difficulty text.
			if (saveData.mDifficulty == THDifficultySetting.NORMAL)
			{
				difficulty = THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL");
			}
			else
			{
				difficulty = THGame.mGame.GetText().GetText("DIFFICULTY_HARD");
			}
			Vector2 position = new Vector2(TEXT_X, TEXT_Y);
			this.mDifficultyLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_DIFFICULTY"), position, int.MaxValue, true);
			this.mDifficultyLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mDifficultyLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mDifficultyLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mDifficultyLabel.SetEffectOffset(1f);
			// The value block starts at the right edge of its label.
			position.X += this.mDifficultyLabel.GetBounds().Width;
			window.AddComponent(this.mDifficultyLabel);
			this.mDifficultyText = new THTextBlock(THGame.mGame.GetHeadingFont(), difficulty, position, int.MaxValue, true);
			this.mDifficultyText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mDifficultyText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mDifficultyText.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mDifficultyText.SetEffectOffset(1f);
			this.mDifficultyText.SetColor(Color.LightGray);
			position.Y += this.mDifficultyText.GetBounds().Height + TEXT_Y;
			window.AddComponent(this.mDifficultyText);
			this.mLabels.Add(this.mDifficultyLabel);
			this.mLabelToText[this.mDifficultyLabel] = this.mDifficultyText;
			// The cheats row appears only when cheats were used, pushing the rows below it down
			// one line.
			if (saveData.mCheatsUsed)
			{
				position.X = TEXT_X;
				this.mCheatsLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_CHEATS"), position, int.MaxValue, true);
				this.mCheatsLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
				this.mCheatsLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
				this.mCheatsLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
				this.mCheatsLabel.SetEffectOffset(1f);
				position.X += this.mCheatsLabel.GetBounds().Width;
				window.AddComponent(this.mCheatsLabel);
				this.mCheatsText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("ON"), position, int.MaxValue, true);
				this.mCheatsText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
				this.mCheatsText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
				this.mCheatsText.SetTextEffects(THTextEffectsEnum.OUTLINE);
				this.mCheatsText.SetEffectOffset(1f);
				position.Y += this.mCheatsText.GetBounds().Height + TEXT_Y;
				this.mCheatsText.SetColor(Color.LightGray);
				window.AddComponent(this.mCheatsText);
				this.mLabels.Add(this.mCheatsLabel);
				this.mLabelToText[this.mCheatsLabel] = this.mCheatsText;
			}
			long totalTicks = (long)Math.Round(THGame.mGame.GetSettingsData().mLastEffectiveTimeFrames);
			// Frames to seconds to minutes, assuming 60 frames per second. totalMinutes is whole minutes,
			// truncated.
			long totalSeconds = totalTicks / 60L;
			long totalMinutes = totalSeconds / 60L;
			// Example: 4 h 0 min 59 s is 867,540 frames, 14,459 seconds and 240 whole minutes, so
			// the value is 4.0 hours and still counts as fast.
			this.mTotalFractionalHours = (float)totalMinutes / 60f;
			string timeText = THUtil.FramesToString(totalTicks, true);
			position.X = TEXT_X;
			this.mElapsedTimeLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_TIME"), position, int.MaxValue, true);
			this.mElapsedTimeLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mElapsedTimeLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mElapsedTimeLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mElapsedTimeLabel.SetEffectOffset(1f);
			position.X += this.mElapsedTimeLabel.GetBounds().Width;
			window.AddComponent(this.mElapsedTimeLabel);
			this.mElapsedTimeText = new THTextBlock(THGame.mGame.GetHeadingFont(), timeText, position, int.MaxValue, true);
			this.mElapsedTimeText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mElapsedTimeText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mElapsedTimeText.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mElapsedTimeText.SetEffectOffset(1f);
			position.Y += this.mElapsedTimeText.GetBounds().Height + TEXT_Y;
			// The trophy is unlocked only if it is not already unlocked.
			if (this.mTotalFractionalHours <= FAST_TIME_HOURS)
			{
				this.mElapsedTimeText.SetColor(Color.LightGreen);
				if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Overclocked))
				{
					THGame.mGame.GetTrophyManager().Unlock(THTrophies.Overclocked);
				}
			}
			else
			{
				this.mElapsedTimeText.SetColor(Color.LightGray);
			}
			window.AddComponent(this.mElapsedTimeText);
			this.mLabels.Add(this.mElapsedTimeLabel);
			this.mLabelToText[this.mElapsedTimeLabel] = this.mElapsedTimeText;
			float totalItemCount = (float)THGame.mGame.GetItemFactory().GetNonItemCount();
			float itemCount = (float)saveData.GetItemCount();
			// Float division; the count from GetNonItemCount is the denominator.
			this.mItemPercent = 100f * itemCount / totalItemCount;
			// Math.Round rounds halves to even by default and D2 pads to two digits: 7.6 gives "
			// 08%", 12.5 gives " 12%", and 100 gives " 100%".
			int itemPercent = (int)Math.Round((double)this.mItemPercent);
			string itemPercentText = " " + itemPercent.ToString("D2") + "%";
			position.X = TEXT_X;
			this.mItemPercentLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_ITEM_PERCENT"), position, int.MaxValue, true);
			this.mItemPercentLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mItemPercentLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mItemPercentLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mItemPercentLabel.SetEffectOffset(1f);
			position.X += this.mItemPercentLabel.GetBounds().Width;
			window.AddComponent(this.mItemPercentLabel);
			this.mItemPercentText = new THTextBlock(THGame.mGame.GetHeadingFont(), itemPercentText, position, int.MaxValue, true);
			this.mItemPercentText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mItemPercentText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mItemPercentText.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mItemPercentText.SetEffectOffset(1f);
			position.Y += this.mElapsedTimeText.GetBounds().Height + TEXT_Y;
			// The unrounded value is tested: 79.6 shows as 80% but stays gray and does not lead to
			// the first alternate ending.
			if (this.mItemPercent >= HIGH_PERCENT)
			{
				this.mItemPercentText.SetColor(Color.LightGreen);
			}
			else
			{
				this.mItemPercentText.SetColor(Color.LightGray);
				if (this.mItemPercent <= LOW_PERCENT && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.LowPercent))
				{
					THGame.mGame.GetTrophyManager().Unlock(THTrophies.LowPercent);
				}
			}
			window.AddComponent(this.mItemPercentText);
			this.mLabels.Add(this.mItemPercentLabel);
			this.mLabelToText[this.mItemPercentLabel] = this.mItemPercentText;
			float totalScreenCount = saveData.ComputeTotalScreenCount();
			float screenCount = (float)saveData.GetScreenCount();
			float mapPercent = 100f * screenCount / totalScreenCount;
			// Map percentage is floored rather than rounded, so 99.9 shows as " 99%".
			int mapPercentFloor = (int)Math.Floor((double)mapPercent);
			string mapPercentText = " " + mapPercentFloor.ToString("D2") + "%";
			position.X = TEXT_X;
			this.mMapPercentLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_SCREEN_COUNT"), position, int.MaxValue, true);
			this.mMapPercentLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mMapPercentLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mMapPercentLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mMapPercentLabel.SetEffectOffset(1f);
			position.X += this.mMapPercentLabel.GetBounds().Width;
			window.AddComponent(this.mMapPercentLabel);
			this.mMapPercentText = new THTextBlock(THGame.mGame.GetHeadingFont(), mapPercentText, position, int.MaxValue, true);
			this.mMapPercentText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mMapPercentText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mMapPercentText.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mMapPercentText.SetEffectOffset(1f);
			// The map row is always green and has no threshold.
			this.mMapPercentText.SetColor(Color.LightGreen);
			position.Y += this.mMapPercentText.GetBounds().Height + TEXT_Y;
			window.AddComponent(this.mMapPercentText);
			this.mLabels.Add(this.mMapPercentLabel);
			this.mLabelToText[this.mMapPercentLabel] = this.mMapPercentText;
			float deaths = (float)saveData.mNumDeaths;
			// The leading space separates the count from its label; a whole-number float prints
			// without decimals, so 3 deaths shows " 3".
			string deathCountText = " " + deaths.ToString();
			position.X = TEXT_X;
			this.mDeathCountLabel = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("FINAL_DEATH_COUNT"), position, int.MaxValue, true);
			this.mDeathCountLabel.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mDeathCountLabel.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mDeathCountLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mDeathCountLabel.SetEffectOffset(1f);
			position.X += this.mDeathCountLabel.GetBounds().Width;
			window.AddComponent(this.mDeathCountLabel);
			this.mDeathCountText = new THTextBlock(THGame.mGame.GetHeadingFont(), deathCountText, position, int.MaxValue, true);
			this.mDeathCountText.SetFramesPerCharacter(FRAMES_PER_CHARACTER);
			this.mDeathCountText.SetCharsPerSoundBlip(CHARS_PER_SOUND_BLIP);
			this.mDeathCountText.SetTextEffects(THTextEffectsEnum.OUTLINE);
			this.mDeathCountText.SetEffectOffset(1f);
			position.Y += this.mDeathCountText.GetBounds().Height + TEXT_Y;
			if (saveData.mNumDeaths <= LOW_DEATHS)
			{
				this.mDeathCountText.SetColor(Color.LightGreen);
				if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.MostlyInvincible))
				{
					THGame.mGame.GetTrophyManager().Unlock(THTrophies.MostlyInvincible);
				}
			}
			else
			{
				this.mDeathCountText.SetColor(Color.LightGray);
			}
			window.AddComponent(this.mDeathCountText);
			this.mLabels.Add(this.mDeathCountLabel);
			this.mLabelToText[this.mDeathCountLabel] = this.mDeathCountText;
			// Adjust window height to fit content
			windowBounds.Height = position.Y;
			window.SetBounds(windowBounds);
			return window;
		}
		/// <summary>
		/// The background and window update every frame before the substate logic runs. The method
		/// returns false only in LOAD_NEXT, which is entered after mNextState has been set.
		/// </summary>
		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			if (this.mBackgroundSet != null)
			{
				this.mBackgroundSet.Update(elapsedFrames, this.mCamera);
			}
			if (this.mScoreWindow != null)
			{
				this.mScoreWindow.Update(elapsedFrames);
			}
			switch (this.mSubState)
			{
			case THFinalScoreState.THFinalScoreSubState.FADE_IN:
			{
				this.mFadeCount += elapsedFrames;
				// Example: 45 frames into the fade the screen brightness is 45 / 90 = 0.5.
				float fade = this.mFadeCount / FADE_IN_DURATION;
				fade = MathHelper.Clamp(fade, 0f, 1f);
				THGame.mGraphics.SetScreenBrightness(fade);
				// Holding this at 1 keeps Draw's black overlay off while the global screen
				// brightness does the fade in.
				this.mBrightness = 1f;
				if (this.mFadeCount >= FADE_IN_DURATION)
				{
					this.mSubState = THFinalScoreState.THFinalScoreSubState.DISPLAY_SCORE;
					this.mPauseTicks = INITIAL_PAUSE_TICKS;
					// The overall display timer starts here, when typing begins.
					this.mDisplayScoreTicks = DISPLAY_SCORE_DURATION;
				}
				break;
			}
			case THFinalScoreState.THFinalScoreSubState.DISPLAY_SCORE:
			{
				this.mDisplayScoreTicks -= elapsedFrames;
				// Each row goes: count down the pause, start the label, wait for it to finish,
				// count down TEXT_PAUSE_TICKS, start the value, wait for it to finish, set
				// LINE_PAUSE_TICKS and move to the next row. The pause only counts down while a
				// block is waiting to start.
				if (this.mCurrentLabel < this.mLabels.Count)
				{
					THTextBlock label = this.mLabels[this.mCurrentLabel];
					if (!label.TeletypeStarted())
					{
						this.mPauseTicks -= elapsedFrames;
						if (this.mPauseTicks <= 0f)
						{
							label.StartTeletype();
							this.mPauseTicks = TEXT_PAUSE_TICKS;
						}
					}
					else
					{
						if (label.TeletypeFinished())
						{
							THTextBlock text = this.mLabelToText[label];
							if (!text.TeletypeStarted())
							{
								this.mPauseTicks -= elapsedFrames;
								if (this.mPauseTicks <= 0f)
								{
									text.StartTeletype();
									this.mPauseTicks = TEXT_PAUSE_TICKS;
								}
							}
							else
							{
								if (text.TeletypeFinished())
								{
									this.mPauseTicks = LINE_PAUSE_TICKS;
									this.mCurrentLabel++;
								}
							}
						}
					}
				}
				// Checked every frame whatever the typing progress, so OK or Cancel skips straight
				// to the fade out, even mid-row.
				if (this.mDisplayScoreTicks <= 0f || THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.OKDepressed())
				{
					this.mSubState = THFinalScoreState.THFinalScoreSubState.FADE_OUT;
				}
				break;
			}
			case THFinalScoreState.THFinalScoreSubState.FADE_OUT:
			{
				float brightness = this.mBrightness;
				// Starting from 1, brightness drops by elapsedFrames / 90 per update, reaching 0
				// after 90 frames.
				brightness -= elapsedFrames / FADE_OUT_DURATION;
				// The clamp makes brightness exactly 0 at the end, which the equality test below
				// depends on.
				brightness = MathHelper.Clamp(brightness, 0f, 1f);
				this.mBrightness = brightness;
				if (brightness == 0f)
				{
					// The item check comes first, so a player who has both high items and a fast
					// time gets the first alternate ending.
					if (this.mItemPercent >= HIGH_PERCENT)
					{
						this.mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_EndingAlt1", this.mContent, null);
						// The cutscene runs as a UI state while this state waits without redrawing
						// its scene.
						THGame.mGame.AddUIState(this.mCutscene);
						this.mSubState = THFinalScoreState.THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH;
					}
					else
					{
						if (this.mTotalFractionalHours <= FAST_TIME_HOURS)
						{
							this.mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_EndingAlt2", this.mContent, null);
							THGame.mGame.AddUIState(this.mCutscene);
							this.mSubState = THFinalScoreState.THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH;
						}
						else
						{
							base.mNextState = new THTitleState(this.mDeviceManager, this.mContent, true);
							this.mSubState = THFinalScoreState.THFinalScoreSubState.LOAD_NEXT;
						}
					}
				}
				break;
			}
			case THFinalScoreState.THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH:
				// When the cutscene ends, the title state is queued and the screen is forced to
				// black for the switch.
				if (this.mCutscene.IsFinished())
				{
					base.mNextState = new THTitleState(this.mDeviceManager, this.mContent, true);
					this.mSubState = THFinalScoreState.THFinalScoreSubState.LOAD_NEXT;
					this.mBrightness = 0f;
					THGame.mGraphics.SetScreenBrightness(0f);
				}
				break;
			case THFinalScoreState.THFinalScoreSubState.LOAD_NEXT:
				return false;
			}
			return true;
		}
		/// <summary>
		/// Only the first three substates redraw the background, window and heading into the
		/// buffer; the fade overlay is drawn in every substate whenever mBrightness is below 1.
		/// </summary>
		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			if (this.mSubState < THFinalScoreState.THFinalScoreSubState.WAIT_FOR_ALTERNATE_ENDING_TO_FINISH)
			{
				THGame.mGame.mAudio.GetBeatCount();
				if (this.mBackgroundSet != null)
				{
					this.mBackgroundSet.DrawCellularAutomata(spriteBatch);
				}
				THGame.mGraphics.SetRenderTarget(this.mDrawBuffer);
				if (this.mBackgroundSet != null)
				{
					this.mBackgroundSet.Draw(spriteBatch, this.mCamera, Vector2.Zero, 1f, THRenderLayer.BACK);
				}
				if (this.mScoreWindow != null)
				{
					this.mScoreWindow.Draw(spriteBatch);
					// The heading is drawn in its own batch after the window, so it sits on top of
					// it.
					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
					this.mHeadingText.Draw(spriteBatch);
					spriteBatch.End();
				}
			}
			Rectangle bounds = THGame.mGraphics.GetDefaultBounds();
			if (this.mBrightness < 1f)
			{
				// NonPremultiplied blending matches the straight alpha of the lerped colour.
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				// Black fades toward transparent as brightness rises: at 0.25 the overlay is 75%
				// opaque black.
				Color color = Color.Lerp(Color.Black, Color.Transparent, this.mBrightness);
				spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), bounds, color);
				spriteBatch.End();
			}
			return this.mDrawBuffer;
		}
	}
}
