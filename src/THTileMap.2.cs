/*
 * Loads a tile map from deserialized XML, keeps one value-type record per cell, and draws visible
 * cells as textured quads. The constructor resolves a tileset, parses the first layer's
 * comma-separated indices into mTiles, derives flags and collision shapes from tileset tiles, then
 * overlays rectangles from the "Properties" object group. Rectangle edits go through
 * ApplyTileDelegate, which hands the whole array and an index to a functor so the struct elements
 * change in place. CloneBlankMap shares this map's vertex and index buffers with the clone, so
 * each Draw overwrites what the last one uploaded and Shutdown on either map disposes them for
 * both.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Width and height are in tiles, and a tile index is y * mWidthTiles + x throughout, so every
    /// array access here depends on mWidthTiles matching the row length of mTiles.
    /// </summary>
    class THTileMap
    {
        /// <summary>
        /// Leaves every field at its default; CloneBlankMap starts from this and fills the fields
        /// itself, and the loading constructor chains to it.
        /// </summary>
        public THTileMap()
        {
        }

        /// <summary>
        /// Builds the map from xmlFile; when tileSet is null the tileset is created from the file's
        /// own tileset entries, otherwise the given one is used and mFirstGID keeps its default.
        /// </summary>
        public THTileMap(ContentManager content, string xmlFile, THTileSet tileSet) : this()
        {
            THTileMapData data = (THTileMapData)THXMLDataLoader.Deserialize(xmlFile, typeof(THTileMapData));

            mWidthTiles = data.mWidthTiles;
            mHeightTiles = data.mHeightTiles;

            // Calculate data
            if (tileSet != null)
            {
                mTileSet = tileSet;
            }
            else
            {
                string tileSetImage = null;

                // When several tileset entries have a name containing "Area", the last one wins
                // for both mFirstGID and the image; if none matches, tileSetImage stays null when
                // handed to THTileSet.
                foreach (THTileSetData ts in data.mTilesets)
                {
                    if (ts.mName.Contains("Area"))
                    {
                        mFirstGID = (uint)ts.mFirstGID;
                        // Only the bare file name is kept, so "gfx/area1.png" becomes "area1".
                        tileSetImage = System.IO.Path.GetFileNameWithoutExtension(ts.mImage.mFileName);
                    }
                }

                mTileSet = new THTileSet(content, data, tileSetImage);
            }

            // Integer division drops a partial column or row when a texture edge is not a whole
            // multiple of TILE_SIZE; ComputeSourceRect relies on this width to wrap indices into
            // rows.
            mTileSetWidthTiles = mTileSet.GetTexture().Width / THTileSet.TILE_SIZE;
            mTileSetHeightTiles = mTileSet.GetTexture().Height / THTileSet.TILE_SIZE;

            // Process properties
            foreach (THMapObjectGroupData groupData in data.mObjectGroups)
            {
                // Groups are registered before the tile loop so the "Properties" group can be
                // looked up afterwards; a repeated group name replaces the earlier one.
                AddObjectGroup(groupData.mName, new THMapObjectGroup(groupData, mTileSet));
            }

            // Setup the tiles
            mTiles = new THTileMapTile[data.mHeightTiles * data.mWidthTiles];

            // Remove newlines and carriage returns from the data string
            data.mLayers[0].mData = data.mLayers[0].mData.Replace("\n", "");
            // Line breaks are stripped before splitting, so a value at the start of a new line, as
            // in "4,\r\n5", comes out as a clean "5".
            data.mLayers[0].mData = data.mLayers[0].mData.Replace("\r", "");
            // Only layer 0 is read; the split must yield at least mWidthTiles * mHeightTiles
            // entries in row-major order.
            string[] tileValues = data.mLayers[0].mData.Split(new char[] { ',' });

            for (int y = 0; y < data.mHeightTiles; ++y)
            {
                for (int x = 0; x < data.mWidthTiles; ++x)
                {
                    // Row-major: in a 10-wide map, x = 3, y = 2 gives index 23.
                    int tileIndex = (y * data.mWidthTiles) + x;

                    // The tile value may contain 2 flags at the high 2 bits (32 bit unsigned int)
                    // FLIPH = 0x80000000, FLIPV = 0x40000000
                    uint tileValue = Convert.ToUInt32(tileValues[tileIndex], 10);
                    // The flip bits are cleared to get the tileset index and kept separately in
                    // mFlags, so a flipped tile still finds its tileset entry.
                    uint trueIndex = tileValue & ~(uint)(THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV);

                    mTiles[tileIndex].mIndex = trueIndex;
                    // A new array element starts with mFlags at zero, so this OR just stores the
                    // flip bits; the tileset tile's flags are ORed in on top below.
                    mTiles[tileIndex].mFlags |= (THTileFlags)(tileValue & (uint)(THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV));

                    mTiles[tileIndex].mBounds = new RectangleF(
                            x * THTileSet.TILE_SIZE,
                            y * THTileSet.TILE_SIZE,
                            THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);

                    // Index 0 is an empty cell: it gets no tileset tile or properties, only bounds
                    // and the passable flag.
                    if (trueIndex != 0)
                    {
                        // SQUARE is kept when the tileset has no entry for this index.
                        THTileCollisionShape shape = THTileCollisionShape.SQUARE;

                        THTileSetTile tileSetTile = mTileSet.GetTile((int)trueIndex);

                        if (tileSetTile != null)
                        {
                            // Passability and the other per-tile bits come from the tileset tile's
                            // property flags, so a cell with an entry is solid or passable as
                            // those flags say.
                            mTiles[tileIndex].mFlags |= tileSetTile.GetProperties().GetFlags();
                            shape = tileSetTile.mCollisionShape;
                            mTiles[tileIndex].SetTileSetTile(tileSetTile);
                            mTiles[tileIndex].SetProperties(tileSetTile.GetProperties());
                        }
                        else
                        {
                            // Mark the tile as solid if there isn't a tileset tile.
                            mTiles[tileIndex].SetPassable(false);
                        }

                        mTiles[tileIndex].mCollisionShape = shape;
                    }
                    else
                    {
                        // Mark the tile as passable if there is no tile
                        mTiles[tileIndex].SetPassable(true);
                    }
                }
            }

            // Look through the "Properties" object group and store the properties of all
            // the tiles in the map.
            THMapObjectGroup propertyGroup = GetObjectGroup("Properties");

            // This pass runs after every cell is set up, so properties from the group are applied
            // over those taken from tileset tiles.
            if (propertyGroup != null)
            {
                foreach (THMapObject propertyObj in propertyGroup.GetObjects())
                {
                    // Object rectangles are in pixels; the cast to Rectangle gives integers before
                    // they are divided into tiles.
                    Rectangle propRect = (Rectangle)new RectangleF(
                        propertyObj.mObjectData.mXPixels,
                        propertyObj.mObjectData.mYPixels,
                        propertyObj.mObjectData.mWidthPixels,
                        propertyObj.mObjectData.mHeightPixels);

                    // Convert to tiles
                    Rectangle propTileRect = new Rectangle(
                        propRect.X / THTileSet.TILE_SIZE,
                        propRect.Y / THTileSet.TILE_SIZE,
                        propRect.Width / THTileSet.TILE_SIZE,
                        propRect.Height / THTileSet.TILE_SIZE);

                    THTileProperties propFlags = new THTileProperties(propertyObj.mObjectData.mProperties);

                    // Pixel values are truncated to whole tiles: an object narrower or shorter
                    // than one tile converts to zero width or height, and ApplyTileDelegate then
                    // visits no tiles.
                    AddProperties(propTileRect, propFlags);
                }
            }

            // Setup the vertex and index buffers
            mVertices = new VertexPositionColorTexture[MAX_RENDER_TILES * 4];

            // 13392 indices. 6 indices per tile. (MAX_RENDER_TILES * 6).
            mIndices = new short[MAX_RENDER_TILES * 6];

            // The index pattern never changes, so it is built once: quad i uses vertices 4i to
            // 4i+3 laid out top-left, top-right, bottom-left, bottom-right, giving triangles
            // (0,1,2) and (1,3,2). The highest vertex referenced, 2231 * 4 + 3 = 8927, fits in a
            // short.
            short ibase = 0;
            int index = 0;
            for (int i = 0; i < MAX_RENDER_TILES; ++i)
            {
                mIndices[index++] = ibase;
                mIndices[index++] = (short)(ibase + 1);
                mIndices[index++] = (short)(ibase + 2);
                mIndices[index++] = (short)(ibase + 1);
                mIndices[index++] = (short)(ibase + 3);
                mIndices[index++] = (short)(ibase + 2);
                ibase += 4;
            }

            // Buffers are sized for MAX_RENDER_TILES quads but left empty here; Draw uploads the
            // data each time it renders.
            mVertexBuffer = new DynamicVertexBuffer(THGame.mGame.GraphicsDevice,
                typeof(VertexPositionColorTexture),
                mVertices.Length, BufferUsage.WriteOnly);

            // MonoGame never loses dynamic buffer contents and has no ContentLost event (XNA and
            // FNA raise it), so the ...ContentLost handlers below are not hooked.

            mIndexBuffer = new DynamicIndexBuffer(THGame.mGame.GraphicsDevice,
                typeof(short),
                mIndices.Length, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// Re-uploads all MAX_RENDER_TILES * 4 staged vertices, including slots the last Draw did
        /// not write.
        /// </summary>
        void VertexBufferContentLost(object sender, EventArgs e)
        {
            int finalSize = MAX_RENDER_TILES * 4;
            mVertexBuffer.SetData<VertexPositionColorTexture>(0, mVertices, 0, finalSize, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);
        }

        /// <summary>
        /// Re-uploads the full, fixed index pattern built in the constructor.
        /// </summary>
        void IndexBufferContentLost(object sender, EventArgs e)
        {
            mIndexBuffer.SetData<short>(mIndices);
        }

        /// <summary>
        /// The IsDisposed checks let Shutdown run on several maps that share buffers through
        /// CloneBlankMap; the first call disposes them for all of those maps.
        /// </summary>
        internal void Shutdown()
        {
            if (!mIndexBuffer.IsDisposed)
            {
                mIndexBuffer.Dispose();
            }

            if (!mVertexBuffer.IsDisposed)
            {
                mVertexBuffer.Dispose();
            }
        }

        /// <summary>
        /// Stores the array reference as given; GetMasterTiles returns that same reference.
        /// </summary>
        internal void SetMasterTiles(THTileMapTile[] master)
        {
            mMasterTiles = master;
        }

        /// <summary>
        /// Produces a map of boundsTiles.Width by Height cells, each empty (index 0), impassable
        /// and SQUARE; only the size of boundsTiles is used, not its position. Object groups and
        /// master tiles are not carried over.
        /// </summary>
        public THTileMap CloneBlankMap(Rectangle boundsTiles)
        {
            THTileMap clone = new THTileMap();
            clone.mWidthTiles = boundsTiles.Width;
            clone.mHeightTiles = boundsTiles.Height;

            clone.mTileSet = new THTileSet(mTileSet); // Clone just the image data - this may need to be deep cloned in the future

            // All this data is immutable per tilemap, just copy it over
            clone.mTileSetWidthTiles = mTileSetWidthTiles;
            clone.mTileSetHeightTiles = mTileSetHeightTiles;
            clone.mFirstGID = mFirstGID;

            // New struct elements start zeroed, with index 0, no flags and no properties, so the
            // cells draw nothing until CopyTiles or CopyTileVisuals fill them.
            clone.mTiles = new THTileMapTile[clone.mWidthTiles * clone.mHeightTiles];

            for (int y = 0; y < clone.mHeightTiles; ++y)
            {
                for (int x = 0; x < clone.mWidthTiles; ++x)
                {
                    int tileIndex = (y * clone.mWidthTiles) + x;

                    clone.mTiles[tileIndex].mBounds = new RectangleF(
                            x * THTileSet.TILE_SIZE,
                            y * THTileSet.TILE_SIZE,
                            THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);
                    // Because a blank cell is impassable, CopyTileVisuals only gives it visuals
                    // from source tiles that are also impassable.
                    clone.mTiles[tileIndex].SetPassable(false); // empty
                    clone.mTiles[tileIndex].mCollisionShape = THTileCollisionShape.SQUARE;
                }
            }

            // Share the vertex and index buffers - This is dependent on EVERY TileMap using only
            // 1 total vertex and index buffer.
            clone.mVertexBuffer = mVertexBuffer;
            // Sharing means Draw on either map overwrites the same arrays and GPU buffers, and
            // Shutdown on either disposes them for both.
            clone.mVertices = mVertices;
            clone.mIndexBuffer = mIndexBuffer;
            clone.mIndices = mIndices;

            return clone;
        }

        public THTileSet GetTileSet()
        {
            return mTileSet;
        }

        /// <summary>
        /// Converts pixel bounds to the inclusive range of tiles they cover. The right and bottom
        /// edges step back one pixel, so bounds ending exactly on a tile edge stop at the tile
        /// before: with X = 0 and Right = 2 * TILE_SIZE, leftTile is 0 and rightTile is 1.
        /// </summary>
        internal void GetTileRange(RectangleF worldBounds, out int leftTile, out int rightTile, out int topTile, out int bottomTile)
        {
            // C# integer division truncates toward zero, so a coordinate between -TILE_SIZE and 0
            // already yields tile 0 before clamping.
            leftTile = (int)Math.Floor(worldBounds.X) / THTileSet.TILE_SIZE;
            rightTile = ((int)Math.Ceiling(worldBounds.Right) - 1) / THTileSet.TILE_SIZE;

            topTile = (int)Math.Floor(worldBounds.Y) / THTileSet.TILE_SIZE;
            bottomTile = ((int)Math.Ceiling(worldBounds.Bottom) - 1) / THTileSet.TILE_SIZE;

            // Each value is passed to THUtil.ClampTile with 0 and the last column or row index as
            // limits.
            leftTile = THUtil.ClampTile(leftTile, 0, mWidthTiles - 1);
            rightTile = THUtil.ClampTile(rightTile, 0, mWidthTiles - 1);
            topTile = THUtil.ClampTile(topTile, 0, mHeightTiles - 1);
            bottomTile = THUtil.ClampTile(bottomTile, 0, mHeightTiles - 1);
        }

        /// <summary>
        /// Same as GetTileRange but without the one-pixel step back, so bounds ending on a tile
        /// edge also include the next tile: Right = 2 * TILE_SIZE gives rightTile 2 instead of 1.
        /// </summary>
        internal void GetTileRangeExtended(RectangleF worldBounds, out int leftTile, out int rightTile, out int topTile, out int bottomTile)
        {
            leftTile = (int)Math.Floor(worldBounds.X) / THTileSet.TILE_SIZE;
            rightTile = (int)Math.Ceiling(worldBounds.Right) / THTileSet.TILE_SIZE;

            topTile = (int)Math.Floor(worldBounds.Y) / THTileSet.TILE_SIZE;
            bottomTile = (int)Math.Ceiling(worldBounds.Bottom) / THTileSet.TILE_SIZE;

            leftTile = THUtil.ClampTile(leftTile, 0, mWidthTiles - 1);
            rightTile = THUtil.ClampTile(rightTile, 0, mWidthTiles - 1);
            topTile = THUtil.ClampTile(topTile, 0, mHeightTiles - 1);
            bottomTile = THUtil.ClampTile(bottomTile, 0, mHeightTiles - 1);
        }

        /// <summary>
        /// Copies whole tile records row by row from other's sourceBounds into this map with the
        /// top-left at destPos. Both rectangles must lie inside their maps, as no index is checked.
        /// Struct assignment copies every field, so the tileset tile and properties references end
        /// up shared with the source cell.
        /// </summary>
        internal void CopyTiles(THTileMap other, Rectangle sourceBounds, Point destPos)
        {
            THTileMapTile[] tiles = other.GetTiles();

            int sourceHeight = sourceBounds.Height;
            int sourceWidth = sourceBounds.Width;

            for (int ydelta = 0; ydelta < sourceHeight; ++ydelta)
            {
                // Compute index for the start of the source row
                int sourceX = sourceBounds.X;
                int sourceY = sourceBounds.Y + ydelta;
                // Each row start uses its own map's width because the two maps can differ: in a
                // 20-wide source, sourceBounds at (2, 3) starts row 0 at 3 * 20 + 2 = 62.
                int sourceIndex = (sourceY * other.mWidthTiles) + sourceX;

                // Compute index for the start of the target row
                int destX = destPos.X;
                int destY = destPos.Y + ydelta;
                int destIndex = (destY * mWidthTiles) + destX;

                // Both indices advance by one per column; the copied record still holds the source
                // cell's pixel rectangle, so its bounds are recomputed from the destination
                // position.
                for (int xdelta = 0; xdelta < sourceWidth; ++xdelta)
                {

                    // Directly assign the source into the target
                    mTiles[destIndex] = tiles[sourceIndex];

                    // Fix the tile bounds
                    mTiles[destIndex].mBounds = new RectangleF(
                            destX * THTileSet.TILE_SIZE,
                            destY * THTileSet.TILE_SIZE,
                            THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);

                    ++destX;
                    ++destIndex;
                    ++sourceIndex;
                }
            }
        }

        /// <summary>
        /// Copies the index and flip bits, plus either the properties reference or a render layer,
        /// from other into this map. A cell is touched only when the source index is nonzero and
        /// both cells have the same passability, and passability, collision shape, bounds and
        /// stored tileset tile of this map stay as they were.
        /// </summary>
        internal void CopyTileVisuals(THTileMap other, Rectangle sourceBounds, Point destPos)
        {
            THTileMapTile[] tiles = other.GetTiles();

            int sourceHeight = sourceBounds.Height;
            int sourceWidth = sourceBounds.Width;

            // Copy the visual data of the source map (sourceBounds) into this one at the position
            // of destPos.

            // ONLY the visual data is copied!

            for (int ydelta = 0; ydelta < sourceHeight; ++ydelta)
            {
                // Compute index for the start of the source row
                int sourceX = sourceBounds.X;
                int sourceY = sourceBounds.Y + ydelta;
                int sourceIndex = (sourceY * other.mWidthTiles) + sourceX;

                // Compute index for the start of the target row
                int destX = destPos.X;
                int destY = destPos.Y + ydelta;
                int destIndex = (destY * mWidthTiles) + destX;

                for (int xdelta = 0; xdelta < sourceWidth; ++xdelta)
                {
                    // Directly assign the source visual data into the dest
                    // For now we assume that if the tile is damageable, we only need to take th tileset tile and flip.
                    // However the passable false/true overrides
                    if ((tiles[sourceIndex].mIndex != 0) && mTiles[destIndex].GetPassable() == tiles[sourceIndex].GetPassable())
                    {
                        mTiles[destIndex].mIndex = tiles[sourceIndex].mIndex;
                        mTiles[destIndex].SetFlipH(tiles[sourceIndex].GetFlipH());
                        mTiles[destIndex].SetFlipV(tiles[sourceIndex].GetFlipV());

                        // A damageable source switches the destination to alternate render, which
                        // Draw skips, and hands over the source properties reference.
                        if (tiles[sourceIndex].GetDamageable())
                        {
                            mTiles[destIndex].SetDamageable(true);
                            mTiles[destIndex].SetAlternateRender(true);
                            mTiles[destIndex].SetProperties(tiles[sourceIndex].GetProperties());
                        }
                        else
                        {
                            // Copy the background property too (assume any tiles being overlapped are removing their render layer from back)
                            THTileProperties sourceProp = tiles[sourceIndex].GetProperties();

                            // Assume the owner of the visual data will override the property data as well
                            if (sourceProp != null)
                            {
                                // A BACK layer is not copied; only a non-BACK layer is pushed onto
                                // the destination.
                                if (sourceProp.mRenderLayer != THRenderLayer.BACK)
                                {
                                    if (mTiles[destIndex].GetProperties() != null)
                                    {
                                        // The destination's properties are copied before the layer
                                        // changes, so any other cell holding the same properties
                                        // object keeps its layer.
                                        THTileProperties destProp = new THTileProperties(mTiles[destIndex].GetProperties()); // Copy
                                        destProp.mRenderLayer = sourceProp.mRenderLayer;
                                        mTiles[destIndex].SetProperties(destProp);
                                    }
                                    else
                                    {
                                        // A destination with no properties gets a fresh object
                                        // whose render layer is set from the source.
                                        THTileProperties newProp = new THTileProperties();
                                        newProp.mRenderLayer = sourceProp.mRenderLayer;
                                        mTiles[destIndex].SetProperties(newProp);
                                    }

                                }
                            }
                        }
                    }

                    ++destX;
                    ++destIndex;
                    ++sourceIndex;
                }
            }
        }

        /// <summary>
        /// The functor receives the array and an index rather than a tile because THTileMapTile is
        /// a struct: a tile passed by value would be a copy and changes to it would be lost.
        /// </summary>
        internal void ApplyTileDelegate(int index, THTileDelegate functor)
        {
            functor(mTiles, index);
        }

        internal void ApplyTileDelegate(Rectangle bounds, THTileDelegate functor)
        {
            // Bounds are half-open in tile units: Top and Left are included, Bottom and Right are
            // not, so a zero-width rectangle visits nothing. The rectangle must lie inside the
            // map.
            for (int y = bounds.Top; y < bounds.Bottom; ++y)
            {
                for (int x = bounds.Left; x < bounds.Right; ++x)
                {
                    // Compute index
                    int index = (y * mWidthTiles) + x;
                    functor(mTiles, index);
                }
            }
        }

        /// <summary>
        /// Each rectangle helper creates a fresh functor carrying its argument and passes its Apply
        /// method as the THTileDelegate.
        /// </summary>
        internal void ClearSolidTiles(Rectangle bounds)
        {
            ApplyTileDelegate(bounds, (new THClearSolidTilesFunctor()).Apply);
        }

        internal void SetFlags(Rectangle bounds, THTileFlags flags)
        {
            ApplyTileDelegate(bounds, (new THSetFlagsFunctor(flags)).Apply);
        }

        internal void UnSetFlags(Rectangle bounds, THTileFlags flags)
        {
            ApplyTileDelegate(bounds, (new THUnSetFlagsFunctor(flags)).Apply);
        }

        internal void SetCollisionShape(Rectangle bounds, THTileCollisionShape shape)
        {
            ApplyTileDelegate(bounds, (new THSetCollisionShapeFunctor(shape)).Apply);
        }

        internal void AddProperties(Rectangle bounds, THTileProperties properties)
        {
            ApplyTileDelegate(bounds, (new THSetPropertiesFunctor(properties)).Apply);
        }

        /// <summary>
        /// Always stores the new index; tileset tile, properties, flags and shape change only when
        /// the tileset has an entry for it. mFlags is replaced rather than ORed, so flip bits and
        /// other earlier bits give way to the tileset's flags.
        /// </summary>
        internal void SetNewTileSetTile(int index, uint tileSetIndex)
        {
            mTiles[index].mIndex = tileSetIndex;
            THTileSetTile tileSetTile = mTileSet.GetTile((int)tileSetIndex);
            if (tileSetTile != null)
            {
                mTiles[index].SetTileSetTile(tileSetTile);
                mTiles[index].SetProperties(tileSetTile.GetProperties());
                mTiles[index].mFlags = tileSetTile.GetProperties().GetFlags();
                mTiles[index].mCollisionShape = tileSetTile.mCollisionShape; // May need a new membership test because otherwise could result in weirdness

                // Requires THGame.GetGameplay() to have a current room, as both results are used
                // directly.
                THGame.GetGameplay().GetCurrentRoom().ActivateTile(index, tileSetTile.GetProperties()); // Update object system to respect this tile properly
            }
        }

        /// <summary>
        /// Replaces any group already stored under the same name.
        /// </summary>
        internal void AddObjectGroup(string name, THMapObjectGroup group)
        {
            mObjectGroups[name] = group;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public THMapObjectGroup GetObjectGroup(string name)
        {
            if (mObjectGroups.ContainsKey(name))
            {
                return mObjectGroups[name];
            }

            return null;
        }

        /// <summary>
        /// Collects objects of the named group whose top-left point lies in pixelBounds; an unknown
        /// group or a null object list gives an empty list, never null.
        /// </summary>
        public List<THMapObject> GetObjectsInBounds(string groupName, Rectangle pixelBounds)
        {
            List<THMapObject> objList = new List<THMapObject>();

            // Find the group
            THMapObjectGroup group = GetObjectGroup(groupName);
            if (group != null)
            {
                List<THMapObject> objects = group.GetObjects();
                if (objects != null)
                {
                    // 1 pixel off the top because the actual render area
                    // is 319x223
                    RectangleF compareBounds = (RectangleF)pixelBounds;
                    compareBounds.Offset(0, 1f);

                    foreach (THMapObject obj in objects)
                    {
                        // Only the object's top-left pixel is tested, so objects that start
                        // outside the bounds are left out even if they reach into them.
                        if (compareBounds.Contains(obj.mObjectData.mXPixels, obj.mObjectData.mYPixels))
                        {
                            objList.Add(obj);
                        }
                    }

                }
            }

            return objList;
        }

        /// <summary>
        /// Returns the live array; writes through it change this map directly.
        /// </summary>
        public THTileMapTile[] GetTiles()
        {
            return mTiles;
        }

        public THTileMapTile[] GetMasterTiles()
        {
            return mMasterTiles;
        }

        public bool Contains(int x, int y)
        {
            if (x >= 0 && x < mWidthTiles && y >= 0 && y < mHeightTiles)
                return true;

            return false;
        }

        /// <summary>
        /// Inverse of GetTileIndex: index 23 in a 10-wide map gives (3, 2).
        /// </summary>
        public Point GetTileCoords(int index)
        {
            return new Point(index % mWidthTiles, index / mWidthTiles);
        }

        /// <summary>
        /// No range check; use Contains first when x or y may be outside the map.
        /// </summary>
        public int GetTileIndex(int x, int y)
        {
            return (y * mWidthTiles) + x;
        }

        public bool GetFlipH(int index)
        {
            return mTiles[index].GetFlipH();
        }

        public bool GetFlipV(int index)
        {
            return mTiles[index].GetFlipV();
        }

        internal void SetDamageable(int index, bool onoff)
        {
            mTiles[index].SetDamageable(onoff);
        }

        public bool GetDamageable(int index)
        {
            return mTiles[index].GetDamageable();
        }

        public bool GetDamageableBy(int index, uint flags)
        {
            return mTiles[index].GetDamageableBy(flags);
        }

        internal void SetChainDestructs(int index, bool onoff)
        {
            mTiles[index].SetChainDestructs(onoff);
        }

        public bool GetChainDestructs(int index)
        {
            return mTiles[index].GetChainDestructs();
        }

        internal void SetIsField(int index, bool onoff)
        {
            mTiles[index].SetIsField(onoff);
        }

        public bool GetIsField(int index)
        {
            return mTiles[index].GetIsField();
        }

        internal void SetIsSurface(int index, bool onoff)
        {
            mTiles[index].SetIsSurface(onoff);
        }

        public bool GetIsSurface(int index)
        {
            return mTiles[index].GetIsSurface();
        }

        internal void SetGlitchable(int index, bool onoff)
        {
            mTiles[index].SetGlitchable(onoff);
        }

        public bool GetGlitchable(int index)
        {
            return mTiles[index].GetGlitchable();
        }

        internal void SetUseAlternateRender(int index, bool onoff)
        {
            mTiles[index].SetAlternateRender(onoff);
        }

        public THTileCollisionShape GetCollisionType(int index)
        {
            return mTiles[index].mCollisionShape;
        }

        internal void SetProperties(int index, THTileProperties properties)
        {
            mTiles[index].SetProperties(properties);
        }

        public THTileProperties GetProperties(int index)
        {
            return mTiles[index].GetProperties();
        }

        internal void SetPassable(int index, bool passable)
        {
            mTiles[index].SetPassable(passable);
        }

        public bool GetPassable(int index)
        {
            return mTiles[index].GetPassable();
        }

        internal void SetHidden(int index, bool onoff)
        {
            mTiles[index].SetHidden(onoff);
        }

        public bool GetHidden(int index)
        {
            return mTiles[index].GetHidden();
        }

        public RectangleF GetBounds(int index)
        {
            return mTiles[index].mBounds;
        }

        /// <summary>
        /// Takes a world pixel position; Math.Floor keeps negative positions negative so they land
        /// outside the map, and any point outside counts as impassable.
        /// </summary>
        public bool GetPointPassable(Vector2 position)
        {
            int x = (int)Math.Floor(position.X / (float)THTileSet.TILE_SIZE);
            int y = (int)Math.Floor(position.Y / (float)THTileSet.TILE_SIZE);

            if (x < 0 || x >= mWidthTiles || y < 0 || y >= mHeightTiles)
                return false;

            return mTiles[y * mWidthTiles + x].GetPassable();
        }

        /// <summary>
        /// Unlike GetPointPassable, the position is already in tile units and is only floored, not
        /// divided by TILE_SIZE; outside the map it also returns false.
        /// </summary>
        public bool GetTilePassable(Vector2 position)
        {
            int x = (int)Math.Floor(position.X);
            int y = (int)Math.Floor(position.Y);

            if (x >= 0 && x < mWidthTiles && y >= 0 && y < mHeightTiles)
            {
                int targIndex = y * mWidthTiles + x;
                return mTiles[targIndex].GetPassable();
            }
            else return false;
        }

        /// <summary>
        /// Maps a cell's tileset index to its pixel rectangle in the tileset texture. mFirstGID is
        /// subtracted first, so mIndex must be at least mFirstGID: with mFirstGID 1, index 12 and a
        /// tileset 8 tiles wide, 11 gives column 3, row 1.
        /// </summary>
        public RectangleF ComputeSourceRect(int tileMapIndex)
        {
            uint tileIndex = mTiles[tileMapIndex].mIndex - mFirstGID;

            int row = (int)tileIndex / mTileSetWidthTiles;

            RectangleF srcRect = (RectangleF)(new Rectangle(
                          ((int)tileIndex % mTileSetWidthTiles) * THTileSet.TILE_SIZE,
                          row * THTileSet.TILE_SIZE,
                          THTileSet.TILE_SIZE, THTileSet.TILE_SIZE));

            return srcRect;
        }

        /// <summary>
        /// SpriteBatch path for one cell: skips empty cells and cells of another layer, with the
        /// same layer rule as Draw, and applies flips through SpriteEffects. Unlike Draw, it does
        /// not skip hidden or alternate-render cells.
        /// </summary>
        internal void DrawSingleTile(SpriteBatch spriteBatch, Texture2D tileSetTexture, int tileMapX, int tileMapY, THRenderLayer layer, ref Color tileColor)
        {
            int tileIndex = (tileMapY * mWidthTiles) + tileMapX;
            if (mTiles[tileIndex].mIndex == 0)
            {
                return;
            }

            THTileProperties properties = mTiles[tileIndex].GetProperties();
            if (properties == null)
            {
                // A cell without properties is drawn only on the BACK layer.
                if (layer != THRenderLayer.BACK)
                    return;
            }
            else if (properties.mRenderLayer != layer)
            {
                return;
            }

            Rectangle srcRect = (Rectangle)ComputeSourceRect(tileIndex);
            Rectangle destRect = new Rectangle(
                tileMapX * THTileSet.TILE_SIZE,
                tileMapY * THTileSet.TILE_SIZE,
                THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);

            // Compute flip flags
            SpriteEffects effects = SpriteEffects.None;

            if (mTiles[tileIndex].GetFlipH())
            {
                effects |= SpriteEffects.FlipHorizontally;
            }

            if (mTiles[tileIndex].GetFlipV())
            {
                effects |= SpriteEffects.FlipVertically;
            }

            spriteBatch.Draw(tileSetTexture, destRect, srcRect, tileColor, 0.0f, Vector2.Zero, effects, 0.0f);
        }

        /// <summary>
        /// Upper bound on quads per Draw call; mVertices and mIndices are sized from it, so a Draw
        /// region may hold at most this many drawable cells.
        /// </summary>
        const int MAX_RENDER_TILES = 2232;

        /// <summary>
        /// Builds one quad per drawable cell inside drawBounds (tile units, half-open) for the
        /// given layer, uploads them, and draws them with every pass of the effect's current
        /// technique and the tileset texture. Cells that are hidden, set to alternate render, empty
        /// or on another layer are skipped.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, Texture2D tileSetTexture, Effect effect, THRenderLayer layer, ref Rectangle drawBounds, ref Color tileColor)
        {
            GraphicsDevice device = THGame.mGame.GraphicsDevice;

            int quadIndex = 0;
            // These hold the texture's width and height in pixels; dividing pixel coordinates by
            // them gives UVs from 0 to 1, so a source X of 32 in a 256-wide texture gives U =
            // 0.125.
            float invTileSetWidth = (float)tileSetTexture.Width;
            float invTileSetHeight = (float)tileSetTexture.Height;

            for (int y = drawBounds.Y; y < drawBounds.Bottom; ++y)
            {
                for (int x = drawBounds.X; x < drawBounds.Right; ++x)
                {
                    // Compute tile index
                    int tileIndex = (y * mWidthTiles) + x;
                    if (!mTiles[tileIndex].GetHidden() && !mTiles[tileIndex].GetAlternateRender() && mTiles[tileIndex].mIndex != 0)
                    {
                        THTileProperties properties = mTiles[tileIndex].GetProperties();
                        if (properties == null)
                        {
                            // No properties, only draw at the back layer
                            if (layer != THRenderLayer.BACK)
                                continue;
                        }
                        else if (properties.mRenderLayer != layer)
                            continue;

                        // Get the tile index
                        Rectangle srcRect = (Rectangle)ComputeSourceRect(tileIndex);

                        Rectangle destRect = new Rectangle(
                            x * THTileSet.TILE_SIZE,
                            y * THTileSet.TILE_SIZE,
                            THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);

                        // Quads are packed densely by quadIndex, not by cell position, so skipped
                        // cells leave no gaps and the fixed index pattern still lines up. Corners
                        // must be written top-left, top-right, bottom-left, bottom-right to match
                        // that pattern.
                        int vertBase = quadIndex * 4;

                        // Build the vertex set for the tile
                        mVertices[vertBase + 0].Position.X = destRect.X;
                        mVertices[vertBase + 0].Position.Y = destRect.Y;
                        mVertices[vertBase + 0].TextureCoordinate.X = (float)srcRect.X / invTileSetWidth;
                        mVertices[vertBase + 0].TextureCoordinate.Y = (float)srcRect.Y / invTileSetHeight;
                        mVertices[vertBase + 0].Color = tileColor;
                        ++vertBase;

                        mVertices[vertBase + 0].Position.X = destRect.Right;
                        mVertices[vertBase + 0].Position.Y = destRect.Y;
                        mVertices[vertBase + 0].TextureCoordinate.X = (float)srcRect.Right / invTileSetWidth;
                        mVertices[vertBase + 0].TextureCoordinate.Y = (float)srcRect.Y / invTileSetHeight;
                        mVertices[vertBase + 0].Color = tileColor;
                        ++vertBase;

                        mVertices[vertBase + 0].Position.X = destRect.X;
                        mVertices[vertBase + 0].Position.Y = destRect.Bottom;
                        mVertices[vertBase + 0].TextureCoordinate.X = (float)srcRect.X / invTileSetWidth;
                        mVertices[vertBase + 0].TextureCoordinate.Y = (float)srcRect.Bottom / invTileSetHeight;
                        mVertices[vertBase + 0].Color = tileColor;
                        ++vertBase;

                        mVertices[vertBase + 0].Position.X = destRect.Right;
                        mVertices[vertBase + 0].Position.Y = destRect.Bottom;
                        mVertices[vertBase + 0].TextureCoordinate.X = (float)srcRect.Right / invTileSetWidth;
                        mVertices[vertBase + 0].TextureCoordinate.Y = (float)srcRect.Bottom / invTileSetHeight;
                        mVertices[vertBase + 0].Color = tileColor;
                        ++vertBase;

                        // Manually fix up UVs based on flips - the device must
                        // not be handling the flips correctly.
                        if (mTiles[tileIndex].GetFlipH())
                        {
                            // vertBase now points past this quad, so vertBase - 4 to vertBase - 1
                            // are its four corners; a horizontal flip swaps U between the left and
                            // right corner of each row.
                            float savedU = mVertices[vertBase - 4].TextureCoordinate.X;
                            mVertices[vertBase - 4].TextureCoordinate.X = mVertices[vertBase - 3].TextureCoordinate.X;
                            mVertices[vertBase - 3].TextureCoordinate.X = savedU;

                            savedU = mVertices[vertBase - 2].TextureCoordinate.X;
                            mVertices[vertBase - 2].TextureCoordinate.X = mVertices[vertBase - 1].TextureCoordinate.X;
                            mVertices[vertBase - 1].TextureCoordinate.X = savedU;
                        }

                        if (mTiles[tileIndex].GetFlipV())
                        {
                            // A vertical flip swaps V between the top and bottom corner of each
                            // column.
                            float savedV = mVertices[vertBase - 4].TextureCoordinate.Y;
                            mVertices[vertBase - 4].TextureCoordinate.Y = mVertices[vertBase - 2].TextureCoordinate.Y;
                            mVertices[vertBase - 2].TextureCoordinate.Y = savedV;

                            savedV = mVertices[vertBase - 3].TextureCoordinate.Y;
                            mVertices[vertBase - 3].TextureCoordinate.Y = mVertices[vertBase - 1].TextureCoordinate.Y;
                            mVertices[vertBase - 1].TextureCoordinate.Y = savedV;
                        }

                        ++quadIndex;
                    }
                }
            }

            // With nothing to draw, the buffers keep their old contents and no device state
            // changes.
            if (quadIndex == 0)
                return;

            // Rebuild the vertex and index buffers
            int finalSize = quadIndex * 4;

            // Only the vertices written in this call are uploaded; Discard lets the driver supply
            // a fresh buffer instead of waiting on the previous draw.
            mVertexBuffer.SetData<VertexPositionColorTexture>(0, mVertices, 0, finalSize, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);

            // The full index pattern is uploaded on each call, though it never changes after the
            // constructor.
            mIndexBuffer.SetData<short>(mIndices);

            // Draw a quad per tile
            device.Indices = mIndexBuffer;

            device.SetVertexBuffer(mVertexBuffer);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Bound after Apply: MonoGame's Apply rebinds the effect's own samplers to slot 0.
                device.Textures[0] = tileSetTexture;
                // Two triangles per quad: 5 drawn cells give 20 vertices and 10 primitives.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, finalSize, 0, quadIndex * 2);
            }

            device.SetVertexBuffer(null);
        }

        /// <summary>
        /// Changed only by the constructor when it reads tilesets from the file; ComputeSourceRect
        /// subtracts it from every cell index.
        /// </summary>
        public uint mFirstGID = 1; // Assume there's no "hole" in the grid of indices

        // Visual data - Tileset for VISUAL representation
        public THTileSet mTileSet;
        /// <summary>
        /// Tileset texture size in whole tiles, set by the constructor and copied by CloneBlankMap;
        /// ComputeSourceRect uses the width to wrap indices into rows.
        /// </summary>
        public int mTileSetWidthTiles;
        public int mTileSetHeightTiles;

        // Save the values of the tilemap's original bounds
        public int mWidthTiles;
        public int mHeightTiles;

        // Data about the Tiles
        THTileMapTile[] mMasterTiles;
        /// <summary>
        /// Row-major, mWidthTiles * mHeightTiles elements; the elements are structs, so they must
        /// be changed through the array (mTiles[i].Set...), not through a local copy.
        /// </summary>
        THTileMapTile[] mTiles; // index of the tile in the tilemap

        Dictionary<string, THMapObjectGroup> mObjectGroups = new Dictionary<string, THMapObjectGroup>();

        /// <summary>
        /// CPU-side staging for Draw, MAX_RENDER_TILES * 4 vertices and MAX_RENDER_TILES * 6
        /// indices, shared with maps made by CloneBlankMap.
        /// </summary>
        VertexPositionColorTexture[] mVertices;
        short[] mIndices;

        // 2d Rendering Information
        DynamicVertexBuffer mVertexBuffer;
        /// <summary>
        /// Created in the constructor and disposed in Shutdown.
        /// </summary>
        DynamicIndexBuffer mIndexBuffer;
    }
}
