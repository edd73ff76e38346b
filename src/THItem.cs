/*
 * A pickup item drawn from its item data. On each update while the item is alive, it checks
 * whether the hero overlaps it and calls OnAcquire. The base OnAcquire marks the item dead and can
 * start an explosion. Draw renders the sprite through the effect, adding an adjustable white fade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace WelveRex
{
	class THItem : THGameObject
	{
		public THItemData mItemData;
		public THSpriteData mSpriteData;
		public Texture2D mTexture;
        protected float mWhiteFade = 0.0f;

		public THItem(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position)
            : base(position)
		{
			mItemData = itemData;
			mSpriteData = spriteData;
			mTexture = texture;

			mSprite = new THSprite(spriteData, texture);
			
			// The pickup animation is preferred, and the icon animation is used when none is
			// named.
			if ((!String.IsNullOrEmpty(itemData.mPickupAnimation)))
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

			mSprite.SetLockToBeat(true);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			// The base OnAcquire clears mIsAlive, so the overlap check stops after the first
			// pickup.
			if (mIsAlive)
			{
				RectangleF itemBounds = GetWorldCollisionBounds().CreateBoundingRect();
				THHero hero = THGame.GetGameplay().GetHero();
				RectangleF heroBounds = hero.GetWorldCollisionBounds().CreateBoundingRect();
				if (itemBounds.Intersects(heroBounds))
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

		/// <summary>
		/// The explosion starts at the item's position with no owner and NONE allegiance, and it is
		/// skipped when no explosion name is given.
		/// </summary>
		public virtual void OnAcquire(THCharacter character)
		{
			mIsAlive = false;

			if (!string.IsNullOrEmpty(mItemData.mAcquireExplosion))
			{
				THGame.GetGameplay().GetEffectsManager().StartExplosion(mItemData.mAcquireExplosion, mPosition, null, null, THAllegiance.NONE);
			}
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (mSprite.GetVisible())
			{
                // PulseVal is always zero here, and WhiteFade comes from SetWhiteFade, starting at
                // 0.
                float pulseVal = 0;
				THGraphics.SetEffectParameter(effect, "PulseVal", pulseVal);
                THGraphics.SetEffectParameter(effect, "WhiteFade", mWhiteFade);

                // Immediate mode is used so the parameters just set are applied to this draw; the
                // sprite is drawn once per technique pass.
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
