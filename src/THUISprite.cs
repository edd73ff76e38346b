/*
 * Wraps a sprite as a UI component, forwarding visibility, updates and drawing to it, and pausing
 * its animation while disabled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THUISprite : THUIComponent
    {
        private THSprite mSprite;
        private Vector2 mSpriteOffset = Vector2.Zero;

        public THUISprite(THSprite sprite, Vector2 position) : base(position)
        {
            mSprite = sprite;
            sprite.SetPosition(position + mSpriteOffset);
        }

        public THSprite GetSprite()
        {
            return mSprite;
        }

        internal void SetSpriteOffset(Vector2 offset)
        {
            // Takes effect only at the next Draw, which recomputes the sprite position; the
            // constructor placed the sprite while the offset was still zero.
            mSpriteOffset = offset;
        }

        public override void SetVisible(bool bVisible)
        {
            base.SetVisible(bVisible);
            mSprite.SetVisible(bVisible);
        }

        public override void SetEnabled(bool onoff)
        {
            base.SetEnabled(onoff);
            mSprite.SetPaused(!onoff);
        }

        public override void Update(float elapsedFrames)
        {
            mSprite.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = mBounds.Location;
            if (mParent != null)
            {
                pos += mParent.GetBounds().Location;
            }

            // The sprite is repositioned on every draw, even when hidden, from this component's
            // location plus the parent's location plus the offset.
            mSprite.SetPosition(pos + mSpriteOffset);
            if (mVisible)
            {
                mSprite.Draw(spriteBatch);
            }
        }
    }
}
