/*
 * Shows one localized message box as a game state and keeps gameplay paused while the box is open.
 */
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THMessageState : THGameState
	{
		private THMessageBox mMessageBox;

		public THMessageState(string messageKey)
		{
			// The text is looked up by key, and the box is built and initialized at construction,
			// before Initialize opens it.
			string messageString = THGame.mGame.GetText().GetText(messageKey);
			mMessageBox = new THMessageBox(messageString, THGame.mGame.mContent);
			mMessageBox.Initialize();
		}

		public override void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);
			mMessageBox.Open(true);
			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// Any result other than CONTINUE unpauses gameplay and returns false.
			if (mMessageBox.UpdateLoop(elapsedFrames) != THMessageboxResult.CONTINUE)
			{
				THGame.mGame.SetGameplayPaused(false);
				return false;
			}
			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			mMessageBox.Draw(spriteBatch);
			return base.Draw(spriteBatch);
		}
	}
}
