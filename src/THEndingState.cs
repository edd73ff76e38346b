/*
 * Runs the game's ending: it fades the screen to black, records speedrun and randomizer times and
 * seeds into the settings, unlocks trophies, saves the settings, plays the ending cutscene, and
 * then schedules a shutdown into a score screen or the credits. It is registered with the
 * game-state factory under "EndingState". Update steps through four sub-states using mFrameCount
 * as a timer, and returns false once the next state is scheduled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
  [THFactory(typeof(THEndingState))]
  internal class THEndingState : THGameState
  {
    private const float FADE_OUT_DURATION        = 60 * 3.0f;
    private const float BOSS_EXPLODE_DURATION    = 0;

    public static void AddToFactory() { THGameStateFactory.AddDelegate("EndingState", new THGameStateCreationDelegate(Create)); }
    public static THGameState Create(ContentManager content)
    {
      return new THEndingState();
    }

    /// <summary>
    /// States
    /// </summary>
    private enum THEndingSubState
    {
      WAIT_FOR_BOSS_TO_EXPLODE,
      FADE_OUT,
      WAIT_FOR_PRIMARY_ENDING_TO_FINISH,
      LOAD_NEXT
    }

    private THEndingSubState mSubState;
    private THCutsceneState mCutscene;
    private float mFrameCount;
    private float mTotalElapsedFrames;

    public float mFadeDuration = 30;
    public float mBrightness = 1;

    /// <summary>
    /// The hero's input is paused as soon as the state is built.
    /// </summary>
    public THEndingState() 
    { THGame.GetGameplay().GetHero().SetInputPaused(true); }

    public override void Initialize()
    {
      mSubState = THEndingSubState.WAIT_FOR_BOSS_TO_EXPLODE;
      // Because the count starts at 0, the wait phase passes on the first Update.
      mFrameCount = 0;
      base.Initialize();
    }

    public override bool Update(float elapsedFrames, float elapsedMusicFrames)
    {
      mTotalElapsedFrames += elapsedFrames;

      switch (mSubState)
      {
        case THEndingSubState.WAIT_FOR_BOSS_TO_EXPLODE:
          mFrameCount -= elapsedFrames;
          if (mFrameCount <= 0)
          {
            mFrameCount = 0;
            mSubState   = THEndingSubState.FADE_OUT;
          }
          break;

        case THEndingSubState.FADE_OUT:
          {
            mFrameCount += elapsedFrames;
            if (mFrameCount < FADE_OUT_DURATION)
            {
              // Here the brightness is sent straight to the graphics layer; for example, at 90 of
              // 180 frames it is 0.5.
              float t = 1 - ((mFrameCount) / FADE_OUT_DURATION);
              THGame.mGraphics.SetScreenBrightness(t);
            }
            else
            {
              THSaveData saveData = THGame.mGame.GetCurrentSave();
              THSettingsData settingData = THGame.mGame.GetSettingsData();
             
              // SPEEDRUN TRACKING

              settingData.mLastEffectiveTimeFrames = saveData.mEffectiveFrames;
              // The Speedrunner trophy is only for speedruns that are not randomizer runs.
              if (saveData.mIsSpeedRun && !saveData.mIsRandomizer)
              {
                if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Speedrunner))
                {
                  THGame.mGame.GetTrophyManager().Unlock(THTrophies.Speedrunner);
                }
              }
              if (saveData.mIsSpeedRun && !saveData.mIsRandomizer)
              {
                // A best time of 0 counts as no record yet, so the first finish is always stored;
                // for example, a best of 50000 is replaced by a run of 48000.
                if (settingData.mBestEffectiveTimeFrames == 0 || 
                    saveData.mEffectiveFrames < settingData.mBestEffectiveTimeFrames)
                {
                  settingData.mBestEffectiveTimeFrames = saveData.mEffectiveFrames;
                }
              }
              //Put a separate if statement for randomizer stuff.
              if (saveData.mIsRandomizer)
              {
                // Randomizer runs keep their own last and best times, and the seed is stored with
                // each so the best time stays paired with its seed.
                settingData.mLastRandoEffectiveTimeFrames = saveData.mEffectiveFrames;
                THGame.mGame.GetSettingsData().mLastSeed = saveData.mRandomizerSeed;
                if (settingData.mBestRandoEffectiveTimeFrames == 0 ||
                    saveData.mEffectiveFrames < settingData.mBestRandoEffectiveTimeFrames)
                {
                  settingData.mBestRandoEffectiveTimeFrames = saveData.mEffectiveFrames;
                  THGame.mGame.GetSettingsData().mBestSeed = saveData.mRandomizerSeed;
                }
              }

              if (THGame.mGame.GetSettingsData().mOptInTracker)
                THGame.mGame.mTracker.End();

              // Settings are written only after all the time and seed fields above are updated.
              THGame.mGame.GetSaveManager().SaveObject(settingData, "Settings.xml");

              // Any difficulty whose enum value is 1 or higher earns the Hard trophy.
              if ((int)saveData.mDifficulty >= 1 && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hard))
              { THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hard); }

              // Mercy is unlocked when the save never completed "SecurityWormAdvanced".
              if (!saveData.IsCompleted("SecurityWormAdvanced") && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Mercy))
              { THGame.mGame.GetTrophyManager().Unlock(THTrophies.Mercy); }

              // From here on Draw covers the screen with opaque black behind the ending cutscene.
              mBrightness = 0;
              THGame.mGraphics.SetScreenBrightness(0);
              THGame.mGame.mAudio.SetMusicVolume(0);

              // Render scale and camera scale are reset to 1 before the ending cutscene is shown.
              THGame.mGraphics.SetRenderTargetScale(1);
              THGame.GetGameplay().mCamera.SetScreenScale(1);
              
                mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_Ending",
                                                                             THGame.GetGameplay().GetContent());
                THGame.mGame.AddUIState(mCutscene);
                mSubState = THEndingSubState.WAIT_FOR_PRIMARY_ENDING_TO_FINISH;

            }
            break;
          }

        case THEndingSubState.WAIT_FOR_PRIMARY_ENDING_TO_FINISH:
          if (mCutscene.IsFinished())
          {
            mSubState = THEndingSubState.LOAD_NEXT;
            THGame.mGraphics.SetScreenBrightness(0);
          }
          break;

        case THEndingSubState.LOAD_NEXT:
          // The checks run in order, so a randomizer run goes to the randomizer score screen even
          // if it is also a speedrun. A non-randomizer speedrun goes to the final score, and
          // anything else goes to the credits with Trace's sprite.
          if (THGame.mGame.GetCurrentSave().mIsRandomizer)
          {
            THGame.GetGameplay().ScheduleShutdown(new THRandoFinalScoreState(THGame.mGraphics.GetDeviceManager(),
                                                                            THGame.mGame.mContent, THGame.mGame.GetCurrentSave()));

          }
          else if (THGame.mGame.GetCurrentSave().mIsSpeedRun && !THGame.mGame.GetCurrentSave().mIsRandomizer)
          {
            THGame.GetGameplay().ScheduleShutdown(new THFinalScoreState(THGame.mGraphics.GetDeviceManager(),
                                                                       THGame.mGame.mContent, THGame.mGame.GetCurrentSave()));

          }
          else
          {
            THGame.GetGameplay().ScheduleShutdown(new THCreditsState(THGame.mGraphics.GetDeviceManager(),
                                                                     THGame.mGame.mContent, THGame.mGame.GetCurrentSave(),
                                                                     (THSprite)THGame.GetGameplay().GetTrace().GetSprite()));
          }
          
          // Gameplay is unpaused just before this state returns false.
          THGame.mGame.SetGameplayPaused(false);
          return false;
      }

      return true;
    }

    public override RenderTarget2D Draw(SpriteBatch spriteBatch)
    {
      Rectangle defaultBounds = THGame.mGraphics.GetDefaultBounds();

      // Draw screen black BG
      if (mBrightness < 1)
      {
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                        SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
        // Lerps from black at brightness 0 to transparent at 1; for example, 0.5 gives black at
        // half opacity.
        Color c = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
        spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(),
                         defaultBounds,
                         c);
        spriteBatch.End();
      }

      THCamera cam = THGame.GetGameplay().GetCamera();
      return base.Draw(spriteBatch);
    }
  }
}
