/*
 * Delegate that takes a tile array and an index into it and returns nothing.
 */
using THLib;

namespace WelveRex
{
	internal delegate void THTileDelegate(THTileMapTile[] tiles, int index);
}
