/*
 * Holds an item's record, animation names, pickup value and draw settings, defaulting to opaque
 * white tint, unit scale and full pulse.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public class THItemData
	{
		public THItemRecord mItemRecord;

		public string mPickupAnimation;

		public string mIconAnimation;

		public string mAcquireExplosion;

		public float mValue;

		public THItemLanguage mItemLanguage;

		public Vector4 mTint = new Vector4(1f, 1f, 1f, 1f);

		public float mScale = 1f;

		public float mPulseVal = 1f;

		public THItemData()
		{
		}
	}
}
