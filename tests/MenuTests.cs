using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using WelveRex;
using WelveRex.Source.Engine;
using Xunit;
using static WelveRex.Tests.GameHarness;

namespace WelveRex.Tests
{
    /// <summary>
    /// The menus, reached from the title screen with the keyboard as a player does (arrows
    /// move, Space chooses, Q goes back). Each test ends on the title screen with the settings it
    /// changed put back.
    /// </summary>
    public class MenuTests
    {
        static THSettingsData Settings => Game.GetSettingsData();

        static THSettingsData SavedSettings()
        {
            return (THSettingsData)Game.GetSaveManager().LoadObject(typeof(THSettingsData), "Settings.xml");
        }

        static void OpenOptions()
        {
            Choose(WaitFor<THTitleState>(), "mOptionsText");
            WaitFor<THOptionsState>();
        }

        static void BackToTitle()
        {
            Press(Keys.Q);
            WaitFor<THTitleState>();
        }

        static string FileText(string file, string key)
        {
            THText text = (THText)THXMLDataLoader.Deserialize("Content/Text/" + file, typeof(THText));
            text.Initialize();
            return text.GetText(key);
        }

        /// <summary>
        /// Alt+Enter toggles full screen in the settings and on the device, and back; on that
        /// frame the title takes no Enter.
        /// </summary>
        [Fact]
        public void AltEnterTogglesFullScreen()
        {
            WaitFor<THTitleState>();
            Hold(2, Keys.LeftAlt, Keys.Enter);
            Frames(4);
            Assert.True(Settings.mFullscreen);
            Assert.True(THGame.mGraphics.GetDeviceManager().IsFullScreen);
            Assert.IsType<THTitleState>(TopState);
            Hold(2, Keys.LeftAlt, Keys.Enter);
            Frames(4);
            Assert.False(Settings.mFullscreen);
            Assert.False(THGame.mGraphics.GetDeviceManager().IsFullScreen);
            Assert.IsType<THTitleState>(TopState);
        }

        [Fact]
        public void VideoOptionsApplyTheWindowScaleAndSaveIt()
        {
            OpenOptions();
            Press(Keys.Down, Keys.Down, Keys.Space);
            WaitFor<THVideoOptionsState>();
            Press(Keys.Left);
            Assert.Equal(1, Settings.mWindowScale);
            Assert.Equal(480, Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            // 1 is the smallest scale.
            Press(Keys.Left);
            Assert.Equal(1, Settings.mWindowScale);
            Press(Keys.Q);
            WaitFor<THOptionsState>();
            Assert.Equal(1, SavedSettings().mWindowScale);
            Press(Keys.Down, Keys.Down, Keys.Space);
            WaitFor<THVideoOptionsState>();
            Press(Keys.Right, Keys.Q);
            WaitFor<THOptionsState>();
            Assert.Equal(2, Settings.mWindowScale);
            BackToTitle();
        }

        [Fact]
        public void AudioOptionsApplyTheVolumesAndTheOptionsMenuSavesThem()
        {
            float fullSfx = SoundEffect.MasterVolume;
            float fullMusic = MediaPlayer.Volume;
            OpenOptions();
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Space);
            WaitFor<THAudioOptionsState>();
            // 10 is the loudest; Left then lowers the effects to 9, Down Left the music.
            Press(Keys.Right, Keys.Left, Keys.Down, Keys.Left);
            Assert.Equal(9, Settings.mSFXVolume);
            Assert.Equal(9, Settings.mMusicVolume);
            Assert.Equal(fullSfx * 0.9f, SoundEffect.MasterVolume, 4);
            Assert.Equal(fullMusic * 0.9f, MediaPlayer.Volume, 4);
            // METAL_PING ON: the metallic ping is not played, and is again once it is OFF.
            Press(Keys.Down, Keys.Space);
            Assert.True(Settings.mDisablePing);
            List<SoundEffectInstance> pings = Field<List<SoundEffectInstance>>(Game.mAudio.mMetallicPingSound, "mInstances");
            Game.mAudio.mMetallicPingSound.Play();
            Assert.DoesNotContain(pings, p => p.State == SoundState.Playing);
            Press(Keys.Q);
            WaitFor<THOptionsState>();
            BackToTitle();
            THSettingsData saved = SavedSettings();
            Assert.Equal(9, saved.mSFXVolume);
            Assert.Equal(9, saved.mMusicVolume);
            Assert.True(saved.mDisablePing);

            Settings.mSFXVolume = Settings.mMusicVolume = 10;
            Settings.mDisablePing = false;
            Game.mAudio.ApplySettings();
            Game.mAudio.mMetallicPingSound.Play();
            Assert.Contains(pings, p => p.State == SoundState.Playing);

            // An effect whose file is missing is logged on load and plays nothing.
            Game.mAudio.CreateUniqueSoundEffect("NoSuchSound", 2).Play();
        }

