/*
 * Breaks a sprite image into a grid of square fragments and spawns each fragment as a particle
 * that flies out from an explosion centre. The base-sprite overload sends multi-sprites to the
 * layer overload and other sprites to the THSprite overload. Both end in the texture overload,
 * which takes a texture, a source rectangle, an origin, a position and an angle. That overload
 * allocates particles from a shatter buffer between BeginSpawn and EndSpawn and fills them in
 * row-major order. Each fragment's speed, drift, spin and lifetime are randomised within the
 * variation fractions set in THSpriteShatterData.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    //=============================================================================
    // THSpriteShatter
    //=============================================================================
    internal static class THSpriteShatter
    {
        //-------------------------------------------------------------------------
        public static void DoSpriteShatter(THParticleManager particleManager,
                                           THSpriteShatterData explosionData,
                                           THBaseSprite sourceSprite,
                                           Effect effect,
                                           Vector2 explosionCenter = default(Vector2))
        {
            // A multi-sprite is split per layer. Any other sprite is treated as a single-frame
            // THSprite.
            THMultiSprite multiSprite = sourceSprite as THMultiSprite;
            if (multiSprite != null)
            {
                DoSpriteShatter(particleManager, explosionData, multiSprite, effect, explosionCenter);
            }
            else
            {
                DoSpriteShatter(particleManager, explosionData, sourceSprite as THSprite, effect, explosionCenter);
            }
        }

        //-------------------------------------------------------------------------
        public static void DoSpriteShatter(THParticleManager particleManager,
                                           THSpriteShatterData explosionData,
                                           THSprite sourceSprite,
                                           Effect effect,
                                           Vector2 explosionCenter)
        {
            // Only the current animation frame is shattered, using its source rectangle from the
            // shared texture together with the sprite's origin and angle.
            DoSpriteShatter(particleManager,
                            explosionData,
                            sourceSprite.GetTexture(),
                            effect,
                            sourceSprite.GetPosition(),
                            sourceSprite.GetCurrentFrame().GetSourceRect(),
                            sourceSprite.GetOrigin(),
                            explosionCenter,
                            sourceSprite.GetAngle());

        }

        //-------------------------------------------------------------------------
        public static void DoSpriteShatter(THParticleManager particleManager,
                                           THSpriteShatterData explosionData,
                                           THMultiSprite sourceSprite,
                                           Effect effect,
                                           Vector2 explosionCenter)
        {
            // Layers are walked from the last index down to 0. A textured layer shatters its whole
            // texture, and a layer that has only a sprite recurses into the THSprite overload.
            for (int i = sourceSprite.GetLayerCount() - 1; i >= 0; --i)
            {
                THMSHierarchyLayer layer = sourceSprite.GetLayer(i);
                if (layer.mTexture != null)
                {
                    Vector2 position = layer.GetPosition();
                    // The pivot is the texture's centre shifted by the layer origin. Example: a
                    // 32x16 texture with origin (2,0) gives (18,8).
                    Vector2 origin = new Vector2(layer.mTexture.Width, layer.mTexture.Height) * 0.5f + layer.GetOrigin();
                    RectangleF sourceBounds = new RectangleF(0, 0, layer.mTexture.Width, layer.mTexture.Height);
                    DoSpriteShatter(particleManager,
                                    explosionData,
                                    layer.mTexture,
                                    effect,
                                    position,
                                    sourceBounds,
                                    origin,
                                    explosionCenter,
                                    layer.GetRotation());
                }
                else if (layer.mSprite != null)
                {
                    DoSpriteShatter(particleManager, explosionData, layer.mSprite, effect, explosionCenter);
                }
            }
        }

        //-------------------------------------------------------------------------
        public static void DoSpriteShatter(THParticleManager particleManager,
                                           THSpriteShatterData explosionData,
                                           Texture2D texture,
                                           Effect effect,
                                           Vector2 position,
                                           RectangleF sourceBounds,
                                           Vector2 origin,
                                           Vector2 explosionCenter,
                                           float angle)
        {
            // A partial fragment still counts. Example: height 20 with fragment size 16 gives 2
            // rows.
            int numXFragments = (int)Math.Ceiling(sourceBounds.Width / explosionData.mFragmentSize);
            int numYFragments = (int)Math.Ceiling(sourceBounds.Height / explosionData.mFragmentSize);
            int numFragments = numXFragments * numYFragments;


            // Capacity is the fragment count times GetExplosionsInBuffer, so several shatters can
            // share the buffer. The buffer draws in the FRONT layer with "DefaultTechnique" and
            // alpha rendering.
            THParticleBuffer buffer = particleManager.AllocateShatterBuffer(explosionData, texture, THRenderLayer.FRONT, effect, "DefaultTechnique", numFragments * explosionData.GetExplosionsInBuffer(), THRenderType.Alpha);

            buffer.SetDrag(explosionData.mDrag);

            buffer.SetScaleStart(explosionData.mScaleStart);
            buffer.SetScaleEnd(explosionData.mScaleEnd);
            // The mid-life scale is the average of the start and end scales.
            buffer.SetScaleMid((explosionData.mScaleStart + explosionData.mScaleEnd) * 0.5f);

            buffer.BeginSpawn();
            // The allocation may lower numFragments. The returned index is where spawning starts
            // in the buffer's ring of particles.
            int index = buffer.AllocateParticles(ref numFragments);

            // BeginSpawn is always paired with EndSpawn, even when nothing could be allocated.
            if (numFragments == 0)
            {
                buffer.EndSpawn();
                return;
            }

            THParticle[] particles = buffer.GetParticles();

            // Fragment positions are built in a local space whose (0,0) is the sprite's origin, so
            // the top-left tile starts at minus the origin.
            Vector2 start = -origin;
            Matrix rotationMatrix = Matrix.CreateRotationZ(angle);

            float duration = explosionData.mMaxAge;
            // Each variation is a fraction of its base value. Example: max age 60 with age
            // variation 0.25 gives lifetimes drawn from 45 to 75.
            float durationVariation = duration * explosionData.mAgeVariation;

            float speed = explosionData.mRadialSpeed;
            float speedVariation = explosionData.mRadialSpeed * explosionData.mSpeedVariation;

            Vector2 velocity = explosionData.mInitialVelocity;
            Vector2 velocityVariation = explosionData.mInitialVelocity  * explosionData.mVelocityVariation;

            float rotation = explosionData.mRotationRate;
            float rotationVariation = rotation * explosionData.mRotationVariation;

            float xSize = explosionData.mFragmentSize;
            float ySize = explosionData.mFragmentSize;

            // The first column absorbs the whole overshoot. For example, width 50 with size
            // 16 gives 4 columns, an overshoot of 14, and a first column 2 px wide.
            if (!THUtil.IsEqualFloat(sourceBounds.Width % explosionData.mFragmentSize, 0.0f))
            {
                float width = numXFragments * explosionData.mFragmentSize;
                float diff = width - sourceBounds.Width;
                xSize = explosionData.mFragmentSize - diff;
            }

            // Rows follow the same rule as columns: the first row takes the whole overshoot, and
            // later rows are full size.
            if (!THUtil.IsEqualFloat(sourceBounds.Height % explosionData.mFragmentSize, 0.0f))
            {
                float height = numYFragments * explosionData.mFragmentSize;
                float diff = height - sourceBounds.Height;
                ySize = explosionData.mFragmentSize - diff;
            }

            // This point serves only to give a normalising length, maxDistSq, for the speed
            // falloff below. Example: a 32x32 source with origin (16,16) and size 16 gives (8,
            // 36), length about 36.9.
            Vector2 explosionPosition = new Vector2(sourceBounds.Width * 0.5f - xSize * 0.5f, sourceBounds.Height - start.Y * 0.25f);
            float maxDistSq = explosionPosition.Length();
            Vector2 particlePosition = start;
            // Texture sampling starts at the source rectangle's corner, so atlas frames keep their
            // offset inside the texture.
            float yTexturePosition = sourceBounds.Y;

            THFastRandom rand = THGame.mGame.GetDateTimeRandom();

            Vector2 particleSize = new Vector2(xSize, ySize);

            int spawnIndex = index;
            int count = 0;
            for (int y = 0; y < numYFragments; ++y)
            {
                particlePosition.X = start.X;
                particleSize.X = xSize;
                float xTexturePosition = sourceBounds.X;

                for (int x = 0; x < numXFragments; ++x)
                {
                    THParticle particle = new THParticle();
                    // Texture coordinates are divided by the full texture size because the
                    // particle shader expects normalised UVs.
                    particle.mTexCoords.X = xTexturePosition / texture.Width;
                    particle.mTexCoords.Y = yTexturePosition / texture.Height;
                    particle.mTexCoords.Width = particleSize.X / texture.Width;
                    particle.mTexCoords.Height = particleSize.Y / texture.Height;

                    // The tile centre is rotated about the sprite origin and then translated to
                    // the world position, so fragments start exactly where the rotated sprite was
                    // drawn.
                    Vector2 tileCenter = particlePosition + particleSize * 0.5f;

                    Vector2 rotatedCenter = Vector2.Transform(tileCenter, rotationMatrix);

                    particle.mPosition = rotatedCenter + position;

                    // The four corner offsets form a quad around the particle centre, sized to
                    // this fragment, which may be the narrower first column or row.
                    particle.mVertexOffset0 = particleSize * new Vector2(-0.5f, -0.5f);
                    particle.mVertexOffset1 = particleSize * new Vector2(0.5f, -0.5f);
                    particle.mVertexOffset2 = particleSize * new Vector2(-0.5f, 0.5f);
                    particle.mVertexOffset3 = particleSize * new Vector2(0.5f, 0.5f);

                    particle.mRotation = angle;

                    // angleVariation is in degrees and is split evenly either side. Example: 30
                    // gives a random tilt within ±15 degrees added to the sprite angle.
                    float particleAngleVariation = MathHelper.ToRadians(explosionData.angleVariation * 0.5f);
                    particle.mRotation += MathHelper.Lerp(-particleAngleVariation, particleAngleVariation, (float)rand.NextDouble());

                    // The outward direction is taken in unrotated local space, where
                    // explosionCenter lives (the default is the sprite origin), and then rotated
                    // to match the sprite.
                    Vector2 cur = tileCenter  - explosionCenter;
                    // Falloff example: using the 36.9 length above, a tile centre 11.3 away gives
                    // (11.3 / 36.9)^0.4 ≈ 0.62 of the radial speed. The 0.4 power keeps inner
                    // tiles from being too slow.
                    float dist = (float)Math.Pow(cur.Length() / maxDistSq, 0.4f);

                    cur = Vector2.Transform(cur, rotationMatrix);

                    float curSpeed = MathHelper.Lerp(speed - speedVariation, speed + speedVariation, (float)rand.NextDouble());
                    Vector2 curVelocity = Vector2.Lerp(velocity - velocityVariation, velocity + velocityVariation, (float)rand.NextDouble());
                    // Final velocity is the randomised shared drift plus the outward direction
                    // times the randomised radial speed times the falloff.
                    particle.mVelocity = curVelocity + Vector2.Normalize(cur)  * curSpeed * dist;
                    particle.mAcceleration = explosionData.mAcceleration;

                    float curRotationRate = MathHelper.Lerp(rotation - rotationVariation, rotation + rotationVariation, (float)rand.NextDouble());
                    // Spin direction follows horizontal travel: fragments moving left spin the
                    // opposite way to those moving right.
                    if (particle.mVelocity.X < 0)
                    {
                        particle.mRotationRate = -curRotationRate;
                    }
                    else
                    {
                        particle.mRotationRate = curRotationRate;
                    }

                    particle.mColor = Color.White;

                    particle.mMaxAge = MathHelper.Lerp(duration - durationVariation, duration + durationVariation, (float)rand.NextDouble());
                    particle.mAge = 0.0f;

                    particle.mIsAlive = true;

                    xTexturePosition += particleSize.X;

                    particlePosition.X += particleSize.X;
                    // Only the first column uses the reduced width. Every later tile in the row is
                    // full size.
                    particleSize.X = explosionData.mFragmentSize;

                    particles[spawnIndex] = particle;
                    // Writes wrap around the end of the particle array, because the allocation can
                    // start near its end.
                    spawnIndex = (spawnIndex + 1) % particles.Length;
                    ++count;

                    // Stops once the allocated count is spawned, which may be fewer than the full
                    // grid when the buffer had limited room.
                    if (count >= numFragments)
                    {
                        break;
                    }
                }

                if (count >= numFragments)
                {
                    break;
                }

                yTexturePosition += particleSize.Y;

                particlePosition.Y += particleSize.Y;
                // Only the first row uses the reduced height.
                particleSize.Y = explosionData.mFragmentSize;
            }
            // Closes the spawn begun above, including on this early-exit path via the count guard.
            buffer.EndSpawn();
        }
    }
}
