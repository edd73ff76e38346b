/*
 * Plays the ending once the final boss is beaten: it fades the screen to black over 180 frames,
 * then records the run time, unlocks trophies and resets render scaling. It then shows the ending
 * dialogue and, when that finishes, schedules a shutdown into the final-score screen for speed
 * runs or into the credits otherwise. Update advances a forward-only substate machine with
 * mFrameCount as its timer. AddToFactory registers Create under "EndingState" so the state can be
 * built by name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THEndingState))]
    class THEndingState : THGameState
    {
        public float mFadeDuration = 30.0f;
        public float mBrightness = 1.0f;

        /// <summary>
        /// The fade lasts 180 frames.
        /// </summary>
        const float FADE_OUT_DURATION = 3.0f * 60.0f;
        /// <summary>
        /// Because this is zero, the WAIT_FOR_BOSS_TO_EXPLODE phase ends on the first Update with a
        /// positive elapsedFrames.
        /// </summary>
        const float BOSS_EXPLODE_DURATION = 0.0f;

        THEndingSubState mSubState;

        THCutsceneState mCutscene;

        float mFrameCount;
        float mTotalElapsedFrames;

        enum THEndingSubState
        {
            WAIT_FOR_BOSS_TO_EXPLODE,
            FADE_OUT,
            WAIT_FOR_PRIMARY_ENDING_TO_FINISH,
            LOAD_NEXT
        }

        /// <summary>
        /// Registers Create under the name "EndingState" with THGameStateFactory; the content
        /// argument Create receives is not used.
        /// </summary>
        public static void AddToFactory()
        {
            THGameStateFactory.AddDelegate("EndingState", new THGameStateCreationDelegate(Create));
        }

        public static THGameState Create(ContentManager content)
        {
            return new THEndingState();
        }

        /// <summary>
        /// The constructor requires an active gameplay instance, since it pauses the hero's input
        /// straight away.
        /// </summary>
        public THEndingState()
        {
            THGame.GetGameplay().GetHero().SetInputPaused(true);
        }

        public override void Initialize()
        {
            mSubState = THEndingSubState.WAIT_FOR_BOSS_TO_EXPLODE;
            mFrameCount = BOSS_EXPLODE_DURATION;
            base.Initialize();
        }
        
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mTotalElapsedFrames += elapsedFrames;

            switch (mSubState)
            {
                case THEndingSubState.WAIT_FOR_BOSS_TO_EXPLODE:
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        // The counter is reset to 0 because FADE_OUT counts up.
                        mFrameCount = 0.0f;
                        mSubState = THEndingSubState.FADE_OUT;
                    }
                    break;
                case THEndingSubState.FADE_OUT:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < FADE_OUT_DURATION)
                    {
                        // At 90 of 180 frames the screen brightness is 0.5; this phase sets the
                        // brightness directly and leaves mBrightness at 1.
                        float ratio = mFrameCount / FADE_OUT_DURATION;
                        float fade = 1.0f - ratio;
                        THGame.mGraphics.SetScreenBrightness(fade);
                    }
                    else
                    {
                        THSaveData saveData = THGame.mGame.GetCurrentSave();
                        THSettingsData settings = THGame.mGame.GetSettingsData();

                        // Each trophy is unlocked only if the trophy manager does not already
                        // report it as unlocked.
                        if (saveData.mIsSpeedRun && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Speedrunner))
                        {
                            THGame.mGame.GetTrophyManager().Unlock(THTrophies.Speedrunner);
                        }
                        // The last time is always stored, and the best time is replaced when it is
                        // unset (0) or beaten, so a first completion always becomes the best.
                        settings.mLastEffectiveTimeFrames = saveData.mEffectiveFrames;
                        if (settings.mBestEffectiveTimeFrames == 0 || saveData.mEffectiveFrames < settings.mBestEffectiveTimeFrames)
                        {
                            settings.mBestEffectiveTimeFrames = saveData.mEffectiveFrames;
                        }
                        // Settings are written to "Settings.xml" before the ending cutscene
                        // starts.
                        THGame.mGame.GetSaveManager().SaveObject(settings, "Settings.xml");

                        // This compares the enum's integer values, so HARD and any difficulty
                        // declared with a higher value earn the trophy.
                        if ((int)saveData.mDifficulty >= (int)THSaveData.THDifficulty.HARD && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hard))
                        {
                            THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hard);
                        }
                        // Mercy is granted when the save has not completed "SecurityWormAdvanced".
                        if (!saveData.IsCompleted("SecurityWormAdvanced") && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Mercy))
                        {
                            THGame.mGame.GetTrophyManager().Unlock(THTrophies.Mercy);
                        }

                        // Setting mBrightness to 0 makes Draw lay an opaque black overlay on top
                        // from now on.
                        mBrightness = 0.0f;
                        THGame.mGraphics.SetScreenBrightness(0.0f);
                        THGame.mGame.mAudio.SetMusicVolume(0.0f);
                        THGame.mGraphics.SetRenderTargetScale(1.0f);
                        THGame.GetGameplay().mCamera.SetScreenScale(1.0f);

                        mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_Ending", THGame.GetGameplay().GetContent(), null);
                        THGame.mGame.AddUIState(mCutscene);

                        mSubState = THEndingSubState.WAIT_FOR_PRIMARY_ENDING_TO_FINISH;
                    }
                    break;
                case THEndingSubState.WAIT_FOR_PRIMARY_ENDING_TO_FINISH:
                    // The ending cutscene is polled each frame, and LOAD_NEXT runs on the
                    // following Update.
                    if (mCutscene.IsFinished())
                    {
                        mSubState = THEndingSubState.LOAD_NEXT;
                        THGame.mGraphics.SetScreenBrightness(0.0f);
                    }
                    break;
                case THEndingSubState.LOAD_NEXT:
                    // Speed runs go to THFinalScoreState; all other runs go to THCreditsState,
                    // which also gets Trace's sprite.
                    if (THGame.mGame.GetCurrentSave().mIsSpeedRun)
                    {
                        THGame.GetGameplay().ScheduleShutdown(new THFinalScoreState(
                            THGame.mGraphics.GetDeviceManager(),
                            THGame.mGame.mContent,
                            THGame.mGame.GetCurrentSave()));
                    }
                    else
                    {
                        THGame.GetGameplay().ScheduleShutdown(new THCreditsState(
                            THGame.mGraphics.GetDeviceManager(),
                            THGame.mGame.mContent,
                            THGame.mGame.GetCurrentSave(),
                            THGame.GetGameplay().GetTrace().GetSprite()));
                    }
                    // Gameplay is unpaused and false is returned in the same step that schedules
                    // the shutdown.
                    THGame.mGame.SetGameplayPaused(false);
                    return false;
            }
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            Rectangle clearRect = THGame.mGraphics.GetDefaultBounds();
            if (mBrightness < 1.0f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                // Lerping from black to transparent gives an opaque black overlay at brightness 0
                // and half-alpha black at 0.5; the overlay is skipped at 1 or more.
                Color sourceColor = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), clearRect, sourceColor);
                spriteBatch.End();
            }

            THCamera camera = THGame.GetGameplay().GetCamera();

            return base.Draw(spriteBatch);
        }
    }
}
