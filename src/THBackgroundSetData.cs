/*
 * XML shape of one named background set: its name attribute and its layer entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace WelveRex
{
	public class THBackgroundSetData
	{
		[XmlAttribute("mName")]
		public string mName;
		[XmlElement("THBackgroundData")]
		public List<THBackgroundData> mBackgrounds;
	}
}
