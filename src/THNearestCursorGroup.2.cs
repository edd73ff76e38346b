/*
 * Moves a cursor between stops by choosing the closest stop in the pressed direction instead of
 * cycling in order. Positions are compared by the top-left corner of each stop's bounds. Y grows
 * downward, so Up is negative Y. When no stop qualifies, the cursor stays where it is.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    internal class THNearestCursorGroup : THSequentialCursorGroup
    {
        const float DIRECTION_EPSILON = 0.15f;

        public THNearestCursorGroup(THWindow parentWindow)
            : base(parentWindow)
        {
        }

        /// <summary>
        /// Returns the index of the closest stop in the given direction, or -1 if none qualifies.
        /// Any action other than Left, Right or Up is treated as Down. Requires a selected stop
        /// (mCursorIndex not -1).
        /// </summary>
        int GetNearestCursor(THInputActions action)
        {
            THUIComponent currentStop = mCursorStops[mCursorIndex];
            RectangleF currentPos = currentStop.GetBounds();

            Vector2 dirVec;
            if (action == THInputActions.Left)
            {
                dirVec = -Vector2.UnitX;
            }
            else if (action == THInputActions.Right)
            {
                dirVec = Vector2.UnitX;
            }
            else if (action == THInputActions.Up)
            {
                dirVec = -Vector2.UnitY;
            }
            else
            {
                dirVec = Vector2.UnitY;
            }

            List<int> candidateList = new List<int>();

            for (int i = 0; i < mCursorStops.Count; i++)
            {
                if (i == mCursorIndex)
                    continue;

                THUIComponent candidate = mCursorStops[i];
                RectangleF candidatePos = candidate.GetBounds();
                Vector2 candDirVec = (candidatePos.Location - currentPos.Location);

                candDirVec.Normalize();
                float candDot = Vector2.Dot(candDirVec, dirVec);

                //Only add candidates that are in line with the direction of movement.
                if (dirVec.X != 0)
                {
                    if (candDirVec.Y == 0 && candDot > 0)
                    {
                        candidateList.Add(i);
                    }
                }
                else if (dirVec.Y != 0)
                {
                    if (candDot > 0)
                    {
                        candidateList.Add(i);
                    }
                }
            }

            int candidateIndex = -1;
            float distance = Single.MaxValue;

            foreach (int index in candidateList)
            {
                THUIComponent candidate = mCursorStops[index];
                RectangleF candidatePos = candidate.GetBounds();
                Vector2 candVec = (candidatePos.Location - currentPos.Location);
                float dist = candVec.Length();

                // Straight-line distance picks the winner. The strict comparison keeps the lower
                // index when two stops are equally far.
                if (dist < distance)
                {
                    distance = dist;
                    candidateIndex = index;
                }
            }

            return candidateIndex;
        }

        public override void ScrollCursor()
        {
            if (mCursorStops.Count > 0)
            {
                int indexResult = -1;
                // Only one direction is handled per frame, checked in the order Left, Right, Up,
                // Down.
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
                {
                    indexResult = GetNearestCursor(THInputActions.Left);
                }
                else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
                {
                    indexResult = GetNearestCursor(THInputActions.Right);
                }
                else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
                {
                    indexResult = GetNearestCursor(THInputActions.Up);
                }
                else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
                {
                    indexResult = GetNearestCursor(THInputActions.Down);
                }

                if (indexResult != -1)
                {
                    SetCursorAtStop(indexResult, true);
                }
            }
        }
    }
}
