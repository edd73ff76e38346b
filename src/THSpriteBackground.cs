using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace WelveRex
{
	/// <summary>
	/// Grid of beat-synced sprite copies; each draw shows only the cells whose pattern entry
	/// matches the current phase.
	/// </summary>
	internal class THSpriteBackground : THBackground
	{
		private THSprite mSprite;
		private const int NUM_PATTERNS = 3;
		private const int PATTERN_WIDTH = 8;
		private const int PATTERN_HEIGHT = 8;
		private int[,] mPattern = new int[,]
		{
			{
				1,
				2,
				0,
				9,
				1,
				2,
				0,
				9
			},
			{
				2,
				0,
				1,
				2,
				2,
				0,
				1,
				2
			},
			{
				1,
				1,
				2,
				0,
				1,
				1,
				2,
				0
			},
			{
				0,
				0,
				1,
				2,
				0,
				0,
				1,
				2
			},
			{
				1,
				2,
				0,
				9,
				1,
				2,
				0,
				9
			},
			{
				2,
				0,
				1,
				2,
				2,
				0,
				1,
				2
			},
			{
				1,
				1,
				2,
				0,
				1,
				1,
				2,
				0
			},
			{
				0,
				0,
				1,
				2,
				0,
				0,
				1,
				2
			}
		};
		public THSpriteBackground(ContentManager content, THBackgroundData backgroundData) : base(backgroundData)
		{
			this.mSprite = new THSprite(content, "Content/Art/Sprites/Packed/" + backgroundData.mSpriteData.mSpriteSheet);
			this.mSprite.PlayAnimation(backgroundData.mSpriteData.mAnimationName, true);
			this.mSprite.SetPosition(backgroundData.mOffset);
			this.mSprite.SetLockToBeat(true);
		}

		/// <summary>
		/// Base scroll first, then the sprite animation.
		/// </summary>
		public override void Update(float elapsedFrames, THCamera camera)
		{
			base.Update(elapsedFrames, camera);
			this.mSprite.Update(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
			Effect spriteEffect = THGame.mGame.GetSpriteEffect();
			// Unlike bitmaps, the scroll position is not subtracted; only room offset and parallax
			// apply.
			Vector2 vector = camera.GetTopLeft() - roomPos;
			vector *= this.mBackgroundData.mParallax;
			vector.X = (float)((int)vector.X);
			vector.Y = (float)((int)vector.Y);
			Vector4 vector2 = this.mBackgroundData.mColorMultiply * brightness;
			vector2.W *= this.mAlpha;
			THGraphics.SetEffectParameter(spriteEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
			THGraphics.SetEffectParameter(spriteEffect, "ViewportSize", camera.GetSize());
			THGraphics.SetEffectParameter(spriteEffect, "ViewportPos", vector);
			float pulseValue = THGame.mGame.mAudio.GetPulseValue(this.mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
			Vector4 color = vector2 * pulseValue;
			color.W = this.mBackgroundData.mColorMultiply.W * this.mAlpha;
			// Phase steps every 2 x beats-per-pulse beats and cycles 0,1,2, e.g. 1 beat per pulse
			// at beat 7: 7/2 = 3, 3 % 3 = 0. The division is done in floating point so fractional
			// beats-per-pulse values are kept.
			int num = (int)(THGame.mGame.mAudio.GetBeatCount() / (this.mBackgroundData.mBeatsPerPulse * 2f));
			num %= 3;
			int num2 = (int)Math.Floor((double)(vector.X / this.mBackgroundData.mSpriteData.mSpacing.X));
			int num3 = (int)Math.Floor((double)(vector.Y / this.mBackgroundData.mSpriteData.mSpacing.Y));
			// One extra column and row cover partly visible tiles, e.g. spacing 32, view x 50,
			// width 480: columns 1..16.
			int num4 = (int)Math.Ceiling((double)(camera.GetSize().X / this.mBackgroundData.mSpriteData.mSpacing.X)) + 1;
			int num5 = (int)Math.Ceiling((double)(camera.GetSize().Y / this.mBackgroundData.mSpriteData.mSpacing.Y)) + 1;
			int num6 = num2 + num4;
			int num7 = num3 + num5;
			spriteBatch.Begin(SpriteSortMode.Deferred, this.mBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
			Vector2 zero = Vector2.Zero;
			foreach (EffectPass current in spriteEffect.CurrentTechnique.Passes)
			{
				for (int i = num3; i < num7; i++)
				{
					for (int j = num2; j < num6; j++)
					{
						// Negative cells are skipped, which also keeps the pattern indices
						// non-negative.
						bool flag = j < 0 || i < 0;
						if (!flag)
						{
							zero.X = (float)j * this.mBackgroundData.mSpriteData.mSpacing.X;
							zero.Y = (float)i * this.mBackgroundData.mSpriteData.mSpacing.Y;
							// Odd columns sit half a tile higher, giving a staggered grid.
							bool flag2 = (j & 1) != 0;
							if (flag2)
							{
								zero.Y -= this.mBackgroundData.mSpriteData.mSpacing.Y / 2f;
							}
							// Pattern entries other than 0-2 never match, so those cells stay
							// empty.
							bool flag3 = this.mPattern[i % 8, j % 8] == num;
							if (flag3)
							{
								this.mSprite.SetTint(color);
								this.mSprite.SetPosition(zero);
								this.mSprite.Draw(spriteBatch);
							}
						}
					}
				}
				current.Apply();
			}
			spriteBatch.End();
		}
	}
}
