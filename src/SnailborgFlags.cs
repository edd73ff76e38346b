/*
 * Holds two shared static tuning values, a speed and a minimum Z.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    class SnailborgFlags
    {
        public static float SPEED = 0.5f;
        public static float MINIMUM_Z = 16.0f;
    }
}
