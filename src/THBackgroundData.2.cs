/*
 * Serialized settings for one background layer. mType picks the class THBackgroundSet.Create
 * builds. Only the sub-data object that the built class reads needs to be set, for example
 * mSpriteData for sprites.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public class THBackgroundData
    {
        public THRenderType mRenderType = THRenderType.Alpha;
        public THRenderLayer mLayer = THRenderLayer.BACK;
        public string mTechnique = "DefaultTechnique";
        public THBackgroundType mType;
        public string mTextureName;
        public Vector2 mOffset = Vector2.Zero;
        public Vector2 mScreenOffset = Vector2.Zero;
        public Vector2 mVelocity = Vector2.Zero;
        public Vector2 mScreenVelocity = Vector2.Zero;
        /// <summary>
        /// Scales the camera offset before drawing; (1, 1) scrolls at the same rate as the camera.
        /// </summary>
        public Vector2 mParallax = new Vector2(1f, 1f);
        public Vector4 mColorMultiply = new Vector4(1f, 1f, 1f, 1f);
        public Vector4 mColorOffset = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
        public bool mWrap = true;
        public bool mColorCycle;
        public Color mCycleColor0;
        public Color mCycleColor1;
        public Color mCycleColor2;
        /// <summary>
        /// THBitmapBackground pulses colour only when this is above zero. THSpriteBackground always
        /// uses it, for both pulse and phase timing.
        /// </summary>
        public float mBeatsPerPulse;
        public THSpriteBackgroundData mSpriteData;
        public THGradientBackgroundData mGradientData;
        public THParticleBackgroundData mParticleData;
        public THBreachBackgroundData mBreachData;
        public bool mWrapX;
        /// <summary>
        /// When set, Update clamps mPosition to mMinX through mMaxX and mMinY through mMaxY.
        /// </summary>
        public bool mEnableBounds;
        public float mMinX;
        public float mMaxX;
        public float mMinY;
        public float mMaxY;
    }
}
