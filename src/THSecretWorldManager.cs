using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	/// <summary>
	/// Picks secret worlds and their rewards for new saves. GetSecretWorldData finds nothing until
	/// Initialize has run.
	/// </summary>
	class THSecretWorldManager
	{
		/// <summary>
		/// A new generator is created on every GenerateNewSave call. It is null before the first
		/// call.
		/// </summary>
		THFastRandom mRandom;

        // The Xml settings for all the different secret worlds.
		private readonly THSecretWorldSettings mSecretWorldXML;
        // A lookup of the XML of every secret world.
        protected Dictionary<string, THSecretWorldData> mSecretWorldsByName = new Dictionary<string, THSecretWorldData>();

		public THSecretWorldManager()
		{
			// Get the xml representing the world settings for the entire game.
			mSecretWorldXML = (THSecretWorldSettings)THXMLDataLoader.Deserialize("Content/XML/SecretWorldSettings.xml", typeof(THSecretWorldSettings));
		}
		
		/// <summary>
		/// Create a dictionary containing all of the game's secret worlds.
		/// Secret worlds are identified by a unique name.
		/// </summary>
		internal void Initialize()
		{
			// Parse the dump of secret world XML files and add them
			// to the manager.
			foreach (THSecretWorldData aWorld in mSecretWorldXML.mSecretWorlds)
			{
				// Indexer assignment means a duplicate name keeps the later world in file order
				// instead of throwing.
				mSecretWorldsByName[aWorld.mName] = aWorld;
			}
		}
		
		/// <summary>
		/// Returns the information which describes a particular secret world.
		/// </summary>
		/// <param name="name">Name of the secret world</param>
        public THSecretWorldData GetSecretWorldData(string name)
        {
            // Unknown names return null rather than throwing.
            if (mSecretWorldsByName.ContainsKey(name))
                return mSecretWorldsByName[name];
            return null;
        }

        /// <summary>
        /// Creates data that describes which secret worlds are available to enter and which
        /// items they will reward.
        /// </summary>
        internal void GenerateNewSave(THSaveData saveData)
        {
            THDebug.Print(THLogPriority.INFO, "Generating new secret world data.");

            // Set a new seed for this save and use it to create a random number
            // generator. (This generator will only be used here.)
            int randomNumberSeed = THGame.mGame.GetDateTimeRandom().Next();
            mRandom = new THFastRandom(randomNumberSeed);
            saveData.mBaseSeed = randomNumberSeed;

            // Clear the save data of any previously generated secret worlds.
            saveData.mSecretWorldSaveData.Clear();

            // Actual Secret World Save Data Generation
            // 1: load all of the worlds and create one or more lists of them, one for each difficulty.
            Dictionary<string, List<THSecretWorldData>> difficultyWorldListMap = new Dictionary<string, List<THSecretWorldData>>();
            // These lists are rebuilt on each call and picks remove from them. So one save never
            // repeats a world, and the settings data is left untouched.
            foreach (THSecretWorldData aData in mSecretWorldXML.mSecretWorlds)
            {
                if (!difficultyWorldListMap.ContainsKey(aData.mDifficulty))
                {
                    difficultyWorldListMap[aData.mDifficulty] = new List<THSecretWorldData>();
                }
                difficultyWorldListMap[aData.mDifficulty].Add(aData);
            }
            // 2: organize a lookup of item pools, for each difficulty.
            Dictionary<string, Dictionary<string, List<string>>> difficultyItemPoolMap = new Dictionary<string, Dictionary<string, List<string>>>();
            foreach (THSecretDifficultySettings aSetting in mSecretWorldXML.mDifficultySettings)
            {
                if (!difficultyItemPoolMap.ContainsKey(aSetting.mName))
                {
                    difficultyItemPoolMap[aSetting.mName] = new Dictionary<string, List<string>>();
                }
                Dictionary<string, List<string>> itemPools = difficultyItemPoolMap[aSetting.mName];
                foreach (THItemPool aItemPool in aSetting.mItemPools)
                {
                    // Items are copied because reward picks remove from these lists; removing from
                    // the XML lists would shrink the pools for later saves. A repeated pool name
                    // replaces the earlier pool.
                    itemPools[aItemPool.mName] = new List<string>(aItemPool.mItems);
                }
            }

            THSettingsData aSettingsData = THGame.mGame.GetSettingsData();

            // 3: for each difficulty, in the same order as the settings, choose N random worlds from the corresponding list.
            foreach (THSecretDifficultySettings aSetting in mSecretWorldXML.mDifficultySettings)
            {
                // Runs mNumWorlds times; zero or a negative value adds no worlds. Each difficulty
                // here needs worlds listed under the same name, or the lookup below throws
                // KeyNotFoundException.
                for (int i = aSetting.mNumWorlds; i > 0; --i)
                {
                    List<THSecretWorldData> aWorldList = difficultyWorldListMap[aSetting.mName];
                    int aWorldIndex = mRandom.Next(0, aWorldList.Count);
                    THSecretWorldData aWorldData = aWorldList[aWorldIndex];
                    // Removing the pick means later passes for this difficulty draw from the
                    // worlds that remain.
                    aWorldList.RemoveAt(aWorldIndex);

                    // Generate the world data
                    THSecretWorldSaveData aSWSD = new THSecretWorldSaveData();
                    aSWSD.mAreaName = aWorldData.mArea;
                    aSWSD.mSecretWorldName = aWorldData.mName;

                    // Primary rewards
                    Dictionary<string, List<string>> aDifficultyPoolMap = difficultyItemPoolMap[aWorldData.mDifficulty];
                    List<string> aPrimaryItemPool = aDifficultyPoolMap["PrimaryItem"];
                    int aPrimaryItemIndex = 0;
                    // Only pick a unique primary item for hard mode
                    if (aSetting.mName == "Hard")
                    {
                        // Look for the first primary item that has not been acquired yet.
                        int j = 0;
                        // On Hard the first item, in file order, that the settings data has not
                        // marked acquired is chosen. For example, if the first two are acquired,
                        // the third is given, so file order sets the order of Hard rewards.
                        for (; j < aPrimaryItemPool.Count; j++)
                        {
                            string aTempItemPool = aPrimaryItemPool[j];
                            if (!aSettingsData.IsAcquired(aTempItemPool))
                            {
                                break;
                            }
                        }
                        // If we couldn't find one, pick any item.
                        if (j >= aPrimaryItemPool.Count)
                        {
                            aPrimaryItemIndex = mRandom.Next(0, aPrimaryItemPool.Count);
                        }
                        // Otherwise, pick that one.
                        else
                        {
                            aPrimaryItemIndex = j;
                        }
                    }
                    // Otherwise, chose a reward at random.
                    else
                    {
                        aPrimaryItemIndex = mRandom.Next(0, aPrimaryItemPool.Count);
                    }
                    string aPrimaryItem = aPrimaryItemPool[aPrimaryItemIndex];
                    aSWSD.mPrimaryItem = aPrimaryItem;
                    // Remove takes out the first equal entry, so later worlds of this difficulty
                    // get a different primary item unless the pool lists it twice.
                    aPrimaryItemPool.Remove(aPrimaryItem);
                    // Secondary rewards
                    List<string> aSecondaryItemPool = aDifficultyPoolMap["SecondaryItem"];
                    // Secondary items are always random, with no acquired check. Each world uses
                    // up one primary and one secondary item, so both pools need at least
                    // mNumWorlds entries.
                    int aSecondaryItemIndex = mRandom.Next(0, aSecondaryItemPool.Count);
                    string aSecondaryItem = aSecondaryItemPool[aSecondaryItemIndex];
                    aSWSD.mSecondaryItem = aSecondaryItem;
                    aSecondaryItemPool.Remove(aSecondaryItem);

                    // Add it to the collection.
                    saveData.mSecretWorldSaveData.Add(aSWSD);
                }
            }
        }
	}
}
