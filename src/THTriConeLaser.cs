/*
 * Struct that wraps a single public laser field named mLaser.
 */
using THLib;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	internal struct THTriConeLaser
	{
		public THLaser mLaser;
	}
}
