/*
 * Keeps an area's explored-map state: a row-major grid of room types, one cell per 480×272-pixel
 * screen, plus deduplicated lists of door and entrance markers, room rectangles and reminder
 * points, serialized to XML. After loading, Initialize parses the comma-separated grid text into
 * the uint array and pads the reminders. Before saving, PreSave writes the array back to text.
 * During play, AutomapPosition picks the cells the current room covers and AutoMapCell fills each
 * one, updating the save's explored-screen tally and recording door and entrance markers found in
 * that cell. Readers query the grid through GetDataAtCell or GetDataAtPixel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace WelveRex
{
    public class THAutoMapData
	{
		[XmlElement("Entrance")]
		public List<THAutoMapDoor> mEntrances = new List<THAutoMapDoor>();
		[XmlElement("Door")]
		public List<THAutoMapDoor> mDoors = new List<THAutoMapDoor>();
		[XmlElement("Room")]
		public List<THAutoMapRoom> mRooms = new List<THAutoMapRoom>();
		[XmlElement("Reminder")]
		public List<Point> mReminders = new List<Point>();
		/// <summary>
		/// Number of reminder slots that Initialize guarantees; padding slots hold (-1, -1).
		/// </summary>
		public const int MAX_REMINDERS = 2;
		public string mAreaName;
		public int mWidthScreens;
		public int mHeightScreens;
		/// <summary>
		/// Count of non-zero cells, recomputed by Initialize and PreSave and raised by AutoMapCell
		/// when a cell is first filled.
		/// </summary>
		public int mScreenCount;
		/// <summary>
		/// Grid as comma-separated decimal values. Initialize reads it and then clears it, and
		/// PreSave rebuilds it. It is the grid's only public, serialized form.
		/// </summary>
		public string mCSVData;
		/// <summary>
		/// Cell grid, row-major with width mWidthScreens: cell (x, y) is at y * mWidthScreens + x.
		/// Zero means unexplored; any other value is a THRoomType cast to uint. Being private, it
		/// is filled only by Initialize, SetData or the copy constructor.
		/// </summary>
		private uint[] mData;
        public THAutoMapData()
		{
		}

        /// <summary>
        /// Copies the other map. The grid goes into a new array, so writing one map's cells leaves
        /// the other's untouched, and each list is a new list holding the same entries. Needs
        /// other.mData to be set.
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
            foreach (THAutoMapDoor entrance in other.mEntrances)
            {
                mEntrances.Add(entrance);
            }
            foreach (THAutoMapDoor door in other.mDoors)
            {
                mDoors.Add(door);
            }
            foreach (THAutoMapRoom room in other.mRooms)
            {
                mRooms.Add(room);
            }
            foreach (Point reminder in other.mReminders)
            {
                mReminders.Add(reminder);
            }
        }

        /// <summary>
        /// Reads the first mWidthScreens * mHeightScreens comma-separated values as base-10
        /// unsigned numbers; e.g. width 2, height 1 and text "0,3" give mData {0, 3} and
        /// mScreenCount 1. Clearing mCSVData afterwards keeps a second call from re-parsing and
        /// wiping cells explored since. With no text, mData is left as it was and mScreenCount
        /// stays 0.
        /// </summary>
        internal void Initialize()
		{
			this.mScreenCount = 0;
			if (this.mCSVData != null)
			{
				this.mData = new uint[this.mWidthScreens * this.mHeightScreens];
				string[] array = this.mCSVData.Split(new char[]
				{
					','
				});
				for (int i = 0; i < this.mData.Length; i++)
				{
					uint cellValue = Convert.ToUInt32(array[i], 10);
					this.mData[i] = cellValue;
					if (cellValue != 0u)
					{
						this.mScreenCount++;
					}
				}
				this.mCSVData = null;
			}
			// Pads the list to MAX_REMINDERS so SetReminder and GetReminder can index those slots
			// without growing the list.
			while (this.mReminders.Count < MAX_REMINDERS)
			{
				this.mReminders.Add(new Point(-1, -1));
			}
		}

		/// <summary>
		/// Rebuilds the comma-separated text from the grid so the serializer can write it, and
		/// updates mScreenCount while doing so. Needs mData to hold at least one cell, since it
		/// starts from mData[0].
		/// </summary>
		internal void PreSave()
		{
			this.mScreenCount = 0;
			this.mCSVData = this.mData[0].ToString();
			for (int i = 1; i < this.mData.Length; i++)
			{
				this.mCSVData = this.mCSVData + "," + this.mData[i].ToString();
				if (this.mData[i] != 0u)
				{
					this.mScreenCount++;
				}
			}
		}

		/// <summary>
		/// Map cell of the hero's current position, found via GetMapPosition.
		/// </summary>
		public Point GetCurrentLocation()
		{
			THGameplayState gameplay = THGame.GetGameplay();
			THHero hero = gameplay.GetHero();
			Vector2 position = hero.GetPosition();
			return this.GetMapPosition(position);
		}

		/// <summary>
		/// Converts a pixel position to a cell by flooring its division by the 480×272 screen size,
		/// so negative positions map to negative cells: (1000, 300) gives (2, 1) and (-1, 0) gives
		/// (-1, 0).
		/// </summary>
		public Point GetMapPosition(Vector2 position)
		{
			return new Point((int)Math.Floor((double)(position.X / 480f)), (int)Math.Floor((double)(position.Y / 272f)));
		}

		/// <summary>
		/// Marks explored cells for the current room. A room whose GetHideMap is true has its whole
		/// auto-map bounds filled at once. Otherwise only the cell under the given position is
		/// filled, and only when that position lies inside the room's pixel bounds. The room named
		/// DebugRoom is never mapped.
		/// </summary>
		internal void AutomapPosition(Vector2 position)
		{
			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
			THRoomType roomType = currentRoom.GetRoomType();
			if (currentRoom.GetName() == "DebugRoom")
			{
				return;
			}
			if (currentRoom.GetHideMap() != false)
			{
				Rectangle autoMapBounds = currentRoom.GetAutoMapBounds();
				// Bounds are in cells and Bottom and Right are exclusive, so a rectangle (2, 1, 3,
				// 2) fills columns 2 to 4 of rows 1 to 2.
				for (int i = autoMapBounds.Y; i < autoMapBounds.Bottom; i++)
				{
					for (int j = autoMapBounds.X; j < autoMapBounds.Right; j++)
					{
						this.AutoMapCell(j, i, roomType);
					}
				}
				return;
			}
			if (currentRoom.GetPixelBoundsF().Contains(position))
			{
				Point point = this.GetMapPosition(position);
				this.AutoMapCell(point.X, point.Y, roomType);
			}
		}

		/// <summary>
		/// Writes the room type into one cell. It returns early when the index lies past the end of
		/// the grid or the cell already holds this type, so repeat calls for the same cell and type
		/// do no work and count nothing twice. The type is written last, after the door and
		/// entrance scan.
		/// </summary>
		private void AutoMapCell(int x, int y, THRoomType roomType)
		{
			int index = y * this.mWidthScreens + x;
			if (index >= this.mData.Length)
			{
				return;
			}
			if (this.mData[index] == (uint)roomType)
			{
				return;
			}
			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
			THAreaMap areaMap = currentRoom.GetAreaMap();
			int count = currentRoom.GetItems().Count;
			// Only the first fill of a cell counts toward exploration, and secret areas and the
			// debug room never count. When the save's tally reaches its total screen count, an
			// AllMap tracker split is added if the player opted in, and the Map100 trophy is
			// unlocked unless it already is.
			if (this.mData[index] == 0u)
			{
				if (!areaMap.GetIsSecretArea() && currentRoom.GetName() != "DebugRoom")
				{
					THSaveData currentSave = THGame.mGame.GetCurrentSave();
					currentSave.mScreenCount++;
					this.mScreenCount++;
					if (currentSave.mScreenCount >= THGame.mGame.GetCurrentSave().mTotalScreenCount)
					{
						if (THGame.mGame.GetSettingsData().mOptInTracker)
						{
							THGame.mGame.mTracker.AddSplit(THGame.mGame.GetCurrentSave(), "AllMap", false, false);
						}
						THTrophyManager trophyManager = THGame.mGame.GetTrophyManager();
						if (!trophyManager.IsUnlocked(THTrophies.Map100))
						{
							trophyManager.Unlock(THTrophies.Map100);
						}
					}
				}
			}
			Point point = new Point(x, y);
			List<THDoor> doorList = currentRoom.GetDoorList();
			// A visible door marks this cell when one of its corners falls inside it. The top-left
			// corner's cell gets the marker on its right wall for a horizontal door and on its
			// bottom wall otherwise. The bottom-right corner's cell gets the left or top wall
			// instead. Doors that are area entrances are also added to the entrance list.
			foreach (THDoor door in doorList)
			{
				if (door.GetVisible())
				{
					Point mapPosition = this.GetMapPosition(door.GetLeftTopCoord());
					if (point == mapPosition)
					{
						THDoorOrientation orientation = door.GetOrientation();
						if (orientation == THDoorOrientation.HORIZONTAL)
						{
							this.AutoMapDoor(point, THCollisionDirs.Right);
							if (door.GetIsAreaEntrance())
							{
								this.AutoMapEntrance(point, THCollisionDirs.Right);
							}
						}
						else
						{
							this.AutoMapDoor(point, THCollisionDirs.Bottom);
							if (door.GetIsAreaEntrance())
							{
								this.AutoMapEntrance(point, THCollisionDirs.Bottom);
							}
						}
					}
					Point mapPosition2 = this.GetMapPosition(door.GetRightBottomCoord());
					if (point == mapPosition2)
					{
						THDoorOrientation orientation = door.GetOrientation();
						if (orientation == THDoorOrientation.HORIZONTAL)
						{
							this.AutoMapDoor(point, THCollisionDirs.Left);
							if (door.GetIsAreaEntrance())
							{
								this.AutoMapEntrance(point, THCollisionDirs.Left);
							}
						}
						else
						{
							this.AutoMapDoor(point, THCollisionDirs.Top);
							if (door.GetIsAreaEntrance())
							{
								this.AutoMapEntrance(point, THCollisionDirs.Top);
							}
						}
					}
				}
			}
			// In secret areas, each secret-world entrance whose door-bounds centre lies in this
			// cell adds an entrance on the wall that the entrance reports.
			if (areaMap.GetIsSecretArea())
			{
				List<THSecretWorldEntrance> secretWorldEntranceList = currentRoom.GetSecretWorldEntranceList();
				foreach (THSecretWorldEntrance entrance in secretWorldEntranceList)
				{
					THCollidable doorBounds = entrance.GetDoorBounds();
					Point mapPosition3 = this.GetMapPosition(doorBounds.GetCenter());
					if (point == mapPosition3)
					{
						this.AutoMapEntrance(point, entrance.GetWall());
					}
				}
			}
			this.mData[index] = (uint)roomType;
		}

		/// <summary>
		/// Adds an entrance marker for a cell and wall; the Contains check keeps an equal marker
		/// from being listed twice.
		/// </summary>
		internal void AutoMapEntrance(Point position, THCollisionDirs wall)
		{
			THAutoMapDoor item = new THAutoMapDoor(position.X, position.Y, wall);
			if (!this.mEntrances.Contains(item))
			{
				this.mEntrances.Add(item);
			}
		}

		public List<THAutoMapDoor> GetEntrances()
		{
			return this.mEntrances;
		}

		/// <summary>
		/// Same as AutoMapEntrance, but for the door list.
		/// </summary>
		internal void AutoMapDoor(Point position, THCollisionDirs wall)
		{
			THAutoMapDoor item = new THAutoMapDoor(position.X, position.Y, wall);
			if (!this.mDoors.Contains(item))
			{
				this.mDoors.Add(item);
			}
		}

		public List<THAutoMapDoor> GetDoors()
		{
			return this.mDoors;
		}

		/// <summary>
		/// The index must lie within the reminder list; Initialize makes slots 0 to MAX_REMINDERS -
		/// 1 available.
		/// </summary>
		internal void SetReminder(int index, Point position)
		{
			this.mReminders[index] = position;
		}

		public Point GetReminder(int index)
		{
			return this.mReminders[index];
		}

		public List<Point> GetReminders()
		{
			return this.mReminders;
		}

		/// <summary>
		/// Records a room rectangle. If List.Contains finds an equal entry, no second entry is
		/// added; instead, the matched entry's width and height are set to the larger of the old
		/// and new values.
		/// </summary>
		internal void AutoMapRoom(Rectangle bounds)
		{
			THAutoMapRoom item = new THAutoMapRoom(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			if (!this.mRooms.Contains(item))
			{
				this.mRooms.Add(item);
			}
			else
			{
				int index = this.mRooms.IndexOf(item);
				THAutoMapRoom existingRoom = this.mRooms[index];
				existingRoom.mWidth = Math.Max(existingRoom.mWidth, item.mWidth);
				existingRoom.mHeight = Math.Max(existingRoom.mHeight, item.mHeight);
			}
		}

		public List<THAutoMapRoom> GetRooms()
		{
			return this.mRooms;
		}

		/// <summary>
		/// Returns the stored type for a cell, or THRoomType.None for any cell outside the grid, so
		/// callers may pass any coordinates.
		/// </summary>
		public THRoomType GetDataAtCell(int x, int y)
		{
			THRoomType result;
			if (y >= 0 && y < this.mHeightScreens && x >= 0 && x < this.mWidthScreens)
			{
				int index = y * this.mWidthScreens + x;
				result = (THRoomType)this.mData[index];
			}
			else
			{
				result = THRoomType.None;
			}
			return result;
		}

		/// <summary>
		/// Room type of the cell that contains a pixel position.
		/// </summary>
		public THRoomType GetDataAtPixel(Vector2 position)
		{
			Point mapPosition = this.GetMapPosition(position);
			return this.GetDataAtCell(mapPosition.X, mapPosition.Y);
		}

		/// <summary>
		/// Replaces the grid with the given array itself, so the map and the caller then share it.
		/// Its length should be mWidthScreens * mHeightScreens so that indexing matches.
		/// </summary>
		internal void SetData(uint[] data)
		{
			this.mData = data;
		}
	}
}
