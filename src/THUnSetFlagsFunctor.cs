/*
 * Clears a stored set of tile flags on the tile at a given index.
 */
namespace WelveRex
{
    internal struct THUnSetFlagsFunctor
    {
        private THTileFlags mFlags;

        public THUnSetFlagsFunctor(THTileFlags flags)
        {
            mFlags = flags;
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            // Only the bits present in mFlags are cleared; every other flag on the tile is left as
            // it was.
            tiles[index].mFlags &= ~mFlags;
        }
    }
}
