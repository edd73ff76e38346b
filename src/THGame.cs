/*
 * Owns the running game instance and the shared services other code reaches through the static
 * mGame: constants, settings and saves, language text, fonts, shaders, audio, input, random
 * sources, and the trophy and leaderboard managers. The constructor loads constants and settings
 * and builds managers, factories and text. LoadContent then loads fonts, graphics, the UI sprite
 * sheet, shaders and items, creates input, and pushes the title state. Each Update turns elapsed
 * time into 60-per-second frames and advances input, the primary and UI state managers, trophies
 * and graphics. Draw renders the primary state to a target, draws the HUD and UI states into the
 * UI buffer, and composites them.
 */
using System;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THGame : Game
    {
        /// <summary>
        /// Set in the constructor to the running game; static helpers and other classes reach
        /// shared services through it, so constructing a second THGame would replace it.
        /// </summary>
        public static THGame mGame;

        /// <summary>
        /// Frames a second the game logic runs at; frame counts are in these frames.
        /// </summary>
        public const float mTargetFramerate = 60.0f;

        public static THGraphics mGraphics;
        public static THAssetManager mAssetManager;

        private SpriteBatch mSpriteBatch;
        private THSpriteSheetData mUISpriteSheet;
        private Texture2D mUISpriteTexture;

        private THFont mFont6x6;            // Used for Subtitles.
        private THFont mFont8x8;            // UI Font.
        private THFont mUnicodeFont6x6;     // Small Unicode Font
        private THFont mUnicodeFont8x8;     // Used for HUD/world text. Medium Unicode Font.
        private THFont mCJKFont8pt;         // Small CJK Font
        public THFont mCJKFont12pt;         // Default CJK Font
        public THFont mCJKFontMono12pt;     // Used for Debug Console, and monospaced in general.
        public THFont mCJKFont16x16;        // For headers.
        private THFont mPrimordialCodeFont8x8;      // For Primordial Code.
        private THFont mPrimordialScriptFont8x8;    // For Primordial Script.
        private THFont mVykhyaFont8x8;      // For Vykhya.
        private THFont mUnicodeFont16x16;   // Used for Ending and Credits Headers.

        private THText mText;
        private THText mEnglishNotesText;
        private THCutsceneFactory mCutsceneFactory;
        private Effect mBackgroundEffect;
        private Effect mSpriteEffect;
        private Effect mUIEffect;

        public ContentManager mContent;

        THGameConstants mGameConstants;

        THSaveManager mSaveManager;
        THSaveData mCurrentSave;
        THSaveData mDefaultSave;     // For new save files.
        /// <summary>
        /// Index of the active save slot; it stays 0 until SetCurrentSaveIndex changes it.
        /// </summary>
        int mCurrentSaveIndex = 0;

        THSettingsData mSettingsData;

        public THAudio mAudio;
        THSecretWorldManager mSecretWorldManager;

        /// <summary>
        /// GetRoomRandom falls back to this outside gameplay.
        /// </summary>
        THFastRandom mConstantRandom;
        THFastRandom mDateTimeRandom;

        public THInput mInput;
        THStopwatch mSpeedrunStopWatch;    // Stopwatch for speedruns.

        /// <summary>
        /// Holds whatever sits at index 0 of mStateManager; Update refreshes it every frame. Draw,
        /// GetGameplay, IsGameplay and GetRoomRandom all read it, so a state must be added before
        /// the first Draw.
        /// </summary>
        public static THGameState mPrimaryState = null;
        public THGameStateManager mStateManager;
        public THGameStateManager mUIStateManager;

        THGameStateFactory mGameStateFactory;

        THItemFactory mItemFactory;

        THTrophyManager mTrophyManager;
        THLeaderboardManager mLeaderboardManager;

        THLanguageOption mLanguage = THLanguageOption.English;

        public WelveRex.Source.Engine.Tracker mTracker;

        /// <summary>
        /// A hard cast: it throws InvalidCastException when another kind of state is primary and
        /// returns null when there is none, so callers outside gameplay check IsGameplay first.
        /// </summary>
        public static THGameplayState GetGameplay()
        {
            return (THGameplayState)mPrimaryState;
        }

        /// <summary>
        /// During gameplay, rolls come from the current room's own random source; under any other
        /// primary state they use the fixed-seed mConstantRandom.
        /// </summary>
        public static THFastRandom GetRoomRandom()
        {
            THGameplayState gameplayState = mPrimaryState as THGameplayState;
            if (gameplayState != null)
                return gameplayState.GetCurrentRoom().GetRandom();

            return mGame.mConstantRandom;
        }

        public static bool IsGameplay()
        {
            THGameplayState gameplayState = mPrimaryState as THGameplayState;
            return (gameplayState != null);
        }
        
        public THGame()
        {
            THDebug.Print(THLogPriority.INFO, "Creating Game.");

            // Assigned before anything else in the constructor, so any code run later in
            // construction that reads THGame.mGame sees this instance.
            mGame = this;
            Microsoft.Xna.Framework.Input.TextInputEXT.Attach(Window);
            // THFont reads its text as code page 437, which .NET only has through this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Constants are deserialized from XML and initialized at once, before anything else in
            // the constructor reads them.
            mGameConstants = (THGameConstants)THXMLDataLoader.Deserialize("Content/XML/GameConstants.XML", typeof(THGameConstants));
            mGameConstants.Initialize();

            // Choose save storage.
            mSaveManager = new THSaveManager();
            // Settings are loaded only when storage could be chosen. If no storage is chosen, or
            // the loaded object is not a THSettingsData (the as-cast then gives null), defaults
            // are built below.
            if (mSaveManager.ChooseStorage())
            {
                mSettingsData = mSaveManager.LoadObject(typeof(THSettingsData), "Settings.xml") as THSettingsData;
            }

            if (mSettingsData == null)
            {
                THDebug.Print(THLogPriority.INFO, "Settings object was null; initializing new object.");
                mSettingsData = new THSettingsData();
            }

            THDebug.Print(THLogPriority.INFO, "Initializing settings data.");
            mSettingsData.Initialize();		// Makes sure the data is valid - resets it if it isn't.

            THDebug.Print(THLogPriority.INFO, "Initializing control mappings.");
            // Only an empty mapping list gets default bindings; non-empty lists are kept as
            // stored.
            if (mSettingsData.mButtonMappings.Count == 0)
                mSettingsData.InitializeButtonMappings();
            if (mSettingsData.mKeyMappings.Count == 0)
                mSettingsData.InitializeKeyMappings();

            THDebug.Print(THLogPriority.INFO, "Creating Graphics object.");
            mGraphics = new THGraphics(this);

            // A fixed seed, so this generator produces the same sequence on every run.
            mConstantRandom = new THFastRandom(1934232355);
            // The unchecked cast keeps only the low 32 bits of the tick count, so the seed varies
            // per launch and the conversion cannot throw even in a checked build.
            mDateTimeRandom = new THFastRandom(unchecked((int)DateTime.Now.Ticks));

            mSpeedrunStopWatch = new THStopwatch();

            // With a variable time step, Update runs once per frame and scales its work by the
            // measured elapsed time instead of running at a fixed step.
            IsFixedTimeStep = false;

            THDebug.Print(THLogPriority.INFO, "Creating global Content Manager.");
            mContent = new ContentManager(Services, "Content");

            mAssetManager = new THAssetManager(mContent);

            // Trophy Manager.
            THDebug.Print(THLogPriority.INFO, "Initializing Trophy Manager.");
            mTrophyManager = new THTrophyManager();
            mTrophyManager.Init();

            // Leaderboard Manager.
            THDebug.Print(THLogPriority.INFO, "Initializing Leaderboard Manager.");
            mLeaderboardManager = new THLeaderboardManager();
            mLeaderboardManager.Init();

            THDebug.Print(THLogPriority.INFO, "Initializing Factories.");
            InitializeFactoryDelegates();

            mGameStateFactory = new THGameStateFactory();

            mStateManager = new THGameStateManager();
            mUIStateManager = new THGameStateManager();

            THDebug.Print(THLogPriority.INFO, "Initializing Secret Worlds.");
            mSecretWorldManager = new THSecretWorldManager();
            mSecretWorldManager.Initialize();

            // The language saved in the options, once the player has set one; else the system
            // language, which GetSystemLanguage always gives as English.
            InitializeLanguage(mSettingsData.mLanguageSet ? mSettingsData.mLanguage : GetSystemLanguage());

            // Template for new save files. It is initialized only later, in LoadContent.
            mDefaultSave = (THSaveData)THXMLDataLoader.Deserialize("Content/XML/DefaultSaveData.XML", typeof(THSaveData));

            THDebug.Print(THLogPriority.INFO, "Initializing Audio.");
            mAudio = new THAudio(mContent);

            THDebug.Print(THLogPriority.INFO, "Done creating Game.");

            // The tracker is created here only when the player has opted in. Update also creates
            // it on demand if the opt-in is turned on later.
            if (mSettingsData.mOptInTracker == true)
            {
                mTracker = new WelveRex.Source.Engine.Tracker();
            }
        }

        public THLanguageOption GetSystemLanguage()
        {
            return THLanguageOption.English;
        }

        protected override void OnExiting(Object sender, EventArgs args)
        {
            base.OnExiting(sender, args);
        }
        
        /// <summary>
        /// Reflects over every type in this assembly and calls AddToFactory on each
        /// THFactoryAttribute found, including inherited ones because of the true argument. Types
        /// without the attribute are skipped. GetTypes gives no guaranteed order, so no
        /// registration may depend on another running first.
        /// </summary>
        internal void InitializeFactoryDelegates()
        {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();

            foreach (Type type in types)
            {
                THFactoryAttribute attribute = Attribute.GetCustomAttribute(type, typeof(THFactoryAttribute), true) as THFactoryAttribute;

                if (attribute != null)
                    attribute.AddToFactory();
            }
        }

        /// <summary>
        /// File names are the enum name appended to a fixed prefix; Japanese, for example, reads
        /// Content/Text/UI_Japanese.xml. Each call reassigns mLanguage, mText, mEnglishNotesText
        /// and mCutsceneFactory, so calling it again swaps out all the text of the running
        /// language.
        /// </summary>
        internal void InitializeLanguage(THLanguageOption languageOption)
        {
            THDebug.Print(THLogPriority.INFO, "Initializing language.");

            mLanguage = languageOption;
            string languageString = languageOption.ToString();

            THText uiText = (THText)THXMLDataLoader.Deserialize("Content/Text/UI_" + languageString + ".xml", typeof(THText));
            uiText.Initialize();

            THText messageText = (THText)THXMLDataLoader.Deserialize("Content/Text/Messages_" + languageString + ".xml", typeof(THText));
            messageText.Initialize();

            THText itemText = (THText)THXMLDataLoader.Deserialize("Content/Text/Items_" + languageString + ".xml", typeof(THText));
            itemText.Initialize();

            THText notesText = (THText)THXMLDataLoader.Deserialize("Content/Text/Notes_" + languageString + ".xml", typeof(THText));
            notesText.Initialize();

            // Load English Notes in non-English languages as well, for when things refer to the English text.
            // I'm reluctant to put the English text in other Xml files because it makes tokenizing in the editor program harder.
            mEnglishNotesText = (THText)THXMLDataLoader.Deserialize("Content/Text/Notes_English.xml", typeof(THText));
            mEnglishNotesText.Initialize();

            // A new table is built and filled on every call, so entries from a previously loaded
            // language do not linger in mText.
            mText = new THText();
            mText.Initialize();
            mText.Add(uiText);
            mText.Add(messageText);
            mText.Add(itemText);
            mText.Add(notesText);

            mCutsceneFactory = new THCutsceneFactory("Content/Text/Dialogue_" + languageString + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Intro_" + languageString + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Dream_" + languageString + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Ending_" + languageString + ".xml");
        }

        public THLanguageOption GetLanguage()
        {
            return mLanguage;
        }

        /// <summary>
        /// Only Japanese and Russian return true; every other language returns false.
        /// </summary>
        public bool LanguageIsUnicode()
        {
            switch (mLanguage)
            {
                case THLanguageOption.Japanese:
                case THLanguageOption.Russian:
                    return true;
                default:
                    return false;
            }
        }

        public THSaveManager GetSaveManager()
        {
            return mSaveManager;
        }

        public THTrophyManager GetTrophyManager()
        {
            return mTrophyManager;
        }

        public THLeaderboardManager GetLeaderboardManager()
        {
            return mLeaderboardManager;
        }

        public THSecretWorldManager GetSecretWorldManager()
        {
            return mSecretWorldManager;
        }

        // This is meant to be used only when the debug console is opening/closing.
        bool mGameplayPaused = false;
        public bool GetGameplayPaused()
        {
            return mGameplayPaused;
        }

        /// <summary>
        /// Audio is paused or resumed together with the flag, so changing the flag any other way
        /// would leave the sound out of step.
        /// </summary>
        internal void SetGameplayPaused(bool onoff)
        {
            mGameplayPaused = onoff;

            if (onoff)
                mAudio.PauseGame();
            else
                mAudio.ResumeGame();
        }

        public THText GetText()
        {
            return mText;
        }
        public THText GetEnglishNotesText() { return mEnglishNotesText; }

        public UInt64 GetTotalRenderFrames()
        {
            return mTotalRenderFrames;
        }

        public UInt64 GetTotalLogicFrames()
        {
            return mTotalLogicFrames;
        }
       
        public Effect GetBackgroundEffect()
        {
            return mBackgroundEffect;
        }

        public Effect GetUIEffect()
        {
            return mUIEffect;
        }

        public Effect GetSpriteEffect()
        {
            return mSpriteEffect;
        }

        public THItemFactory GetItemFactory()
        {
            return mItemFactory;
        }

        public THCutsceneFactory GetCutsceneFactory()
        {
            return mCutsceneFactory;
        }

        public THGameStateFactory GetGameStateFactory()
        {
            return mGameStateFactory;
        }

        public THGameConstants GetGameConstants()
        {
            return mGameConstants;
        }

        public THSaveData GetDefaultSave()
        {
            return mDefaultSave;
        }

        public THSaveData GetCurrentSave()
        {
            return mCurrentSave;
        }

        internal void SetCurrentSave(THSaveData saveData)
        {
            mCurrentSave = saveData;
        }

        public int GetCurrentSaveIndex()
        {
            return mCurrentSaveIndex;
        }

        internal void SetCurrentSaveIndex(int newIndex)
        {
            mCurrentSaveIndex = newIndex;
        }

        internal void SetSettingsData(THSettingsData settingsData)
        {
            mSettingsData = settingsData;
        }

        public THSettingsData GetSettingsData()
        {
            return mSettingsData;
        }

        internal void InitializeInput()
        {
            THDebug.Print(THLogPriority.INFO, "Initializing Input.");
            mInput = new THInput(mSettingsData);
        }

        public THStopwatch GetSpeedrunStopWatch()
        {
            return mSpeedrunStopWatch;
        }

        public THFastRandom GetDateTimeRandom()
        {
            return mDateTimeRandom;
        }

        public THFastRandom GetConstantRandom()
        {
            return mConstantRandom;
        }

        /// <summary>
        /// The new state becomes mPrimaryState at once, but Update then re-reads the primary state
        /// from index 0 of the manager each frame.
        /// </summary>
        internal void AddState(THGameState state)
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding primary state.");
            mPrimaryState = state;
            mStateManager.AddState(state);
        }
        
        /// <summary>
        /// UI states live in their own manager. It is updated after the primary states and drawn
        /// into the UI buffer above the HUD.
        /// </summary>
        internal void AddUIState(THGameState state)
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding UI state.");
            mUIStateManager.AddState(state);
        }

        /// <summary>
        /// This overload and the other language-less font getters follow mSettingsData.mLanguage,
        /// not the mLanguage set by InitializeLanguage.
        /// </summary>
        public THFont GetSmallFont()
        {
            return GetSmallFont(mSettingsData.mLanguage);
        }

        /// <summary>
        /// Russian gets the 6x6 Unicode sprite font, Japanese the 8pt CJK font, and every other
        /// language the plain 6x6 THFont.
        /// </summary>
        public THFont GetSmallFont( THLanguageOption language )
        {
            switch(language)
            {
                case THLanguageOption.Russian:
                    return mUnicodeFont6x6;
                case THLanguageOption.Japanese:
                    return mCJKFont8pt;
                default:
                    return mFont6x6;
            }
        }

        public THFont GetRandomizerSmallFont()
        {
            return GetRandomizerSmallFont(mSettingsData.mLanguage);
        }

        // This font is used a lot in randomizer, so it uses the slightly-larger 8x8 version.
        public THFont GetRandomizerSmallFont(THLanguageOption language)
        {
            // This matches GetSmallFont except in the default case, which returns the 8x8 font
            // instead of the 6x6 one.
            switch (language)
            {
                case THLanguageOption.Russian:
                    return mUnicodeFont6x6;
                case THLanguageOption.Japanese:
                    return mCJKFont8pt;
                default:
                    return mFont8x8;
            }
        }

        public THFont GetMediumFont()
        {
            return GetMediumFont(mSettingsData.mLanguage);
        }
        public THFont GetMediumFont( THLanguageOption language )
        {
            switch(language)
            {
                case THLanguageOption.Russian:
                    return mUnicodeFont8x8;
                case THLanguageOption.Japanese:
                    return mCJKFont12pt;
                default:
                    return mFont8x8;
            }
        }

        /// <summary>
        /// This and GetUIFont ignore the language and always return the plain bitmap fonts.
        /// </summary>
        public THFont GetUISmallFont()
        {
            return mFont6x6;
        }
        public THFont GetUIFont()
        {
            return mFont8x8;
        }

        public THFont GetMediumMonoFont()
        {
            return GetMediumMonoFont(mSettingsData.mLanguage);
        }

        /// <summary>
        /// Differs from GetMediumFont only for Japanese, which gets the monospaced CJK font.
        /// </summary>
        public THFont GetMediumMonoFont(THLanguageOption language)
        {
            switch (language)
            {
                case THLanguageOption.Russian:
                    return mUnicodeFont8x8;
                case THLanguageOption.Japanese:
                    return mCJKFontMono12pt;
                default:
                    return mFont8x8;
            }
        }

        public THFont GetConsoleFont()
        {
            return mFont8x8;
        }

        public THFont GetPrimordialCodeFont8x8()
        {
            return mPrimordialCodeFont8x8;
        }

        public THFont GetPrimordialScriptFont8x8()
        {
            return mPrimordialScriptFont8x8;
        }

        public THFont GetVykhyaFont8x8()
        {
            return mVykhyaFont8x8;
        }

        /// <summary>
        /// Japanese gets the 16x16 CJK font; every other language, including Russian, shares the
        /// 16x16 Unicode sprite font.
        /// </summary>
        public THFont GetHeadingFont()
        {
            switch (mSettingsData.mLanguage)
            {
                case THLanguageOption.Japanese:
                    return mCJKFont16x16;
                default:
                    return mUnicodeFont16x16;
            }
        }

        public THFont GetRandoHeadingFont()
        {
            // This is the default raw font for randomizer headers.
            // Currently, sidebar headers use it.
            switch (mSettingsData.mLanguage)
            {
                case THLanguageOption.Japanese:
                    return mCJKFont8pt;
                default:
                    return mUnicodeFont8x8;
            }
        }

        public THSpriteSheetData GetUISpriteSheet()
        {
            return mUISpriteSheet;
        }

        public Texture2D GetUISpriteTexture()
        {
            return mUISpriteTexture;
        }

        /// <summary>
        /// The order matters here. Graphics must load before the sprite batch is taken from it, the
        /// sheet XML before its texture, and input plus fonts before the title state that uses them
        /// is pushed.
        /// </summary>
        protected override void LoadContent()
        {
            THDebug.Print(THLogPriority.INFO, "Loading content.");

            // Audio.
            mAudio.LoadContent();

            mAssetManager.LoadContent();

            // Fonts
            LoadFonts();

            mGraphics.LoadContent(mContent);
            mSpriteBatch = mGraphics.GetSpriteBatch();

            // Load UI Sprites.
            mUISpriteSheet = (THSpriteSheetData)THXMLDataLoader.Deserialize("Content/Art/Sprites/Packed/UISprites.xml", typeof(THSpriteSheetData));
            // The texture path is built from the name stored inside the sheet XML, which is why
            // the sheet is deserialized first.
            mUISpriteTexture = mContent.Load<Texture2D>("Art/Sprites/Packed/" + mUISpriteSheet.mSpriteData.mTextureName);

            mBackgroundEffect = mGraphics.CreateShader("Shaders/THBackgroundShader");
            mSpriteEffect = mGraphics.CreateShader("Shaders/THSpriteShader");
            mUIEffect = mGraphics.CreateShader("Shaders/THUIShader");

            // All three shaders are set to run their DefaultTechnique.
            mBackgroundEffect.CurrentTechnique = mBackgroundEffect.Techniques["DefaultTechnique"];
            mSpriteEffect.CurrentTechnique = mSpriteEffect.Techniques["DefaultTechnique"];
            mUIEffect.CurrentTechnique = mUIEffect.Techniques["DefaultTechnique"];

            mItemFactory = new THItemFactory(mContent, "Content/XML/Items.XML");

            mDefaultSave.Initialize();      // Also needs to reset everything that has occurred.
            mDefaultSave.RestoreHitPoints();

            // Input must exist before the first Update and the title's menus.
            InitializeInput();

            // Makes the title state the first primary state, so Draw has a state from its first
            // call.
            AddState(new THTitleState(mGraphics.GetDeviceManager(), mContent, true));

            THDebug.Print(THLogPriority.INFO, "Finished loading content.");
        }

        /// <summary>
        /// The plain THFonts take their cell size from the constructor; the THSpriteFonts get
        /// theirs set at the end. The four CJK fonts also turn on premultiplied alpha, turn off
        /// UsesSpaces, and get an upward offset of 4, 6, 4 and 8 pixels respectively.
        /// </summary>
        internal void LoadFonts()
        {
            // Small Fonts
            mFont6x6 = new THFont(mContent, "Font6x6", 6, 6);
            mFont8x8 = new THFont(mContent, "Font", 8, 8);

            mPrimordialCodeFont8x8 = new THFont(mContent, "PrimordialCodeFont8x8", 8, 8);
            mPrimordialScriptFont8x8 = new THFont(mContent, "PrimordialScriptFont8x8", 8, 8);
            mVykhyaFont8x8 = new THFont(mContent, "VykhyaFont8x8", 8, 8);

            // Unicode Fonts
            mUnicodeFont16x16 = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/Moire16XNA");

            // The small versions
            mUnicodeFont6x6 = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/LucidaConsole6XNA");

            // The normal versions.
            mUnicodeFont8x8 = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/LucidaConsole8XNA");

            mUnicodeFont6x6 = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/LucidaConsole6XNA");
            mUnicodeFont8x8 = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/LucidaConsole8XNA");

            mCJKFont8pt = new THSpriteFont(mContent, "Fonts/CJKFont8pt");
            mCJKFont8pt.SetIsPremultiplied(true);
            mCJKFont8pt.SetUsesSpaces(false);
            mCJKFont8pt.SetOffset(new Vector2(0.0f, -4.0f));

            mCJKFont12pt = new THSpriteFont(mContent, "Fonts/CJKFont12pt");
            mCJKFont12pt.SetIsPremultiplied(true);
            mCJKFont12pt.SetUsesSpaces(false);
            mCJKFont12pt.SetOffset(new Vector2(0.0f, -6.0f));

            mCJKFontMono12pt = new THSpriteFont(mContent, "Fonts/CJKFontMono12pt");
            mCJKFontMono12pt.SetIsPremultiplied(true);
            mCJKFontMono12pt.SetUsesSpaces(false);
            mCJKFontMono12pt.SetOffset(new Vector2(0.0f, -4.0f));

            mCJKFont16x16 = new THSpriteFont(mContent, "Fonts/CJKFont16x16");
            mCJKFont16x16.SetIsPremultiplied(true);
            mCJKFont16x16.SetUsesSpaces(false);
            mCJKFont16x16.SetOffset(new Vector2(0.0f, -8.0f));

            mUnicodeFont6x6.SetCharHeight(6);
            mUnicodeFont6x6.SetCharWidth(6);

            mUnicodeFont8x8.SetCharHeight(8);
            mUnicodeFont8x8.SetCharWidth(8);

            // Sizes are given as width by height: the 8pt font uses 8x10 cells and the 12pt font
            // 12x14. The mono 12pt font keeps the 14 height with an 8-pixel width.
            mCJKFont8pt.SetCharHeight(10);
            mCJKFont8pt.SetCharWidth(8);

            mCJKFont12pt.SetCharHeight(14);
            mCJKFont12pt.SetCharWidth(12);

            mCJKFontMono12pt.SetCharHeight(14);
            mCJKFontMono12pt.SetCharWidth(8);
        }

        /// <summary>
        /// Only the primary state is asked to rebuild its render targets.
        /// </summary>
        internal void RebuildRenderTargets()
        {
            mPrimaryState.RebuildRenderTargets();
        }

        /// <summary>
        /// Separate from the stretch that Audio.Update returns. This value multiplies elapsedFrames
        /// itself, while the audio value is handed to the state managers and graphics alongside it.
        /// </summary>
        float mTimeStretch = 1;
        internal void SetTimeStretch(float timeStretch)
        {
            mTimeStretch = timeStretch;
        }

        /// <summary>
        /// Time is measured in 60-per-second frames: a 1/60 s step gives 1.0 and a 1/30 s step
        /// gives 2.0. Anything longer is clamped to 2.0, so a stall moves the game at most two
        /// frames. mTimeStretch then scales the result, so 2.0 at a stretch of 0.5 becomes 1.0.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Audio can modify the time stretch (to slow it down when the cutscene message box appears).
            float timeStretch = mAudio.Update();

            // Get time elapsed since last frame (1.0f would be framerate-independent updates).
            float elapsedFrames = (float)gameTime.ElapsedGameTime.TotalSeconds * 60.0f;

            // If we hi the break point, elapsed game time can get extremely large.
            if (elapsedFrames > 2.0f)
                elapsedFrames = 2.0f;

            // If TimeStretch is .5, actions should complete in 2x as many update cycles.
            // This occurs primarily when the debug console is open to allow screenshots
            // to be taken of both the console and the game world at the same time.
            elapsedFrames *= mTimeStretch;

            // Input is updated before the states, so they act on this frame's presses.
            mInput.Update(elapsedFrames);

            mStateManager.Update(elapsedFrames, timeStretch);
            // After the states update, index 0 of the manager becomes the primary state, so a
            // state change made during the update is what this frame draws.
            if (mStateManager.GetStateCount() > 0) 
            {
                mPrimaryState = mStateManager.GetState(0);
            }
            mUIStateManager.Update(elapsedFrames, timeStretch);
            mTrophyManager.Update(elapsedFrames);

            // Full-screen toggling is handled at game level, whichever state is active.
            if (mInput.ActionDepressed(THInputActions.ToggleFullScreen))
            {
                mGraphics.ToggleFullScreen();
            }

            // Logic frames are counted once per Update; Draw counts render frames with the same
            // helper.
            UpdateFPS(gameTime, ref mLastLogicTimeStamp, ref mCurrentLogicFrames, ref mTotalLogicFrames, ref mLogicFPS);

            // Graphics update shader information and other graphics tweens
            mGraphics.Update(elapsedFrames, timeStretch);

            // Once the opt-in is set, the tracker is created on demand and updated every frame.
            // Clearing the opt-in stops the updates but keeps the object.
            if (mSettingsData.mOptInTracker == true)
            {
                if (mTracker == null)
                {
                    mTracker = new WelveRex.Source.Engine.Tracker();
                }

                mTracker.Update();
            }

            base.Update(gameTime);
        }

        // FPS tracking
        private UInt64 mCurrentRenderFrames = 0;
        /// <summary>
        /// Render counters: frames in the current one-second window, total frames, the window's
        /// start time, and the last computed rate.
        /// </summary>
        private UInt64 mTotalRenderFrames = 0;
        private TimeSpan mLastRenderTimeStamp;
        public double mRenderFPS = 0.0f;

        /// <summary>
        /// Logic counters with the same layout as the render counters, updated from Update instead
        /// of Draw.
        /// </summary>
        private UInt64 mCurrentLogicFrames = 0;
        private UInt64 mTotalLogicFrames = 0;
        private TimeSpan mLastLogicTimeStamp;
        public double mLogicFPS = 0.0f;

        public double GetRenderFPS()
        {
            return mRenderFPS;
        }

        public double GetLogicFPS()
        {
            return mLogicFPS;
        }

        protected override void Draw(GameTime gameTime)
        {
            // The primary state returns the target holding its scene. On null, the UI-state
            // targets, the HUD, the UI states and the composite are all skipped for that frame.
            RenderTarget2D finalRenderTarget = mPrimaryState.Draw(mSpriteBatch);
            if (finalRenderTarget != null)
            {
                // Draw the ui-based states here (to their own render target buffer).
                mUIStateManager.DrawToCustomRenderTargets(mSpriteBatch);

                // The UI buffer is cleared to transparent, so the composite shows the scene
                // wherever the HUD and UI states draw nothing.
                mGraphics.SetRenderTarget(mGraphics.GetUIBuffer());
                mGraphics.GetDeviceManager().GraphicsDevice.Clear(Color.Transparent);

                mPrimaryState.DrawHUD(mSpriteBatch);
                mUIStateManager.Draw(mSpriteBatch);

                // Combine all of the buffers.
                mGraphics.DrawComposite(finalRenderTarget);
            }

            // Render frames are counted even when compositing was skipped.
            UpdateFPS(gameTime, ref mLastRenderTimeStamp, ref mCurrentRenderFrames, ref mTotalRenderFrames, ref mRenderFPS);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Counts one frame, and once at least a second has passed since lastTimeStamp, sets fps to
        /// frames per elapsed second and opens a new window. For example, 61 frames over 1.016 s
        /// gives about 60.04. Between windows fps keeps its last value. The first window starts at
        /// zero, since the TimeSpan fields default to zero.
        /// </summary>
        protected static void UpdateFPS(GameTime gameTime, ref TimeSpan lastTimeStamp, ref UInt64 currentFrameCount, ref UInt64 totalFrameCount, ref double fps)
        {
            // Increment the frame counters
            ++(currentFrameCount);
            ++(totalFrameCount);

            // Update FPS
            double elapsed = (gameTime.TotalGameTime.TotalMilliseconds - lastTimeStamp.TotalMilliseconds) / 1000.0;
            if (elapsed >= 1.0)
            {
                fps = currentFrameCount / elapsed;
                currentFrameCount = 0;
                lastTimeStamp = gameTime.TotalGameTime;
            }
        }
    }
}
