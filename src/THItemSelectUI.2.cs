/*
 * Base for the item selection widgets: it keeps the content manager, an (mX, mY) anchor and the
 * item list. Its methods give defaults meant for overriding: a cursor point under the anchor, 2×2
 * bounds, an Update that keeps the index, and empty drawing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THItemSelectUI
    {
        protected ContentManager mContent;
        protected List<THItemData> mItems;

        protected int mX = 25;
        protected int mY = 36;

        protected bool active;

        public THItemSelectUI(ContentManager content, int x, int y, List<THItemData> items)
        {
            mContent = content;
            mX = x;
            mY = y;
            mItems = items;
        }

        public virtual void Shutdown()
        {

        }

        public virtual Vector2 GetCursorPos()
        {
            // Cursor point: half an icon width (>> 1 halves it) right of mX and one select height
            // below mY, using THLinearItemSelectUI's constants.
            return new Vector2(mX + (THLinearItemSelectUI.ITEM_ICON_WIDTH >> 1), mY + THLinearItemSelectUI.ITEM_SELECT_HEIGHT);
        }

        public virtual RectangleF GetBounds()
        {
            // A 2×2 box centred on the anchor, from (mX - 1, mY - 1).
            return new RectangleF(mX - 1, mY - 1, 2, 2);
        }

        public virtual void SetActive(bool onoff)
        {
            active = onoff;
        }

        /// <summary>
        /// Returns the given index unchanged, so the base widget never moves the selection.
        /// </summary>
        public virtual int Update(float elapsedFrames, int currentIndex)
        {
            return currentIndex;
        }

        public virtual void DrawItemSelectTexture(SpriteBatch spriteBatch, Effect effect)
        {

        }

        public virtual void Draw(SpriteBatch spriteBatch, Effect effect)
        {

        }
    }
}
