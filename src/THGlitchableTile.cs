namespace WelveRex
{
    /// <summary>
    /// One tile of a glitchable group: its index in the tile map and the tile as the map had it,
    /// which is put back before either state of the group is applied.
    /// </summary>
    internal class THGlitchableTile
    {
        public int mTileIndex;
        public THTileMapTile mBaseTile;

        public THGlitchableTile(int tileIndex, THTileMapTile baseTile)
        {
            mTileIndex = tileIndex;
            mBaseTile = baseTile;
        }
    }
}
