/*
 * A permanent pickup: acquiring it queues an acquire-item UI state for the hero, and drawing
 * pulses it with the audio beat through effect parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
	class THNonConsumableItem : THItem
	{
		public THNonConsumableItem( THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position )
			: base( itemData, spriteData, texture, position )
		{
		}

		public override void OnAcquire( THCharacter character )
		{
			// Casts to THHero, so only a hero can acquire these; any other character type throws
			// InvalidCastException.
			THAcquireItemState state = new THAcquireItemState( (THHero)character, this );
			THGame.mGame.AddUIState( state );
			base.OnAcquire( character );
		}

		public override void Draw( SpriteBatch spriteBatch, THCamera camera, Effect effect )
		{
			if( mSprite.GetVisible() )
			{
				// The pulse follows (sin(beat·π·0.5 + π/2) + 1) / 2: beat 0 gives 1, beat 2 gives
				// 0 and beat 4 gives 1 again. The result is then scaled by the item's mPulseVal.
				float pulseVal = 0f;
				float freq = 0.5f;
				float vF = THGame.mGame.mAudio.GetNonSyncedBeatCount();
				vF *= MathHelper.Pi;
				vF *= freq;
				vF += ( MathHelper.Pi / 2.0f ); //  90 degrees to begin at the top
				pulseVal = (float)Math.Sin( vF );
				pulseVal = ( pulseVal + 1.0f ) * 0.5f;

				THGraphics.SetEffectParameter( effect, "PulseVal", pulseVal * mItemData.mPulseVal );
				THGraphics.SetEffectParameter( effect, "WhiteFade", mWhiteFade );
			
				spriteBatch.Begin( SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect );
				foreach( EffectPass pass in effect.CurrentTechnique.Passes )
				{
					mSprite.Draw( spriteBatch );
					pass.Apply();
				}
				spriteBatch.End();
			}
		}
	}
}
