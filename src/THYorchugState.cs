/*
 * Two states, IDLE (the default 0) and FIRE (1).
 */
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib;
using THLib.Adapter;
using AnotherEngine.Helper;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	internal enum THYorchugState
	{
		IDLE,
		FIRE
	};
}
