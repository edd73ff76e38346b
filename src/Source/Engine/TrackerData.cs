/*
 * Holds the serializable snapshot the tracker sends: area, seed, splits, items, powers, health and
 * node counts, and completion percentages, all refilled from a save by SetData. Splits maps each
 * name to the effective frame count at which it was first reached, and SplitsNames keeps the same
 * names in insertion order. CheckSplits records a split once, then refreshes the snapshot and asks
 * the game's tracker to send it. SetData checks the go-mode splits, so recording a split can
 * re-enter CheckSplits; the add-before-refresh order keeps a name from repeating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace WelveRex.Source.Engine
{
    public class TrackerData
    {
        public string AreaName = "";
        public string Seed = "";
        /// <summary>
        /// Maps a split name to its effective frame count at first record; an entry is never
        /// overwritten, only cleared by ResetSplits.
        /// </summary>
        public Dictionary<string, double> Splits;
        public List<string> SplitsNames;
        public float DamageReduction = 1.0f;


        public List<THItemRecord> Items;
        public SerializableDictionary<string, string> RandomItems;

        public THDifficultySetting Difficulty;
        public RandomizerDifficultySetting Progression;
        public Powers CurrentPowers;
        public List<string> AcquiredPowers;


        public List<Location> LocationsData;
        public List<string> GlitchedEnemies;
        
        public int CurrentHP;
        public int MaxHP;
        public int HealthNodes;
        public int HealthNodeFragments;
        public int PowerNodes;
        public int PowerNodesFragments;
        public int SizeNodes;
        public int RangeNodes;
        public int Notes;
        public int AreaItemPercent;
        public int AreaMapPercent;
        public int TotalItemPercent;
        public int TotalMapPercent;
        public int TotalEnemiesPercent;
        public int DeathCount;
        public int BubbleCount;
        public int BricksCount;
        public double PersonalBest;
        public bool IsRandomizer;
        public bool IsVisionDead;


        public TrackerData()
        {
            Splits = new Dictionary<string, double>();
            SplitsNames = new List<string>();
        }

        public void UpdateTrackerInfo(THSaveData data)
        {
            if (!THGame.IsGameplay()) return;

            SetData(data);
        }

        public void SetItemSplit(THSaveData data, string itemName)
        {           
            CheckSplits(itemName, data.mEffectiveFrames);
        }

        public void SetKeyPointSplit(THSaveData data, string keypointName)
        {
            if (keypointName != "")
            {
                CheckSplits(keypointName, data.mEffectiveFrames);
            }
        }
        private void CheckSplits(string s, double d)
        {
            
            // Duplicate names are ignored, so each split keeps its first time. The name is added
            // before the refresh because the refresh runs CheckGoMode, which calls back here, and
            // by then ContainsKey already sees the new entry.
            if (!Splits.ContainsKey(s))
            {
                SplitsNames.Add(s);
                Splits.Add(s, d);
                UpdateTrackerInfo(THGame.mGame.GetCurrentSave());
                THGame.mGame.mTracker.Save();
            }
        }
        public void ResetSplits()
        {
            SplitsNames.Clear();
            Splits.Clear();
        }
        public void SetData(THSaveData data)
        {
            if (data == null && !THGame.IsGameplay()) return;

            var counts = GetCounts(data);
            if (counts != null)
            {
                // Area percentages are only recomputed once effective frames are above zero;
                // otherwise the previous values stay. For example, 3 of 12 area items gives
                // 3/12*100 = 25.
                if (data.mEffectiveFrames > 0)
                {
                    AreaItemPercent = (int)((float)counts[0] / (float)counts[1] * 100f);
                    AreaMapPercent = (int)((float)counts[2] / (float)counts[3] * 100f);
                }
            }

            Seed = data.mRandomizerSeed;
            LocationsData = Generator.GetLocationPool();
            
            
            Difficulty = data.mDifficulty;
            Progression = data.mRandomizerDifficulty;
            // Stored as a percentage of reduction: a returned factor of 0.75 gives (1 - 0.75) *
            // 100 = 25.
            DamageReduction = (1 - data.GetDamageReduction()) * 100f;
            // Cleared before GetPowers ORs in the powers of collected items, so the flags follow
            // the current item list instead of accumulating across calls.
            CurrentPowers = Powers.None;


            CurrentHP = data.GetHitPoints();
            MaxHP = data.GetMaxHitPoints();

            Items = data.mItems;
            GlitchedEnemies = data.mCreaturesGlitched;
            HealthNodes = data.GetEffectiveHealthNodes();
            HealthNodeFragments = data.GetEffectiveHealthFragments();
            PowerNodes = data.GetEffectivePowerNodes();
            PowerNodesFragments = data.GetEffectivePowerFragments();
            SizeNodes = data.GetNumSizeNodes();
            RangeNodes = data.GetNumRangeNodes();
            AreaName = THGame.mGame.GetText().GetText("NAME_" + data.GetCurrentAutoMapName());
            // Truncates to an integer: 50 items gives 50/125*100 = 40, and 63 items gives 50.4,
            // stored as 50.
            TotalItemPercent = (int)((float)data.mItems.Count / 125 * 100);
            TotalMapPercent = (int)((float)data.mScreenCount / 982 * 100);
            TotalEnemiesPercent = (int)((float)data.mCreaturesGlitched.Count / 59 * 100);
            DeathCount = data.mNumDeaths;
            BubbleCount = data.mRedGooDestroyed;
            BricksCount = data.mBricksDestroyed;
            RandomItems = data.mItemRandom;
            GetPowers(Items);
            CheckGoMode(data, CurrentPowers);
            // Turns the power names into a list by dropping spaces and splitting on commas, so a
            // string such as "Gun, Grapple" becomes Gun and Grapple.
            AcquiredPowers = new List<string>(CurrentPowers.ToString().Replace(" ", "").Split(','));
            //Helpers
            IsRandomizer = data.mIsRandomizer;
            IsVisionDead = data.IsCompleted("FeverDream");
            PersonalBest = data.mIsRandomizer ? THGame.mGame.GetSettingsData().mBestRandoEffectiveTimeFrames : THGame.mGame.GetSettingsData().mBestEffectiveTimeFrames;
        }
        /// <summary>
        /// Returns null when the area has no save data or its enum value is above 8. Otherwise it
        /// counts how many of the area's item names appear among the collected names. Enum.Parse
        /// throws if the map name is not a member of the enum.
        /// </summary>
        private int[] GetCounts(THSaveData data)
        {
            HashSet<string> items = new HashSet<string>();
            string autoMapName = data.GetCurrentAutoMapName();
            THAreaSaveData area = data.GetAreaSaveData(autoMapName);
            if (area == null) return null;
            foreach (THItemRecord itemRec in data.mItems)
            {
                items.Add(itemRec.mName);
            }
            int count = 0;

            THAreaMapEnum areaMapEnum = (THAreaMapEnum)Enum.Parse(typeof(THAreaMapEnum), autoMapName);
            if ((int)areaMapEnum > 8) return null;
            foreach (string item in area.mItems)
            {
                if (items.Contains(item)) count++;
            }

            return GetAreaData(data, count, areaMapEnum);
        }

        /// <summary>
        /// The result order is collected area items, area item total, screens seen on the automap,
        /// and area screen total; SetData divides index 0 by 1 and index 2 by 3. Returns null when
        /// no automap exists.
        /// </summary>
        private int[] GetAreaData(THSaveData data, int itemcount, THAreaMapEnum area)
        {
            THAreaSaveData areadata = data.GetAreaSaveData(area.ToString());
            THAutoMapData map = data.GetAutoMap(area.ToString());

            if (map != null)
            {
               
                return new int[] {
                    itemcount,
                    areadata.mItems.Count,
                    map.mScreenCount,
                    areadata.mScreenCount
                };
            }
            return null;
        }


        public void UpdateEndTime()
        {

            // Uses the last recorded time for the current mode; like every split, End is kept only
            // the first time.
            var timespan = THGame.mGame.GetCurrentSave().mIsRandomizer ? THGame.mGame.GetSettingsData().mLastRandoEffectiveTimeFrames : THGame.mGame.GetSettingsData().mLastEffectiveTimeFrames;
            CheckSplits("End", timespan);
        }


        //TrackerTabs

        internal void GetPowers(List<THItemRecord> _item_records)
        {
            List<Item> _all_items = Generator.GetItemPool();
            List<string> item_names = _item_records.ConvertAll(record => record.mName);
            // Matches by name, so pool items whose names appear in the save's records count as
            // acquired.
            List<Item> _acquired_items = _all_items.FindAll(item => item_names.Contains(item.Name));
            AddPowers(_acquired_items);
        }

        public void AddPowers(List<Item> _items)
        {
            foreach (Item item in _items)
            {
                if (item.ProvidesPowers != Powers.None)
                {
                    CurrentPowers |= item.ProvidesPowers;
                }
            }
        }

        public void CheckGoMode(THSaveData data, Powers powers)
        {
            Powers grappleCheck = Powers.Gun | Powers.HighJump | Powers.Grapple | Powers.RedCoat;
            Powers droneCheck = Powers.Gun | Powers.Drone | Powers.DroneTeleport | Powers.RedCoat;
            // HasFlag on a combined mask is true only when every bit in it is set, so all four
            // powers must be held. Each go-mode split is then recorded once.
            if (CurrentPowers.HasFlag(droneCheck))
            {
                CheckSplits("DRONEGOMODE", data.mEffectiveFrames);
            }
            if (CurrentPowers.HasFlag(grappleCheck))
            {
                CheckSplits("GRAPPLEGOMODE", data.mEffectiveFrames);
            }
        }

    }
    
}
