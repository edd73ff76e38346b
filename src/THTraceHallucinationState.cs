/*
 * Two states, idle and leave, with IDLE as the default value 0.
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using THLib.Helper;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	internal enum THTraceHallucinationState
	{
		IDLE,
		LEAVE,
	};
}
