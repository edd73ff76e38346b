/*
 * Builds a generated secret area on top of a parent area by pasting screen-sized stamps from a
 * source tile map. The constructor collects the stamps of every template named in the world data's
 * pool, indexed by position, and keeps templates with non-visual stamps as candidates. Generate
 * seeds mRandom, lays out rooms, moves the layout, clones a map, and stamps each room screen by
 * screen. It then opens doors, clears the exit and registers the object groups. The pickers read
 * mRandom and mCurrentTemplate, which only Generate assigns, so they must run after it sets them.
 */
namespace WelveRex
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;

    internal class THSecretArea : THAreaMap
    {
        private THAreaMap mParentMap;
        private THSecretWorldData mSecretWorldData;
        private THSecretWorldMapGenerator mMapGen;
        /// <summary>
        /// Source map that every stamp's bounds refer to; tiles, objects and visuals are copied out
        /// of it into mTileMap.
        /// </summary>
        private THTileMap mSecretTileMap;
        private THFastRandom mRandom;
        private THSecretAreaGenerator mGenerator;
        /// <summary>
        /// Template whose stamps are tried first for each screen; it is set in Generate and may
        /// change after each room.
        /// </summary>
        private THRoomTemplate mCurrentTemplate;

        #region Templates
        /// <summary>
        /// Holds only templates with at least one non-Visual stamp, so the current template can
        /// fill at least one physical position.
        /// </summary>
        private List<THRoomTemplate> mRoomTemplates = new List<THRoomTemplate>();
        /// <summary>
        /// Stamps of every pool template, visual-only ones included; this list feeds the position
        /// index below and the random visual overlay.
        /// </summary>
        private List<THScreenStamp> mAllScreenStamps = new List<THScreenStamp>();

        private Dictionary<string, List<THScreenStamp>> mStampsByPosition = new Dictionary<string, List<THScreenStamp>>();
        #endregion Templates

        public THSecretArea(THAreaMap parentMap, THSecretWorldData secretWorldData, THTileMap secretTileMap, THSecretAreaGenerator generator)
        {
            mParentMap = parentMap;
            mSecretWorldData = secretWorldData;
            mAreaMapData = parentMap.GetAreaMapData();
            mSecretTileMap = secretTileMap;
            mGenerator = generator;

            // Gets a reference to the content manager.
            mContent = parentMap.mContent;

            mName = secretWorldData.mName;
            mIsSecretArea = true;
            mSpriteTilesEnabled = true;

            CopyMembersFrom(parentMap);

            THDebug.Print("AREAGEN: Constructing secret area " + secretWorldData.mName);
            // Only templates whose names appear in the pool contribute, and a pool name with no
            // matching template adds nothing.
            foreach (THRoomTemplate template in generator.GetPhysicalRoomTemplates())
            {
                if (secretWorldData.mTemplatePool.mTemplates.Contains(template.GetName()))
                {
                    if (!template.HasOnlyVisualStamps())
                    {
                        mRoomTemplates.Add(template);
                    }
                    mAllScreenStamps.AddRange(template.GetAllStamps());
                }
            }
            // Indexes the stamps by position across all pool templates, so a position the current
            // template cannot fill can still be served by another template.
            foreach (THScreenStamp stamp in mAllScreenStamps)
            {
                if (!mStampsByPosition.ContainsKey(stamp.mPosition))
                {
                    mStampsByPosition[stamp.mPosition] = new List<THScreenStamp>();
                }
                mStampsByPosition[stamp.mPosition].Add(stamp);
            }
        }

        public int GetRandomTemplateIndex()
        {
            // Needs a non-empty mRoomTemplates, since Generate indexes the list with the result
            // and an empty list throws.
            int templateIndex = mRandom.Next(0, mRoomTemplates.Count);
            return templateIndex;
        }

        /// <summary>
        /// Picks a different index from previousIndex. It draws from Count - 1 slots and skips over
        /// the previous one. With 4 templates and previous 2, draws 0, 1, 2 map to 0, 1, 3. With a
        /// single template there is nothing else to pick, so previousIndex is kept.
        /// </summary>
        public int GetRandomTemplateIndex(int previousIndex)
        {
            if (mRoomTemplates.Count < 2)
            {
                return previousIndex;
            }
            int templateIndex = mRandom.Next(0, mRoomTemplates.Count - 1);
            if (templateIndex >= previousIndex)
            {
                templateIndex++;
            }
            return templateIndex;
        }

        /// <summary>
        /// Draws from all pool stamps regardless of position, including Visual ones; StampScreen
        /// uses it for the random visual overlay.
        /// </summary>
        public THScreenStamp GetRandomStamp()
        {
            int stampIndex = mRandom.Next(0, mAllScreenStamps.Count);
            return mAllScreenStamps[stampIndex];
        }

        /// <summary>
        /// Applies the same door filter as THRoomTemplate.GetRandomStamp, but over the area-wide
        /// index built in the constructor.
        /// </summary>
        public THScreenStamp GetRandomStamp(ref THSecretWorldCell cell, string position)
        {
            if (mStampsByPosition.ContainsKey(position))
            {
                List<THScreenStamp> validStamps;
                validStamps = mStampsByPosition[position];

                if (cell.mDoorWalls != THCollisionDirs.NONE)
                {
                    // If there are blocked doors, exclude stamps that block them.
                    List<THScreenStamp> availableStamps = new List<THScreenStamp>();
                    foreach (THScreenStamp candidateStamp in validStamps)
                    {
                        if ((candidateStamp.mBlockedDoors & cell.mDoorWalls) == 0)
                        {
                            availableStamps.Add(candidateStamp);
                        }
                    }
                    if (availableStamps.Count == 0)
                    {
                        // No stamp leaves the cell's doors open.
                        return null;
                    }
                    validStamps = availableStamps;
                }

                int stampIndex = mRandom.Next(0, validStamps.Count);
                return validStamps[stampIndex];
            }
            return null;
        }

        /// <summary>
        /// Tries the current template first, then falls back to any pool template's stamp for the
        /// position. Both lookups drop stamps that block the cell's doors, and null means neither
        /// lookup had one.
        /// </summary>
        private THScreenStamp GetRandomStamp(THRoomTemplate template, ref THSecretWorldCell cell, string templatePosition)
        {
            THScreenStamp stamp = null;
            stamp = mCurrentTemplate.GetRandomStamp(mRandom, ref cell, templatePosition);
            if (stamp == null)
            {
                THDebug.Print("AREAGEN: \t\t\tCouldn't find stamp for position " + templatePosition + " in template " + mCurrentTemplate.GetName());
                stamp = GetRandomStamp(ref cell, templatePosition);
                if (stamp != null)
                {
                    THDebug.Print("AREAGEN: \t\t\t\tSettled for stamp of template " + stamp.mTemplateName);
                }
            }
            return stamp;
        }

        internal void Generate(int seed, THMapObject secretWorldEntrance, string entranceRoom)
        {
            THDebug.Print("AREAGEN: Generating secret world " + GetName() + " with seed " + seed);
            // Every random choice in this method and in the stamping helpers draws from this one
            // generator, so the order of the calls determines the results.
            mRandom = new THFastRandom(seed);
            mMapGen = new THSecretWorldMapGenerator(this, mSecretWorldData, secretWorldEntrance, entranceRoom);
            // The map generator gets its own seed drawn from mRandom rather than the raw seed.
            seed = mRandom.NextInt();
            mMapGen.Generate(seed);

            // Position it at the origin.
            Rectangle bounds = mMapGen.GetPixelBounds();
            Point offset = new Point();
            // Worked example: if the layout's pixel bounds start at (-960, 272), the offset is
            // (960 + SCREEN_WIDTH, -272 + SCREEN_HEIGHT). After the shift, the left and top edges
            // sit at SCREEN_WIDTH and SCREEN_HEIGHT.
            offset.X = -bounds.X;
            offset.Y = -bounds.Y;
            offset.X += SCREEN_WIDTH;
            offset.Y += SCREEN_HEIGHT;

            mMapGen.ShiftWorld(offset);

            bounds = mMapGen.GetPixelBounds();
            // Converts pixels to 16-pixel tiles by integer division, so a 960-pixel width becomes
            // 60 tiles.
            Rectangle mapBounds = new Rectangle(bounds.X / 16,
                                                bounds.Y / 16,
                                                bounds.Width / 16,
                                                bounds.Height / 16);

            // mapBounds keeps the unpadded rectangle for the log line. Inflate then moves X and Y
            // back by 30 and 17 and adds 60 and 34 to the size, so (40, 20, 60, 34) becomes (10,
            // 3, 120, 68).
            mBoundsTiles = mapBounds;

            // Pad the bounds by one screen.
            mBoundsTiles.Inflate(30, 17);

            THDebug.Print("AREAGEN: \tPositioned world " + GetName() + " at " + mapBounds + " (in tiles) within larger area of bounds " + mBoundsTiles);


            THTileMap parentTileMap = mParentMap.GetTileMap();
            // The new map covers the padded tile rectangle, and everything below writes its tiles
            // and objects into this map.
            mTileMap = parentTileMap.CloneBlankMap(mBoundsTiles);

            // Swap out the tileset images, if we have a tileset variant.
            if (mSecretWorldData.mTileSetVariantNames != null && mSecretWorldData.mTileSetVariantNames.Count > 0)
            {
                // One variant is chosen for the whole area, and its name is appended directly to
                // the tile set name to form the texture path.
                int variantIndex = mRandom.Next(0, mSecretWorldData.mTileSetVariantNames.Count);
                string variantName = mSecretWorldData.mTileSetVariantNames[variantIndex];
                THDebug.Print("AREAGEN: \tPicked variant " + variantName);

                // Swap out texture on the tileset.
                THTileSet tileSet = mTileMap.GetTileSet();
                Texture2D texture = mContent.Load<Texture2D>("Art/TileSets/" + tileSet.GetTileSetName() + variantName);
                tileSet.SetTexture(texture);

                // Do the same on the spritetile sheets
                mSpriteTiles = new List<THSpriteTile>();
                // The list and the dictionary are both rebuilt, so lookups by animation name
                // return the variant sprite tiles. Without a variant this block is skipped and the
                // existing sprite tiles are kept.
                mSpriteTileDictionary.Clear();
                foreach (THSpriteTileData data in mAreaMapData.mSpriteTiles)
                {
                    THSpriteTile tile = THSpriteTile.CreateSpriteTile(data, mContent,
                        "Content/Art/Sprites/Packed/" + mAreaMapData.mSpriteTileSheet,
                        variantName);
                    mSpriteTiles.Add(tile);
                    mSpriteTileDictionary[data.mAnimationName] = tile;
                }
            }

            // The first room always uses this randomly chosen template.
            int templateIndex = GetRandomTemplateIndex();
            mCurrentTemplate = mRoomTemplates[templateIndex];
            THDebug.Print("AREAGEN: \tStarting off with template " + mCurrentTemplate.GetName());

            List<THSecretWorldRoom> rooms = mMapGen.GetRooms();
            List<THMapObject> objects = new List<THMapObject>();
            List<THMapObject> glitches = new List<THMapObject>();
            List<THMapObject> secretWorldRooms = new List<THMapObject>();

            for (int i = 0; i < rooms.Count; i++)
			{
			    THSecretWorldRoom room = rooms[i];
                StampRoom(room, objects, glitches);

                // Roll for a template variation, and repick.
                if (mRandom.NextDouble() < mSecretWorldData.mTemplateVariation)
                {
                    // The roll happens after the room is stamped, so a switch only affects the
                    // following rooms. The two-argument overload never repeats the previous
                    // template when there are at least two.
                    templateIndex = GetRandomTemplateIndex(templateIndex);
                    mCurrentTemplate = mRoomTemplates[templateIndex];
                    THDebug.Print("AREAGEN: \tSwitching to template " + mCurrentTemplate.GetName());
                }

                // Room objects are created after stamping and collected for the Rooms group.
                THMapObject mapObject = room.CreateMapObject();
                secretWorldRooms.Add(mapObject);
            }

            // Door openings run only after every room is stamped, so their flag changes and
            // cleared tiles act on the copied stamp tiles.
            List<THMapObject> doorObjects = mMapGen.GetDoorObjects();
            for (int i = 0; i < doorObjects.Count; i++)
            {
                THMapObject doorObject = doorObjects[i];
                StampDoorOpening(doorObject);
            }

            // The exit is cleared last, after the door openings.
            StampSecretExitObject(mMapGen.GetExitObject());

            THMapObjectGroup roomGroup = new THMapObjectGroup(secretWorldRooms);
            THMapObjectGroup doorGroup = new THMapObjectGroup(doorObjects);
            THMapObjectGroup objectGroup = new THMapObjectGroup(objects);
            THMapObjectGroup glitchesGroup = new THMapObjectGroup(glitches);

            List<THMapObject> secretWorldObjects = new List<THMapObject>();
            secretWorldObjects.Add(mMapGen.GetExitObject());
            THMapObjectGroup secretWorldGroup = new THMapObjectGroup(secretWorldObjects);

            // Objects and glitches go under the same layer names they were read from in the source
            // map.
            mTileMap.AddObjectGroup("Rooms", roomGroup);
            mTileMap.AddObjectGroup("Doors", doorGroup);
            mTileMap.AddObjectGroup("Objects", objectGroup);
            mTileMap.AddObjectGroup("Glitches", glitchesGroup);
            mTileMap.AddObjectGroup("SecretWorlds", secretWorldGroup);

            // Since the area is empty, there are never any real entrances.
            // Only secret-world style entrances.
            mSecretEntranceObjects.Add(mMapGen.GetExitObject());

            // Force a reparse of the tilemap now that we've got tiles into it.
            InitializeMapObjects();
            // Stores a copy of the finished tile array as the master tiles, taken only after all
            // stamping, door and exit edits.
            mTileMap.SetMasterTiles((THTileMapTile[])mTileMap.GetTiles().Clone());
        }

        // Copies the objects, glitches, and room cells from a generated
        // secret world into our master world.
        internal void StampRoom(THSecretWorldRoom room, List<THMapObject> objects, List<THMapObject> glitches)
        {
            // Screens are stamped in cell order, and each one may draw from mRandom, so the number
            // of cells shapes later random choices.
            THDebug.Print("AREAGEN: \t\tStamping room " + room.mName);

            // For each screen in the room, pick a stamp and copy it into place.
            for (int screenIndex = 0; screenIndex < room.mCells.Length; screenIndex++)
            {
                StampScreen(room, screenIndex, objects, glitches);
            }

            THDebug.Print("AREAGEN: \t\tDone stamping room.");
        }

        internal void StampScreen(THSecretWorldRoom room, int screenIndex, List<THMapObject> objects, List<THMapObject> glitches)
        {
            THSecretWorldCell cell = room.mCells[screenIndex];
            Point destinationTopLeft = room.mPixelBounds.Location;

            // The position name picks which stamp list is searched. A one-screen room is Item or
            // Single, and corridors and shafts use cap names at their ends. In a three-screen
            // corridor, screens 0, 1 and 2 get LeftCap, Corridor and RightCap, and screen 1 starts
            // SCREEN_WIDTH pixels right of the room's corner. A two-screen corridor has no
            // Corridor screen.
            String position = null;

            if (room.mCells.Length == 1)
            {
                if (room.mType == THSecretWorldRoomType.PRIMARYITEM)
                {
                    position = "Item";
                }
                else
                {
                    position = "Single";
                }
            }
            else
            {
                if (room.mType == THSecretWorldRoomType.CORRIDOR)
                {
                    destinationTopLeft.X += screenIndex * SCREEN_WIDTH;
                    if (screenIndex == 0)
                    {
                        position = "LeftCap";
                    }
                    else if (screenIndex == room.mCells.Length - 1)
                    {
                        position = "RightCap";
                    }
                    else
                    {
                        position = "Corridor";
                    }
                }
                else if (room.mType == THSecretWorldRoomType.SHAFT)
                {
                    destinationTopLeft.Y += screenIndex * SCREEN_HEIGHT;
                    if (screenIndex == 0)
                    {
                        position = "TopCap";
                    }
                    else if (screenIndex == room.mCells.Length - 1)
                    {
                        position = "BottomCap";
                    }
                    else
                    {
                        position = "Shaft";
                    }
                }
            }

            // A position that no template can fill with open doors leaves the screen unstamped.
            THScreenStamp stamp = GetRandomStamp(mCurrentTemplate, ref cell, position);
            if (stamp == null)
            {
                THDebug.Print("AREAGEN: \t\t\tNo stamp for position " + position + ", leaving screen " + screenIndex + " empty.");
                return;
            }
            THScreenStamp visualStamp = null;
            // Compares by template name, so a stamp returned by the area-wide fallback triggers a
            // visual pick. That pick is not door-filtered, and it is null if the current template
            // has no stamp for the position.
            if (stamp.mTemplateName != mCurrentTemplate.GetName())
            {
                // If the stamp wasn't from the current template, it came from some
                // visual-only template, which is fine.  But that doesn't have any
                // of our templates' stats in it - so we need to pick a stamp for that.
                visualStamp = mCurrentTemplate.GetRandomStamp(mRandom, position);
            }

            THDebug.Print("AREAGEN: \t\t\tStamping screen " + screenIndex + " with stamp " + stamp.mName);

            // Pixel delta from the stamp's place in the source map to the screen's destination,
            // computed before the tile conversion below. Example: a stamp at (960, 272) copied to
            // (480, 0) gives (-480, -272), so an object at (1000, 300) lands at (520, 28).
            Point destinationOffset = new Point(destinationTopLeft.X - stamp.mBounds.X, destinationTopLeft.Y - stamp.mBounds.Y);

            Rectangle stampBounds = stamp.mBounds;
            stampBounds.X /= 16;
            stampBounds.Y /= 16;
            stampBounds.Width /= 16;
            stampBounds.Height /= 16;

            // destinationTopLeft is in tiles from here on, and the visual overlay at the end
            // reuses it.
            destinationTopLeft.X /= 16;
            destinationTopLeft.Y /= 16;

            THDebug.Print("AREAGEN: \t\t\t\tCopying tiles.");
            // Copies the whole stamp rectangle of tiles from the source map to the destination
            // corner.
            mTileMap.CopyTiles(mSecretTileMap, stampBounds, destinationTopLeft);

            // Objects are looked up with the pixel bounds, not the tile rectangle.
            List<THMapObject> mapObjects = mSecretTileMap.GetObjectsInBounds("Objects", stamp.mBounds);
            List<THMapObject> translatedMapObjects = new List<THMapObject>();

            THDebug.Print("AREAGEN: \t\t\t\tCopying mapobjects.");
            for (int i = 0; i < mapObjects.Count; i++)
            {
                THMapObject mapObject = mapObjects[i];

                THDebug.Print("AREAGEN: \t\t\t\tCopying object " + i);
                // Each object is cloned, and the clone's pixel position is shifted by the offset.
                THMapObject copy = mapObject.ShallowClone();

                copy.mObjectData.mXPixels += destinationOffset.X;
                copy.mObjectData.mYPixels += destinationOffset.Y;

                if (mapObject.mType == THMapObjectType.SecretWorldItem)
                {
                    THDebug.Print("AREAGEN: \t\t\t\tObject was a secret world item.");
                    // Without an item pool on the cell, the copy stays a SecretWorldItem; with
                    // one, it becomes an Item named from the save data.
                    if (cell.mItemPool != null)
                    {
                        THSecretWorldSaveData secretSaveData = THGame.mGame.GetCurrentSave().GetSecretWorldSaveData(mName);
                        copy.mType = THMapObjectType.Item;
                        THDebug.Print("AREAGEN: \t\t\t\tGot secret world save data for area " + mName);
                        // Only the exact pool name "PrimaryItem" gets the primary item; any other
                        // non-null pool gets the secondary item.
                        if (cell.mItemPool == "PrimaryItem")
                        {
                            THDebug.Print("AREAGEN: \t\t\t\tStamping PrimaryItem: " + secretSaveData.mPrimaryItem);
                            copy.mName = secretSaveData.mPrimaryItem;
                        }
                        else
                        {
                            THDebug.Print("AREAGEN: \t\t\t\tStamping SecondaryItem: " + secretSaveData.mSecondaryItem);
                            copy.mName = secretSaveData.mSecondaryItem;
                        }

                        // Fresh properties built from the source object's properties keep the Type
                        // and Name entries in step with the changed copy.
                        THTileProperties properties = new THTileProperties(mapObject.mTileProperties);
                        properties.mType = copy.mType;
                        properties.SetProperty("Type", copy.mType.ToString());
                        properties.SetProperty("Name", copy.mName);
                        copy.mTileProperties = properties;
                    }
                }

                translatedMapObjects.Add(copy);
            }
            objects.AddRange(translatedMapObjects);

            // Glitch objects are only shifted, with no type or name changes.
            List<THMapObject> glitchObjects = mSecretTileMap.GetObjectsInBounds("Glitches", stamp.mBounds);
            List<THMapObject> translatedGlitchObjects = new List<THMapObject>();

            for (int i = 0; i < glitchObjects.Count; i++)
            {
                THMapObject mapObject = glitchObjects[i];
                THMapObject copy = mapObject.ShallowClone();
                copy.mObjectData.mXPixels += destinationOffset.X;
                copy.mObjectData.mYPixels += destinationOffset.Y;
                translatedGlitchObjects.Add(copy);
            }
            glitches.AddRange(translatedGlitchObjects);

            // If we have a special visual stamp (a template without terrain), or we
            // just roll the dice, copy a random visual over.
            if ((visualStamp != null) || (mRandom.NextDouble() < mSecretWorldData.mTemplateVisualVariation))
            {
                // A visual stamp from the current template takes precedence over a random one.
                // When visualStamp is null, only the roll can add an overlay, and it is drawn from
                // all pool stamps.
                if (visualStamp != null)
                {
                    stamp = visualStamp;
                }
                else
                {
                    stamp = GetRandomStamp();
                }

                stampBounds = stamp.mBounds;
                stampBounds.X /= 16;
                stampBounds.Y /= 16;
                stampBounds.Width /= 16;
                stampBounds.Height /= 16;

                // Copies the overlay stamp's visuals to the same destination corner, on top of the
                // tiles copied above.
                mTileMap.CopyTileVisuals(mSecretTileMap, stampBounds, destinationTopLeft);
            }
        }

        internal void StampDoorOpening(THMapObject doorObject)
        {
            Rectangle doorBounds = doorObject.ConstructBounds();
            doorBounds.X /= 16;
            doorBounds.Y /= 16;
            doorBounds.Width /= 16;
            doorBounds.Height /= 16;

            mTileMap.SetFlags(doorBounds, THTileFlags.FLAG_HIDDEN);
            mTileMap.UnSetFlags(doorBounds, THTileFlags.FLAG_PASSABLE);
            mTileMap.SetCollisionShape(doorBounds, THTileCollisionShape.SQUARE);

            // A door wider than tall clears 3 tiles beyond each short end, while a square or
            // taller door takes the vertical branch. Example: a 4x1 door at tile (100, 40) clears
            // (97, 40, 3, 1) and (104, 40, 3, 1).
            if (doorBounds.Width > doorBounds.Height)
            {
                // Horizontally oriented door, clear blocking tiles on left and right of 
                // the opening.
                Rectangle left = doorBounds;
                left.Offset(-3, 0);
                left.Width = 3;
                mTileMap.ClearSolidTiles(left);

                Rectangle right = doorBounds;
                right.Offset(doorBounds.Width, 0);
                right.Width = 3;
                mTileMap.ClearSolidTiles(right);

            }
            else
            {
                // Vertically oriented door, clear blocking tiles above and below
                // the opening.
                Rectangle above = doorBounds;
                // For a 1x4 door at tile (50, 20), the cleared strips are (50, 17, 1, 3) and (50,
                // 24, 1, 3).
                above.Offset(0, -3);
                above.Height = 3;
                mTileMap.ClearSolidTiles(above);

                Rectangle below = doorBounds;
                below.Offset(0, doorBounds.Height);
                below.Height = 3;
                mTileMap.ClearSolidTiles(below);

            }
        }

        internal void StampSecretExitObject(THMapObject doorObject)
        {
            Rectangle doorBounds = doorObject.ConstructBounds();
            doorBounds.X /= 16;
            doorBounds.Y /= 16;
            doorBounds.Width /= 16;
            doorBounds.Height /= 16;

            // Get the wall, and delete blocks on that side.
            String wall = doorObject.GetProperty("Wall");
            // Parses case-insensitively and throws if Wall is null or names no enum value.
            THCollisionDirs dir = (THCollisionDirs)Enum.Parse(typeof(THCollisionDirs), wall, true);

            // Builds a 6-tile-deep strip from the named wall. Left and Top start at the door's
            // edge, while Right and Bottom move back 5 so the strip ends on the door's own tile.
            // Example: a Right exit at tile X 200 clears X 195 to 200. Any other value clears only
            // the door rectangle.
            switch (dir)
            {
                case THCollisionDirs.Left:
                    doorBounds.Width = 6;
                    break;
                case THCollisionDirs.Right:
                    doorBounds.X -= 5;
                    doorBounds.Width = 6;
                    break;
                case THCollisionDirs.Top:
                    doorBounds.Height = 6;
                    break;
                case THCollisionDirs.Bottom:
                    doorBounds.Y -= 5;
                    doorBounds.Height = 6;
                    break;
            }

            mTileMap.ClearSolidTiles(doorBounds);
        }

        public THAreaMap GetParentArea()
        {
            return mParentMap;
        }

    }
}
