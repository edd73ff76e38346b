/*
 * Two states, CLOSE (0, the default) and OPEN (1).
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using Microsoft.Xna.Framework.Audio;
using THLib.Core;

namespace WelveRex
{
	internal enum THVolgState
	{
		CLOSE,
		OPEN
	};
}
