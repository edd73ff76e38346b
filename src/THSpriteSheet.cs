/*
 * Defines the XML-serialized description of sprite sheets, covering color schemes, sprites with
 * animations, frames, attachment points and collision boxes, plus two runtime helpers. The
 * CopySettings methods merge another instance's settings into this one instead of replacing it
 * wholesale. Animations are paired by CSV name and frames by index, and any list that is replaced
 * is refilled with fresh copies, so no entry is shared between instances. THSpriteAnimation wraps
 * animation data with a precomputed duration, collision bounds and a time-to-frame lookup.
 * THSpriteChainLink moves one sprite of a chain using gravity and drag from its owner, and keeps
 * it at a set distance from its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    /// <summary>
    /// One color substitution entry with an enable flag; both colors default to white.
    /// </summary>
    public class THReplaceColorData
    {
        public bool mEnable;

        public Color mOrigColor = Color.White;

        public Color mReplaceColor = Color.White;

        public THReplaceColorData()
        {
        }

        public THReplaceColorData(bool enable, Color color1, Color color2)
        {
            mEnable = enable;
            mOrigColor = color1;
            mReplaceColor = color2;
        }
    }
    /// <summary>
    /// A named set of replace-color entries plus hue, saturation and value numbers.
    /// </summary>
    public class THColorSchemeData
    {
        [System.Xml.Serialization.XmlAttribute("mName")]
        public string mName = "Default";

        [System.Xml.Serialization.XmlElement("THReplaceColorData")]
        public List<THReplaceColorData> mReplaceColors = new List<THReplaceColorData>(NUM_REPLACE_COLORS);

        public float mHue;
        public float mSaturation;
        public float mValue;

        public const int NUM_REPLACE_COLORS = 4;

        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires; it adds no entries.
        /// </summary>
        public THColorSchemeData()
        {
        }

        /// <summary>
        /// Starts the scheme with exactly NUM_REPLACE_COLORS disabled white-to-white entries.
        /// </summary>
        public THColorSchemeData(string name) : this()
        {
            mName = name;

            for (int i = 0; i < NUM_REPLACE_COLORS; ++i)
            {
                mReplaceColors.Add(new THReplaceColorData());
            }
        }

        /// <summary>
        /// Deep copy: each replace-color entry is recreated, so editing the copy never alters the
        /// source's entries.
        /// </summary>
        public THColorSchemeData(THColorSchemeData other)
        {
            mName = other.mName;
            mHue = other.mHue;
            mSaturation = other.mSaturation;
            mValue = other.mValue;

            mReplaceColors.Clear();
            foreach (var color in other.mReplaceColors)
            {
                mReplaceColors.Add(new THReplaceColorData(color.mEnable, color.mOrigColor, color.mReplaceColor));
            }
        }
    }

    public class THSpriteData
    {
        [System.Xml.Serialization.XmlAttribute("mTextureName")]
        public string mTextureName;

        [System.Xml.Serialization.XmlElement("THSpriteAnimationData")]
        public List<THSpriteAnimationData> mAnimations;

        public THSpriteData()
        {
            mAnimations = new List<THSpriteAnimationData>();
        }

        /// <summary>
        /// Copies the texture name, then updates each animation here whose CSV name matches one in
        /// other. Animations found only in other are not added, and those found only here are left
        /// unchanged.
        /// </summary>
        internal void CopySettings(THSpriteData other)
        {
            mTextureName = other.mTextureName;
            foreach (var otherAnim in other.mAnimations)
            {
                THSpriteAnimationData anim = FindAnimationByCSVName(otherAnim.mCSVName);
                if (anim != null)
                {
                    anim.CopySettings(otherAnim);
                }
            }
        }

        /// <summary>
        /// Linear search that lowercases both sides with ToLowerInvariant, returning the first
        /// match or null. For example, "Walk" finds an entry named "WALK".
        /// </summary>
        public THSpriteAnimationData FindAnimationByCSVName(string name)
        {
            foreach (var animation in mAnimations)
            {
                if (animation.mCSVName.ToLowerInvariant().CompareTo(name.ToLowerInvariant()) == 0)
                {
                    return animation;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Defaults are power-of-two on, padding 2, a 1024x1024 maximum and a "PNG" extension. The
    /// constructor creates empty lists and sprite data, so a newly built instance has no null
    /// collections.
    /// </summary>
    public class THSpriteSheetData
    {
        public THSpriteData mSpriteData;

        [System.Xml.Serialization.XmlElement("THColorSchemeData")]
        public List<THColorSchemeData> mColorSchemes;

        public bool mPow2 = true;
        public bool mShrinkWrap;
        public bool mSquare;

        public int mPadding = 2;
        public int mMaxWidth = 1024;
        public int mMaxHeight = 1024;

        public string mFileName;
        public string mTextureExt;


        public THSpriteSheetData()
        {
            mFileName = "";
            mTextureExt = "PNG";
            mColorSchemes = new List<THColorSchemeData>();
            mSpriteData = new THSpriteData();
        }

        /// <summary>
        /// Scalar settings are overwritten and color schemes are replaced with deep copies. Sprite
        /// data is merged through THSpriteData.CopySettings, so animations and frames this sheet
        /// lacks are not brought over.
        /// </summary>
        internal void CopySettings(THSpriteSheetData other)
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
            foreach (var color in other.mColorSchemes)
            {
                mColorSchemes.Add(new THColorSchemeData(color));
            }

            mSpriteData.CopySettings(other.mSpriteData);
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike the animation lookup; returns the first match or
        /// null.
        /// </summary>
        public THColorSchemeData GetColorScheme(string name)
        {
            foreach (var scheme in mColorSchemes)
            {
                if (scheme.mName == name)
                {
                    return scheme;
                }
            }
            return null;
        }
    };

	public class THAttachmentPointData
	{
		[System.Xml.Serialization.XmlAttribute("mName")]
		public string mName;

        [System.Xml.Serialization.XmlAttribute("mX")]
        public int mX;

        [System.Xml.Serialization.XmlAttribute("mY")]
        public int mY;

        internal void CopySettings(THAttachmentPointData other)
        {
            mX = other.mX;
            mY = other.mY;
            mName = other.mName;
        }
        public THAttachmentPointData()
        {
        }
	};

	/// <summary>
	/// One frame: its atlas region (mU, mV, mUVWidth, mUVHeight), size, origin, crop offsets, delay
	/// and attachment points.
	/// </summary>
	public class THFrameData
	{
		[System.Xml.Serialization.XmlAttribute("mWidth")]
		public int mWidth;

        [System.Xml.Serialization.XmlAttribute("mHeight")]
        public int mHeight;

        [System.Xml.Serialization.XmlAttribute("mOriginX")]
        public int mOriginX;

        [System.Xml.Serialization.XmlAttribute("mOriginY")]
        public int mOriginY;

        [System.Xml.Serialization.XmlAttribute("mU")]
        public int mU;

        [System.Xml.Serialization.XmlAttribute("mV")]
        public int mV;

        [System.Xml.Serialization.XmlAttribute("mUVWidth")]
        public int mUVWidth;

        [System.Xml.Serialization.XmlAttribute("mUVHeight")]
        public int mUVHeight;

        [System.Xml.Serialization.XmlAttribute("mCropX")]
        public int mCropX;

        [System.Xml.Serialization.XmlAttribute("mCropY")]
        public int mCropY;

        /// <summary>
        /// Delay is in the elapsed-frame units that THSpriteAnimation sums; it defaults to 6 when
        /// the attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("mDelay")]
        public float mDelay = 6.0f;

		[System.Xml.Serialization.XmlAttribute("mSourceImageName")]
		public string mSourceImageName;

		[System.Xml.Serialization.XmlElement("THAttachmentPointData")]
		public List<THAttachmentPointData> mAttachmentPoints;

        public THFrameData()
        {
            mAttachmentPoints = new List<THAttachmentPointData>();
        }

        /// <summary>
        /// Copies only the origin and attachment points, cloning each point. Size, atlas region,
        /// crop, delay and source image name stay as they were.
        /// </summary>
        internal void CopySettings(THFrameData other)
        {
            mOriginX = other.mOriginX;
            mOriginY = other.mOriginY;
            mAttachmentPoints.Clear();
            foreach (var attachment in other.mAttachmentPoints)
            {
                THAttachmentPointData attach = new THAttachmentPointData();
                attach.CopySettings(attachment);
                mAttachmentPoints.Add(attach);
            }
        }

        /// <summary>
        /// Atlas region in texture pixels: mU 64, mV 0, mUVWidth 32 and mUVHeight 48 give
        /// Rectangle(64,0,32,48).
        /// </summary>
        public Rectangle GetSourceRect()
        {
            return new Rectangle(mU, mV, mUVWidth, mUVHeight);
        }
    };

    /// <summary>
    /// One collision shape with position, size, radius and flags; the type defaults to rectangle.
    /// </summary>
    public class THSpriteCollisionData
    {
        [System.Xml.Serialization.XmlAttribute("mName")]
        public string mName;

        [System.Xml.Serialization.XmlAttribute("mType")]
        public THCollidableType mType = THCollidableType.RECTANGLE;

        [System.Xml.Serialization.XmlAttribute("mX")]
        public int mX;

        [System.Xml.Serialization.XmlAttribute("mY")]
        public int mY;

        [System.Xml.Serialization.XmlAttribute("mWidth")]
        public int mWidth;

        [System.Xml.Serialization.XmlAttribute("mHeight")]
        public int mHeight;

        [System.Xml.Serialization.XmlAttribute("mRadius")]
        public int mRadius;

        [System.Xml.Serialization.XmlAttribute("mColFlags")]
        public uint mCollisionFlags;

        internal void CopySettings(THSpriteCollisionData other)
        {
            mName = other.mName;
            mType = other.mType;
            mX = other.mX;
            mY = other.mY;
            mWidth = other.mWidth;
            mHeight = other.mHeight;
            mRadius = other.mRadius;
            mCollisionFlags = other.mCollisionFlags;
        }
    };

    public class THSpriteCollisionList
    {
        [System.Xml.Serialization.XmlElement("THSpriteCollisionData")]
        public List<THSpriteCollisionData> mList;

        public THSpriteCollisionList()
        {
            mList = new List<THSpriteCollisionData>();
        }
    };

    public class THSpriteAnimationData
    {
        public string mCSVName;

        [System.Xml.Serialization.XmlAttribute("mName")]
        public string mName;

        [System.Xml.Serialization.XmlAttribute("mIsLooping")]
        public bool mIsLooping;

        [System.Xml.Serialization.XmlAttribute("mRenderType")]
        public THRenderType mRenderType = THRenderType.Alpha;

        [System.Xml.Serialization.XmlElement("mCollisionList")]
        public THSpriteCollisionList mCollisionList;

        [System.Xml.Serialization.XmlElement("THFrameData")]
        public List<THFrameData> mFramesList;

        public THSpriteAnimationData()
        {
            mCollisionList = new THSpriteCollisionList();
            mFramesList = new List<THFrameData>();
        }

        /// <summary>
        /// The looping flag, render type and a cloned collision list come from other. Frames are
        /// paired by index up to the shorter list, so with 5 frames here and 3 in other only the
        /// first 3 change. Names and frame count are untouched.
        /// </summary>
        internal void CopySettings(THSpriteAnimationData other)
        {
            mIsLooping = other.mIsLooping;
            mRenderType = other.mRenderType;
            mCollisionList.mList.Clear();
            foreach (var colData in other.mCollisionList.mList)
            {
                THSpriteCollisionData sprc = new THSpriteCollisionData();
                sprc.CopySettings(colData);
                mCollisionList.mList.Add(sprc);
            }
            int count = Math.Min(mFramesList.Count, other.mFramesList.Count);
            for (int i = 0; i < count; ++i)
            {
                THFrameData myFD = mFramesList[i];
                THFrameData otherFD = other.mFramesList[i];
                myFD.CopySettings(otherFD);
            }
        }
    };

    /// <summary>
    /// Runtime view of one animation. Duration and collision bounds are computed once in the
    /// constructor, so later edits to the data's frames or collision list are not reflected in
    /// them.
    /// </summary>
    class THSpriteAnimation
    {
        public THSpriteAnimationData mAnimationData;

        private THCollidable mLocalCollisionBounds;

        private float mDuration;

        public THSpriteAnimation(THSpriteAnimationData animationData)
        {
            this.mAnimationData = animationData;

            mLocalCollisionBounds = ComputeTotalCollisionBounds();

            foreach (var frame in mAnimationData.mFramesList)
            {
                // Duration is the sum of the frame delays: delays of 6, 6 and 4 give 16.
                mDuration += frame.mDelay;
            }
        }

        /// <summary>
        /// Writes only the top-level collidable held here; for several boxes that is the MULTI
        /// container, not its children.
        /// </summary>
        internal void SetCollisionFlags(THSpriteCollisionFlags flags)
        {
            mLocalCollisionBounds.mCollisionFlags = (uint)flags;
        }

        public int GetKeyFrameCount()
        {
            return this.mAnimationData.mFramesList.Count;
        }

        public float GetDuration()
        {
            return mDuration;
        }

        public THFrameData GetKeyFrame(int keyframe)
        {
            return this.mAnimationData.mFramesList[keyframe];
        }

        /// <summary>
        /// Walks the running sum of delays and returns the first frame whose end lies beyond
        /// elapsedFrames. With delays 6, 6 and 4, an input of 5 gives 0, 6 gives 1 and 15.9 gives
        /// 2. An input of 16 or more, or an empty list, falls through to 0, so late times wrap to
        /// the first frame instead of clamping to the last.
        /// </summary>
        public int ElapsedFramesToKeyFrame(float elapsedFrames)
        {
            float accumElapsed = 0;
            for (int i = 0; i < this.mAnimationData.mFramesList.Count; ++i)
            {
                accumElapsed += this.mAnimationData.mFramesList[i].mDelay;
                if (elapsedFrames < accumElapsed)
                {
                    return i;
                }
            }

            return 0;
        }

        public THCollidable GetLocalCollisionBounds()
        {
            return mLocalCollisionBounds;
        }

        /// <summary>
        /// No boxes give a default collidable and one box becomes the collidable itself. Two or
        /// more become a MULTI collidable with one child per box, in list order.
        /// </summary>
        public THCollidable ComputeTotalCollisionBounds()
        {
            THCollidable ret = new THCollidable();
            if (mAnimationData.mCollisionList.mList.Count > 0)
            {
                THSpriteCollisionData first = mAnimationData.mCollisionList.mList[0];
                if (mAnimationData.mCollisionList.mList.Count == 1)
                {
                    // single collision box as root of this sprite
                    ret = new THCollidable(first);

                }
                else if (mAnimationData.mCollisionList.mList.Count > 1)
                {
                    // multi collision set as root of sprite
                    THCollidable total = new THCollidable(THCollidableType.MULTI, mAnimationData.mCollisionList.mList.Count);
                    ret = total;
                    for (int i = 0; i < mAnimationData.mCollisionList.mList.Count; ++i)
                    {
                        first = mAnimationData.mCollisionList.mList[i];
                        total.SetChild(new THCollidable(first), i);
                    }
                }
            }
            else
            {
                 ret = new THCollidable();
            }

            return ret;
        }

        /// <summary>
        /// True exactly when ComputeTotalCollisionBounds builds a MULTI collidable.
        /// </summary>
        public bool HasMultiCollision()
        {
            return mAnimationData.mCollisionList.mList.Count > 1;
        }
    };

    /// <summary>
    /// One sprite in a chain; the owning chain supplies gravity and drag, and mPreviousVelocity
    /// carries each step's displacement into the next.
    /// </summary>
    class THSpriteChainLink
    {
        public THSpriteChain mOwner;

        public THBaseSprite mSprite;

        public Vector2 mPreviousVelocity;

        public float mDistanceFromParent;

        private bool mVelocityAligned;

        public THSpriteChainLink(THSpriteChain owner, THBaseSprite sprite, float distanceFromParent)
        {
            mOwner = owner;
            mSprite = sprite;
            mDistanceFromParent = distanceFromParent;
            mPreviousVelocity = Vector2.Zero;
        }

        internal void SetVelocityAligned(bool onoff)
        {
            mVelocityAligned = onoff;
        }

        /// <summary>
        /// Unconstrained step: the new position is position + drag * previous velocity * dt +
        /// gravity * dt², with gravity on Y only. With velocity (2,0), drag 0.9, gravity 0.5 and dt
        /// 1, the link moves by (1.8,0.5), which becomes the next velocity.
        /// </summary>
        internal void Verlet(float elapsedFrames)
        {
            Vector2 linkPos = mSprite.GetPosition();
            Vector2 gravity = new Vector2(0, mOwner.GetGravity());
            float drag = mOwner.GetDrag();

            Vector2 newLinkPos = mSprite.GetPosition() + (drag * mPreviousVelocity * elapsedFrames) + (gravity * elapsedFrames * elapsedFrames);

            // compute last delta
            Vector2 diff = newLinkPos - linkPos;
            // A zero step would divide by zero, so the velocity is reset instead.
            if (elapsedFrames > 0)
                mPreviousVelocity = diff / elapsedFrames;
            else
                mPreviousVelocity = Vector2.Zero;

            // apply new position
            mSprite.SetPosition(newLinkPos);
        }

        /// <summary>
        /// Moves only the child, onto the ray from parentPos through the child, at exactly
        /// mDistanceFromParent. With parent (0,0), child (3,4) and distance 10, the child lands at
        /// (6,8).
        /// </summary>
        public static void Constrain(Vector2 parentPos, THSpriteChainLink child)
        {
            Vector2 linkPos = child.mSprite.GetPosition();

            Vector2 dirFromParentToLink = linkPos - parentPos;
            dirFromParentToLink.Normalize();
            dirFromParentToLink *= child.mDistanceFromParent;
            Vector2 constrainedPos = parentPos + dirFromParentToLink;

            child.mSprite.SetPosition(constrainedPos);
        }

        /// <summary>
        /// Splits the correction evenly, moving each end half the error along the line between
        /// them. Links 10 apart with a rest distance of 6 give diff 0.4, so each moves 2 inward and
        /// they end up 6 apart.
        /// </summary>
        public static void Constrain(THSpriteChainLink parent, THSpriteChainLink child)
        {
            Vector2 parentPos = parent.mSprite.GetPosition();
            Vector2 childPos = child.mSprite.GetPosition();

            Vector2 dirFromChildToParent = childPos - parentPos;
            float dist = dirFromChildToParent.Length();
            float diff = (dist - child.mDistanceFromParent) / dist;

            parentPos += dirFromChildToParent * 0.5f * diff;
            childPos -= dirFromChildToParent * 0.5f * diff;

            parent.mSprite.SetPosition(parentPos);
            child.mSprite.SetPosition(childPos);
        }

        internal void UpdateSprite(float elapsedFrames)
        {
            mSprite.Update(elapsedFrames);
        }

        /// <summary>
        /// Integrates as in Verlet, then projects onto the circle of radius mDistanceFromParent
        /// around parentPos. The velocity is taken afterwards, so the constraint correction carries
        /// into the next step.
        /// </summary>
        internal void UpdateUnidirectional(Vector2 parentPos, float elapsedFrames)
        {
            Vector2 linkPos = mSprite.GetPosition();
            Vector2 gravity = new Vector2(0, mOwner.GetGravity());
            float drag = mOwner.GetDrag();

            Vector2 newLinkPos = mSprite.GetPosition() + (drag * mPreviousVelocity * elapsedFrames) + (gravity * elapsedFrames * elapsedFrames);

            Vector2 dirFromParentToLink = newLinkPos - parentPos;
            dirFromParentToLink.Normalize();
            dirFromParentToLink *= this.mDistanceFromParent;

            Vector2 constrainedPos = parentPos + dirFromParentToLink;

            Vector2 diff = constrainedPos - linkPos;
            if (elapsedFrames > 0)
            {
                mPreviousVelocity = diff / elapsedFrames;

                if (mVelocityAligned && mPreviousVelocity != Vector2.Zero)
                {
                    Vector2 dir = Vector2.Normalize(mPreviousVelocity);
                    // Atan2(x, -y) measures the angle from straight up (negative Y) toward
                    // positive X, so velocity (0,-1) gives 0 and (1,0) gives π/2. The angle
                    // changes only when alignment is on and the link actually moved.
                    float ang = (float)Math.Atan2(dir.X, -dir.Y);
                    mSprite.SetAngle(ang);
                }
            }
            else
                mPreviousVelocity = Vector2.Zero;

            // apply new position
            mSprite.SetPosition(constrainedPos);
            // The sprite advances after its new position is set; Verlet leaves advancing the
            // sprite to UpdateSprite.
            mSprite.Update(elapsedFrames);
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            this.mSprite.Draw(spriteBatch);
        }
    }
}
