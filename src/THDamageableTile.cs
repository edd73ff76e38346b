using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// One breakable tile of a room: a map tile whose Type is Damageable (or ForceField), with the
    /// settings named by its DamageableType property. Weapons wear its hit points down; destructed
    /// it is passable and not drawn, and it is rebuilt after mTimeUntilReconstruct frames when
    /// that is positive.
    /// </summary>
    class THDamageableTile
    {
        THRoom mRoom;
        THTileMap mTileMap;
        int mTileIndex;
        THDamageableTileData mData;
        int mHitPoints;
        bool mDestructed;
        bool mReconstructRequested;
        float mReconstructFrames;

        public THDamageableTile(THRoom room, THTileMap tileMap, int tileIndex, THDamageableTileData data)
        {
            mRoom = room;
            mTileMap = tileMap;
            mTileIndex = tileIndex;
            mData = data;
            mHitPoints = data.mHitPoints;
        }

        public THDamageableTileData GetDamageableTileData()
        {
            return mData;
        }

        public bool IsDestructed()
        {
            return mDestructed;
        }

        internal Vector2 GetCenter()
        {
            return mTileMap.GetBounds(mTileIndex).Center;
        }

        /// <summary>
        /// A weapon softer than the tile only pings off it.
        /// </summary>
        internal THDamageResult Damage(THWeapon weapon)
        {
            if (mDestructed)
                return THDamageResult.NONE;

            if (weapon.mWeaponData.mHardness < mData.mHardness)
            {
                THGame.mGame.mAudio.mMetallicPingSound.Play();
                return THDamageResult.NONE;
            }

            mHitPoints -= weapon.GetDamage();
            if (mHitPoints <= 0)
            {
                Destruct();
                return THDamageResult.DIED;
            }

            if (mData.GetDamageSound() != null)
                mData.GetDamageSound().Play();

            return THDamageResult.WOUNDED;
        }

        public void Destruct()
        {
            Destruct(false);
        }

        /// <summary>
        /// silent skips the sound and explosion. Neighbouring chain-destruct tiles go too, and a
        /// positive rebuild time queues the rebuild.
        /// </summary>
        public void Destruct(bool silent)
        {
            if (mDestructed)
                return;

            mDestructed = true;
            mHitPoints = 0;
            mTileMap.SetPassable(mTileIndex, true);
            mTileMap.SetDamageable(mTileIndex, false);

            if (!silent)
            {
                if (mData.GetDestructSound() != null)
                    mData.GetDestructSound().Play();

                if (!string.IsNullOrEmpty(mData.mDestructSpriteExplosion))
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(mData.mDestructSpriteExplosion, GetCenter());
            }

            Point coords = mTileMap.GetTileCoords(mTileIndex);
            Point[] neighbours = { new Point(coords.X - 1, coords.Y), new Point(coords.X + 1, coords.Y), new Point(coords.X, coords.Y - 1), new Point(coords.X, coords.Y + 1) };
            foreach (Point n in neighbours)
            {
                if (mTileMap.Contains(n.X, n.Y))
                {
                    int index = mTileMap.GetTileIndex(n.X, n.Y);
                    THDamageableTile neighbour = mRoom.GetDamageableTile(index);
                    if (neighbour != null && mTileMap.GetChainDestructs(index))
                        neighbour.Destruct(silent);
                }
            }

            if (mData.mTimeUntilReconstruct > 0)
                RequestReconstruction();
        }

        public void RequestReconstruction()
        {
            mReconstructRequested = true;
            mReconstructFrames = mData.mTimeUntilReconstruct;
        }

        internal void Reconstruct(bool silent)
        {
            mReconstructRequested = false;
            if (!mDestructed)
                return;

            mDestructed = false;
            mHitPoints = mData.mHitPoints;
            mTileMap.SetPassable(mTileIndex, false);
            mTileMap.SetDamageable(mTileIndex, true);

            if (!silent)
            {
                if (mData.GetRebirthSound() != null)
                    mData.GetRebirthSound().Play();

                if (!string.IsNullOrEmpty(mData.mRebirthExplosion))
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(mData.mRebirthExplosion, GetCenter());
            }
        }

        /// <summary>
        /// A due rebuild waits while the trace or the active drone overlaps the tile.
        /// </summary>
        internal void Update(float elapsedFrames)
        {
            if (!mReconstructRequested)
                return;

            mReconstructFrames -= elapsedFrames;
            if (mReconstructFrames > 0)
                return;

            RectangleF bounds = mTileMap.GetBounds(mTileIndex);
            THGameplayState gameplay = THGame.GetGameplay();
            if (bounds.Intersects(gameplay.GetTrace().GetWorldCollisionBounds().CreateBoundingRect()))
                return;

            if (gameplay.GetDrone().GetIsActiveHero() && bounds.Intersects(gameplay.GetDrone().GetWorldCollisionBounds().CreateBoundingRect()))
                return;

            Reconstruct(false);
        }

        /// <summary>
        /// Draws the tile, then the crack frame for the damage taken: crackedTexture holds 16x16
        /// frames left to right, from lightly to badly cracked. The batch is begun by the caller.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, Texture2D tileSetTexture, Texture2D crackedTexture, Color color)
        {
            if (mDestructed)
                return;

            Point coords = mTileMap.GetTileCoords(mTileIndex);
            THTileProperties properties = mTileMap.GetProperties(mTileIndex);
            THRenderLayer layer = (properties != null) ? properties.mRenderLayer : THRenderLayer.BACK;
            mTileMap.DrawSingleTile(spriteBatch, tileSetTexture, coords.X, coords.Y, layer, ref color);

            if (mHitPoints < mData.mHitPoints && mData.mHitPoints > 0)
            {
                int frameCount = crackedTexture.Width / THTileSet.TILE_SIZE;
                int frame = (int)((1.0f - (float)mHitPoints / mData.mHitPoints) * frameCount);
                frame = Math.Min(Math.Max(frame, 0), frameCount - 1);
                Rectangle source = new Rectangle(frame * THTileSet.TILE_SIZE, 0, THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);
                Rectangle dest = new Rectangle(coords.X * THTileSet.TILE_SIZE, coords.Y * THTileSet.TILE_SIZE, THTileSet.TILE_SIZE, THTileSet.TILE_SIZE);
                spriteBatch.Draw(crackedTexture, dest, source, color);
            }
        }
    }
}
