namespace WelveRex
{
    /// <summary>
    /// Shared constants. Tiles are square, so width, height and size are all THTileConstants.TILE_SIZE.
    /// </summary>
    internal static class THConstants
    {
        public const string EMPTY_STRING = "";
        public const int TILE_SIZE = THTileConstants.TILE_SIZE;
        public const int TILE_WIDTH = THTileConstants.TILE_SIZE;
        public const int TILE_HEIGHT = THTileConstants.TILE_SIZE;
        public const float TWO_PI = (float)(System.Math.PI * 2.0);
    }
}
