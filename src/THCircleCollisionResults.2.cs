/*
 * Holds the outcome of one circle collision step: the resulting position, velocity and time value,
 * the contact point, and the reaction and collidable kinds found.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public struct THCircleCollisionResults
	{
		public Vector2 mNewPosition;
		public Vector2 mNewVelocity;
		public float mDeltaT;
		public Vector2 mContactPoint;
		public THCollisionReactionType mReactionType;
		public THCollidableType mCollidableType; // NOTE: not a legit collidable type! for internal use only!
		
		/// <summary>
		/// Starts from the given position, velocity and time unchanged, with a zero contact point,
		/// no reaction and the line-segment collidable type.
		/// </summary>
		public THCircleCollisionResults(Vector2 position, Vector2 velocity, float deltaT, uint aCollisionDirs)
		{
			mNewPosition = position;
			mNewVelocity = velocity;
			mDeltaT = deltaT;
			mContactPoint = new Vector2();
			mReactionType = THCollisionReactionType.None;
			mCollidableType = THCollidableType.LINESEGMENT;
		}
	}
}
