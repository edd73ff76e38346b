/*
 * Gradient colours and vertical range for the background effect, by default from (1, 1, 1, 0) at Y
 * 0 to (1, 1, 1, 1) at Y 270.
 */
using Microsoft.Xna.Framework;
namespace WelveRex
{
	public class THGradientBackgroundData
	{
		public THGradientBackgroundData()
		{
		}

		public Vector4 mStartColor = new Vector4(1f, 1f, 1f, 0f);
		public Vector4 mEndColor = new Vector4(1f, 1f, 1f, 1f);
		public float mStartY;
		public float mEndY = 270f;
	}
}
