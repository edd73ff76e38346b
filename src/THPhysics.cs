using System;

using Microsoft.Xna.Framework;
namespace WelveRex
{
	class THPhysics
	{
		public static bool ComputePointCollision(Vector2 position, THTileMap tileMap, out THCollisionResults results)
		{
			return ComputePointCollision(position, tileMap, true, false, 0, out results);
		}

		/// <summary>
		/// A point inside a solid square tile always collides; in a PIXEL tile it collides only on
		/// or below that tile's line segment.
		/// </summary>
		public static bool ComputePointCollision(Vector2 position, THTileMap tileMap, bool checkPassability, bool checkFlags, uint typeMask, out THCollisionResults results)
		{
			results = new THCollisionResults(position, position, 0, THCollisionDirs.None);
			// find the tile the point is in
			int tx = (int)position.X / 16;
			int ty = (int)position.Y / 16;
			int tileIndex = tileMap.mWidthTiles * ty + tx;
			THTileMapTile[] tiles = tileMap.GetTiles();

            // An index past the end counts as a collision, so points below the map stop there.
            // A negative index counts as a collision too.
            if (tileIndex < 0 || tileIndex >= tiles.Length)
            {
                THDebug.PrintVerbose("Tile index out of range!");
                results.mTileIndex = tileIndex;
                results.mCollisionPos = position;
                return true;
            }

            
			THTileMapTile tile = tiles[tileIndex];
			// see if the tile is either impassable or has flags that the objects is vunerable to
			if ((checkPassability == true && tile.GetPassable() == false) || (checkFlags == true && tile.GetDamageableBy(typeMask) == true))
			{
				// see if the tile type is a square
				if (tile.mCollisionShape == THTileCollisionShape.SQUARE)
				{
					results.mTileIndex = tileIndex;
					results.mCollisionPos = position;
					results.mIntersectionPoint = 0.0f;
					return true;
				}
				// see if the tile type is line segment
				else if (tile.mCollisionShape == THTileCollisionShape.PIXEL)
				{
					// The tile set's segment is in tile-local pixels and is offset by the tile's
					// world position before testing. For example, a tile at (32, 48) moves point
					// (0, 8) to (32, 56).
					THTileSetTile tileSetTile = tile.GetTileSetTile();
					THLineSegment lineSegment = tileSetTile.mLineSegment;
					// adjust line segment to tile position in world
					lineSegment.mPoint1.X += tile.mBounds.X;
					lineSegment.mPoint1.Y += tile.mBounds.Y;
					lineSegment.mPoint2.X += tile.mBounds.X;
					lineSegment.mPoint2.Y += tile.mBounds.Y;
					// see if point is below the line segment
					if (THPhysics.IsOnOrBelowLine(position, ref lineSegment) == true)
					{
						results.mIntersectionPoint = 0.0f;
						return true;
					}
				}
			}
			return false;
		}

		public static bool ComputeMovingPointCollision(Vector2 position, Vector2 velocity, float timeInFrames, THTileMap tileMap, bool checkBehind, bool checkPassability, bool checkFlags, uint typeMask, out THCollisionResults results)
		{
			// With no hit, mNewPosition is the full unobstructed move and mDeltaT stays 0.
			results = new THCollisionResults();
			results.mNewPosition = position + (velocity * timeInFrames);
			results.mDeltaT = 0.0f;
			results.mNewVelocity = velocity;
			results.mCollisionDirs = THCollisionDirs.None;
			// cast a ray from current position to new position
			THRay ray = new THRay(position, results.mNewPosition);
			// A zero-length move has no ray to cast and never collides.
			if (THUtil.IsEqualFloat(ray.mLength, 0.0f) == true)
			{
				return false;
			}
			// cast the ray against the tilemap
			if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, tileMap, checkBehind, checkPassability, checkFlags, typeMask, ref results) == true)
			{
				// results.mIntersectionPoint tells us where the collision happened (in pixels along the ray)
				// set the new timeInFrames to when the collision happened
				float velLength = velocity.Length();
				if (velLength != 0.0f)
				{
					// mDeltaT is the distance to the hit divided by speed. For example, a hit 6
					// pixels along at 3 pixels per frame gives 2 frames.
					results.mDeltaT = results.mIntersectionPoint / velocity.Length();
				}
				return true;
			}

