/*
 * A pickup that coasts on a decaying spawn push, homes in on the hero once the hero's collision
 * center is within ATTRACTION_RADIUS, and is offered to the hero's current weapon and tool on each
 * update. The movement runs before the base THItem update, so the base overlap test and OnAcquire
 * see this frame's position. The constructor turns off the beat lock that the base class sets,
 * starts the animation on a random frame and stretches it to the current track's tempo.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    class THConsumableItem : THItem
    {
        const float ATTRACTION_RADIUS = 48f;
        const float GRAVITATIONAL_ACCELERATION = 0.1f;
        const float RUBBER_BAND_ACCELERATION = 0.05f;
        const float MAX_SPEED = 5.0f;
        const float SPAWN_DRAG = 0.2f;

        /// <summary>
        /// Set once the hero is in range and never cleared, so homing continues even if the hero
        /// moves away again.
        /// </summary>
        bool mAttracted = false;
        float mRubberBandSpeed = 0;
        Vector2 mSpawnVelocity = Vector2.Zero;

        public THConsumableItem(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position)
            : base(itemData, spriteData, texture, position)
        {
            mSprite.SetLockToBeat(false);

            ((THSprite)mSprite).SetFrameIndex(THGame.mGame.GetDateTimeRandom().Next(0,
                mSprite.GetKeyFrameCount()));

            // The stretch is the track's frames per beat over the current animation's duration,
            // e.g. 30 over 60 gives 0.5.
            float difference = THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat() /
                ((THSprite)mSprite).GetCurrentAnimation().GetDuration();

            mSprite.SetTimeStretch(difference);
        }

        internal void SetSpawnVelocity(Vector2 velocity)
        {
            mSpawnVelocity = velocity;
        }

        public bool IsAttracted()
        {
            return mAttracted;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive)
            {
                float galileo = 0.8f;
                // Decays by 0.8 per update whatever elapsedFrames is, so (10, 0) becomes 8 and
                // then 6.4.
                mSpawnVelocity *= galileo;

                mPosition += mSpawnVelocity * elapsedFrames;

                float closest = Single.MaxValue;
                THHero hero = THGame.GetGameplay().GetHero();
                Vector2 closestVector = Vector2.Zero;

                {
                    Vector2 deltaVec = hero.GetWorldCollisionBounds().GetCenter() - mPosition;

                    if (deltaVec.Length() < closest)
                    {
                        closest = deltaVec.Length();
                        closestVector = deltaVec;
                    }
                }

                // A zero distance is excluded so that the normalization below never divides by
                // zero.
                if (closest <= ATTRACTION_RADIUS && closest != 0f)
                {
                    mAttracted = true;
                }

                if (mAttracted && closest != 0f)
                {
                    closestVector /= closest;
                    // Gravity adds 0.1 per frame toward the hero and the speed is capped, so a
                    // speed of 6 is rescaled to 5 in the same direction.
                    mVelocity += closestVector * GRAVITATIONAL_ACCELERATION * elapsedFrames;

                    float speed = mVelocity.Length();
                    if (speed > MAX_SPEED)
                    {
                        mVelocity /= speed;
                        mVelocity *= MAX_SPEED;
                    }

                    mPosition += mVelocity * elapsedFrames;

                    // A second pull along the same direction grows by 0.05 per frame up to 5,
                    // which it reaches after 100 frames of attraction.
                    mRubberBandSpeed += RUBBER_BAND_ACCELERATION * elapsedFrames;
                    mRubberBandSpeed = Math.Min(mRubberBandSpeed, MAX_SPEED);
                    Vector2 rubberBandVelocity = closestVector * mRubberBandSpeed;

                    mPosition += rubberBandVelocity * elapsedFrames;
                }

                THWeapon weapon = hero.GetCurrentWeapon();

                if (weapon != null)
                {
                    weapon.TryToAcquireConsumable(this);
                }

                weapon = hero.GetCurrentTool();

                if (weapon != null)
                {
                    weapon.TryToAcquireConsumable(this);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Draws with no Begin or End of its own and sets none of the shader parameters that the
        /// base Draw sets.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            mSprite.Draw(spriteBatch);
        }
    }
}
