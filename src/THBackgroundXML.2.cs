/*
 * Root XML document holding all background sets as THBackgroundSetData elements.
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
