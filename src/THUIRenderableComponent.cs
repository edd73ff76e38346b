using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// A UI element that draws content of its own, a text block or a textured quad, so a window can
    /// hold either in one variable, measure it with GetBounds and place it with SetPosition.
    /// </summary>
    internal class THUIRenderableComponent : THUIComponent
    {
        public THUIRenderableComponent()
        {
        }

        public THUIRenderableComponent(Vector2 position)
            : base(position)
        {
        }
    }
}
