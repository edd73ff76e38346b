/*
 * Represents one node in a tree of layers that together form a multi-part sprite. The constructor
 * builds the tree recursively from layer data, and each node becomes a plain texture, a proxy
 * sprite, a spawned creature or a bare group, registering itself with the owning multi-sprite.
 * Each frame, UpdateTransforms walks the tree from the root, blends the animated transform for
 * each layer's index and composes the matrix handed to the children. It also pushes the results
 * into the layer's sprite or creature and into the owner's collision and muzzle data. Draw then
 * renders one layer from those stored values, reusing an open SpriteBatch while the texture stays
 * the same and returning the texture that is still open, so successive calls can be chained.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace WelveRex
{
    class THMSHierarchyLayer
    {
        public Texture2D mTexture = null;
        public THSprite mSprite = null;
        /// <summary>
        /// A value of -1 means no animated transform; 0 marks the root, which is composed
        /// differently from children at 1 and above.
        /// </summary>
        public int mAnimationIndex = -1;
        public int mCollisionIndex = -1;
        public int mMuzzleIndex = -1;
        public THGameObject mObject = null;
        private Vector2 mOrigin = Vector2.Zero;
        /// <summary>
        /// Null for the top layer. UpdateTransforms reads it for animated children and for muzzle
        /// layers, so those layers need a parent.
        /// </summary>
        private THMSHierarchyLayer mParent = null;
        private THMultiSprite mMultiSprite = null;
        private Vector2 mPosition = Vector2.Zero;
        private float mRotation = 0.0f;
        private Vector2 mScale = Vector2.One;
        private bool mFlipH = false;
        private bool mFlipV = false;
        private bool mVisible = true;
        private string mName = null;
        /// <summary>
        /// When true, UpdateTransforms no longer switches the proxy sprite's animation from the
        /// transform data.
        /// </summary>
        private bool mManualSpriteControl = false;
        /// <summary>
        /// Stays null when the layer data has no children.
        /// </summary>
        public List<THMSHierarchyLayer> mLayers = null;

        public THMSHierarchyLayer(THMultiSprite owner, THMSHierarchyLayer parent, ContentManager content, string texturePath, THMSHierarchyLayerData layerData, THSpriteData proxySpriteData, Texture2D proxyTexture)
        {
            mMultiSprite = owner;
            mParent = parent;
            mAnimationIndex = layerData.mAnimationIndex;
            mCollisionIndex = layerData.mCollisionIndex;
            mMuzzleIndex = layerData.mMuzzleIndex;

            // Only one branch is taken, in this priority order: file, proxy, object, group. A
            // group only takes a name and is not registered for rendering.
            if (!String.IsNullOrEmpty(layerData.mFileName))
            {
                mName = layerData.mFileName;
                // The extension is stripped because content assets are loaded by name, so a
                // texturePath of "Art" and a file "arm.png" load "Art\arm".
                mTexture = content.Load<Texture2D>(texturePath + "\\" + Path.GetFileNameWithoutExtension(layerData.mFileName));
                owner.AddRenderLayer(this);
            }
            else if (!String.IsNullOrEmpty(layerData.mProxyName))
            {
                mName = layerData.mProxyName;
                mSprite = new THSprite(proxySpriteData, proxyTexture);
                owner.AddProxyLayer(this);
                owner.AddRenderLayer(this);
            }
            else if (!String.IsNullOrEmpty(layerData.mObjName))
            {
                mName = layerData.mObjName;
                // The creature is created at the origin with no map object and added to the
                // current room, but it is flagged for custom drawing; this layer's Draw calls its
                // CustomDraw.
                mObject = THGame.GetGameplay().GetCreatureFactory().Create(content, (THMapObject)null, mName, Vector2.Zero, false, false);
                mObject.SetUseCustomDraw(true);
                THGame.GetGameplay().GetCurrentRoom().AddCreature(mObject);
                owner.AddObjectLayer(this);
                owner.AddRenderLayer(this);
            }
            else if (!String.IsNullOrEmpty(layerData.mGroupName))
            {
                mName = layerData.mGroupName;
            }

            // Only layers with an animation index are registered as hierarchy layers.
            if (mAnimationIndex >= 0)
            {
                owner.AddHierarchyLayer(this);
            }

            if (layerData.mLayers != null)
            {
                mLayers = new List<THMSHierarchyLayer>();
                // Children are built from last to first, so mLayers, the update order and the
                // depth-first render registration are all the reverse of the data order.
                for (int i = layerData.mLayers.Count - 1; i >= 0; i--)
                {
                    THMSHierarchyLayerData data = layerData.mLayers[i];
                    THMSHierarchyLayer layer = new THMSHierarchyLayer(owner, this, content, texturePath, data, proxySpriteData, proxyTexture);
                    mLayers.Add(layer);
                }
            }
        }

        public String GetName()
        {
            return mName;
        }

        public Vector2 GetPosition()
        {
            return mPosition;
        }

        public float GetRotation()
        {
            return mRotation;
        }

        public Vector2 GetScale()
        {
            return mScale;
        }

        public bool GetFlipH()
        {
            return mFlipH;
        }

        public bool GetFlipV()
        {
            return mFlipV;
        }

        public bool GetVisiblity()
        {
            return mVisible;
        }

        public Vector2 GetOrigin()
        {
            return mOrigin;
        }

        internal void SetManualSpriteControl(bool onoff)
        {
            mManualSpriteControl = onoff;
        }

        public bool GetManualSpriteControl()
        {
            return mManualSpriteControl;
        }

        internal void UpdateTransforms(Matrix parentTransform, THMultiSpriteAnimation previousAnimation, THMultiSpriteAnimation currentAnimation, float blendLerp, SpriteEffects flip)
        {
            // Layers without an animation index, and animated children without children of their
            // own, pass the incoming matrix through unchanged.
            Matrix newParent = parentTransform;

            if (mAnimationIndex >= 0)
            {
                // Blends the previous and current animations by blendLerp. The three-argument
                // overload passes no previous animation and a weight of 1.
                THMSTransform xform = THMultiSpriteAnimation.LerpTransform(mAnimationIndex, previousAnimation, currentAnimation, blendLerp);

                // Mirrors the transform about the vertical axis: origin (4, 2), translate (10, 0)
                // and rotate 0.3 become (-4, 2), (-10, 0) and -0.3.
                if ((flip & SpriteEffects.FlipHorizontally) != 0)
                {
                    xform.mFlipH = !xform.mFlipH;
                    xform.mOrigin.X = -xform.mOrigin.X;
                    xform.mTranslate.X = -xform.mTranslate.X;
                    xform.mRotate = -xform.mRotate;
                }

                mOrigin = xform.mOrigin;
                mRotation = xform.mRotate;
                mScale = xform.mScale;
                mFlipH = xform.mFlipH;
                mFlipV = xform.mFlipV;
                mVisible = xform.mVisibility;

                // The root takes only the parent's translation. For a parent at (100, 50),
                // translate (10, 0) and origin (4, 2), the position is (106, 48).
                if (mAnimationIndex == 0)
                {
                    //  This is the main root.  The transform controls the moveable root by default....
                    mPosition.X = parentTransform.Translation.X;
                    mPosition.Y = parentTransform.Translation.Y;
                    mPosition += xform.mTranslate;
                    mPosition -= mOrigin;
                    Matrix originTransform1 = Matrix.CreateTranslation(-mOrigin.X, -mOrigin.Y, 0);
                    Matrix originTransform2 = Matrix.CreateTranslation(mOrigin.X, mOrigin.Y, 0);
                    // XNA matrices apply left to right: scale and rotate about the origin, then
                    // shift by translate minus origin, then apply the parent transform.
                    newParent = originTransform1 * Matrix.CreateScale(xform.mScale.X, xform.mScale.Y, 1) * Matrix.CreateRotationZ(xform.mRotate) * originTransform2 * Matrix.CreateTranslation(xform.mTranslate.X - mOrigin.X, xform.mTranslate.Y - mOrigin.Y, 0) * parentTransform;
                }
                else if (mAnimationIndex >= 1)
                {
                    // The parent has already been updated, so its rotation, scale and visibility
                    // are accumulated values. This layer's own values, just assigned, are added to
                    // them, multiplied by them or ANDed with them.
                    mPosition = Vector2.Transform(xform.mTranslate + xform.mOrigin, parentTransform);
                    mRotation += mParent.GetRotation();
                    mScale *= mParent.GetScale();
                    mVisible = mVisible && mParent.GetVisiblity();

                    // Built from this layer's own flip flags only; the parent's flip is not
                    // combined in.
                    SpriteEffects dieEffect = SpriteEffects.None;

                    if (mFlipH)
                    {
                        dieEffect |= SpriteEffects.FlipHorizontally;
                    }

                    if (mFlipV)
                    {
                        dieEffect |= SpriteEffects.FlipVertically;
                    }

                    if (mSprite != null)
                    {
                        // The animation is switched only when its name differs, so the same clip
                        // is not restarted every frame. Manual control or a paused multi-sprite
                        // leaves the current animation running.
                        if (!mManualSpriteControl && !String.IsNullOrEmpty(xform.mProxyAnimation))
                        {
                            if (!mMultiSprite.GetPauseTransformAnimation() && mSprite.GetCurrentAnimationName() != xform.mProxyAnimation)
                            {
                                mSprite.PlayAnimation(xform.mProxyAnimation, true);
                            }
                        }

                        mSprite.SetPosition(mPosition);
                        mSprite.SetAngle(mRotation);
                        mSprite.SetScale(mScale);
                        mSprite.SetFlip(dieEffect);
                        mSprite.SetVisible(mVisible);
                    }
                    else if (mObject != null)
                    {
                        mObject.SetPosition(mPosition);
                        mObject.GetSprite().SetFlip(dieEffect);
                        mObject.GetSprite().SetVisible(mVisible);
                    }

                    // Unlike the root, the translation here does not subtract the origin, matching
                    // the position computed above from translate plus origin.
                    if (mLayers != null && mLayers.Count > 0)
                    {
                        Matrix originTransform1 = Matrix.CreateTranslation(-mOrigin.X, -mOrigin.Y, 0);
                        Matrix originTransform2 = Matrix.CreateTranslation(mOrigin.X, mOrigin.Y, 0);
                        newParent = originTransform1 * Matrix.CreateScale(xform.mScale.X, xform.mScale.Y, 1) * Matrix.CreateRotationZ(xform.mRotate) * originTransform2 * Matrix.CreateTranslation(xform.mTranslate.X, xform.mTranslate.Y, 0) * parentTransform;
                    }
                }
            }

            // Collision and muzzle use the incoming parent matrix, not newParent, and run even for
            // layers without an animation index.
            if (mCollisionIndex >= 0)
            {
                mMultiSprite.ApplyCollisionTransform(mCollisionIndex, parentTransform, flip);
            }

            if (mMuzzleIndex >= 0)
            {
                mMultiSprite.ApplyMuzzleTransform(mMuzzleIndex, parentTransform, mParent.GetRotation(), flip);
            }

            // Children run after this layer's own state is set, because they read its rotation,
            // scale and visibility.
            if (mLayers != null)
            {
                foreach (THMSHierarchyLayer layer in mLayers)
                {
                    layer.UpdateTransforms(newParent, previousAnimation, currentAnimation, blendLerp, flip);
                }
            }
        }

        internal void UpdateTransforms(Matrix parentTransform, THMultiSpriteAnimation animation, SpriteEffects flip)
        {
            UpdateTransforms(parentTransform, null, animation, 1.0f, flip);
        }

        /// <summary>
        /// Expects lastTexture to be the texture of the batch currently begun, or null when no
        /// batch is open, and returns the same for the next call. Invisible layers return it
        /// unchanged.
        /// </summary>
        internal Texture2D Draw(SpriteBatch spriteBatch, Texture2D lastTexture)
        {
            if (mVisible)
            {
                Effect effect = THGame.GetGameplay().GetCreatureEffect();
                bool randomizeScaling = mMultiSprite.GetScaleRandomizationEnabled();

                // hack to change enabled state for debugging
                if (Keyboard.GetState().IsKeyDown(Keys.G))
                    randomizeScaling = !randomizeScaling;

                if (mTexture != null)
                {
                    Vector2 tempPos = mPosition;
                    // The draw origin is the texture centre offset by the layer origin: a 64x32
                    // texture with origin (4, 2) gives (36, 18).
                    Vector2 pos = new Vector2(mTexture.Width, mTexture.Height) * 0.5f + mOrigin;
                    Vector2 offset = tempPos;
                    SpriteEffects dieEffect = SpriteEffects.None;

                    // Horizontal flip takes priority; the two flips are never combined for plain
                    // textures.
                    if (mFlipH)
                    {
                        dieEffect = SpriteEffects.FlipHorizontally;
                    }
                    else if (mFlipV)
                    {
                        dieEffect = SpriteEffects.FlipVertically;
                    }

                    // The batch is restarted only on a texture change. Effect parameters must be
                    // set before Begin, because they are set up once per batch.
                    if (mTexture != lastTexture)
                    {
                        if (lastTexture != null)
                        {
                            spriteBatch.End();
                        }

                        lastTexture = mTexture;

                        THGraphics.SetEffectParameter(effect, "AtlasOffset", Vector2.Zero);
                        THGraphics.SetEffectParameter(effect, "Origin", Vector2.Zero);
                        THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(mTexture.Width, mTexture.Height));

                        if (randomizeScaling)
                            THGraphics.SetEffectParameter(effect, "ScaleRandomization", 1f);

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                    }

                    spriteBatch.Draw(mTexture, offset, null, mMultiSprite.GetTint(), mRotation, pos, mScale, dieEffect, 0.0f);
                }

                if (mSprite != null)
                {
                    Texture2D texture = mSprite.GetTexture();

                    if (texture != lastTexture)
                    {
                        if (lastTexture != null)
                        {
                            spriteBatch.End();
                        }

                        lastTexture = texture;

                        // The atlas offset and origin come from the sprite's current frame at the
                        // moment the batch begins.
                        THFrameData current = mSprite.GetCurrentFrame();
                        Vector2 offset = new Vector2(current.mU, current.mV);
                        Vector2 origin = new Vector2(current.mOriginX - current.mCropX, current.mOriginY - current.mCropY);
                        THGraphics.SetEffectParameter(effect, "AtlasOffset", offset);
                        THGraphics.SetEffectParameter(effect, "Origin", origin);
                        THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(texture.Width, texture.Height));

                        if (randomizeScaling)
                            THGraphics.SetEffectParameter(effect, "ScaleRandomization", 1f);

                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                    }

                    mSprite.SetTint(mMultiSprite.GetTint());
                    mSprite.Draw(spriteBatch);
                }
                else if (mObject != null)
                {
                    // A creature draws outside this layer's batch, so any open batch is ended.
                    // Returning null makes the next layer begin a new one.
                    if (lastTexture != null)
                    {
                        spriteBatch.End();
                        lastTexture = null;
                    }

                    // CustomDraw() overwrites the effect we are using for color/warp so record the shader params here and apply after drawing object
                    EffectTechnique oldTech = effect.CurrentTechnique;
                    Vector4 oldWarpH = effect.Parameters["Static_Heat_Glitch_W"].GetValueVector4();
                    Vector4 oldPulseColor = effect.Parameters["PulseColor"].GetValueVector4();

                    if (randomizeScaling)
                        THGraphics.SetEffectParameter(effect, "ScaleRandomization", 1f);

                    mObject.CustomDraw(spriteBatch, THGame.GetGameplay().GetCamera(), effect);

                    // Restore state
                    effect.CurrentTechnique = oldTech;
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", oldWarpH);
                    THGraphics.SetEffectParameter(effect, "PulseColor", oldPulseColor);
                }

                // Cleanup
                THGraphics.SetEffectParameter(effect, "ScaleRandomization", 0f);
            }
        
            // The texture still open here, or null, must be passed to the next Draw call so the
            // batch can be ended correctly.
            return lastTexture;
        }
    }
}
