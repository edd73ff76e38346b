/*
 * XML deserialization target: each repeated THSpriteExplosion and THSpriteShatter element becomes
 * one entry in the matching list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THExplosionSettings
    {
        [XmlElement("THSpriteExplosion")]
        public List<THSpriteExplosionData> mSpriteExplosions;

        [XmlElement("THSpriteShatter")]
        public List<THSpriteShatterData> mDeathShatters;
    }
}
