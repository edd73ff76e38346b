/*
 * Stores a collision shape and, when applied to one tile slot, ORs that shape into the tile's
 * existing collision shape bits.
 */
namespace WelveRex
{
    internal struct THSetCollisionShapeFunctor
    {
        private THTileCollisionShape mShape;

        public THSetCollisionShapeFunctor(THTileCollisionShape shape)
        {
            mShape = shape;
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            // Bits already set on the tile are kept; this can only add shape bits, never remove
            // them.
            tiles[index].mCollisionShape |= mShape;
        }
    }
}
