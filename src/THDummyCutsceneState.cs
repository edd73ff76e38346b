/*
 * A cutscene that shows nothing: Initialize records its name as a save key point, and the first
 * Update ends it and returns false.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
  class THDummyCutsceneState : THCutsceneState
  {
    public THDummyCutsceneState(THCutsceneData custceneData, ContentManager content, THGameState nextState)
      : base(custceneData, content, nextState)
    { }

    public override void Initialize()
    {
      THGame.mGame.GetCurrentSave().AddKeyPoint(mCutsceneData.mName);
    }

    public override bool Update(float elapsedFrames, float elapsedMusicFrames)
    {
      End_Cutscene();
      return false;
    }

    public override RenderTarget2D Draw(SpriteBatch spriteBatch)
    {
      return null;
    }
  }
}
