/*
 * Groups screen stamps under one template name and hands out random picks from them. AddStamp
 * files each stamp in a per-position list and in a flat list. It clears the visual-only flag once
 * any stamp arrives with a position other than "Visual". The GetRandomStamp overloads draw from
 * one position's list, optionally filtered by a cell's door walls, or from the flat list. The
 * position-based overloads return null for a position that was never added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WelveRex;

namespace WelveRex
{
    // A 'template' is a logical part that contains multiple screenstamps.
    class THRoomTemplate
    {
        string mName;
        /// <summary>
        /// Lists are created only inside AddStamp together with their first stamp, so every list
        /// reached through a present key is non-empty.
        /// </summary>
        Dictionary<string, List<THScreenStamp>> mStampsByPosition = new Dictionary<string, List<THScreenStamp>>();
        List<THScreenStamp> mAllStamps = new List<THScreenStamp>();

        /// <summary>
        /// Stays true for a template that has no stamps at all.
        /// </summary>
        bool mHasOnlyVisualStamps = true;

        public THRoomTemplate( string name )
        {
            mName = name;
        }

        public string GetName()
        {
            return mName;
        }

        public bool HasOnlyVisualStamps()
        {
            return mHasOnlyVisualStamps;
        }

        internal void AddStamp( THScreenStamp stamp, string position )
        {
            if( !mStampsByPosition.ContainsKey( position ) )
            {
                mStampsByPosition[position] = new List<THScreenStamp>();
            }

            mStampsByPosition[position].Add( stamp );
            mAllStamps.Add( stamp );

            if( position != "Visual" )
            {
                mHasOnlyVisualStamps = false;
            }
        }

        public THScreenStamp GetRandomStamp( THFastRandom random, ref THSecretWorldCell cell, string position )
        {
            if( mStampsByPosition.ContainsKey( position ) )
            {
                List<THScreenStamp> validStamps = mStampsByPosition[position];
                // Keeps a stamp only if none of its blocked doors falls on a wall where the cell
                // has a door. With cell doors Left|Top, a stamp blocking Top is dropped and one
                // blocking Right is kept.
                if( cell.mDoorWalls != THCollisionDirs.None )
                {
                    List<THScreenStamp> doorValidStamps = new List<THScreenStamp>();
                    foreach( THScreenStamp stamp in validStamps )
                    {
                        if( ( stamp.mBlockedDoors & cell.mDoorWalls ) == THCollisionDirs.None )
                        {
                            doorValidStamps.Add( stamp );
                        }
                    }

                    // Null here means the position exists but every stamp on it blocks one of the
                    // cell's doors.
                    if( doorValidStamps.Count == 0 )
                    {
                        return null;
                    }

                    validStamps = doorValidStamps;
                }

                int index = random.Next( 0, validStamps.Count );
                return validStamps[index];
            }

            return null;
        }

        public THScreenStamp GetRandomStamp( THFastRandom random, string position )
        {
            if( mStampsByPosition.ContainsKey( position ) )
            {
                List<THScreenStamp> stamps = mStampsByPosition[position];
                int index = random.Next( 0, stamps.Count );
                return stamps[index];
            }

            return null;
        }

        /// <summary>
        /// Draws from every stamp regardless of position, "Visual" ones included; if no stamp was
        /// added, indexing the empty list fails.
        /// </summary>
        public THScreenStamp GetRandomStamp( THFastRandom random )
        {
            int index = random.Next( 0, mAllStamps.Count );
            return mAllStamps[index];
        }

        public List<THScreenStamp> GetAllStamps()
        {
            return mAllStamps;
        }
    }
}
