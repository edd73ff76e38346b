/*
 * Holds a set of tile flags and adds them to the tile at a given index by bitwise OR.
 */
namespace WelveRex
{
    internal struct THSetFlagsFunctor
    {
        private THTileFlags mFlags;

        public THSetFlagsFunctor(THTileFlags flags)
        {
            mFlags = flags;
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            // Flags already set on the tile are kept.
            tiles[index].mFlags |= mFlags;
        }
    }
}
