/*
 * Builds one node of a layered, animated sprite tree from layer data, and keeps that node's
 * blended transform for drawing. The constructor loads the node's content (a texture, a proxy
 * sprite or a creature), registers the node with the owning multi-sprite and recursively builds
 * its children. Each frame, UpdateTransforms walks the tree top-down. Each node samples its
 * animation track, folds in its parent's freshly updated rotation, scale and visibility, pushes
 * the result into its proxy sprite or creature, and hands a composed matrix to its children. Draw
 * then renders the node through the gameplay's shared creature effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    internal class THMSHierarchyLayer
    {
        /// <summary>
        /// Set only for layers built from a file name, and drawn whole in Draw.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Texture2D mTexture;
        /// <summary>
        /// Set only for proxy layers; UpdateTransforms drives its position, angle, scale, flip,
        /// visibility and animation.
        /// </summary>
        public THSprite mSprite;
        /// <summary>
        /// Set only for object layers: a creature made by the creature factory and added to the
        /// current room.
        /// </summary>
        public THGameObject mObject;
        /// <summary>
        /// Null for the tree's root. A node with an animation index of 1 or more reads rotation,
        /// scale and visibility from it, and a node with a muzzle index reads its rotation, so such
        /// nodes need a parent.
        /// </summary>
        private THMSHierarchyLayer mParent;
        private THMultiSprite mMultiSprite;

        private Vector2 mOrigin = Vector2.Zero;
        private Vector2 mPosition = Vector2.Zero;

        private float mRotation;

        private Vector2 mScale = Vector2.One;

        private bool mVisible = true;

        private bool mFlipH;

        private bool mFlipV;

        private string mName;

        private bool mManualSpriteControl;

        /// <summary>
        /// Below 0 the node has no animated transform and passes its parent's matrix through
        /// unchanged. A value of 0 selects root-style placement in UpdateTransforms, and 1 or more
        /// selects child-style placement.
        /// </summary>
        public int mAnimationIndex = -1;

        public int mCollisionIndex = -1;

        public int mMuzzleIndex = -1;

        /// <summary>
        /// Stays null when the layer data has no child list; otherwise it holds the children in
        /// reverse of their data order.
        /// </summary>
        public List<THMSHierarchyLayer> mLayers;

        /// <summary>
        /// At most one content kind is taken, checked in the order file, proxy, object, group; a
        /// group only gets a name. Registration with the owner happens before the children are
        /// built, so the owner's render list receives each node ahead of its descendants.
        /// </summary>
        public THMSHierarchyLayer(THMultiSprite owner, THMSHierarchyLayer parent, ContentManager content, string texturePath, THMSHierarchyLayerData layerData, THSpriteData proxySpriteData, Texture2D proxyTexture)
        {
            mMultiSprite = owner;
            mParent = parent;

            mAnimationIndex = layerData.mAnimationIndex;
            mCollisionIndex = layerData.mCollisionIndex;
            mMuzzleIndex = layerData.mMuzzleIndex;

            if (!String.IsNullOrEmpty(layerData.mFileName))
            {
                mName = layerData.mFileName;
                mTexture = content.Load<Texture2D>(texturePath+"\\"+Path.GetFileNameWithoutExtension(layerData.mFileName));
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
                mObject = THGame.GetGameplay().GetCreatureFactory().Create(content, null, mName, Vector2.Zero, false, false);
                mObject.SetUseCustomDraw(true);
                THGame.GetGameplay().GetCurrentRoom().AddCreature(mObject);
                owner.AddObjectLayer(this);
                owner.AddRenderLayer(this);
            }
            else if (!String.IsNullOrEmpty(layerData.mGroupName))
            {
                mName = layerData.mGroupName;
            }

            // Only animated nodes are registered as hierarchy layers, whatever their content kind.
            if (mAnimationIndex >= 0)
            {
                owner.AddHierarchyLayer(this);
            }

            if (layerData.mLayers != null)
            {
                mLayers = new List<THMSHierarchyLayer>();

                // evaluate from back-to-front
                for (int i = layerData.mLayers.Count - 1; i >= 0; --i)
                {
                    // Because the loop runs from the last data entry to the first, mLayers[0] is
                    // the last data entry, and children are registered and later updated in that
                    // reversed order.
                    THMSHierarchyLayerData layer = layerData.mLayers[i];
                    THMSHierarchyLayer child = new THMSHierarchyLayer(owner, this, content, texturePath, layer, proxySpriteData, proxyTexture);
                    mLayers.Add(child);
                }
            }
        }

        public string GetName()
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

        /// <summary>
        /// The local transform starts as the parent matrix and is replaced only when this node
        /// builds its own, so unanimated and childless nodes hand parentTransform down unchanged.
        /// </summary>
        internal void UpdateTransforms(Matrix parentTransform, THMultiSpriteAnimation previousAnimation, THMultiSpriteAnimation currentAnimation, float blendLerp, SpriteEffects flip)
        {
            Matrix transform = parentTransform;

            if (mAnimationIndex >= 0)
            {
                THMSTransform tx = THMultiSpriteAnimation.LerpTransform(mAnimationIndex, previousAnimation, currentAnimation, blendLerp);

                // Mirrors the sampled pose about the vertical axis for a horizontally flipped
                // multi-sprite, and toggles FlipH so the image mirrors too. For example, translate
                // (10,4) with rotation 0.3 becomes (-10,4) with rotation -0.3.
                if ((flip & SpriteEffects.FlipHorizontally) != 0)
                {
                    tx.mFlipH = !tx.mFlipH;
                    tx.mOrigin.X = -tx.mOrigin.X;
                    tx.mTranslate.X = -tx.mTranslate.X;
                    tx.mRotate = -tx.mRotate;
                }
                

                mOrigin = tx.mOrigin;
                mRotation = tx.mRotate;
                mScale = tx.mScale;
                mFlipH = tx.mFlipH;
                mFlipV = tx.mFlipV;
                mVisible = tx.mVisibility;

                // Root-style node: its position is the parent translation plus the track
                // translation minus the origin. For example, parent (100,50), translate (8,0) and
                // origin (2,3) give (106,47).
                if (mAnimationIndex == 0)
                {
                    mPosition.X = parentTransform.Translation.X;
                    mPosition.Y = parentTransform.Translation.Y;

                    mPosition += tx.mTranslate;
                    mPosition -= mOrigin;

                    Matrix transLocal = Matrix.CreateTranslation(-mOrigin.X, -mOrigin.Y, 0);
                    Matrix transLocalBack = Matrix.CreateTranslation(mOrigin.X, mOrigin.Y, 0);
                    // XNA multiplies row vectors, so the leftmost factor applies first. The chain
                    // shifts by -origin, scales, rotates and shifts back, so the origin is the
                    // pivot. It then offsets by translate minus origin and finally applies the
                    // parent matrix.
                    transform = transLocal * Matrix.CreateScale(tx.mScale.X, tx.mScale.Y, 1) * Matrix.CreateRotationZ(tx.mRotate) * transLocalBack * Matrix.CreateTranslation(tx.mTranslate.X - mOrigin.X, tx.mTranslate.Y - mOrigin.Y, 0) * parentTransform;
                }
                else if (mAnimationIndex >= 1)
                {
                    // Child-style node: translate plus origin is carried through the parent
                    // matrix. Rotation and scale then accumulate the parent's values, which are
                    // current because the parent was updated first. The node stays visible only if
                    // the parent is visible too.
                    mPosition = Vector2.Transform(tx.mTranslate+tx.mOrigin, parentTransform);
                   
                    mRotation += mParent.GetRotation();
                    mScale *= mParent.GetScale();
                    mVisible &= mParent.GetVisiblity();
                   
                    SpriteEffects spriteEffects = SpriteEffects.None;
                    if (mFlipH)
                    {
                        spriteEffects |= SpriteEffects.FlipHorizontally;
                    }
                    if (mFlipV)
                    {
                        spriteEffects |= SpriteEffects.FlipVertically;
                    }

                    if (mSprite != null)
                    {
                        // A proxy animation starts only with manual control off, a non-empty track
                        // name and the owner's transform animation not paused. The name comparison
                        // stops an already playing animation from restarting every frame.
                        if (!mManualSpriteControl && !String.IsNullOrEmpty(tx.mProxyAnimation) && !mMultiSprite.GetPauseTransformAnimation())
                        {
                            if (mSprite.GetCurrentAnimationName() != tx.mProxyAnimation)
                            {
                                mSprite.PlayAnimation(tx.mProxyAnimation, true);
                            }
                        }
                        mSprite.SetPosition(mPosition);
                        mSprite.SetAngle(mRotation);
                        mSprite.SetScale(mScale);
                        mSprite.SetFlip(spriteEffects);
                        mSprite.SetVisible(mVisible);
                    }
                    else if (mObject != null)
                    {
                        // Creatures receive only position, flip and visibility; the accumulated
                        // rotation and scale are not passed to them.
                        mObject.SetPosition(mPosition);
                        mObject.GetSprite().SetFlip(spriteEffects);
                        mObject.GetSprite().SetVisible(mVisible);
                    }

                    // The child matrix is built only when children exist. Unlike the root form,
                    // its final offset is the plain translation, with no origin subtracted.
                    if (mLayers != null && mLayers.Count > 0)
                    {
                        Matrix transLocal = Matrix.CreateTranslation(-mOrigin.X, -mOrigin.Y, 0);
                        Matrix transLocalBack = Matrix.CreateTranslation(mOrigin.X, mOrigin.Y, 0);
                        transform = transLocal * Matrix.CreateScale(tx.mScale.X, tx.mScale.Y, 1) * Matrix.CreateRotationZ(tx.mRotate) * transLocalBack * Matrix.CreateTranslation(tx.mTranslate.X, tx.mTranslate.Y, 0) * parentTransform;
                    }
                }
            }

            // Collision and muzzle transforms receive the parent matrix rather than this node's,
            // together with the flip.
            if (mCollisionIndex >= 0)
            {
                // collision box hierarchy
                mMultiSprite.ApplyCollisionTransform(mCollisionIndex, parentTransform, flip);
            }

            if (mMuzzleIndex >= 0)
            {
                mMultiSprite.ApplyMuzzleTransform(mMuzzleIndex, parentTransform, mParent.GetRotation(), flip);
            }

            if (mLayers != null)
            {
                // Recursing only after this node's fields are set is what lets each child read its
                // parent's updated values.
                foreach (THMSHierarchyLayer layer in mLayers)
                {
                    layer.UpdateTransforms(transform, previousAnimation, currentAnimation, blendLerp, flip);
                }
            }

        }

        /// <summary>
        /// Single-animation form: forwards a null previous animation with a blend factor of 1.0.
        /// </summary>
        internal void UpdateTransforms(Matrix parentTransform, THMultiSpriteAnimation animation, SpriteEffects flip)
        {
            UpdateTransforms(parentTransform, null, animation, 1.0f, flip);
        }

        /// <summary>
        /// Draws nothing when the accumulated visibility is false. The texture and proxy paths each
        /// open and close their own batch, so the effect parameters set just before apply to that
        /// layer alone.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch)
        {
            if ( mVisible )
            {
                Effect effect = THGame.GetGameplay().GetCreatureEffect();

                bool randomScale = mMultiSprite.GetScaleRandomizationEnabled();
                // Holding G inverts the owner's scale-randomization setting for this draw; the
                // parameter is set back to 0 at the end either way.
                KeyboardState kbstate = Keyboard.GetState();
                if (kbstate.IsKeyDown(Keys.G))
                {
                    randomScale = !randomScale;
                }
                if (randomScale)
                {
                    THGraphics.SetEffectParameter(effect, "ScaleRandomization", 1.0f);
                }

                if (mTexture != null)
                {
                    Vector2 screenPos = mPosition;
                    // The SpriteBatch origin is the pivot in texture pixels: the texture centre
                    // shifted by the animated origin. A 64x32 texture with origin (4,0) pivots at
                    // (36,16).
                    Vector2 textureCenter = new Vector2(mTexture.Width, mTexture.Height) * 0.5f + mOrigin;
                    Vector2 screenPos2 = screenPos;
                    SpriteEffects flip = SpriteEffects.None;
                    if (mFlipH)
                    {
                        flip |= SpriteEffects.FlipHorizontally;
                    }else if (mFlipV)
                    {
                        flip |= SpriteEffects.FlipVertically;
                    }
                  
                    // A whole-texture draw has no atlas region, so the atlas offset and origin are
                    // zeroed and the size is the full texture.
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", new Vector2(0,0));
                    THGraphics.SetEffectParameter(effect, "Origin", new Vector2(0,0));
                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(mTexture.Width, mTexture.Height));
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                    spriteBatch.Draw(this.mTexture, screenPos2, null, mMultiSprite.GetTint(), (float)this.mRotation, textureCenter, this.mScale, flip, 0f);
                    spriteBatch.End();
                }

                if (mSprite != null)
                {
                    Texture2D texture = mSprite.GetTexture();
                    THFrameData cf = mSprite.GetCurrentFrame();
                    // The current frame supplies its atlas position, and its origin minus its crop
                    // gives the pivot within the cropped image.
                    Vector2 atlasOffset = new Vector2(cf.mU, cf.mV);
                    Vector2 offset = new Vector2(cf.mOriginX - cf.mCropX, cf.mOriginY - cf.mCropY);
                    THGraphics.SetEffectParameter(effect, "AtlasOffset", atlasOffset);
                    THGraphics.SetEffectParameter(effect, "Origin", offset);
                    THGraphics.SetEffectParameter(effect, "CreatureTextureSize", new Vector2(texture.Width,texture.Height));
                    mSprite.SetTint(mMultiSprite.GetTint());
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                    mSprite.Draw(spriteBatch);

                    spriteBatch.End();

                }
                else if (mObject != null)
                {
                    // object manages its own draw
                    EffectTechnique currentTech = effect.CurrentTechnique;
                    // The creature draws with the shared effect, so the current technique and
                    // these two parameters are saved first and written back afterwards for the
                    // layers drawn next.
                    Vector4 Static_Heat_Glitch_W = effect.Parameters["Static_Heat_Glitch_W"].GetValueVector4();
                    Vector4 PulseColor = effect.Parameters["PulseColor"].GetValueVector4();
                    mObject.CustomDraw(spriteBatch, THGame.GetGameplay().GetCamera(), effect);

                    effect.CurrentTechnique = currentTech;
                    THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", Static_Heat_Glitch_W);
                    THGraphics.SetEffectParameter(effect, "PulseColor", PulseColor);
                }

                THGraphics.SetEffectParameter(effect, "ScaleRandomization", 0f);
            }
        }
    };
};
