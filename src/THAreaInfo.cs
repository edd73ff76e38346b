/*
 * Holds a named point read from XML attributes: a name plus float X and Y coordinates.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
namespace WelveRex {
    public class THAreaInfo {
        [XmlAttribute("mName")]
        public string mName;
        [XmlAttribute("mX")]
        public float mX;
        [XmlAttribute("mY")]
        public float mY;
        public THAreaInfo() {
        }
    }
}
