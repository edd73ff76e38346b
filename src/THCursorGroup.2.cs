/*
 * Manages a set of UI stops within a window and an animated cursor sprite that sits on the
 * selected one. Stops and the cursor are added to the parent window as components. Selecting a
 * stop moves the cursor to that stop's cursor position and, in enable/disable mode, leaves only
 * that stop enabled. An index of -1 means no stop is selected yet, and Update selects the first
 * stop once any exist. Initialize must run before any selection, because selecting uses the cursor
 * sprite.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    internal class THCursorGroup
    {
        protected List<THUIComponent> mCursorStops;
        /// <summary>
        /// -1 marks "no stop selected"; Update replaces it with 0 as soon as at least one stop
        /// exists.
        /// </summary>
        protected int mCursorIndex = -1;

        THUISprite mCursor;

        THWindow mParentWindow;
        /// <summary>
        /// This flag is read when each stop is added, so it must be set before AddStop for it to
        /// affect those stops.
        /// </summary>
        bool mEnableDisableSelections = true;

        public THCursorGroup(THWindow parentWindow)
        {
            mCursorStops = new List<THUIComponent>();
            mParentWindow = parentWindow;
        }

        internal void SetEnableDisableSelections(bool onoff)
        {
            mEnableDisableSelections = onoff;
        }

        internal void AddStop(THUIComponent stop)
        {
            mCursorStops.Add(stop);

            // New stops start disabled so that only the selected stop is enabled once
            // SetCursorAtStop runs.
            if (mEnableDisableSelections)
            {
                stop.SetEnabled(false);
            }

            mParentWindow.AddComponent(stop);
        }

        public int NumStops() { return mCursorStops.Count;  }

        internal void Initialize(string animation)
        {
            THSprite cursor = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData, THGame.mGame.GetUISpriteTexture());
            cursor.PlayAnimation(animation, true);
            cursor.SetLockToBeat(true);

            mCursor = new THUISprite(cursor, Vector2.Zero);

            mParentWindow.AddComponent(mCursor);
        }

        public THUISprite GetCursor() { return mCursor; }

        internal void SetCursorAtStop(int index)
        {
            SetCursorAtStop(index, false);
        }

        internal void SetCursorAtStop(int index, bool playSound)
        {
            // index is not range-checked; a value outside 0..NumStops()-1 makes the list indexing
            // below throw.
            mCursorIndex = index;

            if (mEnableDisableSelections)
            {
                // Every stop is disabled and then only the chosen one is re-enabled, so at most
                // one stop is enabled at a time.
                for (int i = 0; i < mCursorStops.Count; i++)
                {
                    mCursorStops[i].SetEnabled(false);
                }

                mCursorStops[index].SetEnabled(true);
            }

            Vector2 cursorPos = mCursorStops[index].GetCursorPosition();
            mCursor.SetPosition(cursorPos);

            if (playSound)
            {
                THGame.mGame.mAudio.mGenericSelectSound.Play();
            }
        }

        public THUIComponent GetCurrentStop() { return mCursorStops[mCursorIndex]; }
        public THUIComponent GetStop(int index) { return mCursorStops[index]; }
        public int GetCurrentIndex() { return mCursorIndex; }

        internal void SetCursorVisible(bool onoff)
        {
            mCursor.SetVisible(onoff);
        }

        public virtual void Update(float elapsedFrames)
        {
            // Lazy first selection: with three stops and index -1, the first Update selects stop 0
            // without sound.
            if (mCursorStops.Count > 0 && mCursorIndex == -1)
            {
                SetCursorAtStop(0);
            }
        }
    }
}
