/*
 * Zooms the gameplay camera's screen scale from a start value to an end value over a duration in
 * frames, easing with SmoothStep. On the final update it snaps to the end scale and returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THZoomState : THGameState
    {
        float mStartScale;
        float mEndScale;
        float mDuration;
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
            // With start 1, end 2 and a duration of 60, at 30 ticks lerp is 0.5 and SmoothStep
            // gives 1.5, because the eased curve is symmetric about its midpoint.
            if (mTicks < mDuration)
            {
                float lerp = mTicks / mDuration;
                float scale = MathHelper.SmoothStep(mStartScale, mEndScale, lerp);
                THGame.GetGameplay().mCamera.SetScreenScale(scale);
                return true;
            }
            THGame.GetGameplay().mCamera.SetScreenScale(mEndScale);
            return false;
        }
    }
}
