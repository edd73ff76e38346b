/*
 * One item definition read from the item settings XML. Health drops read mValue as hit points, and
 * mPulseVal scales the pulse when a non-consumable item is drawn.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THItemData
	{
		public THItemRecord mItemRecord; //  name, consumable

		public string mPickupAnimation;
		public string mIconAnimation;
		public string mAcquireExplosion;

		public float mValue;
		public THItemLanguage mItemLanguage;

		public Vector4 mTint = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f );

		public float mScale = 1.0f;
		public float mPulseVal = 1.0f;
	}
}
