/*
 * Holds the player's persistent settings, which are stored as XML under FILENAME. It covers
 * control mappings, acquired item names, display and audio options, speedrun and randomizer
 * records, leaderboard filters and feature toggles. The parameterless constructor and public
 * fields let XmlSerializer fill an instance. Initialize then repairs loaded values, and the
 * Initialize*Mappings methods rebuild control layouts. The copy constructor builds an independent
 * snapshot, except for the seed array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using WelveRex.Source.Engine;

namespace WelveRex
{
	public class THSettingsData
	{
		public const string FILENAME = "Settings.xml";

		public const float FLICKER_REDUCTION_AMOUNT = 0.2f;

		/// <summary>
		/// Both volume fields start at this maximum.
		/// </summary>
		public const int MAX_VOLUME = 10;

		/// <summary>
		/// XmlElement flattens the list into repeated InputMapping elements directly under the
		/// root, with no wrapping element; the same applies to KeyMapping and Item below.
		/// </summary>
		[XmlElement("InputMapping")]
		public List<THButtonMapping> mButtonMappings = new List<THButtonMapping>();

		[XmlElement("KeyMapping")]
		public List<THKeyMapping> mKeyMappings = new List<THKeyMapping>();

		/// <summary>
		/// Names recorded by AcquireItem; each name appears once when added only through that
		/// method.
		/// </summary>
		[XmlElement("Item")]
		public List<string> mItems = new List<string>();

		public THDifficultySetting mSpeedRunDifficulty;

		public bool mShowSpeedRunCheckpoints = true;

		public int mGraphicsDetail = 9;

		public bool mFlickerReduction;

		public bool mVSync = true;

		public bool mLeftAnalogEqualsDPad = true;

		public bool mFullscreen;

		public int mWindowScale = 2;

		public int mSFXVolume = MAX_VOLUME;

		public int mMusicVolume = MAX_VOLUME;

		/// <summary>
		/// Raw timer values are whole frame counts, while the matching effective values are
		/// doubles; Initialize treats an effective value of zero as unset.
		/// </summary>
		public long mBestTimeFrames = 0L;

		public long mLastTimeFrames = 0L;

		public double mBestEffectiveTimeFrames = 0.0;

		public double mLastEffectiveTimeFrames = 0.0;

		public bool mLanguageSet = false;

		public THLanguageOption mLanguage = THLanguageOption.English;
		public THLeaderboardScope mLeaderboardScope;
		public THLeaderboardPercent mLeaderboardPercent;
		public THDifficultySetting mLeaderboardDifficulty;
		public ControllerSettings mControllerSetting;

		public THItemSelectUIStyle mItemSelectUI = THItemSelectUIStyle.RING;
		public RandomizerDifficultySetting mRandomizerDifficulty;
		public string mRandomizerSeed = "0";
		/// <summary>
		/// Sixteen seed slots, indexed 0 to 15 by GetSeed and SetSeed.
		/// </summary>
		public string[] mRandomizerSeeds = { "0000000000", "0000000000", "0000000000", "0000000000" ,
											"0000000000", "0000000000", "0000000000", "0000000000",
											"0000000000", "0000000000", "0000000000", "0000000000",
											"0000000000", "0000000000", "0000000000", "0000000000",};
		public int mSeedsCompleted = 0;
		public string mBestSeed = "0000000000";
		public string mLastSeed = "0000000000";
		public long mBestRandoTimeFrames = 0;
		public long mLastRandoTimeFrames = 0;
		public double mBestRandoEffectiveTimeFrames = 0.0;
		public double mLastRandoEffectiveTimeFrames = 0.0;
		public bool mShowSeed = true;
		public bool mSeedAlignLeft = true;
		public bool mEnableCrowdControl = false;
		public bool mEnablePercent = false;
		public bool mDisablePing = false;
		public bool mOptInTracker = false;

		public THSettingsData() { }
		/// <summary>
		/// The three lists are new List objects holding the same elements, so adding or removing
		/// entries on the copy does not touch the source. mRandomizerSeeds is the same array
		/// object, so SetSeed on either instance shows in both.
		/// </summary>
		public THSettingsData(THSettingsData other) {
			mButtonMappings = new List<THButtonMapping>(other.mButtonMappings);
			mKeyMappings = new List<THKeyMapping>(other.mKeyMappings);
			mItems = new List<string>(other.mItems);
			mSpeedRunDifficulty = other.mSpeedRunDifficulty;
			mShowSpeedRunCheckpoints = other.mShowSpeedRunCheckpoints;
			mGraphicsDetail = other.mGraphicsDetail;
			mFlickerReduction = other.mFlickerReduction;
			mVSync = other.mVSync;
			mLeftAnalogEqualsDPad = other.mLeftAnalogEqualsDPad;
			mFullscreen = other.mFullscreen;
			mWindowScale = other.mWindowScale;
			mSFXVolume = other.mSFXVolume;
			mMusicVolume = other.mMusicVolume;
			mBestTimeFrames = other.mBestTimeFrames;
			mLastTimeFrames = other.mLastTimeFrames;
			mBestEffectiveTimeFrames = other.mBestEffectiveTimeFrames;
			mLastEffectiveTimeFrames = other.mLastEffectiveTimeFrames;
			mLanguage = other.mLanguage;
			mLanguageSet = other.mLanguageSet;
			mItemSelectUI = other.mItemSelectUI;
			mLeaderboardScope = other.mLeaderboardScope;
			mLeaderboardPercent = other.mLeaderboardPercent;
			mLeaderboardDifficulty = other.mLeaderboardDifficulty;
			mControllerSetting = other.mControllerSetting;
			mRandomizerDifficulty = other.mRandomizerDifficulty;
			mRandomizerSeed = other.mRandomizerSeed;
			mRandomizerSeeds = other.mRandomizerSeeds;
			mSeedsCompleted = other.mSeedsCompleted;
			mBestSeed = other.mBestSeed;
			mLastSeed = other.mLastSeed;
			mBestRandoTimeFrames = other.mBestRandoTimeFrames;
			mLastRandoTimeFrames = other.mLastRandoTimeFrames;
			mBestRandoEffectiveTimeFrames = other.mBestRandoEffectiveTimeFrames;
			mLastRandoEffectiveTimeFrames = other.mLastRandoEffectiveTimeFrames;
			mShowSeed = other.mShowSeed;
			mSeedAlignLeft = other.mSeedAlignLeft;
			mEnablePercent = other.mEnablePercent;
			mDisablePing = other.mDisablePing;
			mEnableCrowdControl = other.mEnableCrowdControl;
			mOptInTracker = other.mOptInTracker;
		}

		internal void Initialize() {
			THDebug.Print(THLogPriority.INFO, "Initializing Settings Data.");
			// A zero effective time falls back to the matching raw frame count. Example: best
			// 36000 frames with an effective value of 0 gives an effective value of 36000.0. A
			// nonzero effective value is left unchanged.
			if (mBestEffectiveTimeFrames == 0) {
				mBestEffectiveTimeFrames = mBestTimeFrames;
			}
			if (mLastEffectiveTimeFrames == 0) {
				mLastEffectiveTimeFrames = mLastTimeFrames;
			}
			if (mBestRandoEffectiveTimeFrames == 0) {
				mBestRandoEffectiveTimeFrames = mBestRandoTimeFrames;
			}
			if (mLastRandoEffectiveTimeFrames == 0) {
				mLastRandoEffectiveTimeFrames = mLastRandoTimeFrames;
			}

			// Only a non-empty loaded key list is patched. A null or empty list is left as it is
			// here.
			if(mKeyMappings != null && mKeyMappings.Count > 0) {
				bool needsLeftRight = false;
				foreach(THKeyMapping mapping in mKeyMappings) {
					if(mapping.mAction == THInputActions.InventoryLeft || mapping.mAction == THInputActions.InventoryRight) needsLeftRight = true;
				}
				// If the loaded layout binds neither inventory action, PageUp and PageDown are
				// added for them. A layout that already binds either one gets nothing added, even
				// if the other is missing.
				if(!needsLeftRight) {
					mKeyMappings.Add(new THKeyMapping(Keys.PageUp, THInputActions.InventoryLeft));
					mKeyMappings.Add(new THKeyMapping(Keys.PageDown, THInputActions.InventoryRight));
				}
			}

    }

	/// <summary>
	/// Replaces the pad layout completely and discards any custom bindings.
	/// </summary>
	internal void InitializeButtonMappings() {
			mButtonMappings = new List<THButtonMapping>();
			// Compares player one's controller identifier against three fixed strings, and also
			// checks the controller setting held by the game's current settings object, which may
			// not be this instance. Both branches add the same twenty bindings in the same order,
			// so the check does not change the result.
			if(THInput.GetGUIDEXT(PlayerIndex.One).Equals("4c05c405") || 
				THInput.GetGUIDEXT(PlayerIndex.One).Equals("4c05cc09") ||					
				THInput.GetGUIDEXT(PlayerIndex.One).Equals("4c05a00b") ||
				THGame.mGame.GetSettingsData().mControllerSetting == ControllerSettings.PLAYSTATION) { 
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadUp, THInputActions.Up));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadDown, THInputActions.Down));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadLeft, THInputActions.Left));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadRight, THInputActions.Right));
				mButtonMappings.Add(new THButtonMapping(Buttons.A, THInputActions.Jump));
				mButtonMappings.Add(new THButtonMapping(Buttons.B, THInputActions.Grapple));
				mButtonMappings.Add(new THButtonMapping(Buttons.X, THInputActions.Fire));
				mButtonMappings.Add(new THButtonMapping(Buttons.Y, THInputActions.Drone));
				mButtonMappings.Add(new THButtonMapping(Buttons.Start, THInputActions.Menu));
				mButtonMappings.Add(new THButtonMapping(Buttons.Back, THInputActions.Map));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftShoulder, THInputActions.LockPosition));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftTrigger, THInputActions.GlitchBomb));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightShoulder, THInputActions.AddressDisruptor));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightTrigger, THInputActions.Drill));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftStick, THInputActions.WeaponQuickSelect1));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickUp, THInputActions.WeaponSelectUp));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickDown, THInputActions.WeaponSelectDown));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickLeft, THInputActions.WeaponSelectLeft));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickRight, THInputActions.WeaponSelectRight));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightStick, THInputActions.WeaponQuickSelect2));
			}
			else {
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadUp, THInputActions.Up));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadDown, THInputActions.Down));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadLeft, THInputActions.Left));
				mButtonMappings.Add(new THButtonMapping(Buttons.DPadRight, THInputActions.Right));
				mButtonMappings.Add(new THButtonMapping(Buttons.A, THInputActions.Jump));
				mButtonMappings.Add(new THButtonMapping(Buttons.B, THInputActions.Grapple));
				mButtonMappings.Add(new THButtonMapping(Buttons.X, THInputActions.Fire));
				mButtonMappings.Add(new THButtonMapping(Buttons.Y, THInputActions.Drone));
				mButtonMappings.Add(new THButtonMapping(Buttons.Start, THInputActions.Menu));
				mButtonMappings.Add(new THButtonMapping(Buttons.Back, THInputActions.Map));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftShoulder, THInputActions.LockPosition));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftTrigger, THInputActions.GlitchBomb));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightShoulder, THInputActions.AddressDisruptor));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightTrigger, THInputActions.Drill));
				mButtonMappings.Add(new THButtonMapping(Buttons.LeftStick, THInputActions.WeaponQuickSelect1));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickUp, THInputActions.WeaponSelectUp));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickDown, THInputActions.WeaponSelectDown));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickLeft, THInputActions.WeaponSelectLeft));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightThumbstickRight, THInputActions.WeaponSelectRight));
				mButtonMappings.Add(new THButtonMapping(Buttons.RightStick, THInputActions.WeaponQuickSelect2));
			}
		}

		/// <summary>
		/// Replaces the keyboard layout with twenty-six defaults. This includes both inventory
		/// keys, so a later Initialize adds nothing. Number keys 1 to 9 map to quick-select slots 1
		/// to 9, and 0 maps to slot 10.
		/// </summary>
		internal void InitializeKeyMappings() {
			mKeyMappings = new List<THKeyMapping>();
			mKeyMappings.Add(new THKeyMapping(Keys.Up, THInputActions.Up));
			mKeyMappings.Add(new THKeyMapping(Keys.Down, THInputActions.Down));
			mKeyMappings.Add(new THKeyMapping(Keys.Left, THInputActions.Left));
			mKeyMappings.Add(new THKeyMapping(Keys.Right, THInputActions.Right));
			mKeyMappings.Add(new THKeyMapping(Keys.Space, THInputActions.Jump));
			mKeyMappings.Add(new THKeyMapping(Keys.Q, THInputActions.Grapple));
			mKeyMappings.Add(new THKeyMapping(Keys.F, THInputActions.Fire));
			mKeyMappings.Add(new THKeyMapping(Keys.S, THInputActions.Drone));
			mKeyMappings.Add(new THKeyMapping(Keys.Enter, THInputActions.Menu));
			mKeyMappings.Add(new THKeyMapping(Keys.Tab, THInputActions.Map));
			mKeyMappings.Add(new THKeyMapping(Keys.A, THInputActions.LockPosition));
			mKeyMappings.Add(new THKeyMapping(Keys.E, THInputActions.GlitchBomb));
			mKeyMappings.Add(new THKeyMapping(Keys.R, THInputActions.AddressDisruptor));
			mKeyMappings.Add(new THKeyMapping(Keys.D, THInputActions.Drill));
			mKeyMappings.Add(new THKeyMapping(Keys.PageUp, THInputActions.InventoryLeft));
			mKeyMappings.Add(new THKeyMapping(Keys.PageDown, THInputActions.InventoryRight));
			mKeyMappings.Add(new THKeyMapping(Keys.D1, THInputActions.WeaponQuickSelect1));
			mKeyMappings.Add(new THKeyMapping(Keys.D2, THInputActions.WeaponQuickSelect2));
			mKeyMappings.Add(new THKeyMapping(Keys.D3, THInputActions.WeaponQuickSelect3));
			mKeyMappings.Add(new THKeyMapping(Keys.D4, THInputActions.WeaponQuickSelect4));
			mKeyMappings.Add(new THKeyMapping(Keys.D5, THInputActions.WeaponQuickSelect5));
			mKeyMappings.Add(new THKeyMapping(Keys.D6, THInputActions.WeaponQuickSelect6));
			mKeyMappings.Add(new THKeyMapping(Keys.D7, THInputActions.WeaponQuickSelect7));
			mKeyMappings.Add(new THKeyMapping(Keys.D8, THInputActions.WeaponQuickSelect8));
			mKeyMappings.Add(new THKeyMapping(Keys.D9, THInputActions.WeaponQuickSelect9));
			mKeyMappings.Add(new THKeyMapping(Keys.D0, THInputActions.WeaponQuickSelect10));
		}

		public string GetSeed(int number) {
			// An index outside 0 to 15 throws IndexOutOfRangeException.
			return mRandomizerSeeds[number];
		}
		public void SetSeed(int number, string seed) {
			mRandomizerSeeds[number] = seed;
		}
		internal void AcquireItem(THItemRecord item) {
			// Consumable items are never recorded, and a name already present is not added again.
			if(!item.mConsumable)
				if(!mItems.Contains(item.mName)) mItems.Add(item.mName);
		}
		public bool IsAcquired(string name) {
			// Uses the list's default string equality, so the match is exact and case-sensitive.
			return mItems.Contains(name);
		}
  }
}
