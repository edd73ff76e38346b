/*
 * Models one secret world room as a rectangle of cells between two endpoints, kept in both cell
 * and pixel units. SetEndPoints must run before the other members, because it orders the
 * endpoints, derives both bounds and allocates the cell array that GetCellIndex addresses. Doors
 * set wall bits on a cell and are recorded in mDoors, so RemoveDoor can clear the same bit later.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THSecretWorldRoom
    {
        public string mName;
        public Rectangle mCellBounds; // <! rectangle in terms of cells.
        public Rectangle mPixelBounds;
        public THSecretWorldRoomType mType = THSecretWorldRoomType.NORMAL;
        public Point mPoint1;
        public Point mPoint2;

        public int mItemCount;

        // Pathfinding variables.
        public THSecretWorldRoom mPreviousRoom;
        public THSecretWorldRoom mNextRoom;

        public List<THSecretWorldRoom> mConnectingRooms = new List<THSecretWorldRoom>();
        public THSecretWorldCell[] mCells;
        public List<THSecretDoorInfo> mDoors = new List<THSecretDoorInfo>();

        /// <summary>
        /// Maps a cell position to a row-major index in mCells. For bounds at (3,5) with width 4,
        /// point (5,6) gives relative (2,1) and index 1*4+2 = 6. Points outside the bounds give an
        /// index outside the array, possibly negative, so callers range-check it.
        /// </summary>
        public int GetCellIndex(Point point)
        {
            // The point should always be within the bounds of its rect...
            Point relativePoint = new Point(point.X - mCellBounds.Location.X, point.Y - mCellBounds.Location.Y);
            int index = (relativePoint.Y * (mCellBounds.Width)) + relativePoint.X;
            return index;
        }

        /// <summary>
        /// mItemCount rises on every call, even if the same index already held an item pool.
        /// </summary>
        internal void AddItem(string itemPool, int index)
        {
            mCells[index].mItemPool = itemPool;
            mItemCount += 1;
        }

        /// <summary>
        /// Shifts every cell down one slot, drops the last slot and moves mPoint1 one cell toward
        /// mPoint2; a single-cell room is left unchanged.
        /// </summary>
        internal void DeleteFirstCell()
        {
            THDebug.Print("WORLDGEN: \t\tDeleting first cell of room " + mName);
            int count = mCells.Length;
            if (count > 1)
            {
                for (int i = 1; i < mCells.Length; i += 1)
                {
                    mCells[i - 1] = mCells[i];
                }
                Array.Resize(ref mCells, count - 1);
                // After SetEndPoints, mPoint2 is never left of mPoint1, so a larger X means the
                // room spans columns, and Y is compared only when X matches. Points (2,4) and
                // (5,4) become (3,4) and (5,4), width 3.
                if (mPoint2.X > mPoint1.X)
                {
                    mPoint1.X += 1;
                }
                else if (mPoint2.Y > mPoint1.Y)
                {
                    mPoint1.Y += 1;
                }

                // Rebuilds both bounds so GetCellIndex and CreateMapObject agree with the
                // shortened array.
                mCellBounds = new Rectangle(mPoint1.X, mPoint1.Y, (mPoint2.X - mPoint1.X) + 1, (mPoint2.Y - mPoint1.Y) + 1);
                mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            }
        }

        /// <summary>
        /// Drops the last cell and moves mPoint2 one cell back toward mPoint1; a single-cell room
        /// is left unchanged.
        /// </summary>
        internal void DeleteLastCell()
        {
            THDebug.Print("WORLDGEN: \t\tDeleting first last of room " + mName);
            int count = mCells.Length;
            if (count > 1)
            {
                Array.Resize(ref mCells, count - 1);
                if (mPoint2.X > mPoint1.X)
                {
                    mPoint2.X -= 1;
                }
                else if (mPoint2.Y > mPoint1.Y)
                {
                    mPoint2.Y -= 1;
                }

                mCellBounds = new Rectangle(mPoint1.X, mPoint1.Y, (mPoint2.X - mPoint1.X) + 1, (mPoint2.Y - mPoint1.Y) + 1);
                mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            }
        }

        /// <summary>
        /// A point outside the room throws rather than returning false; false comes only from an
        /// already occupied wall.
        /// </summary>
        public bool AddDoor(THMapObject doorObject, Point point, THCollisionDirs wall)
        {
            int indexInPoint = GetCellIndex(point);
            if (indexInPoint >= 0 && indexInPoint < mCells.Length)
            {
                return AddDoor(doorObject, indexInPoint, wall);
            }
            else
            {
                throw new Exception("Tried to add a door past the bounds of the given room.");
            }
        }

        public bool AddDoor(THMapObject doorObject, int index, THCollisionDirs wall)
        {
            // The wall counts as occupied only when all of its bits are already set in the cell's
            // mDoorWalls.
            if ((mCells[index].mDoorWalls & wall) == wall)
            {
                THDebug.Print("\t\t\tWORLDGEN:  Tried to add a door to a the wall " + wall + " at index " + index + "of room " + mName + ", but it was already occupied.");
                // Cell was occupied; exit.
                return false;
            }

            // Mark it appropriately.
            mCells[index].mDoorWalls |= wall;
            // Stash it away for later.
            THSecretDoorInfo doorInfo = new THSecretDoorInfo(doorObject, index, wall);
            mDoors.Add(doorInfo);
            return true;
        }

        /// <summary>
        /// Matches the door object by reference, removes the first matching entry, and clears only
        /// its wall bit on the cell index stored when it was added. Returns false when nothing
        /// matches.
        /// </summary>
        public bool RemoveDoor(THMapObject doorObject)
        {
            THSecretDoorInfo doorInfoToRemove = null;
            foreach (THSecretDoorInfo doorInfo in mDoors) {
                if (doorInfo.mDoorObject == doorObject)
                {
                    doorInfoToRemove = doorInfo;
                    break;
                }
            }
            if (doorInfoToRemove != null)
            {
                mDoors.Remove(doorInfoToRemove);
                mCells[doorInfoToRemove.mCellIndex].mDoorWalls &= ~(doorInfoToRemove.mWall);
                return true;
            }
            return false;
        }

        public THMapObject CreateMapObject()
        {
            THMapObject roomObject = new THMapObject();
            roomObject.mType = THMapObjectType.Room;
            roomObject.mName = mName;
            roomObject.mObjectData.mXPixels = mPixelBounds.X;
            roomObject.mObjectData.mYPixels = mPixelBounds.Y;
            roomObject.mObjectData.mWidthPixels = mPixelBounds.Width;
            roomObject.mObjectData.mHeightPixels = mPixelBounds.Height;
            return roomObject;
        }

        /// <summary>
        /// Orders the endpoints so point1 is left of, or else above, point2. For (7,2) and (3,2)
        /// they swap, giving cell bounds X 3, Y 2, width 5, height 1, and five cells.
        /// </summary>
        internal void SetEndPoints(Point point1, Point point2)
        {
            // The edges go left->right or top->bottom.
            if (point2.X < point1.X)
            {
                // Swap them.
                Point temp = point1;
                point1 = point2;
                point2 = temp;
            }
            else if (point2.Y < point1.Y)
            {
                Point temp = point1;
                point1 = point2;
                point2 = temp;
            }
            mPoint1 = point1;
            mPoint2 = point2;
            
            // Determine pixel & cell bounds.
            mCellBounds = new Rectangle(point1.X, point1.Y, (point2.X - point1.X) + 1, (point2.Y - point1.Y) + 1);
            mPixelBounds = THSecretWorldMapGenerator.ConvertCellBoundsToPixelBounds(mCellBounds);
            // Allocates a fresh array, replacing any earlier cells and their door bits; mDoors and
            // mItemCount keep their values.
            mCells = new THSecretWorldCell[(mCellBounds.Width) * (mCellBounds.Height)];
        }
    }
}
