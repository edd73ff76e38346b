/*
 * Drives the main gameplay. It owns the shaders, render targets, factories, current area, room and
 * tile map, the two heroes (Trace and Drone), camera, HUD and a nested state manager. Initialize
 * registers itself as THGame.mPrimaryState, loads and configures effects, loads the saved area and
 * room, and places both heroes at that room's save station before queuing a UI state. Each Update
 * advances nested states, world, heroes, effects and HUD, and returns false once ScheduleShutdown
 * has been called. Draw renders the world into mDrawBuffer and, on higher graphics detail, runs a
 * distortion pass into mPostBuffer1, returning whichever buffer holds the finished frame.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace WelveRex
{
	class THGameplayState : THGameState
	{
		/// <summary>
		/// States pushed here are updated inside Update and drawn into mDrawBuffer after the world,
		/// before the distortion pass.
		/// </summary>
		THGameStateManager mStateManager;

		GraphicsDeviceManager mDeviceManager;
		ContentManager mContent;
	
		/// <summary>
		/// Always created by RebuildRenderTargets, and it receives every world draw.
		/// </summary>
		RenderTarget2D mDrawBuffer;
		/// <summary>
		/// Together with mDistortionBuffer, created only when the graphics detail setting is above
		/// 0.
		/// </summary>
		RenderTarget2D mPostBuffer1;
		RenderTarget2D mDistortionBuffer;

		Texture2D mCrackedTileTexture;

		THCellularAutomataRenderer mCellularAutomataRenderer;

		Effect mTraceEffect;
		Effect mTileEffect;
		Effect mDamageableTileEffect;
		Effect mGlitchableTileEffect;
		Effect mCreatureEffect;
		Effect mGridEffect;
		/// <summary>
		/// A clone of mGridEffect, so it can carry its own per-frame parameters (grid cell size 8
		/// instead of 4).
		/// </summary>
		Effect mGlitchBombEffect;
		Effect mDistortionEffect;
		Effect mItemEffect;
		Effect mLaserEffect;

		THWeaponFactory mWeaponFactory;
		THEffectsManager mEffectsManager;
		THCreatureFactory mCreatureFactory;
		THGlitchFactory mGlitchFactory;
		THPasswordManager mPasswordManager;

		/// <summary>
		/// Points at the area's tile map, or at the active secret area's tile map while one is set.
		/// </summary>
		public THTileMap mCurrentTileMap;
		THAreaMap mCurrentArea;
		THSecretArea mCurrentSecretArea;
		/// <summary>
		/// The room left on the last LoadRoom. It stays activated but fully paused until a room
		/// with a different name is loaded.
		/// </summary>
		THRoom mPreviousRoom;
		THRoom mCurrentRoom;

		public THCamera mCamera;
		public THHUD mHUD;

		THTrace mTrace;
		THDrone mDrone;

		/// <summary>
		/// Either mTrace or mDrone, switched through SetHero.
		/// </summary>
		THHero mCurrentHero;

		/// <summary>
		/// Set by ScheduleShutdown; Update returns its negation.
		/// </summary>
		bool mScheduleShutdown;

		/// <summary>
		/// Per-frame probability of spawning a distortion effect. It is set to 0.05 inside a secret
		/// area and 0 outside.
		/// </summary>
		float mScreenDistortionChance;
		/// <summary>
		/// Added to mScreenDistortionChance before the secret-area multiplier is applied.
		/// </summary>
		float mScreenDistoritonChanceAdder;

		public THGameplayState(GraphicsDeviceManager deviceManager, ContentManager content)
		{
			mDeviceManager = deviceManager;
			mContent = content;
			mStateManager = new THGameStateManager();
		}

		public override void Initialize()
		{
			// Registered before anything else so code reached from the calls below can find this
			// state through THGame.
			THGame.mPrimaryState = this;

			SetPaused(false);
			// Render targets must exist before the first Draw; RebuildRenderTargets also disposes
			// any old ones.
			RebuildRenderTargets();

			float gamma = 1.0f / 11.0f;
			float d = 0.5f;
			mCellularAutomataRenderer = new THCellularAutomataRenderer(mDeviceManager, mContent, THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y, gamma, d);

			Texture2D staticTexture = THGame.mGraphics.GetStaticTexture();
			int staticWidth = THGame.mGraphics.GetStaticTexture().Width;
			int staticHeight = THGame.mGraphics.GetStaticTexture().Height;

			mCrackedTileTexture = mContent.Load<Texture2D>("Art/TileSets/CrackedTiles");

			mTraceEffect = THGame.mGraphics.CreateShader("Shaders/THTraceShader");
			mTileEffect = THGame.mGraphics.CreateShader("Shaders/THTileShader");
			mDamageableTileEffect = THGame.mGraphics.CreateShader("Shaders/THDamageableTileShader");
			mGlitchableTileEffect = THGame.mGraphics.CreateShader("Shaders/THGlitchableTileShader");
			mCreatureEffect = THGame.mGraphics.CreateShader("Shaders/THCreatureShader");
			mGridEffect = THGame.mGraphics.CreateShader("Shaders/THRandomizedGridShader");
			// Cloned rather than loaded again, so the glitch bomb shares the grid shader but can
			// hold different parameter values.
			mGlitchBombEffect = mGridEffect.Clone();
			mDistortionEffect = THGame.mGraphics.CreateShader("Shaders/THDistortionShader");
			mItemEffect = THGame.mGraphics.CreateShader("Shaders/THItemShader");
			mLaserEffect = THGame.mGraphics.CreateShader("Shaders/THLaserShader");

			// Every effect uses DefaultTechnique except the glitchable tiles (CorruptionTechnique)
			// and distortion (DistortionTechnique).
			mTraceEffect.CurrentTechnique = mTraceEffect.Techniques["DefaultTechnique"];
			mTileEffect.CurrentTechnique = mTileEffect.Techniques["DefaultTechnique"];
			mDamageableTileEffect.CurrentTechnique = mDamageableTileEffect.Techniques["DefaultTechnique"];
			mGlitchableTileEffect.CurrentTechnique = mGlitchableTileEffect.Techniques["CorruptionTechnique"];
			mCreatureEffect.CurrentTechnique = mCreatureEffect.Techniques["DefaultTechnique"];
			mGridEffect.CurrentTechnique = mGridEffect.Techniques["DefaultTechnique"];
			mGlitchBombEffect.CurrentTechnique = mGlitchBombEffect.Techniques["DefaultTechnique"];
			mDistortionEffect.CurrentTechnique = mDistortionEffect.Techniques["DistortionTechnique"];
			mItemEffect.CurrentTechnique = mItemEffect.Techniques["DefaultTechnique"];
			mLaserEffect.CurrentTechnique = mLaserEffect.Techniques["DefaultTechnique"];
			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];

			// Parameters that stay fixed for the life of the state are set once here; Draw sets
			// the per-frame ones such as the cellular automata texture and pulse value.
			THGraphics.SetEffectParameter(mTraceEffect, "gGamma", 1f);
			THGraphics.SetEffectParameter(mTraceEffect, "StaticTexture", staticTexture);
			THGraphics.SetEffectParameter(mTraceEffect, "StaticSize", new Vector2((float)staticWidth, (float)staticHeight));
			THGraphics.SetEffectParameter(mTraceEffect, "CellularAutomataSize", new Vector2((float)mCellularAutomataRenderer.GetWidth(), (float)mCellularAutomataRenderer.GetHeight()));
			THGraphics.SetEffectParameter(mCreatureEffect, "StaticTexture", staticTexture);
			THGraphics.SetEffectParameter(mCreatureEffect, "StaticSize", new Vector2((float)staticWidth, (float)staticHeight));
			THGraphics.SetEffectParameter(mCreatureEffect, "CellularAutomataSize", new Vector2((float)THGame.mGraphics.GetCellularAutomataDimensions().X, (float)THGame.mGraphics.GetCellularAutomataDimensions().Y));
			THGraphics.SetEffectParameter(mGridEffect, "CellularAutomataSize", new Vector2((float)THGame.mGraphics.GetCellularAutomataDimensions().X, (float)THGame.mGraphics.GetCellularAutomataDimensions().Y));
			THGraphics.SetEffectParameter(mGlitchBombEffect, "CellularAutomataSize", new Vector2((float)THGame.mGraphics.GetCellularAutomataDimensions().X, (float)THGame.mGraphics.GetCellularAutomataDimensions().Y));
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "CellularAutomataSize", new Vector2((float)THGame.mGraphics.GetCellularAutomataDimensions().X, (float)THGame.mGraphics.GetCellularAutomataDimensions().Y));
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "StaticTexture", staticTexture);
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "StaticSize", new Vector2((float)staticWidth, (float)staticHeight));
			THGraphics.SetEffectParameter(THGame.mGame.GetBackgroundEffect(), "CellularAutomataSize", new Vector2((float)mCellularAutomataRenderer.GetWidth(), (float)mCellularAutomataRenderer.GetHeight()));
			THGraphics.SetEffectParameter(mDistortionEffect, "DistortionTexture", THGame.mGraphics.GetGrayTexture());

			mPasswordManager = new THPasswordManager();
			mGlitchFactory = new THGlitchFactory(mContent, "Content/XML/Glitches.XML");
			mCreatureFactory = new THCreatureFactory("Content/XML/Creatures.XML");
			mEffectsManager = new THEffectsManager(mContent);
			mWeaponFactory = new THWeaponFactory(mContent, "Content/XML/Weapons.XML");
			mCamera = new THCamera();

			// Called with a null hero because Trace and Drone do not exist yet. They record the
			// room themselves below.
			LoadArea(null, THGame.mGame.GetCurrentSave().mSaveArea, THGame.mGame.GetCurrentSave().mSaveRoom);
			// The HUD must exist before SetHero further down, because SetHero calls
			// mHUD.UpdateSelectedItems.
			mHUD = new THHUD(mContent, THGame.mGame.GetCurrentSave());
			mHUD.UpdateSelectedItems();

			// The saved room is expected to contain a save station, since its bounds are used
			// without a null check.
			THSaveStation saveStation = mCurrentRoom.GetSaveStation();
			RectangleF saveBounds = saveStation.GetWorldCollisionBounds().CreateBoundingRect();
			// Both heroes start at the bottom centre of the save station's collision bounds.
			Vector2 startPos = saveBounds.GetBottomCenter();

			mTrace = new THTrace(mContent, startPos, THGame.mGame.GetCurrentSave());
			mTrace.SetPosition(startPos);
			mTrace.RecordCurrentRoom(THGame.mGame.GetCurrentSave().mSaveRoom, THGame.mGame.GetCurrentSave().mSaveArea);

			mDrone = new THDrone(mContent, startPos, THGame.mGame.GetCurrentSave());
			mDrone.SetPosition(startPos);
			mDrone.RecordCurrentRoom(THGame.mGame.GetCurrentSave().mSaveRoom, THGame.mGame.GetCurrentSave().mSaveArea);

			// Trace starts as the active hero; the Drone is only updated and drawn while it is the
			// active hero.
			SetHero(mTrace);

			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

			THGame.GetGameplay().GetPasswordManager().OnPasswordsChanged();

			// A save where the wake-up dialogue is completed goes straight to the save-station
			// load state. Otherwise the intro cutscene is queued instead.
			if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_WakeUp"))
			{
				THSaveStationLoadState load = new THSaveStationLoadState(mTrace, null);
				THGame.mGame.AddUIState(load);
			}
			else
			{
				// The chain is built back to front: wakeUp is handed to the load state, which is
				// handed to the intro, and only the intro is queued.
				THCutsceneState wakeUp = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_WakeUp", mContent, null);
				THSaveStationLoadState load = new THSaveStationLoadState(mTrace, wakeUp);
				THCutsceneState intro = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_IntroCutscene", mContent, load);
				THGame.mGame.AddUIState(intro);
			}
		}

		/// <summary>
		/// All draw targets match the current draw width and height. At detail 0 only mDrawBuffer
		/// is made, and Draw then returns it directly.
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
		/// Releases the factories, renderer and render targets, shuts down the area and deactivates
		/// both rooms. It also resets the global hallucination, CRT and time-stretch effects so
		/// they do not carry into the next state, then forces a collection.
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();

			mWeaponFactory.Shutdown();
			mEffectsManager.Shutdown();
			mCellularAutomataRenderer.Shutdown();
			DisposeRenderTargets();

			if (mCurrentArea != null)
			{
				mCurrentArea.Shutdown();
			}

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

			THGame.mGraphics.SetHallucinationEffectAmount(0, 0);
			THGame.mGraphics.SetCRTEffectAmount(0, 0);
			THGame.mGraphics.SetCRTEffectAdder(0);
			THGame.mGame.SetTimeStretch(1.0f);

			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Shuts down the current area and deactivates both rooms, leaving mCurrentRoom null.
		/// Callers must follow with LoadRoom before Update or Draw, which dereference the room. The
		/// area is read from "Content/Areas/&lt;areaName&gt;.xml".
		/// </summary>
		public THAreaMap LoadAreaOnly(THHero hero, String areaName)
		{
			THDebug.Print(THLogPriority.INFO, "Loading area " + areaName);

			if (mCurrentArea != null)
			{
				mCurrentArea.Shutdown();
			}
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

			// Automap data is added only the first time an area or secret area is seen, so
			// revisiting keeps the saved exploration.
			if (!THGame.mGame.GetCurrentSave().ContainsAutoMap(areaName))
			{
				THGame.mGame.GetCurrentSave().AddAutoMap(mCurrentArea.CreateAutoMapData());
			}

			foreach (THSecretArea area in mCurrentArea.GetSecretAreas())
			{
				if (area != null && !THGame.mGame.GetCurrentSave().ContainsAutoMap(area.GetName()))
				{
					THGame.mGame.GetCurrentSave().AddAutoMap(area.CreateAutoMapData());
				}
			}

			THGame.mGame.GetCurrentSave().SetCurrentAutomap(areaName);

			THDebug.Print(THLogPriority.INFO, "Finished loading area " + areaName);
			return mCurrentArea;
		}

		public THRoom LoadArea(THHero hero, String areaName, String roomName)
		{
			LoadAreaOnly(hero, areaName);
			return LoadRoom(mCurrentArea, hero, roomName);
		}

		/// <summary>
		/// Switches rooms within an area. The old current room becomes mPreviousRoom and is paused,
		/// not deactivated. For example, going A to B to A: on the second entry to A, the previous
		/// room A matches the new name and is left active. B becomes the paused previous room, and
		/// A, already activated, is simply unpaused.
		/// </summary>
		public THRoom LoadRoom(THAreaMap area, THHero hero, String newRoomName)
		{
			if (mPreviousRoom != null && mPreviousRoom.GetName() != newRoomName)
			{
				mPreviousRoom.Deactivate();
			}
			mPreviousRoom = mCurrentRoom;
			if (mPreviousRoom != null)
			{
				mPreviousRoom.SetFullyPaused(true);
			}
			area.SetCurrentRoom(newRoomName);

			mCurrentRoom = area.GetCurrentRoom();

			if (hero != null)
			{
				hero.RecordCurrentRoom(newRoomName, area.GetName());
			}

			if (!mCurrentRoom.GetActivated())
			{
				mCurrentRoom.Activate();
			}
			else
			{
				mCurrentRoom.SetFullyPaused(false);
			}

			mCurrentRoom.OnEnter();

			// Each room entry restarts the cellular automata and reapplies the hallucination
			// setting from the save.
			mCellularAutomataRenderer.ScheduleReset();
			if (THGame.mGame.GetCurrentSave().mBiofluxVisions)
			{
				THGame.mGraphics.SetHallucinationEffectAmount(THGame.mGame.GetCurrentSave().mHallucinationAmount, 60);
			}
			else
			{
				THGame.mGraphics.SetHallucinationEffectAmount(0, 0);
			}

			GC.Collect();
			GC.WaitForPendingFinalizers();

			return mCurrentRoom;
		}

		/// <summary>
		/// A null area returns to the main area. The tile map and automap then switch back to the
		/// area's own and the distortion chance drops to 0.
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
				SetScreenDistortionChance(0);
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

		/// <summary>
		/// The hero must be non-null, and mHUD must already exist.
		/// </summary>
		internal void SetHero(THHero hero)
		{
			if (mCurrentHero != null)
			{
				mCurrentHero.SetActiveHero(false);
			}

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
		/// Stores the next state in the inherited mNextState. Update returns false from the next
		/// call on, so the THGameStateManager shuts this state down and starts its next state.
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

		/// <summary>
		/// Spawns at most one distortion sprite per call: numSources-- lets the loop body run once,
		/// then 0 &gt; 0 ends it. Chance is (base + adder), multiplied by 4 in a secret area. For
		/// example, (0.05 + 0) * 4 gives 0.2.
		/// </summary>
		internal void UpdateScreenDistortion(float elapsedFrames)
		{
			float chance = mScreenDistortionChance + mScreenDistoritonChanceAdder;
			if (mCurrentSecretArea != null)
			{
				chance *= 4;
			}
			
			int numSources = 1;
			while (THGame.mGame.GetDateTimeRandom().NextDouble() <= chance && numSources-- > 0)
			{
				// A random point inside the camera view, in world coordinates.
				Vector2 pos = new Vector2((float)THGame.mGame.GetDateTimeRandom().NextDouble(), (float)THGame.mGame.GetDateTimeRandom().NextDouble());
				pos *= THGame.GetGameplay().GetCamera().GetSize();
				pos += THGame.GetGameplay().GetCamera().GetTopLeft();
				// Snaps down to a multiple of 8, so 133.7 becomes 128. C# remainder keeps the
				// sign, so negative values snap toward zero.
				pos.X -= pos.X % 8;
				pos.Y -= pos.Y % 8;

				// Works on a copy of the "DistortionTiles" data. Time stretch and distortion scale
				// are multiplied by a value in [0, 1). Each start-scale axis is multiplied by an
				// integer from 1 to 4, and end scale equals start scale so the sprite does not
				// resize.
				THSpriteExplosionData data = new THSpriteExplosionData(THGame.GetGameplay().GetEffectsManager().GetSpriteExplosionData("DistortionTiles"));
				data.mTimeStretch *= (float)THGame.mGame.GetDateTimeRandom().NextDouble();
				data.mDistortionScale *= (float)THGame.mGame.GetDateTimeRandom().NextDouble();
				data.mStartScale.X *= THGame.mGame.GetDateTimeRandom().Next(1, 5);
				data.mStartScale.Y *= THGame.mGame.GetDateTimeRandom().Next(1, 5);
				data.mEndScale = data.mStartScale;

				THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(data, pos, null, null, THAllegiance.NONE);
			}
		}

		//=======================================================================================
		//UPDATE
		//=======================================================================================
		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// mEffectiveFrames accumulates scaled elapsed frames, while mTotalFrames counts Update
			// calls.
			THGame.mGame.GetCurrentSave().mEffectiveFrames += elapsedFrames;
			THGame.mGame.GetCurrentSave().mTotalFrames += 1;

			// Nested states, the area, camera, HUD and cellular automata advance even while
			// gameplay is paused. The room, heroes, effects and screen distortion do not.
			mStateManager.Update(elapsedFrames, elapsedMusicFrames);
			mCurrentArea.Update(elapsedFrames, elapsedMusicFrames);

			if (!THGame.mGame.GetGameplayPaused())
			{
				mCurrentRoom.Update(elapsedFrames);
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
			
			// Returns false once ScheduleShutdown has run, which makes the owning manager remove
			// this state.
			return !mScheduleShutdown;
		}

		//=======================================================================================
		//DRAW
		//=======================================================================================
		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// Unbinds texture slots 0 to 15 so no render target from the last frame is still bound
			// as a texture when it is set as a target below.
			for (int i = 0; i < 16; i ++)
			{
				mDeviceManager.GraphicsDevice.Textures[i] = null;
			}

			//---------------------------------------------------------------------------------------
			mCellularAutomataRenderer.Draw(spriteBatch);
			// The cellular automata passes run before mDrawBuffer is bound, so their textures are
			// ready for the per-frame shader parameters set next.
			if (mCurrentRoom.GetBackgroundSet() != null)
			{
				mCurrentRoom.GetBackgroundSet().DrawCellularAutomata(spriteBatch);
			}

			THGraphics.SetEffectParameter(mGridEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
			// The grid and glitchable tiles sample the automata at cell size 4, and the glitch
			// bomb at 8.
			THGraphics.SetEffectParameter(mGridEffect, "GridCellSize", 4.0f);
			THGraphics.SetEffectParameter(mGlitchBombEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
			THGraphics.SetEffectParameter(mGlitchBombEffect, "GridCellSize", 8.0f);
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "GridCellSize", 4.0f);
			THGraphics.SetEffectParameter(mGlitchableTileEffect, "PulseValue", THGame.mGame.mAudio.GetPulseValue(4.0f));
			THGraphics.SetEffectParameter(mCreatureEffect, "StaticOffset", THGame.mGraphics.GetStaticTextureOffset());
			THGraphics.SetEffectParameter(mCreatureEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
			THGraphics.SetEffectParameter(mCreatureEffect, "GridCellSize", 4.0f);
			THGraphics.SetEffectParameter(mCreatureEffect, "PulseValue", THGame.mGame.mAudio.GetPulseValue(4.0f));
			Rectangle gameRect = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

			//Get TileSet
			mCurrentArea.DrawTileSet(spriteBatch);

			//Start Main Buffer draw
			THGame.mGraphics.SetRenderTarget(mDrawBuffer);
			// World layers are drawn back to front from here: background, back creatures, area
			// back layer, objects, back effects, heroes, front creatures, front layer, weapon and
			// tool, consumables, front effects, foreground layers.
			mDeviceManager.GraphicsDevice.Clear(Color.Black);

			//draw back layer stuff
			mCurrentRoom.DrawBackgroundLayers(spriteBatch, mCamera, THRenderLayer.BACK);
			mCurrentRoom.DrawCreaturesBack(spriteBatch, mCamera);
			mCurrentArea.DrawBackLayer(spriteBatch, mCamera);

			//Draw game objects that need shaders
			mCurrentRoom.DrawGameObjects(spriteBatch, mCamera);

			// The shared sprite effect is switched to its tinted additive technique just before
			// each effects-manager pass.
			THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
			mEffectsManager.Draw(spriteBatch, mCamera, THRenderLayer.BACK);

			//draw trace
			mCurrentArea.DrawPreFrontalLayer(spriteBatch, mCamera);
			mTrace.Draw(spriteBatch, mCamera, mTraceEffect);

			if (mDrone.GetIsActiveHero())
			{
				// The Drone is drawn with the trace effect, and only while it is the active hero.
				mDrone.Draw(spriteBatch, mCamera, mTraceEffect);
			}

			mCurrentRoom.DrawCreaturesFront(spriteBatch, mCamera);
			mCurrentArea.DrawFrontLayer(spriteBatch, mCamera);

			if (mCurrentHero.GetCurrentWeapon() != null)
			{
				mCurrentHero.GetCurrentWeapon().DrawFront(spriteBatch, mCamera);
			}

			if (mCurrentHero.GetCurrentTool() != null)
			{
				mCurrentHero.GetCurrentTool().DrawFront(spriteBatch, mCamera);
			}

			//draw foreground items
			mCurrentRoom.DrawConsumables(spriteBatch, mCamera);

			THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
			mEffectsManager.Draw(spriteBatch, mCamera, THRenderLayer.FRONT);
			mCurrentRoom.DrawBackgroundLayers(spriteBatch, mCamera, THRenderLayer.FRONT);

			if (mCurrentHero.mCurrentState != null)
			{
				mCurrentHero.mCurrentState.DebugDraw(spriteBatch, mCamera);
			}

			// Nested states draw last into mDrawBuffer, on top of the world and before any
			// distortion.
			mStateManager.Draw(spriteBatch);

			if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
			{
				//Draw distortion buffer
				THGame.mGraphics.SetRenderTarget(mDistortionBuffer);
		
				// The distortion buffer is cleared to gray, matching the gray texture bound to
				// DistortionTexture in Initialize, before distortion sprites are drawn into it.
				mDeviceManager.GraphicsDevice.Clear(Color.Gray);
			
				THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DistortionTechnique"];
				mEffectsManager.DrawDistortions(spriteBatch, mCamera);
				// Reset to DefaultTechnique so later users of the shared sprite effect do not
				// inherit the distortion technique.
				THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DefaultTechnique"];

				//combine buffers
				THGame.mGraphics.SetRenderTarget(mPostBuffer1);

				THGraphics.SetEffectParameter(mDistortionEffect, "DistortionTexture", mDistortionBuffer);
				// Combines mDrawBuffer with the distortion buffer into mPostBuffer1, using point
				// sampling with clamped addressing.
				THGame.mGraphics.DrawPost(mPostBuffer1, gameRect, mDrawBuffer, mDistortionEffect, "DistortionTechnique", SamplerState.PointClamp);

				return mPostBuffer1;
			}

			return mDrawBuffer;
		}

		//=======================================================================================
		// DRAW HUD
		//=======================================================================================
		public override void DrawHUD(SpriteBatch spriteBatch)
		{
			// The HUD is drawn separately from Draw, so it is not affected by the distortion pass.
			mHUD.Draw(spriteBatch);

			Rectangle gameRect = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			DrawDebugBuffers(spriteBatch, gameRect);
		}

		internal void DrawDebugBuffers(SpriteBatch spriteBatch, Rectangle dst)
		{
		}
	}
}
