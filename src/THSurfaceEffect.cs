/*
 * Describes a ground or liquid material a hero can stand or move in, together with the sounds,
 * splashes and damage it causes. THSurfaceEffectSettings carries the XML list of
 * THSurfaceEffectData entries. THSurfaceEffect turns one entry into runtime state: drag derived
 * from viscosity, sound effects created only for named sounds, and timers. Start and End spawn a
 * splash on fast entry or exit. UpdateMovement repeats the rustle sound at its period, and Update
 * applies periodic leech damage to the hero.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace WelveRex
{
    //==========================================================================
    // THSurfaceEffectData
    //==========================================================================
    public class THSurfaceEffectData
    {
        [XmlAttribute("mName")]
        public string mName;
        public float mViscosity;
        public string mFootstepSound;
        public string mRustleSound;
        public float mRustlePeriod = 20;
        public string mDamageSound;
        public string mSplashSound;
        public int mDamage;
        public float mDamagePeriod = 5;
        public string mSplashExplosion;
        public bool mDestructsOnTouch;
        public bool mCanDrown;
    }

    //==========================================================================
    // THSurfaceEffectSettings
    //==========================================================================
    public class THSurfaceEffectSettings
    {
        /// <summary>
        /// Each list entry is read from a repeated THSurfaceEffectData element, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement("THSurfaceEffectData")]
        public List<THSurfaceEffectData> mSurfaceEffects;
    };

    //==========================================================================
    // THSurfaceEffect
    //==========================================================================
    internal class THSurfaceEffect
    {
        /// <summary>
        /// Entry or exit speeds above this length trigger a splash explosion and the splash sound.
        /// </summary>
        private const float SPLASH_SPEED_THRESHOLD = 2.5f;

        private THSoundEffect mFootstepSound;
        private THSoundEffect mRustleSound;
        private THSoundEffect mDamageSound;
        private THSoundEffect mSplashSound;

        private float mViscosity = 1;
        private Vector2 mDrag = Vector2.One;
        private string mSplashExplosion;
        /// <summary>
        /// Time since the last rustle, compared with mRustlePeriod. PlayRustle resets it.
        /// </summary>
        private float mRusleFrames;
        private float mRustlePeriod = 30;
        private float mDamageFrames;
        private float mDamagePeriod = 5;
        private int mDamage;
        private bool mDestructsOnTouch;
        private bool mCanDrown;

        //------------------------------------------------------------
        public THSurfaceEffect(THSurfaceEffectData data)
        {
            mViscosity = data.mViscosity;
            // Drag is the inverse of viscosity on both axes. Example: viscosity 2 gives drag (0.5,
            // 0.5).
            mDrag = new Vector2(1.0f / mViscosity, 1.0f / mViscosity);
            mDamage = data.mDamage;
            mDamagePeriod = data.mDamagePeriod;

            if (!String.IsNullOrEmpty(data.mFootstepSound))
            {
                // Sounds are created only for non-empty names. Every Play call below checks for
                // null, so surfaces may leave any sound unset.
                mFootstepSound = THGame.mGame.mAudio.CreateSoundEffect(data.mFootstepSound, 3);
            }
            if (!String.IsNullOrEmpty(data.mRustleSound))
            {
                mRustleSound = THGame.mGame.mAudio.CreateSoundEffect(data.mRustleSound, 2);
            }
            mRustlePeriod = data.mRustlePeriod;
            if (!String.IsNullOrEmpty(data.mDamageSound))
            {
                mDamageSound = THGame.mGame.mAudio.CreateSoundEffect(data.mDamageSound, 2);
            }
            if (!String.IsNullOrEmpty(data.mSplashSound))
            {
                mSplashSound = THGame.mGame.mAudio.CreateSoundEffect(data.mSplashSound, 2);
            }
            mSplashExplosion = data.mSplashExplosion;
            mDestructsOnTouch = data.mDestructsOnTouch;
            mCanDrown = data.mCanDrown;
        }

        //------------------------------------------------------------
        public THSoundEffect GetRustleSound() { return mRustleSound; }

        //------------------------------------------------------------
        public THSoundEffect GetFootstepSound() { return mFootstepSound; }

        //------------------------------------------------------------
        public float GetViscosity() { return mViscosity; }

        //------------------------------------------------------------
        internal void PlayFootstep()
        {
            if (mFootstepSound != null)
            {
                mFootstepSound.Play();
            }
        }

        //------------------------------------------------------------
        internal void PlayRustle()
        {
            if (mRustleSound != null)
            {
                // Passes a random value from -0.5 up to, but not including, 0, so repeated rustles
                // vary.
                mRustleSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 0.5f - 0.5f);
            }
            // The timer resets even when no rustle sound exists.
            mRusleFrames = 0;
        }

        //------------------------------------------------------------
        public Vector2 GetDrag() { return mDrag; }

        //------------------------------------------------------------
        internal void Start(Vector2 enterPosition, Vector2 enterVelocity)
        {
            PlayRustle();

            // The damage timer starts at a full period, so the first damage tick lands one period
            // after entering.
            mDamageFrames = mDamagePeriod;

            if (enterVelocity.Length() > SPLASH_SPEED_THRESHOLD)
            {
                if (mSplashExplosion != null)
                {
                    Vector2 explosionPosition = enterPosition;
                    // Moves the splash up to the 16-pixel boundary at or above the entry point.
                    // Example: Y 37 becomes 32.
                    explosionPosition.Y -= explosionPosition.Y % 16;
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(mSplashExplosion, explosionPosition, null, null,  THAllegiance.NONE);
                }
                if (mSplashSound != null)
                {
                    mSplashSound.Play();
                }
            }
        }

        //------------------------------------------------------------
        internal void End(Vector2 exitPosition, Vector2 exitVelocity)
        {
            if (exitVelocity.Length() > SPLASH_SPEED_THRESHOLD)
            {
                if (mSplashExplosion != null)
                {
                    Vector2 explosionPosition = exitPosition;
                    // Moves the splash to the next 16-pixel boundary below the exit point.
                    // Example: Y 37 becomes 48, and Y 32 also becomes 48.
                    explosionPosition.Y += 16 - (explosionPosition.Y % 16);
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(mSplashExplosion, explosionPosition, null, null, THAllegiance.NONE);
                }
                if (mSplashSound != null)
                {
                    mSplashSound.Play();
                }
            }
        }

        //------------------------------------------------------------
        public bool GetDestructsOnTouch() { return mDestructsOnTouch; }

        //------------------------------------------------------------
        public bool GetCanDrown() { return mCanDrown; }

        //------------------------------------------------------------
        internal void UpdateMovement(float elapsedFrames)
        {
            if (mRustleSound != null)
            {
                mRusleFrames += elapsedFrames;
                // PlayRustle sets the timer back to zero, so any overshoot past the period is
                // dropped.
                if (mRusleFrames >= mRustlePeriod)
                {
                    PlayRustle();
                }
            }
        }

        //------------------------------------------------------------
        internal void Update(THHero hero, float elapsedFrames)
        {
            if (mDamage > 0)
            {
                mDamageFrames -= elapsedFrames;
                if (mDamageFrames <= 0)
                {
                    // Adding the period rather than resetting keeps the remainder. Example: period
                    // 5, a 6-frame step leaves 5 - 6 + 5 = 4. Only one tick happens per call, even
                    // after a long step.
                    mDamageFrames += mDamagePeriod;

                    THDamageResult result = hero.LeechDamage(mDamage);

                    // The damage sound plays only when the leech wounds or kills the hero, not on
                    // other results.
                    if (result == THDamageResult.WOUNDED || result == THDamageResult.DIED)
                    {
                        if (mDamageSound != null)
                        {
                            mDamageSound.Play();
                        }
                    }
                }
            }
        }
    }
}
