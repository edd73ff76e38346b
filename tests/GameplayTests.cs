using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using WelveRex;
using Xunit;
using static WelveRex.Tests.GameHarness;
using Point = Microsoft.Xna.Framework.Point;

namespace WelveRex.Tests
{
    /// <summary>
    /// Gameplay, played from the title with the keyboard. New games use slot 1 of the
    /// title, prepared saves slot 2 (written through the game's save manager and continued from
    /// the title). Each test ends back on the title screen (Dispose).
    /// </summary>
    public class GameplayTests : IDisposable
    {
        const int NEW_SLOT = 0;
        const int SAVE_SLOT = 1;

        /// <summary>The key points of the new game's cutscenes and the save hint, which every prepared save has passed.</summary>
        static readonly string[] sNewGameKeyPoints = { "DIALOGUE_IntroCutscene", "DIALOGUE_WakeUp", "DIALOGUE_WhatIsThisPlace", "MESSAGE_SaveHint" };

        static string Room => Gameplay.GetCurrentArea().GetName() + "/" + Gameplay.GetCurrentRoom().GetName();

        /// <summary>Steps until gameplay has no overlay and Trace, out of the pod, takes input.</summary>
        static void UntilPlayable()
        {
            Until(() => THGame.mPrimaryState is THGameplayState && Game.mUIStateManager.GetStateCount() == 0 && !Trace.GetInputPaused() && !Trace.GetPaused() && Trace.mCurrentState != Trace.mHatchState, "control of Trace");
        }

        /// <summary>Waits for the named cutscene to start and reads it through with Space.</summary>
        static void ReadCutscene(string name)
        {
            Until(() => THGame.mPrimaryState is THGameplayState && Save.IsCompleted(name), name);
            PressSpaceUntil(() => Save.IsCompleted(name + "_COMPLETED"), name + " to end");
        }

        /// <summary>Presses Space every 20 frames until done (a timed cutscene ignores it).</summary>
        static void PressSpaceUntil(Func<bool> done, string what)
        {
            for (int i = 0; i < 40 && !done(); ++i)
            {
                Press(Keys.Space);
                Frames(14);
            }
            Assert.True(done(), what);
        }

        /// <summary>Waits for the pickup of an item and dismisses its message.</summary>
        static void TakeItem()
        {
            Until(() => TopState is THAcquireItemState, "the pickup", 120);
            THGameState acquire = TopState;
            PressSpaceUntil(() => TopState != acquire, "the item message");
        }

        /// <summary>Waits for a station state's SAVE_COMPLETED box (the slot is written just before).</summary>
        static void UntilSaveCompleted(THGameState station)
        {
            Until(() => Field<THMessageBox>(station, "mMessageBox") != null, "the save", 600);
            Assert.Equal(Game.GetText().GetText("SAVE_COMPLETED"), Field<THMessageBox>(station, "mMessageBox").GetTextBlock().GetText());
        }

        /// <summary>Holds the key until done, one frame at a time.</summary>
        static void HoldUntil(Keys key, Func<bool> done, string what, int maxFrames = 900)
        {
            for (int i = 0; i < maxFrames && !done(); ++i)
                Hold(key, 1);
            Assert.True(done(), what);
        }

        static bool InRoom(string item)
        {
            return Gameplay.GetCurrentRoom().GetItems().Any(o => o is THItem i && i.mItemData.mItemRecord.mName == item && i.IsAlive());
        }

        static THSaveData SavedGame(int slot)
        {
            return Game.GetSaveManager().LoadGame(slot);
        }

        /// <summary>Puts the title cursor on the first slot's new game, wherever it was.</summary>
        static void TopOfTitle()
        {
            WaitFor<THTitleState>();
            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Left, Keys.Left);
        }

        public void Dispose()
        {
            if (THGame.mPrimaryState is THGameplayState)
                LeaveToTitle();
        }

