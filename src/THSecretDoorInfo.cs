/*
 * Records one door of a secret-world room: its map object, the index of the cell holding it and
 * the wall it sits on, so RemoveDoor can clear that wall again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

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
