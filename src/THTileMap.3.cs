/*
 * Builds a grid of tiles from an XML map description, and answers questions about tile flags,
 * passability and ranges. It then draws the tiles as textured quads. The constructor reads layer 0
 * as comma-separated tile ids, splits flip bits from each id, and attaches tile-set tiles, their
 * properties and collision shapes. Rectangles from the "Properties" object group are then stamped
 * onto the tiles they cover. Later edits go through region functors, per-index setters or copies
 * from another map. Draw fills a shared vertex array for one render layer, uploads it and issues a
 * single indexed draw per effect pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;


namespace WelveRex
{
    internal class THTileMap
    {
        /// <summary>
        /// Caps the quads one Draw call can hold: 4 vertices and 6 indices each, so 8928 vertices,
        /// whose numbers all fit in the short index type.
        /// </summary>
        private const int MAX_RENDER_TILES = 2232;

        /// <summary>
        /// Only stored by SetMasterTiles and returned by GetMasterTiles in this class.
        /// </summary>
        private THTileMapTile[] mMasterTiles = null;
        /// <summary>
        /// Row-major grid of mWidthTiles * mHeightTiles value-type tiles, where tile (x, y) sits at
        /// y * mWidthTiles + x. Because the elements are structs, changes only stick when made
        /// through the array element itself, not through a local copy.
        /// </summary>
        private THTileMapTile[] mTiles = null;

        public THTileSet mTileSet = null;
        public int mTileSetWidthTiles = 0;
        public int mTileSetHeightTiles = 0;
        public int mWidthTiles = 0;
        public int mHeightTiles = 0;

        private VertexPositionColorTexture[] mVertices;
        private short[] mIndices;
        private DynamicVertexBuffer mVertexBuffer;
        private DynamicIndexBuffer mIndexBuffer;

        Dictionary<string, THMapObjectGroup> mObjectGroups = new Dictionary<string, THMapObjectGroup>();

        /// <summary>
        /// Subtracted from every tile index in ComputeSourceRect to find the cell in the tile-set
        /// texture. It stays 1 unless an "Area" tile set supplies its own first id.
        /// </summary>
        public uint mFirstGID = 1;

        public THTileMap()
        {
        }

        /// <summary>
        /// Needs THGame.mGame.GraphicsDevice to exist, because the dynamic vertex and index buffers
        /// are created at the end.
        /// </summary>
        public THTileMap(ContentManager content, string xmlFile, THTileSet tileSet)
            : this()
        {
            // grab the data from the XML file
            THTileMapData data = (THTileMapData) THXMLDataLoader.Deserialize(xmlFile, typeof(THTileMapData));

            mWidthTiles = data.mWidthTiles;
            mHeightTiles = data.mHeightTiles;

            // if a tile set is supplied, use that
            if (tileSet != null)
            {
                mTileSet = tileSet;
            }
            else
            {
                // create the tile set
                string assetName = null;
                // If several tile sets have "Area" in their name, the last one sets both mFirstGID
                // and the asset name. If none does, assetName stays null and mFirstGID stays 1.
                foreach (THTileSetData tileSetInfo in data.mTilesets)
                {
                    // area tiles or map tiles
                    if (tileSetInfo.mName.Contains("Area"))
                    {
                        // NOTE: uses first gid of this tile set as the "first"
                        mFirstGID = (uint) tileSetInfo.mFirstGID;
                        assetName = Path.GetFileNameWithoutExtension(tileSetInfo.mImage.mFileName);
                    }
                }
                mTileSet = new THTileSet(content, data, assetName);
            }

            // tile set asset params
            mTileSetWidthTiles = mTileSet.GetTexture().Width / THGame.TILE_SIZE;
            // Integer division, so a texture edge that is not a whole number of tiles is ignored
            // when tile ids are turned into rows and columns.
            mTileSetHeightTiles = mTileSet.GetTexture().Height / THGame.TILE_SIZE;

            // create the object groups
            foreach (THMapObjectGroupData objectGroup in data.mObjectGroups)
            {
                AddObjectGroup(objectGroup.mName, new THMapObjectGroup(objectGroup, mTileSet));
            }

            // create the tiles
            mTiles = new THTileMapTile[data.mHeightTiles * data.mWidthTiles];
            // Only the first layer is read. Line breaks are stripped so that splitting on commas
            // yields one entry per tile, and it must yield at least width * height entries.
            data.mLayers[0].mData = data.mLayers[0].mData.Replace("\n", "");
            data.mLayers[0].mData = data.mLayers[0].mData.Replace("\r", "");
            string[] tileMapIndexStrings = data.mLayers[0].mData.Split(new char[] {','});
            for (int i = 0; i < data.mHeightTiles; i++)
            {
                for (int j = 0; j < data.mWidthTiles; j++)
                {
                    int index = i * data.mWidthTiles + j;
                    // Each entry is parsed as a base-10 unsigned id. A blank or non-numeric entry
                    // makes Convert throw and aborts the constructor.
                    uint gid = Convert.ToUInt32(tileMapIndexStrings[index], 10);
                    // The two flip bits are masked out of the id: flags keeps only them, and
                    // tileIndex keeps everything else.
                    uint flags = gid & (uint) (THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV);
                    uint tileIndex = gid & ~(uint) (THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV);
                    mTiles[index].mIndex = tileIndex;
                    // The new array starts zeroed, so OR-ing here leaves just the flip bits.
                    // Property flags are OR-ed on top further down.
                    mTiles[index].mFlags |= (THTileFlags)flags;
                    mTiles[index].mBounds = new RectangleF(j * THGame.TILE_SIZE, i * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
                    // Index 0 marks an empty cell, which is passable and keeps the default
                    // collision shape. A nonzero index the tile set cannot resolve becomes a solid
                    // SQUARE tile.
                    if (tileIndex != 0)
                    {
                        THTileCollisionShape collisionShape = THTileCollisionShape.SQUARE;
                        THTileSetTile tile = mTileSet.GetTile((int)tileIndex);
                        if (tile != null)
                        {
                            // Flags from the tile-set tile's properties are added on top of the
                            // flip bits, and the properties object is kept by reference.
                            mTiles[index].mFlags |= tile.GetProperties().GetFlags();
                            collisionShape = tile.mCollisionShape;
                            mTiles[index].SetTileSetTile(tile);
                            mTiles[index].SetProperties(tile.GetProperties());
                        }
                        else
                        {
                            mTiles[index].SetPassable(false);
                        }
                        mTiles[index].mCollisionShape = collisionShape;
                    }
                    else
                    {
                        mTiles[index].SetPassable(true);
                    }
                }
            }

            // read the properties object
            THMapObjectGroup properties = GetObjectGroup("Properties");
            if (properties != null)
            {
                foreach (THMapObject prop in properties.GetObjects())
                {
                    // Pixel rectangle of the object. It becomes a Rectangle and then a tile
                    // rectangle by integer division.
                    RectangleF objFRect = new RectangleF(prop.mObjectData.mXPixels, prop.mObjectData.mYPixels,
                        prop.mObjectData.mWidthPixels, prop.mObjectData.mHeightPixels);
                    Rectangle objRect = objFRect;
                    Rectangle tileRect = new Rectangle(objRect.X / THGame.TILE_SIZE, objRect.Y / THGame.TILE_SIZE,
                        objRect.Width / THGame.TILE_SIZE, objRect.Height / THGame.TILE_SIZE);
                    THTileProperties tileProperties = new THTileProperties(prop.mObjectData.mProperties);
                    // With a tile size of 16, an object at (32, 48) sized 64x16 covers tiles (2,
                    // 3) sized 4x1. An object narrower or shorter than one tile gives a zero-size
                    // rectangle and changes no tile.
                    AddProperties(tileRect, tileProperties);
                }
            }

            // set up the vertex buffer and index buffers
            mVertices = new VertexPositionColorTexture[MAX_RENDER_TILES * 4];
            // The index pattern is fixed, so it is built once. Each quad's vertices are numbered
            // top-left, top-right, bottom-left, bottom-right by Draw.
            mIndices = new short[MAX_RENDER_TILES * 6];
            short ind = 0;
            int p = 0;
            for (int i = 0; i < MAX_RENDER_TILES; i++)
            {
                // Quad i uses vertices 4i..4i+3 and forms triangles (0,1,2) and (1,3,2). For quad
                // 2, that gives indices 8,9,10,9,11,10.
                mIndices[p++] = ind;
                mIndices[p++] = (short)(ind + 1);
                mIndices[p++] = (short)(ind + 2);
                mIndices[p++] = (short)(ind + 1);
                mIndices[p++] = (short)(ind + 3);
                mIndices[p++] = (short)(ind + 2);
                ind += 4;
            }

            // create the vertex buffer
            mVertexBuffer = new DynamicVertexBuffer(THGame.mGame.GraphicsDevice,
                typeof(VertexPositionColorTexture), mVertices.Length, BufferUsage.WriteOnly);
            // When the device loses buffer contents, the handlers re-upload from the CPU-side
            // arrays: the whole vertex array and the full index array.
            mVertexBuffer.ContentLost += new EventHandler<EventArgs>(VertexBufferContentLost);
            mIndexBuffer = new DynamicIndexBuffer(THGame.mGame.GraphicsDevice,
                typeof(short), mIndices.Length, BufferUsage.WriteOnly);
            mIndexBuffer.ContentLost += new EventHandler<EventArgs>(IndexBufferContentLost);
        }

        private void VertexBufferContentLost(object sender, EventArgs e)
        {
            const int MAX_VERTICES = MAX_RENDER_TILES * 4;
            mVertexBuffer.SetData(0, mVertices, 0, MAX_VERTICES, VertexPositionColorTexture.VertexDeclaration.VertexStride);
        }

        private void IndexBufferContentLost(object sender, EventArgs e)
        {
            mIndexBuffer.SetData(mIndices);
        }

        /// <summary>
        /// Disposes the GPU buffers. A map made by CloneBlankMap holds the same buffer objects, so
        /// shutting down either map disposes them for both.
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

        internal void SetMasterTiles(THTileMapTile[] master)
        {
            mMasterTiles = master;
        }

        /// <summary>
        /// Builds a map of the given size in which every tile is impassable, SQUARE and has index
        /// 0, with bounds placed from pixel origin 0. It gets a new THTileSet built from this one,
        /// but shares this map's vertex and index arrays and GPU buffers. Object groups are not
        /// carried over, and no ContentLost handlers are attached for the clone.
        /// </summary>
        public THTileMap CloneBlankMap(Rectangle boundsTiles)
        {
            THTileMap map = new THTileMap();
            map.mWidthTiles = (int) boundsTiles.Width;
            map.mHeightTiles = (int) boundsTiles.Height;
            map.mTileSet = new THTileSet(mTileSet);
            map.mTileSetWidthTiles = mTileSetWidthTiles;
            map.mTileSetHeightTiles = mTileSetHeightTiles;
            map.mFirstGID = mFirstGID;
            map.mTiles = new THTileMapTile[map.mWidthTiles * map.mHeightTiles];
            for (int i = 0; i < map.mHeightTiles; i++)
            {
                for (int j = 0; j < map.mWidthTiles; j++)
                {
                    int index = i * map.mWidthTiles + j;
                    map.mTiles[index].mBounds = new RectangleF(j * THGame.TILE_SIZE, i * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
                    map.mTiles[index].SetPassable(false);
                    map.mTiles[index].mCollisionShape = THTileCollisionShape.SQUARE;
                }
            }
            map.mVertexBuffer = mVertexBuffer;
            map.mVertices = mVertices;
            map.mIndexBuffer = mIndexBuffer;
            map.mIndices = mIndices;
            return map;
        }

        public THTileSet GetTileSet()
        {
            return mTileSet;
        }

        /// <summary>
        /// Converts a world-space pixel box to inclusive tile column and row limits, passed through
        /// THUtil.ClampTile with the range 0 to size-1.
        /// </summary>
        internal void GetTileRange(RectangleF worldBounds, out int leftTile, out int rightTile, out int topTile, out int bottomTile)
        {
            leftTile = (int)(Math.Floor(worldBounds.Left) / THGame.TILE_SIZE);
            // Subtracting 1 keeps a box that ends exactly on a tile edge from reaching into the
            // next tile. With tile size 16, Right = 32 gives (32 - 1) / 16 = 1, not 2.
            rightTile = (int)((Math.Ceiling(worldBounds.Right) - 1) / THGame.TILE_SIZE);
            topTile = (int)(Math.Floor(worldBounds.Top) / THGame.TILE_SIZE);
            bottomTile = (int)((Math.Ceiling(worldBounds.Bottom) - 1) / THGame.TILE_SIZE);
            leftTile = THUtil.ClampTile(leftTile, 0, mWidthTiles - 1);
            rightTile = THUtil.ClampTile(rightTile, 0, mWidthTiles - 1);
            topTile = THUtil.ClampTile(topTile, 0, mHeightTiles - 1);
            bottomTile = THUtil.ClampTile(bottomTile, 0, mHeightTiles - 1);
        }

        /// <summary>
        /// Same as GetTileRange without the -1, so a box ending on a tile edge also includes the
        /// tile that touches it. With tile size 16, Right = 32 gives tile 2.
        /// </summary>
        internal void GetTileRangeExtended(RectangleF worldBounds, out int leftTile, out int rightTile, out int topTile, out int bottomTile)
        {
            leftTile = (int)(Math.Floor(worldBounds.Left) / THGame.TILE_SIZE);
            rightTile = (int)(Math.Ceiling(worldBounds.Right) / THGame.TILE_SIZE);
            topTile = (int)(Math.Floor(worldBounds.Top) / THGame.TILE_SIZE);
            bottomTile = (int)(Math.Ceiling(worldBounds.Bottom) / THGame.TILE_SIZE);
            leftTile = THUtil.ClampTile(leftTile, 0, mWidthTiles - 1);
            rightTile = THUtil.ClampTile(rightTile, 0, mWidthTiles - 1);
            topTile = THUtil.ClampTile(topTile, 0, mHeightTiles - 1);
            bottomTile = THUtil.ClampTile(bottomTile, 0, mHeightTiles - 1);
        }

        /// <summary>
        /// Copies a block of whole tiles (index, flags, shape and references to tile-set tile and
        /// properties) from another map. It then rewrites each copied tile's bounds to its new
        /// pixel position. No range checks are made, so both the source block and the destination
        /// block must lie inside their maps.
        /// </summary>
        internal void CopyTiles(THTileMap other, Rectangle sourceBounds, Point destPos)
        {
            THTileMapTile[] otherTiles = other.GetTiles();
            int height = (int) sourceBounds.Height;
            int width = (int) sourceBounds.Width;
            for (int i = 0; i < height; i++)
            {
                // Each row restarts at the block's left edge. The inner loop then walks both
                // indices forward in step, one tile at a time.
                int off1X = (int) sourceBounds.Left;
                int off1Y = (int) (sourceBounds.Top + i);
                // source index
                int index1 = off1Y * other.mWidthTiles + off1X;
                int off2X = (int) destPos.X;
                int off2Y = (int) (destPos.Y + i);
                // destination index
                int index2 = off2Y * this.mWidthTiles + off2X;
                for (int j = 0; j < width; j++)
                {
                    mTiles[index2] = otherTiles[index1];
                    mTiles[index2].mBounds = new RectangleF(off2X * THGame.TILE_SIZE, off2Y * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
                    off2X++;
                    index2++;
                    index1++;
                }
            }
        }

        /// <summary>
        /// Unlike CopyTiles, only the look of a tile moves over: its index, its flips and possibly
        /// its render layer or properties. It only does so where the source tile is nonempty and
        /// both tiles have the same passability, so collision stays as this map had it.
        /// </summary>
        internal void CopyTileVisuals(THTileMap other, Rectangle sourceBounds, Point destPos)
        {
            THTileMapTile[] otherTiles = other.GetTiles();
            int height = (int)sourceBounds.Height;
            int width = (int)sourceBounds.Width;
            for (int i = 0; i < height; i++)
            {
                int off1X = (int)sourceBounds.Left;
                int off1Y = (int)(sourceBounds.Top + i);
                // source index
                int index1 = off1Y * other.mWidthTiles + off1X;
                int off2X = (int)destPos.X;
                int off2Y = (int)(destPos.Y + i);
                // destination index
                int index2 = off2Y * this.mWidthTiles + off2X;
                for (int j = 0; j < width; j++)
                {
                    if (otherTiles[index1].mIndex != 0)
                    {
                        // we have a valid tile from other
                        if (mTiles[index2].GetPassable() == otherTiles[index1].GetPassable())
                        {
                            mTiles[index2].mIndex = otherTiles[index1].mIndex;
                            mTiles[index2].SetFlipH(otherTiles[index1].GetFlipH());
                            mTiles[index2].SetFlipV(otherTiles[index1].GetFlipV());
                            // A damageable source tile marks the destination for alternate
                            // rendering, which Draw skips, and hands over the source's properties
                            // object.
                            if (otherTiles[index1].GetDamageable())
                            {
                                mTiles[index2].SetDamageable(true);
                                mTiles[index2].SetAlternateRender(true);
                                mTiles[index2].SetProperties(otherTiles[index1].GetProperties());
                            }
                            else if (otherTiles[index1].GetProperties() != null)
                            {
                                THTileProperties otherProperties = otherTiles[index1].GetProperties();
                                // A MIDDLE layer is not copied. A tile with no properties already
                                // draws on MIDDLE, so only other layers need to be recorded.
                                if (otherProperties.mRenderLayer != THRenderLayer.MIDDLE)
                                {
                                    if (mTiles[index2].GetProperties() != null)
                                    {
                                        // A new properties object is built from the destination's
                                        // properties and then changed, instead of assigning the
                                        // render layer on the destination's current properties
                                        // object.
                                        THTileProperties properties = new THTileProperties(mTiles[index2].GetProperties());
                                        properties.mRenderLayer = otherProperties.mRenderLayer;
                                        mTiles[index2].SetProperties(properties);
                                    }
                                    else
                                    {
                                        THTileProperties properties = new THTileProperties();
                                        // The destination has no properties: record the source layer.
                                        properties.mRenderLayer = otherProperties.mRenderLayer;
                                        mTiles[index2].SetProperties(properties);
                                    }
                                }
                            }
                        }
                    }
                    off2X++;
                    index2++;
                    index1++;
                }
            }
        }

        /// <summary>
        /// The functor receives the whole array plus an index because the tiles are structs.
        /// Passing a single element would hand it a copy, and its changes would be lost.
        /// </summary>
        internal void ApplyTileDelegate(int index, THTileDelegate functor)
        {
            functor(this.mTiles, index);
        }

        internal void ApplyTileDelegate(Rectangle bounds, THTileDelegate functor)
        {
            // Bounds are half-open: rows Top to Bottom-1 and columns Left to Right-1. The caller
            // must keep them inside the grid.
            for (int i = bounds.Top; i < bounds.Bottom; i++)
            {
                for (int j = bounds.Left; j < bounds.Right; j++)
                {
                    int index = i * this.mWidthTiles + j;
                    functor(this.mTiles, index);
                }
            }
        }

        internal void ClearSolidTiles(Rectangle bounds)
        {
            THClearSolidTilesFunctor functor = new THClearSolidTilesFunctor();
            ApplyTileDelegate(bounds, functor.Apply);
        }

        internal void SetFlags(Rectangle bounds, THTileFlags flags)
        {
            THSetFlagsFunctor functor = new THSetFlagsFunctor(flags);
            ApplyTileDelegate(bounds, functor.Apply);
        }

        internal void UnSetFlags(Rectangle bounds, THTileFlags flags)
        {
            THUnSetFlagsFunctor functor = new THUnSetFlagsFunctor(flags);
            ApplyTileDelegate(bounds, functor.Apply);
        }

        internal void SetCollisionShape(Rectangle bounds, THTileCollisionShape shape)
        {
            THSetCollisionShapeFunctor functor = new THSetCollisionShapeFunctor(shape);
            ApplyTileDelegate(bounds, functor.Apply);
        }

        internal void AddProperties(Rectangle bounds, THTileProperties properties)
        {
            THSetPropertiesFunctor functor = new THSetPropertiesFunctor(properties);
            ApplyTileDelegate(bounds, functor.Apply);
        }

        /// <summary>
        /// The tile index is always replaced. Only when the tile set resolves it are the tile-set
        /// tile, properties, flags and shape updated. Flags are overwritten with the property flags
        /// instead of OR-ed, so earlier flip and passability bits are dropped. The current room
        /// from the gameplay object is then told to activate the tile, so one must exist.
        /// </summary>
        internal void SetNewTileSetTile(int index, uint tileSetIndex)
        {
            mTiles[index].mIndex = tileSetIndex;
            THTileSetTile tile = mTileSet.GetTile((int)tileSetIndex);
            if (tile != null)
            {
                mTiles[index].SetTileSetTile(tile);
                mTiles[index].SetProperties(tile.GetProperties());
                mTiles[index].mFlags = tile.GetProperties().GetFlags();
                mTiles[index].mCollisionShape = tile.mCollisionShape;
                THRoom room = THGame.GetGameplay().GetCurrentRoom();
                room.ActivateTile(index, tile.GetProperties());
            }
        }

        /// <summary>
        /// A second group with the same name replaces the first.
        /// </summary>
        internal void AddObjectGroup(string name, THMapObjectGroup group)
        {
            mObjectGroups[name] = group;
        }

        public THMapObjectGroup GetObjectGroup(string name)
        {
            if (mObjectGroups.ContainsKey(name))
            {
                return mObjectGroups[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the objects of a named group whose top-left pixel lies in the given bounds. For
        /// a missing group or a null object list, the result is an empty list, not null.
        /// </summary>
        public List<THMapObject> GetObjectsInBounds(string groupName, Rectangle pixelBounds)
        {
            List<THMapObject> list = new List<THMapObject>();
            THMapObjectGroup mapObjectGroup = GetObjectGroup(groupName);
            if (mapObjectGroup != null)
            {
                List<THMapObject> objects = mapObjectGroup.GetObjects();
                if (objects != null)
                {
                    RectangleF tileBounds = pixelBounds;
                    // The test area is shifted one pixel down before the containment check.
                    tileBounds.Offset(0, 1);
                    foreach (THMapObject mapObj in objects)
                    {
                        if (tileBounds.Contains(mapObj.mObjectData.mXPixels, mapObj.mObjectData.mYPixels))
                        {
                            list.Add(mapObj);
                        }
                    }
                }
            }
            return list;
        }

        public THTileMapTile[] GetTiles() { return mTiles; }
        public THTileMapTile[] GetMasterTiles() { return mMasterTiles; }

        public bool Contains(int x, int y)
        {
            if (x >= 0 && x < this.mWidthTiles && y >= 0 && y < this.mHeightTiles)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inverse of GetTileIndex. With width 10, index 37 gives (7, 3), and GetTileIndex(7, 3)
        /// gives 37 back.
        /// </summary>
        public Point GetTileCoords(int index)
        {
            Point pt = new Point(index % mWidthTiles, index / mWidthTiles);
            return pt;
        }

        public int GetTileIndex(int x, int y)
        {
            int index = y * this.mWidthTiles + x;
            return index;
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

        // NOTE: position should be based in world space
        public bool GetPointPassable(Vector2 position)
        {
            // Floor, not a cast, so a small negative position maps to tile -1. For example, -3 /
            // 16 floors to -1. Any position outside the map counts as impassable.
            int tileX = (int)(Math.Floor(position.X / THGame.TILE_SIZE));
            int tileY = (int)(Math.Floor(position.Y / THGame.TILE_SIZE));
            bool passable;
            if (tileX >= 0 && tileX < mWidthTiles && tileY >= 0 && tileY < mHeightTiles)
            {
                passable = mTiles[tileY * mWidthTiles + tileX].GetPassable();
            }
            else
            {
                passable = false;
            }
            return passable;
        }

        /// <summary>
        /// Unlike GetPointPassable, the position is already in tile units and is not divided by the
        /// tile size. Outside the map, it also returns false.
        /// </summary>
        public bool GetTilePassable(Vector2 position)
        {
            int tileX = (int)(Math.Floor(position.X));
            int tileY = (int)(Math.Floor(position.Y));
            if (tileX >= 0 && tileX < mWidthTiles && tileY >= 0 && tileY < mHeightTiles)
            {
                int index = tileY * mWidthTiles + tileX;
                return mTiles[index].GetPassable();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a tile's index into its pixel cell in the tile-set texture. With mFirstGID 1 and a
        /// set 16 tiles wide, index 20 gives 19, so row 1 and column 3. The index must be at least
        /// mFirstGID, or the unsigned subtraction wraps.
        /// </summary>
        public RectangleF ComputeSourceRect(int tileMapIndex)
        {
            uint tileIndex = mTiles[tileMapIndex].mIndex;
            tileIndex -= mFirstGID;
            int row = (int)tileIndex / mTileSetWidthTiles;
            int column = (int)tileIndex % mTileSetWidthTiles;
            RectangleF source = new Rectangle(column * THGame.TILE_SIZE, row * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
            return source;
        }

        /// <summary>
        /// Draws one tile through a SpriteBatch that the caller has already begun. Unlike Draw, it
        /// does not skip hidden or alternate-render tiles.
        /// </summary>
        internal void DrawSingleTile(SpriteBatch spriteBatch, Texture2D tileSetTexture, int tileMapX, int tileMapY, THRenderLayer layer, ref Color tileColor)
        {
            int index = tileMapY * this.mWidthTiles + tileMapX;
            // ignore null tiles
            if (mTiles[index].mIndex == 0)
            {
                return;
            }
            THTileProperties properties = mTiles[index].GetProperties();
            // A tile with no properties only draws on the MIDDLE layer. A tile with properties
            // draws only on its own render layer.
            if (properties == null)
            {
                if (layer != THRenderLayer.MIDDLE)
                {
                    return;
                }
            }
            else
            {
                if (properties.mRenderLayer != layer)
                {
                    return;
                }
            }
            Rectangle source = this.ComputeSourceRect(index);
            Rectangle dest = new Rectangle(tileMapX * THGame.TILE_SIZE, tileMapY * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
            SpriteEffects spriteEffects = 0;
            if (mTiles[index].GetFlipH())
            {
                spriteEffects |= SpriteEffects.FlipHorizontally;
            }
            if (mTiles[index].GetFlipV())
            {
                spriteEffects |= SpriteEffects.FlipVertically;
            }
            spriteBatch.Draw(tileSetTexture, dest, source, tileColor, 0.0f, Vector2.Zero, spriteEffects, 0.0f);
        }

        /// <summary>
        /// Builds one quad for every visible tile on the given layer inside drawBounds, then sends
        /// the vertices to the GPU. The drawn tiles must number at most MAX_RENDER_TILES, since
        /// mVertices holds no more. The effect's passes each draw the whole batch with
        /// tileSetTexture bound to texture slot 0.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, Texture2D tileSetTexture, Effect effect, THRenderLayer layer, ref Rectangle drawBounds, ref Color tileColor)
        {
            GraphicsDevice graphicsDevice = THGame.mGame.GraphicsDevice;
            short ind = 0;
            float texWidth = (float)tileSetTexture.Width;
            float texHeight = (float)tileSetTexture.Height;
            for (int i = drawBounds.Top; i < drawBounds.Bottom; i++)
            {
                for (int j = drawBounds.Left; j < drawBounds.Right; j++)
                {
                    int index = i * this.mWidthTiles + j;
                    // ignore hidden tiles
                    if (mTiles[index].GetHidden())
                    {
                        continue;
                    }
                    // ignore damageable tiles
                    if (mTiles[index].GetAlternateRender())
                    {
                        continue;
                    }
                    // ignore null tiles
                    if (mTiles[index].mIndex == 0)
                    {
                        continue;
                    }
                    THTileProperties properties = mTiles[index].GetProperties();
                    if (properties == null)
                    {
                        if (layer != THRenderLayer.MIDDLE)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (properties.mRenderLayer != layer)
                        {
                            continue;
                        }
                    }
                    Rectangle source = this.ComputeSourceRect(index);
                    Rectangle dest = new Rectangle(j * THGame.TILE_SIZE, i * THGame.TILE_SIZE, THGame.TILE_SIZE, THGame.TILE_SIZE);
                    // drawing a full tile; 6 indices are needed for this quad
                    mVertices[ind].Position.X = dest.Left;
                    mVertices[ind].Position.Y = dest.Top;
                    mVertices[ind].TextureCoordinate.X = ((float)source.Left) / texWidth;
                    mVertices[ind].TextureCoordinate.Y = ((float)source.Top) / texHeight;
                    mVertices[ind].Color = tileColor;
                    ind++;
                    mVertices[ind].Position.X = dest.Right;
                    mVertices[ind].Position.Y = dest.Top;
                    mVertices[ind].TextureCoordinate.X = ((float)source.Right) / texWidth;
                    mVertices[ind].TextureCoordinate.Y = ((float)source.Top) / texHeight;
                    mVertices[ind].Color = tileColor;
                    ind++;
                    mVertices[ind].Position.X = dest.Left;
                    mVertices[ind].Position.Y = dest.Bottom;
                    mVertices[ind].TextureCoordinate.X = ((float)source.Left) / texWidth;
                    mVertices[ind].TextureCoordinate.Y = ((float)source.Bottom) / texHeight;
                    mVertices[ind].Color = tileColor;
                    ind++;
                    mVertices[ind].Position.X = dest.Right;
                    mVertices[ind].Position.Y = dest.Bottom;
                    mVertices[ind].TextureCoordinate.X = ((float)source.Right) / texWidth;
                    mVertices[ind].TextureCoordinate.Y = ((float)source.Bottom) / texHeight;
                    mVertices[ind].Color = tileColor;
                    ind++;
                    // A horizontal flip swaps U between the left and right vertex of each row,
                    // that is, vertices 0 and 1, then 2 and 3.
                    if (mTiles[index].GetFlipH())
                    {
                        float oldU;
                        oldU = mVertices[ind - 4].TextureCoordinate.X;
                        mVertices[ind - 4].TextureCoordinate.X = mVertices[ind - 3].TextureCoordinate.X;
                        mVertices[ind - 3].TextureCoordinate.X = oldU;
                        oldU = mVertices[ind - 2].TextureCoordinate.X;
                        mVertices[ind - 2].TextureCoordinate.X = mVertices[ind - 1].TextureCoordinate.X;
                        mVertices[ind - 1].TextureCoordinate.X = oldU;
                    }
                    // A vertical flip swaps V between the top and bottom vertex of each column,
                    // that is, vertices 0 and 2, then 1 and 3.
                    if (mTiles[index].GetFlipV())
                    {
                        float oldV;
                        oldV = mVertices[ind - 4].TextureCoordinate.Y;
                        mVertices[ind - 4].TextureCoordinate.Y = mVertices[ind - 2].TextureCoordinate.Y;
                        mVertices[ind - 2].TextureCoordinate.Y = oldV;
                        oldV = mVertices[ind - 3].TextureCoordinate.Y;
                        mVertices[ind - 3].TextureCoordinate.Y = mVertices[ind - 1].TextureCoordinate.Y;
                        mVertices[ind - 1].TextureCoordinate.Y = oldV;
                    }
                } // j
            } // i
            // ind counts vertices written. With no tiles written, nothing is uploaded or drawn.
            if (ind == 0)
            {
                return;
            }
            // send the vertex and index data to the card
            mVertexBuffer.SetData(0, mVertices, 0, ind, VertexPositionColorTexture.VertexDeclaration.VertexStride);
            // Only the first ind vertices are uploaded. The full index array is sent every call,
            // though only the first part is used.
            mIndexBuffer.SetData(mIndices);
            // draw from the buffers
            graphicsDevice.Indices = mIndexBuffer;
            graphicsDevice.SetVertexBuffer(mVertexBuffer);
            graphicsDevice.Textures[0] = tileSetTexture;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Each quad has 4 vertices and 2 triangles, so the primitive count is ind / 2.
                // Three tiles give ind = 12 and 6 triangles.
                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, ind, 0, ind / 2);
            }

            // Unbinds the vertex buffer after the passes so later drawing does not pick it up.
            graphicsDevice.SetVertexBuffer(null);
        }
    } // class
}
