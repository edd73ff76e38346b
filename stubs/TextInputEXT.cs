// Stand-in for FNA's TextInputEXT (MonoGame lacks it): hands on the characters of MonoGame's
// GameWindow.TextInput while text input is started. THGame attaches its window at start.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class TextInputEXT
    {
        static bool sActive;

        public static event Action<char> TextInput;

        public static void Attach(GameWindow window)
        {
            window.TextInput += (sender, e) =>
            {
                if (sActive && TextInput != null)
                    TextInput(e.Character);
            };
        }

        public static void StartTextInput() { sActive = true; }
        public static void StopTextInput() { sActive = false; }
    }
}
