/*
 * Describes an auto-map room as a rectangle of x, y, width and height kept as XML attributes;
 * equality and hashing use only the position, so two rooms at the same corner count as equal
 * whatever their size.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public class THAutoMapRoom : IEquatable<THAutoMapRoom>
	{
		[XmlAttribute("mX")]
		public int mX;

		[XmlAttribute("mY")]
		public int mY;

		[XmlAttribute("mWidth")]
		public int mWidth;

		[XmlAttribute("mHeight")]
		public int mHeight;

		public THAutoMapRoom()
		{
		}

		public THAutoMapRoom(int x, int y, int width, int height)
		{
			this.mX = x;
			this.mY = y;
			this.mWidth = width;
			this.mHeight = height;
		}

		public Rectangle GetBounds()
		{
			return new Rectangle(this.mX, this.mY, this.mWidth, this.mHeight);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			THAutoMapRoom THAutoMapRoom = obj as THAutoMapRoom;
			return this.Equals(THAutoMapRoom);
		}

		public bool Equals(THAutoMapRoom room)
		{
			if (room == null)
			{
				return false;
			}
			return this.mX == room.mX && this.mY == room.mY;
		}

		public override int GetHashCode()
		{
			// Example: x=3, y=5 gives 3 << 16 | 5 = 196613.
			return this.mX << 16 | this.mY;
		}
	}
}
