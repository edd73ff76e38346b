/*
 * Holds the keyframe data of Multi Sprite animations as read by XmlSerializer. Each animation has
 * a name, a duration and a list of layers, and each layer has one key list per channel.
 * THMultiSpriteAnimation sizes its transform array from the layer count and evaluates every
 * channel at a given frame.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Animation Layer Data from the Multi Sprite Editor
    /// </summary>
    public class THMSAnimationLayerData
    {
        public THMSAnimationLayerData() {}

        [XmlAttributeAttribute("mAnimationIndex")]
        public Int32 mAnimationIndex;

        [XmlAttributeAttribute("mProxyName")]
        public String mProxyName;

        [XmlAttributeAttribute("mObjName")]
        public String mObjName;

        [XmlElementAttribute("TranslationKey")]
        public List<THVector2Key> mTranslationKeys;

        [XmlElementAttribute("RotationKey")]
        public List<THFloatKey> mRotationKeys;

        /// <summary>
        /// Scale, flip and visibility lists are read through Count, so an empty list falls back to
        /// scale (1,1), no flip and visible.
        /// </summary>
        [XmlElementAttribute("ScaleKey")]
        public List<THVector2Key> mScaleKeys;

        [XmlElementAttribute("FlipHKey")]
        public List<THBoolKey> mFlipHKeys;

        [XmlElementAttribute("FlipVKey")]
        public List<THBoolKey> mFlipVKeys;

        [XmlElementAttribute("VisibilityKey")]
        public List<THBoolKey> mVisibilityKeys;

        [XmlElementAttribute("AlphaKey")]
        public List<THFloatKey> mAlphaKeys;

        public Vector2 mOrigin = Vector2.Zero;        // The origin of the layer (set from the relative spritesheet).
    }

    /// <summary>
    /// Animation Data, sets the duration of the animation.
    /// </summary>
    public class THMSAnimationData
    {
        public THMSAnimationData() {}

        [XmlAttributeAttribute("mName")]
        public String mName;

        /// <summary>
        /// Looping playback wraps the frame counter modulo this value, and one-shot playback stops
        /// at it, or at 0 when reversed.
        /// </summary>
        [XmlAttributeAttribute("mDuration")]
        public Single mDuration;

        [XmlAttributeAttribute("mPosX")]
        public Single mPosX;

        [XmlAttributeAttribute("mPosY")]
        public Single mPosY;

        /// <summary>
        /// Layer 0 is the top layer: its translation at frame 0 is subtracted from its translation
        /// at every evaluated frame.
        /// </summary>
        [XmlElementAttribute("Layer")]
        public List<THMSAnimationLayerData> mLayers;
    }
}
