/*
 * Holds one named shatter definition for XmlSerializer, with tuning for fragment size, radial
 * speed, drag, rotation, scale, fade and lifetime. A sound effect is attached at run time rather
 * than read from XML. The manager pairs a definition with a texture to key its shatter buffers.
 * Two getters replace the iteration count and the buffered explosion count with fixed values when
 * the graphics detail setting is zero or lower.
 */
using System.Xml.Serialization;

namespace WelveRex
{
    public class THSpriteShatterData
    {
        [XmlAttribute("mName")]
        public string mName;
        [XmlAttribute("mFragmentSize")]
        public float mFragmentSize = 4;
        public Microsoft.Xna.Framework.Vector4 mStaticHeatBlackenW = new Microsoft.Xna.Framework.Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        public float mRadialSpeed = 5.0f;
        public float mSpeedVariation = 0.2f;
        public float mVelocityVariation;
        public float angleVariation;
        public Microsoft.Xna.Framework.Vector2 mInitialVelocity = new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f);
        public Microsoft.Xna.Framework.Vector2 mAcceleration = new Microsoft.Xna.Framework.Vector2(0.0f, 0.1f);
        public float mDrag = 0.1f;
        public float mRotationRate = 0.1f;
        public float mRotationVariation = 1.0f;
        public Microsoft.Xna.Framework.Vector2 mScaleStart = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
        public Microsoft.Xna.Framework.Vector2 mScaleEnd = new Microsoft.Xna.Framework.Vector2(1.0f, 1.0f);
        public float mFadeStart = 1.0f;
        public float mFadeEnd;
        public float mMaxAge = 60.0f;
        public float mAgeVariation;
        public float mFadeStartAge = 0.5f;
        public string mSoundName;
        /// <summary>
        /// Private, so XmlSerializer skips it; it is set only through SetSoundEffect.
        /// </summary>
        private THSoundEffect mSoundEffect;
        public int mNumIterations = 2;
        public int mExplosionsInBuffer = 3;
        public THRenderLayer mRenderLayer;

        internal void SetSoundEffect(THSoundEffect sound)
        {
            mSoundEffect = sound;
        }

        public THSoundEffect GetSoundEffect()
        {
            return mSoundEffect;
        }

        public int GetNumIterations()
        {
            // At a detail setting of 0 or below, a single iteration is used whatever
            // mNumIterations says.
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                return mNumIterations;
            else
                return 1;
        }

        public int GetExplosionsInBuffer()
        {
            // At a detail setting of 0 or below, this returns 2 even when mExplosionsInBuffer is
            // smaller.
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                return mExplosionsInBuffer;
            else
                return 2;
        }
    }
}
