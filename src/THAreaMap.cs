using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// One area: its THAreaMapData (Content/Areas/&lt;area&gt;.xml), the Tiled map
    /// Content/Art/TileMaps/&lt;mMainTileMapName&gt; with its tile set, its background sets,
    /// sprite tiles and door sprites, the rooms of the map's "Rooms" group and the secret areas
    /// generated behind its "SecretWorlds" entrances. It keeps the current room, takes heroes
    /// through doors and secret entrances and draws the tile layers. The area loads into its own
    /// ContentManager, which Shutdown unloads.
    /// </summary>
    class THAreaMap
    {
        /// <summary>
        /// Screens in the whole game, used for map completion until the save's areas give their
        /// own counts.
        /// </summary>
        public const int TOTAL_SCREEN_COUNT = 1000;

        /// <summary>
        /// A screen in pixels.
        /// </summary>
        protected const int SCREEN_WIDTH = 480;
        protected const int SCREEN_HEIGHT = 272;

        const string DOOR_SPRITE_SHEET = "Content/Art/Sprites/Packed/Doors.xml";
        const float SECRET_ENTRANCE_CRT_RANGE = 160.0f;
        const float SECRET_ENTRANCE_CRT_STRENGTH = 0.5f;

        public ContentManager mContent;
        protected THAreaMapData mAreaMapData;
        protected string mName;
        protected THTileMap mTileMap;
        protected Rectangle mBoundsTiles;
        protected bool mIsSecretArea;
        protected bool mSpriteTilesEnabled = true;
        protected List<THSpriteTile> mSpriteTiles = new List<THSpriteTile>();
        protected Dictionary<string, THSpriteTile> mSpriteTileDictionary = new Dictionary<string, THSpriteTile>();
        protected List<THMapObject> mSecretEntranceObjects = new List<THMapObject>();

        Dictionary<string, THBackgroundSet> mBackgroundSets = new Dictionary<string, THBackgroundSet>();
        THSpriteSheetData mDoorSpriteSheet;
        Texture2D mDoorTexture;
        RenderTarget2D mTileSetTarget;

        List<THRoom> mRooms = new List<THRoom>();
        THRoom mCurrentRoom;
        List<THDoor> mDoors = new List<THDoor>();
        List<THSecretWorldEntrance> mSecretWorldDoors = new List<THSecretWorldEntrance>();
        List<THSecretArea> mSecretAreas = new List<THSecretArea>();
        Dictionary<THMapObject, THSecretArea> mSecretAreasByEntrance = new Dictionary<THMapObject, THSecretArea>();
        THSecretArea mActiveSecretArea;

        float mBrightness = 1.0f;
        float mTileBrightness = 1.0f;
        float mBackgroundBrightness = 1.0f;
        float mSpriteTileBrightness = 1.0f;
        bool mSecretEntranceCRTEffectEnabled = true;

        /// <summary>
        /// For THSecretArea, which fills the members itself.
        /// </summary>
        public THAreaMap()
        {
        }

        public THAreaMap(IServiceProvider serviceProvider, string xmlFile)
        {
            mContent = new ContentManager(serviceProvider, "Content");
            mAreaMapData = (THAreaMapData)THXMLDataLoader.Deserialize(xmlFile, typeof(THAreaMapData));
            mName = mAreaMapData.mName;

            mTileMap = new THTileMap(mContent, "Content/Art/TileMaps/" + mAreaMapData.mMainTileMapName, null);
            mBoundsTiles = new Rectangle(0, 0, mTileMap.mWidthTiles, mTileMap.mHeightTiles);

            if (mAreaMapData.mSpriteTiles != null)
            {
                foreach (THSpriteTileData data in mAreaMapData.mSpriteTiles)
                {
                    THSpriteTile spriteTile = THSpriteTile.CreateSpriteTile(data, mContent, "Content/Art/Sprites/Packed/" + mAreaMapData.mSpriteTileSheet, null);
                    mSpriteTiles.Add(spriteTile);
                    mSpriteTileDictionary[data.mAnimationName] = spriteTile;
                }
            }

            if (!string.IsNullOrEmpty(mAreaMapData.mBackgroundXML))
            {
                THBackgroundXML backgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize(mAreaMapData.mBackgroundXML, typeof(THBackgroundXML));
                foreach (THBackgroundSetData setData in backgroundXML.mBackgroundSets)
                {
                    mBackgroundSets[setData.mName] = THBackgroundSet.Create(mContent, setData);
                }
            }

            mDoorSpriteSheet = (THSpriteSheetData)THXMLDataLoader.Deserialize(DOOR_SPRITE_SHEET, typeof(THSpriteSheetData));
            mDoorTexture = mContent.Load<Texture2D>("Art/Sprites/Packed/" + mDoorSpriteSheet.mSpriteData.mTextureName);

            Texture2D tileSetTexture = mTileMap.GetTileSet().GetTexture();
            mTileSetTarget = new RenderTarget2D(THGame.mGame.GraphicsDevice, tileSetTexture.Width, tileSetTexture.Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

            // The secret areas stamp their entrances into this map, so they come before the
            // rooms are built from it.
            THAreaSaveData areaSaveData = THGame.mGame.GetCurrentSave().GetAreaSaveData(mName);
            new THSecretAreaGenerator(this).Generate(areaSaveData != null ? areaSaveData.mSeed : 0);

            InitializeMapObjects();

            // The area's totals that the HUD, the map page and the tracker hold the save's
            // explored screens and items against: each automap screen its rooms cover, once, and
            // the items of its rooms, named as the randomizer places them. The save's areas may be
            // shared with other saves, so the items are filled afresh.
            HashSet<Point> screens = new HashSet<Point>();
            areaSaveData.mItems.Clear();
            foreach (THRoom room in mRooms)
            {
                Rectangle bounds = room.GetAutoMapBounds();
                for (int y = bounds.Top; y < bounds.Bottom; y++)
                    for (int x = bounds.Left; x < bounds.Right; x++)
                        screens.Add(new Point(x, y));
                foreach (THMapObject mapObject in mTileMap.GetObjectsInBounds("Objects", room.GetPixelBounds()))
                {
                    if (mapObject.mType == THMapObjectType.Item)
                        areaSaveData.mItems.Add(THGame.mGame.GetCurrentSave().mIsRandomizer ? THGame.mGame.GetCurrentSave().mItemRandom[mapObject.mName] : mapObject.mName);
                }
            }
            areaSaveData.mScreenCount = screens.Count;

            mTileMap.SetMasterTiles((THTileMapTile[])mTileMap.GetTiles().Clone());
        }

        /// <summary>
        /// Shares the other area's sprite tiles, backgrounds, door sprites and tile set target. The
        /// sprite tile lookup is copied, so rebuilding it leaves the other area's alone.
        /// </summary>
        protected void CopyMembersFrom(THAreaMap other)
        {
            mSpriteTiles = other.mSpriteTiles;
            mSpriteTileDictionary = new Dictionary<string, THSpriteTile>(other.mSpriteTileDictionary);
            mBackgroundSets = other.mBackgroundSets;
            mDoorSpriteSheet = other.mDoorSpriteSheet;
            mDoorTexture = other.mDoorTexture;
            mTileSetTarget = other.mTileSetTarget;
        }

        /// <summary>
        /// Builds a room per "Rooms" object, then the doors of the "Doors" group and the secret
        /// world entrances, each given to every room it overlaps.
        /// </summary>
        protected void InitializeMapObjects()
        {
            foreach (THMapObject roomObject in mTileMap.GetObjectGroup("Rooms").GetObjects())
            {
                mRooms.Add(new THRoom(this, roomObject));
            }

            THMapObjectGroup doorGroup = mTileMap.GetObjectGroup("Doors");
            if (doorGroup != null)
            {
                foreach (THMapObject doorObject in doorGroup.GetObjects())
                {
                    THDoor door = new THDoor(doorObject, mContent, mDoorSpriteSheet.mSpriteData, mDoorTexture);
                    mDoors.Add(door);
                    foreach (THRoom room in mRooms)
                    {
                        if (room.GetPixelBounds().Intersects(doorObject.ConstructBounds()))
                        {
                            door.AddRoom(room);
                            room.AddDoor(door);
                        }
                    }
                }
            }

            foreach (THMapObject entranceObject in mSecretEntranceObjects)
            {
                THSecretWorldEntrance entrance = new THSecretWorldEntrance(entranceObject);
                mSecretWorldDoors.Add(entrance);
                foreach (THRoom room in mRooms)
                {
                    if (room.GetPixelBounds().Intersects(entranceObject.ConstructBounds()))
                        room.AddSecretWorldEntrance(entrance);
                }
            }
        }

        //
        // Area and rooms
        //

        public string GetName()
        {
            return mName;
        }

        public THTileMap GetTileMap()
        {
            return mTileMap;
        }

        public THAreaMapData GetAreaMapData()
        {
            return mAreaMapData;
        }

        public ContentManager GetContent()
        {
            return mContent;
        }

        public bool GetIsSecretArea()
        {
            return mIsSecretArea;
        }

        public Rectangle GetPixelBounds()
        {
            return new Rectangle(mBoundsTiles.X * THTileSet.TILE_SIZE, mBoundsTiles.Y * THTileSet.TILE_SIZE, mBoundsTiles.Width * THTileSet.TILE_SIZE, mBoundsTiles.Height * THTileSet.TILE_SIZE);
        }

        public THRoom GetRoom(string name)
        {
            foreach (THRoom room in mRooms)
            {
                if (room.GetName() == name)
                    return room;
            }

            return null;
        }

        public THRoom GetCurrentRoom()
        {
            return mCurrentRoom;
        }

        /// <summary>
        /// The room the hero is leaving, which may belong to another area of this one's family,
        /// gets its exit hook first.
        /// </summary>
        internal void SetCurrentRoom(string name)
        {
            THRoom room = GetRoom(name);
            THRoom previousRoom = THGame.GetGameplay().GetCurrentRoom();
            if (previousRoom != null && previousRoom != room)
                previousRoom.OnExit();

            mCurrentRoom = room;
        }

        internal THBackgroundSet GetBackgroundSet(string name)
        {
            return mBackgroundSets[name];
        }

        //
        // Secret areas
        //

        public List<THSecretArea> GetSecretAreas()
        {
            return mSecretAreas;
        }

        public THSecretArea GetSecretArea(string name)
        {
            foreach (THSecretArea area in mSecretAreas)
            {
                if (area.GetName() == name)
                    return area;
            }

            return null;
        }

        public THSecretArea GetSecretArea(THSecretWorldEntrance entrance)
        {
            return mSecretAreasByEntrance[entrance.GetMapObject()];
        }

        /// <summary>
        /// entranceObject becomes one of this area's secret world entrances, leading to area.
        /// </summary>
        internal void AddSecretArea(THMapObject entranceObject, THSecretArea area)
        {
            mSecretAreas.Add(area);
            mSecretAreasByEntrance[entranceObject] = area;
            mSecretEntranceObjects.Add(entranceObject);
        }

        /// <summary>
        /// While a secret area is active, it is updated and drawn in this area's place.
        /// </summary>
        internal void SetSecretAreaActive(THSecretArea area)
        {
            mActiveSecretArea = area;
        }

        public List<THSecretWorldEntrance> GetSecretWorldDoors()
        {
            return mSecretWorldDoors;
        }

        /// <summary>
        /// Starts the secret world transition when the hero reaches an entrance of the current
        /// room; its DestinationDoor and DestinationRoom properties name the other end.
        /// </summary>
        internal bool EnteredSecretWorld(THHero hero)
        {
            foreach (THSecretWorldEntrance entrance in THGame.GetGameplay().GetCurrentRoom().GetSecretWorldEntranceList())
            {
                if (entrance.Entered(hero))
                {
                    THMapObject mapObject = entrance.GetMapObject();
                    THGame.mGame.AddUIState(new THSecretWorldTransition(entrance, mapObject.GetProperty("DestinationDoor"), mapObject.GetProperty("DestinationRoom"), hero));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The entrance wall is replaced by a glitch group (a "Glitches" object named glitchType
        /// over pixelBounds), for the room that holds it to build.
        /// </summary>
        internal void StampGlitch(Rectangle pixelBounds, string glitchType)
        {
            THMapObject glitchObject = new THMapObject();
            glitchObject.mType = THMapObjectType.GlitchableTile;
            glitchObject.mName = glitchType;
            glitchObject.mObjectData.mName = glitchType;
            glitchObject.mObjectData.mXPixels = pixelBounds.X;
            glitchObject.mObjectData.mYPixels = pixelBounds.Y;
            glitchObject.mObjectData.mWidthPixels = pixelBounds.Width;
            glitchObject.mObjectData.mHeightPixels = pixelBounds.Height;

            THMapObjectGroup group = mTileMap.GetObjectGroup("Glitches");
            if (group == null)
            {
                group = new THMapObjectGroup(new List<THMapObject>());
                mTileMap.AddObjectGroup("Glitches", group);
            }

            group.GetObjects().Add(glitchObject);
        }

        //
        // Doors
        //

        public List<THDoor> GetDoorList()
        {
            return mDoors;
        }

        /// <summary>
        /// Tries the current room's doors against where the hero will be after moving by
        /// velocity; a door it enters starts the room or area transition.
        /// </summary>
        internal bool EnterDoor(THHero hero, Vector2 velocity, float elapsedFrames)
        {
            RectangleF bounds = hero.GetWorldCollisionBounds().CreateBoundingRect();
            RectangleF movedBounds = bounds;
            movedBounds.Offset(velocity * elapsedFrames);
            return EnterDoor(hero, bounds, movedBounds, false, velocity, elapsedFrames);
        }

        /// <summary>
        /// The hero standing on a floor door and pushing down goes through it.
        /// </summary>
        internal bool EnteredDoorFromAbove(THHero hero)
        {
            RectangleF bounds = hero.GetWorldCollisionBounds().CreateBoundingRect();
            RectangleF movedBounds = bounds;
            movedBounds.Offset(0.0f, 1.0f);
            return EnterDoor(hero, bounds, movedBounds, true, new Vector2(0.0f, 1.0f), 1.0f);
        }

        bool EnterDoor(THHero hero, RectangleF bounds, RectangleF movedBounds, bool fromAbove, Vector2 velocity, float elapsedFrames)
        {
            RectangleF totalBounds = RectangleF.Union(bounds, movedBounds);
            foreach (THDoor door in THGame.GetGameplay().GetCurrentRoom().GetDoorList())
            {
                string sourceRoomName;
                string destinationRoomName;
                if (door.EnteredDoor(ref movedBounds, ref totalBounds, fromAbove, out sourceRoomName, out destinationRoomName))
                {
                    door.EnterDoor(hero, velocity, elapsedFrames, sourceRoomName, destinationRoomName);
                    return true;
                }
            }

            return false;
        }

        //
        // Sprites and tiles
        //

        public THSpriteTile GetSpriteTile(string name)
        {
            THSpriteTile spriteTile;
            mSpriteTileDictionary.TryGetValue(name, out spriteTile);
            return spriteTile;
        }

        /// <summary>
        /// The tile set as drawn this frame (see DrawTileSet); tiles are drawn from it.
        /// </summary>
        public Texture2D GetTileSetTexture()
        {
            return mTileSetTarget;
        }

        /// <summary>
        /// One cell per screen, none seen yet, and the outline of every room.
        /// </summary>
        public THAutoMapData CreateAutoMapData()
        {
            Rectangle pixelBounds = GetPixelBounds();
            THAutoMapData autoMap = new THAutoMapData();
            autoMap.mAreaName = mName;
            autoMap.mWidthScreens = (int)Math.Ceiling(pixelBounds.Right / (float)SCREEN_WIDTH);
            autoMap.mHeightScreens = (int)Math.Ceiling(pixelBounds.Bottom / (float)SCREEN_HEIGHT);
            autoMap.SetData(new uint[autoMap.mWidthScreens * autoMap.mHeightScreens]);
            autoMap.Initialize();

            foreach (THRoom room in mRooms)
            {
                autoMap.AutoMapRoom(room.GetAutoMapBounds());
            }

            return autoMap;
        }

        //
        // Effects
        //

        internal void SetBrightness(float brightness)
        {
            mBrightness = brightness;
        }

        internal void SetTileBrightnesss(float brightness)
        {
            mTileBrightness = brightness;
        }

        internal void SetBackgroundBrightness(float brightness)
        {
            mBackgroundBrightness = brightness;
        }

        internal void SetSpriteTileBrightness(float brightness)
        {
            mSpriteTileBrightness = brightness;
        }

        internal float GetEffectiveBackgroundBrightness()
        {
            return mBrightness * mBackgroundBrightness;
        }

        internal void SetSpriteTilesEnabled(bool onoff)
        {
            mSpriteTilesEnabled = onoff;
        }

        /// <summary>
        /// While enabled, the screen's CRT effect grows as the hero nears a secret world entrance
        /// of the current room.
        /// </summary>
        internal void SetSecretEntranceCRTEffectEnabled(bool onoff)
        {
            mSecretEntranceCRTEffectEnabled = onoff;
            if (!onoff)
                THGame.mGraphics.SetCRTEffectAdder(0.0f);
        }

        //
        // Frame
        //

        /// <summary>
        /// Animates the sprite tiles and the current room's background set and sets the secret
        /// entrance CRT effect. It runs while gameplay is paused too.
        /// </summary>
        internal void Update(float elapsedFrames, float elapsedMusicFrames)
        {
            if (mActiveSecretArea != null)
            {
                mActiveSecretArea.Update(elapsedFrames, elapsedMusicFrames);
                return;
            }

            if (mSpriteTilesEnabled)
            {
                foreach (THSpriteTile spriteTile in mSpriteTiles)
                {
                    if (spriteTile.GetAutoUpdate())
                        spriteTile.Update(elapsedFrames);
                }
            }

            THGameplayState gameplay = THGame.GetGameplay();
            THRoom room = gameplay.GetCurrentRoom();
            if (room == null)
                return;

            if (room.GetBackgroundSet() != null)
                room.GetBackgroundSet().Update(elapsedFrames, gameplay.GetCamera());

            THHero hero = gameplay.GetHero();
            if (mSecretEntranceCRTEffectEnabled && hero != null)
            {
                float amount = 0.0f;
                foreach (THSecretWorldEntrance entrance in room.GetSecretWorldEntranceList())
                {
                    float distance = (hero.GetPosition() - entrance.GetDoorBounds().GetCenter()).Length();
                    amount = Math.Max(amount, SECRET_ENTRANCE_CRT_STRENGTH * (1.0f - distance / SECRET_ENTRANCE_CRT_RANGE));
                }

                THGame.mGraphics.SetCRTEffectAdder(amount);
            }
        }

        internal void Shutdown()
        {
            THGameplayState gameplay = THGame.GetGameplay();
            if (gameplay.GetCurrentRoom() != null)
                gameplay.GetCurrentRoom().OnExit();

            gameplay.GetEffectsManager().OnAreaShutdown();
            if (gameplay.GetTrace() != null)
                gameplay.GetTrace().OnAreaShutdown();

            foreach (THBackgroundSet backgroundSet in mBackgroundSets.Values)
                backgroundSet.Shutdown();

            mTileMap.Shutdown();
            foreach (THSecretArea area in mSecretAreas)
                area.GetTileMap().Shutdown();

            mTileSetTarget.Dispose();
            mContent.Unload();
        }

        //
        // Draw
        //

        /// <summary>
        /// Renders the tile set image through the tile shader into the target that the tiles
        /// and GetTileSetTexture use. It runs before the frame's draw buffer is bound.
        /// </summary>
        internal void DrawTileSet(SpriteBatch spriteBatch)
        {
            if (mActiveSecretArea != null)
            {
                mActiveSecretArea.DrawTileSet(spriteBatch);
                return;
            }

            Effect effect = THGame.GetGameplay().GetTileEffect();
            Vector2 size = new Vector2(mTileSetTarget.Width, mTileSetTarget.Height);
            THGraphics.SetEffectParameter(effect, "RenderTargetSize", size);
            THGraphics.SetEffectParameter(effect, "ViewportSize", size);
            THGraphics.SetEffectParameter(effect, "ViewportPos", Vector2.Zero);

            THGame.mGraphics.SetRenderTarget(mTileSetTarget);
            THGame.mGame.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            spriteBatch.Draw(mTileMap.GetTileSet().GetTexture(), Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// The BACK tile layer with the current room's glitch groups, then its damageable tiles.
        /// </summary>
        internal void DrawBackLayer(SpriteBatch spriteBatch, THCamera camera)
        {
            if (mActiveSecretArea != null)
            {
                mActiveSecretArea.DrawBackLayer(spriteBatch, camera);
                return;
            }

            DrawTileLayer(spriteBatch, camera, THRenderLayer.BACK);
            THGame.GetGameplay().GetCurrentRoom().DrawDamageableTiles(spriteBatch, camera, mTileSetTarget, GetTileColor());
        }

        /// <summary>
        /// The sprite tiles, in front of the back tiles and the room's objects and behind the
        /// heroes.
        /// </summary>
        internal void DrawPreFrontalLayer(SpriteBatch spriteBatch, THCamera camera)
        {
            if (mActiveSecretArea != null)
            {
                mActiveSecretArea.DrawPreFrontalLayer(spriteBatch, camera);
                return;
            }

            if (!mSpriteTilesEnabled || mSpriteTiles.Count == 0)
                return;

            Effect effect = THGame.mGame.GetSpriteEffect();
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetEffectViewport(effect, camera);

            float brightness = mBrightness * mSpriteTileBrightness;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            foreach (THSpriteTile spriteTile in mSpriteTiles)
            {
                spriteTile.SetTint(new Color(brightness, brightness, brightness, 1.0f));
                spriteTile.Draw(spriteBatch);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// The FRONT tile layer with the current room's glitch groups, over the heroes.
        /// </summary>
        internal void DrawFrontLayer(SpriteBatch spriteBatch, THCamera camera)
        {
            if (mActiveSecretArea != null)
            {
                mActiveSecretArea.DrawFrontLayer(spriteBatch, camera);
                return;
            }

            DrawTileLayer(spriteBatch, camera, THRenderLayer.FRONT);
        }

        Color GetTileColor()
        {
            float brightness = mBrightness * mTileBrightness;
            return new Color(brightness, brightness, brightness, 1.0f);
        }

        /// <summary>
        /// The visible tiles of one layer, in world pixels, through the sprite shader, then the
        /// glitch groups' tiles of that layer.
        /// </summary>
        void DrawTileLayer(SpriteBatch spriteBatch, THCamera camera, THRenderLayer layer)
        {
            Rectangle drawBounds = Rectangle.Intersect(camera.GetTileBounds(), new Rectangle(0, 0, mTileMap.mWidthTiles, mTileMap.mHeightTiles));
            Color color = GetTileColor();

            Effect effect = THGame.mGame.GetSpriteEffect();
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetEffectViewport(effect, camera);

            GraphicsDevice device = THGame.mGame.GraphicsDevice;
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.PointClamp;

            mTileMap.Draw(spriteBatch, mTileSetTarget, effect, layer, ref drawBounds, ref color);
            THGame.GetGameplay().GetCurrentRoom().GetGlitchManager().Draw(spriteBatch, camera, layer, color);
        }
    }
}
