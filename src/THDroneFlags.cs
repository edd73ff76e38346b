namespace WelveRex
{
    class THDroneFlags
    {

        // Powertatic-specific Flags
        internal const float RUN_SPEED              = 2f;       // pixels per frame
        /// <summary>
        /// A full jump takes 24 frames to reach BASE_JUMP_HEIGHT.
        /// </summary>
        internal const float BASE_JUMP_TIME         = 24f;      // frames
        internal const float BASE_JUMP_HEIGHT       = 72f;      // pixels
        internal const float MAX_FALL_SPEED         = 5f;       // pixels per frame
        /// <summary>
        /// Gravity used once jump is released, cutting the jump short.
        /// </summary>
        internal const float JUMP_RELEASE_GRAVITY   = 0.625f;   // pixels/frame^2
        internal const float AIMING_SMOOTH_FRAMES   = 8f;       // How many frames we smooth mAcceleration over while aiming
        /// <summary>
        /// 0.5 means half of the incoming damage is taken.
        /// </summary>
        internal const float DAMAGE_RESISTANCE      = 0.5f;     // Percentage of damage Powertatic will take from enemie collisions or bullets
        /// <summary>
        /// In tenths of a hit point, so 0.5 per frame gives 0.05 HP per frame, or 3 HP every 60
        /// frames.
        /// </summary>
        internal const float HP_REGEN_PER_FRAME     = 0.5f;     // Powertatic health regenerated (in tenths) per frame
    }
}
