/*
 * Shows collected lore items as a grid of icons with a cursor, puts the highlighted item's
 * localized name above the grid, and opens a detail message on request. The constructor copies the
 * save's lore list. Initialize builds a 4 by 8 grid of cursor stops, one per cell, in the
 * row-major order used by CursorPosToIndex. GetInput moves the cursor with wrap-around, refreshes
 * the name when the stop changes, and opens an item message. While that message exists, GetInput
 * only advances it, and Update discards it once it is finished.
 */
namespace WelveRex
{
	using System;
	using System.Collections.Generic;
	using WelveRex.Audio;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	
    class THNotesWindow : THWindow
	{
        /// <summary>
        /// The grid has 32 cells; lore entries past the 32nd get no icon.
        /// </summary>
        const int NOTES_ROWS = 4;
        const int NOTES_COLS = 8;
        const int ICON_WIDTH = 16;
        const int ICON_SPACING = 8;
        const int FRAME_BORDER = 8;
        const int DESCRIPTION_Y = 24;
        const int NOTES_FRAME_X = 92;
        const int NOTES_FRAME_Y = 56;
        const int NOTES_FRAME_WIDTH = 200;
        const int NOTES_FRAME_HEIGHT = 104;
        const int ICON_ORIGIN_X = 8;
        const int ICON_ORIGIN_Y = 15;
        /// <summary>
        /// Same offset as ICON_ORIGIN_X and ICON_ORIGIN_Y; it is added to each icon's grid
        /// position.
        /// </summary>
        readonly Vector2 ICON_ORIGIN = new Vector2(8, 15);

        THCursorGroup mCursorGroup = null;
        THWindowFrame mNotesFrame = null;
        THTextBlock mDescriptiveText = null;
        /// <summary>
        /// Column and row of the cursor, with X in 0..7 and Y in 0..3; CursorPosToIndex converts it
        /// to a stop index.
        /// </summary>
        Point mCursorPos = Point.Zero;
        THUISprite mCursor = null;
        /// <summary>
        /// Null when there was no save; every use checks for that.
        /// </summary>
        List<THItemData> mLore = null;
        /// <summary>
        /// Open item detail message; while it is non-null it takes all input.
        /// </summary>
        THItemAquiredMessage mItemMessage = null;
        /// <summary>
        /// Name of the item under the cursor, or null on an empty cell, in which case no message
        /// can be opened.
        /// </summary>
        string mHighlightedItem = null;

        public THNotesWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen) : base(content, frameSet, bounds, startOpen)
		{
            mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2.0f);

            mCursorGroup = new THCursorGroup(this);

