/*
 * Sweeps a moving circle against points and line segments over a time step, finds the earliest
 * contact and turns it into a new position and velocity. ComputeCircleListMultipleCollision calls
 * ComputeCircleListCollision repeatedly, and that method runs the point or segment test on each
 * collidable and keeps the contact with the smallest mDeltaT. Both tests solve for the contact
 * time, then pass the contact position and surface normal to ComputeResultAtContactPoint. That
 * method pushes the circle off the surface and either reflects or slides its velocity. Positions
 * advance as position + velocity × time, so velocity and timeSegment must use the same time unit.
 */
namespace WelveRex {
internal class THCirclePhysics : THRectanglePhysics {
    #region Circle Entity

    /// <summary>
    /// Resolves up to ten successive contacts within one step. Each contact becomes the start
    /// position and velocity for the next search, and its mDeltaT is subtracted from the remaining
    /// time. Returns true if any contact occurred. The result keeps the last contact's point and
    /// reaction, but its mDeltaT is 0 and its collidable type is NONE.
    /// </summary>
    public static bool ComputeCircleListMultipleCollision(Microsoft.Xna.Framework.Vector2 aCurrentPosition, float aRadius, Microsoft.Xna.Framework.Vector2 velocity, float timeSegment, float aCircleBounciness, System.Collections.Generic.List<THLineSegment> aCollidableList, out THCircleCollisionResults aCollisionResults) {
        aCollisionResults = new THCircleCollisionResults();
        THCircleCollisionResults lastCollisionResults = new THCircleCollisionResults();


        // iteratively handle multiple collisions
        int collisionCount = 10;
        float remainingTime = timeSegment;
        Microsoft.Xna.Framework.Vector2 newPosition = aCurrentPosition;
        Microsoft.Xna.Framework.Vector2 newVelocity = velocity;
        bool collided = false;
        // The loop ends when the step's time is used up or no further contact is found in what
        // remains. A contact at time 0 consumes no time, so the ten-collision cap is what ends the
        // loop for a circle pinned between surfaces.
        while (remainingTime > 0 && ComputeCircleListCollision(newPosition, aRadius, newVelocity, remainingTime, aCircleBounciness, aCollidableList, out aCollisionResults)) {
            collided = true;
            newPosition = aCollisionResults.mNewPosition;
            newVelocity = aCollisionResults.mNewVelocity;
            remainingTime -= aCollisionResults.mDeltaT;
            lastCollisionResults = aCollisionResults;

            if (--collisionCount <= 0) {
                System.Console.WriteLine("THRectanglePhysics: Maximum number of collisions reached.  Breaking out of collision loop.");
                newVelocity = new Microsoft.Xna.Framework.Vector2(0, 0);
                break;
            }
        }

        // The time left after the last contact is spent moving freely. With no contact at all this
        // is the whole step: position (0,0), velocity (2,0) and timeSegment 0.5 end at (1,0).
        newPosition += Microsoft.Xna.Framework.Vector2.Multiply(newVelocity, remainingTime);
        aCollisionResults = lastCollisionResults;
        aCollisionResults.mNewPosition = newPosition;
        aCollisionResults.mNewVelocity = newVelocity;
        aCollisionResults.mDeltaT = 0;

        aCollisionResults.mCollidableType = THCollidableType.NONE;

        return collided;
    }

