using System;
using System.Collections.Generic;

namespace WelveRex
{
    /// <summary>
    /// Two doors are equal when they share a map cell and the same wall, so a door found on either
    /// side of the same cell and wall is treated as one entry in a list.
    /// </summary>
    public class THAutoMapDoor : IEquatable<THAutoMapDoor>
    {
        /****************************************************************
         * data
         ***************************************************************/

        [System.Xml.Serialization.XmlAttribute("mX")]
        public int mX;        // Specify the map matrix data unit position.
        [System.Xml.Serialization.XmlAttribute("mY")]
        public int mY;
        public THCollisionDirs mWall;    // Specify the direction of the wall where the door is located.

        public THAutoMapDoor() { }

        public THAutoMapDoor(int x, int y, THCollisionDirs wall)
        {
            mX = x;
            mY = y;
            mWall = wall;
        }

        /****************************************************************
         * function
         ***************************************************************/
        /************************************************************//**
			* These functions are necessary to implement List.Contains
			*
			* @brief    To determine if two doors are at the same position
			* on the same wall
			****************************************************************/
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A non-door object becomes null here, and the typed Equals then returns false.
            THAutoMapDoor pointStructObj = obj as THAutoMapDoor;

            return Equals(pointStructObj);
        }


        public bool Equals(THAutoMapDoor door)
        {
            if (door == null)
            {
                return false;
            }

            return (this.mX == door.mX) && (this.mY == door.mY) && (this.mWall == door.mWall);
        }


        public override int GetHashCode()
        {
            // Equal doors always share a hash, since it uses only the compared fields; for
            // example, x 1, y 2 and a wall value of 3 give 0x01000203.
            return this.mX << 24 | this.mY << 8 | (Int32)this.mWall;
        }

    }
}
