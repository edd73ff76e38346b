/*
 * Gives each targeted particle a randomly chosen cell of the buffer's texture. The texture is
 * divided into cells of the configured pixel size, and the particle's texture coordinates and quad
 * corners are set to match that cell. Like the grid plugin, it processes either the latest spawn
 * batch or all live particles by walking the ring buffer from a start index with wrap-around.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THRandomUVParticlePlugin : THParticlePlugin
    {
        private int mPixelWidth;
        private int mPixelHeight;

        public THRandomUVParticlePlugin(int pixelWidth, int pixelHeight)
        {
            mPixelWidth = pixelWidth;
            mPixelHeight = pixelHeight;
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

            Texture2D texture = mBuffer.GetTexture();
            // Whole cells per axis, so leftover pixels at the right or bottom edge are never
            // picked; a 70-pixel-wide texture with 16-pixel cells gives 4 columns.
            int num_x_pixels = texture.Width / mPixelWidth;
            int num_y_pixels = texture.Height / mPixelHeight;

            // Corners of a cell-sized quad centred on the particle, stored as offset 0 top-left, 1
            // top-right, 2 bottom-left and 3 bottom-right.
            Vector2 topleft;
            topleft.X = -mPixelWidth * 0.5f;
            topleft.Y = -mPixelHeight * 0.5f;
            Vector2 topright;
            topright.X = mPixelWidth * 0.5f;
            topright.Y = -mPixelHeight * 0.5f;
            Vector2 bottomleft;
            bottomleft.X = -mPixelWidth * 0.5f;
            bottomleft.Y = mPixelHeight * 0.5f;
            Vector2 bottomright;
            bottomright.X = mPixelWidth * 0.5f;
            bottomright.Y = mPixelHeight * 0.5f;

            THParticle[] particles = mBuffer.GetParticles();
            THFastRandom rng = mBuffer.GetRandom();
            for (int i = 0; i < num_particles; ++i)
            {
                // u and v are cell indices; the rectangle below multiplies them by the cell size
                // and divides by the texture size, so the offset is u cells.
                int u = rng.Next(0, num_x_pixels);
                // With 16-pixel cells on a 64-pixel-tall texture, v = 2 gives a top coordinate of
                // 32/64 = 0.5 and a height of 16/64 = 0.25.
                int v = rng.Next(0, num_y_pixels);
                particles[start_index].mTexCoords = new RectangleF(
                                                                    u * mPixelWidth / (float)texture.Width,
                                                                    v * mPixelHeight / (float)texture.Height,
                                                                    mPixelWidth / (float)texture.Width,
                                                                    mPixelHeight / (float)texture.Height);
                particles[start_index].mVertexOffset0 = topleft;
                particles[start_index].mVertexOffset1 = topright;
                particles[start_index].mVertexOffset2 = bottomleft;
                particles[start_index].mVertexOffset3 = bottomright;
                start_index = (start_index + 1) % particles.Length;
            }
        }
    }
}
