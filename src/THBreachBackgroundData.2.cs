namespace WelveRex
{
    /// <summary>
    /// Four weights sent to the background effect as BreachLayer0Amount to BreachLayer3Amount; each
    /// defaults to 1.
    /// </summary>
    public class THBreachBackgroundData
    {
        public float mBreachLayer0Amount = 1f;
        public float mBreachLayer1Amount = 1f;
        public float mBreachLayer2Amount = 1f;
        public float mBreachLayer3Amount = 1f;
    }
}
