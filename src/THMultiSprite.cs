using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace WelveRex
{
    #region THMultiSpriteAnimationState
    /// <summary>
    /// This is a value type. Assigning it copies the whole state, which PlayAnimation uses to
    /// snapshot the outgoing animation. It must be updated in place through the field, never
    /// through a local copy.
    /// </summary>
    struct THMultiSpriteAnimationState
    {
        public THMultiSpriteAnimation mAnimation;      // The animation
        public float mFrameCount;                      // The frame time of the animation.
        public float mPreviousFrameCount;              // The previous frame time of the animation.
        public bool mIsFinished;                       // Any animations that are not looping and reaches end of the animation will be finished.

        //---------------------------------------------------
        // <summary>
        // Update the current frame and finished states of the animation.
        // </summary>
        internal void Update(float elapsedFrames, bool reverse)
        {
            // Saved before advancing, so callers can tell which frames were crossed during this
            // step.
            mPreviousFrameCount = mFrameCount;

            if (!reverse) 
            {
                mFrameCount += elapsedFrames;

                if (mAnimation.GetLooping())
                {
                    // This wraps past the end. With duration 10, frame 9.5 plus 1 gives 10.5,
                    // which becomes 0.5. A duration of zero makes the frame NaN.
                    mFrameCount %= mAnimation.GetDuration();
                }
                else if (mFrameCount >= mAnimation.GetDuration())
                {
                    // Clamped so a finished one-shot animation holds its last pose.
                    mFrameCount = mAnimation.GetDuration();
                    mIsFinished = true;
                }
            }
            else  // reverse = true
            {
                mFrameCount -= elapsedFrames;
                if (mAnimation.GetLooping())
                {                     
                    if (mFrameCount < 0)
                    {
                        // This wraps below zero. With duration 10 and frame -3, -3 % 10 is -3, so
                        // the result is 10 - 3 = 7. A frame of exactly -10 maps to 10, not 0.
                        mFrameCount = mAnimation.GetDuration() - Math.Abs(mFrameCount % mAnimation.GetDuration());
                    }
                }
                else if (mFrameCount < 0) //if finished(in reverse, means anim is complete)
                {
                    // Clamped so a finished reversed animation holds its first pose.
                    mFrameCount = 0;
                    mIsFinished = true;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// The sprite class for Multi Sprites, hierarchical sprites with animation channels.
    /// </summary>
    internal class THMultiSprite : THBaseSprite
    {
        #region members
        /// <summary>
        /// Keyed by layer animation index and filled through AddRenderLayer. The draw-order pass in
        /// the constructor looks layers up here.
        /// </summary>
        private Dictionary<int, THMSHierarchyLayer> mRenderLayerDictionary = new Dictionary<int, THMSHierarchyLayer>();
        /// <summary>
        /// Layers in draw order. Index 0 is drawn first.
        /// </summary>
        private List<THMSHierarchyLayer> mRenderLayers = new List<THMSHierarchyLayer>();

         THMultiSpriteData mMultiSpriteData;     // The Multi Sprite data from the Multi Sprite Editor.
         THMSHierarchyLayer mHierarchyRoot;      // THe root of the Multi Sprite transform hierarchy.
         List<THMSHierarchyLayer> mHierarchyLayers;  // The list of layers in the sprite.
        Dictionary<string, THMSHierarchyLayer> mHierarchyDictionary;   // The dictionary of layers.
         List<THMSHierarchyLayer> mProxyLayers;  // The list of layers that contain proxies in the sprite.
        Dictionary<string, THMSHierarchyLayer> mProxyDictionary;       // The dictionary of proxy layers.
         List<THMSHierarchyLayer> mObjectLayers;  // The list of layers that contain objects in the sprite.
         List<THMSCollisionData> mCollisionData;  // All of the collision bounds in the sprite.
        Dictionary<string, THMSCollisionData> mCollisionDictionary;    // The dictionary of collision bounds.
         List<THMSMuzzleData> mMuzzleData;        // All of the muzzles in the sprite.
         THCollidable mWorldCollisionBounds;      // The bounding collision box for the world.
         List<THMSMuzzleData> mOutMuzzles;        // All of the muzzles in the world.
        Dictionary<string, THMSMuzzleData> mMuzzleDictionary;          // The dictionary of world muzzles.
        Dictionary<string, THMultiSpriteAnimation> mAnimationDictionary;// The dictionary of animations.
         List<THMultiSpriteAnimation> mAnimationList;               // The list of animations.        

         bool mPauseTransformAnimation;           // Enables the pausing of transform animations.
         bool mPauseProxyAnimation;               // Enable the pausing of the proxies.

        // The variables that control the playing of animations.

         float mFPS = 60;                         // The frame rate of animations.
        /// <summary>
        /// Holds leftover elapsed frames between Update calls until they add up to a whole step.
        /// </summary>
        float mFrameAccumulator = 0;
        float mFramesPerUpdate = 1;

        /// <summary>
        /// Blending runs while mCurrentBlendFrames counts down from this total. The ratio of the
        /// two sets the weight of each animation.
        /// </summary>
        float mTotalBlendFrames = 0;             // The total number of frames to play when two animations are being blended.
        float mCurrentBlendFrames = 0;           // The time of the blending frames.                

        THMultiSpriteAnimationState mCurrentAnimationState;  // The current animation state.
        THMultiSpriteAnimationState mPreviousAnimationState; // The previous animation state.
         bool mEnableScaleRandomization = true;                     // Enable the global randomization of the scale of all of the animation layers.
        #endregion

        #region constructors
        // <summary>
        // Load the multi sprite
        // </summary>
        // <param name="content">Content Manager reference.</param>
        // <param name="multiSpriteXML">The name of the XML description of the sprite.</param>
        // <param name="spriteSheetXML">The name of the XML packet file.</param>
        public THMultiSprite(ContentManager content, string multiSpriteXML, string spriteSheetXML)
        {
            // Load the sprite sheet stuff
            THSpriteSheetData spriteSheetData = (THSpriteSheetData)THXMLDataLoader.Deserialize(spriteSheetXML, typeof(THSpriteSheetData));
            Texture2D texture = content.Load<Texture2D>("Art/Sprites/Packed/" + spriteSheetData.mSpriteData.mTextureName);

            // Load the Multi Sprite file
            mMultiSpriteData = (THMultiSpriteData)THXMLDataLoader.Deserialize(multiSpriteXML, typeof(THMultiSpriteData));
            // The leading "Content\" is cut from the directory. A path whose directory is shorter
            // than that prefix throws.
            string contentPath = Path.GetDirectoryName(multiSpriteXML);
            contentPath = contentPath.Remove(0, ("Content\\").Length);

            // These collections must exist before the root layer is built. The root receives this
            // sprite, and the Add*Layer methods fill these collections and mRenderLayerDictionary.
            // Only the first top-level hierarchy layer becomes the root.
            mHierarchyLayers = new List<THMSHierarchyLayer>();
            mHierarchyDictionary = new Dictionary<string, THMSHierarchyLayer>();
            mProxyLayers = new List<THMSHierarchyLayer>();
            mProxyDictionary = new Dictionary<string, THMSHierarchyLayer>();
            mObjectLayers = new List<THMSHierarchyLayer>();
            // Deserialize the hierarchy.
            mHierarchyRoot = new THMSHierarchyLayer(this, null, content, contentPath, mMultiSpriteData.mHierarchyData.mLayers[0], spriteSheetData.mSpriteData, texture);


            // When a draw order lists layers, AddRenderLayer does not append, so mRenderLayers is built
            // here in file order. If the draw-order element is present but lists no layers, the
            // layers keep the order they were registered in.
            if(mMultiSpriteData.mDrawOrderData != null)
            {
                if(mMultiSpriteData.mDrawOrderData.mLayers != null)
                {
                    if(mMultiSpriteData.mDrawOrderData.mLayers.Count >0)
                    {
                        if(mRenderLayers.Count>0)
                        {
                            mRenderLayers.Clear();
                        }
                        foreach(THMSDrawOrderLayerData dol in mMultiSpriteData.mDrawOrderData.mLayers)
                        {
                            // Throws if no hierarchy layer registered this animation index.
                            THMSHierarchyLayer layer = mRenderLayerDictionary[dol.mAnimationIndex];
                            mRenderLayers.Add(layer);
                        }
                    }
                }
            }

            // Load the frame rate.
            mFPS = mMultiSpriteData.mFPS;

            // Load the collision data.
            mCollisionData = mMultiSpriteData.mCollisionData;
            // If two entries share a name, the later one wins here, while the list keeps both.
            mCollisionDictionary = new Dictionary<string, THMSCollisionData>();
            foreach (THMSCollisionData colData in mCollisionData)
            {
                mCollisionDictionary[colData.mName] = colData;
            }
            // Child i corresponds to mCollisionData[i]. ApplyCollisionTransform and
            // GetCollisionIndex rely on this matching order.
            mWorldCollisionBounds = new THCollidable(THCollidableType.MULTI, mCollisionData.Count);
            for (int colIndex = 0; colIndex < mCollisionData.Count; colIndex++)
            {
                THCollidable childCollidable = new THCollidable(mCollisionData[colIndex]);
                mWorldCollisionBounds.SetChild(childCollidable, colIndex);
            }

            // Load the muzzle data.
            mMuzzleData = mMultiSpriteData.mMuzzleData;
            // Output muzzles are separate objects that hold world positions, while mMuzzleData
            // keeps the authored local values. Index i matches in both lists. The name dictionary
            // points at the output objects.
            mOutMuzzles = new List<THMSMuzzleData>();
            mMuzzleDictionary = new Dictionary<string, THMSMuzzleData>();
            foreach (THMSMuzzleData data in mMuzzleData)
            {
                THMSMuzzleData outMuzzle = new THMSMuzzleData();
                mOutMuzzles.Add(outMuzzle);
                mMuzzleDictionary[data.mName] = outMuzzle;
            }

            // Load all of the animations.
            mAnimationDictionary = new Dictionary<string, THMultiSpriteAnimation>();
            // If names repeat, the dictionary keeps the last one, but the list keeps file order.
            // The first animation in the file becomes the default, so an empty list throws.
            mAnimationList = new List<THMultiSpriteAnimation>();
            foreach (THMSAnimationData animData in mMultiSpriteData.mAnimationData)
            {
                THMultiSpriteAnimation newAnimation = new THMultiSpriteAnimation(this, animData);
                mAnimationList.Add(newAnimation);
                mAnimationDictionary[animData.mName] = newAnimation;
            }

            mCurrentAnimationState.mAnimation = mAnimationList[0];
        }
        #endregion

        #region getters/setters
        public THMSCollisionData GetCollision(string name)
        {
            if (mCollisionDictionary.ContainsKey(name))
            {
                return mCollisionDictionary[name];
            }

            return null;
        }

        /// <summary>
        /// Returns the first list index with this name, or -1 if none. When names repeat, this can
        /// point at a different entry than GetCollision, which returns the last one.
        /// </summary>
        public int GetCollisionIndex(string name)
        {
            if (mCollisionDictionary.ContainsKey(name))
            {
                for (int i = 0; i < mCollisionData.Count; i++)
                {
                    if (mCollisionData[i].mName == name)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }  

        //--------------------------------------------
        // <summary>
        // Apply the parent transformation matrix to the collision bounds.
        // </summary>
        // <param name="index">the index of the collision in the multi collision.</param>
        // <param name="parentTransform">The master transformation of the Multi Sprite.</param>
        // <param name="flip">Should the collision bounds be horizontally flipped.</param>
        internal void ApplyCollisionTransform(int index, Matrix parentTransform, SpriteEffects flip)
        {
            // Only the center is moved. Width, height and radius keep their authored values, so
            // rotation or scale in parentTransform affects position only.
            THMSCollisionData collisionData = mCollisionData[index];
            THCollidable collision = mWorldCollisionBounds.GetChildCollision(index);
            Vector3 translation = new Vector3(collisionData.mCenterX, collisionData.mCenterY, 0.0f);
            // The local offset is mirrored before transforming. For example, center (5, 2) becomes
            // (-5, 2).
            if ((flip & SpriteEffects.FlipHorizontally) != 0)
            {
                translation.X = -translation.X;
            }
            Matrix collisionTransform = Matrix.CreateTranslation(translation) * parentTransform;
            Vector3 translate = collisionTransform.Translation;

            collision.mCenter.X = translate.X;
            collision.mCenter.Y = translate.Y;
            collision.mCollisionFlags = collisionData.mCollisionFlags;
            // The changed child is written back into the parent collection.
            mWorldCollisionBounds.SetChildCollision(index, collision);
        }

        //-------------------------------------------
        // <summary>
        // Apply the parent transformation matrix to the muzzle points.
        // </summary>
        // <param name="index">the index of the muzzle in the multi muzzle.</param>
        // <param name="parentTransform">The master transformation of the Multi Sprite.</param>
        // <param name="parentRotation">The master rotation in radians.</param>
        // <param name="flip">Whether the Multi Sprite should be horizontally flipped.</param>
        internal void ApplyMuzzleTransform(int index, Matrix parentTransform, float parentRotation, SpriteEffects flip)
        {
            THMSMuzzleData muzzleData = mMuzzleData[index];
            THMSMuzzleData muzzle = mOutMuzzles[index];

            Vector3 translation = new Vector3(muzzleData.mX, muzzleData.mY, 0.0f);
            float rotation = muzzleData.mAngle;
            if ((flip & SpriteEffects.FlipHorizontally) != 0)
            {
                translation.X = -translation.X;
                // The angle is mirrored across the vertical axis within [-π, π]. For example, π/6
                // becomes 5π/6 and -π/6 becomes -5π/6.
                rotation = MathHelper.WrapAngle(rotation);
                if (rotation >= 0)
                {
                    rotation = MathHelper.Pi - rotation;
                }
                else
                {
                    rotation = -MathHelper.Pi - rotation;
                }
            }
            // The parent rotation is added after mirroring, so the flip applies to the authored
            // angle only.
            muzzle.mAngle = rotation + parentRotation;
            Matrix muzzleTransform = Matrix.CreateTranslation(translation) * parentTransform;
            Vector3 translate = muzzleTransform.Translation;
            muzzle.mX = translate.X;
            muzzle.mY = translate.Y;
        }

        //----------------------------------------------------
        // <summary>
        // Adds a Hierarchy Layer to the dictionary, which is used for animation purposes.
        // </summary>
        // <param name="Layer">The Hierarchy Layer to add.</param>
        internal void AddHierarchyLayer(THMSHierarchyLayer layer)
        {
            mHierarchyLayers.Add(layer);
            // Unnamed layers are still counted and indexed, but GetLayer(string) cannot find them.
            if(!String.IsNullOrEmpty(layer.GetName()))
            {
                mHierarchyDictionary[layer.GetName()] = layer;
            }
        }

        //------------------------------------------------
        // <summary>
        // Adds a Hierarchy Layer to the Render Dictionary. This is then used to populate the mRenderLayers
        // with layers that are filled correctly later. (we need the mRenderLayerDictionary to be able to 
        // sort the render layers later)
        // </summary>
        // <param name="layer">The Hierarchy Layer to add to the dictionary.</param>
        internal void AddRenderLayer(THMSHierarchyLayer layer)
        {
            // A later layer with the same animation index replaces the earlier one in the
            // dictionary. Without a draw order, layers are drawn in the order they are registered.
            mRenderLayerDictionary[layer.mAnimationIndex] = layer;
            if (mMultiSpriteData.mDrawOrderData == null || mMultiSpriteData.mDrawOrderData.mLayers == null || mMultiSpriteData.mDrawOrderData.mLayers.Count == 0)
            {
                mRenderLayers.Add(layer);
            }
        }

        //-----------------------------
        // <summary>
        // Adds a proxy layer to the proxy layer list.
        // </summary>
        // <param name="layer">The proxy layer to add.</param>
        internal void AddProxyLayer(THMSHierarchyLayer layer)
        {
            mProxyLayers.Add(layer);
            // A repeated proxy name replaces the earlier entry in the dictionary, but both stay in
            // the list. A null name throws.
            mProxyDictionary[layer.GetName()] = layer;
        }

        //--------------------------------
        // <summary>
        // Add an object layer to the list.
        // </summary>
        // <param name="layer">The object layer to add.</param>
        internal void AddObjectLayer(THMSHierarchyLayer layer)
        {
            mObjectLayers.Add(layer);
        }

        //----------------------------------
        // <summary>
        // Returns a list of the object layers.
        // </summary>
        // <returns>The object layers list.</returns>
        public List<THMSHierarchyLayer> GetObjectLayers()
        {
            return mObjectLayers;
        }

        //------------------------------------------------
        // <summary>
        // Adds any objects with the specified name to the list.
        // </summary>
        // <param name="name">The name of the objects to look for.</param>
        // <param name="outObjects">The output list of objects.</param>
        internal void GetObjectsByName(string name, List<THGameObject> outObjects)
        {
            foreach (THMSHierarchyLayer layer in mObjectLayers)
            {
                if (layer.GetName() == name)
                {
                    outObjects.Add(layer.mObject);
                }
            }
        }

        //-------------------------------------------
        // <summary>
        // Returns the first object with the specified name.
        // </summary>
        // <param name="name">The name of the object to look for</param>
        // <returns>The object with the specified name, or null.</returns>
        public THGameObject GetObjectByName(string name)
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

        //--------------------------------
        // <summary>
        // Returns the proxy layer with the specified name
        // </summary>
        // <param name="name">The name of the layer</param>
        // <returns>The proxy layer, or null.</returns>
        public THMSHierarchyLayer GetProxyLayer(string name)
        {
            if (mProxyDictionary.ContainsKey(name))
            {
                return mProxyDictionary[name];
            }
            return null;
        }

        //---------------------------
        // <summary>
        // Returns all of the layers with the specified name
        // </summary>
        // <param name="name">The name of the layers to look for.</param>
        // <param name="outLayers">The output list of layers.</param>
        internal void GetSpritesByName(string name, List<THSprite> outSprites)
        {
            foreach (THMSHierarchyLayer layer in mProxyLayers)
            {
                if (layer.GetName() == name)
                {
                    outSprites.Add(layer.mSprite);
                }
            }
        }

        internal void GetProxiesByName(string name, List<THMSHierarchyLayer> outProxies)
        {
            foreach (THMSHierarchyLayer layer in mProxyLayers)
            {
                if (layer.GetName() == name)
                {
                    outProxies.Add(layer);
                }
            }
        }

        //--------------------------
        // <summary>
        // Returns the number of Hierarchy Layers
        // </summary>
        // <returns>The number of Hierarchy Layers</returns>
        public int GetLayerCount()
        {
            return mHierarchyLayers.Count;
        }

        //-------------------------
        // <summary>
        // Returns a single Hierarchy Layer by index
        // </summary>
        // <param name="i">Index of layer</param>
        // <returns>Desired layer, or null</returns>
        public THMSHierarchyLayer GetLayer(int i)
        {
            // An index outside 0 to GetLayerCount() - 1 throws rather than returning null.
            return mHierarchyLayers[i];
        }

        //---------------------------
        // <summary>
        // Returns a single Hierarchy Layer by name
        // </summary>
        // <param name="name">Name of Hierarchy Layer</param>
        // <returns>Desired layer, or null</returns>
        public THMSHierarchyLayer GetLayer(string name)
        {
            if (mHierarchyDictionary.ContainsKey(name))
            {
                return mHierarchyDictionary[name];
            }

            return null;
        }

        //---------
        public override int GetNumAttachmentPoints()
        {
            return mOutMuzzles.Count;
        }

        //-------------
        public override Vector2 GetAttachmentPoint(int index)
        {
            THMSMuzzleData outMuzzle = mOutMuzzles[index];
            return new Vector2(outMuzzle.mX, outMuzzle.mY);
        }

        //---------------
        public override Vector2 GetAttachmentPoint(string name)
        {
            // An unknown name throws.
            THMSMuzzleData outMuzzle = mMuzzleDictionary[name];
            return new Vector2(outMuzzle.mX, outMuzzle.mY);
        }

        //--------------------------
        // <summary>
        // Gets a muzzle by name.
        // </summary>
        // <param name="name">The name of the muzzle.</param>
        // <returns>The muzzle data or null</returns>
        public THMSMuzzleData GetMuzzle(string name)
        {
            // An unknown name throws instead of returning null.
            return mMuzzleDictionary[name];
        }

        //--------------
        public override THCollidable GetWorldCollisionBounds()
        {
            return mWorldCollisionBounds;
        }

        //---------------
        public override THCollidable GetLocalCollisionBounds()
        {
            // Works on a copy shifted by -mPosition. The world bounds are left untouched.
            THCollidable collidable = new THCollidable(THCollidableType.MULTI);
            collidable.CopyFrom(mWorldCollisionBounds);
            collidable.Translate(mPosition * (-1));
            return collidable;
        }

        //---------
        public override RectangleF GetVisualBounds()
        {
            // Always the camera's pixel bounds, whatever the sprite's position.
            return THGame.GetGameplay().GetCamera().GetPixelBounds();
        }

        //-------------------------------
        // <summary>
        // Return the current frame counter of the current animation of the multi sprite.
        // </summary>
        // <returns>The current animation frame counter of the multi sprite.</returns>
        public float GetPreviousFrame()
        {
            // This is the frame count from before the latest Update or GoToFrame, not the current
            // one.
            return mCurrentAnimationState.mPreviousFrameCount;
        }

        //--------------------------------
        // <summary>
        // Return the frame number of the current animation of the multi sprite.
        // </summary>
        // <returns>The current animation frame number of the multi sprite.</returns>
        public float GetCurrentFrame()
        {
            return mCurrentAnimationState.mFrameCount;
        }        

        //---------------------------------
        // <summary>
        // Opposed to just pausing the whole animation,
        // this allows us to pause only the 'transform'
        //</summary>
        internal void SetPauseTransformAnimation(bool onoff)
        {
            mPauseTransformAnimation = onoff;
        }

        //------------------------------
        // <summary>
        // Check if the Multi Sprite's transform animation is paused or not.
        // </summary>
        // <returns>true if the transform animation is paused. false if not.</returns>
        public bool GetPauseTransformAnimation()
        {
            return mPauseTransformAnimation;
        }

        //------------------------------
        // <summary>
        // Pause or unpause any proxies attached to the game object the animation is attached to
        // </summary>
        // <param name="onoff">true if the prxy animation should be paused. false if not.</param>
        internal void SetPauseProxyAnimation(bool onoff)
        {
            mPauseProxyAnimation = onoff;
        }

        //-----------------------------
        // <summary>
        // Check if the Multi Sprite's proxy animations are paused or not.
        // </summary>
        // <returns>true if the proxy animations are paused. false if not.</returns>
        public bool GetPauseProxyAnimation()
        {
            return mPauseProxyAnimation;
        }

        //------------------
        public override int GetFrameIndex()
        {
            // The cast truncates, so frame 3.9 reports index 3.
            return (int)mCurrentAnimationState.mFrameCount;
        }

        //----------------------
        public override int GetPreviousFrameIndex()
        {
            return (int)mCurrentAnimationState.mPreviousFrameCount;
        }

        //----------------------
        // <summary>
        // Sets whether the enable the scale randomization for all animations.
        // </summary>
        // <param name="onoff">true to enable scale randomization, false to disable.</param>
        internal void EnableScaleRandomization(bool onoff)
        {
            mEnableScaleRandomization = onoff;
        }

        //----------------------
        // <summary>
        // Gets whether the enable the scale randomization for all animations.
        // </summary>
        // <returns>true to if scale randomization is enabled, false to if disabled.</returns>
        public bool GetScaleRandomizationEnabled()
        {
            return mEnableScaleRandomization;
        }

        //--------------------------------
        // <summary>
        // Essentially blends two animations together across specified time.
        // </summary>
        // <param name="name">The name of the animation to play.</param>
        // <param name="restart">Whether the animation should restart or continue playing from the same location as the previous animation.</param>
        // <param name="blendFrames">The frame length of the blending.</param>
        internal void PlayAnimation(string name, bool restart, float blendFrames)
        {
            // A blend length of zero means the next Update shows only the new animation.
            mTotalBlendFrames = blendFrames;
            mCurrentBlendFrames = blendFrames;
            PlayAnimation(name, restart);
        }

        //---------------------------------
        public override void PlayAnimation(string name, bool restart = true)
        {
            if (mAnimationDictionary.ContainsKey(name))
            {
                // Copies the outgoing state, including its frame. During a blend, that copy keeps
                // advancing on its own.
                mPreviousAnimationState = mCurrentAnimationState;
                mCurrentAnimationState.mAnimation = mAnimationDictionary[name];
                mCurrentAnimationState.mIsFinished = false;
                mIsFinished = false;
                // Without restart, the old frame count carries over even if the new duration
                // differs. The next Update then wraps or clamps it.
                if (restart)
                {
                    if(mReverse)
                    {
                        // When reversed, playback starts from the end.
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
                // An unknown name throws and leaves the current animation unchanged.
                throw new Exception(String.Format("The animation {0} is not found.", name));
            }
        }

        //------------------------------
        // <summary>
        // Set whether an animation should loop.
        // </summary>
        // <param name="onoff">true to make the animation loop, false to make it play once</param>
        internal void SetLooping(bool onoff)
        {
            // Sets looping on this sprite's shared animation object, so it persists for every
            // later play of that animation.
            mCurrentAnimationState.mAnimation.SetLooping(onoff);
        }

        public float GetFrameRate()
        {
            return mFPS;
        }

        //---------------------
        public override float GetDuration()
        {
            return mCurrentAnimationState.mAnimation.GetDuration();
        }

        //------------------------
        // <summary>
        // Skip directly to a frame in the current animation
        // </summary>
        // <param name="frame">The frame to skip to</param>
        internal void GoToFrame(float frame)
        {
            // Pausing stops Update, which returns early when paused, from overwriting the pose set
            // here. No blending is applied, and proxies are not advanced.
            SetPaused(true);
            mCurrentAnimationState.mAnimation.EvaluateAnimation(frame);
            mCurrentAnimationState.mPreviousFrameCount = mCurrentAnimationState.mFrameCount;
            mCurrentAnimationState.mFrameCount = frame;
            Matrix parentTransform = Matrix.CreateTranslation(new Vector3(mPosition, 0.0f));
            mHierarchyRoot.UpdateTransforms(parentTransform, mCurrentAnimationState.mAnimation, mFlip);
            mWorldCollisionBounds.UpdateMultiCollidableBounds();
        }

        #endregion

        #region methods
        //-----------------------------------
        // <summary>
        // Updates the Multi Sprite's animation.
        // </summary>
        // <param name="elapsedFrames">The number of frames that have passed in the game.</param>
        public override void Update(float elapsedFrames)
        {
            if (mPaused)
            {
                return;
            }

            // The parent transform is translation only. Rotation and scale come from the layers.
            Matrix parentTransform = Matrix.CreateTranslation(new Vector3(mPosition, 0.0f));

            // Accumulate the elapsed frames and consume them in whole update steps.
            mFrameAccumulator += elapsedFrames;
            // For example, with one frame per update and 0.7 elapsed on each call, the first call
            // advances 0 frames and the second advances 1, carrying 0.3.
            elapsedFrames = 0f;
            while (mFrameAccumulator >= mFramesPerUpdate)
            {
                elapsedFrames += mFramesPerUpdate;
                mFrameAccumulator -= mFramesPerUpdate;
            }

            // Scale the animation speed by the sprite's frame rate relative to 60 FPS.
            float extraStretch = (mFPS / (float)(60));
            // The sprite FPS is scaled against 60, so 30 FPS advances the animation at half rate.
            // The time stretch divides the rate, so 2 also halves it.
            elapsedFrames /= mTimeStretch;

            // The blend countdown uses frames that are not scaled by the FPS ratio, so blend
            // length is measured in game frames.
            if (!mPauseTransformAnimation)
            {
                // Update the current animation state.
                mCurrentAnimationState.Update(elapsedFrames * extraStretch, mReverse);

                // Update the previous animation state only if there is blending time left.
                mCurrentBlendFrames -= elapsedFrames;
                // Once the countdown reaches zero, it is clamped there so later checks see no
                // blend in progress.
                if (mCurrentBlendFrames > 0) mPreviousAnimationState.Update(elapsedFrames * extraStretch, mReverse);
                else mCurrentBlendFrames = 0.0f;
            }
            // Only the current animation decides whether the sprite is finished.
            mIsFinished = mCurrentAnimationState.mIsFinished;

            // Evaluated even when the transform animation is paused or no frame advanced, so
            // layers, collisions and muzzles still follow mPosition.
            mCurrentAnimationState.mAnimation.EvaluateAnimation(mCurrentAnimationState.mFrameCount);
            if (mCurrentBlendFrames > 0)
            {
                mPreviousAnimationState.mAnimation.EvaluateAnimation(mPreviousAnimationState.mFrameCount);

                // Weight of the new animation. For example, with a total of 8 and 6 left, the
                // weight is 1 - 0.75 = 0.25. The clamp keeps it within 0 to 1 if more frames
                // remain than the total.
                float lerpVal = 1.0f - MathHelper.Clamp(mCurrentBlendFrames / mTotalBlendFrames, 0.0f, 1.0f);
                mHierarchyRoot.UpdateTransforms(parentTransform, mPreviousAnimationState.mAnimation, mCurrentAnimationState.mAnimation, lerpVal, mFlip);
            }
            else
            {
                mHierarchyRoot.UpdateTransforms(parentTransform, mCurrentAnimationState.mAnimation, mFlip);
            }

            // Runs after the layer transforms so the combined bounds include the moved children.
            mWorldCollisionBounds.UpdateMultiCollidableBounds();

            if (!mPauseProxyAnimation)
            {
                // Update any of the proxies.
                foreach (THMSHierarchyLayer layer in mProxyLayers)
                {
                    // Proxies receive the time-stretched frames but not the FPS ratio.
                    layer.mSprite.Update(elapsedFrames);
                }
            }
        }

        //-----------------------------
        // <summary>
        // Draw the Multi Sprite.
        // </summary>
        // <param name="spriteBatch">The sprite batch to draw with.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Each layer receives the texture the previous one left and returns the texture it
            // leaves.
            Texture2D curTexture = null;
            for (int index = 0; index < mRenderLayers.Count; index++)
            {
                curTexture = mRenderLayers[index].Draw(spriteBatch, curTexture);
            }

            // A non-null texture means a layer drew and the batch is still open. If nothing drew,
            // End is not called.
            if (curTexture != null) spriteBatch.End();
        }
        #endregion
    }
}
