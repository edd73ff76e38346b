using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Loads room templates from a separate stamps map, pairs each saved secret world with a level
    /// entrance of matching difficulty, and stamps a random kind of entrance into the level's tile
    /// map. One instance holds the state for one parent map. Entrances are removed from their
    /// lists once used, so each one is handed out only once per instance. Entrance kinds are
    /// removed too, except the last kind left for a difficulty, which stays reusable.
    /// </summary>
    class THSecretAreaGenerator
    {
        // We allow for adding in new variants to rooms by padding
        // the number of templates in the list by a factor, and then
        // populating that with duplicates, so the game has a chance
        // of using the original version OR one of the variants.
        const float ROOM_TEMPLATE_VARIATION = 0.33f; // 33% chance of variation.
        const float STAMP_ALERNATE_VISUALS_CHANCE = 0.4f; // 40% chance of picking a different variant if possible.

        /// <summary>
        /// Owns the tile map and object groups that every stamp writes into.
        /// </summary>
        THAreaMap mParentMap;
        THAreaMapData mAreaMapData;
        /// <summary>
        /// Assigned only inside Generate, so SelectEntrance and StampSecretEntranceObject must not
        /// run before it.
        /// </summary>
        THFastRandom mRandom;

        // Room templates.
        Dictionary<string, THRoomTemplate> mRoomTemplateDictionary = new Dictionary<string, THRoomTemplate>();
        List<THRoomTemplate> mRoomTemplates = new List<THRoomTemplate>(); // <! so we can buid the final physical room templates.

        // Entrances.

        // This list contains loaded entrance objects and their
        // difficulty as parsed from the EXPORTED object layers
        // AFTER executing the GeneratedScript.
        // The entrance objects need the Difficulty custom property.
        List<THMapObject> mEntranceObjects = new List<THMapObject>();
        // This dictionary is filled by sorting the entrances
        // according to their difficulty.
        Dictionary<string, List<THMapObject>> mEntranceObjectsByDifficulty = new Dictionary<string,List<THMapObject>>();
        // This dictionary contains the list of entrance stamps that
        // can be used for a given difficulty. The game will pick from
        // these lists at random during actual entrance stamping. These
        // entrance functions are BLIND to what room template they are
        // being stamped into. The world gen code will work to find a valid
        // permutation of entrances according to each logic state, but the entrance
        // functions are BLIND to the logic state and depend on the difficulty
        // property for exits.
        Dictionary<string, List<THSecretEntranceStampType>> mEntranceTypesByDifficulty = new Dictionary<string, List<THSecretEntranceStampType>>();

        /// <summary>
        /// Entrance kinds are keyed by the same strings an entrance object's Difficulty property
        /// must hold: "Easy", "Medium" or "Hard". Any other value fails the lookup while stamping.
        /// </summary>
        public THSecretAreaGenerator(THAreaMap parentMap)
        {
            mParentMap = parentMap;
            mAreaMapData = parentMap.GetAreaMapData();

            mEntranceTypesByDifficulty["Easy"] = new List<THSecretEntranceStampType>() {
                THSecretEntranceStampType.PASSABLEWALL,
                THSecretEntranceStampType.DRILLABLEWALL,
                THSecretEntranceStampType.FLICKERINGWALL,
            };

            mEntranceTypesByDifficulty["Medium"] = new List<THSecretEntranceStampType>() {
                THSecretEntranceStampType.WALLTELEPORT,
                THSecretEntranceStampType.CORRUPTEDWALL,
                THSecretEntranceStampType.DRONEACCESS,
            };

            mEntranceTypesByDifficulty["Hard"] = new List<THSecretEntranceStampType>() {
                THSecretEntranceStampType.OVERCLOCK,
            };
        }

        /// <summary>
        /// Returns early, stamping nothing, when the level has no SecretWorlds group, when no
        /// secret world tile map is named, or when the save lists no secret worlds for this area.
        /// Everything random comes from mRandom, so the same seed and save give the same layout.
        /// </summary>
        internal void Generate(int seed)
        {
            THMapObjectGroup secretWorldGroup = mParentMap.GetTileMap().GetObjectGroup("SecretWorlds");
            if (secretWorldGroup == null)
            {
                // No secret worlds to generate.
                return;
            }

            if (String.IsNullOrEmpty(mParentMap.GetAreaMapData().mSecretWorldTileMapName))
            {
                // No secret worlds to generate.
                return;
            }
            
            List<THSecretWorldSaveData> secretWorldToGenerate = THGame.mGame.GetCurrentSave().GetSecretWorldsForArea(mParentMap.GetName());
            
            // Check to see if there are any secret areas to generate first thing.
            if (secretWorldToGenerate.Count == 0)
            {
                THDebug.Print("AREAGEN: No secret areas for " + mParentMap.GetName() + "; exiting.");
                return;
            }

            // Prepare a local RNG to ensure that calls across the system don't modify things
            // that are supposed to be predictable, which could lead to odd behavior!
            THDebug.Print(String.Format("AREAGEN: Generating secret areas for area {0} using seed {1}", mParentMap.GetName(), seed));
            // Built only after the early exits, so areas with no secret worlds never create an
            // RNG.
            mRandom = new THFastRandom(seed);

            // 1. Load the ScreenStamps tileMap.
            THTileMap screenStampsTileMap = new THTileMap(mParentMap.GetContent(), "Content/Art/TileMaps/" + mAreaMapData.mSecretWorldTileMapName, mParentMap.GetTileMap().GetTileSet());
            // 2. Create the mutable templates.
            THDebug.Print("AREAGEN:\tIterating ScreenStamps");
            // Several stamps may share a template name. They merge into one THRoomTemplate, and
            // mRoomTemplates keeps the order in which each name first appears.
            THMapObjectGroup screenStampsGroup = screenStampsTileMap.GetObjectGroup("ScreenStamps");
            foreach (THMapObject mapObject in screenStampsGroup.GetObjects())
            {
                THScreenStamp screenStamp = new THScreenStamp(mapObject);
                THRoomTemplate roomTemplate;
                // Check to see if this is a new template.
                if (!mRoomTemplateDictionary.ContainsKey(screenStamp.mTemplateName))
                {
                    THDebug.Print("AREAGEN\t\tNew template found: " + screenStamp.mTemplateName + "; adding to mRoomTemplates.");
                    // Generate the new screen template.
                    roomTemplate = new THRoomTemplate(screenStamp.mTemplateName);
                    mRoomTemplateDictionary[screenStamp.mTemplateName] = roomTemplate;
                    mRoomTemplates.Add(roomTemplate);
                }
                else
                {
                    roomTemplate = mRoomTemplateDictionary[screenStamp.mTemplateName];
                }
                // Stamp it!
                roomTemplate.AddStamp(screenStamp, screenStamp.mPosition);
            }

            {
                // 3. Gather all the SecretWorldEntrances.
                string objectNameRadix = "SecretWorldEntrance";
                // Each entrance is renamed by its list position, for example SecretWorldEntrance0,
                // SecretWorldEntrance1, so names stay unique even when the map repeats them.
                List<THMapObject> entrances = secretWorldGroup.GetObjects();
                for (int i = 0; i < entrances.Count; ++i)
                {
                    THMapObject entrance = entrances[i];
                    // The entrance needs a unique name now..
                    entrance.mName = objectNameRadix + i;
                    // Gather the difficulty and if needed, make a list for that dificulty.
                    string difficulty = entrance.GetProperty("Difficulty");
                    // Entrances are grouped under whatever string their Difficulty property holds.
                    // A value that no secret world asks for is never picked.
                    if (!mEntranceObjectsByDifficulty.ContainsKey(difficulty))
                    {
                        mEntranceObjectsByDifficulty[difficulty] = new List<THMapObject>();
                    }
                    mEntranceObjectsByDifficulty[difficulty].Add(entrance);
                }
            }
            // 4. Choose a random permutation of the entrances.
            // 5. Choose a random permutation of the secret worlds.
            foreach (THSecretWorldSaveData secretWorldSave in secretWorldToGenerate)
            {
                // Fetch the original data for this secret world.
                THSecretWorldData secretWorldData = THGame.mGame.GetSecretWorldManager().GetSecretWorldData(secretWorldSave.mSecretWorldName);
                // Create a ocupational secret area collector.
                THSecretArea secretArea = new THSecretArea(mParentMap, secretWorldData, screenStampsTileMap, this);
                // Assign it an entrance.
                THMapObject selectedEntrance = SelectEntrance(secretWorldData);

                // Determine its connectivity with area rooms.
                THMapObjectGroup roomsLayer = mParentMap.GetTileMap().GetObjectGroup("Rooms");
                // Stays null when the entrance overlaps no room in the Rooms layer. Only the first
                // overlapping room is kept.
                string roomConnectedTo = null;
                foreach (THMapObject room in roomsLayer.GetObjects())
                {
                    if (room.ConstructBounds().Intersects(selectedEntrance.ConstructBounds()))
                    {
                        roomConnectedTo = room.mName;
                        break;
                    }
                }
                // 6. Stamp the entrances.
                StampSecretEntranceObject(selectedEntrance);
                // 7. place the altered room templates (and by extension their conncetion points).
                // Add the entrance to a group.
                // Probably need to rename this later from MapObjects to something more
                // indicative of a group.
                mParentMap.AddSecretArea(selectedEntrance, secretArea);
                // 8. Place the connection layout using the permutation of entrances and secret rooms with points of interest.
                seed = mRandom.Next(); // get a new seed for the next secret world generation.
                // Each secret area gets a fresh seed drawn from mRandom in save order. Reordering
                // these calls, or drawing from mRandom elsewhere in the loop, shifts every later
                // area.
                secretArea.Generate(seed, selectedEntrance, roomConnectedTo);
                // 9. Add the resulting rooms to the secret area that's being managed.
            }
        }

        /// <summary>
        /// Throws when no entrance exists for the difficulty, including when every entrance of that
        /// difficulty was already taken by an earlier secret world in this run.
        /// </summary>
        public THMapObject SelectEntrance(THSecretWorldData secretWorldData)
        {
            if (!mEntranceObjectsByDifficulty.ContainsKey(secretWorldData.mDifficulty))
            {
                throw new Exception("Tried to find entrance of difficulty " + secretWorldData.mDifficulty + ", but it doesn't exist.");
            }
            
            // This is the stored list itself, so the Remove below changes the dictionary and the
            // same entrance can't be picked twice.
            List<THMapObject> availableEntrances = mEntranceObjectsByDifficulty[secretWorldData.mDifficulty];
            // Select a random one.
            int chosenIndedx = mRandom.Next(0, availableEntrances.Count);
            THMapObject chosenEntrance = availableEntrances[chosenIndedx];

            // This circumvents any need to trace back the chosen entrances.
            availableEntrances.Remove(chosenEntrance);
            return chosenEntrance;
        }

        /// <summary>
        /// Bounds arrive in pixels and are turned into 16-pixel tiles with integer division, which
        /// truncates. For example, x = 120 gives tile 7 and width 40 gives 2 tiles.
        /// </summary>
        internal void StampSecretEntranceObject(THMapObject doorObject)
        {
            // Convert the pixels to tiles...
            Rectangle bounds = doorObject.ConstructBounds();
            bounds.X /= 16; bounds.Y /= 16; bounds.Width /= 16; bounds.Height /= 16;

            string wallString = doorObject.GetProperty("Wall");
            string difficulty = doorObject.GetProperty("Difficulty");
            // Checked against the width in tiles. An Overclock stamp keeps 4 tiles back from the
            // opening, so narrower walls leave no room for the rest.
            if (difficulty == "Hard" && bounds.Width < 7)
            {
                throw new Exception("Hard secret entrances must be at least 7 tiles wide to account for possible Overclock puzzles!");
            }
            // The Wall property is parsed case-insensitively and must name a THCollisionDirs
            // member, otherwise Enum.Parse throws.
            THCollisionDirs wall = (THCollisionDirs)Enum.Parse(typeof(THCollisionDirs), wallString, true);
            // Choose one of the possible entrances.
            List<THSecretEntranceStampType> availableEntranceTypes = mEntranceTypesByDifficulty[difficulty];
            // Select a random one.
            int chosenIndedx = mRandom.Next(0, availableEntranceTypes.Count);
            THSecretEntranceStampType chosenEntrance = availableEntranceTypes[chosenIndedx];
            // Removes the kind from the shared per-difficulty list, so each entrance kind is used
            // at most once per generator until only one kind is left, which is then reused.
            if (availableEntranceTypes.Count > 1)
            {
                availableEntranceTypes.Remove(chosenEntrance);
            }
            
            // MISSINGWALL and PASSWORD are handled here but are not in any difficulty list, so
            // this method never chooses them. PASSWORD stamps nothing.
            switch (chosenEntrance)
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

        internal void StampPassableSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            // This one's easy.
            mParentMap.GetTileMap().SetFlags(bounds, THTileFlags.FLAG_PASSABLE);
        }

        internal void StampMissingWall(Rectangle bounds, THCollisionDirs wall)
        {
            // This one's easy too.
            mParentMap.GetTileMap().ClearSolidTiles(bounds);
        }

        /// <summary>
        /// Splits bounds into a strip passableWidth deep on the wall side and the remainder. For
        /// example, with bounds X=10, W=5 and width 2: Left gives a strip at X=10 W=2 and a
        /// remainder at X=12 W=3. Right gives a strip at X=13 W=2 and a remainder at X=10 W=3. Any
        /// other wall value returns bounds unchanged for both outputs.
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
                    passableBounds.X += (bounds.Width - passableWidth);
                    passableBounds.Width = passableWidth;
                    solidBounds.Width = bounds.Width - passableWidth;
                    break;
                case THCollisionDirs.Top:
                    passableBounds.Height = passableWidth;
                    solidBounds.Y += passableWidth;
                    solidBounds.Height = bounds.Height - passableWidth;
                    break;
                case THCollisionDirs.Bottom:
                    passableBounds.Y += (bounds.Height - passableWidth);
                    passableBounds.Height = passableWidth;
                    solidBounds.Height = bounds.Height - passableWidth;
                    break;
            }
        }

        internal void StampDrillableWall(Rectangle bounds, THCollisionDirs wall)
        {
            // Like most things, drillable walls need to be two tiles. However, they differ from crumble walls in that
            // they are sensitive to the layout of the geometry under them, as well as their base tiles as well.
            // Base tiles for breakable walls are almost always 2 tiles wide, so stamping it as wide as possible is fine
            // for now.
            Rectangle passableBounds, solidBounds;
            // The arguments are given in swapped order, so solidBounds receives the 2-tile strip
            // against the wall, which is made passable, and passableBounds receives the remainder,
            // which becomes breakable stone.
            ComputePassableSecretEntranceBounds(bounds, wall, 2, out solidBounds, out passableBounds);
            
            // Set the passables.
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_PASSABLE);

            // Set the base tile and stash it away in case we need it later for recursive stamping, 
            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            // The remainder is tagged as damageable BreakableStone and drawn with the alternate
            // render flag, so the player has to break it to get through.
            mParentMap.GetTileMap().AddProperties(passableBounds, properties);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        internal void StampGlitchedWall(Rectangle bounds, THCollisionDirs wall, string glitchType)
        {
            // Like most things, glitchy walls need to be two tiles. However, they differ from crumble walls in that
            // they are sensitive to the layout of the geometry under them, as well as their base tiles as well.
            // Base tiles for breakable walls are almost always 2 tiles wide, so stamping it as wide as possible is fine
            // for now.
            Rectangle passableBounds, solidBounds;
            // The same swapped order applies here: the 2-tile strip becomes passable and the
            // remainder becomes the glitch area.
            ComputePassableSecretEntranceBounds(bounds, wall, 2, out solidBounds, out passableBounds);
            // Set the passables.
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_PASSABLE);

            // Convert to pixel bounds.
            Rectangle glitchBounds = passableBounds;
            // The glitch is stamped in pixel space, so the tile rectangle is scaled back up by 16.
            glitchBounds.X *= 16; glitchBounds.Y *= 16; glitchBounds.Width *= 16; glitchBounds.Height *= 16;

            // Stamp a glitch at those bounds.
            mParentMap.StampGlitch(glitchBounds, glitchType);
        }

        internal void StampTeleportableSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            Rectangle passableBounds, solidBounds;
            // Uses the width even for Top or Bottom walls. Everything except one tile is made
            // passable.
            int passableWidth = bounds.Width - 1;
            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out solidBounds, out passableBounds);
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_PASSABLE);
        }

        internal void StampOverclockSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            Rectangle passableBounds, solidBounds;
            // Example with Left and 7 tiles: the outer 3 tiles become passable and the inner 4
            // remain.
            int passableWidth = bounds.Width - 4;
            ComputePassableSecretEntranceBounds(bounds, wall, passableWidth, out solidBounds, out passableBounds);
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_PASSABLE);

            // Open up 2 more tiles like the cloneable.
            int effectivePassableWidth = 2;
            Rectangle empty;
            // Here the strip goes into passableBounds, so the 2 tiles of the remaining 4 nearest
            // the wall become breakable. In the 7-tile example that is X+3 and X+4.
            ComputePassableSecretEntranceBounds(passableBounds, wall, effectivePassableWidth, out passableBounds, out empty);

            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            mParentMap.GetTileMap().AddProperties(passableBounds, properties);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        internal void StampDroneSecretEntrance(Rectangle bounds, THCollisionDirs wall)
        {
            Rectangle passableBounds, solidBounds;
            // The swapped order again: the 2-tile strip is made passable and the rest is narrowed
            // below.
            ComputePassableSecretEntranceBounds(bounds, wall, 2, out solidBounds, out passableBounds);
            
            // Set the passables.
            mParentMap.GetTileMap().SetFlags(solidBounds, THTileFlags.FLAG_PASSABLE);

            // Just remove one of the blocks of tiles we moved.
            if (wall == THCollisionDirs.Left || wall == THCollisionDirs.Right)
            {
                // For side walls only the top row of the remainder becomes breakable. For Top and
                // Bottom walls only its left column does.
                passableBounds.Height = 1;
            }
            else
            {
                passableBounds.Width = 1;
            }

            // Set the base tile and stash it away in case we need it for later recursive stamping, 
            THTileProperties properties = new THTileProperties();
            properties.SetProperty("Type", "Damageable");
            properties.SetProperty("DamageableType", "BreakableStone");
            mParentMap.GetTileMap().AddProperties(passableBounds, properties);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_DAMAGEABLE);
            mParentMap.GetTileMap().SetFlags(passableBounds, THTileFlags.FLAG_ALTERNATE_RENDER);
        }

        public List<THRoomTemplate> GetPhysicalRoomTemplates()
        {
            return mRoomTemplates;
        }
    }
}
