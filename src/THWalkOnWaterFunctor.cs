using Microsoft.Xna.Framework;
namespace WelveRex
{
    /// <summary>
    /// Makes passable field tiles solid unless a hero stands on them; Remove undoes this from the
    /// master tiles.
    /// </summary>
    internal struct THWalkOnWaterFunctor
    {
        private THTileMap mTileMap;

        public THWalkOnWaterFunctor(THTileMap tileMap)
        {
            mTileMap = tileMap;
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            // Tweak the flags
            if (tiles[index].GetPassable() && tiles[index].GetIsField() && !tiles[index].GetGlitchable())
            {
                // Find out if the hero is touching this tile first
                RectangleF tileBounds = tiles[index].mBounds;

                // test the trace
                bool isTouched = false;
                // The trace is always tested; the drone only counts while it is the active hero.
                isTouched |= tileBounds.Intersects(THGame.GetGameplay().GetTrace().GetWorldCollisionBounds().CreateBoundingRect());

                // test the drone
                if (!isTouched && THGame.GetGameplay().GetDrone().GetIsActiveHero())
                {
                    isTouched |= tileBounds.Intersects(THGame.GetGameplay().GetDrone().GetWorldCollisionBounds().CreateBoundingRect());
                }

                // if nothing is on the tile make it solid
                if (!isTouched)
                {
                    // A tile touched by either hero stays passable so neither gets embedded in it.
                    tiles[index].SetPassable(false);
                }
            }
        }

        internal void Remove(THTileMapTile[] tiles, int index)
        {
            // Tweak the flags
            if (!tiles[index].GetPassable() && tiles[index].GetIsField() && !tiles[index].GetGlitchable())
            {
                // this tile may have been made solid, so just restore it from the master list
                THTileMapTile[] masterTiles = mTileMap.GetMasterTiles();
                // Restoring from the master array assumes it is indexed the same as the live
                // tiles.
                tiles[index] = masterTiles[index];
            }
        }
    }
}
