using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    /// <summary>
    /// XML root of Glitches.XML: the glitchable tile group definitions and the glitch looks, each
    /// as repeated elements with no wrapper.
    /// </summary>
    public class THGlitchSettings
    {
        [XmlElement("THGlitchGroupData")]
        public List<THGlitchGroupData> mGlitchGroups;

        [XmlElement("THGlitchVisualData")]
        public List<THGlitchVisualData> mGlitchVisuals;
    }
}
