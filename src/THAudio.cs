/*
 * Loads and plays the game's sound effects and music, and keeps a beat clock tied to the current
 * song. THSoundEffect wraps one loaded effect with a fixed pool of instances that it plays
 * round-robin. THAudio caches those wrappers by name, reads the soundtrack list from XML, drives
 * MediaPlayer, and folds the user's settings into the global effect and music volumes. A stopwatch
 * restarted on every MediaPlayer song change feeds Update, which turns elapsed time into 60ths of
 * a second and then into beats using the current track's BPM. LoadContent must run after
 * construction, since it applies the settings and creates every named effect.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;


namespace WelveRex
{
	/// <summary>
	/// One soundtrack entry read from XML attributes; mName is the key THAudio looks tracks up by,
	/// and mFileName is the content path under Audio/Music.
	/// </summary>
	public class THTrackListing
	{
		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mFileName")]
		public string mFileName;

		[XmlAttribute("mTitle")]
		public string mTitle;

		[XmlAttribute("mBPM")]
		public float mBPM;

		public float GetFramesPerBeat()
		{
			// Frames per beat at 60 frames a second: 3600 is 60 frames times 60 seconds, so 120
			// BPM gives 30 frames per beat.
			return 3600.0f / mBPM;
		}

		[XmlAttribute("mHealthBarMultiplier")]
		public float mHealthBarMultiplier = 1.0f;

		[XmlAttribute("mLowHealthMultiplier")]
		public float mLowHealthMultiplier = 1.0f;
	}

	/// <summary>
	/// Root object for Soundtrack.xml; each THTrackListing element becomes one list entry, and
	/// PlaySong(int) indexes by this list order.
	/// </summary>
	public class THSoundTrackData
	{
		[XmlElement("THTrackListing")]
		public List<THTrackListing> mTracks;
	}

	public class THSoundEffectEntryData
	{
		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mFileName")]
		public string mFileName;

		/// <summary>
		/// Instance count used when an entry leaves the attribute out.
		/// </summary>
		[XmlAttribute("mMaxInstances")]
		public int mMaxInstances = 2;
	}

	/// <summary>
	/// Wraps one loaded SoundEffect and a pool of instances sized at construction, so several plays
	/// of the same effect can overlap up to the pool size.
	/// </summary>
	public class THSoundEffect
	{
		private SoundEffect mSoundEffect;
		private List<SoundEffectInstance> mInstances;
		private SoundEffectInstance mCurrentInstance;
		/// <summary>
		/// Index of the instance the next Play uses; the modulo in Play keeps it in 0..Count-1.
		/// </summary>
		private int mCurrentIndex;
		/// <summary>
		/// Render frame of the last successful Play, compared in Play to drop repeat calls in the
		/// same frame; it starts at 0.
		/// </summary>
		private ulong mLastFramePlayed;
		/// <summary>
		/// Set by SetLooped and read by THAudio to choose which effects follow game pause and
		/// resume.
		/// </summary>
		private bool mIsLooped;
		private string mName;

		private const float VOLUME_MULTIPLIER = 1.0f;
		/// <summary>
		/// Set by PauseGame and read by ResumeGame to decide whether to restart the pool.
		/// </summary>
		private bool mWasPlayingBeforePause;

		public THSoundEffect(ContentManager content, String name, int maxInstances)
		{
			mInstances = new List<SoundEffectInstance>(maxInstances);

			// A failed load is logged and the instance count is forced to 0, so the pool stays
			// empty, every loop below runs zero times and Play returns at once.
			try
			{
				mSoundEffect = content.Load<SoundEffect>(@"Audio/SoundEffects/" + name);
			}
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception trying to load SoundEffect " + name, e);
				maxInstances = 0;
			}
			for (int c = 0; c < maxInstances; c++)
			{
				SoundEffectInstance instance = mSoundEffect.CreateInstance();
				// Each instance starts at full volume; SoundEffect.MasterVolume, set in
				// THAudio.ApplySettings, scales all of them globally.
				instance.Volume = VOLUME_MULTIPLIER;
				mInstances.Add(instance);
			}

			mCurrentIndex = 0;
			mName = name;
		}

		internal void Play()
		{
			Play(0);
		}

		/// <summary>
		/// Play is called at most once per render frame, and any further call in the same frame is
		/// dropped, as is every play of the metallic ping while METAL_PING is on and of an effect
		/// that failed to load. Pitch 0 plays at normal pitch.
		/// </summary>
		internal void Play (float pitch)
		{
			if (mInstances.Count == 0 || mLastFramePlayed == THGame.mGame.GetTotalRenderFrames() || (this == THGame.mGame.mAudio.mMetallicPingSound && THGame.mGame.GetSettingsData().mDisablePing))
			{
				return;
			}

			if (mInstances.Count > 1)
			{
				// Stop next index in case it's playing a really long overlapping sound.
				int nextIndex = (mCurrentIndex + 1) % mInstances.Count;
				mInstances[nextIndex].Stop(true);
			}

				// Round-robin example: with 3 instances and mCurrentIndex 0, instance 1 is
				// stopped, instance 0 plays and the index moves to 1; a later frame stops 2 and
				// plays 1. With one instance nothing is stopped first.
				mCurrentInstance = mInstances[mCurrentIndex];
				mCurrentInstance.Pitch = pitch;
				mCurrentInstance.Play();
				// Recorded only after a real play, so a call dropped by the checks above does not
				// block the rest of the frame.
				mLastFramePlayed = THGame.mGame.GetTotalRenderFrames();

				++mCurrentIndex;
				mCurrentIndex = mCurrentIndex % mInstances.Count;
		}

		/// <summary>
		/// Records the flag that THAudio.PauseGame and ResumeGame filter on, and sets IsLooped on
		/// each instance not already looping.
		/// </summary>
		internal void SetLooped (bool onoff)
		{
			mIsLooped = onoff;
			for (int i = 0; i < mInstances.Count; ++i)
			{
				if (!mInstances[i].IsLooped)
				{
					mInstances[i].IsLooped = onoff;
				}
			}
		}

		public bool GetLooped ()
		{
			return mIsLooped;
		}

		/// <summary>
		/// Also clears mWasPlayingBeforePause, so a ResumeGame with no PauseGame in between leaves
		/// this effect silent.
		/// </summary>
		internal void Pause()
		{
			for (int i = 0; i < mInstances.Count; ++i)
			{
				mInstances[i].Pause();
			}
			mWasPlayingBeforePause = false;
		}

		internal void Stop()
		{
			for (int i = 0; i < mInstances.Count; ++i)
			{
				mInstances[i].Stop();
			}
		}

		// Assume we're at "position zero", again.
		internal void Resume()
		{
			// Play starts the current round-robin instance from the beginning, subject to its
			// once-per-frame check, and then every paused instance continues.
			Play();
			for (int i = 0; i < mInstances.Count; ++i)
			{
				mInstances[i].Resume();
			}
		}

		// Notify the game is paused
		internal void PauseGame()
		{
			for (int i = 0; i < mInstances.Count; ++i)
			{
				// Playing instances are paused here and the flag records what was seen, for
				// ResumeGame to act on.
				if (mInstances[i].State == SoundState.Playing)
				{
					mWasPlayingBeforePause = true;
					mInstances[i].Pause();
				}
				else
				{
					mWasPlayingBeforePause = false;
				}
			}
		}

		// Notify the game has been resumed
		internal void ResumeGame()
		{
			// The pool is resumed only when PauseGame left the flag set.
			if (mWasPlayingBeforePause)
			{
				for (int i = 0; i < mInstances.Count; ++i)
				{
					mInstances[i].Resume();
				}
			}
		}

		internal void SetPitch(float pitch)
		{
			for (int i = 0; i < mInstances.Count; ++i)
			{
				mInstances[i].Pitch = pitch;
			}
		}

		internal void SetVolume(float volume)
		{
			for (int i = 0; i < mInstances.Count; ++i)
			{
				// Per-instance volume, which SoundEffect.MasterVolume then scales for all effects.
				mInstances[i].Volume = (volume * VOLUME_MULTIPLIER);
			}
		}

		public int GetNumInstances()
		{
			return mInstances.Count;
		}

		public SoundEffectInstance GetInstance (int index)
		{
			// Throws for any index outside 0..GetNumInstances()-1, as List indexing does.
			return mInstances [index];
		}

		/// <summary>
		/// Disposes the pool and drops the list; any later method that reads mInstances, Play
		/// included, throws NullReferenceException, so no call may follow this.
		/// </summary>
		internal void Shutdown()
		{
			foreach (SoundEffectInstance instance in mInstances)
			{
				instance.Dispose ();
			}
			mInstances = null;
		}
	}

	class THAudio
	{
		public THSoundEffect mEnterDoorSound;
		public THSoundEffect mSecretWorldEntranceSound;
		public THSoundEffect mEggLiftSound;
		public THSoundEffect mEggHitTopSound;
		public THSoundEffect mSaveStationActivateSound;
		public THSoundEffect mMetallicPingSound;
		public THSoundEffect mGlitchRepelSound;
		public THSoundEffect mFireWallSound;
		public THSoundEffect mForceFieldDeactivateSound;
		public THSoundEffect mGenericExplosionSound;
		public THSoundEffect mGenericSelectSound;
		public THSoundEffect mGenericConfirmSound;
		public THSoundEffect mGenericBackSound;
		public THSoundEffect mEnterTextSound;
		public THSoundEffect mGenericInvalidSound;
		public THSoundEffect mWeaponSelectSound;
		public THSoundEffect mNanogateSwirlSound;
		public THSoundEffect mNanogateLeaveSound;
		public THSoundEffect mTeletypeBlipSound;
		public THSoundEffect mDialogOpenSound;
		public THSoundEffect mDialogCloseSound;
		public THSoundEffect mWindowSlideSound;
		public THSoundEffect mDrillSound;
		public THSoundEffect mGlitchRaySound;
		public THSoundEffect mAddressDisruptorSound;
		public THSoundEffect mGlitchDamageSound;
		public THSoundEffect mGlitchDestructSound;
		public THSoundEffect mFlameThrowerSound;
		public THSoundEffect mFlameThrower2Sound;
		public THSoundEffect mTendrilsEmergeSound;
		public THSoundEffect mTendrilsRetractSound;
		public THSoundEffect mIonBeamSound;
		public THSoundEffect mTriConeSound;
		public THSoundEffect mWallTraceSound;
		public THSoundEffect mShardsSound;
		public THSoundEffect mDistortionFieldSound;
		public THSoundEffect mLightningGunSound;
		public THSoundEffect mFatBeamTargetSound;
		public THSoundEffect mFatBeamFireSound;
		public THSoundEffect mFootstepSound;
		public THSoundEffect mWallTeleportBeginSound;
		public THSoundEffect mWallTeleportSuccessSound;
		public THSoundEffect mWallTeleportFailureSound;
		public THSoundEffect mWallTeleportChargeSound;
		public THSoundEffect mAirTeleportSuccessSound;
		public THSoundEffect mOverclockSound;
		public THSoundEffect mOverclockCooloffSound;
		public THSoundEffect mDroneDrillSound;
		public THSoundEffect mBreathMeterSound;
		public THSoundEffect mLowHealthBeepSound;

		/// <summary>
		/// Set before loading is tried, so it names the last request even if playing it failed.
		/// </summary>
		private String mCurrentSongName;
		private Song mCurrentSong;
		private ContentManager mContent;
		private THSoundTrackData mSoundTrackData;
		/// <summary>
		/// Game-side music scale, multiplied with the user's setting in ApplySettings; each new
		/// song resets it to 1.
		/// </summary>
		private float mMusicVolume = 1.0f;
		/// <summary>
		/// Fixed scale under the user's effect volume: a setting of 10 gives
		/// SoundEffect.MasterVolume 0.25.
		/// </summary>
		private float mSFXVolume = 0.25f;

		private Dictionary<string, THTrackListing> mSoundTrack;
		/// <summary>
		/// Stopwatch reading in 60ths of a second at the last Update or song change; Update
		/// subtracts it to get the step.
		/// </summary>
		public float mLastMusicFrames;
		Stopwatch mMusicStopWatch;
		private const float BLEND_REENABLE_SECONDS = 10.0f;
		private bool mEnableBeatBlend = true;

		private const float SILENCE_BPM = 80.0f;

		/// <summary>
		/// Value of mTotalBeats before the latest Update, so the pair brackets the last step.
		/// </summary>
		float mLastTotalBeats;
		/// <summary>
		/// Beats since the current song started; reset on song change and held at 0 while no track
		/// is known.
		/// </summary>
		float mTotalBeats;
		/// <summary>
		/// Never reset in the code shown, and keeps advancing when no track is playing.
		/// </summary>
		float mTotalNonSyncedBeats;

		/// <summary>
		/// Cache of effects by name, filled by CreateSoundEffect; pause, resume and stop-all walk
		/// only these.
		/// </summary>
		Dictionary<string, THSoundEffect> mSoundEffects;

		public THAudio (ContentManager content)
		{
			mContent = content;
			mSoundTrackData = (THSoundTrackData)THXMLDataLoader.Deserialize (@"Content/XML/Soundtrack.xml", typeof (THSoundTrackData));

			mSoundTrack = new Dictionary<string, THTrackListing> ();
			foreach (THTrackListing trackListing in mSoundTrackData.mTracks) 
			{
				// Names are keys, so a later entry with a repeated mName replaces the earlier one.
				mSoundTrack [trackListing.mName] = trackListing;
			}

			mMusicStopWatch = Stopwatch.StartNew ();

			// A failed subscription is only logged; construction continues, but then the beat
			// clock is not restarted on song changes.
			try 
			{
				MediaPlayer.ActiveSongChanged += this.ActiveSongChanged;
			}
			catch (Exception e)
			{
				THDebug.PrintException (THLogPriority.WARN, "Caught exception changing songs.", e);
			}

			mSoundEffects = new Dictionary<string,THSoundEffect> ();
		}

		/// <summary>
		/// Settings volumes are divided by 10; for example an effect setting of 5 gives 0.5 × 0.25
		/// = 0.125 master volume. Without settings both scales are 1.
		/// </summary>
		internal void ApplySettings ()
		{
			float masterVolume = 1.0f;
			float masterMusicVolume = 1.0f;
			if (THGame.mGame.GetSettingsData () != null)
			{
				masterVolume = (THGame.mGame.GetSettingsData ().mSFXVolume / 10.0f);
				masterMusicVolume = (THGame.mGame.GetSettingsData ().mMusicVolume / 10.0f);
			}
			// Only the effect volume is kept above zero; music may reach 0.
			if (masterVolume <= 0)
			{
				masterVolume = 0.001f;
			}

			SoundEffect.MasterVolume = masterVolume * mSFXVolume;
			MediaPlayer.Volume = masterMusicVolume * mMusicVolume;
		}

		internal void LoadContent()
		{
			THDebug.Print(THLogPriority.INFO, "Loading audio content.");

			// Settings are applied before any effect is created.
			ApplySettings ();

			// CreateSoundEffect caches by name, so the instance count takes effect only on the
			// first request for a name; any later request gets this same object whatever count it
			// asks for.
			mEnterDoorSound = THGame.mGame.mAudio.CreateSoundEffect ("EnterDoor", 2);
			mSecretWorldEntranceSound = THGame.mGame.mAudio.CreateSoundEffect ("SecretWorldEntrance", 2);
			mEggLiftSound = THGame.mGame.mAudio.CreateSoundEffect ("EggLift");
			mEggHitTopSound = THGame.mGame.mAudio.CreateSoundEffect ("EggHitTop", 2);
			mSaveStationActivateSound = THGame.mGame.mAudio.CreateSoundEffect ("SaveStationActivate");
			mMetallicPingSound = THGame.mGame.mAudio.CreateSoundEffect ("MetallicPing", 4);
			mGlitchRepelSound = THGame.mGame.mAudio.CreateSoundEffect ("GlitchRepel", 4);
			mFireWallSound = THGame.mGame.mAudio.CreateSoundEffect ("FireWall1", 2);
			mForceFieldDeactivateSound = THGame.mGame.mAudio.CreateSoundEffect ("ForceFieldDeactivate");
			mGenericExplosionSound = THGame.mGame.mAudio.CreateSoundEffect ("GenericExplosion1", 2);
			mGenericSelectSound = THGame.mGame.mAudio.CreateSoundEffect ("GenericSelect", 2);
			mGenericConfirmSound = THGame.mGame.mAudio.CreateSoundEffect ("GenericConfirm", 2);
			mGenericBackSound = THGame.mGame.mAudio.CreateSoundEffect ("GenericBack", 2);
			mEnterTextSound = THGame.mGame.mAudio.CreateSoundEffect ("EnterText", 2);
			mGenericInvalidSound = THGame.mGame.mAudio.CreateSoundEffect ("Invalid", 2);
			mWeaponSelectSound = THGame.mGame.mAudio.CreateSoundEffect ("WeaponSelect", 2);
			mNanogateSwirlSound = THGame.mGame.mAudio.CreateSoundEffect ("NanogateSwirl");
			mNanogateLeaveSound = THGame.mGame.mAudio.CreateSoundEffect ("NanogateLeave");
			mTeletypeBlipSound = THGame.mGame.mAudio.CreateSoundEffect ("TeletypeBlip1", 2);
			mDialogOpenSound = THGame.mGame.mAudio.CreateSoundEffect ("DialogOpen", 2);
			mDialogCloseSound = THGame.mGame.mAudio.CreateSoundEffect ("DialogClose", 2);
			mWindowSlideSound = THGame.mGame.mAudio.CreateSoundEffect ("WindowSlide", 3);
			mGlitchDamageSound = THGame.mGame.mAudio.CreateSoundEffect ("GlitchDamage2", 4);
			mGlitchDestructSound = THGame.mGame.mAudio.CreateSoundEffect ("GlitchDestruct", 4);
			mTendrilsEmergeSound = THGame.mGame.mAudio.CreateSoundEffect ("TendrilsEmerge", 1);
			mTendrilsRetractSound = THGame.mGame.mAudio.CreateSoundEffect ("TendrilsRetract", 1);
			mWallTraceSound = THGame.mGame.mAudio.CreateSoundEffect ("WallTrace", 2);
			mShardsSound = CreateSoundEffect ("Shards", 2);
			mFatBeamTargetSound = CreateSoundEffect ("FatBeamTarget", 2);
			mFatBeamFireSound = CreateSoundEffect ("FatBeamFire", 2);
			mFootstepSound = CreateSoundEffect ("TraceFootStep", 3);
			mWallTeleportBeginSound = CreateSoundEffect ("WallTeleportBegin", 2);
			mWallTeleportSuccessSound = CreateSoundEffect ("WallTeleportSuccess", 2);
			mWallTeleportFailureSound = CreateSoundEffect ("WallTeleportFailure", 1);
			mAirTeleportSuccessSound = CreateSoundEffect ("AirTeleportSuccess", 2);
			mOverclockSound = CreateSoundEffect ("Overclock", 2);
			mOverclockCooloffSound = CreateSoundEffect ("OverclockCooloff", 2);
			mBreathMeterSound = CreateSoundEffect ("BreathMeter", 2);
			mLowHealthBeepSound = CreateSoundEffect ("LowHealthBeep", 2);

			// Each looping effect is created with looping on and paused, and GetLooped then being
			// true makes PauseGame and ResumeGame handle it.
			mDrillSound = CreateSoundEffect ("DrillLoop");
			mDrillSound.SetLooped(true);
			mDrillSound.Pause();

			mGlitchRaySound = CreateSoundEffect ("RapidDeepBlips");
			mGlitchRaySound.SetLooped(true);
			mGlitchRaySound.Pause ();

			mAddressDisruptorSound = CreateSoundEffect ("AddressDisruptor");
			mAddressDisruptorSound.SetLooped (true);
			mAddressDisruptorSound.Pause ();

			mFlameThrowerSound = CreateSoundEffect ("Flamethrower1");
			mFlameThrowerSound.SetLooped (true);
			mFlameThrowerSound.Pause ();

			mFlameThrower2Sound = CreateSoundEffect ("Flamethrower2");
			mFlameThrower2Sound.SetLooped (true);
			mFlameThrower2Sound.Pause ();

			mIonBeamSound = CreateSoundEffect ("IonBeam");
			mIonBeamSound.SetLooped (true);
			mIonBeamSound.Pause ();

			mTriConeSound = CreateSoundEffect ("TriCone");
			mTriConeSound.SetLooped (true);
			mTriConeSound.Pause ();

			mDistortionFieldSound = CreateSoundEffect ("DistortionField");
			mDistortionFieldSound.SetLooped (true);
			mDistortionFieldSound.Pause ();

			mLightningGunSound = CreateSoundEffect ("LightningGun");
			mLightningGunSound.SetLooped (true);
			mLightningGunSound.Pause ();

			mWallTeleportChargeSound = CreateSoundEffect ("WallTeleportCharge");
			mWallTeleportChargeSound.SetLooped (true);
			mWallTeleportChargeSound.Pause ();

			mDroneDrillSound = CreateSoundEffect ("DroneDrill");
			mDroneDrillSound.SetLooped (true);
			mDroneDrillSound.Pause ();
		}

		/// <summary>
		/// Returns null for a name not in Soundtrack.xml.
		/// </summary>
		public THTrackListing GetTrack (string songName)
		{
			if (mSoundTrack.ContainsKey (songName))
			{
				return mSoundTrack [songName];
			}
			return null;
		}

		public THTrackListing GetCurrentTrack ()
		{
			if (!String.IsNullOrEmpty (mCurrentSongName))
			{
				return GetTrack (mCurrentSongName);
			}
			return null;
		}

		public int GetSongCount ()
		{
			return mSoundTrackData.mTracks.Count;
		}

		/// <summary>
		/// An index past the end is ignored; songs chosen by index are played with beat blending
		/// off.
		/// </summary>
		internal void PlaySong (int index, bool repeat)
		{
			if (index < mSoundTrackData.mTracks.Count)
			{
				THTrackListing trackListing = mSoundTrackData.mTracks [index];
				PlaySong (trackListing.mName, repeat, false);
			}
		}

		internal void PlaySong (String songName, bool repeat)
		{
			PlaySong (songName, repeat, true);
		}

		/// <summary>
		/// Stops any current song, loads the named track from content, starts it, and resets the
		/// music scale; failures are logged, not thrown.
		/// </summary>
		internal void PlaySong (String songName, bool repeat, bool beatBlend)
		{
			// Don't play a song that's already playing.
			if (MediaPlayer.State == MediaState.Playing && mCurrentSongName == songName)
			{
				return;
			}

			// Recorded before the try, so it stays set even if the lookup or load below throws.
			mCurrentSongName = songName;
			mEnableBeatBlend = beatBlend;

			try
			{
				THDebug.PrintVerbose(THLogPriority.WARN, "Trying to play " + songName);

				// Check if old song is playing
				if (MediaPlayer.State == MediaState.Playing ||
				    MediaPlayer.State == MediaState.Paused)
				{
					THDebug.PrintVerbose(THLogPriority.WARN, "Stopping previous song " + mCurrentSong);
					MediaPlayer.Stop();
				}

				THDebug.PrintVerbose(THLogPriority.WARN, "Looking up song " + songName);
				MediaPlayer.IsRepeating = repeat;
				// An unknown name throws KeyNotFoundException here, which the catch below logs.
				THTrackListing track = mSoundTrack [songName];
				THDebug.PrintVerbose(THLogPriority.WARN, "Loading song from content " + track.mFileName);
				mCurrentSong = mContent.Load<Song>(@"Audio/Music/" + track.mFileName);
				THDebug.PrintVerbose(THLogPriority.WARN, "Playing track " + track.mFileName);
				MediaPlayer.Play(mCurrentSong);
				// A new song undoes any scale set by SetMusicVolume.
				mMusicVolume = 1.0f;
				ApplySettings ();
			}
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception trying to play song " + songName, e);
			}
		}

		internal void PauseSong()
		{
			try
			{
				MediaPlayer.Pause ();
			}
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.WARN, "Caught exception pausing song.", e);
			}
		}

		internal void StopSong()
		{
			try 
			{
				if (MediaPlayer.State == MediaState.Playing || MediaPlayer.State == MediaState.Paused)
				{
					MediaPlayer.Stop();
				}
			}
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception trying to stop song.", e);
			}
		}

		internal void SetMusicVolume (float volume)
		{
			mMusicVolume = volume;
			ApplySettings ();
		}

		public float GetMusicVolume ()
		{
			return mMusicVolume;
		}

		internal void ResumeSong()
		{
			try
			{
				MediaPlayer.Resume();
			}
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.WARN, "Caught exception resuming song.", e);
			}
		}

		public bool IsMusicPlaying ()
		{
			return MediaPlayer.State == MediaState.Playing;
		}

		/// <summary>
		/// Restarts the beat clock at the new song's start: the stopwatch is zeroed, so
		/// mLastMusicFrames is near 0 and the next Update measures from there, and mTotalBeats
		/// restarts at 0 while mTotalNonSyncedBeats keeps running.
		/// </summary>
		internal void ActiveSongChanged (object sender, EventArgs e)
		{
			mMusicStopWatch.Reset ();
			mMusicStopWatch.Start ();
			mLastMusicFrames = (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
			mTotalBeats = 0.0f;
		}

		public float GetBeatCount ()
		{
			return mTotalBeats;
		}

		public float GetLastBeatCount ()
		{
			return mLastTotalBeats;
		}

		public float GetNonSyncedBeatCount ()
		{
			return mTotalNonSyncedBeats;
		}

		/// <summary>
		/// Maps sin(beats·π/beatsPerPulse + π·phaseOffset) times amplitude, clamped to -1..1, onto
		/// 0..1, completing one cycle every 2·beatsPerPulse beats; with beatsPerPulse 1, amplitude
		/// 1 and phase 0, beat 0 gives 0.5 and beat 0.5 gives 1.
		/// </summary>
		public float GetPulseValue (float beatsPerPulse, float amplitude, float phaseOffset)
		{
			float sinValue = (float)Math.Sin(((mTotalBeats) * MathHelper.Pi / beatsPerPulse) + (MathHelper.Pi * phaseOffset));
			float pulseVal = MathHelper.Clamp(sinValue * amplitude, -1.0f, 1.0f);
			pulseVal += 1.0f;
			pulseVal *= 0.5f;
			return pulseVal;
		}

		/// <summary>
		/// Returns the cached effect for the name, creating it with maxInstances only if none
		/// exists yet.
		/// </summary>
		public THSoundEffect CreateSoundEffect (string name, int maxInstances)
		{
			if (!mSoundEffects.ContainsKey (name))
			{
				mSoundEffects [name] = new THSoundEffect (mContent, name, maxInstances);
			}
			return mSoundEffects [name];
		}

		/// <summary>
		/// Bypasses the cache, so PauseGame, ResumeGame and StopAllSoundEffects never reach the
		/// result; the caller owns it.
		/// </summary>
		public THSoundEffect CreateUniqueSoundEffect (string name, int maxInstances)
		{
			return new THSoundEffect (mContent, name, maxInstances);
		}

		public THSoundEffect CreateSoundEffect (string name)
		{
			return CreateSoundEffect (name, 1);
		}

		/// <summary>
		/// Creates the effect with one instance if it is new, then plays it under Play's
		/// once-per-frame rule.
		/// </summary>
		public THSoundEffect PlaySoundEffect (string name)
		{
			THSoundEffect se = CreateSoundEffect (name, 1);
			se.Play();
			return se;
		}

		/// <summary>
		/// Only looping effects are paused here; one-shot effects run on.
		/// </summary>
		internal void PauseGame()
		{
			foreach (KeyValuePair<string,THSoundEffect> keyValuePair in mSoundEffects)
			{
				THSoundEffect soundEffect = keyValuePair.Value;
				if (soundEffect.GetLooped ())
				{
					soundEffect.PauseGame();
				}
			}
		}

		internal void ResumeGame()
		{
			foreach (KeyValuePair<string,THSoundEffect> keyValuePair in mSoundEffects)
			{
				THSoundEffect soundEffect = keyValuePair.Value;
				if (soundEffect.GetLooped ())
				{
					soundEffect.ResumeGame();
				}
			}
		}

		/// <summary>
		/// Stops every cached effect, looping or not; effects from CreateUniqueSoundEffect are not
		/// reached.
		/// </summary>
		internal void StopAllSoundEffects()
		{
			foreach (KeyValuePair<string,THSoundEffect> keyValuePair in mSoundEffects)
			{
				THSoundEffect soundEffect = keyValuePair.Value;
				soundEffect.Stop ();
			}
		}

		public float GetCurrentSongFrames()
		{
				// 60ths of a second since the last song change, or since construction if none
				// happened.
				return (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
		}

		/// <summary>
		/// Advances the beat counters by the time since the previous call and returns that step in
		/// 60ths of a second; at 120 BPM a step of 15 gives half a beat.
		/// </summary>
		public float Update ()
		{
			float currentMusicFrames = (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
			float deltaUpdates = currentMusicFrames - mLastMusicFrames;
			mLastMusicFrames = currentMusicFrames;
			mLastTotalBeats = mTotalBeats;

			if (GetCurrentTrack () == null)
			{
				mTotalBeats = 0.0f;
				// 45 frames per beat is what GetFramesPerBeat gives at SILENCE_BPM, 80 BPM, so the
				// unsynced count keeps a steady pulse without music.
				mTotalNonSyncedBeats += deltaUpdates/45.0f;
			} 
			else 
			{
				mTotalBeats += deltaUpdates / GetCurrentTrack ().GetFramesPerBeat ();
				mTotalNonSyncedBeats += deltaUpdates / GetCurrentTrack ().GetFramesPerBeat ();
			}

			return deltaUpdates;
		}
	}
}
