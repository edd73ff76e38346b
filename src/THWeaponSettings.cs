using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    /// <summary>
    /// XML root of Weapons.XML. Each THWeaponData element becomes one entry of mWeaponDataList.
    /// </summary>
    public class THWeaponSettings
    {
        [XmlElement("THWeaponData")]
        public List<THWeaponData> mWeaponDataList;
    }
}
