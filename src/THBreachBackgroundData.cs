/*
 * Per-layer weights for a breach background, each defaulting to 1 and sent to the background
 * effect.
 */
namespace WelveRex
{
	public class THBreachBackgroundData
	{
		public THBreachBackgroundData()
		{
		}

		public float mBreachLayer0Amount = 1f;
		public float mBreachLayer1Amount = 1f;
		public float mBreachLayer2Amount = 1f;
		public float mBreachLayer3Amount = 1f;
	}
}
