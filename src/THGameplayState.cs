/*
 * Runs the gameplay loop. Initialize loads shaders, factories, the saved area and room, creates
 * the trace and drone heroes at the room's save station, and queues either an intro cutscene chain
 * or a save-station load state. Update advances save counters, a nested state manager, the area,
 * room, heroes, camera, effects and random screen distortion, and returns false after
 * ScheduleShutdown. Draw renders room layers, creatures, heroes and effects into a draw buffer.
 * When graphics detail is above zero, it also post-processes that buffer through a distortion map.
 * Area and room loading manage a current room and one paused previous room, and record automap
 * data in the current save.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Console = WelveRex.Source.Engine.Console;

namespace WelveRex
{
    class THGameplayState : THGameState
    {
        /// <summary>
        /// Its GraphicsDevice is used in Draw to unbind textures and clear the render targets.
        /// </summary>
        GraphicsDeviceManager mDeviceManager;
        ContentManager mContent;
        /// <summary>
        /// A nested manager owned by this state, updated in Update and drawn into the draw buffer
        /// in Draw.
        /// </summary>
        THGameStateManager mStateManager;

        //
        // Render targets
        //

        RenderTarget2D mDrawBuffer;
        /// <summary>
        /// This buffer and the distortion buffer are created only when graphics detail is above
        /// zero, and Draw reads them only under that same condition.
        /// </summary>
        RenderTarget2D mPostBuffer1;
        RenderTarget2D mDistortionBuffer;

        //
        // Textures
        //
        Texture2D mCrackedTileTexture;

        //
        // Effects
        // 
        THCellularAutomataRenderer mCellularAutomataRenderer;
        /// <summary>
        /// Loaded in Initialize with fixed parameters; the parameters that depend on the current
        /// automata texture or audio pulse are set again in each Draw.
        /// </summary>
        Effect mTraceEffect;
        Effect mTileEffect;
        Effect mDamageableTileEffect;
        Effect mGlitchableTileEffect;
        Effect mCreatureEffect;
        Effect mGridEffect;
        /// <summary>
        /// Cloned from the grid effect, so it can keep a grid cell size of 8 while the grid effect
        /// uses 4.
        /// </summary>
        Effect mGlitchBombEffect;
        Effect mDistortionEffect;
        Effect mItemEffect;
        Effect mLaserEffect;

        //
        // Factories
        // 
        THWeaponFactory mWeaponFactory;
        THEffectsManager mEffectsManager;
        THCreatureFactory mCreatureFactory;
        THGlitchFactory mGlitchFactory;
        THPasswordManager mPasswordManager;

        //
        // Room/Map stuff
        // 
        public THTileMap mCurrentTileMap;
        THAreaMap mCurrentArea;
        THSecretArea mCurrentSecretArea;
        /// <summary>
        /// The room left on the last LoadRoom. It stays activated but fully paused, so stepping
        /// straight back into it resumes it instead of activating it again.
        /// </summary>
        THRoom mPreviousRoom;
        THRoom mCurrentRoom;

        //
        // Player
        // 
        public THCamera mCamera;
        /// <summary>
        /// Its hotkeys run each unpaused frame only while the practice-menus cheat is on.
        /// </summary>
        Console.EmulatorStates emuState;
        public THHUD mHUD;
        THTrace mTrace;
        THDrone mDrone;
        /// <summary>
        /// Either mTrace or mDrone, switched through SetHero.
        /// </summary>
        THHero mCurrentHero;

        //
        // Misc
        //

        bool mScheduleShutdown;

        //
        // Screen distortion stuff
        //
        private float mScreenDistortionChance;
        /// <summary>
        /// Added to the base chance on every UpdateScreenDistortion call.
        /// </summary>
        private float mScreenDistoritonChanceAdder;

        /// <summary>
        /// Only stores the device and content and creates the nested state manager; all loading
        /// waits for Initialize.
        /// </summary>
        public THGameplayState(GraphicsDeviceManager deviceManager, ContentManager content)
        {
            mDeviceManager = deviceManager;
            mContent = content;
            mStateManager = new THGameStateManager();
        }

        //
        // Virtuals
        //

        public override void Initialize()
        {
            // Set before any loading, so this instance is already the primary state for everything
            // that follows.
            THGame.mPrimaryState = this;
            DebugConsole.Reset();
            SetPaused(false);

            RebuildRenderTargets();

            emuState = new Console.EmulatorStates();

            // Default settings
            float cellularAutomataScale = 1.0f / 11.0f;
            float cellularAutomataSpeed = 0.5f;

            // The renderer must exist before the room loads further down, because LoadRoom calls
            // its ScheduleReset.
            mCellularAutomataRenderer = new THCellularAutomataRenderer(mDeviceManager, mContent, THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y, cellularAutomataScale,
                cellularAutomataSpeed);

            Texture2D staticTexture = THGame.mGraphics.GetStaticTexture();

            int staticWidth = THGame.mGraphics.GetStaticTexture().Width;
            int staticHeight = THGame.mGraphics.GetStaticTexture().Height;
            //
            // Render textures
            //

            mCrackedTileTexture = mContent.Load<Texture2D>("Art/TileSets/CrackedTiles");

            //
            // Load effects
            //
            mTraceEffect = THGame.mGraphics.CreateShader("Shaders/THTraceShader");
            mTileEffect = THGame.mGraphics.CreateShader("Shaders/THTileShader");
            mDamageableTileEffect = THGame.mGraphics.CreateShader("Shaders/THDamageableTileShader");
            mGlitchableTileEffect = THGame.mGraphics.CreateShader("Shaders/THGlitchableTileShader");
            mCreatureEffect = THGame.mGraphics.CreateShader("Shaders/THCreatureShader");
            mGridEffect = THGame.mGraphics.CreateShader("Shaders/THRandomizedGridShader");
            // A clone rather than a second reference, so per-effect parameters such as
            // GridCellSize stay independent.
            mGlitchBombEffect = mGridEffect.Clone();
            mDistortionEffect = THGame.mGraphics.CreateShader("Shaders/THDistortionShader");
            mItemEffect = THGame.mGraphics.CreateShader("Shaders/THItemShader");
            mLaserEffect = THGame.mGraphics.CreateShader("Shaders/THLaserShader");

            //
            // Set default techniques
            //
            mTraceEffect.CurrentTechnique = mTraceEffect.Techniques["DefaultTechnique"];
            mTileEffect.CurrentTechnique = mTileEffect.Techniques["DefaultTechnique"];
            mDamageableTileEffect.CurrentTechnique = mDamageableTileEffect.Techniques["DefaultTechnique"];
            // The glitchable tile effect starts in its corruption technique, not the default one
            // that the others use.
            mGlitchableTileEffect.CurrentTechnique = mGlitchableTileEffect.Techniques["CorruptionTechnique"];
            mCreatureEffect.CurrentTechnique = mCreatureEffect.Techniques["DefaultTechnique"];
            mGridEffect.CurrentTechnique = mGridEffect.Techniques["DefaultTechnique"];
            mGlitchBombEffect.CurrentTechnique = mGlitchBombEffect.Techniques["DefaultTechnique"];
            mDistortionEffect.CurrentTechnique = mDistortionEffect.Techniques["DistortionTechnique"];
            mItemEffect.CurrentTechnique = mItemEffect.Techniques["DefaultTechnique"];
            mLaserEffect.CurrentTechnique = mLaserEffect.Techniques["DefaultTechnique"];
            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];

            //
            // Set default parameters
            //
            THGraphics.SetEffectParameter(mTraceEffect, "gGamma", 1.0f);
            THGraphics.SetEffectParameter(mTraceEffect, "StaticTexture", staticTexture);
            THGraphics.SetEffectParameter(mTraceEffect, "StaticSize", new Vector2(staticWidth, staticHeight));
            THGraphics.SetEffectParameter(mTraceEffect, "CellularAutomataSize", new Vector2(mCellularAutomataRenderer.GetWidth(), mCellularAutomataRenderer.GetHeight()));

            THGraphics.SetEffectParameter(mCreatureEffect, "StaticTexture", staticTexture);
            THGraphics.SetEffectParameter(mCreatureEffect, "StaticSize", new Vector2(staticWidth, staticHeight));
            THGraphics.SetEffectParameter(mCreatureEffect, "CellularAutomataSize", new Vector2(THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y));

            THGraphics.SetEffectParameter(mGridEffect, "CellularAutomataSize", new Vector2(THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y));
            THGraphics.SetEffectParameter(mGridEffect, "Intensity", 1.0f);

            THGraphics.SetEffectParameter(mGlitchBombEffect, "CellularAutomataSize", new Vector2(THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y));
            THGraphics.SetEffectParameter(mGlitchBombEffect, "Intensity", 1.0f);

            THGraphics.SetEffectParameter(mGlitchableTileEffect, "CellularAutomataSize", new Vector2(THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y));
            THGraphics.SetEffectParameter(mGlitchableTileEffect, "StaticTexture", staticTexture);
            THGraphics.SetEffectParameter(mGlitchableTileEffect, "StaticSize", new Vector2(staticWidth, staticHeight));

            THGraphics.SetEffectParameter(THGame.mGame.GetBackgroundEffect(), "CellularAutomataSize", new Vector2(mCellularAutomataRenderer.GetWidth(), mCellularAutomataRenderer.GetHeight()));

            // Starts as the gray texture, matching the gray that Draw clears the distortion buffer
            // to; Draw swaps in the distortion buffer each frame when graphics detail is above
            // zero.
            THGraphics.SetEffectParameter(mDistortionEffect, "DistortionTexture", THGame.mGraphics.GetGrayTexture());

            // Create the pasword manager
            mPasswordManager = new THPasswordManager();

            // 
            // Create glitch factory
            // 
            mGlitchFactory = new THGlitchFactory(mContent, @"Content/XML/Glitches.XML");

            // 
            // Create creature factory
            // 
            mCreatureFactory = new THCreatureFactory(@"Content/XML/Creatures.XML");

            // 
            // Create effects manager
            // 
            mEffectsManager = new THEffectsManager(mContent);

            // 
            // Create weapon factory
            // 
            mWeaponFactory = new THWeaponFactory(mContent, @"Content/XML/Weapons.XML");

            //
            // Create camera
            // 
            mCamera = new THCamera();

            //
            // Set up initial area/room
            // 
            LoadArea(null, THGame.mGame.GetCurrentSave().mSaveArea, THGame.mGame.GetCurrentSave().mSaveRoom);

            //
            // Create the heads-up display
            //
            mHUD = new THHUD(mContent, THGame.mGame.GetCurrentSave());
            // The HUD must exist before SetHero below, because SetHero calls UpdateSelectedItems
            // on it.
            mHUD.UpdateSelectedItems();

            //
            // Create Player
            // 
            RectangleF saveStationBounds = mCurrentRoom.GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect();
            // The heroes spawn at the bottom center of the save station's bounding rectangle, so
            // the saved room must contain a save station.
            Vector2 playerPosition = saveStationBounds.GetBottomCenter();
            mTrace = new THTrace(mContent, playerPosition, THGame.mGame.GetCurrentSave());
            mTrace.SetPosition(playerPosition);

            // LoadArea above was called with a null hero, so each hero records the saved room and
            // area itself.
            mTrace.RecordCurrentRoom(THGame.mGame.GetCurrentSave().mSaveRoom, THGame.mGame.GetCurrentSave().mSaveArea);

            //
            // Create Drone
            //

            mDrone = new THDrone(mContent, playerPosition, THGame.mGame.GetCurrentSave());
            mDrone.SetPosition(playerPosition);
            mDrone.RecordCurrentRoom(THGame.mGame.GetCurrentSave().mSaveRoom, THGame.mGame.GetCurrentSave().mSaveArea);


            //
            // Set initial hero
            //

            SetHero(mTrace);

            //
            // Set camera boundaries
            // 

            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

            // Notified only after the area, HUD and heroes exist.
            THGame.GetGameplay().GetPasswordManager().OnPasswordsChanged();

            //
            // Create overlay states
            //
            if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_WakeUp"))
            {
                // When the wake-up dialogue is already done, only the save-station load state is
                // queued.
                THGame.mGame.AddUIState(new THSaveStationLoadState(mTrace, null));
            }
            else
            {
                // Each state is built with the one that follows it as its last argument, so they
                // are created in reverse order: wake-up dialogue, then the load state, then the
                // intro, which is the only one added.
                var cutsceneState = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_WakeUp", mContent, null);
                var saveStationLoadState = new THSaveStationLoadState(mTrace, cutsceneState);
                var introCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_IntroCutscene", mContent, saveStationLoadState);

                THGame.mGame.AddUIState(introCutscene);
            }
        }

        /// <summary>
        /// Disposes the old targets, then recreates them at the current draw size; the post and
        /// distortion buffers are only recreated when graphics detail is above zero.
        /// </summary>
        public override void RebuildRenderTargets()
        {
            DisposeRenderTargets();

            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "DrawBuffer");
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
            {
                mPostBuffer1 = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "PostBuffer1");
                mDistortionBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "DistortionBuffer");
            }
        }

        /// <summary>
        /// Each buffer is checked for null because the post and distortion buffers exist only at
        /// higher graphics detail.
        /// </summary>
        internal void DisposeRenderTargets()
        {
            if (mDrawBuffer != null)
                mDrawBuffer.Dispose();

            if (mPostBuffer1 != null)
                mPostBuffer1.Dispose();

            if (mDistortionBuffer != null)
                mDistortionBuffer.Dispose();
        }

        /// <summary>
        /// Factories, the automata renderer and the render targets are released first, then the
        /// area, and then both rooms are deactivated and cleared.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();

            // Destroy factories
            mWeaponFactory.Shutdown();
            mEffectsManager.Shutdown();
            mCellularAutomataRenderer.Shutdown();

            // Destroy render targets
            DisposeRenderTargets();

            if (mCurrentArea != null)
                mCurrentArea.Shutdown();

            if (mCurrentRoom != null)
            {
                mCurrentRoom.Deactivate();
                mCurrentRoom = null;
            }

            if (mPreviousRoom != null)
            {
                mPreviousRoom.Deactivate();
                mPreviousRoom = null;
            }

            // Kill effects
            THGame.mGraphics.SetHallucinationEffectAmount(0, 0);
            THGame.mGraphics.SetCRTEffectAmount(0, 0);
            THGame.mGraphics.SetCRTEffectAdder(0);
            THGame.mGame.SetTimeStretch(1.0f);

            // Collection is forced after the area and rooms have been released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        //
        // Utility methods
        //

        public THAreaMap LoadAreaOnly(THHero hero, string areaName)
        {
            // Shuts down the current area and deactivates both rooms before building the new area
            // from Content/Areas/<areaName>.xml. Afterwards neither room is set, so a LoadRoom
            // call must follow before Update or Draw.
            THDebug.Print(THLogPriority.INFO, "Loading area " + areaName);

            if (mCurrentArea != null)
                mCurrentArea.Shutdown();

            if (mCurrentRoom != null)
            {
                mCurrentRoom.Deactivate();
                mCurrentRoom = null;
            }

            if (mPreviousRoom != null)
            {
                mPreviousRoom.Deactivate();
                mPreviousRoom = null;
            }

            mCurrentArea = new THAreaMap(mContent.ServiceProvider, "Content/Areas/" + areaName + ".xml");
            mCurrentTileMap = mCurrentArea.GetTileMap();

            // Automap data is added only for names the save lacks, so revisiting an area keeps its
            // existing entries; its secret areas get the same treatment.
            if (!THGame.mGame.GetCurrentSave().ContainsAutoMap(areaName))
                THGame.mGame.GetCurrentSave().AddAutoMap(mCurrentArea.CreateAutoMapData());

            foreach (THSecretArea sa in mCurrentArea.GetSecretAreas())
            {
                if (sa != null)
                {
                    if (!THGame.mGame.GetCurrentSave().ContainsAutoMap(sa.GetName()))
                        THGame.mGame.GetCurrentSave().AddAutoMap(sa.CreateAutoMapData());
                }
            }

            // The area's own automap becomes current even if a secret area was active before.
            THGame.mGame.GetCurrentSave().SetCurrentAutomap(areaName);
            THDebug.Print(THLogPriority.INFO, "Finished loading area " + areaName);

            return mCurrentArea;
        }

        /// <summary>
        /// LoadAreaOnly clears both rooms, so the LoadRoom call here starts with no previous room.
        /// </summary>
        public THRoom LoadArea(THHero hero, string areaName, string roomName)
        {
            LoadAreaOnly(hero, areaName);
            return LoadRoom(mCurrentArea, hero, roomName);
        }

        /// <summary>
        /// Only one room back is kept alive. Going A to B to A leaves A alive and reuses it,
        /// because the name check skips deactivating it; then going to C deactivates B, and A
        /// becomes the previous room.
        /// </summary>
        public THRoom LoadRoom(THAreaMap area, THHero hero, string newRoomName)
        {
            if (mPreviousRoom != null && mPreviousRoom.GetName() != newRoomName)
                mPreviousRoom.Deactivate();

            //
            // Prepare for new room
            //           
            mPreviousRoom = mCurrentRoom;

            // The room being left is paused fully, not deactivated, so it can resume if the player
            // returns.
            if (mPreviousRoom != null)
                mPreviousRoom.SetFullyPaused(true);

            area.SetCurrentRoom(newRoomName);
            mCurrentRoom = area.GetCurrentRoom();

            //
            // Finish preparing
            //
            if (hero != null)
                hero.RecordCurrentRoom(newRoomName, area.GetName());

            // A room is activated on its first entry; a room that is still active only has its
            // full pause lifted.
            if (!mCurrentRoom.GetActivated())
                mCurrentRoom.Activate();
            else
                mCurrentRoom.SetFullyPaused(false);

            mCurrentRoom.OnEnter();
            // The automata simulation is reset on every room entry.
            mCellularAutomataRenderer.ScheduleReset();

            // The hallucination effect is set from the save only when biodflux visions are on and
            // the current area is named "Area6"; in every other room it is cleared.
            if (THGame.mGame.GetCurrentSave().mBiofluxVisions && THGame.GetGameplay().GetCurrentArea().GetName() == "Area6")
                THGame.mGraphics.SetHallucinationEffectAmount(THGame.mGame.GetCurrentSave().mHallucinationAmount, 60f);
            else
                THGame.mGraphics.SetHallucinationEffectAmount(0, 0);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return mCurrentRoom;
        }

        /// <summary>
        /// A null area means leaving the secret area. That restores the area's tile map and automap
        /// and sets the base distortion chance to 0; entering one sets it to 0.05.
        /// </summary>
        internal void SetCurrentSecretArea(THSecretArea area)
        {
            mCurrentSecretArea = area;

            mCurrentArea.SetSecretAreaActive(area);

            if (area != null)
            {
                SetScreenDistortionChance(0.05f);
                mCurrentTileMap = area.GetTileMap();
                THGame.mGame.GetCurrentSave().SetCurrentAutomap(area.GetName());
            }
            else
            {
                SetScreenDistortionChance(0.0f);
                mCurrentTileMap = mCurrentArea.GetTileMap();
                THGame.mGame.GetCurrentSave().SetCurrentAutomap(mCurrentArea.GetName());
            }
        }

        public bool GetSecretAreaActive()
        {
            return mCurrentSecretArea != null;
        }

        public THSecretArea GetCurrentSecretArea()
        {
            return mCurrentSecretArea;
        }

        //
        // Getters
        //

        public THTileMap GetCurrentTileMap()
        {
            return mCurrentTileMap;
        }

        public THTrace GetTrace()
        {
            return mTrace;
        }

        public THDrone GetDrone()
        {
            return mDrone;
        }

        public THHero GetHero()
        {
            return mCurrentHero;
        }

        //
        // Setters
        // 

        internal void SetHero(THHero hero)
        {
            // The previous hero is deactivated first. The new hero must not be null, and the HUD
            // must already exist for its refresh.
            if (mCurrentHero != null)
                mCurrentHero.SetActiveHero(false);

            mCurrentHero = hero;
            hero.SetActiveHero(true);
            mHUD.UpdateSelectedItems();
        }

        public THAreaMap GetCurrentArea()
        {
            return mCurrentArea;
        }

        public THRoom GetCurrentRoom()
        {
            return mCurrentRoom;
        }

        public THCamera GetCamera()
        {
            return mCamera;
        }

        public ContentManager GetContent()
        {
            return mContent;
        }

        public THEffectsManager GetEffectsManager()
        {
            return mEffectsManager;
        }

        public THCreatureFactory GetCreatureFactory()
        {
            return mCreatureFactory;
        }

        public THGameStateManager GetStateManager()
        {
            return mStateManager;
        }

        public THGlitchFactory GetGlitchFactory()
        {
            return mGlitchFactory;
        }

        public THPasswordManager GetPasswordManager()
        {
            return mPasswordManager;
        }

        public THWeaponFactory GetWeaponFactory()
        {
            return mWeaponFactory;
        }

        public THHUD GetHUD()
        {
            return mHUD;
        }

        //
        // Effect Getters
        //
        public Effect GetLaserEffect()
        {
            return mLaserEffect;
        }

        public Effect GetItemEffect()
        {
            return mItemEffect;
        }

        public Effect GetCreatureEffect()
        {
            return mCreatureEffect;
        }

        public Effect GetGridEffect()
        {
            return mGridEffect;
        }

        public Effect GetGlitchBombEffect()
        {
            return mGlitchBombEffect;
        }

        public Effect GetTileEffect()
        {
            return mTileEffect;
        }

        public Effect GetDamageableTileEffect()
        {
            return mDamageableTileEffect;
        }

        public Effect GetGlitchableTileEffect()
        {
            return mGlitchableTileEffect;
        }

        public Effect GetTraceEffect()
        {
            return mTraceEffect;
        }

        /// <summary>
        /// After this call, Update returns false and GetNextState returns nextState.
        /// </summary>
        internal void ScheduleShutdown(THGameState nextState)
        {
            mNextState = nextState;
            mScheduleShutdown = true;
        }

        public Texture2D GetCrackedTileTexture()
        {
            return mCrackedTileTexture;
        }

        public Texture2D GetCellularAutomataTexture()
        {
            return mCellularAutomataRenderer.GetTexture();
        }

        public float GetScreenDistortionChance()
        {
            return mScreenDistortionChance;
        }

        internal void SetScreenDistortionChance(float chance)
        {
            mScreenDistortionChance = chance;
        }

        public float GetScreenDistortionChanceAdder()
        {
            return mScreenDistoritonChanceAdder;
        }

        internal void SetScreenDistortionChanceAdder(float chance)
        {
            mScreenDistoritonChanceAdder = chance;
        }

        //
        // Utility update methods
        //

        internal void UpdateScreenDistortion(float elapsedFrames)
        {
            // In a secret area the chance is quadrupled; for example, a base of 0.05 with no adder
            // gives 0.2 per call.
            float chance = mScreenDistortionChance + mScreenDistoritonChanceAdder;

            if (mCurrentSecretArea != null)
                chance *= 4.0f;

            // The random draw is checked before rep-- runs, and rep starts at 1, so the body runs
            // at most once per call. A second successful draw finds rep at 0 and stops the loop,
            // which makes the spawn probability equal to chance.
            for (int rep = 1; THGame.mGame.GetDateTimeRandom().NextDouble() <= chance && rep-- > 0; /* Nothing */)
            {
                // At graphics detail zero, the random draw still happens but nothing is spawned.
                if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                {
                    // Picks a random point inside the camera view: unit coordinates are scaled by
                    // the camera size and offset by its top-left corner.
                    Vector2 randomPos = new Vector2((float)THGame.mGame.GetDateTimeRandom().NextDouble(), (float)THGame.mGame.GetDateTimeRandom().NextDouble());
                    randomPos = randomPos * THGame.GetGameplay().GetCamera().GetSize();
                    randomPos += THGame.GetGameplay().GetCamera().GetTopLeft();
                    // Snaps each coordinate down to a multiple of 8; for example, 21.5 - 21.5 % 8
                    // = 21.5 - 5.5 = 16.
                    randomPos.X = randomPos.X - randomPos.X % 8;
                    randomPos.Y = randomPos.Y - randomPos.Y % 8;
                    THSpriteExplosion ex = THGame.GetGameplay().GetEffectsManager().StartExplosion("DistortionTiles", randomPos, null, null, THAllegiance.NONE);

                    // StartExplosion can return null, so the distortion scale is set only when an
                    // explosion was actually started.
                    if (ex != null)
                        ex.SetDistortionScale((float)THGame.mGame.GetDateTimeRandom().NextDouble());
                }
            }
        }

        //
        // Game loop
        //

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // Effective frames add up the elapsed frame time, while total frames counts Update
            // calls.
            THGame.mGame.GetCurrentSave().mEffectiveFrames = THGame.mGame.GetCurrentSave().mEffectiveFrames + elapsedFrames;
            THGame.mGame.GetCurrentSave().mTotalFrames++;

            // The nested state manager and the area keep updating even while gameplay is paused.
            mStateManager.Update(elapsedFrames, elapsedMusicFrames);
            mCurrentArea.Update(elapsedFrames, elapsedMusicFrames);

            // A gameplay pause freezes the room and heroes, and later the effects and distortion;
            // the camera, HUD and automata keep running.
            if (!THGame.mGame.GetGameplayPaused())
            {
                if ((!THGame.GetGameplay().GetHero().GetPaused()) && (THGame.mGame.GetCurrentSave().GetCheatValues().mPracticeMenus))
                    emuState.EmuHotkeys();

                mCurrentRoom.Update(elapsedFrames);
                // The trace is updated every unpaused frame, but the drone only while it is the
                // active hero.
                mTrace.Update(elapsedFrames);

                if (mDrone.GetIsActiveHero())
                {
                    mDrone.Update(elapsedFrames);
                }
            }

            mCamera.Update(elapsedFrames);

            if (!THGame.mGame.GetGameplayPaused())
            {
                mEffectsManager.Update(elapsedFrames);
                UpdateScreenDistortion(elapsedFrames);
            }

            mHUD.Update(elapsedFrames);
            mCellularAutomataRenderer.Update(elapsedFrames);
            // Returns false once ScheduleShutdown has been called.
            return !mScheduleShutdown;
        }

        //
        // Draw
        //
         
        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            // Clears all 16 texture slots, so no buffer from the previous frame is still bound as
            // a texture when it is set as a render target below.
            for (int i = 0; i < 16; i++)
                mDeviceManager.GraphicsDevice.Textures[i] = null;

            // The automata texture is drawn first, because the shader parameters below read it.
            mCellularAutomataRenderer.Draw(spriteBatch);

            if (mCurrentRoom.GetBackgroundSet() != null)
                mCurrentRoom.GetBackgroundSet().DrawCellularAutomata(spriteBatch);

            //
            // Set dependant shader parameters
            //
            THGraphics.SetEffectParameter(mGridEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
            // The grid, glitchable tile and creature effects use a cell size of 4; the glitch bomb
            // clone uses 8.
            THGraphics.SetEffectParameter(mGridEffect, "GridCellSize", 4.0f);

            THGraphics.SetEffectParameter(mGlitchBombEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
            THGraphics.SetEffectParameter(mGlitchBombEffect, "GridCellSize", 8.0f);

            THGraphics.SetEffectParameter(mGlitchableTileEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
            THGraphics.SetEffectParameter(mGlitchableTileEffect, "GridCellSize", 4.0f);
            THGraphics.SetEffectParameter(mGlitchableTileEffect, "PulseValue", THGame.mGame.mAudio.GetPulseValue(4.0f, 1.0f, 0.0f));

            THGraphics.SetEffectParameter(mCreatureEffect, "StaticOffset", THGame.mGraphics.GetStaticTextureOffset());
            THGraphics.SetEffectParameter(mCreatureEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
            THGraphics.SetEffectParameter(mCreatureEffect, "GridCellSize", 4.0f);
            THGraphics.SetEffectParameter(mCreatureEffect, "PulseValue", THGame.mGame.mAudio.GetPulseValue(4.0f, 1.0f, 0.0f));

            // Covers the full draw area and is used as the destination of the distortion post
            // pass.
            Rectangle drawRect = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

            // The tile set is drawn before the draw buffer is bound.
            mCurrentArea.DrawTileSet(spriteBatch);

            //
            // Do actual drawing
            //

            THGame.mGraphics.SetRenderTarget(mDrawBuffer);
            mDeviceManager.GraphicsDevice.Clear(Color.Black);      
            
            mCurrentRoom.DrawBackgroundLayers(spriteBatch, mCamera, THRenderLayer.BACK);
            mCurrentRoom.DrawCreaturesBack(spriteBatch, mCamera);
            mCurrentArea.DrawBackLayer(spriteBatch, mCamera);
            mCurrentRoom.DrawGameObjects(spriteBatch, mCamera);

            // Back and front effects are both drawn with the tinted additive technique of the
            // sprite effect.
            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
            mEffectsManager.Draw(spriteBatch, mCamera, THRenderLayer.BACK);

            mCurrentArea.DrawPreFrontalLayer(spriteBatch, mCamera);
           
            mTrace.Draw(spriteBatch, mCamera, mTraceEffect);

            if (mDrone.GetIsActiveHero())
            {
                mDrone.Draw(spriteBatch, mCamera, mTraceEffect);
            }

            mCurrentRoom.DrawCreaturesFront(spriteBatch, mCamera);
            mCurrentArea.DrawFrontLayer(spriteBatch, mCamera);

            if (mCurrentHero.GetCurrentWeapon() != null)
                mCurrentHero.GetCurrentWeapon().DrawFront(spriteBatch, mCamera);

            if (mCurrentHero.GetCurrentTool() != null)
                mCurrentHero.GetCurrentTool().DrawFront(spriteBatch, mCamera);

            mCurrentRoom.DrawConsumables(spriteBatch, mCamera);

            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
            mEffectsManager.Draw(spriteBatch, mCamera, THRenderLayer.FRONT);

            mCurrentRoom.DrawBackgroundLayers(spriteBatch, mCamera, THRenderLayer.FRONT);

            if (mCurrentHero.mCurrentState != null)
                mCurrentHero.mCurrentState.DebugDraw(spriteBatch, mCamera);

            // Nested states are drawn into the draw buffer on top of the room.
            mStateManager.Draw(spriteBatch);

            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
            {
                //
                // Draw distortion map
                //
                THGame.mGraphics.SetRenderTarget(mDistortionBuffer);
                // Distortions are drawn onto a gray background with the distortion technique, and
                // then the sprite effect is restored to its default technique.
                mDeviceManager.GraphicsDevice.Clear(Color.Gray);
                THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DistortionTechnique"];
                mEffectsManager.DrawDistortions(spriteBatch, mCamera);
                THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DefaultTechnique"];

                //
                // Draw distorted buffer
                //
                THGame.mGraphics.SetRenderTarget(mPostBuffer1);
                THGraphics.SetEffectParameter(mDistortionEffect, "DistortionTexture", mDistortionBuffer);
                // Samples the draw buffer through the distortion map into the post buffer with
                // point clamp sampling; that post buffer then becomes the returned frame.
                THGame.mGraphics.DrawPost(mPostBuffer1, drawRect, mDrawBuffer, mDistortionEffect, "DistortionTechnique", SamplerState.PointClamp);         
                return mPostBuffer1;
            }
            else
            {
                return mDrawBuffer;
            }
        }

        /// <summary>
        /// The HUD is drawn separately and never goes into the buffer that Draw returns.
        /// </summary>
        public override void DrawHUD(SpriteBatch spriteBatch)
        {
            mHUD.Draw(spriteBatch);
        }

        internal void DrawDebugBuffers(SpriteBatch spriteBatch, Rectangle dst)
        {
        }
    }
}
