using System;
using System.Globalization;

namespace WelveRex
{
	/// <summary>
	/// Command side of the debug console window. Execute echoes the entered line (prompt
	/// included), runs its command and writes the answer back through the window. Every written
	/// line also goes to the HUD's console lines and into History, a ring the window replays when
	/// it opens; History_Next is the next slot to write. Reset runs each time gameplay starts.
	/// </summary>
	static class DebugConsole
	{
		private const int HISTORY_LENGTH = 20;

		public static string[] History = new string[HISTORY_LENGTH];
		public static int History_Next = 0;

		/// <summary>
		/// Clears the output history and undoes the time stretch a command may have set.
		/// </summary>
		internal static void Reset()
		{
			Array.Clear(History, 0, History.Length);
			History_Next = 0;
			THGame.mGame.SetTimeStretch(1.0f);
		}

		private static void WriteLine(THConsoleWindow console, string line)
		{
			console.WriteLine(line);
			THGame.GetGameplay().mHUD.GetConsoleUI().AddLine(line);
			History[History_Next++] = line;
			if (History_Next >= History.Length)
			{
				History_Next = 0;
			}
		}

		/// <summary>
		/// Commands: "timestretch n" scales game time by n (0.5 runs at half speed, see
		/// THGame.Update) and "close" closes the console. Anything else is reported as unknown and
		/// returns no flags, so the window plays its invalid sound.
		/// </summary>
		internal static CommandResult Execute(string input, THConsoleWindow console)
		{
			WriteLine(console, input);
			// input[0] is the '>' prompt.
			string[] args = input.Substring(1).ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length == 0)
			{
				return CommandResult.Success;
			}

			switch (args[0])
			{
				case "timestretch":
					float timeStretch;
					if (args.Length == 2 && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out timeStretch) && timeStretch > 0)
					{
						THGame.mGame.SetTimeStretch(timeStretch);
						WriteLine(console, "time stretch " + timeStretch.ToString(CultureInfo.InvariantCulture));
						return CommandResult.Success;
					}
					WriteLine(console, "usage: timestretch <scale>");
					return 0;
				case "close":
					return CommandResult.Success | CommandResult.Close;
			}
			WriteLine(console, "unknown command: " + args[0]);
			return 0;
		}
	}
}
