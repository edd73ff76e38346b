/*
 * A consumable pickup that heals: on acquire it adds its item value, truncated to an integer, as
 * hit points to the acquiring character, then runs the base acquire logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
	internal class THHealthDrop : THConsumableItem
	{
		public THHealthDrop(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position) : base(itemData, spriteData, texture, position)
		{
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			base.UpdateInternal(elapsedFrames);
		}

		public override void OnAcquire(THCharacter character)
		{
			character.AddHitPoints((int)this.mItemData.mValue);
			base.OnAcquire(character);
		}
	}
}
