/*
 * Shows a paged leaderboard screen with two rows of selectable filters (scope, then completion
 * percent and difficulty), a column header, and a fixed number of score rows sized to fit a
 * 120-pixel area of small-font lines. Initialize builds every widget once. UpdateOptions then
 * turns the filter settings into a board name such as "Low_Percent_Normal" and asks the
 * leaderboard manager for one page starting at mStartIndex. Update runs a fade-in, selection and
 * fade-out sub-state machine: confirming a filter writes it to the settings data and requests
 * scores again, the inventory left/right actions page by mNumScores, and cancel fades out toward
 * the speedrun state. Whenever the manager reports dirty scores, UpdateScores copies them into the
 * reused row widgets, and Draw renders the background and window into a render target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace WelveRex {
	internal class THLeaderboardState : THGameState {
		/// <summary>
		/// One displayed leaderboard row of six text blocks. The rows are created once in
		/// Initialize and rewritten in place for every page, so the row count never changes after
		/// setup.
		/// </summary>
		class THLeaderboardUIEntry {
			public THTextBlock mRankText;
			public THTextBlock mNameText;
			public THTextBlock mTimeText;
			public THTextBlock mMapPercentText;
			public THTextBlock mItemPercentText;
			public THTextBlock mDeathsText;
		}

		/// <summary>
		/// Creates the frameless window and its cursor group, and fixes how many score rows fit.
		/// Initialize must run before use, because it adds the widgets and creates the render
		/// target.
		/// </summary>
		public THLeaderboardState(GraphicsDeviceManager deviceManager, ContentManager content) {
			mDeviceManager = deviceManager;
			mContent = content;

			mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
			mWindow.SetWindowFrameVisible(false);
			mCursorGroup = new THNearestCursorGroup(mWindow);

			// Integer division of the 120-pixel score area by the small font's line height
			// replaces the field's initial 20; for example, a 12-pixel line height gives 10 rows,
			// and any leftover pixels are dropped.
			mNumScores = SCORE_AREA_HEIGHT / THGame.mGame.GetSmallFont().GetLineHeight();
			mLeaderboardUIEntries = new List<THLeaderboardUIEntry>(mNumScores);
		}

		/// <summary>
		/// Builds the whole screen top to bottom, moving one menuPosition cursor down and across as
		/// each widget is placed, and ends by requesting the first page of scores.
		/// </summary>
		public override void Initialize() {
			SetPaused(false);
			mFadeCount = 0;

			// Creates mDrawBuffer, which Draw renders into and Shutdown disposes.
			RebuildRenderTargets();

			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];

			THBackgroundXML backgroundSetList = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
			// Only the first background set in the XML is used. If the list is empty,
			// mBackgroundSet stays null, and Update and Draw skip it.
			if (backgroundSetList.mBackgroundSets.Count > 0) {
				THBackgroundSetData backgroundSetData = backgroundSetList.mBackgroundSets[0];
				mBackgroundSet = THBackgroundSet.Create(mContent, backgroundSetData);
			}

			mCamera = new THCamera();
			// The camera spans the draw area and is centred on it, so the background is drawn with
			// no scroll offset.
			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);

			mCursorGroup.Initialize("CursorSprite");
			mCursorGroup.SetEnableDisableSelections(false);

			// The heading is 480 wide, the full window width, so centre alignment centres it on
			// the screen.
			mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_TITLE").ToUpper(), new Vector2(0f, 16f), 480, false);
			mHeadingText.SetAlignment(THTextAlignment.Center);
			mHeadingText.SetColor(SELECTION_COLOR);
			mWindow.AddComponent(mHeadingText);

			// These local constants hide the class constants of the same names for the rest of
			// this method, so every MENU_WIDTH below is 208.
			const int MENU_X = 32;
			const int MENU_Y = 56;
			const int MENU_WIDTH = 208;
			Vector2 menuPosition = new Vector2(MENU_X, MENU_Y);
			mGlobalText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_GLOBAL"), menuPosition, MENU_WIDTH, false);
			mGlobalText.SetColor(SELECTION_COLOR);
			// Each option starts where the previous one ends plus 16 pixels, so the spacing
			// follows the measured width of the localized text.
			menuPosition.X += mGlobalText.GetBounds().Width + SPACING_X;
			// Stops are added in reading order: global, around-user, friends, any, 100, low,
			// normal, hard. Index 0 is therefore the global option.
			mCursorGroup.AddStop(mGlobalText);

			mGlobalAroundUserText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_GLOBAL_AROUND_USER"), menuPosition, MENU_WIDTH, false);
			mGlobalAroundUserText.SetColor(SELECTION_COLOR);
			menuPosition.X += mGlobalAroundUserText.GetBounds().Width + SPACING_X;
			mCursorGroup.AddStop(mGlobalAroundUserText);

			mFriendsText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_FRIENDS_ONLY"), menuPosition, MENU_WIDTH, false);
			mFriendsText.SetColor(SELECTION_COLOR);

			// Friends closes the scope row, so X returns to the left margin and Y drops by one
			// text height plus 4 for the percent and difficulty row.
			menuPosition.X = MENU_X;
			menuPosition.Y += mFriendsText.GetBounds().Height + MENU_SPACING_Y;
			mCursorGroup.AddStop(mFriendsText);

			mAnyPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_ANY_PERCENT"), menuPosition, MENU_WIDTH, false);
			mAnyPercentText.SetColor(THLeaderboardState.SELECTION_COLOR);
			menuPosition.X += mAnyPercentText.GetBounds().Width + SPACING_X;
			mCursorGroup.AddStop(mAnyPercentText);

			m100PercentText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_100_PERCENT"), menuPosition, MENU_WIDTH, false);
			m100PercentText.SetColor(THLeaderboardState.SELECTION_COLOR);
			menuPosition.X += m100PercentText.GetBounds().Width + SPACING_X;
			mCursorGroup.AddStop(m100PercentText);

			mLowPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_LOW_PERCENT"), menuPosition, MENU_WIDTH, false);
			mLowPercentText.SetColor(THLeaderboardState.SELECTION_COLOR);
			// Give extra spacing for the low percent option.
			menuPosition.X += mLowPercentText.GetBounds().Width + SPACING_X * 2;
			mCursorGroup.AddStop(mLowPercentText);

			mNormalText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL"), menuPosition, MENU_WIDTH, false);
			mNormalText.SetColor(SELECTION_COLOR);
			menuPosition.X += mNormalText.GetBounds().Width + SPACING_X;
			mCursorGroup.AddStop(mNormalText);

			mHardText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("DIFFICULTY_HARD"), menuPosition, MENU_WIDTH, false);
			mHardText.SetColor(SELECTION_COLOR);
			// After the last filter, Y moves down by the hard label's height plus SPACING_X (16)
			// to start the column header.
			menuPosition.Y += mHardText.GetBounds().Height + SPACING_X;
			mCursorGroup.AddStop(mHardText);

			// The header starts at 80 so that Name lines up with the row name cells, which sit at
			// MENU_X 32 plus RANK_COLUMN_WIDTH 48.
			const int SCORE_X = 80;
			menuPosition.X = SCORE_X;
			mNameText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_NAME"), menuPosition, NAME_COLUMN_WIDTH, false);
			mWindow.AddComponent(mNameText);

			menuPosition.X += NAME_COLUMN_WIDTH + SPACING_X;
			mTimeText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("FINAL_TIME"), menuPosition, MENU_WIDTH, false);
			mWindow.AddComponent(mTimeText);
			// The time column is at least 66 pixels, or wider if the localized header needs it.
			// Rows reuse this width so that their time values stay under the header.
			mTimeColumnWidth = Math.Max(mTimeColumnWidth, mTimeText.GetBounds().Width);

			menuPosition.X += mTimeColumnWidth + SPACING_X;
			mItemPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("ITEM_PERCENT_LABEL"), menuPosition, MENU_WIDTH, false);
			mWindow.AddComponent(mItemPercentText);

			menuPosition.X += mItemPercentText.GetBounds().Width + SPACING_X;
			mMapPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("SCREENS_LABEL"), menuPosition, MENU_WIDTH, false);
			mWindow.AddComponent(mMapPercentText);

			menuPosition.X += mMapPercentText.GetBounds().Width + SPACING_X;
			mDeathsText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_DEATHS"), menuPosition, MENU_WIDTH, false);
			mWindow.AddComponent(mDeathsText);

			// An extra 8 pixels (twice MENU_SPACING_Y) separates the header from the first score
			// row.
			menuPosition.Y += mDeathsText.GetBounds().Height + MENU_SPACING_Y * 2;

			// Each row mirrors the header columns. For example, the time cell lands at 80 + 128 +
			// 16 = 224, the same X as the header's time label. The dashed placeholder text shows
			// until scores arrive.
			for (int i = 0; i < mNumScores; ++i) {
				menuPosition.X = MENU_X;

				THLeaderboardUIEntry newEntry = new THLeaderboardUIEntry();
				newEntry.mRankText = new THTextBlock(THGame.mGame.GetSmallFont(), "---", menuPosition, MENU_WIDTH, false);
				newEntry.mRankText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mRankText);

				menuPosition.X += RANK_COLUMN_WIDTH;
				newEntry.mNameText = new THTextBlock(THGame.mGame.GetSmallFont(), "------------", menuPosition, NAME_COLUMN_WIDTH, false);
				newEntry.mNameText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mNameText);

				menuPosition.X += NAME_COLUMN_WIDTH + SPACING_X;
				newEntry.mTimeText = new THTextBlock(THGame.mGame.GetSmallFont(), "--:--:--:--", menuPosition, MENU_WIDTH, false);
				newEntry.mTimeText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mTimeText);

				menuPosition.X += mTimeColumnWidth + SPACING_X;
				newEntry.mItemPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), "---", menuPosition, MENU_WIDTH, false);
				newEntry.mItemPercentText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mItemPercentText);

				// The item and map column steps use the header labels' widths, so each value
				// starts under its own header.
				menuPosition.X += mItemPercentText.GetBounds().Width + SPACING_X;
				newEntry.mMapPercentText = new THTextBlock(THGame.mGame.GetSmallFont(), "---", menuPosition, MENU_WIDTH, false);
				newEntry.mMapPercentText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mMapPercentText);

				menuPosition.X += mMapPercentText.GetBounds().Width + SPACING_X;
				newEntry.mDeathsText = new THTextBlock(THGame.mGame.GetSmallFont(), "---", menuPosition, MENU_WIDTH, false);
				newEntry.mDeathsText.SetTextEffects(THTextEffectsEnum.SHADOWED);
				mWindow.AddComponent(newEntry.mDeathsText);

				// Rows are one small-font line apart, which is why mNumScores was found by
				// dividing the score area by this height.
				menuPosition.Y += THGame.mGame.GetSmallFont().GetLineHeight();
				mLeaderboardUIEntries.Add(newEntry);
			}

			THUIComponent leftComponent = null;
			THUIComponent rightComponent = null;
			// Different PS4 controller have different models for buttons
			// Assume not every non-standard GamePad is PS4 compatible
			if (THInput.GamePadConnected()) {
				// With a pad, texture hints are shown for the shoulder buttons, since these
				// actions are bound to them here.
				if (THInput.IsPS4Controller()) {
					leftComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/L1Button");
					rightComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/R1Button");
				}
				else {
					leftComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/LButton");
					rightComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/RButton");
				}
			}
			else {
				// Without a pad, the hints show the key text currently bound to the inventory
				// left/right actions, the same actions that Update uses for paging.
				leftComponent = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryLeft).ToUpper(), Vector2.Zero, 480, false);
				leftComponent.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
				rightComponent = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryRight).ToUpper(), Vector2.Zero, 480, false);
				rightComponent.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
			}

			const int BUTTON_INDENT_X = 48;
			const int BUTTON_INDENT_Y = 32;
			// The hints sit 48 pixels in from the left and right edges and 32 pixels above the
			// bottom. The right hint subtracts its own width so that its right edge lands 48
			// pixels from the window edge.
			leftComponent.SetPosition(new Vector2(WINDOW_BOUNDS.Left + BUTTON_INDENT_X, WINDOW_BOUNDS.Bottom - BUTTON_INDENT_Y));
			rightComponent.SetPosition(new Vector2(WINDOW_BOUNDS.Width - BUTTON_INDENT_X - rightComponent.GetBounds().Width, WINDOW_BOUNDS.Bottom - BUTTON_INDENT_Y));

			mPreviousText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_PREVIOUS"), Vector2.Zero, 480, false);
			mPreviousText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
			mNextText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_NEXT"), Vector2.Zero, 480, false);
			mNextText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

			// Previous and Next sit 8 pixels inside their hints, and both are vertically centred
			// on the left hint. For example, hint top 238, hint height 16 and text height 10 give
			// (int)(238 + 3) = 241.
			Vector2 previousPosition = new Vector2(leftComponent.GetBounds().Right + 8f, 0);
			Vector2 nextPosition = new Vector2(rightComponent.GetBounds().Left - mNextText.GetBounds().Width - 8f, 0);
			float lineOffset = (int)(leftComponent.GetBounds().Top + (leftComponent.GetBounds().Height - mNextText.GetBounds().Height) / 2f);
			previousPosition.Y = lineOffset;
			nextPosition.Y = lineOffset;

			mPreviousText.SetPosition(previousPosition);
			mNextText.SetPosition(nextPosition);

			const int CURSOR_INDEX = 0;

			mWindow.AddComponent(leftComponent);
			mWindow.AddComponent(rightComponent);
			mWindow.AddComponent(mPreviousText);
			mWindow.AddComponent(mNextText);

			// Starts the cursor on the global scope option, the first stop added.
			mCursorGroup.SetCursorAtStop(CURSOR_INDEX, false);

			// Get scores
			UpdateOptions();
		}

		/// <summary>
		/// Disposes mDrawBuffer without a null check, so Initialize (through RebuildRenderTargets)
		/// must have run first.
		/// </summary>
		public override void Shutdown() {
			if (mBackgroundSet != null) {
				mBackgroundSet.Shutdown();
			}

			mDrawBuffer.Dispose();

			base.Shutdown();
		}

		/// <summary>
		/// Any previous buffer is disposed before a new one matching the current draw size is made.
		/// Draw always renders into the latest buffer.
		/// </summary>
		public override void RebuildRenderTargets() {
			if (mDrawBuffer != null)
				mDrawBuffer.Dispose();
			mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "LeaderboardState_DrawBuffer");
		}

		/// <summary>
		/// Reads scope, percent and difficulty from the settings data, marks the current option in
		/// each group with SetEnabled, builds the board name, and starts a download of mNumScores
		/// entries from mStartIndex. The results are not here yet; UpdateScores shows them once the
		/// manager marks its scores dirty.
		/// </summary>
		internal void UpdateOptions() {

			// Starting value for the name, in case the percent setting matches none of the switch
			// cases.
			mLeaderboardName = "Any_Percent_";
			// Setup
			if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.Global) {
				mGlobalText.SetEnabled(true);
				mGlobalAroundUserText.SetEnabled(false);
				mFriendsText.SetEnabled(false);
				// Previous and Next are enabled for global and friends scopes and disabled for
				// around-user, matching Update, which refuses to page in that scope.
				mNextText.SetEnabled(true);
				mPreviousText.SetEnabled(true);
			}
			else if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.GlobalAroundUser) {
				mGlobalText.SetEnabled(false);
				mGlobalAroundUserText.SetEnabled(true);
				mFriendsText.SetEnabled(false);
				mNextText.SetEnabled(false);
				mPreviousText.SetEnabled(false);
			}
			else if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.Friends) {
				mGlobalText.SetEnabled(false);
				mGlobalAroundUserText.SetEnabled(false);
				mFriendsText.SetEnabled(true);
				mNextText.SetEnabled(true);
				mPreviousText.SetEnabled(true);
			}

			// All three percent options are cleared before one is set, so exactly one is marked
			// when the setting matches a case.
			mAnyPercentText.SetEnabled(false);
			m100PercentText.SetEnabled(false);
			mLowPercentText.SetEnabled(false);
			switch (THGame.mGame.GetSettingsData().mLeaderboardPercent) {
			case THLeaderboardPercent.Any:
				mAnyPercentText.SetEnabled(true);
				mLeaderboardName = "Any_Percent_";
				break;
			case THLeaderboardPercent.OneHundred:
				m100PercentText.SetEnabled(true);
				mLeaderboardName = "100_Percent_";
				break;
			case THLeaderboardPercent.Low:
				mLowPercentText.SetEnabled(true);
				mLeaderboardName = "Low_Percent_";
				break;
			}

			// Any difficulty other than HARD counts as normal. For example, 100 percent on hard
			// yields "100_Percent_Hard".
			if (THGame.mGame.GetSettingsData().mLeaderboardDifficulty == THDifficultySetting.HARD) {
				mHardText.SetEnabled(true);
				mNormalText.SetEnabled(false);
				mLeaderboardName += "Hard";
			}
			else {
				mHardText.SetEnabled(false);
				mNormalText.SetEnabled(true);
				mLeaderboardName += "Normal";
			}

			// request the scores
			THGame.mGame.GetLeaderboardManager().DownloadScores(mLeaderboardName, THGame.mGame.GetSettingsData().mLeaderboardScope, mStartIndex, mNumScores);
		}

		/// <summary>
		/// Fills the row widgets from the manager's current scores. Rows with no matching score
		/// stay hidden, so a short page shows only as many rows as entries.
		/// </summary>
		internal void UpdateScores() {
			// blank out everything first.
			for (int i = 0; i < mLeaderboardUIEntries.Count; ++i) {
				THLeaderboardUIEntry entry = mLeaderboardUIEntries[i];
				entry.mRankText.SetVisible(false);
				entry.mNameText.SetVisible(false);
				entry.mTimeText.SetVisible(false);
				entry.mMapPercentText.SetVisible(false);
				entry.mItemPercentText.SetVisible(false);
				entry.mDeathsText.SetVisible(false);
				// Colours are reset to ENTRY_COLOR on every refresh, so any recolouring of a row
				// lasts only until the next score update.
				entry.mRankText.SetColor(ENTRY_COLOR);
				entry.mNameText.SetColor(ENTRY_COLOR);
				entry.mTimeText.SetColor(ENTRY_COLOR);
				entry.mMapPercentText.SetColor(ENTRY_COLOR);
				entry.mItemPercentText.SetColor(ENTRY_COLOR);
				entry.mDeathsText.SetColor(ENTRY_COLOR);
			}

			List<THLeaderboardEntry> scores = THGame.mGame.GetLeaderboardManager().GetScores();

			for (int i = 0; i < scores.Count; ++i) {
				// If more scores came back than there are rows, the extra entries are ignored.
				if (i >= mLeaderboardUIEntries.Count)
					break;
				THLeaderboardUIEntry uiEntry = mLeaderboardUIEntries[i];
				THLeaderboardEntry entry = scores[i];
				// The rank shown is the entry's global rank, not its position on this page.
				uiEntry.mRankText.SetText(entry.mGlobalRank.ToString());
				// A null user name falls back to the same dashed placeholder used before any
				// scores load.
				if (entry.mUserName != null) {
					uiEntry.mNameText.SetText(entry.mUserName);
				}
				else {
					uiEntry.mNameText.SetText("------------");
				}
				// Milliseconds are converted to 60-per-second frames, the unit FramesToString
				// takes, by multiplying before dividing. For example, 1500 ms gives 90000 / 1000 =
				// 90 frames.
				String timeString = THUtil.FramesToString(entry.mTimeInMilliseconds * 60 / 1000, true);
				uiEntry.mTimeText.SetText(timeString);

				// D2 pads to at least two digits: 5 shows as "05%", and 100 stays "100%".
				uiEntry.mItemPercentText.SetText(entry.mItemPercent.ToString("D2") + "%");
				uiEntry.mMapPercentText.SetText(entry.mMapPercent.ToString("D2") + "%");
				uiEntry.mDeathsText.SetText(entry.mDeathCount.ToString());
				uiEntry.mRankText.SetVisible(true);
				uiEntry.mNameText.SetVisible(true);
				uiEntry.mTimeText.SetVisible(true);
				uiEntry.mMapPercentText.SetVisible(true);
				uiEntry.mItemPercentText.SetVisible(true);
				uiEntry.mDeathsText.SetVisible(true);
			}
		}

		/// <summary>
		/// Runs once per frame. Background, window and cursor update, and any freshly downloaded
		/// scores are applied, in every sub-state. Input is read only in MAKE_SELECTION. It returns
		/// false only after the fade-out has reached zero brightness.
		/// </summary>
		public override bool Update(float elapsedFrames, float elapsedMusicFrames) {
			if (mBackgroundSet != null) {
				mBackgroundSet.Update(elapsedFrames, mCamera);
			}

			if (mWindow != null) {
				mWindow.Update(elapsedFrames);
				mCursorGroup.Update(elapsedFrames);
			}

			// Scores are applied on the first Update after the manager reports new data, because
			// UpdateOptions only starts the download.
			if (THGame.mGame.GetLeaderboardManager().ScoresDirty())
				UpdateScores();

			switch (mSubState) {
			// mSubState starts as FADE_IN, the enum's zero value. Brightness rises linearly over
			// 30 frames; for example, 15 frames give 0.5, and the clamp keeps overshoot at 1.
			case THLeaderboardSubState.FADE_IN:
				mFadeCount += elapsedFrames;
				float percent = mFadeCount / FADE_IN_DURATION;
				percent = MathHelper.Clamp(percent, 0f, 1f);
				THGame.mGraphics.SetScreenBrightness(percent);

				if (mFadeCount >= FADE_IN_DURATION) {
					mSubState = THLeaderboardSubState.MAKE_SELECTION;
				}
				break;
			case THLeaderboardSubState.MAKE_SELECTION:
				// Cancel takes priority over every other input this frame, sets the speedrun state
				// as the next state, and starts the fade-out.
				if (THGame.mGame.mInput.CancelDepressed()) {
					THGame.mGame.mAudio.mDialogCloseSound.Play();
					mNextState = new THSpeedrunState(mDeviceManager, mContent, false);
					mSubState = THLeaderboardSubState.FADE_OUT;
				}
				else {
					// Confirm applies whichever filter the cursor is on. Each choice is written to
					// the shared settings data, which UpdateOptions reads back, and resets paging
					// to the first page.
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu)) {
						THGame.mGame.mAudio.mGenericConfirmSound.Play();
						mCursorGroup.GetCurrentStop();

						if (mCursorGroup.GetCurrentStop() == mGlobalText) {
							THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.Global;
							mStartIndex = 0;
						}
						if (mCursorGroup.GetCurrentStop() == mGlobalAroundUserText) {
							THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.GlobalAroundUser;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == mFriendsText) {
							THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.Friends;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == mAnyPercentText) {
							THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.Any;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == m100PercentText) {
							THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.OneHundred;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == mLowPercentText) {
							THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.Low;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == mHardText) {
							THGame.mGame.GetSettingsData().mLeaderboardDifficulty = THDifficultySetting.HARD;
							mStartIndex = 0;
						}
						else if (mCursorGroup.GetCurrentStop() == mNormalText) {
							THGame.mGame.GetSettingsData().mLeaderboardDifficulty = THDifficultySetting.NORMAL;
							mStartIndex = 0;
						}
						// Runs after any confirm, even if the stop matched none of the options, so
						// the scores are requested again.
						UpdateOptions();
					}

					// Can't navigate around for global user
					if (THGame.mGame.GetSettingsData().mLeaderboardScope != THLeaderboardScope.GlobalAroundUser) {
						// Left pages back by one full page, and a sound plays either way. At
						// mStartIndex 0 nothing changes and the invalid sound plays.
						if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft)) {
							// this is the minimum earliest index that this can be set to
							// Seek to the start of the leaderboard
							if (mStartIndex <= 0) {
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else {
								THGame.mGame.mAudio.mGenericSelectSound.Play();
								mStartIndex -= mNumScores;
								UpdateOptions();
							}
						}
						else if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight)) {
							// this is a potential earliest index that we could use, if we do not have enough scores available, play an error sound
							int SCORE_COUNT = THGame.mGame.GetLeaderboardManager().GetLeaderboardEntryCount(mLeaderboardName);
							// SCORE_COUNT is the total entries the manager reports for the current
							// board, and DOWNLOADED_SCORES is how many arrived for this page.
							int DOWNLOADED_SCORES = THGame.mGame.GetLeaderboardManager().GetScoreCount();
							// Paging forward needs the current page to be full and the next page's
							// start to stay within the total. With 10 rows and 25 entries, 0 moves
							// to 10 and 10 moves to 20, but from 20 the check 30 > 25 refuses.
							if (mStartIndex + mNumScores > SCORE_COUNT || mNumScores > DOWNLOADED_SCORES) {
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else {
								// this is not illegal, seek up in the leaderboard
								THGame.mGame.mAudio.mGenericSelectSound.Play();
								mStartIndex += mNumScores;
								UpdateOptions();
							}
						}
					}
					else {
						// In the around-user scope the page is fixed, so both paging actions only
						// play the invalid sound.
						if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft) || THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight)) {
							THGame.mGame.mAudio.mGenericInvalidSound.Play();
						}
					}
				}

				break;
			case THLeaderboardSubState.FADE_OUT: {
					// Fades from the current brightness, dropping 1/30 per frame, so from full
					// brightness it takes 30 frames.
					float brightness = THGame.mGraphics.GetScreenBrightness();
					brightness -= elapsedFrames / FADE_OUT_DURATION;
					brightness = MathHelper.Clamp(brightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);

					// The clamp pins brightness to exactly 0, which is why this equality test is
					// reached.
					if (brightness == 0) {
						mSubState = THLeaderboardSubState.LOAD_NEXT;
					}
				}
				break;
			case THLeaderboardSubState.LOAD_NEXT:
				// Returning false signals that this state has finished fading out; mNextState was
				// set when cancel was pressed.
				return false;
			case THLeaderboardSubState.EXIT:
				// EXIT has no handling and keeps the state running by returning true.
				break;
			}

			return true;
		}

		/// <summary>
		/// Renders into mDrawBuffer and returns it rather than drawing to the screen. The
		/// background's back layer is drawn first so that the window appears on top.
		/// </summary>
		public override RenderTarget2D Draw(SpriteBatch spriteBatch) {
			long beat = (long)THGame.mGame.mAudio.GetBeatCount();

			THGame.mGraphics.SetRenderTarget(mDrawBuffer);

			if (mBackgroundSet != null) {
				mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1f, THRenderLayer.BACK);
			}

			if (mWindow != null) {
				mWindow.Draw(spriteBatch);
			}

			return mDrawBuffer;
		}

		/// <summary>
		/// Both fades are measured in the same frame units that Update receives as elapsedFrames.
		/// </summary>
		const float FADE_IN_DURATION = 30;
		const float FADE_OUT_DURATION = 30;

		/// <summary>
		/// Update walks these in order: FADE_IN to MAKE_SELECTION, then FADE_OUT to LOAD_NEXT after
		/// cancel.
		/// </summary>
		enum THLeaderboardSubState {
			FADE_IN,
			MAKE_SELECTION,
			FADE_OUT,
			LOAD_NEXT,
			EXIT,
		}

		/// <summary>
		/// Frames elapsed in the fade-in. Initialize resets it, and only FADE_IN advances it.
		/// </summary>
		float mFadeCount;
		THLeaderboardSubState mSubState;

		GraphicsDeviceManager mDeviceManager;
		ContentManager mContent;
		RenderTarget2D mDrawBuffer;

		THBackgroundSet mBackgroundSet;
		public THCamera mCamera;

		/// <summary>
		/// The layout space: 480 by 270. The button hints are placed from its left, bottom and
		/// width.
		/// </summary>
		public static RectangleF WINDOW_BOUNDS = new RectangleF(0f, 0f, 480f, 270f);

		THWindow mWindow;

		THCursorGroup mCursorGroup;

		/// <summary>
		/// Used for the heading and every filter label.
		/// </summary>
		public static Color SELECTION_COLOR = new Color(255, 141, 160);
		static Color USER_COLOR = new Color(255, 255, 32);
		/// <summary>
		/// The colour every score cell is reset to on each refresh.
		/// </summary>
		static Color ENTRY_COLOR = new Color(119, 180, 245);


		THTextBlock mHeadingText;

		THTextBlock mGlobalText;
		THTextBlock mGlobalAroundUserText;
		THTextBlock mFriendsText;

		THTextBlock mAnyPercentText;
		THTextBlock mLowPercentText;
		THTextBlock m100PercentText;

		THTextBlock mNormalText;
		THTextBlock mHardText;

		// Header
		THTextBlock mNameText;
		THTextBlock mTimeText;
		THTextBlock mMapPercentText;
		THTextBlock mItemPercentText;
		THTextBlock mDeathsText;
		THTextBlock mPreviousText;
		THTextBlock mNextText;

		/// <summary>
		/// Holds exactly mNumScores rows once Initialize has run, in top-to-bottom order matching
		/// the scores list.
		/// </summary>
		List<THLeaderboardUIEntry> mLeaderboardUIEntries;

		const int MENU_X = 32;
		const int MENU_Y = 56;
		const int MENU_WIDTH = 256;
		const int RANK_COLUMN_WIDTH = 48;
		const int SPACING_X = 16;
		const int MENU_SPACING_Y = 4;

		const int NAME_COLUMN_WIDTH = 128;
		/// <summary>
		/// Vertical space for score rows; dividing it by the line height fixes mNumScores.
		/// </summary>
		const int SCORE_AREA_HEIGHT = 120;


		int mNumScores = 20;
		/// <summary>
		/// Index of the first entry on the current page. It moves in steps of mNumScores and
		/// returns to 0 whenever a filter is confirmed.
		/// </summary>
		int mStartIndex = 0;
		/// <summary>
		/// The board name built by UpdateOptions and used by Update to ask for the total entry
		/// count when paging forward.
		/// </summary>
		String mLeaderboardName;
		/// <summary>
		/// Minimum time column width, widened in Initialize to fit the header text.
		/// </summary>
		float mTimeColumnWidth = 66f;
	}
}
