/*
 * A bitmap background with a cellular-automata layer. It owns a THCellularAutomataRenderer sized
 * to the graphics system's cellular-automata dimensions. It advances the renderer in Update,
 * renders it in DrawCellularAutomata, and before the normal bitmap draw binds its texture and the
 * four breach layer amounts to the shared background effect. Shutdown releases the renderer before
 * the base shutdown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
	internal class THBreachBackground : THBitmapBackground
	{
		private THCellularAutomataRenderer mCellularAutomataRenderer;
		public THBreachBackground(ContentManager content, THBackgroundData backgroundData) : base(content, backgroundData)
		{
			// Missing breach data is replaced by defaults (all amounts 1), written into the data
			// object so Draw can read it without a null check.
			if (backgroundData.mBreachData == null)
			{
				backgroundData.mBreachData = new THBreachBackgroundData();
			}
			float width = 0.013333334f;
			float fill = 0.8875f;
			this.mCellularAutomataRenderer = new THCellularAutomataRenderer(THGame.mGraphics.GetDeviceManager(), content, (int)THGame.mGraphics.GetCellularAutomataDimensions().X, (int)THGame.mGraphics.GetCellularAutomataDimensions().Y, width, fill);
		}

		public override void Shutdown()
		{
			this.mCellularAutomataRenderer.Shutdown();
			base.Shutdown();
		}

		public override void DrawCellularAutomata(SpriteBatch spriteBatch)
		{
			this.mCellularAutomataRenderer.Draw(spriteBatch);
			base.DrawCellularAutomata(spriteBatch);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
			Effect backgroundEffect = THGame.mGame.GetBackgroundEffect();
			// These parameters are set before base.Draw so they are in place when it begins its
			// batch with this effect.
			THGraphics.SetEffectParameter(backgroundEffect, "CellularAutomataTexture", this.mCellularAutomataRenderer.GetTexture());
			THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer0Amount", this.mBackgroundData.mBreachData.mBreachLayer0Amount);
			THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer1Amount", this.mBackgroundData.mBreachData.mBreachLayer1Amount);
			THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer2Amount", this.mBackgroundData.mBreachData.mBreachLayer2Amount);
			THGraphics.SetEffectParameter(backgroundEffect, "BreachLayer3Amount", this.mBackgroundData.mBreachData.mBreachLayer3Amount);
			base.Draw(spriteBatch, camera, roomPos, brightness);
		}

		public override void Update(float elapsedFrames, THCamera camera)
		{
			this.mCellularAutomataRenderer.Update(elapsedFrames);
			base.Update(elapsedFrames, camera);
		}
	}
}
