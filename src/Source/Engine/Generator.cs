/*
 * Builds a seeded item-to-location assignment for a randomizer. The constructor seeds a Pcg
 * generator, sends every location in LocationData.AllLocations through RandomizeItems, then saves
 * a log and writes OutputDict, which maps each location's VanillaItemName to the chosen item name.
 * Until the difficulty's required Powers are all held, location ID bands each force one power at
 * the band's last ID when it is still missing, possibly moving it to an earlier reachable slot;
 * after that every location takes a random item. AcquiredPowers, ItemPool, ProgressionalSlots and
 * OutputDict are shared mutable state that every placement updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Security.AccessControl;


namespace WelveRex.Source.Engine
{
    public class Generator
    {
        /// <summary>
        /// Bit flags OR-ed together from every item placed so far; CheckPowers reads them, and
        /// CanPlace is given them to decide what is reachable.
        /// </summary>
        public Powers AcquiredPowers;

        private Pcg rand;
        private int seed;
        /// <summary>
        /// Working copy of the difficulty's item list, read from settings at construction. The List
        /// constructor copies the references, so RemoveItem shrinks this pool without touching the
        /// static ItemData list, and GetItemByName still finds the same instances there.
        /// </summary>
        private List<Item> ItemPool = new List<Item>(GetItemPool(THGame.mGame.GetSettingsData().mRandomizerDifficulty));
        /// <summary>
        /// IDs of locations holding a progressional placement; SwapItems and GoModeSwapItems never
        /// pick these as swap targets.
        /// </summary>
        private List<int> ProgressionalSlots = new List<int>();
        private RandomizerUtilities utils = new RandomizerUtilities();

        /// <summary>
        /// Keyed by a location's VanillaItemName and valued by the name of the item placed there;
        /// written out as XML once generation ends.
        /// </summary>
        public SerializableDictionary<string, string> OutputDict = new SerializableDictionary<string, string>();

        /// <summary>
        /// Refreshed before each location in RandomizeItems; once true, LogPowers adds a separator
        /// after each item choice.
        /// </summary>
        private bool AllPowersCollected;

        private string temp_text = "";

        /// <summary>
        /// Order matters: rand must exist before RandomizeItems draws from it, and the log and XML
        /// are saved only after every location is filled.
        /// </summary>
        public Generator(int seed_value)
        {
            this.seed = seed_value;

            rand = new Pcg(seed);

            RandomizeItems();

            utils.SaveLog();

            utils.SaveXML(OutputDict);
        }

        /// <summary>
        /// Settings other than CASUAL and ADVANCED fall through to HardItems. The setting is read
        /// on every call, so GetItemByName follows the current setting while ItemPool keeps its
        /// construction-time list.
        /// </summary>
        public static List<Item> GetItemPool()
        {
            if(THGame.mGame.GetSettingsData().mRandomizerDifficulty == RandomizerDifficultySetting.CASUAL)
            {
                return ItemData.EasyItems;
            }
            else if(THGame.mGame.GetSettingsData().mRandomizerDifficulty == RandomizerDifficultySetting.ADVANCED)
            {
                return ItemData.NormalItems;
            }
            else
            {
                return ItemData.HardItems;
            }
        }

        public static List<Item> GetItemPool(RandomizerDifficultySetting diff)
        {
            if (diff == RandomizerDifficultySetting.CASUAL)
            {
                return ItemData.EasyItems;
            }
            else if (diff == RandomizerDifficultySetting.ADVANCED)
            {
                return ItemData.NormalItems;
            }
            else
            {
                return ItemData.HardItems;
            }
        }

        public static List<Location> GetLocationPool()
        {
            return LocationData.AllLocations;
        }

        public Item GetItemByName(string name)
        {
            // Searches the full static list rather than the shrinking ItemPool, so names of
            // already placed items still resolve. The first match wins for duplicate names, and
            // [0] throws ArgumentOutOfRangeException when no item has the name.
            return GetItemPool().FindAll(item => item.Name == name)[0];
        }

        public Location GetLocationById(int id)
        {
            // The first location with a matching ID is returned; [0] throws
            // ArgumentOutOfRangeException when none matches.
            return GetLocationPool().FindAll(location => location.LocationId == id)[0];
        }

        internal void RemoveItem(Item _item)
        {
            // IndexOf compares by reference because Item doesn't override Equals; an item already
            // removed gives -1, and RemoveAt then throws.
            ItemPool.RemoveAt(ItemPool.IndexOf(_item));
        }

        internal void AddPowers(Item _item)
        {
            if(_item.ProvidesPowers != Powers.None)
            {
                AcquiredPowers |= _item.ProvidesPowers;
            }
        }

        internal void AddProgressionalSlot(int _locationId)
        {
            if(!ProgressionalSlots.Contains(_locationId))
            {
                ProgressionalSlots.Add(_locationId);
            }
        }

        /// <summary>
        /// True only when the location has no progressional placement recorded.
        /// </summary>
        internal bool CanSwap(int _locationId)
        {
            if(ProgressionalSlots.Contains(_locationId))
            {
                return false;
            }

            return true;
        }

        public Item GetRandomItem(Location _location)
        {
            // Skips pool items whose name already appears as a value in OutputDict, so a name
            // assigned elsewhere isn't drawn again.
            List<Item> filtered = ItemPool.FindAll(item => (!OutputDict.ContainsValue(item.Name)));
            Item item = null;

            // Up to filtered.Count draws: a non-progressional item is accepted at once, but a
            // progressional one only if the location's CanPlace passes for current powers.
            // CanPlace doesn't depend on the drawn item, so when it fails the loop keeps drawing
            // until a non-progressional item appears or the draws run out. The last draw is then
            // returned even if it is progressional, and RandomizeItem rechecks it.
            for (int i = 0; i < filtered.Count; i++)
            {
                item = filtered[rand.Next(0, filtered.Count)];

                if (item.IsProgressional)
                {
                    if (_location.CanPlace(AcquiredPowers, GetRandomizerDifficulty()))
                        break;
                }
                else
                {
                    break;
                }
            }

            LogPowers();
            // With an empty filtered list no draw happens, item stays null and this line throws
            // NullReferenceException.
            temp_text = ("Item Choice: " + item.Name);
            utils.LogEntry(temp_text);

            return item;
        }

        public Item GetRandomItem(Location _location, Powers required_power)
        {
            // Draws only from items whose flags include required_power, without the OutputDict
            // name filter; the draw loop works as in the other overload.
            List<Item> filtered = ItemPool.FindAll(item => item.Provides(required_power));
            Item item = null;

            for (int i = 0; i < filtered.Count; i++)
            {
                item = filtered[rand.Next(0, filtered.Count)];

                if(item.IsProgressional)
                {
                    if (_location.CanPlace(AcquiredPowers, GetRandomizerDifficulty()))
                        break;
                }
                else
                {
                    break;
                }

                
            }

            LogPowers();
            temp_text = ("Item Choice: " + item.Name);
            utils.LogEntry(temp_text);

            return item;
        }

        public void LogPowers()
        {
            // Adds a visual break in the log once generation has switched to plain random
            // placement.
            if (AllPowersCollected)
            {
                utils.LogEntry("==========================================================================================================================");
            }
        }

        public void RandomizeItems()
        {
            RandomizerDifficultySetting difficulty = GetRandomizerDifficulty();

            // Flags that must all be held before every location switches to plain random
            // placement.
            Powers RequiredPowers = GetRequiredPowers(difficulty);

            foreach (var currentLocation in GetLocationPool())
            {
                // Recomputed for each location. CheckPowers logs its banner each time it returns
                // true, so after the switch the banner repeats for every remaining location.
                AllPowersCollected = CheckPowers(RequiredPowers);

                if (AllPowersCollected)
                {
                    RandomizeItem(currentLocation);
                }
                else
                {
                    // The Gun item is placed directly and recorded as a progressional slot, so no
                    // later swap can move it.
                    if (currentLocation.LocationId == 1) // First location, place a gun item here
                    {
                        PlaceProgressionalItem(GetRandomItem(currentLocation, Powers.Gun), currentLocation);

                        utils.LogEntry("Power: Gun | Output Contains Power: false");

                        temp_text = ("Area Name: " + currentLocation.Area + " | Name: " + currentLocation.Name + " | ID: " + currentLocation.LocationId + " | VanillaItem: " + currentLocation.VanillaItemName + " | Item: " + OutputDict["DataDisruptor"] + "Item Generated");

                        utils.LogEntry(temp_text);
                    }
                    else if (currentLocation.LocationId == 2) // Places Nova
                    {
                        // Each call passes the band's first ID and its length;
                        // RandomizeProgressionalItem forces the power only at the band's last ID.
                        // Nova's band has length 1, so ID 2 is that last ID and the forced item is
                        // placed at once without a swap.
                        RandomizeProgressionalItem(2, 1, "Nova", Powers.Nova, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 3 && currentLocation.LocationId <= 4) // Location Ids 3, 4 Place Drill
                    {
                        RandomizeProgressionalItem(3, 2, "Drill", Powers.Drill, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 5 && currentLocation.LocationId <= 9) // Location Ids 5 - 9 Place Kilver
                    {
                        RandomizeProgressionalItem(5, 5, "Kilver", Powers.Kilver, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 10 && currentLocation.LocationId <= 11) // Location Ids 10 - 11 Place Address Disruptor
                    {
                        RandomizeProgressionalItem(10, 2, "AddressDisruptor1", Powers.AddressDisruptor1, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 12 && currentLocation.LocationId <= 20) // Location Ids 12 - 20 Place High Jump
                    {
                        RandomizeProgressionalItem(12, 9, "HighJump", Powers.HighJump, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 21 && currentLocation.LocationId <= 24) // Location Ids 21 - 24 Place Labcoat
                    {
                        RandomizeProgressionalItem(21, 4, "GlitchTeleport", Powers.Labcoat, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 25 && currentLocation.LocationId <= 34) // Location Ids 25 - 34 Place Drone
                    {
                        RandomizeProgressionalItem(25, 10, "DroneGun", Powers.Drone, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 35 && currentLocation.LocationId <= 47) // Location Ids 35 - 47 Place Address Disruptor 2
                    {
                        RandomizeProgressionalItem(35, 13, "AddressDisruptor2", Powers.AddressDisruptor2, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 48 && currentLocation.LocationId <= 54) // Location Ids 48 - 54 Place Grapple
                    {
                        RandomizeProgressionalItem(48, 7, "Grapple", Powers.Grapple, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 55 && currentLocation.LocationId <= 66) // Location Ids 55 - 66 Place Enhanced Launch
                    {
                        RandomizeProgressionalItem(55, 12, "EnhancedLaunch", Powers.ExtendedDroneLaunch, currentLocation);
                    }
                    else if (currentLocation.LocationId == 67) // LocationId 67 Places Black Labcoat
                    {
                        RandomizeProgressionalItem(67, 1, "BlackCoat", Powers.Trenchcoat, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 68 && currentLocation.LocationId <= 83) // Location Ids 68 - 83 Place Glitch Bomb
                    {
                        RandomizeProgressionalItem(68, 16, "GlitchBomb", Powers.AddressBombs, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 84 && currentLocation.LocationId <= 92) // Location Ids 84 - 92 Place Drone Teleport
                    {
                        RandomizeProgressionalItem(84, 9, "DroneTeleport", Powers.DroneTeleport, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 93 && currentLocation.LocationId <= 105) // Location Ids 93 - 105 Place Breach Suppressor
                    {
                        RandomizeProgressionalItem(93, 13, "BreachSuppressor", Powers.SudranKey, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 106 && currentLocation.LocationId <= 108) // Location 106 - 108 Place Red Coat
                    {
                        RandomizeProgressionalItem(106, 3, "RedCoat", Powers.RedCoat, currentLocation);
                    }
                    else if (currentLocation.LocationId >= 109 && currentLocation.LocationId <= 120) // Location 109 - 120, Place Password Tool
                    {
                        RandomizeProgressionalItem(109, 12, "PasswordTool", Powers.Password, currentLocation);
                    }
                    else
                    {
                        // IDs above 120, and any ID below 1, take an ordinary random item even
                        // before all required powers are held.
                        RandomizeItem(currentLocation);
                    }
                    
                    utils.LogEntry("==========================================================================================================================");
                }

            }
        }

        public void RandomizeItem(Location currentLocation)
        {
            Item random_item = GetRandomItem(currentLocation);

            // GetRandomItem can return a progressional item for a location that CanPlace rejects.
            // Such an item goes through GoModeSwapItems to a random placeable, non-progressional
            // slot, and the item displaced from there fills this location.
            if (random_item.IsProgressional && !(currentLocation.CanPlace(AcquiredPowers, GetRandomizerDifficulty())))
            {
                utils.LogEntry("Failed To Place " + random_item.Name + " Location Requires " + currentLocation.RequiredPowers + "! Trying Again... Location Id: " + currentLocation.LocationId);
                GoModeSwapItems(currentLocation.LocationId, random_item.Name, currentLocation);
            }
            else
            {
                CheckPlaceItem(random_item, currentLocation);
            }
        }

        public void RandomizeItem(Location currentLocation, Powers _required_power)
        {
            // Draws with the one-argument GetRandomItem, so _required_power only changes how the
            // item is recorded: CheckPlaceItem marks the slot progressional when the item is
            // progressional or provides that power.
            Item random_item = GetRandomItem(currentLocation);

            if (random_item.IsProgressional && !(currentLocation.CanPlace(AcquiredPowers, GetRandomizerDifficulty())))
            {
                utils.LogEntry("Failed To Place " + random_item.Name + " Location Requires " + currentLocation.RequiredPowers + "! Trying Again... Location Id: " + currentLocation.LocationId);
                GoModeSwapItems(currentLocation.LocationId, random_item.Name, currentLocation);
            }
            else
            {
                CheckPlaceItem(random_item, currentLocation, _required_power);
            }
        }

        public void RandomizeProgressionalItem(int range_index, int range_count, string item_name, Powers required_power, Location currentLocation)
        {
            // Last ID of the band: for (12, 9) it is 12 + 8 = 20, so locations 12 to 19 take
            // random items and location 20 forces HighJump if it is still missing.
            int final_range = range_index + (range_count - 1);
            Item random_item = null;

            if (currentLocation.LocationId < final_range)
            {
                RandomizeItem(currentLocation, required_power);
            }
            else
            {
                // Forcing is skipped when the power was already gained, for example from a random
                // draw earlier in the band; the last location then gets a random item.
                if (!(AcquiredPowers.HasFlag(required_power)))
                {
                    random_item = GetRandomItem(currentLocation, required_power);

                    // Only location 2 is placed directly here; for later bands SwapItems may move
                    // the forced item into an earlier reachable slot.
                    if (currentLocation.LocationId > 2)
                    {
                        SwapItems(currentLocation.LocationId, random_item.Name, currentLocation);
                    }
                    else
                    {
                        PlaceProgressionalItem(random_item, currentLocation);
                    }

                }
                else
                {
                    random_item = GetRandomItem(currentLocation);
                    // Unlike RandomizeItem, this path places the draw without rechecking CanPlace.
                    CheckPlaceItem(random_item, currentLocation, required_power);
                }
            }

        }

        public void SwapItems(int end, string current_item, Location previous_location)
        {
            // Starts at the caller's location ID, which RandomizeProgressionalItem also passes as
            // end, so breakCountIndex == end after the loop means the item stays at the caller's
            // location.
            int breakCountIndex = previous_location.LocationId;
            int location_id = 0;

            // At most end draws; a candidate must not be a progressional slot and must pass
            // CanPlace with current powers.
            for (int id = 0; id < end; id++)
            {
                location_id = rand.Next(2, end + 1);

                if (!ProgressionalSlots.Contains(location_id))
                {
                    Location swap_location = GetLocationById(location_id);
                    Item swap_item = GetItemByName(current_item);

                    if (swap_location.CanPlace(AcquiredPowers, GetRandomizerDifficulty()))
                    {
                        breakCountIndex = location_id;
                        break;
                    }
                }
            }

            // Also taken when a draw lands on end itself, since the accepted ID then equals end.
            if (breakCountIndex == end)
            {
                PlaceProgressionalItem(current_item, previous_location);
            }
            else
            {
                Location swap_location = GetLocationById(breakCountIndex);
                // The item already assigned to the chosen location moves into the caller's entry,
                // then the forced item takes the chosen location and marks it progressional. The
                // chosen location must already have an OutputDict entry, or the indexer throws
                // KeyNotFoundException.
                string swap_item_name = OutputDict[swap_location.VanillaItemName];

                OutputDict[previous_location.VanillaItemName] = swap_item_name;

                PlaceProgressionalItem(current_item, swap_location);
            }
        }

        public void GoModeSwapItems(int end, string current_item, Location previous_location)
        {
            int breakCountIndex = end;
            int location_id = 0;

            // Unlike SwapItems, there is no attempt limit: the loop ends only through the break
            // once a non-progressional, placeable location is drawn.
            while (breakCountIndex == end)
            {
                location_id = rand.Next(2, end + 1);

                if (!ProgressionalSlots.Contains(location_id))
                {
                    Location swap_location = GetLocationById(location_id);

                    if (swap_location.CanPlace(AcquiredPowers, GetRandomizerDifficulty()))
                    {
                        breakCountIndex = location_id;
                        break;
                    }
                }
            }  

            Location loc = GetLocationById(breakCountIndex);
            string swap_item = OutputDict[loc.VanillaItemName];
            // Example: called for location 40 with a draw of 17, the item under location 17's key
            // moves to location 40's key, then current_item is placed at 17 and 17 joins
            // ProgressionalSlots.
            OutputDict[previous_location.VanillaItemName] = swap_item;

            PlaceProgressionalItem(current_item, loc);
        }

        public RandomizerDifficultySetting GetRandomizerDifficulty()
        {
            return THGame.mGame.GetSettingsData().mRandomizerDifficulty;
        }

        public Powers GetRequiredPowers(RandomizerDifficultySetting difficulty)
        {
            // Any value other than the three listed falls back to EasyLogic.
            switch (difficulty)
            {
                case RandomizerDifficultySetting.CASUAL:
                    return LogicData.EasyLogic;
                case RandomizerDifficultySetting.ADVANCED:
                    return LogicData.NormalLogic;
                case RandomizerDifficultySetting.MASOCHIST:
                    return LogicData.HardLogic;
                default:
                    return LogicData.EasyLogic;
            }
        }

        public bool CheckPowers(Powers RequiredPowers)
        {
            // HasFlag is true only when every bit of RequiredPowers is set in AcquiredPowers; if
            // RequiredPowers is None, it is true at once.
            if (AcquiredPowers.HasFlag(RequiredPowers))
            {
                utils.LogEntry("==========================================================================================================================");
                utils.LogEntry("All Required Powers Generated. Its Go Time.");
                utils.LogEntry("==========================================================================================================================");
                return true;
            }
            else
            {
                return false;
            }
        }

        internal void PlaceProgressionalItem(Item _item, Location _location)
        {
            // Overwrites any earlier assignment under this location's key. The slot is appended
            // without AddProgressionalSlot's duplicate check, which takes the location out of the
            // swap candidates.
            OutputDict[_location.VanillaItemName] = _item.Name;
            AddPowers(_item);
            RemoveItem(_item);
            ProgressionalSlots.Add(_location.LocationId);
        }

        internal void PlaceProgressionalItem(string _item, Location _location)
        {
            // Resolves the name through the static list; the instance returned is the same
            // reference held in ItemPool, so RemoveItem finds it while it is still unplaced.
            Item item = GetItemByName(_item);

            OutputDict[_location.VanillaItemName] = item.Name;
            AddPowers(item);
            RemoveItem(item);
            ProgressionalSlots.Add(_location.LocationId);
        }

        internal void PlaceItem(Item _item, Location _location)
        {
            // Unlike PlaceProgressionalItem, the location isn't added to ProgressionalSlots, so
            // later swaps can still pick it and displace this item.
            OutputDict[_location.VanillaItemName] = _item.Name;

            AddPowers(_item);

            RemoveItem(_item);
        }

        internal void PlaceItem(string _item, Location _location)
        {
            Item item = GetItemByName(_item);

            OutputDict[_location.VanillaItemName] = item.Name;

            AddPowers(item);

            RemoveItem(item);
        }

        public void CheckPlaceItem(Item _random_item, Location _current_location)
        {
            if (_random_item.IsProgressional)
            {
                PlaceProgressionalItem(_random_item, _current_location);
            }
            else
            {
                PlaceItem(_random_item, _current_location);
            }
        }

        public void CheckPlaceItem(Item _random_item, Location _current_location, Powers _required_power)
        {
            // An item providing _required_power is recorded as progressional even when its
            // IsProgressional flag is false.
            if (_random_item.IsProgressional || _random_item.Provides(_required_power))
            {
                PlaceProgressionalItem(_random_item, _current_location);
            }
            else
            {
                PlaceItem(_random_item, _current_location);
            }
        }
        
    }
}
