/*
 * Eases the gameplay camera's screen scale from a start value to an end value over a set number of
 * frames, as a game state updated each frame.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THZoomState : THGameState
    {
        float mStartScale;
        float mEndScale;
        float mDuration;

        /// <summary>
        /// Frames accumulated since construction, used as the easing progress.
        /// </summary>
        float mTicks;

        public THZoomState(float startScale, float endScale, float duration)
        {
            mStartScale = startScale;
            mEndScale = endScale;
            mDuration = duration;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mTicks += elapsedFrames;

            if (mTicks < mDuration)
            {
                // For example, 30 of 60 frames gives 0.5, which SmoothStep maps to the scale
                // midway between start and end.
                float amount = mTicks / mDuration;

                float scale = MathHelper.SmoothStep(mStartScale, mEndScale, amount);
                THGame.GetGameplay().mCamera.SetScreenScale(scale);

                return true;
            }
            else
            {
                // Sets the end scale exactly, since the last eased frame may stop short of it, and
                // returns false rather than true.
                THGame.GetGameplay().mCamera.SetScreenScale(mEndScale);
                return false;
            } 
        }
    }
}
