/*
 * Loads the damageable tile definitions from DamageableTiles.xml, gives each one its damage,
 * destruct and rebirth sounds through THAudio's name cache, and keeps them in a dictionary keyed
 * by tile name. LoadContent needs THGame.mGame.mAudio already built, and until it has run, lookups
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;


namespace WelveRex
{
	// It's much easier to just XML serialize List<THDamageableTileData> but because of
	// the outer element restrictions you gotta wrap it in a container class.
	public class THDamageableTileSettings
	{
		[XmlElement("THDamageableTileData")]
		public List<THDamageableTileData> mDamageableTileData;
	}

	class THAssetManager
	{
		ContentManager mGlobalContent;
		protected Dictionary<string, THDamageableTileData> mDamageableTileDataDictionary = new Dictionary<string,THDamageableTileData>();

		public THAssetManager(ContentManager content)
		{
			mGlobalContent = content;
		}

		internal void LoadContent()
		{
			THDamageableTileSettings damageTileSettings = (THDamageableTileSettings)THXMLDataLoader.Deserialize("Content/XML/DamageableTiles.xml", typeof(THDamageableTileSettings));
			// A fresh dictionary, so a second LoadContent replaces the earlier entries instead of
			// merging with them.
			mDamageableTileDataDictionary = new Dictionary<string, THDamageableTileData>();
			foreach (THDamageableTileData damageTileData in damageTileSettings.mDamageableTileData)
			{
				// Tiles with no sound name get no sound object for that event.
				if (!String.IsNullOrEmpty(damageTileData.mDamageSoundName))
				{
					// Four instances apply only if this name was not created earlier; an existing
					// cached effect is shared as it is.
					THSoundEffect damageSound = THGame.mGame.mAudio.CreateSoundEffect(damageTileData.mDamageSoundName, 4);
					damageTileData.SetDamageSound(damageSound);
				}

				if (!String.IsNullOrEmpty (damageTileData.mDestructSoundName))
				{
					THSoundEffect destructSound = THGame.mGame.mAudio.CreateSoundEffect(damageTileData.mDestructSoundName, 4);
					damageTileData.SetDestructSound(destructSound);
				}

				if (!String.IsNullOrEmpty (damageTileData.mRebirthSoundName))
				{
					THSoundEffect rebirthSound = THGame.mGame.mAudio.CreateSoundEffect(damageTileData.mRebirthSoundName, 4);
					damageTileData.SetRebirthSound(rebirthSound);
				}
				// A repeated mName replaces the earlier tile.
				mDamageableTileDataDictionary [damageTileData.mName] = damageTileData;
			}
		}

		/// <summary>
		/// Returns null for an unknown name.
		/// </summary>
		public THDamageableTileData GetDamageableTileData (string name)
		{
			if (mDamageableTileDataDictionary.ContainsKey(name))
			{
				return mDamageableTileDataDictionary [name];
			}
			else
			{
				return null;
			}
		}
	}
}
