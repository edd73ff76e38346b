/*
 * Axis-aligned float rectangle stored as a top-left corner plus a size. Every edge and the centre
 * are computed from those four fields, so moving it through Location, Offset or SetPosition keeps
 * its size. Implicit conversions let it mix with XNA's integer Rectangle. GetIntersectionDepth
 * gives the vector that pushes one rectangle out of another.
 */
using System;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// A float rectangle in the manner of XNA's Rectangle: Contains and Intersects leave out the
    /// right and bottom edges, the ...More forms take them in.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        public float Right { get { return X + Width; } }
        public float Top { get { return Y; } }
        public float Bottom { get { return Y + Height; } }
        public Vector2 Center { get { return new Vector2(X + Width / 2.0f, Y + Height / 2.0f); } }

        public Vector2 Location
        {
            get { return new Vector2(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        public bool Contains(float x, float y)
        {
            return x >= X && x < Right && y >= Y && y < Bottom;
        }

        public bool Contains(Vector2 point)
        {
            return Contains(point.X, point.Y);
        }

        public bool Contains(RectangleF other)
        {
            // Containing another rectangle takes the edges in, unlike the point form, so a
            // rectangle contains itself.
            return other.X >= X && other.Right <= Right && other.Y >= Y && other.Bottom <= Bottom;
        }

        public bool ContainsMore(float x, float y)
        {
            return x >= X && x <= Right && y >= Y && y <= Bottom;
        }

        public bool Intersects(RectangleF other)
        {
            // Strict test: (0,0,10,10) and (10,0,5,5) share an edge and don't intersect here, but
            // they do under IntersectsMore.
            return other.Left < Right && Left < other.Right && other.Top < Bottom && Top < other.Bottom;
        }

        public bool IntersectsMore(RectangleF other)
        {
            return other.Left <= Right && Left <= other.Right && other.Top <= Bottom && Top <= other.Bottom;
        }

        /// <summary>
        /// How far this rectangle must move on each axis to leave other; zero when they don't
        /// overlap. Both axes are given: the callers drop an axis by the motion and then take the
        /// shallower one, or read the Y depth alone.
        /// </summary>
        public Vector2 GetIntersectionDepth(ref RectangleF other)
        {
            float deltaX = Center.X - other.Center.X;
            float deltaY = Center.Y - other.Center.Y;
            float width = (Width + other.Width) / 2.0f;
            float height = (Height + other.Height) / 2.0f;
            // Rectangles that merely touch, where the centre gap equals half the summed size,
            // count as not overlapping and return zero.
            if (Math.Abs(deltaX) >= width || Math.Abs(deltaY) >= height)
                return Vector2.Zero;
            // The sign points away from other. Example: this at (0,0,10,10) has centre (5,5), and
            // other at (8,2,10,10) has centre (13,7). deltaX is -8 and half-width is 10, giving
            // depthX = -2; deltaY is -2, giving depthY = -8. So this moves left 2 or up 8.
            float depthX = deltaX > 0 ? width - deltaX : -width - deltaX;
            float depthY = deltaY > 0 ? height - deltaY : -height - deltaY;
            return new Vector2(depthX, depthY);
        }

        public void Inflate(float horizontal, float vertical)
        {
            // Each side moves outward by the amount: (0,0,10,10) inflated by (2,1) becomes
            // (-2,-1,14,12). Negative amounts shrink it.
            X -= horizontal;
            Y -= vertical;
            Width += horizontal * 2.0f;
            Height += vertical * 2.0f;
        }

        public void Offset(float x, float y)
        {
            X += x;
            Y += y;
        }

        public void Offset(Vector2 amount)
        {
            Offset(amount.X, amount.Y);
        }

        public void SetPosition(Vector2 position)
        {
            Location = position;
        }

        public Vector2 GetPosition()
        {
            return Location;
        }

        public Vector2 GetTopCenter()
        {
            return new Vector2(X + Width / 2.0f, Y);
        }

        public Vector2 GetBottomCenter()
        {
            return new Vector2(X + Width / 2.0f, Bottom);
        }

        public static RectangleF Union(RectangleF a, RectangleF b)
        {
            // This is the smallest rectangle covering both; gaps between them are included.
            float left = Math.Min(a.X, b.X);
            float top = Math.Min(a.Y, b.Y);
            return new RectangleF(left, top, Math.Max(a.Right, b.Right) - left, Math.Max(a.Bottom, b.Bottom) - top);
        }

        public static bool operator ==(RectangleF a, RectangleF b)
        {
            // Exact float comparison, with no tolerance.
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(RectangleF a, RectangleF b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RectangleF && this == (RectangleF)obj;
        }

        public override int GetHashCode()
        {
            // XOR of the field hashes, so rectangles equal under == always hash equal.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }

        public static implicit operator RectangleF(Rectangle r)
        {
            return new RectangleF(r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Truncates each field, as SpriteBatch destinations and source rectangles need.
        /// </summary>
        public static implicit operator Rectangle(RectangleF r)
        {
            // Casting truncates toward zero: X of -1.5 becomes -1, and a width of 9.9 becomes 9.
            return new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
        }
    }
}
