/*
 * Models one secret-world room as a rectangle of cells between two end points, with cell bounds,
 * pixel bounds, a row-major cell array and doors placed on cell walls. SetEndPoints must run
 * first, since it orders the points, sets both bounds and allocates the cells the other methods
 * index. Doors are tracked twice, as bits in each cell's mDoorWalls and as THSecretDoorInfo
 * entries, and AddDoor and RemoveDoor update both together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace WelveRex
{
	class THSecretWorldRoom
	{
        public string mName;
        public Rectangle mCellBounds;
        public Rectangle mPixelBounds;

        public THSecretWorldRoomType mType;

        public Point mPoint1;
        public Point mPoint2;

        public List<THSecretWorldRoom> mConnectingRooms = new List<THSecretWorldRoom>();
        public int mItemCount;

        public List<THSecretDoorInfo> mDoors = new List<THSecretDoorInfo>();

        public THSecretWorldRoom mPreviousRoom;
        public THSecretWorldRoom mNextRoom;
        public THSecretWorldCell[] mCells;
   
        /// <summary>
        /// Gives a row-major index relative to mCellBounds: with bounds (1,2,4,1), point (3,2)
        /// becomes (2,0), so the index is 0*4+2 = 2. Points outside the bounds are not checked here
        /// and can give an out-of-range index or one that wraps into another row.
        /// </summary>
        public int GetCellIndex(Point point)
        {
            // convert the point to an index relative to the cell bounds
            Point point2 = new Point(point.X - mCellBounds.Location.X, point.Y - mCellBounds.Location.Y); // make sure its relative to bounds
            return (point2.Y * mCellBounds.Width) + point2.X;
        }

        /// <summary>
        /// mItemCount counts calls, so it also rises when the cell already had an item pool.
        /// </summary>
        internal void AddItem(string itemPool, int index)
        {
            mCells[index].mItemPool = itemPool;
            mItemCount++;
        }

        /// <summary>
        /// Shifts every cell down one slot, drops the last slot, moves mPoint1 one cell toward
        /// mPoint2 along whichever axis they differ on, then rebuilds both bounds; a one-cell room
        /// is left unchanged.
        /// </summary>
        internal void DeleteFirstCell()
        {
            THDebug.Print("WORLDGEN: \t\tDeleting first cell of room " + mName);
            int cellCount = mCells.Length;
            if (cellCount > 1)
            {
                for (int i = 1; i < mCells.Length; i++)
                {
                    mCells[i - 1] = mCells[i];
                }
                Array.Resize(ref mCells, cellCount - 1);
                if (mPoint2.X > mPoint1.X)
                {
                    mPoint1.X++;
                }
                else if (mPoint2.Y > mPoint1.Y)
                {
                    mPoint1.Y++;
                }
                mCellBounds = new Rectangle(mPoint1.X, mPoint1.Y, mPoint2.X - mPoint1.X + 1, mPoint2.Y - mPoint1.Y + 1);
                mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            }
        }

        /// <summary>
        /// Drops the last slot and moves mPoint2 one cell back toward mPoint1; a one-cell room is
        /// left unchanged.
        /// </summary>
        internal void DeleteLastCell()
        {
            THDebug.Print("WORLDGEN: \t\tDeleting first last of room " + mName);
            int cellCount = mCells.Length;
            if (cellCount > 1)
            {
                Array.Resize(ref mCells, cellCount - 1);
                if (mPoint2.X > mPoint1.X)
                {
                    mPoint2.X--;
                }
                else if (mPoint2.Y > mPoint1.Y)
                {
                    mPoint2.Y--;
                }
                mCellBounds = new Rectangle(mPoint1.X, mPoint1.Y, mPoint2.X - mPoint1.X + 1, mPoint2.Y - mPoint1.Y + 1);
                mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            }
        }

        /// <summary>
        /// Throws when the point's index falls outside the cell array; otherwise the result comes
        /// from the index overload.
        /// </summary>
        public bool AddDoor(THMapObject doorObject, Point point, THCollisionDirs wall)
        {
            int index = GetCellIndex(point);
            if (index >= 0 && index < mCells.Length)
                return AddDoor(doorObject, index, wall);
            else
                throw new Exception("Tried to add a door past the bounds of the given room.");
        }

        /// <summary>
        /// Returns false and changes nothing when the cell already has every bit of wall set;
        /// otherwise it sets those bits and records a THSecretDoorInfo for RemoveDoor.
        /// </summary>
        public bool AddDoor(THMapObject doorObject, int index, THCollisionDirs wall)
        {
            if ((mCells[index].mDoorWalls & wall) == wall)
            {
                THDebug.Print("\t\t\tWORLDGEN:  Tried to add a door to a the wall " + wall + " at index "+index+"of room "+mName+", but it was already occupied.");
                return false; // already a door there, do not clobber it
            }
            mCells[index].mDoorWalls |= wall;

            THSecretDoorInfo doorInfo = new THSecretDoorInfo(doorObject, index, wall);
            mDoors.Add(doorInfo);
            return true;
        }

        /// <summary>
        /// Removes only the first matching entry and clears its wall bits in the cell it was
        /// recorded at; false means the object was not found.
        /// </summary>
        public bool RemoveDoor(THMapObject doorObject)
        {
            // remove by object reference
            THSecretDoorInfo doorInfo = null;
            foreach (THSecretDoorInfo door in mDoors)
            {
                if (door.mDoorObject == doorObject)
                {
                    doorInfo = door;
                    break;
                }
            }

            if (doorInfo != null)
            {
                mDoors.Remove(doorInfo);
                mCells[doorInfo.mCellIndex].mDoorWalls &= ~doorInfo.mWall;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The nested initializer assigns into the mObjectData that THMapObject already holds
        /// instead of creating a new one.
        /// </summary>
        public THMapObject CreateMapObject()
        {
            THMapObject mapObject = new THMapObject()
            {
                mType = THMapObjectType.Room,
                mName = mName,
                mObjectData = { mXPixels = mPixelBounds.X, mYPixels = mPixelBounds.Y, mWidthPixels = mPixelBounds.Width, mHeightPixels = mPixelBounds.Height },
            };
            return mapObject;
        }

        /// <summary>
        /// Swaps the points when the second lies left of, or else above, the first. Bounds are
        /// inclusive, so (4,2) and (1,2) give point1 (1,2), bounds (1,2,4,1) and four cells.
        /// Allocates a new mCells, so earlier cell contents are dropped.
        /// </summary>
        internal void SetEndPoints(Point point1, Point point2)
        {
            // order the end points, then give cell bounds
            if (point2.X < point1.X)
            {
                Point tempPoint = point1;
                point1 = point2;
                point2 = tempPoint;
            }
            else if (point2.Y < point1.Y)
            {
                Point tempPoint = point1;
                point1 = point2;
                point2 = tempPoint;
            }

            mPoint1 = point1;
            mPoint2 = point2;

            mCellBounds = new Rectangle(point1.X, point1.Y, point2.X - point1.X + 1, point2.Y - point1.Y + 1);
            mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            mCells = new THSecretWorldCell[mCellBounds.Width * mCellBounds.Height];
        }

		
	}
}