    /// <summary>
    /// Tests the circle against every collidable and returns the earliest contact. POINT entries
    /// use the point test, LINESEGMENT entries use the segment test, and any other type is skipped.
    /// The effective bounciness is the sum of the circle's bounciness and the collidable's.
    /// </summary>
    public static bool ComputeCircleListCollision(Microsoft.Xna.Framework.Vector2 aCurrentPosition, float aRadius, Microsoft.Xna.Framework.Vector2 velocity, float timeSegment, float aCircleBounciness, System.Collections.Generic.List<THLineSegment> aCollidableList, out THCircleCollisionResults aCollisionResults) {
        aCollisionResults = new THCircleCollisionResults();
        System.Collections.Generic.List<THCircleCollisionResults> results = new System.Collections.Generic.List<THCircleCollisionResults>();

        THCircleCollisionResults circleCollisionResults;
        bool success = false;
        foreach (THLineSegment lineResult in aCollidableList) {
            switch (lineResult.mType) {
            case THCollidableType.POINT:
                if (THCirclePhysics.ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, lineResult.mPoint1, aCircleBounciness + lineResult.mBounciness, out circleCollisionResults)) {
                    success = true;
                    results.Add(circleCollisionResults);
                }

                break;

            case THCollidableType.LINESEGMENT:
                if (THCirclePhysics.ComputeCircleLineSegmentCollision(aCurrentPosition, aRadius, velocity, timeSegment, lineResult.mPoint1, lineResult.mPoint2, aCircleBounciness + lineResult.mBounciness, out circleCollisionResults)) {
                    success = true;
                    results.Add(circleCollisionResults);
                }

                break;
            }
        }


        if (success) {
            // sort out collision time
            results.Sort(delegate(THCircleCollisionResults c1, THCircleCollisionResults c2) { return c1.mDeltaT.CompareTo(c2.mDeltaT); });
            aCollisionResults = results[0];
        }

        return success;
    }

    /// <summary>
    /// Tests both endpoints and the segment interior, and returns whichever contact comes first.
    /// The comparisons use strict &lt;, so on a tie between the two endpoints point2 wins, and on a
    /// tie between an endpoint and the segment the segment wins.
    /// </summary>
    public static bool ComputeCircleLineSegmentAndEndpointsCollision(Microsoft.Xna.Framework.Vector2 aCurrentPosition, float aRadius, Microsoft.Xna.Framework.Vector2 velocity, float timeSegment, Microsoft.Xna.Framework.Vector2 point1, Microsoft.Xna.Framework.Vector2 point2, float bounciness, out THCircleCollisionResults aCollisionResults) {
        THCircleCollisionResults foundCollision;

        THCircleCollisionResults point1Results;
        bool point1Success = THCirclePhysics.ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, point1, bounciness, out point1Results);

