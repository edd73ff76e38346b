using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Sheet, looping animation and cell spacing that THSpriteBackground uses to lay out its grid.
    /// </summary>
    public class THSpriteBackgroundData
    {
        public string mSpriteSheet;
        public string mAnimationName;
        public Vector2 mSpacing = Vector2.Zero;
    }
}
