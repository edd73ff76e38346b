/*
 * Builds a secret world as a grid of rooms, one grid cell per 480 by 272 pixels, along with the
 * doors between them. Generate lays out rows that snake back and forth from the entrance cell at
 * (0,0). PopulateRow fills each row with alternating corridors (horizontal runs) and shafts
 * (vertical runs), and the final row ends in a primary item room. Generate then branches extra
 * shafts, corridors and one secondary item room off existing rooms, removes dead ends, trims
 * door-less end cells and links the map entrance to the exit door. Rooms, doors, the exit object
 * and the pixel bounds are shared state, so the getters and ShiftWorld give meaningful results
 * only after Generate has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	//========================================================================================================================
	// THSecretWorldMapGenerator:  object to generate a secret world map given world data and an entry point
	//========================================================================================================================
	class THSecretWorldMapGenerator
	{
		//******************************************************************************
		//* CONSTANTS
		//******************************************************************************
		private const int HORIZONTAL_DOOR_WIDTH = 96;
		/// <summary>
		/// The entrance-sized constants are used only when AddDoor builds the exit object; every
		/// ordinary door uses the full horizontal or vertical door width and height.
		/// </summary>
		private const int HORIZONTAL_SECRET_WORLD_ENTRANCE_WIDTH = 16;
		private const int HORIZONTAL_DOOR_HEIGHT = 48;
		/// <summary>
		/// Offsets within a cell: left and right wall doors start this many pixels below the cell
		/// top, and top and bottom wall doors start VERTICAL_DOOR_X_POS pixels right of the cell's
		/// left edge.
		/// </summary>
		private const int HORIZONTAL_DOOR_Y_POS = 160;
		private const int VERTICAL_DOOR_WIDTH = 48;
		private const int VERTICAL_DOOR_HEIGHT = 96;
		private const int VERTICAL_SECRET_WORLD_ENTRANCE_HEIGHT = 16;
		private const int VERTICAL_DOOR_X_POS = 208;

		//******************************************************************************
		//* MEMBERS
		//******************************************************************************
		THSecretArea mSecretArea;
		THAreaMap mParentArea;

		/// <summary>
		/// Union of every room's pixel bounds, computed at the end of Generate and moved by
		/// ShiftWorld.
		/// </summary>
		Rectangle mPixelBounds;

		/// <summary>
		/// Map object that leads into this world. Generate reads its Animation and Wall properties
		/// and, at the end, points its DestinationDoor and DestinationRoom at the exit door and the
		/// first room.
		/// </summary>
		THMapObject mEntrance;
		string mEntranceRoom;

		THSecretWorldData mSecretWorldData;

		/// <summary>
		/// Grid origin of the world, set to (0,0) by Generate. Extra shafts and corridors never
		/// branch from this cell or from mEndCell.
		/// </summary>
		Point mEntranceCell;
		Point mEndCell;

		/// <summary>
		/// Copied from the entrance's Animation property and given to every ordinary door that
		/// AddDoor creates.
		/// </summary>
		string mDoorAnimation;

		/// <summary>
		/// Ordinary doors only; the exit object is kept separately in mExitObject, which is why
		/// ShiftWorld moves it on its own.
		/// </summary>
		List<THMapObject> mDoorObjects;
		THMapObject mExitObject;
		/// <summary>
		/// Cell-space rectangle for one row of the snake. Rows follow each other in sequence,
		/// joined by the shaft that ends one row and crosses into the next.
		/// </summary>
		class THMapRow
		{
			public float mWeight = 1.0f;
			public Rectangle mBounds = new Rectangle( 0, 0, 0, 0 );
		}
		/// <summary>
		/// Rows in creation order. GenerateShaft compares its count with mNumRows to decide whether
		/// the current row is the last.
		/// </summary>
		List<THMapRow> mMapRows = new List<THMapRow>();
		int mNumRows = 1;

		/// <summary>
		/// Order matters here. Index 0 stays the room built at the entrance, because every branch
		/// room is inserted right after its source and dead-end removal starts at index 1.
		/// GenerateAdditionalItemRoom also splits this list at its midpoint.
		/// </summary>
		List<THSecretWorldRoom> mRooms = new List<THSecretWorldRoom>();
		/// <summary>
		/// Filled lazily by AddRoom and read by the additional shaft and corridor generators, which
		/// run before any room is removed. A room stays in the list for the type it was created
		/// with, even if its mType changes later.
		/// </summary>
		Dictionary<THSecretWorldRoomType, List<THSecretWorldRoom>> mRoomsByType = new Dictionary<THSecretWorldRoomType, List<THSecretWorldRoom>>();

		/// <summary>
		/// Created anew in Generate from the seed; every random choice in this class draws from it
		/// in call order.
		/// </summary>
		THFastRandom mRandom;

		//******************************************************************************
		//* CONSTRUCTOR.  Set initial members
		//******************************************************************************
		public THSecretWorldMapGenerator( THSecretArea secretArea, THSecretWorldData secretWorldData, THMapObject entrance, string entranceRoom )
		{
			mSecretArea = secretArea;
			mParentArea = secretArea.GetParentArea();
			mSecretWorldData = secretWorldData;
			mEntranceRoom = entranceRoom;
			mEntrance = entrance;
		}

		//******************************************************************************
		//* GENERATE.  Creates all internal logical structures for a secret world
		//******************************************************************************
		internal void Generate( int seed )
		{
			// Generate expects a freshly constructed object. mRooms, mMapRows and mExitObject are
			// not reset here, and AddDoor treats the first door made while mExitObject is null as
			// the exit.
			mRandom = new THFastRandom( seed );

			mDoorObjects = new List<THMapObject>();

			mEntranceCell = new Point( 0, 0 );

			mDoorAnimation = mEntrance.GetProperty( "Animation" );

			// Unlike the other ranges drawn in this class, the maximum here is passed without +1.
			mNumRows = mRandom.Next( mSecretWorldData.mMinRows, mSecretWorldData.mMaxRows );
			THDebug.Print( "WORLDGEN: Generating Secret World " + mSecretArea.GetName() + ", " + mNumRows + " rows" );

			/*
			 * 1.  Pick which X direction (from the entrance wall) and Y direction (randomly) the first map row goes in
			 */
			Point rowDirection = new Point();

			// Any Wall value other than Right, including a missing property, sends the first row
			// leftward.
			if ( mEntrance.GetProperty( "Wall" ) == "Right" )
				rowDirection.X = 1;
			else
				rowDirection.X = -1;

			if ( mRandom.NextDouble() < 0.5 )
				rowDirection.Y = -1;
			else
				rowDirection.Y = 1;

			/*
			 * 2.  Generate first row in that direction from the entrance
			 */
			Point currentPos = mEntranceCell;

			THMapRow row = CreateRow( currentPos, rowDirection );

			/*
			 * 3.  Shift the first row so the entrance lands at a random height within it.
			 */
			if ( rowDirection.Y > 0 )
			{
				// Moving the row up by offset leaves the entrance cell offset rows below the row's
				// top. Example: Height 4 and offset 2 give bounds Y = -2, covering rows -2 to 1,
				// with the entrance at row 0. currentPos is only a scratch value here; the loop
				// starts from startingPoint.
				int offset = mRandom.Next( 0, row.mBounds.Height );
				currentPos.Y -= offset;
				row.mBounds.Y = currentPos.Y;
			}
			else
			{
				// Mirror case for an upward row: the bottom edge moves to row offset. Example:
				// Height 4 and offset 1 give currentPos.Y = 1 and bounds Y = -2, again covering
				// rows -2 to 1 around the entrance.
				int offset = mRandom.Next( 0, row.mBounds.Height );
				currentPos.Y += offset;
				row.mBounds.Y = currentPos.Y - ( row.mBounds.Height - 1 );
			}

			THDebug.Print( "WORLDGEN: \tAdjusted first row to " + row.mBounds );
			/*
			 * 4.  Randomly pick whether the first segment is a shaft or a corridor
			 */
			bool generateShaft;
			if ( mRandom.NextDouble() < 0.5 )
				generateShaft = true;
			else
				generateShaft = false;	// generate corridor
			/*
			 * 5.  For each map row {
			 */

			Point startingPoint = mEntranceCell;
			// currentRowNum is used only for logging. previousRoom starts null, so the first room
			// has no predecessor.
			int currentRowNum = 0;
			THSecretWorldRoom previousRoom = null;

			do
			{
				// The row is added before PopulateRow runs, so mMapRows.Count already includes it
				// when GenerateShaft checks for the last row. With mNumRows = 1, the first row's
				// end shaft becomes the primary item.
				mMapRows.Add( row );

				/*
				 * 6.	For each segment {
				 */
				row = PopulateRow( row, currentRowNum, ref startingPoint, ref rowDirection, ref generateShaft, ref previousRoom );
				currentRowNum++;

			} while ( row != null );

			// Order matters here. Branches are added first, so dead-end removal can cull those
			// that found no second neighbour and hold no item. Pruning then trims door-less end
			// cells from what remains, before the bounds below are taken.
			GenerateAdditionalRooms();

			RemoveDeadEndRooms();
			PruneOvergrownRooms();

			mPixelBounds = mRooms[ 0 ].mPixelBounds;
			for ( int roomNum = 1; roomNum < mRooms.Count; roomNum++ )
				mPixelBounds = Rectangle.Union( mPixelBounds, mRooms[ roomNum ].mPixelBounds );

			// The entrance now leads to the exit object and into mRooms[0], the room at the
			// entrance cell. AddDoor created the exit object on that first room's first door.
			mEntrance.SetProperty( "DestinationDoor", mExitObject.mName );
			mEntrance.SetProperty( "DestinationRoom", mRooms[ 0 ].mName );
		}

		//******************************************************************************
		//* GETPIXELBOUNDS.  Return the full extent of the generated map, in pixel coordinates
		//******************************************************************************
		public Rectangle GetPixelBounds()
		{
			return mPixelBounds;
		}

		//******************************************************************************
		//* GETROOMS.  Return the collected rooms for this world
		//******************************************************************************
		public List<THSecretWorldRoom> GetRooms()
		{
			return mRooms;
		}

		//******************************************************************************
		//* GETDOOROBJECTS.  Return all the doors that touch upon a blank cell
		//******************************************************************************
		public List<THMapObject> GetDoorObjects()
		{
			return mDoorObjects;
		}

		//******************************************************************************
		//* GETEXITOBJECT.  Return the exit door that leads back
		//******************************************************************************
		public THMapObject GetExitObject()
		{
			return mExitObject;
		}

		//******************************************************************************
		//* SHIFTWORLD.  Move the set of objects to a different offset
		//******************************************************************************
		internal void ShiftWorld( Point offset )
		{
			// Only pixel positions move; room cell bounds and mEntranceCell keep their grid
			// coordinates.
			mPixelBounds.Offset( offset );

			foreach ( THSecretWorldRoom room in mRooms )
				room.mPixelBounds.Offset( offset );

			foreach ( THMapObject doorObject in mDoorObjects )
			{
				doorObject.mObjectData.mXPixels += offset.X;
				doorObject.mObjectData.mYPixels += offset.Y;
			}

			// The exit object is not in mDoorObjects, so it is moved separately.
			mExitObject.mObjectData.mXPixels += offset.X;
			mExitObject.mObjectData.mYPixels += offset.Y;
		}

		//******************************************************************************
		//* CREATEROW.  Create a new row and return it.  Uses the rowDirection to
		//* determine if the row should be direction top-left, top-right, bottom-left, or bottom-right
		//* from the cornerPoint.
		//******************************************************************************
		private THMapRow CreateRow( Point cornerPoint, Point rowDirection )
		{
			Rectangle rowBounds = new Rectangle();

			rowBounds.Width = mRandom.Next( mSecretWorldData.mMinRowLength, mSecretWorldData.mMaxRowLength + 1 );
			rowBounds.Height = mRandom.Next( mSecretWorldData.mMinRowHeight, mSecretWorldData.mMaxRowHeight + 1 );

			// The corner is the row's near edge: the left column when moving right, the right
			// column when moving left. Example: corner (5,3), direction (-1,1), width 4 and height
			// 2 give X = 2 and Y = 3, covering columns 2 to 5 and rows 3 to 4.
			if ( rowDirection.X > 0 )
				rowBounds.X = cornerPoint.X;
			else
				rowBounds.X = cornerPoint.X - ( rowBounds.Width - 1 );

			if ( rowDirection.Y > 0 )
				rowBounds.Y = cornerPoint.Y;
			else
				rowBounds.Y = cornerPoint.Y - ( rowBounds.Height - 1 );

			THDebug.Print("WORLDGEN: \tCreated new map row " + mMapRows.Count + ": " + rowBounds );

			return new THMapRow() { mBounds = rowBounds };
		}

		//******************************************************************************
		//* POPULATEROW.  Attach a set of shafts and corridors to the passed row, and return the
		//* next row to start generating, or null if this is a row that should end the world.
		//******************************************************************************
		private THMapRow PopulateRow( THMapRow currentRow, int rowNum, ref Point currentPos, ref Point rowDirection, ref bool generateShaft, ref THSecretWorldRoom previousRoom )
		{
			THDebug.Print( "WORLDGEN: \tPopulating row: " + rowNum );

			// Segments alternate until a shaft reports the row's end. A corridor never ends a row
			// and does not check the row's bounds itself; GenerateShaft widens the row to fit.
			bool reachedRowEnd = false;

			THMapRow nextRow = null;

			while ( !reachedRowEnd )
			{
				if ( generateShaft )
					reachedRowEnd = GenerateShaft( currentRow, ref currentPos, ref rowDirection, ref nextRow, ref previousRoom );
				else
					GenerateCorridor( currentRow, ref currentPos, ref rowDirection, ref previousRoom );

				// The toggle also runs after the row-ending shaft, so every row after the first
				// begins with a corridor.
				generateShaft = !generateShaft;
			}

			// Stays null when the end shaft was on the last row, which ends Generate's loop.
			return nextRow;
		}

		//******************************************************************************
		//* GENERATECORRIDOR.  Passed a row, a current position and a rowdirection,
		//* create a corridor internally and advance the current position past it
		//******************************************************************************
		private void GenerateCorridor( THMapRow row, ref Point currentPos, ref Point rowDirection, ref THSecretWorldRoom previousRoom )
		{
			THDebug.Print( "WORLDGEN: \t\tGenerating corridor." );

			int length = mRandom.Next( mSecretWorldData.mMinCorridorLength, mSecretWorldData.mMaxCorridorLength + 1 );

			Point newPos = currentPos;
			
			// The corridor covers length cells starting at currentPos. Example: currentPos (2,0),
			// direction -1 and length 3 give newPos (0,0), a room over columns 0 to 2, and the
			// next segment starting at column -1.
			newPos.X += ( length - 1 ) * rowDirection.X;

			THSecretWorldRoom room = AddRoom( currentPos, newPos, THSecretWorldRoomType.CORRIDOR );

			// Links are made both ways; they form the graph that dead-end removal and item
			// placement read.
			if ( previousRoom != null )
			{
				room.mPreviousRoom = previousRoom;
				room.mConnectingRooms.Add( previousRoom );

				previousRoom.mNextRoom = room;
				previousRoom.mConnectingRooms.Add( room );

			}
			previousRoom = room;

			// The door goes on the wall facing the way the corridor was entered; the very first
			// door of the world becomes the exit object.
			if ( rowDirection.X > 0 )
				AddDoor( room, currentPos, THCollisionDirs.Left );
			else
				AddDoor( room, currentPos, THCollisionDirs.Right );

			currentPos = newPos;
			currentPos.X += rowDirection.X;
		}

		//******************************************************************************
		//* GENERATESHAFT.  Passed a pointer to a row, current position and rowDirection,
		//* create the shaft and direct the next stage.  If this is an end-of-row shaft (meaning its
		//* in the direction of reversing to the next array boundary) return true
		//******************************************************************************
		private bool GenerateShaft( THMapRow row, ref Point currentPos, ref Point rowDirection, ref THMapRow nextRow, ref THSecretWorldRoom previousRoom )
		{
			THDebug.Print( "WORLDGEN: \t\tGenerating shaft." );

			// Free cells above and below currentPos inside the row. Example: row Y = -2, Height 4
			// (Bottom 2) and currentPos.Y = 0 give height 2 and heightRemaining 1.
			int height = currentPos.Y - row.mBounds.Y;
			int heightRemaining = ( row.mBounds.Bottom - 1 ) - currentPos.Y;

			Point endPos = currentPos;

			bool reachedRowEnd = false;
			bool lastRow = false;

			// A shaft at or past the row's far edge ends the row. The row is widened to include
			// it, so a corridor that overshot still lies inside.
			if ( rowDirection.X > 0 && currentPos.X >= ( row.mBounds.Right - 1 ) )
			{
				// expand bounds of row to match
				int excessRightPixels = currentPos.X - ( row.mBounds.Right - 1 );

				row.mBounds.Width += excessRightPixels;
				THDebug.Print( "WORLDGEN: \t\t\tLast shaft of row.  New rowbounds: " + row.mBounds );
				reachedRowEnd = true;

			}
			else if ( rowDirection.X < 0 && currentPos.X <= row.mBounds.X )
			{
				// Left-moving mirror: X moves out and Width grows by the same amount, so the right
				// edge stays put.
				int excessLeftPixels = row.mBounds.X - currentPos.X;

				row.mBounds.X -= excessLeftPixels;
				row.mBounds.Width += excessLeftPixels;

				THDebug.Print( "WORLDGEN: \t\t\tLast shaft of row.  New rowbounds: " + row.mBounds );
				reachedRowEnd = true;
			}

			Point endRowDirection = rowDirection;

			if ( reachedRowEnd )
			{
				// Enough rows exist, so no next row is made; endPos stays equal to currentPos and
				// the shaft is a single cell.
				if ( mMapRows.Count >= mNumRows )
				{
					THDebug.Print( "WORLDGEN: \t\t\tLast row; creating single instead of shaft." );
					lastRow = true;
				}
				else
				{
					// reverse the X row
					endRowDirection.X = -rowDirection.X;

					// The next row's corner is the cell just beyond this row's bottom or top, in
					// this shaft's column. The next row grows in the same vertical direction but
					// the opposite horizontal one.
					Point rowCornerPoint = currentPos;

					if ( rowDirection.Y > 0 )
						rowCornerPoint.Y = row.mBounds.Bottom;
					else
						rowCornerPoint.Y = row.mBounds.Y - 1;

					nextRow = CreateRow( rowCornerPoint, endRowDirection );

					// now randomize the selection of where within the shaft it ends
					int distance = mRandom.Next( 0, mSecretWorldData.mMaxRowHeight );

					distance *= rowDirection.Y;

					endPos.Y += distance;

					// if it touches the nextRow, clamp it within the next row
					if ( endPos.Y < nextRow.mBounds.Y )
						endPos.Y = nextRow.mBounds.Y;
					else if ( endPos.Y >= nextRow.mBounds.Bottom )
						endPos.Y = nextRow.mBounds.Bottom - 1;

					endPos.Y = (int)MathHelper.Clamp( endPos.Y, nextRow.mBounds.Y, nextRow.mBounds.Bottom - 1 );
				}
			}
			else
			{
				/*
				 * Determine if the shaft will head up or down next
				 */
				int totalHeight = height + heightRemaining;

				if ( totalHeight > 0 )
				{
					int randDir = mRandom.Next( 0, totalHeight );

					int calculatedDir = 0;

					if ( randDir < height )
					{
						calculatedDir = -mRandom.Next( 1, height + 1 );
					}
					else
					{
						calculatedDir = mRandom.Next( 1, heightRemaining + 1 );
					}

					endPos.Y += calculatedDir;
				}
			}

			// AddRoom orders the endpoints, so an upward shaft is stored with its top cell first.
			THSecretWorldRoom shaftRoom = AddRoom( currentPos, endPos, THSecretWorldRoomType.SHAFT );

			if ( previousRoom != null )
			{
				shaftRoom.mPreviousRoom = previousRoom;
				shaftRoom.mConnectingRooms.Add( previousRoom );

				previousRoom.mNextRoom = shaftRoom;
				previousRoom.mConnectingRooms.Add( shaftRoom );
			}

			previousRoom = shaftRoom;

			// The last shaft becomes the primary item room but stays in the SHAFT list of
			// mRoomsByType, so extra corridors can still branch from it.
			if ( lastRow )
			{
				// record the end of the level
				mEndCell = endPos;

				// and create a primary item here
				shaftRoom.mType = THSecretWorldRoomType.PRIMARYITEM;
				shaftRoom.AddItem( "PrimaryItem", 0 );
			}

			// Door on the wall this shaft was entered through, at its starting cell.
			if ( rowDirection.X > 0 )
				AddDoor( shaftRoom, currentPos, THCollisionDirs.Left );
			else
				AddDoor( shaftRoom, currentPos, THCollisionDirs.Right );

			// The next segment starts one cell past endPos in the new horizontal direction. After
			// a row end, this lands back inside the next row, heading the other way.
			rowDirection = endRowDirection;
			currentPos = endPos;
			currentPos.X += rowDirection.X;

			return reachedRowEnd;
		}

		//******************************************************************************
		//* GENERATEADDITIONALSHAFT.  Pick a random corridor and generate a shaft through it.
		//* The one stone here is that you can't run into the entrance.
		//******************************************************************************
		internal void GenerateAdditionalShaft()
		{
			THDebug.Print( "WORLDGEN: \t\tStarting additional shaft." );

			Point newPoint1 = new Point();
			Point newPoint2 = new Point();
			Point shaftPoint2 = new Point();
			int direction = 0;
			THSecretWorldRoom corridor = null;

			List<THSecretWorldRoom> corridors = mRoomsByType[THSecretWorldRoomType.CORRIDOR];
			int tries = 10;
			bool needsRetry = false;

			do
			{
				// Each try picks a random corridor cell and a vertical direction. A continue still
				// uses up a try, because it jumps to the loop condition.
				int chosenCorridorIndex = mRandom.Next( corridors.Count );
				corridor = corridors[ chosenCorridorIndex ];

				if ( mRandom.NextDouble() < 0.5 )
					direction = -1;
				else
					direction = 1;

				// Width counts the corridor's cells inclusively; for example, columns 3 to 6 give
				// 4.
				int width = ( corridor.mPoint2.X + 1 ) - corridor.mPoint1.X;
				newPoint1 = corridor.mPoint1;
				newPoint1.X += mRandom.Next( width );

				if ( newPoint1 == mEntranceCell || newPoint1 == mEndCell )
				{
					THDebug.Print( "WORLDGEN: \t\t\tPicked the entrance or end point; trying again." );
					needsRetry = true;
					continue;
				}

				// newPoint2 is the cell beside the corridor and shaftPoint2 the one after it. Both
				// must be free, which means the shortening loop below can always stop by length 1.
				newPoint2 = newPoint1;
				newPoint2.Y += direction;

				shaftPoint2 = newPoint2;
				shaftPoint2.Y += direction;
				Rectangle newBounds = ConvertEndpointsToCellBounds( newPoint2, shaftPoint2 );

				needsRetry = false;
				foreach ( THSecretWorldRoom room in mRooms )
				{
					if ( newBounds.Intersects( room.mCellBounds ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tProposed shaft " + newPoint2 + " to " + shaftPoint2 + " intersects with room " + room.mName + ", trying again." );
						needsRetry = true;
						break;
					}
				}

				if ( !needsRetry )
					break;

			} while ( --tries >= 0 );

			// The loop exits early only through break with needsRetry false. So this holds only
			// when every attempt hit the entrance, the end cell or an existing room.
			if ( needsRetry && tries <= 0 )
			{
				THDebug.Print( "WORLDGEN: \t\t\tUnable to find start point after 10 tries.  Giving up on additional shafts." );
				return;
			}

			shaftPoint2 = newPoint2;
			// The starting length is drawn using the sum of the minimum row height and length,
			// then shrinks by one per overlap. Example: newPoint2 (4,1), direction 1 and length 3
			// propose cells y 1 to 4.
			int maxLength = mSecretWorldData.mMinRowHeight + mSecretWorldData.mMinRowLength;
			int length = mRandom.Next( 1, maxLength );
			do
			{
				shaftPoint2.Y = newPoint2.Y + ( length * direction );
				Rectangle newBounds = ConvertEndpointsToCellBounds( newPoint2, shaftPoint2 );

				needsRetry = false;

				foreach ( THSecretWorldRoom room in mRooms )
				{
					if ( newBounds.Intersects( room.mCellBounds ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tNew shaft bounds " + newPoint2 + " to " + shaftPoint2 + " intersects with room " + room.mName + ", shortening by 1." );
						length--;
						needsRetry = true;
						break;
					}
				}

			} while ( needsRetry );

			THSecretWorldRoom newRoom = AddRoom( newPoint2, shaftPoint2, THSecretWorldRoomType.SHAFT );

			// The branch starts connected only to its source; its far end may gain a second link
			// below.
			newRoom.mPreviousRoom = corridor;

			newRoom.mConnectingRooms.Add( corridor );
			corridor.mConnectingRooms.Add( newRoom );

			// AddRoom appended the new room at the end of mRooms. It is moved to just after its
			// source so it sits beside it, while its name still carries the count at creation
			// time.
			int index = mRooms.IndexOf( corridor );

			mRooms.Remove( newRoom );
			mRooms.Insert( index + 1, newRoom );

			// The door is on the wall facing the corridor: a shaft heading down has the corridor
			// above it, so it gets a Top door. AddDoor adds the matching door to the corridor.
			if ( direction > 0 )
				AddDoor( newRoom, newPoint2, THCollisionDirs.Top );
			else
				AddDoor( newRoom, newPoint2, THCollisionDirs.Bottom );

			// Only the far end, shaftPoint2, is offered a chance to join a neighbouring room.
			AttemptToConnectAdjacentRooms( newRoom, shaftPoint2 );
		}

		//******************************************************************************
		//* GENERATEADDITIONALCORRIDOR.  Pick a random shaft and generate a corridor through it.
		//* The one stone here is that you can't run into the entrance.
		//******************************************************************************
		internal void GenerateAdditionalCorridor()
		{
			THDebug.Print( "WORLDGEN: \t\tStarting additional corridor." );

			Point newPoint1 = new Point();
			Point newPoint2 = new Point();
			Point shaftPoint2 = new Point();
			int direction = 0;
			THSecretWorldRoom shaft = null;

			// Mirrors GenerateAdditionalShaft with X and Y swapped. It picks a shaft cell and a
			// horizontal direction, needs two free cells beside it, and has the same limit of
			// eleven attempts.
			List<THSecretWorldRoom> shafts = mRoomsByType[THSecretWorldRoomType.SHAFT];
			int tries = 10;
			bool needsRetry = false;

			do
			{
				int chosenShaftIndex = mRandom.Next( shafts.Count );
				shaft = shafts[ chosenShaftIndex ];

				if ( mRandom.NextDouble() < 0.5 )
					direction = -1;
				else
					direction = 1;
				
				int height = ( shaft.mPoint2.Y + 1 ) - shaft.mPoint1.Y;

				newPoint1 = shaft.mPoint1;
				newPoint1.Y += mRandom.Next( height );

				if ( newPoint1 == mEntranceCell || newPoint1 == mEndCell )
				{
					needsRetry = true;
					THDebug.Print( "WORLDGEN: \t\t\tPicked the entrance point; trying again." );
					continue;
				}

				newPoint2 = newPoint1;
				newPoint2.X += direction;

				shaftPoint2 = newPoint2;
				shaftPoint2.X += direction;
				Rectangle newBounds = ConvertEndpointsToCellBounds( newPoint2, shaftPoint2 );

				needsRetry = false;
				foreach ( THSecretWorldRoom room in mRooms )
				{
					if ( newBounds.Intersects( room.mCellBounds ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tProposed corridor " + newPoint2 + " to " + shaftPoint2 + " intersects with room " + room.mName + ", trying again." );
						needsRetry = true;
						break;
					}
				}

				if ( !needsRetry )
					break;

			} while ( --tries >= 0 );

			if ( needsRetry && tries <= 0 )
			{
				THDebug.Print( "WORLDGEN: \t\t\tUnable to find start point after 10 tries.  Giving up on additional corridors." );
				return;
			}

			shaftPoint2 = newPoint2;
			// Despite its name, this is the starting length, drawn with 1 and mMaxCorridorLength
			// as bounds. It shrinks by one per overlap until the proposed corridor is clear.
			int maxLength = mRandom.Next( 1, mSecretWorldData.mMaxCorridorLength );
			do
			{
				shaftPoint2.X = newPoint2.X + ( maxLength * direction );
				Rectangle newBounds = ConvertEndpointsToCellBounds( newPoint2, shaftPoint2 );

				needsRetry = false;

				foreach ( THSecretWorldRoom room in mRooms )
				{
					if ( newBounds.Intersects( room.mCellBounds ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tNew corridor bounds " + newPoint2 + " to " + shaftPoint2 + " intersects with room " + room.mName + ", shortening by 1." );
						maxLength--;
						needsRetry = true;
						break;
					}
				}

			} while ( needsRetry );
			
			THSecretWorldRoom newRoom = AddRoom( newPoint2, shaftPoint2, THSecretWorldRoomType.CORRIDOR );

			newRoom.mPreviousRoom = shaft;

			newRoom.mConnectingRooms.Add( shaft );
			shaft.mConnectingRooms.Add( newRoom );

			int index = mRooms.IndexOf( shaft );

			mRooms.Remove( newRoom );
			mRooms.Insert( index + 1, newRoom );

			// Heading right means the shaft is on the left, hence a Left door.
			if ( direction > 0 )
				AddDoor( newRoom, newPoint2, THCollisionDirs.Left );
			else
				AddDoor( newRoom, newPoint2, THCollisionDirs.Right );

			AttemptToConnectAdjacentRooms( newRoom, shaftPoint2 );
		}

		//******************************************************************************
		//* GENERATEADDITIONALITEMROOM.  Pick a random dead-end and adds an item room
		//* branching off it
		//******************************************************************************
		internal void GenerateAdditionalItemRoom( string itemPool )
		{
			THDebug.Print( "WORLDGEN: \t\tStarting additional item room." );

			THSecretWorldRoom sourceRoom = null;

			// Search order: first, dead ends (exactly one link, not an item room) from the middle
			// to the end; then from just before the middle down to index 1; then any non-item room
			// from the middle on. Example: 9 rooms give middleIndex 4, scanning 4 to 8, then 3 to
			// 1, then 4 to 8.
			int middleIndex = mRooms.Count / 2;

			/*
			 * Try to find a deadend in the back half of the secret area first
			 */
			for ( int roomNum = middleIndex; roomNum < mRooms.Count; roomNum++ )
			{
				THSecretWorldRoom room = mRooms[ roomNum ];

				if ( room.mType != THSecretWorldRoomType.PRIMARYITEM
					&& room.mConnectingRooms.Count == 1 )
				{
					sourceRoom = room;
					THDebug.Print( "WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + sourceRoom.mName );
					break;
				}
			}

			/*
			 * If that failed, try to find a deadend in the front half of the secret area
			 */
			if ( sourceRoom == null )
			{
				THDebug.Print( "WORLDGEN: \t\t\tUnable to find dead end in second half of rooms.  Trying first half." );
				for ( int roomNum = middleIndex - 1; roomNum >= 1; roomNum-- )
				{
					THSecretWorldRoom room = mRooms[ roomNum ];

					if ( room.mType != THSecretWorldRoomType.PRIMARYITEM
						&& room.mConnectingRooms.Count == 1 )
					{
						sourceRoom = room;
						THDebug.Print( "WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + sourceRoom.mName );
						break;
					}
				}
			}

			/*
			 * If that failed, try to find any room starting from the middle
			 */
			if ( sourceRoom == null )
			{
				THDebug.Print( "WORLDGEN: \t\t\tUnable to find dead end in any room.  Picking the closest-to-middle room." );
				for ( int roomNum = middleIndex; roomNum < mRooms.Count; roomNum++ )
				{
					THSecretWorldRoom room = mRooms[ roomNum ];

					if ( room.mType != THSecretWorldRoomType.PRIMARYITEM )
					{
						sourceRoom = room;
						THDebug.Print( "WORLDGEN: \t\t\tFound sourceroom to branch item room from: " + sourceRoom.mName );
						break;
					}
				}
			}

			if ( sourceRoom == null )
			{
				THDebug.Print( "WORLDGEN: \t\t\tUnable to find a room (maybe there aren't enough rooms to pick from?).  Giving up." );
				return;
			}

			Point item1 = new Point();
			Point item2 = new Point();
			
			// The chosen room's previous room must exist; its centre is the reference for deciding
			// which end is farther.
			Point sourcePos = sourceRoom.mPreviousRoom.mCellBounds.Center;

			Vector2 itemPos1 = new Vector2(	sourceRoom.mPoint1.X - sourcePos.X, 
											sourceRoom.mPoint1.Y - sourcePos.Y );

			Vector2 itemPos2 = new Vector2(	sourceRoom.mPoint2.X - sourcePos.X,
											sourceRoom.mPoint2.Y - sourcePos.Y );

			/*
			 * See which item end is farther away from the source room's start point to pick the first item point
			 */
			if ( itemPos1.LengthSquared() > itemPos2.LengthSquared() )
			{
				item1 = sourceRoom.mPoint1;
				item2 = sourceRoom.mPoint2;
			}
			else
			{
				item1 = sourceRoom.mPoint2;
				item2 = sourceRoom.mPoint1;
			}

			int direction = 0;

			/*
			 * This holds the point where the new item room will be
			 */
			Point itemPoint = item1;

			if ( sourceRoom.mType == THSecretWorldRoomType.CORRIDOR )
			{
				/*
				 * Go away from the centerline
				 */
				if ( item1.X < item2.X )
					direction = -1;
				else
					direction = 1;

				// For a corridor, the item room goes one cell beyond item1, away from the other
				// end; in the example above it would be at (7,0).
				itemPoint.X += direction;

				foreach ( THSecretWorldRoom room in mRooms )
				{
					if ( room.mCellBounds.Contains( itemPoint ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tProposed item room at " + itemPoint +"intersects with room " + room.mName + ".  Making sourceRoom " + sourceRoom.mName + " into the item room instead." );
						// If that cell is taken, the item goes into the corridor's own cell at
						// item1, given as an offset from mPoint1, and no room is added.
						sourceRoom.AddItem( itemPool, item1.X - sourceRoom.mPoint1.X );
						return;
					}
				}
			}
			else
			{
				bool blocked = false;

				/*
				 * Randomly pick which X direction to go
				 */
				if ( mRandom.NextDouble() < 0.5 )
					direction = -1;
				else
					direction = 1;


				int firstY = item1.Y;

				/*
				 * Determine where we're going along the shaft, starting from item1 to item2
				 */
				int shaftYDirection = 0;
				if ( item1.Y > item2.Y )
					shaftYDirection = -1;
				else
					shaftYDirection = 1;

				// Each pass tests the cell beside item1 at firstY on the current side, then on the
				// other side, and the last side tried carries into the next pass. When both sides
				// are occupied, firstY steps one cell toward item2, and the loop repeats while the
				// condition's Y range still holds.
				do
				{
					itemPoint.X = item1.X + direction;
					itemPoint.Y = firstY;

					blocked = false;
					foreach ( THSecretWorldRoom room in mRooms )
					{
						if ( room.mCellBounds.Contains( itemPoint ) )
							blocked = true;
					}

					if ( blocked )
					{
						direction = -direction;
						itemPoint.X = item1.X + direction;

						blocked = false;
						foreach ( THSecretWorldRoom room in mRooms )
						{
							if ( room.mCellBounds.Contains( itemPoint ) )
								blocked = true;
						}
					}

					if ( blocked )
					{
						THDebug.Print( "WORLDGEN: \t\t\tBlocked trying to add item room at y = " + itemPoint.Y + "; moving along shaft." );
						firstY += shaftYDirection;
					}

				} while ( blocked && ( ( firstY >= item2.Y ) && ( firstY <= item1.Y ) ) );

				if ( blocked )
				{
					THDebug.Print( "WORLDGEN: \t\t\tNo room for proposed item room on shaft " + sourceRoom.mName + ";  placing item directly into room room instead." );
					// Same fallback as for corridors: the item is placed inside the shaft at
					// item1's offset from mPoint1.
					sourceRoom.AddItem( itemPool, item1.Y - sourceRoom.mPoint1.Y );
					return;
				}
			}

			THDebug.Print( "WORLDGEN: \t\t\tFound place for additional item room at " + itemPoint );

			// The new one-cell room is typed PRIMARYITEM and given an item, so
			// AttemptToConnectAdjacentRooms and the source searches above skip it.
			THSecretWorldRoom newRoom = AddRoom( itemPoint, itemPoint, THSecretWorldRoomType.PRIMARYITEM );

			newRoom.mPreviousRoom = sourceRoom;

			newRoom.mConnectingRooms.Add( sourceRoom );
			sourceRoom.mConnectingRooms.Add( newRoom );

			int index = mRooms.IndexOf( sourceRoom );

			mRooms.Remove( newRoom );
			mRooms.Insert( index + 1, newRoom );

			newRoom.AddItem( itemPool, 0 );

			// direction > 0 puts the item room to the right of its source, so its door is on the
			// Left wall.
			if ( direction > 0 )
				AddDoor( newRoom, itemPoint, THCollisionDirs.Left );
			else
				AddDoor( newRoom, itemPoint, THCollisionDirs.Right );
		}

		//******************************************************************************
		//* GENERATEADDITIONALROOMS
		//******************************************************************************
		internal void GenerateAdditionalRooms()
		{
			THDebug.Print( "WORLDGEN: \tAdding additional rooms." );

			// Each attempt may give up, so fewer rooms than this count can be added. Shafts and
			// corridors alternate, starting from a random first choice.
			int numAdditionalRooms = mRandom.Next( mSecretWorldData.mMinAdditionalRooms, mSecretWorldData.mMaxAdditionalRooms + 1 );

			THDebug.Print( "WORLDGEN: \t\tGenerating a total of " + numAdditionalRooms + " additional rooms." );

			bool generateShaft;

			if ( mRandom.NextDouble() <= 0.5 )
				generateShaft = true;
			else
				generateShaft = false;

			while ( numAdditionalRooms > 0 )
			{
				numAdditionalRooms--;

				if ( generateShaft )
					GenerateAdditionalShaft();
				else
					GenerateAdditionalCorridor();

				generateShaft = !generateShaft;
			}

			/*
			 * Generate one additional item room
			 */
			GenerateAdditionalItemRoom( "SecondaryItem" );
		}

		//******************************************************************************
		//* ATTEMPTTOCONNECTADJACENTROOMS
		//******************************************************************************
		internal void AttemptToConnectAdjacentRooms( THSecretWorldRoom sourceRoom, Point point )
		{
			// A single draw decides whether the new room's end tries to join a neighbour at all.
			if ( mRandom.NextDouble() <= mSecretWorldData.mConnectAdjacentRoomsChance )
			{
				List<THSecretWorldRoom> adjacentRooms = new List<THSecretWorldRoom>();

				if ( CollectAdjacentRooms( sourceRoom, point, adjacentRooms ) )
				{
					bool connected = false;

					// Candidates are tried in random order. Item rooms, rooms already linked
					// (including the source's parent) and rooms where no door could be added are
					// dropped, until one link succeeds or none remain.
					while ( !connected && adjacentRooms.Count > 0 )
					{
						int roomIndex = mRandom.Next( adjacentRooms.Count );
						THSecretWorldRoom room = adjacentRooms[ roomIndex ];

						if ( ( room.mType == THSecretWorldRoomType.PRIMARYITEM )
							|| ( room.mConnectingRooms.Contains( sourceRoom ) ) )
						{
							adjacentRooms.Remove( room );
						}
						else
						{
							bool connectedNow = false;
							THDebug.Print( "WORLDGEN: \t\t\tConnecting " + sourceRoom.mName + " to " + room.mName );

							// Cell-bounds Bottom and Right are exclusive, so Top >= Bottom means
							// the candidate lies wholly below. The door goes on that wall of the
							// source at point, and AddDoor pairs it with whichever room holds the
							// cell across that wall.
							if( room.mCellBounds.Top >= sourceRoom.mCellBounds.Bottom )			// room starts at bottom or past the source room
								connectedNow = AddDoor( sourceRoom, point, THCollisionDirs.Bottom );
							else if ( room.mCellBounds.Bottom <= sourceRoom.mCellBounds.Top )	// room ends at top or before the source room
								connectedNow = AddDoor( sourceRoom, point, THCollisionDirs.Top );
							else if ( room.mCellBounds.Left >= sourceRoom.mCellBounds.Right )	// room starts at right or past the source room
								connectedNow = AddDoor( sourceRoom, point, THCollisionDirs.Right );
							else if ( room.mCellBounds.Right <= sourceRoom.mCellBounds.Left )	// room ends at left or before the source room
								connectedNow = AddDoor( sourceRoom, point, THCollisionDirs.Left );

							// Mutual links are added only when AddDoor succeeds; AddDoor itself
							// never touches mConnectingRooms.
							if ( connectedNow )
							{
								room.mConnectingRooms.Add( sourceRoom );
								sourceRoom.mConnectingRooms.Add( room );
							}
							else
							{
								adjacentRooms.Remove( room );
								continue;
							}

							connected = true;
						}
					}
				}
			}
		}

		//******************************************************************************
		//* GETROOMCONTAININGCELL.  Return the room whose cell bounds contain the cell
		//******************************************************************************
		private THSecretWorldRoom GetRoomContainingCell( Point cell )
		{
			// Returns the first match in mRooms order, or null when no room holds the cell.
			// AddDoor uses the result directly, so any cell it asks about must lie in a room.
			foreach ( THSecretWorldRoom room in mRooms )
			{
				if ( room.mCellBounds.Contains( cell ) )
					return room;
			}

			return null;
		}

		//******************************************************************************
		//* REMOVEROOM
		//******************************************************************************
		internal void RemoveRoom( THSecretWorldRoom room )
		{
			THDebug.Print( "WORLDGEN: \t\tRemoving room " + room.mName );

			// For each of the room's doors, the first connecting room that also holds that door
			// object loses it, along with its back link, and the door then leaves mDoorObjects.
			// The room is removed from mRooms but stays in mRoomsByType.
			foreach ( THSecretDoorInfo door in room.mDoors )
			{
				foreach ( THSecretWorldRoom connectingRoom in room.mConnectingRooms )
				{
					if ( connectingRoom.RemoveDoor( door.mDoorObject ) )
					{
						THDebug.Print( "WORLDGEN: \t\t\tRemoving connecting door " + door.mDoorObject.mName + " going to room " + connectingRoom.mName );
						if ( connectingRoom.mConnectingRooms.Contains( room ) )
							connectingRoom.mConnectingRooms.Remove( room );
						break;
					}
				}

				THDebug.Print( "WORLDGEN: \t\t\tRemoving door " + door.mDoorObject.mName + " from the global list of doors." );

				mDoorObjects.Remove( door.mDoorObject );
			}

			mRooms.Remove( room );
		}

		//******************************************************************************
		//* REMOVEDEADENDROOMS
		//******************************************************************************
		internal void RemoveDeadEndRooms()
		{
			THDebug.Print( "WORLDGEN: \tRemoving dead end rooms." );

			// Removing a dead end can turn its neighbour into one, so collection repeats until
			// none remain. Example: a corridor whose only other link is a blind shaft is removed
			// on the pass after the shaft.
			List<THSecretWorldRoom> deadEndRooms = CollectDeadEndRooms();

			do
			{
				foreach ( THSecretWorldRoom room in deadEndRooms )
				{
					RemoveRoom( room );
				}

				deadEndRooms = CollectDeadEndRooms();

			} while ( deadEndRooms.Count > 0 );
		}

		//******************************************************************************
		//* COLLECTDEADENDROOMS.  Return all rooms after the first that connect to only
		//* one other room and hold no items
		//******************************************************************************
		public List<THSecretWorldRoom> CollectDeadEndRooms()
		{
			List<THSecretWorldRoom> outRooms = new List<THSecretWorldRoom>();

			// Starting at 1 keeps the entrance room; rooms holding items are also kept.
			for ( int roomNum = 1; roomNum < mRooms.Count; roomNum++ )
			{
				THSecretWorldRoom room = mRooms[ roomNum ];

				if ( room.mConnectingRooms.Count == 1 && room.mItemCount == 0 )
					outRooms.Add( room );
			}

			return outRooms;
		}

		//******************************************************************************
		//* COLLECTOVERGROWNROOMS.  Passed nothing, return any rooms that have an edge cell
		//* without a door on it
		//******************************************************************************
		public List<THSecretWorldRoom> CollectOvergrownRooms()
		{
			List<THSecretWorldRoom> overgrownCells = new List<THSecretWorldRoom>();

			for ( int roomNum = 0; roomNum < mRooms.Count; roomNum++ )
			{
				THSecretWorldRoom room = mRooms[ roomNum ];

				// A room counts as overgrown when its first or last cell has neither a door nor an
				// item pool; each room is listed at most once.
				if ( room.mCells[ 0 ].mDoorWalls == THCollisionDirs.None && ( room.mCells[ 0 ].mItemPool == null ) )
					overgrownCells.Add( room );

				else if ( ( ( room.mCells[ room.mCells.Length - 1 ].mDoorWalls == THCollisionDirs.None )
					&& room.mCells[ room.mCells.Length - 1 ].mItemPool == null )
				)
				{
					overgrownCells.Add( room );
				}

			}

			return overgrownCells;
		}

		//******************************************************************************
		//* PRUNEOVERGROWNROOMS
		//******************************************************************************
		internal void PruneOvergrownRooms()
		{
			THDebug.Print( "WORLDGEN: \tPruning overgrown rooms." );

			List<THSecretWorldRoom> overgrownRooms = CollectOvergrownRooms();

			foreach(THSecretWorldRoom room in overgrownRooms )
			{
				// Cells are trimmed from each end until a cell with a door or an item pool is
				// reached. Example: four cells with doors only on the middle two lose the first
				// cell and the last.
				while ( ( room.mCells.Length != 0 )
						&& ( room.mCells[ 0 ].mDoorWalls == THCollisionDirs.None )
						&& ( room.mCells[ 0 ].mItemPool == null ) )
				{
					room.DeleteFirstCell();
				}

				while ( ( room.mCells.Length > 0 )
						&& ( room.mCells[ room.mCells.Length - 1 ].mDoorWalls == THCollisionDirs.None )
						&& ( room.mCells[ room.mCells.Length - 1 ].mItemPool == null ) )
				{
					room.DeleteLastCell();
				}
			}
		}
		//******************************************************************************
		//* COLLECTADJACENTROOMS.  Passed a position in the secret world grid, check all adjacent
		//* cells and put any that are valid into outRooms.  Returns true if any are valid 
		//******************************************************************************
		public bool CollectAdjacentRooms( THSecretWorldRoom sourceRoom, Point point, List<THSecretWorldRoom> outRooms )
		{
			bool result = false;

			Point left, right, up, down;

			// Only the four orthogonal neighbours of point are checked. A room touching several of
			// them is still added once, and outRooms is appended to, not cleared.
			down = up = right = left = point;

			left.X--;
			right.X++;
			up.Y--;
			down.Y++;

			foreach ( THSecretWorldRoom room in mRooms )
			{
				if ( room == sourceRoom )
					continue;
				
				if ( room.mCellBounds.Contains( left ) || room.mCellBounds.Contains( right ) || room.mCellBounds.Contains( up ) || room.mCellBounds.Contains( down ) )
				{
					result = true;

					outRooms.Add( room );

				}
			}

			return result;
		}

		//******************************************************************************
		//* CONVERTENDPOINTSTOCELLBOUNDS.
		//******************************************************************************
		public static Rectangle ConvertEndpointsToCellBounds( Point point1, Point point2 )
		{
			//******************************************************************************
			//* Make sure point1 and point2 are in increasing x, y value
			//******************************************************************************
			if ( point2.X < point1.X )
			{
				Point temp = point1;
				point1 = point2;
				point2 = temp;

			}
			else if ( point2.Y < point1.Y )
			{
				Point temp = point1;
				point1 = point2;
				point2 = temp;
			}

			// Width and height count both endpoints. Example: (3,5) and (3,2) swap to give
			// Rectangle(3, 2, 1, 4). The endpoints are expected to share a row or a column, since
			// Y is compared only when the X order is already right.
			return new Rectangle( point1.X, point1.Y, point2.X - point1.X + 1, point2.Y - point1.Y + 1 );

		}

		//******************************************************************************
		//* CONVERTCELLBOUNDSTOPIXELBOUNDS.  Takes an X,Y pos in secret world cells and expands it to pixels
		//******************************************************************************
		public static Rectangle ConvertCellBoundsToPixelBounds( Rectangle cellBounds )
		{
			// Example: cell bounds (-1, 2, 1, 1) become (-480, 544, 480, 272).
			return new Rectangle( cellBounds.X * 480, cellBounds.Y * 272, cellBounds.Width * 480, cellBounds.Height * 272 );
		}

		//******************************************************************************
		//* ADDROOM.  Adds a new room between the two endpoints to the mRooms list
		//******************************************************************************
		private THSecretWorldRoom AddRoom( Point point1, Point point2, THSecretWorldRoomType roomType )
		{
			//******************************************************************************
			//* Make sure point1 and point2 are in increasing x, y value
			//******************************************************************************
			if ( point2.X < point1.X )
			{
				Point temp = point1;
				point1 = point2;
				point2 = temp;
			}
			else if ( point2.Y < point1.Y )
			{
				Point temp = point1;
				point1 = point2;
				point2 = temp;
			}

			//******************************************************************************
			//* Add the row
			//******************************************************************************
			THSecretWorldRoom room = new THSecretWorldRoom();
			// The name uses the room count at creation, so it does not track the room's later
			// position in mRooms.
			room.mName = mSecretArea.GetName() + "Room" + mRooms.Count;
			room.SetEndPoints( point1, point2 );
			room.mType = roomType;
			THDebug.Print( "WORLDGEN: \t\t\tAdding " + room.mName + " between " + room.mPoint1.X +"," + room.mPoint1.Y+ " and " + room.mPoint2.X +"," + room.mPoint2.Y );
			mRooms.Add( room );

			// The per-type list is created on first use.
			if ( !mRoomsByType.ContainsKey( roomType ) )
				mRoomsByType[ roomType ] = new List<THSecretWorldRoom>();

			mRoomsByType[ roomType ].Add( room );

			return room;
		}

		//******************************************************************************
		//* ADDDOOR
		//******************************************************************************
		private bool AddDoor( THSecretWorldRoom room, Point position, THCollisionDirs wall )
		{
			// Pixel rectangle of the cell at position. Example: position (2,1) gives (960, 272,
			// 480, 272).
			Rectangle cellBounds = new Rectangle( position.X * 480, position.Y * 272, 480, 272 );

			bool addedNewDoor = false;

			THMapObject mapDoor = new THMapObject();

			// The first door ever requested becomes the exit object back to the entrance. It gets
			// entrance-sized thickness against the given wall, is not paired with a neighbouring
			// room and is not added to mDoorObjects. Generate's first request is always for a Left
			// or Right wall. Example: Right at (0,0) gives x 464, y 160, size 16 by 48.
			if(mExitObject == null)
			{
				addedNewDoor = true;

				mExitObject = mapDoor;  // make the first door the exit door, we know its valid

				mExitObject.mType = THMapObjectType.SecretWorldEntrance;
				mExitObject.SetProperty( "DestinationDoor", mEntrance.mName );
				mExitObject.SetProperty( "DestinationRoom", mEntranceRoom );
				mExitObject.mName = mSecretArea.GetName() + "Entrance";
				mExitObject.SetProperty( "Wall", wall.ToString() );

				switch(wall)
				{
					case THCollisionDirs.Bottom | THCollisionDirs.Left:
						break;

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
						mExitObject.mObjectData.mYPixels = cellBounds.Top;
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
				// Ordinary doors are named by the current door count and are kept only if the room
				// across the wall accepts a matching door on its facing wall.
				string doorName = mSecretArea.GetName() + "Door" + mDoorObjects.Count;

				mapDoor.mType = THMapObjectType.Door;
				mapDoor.mName = doorName;

				switch ( wall )
				{
					case THCollisionDirs.Left:

						Point oppositeCell = new Point( position.X - 1, position.Y );

						addedNewDoor = GetRoomContainingCell( oppositeCell ).AddDoor( mapDoor, oppositeCell, THCollisionDirs.Right );

						if( addedNewDoor )
						{
							// The door straddles the shared edge by half its width on each side.
							// Example: position (2,1) on the Left wall gives x 912 to 1008 and y
							// 432.
							mapDoor.mObjectData.mXPixels = cellBounds.X - HORIZONTAL_DOOR_WIDTH / 2;
							mapDoor.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
							mapDoor.mObjectData.mWidthPixels = HORIZONTAL_DOOR_WIDTH;
							mapDoor.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
						}
						break;

					case THCollisionDirs.Right:

						Point oppositeCellRight = new Point( position.X + 1, position.Y );

						addedNewDoor = GetRoomContainingCell( oppositeCellRight ).AddDoor( mapDoor, oppositeCellRight, THCollisionDirs.Left );

						if( addedNewDoor )
						{
							mapDoor.mObjectData.mXPixels = cellBounds.Right - HORIZONTAL_DOOR_WIDTH / 2;
							mapDoor.mObjectData.mYPixels = cellBounds.Y + HORIZONTAL_DOOR_Y_POS;
							mapDoor.mObjectData.mWidthPixels = HORIZONTAL_DOOR_WIDTH;
							mapDoor.mObjectData.mHeightPixels = HORIZONTAL_DOOR_HEIGHT;
						}
						break;

					case THCollisionDirs.Top:

						Point oppositeCellTop = new Point( position.X, position.Y - 1 );

						addedNewDoor = GetRoomContainingCell( oppositeCellTop ).AddDoor( mapDoor, oppositeCellTop, THCollisionDirs.Bottom );
						
						if( addedNewDoor )
						{
							mapDoor.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
							// Top and bottom doors straddle the shared edge vertically in the same
							// way.
							mapDoor.mObjectData.mYPixels = cellBounds.Y - VERTICAL_DOOR_HEIGHT / 2;
							mapDoor.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
							mapDoor.mObjectData.mHeightPixels = VERTICAL_DOOR_HEIGHT;
						}

						break;

					case THCollisionDirs.Bottom:

						Point oppositeCellBottom = new Point( position.X, position.Y + 1 );

						addedNewDoor = GetRoomContainingCell( oppositeCellBottom ).AddDoor( mapDoor, oppositeCellBottom, THCollisionDirs.Top );
						if( addedNewDoor )
						{
							mapDoor.mObjectData.mXPixels = cellBounds.X + VERTICAL_DOOR_X_POS;
							mapDoor.mObjectData.mYPixels = cellBounds.Bottom - VERTICAL_DOOR_HEIGHT / 2;
							mapDoor.mObjectData.mWidthPixels = VERTICAL_DOOR_WIDTH;
							mapDoor.mObjectData.mHeightPixels = VERTICAL_DOOR_HEIGHT;
						}

						break;
					default:
						break;
				}

				if(addedNewDoor)
				{
					mapDoor.SetProperty( "Animation", mDoorAnimation );
					mDoorObjects.Add( mapDoor );
				}
			}

			// The requesting room records the door only after the pairing has succeeded, so both
			// sides agree; the exit object is held by this room alone.
			if( addedNewDoor )
			{
				room.AddDoor( mapDoor, position, wall );
			}

			return addedNewDoor;
		}
	}
}
