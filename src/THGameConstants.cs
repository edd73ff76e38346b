/*
 * Holds the area entries and label and key colors deserialized from XML. Initialize must run after
 * loading to index areas by name; until then, GetAreaInfo returns null for every name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Serialization;
namespace WelveRex {
    public class THGameConstants {
        [XmlElement("THAreaInfo")]
        public List<THAreaInfo> mAreaInfoList;
        private Dictionary<string, THAreaInfo> mAreaInfoDictionary;
        public Color mLabelColor = new Color(128, 245, 255);
        public Color mKeyColor = new Color(255, 9, 169);
        public THGameConstants() {
            mAreaInfoDictionary = new Dictionary<string, THAreaInfo>();
        }
        /// <summary>
        /// A repeated mName replaces the earlier entry, and a null mName throws.
        /// </summary>
        internal void Initialize() {
            foreach (THAreaInfo areaInfo in mAreaInfoList) {
                mAreaInfoDictionary[areaInfo.mName] = areaInfo;
            }
        }
        public THAreaInfo GetAreaInfo(string name) {
            if (mAreaInfoDictionary.ContainsKey(name)) {
                return mAreaInfoDictionary[name];
            }
            return null;
        }
    }
}
