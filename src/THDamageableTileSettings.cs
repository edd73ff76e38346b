/*
 * Root object that XML deserialization fills with the list of damageable tile definitions.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    public class THDamageableTileSettings
    {
        /// <summary>
        /// Items appear as repeated THDamageableTileData elements directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("THDamageableTileData")]
        public List<THDamageableTileData> mDamageableTileData;

        public THDamageableTileSettings()
        {
        }
    }
}
