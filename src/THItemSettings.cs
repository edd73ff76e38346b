/*
 * XML-deserialized item settings: the default sprite sheet name and the item list.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THItemSettings
	{

		public string mDefaultSpriteSheet;
		[XmlElement("THItemData")]
		public List<THItemData> mItemDataList;
	}
}
