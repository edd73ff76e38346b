/*
 * Holds one named spawner definition as read by XmlSerializer from the particle XML. mName and
 * mPPS come from attributes and the other public fields come from elements. Any field missing from
 * the XML keeps the initializer shown here. The manager looks definitions up by mName, and each
 * spawner reads its emission, motion and lifetime settings from these fields.
 */
using System.Xml.Serialization;

namespace WelveRex
{
    public class THParticleSpawnerData
    {
        [XmlAttribute("mName")]
        public string mName;
        public int mInitialCount;
        public Microsoft.Xna.Framework.Vector2 mStartOffset = Microsoft.Xna.Framework.Vector2.Zero;
        public THSpawnShape mSpawnShape;
        public Microsoft.Xna.Framework.Rectangle mBounds = Microsoft.Xna.Framework.Rectangle.Empty;
        public string mSpriteSheet;
        public string mColorScheme;
        public string mAnimation;
        public float mFrameDelay = -1.0f;
        public THRenderType mRenderType;
        public THRenderLayer mRenderLayer;
        public string mTechnique;
        [XmlAttribute("mPPS")]
        public float mPPS = 60.0f;
        public Microsoft.Xna.Framework.Vector2 mVelocity = Microsoft.Xna.Framework.Vector2.Zero;
        public float mSpeedVariation;
        public Microsoft.Xna.Framework.Vector2 mAcceleration = new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f);
        public float mDrag;
        public float mRotationRate;
        public float mRotationVariation;
        /// <summary>
        /// Full angular spread in degrees, centred on the spawner's rotation.
        /// </summary>
        public float mAngleVariation;
        public bool mVelocityAligned;
        public bool mInitialVelocityAligned = true;
        public Microsoft.Xna.Framework.Vector2 mScaleStart = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
        public Microsoft.Xna.Framework.Vector2 mScaleMid = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
        public Microsoft.Xna.Framework.Vector2 mScaleEnd = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
        public float mScaleInAge;
        public float mScaleOutAge = 0.5f;
        public Microsoft.Xna.Framework.Vector4 mColor = new Microsoft.Xna.Framework.Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        public float mIntensity = 1.0f;
        public float mFadeStart = 1.0f;
        public float mFadeEnd;
        public float mFadeInAge;
        public float mFadeOutAge = 0.5f;
        /// <summary>
        /// mAgeVariation is a fraction of this value, and a value at or below zero gives each
        /// particle an mMaxAge of 0.
        /// </summary>
        public float mMaxAge = 10.0f;
        public float mAgeVariation;
        public bool mUniqueIDs = true;
        /// <summary>
        /// Seeds the spawner's THFastRandom.
        /// </summary>
        public int mSeed = 1934232355;
        /// <summary>
        /// Passed to the particle buffer as its capacity.
        /// </summary>
        public int mMaxCount = 1000;

        public THParticleSpawnerData()
        {
        }
    }
}
