/*
 * Root of the item XML, where each item is a THItemData element directly under it.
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
