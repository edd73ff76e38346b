/*
 * Starts the game: sets up logging, applies command-line and SDL settings, then runs the game once
 * and, if that run ended for lack of audio hardware, runs it a second time with FNA sound
 * disabled. RunGame builds and runs one game instance and logs any exception rather than letting
 * it escape. It reports a missing audio device back to Main through the shared static flag.
 */
using System;
using log4net;

using SDL2;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	static class Program
	{
		private static bool mRetryWithoutAudio = false;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Logging is configured first so that every later message goes through the settings
			// loaded from the log config file.
			THDebug.Initialize();
			foreach (string arg in args)
			{
				// The flag is matched without regard to case, and any FNA3D_FORCE_DRIVER value
				// already in the environment is left as it is.
				if (arg.Equals("-opengl", StringComparison.OrdinalIgnoreCase))
				{
					// only set OpenGL if Fna3D wasn't forced to another driver
					if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FNA3D_FORCE_DRIVER")))
					{
						THDebug.Print(THLogPriority.INFO, "Setting FNA3D_FORCE_DRIVER to OpenGL");
						Environment.SetEnvironmentVariable("FNA3D_FORCE_DRIVER", "OpenGL");
					}
				}
			}

			THDebug.Print(THLogPriority.INFO, "Setting SDL Hint to Allow Joystick Background Events");
			SDL.SDL_SetHint("SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS", "1");

			RunGame();

			// Only RunGame's NoAudioHardwareException handler sets this, so the game is run at
			// most twice.
			if (mRetryWithoutAudio)
			{
				THDebug.Print(THLogPriority.ERROR, "Audio device wasn't found; disabling sound and retrying.");
				Environment.SetEnvironmentVariable("FNA_AUDIO_DISABLE_SOUND", "1");
				RunGame();
			}
		}

		private static void RunGame()
		{
			THDebug.Print(THLogPriority.INFO, "RunGame() Begin");
			THGame game = null;
			try { game = new THGame(); }
			catch (Exception e)
			{
				THDebug.PrintException(THLogPriority.ERROR, "Caught exception constructing THGame().", e);
			}

			if (game != null)
			{
				try { game.Run(); }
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
					// This runs whether Run returned or threw, so the first instance is disposed
					// before a retry creates a new one.
					game.Dispose();
				}
			}
			else
				THDebug.Print(THLogPriority.ERROR, "game was null.");

			THDebug.Print(THLogPriority.INFO, "RunGame() End");
		}
	}
}
