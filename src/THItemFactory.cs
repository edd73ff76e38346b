/*
 * Loads item settings from XML, along with the default sprite sheet and texture and two sounds,
 * then builds a name-keyed item table and counts the counted items by category. The Create methods
 * check the current save. Non-consumables return null when already acquired or when the name is
 * not in the table. In randomizer saves, the map object's item is replaced by the name mapped in
 * the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	class THItemFactory
	{
        private readonly THItemSettings mItemSettings;
        private THSpriteSheetData mDefaultSpriteSheet;
		private Texture2D mDefaultTexture;
		private THSoundEffect mItemPickupSound;
		private THSoundEffect mWhiteOutSound;
		public Dictionary<string, THItemData> mItemData;
		/// <summary>
		/// This counts every item not excluded from the count, whatever its type. The category
		/// counters below are subsets of it.
		/// </summary>
		private int mNonConsumableCount = 0;
        private int mWeaponCount = 0;
        private int mToolCount = 0;
        private int mAbilityCount = 0;
        private int mHealthCount = 0;
        private int mPowerCount = 0;
        private int mNoteCount = 0;

        /// <summary>
        /// In randomizer saves, these items have their exclusion flag cleared when created. The
        /// counters were fixed in the constructor, so they do not change.
        /// </summary>
        List<string> SecretWorldItems = new List<string>
        {
            "FatBeam",
            "WebSlicer",
            "HeatSeeker"
        };

        public THItemFactory(ContentManager content, string xmlFile)
		{
            mItemSettings = (THItemSettings)THXMLDataLoader.Deserialize(xmlFile, typeof(THItemSettings));

            // The XML path includes the Content folder, while the texture path below omits it
            // because ContentManager paths are relative to its root directory.
            mDefaultSpriteSheet = (THSpriteSheetData)(THXMLDataLoader.Deserialize("Content/Art/Sprites/Packed/" +
                mItemSettings.mDefaultSpriteSheet, typeof(THSpriteSheetData)));

            mDefaultTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mDefaultSpriteSheet.mSpriteData.mTextureName);

			mItemPickupSound = THGame.mGame.mAudio.CreateSoundEffect("ItemPickup");
			mWhiteOutSound = THGame.mGame.mAudio.CreateSoundEffect("WhiteOut");

			mItemData = new Dictionary<string, THItemData>();

			// A duplicate name overwrites the earlier dictionary entry, but both entries are still
			// counted.
			foreach (THItemData itemData in mItemSettings.mItemDataList)
			{
				mItemData[itemData.mItemRecord.mName] = itemData;
				if (!itemData.mItemRecord.mExcludedFromCount)
				{
					mNonConsumableCount++;
                    // Fragments count together with their full node type. Types not listed here
                    // add only to the total.
                    switch (itemData.mItemRecord.mType)
                    {
                        case THItemType.WEAPON: mWeaponCount++; break;
                        case THItemType.TOOL: mToolCount++; break;
                        case THItemType.PERMANENT_UPGRADE: mAbilityCount++; break;
                        case THItemType.HEALTH_NODE:
                        case THItemType.HEALTH_NODE_FRAGMENT: mHealthCount++; break;
                        case THItemType.POWER_NODE:
                        case THItemType.POWER_NODE_FRAGMENT: mPowerCount++; break;
                        case THItemType.LORE: mNoteCount++; break;
                    }
				}
			}			
		}
		
		public THSpriteData GetDefaultSpriteData()
		{
			return mDefaultSpriteSheet.mSpriteData;
		}
		
		public Texture2D GetDefaultTexture()
		{
			return mDefaultTexture;
		}

		public int GetNonItemCount()
		{
			return mNonConsumableCount;
		}

        public int GetWeaponCount()
        {
            return mWeaponCount;
        }

        public int GetToolCount()
        {
            return mToolCount;
        }

        public int GetAbilityCount()
        {
            return mAbilityCount;
        }

        public int GetHealthCount()
        {
            return mHealthCount;
        }

        public int GetPowerCount()
        {
            return mPowerCount;
        }

        public int GetNoteCount()
        {
            return mNoteCount;
        }

        public THItem CreateNonConsumable(THMapObject mapObject)
		{
			string itemName = mapObject.mName;
			// For a randomizer save, the DataDisruptor map slot is routed through CreateGun with
			// the swapped name. Every placement is shifted 8 pixels right of the map X.
			if (THGame.mGame.GetCurrentSave().mIsRandomizer)
			{
				itemName = THGame.mGame.GetCurrentSave().mItemRandom[mapObject.mName];

                if (mapObject.mName == "DataDisruptor")
                {
                    return CreateGun(itemName, new Vector2(mapObject.mObjectData.mXPixels + 8,
                        mapObject.mObjectData.mYPixels));
                }
            }
			return CreateNonConsumable(itemName, new Vector2(mapObject.mObjectData.mXPixels + 8,
				mapObject.mObjectData.mYPixels));
		}

		/// <summary>
		/// Returns null if the save already holds this name or the table lacks it.
		/// </summary>
		public THItem CreateNonConsumable(string name, Vector2 position)
		{
			if (!THGame.mGame.GetCurrentSave().IsAcquired(name))
			{
				if (mItemData.ContainsKey(name))
				{
					THItemData itemData = mItemData[name];
                    if (THGame.mGame.GetCurrentSave().mIsRandomizer)
                    {
                        if (SecretWorldItems.Contains(itemData.mItemRecord.mName))
                        {
                            // This changes the shared item data record, so the flag stays cleared
                            // for every later item built from it.
                            itemData.mItemRecord.mExcludedFromCount = false;
                        }
                    }
					return new THNonConsumableItem(itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position);
				}
			}
			return null;
		}

        public THItem CreateGun(string name, Vector2 position)
        {
            if (!THGame.mGame.GetCurrentSave().IsAcquired(name))
            {
                if (mItemData.ContainsKey(name))
                {
                    THItemData itemData = mItemData[name];
                    if (THGame.mGame.GetCurrentSave().mIsRandomizer)
                    {
                        if (SecretWorldItems.Contains(itemData.mItemRecord.mName))
                        {
                            itemData.mItemRecord.mExcludedFromCount = false;
                        }
                    }
                    return new THNonConsumableItem(itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position);
                }
            }
            return null;
        }

        /// <summary>
        /// Consumables ignore the save's acquired list. Health and glitch bomb drops get their own
        /// subclasses, and every other type gets the base consumable.
        /// </summary>
        public THConsumableItem CreateConsumable(string name, Vector2 position)
		{
			if (mItemData.ContainsKey(name))
			{
				THItemData itemData = mItemData[name];
				if (itemData.mItemRecord.mType == THItemType.HEALTH_DROP)
				{
					return new THHealthDrop(itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position);
				} else if (itemData.mItemRecord.mType == THItemType.GLITCH_BOMB_DROP)
				{
					return new THGlitchBombDrop(itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position);
				}
				return new THConsumableItem(itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position);
			}
			return null;
		}

		/// <summary>
		/// A null or empty name returns null instead of reaching the dictionary.
		/// </summary>
		public THItemData GetItemData(string name)
		{
			if (!string.IsNullOrEmpty(name) && mItemData.ContainsKey(name))
			{
				return mItemData[name];
			}
			return null;
		}

		public THSoundEffect GetItemPickupSound()
		{
			return mItemPickupSound;
		}
		
		public THSoundEffect GetWhiteOutSound()
		{
			return mWhiteOutSound;
		}

		public bool Contains(string name)
		{
			return mItemData.ContainsKey(name);
		}
	}
}
