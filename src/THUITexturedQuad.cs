/*
 * Draws a single texture at its bounds location, relative to a parent, with tint, alpha, darkening
 * when disabled and an optional horizontal flip.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THUITexturedQuad : THUIRenderableComponent
    {
        private Texture2D mTexture;
        private bool mFlip;

        /// <summary>
        /// Leaves no texture, so Draw does nothing until SetTexture is called.
        /// </summary>
        public THUITexturedQuad()
        {
        }

        public THUITexturedQuad(ContentManager content, String path)
        {
            mTexture = content.Load<Texture2D>(path);
            SetTexture(mTexture);
        }

        internal void SetTexture(Texture2D texture)
        {
            mTexture = texture;
            // Bounds size follows the texture; a null texture gives a zero-size quad.
            if (texture != null)
            {
                mBounds.Width = mTexture.Width;
                mBounds.Height = mTexture.Height;
            }
            else
            {
                mBounds.Width = 0;
                mBounds.Height = 0;
            }
        }

        internal void SetFlip(bool onoff)
        {
            mFlip = onoff;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 pos = mBounds.Location;
            Color color;

            if (mParent != null)
            {
                pos += mParent.GetPosition();
            }

            if (mTexture != null)
            {
                color = mColor;
                // Alpha is set before the disabled darkening, which halves only the colour
                // channels, so a red of 255 becomes 127.
                color.A = (byte)(255 * mAlpha);
                if (!mEnabled)
                {
                    color.R = (byte)(color.R >> 1);
                    color.G = (byte)(color.G >> 1);
                    color.B = (byte)(color.B >> 1);
                }

                if (mFlip)
                {
                    // Flipping needs the full Draw overload; scale 1, no rotation and a zero
                    // origin place the quad where the plain call would.
                    spriteBatch.Draw(mTexture, pos, null, color, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
                }
                else
                {
                    spriteBatch.Draw(mTexture, pos, color);
                }
            }
        }
    }
}
