/*
 * Hero tuning constants: knockback and stun lengths, invincibility after knockback, aim smoothing,
 * damage flash, breath and drowning values, and low-health warning settings; KNOCKBACK_FRAMES is
 * also used by the drone wound state.
 */
namespace WelveRex
{
    class THHeroFlags
    {
        internal const float KNOCKBACK_FRAMES = 12.0f;
        internal const float KNOCKBACK_INVINCIBILITY_TICKS = 75.0f;
        internal const float DAMAGE_STUN_FRAMES = 8.0f;
        internal const float AIMING_SMOOTH_FRAMES = 8.0f;
        internal const float DAMAGE_FLASH_FRAMES = 87.0f;

        internal const int MAX_BREATH_POINTS = 600;
        internal const float DROWNING_PERIOD = 60.0f;
        internal const int DROWNING_OXYGEN_RATE = 15; // if 1, will never regenerate on land.
        internal const int DROWNING_DAMAGE = 200;

        internal const float LOW_HEALTH_PERCENT = 0.2f;
        internal const int NUM_LOW_HEALTH_FADEOUT_BEEPS = 8;
        internal const float LOW_HEALTH_BEEP_MIN_VOLUME = 0.33f;
    }
}
