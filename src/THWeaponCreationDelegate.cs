/*
 * Delegate signature for building a weapon from a content manager, weapon data, sprite data and a
 * texture.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using THLib;

namespace WelveRex
{
	internal delegate THWeapon THWeaponCreationDelegate(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture);
}