        THCircleCollisionResults point2Results;
        bool point2Success = THCirclePhysics.ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, point2, bounciness, out point2Results);

        THCircleCollisionResults lineSegmentResult;
        bool lineSegmentSuccess = THCirclePhysics.ComputeCircleLineSegmentCollision(aCurrentPosition, aRadius, velocity, timeSegment, point1, point2, bounciness, out lineSegmentResult);

        if (point1Success) {
            if (point2Success) {
                if (point1Results.mDeltaT < point2Results.mDeltaT) {
                    foundCollision = point1Results;
                }
                else {
                    foundCollision = point2Results;
                }
            }
            else {
                foundCollision = point1Results;
            }

            if (lineSegmentSuccess) {
                if (foundCollision.mDeltaT < lineSegmentResult.mDeltaT) {
                    aCollisionResults = foundCollision;
                }
                else {
                    aCollisionResults = lineSegmentResult;
                }
            }
            else {
                aCollisionResults = foundCollision;
            }

            return true;
        }
        else {
            if (point2Success) {
                if (lineSegmentSuccess) {
                    if (point2Results.mDeltaT < lineSegmentResult.mDeltaT) {
                        aCollisionResults = point2Results;
                    }
                    else {
                        aCollisionResults = lineSegmentResult;
                    }
                }
                else {
                    aCollisionResults = point2Results;
                }

                return true;
            }
            else {
                if (lineSegmentSuccess) {
                    aCollisionResults = lineSegmentResult;
                    return true;
                }
                else {
                    aCollisionResults = new THCircleCollisionResults();
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Finds the time t when the centre P + v·t is exactly aRadius from point Q by solving a·t² +
    /// b·t + c = 0, where a = v·v, b = 2(P−Q)·v and c = |P−Q|² − r². Example: P = (0,0), Q =
    /// (10,0), r = 2 and v = (4,0) give a = 16, b = −80 and c = 96, so t = 2 or 3. The earlier
    /// root, 2, puts the centre at (8,0), touching the point.
    /// </summary>
    public static bool ComputeCirclePointCollision(Microsoft.Xna.Framework.Vector2 aCurrentPosition, float aRadius, Microsoft.Xna.Framework.Vector2 velocity, float timeSegment, Microsoft.Xna.Framework.Vector2 aPoint, float bounciness, out THCircleCollisionResults aCollisionResults) {
        float collisionTime;
        Microsoft.Xna.Framework.Vector2 vPS = aCurrentPosition - aPoint;
        aCollisionResults = new THCircleCollisionResults();


        float roffs = aRadius;
        float a = Microsoft.Xna.Framework.Vector2.Dot(velocity, velocity);
        float b = 2 * Microsoft.Xna.Framework.Vector2.Dot(vPS, velocity);
        float c = Microsoft.Xna.Framework.Vector2.Dot(vPS, vPS) - roffs * roffs;


        float collisionTime1, collisionTime2;
        if (THPhysics.QuadraticFormula(a, b, c, out collisionTime1, out collisionTime2)) {
            // A root that falls between −0.4% of the step and COLLISION_TIME_THRESHOLD of the step
            // is snapped to 0. This way a circle that is already touching or slightly overlapping
            // counts as colliding now, and the contact is not lost to rounding.
            if (collisionTime1 / timeSegment >= -0.004f && collisionTime1 / timeSegment <= COLLISION_TIME_THRESHOLD) {
                collisionTime1 = 0;
            }

            if (collisionTime2 / timeSegment >= -0.004f && collisionTime2 / timeSegment <= COLLISION_TIME_THRESHOLD) {
                collisionTime2 = 0;
            }

            bool collision1Success, collision2Success;
            // Only roots inside [0, timeSegment] count. In the example above, a timeSegment of 1
            // rejects both t = 2 and t = 3, so there is no collision.
            collision1Success = collisionTime1 >= 0 && collisionTime1 <= timeSegment;
            collision2Success = collisionTime2 >= 0 && collisionTime2 <= timeSegment;

            if (collision1Success) {
                if (collision2Success) {
                    // When both roots are valid, the smaller one is the moment the circle first
                    // touches the point. The larger one is when it would leave again.
                    collisionTime = System.Math.Min(collisionTime1, collisionTime2);
                }
                else {
                    collisionTime = collisionTime1;
                }
            }
            else {
                if (collision2Success) {
                    collisionTime = collisionTime2;
                }
                else {
                    return false;
                }
            }


            Microsoft.Xna.Framework.Vector2 collisionPosition = aCurrentPosition + (velocity * collisionTime);
            // The normal runs from the point to the circle's centre at contact, so it points away
            // from the obstacle.
            Microsoft.Xna.Framework.Vector2 normal = collisionPosition - aPoint;
            normal.Normalize();
            if (THCirclePhysics.ComputeResultAtContactPoint(collisionPosition, velocity, collisionTime, normal, bounciness, out aCollisionResults)) {
                aCollisionResults.mContactPoint = aPoint;
                aCollisionResults.mCollidableType = THCollidableType.POINT;
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Treats the segment as an infinite line and finds when the centre comes within aRadius of it.
    /// The contact is accepted only if the foot of the perpendicular at that moment lies between
    /// the endpoints. A zero-length segment falls back to the point test.
    /// </summary>
    public static bool ComputeCircleLineSegmentCollision(Microsoft.Xna.Framework.Vector2 aCurrentPosition, float aRadius, Microsoft.Xna.Framework.Vector2 velocity, float timeSegment, Microsoft.Xna.Framework.Vector2 point1, Microsoft.Xna.Framework.Vector2 point2, float bounciness, out THCircleCollisionResults aCollisionResults) {
        aCollisionResults = new THCircleCollisionResults();

        if (point2 != point1) {
            // find closest point in segment to line segment
            float closestU = THPhysics.ComputeClosestPointU(aCurrentPosition, point1, point2);
            Microsoft.Xna.Framework.Vector2 closestPoint = point1 + Microsoft.Xna.Framework.Vector2.Multiply(point2 - point1, closestU);
            // seg is the distance from the current centre to the point at parameter closestU on
            // the line through point1 and point2.
            float seg = (aCurrentPosition - closestPoint).Length();


            Microsoft.Xna.Framework.Vector2 u = velocity;
            u.Normalize();
            Microsoft.Xna.Framework.Vector2 v = point2 - point1;
            v.Normalize();
            float dot = Microsoft.Xna.Framework.Vector2.Dot(u, v);
            // θ is the angle between the direction of travel and the segment. sin θ is the same
            // for θ and π − θ, so the order of the endpoints does not matter.
            double angle = System.Math.Acos(dot);


            float sin = (float)System.Math.Sin(angle);
            float hyp2 = aRadius / sin;
            float hyp3 = (seg / sin) - hyp2;
            // Travelling along the velocity, the distance to the line shrinks by sin θ per unit
            // moved. The centre therefore travels seg/sin θ to reach the line and aRadius/sin θ
            // less to stop one radius away. Example: seg = 10, r = 2, velocity (0,−5) and a
            // horizontal segment give θ = 90°, so 10 − 2 = 8 units take 1.6.
            float collisionTime = hyp3 / velocity.Length();
            // Same near-zero snapping as in the point test, so a circle that is already resting on
            // the line reports a contact at time 0.
            if (collisionTime / timeSegment >= -0.004f && collisionTime / timeSegment <= COLLISION_TIME_THRESHOLD) {
                collisionTime = 0;
            }

            if (collisionTime >= 0 && collisionTime <= timeSegment) {
                Microsoft.Xna.Framework.Vector2 collisionPosition = aCurrentPosition + Microsoft.Xna.Framework.Vector2.Multiply(velocity, collisionTime);
                aCollisionResults.mNewPosition = collisionPosition;

                // The contact position is projected back onto the line. A parameter outside [0,1]
                // means the touch lies past an endpoint, and the test rejects it.
                // ComputeCircleLineSegmentAndEndpointsCollision covers those cases with separate
                // endpoint tests.
                float slopeU = THPhysics.ComputeClosestPointU(collisionPosition, point1, point2);
                if (slopeU >= 0 && slopeU <= 1) {
                    //normal should original circle position and collision position should both be projected somewhere onto the slope via some technique.  the projection should determine the normal
                    Microsoft.Xna.Framework.Vector2 slopePoint = point1 + Microsoft.Xna.Framework.Vector2.Multiply(point2 - point1, slopeU);
                    // The normal runs from the foot on the segment to the contact centre, so it
                    // faces whichever side the circle is on.
                    Microsoft.Xna.Framework.Vector2 normal = aCollisionResults.mNewPosition - slopePoint;
                    normal.Normalize();


                    if (THCirclePhysics.ComputeResultAtContactPoint(collisionPosition, velocity, collisionTime, normal, bounciness, out aCollisionResults)) {
                        aCollisionResults.mContactPoint = slopePoint;
                        aCollisionResults.mCollidableType = THCollidableType.LINESEGMENT;
                        return true;
                    }
                    else {
                        return false;
                    }
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }
        else {
            return THCirclePhysics.ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, point1, bounciness, out aCollisionResults);
        }
    }

    /// <summary>
    /// Accepts a contact only when the velocity has a component into the surface. The check is
    /// written as !(dot &gt;= 0), so a NaN dot product also counts as a contact. On acceptance the
    /// position moves COLLISION_SURFACE_OFFSET along the normal so the next search does not start
    /// in contact, and mDeltaT records the contact time.
    /// </summary>
    public static bool ComputeResultAtContactPoint(Microsoft.Xna.Framework.Vector2 collisionPosition, Microsoft.Xna.Framework.Vector2 velocity, float deltaT, Microsoft.Xna.Framework.Vector2 normal, float bounciness, out THCircleCollisionResults aCollisionResults) {
        aCollisionResults = new THCircleCollisionResults();


        //because we are mixing things up we should make sure the normal is testing against velocity 
        Microsoft.Xna.Framework.Vector2 vTest = velocity;
        vTest.Normalize();
        if (!(Microsoft.Xna.Framework.Vector2.Dot(normal, vTest) >= 0)) {
            // push the collision positions out by the offsets so that they do not touch the solid point/edge

            collisionPosition += Microsoft.Xna.Framework.Vector2.Multiply(normal, THCirclePhysics.COLLISION_SURFACE_OFFSET);


            // project new position from old bounds and velocity
            aCollisionResults.mNewPosition = collisionPosition;
            // The bounciness here is the sum built by the caller. A total of 0 or less slides the
            // circle along the surface instead of bouncing it.
            if (bounciness > 0) {
                aCollisionResults.mReactionType = THCollisionReactionType.Reflected;


                // reflected velocity and removes velocity component perpaendicular velocity from velocity
                aCollisionResults.mNewVelocity = THCirclePhysics.ComputeReflectedVelocity(velocity, normal, bounciness);
            }
            else {
                aCollisionResults.mReactionType = THCollisionReactionType.Tangential;


                // tangential velocity removes velocity component perpaendicular velocity from velocity
                aCollisionResults.mNewVelocity = THCirclePhysics.ComputeTangentialVelocity(velocity, normal);
            }

            aCollisionResults.mDeltaT = deltaT;


            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// The tangent û − n(n·û) has length sin θ and is then scaled by |v|, so the resulting
    /// speed is |v|·sin θ. For example, v=(4,−4) with n=(0,1) gives (4, 0).
    /// </summary>
    public static Microsoft.Xna.Framework.Vector2 ComputeTangentialVelocity(Microsoft.Xna.Framework.Vector2 velocity, Microsoft.Xna.Framework.Vector2 normal) {
        Microsoft.Xna.Framework.Vector2 unitVelocity = velocity;
        unitVelocity.Normalize();
        float dot = Microsoft.Xna.Framework.Vector2.Dot(normal, unitVelocity);
        double angle = System.Math.Acos(dot);
        Microsoft.Xna.Framework.Vector2 tangent = unitVelocity - normal * dot;
        float velocityMag = velocity.Length();
        return tangent * velocityMag;
    }

    /// <summary>
    /// Mirrors the unit direction about the surface, r = û − 2n(n·û), then scales it by speed ×
    /// bounciness. Example: v = (3,−4), n = (0,1) and bounciness 0.5 give û = (0.6,−0.8), r =
    /// (0.6,0.8) and a result of (1.5,2). A bounciness of 1 keeps the speed, and values above 1
    /// increase it.
    /// </summary>
    public static Microsoft.Xna.Framework.Vector2 ComputeReflectedVelocity(Microsoft.Xna.Framework.Vector2 velocity, Microsoft.Xna.Framework.Vector2 normal, float bounciness) {
        Microsoft.Xna.Framework.Vector2 unitVelocity = velocity;
        unitVelocity.Normalize();
        Microsoft.Xna.Framework.Vector2 reflect = unitVelocity - 2 * normal * Microsoft.Xna.Framework.Vector2.Dot(normal, unitVelocity);
        reflect.Normalize();
        reflect *= velocity.Length() * bounciness;
        return reflect;
    }
    #endregion
}
}
