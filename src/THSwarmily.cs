/*
 * Defines a parent state of idle or fire and a child state that cycles through idle, dive and
 * rise.
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using Microsoft.Xna.Framework.Audio;
using THLib.Log;
using THLib.Helper;

namespace WelveRex
{
	internal enum THSwarmilyParentState
	{
		IDLE,
		FIRE,
	};

	internal enum THSwarmilyChildState
	{
		IDLE,
		DIVE,
		RISE,
	};
}
