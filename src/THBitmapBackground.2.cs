/*
 * Draws one textured background through the shared background effect. It picks the technique and
 * sampler, then works out a source rectangle and a screen position from the camera, room and
 * parallax. It snaps these to whole pixels and sets shader parameters for size, colour, gradient
 * and beat-driven colour cycling. Finally it draws one sprite per effect pass in an immediate
 * batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THBitmapBackground : THBackground
    {
        /// <summary>
        /// Loaded once in the constructor through the ContentManager.
        /// </summary>
        public Texture2D mTexture;

        public THBitmapBackground(ContentManager content, THBackgroundData backgroundData)
          : base(backgroundData)
        {
            mTexture = content.Load<Texture2D>(backgroundData.mTextureName);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
            Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();
            // The technique is only reassigned when it differs from the one this layer needs.
            if (backgroundEffect.CurrentTechnique.Name != mBackgroundData.mTechnique)
                backgroundEffect.CurrentTechnique = backgroundEffect.Techniques[mBackgroundData.mTechnique];
            SamplerState samplerState;
            if (mBackgroundData.mWrap)
                samplerState = SamplerState.PointWrap;
            else
                samplerState = SamplerState.PointClamp;
            // Screen position the texture is drawn at; it stays at zero unless a branch below
            // moves it.
            Vector2 zero = Vector2.Zero;
            // By default the source is a camera-sized window, which the wrapping sampler repeats
            // across the texture.
            RectangleF source = new RectangleF(0.0f, 0.0f, camera.GetSize().X, camera.GetSize().Y);
            Vector2 vector2 = camera.GetTopLeft();
            vector2 -= roomPos;
            // Without wrapping, the whole texture is drawn once at mPosition, and only the
            // shader's viewport position is scaled by parallax.
            if (!mBackgroundData.mWrap)
            {
                vector2 *= mBackgroundData.mParallax;
                zero = mPosition;
                source.Width = (float)mTexture.Width;
                source.Height = (float)mTexture.Height;
            }
            else
            {
                // With wrapping, the layer position is taken off before the parallax scale, so
                // moving the layer scrolls the tiled image.
                vector2 -= mPosition;
                vector2 *= mBackgroundData.mParallax;
                // Limits drawing to the screen band that texture rows 0 to Height cover. With a
                // texture 200 high, a 272-high camera and an offset Y of -50, the band becomes
                // screen y 50 to 250. That band is also where the sprite is drawn.
                if (mBackgroundData.mWrapX)
                {
                    RectangleF spriteRect = new RectangleF(vector2.X, vector2.Y, camera.GetSize().X, camera.GetSize().Y);
                    float y = 0f;
                    float bottom = (float)mTexture.Height;
                    if (y >= (double)spriteRect.Bottom)
                        spriteRect.Height = 0.0f;
                    else if (y < (double)spriteRect.Top)
                    {
                        if (bottom < (double)spriteRect.Top)
                            spriteRect.Height = 0.0f;
                        else if (bottom < (double)spriteRect.Bottom)
                            spriteRect.Height = bottom - spriteRect.Top;
                    }
                    else
                    {
                        if ((double)bottom >= (double)spriteRect.Bottom)
                            spriteRect.Height = spriteRect.Bottom - y;
                        else
                            spriteRect.Height = bottom - y;
                        spriteRect.Y = y;
                    }
                    spriteRect.Location -= vector2;
                    source = (RectangleF)Rectangle.Intersect((Rectangle)source, (Rectangle)spriteRect);
                    zero = new Vector2(source.X, source.Y);
                }
            }
            // The casts to int truncate toward zero, keeping sampling and shader offsets on whole
            // pixels.
            source.X = (int)source.X;
            source.Y = (int)source.Y;
            vector2.X = (int)vector2.X;
            vector2.Y = (int)vector2.Y;
            // The screen offset is added in every mode.
            zero += mScreenPosition;
            // An empty source rectangle, such as a band fully off screen, draws nothing.
            if (source.Width <= 0.0 || source.Height <= 0.0)
                return;
            // Brightness and the optional pulse scale the colour channels. Alpha is then set back
            // to the data's own alpha times mAlpha, so neither of them changes transparency.
            Vector4 vector4 = mBackgroundData.mColorMultiply * brightness;
            if ((double)mBackgroundData.mBeatsPerPulse > 0.0)
            {
                float pulseValue = THGame.mGame.mAudio.GetPulseValue(mBackgroundData.mBeatsPerPulse, 1f, -0.5f);
                vector4 *= pulseValue;
            }
            vector4.W = mBackgroundData.mColorMultiply.W;
            vector4.W *= mAlpha;
            THGraphics.SetEffectParameter(backgroundEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
            THGraphics.SetEffectParameter(backgroundEffect, "ViewportSize", camera.GetSize());
            THGraphics.SetEffectParameter(backgroundEffect, "ViewportPos", vector2);
            THGraphics.SetEffectParameter(backgroundEffect, "TextureSize", new Vector2((float)mTexture.Width, (float)mTexture.Height));
            THGraphics.SetEffectParameter(backgroundEffect, "ColorMultiply", vector4);
            THGraphics.SetEffectParameter(backgroundEffect, "ColorOffset", mBackgroundData.mColorOffset * brightness);
            if (mBackgroundData.mGradientData != null)
            {
                THGraphics.SetEffectParameter(backgroundEffect, "StartColor", mBackgroundData.mGradientData.mStartColor);
                THGraphics.SetEffectParameter(backgroundEffect, "EndColor", mBackgroundData.mGradientData.mEndColor);
                THGraphics.SetEffectParameter(backgroundEffect, "StartY", mBackgroundData.mGradientData.mStartY);
                THGraphics.SetEffectParameter(backgroundEffect, "EndY", mBackgroundData.mGradientData.mEndY);
            }
            // Subtracting the fractional part from beatCount % 3 gives the whole beat within a
            // cycle of three, and that beat's weight is set to 1. For beatCount 5.5: 5.5 % 3 is
            // 2.5, minus 0.5 gives 2, so Beat2Amount is 1.
            if (mBackgroundData.mColorCycle)
            {
                float beatCount = THGame.mGame.mAudio.GetNonSyncedBeatCount();
                float beatIndex = beatCount % 3f;
                float num = beatIndex - beatCount % 1f;
                float num5 = 0f;
                float num2;
                float num3;
                float num4 = num2 = num3 = num5;
                if ((double)num == 0.0)
                    num2 = 1f;
                else if ((double)num == 1.0)
                    num3 = 1f;
                else if ((double)num == 2.0)
                    num4 = 1f;
                THGraphics.SetEffectParameter(backgroundEffect, "Beat0Amount", num2);
                THGraphics.SetEffectParameter(backgroundEffect, "Beat1Amount", num3);
                THGraphics.SetEffectParameter(backgroundEffect, "Beat2Amount", num4);
                THGraphics.SetEffectParameter(backgroundEffect, "CycleColor0", mBackgroundData.mCycleColor0.ToVector4());
                THGraphics.SetEffectParameter(backgroundEffect, "CycleColor1", mBackgroundData.mCycleColor1.ToVector4());
                THGraphics.SetEffectParameter(backgroundEffect, "CycleColor2", mBackgroundData.mCycleColor2.ToVector4());
            }
            // Immediate mode sends each Draw straight to the device with the effect parameters set
            // above.
            spriteBatch.Begin(SpriteSortMode.Immediate, mBlendState, samplerState, DepthStencilState.None, RasterizerState.CullNone, backgroundEffect);
            foreach (EffectPass pass in backgroundEffect.CurrentTechnique.Passes)
            {
                spriteBatch.Draw(mTexture, zero, new Rectangle?((Rectangle)source), Color.White, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);
                pass.Apply();
            }
            spriteBatch.End();
        }
    }
}
