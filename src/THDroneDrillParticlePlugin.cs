namespace WelveRex
{
    //=============================================================================
    // THDroneDrillParticlePlugin
    //=============================================================================
    /// <summary>
    /// The drone drill's damage: its Fire does nothing, and its ring particles hurt creatures and
    /// skewer tiles for the drone while the drill is firing. Particles older than damageEndAge, and
    /// the ring still fading after release, do no harm.
    /// </summary>
    internal class THDroneDrillParticlePlugin : THParticlePlugin
    {
        private THDroneDrill mDrill;
        private THDrone mDrone;
        private float mDamageEndAge;

        //-----------------------------------------------------------------------------------
        public THDroneDrillParticlePlugin(THDroneDrill drill, THDrone drone, float damageEndAge)
        {
            mDrill = drill;
            mDrone = drone;
            mDamageEndAge = damageEndAge;
        }

        //-----------------------------------------------------------------------------------
        public override void Update(float elapsedFrames)
        {
            if (mDrill.IsFiring())
            {
                mBuffer.ComputeDamage(mDrone, mDrill, mDamageEndAge);
            }
        }
    }
}
