/*
 * Base class of the UI components. It holds bounds, colour, alpha, visibility, enabled state and
 * an optional parent, and supplies do-nothing virtual hooks for text, Update, Draw and CustomDraw
 * that subclasses override. The shown drawing subclasses treat the bounds location as an offset
 * from the parent's location.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THUIComponent
    {
        /// <summary>
        /// Set by THWindow.AddComponent; the drawing subclasses add its location to their own.
        /// </summary>
        protected THUIComponent mParent;
        protected RectangleF mBounds;
        /// <summary>
        /// Added to the location by GetCursorPosition; at zero the cursor point is the bounds'
        /// top-left corner.
        /// </summary>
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

        /// <summary>
        /// A position alone gives zero-size bounds; the text block and textured quad fill in width
        /// and height later.
        /// </summary>
        public THUIComponent(Vector2 position)
            : this(new RectangleF(position.X, position.Y, 0, 0))
        {
        }

        public virtual void SetVisible(Boolean bVisible)
        {
            mVisible = bVisible;
        }

        public Boolean GetVisible()
        {
            return mVisible;
        }

        /// <summary>
        /// THWindow asks this once, when a component is added, to decide whether it is drawn in the
        /// separate CustomDraw pass.
        /// </summary>
        public virtual Boolean UsesCustomDraw()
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

        public virtual void SetEnabled(Boolean onoff)
        {
            mEnabled = onoff;
        }

        public Boolean GetEnabled()
        {
            return mEnabled;
        }

        public virtual void SetText(String text)
        {
        }

        public virtual String GetText()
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
