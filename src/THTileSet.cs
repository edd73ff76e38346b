using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The tile set image of a map, Art/TileSets/&lt;name&gt;, and the tiles the map's tileset
    /// element lists with extra data, keyed by global id (firstgid + local id).
    /// </summary>
    class THTileSet
    {
        public const int TILE_SIZE = THTileConstants.TILE_SIZE;

        string mTileSetName;
        Texture2D mTexture;
        Dictionary<int, THTileSetTile> mTiles = new Dictionary<int, THTileSetTile>();

        /// <summary>
        /// tileSetImage is the image file name without extension. The tileset element whose image
        /// has that name supplies the tiles; each tile gets its source rectangle in the image,
        /// its collision line (from a polyline or from the pixels) and its flipped variants.
        /// </summary>
        public THTileSet(ContentManager content, THTileMapData data, string tileSetImage)
        {
            mTileSetName = tileSetImage;
            mTexture = content.Load<Texture2D>("Art/TileSets/" + tileSetImage);

            int widthTiles = mTexture.Width / TILE_SIZE;
            Color[] pixelData = null;

            foreach (THTileSetData ts in data.mTilesets)
            {
                if (ts.mImage == null || System.IO.Path.GetFileNameWithoutExtension(ts.mImage.mFileName) != tileSetImage || ts.Tiles == null)
                    continue;

                foreach (THTileSetTileData tileData in ts.Tiles)
                {
                    RectangleF bounds = new RectangleF((tileData.mID % widthTiles) * TILE_SIZE, (tileData.mID / widthTiles) * TILE_SIZE, TILE_SIZE, TILE_SIZE);
                    THTileSetTile tile = new THTileSetTile(tileData, ref bounds);

                    if (tile.mCollisionShape == THTileCollisionShape.PIXEL && !tile.mBypassPixelProcessing)
                    {
                        if (pixelData == null)
                        {
                            pixelData = new Color[mTexture.Width * mTexture.Height];
                            mTexture.GetData<Color>(pixelData);
                        }

                        THTileProcessor.ProcessTileCollision(tile, mTexture, pixelData);
                    }

                    tile.GenerateFlippedVariants();
                    mTiles[ts.mFirstGID + tileData.mID] = tile;
                }
            }
        }

        /// <summary>
        /// Shares the other set's tiles and texture; SetTexture on the copy leaves the original's
        /// texture alone.
        /// </summary>
        public THTileSet(THTileSet other)
        {
            mTileSetName = other.mTileSetName;
            mTexture = other.mTexture;
            mTiles = other.mTiles;
        }

        public Texture2D GetTexture()
        {
            return mTexture;
        }

        internal void SetTexture(Texture2D texture)
        {
            mTexture = texture;
        }

        public string GetTileSetName()
        {
            return mTileSetName;
        }

        /// <summary>
        /// Returns null for a global id the tileset element lists no data for.
        /// </summary>
        public THTileSetTile GetTile(int index)
        {
            THTileSetTile tile;
            mTiles.TryGetValue(index, out tile);
            return tile;
        }
    }
}
