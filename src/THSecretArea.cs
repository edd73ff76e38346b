/*
 * Builds a secret area by laying out rooms with a map generator, then copying screen-sized stamps
 * from a source tile map into a fresh tile map. The constructor gathers the stamps of each
 * template that the generator offers and that this world's template pool names. Generate creates
 * the random source, positions the layout, clones a blank map and may swap in a tileset variant.
 * It then stamps rooms, door openings and the exit, in that order. StampScreen picks a stamp per
 * cell from the current template, falling back to the whole pool, and copies its tiles, objects
 * and glitches. The room template can switch at random between rooms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WelveRex;

namespace WelveRex
{
    class THSecretArea : THAreaMap
    {
        /// <summary>
        /// Holds only templates with at least one non-"Visual" stamp; these are the ones a room can
        /// be stamped from.
        /// </summary>
        List<THRoomTemplate> mRoomTemplates = new List<THRoomTemplate>();
        /// <summary>
        /// Holds the stamps of every pooled template, visual-only ones included, so the fallback
        /// and visual-variation draws can reach stamps that no room template offers.
        /// </summary>
        List<THScreenStamp> mAllScreenStamps = new List<THScreenStamp>();
        Dictionary<string, List<THScreenStamp>> mStampsByPosition = new Dictionary<string, List<THScreenStamp>>();
        THAreaMap mParentMap;
        THSecretWorldData mSecretWorldData;
        THSecretWorldMapGenerator mMapGen;
        THTileMap mSecretTileMap;
        /// <summary>
        /// Null until Generate runs, so every random helper here works only from within or after
        /// Generate.
        /// </summary>
        THFastRandom mRandom;
        THSecretAreaGenerator mGenerator;
        /// <summary>
        /// The template StampScreen draws from; Generate sets it before the first room and may
        /// change it after each room.
        /// </summary>
        THRoomTemplate mCurrentTemplate;

        public THSecretArea( THAreaMap parentMap, THSecretWorldData secretWorldData, THTileMap secretTileMap, THSecretAreaGenerator generator )
        {
            mParentMap = parentMap;
            mSecretWorldData = secretWorldData;
            mAreaMapData = parentMap.GetAreaMapData();
            mSecretTileMap = secretTileMap;
            mGenerator = generator;
            mContent = parentMap.mContent;
            mName = secretWorldData.mName;
            mIsSecretArea = true;
            mSpriteTilesEnabled = true;
            CopyMembersFrom( parentMap );

            // Precompute all screen stamps from all templates that are used here, and sort them by position
            THDebug.Print( "AREAGEN: Constructing secret area " + secretWorldData.mName );
            foreach( THRoomTemplate template in generator.GetPhysicalRoomTemplates() )
            {
                // A template counts only if it is in the generator's physical list and its name is
                // in this world's pool; a pool name with no matching template adds nothing.
                if( secretWorldData.mTemplatePool.mTemplates.Contains( template.GetName() ) )
                {
                    if( !template.HasOnlyVisualStamps() )
                    {
                        mRoomTemplates.Add( template );
                    }

                    mAllScreenStamps.AddRange( template.GetAllStamps() );
                }
            }

            // Rebuilt from the flat list rather than taken from each template, so one position key
            // gathers stamps across all pooled templates.
            foreach( THScreenStamp stamp in mAllScreenStamps )
            {
                if( !mStampsByPosition.ContainsKey( stamp.mPosition ) )
                {
                    mStampsByPosition[stamp.mPosition] = new List<THScreenStamp>();
                }

                mStampsByPosition[stamp.mPosition].Add( stamp );
            }
        }

        /// <summary>
        /// Generate indexes mRoomTemplates with the result, so the pool needs at least one template
        /// with non-"Visual" stamps.
        /// </summary>
        public int GetRandomTemplateIndex()
        {
            return mRandom.Next( 0, mRoomTemplates.Count );
        }

        /// <summary>
        /// Draws from one fewer slot and skips over previousIndex, so it never returns it unless
        /// the pool holds a single template. Example:
        /// 4 templates, previous 1: a draw of 0, 1 or 2 becomes 0, 2 or 3.
        /// </summary>
        public int GetRandomTemplateIndex( int previousIndex )
        {
            int index = mRandom.Next( 0, mRoomTemplates.Count - 1 );
            // The Count > 1 guard leaves the drawn index unchanged for a one-template pool, so it
            // is not pushed past the only slot.
            if( index >= previousIndex && mRoomTemplates.Count > 1 )
            {
                index++;
            }

            return index;
        }

        public THScreenStamp GetRandomStamp()
        {
            int index = mRandom.Next( 0, mAllScreenStamps.Count );
            return mAllScreenStamps[index];
        }

        /// <summary>
        /// Applies the same door-wall filtering as the THRoomTemplate overload, but over the stamps
        /// of all pooled templates at this position, using this area's mRandom.
        /// </summary>
        public THScreenStamp GetRandomStamp( ref THSecretWorldCell cell, string position )
        {
            if( mStampsByPosition.ContainsKey( position ) )
            {
                List<THScreenStamp> stamps = mStampsByPosition[position];
                if( cell.mDoorWalls != THCollisionDirs.None )
                {
                    List<THScreenStamp> validStamps = new List<THScreenStamp>();
                    foreach( THScreenStamp stamp in stamps )
                    {
                        if( ( stamp.mBlockedDoors & cell.mDoorWalls ) == THCollisionDirs.None )
                        {
                            validStamps.Add( stamp );
                        }
                    }

                    if( validStamps.Count == 0 )
                    {
                        return null;
                    }

                    stamps = validStamps;
                }

                int index = mRandom.Next( 0, stamps.Count );
                return stamps[index];
            }

            return null;
        }

        /// <summary>
        /// Tries mCurrentTemplate first. Only when it has no stamp for the position that fits the
        /// cell's doors does it fall back to any pooled template, which is why StampScreen compares
        /// mTemplateName afterwards. Returns null when neither finds one.
        /// </summary>
        private THScreenStamp GetRandomStamp( THRoomTemplate template, ref THSecretWorldCell cell, string templatePosition )
        {
            THScreenStamp stamp = null;
            stamp = mCurrentTemplate.GetRandomStamp( mRandom, ref cell, templatePosition );
            if( stamp == null )
            {
                THDebug.Print( "AREAGEN: \t\t\tCouldn't find stamp for position " + templatePosition + " in template " + mCurrentTemplate.GetName() );

                stamp = GetRandomStamp( ref cell, templatePosition );
                if( stamp != null )
                {
                    THDebug.Print( "AREAGEN: \t\t\t\tSettled for stamp of template " + stamp.mTemplateName );
                }
            }

            return stamp;
        }

        internal void Generate( int seed, THMapObject secretWorldEntrance, string entranceRoom )
        {
            // Generate an overall map with reachable rooms and an optional path that reaches a door in several places.
            THDebug.Print( "AREAGEN: Generating secret world " + GetName() + " with seed " + seed );

            // All later randomness in generation comes from this one source, including the map
            // generator's seed drawn next.
            mRandom = new THFastRandom( seed );
            mMapGen = new THSecretWorldMapGenerator( this, mSecretWorldData, secretWorldEntrance, entranceRoom );
            seed = mRandom.NextInt();
            mMapGen.Generate( seed );
            // Move to final position
            Rectangle bounds = mMapGen.GetPixelBounds();
            // Moves the layout's top-left to the origin and then one screen further. Bounds
            // starting at (-320, 0) are shifted by (320 + SCREEN_WIDTH, SCREEN_HEIGHT), so the
            // world then begins at (SCREEN_WIDTH, SCREEN_HEIGHT).
            Point shiftAmount = new Point();
            shiftAmount.X = -bounds.X;
            shiftAmount.Y = -bounds.Y;

            // Offset by one "screen", because a deadend path may have negative coordinates at this point
            shiftAmount.X += SCREEN_WIDTH;
            shiftAmount.Y += SCREEN_HEIGHT;
            mMapGen.ShiftWorld( shiftAmount );
            bounds = mMapGen.GetPixelBounds();
            // Converts pixels to tiles by integer division with 16-pixel tiles.
            Rectangle tileBounds = new Rectangle( bounds.X / 16, bounds.Y / 16, bounds.Width / 16, bounds.Height / 16 );

            mBoundsTiles = tileBounds;
            // Inflate grows every side, so the area gains 60 tile columns and 34 rows around the
            // world: a 100×50 world becomes 160×84, starting 30 tiles left of it and 17 above.
            mBoundsTiles.Inflate( 30, 17 );
            THDebug.Print( "AREAGEN: \tPositioned world " + GetName() + " at " + tileBounds + " (in tiles) within larger area of bounds " + mBoundsTiles );

            THTileMap parentMap = mParentMap.GetTileMap();
            // The new map takes the inflated bounds from the parent's tile map and starts blank;
            // the stamping below fills it.
            mTileMap = parentMap.CloneBlankMap( mBoundsTiles );

            // Figure out if we have tilesetvariants
            if( mSecretWorldData.mTileSetVariantNames != null && mSecretWorldData.mTileSetVariantNames.Count > 0 )
            {
                // Picks one variant name and appends it to the tileset name to form the texture
                // asset path.
                int index = mRandom.Next( 0, mSecretWorldData.mTileSetVariantNames.Count );
                string variant = mSecretWorldData.mTileSetVariantNames[index];
                THDebug.Print( "AREAGEN: \tPicked variant " + variant );
                THTileSet tileSet = mTileMap.GetTileSet();
                Texture2D newTexture = mContent.Load<Texture2D>( "Art/TileSets/" + tileSet.GetTileSetName() + variant );
                tileSet.SetTexture( newTexture );

                // Ditto with spritetiles
                {
                	// Rebuilds every sprite tile with the chosen variant, replacing the list and
                	// refilling the dictionary keyed by animation name. A repeated animation name
                	// leaves the later tile in the dictionary, while both stay in the list.
                	mSpriteTiles = new List<THSpriteTile>();
                    mSpriteTileDictionary.Clear();
                    foreach (THSpriteTileData data in mAreaMapData.mSpriteTiles)
                    {
                    	THSpriteTile spriteTile = THSpriteTile.CreateSpriteTile(data, mContent, "Content/Art/Sprites/Packed/" + mAreaMapData.mSpriteTileSheet, variant);
                        mSpriteTiles.Add(spriteTile);
                        mSpriteTileDictionary[data.mAnimationName] = spriteTile;
                    }
                }
            }

            // The first room is always stamped with this starting template.
            int templateIndex = GetRandomTemplateIndex();
            mCurrentTemplate = mRoomTemplates[templateIndex];
            THDebug.Print( "AREAGEN: \tStarting off with template " + mCurrentTemplate.GetName() );

            // Stamp all rooms
            List<THSecretWorldRoom> rooms = mMapGen.GetRooms();
            List<THMapObject> stampedObjects = new List<THMapObject>();
            List<THMapObject> stampedGlitches = new List<THMapObject>();
            List<THMapObject> roomObjects = new List<THMapObject>();
            for( int i = 0; i < rooms.Count; i++ )
            {
                THSecretWorldRoom room = rooms[i];
                StampRoom( room, stampedObjects, stampedGlitches );
                // The switch is rolled after stamping, so it takes effect from the next room. Each
                // roll below mTemplateVariation picks a template other than the current one when
                // more than one exists.
                if( mRandom.NextDouble() < mSecretWorldData.mTemplateVariation )
                {
                    templateIndex = GetRandomTemplateIndex( templateIndex );
                    mCurrentTemplate = mRoomTemplates[templateIndex];
                    THDebug.Print( "AREAGEN: \tSwitching to template " + mCurrentTemplate.GetName() );
                }

                THMapObject roomObject = room.CreateMapObject();
                roomObjects.Add( roomObject );
            }

            // Stamp doors
            List<THMapObject> doorObjects = mMapGen.GetDoorObjects();
            for( int i = 0; i < doorObjects.Count; i++ )
            {
                THMapObject doorObject = doorObjects[i];
                StampDoorOpening( doorObject );
            }

            // Stamp the secret world exit door
            StampSecretExitObject( mMapGen.GetExitObject() );

            THMapObjectGroup roomObjectGroup = new THMapObjectGroup( roomObjects );
            THMapObjectGroup doorObjectGroup = new THMapObjectGroup( doorObjects );
            THMapObjectGroup objectObjectGroup = new THMapObjectGroup( stampedObjects );
            THMapObjectGroup glitchObjectGroup = new THMapObjectGroup( stampedGlitches );
            List<THMapObject> exitObjects = new List<THMapObject>();
            exitObjects.Add( mMapGen.GetExitObject() );
            THMapObjectGroup secretWorldObjectGroup = new THMapObjectGroup( exitObjects );

            // The same exit object goes into the SecretWorlds group and into
            // mSecretEntranceObjects.
            mTileMap.AddObjectGroup( "Rooms", roomObjectGroup );
            mTileMap.AddObjectGroup( "Doors", doorObjectGroup );
            mTileMap.AddObjectGroup( "Objects", objectObjectGroup );
            mTileMap.AddObjectGroup( "Glitches", glitchObjectGroup );
            mTileMap.AddObjectGroup( "SecretWorlds", secretWorldObjectGroup );
            mSecretEntranceObjects.Add( mMapGen.GetExitObject() );

            // Runs only after all five object groups are registered on mTileMap.
            InitializeMapObjects();

            // Stores a new array holding the tiles as they stand once all stamping is done.
            mTileMap.SetMasterTiles( (THTileMapTile[])( mTileMap.GetTiles().Clone() ) );
        }

        internal void StampRoom( THSecretWorldRoom room, List<THMapObject> objects, List<THMapObject> glitches )
        {
            // Stamps each cell in array order with the template that was current when the room
            // started; the template never changes partway through a room, because Generate
            // switches only between rooms.
            THDebug.Print( "AREAGEN: \t\tStamping room " + room.mName );
            for( int screenIndex = 0; screenIndex < room.mCells.Length; screenIndex++ )
            {
                StampScreen( room, screenIndex, objects, glitches );
            }

            THDebug.Print( "AREAGEN: \t\tDone stamping room." );
        }

        internal void StampScreen( THSecretWorldRoom room, int screenIndex, List<THMapObject> objects, List<THMapObject> glitches )
        {
            THSecretWorldCell cell = room.mCells[screenIndex];
            // Starts at the room's top-left pixel; corridors step right by one screen width per
            // cell and shafts step down by one screen height.
            Point pixelPosition = room.mPixelBounds.Location;
            string templatePosition = null;
            // A one-cell room always gets "Item" or "Single", whatever its type. Multi-cell
            // corridors and shafts map their first, last and middle cells to cap and body
            // positions: a three-cell shaft uses TopCap, Shaft, BottomCap, and a two-cell corridor
            // uses LeftCap, RightCap.
            if( room.mCells.Length == 1 )
            {
                if( room.mType == THSecretWorldRoomType.PRIMARYITEM )
                {
                    templatePosition = "Item";
                }
                else
                {
                    templatePosition = "Single";
                }
            }
            else if( room.mType == THSecretWorldRoomType.CORRIDOR )
            {
                pixelPosition.X += screenIndex * SCREEN_WIDTH;
                if( screenIndex == 0 )
                {
                    templatePosition = "LeftCap";
                }
                else if( screenIndex == room.mCells.Length - 1 )
                {
                    templatePosition = "RightCap";
                }
                else
                {
                    templatePosition = "Corridor";
                }
            }
            else if( room.mType == THSecretWorldRoomType.SHAFT )
            {
                pixelPosition.Y += screenIndex * SCREEN_HEIGHT;
                if( screenIndex == 0 )
                {
                    templatePosition = "TopCap";
                }
                else if( screenIndex == room.mCells.Length - 1 )
                {
                    templatePosition = "BottomCap";
                }
                else
                {
                    templatePosition = "Shaft";
                }
            }

            // Null when no pooled template offers this position without blocking the cell's door
            // walls; the screen is then left unstamped.
            THScreenStamp randomStamp = GetRandomStamp( mCurrentTemplate, ref cell, templatePosition );
            if( randomStamp == null )
            {
                THDebug.Print( "AREAGEN: \t\t\tNo stamp for position " + templatePosition + ", leaving screen " + screenIndex + " empty." );
                return;
            }
            THScreenStamp visualVariant = null;
            // A name mismatch means the stamp came from the pool fallback. A same-position stamp
            // of the current template, picked without door filtering, is then kept to repaint the
            // visuals later.
            if( randomStamp.mTemplateName != mCurrentTemplate.GetName() )
            {
                // We found no alternative stamps. Go look for visual alternatives
                visualVariant = mCurrentTemplate.GetRandomStamp( mRandom, templatePosition );
            }

            THDebug.Print( "AREAGEN: \t\t\tStamping screen " + screenIndex + " with stamp " + randomStamp.mName );
            // This offset moves anything inside the stamp's source bounds onto this screen. A
            // stamp at (640, 0) placed at (1280, 480) gives an offset of (640, 480), so an object
            // at (700, 32) lands at (1340, 512).
            Point screenOffset = new Point( pixelPosition.X - randomStamp.mBounds.X, pixelPosition.Y - randomStamp.mBounds.Y );
            Rectangle stampTileBounds = randomStamp.mBounds;
            stampTileBounds.X /= 16;
            stampTileBounds.Y /= 16;
            stampTileBounds.Width /= 16;
            stampTileBounds.Height /= 16;
            // From here pixelPosition holds tile coordinates, and both CopyTiles and the later
            // CopyTileVisuals use it in that form.
            pixelPosition.X /= 16;
            pixelPosition.Y /= 16;

            // Copy the tiles
            THDebug.Print( "AREAGEN: \t\t\t\tCopying tiles." );
            mTileMap.CopyTiles( mSecretTileMap, stampTileBounds, pixelPosition );

            // Copy the objects
            List<THMapObject> objectsInBounds = mSecretTileMap.GetObjectsInBounds( "Objects", randomStamp.mBounds );
            List<THMapObject> shiftedObjects = new List<THMapObject>();
            THDebug.Print( "AREAGEN: \t\t\t\tCopying mapobjects." );
            for( int i = 0; i < objectsInBounds.Count; i++ )
            {
                THMapObject emptyObject = objectsInBounds[i];
                THDebug.Print( "AREAGEN: \t\t\t\tCopying object " + i );
                THMapObject filledObject = emptyObject.ShallowClone();
                filledObject.mObjectData.mXPixels += screenOffset.X;
                filledObject.mObjectData.mYPixels += screenOffset.Y;
                if( emptyObject.mType == THMapObjectType.SecretWorldItem )
                {
                    THDebug.Print( "AREAGEN: \t\t\t\tObject was a secret world item." );
                    // Without an item pool the object keeps its SecretWorldItem type; with one, it
                    // becomes an Item named from this area's save data.
                    if( cell.mItemPool != null )
                    {
                        THSecretWorldSaveData saveData = THGame.mGame.GetCurrentSave().GetSecretWorldSaveData( mName );
                        filledObject.mType = THMapObjectType.Item;
                        THDebug.Print( "AREAGEN: \t\t\t\tGot secret world save data for area " + mName );
                        // Only the exact pool name "PrimaryItem" takes the primary item; any other
                        // non-null pool takes the secondary one.
                        if( cell.mItemPool == "PrimaryItem" )
                        {
                            THDebug.Print( "AREAGEN: \t\t\t\tStamping PrimaryItem: " + saveData.mPrimaryItem );
                            filledObject.mName = saveData.mPrimaryItem;
                        }
                        else
                        {
                            THDebug.Print( "AREAGEN: \t\t\t\tStamping SecondaryItem: " + saveData.mSecondaryItem );
                            filledObject.mName = saveData.mSecondaryItem;
                        }

                        // A new THTileProperties built from the source object's properties is
                        // assigned, so the Type and Name set here go on an instance held by
                        // filledObject.
                        THTileProperties filledProperties = new THTileProperties( emptyObject.mTileProperties );
                        filledProperties.mType = filledObject.mType;
                        filledProperties.SetProperty( "Type", filledObject.mType.ToString() );
                        filledProperties.SetProperty( "Name", filledObject.mName );

                        filledObject.mTileProperties = filledProperties;
                    }
                }

                shiftedObjects.Add( filledObject );
            }

            objects.AddRange( shiftedObjects );

            // Copy the glitches
            List<THMapObject> glitchesInBounds = mSecretTileMap.GetObjectsInBounds( "Glitches", randomStamp.mBounds );
            List<THMapObject> shiftedGlitches = new List<THMapObject>();
            // Glitches get the same offset as objects but no item handling.
            for( int i = 0; i < glitchesInBounds.Count; i++ )
            {
                THMapObject glitchObject = glitchesInBounds[i];
                THMapObject filledObject = glitchObject.ShallowClone();
                filledObject.mObjectData.mXPixels += screenOffset.X;
                filledObject.mObjectData.mYPixels += screenOffset.Y;
                shiftedGlitches.Add( filledObject );
            }

            glitches.AddRange( shiftedGlitches );

            // Do another visual replace if necessary
            if( visualVariant != null || mRandom.NextDouble() < mSecretWorldData.mTemplateVisualVariation )
            {
                if( visualVariant != null )
                {
                    randomStamp = visualVariant;
                }
                else
                {
                    randomStamp = GetRandomStamp();
                }

                stampTileBounds = randomStamp.mBounds;
                stampTileBounds.X /= 16;
                stampTileBounds.Y /= 16;
                stampTileBounds.Width /= 16;
                stampTileBounds.Height /= 16;

                // Reuses the tile-space pixelPosition, so the visual stamp covers the same screen
                // as the tiles copied above.
                mTileMap.CopyTileVisuals( mSecretTileMap, stampTileBounds, pixelPosition );
            }
        }

        internal void StampDoorOpening( THMapObject doorObject )
        {
            // Works on the door's bounds in tiles; its own tiles are marked hidden and impassable
            // and given a square collision shape.
            Rectangle placedBounds = doorObject.ConstructBounds();
            placedBounds.X /= 16;
            placedBounds.Y /= 16;
            placedBounds.Width /= 16;
            placedBounds.Height /= 16;

            mTileMap.SetFlags( placedBounds, THTileFlags.FLAG_HIDDEN );
            mTileMap.UnSetFlags( placedBounds, THTileFlags.FLAG_PASSABLE );

            mTileMap.SetCollisionShape( placedBounds, THTileCollisionShape.SQUARE );

            // Clears a 3-tile strip on both sides along the door's longer axis, and a square door
            // counts as vertical. For example, a 4×1 door at tile (10, 5) clears columns 7–9 and
            // 14–16 on row 5.
            if( placedBounds.Width > placedBounds.Height )
            {
                Rectangle lArea = placedBounds;
                lArea.Offset( -3, 0 );
                lArea.Width = 3;
                mTileMap.ClearSolidTiles( lArea );

                Rectangle rArea = placedBounds;
                rArea.Offset( placedBounds.Width, 0 );
                rArea.Width = 3;
                mTileMap.ClearSolidTiles( rArea );
            }
            else
            {
                Rectangle lArea = placedBounds;
                lArea.Offset( 0, -3 );
                lArea.Height = 3;
                mTileMap.ClearSolidTiles( lArea );

                Rectangle rArea = placedBounds;
                rArea.Offset( 0, placedBounds.Height );
                rArea.Height = 3;
                mTileMap.ClearSolidTiles( rArea );
            }
        }
        internal void StampSecretExitObject( THMapObject doorObject )
        {
            // Works on the exit's bounds in tiles; the Wall property decides which 6-tile strip
            // next to it gets cleared.
            Rectangle placedBounds = doorObject.ConstructBounds();
            placedBounds.X /= 16;
            placedBounds.Y /= 16;
            placedBounds.Width /= 16;
            placedBounds.Height /= 16;
            string wall = doorObject.GetProperty( "Wall" );
            // A missing or unrecognized Wall value makes Enum.Parse throw. Any value other than
            // the four single walls leaves the bounds at the exit's own size.
            switch( (THCollisionDirs)Enum.Parse( typeof( THCollisionDirs ), wall, true ) )
            {
                case THCollisionDirs.Left:
                    placedBounds.Width = 6;
                    break;
                case THCollisionDirs.Right:
                    // For a right wall the strip ends at the exit's own column, so an exit at X =
                    // 100 clears columns 95–100; a bottom wall does the same for rows.
                    placedBounds.X -= 5;
                    placedBounds.Width = 6;
                    break;
                case THCollisionDirs.Top:
                    placedBounds.Height = 6;
                    break;
                case THCollisionDirs.Bottom:
                    placedBounds.Y -= 5;
                    placedBounds.Height = 6;
                    break;
                case THCollisionDirs.Left | THCollisionDirs.Bottom:
                    break;
            }

            mTileMap.ClearSolidTiles( placedBounds );
        }

        public THAreaMap GetParentArea()
        {
            return mParentMap;
        }
    }
}
