/*
 * Loads a sprite's animation data from deserialized sheet data, loads a matching packed texture,
 * and plays named animations frame by frame from elapsed time or locked to the audio beat. Origin,
 * visual bounds and attachment points are derived from the current keyframe, with flip and
 * rotation applied. Setters for position, angle, scale and flip refresh the collision bounds
 * whenever a value changes. Child sprites follow the attachment points on each Update and are
 * drawn before their parent. The same file holds the XML-serialized frame, collision and animation
 * data types, and chain links that move sprites by Verlet integration under distance constraints.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// An animated sprite whose frame, origin, bounds and attachment points all come from the
    /// current THSpriteAnimation. Most frame and attachment queries read mCurrentAnimation without
    /// a null check, so a sprite should play an animation before anything asks for keyframe data.
    /// </summary>
    class THSprite : THBaseSprite
    {
        protected THSpriteData mSpriteData;
        /// <summary>
        /// Index into the current animation's frame list; Update, RestartAnimation, SetFrameIndex
        /// and queued playback keep it within 0 to frame count minus one.
        /// </summary>
        protected int mFrameIndex;
        /// <summary>
        /// Stays -1 until something sets a frame; Update copies the index here once per call,
        /// before stepping, so it records where the update began.
        /// </summary>
        protected int mPreviousFrameIndex = -1;
        /// <summary>
        /// Elapsed frames gathered since the last keyframe advance; Update subtracts one stretched
        /// delay for each frame it steps.
        /// </summary>
        protected float mFrameCount;
        /// <summary>
        /// Delay of the current keyframe in elapsed-frame units, before mTimeStretch is applied;
        /// RestartAnimation and each step in Update reload it from the keyframe.
        /// </summary>
        protected float mFrameDelay = 1.0f;
        protected bool mRandomize;

        /// <summary>
        /// Stored by SetClipRect; no code in this file reads it.
        /// </summary>
        public RectangleF mClipRect = new RectangleF(0, 0, 0, 0);

        protected THCollidable mScaledLocalBounds;
        protected THCollidable mLocalCollisionBounds;
        protected THCollidable mWorldCollisionBounds;

        private Texture2D mTexture;
        /// <summary>
        /// One animation object per animation data entry, keyed by its mName. If two entries share
        /// a name, the later one replaces the earlier one.
        /// </summary>
        private Dictionary<string, THSpriteAnimation> mAnimationDictionary;

        public THSpriteAnimation mCurrentAnimation;

        /// <summary>
        /// Null until the first AttachSprite call; DetachSprites sets it back to null rather than
        /// clearing it.
        /// </summary>
        public List<THAttachedSprite> mAttachedSprites;

        private static string[] mAimingStrings = new string[] { "NONE", "H", "UH", "U", "DH", "D" };

        /// <summary>
        /// Builds the sprite from sprite data and a texture that are already loaded. Each animation
        /// gets its own THSpriteAnimation, so collision flags set on one sprite do not reach other
        /// sprites built from the same data.
        /// </summary>
        public THSprite(THSpriteData spriteData, Texture2D texture)
        {
            mSpriteData = spriteData;
            mTexture = texture;

            mAnimationDictionary = new Dictionary<string, THSpriteAnimation>();

            foreach (THSpriteAnimationData data in mSpriteData.mAnimations)
            {
                THSpriteAnimation animation = new THSpriteAnimation(data);
                mAnimationDictionary[data.mName] = animation;
            }
        }

        //Creates an animated sprite by loading the texture from the content manager.
        public THSprite(Microsoft.Xna.Framework.Content.ContentManager content, string xmlFile)
            : this(content, xmlFile, null)
        {
        }

        /// <summary>
        /// Deserializes the sheet XML, then loads the texture by name. With colorScheme "red" and
        /// mTextureName "hero", the path is Art/Sprites/Packed/hero_red; with a null or empty
        /// scheme, it is Art/Sprites/Packed/hero.
        /// </summary>
        public THSprite(Microsoft.Xna.Framework.Content.ContentManager content, string xmlFile, string colorScheme)
        {
            THSpriteSheetData sheetData = null;

            sheetData = (THSpriteSheetData)THXMLDataLoader.Deserialize(xmlFile, typeof(THSpriteSheetData));

            mSpriteData = sheetData.mSpriteData;

            // A failed texture load is logged as a warning and construction goes on with mTexture
            // left unset, so the animations are still built.
            try
            {
                if (!String.IsNullOrEmpty(colorScheme))
                {
                    mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteData.mTextureName + "_" + colorScheme);
                }
                else
                {
                    mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteData.mTextureName);
                }
            }
            catch (Exception e)
            {
                THDebug.PrintVerbose(THLogPriority.WARN, "Caught exception " + e.Message);
            }

            mAnimationDictionary = new Dictionary<string, THSpriteAnimation>();

            foreach (THSpriteAnimationData data in mSpriteData.mAnimations)
            {
                THSpriteAnimation animation = new THSpriteAnimation(data);
                mAnimationDictionary[data.mName] = animation;
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields by reference, so the clone shares the texture, the
        /// animation dictionary, the attachment list and the collidable objects with the original.
        /// Only value fields such as frame index and counters become independent.
        /// </summary>
        public THSprite ShallowClone()
        {
            return (THSprite)MemberwiseClone();
        }

        /// <summary>
        /// The index is an attachment point index in the current keyframe. The child is placed
        /// there at once, so it sits correctly before the next Update. An index with no matching
        /// point gives a zero offset, which puts the child at this sprite's position.
        /// </summary>
        internal override void AttachSprite(THBaseSprite sprite, int index)
        {
            THAttachedSprite attachedSprite = new THAttachedSprite();
            attachedSprite.mSprite = sprite;
            attachedSprite.mIndex = index;
            Vector2 attachPoint = GetAttachmentPoint(index);
            attachedSprite.mSprite.SetPosition(attachPoint);

            if (mAttachedSprites == null)
            {
                mAttachedSprites = new List<THAttachedSprite>();
            }

            mAttachedSprites.Add(attachedSprite);
        }

        public override int GetNumAttachedSprites()
        {
            if (mAttachedSprites == null)
            {
                return 0;
            }

            return  mAttachedSprites.Count;
        }

        /// <summary>
        /// The index counts attachment order in the list, not the attachment point index the child
        /// was given.
        /// </summary>
        public override THBaseSprite GetAttachedSprite(int index)
        {
            if (mAttachedSprites == null)
            {
                return null;
            }

            return mAttachedSprites[index].mSprite;
        }

        /// <summary>
        /// Only drops the list; the children themselves are not changed, and later
        /// GetNumAttachedSprites calls return 0.
        /// </summary>
        public override void DetachSprites()
        {
            mAttachedSprites = null;
        }

        public override THSpriteData GetSpriteData()
        {
            return mSpriteData;
        }

        /// <summary>
        /// Flags are written to every animation's collidable, not only the current one, so a later
        /// animation switch keeps them. UpdateCollisionBounds then recopies the current animation's
        /// bounds so the derived copies carry the new flags.
        /// </summary>
        public override void SetSpriteCollisionFlags(THSpriteCollisionFlags flags)
        {
            foreach (var current in mAnimationDictionary)
            {
                current.Value.SetCollisionFlags(flags);
            }

            UpdateCollisionBounds();

            base.SetSpriteCollisionFlags(flags);
        }

        public override int GetFrameIndex()
        {
            return mFrameIndex;
        }

        /// <summary>
        /// Resets mFrameCount so the newly chosen frame is timed from zero on the next Update.
        /// </summary>
        public override void SetFrameIndex(int index)
        {
            mPreviousFrameIndex = mFrameIndex;
            mFrameIndex = index;
            mFrameCount = 0.0f;
        }

        public override int GetKeyFrameCount()
        {
            return mCurrentAnimation.GetKeyFrameCount();
        }

        internal void SetFrameCount(float count)
        {
            mFrameCount = count;
        }

        public override float GetDuration()
        {
            return mCurrentAnimation.GetDuration();
        }

        public override int GetPreviousFrameIndex()
        {
            return mPreviousFrameIndex;
        }

        public THFrameData GetCurrentFrame()
        {
            if (mCurrentAnimation != null)
            {
                return mCurrentAnimation.GetKeyFrame(GetFrameIndex());
            }
            return null;
        }

        public override Texture2D GetTexture()
        {
            return mTexture;
        }

        internal void SetTexture(Texture2D texture)
        {
            mTexture = texture;
        }

        /// <summary>
        /// Returns the draw origin relative to the cropped image. When flipped, the crop offset and
        /// the origin are mirrored across the full frame size. Example: mWidth 64, mCropX 10,
        /// mUVWidth 40, mOriginX 32 gives 32-10=22 unflipped. Flipped horizontally it gives cropX
        /// 64-(10+40)=14 and originX 64-32=32, so the origin X is 18. All values are truncated to
        /// whole pixels.
        /// </summary>
        public override Vector2 GetOrigin()
        {
            THFrameData frame = GetCurrentFrame();
            if (frame != null)
            {
                float originX, cropX;

                if ((mFlip & SpriteEffects.FlipHorizontally) != 0)
                {
                    cropX = (int)frame.mWidth - (frame.mCropX + (int)frame.mUVWidth);
                    originX = (int)frame.mWidth - frame.mOriginX;
                }
                else
                {
                    cropX = (int)frame.mCropX;
                    originX = (int)frame.mOriginX;
                }

                float originY, cropY;

                if ((mFlip & SpriteEffects.FlipVertically) != 0)
                {
                    cropY = (int)frame.mHeight - (frame.mCropY + (int)frame.mUVHeight);
                    originY = (int)frame.mHeight - frame.mOriginY;
                }
                else
                {
                    cropY = (int)frame.mCropY;
                    originY = (int)frame.mOriginY;
                }

                return new Vector2((int)originX - (int)cropX, (int)originY - (int)cropY);
            }
            else
            {
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// World-space visual rectangle: the local offset rectangle moved by mPosition, then grown
        /// to cover every attached sprite's own visual bounds, including their children.
        /// </summary>
        public override RectangleF GetVisualBounds()
        {
            RectangleF rect = GetVisualBoundsOffset();

            rect.Offset(mPosition.X, mPosition.Y);

            if (mAttachedSprites != null)
            {
                foreach (THAttachedSprite attachedSprite in mAttachedSprites)
                {
                    rect = RectangleF.Union(attachedSprite.mSprite.GetVisualBounds(), rect);
                }
            }

            return rect;
        }

        /// <summary>
        /// The rectangle begins at minus the origin and is as large as the cropped source image, so
        /// it is relative to the sprite position and ignores scale and angle. With no animation it
        /// falls back to a 2x2 box centred on zero.
        /// </summary>
        public override RectangleF GetVisualBoundsOffset()
        {
            if (mCurrentAnimation != null)
            {
                Vector2 origin = -GetOrigin();
                THFrameData keyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);
                RectangleF rect = new RectangleF(origin.X, origin.Y, keyframe.mUVWidth, keyframe.mUVHeight);
                return rect;
            }
            else
            {
                RectangleF rect = new RectangleF(-1, -1, 2, 2);
                return rect;
            }
        }

        public override THCollidable GetWorldCollisionBounds()
        {
            return mWorldCollisionBounds;
        }

        public override THCollidable GetLocalCollisionBounds()
        {
            return mLocalCollisionBounds;
        }

        public THCollidable GetScaledLocalBounds()
        {
            return mScaledLocalBounds;
        }

        /// <summary>
        /// Counts the points on the current keyframe only; frames can carry different numbers of
        /// points.
        /// </summary>
        public override int GetNumAttachmentPoints()
        {
            return mCurrentAnimation.GetKeyFrame(mFrameIndex).mAttachmentPoints.Count;
        }

        /// <summary>
        /// Offset of an attachment point from the sprite position. It is mirrored for the flip,
        /// then rotated by mAngle about the sprite position. Example: point (10,-5) flipped
        /// horizontally becomes (-10,-5); rotated by pi/2 it becomes (5,-10). No animation, or an
        /// index past the frame's point count, gives Vector2.Zero.
        /// </summary>
        public override Vector2 GetAttachmentOffset(int index)
        {
            Vector2 result = Vector2.Zero;

            if (mCurrentAnimation != null)
            {
                THFrameData keyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);

                if (index < keyframe.mAttachmentPoints.Count)
                {
                    THAttachmentPointData pointData = keyframe.mAttachmentPoints[index];

                    // mFlip is compared for exact equality with each combination; None and any
                    // other value fall through to the unmirrored branch.
                    if (mFlip == SpriteEffects.FlipHorizontally)
                    {
                        result = new Vector2(-pointData.mX, pointData.mY);
                    }
                    else if (mFlip == SpriteEffects.FlipVertically)
                    {
                        result = new Vector2(pointData.mX, -pointData.mY);
                    }
                    else if (mFlip == (SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically))
                    {
                        result = new Vector2(-pointData.mX, -pointData.mY);
                    }
                    else
                    {
                        result = new Vector2(pointData.mX, pointData.mY);
                    }

                    if (mAngle != 0)
                    {
                        Matrix matRot = Matrix.CreateRotationZ(mAngle);
                        result = Vector2.Transform(result, matRot);
                    }
                }
            }

            return result;
        }

        public override Vector2 GetAttachmentPoint(int index)
        {
            return mPosition + GetAttachmentOffset(index);
        }

        /// <summary>
        /// Lookup by name; an unknown name gives a zero offset, so a child attached to it sits at
        /// this sprite's position.
        /// </summary>
        public virtual Vector2 GetAttachmentOffset(String name)
        {
            int index = GetAttachmentIndex(name);
            if (index >= 0)
            {
                return GetAttachmentOffset(index);
            }
            else
            {
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// Returns the first point on the current keyframe whose name matches, or -1 if none does.
        /// Names are looked up per frame, so the same name can give different indices on different
        /// frames.
        /// </summary>
        public override int GetAttachmentIndex(String name)
        {
            THFrameData keyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);

            for (int i = 0; i < keyframe.mAttachmentPoints.Count; ++i)
            {
                if (keyframe.mAttachmentPoints[i].mName == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public override Vector2 GetAttachmentPoint(String name)
        {
            return mPosition + GetAttachmentOffset(name);
        }

        /// <summary>
        /// The equality test skips UpdateCollisionBounds when nothing changed. SetAngle, SetScale
        /// and SetFlip below follow the same pattern.
        /// </summary>
        public override void SetPosition(Vector2 position)
        {
            if (mPosition != position)
            {
                mPosition = position;
                UpdateCollisionBounds();
            }
        }

        public override void SetAngle(float radians)
        {
            if (radians != mAngle)
            {
                mAngle = radians;
                UpdateCollisionBounds();
            }
        }

        /// <summary>
        /// Storage is left to the base class; the bounds are refreshed only after base.SetScale has
        /// stored the new value, because UpdateCollisionBounds reads mScale.
        /// </summary>
        public override void SetScale(Vector2 scale)
        {
            if (mScale != scale)
            {
                base.SetScale(scale);
                UpdateCollisionBounds();
            }
        }

        public override void SetFlip(SpriteEffects flip)
        {
            if (mFlip != flip)
            {
                mFlip = flip;
                UpdateCollisionBounds();
            }
        }

        public override THRenderType GetRenderType()
        {
            return mCurrentAnimation.mAnimationData.mRenderType;
        }

        internal void SetClipRect(ref RectangleF rect)
        {
            mClipRect = rect;
        }

        internal void SetRandomize(bool onoff)
        {
            mRandomize = onoff;
        }

        public bool GetRandomize()
        {
            return mRandomize;
        }

        public override THSpriteAnimation GetCurrentAnimation()
        {
            return mCurrentAnimation;
        }

        /// <summary>
        /// Does nothing when the animation is already current, even if restart is true, so asking
        /// for the running animation again does not rewind it. With restart false, the frame index
        /// and counters carry over from the previous animation. Any queued animation name is
        /// cleared.
        /// </summary>
        internal void PlayAnimation(THSpriteAnimation animation, bool restart)
        {
            if (animation == null || mCurrentAnimation == animation)
            {
                return;
            }

            mCurrentAnimation = animation;

            if (restart == true)
            {
                RestartAnimation();
            }

            mIsFinished = false;

            UpdateCollisionBounds();

            mQueuedAnimationName = null;
        }

        /// <summary>
        /// mCurrentAnimationName is set before the inner call, so it is updated even when that
        /// animation is already playing. An unknown name throws, unlike GetAnimation, which returns
        /// null.
        /// </summary>
        public override void PlayAnimation(String rootName, bool restart = true)
        {
            if (mAnimationDictionary.ContainsKey(rootName))
            {
                mCurrentAnimationName = rootName;

                THSpriteAnimation animation = mAnimationDictionary[rootName];

                PlayAnimation(animation, restart);
            }
            else
            {
                throw new Exception("The animation " + rootName + " is not found.");
            }
        }

        public virtual THSpriteAnimation GetAnimation(String rootName)
        {
            if (mAnimationDictionary.ContainsKey(rootName))
            {
                return mAnimationDictionary[rootName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Forward playback starts at frame 0 and reverse playback at the last frame; both also set
        /// mPreviousFrameIndex to match. The animation must have at least one frame, because the
        /// starting keyframe's delay is read.
        /// </summary>
        public override void RestartAnimation()
        {
            if (!mReverse)
            {
                mFrameIndex = 0;
                mPreviousFrameIndex = 0;
            }
            else
            {
                mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
                mPreviousFrameIndex = mFrameIndex;
            }

            THFrameData initialKeyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);
            mFrameDelay = initialKeyframe.mDelay;
            mFrameCount = 0;

            mIsFinished = false;
        }

        /// <summary>
        /// Rebuilds three derived bound sets from the animation's untransformed bounds: scaled
        /// only; rotated, scaled and flipped; and that same set moved to mPosition for world space.
        /// Each set is recopied from the source every call, so transforms never build up across
        /// calls.
        /// </summary>
        internal void UpdateCollisionBounds()
        {
            if (mCurrentAnimation == null)
            {
                return;
            }

            THCollidable localSpriteBox = mCurrentAnimation.GetLocalCollisionBounds();
            mScaledLocalBounds.CopyFrom(localSpriteBox);
            mLocalCollisionBounds.CopyFrom(localSpriteBox);
            mScaledLocalBounds.LocalScale(mScale);
            mLocalCollisionBounds.LocalRotateAndScale(mAngle, mScale, mFlip);

            // The world bounds are copied after the local bounds have been transformed, so they
            // include rotation, scale and flip before the translation.
            mWorldCollisionBounds.CopyFrom(mLocalCollisionBounds);
            mWorldCollisionBounds.Translate(mPosition);
        }

        /// <summary>
        /// Advances the animation, then moves and updates attached sprites. While paused, or with
        /// no animation, nothing happens, and attached sprites are not updated either.
        /// </summary>
        public override void Update(float elapsedFrames)
        {
            if (mPaused)
            {
                return;
            }

            if (mCurrentAnimation == null)
            {
                return;
            }

            if (mLockToBeat)
            {
                // The fraction of the current beat cycle, stretched by mTimeStretch. Example: beat
                // count 10.5, offset 0.25, stretch 2 gives 10.25/2=5.125, which becomes 0.125.
                // With a 24-frame duration that is 3 elapsed frames, which maps to frame 0 when
                // each delay is 6.
                float normBeat = ((THGame.mGame.mAudio.GetBeatCount() - mBeatOffset) / mTimeStretch) % 1.0f;

                float animDuration = mCurrentAnimation.GetDuration();

                // Reverse plays the cycle backwards: 0.125 becomes 0.875, which is 21 of 24 frames
                // and lands on frame 3 with delays of 6.
                if (mReverse)
                {
                    normBeat = 1.0f - normBeat;
                    normBeat = MathHelper.Clamp(normBeat, 0, 1);
                }

                float elapsedAnimFrames = normBeat * animDuration;

                mFrameIndex = mCurrentAnimation.ElapsedFramesToKeyFrame(elapsedAnimFrames);
            }
            else
            {
                // Time-based playback. The while loop can step several frames in one call when the
                // elapsed time is large. Example: delay 6, stretch 1.5, so 9 per frame; a count of
                // 20 steps twice and leaves 2. Because the test is strict, a count exactly equal
                // to the delay does not step yet.
                mFrameCount += elapsedFrames;
                mPreviousFrameIndex = mFrameIndex;

                //Multiply by timeStretch because we want larger values to slow the animation down.
                float timeStretchedFrameDelay = mFrameDelay * mTimeStretch;

                while (mFrameCount > timeStretchedFrameDelay)
                {
                    mFrameCount -= timeStretchedFrameDelay;

                    // Randomized playback jumps to any frame and waits a random fraction, from 0
                    // up to but not including 1, of that frame's delay. Looping and direction are
                    // ignored.
                    if (mRandomize)
                    {
                        mFrameIndex = THGame.mGame.GetDateTimeRandom().Next(mCurrentAnimation.GetKeyFrameCount());

                        THFrameData initialKeyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);

                        mFrameDelay = (float)THGame.mGame.GetDateTimeRandom().NextDouble() * initialKeyframe.mDelay;
                    }
                    else
                    {

                        if (!mReverse)
                        {
                            if (mCurrentAnimation.mAnimationData.mIsLooping)
                            {
                                mFrameIndex = (mFrameIndex + 1) % mCurrentAnimation.GetKeyFrameCount();
                            }
                            else
                            {
                                mFrameIndex += 1;
                                if (mFrameIndex >= mCurrentAnimation.GetKeyFrameCount())
                                {
                                    // A non-looping forward animation that runs past its last
                                    // frame starts the queued animation, if there is one, and
                                    // jumps to the queued frame clamped to that animation's last
                                    // frame. Otherwise it marks itself finished and holds the last
                                    // frame.
                                    if (mQueuedAnimationName != null)
                                    {
                                        PlayAnimation(mQueuedAnimationName, true);
                                        mFrameIndex = Math.Min(mQueuedAnimationFrame, mCurrentAnimation.GetKeyFrameCount() - 1);
                                    }
                                    else
                                    {
                                        mIsFinished = true;
                                        mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reverse looping wraps from frame 0 back to the last frame.
                            if (mCurrentAnimation.mAnimationData.mIsLooping)
                            {
                                mFrameIndex -= 1;
                                if (mFrameIndex < 0)
                                {
                                    mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
                                }
                            }
                            else
                            {
                                mFrameIndex -= 1;
                                if (mFrameIndex < 0)
                                {
                                    // mReverse is cleared before the queued animation starts, so
                                    // RestartAnimation starts it at frame 0 and it then plays
                                    // forward.
                                    if (mQueuedAnimationName != null)
                                    {
                                        mReverse = false;
                                        PlayAnimation(mQueuedAnimationName, true);
                                        mFrameIndex = Math.Min(mQueuedAnimationFrame, mCurrentAnimation.GetKeyFrameCount() - 1);
                                    }
                                    else
                                    {
                                        mIsFinished = true;
                                        mFrameIndex = 0;
                                    }
                                }
                            }
                        }

                        // Each step loads the delay of the frame just reached, so frames with
                        // different delays are timed one by one.
                        THFrameData keyframe = mCurrentAnimation.GetKeyFrame(mFrameIndex);
                        mFrameDelay = keyframe.mDelay;
                    }
                }
            }

            // Children are moved to the attachment points of the frame just chosen, then updated
            // with the same elapsed time. This runs in both time-based and beat-locked playback.
            if (mAttachedSprites != null)
            {
                foreach (THAttachedSprite attachedSprite in mAttachedSprites)
                {
                    Vector2 attachPoint = GetAttachmentPoint(attachedSprite.mIndex);
                    attachedSprite.mSprite.SetPosition(attachPoint);
                    attachedSprite.mSprite.Update(elapsedFrames);
                }
            }
        }

        /// <summary>
        /// Attached sprites are drawn first, so in SpriteBatch's deferred sort mode they appear
        /// beneath this sprite.
        /// </summary>
        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (mVisible && mCurrentAnimation != null)
            {
                if (mAttachedSprites != null)
                {
                    foreach (THAttachedSprite attachedSprite in mAttachedSprites)
                    {
                        attachedSprite.mSprite.Draw(spriteBatch);
                    }
                }

                RectangleF rect = (RectangleF)mCurrentAnimation.GetKeyFrame(GetFrameIndex()).GetSourceRect();

                Vector2 origin = GetOrigin();

                // mVisualOffset shifts only the drawn image, not collision or attachment points.
                // The cast truncates toward zero to whole pixels, so -3.7 becomes -3.
                Vector2 position = mPosition + mVisualOffset;

                position.X = (int)position.X;
                position.Y = (int)position.Y;

                spriteBatch.Draw(mTexture, position, (Rectangle)rect, mTint, mAngle, origin, mScale, mFlip, 0);
            }
        }
    }

    /// <summary>
    /// An attachment point given as a pixel offset from the sprite position, before flip and
    /// rotation are applied.
    /// </summary>
    public class THAttachmentPointData
    {
        [XmlAttribute]
        public string mName;
        [XmlAttribute]
        public int mX;
        [XmlAttribute]
        public int mY;

        public void CopySettings(THAttachmentPointData other)
        {
            mX = other.mX;
            mY = other.mY;
            mName = other.mName;
        }
    }

    /// <summary>
    /// One keyframe. GetSourceRect uses mU, mV and the UV size to pick the region in the texture.
    /// GetOrigin treats mCropX and mCropY as the position of that region inside a full frame of
    /// mWidth by mHeight.
    /// </summary>
    public class THFrameData
    {
        public THFrameData()
        {
            mAttachmentPoints = new List<THAttachmentPointData>();
        }

        [XmlAttribute]
        public int mWidth;
        [XmlAttribute]
        public int mHeight;
        [XmlAttribute]
        public int mOriginX;
        [XmlAttribute]
        public int mOriginY;
        [XmlAttribute]
        public int mU;
        [XmlAttribute]
        public int mV;
        [XmlAttribute]
        public int mUVWidth;
        [XmlAttribute]
        public int mUVHeight;
        [XmlAttribute]
        public int mCropX;
        [XmlAttribute]
        public int mCropY;
        [XmlAttribute]
        public String mSourceImageName;
        /// <summary>
        /// Frames to hold this keyframe at a time stretch of 1; 6 is used when the XML gives no
        /// value.
        /// </summary>
        [XmlAttribute]
        public float mDelay = 6;

        [XmlElement(typeof(THAttachmentPointData))]
        public List<THAttachmentPointData> mAttachmentPoints;

        /// <summary>
        /// Copies only the origin and the attachment points; size, texture region, crop and delay
        /// stay as they are. The points are copied one by one into new objects, so later edits to
        /// either frame do not affect the other.
        /// </summary>
        internal void CopySettings(THFrameData other)
        {
            mOriginX = other.mOriginX;
            mOriginY = other.mOriginY;
            mAttachmentPoints.Clear();
            foreach (THAttachmentPointData current in other.mAttachmentPoints)
            {
                THAttachmentPointData duplicate = new THAttachmentPointData();
                duplicate.CopySettings(current);
                mAttachmentPoints.Add(duplicate);
            }
        }

        public Rectangle GetSourceRect()
        {
            return new Rectangle(mU, mV, mUVWidth, mUVHeight);
        }
    }

    public class THSpriteCollisionData
    {
        [XmlAttribute]
        public String mName;
        [XmlAttribute]
        public THCollidableType mType = THCollidableType.RECTANGLE;
        [XmlAttribute]
        public int mX;
        [XmlAttribute]
        public int mY;
        [XmlAttribute]
        public int mWidth;
        [XmlAttribute]
        public int mHeight;
        [XmlAttribute]
        public int mRadius;
        /// <summary>
        /// Serialized under the attribute name mColFlags, not the field name.
        /// </summary>
        [XmlAttribute("mColFlags")]
        public uint mCollisionFlags;

        public void CopySettings(THSpriteCollisionData other)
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
    }

    /// <summary>
    /// Wraps the list so each entry is serialized as its own THSpriteCollisionData element.
    /// </summary>
    public class THSpriteCollisionList
    {
        [XmlElement(typeof(THSpriteCollisionData))]
        public List<THSpriteCollisionData> mList;

        public THSpriteCollisionList()
        {
            mList = new List<THSpriteCollisionData>();
        }
    }

    public class THSpriteAnimationData
    {
        public THSpriteAnimationData()
        {
            mCollisionList = new THSpriteCollisionList();
            mFramesList = new List<THFrameData>();
        }

        [XmlAttribute]
        public string mName;
        [XmlAttribute]
        public THRenderType mRenderType = THRenderType.Alpha;
        [XmlAttribute]
        public bool mIsLooping;
        /// <summary>
        /// Has no XML attribute marker, so XmlSerializer writes this public field as a child
        /// element.
        /// </summary>
        public string mCSVName;
        [XmlElement]
        public THSpriteCollisionList mCollisionList;
        [XmlElement(typeof(THFrameData))]
        public List<THFrameData> mFramesList;

        /// <summary>
        /// Copies looping, render type and a full copy of the collision list, but not the name or
        /// mCSVName. Frames are copied pairwise only up to the shorter list. Example: 4 local
        /// frames and 6 source frames update the first 4; no frames are added or removed.
        /// </summary>
        internal void CopySettings(THSpriteAnimationData other)
        {
            mIsLooping = other.mIsLooping;
            mRenderType = other.mRenderType;

            mCollisionList.mList.Clear();
            foreach (THSpriteCollisionData currentCollision in other.mCollisionList.mList)
            {
                THSpriteCollisionData collisionDuplicate = new THSpriteCollisionData();
                collisionDuplicate.CopySettings(currentCollision);
                mCollisionList.mList.Add(collisionDuplicate);
            }

            int minFrames = Math.Min(mFramesList.Count, other.mFramesList.Count);
            for (int i = 0; i < minFrames; ++i)
            {
                THFrameData myFrame = mFramesList[i];
                THFrameData otherFrame = other.mFramesList[i];

                myFrame.CopySettings(otherFrame);
            }
        }
    }
    
    /// <summary>
    /// Runtime wrapper over animation data. It caches the total duration and the combined collision
    /// bounds when it is built, so later changes to the frame delays or collision list are not
    /// reflected.
    /// </summary>
    class THSpriteAnimation
    {
        public THSpriteAnimationData mAnimationData;

        private THCollidable mLocalCollisionBounds;

        private float mDuration;

        public THSpriteAnimation(THSpriteAnimationData animationData)
        {
            mAnimationData = animationData;

            mLocalCollisionBounds = ComputeTotalCollisionBounds();

            foreach (THFrameData keyframe in mAnimationData.mFramesList)
            {
                // The duration is the sum of all keyframe delays; three frames of 6 give 18.
                mDuration += keyframe.mDelay;
            }
        }

        internal void SetCollisionFlags(THSpriteCollisionFlags flags)
        {
            mLocalCollisionBounds.mCollisionFlags = (uint)flags;
        }

        public int GetKeyFrameCount()
        {
            return mAnimationData.mFramesList.Count;
        }

        public float GetDuration()
        {
            return mDuration;
        }

        public THFrameData GetKeyFrame(int keyframe)
        {
            return mAnimationData.mFramesList[keyframe];
        }

        /// <summary>
        /// Finds the keyframe active after a given number of elapsed frames by adding up delays.
        /// Example with delays 6, 6 and 12: 5 gives frame 0, 6 gives frame 1, 13 gives frame 2.
        /// Values at or past the total of 24, and any call on an empty list, give 0.
        /// </summary>
        public int ElapsedFramesToKeyFrame(float elapsedFrames)
        {
            float accumulatedDelay = 0;

            for (int i = 0; i < mAnimationData.mFramesList.Count; ++i)
            {
                accumulatedDelay += mAnimationData.mFramesList[i].mDelay;

                if (elapsedFrames < accumulatedDelay)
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
        /// No collision entries give a default collidable, and one entry gives a collidable built
        /// from it. More than one gives a MULTI collidable with one child per entry, in list order.
        /// HasMultiCollision uses the same count test.
        /// </summary>
        public THCollidable ComputeTotalCollisionBounds()
        {
            THCollidable collisionBounds;
            THSpriteCollisionData collisionData;

            collisionBounds = new THCollidable();

            if (mAnimationData.mCollisionList.mList.Count > 0)
            {
                collisionData = mAnimationData.mCollisionList.mList[0];

                if (mAnimationData.mCollisionList.mList.Count == 1)
                {
                    collisionBounds = new THCollidable(collisionData);
                }
                else if (mAnimationData.mCollisionList.mList.Count > 1)
                {
                    THCollidable multiCollisionBounds = new THCollidable(THCollidableType.MULTI, mAnimationData.mCollisionList.mList.Count);
                    collisionBounds = multiCollisionBounds;

                    for (int i = 0; i < mAnimationData.mCollisionList.mList.Count; ++i)
                    {
                        collisionData = mAnimationData.mCollisionList.mList[i];
                        multiCollisionBounds.SetChild(new THCollidable(collisionData), i);
                    }
                }
            }
            else
            {
                collisionBounds = new THCollidable();
            }

            return collisionBounds;
        }

        public bool HasMultiCollision()
        {
            return mAnimationData.mCollisionList.mList.Count > 1;
        }
    }

    /// <summary>
    /// One sprite in a chain. It keeps a rest distance to its parent and the per-frame velocity
    /// from its last step, so motion carries over from one update to the next.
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
        /// Moves the sprite with no constraint. The step is drag times the previous velocity times
        /// elapsed frames, plus gravity times elapsed frames squared. The drag value scales the
        /// carried velocity directly: 1 keeps all of it, 0.9 keeps 90 percent.
        /// </summary>
        internal void Verlet(float elapsedFrames)
        {
            // Verlet integration; for readability the equation has been split into multiple steps

            //position + (position - lastPosition) * (1 - drag) * elapsedSeconds + gravity * elapsedSeconds * elapsedSeconds

            Vector2 originalPos = mSprite.GetPosition();

            Vector2 velocity = new Vector2(0.0f, mOwner.GetGravity());
            Vector2 velocityTimesDrag = (mOwner.GetDrag() * mPreviousVelocity * elapsedFrames);
            // Example: drag 0.9, previous velocity (2,0), gravity 0.5, one elapsed frame gives a
            // step of (1.8,0.5). That step also becomes the new velocity.
            Vector2 gravityFrames = velocity * elapsedFrames * elapsedFrames;

            Vector2 delta = velocityTimesDrag + gravityFrames;

            Vector2 newPos = mSprite.GetPosition() + delta;
            //
            // Calculate what velocity was from current and previous position
            // This also reverses the equation above, where we solved for position
            Vector2 moveDistance = newPos - mSprite.GetPosition();

            // With zero elapsed frames the velocity is reset to zero instead of dividing by zero.
            if (elapsedFrames > 0)
            {
              mPreviousVelocity = moveDistance / elapsedFrames;                
            }
            else
            {
                mPreviousVelocity = Vector2.Zero;
            }
            // set new position
            mSprite.SetPosition(newPos);
        }

        /// <summary>
        /// Places the child exactly at its rest distance from the parent position, along the line
        /// it already lies on. The child should not sit exactly on the parent, because that line
        /// would have no direction.
        /// </summary>
        public static void Constrain(Vector2 parentPos, THSpriteChainLink child)
        {
            Vector2 heading = child.mSprite.GetPosition() - parentPos;
            heading.Normalize();
            heading *= child.mDistanceFromParent;
            Vector2 newPos = parentPos + heading;
            child.mSprite.SetPosition(newPos);
        }

        /// <summary>
        /// Moves both ends by half the error, so the pair reaches the rest distance while keeping
        /// its midpoint. Example: parent (0,0), child (10,0), rest 6 gives an error of 0.4, and the
        /// parent moves to (2,0) and the child to (8,0). The two must not share a position, because
        /// currentDistance is the divisor.
        /// </summary>
        public static void Constrain(THSpriteChainLink parent, THSpriteChainLink child)
        {
            Vector2 parentPos = parent.mSprite.GetPosition();
            Vector2 childPos = child.mSprite.GetPosition();

            Vector2 difference = childPos - parentPos;

            float currentDistance = difference.Length();
            float error = (currentDistance - child.mDistanceFromParent) / currentDistance;

            parentPos += difference * 0.5f * error;
            childPos -= difference * 0.5f * error;

            parent.mSprite.SetPosition(parentPos);
            child.mSprite.SetPosition(childPos);
        }

        //Keep the child within a certain distance of the parent.
        //If the child is too far away, move it toward the parent.
        internal void UpdateUnidirectional(Vector2 parentPos, float elapsedFrames)
        {
            // Verlet integration; for readability the equation has been split into multiple steps

            //position + (position - lastPosition) * (1 - drag) * elapsedSeconds + gravity * elapsedSeconds * elapsedSeconds

            Vector2 originalPos = mSprite.GetPosition();

            Vector2 velocity = new Vector2(0.0f, mOwner.GetGravity());
            Vector2 velocityTimesDrag = (mOwner.GetDrag() * mPreviousVelocity * elapsedFrames);
            Vector2 gravityFrames = velocity * elapsedFrames * elapsedFrames;

            Vector2 delta = velocityTimesDrag + gravityFrames;

            Vector2 newPos = mSprite.GetPosition() + delta;
            //
            // Calculate what velocity was from current and previous position
            // This also reverses the equation above, where we solved for position
            Vector2 moveDistance = newPos;

            // After integrating, the predicted point is pushed or pulled onto the circle of rest
            // distance around parentPos. The link therefore always ends exactly
            // mDistanceFromParent away, whether the prediction was nearer or farther.
            Vector2 heading = moveDistance - parentPos;
            heading.Normalize();
            heading *= mDistanceFromParent;
            newPos = parentPos + heading;

            // The velocity comes from the actual move from the starting position, including the
            // constraint correction, so the pull toward the parent feeds into the next step.
            moveDistance = newPos - originalPos;

            if (elapsedFrames > 0)
            {
                mPreviousVelocity = moveDistance / elapsedFrames;

                if (mVelocityAligned && mPreviousVelocity != Vector2.Zero)
                {
                    Vector2 normalizedVelocity = Vector2.Normalize(mPreviousVelocity);
                    // Rotates the sprite so its unrotated up direction, negative Y, points along
                    // the motion. Moving up (0,-1) gives angle 0, moving right (1,0) gives pi/2,
                    // and moving down (0,1) gives pi.
                    float angle = (float)Math.Atan2(normalizedVelocity.X, -normalizedVelocity.Y);
                    mSprite.SetAngle(angle);
                }
            }
            else
            {
                mPreviousVelocity = Vector2.Zero;
            }


            // set new position
            mSprite.SetPosition(newPos);
            // The position is set before the sprite's own Update, so any sprites attached to it
            // are placed relative to the new position.
            mSprite.Update(elapsedFrames);
        }

        /// <summary>
        /// Runs the sprite's animation update alone, with no integration or constraint.
        /// </summary>
        internal void UpdateSprite(float elapsedFrames)
        {
            mSprite.Update(elapsedFrames);
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            mSprite.Draw(spriteBatch);
        }
    }
}
