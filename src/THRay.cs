/*
 * Models a ray as a start point, a direction and a length, and intersects it with axis-aligned
 * rectangles and with line segments. IntersectsAny clips the ray parameter against the horizontal
 * and vertical slabs of the rectangle in turn. It returns the entry parameter together with the
 * normal of the face entered, and Intersects forwards to it. The segment test treats the ray as
 * the segment from its start to start plus direction times length and uses the same parametric
 * formula as THLineSegment.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public struct THRay
    {
        public Vector2 mStartPoint;
        public Vector2 mDirection;
        public float mLength;

        public THRay(Vector2 start, Vector2 direction, float length)
        {
            mStartPoint = start;
            mDirection = direction;
            mLength = length;
        }

        public THRay(Vector2 start, Vector2 end)
        {
            mStartPoint = start;
            // This constructor normalizes the direction, so the length is in world units; equal
            // points give length zero and a NaN direction.
            mDirection = (end - start);
            mLength = mDirection.Length();
            mDirection /= mLength;
        }

        public float? Intersects(RectangleF rectangle, bool checkBehindRay, out Vector2 normal)
        {
            normal = Vector2.Zero;
            float? result = IntersectsAny(rectangle, checkBehindRay, out normal);
            if (result != null)
            {
                float value = result.Value;
            }

            return result;
        }

        public float? IntersectsAny(RectangleF rectangle, bool checkBehindRay, out Vector2 normal)
        {
            normal = Vector2.Zero;
            float epsilon = 1E-06f;
            float tMin;
            // Starting tMin at float.MinValue accepts hits behind the start point, which then
            // return a negative parameter. Otherwise a start inside the rectangle returns 0.
            if (checkBehindRay)
            {
                tMin = float.MinValue;
            }
            else
            {
                tMin = 0f;
            }
            // The parameter is capped at mLength, so rectangles beyond the ray's reach are missed.
            float tMax = this.mLength;
            if (Math.Abs(this.mDirection.X) >= epsilon)
            {
                float tLeft = (rectangle.Left - this.mStartPoint.X) / this.mDirection.X;
                float tRight = (rectangle.Right - this.mStartPoint.X) / this.mDirection.X;
                // A negative X direction reaches the right face first, so the slab bounds swap and
                // the entered face normal points toward +X.
                if (tLeft > tRight)
                {
                    float swap = tLeft;
                    tLeft = tRight;
                    tRight = swap;
                    normal = new Vector2(1f, 0f);
                }
                else
                {
                    normal = new Vector2(-1f, 0f);
                }
                tMin = MathHelper.Max(tLeft, tMin);
                tMax = MathHelper.Min(tRight, tMax);
                // An overlap of zero length, such as touching only a corner, counts as a miss.
                if (tMin >= tMax)
                {
                    return null;
                }
            }
            else if (this.mStartPoint.X < rectangle.Left || this.mStartPoint.X > rectangle.Right)
            {
                return null;
            }
            if (Math.Abs(this.mDirection.Y) >= epsilon)
            {
                float tTop = (rectangle.Top - this.mStartPoint.Y) / this.mDirection.Y;
                float tBottom = (rectangle.Bottom - this.mStartPoint.Y) / this.mDirection.Y;
                Vector2 verticalNormal;
                if (tTop > tBottom)
                {
                    float swap = tTop;
                    tTop = tBottom;
                    tBottom = swap;
                    verticalNormal = new Vector2(0f, 1f);
                }
                else
                {
                    verticalNormal = new Vector2(0f, -1f);
                }
                // The vertical normal replaces the horizontal one only when the ray enters the
                // vertical slab later.
                if (tTop > tMin)
                {
                    tMin = tTop;
                    normal = verticalNormal;
                }
                tMax = MathHelper.Min(tBottom, tMax);
                if (tMin >= tMax)
                {
                    return null;
                }
            }
            else if (this.mStartPoint.Y < rectangle.Top || this.mStartPoint.Y > rectangle.Bottom)
            {
                return null;
            }
            // For example, start (0,5), direction (1,0), length 20 against Left 10, Right 12, Top
            // 0, Bottom 10 gives tMin 10 with normal (-1,0), since 5 lies between 0 and 10.
            return tMin;
        }

        public bool Intersects(ref THLineSegment other, bool checkBehindRay, out float ua, out float ub)
        {
            // position is the ray's far end, so ua is a fraction of the whole ray length and ub a
            // fraction along the other segment.
            Vector2 position = this.mStartPoint + this.mDirection * this.mLength;
            float den = (other.mPoint2.Y - other.mPoint1.Y) * (position.X - this.mStartPoint.X) - (other.mPoint2.X - other.mPoint1.X) * (position.Y - this.mStartPoint.Y);
            if (den == 0f)
            {
                ua = 0f;
                ub = 0f;
                return false;
            }
            float denInverse = 1f / den;
            ua = ((other.mPoint2.X - other.mPoint1.X) * (this.mStartPoint.Y - other.mPoint1.Y) - (other.mPoint2.Y - other.mPoint1.Y) * (this.mStartPoint.X - other.mPoint1.X)) * denInverse;
            ub = ((position.X - this.mStartPoint.X) * (this.mStartPoint.Y - other.mPoint1.Y) - (position.Y - this.mStartPoint.Y) * (this.mStartPoint.X - other.mPoint1.X)) * denInverse;
            if (checkBehindRay)
            {
                // The behind-ray check drops only the ua < 0 bound; the hit must still lie on the
                // other segment and not past the ray's end.
                if (ub < 0f || ua > 1f || ub > 1f)
                {
                    return false;
                }
            }
            else if (ua < 0f || ub < 0f || ua > 1f || ub > 1f)
            {
                return false;
            }
            return true;
        }
    }
}
