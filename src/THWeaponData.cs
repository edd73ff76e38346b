/*
 * Holds a weapon's tuning values as public fields filled by XmlSerializer, many paired with a
 * PerLevel companion, and tracks which characters and tiles a weapon has recently damaged.
 * THSkewerList keeps fixed-size slot arrays: a target already in a slot is not damaged again, a
 * free slot records a new target with a countdown of mDamagePeriod frames, and Update counts these
 * down and empties expired slots.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
namespace WelveRex
{
    public class THWeaponData
    {
        /// <summary>
        /// Read from an XML attribute named mName; public fields without attributes map to child
        /// elements of the same name.
        /// </summary>
        [XmlAttribute("mName")]
        public String mName;

        public THWeaponType mType;

        public String mSpriteSheet;

        /// <summary>
        /// Damage types appear as repeated THDamageType elements directly inside the weapon
        /// element, with no wrapping list element.
        /// </summary>
        [XmlElement("THDamageType")]
        public List<THDamageType> mDamageTypes;

        public float mDamage;
        public float mDamagePerLevel;

        public float mGlitchDamage;
        public float mGlitchDamagePerLevel;

        public float mLength;
        public float mLengthPerLevel;

        /// <summary>
        /// Initialised fields keep these values when the XML omits them, since the serializer only
        /// sets members whose elements are present.
        /// </summary>
        public float mWidth = 10.0f;
        public float mWidthPerLevel = 5.0f;

        public int mMaxProjectiles;

        public int mNumProjectiles = 1;

        public float mProjectileSpreadAngle = 0.0f;
        public float mProjectileSpeed = -1.0f;
        public float mProjectileSpeedPerLevel;

        public Vector2 mProjectileScale = new Vector2(1.0f, 1.0f);
        public Vector2 mProjectileScalePerLevel = Vector2.Zero;

        public float mMaxProjectileSpeed = 8.0f;

        public THRenderLayer mProjectileRenderLayer = THRenderLayer.BACK;

        public float mAngularVelocity = 0.0f;
        public float mAngularVelocityPerLevel = 0.0f;

        public float mProjectileLifeSpan = -1.0f;
        public float mProjectileLifeSpanPerLevel = 0.0f;

        public float mParticleAdditionalLifeSpan = 0.0f;

        public float mParticleLifeSpanPerLevel;

        public float mParticleAdditionalScale = 0.0f;
        public Vector2 mParticleScalePerLevel = Vector2.Zero;

        public Vector2 mMuzzleFlashScale = new Vector2(1.0f, 1.0f);
        public Vector2 mMuzzleFlashScalePerLevel = Vector2.Zero;

        public Vector2 mDetonationScale = new Vector2(1.0f, 1.0f);
        public Vector2 mDetonationScalePerLevel = Vector2.Zero;

        public bool mCollidesWithTiles = true;
        public bool mCollidesWithEnemies = true;

        public bool mDetonateOnCollision = true;
        public bool mProjectileCausesDamage = true;

        public bool mExplosionCausesDamage = false;
        public bool mFlashCausesDamage = false;
        public bool mCausesStun = true;
        public bool mReflect = false;
        public float mGravity = 0;
        public bool mForceFullCollisionOnFlaggedTiles = false;
        public bool mBypassPhysics = false;

        public String mFireSoundName;
        public String mImpactLoopSoundName;
        public String mDamageLoopSoundName;

        public int mHardness = 0;

        public THGlitchType mGlitchType = THGlitchType.ADDRESS;

        public int mGlitchLevel = 0;
        public THOwnerType mOwnerType = THOwnerType.PC;
        public THEffectCacheDuration mProjectileCacheDuration = THEffectCacheDuration.ROOM;

        public String mMeleeAnimation;

        public String mProjectileAnimation;

        public String mMuzzleFlash;
        public String mImpact;
        public String mImpactDistortion;

        public String mProjectileDeathExplosion;

        public String mLaserTexture;

        public int mMaxSkewer = -1;

        public Vector4 mProjectileTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        public float mCoolDown;
        public float mCoolDownPerLevel;

        public float mDamagePeriod = -1.0f;

        public float mSwingDuration;
        public float mStabDuration;

        public bool mAngleAligned = true;
        public bool mVelocityAligned = false;

        public bool mHasRecoil = true;
        public bool mInheritVelocity = true;
    }

    class THCharacterSkewerInfo
    {
        /// <summary>
        /// Character held in this slot; null marks the slot free.
        /// </summary>
        public THCharacter mCharacter;
        public float mDamageFrames;

        public THCharacterSkewerInfo()
        {
            mCharacter = null;
            mDamageFrames = 0.0f;
        }
    }

    class THTileSkewerInfo
    {
        /// <summary>
        /// Tile index held in this slot; -1 marks the slot free.
        /// </summary>
        public int mTileIndex;
        public float mDamageFrames;

        public THTileSkewerInfo()
        {
            mTileIndex = -1;
            mDamageFrames = 0.0f;
        }
    }

    class THSkewerList
    {
        /// <summary>
        /// Either array stays null when its maximum is zero or less, which changes how both Skewer
        /// methods behave.
        /// </summary>
        THCharacterSkewerInfo[] mCharactersSkewered;
        THTileSkewerInfo[] mTilesSkewered;
        THWeapon mWeapon;
        float mDamagePeriod;
        /// <summary>
        /// Uses the weapon's skewer maximum for both the character and the tile arrays, plus its
        /// damage period.
        /// </summary>
        public THSkewerList(THWeapon weapon) : this(weapon.GetMaxSkewer(), weapon.GetMaxSkewer(), weapon.GetDamagePeriod())
        {
            mWeapon = null;
        }

        public THSkewerList(int maxCharacters, int maxTiles, float damagePeriod)
        {
            mDamagePeriod = damagePeriod;
            if (maxCharacters > 0)
            {
                mCharactersSkewered = new THCharacterSkewerInfo[maxCharacters];
                for (int i = 0; i < mCharactersSkewered.Length; i++)
                {
                    mCharactersSkewered[i] = new THCharacterSkewerInfo();
                }
            }
            if (maxTiles > 0)
            {
                mTilesSkewered = new THTileSkewerInfo[maxTiles];
                for (int i = 0; i < mTilesSkewered.Length; i++)
                {
                    mTilesSkewered[i] = new THTileSkewerInfo();
                }
            }
        }

        /// <summary>
        /// Returns NONE for a null character or one already in a slot. With no character array
        /// every call deals damage, so there is no repeat limit. Otherwise damage lands only when a
        /// free slot exists, which the character then holds for mDamagePeriod frames; with all
        /// slots taken the hit is ignored.
        /// </summary>
        public THDamageResult SkewerCharacter(THWeapon weapon, THCharacter character, THCharacter attacker, ref THCollisionResults collisionResults, THCollisionDirs collisionDirs)
        {
            if (character == null)
            {
                return THDamageResult.NONE;
            }
            if (mCharactersSkewered == null)
            {
                return character.TakeDamage(weapon, attacker, ref collisionResults, collisionDirs);
            }
            int freeSkewer = -1;
            for (int i = 0; i < mCharactersSkewered.Length; i++)
            {
                if (mCharactersSkewered[i].mCharacter != null)
                {
                    if (mCharactersSkewered[i].mCharacter == character)
                    {
                        return THDamageResult.NONE;
                    }
                }
                else
                {
                    // Keeps the last free slot seen while the loop runs on, so a duplicate
                    // anywhere in the array is still caught.
                    freeSkewer = i;
                }
            }
            if (freeSkewer >= 0)
            {
                mCharactersSkewered[freeSkewer].mCharacter = character;
                mCharactersSkewered[freeSkewer].mDamageFrames = mDamagePeriod;
                return character.TakeDamage(weapon, attacker, ref collisionResults, collisionDirs);
            }
            return THDamageResult.NONE;
        }

        /// <summary>
        /// Unlike characters, tiles are never damaged when there are no tile slots. A tile is
        /// recorded only when DamageTile returns nonzero, so a tile that took no damage can be
        /// tried again at once; true means damage was applied and recorded.
        /// </summary>
        public bool SkewerTile(THWeapon weapon, int tileIndex)
        {
            if (mTilesSkewered == null)
            {
                return false;
            }
            int freeSkewer = -1;
            for (int i = 0; i < mTilesSkewered.Length; i++)
            {
                if (mTilesSkewered[i].mTileIndex != -1)
                {
                    if (mTilesSkewered[i].mTileIndex == tileIndex)
                    {
                        return false;
                    }
                }
                else
                {
                    freeSkewer = i;
                }
            }
            if (freeSkewer >= 0)
            {
                if (THGame.GetGameplay().GetCurrentRoom().DamageTile(tileIndex, weapon) != 0)
                {
                    mTilesSkewered[freeSkewer].mTileIndex = tileIndex;
                    mTilesSkewered[freeSkewer].mDamageFrames = mDamagePeriod;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subtracts elapsedFrames from each positive timer and clears a slot one update after its
        /// timer reaches zero or below. With a period of 3 and one frame per update the timer reads
        /// 2, 1, 0, and the fourth update frees the slot. A timer of 0.5 becomes -0.5 and is
        /// cleared next time; empty slots keep a zero timer and are just cleared again.
        /// </summary>
        internal void Update(float elapsedFrames)
        {
            if (mWeapon != null)
            {
                // Re-reads the period from mWeapon when that field is set, so later hits use its
                // current value.
                mDamagePeriod = mWeapon.GetDamagePeriod();
            }
            if (mCharactersSkewered != null)
            {
                foreach (THCharacterSkewerInfo skewerInfo in mCharactersSkewered)
                {
                    if (skewerInfo.mDamageFrames > 0.0f)
                    {
                        skewerInfo.mDamageFrames -= elapsedFrames;
                    }
                    else
                    {
                        skewerInfo.mCharacter = null;
                    }
                }
            }
            if (mTilesSkewered != null)
            {
                foreach (THTileSkewerInfo skewerInfo in mTilesSkewered)
                {
                    if (skewerInfo.mDamageFrames > 0.0f)
                    {
                        skewerInfo.mDamageFrames -= elapsedFrames;
                    }
                    else
                    {
                        skewerInfo.mTileIndex = -1;
                    }
                }
            }
        }
    }
}
