/*
 * Shows a paged leaderboard screen that lets the player pick a scope, a completion category and a
 * difficulty, and lists up to twenty downloaded scores in columns. Initialize builds every text
 * element and the selectable option stops, then calls UpdateOptions. UpdateOptions turns the saved
 * settings into a leaderboard name like "100_Percent_Hard" and asks the leaderboard manager to
 * download one page starting at mStartIndex. Update redraws the rows through UpdateScores whenever
 * the manager reports new scores, and runs a fade-in, selection and fade-out sequence. Draw
 * renders the background and window into a private render target and hands it back.
 */
#define TRACE

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using WelveRex.Core;

namespace WelveRex
{
    class THLeaderboardState : THGameState
    {
        /// <summary>
        /// Drawing area of the window; the heading is centred across its 480-unit width and the
        /// page prompts are anchored to its bottom and side edges.
        /// </summary>
        public static RectangleF WINDOW_BOUNDS = new RectangleF(0.0f, 0.0f, 480.0f, 270.0f);
        /// <summary>
        /// Used for the heading and every selectable option text.
        /// </summary>
        public static Color SELECTION_COLOR = new Color(255, 141, 160);

        private static Color USER_COLOR = new Color(255, 255, 32);
        /// <summary>
        /// Every cell of every score row is reset to this colour each time UpdateScores runs.
        /// </summary>
        private static Color ENTRY_COLOR = new Color(119, 180, 245);

        /// <summary>
        /// Holds the six text blocks that make up one score row, one per column, so a row can be
        /// filled, shown or hidden as a unit.
        /// </summary>
        private class THLeaderboardUIEntry
        {
            public THTextBlock mRankText;
            public THTextBlock mNameText;
            public THTextBlock mTimeText;
            public THTextBlock mMapPercentText;
            public THTextBlock mItemPercentText;
            public THTextBlock mDeathsText;

            public THLeaderboardUIEntry()
            {
            }
        }

        /// <summary>
        /// Both fades are measured in frames: with elapsedFrames of 1 per update, each fade takes
        /// 30 updates.
        /// </summary>
        private const float FADE_IN_DURATION = 30.0f;
        private const float FADE_OUT_DURATION = 30.0f;

        /// <summary>
        /// Update moves FADE_IN to MAKE_SELECTION, then to FADE_OUT on cancel, then to LOAD_NEXT,
        /// where Update starts returning false.
        /// </summary>
        private enum THLeaderboardSubState
        {
            FADE_IN,
            MAKE_SELECTION,
            FADE_OUT,
            LOAD_NEXT,
            EXIT
        }

        /// <summary>
        /// Layout in window units: options start at (32, 56), and each score row splits into a
        /// 48-wide rank column, a 128-wide name column and further columns separated by 16.
        /// </summary>
        private const int MENU_X = 32;
        private const int MENU_Y = 56;
        private const int MENU_WIDTH = 256;
        private const int RANK_COLUMN_WIDTH = 48;
        private const int SPACING_X = 16;
        private const int MENU_SPACING_Y = 4;
        private const int NAME_COLUMN_WIDTH = 128;
        /// <summary>
        /// Page size: the number of UI rows built, the number of scores requested per download, and
        /// the step mStartIndex moves on each page turn.
        /// </summary>
        private const int NUM_SCORES = 20;

        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;

        private RenderTarget2D mDrawBuffer;

        private THBackgroundSet mBackgroundSet;
        public THCamera mCamera;
        private THWindow mWindow;
        private THCursorGroup mCursorGroup;

        private THTextBlock mHeadingText;

        private THTextBlock mGlobalText;
        private THTextBlock mGlobalAroundUserText;
        private THTextBlock mFriendsText;

        private THTextBlock mAnyPercentText;
        private THTextBlock m100PercentText;
        private THTextBlock mLowPercentText;

        private THTextBlock mNormalText;
        private THTextBlock mHardText;

        private THTextBlock mNameText;
        private THTextBlock mTimeText;
        private THTextBlock mMapPercentText;
        private THTextBlock mItemPercentText;
        private THTextBlock mDeathsText;

        /// <summary>
        /// Minimum width of the time column; Initialize widens it to the time label's width if that
        /// is larger, and both the label and every row's later columns are placed from it.
        /// </summary>
        private float mTimeColumnWidth = (float)(66);

