using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Gradient settings that THBitmapBackground sends to its effect as StartColor, EndColor,
    /// StartY and EndY when present.
    /// </summary>
    public class THGradientBackgroundData
    {
        public Vector4 mStartColor = new Vector4(1f, 1f, 1f, 0.0f);
        public Vector4 mEndColor = new Vector4(1f, 1f, 1f, 1f);
        public float mStartY;
        public float mEndY = 270f;
    }
}
