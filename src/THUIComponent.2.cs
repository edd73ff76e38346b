/*
 * Base class for UI elements, holding a bounds rectangle plus colour, alpha, visibility and
 * enabled flags, with virtual hooks that containers such as THWindow call for updating and
 * drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THUIComponent
	{
		protected THUIComponent mParent;
		protected RectangleF mBounds;
		protected Vector2 mCursorOffset = Vector2.Zero;
		protected Color mColor = Color.White;
		protected float mAlpha = 1.0f;
		protected bool mVisible = true;
		protected bool mEnabled = true;
		
		public THUIComponent()
		{
		}

		public THUIComponent(RectangleF bounds)
		{
			mBounds = bounds;
		}

		public THUIComponent(Vector2 position)
		{
			// Position-only components start with zero width and height.
			mBounds = new RectangleF(position.X, position.Y, 0, 0);
		}

		public virtual void SetVisible(bool onoff)
		{
			mVisible = onoff;
		}

		public bool GetVisible()
		{
			return mVisible;
		}

		/// <summary>
		/// Returning true routes the component into THWindow's separate CustomDraw pass instead of
		/// Draw.
		/// </summary>
		public virtual bool UsesCustomDraw()
		{
			return false;
		}

		public virtual void SetPosition(Vector2 position)
		{
			mBounds.Location = position;
		}

		public Vector2 GetPosition()
		{
			return mBounds.Location;
		}

		/// <summary>
		/// The offset is relative to the component's own location, so moving the component moves
		/// the cursor with it.
		/// </summary>
		public Vector2 GetCursorPosition()
		{
			return mBounds.Location + mCursorOffset;
		}

		internal void SetCursorOffset(Vector2 cursorOffset)
		{
			mCursorOffset = cursorOffset;
		}

		public virtual void SetBounds(RectangleF bounds)
		{
			mBounds = bounds;
		}

		public RectangleF GetBounds()
		{
			return mBounds;
		}
		
		internal void SetColor(Color color)
		{
			mColor = color;
		}
		
		public Color GetColor()
		{
			return mColor;
		}

		public virtual void SetAlpha(float alpha)
		{
			mAlpha = alpha;
		}

		public float GetAlpha()
		{
			return mAlpha;
		}

		internal void SetParent(THUIComponent parent)
		{
			mParent = parent;
		}

		public virtual void SetEnabled(bool onoff)
		{
			mEnabled = onoff;
		}

		public bool GetEnabled()
		{
			return mEnabled;
		}

		/// <summary>
		/// The default text hooks do nothing and return null; THWindow overrides them to hold its
		/// title.
		/// </summary>
		public virtual void SetText(string text)
		{
		}

		public virtual string GetText()
		{
			return null;
		}

		public virtual void Update(float elapsedFrames)
		{
		}

		public virtual void Draw(SpriteBatch spriteBatch)
		{
		}

		public virtual void CustomDraw(SpriteBatch spriteBatch, RasterizerState rasterizerState)
		{
		}
	}
}
