/*
 * Defines data classes that XmlSerializer fills from cutscene XML. Each THCutsceneEventData holds
 * an event's type, portrait, sprites, music, fade, camera and window settings. It also holds lists
 * of timed THSoundEventData and THCutscenePage text pages. Fields marked XmlAttribute come from
 * attributes, fields marked XmlElement come from repeated child elements, and plain public fields
 * come from child elements named after the field. Initializers supply the values used when the XML
 * leaves a field out.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public class THCutscenePage
    {
        [XmlAttribute("mAlign")] public THTextAlignment mAlign;

        [XmlAttribute("mDuration")] public float mDuration;

        /// <summary>
        /// These defaults apply when a page omits the attribute: 1 frame per character and 4
        /// characters per sound blip.
        /// </summary>
        [XmlAttribute("mFramesPerCharacter")] public float mFramesPerCharacter = 1f;

        [XmlAttribute("mCharsPerSoundBlip")] public int mCharsPerSoundBlip = 4;

        /// <summary>
        /// The page text is the element's own inner text, not an attribute.
        /// </summary>
        [XmlText] public string mText;
    }

    public class THSoundEventData
    {
        [XmlAttribute("mT")] public float mT;

        [XmlAttribute("mName")] public string mName;

        [XmlAttribute("mPitch")] public float mPitch;

        /// <summary>
        /// When the attribute is omitted, volume defaults to 1 while pitch defaults to 0.
        /// </summary>
        [XmlAttribute("mVolume")] public float mVolume = 1f;
    }

    public class THCutsceneEventData
    {
        [XmlAttribute("mType")] public THCutsceneEventType mType;

        [XmlAttribute("mPortrait")] public string mPortrait;

        [XmlAttribute("mFlip")] public bool mFlip;

        /// <summary>
        /// Each CutsceneSprite child element adds one item directly, with no wrapping list element.
        /// </summary>
        [XmlElement("CutsceneSprite")] public List<THCutsceneSpriteData> mSprites;

        public string mBackgroundSet;

        public bool mLoopMusic = true;

        public string mMusicTrack;

        public bool mDoFadeIn;

        public bool mDoFadeOut;

        [XmlAttribute("mDuration")] public float mDuration;

        public bool mAlphaIn;

        public bool mAlphaOut;

        public string mSoundEffect;

        public bool mPlayTeletypeSound = true;

        /// <summary>
        /// Timed sounds and pages, like sprites, appear as repeated child elements named
        /// THSoundEvent and THCutscenePage.
        /// </summary>
        [XmlElement("THSoundEvent")] public List<THSoundEventData> mSoundEvents;

        public THFacingDirs mHeroFacingDir;

        public string mHeroAnim;

        public THVector2Channel mCameraTranslation;

        [XmlAttribute("mSkipBreather")] public bool mSkipBreather;

        /// <summary>
        /// Position and size default to -1 when the attribute is absent.
        /// </summary>
        [XmlAttribute("mX")] public float mX = -1f;

        [XmlAttribute("mY")] public float mY = -1f;

        [XmlAttribute("mWidth")] public float mWidth = -1f;

        [XmlAttribute("mHeight")] public float mHeight = -1f;

        public Color mFadeInColor = Color.Black;

        public Color mFadeOutColor = Color.Black;

        /// <summary>
        /// Fade durations default to 30 each, and fade colours default to black.
        /// </summary>
        public float mFadeInDuration = 30f;

        public float mFadeOutDuration = 30f;

        public bool mShowWindow = true;

        /// <summary>
        /// When the XML leaves it out, the scissor rectangle defaults to the components (0, 0, 480,
        /// 270).
        /// </summary>
        public Vector4 mScissorRect = new Vector4(0f, 0f, 480f, 270f);

        [XmlElement("THCutscenePage")] public List<THCutscenePage> mPages;
    }
}
