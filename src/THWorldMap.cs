/*
 * Defines the XML-serialized data for an area map: the names of its tile maps, background, music
 * track and sprite tile sheet, plus a list of animated sprite tiles, each with a position and
 * playback options.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;

namespace WelveRex
{
    public class THSpriteTileData
    {
        [XmlAttribute("mAnimationName")]
        public string mAnimationName;
        public Vector2 mPosition;
        public bool mRandomize = false;
        public bool mLockToBeat = true;
        public float mTimeStretch = 1.0f;
        public bool mAutoUpdate = true;

        public THSpriteTileData()
        {

        }
    }

    public class THAreaMapData
    {
        public string mName;
        public string mMainTileMapName;
        public string mSecretWorldTileMapName;
        public string mBackgroundXML;
        public string mMusicTrack;
        public string mSpriteTileSheet;

        /// <summary>
        /// Each list entry is read as a repeated THSpriteTileData element directly inside the area
        /// element, with no wrapper element.
        /// </summary>
        [XmlElement("THSpriteTileData")]
        public List<THSpriteTileData> mSpriteTiles;

        public THAreaMapData()
        {
        }
    }
}
