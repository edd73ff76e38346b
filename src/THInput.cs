/*
 * Turns keyboard and gamepad polling into a per-frame bit set of game actions, with edge
 * detection, double-tap tracking for directions and an analog drill value, and keeps the player's
 * button and key bindings along with the icon and label text shown for them. Update is the frame
 * entry point: it shifts keyboard and action state from the previous frame, picks the active pad,
 * ORs in each action whose bound button or key is down through UpdateActionDown, then computes the
 * drill press and advances the double-tap trackers. Query methods such as ActionDown and
 * ActionDepressed read only the two flag sets Update leaves behind, so they answer for the current
 * frame until the next Update. Bindings live in paired dictionaries that MapButtonAction and
 * MapKeyAction keep as one-to-one inverses, loaded from and written back to the settings object.
 * The chosen pad slot and its connected flag are static, so every instance shares them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using WelveRex.Source.Engine;

namespace WelveRex
{
    internal class THInput
    {
        /// <summary>
        /// Applied per axis when deciding whether a stick direction counts as held, and to the
        /// stick's full length in GetAnalogValue; public and static, so a change affects every
        /// instance at once.
        /// </summary>
        public static float ANALOG_STICK_DEAD_ZONE = 0.35f;
        public static float ACCELEROMETER_DEAD_ZONE = 0.1f;
        /// <summary>
        /// Keyboard and digital drill ramp rates per elapsed frame: at 0.2 a held drill reaches 1.0
        /// after 5 frames of elapsedFrames 1, and at the 0.1 decay it falls back to 0 after 10.
        /// </summary>
        public static float TRIGGER_ACCELERATION_FACTOR = 0.2f;
        public static float TRIGGER_DECELERATION_FACTOR = 0.1f;
        /// <summary>
        /// Trigger travel ignored for the drill; DRILL_SCALE stretches the rest back to 0..1. A
        /// full trigger gives (1 - 0.125) * 1.1428572 ≈ 1.0, and a half press gives 0.375 *
        /// 1.1428572 ≈ 0.43.
        /// </summary>
        const float DRILL_DEAD_ZONE = 0.125f;
        const float DRILL_SCALE = 1.1428572f;

        /// <summary>
        /// Pad snapshot taken by Update from GetGamePadState; the stick, trigger and button queries
        /// below read this copy, not the live device.
        /// </summary>
        public GamePadState mGamePadState;
        /// <summary>
        /// Static, so all instances see the same pad slot and connection flag; Update changes the
        /// flag when the polled state's IsConnected differs from it.
        /// </summary>
        private static bool mGamePadConnected = false;
        private static PlayerIndex mGamePadIndex = PlayerIndex.One;
        /// <summary>
        /// Previous and current keyboard snapshots; KeyDepressed compares them, so it reports only
        /// the first frame a key goes down.
        /// </summary>
        private KeyboardState mLastKeyboardState;
        private KeyboardState mKeyboardState;
        /// <summary>
        /// Action bit sets for this frame and the previous one. Update moves current into last and
        /// rebuilds current, which is what the Depressed and Released queries compare.
        /// </summary>
        THInputActions mCurrentDown = THInputActions.None;
        THInputActions mLastDown = THInputActions.None;
        /// <summary>
        /// One tracker per direction and per diagonal pair, keyed by the combined flags; actions
        /// without an entry never report a double tap.
        /// </summary>
        Dictionary<THInputActions, THDoubleTapTracker> mDoubleTapStates;
        /// <summary>
        /// While true, Update leaves current actions empty apart from the Alt+Enter toggle, and
        /// drill and double-tap state keep their values.
        /// </summary>
        bool mPaused;
        /// <summary>
        /// Snapshot written by Save and read back by Restore.
        /// </summary>
        THInputActions mSaveLastDown;
        THInputActions mSaveCurrentDown;
        /// <summary>
        /// Drill amount in 0..1 returned by GetDrillPress: the larger of the pad or digital value
        /// and the keyboard ramp.
        /// </summary>
        float mDrillPress = 0.0f;
        float mKeyboardDrillPress = 0.0f;
        /// <summary>
        /// Bindings are kept as inverse pairs, every entry in one direction mirrored in the other;
        /// MapButtonAction and MapKeyAction keep that pairing when a binding changes.
        /// </summary>
        protected Dictionary<Buttons, THInputActions> mButtonToAction = new Dictionary<Buttons, THInputActions>();
        protected Dictionary<THInputActions, Buttons> mActionToButton = new Dictionary<THInputActions, Buttons>();
        /// <summary>
        /// Icon names per button, filled once in the constructor for the pad type detected then;
        /// GetIconFromButton returns null for buttons not in it.
        /// </summary>
        private Dictionary<Buttons, string> mButtonToIcon;
        protected Dictionary<Keys, THInputActions> mKeyToAction = new Dictionary<Keys, THInputActions>();
        protected Dictionary<THInputActions, Keys> mActionToKey = new Dictionary<THInputActions, Keys>();
        /// <summary>
        /// Display text per key: the enum name unless the constructor sets a shorter label. Several
        /// keys share a label, such as D0 and NumPad0 both showing "0", so the text cannot be
        /// turned back into a key.
        /// </summary>
        private Dictionary<Keys, string> mKeyToText;

        /// <summary>
        /// Builds the trackers and the icon and text tables before loading the bindings; the
        /// loaders touch only the binding dictionaries. IsPS4Controller and IsSwitchController read
        /// settings through THGame.mGame, so that object must exist before an instance is made.
        /// </summary>
        public THInput(THSettingsData settings)
        {
            mDoubleTapStates = new Dictionary<THInputActions, THDoubleTapTracker>();
            mDoubleTapStates[THInputActions.Up] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Right] = new THDoubleTapTracker();
            // Diagonal trackers hold two bits at once; UpdateDoubleTapState tests them with
            // AllActionsDown, so both directions must be held for the diagonal to count.
            mDoubleTapStates[THInputActions.Up | THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Up | THInputActions.Right] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down | THInputActions.Left] = new THDoubleTapTracker();
            mDoubleTapStates[THInputActions.Down | THInputActions.Right] = new THDoubleTapTracker();
            mButtonToIcon = new Dictionary<Buttons, string>();
            // The icon set is chosen here only; a pad plugged in later keeps the icons picked at
            // construction.
            if (IsPS4Controller())
            {
                mButtonToIcon[Buttons.DPadUp] = "PS4DPadUp";
                mButtonToIcon[Buttons.DPadDown] = "PS4DPadDown";
                mButtonToIcon[Buttons.DPadLeft] = "PS4DPadLeft";
                mButtonToIcon[Buttons.DPadRight] = "PS4DPadRight";
                // PlayStation face icons follow the Buttons enum positions: A gets the cross, B
                // the circle, X the square and Y the triangle.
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
            else if (IsSwitchController())
            {
                mButtonToIcon[Buttons.DPadUp] = "SwitchDPadUp";
                mButtonToIcon[Buttons.DPadDown] = "SwitchDPadDown";
                mButtonToIcon[Buttons.DPadLeft] = "SwitchDPadLeft";
                mButtonToIcon[Buttons.DPadRight] = "SwitchDPadRight";
                // Switch face icons are crossed with the enum names: A shows the B icon, B the A
                // icon, X the Y icon and Y the X icon.
                mButtonToIcon[Buttons.A] = "SwitchBButton";
                mButtonToIcon[Buttons.B] = "SwitchAButton";
                mButtonToIcon[Buttons.X] = "SwitchYButton";
                mButtonToIcon[Buttons.Y] = "SwitchXButton";
                mButtonToIcon[Buttons.Start] = "SwitchPlusButton";
                // No Switch-specific BigButton icon is set; the Xbox one is reused.
                mButtonToIcon[Buttons.BigButton] = "X360BigButton";
                mButtonToIcon[Buttons.Back] = "SwitchMinusButton";
                mButtonToIcon[Buttons.LeftShoulder] = "SwitchLButton";
                mButtonToIcon[Buttons.LeftTrigger] = "SwitchZLButton";
                mButtonToIcon[Buttons.RightShoulder] = "SwitchRButton";
                mButtonToIcon[Buttons.RightTrigger] = "SwitchZRButton";
                mButtonToIcon[Buttons.LeftThumbstickUp] = "SwitchLeftAnalogUp";
                mButtonToIcon[Buttons.LeftThumbstickDown] = "SwitchLeftAnalogDown";
                mButtonToIcon[Buttons.LeftThumbstickLeft] = "SwitchLeftAnalogLeft";
                mButtonToIcon[Buttons.LeftThumbstickRight] = "SwitchLeftAnalogRight";
                mButtonToIcon[Buttons.LeftStick] = "SwitchLeftAnalogPress";
                mButtonToIcon[Buttons.RightThumbstickUp] = "SwitchRightAnalogUp";
                mButtonToIcon[Buttons.RightThumbstickDown] = "SwitchRightAnalogDown";
                mButtonToIcon[Buttons.RightThumbstickLeft] = "SwitchRightAnalogLeft";
                mButtonToIcon[Buttons.RightThumbstickRight] = "SwitchRightAnalogRight";
                mButtonToIcon[Buttons.RightStick] = "SwitchRightAnalogPress";
            }
            else
            {
                // Any other pad, including no pad at all, gets the Xbox-style icons.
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
            // Every Keys value starts with its enum name, so GetTextFromKey returns null only for
            // values outside the enum; the assignments below replace names that are long or not
            // printable.
            foreach (Keys tKey in Enum.GetValues(typeof(Keys)))
            {
                mKeyToText[tKey] = tKey.ToString();
            }
            mKeyToText[Keys.CapsLock] = "CapsL";
            mKeyToText[Keys.Escape] = "Esc";
            mKeyToText[Keys.PageUp] = "PgUp";
            mKeyToText[Keys.PageDown] = "PgDn";
            mKeyToText[Keys.Select] = "Sel";
            mKeyToText[Keys.Execute] = "Exec";
            mKeyToText[Keys.PrintScreen] = "PScrn";
            mKeyToText[Keys.Insert] = "Ins";
            mKeyToText[Keys.Delete] = "Del";
            // Top-row digits and keypad digits get the same bare digit.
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
            // Oem keys get a single punctuation character instead of their enum name.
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
            // Button and key bindings are independent of each other, so their load order does not
            // change the result.
            LoadButtonSettings(settings);
            LoadKeySettings(settings);
        }

        /// <summary>
        /// Replaces both button dictionaries, then replays the saved list through MapButtonAction
        /// in order, so a later entry that reuses a button or action wins by the swap rules there
        /// instead of leaving duplicates.
        /// </summary>
        internal void LoadButtonSettings(THSettingsData settings)
        {
            mButtonToAction = new Dictionary<Buttons, THInputActions>();
            mActionToButton = new Dictionary<THInputActions, Buttons>();

            foreach (THButtonMapping tMapping in settings.mButtonMappings)
            {
                MapButtonAction(tMapping.mButton, tMapping.mAction);
            }

            //Add defaults for new actions.
            if (!mActionToButton.ContainsKey(THInputActions.WeaponSelectUp))
            {
                // Defaults apply only to actions still unbound after loading. If RightThumbstickUp
                // was saved for another action, MapButtonAction takes it from that action, which
                // is left without a button, since WeaponSelectUp had none to trade.
                MapButtonAction(Buttons.RightThumbstickUp, THInputActions.WeaponSelectUp);
            }
            if (!mActionToButton.ContainsKey(THInputActions.WeaponSelectDown))
            {
                MapButtonAction(Buttons.RightThumbstickDown, THInputActions.WeaponSelectDown);
            }
        }

        /// <summary>
        /// Same replay as the button loader but with no defaults, so an action missing from the
        /// saved key list stays without a key. Update looks up Drill's key directly, so the saved
        /// list needs one for Drill.
        /// </summary>
        internal void LoadKeySettings(THSettingsData settings)
        {
            mKeyToAction = new Dictionary<Keys, THInputActions>();
            mActionToKey = new Dictionary<THInputActions, Keys>();

            foreach (THKeyMapping tMapping in settings.mKeyMappings)
            {
                MapKeyAction(tMapping.mKey, tMapping.mAction);
            }
        }

        /// <summary>
        /// Writes both binding maps back as fresh lists, one entry per bound action in dictionary
        /// enumeration order, then has the game's save manager store the whole settings object as
        /// Settings.xml. Unbound actions are simply absent, which the loaders read back as unbound.
        /// </summary>
        internal void SaveSettings(THSettingsData settings)
        {
            settings.mButtonMappings = new List<THButtonMapping>();
            foreach (KeyValuePair<THInputActions, Buttons> tKVP in mActionToButton)
            {
                THButtonMapping tNewMapping = new THButtonMapping(tKVP.Value, tKVP.Key);
                settings.mButtonMappings.Add(tNewMapping);
            }

            settings.mKeyMappings = new List<THKeyMapping>();
            foreach (KeyValuePair<THInputActions, Keys> tKVP in mActionToKey)
            {
                THKeyMapping tNewMapping = new THKeyMapping(tKVP.Value, tKVP.Key);
                settings.mKeyMappings.Add(tNewMapping);
            }
            THGame.mGame.GetSaveManager().SaveObject(settings, "Settings.xml");
        }

        /// <summary>
        /// Binds button to action while keeping both dictionaries one-to-one, in three cases: the
        /// button already has an action, the action already has a different button, or neither.
        /// Example of the second: Jump on A and C free, MapButtonAction(C, Jump) removes A's entry,
        /// then binds C and Jump, so A no longer triggers anything.
        /// </summary>
        internal void MapButtonAction(Buttons button, THInputActions action)
        {
            if (mButtonToAction.ContainsKey(button))
            {
                //Remapping button, swap the actions between the old and new buttons
                THInputActions tOldAction = mButtonToAction[button];
                // If action has no button yet, the old action is left without one. Example: Jump
                // on A and Fire on B, then MapButtonAction(B, Jump) leaves Fire on A and Jump on B.
                if (mActionToButton.ContainsKey(action))
                {
                    // When action is already on this button, tOldButton equals button and
                    // tOldAction equals action, so these writes and the ones below change nothing.
                    Buttons tOldButton = mActionToButton[action];

                    mButtonToAction[tOldButton] = tOldAction;
                    mActionToButton[tOldAction] = tOldButton;
                }
                else
                {
                    // Example: Fire on B and Jump unbound; MapButtonAction(B, Jump) drops Fire's
                    // entry here and B then goes to Jump, leaving Fire with no button.
                    mActionToButton.Remove(tOldAction);
                }
            }
            else if (mActionToButton.ContainsKey(action))
            {
                //Unmapping action, clear the button out too
                Buttons tOldButton = mActionToButton[action];
                mButtonToAction.Remove(tOldButton);
            }

            // Written last in every case, overwriting whatever the branches left for this button
            // and this action.
            mButtonToAction[button] = action;
            mActionToButton[action] = button;
        }

        /// <summary>
        /// Key counterpart of MapButtonAction with the same three cases and the same one-to-one
        /// rule. Example: Space on Jump and Z on Fire; MapKeyAction(Z, Jump) moves Fire to Space
        /// and Jump to Z.
        /// </summary>
        internal void MapKeyAction(Keys key, THInputActions action)
        {
            if (mKeyToAction.ContainsKey(key))
            {
                //Remapping key, swap the actions between the old and new keys
                THInputActions tOldAction = mKeyToAction[key];
                // If action has no key yet, the old action is left without one.
                if (mActionToKey.ContainsKey(action))
                {
                    Keys tOldKey = mActionToKey[action];

                    mKeyToAction[tOldKey] = tOldAction;
                    mActionToKey[tOldAction] = tOldKey;
                }
                else
                {
                    mActionToKey.Remove(tOldAction);
                }
            }
            else if (mActionToKey.ContainsKey(action))
            {
                //Unmapping action, clear the key out too
                Keys tOldKey = mActionToKey[action];
                // The action's previous key is freed so it no longer maps to any action.
                mKeyToAction.Remove(tOldKey);
            }

            mKeyToAction[key] = action;
            mActionToKey[action] = key;
        }

        /// <summary>
        /// FNA's GamePad.GetGUIDEXT: the pad's USB vendor and product ids as the little-endian hex
        /// of SDL GUID bytes 4-7 ("4c05c405" is a PS4 pad), or "" with no pad. MonoGame gives the
        /// whole SDL GUID as GamePadCapabilities.Identifier.
        /// </summary>
        internal static string GetGUIDEXT(PlayerIndex index)
        {
            Guid guid;
            // An identifier that does not parse as a Guid gives an empty result, which matches no
            // id compared against it.
            if (!Guid.TryParse(GamePad.GetCapabilities(index).Identifier, out guid))
                return "";
            byte[] bytes = guid.ToByteArray();
            // Guid.ToByteArray stores the second and third groups of the identifier text
            // byte-reversed, so bytes 4-7 are those two four-digit groups with each group's bytes
            // swapped: groups 1234-abcd come out as 3412cdab.
            return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", bytes[4], bytes[5], bytes[6], bytes[7]);
        }

        /// <summary>
        /// True when the player picked the PlayStation setting, or when the pad in slot One reports
        /// the matching id; slot One is checked even after GetGamePadState has moved to another
        /// slot.
        /// </summary>
        public static bool IsPS4Controller()
        {
            if (THGame.mGame.GetSettingsData().mControllerSetting == ControllerSettings.PLAYSTATION)
                return true;

            if (GetGUIDEXT(PlayerIndex.One).Equals("4c05c405"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only the settings choice marks a Switch pad; no hardware id is checked.
        /// </summary>
        public static bool IsSwitchController()
        {
            if (THGame.mGame.GetSettingsData().mControllerSetting == ControllerSettings.NINTENDO)
                return true;

            return false;
        }


        /// <summary>
        /// Check these before GetButtonFromAction or GetKeyFromAction, which index the dictionaries
        /// directly and throw KeyNotFoundException for an unbound action.
        /// </summary>
        public bool IsButtonMapped(THInputActions action)
        {
            return (mActionToButton.ContainsKey(action));
        }

        public bool IsButtonMapped(Buttons button)
        {
            return (mButtonToAction.ContainsKey(button));
        }

        public bool IsKeyMapped(THInputActions action)
        {
            return (mActionToKey.ContainsKey(action));
        }

        public bool IsKeyMapped(Keys Key)
        {
            return (mKeyToAction.ContainsKey(Key));
        }

        public Buttons GetButtonFromAction(THInputActions action)
        {
            return (mActionToButton[action]);
        }

        public Keys GetKeyFromAction(THInputActions action)
        {
            return (mActionToKey[action]);
        }

        public string GetIconFromButton(Buttons button)
        {
            if (mButtonToIcon.ContainsKey(button))
            {
                return mButtonToIcon[button];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null both when action has no button and when its button has no icon entry, so
        /// callers cannot tell the two apart.
        /// </summary>
        public string GetButtonIconFromAction(THInputActions action)
        {
            if (mActionToButton.ContainsKey(action))
            {
                Buttons tButton = mActionToButton[action];
                return GetIconFromButton(tButton);
            }
            else
            {
                return null;
            }
        }

        public string GetTextFromKey(Keys key)
        {
            if (mKeyToText.ContainsKey(key))
            {
                return mKeyToText[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null when action has no key; any bound key yields text, since the text table covers
        /// every Keys value.
        /// </summary>
        public string GetKeyTextFromAction(THInputActions action)
        {
            if (mActionToKey.ContainsKey(action))
            {
                Keys tKey = mActionToKey[action];
                return GetTextFromKey(tKey);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Takes over another instance's frame state: flags, saved flags and drill press are copied
        /// by value, but mDoubleTapStates becomes the same dictionary object, so both instances
        /// then advance the same trackers. Keyboard snapshots, mKeyboardDrillPress, the pause flag
        /// and the bindings are not copied.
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
		
        public bool KeyDown(Keys key)
        {
            return mKeyboardState.IsKeyDown(key);
        }

        public bool KeyDepressed(Keys key)
        {
            return mKeyboardState.IsKeyDown(key) && !mLastKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// True if any bit of inputActions is set this frame; with None it is always false.
        /// </summary>
        public bool ActionDown(THInputActions inputActions)
        {
            return ((mCurrentDown & inputActions) != 0);
        }

        /// <summary>
        /// Requires every bit; with None it is always true, since the masked value equals zero.
        /// </summary>
        public bool AllActionsDown(THInputActions inputActions)
        {
            return ((mCurrentDown & inputActions) == inputActions);
        }

        /// <summary>
        /// For combined flags this means none were down last frame and at least one is now.
        /// Example: Up|Left with Left held since last frame and Up just pressed gives false,
        /// because Left already counted as down.
        /// </summary>
        public bool ActionDepressed(THInputActions inputAction)
        {
            return ((mLastDown & inputAction) == 0) && ((mCurrentDown & inputAction) != 0);
        }

        /// <summary>
        /// True when any of the bits was down last frame and none is now.
        /// </summary>
        public bool ActionReleased(THInputActions inputAction)
        {
            return ((mLastDown & inputAction) != 0) && ((mCurrentDown & inputAction) == 0);
        }

        public bool ActionUp(THInputActions inputActions)
        {
            return ((mCurrentDown & inputActions) == 0);
        }

        /// <summary>
        /// Stays true for every frame the second tap is held; ActionDoubleTapPressed is true only
        /// on the first of those frames, when the tracker's previous state was not SecondTap.
        /// </summary>
        public bool ActionDoubleTapDown(THInputActions inputAction)
        {
            return (mDoubleTapStates.ContainsKey(inputAction) && (mDoubleTapStates[inputAction].mState == THDoubleTapState.SecondTap));
        }

        public bool ActionDoubleTapPressed(THInputActions inputAction)
        {
            return ((mDoubleTapStates.ContainsKey(inputAction) && (mDoubleTapStates[inputAction].mState == THDoubleTapState.SecondTap) && (mDoubleTapStates[inputAction].mLastState != THDoubleTapState.SecondTap)));
        }

        /// <summary>
        /// Jump or Menu counts as confirm. Reads the game's shared input object through
        /// THGame.mGame, not this instance, so it reflects that object's flags whichever instance
        /// it is called on.
        /// </summary>
        public bool OKDepressed()
        {
            return (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu));
        }

        public bool CancelDepressed()
        {
            // Grapple or Back counts as cancel; unlike OKDepressed this reads this instance's
            // flags.
            return (ActionDepressed(THInputActions.Grapple) || ActionDepressed(THInputActions.Back));
        }

        /// <summary>
        /// Adds to current flags only; the next Update moves them into last and clears current, so
        /// a forced action reads as down until then and as released right after.
        /// </summary>
        internal void SetActionDown(THInputActions action)
        {
            mCurrentDown = mCurrentDown | action;
        }

        /// <summary>
        /// Snapshots only the two flag sets; drill press and double-tap trackers are not included
        /// and keep their values across Restore.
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
        /// Keeps last frame's flags, so actions down last frame now read as released.
        /// </summary>
        internal void ClearCurrent()
        {
            mCurrentDown = THInputActions.None;
        }

        /// <summary>
        /// Wipes both sets, so no press or release edge is reported until new input arrives.
        /// </summary>
        internal void Clear()
        {
            mCurrentDown = mLastDown = THInputActions.None;
        }

        /// <summary>
        /// The same shift Update makes at the start of a frame, without polling any device.
        /// </summary>
        internal void CopyCurrentToLast()
        {
            mLastDown = mCurrentDown;
            mCurrentDown = THInputActions.None;
        }

        public float GetDrillPress()
        {
            return mDrillPress;
        }

        /// <summary>
        /// Advances every tracker by one step. A press from rest becomes the first tap, it must be
        /// released before about 10 frames of holding, and the second press must come within 10
        /// frames of the release. Example with elapsedFrames 1: press on frame 1 gives FirstTap,
        /// release on frame 2 gives Release, press on frame 3 gives SecondTap and
        /// ActionDoubleTapPressed is true on that frame.
        /// </summary>
        internal void UpdateDoubleTapState(float elapsedFrames)
        {
            // For diagonal inputs, a double tap can be assigned to either or both
            // of the associated orthogonal directions.
            if (AllActionsDown(THInputActions.Up | THInputActions.Left))
            {
                // Resetting the single-direction trackers before the loop means a diagonal hold
                // restarts them at FirstTap every frame: a diagonal press can start a double tap
                // on Up or Left but can never be its second tap, and never reaches HeldTooLong.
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

            foreach (KeyValuePair<THInputActions, THDoubleTapTracker> tKVP in mDoubleTapStates)
            {
                THDoubleTapTracker tTracker = tKVP.Value;
                // mLastState is recorded after the diagonal resets above, so
                // ActionDoubleTapPressed compares against the reset state rather than last
                // frame's.
                tTracker.mLastState = tTracker.mState;

                // For a single direction, down and up are exact opposites. For a diagonal key,
                // holding only one of its two directions fits neither branch, so that tracker is
                // left as it is.
                if (AllActionsDown(tKVP.Key))
                {
                    switch (tTracker.mState)
                    {
                        case THDoubleTapState.AwaitFirstTap:
                            tTracker.mState = THDoubleTapState.FirstTap;
                            tTracker.mFrames = elapsedFrames;
                            break;
                        case THDoubleTapState.FirstTap:
                            tTracker.mFrames += elapsedFrames;
                            // Held for 10 frames or more turns the press into a hold; it returns
                            // to rest only once released, through the default branch below.
                            if (tTracker.mFrames >= 10.0f) tTracker.mState = THDoubleTapState.HeldTooLong;
                            break;
                        case THDoubleTapState.Release:
                            tTracker.mState = THDoubleTapState.SecondTap;
                            // SecondTap persists while held; the default branch only adds frames
                            // to it.
                            tTracker.mFrames = elapsedFrames;
                            break;
                        default:
                            tTracker.mFrames += elapsedFrames;
                            break;
                    }
                }
                else if (ActionUp(tKVP.Key))
                {
                    switch (tTracker.mState)
                    {
                        case THDoubleTapState.FirstTap:
                            tTracker.mState = THDoubleTapState.Release;
                            tTracker.mFrames = elapsedFrames;
                            break;
                        case THDoubleTapState.Release:
                            tTracker.mFrames += elapsedFrames;
                            // No second press within 10 frames of the release, so the sequence
                            // starts over.
                            if (tTracker.mFrames >= 10.0f) tTracker.mState = THDoubleTapState.AwaitFirstTap;
                            break;
                        default:
                            // Releasing from SecondTap or HeldTooLong, or staying up at rest,
                            // lands here.
                            tTracker.mState = THDoubleTapState.AwaitFirstTap;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// ORs action into current flags if its bound button or its bound key is down; either
        /// source is enough. The pad is consulted only while connected, and a D-pad binding also
        /// accepts the matching left stick direction when the player's setting asks for it.
        /// </summary>
        private void UpdateActionDown(THInputActions action)
        {
            if (mGamePadConnected && mActionToButton.ContainsKey(action))
            {
                Buttons tButton = GetButtonFromAction(action);
                UpdateButtonDown(tButton, action);

                if (THGame.mGame.GetSettingsData().mLeftAnalogEqualsDPad)
                {
                    switch (tButton)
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
                    }
                }
            }

            if (mActionToKey.ContainsKey(action))
            {
                Keys tKey = GetKeyFromAction(action);
                UpdateKeyDown(tKey, action);
            }
        }

        /// <summary>
        /// Stick directions act as buttons by testing one axis against ANALOG_STICK_DEAD_ZONE.
        /// Example: a diagonal push of length 0.5 gives about 0.354 on each axis, just over 0.35,
        /// so both directions count; at length 0.45 each axis is about 0.318 and neither does. The
        /// values already carry the library's circular dead zone from GetGamePadState.
        /// </summary>
        private void UpdateButtonDown(Buttons button, THInputActions action)
        {
            switch (button)
            {
                case Buttons.LeftThumbstickUp:
                    if (mGamePadState.ThumbSticks.Left.Y >= ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.LeftThumbstickDown:
                    if (mGamePadState.ThumbSticks.Left.Y <= -ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.LeftThumbstickRight:
                    if (mGamePadState.ThumbSticks.Left.X >= ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.LeftThumbstickLeft:
                    if (mGamePadState.ThumbSticks.Left.X <= -ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.RightThumbstickUp:
                    if (mGamePadState.ThumbSticks.Right.Y >= ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.RightThumbstickDown:
                    if (mGamePadState.ThumbSticks.Right.Y <= -ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.RightThumbstickRight:
                    if (mGamePadState.ThumbSticks.Right.X >= ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                case Buttons.RightThumbstickLeft:
                    if (mGamePadState.ThumbSticks.Right.X <= -ANALOG_STICK_DEAD_ZONE)
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
                default:
                    // Every other button, triggers included, uses the library's own pressed test.
                    if (mGamePadState.IsButtonDown(button))
                    {
                        mCurrentDown = mCurrentDown | action;
                    }
                    break;
            }

        }

        private void UpdateKeyDown(Keys key, THInputActions action)
        {
            // Holding a key sets the action on every frame; edge detection is left to the
            // Depressed and Released queries.
            if (mKeyboardState.IsKeyDown(key))
            {
                mCurrentDown = mCurrentDown | action;
            }
        }

        /// <summary>
        /// Returns the 0..1 strength of an action bound to a stick direction or trigger. Stick
        /// directions test the whole stick's length against the dead zone but return one axis: at
        /// (0.3, 0.2) the length is about 0.36, so Right returns 0.3 although UpdateButtonDown
        /// would not count 0.3 as held. Triggers return the raw value, other buttons 0; throws
        /// KeyNotFoundException if action has no button.
        /// </summary>
        public float GetAnalogValue(THInputActions action)
        {
            switch (GetButtonFromAction(action))
            {
                case Buttons.LeftThumbstickUp:
                    if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Left.Y > 0) return mGamePadState.ThumbSticks.Left.Y;
                    }
                    break;
                case Buttons.LeftThumbstickDown:
                    if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        // Down and left return the axis magnitude, so every direction yields a
                        // positive value.
                        if (mGamePadState.ThumbSticks.Left.Y < 0) return Math.Abs(mGamePadState.ThumbSticks.Left.Y);
                    }
                    break;
                case Buttons.LeftThumbstickRight:
                    if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Left.X > 0) return mGamePadState.ThumbSticks.Left.X;
                    }
                    break;
                case Buttons.LeftThumbstickLeft:
                    if (mGamePadState.ThumbSticks.Left.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Left.X < 0) return Math.Abs(mGamePadState.ThumbSticks.Left.X);
                    }
                    break;
                case Buttons.RightThumbstickUp:
                    if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Right.Y > 0) return mGamePadState.ThumbSticks.Right.Y;
                    }
                    break;
                case Buttons.RightThumbstickDown:
                    if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Right.Y < 0) return Math.Abs(mGamePadState.ThumbSticks.Right.Y);
                    }
                    break;
                case Buttons.RightThumbstickRight:
                    if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Right.X > 0) return mGamePadState.ThumbSticks.Right.X;
                    }
                    break;
                case Buttons.RightThumbstickLeft:
                    if (mGamePadState.ThumbSticks.Right.Length() >= ANALOG_STICK_DEAD_ZONE)
                    {
                        if (mGamePadState.ThumbSticks.Right.X < 0) return Math.Abs(mGamePadState.ThumbSticks.Right.X);
                    }
                    break;
                case Buttons.RightTrigger:
                    return mGamePadState.Triggers.Right;
                case Buttons.LeftTrigger:
                    return mGamePadState.Triggers.Left;
                default:
                    return 0.0f;
            }
            // Reached when the stick is past the dead zone but not pushed toward the bound
            // direction on that axis, or not pushed far enough.
            return 0.0f;
        }

        public static bool GamePadConnected()
        {
            return mGamePadConnected;
        }

        /// <summary>
        /// Chooses which of the four pads drives input. The remembered slot's state is the
        /// fallback; the loop takes the first slot, from One to Four, with any listed button down
        /// and remembers it. Right stick directions and stick clicks are not listed, so moving only
        /// the right stick never switches pads.
        /// </summary>
        public static GamePadState GetGamePadState()
        {
            GamePadState retState = GamePad.GetState(mGamePadIndex, GamePadDeadZone.Circular);
            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
            {
                var state = GamePad.GetState(player, GamePadDeadZone.Circular);
                // The single | evaluates every test, but the result is the same as with ||.
                if (state.IsButtonDown(Buttons.DPadUp) |
                    state.IsButtonDown(Buttons.DPadDown) |
                    state.IsButtonDown(Buttons.DPadLeft) |
                    state.IsButtonDown(Buttons.DPadRight) |
                    state.IsButtonDown(Buttons.LeftThumbstickDown) |
                    state.IsButtonDown(Buttons.LeftThumbstickLeft) |
                    state.IsButtonDown(Buttons.LeftThumbstickRight) |
                    state.IsButtonDown(Buttons.LeftThumbstickUp) |
                    state.IsButtonDown(Buttons.A) |
                    state.IsButtonDown(Buttons.B) |
                    state.IsButtonDown(Buttons.X) |
                    state.IsButtonDown(Buttons.Y) |
                    state.IsButtonDown(Buttons.Back) |
                    state.IsButtonDown(Buttons.BigButton) |
                    state.IsButtonDown(Buttons.LeftTrigger) |
                    state.IsButtonDown(Buttons.RightTrigger) |
                    state.IsButtonDown(Buttons.LeftShoulder) |
                    state.IsButtonDown(Buttons.RightShoulder) |
                    state.IsButtonDown(Buttons.Start))
                {
                    // The slot is static, so switching here affects every instance, and the log
                    // line is written only on an actual change.
                    if (player != mGamePadIndex)
                    {
                        mGamePadIndex = player;
                        THDebug.Print(THLogPriority.INFO, ($"Gamepad player index set to {player}; GUID: {GetGUIDEXT(player)}"));
                    }
                    retState = state;
                    break;
                }
            }
            return retState;
        }

        /// <summary>
        /// Runs once per frame: shift keyboard snapshots, poll the pad, shift and rebuild action
        /// flags, then derive drill press and double-tap state. Queries made before this call in a
        /// frame see the previous frame's results.
        /// </summary>
        internal void Update(float elapsedFrames)
        {
            mLastKeyboardState = mKeyboardState;
            mKeyboardState = Keyboard.GetState();
            mGamePadState = GetGamePadState();

            // The flag follows the state returned by GetGamePadState, from the remembered or newly
            // chosen slot, and only changes are logged.
            if (mGamePadConnected != mGamePadState.IsConnected)
            {
                mGamePadConnected = mGamePadState.IsConnected;
                if (mGamePadConnected)
                {
                    THDebug.Print(THLogPriority.INFO, ($"Gamepad connected; current index: {mGamePadIndex}; GUID: {GetGUIDEXT(mGamePadIndex)}"));
                }
                else
                {
                    THDebug.Print(THLogPriority.INFO, ("Gamepad disconnected."));
                }
            }

            // The shift happens before the pause and Alt+Enter checks, so even a paused frame
            // reports releases for actions that were down before it.
            mLastDown = mCurrentDown;
            mCurrentDown = THInputActions.None;

            // Alt+Enter sets only ToggleFullScreen and returns at once: every other action reads
            // as released that frame, the drill press is not updated and the double-tap trackers
            // do not advance.
            if (mKeyboardState.IsKeyDown(Keys.LeftAlt) || mKeyboardState.IsKeyDown(Keys.RightAlt))
            {
                if (mKeyboardState.IsKeyDown(Keys.Enter))
                {
                    mCurrentDown = mCurrentDown | THInputActions.ToggleFullScreen;
                    return;
                }
            }

            // While paused, current flags stay empty and drill and double-tap state stay at their
            // last values.
            if (!mPaused)
            {
                // Only the actions listed here are polled from devices; any other action can be
                // set only through SetActionDown.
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

                // Shoulder buttons add the inventory actions whatever the bindings say, on top of
                // any mapping applied above.
                if (mGamePadState.IsButtonDown(Buttons.LeftShoulder))
                {
                    mCurrentDown = mCurrentDown | THInputActions.InventoryLeft;
                }
                if (mGamePadState.IsButtonDown(Buttons.RightShoulder))
                {
                    mCurrentDown = mCurrentDown | THInputActions.InventoryRight;
                }

                // Drill bound to a trigger with a pad connected: the trigger position becomes the
                // press after the dead zone and scale. GetButtonFromAction throws if Drill has no
                // button, so an unpaused Update needs Drill bound to a button.
                if (GetButtonFromAction(THInputActions.Drill) == Buttons.RightTrigger && mGamePadConnected)
                {
                    mDrillPress = mGamePadState.Triggers.Right;
                    mDrillPress -= DRILL_DEAD_ZONE;
                    if (mDrillPress < 0) mDrillPress = 0;
                    mDrillPress *= DRILL_SCALE;
                }
                else if (GetButtonFromAction(THInputActions.Drill) == Buttons.LeftTrigger && mGamePadConnected)
                {
                    mDrillPress = mGamePadState.Triggers.Left;
                    mDrillPress -= DRILL_DEAD_ZONE;
                    if (mDrillPress < 0) mDrillPress = 0;
                    mDrillPress *= DRILL_SCALE;
                }
                else
                {
                    // Digital drill binding or no pad: ramp up while the action is down and decay
                    // while up. The action flag also includes the keyboard key, so in this branch
                    // a held key ramps both values alike.
                    if (ActionDown(THInputActions.Drill))
                    {
                        mDrillPress += elapsedFrames * TRIGGER_ACCELERATION_FACTOR;
                    }
                    else if (mDrillPress > 0)
                    {
                        mDrillPress -= elapsedFrames * TRIGGER_DECELERATION_FACTOR;
                    }
                    mDrillPress = MathHelper.Clamp(mDrillPress, 0.0f, 1.0f);
                }

                // A separate keyboard ramp lets a key drive the drill even when a trigger supplies
                // the pad value. GetKeyFromAction throws if Drill has no key.
                Keys tDrillKey = GetKeyFromAction(THInputActions.Drill);
                if (mKeyboardState.IsKeyDown(tDrillKey))
                {
                    mKeyboardDrillPress += elapsedFrames * TRIGGER_ACCELERATION_FACTOR;
                }
                else if (mKeyboardDrillPress > 0)
                {
                    mKeyboardDrillPress -= elapsedFrames * TRIGGER_DECELERATION_FACTOR;
                }
                mKeyboardDrillPress = MathHelper.Clamp(mKeyboardDrillPress, 0.0f, 1.0f);

                // Example: trigger at 0.5 gives about 0.43 and a key held for 3 frames at
                // elapsedFrames 1 gives 0.6, so the drill reads 0.6.
                mDrillPress = Math.Max(mKeyboardDrillPress, mDrillPress);

                // Runs after the frame's flags are final, since the trackers read them through
                // AllActionsDown and ActionUp.
                UpdateDoubleTapState(elapsedFrames);
            }
        }
    }

}
