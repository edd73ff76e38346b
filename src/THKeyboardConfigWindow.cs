/*
 * Presents a two-pane screen for rebinding keyboard keys to game actions. The left navigation pane
 * has Save, Defaults, Cancel and an ON/OFF choice for the left-analog-equals-D-pad setting; the
 * right pane shows 26 actions in two columns of 13. Key rebinds go into a private THInput
 * (mTempInput) and reach the game's settings data only through Save, while the starting settings
 * kept in mOrigSettings are saved back on cancel. The constructor must run before Initialize,
 * which adds cursor stops in a fixed order that CursorPosToIndex depends on. GetInput is a
 * three-state machine: move and choose, wait for the confirm button's release, then capture the
 * next key pressed.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace WelveRex {
  internal class THKeyboardConfigWindow : THInputConfigWindow {
    /// <summary>
    /// Number of navigation stops; they take cursor-group indices 0 to 4 because Initialize adds
    /// them before any key stop.
    /// </summary>
    private const int NAVIGATION_ROWS = 5;
    /// <summary>
    /// Rows per key column; together with KEY_COLS this has to cover mActionOrder's 26 entries, 13
    /// per column, since Initialize splits the array at Length / 2.
    /// </summary>
    private const int KEY_ROWS = 13;
    private const int KEY_COLS = 2;
    /// <summary>
    /// Padding added on both sides of the widest navigation entry when Initialize sizes the
    /// navigation frame.
    /// </summary>
    private const int FRAME_BORDER = 8;
    private const int KEY_SPACING_X = 30;
    /// <summary>
    /// Vertical step between rows in each key column.
    /// </summary>
    private const int KEY_SPACING_Y = 16;
    /// <summary>
    /// Gap between the first column's rounded row width and the start of the second column.
    /// </summary>
    private const int COLUMN_SPACING = 16;
    private const int TITLE_X = 16;
    private const int TITLE_Y = 16;
    /// <summary>
    /// Initial placement of the navigation frame; Initialize keeps its left and top, replaces its
    /// width, and grows its height if the entries reach below Y 136 (40 + 96).
    /// </summary>
    private const int NAVIGATION_FRAME_X = 16;
    private const int NAVIGATION_FRAME_Y = 40;
    private const int NAVIGATION_FRAME_HEIGHT = 96;
    /// <summary>
    /// Top of both key columns.
    /// </summary>
    private const int KEYS_Y = 24;
    private const string ICON_PATH = "Art/Textures/UI/Input/";

    /// <summary>
    /// Display order of rebindable actions: entries 0-12 fill the first column and 13-25 the
    /// second, so a cursor at column X, row Y selects entry X * 13 + Y.
    /// </summary>
    private THInputActions[] mActionOrder =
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
      THInputActions.WeaponQuickSelect10,
    };

    /// <summary>
    /// Holds every selectable stop in the order it was added; its stop index is what
    /// CursorPosToIndex computes.
    /// </summary>
    private THCursorGroup mCursorGroup;
    /// <summary>
    /// Position inside the current group: X is the column (0 in the navigation pane, 0 or 1 for
    /// keys) and Y the row.
    /// </summary>
    private Point mCursorPos = Point.Zero;
    private THUISprite mCursor;
    private THKeyboardConfigWindow.THKeyboardConfigIconGroups mIconGroup;
    /// <summary>
    /// Current phase of GetInput; starts at MAKE_SELECTION, the enum's first value.
    /// </summary>
    private THKeyboardConfigWindow.THKeyboardConfigWindowState mState;

    private THWindowFrame mNavigationFrame;
    private THTextBlock mTitleText;
    private THTextBlock mApplyText;
    private THTextBlock mDefaultsText;
    private THTextBlock mLeftAnalogDPadOn;
    private THTextBlock mLeftAnalogDPadOff;
    private THTextBlock mCancelText;
    private THTextBlock mHelpText;
    /// <summary>
    /// These and mCurrentKey are overwritten in GetInput before they are read.
    /// </summary>
    private THInputActions mCurrentAction = THInputActions.Up;
    private Keys mCurrentKey = Keys.W;
    /// <summary>
    /// Links each action to the key-name block beside it so UpdateTextBlocks can refresh the shown
    /// key after a rebind or a reset to defaults.
    /// </summary>
    private Dictionary<THInputActions, THTextBlock> mActionToIcon = new Dictionary<THInputActions, THTextBlock>();
    /// <summary>
    /// Set once any key is seen down while awaiting assignment; cleared when a key row is chosen so
    /// the next capture doesn't end at once.
    /// </summary>
    private bool mKeyPressed;
    /// <summary>
    /// Working mappings built from the current settings; rebinds and defaults land here first.
    /// </summary>
    private THInput mTempInput;
    /// <summary>
    /// Copy of the settings taken when the window is built, saved back and reloaded when the player
    /// cancels.
    /// </summary>
    private THSettingsData mOrigSettings;
    private THFont mFont;

    public THKeyboardConfigWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
      : base(content, frameSet, bounds, startOpen) {
      this.mWindowFrame.SetRolloutRate(this.mWindowFrame.GetRolloutRate() * 2f);
      this.mCursorGroup = new THCursorGroup(this);
      this.mCursorGroup.SetEnableDisableSelections(false);
      this.mFont = THGame.mGame.GetSmallFont();
      Vector2 pos = new Vector2(TITLE_X, TITLE_Y);
      this.mTitleText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_TITLE"), pos, 256, false);
      this.AddComponent(this.mTitleText);
      this.mNavigationFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Rectangle(NAVIGATION_FRAME_X, NAVIGATION_FRAME_Y, 64, NAVIGATION_FRAME_HEIGHT), true);
      this.AddComponent(this.mNavigationFrame);
      // Help line sits 20 pixels above the window's bottom and is centred across the width less
      // 16.
      this.mHelpText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"), new Vector2(0.0f, (float) ((int) bounds.Height - 20)), (int) bounds.Width - 16, false);
      this.mHelpText.SetAlignment(THTextAlignment.Center);
      this.AddComponent(this.mHelpText);
      // mIconGroup still holds its default NAVIGATION here, so this just shows the help text;
      // mHelpText must already exist.
      this.SetIconGroup(this.mIconGroup);
      this.mTempInput = new THInput(THGame.mGame.GetSettingsData());
      this.mOrigSettings = new THSettingsData(THGame.mGame.GetSettingsData());
    }

    /// <summary>
    /// Adds one action row: a key-name block at position and a label 38 pixels to its right. Only
    /// the label becomes a cursor stop, offset by -38 so the cursor lands beside the key block.
    /// Returns the label width so Initialize can size the first column.
    /// </summary>
    public float AddKey(THInputActions action, Vector2 position) {
      Keys keyFromAction = this.mTempInput.GetKeyFromAction(action);
      THTextBlock keyBlock = new THTextBlock(this.mFont, this.mTempInput.GetTextFromKey(keyFromAction), position, 64, false);
      keyBlock.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
      // The indexer replaces any block already registered for the same action.
      this.mActionToIcon[action] = keyBlock;
      this.AddComponent(keyBlock);
      Vector2 labelPosition = position;
      labelPosition.X += 38f;
      // Four actions show a placeholder label until their item is acquired; the rest use ACTION_
      // plus the upper-cased enum name, e.g. LockPosition gives ACTION_LOCKPOSITION.
      string key = null;
      if (action == THInputActions.AddressDisruptor && !THGame.mGame.GetSettingsData().IsAcquired("AddressDisruptor1"))
        key = "ACTION_UNKNOWN_1";
      else if (action == THInputActions.Drone && !THGame.mGame.GetSettingsData().IsAcquired("DroneGun"))
        key = "ACTION_UNKNOWN_2";
      else if (action == THInputActions.Grapple && !THGame.mGame.GetSettingsData().IsAcquired("Grapple"))
        key = "ACTION_UNKNOWN_3";
      else if (action == THInputActions.GlitchBomb && !THGame.mGame.GetSettingsData().IsAcquired("GlitchBomb"))
        key = "ACTION_UNKNOWN_4";
      else
        key = "ACTION_" + action.ToString().ToUpperInvariant();
      THTextBlock thtextBlock = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText(key).ToUpper(), labelPosition, 480, false);
      thtextBlock.SetCursorOffset(new Vector2(-38f, 0.0f));
      this.mCursorGroup.AddStop(thtextBlock);
      return thtextBlock.GetBounds().Width;
    }

    /// <summary>
    /// Stop order is fixed here: Save, Defaults, Cancel, ON, OFF (indices 0-4), then the 13
    /// first-column labels (5-17) and the 13 second-column labels (18-30), matching
    /// CursorPosToIndex.
    /// </summary>
    public override void Initialize() {
      this.mCursorGroup.Initialize("CursorSprite");
      this.mCursor = this.mCursorGroup.GetCursor();
      // Navigation entries stack from (24, 48) in 16-pixel steps, with a 32-pixel gap before the
      // D-pad image and 8 pixels after it.
      Vector2 pos = new Vector2(24f, 48f);
      this.mApplyText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_SAVE"), pos, 480, false);
      pos.Y += 16f;
      this.mDefaultsText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_DEFAULTS"), pos, 480, false);
      pos.Y += 16f;
      this.mCancelText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_CANCEL"), pos, 480, false);
      pos.Y += 32f;
      THUITexturedQuad thuiTexturedQuad = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/X360LeftAnalogEqualsDPad");
      thuiTexturedQuad.SetPosition(pos);
      this.AddComponent(thuiTexturedQuad);
      pos.X += 12f;
      pos.Y += thuiTexturedQuad.GetBounds().Height + 8f;
      this.mLeftAnalogDPadOn = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("ON"), pos, 480, false);
      this.mLeftAnalogDPadOn.SetColor(THOptionsState.SELECTION_COLOR);
      pos.Y += 16f;
      this.mLeftAnalogDPadOff = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("OFF"), pos, 480, false);
      this.mLeftAnalogDPadOff.SetColor(THOptionsState.SELECTION_COLOR);
      pos.Y += 16f;
      // Needs both the ON and OFF blocks, so it can't run any earlier.
      this.UpdateHighlighting();
      this.mCursorGroup.AddStop(this.mApplyText);
      this.mCursorGroup.AddStop(this.mDefaultsText);
      this.mCursorGroup.AddStop(this.mCancelText);
      this.mCursorGroup.AddStop(this.mLeftAnalogDPadOn);
      this.mCursorGroup.AddStop(this.mLeftAnalogDPadOff);
      // Widest of the three menu entries and the D-pad image; the ON/OFF entries are not measured.
      float navigationWidth = Math.Max(Math.Max(Math.Max(this.mApplyText.GetBounds().Width, this.mDefaultsText.GetBounds().Width), this.mCancelText.GetBounds().Width), thuiTexturedQuad.GetBounds().Width);
      RectangleF frameBounds = this.mNavigationFrame.GetBounds();
      // Keeps at least the frame's initial bottom and extends it when the stacked entries reach
      // further down.
      float frameBottom = Math.Max(pos.Y, frameBounds.Bottom);
      frameBounds.Height = frameBottom - frameBounds.Top;
      frameBounds.Width = FRAME_BORDER + navigationWidth + FRAME_BORDER;
      this.mNavigationFrame.SetBounds(frameBounds);
      // Key columns start 24 pixels past the navigation width from the frame's left edge, passed
      // through THUtil.Ceil with step 8.
      Vector2 keysOrigin = new Vector2(NAVIGATION_FRAME_X + navigationWidth + 24f, KEYS_Y);
      keysOrigin.X = THUtil.Ceil(keysOrigin.X, 8f);
      float firstColumnWidth = 0.0f;
      pos = new Vector2(keysOrigin.X, keysOrigin.Y);
      // First half of mActionOrder goes down the first column while the widest label is tracked.
      for (int index = 0; index < this.mActionOrder.Length / 2; ++index) {
        THInputActions action = this.mActionOrder[index];
        firstColumnWidth = Math.Max(this.AddKey(action, pos), firstColumnWidth);
        pos.Y += KEY_SPACING_Y;
      }
      // Row width is the 38-pixel key slot plus the widest label, e.g. a widest label of 100 gives
      // 138, which after THUtil.Ceil and COLUMN_SPACING sets the second column's X.
      float firstColumnRowWidth = 38f + firstColumnWidth;
      float secondColumnOffset = THUtil.Ceil(firstColumnRowWidth, 8f);
      pos = new Vector2(keysOrigin.X + secondColumnOffset + COLUMN_SPACING, keysOrigin.Y);
      for (int index = this.mActionOrder.Length / 2; index < this.mActionOrder.Length; ++index) {
        THInputActions action = this.mActionOrder[index];
        this.AddKey(action, pos);
        pos.Y += KEY_SPACING_Y;
      }
    }

    private enum THKeyboardConfigIconGroups {
      NAVIGATION,
      KEYS,
    }

    /// <summary>
    /// Maps a group position to a stop index: navigation rows map straight to 0-4, and a key at
    /// column X, row Y maps to 5 + X * 13 + Y, e.g. column 1, row 2 gives 20, the label of
    /// mActionOrder[15] (InventoryRight).
    /// </summary>
    private int CursorPosToIndex(THKeyboardConfigWindow.THKeyboardConfigIconGroups iconGroup, Point cursorPos) {
      int index;
      if (iconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
        index = cursorPos.Y;
      } else {
        index = NAVIGATION_ROWS;
        index += cursorPos.X * KEY_ROWS + cursorPos.Y;
      }
      return index;
    }

    /// <summary>
    /// Hides the help line while the key columns have focus and shows it for the navigation pane.
    /// </summary>
    private void SetIconGroup(THKeyboardConfigWindow.THKeyboardConfigIconGroups group) {
      this.mIconGroup = group;
      if (group == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS)
        this.mHelpText.SetVisible(false);
      else
        this.mHelpText.SetVisible(true);
    }

    /// <summary>
    /// Enables whichever of ON and OFF matches the live setting and disables the other.
    /// </summary>
    internal void UpdateHighlighting() {
      if (THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad) {
        this.mLeftAnalogDPadOn.SetEnabled(true);
        this.mLeftAnalogDPadOff.SetEnabled(false);
      } else {
        this.mLeftAnalogDPadOn.SetEnabled(false);
        this.mLeftAnalogDPadOff.SetEnabled(true);
      }
    }

    /// <summary>
    /// Rewrites every key block from mTempInput; each action must already be registered by AddKey,
    /// or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    internal void UpdateTextBlocks() {
      for (int index = 0; index < this.mActionOrder.Length; ++index) {
        THInputActions key = this.mActionOrder[index];
        Keys keyFromAction = this.mTempInput.GetKeyFromAction(key);
        this.mActionToIcon[key].SetText(this.mTempInput.GetTextFromKey(keyFromAction));
      }
    }

    /// <summary>
    /// Called per frame; returns DONE after a successful Save, CANCEL after a cancel whose save was
    /// not out of disk space, and CONTINUE otherwise, including while a key is being captured.
    /// </summary>
    public override THInputConfigResult GetInput(float elapsedFrames) {
      switch (this.mState) {
        case THKeyboardConfigWindow.THKeyboardConfigWindowState.MAKE_SELECTION:
          // Snapshot so the help text is refreshed only when the cursor moves or changes group.
          Point previousCursorPos = this.mCursorPos;
          THKeyboardConfigWindow.THKeyboardConfigIconGroups previousIconGroup = this.mIconGroup;
          // At most one direction is handled per call, checked in the order Right, Left, Down, Up.
          if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right)) {
            ++this.mCursorPos.X;
            // The navigation pane is a single column, so any Right move jumps to the first key
            // column, top row.
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              if (this.mCursorPos.X > 0) {
                this.mCursorPos.X = 0;
                this.mCursorPos.Y = 0;
                this.SetIconGroup(THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS);
              }
            } else if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS) {
              // Moving right past the second key column wraps back to the top of the navigation
              // pane.
              if (this.mCursorPos.X >= KEY_COLS) {
                this.mCursorPos.X = 0;
                this.mCursorPos.Y = 0;
                this.SetIconGroup(THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION);
              }
            }
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left)) {
            --this.mCursorPos.X;
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              if (this.mCursorPos.X < 0) {
                // Left from navigation wraps round to the second key column, top row.
                this.mCursorPos.X = 1;
                this.mCursorPos.Y = 0;
                this.SetIconGroup(THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS);
              }
            } else if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS) {
              // Left from the first key column returns to navigation; from the second column it
              // only moves to the first, keeping the row.
              if (this.mCursorPos.X < 0) {
                this.mCursorPos.X = 0;
                this.mCursorPos.Y = 0;
                this.SetIconGroup(THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION);
              }
            }
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down)) {
            ++this.mCursorPos.Y;
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              // Vertical moves wrap inside the group: navigation rows 0-4, key rows 0-12.
              if (this.mCursorPos.Y >= NAVIGATION_ROWS)
                this.mCursorPos.Y = 0;
            } else if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS && this.mCursorPos.Y >= KEY_ROWS)
              this.mCursorPos.Y = 0;
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up)) {
            --this.mCursorPos.Y;
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              if (this.mCursorPos.Y < 0)
                this.mCursorPos.Y = 4;
            } else if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS && this.mCursorPos.Y < 0)
              this.mCursorPos.Y = 12;
          }
          int index = this.CursorPosToIndex(this.mIconGroup, this.mCursorPos);
          // Moves the cursor group only when the computed stop differs from its current one.
          if (index != this.mCursorGroup.GetCurrentIndex())
            this.mCursorGroup.SetCursorAtStop(index, true);
          this.mCursorGroup.Update(elapsedFrames);
          if (previousCursorPos != this.mCursorPos || previousIconGroup != this.mIconGroup) {
            // Only navigation stops set help text; in the key group SetIconGroup has already
            // hidden it.
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              if (this.mCursorGroup.GetCurrentStop() == this.mApplyText)
                this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"));
              else if (this.mCursorGroup.GetCurrentStop() == this.mDefaultsText)
                this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_DEFAULTS"));
              else if (this.mCursorGroup.GetCurrentStop() == this.mCancelText)
                this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_CANCEL"));
              else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOn)
                this.mHelpText.SetText(THGame.mGame.GetText().GetText(""));
              else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOff)
                this.mHelpText.SetText(THGame.mGame.GetText().GetText(""));
              this.mHelpText.SetVisible(true);
            }
          }
          // Grapple or Back cancels from any stop: the starting settings are saved and loaded into
          // live input, which also undoes a Defaults choice.
          if (THGame.mGame.mInput.ActionDepressed(THInputActions.Grapple) || THGame.mGame.mInput.ActionDepressed(THInputActions.Back)) {
            THGame.mGame.GetSaveManager().SaveObject(this.mOrigSettings, "Settings.xml");
            THGame.mGame.mInput.LoadKeySettings(this.mOrigSettings);
            bool displayDialog = true;
            // A failed save result is handled once by clearing its dirty flag; only OutOfDiskSpace
            // keeps the window open by showing its dialog and falling through to CONTINUE, other
            // failures still return CANCEL.
            if (THSaveManager.GetSaveResult() != THSaveResult.Ok && THSaveManager.mSaveResultDirty) {
              THSaveManager.mSaveResultDirty = false;
              if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace) {
                THSaveManager.DisplayOutOfSpaceDialog();
                displayDialog = false;
              }
            }
            if (displayDialog)
              return THInputConfigResult.CANCEL;
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump)) {
            if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.NAVIGATION) {
              if (this.mCursorGroup.GetCurrentStop() == this.mApplyText) {
                // Writes the working mappings into the game's settings and loads them into live
                // input; the save result is checked afterwards.
                this.mTempInput.SaveSettings(THGame.mGame.GetSettingsData());
                THGame.mGame.mInput.LoadKeySettings(THGame.mGame.GetSettingsData());
                bool displayDialog = true;
                if (THSaveManager.GetSaveResult() != THSaveResult.Ok && THSaveManager.mSaveResultDirty) {
                  THSaveManager.mSaveResultDirty = false;
                  if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace) {
                    THSaveManager.DisplayOutOfSpaceDialog();
                    displayDialog = false;
                  }
                }
                if (displayDialog) {
                  THGame.mGame.mAudio.mGenericConfirmSound.Play();
                  return THInputConfigResult.DONE;
                }
                // Reached only when the save ran out of disk space, so the window stays open.
                THGame.mGame.mAudio.mGenericInvalidSound.Play();
              } else if (this.mCursorGroup.GetCurrentStop() == this.mDefaultsText) {
                // Defaults replace both the working and the live mappings but aren't written to
                // settings; a later cancel restores mOrigSettings.
                THSettingsData defaults = new THSettingsData();
                defaults.InitializeKeyMappings();
                this.mTempInput.LoadKeySettings(defaults);
                THGame.mGame.mInput.LoadKeySettings(defaults);
                this.UpdateHighlighting();
                this.UpdateTextBlocks();
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              } else if (this.mCursorGroup.GetCurrentStop() == this.mCancelText) {
                THGame.mGame.GetSaveManager().SaveObject(this.mOrigSettings, "Settings.xml");
                THGame.mGame.mInput.LoadKeySettings(this.mOrigSettings);
                bool displayDialog = true;
                if (THSaveManager.GetSaveResult() != THSaveResult.Ok && THSaveManager.mSaveResultDirty) {
                  THSaveManager.mSaveResultDirty = false;
                  if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace) {
                    THSaveManager.DisplayOutOfSpaceDialog();
                    displayDialog = false;
                  }
                }
                if (displayDialog)
                  return THInputConfigResult.CANCEL;
              }
              else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOn) {
                // The D-pad choice goes straight into the game's settings data, not into
                // mTempInput.
                THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = true;
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              }
              else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOff) {
                THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = false;
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              }
              // Runs after any navigation choice so the ON/OFF enabled state follows the setting.
              this.UpdateHighlighting();
            } else if (this.mIconGroup == THKeyboardConfigWindow.THKeyboardConfigIconGroups.KEYS) {
              // Records the action at X * 13 + Y and waits for Jump's release before capturing, so
              // the confirm press itself isn't taken as the new key.
              THGame.mGame.mAudio.mEnterTextSound.Play();
              int actionIndex = this.mCursorPos.X * KEY_ROWS + this.mCursorPos.Y;
              this.mCurrentAction = this.mActionOrder[actionIndex];
              this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_MAP"));
              this.mHelpText.SetVisible(true);
              this.mKeyPressed = false;
              this.mState = THKeyboardConfigWindow.THKeyboardConfigWindowState.AWAIT_OK_RELEASE;
            }
          }
          break;
        case THKeyboardConfigWindow.THKeyboardConfigWindowState.AWAIT_OK_RELEASE:
          if (THGame.mGame.mInput.ActionUp(THInputActions.Jump)) {
            this.mState = THKeyboardConfigWindow.THKeyboardConfigWindowState.AWAIT_INPUT_ASSIGNMENT;
            break;
          }
          break;
        case THKeyboardConfigWindow.THKeyboardConfigWindowState.AWAIT_INPUT_ASSIGNMENT:
          // Polls player one's keyboard directly instead of the mapped actions, so any key can be
          // bound.
          KeyboardState state = Keyboard.GetState(PlayerIndex.One);
          // Every pressed key overwrites mCurrentKey, so with several held the one last in Keys
          // enumeration order wins.
          foreach (Keys key in Enum.GetValues(typeof (Keys))) {
            if (state.IsKeyDown(key)) {
              this.mCurrentKey = key;
              this.mKeyPressed = true;
            }
          }
          if (this.mKeyPressed) {
            // The binding changes only mTempInput; it reaches the game's settings only through
            // Save.
            this.mTempInput.MapKeyAction(this.mCurrentKey, this.mCurrentAction);
            THGame.mGame.mAudio.mGenericConfirmSound.Play();
            this.mHelpText.SetVisible(false);
            this.UpdateTextBlocks();
            this.mState = THKeyboardConfigWindow.THKeyboardConfigWindowState.MAKE_SELECTION;
            break;
          }
          break;
      }
      return THInputConfigResult.CONTINUE;
    }

    private enum THKeyboardConfigWindowState {
      MAKE_SELECTION,
      AWAIT_OK_RELEASE,
      AWAIT_INPUT_ASSIGNMENT,
    }

    public override void Update(float elapsedFrames) {
      // Updates the cursor group before the base window.
      this.mCursorGroup.Update(elapsedFrames);
      base.Update(elapsedFrames);
    }

    public override void Draw(SpriteBatch spriteBatch) {
      // Skips the base draw entirely while the window is hidden.
      if (!this.mVisible)
        return;
      base.Draw(spriteBatch);
    }
  }
}
