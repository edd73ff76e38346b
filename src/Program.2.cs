/*
 * Starts the game: sets up logging, lets joystick events arrive while the window is in the
 * background, then runs the game once. If that run failed because no audio hardware was found, it
 * sets the FNA variable that disables sound and runs a fresh game a second time. RunGame builds,
 * runs and disposes one game and logs any exception rather than letting it escape. It reports the
 * audio failure to Main only through the static flag.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using WelveRex;
using SDL2;

namespace WelveRex
{
    static class Program
    {
        /// <summary>
        /// Set only by RunGame's audio-hardware handler, and read by Main once after the first run,
        /// so the game is retried at most once.
        /// </summary>
        private static bool mRetryWithoutAudio;

        private static void Main(string[] args)
        {
            THDebug.Initialize();

            SDL.SDL_SetHint("SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS", "1");

            RunGame();

            if (mRetryWithoutAudio)
            {
                THDebug.Print(THLogPriority.ERROR,
                    "Audio device wasn't found; disabling sound and retrying.");
                // Set before the second RunGame, so the newly constructed game starts with sound
                // disabled.
                System.Environment.SetEnvironmentVariable("FNA_AUDIO_DISABLE_SOUND", "1");

                RunGame();
            }
        }

        private static void RunGame()
        {
            THGame game = null;
            try
            {
                // A failed construction is logged and leaves game null, so Run and Dispose are
                // both skipped.
                game = new THGame();
            }
            catch (Exception e)
            {
                THDebug.PrintException(THLogPriority.ERROR, "Caught exception constructing THGame().", e);
            }

            if (game != null)
            {
                try
                {
                    game.Run();
                }
                catch (NoAudioHardwareException e)
                {
                    THDebug.PrintException(THLogPriority.ERROR, "No audio hardware found! Do you need to plugin speakers/headphones?", e);

                    if (!mRetryWithoutAudio)
                    {
                        mRetryWithoutAudio = true;
                    }
                }
                catch (Exception e)
                {
                    THDebug.PrintException(THLogPriority.FATAL, "Caught exception running main loop.", e);
                }
                finally
                {
                    // Runs whether Run returned or threw, so the first game is disposed before
                    // Main starts any retry.
                    game.Dispose();
                }
            }
        }
    }
}
