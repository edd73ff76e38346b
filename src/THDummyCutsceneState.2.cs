/*
 * A cutscene with nothing to show: Initialize records its name as a save key point, the first
 * Update ends it through End_Cutscene and returns false, and Draw yields no render target.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THDummyCutsceneState : THCutsceneState
    {
        public THDummyCutsceneState(THCutsceneData custceneData, ContentManager content, THGameState nextState) : base(custceneData, content, nextState)
        {
        }

        public override void Initialize()
        {
            THGame.mGame.GetCurrentSave().AddKeyPoint(mCutsceneData.mName);
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            base.End_Cutscene();
            return false;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            return null;
        }
    }
}
