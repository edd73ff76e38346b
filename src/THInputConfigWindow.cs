using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
  // A "window" that can take input from the user and bind it to an action.
  class THInputConfigWindow : THWindow
  {
    public THInputConfigWindow(ContentManager content, string frameSet, RectangleF bounds,
      bool startOpen)
      : base(content, frameSet, bounds, startOpen)
    {
    }

    public virtual void Initialize()
    {
    }

    /// <summary>
    /// This default returns DONE at once. A subclass that takes input overrides it to poll each
    /// frame.
    /// </summary>
    public virtual THInputConfigResult GetInput(float elapsedFrames)
    {
      return THInputConfigResult.DONE;
    }
  }
}
