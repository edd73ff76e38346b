/*
 * Tile collision shape kinds; INVALID is 0, so it is the default value.
 */
using THLib;

namespace WelveRex
{
	public enum THTileCollisionShape
	{
		INVALID,
		SQUARE,
		PIXEL
	};
}
