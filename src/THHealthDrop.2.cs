/*
 * A consumable whose pickup heals: OnAcquire adds the item's mValue as hit points, cut to an int
 * (2.9 heals 2), then runs the base acquisition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THHealthDrop : THConsumableItem
	{
		public THHealthDrop( THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position )
			: base( itemData, spriteData, texture, position )
		{
			
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			base.UpdateInternal( elapsedFrames );
		}

		public override void OnAcquire( THCharacter character )
		{
			character.AddHitPoints( (int)mItemData.mValue );
			base.OnAcquire( character );
		}
	}
}
