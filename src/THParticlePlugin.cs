namespace WelveRex
{
    //=============================================================================
    // THParticlePlugin
    //=============================================================================
    /// <summary>
    /// Work a particle buffer runs on its particles after spawning or around its update. A plugin
    /// set to newly spawned only visits the particles of the current spawn batch.
    /// </summary>
    internal abstract class THParticlePlugin
    {
        protected THParticleBuffer mBuffer;
        protected bool mNewlySpawnedOnly;

        //-----------------------------------------------------------------------------------
        internal void SetBuffer(THParticleBuffer buffer)
        {
            mBuffer = buffer;
        }

        //-----------------------------------------------------------------------------------
        internal void SetNewlySpawnedOnly(bool newlySpawnedOnly)
        {
            mNewlySpawnedOnly = newlySpawnedOnly;
        }

        //-----------------------------------------------------------------------------------
        public abstract void Update(float elapsedFrames);
    }
}
