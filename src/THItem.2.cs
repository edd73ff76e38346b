/*
 * Base game object for pickups. It builds a sprite from the item and sprite data and checks each
 * update whether its bounding rectangle overlaps the hero's. On overlap it calls the virtual
 * OnAcquire, which marks the item dead so later updates skip the check. Draw renders the sprite
 * through the supplied effect, using the white fade stored by SetWhiteFade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    class THItem : THGameObject
    {
        public THItemData mItemData;
        public THSpriteData mSpriteData;
        public Texture2D mTexture;

        protected float mWhiteFade;

        public THItem(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position)
            : base(position)
        {
            mItemData = itemData;
            mSpriteData = spriteData;
            mTexture = texture;

            mSprite = new THSprite(spriteData, texture);

            // When a pickup animation is named, it takes priority over the icon animation.
            if (!String.IsNullOrEmpty(itemData.mPickupAnimation))
            {
                mSprite.PlayAnimation(itemData.mPickupAnimation, true);
            }
            else
            {
                mSprite.PlayAnimation(itemData.mIconAnimation, true);
            }

            mSprite.SetScale(new Vector2(itemData.mScale, itemData.mScale));
            mSprite.SetPosition(position);
            mSprite.SetTint(itemData.mTint);

            // The sprite starts locked to the beat; subclasses such as THConsumableItem turn this
            // off.
            mSprite.SetLockToBeat(true);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive)
            {
                THCollidable collidable = GetWorldCollisionBounds();

                RectangleF ourBounds = collidable.CreateBoundingRect();

                THHero hero = THGame.GetGameplay().GetHero();

                THCollidable heroCollidable = hero.GetWorldCollisionBounds();

                RectangleF heroBounds = heroCollidable.CreateBoundingRect();

                // Only the axis-aligned bounding rectangles are compared, not the full collision
                // shapes.
                if (ourBounds.Intersects(heroBounds))
                {
                    OnAcquire(hero);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        internal void SetWhiteFade(float fade)
        {
            mWhiteFade = fade;
        }

        public virtual void OnAcquire(THCharacter character)
        {
            // Clearing mIsAlive keeps the overlap test in UpdateInternal from acquiring the same
            // item again on later frames.
            mIsAlive = false;

            if(!String.IsNullOrEmpty(mItemData.mAcquireExplosion))
            {
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(mItemData.mAcquireExplosion,
                    mPosition, null, null, THAllegiance.NONE);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mSprite.GetVisible())
            {
                float pulseVal = 0;
               
                // PulseVal is always 0 here, and WhiteFade carries whatever SetWhiteFade last
                // stored.
                THGraphics.SetEffectParameter(effect, "PulseVal", pulseVal);
                THGraphics.SetEffectParameter(effect, "WhiteFade", mWhiteFade);

                // Immediate sort mode with the passed effect, so the shader parameters set just
                // above apply to this batch.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    mSprite.Draw(spriteBatch);

                    pass.Apply();
                }

                spriteBatch.End();
            }
        }
    }
}
