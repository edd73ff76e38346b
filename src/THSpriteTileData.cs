/*
 * Describes one animated sprite tile read from XML. The field initializers supply the defaults
 * whenever those elements are absent.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THSpriteTileData
    {
        /// <summary>
        /// Read from an attribute on the element rather than from a child element.
        /// </summary>
        [XmlAttribute("mAnimationName")]
        public string mAnimationName;
        public Vector2 mPosition;
        public bool mRandomize;
        public bool mLockToBeat = true;
        public float mTimeStretch = 1.0f;
        public bool mAutoUpdate = true;
    }
}
