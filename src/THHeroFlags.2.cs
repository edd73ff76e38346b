/*
 * Holds the hero's tuning constants for knockback, invincibility, stun, aiming, damage flashing,
 * breath and drowning, and the low-health warning beeps. The drone wound state also takes its
 * knockback duration from KNOCKBACK_FRAMES.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THHeroFlags
    {
        internal const float KNOCKBACK_FRAMES = 12f;
        internal const float KNOCKBACK_INVINCIBILITY_TICKS = 75f;
        internal const float DAMAGE_STUN_FRAMES = 8f;
        internal const float AIMING_SMOOTH_FRAMES = 8f;
        internal const float DAMAGE_FLASH_FRAMES = 87f;
        internal const int MAX_BREATH_POINTS = 600;
        internal const float DROWNING_PERIOD = 60f;
        internal const int DROWNING_OXYGEN_RATE = 15;
        internal const int DROWNING_DAMAGE = 200;
        internal const float LOW_HEALTH_PERCENT = .2f;
        internal const int NUM_LOW_HEALTH_FADEOUT_BEEPS = 8;
        internal const float LOW_HEALTH_BEEP_MIN_VOLUME = .33f;
    }
}
