/*
 * Base class for one background layer. Update moves mPosition by mVelocity and can clamp it to the
 * data's bounds, and moves mScreenPosition by mScreenVelocity with no clamping. Drawing,
 * cellular-automata drawing and shutdown do nothing here; subclasses fill them in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THBackground
    {
        protected THBackgroundData mBackgroundData;
        protected Vector2 mPosition; // does not scroll with screen
        protected Vector2 mScreenPosition; // scrolls with the screen
        /// <summary>
        /// Replaced in the constructor by the blend state for the data's render type.
        /// </summary>
        protected BlendState mBlendState = BlendState.NonPremultiplied;
        /// <summary>
        /// Subclasses multiply their output alpha by this, so THBackgroundSet.SetAlpha can fade a
        /// whole set.
        /// </summary>
        protected float mAlpha = 1f;

        public THBackground(THBackgroundData backgroundData)
        {
            mBackgroundData = backgroundData;
            mPosition = backgroundData.mOffset;
            mScreenPosition = backgroundData.mScreenOffset;
            mBlendState = THUtil.GetBlendState(backgroundData.mRenderType);
        }

        public virtual void Shutdown()
        {
        }

        public THBackgroundData GetBackgroundData()
        {
            return mBackgroundData;
        }

        public THRenderLayer GetLayer()
        {
            return mBackgroundData.mLayer;
        }

        internal void SetAlpha(float alpha)
        {
            mAlpha = alpha;
        }

        public Vector2 GetPosition()
        {
            return mPosition;
        }

        internal void SetPosition(Vector2 position)
        {
            mPosition = position;
        }

        /// <summary>
        /// Velocities are per frame and scaled by elapsedFrames. With mVelocity (2, 0) and 1.5
        /// frames, X grows by 3. Only mPosition is clamped, each axis on its own, and only when
        /// mEnableBounds is set.
        /// </summary>
        public virtual void Update(float elapsedFrames, THCamera camera)
        {
            mPosition += mBackgroundData.mVelocity * elapsedFrames;
            mScreenPosition += mBackgroundData.mScreenVelocity * elapsedFrames;
            if (!mBackgroundData.mEnableBounds)
                return;
            if (mPosition.X < mBackgroundData.mMinX)
                mPosition.X = mBackgroundData.mMinX;
            else if (mPosition.X > mBackgroundData.mMaxX)
                mPosition.X = mBackgroundData.mMaxX;
            if (mPosition.Y < mBackgroundData.mMinY)
                mPosition.Y = mBackgroundData.mMinY;
            else if (mPosition.Y > mBackgroundData.mMaxY)
                mPosition.Y = mBackgroundData.mMaxY;
        }

        public virtual void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
        }

        public virtual void DrawCellularAutomata(SpriteBatch spriteBatch)
        {
        }
    }
}
