/*
 * Brings the current room back to light: after 18 frames of silence it ramps, over 45 frames,
 * sprite tiles from 0.5 to 1 and the background and bloom from 0 to 1. It then restarts the area's
 * music track, enables sprite tiles, opens "DIALOGUE_ObtainedDisruptor" and returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THEpiphanyState : THGameState
    {
        /// <summary>
        /// These durations are public statics, so a change applies to every instance created
        /// afterward.
        /// </summary>
        public static float mSilenceDuration = 18.0f;
        public static float mFadeInDuration = 45.0f;

        enum THEpiphanySubState
        {
            SILENCE,
            FADE_IN
        }

        THEpiphanySubState mSubState;
        float mFrameTotal;
        float mFrameCount;

        public THEpiphanyState()
            : base()
        {
            mSubState = THEpiphanySubState.SILENCE;
            mFrameCount = 0.0f;
            // mFrameTotal holds the current phase's length and is swapped to mFadeInDuration when
            // the silence ends.
            mFrameTotal = mSilenceDuration;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            switch (mSubState)
            {
                case THEpiphanySubState.SILENCE:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount >= mFrameTotal)
                    {
                        mFrameTotal = mFadeInDuration;
                        // The counter restarts at zero so the fade-in ratio begins at 0.
                        mFrameCount = 0.0f;
                        mSubState = THEpiphanySubState.FADE_IN;
                    }
                    break;
                case THEpiphanySubState.FADE_IN:
                    // brighten the screen
                    mFrameCount += elapsedFrames;
                    // At 22.5 of 45 frames the ratio is 0.5, which gives sprite tiles 0.75 and the
                    // background and bloom 0.5.
                    float ratio = MathHelper.Clamp(mFrameCount / mFrameTotal, 0.0f, 1.0f);

                    THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetSpriteTileBrightness(0.5f + ratio * 0.5f);
                    THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetBackgroundBrightness(ratio);
                    // increase bloom as we brighten
                    THGame.mGraphics.SetBloomBrightness(ratio);

                    // The check comes after the brightness updates, so the final frame applies the
                    // full ratio of 1 before the music and dialogue start.
                    if (mFrameCount >= mFrameTotal)
                    {
                        // re-start the music after we've brightened the world.
                        THGame.mGame.mAudio.PlaySong(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetAreaMapData().mMusicTrack, true, false);
                        THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetSpriteTilesEnabled(true);

                        THCutsceneState state = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_ObtainedDisruptor",
                            THGame.GetGameplay().GetContent(), null);
                        THGame.mGame.AddUIState(state);
                        return false;
                    }

                    break;
            }


            return true;
        }
    }
}