        /// <summary>
        /// New game on the first slot writes the default save there and plays the timed intro,
        /// then the station load (Trace held in the pod), the wake-up, the hatch and his first
        /// look around. He stands at the station of Area1's SaveRoom1; Right and Left move him,
        /// Space jumps and he lands again.
        /// </summary>
        [Fact]
        public void NewGameHatchesTraceAtTheStationAndHeWalksAndJumps()
        {
            TopOfTitle();
            Press(Keys.Space);
            Until(() => THGame.mPrimaryState is THGameplayState && TopState is THCutsceneState, "the intro");
            Assert.Equal("Area1/SaveRoom1", Room);
            Assert.True(File.Exists(Path.Combine(SaveHome, "WelveRex", "Saves", "Save" + NEW_SLOT + ".sav")));
            ReadCutscene("DIALOGUE_IntroCutscene");
            Until(() => TopState is THSaveStationLoadState, "the station load");
            Assert.True(Trace.GetPaused());
            ReadCutscene("DIALOGUE_WakeUp");
            ReadCutscene("DIALOGUE_WhatIsThisPlace");
            UntilPlayable();
            Assert.Equal("Area1/SaveRoom1", Room);
            Assert.Equal(Gameplay.GetCurrentRoom().GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect().GetBottomCenter(), Trace.GetPosition());
            Assert.Equal(THSaveStationState.OPEN, Gameplay.GetCurrentRoom().GetSaveStation().GetState());

            float x = Trace.GetPosition().X, floor = Trace.GetPosition().Y;
            Hold(Keys.Right, 20);
            Assert.True(Trace.GetPosition().X > x + 20);
            x = Trace.GetPosition().X;
            Hold(Keys.Left, 10);
            Assert.True(Trace.GetPosition().X < x - 10);
            Hold(Keys.Space, 10);
            Assert.True(Trace.GetPosition().Y < floor - 16);
            Until(() => Trace.GetPosition().Y == floor, "the landing", 120);
        }

        /// <summary>
        /// Up in the station does nothing right after hatching. The DataDisruptor pickup leads
        /// through the epiphany to its cutscene. Saving at the station (step out, back in, Up)
        /// restores health and writes the slot with the item; continue skips the new game's
        /// cutscenes, starts at the station and does not place the item again.
        /// </summary>
        [Fact]
        public void SavingAtTheStationWritesTheSlotAndContinueResumesThere()
        {
            Continue(PreparedSave("Area1", "SaveRoom1", sNewGameKeyPoints, equipped: false), SAVE_SLOT);
            Assert.Equal("Area1/SaveRoom1", Room);
            Assert.True(InRoom("DataDisruptor"));
            // Just hatched: the station stays dark until Trace has stepped out once.
            Press(Keys.Up);
            Assert.IsType<THGameplayState>(TopState);
            Hold(Keys.Left, 80);
            TakeItem();
            ReadCutscene("DIALOGUE_ObtainedDisruptor");
            UntilPlayable();
            Assert.True(Save.IsAcquired("DataDisruptor"));

            Save.SubtractHitPoints(50);
            Hold(Keys.Right, 60);
            Until(() => Gameplay.GetCurrentRoom().GetSaveStation().GetReadyToSave(), "the lit station", 60);
            Press(Keys.Up);
            THGameState saving = TopState;
            Assert.IsType<THSaveStationSaveState>(saving);
            Assert.True(Trace.GetPaused());
            UntilSaveCompleted(saving);
            Assert.Equal(Save.GetMaxHitPoints(), Save.GetHitPoints());
            THSaveData saved = SavedGame(SAVE_SLOT);
            Assert.Equal("SaveRoom1", saved.mSaveRoom);
            Assert.Contains(saved.mItems, i => i.mName == "DataDisruptor");
            PressSpaceUntil(() => TopState != saving, "SAVE_COMPLETED to close");
            UntilPlayable();

            LeaveToTitle();
            Continue(SAVE_SLOT);
            Assert.Equal("Area1/SaveRoom1", Room);
            Assert.True(Save.IsAcquired("DataDisruptor"));
            Assert.False(InRoom("DataDisruptor"));
        }

