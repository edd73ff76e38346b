/*
 * Keeps a fixed-size ring of particles, simulates them and draws each one as a textured quad
 * through a dynamic vertex buffer and a prebuilt index buffer. Live particles form one contiguous
 * run that starts at mOldestIndex and wraps past the array end. BeginSpawn, AllocateParticles and
 * EndSpawn claim the slots just past that run, and take over the oldest slots once it is full.
 * Update runs the pre-update plugins, advances the run and closes the gaps left by particles whose
 * age reached 1, then runs the post-update plugins. Draw turns each particle's age into a fade and
 * a scale and fills the vertices from newest to oldest.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THParticleBuffer
    {
        /// <summary>
        /// Null when the buffer is built with an explicit texture; the spawner-data constructor and
        /// SetAdditionalScale both read it.
        /// </summary>
        THParticleSpawnerData mSpawnerData;

        Texture2D mTexture;
        Effect mEffect;
        EffectTechnique mTechnique;
        /// <summary>
        /// Frames of the named animation in the sprite sheet, or null when there is no sheet, no
        /// animation name or no matching name.
        /// </summary>
        List<THFrameData> mFrames;

        /// <summary>
        /// Chooses how Draw applies the fade: Alpha scales only the alpha byte, and any other type
        /// scales every colour channel.
        /// </summary>
        THRenderType mRenderType;

        /// <summary>
        /// Ring storage whose length is the capacity; every index step wraps with modulo this
        /// length.
        /// </summary>
        THParticle[] mParticles;

        /// <summary>
        /// Per-frame UVs and corner offsets precomputed from mFrames; it stays null without an
        /// animation, and SimulateParticle then leaves each particle's own offsets and texture
        /// coordinates untouched.
        /// </summary>
        THParticleFrame[] mFrameInfo;

        /// <summary>
        /// Four vertices per slot, filled by Draw in draw order, so only the first mAliveCount*4
        /// hold current data.
        /// </summary>
        THParticleVertexFormat[] mVertices;
        /// <summary>
        /// Six indices per slot, describing two triangles; they are built once in the constructor
        /// and never rewritten.
        /// </summary>
        short[] mIndices;
        DynamicVertexBuffer mVertexBuffer;
        DynamicIndexBuffer mIndexBuffer;
        int mStride;

        /// <summary>
        /// Number of live particles in the contiguous run that starts at mOldestIndex;
        /// AllocateParticles keeps it at or below mParticles.Length.
        /// </summary>
        int mAliveCount;

        float mDrag;
        bool mVelocityAligned;

        // Determines where in the list the oldest particle is stored.
        int mOldestIndex;

        // Determines where in the list the next SPAWN should start. Not the next SIMULATE or DRAW start point.
        int mSpawnStart;
        /// <summary>
        /// Slots handed out by AllocateParticles since the last BeginSpawn; the next allocation
        /// starts after them.
        /// </summary>
        int mSpawnCount;

        /// <summary>
        /// Defaults for buffers without spawner data, which the spawner-data constructor
        /// overwrites. The ages here are fractions of a particle's life, from 0 to 1.
        /// </summary>
        float mScaleInAge = 0f;
        float mScaleOutAge = 0.5f;
        Vector2 mScaleStart = new Vector2(1, 1);
        Vector2 mScaleMid = new Vector2(1, 1);
        Vector2 mScaleEnd = new Vector2(1, 1);

        float mFadeInAge = 0f;
        float mFadeOutAge = 0.5f;
        float mFadeStart = 1f;
        float mFadeEnd = 1f;

        /// <summary>
        /// Elapsed frames per animation frame. Without an animation it stays 1 and mFrameCount
        /// stays 1, so the frame index is always 0.
        /// </summary>
        float mFrameDelay = 1f;
        int mFrameCount = 1;

        /// <summary>
        /// mBrightness multiplies the fade factor in Draw, while mIntensity is passed to the effect
        /// as a shader parameter.
        /// </summary>
        float mBrightness = 1f;
        float mIntensity = 1f;

        /// <summary>
        /// The Add methods register plugins and hand each one this buffer. EndSpawn runs the
        /// post-spawn list, and Update runs the other two lists before and after the simulation.
        /// </summary>
        List<THParticlePlugin> mPostSpawnPlugins = new List<THParticlePlugin>();
        List<THParticlePlugin> mPreUpdatePlugins = new List<THParticlePlugin>();
        List<THParticlePlugin> mPostUpdatePlugins = new List<THParticlePlugin>();

        /// <summary>
        /// Seeded with a fixed constant so its sequence repeats; it is reseeded from spawner data
        /// and on room activation.
        /// </summary>
        THFastRandom mRandom;


        /// <summary>
        /// Sets up the effect, the particle slots, the indices and the GPU buffers but no texture,
        /// which the public constructors supply.
        /// </summary>
        protected THParticleBuffer(ContentManager content, Effect effect, string technique, THRenderType renderType, int size)
        {
            mEffect = effect;
            mTechnique = effect.Techniques[technique];
            mStride = THParticleVertexFormat.VertexDeclaration.VertexStride;

            mRenderType = renderType;

            mRandom = new THFastRandom(1934232355);

            mParticles = new THParticle[size];
            for (int i = 0; i < mParticles.Length; i++)
            {
                // Every slot starts dead, so the first boundary check in AllocateParticles finds
                // free slots.
                mParticles[i].mIsAlive = false;
            }

            mVertices = new THParticleVertexFormat[mParticles.Length * 4];
            // The indices are shorts, so the highest vertex index, 4*size-1, must fit in 32767;
            // this holds for a size of at most 8192.
            mIndices = new short[mParticles.Length * 6];          
            short index = 0;
            int k = 0;
            for (int i = 0; i < mParticles.Length; i++)
            {
                // 2--3
                // | /|   012 -> 0, 1, 2
                // |/ |   123 -> 1, 3, 2
                // 0--1
                mIndices[k++] = index;
                mIndices[k++] = (short)(index + 1);
                mIndices[k++] = (short)(index + 2);
                mIndices[k++] = (short)(index + 1);
                mIndices[k++] = (short)(index + 3);
                mIndices[k++] = (short)(index + 2);
                // Each quad uses only its own four vertices; for example, slot 2 gets the indices
                // 8, 9, 10, 9, 11, 10.
                index += 4;
            }

            // Both buffers are sized for the full capacity, so Draw can upload any alive count
            // without reallocating.
            mVertexBuffer = new DynamicVertexBuffer(THGame.mGame.GraphicsDevice, 
                        typeof(THParticleVertexFormat), mVertices.Length, BufferUsage.WriteOnly);
            // XNA and FNA raise ContentLost when the device loses buffer contents, and the
            // ...ContentLost handlers below re-upload the CPU copy. MonoGame never loses them
            // (IsContentLost is always false) and has no such event, so nothing is hooked.

            mIndexBuffer = new DynamicIndexBuffer(THGame.mGame.GraphicsDevice, 
                        typeof(short), mIndices.Length, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// Loads the sprite sheet, an optional colour-scheme texture and the animation frames, then
        /// copies the fade and scale settings from the data.
        /// </summary>
        public THParticleBuffer(ContentManager content, THParticleSpawnerData spawnerData, Effect effect, string technique, int size)
            :this(content, effect, technique, spawnerData.mRenderType, size)
        {
            mSpawnerData = spawnerData;
            // Replaces the constant seed set by the shared constructor with the spawner's own
            // seed.
            mRandom.Reinitialise(spawnerData.mSeed);


            if (!String.IsNullOrEmpty(spawnerData.mSpriteSheet))
            {
                // The sheet data is read directly by path, while the texture below goes through
                // the content manager with a path that has no Content/ prefix.
                string path = "Content/Art/Sprites/Packed/" + spawnerData.mSpriteSheet;
                THSpriteSheetData spriteSheetData = null;
                {
                    spriteSheetData = (THSpriteSheetData)THXMLDataLoader.Deserialize(path, typeof(THSpriteSheetData));
                }
                THSpriteData spriteData = spriteSheetData.mSpriteData;

                if (!String.IsNullOrEmpty(spawnerData.mColorScheme))
                {
                    // A colour scheme picks a texture variant with an underscore suffix; for
                    // example, texture spark with scheme blue loads spark_blue.
                    mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + spriteData.mTextureName + "_" + spawnerData.mColorScheme);
                }
                else
                {
                    mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + spriteData.mTextureName);
                }

                mFrames = null;
                if (!String.IsNullOrEmpty(spawnerData.mAnimation))
                {
                    // The first animation with a matching name wins; without a match, mFrames
                    // stays null and no frame info is built.
                    foreach (THSpriteAnimationData animation in spriteData.mAnimations)
                    {
                        if (animation.mName == spawnerData.mAnimation)
                        {
                            mFrames = animation.mFramesList;
                            break;
                        }
                    }
                }
                if (mFrames != null)
                {
                    mFrameInfo = new THParticleFrame[mFrames.Count];

                    for (int i = 0; i < mFrames.Count; i++)
                    {
                        RectangleF r = mFrames[i].GetSourceRect();
                        // UVs are normalised by the texture size: a source rect at x 64 with width
                        // 32 on a 256-wide texture gives u 0.25 and a width of 0.125.
                        mFrameInfo[i].mUVs = new RectangleF(r.X / mTexture.Width, r.Y / mTexture.Height, r.Width / mTexture.Width, r.Height / mTexture.Height);

                        Vector2 actualOrigin = new Vector2(mFrames[i].mOriginX, mFrames[i].mOriginY);
                        Vector2 cropOffset = new Vector2(mFrames[i].mCropX, mFrames[i].mCropY);

                        // Corner 0 sits at the crop offset minus the origin; corners 1 and 3 add
                        // mUVWidth and corners 2 and 3 add mUVHeight. With origin (16,16), crop
                        // (2,0) and a 12 by 32 frame, corner 0 is (-14,-16) and corner 3 is
                        // (-2,16).
                        mFrameInfo[i].mVertexOffset0.X = -actualOrigin.X + cropOffset.X;
                        mFrameInfo[i].mVertexOffset0.Y = -actualOrigin.Y + cropOffset.Y;
                        mFrameInfo[i].mVertexOffset1.X = -actualOrigin.X + cropOffset.X + mFrames[i].mUVWidth;
                        mFrameInfo[i].mVertexOffset1.Y = -actualOrigin.Y + cropOffset.Y;
                        mFrameInfo[i].mVertexOffset2.X = -actualOrigin.X + cropOffset.X;
                        mFrameInfo[i].mVertexOffset2.Y = -actualOrigin.Y + cropOffset.Y + mFrames[i].mUVHeight;
                        mFrameInfo[i].mVertexOffset3.X = -actualOrigin.X + cropOffset.X + mFrames[i].mUVWidth;
                        mFrameInfo[i].mVertexOffset3.Y = -actualOrigin.Y + cropOffset.Y + mFrames[i].mUVHeight;
                    }

                    // A spawner delay below 0.01 counts as unset and falls back to the first
                    // frame's own delay, floored at 1; a spawner delay of 0 with a frame delay of
                    // 0.5 gives 1.
                    if (spawnerData.mFrameDelay >= 0.01f)
                    {
                        mFrameDelay = spawnerData.mFrameDelay;
                    }
                    else
                    {
                        mFrameDelay = Math.Max(1f, mFrames[0].mDelay);
                    }

                    mFrameCount = mFrames.Count;
                }
            }

            // Fade and scale are copied from the data whether or not a sprite sheet was loaded.
            mFadeStart = mSpawnerData.mFadeStart;
            mFadeEnd = mSpawnerData.mFadeEnd;
            mFadeInAge = mSpawnerData.mFadeInAge;
            mFadeOutAge = mSpawnerData.mFadeOutAge;

            mScaleInAge = mSpawnerData.mScaleInAge;
            mScaleOutAge = mSpawnerData.mScaleOutAge;
            mScaleStart = mSpawnerData.mScaleStart;
            mScaleMid = mSpawnerData.mScaleMid;
            mScaleEnd = mSpawnerData.mScaleEnd;
        }

        /// <summary>
        /// Re-uploads the first mAliveCount*4 vertices from the CPU copy.
        /// </summary>
        void VertexBufferContentLost(object sender, EventArgs e)
        {
            int verticesFilled = mAliveCount * 4;
            mVertexBuffer.SetData<THParticleVertexFormat>(0, mVertices, 0, verticesFilled, mStride);
        }

        /// <summary>
        /// The index data never changes after construction, so the whole array is uploaded again.
        /// </summary>
        void IndexBufferContentLost(object sender, EventArgs e)
        {
            mIndexBuffer.SetData<short>(mIndices);
        }

        /// <summary>
        /// Restarts the random sequence so each activation replays the same values, using the
        /// spawner seed when there is data and the shared constructor's constant otherwise.
        /// </summary>
        internal void OnRoomActivate()
        {
            if (mSpawnerData != null)
            {
                mRandom.Reinitialise(mSpawnerData.mSeed);
            }
            else
            {
                mRandom.Reinitialise(1934232355);
            }
        }

        public THFastRandom GetRandom()
        {
            return mRandom;
        }

        internal void SetTexture(Texture2D texture)
        {
            mTexture = texture;
        }

        public THParticleBuffer(ContentManager content, Texture2D texture, Effect effect, string technique, THRenderType renderType, int size)
            : this(content, effect, technique, renderType, size)
        {
            mTexture = texture;
        }

        /// <summary>
        /// Disposes both GPU buffers; Draw must not run on this buffer afterwards.
        /// </summary>
        internal void Shutdown()
        {
            mIndexBuffer.Dispose();
            mVertexBuffer.Dispose();
        }

        /// <summary>
        /// Returns the backing array itself. Callers need GetOldestIndex, GetAliveCount and modulo
        /// wrapping to find the live particles.
        /// </summary>
        public THParticle[] GetParticles()
        {
            return mParticles;
        }

        public int GetAliveCount()
        {
            return mAliveCount;
        }

        public int GetOldestIndex()
        {
            return mOldestIndex;
        }

        /// <summary>
        /// Together with GetSpawnCount, it gives the slots allocated since the last BeginSpawn,
        /// wrapping at the array end.
        /// </summary>
        public int GetSpawnStart()
        {
            return mSpawnStart;
        }

        public int GetSpawnCount()
        {
            return mSpawnCount;
        }

        public Texture2D GetTexture()
        {
            return mTexture;
        }
        
        /// <summary>
        /// Adds the offset to the spawner data's scales rather than to the current ones, so
        /// repeated calls don't accumulate and earlier SetScale calls are replaced. It needs a
        /// buffer built from spawner data.
        /// </summary>
        internal void SetAdditionalScale(Vector2 scale)
        {            
            mScaleStart = mSpawnerData.mScaleStart + scale;
            mScaleMid = mSpawnerData.mScaleMid + scale;
            mScaleEnd = mSpawnerData.mScaleEnd + scale;
        }

        internal void AddPreUpdatePlugin(THParticlePlugin plugin)
        {
            mPreUpdatePlugins.Add(plugin);
            plugin.SetBuffer(this);
        }

        internal void AddPostUpdatePlugin(THParticlePlugin plugin)
        {
            mPostUpdatePlugins.Add(plugin);
            plugin.SetBuffer(this);
        }

        /// <summary>
        /// Post-spawn plugins are set to act only on newly spawned particles, and EndSpawn runs
        /// them.
        /// </summary>
        internal void AddPostSpawnPlugin(THParticlePlugin plugin)
        {
            mPostSpawnPlugins.Add(plugin);
            plugin.SetBuffer(this);
            plugin.SetNewlySpawnedOnly(true);
        }

        /// <summary>
        /// Spawning begins just past the newest live particle: with oldest 7, alive 5 and capacity
        /// 10, the start is (7+5)%10 = 2. Call it before AllocateParticles.
        /// </summary>
        internal void BeginSpawn()
        {
            mSpawnStart = (mOldestIndex + mAliveCount) % mParticles.Length;
            mSpawnCount = 0;
        }

        /// <summary>
        /// Runs the post-spawn plugins with zero elapsed frames once the AllocateParticles calls
        /// for this spawn are done.
        /// </summary>
        internal void EndSpawn()
        {
            foreach (THParticlePlugin plugin in mPostSpawnPlugins)
            {
                plugin.Update(0f);
            }
        }

        // This will return the proper starting index, while also updating the
        // count and oldest index as necessary to help address the opposite end
        // of the list, overriding where we'll spawn next time.
        public int AllocateParticles(ref int count)
        {
            // A request larger than the capacity is clipped, and the caller sees the clipped count
            // through the ref.
            if (count > mParticles.Length)
            {
                count = mParticles.Length;
            }

            // With capacity 10, spawn start 4 and nothing spawned yet, a count of 8 gives start 4,
            // nextStart (4+8)%10 = 2 and boundary (4+8-1)%10 = 1, the last slot written.
            int start = (mSpawnStart + mSpawnCount) % mParticles.Length;
            int nextStart = start + count;
            nextStart %= mParticles.Length; // Handles case when we need to write from the front of the list (e.g. start:4 + count8 = mParticles.Length == 10)
            int boundary = (start + count - 1) % mParticles.Length;
            mSpawnCount += count;
            

            // The live run is contiguous and the new slots start right after it, so a run of at
            // most the capacity reaches live slots exactly when its last slot is live. In that
            // case the buffer counts as full, and the oldest becomes the slot after the new ones.
            if (mParticles[boundary].mIsAlive)
            {
                // If the boundaries are bumping into each other, make sure we preserve
                // the oldest particle.
                mOldestIndex = nextStart;
                mAliveCount = mParticles.Length;
            }
            else
            {
                // Otherwise the new slots extend the live run, and the exception guards the bound
                // on the count.
                mAliveCount += count;
                if (mAliveCount > mParticles.Length)
                {
                    throw new Exception("Miscalculated particle alive count.");
                }
            }

            return start;
        }

        internal void SetDrag(float drag)
        {
            mDrag = drag;
        }

        internal void SetVelocityAligned(bool onoff)
        {
            mVelocityAligned = onoff;
        }

        internal void SetBrightness(float brightness)
        {
            mBrightness = brightness;
        }

        internal void SetIntensity(float intensity)
        {
            mIntensity = intensity;
        }

        internal void SetScaleStart(Vector2 scaleStart)
        {
            mScaleStart = scaleStart;
        }

        internal void SetScaleMid(Vector2 scaleMid)
        {
            mScaleMid = scaleMid;
        }

        internal void SetScaleEnd(Vector2 scaleEnd)
        {
            mScaleEnd = scaleEnd;
        }

        /// <summary>
        /// Explicit Euler step: the position moves with the old velocity before acceleration and
        /// drag change it. Drag removes mDrag*elapsedFrames of the velocity, so a drag of 0.1 over
        /// 2 frames keeps 80%.
        /// </summary>
        internal void SimulateParticle(ref THParticle particle, float elapsedFrames)
        {
            // Logic
            particle.mPosition += particle.mVelocity * elapsedFrames;
            particle.mVelocity += particle.mAcceleration * elapsedFrames;
            particle.mVelocity -= particle.mVelocity * mDrag * elapsedFrames;
            if (mVelocityAligned)
            {
                // Velocity-aligned particles face their direction of travel instead of turning by
                // mRotationRate.
                particle.mRotation = THUtil.GetAngleFromVector(Vector2.Normalize(particle.mVelocity));
            }
            else
            {
                particle.mRotation += particle.mRotationRate * elapsedFrames;
            }
            particle.mTotalElapsedFrames += elapsedFrames;
            // Age is the fraction of life used: 30 frames lived with a max age of 60 gives 0.5.
            // With a max age of 0 or less, age is not advanced here and only changes when set
            // elsewhere, as KillParticlesInBounds does.
            if (particle.mMaxAge > 0)
            {
                particle.mAge = particle.mTotalElapsedFrames / particle.mMaxAge;
            }
            // The cast applies to the whole sum before the modulo, and mID staggers particles
            // across frames: 5 frames lived, delay 2, ID 3 and 4 frames give (int)(2.5+3)%4 = 1.
            int frame = (int)(particle.mTotalElapsedFrames / mFrameDelay + (float)particle.mID) % mFrameCount;
            if (mFrameInfo != null)
            {
                particle.mTexCoords = mFrameInfo[frame].mUVs;
                particle.mVertexOffset0 = mFrameInfo[frame].mVertexOffset0;
                particle.mVertexOffset1 = mFrameInfo[frame].mVertexOffset1;
                particle.mVertexOffset2 = mFrameInfo[frame].mVertexOffset2;
                particle.mVertexOffset3 = mFrameInfo[frame].mVertexOffset3;
            }
        }

        /// <summary>
        /// Pre-update plugins see the particles before this step, and post-update plugins see them
        /// after the simulation and the gap closing.
        /// </summary>
        internal void Update(float elapsedFrames)
        {
            foreach (THParticlePlugin plugin in mPreUpdatePlugins)
            {
                plugin.Update(elapsedFrames);
            }
            
            // Clear out expired particles and swap up the list.
            int write = mOldestIndex;
            int read = mOldestIndex;
            int alive = mAliveCount;
            mAliveCount = 0;
            bool lostParticle = false;
            for (int i = 0; i < alive; i++)
            {
                // Particles with an age of 1 or more are dropped without simulation; their age
                // reaches 1 through SimulateParticle or KillParticlesInBounds.
                if (mParticles[read].mAge < 1f)
                {
                    SimulateParticle(ref mParticles[read], elapsedFrames);

                    // Swap buffer order.
                    if (read != write)
                    {
                        mParticles[write] = mParticles[read];
                        // The slot left behind is marked expired and dead, so later checks such as
                        // the boundary test in AllocateParticles treat it as free.
                        mParticles[read].mAge = 1f;
                        mParticles[read].mIsAlive = false;
                    }

                    write = (write + 1) % mParticles.Length;
                    mAliveCount++;
                }
                else
                {
                    lostParticle = true;
                    mParticles[read].mIsAlive = false;
                }
                read = (read + 1) % mParticles.Length;
            }

            foreach (THParticlePlugin plugin in mPostUpdatePlugins)
            {
                plugin.Update(elapsedFrames);
            }
        }

        /// <summary>
        /// Returns an axis-aligned box centred on the origin that encloses the quad at its current
        /// scale and rotation; the scale follows the same age interpolation as Draw.
        /// </summary>
        public RectangleF GetLocalBounds(int i)
        {
            float scaleInAge = mScaleInAge;
            // A zero scale-in age becomes 0.01 only as a divisor. The numerator still uses 0, so
            // the fraction is never positive and the scale is mScaleMid from birth.
            if (scaleInAge == 0f)
            {
                scaleInAge = 0.01f;
            }
            float scaleOutAge = 1f - mScaleOutAge;
            if (scaleOutAge == 0f)
            {
                scaleOutAge = 0.01f;
            }
            Vector2 scale;

            // With a scale-in age of 0.2 and an age of 0.1, (0.2-0.1)/0.2 = 0.5 becomes 1-0.5 =
            // 0.5, halfway from start to mid; from age 0.2 on, the scale is mid.
            float currentScale = (mScaleInAge - mParticles[i].mAge) / scaleInAge;
            currentScale = 1f - MathHelper.Clamp(currentScale, 0f, 1f);
            scale = Vector2.Lerp(mScaleStart, mScaleMid, currentScale);

            // With a scale-out age of 0.5 and an age of 0.75, (0.75-0.5)/0.5 = 0.5, halfway from
            // mid towards end; at age 1 the scale reaches end.
            currentScale = (mParticles[i].mAge - mScaleOutAge) / scaleOutAge;
            currentScale = MathHelper.Clamp(currentScale, 0f, 1f);
            scale = Vector2.Lerp(scale, mScaleEnd, currentScale);

            RectangleF bounds = new RectangleF();
            Vector2 vertexMin = mParticles[i].mVertexOffset0 * scale;
            Vector2 vertexMax = mParticles[i].mVertexOffset3 * scale;
            Vector2 diff = vertexMax - vertexMin;
            // Both rotated edges are measured, so the size encloses the rotated quad. The box is
            // centred on the particle position, not its origin.
            Matrix rot = Matrix.CreateRotationZ(mParticles[i].mRotation);
            Vector2 edgeX = Vector2.Transform(new Vector2(diff.X, 0f), rot);
            Vector2 edgeY = Vector2.Transform(new Vector2(0f, diff.Y), rot);

            // At 90 degrees, a 10 by 4 quad gives a width of 4 and a height of 10.
            bounds.Width = Math.Abs(edgeX.X) + Math.Abs(edgeY.X);
            bounds.Height = Math.Abs(edgeX.Y) + Math.Abs(edgeY.Y);
            Vector2 offset = new Vector2(-bounds.Width * 0.5f, -bounds.Height * 0.5f);
            bounds.Location = offset;
            return bounds;
        }

        // Note that this does not calculate the bounding box of a rotation.
        public RectangleF GetScaledLocalBounds(int i)
        {
            float scaleInAge = mScaleInAge;
            if (scaleInAge == 0f)
            {
                scaleInAge = 0.01f;
            }
            float scaleOutAge = 1f - mScaleOutAge;
            if (scaleOutAge == 0f)
            {
                scaleOutAge = 0.01f;
            }
            Vector2 scale;

            float currentScale = (mScaleInAge - mParticles[i].mAge) / scaleInAge;
            currentScale = 1f - MathHelper.Clamp(currentScale, 0f, 1f);
            scale = Vector2.Lerp(mScaleStart, mScaleMid, currentScale);

            currentScale = (mParticles[i].mAge - mScaleOutAge) / scaleOutAge;
            currentScale = MathHelper.Clamp(currentScale, 0f, 1f);
            scale = Vector2.Lerp(scale, mScaleEnd, currentScale);

            RectangleF bounds = new RectangleF();

            Vector2 vertexMin = mParticles[i].mVertexOffset0 * scale;
            Vector2 vertexMax = mParticles[i].mVertexOffset3 * scale;

            // The box keeps the frame's own origin: it starts at the scaled corner 0 and spans to
            // the scaled corner 3.
            bounds.X = vertexMin.X;
            bounds.Y = vertexMin.Y;
            Vector2 diff = vertexMax - vertexMin;
            bounds.Width = diff.X;
            bounds.Height = diff.Y;

            return bounds;
        }

        /// <summary>
        /// Moves the origin-centred local box to the particle's world position.
        /// </summary>
        public THCollidable GetCollidable(int i)
        {
            RectangleF bounds = GetLocalBounds(i);
            bounds.Offset(mParticles[i].mPosition);

            THCollidable c = new THCollidable(bounds);
            return c;
        }

        internal void ComputeDamage(THCharacter character, THWeapon weapon, float damageEndAge)
        {
            ComputeDamage(character, character.GetAllegiance(), weapon, damageEndAge);
        }

        /// <summary>
        /// Walks the live run from the oldest particle, and only particles younger than
        /// damageEndAge hit; a value of 0.3 limits damage to the first 30% of each life.
        /// </summary>
        internal void ComputeDamage(THCharacter attacker, THAllegiance allegiance, THWeapon weapon, float damageEndAge)
        {
            int read = mOldestIndex;
            for (int i = 0; i < mAliveCount; i++)
            {
                if (mParticles[read].mAge < damageEndAge)
                {
                    THCollidable c = GetCollidable(read);
                    weapon.ComputeAOECharacterCollisionAndDamage(attacker, allegiance, c);
                    weapon.SkewerTilesInBounds(c);
                }
                read = (read + 1) % mParticles.Length;
            }
        }

        /// <summary>
        /// Tests only each particle's position against the bounds. Particles inside get age 1 and
        /// stay in the run until the next Update drops them.
        /// </summary>
        internal void KillParticlesInBounds(RectangleF bounds)
        {
            int alive = GetAliveCount();
            int particleIndex = GetOldestIndex();
            if (alive == 0)
            {
                return;
            }
            for (int i = 0; i < alive; i++)
            {
                Vector2 pos = mParticles[particleIndex].mPosition;


                if (bounds.Contains(pos))
                {
                    mParticles[particleIndex].mAge = 1f;
                }

                particleIndex = (particleIndex + 1) % mParticles.Length;
            }


        }


        /// <summary>
        /// Fills the vertices for all live particles on the CPU, uploads them and draws with the
        /// stored technique, passing the viewport position and size to the effect.
        /// </summary>
        internal void Draw(GraphicsDevice device, Vector2 viewPortPos, Vector2 viewPortSize)
        {
            int verticesIndex = 0;

            // Zero ages become 0.01 only as divisors, as in GetLocalBounds.
            float maxFadeInAge = mFadeInAge;
            if (maxFadeInAge == 0f)
            {
                maxFadeInAge = 0.01f;
            }
            float maxFadeOutAge = 1f - mFadeOutAge;
            if (maxFadeOutAge == 0f)
            {
                maxFadeOutAge = 0.01f;
            }

            float maxScaleInAge = mScaleInAge;
            if (maxScaleInAge == 0f)
            {
                maxScaleInAge = 0.01f;
            }
            float maxScaleOutAge = 1f - mScaleOutAge;
            if (maxScaleOutAge == 0f)
            {
                maxScaleOutAge = 0.01f;
            }

            // readHead is the slot after the newest particle, and stepping back one, wrapping from
            // 0 to the last index, lands on the newest: with oldest 8, alive 2 and capacity 10,
            // readHead is 0 and read starts at 9.
            int readHead = (mOldestIndex + mAliveCount) % mParticles.Length;

            // Draw from the end of the list, backwards. (i.e. back-to-forward overdraw rather than the other way).
            // We need to copy the last element (mOldestIndex + mAliveCount - 1)
            int read;
            if (readHead == 0)
            {
                read = mParticles.Length - 1;
            }
            else
            {
                read = readHead - 1;
            }
            for (int i = 0; i < mAliveCount; i++)
            {
                Color colorized = mParticles[read].mColor;
                Vector2 vertOffsetBase = Vector2.Zero;
                if (mParticles[read].mAge <= 1f)
                {
                    // Fade-in rises from 0 to 1 over the first mFadeInAge of life, and fade-out
                    // falls from 1 to 0 after mFadeOutAge. The smaller value is the lerp weight
                    // from mFadeStart to mFadeEnd; a fade-in age of 0.2 at age 0.1 gives 0.5.
                    float currentFadeIn = (mFadeInAge - mParticles[read].mAge) / maxFadeInAge;
                    currentFadeIn = 1f - MathHelper.Clamp(currentFadeIn, 0f, 1f);

                    float currentFadeOut = (mParticles[read].mAge - mFadeOutAge) / maxFadeOutAge;
                    currentFadeOut = 1f - MathHelper.Clamp(currentFadeOut, 0f, 1f);

                    float currentFade = Math.Min(currentFadeIn, currentFadeOut);
                    if (mRenderType == THRenderType.Alpha)
                    {
                        // Alpha mode fades only the alpha byte, while other modes multiply all
                        // four channels, so the colour darkens with the fade.
                        colorized.A = (byte)(colorized.A * (MathHelper.Lerp(mFadeStart, mFadeEnd, currentFade) * mBrightness));
                    }
                    else
                    {
                        colorized *= MathHelper.Lerp(mFadeStart, mFadeEnd, currentFade) * mBrightness;
                    }

                    float currentScale = (mScaleInAge - mParticles[read].mAge) / maxScaleInAge;
                    currentScale = 1f - MathHelper.Clamp(currentScale, 0f, 1f);
                    vertOffsetBase = Vector2.Lerp(mScaleStart, mScaleMid, currentScale);

                    currentScale = (mParticles[read].mAge - mScaleOutAge) / maxScaleOutAge;
                    currentScale = MathHelper.Clamp(currentScale, 0f, 1f);
                    vertOffsetBase = Vector2.Lerp(vertOffsetBase, mScaleEnd, currentScale);
                }
                else
                {
                    // A particle past the end of its life still gets its four vertices, but with
                    // zero alpha or in black.
                    if (mRenderType == THRenderType.Alpha)
                    {
                        colorized.A = (byte)0x0;
                    }
                    else
                    {
                        colorized = Color.Black;
                    }
                }

                Matrix vertMatrix = Matrix.CreateRotationZ(mParticles[read].mRotation);
                Vector2 position = mParticles[read].mPosition;

                // Snap position to integer so there aren't update tearing issues with sub-pixels.
                position.X = (int)position.X;
                position.Y = (int)position.Y;

                Vector2 vertOffset;
                
                // Each corner offset is scaled, rotated and then added to the position. Corners 1
                // and 3 take the far U edge, and corners 2 and 3 take the far V edge.
                vertOffset = mParticles[read].mVertexOffset0 * vertOffsetBase;
                vertOffset = Vector2.Transform(vertOffset, vertMatrix);
                mVertices[verticesIndex].Position.X = position.X + vertOffset.X;
                mVertices[verticesIndex].Position.Y = position.Y + vertOffset.Y;
                mVertices[verticesIndex].TextureCoordinate.X = mParticles[read].mTexCoords.X;
                mVertices[verticesIndex].TextureCoordinate.Y = mParticles[read].mTexCoords.Y;
                mVertices[verticesIndex].Color = colorized;
                verticesIndex++;
                vertOffset = mParticles[read].mVertexOffset1 * vertOffsetBase;
                vertOffset = Vector2.Transform(vertOffset, vertMatrix);
                mVertices[verticesIndex].Position.X = position.X + vertOffset.X;
                mVertices[verticesIndex].Position.Y = position.Y + vertOffset.Y;
                mVertices[verticesIndex].TextureCoordinate.X = mParticles[read].mTexCoords.X + mParticles[read].mTexCoords.Width;
                mVertices[verticesIndex].TextureCoordinate.Y = mParticles[read].mTexCoords.Y;
                mVertices[verticesIndex].Color = colorized;
                verticesIndex++;
                vertOffset = mParticles[read].mVertexOffset2 * vertOffsetBase;
                vertOffset = Vector2.Transform(vertOffset, vertMatrix);
                mVertices[verticesIndex].Position.X = position.X + vertOffset.X;
                mVertices[verticesIndex].Position.Y = position.Y + vertOffset.Y;
                mVertices[verticesIndex].TextureCoordinate.X = mParticles[read].mTexCoords.X;
                mVertices[verticesIndex].TextureCoordinate.Y = mParticles[read].mTexCoords.Y + mParticles[read].mTexCoords.Height;
                mVertices[verticesIndex].Color = colorized;
                verticesIndex++;
                vertOffset = mParticles[read].mVertexOffset3 * vertOffsetBase;
                vertOffset = Vector2.Transform(vertOffset, vertMatrix);
                mVertices[verticesIndex].Position.X = position.X + vertOffset.X;
                mVertices[verticesIndex].Position.Y = position.Y + vertOffset.Y;
                mVertices[verticesIndex].TextureCoordinate.X = mParticles[read].mTexCoords.X + mParticles[read].mTexCoords.Width;
                mVertices[verticesIndex].TextureCoordinate.Y = mParticles[read].mTexCoords.Y + mParticles[read].mTexCoords.Height;
                mVertices[verticesIndex].Color = colorized;
                verticesIndex++;

                read--;
                if (read < 0)
                {
                    read = mParticles.Length - 1;
                }
            }

            // Only the filled part of the vertex array is uploaded, while the index buffer is
            // uploaded in full on every draw.
            int vertCount = mAliveCount * 4;
            mVertexBuffer.SetData<THParticleVertexFormat>(0, mVertices, 0, vertCount, mStride);
            mIndexBuffer.SetData<short>(mIndices);
            device.Indices = mIndexBuffer;
            device.SetVertexBuffer(mVertexBuffer);
            device.Textures[0] = mTexture;
            
		    THGraphics.SetEffectParameter (mEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions ());
		    THGraphics.SetEffectParameter (mEffect, "ViewportSize",viewPortSize);
		    THGraphics.SetEffectParameter (mEffect, "ViewportPos",viewPortPos);
            THGraphics.SetEffectParameter(mEffect, "Intensity",mIntensity);
            
            mEffect.CurrentTechnique=mTechnique;
            
            foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws two triangles per live particle over vertices 0 to vertCount-1, once for
                // each pass.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                    0, 0, vertCount, 0, mAliveCount * 2);
            }
            device.SetVertexBuffer(null);
        }
    }
}
