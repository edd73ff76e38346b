/*
 * Holds one player's save state as an XML-serializable object and derives gameplay stats from it.
 * The public fields and the attributed lists are what gets written and read. After loading,
 * Initialize runs once to pad the password and quick-select lists, seed area data for a fresh
 * save, index the lists into protected dictionaries, and call RebuildInventory. RebuildInventory
 * recomputes the item counts, node totals, maximum hit points and movement constants from the
 * acquired-item list, and AcquireItem calls it after each pickup. PreSave copies the automap
 * dictionary back into the serialized list before writing, and the public getters layer cheat
 * values over the stored stats.
 */
namespace WelveRex
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;

    // Data to save
    public class THSaveData
    {
        /// <summary>
        /// Initialize pads mPasswords with empty entries up to this count, so GetPassword can index
        /// slots 0 to 4 afterwards.
        /// </summary>
        internal const int MAX_PASSWORDS = 5;
        /// <summary>
        /// Initialize pads mWeaponQuickSelect with empty strings up to this many slots, and
        /// GetNextAvailableQuickSelect treats an empty string as a free slot.
        /// </summary>
        internal const int MAX_QUICK_SELECT_WEAPONS = 10;

        /// <summary>
        /// RebuildInventory starts maximum hit points here and adds HIT_POINTS_PER_HEALTH_NODE for
        /// each effective health node, so 3 effective nodes give 200 + 3 × 100 = 500.
        /// </summary>
        internal const int STARTING_MAX_HIT_POINTS = 200;
        internal const int STARTING_MAX_GLITCH_BOMBS = 3;
        internal const int HIT_POINTS_PER_HEALTH_NODE = 100;
        /// <summary>
        /// Fragments convert to whole nodes by integer division: 7 fragments count as 7 / 5 = 1
        /// node, and GetEffectiveHealthFragments reports the 7 % 5 = 2 left over.
        /// </summary>
        internal const int FRAGMENTS_PER_HEALTH_NODE = 5;
        /// <summary>
        /// The same rule applies to power: 13 fragments give 13 / 6 = 2 effective power nodes, with
        /// 1 fragment remaining.
        /// </summary>
        internal const int FRAGMENTS_PER_POWER_NODE = 6;

        /// <summary>
        /// RebuildInventory multiplies these factors into mDamageResistance, so two resistance
        /// upgrades stack, for example 0.6 × 0.7 = 0.42 of incoming damage.
        /// </summary>
        internal const float LAB_COAT_DAMAGE_RESISTANCE  = 0.6f;
        internal const float TRENCH_COAT_DAMAGE_RESISTANCE = 0.6f;
        internal const float RED_COAT_DAMAGE_RESISTANCE  = 0.7f;
        internal const float HARD_PC_DAMAGE_MULTIPLIER = 0.9f;
        /// <summary>
        /// On HARD, these values replace the 1.0 base in the difficulty multiplier getters before
        /// the matching cheat factor is multiplied in.
        /// </summary>
        internal const float HARD_ENEMY_DAMAGE_MULTIPLIER = 1.1f;
        internal const float HARD_BOSS_SPEED_FACTOR = 1.25f;
        internal const float HARD_HEALTH_DROP_PERCENT_MULTIPLIER = 0.75f;
        internal const float HARD_HEALTH_DROP_AMOUNT_MULTIPLIER = 0.75f;

        /// <summary>
        /// XmlSerializer writes public fields such as these. The protected fields further down are
        /// not written, and they are rebuilt when the save is loaded.
        /// </summary>
        public int mScreenSize = 4;
        /// <summary>
        /// Starts at the map constant, but Initialize overwrites it with the result of
        /// ComputeTotalScreenCount.
        /// </summary>
        public int mTotalScreenCount = THAreaMap.TOTAL_SCREEN_COUNT;
        public string mPlayerName;
        public THDifficultySetting mDifficulty;
        public string mCurrentWeapon;
        public string mPreviousWeapon;
        public string mCurrentTool;
        public string mSaveArea;
        public string mSaveRoom;
        public Vector2 mSaveRoomPos;
        public long mTotalFrames;
        /// <summary>
        /// Initialize seeds this from mTotalFrames when it is zero, and AddSpeedrunCheckpoint
        /// stamps splits with its rounded value.
        /// </summary>
        public double mEffectiveFrames;
        /// <summary>
        /// Initialize recounts this as the sum of the screen counts of non-secret automaps. PreSave
        /// only compares it against a fresh tally.
        /// </summary>
        public int mScreenCount;
        public int mNumDeaths;
        public int mRedGooDestroyed;
        public int mBricksDestroyed;
        public bool mIsSpeedRun;
        public bool mUseRealTimers;
        public THMapScreenSubScreen mLastMapSubScreen;
        public int mBaseSeed;
        public bool mBiofluxVisions;
        public float mHallucinationAmount;
        public bool mTranslatePrimordial;
        public bool mTranslateVykhya;
        public bool mJustinBailey;
        public bool mHasDrone;
        public bool mCheatsUsed;

        /// <summary>
        /// XmlElement writes each list entry as a repeated element with this name, with no wrapping
        /// element around the list.
        /// </summary>
        [XmlElement("QuickSelectWeapon")]
        public List<string> mWeaponQuickSelect = new List<string>();
        [XmlElement("THItemRecord")]
        public List<THItemRecord> mItems = new List<THItemRecord>();
        [XmlElement("KeyPoint")]
        public List<string> mKeyPointsCompleted = new List<string>();
        [XmlElement("PasswordEntry")]
        public List<THPasswordSaveEntry> mPasswords = new List<THPasswordSaveEntry>();
        [XmlElement("AreaSaveData")]
        public List<THAreaSaveData> mAreaSaveData = new List<THAreaSaveData>();
        [XmlElement("SecretWorldSaveData")]
        public List<THSecretWorldSaveData> mSecretWorldSaveData = new List<THSecretWorldSaveData>();
        [XmlElement("AutoMap")]
        public List<THAutoMapData> mAutoMaps; // only used for serialization
        [XmlElement("SpeedrunCheckpoint")]
        public List<THSpeedrunCheckpoint> mSpeedrunCheckpoints = new List<THSpeedrunCheckpoint>();
        [XmlElement("CreatureGlitched")]
        public List<string> mCreaturesGlitched = new List<string>();
        /// <summary>
        /// These lookup indexes are built from the serialized lists in Initialize.
        /// AddItemToDictionary, AddKeyPoint and AddGlitchedCreature update a list and its index
        /// together so the two stay in step.
        /// </summary>
        protected Dictionary<string, THItemRecord> mItemDictionary = new Dictionary<string, THItemRecord>();
        protected Dictionary<string, THAreaSaveData> mAreaSaveDataDictionary = new Dictionary<string, THAreaSaveData>();
        protected Dictionary<string, THSecretWorldSaveData> mSecretWorldSaveDataDictionary = new Dictionary<string, THSecretWorldSaveData>();
        protected Dictionary<string, THAutoMapData> mAutoMapDictionary = new Dictionary<string, THAutoMapData>();
        /// <summary>
        /// These dictionaries act as sets, with each key stored as its own value.
        /// </summary>
        protected Dictionary<string, string> mKeyPointsSet = new Dictionary<string, string>();
        protected Dictionary<string, string> mCreaturesGlitchedSet = new Dictionary<string, string>();
        /// <summary>
        /// RebuildInventory clears and refills these per-category lists. Because they are the same
        /// list objects each time, a list returned earlier by GetWeapons or a similar getter shows
        /// the new contents.
        /// </summary>
        protected List<THItemData> mWeaponData = new List<THItemData>();
        protected List<THItemData> mToolData = new List<THItemData>();
        protected List<THItemData> mUpgradeData = new List<THItemData>();
        protected List<THItemData> mLoreData = new List<THItemData>();

        /// <summary>
        /// SetCurrentAutomap sets these two fields. mCurrentAutoMap is null until a known name has
        /// been set, and AutomapPosition and AutoMapRoom call through it.
        /// </summary>
        protected string mCurrentAutoMapName = "";
        protected THAutoMapData mCurrentAutoMap;
        protected int mHitPoints;
        protected int mMaxHitPoints;
        protected int mGlitchBombs;
        protected int mMaxGlitchBombs;
        protected int mNumPowerNodes;
        protected int mNumPowerNodeFragments;
        protected int mEffectivePowerNodes;
        protected int mNumSizeNodes;
        protected int mNumRangeNodes;
        protected int mNumHealthNodes;
        protected int mNumHealthNodeFragments;
        protected int mEffectiveHealthNodes;
        /// <summary>
        /// These totals count only items not flagged mExcludedFromCount. AcquireItem compares them
        /// with the item factory's totals to unlock trophies.
        /// </summary>
        protected int mItemCount;
        protected int mWeaponCount;
        protected int mToolCount;
        protected int mAbilityCount;
        protected int mHealthCount;
        protected int mPowerCount;
        protected int mNoteCount;
        /// <summary>
        /// A value of 1.0 means full damage. SubtractHitPoints scales each hit by this value.
        /// </summary>
        protected float mDamageResistance = 1.0f;
        /// <summary>
        /// These initial values are replaced by RebuildInventory, which sets the jump velocity to
        /// -6 and the gravity to 0.25 before applying upgrades.
        /// </summary>
        protected float mTraceJumpVelocity = 4f;
        protected float mTraceGravity = 0.1111f;
        protected float mTraceJumpReleaseGravity = 0.625f;
        protected float mDroneJumpVelocity = 4f;
        protected float mDroneGravity = 0.1111f;
        protected float mDroneJumpReleaseGravity = 0.625f;

        /// <summary>
        /// Makes Initialize run only once per instance.
        /// </summary>
        protected bool mInitialized;
        protected bool mEnhancedLaunch;
        protected bool mIsDemoSave;

        /// <summary>
        /// GetCheatValues hands out this live instance, so changes to it take effect on the next
        /// getter call. The default instance is held separately, and its field cannot be
        /// reassigned.
        /// </summary>
        private THCheatValues mCheatValues = new THCheatValues();
        private readonly THCheatValues mDefaultCheatValues = new THCheatValues();

        /// <summary>
        /// A new save starts at 200 of 200 hit points and has no glitch bomb capacity until
        /// RebuildInventory finds the GlitchBomb tool.
        /// </summary>
        public THSaveData()
        {
            mHitPoints = STARTING_MAX_HIT_POINTS;
            mMaxHitPoints = STARTING_MAX_HIT_POINTS;
            mGlitchBombs = 0;
            mMaxGlitchBombs = 0;
        }

        #region Save/Load Data

        /// <summary>
        /// Copies the stored fields from another save. The string and item lists are copied into
        /// new lists; password and automap entries are built through their own constructors from
        /// the source entries; area, secret-world and checkpoint entries are added as the same
        /// elements. The lookup dictionaries and derived stats are not touched here.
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

            // A new List holds the same element references, so adding or removing entries in one
            // save does not change the other save's list.
            mWeaponQuickSelect = new List<string>(other.mWeaponQuickSelect);
            mItems = new List<THItemRecord>(other.mItems);
            mKeyPointsCompleted = new List<string>(other.mKeyPointsCompleted);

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

            mAutoMaps = new List<THAutoMapData>();
            // Reads other.mAutoMaps, which gets a list in Initialize or as a deserialized field.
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
        }

        internal void SetIsDemoSave(bool onoff)
        {
            mIsDemoSave = onoff;
        }

        public bool GetIsDemoSave()
        {
            return mIsDemoSave;
        }

        /// <summary>
        /// Returns the live instance rather than a copy, so callers can change the active cheat
        /// values through it.
        /// </summary>
        internal THCheatValues GetCheatValues()
        {
            return mCheatValues;
        }

        internal THCheatValues GetDefaultCheatValues()
        {
            return mDefaultCheatValues;
        }

        #region Stats And Upgrades

        /// <summary>
        /// Refills to the stored maximums, which do not include the cheat bonuses that
        /// GetMaxHitPoints and GetMaxGlitchBombs add.
        /// </summary>
        internal void RestoreHitPoints()
        {
            mHitPoints = mMaxHitPoints;
            mGlitchBombs = mMaxGlitchBombs;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Steps run in this order: lists are null-guarded and indexed first, area data exists
        /// before ComputeTotalScreenCount reads it, and RebuildInventory runs after mItems is in
        /// place.
        /// </summary>
        internal void Initialize()
        {
            if (mInitialized)
            {
                return;
            }
            THDebug.PrintVerbose(THLogPriority.INFO, "Initializing save data.");

            mInitialized = true;

            // Only these three indexes are cleared. The area, secret-world and automap
            // dictionaries are filled by key assignment, so a repeated name keeps its last entry.
            mItemDictionary.Clear();
            mKeyPointsSet.Clear();
            mCreaturesGlitchedSet.Clear();

            if (mItems == null)
            {
                mItems = new List<THItemRecord>();
            }

            foreach (THItemRecord item in mItems)
            {
                // Indexer assignment does not throw on a duplicate name. It keeps the last record,
                // while the list still holds both records.
                mItemDictionary[item.mName] = item;
            }

            if (mKeyPointsCompleted == null)
            {
                mKeyPointsCompleted = new List<string>();
            }

            foreach (string keypoint in mKeyPointsCompleted)
            {
                mKeyPointsSet[keypoint] = keypoint;
            }

            foreach (string creature in mCreaturesGlitched)
            {
                mCreaturesGlitchedSet[creature] = creature;
            }

            if (mPasswords == null)
            {
                mPasswords = new List<THPasswordSaveEntry>();
            }

            // Pads the list to five entries. A longer list is left as it is.
            while (mPasswords.Count < MAX_PASSWORDS)
            {
                mPasswords.Add(new THPasswordSaveEntry());
            }

            while (mWeaponQuickSelect.Count < MAX_QUICK_SELECT_WEAPONS)
            {
                mWeaponQuickSelect.Add("");
            }

            // Check for new save files with no area save data
            if (mAreaSaveData.Count == 0)
            {
                // Walks each enum value from Area1 up to, but not including, Num_Areas. Each area
                // is named with the enum's string, so GetAreaSaveData(area.ToString()) finds it,
                // and each area gets its own random seed.
                for (THAreaMapEnum area = THAreaMapEnum.Area1; area < THAreaMapEnum.Num_Areas; ++area)
                {
                    int seed = THGame.mGame.GetDateTimeRandom().Next();
                    THAreaSaveData dat = new THAreaSaveData();
                    dat.mAreaName = area.ToString();
                    dat.mSeed = seed;
                    mAreaSaveData.Add(dat);
                }
            }

            foreach (THAreaSaveData data in mAreaSaveData)
            {
                mAreaSaveDataDictionary[data.mAreaName] = data;
            }

            foreach (THSecretWorldSaveData data in mSecretWorldSaveData)
            {
                mSecretWorldSaveDataDictionary[data.mSecretWorldName] = data;
            }

            // The screen count is rebuilt from the automaps rather than read from the file. Areas
            // whose name contains "Secret" are left out, matching the tally in PreSave.
            mScreenCount = 0;

            if (mAutoMaps == null)
            {
                mAutoMaps = new List<THAutoMapData>();
            }

            foreach (THAutoMapData autoMap in mAutoMaps)
            {
                // Each automap is initialized before its mScreenCount is read and added.
                autoMap.Initialize();

                if (!autoMap.mAreaName.Contains("Secret"))
                {
                    mScreenCount += autoMap.mScreenCount;
                }
                
                mAutoMapDictionary[autoMap.mAreaName] = autoMap;
            }

            // A zero value is treated as unset and seeded from the total frame count.
            if (mEffectiveFrames == 0.0)
            {
                mEffectiveFrames = mTotalFrames;
            }

            RebuildInventory();

            // The float total is truncated to an int when it is stored.
            mTotalScreenCount = (int)ComputeTotalScreenCount();
        }

        internal THPasswordSaveEntry GetPassword(int index)
        {
            // There is no range check here, so List throws ArgumentOutOfRangeException when index
            // is not below Count.
            return mPasswords[index];
        }

        public string GetWeaponQuickSelect(int index)
        {
            return mWeaponQuickSelect[index];
        }

        /// <summary>
        /// Returns the first slot holding the name, or -1 if no slot does. Passing an empty string
        /// finds the first free slot.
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
        /// Returns -1 when all slots are filled.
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
        /// Places value at index and swaps out any slot that already held it. For example, with [A,
        /// B, C], setting index 0 to C finds C at slot 2, moves A there, and gives [C, B, A]. When
        /// value already sits at index, nothing changes. When value appears more than once, the
        /// last match is the one swapped.
        /// </summary>
        internal void SetWeaponQuickSelect(int index, string value)
        {
            int oldindex = -1;
            for (int i = 0; i < mWeaponQuickSelect.Count; ++i)
            {
                if (mWeaponQuickSelect[i] == value)
                {
                    oldindex = i;
                }
            }
            
            if (oldindex != -1)
            {
                mWeaponQuickSelect[oldindex] = mWeaponQuickSelect[index];
            }
            mWeaponQuickSelect[index] = value;
        }

        /// <summary>
        /// Resets the derived stats, then re-derives them from mItems. mHitPoints and mGlitchBombs
        /// are not clamped here.
        /// </summary>
        internal void RebuildInventory()
        {
            THDebug.Print(THLogPriority.DEBUG, "Rebuilding inventory.");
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

            bool enhancedJump = false;
            THItemData addressDisruptor1 = null;
            THItemData addressDisruptor2 = null;

            foreach (THItemRecord item in mItems)
            {
                // Records the item factory does not recognise give null and are skipped entirely,
                // including from every count.
                THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(item.mName);
                if (itemData != null)
                {
                    switch (itemData.mItemRecord.mType)
                    {
                        case THItemType.WEAPON:
                            mWeaponData.Add(itemData);
                            break;

                        case THItemType.TOOL:
                            // Both disruptor entries are kept aside so the first can be dropped
                            // after the loop when both are held.
                            if (item.mName == "AddressDisruptor1")
                            {
                                addressDisruptor1 = itemData;
                            }
                            else if (item.mName == "AddressDisruptor2")
                            {
                                addressDisruptor2 = itemData;
                            }
                            else if (item.mName == "GlitchBomb")
                            {
                                // Sets only the bomb capacity. AcquireItem refills the current
                                // bomb count when GlitchBomb is picked up.
                                mMaxGlitchBombs = STARTING_MAX_GLITCH_BOMBS;
                            }
                            else if (item.mName == "DroneGun")
                            {
                                mHasDrone = true;
                            }
                            mToolData.Add(itemData);
                            break;

                        case THItemType.LORE:
                            mLoreData.Add(itemData);
                            break;

                        case THItemType.HEALTH_NODE:
                            mNumHealthNodes++;
                            break;

                        case THItemType.HEALTH_NODE_FRAGMENT:
                            mNumHealthNodeFragments++;
                            break;

                        case THItemType.POWER_NODE:
                            mNumPowerNodes++;
                            break;

                        case THItemType.POWER_NODE_FRAGMENT:
                            mNumPowerNodeFragments++;
                            break;

                        case THItemType.SIZE_NODE:
                            mNumSizeNodes++;
                            break;

                        case THItemType.RANGE_NODE:
                            mNumRangeNodes++;
                            break;

                        case THItemType.PERMANENT_UPGRADE:
                            // Every permanent upgrade is added to mUpgradeData. Only the names
                            // matched here also change jump, resistance or launch state.
                            if (item.mName == "HighJump")
                            {
                                enhancedJump = true;
                            }
                            else if (item.mName == "GlitchTeleport")
                            {
                                mDamageResistance *= LAB_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (item.mName == "BlackCoat")
                            {
                                mDamageResistance *= TRENCH_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (item.mName == "RedCoat")
                            {
                                mDamageResistance *= RED_COAT_DAMAGE_RESISTANCE;
                            }
                            else if (item.mName == "EnhancedLaunch")
                            {
                                mEnhancedLaunch = true;
                            }
                            mUpgradeData.Add(itemData);
                            break;
                    }

                    // Counting is separate from categorising: excluded items still appear in the
                    // per-category lists and still add to the node totals.
                    if (!itemData.mItemRecord.mExcludedFromCount)
                    {
                        mItemCount++;

                        switch (itemData.mItemRecord.mType)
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

                            case THItemType.LORE:
                                mNoteCount++;
                                break;

                            case THItemType.HEALTH_NODE:
                            case THItemType.HEALTH_NODE_FRAGMENT:
                                mHealthCount++;
                                break;

                            case THItemType.POWER_NODE:
                            case THItemType.POWER_NODE_FRAGMENT:
                                mPowerCount++;
                                break;
                        }
                    }
                }
            }

            // Backwards compatible: eliminate address disruptor 1 if 2 is there.
            if (addressDisruptor2 != null && addressDisruptor1 != null)
            {
                // Removes the first disruptor from the tool list only. Counts computed above
                // already include it if it is not excluded.
                mToolData.Remove(addressDisruptor1);
            }

            // For example, 2 health nodes and 7 fragments give 2 + 7 / 5 = 3 effective nodes, and
            // maximum hit points become 200 + 3 × 100 = 500.
            mEffectiveHealthNodes = mNumHealthNodes + (mNumHealthNodeFragments / FRAGMENTS_PER_HEALTH_NODE);
            mMaxHitPoints += mEffectiveHealthNodes * HIT_POINTS_PER_HEALTH_NODE;
            mEffectivePowerNodes = mNumPowerNodes + (mNumPowerNodeFragments / FRAGMENTS_PER_POWER_NODE);

            // The base jump constants are re-applied on each rebuild, so an upgrade's effect
            // depends only on whether it is present in mItems.
            mTraceJumpVelocity = -6.0f;
            mTraceGravity = 0.25f;
            mTraceJumpReleaseGravity = 0.625f;
            if (enhancedJump)
            {
                mTraceJumpVelocity -= 0.5f;
                // With the upgrade, velocity becomes -6.5, and gravity becomes 42.25 / 208 =
                // 0.203125.
                mTraceGravity = mTraceJumpVelocity * mTraceJumpVelocity / (13 * 16);
                mTraceJumpReleaseGravity = 0.75f;
            }

            // The drone constants reset to the same base values whatever upgrades are held.
            mDroneJumpVelocity = -6.0f;
            mDroneGravity = 0.25f;
            mDroneJumpReleaseGravity = 0.625f;
        }

        /// <summary>
        /// Run this before serializing. It rebuilds mAutoMaps from the dictionary so that maps
        /// added with AddAutoMap since loading are written. A screen-count mismatch is only logged,
        /// and mScreenCount is not corrected.
        /// </summary>
        internal void PreSave()
        {
            mAutoMaps.Clear();
            int screenCount = 0;
            foreach (KeyValuePair<string, THAutoMapData> pair in mAutoMapDictionary)
            {
                THAutoMapData autoMap = pair.Value;
                autoMap.PreSave();
                if (!autoMap.mAreaName.Contains("Secret"))
                {
                    screenCount += autoMap.mScreenCount;
                }
                mAutoMaps.Add(autoMap);
            }

            THDebug.Print("PreSave():  mScreenCount: " + mScreenCount);
            if (screenCount != mScreenCount)
            {
                THDebug.Print("PreSave():  mScreenCount " + mScreenCount + " doesn't match current automap tally of " + screenCount);
            }
        }

        public bool ContainsAutoMap(string name)
        {
            return mAutoMapDictionary.ContainsKey(name);
        }

        internal void AddAutoMap(THAutoMapData mapData)
        {
            // Replaces any map with the same area name. The new map does not become the current
            // map.
            mAutoMapDictionary[mapData.mAreaName] = mapData;
        }

        internal void SetCurrentAutomap(string name)
        {
            // An unknown name leaves the current map and name as they were.
            if (mAutoMapDictionary.ContainsKey(name))
            {
                mCurrentAutoMapName = name;
                mCurrentAutoMap = mAutoMapDictionary[name];
            }
        }

        internal void AutomapPosition(Vector2 position)
        {
            // SetCurrentAutomap must have selected a known map first, because this calls through
            // mCurrentAutoMap.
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

        public List<THAreaSaveData> GetAllAreaSaveData()
        {
            return mAreaSaveData;
        }

        /// <summary>
        /// Uses the per-area counts only when every area has a non-zero count. For example, areas
        /// with 40, 55 and 30 screens give 125, but 40, 55 and 0 stop at the zero and fall back to
        /// TOTAL_SCREEN_COUNT.
        /// </summary>
        public float ComputeTotalScreenCount()
        {
            float totalScreenCount = THAreaMap.TOTAL_SCREEN_COUNT;

            if (mAreaSaveData != null && mAreaSaveData.Count > 0)
            {
                bool allValidScreenCounts = true;
                float refinedTotalScreenCount = 0.0f;

                foreach (THAreaSaveData areaSaveData in mAreaSaveData)
                {
                    if (areaSaveData.mScreenCount != 0)
                    {
                        refinedTotalScreenCount += areaSaveData.mScreenCount;
                    }
                    else
                    {
                        allValidScreenCounts = false;
                        break;
                    }
                }

                if (allValidScreenCounts)
                {
                    totalScreenCount = refinedTotalScreenCount;
                }
            }

            return totalScreenCount;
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
        /// Scans the list rather than the dictionary and returns a new list on each call, which is
        /// empty when no secret world matches the area.
        /// </summary>
        public List<THSecretWorldSaveData> GetSecretWorldsForArea(string name)
        {
            List<THSecretWorldSaveData> result = new List<THSecretWorldSaveData>();

            foreach (THSecretWorldSaveData secretWorldData in mSecretWorldSaveData)
            {
                if (secretWorldData.mAreaName == name)
                {
                    result.Add(secretWorldData);
                }
            }

            return result;
        }

        /// <summary>
        /// Consumables are never recorded and duplicate names are ignored, so each name appears
        /// once in both the dictionary and mItems.
        /// </summary>
        internal void AddItemToDictionary(THItemRecord item)
        {
            if (!item.mConsumable && !mItemDictionary.ContainsKey(item.mName))
            {
                mItemDictionary[item.mName] = item;
                mItems.Add(item);
            }
        }

        /// <summary>
        /// Order matters here. RebuildInventory must run before the refills so that
        /// RestoreHitPoints uses the new health maximum and the bomb refill uses the capacity set
        /// for GlitchBomb. The trophy checks then read the recounted totals.
        /// </summary>
        internal void AcquireItem(THItemRecord item)
        {
            AddItemToDictionary(item);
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
            // Each trophy is checked for an earlier unlock before Unlock is called. The overall
            // trophy compares mItemCount with the factory's GetNonItemCount total.
            if (mItemCount >= itemFactory.GetNonItemCount() && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Items100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Items100);
            }
            // This trophy needs both the tool total and the ability total to be reached.
            if ((mToolCount >= itemFactory.GetToolCount()) &&
                (mAbilityCount >= itemFactory.GetAbilityCount()) &&
                !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Tools100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Tools100);
            }
            if (mWeaponCount >= itemFactory.GetWeaponCount() && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Weapons100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Weapons100);
            }
            if (mHealthCount >= itemFactory.GetHealthCount() && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Health100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Health100);
            }
            if (mPowerCount >= itemFactory.GetPowerCount() && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Power100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Power100);
            }
            if (mNoteCount >= itemFactory.GetNoteCount() && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Notes100))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Notes100);
            }
        }

        #endregion Initialization

        #region Accessors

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

        public int GetEffectiveHealthFragments()
        {
            // Returns the fragments not yet counted as a whole node, for example 7 % 5 = 2.
            return mNumHealthNodeFragments % FRAGMENTS_PER_HEALTH_NODE;
        }


        #region Accessors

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

        #endregion

        internal void SetCurrentWeapon(string weapon)
        {
            // mPreviousWeapon changes only when switching into quick-select slot 0 or 1 from a
            // weapon that is in neither slot. For example, moving from weapon X to slot 0's weapon
            // records X, but swapping between slots 0 and 1 keeps the old value.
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

        internal void AddKeyPoint(string point)
        {
            // A point is added once. Repeats leave both the set and the list unchanged.
            if (!mKeyPointsSet.ContainsKey(point))
            {
                mKeyPointsSet[point] = point;
                mKeyPointsCompleted.Add(point);
            }
        }

        internal void AddGlitchedCreature(string name)
        {
            if (!mCreaturesGlitchedSet.ContainsKey(name))
            {
                mCreaturesGlitchedSet[name] = name;
                mCreaturesGlitched.Add(name);

                // The first glitched creature unlocks Hack. From the second creature on, reaching
                // the creature factory's number of glitchable creatures unlocks Hacker.
                if (mCreaturesGlitched.Count == 1)
                {
                    if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hack))
                    {
                        THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hack);
                    }
                }
                else if (mCreaturesGlitched.Count >= THGame.GetGameplay().GetCreatureFactory().GetNumGlitchableCreatures() &&
                    !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hacker))
                {
                    THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hacker);
                }
            }
        }

        /// <summary>
        /// Checkpoint names are looked up under a prefixed key. A key that is absent returns
        /// early, and only present keys go on to text lookup and record the split at the
        /// rounded effective frame count.
        /// </summary>
        internal void AddSpeedrunCheckpoint(string name)
        {
            name = "NAME_" + name;
            if (!THGame.mGame.GetText().ContainsKey(name))
            {
                return;
            }

            name = THGame.mGame.GetText().GetText(name);
            // Math.Round defaults to rounding halves to even, so 100.5 frames records as 100 and
            // 101.5 records as 102.
            mSpeedrunCheckpoints.Add(new THSpeedrunCheckpoint(name, (long)Math.Round(mEffectiveFrames)));
        }

        public float GetPCDamageMultiplier()
        {
            // Difficulty plays no part here. Only the cheat factor scales the player's damage.
            float result = 1.0f;
            return result * mCheatValues.mPCDamage;
        }

        public float GetEnemyDamageDifficultyMultiplier()
        {
            float result = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                result = HARD_ENEMY_DAMAGE_MULTIPLIER;
            }
            return result * mCheatValues.mEnemyDamage;
        }

        public float GetHealthDropPercentDifficultyMultiplier()
        {
            float result = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                result = HARD_HEALTH_DROP_PERCENT_MULTIPLIER;
            }
            return result * mCheatValues.mHealthDropPercent;
        }

        public float GetHealthDropAmountDifficultyMultiplier()
        {
            float result = 1.0f;
            if (mDifficulty == THDifficultySetting.HARD)
            {
                result = HARD_HEALTH_DROP_AMOUNT_MULTIPLIER;
            }
            return result * mCheatValues.mHealthDropAmount;
        }

        public static int GetFragmentsPerPowerNode()
        {
            return FRAGMENTS_PER_POWER_NODE;
        }

        public int GetNumPowerNodes()
        {
            return mNumPowerNodes;
        }

        public int GetEffectivePowerNodes()
        {
            // Cheat values are added to the node counts and hit-point and bomb maximums, but
            // multiplied into the physics values below.
            return mEffectivePowerNodes + mCheatValues.mEffectivePowerNodes;
        }

        public int GetNumPowerNodeFragments()
        {
            return mNumPowerNodeFragments;
        }

        public int GetEffectivePowerFragments()
        {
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

        public float GetTraceGravity()
        {
            // Each physics getter multiplies the value derived in RebuildInventory by its cheat
            // factor.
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

        public bool AddHitPoints(int hitPoints)
        {
            // The cap uses the stored maximum, which excludes the cheat bonus that GetMaxHitPoints
            // adds. The method returns true in all cases.
            mHitPoints = Math.Min(mHitPoints + hitPoints, mMaxHitPoints);
            return true;
        }

        public bool SubtractHitPoints(int hitPoints)
        {
            // Damage is scaled, then truncated by the int cast, so 50 at 0.42 resistance removes
            // 21 hit points. Hit points never drop below zero.
            mHitPoints -= (int)(hitPoints * mDamageResistance);
            if (mHitPoints < 0)
            {
                mHitPoints = 0;
            }

            return true;
        }

        public bool AddGlitchBombs(int bombs)
        {
            // The cap uses the stored capacity without the cheat bonus, so with no GlitchBomb tool
            // the count stays at 0.
            mGlitchBombs = Math.Min(mGlitchBombs + bombs, mMaxGlitchBombs);
            return true;
        }

        public bool SubtractGlitchBombs(int glitchBombs)
        {
            // The count is clamped at zero, so spending more bombs than are held leaves 0.
            mGlitchBombs -= glitchBombs;
            if (mGlitchBombs < 0)
            {
                mGlitchBombs = 0;
            }

            return true;
        }

        #endregion

        public bool IsAcquired(string name)
        {
            // Only valid after Initialize or AddItemToDictionary have filled the index.
            return mItemDictionary.ContainsKey(name);
        }

        public bool IsCompleted(string keypoint)
        {
            return mKeyPointsSet.ContainsKey(keypoint);
        }

        #endregion
    }
}