        [Fact]
        public void LanguageSwitchLoadsThatLanguagesTextAndBack()
        {
            // The shared game started with no language saved, so in the system language; a
            // language saved here is the one the next start begins in.
            Assert.Equal(Game.GetSystemLanguage(), Game.GetLanguage());
            OpenOptions();
            // English is the first language; German is two to its right.
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Right, Keys.Space);
            Assert.Equal(THLanguageOption.German, Game.GetLanguage());
            Assert.Equal(THLanguageOption.German, Settings.mLanguage);
            foreach ((string file, string key) in new[] { ("UI", "TITLE_NEW_GAME"), ("Messages", "SAVE_COMPLETED"), ("Items", "DATAGRENADE_NAME"), ("Notes", "NOTE6_NAME") })
            {
                Assert.Equal(FileText(file + "_German.xml", key), Game.GetText().GetText(key));
                Assert.NotEqual(FileText(file + "_English.xml", key), Game.GetText().GetText(key));
            }
            Press(Keys.Left, Keys.Left, Keys.Space);
            Assert.Equal(THLanguageOption.English, Game.GetLanguage());
            Assert.Equal(FileText("UI_English.xml", "TITLE_NEW_GAME"), Game.GetText().GetText("TITLE_NEW_GAME"));
            BackToTitle();
            Assert.Equal(THLanguageOption.English, SavedSettings().mLanguage);
            Assert.True(SavedSettings().mLanguageSet);
        }

        [Fact]
        public void WeaponSelectStyleIsSaved()
        {
            OpenOptions();
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Space);
            Assert.Equal(THItemSelectUIStyle.LINEAR, Settings.mItemSelectUI);
            BackToTitle();
            Assert.Equal(THItemSelectUIStyle.LINEAR, SavedSettings().mItemSelectUI);

