/*
 * Holds four public float constants for damage flash and stun timing and for a glitch effect's
 * time scale and cooldown.
 */
namespace WelveRex
{
    class THCharacterFlags
    {
        public const float DAMAGE_FLASH_FRAMES = 20f;
        public const float DAMAGE_STUN_FRAMES = 3f;
        public const float GLITCH_TIME_SCALE = 0.5f;
        public const float GLITCH_COOLDOWN_FRAMES = 120f;
    }
}
