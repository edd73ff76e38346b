/*
 * A permanent pickup: acquiring it opens an acquire-item UI state for the hero, and drawing runs
 * its own sprite batch with a shader whose pulse follows the music's beat count.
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
	internal class THNonConsumableItem : THItem
	{
		public THNonConsumableItem(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position) : base(itemData, spriteData, texture, position)
		{
		}

		public override void OnAcquire(THCharacter character)
		{
			// The character is cast to THHero, so only a hero can acquire this item.
			THAcquireItemState acquireItemState = new THAcquireItemState((THHero)character, this);
			THGame.mGame.AddUIState(acquireItemState);
			base.OnAcquire(character);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			if (this.mSprite.GetVisible())
			{
				float pulse = 0f;
				float beatRate = 0.5f;
				// The quarter-turn shift starts the wave at its peak and the 0.5 rate gives one
				// cycle per four beats; after remapping to 0..1, beat 0 gives 1 and beat 2 gives
				// 0.
				pulse = (float)Math.Sin((double)(THGame.mGame.mAudio.GetNonSyncedBeatCount() * MathHelper.Pi * beatRate + MathHelper.PiOver2));
				pulse = (pulse + 1f) * 0.5f;
				// The item's pulse value scales the shader pulse, so a value of 0 turns it off.
				THGraphics.SetEffectParameter(effect, "PulseVal", pulse * this.mItemData.mPulseVal);
				THGraphics.SetEffectParameter(effect, "WhiteFade", this.mWhiteFade);
				spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
				foreach (EffectPass passis in effect.CurrentTechnique.Passes)
				{
					this.mSprite.Draw(spriteBatch);
					passis.Apply();
				}
				spriteBatch.End();
			}
		}
	}
}
