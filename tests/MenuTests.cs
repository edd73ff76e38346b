using Microsoft.Xna.Framework.Input;
using WelveRex;
using Xunit;
using static WelveRex.Tests.GameHarness;

namespace WelveRex.Tests
{
    /// <summary>
    /// The menu jobs, reached from the title screen with the keyboard as a player does (arrows
    /// move, Space chooses, Q goes back).
    /// </summary>
    public class MenuTests
    {
        static THSettingsData SavedSettings()
        {
            return (THSettingsData)Game.GetSaveManager().LoadObject(typeof(THSettingsData), "Settings.xml");
        }

        static void OpenOptions()
        {
            WaitFor<THTitleState>();
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Space);
            WaitFor<THOptionsState>();
        }

        [Fact]
        public void VideoOptionsApplyTheWindowScaleAndSaveIt()
        {
            OpenOptions();
            Press(Keys.Down, Keys.Down, Keys.Space);
            WaitFor<THVideoOptionsState>();
            Press(Keys.Left);
            Assert.Equal(1, Game.GetSettingsData().mWindowScale);
            Assert.Equal(480, Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Press(Keys.Q);
            WaitFor<THOptionsState>();
            Assert.Equal(1, SavedSettings().mWindowScale);
            Press(Keys.Q);
            WaitFor<THTitleState>();
        }
    }
}
