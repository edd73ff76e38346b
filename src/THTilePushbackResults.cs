/*
 * Records how far to push an object out of one tile and from which directions it collided; the
 * constructor starts with zero push and no directions.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
    internal struct THTilePushbackResults
    {
        public int mTileIndex;
        public Vector2 mPushBack;
        public THCollisionDirs mCollisionDirs;

        public THTilePushbackResults(int tileIndex)
        {
            mTileIndex = tileIndex;
            mPushBack = Vector2.Zero;
            mCollisionDirs = THCollisionDirs.None;
        }
    }
}
