/*
 * Settings for one background layer, filled from XML. mType selects which THBackground subclass
 * THBackgroundSet builds. Defaults give an alpha-blended, back-layer background with wrapping on,
 * parallax 1 and no movement.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
namespace WelveRex
{
	public class THBackgroundData
	{
        public THBackgroundType mType;
		public THRenderType mRenderType = THRenderType.Alpha;
		public THRenderLayer mLayer = THRenderLayer.BACK;
		public string mTechnique = "DefaultTechnique";
		public string mTextureName;
		public Vector2 mOffset = Vector2.Zero;
		public Vector2 mScreenOffset = Vector2.Zero;
		public Vector2 mVelocity = Vector2.Zero;
		public Vector2 mScreenVelocity = Vector2.Zero;
		public Vector2 mParallax = new Vector2(1f, 1f);
		public Vector4 mColorMultiply = new Vector4(1f, 1f, 1f, 1f);
		public Vector4 mColorOffset = new Vector4(0f, 0f, 0f, 0f);
		public bool mColorCycle;
		public Color mCycleColor0;
		public Color mCycleColor1;
		public Color mCycleColor2;
		/// <summary>
		/// In THBitmapBackground, a value of zero or less turns the beat pulse off.
		/// </summary>
		public float mBeatsPerPulse;
		public THSpriteBackgroundData mSpriteData;
		public THGradientBackgroundData mGradientData;
		public THParticleBackgroundData mParticleData;
		public THBreachBackgroundData mBreachData;
		/// <summary>
		/// mWrap picks wrapped or clamped drawing in THBitmapBackground; mWrapX further limits a
		/// wrapped bitmap to its own rows so it repeats only sideways.
		/// </summary>
		public bool mWrap = true;
		public bool mWrapX;
		public bool mEnableBounds;
		public float mMinX;
		public float mMaxX;
		public float mMinY;
		public float mMaxY;
		public THBackgroundData()
		{
		}
	}
}
