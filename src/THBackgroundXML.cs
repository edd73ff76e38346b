/*
 * Root XML element that lists the background sets.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace WelveRex
{
	public class THBackgroundXML
	{
		[XmlElement("THBackgroundSetData")]
		public List<THBackgroundSetData> mBackgroundSets;
	}
}
