/*
 * A particle plugin that keeps particles inside a rectangle by wrapping their coordinates around
 * its edges. It visits either this frame's spawned particles or every alive one, in ring order,
 * and adjusts X and Y independently. SetBounds can move the area between updates.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    //=============================================================================
    // THWrapParticlePlugin
    //=============================================================================
    internal class THWrapParticlePlugin : THParticlePlugin
    {
        private RectangleF mBounds;

        //-----------------------------------------------------------------------------------
        public THWrapParticlePlugin(RectangleF bounds)
        {
            mBounds = bounds;
        }

        //-----------------------------------------------------------------------------------
        internal void SetBounds(RectangleF bounds)
        {
            mBounds = bounds;
        }

        //-----------------------------------------------------------------------------------
        public override void Update(float elapsedFrames)
        {
            int count;
            int index;

            // Newly spawned mode wraps only this frame's spawn range. Otherwise it wraps all alive
            // particles, starting from the oldest.
            if (mNewlySpawnedOnly)
            {
                count = mBuffer.GetSpawnCount();
                index = mBuffer.GetSpawnStart();
            }
            else
            {
                count = mBuffer.GetAliveCount();
                index = mBuffer.GetOldestIndex();
            }

            THParticle[] particles = mBuffer.GetParticles();
            for (int i = 0; i < count; ++i)
            {
                // Each axis wraps independently between the left and right edges and between the
                // top and bottom edges.
                particles[index].mPosition.X = THUtil.Wrap(particles[index].mPosition.X, mBounds.X, mBounds.Right);
                particles[index].mPosition.Y = THUtil.Wrap(particles[index].mPosition.Y, mBounds.Y, mBounds.Bottom);

                // Steps through the ring of particles, wrapping to index 0 after the array end.
                index = (index + 1) % particles.Length;
            }
        }
    }
}
