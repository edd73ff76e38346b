/*
 * Five states in declaration order: opening, a pause, open, closing and closed; OPENING is the
 * default 0.
 */
using THLib;
using Microsoft.Xna.Framework;
using THLib.Entity;
using THLib.Adapter;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	internal enum THWindowFrameState
	{
		OPENING,
		PAUSE1,
		OPEN,
		CLOSING,
		CLOSED
	};
}
