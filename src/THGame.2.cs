/*
 * Drives the whole game: the constructor loads constants, settings, randomness, managers,
 * factories, language text and audio, and LoadContent loads fonts, shaders, UI sprites and items,
 * then pushes the title state. Each Update turns real elapsed time into a clamped frame count,
 * updates input, then the primary state stack, then the UI state stack, and it tracks the primary
 * state as the first state in the stack. Draw renders the primary state to a scene buffer, draws
 * the HUD and UI states into the UI buffer, and composites both. A static mGame reference lets
 * other code reach shared services and data through the getters. InitializeInput must run before
 * the first Update, because Update uses mInput.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    internal class THGame : Game
    {
        //Reference to the instance of this class.
        public static THGame mGame;

        //Rendering.
        public static THGraphics mGraphics;
        SpriteBatch mSpriteBatch;
        THSpriteSheetData mUISpriteSheet;
        Texture2D mUISpriteTexture;
        THFont mFont6x6;
        THFont mFont8x8;
        THFont mPrimordialCodeFont8x8;
        THFont mPrimordialScriptFont8x8;
        THFont mVykhyaFont8x8;
        THFont mHeadingFont;

        //Text and dialogue.
        THText mText;
        THCutsceneFactory mCutsceneFactory;

        //Effects.
        Effect mBackgroundEffect;
        Effect mSpriteEffect;
        Effect mUIEffect;

        //Content manager for things that are loaded once in the main program (i.e. not state).
        public ContentManager mContent;
        public static THAssetManager mAssetManager;

        //Constant values.
        THGameConstants mGameConstants;

        //Saving
        THSaveManager mSaveManager;
        THSaveData mCurrentSave;
        THSaveData mDefaultSave;
        int mCurrentSaveIndex;

        //Settings
        THSettingsData mSettingsData;
        
        //Audio
        public THAudio mAudio;

        //Secret activation
        THSecretWorldManager mSecretWorldManager;

        //Random.
        THFastRandom mConstantRandom;
        /// <summary>
        /// Unlike mConstantRandom, which uses a fixed seed, this generator is seeded from the clock
        /// when the game is created.
        /// </summary>
        THFastRandom mDateTimeRandom;

        //Input
        public THInput mInput;

        //Speedrunning
        THStopwatch mSpeedrunStopWatch;

        //Game states.
        public static THGameState mPrimaryState;
        /// <summary>
        /// Holds the primary (scene) states; index 0 of this stack is copied into mPrimaryState
        /// after every update.
        /// </summary>
        public THGameStateManager mStateManager;
        /// <summary>
        /// A separate stack for overlay states such as HUD or message lists, updated after the
        /// primary stack and drawn into the UI buffer.
        /// </summary>
        public THGameStateManager mUIStateManager;
        THGameStateFactory mGameStateFactory;

        //Gameplay global state management.
        THItemFactory mItemFactory;

        //Achievements manager.
        THTrophyManager mTrophyManager;

        //Leaderboards manager.
        THLeaderboardManager mLeaderboardManager;

        //Languages.
        THLanguageOption mLanguage;

        /// <summary>
        /// The cast throws if the primary state is not a THGameplayState; IsGameplay can check that
        /// first.
        /// </summary>
        static public THGameplayState GetGameplay() { return (THGameplayState)mPrimaryState; }

        /// <summary>
        /// Gives the current room's generator during gameplay and otherwise falls back to the
        /// fixed-seed generator, so callers always receive a generator while the game exists.
        /// </summary>
        static public THFastRandom GetRoomRandom()
        {
            THGameplayState gameplayState = mPrimaryState as THGameplayState;
            if (gameplayState != null)
            {
                return gameplayState.GetCurrentRoom().GetRandom();
            }
            else
            {
                return mGame.mConstantRandom;
            }
        }

        static public bool IsGameplay()
        {
            return (mPrimaryState is THGameplayState);
        }

        public THGame()
            : base()
        {
            THDebug.Print(THLogPriority.INFO, "Creating Game.");
            // Set first so that anything built below that reaches the game through the static
            // reference finds this instance.
            mGame = this;

            //Load game constants.
            mGameConstants = (THGameConstants)THXMLDataLoader.Deserialize("Content/XML/GameConstants.XML", typeof(THGameConstants));
            mGameConstants.Initialize();

            //Load settings.
            mSaveManager = new THSaveManager();
            // Settings are read only if storage was chosen; a failed choice, a missing file or an
            // object of another type all leave mSettingsData null and fall through to fresh
            // defaults.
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
            mSettingsData.Initialize();

            THDebug.Print(THLogPriority.INFO, "Initializing control mappings.");
            // Mappings are filled with defaults only when empty, so saved custom bindings are
            // kept.
            if (mSettingsData.mButtonMappings.Count == 0)
            {
                mSettingsData.InitializeButtonMappings();
            }
            if (mSettingsData.mKeyMappings.Count == 0)
            {
                mSettingsData.InitializeKeyMappings();
            }

            THDebug.Print(THLogPriority.INFO, "Creating Graphics object.");
            mGraphics = new THGraphics(this);

            mConstantRandom = new THFastRandom(1934232355);
            // The cast to int keeps only the low 32 bits of the tick count, which is enough to
            // vary the seed between runs.
            mDateTimeRandom = new THFastRandom((int)(DateTime.Now.Ticks));

            mSpeedrunStopWatch = new THStopwatch();

            // With a variable time step, Update receives the real frame duration and scales
            // movement by it instead of relying on a fixed rate.
            this.IsFixedTimeStep = false;

            THDebug.Print(THLogPriority.INFO, "Creating global Content Manager.");
            mContent = new ContentManager(this.Services, "Content");
            mAssetManager = new THAssetManager(mContent);

            THDebug.Print(THLogPriority.INFO, "Initializing Trophy Manager.");
            mTrophyManager = new THTrophyManager();
            mTrophyManager.Init();

            THDebug.Print(THLogPriority.INFO, "Initializing Leaderboard Manager.");
            mLeaderboardManager = new THLeaderboardManager();
            mLeaderboardManager.Init();

            THDebug.Print(THLogPriority.INFO, "Initializing Factories.");
            // Registration runs here, before the state factory and state managers are created.
            InitializeFactoryDelegates();
            mGameStateFactory = new THGameStateFactory();
            mStateManager = new THGameStateManager();
            mUIStateManager = new THGameStateManager();

            THDebug.Print(THLogPriority.INFO, "Initializing Secret Worlds.");
            mSecretWorldManager = new THSecretWorldManager();
            mSecretWorldManager.Initialize();

            THLanguageOption systemLanguage = GetSystemLanguage();
            InitializeLanguage(systemLanguage);

            mDefaultSave = (THSaveData)THXMLDataLoader.Deserialize("Content/XML/DefaultSaveData.XML", typeof(THSaveData));

            THDebug.Print(THLogPriority.INFO, "Initializing Audio.");
            mAudio = new THAudio(mContent);

            THDebug.Print(THLogPriority.INFO, "Done creating Game.");
        }

        /// <summary>
        /// Always returns English, whatever the system setting is.
        /// </summary>
        public THLanguageOption GetSystemLanguage()
        {
            THLanguageOption systemLanguage = THLanguageOption.English;
			return systemLanguage;
        }

        protected override void OnExiting(System.Object sender, System.EventArgs args)
        {
            base.OnExiting(sender, args);
        }

        internal void InitializeFactoryDelegates()
        {
            // Scans every type in this assembly, including inherited attributes, and calls
            // AddToFactory for each type marked with THFactoryAttribute.
            foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
            {
                THFactoryAttribute factoryAttribute = System.Attribute.GetCustomAttribute(type, typeof(THFactoryAttribute), true) as THFactoryAttribute;
                if (factoryAttribute != null)
                {
                    factoryAttribute.AddToFactory();
                }
            }
        }

        /// <summary>
        /// File names come from the enum name, so English loads "Content/Text/UI_English.xml" and
        /// so on. Each call replaces the text and cutscene objects, so calling it again switches
        /// language.
        /// </summary>
        internal void InitializeLanguage(THLanguageOption languageOption)
        {
			THDebug.Print(THLogPriority.INFO, "Initializing language.");

            mLanguage = languageOption;
            string languageName = languageOption.ToString();
			
            THText uiText = (THText)THXMLDataLoader.Deserialize("Content/Text/UI_" + languageName + ".xml", typeof(THText));
            uiText.Initialize();
            THText messageText = (THText)THXMLDataLoader.Deserialize("Content/Text/Messages_" + languageName + ".xml", typeof(THText));
            messageText.Initialize();
            THText itemText = (THText)THXMLDataLoader.Deserialize("Content/Text/Items_" + languageName + ".xml", typeof(THText));
            itemText.Initialize();
            THText notesText = (THText)THXMLDataLoader.Deserialize("Content/Text/Notes_" + languageName + ".xml", typeof(THText));
            notesText.Initialize();

            //Combine these flat-format language files into one hierarchical object for final access.
            mText = new THText();
            mText.Initialize();
            mText.Add(uiText);
            mText.Add(messageText);
            mText.Add(itemText);
            mText.Add(notesText);

            mCutsceneFactory = new THCutsceneFactory("Content/Text/Dialogue_" + languageName + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Intro_" + languageName + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Dream_" + languageName + ".xml");
            mCutsceneFactory.AddFile("Content/Text/Ending_" + languageName + ".xml");
        }

        public THLanguageOption GetLanguage()
        {
            return mLanguage;
        }

        public THSaveManager GetSaveManager() { return mSaveManager; }
        public THTrophyManager GetTrophyManager() { return mTrophyManager; }
        public THLeaderboardManager GetLeaderboardManager() { return mLeaderboardManager; }
        public THSecretWorldManager GetSecretWorldManager() { return mSecretWorldManager; }

        bool mGameplayPaused = false;
        public bool GetGameplayPaused()
        {
            return mGameplayPaused;
        }
        /// <summary>
        /// Pauses or resumes the audio together with the flag, so the two stay in step.
        /// </summary>
        internal void SetGameplayPaused(bool onoff)
        {
            mGameplayPaused = onoff;

            if (onoff) mAudio.PauseGame();
            else mAudio.ResumeGame();
        }

        public THText GetText() { return mText; }

        public float GetTotalRenderFrames() { return mTotalRenderFrames; }
        public float GetTotalLogicFrames() { return mTotalLogicFrames; }

        public Effect GetBackgroundEffect() { return mBackgroundEffect; }
        public Effect GetUIEffect() { return mUIEffect; }
        public Effect GetSpriteEffect() { return mSpriteEffect; }

        public THItemFactory GetItemFactory() { return mItemFactory; }
        public THCutsceneFactory GetCutsceneFactory() { return mCutsceneFactory; }
        
        public THGameStateFactory GetGameStateFactory() { return mGameStateFactory; }

        public THGameConstants GetGameConstants() { return mGameConstants; }

        public THSaveData GetDefaultSave() { return mDefaultSave; }
        public THSaveData GetCurrentSave() { return mCurrentSave; }
        internal void SetCurrentSave(THSaveData saveData) { mCurrentSave = saveData; }

        public int GetCurrentSaveIndex() { return mCurrentSaveIndex; }
        internal void SetCurrentSaveIndex(int newIndex)
        {
            mCurrentSaveIndex = newIndex;
        }

        internal void SetSettingsData(THSettingsData settingsData) { mSettingsData = settingsData; }
        public THSettingsData GetSettingsData() { return mSettingsData; }

        /// <summary>
        /// Input is built from the current settings, so it must be rebuilt after the key or button
        /// mappings change.
        /// </summary>
        internal void InitializeInput()
        {
            THDebug.Print(THLogPriority.INFO, "Initializing Input.");
            mInput = new THInput(mSettingsData);
        }

        public THStopwatch GetSpeedrunStopWatch() { return mSpeedrunStopWatch; }
        public THFastRandom GetDateTimeRandom() { return mDateTimeRandom; }
        public THFastRandom GetConstantRandom() { return mConstantRandom; }

        /// <summary>
        /// The new state becomes the primary state immediately, before the next Update re-reads
        /// index 0 of the stack.
        /// </summary>
        internal void AddState(THGameState state)
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding primary state.");
            mPrimaryState = state;
            mStateManager.AddState(state);
        }

        internal void AddUIState(THGameState state)
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Adding UI state.");
            mUIStateManager.AddState(state);
        }

        public THFont GetFont6x6() { return mFont6x6; }
        public THFont GetFont8x8() { return mFont8x8; }
        public THFont GetPrimordialCodeFont8x8() { return mPrimordialCodeFont8x8; }
        public THFont GetPrimordialScriptFont8x8() { return mPrimordialScriptFont8x8; }
        public THFont GetVykhyaFont8x8() { return mVykhyaFont8x8; }
        public THFont GetHeadingFont() { return mHeadingFont; }

        public THSpriteSheetData GetUISpriteSheet() { return mUISpriteSheet; }
        public Texture2D GetUISpriteTexture() { return mUISpriteTexture; }

        /// <summary>
        /// Order matters: graphics content must be loaded before the sprite batch and shaders are
        /// taken from it, and the UI sheet XML must be read before its texture, because the texture
        /// name comes from that sheet.
        /// </summary>
        protected override void LoadContent()
        {
            THDebug.Print(THLogPriority.INFO, "Loading content.");

            mAudio.LoadContent();
            mAssetManager.LoadContent();

            mFont6x6 = new THFont(mContent, "Font6x6", 6, 6);
            mFont8x8 = new THFont(mContent, "Font", 8, 8);
            mPrimordialCodeFont8x8 = new THFont(mContent, "PrimordialCodeFont8x8", 8, 8);
            mPrimordialScriptFont8x8 = new THFont(mContent, "PrimordialScriptFont8x8", 8, 8);
            mVykhyaFont8x8 = new THFont(mContent, "VykhyaFont8x8", 8, 8);

            mHeadingFont = new THSpriteFont(mContent, "Art/Textures/UI/Fonts/Moire16XNA");

            mGraphics.LoadContent(mContent);
            mSpriteBatch = mGraphics.GetSpriteBatch();

            mUISpriteSheet = (THSpriteSheetData)THXMLDataLoader.Deserialize("Content/Art/Sprites/Packed/UISprites.xml", typeof(THSpriteSheetData));
            mUISpriteTexture = mContent.Load<Texture2D>("Art/Sprites/Packed/" + mUISpriteSheet.mSpriteData.mTextureName);

            mBackgroundEffect = mGraphics.CreateShader("Shaders/THBackgroundShader");
            mSpriteEffect = mGraphics.CreateShader("Shaders/THSpriteShader");
            mUIEffect = mGraphics.CreateShader("Shaders/THUIShader");

            mBackgroundEffect.CurrentTechnique = mBackgroundEffect.Techniques["DefaultTechnique"];
            mSpriteEffect.CurrentTechnique = mSpriteEffect.Techniques["DefaultTechnique"];
            mUIEffect.CurrentTechnique = mUIEffect.Techniques["DefaultTechnique"];

            mItemFactory = new THItemFactory(mContent, "Content/XML/Items.XML");

            // The default save was deserialized in the constructor; it is initialized here, after
            // content such as the item factory exists.
            mDefaultSave.Initialize();
            mDefaultSave.RestoreHitPoints();

            // The title state is pushed last, so it becomes mPrimaryState once all shared content
            // is ready.
            AddState(new THTitleState(mGraphics.GetDeviceManager(), mContent, true));
            
            THDebug.Print(THLogPriority.INFO, "Finished loading content.");
        }

        /// <summary>
        /// Rebuilds all render targets (used when changing gameplay options).
        /// </summary>
        internal void RebuildRenderTargets()
        {
            mPrimaryState.RebuildRenderTargets();
        }

        private float mTimeStretch = 1f;
        internal void SetTimeStretch(float timeStretch) { mTimeStretch = timeStretch; }

        protected override void Update(GameTime gameTime)
        {
            float musicTrackValue = mAudio.Update();

            // Converts seconds to 60-per-second frames, so a 16.7 ms frame gives about 1.0. A 50
            // ms hitch would give 3.0, which the clamp below cuts to 2.0.
            float elapsedFrames = (float)gameTime.ElapsedGameTime.TotalSeconds * 60;

            //Avoid large update values.
            if (elapsedFrames > 2.0f)
            {
                elapsedFrames = 2.0f;
            }

            // The time stretch is applied after the clamp, so a stretch of 0.5 caps a frame at
            // 1.0.
            elapsedFrames *= mTimeStretch;

            mInput.Update(elapsedFrames);
            mStateManager.Update(elapsedFrames, musicTrackValue);

            if (mStateManager.GetStateCount() > 0)
            {
                // The primary state follows the stack, so a state pushed or popped during the
                // update becomes the one drawn this frame.
                mPrimaryState = mStateManager.GetState(0);
            }

            mUIStateManager.Update(elapsedFrames, musicTrackValue);
            mTrophyManager.Update(elapsedFrames);

            if (mInput.ActionDepressed(THInputActions.ToggleFullScreen))
            {
                mGraphics.ToggleFullScreen();
            }

            // Logic frames are counted here and render frames in Draw, so the two rates can
            // differ.
            UpdateFPS(gameTime, ref mLastLogicTimeStamp, ref mCurrentLogicFrames, ref mTotalLogicFrames, ref mLogicFPS);

            mGraphics.Update(elapsedFrames, musicTrackValue);

            base.Update(gameTime);
        }

        float mCurrentRenderFrames;
        float mTotalRenderFrames;
        TimeSpan mLastRenderTimeStamp;
        public double mRenderFPS;

        float mCurrentLogicFrames;
        float mTotalLogicFrames;
        TimeSpan mLastLogicTimeStamp;
        public double mLogicFPS;

        protected override void Draw(GameTime gameTime)
        {
            RenderTarget2D sceneBuffer = mPrimaryState.Draw(mSpriteBatch);

            //Gameplay and other states return null from this function if they are 
            //hidden below other game states or are previously instantiated in 
            //the game state manager queue.  Only draw the state
            //if the return was non-null.
            if (sceneBuffer != null)
            {
                //Allow UI states (HUD, MessageList, etc) to draw to custom render targets.  These may be added to
                //the final composite.  For example, the HUD might draw to its own render target with applied shaders
                //and then choose to add that buffer over the UI buffer.  This would apply the shader only to the HUD.
                mUIStateManager.DrawToCustomRenderTargets(mSpriteBatch);

                //Clear out the UI buffer and draw various HUD components.
                mGraphics.SetRenderTarget(mGraphics.GetUIBuffer());

                mGraphics.GetDeviceManager().GraphicsDevice.Clear(Color.Transparent);
                mPrimaryState.DrawHUD(mSpriteBatch);
                mUIStateManager.Draw(mSpriteBatch);

                //Blit buffers to the back buffer at the end of every game loop iteration.
                mGraphics.DrawComposite(sceneBuffer);
            }

            // Render FPS is counted even when the scene buffer is null and nothing was drawn.
            UpdateFPS(gameTime, ref mLastRenderTimeStamp, ref mCurrentRenderFrames, ref mTotalRenderFrames, ref mRenderFPS);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Counts frames since the last timestamp and, once at least one second has passed, sets
        /// fps and restarts the window. For example, 61 frames over 1.02 s gives fps of about 59.8.
        /// The total count is never reset.
        /// </summary>
        protected static void UpdateFPS(GameTime gameTime, ref TimeSpan lastTimeStamp, ref float currentFrameCount, ref float totalFrameCount, ref double fps)
        {
            currentFrameCount++;
            totalFrameCount++;

            double ellapsedMilliseconds = gameTime.TotalGameTime.TotalMilliseconds - lastTimeStamp.TotalMilliseconds;
            double ellapsedSeconds = ellapsedMilliseconds / 1000;

            if (ellapsedSeconds >= 1)
            {
                fps = currentFrameCount / ellapsedSeconds;
                currentFrameCount = 0;
                lastTimeStamp = gameTime.TotalGameTime;
            }
        }

        public double GetRenderFPS() { return mRenderFPS; }
        public double GetLogicFPS() { return mLogicFPS; }
    }
}
