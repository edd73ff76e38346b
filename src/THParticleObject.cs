/*
 * A map-placed hazard that emits particles from an allocated spawner. On each update, it applies
 * weapon damage from the spawner's buffer to foes. Optional NumPeriods and Period map properties
 * make it cycle through numbered periods and emit only during its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    public class THParticleObjectData
    {
        [System.Xml.Serialization.XmlAttributeAttribute("mName")]
        public string mName;
        public string mParticleSpawner;
        public string mWeapon;
        /// <summary>
        /// Period length is measured in the same frame units as elapsedFrames.
        /// </summary>
        public float mPeriodLength = 120.0f;
        public string mSoundEffect;
    }

    class THParticleObject : THGameObject
    {
        THParticleObjectData mParticleObjectData;
        THParticleSpawner mSpawner;
        THWeapon mWeapon;
        int mMyPeriod;
        float mPeriodTicks = 0.0f;
        /// <summary>
        /// The value -1 means no cycling, so the object emits continuously.
        /// </summary>
        int mNumPeriods = -1;
        int mCurrentPeriod = -1;
        THSoundEffect mSoundEffect;

        public THParticleObject(ContentManager content, THParticleObjectData objectData,
            THMapObject mapObject)
        {
            mParticleObjectData = objectData;
            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            mSpawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData(objectData.mParticleSpawner),
                THGame.mGame.GetSpriteEffect());

            // The position is pushed 8 pixels along the rotation. At 90 degrees, the offset (8,0)
            // becomes (0,8).
            float radians = THUtil.DegreesToRadians(mapObject.mObjectData.mRotation);
            Vector2 position = new Vector2(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels);
            Vector2 offset = new Vector2(8, 0.0f);
            Matrix matrix = Matrix.CreateRotationZ(radians);
            offset = Vector2.Transform(offset, matrix);
            position += offset;
            mPosition = position;
            mSpawner.SetPosition(position);
            // The spawner is aimed a quarter turn less than the object's rotation.
            mSpawner.SetRotation(radians - (float)Math.PI / 2.0f);
            // Emission starts off, and the first update sets it.
            mSpawner.SetEmissionScale(0.0f);
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(objectData.mWeapon);

            string numPeriods = mapObject.GetProperty("NumPeriods");
            string period = mapObject.GetProperty("Period");
            if (numPeriods != null)
            {
                // int.Parse throws on non-numeric text, and a NumPeriods of 0 makes the modulo in
                // UpdateInternal divide by zero. Period defaults to 0 when it is absent.
                mNumPeriods = int.Parse(numPeriods);
            }
            if (period != null)
            {
                mMyPeriod = int.Parse(period);
            }
            // Starting at a full period makes the first update advance mCurrentPeriod from -1 to
            // 0. With Period 0, that update turns emission on and plays the sound.
            mPeriodTicks = mParticleObjectData.mPeriodLength;

            if (!string.IsNullOrEmpty(objectData.mSoundEffect))
            {
                mSoundEffect = THGame.mGame.mAudio.CreateSoundEffect(objectData.mSoundEffect, 4);
            }
        }

        public override void OnRoomDeactivate()
        {
            base.OnRoomDeactivate();
            // The spawner and its buffer are released from the particle manager when the room
            // deactivates.
            THGame.GetGameplay().GetEffectsManager().GetParticleManager().RemoveBuffer(mSpawner.GetBuffer());
            THGame.GetGameplay().GetEffectsManager().GetParticleManager().RemoveSpawner(mSpawner);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mNumPeriods != -1)
            {
                mPeriodTicks += elapsedFrames;
                int oldPeriod = mCurrentPeriod;
                // At most one period is advanced per update, even if elapsedFrames exceeds the
                // period length.
                if (mPeriodTicks >= mParticleObjectData.mPeriodLength)
                {
                    mPeriodTicks -= mParticleObjectData.mPeriodLength;
                    mCurrentPeriod++;
                    mCurrentPeriod = mCurrentPeriod % mNumPeriods;
                }
                if (mCurrentPeriod == mMyPeriod)
                {
                    mSpawner.SetEmissionScale(1.0f);
                    // The sound plays only on the update where the cycle enters this object's
                    // period.
                    if (oldPeriod != mCurrentPeriod && mSoundEffect != null)
                    {
                        mSoundEffect.Play();
                    }
                }
                else
                {
                    mSpawner.SetEmissionScale(0.0f);
                }
            }
            else
            {
                mSpawner.SetEmissionScale(1.0f);
            }
            // Damage is computed every update against the FOE allegiance with factor 0.85, whether
            // or not emission is on.
            mSpawner.GetBuffer().ComputeDamage(null, THAllegiance.FOE, mWeapon, 0.85f);
            base.UpdateInternal(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
        }
    }
}