        private List<THLeaderboardUIEntry> mLeaderboardUIEntries = new List<THLeaderboardUIEntry>(NUM_SCORES);

        private THTextBlock mPreviousText;
        private THTextBlock mNextText;

        /// <summary>
        /// Frames elapsed since the fade-in began; Initialize resets it to zero.
        /// </summary>
        private float mFadeCount;
        private THLeaderboardSubState mSubState;

        /// <summary>
        /// Rank offset of the page being shown, always a multiple of NUM_SCORES, because paging
        /// changes it only by NUM_SCORES and every option change sets it back to zero.
        /// </summary>
        private int mStartIndex;
        /// <summary>
        /// Rebuilt by each UpdateOptions call and used again by Update to ask how many entries this
        /// leaderboard has when paging forward.
        /// </summary>
        private string mLeaderboardName;

        /// <summary>
        /// Creates only the window, with its frame hidden, and a cursor group bound to it; every
        /// text block, the camera and the render target come from Initialize, which must run before
        /// UpdateOptions, Update or Draw.
        /// </summary>
        public THLeaderboardState(GraphicsDeviceManager deviceManager, ContentManager content)
        {
            mDeviceManager = deviceManager;
            mContent = content;

            mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
            mWindow.SetWindowFrameVisible(false);
            mCursorGroup = new THNearestCursorGroup(mWindow);
        }

        /// <summary>
        /// Builds the whole screen in order: render target, background, camera, the eight option
        /// stops, column headings, twenty placeholder rows and the page prompts, then fetches the
        /// first page. The positions are computed by advancing a single cursor vector, menuPos, so
        /// each element's placement depends on the widths of those before it.
        /// </summary>
        public override void Initialize()
        {
            SetPaused(false);
            mFadeCount = (float)(0);

            // Creates mDrawBuffer here so that Draw and Shutdown have a target to use.
            RebuildRenderTargets();

            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];

            THBackgroundXML setXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
            // Only the first background set in the file is used; if the file lists none,
            // mBackgroundSet stays null and Update and Draw skip it.
            if (setXML.mBackgroundSets.Count > 0)
            {
                THBackgroundSetData bsData = setXML.mBackgroundSets[0];
                mBackgroundSet = THBackgroundSet.Create(mContent, bsData);
            }

            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            // Centres the camera on the draw area.
            mCamera.SetPosition((float)(THGame.mGraphics.GetDrawWidth() / 2), (float)(THGame.mGraphics.GetDrawHeight() / 2));

            mCursorGroup.Initialize("CursorSprite");
            mCursorGroup.SetEnableDisableSelections(false);

            mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("LEADERBOARDS_TITLE").ToUpper(),
                new Vector2(0.0f, 16.0f), 480, false);
            mHeadingText.SetAlignment(THTextAlignment.Center);
            mHeadingText.SetColor(SELECTION_COLOR);
            mWindow.AddComponent(mHeadingText);

            Vector2 menuPos = new Vector2(MENU_X, MENU_Y);

