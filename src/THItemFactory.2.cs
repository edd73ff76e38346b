/*
 * Loads the item settings XML once, together with the shared sprite sheet, texture and pickup
 * sounds, then creates item objects by name. The constructor indexes the definitions by name and
 * tallies the countable ones by category for the count getters. The creation methods return null
 * for unknown names. Non-consumables also return null once the current save has acquired them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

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

		int mNonConsumableCount;
		int mWeaponCount;
		int mToolCount;
		int mAbilityCount;
		int mHealthCount;
		int mPowerCount;
		int mNoteCount;

		public THItemFactory( ContentManager content, string xmlFile )
		{
			mItemSettings = (THItemSettings)THXMLDataLoader.Deserialize( xmlFile, typeof( THItemSettings ) );

			// The sheet XML is read by a file path under Content/, while the texture goes through
			// the ContentManager with a path that does not start with Content/.
			mDefaultSpriteSheet = (THSpriteSheetData)THXMLDataLoader.Deserialize( ( "Content/Art/Sprites/Packed/" ) + mItemSettings.mDefaultSpriteSheet, typeof( THSpriteSheetData ) );
			mDefaultTexture = content.Load<Texture2D>( "Art/Sprites/Packed/" + mDefaultSpriteSheet.mSpriteData.mTextureName );

			mItemPickupSound = THGame.mGame.mAudio.CreateSoundEffect( "ItemPickup" );
			mWhiteOutSound = THGame.mGame.mAudio.CreateSoundEffect( "WhiteOut" );

			mItemData = new Dictionary<string, THItemData>();
			// A repeated name overwrites the earlier dictionary entry, but each list entry is
			// still tallied.
			foreach( THItemData itemData in mItemSettings.mItemDataList )
			{
				mItemData[ itemData.mItemRecord.mName ] = itemData;
				if( itemData.mItemRecord.mExcludedFromCount == false )
				{
					// Counts every entry that is not excluded, including types that no case below
					// matches.
					mNonConsumableCount++;
					switch( itemData.mItemRecord.mType )
					{
					case THItemType.WEAPON: mWeaponCount++; break;
					case THItemType.TOOL: mToolCount++; break;
					case THItemType.PERMANENT_UPGRADE: mAbilityCount++; break;
					case THItemType.HEALTH_NODE:
					// Nodes and their fragments share one tally, as do power nodes and their
					// fragments.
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

		public THItem CreateNonConsumable( THMapObject mapObject )
		{
			// Items placed from the map are shifted 8 pixels right of the object's x.
			return CreateNonConsumable( mapObject.mName, new Vector2( mapObject.mObjectData.mXPixels + 8, mapObject.mObjectData.mYPixels ) );
		}

		public THItem CreateNonConsumable( string name, Vector2 position )
		{
			if( THGame.mGame.GetCurrentSave().IsAcquired( name ) == false && mItemData.ContainsKey( name ) )
			{
				THItemData itemData = mItemData[ name ];

				return new THNonConsumableItem( itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position );
			}
			return null;
		}
		
		public THConsumableItem CreateConsumable( string name, Vector2 position )
		{
			if( mItemData.ContainsKey( name ) )
			{
				THItemData itemData = mItemData[ name ];

				// Health drops and glitch bombs get their own subclasses; every other type becomes
				// a plain consumable.
				if( itemData.mItemRecord.mType == THItemType.HEALTH_DROP ) 
				{
					return new THHealthDrop( itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position );
				} 
				else if( itemData.mItemRecord.mType == THItemType.GLITCH_BOMB )
				{
					return new THGlitchBombDrop( itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position );
				}
				else 
				{
					return new THConsumableItem( itemData, mDefaultSpriteSheet.mSpriteData, mDefaultTexture, position );
				}
			}
			return null;
		}

		public THItemData GetItemData( string name )
		{
			if( string.IsNullOrEmpty( name ) == false && mItemData.ContainsKey( name ) )
			{
				return mItemData[ name ];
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

		public bool Contains( string name )
		{
			// Unlike GetItemData, a null name reaches ContainsKey, which throws
			// ArgumentNullException.
			return mItemData.ContainsKey( name );
		}
	}
}
