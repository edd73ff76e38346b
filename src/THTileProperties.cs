/*
 * Stores a tile's string properties by name and derives typed fields and a THTileFlags bitmask
 * from them. Each constructor that takes input, and AddProperties, re-runs ComputeFlags, so the
 * derived values track the dictionary after those calls. SetProperty only writes the dictionary;
 * its change is reflected in the flags and fields only after the next AddProperties. Building an
 * instance with a SurfaceEffect property requires the gameplay effects manager to be available.
 */
namespace WelveRex {
internal class THTileProperties {
    protected System.Collections.Generic.Dictionary<string, string> mProperties;
    protected THTileFlags mFlags;


    public THTileProperties() {
        this.mProperties = new System.Collections.Generic.Dictionary<string, string>();
    }
    public THTileProperties(THMapObjectPropertyList propertyList) {
        this.mProperties = new System.Collections.Generic.Dictionary<string, string>();
        if (propertyList != null) {
            foreach (THMapObjectPropertyData data in propertyList.mPropertyList) {
                // If the list holds the same name twice, the later value overwrites the earlier
                // one.
                this.mProperties[data.mName] = data.mValue;
            }
        }
        this.ComputeFlags();
    }
    /// <summary>
    /// The entries are copied into a new dictionary, so later changes to either instance do not
    /// affect the other.
    /// </summary>
    public THTileProperties(THTileProperties other) {
        this.mProperties = new System.Collections.Generic.Dictionary<string, string>();
        if (other != null) {
            this.AddProperties(other);
        }

        this.ComputeFlags();
    }

    internal void AddProperties(THTileProperties otherProperties) {
        foreach (System.Collections.Generic.KeyValuePair<string, string> pair in otherProperties.mProperties) {
            // Incoming values replace existing keys with the same name. Keys present only in this
            // instance are kept.
            this.mProperties[pair.Key] = pair.Value;
        }

        this.ComputeFlags();
    }

    /// <summary>
    /// The flags are reset to zero and rebuilt, but mType, mRenderLayer, mRenderType, mHidden,
    /// mIsField, mIsSurface and mSurfaceEffect are only ever assigned here, never cleared. A
    /// property removed later therefore leaves its earlier value in place. Enum names are parsed
    /// ignoring case, and an unknown name throws ArgumentException.
    /// </summary>
    private void ComputeFlags() {
        this.mFlags = (THTileFlags)0;


        string value = this.GetProperty("Type");
        if (!string.IsNullOrEmpty(value)) {
            this.mType = (THMapObjectType)System.Enum.Parse(typeof(THMapObjectType), value, true);
        }

        string layerProp = this.GetProperty("Layer");
        if (!string.IsNullOrEmpty(layerProp)) {
            this.mRenderLayer = (THRenderLayer)System.Enum.Parse(typeof(THRenderLayer), layerProp, true);
        }


        string renderTypeProp = this.GetProperty("RenderType");
        if (!string.IsNullOrEmpty(renderTypeProp)) {
            this.mRenderType = (THRenderType)System.Enum.Parse(typeof(THRenderType), renderTypeProp, true);
            // A render type whose underlying value is 0 also marks the tile for alternate
            // rendering.
            if ((int)this.mRenderType == 0) {
                this.mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
            }
        }

        // Any non-empty Hidden value, including "false", hides the tile.
        string hiddenProp = this.GetProperty("Hidden");
        if (!string.IsNullOrEmpty(hiddenProp)) {
            this.mHidden = true;
        }

        this.mFlags &= ~THTileFlags.FLAG_PASSABLE;
        string passableProp = this.GetProperty("Passable");
        // Only "true", in any letter case, makes the tile passable. Any other value, or no value,
        // leaves it impassable.
        if (!string.IsNullOrEmpty(passableProp) && passableProp.ToUpperInvariant() == "TRUE") {
            this.mFlags |= THTileFlags.FLAG_PASSABLE;
        }


        this.mFlags &= ~THTileFlags.FLAG_CHAIN_DESTRUCTS;
        string chainDestructsProp = this.GetProperty("ChainDestructs");
        if (!string.IsNullOrEmpty(chainDestructsProp) && chainDestructsProp.ToUpperInvariant() == "TRUE") {
            this.mFlags |= THTileFlags.FLAG_CHAIN_DESTRUCTS;
        }


        string isFieldProp = this.GetProperty("IsField");
        if (!string.IsNullOrEmpty(isFieldProp) && isFieldProp.ToUpperInvariant() == "TRUE") {
            this.mIsField = true;
            this.mFlags |= THTileFlags.FLAG_FIELD;
        }


        string isSurfaceProp = this.GetProperty("IsSurface");
        if (!string.IsNullOrEmpty(isSurfaceProp) && isSurfaceProp.ToUpperInvariant() == "TRUE") {
            this.mIsSurface = true;
            this.mFlags |= THTileFlags.FLAG_SURFACE;
        }


        string surfaceProp = this.GetProperty("SurfaceEffect");
        if (!string.IsNullOrEmpty(surfaceProp)) {
            this.mSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect(surfaceProp);
        }

        // Damageable tiles get both the damageable and alternate-render flags, and DamageTrigger
        // tiles get the triggerable flag. Every other type adds nothing here.
        switch (this.mType) {
        case THMapObjectType.Damageable:
            this.mFlags |= THTileFlags.FLAG_DAMAGEABLE;
            this.mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
            break;

        case THMapObjectType.DamageTrigger:
            this.mFlags |= THTileFlags.FLAG_TRIGGERABLE;
            break;
        }

        if (this.mHidden) {
            this.mFlags |= THTileFlags.FLAG_HIDDEN;
        }
    }

    public THTileFlags GetFlags() {
        return this.mFlags;
    }
    /// <summary>
    /// A missing key returns null, which callers check with string.IsNullOrEmpty.
    /// </summary>
    public string GetProperty(string key) {
        if (this.mProperties.ContainsKey(key)) {
            return this.mProperties[key];
        }

        return null;
    }

    public string SetProperty(string key, string value) {
        return this.mProperties[key] = value;
    }
    public THRenderLayer mRenderLayer;
    public bool mHidden;
    public bool mIsField;
    public bool mIsSurface;
    public THSurfaceEffect mSurfaceEffect;
    public THMapObjectType mType = THMapObjectType.Generic;
    public THRenderType mRenderType = THRenderType.Alpha;
}
}
