/*
 * Defines two state enums: a spawn cycle of idle, dive and rise, and an idle-or-fire state.
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using THLib.Log;
using Microsoft.Xna.Framework.Audio;
using THLib.Helper;

namespace WelveRex
{
	internal enum THSpitBugBossSpawnState
	{
		IDLE,
		DIVE,
		RISE,
	};

	internal enum THSpitBugState
	{
		IDLE,
		FIRE
	}
}
