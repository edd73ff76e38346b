/*
 * XML-serializable containers: each list maps to repeated THParticleSpawner or
 * THParticleObjectData elements directly under the root element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THParticleSettings
    {
        public THParticleSettings()
        {
        }

        [XmlElement("THParticleSpawner")]
        public List<THParticleSpawnerData> mParticleSpawners;
    }

    public class THParticleObjectSettings
    {
        public THParticleObjectSettings() { }

        [XmlElement("THParticleObjectData")]
        public List<THParticleObjectData> mParticleObjects;

    }
}
