/*
 * A consumable pickup that, when acquired, adds its item value, truncated to a whole number, to
 * the current save's glitch bomb count and then runs the base acquire logic; its movement is
 * inherited unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
	internal class THGlitchBombDrop : THConsumableItem
	{
		public THGlitchBombDrop(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position) : base(itemData, spriteData, texture, position)
		{
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			base.UpdateInternal(elapsedFrames);
		}

		public override void OnAcquire(THCharacter character)
		{
			THGame.mGame.GetCurrentSave().AddGlitchBombs((int)this.mItemData.mValue);
			base.OnAcquire(character);
		}
	}
}