        /// <summary>
        /// The glitch bomb beside the second station: glow, message, the bomb in the save and its
        /// acquire cutscene; the item is gone from the room.
        /// </summary>
        [Fact]
        public void PickingUpAnItemAddsItToTheSaveAndPlaysItsCutscene()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false), SAVE_SLOT);
            Assert.True(InRoom("GlitchBomb"));
            Hold(Keys.Right, 20);
            Until(() => TopState is THAcquireItemState, "the pickup", 60);
            Assert.True(Trace.GetPaused());
            Assert.False(Save.IsAcquired("GlitchBomb"));
            TakeItem();
            ReadCutscene("DIALOGUE_GlitchBombAcquire");
            UntilPlayable();
            Assert.True(Save.IsAcquired("GlitchBomb"));
            Assert.Equal(Save.GetMaxGlitchBombs(), Save.GetGlitchBombs());
            Assert.False(InRoom("GlitchBomb"));
        }

        /// <summary>
        /// Walks left from the second station: the room door to Entry (Trace comes out beside
        /// the door he took), the area door to Area1's Room2 (beside its door back), and the same
        /// doors back lead to Entry and the save room again.
        /// </summary>
        [Fact]
        public void DoorsLeadToTheNextRoomAndAreaAndBack()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "DroneGun", "Grapple", "GlitchTeleport", "DataGrenade", "AddressDisruptor1"), SAVE_SLOT);
            HoldUntil(Keys.Left, () => TopState is THRoomTransition, "the room transition");
            UntilPlayable();
            Assert.Equal("Area2/Entry", Room);
            Assert.InRange(Trace.GetPosition().X, 400, 512);
            HoldUntil(Keys.Left, () => TopState is THAreaTransition, "the area transition");
            UntilPlayable();
            Assert.Equal("Area1/Room2", Room);
            Assert.Equal("Area1", Save.GetCurrentAutoMapName());
            Assert.InRange(Trace.GetPosition().X, 1800, 1900);

            HoldUntil(Keys.Right, () => TopState is THAreaTransition, "the area transition back");
            UntilPlayable();
            Assert.Equal("Area2/Entry", Room);
            Assert.InRange(Trace.GetPosition().X, 32, 140);
            HoldUntil(Keys.Right, () => TopState is THRoomTransition, "the room transition back");
            UntilPlayable();
            Assert.Equal("Area2/SaveRoom2", Room);
        }

        /// <summary>
        /// Walking from the second station into Room2's pit kills Trace (THDeathState). He comes
        /// back at the station with full health; the death is counted and saved at once, and the
        /// first death has its cutscene.
        /// </summary>
        [Fact]
        public void DeathInThePitRespawnsTraceAtHisSaveStation()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "DroneGun", "Grapple", "GlitchTeleport", "DataGrenade", "AddressDisruptor1"), SAVE_SLOT);
            Save.SubtractHitPoints(100);
            HoldUntil(Keys.Left, () => Gameplay.GetStateManager().GetStateCount() > 0, "the death", 1200);
            Assert.IsType<THDeathState>(Gameplay.GetStateManager().GetState(0));
            Assert.Equal("Area1/Room2", Room);
            Assert.Equal(1, Save.mNumDeaths);
            Until(() => TopState is THSaveStationLoadState, "the respawn");
            Assert.Equal("Area2/SaveRoom2", Room);
            Assert.Equal(Save.GetMaxHitPoints(), Save.GetHitPoints());
            Assert.Equal(Gameplay.GetCurrentRoom().GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect().GetBottomCenter(), Trace.GetPosition());
            UntilSaveCompleted(TopState);
            Assert.Equal(1, SavedGame(SAVE_SLOT).mNumDeaths);
            PressSpaceUntil(() => !(TopState is THSaveStationLoadState), "SAVE_COMPLETED to close");
            ReadCutscene("DIALOGUE_FirstDeathElsenovaShadowed");
            UntilPlayable();
        }

        /// <summary>
        /// Enter pauses; Resume goes back. Keyboard config opens over the game and Q closes it.
        /// Warp to start takes Trace from Area2 to Area1's first save room with full health.
        /// </summary>
        [Fact]
        public void PauseMenuResumesConfiguresKeysAndWarpsToStart()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false), SAVE_SLOT);
            Press(Keys.Enter);
            Assert.IsType<THPauseMenuState>(TopState);
            Assert.True(Game.GetGameplayPaused());
            Frames(20);
            Press(Keys.Space);
            UntilPlayable();
            Assert.False(Game.GetGameplayPaused());

            Press(Keys.Enter);
            Frames(20);
            Press(Keys.Down, Keys.Space);
            Until(() => TopState is THInputConfigState, "the keyboard config", 120);
            Assert.True(Game.GetGameplayPaused());
            Frames(20);
            Press(Keys.Q);
            UntilPlayable();
            Assert.False(Game.GetGameplayPaused());

            Save.SubtractHitPoints(100);
            Press(Keys.Enter);
            Frames(20);
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Space);
            Until(() => Gameplay.GetStateManager().GetStateCount() > 0, "the warp", 120);
            Assert.IsType<THWarpState>(Gameplay.GetStateManager().GetState(0));
            Until(() => TopState is THSaveStationLoadState, "the arrival", 1200);
            Assert.Equal("Area1/SaveRoom1", Room);
            Assert.Equal(Save.GetMaxHitPoints(), Save.GetHitPoints());
            PressSpaceUntil(() => !(TopState is THSaveStationLoadState), "SAVE_COMPLETED to close");
            UntilPlayable();
        }

        /// <summary>
        /// The overlay opens on a weapon-select action (the right stick's; the keyboard has no
        /// default key for it, so W is bound to WeaponSelectRight here and the strip set to
        /// linear). Each press picks the next weapon, a quick-select key stores the pick in that
        /// slot, Jump equips it; Q leaves the weapon unchanged. Keys 1-0 then equip their slot's
        /// weapon, the held weapon's key goes back to the previous weapon, and an empty slot
        /// equips nothing.
        /// </summary>
        [Fact]
        public void WeaponSelectOverlayAndQuickSelectKeysEquipWeapons()
        {
            THSaveData save = PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "DataDisruptor", "DataGrenade", "Nova");
            save.SetWeaponQuickSelect(0, "DataDisruptor");
            save.SetWeaponQuickSelect(1, "DataGrenade");
            save.mCurrentWeapon = "DataDisruptor";
            Continue(save, SAVE_SLOT);
            THItemSelectUIStyle style = Game.GetSettingsData().mItemSelectUI;
            Game.GetSettingsData().mItemSelectUI = THItemSelectUIStyle.LINEAR;
            Game.mInput.MapKeyAction(Keys.W, THInputActions.WeaponSelectRight);
            try
            {
                Press(Keys.W);
                Assert.IsType<THItemSelectState>(TopState);
                Assert.True(Game.GetGameplayPaused());
                Frames(20);
                Press(Keys.W, Keys.Q);
                UntilPlayable();
                Assert.Equal("DataDisruptor", Save.mCurrentWeapon);

                // The press that opens the strip also moves it one weapon on.
                Press(Keys.W);
                Frames(20);
                Press(Keys.W);
                Frames(10);
                Press(Keys.D3);
                Assert.Equal("Nova", Save.GetWeaponQuickSelect(2));
                Press(Keys.Space);
                UntilPlayable();
                Assert.Equal("Nova", Save.mCurrentWeapon);
                Assert.Equal("Nova", Trace.GetCurrentWeapon().mWeaponData.mName);
            }
            finally
            {
                Game.GetSettingsData().mItemSelectUI = style;
                Game.mInput.LoadKeySettings(Game.GetSettingsData());
            }

            Press(Keys.D2);
            Assert.Equal("DataGrenade", Trace.GetCurrentWeapon().mWeaponData.mName);
            Assert.Equal("Nova", Save.mPreviousWeapon);
            Press(Keys.D2);
            Assert.Equal("Nova", Trace.GetCurrentWeapon().mWeaponData.mName);
            Press(Keys.D1);
            Assert.Equal("DataDisruptor", Save.mCurrentWeapon);
            Press(Keys.D5);
            Assert.Equal("DataDisruptor", Save.mCurrentWeapon);
        }

        /// <summary>
        /// Tab opens the map page, where key 1 sets a reminder (and asks before changing a set
        /// one); PgDn slides to the inventory, where Jump equips the weapon under the cursor, and
        /// to the notes, where Jump opens Note6 (Q cannot close the screen while it is open). The
        /// screen reopens on the last page, and without the password tool its three pages wrap
        /// around.
        /// </summary>
        [Fact]
        public void InventoryScreenPagesEquipAWeaponAndOpenANote()
        {
            THSaveData save = PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "DataDisruptor", "DataGrenade", "Note6");
            save.mCurrentWeapon = "DataDisruptor";
            Continue(save, SAVE_SLOT);
            Press(Keys.Tab);
            Assert.IsType<THInventoryScreenState>(TopState);
            Assert.True(Game.GetGameplayPaused());
            Assert.Equal(THMapScreenSubScreen.MAP, Save.mLastMapSubScreen);
            Frames(20);
            // Key 1 sets the first reminder where Trace stands; pressed again it asks first.
            THAutoMapData map = Save.GetCurrentAutoMap();
            Assert.Equal(new Point(-1, -1), map.GetReminder(0));
            Press(Keys.D1);
            Point reminder = map.GetReminder(0);
            Assert.NotEqual(new Point(-1, -1), reminder);
            THMapWindow mapWindow = Field<THMapWindow>(TopState, "mMapWindow");
            // Area2 is barely explored and Trace holds one of its items: neither complete marker.
            Assert.False(Field<THUITexturedQuad>(mapWindow, "mItemsCompleted").GetVisible() || Field<THUITexturedQuad>(mapWindow, "mAreaCompleted").GetVisible());
            Press(Keys.D1);
            Assert.NotNull(Field<THMessageBox>(mapWindow, "mConfirmBox"));
            PressSpaceUntil(() => Field<THMessageBox>(mapWindow, "mConfirmBox") == null, "the answer No");
            Assert.Equal(reminder, map.GetReminder(0));
            Press(Keys.PageDown);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.INVENTORY, Save.mLastMapSubScreen);
            Press(Keys.Right, Keys.Space);
            Assert.Equal("DataGrenade", Save.mCurrentWeapon);
            Assert.Equal("DataGrenade", Trace.GetCurrentWeapon().mWeaponData.mName);

            Press(Keys.PageDown);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.NOTES, Save.mLastMapSubScreen);
            THNotesWindow notes = Field<THNotesWindow>(TopState, "mNotesWindow");
            Press(Keys.Space);
            Assert.NotNull(Field<THItemAquiredMessage>(notes, "mItemMessage"));
            Press(Keys.Q);
            Frames(20);
            Assert.IsType<THInventoryScreenState>(TopState);
            PressSpaceUntil(() => Field<THItemAquiredMessage>(notes, "mItemMessage") == null, "the note to close");
            Press(Keys.Q);
            UntilPlayable();
            Assert.False(Game.GetGameplayPaused());

            Press(Keys.Tab);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.NOTES, Save.mLastMapSubScreen);
            Press(Keys.PageDown);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.MAP, Save.mLastMapSubScreen);
            Press(Keys.Tab);
            UntilPlayable();
        }

        /// <summary>
        /// With the password tool a fourth page takes codes: SECRETWINDOW, typed on the character
        /// grid and ended with End, turns on the secret window, and the screen, opened again, has
        /// the console page. A command typed on its virtual keyboard runs on Drone; on the
        /// physical keyboard Enter runs one, and an unknown one is reported.
        /// </summary>
        [Fact]
        public void PasswordPageTakesSecretWindowAndTheConsoleRunsCommands()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "PasswordTool"), SAVE_SLOT);
            Press(Keys.Tab);
            Frames(20);
            Press(Keys.PageUp);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.PASSWORD, Save.mLastMapSubScreen);
            Press(Keys.Space);
            EnterPassword("SECRETWINDOW");
            Press(Keys.Right, Keys.Space);
            Assert.Equal("SECRETWINDOW", Save.GetPassword(0).mPassword);
            Assert.True(Save.GetPassword(0).mEnabled);
            Assert.True(Save.mSecretWindow);
            Assert.True(Save.mCheatsUsed);
            Press(Keys.Q);
            UntilPlayable();

            Press(Keys.Tab);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.PASSWORD, Save.mLastMapSubScreen);
            Press(Keys.PageDown);
            Frames(20);
            Assert.Equal(THMapScreenSubScreen.CONSOLE, Save.mLastMapSubScreen);
            Press(Keys.Space);
            TypeOnConsoleKeyboard("timestretch 2");
            Press(Keys.S);
            Assert.Equal(2.0f, Field<float>(Game, "mTimeStretch"));
            Assert.Contains(">timestretch 2", DebugConsole.History);
            Assert.Contains("time stretch 2", DebugConsole.History);

            Press(Keys.Q, Keys.Tab);
            TypeText("warp\r");
            Assert.Contains("unknown command: warp", DebugConsole.History);
            TypeText("timestretch 1\r");
            Assert.Equal(1.0f, Field<float>(Game, "mTimeStretch"));
            Press(Keys.Escape, Keys.Q);
            UntilPlayable();
        }

        /// <summary>
        /// Types a code on the password page's 8-wide grid of 0-9 and A-Z, from its first key,
        /// then goes down to the Exit/End row below the grid.
        /// </summary>
        static void EnterPassword(string code)
        {
            const string grid = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int x = 0, y = 0;
            foreach (char c in code)
            {
                int tx = grid.IndexOf(c) % 8, ty = grid.IndexOf(c) / 8;
                // The last row has four keys, so the cursor leaves it before going sideways.
                if (y == 4)
                    y = Step(y, ty, Keys.Down, Keys.Up);
                x = Step(x, tx, Keys.Right, Keys.Left);
                y = Step(y, ty, Keys.Down, Keys.Up);
                Press(Keys.Space);
            }
            Step(y, 5, Keys.Down, Keys.Up);
        }

        static int Step(int from, int to, Keys more, Keys less)
        {
            for (; from < to; ++from)
                Press(more);
            for (; from > to; --from)
                Press(less);
            return from;
        }

        /// <summary>Types on the console's virtual keyboard (13 by 3 keys, wrapping) from its first key.</summary>
        static void TypeOnConsoleKeyboard(string text)
        {
            const string keys = "QWERTYUIOP789ASDFGHJKL-456_ZXCVBNM.0123";
            int x = 0, y = 0;
            foreach (char c in text.ToUpperInvariant().Replace(' ', '_'))
            {
                int tx = keys.IndexOf(c) % 13, ty = keys.IndexOf(c) / 13;
                int right = (tx - x + 13) % 13, down = (ty - y + 3) % 3;
                for (int i = 0; i < (right <= 6 ? right : 13 - right); ++i)
                    Press(right <= 6 ? Keys.Right : Keys.Left);
                if (down > 0)
                    Press(down == 1 ? Keys.Down : Keys.Up);
                x = tx;
                y = ty;
                Press(Keys.Space);
            }
        }

        /// <summary>Characters as the window's text input hands them on (what SDL sends when typing).</summary>
        static void TypeText(string text)
        {
            MethodInfo onTextInput = typeof(Microsoft.Xna.Framework.GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            foreach (char c in text)
            {
                Microsoft.Xna.Framework.TextInputEventArgs e = new Microsoft.Xna.Framework.TextInputEventArgs(c);
                onTextInput.Invoke(Game.Window, onTextInput.GetParameters().Length == 2 ? new object[] { Game.Window, e } : new object[] { e });
                Frames(2);
            }
            Frames(4);
        }

        /// <summary>
        /// The new game's intro is timed, so Q (Grapple) offers SKIP_CUTSCENE: No goes on with
        /// it, Yes ends it and the station load starts. Walking right from the station, the
        /// SAVE_HINT region shows its message once.
        /// </summary>
        [Fact]
        public void IntroCanBeSkippedAndTheSaveHintShowsOnce()
        {
            TopOfTitle();
            Press(Keys.Space);
            Until(() => THGame.mPrimaryState is THGameplayState && TopState is THCutsceneState, "the intro");
            THCutsceneState intro = (THCutsceneState)TopState;
            Press(Keys.Q);
            THMessageBox confirm = Field<THMessageBox>(intro, "mConfirmBox");
            Assert.Equal(Game.GetText().GetText("SKIP_CUTSCENE"), confirm.GetTextBlock().GetText());
            Press(Keys.Space);
            Until(() => Field<THMessageBox>(intro, "mConfirmBox") == null, "the answer No", 60);
            Assert.Same(intro, TopState);
            Assert.False(Save.IsCompleted("DIALOGUE_IntroCutscene_COMPLETED"));
            Press(Keys.Q, Keys.Left, Keys.Space);
            Until(() => Save.IsCompleted("DIALOGUE_IntroCutscene_COMPLETED"), "the answer Yes", 60);
            Until(() => TopState is THSaveStationLoadState, "the station load", 60);
            ReadCutscene("DIALOGUE_WakeUp");
            ReadCutscene("DIALOGUE_WhatIsThisPlace");
            UntilPlayable();

            HoldUntil(Keys.Right, () => TopState is THMessageState, "the save hint", 120);
            THMessageBox hint = Field<THMessageBox>(TopState, "mMessageBox");
            Assert.Equal(Game.GetText().GetText("SAVE_HINT"), hint.GetTextBlock().GetText());
            Assert.True(Save.IsCompleted("MESSAGE_SaveHint"));
            Assert.True(Game.GetGameplayPaused());
            PressSpaceUntil(() => !(TopState is THMessageState), "the hint to close");
            Assert.False(Game.GetGameplayPaused());
            Hold(Keys.Left, 30);
            Hold(Keys.Right, 50);
            Assert.IsType<THGameplayState>(TopState);
        }

        /// <summary>
        /// Past Room2's pit (reached through the doors from the second station; Trace lands from a
        /// running jump over it) lies the dialogue region: walking in plays
        /// DIALOGUE_StrangeVoices, with Trace held; walking through again does not.
        /// </summary>
        [Fact]
        public void DialogueRegionPlaysItsCutsceneOnce()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sNewGameKeyPoints, equipped: false, "DroneGun", "Grapple", "GlitchTeleport", "DataGrenade", "AddressDisruptor1", "Note6", "HealthNode1"), SAVE_SLOT);
            HoldUntil(Keys.Left, () => TopState is THAreaTransition, "the area door");
            UntilPlayable();
            HoldUntil(Keys.Left, () => Trace.GetPosition().X < 1712, "the pit's edge");
            Hold(50, Keys.Left, Keys.Space);
            HoldUntil(Keys.Left, () => TopState is THCutsceneState, "the dialogue", 120);
            Assert.True(Save.IsCompleted("DIALOGUE_StrangeVoices"));
            Assert.True(Trace.GetInputPaused());
            ReadCutscene("DIALOGUE_StrangeVoices");
            UntilPlayable();
            Hold(Keys.Right, 20);
            Hold(Keys.Left, 20);
            Assert.IsType<THGameplayState>(TopState);
            Assert.Equal(0, Save.mNumDeaths);
        }
    }
}
