/*
 * Holds one door placed on a secret world room: its map object, the wall it lies on, and its
 * cell's index in that room.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THSecretDoorInfo
    {
        public THMapObject mDoorObject;
        public THCollisionDirs mWall;
        public int mCellIndex;

        public THSecretDoorInfo(THMapObject doorObject, int cellIndex, THCollisionDirs wall)
        {
            mDoorObject = doorObject;
            mWall = wall;
            mCellIndex = cellIndex;
        }
    }
}
