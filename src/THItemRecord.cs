/*
 * Item identity and flags read from XML attributes; the type stays WEAPON when its attribute is
 * absent.
 */
using System.Xml;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THItemRecord
	{
		[XmlAttribute]
		public string mName;

		[XmlAttribute]
		public bool mConsumable;

		[XmlAttribute]
		public bool mExcludedFromCount;

		[XmlAttribute]
		public string mRequiredItem;

		[XmlAttribute]
		public THItemType mType = THItemType.WEAPON;

		public THItemRecord()
		{
		}
	}
}
