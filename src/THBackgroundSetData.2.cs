/*
 * XML shape of a named group of background layers; each THBackgroundData element becomes one list
 * entry.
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
