/*
 * Draws one texture as a background through the game's shared background effect. It selects the
 * data's shader technique and works out which part of the texture to show and where, from the
 * camera, room position, parallax and wrap settings. It then sets the effect's view, size, colour,
 * gradient and beat-cycle parameters and draws the texture in an immediate sprite batch.
 * Brightness and the music pulse scale the colour, while alpha comes from the data and the
 * background's own alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
	internal class THBitmapBackground : THBackground
	{
		public Texture2D mTexture;
		public THBitmapBackground(ContentManager content, THBackgroundData backgroundData) : base(backgroundData)
		{
			this.mTexture = content.Load<Texture2D>(backgroundData.mTextureName);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
			Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();
			// Switches technique only when it differs, since the effect object is shared.
			if (backgroundEffect.CurrentTechnique.Name != this.mBackgroundData.mTechnique)
			{
				backgroundEffect.CurrentTechnique = backgroundEffect.Techniques[this.mBackgroundData.mTechnique];
			}
			SamplerState samplerState;
			// Wrapping samples repeat the texture across a camera-sized source rectangle; clamping
			// stops at the texture's edges.
			if (this.mBackgroundData.mWrap)
			{
				samplerState = SamplerState.PointWrap;
			}
			else
			{
				samplerState = SamplerState.PointClamp;
			}
			Vector2 drawPosition = Vector2.Zero;
			// The default source is camera-sized; drawn at the screen origin, it covers the whole
			// view.
			RectangleF sourceRect = new RectangleF(0f, 0f, camera.GetSize().X, camera.GetSize().Y);
			Vector2 viewOffset = camera.GetTopLeft();
			viewOffset -= roomPos;
			// Unwrapped, the whole texture is drawn once at the background's position, and
			// parallax is applied only to the view offset sent to the shader.
			if (!this.mBackgroundData.mWrap)
			{
				viewOffset *= this.mBackgroundData.mParallax;
				drawPosition = this.mPosition;
				sourceRect.Width = (float)this.mTexture.Width;
				sourceRect.Height = (float)this.mTexture.Height;
			}
			else
			{
				// Wrapped, the background's own position shifts the view first and parallax then
				// scales the result.
				viewOffset -= this.mPosition;
				viewOffset *= this.mBackgroundData.mParallax;
				// For sideways-only wrapping, the view rectangle is cut to the rows where the
				// texture exists (0 to its height), moved back into screen space and intersected
				// with the screen. E.g. texture height 100, view offset (0, -50) and camera height
				// 270: the view spans -50 to 220, so the rectangle becomes Y 0 with height 100,
				// shifts to Y 50, and a 100-pixel strip is drawn at (0, 50).
				if (this.mBackgroundData.mWrapX)
				{
					RectangleF viewRect = new RectangleF(viewOffset.X, viewOffset.Y, camera.GetSize().X, camera.GetSize().Y);
					float textureTop = 0f;
					float textureBottom = (float)this.mTexture.Height;
					// The texture starts below the view, so nothing is drawn.
					if (textureTop >= viewRect.Bottom)
					{
						viewRect.Height = 0f;
					}
					else
					{
						if (textureTop < viewRect.Top)
						{
							// The texture ends above the view, so nothing is drawn. If it ends
							// inside the view, only the rows from the view's top down to the
							// texture's bottom are kept.
							if (textureBottom < viewRect.Top)
							{
								viewRect.Height = 0f;
							}
							else
							{
								if (textureBottom < viewRect.Bottom)
								{
									viewRect.Height = textureBottom - viewRect.Top;
								}
							}
						}
						else
						{
							// The texture starts inside the view: rows are kept from its top to
							// the view's bottom or to its own bottom, whichever comes first.
							if (textureBottom >= viewRect.Bottom)
							{
								viewRect.Height = viewRect.Bottom - textureTop;
							}
							else
							{
								viewRect.Height = textureBottom - textureTop;
							}
							viewRect.Y = textureTop;
						}
					}
					viewRect.Location -= viewOffset;
					sourceRect = (RectangleF)Rectangle.Intersect((Rectangle)sourceRect, (Rectangle)viewRect);
					drawPosition = new Vector2(sourceRect.X, sourceRect.Y);
				}
			}
			// Truncation toward zero snaps both values to whole pixels, e.g. -3.7 becomes -3.
			sourceRect.X = (float)((int)sourceRect.X);
			sourceRect.Y = (float)((int)sourceRect.Y);
			viewOffset.X = (float)((int)viewOffset.X);
			viewOffset.Y = (float)((int)viewOffset.Y);
			// The screen-space offset is added after all the view maths, so parallax and wrapping
			// do not affect it.
			drawPosition += this.mScreenPosition;
			// An empty source, such as a sideways-wrapping strip entirely off screen, skips
			// drawing and leaves the effect parameters untouched.
			if (sourceRect.Width > 0f && sourceRect.Height > 0f)
			{
				// Brightness and the pulse scale all four components, then alpha is reset to the
				// data's alpha times mAlpha, so only the colour dims. E.g. colour multiply (1, 1,
				// 1, 0.5), brightness 0.5, mAlpha 1 and no pulse give (0.5, 0.5, 0.5, 0.5).
				Vector4 colorMultiply = this.mBackgroundData.mColorMultiply * brightness;
				if (this.mBackgroundData.mBeatsPerPulse > 0f)
				{
					float pulseValue = THGame.mGame.mAudio.GetPulseValue(this.mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
					colorMultiply *= pulseValue;
				}
				colorMultiply.W = this.mBackgroundData.mColorMultiply.W;
				colorMultiply.W *= this.mAlpha;
				THGraphics.SetEffectParameter(backgroundEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
				THGraphics.SetEffectParameter(backgroundEffect, "ViewportSize", camera.GetSize());
				THGraphics.SetEffectParameter(backgroundEffect, "ViewportPos", viewOffset);
				THGraphics.SetEffectParameter(backgroundEffect, "TextureSize", new Vector2((float)this.mTexture.Width, (float)this.mTexture.Height));
				THGraphics.SetEffectParameter(backgroundEffect, "ColorMultiply", colorMultiply);
				THGraphics.SetEffectParameter(backgroundEffect, "ColorOffset", this.mBackgroundData.mColorOffset * brightness);
				// Gradient parameters are sent only when the data has a gradient block; otherwise
				// the shared effect keeps the values it last held.
				if (this.mBackgroundData.mGradientData != null)
				{
					THGraphics.SetEffectParameter(backgroundEffect, "StartColor", this.mBackgroundData.mGradientData.mStartColor);
					THGraphics.SetEffectParameter(backgroundEffect, "EndColor", this.mBackgroundData.mGradientData.mEndColor);
					THGraphics.SetEffectParameter(backgroundEffect, "StartY", this.mBackgroundData.mGradientData.mStartY);
					THGraphics.SetEffectParameter(backgroundEffect, "EndY", this.mBackgroundData.mGradientData.mEndY);
				}
				// Picks one of three cycle colours from the whole beat number modulo 3, computed
				// as count % 3 minus the fractional part; e.g. 5 gives 2 and 6 gives 0. The
				// matching amount is 1 and the others are 0.
				if (this.mBackgroundData.mColorCycle)
				{
					float nonSyncedBeatCount = THGame.mGame.mAudio.GetNonSyncedBeatCount();
					float beatPhase = nonSyncedBeatCount % 3f;
					beatPhase -= nonSyncedBeatCount % 1f;
					float beat2Amount = 0f, beat1Amount = 0f, beat0Amount = 0f;
					if (beatPhase == 0f)
					{
						beat0Amount = 1f;
					}
					else
					{
						if (beatPhase == 1f)
						{
							beat1Amount = 1f;
						}
						else
						{
							if (beatPhase == 2f)
							{
								beat2Amount = 1f;
							}
						}
					}
					THGraphics.SetEffectParameter(backgroundEffect, "Beat0Amount", beat0Amount);
					THGraphics.SetEffectParameter(backgroundEffect, "Beat1Amount", beat1Amount);
					THGraphics.SetEffectParameter(backgroundEffect, "Beat2Amount", beat2Amount);
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor0", this.mBackgroundData.mCycleColor0.ToVector4());
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor1", this.mBackgroundData.mCycleColor1.ToVector4());
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor2", this.mBackgroundData.mCycleColor2.ToVector4());
				}
				// The loop issues one draw of the texture for each pass of the current technique.
				spriteBatch.Begin(SpriteSortMode.Immediate, this.mBlendState, samplerState, DepthStencilState.None, RasterizerState.CullNone, backgroundEffect);
				foreach (EffectPass pass in backgroundEffect.CurrentTechnique.Passes)
				{
					spriteBatch.Draw(this.mTexture, drawPosition, (Rectangle)sourceRect, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
					pass.Apply();
				}
				spriteBatch.End();
			}
		}
	}
}
