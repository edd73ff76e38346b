/*
 * Merges a stored property set into one tile's properties, then raises the flags that the merged
 * properties imply.
 */
namespace WelveRex
{
    internal struct THSetPropertiesFunctor
    {
        private THTileProperties mProperties;

        public THSetPropertiesFunctor(THTileProperties properties)
        {
            mProperties = properties;
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            // A new properties object is built from the tile's current properties, and the stored
            // set is added to it before it replaces the tile's.
            THTileProperties newProperties = new THTileProperties(tiles[index].GetProperties());
            newProperties.AddProperties(mProperties);
            tiles[index].SetProperties(newProperties);

            // Set the tile flags
            tiles[index].mFlags |= newProperties.GetFlags();
        }
    }
}