            // First option row: the three scope options placed left to right, each one starting 16
            // units after the previous one's right edge.
            mGlobalText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_GLOBAL"),
                menuPos, 208, false);
            mGlobalText.SetColor(SELECTION_COLOR);
            menuPos.X += mGlobalText.GetBounds().Width + SPACING_X;
            // Stops are added in order, so Global is stop 0, the stop the cursor is placed on at
            // the end of Initialize.
            mCursorGroup.AddStop(mGlobalText);

            mGlobalAroundUserText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_GLOBAL_AROUND_USER"),
                menuPos, 208, false);
            mGlobalAroundUserText.SetColor(SELECTION_COLOR);
            menuPos.X += mGlobalAroundUserText.GetBounds().Width + SPACING_X;
            mCursorGroup.AddStop(mGlobalAroundUserText);

            mFriendsText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_FRIENDS_ONLY"),
               menuPos, 208, false);
            mFriendsText.SetColor(SELECTION_COLOR);
            // After the third scope option, X returns to the left margin and Y moves down one text
            // height plus 4 to start the second option row.
            menuPos.X = MENU_X;
            menuPos.Y += mFriendsText.GetBounds().Height + MENU_SPACING_Y;
            mCursorGroup.AddStop(mFriendsText);

            mAnyPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_ANY_PERCENT"),
                menuPos, 208, false);
            mAnyPercentText.SetColor(SELECTION_COLOR);
            menuPos.X += mAnyPercentText.GetBounds().Width + SPACING_X;
            mCursorGroup.AddStop(mAnyPercentText);

            m100PercentText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_100_PERCENT"),
               menuPos, 208, false);
            m100PercentText.SetColor(SELECTION_COLOR);
            menuPos.X += m100PercentText.GetBounds().Width + SPACING_X;
            mCursorGroup.AddStop(m100PercentText);

            mLowPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_LOW_PERCENT"),
               menuPos, 208, false);
            mLowPercentText.SetColor(SELECTION_COLOR);
            // Twice the usual gap here separates the three category options from the two
            // difficulty options that follow on the same row.
            menuPos.X += mLowPercentText.GetBounds().Width + SPACING_X * 2;
            mCursorGroup.AddStop(mLowPercentText);

            mNormalText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("DIFFICULTY_NORMAL"),
               menuPos, 208, false);
            mNormalText.SetColor(SELECTION_COLOR);
            menuPos.X += mNormalText.GetBounds().Width + SPACING_X;
            mCursorGroup.AddStop(mNormalText);

            mHardText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("DIFFICULTY_HARD"),
               menuPos, 208, false);
            mHardText.SetColor(SELECTION_COLOR);
            // The column headings start below the option rows.
            menuPos.Y += mHardText.GetBounds().Height + SPACING_X;
            mCursorGroup.AddStop(mHardText);

            // Headings begin after the rank column, so the rank column has no heading text.
            menuPos.X = MENU_X + RANK_COLUMN_WIDTH;

            mNameText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_NAME"),
                menuPos, NAME_COLUMN_WIDTH, false);
            mWindow.AddComponent(mNameText);

            menuPos.X += NAME_COLUMN_WIDTH + SPACING_X;

            mTimeText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("FINAL_TIME"),
                menuPos, 208, false);
            mWindow.AddComponent(mTimeText);
            // Example: if the time label is 40 wide, the column stays 66; if it is 80 wide, the
            // column becomes 80, and everything to its right shifts along with it.
            mTimeColumnWidth = Math.Max(mTimeColumnWidth, mTimeText.GetBounds().Width);

            menuPos.X += mTimeColumnWidth + SPACING_X;

            mItemPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("ITEM_PERCENT_LABEL"),
                menuPos, 208, false);
            mWindow.AddComponent(mItemPercentText);

            menuPos.X += mItemPercentText.GetBounds().Width + SPACING_X;

            mMapPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("SCREENS_LABEL"),
                menuPos, 208, false);
            mWindow.AddComponent(mMapPercentText);

            menuPos.X += mMapPercentText.GetBounds().Width + SPACING_X;

            mDeathsText = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("LEADERBOARDS_DEATHS"),
                menuPos, 208, false);
            mWindow.AddComponent(mDeathsText);

            // Leaves twice the normal vertical gap between the heading row and the first score
            // row.
            menuPos.Y += mDeathsText.GetBounds().Height + MENU_SPACING_Y * 2;


            // Builds all twenty rows once with dash placeholders; later pages only change their
            // text and visibility. Each row repeats the heading row's X steps, using the heading
            // labels' widths, so every cell lines up under its heading.
            for (int i = 0; i < NUM_SCORES; ++i)
            {
                menuPos.X = MENU_X;

                THLeaderboardUIEntry entry = new THLeaderboardUIEntry();

                entry.mRankText = new THTextBlock(THGame.mGame.GetFont6x6(), "---",
                    menuPos, 208, false);
                entry.mRankText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mRankText);

                menuPos.X += RANK_COLUMN_WIDTH;

                entry.mNameText = new THTextBlock(THGame.mGame.GetFont6x6(), "------------",
                    menuPos, NAME_COLUMN_WIDTH, false);
                entry.mNameText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mNameText);

                menuPos.X += NAME_COLUMN_WIDTH + SPACING_X;

                entry.mTimeText = new THTextBlock(THGame.mGame.GetFont6x6(), "--:--:--:--",
                    menuPos, 208, false);
                entry.mTimeText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mTimeText);

                menuPos.X += mTimeColumnWidth + SPACING_X;

                entry.mItemPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), "---",
                    menuPos, 208, false);
                entry.mItemPercentText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mItemPercentText);

                menuPos.X += mItemPercentText.GetBounds().Width + SPACING_X;

                entry.mMapPercentText = new THTextBlock(THGame.mGame.GetFont6x6(), "---",
                    menuPos, 208, false);
                entry.mMapPercentText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mMapPercentText);

                menuPos.X += mMapPercentText.GetBounds().Width + SPACING_X;

                entry.mDeathsText = new THTextBlock(THGame.mGame.GetFont6x6(), "---",
                    menuPos, 208, false);
                entry.mDeathsText.SetTextEffects(THTextEffectsEnum.SHADOWED);
                mWindow.AddComponent(entry.mDeathsText);

                // Rows are stacked with no extra spacing: each row sits exactly one text height
                // below the previous one.
                menuPos.Y += mDeathsText.GetBounds().Height;

                mLeaderboardUIEntries.Add(entry);
            }

            THUIComponent leftComponent = null;
            THUIComponent rightComponent = null;

            // Page prompts show the buttons that move between pages: L1/R1 images for a PS4 pad,
            // L/R images for other pads, and otherwise the keys bound to the inventory-left and
            // inventory-right actions, as text.
            if (THInput.GamePadConnected())
            {
                if (THInput.IsPS4Controller())
                {
                    leftComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/L1Button");
                    rightComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/R1Button");
                }
                else
                {
                    leftComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/LButton");
                    rightComponent = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/RButton");
                }
            }
            else
            {
                leftComponent = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryLeft).ToUpper(), Vector2.Zero, 480, false);
                leftComponent.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                rightComponent = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.InventoryRight).ToUpper(), Vector2.Zero, 480, false);
                rightComponent.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
            }

            // Both prompts sit 32 units above the window's bottom edge, the left one 48 in from
            // the left and the right one ending 48 in from the right.
            leftComponent.SetPosition(new Vector2(WINDOW_BOUNDS.Left + 48, WINDOW_BOUNDS.Bottom - 32.0f));
            // Example: a 16-wide right prompt starts at 480 - 48 - 16 = 416.
            rightComponent.SetPosition(new Vector2(WINDOW_BOUNDS.Width - 48 - rightComponent.GetBounds().Width, WINDOW_BOUNDS.Bottom - 32.0f));
            
            mPreviousText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("LEADERBOARDS_PREVIOUS"),
                Vector2.Zero, 480, false);
            mPreviousText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

            mNextText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("LEADERBOARDS_NEXT"),
                Vector2.Zero, 480, false);
            mNextText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

            {
                float yPos = 0.0f;
                Vector2 previousPos = new Vector2(leftComponent.GetBounds().Right + 8, yPos);
                // "Previous" sits 8 units right of the left prompt, and "Next" ends 8 units left
                // of the right prompt.
                Vector2 nextPos = new Vector2(rightComponent.GetBounds().Left - mNextText.GetBounds().Width - 8, yPos);

                // Centres the labels vertically on the left prompt and truncates to a whole unit;
                // for a 16-high prompt at top 238 and 8-high text, Y becomes 238 + 4 = 242.
                yPos = (int)(leftComponent.GetBounds().Top + ((leftComponent.GetBounds().Height - mNextText.GetBounds().Height) * 0.5f));
                previousPos.Y = yPos;
                nextPos.Y = yPos;

                mPreviousText.SetPosition(previousPos);
                mNextText.SetPosition(nextPos);
            }

            mWindow.AddComponent(leftComponent);
            mWindow.AddComponent(rightComponent);
            mWindow.AddComponent(mPreviousText);
            mWindow.AddComponent(mNextText);

            mCursorGroup.SetCursorAtStop(0, false);

            // Fetches the first page for the saved settings; mStartIndex is still at its default
            // of zero at this point.
            UpdateOptions();
        }

        /// <summary>
        /// Releases the background set if one was loaded and the render target created by
        /// RebuildRenderTargets, then lets the base class finish.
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
        /// Disposes any existing target before making a new one at the current draw size, so
        /// calling this again does not leave the old target alive.
        /// </summary>
        public override void RebuildRenderTargets()
        {
            if (mDrawBuffer != null)
            {
                mDrawBuffer.Dispose();
            }

            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(),
                "LeaderboardState_DrawBuffer");
        }
        
        /// <summary>
        /// Shows the saved scope, category and difficulty as the enabled option of each group,
        /// builds the leaderboard name from the category and difficulty, and requests a page of
        /// NUM_SCORES scores from mStartIndex. Update calls it after every confirm and every page
        /// turn.
        /// </summary>
        internal void UpdateOptions()
        {
            // Default prefix: if the saved category matches none of the three cases below, the
            // name stays "Any_Percent_" and no category option is enabled.
            mLeaderboardName = "Any_Percent_";

            if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.Global)
            {
                mGlobalText.SetEnabled(true);
                mGlobalAroundUserText.SetEnabled(false);
                mFriendsText.SetEnabled(false);

                mNextText.SetEnabled(true);
                mPreviousText.SetEnabled(true);
            }
            else if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.GlobalAroundUser)
            {
                mGlobalText.SetEnabled(false);
                mGlobalAroundUserText.SetEnabled(true);
                mFriendsText.SetEnabled(false);

                // Around-user results have no pages, so both page labels are disabled; Update
                // rejects paging input in this scope to match.
                mNextText.SetEnabled(false);
                mPreviousText.SetEnabled(false);
            }
            else if (THGame.mGame.GetSettingsData().mLeaderboardScope == THLeaderboardScope.Friends)
            {
                mGlobalText.SetEnabled(false);
                mGlobalAroundUserText.SetEnabled(false);
                mFriendsText.SetEnabled(true);

                mNextText.SetEnabled(true);
                mPreviousText.SetEnabled(true);
            }

            mAnyPercentText.SetEnabled(false);
            m100PercentText.SetEnabled(false);
            mLowPercentText.SetEnabled(false);

            // Enables only the chosen category and sets the name prefix; the difficulty suffix is
            // appended after this.
            switch (THGame.mGame.GetSettingsData().mLeaderboardPercent)
            {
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

            // Anything other than HARD counts as Normal, so the name always ends in "Hard" or
            // "Normal".
            if (THGame.mGame.GetSettingsData().mLeaderboardDifficulty == THDifficultySetting.HARD)
            {
                mHardText.SetEnabled(true);
                mNormalText.SetEnabled(false);

                mLeaderboardName += "Hard";
            }
            else
            {
                mHardText.SetEnabled(false);
                mNormalText.SetEnabled(true);

                mLeaderboardName += "Normal";
            }

            // The request uses the name built above together with the saved scope, so scope
            // affects which scores are fetched but not the leaderboard name.
            THGame.mGame.GetLeaderboardManager().DownloadScores(mLeaderboardName, THGame.mGame.GetSettingsData().mLeaderboardScope, mStartIndex, NUM_SCORES);
        }

        /// <summary>
        /// Redraws the rows from the manager's current scores: every row is hidden and recoloured
        /// first, then the first min(scores, 20) rows are filled in and shown again. With 7 scores,
        /// rows 0 to 6 are shown and rows 7 to 19 stay hidden.
        /// </summary>
        internal void UpdateScores()
        {
            // Hiding every row first ensures that rows left over from a longer earlier page do not
            // remain on screen.
            for (int i = 0; i < mLeaderboardUIEntries.Count; ++i)
            {
                THLeaderboardUIEntry entry = mLeaderboardUIEntries[i];

                entry.mRankText.SetVisible(false);
                entry.mNameText.SetVisible(false);
                entry.mTimeText.SetVisible(false);
                entry.mMapPercentText.SetVisible(false);
                entry.mItemPercentText.SetVisible(false);
                entry.mDeathsText.SetVisible(false);

                entry.mRankText.SetColor(ENTRY_COLOR);
                entry.mNameText.SetColor(ENTRY_COLOR);
                entry.mTimeText.SetColor(ENTRY_COLOR);
                entry.mMapPercentText.SetColor(ENTRY_COLOR);
                entry.mItemPercentText.SetColor(ENTRY_COLOR);
                entry.mDeathsText.SetColor(ENTRY_COLOR);
            }

            List<THLeaderboardEntry> scores = THGame.mGame.GetLeaderboardManager().GetScores();

            // Stops at the shorter of the two lists, so extra scores beyond twenty are ignored and
            // fewer scores leave the remaining rows hidden.
            for (int i = 0; i < scores.Count && i < mLeaderboardUIEntries.Count; ++i)
            {
                THLeaderboardUIEntry entry = mLeaderboardUIEntries[i];
                THLeaderboardEntry score = scores[i];

                // Shows the entry's own rank field rather than its position in the list or the
                // page offset.
                entry.mRankText.SetText(score.mGlobalRank.ToString());

                // A missing name is shown with the same dash placeholder used when the rows are
                // built.
                if (score.mUserName != null)
                {
                    entry.mNameText.SetText(score.mUserName);
                }
                else
                {
                    entry.mNameText.SetText("------------");
                }

                long timeInMilli = score.mTimeInMilliseconds;
                // Converts milliseconds to 60-per-second frames for FramesToString; integer
                // division drops the remainder, so 90,500 ms becomes 5430 frames and 10 ms becomes
                // 0.
                long timeInFrames = (timeInMilli * 60L) / 1000L;
                string timeStr = THUtil.FramesToString(timeInFrames, true);

                entry.mTimeText.SetText(timeStr);
                // "D2" pads single digits to two places, so 7 becomes "07%", while 100 stays
                // "100%".
                entry.mItemPercentText.SetText(score.mItemPercent.ToString("D2") + "%");
                entry.mMapPercentText.SetText(score.mMapPercent.ToString("D2") + "%");
                entry.mDeathsText.SetText(score.mDeathCount.ToString());

                entry.mRankText.SetVisible(true);
                entry.mNameText.SetVisible(true);
                entry.mTimeText.SetVisible(true);
                entry.mMapPercentText.SetVisible(true);
                entry.mItemPercentText.SetVisible(true);
                entry.mDeathsText.SetVisible(true);
            }
        }

        /// <summary>
        /// Runs once per frame: first the background, window and cursor, then a row refresh if the
        /// manager has new scores, then the current sub-state. Returns false only in LOAD_NEXT,
        /// after the fade-out has finished.
        /// </summary>
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Update(elapsedFrames, mCamera);
            }

            if (mWindow != null)
            {
                mWindow.Update(elapsedFrames);
                mCursorGroup.Update(elapsedFrames);
            }

            // Scores download apart from the request made in UpdateOptions, so this check can pick
            // them up on a later frame; until then the previous rows stay visible.
            if (THGame.mGame.GetLeaderboardManager().ScoresDirty())
            {
                UpdateScores();
            }

            switch (mSubState)
            {
                case THLeaderboardSubState.FADE_IN:

                    mFadeCount += elapsedFrames;

                    // Example: after 15 frames, brightness is 15 / 30 = 0.5; clamping keeps it at
                    // 1 if the count goes past 30.
                    float fade = mFadeCount / FADE_IN_DURATION;
                    fade = MathHelper.Clamp(fade, 0.0f, 1.0f);

                    THGame.mGraphics.SetScreenBrightness(fade);

                    if (mFadeCount >= FADE_IN_DURATION)
                    {
                        mSubState = THLeaderboardSubState.MAKE_SELECTION;
                    }
                    break;

                case THLeaderboardSubState.MAKE_SELECTION:

                    // Cancel takes priority over every other input in the same frame: it picks the
                    // speedrun state as the next state and starts the fade-out.
                    if (THGame.mGame.mInput.CancelDepressed())
                    {
                        THGame.mGame.mAudio.mDialogCloseSound.Play();

                        mNextState = new THSpeedrunState(mDeviceManager, mContent, false);
                        mSubState = THLeaderboardSubState.FADE_OUT;
                    }
                    else
                    {
                        // Confirm applies whichever stop the cursor is on to the saved settings
                        // and resets to the first page, then always re-requests scores, even if
                        // the value chosen is already selected.
                        if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
                        {
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();

                            THUIComponent selected = mCursorGroup.GetCurrentStop();
                            if (selected == mGlobalText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.Global;
                                mStartIndex = 0;
                            }

                            if (selected == mGlobalAroundUserText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.GlobalAroundUser;
                                mStartIndex = 0;
                            }
                            else if (selected == mFriendsText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardScope = THLeaderboardScope.Friends;
                                mStartIndex = 0;
                            }
                            else if (selected == mAnyPercentText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.Any;
                                mStartIndex = 0;
                            }
                            else if (selected == m100PercentText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.OneHundred;
                                mStartIndex = 0;
                            }
                            else if (selected == mLowPercentText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardPercent = THLeaderboardPercent.Low;
                                mStartIndex = 0;
                            }
                            else if (selected == mHardText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardDifficulty = THDifficultySetting.HARD;
                                mStartIndex = 0;
                            }
                            else if (selected == mNormalText)
                            {
                                THGame.mGame.GetSettingsData().mLeaderboardDifficulty = THDifficultySetting.NORMAL;
                                mStartIndex = 0;
                            }
                            UpdateOptions();
                        }

                        // Paging is handled in the same frame as a confirm and is allowed in every
                        // scope except around-user, where both directions only play the invalid
                        // sound.
                        if (THGame.mGame.GetSettingsData().mLeaderboardScope != THLeaderboardScope.GlobalAroundUser)
                        {
                            if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft))
                            {
                                // The first page cannot go back; otherwise it steps back by one
                                // page, e.g. from 40 to 20.
                                if (mStartIndex <= 0)
                                {
                                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                                }
                                else
                                {
                                    THGame.mGame.mAudio.mGenericSelectSound.Play();

                                    mStartIndex -= NUM_SCORES;
                                    UpdateOptions();
                                }
                            }
                            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight))
                            {
                                int numEntries = THGame.mGame.GetLeaderboardManager().GetLeaderboardEntryCount(mLeaderboardName);
                                int numScores = THGame.mGame.GetLeaderboardManager().GetScoreCount();
                                // Moves forward only if the next page's start fits within the
                                // leaderboard's entry count and the current page was full. Example
                                // with 45 entries and full pages: 0 goes to 20, 20 goes to 40, and
                                // at 40, 40 + 20 > 45 blocks the move.
                                if (mStartIndex + NUM_SCORES > numEntries
                                    || NUM_SCORES > numScores)
                                {
                                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                                }
                                else
                                {
                                    THGame.mGame.mAudio.mGenericSelectSound.Play();

                                    mStartIndex += NUM_SCORES;
                                    UpdateOptions();
                                }
                            }
                        }
                        else
                        {
                            if (THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryLeft) || THGame.mGame.mInput.ActionDepressed(THInputActions.InventoryRight))
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                            }
                        }
                    }
                    break;

                case THLeaderboardSubState.FADE_OUT:

                    float brightness = THGame.mGraphics.GetScreenBrightness();
                    // Fades from whatever brightness is current, losing 1/30 per frame, so from
                    // full brightness it takes 30 frames.
                    brightness -= elapsedFrames / FADE_OUT_DURATION;
                    brightness = MathHelper.Clamp(brightness, 0.0f, 1.0f);

                    THGame.mGraphics.SetScreenBrightness(brightness);

                    // The clamp above makes the value exactly 0 once it would go negative, which
                    // is what makes this equality test succeed.
                    if (brightness == 0.0f)
                    {
                        mSubState = THLeaderboardSubState.LOAD_NEXT;
                    }
                    break;

                case THLeaderboardSubState.LOAD_NEXT:
                    // Tells the caller this state is finished; mNextState was set when cancel was
                    // pressed.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Draws the background first and the window over it into mDrawBuffer, and returns that
        /// target for the caller to display; nothing is drawn straight to the screen here.
        /// </summary>
        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            float beatCount = THGame.mGame.mAudio.GetBeatCount();

            THGame.mGraphics.SetRenderTarget(mDrawBuffer);

            // Update and Draw both skip the background when the background file had no sets.
            if (mBackgroundSet != null)
            {
                mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
            }

            if (mWindow != null)
            {
                mWindow.Draw(spriteBatch);
            }

            return mDrawBuffer;
        }
    }
}
