/*
 * Tiles one animated sprite across the view on a grid of mSpacing cells, shifting odd columns up
 * by half a cell. Each cell takes a phase number from an 8 by 8 table. On each frame only the
 * cells whose number matches the current beat phase are drawn, so the visible tiles change with
 * the music. Colour is scaled by brightness and the beat pulse, and alpha comes from the data and
 * mAlpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
    internal class THSpriteBackground : THBackground
    {
        private const int NUM_PATTERNS = 3;
        private const int PATTERN_WIDTH = 8;
        private const int PATTERN_HEIGHT = 8;
        private THSprite mSprite;
        /// <summary>
        /// Indexed with y % 8 and x % 8, so the table repeats every eight cells in both directions.
        /// A cell is drawn only when its entry equals the current phase.
        /// </summary>
        private int[,] mPattern = new int[8, 8]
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

        /// <summary>
        /// The sheet path is built from a fixed packed-sprite folder. The animation loops and is
        /// locked to the beat.
        /// </summary>
        public THSpriteBackground(ContentManager content, THBackgroundData backgroundData)
          : base(backgroundData)
        {
            mSprite = new THSprite(content, "Content/Art/Sprites/Packed/" + backgroundData.mSpriteData.mSpriteSheet);
            mSprite.PlayAnimation(backgroundData.mSpriteData.mAnimationName, true);
            mSprite.SetPosition(backgroundData.mOffset);
            mSprite.SetLockToBeat(true);
        }

        public override void Update(float elapsedFrames, THCamera camera)
        {
            base.Update(elapsedFrames, camera);
            mSprite.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
            Effect spriteEffect = THGame.mGame.GetSpriteEffect();
            // Camera offset within the room, scaled by parallax and truncated to whole pixels; it
            // is both the shader viewport position and the start of the visible cell range.
            Vector2 vector2 = camera.GetTopLeft() - roomPos;
            vector2 *= mBackgroundData.mParallax;
            vector2.X = (int)vector2.X;
            vector2.Y = (int)vector2.Y;
            Vector4 vector4 = mBackgroundData.mColorMultiply * brightness;
            vector4.W *= mAlpha;
            THGraphics.SetEffectParameter(spriteEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
            THGraphics.SetEffectParameter(spriteEffect, "ViewportSize", camera.GetSize());
            THGraphics.SetEffectParameter(spriteEffect, "ViewportPos", vector2);
            float pulseValue = THGame.mGame.mAudio.GetPulseValue(mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
            Vector4 vector4_2 = vector4 * pulseValue;
            // As in the bitmap layer, the pulse changes only colour, and alpha is set back to the
            // data alpha times mAlpha.
            vector4_2.W = mBackgroundData.mColorMultiply.W * mAlpha;
            // Phase advances every 2 * mBeatsPerPulse beats and cycles through 3. The division is
            // done in floating point so fractional mBeatsPerPulse values are kept.
            int num1 = (int)((float)THGame.mGame.mAudio.GetBeatCount() / (mBackgroundData.mBeatsPerPulse * 2f));
            num1 %= 3;
            // First visible cell, then the cell count with one spare for partly visible cells.
            // With spacing 32 by 32, a 480 by 272 camera and offset (100, 40), columns run 3 to 18
            // and rows 1 to 10.
            int num3 = (int)Math.Floor((double)(vector2.X / mBackgroundData.mSpriteData.mSpacing.X));
            int num4 = (int)Math.Floor((double)(vector2.Y / mBackgroundData.mSpriteData.mSpacing.Y));
            int num5 = (int)Math.Ceiling((double)(camera.GetSize().X / mBackgroundData.mSpriteData.mSpacing.X)) + 1;
            int num6 = (int)Math.Ceiling((double)(camera.GetSize().Y / mBackgroundData.mSpriteData.mSpacing.Y)) + 1;
            int num7 = num3 + num5;
            int num8 = num4 + num6;
            // Deferred mode queues the tile draws until End.
            spriteBatch.Begin(SpriteSortMode.Deferred, mBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
            Vector2 position = Vector2.Zero;
            foreach (EffectPass pass in spriteEffect.CurrentTechnique.Passes)
            {
                for (int y = num4; y < num8; ++y)
                {
                    for (int x = num3; x < num7; ++x)
                    {
                        // Negative cells are skipped; C# % on a negative number stays negative,
                        // which would be outside the table.
                        if (x >= 0 && y >= 0)
                        {
                            position.X = x * mBackgroundData.mSpriteData.mSpacing.X;
                            position.Y = y * mBackgroundData.mSpriteData.mSpacing.Y;
                            // Odd columns move up half a cell, giving a staggered layout.
                            if ((x & 1) != 0)
                                position.Y -= mBackgroundData.mSpriteData.mSpacing.Y / 2f;
                            int num9 = mPattern[y % 8, x % 8];
                            if (num9 == num1)
                            {
                                mSprite.SetTint(vector4_2);
                                mSprite.SetPosition(position);
                                mSprite.Draw(spriteBatch);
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
