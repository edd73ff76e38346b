/*
 * Declares the XML data shapes for soundtrack listings and sound effect entries, and a wrapper
 * that plays one loaded sound through a fixed ring of instances. THSoundEffect loads the sound
 * once and creates maxInstances instances. Play cycles through them so the sound can overlap with
 * itself, stopping the instance that will be used next. Whole-game pause is tracked separately:
 * PauseGame records whether anything was playing, ResumeGame resumes only in that case, and Pause
 * clears that record. Shutdown disposes the instances and must be the last call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public class THSoundTrackData
    {
        [System.Xml.Serialization.XmlElement("THTrackListing")]
        public List<THTrackListing> mTracks;

        public THSoundTrackData()
        {
        }
    }
    public class THTrackListing
    {
        [System.Xml.Serialization.XmlAttribute("mName")]
        public string mName;
        [System.Xml.Serialization.XmlAttribute("mFileName")]
        public string mFileName;
        [System.Xml.Serialization.XmlAttribute("mTitle")]
        public string mTitle;
        [System.Xml.Serialization.XmlAttribute("mBPM")]
        public float mBPM;

        public float GetFramesPerBeat()
        {
            // With mBPM 120 this returns 30; an mBPM of zero, the value when the attribute is
            // absent, gives infinity from float division.
            return 3600 / mBPM;
        }

        [System.Xml.Serialization.XmlAttribute("mHealthBarMultiplier")]
        public float mHealthBarMultiplier = 1.0f;


        [System.Xml.Serialization.XmlAttribute("mLowHealthMultiplier")]
        public float mLowHealthMultiplier = 1.0f;

        public THTrackListing()
        {
        }
    }

    public class THSoundEffectEntryData
    {
        [System.Xml.Serialization.XmlAttribute("mName")]
        public string mName;
        [System.Xml.Serialization.XmlAttribute("mFileName")]
        public string mFileName;
        [System.Xml.Serialization.XmlAttribute("mMaxInstances")]
        public int mMaxInstances = 2;

        public THSoundEffectEntryData()
        {
        }
    }
    public class THSoundEffect
    {
        private const float VOLUME_MULTIPLIER = 1f;
        private SoundEffect mSoundEffect;
        private List<SoundEffectInstance> mInstances;
        private SoundEffectInstance mCurrentInstance;
        private int mCurrentIndex;
        /// <summary>
        /// Holds the render frame of the last accepted Play; because it starts at 0, a Play on a
        /// frame numbered 0 is ignored.
        /// </summary>
        private float mLastFramePlayed;
        private bool mIsLooped;
        private String mName;
        private bool mWasPlayingBeforePause;

        public THSoundEffect(ContentManager content, String name, int maxInstances)
        {
            // At least one instance is needed: with maxInstances 0 the list stays empty and Play
            // fails when it indexes it.
            mInstances = new List<SoundEffectInstance>(maxInstances);
            mSoundEffect = content.Load<SoundEffect>("Audio/SoundEffects/" + name);
            for (int i = 0; i < maxInstances; i++)
            {
                SoundEffectInstance instance = mSoundEffect.CreateInstance();
                instance.Volume = 1f;
                mInstances.Add(instance);
            }
            mCurrentIndex = 0;
            mName = name;
        }

        internal void Play()
        {
            Play(0f);
        }

        internal void Play(float pitch)
        {
            // Only one Play per render frame is accepted, so several requests in the same frame do
            // not stack copies of the sound.
            if (mLastFramePlayed == THGame.mGame.GetTotalRenderFrames())
            {
                return;
            }
            // The instance after the current one is stopped at once, so it is free for the next
            // Play. With 3 instances and index 0, Play stops 1, starts 0 and moves to 1, so at
            // most two copies sound together. With a single instance this step is skipped, because
            // the next instance would be the current one.
            if (mInstances.Count > 1)
            {
                int nextIndex = (mCurrentIndex + 1) % mInstances.Count;
                mInstances[nextIndex].Stop(true);
            }
            mCurrentInstance = mInstances[mCurrentIndex];
            // The pitch argument overwrites any SetPitch value on this instance; Play() passes 0,
            // the normal pitch.
            mCurrentInstance.Pitch = pitch;
            mCurrentInstance.Play();
            mLastFramePlayed = THGame.mGame.GetTotalRenderFrames();
            mCurrentIndex = (mCurrentIndex + 1) % mInstances.Count;
        }

        internal void SetLooped(bool onoff)
        {
            mIsLooped = onoff;
            for (int i = 0; i < mInstances.Count; i++)
            {
                if (!mInstances[i].IsLooped)
                {
                    mInstances[i].IsLooped = onoff;
                }
            }
        }
        public bool GetLooped()
        {
            return mIsLooped;
        }

        internal void Pause()
        {
            for (int i = 0; i < mInstances.Count; i++)
            {
                mInstances[i].Pause();
            }
            // Clearing the flag means a later ResumeGame does nothing until PauseGame runs again.
            mWasPlayingBeforePause = false;
        }

        internal void Stop()
        {
            for (int i = 0; i < mInstances.Count; i++)
            {
                mInstances[i].Stop();
            }
        }

        // Unpause
        internal void Resume()
        {
            // Resume first starts a fresh play through Play, which still obeys the once-per-frame
            // rule, and then resumes every paused instance.
            Play();
            for (int i = 0; i < mInstances.Count; i++)
            {
                mInstances[i].Resume();
            }
        }
        internal void PauseGame()
        {
            mWasPlayingBeforePause = false;
            for (int i=0; i < mInstances.Count; i++)
            {
                // The flag is set if any single instance was playing, and ResumeGame then resumes
                // all instances.
                if (mInstances[i].State == SoundState.Playing)
                {
                    mWasPlayingBeforePause = true;
                    mInstances[i].Pause();
                }
            }
        }

        internal void ResumeGame()
        {
            if (mWasPlayingBeforePause)
            {
                for (int i = 0; i < mInstances.Count; i++)
                {
                    mInstances[i].Resume();
                }
            }
        }

        internal void SetPitch(float pitch)
        {
            for (int i = 0; i < mInstances.Count; i++)
            {
                mInstances[i].Pitch = pitch;
            }
        }
        internal void SetVolume(float volume)
        {
            for (int i = 0; i < mInstances.Count; i++)
            {
                mInstances[i].Volume = volume * VOLUME_MULTIPLIER;
            }
        }

        public int GetNumInstances()
        {
            return mInstances.Count;
        }

        /// <summary>
        /// index must lie between 0 and GetNumInstances() - 1.
        /// </summary>
        public SoundEffectInstance GetInstance(int index)
        {
            return mInstances[index];
        }

        internal void Shutdown()
        {
            foreach (SoundEffectInstance instance in mInstances)
            {
                instance.Dispose();
            }
            // After this, any method that touches mInstances throws a NullReferenceException.
            mInstances = null;
        }
    }
}
