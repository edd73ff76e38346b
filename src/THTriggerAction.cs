/*
 * Kinds of action a trigger can perform, from showing a message to changing game state.
 */
using THLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using THLib.Adapter;
using THLib.Entity;

namespace WelveRex
{
	internal enum THTriggerAction
	{
		Message,
		Dialogue,
		InstaDeath,
		BiofluxVisions,
		CheckPoint,
		EnterFinalBossRoom,
		GameState,
	}
}
