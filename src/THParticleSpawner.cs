/*
 * Emits particles from one spawner definition into a ring buffer, either one shared through the
 * manager or one it owns. Callers set position, rotation, parent velocity, tint and emission
 * scale. Update turns elapsed frames into a fractional particle count and keeps the remainder
 * between frames. Spawn writes the whole-number part into the buffer and gives each new particle a
 * staggered simulate time across the interval. Direction, speed, spin and lifetime of each
 * particle are randomised from the definition with a generator seeded from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
    internal class THParticleSpawner
    {
        private THParticleSpawnerData mSpawnerData;
        private THParticleManager mParticleManager;
        private THParticleBuffer mParticleBuffer;
        private THFastRandom mRandom;
        private Vector2 mPosition;
        private Vector2 mLastPosition;
        private Vector2 mParentVelocity;
        private float mAngle;
        private float mLastAngle;
        /// <summary>
        /// Fractional particles carried between frames; only its whole part is ever spawned.
        /// </summary>
        private float mSpawnAccumulator;
        /// <summary>
        /// Stays zero until SetEmissionScale is called, and Update emits nothing while it isn't
        /// positive.
        /// </summary>
        private float mEmissionScale;
        private float mAdditionalMaxAge;
        /// <summary>
        /// Advances once per particle, but only when the definition has mUniqueIDs set.
        /// </summary>
        private uint mNextParticleID;
        private Vector4 mTint = Vector4.One;
        private bool mIsFirstFrame = true;

        public THParticleSpawner(ContentManager content, THParticleSpawnerData spawnerData, THParticleManager particleManager, Effect effect)
        {
            mSpawnerData = spawnerData;
            mParticleManager = particleManager;
            mRandom = new THFastRandom(spawnerData.mSeed);
            // Spawners built from the same definition object get the same buffer, and the drag,
            // alignment and intensity below are applied to that shared buffer each time one is
            // constructed.
            mParticleBuffer = mParticleManager.AllocateBuffer(spawnerData, effect, mSpawnerData.mTechnique, spawnerData.mMaxCount);
            mParticleBuffer.SetDrag(mSpawnerData.mDrag);
            mParticleBuffer.SetVelocityAligned(spawnerData.mVelocityAligned);
            mParticleBuffer.SetIntensity(spawnerData.mIntensity);
            // The initial burst uses simulate times of zero, so these particles aren't advanced
            // past their spawn state.
            if (spawnerData.mInitialCount > 0)
                Spawn(spawnerData.mInitialCount, 0.0f, 0.0f);
        }

        /// <summary>
        /// Builds a private buffer that is never filed in a manager layer, so the manager's Update
        /// and Draw don't reach it, and mParticleManager stays null.
        /// </summary>
        public THParticleSpawner(ContentManager content, THParticleSpawnerData spawnerData, Effect effect)
        {
            mSpawnerData = spawnerData;
            mRandom = new THFastRandom(spawnerData.mSeed);
            mParticleBuffer = new THParticleBuffer(content, spawnerData, effect, mSpawnerData.mTechnique, spawnerData.mMaxCount);
            mParticleBuffer.SetDrag(mSpawnerData.mDrag);
            mParticleBuffer.SetVelocityAligned(spawnerData.mVelocityAligned);
            mParticleBuffer.SetIntensity(spawnerData.mIntensity);
            if (spawnerData.mInitialCount > 0)
                Spawn(spawnerData.mInitialCount, 0.0f, 0.0f);
        }

        public THParticleSpawnerData GetSpawnerData()
        {
            return mSpawnerData;
        }

        public THParticleBuffer GetBuffer()
        {
            return mParticleBuffer;
        }

        public THParticle[] GetParticles()
        {
            return mParticleBuffer.GetParticles();
        }

        internal void SetPosition(Vector2 position)
        {
            mPosition = position;
        }

        internal void SetVelocity(Vector2 velocity)
        {
            mParentVelocity = velocity;
        }

        internal void SetRotation(float rotation)
        {
            mAngle = rotation;
        }

        internal void SetTint(Vector4 tint)
        {
            mTint = tint;
        }

        internal void SetEmissionScale(float emissionScale)
        {
            mEmissionScale = emissionScale;
        }

        internal void SetAdditionalMaxAge(float additionalAge)
        {
            mAdditionalMaxAge = additionalAge;
        }

        internal void SetAdditionalScale(Vector2 additionalScale)
        {
            mParticleBuffer.SetAdditionalScale(additionalScale);
        }

        internal void Update(float elapsedFrames)
        {
            if (mEmissionScale > 0.0f)
            {
                // The accumulator is set to 1 rather than added to, so the first emitting frame
                // always produces at least one particle, even at a low rate.
                if (mIsFirstFrame)
                {
                    mSpawnAccumulator = 1.0f; // spawn one particle on the first frame
                    mIsFirstFrame = false;
                }
                // Particles per frame at 60 frames per second, scaled by emission; for example,
                // mPPS 180 at scale 1 gives 3.
                float pps = mSpawnerData.mPPS * (1.0f / 60.0f) * mEmissionScale;
                mSpawnAccumulator += elapsedFrames * pps;
                // With 0.2 carried over and 3 added, the accumulator is 3.2, so three particles
                // spawn and 0.2 carries to the next frame.
                float spawn = (float)Math.Floor(mSpawnAccumulator);
                if (spawn > 0.0f) // only spawn the integer portion of the number of particles allotted
                {
                    float simulate_time_delta = 0.0f;
                    if (pps > 0.0f)
                        simulate_time_delta = 1.0f / (pps);
                    float new_spawn_accumulator = mSpawnAccumulator - spawn;
                    // With 0.2 left and a delta of 1/3, the newest particle is simulated about
                    // 0.067 frames.
                    float most_recent_particle_simulate_time = new_spawn_accumulator * simulate_time_delta;
                    Spawn((int)spawn, simulate_time_delta, most_recent_particle_simulate_time);
                    mSpawnAccumulator = new_spawn_accumulator;
                }
            }
            // Recorded on every call, whether or not anything was emitted.
            mLastPosition = mPosition;
            mLastAngle = mAngle;
        }

        /// <summary>
        /// Returns an offset from the spawner's start point: zero for POINT and any other shape not
        /// handled, a uniform point in mBounds for RECTANGLE, and unlike mStartOffset it is not
        /// rotated by mAngle.
        /// </summary>
        public Vector2 ComputeSpawnPosition()
        {
            Vector2 position = Vector2.Zero;
            switch (mSpawnerData.mSpawnShape)
            {
                case THSpawnShape.POINT:
                    position = Vector2.Zero;
                    break;
                case THSpawnShape.RECTANGLE:
                    position.X = MathHelper.Lerp(mSpawnerData.mBounds.X, mSpawnerData.mBounds.Right, (float)mRandom.NextDouble());
                    position.Y = MathHelper.Lerp(mSpawnerData.mBounds.Y, mSpawnerData.mBounds.Bottom, (float)mRandom.NextDouble());
                    break;
            }
            return position;
        }

        internal void Spawn(int count, float simulate_time_delta, float most_recent_particle_simulate_time)
        {
            mParticleBuffer.BeginSpawn();
            // count is passed by ref so the buffer can change it; the loop writes that many
            // particles from spawn_start, wrapping at the array end.
            int spawn_start = mParticleBuffer.AllocateParticles(ref count);
            THParticle[] particles = mParticleBuffer.GetParticles();
            float age_variation = mSpawnerData.mMaxAge * mSpawnerData.mAgeVariation;
            float rotation_rate_variation = mSpawnerData.mRotationRate * mSpawnerData.mRotationVariation;
            Matrix I = Matrix.CreateRotationZ(mAngle);
            Vector2 newposition = mPosition + Vector2.Transform(mSpawnerData.mStartOffset, I);
            int index = spawn_start;
            // With count 3, a delta of 1/3 and 0.067 for the newest, the oldest particle gets
            // about 0.733 frames, then 0.4, then 0.067.
            float particle_simulate_time = simulate_time_delta * (count - 1) + most_recent_particle_simulate_time; // first particle in the list should update the longest amount of time
            float linear_simulate_time = particle_simulate_time;
            for (int i = 0; i < count; i++)
            {
                THParticle particle = new THParticle();
                particle.mIsAlive = true;
                float angle = mAngle;
                particle.mPosition = newposition + ComputeSpawnPosition();
                // mAngleVariation is the full spread in degrees, split evenly either side; 30
                // gives a random offset between -15 and +15 degrees.
                float angle_variation = MathHelper.ToRadians(mSpawnerData.mAngleVariation * 0.5f);
                angle_variation = MathHelper.Lerp(-angle_variation, angle_variation, (float)mRandom.NextDouble());
                float velocity_angle = angle + angle_variation;
                Matrix R = Matrix.CreateRotationZ(velocity_angle);
                particle.mVelocity = Vector2.Transform(mSpawnerData.mVelocity, R);
                if (mSpawnerData.mInitialVelocityAligned)
                    particle.mRotation = THUtil.GetAngleFromVector(Vector2.Normalize(particle.mVelocity));
                // Speed factor is 1 plus or minus mSpeedVariation, so 0.2 gives a factor between
                // 0.8 and 1.2.
                float speed = 1.0f + MathHelper.Lerp(-mSpawnerData.mSpeedVariation, mSpawnerData.mSpeedVariation, (float)mRandom.NextDouble());
                particle.mVelocity *= speed;
                particle.mVelocity *= MathHelper.Lerp(0.75f, 1.0f, mEmissionScale); // lower the emmision scale to move particles slower. Otherwise, the particles spawned before the emission scale adjusts are significantly faster
                // Added after all scaling, so the parent's velocity carries over unscaled.
                particle.mVelocity += mParentVelocity;
                particle.mAcceleration = mSpawnerData.mAcceleration;
                float rate = MathHelper.Lerp(mSpawnerData.mRotationRate - rotation_rate_variation, mSpawnerData.mRotationRate + rotation_rate_variation, (float)mRandom.NextDouble());
                // Spin direction follows horizontal motion, so particles moving left rotate the
                // opposite way to those moving right.
                if (particle.mVelocity.X < 0.0f)
                    particle.mRotationRate = -rate;
                else
                    particle.mRotationRate = rate;
                particle.mColor = new Color(mSpawnerData.mColor * mTint);
                if (mSpawnerData.mUniqueIDs)
                    particle.mID = mNextParticleID++;
                else
                    particle.mID = 0;
                if (mSpawnerData.mMaxAge > 0.0f)
                {
                    // Lifetime varies by mAgeVariation as a fraction of mMaxAge, so 10 with 0.2
                    // gives 8 to 12; the additional age is then added, and results at or below
                    // zero are raised to 0.01.
                    particle.mMaxAge = MathHelper.Lerp(mSpawnerData.mMaxAge - age_variation, mSpawnerData.mMaxAge + age_variation, (float)mRandom.NextDouble());
                    particle.mMaxAge += mAdditionalMaxAge;
                    if(particle.mMaxAge <= 0.0f)
                        particle.mMaxAge = 0.01f;
                }
                else
                {
                    particle.mMaxAge = 0.0f;
                }
                particle.mAge = 0.0f;
                // Each particle is simulated for its own time, then the time steps down by delta
                // for the next, newer particle.
                mParticleBuffer.SimulateParticle(ref particle, linear_simulate_time);
                linear_simulate_time -= simulate_time_delta;
                particles[index] = particle;
                // Wraps to 0 past the end of the array, matching the ring layout AllocateParticles
                // hands out.
                index = (index + 1) % particles.Length;
            }
            mParticleBuffer.EndSpawn();
        }
    }
}
