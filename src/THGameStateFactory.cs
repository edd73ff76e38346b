/*
 * Keeps a static dictionary from state names to creation delegates, shared by every factory
 * instance. AddDelegate registers a creator under a name, and CreateGameState looks that name up
 * and calls the creator with a ContentManager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	internal class THGameStateFactory
	{
		public static Dictionary<string, THGameStateCreationDelegate> mCreationDelegates = new Dictionary<string, THGameStateCreationDelegate>();

		public static void AddDelegate(string name, THGameStateCreationDelegate creator)
		{
			if (THGameStateFactory.mCreationDelegates == null)
			{
				THGameStateFactory.mCreationDelegates = new Dictionary<string, THGameStateCreationDelegate>();
			}

			// A second registration under the same name is ignored with a verbose message, so the
			// first creator stays in place.
			if (THGameStateFactory.mCreationDelegates.ContainsKey(name))
			{
				THDebug.PrintVerbose("GameState factory already contains a creation delegate for state " + name);
				return;
			}

			THGameStateFactory.mCreationDelegates[name] = creator;
		}

		public THGameState CreateGameState(ContentManager content, string name)
		{
			// A null name or an unregistered name returns null rather than throwing.
			if (name != null && THGameStateFactory.mCreationDelegates.ContainsKey(name))
			{
				return THGameStateFactory.mCreationDelegates[name](content);
			}
			return null;
		}
	}
}
