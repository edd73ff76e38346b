using System;
using System.Xml.Serialization;
using System.Collections.Generic;
#if ANDROID
#endif

namespace WelveRex
{
    public class THReplaceColorData
    {
        public bool mEnable = false;
        public Microsoft.Xna.Framework.Color mOrigColor = Microsoft.Xna.Framework.Color.White;
        public Microsoft.Xna.Framework.Color mReplaceColor = Microsoft.Xna.Framework.Color.White;

        public THReplaceColorData()
        {
        }

        public THReplaceColorData(bool enable, Microsoft.Xna.Framework.Color color1, Microsoft.Xna.Framework.Color color2)
        {
            mEnable = enable;
            mOrigColor = color1;
            mReplaceColor = color2;
        }
    }

    public class THColorSchemeData
    {
        public const int NUM_REPLACE_COLORS = 4;

        [XmlAttribute("mName")]
        public string mName = "Default";

        [XmlElement("THReplaceColorData")]
        public List<THReplaceColorData> mReplaceColors = new List<THReplaceColorData>(NUM_REPLACE_COLORS);

        public float mHue;
        public float mSaturation;
        public float mValue;

        public THColorSchemeData()
        {
        }

        public THColorSchemeData(string name): this()
        {
            mName = name;

            for (int i = 0; i < NUM_REPLACE_COLORS; i++)
            {
                mReplaceColors.Add(new THReplaceColorData());
            }
        }

        public THColorSchemeData(THColorSchemeData other)
        {
            mName = other.mName;
            mHue = other.mHue;
            mSaturation = other.mSaturation;
            mValue = other.mValue;

            mReplaceColors.Clear();
            foreach (THReplaceColorData data in other.mReplaceColors)
            {
                mReplaceColors.Add(new THReplaceColorData(data.mEnable, data.mOrigColor, data.mReplaceColor));
            }
        }
    }

    public class THSpriteData
    {
        [XmlElement("THSpriteAnimationData")]
        public List<THSpriteAnimationData> mAnimations = null;

        [XmlAttribute("mTextureName")]
        public String mTextureName = null;

        public THSpriteData()
        {
            mAnimations = new List<THSpriteAnimationData>();
        }

        internal void CopySettings(THSpriteData other)
        {
            mTextureName = other.mTextureName;

            foreach (THSpriteAnimationData anim in other.mAnimations)
            {
                THSpriteAnimationData mine = FindAnimationByCSVName(anim.mCSVName);

                if (mine != null)
                {
                    mine.CopySettings(anim);
                }
            }
        }

        public THSpriteAnimationData FindAnimationByCSVName(string name)
        {
            foreach (THSpriteAnimationData animData in mAnimations)
            {
                if (animData.mCSVName.ToLowerInvariant().CompareTo(name.ToLowerInvariant()) == 0)
                {
                    return animData;
                }
            }

            return null;
        }
    }

    public class THSpriteSheetData
    {
        public bool mPow2 = true;
        public bool mShrinkWrap = false;
        public bool mSquare = false;
        public int mPadding = 2;
        public int mMaxWidth = 1024;
        public int mMaxHeight = 1024;
        public String mFileName = "";
        public String mTextureExt = "PNG";
        [XmlElement("THColorSchemeData")]
        public List<THColorSchemeData> mColorSchemes = null;
        public THSpriteData mSpriteData = null;

        public THSpriteSheetData()
        {
            mFileName = "";
            mTextureExt = "PNG";
            mColorSchemes = new List<THColorSchemeData>();
            mSpriteData = new THSpriteData();
        }

        public void CopySettings(THSpriteSheetData other)
        {
            mPow2 = other.mPow2;
            mShrinkWrap = other.mShrinkWrap;
            mSquare = other.mSquare;
            mPadding = other.mPadding;
            mMaxWidth = other.mMaxWidth;
            mMaxHeight = other.mMaxHeight;

            mFileName = other.mFileName;
            mTextureExt = other.mTextureExt;

            mColorSchemes.Clear();
            foreach (THColorSchemeData scheme in other.mColorSchemes)
            {
                mColorSchemes.Add(new THColorSchemeData(scheme));
            }

            mSpriteData.CopySettings(other.mSpriteData);
        }

        public THColorSchemeData GetColorScheme(string name)
        {
            foreach (THColorSchemeData data in mColorSchemes)
            {
                if (data.mName == name)
                {
                    return data;
                }
            }

            return null;
        }
    }
}
