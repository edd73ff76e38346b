/*
 * Fills the view with copies of one animated sprite laid out on a grid and flashes them in time
 * with the music. Tiles sit at multiples of the data's spacing, with odd columns raised half a
 * row, and an 8×8 pattern table gives each tile a group. Each draw shows only the tiles whose
 * group matches the current beat phase, all with the same beat-pulsed tint. The sprite data must
 * be set and its spacing must be non-zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace WelveRex
{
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
			// Loads the sheet from the packed sprite folder and starts the named animation; the
			// position set here is overwritten for each tile in Draw.
			this.mSprite = new THSprite(content, "Content/Art/Sprites/Packed/" + backgroundData.mSpriteData.mSpriteSheet);
			this.mSprite.PlayAnimation(backgroundData.mSpriteData.mAnimationName, true);
			this.mSprite.SetPosition(backgroundData.mOffset);
			this.mSprite.SetLockToBeat(true);
		}

		public override void Update(float elapsedFrames, THCamera camera)
		{
			base.Update(elapsedFrames, camera);
			this.mSprite.Update(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
			Effect spriteEffect = THGame.mGame.GetSpriteEffect();
			Vector2 viewOffset = camera.GetTopLeft() - roomPos;
			viewOffset *= this.mBackgroundData.mParallax;
			viewOffset.X = (float)((int)viewOffset.X);
			viewOffset.Y = (float)((int)viewOffset.Y);
			Vector4 colorMultiply = this.mBackgroundData.mColorMultiply * brightness;
			colorMultiply.W *= this.mAlpha;
			THGraphics.SetEffectParameter(spriteEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
			THGraphics.SetEffectParameter(spriteEffect, "ViewportSize", camera.GetSize());
			THGraphics.SetEffectParameter(spriteEffect, "ViewportPos", viewOffset);
			float pulseValue = THGame.mGame.mAudio.GetPulseValue(this.mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
			Vector4 color = colorMultiply * pulseValue;
			// Alpha is the data's alpha times mAlpha, unaffected by brightness or the pulse.
			color.W = this.mBackgroundData.mColorMultiply.W * this.mAlpha;
			// Phase steps every 2 x beats-per-pulse beats and cycles 0,1,2, e.g. 1 beat per pulse
			// at beat 7: 7/2 = 3, 3 % 3 = 0. The division is done in floating point so fractional
			// beats-per-pulse values are kept.
			int patternIndex = (int)(THGame.mGame.mAudio.GetBeatCount() / (this.mBackgroundData.mBeatsPerPulse * 2f));
			patternIndex %= NUM_PATTERNS;
			// The first visible index floors the view offset by the spacing, and the count adds
			// one for the partly shown tile at the far edge. E.g. spacing 32, offset X 40 and
			// camera width 480 draw columns 1 to 16, covering pixels 32 to 544 against a view of
			// 40 to 520.
			int firstColumn = (int)Math.Floor((double)(viewOffset.X / this.mBackgroundData.mSpriteData.mSpacing.X));
			int firstRow = (int)Math.Floor((double)(viewOffset.Y / this.mBackgroundData.mSpriteData.mSpacing.Y));
			int columnCount = (int)Math.Ceiling((double)(camera.GetSize().X / this.mBackgroundData.mSpriteData.mSpacing.X)) + 1;
			int rowCount = (int)Math.Ceiling((double)(camera.GetSize().Y / this.mBackgroundData.mSpriteData.mSpacing.Y)) + 1;
			int endColumn = firstColumn + columnCount;
			int endRow = firstRow + rowCount;
			spriteBatch.Begin(SpriteSortMode.Deferred, this.mBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
			Vector2 tilePosition = Vector2.Zero;
			foreach (EffectPass pass in spriteEffect.CurrentTechnique.Passes)
			{
				for (int i = firstRow; i < endRow; i++)
				{
					for (int j = firstColumn; j < endColumn; j++)
					{
						// Negative rows and columns are skipped because C#'s % keeps the sign, so
						// they would index the pattern with negative values.
						if (!(j < 0 || i < 0))
						{
							tilePosition.X = (float)j * this.mBackgroundData.mSpriteData.mSpacing.X;
							tilePosition.Y = (float)i * this.mBackgroundData.mSpriteData.mSpacing.Y;
							// Odd columns shift up by half a spacing, giving a staggered layout.
							if ((j & 1) != 0)
							{
								tilePosition.Y -= this.mBackgroundData.mSpriteData.mSpacing.Y / 2f;
							}
							// The pattern repeats every 8 tiles in each direction.
							if (this.mPattern[i % PATTERN_HEIGHT, j % PATTERN_WIDTH] == patternIndex)
							{
								this.mSprite.SetTint(color);
								this.mSprite.SetPosition(tilePosition);
								this.mSprite.Draw(spriteBatch);
							}
						}
					}
				}
				pass.Apply();
			}
			spriteBatch.End();
		}
	}
}
