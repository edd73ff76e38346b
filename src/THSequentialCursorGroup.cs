using System;
using System.Linq;

namespace WelveRex
{
    /// <summary>
    /// Menu cursor that steps through the stops in list order and wraps from either end to the
    /// other.
    /// </summary>
    class THSequentialCursorGroup : THCursorGroup
    {
		/// <summary>
		/// A menu that has a sequential cursor tracking through each item
		/// This allows this group to be wrapped around from one end of the 
		/// array to the other.
		/// Use this for setting up:
		/// Menus
		/// Horizontal settings options
		/// Vertical settings options
		/// </summary>
		/// <param name="parentWindow"></param>
		public THSequentialCursorGroup(THWindow parentWindow)
			: base(parentWindow)
		{
		}

		public virtual void ScrollCursor()
		{
			if (mCursorStops.Count > 0)
			{
				// Left/Up is checked first, so if both directions are held in one frame, the
				// cursor moves back.
				if ((THGame.mGame.mInput.ActionDepressed(THInputActions.Left)) ||
					(THGame.mGame.mInput.ActionDepressed(THInputActions.Up)))
				{
					// Stepping back from the first stop wraps to the last. With 4 stops, index 0
					// becomes -1 and then 3.
					mCursorIndex--;
					if (mCursorIndex < 0)
					{
						mCursorIndex = mCursorStops.Count - 1;
					}
					SetCursorAtStop(mCursorIndex, true);
				}
				else if ((THGame.mGame.mInput.ActionDepressed(THInputActions.Right)) ||
					(THGame.mGame.mInput.ActionDepressed(THInputActions.Down)))
				{
					// Forward steps wrap through the modulo, so with 4 stops index 3 becomes 0.
					mCursorIndex = ((mCursorIndex + 1) % mCursorStops.Count);

					SetCursorAtStop(mCursorIndex, true);
				}
			}
		}


        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);
            if (mCursorStops.Count > 0)
            {
                ScrollCursor();
            }
        }

    }
}
