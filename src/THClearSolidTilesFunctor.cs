using Microsoft.Xna.Framework;
namespace WelveRex
{
    /// <summary>
    /// Only impassable or damaging tiles are reset; a freshly constructed tile replaces the whole
    /// entry, so flags, shape and properties all go.
    /// </summary>
    internal struct THClearSolidTilesFunctor
    {
        // --------------------------------------------------------------------
		// --------------------------------------------------------------------
		internal void Apply(THTileMapTile[] tiles, int index)
		{
            // Clear the tile - as long as it isn't a damage only tile, in which case leave it alone
			if (!tiles[index].GetPassable() || tiles[index].GetDamageable())
			{
                // Make sure we don't loose the bounds
                RectangleF bounds = tiles[index].mBounds;
				tiles[index] = new THTileMapTile();
                // The bounds are copied back because the new tile would otherwise lose its world
                // position.
                tiles[index].mBounds = bounds;
			}
		}
    }
}
