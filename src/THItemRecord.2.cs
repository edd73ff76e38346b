/*
 * Per-item identity read from XML attributes of the same names. mType stays WEAPON when its
 * attribute is missing, and mExcludedFromCount keeps the item out of the factory's counts.
 */
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using WelveRex;

namespace WelveRex
{
	public class THItemRecord
	{
		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mConsumable")]
		public bool mConsumable;

		[XmlAttribute( "mExcludedFromCount" )]
		public bool mExcludedFromCount;

		[XmlAttribute( "mRequiredItem" )]
		public string mRequiredItem;

		[XmlAttribute( "mType" )]
		public THItemType mType = THItemType.WEAPON;
	}
}
