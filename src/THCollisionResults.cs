/*
 * Carries the outcome of one collision test: the adjusted position and velocity, the contact point
 * and normal, the time step, what was hit (a tile, a character or a multi-collidable entry), and
 * source and target flags.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    internal struct THCollisionResults
    {
        public Vector2 mNewPosition;
        public Vector2 mCollisionPos;
        public Vector2 mNewVelocity;

        public float mDeltaT;
        public float mIntersectionPoint;
        public THCollisionDirs mCollisionDirs;
        public Vector2 mNormal;

        public int mTileIndex;
        public THCharacter mCharacter;

        public int mMultiCollidableIndex;

        public uint mSourceFlags;
        public uint mTargetFlags;

        public THCollisionResults(Vector2 position, Vector2 velocity, float deltaT, THCollisionDirs collisionDirs = THCollisionDirs.None)
        {
            mNewPosition = position;
            mCollisionPos = position;
            mNewVelocity = velocity;
            mDeltaT = deltaT;
            // Starting at float.MaxValue lets any real intersection compare as nearer and replace
            // it.
            mIntersectionPoint = float.MaxValue;
            mCollisionDirs = collisionDirs;
            mNormal = Vector2.Zero;

            // -1 is the value left when no tile index is recorded; mMultiCollidableIndex starts
            // the same way.
            mTileIndex = -1;
            mCharacter = null;

            mMultiCollidableIndex = -1;

            mSourceFlags = 0;
            mTargetFlags = 0;
        }
        internal void SetCharacter(THCharacter character)
        {
            mCharacter = character;
        }
    }
}
