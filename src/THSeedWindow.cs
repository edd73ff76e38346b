/*
 * Shows the saved randomizer seeds as a list and lets the player activate, edit, copy into or
 * clear a slot through a popup options window, plus a ten-digit editor with a numeric keypad and
 * Exit, Save and Apply buttons. The constructor builds the popup and takes the seed array from
 * settings. Initialize must then run once to build the list, field, keypad and buttons before
 * GetInput is used. GetInput is called each frame and dispatches on mSubState, returning true when
 * the caller should close; after Activate or Apply the chosen seed is readable through GetSeed.
 * Saving writes the settings object to Settings.xml.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	internal class THSeedWindow : THWindow
	{
		/// <summary>
		/// Input modes handled by GetInput: browsing the list, choosing in the popup, typing on the
		/// keypad, and choosing a button below the keypad.
		/// </summary>
		private enum THSeedSubState
		{
			SELECT_ENTRY,
			SELECT_OPTION,
			EDIT_TEXT,
			END_EXIT_SELECT
		}

		private static RectangleF SEED_LIST_BOUNDS = new RectangleF(14f, 10f, 110f, 250f);

		private static RectangleF INPUT_BOUNDS = new RectangleF(155f, 65f, 170f, 140f);

		private static RectangleF OPTIONS_BOUNDS = new RectangleF(148f, 32f, 158f, 48f);

		/// <summary>
		/// Running layout positions shared by CreateSeedOptionsMenu, Initialize and AddButton; each
		/// user resets them before use, and AddButton advances xOffset past every button it places.
		/// </summary>
		private int xOffset;

		private int yOffset;

		private const int PASSWORD_ROWS = 4;

		private const int PASSWORD_COLS = 3;

		private const int CHAR_SPACING = 8;

		private const int SEED_LIST_X = 31;

		private const int SEED_LIST_Y = 11;

		private THSequentialCursorGroup mCodeListCursorGroup;

		private THCursorGroup mFieldCursorGroup;

		private THCursorGroup mCharacterCursorGroup;

		private THSequentialCursorGroup mExitEndCursorGroup;

		private THWindow mSeedOptionsWindow;

		private THSequentialCursorGroup mSeedOptionsCursorGroup;

		private THTextBlock mOptionsActivateText;

		private THTextBlock mOptionsEditText;

		private THTextBlock mOptionsCopyText;

		private THTextBlock mOptionsClearText;

		private THMessageBox mConfirmBox;

		/// <summary>
		/// Keypad cursor as column X (0 to 2) and row Y; rows 0 to 3 are keypad rows and Y == 4
		/// stands for the button row, which switches GetInput into END_EXIT_SELECT.
		/// </summary>
		private Point mCharCursorPos = Point.Zero;

		/// <summary>
		/// Starts at -1 so the first SELECT_ENTRY pass always differs from the list cursor index
		/// and loads mCurrentEntry and mCurrentEntryTextBlock before the popup can use them.
		/// </summary>
		private int mCurrentEntryIndex = -1;

		private THTextBlock mCurrentEntryTextBlock;

		/// <summary>
		/// Ten one-character blocks forming the edited seed, left to right; GetFieldString joins
		/// them in this order.
		/// </summary>
		private List<THTextBlock> mSeedField = new List<THTextBlock>();

		private List<THTextBlock> mCharacterBlocks = new List<THTextBlock>();

		private THTextBlock mApplyText;

		private THTextBlock mExitText;

		private THTextBlock mEndText;

		private THSettingsData data;

		/// <summary>
		/// Seed strings from settings, indexed like the list stops; read to fill mCurrentEntry.
		/// </summary>
		private string[] mSeedData;

		/// <summary>
		/// Result of Activate, Apply or Save, returned by GetSeed.
		/// </summary>
		private string mSeed;

		/// <summary>
		/// Field slot the next keypad press writes to, kept in 0 to 9 by wrapping in both
		/// directions.
		/// </summary>
		private int mFieldIndex;

		private string mCurrentEntry;

		private char[] mCharacters;

		private const int maxCharLength = 10;

		private const string defaultSeed = "0000000000";

		private int mCharWidth = 8;

		private int mCodeListWidth = 100;

		private THSeedSubState mSubState = THSeedSubState.END_EXIT_SELECT;

		private static Color SPACE_COLOR = new Color(255, 143, 210);

		private static Color NUMBER_COLOR = new Color(201, 107, 255);

		private static Color EXIT_END_COLOR = new Color(76, 255, 227);

		private static Color SEEDS_COLOR = new Color(225, 163, 255);

		public THSeedWindow(Microsoft.Xna.Framework.Content.ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
			: base(content, frameSet, bounds, startOpen)
		{
			// This width also sets the list row spacing and the field slot spacing in Initialize.
			mCharWidth = THGame.mGame.GetMediumMonoFont().GetCharWidth();
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2f);
			mCharacterCursorGroup = new THCursorGroup(this);
			mCharacterCursorGroup.SetEnableDisableSelections(bEnableDisable: false);
			mFieldCursorGroup = new THCursorGroup(this);
			mFieldCursorGroup.SetEnableDisableSelections(bEnableDisable: false);
			mExitEndCursorGroup = new THSequentialCursorGroup(this);
			mExitEndCursorGroup.SetEnableDisableSelections(bEnableDisable: false);
			mCodeListCursorGroup = new THSequentialCursorGroup(this);
			mCodeListCursorGroup.SetEnableDisableSelections(bEnableDisable: false);
			// Keypad characters in reading order, three per row: 7 8 9, then 4 5 6, then 1 2 3,
			// then space and 0; CursorPosToCharacterIndex maps the cursor to an index in this
			// array.
			mCharacters = "789456123 0".ToCharArray();
			// The popup is built here, before Initialize, so Update and Draw can use
			// mSeedOptionsWindow as soon as the window exists.
			CreateSeedOptionsMenu();
			mSeedData = THGame.mGame.GetSettingsData().mRandomizerSeeds;
		}

		private void CreateSeedOptionsMenu()
		{
			mSeedOptionsWindow = new THWindow(THGame.mGame.mContent, "FramePink", OPTIONS_BOUNDS, startOpen: false);
			mSeedOptionsCursorGroup = new THSequentialCursorGroup(mSeedOptionsWindow);
			mSeedOptionsCursorGroup.Initialize("CursorSprite");
			xOffset = THMessageBox.MARGIN_LEFT + 8;
			yOffset = THMessageBox.MARGIN_TOP + 8;
			// Options take the input area's width minus the left offset and right margin.
			int optionWidth = (int)INPUT_BOUNDS.Width - (xOffset + THMessageBox.MARGIN_RIGHT);
			mOptionsActivateText = new THTextBlock(THGame.mGame.GetMediumMonoFont(), THGame.mGame.GetText().GetText("PASSWORD_ACTIVATE"), new Vector2(xOffset, yOffset), optionWidth);
			mSeedOptionsCursorGroup.AddStop(mOptionsActivateText);
			// Each option sits 8 units below the bottom of the one above, so yOffset ends as the
			// total content height.
			yOffset += (int)mOptionsActivateText.GetBounds().Height + 8;
			mOptionsEditText = new THTextBlock(THGame.mGame.GetMediumMonoFont(), THGame.mGame.GetText().GetText("PASSWORD_EDIT"), new Vector2(xOffset, yOffset), optionWidth);
			mSeedOptionsCursorGroup.AddStop(mOptionsEditText);
			yOffset += (int)mOptionsEditText.GetBounds().Height + 8;
			mOptionsCopyText = new THTextBlock(THGame.mGame.GetMediumMonoFont(), THGame.mGame.GetText().GetText("SEED_COPY"), new Vector2(xOffset, yOffset), optionWidth);
			mSeedOptionsCursorGroup.AddStop(mOptionsCopyText);
			yOffset += (int)mOptionsCopyText.GetBounds().Height + 8;
			mOptionsClearText = new THTextBlock(THGame.mGame.GetMediumMonoFont(), THGame.mGame.GetText().GetText("PASSWORD_CLEAR"), new Vector2(xOffset, yOffset), optionWidth);
			mSeedOptionsCursorGroup.AddStop(mOptionsClearText);
			// The window height becomes the accumulated yOffset and the window is centred
			// vertically in a 270-unit height, e.g. a height of 100 gives Y = 85.
			yOffset += (int)mOptionsClearText.GetBounds().Height + THMessageBox.MARGIN_BOTTOM;
			RectangleF bounds = OPTIONS_BOUNDS;
			bounds.Height = yOffset;
			Vector2 position = bounds.GetPosition();
			position.Y = (270 - (int)bounds.Height) / 2;
			bounds.SetPosition(position);
			mSeedOptionsWindow.SetBounds(bounds);
		}

		internal void Initialize()
		{
			data = THGame.mGame.GetSettingsData();
			mCodeListCursorGroup.Initialize("CursorSprite");
			mCharacterCursorGroup.Initialize("WeaponSelectCursor");
			mFieldCursorGroup.Initialize("WeaponSelectCursor");
			mExitEndCursorGroup.Initialize("CursorSprite");
			// Places the cursor sprite half a UI-font character to the right and just below the
			// text line, so it marks under the selected character.
			mCharacterCursorGroup.GetCursor().SetSpriteOffset(new Vector2(THGame.mGame.GetUIFont().GetCharWidth() / 2, THGame.mGame.GetMediumMonoFont().GetLineHeight() + 2));
			mFieldCursorGroup.GetCursor().SetSpriteOffset(new Vector2(THGame.mGame.GetUIFont().GetCharWidth() / 2, THGame.mGame.GetMediumMonoFont().GetLineHeight() + 2));
			THTextBlock titleText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("SEEDS_TITLE"), new Vector2(SEED_LIST_X, SEED_LIST_Y), mCodeListWidth);
			titleText.SetAlignment(THTextAlignment.Center);
			AddComponent(titleText);
			THTextBlock textBlock = null;
			// One list stop per stored seed, shown left-padded to ten digits; rows are mCharWidth
			// + 6 apart starting at y 24, e.g. with a width of 8 the rows sit at 24, 38, 52.
			for (int i = 0; i < data.mRandomizerSeeds.Length; i++)
			{
				Vector2 position = new Vector2(SEED_LIST_X, 22 + i * (mCharWidth + 6) + 2);
				string userPassword = mSeedData[i];
				string displaySeed = GetDisplaySeed(userPassword);
				textBlock = new THTextBlock(THGame.mGame.GetUIFont(), displaySeed, position, mCodeListWidth);
				textBlock.SetAlignment(THTextAlignment.Center);
				textBlock.SetColor(SEEDS_COLOR);
				mCodeListCursorGroup.AddStop(textBlock);
			}
			xOffset = (int)INPUT_BOUNDS.X;
			THTextBlock enterSeedTitle = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("ENTER_SEED_TITLE"), new Vector2(165f, 82f), 157);
			enterSeedTitle.SetAlignment(THTextAlignment.Center);
			AddComponent(enterSeedTitle);
			// The field starts as ten zeros spaced mCharWidth apart from x 203; these blocks are
			// both the field cursor stops and the text GetFieldString reads.
			for (int j = 0; j < maxCharLength; j++)
			{
				textBlock = new THTextBlock(THGame.mGame.GetUIFont(), "0", new Vector2(203f + (float)j * mCharWidth, 98f), (int)INPUT_BOUNDS.Width);
				textBlock.SetColor(SPACE_COLOR);
				mFieldCursorGroup.AddStop(textBlock);
				mSeedField.Add(textBlock);
			}
			// Keypad grid with 16-unit cells: index k sits at row k / 3, column k % 3, e.g. index
			// 10 ('0') is row 3, column 1, at (237, 162).
			for (int k = 0; k < mCharacters.Length; k++)
			{
				int row = k / PASSWORD_COLS;
				int column = k % PASSWORD_COLS;
				Vector2 position2 = default(Vector2);
				position2.X = 221f + (float)column * 16f;
				position2.Y = 114f + (float)row * 16f;
				string character = mCharacters[k].ToString();
				textBlock = new THTextBlock(THGame.mGame.GetUIFont(), character, position2, 16);
				textBlock.SetColor(NUMBER_COLOR);
				mCharacterBlocks.Add(textBlock);
				mCharacterCursorGroup.AddStop(textBlock);
			}
			THFont font = THGame.mGame.GetMediumMonoFont();
			// Japanese labels use the smaller font for the three buttons.
			if (THGame.mGame.GetSettingsData().mLanguage == THLanguageOption.Japanese)
			{
				font = THGame.mGame.GetSmallFont();
			}
			mExitText = new THTextBlock(font, THGame.mGame.GetText().GetText("SEED_EXIT"), new Vector2(312f, 188f), 168);
			mEndText = new THTextBlock(font, THGame.mGame.GetText().GetText("SEED_SAVE"), new Vector2(312f, 188f), 168);
			mApplyText = new THTextBlock(font, THGame.mGame.GetText().GetText("SEED_APPLY"), new Vector2(312f, 188f), 168);
			float buttonsWidth = mExitText.GetBounds().Width + mApplyText.GetBounds().Width + mEndText.GetBounds().Width + 16f;
			// Starting x for the button row, from the combined width of the three labels; e.g. a
			// total of 130 gives 177 + 10 - 16 = 171.
			xOffset = 177 + (160 - (int)buttonsWidth) / 3 - 16;
			// Stop order matters: Exit is stop 0, Save stop 1 and Apply stop 2, which EDIT_TEXT
			// relies on when choosing the default button.
			AddButton(mExitText, xOffset, 178f, enabled: true);
			AddButton(mEndText, xOffset, 178f, enabled: true);
			AddButton(mApplyText, xOffset, 178f, enabled: true);
			// Leaves the window in list browsing, replacing the END_EXIT_SELECT initial value.
			EnterSelectEntryState();
		}

		private void AddButton(THTextBlock button, float x, float y, bool enabled = true)
		{
			button.SetPosition(new Vector2(x, y));
			button.SetColor(EXIT_END_COLOR);
			button.SetEnabled(enabled);
			// Moves the shared x past this button plus a 16-unit gap, so the next AddButton call
			// places its button to the right.
			xOffset += (int)button.GetBounds().Width + 16;
			mExitEndCursorGroup.AddStop(button);
		}

		private string GetDisplaySeed(string seed)
		{
			// Pads with '0' on the left to ten characters, e.g. "42" becomes "0000000042"; longer
			// strings are returned unchanged.
			return seed.PadLeft(maxCharLength, '0');
		}

		private int CursorPosToCharacterIndex()
		{
			// Row-major index into mCharacters; positions past the last key, such as (2, 3) giving
			// 11, are clamped to index 10 and the column is pulled to 1 so later moves start from
			// that key.
			int index = mCharCursorPos.Y * PASSWORD_COLS + mCharCursorPos.X;
			if (index > mCharacters.Length - 1)
			{
				mCharCursorPos.X = (mCharacters.Length - 1) % PASSWORD_COLS;
				index = mCharacters.Length - 1;
			}
			return index;
		}

		private void EnterEditTextState()
		{
			// Editing always starts at the leftmost slot and the top-left key, whatever slot the
			// loaded seed started at.
			mFieldIndex = 0;
			mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
			mCharacterCursorGroup.SetCursorAtStop(0);
			mCharCursorPos = Point.Zero;
			mFieldCursorGroup.GetCursor().SetVisible(bVisible: true);
			mCharacterCursorGroup.GetCursor().SetVisible(bVisible: true);
			mExitEndCursorGroup.GetCursor().SetVisible(bVisible: false);
			mSubState = THSeedSubState.EDIT_TEXT;
		}

		private void EnterSelectEntryState()
		{
			mSubState = THSeedSubState.SELECT_ENTRY;
			mCodeListCursorGroup.GetCursor().SetVisible(bVisible: true);
			mFieldCursorGroup.GetCursor().SetVisible(bVisible: false);
			mCharacterCursorGroup.GetCursor().SetVisible(bVisible: false);
			mExitEndCursorGroup.GetCursor().SetVisible(bVisible: false);
		}

		private void EnterExitEndState()
		{
			THGame.mGame.mAudio.mGenericSelectSound.Play();
			mSubState = THSeedSubState.END_EXIT_SELECT;
			mCharacterCursorGroup.GetCursor().SetVisible(bVisible: false);
			mExitEndCursorGroup.GetCursor().SetVisible(bVisible: true);
		}

		/// <summary>
		/// Only hides the button cursor; callers set mSubState themselves.
		/// </summary>
		private void LeaveEndExitState()
		{
			mExitEndCursorGroup.GetCursor().SetVisible(bVisible: false);
		}

		/// <summary>
		/// Returns true to ask the caller to close: on Cancel or Map in the list, Cancel in the
		/// popup, Activate, or Apply. Save and Exit return to the list and give false.
		/// </summary>
		public bool GetInput(float elapsedFrames)
		{
			switch (mSubState)
			{
			case THSeedSubState.SELECT_ENTRY:
				mCodeListCursorGroup.Update(elapsedFrames);
				if (mCurrentEntryIndex != mCodeListCursorGroup.GetCurrentIndex())
				{
					mCurrentEntryIndex = mCodeListCursorGroup.GetCurrentIndex();
					mCurrentEntry = mSeedData[mCurrentEntryIndex];
					mCurrentEntryTextBlock = (THTextBlock)mCodeListCursorGroup.GetCurrentStop();
				}
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
				{
					// The popup opens on its first option each time.
					mOptionsActivateText.SetText(THGame.mGame.GetText().GetText("PASSWORD_ACTIVATE"));
					mSeedOptionsCursorGroup.SetCursorAtStop(0);
					mSeedOptionsWindow.Open(true);
					mSubState = THSeedSubState.SELECT_OPTION;
				}
				else
				{
					if (!THGame.mGame.mInput.CancelDepressed() && !THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
					{
						break;
					}
					return true;
				}
				break;
			case THSeedSubState.SELECT_OPTION:
				mSeedOptionsCursorGroup.Update(elapsedFrames);
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
				{
					THUIComponent currentStop = mSeedOptionsCursorGroup.GetCurrentStop();
					if (currentStop == mOptionsActivateText)
					{
						// Activate takes the slot's displayed text, which is the padded seed,
						// without saving anything.
						mSeed = mCurrentEntryTextBlock.GetText();
						EnterSelectEntryState();
						LeaveEndExitState();
						mSeedOptionsWindow.Close();
						return true;
					}
					if (currentStop == mOptionsEditText)
					{
						// Copies the entry right-aligned into the ten slots, e.g. a 3-character
						// entry starts at slot 7 and fills 7 to 9, while an entry of ten fills
						// every slot from 0.
						int entryLength = mCurrentEntryTextBlock.GetText().Length;
						int fieldIndex = 0;
						if (entryLength < maxCharLength)
						{
							fieldIndex = maxCharLength - entryLength;
						}
						string entry = mCurrentEntryTextBlock.GetText();
						for (int i = 0; i < entry.Length; i++)
						{
							char c = entry[i];
							mSeedField[fieldIndex].SetText(c.ToString());
							mSeedField[fieldIndex].SetColor(mCharacterBlocks[fieldIndex].GetColor());
							fieldIndex++;
						}
						EnterEditTextState();
						mSeedOptionsWindow.Close(true);
					}
					else if (currentStop == mOptionsCopyText)
					{
						// Copy stores the seed currently set in settings, padded to ten digits,
						// into this slot and saves the settings file at once.
						string appliedSeed = THGame.mGame.GetSettingsData().mRandomizerSeed.PadLeft(maxCharLength, '0');
						mCurrentEntryTextBlock.SetText(appliedSeed);
						data.mRandomizerSeeds[mCurrentEntryIndex] = appliedSeed;
						THGame.mGame.GetSaveManager().SaveObject(data, "Settings.xml");
						EnterSelectEntryState();
						mSeedOptionsWindow.Close(true);
					}
					else if (currentStop == mOptionsClearText)
					{
						// Clear resets the slot to ten zeros and saves immediately.
						mCurrentEntryTextBlock.SetText("0000000000");
						data.mRandomizerSeeds[mCurrentEntryIndex] = "0000000000";
						THGame.mGame.GetSaveManager().SaveObject(data, "Settings.xml");
						EnterSelectEntryState();
						mSeedOptionsWindow.Close(true);
					}
				}
				else if (THGame.mGame.mInput.CancelDepressed())
				{
					mSeedOptionsWindow.Close();
					EnterSelectEntryState();
					LeaveEndExitState();
					mSeedOptionsWindow.Close();
					return true;
				}
				break;
			case THSeedSubState.EDIT_TEXT:
				mFieldCursorGroup.Update(elapsedFrames);
				mCharacterCursorGroup.Update(elapsedFrames);
				mCharacterCursorGroup.GetCursor().SetVisible(bVisible: true);
				// Right and Left wrap within columns 0 to 2 on rows 0 to 2; on row 3 the column is
				// forced to 1, the '0' key.
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
				{
					mCharCursorPos.X++;
					if (mCharCursorPos.X > 2 && mCharCursorPos.Y < 3)
					{
						mCharCursorPos.X = 0;
					}
					else if (mCharCursorPos.Y == 3)
					{
						mCharCursorPos.X = 1;
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
				{
					mCharCursorPos.X--;
					if (mCharCursorPos.X < 0 && mCharCursorPos.Y < 3)
					{
						mCharCursorPos.X = 2;
					}
					else if (mCharCursorPos.Y == 3)
					{
						mCharCursorPos.X = 1;
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
				{
					// Down from columns 0 and 2 goes past row 2 straight to the button row,
					// because row 3 is entered only in column 1; from column 1 it passes row 3
					// first.
					mCharCursorPos.Y++;
					if (mCharCursorPos.X == 0 || mCharCursorPos.X == 2)
					{
						if (mCharCursorPos.Y > 2)
						{
							mCharCursorPos.Y = 4;
						}
					}
					else if (mCharCursorPos.X == 1 && mCharCursorPos.Y > 3)
					{
						mCharCursorPos.Y = 4;
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
				{
					// Up past row 0 wraps to the button row in every column.
					mCharCursorPos.Y--;
					if (mCharCursorPos.X == 0 || mCharCursorPos.X == 2)
					{
						if (mCharCursorPos.Y < 0)
						{
							mCharCursorPos.Y = 4;
						}
					}
					else if (mCharCursorPos.X == 1 && mCharCursorPos.Y < 0)
					{
						mCharCursorPos.Y = 4;
					}
				}
				// Y == 4 hands control to the buttons: Save (stop 1) is preselected when the
				// loaded entry is ten characters long, otherwise Exit (stop 0).
				if (mCharCursorPos.Y == 4)
				{
					if (mCurrentEntry.ToString().Length == maxCharLength)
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
					int characterIndex = CursorPosToCharacterIndex();
					if (characterIndex != mCharacterCursorGroup.GetCurrentIndex())
					{
						mCharacterCursorGroup.SetCursorAtStop(characterIndex, true);
					}
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						// Writes the selected key into the current slot and moves right, wrapping
						// from slot 9 to 0.
						mSeedField[mFieldIndex].SetText(mCharacterBlocks[characterIndex].GetText());
						mSeedField[mFieldIndex].SetColor(mCharacterBlocks[characterIndex].GetColor());
						mFieldIndex = (mFieldIndex + 1) % mSeedField.Count;
						mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
						THGame.mGame.mAudio.mEnterTextSound.Play();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
					{
						// Fire only moves back one slot, wrapping from 0 to 9; the slot text is
						// left unchanged.
						mFieldIndex--;
						if (mFieldIndex < 0)
						{
							mFieldIndex = mSeedField.Count - 1;
						}
						THGame.mGame.mAudio.mGenericBackSound.Play();
						mFieldCursorGroup.SetCursorAtStop(mFieldIndex);
					}
				}
				break;
			case THSeedSubState.END_EXIT_SELECT:
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
				{
					// Down from the buttons wraps Y from 4 to 0, back to the top keypad row.
					mCharCursorPos.Y++;
					mCharCursorPos.Y %= 5;
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
				{
					// Up from the buttons in column 0 or 2 lands on row 2, skipping row 3, which
					// is entered only in column 1; column 1 goes to row 3.
					if ((mCharCursorPos.X == 0 || mCharCursorPos.X == 2) && mCharCursorPos.Y == 4)
					{
						mCharCursorPos.Y = 2;
					}
					else
					{
						mCharCursorPos.Y--;
						if (mCharCursorPos.Y < 0)
						{
							mCharCursorPos.Y = 4;
						}
					}
				}
				// Any move off the button row returns to keypad editing; the button cursor only
				// updates while Y stays 4.
				if (mCharCursorPos.Y < 4)
				{
					THGame.mGame.mAudio.mGenericSelectSound.Play();
					LeaveEndExitState();
					mSubState = THSeedSubState.EDIT_TEXT;
				}
				else
				{
					mExitEndCursorGroup.Update(elapsedFrames);
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						THUIComponent currentStop2 = mExitEndCursorGroup.GetCurrentStop();
						if (currentStop2 == mExitText)
						{
							THGame.mGame.mAudio.mGenericBackSound.Play();
							LeaveEndExitState();
							EnterSelectEntryState();
						}
						else if (currentStop2 == mApplyText)
						{
							THGame.mGame.mAudio.mGenericBackSound.Play();
							// Apply hands the field's digits to the caller without storing them in
							// a slot.
							mSeed = GetFieldString();
							LeaveEndExitState();
							EnterSelectEntryState();
							return true;
						}
						if (currentStop2 == mEndText)
						{
							string fieldString = GetFieldString();
							// Save stores the field in the selected slot, makes it the current
							// seed and writes Settings.xml, then returns to the list without
							// asking the caller to close.
							if (fieldString.Length == maxCharLength)
							{
								mCurrentEntryTextBlock.SetText(GetDisplaySeed(fieldString));
								THGame.mGame.mAudio.mGenericConfirmSound.Play();
								data.mRandomizerSeeds[mCurrentEntryIndex] = GetFieldString();
								mSeed = data.mRandomizerSeeds[mCurrentEntryIndex];
								THGame.mGame.GetSaveManager().SaveObject(data, "Settings.xml");
								mCurrentEntryTextBlock.SetText(GetFieldString());
								LeaveEndExitState();
								EnterSelectEntryState();
							}
							else
							{
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
						}
					}
					else if (THGame.mGame.mInput.CancelDepressed())
					{
						// Cancel on the buttons returns to the list, dropping the edit.
						LeaveEndExitState();
						EnterSelectEntryState();
					}
				}
				break;
			}
			return false;
		}

		public string GetSeed()
		{
			return mSeed;
		}

		public string SetSeed(string seed)
		{
			return mSeed = seed;
		}

		private string GetFieldString()
		{
			// Concatenates the ten slot texts left to right; with one character per slot the
			// result is ten characters long.
			string text = "";
			for (int i = 0; i < mSeedField.Count; i++)
			{
				text += mSeedField[i].GetText();
			}
			return text;
		}

		public override void Update(float elapsedFrames)
		{
			base.Update(elapsedFrames);
			// The popup is a separate window, so it gets its update here alongside the main
			// window.
			mSeedOptionsWindow.Update(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (mVisible)
			{
				base.Draw(spriteBatch);
				spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				spriteBatch.End();
				// The popup and any confirm box draw after the main window, so they appear on top.
				mSeedOptionsWindow.Draw(spriteBatch);
				if (mConfirmBox != null)
				{
					mConfirmBox.Draw(spriteBatch);
				}
			}
		}
	}
}
