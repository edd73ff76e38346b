/*
 * Holds one creature's tuning values as XmlSerializer loads them. THCreatureSettings is the root,
 * and each of its repeated THCreatureData elements fills one entry of mCreatureDataList. An entry
 * carries hit points, glitch settings, sprite and sound names, drop chances, death effects and an
 * optional melee weapon. Fields marked XmlAttribute are read from attributes of the entry element,
 * and the rest are read from child elements. A copy constructor lets a creature start from a
 * shared entry and then change its own copy.
 */
using System;
using System.Collections.Generic;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;


namespace WelveRex
{
    public class THCreatureData
    {
        [XmlAttribute]
        public string mName;
        [XmlAttribute]
        public THAllegiance mAllegiance = THAllegiance.FOE;
        [XmlAttribute]
        public int mHitPoints = 1;
        [XmlAttribute]
        public int mGlitchPoints = 100;
        public int mHardness = 0;
        public int mGlitchLevel = 0;
        public String mMultiSpriteXML;
        public String mProxySpriteSheet;
        public String mSpriteSheet;
        public String mColorScheme;
        public String mIdleAnim;
        public bool mGlitchAffectsThroughput;
        public bool mGlitchable = true;
        public String mHurtSound;
        /// <summary>
        /// Renaming the element lets each sound appear as its own repeated mAdditionalSound element
        /// directly inside the creature, with no wrapping list element.
        /// </summary>
        [XmlElement("mAdditionalSound")]
        public List<THSoundEffectEntryData> mAdditionalSounds;
        public Vector4 mPulseColor = Vector4.Zero;
        public float mPulseRate = 0.0f;
        public float mSpeedFactor = 1.0f;
        public float mHealthDropChance = 0.15f;
        public float mBombDropChance = 0.15f;
        public String mDeathExplosion;
        public String mDeathDistortion;
        public String mDeathShatter;
        public float mDeathDuration;
        public float mDeathExplosionPeriod;

        public String mGlitchCreature;
        public String mGlitchVisual = "CreatureCorruptionGlitch";

        public THWeaponData mMeleeWeapon;

        /// <summary>
        /// XmlSerializer needs this, because it can only build objects that have a public
        /// parameterless constructor.
        /// </summary>
        public THCreatureData()
        {
        }

        /// <summary>
        /// Copy constructor. mGlitchLevel, mGlitchAffectsThroughput, mIdleAnim, mBombDropChance and
        /// mMultiSpriteXML are copied from the source like the other fields.
        /// </summary>
        public THCreatureData(THCreatureData other)
        {
            mName = other.mName;
            mAllegiance = other.mAllegiance;
            mHitPoints = other.mHitPoints;
            mGlitchPoints = other.mGlitchPoints;
            mHardness = other.mHardness;
            mGlitchLevel = other.mGlitchLevel;
            mMultiSpriteXML = other.mMultiSpriteXML;
            mProxySpriteSheet = other.mProxySpriteSheet;
            mSpriteSheet = other.mSpriteSheet;
            mColorScheme = other.mColorScheme;
            mIdleAnim = other.mIdleAnim;
            mGlitchAffectsThroughput = other.mGlitchAffectsThroughput;
            mGlitchable = other.mGlitchable;
            mHurtSound = other.mHurtSound;
            // A null list stays null on the copy. Otherwise the copy gets its own list, so adding
            // or removing sounds on it leaves the source's list unchanged.
            if (other.mAdditionalSounds != null)
            {
                mAdditionalSounds = new List<THSoundEffectEntryData>(other.mAdditionalSounds.Count);
                mAdditionalSounds.AddRange(other.mAdditionalSounds);
            }
            mPulseColor = other.mPulseColor;
            mPulseRate = other.mPulseRate;
            mSpeedFactor = other.mSpeedFactor;
            mDeathExplosion = other.mDeathExplosion;
            mDeathDistortion = other.mDeathDistortion;
            mDeathShatter = other.mDeathShatter;
            mDeathDuration = other.mDeathDuration;
            mDeathExplosionPeriod = other.mDeathExplosionPeriod;
            mHealthDropChance = other.mHealthDropChance;
            mBombDropChance = other.mBombDropChance;
            mGlitchCreature = other.mGlitchCreature;
            mGlitchVisual = other.mGlitchVisual;
            mMeleeWeapon = other.mMeleeWeapon;
        }
    }

    public class THCreatureSettings
    {
        /// <summary>
        /// Without a wrapper element, each THCreatureData element sits directly under the settings
        /// root and becomes one list entry.
        /// </summary>
        [XmlElement("THCreatureData")]
        public List<THCreatureData> mCreatureDataList;
    };
}
