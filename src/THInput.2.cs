/*
 * Turns keyboard, gamepad and touch readings into a per-frame bitmask of game actions, with edge
 * detection, double-tap tracking and an analog drill pressure value. Update reads the devices once
 * per frame, moves the current mask into the last mask, then rebuilds the current mask by looking
 * each action up in the button and key maps; the query methods compare those two masks. The two
 * pairs of dictionaries are kept as inverse one-to-one maps by MapButtonAction and MapKeyAction,
 * which LoadButtonSettings and LoadKeySettings replay from settings and SaveSettings writes back.
 * The chosen gamepad slot and the connection flag are static, so every instance shares them. Icon
 * and key-text tables turn a binding into a display string.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace WelveRex
{
	internal class THInput
	{
		#region Constants

		/// <summary>
		/// Per-axis threshold for treating a stick direction as pressed in UpdateButtonDown, and
		/// the stick-length threshold in GetAnalogValue; it is public, static and writable, so a
		/// change affects every instance at once.
		/// </summary>
		public static float ANALOG_STICK_DEAD_ZONE = 0.35f;

		public static float ACCELEROMETER_DEAD_ZONE = 0.1f;

		/// <summary>
		/// Per-frame ramp rates used when a digital input drives drill pressure: with elapsedFrames
		/// of 1, pressure climbs from 0 to 1 in 5 frames and falls back to 0 in 10.
		/// </summary>
		public static float TRIGGER_ACCELERATION_FACTOR = 0.2f;
		public static float TRIGGER_DECELERATION_FACTOR = 0.1f;

		/// <summary>
		/// Trigger travel below this reads as zero drill pressure.
		/// </summary>
		private const float DRILL_DEAD_ZONE = 0.125f;
		/// <summary>
		/// Rescales the remaining travel so a fully pressed trigger still gives 1: (1.0 - 0.125) *
		/// 1.1428572 = 1.0, while a half-pressed trigger gives (0.5 - 0.125) * 1.1428572, about
		/// 0.43.
		/// </summary>
		private const float DRILL_SCALE = 1.1428572f;//1/(1-DEAD_ZONE)

		#endregion

		#region Fields

		/// <summary>
		/// Static and so shared by all instances; it reads true until the first Update replaces it
		/// with the connection state of the selected pad.
		/// </summary>
		private static bool mGamePadConnected = true;
		/// <summary>
		/// Player slot whose pad is read; GetGamePadState moves it to whichever slot most recently
		/// had a listed button pressed.
		/// </summary>
		private static PlayerIndex mGamePadIndex = PlayerIndex.One;

		/// <summary>
		/// Device snapshots taken at the start of each Update; every query in the same frame reads
		/// these copies rather than the hardware.
		/// </summary>
		public GamePadState mGamePadState;
		public KeyboardState mKeyboardState;
		public TouchCollection mTouchState;

		/// <summary>
		/// Bitmasks of THInputActions flags for this frame and the previous one; the edge tests
		/// compare them bit by bit.
		/// </summary>
		private THInputActions mCurrentDown = 0;
		private THInputActions mLastDown = 0;
		private bool mPaused = false;
		/// <summary>
		/// Snapshot written by Save and read back by Restore.
		/// </summary>
		private THInputActions mSaveLastDown = 0;
		private THInputActions mSaveCurrentDown = 0;
		/// <summary>
		/// Combined drill pressure in the range 0 to 1, the larger of the gamepad value and
		/// mKeyboardDrillPress.
		/// </summary>
		private float mDrillPress;
		/// <summary>
		/// Ramped pressure from the keyboard drill key, kept separately so the gamepad path can
		/// overwrite mDrillPress each frame without losing it.
		/// </summary>
		private float mKeyboardDrillPress;

		/// <summary>
		/// Keyed by single directions and by two-flag diagonal combinations; UpdateDoubleTapState
		/// walks every entry each frame.
		/// </summary>
		private Dictionary<THInputActions, THDoubleTapTracker> mDoubleTapStates;

		// maps buttons to in game action or axis.
		protected Dictionary<Buttons, THInputActions> mButtonToAction = new Dictionary<Buttons, THInputActions>();
		/// <summary>
		/// Inverse of mButtonToAction; MapButtonAction keeps the pair one-to-one, so each button
		/// has at most one action and each action at most one button.
		/// </summary>
		protected Dictionary<THInputActions, Buttons> mActionToButton = new Dictionary<THInputActions, Buttons>();

		/// <summary>
		/// Display name per button, filled once in the constructor.
		/// </summary>
		private Dictionary<Buttons, String> mButtonToIcon;

		protected Dictionary<Keys, THInputActions> mKeyToAction = new Dictionary<Keys, THInputActions>();
		/// <summary>
		/// Keyboard counterpart of the button pair, with the same one-to-one rule kept by
		/// MapKeyAction.
		/// </summary>
		protected Dictionary<THInputActions, Keys> mActionToKey = new Dictionary<THInputActions, Keys>();

		/// <summary>
		/// Short display label for every Keys value; several keys share a label, such as D0 and
		/// NumPad0 both giving "0", so a label cannot be turned back into a key.
		/// </summary>
		private Dictionary<Keys, String> mKeyToText;

		#endregion

		#region Initialization
        /// <summary>
        /// Builds the fixed lookup tables before loading bindings, because LoadButtonSettings and
        /// LoadKeySettings replace the binding dictionaries but never touch the icon, text or
        /// double-tap tables.
        /// </summary>
        public THInput( THSettingsData settings )
		{
            mCurrentDown = 0;
            mLastDown = 0;

            // The diagonal entries use combined flags as keys, and UpdateDoubleTapState only
            // counts them as down when both directions are down together.
            mDoubleTapStates = new Dictionary<THInputActions, THDoubleTapTracker>();
            mDoubleTapStates[THInputActions.Up] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Right] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Up | THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Up | THInputActions.Right] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down | THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down | THInputActions.Right] = new THDoubleTapTracker();

			mButtonToIcon = new Dictionary<Buttons, string>();

			// The controller type is checked only here, so the icon set stays fixed for the life
			// of this instance even if a different pad is connected later.
			if (IsPS4Controller())
			{
				mButtonToIcon[Buttons.DPadUp] = "PS4DPadUp";
				mButtonToIcon[Buttons.DPadDown] = "PS4DPadDown";
				mButtonToIcon[Buttons.DPadLeft] = "PS4DPadLeft";
				mButtonToIcon[Buttons.DPadRight] = "PS4DPadRight";

				mButtonToIcon[Buttons.A] = "CrossButton";
				mButtonToIcon[Buttons.B] = "CircleButton";
				mButtonToIcon[Buttons.X] = "SquareButton";
				mButtonToIcon[Buttons.Y] = "TriangleButton";

				mButtonToIcon[Buttons.Start] = "PS4OptionsButton";
				mButtonToIcon[Buttons.BigButton] = "PS4BigButton";
				mButtonToIcon[Buttons.Back] = "PS4ShareButton";

				mButtonToIcon[Buttons.LeftShoulder] = "L1Button";
				mButtonToIcon[Buttons.LeftTrigger] = "L2Button";
				mButtonToIcon[Buttons.RightShoulder] = "R1Button";
				mButtonToIcon[Buttons.RightTrigger] = "R2Button";

				mButtonToIcon[Buttons.LeftThumbstickUp] = "PS4LeftAnalogUp";
				mButtonToIcon[Buttons.LeftThumbstickDown] = "PS4LeftAnalogDown";
				mButtonToIcon[Buttons.LeftThumbstickLeft] = "PS4LeftAnalogLeft";
				mButtonToIcon[Buttons.LeftThumbstickRight] = "PS4LeftAnalogRight";
				mButtonToIcon[Buttons.LeftStick] = "L3Button";

				mButtonToIcon[Buttons.RightThumbstickUp] = "PS4RightAnalogUp";
				mButtonToIcon[Buttons.RightThumbstickDown] = "PS4RightAnalogDown";
				mButtonToIcon[Buttons.RightThumbstickLeft] = "PS4RightAnalogLeft";
				mButtonToIcon[Buttons.RightThumbstickRight] = "PS4RightAnalogRight";
				mButtonToIcon[Buttons.RightStick] = "R3Button";
			}
			else
			{
				mButtonToIcon[Buttons.DPadUp] = "DPadUp";
				mButtonToIcon[Buttons.DPadDown] = "DPadDown";
				mButtonToIcon[Buttons.DPadLeft] = "DPadLeft";
				mButtonToIcon[Buttons.DPadRight] = "DPadRight";

				mButtonToIcon[Buttons.A] = "AButton";
				mButtonToIcon[Buttons.B] = "BButton";
				mButtonToIcon[Buttons.X] = "XButton";
				mButtonToIcon[Buttons.Y] = "YButton";

				mButtonToIcon[Buttons.Start] = "X360StartButton";
				mButtonToIcon[Buttons.BigButton] = "X360BigButton";
				mButtonToIcon[Buttons.Back] = "X360BackButton";

				mButtonToIcon[Buttons.LeftShoulder] = "LButton";
				mButtonToIcon[Buttons.LeftTrigger] = "LTrigger";
				mButtonToIcon[Buttons.RightShoulder] = "RButton";
				mButtonToIcon[Buttons.RightTrigger] = "RTrigger";

				mButtonToIcon[Buttons.LeftThumbstickUp] = "X360LeftAnalogUp";
				mButtonToIcon[Buttons.LeftThumbstickDown] = "X360LeftAnalogDown";
				mButtonToIcon[Buttons.LeftThumbstickLeft] = "X360LeftAnalogLeft";
				mButtonToIcon[Buttons.LeftThumbstickRight] = "X360LeftAnalogRight";
				mButtonToIcon[Buttons.LeftStick] = "X360LeftAnalogPress";

				mButtonToIcon[Buttons.RightThumbstickUp] = "X360RightAnalogUp";
				mButtonToIcon[Buttons.RightThumbstickDown] = "X360RightAnalogDown";
				mButtonToIcon[Buttons.RightThumbstickLeft] = "X360RightAnalogLeft";
				mButtonToIcon[Buttons.RightThumbstickRight] = "X360RightAnalogRight";
				mButtonToIcon[Buttons.RightStick] = "X360RightAnalogPress";
			}

			mKeyToText = new Dictionary<Keys, string>();
			// Seeds every enum value with its own name so GetTextFromKey has an entry for each
			// defined key; the assignments below then overwrite the names that read poorly.
			foreach (Keys k in (Keys[])Enum.GetValues(typeof(Keys)))
				mKeyToText[k] = k.ToString();

			// Fix keys that .ToString() doesn't produce user-friendly values for
			mKeyToText[Keys.CapsLock] = "CapsL";
			mKeyToText[Keys.Escape] = "Esc";
			mKeyToText[Keys.PageUp] = "PgUp";
			mKeyToText[Keys.PageDown] = "PgDn";
			mKeyToText[Keys.Select] = "Sel";
			mKeyToText[Keys.Execute] = "Exec";
			mKeyToText[Keys.PrintScreen] = "PScrn";
			mKeyToText[Keys.Insert] = "Ins";
			mKeyToText[Keys.Delete] = "Del";
			mKeyToText[Keys.D0] = "0";
			mKeyToText[Keys.D1] = "1";
			mKeyToText[Keys.D2] = "2";
			mKeyToText[Keys.D3] = "3";
			mKeyToText[Keys.D4] = "4";
			mKeyToText[Keys.D5] = "5";
			mKeyToText[Keys.D6] = "6";
			mKeyToText[Keys.D7] = "7";
			mKeyToText[Keys.D8] = "8";
			mKeyToText[Keys.D9] = "9";
			mKeyToText[Keys.LeftWindows] = "LWin";
			mKeyToText[Keys.RightWindows] = "RWin";
			mKeyToText[Keys.NumPad0] = "0";
			mKeyToText[Keys.NumPad1] = "1";
			mKeyToText[Keys.NumPad2] = "2";
			mKeyToText[Keys.NumPad3] = "3";
			mKeyToText[Keys.NumPad4] = "4";
			mKeyToText[Keys.NumPad5] = "5";
			mKeyToText[Keys.NumPad6] = "6";
			mKeyToText[Keys.NumPad7] = "7";
			mKeyToText[Keys.NumPad8] = "8";
			mKeyToText[Keys.NumPad9] = "9";
			mKeyToText[Keys.Multiply] = "*";
			mKeyToText[Keys.Add] = "+";
			mKeyToText[Keys.Separator] = "|";
			mKeyToText[Keys.Subtract] = "-";
			mKeyToText[Keys.Decimal] = ".";
			mKeyToText[Keys.Divide] = "/";
			mKeyToText[Keys.Multiply] = "*";
			mKeyToText[Keys.NumLock] = "NumLk";
			mKeyToText[Keys.Scroll] = "Scrl";
			mKeyToText[Keys.LeftShift] = "LShft";
			mKeyToText[Keys.RightShift] = "RShft";
			mKeyToText[Keys.LeftControl] = "LCtrl";
			mKeyToText[Keys.RightControl] = "RCtrl";
			mKeyToText[Keys.LeftAlt] = "LAlt";
			mKeyToText[Keys.RightAlt] = "RAlt";
			mKeyToText[Keys.BrowserBack] = "Back";
			mKeyToText[Keys.BrowserForward] = "Fwd";
			mKeyToText[Keys.BrowserRefresh] = "Rfsh";
			mKeyToText[Keys.BrowserStop] = "Stop";
			mKeyToText[Keys.BrowserFavorites] = "Fav";
			mKeyToText[Keys.BrowserHome] = "BHome";
			mKeyToText[Keys.VolumeMute] = "Mute";
			mKeyToText[Keys.VolumeDown] = "VolDn";
			mKeyToText[Keys.VolumeUp] = "VolUp";
			mKeyToText[Keys.MediaNextTrack] = "Next";
			mKeyToText[Keys.MediaPreviousTrack] = "Prev";
			mKeyToText[Keys.MediaStop] = "Stop";
			mKeyToText[Keys.LaunchMail] = "Mail";
			mKeyToText[Keys.LaunchApplication1] = "App1";
			mKeyToText[Keys.LaunchApplication2] = "App2";
			mKeyToText[Keys.OemSemicolon] = ";";
			mKeyToText[Keys.OemPlus] = "+";
			mKeyToText[Keys.OemComma] = ",";
			mKeyToText[Keys.OemMinus] = "-";
			mKeyToText[Keys.OemPeriod] = ".";
			mKeyToText[Keys.OemQuestion] = "?";
			mKeyToText[Keys.OemTilde] = "~";
			mKeyToText[Keys.OemOpenBrackets] = "[";
			mKeyToText[Keys.OemPipe] = "|";
			mKeyToText[Keys.OemCloseBrackets] = "]";
			mKeyToText[Keys.OemQuotes] = "\"";
			mKeyToText[Keys.OemBackslash] = "\\";
			mKeyToText[Keys.ProcessKey] = "Proc";
			mKeyToText[Keys.EraseEof] = "EEof";
			mKeyToText[Keys.OemClear] = "Clr";
			mKeyToText[Keys.Pause] = "Paus";
			mKeyToText[Keys.ImeConvert] = "Cvt";
			mKeyToText[Keys.ImeNoConvert] = "NoCvt";
			mKeyToText[Keys.OemAuto] = "Auto";
			mKeyToText[Keys.OemCopy] = "Copy";
			mKeyToText[Keys.OemEnlW] = "EnlW";

			// The button and key maps are independent, so loading one before the other does not
			// change the result.
			LoadButtonSettings(settings);
			LoadKeySettings(settings);
		}
		#endregion

		#region Settings

		/// <summary>
		/// Starts from empty maps and replays the saved mappings in order through MapButtonAction,
		/// so when two entries share a button or an action the later one wins and the earlier
		/// binding is swapped or dropped as that method decides.
		/// </summary>
		internal void LoadButtonSettings(THSettingsData settings)
		{
			mButtonToAction = new Dictionary<Buttons, THInputActions>();
			mActionToButton = new Dictionary<THInputActions, Buttons>();
			foreach (THButtonMapping b in settings.mButtonMappings)
				MapButtonAction(b.mButton, b.mAction);

			// If the default weapon selection keys were changed, they should still work on non-remapped controllers,
			//  so try mapping them
			if (!mActionToButton.ContainsKey(THInputActions.WeaponSelectUp))
				MapButtonAction(Buttons.RightThumbstickUp, THInputActions.WeaponSelectUp);
			// If another action already holds the right-stick direction, MapButtonAction takes it
			// away and, since the weapon action had no button, leaves that other action unbound.
			if (!mActionToButton.ContainsKey(THInputActions.WeaponSelectDown))
				MapButtonAction(Buttons.RightThumbstickDown, THInputActions.WeaponSelectDown);
		}

		/// <summary>
		/// Same replay as LoadButtonSettings, without any fallback bindings.
		/// </summary>
		internal void LoadKeySettings(THSettingsData settings)
		{
			mKeyToAction = new Dictionary<Keys, THInputActions>();
			mActionToKey = new Dictionary<THInputActions, Keys>();
			foreach (THKeyMapping b in settings.mKeyMappings)
				MapKeyAction(b.mKey, b.mAction);
		}

		/// <summary>
		/// Rebuilds both lists from the action-keyed maps, so each action is written once; the
		/// whole settings object is then saved to Settings.xml through the game's save manager.
		/// </summary>
		internal void SaveSettings(THSettingsData settings)
		{
			settings.mButtonMappings = new List<THButtonMapping>();
			foreach (KeyValuePair<THInputActions, Buttons> i in mActionToButton)
			{
				THButtonMapping button = new THButtonMapping(i.Value, i.Key);
				settings.mButtonMappings.Add(button);
			}

			settings.mKeyMappings = new List<THKeyMapping>();
			foreach (KeyValuePair<THInputActions, Keys> i in mActionToKey)
			{
				THKeyMapping key = new THKeyMapping(i.Value, i.Key);
				settings.mKeyMappings.Add(key);
			}

			THGame.mGame.GetSaveManager().SaveObject(settings, "Settings.xml");
		}

		/// <summary>
		/// Binds button to action while keeping both dictionaries exact inverses. Example: with
		/// Jump on A and Fire on B, mapping B to Jump finds Fire on B, gives Fire the button A that
		/// Jump had, then binds B to Jump, leaving Jump on B and Fire on A. If Jump had no button,
		/// Fire is simply left unbound. If B was free, Jump's old button is just released.
		/// </summary>
		internal void MapButtonAction(Buttons button, THInputActions action)
		{
			if (mButtonToAction.ContainsKey(button))
			{
				// The user is pressing a button that is already in use. This would be a conflict. So instead, 
				// swap the controls for the old and new buttons.
				THInputActions oldPushAction = mButtonToAction[button];

				if (mActionToButton.ContainsKey(action))
				{
					// Give the action's previous button to the old action.
					Buttons oldPushKey = mActionToButton[action];
					mButtonToAction[oldPushKey] = oldPushAction;

					// Set the new key to use the old action.
					mActionToButton[oldPushAction] = oldPushKey;
				}
				else
				{
					// The action had no button, so the old action is left unbound.
					mActionToButton.Remove(oldPushAction);
				}

			}
			else if (mActionToButton.ContainsKey(action))
			{
				// The old button is no longer in use so remove it from dictionary.
				Buttons oldButton = mActionToButton[action];
				// Without this removal the old button would still map to the action while the
				// action pointed at the new one.
				mButtonToAction.Remove(oldButton);
			}

			mButtonToAction[button] = action;
			mActionToButton[action] = button;
		}

		/// <summary>
		/// Mirror of MapButtonAction for keys, with the same swap rules.
		/// </summary>
		internal void MapKeyAction(Keys key, THInputActions action)
		{
			if (mKeyToAction.ContainsKey(key))
			{
				// The user is pressing a button that is already in use. This would be a conflict. So instead, 
				// swap the controls for the old and new buttons.
				THInputActions oldPushAction = mKeyToAction[key];

				if (mActionToKey.ContainsKey(action))
				{
					// Give the action's previous key to the old action.
					Keys oldPushKey = mActionToKey[action];
					mKeyToAction[oldPushKey] = oldPushAction;

					// Set the new key to use the old action.
					mActionToKey[oldPushAction] = oldPushKey;
				}
				else
				{
					// The action had no key, so the old action is left unbound.
					mActionToKey.Remove(oldPushAction);
				}

			}
			else if (mActionToKey.ContainsKey(action))
			{
				// The old button is no longer in use so remove it from dictionary.
				Keys oldKey = mActionToKey[action];
                mKeyToAction.Remove(oldKey);
			}

			mKeyToAction[key] = action;
			mActionToKey[action] = key;
		}

		/// <summary>
		/// Compares the GUID string reported for the pad in slot One with a fixed value; pads in
		/// other slots are not checked.
		/// </summary>
		public static bool IsPS4Controller()
		{
			return GamePad.GetGUIDEXT(PlayerIndex.One).Equals("4c05c405");
		}

		public bool IsButtonMapped(THInputActions action)
		{
			return mActionToButton.ContainsKey(action);
		}

		public bool IsButtonMapped(Buttons button)
		{
			return mButtonToAction.ContainsKey(button);
		}

		public bool IsKeyMapped(THInputActions action)
		{
			return mActionToKey.ContainsKey(action);
		}

		public bool IsKeyMapped(Keys Key)
		{
			return mKeyToAction.ContainsKey(Key);
		}

		/// <summary>
		/// Indexes the dictionary directly, so an unmapped action throws KeyNotFoundException;
		/// IsButtonMapped tells whether the lookup will succeed.
		/// </summary>
		public Buttons GetButtonFromAction(THInputActions action)
		{
			return mActionToButton[action];
		}

		public Keys GetKeyFromAction(THInputActions action)
		{
			return mActionToKey[action];
		}

		/// <summary>
		/// Returns null for any button without an entry in the constructor's icon table.
		/// </summary>
		public string GetIconFromButton(Buttons button)
		{
			if (mButtonToIcon.ContainsKey(button))
				return mButtonToIcon[button];

			return null;
		}

		/// <summary>
		/// Null when the action has no button; otherwise whatever GetIconFromButton gives, which
		/// may also be null.
		/// </summary>
		public string GetButtonIconFromAction(THInputActions action)
		{
			if (mActionToButton.ContainsKey(action))
			{
				Buttons j = (Buttons)mActionToButton[action];
				return GetIconFromButton(j);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Returns null only for values not defined in the Keys enum, since the constructor fills
		/// an entry for every defined one.
		/// </summary>
		public string GetTextFromKey(Keys key)
		{
			if (mKeyToText.ContainsKey(key))
				return mKeyToText[key];
			else
				return null;
		}

		/// <summary>
		/// Null when the action has no key bound.
		/// </summary>
		public string GetKeyTextFromAction(THInputActions action)
		{
			if (mActionToKey.ContainsKey(action))
			{
				Keys j = (Keys)mActionToKey[action];
				return GetTextFromKey(j);
			}
			else
			{
				return null;
			}
		}


			#endregion


		#region Helpers
		/// <summary>
		/// Copies both bitmasks, their saved snapshot and the drill pressure; the double-tap
		/// dictionary is assigned by reference, so afterwards both instances update and read the
		/// same trackers.
		/// </summary>
		internal void CopyStateFrom(THInput other)
		{
			mCurrentDown = other.mCurrentDown;
			mLastDown = other.mLastDown;
			mSaveCurrentDown = other.mSaveCurrentDown;
			mSaveLastDown = other.mSaveLastDown;
			mDrillPress = other.mDrillPress;
			mDoubleTapStates = other.mDoubleTapStates;
		}
		#endregion

		#region Updates

		/// <summary>
		/// True if any flag in inputActions is down; passing a combination asks whether at least
		/// one of them is held.
		/// </summary>
		public bool ActionDown(THInputActions inputActions)
		{
			return (mCurrentDown & inputActions) != 0;
		}

		/// <summary>
		/// True only if every flag is down; with an empty mask it is always true.
		/// </summary>
		public bool AllActionsDown(THInputActions inputActions)
		{
			return (mCurrentDown & inputActions) == inputActions;
		}

		/// <summary>
		/// Rising edge: none of the given flags was down last frame and at least one is down now,
		/// so it is true for one Update per press.
		/// </summary>
		public bool ActionDepressed(THInputActions inputAction)
		{
            return ((mLastDown & inputAction) == 0) && ((mCurrentDown & inputAction) != 0);
		}

		/// <summary>
		/// Falling edge: at least one flag was down last frame and none is now.
		/// </summary>
		public bool ActionReleased(THInputActions inputAction)
		{
            return ((mLastDown & inputAction) != 0) && ((mCurrentDown & inputAction) == 0);
		}
		
		/// <summary>
		/// True when none of the flags are down, so for a combination it is not the opposite of
		/// AllActionsDown: holding only one of two flags makes both false.
		/// </summary>
		public bool ActionUp(THInputActions inputActions)
		{
			return (mCurrentDown & inputActions) == 0;
		}

		/// <summary>
		/// False for any action without a tracker, which is every action other than the four
		/// directions and four diagonals.
		/// </summary>
		public bool ActionDoubleTapDown(THInputActions inputAction)
		{
			return mDoubleTapStates.ContainsKey(inputAction) && mDoubleTapStates[inputAction].mState == THDoubleTapState.SecondTap;
		}

		/// <summary>
		/// True only on the Update in which the tracker enters SecondTap, because mLastState holds
		/// the state from before that Update.
		/// </summary>
		public bool ActionDoubleTapPressed(THInputActions inputAction)
		{
			return mDoubleTapStates.ContainsKey(inputAction) && 
				(mDoubleTapStates[inputAction].mState == THDoubleTapState.SecondTap && mDoubleTapStates[inputAction].mLastState != THDoubleTapState.SecondTap);
		}

		/// <summary>
		/// A unified test for if a "confirm" or "OK" button was pressed - check multiple inputs at once as the specific mapping 
		/// here either doesn't matter, or is ok to be fixed
		/// </summary>
		/// <returns>true if the confirm/ok button was depressed, false otherwise.</returns>
		public bool OKDepressed()
		{
			// Reads THGame.mGame.mInput rather than this instance, so it reflects that object's
			// masks whichever instance it is called on.
			return THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || 
					THGame.mGame.mInput.ActionDepressed(THInputActions.Menu);
		}

		/// <summary>
		/// A unified test for if a "Cancel" or "Back" button was pressed - check multiple inputs at once as the specific mapping 
		/// here either doesn't matter, or is ok to be fixed
		/// </summary>
		/// <returns>true if the cancel/back button was depressed, false otherwise.</returns>
		public bool CancelDepressed()
		{
			// Uses this instance's masks.
			return ActionDepressed(THInputActions.Grapple) ||
					ActionDepressed(THInputActions.Back);
		}

		/// <summary>
		/// Adds a flag to the current mask; Update clears the mask at its start, so the flag lasts
		/// only until the next Update.
		/// </summary>
		internal void SetActionDown(THInputActions action)
		{
			mCurrentDown |= action;
		}

		/// <summary>
		/// Snapshots only the two masks; drill pressure and double-tap trackers are not saved.
		/// </summary>
		internal void Save()
		{
			mSaveCurrentDown = mCurrentDown;
			mSaveLastDown = mLastDown;
		}

		internal void Restore()
		{
			mCurrentDown = mSaveCurrentDown;
			mLastDown = mSaveLastDown;
		}

		internal void SetPaused(bool nPaused)
		{
			mPaused = nPaused;
		}

		public bool GetPaused()
		{
			return mPaused;
		}

		/// <summary>
		/// Clears the current mask but keeps mLastDown, so actions held last frame report
		/// ActionReleased.
		/// </summary>
		internal void ClearCurrent()
		{
			mCurrentDown = 0;
		}

		/// <summary>
		/// Clears both masks, so no edge is reported until new input arrives.
		/// </summary>
		internal void Clear()
		{
			mLastDown = mCurrentDown = 0;
		}

		/// <summary>
		/// Does the same shift that Update performs before reading devices, leaving the current
		/// mask empty.
		/// </summary>
		internal void CopyCurrentToLast()
		{
			mLastDown = mCurrentDown;
			mCurrentDown = 0;
		}

		public float GetDrillPress()
		{
			return mDrillPress;
		}

		/// <summary>
		/// Per-tracker state machine counting time in frames. A press from AwaitFirstTap enters
		/// FirstTap; holding 10 or more frames there gives HeldTooLong; releasing earlier enters
		/// Release; pressing again from Release gives SecondTap; staying released 10 or more frames
		/// returns to AwaitFirstTap. Example with 1 frame per call: Right held 3 frames, released
		/// 4, then pressed, reaches SecondTap on that press.
		/// </summary>
		internal void UpdateDoubleTapState(float elapsedFrames)
		{
			// Moving diagonally can register as double tapping all directions - make it not do that by boosting diagonal up and down above left and right
			if (AllActionsDown(THInputActions.Up | THInputActions.Left))
			{
				// Each frame the diagonal is held, both single-direction trackers are sent back to
				// AwaitFirstTap before the loop below, so their frame counts and any earlier tap
				// are discarded.
				mDoubleTapStates[THInputActions.Left].mState = THDoubleTapState.AwaitFirstTap;
				mDoubleTapStates[THInputActions.Up].mState = THDoubleTapState.AwaitFirstTap;
			}
			if (AllActionsDown(THInputActions.Up | THInputActions.Right))
			{
				mDoubleTapStates[THInputActions.Right].mState = THDoubleTapState.AwaitFirstTap;
				mDoubleTapStates[THInputActions.Up].mState = THDoubleTapState.AwaitFirstTap;
			}
			if (AllActionsDown(THInputActions.Down | THInputActions.Left))
			{
				mDoubleTapStates[THInputActions.Left].mState = THDoubleTapState.AwaitFirstTap;
				mDoubleTapStates[THInputActions.Down].mState = THDoubleTapState.AwaitFirstTap;
			}
			if (AllActionsDown(THInputActions.Down | THInputActions.Right))
			{
				mDoubleTapStates[THInputActions.Right].mState = THDoubleTapState.AwaitFirstTap;
				mDoubleTapStates[THInputActions.Down].mState = THDoubleTapState.AwaitFirstTap;
			}

			foreach (KeyValuePair<THInputActions, THDoubleTapTracker> actionPair in mDoubleTapStates)
			{
				THDoubleTapTracker tracker = actionPair.Value;
				// Recorded before any change so ActionDoubleTapPressed can detect the frame of
				// entry into SecondTap.
				tracker.mLastState = tracker.mState;
				// For a diagonal key both flags must be down; when only one of the two is down
				// neither branch runs and the tracker keeps its state and count.
				if (AllActionsDown(actionPair.Key))
				{
					switch (tracker.mState)
					{
						case THDoubleTapState.AwaitFirstTap:
							tracker.mState = THDoubleTapState.FirstTap;
							tracker.mFrames = elapsedFrames;
							break;
						case THDoubleTapState.FirstTap:
							tracker.mFrames += elapsedFrames;
							// Held for 10 frames or more counts as a hold, not a tap, and the
							// tracker waits in HeldTooLong until released.
							if (tracker.mFrames >= 10)
								tracker.mState = THDoubleTapState.HeldTooLong;
							break;
						case THDoubleTapState.Release:
							tracker.mState = THDoubleTapState.SecondTap;
							tracker.mFrames = elapsedFrames;
							break;
						// SecondTap and HeldTooLong just keep counting while held.
						default:
							tracker.mFrames += elapsedFrames;
							break;
					}
				}
				else if (ActionUp(actionPair.Key))
				{
					switch (tracker.mState)
					{
						case THDoubleTapState.FirstTap:
							tracker.mState = THDoubleTapState.Release;
							tracker.mFrames = elapsedFrames;
							break;
						case THDoubleTapState.Release:
							tracker.mFrames += elapsedFrames;
							// The second press must arrive within 10 frames of release or the
							// sequence starts over.
							if (tracker.mFrames >= 10)
								tracker.mState = THDoubleTapState.AwaitFirstTap;
							break;
						// Releasing from SecondTap or HeldTooLong goes straight back to waiting.
						default:
							tracker.mState = THDoubleTapState.AwaitFirstTap;
							break;
					}
				}
			}
		}

		/// <summary>
		/// An action can be set by its button and by its key in the same frame; either source sets
		/// the same bit.
		/// </summary>
		private void UpdateActionDown(THInputActions action)
		{
			if (mActionToButton.ContainsKey(action))
			{
				Buttons button = GetButtonFromAction(action);
				UpdateButtonDown(button, action);
				// With this setting on, a D-pad binding also accepts the matching left-stick
				// direction for the same action.
				if (THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad)
				{
					switch (button)
					{
						case Buttons.DPadUp:
							UpdateButtonDown(Buttons.LeftThumbstickUp, action);
							break;
						case Buttons.DPadDown:
							UpdateButtonDown(Buttons.LeftThumbstickDown, action);
							break;
						case Buttons.DPadRight:
							UpdateButtonDown(Buttons.LeftThumbstickRight, action);
							break;
						case Buttons.DPadLeft:
							UpdateButtonDown(Buttons.LeftThumbstickLeft, action);
							break;
						default:
							break;
					}
				}
			}
			if (mActionToKey.ContainsKey(action))
			{
				Keys key = GetKeyFromAction(action);
				UpdateKeyDown(key, action);
			}
		}

		// Updates a single button.
		private void UpdateButtonDown(Buttons button, THInputActions action)
		{
			// Stick directions are tested per axis against ANALOG_STICK_DEAD_ZONE: a left stick at
			// (0.3, 0.4) sets Up but not Right.
			switch (button)
			{
				case Buttons.LeftThumbstickUp:
					if (mGamePadState.ThumbSticks.Left.Y >= ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.LeftThumbstickDown:
					if (mGamePadState.ThumbSticks.Left.Y <= -ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.LeftThumbstickRight:
					if (mGamePadState.ThumbSticks.Left.X >= ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.LeftThumbstickLeft:
					if (mGamePadState.ThumbSticks.Left.X <= -ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.RightThumbstickUp:
					if (mGamePadState.ThumbSticks.Right.Y >= ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.RightThumbstickDown:
					if (mGamePadState.ThumbSticks.Right.Y <= -ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.RightThumbstickRight:
					if (mGamePadState.ThumbSticks.Right.X >= ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				case Buttons.RightThumbstickLeft:
					if (mGamePadState.ThumbSticks.Right.X <= -ANALOG_STICK_DEAD_ZONE)
						mCurrentDown |= action;
					break;
				// Everything else, including triggers, uses the pad's own IsButtonDown test.
				default:
					if (mGamePadState.IsButtonDown(button))
						mCurrentDown |= action;
					break;
			}
		}

		private void UpdateKeyDown(Keys key, THInputActions action)
		{
			if (mKeyboardState.IsKeyDown(key))
				mCurrentDown |= action;
		}

		/// <summary>
		/// Returns the magnitude along a bound stick direction or the raw trigger value; any other
		/// binding gives 0. The action must have a button bound or the lookup throws.
		/// </summary>
		public float GetAnalogValue(THInputActions action)
		{
			Buttons button = GetButtonFromAction(action);
			switch (button)
			{
				case Buttons.LeftThumbstickUp:
					// Unlike UpdateButtonDown, the dead zone is checked on the whole stick length,
					// then the axis sign picks the direction: at (0.3, 0.2) the length is about
					// 0.36, so Right returns 0.3 even though that axis alone is under 0.35.
					if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Left.Y > 0f)
						return mGamePadState.ThumbSticks.Left.Y;
					break;
				case Buttons.LeftThumbstickDown:
					if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE
					&& mGamePadState.ThumbSticks.Left.Y < 0f)
						return System.Math.Abs(mGamePadState.ThumbSticks.Left.Y);
					break;
				case Buttons.LeftThumbstickRight:
					if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Left.X > 0f)
						return mGamePadState.ThumbSticks.Left.X;
					break;
				case Buttons.LeftThumbstickLeft:
					if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Left.X < 0f)
						return System.Math.Abs(mGamePadState.ThumbSticks.Left.X);
					break;
				case Buttons.RightThumbstickUp:
					if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Right.Y > 0f)
						return mGamePadState.ThumbSticks.Right.Y;
					break;
				case Buttons.RightThumbstickDown:
					if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Right.Y < 0f)
						return System.Math.Abs(mGamePadState.ThumbSticks.Right.Y);
					break;
				case Buttons.RightThumbstickRight:
					if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Right.X > 0f)
						return mGamePadState.ThumbSticks.Right.X;
					break;
				case Buttons.RightThumbstickLeft:
					if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE
						&& mGamePadState.ThumbSticks.Right.X < 0f)
						return System.Math.Abs(mGamePadState.ThumbSticks.Right.X);
					break;
				case Buttons.RightTrigger:
					// Triggers skip the dead zone and return the raw value.
					return mGamePadState.Triggers.Right;
				case Buttons.LeftTrigger:
					return mGamePadState.Triggers.Left;
				default:
					return 0;
			}
			return 0f;
		}

		public static bool GamePadConnected()
		{
			return mGamePadConnected;
		}

		/// <summary>
		/// Starts from the pad in the stored slot, then scans slots One to Four; the first with any
		/// listed button down becomes the stored slot and its state is returned. If none has a
		/// listed button down, the stored slot stays and its state is used. Triggers, the right
		/// stick and stick presses are not listed, so they alone never switch slots. The single |
		/// operators evaluate every IsButtonDown call.
		/// </summary>
		public static GamePadState GetGamePadState()
		{
			GamePadState result = GamePad.GetState(mGamePadIndex, GamePadDeadZone.Circular);
			for (PlayerIndex id = PlayerIndex.One; id <= PlayerIndex.Four; id++)
			{
				GamePadState state = GamePad.GetState(id, GamePadDeadZone.Circular);
				// Can't just check IsConnected since some controllers may be in a weird state.
				//  Also have to check other buttons beyond the directional controls since it's possible
				//  a player has controls that don't include directional buttons
				if (state.IsButtonDown(Buttons.DPadUp) |
					state.IsButtonDown(Buttons.DPadDown) |
					state.IsButtonDown(Buttons.DPadLeft) |
					state.IsButtonDown(Buttons.DPadRight) |
					state.IsButtonDown(Buttons.LeftThumbstickLeft) |
					state.IsButtonDown(Buttons.LeftThumbstickRight) |
					state.IsButtonDown(Buttons.LeftThumbstickUp) |
					state.IsButtonDown(Buttons.LeftThumbstickDown) |
					state.IsButtonDown(Buttons.A) |
					state.IsButtonDown(Buttons.B) |
					state.IsButtonDown(Buttons.X) |
					state.IsButtonDown(Buttons.Y) |
					state.IsButtonDown(Buttons.Back) |
					state.IsButtonDown(Buttons.BigButton) |
					state.IsButtonDown(Buttons.LeftShoulder) |
					state.IsButtonDown(Buttons.RightShoulder) |
					state.IsButtonDown(Buttons.Start))
				{
					mGamePadIndex = id;
					result = state;
					break;
				}
			}

			return result;
		}

		internal void Update(float elapsedFrames)
		{
			mKeyboardState = Keyboard.GetState();
			mGamePadState = GetGamePadState();
			// Sets the static flag shared by all instances.
			mGamePadConnected = mGamePadState.IsConnected;
			mTouchState = TouchPanel.GetState();

			// The mask is shifted before any reading so the edge tests compare this frame with the
			// last one.
			mLastDown = mCurrentDown;
			mCurrentDown = 0;

				// player pressed alt+enter which is the shortcut to quit full screen
				if (mKeyboardState.IsKeyDown(Keys.LeftAlt) || mKeyboardState.IsKeyDown(Keys.RightAlt))
				{
					// Returning here leaves ToggleFullScreen as the only flag this frame and skips
					// the drill and double-tap updates; any other action held last frame therefore
					// reads as released.
					if (mKeyboardState.IsKeyDown(Keys.Enter))
					{
						mCurrentDown |= THInputActions.ToggleFullScreen;
						return;
					}
				}
			
			// While paused the mask stays empty apart from the shortcut above, and drill pressure
			// and double-tap trackers keep their values.
			if (!mPaused)
			{
				// Only the actions listed here are read from the bindings; a bound action missing
				// from this list never becomes down.
				UpdateActionDown(THInputActions.Up);
				UpdateActionDown(THInputActions.Down);
				UpdateActionDown(THInputActions.Left);
				UpdateActionDown(THInputActions.Right);
				UpdateActionDown(THInputActions.Jump);
				UpdateActionDown(THInputActions.Fire);
				UpdateActionDown(THInputActions.Drone);
				UpdateActionDown(THInputActions.Grapple);
				UpdateActionDown(THInputActions.Menu);
				UpdateActionDown(THInputActions.Map);
				UpdateActionDown(THInputActions.GlitchBomb);
				UpdateActionDown(THInputActions.LockPosition);
				UpdateActionDown(THInputActions.Drill);
				UpdateActionDown(THInputActions.AddressDisruptor);
				UpdateActionDown(THInputActions.InventoryLeft);
				UpdateActionDown(THInputActions.InventoryRight);
				UpdateActionDown(THInputActions.WeaponSelectUp);
				UpdateActionDown(THInputActions.WeaponSelectDown);
				UpdateActionDown(THInputActions.WeaponSelectLeft);
				UpdateActionDown(THInputActions.WeaponSelectRight);
				UpdateActionDown(THInputActions.WeaponQuickSelect1);
				UpdateActionDown(THInputActions.WeaponQuickSelect2);
				UpdateActionDown(THInputActions.WeaponQuickSelect3);
				UpdateActionDown(THInputActions.WeaponQuickSelect4);
				UpdateActionDown(THInputActions.WeaponQuickSelect5);
				UpdateActionDown(THInputActions.WeaponQuickSelect6);
				UpdateActionDown(THInputActions.WeaponQuickSelect7);
				UpdateActionDown(THInputActions.WeaponQuickSelect8);
				UpdateActionDown(THInputActions.WeaponQuickSelect9);
				UpdateActionDown(THInputActions.WeaponQuickSelect10);

				// Always allow left and right bumpers for inventory switching, even if they might
				// be assigned to other actions
				if (mGamePadState.IsButtonDown(Buttons.LeftShoulder))
					mCurrentDown |= THInputActions.InventoryLeft;
				// A bumper bound to another action sets both that action and the inventory flag.
				if (mGamePadState.IsButtonDown(Buttons.RightShoulder))
					mCurrentDown |= THInputActions.InventoryRight;

				// Drill must be bound to a button and, further down, to a key, since both lookups
				// index the dictionaries directly. When the button is a trigger its travel is
				// used, trimmed and rescaled by DRILL_DEAD_ZONE and DRILL_SCALE; a trigger at 0.1
				// gives 0.
				if (GetButtonFromAction(THInputActions.Drill) == Buttons.RightTrigger)
				{
					mDrillPress = mGamePadState.Triggers.Right;
					mDrillPress -= DRILL_DEAD_ZONE;
					if (mDrillPress < 0)
						mDrillPress = 0;
					mDrillPress *= DRILL_SCALE;
				}
				else if (GetButtonFromAction(THInputActions.Drill) == Buttons.LeftTrigger)
				{
					mDrillPress = mGamePadState.Triggers.Left;
					mDrillPress -= DRILL_DEAD_ZONE;
					if (mDrillPress < 0)
						mDrillPress = 0;
					mDrillPress *= DRILL_SCALE;
				}
				else
				{
					// Emulate trigger behavior (like for X360 controller) to allow for analog pressure even
					//  for non-analog controllers
					if (ActionDown(THInputActions.Drill))
					{
						// ActionDown here also includes the keyboard key bound to Drill, so that
						// key drives this ramp as well as mKeyboardDrillPress.
						mDrillPress += elapsedFrames * TRIGGER_ACCELERATION_FACTOR;
					}
					else if (mDrillPress > 0)
					{
						mDrillPress -= elapsedFrames * TRIGGER_DECELERATION_FACTOR;
					}

					// Clamping keeps the ramp inside 0 to 1 whatever elapsedFrames is.
					mDrillPress = MathHelper.Clamp(mDrillPress, 0, 1);
				}

				// The keyboard ramp runs on every unpaused frame, even when the gamepad path above
				// read a trigger.
				Keys keyboardDrillKey = GetKeyFromAction(THInputActions.Drill);
				if (mKeyboardState.IsKeyDown(keyboardDrillKey))
				{
					mKeyboardDrillPress += elapsedFrames * TRIGGER_ACCELERATION_FACTOR;
				}
				else if (mKeyboardDrillPress > 0)
				{
					mKeyboardDrillPress -= elapsedFrames * TRIGGER_DECELERATION_FACTOR;
				}

				mKeyboardDrillPress = MathHelper.Clamp(mKeyboardDrillPress, 0, 1);

				// Taking the maximum lets either device supply the pressure without the two adding
				// up.
				mDrillPress = System.Math.Max(mKeyboardDrillPress, mDrillPress);

				// Runs after every action bit for this frame is set, since the trackers read the
				// finished mask.
				UpdateDoubleTapState(elapsedFrames);
			}
		}

		#endregion
	}
}
