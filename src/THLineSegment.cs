/*
 * Represents a collidable line segment with a surface normal and bounciness. Intersects tests it
 * against another segment with the parametric line intersection formula and reports how far along
 * each segment the crossing lies.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public struct THLineSegment
    {
        public THCollidableType mType;
        public Vector2 mPoint1, mPoint2;
        public Vector2 mNormal;
        public float mBounciness;

        public THLineSegment(THCollidableType aType, Vector2 point1, Vector2 point2, Vector2 normal, float bounciness)
        {
            mType = aType;
            mPoint1 = point1;
            mPoint2 = point2;
            mBounciness = bounciness;
            mNormal = normal;
        }

        public bool Intersects(ref THLineSegment other, out float ua, out float ub)
        {
            THLineSegment seg1 = this;
            THLineSegment seg2 = other;
            // den is the 2D cross product of the two direction vectors; it is zero when the
            // segments are parallel or collinear or either has zero length, and then no
            // intersection is reported.
            float den = (seg2.mPoint2.Y - seg2.mPoint1.Y) * (seg1.mPoint2.X - seg1.mPoint1.X) - (seg2.mPoint2.X - seg2.mPoint1.X) *
                        (seg1.mPoint2.Y - seg1.mPoint1.Y);

            if (den == 0) 
            {
                ua = 0;
                ub = 0;
                return false;
            }
            float denInverse = 1 / den;


            // ua is the fraction along this segment and ub the fraction along the other. For
            // (0,0)-(2,0) against (1,-1)-(1,1), den is 4 and both come out 0.5, the midpoints.
            ua = ((seg2.mPoint2.X - seg2.mPoint1.X) * (seg1.mPoint1.Y - seg2.mPoint1.Y) - (seg2.mPoint2.Y - seg2.mPoint1.Y) * (seg1.mPoint1.X - seg2.mPoint1.X)) * denInverse;
            ub = ((seg1.mPoint2.X - seg1.mPoint1.X) * (seg1.mPoint1.Y - seg2.mPoint1.Y) - (seg1.mPoint2.Y - seg1.mPoint1.Y) * (seg1.mPoint1.X - seg2.mPoint1.X)) * denInverse;

            // Bounds are inclusive, so segments touching at an endpoint count as intersecting.
            if (ua < 0 || ub < 0 || ua > 1 || ub > 1)
            {
                return false;
            }

            return true;
        }

        public float GetSlope()
        {
            Vector2 direction = (mPoint2 - mPoint1);
            // A vertical segment has direction.X of zero, which gives an infinite or NaN slope
            // rather than an exception.
            float slope = direction.Y / direction.X;
            return slope;
        }
    }
}
