using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            Holding(key, () => Frames(frames));
        }

        /// <summary>Holds several keys together, e.g. a direction and Jump.</summary>
        public static void Hold(int frames, params Keys[] keys)
        {
            THGame game = Game;
            sKeys.AddRange(keys);
            try
            {
                Frames(frames);
            }
            finally
            {
                foreach (Keys key in keys)
                    sKeys.Remove(key);
            }
        }

        /// <summary>Runs the action with the key held down; the key is let go even when the action fails.</summary>
        public static void Holding(Keys key, Action action)
        {
            THGame game = Game;
            sKeys.Add(key);
            try
            {
                action();
            }
            finally
            {
                sKeys.Remove(key);
            }
        }

        /// <summary>Lets go of every key still held.</summary>
        public static void ReleaseAllKeys()
        {
            sKeys.Clear();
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

        /// <summary>Steps frames until done holds, or fails naming what it waited for.</summary>
        public static void Until(Func<bool> done, string what, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (done())
                    return;
                Frames(1);
            }
            string where = THGame.mPrimaryState is THGameplayState ? "; Trace at " + Trace.GetPosition() + " in " + Gameplay.GetCurrentRoom().GetName() : "";
            throw new Xunit.Sdk.XunitException("Waited for " + what + "; on top is " + Describe(TopState) + where);
        }

        static string Describe(THGameState state)
        {
            return state is THCutsceneState cutscene ? "cutscene " + Field<THCutsceneData>(cutscene, "mCutsceneData").mName : state.GetType().Name;
        }

        public static THGameplayState Gameplay => THGame.GetGameplay();
        public static THSaveData Save => Game.GetCurrentSave();
        public static THTrace Trace => Gameplay.GetTrace();

        /// <summary>A private field of a state, window or game object, looked up on its class and the classes below it.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// Moves a menu's cursor down to the stop held in the named field (or the given stop) and,
        /// unless told not to, presses Space on it.
        /// </summary>
        public static void Choose(THGameState menu, string stopField, bool press = true)
        {
            Choose(menu, Field<object>(menu, stopField), press);
        }

        public static void Choose(THGameState menu, object stop, bool press = true)
        {
            THCursorGroup cursor = Field<THCursorGroup>(menu, "mCursorGroup");
            for (int i = 0; i < 12 && cursor.GetCurrentStop() != stop; ++i)
                Press(Keys.Down);
            Assert.Same(stop, cursor.GetCurrentStop());
            if (press)
                Press(Keys.Space);
        }

        /// <summary>
        /// A copy of the default save in a save room, past the given key points, holding the named
        /// items (added as a pickup adds them, without the pickup). Equipped, it also holds the
        /// first weapon and the first tool as a pickup equips them.
        /// </summary>
        public static THSaveData PreparedSave(string area, string room, string[] keyPoints, bool equipped, params string[] items)
        {
            THSaveData save = new THSaveData();
            save.CopySaveData(Game.GetDefaultSave());
            save.mSaveArea = area;
            save.mSaveRoom = room;
            save.Initialize();
            foreach (string point in keyPoints)
                save.AddKeyPoint(point);
            foreach (string item in items)
                save.AddItemToDictionary(Game.GetItemFactory().GetItemData(item).mItemRecord);
            if (equipped)
            {
                save.RebuildInventory();
                save.mCurrentWeapon = save.GetWeapons().Select(d => d.mItemRecord.mName).FirstOrDefault();
                save.mCurrentTool = save.GetTools().Select(d => d.mItemRecord.mName).FirstOrDefault();
            }
            return save;
        }

        /// <summary>
        /// Writes the save to the slot, passes through the options so the title reads the slots
        /// again and continues the slot.
        /// </summary>
        public static void Continue(THSaveData save, int slot)
        {
            Game.GetSaveManager().SaveGame(save, slot);
            Choose(WaitFor<THTitleState>(), "mOptionsText");
            WaitFor<THOptionsState>();
            Press(Keys.Q);
            Continue(slot);
        }

        /// <summary>
        /// Continues the slot from the title (which lists a slot's save when it opens): the station
        /// load, then steps until Trace has hatched and takes input.
        /// </summary>
        public static void Continue(int slot)
        {
            THTitleState title = WaitFor<THTitleState>();
            // The slots' rows are above the speedrun row; a slot's continue is right of its new game.
            Choose(title, "mSpeedrunText", false);
            for (int row = THSaveManager.NUM_NORMAL_SAVES; row > slot; --row)
                Press(Keys.Up);
            Press(Keys.Right);
            Choose(title, Field<THTextBlock[]>(title, "mContinueTexts")[slot]);
            Until(() => THGame.mPrimaryState is THGameplayState && TopState is THSaveStationLoadState, "the station load");
            WaitFor<THGameplayState>(600);
            Assert.Equal(slot, Game.GetCurrentSaveIndex());
            WaitForControl();
        }

        /// <summary>Steps until Trace has hatched, stands idle and takes input.</summary>
        public static void WaitForControl()
        {
            Until(() => TopState is THGameplayState && Trace.mCurrentState is THTraceIdleState && !Trace.GetInputPaused(), "Trace to take input", 900);
        }

        /// <summary>
        /// Leaves gameplay for the title the way the ending does: ScheduleShutdown with the title
        /// as next state (the pause menu offers no way back to the title). Overlays are only left
        /// when a test failed midway.
        /// </summary>
        public static void LeaveToTitle()
        {
            Game.mUIStateManager.RemoveAll();
            Gameplay.ScheduleShutdown(new THTitleState(THGame.mGraphics.GetDeviceManager(), Game.mContent, true));
            Game.SetGameplayPaused(false);
            WaitFor<THTitleState>();
        }
    }
}
