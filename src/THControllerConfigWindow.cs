/*
 * Gamepad remapping window that edits bindings in a working copy of the input settings and applies
 * them only when the player confirms. The constructor builds the title, the navigation frame and
 * the help text, and takes the working copy and a snapshot of the settings for Cancel. Initialize
 * then adds five navigation cursor stops followed by twelve action stops, and CursorPosToIndex
 * relies on that order. GetInput is a three-state machine. It lets the player choose an entry,
 * waits for Jump to be released, then binds the first assignable button held down. Save, Defaults
 * and Cancel push the working copy, built-in defaults or the snapshot into live input.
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
  /// <summary>
  /// Gamepad remapping screen, the sibling of THKeyboardConfigWindow. Edits stay in a temporary
  /// input until Save, and the original settings are snapshotted on construction so Cancel can
  /// restore them. The directions, the inventory shoulders and the right-stick weapon select keep
  /// their fixed buttons.
  /// </summary>
  internal class THControllerConfigWindow : THInputConfigWindow {
    /// <summary>
    /// NAVIGATION_ROWS matches the five stops Initialize adds (Save, Defaults, Cancel, On, Off),
    /// and BUTTON_ROWS is half of mActionOrder's twelve entries. Changing either without changing
    /// the stops makes CursorPosToIndex land on the wrong stop.
    /// </summary>
    private const int NAVIGATION_ROWS = 5;
    private const int BUTTON_ROWS = 6;
    private const int BUTTON_SPACING_Y = 20;
    private const int LABEL_OFFSET_X = 24;
    /// <summary>
    /// Icon names returned by GetButtonIconFromAction are appended to this content path before
    /// loading.
    /// </summary>
    private const string ICON_PATH = "Art/Textures/UI/Input/";

    /// <summary>
    /// Display and cursor order. The first half fills the left column and the rest the right, so
    /// 12 entries give the 6 rows per column the cursor code assumes.
    /// </summary>
    private THInputActions[] mActionOrder =
    {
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
      THInputActions.WeaponQuickSelect1,
      THInputActions.WeaponQuickSelect2,
    };

    /// <summary>
    /// The buttons a binding can be moved to: every button with an icon that is not a direction.
    /// </summary>
    private static readonly Buttons[] ASSIGNABLE_BUTTONS =
    {
      Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
      Buttons.LeftShoulder, Buttons.LeftTrigger, Buttons.RightShoulder, Buttons.RightTrigger,
      Buttons.LeftStick, Buttons.RightStick,
    };

    private ContentManager mContent;
    private THCursorGroup mCursorGroup;
    /// <summary>
    /// Position inside the current group. In BUTTONS, X is the column (0 or 1) and Y the row (0 to
    /// 5). In NAVIGATION, X stays 0 and Y runs 0 to 4.
    /// </summary>
    private Point mCursorPos = Point.Zero;
    /// <summary>
    /// Starts at its default, NAVIGATION (the first enum member), so the cursor opens on Save.
    /// </summary>
    private THControllerConfigWindow.THControllerConfigIconGroups mIconGroup;
    private THControllerConfigWindow.THControllerConfigWindowState mState;

    private THWindowFrame mNavigationFrame;
    private THTextBlock mTitleText;
    private THTextBlock mApplyText;
    private THTextBlock mDefaultsText;
    private THTextBlock mLeftAnalogDPadOn;
    private THTextBlock mLeftAnalogDPadOff;
    private THTextBlock mCancelText;
    private THTextBlock mHelpText;
    /// <summary>
    /// The action that the AWAIT_INPUT_ASSIGNMENT state will bind the next pressed button to.
    /// </summary>
    private THInputActions mCurrentAction = THInputActions.Jump;
    private Dictionary<THInputActions, THUITexturedQuad> mActionToIcon = new Dictionary<THInputActions, THUITexturedQuad>();
    /// <summary>
    /// Built from the settings as they are at construction. Bindings changed here reach live input
    /// only through Save.
    /// </summary>
    private THInput mTempInput;
    /// <summary>
    /// A copy of the settings taken at construction, which RestoreOriginal writes back on Cancel.
    /// </summary>
    private THSettingsData mOrigSettings;

    public THControllerConfigWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
      : base(content, frameSet, bounds, startOpen) {
      this.mContent = content;
      this.mWindowFrame.SetRolloutRate(this.mWindowFrame.GetRolloutRate() * 2f);
      this.mCursorGroup = new THCursorGroup(this);
      this.mCursorGroup.SetEnableDisableSelections(false);
      this.mTitleText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_TITLE"), new Vector2(16f, 16f), 256, false);
      this.AddComponent(this.mTitleText);
      this.mNavigationFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Rectangle(16, 40, 64, 96), true);
      this.AddComponent(this.mNavigationFrame);
      this.mHelpText = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"), new Vector2(0.0f, (float) ((int) bounds.Height - 20)), (int) bounds.Width - 16, false);
      this.mHelpText.SetAlignment(THTextAlignment.Center);
      this.AddComponent(this.mHelpText);
      // Must follow the creation of mHelpText, since it sets that block's visibility. With the
      // default NAVIGATION group the help text starts visible.
      this.SetIconGroup(this.mIconGroup);
      // Created before Initialize, because AddButton calls SetIcon, which reads mTempInput.
      this.mTempInput = new THInput(THGame.mGame.GetSettingsData());
      this.mOrigSettings = new THSettingsData(THGame.mGame.GetSettingsData());
    }

    /// <summary>
    /// Each call adds one cursor stop, so stop indexes follow call order. It returns the label
    /// width so Initialize can place the right column past the widest left label.
    /// </summary>
    public float AddButton(THInputActions action, Vector2 position) {
      THUITexturedQuad icon = new THUITexturedQuad();
      icon.SetPosition(position);
      this.mActionToIcon[action] = icon;
      this.SetIcon(action);
      this.AddComponent(icon);
      Vector2 labelPosition = position;
      labelPosition.X += LABEL_OFFSET_X;
      // The same labels as the keyboard window, with placeholders for abilities not yet acquired.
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
      THTextBlock label = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText(key).ToUpper(), labelPosition, 480, false);
      // Shifts the cursor back by LABEL_OFFSET_X so it sits over the icon rather than the label.
      label.SetCursorOffset(new Vector2(-LABEL_OFFSET_X, 0.0f));
      this.mCursorGroup.AddStop(label);
      return label.GetBounds().Width;
    }

    /// <summary>
    /// Shows the icon of the button the temporary input has for the action; an unbound action
    /// shows none.
    /// </summary>
    private void SetIcon(THInputActions action) {
      string icon = this.mTempInput.GetButtonIconFromAction(action);
      this.mActionToIcon[action].SetTexture(icon == null ? null : this.mContent.Load<Texture2D>(ICON_PATH + icon));
    }

    /// <summary>
    /// The five navigation stops must be added before any AddButton call, because CursorPosToIndex
    /// puts button stops at index 5 and up.
    /// </summary>
    public override void Initialize() {
      this.mCursorGroup.Initialize("CursorSprite");
      Vector2 pos = new Vector2(24f, 48f);
      this.mApplyText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_SAVE"), pos, 480, false);
      pos.Y += 16f;
      this.mDefaultsText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_DEFAULTS"), pos, 480, false);
      pos.Y += 16f;
      this.mCancelText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INPUT_CANCEL"), pos, 480, false);
      pos.Y += 32f;
      THUITexturedQuad thuiTexturedQuad = new THUITexturedQuad(THGame.mGame.mContent, ICON_PATH + "X360LeftAnalogEqualsDPad");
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
      // Enables exactly one of the On/Off entries, the one matching the current
      // mLeftAnalogEqualsDPad setting.
      this.UpdateHighlighting();
      this.mCursorGroup.AddStop(this.mApplyText);
      this.mCursorGroup.AddStop(this.mDefaultsText);
      this.mCursorGroup.AddStop(this.mCancelText);
      this.mCursorGroup.AddStop(this.mLeftAnalogDPadOn);
      this.mCursorGroup.AddStop(this.mLeftAnalogDPadOff);
      // The frame width covers the three navigation labels and the analog icon. The On/Off labels
      // are indented by 12 pixels and are not measured.
      float navWidth = Math.Max(Math.Max(Math.Max(this.mApplyText.GetBounds().Width, this.mDefaultsText.GetBounds().Width), this.mCancelText.GetBounds().Width), thuiTexturedQuad.GetBounds().Width);
      RectangleF navBounds = this.mNavigationFrame.GetBounds();
      // Grows the frame down to just past the Off label when that extends below its initial bottom
      // edge.
      navBounds.Height = Math.Max(pos.Y, navBounds.Bottom) - navBounds.Top;
      navBounds.Width = 8f + navWidth + 8f;
      this.mNavigationFrame.SetBounds(navBounds);
      // Button columns start 24 pixels past the navigation frame, rounded up to a multiple of 8.
      Vector2 origin = new Vector2(THUtil.Ceil(16f + navWidth + 24f, 8f), 40f);
      float widest = 0.0f;
      pos = origin;
      // The first six actions form the left column, and the loop tracks the widest label for
      // spacing the second column.
      for (int index = 0; index < this.mActionOrder.Length / 2; ++index) {
        widest = Math.Max(this.AddButton(this.mActionOrder[index], pos), widest);
        pos.Y += BUTTON_SPACING_Y;
      }
      // For example, a widest label of 70 gives 24 + 70 = 94, which rounds up to 96. Adding 16
      // places the right column 112 pixels past origin.X.
      pos = new Vector2(origin.X + THUtil.Ceil(LABEL_OFFSET_X + widest, 8f) + 16f, origin.Y);
      for (int index = this.mActionOrder.Length / 2; index < this.mActionOrder.Length; ++index) {
        this.AddButton(this.mActionOrder[index], pos);
        pos.Y += BUTTON_SPACING_Y;
      }
    }

    private enum THControllerConfigIconGroups {
      NAVIGATION,
      BUTTONS,
    }

    /// <summary>
    /// The five navigation stops come first, so button stops start at index 5 and run column by
    /// column.
    /// </summary>
    private int CursorPosToIndex(THControllerConfigWindow.THControllerConfigIconGroups iconGroup, Point cursorPos) {
      if (iconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION)
        return cursorPos.Y;
      // For example, column 1, row 2 gives 5 + 6 + 2 = 13. This is the stop added for
      // mActionOrder[8], Drill.
      return NAVIGATION_ROWS + cursorPos.X * BUTTON_ROWS + cursorPos.Y;
    }

    private void SetIconGroup(THControllerConfigWindow.THControllerConfigIconGroups group) {
      this.mIconGroup = group;
      // The help text shows only in the navigation group. In the button group it stays hidden
      // except while a binding is being captured.
      this.mHelpText.SetVisible(group == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION);
    }

    internal void UpdateHighlighting() {
      this.mLeftAnalogDPadOn.SetEnabled(THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad);
      this.mLeftAnalogDPadOff.SetEnabled(!THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad);
    }

    internal void UpdateIcons() {
      foreach (THInputActions action in this.mActionOrder)
        this.SetIcon(action);
    }

    /// <summary>
    /// Writes the snapshot back to Settings.xml and live input. Returns false when an out of disk
    /// space result keeps the window open.
    /// </summary>
    private bool RestoreOriginal() {
      // Writes the snapshot unconditionally, even when nothing was changed, so CheckSaveResult
      // always has a fresh save to inspect.
      THGame.mGame.GetSaveManager().SaveObject(this.mOrigSettings, "Settings.xml");
      THGame.mGame.mInput.LoadButtonSettings(this.mOrigSettings);
      return this.CheckSaveResult();
    }

    private bool CheckSaveResult() {
      // Only a non-Ok result that is still marked dirty is handled, and the flag is cleared so it
      // is reported once. Any failure other than out of disk space counts as success here.
      if (THSaveManager.GetSaveResult() != THSaveResult.Ok && THSaveManager.mSaveResultDirty) {
        THSaveManager.mSaveResultDirty = false;
        if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace) {
          THSaveManager.DisplayOutOfSpaceDialog();
          return false;
        }
      }
      return true;
    }

    public override THInputConfigResult GetInput(float elapsedFrames) {
      switch (this.mState) {
        case THControllerConfigWindow.THControllerConfigWindowState.MAKE_SELECTION:
          // Position and group are remembered so the help text is rewritten only when the
          // selection actually moves.
          Point lastCursorPos = this.mCursorPos;
          THControllerConfigWindow.THControllerConfigIconGroups lastIconGroup = this.mIconGroup;
          // Row count is taken before any movement. Because the four directions are exclusive, a
          // frame either switches group or wraps a row, never both.
          int rows = this.mIconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION ? NAVIGATION_ROWS : BUTTON_ROWS;
          // Moving past the edge of a group jumps to the other group at its top row, as in the
          // keyboard window; rows wrap within the group.
          if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right)) {
            // In BUTTONS, Right from column 1 reaches X = 2 and goes back to navigation row 0.
            // From navigation it enters column 0, row 0.
            ++this.mCursorPos.X;
            if (this.mIconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION) {
              this.mCursorPos = Point.Zero;
              this.SetIconGroup(THControllerConfigWindow.THControllerConfigIconGroups.BUTTONS);
            } else if (this.mCursorPos.X >= 2) {
              this.mCursorPos = Point.Zero;
              this.SetIconGroup(THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION);
            }
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left)) {
            --this.mCursorPos.X;
            if (this.mIconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION) {
              // Left from navigation enters the right button column at its top row.
              this.mCursorPos = new Point(1, 0);
              this.SetIconGroup(THControllerConfigWindow.THControllerConfigIconGroups.BUTTONS);
            } else if (this.mCursorPos.X < 0) {
              this.mCursorPos = Point.Zero;
              this.SetIconGroup(THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION);
            }
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down)) {
            // For example, Down on row 5 of 6 gives (5 + 1) % 6 = 0.
            this.mCursorPos.Y = (this.mCursorPos.Y + 1) % rows;
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up)) {
            // Adding rows before subtracting keeps the value non-negative. Row 0 becomes (0 + 6 -
            // 1) % 6 = 5.
            this.mCursorPos.Y = (this.mCursorPos.Y + rows - 1) % rows;
          }
          int index = this.CursorPosToIndex(this.mIconGroup, this.mCursorPos);
          // Moves the cursor only when the target stop differs, so it is not reset every frame.
          if (index != this.mCursorGroup.GetCurrentIndex())
            this.mCursorGroup.SetCursorAtStop(index, true);
          this.mCursorGroup.Update(elapsedFrames);
          // Among navigation entries only Save, Defaults and Cancel have help text. On and Off
          // clear it.
          if ((lastCursorPos != this.mCursorPos || lastIconGroup != this.mIconGroup) && this.mIconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION) {
            if (this.mCursorGroup.GetCurrentStop() == this.mApplyText)
              this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_SAVE"));
            else if (this.mCursorGroup.GetCurrentStop() == this.mDefaultsText)
              this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_DEFAULTS"));
            else if (this.mCursorGroup.GetCurrentStop() == this.mCancelText)
              this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_CANCEL"));
            else
              this.mHelpText.SetText("");
          }
          // Grapple or Back cancels from either group. If the out of disk dialog appears, the
          // window stays open.
          if (THGame.mGame.mInput.ActionDepressed(THInputActions.Grapple) || THGame.mGame.mInput.ActionDepressed(THInputActions.Back)) {
            if (this.RestoreOriginal())
              return THInputConfigResult.CANCEL;
          } else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump)) {
            if (this.mIconGroup == THControllerConfigWindow.THControllerConfigIconGroups.NAVIGATION) {
              if (this.mCursorGroup.GetCurrentStop() == this.mApplyText) {
                // SaveSettings writes the mappings into the game's settings and Settings.xml; live
                // input is then rebuilt from them.
                this.mTempInput.SaveSettings(THGame.mGame.GetSettingsData());
                THGame.mGame.mInput.LoadButtonSettings(THGame.mGame.GetSettingsData());
                if (this.CheckSaveResult()) {
                  THGame.mGame.mAudio.mGenericConfirmSound.Play();
                  return THInputConfigResult.DONE;
                }
                // The save failed with out of disk space. The mappings are already in live input,
                // but the window stays open.
                THGame.mGame.mAudio.mGenericInvalidSound.Play();
              } else if (this.mCursorGroup.GetCurrentStop() == this.mDefaultsText) {
                // Defaults go into both the working copy and live input at once. Nothing is
                // written to Settings.xml here, so a later Cancel still restores the snapshot.
                THSettingsData defaults = new THSettingsData();
                defaults.InitializeButtonMappings();
                this.mTempInput.LoadButtonSettings(defaults);
                THGame.mGame.mInput.LoadButtonSettings(defaults);
                this.UpdateIcons();
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              } else if (this.mCursorGroup.GetCurrentStop() == this.mCancelText) {
                if (this.RestoreOriginal())
                  return THInputConfigResult.CANCEL;
              } else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOn) {
                // This option writes straight into the game's settings rather than into
                // mTempInput.
                THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = true;
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              } else if (this.mCursorGroup.GetCurrentStop() == this.mLeftAnalogDPadOff) {
                THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad = false;
                THGame.mGame.mAudio.mGenericConfirmSound.Play();
              }
              this.UpdateHighlighting();
            } else if (!THInput.GamePadConnected()) {
              // Without a pad no button can be read, so a binding is not started.
              THGame.mGame.mAudio.mGenericInvalidSound.Play();
            } else {
              THGame.mGame.mAudio.mEnterTextSound.Play();
              // Uses the same column-major layout as CursorPosToIndex, without the five navigation
              // stops. For example, column 1, row 0 gives WeaponQuickSelect1.
              this.mCurrentAction = this.mActionOrder[this.mCursorPos.X * BUTTON_ROWS + this.mCursorPos.Y];
              this.mHelpText.SetText(THGame.mGame.GetText().GetText("INPUT_HELP_MAP"));
              this.mHelpText.SetVisible(true);
              // Capture waits for Jump to be released first, so the button that confirmed the
              // selection is not read back as the new binding.
              this.mState = THControllerConfigWindow.THControllerConfigWindowState.AWAIT_OK_RELEASE;
            }
          }
          break;
        case THControllerConfigWindow.THControllerConfigWindowState.AWAIT_OK_RELEASE:
          // Once Jump is up, any assignable button held in a later frame becomes the binding.
          if (THGame.mGame.mInput.ActionUp(THInputActions.Jump))
            this.mState = THControllerConfigWindow.THControllerConfigWindowState.AWAIT_INPUT_ASSIGNMENT;
          break;
        case THControllerConfigWindow.THControllerConfigWindowState.AWAIT_INPUT_ASSIGNMENT:
          // Reads the raw pad state every frame until some assignable button is down. Back is
          // itself assignable, so nothing cancels a capture in this state.
          GamePadState state = THInput.GetGamePadState();
          // When several buttons are held, the first in ASSIGNABLE_BUTTONS order wins.
          foreach (Buttons button in ASSIGNABLE_BUTTONS) {
            if (state.IsButtonDown(button)) {
              this.mTempInput.MapButtonAction(button, this.mCurrentAction);
              THGame.mGame.mAudio.mGenericConfirmSound.Play();
              this.mHelpText.SetVisible(false);
              // Refreshes all twelve icons, not only the one for mCurrentAction.
              this.UpdateIcons();
              this.mState = THControllerConfigWindow.THControllerConfigWindowState.MAKE_SELECTION;
              // Leaves only the foreach. The break after the loop then leaves the switch.
              break;
            }
          }
          break;
      }
      // Every path that does not return DONE or CANCEL keeps the window open.
      return THInputConfigResult.CONTINUE;
    }

    private enum THControllerConfigWindowState {
      MAKE_SELECTION,
      AWAIT_OK_RELEASE,
      AWAIT_INPUT_ASSIGNMENT,
    }

    public override void Update(float elapsedFrames) {
      // Runs in every state, so the cursor keeps animating while the window waits for a button.
      this.mCursorGroup.Update(elapsedFrames);
      base.Update(elapsedFrames);
    }

    public override void Draw(SpriteBatch spriteBatch) {
      if (!this.mVisible)
        return;
      base.Draw(spriteBatch);
    }
  }
}
