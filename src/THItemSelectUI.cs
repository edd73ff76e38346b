/*
 * Base type for item selection widgets: it stores the content manager, a screen position, the item
 * list and an active flag. Its virtual members are empty or pass-through defaults that derived
 * types can override.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using WelveRex;

namespace WelveRex
{
	internal class THItemSelectUI
	{
		protected ContentManager mContent;

		protected int mX = 25;

		protected int mY = 36;

		protected List<THItemData> mItems;

		protected bool mActive;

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
			// Centers the cursor on the icon: x is mX plus half of
			// THLinearItemSelectUI.ITEM_ICON_WIDTH, and y is mY plus ITEM_SELECT_HEIGHT.
			return new Vector2((float)(mX + (THLinearItemSelectUI.ITEM_ICON_WIDTH >> 1)), (float)(mY + THLinearItemSelectUI.ITEM_SELECT_HEIGHT));
		}

		public virtual RectangleF GetBounds()
		{
			// A 2x2 rectangle centered on (mX, mY).
			return new RectangleF((float)(mX - 1), (float)(mY - 1), 2f, 2f);
		}

		public virtual void SetActive(bool onoff)
		{
			mActive = onoff;
		}

		/// <summary>
		/// The default keeps the selection unchanged by returning currentIndex.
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
