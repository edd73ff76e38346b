/*
 * Holds a rectangular room on the map grid as a cell position and a size, with each field written
 * as an XML attribute. The parameterless constructor lets the XML serializer create the object
 * before filling its fields. Equality and hashing use only the position, so List.Contains treats
 * rooms at the same cell as one room whatever their size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public class THAutoMapRoom : IEquatable<THAutoMapRoom>
    {
        /****************************************************************
         * data
         ***************************************************************/

        [System.Xml.Serialization.XmlAttribute("mX")]
        public int mX;                     // Map matrix location
        [System.Xml.Serialization.XmlAttribute("mY")]
        public int mY;
        [System.Xml.Serialization.XmlAttribute("mWidth")]
        public int mWidth;                   // Width and height of the room in map cells.
        [System.Xml.Serialization.XmlAttribute("mHeight")]
        public int mHeight;

        public THAutoMapRoom() { }

        public THAutoMapRoom(int x, int y, int width, int height)
        {
            mX = x;
            mY = y;
            mWidth = width;
            mHeight = height;
        }
        /****************************************************************
         * function
         ***************************************************************/
        /************************************************************//**
			* @brief   Returns the bounds of the room
			* @return  Rectangle
			****************************************************************/
        public Rectangle GetBounds()
        {
            // The XNA Rectangle takes x, y, width, height, so Right is mX + mWidth and Bottom is
            // mY + mHeight.
            return new Rectangle(this.mX, this.mY, this.mWidth, this.mHeight);
        }



        /************************************************************//**
			* @brief these functions are necessary to implement List.Contains
			****************************************************************/
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any object that is not a room becomes null here, and the typed overload then returns
            // false.
            THAutoMapRoom mapRoomObj = obj as THAutoMapRoom;

            return Equals(mapRoomObj);
        }


        public bool Equals(THAutoMapRoom room)
        {
            if (room == null)
            {
                return false;
            }

            // Width and height are not compared.
            return (this.mX == room.mX) && (this.mY == room.mY);
        }


        public override int GetHashCode()
        {
            // For example, mX = 2 and mY = 3 give 2 << 16 | 3 = 131075; only fields that Equals
            // compares are used, so equal rooms hash equally.
            return this.mX << 16 | this.mY;
        }
    }

}
