/*
 * Holds one player's save state. The public fields and lists are what gets written to the save
 * file, while the protected dictionaries, counters and movement values are worked out from them at
 * run time. After loading, Initialize must run once: it rebuilds the name lookups from the lists,
 * pads the fixed-size lists and calls RebuildInventory, which recomputes node counts, maximum hit
 * points, damage resistance and jump physics from the acquired items. Gameplay changes go through
 * methods such as AcquireItem, RemoveItem, AddKeyPoint and SetWeaponQuickSelect, which keep each
 * list and its lookup in step and rerun that derivation. PreSave copies the auto map lookup back
 * into its list before writing, and most getters combine a stored value with the matching cheat
 * value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using WelveRex.Source.Engine;

namespace WelveRex
{
    /// <summary>
    /// Serialized state and the caches built from it live on the same instance. The caches stay
    /// empty or hold their constructor values until Initialize or RebuildInventory runs.
    /// </summary>
    public class THSaveData
    {
        /// <summary>
        /// Initialize pads mPasswords with empty entries up to this count, and GetPassword indexes
        /// into that padded list.
        /// </summary>
        internal const int MAX_PASSWORDS = 5;
        /// <summary>
        /// Initialize pads mWeaponQuickSelect with empty strings to this length, so indexes 0 to 9
        /// are valid after loading. An empty string marks a free slot.
        /// </summary>
        internal const int MAX_QUICK_SELECT_WEAPONS = 10;
        /// <summary>
        /// Starting point for mMaxHitPoints before health nodes are added; RebuildInventory goes
        /// back to it on every rebuild.
        /// </summary>
        internal const int STARTING_MAX_HIT_POINTS = 200;
        internal const int STARTING_MAX_GLITCH_BOMBS = 3;
        /// <summary>
        /// Every five health fragments count as one more health node, and each effective node adds
        /// 100 to the maximum. For example, 2 nodes and 7 fragments give 2 + 7/5 = 3 effective
        /// nodes, so 200 + 300 = 500 hit points.
        /// </summary>
        internal const int HIT_POINTS_PER_HEALTH_NODE = 100;
        internal const int FRAGMENTS_PER_HEALTH_NODE = 5;
        /// <summary>
        /// Power fragments convert in sixes: 13 fragments add 13/6 = 2 effective power nodes, with
        /// 1 left over.
        /// </summary>
        internal const int FRAGMENTS_PER_POWER_NODE = 6;
        /// <summary>
        /// Coat factors multiply together into mDamageResistance, which scales incoming damage.
        /// Owning GlitchTeleport and RedCoat gives 0.6 × 0.7 = 0.42 of the original damage.
        /// </summary>
        internal const float LAB_COAT_DAMAGE_RESISTANCE = 0.6f;
        internal const float TRENCH_COAT_DAMAGE_RESISTANCE = 0.6f;
        internal const float RED_COAT_DAMAGE_RESISTANCE = 0.7f;
        internal const float HARD_PC_DAMAGE_MULTIPLIER = 0.9f;
        /// <summary>
        /// Hard-difficulty factors used by the multiplier getters below; each result is also scaled
        /// by the matching cheat value.
        /// </summary>
        internal const float HARD_ENEMY_DAMAGE_MULTIPLIER = 1.1f;
        internal const float HARD_BOSS_SPEED_FACTOR = 1.25f;
        internal const float HARD_HEALTH_DROP_PERCENT_MULTIPLIER = 0.75f;
        internal const float HARD_HEALTH_DROP_AMOUNT_MULTIPLIER = 0.75f;

        /// <summary>
        /// Sets up empty lists and lookups, a default randomizer seed and starting health, so a new
        /// game and a loaded save begin from the same defaults. Nothing is derived from items until
        /// Initialize runs.
        /// </summary>
        public THSaveData()
        {
            mScreenSize = 4;

            // Placeholder until Initialize replaces it with the result of ComputeTotalScreenCount.
            mTotalScreenCount = THAreaMap.TOTAL_SCREEN_COUNT;

            mItemRandom = new SerializableDictionary<string, string>();

            mRandomizerSeed = "0";

            // mAutoMaps is not created here. Initialize creates it when it is still null, and
            // CopySaveData always builds a new list.
            mWeaponQuickSelect = new List<string>();
            mItems = new List<THItemRecord>();
            mKeyPointsCompleted = new List<string>();
            mPasswords = new List<THPasswordSaveEntry>();
            mAreaSaveData = new List<THAreaSaveData>();
            mSecretWorldSaveData = new List<THSecretWorldSaveData>();
            mSpeedrunCheckpoints = new List<THSpeedrunCheckpoint>();
            mCreaturesGlitched = new List<string>();

            // These lookups start empty and are filled from the serialized lists only by
            // Initialize.
            mItemDictionary = new Dictionary <string, THItemRecord>();
            mAreaSaveDataDictionary = new Dictionary<string, THAreaSaveData>();
            mSecretWorldSaveDataDictionary = new Dictionary<string, THSecretWorldSaveData>();
            mAutoMapDictionary = new Dictionary<string, THAutoMapData>();
            mKeyPointsSet = new Dictionary<string, string>();
            mCreaturesGlitchedSet = new Dictionary<string, string>();

            mWeaponData = new List<THItemData>();
            mToolData = new List<THItemData>();
            mUpgradeData = new List<THItemData>();
            mLoreData = new List<THItemData>();

            mCurrentAutoMapName = "";

            // A value of 1.0 means incoming damage is taken in full; RebuildInventory multiplies
            // coat factors into it.
            mDamageResistance = 1.0f;

            //Default jump values
            mTraceJumpVelocity = 4.0f;
            // Like the velocity above, these gravity values are replaced by RebuildInventory,
            // which Initialize calls, so only an instance that has not been initialized sees them.
            mTraceGravity = 0.1111f;
            mTraceJumpReleaseGravity = 0.625f;

            // Same jump values for drone
            mDroneJumpVelocity = 4.0f;
            mDroneGravity = 0.1111f;
            mDroneJumpReleaseGravity = 0.625f;

			// mCheatValues feeds the getters below. mDefaultCheatValues is a separate instance
			// handed out by GetDefaultCheatValues; because it is readonly, it is never reassigned.
			mCheatValues = new THCheatValues();
			mDefaultCheatValues = new THCheatValues();

            mWarpRoomPos = new Vector2(5040f, 3088f);

            // Maps boss key point names to the split names that AddKeyPoint passes to the tracker.
            // A key point missing from this table produces no boss split.
            BossNames = new Dictionary<string, string>
            {
                {"SecurityWorm", "Xedur"},
                {"SoldierBoss", "Telal"},
                {"SlugBoss", "Uruku"},
                {"ScorpionBoss", "GirTab"},
                {"MantaBoss", "Vision"},
                {"DeformedTrace", "Clone"},
                {"SpitBugBoss", "Ukhu"},
                {"SecurityWormAdvanced", "XedurHul"}
            };

            // Health starts full at the starting maximum. Glitch bombs stay at zero until
            // RebuildInventory finds the GlitchBomb tool.
            mHitPoints = STARTING_MAX_HIT_POINTS;
            mMaxHitPoints = STARTING_MAX_HIT_POINTS;
            mGlitchBombs = 0;
            mMaxGlitchBombs = 0;
        }

        /// <summary>
        /// Copies the persistent fields and lists from other into this instance. The lookup
        /// dictionaries and derived counters are not touched; they are filled only by Initialize,
        /// which runs once per instance because of mInitialized, or by RebuildInventory.
        /// </summary>
        internal void CopySaveData(THSaveData other)
        {
            mScreenSize = other.mScreenSize;
            mPlayerName = other.mPlayerName;
            mDifficulty = other.mDifficulty;
            mCurrentWeapon = other.mCurrentWeapon;
            mPreviousWeapon = other.mPreviousWeapon;
            mCurrentTool = other.mCurrentTool;
            mSaveArea = other.mSaveArea;
            mSaveRoom = other.mSaveRoom;
            mSaveRoomPos = other.mSaveRoomPos;
            mTotalFrames = other.mTotalFrames;
            mEffectiveFrames = other.mEffectiveFrames;
            mScreenCount = other.mScreenCount;
            mNumDeaths = other.mNumDeaths;
            mRedGooDestroyed = other.mRedGooDestroyed;
            mBricksDestroyed = other.mBricksDestroyed;
            mIsSpeedRun = other.mIsSpeedRun;
            mUseRealTimers = other.mUseRealTimers;
            mLastMapSubScreen = other.mLastMapSubScreen;
            mBaseSeed = other.mBaseSeed;
            mBiofluxVisions = other.mBiofluxVisions;
            mHallucinationAmount = other.mHallucinationAmount;
            mTranslatePrimordial = other.mTranslatePrimordial;
            mTranslateVykhya = other.mTranslateVykhya;
            mCheatsUsed = other.mCheatsUsed;

            // Each list is rebuilt as a new List, so later adds or removes on this instance do not
            // change the lists held by other.
            mWeaponQuickSelect = new List<string>(other.mWeaponQuickSelect);
            mItems = new List<THItemRecord>(other.mItems);
            mKeyPointsCompleted = new List<string>(other.mKeyPointsCompleted);
            // Password entries and auto maps go through their copy constructors, while area,
            // secret world and checkpoint entries are added as they are.
            mPasswords = new List<THPasswordSaveEntry>();
            for (int i = 0; i < other.mPasswords.Count; ++i)
            {
                mPasswords.Add(new THPasswordSaveEntry(other.mPasswords[i]));
            }
            mAreaSaveData = new List<THAreaSaveData>();
            for (int i = 0; i < other.mAreaSaveData.Count; ++i)
            {
                mAreaSaveData.Add(other.mAreaSaveData[i]);
            }
            mSecretWorldSaveData = new List<THSecretWorldSaveData>();
            for (int i = 0; i < other.mSecretWorldSaveData.Count; ++i)
            {
                mSecretWorldSaveData.Add(other.mSecretWorldSaveData[i]);
            }
            // other.mAutoMaps must not be null here, because the loop reads its Count directly.
            mAutoMaps = new List<THAutoMapData>();
            for (int i = 0; i < other.mAutoMaps.Count; ++i)
            {
                mAutoMaps.Add(new THAutoMapData(other.mAutoMaps[i]));
            }
            mSpeedrunCheckpoints = new List<THSpeedrunCheckpoint>();
            for (int i = 0; i < other.mSpeedrunCheckpoints.Count; ++i)
            {
                mSpeedrunCheckpoints.Add(other.mSpeedrunCheckpoints[i]);
            }
            mCreaturesGlitched = new List<string>(other.mCreaturesGlitched);

            mIsRandomizer = other.mIsRandomizer;
            mRandomizerSeed = other.mRandomizerSeed;
            // Assigned directly instead of being rebuilt like the lists above.
            mItemRandom = other.mItemRandom;
            // Older randomizer difficulty values are mapped as they come in; see
            // MigrateDifficulty.
            mRandomizerDifficulty = MigrateDifficulty(other.mRandomizerDifficulty);
        }

        /// <summary>
        /// Maps EASY to DEFAULT, NORMAL to ADVANCED and HARD to MASOCHIST, so saves using the three
        /// older settings load as the newer ones. Any other value comes back unchanged.
        /// </summary>
        internal RandomizerDifficultySetting MigrateDifficulty(RandomizerDifficultySetting other)
        {
            if( other == RandomizerDifficultySetting.EASY )
                other = RandomizerDifficultySetting.DEFAULT;
            else if( other == RandomizerDifficultySetting.NORMAL )
                other = RandomizerDifficultySetting.ADVANCED;
            else if( other == RandomizerDifficultySetting.HARD )
                other = RandomizerDifficultySetting.MASOCHIST;
            else
                return other;

            return other;
        }


        internal void SetIsDemoSave(bool onoff)
        {
            mIsDemoSave = onoff;
        }

        public bool GetIsDemoSave()
        {
            return mIsDemoSave;
        }

		internal THCheatValues GetCheatValues()
		{
			return mCheatValues;
		}

		internal THCheatValues GetDefaultCheatValues()
		{
			return mDefaultCheatValues;
		}

        /// <summary>
        /// Refills both to their stored maxima, which leave out the cheat bonuses that
        /// GetMaxHitPoints and GetMaxGlitchBombs add. Call it after RebuildInventory so the maxima
        /// are current.
        /// </summary>
        internal void RestoreHitPoints()
        {
            mHitPoints = mMaxHitPoints;
            mGlitchBombs = mMaxGlitchBombs;
        }

        /// <summary>
        /// Turns freshly loaded serialized lists into working state. It rebuilds the item, key
        /// point and creature lookups, pads passwords and quick-select slots, creates area seeds
        /// for a save that has none, indexes area, secret world and auto map data, and recounts
        /// explored screens. It ends by rebuilding the inventory and the total screen count.
        /// </summary>
        internal void Initialize()
        {
            // Runs only once per instance. After the first call, later calls return here, so the
            // lookups are not rebuilt even if the lists were changed directly.
            if (mInitialized)
                return;

            THDebug.PrintVerbose(THLogPriority.INFO, "Initializing save data.");

            mInitialized = true;

            // Clearing first makes the lookups reflect only the lists. If mItems holds two records
            // with the same name, the later one wins in mItemDictionary while the list keeps both.
            mItemDictionary.Clear();
            mKeyPointsSet.Clear();
            mCreaturesGlitchedSet.Clear();

            if (mItems == null)
            {
                mItems = new List<THItemRecord>();
            }
            foreach (THItemRecord itemRecord in mItems)
            {
                mItemDictionary[itemRecord.mName] = itemRecord;
            }

            if (mKeyPointsCompleted == null)
            {
                mKeyPointsCompleted = new List<string>();
            }
            foreach (String point in mKeyPointsCompleted)
            {
                mKeyPointsSet[point] = point;
            }

            foreach (String point in mCreaturesGlitched)
            {
                mCreaturesGlitchedSet[point] = point;
            }

            if (mPasswords == null)
            {
                mPasswords = new List<THPasswordSaveEntry>();
            }
            // A save with fewer entries is padded with empty passwords so indexes up to
            // MAX_PASSWORDS - 1 are valid. A longer list is left as it is.
            while (mPasswords.Count < MAX_PASSWORDS)
            {
                mPasswords.Add(new THPasswordSaveEntry());
            }

            // Save file upgraded ... add the quick select entries
            while (mWeaponQuickSelect.Count < MAX_QUICK_SELECT_WEAPONS)
            {
                mWeaponQuickSelect.Add("");
            }

            // Only a save with no area records gets new ones: one per enum value from Area1 up to,
            // but not including, Station, each with its own random seed. Existing records keep
            // their seeds.
            if (mAreaSaveData.Count == 0)
            {
                for (THAreaMapEnum i = THAreaMapEnum.Area1; i < THAreaMapEnum.Station; ++i)
                {
                    int seed = THGame.mGame.GetDateTimeRandom().Next();
                    THAreaSaveData areaSaveData = new THAreaSaveData
                    {
                        mAreaName = i.ToString(),
                        mSeed = seed
                    };
                    mAreaSaveData.Add(areaSaveData);
                }
            }
            foreach (THAreaSaveData areaSaveData in mAreaSaveData)
            {
                mAreaSaveDataDictionary[areaSaveData.mAreaName] = areaSaveData;
            }
            foreach (THSecretWorldSaveData secretWorldSaveData in mSecretWorldSaveData)
            {
                mSecretWorldSaveDataDictionary[secretWorldSaveData.mSecretWorldName] = secretWorldSaveData;
            }

            // mScreenCount is rebuilt from the maps, so any loaded value is thrown away. Maps
            // whose name contains "Secret" are initialized and indexed but not counted.
            mScreenCount = 0;
            if (mAutoMaps == null)
            {
                mAutoMaps = new List<THAutoMapData>();
            }
            foreach (THAutoMapData autoMap in mAutoMaps)
            {
                autoMap.Initialize();
                if (!autoMap.mAreaName.Contains("Secret"))
                {
                    mScreenCount += autoMap.mScreenCount;
                }
                mAutoMapDictionary[autoMap.mAreaName] = autoMap;
            }

            // A save with zero effective frames takes its total frame count as its effective time.
            if (mEffectiveFrames == 0)
            {
                mEffectiveFrames = mTotalFrames;
            }

            // Derived inventory values are built last, once mItems is sure to be non-null.
            RebuildInventory();

            // The cast to int drops any fractional part of the float total.
            mTotalScreenCount = (int)ComputeTotalScreenCount();
        }

        /// <summary>
        /// There is no bounds check; valid indexes after Initialize run from 0 to MAX_PASSWORDS -
        /// 1.
        /// </summary>
        internal THPasswordSaveEntry GetPassword(int index)
        {
            return mPasswords[index];
        }

        public string GetWeaponQuickSelect(int index)
        {
            return mWeaponQuickSelect[index];
        }

        /// <summary>
        /// Returns the first slot holding this name, or -1 if none does. Passing an empty name
        /// matches the first slot that holds an empty string.
        /// </summary>
        public int GetWeaponQuickSelect(string name)
        {
            for (int i = 0; i < mWeaponQuickSelect.Count; ++i)
            {
                if (mWeaponQuickSelect[i] == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A slot is free when it holds null or an empty string. Returns -1 when every slot is
        /// taken.
        /// </summary>
        public int GetNextAvailableQuickSelect()
        {
            for (int i = 0; i < mWeaponQuickSelect.Count; ++i)
            {
                if (string.IsNullOrEmpty(mWeaponQuickSelect[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Puts value into slot index. If value already sits in another slot, that slot receives
        /// what index held before, so the two swap. For example, with slots "A","B", setting slot 1
        /// to "A" leaves "B","A". A null or empty value just clears the slot without searching.
        /// </summary>
        internal void SetWeaponQuickSelect(int index, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                mWeaponQuickSelect[index] = value;
                return;
            }
            for (int i = 0; i < mWeaponQuickSelect.Count; ++i)
            {
                if (mWeaponQuickSelect[i] == value)
                {
                    // When the match is index itself, this writes the slot back onto itself, and
                    // the assignment after the loop leaves it unchanged.
                    mWeaponQuickSelect[i] = mWeaponQuickSelect[index];
                    break;
                }
            }
            mWeaponQuickSelect[index] = value;
        }

        /// <summary>
        /// Recomputes every inventory-derived value from mItems and the item factory. This covers
        /// the weapon, tool, upgrade and lore lists; the node and fragment counts; the completion
        /// counters; the glitch bomb maximum; damage resistance; and Trace and drone jump physics.
        /// Current hit points and bombs are not changed; callers refill them when needed.
        /// </summary>
        internal void RebuildInventory()
        {
            THDebug.Print(THLogPriority.DEBUG, "Rebuilding inventory.");

            // Every derived value is reset first, so the method can be rerun after any change to
            // mItems without counting anything twice.
            mMaxHitPoints = STARTING_MAX_HIT_POINTS;
            mMaxGlitchBombs = 0;
            mNumPowerNodes = 0;
            mNumPowerNodeFragments = 0;
            mNumSizeNodes = 0;
            mNumRangeNodes = 0;
            mNumHealthNodes = 0;
            mNumHealthNodeFragments = 0;
            mDamageResistance = 1.0f;
            mItemCount = 0;
            mWeaponCount = 0;
            mToolCount = 0;
            mAbilityCount = 0;
            mHealthCount = 0;
            mPowerCount = 0;
            mNoteCount = 0;

            mWeaponData.Clear();
            mToolData.Clear();
            mUpgradeData.Clear();
            mLoreData.Clear();

            bool highJump = false;
            THItemData silentStep = null;
            THItemData unsilentStep = null;

            foreach (THItemRecord itemRecord in mItems)
            {
                // A record with no item data in the factory is skipped entirely and adds nothing
                // to any list or count.
                THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(itemRecord.mName);
                if (itemData == null)
                    continue;

                // The first switch fills the category lists and node counters. It reads the type
                // from the factory's item data, not from the saved record.
                switch (itemData.mItemRecord.mType)
                {
                    case THItemType.WEAPON:
                        {
                            mWeaponData.Add(itemData);
                            break;
                        }
                    case THItemType.TOOL:
                        {
                            // The two address disruptor tools are remembered so the pair can be
                            // cut down to one entry after the loop; both still go into mToolData
                            // here.
                            if (itemRecord.mName == "AddressDisruptor1")
                            {
                                silentStep = itemData;
                            }
                            else if (itemRecord.mName == "AddressDisruptor2")
                            {
                                unsilentStep = itemData;
                            }
                            else if (itemRecord.mName == "GlitchBomb")
                            {
                                // Owning the GlitchBomb tool raises the bomb maximum from 0 to 3;
                                // the current bomb count is not touched here.
                                mMaxGlitchBombs = STARTING_MAX_GLITCH_BOMBS;
                            }
                            else if (itemRecord.mName == "DroneGun")
                            {
                                mHasDrone = true;
                            }
                            mToolData.Add(itemData);
                            break;
                        }
                    case THItemType.LORE:
                        {
                            mLoreData.Add(itemData);
                            break;
                        }
                    case THItemType.HEALTH_NODE:
                        {
                            ++mNumHealthNodes;
                            break;
                        }
                    case THItemType.HEALTH_NODE_FRAGMENT:
                        {
                            ++mNumHealthNodeFragments;
                            break;
                        }
                    case THItemType.POWER_NODE:
                        {
                            ++mNumPowerNodes;
                            break;
                        }
                    case THItemType.POWER_NODE_FRAGMENT:
                        {
                            ++mNumPowerNodeFragments;
                            break;
                        }
                    case THItemType.SIZE_NODE:
                        {
                            ++mNumSizeNodes;
                            break;
                        }
                    case THItemType.RANGE_NODE:
                        {
                            ++mNumRangeNodes;
                            break;
                        }
                    case THItemType.PERMANENT_UPGRADE:
                        {
                            // HighJump and EnhancedLaunch only set flags. The three coats multiply
                            // into mDamageResistance, so owning several stacks their effect. Every
                            // upgrade, whether named here or not, goes into mUpgradeData.
                            if (itemRecord.mName == "HighJump")
                            {
                                highJump = true;
                            }
                            else if (itemRecord.mName == "GlitchTeleport")
                            {
                                mDamageResistance *= LAB_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (itemRecord.mName == "BlackCoat")
                            {
                                mDamageResistance *= TRENCH_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (itemRecord.mName == "RedCoat")
                            {
                                mDamageResistance *= RED_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (itemRecord.mName == "EnhancedLaunch")
                            {
                                mEnhancedLaunch = true;
                            }
                            mUpgradeData.Add(itemData);
                            break;
                        }
                } //switch

                // The second switch counts items for completion and trophies and skips records
                // flagged as excluded. A node and a fragment each add one to the health or power
                // tally, so these counters differ from the effective node counts.
                if( !itemData.mItemRecord.mExcludedFromCount)
                {
                    mItemCount++;

                    switch( itemData.mItemRecord.mType )
                    {
                        case THItemType.WEAPON:
                            mWeaponCount++;
                            break;

                        case THItemType.TOOL:
                            mToolCount++;
                            break;

                        case THItemType.PERMANENT_UPGRADE:
                            mAbilityCount++;
                            break;

                        case THItemType.HEALTH_NODE:
                        case THItemType.HEALTH_NODE_FRAGMENT:
                            mHealthCount++;
                            break;

                        case THItemType.POWER_NODE:
                        case THItemType.POWER_NODE_FRAGMENT:
                            mPowerCount++;
                            break;

                        case THItemType.LORE:
                            mNoteCount++;
                            break;
                    }
                }

            }

            // Silent step is a superset of unsilent step
            if (unsilentStep != null && silentStep != null)
            {
                // When both are owned, only AddressDisruptor2 stays in the tool list. If only one
                // of them is owned, it stays.
                mToolData.Remove(silentStep);
            }

            // Health & power nodes
            mEffectiveHealthNodes = mNumHealthNodes + mNumHealthNodeFragments / FRAGMENTS_PER_HEALTH_NODE;
            // Integer division drops leftover fragments; GetEffectiveHealthFragments reports them.
            mMaxHitPoints += mEffectiveHealthNodes * HIT_POINTS_PER_HEALTH_NODE;
            mEffectivePowerNodes = mNumPowerNodes + mNumPowerNodeFragments / FRAGMENTS_PER_POWER_NODE;

            //Default jump values
            mTraceJumpVelocity = -6f;
            // These replace the constructor's jump values on every rebuild.
            mTraceGravity = 0.25f;
            mTraceJumpReleaseGravity = THTraceFlags.JUMP_RELEASE_GRAVITY;

            // Modifications based on abilities
            //   Higher jump if the high jump upgrade
            if (highJump)
            {
                mTraceJumpVelocity -= 0.5f;
                // Gravity is tied to the new velocity: (-6.5)² / 208 = 42.25 / 208 ≈ 0.203, which
                // is lower than the normal 0.25.
                mTraceGravity = (mTraceJumpVelocity * mTraceJumpVelocity) / 208f;
                mTraceJumpReleaseGravity = THTraceFlags.HIGH_JUMP_RELEASE_GRAVITY;
            }

            // Same jump values for drone
            mDroneJumpVelocity = -6f;
            // Drone values ignore HighJump and are always set to the normal values.
            mDroneGravity = 0.25f;
            mDroneJumpReleaseGravity = THDroneFlags.JUMP_RELEASE_GRAVITY;
        }

        /// <summary>
        /// Prepares the serialized lists before writing. It rebuilds mAutoMaps from the auto map
        /// lookup and lets each map run its own PreSave, tallying non-secret screens along the way
        /// as a consistency check.
        /// </summary>
        internal void PreSave()
        {
            // mAutoMaps is rebuilt from the dictionary so maps added with AddAutoMap reach the
            // save file. Their order follows the dictionary's enumeration.
            mAutoMaps.Clear();

            int count = 0;
            foreach (KeyValuePair<string, THAutoMapData> pair in mAutoMapDictionary)
            {
                THAutoMapData autoMap = pair.Value;

                autoMap.PreSave();

                if (!autoMap.mAreaName.Contains("Secret"))
                {
                    count += autoMap.mScreenCount;
                }

                mAutoMaps.Add(autoMap);
            }

            THDebug.Print("PreSave():  mScreenCount: " + mScreenCount);
            // A mismatch between the tally and mScreenCount is only logged; neither value is
            // changed.
            if (count != mScreenCount)
            {
                THDebug.Print("PreSave():  mScreenCount " + mScreenCount + " doesn't match current automap tally of " + count);
            }
        }

        public bool ContainsAutoMap(string name)
        {
            return mAutoMapDictionary.ContainsKey(name);
        }

        /// <summary>
        /// Adding a map with an existing area name replaces the old map in the lookup; the list
        /// catches up at the next PreSave.
        /// </summary>
        internal void AddAutoMap(THAutoMapData mapData)
        {
            mAutoMapDictionary[mapData.mAreaName] = mapData;
        }

        /// <summary>
        /// An unknown name is ignored, and the previously selected map stays current.
        /// </summary>
        internal void SetCurrentAutomap(string name)
        {
            if (mAutoMapDictionary.ContainsKey(name))
            {
                mCurrentAutoMapName = name;
                mCurrentAutoMap = mAutoMapDictionary[name];
            }
        }

        /// <summary>
        /// SetCurrentAutomap must have selected a map first. Until then mCurrentAutoMap is null,
        /// and this call, like AutoMapRoom below, throws a NullReferenceException.
        /// </summary>
        internal void AutomapPosition(Vector2 position)
        {
            mCurrentAutoMap.AutomapPosition(position);
        }

        internal void AutoMapRoom(Rectangle roomBounds)
        {
            mCurrentAutoMap.AutoMapRoom(roomBounds);
        }

        public THAutoMapData GetCurrentAutoMap()
        {
            return mCurrentAutoMap;
        }

        public string GetCurrentAutoMapName()
        {
            return mCurrentAutoMapName;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown name; the area and secret world lookups
        /// below work the same way.
        /// </summary>
        public THAutoMapData GetAutoMap(string name)
        {
            if (mAutoMapDictionary.ContainsKey(name))
            {
                return mAutoMapDictionary[name];
            }
            return null;
        }

        public THAreaSaveData GetAreaSaveData(string name)
        {
            if (mAreaSaveDataDictionary.ContainsKey(name))
            {
                return mAreaSaveDataDictionary[name];
            }
            return null;
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller affect what is saved, but not the
        /// lookup dictionary.
        /// </summary>
        public List<THAreaSaveData> GetAllAreaSaveData()
        {
            return mAreaSaveData;
        }

        /// <summary>
        /// Uses the sum of the per-area screen counts only when every area record has a nonzero
        /// count; otherwise it falls back to the built-in total. For example, counts 10, 0, 20 stop
        /// at the zero and return the constant, while 10, 15, 20 return 45. An empty or null list
        /// also returns the constant.
        /// </summary>
        public float ComputeTotalScreenCount()
        {
            float count = THAreaMap.TOTAL_SCREEN_COUNT;
            if ((mAreaSaveData != null) && (mAreaSaveData.Count > 0))
            {
                bool allgood = true;
                float sum = 0;
                foreach (var areaSaveData in mAreaSaveData)
                {
                    if (areaSaveData.mScreenCount != 0)
                    {
                        sum += areaSaveData.mScreenCount;
                    }
                    else
                    {
                        allgood = false;
                        break;
                    }
                }
                if (allgood)
                {
                    count = sum;
                }
            }
            return count;
        }

        public THSecretWorldSaveData GetSecretWorldSaveData(string name)
        {
            if (mSecretWorldSaveDataDictionary.ContainsKey(name))
            {
                return mSecretWorldSaveDataDictionary[name];
            }
            return null;
        }

        /// <summary>
        /// Scans the whole list and returns a new list on every call, empty when no world belongs
        /// to the area.
        /// </summary>
        public List<THSecretWorldSaveData> GetSecretWorldsForArea(string name)
        {
            var secretWorlds = new List<THSecretWorldSaveData>();
            foreach (var world in mSecretWorldSaveData)
            {
                if (world.mAreaName == name)
                {
                    secretWorlds.Add(world);
                }
            }
            return secretWorlds;
        }

        /// <summary>
        /// Consumables and names already present are ignored, so this path never adds a duplicate
        /// name to mItems. The list and the lookup are updated together.
        /// </summary>
        internal void AddItemToDictionary(THItemRecord item)
        {
            if (item.mConsumable == false && !mItemDictionary.ContainsKey(item.mName))
            {
                mItemDictionary[item.mName] = item;
                mItems.Add(item);
            }
        }

        /// <summary>
        /// Records a newly picked-up item. It adds the item to the lists, reports a tracker split
        /// if the player opted in, rebuilds the inventory, refreshes the HUD, refills health or
        /// bombs where the item calls for it, and then checks the completion trophies.
        /// </summary>
        internal void AcquireItem(THItemRecord item)
        {
            AddItemToDictionary(item);

            // If we're opted into the tracker
            // Let's record the event.
            if (THGame.mGame.GetSettingsData().mOptInTracker)
            {
                THGame.mGame.mTracker.AddSplit(this, item.mName, true, false);
            }

            // The rebuild runs before the refills below so that RestoreHitPoints and the bomb
            // refill use the new maxima.
            RebuildInventory();
            THGame.GetGameplay().mHUD.UpdateSelectedItems();

            if (item.mType == THItemType.HEALTH_NODE || item.mType == THItemType.HEALTH_NODE_FRAGMENT)
            {
                RestoreHitPoints();
            }

            if (item.mName == "GlitchBomb")
            {
                mGlitchBombs = mMaxGlitchBombs;
            }

            THItemFactory itemFactory = THGame.mGame.GetItemFactory();
            // These two lines always come to 125. For example, with a count of 140, excluded is 15
            // and the total is 140 - 15 = 125.
            int excludedItems = itemFactory.GetNonItemCount() - 125;
            int totalItems = itemFactory.GetNonItemCount() - excludedItems;
            if (mItemCount >= totalItems)
            {
                // Add the total games tracker split
                if (THGame.mGame.GetSettingsData().mOptInTracker)
                {
                    THGame.mGame.mTracker.AddSplit(this, "AllItems", false, false);
                }

                // Trophies are skipped in randomizer runs, and each one is unlocked only if it is
                // not already unlocked.
                if (!mIsRandomizer && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Items100))
                {
                    THGame.mGame.GetTrophyManager().Unlock(THTrophies.Items100);
                }
            }

            if (!mIsRandomizer && (mToolCount >= itemFactory.GetToolCount()) && (mAbilityCount >= itemFactory.GetAbilityCount()) && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Tools100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Tools100);
            }
            if (!mIsRandomizer && (mWeaponCount >= itemFactory.GetWeaponCount()) && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Weapons100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Weapons100);
            }
            if (!mIsRandomizer && (mHealthCount >= (itemFactory.GetHealthCount() - 13)) && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Health100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Health100);
            }
            if (!mIsRandomizer && (mPowerCount >= (itemFactory.GetPowerCount() - 16)) && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Power100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Power100);
            }
            if (!mIsRandomizer && (mNoteCount >= itemFactory.GetNoteCount()) && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Notes100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Notes100);
            }
        }

        /// <summary>
        /// Takes an item out of both the lookup and the first matching record in mItems, then
        /// rebuilds the inventory. Consumables and unknown names leave the lists alone.
        /// </summary>
        internal void RemoveItem(THItemRecord item)
        {
            if (item.mConsumable == false &&
                mItemDictionary.ContainsKey(item.mName))
            {
                // Remove it from the dictionary
                string str = item.mName;
                mItemDictionary.Remove(str);

                // Remove it from the saved item records
                for (int i = 0; i < mItems.Count; ++i)
                {
                    if (mItems[i].mName == str)
                    {
                        mItems.RemoveAt(i);
                        break;
                    }
                }
            }

            // The rebuild runs even when nothing was removed, for example for a consumable.
            RebuildInventory();
            THGame.GetGameplay().mHUD.UpdateSelectedItems();

            // Removing GlitchBomb empties the bombs; RebuildInventory has already set the maximum
            // back to 0.
            if (item.mName == "GlitchBomb")
            {
                mGlitchBombs = 0;
            }
        }

        public static int GetFragmentsPerHealthNode()
        {
            return FRAGMENTS_PER_HEALTH_NODE;
        }

        public int GetEffectiveHealthNodes()
        {
            return mEffectiveHealthNodes;
        }

        public int GetNumHealthNodeFragments()
        {
            return mNumHealthNodeFragments;
        }

        /// <summary>
        /// Fragments not yet turned into a node: 7 fragments give 7 % 5 = 2.
        /// </summary>
        public int GetEffectiveHealthFragments()
        {
            return mNumHealthNodeFragments % FRAGMENTS_PER_HEALTH_NODE;
        }

        /// <summary>
        /// These getters return the lists RebuildInventory fills, so each rebuild changes what an
        /// earlier caller holds.
        /// </summary>
        public List<THItemData> GetWeapons()
        {
            return mWeaponData;
        }

        public List<THItemData> GetLore()
        {
            return mLoreData;
        }

        public List<THItemData> GetTools()
        {
            return mToolData;
        }

        public List<THItemData> GetUpgrades()
        {
            return mUpgradeData;
        }

        public int GetItemCount()
        {
            return mItemCount;
        }

        public int GetScreenCount()
        {
            return mScreenCount;
        }

        public bool GetEnhancedLaunch()
        {
            return mEnhancedLaunch;
        }

        /// <summary>
        /// Sets the current weapon, and remembers the previous one only when switching from a
        /// weapon outside quick-select slots 0 and 1 into one of them. For example, going from "C"
        /// to slot 0's "A" stores "C", but then going from "A" to slot 1's "B" keeps "C". Slots 0
        /// and 1 must exist, which Initialize guarantees.
        /// </summary>
        internal void SetCurrentWeapon(string weapon)
        {
            if ((weapon == mWeaponQuickSelect[0]) ||
                (weapon == mWeaponQuickSelect[1]))
            {
                if ((mCurrentWeapon != mWeaponQuickSelect[0]) &&
                    (mCurrentWeapon != mWeaponQuickSelect[1]))
                {
                    mPreviousWeapon = mCurrentWeapon;
                }
            }
            mCurrentWeapon = weapon;
            THGame.GetGameplay().mHUD.UpdateSelectedItems();
        }

        internal void SetCurrentTool(string tool)
        {
            mCurrentTool = tool;
            THGame.GetGameplay().mHUD.UpdateSelectedItems();
        }

        /// <summary>
        /// Records a key point once. Later calls with the same name do nothing, including sending
        /// no second split. Tracker splits are sent only for FirstDeath, RepairDronesEnabled and
        /// the boss key points in BossNames, which are sent under their mapped name. Names
        /// containing "DIALOGUE_" never produce a split.
        /// </summary>
        internal void AddKeyPoint(string point)
        {
            if (!mKeyPointsSet.ContainsKey(point))
            {
                // Only record a valid split if you've granted permission
                // to do so.
                if (THGame.mGame.GetSettingsData().mOptInTracker
                    && !point.Contains("DIALOGUE_"))
                {
                    if (point == "FirstDeath" || point == "RepairDronesEnabled")
                    {
                        THGame.mGame.mTracker.AddSplit(this, point, false, false);
                    }
                    else if (BossNames.ContainsKey(point))
                    {
                        THGame.mGame.mTracker.AddSplit(this, BossNames[point], false, false);
                    }
                }

                mKeyPointsSet[point] = point;
                mKeyPointsCompleted.Add(point);
            }
        }

        /// <summary>
        /// Records a creature once. The first one unlocks the Hack trophy, and later ones unlock
        /// Hacker when the count reaches the number of glitchable creatures. Because of the else,
        /// the first creature never reaches the Hacker check.
        /// </summary>
        internal void AddGlitchedCreature(string name)
        {
            if (!mCreaturesGlitchedSet.ContainsKey(name))
            {
                mCreaturesGlitchedSet[name] = name;
                mCreaturesGlitched.Add(name);

                if (mCreaturesGlitched.Count == 1)
                {
                    if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hack))
                    {
                        THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hack);
                    }
                }
                else if (mCreaturesGlitched.Count >= THGame.GetGameplay().GetCreatureFactory().GetNumGlitchableCreatures())
                {
                    if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hacker))
                    {
                        THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hacker);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a checkpoint labelled with the localized text for "NAME_" plus the given name, with
        /// the effective frame count rounded to a whole number. A name with no text entry adds
        /// nothing. The same name can be added more than once.
        /// </summary>
        internal void AddSpeedrunCheckpoint(string name)
        {
            name = "NAME_" + name;

            if (!THGame.mGame.GetText().ContainsKey(name))
                return;

            name = THGame.mGame.GetText().GetText(name);

            mSpeedrunCheckpoints.Add(new THSpeedrunCheckpoint(name, (long)Math.Round(mEffectiveFrames)));
        }

        /// <summary>
        /// The base stays at 1, so the result equals the cheat PC damage value.
        /// </summary>
        public float GetPCDamageMultiplier()
        {
            float multiplier = 1.0f;

			return multiplier * mCheatValues.mPCDamage;
        }

        /// <summary>
        /// On Hard this returns 1.1 times the cheat enemy damage value; on other difficulties it
        /// returns the cheat value alone. The two health-drop getters below follow the same pattern
        /// with 0.75.
        /// </summary>
        public float GetEnemyDamageDifficultyMultiplier()
        {
            float multiplier = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                multiplier = HARD_ENEMY_DAMAGE_MULTIPLIER;
            }

			return multiplier * mCheatValues.mEnemyDamage;
        }

        public float GetHealthDropPercentDifficultyMultiplier()
        {
            float multiplier = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                multiplier = HARD_HEALTH_DROP_PERCENT_MULTIPLIER;
            }

			return multiplier * mCheatValues.mHealthDropPercent;
        }

        public float GetHealthDropAmountDifficultyMultiplier()
        {
            float multiplier = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                multiplier = HARD_HEALTH_DROP_AMOUNT_MULTIPLIER;
            }

			return multiplier * mCheatValues.mHealthDropAmount;
        }

        public static int GetFragmentsPerPowerNode()
        {
            return FRAGMENTS_PER_POWER_NODE;
        }

        public int GetNumPowerNodes()
        {
            return mNumPowerNodes;
        }

        /// <summary>
        /// Adds the cheat bonus to the derived count; the size and range node getters below do the
        /// same.
        /// </summary>
        public int GetEffectivePowerNodes()
        {
            return mEffectivePowerNodes + mCheatValues.mEffectivePowerNodes;
        }

        public int GetNumPowerNodeFragments()
        {
            return mNumPowerNodeFragments;
        }

        public int GetEffectivePowerFragments()
        {
            // Fragments left after conversion: 13 fragments give 13 % 6 = 1.
            return mNumPowerNodeFragments % FRAGMENTS_PER_POWER_NODE;
        }

        public int GetNumSizeNodes()
        {
            return mNumSizeNodes + mCheatValues.mNumSizeNodes;
        }

        public int GetNumRangeNodes()
        {
            return mNumRangeNodes + mCheatValues.mNumRangeNodes;
        }

        public int GetHitPoints()
        {
            return mHitPoints;
        }

        /// <summary>
        /// Adds the cheat bonus on top of mMaxHitPoints. AddHitPoints and RestoreHitPoints use
        /// mMaxHitPoints without that bonus.
        /// </summary>
        public int GetMaxHitPoints()
        {
            return mMaxHitPoints + mCheatValues.mMaxHitPoints;
        }

        public int GetGlitchBombs()
        {
            return mGlitchBombs;
        }

        public int GetMaxGlitchBombs()
        {
            return mMaxGlitchBombs + mCheatValues.mMaxGlitchBombs;
        }

        /// <summary>
        /// Each movement getter multiplies the value set by RebuildInventory by its cheat factor.
        /// </summary>
        public float GetTraceGravity()
        {
            return mTraceGravity * mCheatValues.mTraceGravity;
        }

        public float GetTraceJumpVelocity()
        {
            return mTraceJumpVelocity * mCheatValues.mTraceJumpVelocity;
        }

        public float GetTraceJumpReleaseGravity()
        {
            return mTraceJumpReleaseGravity * mCheatValues.mTraceJumpReleaseGravity;
        }

        public float GetDroneGravity()
        {
            return mDroneGravity * mCheatValues.mDroneGravity;
        }

        public float GetDroneJumpVelocity()
        {
            return mDroneJumpVelocity * mCheatValues.mDroneJumpVelocity;
        }

        public float GetDroneJumpReleaseGravity()
        {
            return mDroneJumpReleaseGravity * mCheatValues.mDroneJumpReleaseGravity;
        }

        /// <summary>
        /// Returns the factor applied to damage, not an amount taken off: 0.42 means 42 percent of
        /// each hit lands.
        /// </summary>
        public float GetDamageReduction()
        {
            return mDamageResistance;
        }

        /// <summary>
        /// Caps at mMaxHitPoints and always returns true.
        /// </summary>
        public bool AddHitPoints(int hitPoints)
        {
            mHitPoints = Math.Min(mHitPoints + hitPoints, mMaxHitPoints);
            return true;
        }

        /// <summary>
        /// Scaled damage is truncated toward zero, so 10 damage at 0.42 becomes (int)4.2 = 4. Hit
        /// points never go below zero, and the method always returns true.
        /// </summary>
        public bool SubtractHitPoints(int hitPoints)
        {
            mHitPoints -= (int)(hitPoints * mDamageResistance);
            if (mHitPoints < 0)
            {
                mHitPoints = 0;
            }
            return true;
        }

        /// <summary>
        /// Caps at mMaxGlitchBombs, so with no GlitchBomb tool the count stays at 0.
        /// </summary>
        public bool AddGlitchBombs(int bombs)
        {
            mGlitchBombs = Math.Min(mGlitchBombs + bombs, mMaxGlitchBombs);
            return true;
        }

        /// <summary>
        /// Hit zero at the lowest, and always returns true.
        /// </summary>
        public bool SubtractGlitchBombs(int glitchBombs)
        {
            mGlitchBombs -= glitchBombs;
            if (mGlitchBombs < 0)
            {
                mGlitchBombs = 0;
            }
            return true;
        }

        /// <summary>
        /// Reads the lookup, so it reflects loaded items only after Initialize has run.
        /// </summary>
        public bool IsAcquired(string name)
        {
            return mItemDictionary.ContainsKey(name);
        }

        public bool IsCompleted(string keypoint)
        {
            return mKeyPointsSet.ContainsKey(keypoint);
        }

        // Statistics
        //  - Serialized portion of class
        //  - this data is written out to the save file
        public int mScreenSize;                              // XML Write
        public string mPlayerName;                           // XML Write
        public THDifficultySetting mDifficulty;              // XML Write
        public RandomizerDifficultySetting mRandomizerDifficulty;              // XML Write
        public string mCurrentWeapon;                        // XML Write
        public string mPreviousWeapon;                       // XML Write
        public string mCurrentTool;                          // XML Write
        /// <summary>
        /// Public fields are written by XmlSerializer whether or not they carry the XML Write note.
        /// </summary>
        public string mSaveArea;
        public string mSaveRoom;                             // XML Write
        public Vector2 mSaveRoomPos;                         // XML Write
        public long mTotalFrames;                            // XML Write
        /// <summary>
        /// Rounded to whole frames when it is stored in a speedrun checkpoint.
        /// </summary>
        public double mEffectiveFrames;
        /// <summary>
        /// Recomputed by Initialize after loading, as is mTotalScreenCount.
        /// </summary>
        public int mScreenCount;
        public int mTotalScreenCount;
        public int mNumDeaths;                               // XML Write
        public int mRedGooDestroyed;                         // XML Write
        public int mBricksDestroyed;                         // XML Write
        public bool mIsSpeedRun;                             // XML Write
        public bool mIsRandomizer;                             // XML Write
        public SerializableDictionary<string, string> mItemRandom; // XML Write
        public bool mUseRealTimers;                          // XML Write
        public THMapScreenSubScreen mLastMapSubScreen;       // XML Write
        public int mBaseSeed;                                // XML Write
        public string mRandomizerSeed;                       // XML Write
        public bool mBiofluxVisions;                         // XML Write
        public float mHallucinationAmount;                   // XML Write
        public bool mTranslatePrimordial;                    // XML Write
        public bool mTranslateVykhya;                        // XML Write
        public bool mJustinBailey;                           // XML Write
        public bool mTraceBlues;                             // XML Write
        public bool mTraceBlack;                             // XML Write
        public bool mTraceYellow;                            // XML Write
        public bool mSecretWindow;                           // XML Write
        public bool mHasDrone;                               // XML Write
        public bool mCheatsUsed;                             // XML Write
        /// <summary>
        /// With XmlElement on a list, each entry is written as a repeated element with this name
        /// directly under the parent, with no wrapping element around the list.
        /// </summary>
        [XmlElement("QuickSelectWeapon")]
        public List<string> mWeaponQuickSelect;              // XML Write
        [XmlElement("THItemRecord")]
        public List<THItemRecord> mItems;                    // XML Write
        [XmlElement("KeyPoint")]
        public List<string> mKeyPointsCompleted;             // XML Write
        [XmlElement("PasswordEntry")]
        public List<THPasswordSaveEntry> mPasswords;         // XML Write
        [XmlElement("AreaSaveData")]
        public List<THAreaSaveData> mAreaSaveData;           // XML Write
        [XmlElement("SecretWorldSaveData")]
        public List<THSecretWorldSaveData> mSecretWorldSaveData; // XML Write
        [XmlElement("AutoMap")]
        public List<THAutoMapData> mAutoMaps;                // XML Write
        [XmlElement("SpeedrunCheckpoint")]
        public List<THSpeedrunCheckpoint> mSpeedrunCheckpoints; // XML Write
        [XmlElement("CreatureGlitched")]
        public List<string> mCreaturesGlitched;              // XML Write

        /// <summary>
        /// These are protected, so they are not serialized. Initialize fills them from the public
        /// lists, and the add and remove methods keep them in step.
        /// </summary>
        protected Dictionary<string, THItemRecord> mItemDictionary;
        protected Dictionary<string, THAreaSaveData> mAreaSaveDataDictionary;
        protected Dictionary<string, THSecretWorldSaveData> mSecretWorldSaveDataDictionary;
        protected Dictionary<string, THAutoMapData> mAutoMapDictionary;
        /// <summary>
        /// Used as sets: each key maps to itself.
        /// </summary>
        protected Dictionary<string, string> mKeyPointsSet;
        protected Dictionary<string, string> mCreaturesGlitchedSet;

        /// <summary>
        /// Category lists rebuilt by RebuildInventory.
        /// </summary>
        protected List<THItemData> mWeaponData;
        protected List<THItemData> mToolData;
        protected List<THItemData> mUpgradeData;
        protected List<THItemData> mLoreData;

        /// <summary>
        /// Null until SetCurrentAutomap selects a known map.
        /// </summary>
        protected THAutoMapData mCurrentAutoMap;
        protected string mCurrentAutoMapName;

        protected int mHitPoints;
        protected int mMaxHitPoints;

        protected int mGlitchBombs;
        protected int mMaxGlitchBombs;

        protected int mNumPowerNodes;
        protected int mNumPowerNodeFragments;
        /// <summary>
        /// Whole power nodes plus fragments divided by six; GetEffectivePowerNodes adds the cheat
        /// bonus.
        /// </summary>
        protected int mEffectivePowerNodes;

        protected int mNumSizeNodes;
        protected int mNumRangeNodes;

        protected int mNumHealthNodes;
        protected int mNumHealthNodeFragments;
        /// <summary>
        /// Whole health nodes plus fragments divided by five; each one adds 100 to mMaxHitPoints.
        /// </summary>
        protected int mEffectiveHealthNodes;

        /// <summary>
        /// Completion tallies that skip excluded records; AcquireItem compares them against the
        /// factory totals for trophies.
        /// </summary>
        protected int mItemCount;
        protected int mWeaponCount;
        protected int mToolCount;
        protected int mAbilityCount;
        protected int mHealthCount;
        protected int mPowerCount;
        protected int mNoteCount;

        /// <summary>
        /// Multiplier on incoming damage; it is 1.0 with no coats.
        /// </summary>
        protected float mDamageResistance;

        /// <summary>
        /// Set by the first Initialize call. CopySaveData does not change it.
        /// </summary>
        protected bool mInitialized;

        protected bool mEnhancedLaunch;

        protected float mTraceJumpVelocity;
        protected float mTraceGravity;
        protected float mTraceJumpReleaseGravity;

        protected float mDroneJumpVelocity;
        protected float mDroneGravity;
        protected float mDroneJumpReleaseGravity;

		private THCheatValues mCheatValues;
		private readonly THCheatValues mDefaultCheatValues;

        protected bool mIsDemoSave;

        public Vector2 mWarpRoomPos;

        /// <summary>
        /// Key point name to tracker split name, used only by AddKeyPoint.
        /// </summary>
        private Dictionary<string, string> BossNames;
    };
}
