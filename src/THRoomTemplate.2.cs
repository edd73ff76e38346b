/*
 * Groups screen stamps under one template name and hands out random ones. AddStamp files each
 * stamp both in a per-position list and in a flat list. It clears the visual-only flag once any
 * stamp has a position other than "Visual". The GetRandomStamp overloads pick from one position,
 * from one position minus the stamps that block the cell's doors, or from every stamp.
 */
namespace WelveRex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class THRoomTemplate
    {
        private String mName;
        private Dictionary<String, List<THScreenStamp>> mStampsByPosition = new Dictionary<string, List<THScreenStamp>>();
        private List<THScreenStamp> mAllStamps = new List<THScreenStamp>();
        /// <summary>
        /// Starts true, so a template that never receives a stamp also counts as visual-only.
        /// </summary>
        private bool mHasOnlyVisualStamps = true;

        public THRoomTemplate(String name)
        {
            mName = name;
        }

        public String GetName()
        {
            return mName;
        }

        public bool HasOnlyVisualStamps()
        {
            return mHasOnlyVisualStamps;
        }

        internal void AddStamp(THScreenStamp stamp, string position)
        {
            if (!mStampsByPosition.ContainsKey(position))
            {
                mStampsByPosition[position] = new List<THScreenStamp>();
            }
            mStampsByPosition[position].Add(stamp);
            mAllStamps.Add(stamp);
            // Exact, case-sensitive match, so a position of "visual" would also clear the flag.
            if (position != "Visual") {
                mHasOnlyVisualStamps = false;
            }
        }

        public THScreenStamp GetRandomStamp(THFastRandom random, ref THSecretWorldCell cell, string position)
        {
            if (mStampsByPosition.ContainsKey(position))
            {
                List<THScreenStamp> validStamps;
                validStamps = mStampsByPosition[position];

                if (cell.mDoorWalls != THCollisionDirs.NONE)
                {
                    // If there are blocked doors, exclude stamps that block them.
                    List<THScreenStamp> availableStamps = new List<THScreenStamp>();
                    foreach (THScreenStamp candidateStamp in validStamps)
                    {
                        // Keeps a stamp only if none of its blocked-door bits overlaps the cell's
                        // door bits. For a cell with Left and Top doors, a stamp blocking Right
                        // stays and one blocking Top is dropped.
                        if ((candidateStamp.mBlockedDoors & cell.mDoorWalls) == 0)
                        {
                            availableStamps.Add(candidateStamp);
                        }
                    }
                    if (availableStamps.Count == 0)
                    {
                        // No stamp leaves the cell's doors open.
                        return null;
                    }
                    validStamps = availableStamps;
                }

                int stampIndex = random.Next(0, validStamps.Count);
                return validStamps[stampIndex];
            }
            // An unknown position yields null rather than throwing, and callers treat null as no
            // match.
            return null;
        }

        public THScreenStamp GetRandomStamp(THFastRandom random, String position)
        {
            if (mStampsByPosition.ContainsKey(position))
            {
                List<THScreenStamp> validStamps;
                validStamps = mStampsByPosition[position];

                int stampIndex = random.Next(0, validStamps.Count);
                return validStamps[stampIndex];
            }
            return null;
        }

        /// <summary>
        /// Indexing an empty flat list throws, so this needs at least one added stamp.
        /// </summary>
        public THScreenStamp GetRandomStamp(THFastRandom random)
        {
            int stampIndex = random.Next(0, mAllStamps.Count);
            return mAllStamps[stampIndex];
        }

        /// <summary>
        /// Returns the live list rather than a copy; THSecretArea copies its elements out with
        /// AddRange.
        /// </summary>
        public List<THScreenStamp> GetAllStamps()
        {
            return mAllStamps;
        }
    }
}
