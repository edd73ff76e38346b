/*
 * Stores one map cell as a value type: tileset index, bit flags, collision shape, pixel bounds,
 * and references to its tileset tile and properties. Most of the booleans it exposes are single
 * bits of mFlags, read with a mask and set or cleared with OR or AND-NOT, so changing one leaves
 * the others untouched. Because it is a struct, callers change it only through an array element or
 * another variable; changing a copy returned from a method leaves the map as it was.
 */
using System;
using Microsoft.Xna.Framework;


namespace WelveRex
{
    struct THTileMapTile
    {
        public uint mIndex; // Index into a tileset
        /// <summary>
        /// Holds the flip bits taken from the map data and the property bits from the tileset;
        /// THTileMap.SetNewTileSetTile replaces it wholesale.
        /// </summary>
        public THTileFlags mFlags;
        public THTileCollisionShape mCollisionShape;
        public RectangleF mBounds;

        THTileSetTile mTileSetTile; // May not be necessary to define the entire 16x16x32bpp overhead per tile
        THTileProperties mProperties;

        /// <summary>
        /// Returns a flipped variant of the tileset tile only for PIXEL shapes with a flip bit set;
        /// other shapes and unflipped cells get the stored tile, and a cell without one gets null.
        /// </summary>
        public THTileSetTile GetTileSetTile()
        {
            if (mTileSetTile == null)
                return null;

            // Slopes are pointing the wrong direction when flipped, and using the X deltas instead of Y.
            // The fix is to swap them out at the TileSetTile layer if the tile would be flipped.
            // Slow and hacky but little recourse at this point.
            if (mCollisionShape != THTileCollisionShape.PIXEL)
            {
                return mTileSetTile;
            }

            if ((mFlags & (THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV)) == 0)
            {
                return mTileSetTile;
            }

            // Both flips are checked first so that a cell flipped both ways gets the combined
            // variant rather than one axis only.
            if (GetFlipH() && GetFlipV())
            {
                return mTileSetTile.GetFlippedHVVariant();
            }
            else if (GetFlipH())
            {
                return mTileSetTile.GetFlippedHVariant();
            }
            else if (GetFlipV())
            {
                return mTileSetTile.GetFlippedVVariant();
            }

            return mTileSetTile;
        }

        internal void SetTileSetTile(THTileSetTile tile)
        {
            mTileSetTile = tile;
        }

        public THTileProperties GetProperties()
        {
            return mProperties;
        }

        internal void SetProperties(THTileProperties properties)
        {
            mProperties = properties;
        }

        public THTileFlags GetFlags()
        {
            return mFlags;
        }

        public bool GetFlipH()
        {
            return (mFlags & THTileFlags.FLAG_FLIPH) != 0;
        }

        public bool GetFlipV()
        {
            return (mFlags & THTileFlags.FLAG_FLIPV) != 0;
        }

        internal void SetFlipH(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_FLIPH;
            else mFlags &= ~THTileFlags.FLAG_FLIPH;
        }

        internal void SetFlipV(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_FLIPV;
            else mFlags &= ~THTileFlags.FLAG_FLIPV;
        }

        internal void SetIsField(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_FIELD;
            else mFlags &= ~THTileFlags.FLAG_FIELD;
        }

        public bool GetIsField()
        {
            return (mFlags & THTileFlags.FLAG_FIELD) != 0;
        }

        internal void SetIsSurface(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_SURFACE;
            else mFlags &= ~THTileFlags.FLAG_SURFACE;
        }

        public bool GetIsSurface()
        {
            return (mFlags & THTileFlags.FLAG_SURFACE) != 0;
        }

        public bool GetTriggerable()
        {
            return (mFlags & THTileFlags.FLAG_TRIGGERABLE) != 0;
        }

        public bool GetDamageable()
        {
            return (mFlags & THTileFlags.FLAG_DAMAGEABLE) != 0;
        }

        internal void SetDamageable(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_DAMAGEABLE;
            else mFlags &= ~THTileFlags.FLAG_DAMAGEABLE;
        }

        public bool GetDamageableBy(uint flags)
        {
            // Intersects a fixed bit mask of mFlags with the caller's flags; a cell with the
            // chain-destructs bit always answers false.
            return (((uint)mFlags & 117440512) & flags) != 0 && !GetChainDestructs();
        }

        public bool GetChainDestructs()
        {
            return (mFlags & THTileFlags.FLAG_CHAIN_DESTRUCTS) != 0;
        }

        internal void SetChainDestructs(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_CHAIN_DESTRUCTS;
            else mFlags &= ~THTileFlags.FLAG_CHAIN_DESTRUCTS;
        }

        internal void SetGlitchable(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_GLITCHABLE;
            else mFlags &= ~THTileFlags.FLAG_GLITCHABLE;
        }

        public bool GetGlitchable()
        {
            return (mFlags & THTileFlags.FLAG_GLITCHABLE) != 0;
        }

        /// <summary>
        /// Passability is only FLAG_PASSABLE, so copying or replacing mFlags also changes whether
        /// the cell blocks movement.
        /// </summary>
        internal void SetPassable(bool passable)
        {
            if (passable)
                mFlags |= THTileFlags.FLAG_PASSABLE;
            else mFlags &= ~THTileFlags.FLAG_PASSABLE;
        }

        public bool GetPassable()
        {
            return (mFlags & THTileFlags.FLAG_PASSABLE) != 0;
        }

        internal void SetHidden(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_HIDDEN;
            else mFlags &= ~THTileFlags.FLAG_HIDDEN;
        }

        public bool GetHidden()
        {
            return (mFlags & THTileFlags.FLAG_HIDDEN) != 0;
        }

        /// <summary>
        /// Cells with this bit are skipped by THTileMap.Draw.
        /// </summary>
        internal void SetAlternateRender(bool onoff)
        {
            if (onoff)
                mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
            else mFlags &= ~THTileFlags.FLAG_ALTERNATE_RENDER;
        }

        public bool GetAlternateRender()
        {
            return (mFlags & THTileFlags.FLAG_ALTERNATE_RENDER) != 0;
        }

    }
}
