/*
 * Keeps the scene silent for a short time, then fades in the current room's tiles, background and
 * bloom. After that it starts the area's music, enables sprite tiles, queues the
 * "DIALOGUE_ObtainedDisruptor" cutscene and returns false. Both phases time themselves by
 * comparing mFrameCount with mFrameTotal.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
  class THEpiphanyState : THGameState
  {
    /// <summary>
    /// These are static, so every instance shares them: 18 frames of silence and 45 frames of fade.
    /// </summary>
    public static float mSilenceDuration = 18;
    public static float mFadeInDuration = 45;

    enum THEpiphanySubState { SILENCE, FADE_IN };
    private THEpiphanySubState mSubState;
    private float mFrameTotal;
    private float mFrameCount;

    public THEpiphanyState()
    {
      mSubState   = THEpiphanySubState.SILENCE;
      mFrameCount = 0;
      mFrameTotal = mSilenceDuration;
    }

    public override bool Update(float elapsedFrames, float elapsedMusicFrames)
    {
      switch (mSubState)
      {
        case THEpiphanySubState.SILENCE:

          mFrameCount += elapsedFrames;
          if(mFrameCount >= mFrameTotal)
          {
            mFrameTotal = mFadeInDuration;
            // The counter restarts so the fade measures only its own 45 frames.
            mFrameCount = 0;
            mSubState = THEpiphanySubState.FADE_IN;
          }

          break;

        case THEpiphanySubState.FADE_IN:

          mFrameCount += elapsedFrames;

          float t = MathHelper.Clamp(mFrameCount / mFrameTotal, 0, 1);

          // Sprite tiles go from half to full brightness while the background goes from 0 to 1;
          // for example, at t = 0.5 the tiles are at 0.75.
          THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetSpriteTileBrightness(0.5f + t*0.5f);
          THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetBackgroundBrightness(t);

          THGame.mGraphics.SetBloomBrightness(t);
 
          if (mFrameCount >= mFrameTotal)
          {
            THGame.mGame.mAudio.PlaySong(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetAreaMapData().mMusicTrack, true, false);

            THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetSpriteTilesEnabled(true);

            THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_ObtainedDisruptor",
                                                                                        THGame.GetGameplay().GetContent());
            THGame.mGame.AddUIState(cutscene);

            return false;
          }

          break;
      }

      return true;
    }

  }
}
