/*
 * Loads damageable tile definitions from an XML file, attaches their sound effects and indexes
 * them by name. LoadContent deserializes the settings, builds a fresh dictionary, and for each
 * entry creates the damage, destruct and rebirth sounds through the game's audio object whenever
 * that sound name is set. GetDamageableTileData then reads that dictionary. Before LoadContent
 * runs the dictionary is empty, so every lookup returns null.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
    internal class THAssetManager
    {
        private ContentManager mGlobalContent;

        protected Dictionary<string, THDamageableTileData> mDamageableTileDataDictionary = new Dictionary<string, THDamageableTileData>();

        public THAssetManager(ContentManager content)
        {
            mGlobalContent = content;
        }

        internal void LoadContent()
        {
            THDamageableTileSettings settings = (THDamageableTileSettings)THXMLDataLoader.Deserialize("Content/XML/DamageableTiles.xml", typeof(THDamageableTileSettings));
            // A new dictionary is built on each call, so calling LoadContent again drops the
            // entries of an earlier load instead of merging with them.
            mDamageableTileDataDictionary = new Dictionary<string, THDamageableTileData>();
            foreach (THDamageableTileData data in settings.mDamageableTileData)
            {
                if (!String.IsNullOrEmpty(data.mDamageSoundName) )
                {
                    THSoundEffect sfxDamage = THGame.mGame.mAudio.CreateSoundEffect(data.mDamageSoundName, 4);
                    data.SetDamageSound(sfxDamage);
                }
                if (!String.IsNullOrEmpty(data.mDestructSoundName))
                {
                    THSoundEffect sfxDestruct = THGame.mGame.mAudio.CreateSoundEffect(data.mDestructSoundName, 4);
                    data.SetDestructSound(sfxDestruct);
                }
                if (!String.IsNullOrEmpty(data.mRebirthSoundName))
                {
                    THSoundEffect sfxRebirth = THGame.mGame.mAudio.CreateSoundEffect(data.mRebirthSoundName, 4);
                    data.SetRebirthSound(sfxRebirth);
                }
                // Assigning by index rather than with Add means a later entry with the same mName
                // replaces the earlier one instead of throwing.
                mDamageableTileDataDictionary[data.mName] = data;
            }
        }
        public THDamageableTileData GetDamageableTileData(string name)
        {
            // An unknown name yields null, so callers must check the result; a null name throws
            // from the dictionary lookup.
            if (mDamageableTileDataDictionary.ContainsKey(name))
            {
                return mDamageableTileDataDictionary[name];
            }
            return null;
        }
    }
}
