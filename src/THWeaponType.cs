/*
 * Three weapon categories, projectile, melee and spray, valued 0 to 2 in that order.
 */
using THLib;
using THLib.Adapter;
using THLib.Entity;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AnotherEngine.Helper;

namespace WelveRex
{
	public enum THWeaponType
	{
		PROJECTILE,
		MELEE,
		SPRAY
	}
}