	        // Notes Inner
            mNotesFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Microsoft.Xna.Framework.Rectangle((int)NOTES_FRAME_X, (int)NOTES_FRAME_Y, (int)NOTES_FRAME_WIDTH, (int)NOTES_FRAME_HEIGHT), true);
            AddComponent(mNotesFrame);

            mDescriptiveText = new THTextBlock(THGame.mGame.GetFont8x8(), "", new Vector2(FRAME_BORDER, DESCRIPTION_Y), (int)bounds.Width - ICON_WIDTH, false);
            mDescriptiveText.SetAlignment(THTextAlignment.Center);
            AddComponent(mDescriptiveText);

            if (THGame.mGame.GetCurrentSave() != null)
            {
                // Copied into a new list when a save exists; otherwise mLore stays null.
                mLore = new List<THItemData>(THGame.mGame.GetCurrentSave().GetLore());
            }
        }

        internal void Initialize()
        {
            THGame.mGame.SetGameplayPaused(true);

            mCursorGroup.Initialize("WeaponSelectCursor");
            mCursor = mCursorGroup.GetCursor();

            THTextBlock notesTitle = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("NOTES_TITLE"), new Vector2(NOTES_FRAME_X, NOTES_FRAME_Y - FRAME_BORDER), NOTES_FRAME_WIDTH, false);
            notesTitle.SetAlignment(THTextAlignment.Center);
            AddComponent(notesTitle);

            if ((mLore != null) && (mLore.Count > 0))
            {
                // The first lore entry starts highlighted, matching the cursor placed at stop 0
                // below.
                mHighlightedItem = mLore[0].mItemRecord.mName;
            }

            // Buildup the icon list
            THSprite loreBaseSprite = null;
            for (int i = 0; i < NOTES_ROWS * NOTES_COLS; ++i)
            {
                int iconRow = (int)(i / NOTES_COLS);
                int iconCol = i % (int)NOTES_COLS;

                // For example, column 2, row 1 gives x = 92 + 8 + 2 * 24 = 148 and y = 56 + 8 + 1
                // * 24 = 88; the origin offset then moves it to (156, 103).
                Vector2 iconPos = new Vector2(NOTES_FRAME_X + FRAME_BORDER + (int)(iconCol * (ICON_WIDTH + ICON_SPACING)), NOTES_FRAME_Y + FRAME_BORDER + (int)(iconRow * (ICON_WIDTH + ICON_SPACING)));
                iconPos += ICON_ORIGIN;

                loreBaseSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());

                // Empty cells still get a hidden placeholder stop, so stop indices always equal
                // row * 8 + column and the cursor can rest on any cell.
                if ((mLore != null) && (i < mLore.Count))
                {
                    loreBaseSprite.PlayAnimation(mLore[i].mIconAnimation, true);
                    THUISprite icon = new THUISprite(loreBaseSprite, iconPos);
                    mCursorGroup.AddStop(icon);
                }
                else
                {
                    loreBaseSprite.PlayAnimation("DataDisruptorIcon", true);
                    loreBaseSprite.SetVisible(false);
                    THUISprite icon = new THUISprite(loreBaseSprite, iconPos);
                    mCursorGroup.AddStop(icon);
                }
            }

            // Cursor stop and grid position are reset together so they agree.
            mCursorGroup.SetCursorAtStop(0);
            mCursorPos.X = 0;
            mCursorPos.Y = 0;

            // The name is shown only when item data is found; otherwise the description keeps the
            // empty text set in the constructor.
            THItemData highlightedItemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
            if (highlightedItemData != null)
            {
                THFont useFont = null;
                // Primordial code always uses its own font. Primordial script and Vykhya switch to
                // the plain font when the save's matching translate flag is set.
                switch (highlightedItemData.mItemLanguage)
                {
                    case THItemLanguage.PrimordialCode:
                        useFont = THGame.mGame.GetPrimordialCodeFont8x8();
                        break;
                    case THItemLanguage.PrimordialScript:
                        if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
                        {
                            useFont = THGame.mGame.GetFont8x8();
                        }
                        else
                        {
                            useFont = THGame.mGame.GetPrimordialScriptFont8x8();
                        }
                        break;
                    case THItemLanguage.Vykhya:
                        if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
                        {
                            useFont = THGame.mGame.GetFont8x8();
                        }
                        else
                        {
                            useFont = THGame.mGame.GetVykhyaFont8x8();
                        }
                        break;
                    default:
                        useFont = THGame.mGame.GetFont8x8();
                        break;
                }
                // The text key is the upper-cased item name plus "_NAME".
                string itemName = highlightedItemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                mDescriptiveText.SetFont(useFont);
                mDescriptiveText.SetText(THGame.mGame.GetText().GetText(itemName));
            }
        }

        /// <summary>
        /// Uses the same font choice and text key as Initialize. A null itemData clears the text
        /// and restores the plain font.
        /// </summary>
        internal void SetDescriptiveText(THItemData itemData)
        {
            THFont useFont = THGame.mGame.GetFont8x8();
            string itemDescriptiveName = "";
            if (itemData != null)
            {
                switch (itemData.mItemLanguage)
                {
                    case THItemLanguage.PrimordialCode:
                        useFont = THGame.mGame.GetPrimordialCodeFont8x8();
                        break;
                    case THItemLanguage.PrimordialScript:
                        if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
                        {
                            useFont = THGame.mGame.GetFont8x8();
                        }
                        else
                        {
                            useFont = THGame.mGame.GetPrimordialScriptFont8x8();
                        }
                        break;
                    case THItemLanguage.Vykhya:
                        if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
                        {
                            useFont = THGame.mGame.GetFont8x8();
                        }
                        else
                        {
                            useFont = THGame.mGame.GetVykhyaFont8x8();
                        }
                        break;
                    default:
                        useFont = THGame.mGame.GetFont8x8();
                        break;
                }
                string itemName = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                itemDescriptiveName = THGame.mGame.GetText().GetText(itemName);
            }
            mDescriptiveText.SetFont(useFont);
            mDescriptiveText.SetText(itemDescriptiveName);
        }

        /// <summary>
        /// Row-major order: column 3, row 2 gives 2 * 8 + 3 = 19.
        /// </summary>
        private int CursorPosToIndex(Point cursorPos)
        {
            int index = (cursorPos.Y * NOTES_COLS) + cursorPos.X;
            return index;
        }


        /// <summary>
        /// Returns true on cancel or Map to close the window, otherwise false. The else-if chain
        /// takes only one direction per call. Each axis wraps: right from column 7 goes to 0, and
        /// up from row 0 goes to row 3.
        /// </summary>
        public bool GetInput(float elapsedFrames)
        {
            if (mItemMessage != null)
            {
                // While the message is open, Jump, Fire or Drone advance it and all other input is
                // ignored.
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
                    THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) ||
                    THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
                {
                    mItemMessage.Advance();
                }

                return false;
            }

            if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
            {
                return true;
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
            {
                mCursorPos.X++;
                mCursorPos.X = mCursorPos.X % NOTES_COLS;
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
            {
                mCursorPos.X--;
                if (mCursorPos.X < 0)
                {
                    mCursorPos.X = NOTES_COLS - 1;
                }
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
            {
                mCursorPos.Y++;
                if (mCursorPos.Y >= NOTES_ROWS)
                {
                    mCursorPos.Y = 0;
                }
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
            {
                mCursorPos.Y--;
                if (mCursorPos.Y < 0)
                {
                    mCursorPos.Y = NOTES_ROWS - 1;
                }
            }

            int currentStop = CursorPosToIndex(mCursorPos);
            // The cursor and description change only when the stop index does, so idle frames do
            // not reset the text.
            if (currentStop != mCursorGroup.GetCurrentIndex())
            {
                mCursorGroup.SetCursorAtStop(currentStop, true);
                // Cells past the lore count are empty: nothing is highlighted and the text is
                // blank.
                if ((mLore != null) && (currentStop < mLore.Count))
                {
                    mHighlightedItem = mLore[currentStop].mItemRecord.mName;
                    SetDescriptiveText(mLore[currentStop]);
                }
                else
                {
                    mHighlightedItem = null;
                    mDescriptiveText.SetText("");
                }
            }

            mCursorGroup.Update(elapsedFrames);

            // Jump or Drone opens a detail message for the highlighted item; both actions are
            // read.
            if ((mHighlightedItem != null) && (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) | THGame.mGame.mInput.ActionDepressed(THInputActions.Drone)))
            {
                THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
                mItemMessage = new THItemAquiredMessage(itemData, THGame.mGame.mContent, -1);
                mItemMessage.Initialize();
                mItemMessage.Open(true);
            }

            return false;
        }

        /// <summary>
        /// Advances the message and drops it once it is finished, which hands input back to the
        /// grid in GetInput.
        /// </summary>
        public override void Update(float elapsedFrames)
        {
            mCursorGroup.Update(elapsedFrames);

            if (mItemMessage != null)
            {
                mItemMessage.Update(elapsedFrames);
                if (mItemMessage.IsFinished())
                {
                    mItemMessage = null;
                }
            }

            base.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // A hidden window draws nothing, including any open message.
            if (!mVisible)
            {
                return;
            }

            base.Draw(spriteBatch);

            if (mItemMessage != null)
            {
                // Drawn after the window so the message sits on top.
                mItemMessage.Draw(spriteBatch);
            }
        }
    }
}