            Settings.mItemSelectUI = THItemSelectUIStyle.RING;
        }

        /// <summary>
        /// Rebinds Fire from F to G and saves. Defaults then Cancel must leave G, although Defaults
        /// reaches the live input at once; Defaults then Save brings F back.
        /// </summary>
        [Fact]
        public void KeyboardConfigRebindsAnActionAndCancelKeepsTheSavedMapping()
        {
            OpenOptions();
            Press(Keys.Down, Keys.Space);
            Frames(20);
            // Right enters the key grid at Up; Fire is five rows down.
            Press(Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Space, Keys.G);
            Assert.Equal(Keys.F, Game.mInput.GetKeyFromAction(THInputActions.Fire));
            Press(Keys.Left, Keys.Space);
            Assert.Equal(Keys.G, Game.mInput.GetKeyFromAction(THInputActions.Fire));
            Assert.Contains(SavedSettings().mKeyMappings, m => m.mKey == Keys.G && m.mAction == THInputActions.Fire);

            Frames(20);
            Press(Keys.Space);
            Frames(20);
            Press(Keys.Down, Keys.Space);
            Assert.Equal(Keys.F, Game.mInput.GetKeyFromAction(THInputActions.Fire));
            Press(Keys.Down, Keys.Space);
            Assert.Equal(Keys.G, Game.mInput.GetKeyFromAction(THInputActions.Fire));
            Assert.Contains(SavedSettings().mKeyMappings, m => m.mKey == Keys.G && m.mAction == THInputActions.Fire);

            Frames(20);
            Press(Keys.Space);
            Frames(20);
            Press(Keys.Down, Keys.Space, Keys.Up, Keys.Space);
            Assert.Equal(Keys.F, Game.mInput.GetKeyFromAction(THInputActions.Fire));
            Assert.Contains(SavedSettings().mKeyMappings, m => m.mKey == Keys.F && m.mAction == THInputActions.Fire);
            Frames(20);
            BackToTitle();
        }

        /// <summary>
        /// Jump starts on B (set up through THInput); the window's Defaults then Save put it back
        /// on A. With no pad connected, choosing a button row starts no binding.
        /// </summary>
        [Fact]
        public void ControllerConfigDefaultsAreSaved()
        {
            THInput swapped = new THInput(Settings);
            swapped.MapButtonAction(Buttons.B, THInputActions.Jump);
            swapped.SaveSettings(Settings);
            Game.mInput.LoadButtonSettings(Settings);
            Assert.Equal(Buttons.B, Game.mInput.GetButtonFromAction(THInputActions.Jump));

            OpenOptions();
            Press(Keys.Space);
            Frames(20);
            // A button row, then back to Save: no binding waits for a button.
            Press(Keys.Right, Keys.Space, Keys.Left);
            Press(Keys.Down, Keys.Space, Keys.Up, Keys.Space);
            Assert.Equal(Buttons.A, Game.mInput.GetButtonFromAction(THInputActions.Jump));
            Assert.Contains(SavedSettings().mButtonMappings, m => m.mButton == Buttons.A && m.mAction == THInputActions.Jump);
            Frames(20);
            BackToTitle();
        }

        [Fact]
        public void RandomizerMenuSetsDifficultyProgressionAndSeed()
        {
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            THRandomizerState randomizer = WaitFor<THRandomizerState>();
            Assert.False(Field<bool>(randomizer, "mKonamiEntered"));
            // Up wraps from the first stop to Options; counted from there: Progression Hard,
            // then Difficulty Hard three further up, then Seed three more.
            Press(Keys.Up, Keys.Up, Keys.Space);
            Assert.Equal(RandomizerDifficultySetting.MASOCHIST, Settings.mRandomizerDifficulty);
            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Space);
            Assert.Equal(THDifficultySetting.HARD, Settings.mSpeedRunDifficulty);
            string oldSeed = Settings.mRandomizerSeed;
            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Space);
            string seed = Settings.mRandomizerSeed;
            Assert.Matches("^[0-9]{10}$", seed);
            Assert.NotEqual(oldSeed, seed);

            // Drone opens the seed window; Copy puts the seed in slot 1 and saves at once; Q
            // closes the window.
            THSeedWindow seedWindow = Field<THSeedWindow>(randomizer, "mSeedWindow");
            Press(Keys.S);
            Assert.True(seedWindow.IsOpen());
            Press(Keys.Space, Keys.Down, Keys.Down, Keys.Space);
            Assert.Equal(seed, SavedSettings().mRandomizerSeeds[0]);
            Press(Keys.Q);
            Frames(20);
            Assert.False(seedWindow.IsOpen());
            Assert.Equal(seed, Settings.mRandomizerSeed);
            BackToTitle();

            Settings.mRandomizerDifficulty = RandomizerDifficultySetting.DEFAULT;
            Settings.mSpeedRunDifficulty = THDifficultySetting.NORMAL;
        }

        [Fact]
        public void RandomizerOptionsAreSavedOnCancel()
        {
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            WaitFor<THRandomizerState>();
            Press(Keys.Up, Keys.Space);
            WaitFor<RandomizerOptionsState>();
            // Show seed OFF, Show percent ON, WEB TRACKER OFF.
            Press(Keys.Down, Keys.Right, Keys.Space, Keys.Left, Keys.Down, Keys.Down, Keys.Space, Keys.Down, Keys.Right, Keys.Space);
            Assert.False(Settings.mShowSeed);
            Assert.True(Settings.mEnablePercent);
            Press(Keys.Q);
            WaitFor<THRandomizerState>();
            THSettingsData saved = SavedSettings();
            Assert.False(saved.mShowSeed);
            Assert.True(saved.mEnablePercent);
            Assert.False(saved.mOptInTracker);
            BackToTitle();

            Settings.mShowSeed = true;
            Settings.mEnablePercent = false;
        }

        /// <summary>
        /// A wrong press restarts the code. The Jump that completes it picks nothing on the title.
        /// </summary>
        [Fact]
        public void KonamiCodeOnTheTitleReachesTheRandomizer()
        {
            THTitleState title = WaitFor<THTitleState>();
            Press(Keys.Up, Keys.Down);
            Press(Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.Q, Keys.Space);
            Assert.True(Field<bool>(title, "mKonamiEntered"));
            Assert.Null(title.GetNextState());
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            Assert.True(Field<bool>(WaitFor<THRandomizerState>(), "mKonamiEntered"));
            BackToTitle();
        }

        /// <summary>
        /// The stand-in leaderboard is empty, so paging either way from the first page is refused.
        /// Cancel goes back to the speedrun menu.
        /// </summary>
        [Fact]
        public void SpeedrunMenuSetsDifficultyAndOpensLeaderboards()
        {
            Choose(WaitFor<THTitleState>(), "mSpeedrunText");
            WaitFor<THSpeedrunState>();
            // Up wraps from Go to Leaderboards; Hard is one further up.
            Press(Keys.Up, Keys.Up, Keys.Space);
            Assert.Equal(THDifficultySetting.HARD, Settings.mSpeedRunDifficulty);
            Press(Keys.Down, Keys.Space);
            THLeaderboardState leaderboard = WaitFor<THLeaderboardState>();
            Press(Keys.Right, Keys.Space);
            Assert.Equal(THLeaderboardScope.GlobalAroundUser, Settings.mLeaderboardScope);
            Press(Keys.Left, Keys.Space, Keys.PageDown, Keys.PageUp);
            Assert.Equal(THLeaderboardScope.Global, Settings.mLeaderboardScope);
            Assert.Equal(0, Field<int>(leaderboard, "mStartIndex"));
            Press(Keys.Q);
            WaitFor<THSpeedrunState>();
            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Space);
            Assert.Equal(THDifficultySetting.NORMAL, Settings.mSpeedRunDifficulty);
            BackToTitle();
        }
    }
}
