/*
 * Describes a door by map cell coordinates and wall side, with coordinates stored as XML
 * attributes; doors compare equal when all three values match, so they can serve as hash keys.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public class THAutoMapDoor : IEquatable<THAutoMapDoor>
	{
		[XmlAttribute("mX")]
		public int mX;

		[XmlAttribute("mY")]
		public int mY;

		public THCollisionDirs mWall;

		public THAutoMapDoor()
		{
		}

		public THAutoMapDoor(int x, int y, THCollisionDirs wall)
		{
			this.mX = x;
			this.mY = y;
			this.mWall = wall;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			THAutoMapDoor THAutoMapDoor = obj as THAutoMapDoor;
			return this.Equals(THAutoMapDoor);
		}

		public bool Equals(THAutoMapDoor door)
		{
			if (door == null)
			{
				return false;
			}
			return this.mX == door.mX && this.mY == door.mY && this.mWall == door.mWall;
		}

		public override int GetHashCode()
		{
			// Example: x=1, y=2 gives 0x01000200 before the wall is ORed in.
			return this.mX << 24 | this.mY << 8 | (int)this.mWall;
		}
	}
}
