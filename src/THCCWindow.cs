/*
 * Runs an in-game command console window made of output rows, one editable input line and a 13×3
 * on-screen keyboard. Input comes from two sources. The owner calls GetInput each frame, which
 * returns true when the window should close. Typed text arrives through a static TextInputEXT
 * handler that forwards it to the console registered in Active_Console. mSubState decides whether
 * the arrows move the caret and browse history, drive the on-screen keyboard, or go with physical
 * typing. Typed edits go through InputAddChar and InputDeleteChar, and executing goes through
 * InputExecute, which stores the line in a history ring shared by all instances. Initialize must
 * run after construction and before Update, GetInput or WriteLine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelveRex
{
	internal class THCCWindow : THWindow
	{
		#region Static

		private const int FRAME_WIDTH = 4;
		private const int HEADER_HEIGHT = 18;
		/// <summary>
		/// Output rows start at (CONSOLE_LINES_X, CONSOLE_LINES_Y) and stop CONSOLE_LINES_MARGIN
		/// pixels above the input line; see Initialize.
		/// </summary>
		private const int CONSOLE_LINES_MARGIN = 4;
		private const int CONSOLE_LINES_SPACING = 1;
		private const int CONSOLE_LINES_X = 8;
		private const int CONSOLE_LINES_Y = 26;
		private const int KEYBOARD_MARGIN = 8;
		private const int KEYBOARD_FRAME_WIDTH = 232;
		private const int KEYBOARD_FRAME_HEIGHT = 64;
		private const int KEYBOARD_PADDING = 8;
		private const int KEYBOARD_DIGIT_SEPARATION = 8;
		/// <summary>
		/// The on-screen keyboard is a row-major grid: a key's index in mKeyboard is row *
		/// KEYBOARD_COLS + col, which is also its stop index in mKeyboardCursor.
		/// </summary>
		private const int KEYBOARD_ROWS = 3;
		private const int KEYBOARD_COLS = 13;
		/// <summary>
		/// Underscore stands for the space key on the on-screen keyboard; GetCharacterAtIndex turns
		/// it back into ' '.
		/// </summary>
		private const char SPACE_REPLACEMENT = '_';

		/// <summary>
		/// 39 one-character keys, exactly 3 rows of 13: letters and '-', '_', '.' in columns 0-9,
		/// digits in columns 10-12, and '0' at row 2, column 9.
		/// </summary>
		private static readonly String[] Layout_QWERTY = SplitCharacters("QWERTYUIOP789ASDFGHJKL-456_ZXCVBNM.0123");

		private static readonly Color SPACE_COLOR = new Color(0xFF, 0x8F, 0xD2);
		private static readonly Color NUMBER_COLOR = new Color(0xC9, 0x6B, 0xFF);
		private static readonly Color LETTER_COLOR = new Color(0xFF, 0x4C, 0xB8);
		private static readonly Color CODES_COLOR = new Color(0xE1, 0xA3, 0xFF);

		private const int MAX_HISTORY_LENGTH = 20;
		/// <summary>
		/// Ring buffer of executed commands, static so it outlives one console instance.
		/// Command_History_Next is the slot for the next new command and wraps from 19 to 0.
		/// Browsing uses a logical index from Command_History_Next - 20 (oldest) to
		/// Command_History_Next (the fresh line), and negative values map to slots by adding the
		/// array length.
		/// </summary>
		private static readonly String[] Command_History = new String[MAX_HISTORY_LENGTH];
		private static int Command_History_Next = 0;

		/// <summary>
		/// EnterCursor lasts one GetInput call, which turns it into Cursor and reads no buttons.
		/// Close makes GetInput return true. Execute runs UpdateExecute, which then moves on to
		/// Close or back to mPrevState.
		/// </summary>
		private enum THConsoleSubState
		{
			EnterCursor,
			Cursor,
			VirtualKeyboard,
			PhysicalKeyboard,
			Close,
			Execute,
		}
		/// <summary>
		/// The one console that receives typed characters; it is set only on entering
		/// PhysicalKeyboard and cleared on leaving it.
		/// </summary>
		private static THCCWindow Active_Console = null;

		/// <summary>
		/// Subscribes once per process, not per window, so text events reach a console only through
		/// Active_Console; with none active, the events are dropped.
		/// </summary>
		static THCCWindow()
		{
			TextInputEXT.TextInput += input =>
			{
				Active_Console?.PhysicalKeyboardInput(input);
			};
		}

		#endregion

		/// <summary>
		/// Key labels in layout order, added as stops of mKeyboardCursor in the same order so that
		/// the stop index equals the key index.
		/// </summary>
		private readonly List<THTextBlock> mCharacterBlocks = new List<THTextBlock>();
		private readonly List<THTextBlock> mOutputLines = new List<THTextBlock>();
		private THCursorGroup mKeyboardCursor;

		private readonly THInventoryScreenState mParentState;

		/// <summary>
		/// Pixel width of one console-font character, replaced in the constructor; caret and
		/// line-length maths multiply by it, and output rows use it plus 1 px as their spacing.
		/// </summary>
		private int mCharWidth = 8;
		/// <summary>
		/// Number of characters that fit across the window; the input line holds at most
		/// mLineLength - 1 of them, prompt included.
		/// </summary>
		private int mLineLength = 156;

		private THConsoleSubState mSubState = THConsoleSubState.Cursor;
		/// <summary>
		/// State to return to when an execute fails; UpdateExecute also checks it to see whether
		/// physical typing must be shut down.
		/// </summary>
		private THConsoleSubState mPrevState = THConsoleSubState.VirtualKeyboard;

		private THTextBlock mInputText;
		private THTextBlock mInputCursor;
		private Point mKeyboardCursorPos = Point.Zero;
		/// <summary>
		/// Editable text; index 0 always holds the '&gt;' prompt, because history entries and saved
		/// edits also begin with it.
		/// </summary>
		private StringBuilder mInput;
		/// <summary>
		/// Insertion point in mInput, kept between 1 (just after the prompt) and mInput.Length.
		/// </summary>
		private int mInputCursorIndex = 1;
		/// <summary>
		/// Logical history position being shown; starts at the fresh line, with
		/// Command_History_Next as read when this instance is created.
		/// </summary>
		private int mCommandHistoryIndex = Command_History_Next;
		/// <summary>
		/// Latest typed text and the history position it was typed at, so that browsing away with
		/// Up/Down and coming back restores the edit instead of the stored command.
		/// </summary>
		private String mActiveEdit = ">";
		private int mActiveEditHistoryIndex = Command_History_Next;

		private String[] mKeyboard;
		private THWindowFrame mKeyboardFrame;
		private float mInputCursorBlinkFrames = 0.0f;

		/// <summary>
		/// Index of the next output row WriteLine fills; it equals mOutputLines.Count when the pane
		/// is full.
		/// </summary>
		private int mOutputIndex = 0;

		/// <summary>
		/// Example: a 328-px-wide window with an 8-px font gives mLineLength (328 - 8) / 8 = 40,
		/// and the keyboard frame goes at x = (328 - 232) / 2 = 48, KEYBOARD_MARGIN px above the
		/// bottom edge.
		/// </summary>
		public THCCWindow(THInventoryScreenState parent, ContentManager content, String frameSet, RectangleF bounds, Boolean startOpen) : base(content, frameSet, bounds, startOpen)
		{
			mParentState = parent;

			mCharWidth = THGame.mGame.GetConsoleFont().GetCharWidth();
			mLineLength = (int)(bounds.Width - 8) / mCharWidth;
			mInput = new StringBuilder(mLineLength);
			// The prompt is part of the buffer, which is why mInputCursorIndex starts at 1.
			mInput.Append('>');

			// override opening speed
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2.0f);

			mKeyboardCursor = new THCursorGroup(this);
			mKeyboardCursor.SetEnableDisableSelections(false);

			mKeyboard = Layout_QWERTY;
			float keyboardX = (bounds.Width - KEYBOARD_FRAME_WIDTH) / 2;
			float keyboardY = bounds.Height - KEYBOARD_FRAME_HEIGHT - KEYBOARD_MARGIN;

			mKeyboardFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", (Rectangle)new RectangleF(keyboardX, keyboardY, KEYBOARD_FRAME_WIDTH, KEYBOARD_FRAME_HEIGHT), true);
			AddComponent(mKeyboardFrame);
		}

		/// <summary>
		/// Creates the input, caret and output text blocks that later calls dereference, and pauses
		/// gameplay while the console is up.
		/// </summary>
		internal void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);

			mKeyboardCursor.Initialize("WeaponSelectCursor");
			// Offsets the cursor sprite half a character right and one line plus 3 px down, so it
			// sits under the highlighted key.
			mKeyboardCursor.GetCursor().SetSpriteOffset(new Vector2(THGame.mGame.GetConsoleFont().GetCharWidth() / 2, THGame.mGame.GetConsoleFont().GetLineHeight() + 3));

			float keyboardLeft = mCharWidth * 0.5f;
			Vector2 keyboardOffset = mKeyboardFrame.GetPosition();
			float keyboardX = (keyboardOffset.X + KEYBOARD_MARGIN) + keyboardLeft;
			float keyboardY = (keyboardOffset.Y + KEYBOARD_MARGIN) + keyboardLeft;
			// Keys sit on a 16-px grid; columns 10-12 get an extra KEYBOARD_DIGIT_SEPARATION px
			// that splits the digit pad from the letters.
			for (int i = 0; i < mKeyboard.Length; i++)
			{
				int row = i / KEYBOARD_COLS;
				int col = i % KEYBOARD_COLS;

				Vector2 position = new Vector2(keyboardX + (col * 16), keyboardY + (row * 16));
				if (col > 9)
				{
					position.X += KEYBOARD_DIGIT_SEPARATION;
				}
				String character = mKeyboard[i].ToString();
				THTextBlock block = new THTextBlock(THGame.mGame.GetConsoleFont(), character, position, 16, false);
				if (col > 9 || (col == 9 && row == 2))
				{
					block.SetColor(NUMBER_COLOR);
				}
				else
				{
					block.SetColor(LETTER_COLOR);
				}
				mCharacterBlocks.Add(block);

				mKeyboardCursor.AddStop(block);
			}

			// The input line sits one character width above the keyboard frame, and the caret
			// starts at the x that CalculateCursorOffset gives for index 1.
			Vector2 inputPosition = new Vector2(8, keyboardOffset.Y - mCharWidth);
			mInputText = new THTextBlock(THGame.mGame.GetConsoleFont(), ">", inputPosition, mCharWidth * (mLineLength - 1), false);
			AddComponent(mInputText);
			inputPosition.X = CalculateCursorOffset();
			mInputCursor = new THTextBlock(THGame.mGame.GetConsoleFont(), "|", inputPosition, mCharWidth, false);
			AddComponent(mInputCursor);

			// Rows are mCharWidth + 1 px apart and fill the space down to CONSOLE_LINES_MARGIN
			// above the input line; e.g. input at y=150 with 8-px characters gives (150 - 4 - 26)
			// / 9 = 13 rows.
			int lineMargin = mCharWidth + 1;
			int lineCount = (int)((inputPosition.Y - CONSOLE_LINES_MARGIN - CONSOLE_LINES_Y) / lineMargin);
			for (int i = 0; i < lineCount; i++)
			{
				Vector2 position = new Vector2(CONSOLE_LINES_X, CONSOLE_LINES_Y + (i * lineMargin));
				THTextBlock text = new THTextBlock(THGame.mGame.GetConsoleFont(), "", position, mCharWidth * mLineLength, false);
				mOutputLines.Add(text);
				AddComponent(text);
			}

			// Copies the newest lines of DebugConsole's ring buffer, oldest first. History_Next is
			// the next write slot, so logical indices from History_Next - Length to History_Next -
			// 1 cover every slot, and negative ones wrap. Example: Length 50, Next 10, 20 rows:
			// iLine starts at -40, moves up by 30 to -10, and reads slots 40..49 and then 0..9.
			String[] prevLines = DebugConsole.History;
			int prevLineNext = DebugConsole.History_Next;
			int iLine = prevLineNext - prevLines.Length;
			if (prevLines.Length > lineCount)
			{
				iLine += prevLines.Length - lineCount;
			}
			int iOut = 0;
			for (; iLine < prevLineNext; iLine++)
			{
				int iLineInRange = iLine + (iLine < 0 ? prevLines.Length : 0);
				String logLine = prevLines[iLineInRange];
				// Unwritten slots are null and are skipped, so iOut counts only real lines and
				// never exceeds the row count.
				if (logLine != null)
				{
					mOutputLines[iOut++].SetText(logLine);
				}
			}
			mOutputIndex = iOut;

			EnterCursorState();
		}

		/// <summary>
		/// Maps the grid position to a key index. A position past the last key snaps to that key
		/// and pulls X back to its column. With the full 39-key layout every position is valid,
		/// e.g. (Y=2, X=12) gives 2*13+12 = 38.
		/// </summary>
		private int CursorPosToCharacterIndex()
		{
			int key = (mKeyboardCursorPos.Y * KEYBOARD_COLS) + mKeyboardCursorPos.X;
			if (key > mKeyboard.Length - 1)
			{
				mKeyboardCursorPos.X = (mKeyboard.Length - 1) % KEYBOARD_COLS;
				key = mKeyboard.Length - 1;
			}
			return key;
		}

		/// <summary>
		/// Letters are lowercased by adding 32 ('Q', 81, becomes 'q', 113), and '_' becomes a
		/// space; digits and punctuation pass through unchanged.
		/// </summary>
		private char GetCharacterAtIndex(int key)
		{
			char next = mKeyboard[key][0];
			if (next >= 'A' && next <= 'Z')
			{
				next = (char)(next + 32);
			}
			else if (next == SPACE_REPLACEMENT)
			{
				next = ' ';
			}
			return next;
		}

		/// <summary>
		/// Places the '|' block half a character left of the insertion column; with 8-px
		/// characters, index 1 gives 8 + 8*0.5 = 12.
		/// </summary>
		private float CalculateCursorOffset()
		{
			return KEYBOARD_MARGIN + (mCharWidth * (mInputCursorIndex - 0.5f));
		}

		private void EnterVirtualKeyboardState()
		{
			mSubState = THConsoleSubState.VirtualKeyboard;
			mKeyboardCursor.GetCursor().SetVisible(true);
		}

		private void EnterCursorState()
		{
			mSubState = THConsoleSubState.EnterCursor;
			mKeyboardCursor.GetCursor().SetVisible(false);
		}

		/// <summary>
		/// The parent state stops reading keys through HijackInput, TextInputEXT starts delivering
		/// characters, and this window becomes the target of the static handler.
		/// </summary>
		private void EnterPhysicalKeyboardState()
		{
			mSubState = THConsoleSubState.PhysicalKeyboard;
			mKeyboardCursor.GetCursor().SetVisible(false);
			mParentState.HijackInput(true);
			TextInputEXT.StartTextInput();
			Active_Console = this;
		}

		/// <summary>
		/// Undoes EnterPhysicalKeyboardState; every exit from PhysicalKeyboard (Tab, Escape, a
		/// successful execute) calls it, otherwise the parent stays hijacked and text input stays
		/// on.
		/// </summary>
		private void LeavePhysicalKeyboardState()
		{
			Active_Console = null;
			TextInputEXT.StopTextInput();
			mParentState.HijackInput(false);
		}

		/// <summary>
		/// The guard keeps mPrevState from becoming Execute if a second execute request arrives
		/// before UpdateExecute runs; without it, a failed execute would fall back into Execute.
		/// </summary>
		private void EnterExecuteState()
		{
			if (mSubState == THConsoleSubState.Execute) return;

			mPrevState = mSubState;
			mSubState = THConsoleSubState.Execute;
		}

		/// <summary>
		/// Runs from the TextInputEXT event, outside GetInput, so it only edits text or changes
		/// state; characters that arrive in any other state are ignored.
		/// </summary>
		private void PhysicalKeyboardInput(char input)
		{
			if (mSubState != THConsoleSubState.PhysicalKeyboard) return;

			switch (input)
			{
				// These control codes are swallowed so they never get inserted as text.
				case (char)0x02:    // Ctrl + B
				case (char)0x03:    // Ctrl + C
				case (char)0x16:    // Ctrl + V
				case (char)0x7F:    // Ctrl + BACKSPACE
					break;
				case (char)0x09:    // TAB: exit
					LeavePhysicalKeyboardState();
					EnterCursorState();
					THGame.mGame.mAudio.mGenericSelectSound.Play();
					break;
				case (char)0x0D:    // ENTER: execute
					EnterExecuteState();
					break;
				case (char)0x08:    // BACKSPACE: delete character
					if (!InputDeleteChar()) THGame.mGame.mAudio.mGenericInvalidSound.Play();
					break;
				default:            // TEXT INPUT
					if (!InputAddChar(input)) THGame.mGame.mAudio.mGenericInvalidSound.Play();
					break;
			}
		}

		#region Input handling

		/// <summary>
		/// A true result asks the owner to close the console: always in Close, and in Cursor on
		/// Cancel or Map. In VirtualKeyboard only Map closes, while Cancel steps back to Cursor.
		/// </summary>
		public bool GetInput(float elapsedFrames)
		{
			switch (mSubState)
			{
				case THConsoleSubState.Close:
					return true;
				case THConsoleSubState.Execute:
					UpdateExecute(elapsedFrames);
					break;
				case THConsoleSubState.EnterCursor:
					mSubState = THConsoleSubState.Cursor;
					return false;
				// The checks form a priority chain, so one button is handled per frame, on top of
				// any arrow already applied by UpdateInputCursor.
				case THConsoleSubState.Cursor:
					UpdateInputCursor(elapsedFrames);
					if (THGame.mGame.mInput.KeyDepressed(Keys.Tab))
					{
						EnterPhysicalKeyboardState();
						THGame.mGame.mAudio.mGenericSelectSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						EnterVirtualKeyboardState();
						THGame.mGame.mAudio.mGenericSelectSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
					{
						if (InputDeleteChar()) THGame.mGame.mAudio.mGenericBackSound.Play();
						else THGame.mGame.mAudio.mGenericInvalidSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
					{
						EnterExecuteState();
					}
					else if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
					{
						return true;
					}
					break;
				case THConsoleSubState.VirtualKeyboard:
					// The highlighted key is computed after the grid cursor moves, so a Jump
					// pressed in the same frame as a direction types the newly highlighted key.
					char nextChar = UpdateVirtualKeyboard(elapsedFrames);
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						if (InputAddChar(nextChar)) THGame.mGame.mAudio.mEnterTextSound.Play();
						else THGame.mGame.mAudio.mGenericInvalidSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
					{
						if (InputDeleteChar()) THGame.mGame.mAudio.mGenericBackSound.Play();
						else THGame.mGame.mAudio.mGenericInvalidSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
					{
						EnterExecuteState();
					}
					else if (THGame.mGame.mInput.CancelDepressed())
					{
						EnterCursorState();
						THGame.mGame.mAudio.mGenericSelectSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
					{
						return true;
					}
					break;
				// Typed characters, Enter, Tab and Backspace arrive through PhysicalKeyboardInput;
				// only Escape and the arrow keys are polled here.
				case THConsoleSubState.PhysicalKeyboard:
					UpdatePhysicalKeyboard(elapsedFrames);
					break;
			}
			return false;
		}

		/// <summary>
		/// Right/Left move the caret and Up/Down browse history; only the first pressed direction
		/// in this order is applied.
		/// </summary>
		private void UpdateInputCursor(float elapsedFrames)
		{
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

		/// <summary>
		/// Horizontal and vertical moves are checked separately, so both axes can change in one
		/// frame. Columns wrap 12→0 and 0→12; rows wrap 2→0 through the modulo and 0→2 on Up.
		/// </summary>
		private char UpdateVirtualKeyboard(float elapsedFrames)
		{
			mKeyboardCursor.Update(elapsedFrames);

			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
			{
				mKeyboardCursorPos.X += 1;
				if (mKeyboardCursorPos.X >= KEYBOARD_COLS)
				{
					mKeyboardCursorPos.X = 0;
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
			{
				mKeyboardCursorPos.X -= 1;
				if (mKeyboardCursorPos.X < 0)
				{
					mKeyboardCursorPos.X = KEYBOARD_COLS - 1;
				}
			}

			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
			{
				mKeyboardCursorPos.Y += 1;
				if (mKeyboardCursorPos.Y < 0)
				{
					mKeyboardCursorPos.Y = KEYBOARD_ROWS - 1;
				}
				mKeyboardCursorPos.Y = mKeyboardCursorPos.Y % KEYBOARD_ROWS;
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
			{
				mKeyboardCursorPos.Y -= 1;
				if (mKeyboardCursorPos.Y < 0)
				{
					mKeyboardCursorPos.Y = KEYBOARD_ROWS - 1;
				}
			}

			int key = CursorPosToCharacterIndex();
			if (key != mKeyboardCursor.GetCurrentIndex())
			{
				mKeyboardCursor.SetCursorAtStop(key, false);
			}

			// Returns the highlighted key's character every frame; the caller decides whether to
			// insert it.
			return GetCharacterAtIndex(key);
		}

		private void UpdatePhysicalKeyboard(float elapsedFrames)
		{
			if (THGame.mGame.mInput.KeyDepressed(Keys.Escape))
			{
				LeavePhysicalKeyboardState();
				EnterCursorState();
				THGame.mGame.mAudio.mGenericSelectSound.Play();
				return;
			}

			if (THGame.mGame.mInput.KeyDepressed(Keys.Up))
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

		/// <summary>
		/// InputExecute decides the outcome. Success leads to Close, after physical typing is shut
		/// down if the execute came from it; failure restores the previous state.
		/// </summary>
		private void UpdateExecute(float elapsedFrames)
		{
			if (InputExecute())
			{
				if (mPrevState == THConsoleSubState.PhysicalKeyboard) LeavePhysicalKeyboardState();
				THGame.mGame.mAudio.mGenericConfirmSound.Play();
				mSubState = THConsoleSubState.Close;
			}
			else
			{
				THGame.mGame.mAudio.mGenericInvalidSound.Play();
				mSubState = mPrevState;
			}
		}

		/// <summary>
		/// Right/Left clamp the caret to 1..mInput.Length and then return at the final else.
		/// Up/Down replace the whole input with a history entry, the saved edit, or a bare prompt.
		/// </summary>
		private void MoveCursor(THInputActions direction)
		{
			if (direction == THInputActions.Right)
			{
				int max = mInput.Length;
				if (++mInputCursorIndex > max)
				{
					mInputCursorIndex = max;
					THGame.mGame.mAudio.mGenericInvalidSound.Play();
				}
			}
			else if (direction == THInputActions.Left)
			{
				if (--mInputCursorIndex < 1)
				{
					mInputCursorIndex = 1;
					THGame.mGame.mAudio.mGenericInvalidSound.Play();
				}
			}

			String input;
			if (direction == THInputActions.Down)
			{
				// Down moves toward newer entries; going past Command_History_Next, the fresh
				// line, is refused.
				int newestHistory = Command_History_Next;
				int nextHistory = ++mCommandHistoryIndex;
				if (nextHistory > newestHistory)
				{
					mCommandHistoryIndex = newestHistory;
					THGame.mGame.mAudio.mGenericInvalidSound.Play();
					return;
				}
				else if (nextHistory == mActiveEditHistoryIndex)
				{
					input = mActiveEdit;
				}
				else if (nextHistory == Command_History_Next)
				{
					input = ">";
				}
				else
				{
					int index = nextHistory;
					if (index < 0)
					{
						index += Command_History.Length;
					}
					input = Command_History[index];
				}
			}
			else if (direction == THInputActions.Up)
			{
				// Up moves at most MAX_HISTORY_LENGTH back, and a null slot stops it by undoing
				// the decrement. Example: Next 5 with 5 stored: index 0 reads slot 0, while index
				// -1 maps to slot 19, which is null, so the index stays at 0.
				int oldestHistory = Command_History_Next - MAX_HISTORY_LENGTH;
				int nextHistory = --mCommandHistoryIndex;
				if (nextHistory < oldestHistory)
				{
					mCommandHistoryIndex = oldestHistory;
					THGame.mGame.mAudio.mGenericInvalidSound.Play();
					return;
				}
				else if (nextHistory == mActiveEditHistoryIndex)
				{
					input = mActiveEdit;
				}
				else
				{
					int index = nextHistory;
					if (index < 0)
					{
						index += Command_History.Length;
					}
					input = Command_History[index];
					if (input == null)
					{
						++mCommandHistoryIndex;
						THGame.mGame.mAudio.mGenericInvalidSound.Play();
						return;
					}
				}
			}
			else
			{
				return;
			}

			// Read before SetText, so the old length can tell whether the caret was at the end.
			int prevLength = mInputText.GetText().Length;
			mInput.Clear();
			mInput.Append(input);
			mInputText.SetText(input);
			int nextLength = mInput.Length;

			// A caret at the end of the old text follows to the end of the new one: caret 4 on
			// '>abc' becoming '>abcdef' moves to 7, while caret 2 stays at 2.
			int prevIndex = mInputCursorIndex;
			if (prevIndex > nextLength)
			{
				mInputCursorIndex = nextLength;
			}
			else if (prevIndex == prevLength)
			{
				mInputCursorIndex = nextLength;
			}
		}

		private bool InputAddChar(char character)
		{
			// When the insert is refused, the post-increment is taken back, so a full line leaves
			// the cursor where it was. The limit checked is the input length, mLineLength - 1.
			int prevCursorIndex = mInputCursorIndex++;
			int max = (mLineLength - 1);
			if (mInput.Length >= max)
			{
				mInputCursorIndex = prevCursorIndex;
				return false;
			}

			mInput.Insert(prevCursorIndex, character);
			String nextInput = mInput.ToString();
			mInputText.SetText(nextInput);
			mActiveEdit = nextInput;
			mActiveEditHistoryIndex = mCommandHistoryIndex;
			return true;
		}

		/// <summary>
		/// Deletes the character left of the caret. Example: '&gt;ab' with caret 3 becomes '&gt;a'
		/// with caret 2. At caret 1 only the prompt is to the left, so the call fails and the caret
		/// stays at 1.
		/// </summary>
		private bool InputDeleteChar()
		{
			int min = 1;
			if (--mInputCursorIndex < min)
			{
				mInputCursorIndex = min;
				return false;
			}

			mInput.Remove(mInputCursorIndex, 1);
			String nextInput = mInput.ToString();
			mInputText.SetText(nextInput);
			mActiveEdit = nextInput;
			mActiveEditHistoryIndex = mCommandHistoryIndex;
			return true;
		}
		/// <summary>
		/// Resets the input to the prompt, then stores the old text unless it is just '&gt;' or
		/// equals the newest stored command; once 20 are stored, the oldest slot is overwritten.
		/// Returns true in every case.
		/// </summary>
		private bool InputExecute()
		{
			String text = mInput.ToString();

			mInput.Clear();
			mInput.Append('>');
			mInputCursorIndex = 1;
			Vector2 position = mInputCursor.GetPosition();
			position.X = CalculateCursorOffset();
			mInputCursor.SetPosition(position);

			mInputText.SetText(">");
			mActiveEdit = ">";

			if (text.Length > 1)
			{ // write into history cache
				// The newest stored entry is the slot before Command_History_Next, wrapping to 19
				// when Next is 0.
				int prevHistoryIndex = Command_History_Next - 1;
				if (prevHistoryIndex < 0)
				{
					prevHistoryIndex += Command_History.Length;
				}
				if (text != Command_History[prevHistoryIndex])
				{ // new entry
					Command_History[Command_History_Next++] = text;
					if (Command_History_Next >= Command_History.Length)
					{
						Command_History_Next = 0;
					}
				}

				// reset history indices to most recent
				int newestHistory = Command_History_Next;
				mCommandHistoryIndex = newestHistory;
				mActiveEditHistoryIndex = newestHistory;
			}

			return true;
		}

		#endregion

		private bool EnsureOutputSpace(int lines)
		{
			if (mOutputIndex + lines <= mOutputLines.Count || lines < 1) return true;

			List<THTextBlock> output = mOutputLines;
			int lineMargin = mCharWidth + 1;
			int shuffled = output.Count - lines;
			for (int i = 0; i < shuffled; i++)
			{
				THTextBlock textBlock = output[i + lines];
				output[i + lines] = output[i];
				output[i] = textBlock;

				Vector2 position = new Vector2(CONSOLE_LINES_X, CONSOLE_LINES_Y + (i * lineMargin));
				textBlock.SetPosition(position);
			}

			int count = output.Count;
			for (int i = shuffled; i < count; i++)
			{
				THTextBlock textBlock = output[i];
				Vector2 position = new Vector2(CONSOLE_LINES_X, CONSOLE_LINES_Y + (i * lineMargin));
				textBlock.SetPosition(position);
			}

			if (lines > count)
			{
				mOutputIndex = 0;
				return false;
			}
			mOutputIndex = count - lines;
			return true;
		}

		public void WriteLine(String line)
		{
			EnsureOutputSpace(1);
			mOutputLines[mOutputIndex++].SetText(line);
		}

		/// <summary>
		/// The caret's x is recomputed each frame from mInputCursorIndex, so the edit methods only
		/// change the index. The caret shows for the first 30 frames of each 60-frame cycle.
		/// </summary>
		public override void Update(float elapsedFrames)
		{
			Vector2 position = mInputCursor.GetPosition();
			position.X = CalculateCursorOffset();
			mInputCursor.SetPosition(position);

			mInputCursorBlinkFrames += elapsedFrames;
			if (mInputCursorBlinkFrames > 60)
			{
				mInputCursorBlinkFrames -= 60;
				mInputCursor.SetVisible(true);
			}
			else if (mInputCursorBlinkFrames > 30)
			{
				mInputCursor.SetVisible(false);
			}

			base.Update(elapsedFrames);
		}

		/// <summary>
		/// Dims unused parts with translucent black: a one-character box over the prompt outside
		/// Cursor state, and the keyboard frame outside VirtualKeyboard. Bounds are shifted by
		/// GetPosition() first.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!mVisible) return;

			base.Draw(spriteBatch);

			spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			if (mSubState != THConsoleSubState.Cursor)
			{
				RectangleF bounds = mInputText.GetBounds();
				bounds.Width = mCharWidth - 1;
				bounds.Offset(GetPosition());
				spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), (Rectangle)bounds, new Color(0, 0, 0, 0x5C));
			}
			if (mSubState != THConsoleSubState.VirtualKeyboard)
			{
				RectangleF bounds = mKeyboardFrame.GetBounds();
				bounds.Offset(GetPosition());
				spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), (Rectangle)bounds, new Color(0, 0, 0, 0x5C));
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Turns each character of the text into a one-character string, in order.
		/// </summary>
		private static String[] SplitCharacters(String text)
		{
			String[] characters = new String[text.Length];
			for (int i = 0; i < characters.Length; i++)
			{
				characters[i] = text[i].ToString();
			}
			return characters;
		}
	}
}
