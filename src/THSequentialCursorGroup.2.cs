/*
 * Steps the cursor through stops in list order with wraparound: Left or Up go back, Right or Down
 * go forward, and each move plays the select sound.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    internal class THSequentialCursorGroup : THCursorGroup
    {
        public THSequentialCursorGroup(THWindow parentWindow)
            : base(parentWindow)
        {
        }

        public virtual void ScrollCursor()
        {
            if (mCursorStops.Count > 0)
            {
                // Left/Up wins if both directions are pressed. With 3 stops, going back from 0
                // wraps to 2, and going forward from 2 gives (2+1)%3 = 0.
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left) || THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
                {
                    mCursorIndex--;
                    if (mCursorIndex < 0)
                    {
                        mCursorIndex = mCursorStops.Count - 1;
                    }

                    SetCursorAtStop(mCursorIndex, true);
                }
                else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right) || THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
                {
                    mCursorIndex = (mCursorIndex + 1) % mCursorStops.Count;
                    SetCursorAtStop(mCursorIndex, true);
                }
            }
        }

        public override void Update(float elapsedFrames)
        {
            // The base update runs first, so a group with no selection is set to stop 0 before
            // scrolling reads mCursorIndex.
            base.Update(elapsedFrames);

            if (mCursorStops.Count > 0)
            {
                ScrollCursor();
            }
        }
    }
}
