/*
 * Lets the player choose one of five saved password slots, then activate, deactivate, edit or
 * clear it through a popup options menu, or type a 12-character code by picking from a
 * 36-character grid. GetInput is a state machine over THPasswordSubState, and the Enter and Leave
 * methods change cursor visibility and set mSubState. Initialize must run after construction and
 * before GetInput or Draw, because it builds the text blocks and cursor stops those methods use
 * (mEndText, for instance, is null until then). GetInput returns true when input should leave the
 * window: cancel or Map in the slot list, or activating a password the manager reports as
 * instantaneous. A code beginning with "AXIO", in any letter case, asks for confirmation before
 * activation while the save's mCheatsUsed flag is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THPasswordWindow : THWindow	{

		/// <summary>
		/// Input modes handled by GetInput; DISABLE_TROPHIES is the only one entered from two
		/// others and it returns to whichever one mPreviousSubState holds.
		/// </summary>
		private enum THPasswordSubState
		{
			SELECT_ENTRY,
			SELECT_OPTION,
			DISABLE_TROPHIES,
			EDIT_TEXT,
			END_EXIT_SELECT
		}
		
		const int PASSWORD_ROWS = 5;
		const int PASSWORD_COLS = 8;

		const int CHAR_WIDTH = 8;
		const int CHAR_SPACING = (CHAR_WIDTH);
		
		const int FRAME_BORDER = (8);
		
		const int CODE_LIST_X = (4*8);
		const int CODE_LIST_Y	= (8*11);

		const int CODE_LIST_WIDTH = (CHAR_WIDTH*13);
		const int CODE_LIST_HEIGHT = (9*8);

		const int PASSWORD_FRAME_X = (8*20);
		const int PASSWORD_FRAME_Y = (7*8);

		/// <summary>
		/// Left edge of the first of the 13 entry cells: 160 + 8 + 3*8 = 192.
		/// </summary>
		const int PASSWORD_TEXT_X = (PASSWORD_FRAME_X+FRAME_BORDER+3*CHAR_SPACING);
		const int PASSWORD_TEXT_Y = (9*8);
		
		/// <summary>
		/// Left edge of the character grid: 160 + 8 + 2*8 = 184; grid cells are 16 pixels apart.
		/// </summary>
		const int PASSWORD_CHARS_X = (PASSWORD_FRAME_X+FRAME_BORDER+2*CHAR_SPACING);
		const int PASSWORD_CHARS_Y = (13*8);

		const int PASSWORD_FRAME_WIDTH = (21*CHAR_SPACING);
		const int PASSWORD_FRAME_HEIGHT = (19*8);
		
		/// <summary>
		/// Right edge that the End label is aligned to: 160 + 168 - 16 = 312.
		/// </summary>
		const int EXIT_END_RIGHT = (PASSWORD_FRAME_X+PASSWORD_FRAME_WIDTH-2*FRAME_BORDER);
		const int EXIT_END_TOP = (23*8);


		#region Colors

		static Color SPACE_COLOR = (new Color(0xFF, 0x8F, 0xD2));
		static Color DASH_COLOR = (new Color(0xC1, 0x8F, 0xFF));
		static Color NUMBER_COLOR = (new Color(0xC9, 0x6B, 0xFF));
		static Color LETTER_COLOR = (new Color(0xFF, 0x4C, 0xB8));
		static Color EXIT_END_COLOR = (new Color(0x4C, 0xFF, 0xE3));
		static Color CODES_COLOR = (new Color(0xE1, 0xA3, 0xFF));

		#endregion

		#region Variables

		THPasswordSubState mSubState;
		/// <summary>
		/// Holds the state that opened the confirmation box, so a No or OK answer can go back to
		/// the right place.
		/// </summary>
		THPasswordSubState mPreviousSubState;

		THSequentialCursorGroup mCodeListCursorGroup;
		THCursorGroup mFieldCursorGroup;
		THCursorGroup mCharacterCursorGroup;
		THSequentialCursorGroup mExitEndCursorGroup;

		/// <summary>
		/// Grid cursor: X is a column from 0 to 7 and Y a row from 0 to 5, where row 5 is the
		/// Exit/End row rather than characters.
		/// </summary>
		Point mCharCursorPos	= Point.Zero;

		THWindow mPasswordOptionsWindow = null;
		THSequentialCursorGroup mPasswordOptionsCursorGroup = null;
		THTextBlock mOptionsActivateText = null;
		THTextBlock mOptionsEditText = null;
		THTextBlock mOptionsClearText = null;

		protected static RectangleF OPTIONS_BOUNDS	= new RectangleF((23 * 8), (6 * 8), (16 * 8), (4 * 8));

		THMessageBox mConfirmBox = null;

		/// <summary>
		/// Starts at -1 so the first SELECT_ENTRY update always differs from the list cursor and
		/// loads an entry and its text block.
		/// </summary>
		int mCurrentEntryIndex = -1;
		THPasswordSaveEntry mCurrentEntry = null;
		THTextBlock mCurrentEntryTextBlock = null;
	
		THTextBlock mExitText = null;
		THTextBlock mEndText = null;

		THSaveData mSaveData = null;
		/// <summary>
		/// Index into mPasswordField (0 to 11) of the cell the next chosen character is written to.
		/// </summary>
		int mFieldIndex = 0;

		char[] mCharacters;

		/// <summary>
		/// Holds only the 12 editable cells; the dash cell between the halves is added as a plain
		/// component and is not in this list.
		/// </summary>
		List<THTextBlock> mPasswordField = new List<THTextBlock>();
		List<THTextBlock> mCharacterBlocks = new List<THTextBlock>();

		THWindowFrame mPasswordFrame;

		#endregion		

		#region Constructor

		public THPasswordWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen) : base(content, frameSet, bounds, startOpen)
		{
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2);

			mCharacterCursorGroup	= new THCursorGroup(this);
			mCharacterCursorGroup.SetEnableDisableSelections(false);

			mExitEndCursorGroup	= new THSequentialCursorGroup(this);
			mExitEndCursorGroup.SetEnableDisableSelections(false);

			mFieldCursorGroup	= new THCursorGroup(this);
			mFieldCursorGroup.SetEnableDisableSelections(false);

			// 36 characters; indices 0 to 9 are the digits, which Initialize colors differently
			// from the letters.
			mCharacters	= "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

			mPasswordFrame	= new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Rectangle(PASSWORD_FRAME_X, PASSWORD_FRAME_Y, PASSWORD_FRAME_WIDTH, PASSWORD_FRAME_HEIGHT), true);
			AddComponent(mPasswordFrame);


			mCodeListCursorGroup	= new THSequentialCursorGroup(this);
			mCodeListCursorGroup.SetEnableDisableSelections(false);

			CreatePasswordOptionsMenu();

			mSaveData	= THGame.mGame.GetCurrentSave();
		}

		void CreatePasswordOptionsMenu()
		{
			mPasswordOptionsWindow	= new THWindow(THGame.mGame.mContent, "FramePink", OPTIONS_BOUNDS, false);
			mPasswordOptionsCursorGroup	= new THSequentialCursorGroup(mPasswordOptionsWindow);
			THGame.mGame.SetGameplayPaused(true);
			mPasswordOptionsCursorGroup.Initialize("CursorSprite");

			// Option text is inset from the message box margins; width is what remains of the
			// options bounds after the left inset and right margin.
			int left	= (THMessageBox.MARGIN_LEFT+8);
			int top	= (THMessageBox.MARGIN_TOP+8);
			int width = ((int)OPTIONS_BOUNDS.Width-(left+THMessageBox.MARGIN_RIGHT));

			mOptionsActivateText = new THTextBlock(THGame.mGame.GetUIFont(), THGame.mGame.GetText().GetText("PASSWORD_ACTIVATE"), new Vector2((float)(left), (float)(top)), width, false);

			mPasswordOptionsCursorGroup.AddStop(mOptionsActivateText);
			// Each option is placed below the previous one's measured height plus an 8-pixel gap,
			// so the last value of top is the total content height.
			top	+= (int)(mOptionsActivateText.GetBounds().Height);
			top	+= (8);
			mOptionsEditText = new THTextBlock(THGame.mGame.GetUIFont(), THGame.mGame.GetText().GetText("PASSWORD_EDIT"), new Vector2((float)(left), (float)(top)), width, false);

			mPasswordOptionsCursorGroup.AddStop(mOptionsEditText);
			top	+= (int)(mOptionsEditText.GetBounds().Height);
			top	+= (8);
			mOptionsClearText = new THTextBlock(THGame.mGame.GetUIFont(), THGame.mGame.GetText().GetText("PASSWORD_CLEAR"), new Vector2((float)(left), (float)(top)), width, false);
			mPasswordOptionsCursorGroup.AddStop(mOptionsClearText);
			top	+= (int)(mOptionsClearText.GetBounds().Height);
			top	+= (THMessageBox.MARGIN_BOTTOM);

			// The window is resized to fit the three options and centered vertically in a
			// 270-pixel-high area; for example a height of 64 gives Y = (270 - 64) / 2 = 103.
			RectangleF rect = OPTIONS_BOUNDS;
			rect.Height	= top;
			Vector2 position = rect.GetPosition();
			position.Y	= (270 - (int)rect.Height) / 2;
			rect.SetPosition(position);
			mPasswordOptionsWindow.SetBounds(rect);
		}

		#endregion

		#region Initialization

		internal void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);

			mCodeListCursorGroup.Initialize("CursorSprite");
			mCharacterCursorGroup.Initialize("WeaponSelectCursor");
			mFieldCursorGroup.Initialize("WeaponSelectCursor");
			mExitEndCursorGroup.Initialize("CursorSprite");

			// Both weapon-style cursors get the same sprite offset so they sit under single
			// characters.
			THUISprite placeholder = mCharacterCursorGroup.GetCursor();
			placeholder.SetSpriteOffset(new Vector2(4, 10));
			placeholder	= mFieldCursorGroup.GetCursor();
			placeholder.SetSpriteOffset(new Vector2(4, 10));

			THTextBlock titleBlock = new THTextBlock(THGame.mGame.GetUIFont(), THGame.mGame.GetText().GetText("CODES_TITLE"), new Vector2((float)(CODE_LIST_X), (float)(CODE_LIST_Y-3*8)), CODE_LIST_WIDTH, false);
			titleBlock.SetAlignment(THTextAlignment.Center);
			AddComponent(titleBlock);
			
			THTextBlock stopBlock = null;
			
			Vector2 textPosition = new Vector2();
			
			// Reads mSaveData.mPasswords directly for five slots, so the save must hold at least
			// five entries; rows are 16 pixels apart.
			for (int i=0; i<5; ++i)
			{
					textPosition = new Vector2((float)(CODE_LIST_X), (float)(CODE_LIST_Y+i*16));
					THPasswordSaveEntry entry = mSaveData.mPasswords[i];
					String	passwordText	= GetDisplayPassword(entry.mPassword);
					stopBlock = new THTextBlock(THGame.mGame.GetUIFont(), passwordText, textPosition, 16, false);
					stopBlock.SetEnabled(entry.mEnabled);
					stopBlock.SetColor(CODES_COLOR);
					mCodeListCursorGroup.AddStop(stopBlock);
			}

			THTextBlock titleBlock2 = new THTextBlock(THGame.mGame.GetUIFont(), THGame.mGame.GetText().GetText("ENTER_PASSCODE_TITLE"), new Vector2((float)(PASSWORD_FRAME_X), (float)(PASSWORD_FRAME_Y-16)), PASSWORD_FRAME_WIDTH, false);
			titleBlock2.SetAlignment(THTextAlignment.Center);
			AddComponent(titleBlock2);

			// Builds 13 cells where cell 6 is a fixed dash, so field index i shows at screen cell
			// i for i below 6 and at cell i+1 from 6 on.
			for (int i=0; i<13; ++i)
			{
					textPosition = new Vector2((float)(PASSWORD_TEXT_X+i*CHAR_SPACING), (float)PASSWORD_TEXT_Y);
					stopBlock = new THTextBlock(THGame.mGame.GetUIFont(), "_", textPosition, 16, false);

					if (i != 6)
					{
							stopBlock.SetColor(SPACE_COLOR);
							mFieldCursorGroup.AddStop(stopBlock);
							mPasswordField.Add(stopBlock);
					}
					else
					{
							stopBlock.SetText("-");
							stopBlock.SetColor(DASH_COLOR);
							AddComponent(stopBlock);
					}
			}

			// Until a slot is chosen, the field previews slot 0.
			InitializeField(mSaveData.GetPassword(0));

			// Lays the characters out 8 per row, 16 pixels apart: 36 characters fill rows 0 to 3
			// and the first four cells of row 4 (W, X, Y, Z).
			for (int  i = 0; i < mCharacters.Length; i++)
			{
					int y = (int)(i / 8);
					int x = i % 8;
					textPosition = new Vector2((float)(PASSWORD_CHARS_X + x * CHAR_SPACING * 2), (float)(PASSWORD_CHARS_Y + y * CHAR_SPACING * 2));
					String charString = mCharacters[i].ToString();
					stopBlock = new THTextBlock(THGame.mGame.GetUIFont(), charString, textPosition, 16, false);
					if (i < 10)
					{
							stopBlock.SetColor(NUMBER_COLOR);
					}
					else
					{
							stopBlock.SetColor(LETTER_COLOR);
					}

					mCharacterBlocks.Add(stopBlock);
					mCharacterCursorGroup.AddStop(stopBlock);
			}


			THFont font = THGame.mGame.GetUIFont();
			// Non-English languages use the small UI font for the Exit and End labels.
			if (THGame.mGame.GetSettingsData().mLanguage != THLanguageOption.English)
			{
					font = THGame.mGame.GetUISmallFont();
			}

			mEndText = new THTextBlock(font, THGame.mGame.GetText().GetText("PASSWORD_END"), new Vector2((float)(EXIT_END_RIGHT), (float)(EXIT_END_TOP)), PASSWORD_FRAME_WIDTH, false);
			// Right-aligns End to EXIT_END_RIGHT once its width is known; Exit is then placed two
			// character widths to the left of End.
			mEndText.SetPosition(new Vector2(EXIT_END_RIGHT - mEndText.GetBounds().Width, EXIT_END_TOP));
			mEndText.SetColor(EXIT_END_COLOR);
			mEndText.SetEnabled(false);

			mExitText = new THTextBlock(font, THGame.mGame.GetText().GetText("PASSWORD_EXIT"), new Vector2((float)(EXIT_END_RIGHT), (float)(EXIT_END_TOP)), PASSWORD_FRAME_WIDTH, false);
			mExitText.SetPosition(new Vector2(mEndText.GetPosition().X - 2 * CHAR_WIDTH - mExitText.GetBounds().Width, EXIT_END_TOP));
			mExitText.SetColor(EXIT_END_COLOR);

			// Stop order matters: Exit is stop 0 and End is stop 1, the indices GetInput passes to
			// SetCursorAtStop.
			mExitEndCursorGroup.AddStop(mExitText);
			mExitEndCursorGroup.AddStop(mEndText);

			EnterSelectEntryState();
		}
		#endregion
		#region Helpers

		/// <summary>
		/// Pads to 12 with underscores and inserts a dash between the halves; "AB12" becomes
		/// "AB12__-______". The Substring calls keep only the first 12 characters of a longer
		/// string.
		/// </summary>
		String GetDisplayPassword(String password)
		{
			String display = password.PadRight(12, '_');
			display = display.Substring(0, 6) + "-" + display.Substring(6, 6);
			return display;
		}

		/// <summary>
		/// Converts the grid cursor to a character index as row*8 + column; past the last character
		/// it clamps and also moves the cursor column. Row 4, column 6 gives 38, which is above 35,
		/// so X becomes 35 % 8 = 3 and the index becomes 35 ('Z').
		/// </summary>
		int CursorPosToCharacterIndex()
		{
			int index = mCharCursorPos.Y*8+mCharCursorPos.X;
			if (index>(mCharacters.Length-1))
			{
				mCharCursorPos.X	= (mCharacters.Length-1)%8;
				index	= mCharacters.Length-1;
			}
			return index;
		}

		/// <summary>
		/// Copies the entry's stored password into the 12 cells, coloring digits and letters and
		/// filling unused cells with '_' in SPACE_COLOR.
		/// </summary>
		void InitializeField(THPasswordSaveEntry entry)
		{
			for (int i = 0; i < mPasswordField.Count; i++)
			{
				THTextBlock	block	= mPasswordField[i];
				char letter;
				if (i<entry.mPassword.Length)
				{
						letter = entry.mPassword[i];
						if (Char.IsDigit(letter))
						{
								block.SetColor(NUMBER_COLOR);
						}
						else
						{
								block.SetColor(LETTER_COLOR);
						}
				}
				else
				{
						letter = '_';
						block.SetColor(SPACE_COLOR);
				}
			block.SetText(new String(letter, 1));
		}
	}

#endregion

#region State Handling

		/// <summary>
		/// Edits always start at the first cell with the grid cursor at the top left; End is
		/// enabled only when the stored password already has 12 characters.
		/// </summary>
		void EnterEditTextState()
		{
			mFieldIndex	= 0;
			InitializeField(mCurrentEntry);
			mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
			mCharacterCursorGroup.SetCursorAtStop(0);
			mCharCursorPos	= Point.Zero;
			
			if (mCurrentEntry.mPassword.Length	!= 12)
			{
					mEndText.SetEnabled(false);
			}
			else
			{
					mEndText.SetEnabled(true);
			}
			
			mFieldCursorGroup.GetCursor().SetVisible(true);
			mCharacterCursorGroup.GetCursor().SetVisible(true);
			mExitEndCursorGroup.GetCursor().SetVisible(false);
			mSubState	= THPasswordSubState.EDIT_TEXT;
		}

		void EnterSelectEntryState()
		{
			mEndText.SetEnabled(false);
			mSubState	= THPasswordSubState.SELECT_ENTRY;
			mCodeListCursorGroup.GetCursor().SetVisible(true);
			mFieldCursorGroup.GetCursor().SetVisible(false);
			mCharacterCursorGroup.GetCursor().SetVisible(false);
			mExitEndCursorGroup.GetCursor().SetVisible(false);
		}

		/// <summary>
		/// Hides only the character cursor; the field cursor stays visible while Exit/End is
		/// selected.
		/// </summary>
		void EnterExitEndState()
		{
			THGame.mGame.mAudio.mGenericSelectSound.Play();
			mSubState	= THPasswordSubState.END_EXIT_SELECT;
			mCharacterCursorGroup.GetCursor().SetVisible(false);
			mExitEndCursorGroup.GetCursor().SetVisible(true);
		}

		void LeaveEndExitState()
		{
			mExitEndCursorGroup.GetCursor().SetVisible(false);
		}

		/// <summary>
		/// Instantaneous passwords are fired at once and the slot is left disabled, and the method
		/// returns true; other passwords just store the on/off flag, update the list entry and
		/// notify the manager, and the method returns false.
		/// </summary>
		bool ActivatePassword(int index, bool onoff)
		{
			bool overlay = false;
			THPasswordSaveEntry entry = mSaveData.GetPassword(index);
			THTextBlock stopBlock = (THTextBlock) mCodeListCursorGroup.GetStop(index);
			if (onoff && THGame.GetGameplay().GetPasswordManager().IsInstantaneous(entry.mPassword))
			{
				THGame.GetGameplay().GetPasswordManager().ActivatePassword(entry.mPassword);
				entry.mEnabled = false;
				stopBlock.SetEnabled(false);
				overlay = true;
			}
			else
			{
				entry.mEnabled = onoff;
				stopBlock.SetEnabled(onoff);
				THGame.GetGameplay().GetPasswordManager().OnPasswordsChanged();
			}
			return overlay;
		}

		/// <summary>
		/// Returns true after opening a Yes/No box that defaults to No and switching to
		/// DISABLE_TROPHIES, which tells the caller to hold off activation until the box is
		/// answered. It reads the slot at mCurrentEntryIndex, so that index must be set.
		/// </summary>
		public bool PromptForCheat()
		{
			if (!THGame.mGame.GetCurrentSave().mCheatsUsed)
			{
					THPasswordSaveEntry entry = mSaveData.GetPassword(mCurrentEntryIndex);
					if (String.Compare(entry.mPassword, 0, "AXIO", 0, 4, true) == 0)
					{
						mConfirmBox	= new THMessageBox(THGame.mGame.GetText().GetText("PASSCODE_DISABLE_TROPHIES"),
							THMessageBoxFlags.YES | THMessageBoxFlags.NO,
							THMessageBoxFlags.NO, THGame.mGame.mContent, new RectangleF(112, 48, 256, 32));
						mConfirmBox.SetPlayCloseSound(false);
						mConfirmBox.Initialize();
						mConfirmBox.SkipTeletype();
						mConfirmBox.Open(true);
						mPreviousSubState = mSubState;
						mSubState	= THPasswordSubState.DISABLE_TROPHIES;
						return true;
					}
			}
			return false;
		}
		#endregion

		#region Update & Draw

		/// <summary>
		/// Runs one frame of input for the current substate; a false return keeps the window open.
		/// </summary>
		public bool GetInput(float elapsedFrames)
		{
			switch (mSubState)
			{
				#region Select Entry State
				case THPasswordSubState.SELECT_ENTRY:
					mCodeListCursorGroup.Update(elapsedFrames);

					// Moving the list cursor reloads the current entry, its list text block and
					// the preview field.
					if (mCurrentEntryIndex	!= mCodeListCursorGroup.GetCurrentIndex())
					{
							mCurrentEntryIndex	= mCodeListCursorGroup.GetCurrentIndex();
							mCurrentEntry	= mSaveData.GetPassword(mCurrentEntryIndex);
							mCurrentEntryTextBlock	= (THTextBlock) mCodeListCursorGroup.GetCurrentStop();

							InitializeField(mCurrentEntry);
					}
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
							// Empty slots go straight to editing; filled slots open the options
							// menu with the first label reading Deactivate or Activate to match
							// the entry's state.
							if (String.IsNullOrEmpty(mCurrentEntry.mPassword))
							{
								EnterEditTextState();
							}
							else
							{
								if (mCurrentEntry.mEnabled)
								{
										mOptionsActivateText.SetText(THGame.mGame.GetText().GetText("PASSWORD_DEACTIVATE"));
								}
								else
								{
										mOptionsActivateText.SetText(THGame.mGame.GetText().GetText("PASSWORD_ACTIVATE"));
								}
								mPasswordOptionsCursorGroup.SetCursorAtStop(0);
								mPasswordOptionsWindow.Open(true);
								mSubState	= THPasswordSubState.SELECT_OPTION;
							}
					}
					else if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
					{
							return true;
					}
					break;
				#endregion
				#region Select Option State
				case THPasswordSubState.SELECT_OPTION:
					mPasswordOptionsCursorGroup.Update(elapsedFrames);
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
							THUIComponent stop = mPasswordOptionsCursorGroup.GetCurrentStop();
							if (stop == mOptionsActivateText)
							{
								// onoff is the state being switched to. Deactivation never
								// prompts; when activation opens a prompt, nothing else happens
								// this frame and the options window stays open behind the
								// confirmation box.
								bool onoff = !mCurrentEntry.mEnabled;
								if (!onoff || !PromptForCheat())
								{
										bool overlay = ActivatePassword(mCurrentEntryIndex, onoff);
										if (onoff)
										{
											THGame.mGame.mAudio.mGenericConfirmSound.Play();
										}
										if (overlay)
										{
											return true;
										}
										else
										{
											EnterSelectEntryState();
											mPasswordOptionsWindow.Close(onoff);
										}
								}
							}
							else if (stop == mOptionsEditText)
							{
								EnterEditTextState();
								mPasswordOptionsWindow.Close(true);
							}
							else if (stop == mOptionsClearText)
							{
								// The slot is deactivated first so the manager is notified, then
								// its password and list text are blanked to match
								// GetDisplayPassword("").
								ActivatePassword(mCurrentEntryIndex, false);
								mCurrentEntry.mPassword = "";
								mCurrentEntryTextBlock.SetText("______-______");
								EnterSelectEntryState();
								mPasswordOptionsWindow.Close(true);
							}
					}
					else if (THGame.mGame.mInput.CancelDepressed())
					{
							mPasswordOptionsWindow.Close();
							EnterSelectEntryState();
					}
					break;
				#endregion
				#region Disable trophies state
				case THPasswordSubState.DISABLE_TROPHIES:
					// CONTINUE means the box is still waiting for an answer.
					THMessageboxResult result = mConfirmBox.UpdateLoop(elapsedFrames);
					switch (result)
					{
						case THMessageboxResult.CONTINUE:
							break;
						case THMessageboxResult.NO:
						case THMessageboxResult.CANCEL:
							mConfirmBox	= null;
							// From END_EXIT_SELECT the edited password has already been stored in
							// the entry by the End handler, so a No leaves it saved but not
							// activated.
							if (mPreviousSubState == THPasswordSubState.END_EXIT_SELECT)
							{
								LeaveEndExitState();
								EnterSelectEntryState();
							}
							else if (mPreviousSubState == THPasswordSubState.SELECT_OPTION)
							{
								// From the options menu, that window is still open, so input
								// simply returns to it.
								mSubState = THPasswordSubState.SELECT_OPTION;
							}
							break;
						case THMessageboxResult.OK:
							bool overlay = ActivatePassword(mCurrentEntryIndex, true);
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
							if (overlay)
							{
								return true;
							}
							else
							{
								if (mPreviousSubState == THPasswordSubState.END_EXIT_SELECT)
								{
										LeaveEndExitState();
								}
								else if (mPreviousSubState == THPasswordSubState.SELECT_OPTION)
								{
										mPasswordOptionsWindow.Close(true);
								}
								EnterSelectEntryState();
								mConfirmBox	= null;
							}
							break;
					}
					break;
				#endregion
				#region Edit Text
				// Both cursor groups are updated, but grid movement is tracked in mCharCursorPos:
				// columns wrap from 0 to 7 and rows wrap through 0 to 5.
				case THPasswordSubState.EDIT_TEXT:
					mFieldCursorGroup.Update(elapsedFrames);
					mCharacterCursorGroup.Update(elapsedFrames);

					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
					{
							mCharCursorPos.X++;
							if (mCharCursorPos.X >= 8)
							{
								mCharCursorPos.X = 0;
							}
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
					{
							mCharCursorPos.X--;
							if (mCharCursorPos.X < 0)
							{
								mCharCursorPos.X = 7;
							}
					}

					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
					{
							mCharCursorPos.Y++;
							mCharCursorPos.Y = mCharCursorPos.Y % 6;
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
					{
							mCharCursorPos.Y--;
							if (mCharCursorPos.Y < 0)
							{
								mCharCursorPos.Y = 5;
							}
					}

					// Reaching row 5 moves to Exit/End, with End preselected only when the stored
					// password (not the field being typed) has 12 characters.
					if (mCharCursorPos.Y == 5)
					{
							if (mCurrentEntry.mPassword.Length == 12)
							{
								mExitEndCursorGroup.SetCursorAtStop(1);
							}
							else
							{
								mExitEndCursorGroup.SetCursorAtStop(0);
							}
							EnterExitEndState();
					}
					else
					{
							// Keeps the character cursor in step with mCharCursorPos, which
							// CursorPosToCharacterIndex may have clamped.
							int index = CursorPosToCharacterIndex();
							if (index != mCharacterCursorGroup.GetCurrentIndex())
							{
								mCharacterCursorGroup.SetCursorAtStop(index, true);
							}
							if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
							{
								// Whether this is the last cell is recorded before the index
								// advances; writing cell 11 wraps mFieldIndex back to 0.
								bool nextLastBlock = mFieldIndex == mPasswordField.Count - 1;
								mPasswordField[mFieldIndex].SetText(mCharacterBlocks[index].GetText());
								mPasswordField[mFieldIndex].SetColor(mCharacterBlocks[index].GetColor());
								mFieldIndex = (++mFieldIndex) % mPasswordField.Count;
								mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
								
								THGame.mGame.mAudio.mEnterTextSound.Play();
								
								// GetFieldString skips blank cells, so End is enabled only when
								// all 12 cells hold characters.
								String password = GetFieldString();
								if (password.Length	!= 12)
								{
										mEndText.SetEnabled(false);
								}
								else
								{
										mEndText.SetEnabled(true);
								}
								// After the last cell is filled, the cursor jumps to End only if
								// the stored password already has 12 characters.
								if (nextLastBlock)
								{
									if (mCurrentEntry.mPassword.Length == 12)
									{
										mCharCursorPos.Y = 5;
										mExitEndCursorGroup.SetCursorAtStop(1);
										EnterExitEndState();
									}
								}
							}
							else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
							{
								mFieldIndex--;
								if (mFieldIndex < 0)
								{
									mFieldIndex = mPasswordField.Count - 1;
								}
								THGame.mGame.mAudio.mGenericBackSound.Play();
								mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
							}
					}
					break;
				#endregion
				#region End/Exit Select State
				case THPasswordSubState.END_EXIT_SELECT:
					// Down from row 5 wraps to row 0 and Up goes to row 4; either one leaves this
					// state below.
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
					{
							mCharCursorPos.Y++;
							mCharCursorPos.Y	= mCharCursorPos.Y%6;
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
					{
							mCharCursorPos.Y--;
							if (mCharCursorPos.Y < 0)
							{
								mCharCursorPos.Y = 5;
							}
					}
       
					// The character cursor group is re-synced to mCharCursorPos on the next
					// EDIT_TEXT frame.
					if (mCharCursorPos.Y<5)
					{
							mCharacterCursorGroup.GetCursor().SetVisible(true);
							THGame.mGame.mAudio.mGenericSelectSound.Play();
							LeaveEndExitState();
							mSubState	= THPasswordSubState.EDIT_TEXT;
					}
					else
					{
							mExitEndCursorGroup.Update(elapsedFrames);

							if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
							{
								THUIComponent stop = mExitEndCursorGroup.GetCurrentStop();
								if (stop == mExitText)
								{
									THGame.mGame.mAudio.mGenericBackSound.Play();
									LeaveEndExitState();
									EnterSelectEntryState();
								}
								else if (stop == mEndText)
								{
										// End stores the typed code in the entry and the list
										// before any prompt, so a declined prompt still keeps the
										// edit.
										String password = GetFieldString();

										if (password.Length	== 12)
										{
												bool onoff = true;
												mCurrentEntry.mPassword	= password;
												mCurrentEntryTextBlock.SetText(GetDisplayPassword(password));
												THGame.mGame.mAudio.mGenericConfirmSound.Play();
																	
														// Only check for immediate play for enabled passwords
														if (onoff)
														{
																if (PromptForCheat())
																{
																		// Leaves this case with mSubState set to
																		// DISABLE_TROPHIES; activation then waits for the
																		// confirmation box.
																		break;
																}

																bool overlay = ActivatePassword(mCurrentEntryIndex, onoff);

																if (overlay)
																{
																		return true;
																}
														}

														LeaveEndExitState();
														EnterSelectEntryState();
												}
										else
										{
												// Fewer than 12 characters plays the invalid sound
												// and stays on Exit/End.
												THGame.mGame.mAudio.mGenericInvalidSound.Play();
										}
								}
							}
							else if (THGame.mGame.mInput.CancelDepressed())
							{
								LeaveEndExitState();
								EnterSelectEntryState();
							}
					}
					break;
				#endregion
			}


			return false;
		}

		/// <summary>
		/// Joins the non-blank cells in order, so a field reading "AB_C" gives "ABC"; the result
		/// has length 12 only when no cell is blank.
		/// </summary>
		string GetFieldString()
		{
			String password = "";
			for (int i = 0; i < mPasswordField.Count; i++)
			{
					if (mPasswordField[i].GetText()	!= "_")
					{
						password	+= mPasswordField[i].GetText();
					}
			}
			return password;
		}

		public override void Update(float elapsedFrames)
		{
			base.Update(elapsedFrames);

			// The options window is updated every frame, whether or not it is open.
			mPasswordOptionsWindow.Update(elapsedFrames);
		}

		/// <summary>
		/// Dims the inactive panel with black at alpha 0x40, offset by the window position: the
		/// code list while editing, the entry frame while choosing a slot. The options window and
		/// any confirmation box are drawn after it, so they appear on top.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{

			if (!mVisible)
			{
				return;
			}
			base.Draw(spriteBatch);

			spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			if ((mSubState	!= THPasswordSubState.SELECT_ENTRY) && (mSubState	!= THPasswordSubState.SELECT_OPTION))
			{
					RectangleF rect = new RectangleF(CODE_LIST_X, CODE_LIST_Y, CODE_LIST_WIDTH, CODE_LIST_HEIGHT);
					rect.Offset(GetPosition());
					spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), (Rectangle)rect, new Color(0, 0, 0, 0x40));
			}
			if ((mSubState	!= THPasswordSubState.EDIT_TEXT) && (mSubState	!= THPasswordSubState.END_EXIT_SELECT))
			{
					RectangleF rect = new RectangleF(PASSWORD_FRAME_X, PASSWORD_FRAME_Y, PASSWORD_FRAME_WIDTH, PASSWORD_FRAME_HEIGHT);
					rect.Offset(GetPosition());
					spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), (Rectangle)rect, new Color(0, 0, 0, 0x40));
			}

			spriteBatch.End();

			mPasswordOptionsWindow.Draw(spriteBatch);

			if (mConfirmBox != null)
			{
					mConfirmBox.Draw(spriteBatch);
			}

		}

		#endregion
	}
}
