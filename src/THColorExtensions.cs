using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// The game's own named colours, read as Color.CustomBlue, Color.CustomGreen and
    /// Color.CustomRed (difficulty and progression colours on the HUD and final score screens).
    /// </summary>
    static class THColorExtensions
    {
        extension(Color)
        {
            public static Color CustomBlue => new Color(128, 190, 255);
            public static Color CustomGreen => new Color(128, 255, 160);
            public static Color CustomRed => new Color(255, 96, 96);
        }
    }
}
