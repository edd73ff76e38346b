/*
 * Three tendril states, retracted, retracting and emerged, valued 0 to 2 in that order.
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	internal enum THTendrilsState
	{
		RETRACTED,
		RETRACTING,
		EMERGED
	};
}
