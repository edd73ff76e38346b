/*
 * A static name-to-delegate registry that builds game states by name. Delegates are added once
 * under a string key and later invoked with a ContentManager to produce a new state.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using TimeHunter.Menu;
using TimeHunter.MapSystem;

namespace WelveRex
{ 
    class THGameStateFactory  
    {
        public static Dictionary<string, THGameStateCreationDelegate> mCreationDelegates = new Dictionary<string, THGameStateCreationDelegate>();

        public static void AddDelegate(string name, THGameStateCreationDelegate creator)
        {
            // The field is public and can be reassigned, so a null dictionary is rebuilt before
            // use.
            if (mCreationDelegates == null)
            {
                mCreationDelegates = new Dictionary<string, THGameStateCreationDelegate>();
            }

            // The first delegate registered for a name wins; later ones are logged and ignored.
            if (mCreationDelegates.ContainsKey(name))
            {
                THDebug.PrintVerbose("GameState factory already contains a creation delegate for state " + name);
                return;
            }

            mCreationDelegates[name] = creator;
        }

        public THGameStateFactory()
        {
        }

        public THGameState CreateGameState(ContentManager content, string name)
        {
            // Null or unregistered names yield null instead of throwing.
            if (name != null && mCreationDelegates.ContainsKey(name))
            {
                return mCreationDelegates[name].Invoke(content);
            }

            return null;
        }
    }
}
