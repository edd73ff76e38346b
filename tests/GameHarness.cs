using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using WelveRex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelveRex.Tests
{
    /// <summary>
    /// One THGame for the whole test run (the game is a process-wide singleton), stepped a frame at
    /// a time. Keys are pressed on MonoGame's own keyboard device, which THInput reads.
    /// </summary>
    static class GameHarness
    {
        static THGame sGame;
        static List<Keys> sKeys;

        public static readonly string SaveHome = Path.Combine(Path.GetTempPath(), "welverex-tests-" + Guid.NewGuid().ToString("N"));

        public static THGame Game
        {
            get
            {
                if (sGame == null)
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveHome);
                    Environment.CurrentDirectory = AppContext.BaseDirectory;
                    THDebug.Initialize();
                    sGame = new THGame();
                    // One step is one frame of game time (1/60 s), however fast the machine runs.
                    sGame.IsFixedTimeStep = true;
                    // No sleep per frame while the window lacks focus.
                    sGame.InactiveSleepTime = TimeSpan.Zero;
                    sGame.RunOneFrame();
                    sKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                }
                return sGame;
            }
        }

        static readonly FieldInfo sAccumulated = typeof(Microsoft.Xna.Framework.Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo sPreviousTicks = typeof(Microsoft.Xna.Framework.Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo sTimer = typeof(Microsoft.Xna.Framework.Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Runs frames back to back: each is made due at once, so MonoGame's fixed time step runs
        /// exactly one update without waiting for the wall clock.
        /// </summary>
        public static void Frames(int count)
        {
            THGame game = Game;
            for (int i = 0; i < count; ++i)
            {
                sAccumulated.SetValue(game, game.TargetElapsedTime);
                sPreviousTicks.SetValue(game, ((System.Diagnostics.Stopwatch)sTimer.GetValue(game)).Elapsed.Ticks);
                game.RunOneFrame();
            }
        }

        /// <summary>Presses and releases each key in turn, with a few frames after each.</summary>
        public static void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Hold(key, 2);
                Frames(4);
            }
        }

        public static void Hold(Keys key, int frames)
        {
            THGame game = Game;
            sKeys.Add(key);
            Frames(frames);
            sKeys.Remove(key);
        }

        /// <summary>Holds several keys together, e.g. a direction and Jump.</summary>
        public static void Hold(int frames, params Keys[] keys)
        {
            THGame game = Game;
            sKeys.AddRange(keys);
            Frames(frames);
            foreach (Keys key in keys)
                sKeys.Remove(key);
        }

        /// <summary>The state on top of the main state stack, or of the UI stack when one is open.</summary>
        public static THGameState TopState
        {
            get
            {
                THGameStateManager manager = Game.mUIStateManager.GetStateCount() > 0 ? Game.mUIStateManager : Game.mStateManager;
                return manager.GetState(manager.GetStateCount() - 1);
            }
        }

        /// <summary>
        /// Steps frames until the top state is of type T, or fails after maxFrames; then lets its
        /// fade in (30 frames in every screen) finish.
        /// </summary>
        public static T WaitFor<T>(int maxFrames = 600) where T : THGameState
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (TopState is T found)
                {
                    Frames(40);
                    return found;
                }
                Frames(1);
            }
            throw new Xunit.Sdk.XunitException("Waited for " + typeof(T).Name + "; on top is " + TopState.GetType().Name);
        }
    }
}
