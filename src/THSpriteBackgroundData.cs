using Microsoft.Xna.Framework;
namespace WelveRex
{
	/// <summary>
	/// Tiled animated sprite. Spacing must be non-zero on both axes, because Draw divides by it.
	/// </summary>
	public class THSpriteBackgroundData
	{
		public THSpriteBackgroundData()
		{
		}

		public string mSpriteSheet;
		public string mAnimationName;
		public Vector2 mSpacing = Vector2.Zero;
	}
}
