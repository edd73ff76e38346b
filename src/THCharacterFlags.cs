/*
 * Shared character constants: damage flash and stun lengths, the glitched time-scale factor and
 * the glitch cooldown.
 */
namespace WelveRex
{
    class THCharacterFlags
    {
        public const float DAMAGE_FLASH_FRAMES = 20.0f;
        public const float DAMAGE_STUN_FRAMES = 3.0f;
        public const float GLITCH_TIME_SCALE = 0.5f;
        public const float GLITCH_COOLDOWN_FRAMES = 120.0f;
    }
}
