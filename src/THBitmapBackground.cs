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

		/// <summary>
		/// Draws a texture through the background effect with scroll, parallax, pulse, gradient and
		/// colour cycling.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
			Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();
			// Switches technique only when it differs from the current one.
			bool flag = backgroundEffect.CurrentTechnique.Name != this.mBackgroundData.mTechnique;
			if (flag)
			{
				backgroundEffect.CurrentTechnique = backgroundEffect.Techniques[this.mBackgroundData.mTechnique];
			}
			SamplerState samplerState;
			if (this.mBackgroundData.mWrap)
			{
				samplerState = SamplerState.PointWrap;
			}
			else
			{
				samplerState = SamplerState.PointClamp;
			}
			Vector2 zero = Vector2.Zero;
			RectangleF r = new RectangleF(0f, 0f, camera.GetSize().X, camera.GetSize().Y);
			// View offset in texture space: camera relative to room, minus scroll, times parallax,
			// e.g. (600-480-0)*0.5 = 60.
			Vector2 vector = camera.GetTopLeft();
			vector -= roomPos;
			// Without wrap the texture is drawn once, in full, at mPosition.
			if (!this.mBackgroundData.mWrap)
			{
				vector *= this.mBackgroundData.mParallax;
				zero = this.mPosition;
				r.Width = (float)this.mTexture.Width;
				r.Height = (float)this.mTexture.Height;
			}
			else
			{
				vector -= this.mPosition;
				vector *= this.mBackgroundData.mParallax;
				bool mWrapX = this.mBackgroundData.mWrapX;
				// Limits the view rows to the texture's height, so only X repeats. E.g. height
				// 200, view top 150, camera 272: 50 rows drawn at screen y 0. View top -100: 172
				// rows drawn at screen y 100.
				if (mWrapX)
				{
					RectangleF rectangleF = new RectangleF(vector.X, vector.Y, camera.GetSize().X, camera.GetSize().Y);
					float num = 0f;
					float num2 = (float)this.mTexture.Height;
					if (num >= rectangleF.Bottom)
					{
						rectangleF.Height = 0f;
					}
					else
					{
						if (num < rectangleF.Top)
						{
							if (num2 < rectangleF.Top)
							{
								rectangleF.Height = 0f;
							}
							else
							{
								bool flag2 = num2 < rectangleF.Bottom;
								if (flag2)
								{
									rectangleF.Height = num2 - rectangleF.Top;
								}
							}
						}
						else
						{
							bool flag3 = num2 >= rectangleF.Bottom;
							if (flag3)
							{
								rectangleF.Height = rectangleF.Bottom - num;
							}
							else
							{
								rectangleF.Height = num2 - num;
							}
							rectangleF.Y = num;
						}
					}
					rectangleF.Location -= vector;
					r = (RectangleF)Rectangle.Intersect((Rectangle)r, (Rectangle)rectangleF);
					zero = new Vector2(r.X, r.Y);
				}
			}
			// Snaps the source and view to whole pixels, truncating toward zero.
			r.X = (float)((int)r.X);
			r.Y = (float)((int)r.Y);
			vector.X = (float)((int)vector.X);
			vector.Y = (float)((int)vector.Y);
			zero += this.mScreenPosition;
			// Nothing is drawn when clipping leaves an empty area.
			bool flag4 = r.Width > 0f && r.Height > 0f;
			if (flag4)
			{
				Vector4 vector2 = this.mBackgroundData.mColorMultiply * brightness;
				bool flag5 = this.mBackgroundData.mBeatsPerPulse > 0f;
				if (flag5)
				{
					float pulseValue = THGame.mGame.mAudio.GetPulseValue(this.mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
					vector2 *= pulseValue;
				}
				// Brightness and pulse tint colour only; alpha comes from the data, faded by
				// mAlpha.
				vector2.W = this.mBackgroundData.mColorMultiply.W;
				vector2.W *= this.mAlpha;
				THGraphics.SetEffectParameter(backgroundEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
				THGraphics.SetEffectParameter(backgroundEffect, "ViewportSize", camera.GetSize());
				THGraphics.SetEffectParameter(backgroundEffect, "ViewportPos", vector);
				THGraphics.SetEffectParameter(backgroundEffect, "TextureSize", new Vector2((float)this.mTexture.Width, (float)this.mTexture.Height));
				THGraphics.SetEffectParameter(backgroundEffect, "ColorMultiply", vector2);
				THGraphics.SetEffectParameter(backgroundEffect, "ColorOffset", this.mBackgroundData.mColorOffset * brightness);
				bool flag6 = this.mBackgroundData.mGradientData != null;
				if (flag6)
				{
					THGraphics.SetEffectParameter(backgroundEffect, "StartColor", this.mBackgroundData.mGradientData.mStartColor);
					THGraphics.SetEffectParameter(backgroundEffect, "EndColor", this.mBackgroundData.mGradientData.mEndColor);
					THGraphics.SetEffectParameter(backgroundEffect, "StartY", this.mBackgroundData.mGradientData.mStartY);
					THGraphics.SetEffectParameter(backgroundEffect, "EndY", this.mBackgroundData.mGradientData.mEndY);
				}
				bool mColorCycle = this.mBackgroundData.mColorCycle;
				if (mColorCycle)
				{
					// Phase is the whole beat count mod 3, e.g. 4.5 -> 1.5 - 0.5 = 1. Exactly one
					// BeatNAmount is 1.
					float nonSyncedBeatCount = THGame.mGame.mAudio.GetNonSyncedBeatCount();
					float num3 = nonSyncedBeatCount % 3f;
					num3 -= nonSyncedBeatCount % 1f;
					float num4 = 0f;
					float num5 = num4;
					float value = num4;
					float num6 = num4;
					bool flag7 = num3 == 0f;
					if (flag7)
					{
						num6 = 1f;
					}
					else
					{
						bool flag8 = num3 == 1f;
						if (flag8)
						{
							value = 1f;
						}
						else
						{
							bool flag9 = num3 == 2f;
							if (flag9)
							{
								num5 = 1f;
							}
						}
					}
					THGraphics.SetEffectParameter(backgroundEffect, "Beat0Amount", num6);
					THGraphics.SetEffectParameter(backgroundEffect, "Beat1Amount", value);
					THGraphics.SetEffectParameter(backgroundEffect, "Beat2Amount", num5);
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor0", this.mBackgroundData.mCycleColor0.ToVector4());
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor1", this.mBackgroundData.mCycleColor1.ToVector4());
					THGraphics.SetEffectParameter(backgroundEffect, "CycleColor2", this.mBackgroundData.mCycleColor2.ToVector4());
				}
				// Immediate mode draws at once with the effect parameters set above.
				spriteBatch.Begin(SpriteSortMode.Immediate, this.mBlendState, samplerState, DepthStencilState.None, RasterizerState.CullNone, backgroundEffect);
				foreach (EffectPass current in backgroundEffect.CurrentTechnique.Passes)
				{
					spriteBatch.Draw(this.mTexture, zero, new Rectangle?((Rectangle)r), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
					current.Apply();
				}
				spriteBatch.End();
			}
		}
	}
}
