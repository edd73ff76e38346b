/*
 * Holds the data for tracking a double tap: the current and previous THDoubleTapState, a float
 * frame counter, and two frame limits of 10.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using WelveRex;
namespace WelveRex
{
    class THDoubleTapTracker
    {
        public const float MAX_FIRST_TAP_FRAMES = 10f;
        public const float MAX_RELEASE_TAP_FRAMES = 10f;
        public THDoubleTapState mState;
        public THDoubleTapState mLastState;
        public float mFrames;

        public THDoubleTapTracker()
        {
            THDoubleTapState initialState = THDoubleTapState.DT_NONE;
            // Both the current and previous state start as DT_NONE, so they match until mState is
            // changed.
            this.mLastState = this.mState = initialState;
            this.mFrames = 0f;
      }
    }
}
