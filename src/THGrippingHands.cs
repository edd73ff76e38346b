/*
 * A creature with no per-frame behaviour beyond the base update, registered with the creature
 * factory under "GrippingHands". The constructor shifts it 8 units sideways: left and facing right
 * with a flipped sprite when flipH is set, and right otherwise. Its animation starts on frame
 * mCreatureIndex % 2, so instances with consecutive indices start on different frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	[THFactory(typeof(THGrippingHands))]
	internal class THGrippingHands : THCreature
	{
		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate("GrippingHands", new THCreatureCreationDelegate(THGrippingHands.Create));
		}

		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
		{
			// Only flipH reaches the constructor.
			return new THGrippingHands(content, creatureData, position, flipH);
		}

		public THGrippingHands(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH) : base(content, creatureData, position)
		{
			if (flipH)
			{
				position.X -= 8f;
				this.mFacing = THFacingDirs.Right;
				this.mSprite.SetFlip(SpriteEffects.FlipHorizontally);
			}
			else
			{
				position.X += 8f;
			}
			this.mPosition = position;
			this.mSprite.PlayAnimation("GrippingHandsIdle", true);
			this.mSprite.SetFrameIndex(this.mCreatureIndex % 2);
			this.mSprite.SetPosition(position);
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			base.UpdateInternal(elapsedFrames);
		}
	}
}
