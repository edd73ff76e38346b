/*
 * Runs an in-game debug console window with a scrolling output area, one editable input line that
 * starts with a '>' prompt, and an on-screen character grid driven by directional and action
 * inputs. GetInput is polled once per frame and drives a small state machine. Cursor edits the
 * line and walks history, VirtualKeyboard picks characters from the grid, PhysicalKeyboard takes
 * typed text, Execute runs the line, and Close ends the window. Edits go through InputAddChar and
 * InputDeleteChar, and Execute passes the line to DebugConsole.Execute, whose flags decide whether
 * the window closes. Command history is a static ring buffer shared by every instance, and typed
 * characters arrive through a static TextInputEXT handler that forwards to the console stored in
 * Active_Console. Initialize must run after construction and before GetInput or Update, because it
 * creates the text blocks they use.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    /// <summary>
    /// Console window hosted by an inventory screen state; GetInput returns true when that parent
    /// should close it.
    /// </summary>
    internal class THConsoleWindow : THWindow
    {
        /// <summary>
        /// EnterCursor lasts for a single GetInput call and then becomes Cursor, so input is
        /// ignored for one frame after returning to the cursor. Execute runs the pending line on
        /// the next GetInput call. Close makes every later GetInput return true.
        /// </summary>
        private enum THConsoleSubState
        {
            EnterCursor, Cursor, VirtualKeyboard, PhysicalKeyboard, Close, Execute
        }

        #region Constants

        private const int FRAME_WIDTH  =   4;
        private const int HEADER_HEIGHT=  18;
        private const int CONSOLE_LINES_MARGIN = 4;
        private const int CONSOLE_LINES_SPACING = 1;
        private const int CONSOLE_LINES_X = 8;
        private const int CONSOLE_LINES_Y = 26;
        private const int KEYBOARD_MARGIN =  8;
        private const int KEYBOARD_FRAME_WIDTH = 232;
        private const int KEYBOARD_FRAME_HEIGHT=  64;
        private const int KEYBOARD_PADDING =  8;
        private const int KEYBOARD_DIGIT_SEPARATION = 8;
        private const int KEYBOARD_ROWS =  3;
        /// <summary>
        /// Thirteen columns by three rows gives 39 cells, exactly the length of the layout string.
        /// Columns 10 to 12 hold digits and are spaced further apart when drawn.
        /// </summary>
        private const int KEYBOARD_COLS = 13;
        private const float CURSOR_FRAMES_PER_BLINK = 60f;

        /// <summary>
        /// Space cannot be shown on a key, so the grid shows this character and GetCharacterAtIndex
        /// turns it back into ' '.
        /// </summary>
        private const char SPACE_REPLACEMENT = '_';
        /// <summary>
        /// Each entry is a one-character string, in row-major order: index = row * KEYBOARD_COLS +
        /// column.
        /// </summary>
        private static readonly string[] Layout_QWERTY = SplitCharacters("QWERTYUIOP789ASDFGHJKL-456_ZXCVBNM.0123");

        private static readonly Color SPACE_COLOR = new Color(255, 143, 210);
        private static readonly Color NUMBER_COLOR= new Color(201, 107, 255);
        private static readonly Color LETTER_COLOR= new Color(255,  76, 184);
        private static readonly Color CODES_COLOR = new Color(225, 163, 255);

        #endregion

        #region Public Interface

        /// <summary>
        /// mLineLength is the number of characters that fit across the window after the margin. For
        /// example, a width of 320 and an 8-pixel character gives (320 - 8) / 8 = 39.
        /// </summary>
        public THConsoleWindow(THInventoryScreenState parent, ContentManager content, string frameSet, RectangleF bounds, bool startOpen ) : base(content, frameSet, bounds, startOpen)
        {
            mParentState = parent;

            mCharWidth = THGame.mGame.GetConsoleFont().GetCharWidth();
            mLineLength = (int)(bounds.Width - KEYBOARD_MARGIN) / mCharWidth;
            mInput = new StringBuilder(mLineLength);
            // Index 0 of mInput always holds the prompt. The caret index is kept at 1 or more, so
            // edits never reach it.
            mInput.Append('>');

            mWindowFrame.SetRolloutRate( mWindowFrame.GetRolloutRate() * 2 );

            mKeyboardCursor = new THCursorGroup(this);
            mKeyboardCursor.SetEnableDisableSelections(false);

            mKeyboard = Layout_QWERTY;

            // Centres the keyboard frame horizontally and places it KEYBOARD_MARGIN above the
            // bottom of the window.
            float leftStart = (bounds.Width - KEYBOARD_FRAME_WIDTH ) / 2;
            float topStart = bounds.Height - KEYBOARD_FRAME_HEIGHT - KEYBOARD_MARGIN;
            mKeyboardFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", (Rectangle)new RectangleF(leftStart, topStart, KEYBOARD_FRAME_WIDTH, KEYBOARD_FRAME_HEIGHT), true);
            AddComponent(mKeyboardFrame);
        }

        internal void Initialize()
        {
            // Pauses gameplay while the console is open.
            THGame.mGame.SetGameplayPaused(true);

            // Initialize our cursor
            mKeyboardCursor.Initialize("WeaponSelectCursor");
            mKeyboardCursor.GetCursor().SetSpriteOffset(new Vector2(THGame.mGame.GetConsoleFont().GetCharWidth() / 2, THGame.mGame.GetConsoleFont().GetLineHeight() + 3));

            // Compute keyboard layout
            float vertStart = mCharWidth * 0.50f;
            Vector2 keyboardFrameTopLeft = mKeyboardFrame.GetPosition();
            // The key grid starts at the frame's top-left corner, moved inward by the padding plus
            // half a character.
            float leftStart = keyboardFrameTopLeft.X + KEYBOARD_PADDING + vertStart;
            float topStart  = keyboardFrameTopLeft.Y + KEYBOARD_PADDING + vertStart;

            // Add characters to keyboard
            for (int i=0; i < mKeyboard.Length; ++i)
            {
                int row = i / KEYBOARD_COLS;
                int col = i % KEYBOARD_COLS;
                // Keys sit on a fixed 16-pixel grid regardless of font size.
                Vector2 position = new Vector2(leftStart + 16 * (col),  topStart + 16 * (row));
                // Columns past 9 are the digit block, so they are shifted right to form a separate
                // group.
                if (col > 9) position.X += KEYBOARD_DIGIT_SEPARATION;

                string ch = mKeyboard[i].ToString();
                THTextBlock character = new THTextBlock(THGame.mGame.GetConsoleFont(), ch, position, 16, false );
                
                // Row 2, column 9 is the '0' key, so it takes the digit colour even though it is
                // not in the digit columns.
                if (col > 9 || (col == 9 && row == 2))
                {
                    character.SetColor(THConsoleWindow.NUMBER_COLOR);
                }
                else
                {
                    character.SetColor(THConsoleWindow.LETTER_COLOR);
                }
                mCharacterBlocks.Add(character);
                // Stops are added in the same order as mKeyboard, so a stop index equals a layout
                // index, which CursorPosToCharacterIndex relies on.
                mKeyboardCursor.AddStop(character);
            }

            // Set up input
            Vector2 inputPosition = new Vector2(KEYBOARD_MARGIN, keyboardFrameTopLeft.Y - mCharWidth);
            // The input text sits one character height above the keyboard frame. It is one
            // character narrower than the line, matching the limit in InputAddChar.
            mInputText = new THTextBlock(THGame.mGame.GetConsoleFont(), ">", inputPosition, mCharWidth * (mLineLength - 1), false);
            AddComponent(mInputText);
            inputPosition.X = CalculateCursorOffset();
            mInputCursor = new THTextBlock(THGame.mGame.GetConsoleFont(), "|", inputPosition, mCharWidth, false);
            AddComponent(mInputCursor);

            // Set up output
            int lineHeight = mCharWidth + CONSOLE_LINES_SPACING;
            // Counts the output rows that fit between CONSOLE_LINES_Y and the input line. For
            // example, with the input at y = 180 and a row height of 9: (180 - 4 - 26) / 9 =
            // 16.67, giving 16 rows.
            int numLines = (int)((inputPosition.Y - CONSOLE_LINES_MARGIN - CONSOLE_LINES_Y) / lineHeight);
            for (int i=0; i < numLines; ++i)
            {
                Vector2 pos = new Vector2(KEYBOARD_MARGIN,  CONSOLE_LINES_Y+ i * lineHeight );
                THTextBlock line = new THTextBlock(THGame.mGame.GetConsoleFont(), "", pos, mCharWidth * mLineLength, false );
                mOutputLines.Add(line);
                AddComponent(line);
            }
            // Replays DebugConsole.History as a ring buffer, oldest first. The range [History_Next
            // - Length, History_Next) covers every slot once, and negative indices wrap by adding
            // Length.
            string[] lines = DebugConsole.History;
            int upper = DebugConsole.History_Next;
            int lower = upper - lines.Length;
            if (lines.Length > numLines)
            {
                // Skips the oldest entries so that only the newest numLines can be shown. For
                // example, with Length 32, Next 5 and 16 rows, lower goes from -27 to -11, which
                // reads slots 21 to 31 and then 0 to 4.
                lower += lines.Length - numLines;
            }
            int cursor = 0;
            for (; lower<upper; ++lower)
            {
                int mod = lower;
                mod += (lower<0) ? lines.Length : 0;
                string line = lines[mod];
                // Null slots are skipped without using up an output row.
                if (line != null)
                {
                    mOutputLines[cursor++].SetText(line);
                }
            }
            // mOutputIndex is the next empty output row; WriteLine continues from it.
            mOutputIndex = cursor;

            EnterCursorState();
        }

        /// <summary>
        /// Turns the grid position into a layout index. If the position is past the last key, it
        /// clamps both the index and the stored column. With the 39-character layout filling the
        /// grid, the largest index is 38, so the clamp only matters for a shorter layout.
        /// </summary>
        private int CursorPosToCharacterIndex()
        {
            int index  = mKeyboardCursorPos.Y * KEYBOARD_COLS + mKeyboardCursorPos.X;
            if (index > mKeyboard.Length - 1) {
                mKeyboardCursorPos.X = (mKeyboard.Length - 1) % THConsoleWindow.KEYBOARD_COLS;
                index = mKeyboard.Length - 1;
            }
            return index;
        }

        private char GetCharacterAtIndex(int key)
        {
            char ch = mKeyboard[key][0];
            if (ch >= 'A' && ch <= 'Z')
            {
                // Adding 32 turns an ASCII capital into its lowercase letter, so grid letters are
                // typed in lowercase. Digits and punctuation are left as they are.
                ch = (char)(ch + 32);
            }
            else if (ch == SPACE_REPLACEMENT)
            {
                ch = ' ';
            }
            return ch;
        }

        private float CalculateCursorOffset()
        {
            // Moves the '|' half a cell left of the start of character mInputCursorIndex, so a
            // glyph centred in its cell lands in the gap before that character. For example, with
            // an 8-pixel character and index 1: 8 + 8 * 0.5 = 12.
            return KEYBOARD_MARGIN + mCharWidth * (mInputCursorIndex - 0.50f);
        }

        private void EnterVirtualKeyboardState()
        {
            // The grid cursor sprite is shown only in this state.
            mSubState = THConsoleSubState.VirtualKeyboard;
            mKeyboardCursor.GetCursor().SetVisible(true);
        }

        private void EnterCursorState()
        {
            mSubState = THConsoleSubState.EnterCursor;
            mKeyboardCursor.GetCursor().SetVisible(false);
        }

        private void EnterPhysicalKeyboardState()
        {
            mSubState = THConsoleSubState.PhysicalKeyboard;
            mKeyboardCursor.GetCursor().SetVisible(false);
            // Tells the parent state to take over input, then starts text input so the static
            // TextInput handler receives characters.
            mParentState.HijackInput(true);
            TextInputEXT.StartTextInput();
            // Routing depends on this static field: the static handler forwards characters only to
            // the console stored here.
            Active_Console = this;
        }

        private void LeavePhysicalKeyboardState()
        {
            // Undoes EnterPhysicalKeyboardState in reverse order. It clears the routing first, so
            // no later character reaches this window.
            Active_Console = null;
            TextInputEXT.StopTextInput();
            mParentState.HijackInput(false);
        }

        private void EnterExecuteState()
        {
            // Without this guard, a second request would save Execute as mPrevState, and
            // UpdateExecute would then return to Execute and run again on every frame.
            if (mSubState == THConsoleSubState.Execute) return;

            mPrevState = mSubState;
            mSubState = THConsoleSubState.Execute;
        }

        /// <summary>
        /// Called from the static TextInput handler outside GetInput. Characters are acted on only
        /// in PhysicalKeyboard state.
        /// </summary>
        private void PhysicalKeyboardInput(char input)
        {
            if (mSubState != THConsoleSubState.PhysicalKeyboard) return;

            switch(input)
            {
                // These control codes are dropped rather than inserted into the line.
                case (char)2:
                case (char)3:
                case (char)22:
                case (char)127:
                    return;

                // Tab leaves typing and returns to the caret state.
                case (char)9:
                    LeavePhysicalKeyboardState();
                    EnterCursorState();
                    THGame.mGame.mAudio.mGenericSelectSound.Play();
                    break;
                
                // Enter only requests execution; the command runs on the next GetInput through
                // UpdateExecute.
                case (char)13:
                    EnterExecuteState();
                    break;

                // Backspace deletes the character before the caret.
                case (char)8:
                    if (!InputDeleteChar()) {
                        THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    }
                    break;

                default:
                    if (!InputAddChar( input )) {
                        THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles at most one action per call, because each branch is an else-if chain. Returns
        /// true when the parent should close the window.
        /// </summary>
        public bool GetInput( float elapsedFrames )
        {
            switch (mSubState)
            {
                case THConsoleSubState.Close:
                    return true;

                case THConsoleSubState.Execute:
                    // Falls through to return false even when the command asked to close. The
                    // Close state reports it on the next call.
                    UpdateExecute(elapsedFrames);
                    break;

                case THConsoleSubState.EnterCursor:
                    mSubState = THConsoleSubState.Cursor;
                    return false;

                case THConsoleSubState.Cursor:
                    UpdateInputCursor( elapsedFrames );
                    // Tab switches to physical typing; Jump opens the on-screen grid.
                    if (THGame.mGame.mInput.KeyDepressed(Keys.Tab)) {
                        EnterPhysicalKeyboardState();
                        THGame.mGame.mAudio.mGenericSelectSound.Play();
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump)) {
                        EnterVirtualKeyboardState();
                        THGame.mGame.mAudio.mGenericSelectSound.Play();
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire)) {
                        // Fire acts as backspace.
                        if (InputDeleteChar()) {
                            THGame.mGame.mAudio.mGenericBackSound.Play();
                        }
                        else {
                            THGame.mGame.mAudio.mGenericInvalidSound.Play();
                        }
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone)) {
                        this.EnterExecuteState();
                    }
                    else if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map)) {
                        return true;
                    }
                    break;

                case THConsoleSubState.VirtualKeyboard:
                    // The character under the cursor is read after this frame's movement, so Jump
                    // inserts the key the cursor now points at.
                    char key = UpdateVirtualKeyboard( elapsedFrames );
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump)) {
                        if (InputAddChar(key)) {
                            THGame.mGame.mAudio.mEnterTextSound.Play();
                        }
                        else {
                            THGame.mGame.mAudio.mGenericInvalidSound.Play();
                        }
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire)) {
                        if (InputDeleteChar()) {
                            THGame.mGame.mAudio.mGenericBackSound.Play();
                        }
                        else {
                            THGame.mGame.mAudio.mGenericInvalidSound.Play();
                        }
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone)) {
                        EnterExecuteState();
                    }
                    else if (THGame.mGame.mInput.CancelDepressed()) {
                        // Cancel returns to the caret state rather than closing; only Map closes
                        // from here.
                        EnterCursorState();
                        THGame.mGame.mAudio.mGenericSelectSound.Play();
                    }
                    else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Map)) {
                        return true;
                    }
                    break;

                case THConsoleSubState.PhysicalKeyboard:
                    // Only navigation keys are read here, because typed characters arrive through
                    // PhysicalKeyboardInput.
                    UpdatePhysicalKeyboard( elapsedFrames );
                    break;
            }
            return false;
        }

        private void UpdateInputCursor(float elapsedFrames)
        {
            // Left and Right move the caret; Down and Up walk the command history. Only the first
            // pressed direction, in this order, is used.
            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
            {
                MoveCursor(THInputActions.Right);
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
            {
                MoveCursor(THInputActions.Left);
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
            {
                MoveCursor(THInputActions.Down);
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
            {
                MoveCursor(THInputActions.Up);
            }
        }

        /// <returns>The character that was selected</returns>
        private char UpdateVirtualKeyboard( float elapsedFrames )
        {
            // Updates the cursor group every frame, even when no direction is pressed.
            mKeyboardCursor.Update( elapsedFrames );

            // Determine direction of movement
            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
            {
                // Horizontal movement wraps around within the 13 columns.
                mKeyboardCursorPos.X++;
                if (mKeyboardCursorPos.X >= THConsoleWindow.KEYBOARD_COLS) {
                    mKeyboardCursorPos.X = 0;
                }
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
            {
                mKeyboardCursorPos.X--;
                if (mKeyboardCursorPos.X < 0) {
                    mKeyboardCursorPos.X = THConsoleWindow.KEYBOARD_COLS - 1;
                }
            }

            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down)) {
                // Down wraps from the last row back to row 0 through the modulo below.
                mKeyboardCursorPos.Y++;
                if (mKeyboardCursorPos.Y < 0) {
                    mKeyboardCursorPos.Y = THConsoleWindow.KEYBOARD_ROWS - 1;
                }
                mKeyboardCursorPos.Y %= THConsoleWindow.KEYBOARD_ROWS;
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up)) {
                mKeyboardCursorPos.Y--;
                // Up wraps from row 0 to the last row.
                if (mKeyboardCursorPos.Y < 0) {
                    mKeyboardCursorPos.Y = THConsoleWindow.KEYBOARD_ROWS - 1;
                }
            }

            int index = CursorPosToCharacterIndex();
            // Moves the cursor group only when the index has changed.
            if (index != mKeyboardCursor.GetCurrentIndex()) {
                mKeyboardCursor.SetCursorAtStop( index, false );
            }

            // Returns the key under the cursor on every call, whether or not anything was
            // selected.
            return GetCharacterAtIndex( index );
        }

        private void UpdatePhysicalKeyboard( float elapsedFrames )
        {
            // Escape leaves typing; arrow keys are read as raw keys here.
            if (THGame.mGame.mInput.KeyDepressed(Keys.Escape))
            {
                LeavePhysicalKeyboardState();
                EnterCursorState();
                THGame.mGame.mAudio.mGenericSelectSound.Play();
            }
            else if (THGame.mGame.mInput.KeyDepressed(Keys.Up))
            {
                MoveCursor(THInputActions.Up);
            }
            else if (THGame.mGame.mInput.KeyDepressed(Keys.Down))
            {
                MoveCursor(THInputActions.Down);
            }
            else if (THGame.mGame.mInput.KeyDepressed(Keys.Left))
            {
                MoveCursor(THInputActions.Left);
            }
            else if (THGame.mGame.mInput.KeyDepressed(Keys.Right))
            {
                MoveCursor(THInputActions.Right);
            }
        }

        private void UpdateExecute(float elapsedFrames)
        {
            CommandResult result = InputExecute();
            // CommandResult is used as bit flags: the Success bit chooses the sound, and the Close
            // bit decides whether the window closes.
            if ((result & CommandResult.Success) > 0) {
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
            }
            else {
                THGame.mGame.mAudio.mGenericInvalidSound.Play();
            }

            if ((result & CommandResult.Close) > 0) {
                // Closing from the typing state must stop text input and clear Active_Console, or
                // later characters would still reach this window.
                if (mPrevState == THConsoleSubState.PhysicalKeyboard) {
                    LeavePhysicalKeyboardState();
                }
                mSubState = THConsoleSubState.Close;
                return;
            }
            // Otherwise returns to the state that requested execution.
            mSubState = mPrevState;
        }

        //---------------------------------------------------------------------
        // Input state
        //---------------------------------------------------------------------

        private void MoveCursor( THInputActions direction )
        {
            // Left and Right only move the caret and then return through the final else. Up and
            // Down replace the line with a history entry. mCommandHistoryIndex is an unwrapped
            // position in [Command_History_Next - 20, Command_History_Next], where the upper end
            // means the line being typed.
            int src_len;
            int rep_len;
            int location;
            string command;


            if (direction == THInputActions.Right)
            {
                rep_len = mInput.Length;
                int desired = ++mInputCursorIndex;
                if (desired > rep_len)
                {
                    // The caret can sit one past the last character, so a value equal to
                    // mInput.Length means "at end".
                    mInputCursorIndex = rep_len;
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                }
            }
            else if (direction == THInputActions.Left)
            {
                int desired = --mInputCursorIndex;
                if (desired < 1)
                {
                    // Stopping at 1 keeps the caret after the '>' prompt.
                    mInputCursorIndex = 1;
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                }
            }

            if (direction == THInputActions.Down)
            {
                int upper = THConsoleWindow.Command_History_Next;
                int desired = ++mCommandHistoryIndex;

                if (desired > upper)
                {
                    mCommandHistoryIndex = upper;
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    return; // Wasn't a valid move. Don't update anything
                }

                // Returning to the history position where the last edit was made restores that
                // unsent edit.
                if (desired == mActiveEditHistoryIndex)
                {
                    command = mActiveEdit; // In case it's empty
                }
                else if (desired == THConsoleWindow.Command_History_Next)
                {
                    command = ">"; // Current line
                }
                else
                {
                    if (desired < 0)
                    {
                        desired += THConsoleWindow.MAX_HISTORY_LENGTH;
                    }

                    // Negative positions are wrapped into the array. For example, with Next 3,
                    // position -1 reads slot 19.
                    command = THConsoleWindow.Command_History[desired];
                }
            }
            else if (direction == THInputActions.Up)
            {
                // The oldest reachable entry is one full buffer behind Command_History_Next.
                int lower = THConsoleWindow.Command_History_Next - THConsoleWindow.MAX_HISTORY_LENGTH;
                int desired = --mCommandHistoryIndex;

                if (desired < lower)
                {
                    mCommandHistoryIndex = lower;
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    return; // Wasn't a valid move. Don't update anything
                }

                if (desired == mActiveEditHistoryIndex)
                {
                    command = mActiveEdit; // In case it's empty
                }
                else
                {
                    if (desired < 0)
                    {
                        desired += THConsoleWindow.MAX_HISTORY_LENGTH;
                    }

                    command = THConsoleWindow.Command_History[desired];
                    // An empty slot means no older command is stored, so the step is undone and
                    // refused.
                    if (command == null)
                    {
                        mCommandHistoryIndex++;
                        THGame.mGame.mAudio.mGenericInvalidSound.Play();
                        return;
                    }
                }
            }
            else
            {
                return; // Not handled. Return without updating
            }

            // Length of the line before it is replaced; used below to tell whether the caret was
            // at the end.
            src_len = mInputText.GetText().Length;

            mInput.Clear();
            mInput.Append(command);
            mInputText.SetText(command);

            rep_len = mInput.Length;
            location = mInputCursorIndex;

            // The caret moves to the end of the new line if it was at the end of the old one or
            // would be past the new end. Otherwise it keeps its position. For example, ">abc" with
            // the caret at 4 becomes ">hello" with the caret at 6.
            if (location > rep_len)
            {
                mInputCursorIndex = rep_len;
            }
            else if (location == src_len)
            {
                mInputCursorIndex = rep_len;
            }
        }

        private bool InputAddChar(char character)
        {
            // Takes the caret index and then advances it. A refused insert restores the old value.
            int index = mInputCursorIndex++;
            int maxIndex = mLineLength-1;
            // The line, including the prompt, may hold at most mLineLength - 1 characters. For
            // example, 39 gives 38 characters, so 37 can be typed.
            if (mInput.Length >= maxIndex) {
                mInputCursorIndex = index;
                return false;
            }
            mInput.Insert(index, character);
            string output = mInput.ToString();
            mInputText.SetText(output);

            // Records the edit against the current history position so MoveCursor can bring it
            // back after browsing.
            mActiveEdit = output;
            mActiveEditHistoryIndex = mCommandHistoryIndex;

            return true;
        }

        private bool InputDeleteChar()
        {
            string output;
            // Acts as backspace: it removes the character just before the caret. For example,
            // ">ab" with the caret at 3 removes 'b', leaving ">a" with the caret at 2.
            int desired = --mInputCursorIndex;
            if (desired < 1)
            {
                mInputCursorIndex = 1;
                return false;
            }

            mInput.Remove(mInputCursorIndex, 1);
            output = mInput.ToString();
            mInputText.SetText( output );

            mActiveEdit = output;
            mActiveEditHistoryIndex = mCommandHistoryIndex;

            return true;
        }

        private CommandResult InputExecute()
        {
            string input = mInput.ToString();
            // The line is reset to the bare prompt before the command runs, and the caret goes
            // back to 1.
            mInput.Clear();
            mInput.Append('>');
            mInputCursorIndex = 1;
            Vector2 position = mInputCursor.GetPosition();
            position.X = CalculateCursorOffset();
            mInputCursor.SetPosition(position);
            mInputText.SetText(">");

            mActiveEdit = ">";

            // The input still contains the '>' prompt, so a length above 1 means something was
            // typed.
            if (input.Length > 1) {
                int recent = THConsoleWindow.Command_History_Next-1;
                if (recent < 0) {
                    recent += THConsoleWindow.Command_History.Length;
                }
                // A command equal to the most recent entry is not stored again. When Next is 0,
                // the most recent entry is the last slot.
                if (input != THConsoleWindow.Command_History[recent]) {
                    THConsoleWindow.Command_History[THConsoleWindow.Command_History_Next++] = input;
                    if (THConsoleWindow.Command_History_Next >= THConsoleWindow.Command_History.Length) {
                        THConsoleWindow.Command_History_Next = 0;
                    }
                }

                int next = THConsoleWindow.Command_History_Next;
                // Both history positions reset to the newest end, so Up starts from the command
                // just run.
                mCommandHistoryIndex = next;
                mActiveEditHistoryIndex = next;
            }

            // Every input, including a bare prompt, is passed to DebugConsole.Execute along with
            // this window.
            return DebugConsole.Execute(input, this);
        }

        //---------------------------------------------------------------------
        // Output state
        //---------------------------------------------------------------------

        /// <returns>True if space was available; false otherwise</returns>
        private bool EnsureOutputSpace(int lines)
        {
            // True if we are within bounds or user asked for no lines
            if (mOutputIndex + lines <= mOutputLines.Count || lines < 1) {
                // No change is needed when the rows fit or when no rows are requested.
                return true;
            }

            List<THTextBlock> lineBuffer = mOutputLines;
            int height = mCharWidth + CONSOLE_LINES_SPACING;
            // Row blocks are reused rather than recreated.
            int offset = lineBuffer.Count - lines;

            // Shift the buffer down
            for (int i = 0; i < offset; ++i)
            {
                // Swapping row i with row i + lines rotates the list left by lines. For example,
                // with five rows and lines = 1, [A,B,C,D,E] becomes [B,C,D,E,A], so the oldest row
                // moves to the bottom for reuse.
                THTextBlock block = lineBuffer[i + lines];
                lineBuffer[i + lines] = lineBuffer[i];
                lineBuffer[i] = block;

                Vector2 pos = new Vector2(KEYBOARD_MARGIN, CONSOLE_LINES_Y + i * height);
                block.SetPosition(pos);
            }

            int lineCount = lineBuffer.Count;
            // Places the rotated-in rows at the bottom of the window. They still hold old text
            // until written.
            for (int i = offset; i < lineCount; i++)
            {
                THTextBlock line = lineBuffer[i];
                Vector2 pos = new Vector2(KEYBOARD_MARGIN, CONSOLE_LINES_Y + i * height);
                line.SetPosition(pos);
            }

            // out of bounds - user requested more space than we could ever provide
            if (lines > lineCount)
            {
                mOutputIndex = 0;
                return false;
            }

            // The free region starts lines rows from the bottom.
            mOutputIndex = lineCount - lines;
            return true;
        }

        public void WriteLine(string line)
        {
            // When every row is full, this scrolls by one so the new line goes on the bottom row.
            this.EnsureOutputSpace(1);
            mOutputLines[mOutputIndex++].SetText( line );
        }

        //---------------------------------------------------------------------
        // RendererWindow Implementation
        //---------------------------------------------------------------------

        public override void Update(float elapsedFrames)
        {
            // The caret's screen position is worked out here every frame, so the edit methods only
            // have to change mInputCursorIndex.
            Vector2 tmp = mInputCursor.GetPosition();
            tmp.X = CalculateCursorOffset();
            mInputCursor.SetPosition(tmp);

            // The caret blinks on a 60-frame cycle: it is hidden once the count passes 30 and
            // shown again after 60, when the count wraps. For example, at 31 it is hidden, and at
            // 61 it is shown with the count reset to 1.
            mInputCursorBlinkFrames += elapsedFrames;
            if (mInputCursorBlinkFrames > THConsoleWindow.CURSOR_FRAMES_PER_BLINK)
            {
                mInputCursorBlinkFrames -= THConsoleWindow.CURSOR_FRAMES_PER_BLINK;
                mInputCursor.SetVisible(true);
            }
            else if (mInputCursorBlinkFrames > THConsoleWindow.CURSOR_FRAMES_PER_BLINK/2)
            {
                mInputCursor.SetVisible(false);
            }

            base.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!mVisible) return;

            base.Draw(spriteBatch);

            // Darken the areas that don't currently have focus
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                THGame.mGraphics.GetUIBlendState(),
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone
            );

            // Outside the Cursor state, a translucent black block dims the prompt cell at the
            // start of the input line.
            if (mSubState != THConsoleSubState.Cursor)
            {
                RectangleF rect = mInputText.GetBounds();
                rect.Width = mCharWidth - 1;
                // Component bounds are relative to the window, so they are offset by the window
                // position before drawing.
                rect.Offset( GetPosition() );
                spriteBatch.Draw(
                    THGame.mGraphics.GetBlankTexture(),
                    (Rectangle)rect,
                    new Color(0, 0, 0, 92)
                );
            }

            // The keyboard frame is dimmed whenever the grid does not have focus.
            if (mSubState != THConsoleSubState.VirtualKeyboard)
            {
                RectangleF rect = mKeyboardFrame.GetBounds();
                rect.Offset( GetPosition() );
                spriteBatch.Draw(
                    THGame.mGraphics.GetBlankTexture(),
                    (Rectangle)rect,
                    new Color(0, 0, 0, 92)
                );
            }

            spriteBatch.End();
        }

        #endregion

        #region Utilities

        static THConsoleWindow ()
        {
            // Registered once for the whole type. The handler reads Active_Console when each
            // character arrives, so only the console in the typing state gets characters, and any
            // character arriving when none is set is dropped.
            TextInputEXT.TextInput += new Action<char>(c =>
            {
                THConsoleWindow active = THConsoleWindow.Active_Console;
                if (active == null) {
                    return;
                }
                active.PhysicalKeyboardInput( c );
            });
        }

        private static string[] SplitCharacters(string text)
        {
            string[] result = new string[text.Length];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = text[i].ToString();
            }
            return result;
        }

        #endregion

        #region Members

        private readonly THInventoryScreenState mParentState;
        private THCursorGroup mKeyboardCursor;
        private THTextBlock mInputText;
        private THTextBlock mInputCursor;
        private StringBuilder mInput;
        /// <summary>
        /// Starts at 1, just after the prompt, and never goes below it.
        /// </summary>
        private int mInputCursorIndex = 1; // Character index of the input cursor
        /// <summary>
        /// Both history positions take the value of Command_History_Next at construction, so a new
        /// window starts at the newest end.
        /// </summary>
        private int mCommandHistoryIndex = THConsoleWindow.Command_History_Next;
        /// <summary>
        /// Holds the last unsent edit, so browsing history and coming back does not lose it.
        /// </summary>
        private string mActiveEdit = ">";
        private int mActiveEditHistoryIndex = THConsoleWindow.Command_History_Next;

        private readonly List<THTextBlock> mCharacterBlocks = new List<THTextBlock>();
        private readonly List<THTextBlock> mOutputLines = new List<THTextBlock>();
        private string[] mKeyboard;
        /// <summary>
        /// Column (X) and row (Y) of the grid cursor.
        /// </summary>
        private Point mKeyboardCursorPos = Point.Zero;
        private THWindowFrame mKeyboardFrame;
        private readonly int mCharWidth = 8;
        private readonly int mLineLength = 156;
        private float mInputCursorBlinkFrames;
        /// <summary>
        /// Index of the next empty row in mOutputLines.
        /// </summary>
        private int mOutputIndex;

        private THConsoleSubState mSubState = THConsoleSubState.Cursor;
        /// <summary>
        /// State to return to after Execute.
        /// </summary>
        private THConsoleSubState mPrevState = THConsoleSubState.VirtualKeyboard;

        private const int MAX_HISTORY_LENGTH = 20;
        /// <summary>
        /// Static, so history is shared by every console window and kept after a window closes.
        /// </summary>
        private static readonly string[] Command_History = new string[MAX_HISTORY_LENGTH];
        private static int Command_History_Next = 0;
        private static THConsoleWindow Active_Console = null;

        #endregion
    }
}
