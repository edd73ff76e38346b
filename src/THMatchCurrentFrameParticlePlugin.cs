using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    //=============================================================================
    // THMatchCurrentFrameParticlePlugin
    //=============================================================================
    /// <summary>
    /// Gives each particle the sprite's current animation frame as its image, placed around the
    /// sprite's origin and flipped as the sprite is, so a spawned particle is a snapshot of the
    /// sprite (the overclock ghosts). The buffer draws from the sprite's texture.
    /// </summary>
    internal class THMatchCurrentFrameParticlePlugin : THParticlePlugin
    {
        private THSprite mSprite;

        //-----------------------------------------------------------------------------------
        public THMatchCurrentFrameParticlePlugin(THSprite sprite)
        {
            mSprite = sprite;
        }

        //-----------------------------------------------------------------------------------
        public override void Update(float elapsedFrames)
        {
            THFrameData frame = mSprite.GetCurrentFrame();
            if (frame == null)
            {
                return;
            }

            int count;
            int index;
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

            Texture2D texture = mSprite.GetTexture();
            mBuffer.SetTexture(texture);

            Rectangle source = frame.GetSourceRect();
            RectangleF uvs = new RectangleF(source.X / (float)texture.Width, source.Y / (float)texture.Height,
                                            source.Width / (float)texture.Width, source.Height / (float)texture.Height);
            // A negative size swaps the corners' texture coordinates, mirroring the image.
            SpriteEffects flip = mSprite.GetFlip();
            if ((flip & SpriteEffects.FlipHorizontally) != 0)
            {
                uvs.X += uvs.Width;
                uvs.Width = -uvs.Width;
            }
            if ((flip & SpriteEffects.FlipVertically) != 0)
            {
                uvs.Y += uvs.Height;
                uvs.Height = -uvs.Height;
            }

            // The quad covers the frame as THSprite.Draw places it: GetOrigin already allows for the
            // crop and the flip.
            Vector2 topLeft = -mSprite.GetOrigin();
            Vector2 bottomRight = topLeft + new Vector2(source.Width, source.Height);

            THParticle[] particles = mBuffer.GetParticles();
            for (int i = 0; i < count; ++i)
            {
                particles[index].mTexCoords = uvs;
                particles[index].mVertexOffset0 = topLeft;
                particles[index].mVertexOffset1 = new Vector2(bottomRight.X, topLeft.Y);
                particles[index].mVertexOffset2 = new Vector2(topLeft.X, bottomRight.Y);
                particles[index].mVertexOffset3 = bottomRight;
                // The buffer is a ring, so the index wraps.
                index = (index + 1) % particles.Length;
            }
        }
    }
}
