namespace WelveRex
{
    /// <summary>
    /// The grid creatures line up on: one tile.
    /// </summary>
    internal static class THGameBoard
    {
        public const int GRID_SIZE = THTileConstants.TILE_SIZE;
    }
}
