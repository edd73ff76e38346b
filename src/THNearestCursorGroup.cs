using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THNearestCursorGroup : THSequentialCursorGroup
    {
		private const float DIRECTION_EPSILON = 0.15f;

		/// <summary>
		/// Similar to a sequential cursor group, but this one
		/// resolves direction inputs based on the cursors that
		/// are closest to the currently selected cursor
		/// </summary>
		/// <param name="parentWindow"></param>
		public THNearestCursorGroup(THWindow parentWindow)
			: base(parentWindow)
		{
		}

		/// <summary>
		/// Returns the index of the nearest stop in the pressed direction, or -1 if none qualifies.
		/// mCursorIndex must be a valid stop.
		/// </summary>
		private int GetNearestCursor(THInputActions action)
		{
			RectangleF bounds = mCursorStops[mCursorIndex].GetBounds();

			//
			// Use a vector to indicate which direction we're moving
			//
			Vector2 direction;
			if (action == THInputActions.Left)
			{
				direction = -Vector2.UnitX;
			}
			else if (action == THInputActions.Right)
			{
				direction = Vector2.UnitX;
			}
			else if (action == THInputActions.Up)
			{
				direction = -Vector2.UnitY;
			}
			else
			{
				direction = Vector2.UnitY;
			}

			//
			// The first step is to create a list of cursors that lie in the general 
			// direction that the user has specfied relative to the currently selected
			// cursor.
			//
			List<int> qualifiedCursors = new List<int>();
			for (int i = 0; i < mCursorStops.Count; i++)
			{
				if (i != mCursorIndex)
				{
					RectangleF otherBounds = mCursorStops[i].GetBounds();
					Vector2 distance = otherBounds.Location - bounds.Location;
					distance.Normalize();


					//
					// Make sure that the candidate cursor is in the  
					// direction of the input
					//
					float dot = Vector2.Dot(distance, direction);
					// Horizontal moves only accept stops whose top edge is at exactly the same Y.
					// Vertical moves accept any stop lying anywhere toward that side, however far
					// off to the left or right.
					if (direction.X != 0)
					{
						if((distance.Y == 0) && ( dot > 0))
                        {
							qualifiedCursors.Add(i);
                        }
					}
					else if ((direction.Y != 0) && (dot > 0))
					{
						qualifiedCursors.Add(i);
					}


				}
			}

			//
			// From the qualified list, find the smallest distance
			// 
			int nearestIndex = -1;
			// Distance is measured between top-left corners. The comparison is strict, so on a tie
			// the lower index wins.
			float nearestDist = float.MaxValue;
			foreach (int q in qualifiedCursors)
            {
				RectangleF otherBounds = mCursorStops[q].GetBounds();
				Vector2 distance = otherBounds.Location - bounds.Location;
				float len = distance.Length();

				if (len < nearestDist)
				{
					nearestDist = len;
					nearestIndex = q;
				}
			}


			// With no candidate, -1 leaves the cursor where it is. Unlike the sequential group, it
			// never wraps around.
			return nearestIndex;
		}

		public override void ScrollCursor()
		{
			if (mCursorStops.Count > 0)
			{
				int newCursor = -1;
				// Only one direction is handled per frame, in the order Left, Right, Up, Down.
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
				{
					newCursor = GetNearestCursor(THInputActions.Left);
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
				{
					newCursor = GetNearestCursor(THInputActions.Right);
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
				{
					newCursor = GetNearestCursor(THInputActions.Up);
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
				{
					newCursor = GetNearestCursor(THInputActions.Down);
				}

				if (newCursor != -1)
				{
					SetCursorAtStop(newCursor, true);
				}
					
			}
		}
	}
}
