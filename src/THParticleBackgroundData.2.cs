namespace WelveRex
{
    /// <summary>
    /// Serialized particle background settings: spawner name, bounds, and a flag for using the
    /// camera bounds.
    /// </summary>
    public class THParticleBackgroundData
    {
        public string mSpawnerName;
        public RectangleF mBounds;
        public bool mUseCameraBounds = true;
    }
}
