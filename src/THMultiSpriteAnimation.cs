using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// A Multi Sprite animation state, includes all of the state for playing back an animation.
    /// </summary>
    internal class THMultiSpriteAnimation
    {
        #region members
         const float ANIM_FRAME_RATE = 15;                     // The frame rate of the animations.
         const float FRAMES_PER_UPDATE = 4;                    // The number of animation frame stretched over how many video frames.
         THMultiSprite mMultiSprite;                    // The master multi sprite.
         /// <summary>
         /// One slot per animation layer, in the same order as mAnimationData.mLayers. Slots hold
         /// default values until EvaluateAnimation runs.
         /// </summary>
         THMSTransform[] mTransforms;                   // The transforms of the layers.
         THMSAnimationData mAnimationData;              // The animation data.
         bool mIsLooping = true;                        // Does the animation loop back to the beginning.
        #endregion

        #region constructors
        public THMultiSpriteAnimation(THMultiSprite owner, THMSAnimationData animationData)
        {
            mMultiSprite = owner;
            mAnimationData = animationData;
            mTransforms = new THMSTransform[animationData.mLayers.Count];
        }
        #endregion

        #region methods
        //------------------------------
        // <summary>
        // Sets whether an animation should loop.
        // </summary>
        // <param name="onoff">true to make the animation loop, false to make it play once</param>
        internal void SetLooping(bool onoff)
        {
            mIsLooping = onoff;
        }

        public bool GetLooping()
        {
            return mIsLooping;
        }

        //------------------------------
        // <summary>
        // Returns the offset of the top layer.
        // </summary>
        // <returns>The vector offset of the top layer.</returns>
        public Vector2 GetTopLayerOffset()
        {
            // The translation of layer 0 at frame 0, not at the current frame.
            return THVector2Channel.Evaluate(0, mAnimationData.mLayers[0].mTranslationKeys);
        }

        //--------------
        // <summary>
        // Evaluates an animation layer at a given frame to produce a transformation from the animation.
        // </summary>
        // <param name="layer">The layer of the animation.</param>
        // <param name="inFrame">The frame of the animation.</param>
        // <returns>The resultant transformation at the specified frame.</returns>
        private THMSTransform EvaluateAnimation(THMSAnimationLayerData layer, float inFrame)
        {
            float frame = inFrame;
            THMSTransform transform;
            transform.mOrigin = layer.mOrigin;
            transform.mTranslate = THVector2Channel.Evaluate(frame, layer.mTranslationKeys);
            transform.mRotate = THFloatChannel.Evaluate(frame, layer.mRotationKeys);
            // Missing scale, flip or visibility keys fall back to identity scale, no flip and
            // visible.
            transform.mScale = layer.mScaleKeys.Count > 0 ? THVector2Channel.Evaluate(frame, layer.mScaleKeys) : new Vector2(1, 1);
            transform.mFlipH = layer.mFlipHKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mFlipHKeys) : false;
            transform.mFlipV = layer.mFlipVKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mFlipVKeys) : false;
            transform.mVisibility = layer.mVisibilityKeys.Count > 0 ? THBoolChannel.Evaluate(frame, layer.mVisibilityKeys) : true;
            transform.mProxyAnimation = layer.mProxyName;
            return transform;
        }

        //------------------------------
        // <summary>
        // Evalutes an animation
        // </summary>
        // <param name="frame">The frame of the animation to evalutate.</param>
        internal void EvaluateAnimation(float frame)
        {
            // Layers after the first are evaluated as authored.
            for (int i = 1; i < mAnimationData.mLayers.Count; i++)
            {
                THMSAnimationLayerData layer = mAnimationData.mLayers[i];
                mTransforms[i] = EvaluateAnimation(layer, frame);
            }

            // The top layer is made relative to its frame-0 position. For example, if frame 0 is
            // at (10, 5) and the current frame is at (14, 5), the result is (4, 0).
            THMSTransform transform = EvaluateAnimation(mAnimationData.mLayers[0], frame);
            transform.mTranslate = transform.mTranslate - GetTopLayerOffset();
            mTransforms[0] = transform;
        }

        //-------------------------------------
        // <summary>
        // Gets the transformation that was derived from evaluating the animation at a specific layer.
        // </summary>
        // <param name="index">The animation layer to retrieve the transformation from.</param>
        // <returns>The transformation associated with the layer.</returns>
        public THMSTransform GetTransform(int index)
        {
            return mTransforms[index];
        }

        //-------------------------------------
        // <summary>
        // Lerps the transform between two animations at a layer.
        // </summary>
        // <param name="index">The layer of the hierarchy.</param>
        // <param name="anim1">The first animation state to lerp between.</param>
        // <param name="anim2">The second animation state to lerp between.</param>
        // <param name="lerpVal">The value between the two animation states, from 0.0-1.0.</param>
        // <returns>The lerped transform.</returns>
        public static THMSTransform LerpTransform(int index, THMultiSpriteAnimation anim1, THMultiSpriteAnimation anim2, float lerpVal)
        {
            // At the exact ends, the stored transform is returned without interpolation.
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
                THMSTransform outTransform;
                outTransform.mOrigin = Vector2.Lerp(transform1.mOrigin, transform2.mOrigin, lerpVal);
                outTransform.mTranslate = Vector2.Lerp(transform1.mTranslate, transform2.mTranslate, lerpVal);
                // Rotation is a plain linear lerp with no wrapping. Blending from 3.0 to -3.0
                // passes through 0.
                outTransform.mRotate = MathHelper.Lerp(transform1.mRotate, transform2.mRotate, lerpVal);
                outTransform.mScale = Vector2.Lerp(transform1.mScale, transform2.mScale, lerpVal);
                // Flips, visibility and proxy come from the incoming animation as soon as any
                // blend weight is applied.
                outTransform.mFlipH = transform2.mFlipH;
                outTransform.mFlipV = transform2.mFlipV;
                outTransform.mVisibility = transform2.mVisibility;
                outTransform.mProxyAnimation = transform2.mProxyAnimation;
                return outTransform;
            }
        }

        //-----------------------------------
        // <summary>
        // Returns the duration of the animation.
        // </summary>
        // <returns>The duration of the animation</returns>
        public float GetDuration()
        {
            return mAnimationData.mDuration;
        }
        #endregion
    }
}
