/*
 * A value type for one map cell that packs its state into a flags word with paired get/set
 * methods, next to the tile-set index, collision shape and pixel bounds. Assigning a tile makes a
 * copy of the fields, and the two object references are shared between copies. For pixel-collision
 * tiles, GetTileSetTile returns the flipped variant that matches the tile's flip bits.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    internal struct THTileMapTile
    {
        /// <summary>
        /// Tile-set id with the flip bits removed. 0 means the cell is empty.
        /// </summary>
        public uint mIndex;
        public THTileFlags mFlags;
        public THTileCollisionShape mCollisionShape;
        public RectangleF mBounds;

        private THTileSetTile mTileSetTile;
        private THTileProperties mProperties;

        /// <summary>
        /// Returns null with no tile-set tile. A tile with a non-PIXEL shape, or with no flip bits,
        /// returns the stored tile. Otherwise the stored tile supplies the variant flipped both
        /// ways, horizontally only, or vertically only.
        /// </summary>
        public THTileSetTile GetTileSetTile()
        {
            // no tile
            if (mTileSetTile == null)
            {
                return null;
            }
            // visual tile is non-pixel
            if (mCollisionShape != THTileCollisionShape.PIXEL)
            {
                return mTileSetTile;
            }
            // pixeled tile; see if it's flipped
            bool isFlipped = ((mFlags & (THTileFlags.FLAG_FLIPH | THTileFlags.FLAG_FLIPV)) != 0);            
            if (!isFlipped)
            {
                return mTileSetTile;
            }
            // is flipped
            if (GetFlipH() && GetFlipV()) return mTileSetTile.GetFlippedHVVariant();
            else if (GetFlipH()) return mTileSetTile.GetFlippedHVariant();
            else if (GetFlipV()) return mTileSetTile.GetFlippedVVariant();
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
            return ((mFlags & THTileFlags.FLAG_FLIPH) != 0);
        }

        public bool GetFlipV()
        {
            return ((mFlags & THTileFlags.FLAG_FLIPV) != 0);
        }

        internal void SetFlipH(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_FLIPH;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_FLIPH;
            }
        }

        internal void SetFlipV(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_FLIPV;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_FLIPV;
            }
        }

        internal void SetIsField(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_FIELD;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_FIELD;
            }
        }

        public bool GetIsField()
        {
            return ((mFlags & THTileFlags.FLAG_FIELD) != 0);
        }

        internal void SetIsSurface(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_SURFACE;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_SURFACE;
            }
        }

        public bool GetIsSurface()
        {
            return ((mFlags & THTileFlags.FLAG_SURFACE) != 0);
        }

        public bool GetTriggerable()
        {
            return ((mFlags & THTileFlags.FLAG_TRIGGERABLE) != 0);
        }

        public bool GetDamageable()
        {
            return ((mFlags & THTileFlags.FLAG_DAMAGEABLE) != 0);
        }

        internal void SetDamageable(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_DAMAGEABLE;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_DAMAGEABLE;
            }
        }

        /// <summary>
        /// Compares only the bits kept by the fixed mask against the caller's flags, so any shared
        /// bit counts. A tile that chain-destructs always returns false here.
        /// </summary>
        public bool GetDamageableBy(uint flags)
        {
            return ((((uint)mFlags & 0x07000000u) & flags) != 0) && !GetChainDestructs();
        }

        public bool GetChainDestructs()
        {
            return ((mFlags & THTileFlags.FLAG_CHAIN_DESTRUCTS) != 0);
        }

        internal void SetChainDestructs(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_CHAIN_DESTRUCTS;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_CHAIN_DESTRUCTS;
            }
        }

        internal void SetGlitchable(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_GLITCHABLE;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_GLITCHABLE;
            }
        }

        public bool GetGlitchable()
        {
            return ((mFlags & THTileFlags.FLAG_GLITCHABLE) != 0);
        }

        /// <summary>
        /// Passability is stored as a single bit like the other flags, so it can be switched
        /// without touching flips or properties.
        /// </summary>
        internal void SetPassable(bool passable)
        {
            if (passable)
            {
                mFlags |= THTileFlags.FLAG_PASSABLE;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_PASSABLE;
            }
        }

        public bool GetPassable()
        {
            return ((mFlags & THTileFlags.FLAG_PASSABLE) != 0);
        }

        internal void SetHidden(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_HIDDEN;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_HIDDEN;
            }
        }

        public bool GetHidden()
        {
            return ((mFlags & THTileFlags.FLAG_HIDDEN) != 0);
        }

        internal void SetAlternateRender(bool onoff)
        {
            if (onoff)
            {
                mFlags |= THTileFlags.FLAG_ALTERNATE_RENDER;
            }
            else
            {
                mFlags &= ~THTileFlags.FLAG_ALTERNATE_RENDER;
            }
        }

        public bool GetAlternateRender()
        {
            return ((mFlags & THTileFlags.FLAG_ALTERNATE_RENDER) != 0);
        }
    }
}
