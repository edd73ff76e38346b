/*
 * A game state that unpauses itself when built and does nothing else each frame.
 */
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
	internal class THGameOverState : THGameState
	{
		public THGameOverState()
		{
			base.SetPaused(false);
		}
		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			return true;
		}
	}
}
