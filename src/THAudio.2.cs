/*
 * Plays music and sound effects and keeps a beat clock tied to the current song. The constructor
 * reads the track list from XML into a name-keyed dictionary and starts a stopwatch. LoadContent
 * builds the effects through a name-keyed cache, and the group pause, resume and stop methods walk
 * that cache. PlaySong loads a Song through the content manager and hands it to MediaPlayer, whose
 * song-change event restarts the stopwatch and the synced beat count. Beat counts only advance
 * when Update turns stopwatch time into 60-per-second frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace WelveRex {
	class THAudio {
		const float BLEND_REENABLE_SECONDS = 10.0f;
		/// <summary>
		/// Tempo for the unsynced count while no known track is current; in Update it works out to
		/// 60 / (80 / 60) = 45 frames per beat.
		/// </summary>
		const float SILENCE_BPM = 80.0f;

		string mCurrentSongName;
		Song mCurrentSong;
		ContentManager mContent;
		THSoundTrackData mSoundTrackData;
		Dictionary<string, THTrackListing> mSoundTrack;

		/// <summary>
		/// Multiplier on top of the player's music setting; SetMusicVolume changes it and each
		/// successful PlaySong puts it back to 1.
		/// </summary>
		float mMusicVolume = 1.0f;
		/// <summary>
		/// With this scale, a full SFX setting gives a master volume of 0.25.
		/// </summary>
		float mSFXVolume = 0.25f;

		/// <summary>
		/// Stopwatch reading in frames at the last Update or song change; Update subtracts it to
		/// get elapsed frames.
		/// </summary>
		public float mLastMusicFrames;
		// stopwatch to measure time elapsed since the beginning of the song to sync events
		Stopwatch mMusicStopWatch;
		float mLastTotalBeats;
		float mTotalBeats;
		/// <summary>
		/// This class never resets it, so it keeps advancing through silence and across song
		/// changes.
		/// </summary>
		float mTotalNonSyncedBeats;
		bool mEnableBeatBlend = true;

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
		/// Only effects from CreateSoundEffect are cached here, and only these are paused, resumed
		/// and stopped as a group.
		/// </summary>
		Dictionary<string, THSoundEffect> mSoundEffects;

		public THAudio(ContentManager content) {
			mContent = content;

			// A repeated mName keeps the later listing in the dictionary, while mTracks, and so
			// GetSongCount, still holds both.
			mSoundTrackData = (THSoundTrackData)THXMLDataLoader.Deserialize("Content/XML/Soundtrack.xml", typeof(THSoundTrackData));
			mSoundTrack = new Dictionary<string, THTrackListing>();
			foreach (THTrackListing curTrackListing in mSoundTrackData.mTracks) {
				mSoundTrack[curTrackListing.mName] = curTrackListing;
			}
			mMusicStopWatch = Stopwatch.StartNew();

			// Watch for song change event 
			try {
				// If subscribing fails it is only logged, and beat timing then runs from
				// construction with no resets on song changes.
				MediaPlayer.ActiveSongChanged += ActiveSongChanged;
			} catch (Exception e) {
				THDebug.PrintException(THLogPriority.WARN, "Caught exception changing songs.", e);
			}

			// Initialize sound effects
			mSoundEffects = new Dictionary<string, THSoundEffect>();
		}

		/// <summary>
		/// Settings are divided by 10 and multiplied by this object's multipliers: SFX 4 and music
		/// 8 give SoundEffect.MasterVolume 0.4 × 0.25 = 0.1 and MediaPlayer.Volume 0.8. Without
		/// settings data both count as full, and a zero SFX setting ends up as 0.00025.
		/// </summary>
		internal void ApplySettings() {
			float sfxSetting = 1.0f;
			float musicSetting = 1.0f;
			if (THGame.mGame.GetSettingsData() != null) {
				sfxSetting = THGame.mGame.GetSettingsData().mSFXVolume / 10.0f;
				musicSetting = THGame.mGame.GetSettingsData().mMusicVolume / 10.0f;
			}
			if (sfxSetting <= 0) {
				// Totally zeroing SFX breaks looped SFX, mute tiny instead
				sfxSetting = 0.001f;
			}

			SoundEffect.MasterVolume = sfxSetting * mSFXVolume;
			MediaPlayer.Volume = musicSetting * mMusicVolume;
		}

		/// <summary>
		/// Must run after THGame.mGame.mAudio is assigned, since the first block of effects is
		/// created through that reference.
		/// </summary>
		internal void LoadContent() {
			THDebug.Print(THLogPriority.INFO, "Loading audio content.");
			ApplySettings();

			// Sound effect instancing is used all over to allow simultaneous
			// play of the same sound.  Simplicity at the cost of memory.
			mEnterDoorSound = THGame.mGame.mAudio.CreateSoundEffect("EnterDoor", 2);
			mSecretWorldEntranceSound = THGame.mGame.mAudio.CreateSoundEffect("SecretWorldEntrance", 2);
			mEggLiftSound = THGame.mGame.mAudio.CreateSoundEffect("EggLift");
			mEggHitTopSound = THGame.mGame.mAudio.CreateSoundEffect("EggHitTop", 2);
			mSaveStationActivateSound = THGame.mGame.mAudio.CreateSoundEffect("SaveStationActivate");
			mMetallicPingSound = THGame.mGame.mAudio.CreateSoundEffect("MetallicPing", 4);
			mGlitchRepelSound = THGame.mGame.mAudio.CreateSoundEffect("GlitchRepel", 4);
			mFireWallSound = THGame.mGame.mAudio.CreateSoundEffect("FireWall1", 2);
			mForceFieldDeactivateSound = THGame.mGame.mAudio.CreateSoundEffect("ForceFieldDeactivate");
			mGenericExplosionSound = THGame.mGame.mAudio.CreateSoundEffect("GenericExplosion1", 2);
			mGenericSelectSound = THGame.mGame.mAudio.CreateSoundEffect("GenericSelect", 2);
			mGenericConfirmSound = THGame.mGame.mAudio.CreateSoundEffect("GenericConfirm", 2);
			mGenericBackSound = THGame.mGame.mAudio.CreateSoundEffect("GenericBack", 2);
			mEnterTextSound = THGame.mGame.mAudio.CreateSoundEffect("EnterText", 2);
			mGenericInvalidSound = THGame.mGame.mAudio.CreateSoundEffect("Invalid", 2);
			mWeaponSelectSound = THGame.mGame.mAudio.CreateSoundEffect("WeaponSelect", 2);
			mNanogateSwirlSound = THGame.mGame.mAudio.CreateSoundEffect("NanogateSwirl");
			mNanogateLeaveSound = THGame.mGame.mAudio.CreateSoundEffect("NanogateLeave");
			mTeletypeBlipSound = THGame.mGame.mAudio.CreateSoundEffect("TeletypeBlip1", 2);
			mDialogOpenSound = THGame.mGame.mAudio.CreateSoundEffect("DialogOpen", 2);
			mDialogCloseSound = THGame.mGame.mAudio.CreateSoundEffect("DialogClose", 2);
			mWindowSlideSound = THGame.mGame.mAudio.CreateSoundEffect("WindowSlide", 3);
			mGlitchDamageSound = THGame.mGame.mAudio.CreateSoundEffect("GlitchDamage2", 4);
			mGlitchDestructSound = THGame.mGame.mAudio.CreateSoundEffect("GlitchDestruct", 4);
			mTendrilsEmergeSound = THGame.mGame.mAudio.CreateSoundEffect("TendrilsEmerge", 1);
			mTendrilsRetractSound = THGame.mGame.mAudio.CreateSoundEffect("TendrilsRetract", 1);
			mWallTraceSound = THGame.mGame.mAudio.CreateSoundEffect("WallTrace", 2);
			mShardsSound = CreateSoundEffect("Shards", 2);
			mFatBeamTargetSound = CreateSoundEffect("FatBeamTarget", 2);
			mFatBeamFireSound = CreateSoundEffect("FatBeamFire", 2);
			mFootstepSound = CreateSoundEffect("TraceFootStep", 3);
			mWallTeleportBeginSound = CreateSoundEffect("WallTeleportBegin", 2);
			mWallTeleportSuccessSound = CreateSoundEffect("WallTeleportSuccess", 2);
			mWallTeleportFailureSound = CreateSoundEffect("WallTeleportFailure", 1);
			mAirTeleportSuccessSound = CreateSoundEffect("AirTeleportSuccess", 2);
			mOverclockSound = CreateSoundEffect("Overclock", 2);
			mOverclockCooloffSound = CreateSoundEffect("OverclockCooloff", 2);
			mBreathMeterSound = CreateSoundEffect("BreathMeter", 2);
			mLowHealthBeepSound = CreateSoundEffect("LowHealthBeep", 2);

			// Looped effects get one instance each, are set to loop and are left paused; PauseGame
			// and ResumeGame only touch effects whose GetLooped is true.
			mDrillSound = CreateSoundEffect("DrillLoop", 1);
			mDrillSound.SetLooped(true);
			mDrillSound.Pause();
			mGlitchRaySound = CreateSoundEffect("RapidDeepBlips", 1);
			mGlitchRaySound.SetLooped(true);
			mGlitchRaySound.Pause();
			mAddressDisruptorSound = CreateSoundEffect("AddressDisruptor", 1);
			mAddressDisruptorSound.SetLooped(true);
			mAddressDisruptorSound.Pause();
			mFlameThrowerSound = CreateSoundEffect("Flamethrower1", 1);
			mFlameThrowerSound.SetLooped(true);
			mFlameThrowerSound.Pause();
			mFlameThrower2Sound = CreateSoundEffect("Flamethrower2", 1);
			mFlameThrower2Sound.SetLooped(true);
			mFlameThrower2Sound.Pause();
			mIonBeamSound = CreateSoundEffect("IonBeam", 1);
			mIonBeamSound.SetLooped(true);
			mIonBeamSound.Pause();
			mTriConeSound = CreateSoundEffect("TriCone", 1);
			mTriConeSound.SetLooped(true);
			mTriConeSound.Pause();
			mDistortionFieldSound = CreateSoundEffect("DistortionField", 1);
			mDistortionFieldSound.SetLooped(true);
			mDistortionFieldSound.Pause();
			mLightningGunSound = CreateSoundEffect("LightningGun", 1);
			mLightningGunSound.SetLooped(true);
			mLightningGunSound.Pause();
			mWallTeleportChargeSound = CreateSoundEffect("WallTeleportCharge", 1);
			mWallTeleportChargeSound.SetLooped(true);
			mWallTeleportChargeSound.Pause();
			mDroneDrillSound = CreateSoundEffect("DroneDrill", 1);
			mDroneDrillSound.SetLooped(true);
			mDroneDrillSound.Pause();
		}

		public THTrackListing GetTrack(string songName) {
			if (mSoundTrack.ContainsKey(songName)) {
				return mSoundTrack[songName];
			}
			return null;
		}

		/// <summary>
		/// Null when no song was requested or its name is not in the soundtrack; Update then holds
		/// the synced beats at 0.
		/// </summary>
		public THTrackListing GetCurrentTrack() {
			if (!string.IsNullOrEmpty(mCurrentSongName)) {
				return GetTrack(mCurrentSongName);
			}
			return null;
		}

		public int GetSongCount() {
			return mSoundTrackData.mTracks.Count;
		}

		/// <summary>
		/// An index at or past the track count does nothing; this overload passes false for
		/// beatBlend.
		/// </summary>
		internal void PlaySong(int index, bool repeat) {
			if (index < mSoundTrackData.mTracks.Count) {
				THTrackListing curListing = mSoundTrackData.mTracks[index];
				PlaySong(curListing.mName, repeat, false);
			}
		}

		internal void PlaySong(string songName, bool repeat) {
			PlaySong(songName, repeat, true);
		}

		/// <summary>
		/// Returns early only when MediaPlayer is playing and the name matches; a paused copy of
		/// the same song is stopped and restarted from the beginning.
		/// </summary>
		internal void PlaySong(string songName, bool repeat, bool beatBlend) {
			if ((MediaPlayer.State == MediaState.Playing) && (mCurrentSongName == songName)) {
				return; // This song is already playing.
			}
			// The name is stored before the try. If the lookup or load below throws, the name
			// stays set and the previous song is already stopped, and GetCurrentTrack then returns
			// null for an unknown name.
			mCurrentSongName = songName;

			mEnableBeatBlend = beatBlend;

			try {
				THDebug.PrintVerbose(THLogPriority.WARN, "Trying to play " + songName);

				// If there is a song already playing then stop it first.
				if ((MediaPlayer.State == MediaState.Playing) || (MediaPlayer.State == MediaState.Paused)) {
					THDebug.PrintVerbose(THLogPriority.WARN, "Stopping previous song " + mCurrentSong);
					MediaPlayer.Stop();
				}

				THDebug.PrintVerbose(THLogPriority.WARN, "Looking up song " + songName);

				MediaPlayer.IsRepeating = repeat;

				THTrackListing curListing = mSoundTrack[songName];
				THDebug.PrintVerbose(THLogPriority.WARN, "Loading song from content " + curListing.mFileName);

				// Loaded from Audio/Music by the listing's mFileName, not by mName.
				mCurrentSong = mContent.Load<Song>("Audio/Music/" + curListing.mFileName);
				THDebug.PrintVerbose(THLogPriority.WARN, "Playing track " + curListing.mFileName);
				MediaPlayer.Play(mCurrentSong);

				// Each new song starts at the full multiplier, dropping any earlier SetMusicVolume
				// value.
				mMusicVolume = 1.0f;
				ApplySettings();
			} catch (Exception e) {
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception trying to play song " + songName, e);
			}
		}

		/// <summary>
		/// Pause, resume and stop failures are caught and logged rather than passed to the caller.
		/// </summary>
		internal void PauseSong() {
			try {
				MediaPlayer.Pause();
			} catch (Exception e) {
				THDebug.PrintException(THLogPriority.WARN, "Caught exception pausing song.", e);
			}
		}

		internal void StopSong() {
			try {
				if ((MediaPlayer.State == MediaState.Playing) || (MediaPlayer.State == MediaState.Paused)) {
					MediaPlayer.Stop();
				}
			} catch (Exception e) {
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception trying to stop song.", e);
			}
		}

		/// <summary>
		/// A setting of 8 and a volume of 0.5 give MediaPlayer.Volume 0.4.
		/// </summary>
		internal void SetMusicVolume(float volume) {
			mMusicVolume = volume;
			ApplySettings();
		}

		public float GetMusicVolume() {
			return mMusicVolume;
		}

		internal void ResumeSong() {
			try {
				MediaPlayer.Resume();
			} catch (Exception e) {
				THDebug.PrintException(THLogPriority.WARN, "Caught exception resuming song.", e);
			}
		}

		public bool IsMusicPlaying() {
			return MediaPlayer.State == MediaState.Playing;
		}

		// Restart beat timing when the active song changes
		internal void ActiveSongChanged(object sender, EventArgs e) {
			mMusicStopWatch.Reset();
			mMusicStopWatch.Start();
			// Re-read after the restart so the next Update measures from the new zero; keeping the
			// old song's larger reading would make elapsed frames negative.
			mLastMusicFrames = (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
			// Only the synced count restarts; mLastTotalBeats and the unsynced count carry on.
			mTotalBeats = 0;
		}

		public float GetBeatCount() {
			return mTotalBeats;
		}

		public float GetLastBeatCount() {
			return mLastTotalBeats;
		}

		public float GetNonSyncedBeatCount() {
			return mTotalNonSyncedBeats;
		}

		/// <summary>
		/// Computes sin(π·beats/beatsPerPulse + π·phaseOffset) × amplitude, clamps it to [-1, 1]
		/// and maps it to [0, 1], so one cycle spans 2 × beatsPerPulse beats. With beatsPerPulse 1,
		/// amplitude 1 and phase 0, beat 0 gives 0.5, beat 0.5 gives 1 and beat 1.5 gives 0.
		/// Amplitudes above 1 flatten the peaks against the clamp.
		/// </summary>
		public float GetPulseValue(float beatsPerPulse, float amplitude, float phaseOffset) {
			float val = mTotalBeats;
			val *= (float)Math.PI;
			val /= beatsPerPulse;
			val += (float)Math.PI * phaseOffset;
			val = (float)Math.Sin(val);
			val *= amplitude;
			val = MathHelper.Clamp(val, -1, 1);
			val = (val + 1) * 0.5f; // Remap from [-1,1] to [0,1]
			return val;
		}

		/// <summary>
		/// Builds an effect only on the first request for a name; later calls return that same
		/// effect and ignore their maxInstances.
		/// </summary>
		public THSoundEffect CreateSoundEffect(string name, int maxInstances) {
			if (!mSoundEffects.ContainsKey(name)) {
				mSoundEffects[name] = new THSoundEffect(mContent, name, maxInstances);
			}
			return mSoundEffects[name];
		}

		/// <summary>
		/// Not cached, so the group pause, resume and stop methods never reach it.
		/// </summary>
		public THSoundEffect CreateUniqueSoundEffect(string name, int maxInstances) {
			THSoundEffect retVal = new THSoundEffect(mContent, name, maxInstances);
			return retVal;
		}

		public THSoundEffect CreateSoundEffect(string name) {
			return CreateSoundEffect(name, 1);
		}

		/// <summary>
		/// A name not requested before gets a single instance.
		/// </summary>
		public THSoundEffect PlaySoundEffect(string name) {
			THSoundEffect retVal = CreateSoundEffect(name, 1);
			retVal.Play();
			return retVal;
		}

		internal void PauseGame() {
			// Pause looped sounds.
			foreach (KeyValuePair<string, THSoundEffect> curPair in mSoundEffects) {
				THSoundEffect curSoundEffect = curPair.Value;
				if (curSoundEffect.GetLooped()) {
					curSoundEffect.PauseGame();
				}
			}
		}

		internal void ResumeGame() {
			// Resume looped sounds
			foreach (KeyValuePair<string, THSoundEffect> curPair in mSoundEffects) {
				THSoundEffect curSoundEffect = curPair.Value;
				if (curSoundEffect.GetLooped()) {
					curSoundEffect.ResumeGame();
				}
			}
		}

		/// <summary>
		/// Stops every cached effect, looped or not.
		/// </summary>
		internal void StopAllSoundEffects() {
			foreach (KeyValuePair<string, THSoundEffect> curPair in mSoundEffects) {
				THSoundEffect curSoundEffect = curPair.Value;
				curSoundEffect.Stop();
			}
		}

		public float GetCurrentSongFrames() {
			return (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
		}

		/// <summary>
		/// Returns the frames since the previous Update, taken from the stopwatch, so irregular
		/// calls still add up to real time. Without a current track the synced count is held at 0
		/// and the unsynced one gains 1 per 45 frames. With a track, both gain elapsed frames
		/// divided by its GetFramesPerBeat.
		/// </summary>
		public float Update() {
			float musicDeltaFrames = (float)mMusicStopWatch.Elapsed.TotalSeconds * 60.0f;
			float elapsedFrames = musicDeltaFrames - mLastMusicFrames;
			mLastMusicFrames = musicDeltaFrames;

			mLastTotalBeats = mTotalBeats;
			if (GetCurrentTrack() == null) {
				mTotalBeats = 0;
				mTotalNonSyncedBeats += elapsedFrames / (60.0f / (SILENCE_BPM / 60.0f));
			} else {
				mTotalBeats += elapsedFrames / GetCurrentTrack().GetFramesPerBeat();
				mTotalNonSyncedBeats += elapsedFrames / GetCurrentTrack().GetFramesPerBeat();
			}

			return elapsedFrames;
		}
	}
}
