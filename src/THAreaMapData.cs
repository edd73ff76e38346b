/*
 * Holds an area's XML-loaded settings: tile map, background, music and sprite sheet names, plus
 * the sprite tiles placed in it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THAreaMapData
    {
        public string mName;
        public string mMainTileMapName;
        public string mSecretWorldTileMapName;
        public string mBackgroundXML;
        public string mMusicTrack;
        public string mSpriteTileSheet;

        /// <summary>
        /// Each tile is written as a repeated THSpriteTileData element, with no element wrapping
        /// the list.
        /// </summary>
        [XmlElement("THSpriteTileData")]
        public List<THSpriteTileData> mSpriteTiles;
    }
}
