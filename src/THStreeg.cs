/*
 * A creature that moves in a repeating wave pattern around its placement point, with its animation
 * locked to the beat.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THStreeg : THCreature
    {
        private static float RADIUS = 32.0f;
        private static float WAVE_PER_BEAT = 0.25f;

        private Vector2 mGeneralPosition;
        /// <summary>
        /// Total frames counted while alive and unpaused. The wave offset is computed from this
        /// running total, so pausing freezes the motion where it stopped.
        /// </summary>
        private float mElapsedFrames;

        public THStreeg(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("StreegIdle");
            mSprite.SetLockToBeat(true);
            mPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);

            mVelocity = Vector2.Zero;
            mFacing = THFacingDirs.Right;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                mElapsedFrames += elapsedFrames;
                // Position is set outright each tick as the centre plus the wave offset, with
                // 32-pixel radii on both axes, so no velocity or collision is involved.
                mPosition = mGeneralPosition + ComputeWaveMotion(mElapsedFrames, 0.0f, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);

                if (mFacing == THFacingDirs.Right)
                    mSprite.SetFlip(SpriteEffects.None);
                else
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
