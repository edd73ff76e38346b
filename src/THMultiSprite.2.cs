/*
 * Loads a multi-part sprite from two XML files: a packed sprite sheet and a description of its
 * layers, collision shapes, attachment points (muzzles), keyframed animations and draw order. It
 * then builds a layer hierarchy that registers itself back into the lookup tables here. Each
 * Update advances the current animation state, optionally cross-fades it with the previous one,
 * and pushes the evaluated transforms down from the root layer. That pass refreshes the
 * world-space collision children and muzzle outputs, and Draw renders layers in draw order. The
 * remaining classes are the XmlSerializer shapes of the description file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    #region SKETCH_DATA
    /// <summary>
    /// A sprite made of many hierarchical layers driven by keyframed animations, exposing collision
    /// and attachment points in world space through the THBaseSprite overrides.
    /// </summary>
    class THMultiSprite : THBaseSprite
    {
        private THMultiSpriteData mMultiSpriteData = null;    

        // Data extracted for convenient access
        private THMSHierarchyLayer mHierarchyRoot = null;
        private List<THMSHierarchyLayer> mHierarchyLayers = null;
        private Dictionary<string, THMSHierarchyLayer> mHierarchyDictionary = null;
        private List<THMSHierarchyLayer> mProxyLayers = null;
        private Dictionary<string, THMSHierarchyLayer> mProxyDictionary = null;
        /// <summary>
        /// Layers in the order Draw renders them: either the draw-order list from the data, or the
        /// order in which AddRenderLayer was called when no draw order is given.
        /// </summary>
        private List<THMSHierarchyLayer> mRenderLayers = new List<THMSHierarchyLayer>();
        /// <summary>
        /// Render layers keyed by their animation index, filled by AddRenderLayer and used to
        /// resolve the draw-order entries.
        /// </summary>
        private Dictionary<int, THMSHierarchyLayer> mRenderLayerDictionary = new Dictionary<int, THMSHierarchyLayer>();
        private List<THMSHierarchyLayer> mObjectLayers = null;
        private List<THMSCollisionData> mCollisionData = null;
        private Dictionary<string, THMSCollisionData> mCollisionDictionary = null;
        private List<THMSMuzzleData> mMuzzleData = null;

        private THCollidable mWorldCollisionBounds = null;
        /// <summary>
        /// World-space muzzle results, one per entry of mMuzzleData at the same index, rewritten by
        /// ApplyMuzzleTransform; mMuzzleDictionary maps names to these output objects, not to the
        /// source data.
        /// </summary>
        private List<THMSMuzzleData> mOutMuzzles = null;
        private Dictionary<string, THMSMuzzleData> mMuzzleDictionary = null;

        private Dictionary<string, THMultiSpriteAnimation> mAnimationDictionary = null;
        private List<THMultiSpriteAnimation> mAnimationList = null;

        private bool mPauseTransformAnimation = false;
        private bool mPauseProxyAnimation = false;
        private bool mEnableScaleRandomization = true;

        /// <summary>
        /// Animation frames per second from the data; Update scales game frames by mFPS / 60, so 15
        /// gives a quarter animation frame per game frame.
        /// </summary>
        private float mFPS = 60.0f;
        /// <summary>
        /// Leftover game frames below mFramesPerUpdate, carried between Update calls so only whole
        /// steps are applied.
        /// </summary>
        private float mFrameAccumulator = 0.0f;
        private float mFramesPerUpdate = 1.0f;
        /// <summary>
        /// Length of the current cross-fade, paired with mCurrentBlendFrames, which counts down to
        /// zero in Update.
        /// </summary>
        private float mTotalBlendFrames = 0.0f;
        private float mCurrentBlendFrames = 0.0f;

        /// <summary>
        /// Animation, frame count and finished flag for the playing animation; the previous state
        /// is kept only to blend from during a cross-fade.
        /// </summary>
        private THMultiSpriteAnimationState mCurrentAnimationState;
        private THMultiSpriteAnimationState mPreviousAnimationState;

        /// <summary>
        /// Both paths are read as XML files; the texture is loaded from Art/Sprites/Packed using
        /// the sheet's texture name, and the first animation becomes current.
        /// </summary>
        public THMultiSprite(ContentManager content, string multiSpriteXML, string spriteSheetXML)
        {
            THSpriteSheetData spriteSheetData = (THSpriteSheetData)THXMLDataLoader.Deserialize(spriteSheetXML, typeof(THSpriteSheetData));
            Texture2D texture = content.Load<Texture2D>("Art/Sprites/Packed/" + spriteSheetData.mSpriteData.mTextureName);
            mMultiSpriteData = (THMultiSpriteData)THXMLDataLoader.Deserialize(multiSpriteXML, typeof(THMultiSpriteData));

            // Extract path
            string assetPath = Path.GetDirectoryName(multiSpriteXML);
            // Drops the first eight characters so the path becomes relative to the content root,
            // e.g. "Content\Sprites\Boss" becomes "Sprites\Boss".
            assetPath = assetPath.Remove(0, "Content\\".Length);
            
            mHierarchyLayers = new List<THMSHierarchyLayer>();
            mHierarchyDictionary = new Dictionary<string, THMSHierarchyLayer>();
            mProxyLayers = new List<THMSHierarchyLayer>();
            mProxyDictionary = new Dictionary<string, THMSHierarchyLayer>();
            mObjectLayers = new List<THMSHierarchyLayer>();
            // The root is built from the first hierarchy entry, with this sprite passed as owner,
            // before the draw-order lookup below runs.
            mHierarchyRoot = new THMSHierarchyLayer(this, null, content, assetPath, mMultiSpriteData.mHierarchyData.mLayers[0], spriteSheetData.mSpriteData, texture);

            // With draw-order data present, mRenderLayers is rebuilt from it. Otherwise it keeps
            // the insertion order from AddRenderLayer.
            if (mMultiSpriteData.mDrawOrderData != null && mMultiSpriteData.mDrawOrderData.mLayers != null && mMultiSpriteData.mDrawOrderData.mLayers.Count > 0)
            {
                if (mRenderLayers.Count > 0)
                {
                    mRenderLayers.Clear();
                }
                foreach (THMSDrawOrderLayerData drawOrderLayer in mMultiSpriteData.mDrawOrderData.mLayers)
                {
                    // Each draw-order index must already be a key in mRenderLayerDictionary, which
                    // only AddRenderLayer fills; a missing index throws KeyNotFoundException.
                    THMSHierarchyLayer renderLayer = mRenderLayerDictionary[drawOrderLayer.mAnimationIndex];
                    mRenderLayers.Add(renderLayer);
                }
            }

            mFPS = mMultiSpriteData.mFPS;
            // Collision Data
            mCollisionData = mMultiSpriteData.mCollisionData;
            mCollisionDictionary = new Dictionary<string, THMSCollisionData>();

            foreach (THMSCollisionData collision in mCollisionData)
            {
                mCollisionDictionary[collision.mName] = collision;
            }

            // One MULTI collidable with a child per collision entry, so a child's index equals its
            // index in mCollisionData, which ApplyCollisionTransform relies on.
            mWorldCollisionBounds = new THCollidable(THCollidableType.MULTI, mCollisionData.Count);
            for (int i = 0; i < mCollisionData.Count; ++i)
            {
                THCollidable child = new THCollidable(mCollisionData[i]);
                mWorldCollisionBounds.SetChild(child, i);
            }

            // Muzzle Data
            mMuzzleData = mMultiSpriteData.mMuzzleData;
            mOutMuzzles = new List<THMSMuzzleData>();
            mMuzzleDictionary = new Dictionary<string, THMSMuzzleData>();
            foreach (THMSMuzzleData muzzle in mMuzzleData)
            {
                // Output muzzles start as new, default objects and hold world values only after
                // ApplyMuzzleTransform has run for their index.
                THMSMuzzleData newMuzzle = new THMSMuzzleData();
                mOutMuzzles.Add(newMuzzle);
                mMuzzleDictionary[muzzle.mName] = newMuzzle;
            }

            // Animation and Animation State
            mAnimationDictionary = new Dictionary<string, THMultiSpriteAnimation>();
            mAnimationList = new List<THMultiSpriteAnimation>();

            foreach (THMSAnimationData animationData in mMultiSpriteData.mAnimationData)
            {
                THMultiSpriteAnimation anim = new THMultiSpriteAnimation(this, animationData);
                mAnimationList.Add(anim);
                mAnimationDictionary[animationData.mName] = anim;
            }

            // Throws if the data holds no animations.
            mCurrentAnimationState.mAnimation = mAnimationList[0];
        }

        public THMSCollisionData GetCollision(string name)
        {
            if (mCollisionDictionary.ContainsKey(name))
            {
                return mCollisionDictionary[name];
            }
            return null;
        }

        /// <summary>
        /// Checks the dictionary first, then scans for the position. With duplicate names it
        /// returns the first match, while GetCollision returns the last one registered; -1 when
        /// absent.
        /// </summary>
        public int GetCollisionIndex(string name)
        {
            if (mCollisionDictionary.ContainsKey(name))
            {
                for (int i = 0; i < mCollisionData.Count; ++i)
                {
                    THMSCollisionData collision = mCollisionData[i];
                    if (collision.mName == name)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Moves collision entry index into world space by translating its local center through
        /// parentTransform and writes the result back into the matching child of
        /// mWorldCollisionBounds.
        /// </summary>
        internal void ApplyCollisionTransform(int index, Matrix parentTransform, SpriteEffects flip)
        {
            THMSCollisionData data = mCollisionData[index];
            THCollidable collision = mWorldCollisionBounds.GetChildCollision(index);
            
            Vector3 center = new Vector3(data.mCenterX, data.mCenterY, 0.0f);
            // A horizontally flipped sprite mirrors the local center across the layer origin
            // before the parent transform is applied.
            if ((flip & SpriteEffects.FlipHorizontally) != 0)
            {
                center.X *= -1.0f;
            }

            Matrix xform = Matrix.CreateTranslation(center);
            Matrix world = xform * parentTransform;

            Vector3 pos = world.Translation;
            collision.mCenter.X = pos.X;
            collision.mCenter.Y = pos.Y;
            collision.mCollisionFlags = data.mCollisionFlags;

            mWorldCollisionBounds.SetChildCollision(index, collision);
        }

        /// <summary>
        /// Computes world position and angle for muzzle index from its local data, the parent
        /// transform and rotation, and the flip, storing them in the output muzzle rather than the
        /// source data.
        /// </summary>
        internal void ApplyMuzzleTransform(int index, Matrix parentTransform, float parentRotation, SpriteEffects flip)
        {
            THMSMuzzleData data = mMuzzleData[index];
            THMSMuzzleData spriteData = mOutMuzzles[index];
            
            Vector3 center = new Vector3(data.mX, data.mY, 0.0f);

            float angle = data.mAngle;
            if ((flip & SpriteEffects.FlipHorizontally) != 0)
            {
                center.X *= -1.0f;
                // Mirrors the angle across the vertical axis while keeping it within [-Pi, Pi]:
                // Pi/6 becomes 5Pi/6 and -Pi/6 becomes -5Pi/6.
                angle = MathHelper.WrapAngle(angle);
                
                if (angle >= 0.0f)
                {
                    angle = MathHelper.Pi - angle;
                }
                else
                {
                    angle = -MathHelper.Pi - angle;
                }
            }
            // The parent rotation is added after mirroring, so it is not itself flipped here.
            spriteData.mAngle = angle + parentRotation;

            Matrix xform = Matrix.CreateTranslation(center);
            Matrix world = xform * parentTransform;

            Vector3 pos = world.Translation;
            spriteData.mX = pos.X;
            spriteData.mY = pos.Y;
        }

        #region HIERARCHY_INFO
        internal void AddHierarchyLayer(THMSHierarchyLayer layer)
        {
            mHierarchyLayers.Add(layer);
            
            if (!String.IsNullOrEmpty(layer.GetName()))
            {
                mHierarchyDictionary[layer.GetName()] = layer;
            }
        }

        /// <summary>
        /// Every layer is indexed by animation index; it joins the render list directly only when
        /// no draw order exists, otherwise the constructor orders the list.
        /// </summary>
        internal void AddRenderLayer(THMSHierarchyLayer layer)
        {
            mRenderLayerDictionary[layer.mAnimationIndex] = layer;
            if (mMultiSpriteData.mDrawOrderData == null || mMultiSpriteData.mDrawOrderData.mLayers == null || mMultiSpriteData.mDrawOrderData.mLayers.Count == 0)
            {
                mRenderLayers.Add(layer);
            }
        }

        internal void AddProxyLayer(THMSHierarchyLayer layer)
        {
            mProxyLayers.Add(layer);
            mProxyDictionary[layer.GetName()] = layer;
        }

        internal void AddObjectLayer(THMSHierarchyLayer layer)
        {
            mObjectLayers.Add(layer);
        }

        public List<THMSHierarchyLayer> GetObjectLayers()
        {
            return mObjectLayers;
        }

        internal void GetObjectsByName(String name, List<THGameObject> outObjects)
        {
            foreach (THMSHierarchyLayer layer in mObjectLayers)
            {
                if (layer.GetName() == name)
                {
                    outObjects.Add(layer.mObject);
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first object layer with the name, or null.
        /// </summary>
        public THGameObject GetObjectByName(String name)
        {
            foreach (THMSHierarchyLayer layer in mObjectLayers)
            {
                if (layer.GetName() == name)
                {
                    return layer.mObject;
                }
            }

            return null;
        }

        public THMSHierarchyLayer GetProxyLayer(String name)
        {
            if (mProxyDictionary.ContainsKey(name))
            {
                return mProxyDictionary[name];
            }
            return null;
        }

        internal void GetSpritesByName(String name, List<THSprite> outSprites)
        {
            foreach (THMSHierarchyLayer layer in mProxyLayers)
            {
                if (layer.GetName() == name)
                {
                    outSprites.Add(layer.mSprite);
                }
            }
        }

        internal void GetProxiesByName(String name, List<THMSHierarchyLayer> outProxies)
        {
            foreach (THMSHierarchyLayer layer in mProxyLayers)
            {
                if (layer.GetName() == name)
                {
                    outProxies.Add(layer);
                }
            }
        }

        public int GetLayerCount()
        {
            return mHierarchyLayers.Count;
        }

        public THMSHierarchyLayer GetLayer(int i)
        {
            return mHierarchyLayers[i];
        }

        public THMSHierarchyLayer GetLayer(string name)
        {
            if (mHierarchyDictionary.ContainsKey(name))
            {
                return mHierarchyDictionary[name];
            }
            return null;
        }
        #endregion

        #region GAMEOBJECT_OVERRIDES
        public override int GetNumAttachmentPoints()
        {
            return mOutMuzzles.Count;
        }

        /// <summary>
        /// Returns the world-space position last written by ApplyMuzzleTransform.
        /// </summary>
        public override Vector2 GetAttachmentPoint(int index)
        {
            THMSMuzzleData muzzle = mOutMuzzles[index];
            return new Vector2(muzzle.mX, muzzle.mY);
        }

        /// <summary>
        /// Unknown names throw KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public override Vector2 GetAttachmentPoint(string name)
        {
            THMSMuzzleData muzzle = mMuzzleDictionary[name];
            return new Vector2(muzzle.mX, muzzle.mY);
        }

        public THMSMuzzleData GetMuzzle(string name)
        {
            return mMuzzleDictionary[name];
        }

        public override THCollidable GetWorldCollisionBounds()
        {
            return mWorldCollisionBounds;
        }

        /// <summary>
        /// Copies the world bounds and shifts them by the negated sprite position, giving bounds
        /// relative to mPosition.
        /// </summary>
        public override THCollidable GetLocalCollisionBounds()
        {
            THCollidable local = new THCollidable(THCollidableType.MULTI);
            local.CopyFrom(mWorldCollisionBounds);
            local.Translate(mPosition * -1.0f);
            return local;
        }

        /// <summary>
        /// Reports the camera's pixel bounds, so the sprite's visual extent is treated as the whole
        /// visible area.
        /// </summary>
        public override RectangleF GetVisualBounds()
        {
            return THGame.GetGameplay().GetCamera().GetPixelBounds();
        }
        #endregion

        #region ANIMATION_INFO_AND_CONTROL
        public float GetPreviousFrame()
        {
            return mCurrentAnimationState.mPreviousFrameCount;
        }

        public float GetCurrentFrame()
        {
            return mCurrentAnimationState.mFrameCount;
        }

        internal void SetPauseTransformAnimation(bool onoff)
        {
            mPauseTransformAnimation = onoff;
        }

        public bool GetPauseTransformAnimation()
        {
            return mPauseTransformAnimation;
        }

        internal void SetPauseProxyAnimation(bool onoff)
        {
            mPauseProxyAnimation = onoff;
        }

        public bool GetPauseProxyAnimation()
        {
            return mPauseProxyAnimation;
        }

        public override int GetFrameIndex()
        {
            return (int)mCurrentAnimationState.mFrameCount;
        }

        public override int GetPreviousFrameIndex()
        {
            return (int)mCurrentAnimationState.mPreviousFrameCount;
        }

        internal void EnableScaleRandomization(bool onoff)
        {
            mEnableScaleRandomization = onoff;
        }

        public bool GetScaleRandomizationEnabled()
        {
            return mEnableScaleRandomization;
        }

        /// <summary>
        /// Sets a cross-fade of blendFrames game frames from the playing animation into the named
        /// one; 0 means no blend.
        /// </summary>
        internal void PlayAnimation(String name, bool restart, float blendFrames)
        {
            mTotalBlendFrames = blendFrames;
            mCurrentBlendFrames = blendFrames;
            PlayAnimation(name, restart);
        }

        public override void PlayAnimation(String name, bool restart)
        {
            if (mAnimationDictionary.ContainsKey(name))
            {
                // Saves the outgoing state so Update can keep advancing and blending it while
                // mCurrentBlendFrames is above zero.
                mPreviousAnimationState = mCurrentAnimationState;
                
                mCurrentAnimationState.mAnimation = mAnimationDictionary[name];
                mCurrentAnimationState.mIsFinished = false;
                mIsFinished = false;
                // Without restart, the frame count is left unchanged, so the new animation starts
                // from the same frame number as the old one.
                if (restart)
                {
                    if (mReverse)
                    {
                        mCurrentAnimationState.mFrameCount = mCurrentAnimationState.mAnimation.GetDuration();
                    }
                    else
                    {
                        mCurrentAnimationState.mFrameCount = 0.0f;
                    }
                }
            }
            else
            {
                throw new Exception(String.Format("The animation {0} is not found.", name));
            }
        }

        internal void SetLooping(bool onoff)
        {
            mCurrentAnimationState.mAnimation.SetLooping(onoff);
        }

        public float GetFrameRate()
        {
            return mFPS;
        }

        public override float GetDuration()
        {
            return mCurrentAnimationState.mAnimation.GetDuration();
        }

        /// <summary>
        /// Pauses the sprite, so Update returns early and the pose set here stays, then evaluates
        /// and applies that frame without blending and refreshes collision bounds.
        /// </summary>
        internal void GoToFrame(float frame)
        {
            SetPaused(true);

            mCurrentAnimationState.mAnimation.EvaluateAnimation(frame);
            mCurrentAnimationState.mPreviousFrameCount = mCurrentAnimationState.mFrameCount;
            mCurrentAnimationState.mFrameCount = frame;

            Matrix parentMatrix = Matrix.CreateTranslation(new Vector3(mPosition, 0.0f));
            mHierarchyRoot.UpdateTransforms(parentMatrix, mCurrentAnimationState.mAnimation, mFlip);
            mWorldCollisionBounds.UpdateMultiCollidableBounds();
        }

        public override void Update(float elapsedFrames)
        {
            if (mPaused)
            {
                return;
            }

            Matrix parentMatrix = Matrix.CreateTranslation(new Vector3(mPosition, 0.0f));

            // Only whole multiples of mFramesPerUpdate are consumed: with 0.3 stored and 1.6
            // elapsed, one step of 1.0 runs and 0.9 carries over.
            mFrameAccumulator += elapsedFrames;
            elapsedFrames = 0.0f;
            while (mFrameAccumulator >= mFramesPerUpdate)
            {
                elapsedFrames += mFramesPerUpdate;
                mFrameAccumulator -= mFramesPerUpdate;
            }

            // Time stretch divides the step, so a stretch of 2 halves playback speed; the FPS
            // modifier scales animation frames only.
            float modifier = mFPS / 60.0f;
            elapsedFrames /= mTimeStretch;

            if (!mPauseTransformAnimation)
            {
                mCurrentAnimationState.Update(elapsedFrames * modifier, mReverse);
                // The blend counter counts down in game frames, not animation frames, so
                // cross-fade length does not depend on mFPS.
                mCurrentBlendFrames -= elapsedFrames;
                if (mCurrentBlendFrames > 0.0f)
                {
                    mPreviousAnimationState.Update(elapsedFrames * modifier, mReverse);
                }
                else
                {
                    mCurrentBlendFrames = 0.0f;
                }
            }

            mIsFinished = mCurrentAnimationState.mIsFinished;
            mCurrentAnimationState.mAnimation.EvaluateAnimation(mCurrentAnimationState.mFrameCount);
            if (mCurrentBlendFrames > 0.0f)
            {
                mPreviousAnimationState.mAnimation.EvaluateAnimation(mPreviousAnimationState.mFrameCount);
                // Weight toward the new animation: with 10 total and 4 remaining, blendVal is 0.6.
                float blendVal = 1.0f - MathHelper.Clamp(mCurrentBlendFrames / mTotalBlendFrames, 0.0f, 1.0f);
                mHierarchyRoot.UpdateTransforms(parentMatrix, mPreviousAnimationState.mAnimation, mCurrentAnimationState.mAnimation, blendVal, mFlip);
            }
            else
            {
                mHierarchyRoot.UpdateTransforms(parentMatrix, mCurrentAnimationState.mAnimation, mFlip);
            }
            mWorldCollisionBounds.UpdateMultiCollidableBounds();

            // Proxy sprites advance by the time-stretched step without the FPS modifier, even
            // while transform animation is paused.
            if (!mPauseProxyAnimation)
            {
                // Update Multisprite proxies
                foreach (THMSHierarchyLayer layer in mProxyLayers)
                {
                    layer.mSprite.Update(elapsedFrames);
                }
            }
        }

        /// <summary>
        /// Layers are drawn in list order through the caller's SpriteBatch.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < mRenderLayers.Count; ++i)
            {
                mRenderLayers[i].Draw(spriteBatch);
            }
        }
        #endregion
    }
    #endregion

    #region MULTISPRITE_ANIMATION_INFORMATION_AND_CONTROL
    /// <summary>
    /// Keyframe channels for one layer of one animation, read from XML; a layer's index in the
    /// animation's layer list is the index its transform is stored under.
    /// </summary>
    public class THMSAnimationLayerData
    {
        [XmlAttribute("mAnimationIndex")]
        public int mAnimationIndex = 0;

        [XmlAttribute("mProxyName")]
        public string mProxyName;

        [XmlAttribute("mObjName")]
        public string mObjName;

        [XmlElement("TranslationKey")]
        public List<THVector2Key> mTranslationKeys = null;

        [XmlElement("RotationKey")]
        public List<THFloatKey> mRotationKeys = null;

        [XmlElement("ScaleKey")]
        public List<THVector2Key> mScaleKeys = null;

        [XmlElement("FlipHKey")]
        public List<THBoolKey> mFlipHKeys = null;

        [XmlElement("FlipVKey")]
        public List<THBoolKey> mFlipVKeys = null;

        [XmlElement("VisibilityKey")]
        public List<THBoolKey> mVisibilityKeys = null;

        [XmlElement("AlphaKey")]
        public List<THFloatKey> mAlphaKeys = null;
        
        public Vector2 mOrigin = Vector2.Zero;
    }

    public class THMSAnimationData
    {
        [XmlAttribute("mName")]
        public string mName;

        [XmlAttribute("mDuration")]
        public float mDuration = 0;

        [XmlAttribute("mPosX")]
        public float mPosX = 0;

        [XmlAttribute("mPosY")]
        public float mPosY = 0;

        [XmlElement("Layer")]
        public List<THMSAnimationLayerData> mLayers = null;
    }

    /// <summary>
    /// Evaluates one animation's keyframes into a transform per layer at a given frame; the
    /// hierarchy reads those transforms by index and LerpTransform blends two animations.
    /// </summary>
    class THMultiSpriteAnimation
    {
        private const float ANIM_FRAME_RATE = 15.0f;
        private const float FRAMES_PER_UPDATE = 4.0f;

        private THMSAnimationData mAnimationData = null;
        private THMultiSprite mMultiSprite = null;
        private THMSTransform[] mTransforms = null;
        private bool mIsLooping = true;

        public THMultiSpriteAnimation(THMultiSprite owner, THMSAnimationData animationData)
        {
            mMultiSprite = owner;
            mAnimationData = animationData;
            mTransforms = new THMSTransform[animationData.mLayers.Count];
        }

        internal void SetLooping(bool onoff)
        {
            mIsLooping = onoff;
        }

        public bool GetLooping()
        {
            return mIsLooping;
        }

        public Vector2 GetTopLayerOffset()
        {
            // Root translation at frame 0, subtracted during evaluation so the root starts at zero
            // offset from the sprite position.
            Vector2 retVal = THVector2Channel.Evaluate(0.0f, mAnimationData.mLayers[0].mTranslationKeys);
            return retVal;
        }

        /// <summary>
        /// Scale defaults to (1,1), flips to false and visibility to true when their key lists are
        /// empty; translation and rotation are always passed to their channels.
        /// </summary>
        private THMSTransform EvaluateAnimation(THMSAnimationLayerData layer, float inFrame)
        {
            float frame = inFrame;

            THMSTransform result;
            result.mOrigin = layer.mOrigin;
        
            result.mTranslate = THVector2Channel.Evaluate(frame, layer.mTranslationKeys);
            result.mRotate = THFloatChannel.Evaluate(frame, layer.mRotationKeys);
            result.mScale = layer.mScaleKeys.Count > 0 ? THVector2Channel.Evaluate(frame, layer.mScaleKeys) : new Vector2(1.0f, 1.0f);
            result.mFlipH = layer.mFlipHKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mFlipHKeys) : false;
            result.mFlipV = layer.mFlipVKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mFlipVKeys) : false;
            result.mVisibility = layer.mVisibilityKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mVisibilityKeys) : true;
            result.mProxyAnimation = layer.mProxyName;
            return result;
        }

        /// <summary>
        /// Fills mTransforms so that index i holds layer i; the root at index 0 is evaluated last
        /// and requires at least one layer.
        /// </summary>
        internal void EvaluateAnimation(float frame)
        {
            for (int i = 1; i < mAnimationData.mLayers.Count; ++i)
            {
                THMSAnimationLayerData layer = mAnimationData.mLayers[i];
                mTransforms[i] = EvaluateAnimation(layer, frame);
            }

            THMSTransform rootTransform = EvaluateAnimation(mAnimationData.mLayers[0], frame);
            // Makes root motion relative to frame 0: keys of (100,50) at frame 0 and (110,50) at
            // frame 10 give (10,0) at frame 10.
            rootTransform.mTranslate = rootTransform.mTranslate - GetTopLayerOffset();
            mTransforms[0] = rootTransform;
        }

        public THMSTransform GetTransform(int index)
        {
            return mTransforms[index];
        }

        /// <summary>
        /// lerpVal 0 returns anim1's transform and 1 returns anim2's exactly; values between
        /// interpolate the continuous fields.
        /// </summary>
        public static THMSTransform LerpTransform(int index, THMultiSpriteAnimation anim1, THMultiSpriteAnimation anim2, float lerpVal)
        {
            if (lerpVal == 0.0f)
            {
                return anim1.GetTransform(index);
            }
            else if (lerpVal == 1.0f)
            {
                return anim2.GetTransform(index);
            }
            else
            {
                THMSTransform transform1 = anim1.GetTransform(index);
                THMSTransform transform2 = anim2.GetTransform(index);
                THMSTransform result;

                result.mOrigin = Vector2.Lerp(transform1.mOrigin, transform2.mOrigin, lerpVal);
                result.mTranslate = Vector2.Lerp(transform1.mTranslate, transform2.mTranslate, lerpVal);
                // Rotation is interpolated numerically, so 3.0 and -3.0 radians at 0.5 give 0.0.
                result.mRotate = MathHelper.Lerp(transform1.mRotate, transform2.mRotate, lerpVal);
                result.mScale = Vector2.Lerp(transform1.mScale, transform2.mScale, lerpVal);
                // Discrete fields cannot be mixed, so they come from the target animation for the
                // whole blend.
                result.mFlipH = transform2.mFlipH;
                result.mFlipV = transform2.mFlipV;
                result.mVisibility = transform2.mVisibility;
                result.mProxyAnimation = transform2.mProxyAnimation;
                return result;
            }
        }

        public float GetDuration()
        {
            return mAnimationData.mDuration;
        }
    }
    #endregion

    #region HIERARCHY_INFORMATION_AND_CONTROL
    /// <summary>
    /// One node of the layer tree; nested Layer elements form its children, and the index
    /// attributes default to -1 when absent.
    /// </summary>
    public class THMSHierarchyLayerData
    {
        [XmlElement("Layer")]
        public List<THMSHierarchyLayerData> mLayers = null;

        [XmlAttribute("mGroupName")]
        public string mGroupName;

        [XmlAttribute("mFileName")]
        public string mFileName;

        [XmlAttribute("mProxyName")]
        public string mProxyName;

        [XmlAttribute("mObjName")]
        public string mObjName;

        [XmlAttribute("mAnimationIndex")]
        public int mAnimationIndex = -1;

        [XmlAttribute("mCollisionIndex")]
        public int mCollisionIndex = -1;

        [XmlAttribute("mMuzzleIndex")]
        public int mMuzzleIndex = -1;
    }

    public class THMSHierarchyData
    {
        [XmlAttribute("mName")]
        public string mName;
        
        [XmlElement("Layer")]
        public List<THMSHierarchyLayerData> mLayers = null;
    }
    #endregion

    #region DRAW_ORDER
    /// <summary>
    /// One entry of the draw order; its mAnimationIndex must match a render layer's animation
    /// index.
    /// </summary>
    public class THMSDrawOrderLayerData
    {
        [XmlAttribute("mAnimationIndex")]
        public int mAnimationIndex = -1;
    }

    public class THMSDrawOrderData
    {
        [XmlElement("Layer")]
        public List<THMSDrawOrderLayerData> mLayers = null;
    }
    #endregion
}    