			return false;
		}

		public static bool ComputeMovingLineCollision(Vector2 position, Vector2 velocity, float offset, float length, float timeInFrames, THTileMap tileMap, bool checkBehind, bool checkPassability, bool checkFlags, uint typeMask, out THCollisionResults results)
		{

			results = new THCollisionResults();
			results.mNewPosition = position + (velocity * timeInFrames);
			results.mDeltaT = 0.0f;
			results.mNewVelocity = velocity;
			results.mCollisionDirs = THCollisionDirs.None;
			// The ray begins offset pixels ahead along the direction of motion and extends length
			// pixels plus this frame's travel. A zero velocity normalizes to NaN.
			Vector2 dir = Vector2.Normalize(velocity);
			Vector2 point1 = position + dir * offset;
			Vector2 point2 = point1 + dir * length;
			point2 += velocity * timeInFrames;
			THRay ray = new THRay(point1,point2);
			// This casts against the gameplay's current tile map, not the tileMap argument.
			if (THRectanglePhysics.ComputeDeepestRayIntersection(ref ray, THGame.GetGameplay().GetCurrentTileMap(), checkBehind, checkPassability, checkFlags, typeMask, ref results) == true)
			{
				return true;
			}
			return false;
		}

		// computes U parameter for (position,(point1,point2)) triangle
		// If U == 0, then position is closest to point1.  If U == 1, then position is closest to point2, otherwise it lies between them.
		public static float ComputeClosestPointU(Vector2 position, Vector2 point1, Vector2 point2)
		{
			Vector2 delta = point2 - point1;
			// This divides by the squared segment length, so a zero-length segment gives NaN or
			// infinity. The value is not clamped, so it can fall outside 0..1.
			float u = Vector2.Dot(position - point1, delta) / Vector2.Dot(delta, delta);
			return u;
		}

		// computes the closest point on the line segment to the position
		public static Vector2 ComputeClosestPoint(Vector2 position, ref THLineSegment lineSegment)
		{
			Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;
			float u = ComputeClosestPointU(position, lineSegment.mPoint1, lineSegment.mPoint2);
			Vector2 closestPointOnLine = lineSegment.mPoint1 + u * delta;
			return closestPointOnLine;
		}

		// determine if the position is (on or) below the line segment
		// with respect to the normal of the line segment
		public static bool IsOnOrBelowLine(Vector2 position, ref THLineSegment lineSegment)
		{
			Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;
			float u = ComputeClosestPointU(position, lineSegment.mPoint1, lineSegment.mPoint2);
			Vector2 closestPointOnLine = lineSegment.mPoint1 + u * delta;
			Vector2 dirToClosestPointOnLine = position - closestPointOnLine;
			// special case that POSITION is resting directly on top of the line
			if (dirToClosestPointOnLine == Vector2.Zero)
			{
				return true;
			}
			dirToClosestPointOnLine.Normalize();
			// determine if we're (on or) below the line using the normal
			float dotResult = Vector2.Dot(dirToClosestPointOnLine, lineSegment.mNormal);
			// Below means on the side opposite the normal. Perpendicular ties (a dot of 0) count
			// as on or below here but not in IsBelowLine.
			if (dotResult <= 0)
			{
				return true;
			}
			return false;
		}

		// determine if a position is strictly below the line segment
		// with respect to the normal of the line segment
		public static bool IsBelowLine(Vector2 position, ref THLineSegment lineSegment)
		{
			Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;
			float u = ComputeClosestPointU(position, lineSegment.mPoint1, lineSegment.mPoint2);
			Vector2 closestPointOnLine = lineSegment.mPoint1 + u * delta;
			Vector2 dirToClosestPointOnLine = position - closestPointOnLine;
			// special case that POSITION is resting directly on top of the line
			if (dirToClosestPointOnLine == Vector2.Zero)
			{
				return false;
			}
			dirToClosestPointOnLine.Normalize();
			// determine if we're below the line using the normal
			float dotResult = Vector2.Dot(dirToClosestPointOnLine, lineSegment.mNormal);
			if (dotResult < 0)
			{
				return true;
			}
			return false;
		}

        // Calculates the y coordinate of a line at a particular x value.
        public static float ComputeLineY(float x, ref THLineSegment lineSegment)
        {
            //  Verticle line test.  This should probably be failed in some way...
            Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;

            // A vertical line returns 0 rather than a real y, so callers cannot tell this from a
            // line that actually crosses y = 0.
            if (delta.X == 0.0f) return 0.0f;

            //  Create the slope.
            float slope = delta.Y / delta.X;

            //  Calculate the line's y at x... by rise over run :(
            float length = x - lineSegment.mPoint1.X;
            float y = length * slope;

            //  Push it to line space.  Phew!
            y += lineSegment.mPoint1.Y;

            return y;
        }

		public static bool ComputeLineSegmentY( float x, ref THLineSegment lineSegment, ref float lineY )
		{
			// The x range is inclusive at both ends, whichever point comes first. For example,
			// (0,10)-(16,2) at x = 4 gives lineY = 8.
			if (lineSegment.mPoint1.X < lineSegment.mPoint2.X)
			{
				if (x < lineSegment.mPoint1.X || x > lineSegment.mPoint2.X)
				{
					return false;
				}
			}
			else if (lineSegment.mPoint1.X > lineSegment.mPoint2.X)
			{
				if (x < lineSegment.mPoint2.X || x > lineSegment.mPoint1.X)
				{
					return false;
				}
			}
			else
			{
				// here p1.X equals p2.X.  We will arbitrarily return the y from the highest point
				lineY = Math.Max(lineSegment.mPoint1.Y,lineSegment.mPoint2.Y);
				return true;
			}
			// REMEMBER SIGNS: y is inverted from normal math world.
			Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;
			float slope = delta.Y / delta.X;
			float length = x - lineSegment.mPoint1.X;
			lineY = length * slope;
			lineY += lineSegment.mPoint1.Y;
			return true;
		}

        // Calculates the x coordinate of a line corresponding to a particular y value.
        public static float ComputeLineX(float y, ref THLineSegment lineSegment)
        {
            //  Verticle line test.  This should probably be failed in some way...
            Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;

			// A horizontal line returns 0 rather than a real x, just as ComputeLineY does for
			// vertical lines.
			if (delta.Y == 0.0f) return 0.0f;

			//  Create the slope (scaled).
            float slope = delta.X / delta.Y;

            //  Calculate the line's x at y... by rise over run :(
            float length = y - lineSegment.mPoint1.Y;
            float x = length * slope;

            //  Push it to line space.  Phew!
            x += lineSegment.mPoint1.X;

            return x;
        }

		//  Calculates the x coordinate of a line corresponding to a particular y value, taking into account line start and end points.
		public static bool ComputeLineSegmentX( float y, ref THLineSegment lineSegment, ref float lineX )
		{
			if (lineSegment.mPoint1.Y < lineSegment.mPoint2.Y)
			{
				if (y < lineSegment.mPoint1.Y || y > lineSegment.mPoint2.Y)
				{
					return false;
				}
			}
			else if (lineSegment.mPoint1.Y > lineSegment.mPoint2.Y)
			{
				if (y < lineSegment.mPoint2.Y || y > lineSegment.mPoint1.Y)
				{
					return false;
				}
			}
			else
			{
				// here p1.Y equals p2.Y.  We will arbitrarily return the x from the pointmost right
				lineX = Math.Max(lineSegment.mPoint1.X,lineSegment.mPoint2.X);
				return true;
			}
			// REMEMBER SIGNS: y is inverted from normal math world.
			Vector2 delta = lineSegment.mPoint2 - lineSegment.mPoint1;
			float slope = delta.X / delta.Y;
			float length = y - lineSegment.mPoint1.Y;
			lineX = length * slope;
			lineX += lineSegment.mPoint1.X;
			return true;
		}

		public static bool QuadraticFormula(float aA, float aB, float aC, out float aResult1, out float aResult2)
		{
			bool retVal = false;
			aResult1 = 0.0f;
			aResult2 = 0.0f;
			// A linear equation (aA == 0) or a negative discriminant returns false with both
			// results set to 0. When aA > 0, aResult1 is the larger root.
			if (aA != 0.0f)
			{
				// solves Ax^2 + Bx + C = 0
				float sqrtValue = aB * aB - 4.0f * aA * aC;
				if (sqrtValue >= 0.0f)
				{
					aResult1 = (-aB + (float)Math.Sqrt(sqrtValue)) / (2.0f * aA);
					aResult2 = (-aB - (float)Math.Sqrt(sqrtValue)) / (2.0f * aA);
					retVal = true;
				}
			}
			return retVal;
		}

		public const float TERRAIN_SNAP_FUDGE_FACTOR = 0.0f; // for regular humanoids
		public const float COLLISION_SNAP_DOWN_DISTANCE = 4.0f;
		public const float COLLISION_SNAP_UP_DISTANCE = 4.0f;
		public const float GROUND_CREATURE_SNAP_UP_DISTANCE = 4.0f;
		public const float GROUND_CREATURE_SNAP_DOWN_DISTANCE = 4.0f;
		public const float COLLISION_TIME_THRESHOLD = 0.004f;
		public const float COLLISION_SURFACE_OFFSET = 0.1f;
		public const int MAX_COLLISIONS_PER_UPDATE = 10;
	}
}
