/*
 * Bitmap background that also owns a cellular-automata renderer. Its texture and four layer
 * weights go to the background effect before the normal bitmap draw. Update steps the renderer
 * before the base movement. DrawCellularAutomata draws it. Shutdown releases it before the base
 * shutdown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THBreachBackground : THBitmapBackground
    {
        private THCellularAutomataRenderer mCellularAutomataRenderer;

        public THBreachBackground(ContentManager content, THBackgroundData backgroundData)
          : base(content, backgroundData)
        {
            // The default is stored back into the shared data object, so Draw can read the four
            // amounts without a null check.
            if (backgroundData.mBreachData == null)
                backgroundData.mBreachData = new THBreachBackgroundData();
            float cellSizeMax = 75f / 5625f;
            float maxDeathSize = 0.8875f;
            mCellularAutomataRenderer = new THCellularAutomataRenderer(THGame.mGraphics.GetDeviceManager(), content, THGame.mGraphics.GetCellularAutomataDimensions().X, THGame.mGraphics.GetCellularAutomataDimensions().Y, cellSizeMax, maxDeathSize);
        }

        public override void Shutdown()
        {
            mCellularAutomataRenderer.Shutdown();
            base.Shutdown();
        }

        public override void DrawCellularAutomata(SpriteBatch spriteBatch)
        {
            mCellularAutomataRenderer.Draw(spriteBatch);
            base.DrawCellularAutomata(spriteBatch);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
            Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();
            // These parameters are set before base.Draw because that method begins and ends the
            // batch that uses them.
            THGraphics.SetEffectParameter(backgroundEffect, "CellularAutomataTexture", mCellularAutomataRenderer.GetTexture());
            THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer0Amount", mBackgroundData.mBreachData.mBreachLayer0Amount);
            THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer1Amount", mBackgroundData.mBreachData.mBreachLayer1Amount);
            THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer2Amount", mBackgroundData.mBreachData.mBreachLayer2Amount);
            THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer3Amount", mBackgroundData.mBreachData.mBreachLayer3Amount);
            base.Draw(spriteBatch, camera, roomPos, brightness);
        }

        public override void Update(float elapsedFrames, THCamera camera)
        {
            mCellularAutomataRenderer.Update(elapsedFrames);
            base.Update(elapsedFrames, camera);
        }
    }
}
