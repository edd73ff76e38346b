/*
 * Lays out a secret world as a grid of screen-sized cells filled with one-cell-wide corridors and
 * shafts, and records the doors between them as map objects. Generate drives everything: it seeds
 * the shared random generator and builds a main path that runs across a row, drops or climbs
 * through a shaft into the next row and turns back, ending in a primary item cell. It then adds
 * branches, removes empty unconnected rooms, trims door-less end cells, computes pixel bounds and
 * links the entrance both ways. Every room passes through AddRoom, which registers it in mRooms
 * and mRoomsByType. Every door passes through AddDoor, whose first call creates the exit object
 * and whose later calls register one door in both neighbouring rooms. The getters and ShiftWorld
 * read state that Generate fills in, and the later passes rely on the first path room staying at
 * index 0 of mRooms.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WelveRex
{
    /// <summary>
    /// Cell coordinates are whole screens; pixel coordinates are cells multiplied by
    /// SCREENDATA_WIDTH and SCREENDATA_HEIGHT.
    /// </summary>
    class THSecretWorldMapGenerator
    {
        /// <summary>
        /// One horizontal band of cells that the main path crosses before turning into the next
        /// band.
        /// </summary>
        private class THMapRow
        {
            public float mWeight = 1.0f;

            /// <summary>
            /// Measured in cells, not pixels; GenerateShaft widens it when the path runs past its
            /// far edge.
            /// </summary>
            public Rectangle mBounds = new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Pixel sizes and offsets for doors on left or right walls; the secret world entrance
        /// width is used for the exit object only.
        /// </summary>
        const int HORIZONTAL_DOOR_WIDTH = 96;
        const int HORIZONTAL_SECRET_WORLD_ENTRANCE_WIDTH = 16;
        const int HORIZONTAL_DOOR_HEIGHT = 48;
        const int HORIZONTAL_DOOR_Y_POS = 160;

        /// <summary>
        /// Pixel sizes and offsets for doors on top or bottom walls; the door's left edge sits
        /// VERTICAL_DOOR_X_POS pixels into the cell.
        /// </summary>
        const int VERTICAL_DOOR_WIDTH = 48;
        const int VERTICAL_DOOR_HEIGHT = 96;
        const int VERTICAL_SECRET_WORLD_ENTRANCE_HEIGHT = 16;
        const int VERTICAL_DOOR_X_POS = 208;

        /// <summary>
        /// Pixel size of one cell, used by every cell-to-pixel conversion here.
        /// </summary>
        const int SCREENDATA_WIDTH = 480;
        const int SCREENDATA_HEIGHT = 272;

        private THSecretArea mSecretArea = null;
        private THAreaMap mParentArea = null;
        private Rectangle mPixelBounds = new Rectangle(0, 0, 0, 0);
        private List<THMapRow> mMapRows = new List<THMapRow>();
        /// <summary>
        /// Target number of rows; GenerateShaft compares it with mMapRows.Count to decide when the
        /// main path ends.
        /// </summary>
        private int mNumRows = 1;
        private THMapObject mEntrance = null;
        private string mEntranceRoom = null;
        private THSecretWorldData mSecretWorldData = null;
        /// <summary>
        /// Stays at (0,0), the cell where the path starts; branch code refuses to start a branch
        /// from this cell or mEndCell.
        /// </summary>
        private Point mEntranceCell = new Point(0, 0);
        /// <summary>
        /// Set to the cell of the primary item room when the main path finishes.
        /// </summary>
        private Point mEndCell = new Point(0, 0);
        private List<THSecretWorldRoom> mRooms = new List<THSecretWorldRoom>();
        /// <summary>
        /// Filled by AddRoom at creation time; the branch generators pick their source rooms from
        /// the CORRIDOR and SHAFT lists.
        /// </summary>
        private Dictionary<THSecretWorldRoomType, List<THSecretWorldRoom>> mRoomsByType = new Dictionary<THSecretWorldRoomType, List<THSecretWorldRoom>>();
        /// <summary>
        /// Copied from the entrance's "Animation" property onto every interior door.
        /// </summary>
        private string mDoorAnimation;
        private List<THMapObject> mDoorObjects = null;
        /// <summary>
        /// The first door AddDoor creates; it leads back to mEntrance rather than to another room.
        /// </summary>
        private THMapObject mExitObject = null;
        THFastRandom mRandom = null;

        /// <summary>
        /// Only stores references; nothing is generated until Generate is called.
        /// </summary>
        public THSecretWorldMapGenerator(THSecretArea secretArea, THSecretWorldData secretWorldData, THMapObject entrance, string entranceRoom)
        {
            mSecretArea = secretArea;
            mParentArea = secretArea.GetParentArea();
            mSecretWorldData = secretWorldData;
            mEntranceRoom = entranceRoom;
            mEntrance = entrance;
        }

        /// <summary>
        /// The order of passes matters: branches are added first, RemoveDeadEndRooms then deletes
        /// those that gained neither an item nor a second connection, and PruneOvergrownRooms trims
        /// cells last.
        /// </summary>
        internal void Generate(int seed)
        {
            // Every random choice below draws from this one generator in sequence, so adding or
            // reordering a draw changes all later choices for the same seed.
            mRandom = new THFastRandom(seed);
            mDoorObjects = new List<THMapObject>();
            mEntranceCell = new Point(0, 0);
            mDoorAnimation = mEntrance.GetProperty("Animation");

            // The row count is fixed up front; GenerateShaft stops the path once mMapRows holds
            // this many rows.
            mNumRows = mRandom.Next(mSecretWorldData.mMinRows, mSecretWorldData.mMaxRows);
            THDebug.Print("WORLDGEN: Generating Secret World " + mSecretArea.GetName() + ", " + mNumRows + " rows");

            Point fromEntrance = new Point();
            // With the entrance on the parent's right wall the path runs rightward (X = 1),
            // otherwise leftward; the first door then lands on the opposite wall of the first
            // cell.
            if (mEntrance.GetProperty("Wall") == "Right")
                fromEntrance.X = 1;
            else
                fromEntrance.X = -1;
            // The vertical sign decides whether each new row is placed below (1) or above (-1) the
            // previous one, for the whole path.
            if (mRandom.NextDouble() < 0.5)
                fromEntrance.Y = -1;
            else
                fromEntrance.Y = 1;

            Point currentPosition = mEntranceCell;
            // The row is anchored at the entrance cell (0,0) and grows away from it horizontally.
            THMapRow row = CreateRow(currentPosition, fromEntrance);
            // Slides the first row vertically so the entrance cell lands at a random height inside
            // it. Example going down with Height 3 and offset 1: Y becomes -1, so the row covers
            // -1..1 and still holds 0. Going up with the same numbers: Y becomes 1-(3-1) = -1,
            // again covering -1..1.
            if (fromEntrance.Y > 0)
            {
                int randomOffset = mRandom.Next(0, row.mBounds.Height);
                currentPosition.Y = currentPosition.Y - randomOffset;
                row.mBounds.Y = currentPosition.Y;
            }
            else
            {
                int randomOffset = mRandom.Next(0, row.mBounds.Height);
                currentPosition.Y = currentPosition.Y + randomOffset;
                row.mBounds.Y = currentPosition.Y - (row.mBounds.Height - 1);
            }
            THDebug.Print("WORLDGEN: \tAdjusted first row to " + row.mBounds);
            bool generateShaft;
            // Picks whether the path opens with a shaft or a corridor; PopulateRow then
            // alternates.
            if (mRandom.NextDouble() < 0.5)
                generateShaft = true;
            else
                generateShaft = false;
            // Despite its name this local is passed as PopulateRow's currentPos, so it holds the
            // current cell; fromEntrance is passed as the direction.
            Point rowDirection = mEntranceCell;
            int rowNum = 0;
            THSecretWorldRoom previousRoom = null;
            // Each row is added to mMapRows before it is populated, so mMapRows.Count includes the
            // row being built. PopulateRow returns null only after the last row's final shaft
            // became the item cell.
            do
            {
                mMapRows.Add(row);
                row = PopulateRow(row, rowNum, ref rowDirection, ref fromEntrance, ref generateShaft, ref previousRoom);
                rowNum++;
            } while (row != null);

            GenerateAdditionalRooms();

            RemoveDeadEndRooms();

            PruneOvergrownRooms();

            // Requires at least one room; the union of every room's pixel rectangle becomes the
            // world's pixel bounds.
            mPixelBounds = mRooms[0].mPixelBounds;
            for (int i = 1; i < mRooms.Count; i++)
            {
                mPixelBounds = Rectangle.Union(mPixelBounds, mRooms[i].mPixelBounds);
            }
            // Completes the two-way link: the exit already names the entrance, and now the
            // entrance names the exit and the first room.
            mEntrance.SetProperty("DestinationDoor", mExitObject.mName);
            mEntrance.SetProperty("DestinationRoom", mRooms[0].mName);
        }

        public Rectangle GetPixelBounds()
        {
            return mPixelBounds;
        }

        public List<THSecretWorldRoom> GetRooms()
        {
            return mRooms;
        }

        public List<THMapObject> GetDoorObjects()
        {
            return mDoorObjects;
        }

        public THMapObject GetExitObject()
        {
            return mExitObject;
        }

        /// <summary>
        /// Translates pixel positions only; cell bounds stay in their own grid.
        /// </summary>
        internal void ShiftWorld(Point offset)
        {
            mPixelBounds.Offset(offset);
            foreach (THSecretWorldRoom room in mRooms)
                room.mPixelBounds.Offset(offset);

            foreach (THMapObject object1 in mDoorObjects)
            {
                object1.mObjectData.mXPixels += offset.X;
                object1.mObjectData.mYPixels += offset.Y;
            }

            mExitObject.mObjectData.mXPixels += offset.X;
            mExitObject.mObjectData.mYPixels += offset.Y;
        }

        /// <summary>
        /// Anchors the corner cell at the near end of the row for the given direction. Example with
        /// corner X = 5, Width 4 and X direction -1: X = 5 - 3 = 2, so the row covers cells 2..5
        /// and the corner is its last cell.
        /// </summary>
        private THMapRow CreateRow(Point cornerPoint, Point rowDirection)
        {
            Rectangle bounds = new Rectangle();

            bounds.Width = mRandom.Next(mSecretWorldData.mMinRowLength, mSecretWorldData.mMaxRowLength + 1);
            bounds.Height = mRandom.Next(mSecretWorldData.mMinRowHeight, mSecretWorldData.mMaxRowHeight + 1);

            if (rowDirection.X > 0)
                bounds.X = cornerPoint.X;
            else
                bounds.X = cornerPoint.X - (bounds.Width - 1);

            if (rowDirection.Y > 0)
                bounds.Y = cornerPoint.Y;
            else
                bounds.Y = cornerPoint.Y - (bounds.Height - 1);

            THDebug.Print("WORLDGEN: \tCreated new map row " + mMapRows.Count + ": " + bounds);
            return new THMapRow() { mBounds = bounds };
        }

        /// <summary>
        /// Alternates shafts and corridors until a shaft reports that the row has ended. Returns
        /// the row that shaft created, or null when the path is complete.
        /// </summary>
        private THMapRow PopulateRow(THMapRow currentRow, int rowNum, ref Point currentPos, ref Point rowDirection, ref bool generateShaft, ref THSecretWorldRoom previousRoom)
        {
            THDebug.Print("WORLDGEN: \tPopulating row: " + rowNum);
            bool nextRow = false;
            THMapRow generatedRow = null;
            while (nextRow == false)
            {
                if (generateShaft)
                {
                    nextRow = GenerateShaft(currentRow, ref currentPos, ref rowDirection, ref generatedRow, ref previousRoom);
                }
                else
                {
                    GenerateCorridor(currentRow, ref currentPos, ref rowDirection, ref previousRoom);
                }
                // The flag also flips after the closing shaft, so the next row always starts with
                // a corridor.
                generateShaft = !generateShaft;
            }

            return generatedRow;
        }

        /// <summary>
        /// Builds a horizontal run starting at currentPos and heading along rowDirection.X, links
        /// it to the previous room, then moves currentPos one cell past its far end.
        /// </summary>
        private void GenerateCorridor(THMapRow row, ref Point currentPos, ref Point rowDirection, ref THSecretWorldRoom previousRoom)
        {
            THDebug.Print("WORLDGEN: \t\tGenerating corridor.");
            int hallLength = mRandom.Next(mSecretWorldData.mMinCorridorLength, mSecretWorldData.mMaxCorridorLength + 1);
            Point newPos = currentPos;
            // Example: currentPos.X = 2, length 3, direction -1 gives newPos.X = 0; AddRoom orders
            // the endpoints so the corridor covers 0..2.
            newPos.X += (hallLength - 1) * rowDirection.X;

            THSecretWorldRoom corridor = AddRoom(currentPos, newPos, THSecretWorldRoomType.CORRIDOR);
            // Only the very first room has no previous room; its door call below becomes the exit
            // object.
            if (previousRoom != null)
            {
                corridor.mPreviousRoom = previousRoom;
                corridor.mConnectingRooms.Add(previousRoom);

                previousRoom.mNextRoom = corridor;
                previousRoom.mConnectingRooms.Add(corridor);
            }
            previousRoom = corridor;
            // The door goes on the wall facing back along the path, toward the room just built.
            if (rowDirection.X > 0)
            {
                AddDoor(corridor, currentPos, THCollisionDirs.Left);
            }
            else
            {
                AddDoor(corridor, currentPos, THCollisionDirs.Right);
            }
            
            // Continues one cell beyond the corridor, e.g. from X = 0 to X = -1 in the example
            // above.
            currentPos = newPos;
            currentPos.X += rowDirection.X;
        }

        /// <summary>
        /// Builds a vertical run at currentPos. Mid-row it moves up or down inside the row; at the
        /// row's far edge it bridges into a newly created next row and reverses direction. Returns
        /// true when the row has ended.
        /// </summary>
        private bool GenerateShaft(THMapRow row, ref Point currentPos, ref Point rowDirection, ref THMapRow nextRow, ref THSecretWorldRoom previousRoom)
        {
            THDebug.Print("WORLDGEN: \t\tGenerating shaft.");
            // Number of cells the shaft could extend above and below currentPos without leaving
            // the row.
            int maxUp = currentPos.Y - row.mBounds.Y;
            int maxDown = row.mBounds.Bottom - 1 - currentPos.Y;

            Point newPos = currentPos;
            bool lastShaft = false;
            bool createSingle = false;

            // The path has reached or passed the row's far edge, so the row is widened to include
            // currentPos and this shaft closes the row. Example: Right = 6 and currentPos.X = 7
            // gives dist 2, so the row grows by two cells.
            if (rowDirection.X > 0 && currentPos.X >= row.mBounds.Right - 1)
            {
                int dist = currentPos.X - (row.mBounds.Right - 1);
                row.mBounds.Width = row.mBounds.Width + dist;
                THDebug.Print("WORLDGEN: \t\t\tLast shaft of row.  New rowbounds: " + row.mBounds);
                lastShaft = true;
            }
            else if (rowDirection.X < 0 && currentPos.X <= row.mBounds.X)
            {
                // Mirror case for leftward rows: X moves left by dist and Width grows by the same
                // amount, keeping the right edge fixed.
                int dist = row.mBounds.X - currentPos.X;
                row.mBounds.X = row.mBounds.X - dist;
                row.mBounds.Width = row.mBounds.Width + dist;
                THDebug.Print("WORLDGEN: \t\t\tLast shaft of row.  New rowbounds: " + row.mBounds);
                lastShaft = true;
            }

            Point newRowDirection = rowDirection;
            if (lastShaft)
            {
                // When the target row count is reached, the shaft stays a single cell and becomes
                // the path's end.
                if (mMapRows.Count >= mNumRows)
                {
                    THDebug.Print("WORLDGEN: \t\t\tLast row; creating single instead of shaft.");
                    createSingle = true;
                }
                else
                {
                    // The next row runs back the other way and sits directly beyond this row on
                    // the side given by rowDirection.Y.
                    newRowDirection.X = -rowDirection.X;
                    Point nextRowStartPoint = currentPos;
                    if (rowDirection.Y > 0)
                        nextRowStartPoint.Y = row.mBounds.Bottom;
                    else
                        nextRowStartPoint.Y = row.mBounds.Y - 1;
                    nextRow = CreateRow(nextRowStartPoint, newRowDirection);
                    // The shaft end moves a random amount in the row direction and is clamped into
                    // the new row, so the shaft always reaches at least its first cell. Example
                    // going down: row Bottom 3 puts the next row at Y = 3; from Y = 1 with yDiff
                    // 0, the clamp lifts newPos.Y to 3.
                    int yDiff = mRandom.Next(0, mSecretWorldData.mMaxRowHeight);
                    yDiff *= rowDirection.Y;
                    newPos.Y = newPos.Y + yDiff;
                    if (newPos.Y < nextRow.mBounds.Y)
                        newPos.Y = nextRow.mBounds.Y;
                    else if (newPos.Y >= nextRow.mBounds.Bottom)
                        newPos.Y = nextRow.mBounds.Bottom - 1;
                    newPos.Y = (int) MathHelper.Clamp(newPos.Y, nextRow.mBounds.Y, nextRow.mBounds.Bottom - 1);
                }
            }
            else
            {
                // A one-cell-high row leaves both limits at zero, and the shaft stays a single
                // cell.
                if (maxUp + maxDown > 0)
                {
                    // The draw over maxUp + maxDown weights the choice of direction by the cells
                    // available each way before picking a length.
                    int rand = mRandom.Next(0, maxUp + maxDown);
                    int newPosDif = 0;
                    if (rand < maxUp)
                        newPosDif = -mRandom.Next(1, maxUp + 1);
                    else
                        newPosDif = mRandom.Next(1, maxDown + 1);
                    newPos.Y = newPos.Y + newPosDif;
                }
            }

            THSecretWorldRoom shaft = AddRoom(currentPos, newPos, THSecretWorldRoomType.SHAFT);
            if (previousRoom != null)
            {
                shaft.mPreviousRoom = previousRoom;
                shaft.mConnectingRooms.Add(previousRoom);

                previousRoom.mNextRoom = shaft;
                previousRoom.mConnectingRooms.Add(shaft);
            }
            previousRoom = shaft;

            // The closing single cell becomes the primary item room, and its cell is recorded so
            // branches avoid starting from it.
            if (createSingle)
            {
                mEndCell = newPos;
                shaft.mType = THSecretWorldRoomType.PRIMARYITEM;
                shaft.AddItem("PrimaryItem", 0);
            }
            // Uses the incoming direction, so the door faces the room that led here even when the
            // direction is about to flip.
            if (rowDirection.X > 0)
            {
                AddDoor(shaft, currentPos, THCollisionDirs.Left);
            }
            else
            {
                AddDoor(shaft, currentPos, THCollisionDirs.Right);
            }

            // The next piece starts beside the shaft's end, one step along the new horizontal
            // direction.
            rowDirection = newRowDirection;
            currentPos = newPos;
            currentPos.X += rowDirection.X;

            return lastShaft;
        }

        /// <summary>
        /// Grows a vertical branch off a random corridor. It first finds a start cell with two free
        /// cells above or below, then extends as far as a random length allows before hitting a
        /// room, and finally may link the far end to a neighbour.
        /// </summary>
        internal void GenerateAdditionalShaft()
        {
            THDebug.Print("WORLDGEN: \t\tStarting additional shaft.");

            Point shaftPoint1 = new Point();
            Point shaftPoint2 = new Point();
            Point shaftPoint3 = new Point();
            int yDirection = 0;
            THSecretWorldRoom sourceRoom = null;
            // At least one corridor must exist, because the dictionary indexer throws
            // KeyNotFoundException for a missing key.
            List<THSecretWorldRoom> sourceRooms = mRoomsByType[THSecretWorldRoomType.CORRIDOR];
            int numRoomPickingTries = 10;
            bool roomOverlap = false;

            do
            {
                int index = mRandom.Next(sourceRooms.Count);
                sourceRoom = sourceRooms[index];
                if (mRandom.NextDouble() < 0.5)
                    yDirection = -1;
                else
                    yDirection = 1;

                // Corridor length in cells; the branch leaves from a random cell along it.
                int maxWidth = (sourceRoom.mPoint2.X + 1) - sourceRoom.mPoint1.X;
                int randomOffset = mRandom.Next(maxWidth);
                shaftPoint1 = sourceRoom.mPoint1;
                shaftPoint1.X = shaftPoint1.X + randomOffset;

                // A rejected pick still uses a try, because continue in a do-while jumps to the
                // loop condition.
                if (shaftPoint1 == mEntranceCell || shaftPoint1 == mEndCell)
                {
                    THDebug.Print("WORLDGEN: \t\t\tPicked the entrance or end point; trying again.");
                    roomOverlap = true;
                    continue;
                }

                // The two cells beside the chosen cell must be free, which guarantees the later
                // length search can always settle on a span of at least two cells.
                shaftPoint2 = shaftPoint1;
                shaftPoint2.Y = shaftPoint2.Y + yDirection;
                shaftPoint3 = shaftPoint2;
                shaftPoint3.Y = shaftPoint3.Y + yDirection;

                Rectangle shaftBounds = ConvertEndpointsToCellBounds(shaftPoint2, shaftPoint3);

                roomOverlap = false;
                foreach (THSecretWorldRoom room in mRooms)
                {
                    if (shaftBounds.Intersects(room.mCellBounds))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tProposed shaft " + shaftPoint2 + " to " + shaftPoint3 + " intersects with room " + room.mName + ", trying again.");
                        roomOverlap = true;
                        break;
                    }
                }
            } while (roomOverlap && --numRoomPickingTries >= 0);

            // From 10, the pre-decrement allows eleven picks before the counter reaches -1 and
            // this gives up.
            if (roomOverlap == true && numRoomPickingTries <= 0)
            {
                THDebug.Print("WORLDGEN: \t\t\tUnable to find start point after 10 tries.  Giving up on additional shafts.");
                return;
            }

            // Restarts the span at shaftPoint2 and searches lengths downward from a random start.
            shaftPoint3 = shaftPoint2;
            // Upper bound for the random branch length, taken from the minimum row height plus the
            // minimum row length.
            int maxLength = mSecretWorldData.mMinRowHeight + mSecretWorldData.mMinRowLength;
            int randomLength = mRandom.Next(1, maxLength);
            // Shortens one cell at a time; at randomLength 1 the span equals the two cells already
            // found free, so the loop ends there at the latest. Example: from Y = 3 going down
            // with length 4, it tries 3..7, then 3..6, and so on.
            do
            {
                shaftPoint3.Y = shaftPoint2.Y + (randomLength * yDirection);
                Rectangle shaftBounds = ConvertEndpointsToCellBounds(shaftPoint2, shaftPoint3);
                roomOverlap = false;
                foreach (THSecretWorldRoom room in mRooms)
                {
                    if (shaftBounds.Intersects(room.mCellBounds))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tNew shaft bounds " + shaftPoint2 + " to " + shaftPoint3 + " intersects with room " + room.mName + ", shortening by 1.");
                        randomLength--;
                        roomOverlap = true;
                        break;
                    }
                }
            } while (roomOverlap == true);
            // The branch records its source as previous room but leaves the source's mNextRoom
            // untouched, so the main chain is unchanged.
            THSecretWorldRoom shaft = AddRoom(shaftPoint2, shaftPoint3, THSecretWorldRoomType.SHAFT);
            shaft.mPreviousRoom = sourceRoom;
            shaft.mConnectingRooms.Add(sourceRoom);
            sourceRoom.mConnectingRooms.Add(shaft);
            // Moves the branch from the end of mRooms to just after its source; the index-based
            // searches in GenerateAdditionalItemRoom depend on this order, and index 0 never
            // changes.
            int sourceRoomIndex = mRooms.IndexOf(sourceRoom);
            mRooms.Remove(shaft);
            mRooms.Insert(sourceRoomIndex + 1, shaft);

            // A downward branch has its source above, so the door goes on the top wall of the
            // first cell, and the reverse for upward branches.
            if (yDirection > 0)
                AddDoor(shaft, shaftPoint2, THCollisionDirs.Top);
            else
                AddDoor(shaft, shaftPoint2, THCollisionDirs.Bottom);

            // Only the far end is tested for neighbours to link to.
            AttemptToConnectAdjacentRooms(shaft, shaftPoint3);
        }

        /// <summary>
        /// Horizontal counterpart of GenerateAdditionalShaft: branches sideways off a random shaft,
        /// using the same eleven-pick search and shrinking length loop.
        /// </summary>
        internal void GenerateAdditionalCorridor()
        {
            THDebug.Print("WORLDGEN: \t\tStarting additional corridor.");

            Point corridorPoint1 = new Point();
            Point corridorPoint2 = new Point();
            Point corridorPoint3 = new Point();
            int xDirection = 0;
            THSecretWorldRoom sourceRoom = null;
            // At least one shaft must exist, or the dictionary lookup throws.
            List<THSecretWorldRoom> sourceRooms = mRoomsByType[THSecretWorldRoomType.SHAFT];
            int numRoomPickingTries = 10;
            bool roomOverlap = false;

            do
            {
                int index = mRandom.Next(sourceRooms.Count);
                sourceRoom = sourceRooms[index];
                if (mRandom.NextDouble() < 0.5)
                    xDirection = -1;
                else
                    xDirection = 1;

                // Shaft height in cells; the branch leaves from a random cell along it.
                int maxHeight = (sourceRoom.mPoint2.Y + 1) - sourceRoom.mPoint1.Y;
                int randomOffset = mRandom.Next(maxHeight);
                corridorPoint1 = sourceRoom.mPoint1;
                corridorPoint1.Y = corridorPoint1.Y + randomOffset;

                if (corridorPoint1 == mEntranceCell || corridorPoint1 == mEndCell)
                {
                    roomOverlap = true;
                    THDebug.Print("WORLDGEN: \t\t\tPicked the entrance point; trying again.");
                    continue;
                }

                corridorPoint2 = corridorPoint1;
                corridorPoint2.X = corridorPoint2.X + xDirection;
                corridorPoint3 = corridorPoint2;
                corridorPoint3.X = corridorPoint3.X + xDirection;

                Rectangle corridorBounds = ConvertEndpointsToCellBounds(corridorPoint2, corridorPoint3);

                roomOverlap = false;
                foreach (THSecretWorldRoom room in mRooms)
                {
                    if (corridorBounds.Intersects(room.mCellBounds))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tProposed corridor " + corridorPoint2 + " to " + corridorPoint3 + " intersects with room " + room.mName + ", trying again.");
                        roomOverlap = true;
                        break;
                    }
                }

            } while (roomOverlap == true && --numRoomPickingTries >= 0);

            // Same give-up rule as the shaft branch: eleven rejected picks end the attempt.
            if (roomOverlap == true && numRoomPickingTries <= 0)
            {
                THDebug.Print("WORLDGEN: \t\t\tUnable to find start point after 10 tries.  Giving up on additional corridors.");
                return;
            }

            corridorPoint3 = corridorPoint2;
            // Random start length below mMaxCorridorLength; like the shaft search, it can shrink
            // back to the two cells already known to be free.
            int randomLength = mRandom.Next(1, mSecretWorldData.mMaxCorridorLength);
            do
            {
                corridorPoint3.X = corridorPoint2.X + (randomLength * xDirection);
                Rectangle corridorBounds = ConvertEndpointsToCellBounds(corridorPoint2, corridorPoint3);
                roomOverlap = false;
                foreach (THSecretWorldRoom room in mRooms)
                {
                    if (corridorBounds.Intersects(room.mCellBounds))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tNew corridor bounds " + corridorPoint2 + " to " + corridorPoint3 + " intersects with room " + room.mName + ", shortening by 1.");
                        randomLength--;
                        roomOverlap = true;
                        break;
                    }
                }
            } while (roomOverlap == true);
            THSecretWorldRoom corridor = AddRoom(corridorPoint2, corridorPoint3, THSecretWorldRoomType.CORRIDOR);
            corridor.mPreviousRoom = sourceRoom;
            corridor.mConnectingRooms.Add(sourceRoom);
            sourceRoom.mConnectingRooms.Add(corridor);
            // Placed right after its source in mRooms, like the other branches.
            int sourceRoomIndex = mRooms.IndexOf(sourceRoom);
            mRooms.Remove(corridor);
            mRooms.Insert(sourceRoomIndex + 1, corridor);

            // A rightward branch has its source on its left, so the door goes on its left wall.
            if (xDirection > 0)
                AddDoor(corridor, corridorPoint2, THCollisionDirs.Left);
            else
                AddDoor(corridor, corridorPoint2, THCollisionDirs.Right);

            AttemptToConnectAdjacentRooms(corridor, corridorPoint3);
        }

        /// <summary>
        /// Hangs one item room off a single-connection room, falling back to any non-item room; if
        /// no free cell lies beyond the chosen room, the item goes into that room instead.
        /// </summary>
        internal void GenerateAdditionalItemRoom(string itemPool)
        {
            THDebug.Print("WORLDGEN: \t\tStarting additional item room.");
            THSecretWorldRoom dangler = null;
            // First, try to find a dead end to put the item room on; this is preferred
            // but we don't want to exclude random rooms entirely because we want the items
            // to extend the path so that the player can't stop right before reaching the item.
            // Search the second half of the list of rooms first
            int firstHalfRoomIndex = mRooms.Count / 2;
            for (int i = firstHalfRoomIndex; i < mRooms.Count; i++)
            {
                THSecretWorldRoom sourceRoom = mRooms[i];
                if (sourceRoom.mType != THSecretWorldRoomType.PRIMARYITEM && sourceRoom.mConnectingRooms.Count == 1)
                {
                    dangler = sourceRoom;
                    THDebug.Print("WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + dangler.mName);
                    break;
                }
            }
            if (dangler == null)
            {
                THDebug.Print("WORLDGEN: \t\t\tUnable to find dead end in second half of rooms.  Trying first half.");
                
                // Searches downward from the middle and stops at index 1, so the first path room
                // is never chosen here.
                for (int i = firstHalfRoomIndex - 1; i >= 1; i--)
                {
                    THSecretWorldRoom sourceRoom = mRooms[i];
                    if (sourceRoom.mType != THSecretWorldRoomType.PRIMARYITEM && sourceRoom.mConnectingRooms.Count == 1)
                    {
                        dangler = sourceRoom;
                        THDebug.Print("WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + dangler.mName);
                        break;
                    }
                }
            }
            // Last resort ignores connection count and takes the first non-item room from the
            // middle on. Example with 9 rooms: the searches cover 4..8, then 3..1, then 4..8
            // again.
            if (dangler == null)
            {
                THDebug.Print("WORLDGEN: \t\t\tUnable to find dead end in any room.  Picking the closest-to-middle room.");
                for (int i = firstHalfRoomIndex; i < mRooms.Count; i++)
                {
                    THSecretWorldRoom sourceRoom = mRooms[i];
                    if (sourceRoom.mType != THSecretWorldRoomType.PRIMARYITEM)
                    {
                        dangler = sourceRoom;
                        THDebug.Print("WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + dangler.mName);
                        break;
                    }
                }
            }
            if (dangler == null)
            {
                THDebug.Print("WORLDGEN: \t\t\tUnable to find a room (maybe there aren't enough rooms to pick from?).  Giving up.");
                return;
            }

            Point shaftEndPoint1 = new Point();
            Point shaftEndPoint2 = new Point();
            // The endpoint farther from the centre of the previous room's cell bounds is treated
            // as the far end, so the item room extends the branch away from where it came from.
            Point startPoint = dangler.mPreviousRoom.mCellBounds.Center;
            Vector2 vector1 = new Vector2(dangler.mPoint1.X - startPoint.X, dangler.mPoint1.Y - startPoint.Y);
            Vector2 vector2 = new Vector2(dangler.mPoint2.X - startPoint.X, dangler.mPoint2.Y - startPoint.Y);
            if (vector1.LengthSquared() > vector2.LengthSquared())
            {
                shaftEndPoint1 = dangler.mPoint1;
                shaftEndPoint2 = dangler.mPoint2;
            }
            else
            {
                shaftEndPoint1 = dangler.mPoint2;
                shaftEndPoint2 = dangler.mPoint1;
            }

            int xDirection = 0;
            Point itemRoomPoint = shaftEndPoint1;
            // For a corridor, the only candidate is the single cell just past the far end, in the
            // direction pointing away from the near end.
            if (dangler.mType == THSecretWorldRoomType.CORRIDOR)
            {
                if (shaftEndPoint1.X < shaftEndPoint2.X)
                    xDirection = -1;
                else
                    xDirection = 1;
                itemRoomPoint.X = itemRoomPoint.X + xDirection;

                foreach (THSecretWorldRoom room in mRooms)
                {
                    if (room.mCellBounds.Contains(itemRoomPoint))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tProposed item room at " + itemRoomPoint + "intersects with room " + room.mName + ".  Making sourceRoom " + dangler.mName + " into the item room instead.");
                        // The offset is the far end's position counted from the corridor's first
                        // cell.
                        dangler.AddItem(itemPool, shaftEndPoint1.X - dangler.mPoint1.X);
                        return;
                    }
                }
            }
            else
            {
                // For a shaft, the item room goes beside the shaft on a random side, starting
                // level with the far end.
                bool roomOverlap = false;
                if (mRandom.NextDouble() < 0.5)
                    xDirection = -1;
                else
                    xDirection = 1;
                // yPos starts at the far end and steps toward the near end whenever both sides are
                // blocked.
                int yPos = shaftEndPoint1.Y;
                int yDirection = 0;
                if (shaftEndPoint1.Y > shaftEndPoint2.Y)
                    yDirection = -1;
                else
                    yDirection = 1;
                // Each pass tries one side and then the other at the same height before moving
                // along the shaft.
                do
                {
                    itemRoomPoint.X = shaftEndPoint1.X + xDirection;
                    itemRoomPoint.Y = yPos;
                    roomOverlap = false;
                    foreach (THSecretWorldRoom room in mRooms)
                    {
                        if (room.mCellBounds.Contains(itemRoomPoint))
                            roomOverlap = true;
                    }
                    if (roomOverlap)
                    {
                        xDirection = -xDirection;
                        itemRoomPoint.X = shaftEndPoint1.X + xDirection;
                        roomOverlap = false;
                        foreach (THSecretWorldRoom room in mRooms)
                        {
                            if (room.mCellBounds.Contains(itemRoomPoint))
                                roomOverlap = true;
                        }
                    }
                    if (roomOverlap)
                    {
                        THDebug.Print("WORLDGEN: \t\t\tBlocked trying to add item room at y = " + itemRoomPoint.Y + "; moving along shaft.");
                        yPos += yDirection;
                    }
                } while (roomOverlap && yPos >= shaftEndPoint2.Y && yPos <= shaftEndPoint1.Y);

                // Still blocked means no free side cell was found, so the item goes into the shaft
                // itself at the far end's offset.
                if (roomOverlap)
                {
                    THDebug.Print("WORLDGEN: \t\t\tNo room for proposed item room on shaft " + dangler.mName + ";  placing item directly into room room instead.");
                    dangler.AddItem(itemPool, shaftEndPoint1.Y - dangler.mPoint1.Y);
                    return;
                }
            }

            THDebug.Print("WORLDGEN: \t\t\tFound place for additional item room at " + itemRoomPoint);
            // The new single cell uses the PRIMARYITEM type, which keeps later dangler searches
            // and adjacency links from using it.
            THSecretWorldRoom itemRoom = AddRoom(itemRoomPoint, itemRoomPoint, THSecretWorldRoomType.PRIMARYITEM);
            itemRoom.mPreviousRoom = dangler;
            itemRoom.mConnectingRooms.Add(dangler);
            dangler.mConnectingRooms.Add(itemRoom);
            // Inserted right after its source so the room order stays grouped by branch.
            int sourceRoomIndex = mRooms.IndexOf(dangler);
            mRooms.Remove(itemRoom);
            mRooms.Insert(sourceRoomIndex + 1, itemRoom);

            itemRoom.AddItem(itemPool, 0);

            // xDirection points from the source toward the item room, so a positive value puts the
            // door on the item room's left wall.
            if (xDirection > 0)
                AddDoor(itemRoom, itemRoomPoint, THCollisionDirs.Left);
            else
                AddDoor(itemRoom, itemRoomPoint, THCollisionDirs.Right);
        }

        /// <summary>
        /// Alternates shaft and corridor branches from a random first choice; a branch attempt that
        /// gives up still counts toward the total.
        /// </summary>
        internal void GenerateAdditionalRooms() 
        {
            THDebug.Print("WORLDGEN: \tAdding additional rooms.");
            int numAdditionalRooms = mRandom.Next(mSecretWorldData.mMinAdditionalRooms, mSecretWorldData.mMaxAdditionalRooms + 1);

            THDebug.Print("WORLDGEN: \t\tGenerating a total of " + numAdditionalRooms + " additional rooms.");

            bool generateShaft;
            if (mRandom.NextDouble() <= 0.5)
                generateShaft = true;
            else
                generateShaft = false;
            
            while (numAdditionalRooms > 0)
            {
                numAdditionalRooms--;
                if (generateShaft)
                    GenerateAdditionalShaft();
                else
                    GenerateAdditionalCorridor();
                
                generateShaft = !generateShaft;
            }

            // Always finish off with an additional item room
            GenerateAdditionalItemRoom("SecondaryItem");
        }

        /// <summary>
        /// With probability mConnectAdjacentRoomsChance, tries random neighbours of point until one
        /// door is added. Item rooms and rooms already connected to sourceRoom are dropped from the
        /// candidates.
        /// </summary>
        internal void AttemptToConnectAdjacentRooms(THSecretWorldRoom sourceRoom, Point point) 
        {
            if (mRandom.NextDouble() <= mSecretWorldData.mConnectAdjacentRoomsChance)
            {
                var adjacentRooms = new List<THSecretWorldRoom>();
                // A false result means no other room touches the four cells around point.
                if (CollectAdjacentRooms(sourceRoom, point, adjacentRooms))
                {
                    bool areaConnected = false;
                    while (areaConnected == false && adjacentRooms.Count > 0)
                    {
                        int index = mRandom.Next(adjacentRooms.Count);
                        THSecretWorldRoom roomToConnectTo = adjacentRooms[index];
                        // Item rooms are left with their single door.
                        if (roomToConnectTo.mType == THSecretWorldRoomType.PRIMARYITEM)
                        {
                            adjacentRooms.Remove(roomToConnectTo);
                            continue;
                        }
                        // Skipping existing connections avoids a second door between the same two
                        // rooms.
                        if (roomToConnectTo.mConnectingRooms.Contains(sourceRoom))
                        {
                            adjacentRooms.Remove(roomToConnectTo);
                            continue;
                        }
                        else
                        {
                            bool doorAdded = false;
                            THDebug.Print("WORLDGEN: \t\t\tConnecting " + sourceRoom.mName + " to " + roomToConnectTo.mName);
                            // The wall is chosen from how the two rooms' cell bounds sit relative
                            // to each other; if none of the four tests match, no door is made and
                            // the candidate is dropped.
                            if (roomToConnectTo.mCellBounds.Top >= sourceRoom.mCellBounds.Bottom)
                                doorAdded = AddDoor(sourceRoom, point, THCollisionDirs.Bottom);
                            else if (roomToConnectTo.mCellBounds.Bottom <= sourceRoom.mCellBounds.Top)
                                doorAdded = AddDoor(sourceRoom, point, THCollisionDirs.Top);
                            else if (roomToConnectTo.mCellBounds.Left >= sourceRoom.mCellBounds.Right)
                                doorAdded = AddDoor(sourceRoom, point, THCollisionDirs.Right);
                            else if (roomToConnectTo.mCellBounds.Right <= sourceRoom.mCellBounds.Left)
                                doorAdded = AddDoor(sourceRoom, point, THCollisionDirs.Left);
                            // Connections are recorded on both sides only after the door has been
                            // accepted by both rooms.
                            if (doorAdded)
                            {
                                roomToConnectTo.mConnectingRooms.Add(sourceRoom);
                                sourceRoom.mConnectingRooms.Add(roomToConnectTo);
                            }
                            else
                            {
                                adjacentRooms.Remove(roomToConnectTo);
                                continue;
                            }
                            areaConnected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first room in list order whose cell bounds contain the cell, or null when
        /// none does.
        /// </summary>
        private THSecretWorldRoom GetRoomContainingCell(Point cell)
        {
            foreach (THSecretWorldRoom room in mRooms)
                if (room.mCellBounds.Contains(cell))
                    return room;

            return null;
        }

        /// <summary>
        /// For each of the room's doors, the first connected room that also holds that door loses
        /// it and its link back; the door also leaves mDoorObjects.
        /// </summary>
        internal void RemoveRoom(THSecretWorldRoom room)
        {
            THDebug.Print("WORLDGEN: \t\tRemoving room " + room.mName);
            foreach (THSecretDoorInfo door in room.mDoors)
            {
                // Only the first room that accepts the removal is updated, since each door joins
                // exactly two rooms.
                foreach (THSecretWorldRoom connectingRoom in room.mConnectingRooms)
                {
                    if (connectingRoom.RemoveDoor(door.mDoorObject))
                    {
                        THDebug.Print("WORLDGEN: \t\t\tRemoving connecting door " + door.mDoorObject.mName + " going to room " + connectingRoom.mName);
                        if (connectingRoom.mConnectingRooms.Contains(room))
                        {
                            connectingRoom.mConnectingRooms.Remove(room);
                        }
                        break;
                    }
                }
                THDebug.Print("WORLDGEN: \t\t\tRemoving door " + door.mDoorObject.mName + " from the global list of doors.");
                mDoorObjects.Remove(door.mDoorObject);
            }

            mRooms.Remove(room);
        }

        /// <summary>
        /// Repeats because removing a dead end can leave its only neighbour with one connection and
        /// no items.
        /// </summary>
        internal void RemoveDeadEndRooms()
        {
            THDebug.Print("WORLDGEN: \tRemoving dead end rooms.");
            List<THSecretWorldRoom> danglers = CollectDeadEndRooms();
            do
            {
                foreach (THSecretWorldRoom dangler in danglers)
                {
                    RemoveRoom(dangler);
                }
                danglers = CollectDeadEndRooms();
            } while (danglers.Count > 0);
            return;
        }

        /// <summary>
        /// Index 0 is skipped so the first path room, which holds the exit, is never removed. A
        /// room counts as a dead end with exactly one connection and mItemCount zero.
        /// </summary>
        public List<THSecretWorldRoom> CollectDeadEndRooms()
        {
            var rooms = new List<THSecretWorldRoom>();
            for (int i = 1; i < mRooms.Count; i++)
            {
                THSecretWorldRoom sourceRoom = mRooms[i];
                if (sourceRoom.mConnectingRooms.Count == 1 && sourceRoom.mItemCount == 0)
                {
                    rooms.Add(sourceRoom);
                }
            }
            return rooms;
        }

        /// <summary>
        /// Lists rooms whose first or last cell has no door walls and no item pool.
        /// </summary>
        public List<THSecretWorldRoom> CollectOvergrownRooms()
        {
            var rooms = new List<THSecretWorldRoom>();
            for (int i = 0; i < mRooms.Count; i++)
            {
                THSecretWorldRoom sourceRoom = mRooms[i];
                if (sourceRoom.mCells[0].mDoorWalls == 0 && sourceRoom.mCells[0].mItemPool == null)
                {
                    rooms.Add(sourceRoom);
                }
                else if (sourceRoom.mCells[sourceRoom.mCells.Length-1].mDoorWalls == 0 && sourceRoom.mCells[sourceRoom.mCells.Length - 1].mItemPool == null)
                {
                    rooms.Add(sourceRoom);
                }
            }
            return rooms;
        }

        /// <summary>
        /// Trims from both ends until an end cell has a door or an item; the length guard stops the
        /// loops once a room has no cells left.
        /// </summary>
        internal void PruneOvergrownRooms()
        {
            THDebug.Print("WORLDGEN: \tPruning overgrown rooms.");
            var rooms = CollectOvergrownRooms();
            foreach (THSecretWorldRoom room in rooms)
            {
                while (room.mCells.Length > 0 && room.mCells[0].mDoorWalls == 0 && room.mCells[0].mItemPool == null)
                {
                    room.DeleteFirstCell();
                }
                while (room.mCells.Length > 0 && room.mCells[room.mCells.Length - 1].mDoorWalls == 0 && room.mCells[room.mCells.Length - 1].mItemPool == null)
                {
                    room.DeleteLastCell();
                }
            }
        }

        /// <summary>
        /// Checks the four orthogonal neighbours of point and collects every other room covering
        /// any of them. Returns whether at least one was found.
        /// </summary>
        public bool CollectAdjacentRooms(THSecretWorldRoom sourceRoom, Point point, List<THSecretWorldRoom> outRooms)
        {
            bool result = false;

            Point point1;
            Point point2;
            Point point3;
            Point point4 = point;
            point3 = point;
            point2 = point;
            point1 = point;
            point1.X = point1.X - 1;
            point2.X = point2.X + 1;
            point3.Y = point3.Y - 1;
            point4.Y = point4.Y + 1;


            foreach (THSecretWorldRoom room in mRooms)
            {
                if (room != sourceRoom)
                {
                    if (room.mCellBounds.Contains(point1) || room.mCellBounds.Contains(point2) || room.mCellBounds.Contains(point3) || room.mCellBounds.Contains(point4))
                    {
                        result = true;
                        outRooms.Add(room);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Orders endpoints that share a row or column so the rectangle starts at the left or top
        /// one, with inclusive size. Example: (3,5) and (3,2) give X 3, Y 2, Width 1, Height 4.
        /// </summary>
        public static Rectangle ConvertEndpointsToCellBounds(Point point1, Point point2)
        {
            Point startPoint;
            Point endPoint;
            if (point2.X < point1.X)
            {
                startPoint = point1;
                point1 = point2;
                point2 = startPoint;
            }
            else if (point2.Y < point1.Y)
            {
                endPoint = point1;
                point1 = point2;
                point2 = endPoint;
            }
            Rectangle bounds = new Rectangle(point1.X, point1.Y, (point2.X - point1.X) + 1, (point2.Y - point1.Y) + 1);
            return bounds;
        }

        /// <summary>
        /// Example: cells (1,-2,2,1) give pixels (480,-544,960,272).
        /// </summary>
        public static Rectangle ConvertCellBoundsToPixelBounds(Rectangle cellBounds)
        {
            Rectangle rect = new Rectangle(cellBounds.X * SCREENDATA_WIDTH, cellBounds.Y * SCREENDATA_HEIGHT, cellBounds.Width * SCREENDATA_WIDTH, cellBounds.Height * SCREENDATA_HEIGHT);
            return rect;
        }

        /// <summary>
        /// Normalises endpoints the same way as ConvertEndpointsToCellBounds, names the room by the
        /// current room count and registers it in both collections.
        /// </summary>
        THSecretWorldRoom AddRoom(Point point1, Point point2, THSecretWorldRoomType roomType)
        {
            Point startPoint;
            Point endPoint;
            if (point2.X < point1.X)
            {
                startPoint = point1;
                point1 = point2;
                point2 = startPoint;
            }
            else if (point2.Y < point1.Y)
            {
                endPoint = point1;
                point1 = point2;
                point2 = endPoint;
            }
            THSecretWorldRoom newRoom = new THSecretWorldRoom();
            newRoom.mName = mSecretArea.GetName() + "Room" + mRooms.Count;
            newRoom.SetEndPoints(point1, point2);
            newRoom.mType = roomType;
            THDebug.Print("WORLDGEN: \t\t\tAdding " + newRoom.mName + " between " + newRoom.mPoint1.X + "," + newRoom.mPoint1.Y + " and " + newRoom.mPoint2.X + "," + newRoom.mPoint2.Y);
            mRooms.Add(newRoom);
            // The list for a type is created when the first room of that type is added.
            if (!mRoomsByType.ContainsKey(roomType))
            {
                mRoomsByType[roomType] = new List<THSecretWorldRoom>();
            }
            mRoomsByType[roomType].Add(newRoom);
            return newRoom;
        }

        /// <summary>
        /// Places a door on a wall of the cell at position. The first call ever creates the exit
        /// object and always succeeds; later calls need the neighbouring room to accept the
        /// matching door on its opposite wall. Returns whether the door was placed.
        /// </summary>
        bool AddDoor(THSecretWorldRoom room, Point position, THCollisionDirs wall)
        {
            // Pixel rectangle of the single cell the door belongs to.
            Rectangle cellBounds = new Rectangle();
            cellBounds.X = position.X * SCREENDATA_WIDTH;
            cellBounds.Y = position.Y * SCREENDATA_HEIGHT;
            cellBounds.Width = SCREENDATA_WIDTH;
            cellBounds.Height = SCREENDATA_HEIGHT;

            bool result = false;
            THMapObject newDoor = new THMapObject();
            // The exit sits just inside the cell wall rather than straddling it, and it is not
            // added to mDoorObjects.
            if (mExitObject == null)
            {
                result = true;
                mExitObject = newDoor;
                mExitObject.mType = THMapObjectType.SecretWorldEntrance;
                mExitObject.SetProperty("DestinationDoor", mEntrance.mName);
                mExitObject.SetProperty("DestinationRoom", mEntranceRoom);
                mExitObject.mName = mSecretArea.GetName() + "Entrance";
                mExitObject.SetProperty("Wall", wall.ToString());
                switch (wall)
                {
                    case THCollisionDirs.Left:
                        mExitObject.mObjectData.mXPixels = cellBounds.X;
                        mExitObject.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
                        mExitObject.mObjectData.mWidthPixels = HORIZONTAL_SECRET_WORLD_ENTRANCE_WIDTH;
                        mExitObject.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
                        break;
                    case THCollisionDirs.Right:
                        mExitObject.mObjectData.mXPixels = cellBounds.Right - HORIZONTAL_SECRET_WORLD_ENTRANCE_WIDTH;
                        mExitObject.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
                        mExitObject.mObjectData.mWidthPixels = HORIZONTAL_SECRET_WORLD_ENTRANCE_WIDTH;
                        mExitObject.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
                        break;
                    case THCollisionDirs.Top:
                        mExitObject.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
                        mExitObject.mObjectData.mYPixels = cellBounds.Y;
                        mExitObject.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
                        mExitObject.mObjectData.mHeightPixels = VERTICAL_SECRET_WORLD_ENTRANCE_HEIGHT;
                        break;
                    case THCollisionDirs.Bottom:
                        mExitObject.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
                        mExitObject.mObjectData.mYPixels = cellBounds.Bottom - VERTICAL_SECRET_WORLD_ENTRANCE_HEIGHT;
                        mExitObject.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
                        mExitObject.mObjectData.mHeightPixels = VERTICAL_DOOR_HEIGHT;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Named by the current door count, so each accepted door gets the next number.
                string newDoorName = mSecretArea.GetName() + "Door" + mDoorObjects.Count;

                newDoor.mName = newDoorName;
                newDoor.mType = THMapObjectType.Door;
                switch (wall)
                {
                    case THCollisionDirs.Left:
                        Point pointToLeft = new Point(position.X - 1, position.Y);
                        THSecretWorldRoom roomToLeft = GetRoomContainingCell(pointToLeft);
                        result = roomToLeft.AddDoor(newDoor, pointToLeft, THCollisionDirs.Right);
                        if (result)
                        {
                            // Interior doors straddle the shared screen edge. Example: cell X = 2
                            // gives an edge at 960, and the door spans 912..1008.
                            newDoor.mObjectData.mXPixels = cellBounds.X - HORIZONTAL_DOOR_WIDTH / 2;
                            newDoor.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
                            newDoor.mObjectData.mWidthPixels = HORIZONTAL_DOOR_WIDTH;
                            newDoor.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
                        }
                        break;
                    case THCollisionDirs.Right:
                        Point pointToRight = new Point(position.X + 1, position.Y);
                        THSecretWorldRoom roomToRight = GetRoomContainingCell(pointToRight);
                        result = roomToRight.AddDoor(newDoor, pointToRight, THCollisionDirs.Left);
                        if (result)
                        {
                            newDoor.mObjectData.mXPixels = cellBounds.Right - HORIZONTAL_DOOR_WIDTH / 2;
                            newDoor.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
                            newDoor.mObjectData.mWidthPixels = HORIZONTAL_DOOR_WIDTH;
                            newDoor.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
                        }
                        break;
                    case THCollisionDirs.Top:
                        Point pointToTop = new Point(position.X, position.Y - 1);
                        THSecretWorldRoom roomToTop = GetRoomContainingCell(pointToTop);
                        result = roomToTop.AddDoor(newDoor, pointToTop, THCollisionDirs.Bottom);
                        if (result)
                        {
                            newDoor.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
                            newDoor.mObjectData.mYPixels = cellBounds.Y - VERTICAL_DOOR_HEIGHT / 2;
                            newDoor.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
                            newDoor.mObjectData.mHeightPixels = VERTICAL_DOOR_HEIGHT;
                        }
                        break;
                    case THCollisionDirs.Bottom:
                        Point pointToBottom = new Point(position.X, position.Y + 1);
                        THSecretWorldRoom roomToBottom = GetRoomContainingCell(pointToBottom);
                        result = roomToBottom.AddDoor(newDoor, pointToBottom, THCollisionDirs.Top);
                        if (result)
                        {
                            newDoor.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
                            newDoor.mObjectData.mYPixels = cellBounds.Bottom - VERTICAL_DOOR_HEIGHT / 2;
                            newDoor.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
                            newDoor.mObjectData.mHeightPixels = VERTICAL_DOOR_HEIGHT;
                        }
                        break;
                    default:
                        break;
                }
                // Only accepted doors get the animation and join the global list.
                if (result)
                {
                    newDoor.SetProperty("Animation", mDoorAnimation);
                    mDoorObjects.Add(newDoor);
                }
            }
            // The calling room gets the same door object on its own wall, so both rooms hold one
            // shared door.
            if (result)
                room.AddDoor(newDoor, position, wall);
            return result;
        }
    }
}
