/*
 * Keeps an ordered list of UI components that a single animated cursor sprite can sit on, and
 * moves the cursor between them by index. Stops are added to the parent window as they are
 * registered. Initialize must run before any SetCursorAtStop call, because positioning goes
 * through the cursor sprite it creates. While enable/disable mode is on, only the stop under the
 * cursor stays enabled, so the highlighted component is the one that reacts. Update puts the
 * cursor on stop 0 the first time stops exist and no index has been chosen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THCursorGroup
    {
        /// <summary>
        /// -1 means no stop has been chosen yet. Update watches for this value to pick stop 0, and
        /// GetCurrentStop only returns a stop once an index is set.
        /// </summary>
        protected int mCursorIndex = -1;
        THUISprite mCursor;
        protected List<THUIComponent> mCursorStops;    // Each stop is a UI component.
        
        /// <summary>
        /// AddStop reads this at the moment each stop is added, so set it before adding stops if it
        /// should apply to them.
        /// </summary>
        bool mEnableDisableSelections = true;
        THWindow mParentWindow;

        public THCursorGroup(THWindow parentWindow)
        {
            mCursorStops = new List<THUIComponent>();
            mParentWindow = parentWindow;
        }

        internal void SetEnableDisableSelections(bool bEnableDisable)
        {
            mEnableDisableSelections = bEnableDisable;
        }

        internal void AddStop(THUIComponent stop)
        {
            mCursorStops.Add(stop);

            // New stops start disabled, so none reacts until SetCursorAtStop enables one.
            if (mEnableDisableSelections)
                stop.SetEnabled(false);

            mParentWindow.AddComponent(stop);
        }

        public int NumStops()
        {
            return mCursorStops.Count;
        }

        internal void Initialize(string animation)
        {   
            THSprite cursorSprite = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData,
                                                 THGame.mGame.GetUISpriteTexture());

            cursorSprite.PlayAnimation(animation, true);
            cursorSprite.SetLockToBeat(true);

            mCursor = new THUISprite(cursorSprite, Vector2.Zero);
            mParentWindow.AddComponent(mCursor);
        }

        public THUISprite GetCursor()
        {
            return mCursor;
        }

        internal void SetCursorAtStop(int index)
        {
            SetCursorAtStop(index, false);
        }

        /// <summary>
        /// The index must be a valid stop and is stored before anything else. The enable pass
        /// disables every stop and then re-enables only this one, so the previous selection is
        /// switched off without being tracked.
        /// </summary>
        internal void SetCursorAtStop(int index, bool playSound)
        {
            mCursorIndex = index;

            if (mEnableDisableSelections)
            {
                for (int i = 0; i < mCursorStops.Count; ++i)
                    mCursorStops[i].SetEnabled(false);

                mCursorStops[index].SetEnabled(true);
            }

            // The component decides where its cursor anchor is, and the cursor sprite is moved
            // straight to it.
            Vector2 cursorPosition = mCursorStops[index].GetCursorPosition();
            mCursor.SetPosition(cursorPosition);

            if (playSound)
                THGame.mGame.mAudio.mGenericSelectSound.Play();
        }
        
        public THUIComponent GetCurrentStop()
        {
            return mCursorStops[mCursorIndex];
        }

        public THUIComponent GetStop(int index)
        {
            return mCursorStops[index];
        }

        public int GetCurrentIndex()
        {
            return mCursorIndex;
        }

        internal void SetCursorVisible(bool onoff)
        {
            mCursor.SetVisible(onoff);
        }

        /// <summary>
        /// Selects stop 0 silently once the first stop exists, so callers need not choose an
        /// initial stop.
        /// </summary>
        public virtual void Update(float elapsedFrames)
        {
            if (mCursorStops.Count > 0)
            {
                if (mCursorIndex == -1)
                    SetCursorAtStop(0);
            }
        }
    }
}
