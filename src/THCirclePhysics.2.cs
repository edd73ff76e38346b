using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace WelveRex
{
	/// <summary>
	/// THCirclePhysics is class that handles the physic calculations for a moving circle that collides with walls that are represented as line segments.
	/// </summary>

	internal class THCirclePhysics : THRectanglePhysics
	{
		#region Methods

		/// <summary>
		/// This method finds collisions between a circle and a number of collidable line segments over the whole time segment.  It returns the 
		/// last collision that occurred, with the final position and velocity.
		/// </summary>
		static public Boolean ComputeCircleListMultipleCollision(Vector2 aCurrentPosition,
		                                                         float aRadius,
		                                                         Vector2 velocity,
		                                                         float timeSegment,
		                                                         float aCircleBounciness,
		                                                         List<THLineSegment> aCollidableList,
		                                                         out THCircleCollisionResults aCollisionResults)
		{
			aCollisionResults = new THCircleCollisionResults();
			THCircleCollisionResults aLastCollisionResults = new THCircleCollisionResults();
			// Caps the loop at ten contacts per call. A contact at deltaT 0 consumes no time, so
			// without this cap a circle pinned between surfaces could loop forever.
			int numCollisions = 10;
			float timeSegmentLeft = timeSegment;
			Vector2 currentPosition = aCurrentPosition;
			Vector2 currentVelocity = velocity;

			Boolean aRetVal = false;
			while (timeSegmentLeft > 0)
			{
				Boolean aCollision = ComputeCircleListCollision(currentPosition,
				                                                aRadius,
				                                                currentVelocity,
				                                                timeSegmentLeft,
				                                                aCircleBounciness,
				                                                aCollidableList,
				                                                out aCollisionResults);
				if (aCollision == false)
				{
					break;
				}
				aRetVal = true;
				currentPosition = aCollisionResults.mNewPosition;
				currentVelocity = aCollisionResults.mNewVelocity;
				// Each contact uses up its deltaT of the remaining step. For example, a step of
				// 0.016 with a contact at 0.01 leaves 0.006 for the next search, which starts from
				// the contact position with the new velocity.
				timeSegmentLeft = timeSegmentLeft - aCollisionResults.mDeltaT;
				aLastCollisionResults = aCollisionResults;
				numCollisions--;
				if (numCollisions <= 0)
				{
					System.Console.WriteLine("THRectanglePhysics: Maximum number of collisions reached.  Breaking out of collision loop.");
					// When the cap is hit, the velocity is zeroed so the circle does not move for
					// the remaining time. Without this it could travel straight through a surface
					// the loop had no chance to resolve.
					currentVelocity = new Vector2(0, 0);
					break;
				}
			}
			// Time left after the last contact, or the whole step if there was none, is spent
			// moving in a straight line.
			currentPosition += Vector2.Multiply(currentVelocity, timeSegmentLeft);
			// Returns the contact point and reaction type of the last contact, but with the final
			// position and velocity. DeltaT is 0 and the type is NONE, so callers cannot read the
			// result as a pending collision. With no contact, these fields keep their defaults.
			aCollisionResults = aLastCollisionResults;
			aCollisionResults.mNewPosition = currentPosition;
			aCollisionResults.mNewVelocity = currentVelocity;
			aCollisionResults.mDeltaT = 0;
			aCollisionResults.mCollidableType = THCollidableType.NONE;
			return aRetVal;
		}

		/// <summary>
		/// This method finds a collision between a circle and a number of collidable line segments.  The earliest collision wins.
		/// </summary>
		static public Boolean ComputeCircleListCollision(Vector2 aCurrentPosition,
		                                                 float aRadius,
		                                                 Vector2 velocity,
		                                                 float timeSegment,
		                                                 float aCircleBounciness,
		                                                 List<THLineSegment> aCollidableList,
		                                                 out THCircleCollisionResults aCollisionResults)
		{
			aCollisionResults = new THCircleCollisionResults();
			List<THCircleCollisionResults> aCollisionResultList = new List<THCircleCollisionResults>();
			var aCollision = false;
			THCircleCollisionResults aLocalCollisionResults;
			foreach (THLineSegment aLineSegment in aCollidableList)
			{
				switch (aLineSegment.mType)
				{
				case THCollidableType.POINT:
					// The effective bounciness is the sum of the circle's and the surface's
					// values. Only a sum above 0 reflects; anything else slides along the surface.
					if (ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, aLineSegment.mPoint1, (aCircleBounciness + aLineSegment.mBounciness), out aLocalCollisionResults))
					{
						aCollision = true;
						aCollisionResultList.Add(aLocalCollisionResults);
					}
					break;
				case THCollidableType.LINESEGMENT:
					if (ComputeCircleLineSegmentCollision(aCurrentPosition, aRadius, velocity, timeSegment, aLineSegment.mPoint1, aLineSegment.mPoint2, (aCircleBounciness + aLineSegment.mBounciness), out aLocalCollisionResults))
					{
						aCollision = true;
						aCollisionResultList.Add(aLocalCollisionResults);
					}
					break;
				}
			}
			if (aCollision)
			{
				// Sorts candidates by contact time, so element 0 is the earliest. Candidates with
				// equal times may come back in any order.
				aCollisionResultList.Sort(delegate (THCircleCollisionResults c1, THCircleCollisionResults c2) {
					return c1.mDeltaT.CompareTo(c2.mDeltaT);
				});
				aCollisionResults = aCollisionResultList[0];
			}
			return aCollision;
		}

		/// <summary>
		/// This specialized version of ComputeCircleLineSegmentCollision also checks for collisions of the 
		/// endpoints of the line segment.  Though this takes a little longer to compute, it generate better 
		/// results when dealing with non-right angles of line segements.
		/// </summary>
		static public Boolean ComputeCircleLineSegmentAndEndpointsCollision(Vector2 aCurrentPosition,
		                                                                    float aRadius,
		                                                                    Vector2 velocity,
		                                                                    float timeSegment,
		                                                                    Vector2 point1,
		                                                                    Vector2 point2,
		                                                                    float bounciness,
		                                                                    out THCircleCollisionResults aCollisionResults)
		{
			THCircleCollisionResults aPoint1CollisionResults, aPoint2CollisionResults, aLineSegmentCollisionResults;
			// check for collisions
			var aP1Collision = ComputeCirclePointCollision(aCurrentPosition,
			                                               aRadius,
			                                               velocity,
			                                               timeSegment,
			                                               point1,
			                                               bounciness,
			                                               out aPoint1CollisionResults);
			var aP2Collision = ComputeCirclePointCollision(aCurrentPosition,
			                                               aRadius,
			                                               velocity,
			                                               timeSegment,
			                                               point2,
			                                               bounciness,
			                                               out aPoint2CollisionResults);
			var aLSCollision = ComputeCircleLineSegmentCollision(aCurrentPosition,
			                                                     aRadius,
			                                                     velocity,
			                                                     timeSegment,
			                                                     point1,
			                                                     point2,
			                                                     bounciness,
			                                                     out aLineSegmentCollisionResults);
			// compare results
			if (aP1Collision)
			{
				THCircleCollisionResults aResults1;
				if (aP2Collision)
				{
					// On a tie, point2 wins.
					if (aPoint1CollisionResults.mDeltaT < aPoint2CollisionResults.mDeltaT)
					{
						aResults1 = aPoint1CollisionResults;
					}
					else
					{
						aResults1 = aPoint2CollisionResults;
					}
				}
				else
				{
					aResults1 = aPoint1CollisionResults;
				}
				if (aLSCollision)
				{
					THCircleCollisionResults aResults;
					// On a tie, the line segment result wins over the endpoint.
					if (aResults1.mDeltaT < aLineSegmentCollisionResults.mDeltaT)
					{
						aResults = aResults1;
					}
					else
					{
						aResults = aLineSegmentCollisionResults;
					}
					aCollisionResults = aResults;
				}
				else
				{
					aCollisionResults = aResults1;
				}
				return true;
			}
			else
			{
				if (aP2Collision)
				{
					if (aLSCollision)
					{
						THCircleCollisionResults aResults2;
						if (aPoint2CollisionResults.mDeltaT < aLineSegmentCollisionResults.mDeltaT)
						{
							aResults2 = aPoint2CollisionResults;
						}
						else
						{
							aResults2 = aLineSegmentCollisionResults;
						}
						aCollisionResults = aResults2;
					}
					else
					{
						aCollisionResults = aPoint2CollisionResults;
					}
					return true;
				}
				else
				{
					if (aLSCollision)
					{
						aCollisionResults = aLineSegmentCollisionResults;
						return true;
					}
				}
			}
			aCollisionResults = new THCircleCollisionResults();
			return false;
		}

		/// <summary>
		/// This method computes the collision of a point and a circle moving between aCurrentPosition and aCurrentPosition+Velocity*Timesegment.
		/// </summary>
		static public Boolean ComputeCirclePointCollision(Vector2 aCurrentPosition,
		                                                  float aRadius,
		                                                  Vector2 velocity,
		                                                  float timeSegment,
		                                                  Vector2 aPoint,
		                                                  float bounciness,
		                                                  out THCircleCollisionResults aCollisionResults)
		{
			aCollisionResults = new THCircleCollisionResults();
			float a, b, c;
			// Compute the variables for the Quadratic Function.
			// compute A of quadratic function
			a = Vector2.Dot(velocity, velocity);
			// compute B of quadratic function
			b = 2 * Vector2.Dot((aCurrentPosition - aPoint), velocity);
			// compute C of quadratic function
			c = Vector2.Dot((aCurrentPosition - aPoint), (aCurrentPosition - aPoint)) - (aRadius * aRadius);
			// now compute delta t using the Quadratic Formula
			float aDeltaTUnpacked, aDeltaTPacked, aDeltaT;
			if (THPhysics.QuadraticFormula(a, b, c, out aDeltaTPacked, out aDeltaTUnpacked))
			{
				// A root within -0.4% of the step, up to COLLISION_TIME_THRESHOLD of it, is
				// snapped to 0. This lets a circle that was left just off a surface by the surface
				// offset still register the contact instead of missing it. For example, with a
				// step of 0.016, a root of -0.00005 gives a ratio of -0.003 and becomes 0.
				if ((aDeltaTPacked / timeSegment >= -0.004f) && (aDeltaTPacked / timeSegment <= COLLISION_TIME_THRESHOLD))
				{
					aDeltaTPacked = 0;
				}
				if ((aDeltaTUnpacked / timeSegment >= -0.004f) && (aDeltaTUnpacked / timeSegment <= COLLISION_TIME_THRESHOLD))
				{
					aDeltaTUnpacked = 0;
				}
				// Keeps the earliest root that lies inside [0, timeSegment]. If neither root lies
				// in that range, there is no contact during this step.
				if ((aDeltaTPacked >= 0) && (aDeltaTPacked <= timeSegment))
				{
					if ((aDeltaTUnpacked >= 0) && (aDeltaTUnpacked <= timeSegment))
					{
						aDeltaT = Math.Min(aDeltaTPacked, aDeltaTUnpacked);
					}
					else
					{
						aDeltaT = aDeltaTPacked;
					}
				}
				else
				{
					if ((aDeltaTUnpacked >= 0) && (aDeltaTUnpacked <= timeSegment))
					{
						aDeltaT = aDeltaTUnpacked;
					}
					else
					{
						return false;
					}
				}

				Vector2 aCollisionPosition = aCurrentPosition + (velocity * aDeltaT);

				// The normal runs from the point to the circle centre at contact. It points
				// outward from the obstacle, which ComputeResultAtContactPoint relies on.
				Vector2 normal = aCollisionPosition - aPoint;
				normal.Normalize();

				// now create the results if the collision position is a true collision reaction and not just an edge touch
				if (ComputeResultAtContactPoint(aCollisionPosition,
				                                velocity,
				                                aDeltaT,
				                                normal,
				                                bounciness,
				                                out aCollisionResults))
				{
					// Set after ComputeResultAtContactPoint because that call replaces the whole
					// result.
					aCollisionResults.mContactPoint = aPoint;
					aCollisionResults.mCollidableType = THCollidableType.POINT;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This method computes the collision of a line segment and a circle moving between aCurrentPosition
		/// and aCurrentPosition+Velocity*Timesegment.
		/// </summary>
		static public Boolean ComputeCircleLineSegmentCollision(Vector2 aCurrentPosition,
		                                                        float aRadius,
		                                                        Vector2 velocity,
		                                                        float timeSegment,
		                                                        Vector2 point1,
		                                                        Vector2 point2,
		                                                        float bounciness,
		                                                        out THCircleCollisionResults aCollisionResults)
		{
			aCollisionResults = new THCircleCollisionResults();
			// A segment whose endpoints are equal has no direction, so it is tested as a single
			// point.
			if (point2 != point1)
			{
				// compute dot product of circle position relative to the defined line
				float u_c = THPhysics.ComputeClosestPointU(aCurrentPosition, point1, point2);
				Vector2 aClosestPoint = point1 + Vector2.Multiply((point2 - point1), u_c);
				float aDist = (aCurrentPosition - aClosestPoint).Length();
				// take the dot product of the normalized velocity vector and line segment vector to determine their relationship
				Vector2 normalized_velocity = velocity;
				normalized_velocity.Normalize();
				Vector2 normalized_lineSegment = (point2 - point1);
				normalized_lineSegment.Normalize();
				float aDot = Vector2.Dot(normalized_velocity, normalized_lineSegment);
				// now compute the angle formed by these two vectors so that we can determine the closest approach of a circle:
				double angle_dFinal = Math.Acos(aDot);

				// calculate the distance that a circle would be from the line if they just touched
				float aSin = (float)Math.Sin(angle_dFinal);
				// A is the angle between the travel direction and the line. Measured along the
				// travel direction, the centre is aDist/sin(A) from the line and touches it at
				// radius/sin(A) from the line. The difference is the distance still to travel.
				float aTouchDist = aRadius / aSin;

				// aLocalDeltaT is the time it takes the circle to just touch the line.  Essentially, we need an equation to describe these
				// three unknowns:  how long does it take the circle to get from its current position to its closest point, the time it takes the
				// circle to travel from its current position to the point where it touches the line, and a function to describe the 
				// relationship between the two-- how long does it take the circle to go from its closest position to where it just touches
				// the line.
				//
				// Because the dot product of the movement vector (V) and the normalized vector describing the direction of the line segment 
				// form the angle A, and the circle just touches the line segment wraps around (P): 
				//
				// sin(A) = P/S
				// 
				// Therefore, it is fairly simple to compute the distance between s(aTouchDist) and p. 
				float aPDist = aDist / aSin;

				// For example, with aDist 5, radius 1, and motion perpendicular to the line (sin =
				// 1), the distance to travel is 5 - 1 = 4. At speed 2 that takes a deltaT of 2.
				float aVelocityDistance = aPDist - aTouchDist;
				// compute the Delta t from the velocity distance
				float aLocalDeltaT = (float)(aVelocityDistance / velocity.Length());

				// snap a delta T that is very close to zero to zero:
				if ((aLocalDeltaT / timeSegment >= -0.004f) && (aLocalDeltaT / timeSegment <= COLLISION_TIME_THRESHOLD))
				{
					// Same relative snapping as for point contacts, so a circle resting one
					// surface offset away still collides at time 0.
					aLocalDeltaT = 0;
				}

				// now make sure the deltaT is within our valid range and compute all the vars:
				if ((aLocalDeltaT >= 0) && (aLocalDeltaT <= timeSegment))
				{
					Vector2 aCollisionPosition = aCurrentPosition + Vector2.Multiply(velocity, aLocalDeltaT);
					aCollisionResults.mNewPosition = aCollisionPosition;

					// compute the new closest point based on this position:
					float aClosestU_n = THPhysics.ComputeClosestPointU(aCollisionPosition, point1, point2);

					// A contact counts only if the touching position projects inside the segment
					// (u from 0 to 1). Contacts past either end are left to the separate endpoint
					// tests.
					if ((aClosestU_n >= 0) && (aClosestU_n <= 1))
					{
						Vector2 aClosestPoint_n = point1 + Vector2.Multiply((point2 - point1), aClosestU_n);

						// now get the normal vector:
						Vector2 aNormal = (aCollisionResults.mNewPosition - aClosestPoint_n);
						aNormal.Normalize();

						// now create the results if the collision position is a true collision reaction and not just an edge touch
						if (ComputeResultAtContactPoint(aCollisionPosition,
						                                velocity,
						                                aLocalDeltaT,
						                                aNormal,
						                                bounciness,
						                                out aCollisionResults))
						{
							// Set after ComputeResultAtContactPoint because that call replaces the
							// whole result.
							aCollisionResults.mContactPoint = aClosestPoint_n;
							aCollisionResults.mCollidableType = THCollidableType.LINESEGMENT;
							return true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return THCirclePhysics.ComputeCirclePointCollision(aCurrentPosition, aRadius, velocity, timeSegment, point1, bounciness, out aCollisionResults);
			}
		}

		/// <summary>
		/// This method takes the collision position and deltaT and computes the new position and velocity for a line segment collision of a circle and a line.
		/// </summary>
		static public Boolean ComputeResultAtContactPoint(Vector2 collisionPosition,
		                                                  Vector2 velocity,
		                                                  float deltaT,
		                                                  Vector2 normal,
		                                                  float bounciness,
		                                                  out THCircleCollisionResults aCollisionResults)
		{
			aCollisionResults = new THCircleCollisionResults();
			Vector2 aVelocityNormalized = velocity;
			aVelocityNormalized.Normalize();

			var aNormalsAngle = Vector2.Dot(normal, aVelocityNormalized);
			// A non-negative dot product means the circle is moving away from or parallel to the
			// surface. Rejecting that case keeps a circle that is leaving a wall from being
			// bounced back into it.
			if (aNormalsAngle >= 0.0f)
			{
				return false;
			}
			// Pushes the result out along the normal by COLLISION_SURFACE_OFFSET. This keeps the
			// next search in the same step from starting inside, or exactly on, the surface it
			// just hit.
			collisionPosition += Vector2.Multiply(normal, COLLISION_SURFACE_OFFSET);
			aCollisionResults.mNewPosition = collisionPosition;
			// A bounciness of 0 or below gives a slide instead of a bounce.
			if (bounciness > 0)
			{
				aCollisionResults.mReactionType = THCollisionReactionType.Reflected;
				aCollisionResults.mNewVelocity = ComputeReflectedVelocity(velocity, normal, bounciness);
			}
			else
			{
				aCollisionResults.mReactionType = THCollisionReactionType.Tangential;
				aCollisionResults.mNewVelocity = ComputeTangentialVelocity(velocity, normal);
			}
			aCollisionResults.mDeltaT = deltaT;
			return true;
		}

		/// <summary>
		/// This method computes the tangential velocity of a circle given the normal of the plane of collision.
		/// </summary>
		static public Vector2 ComputeTangentialVelocity(Vector2 velocity, Vector2 normal)
		{
			Vector2 aVelocityNormalized = velocity;
			aVelocityNormalized.Normalize();
			// compute the dot product between our new normal and our velocity, this will give us the angle of the collision with respect to our normal
			Vector2 aTangentVelocity;
			float aAngle_cos = Vector2.Dot(normal, aVelocityNormalized);
			double aAngle = Math.Acos(aAngle_cos);
			// now we need to compute the tangential vector
			// so we just subtract the normal component!
			aTangentVelocity = aVelocityNormalized - (normal * aAngle_cos);
			// the tangent already has length sin(angle), so scaling by the entire velocity gives the tangent velocity
			float aScale = velocity.Length();
			// For example, speed 10 hitting at 120 degrees to the normal (cos -0.5, sin 0.866)
			// slides on at about 10 * 0.866 = 8.66.
			aTangentVelocity = aTangentVelocity * aScale;
			return aTangentVelocity;
		}

		/// <summary>
		/// This method computes the new velocity based on the normal and current velocity of a circle.
		/// </summary>
		static public Vector2 ComputeReflectedVelocity(Vector2 velocity, Vector2 normal, float bounciness)
		{
			Vector2 aVelocityNormalized = velocity;
			aVelocityNormalized.Normalize();
			// Mirrors the unit velocity across the surface: v - 2n(n·v). The normal must already
			// be unit length for this to be a pure reflection.
			Vector2 aReflectedVelocity = aVelocityNormalized - (2 * normal * Vector2.Dot(normal, aVelocityNormalized));
			aReflectedVelocity.Normalize();
			// The outgoing speed is the incoming speed times bounciness. For example, speed 10
			// with bounciness 0.5 leaves at 5, and a bounciness above 1 speeds the circle up.
			aReflectedVelocity *= velocity.Length() * bounciness;
			return aReflectedVelocity;
		}

		#endregion
	}
}
