/*
 * Shifts each targeted particle's position by a random whole number of its own widths and heights,
 * scattering particles over a grid centred on where they spawned. It processes either the latest
 * spawn batch or all live particles, walking the buffer's ring from the start index with
 * wrap-around.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THRandomGridPositionParticlePlugin : THParticlePlugin
    {
        private int mGridWidth;
        private int mGridHeight;

        public THRandomGridPositionParticlePlugin(int gridWidth, int gridHeight)
        {
            mGridWidth = gridWidth;
            mGridHeight = gridHeight;
        }

        public override void Update(float elapsedFrames)
        {
            int num_particles;
            int start_index;
            if (mNewlySpawnedOnly)
            {
                num_particles = mBuffer.GetSpawnCount();
                start_index = mBuffer.GetSpawnStart();
            }
            else
            {
                num_particles = mBuffer.GetAliveCount();
                start_index = mBuffer.GetOldestIndex();
            }
            THParticle[] particles = mBuffer.GetParticles();
            THFastRandom rng = mBuffer.GetRandom();
            for (int i = 0; i < num_particles; ++i)
            {
                // In the layout the UV plugin writes, offset 0 is the top-left corner and offset 3
                // the bottom-right, so their difference is the quad's size, truncated to whole
                // pixels.
                Vector2 topleft = particles[start_index].mVertexOffset0;
                Vector2 bottomright = particles[start_index].mVertexOffset3;
                int px_width = (int)(bottomright.X - topleft.X);
                int px_height = (int)(bottomright.Y - topleft.Y);
                // Cell indices are drawn around zero; with a grid width of 4 the bounds passed are
                // -2 and 2, and an x of -1 on a 6-pixel-wide quad moves the particle 6 pixels
                // left.
                int x = rng.Next(-mGridWidth / 2, mGridWidth / 2);
                int y = rng.Next(-mGridHeight / 2, mGridHeight / 2);
                x *= px_width;
                y *= px_height;
                // Added to the current position, so running over all live particles on every
                // update keeps moving them each time.
                particles[start_index].mPosition += new Vector2(x, y);
                start_index = (start_index + 1) % particles.Length;
            }
        }
    }
}
