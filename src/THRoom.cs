using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// One rectangle of the map's "Rooms" group and everything in it. The tile-bound parts (doors,
    /// save station, secret world entrances, regions, damageable tiles and force fields, glitch
    /// groups) are built with the area. Creatures, items and particle objects are built when the
    /// room activates, while it is the current room, and dropped when it deactivates.
    /// Room properties read here: RoomType, MusicTrack, Background, HideMap.
    /// </summary>
    class THRoom
    {
        THAreaMap mAreaMap;
        THMapObject mRoomObject;
        Rectangle mPixelBounds;
        Rectangle mCameraBounds;
        bool mUseCameraBounds;
        THRoomType mRoomType;
        bool mHideMap;
        THBackgroundSet mBackgroundSet;

        bool mActivated;
        bool mFullyPaused;
        bool mLogicPaused;
        bool mFullyInRoom;

        THFastRandom mRandom = new THFastRandom();
        THFastRandom mSpawnRandom;

        List<THMapObject> mMapObjects;
        List<THMapObject> mGlitchObjects;

        List<THGameObject> mCreatures = new List<THGameObject>();
        List<THGameObject> mCreaturesToAdd = new List<THGameObject>();
        List<THGameObject> mItems = new List<THGameObject>();
        List<THGameObject> mConsumables = new List<THGameObject>();
        List<THGameObject> mGameObjects = new List<THGameObject>();
        THBoss mBoss;
        THElsenova mElsenova;

        List<THDoor> mDoors = new List<THDoor>();
        List<THSecretWorldEntrance> mSecretWorldEntrances = new List<THSecretWorldEntrance>();
        THSaveStation mSaveStation;
        List<THGenericRegion> mGenericRegions = new List<THGenericRegion>();
        List<THTriggerRegion> mTriggerRegions = new List<THTriggerRegion>();
        Dictionary<int, THDamageableTile> mDamageableTiles = new Dictionary<int, THDamageableTile>();
        List<THDamageableTile> mForceFields = new List<THDamageableTile>();
        THGlitchManager mGlitchManager;

        /// <summary>
        /// Objects and glitches belong to the room when their x,y lies inside it (see
        /// THTileMap.GetObjectsInBounds). Damageable and ForceField tiles are the tiles inside it
        /// whose Type says so; force fields start switched off.
        /// </summary>
        public THRoom(THAreaMap areaMap, THMapObject roomObject)
        {
            mAreaMap = areaMap;
            mRoomObject = roomObject;
            mPixelBounds = roomObject.ConstructBounds();

            string roomType = GetProperty("RoomType");
            if (!string.IsNullOrEmpty(roomType))
                mRoomType = (THRoomType)Enum.Parse(typeof(THRoomType), roomType, true);
            else
                mRoomType = areaMap.GetIsSecretArea() ? THRoomType.Generated : THRoomType.Generic;

            string hideMap = GetProperty("HideMap");
            mHideMap = !string.IsNullOrEmpty(hideMap) && bool.Parse(hideMap);

            string background = GetProperty("Background");
            if (!string.IsNullOrEmpty(background))
                mBackgroundSet = areaMap.GetBackgroundSet(background);

            THTileMap tileMap = GetTileMap();
            mMapObjects = tileMap.GetObjectsInBounds("Objects", mPixelBounds);
            mGlitchObjects = tileMap.GetObjectsInBounds("Glitches", mPixelBounds);

            foreach (THMapObject mapObject in mMapObjects)
            {
                RectangleF bounds = (RectangleF)mapObject.ConstructBounds();
                switch (mapObject.mType)
                {
                    case THMapObjectType.SavePoint:
                        mSaveStation = new THSaveStation(mapObject, areaMap.GetContent());
                        break;
                    case THMapObjectType.GenericRegion:
                        mGenericRegions.Add(new THGenericRegion(mapObject, bounds));
                        break;
                    case THMapObjectType.TriggerRegion:
                        mTriggerRegions.Add(new THTriggerRegion(mapObject, bounds));
                        break;
                }
            }

            Rectangle tileBounds = Rectangle.Intersect(GetTileBounds(), new Rectangle(0, 0, tileMap.mWidthTiles, tileMap.mHeightTiles));
            for (int y = tileBounds.Top; y < tileBounds.Bottom; y++)
            {
                for (int x = tileBounds.Left; x < tileBounds.Right; x++)
                {
                    int index = tileMap.GetTileIndex(x, y);
                    THTileProperties properties = tileMap.GetProperties(index);
                    if (properties != null && (properties.mType == THMapObjectType.Damageable || properties.mType == THMapObjectType.ForceField))
                        AddDamageableTile(index, properties);
                }
            }

            DisableForceFields(true);

            mGlitchManager = new THGlitchManager(tileMap, mGlitchObjects);
        }

        /// <summary>
        /// The settings come from the tile's DamageableType property, or else are named after its
        /// Type (Damageable, ForceField).
        /// </summary>
        void AddDamageableTile(int index, THTileProperties properties)
        {
            string dataName = properties.GetProperty("DamageableType");
            if (string.IsNullOrEmpty(dataName))
                dataName = properties.mType.ToString();

            THDamageableTile tile = new THDamageableTile(this, GetTileMap(), index, THGame.mAssetManager.GetDamageableTileData(dataName));
            mDamageableTiles[index] = tile;

            if (properties.mType == THMapObjectType.ForceField)
            {
                GetTileMap().SetDamageable(index, true);
                GetTileMap().SetUseAlternateRender(index, true);
                mForceFields.Add(tile);
            }
        }

        //
        // Lifecycle
        //

        /// <summary>
        /// Builds the room's creatures, items and particle objects and runs its RoomAction
        /// objects. The room must already be the current room: creatures look themselves up
        /// through it while they are built.
        /// </summary>
        internal void Activate()
        {
            mActivated = true;
            mSpawnRandom = new THFastRandom(THFastRandom.CONSTANT_SEED);
            THGameplayState gameplay = THGame.GetGameplay();
            ContentManager content = mAreaMap.GetContent();

            foreach (THMapObject mapObject in mMapObjects)
            {
                switch (mapObject.mType)
                {
                    case THMapObjectType.Boss:
                        if (THGame.mGame.GetCurrentSave().IsCompleted(mapObject.mName))
                            break;
                        goto case THMapObjectType.Creature;
                    case THMapObjectType.Creature:
                        {
                            THCreature creature = gameplay.GetCreatureFactory().Create(content, mapObject);
                            if (creature != null)
                                mCreatures.Add(creature);
                        }
                        break;
                    case THMapObjectType.Item:
                        {
                            THItem item = THGame.mGame.GetItemFactory().CreateNonConsumable(mapObject);
                            if (item != null)
                                mItems.Add(item);
                        }
                        break;
                    case THMapObjectType.ParticleObject:
                        {
                            THGameObject particleObject = gameplay.GetEffectsManager().GetParticleManager().CreateParticleObject(content, mapObject);
                            if (particleObject != null)
                                mGameObjects.Add(particleObject);
                        }
                        break;
                    case THMapObjectType.RoomAction:
                        DoRoomAction(mapObject);
                        break;
                }
            }

            mCreatures.AddRange(mCreaturesToAdd);
            mCreaturesToAdd.Clear();
            mGlitchManager.Activate();

            ForEachObject(delegate (THGameObject obj) { obj.OnRoomEnter(this); });
            gameplay.GetEffectsManager().OnRoomActivate();
            gameplay.GetPasswordManager().OnRoomActivate();
            ForEachObject(delegate (THGameObject obj) { obj.UpdateVisualOnly(0.0f); });
            ForEachObject(delegate (THGameObject obj) { obj.OnRoomActivate(); });
        }

        /// <summary>
        /// A RoomAction object acts on activation once its RequiredKeys key point (if any) is
        /// completed. CopyTiles takes SourceX, SourceY, DestX, DestY, Width and Height in tiles.
        /// </summary>
        void DoRoomAction(THMapObject mapObject)
        {
            string requiredKeys = mapObject.GetProperty("RequiredKeys");
            if (requiredKeys != null && !THGame.mGame.GetCurrentSave().IsCompleted(requiredKeys))
                return;

            THRoomAction action = (THRoomAction)Enum.Parse(typeof(THRoomAction), mapObject.GetProperty("Action"), true);
            if (action == THRoomAction.CopyTiles)
            {
                Rectangle source = new Rectangle(int.Parse(mapObject.GetProperty("SourceX")), int.Parse(mapObject.GetProperty("SourceY")), int.Parse(mapObject.GetProperty("Width")), int.Parse(mapObject.GetProperty("Height")));
                GetTileMap().CopyTiles(GetTileMap(), source, new Point(int.Parse(mapObject.GetProperty("DestX")), int.Parse(mapObject.GetProperty("DestY"))));
            }
        }

        internal void Deactivate()
        {
            ForEachObject(delegate (THGameObject obj) { obj.OnRoomExit(this); });
            ForEachObject(delegate (THGameObject obj) { obj.OnRoomDeactivate(); });
            mGlitchManager.Deactivate();

            mCreatures.Clear();
            mCreaturesToAdd.Clear();
            mItems.Clear();
            mConsumables.Clear();
            mGameObjects.Clear();
            mBoss = null;
            mElsenova = null;
            mActivated = false;
        }

        public bool GetActivated()
        {
            return mActivated;
        }

        /// <summary>
        /// The hero has come in: the heroes get their room hook and the room's music starts,
        /// except in a boss room whose boss is still to be beaten (the transition starts it).
        /// </summary>
        internal void OnEnter()
        {
            THGameplayState gameplay = THGame.GetGameplay();
            if (gameplay.GetTrace() != null)
                gameplay.GetTrace().OnRoomEnter(this);

            if (gameplay.GetDrone() != null)
                gameplay.GetDrone().OnRoomEnter(this);

            if (mRoomType != THRoomType.Boss || THGame.mGame.GetCurrentSave().IsCompleted(GetProperty("BossName")))
                THGame.mGame.mAudio.PlaySong(GetMusicTrack(), true);
        }

        /// <summary>
        /// The hero has left for another room.
        /// </summary>
        internal void OnExit()
        {
            THGameplayState gameplay = THGame.GetGameplay();
            gameplay.GetEffectsManager().OnRoomExit();

            if (gameplay.GetTrace() != null)
                gameplay.GetTrace().OnRoomExit(this);

            if (gameplay.GetDrone() != null)
                gameplay.GetDrone().OnRoomExit(this);

            mFullyInRoom = false;
        }

        internal void OnHeroDied()
        {
            ForEachObject(delegate (THGameObject obj) { obj.OnHeroDied(); });
        }

        void ForEachObject(Action<THGameObject> action)
        {
            for (int i = 0; i < mCreatures.Count; i++)
                action(mCreatures[i]);
            for (int i = 0; i < mItems.Count; i++)
                action(mItems[i]);
            for (int i = 0; i < mConsumables.Count; i++)
                action(mConsumables[i]);
            for (int i = 0; i < mGameObjects.Count; i++)
                action(mGameObjects[i]);
        }

        /// <summary>
        /// Fully paused, nothing in the room moves. Logic-paused, objects only animate. Creatures
        /// added since the last update join first; the dead are dropped after it (items once they
        /// are also hidden, as the pickup screen still fades them).
        /// </summary>
        internal void Update(float elapsedFrames)
        {
            if (mFullyPaused)
                return;

            mCreatures.AddRange(mCreaturesToAdd);
            mCreaturesToAdd.Clear();

            if (mLogicPaused)
            {
                ForEachObject(delegate (THGameObject obj) { obj.UpdateVisualOnly(elapsedFrames); });
                return;
            }

            ForEachObject(delegate (THGameObject obj) { obj.Update(elapsedFrames); });

            foreach (THDoor door in mDoors)
                door.Update(elapsedFrames);

            if (mSaveStation != null)
                mSaveStation.Update(elapsedFrames);

            foreach (THDamageableTile tile in mDamageableTiles.Values)
                tile.Update(elapsedFrames);

            mGlitchManager.Update(elapsedFrames);

            mCreatures.RemoveAll(delegate (THGameObject obj) { return !obj.IsAlive(); });
            mItems.RemoveAll(delegate (THGameObject obj) { return !obj.IsAlive() && !obj.GetSprite().GetVisible(); });
            mConsumables.RemoveAll(delegate (THGameObject obj) { return !obj.IsAlive(); });
        }

        internal void SetFullyPaused(bool onoff)
        {
            mFullyPaused = onoff;
        }

        internal void SetLogicPaused(bool onoff)
        {
            mLogicPaused = onoff;
        }

        public bool GetFullyInRoom()
        {
            return mFullyInRoom;
        }

        internal void SetFullyInRoom(bool onoff)
        {
            mFullyInRoom = onoff;
        }

        /// <summary>
        /// Up in a lit save station starts a save.
        /// </summary>
        internal bool RequestSave(THTrace trace)
        {
            if (mSaveStation == null || !mSaveStation.GetReadyToSave())
                return false;

            mSaveStation.SetJustSavedOrLoaded(true);
            THGame.mGame.AddUIState(new THSaveStationSaveState(trace, mSaveStation, null));
            return true;
        }

        /// <summary>
        /// Fires each trigger region whose conditions pass and that the hero overlaps, or lies
        /// wholly inside when the region asks for full intersection.
        /// </summary>
        internal void CheckTriggerRegions(THHero hero)
        {
            RectangleF heroBounds = hero.GetWorldCollisionBounds().CreateBoundingRect();
            foreach (THTriggerRegion region in mTriggerRegions)
            {
                RectangleF bounds = region.GetBounds().CreateBoundingRect();
                bool inside = region.RequiresFullIntersection() ? bounds.Contains(heroBounds) : bounds.Intersects(heroBounds);
                if (inside && region.ShouldTrigger())
                    region.DoAction(hero);
            }
        }

        internal void RevealDoors()
        {
            foreach (THDoor door in mDoors)
                door.SetVisible(true);
        }

        /// <summary>
        /// immediate switches the fields on without their rebirth effects.
        /// </summary>
        internal void EnableForceFields(bool immediate)
        {
            foreach (THDamageableTile field in mForceFields)
                field.Reconstruct(immediate);
        }

        /// <summary>
        /// immediate switches the fields off silently; otherwise each breaks up and the
        /// deactivation sound plays.
        /// </summary>
        internal void DisableForceFields(bool immediate)
        {
            foreach (THDamageableTile field in mForceFields)
                field.Destruct(immediate);

            if (!immediate && mForceFields.Count > 0)
                THGame.mGame.mAudio.mForceFieldDeactivateSound.Play();
        }

        /// <summary>
        /// Tints every creature sprite grey by the given brightness (1 = untinted).
        /// </summary>
        internal void SetCreatureBrightness(float brightness)
        {
            foreach (THGameObject creature in mCreatures)
            {
                if (creature.GetSprite() != null)
                    creature.GetSprite().SetTint(new Color(brightness, brightness, brightness, 1.0f));
            }
        }

        //
        // Identity and data
        //

        public string GetName()
        {
            return mRoomObject.mName;
        }

        public THAreaMap GetAreaMap()
        {
            return mAreaMap;
        }

        public THTileMap GetTileMap()
        {
            return mAreaMap.GetTileMap();
        }

        public THRoomType GetRoomType()
        {
            return mRoomType;
        }

        public List<THMapObject> GetMapObjects()
        {
            return mMapObjects;
        }

        public bool GetHideMap()
        {
            return mHideMap;
        }

        /// <summary>
        /// A property of the room's map object; null when it has none.
        /// </summary>
        public string GetProperty(string key)
        {
            return mRoomObject.GetProperty(key);
        }

        /// <summary>
        /// The room's MusicTrack property, else the area's track.
        /// </summary>
        public string GetMusicTrack()
        {
            string track = GetProperty("MusicTrack");
            if (!string.IsNullOrEmpty(track))
                return track;

            return mAreaMap.GetAreaMapData().mMusicTrack;
        }

        public THBackgroundSet GetBackgroundSet()
        {
            return mBackgroundSet;
        }

        public THFastRandom GetRandom()
        {
            return mRandom;
        }

        /// <summary>
        /// Reseeded on each activation, so the room's creatures get the same seeds every visit.
        /// </summary>
        public THFastRandom GetSpawnRandom()
        {
            return mSpawnRandom;
        }

        public THGlitchManager GetGlitchManager()
        {
            return mGlitchManager;
        }

        //
        // Geometry
        //

        public Rectangle GetPixelBounds()
        {
            return mPixelBounds;
        }

        public RectangleF GetPixelBoundsF()
        {
            return (RectangleF)mPixelBounds;
        }

        public Rectangle GetTileBounds()
        {
            return new Rectangle(mPixelBounds.X / THTileSet.TILE_SIZE, mPixelBounds.Y / THTileSet.TILE_SIZE, mPixelBounds.Width / THTileSet.TILE_SIZE, mPixelBounds.Height / THTileSet.TILE_SIZE);
        }

        /// <summary>
        /// The room in automap screens (480x272 pixels each), rounded outward.
        /// </summary>
        public Rectangle GetAutoMapBounds()
        {
            int left = (int)Math.Floor(mPixelBounds.Left / 480.0f);
            int top = (int)Math.Floor(mPixelBounds.Top / 272.0f);
            int right = (int)Math.Ceiling(mPixelBounds.Right / 480.0f);
            int bottom = (int)Math.Ceiling(mPixelBounds.Bottom / 272.0f);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The camera region the hero is in, or the whole room.
        /// </summary>
        public Rectangle GetCameraBounds()
        {
            return mUseCameraBounds ? mCameraBounds : mPixelBounds;
        }

        public bool GetUseCameraBounds()
        {
            return mUseCameraBounds;
        }

        internal void SetUseCameraBounds(bool onoff)
        {
            mUseCameraBounds = onoff;
        }

        /// <summary>
        /// Camera regions are GenericRegion objects named CameraBounds. The first one holding the
        /// sprite's position becomes the camera bounds; outside all of them the room is used.
        /// </summary>
        internal void UpdateCameraBoundsAgainst(THBaseSprite sprite)
        {
            foreach (THGenericRegion region in mGenericRegions)
            {
                if (region.GetMapObject().mName == "CameraBounds" && region.GetBounds().CreateBoundingRect().Contains(sprite.GetPosition()))
                {
                    mCameraBounds = region.GetMapObject().ConstructBounds();
                    mUseCameraBounds = true;
                    return;
                }
            }

            mUseCameraBounds = false;
        }

        //
        // Objects
        //

        /// <summary>
        /// The creature joins at the start of the next update, so lists being walked are not
        /// changed under their callers.
        /// </summary>
        internal void AddCreature(THGameObject creature)
        {
            mCreaturesToAdd.Add(creature);
        }

        internal void AddCreatureImmediate(THCreature creature)
        {
            mCreatures.Add(creature);
        }

        public bool ContainsCreature(THCreature creature)
        {
            return mCreatures.Contains(creature);
        }

        public List<THGameObject> GetCreatures()
        {
            return mCreatures;
        }

        /// <summary>
        /// The first creature whose data is named name, or null.
        /// </summary>
        public THGameObject GetCreature(string name)
        {
            foreach (THGameObject obj in mCreatures)
            {
                THCreature creature = obj as THCreature;
                if (creature != null && creature.GetCreatureData().mName == name)
                    return creature;
            }

            return null;
        }

        public List<THGameObject> GetItems()
        {
            return mItems;
        }

        internal void AddItem(THItem item)
        {
            mItems.Add(item);
        }

        internal void AddConsumable(THConsumableItem item)
        {
            mConsumables.Add(item);
        }

        public THBoss GetBoss()
        {
            return mBoss;
        }

        internal void SetBoss(THBoss boss)
        {
            mBoss = boss;
        }

        internal void SetElsenova(THElsenova elsenova)
        {
            mElsenova = elsenova;
        }

        internal void AddDoor(THDoor door)
        {
            mDoors.Add(door);
        }

        public THDoor GetDoor(string name)
        {
            foreach (THDoor door in mDoors)
            {
                if (door.GetName() == name)
                    return door;
            }

            return null;
        }

        public List<THDoor> GetDoorList()
        {
            return mDoors;
        }

        public THSaveStation GetSaveStation()
        {
            return mSaveStation;
        }

        internal void AddSecretWorldEntrance(THSecretWorldEntrance entrance)
        {
            mSecretWorldEntrances.Add(entrance);
        }

        public THSecretWorldEntrance GetSecretWorldEntrance(string name)
        {
            foreach (THSecretWorldEntrance entrance in mSecretWorldEntrances)
            {
                if (entrance.GetName() == name)
                    return entrance;
            }

            return null;
        }

        public List<THSecretWorldEntrance> GetSecretWorldEntranceList()
        {
            return mSecretWorldEntrances;
        }

        /// <summary>
        /// GenericRegion objects whose name is name.
        /// </summary>
        public List<THGenericRegion> GetGenericRegionsMatching(string name)
        {
            List<THGenericRegion> regions = new List<THGenericRegion>();
            foreach (THGenericRegion region in mGenericRegions)
            {
                if (region.GetMapObject().mName == name)
                    regions.Add(region);
            }

            return regions;
        }

        //
        // Tiles
        //

        public THDamageableTile GetDamageableTile(int index)
        {
            THDamageableTile tile;
            mDamageableTiles.TryGetValue(index, out tile);
            return tile;
        }

        /// <summary>
        /// A weapon hit on a flagged tile: damageable tiles take damage, glitchable tiles go to
        /// the glitch manager, when the weapon's damage types cover them.
        /// </summary>
        internal THDamageResult DamageTile(int index, THWeapon weapon)
        {
            uint damageTypes = weapon.GetDamageTypeMask();
            THDamageableTile tile = GetDamageableTile(index);
            if (tile != null && (damageTypes & (uint)THTileFlags.FLAG_DAMAGEABLE) != 0)
                return tile.Damage(weapon);

            if (GetTileMap().GetGlitchable(index) && (damageTypes & (uint)THTileFlags.FLAG_GLITCHABLE) != 0)
                return mGlitchManager.DamageTile(index, weapon);

            return THDamageResult.NONE;
        }

        /// <summary>
        /// A tile changed to a new tileset tile (THTileMap.SetNewTileSetTile): it becomes a
        /// damageable tile, or stops being one, as its new properties say.
        /// </summary>
        internal void ActivateTile(int index, THTileProperties properties)
        {
            if (properties.mType == THMapObjectType.Damageable || properties.mType == THMapObjectType.ForceField)
            {
                if (!mDamageableTiles.ContainsKey(index))
                    AddDamageableTile(index, properties);
            }
            else if (mDamageableTiles.ContainsKey(index))
            {
                mForceFields.Remove(mDamageableTiles[index]);
                mDamageableTiles.Remove(index);
            }
        }

        //
        // Drawing
        //

        internal void DrawBackgroundLayers(SpriteBatch spriteBatch, THCamera camera, THRenderLayer layer)
        {
            if (mBackgroundSet != null)
                mBackgroundSet.Draw(spriteBatch, camera, new Vector2(mPixelBounds.X, mPixelBounds.Y), mAreaMap.GetEffectiveBackgroundBrightness(), layer);
        }

        /// <summary>
        /// The creatures' back pass, drawn behind the tiles.
        /// </summary>
        internal void DrawCreaturesBack(SpriteBatch spriteBatch, THCamera camera)
        {
            foreach (THGameObject creature in mCreatures)
            {
                if (!creature.GetUseCustomDraw())
                    creature.DrawBack(spriteBatch, camera, GetCreatureEffect(creature, camera));
            }
        }

        /// <summary>
        /// Doors, the save station and items, then the creatures' normal pass and their weapons:
        /// in front of the back tiles, behind the heroes.
        /// </summary>
        internal void DrawGameObjects(SpriteBatch spriteBatch, THCamera camera)
        {
            THGameplayState gameplay = THGame.GetGameplay();
            Effect spriteEffect = THGame.mGame.GetSpriteEffect();
            spriteEffect.CurrentTechnique = spriteEffect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetEffectViewport(spriteEffect, camera);

            foreach (THDoor door in mDoors)
                door.Draw(spriteBatch, camera, spriteEffect);

            if (mSaveStation != null)
                mSaveStation.Draw(spriteBatch, camera, spriteEffect);

            foreach (THGameObject obj in mGameObjects)
                obj.Draw(spriteBatch, camera, spriteEffect);

            Effect itemEffect = gameplay.GetItemEffect();
            THGame.mGraphics.SetEffectViewport(itemEffect, camera);
            foreach (THGameObject item in mItems)
                item.Draw(spriteBatch, camera, itemEffect);

            foreach (THGameObject creature in mCreatures)
            {
                if (!creature.GetUseCustomDraw())
                {
                    creature.Draw(spriteBatch, camera, GetCreatureEffect(creature, camera));
                    creature.DrawWeapons(spriteBatch, camera);
                }
            }
        }

        /// <summary>
        /// The creatures' front pass, drawn over the heroes.
        /// </summary>
        internal void DrawCreaturesFront(SpriteBatch spriteBatch, THCamera camera)
        {
            foreach (THGameObject creature in mCreatures)
            {
                if (!creature.GetUseCustomDraw())
                    creature.DrawFront(spriteBatch, camera, GetCreatureEffect(creature, camera));
            }
        }

        /// <summary>
        /// Drops in one batch, then Elsenova's pass over the foreground.
        /// </summary>
        internal void DrawConsumables(SpriteBatch spriteBatch, THCamera camera)
        {
            Effect itemEffect = THGame.GetGameplay().GetItemEffect();
            THGame.mGraphics.SetEffectViewport(itemEffect, camera);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, itemEffect);
            foreach (THGameObject consumable in mConsumables)
            {
                if (consumable.IsAlive())
                    consumable.Draw(spriteBatch, camera, itemEffect);
            }
            spriteBatch.End();

            if (mElsenova != null && mElsenova.IsAlive())
                mElsenova.DrawInFrontOfForeground(spriteBatch, camera, GetCreatureEffect(mElsenova, camera));
        }

        /// <summary>
        /// The broken-tile pass: every standing damageable tile and its cracks, in one batch.
        /// </summary>
        internal void DrawDamageableTiles(SpriteBatch spriteBatch, THCamera camera, Texture2D tileSetTexture, Color color)
        {
            if (mDamageableTiles.Count == 0)
                return;

            THGameplayState gameplay = THGame.GetGameplay();
            Effect effect = gameplay.GetDamageableTileEffect();
            THGame.mGraphics.SetEffectViewport(effect, camera);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            foreach (THDamageableTile tile in mDamageableTiles.Values)
                tile.Draw(spriteBatch, tileSetTexture, gameplay.GetCrackedTileTexture(), color);
            spriteBatch.End();
        }

        Effect GetCreatureEffect(THGameObject creature, THCamera camera)
        {
            THCreature c = creature as THCreature;
            Effect effect = (c != null) ? c.GetEffect() : THGame.GetGameplay().GetCreatureEffect();
            THGame.mGraphics.SetEffectViewport(effect, camera);
            return effect;
        }
    }
}
