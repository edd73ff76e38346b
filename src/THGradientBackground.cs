/*
 * Draws a vertical gradient across the whole viewport with the shared background effect. Draw
 * switches the effect to its gradient technique and passes it the viewport position and size, a
 * colour multiplier, and the gradient's colours and Y limits. It then queues a blank-texture quad
 * for each pass and puts the previous technique back. The constructor and Update add nothing to
 * the base class.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THGradientBackground : THBackground
    {
        public THGradientBackground(ContentManager content, THBackgroundData backgroundData) : base(backgroundData)
        {
        }

        public override void Update(float elapsedFrames, THCamera camera)
        {
            base.Update(elapsedFrames, camera);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
            Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();

            EffectTechnique prevEffectTechnique = backgroundEffect.CurrentTechnique;
            backgroundEffect.CurrentTechnique = backgroundEffect.Techniques["GradientTechnique"];

            // This source rectangle is sized to the camera, so the blank texture drawn at the
            // origin at scale 1 covers the whole view in pixels.
            Rectangle viewBounds = new Rectangle(0, 0, (int)camera.GetSize().X, (int)camera.GetSize().Y);

            // The position is taken relative to the room and to this layer's own offset, then
            // scaled by parallax and truncated to whole pixels; e.g. camera top-left (100, 40),
            // room (0, 0), offset (0, 0) and parallax 0.5 give (50, 20).
            Vector2 viewportPos = camera.GetTopLeft() - roomPos;
            viewportPos -= mPosition;
            viewportPos *= mBackgroundData.mParallax;

            viewportPos.X = (int)viewportPos.X;
            viewportPos.Y = (int)viewportPos.Y;

            // Brightness and the fade alpha are combined into a colour multiplier, which is handed
            // to the effect as ColorMultiply.
            Vector4 colorMultiply = mBackgroundData.mColorMultiply * brightness;
            colorMultiply.W *= mAlpha;

            THGraphics.SetEffectParameter(backgroundEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
            THGraphics.SetEffectParameter(backgroundEffect, "ViewportSize", camera.GetSize());
            THGraphics.SetEffectParameter(backgroundEffect, "ViewportPos", viewportPos);
            THGraphics.SetEffectParameter(backgroundEffect, "ColorMultiply", colorMultiply);
            
            THGraphics.SetEffectParameter(backgroundEffect, "StartColor", mBackgroundData.mGradientData.mStartColor);
            THGraphics.SetEffectParameter(backgroundEffect, "EndColor", mBackgroundData.mGradientData.mEndColor);
            THGraphics.SetEffectParameter(backgroundEffect, "StartY", mBackgroundData.mGradientData.mStartY);
            THGraphics.SetEffectParameter(backgroundEffect, "EndY", mBackgroundData.mGradientData.mEndY);

            spriteBatch.Begin(SpriteSortMode.Deferred, mBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, backgroundEffect);

            foreach (EffectPass effectPass in backgroundEffect.CurrentTechnique.Passes) 
            {
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), Vector2.Zero, viewBounds, Color.White, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                effectPass.Apply();
            }

            spriteBatch.End();

            // Deferred sorting sends the quads to the device only at End, so the technique is
            // restored after End, never before it. Other users of the shared effect then get back
            // the technique they set.
            backgroundEffect.CurrentTechnique = prevEffectTechnique;
        }
    }
}
