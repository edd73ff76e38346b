/*
 * Holds the trace's float tuning constants for running, crawling, jumping, falling, teleporting,
 * overclocking, grappling, shield fading and trophy thresholds. Of these, only MAX_FALL_SPEED is
 * read in the code shown here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


namespace WelveRex
{
    class THTraceFlags
    {
        internal const float RUN_SPEED = 2f;
        internal const float CRAWL_SPEED = 0.67f;
        internal const float MINIMUM_Z = 64f;
        internal const float BASE_JUMP_TIME = 24f;
        internal const float BASE_JUMP_HEIGHT = 72f;
        internal const float HIGH_JUMP_HEIGHT = 104f;
        /// <summary>
        /// The drone wound state uses this as its cap on downward speed, clamping to it before
        /// scaling by surface drag, so a falling drone's vertical speed never goes past 5 before
        /// drag is applied.
        /// </summary>
        internal const float MAX_FALL_SPEED = 5f;
        internal const float JUMP_RELEASE_GRAVITY = 0.625f;
        internal const float HIGH_JUMP_RELEASE_GRAVITY = 0.75f;
        internal const float FALLING_GRACE_FRAMES = 4f;

        internal const float AIMING_SMOOTH_FRAMES = 8f;

        internal const float WALL_TELEPORT_CHARGE_FRAMES = 60f;
        internal const float WALL_TELEPORT_VISUAL_COOLDOWN_RATE = 4f;
        internal const float AIR_TELEPORT_COOLDOWN_FRAMES = 35f;
        internal const float AIR_TELEPORT_VISUAL_COOLDOWN_FRAMES = 35f;
        internal const float TELEPORT_VISUAL_UPDATE_INTERVAL = 1f;
        internal const float AIR_TELEPORT_DISTANCE = 52f;

        internal const float OVERCLOCK_DISTANCE = 68f;
        internal const float OVERCLOCK_INVINCIBILITY_TICKS = 25f;
        internal const float OVERCLOCK_DAMAGE_EXPANSION = 6f;
        internal const float OVERCLOCK_SPEED_MULTIPLIER = 2f;
        internal const float OVERCLOCK_GHOST_DAMAGE_END_AGE = .25f;

        internal const float STATIC_OFFSET_RANDOMIZE_FRAMES = 8f;

        internal const float WALL_TELEPORT_DISTANCE = 16f;
        internal const float GRAPPLE_CLIMB_SPEED = 1.0f;

        internal const float FORCE_SHIELD_FADE_TICKS = 30f;
        internal const float TROPHY_BOUNDLESS_HEIGHT = 300;
        internal const float TROPHY_SPELUNKER_DISTANCE = 640;
    }
}
