/*
 * Particle background settings: a spawner name, a bounds rectangle and a flag, on by default, for
 * using camera bounds.
 */
using Microsoft.Xna.Framework;
namespace WelveRex
{
	public class THParticleBackgroundData
	{
		public THParticleBackgroundData()
		{
		}

		public string mSpawnerName;
		public RectangleF mBounds;
		public bool mUseCameraBounds = true;
	}
}
