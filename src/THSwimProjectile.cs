/*
 * Projectile that wanders as it flies. Once per frame of elapsed time it turns its velocity by a
 * random angle, and the size of each turn ramps up linearly over the first three frames of flight.
 * The constructor sets the turn range once, from the shared constant, a multiplier passed in by
 * the caller and the shot count of the owning THSwim weapon.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THSwimProjectile : THProjectile
    {
        const float RANDOMIZE_FRAMES = 1;
        const float RANDOMIZE_ENVELOPE_FRAMES = 3;

        public const float RANDOMIZE_ANGLE = 1.7951958f;

        float mRandomizeFrames = RANDOMIZE_FRAMES;
        float mEnvelopeFrames = 0;
        float mRandomizeAngle = RANDOMIZE_ANGLE;

        public THSwimProjectile( THCharacter character, THAllegiance allegiance, THWeapon weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned, float randomizeMultiplier )
            : base( character, allegiance, weapon, position, angle, tint, angleAligned )
        {
            mRandomizeAngle *= randomizeMultiplier;
            THSwim swimWeapon = (THSwim)weapon;
            int shotCount = swimWeapon.GetShotCount();
            // Shot counts divisible by three, zero included, get a tenth of the range, so every
            // third shot flies nearly straight.
            if (( shotCount % 3 ) == 0)
            {
                mRandomizeAngle *= 0.1f;
            }
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);

            if (mIsAlive)
            {
                mEnvelopeFrames += elapsedFrames;
                mEnvelopeFrames = (float)Math.Min(mEnvelopeFrames, RANDOMIZE_ENVELOPE_FRAMES);

                mRandomizeFrames -= elapsedFrames;
                if (mRandomizeFrames <= 0)
                {
                    // Randomly twist
                    float angle = MathHelper.Lerp(-mRandomizeAngle * 0.5f, mRandomizeAngle * 0.5f, (float)mCharacter.GetRandom().NextDouble());

                    // Apply envelope
                    float envelope = mEnvelopeFrames / RANDOMIZE_ENVELOPE_FRAMES;
                    angle *= envelope;

                    Matrix angleMat = Matrix.CreateRotationZ(angle);

                    // The rotation keeps the speed and changes only the heading. The countdown
                    // below resets to a full frame and does not carry the overshoot over.
                    mVelocity = Vector2.Transform(mVelocity, angleMat);

                    mRandomizeFrames = RANDOMIZE_FRAMES;
                }
            }
        }
    }
}
