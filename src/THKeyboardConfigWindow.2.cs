/*
 * Runs a keyboard rebinding window with a left column of navigation buttons and two columns of
 * action-to-key rows, all registered as stops in one cursor group. GetInput drives a three-state
 * machine: the player moves and selects stops, then after picking a key row the window waits for
 * the confirm key to be released and captures the next key held down. Edits go into a working
 * THInput copy built from the current settings. Apply writes that copy back, while Cancel or Back
 * re-saves a snapshot of the settings taken in the constructor. Initialize must run before
 * GetInput because it adds every stop and key label that the cursor indexing assumes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	internal class THKeyboardConfigWindow : THInputConfigWindow
	{
		/// <summary>
		/// Two groups share one cursor: NAVIGATION is the single column of Save, Defaults, Cancel
		/// and the two analog options, and KEYS is the two-column grid of bindings.
		/// </summary>
		private enum THKeyboardConfigIconGroups
		{
			NAVIGATION,
			KEYS
		}

		/// <summary>
		/// MAKE_SELECTION handles cursor moves and confirms, AWAIT_OK_RELEASE waits until the
		/// confirm key is up, and AWAIT_INPUT_ASSIGNMENT captures the new key.
		/// </summary>
		private enum THKeyboardConfigWindowState
		{
			MAKE_SELECTION,
			AWAIT_OK_RELEASE,
			AWAIT_INPUT_ASSIGNMENT
		}

		private const int NAVIGATION_ROWS = 5;

		private const int KEY_ROWS = 13;

		private const int KEY_COLS = 2;

		private const int FRAME_BORDER = 8;

		private const int KEY_SPACING_X = 30;

		private const int KEY_SPACING_Y = 16;

		private const int COLUMN_SPACING = 16;

		private const int TITLE_X = 16;

		private const int TITLE_Y = 16;

		private const int NAVIGATION_FRAME_X = 16;

		private const int NAVIGATION_FRAME_Y = 40;

		private const int NAVIGATION_FRAME_HEIGHT = 96;

		private const int KEYS_Y = 40;

		private const string ICON_PATH = "Art/Textures/UI/Input/";

		/// <summary>
		/// X is the column and Y is the row within the current icon group; both are reset to 0
		/// whenever the group changes.
		/// </summary>
		private Point mCursorPos = Point.Zero;

		private THCursorGroup mCursorGroup;

		private THWindowFrame mNavigationFrame;

		private THTextBlock mTitleText;

		private THTextBlock mApplyText;

		private THTextBlock mDefaultsText;

		private THTextBlock mLeftAnalogDPadOn;

		private THTextBlock mLeftAnalogDPadOff;

		private THTextBlock mCancelText;

		private THTextBlock mHelpText;

		private THUISprite mCursor;

		/// <summary>
		/// Order sets the layout. The first half (13 actions) fills key column 0 and the rest fill
		/// column 1, so a key cell maps back to mActionOrder[X * 13 + Y].
		/// </summary>
		private THInputActions[] mActionOrder = new THInputActions[26]
		{
			THInputActions.Up,
			THInputActions.Down,
			THInputActions.Left,
			THInputActions.Right,
			THInputActions.Jump,
			THInputActions.Fire,
			THInputActions.Drone,
			THInputActions.Grapple,
			THInputActions.Menu,
			THInputActions.Map,
			THInputActions.GlitchBomb,
			THInputActions.LockPosition,
			THInputActions.Drill,
			THInputActions.AddressDisruptor,
			THInputActions.InventoryLeft,
			THInputActions.InventoryRight,
			THInputActions.WeaponQuickSelect1,
			THInputActions.WeaponQuickSelect2,
			THInputActions.WeaponQuickSelect3,
			THInputActions.WeaponQuickSelect4,
			THInputActions.WeaponQuickSelect5,
			THInputActions.WeaponQuickSelect6,
			THInputActions.WeaponQuickSelect7,
			THInputActions.WeaponQuickSelect8,
			THInputActions.WeaponQuickSelect9,
			THInputActions.WeaponQuickSelect10
		};

		private THInputActions mCurrentAction = THInputActions.Up;

		private Keys mCurrentKey = Keys.W;

		private THKeyboardConfigIconGroups mIconGroup;

		private THKeyboardConfigWindowState mState;

		/// <summary>
		/// Set only once a key is found down while awaiting assignment; it is cleared before each
		/// capture so an old press cannot map instantly.
		/// </summary>
		private bool mKeyPressed;

		/// <summary>
		/// Working copy of the bindings that the grid edits; it reaches the game's settings only
		/// through Save.
		/// </summary>
		private THInput mTempInput;

		/// <summary>
		/// Snapshot of the settings when the window was built, written back to disk and live input
		/// on Cancel or Back.
		/// </summary>
		private THSettingsData mOrigSettings;

		private THFont mFont;

		/// <summary>
		/// Lets UpdateTextBlocks refresh each action's key text after a remap or a reset to
		/// defaults.
		/// </summary>
		private System.Collections.Generic.Dictionary<THInputActions, THTextBlock> mActionToIcon = new System.Collections.Generic.Dictionary<THInputActions, THTextBlock>();

		public THKeyboardConfigWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
			: base(content, frameSet, bounds, startOpen)
		{
			// Doubles the base frame's rollout rate for this window.
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2f);
			mCursorGroup = new THCursorGroup(this);
			mCursorGroup.SetEnableDisableSelections(false);
			mFont = THGame.mGame.GetFont6x6();
			Vector2 position = new Vector2(16f, 16f);
			mTitleText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("INPUT_TITLE"), position, 256);
			AddComponent(mTitleText);
			mNavigationFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new RectangleF(16f, 40f, 64f, 96f));
			AddComponent(mNavigationFrame);
			// Sits 16 pixels above the bottom of the window and is centered within the window
			// width minus 16.
			mHelpText = new THTextBlock(mFont, THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"), new Vector2(0f, (int)bounds.Height - 16), (int)bounds.Width - 16);
			mHelpText.SetAlignment(THTextAlignment.Center);
			AddComponent(mHelpText);
			// Needs mHelpText to exist already; with the default NAVIGATION group this makes the
			// help line visible.
			SetIconGroup(mIconGroup);
			mTempInput = new THInput(THGame.mGame.GetSettingsData());
			mOrigSettings = new THSettingsData(THGame.mGame.GetSettingsData());
		}

		/// <summary>
		/// Adds one binding row: the key name drawn at position and the action label 38 pixels to
		/// its right. The label becomes the cursor stop, and its -38 offset puts the cursor beside
		/// the key text. Returns the label width so Initialize can size the column.
		/// </summary>
		public float AddKey(THInputActions action, Vector2 position)
		{
			Keys keyFromAction = mTempInput.GetKeyFromAction(action);
			THTextBlock tHTextBlock = new THTextBlock(mFont, mTempInput.GetTextFromKey(keyFromAction), position, 64);
			tHTextBlock.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
			mActionToIcon[action] = tHTextBlock;
			AddComponent(tHTextBlock);
			Vector2 position2 = position;
			position2.X += 38f;
			string infoIDFromAction;
			// Actions tied to items the player has not acquired get placeholder text IDs instead
			// of their real names.
			if (action == THInputActions.AddressDisruptor && !THGame.mGame.GetSettingsData().IsAcquired("AddressDisruptor1"))
			{
				infoIDFromAction = "ACTION_UNKNOWN_1";
			}
			else if (action == THInputActions.Drone && !THGame.mGame.GetSettingsData().IsAcquired("DroneGun"))
			{
				infoIDFromAction = "ACTION_UNKNOWN_2";
			}
			else if (action == THInputActions.Grapple && !THGame.mGame.GetSettingsData().IsAcquired("Grapple"))
			{
				infoIDFromAction = "ACTION_UNKNOWN_3";
			}
			else if (action == THInputActions.GlitchBomb && !THGame.mGame.GetSettingsData().IsAcquired("GlitchBomb"))
			{
				infoIDFromAction = "ACTION_UNKNOWN_4";
			}
			else
			{
				// For example, InventoryLeft becomes the text ID ACTION_INVENTORYLEFT.
				infoIDFromAction = "ACTION_" + action.ToString().ToUpperInvariant();
			}
			THTextBlock tHTextBlock2 = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText(infoIDFromAction).ToUpper(), position2, 480);
			tHTextBlock2.SetCursorOffset(new Vector2(-38f, 0f));
			mCursorGroup.AddStop(tHTextBlock2);
			return tHTextBlock2.GetBounds().Width;
		}

		/// <summary>
		/// Stops are added in a fixed order: the five navigation entries become indices 0 to 4,
		/// then key rows follow from index 5. CursorPosToIndex depends on that order.
		/// </summary>
		public override void Initialize()
		{
			mCursorGroup.Initialize("CursorSprite");
			mCursor = mCursorGroup.GetCursor();
			Vector2 position = new Vector2(24f, 48f);
			mApplyText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("INPUT_SAVE"), position, 480);
			position.Y += 16f;
			mDefaultsText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("INPUT_DEFAULTS"), position, 480);
			position.Y += 16f;
			mCancelText = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("INPUT_CANCEL"), position, 480);
			position.Y += 32f;
			THUITexturedQuad tHUITexturedQuad = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/X360LeftAnalogEqualsDPad");
			tHUITexturedQuad.SetPosition(position);
			AddComponent(tHUITexturedQuad);
			position.X += 12f;
			position.Y += tHUITexturedQuad.GetBounds().Height + 8f;
			mLeftAnalogDPadOn = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("ON"), position, 480);
			mLeftAnalogDPadOn.SetColor(THOptionsState.SELECTION_COLOR);
			position.Y += 16f;
			mLeftAnalogDPadOff = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("OFF"), position, 480);
			mLeftAnalogDPadOff.SetColor(THOptionsState.SELECTION_COLOR);
			position.Y += 16f;
			UpdateHighlighting();
			mCursorGroup.AddStop(mApplyText);
			mCursorGroup.AddStop(mDefaultsText);
			mCursorGroup.AddStop(mCancelText);
			mCursorGroup.AddStop(mLeftAnalogDPadOn);
			mCursorGroup.AddStop(mLeftAnalogDPadOff);
			// The widest navigation entry sets the frame width and the x position of the key
			// columns.
			float num = Math.Max(Math.Max(Math.Max(mApplyText.GetBounds().Width, mDefaultsText.GetBounds().Width), mCancelText.GetBounds().Width), tHUITexturedQuad.GetBounds().Width);
			RectangleF bounds = mNavigationFrame.GetBounds();
			// The frame never shrinks below its constructed 96-pixel height, but it grows when the
			// analog option entries extend past it.
			float num2 = Math.Max(position.Y, bounds.Bottom);
			bounds.Height = num2 - bounds.Top;
			bounds.Width = 8f + num + 8f;
			mNavigationFrame.SetBounds(bounds);
			// Key columns start 24 pixels past the navigation content, snapped with THUtil.Ceil to
			// a step of 8. For example, a widest entry of 56 gives 16 + 56 + 24 = 96.
			Vector2 vector = new Vector2(16f + num + 24f, 40f);
			vector.X = THUtil.Ceil(vector.X, 8f);
			float num3 = 0f;
			position = new Vector2(vector.X, vector.Y);
			for (int i = 0; i < mActionOrder.Length / 2; i++)
			{
				THInputActions action = mActionOrder[i];
				float num4 = AddKey(action, position);
				num3 = Math.Max(num4, num3);
				position.Y += 16f;
			}
			// Column 1 starts after column 0's label width plus the 38-pixel key area, snapped
			// with THUtil.Ceil to a step of 8, plus 16 pixels of spacing.
			num3 = 38f + num3;
			num3 = THUtil.Ceil(num3, 8f);
			float num5 = 0f;
			position = new Vector2(vector.X + num3 + 16f, vector.Y);
			for (int j = mActionOrder.Length / 2; j < mActionOrder.Length; j++)
			{
				THInputActions action2 = mActionOrder[j];
				float num6 = AddKey(action2, position);
				num5 = Math.Max(num6, num5);
				position.Y += 16f;
			}
			num5 = 38f + num5;
			num5 = THUtil.Ceil(num5, 8f);
		}

		/// <summary>
		/// Turns the cursor position into a cursor-group stop index. In NAVIGATION the index is the
		/// row. For KEYS, the five navigation stops come first, so the index is 5 + X * 13 + Y;
		/// X=1, Y=2 gives 20, the InventoryRight row.
		/// </summary>
		private int CursorPosToIndex(THKeyboardConfigIconGroups iconGroup, Point cursorPos)
		{
			int num;
			if (iconGroup == THKeyboardConfigIconGroups.NAVIGATION)
			{
				num = cursorPos.Y;
			}
			else
			{
				num = 5;
				num += cursorPos.X * 13;
				num += cursorPos.Y;
			}
			return num;
		}

		/// <summary>
		/// The help line is hidden while browsing key rows and shown in the navigation column.
		/// </summary>
		private void SetIconGroup(THKeyboardConfigIconGroups group)
		{
			mIconGroup = group;
			if (group == THKeyboardConfigIconGroups.KEYS)
			{
				mHelpText.SetVisible(false);
			}
			else
			{
				mHelpText.SetVisible(true);
			}
		}

		/// <summary>
		/// Enables only the ON or OFF entry that matches the current left-analog setting, so the
		/// active choice stands out.
		/// </summary>
		internal void UpdateHighlighting()
		{
			if (THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad)
			{
				mLeftAnalogDPadOn.SetEnabled(true);
				mLeftAnalogDPadOff.SetEnabled(false);
			}
			else
			{
				mLeftAnalogDPadOn.SetEnabled(false);
				mLeftAnalogDPadOff.SetEnabled(true);
			}
		}

		/// <summary>
		/// Rereads every action's key from the working input, so duplicates or defaults changed by
		/// a remap also show.
		/// </summary>
		internal void UpdateTextBlocks()
		{
			for (int i = 0; i < mActionOrder.Length; i++)
			{
				THInputActions action = mActionOrder[i];
				Keys keyFromAction = mTempInput.GetKeyFromAction(action);
				THTextBlock tHTextBlock = mActionToIcon[action];
				tHTextBlock.SetText(mTempInput.GetTextFromKey(keyFromAction));
			}
		}

		public override THInputConfigResult GetInput(float elapsedFrames)
		{
			switch (mState)
			{
			case THKeyboardConfigWindowState.MAKE_SELECTION:
				// Position and group before this frame's movement; they are compared after the
				// move to decide whether the help text must change.
				Point point = mCursorPos;
				THKeyboardConfigIconGroups tHKeyboardConfigIconGroups = mIconGroup;
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
				{
					mCursorPos.X++;
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						// The navigation column has a single column, so Right always leaves it and
						// lands in key column 0, row 0.
						if (mCursorPos.X > 0)
						{
							mCursorPos.X = 0;
							mCursorPos.Y = 0;
							SetIconGroup(THKeyboardConfigIconGroups.KEYS);
						}
					}
					else if (mIconGroup == THKeyboardConfigIconGroups.KEYS && mCursorPos.X >= 2)
					{
						mCursorPos.X = 0;
						mCursorPos.Y = 0;
						SetIconGroup(THKeyboardConfigIconGroups.NAVIGATION);
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
				{
					mCursorPos.X--;
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						if (mCursorPos.X < 0)
						{
							// Left from navigation wraps into the right key column (X=1), row 0.
							mCursorPos.X = 1;
							mCursorPos.Y = 0;
							SetIconGroup(THKeyboardConfigIconGroups.KEYS);
						}
					}
					else if (mIconGroup == THKeyboardConfigIconGroups.KEYS && mCursorPos.X < 0)
					{
						mCursorPos.X = 0;
						mCursorPos.Y = 0;
						SetIconGroup(THKeyboardConfigIconGroups.NAVIGATION);
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
				{
					mCursorPos.Y++;
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						// Rows wrap: 0 to 4 in navigation and 0 to 12 in keys, in both directions.
						if (mCursorPos.Y >= 5)
						{
							mCursorPos.Y = 0;
						}
					}
					else if (mIconGroup == THKeyboardConfigIconGroups.KEYS && mCursorPos.Y >= 13)
					{
						mCursorPos.Y = 0;
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
				{
					mCursorPos.Y--;
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						if (mCursorPos.Y < 0)
						{
							mCursorPos.Y = 4;
						}
					}
					else if (mIconGroup == THKeyboardConfigIconGroups.KEYS && mCursorPos.Y < 0)
					{
						mCursorPos.Y = 12;
					}
				}
				int num = CursorPosToIndex(mIconGroup, mCursorPos);
				// Moves the cursor only when the computed stop differs, so a frame with no
				// movement leaves the cursor group alone.
				if (num != mCursorGroup.GetCurrentIndex())
				{
					mCursorGroup.SetCursorAtStop(num, true);
				}
				mCursorGroup.Update(elapsedFrames);
				if (point != mCursorPos || tHKeyboardConfigIconGroups != mIconGroup)
				{
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						if (mCursorGroup.GetCurrentStop() == mApplyText)
						{
							mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"));
						}
						else if (mCursorGroup.GetCurrentStop() == mDefaultsText)
						{
							mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_DEFAULTS"));
						}
						else if (mCursorGroup.GetCurrentStop() == mCancelText)
						{
							mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_CANCEL"));
						}
						else if (mCursorGroup.GetCurrentStop() == mLeftAnalogDPadOn)
						{
							mHelpText.SetText(THGame.mGame.GetText().GetText(""));
						}
						else if (mCursorGroup.GetCurrentStop() == mLeftAnalogDPadOff)
						{
							mHelpText.SetText(THGame.mGame.GetText().GetText(""));
						}
						mHelpText.SetVisible(true);
					}
				}
				// Back or Grapple acts like Cancel: it re-saves and reloads the snapshot. If a
				// pending out-of-disk-space result is reported, the dialog is shown and the window
				// stays open.
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Grapple) || THGame.mGame.mInput.ActionDepressed(THInputActions.Back))
				{
					THGame.mGame.GetSaveManager().SaveObject(mOrigSettings, "Settings.xml");
					THGame.mGame.mInput.LoadKeySettings(mOrigSettings);
					bool flag = true;
					// The dirty flag is cleared once handled, so one save failure produces only
					// one dialog.
					if (THSaveManager.GetSaveResult() != 0 && THSaveManager.mSaveResultDirty)
					{
						THSaveManager.mSaveResultDirty = false;
						if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
						{
							THSaveManager.DisplayOutOfSpaceDialog();
							flag = false;
						}
					}
					if (flag)
					{
						return THInputConfigResult.CANCEL;
					}
				}
				else
				{
					if (!THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						break;
					}
					if (mIconGroup == THKeyboardConfigIconGroups.NAVIGATION)
					{
						if (mCursorGroup.GetCurrentStop() == mApplyText)
						{
							// Writes the working bindings into the game's settings and reloads
							// live input from them. Only when no out-of-space failure is pending
							// does it confirm and return DONE.
							mTempInput.SaveSettings(THGame.mGame.GetSettingsData());
							THGame.mGame.mInput.LoadKeySettings(THGame.mGame.GetSettingsData());
							bool flag2 = true;
							if (THSaveManager.GetSaveResult() != 0 && THSaveManager.mSaveResultDirty)
							{
								THSaveManager.mSaveResultDirty = false;
								if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
								{
									THSaveManager.DisplayOutOfSpaceDialog();
									flag2 = false;
								}
							}
							if (flag2)
							{
								THGame.mGame.mAudio.mGenericConfirmSound.Play();
								return THInputConfigResult.DONE;
							}
							THGame.mGame.mAudio.mGenericInvalidSound.Play();
						}
						else if (mCursorGroup.GetCurrentStop() == mDefaultsText)
						{
							// Defaults are applied at once to both the working copy and the game's
							// live input; Cancel can still restore the snapshot.
							THSettingsData tHSettingsData = new THSettingsData();
							tHSettingsData.InitializeKeyMappings();
							mTempInput.LoadKeySettings(tHSettingsData);
							THGame.mGame.mInput.LoadKeySettings(tHSettingsData);
							UpdateHighlighting();
							UpdateTextBlocks();
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
						}
						else if (mCursorGroup.GetCurrentStop() == mCancelText)
						{
							THGame.mGame.GetSaveManager().SaveObject(mOrigSettings, "Settings.xml");
							THGame.mGame.mInput.LoadKeySettings(mOrigSettings);
							bool flag3 = true;
							if (THSaveManager.GetSaveResult() != 0 && THSaveManager.mSaveResultDirty)
							{
								THSaveManager.mSaveResultDirty = false;
								if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
								{
									THSaveManager.DisplayOutOfSpaceDialog();
									flag3 = false;
								}
							}
							if (flag3)
							{
								return THInputConfigResult.CANCEL;
							}
						}
						else if (mCursorGroup.GetCurrentStop() == mLeftAnalogDPadOn)
						{
							// The analog option changes the game's settings object directly rather
							// than the working input copy.
							THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = true;
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
						}
						else if (mCursorGroup.GetCurrentStop() == mLeftAnalogDPadOff)
						{
							THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = false;
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
						}
						UpdateHighlighting();
					}
					else if (mIconGroup == THKeyboardConfigIconGroups.KEYS)
					{
						THGame.mGame.mAudio.mEnterTextSound.Play();
						// Same cell-to-action mapping as CursorPosToIndex without the navigation
						// offset; X=1, Y=0 selects AddressDisruptor.
						int num2 = mCursorPos.X * 13 + mCursorPos.Y;
						mCurrentAction = mActionOrder[num2];
						mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_MAP"));
						mHelpText.SetVisible(true);
						mKeyPressed = false;
						// Waiting for the confirm key to be released stops that same key from
						// being captured as the new binding.
						mState = THKeyboardConfigWindowState.AWAIT_OK_RELEASE;
					}
				}
				break;
			case THKeyboardConfigWindowState.AWAIT_OK_RELEASE:
				if (THGame.mGame.mInput.ActionUp(THInputActions.Jump))
				{
					mState = THKeyboardConfigWindowState.AWAIT_INPUT_ASSIGNMENT;
				}
				break;
			case THKeyboardConfigWindowState.AWAIT_INPUT_ASSIGNMENT:
			{
				// Every key value is tested, so when several keys are held the one latest in
				// Enum.GetValues order wins.
				KeyboardState state = Keyboard.GetState();
				Keys[] array = (Keys[])Enum.GetValues(typeof(Keys));
				foreach (Keys keys in array)
				{
					if (state.IsKeyDown(keys))
					{
						mCurrentKey = keys;
						mKeyPressed = true;
					}
				}
				if (mKeyPressed)
				{
					// A remap changes only the working input; the game sees it after Save.
					mTempInput.MapKeyAction(mCurrentKey, mCurrentAction);
					THGame.mGame.mAudio.mGenericConfirmSound.Play();
					mHelpText.SetVisible(false);
					UpdateTextBlocks();
					mState = THKeyboardConfigWindowState.MAKE_SELECTION;
				}
				break;
			}
			}
			return THInputConfigResult.CONTINUE;
		}

		/// <summary>
		/// Advances the cursor group every frame, including the waiting states where GetInput does
		/// not update it.
		/// </summary>
		public override void Update(float elapsedFrames)
		{
			mCursorGroup.Update(elapsedFrames);
			base.Update(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (mVisible)
			{
				base.Draw(spriteBatch);
			}
		}
	}
}
