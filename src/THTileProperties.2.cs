/*
 * Keeps a tile's or map object's properties as string pairs with case-sensitive keys, and derives
 * typed fields and a THTileFlags bit set from them. The derivation runs in the constructors and
 * after AddProperties merges another set. SetProperty only writes the dictionary, so fields and
 * flags keep their old values until one of those runs again.
 */
using System;
using System.Collections.Generic;

namespace WelveRex
{
    class THTileProperties
    {
        /// <summary>
        /// Maps each key to its raw value; a later write to a key replaces the earlier value.
        /// </summary>
        protected Dictionary<string, string> mProperties;
        protected THTileFlags mFlags;
        public THMapObjectType mType = THMapObjectType.Generic;
        public THRenderLayer mRenderLayer;
        public THRenderType mRenderType = THRenderType.Alpha;
        public bool mHidden;
        public bool mIsField;
        public bool mIsSurface;
        public THSurfaceEffect mSurfaceEffect;

        public THTileProperties()
        {
            mProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Later entries with the same name overwrite earlier ones. A null list yields an empty set
        /// with default fields.
        /// </summary>
        public THTileProperties(THMapObjectPropertyList propertyList)
        {
            mProperties = new Dictionary<string, string>();
            if (propertyList != null)
            {
                foreach (THMapObjectPropertyData data in propertyList.mPropertyList)
                {
                    mProperties[data.mName] = data.mValue;
                }
            }
            ComputeFlags();
        }

        /// <summary>
        /// Copies the other set's pairs into a new dictionary, so later writes to either set do not
        /// reach the other. The derived fields are recomputed from the copy rather than copied.
        /// </summary>
        public THTileProperties(THTileProperties other)
        {
            mProperties = new Dictionary<string, string>();
            if (other != null)
            {
                AddProperties(other);
            }
            ComputeFlags();
        }

        /// <summary>
        /// The other set's values win for shared keys, keys found only here are kept, and the
        /// derived fields are then recomputed.
        /// </summary>
        internal void AddProperties(THTileProperties otherProperties)
        {
            foreach (KeyValuePair<string, string> pair in otherProperties.mProperties)
            {
                mProperties[pair.Key] = pair.Value;
            }
            ComputeFlags();
        }

        /// <summary>
        /// Rebuilds mFlags from zero on each call. mType, mRenderLayer, mRenderType, mHidden,
        /// mIsField, mIsSurface and mSurfaceEffect are assigned only when their key is present, so
        /// otherwise they keep their previous or default values.
        /// </summary>
        private void ComputeFlags()
        {
            mFlags = 0;

            string typeString = GetProperty("Type");
            if (!string.IsNullOrEmpty(typeString))
            {
                // Enum names match case-insensitively. A value that names no member makes
                // Enum.Parse throw, which stops construction.
                mType = (THMapObjectType)Enum.Parse(typeof(THMapObjectType), typeString, true);
            }

            string layerString = GetProperty("Layer");
            if (!string.IsNullOrEmpty(layerString))
            {
                mRenderLayer = (THRenderLayer)Enum.Parse(typeof(THRenderLayer), layerString, true);
            }

            string renderTypeString = GetProperty("RenderType");
            if (!string.IsNullOrEmpty(renderTypeString))
            {
                mRenderType = (THRenderType)Enum.Parse(typeof(THRenderType), renderTypeString, true);
                if (mRenderType == THRenderType.Solid)
                {
                    mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
                }
            }

            // Any non-empty value, including "False", marks the object hidden.
            string hiddenString = GetProperty("Hidden");
            if (!string.IsNullOrEmpty(hiddenString))
            {
                mHidden = true;
            }

            mFlags &= ~THTileFlags.FLAG_PASSABLE;
            string passableString = GetProperty("Passable");
            // The value is upper-cased before comparing, so "true" and "True" both set the flag;
            // any other value leaves it clear.
            if (!string.IsNullOrEmpty(passableString) && passableString.ToUpperInvariant() == "TRUE")
            {
                mFlags |= THTileFlags.FLAG_PASSABLE;
            }
            
            mFlags &= ~THTileFlags.FLAG_CHAIN_DESTRUCTS;
            string chainDestructsString = GetProperty("ChainDestructs");
            if (!string.IsNullOrEmpty(chainDestructsString) && chainDestructsString.ToUpperInvariant() == "TRUE")
            {
                mFlags |= THTileFlags.FLAG_CHAIN_DESTRUCTS;
            }
            
            string isFieldString = GetProperty("IsField");
            if (!string.IsNullOrEmpty(isFieldString) && isFieldString.ToUpperInvariant() == "TRUE")
            {
                mIsField = true;
                mFlags |= THTileFlags.FLAG_FIELD;
            }

            string isSurfaceString = GetProperty("IsSurface");
            if (!string.IsNullOrEmpty(isSurfaceString) && isSurfaceString.ToUpperInvariant() == "TRUE")
            {
                mIsSurface = true;
                mFlags |= THTileFlags.FLAG_SURFACE;
            }

            string surfaceEffectString = GetProperty("SurfaceEffect");
            if (!string.IsNullOrEmpty(surfaceEffectString))
            {
                // The effect is looked up by name through the running game's effects manager, so
                // computing flags with this key reads that global state.
                mSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect(surfaceEffectString);
            }
    
            // update flags
            switch (mType)
            {
                // Damageable objects get both the damageable and alternate-render bits; other
                // types add no bits here.
                case THMapObjectType.Damageable:
                    mFlags |= THTileFlags.FLAG_DAMAGEABLE;
                    mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
                    break;
                case THMapObjectType.DamageTrigger:
                    mFlags |= THTileFlags.FLAG_TRIGGERABLE;
                    break;
            }

            if (mHidden)
            {
                mFlags |= THTileFlags.FLAG_HIDDEN;
            }
        }

        public THTileFlags GetFlags() { return mFlags; }

        /// <summary>
        /// Returns null for a missing key instead of throwing.
        /// </summary>
        public string GetProperty(string key)
        {
            if (mProperties.ContainsKey(key))
            {
                return mProperties[key];
            }

            return null;
        }

        /// <summary>
        /// Writes the raw value and returns it; this call does not refresh flags or typed fields.
        /// </summary>
        public string SetProperty(string key, string value) { return mProperties[key] = value; }
    }
}
