/*
 * Keeps an explored-screens map for one area: a row-major grid with one room-type value per screen
 * cell, plus lists of door markers, entrance markers, room rectangles and reminder points. On disk
 * the grid is a comma-separated string. Initialize turns mCSVData into mData after loading and
 * drops the string. PreSave rebuilds the string before writing. During play, AutomapPosition turns
 * a pixel position into a cell through GetMapPosition, using 480 by 272 pixel screens. AutoMapCell
 * then marks that cell, counts first discoveries and records the doors and entrances that touch
 * it. All gameplay state is read from THGame.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THAutoMapData
    {
        /// <summary>
        /// Number of reminder slots; Initialize pads mReminders to two entries.
        /// </summary>
        public const int MAX_REMINDERS = 2;

        public string mAreaName;
        public int mWidthScreens;
        public int mHeightScreens;
        /// <summary>
        /// Count of mapped cells. Initialize and PreSave recount it from the grid, and AutoMapCell
        /// raises it when a cell outside a secret area is mapped for the first time.
        /// </summary>
        public int mScreenCount;
        /// <summary>
        /// Decimal values in the same row-major order as mData. It is null once Initialize has
        /// parsed it.
        /// </summary>
        public string mCSVData; // used in serialized version
        /// <summary>
        /// Private fields are not written by XmlSerializer, so only mCSVData carries the grid to
        /// disk. Cell (x, y) is at index y * mWidthScreens + x, and AutoMapCell treats zero as not
        /// yet mapped.
        /// </summary>
        private uint[] mData; // width * height, contains room type for automap number

        [XmlElement("Entrance")] // this is done strangely so a blank node will not get created if there are no entrances
        public List<THAutoMapDoor> mEntrances = new List<THAutoMapDoor>();

        [XmlElement("Door")]
        public List<THAutoMapDoor> mDoors = new List<THAutoMapDoor>();

        [XmlElement("Room")]
        public List<THAutoMapRoom> mRooms = new List<THAutoMapRoom>();

        /// <summary>
        /// Initialize pads this with (-1, -1) points, so SetReminder and GetReminder can index
        /// slots 0 and 1.
        /// </summary>
        [XmlElement("Reminder")]
        public List<Point> mReminders = new List<Point>();

        /// <summary>
        /// Constructor for serializer
        /// </summary>
        public THAutoMapData()
        {
        }

        /// <summary>
        /// Builds a separate copy: the grid goes into a new array, so later marking on one map does
        /// not change the other. The four lists are new lists holding the same entries. Requires
        /// other.mData to be set, by Initialize or SetData, or the Length read fails.
        /// </summary>
        public THAutoMapData(THAutoMapData other)
        {
            mAreaName = other.mAreaName;
            mWidthScreens = other.mWidthScreens;
            mHeightScreens = other.mHeightScreens;
            mScreenCount = other.mScreenCount;
            mCSVData = other.mCSVData;
            mData = new uint[other.mData.Length];
            other.mData.CopyTo(mData, 0);
            foreach (THAutoMapDoor immutableDoor in other.mEntrances)
                mEntrances.Add(immutableDoor);
            foreach (THAutoMapDoor immutableDoor in other.mDoors)
                mDoors.Add(immutableDoor);
            foreach (THAutoMapRoom immutableRoom in other.mRooms)
                mRooms.Add(immutableRoom);
            foreach (Point point in other.mReminders)
                mReminders.Add(point);
        }

        /// <summary>
        /// Call after deserialization and before any lookup. mCSVData must hold at least width *
        /// height decimal values, or the indexing or Convert.ToUInt32 throws. For a 2 by 1 grid,
        /// "0,3" gives mData {0, 3} and mScreenCount 1.
        /// </summary>
        internal void Initialize()
        {
            mScreenCount = 0;

            if (mCSVData != null)
            {
                mData = new uint[mWidthScreens * mHeightScreens];
                string[] strArray = mCSVData.Split(',');
                for (int index = 0; index < mData.Length; ++index)
                {
                    uint uint32 = Convert.ToUInt32(strArray[index], 10);
                    mData[index] = uint32;
                    if (uint32 != 0U)
                        ++mScreenCount;
                }

                // Dropping the string means a later call skips the parse and leaves mData as it
                // is.
                mCSVData = (string)null;
            }

            // Existing reminders are kept; only missing slots are added, as (-1, -1).
            for (; mReminders.Count < 2; mReminders.Add(new Point(-1, -1)))
            {
            }
        }

        /// <summary>
        /// Reverses Initialize so the grid can be serialized, and needs mData to have at least one
        /// element. For mData {0, 3, 5} the string becomes "0,3,5" and mScreenCount becomes 2.
        /// </summary>
        internal void PreSave()
        {
            mScreenCount = 0;
            mCSVData = mData[0].ToString();
            for (int index = 1; index < mData.Length; ++index)
            {
                mCSVData = mCSVData + "," + (object)mData[index];
                if (mData[index] != 0U)
                    ++mScreenCount;
            }
        }

        public Point GetCurrentLocation()
        {
            return GetMapPosition(THGame.GetGameplay().GetHero().GetPosition());
        }

        /// <summary>
        /// Math.Floor rounds negative positions down rather than toward zero, so (500, -10) maps to
        /// cell (1, -1).
        /// </summary>
        public Point GetMapPosition(Vector2 position)
        {
            return new Point((int)Math.Floor((double)(position.X / 480f)), (int)Math.Floor((double)(position.Y / 272f)));
        }

        /// <summary>
        /// A room flagged to hide its map marks every cell of its automap bounds at once, whatever
        /// the position; Rectangle.Right and Bottom are exclusive. Otherwise only the cell under
        /// the position is marked, and only if the position lies inside the room's pixel bounds.
        /// </summary>
        internal void AutomapPosition(Vector2 position)
        {
            THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
            THRoomType roomType = currentRoom.GetRoomType();
            if (currentRoom.GetHideMap())
            {
                Rectangle autoMapBounds = currentRoom.GetAutoMapBounds();
                for (int y = autoMapBounds.Y; y < autoMapBounds.Bottom; ++y)
                {
                    for (int x = autoMapBounds.X; x < autoMapBounds.Right; ++x)
                        this.AutoMapCell(x, y, roomType);
                }
            }
            else
            {
                if (!currentRoom.GetPixelBoundsF().Contains(position))
                    return;
                Point mapPosition = GetMapPosition(position);
                AutoMapCell(mapPosition.X, mapPosition.Y, roomType);
            }
        }

        /// <summary>
        /// Only the upper end of the index is checked. A cell that already holds this room type
        /// returns early, so counts are not raised twice and doors are not rescanned.
        /// </summary>
        private void AutoMapCell(int x, int y, THRoomType roomType)
        {
            int index = y * mWidthScreens + x;
            if (index >= mData.Length || (int)mData[index] == (int)roomType)
                return;
            THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
            THAreaMap areaMap = currentRoom.GetAreaMap();
            // Only a cell going from zero to a value counts as a discovery, and secret areas never
            // count. The trophy unlocks once the save's count reaches its total.
            if (mData[index] == 0U && !areaMap.GetIsSecretArea())
            {
                ++THGame.mGame.GetCurrentSave().mScreenCount;
                ++mScreenCount;
                if (THGame.mGame.GetCurrentSave().mScreenCount >= THGame.mGame.GetCurrentSave().mTotalScreenCount && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Map100))
                    THGame.mGame.GetTrophyManager().Unlock(THTrophies.Map100);
            }
            Point point = new Point(x, y);
            List<THDoor> doorList = currentRoom.GetDoorList();
            foreach (THDoor door in doorList)
            {
                if (door.GetVisible())
                {
                    // The cell holding a door's top-left corner gets the marker on its right wall
                    // for VERTICAL_1 doors and on its bottom wall otherwise. The cell holding the
                    // bottom-right corner gets the left or top wall. A door spanning two cells is
                    // therefore drawn from both sides.
                    if (point == GetMapPosition(door.GetLeftTopCoord()))
                    {
                        if (door.GetOrientation() == THDoorOrientation.VERTICAL_1)
                        {
                            this.AutoMapDoor(point, THCollisionDirs.Right);
                            if (door.GetIsAreaEntrance())
                                this.AutoMapEntrance(point, THCollisionDirs.Right);
                        }
                        else
                        {
                            this.AutoMapDoor(point, THCollisionDirs.Bottom);
                            if (door.GetIsAreaEntrance())
                                this.AutoMapEntrance(point, THCollisionDirs.Bottom);
                        }
                    }
                    if (point == this.GetMapPosition(door.GetRightBottomCoord()))
                    {
                        if (door.GetOrientation() == THDoorOrientation.VERTICAL_1)
                        {
                            this.AutoMapDoor(point, THCollisionDirs.Left);
                            if (door.GetIsAreaEntrance())
                                this.AutoMapEntrance(point, THCollisionDirs.Left);
                        }
                        else
                        {
                            this.AutoMapDoor(point, THCollisionDirs.Top);
                            if (door.GetIsAreaEntrance())
                                this.AutoMapEntrance(point, THCollisionDirs.Top);
                        }
                    }
                }
            }
            // Secret-area entrances are matched by the cell of their door bounds' centre and keep
            // the wall they report.
            if (areaMap.GetIsSecretArea())
            {
                foreach (THSecretWorldEntrance secretWorldEntrance in currentRoom.GetSecretWorldEntranceList())
                {
                    if (point == GetMapPosition(secretWorldEntrance.GetDoorBounds().GetCenter()))
                        AutoMapEntrance(point, secretWorldEntrance.GetWall());
                }
            }
            // Written last, because the discovery test above reads the old value.
            mData[index] = (uint)roomType;
        }

        /// <summary>
        /// Contains uses THAutoMapDoor's equality to decide duplicates, so a marker already listed
        /// is not added again.
        /// </summary>
        internal void AutoMapEntrance(Point position, THCollisionDirs wall)
        {
            THAutoMapDoor immutableDoor = new THAutoMapDoor(position.X, position.Y, wall);
            if (mEntrances.Contains(immutableDoor))
                return;
            mEntrances.Add(immutableDoor);
        }

        /// <summary>
        /// Returns the live list, so callers that change it change this map.
        /// </summary>
        public List<THAutoMapDoor> GetEntrances()
        {
            return mEntrances;
        }

        internal void AutoMapDoor(Point position, THCollisionDirs wall)
        {
            THAutoMapDoor immutableDoor = new THAutoMapDoor(position.X, position.Y, wall);
            if (mDoors.Contains(immutableDoor))
                return;
            mDoors.Add(immutableDoor);
        }

        public List<THAutoMapDoor> GetDoors()
        {
            return mDoors;
        }

        /// <summary>
        /// The index must be an existing slot, 0 or 1 after Initialize; the List indexer throws
        /// otherwise.
        /// </summary>
        internal void SetReminder(int index, Point position)
        {
            mReminders[index] = position;
        }

        public Point GetReminder(int index)
        {
            return mReminders[index];
        }

        public List<Point> GetReminders()
        {
            return mReminders;
        }

        /// <summary>
        /// When Contains finds an equal entry, that stored entry's width and height are widened to
        /// the larger of the old and new values instead of adding a second entry.
        /// </summary>
        internal void AutoMapRoom(Rectangle bounds)
        {
            THAutoMapRoom immutableRoom = new THAutoMapRoom(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            if (!mRooms.Contains(immutableRoom))
            {
                mRooms.Add(immutableRoom);
            }
            else
            {
                int index = mRooms.IndexOf(immutableRoom);
                THAutoMapRoom room = mRooms[index];
                room.mWidth = Math.Max(room.mWidth, immutableRoom.mWidth);
                room.mHeight = Math.Max(room.mHeight, immutableRoom.mHeight);
            }
        }

        public List<THAutoMapRoom> GetRooms()
        {
            return mRooms;
        }

        public THRoomType GetDataAtCell(int x, int y)
        {
            // Cells outside the grid return None instead of throwing. With mWidthScreens 4, cell
            // (2, 1) reads index 6.
            return y < 0 || y >= mHeightScreens || (x < 0 || x >= mWidthScreens) ? THRoomType.None : (THRoomType)mData[y * mWidthScreens + x];
        }

        public THRoomType GetDataAtPixel(Vector2 position)
        {
            Point mapPosition = GetMapPosition(position);
            return GetDataAtCell(mapPosition.X, mapPosition.Y);
        }

        /// <summary>
        /// Keeps the caller's array itself, so later changes through either reference are shared.
        /// </summary>
        internal void SetData(uint[] data)
        {
            mData = data;
        }
    }
}
