/*
 * Base for game states: subclasses override the virtual hooks for setup, teardown, render-target
 * rebuilding, per-frame update and drawing. The class itself keeps only a pause flag and the next
 * state, which GetNextState returns.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
    class THGameState
    {
        /// <summary>
        /// Left null here; the gameplay subclass sets it in ScheduleShutdown, just before its
        /// Update starts returning false.
        /// </summary>
        protected THGameState mNextState;
        private bool mPaused;
        private bool mInitialized;

        //
        // Methods
        //

        public THGameState()
        {
            mPaused = false;
            mInitialized = true;
        }

        public virtual void Initialize()
        {

        }

        public virtual void Shutdown()
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Calling shutdown on state " + ToString());
        }

        public virtual void RebuildRenderTargets()
        {

        }

        internal void SetPaused(bool onoff)
        {
            mPaused = onoff;
        }

        public THGameState GetNextState()
        {
            return mNextState;
        }

        public bool GetPaused()
        {
            return mPaused;
        }

        public virtual void Notify(uint message)
        {

        }

        /// <summary>
        /// The default returns true; the gameplay override returns false once a shutdown has been
        /// scheduled.
        /// </summary>
        public virtual bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            return true;
        }

        public virtual void DrawToCustomRenderTargets(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Returns null because the base draws nothing; overrides return the render target that
        /// holds their finished frame.
        /// </summary>
        public virtual RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            return null;
        }

        public virtual void DrawHUD(SpriteBatch spriteBatch)
        {
        }
    }
}
