/*
 * Holds one shared, publicly writable static speed of 0.5; instances carry no state of their own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class MushroomPoofFlags
    {
        public static float SPEED = 0.5f;

        public MushroomPoofFlags() { }
    }
}
