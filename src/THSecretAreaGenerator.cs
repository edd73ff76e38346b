/*
 * Builds the secret areas of one area map. Generate reads the room stamps of the area's
 * secret-world tile map into named room templates and sorts the map's entrance objects by their
 * Difficulty property. Then, for each secret world in the current save, it picks an unused
 * entrance, carves it into the parent tile map and hands it to a new THSecretArea to generate. One
 * THFastRandom, seeded in Generate, drives the entrance choice, the entrance type and each area's
 * seed, so reordering these calls changes the output for the same seed. The stamping methods
 * convert entrance bounds to 16-pixel tiles and split them into a passable strip against the named
 * wall and a remainder that is made damageable, glitched or left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THSecretAreaGenerator
    {

        THAreaMap mParentMap;
        THAreaMapData mAreaMapData;
        /// <summary>
        /// Both collections hold the same templates: the dictionary finds one by name while stamps
        /// are read, and the list keeps them in first-seen order for GetPhysicalRoomTemplates.
        /// </summary>
        Dictionary<string, THRoomTemplate> mRoomTemplateDictionary = new Dictionary<string, THRoomTemplate>();
        List<THRoomTemplate> mRoomTemplates = new List<THRoomTemplate>();
        List<THMapObject> mEntranceObjects = new List<THMapObject>();
        /// <summary>
        /// Keyed by each entrance's Difficulty property exactly as written in the map;
        /// SelectEntrance looks up with the secret world's mDifficulty, so the two spellings must
        /// match, case included.
        /// </summary>
        Dictionary<string, List<THMapObject>> mEntranceObjectsByDifficulty = new Dictionary<string, List<THMapObject>>();
        /// <summary>
        /// Types are removed as they are used, so of the three Easy types the first two Easy
        /// entrances get two different types and the third and every later one get the type left
        /// over.
        /// </summary>
        Dictionary<string, List<THSecretEntranceStampType>> mEntranceTypesByDifficulty = new Dictionary<string, List<THSecretEntranceStampType>>();
        /// <summary>
        /// Created only in Generate, so SelectEntrance and StampSecretEntranceObject rely on
        /// Generate having run first.
        /// </summary>
        THFastRandom mRandom;
       
        const float ROOM_TEMPLATE_VARIATION = 0.33f;
        const float STAMP_ALERNATE_VISUALS_CHANCE = 0.4f;

        public THSecretAreaGenerator(THAreaMap parentMap)
        {
            mParentMap = parentMap;
            mAreaMapData = parentMap.GetAreaMapData();
            // These names must match the entrances' Difficulty property, because
            // StampSecretEntranceObject indexes this dictionary directly and throws for any other
            // name.
            mEntranceTypesByDifficulty["Easy"] = new List<THSecretEntranceStampType>() { THSecretEntranceStampType.PASSABLEWALL, THSecretEntranceStampType.DRILLABLEWALL, THSecretEntranceStampType.FLICKERINGWALL };
            mEntranceTypesByDifficulty["Medium"] = new List<THSecretEntranceStampType>() { THSecretEntranceStampType.WALLTELEPORT, THSecretEntranceStampType.CORRUPTEDWALL, THSecretEntranceStampType.DRONEACCESS };
            mEntranceTypesByDifficulty["Hard"] = new List<THSecretEntranceStampType>() { THSecretEntranceStampType.OVERCLOCK };
        }

        /// <summary>
        /// Nothing here clears the template or entrance collections, so a second call on the same
        /// instance adds stamps and entrances to what the first call left.
        /// </summary>
        internal void Generate(int seed)
        {
            THMapObjectGroup objectGroup = mParentMap.GetTileMap().GetObjectGroup("SecretWorlds");
            // Without a SecretWorlds group, a secret-world tile map name or any saved secret world
            // for this area, the method returns before the random generator or tile map is
            // created.
            if (objectGroup == null)
            {
                return;
            }


            if (string.IsNullOrEmpty(mParentMap.GetAreaMapData().mSecretWorldTileMapName))
            {
                return;
            }

            List<THSecretWorldSaveData> secretWorldSaves = THGame.mGame.GetCurrentSave().GetSecretWorldsForArea(mParentMap.GetName());
            

            if (secretWorldSaves.Count == 0)
            {
                THDebug.Print("AREAGEN: No secret areas for " + mParentMap.GetName() + "; exiting.");
                return;
            }

            THDebug.Print("AREAGEN: Generating secret areas for area "+mParentMap.GetName()+ " using seed "+seed);
            mRandom = new THFastRandom(seed);

            // The rooms map is loaded with the parent map's tile set, so its stamps use the same
            // tiles as the area they are placed in.
            THTileMap secretWorldRoomsTileMap = new THTileMap(mParentMap.GetContent(), "Content/Art/TileMaps/" + mAreaMapData.mSecretWorldTileMapName, mParentMap.GetTileMap().GetTileSet());

            // first of all, load all available physical room templates for use in generator
            THDebug.Print("AREAGEN:\tIterating ScreenStamps");

            // Stamps that share a template name are gathered into one THRoomTemplate, each added
            // at its own position.
            foreach (THMapObject stampObject in secretWorldRoomsTileMap.GetObjectGroup("ScreenStamps").GetObjects())
            {
                THScreenStamp screenStamp = new THScreenStamp(stampObject);
                if (!mRoomTemplateDictionary.ContainsKey(screenStamp.mTemplateName))
                {
                    THDebug.Print("AREAGEN\t\tNew template found: " + screenStamp.mTemplateName + "; adding to mRoomTemplates.");
                    THRoomTemplate newTemplate = new THRoomTemplate(screenStamp.mTemplateName);
                    mRoomTemplateDictionary[screenStamp.mTemplateName] = newTemplate;
                    mRoomTemplates.Add(newTemplate);
                }

                THRoomTemplate targetTemplate = mRoomTemplateDictionary[screenStamp.mTemplateName];
                targetTemplate.AddStamp(screenStamp, screenStamp.mPosition);
            }

            // also, load entrance objects
            string entranceName = "SecretWorldEntrance";
            List<THMapObject> _entranceObjects = objectGroup.GetObjects();
            for (int e = 0; e < _entranceObjects.Count; e++)
            {
                THMapObject doorObject = _entranceObjects[e];
                // Renaming by index gives each entrance a name unique within this group; the
                // fourth object, at index 3, becomes SecretWorldEntrance3.
                doorObject.mName = entranceName + e;

                string difficulty = doorObject.GetProperty("Difficulty");
                if (!mEntranceObjectsByDifficulty.ContainsKey(difficulty))
                {
                    mEntranceObjectsByDifficulty[difficulty] = new List<THMapObject>();
                }
                mEntranceObjectsByDifficulty[difficulty].Add(doorObject);
            }

            for (int i = 0; i < secretWorldSaves.Count; i++)
            {
                THSecretWorldSaveData worldData = secretWorldSaves[i];
                THSecretWorldData dataAsset = THGame.mGame.GetSecretWorldManager().GetSecretWorldData(worldData.mSecretWorldName);

                THSecretArea area = new THSecretArea(mParentMap, dataAsset, secretWorldRoomsTileMap, this);

                // select a random entrance of the appropriate difficulty
                THMapObject doorObject = SelectEntrance(dataAsset);

                THMapObjectGroup roomGroup = mParentMap.GetTileMap().GetObjectGroup("Rooms");
                string triggerRoomName = null;
                // The first room whose bounds overlap the door's bounds becomes the trigger room;
                // if no room overlaps, null is passed on to the area.
                foreach (THMapObject room in roomGroup.GetObjects())
                {
                    if (room.ConstructBounds().Intersects(doorObject.ConstructBounds()))
                    {
                        triggerRoomName = room.mName;
                        break;
                    }
                }


                // Stamping draws from mRandom before the next seed is taken, so each area's seed
                // depends on every earlier entrance and type choice.
                StampSecretEntranceObject(doorObject);
                mParentMap.AddSecretArea(doorObject, area);

                // Each area gets a fresh seed from the shared generator instead of the seed passed
                // in, so areas differ from one another while staying reproducible.
                seed = mRandom.Next();
                
                area.Generate(seed, doorObject, triggerRoomName);
            }
        }
 

        /// <summary>
        /// Throws when no entrance of the world's difficulty was loaded. The chosen entrance is
        /// removed from its list, so no two secret worlds share a door. Once a list is empty, any
        /// further pick fails on the list index, so each difficulty needs at least as many entrance
        /// objects as saved worlds of that difficulty.
        /// </summary>
        public THMapObject SelectEntrance(THSecretWorldData secretWorldData)
        {
            if (!mEntranceObjectsByDifficulty.ContainsKey(secretWorldData.mDifficulty))
            {
                throw new Exception("Tried to find entrance of difficulty " + secretWorldData.mDifficulty + ", but it doesn't exist.");
            }
            List<THMapObject> selectionList = mEntranceObjectsByDifficulty[secretWorldData.mDifficulty];

            int index = mRandom.Next(0, selectionList.Count);
            THMapObject selectedObject = selectionList[index];
            selectionList.Remove(selectedObject);
            return selectedObject;
        }

        /// <summary>
        /// Converts the door's pixel rectangle to tiles, picks an entrance type for its difficulty
        /// and passes both to the matching stamp method, which edits the parent tile map in place.
        /// </summary>
        internal void StampSecretEntranceObject(THMapObject doorObject)
        {
            Rectangle bounds = doorObject.ConstructBounds();

            // convert to tiles
            bounds.X /= 16;
            // Integer division truncates, so a door at X 40 with a width of 56 pixels gets tile X
            // 2 and a width of 3.
            bounds.Y /= 16;
            bounds.Width /= 16;
            bounds.Height /= 16;

            string wallStr = doorObject.GetProperty("Wall");
            string difficulty = doorObject.GetProperty("Difficulty");
            // The check uses the width in tiles after conversion, and Hard entrances can get the
            // Overclock stamp, which needs room for a passable band of Width minus 4 plus two
            // damageable tiles.
            if (difficulty == "Hard" && bounds.Width < 7)
            {
                throw new Exception("Hard secret entrances must be at least 7 tiles wide to account for possible Overclock puzzles!");
            }

            // The Wall property is parsed without regard to case, so left and Left both give
            // THCollisionDirs.Left; a missing or unknown name makes Enum.Parse throw.
            THCollisionDirs wall = (THCollisionDirs)Enum.Parse(typeof(THCollisionDirs), wallStr, true);
            List<THSecretEntranceStampType> secretEntranceTypes = mEntranceTypesByDifficulty[difficulty];

            // randomize a secret entrance type
            int random = mRandom.Next(0, secretEntranceTypes.Count);
            THSecretEntranceStampType type = secretEntranceTypes[random];
            // The type is removed from the shared list, so later entrances of this difficulty draw
            // from the remaining types; the last type left stays and is reused.
            if (secretEntranceTypes.Count > 1)
            {
                secretEntranceTypes.Remove(type);
            }

            switch (type)
            {
                case THSecretEntranceStampType.PASSABLEWALL:
                    THDebug.Print("ENTRANCEGEN: Stamping passable wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampPassableSecretEntrance(bounds, wall);
                    break;
                case THSecretEntranceStampType.DRILLABLEWALL:
                    THDebug.Print("ENTRANCEGEN: Stamping drillable wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampDrillableWall(bounds, wall);
                    break;
                case THSecretEntranceStampType.MISSINGWALL:
                    THDebug.Print("ENTRANCEGEN: Stamping missing wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampMissingWall(bounds, wall);
                    break;
                case THSecretEntranceStampType.FLICKERINGWALL:
                    THDebug.Print("ENTRANCEGEN: Stamping flickering wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    // The flickering and corrupted types share StampGlitchedWall and differ only
                    // in the glitch name passed on to the parent map.
                    StampGlitchedWall(bounds, wall, "ADDRESS1FlickerOffToFlickerOn");
                    break;
                case THSecretEntranceStampType.CORRUPTEDWALL:
                    THDebug.Print("ENTRANCEGEN: Stamping corrupted wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampGlitchedWall(bounds, wall, "ADDRESS2NormalToFlickerOn");
                    break;
                case THSecretEntranceStampType.WALLTELEPORT:
                    THDebug.Print("ENTRANCEGEN: Stamping teleportable wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampTeleportableSecretEntrance(bounds, wall);
                    break;
                case THSecretEntranceStampType.OVERCLOCK:
                    THDebug.Print("ENTRANCEGEN: Stamping overclock wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampOverclockSecretEntrance(bounds, wall);
                    break;
                case THSecretEntranceStampType.DRONEACCESS:
                    THDebug.Print("ENTRANCEGEN: Stamping drone wall entrance " + doorObject.mName + " to wall " + wall + " at " + bounds);
                    StampDroneSecretEntrance(bounds, wall);
                    break;
                case THSecretEntranceStampType.PASSWORD:
                    break;
            }
        }   

        /// <summary>
        /// Marks the whole entrance rectangle passable; the wall direction plays no part.
        /// </summary>
        internal void StampPassableSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            mParentMap.GetTileMap().SetFlags(bounds, THTileFlags.FLAG_PASSABLE);
        }

        /// <summary>
        /// Clears the solid tiles over the whole rectangle instead of setting flags; the wall
        /// direction plays no part.
        /// </summary>
        internal void StampMissingWall(Rectangle bounds, THCollisionDirs wall)
        {
            mParentMap.GetTileMap().ClearSolidTiles(bounds);
        }

        /// <summary>
        /// Splits bounds into a strip passableWidth tiles deep on the side named by wall, plus the
        /// rest of the rectangle; for Top and Bottom the depth applies to height. For example, Left
        /// with bounds (10,5,6,3) and width 2 gives passable (10,5,2,3) and solid (12,5,4,3), and
        /// Right gives passable (14,5,2,3) and solid (10,5,4,3). Any other wall value leaves both
        /// outputs equal to bounds.
        /// </summary>
        internal void ComputePassableSecretEntranceBounds(Rectangle bounds, THCollisionDirs wall, int passableWidth, out Rectangle passableBounds, out Rectangle solidBounds)
        {
            passableBounds = bounds;
            solidBounds = bounds;
            switch (wall)
            {
                case THCollisionDirs.Left:
                    passableBounds.Width = passableWidth;
                    solidBounds.X += passableWidth;
                    solidBounds.Width = bounds.Width - passableWidth;
                    break;
                case THCollisionDirs.Right:
                    passableBounds.X += bounds.Width - passableWidth;
                    passableBounds.Width = passableWidth;
                    solidBounds.Width = bounds.Width - passableWidth;
                    break;
                case THCollisionDirs.Top:
                    passableBounds.Height = passableWidth;
                    solidBounds.Y += passableWidth;
                    solidBounds.Height = bounds.Height - passableWidth;
                    break;
                case THCollisionDirs.Bottom:
                    passableBounds.Y += bounds.Height - passableWidth;
                    passableBounds.Height = passableWidth;
                    solidBounds.Height = bounds.Height - passableWidth;
                    break;
            }
        }

        

        /// <summary>
        /// Keeps a two-tile passable strip on the wall side and turns the remainder into breakable
        /// stone: tile properties name the damage type, and the damageable and alternate-render
        /// flags are set on the same tiles.
        /// </summary>
        internal void StampDrillableWall(Rectangle bounds, THCollisionDirs wall)
        {
            int passableWidth = 2;
            Rectangle solidBounds, passableBounds;

            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out passableBounds, out solidBounds);

            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_PASSABLE);

            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            mParentMap.GetTileMap().AddProperties(solidBounds, properties);

            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        /// <summary>
        /// Same split as the drillable wall, but the remainder is handed to the parent map as a
        /// glitch of the given type instead of getting tile flags.
        /// </summary>
        internal void StampGlitchedWall(Rectangle bounds, THCollisionDirs wall, string glitchType)
        {
            int passableWidth = 2;
            Rectangle solidBounds;
            Rectangle passableBounds;

            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out passableBounds, out solidBounds);

            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_PASSABLE);

            // StampGlitch takes pixels, so the tile rectangle is scaled back up by 16: tiles
            // (3,4,4,2) become pixels (48,64,64,32).
            Rectangle pixelBounds = solidBounds;
            pixelBounds.X *= 16;
            pixelBounds.Y *= 16;
            pixelBounds.Width *= 16;
            pixelBounds.Height *= 16;

            mParentMap.StampGlitch(pixelBounds, glitchType);
        }

        /// <summary>
        /// For a Left or Right wall this leaves exactly one tile unflagged at the far end; a width
        /// of 5 gives 4 passable columns and 1 column kept as the tile map had it.
        /// </summary>
        internal void StampTeleportableSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            int passableWidth = bounds.Width - 1;
            Rectangle solidBounds, passableBounds;

            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out passableBounds, out solidBounds);

            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_PASSABLE);
        }

        /// <summary>
        /// For a Left wall of width 8 the bands run from the wall side: tiles 0 to 3 passable
        /// (Width minus 4), tiles 4 to 5 breakable stone, and tiles 6 to 7 left as they were. The
        /// 7-tile minimum for Hard keeps the passable band at least 3 wide.
        /// </summary>
        internal void StampOverclockSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            // stamps a passable door with an additional damageable tile.
            int bigPassableWidth = bounds.Width - 4;
            int smallPassableWidth = 2;

            Rectangle smallBounds;
            Rectangle bigBounds;
            Rectangle leftoverBounds;

            ComputePassableSecretEntranceBounds(bounds, wall, bigPassableWidth, out bigBounds, out smallBounds);
            mParentMap.GetTileMap().SetFlags(bigBounds, THTileFlags.FLAG_PASSABLE);

            // smallBounds is read as the input before the call writes it as an out parameter, so
            // this second split cuts the remainder of the first: its two wall-side tiles become
            // leftoverBounds, and the far part is written back to smallBounds and left untouched.
            ComputePassableSecretEntranceBounds(smallBounds, wall, smallPassableWidth, out leftoverBounds, out smallBounds);

            // this one is stamped as damageable.
            
            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            mParentMap.GetTileMap().AddProperties(leftoverBounds, properties);
            mParentMap.GetTileMap().SetFlags(leftoverBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(leftoverBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        /// <summary>
        /// Only one row (Left or Right wall) or one column (Top or Bottom wall) of the remainder
        /// becomes breakable stone, taken at its top or left edge; for example, Left with (0,0,5,3)
        /// gives passable (0,0,2,3) and stone (2,0,3,1).
        /// </summary>
        internal void StampDroneSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            int passableWidth = 2;
            // if the wall is vertical, then the solid portion of the wall is only 1 tile high.
            Rectangle solidBounds, passableBounds;

            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out passableBounds, out solidBounds);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_PASSABLE);
            if (wall == THCollisionDirs.Left || wall == THCollisionDirs.Right)
            {
                solidBounds.Height = 1;
            }
            else
            {
                solidBounds.Width = 1;
            }

            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            mParentMap.GetTileMap().AddProperties(solidBounds, properties);
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        /// <summary>
        /// Returns the generator's own list rather than a copy, and it holds templates only after
        /// Generate has read the stamps.
        /// </summary>
        public List<THRoomTemplate> GetPhysicalRoomTemplates()
        {
            return mRoomTemplates;
        }
    }
}
