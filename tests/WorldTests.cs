using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;
using WelveRex;
using WelveRex.Source.Engine;
using Xunit;
using static WelveRex.Tests.GameHarness;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace WelveRex.Tests
{
    /// <summary>
    /// The world in play: areas and rooms as the game loads them, weapons, tools, the boss,
    /// the ending, randomizer and speedrun runs, the tracker, the demo end, the secret world and
    /// the checkpoint. A test starts on the title, either from a save written through the game's
    /// save manager to the third slot and continued there, or from the speedrun or randomizer
    /// menu, and ends on the title. The dream is in DreamTests.
    /// </summary>
    public class WorldTests : IDisposable
    {
        /// <summary>The third save slot, which the title shows as slot 3.</summary>
        const int SLOT = 2;

        /// <summary>The settings an ending, the tracker or the percent test changes, put back after each test.</summary>
        readonly THSettingsData mSettings = new THSettingsData(Game.GetSettingsData());

        /// <summary>A test that failed in play leaves through the same door.</summary>
        public void Dispose()
        {
            ReleaseAllKeys();
            if (Game.mStateManager.GetStateCount() > 0 && Game.mStateManager.GetState(0) is THGameplayState)
                LeaveToTitle();
            THSettingsData settings = Game.GetSettingsData();
            settings.mBestEffectiveTimeFrames = mSettings.mBestEffectiveTimeFrames;
            settings.mLastEffectiveTimeFrames = mSettings.mLastEffectiveTimeFrames;
            settings.mBestRandoEffectiveTimeFrames = mSettings.mBestRandoEffectiveTimeFrames;
            settings.mLastRandoEffectiveTimeFrames = mSettings.mLastRandoEffectiveTimeFrames;
            settings.mBestSeed = mSettings.mBestSeed;
            settings.mLastSeed = mSettings.mLastSeed;
            settings.mRandomizerSeed = mSettings.mRandomizerSeed;
            settings.mOptInTracker = mSettings.mOptInTracker;
            settings.mEnablePercent = mSettings.mEnablePercent;
        }

        /// <summary>
        /// The key points a prepared save is past: the intro, the wake-up and Area1's message and
        /// dialogue regions.
        /// </summary>
        static readonly string[] sPassedKeyPoints = { "DIALOGUE_WakeUp", "DIALOGUE_WhatIsThisPlace", "MESSAGE_SaveHint", "DIALOGUE_StrangeVoices" };

        static THRoom Room => Gameplay.GetCurrentRoom();

        /// <summary>The generator's item map for a seed, as GO makes it.</summary>
        static SerializableDictionary<string, string> Placement(string seed)
        {
            return new Generator(int.Parse(seed)).OutputDict;
        }

        /// <summary>Steps until the top state is a T, pressing Space through cutscenes and messages on the way.</summary>
        static T Reach<T>(int maxFrames) where T : THGameState
        {
            Reach(() => TopState is T, maxFrames, typeof(T).Name);
            return (T)TopState;
        }

        /// <summary>Steps until done holds, pressing Space through cutscenes and messages.</summary>
        static void Reach(Func<bool> done, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames; i += 6)
            {
                if (done())
                    return;
                if (TopState is THCutsceneState || TopState is THMessageState)
                    Press(Keys.Space);
                else
                    Frames(6);
            }
            Until(done, what, 0);
        }

        /// <summary>Holds a direction until Trace's x passes x (or the frames run out).</summary>
        static void WalkTo(float x, int maxFrames = 900)
        {
            Keys key = x > Trace.GetPosition().X ? Keys.Right : Keys.Left;
            Func<bool> there = key == Keys.Right ? () => Trace.GetPosition().X >= x : () => Trace.GetPosition().X <= x;
            Holding(key, () => Until(there, "Trace to reach x " + x, maxFrames));
            Frames(2);
        }

        /// <summary>From Area2's save room right through the door into the Lab.</summary>
        static void ToLab()
        {
            WalkTo(1040);
            Until(() => TopState is THGameplayState && Room.GetName() == "Lab", "the Lab", 300);
        }

        /// <summary>The sorted names of creatures or items.</summary>
        static string[] Names(IEnumerable<THGameObject> objects)
        {
            return objects.Select(o => o is THCreature c ? c.mCreatureData.mName : ((THItem)o).mItemData.mItemRecord.mName).OrderBy(n => n).ToArray();
        }

        /// <summary>Every live projectile of the effects manager.</summary>
        static List<THProjectile> Projectiles()
        {
            List<THProjectile> projectiles = new List<THProjectile>();
            foreach (THRenderLayer layer in new[] { THRenderLayer.FRONT, THRenderLayer.BACK })
                for (THRenderType type = THRenderType.START; type < THRenderType.COUNT; type++)
                    projectiles.AddRange(Gameplay.GetEffectsManager().GetProjectiles(layer, type));
            return projectiles;
        }

        /// <summary>The current room's trigger region made from the named map object.</summary>
        static THTriggerRegion Region(string name)
        {
            return Field<List<THTriggerRegion>>(Room, "mTriggerRegions").Single(r => r.GetMapObject().mName == name);
        }

        /// <summary>Fires the gun until the boss of the current room is dead.</summary>
        static void KillBoss()
        {
            THBoss boss = Room.GetBoss();
            Until(() =>
            {
                Hold(Keys.F, 2);
                Frames(10);
                return boss.GetHitPoints() <= 0;
            }, "the boss to die", 120);
        }

        /// <summary>
        /// Each area of the game constants loads through THGameplayState.LoadArea; each room, made
        /// current through LoadRoom, holds the map objects whose origin lies inside it, the
        /// creatures and the items not yet held, and the doors and save station it overlaps;
        /// Trace starts at the foot of the save station. The cutscenes, texts and states the
        /// trigger regions name exist. A boss whose key point is in the save is not created again.
        /// </summary>
        [Fact]
        public void EachAreaLoadsAndItsMapObjectsLandInTheirRooms()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sPassedKeyPoints, equipped: true, "Drill"), SLOT);
            Assert.Equal(Room.GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect().GetBottomCenter(), Trace.GetPosition());
            Game.SetGameplayPaused(true);
            var expected = new Dictionary<string, (string[] creatures, string[] items, bool station)>
            {
                ["Area1/BossRoom"] = (new[] { "DeformedTrace" }, new string[0], false),
                ["Area1/SaveRoom1"] = (new string[0], new[] { "DataDisruptor" }, true),
                ["Area1/Room1"] = (new[] { "SpaceBat", "Streeg" }, new[] { "PowerNodeFragment1" }, false),
                ["Area2/SaveRoom2"] = (new string[0], new[] { "DroneGun", "GlitchBomb", "GlitchTeleport", "Grapple", "PasswordTool", "PowerNode1" }, true),
            };
            int checkedRooms = 0;
            foreach (THAreaInfo info in Game.GetGameConstants().mAreaInfoList)
            {
                THAreaMap area = Gameplay.LoadAreaOnly(null, info.mName);
                Assert.Same(area, Gameplay.GetCurrentArea());
                THTileMap map = area.GetTileMap();
                List<THMapObject> objects = map.GetObjectGroup("Objects").GetObjects();
                // What the trigger regions name exists: a Dialogue's cutscene, a Message's text,
                // a GameState's factory entry.
                foreach (THMapObject region in objects.Where(o => o.mType == THMapObjectType.TriggerRegion))
                {
                    string action = region.GetProperty("Action");
                    if (action == "Dialogue")
                        Assert.True(Game.GetCutsceneFactory().HasCutscene(region.GetProperty("KeyPoint")), region.mName);
                    else if (action == "Message")
                        Assert.True(Game.GetText().ContainsKey(region.GetProperty("TextKey")), region.mName);
                    else if (action == "GameState")
                        Assert.True(THGameStateFactory.mCreationDelegates.ContainsKey(region.GetProperty("StateName")), region.mName);
                }
                List<THMapObject> doors = map.GetObjectGroup("Doors").GetObjects();
                foreach (THMapObject roomObject in map.GetObjectGroup("Rooms").GetObjects())
                {
                    THRoom room = Gameplay.LoadRoom(area, null, roomObject.mName);
                    Assert.Same(room, Gameplay.GetCurrentRoom());
                    Rectangle bounds = room.GetPixelBounds();
                    List<THMapObject> inside = objects.Where(o => bounds.Contains(o.mObjectData.mXPixels, o.mObjectData.mYPixels)).ToList();
                    Assert.Equal(inside.Select(o => o.mName).OrderBy(n => n), room.GetMapObjects().Select(o => o.mName).OrderBy(n => n));

                    string[] creatures = inside.Where(o => o.mType == THMapObjectType.Creature || o.mType == THMapObjectType.Boss).Select(o => o.mName).OrderBy(n => n).ToArray();
                    string[] items = inside.Where(o => o.mType == THMapObjectType.Item && !Save.IsAcquired(o.mName)).Select(o => o.mName).OrderBy(n => n).ToArray();
                    Assert.Equal(creatures, Names(room.GetCreatures()));
                    Assert.Equal(items, Names(room.GetItems()));
                    Assert.Equal(doors.Where(d => bounds.Intersects(d.ConstructBounds())).Select(d => d.mName).OrderBy(n => n),
                        room.GetDoorList().Select(d => d.GetName()).OrderBy(n => n));
                    THMapObject station = inside.SingleOrDefault(o => o.mType == THMapObjectType.SavePoint);
                    if (station == null)
                        Assert.Null(room.GetSaveStation());
                    else
                        Assert.Equal((Rectangle)station.ConstructBounds(), (Rectangle)room.GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect());

                    if (expected.TryGetValue(info.mName + "/" + room.GetName(), out var facts))
                    {
                        Assert.Equal(facts.creatures, creatures);
                        Assert.Equal(facts.items, items);
                        Assert.Equal(facts.station, station != null);
                        checkedRooms++;
                    }
                }
            }
            Assert.Equal(expected.Count, checkedRooms);
            Assert.Equal("DeformedTrace", Gameplay.LoadArea(null, "Area1", "BossRoom").GetBoss().mCreatureData.mName);

            Save.AddKeyPoint("DeformedTrace");
            THRoom bossRoom = Gameplay.LoadArea(null, "Area1", "BossRoom");
            Assert.Empty(bossRoom.GetCreatures());
            Assert.Null(bossRoom.GetBoss());
            LeaveToTitle();
        }

        /// <summary>
        /// In Area1's Room1 the drill (D, held against the damageable wall) breaks the wall tile
        /// at its height, which becomes passable; then the gun (F, aimed back left) fires
        /// projectiles that wear the circling Streeg down until it dies and drops health, and the
        /// drone (S, driven right with F held) drills the wall's next tile and drives through it.
        /// First, on the way in, the heat seeker (key 1, and key 1 again back to the gun) fires one
        /// missile a press, which, shot left, turns toward a creature on the right.
        /// </summary>
        [Fact]
        public void TheDrillBreaksTheDamageableWallAndTheGunKillsACreature()
        {
            THSaveData save = PreparedSave("Area1", "SaveRoom1", sPassedKeyPoints, equipped: true, "DataDisruptor", "Drill", "HeatSeeker", "DroneGun");
            save.SetWeaponQuickSelect(0, "HeatSeeker");
            Continue(save, SLOT);
            WalkTo(1000);
            Until(() => TopState is THGameplayState && Room.GetName() == "Room1", "Room1", 300);
            WalkTo(1100);
            Press(Keys.Left, Keys.D1);
            Hold(Keys.F, 2);
            THProjectile missile = Assert.Single(Projectiles(), p => p is THHeatSeekerProjectile);
            Vector2 launch = missile.mVelocity;
            Frames(10);
            Assert.True(launch.X < 0 && Vector2.Dot(Vector2.Normalize(launch), Vector2.Normalize(missile.mVelocity)) < 0.9f, "the missile turns toward a creature: " + launch + " to " + missile.mVelocity);
            Press(Keys.D1);
            Assert.Equal("DataDisruptor", Trace.GetCurrentWeapon().mWeaponData.mName);

            THTileMap map = Room.GetTileMap();
            int tile = map.GetTileIndex(84, 14);
            Hold(Keys.Right, 300);
            Assert.True(Trace.GetPosition().X < 1344);
            Assert.True(map.GetDamageable(tile) && !map.GetPassable(tile));
            Holding(Keys.Right, () => Hold(Keys.D, 150));
            Assert.True(Room.GetDamageableTile(tile).IsDestructed());
            Assert.True(map.GetPassable(tile) && !map.GetDamageable(tile));
            // A beam that meets two shapes ends in the nearer one: it runs 40 pixels into the
            // first, and the second, entered at 35 with its middle beyond, does not take the hit.
            THRay beam = new THRay(Vector2.Zero, Vector2.UnitX, 160);
            THCollisionResults hit = new THCollisionResults { mIntersectionPoint = beam.mLength };
            Assert.True(new THCollidable(new RectangleF(20, -10, 80, 20)).ComputeDeepestRayCollision(ref beam, ref hit));
            Assert.False(new THCollidable(new RectangleF(35, -10, 165, 20)).ComputeDeepestRayCollision(ref beam, ref hit));
            Assert.Equal(40, hit.mIntersectionPoint);

            WalkTo(1290);
            THCreature streeg = Room.GetCreatures().Cast<THCreature>().Single(c => c.mCreatureData.mName == "Streeg");
            Hold(Keys.F, 2);
            Assert.Contains(Projectiles(), p => p.mWeapon == Trace.mCurrentWeapon && p.mWeapon.mWeaponData.mName == "DataDisruptor");
            Until(() =>
            {
                Hold(Keys.F, 2);
                Frames(10);
                return !Room.ContainsCreature(streeg);
            }, "the Streeg to die", 60);
            Assert.True(streeg.GetHitPoints() <= 0);
            Assert.Contains(Field<List<THGameObject>>(Room, "mConsumables"), c => c is THHealthDrop);

            int low = map.GetTileIndex(85, 15);
            Assert.False(Room.GetDamageableTile(low).IsDestructed());
            Press(Keys.Right);
            Press(Keys.S);
            Until(() => Gameplay.GetHero() is THDrone && Gameplay.GetDrone().mCurrentState is THDroneIdleState, "the drone to land", 200);
            Holding(Keys.Right, () => Hold(Keys.F, 150));
            Assert.True(Room.GetDamageableTile(low).IsDestructed());
            Assert.True(Gameplay.GetDrone().GetPosition().X > 1376);
            LeaveToTitle();
        }

        /// <summary>
        /// The red coat's overclock: Right tapped twice before Room1's damageable wall dashes
        /// Trace through it, up to the door behind it, and the tile destroyer breaks the wall's
        /// tiles on his way.
        /// </summary>
        [Fact]
        public void TheRedCoatsOverclockDashesThroughTheDamageableWallAndBreaksIt()
        {
            Continue(PreparedSave("Area1", "SaveRoom1", sPassedKeyPoints, equipped: true, "DataDisruptor", "Drill", "PowerNodeFragment1", "RedCoat"), SLOT);
            WalkTo(1000);
            Until(() => TopState is THGameplayState && Room.GetName() == "Room1", "Room1", 300);
            THTileMap map = Room.GetTileMap();
            int tile = map.GetTileIndex(84, 14);
            Hold(Keys.Right, 300);
            Assert.True(Trace.GetPosition().X < 1344);
            Frames(5);
            Press(Keys.Right, Keys.Right);
            Assert.True(Trace.GetPosition().X > 1376);
            Assert.True(map.GetPassable(tile) && !map.GetDamageable(tile));
            Until(() => TopState is THGameplayState && Room.GetName() == "Room2", "the door behind the wall", 300);
            LeaveToTitle();
        }

        /// <summary>
        /// The address disruptor (R) on the Lab's glitch wall flips the whole group to its
        /// glitched state: all its tiles hide and become passable, and Trace walks through.
        /// </summary>
        [Fact]
        public void TheAddressDisruptorFlipsTheGlitchWall()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sPassedKeyPoints, equipped: true, "AddressDisruptor1", "GlitchBomb", "PasswordTool", "PowerNode1", "PowerNodeFragment4"), SLOT);
            ToLab();
            THTileMap map = Room.GetTileMap();
            int[] wall = Enumerable.Range(1, 15).Select(y => map.GetTileIndex(70, y)).ToArray();
            Hold(Keys.Right, 120);
            Assert.All(wall, t => Assert.False(map.GetPassable(t)));
            Assert.True(Trace.GetPosition().X < 1120);

            Holding(Keys.R, () => Until(() => map.GetPassable(wall[13]), "the glitch wall to flip", 60));
            Assert.All(wall, t => Assert.True(map.GetPassable(t) && map.GetHidden(t)));
            WalkTo(1140, 120);
            LeaveToTitle();
        }

        /// <summary>
        /// The drone (S) launched in the open save room falls, lands as the active hero and goes
        /// back to Trace (Q). The Lab's tools, left to right: the grapple (Up and Q in a jump)
        /// latches onto the ceiling and swings Trace up; a glitch bomb (E) spends one bomb and
        /// flips the glitch wall; the wall teleport (against the one-tile wall, Right tapped then
        /// held) puts Trace on its other side; the drone (S) launches, lands as the active hero
        /// and drives through the floor tunnel Trace cannot pass.
        /// </summary>
        [Fact]
        public void TheGrappleGlitchBombWallTeleportAndDroneWorkInTheLab()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sPassedKeyPoints, equipped: true, "Grapple", "DroneGun", "GlitchTeleport", "GlitchBomb", "PasswordTool", "PowerNode1", "PowerNodeFragment4", "HealthNodeFragment5", "HealthNodeFragment7"), SLOT);
            Press(Keys.S);
            Until(() => Gameplay.GetHero() is THDrone && Gameplay.GetDrone().mCurrentState is THDroneIdleState, "the drone to land in the save room", 200);
            Press(Keys.Q);
            Until(() => Gameplay.GetHero() is THTrace && !Trace.GetInputPaused(), "Trace to take input again", 200);
            ToLab();
            THGrapple grapple = (THGrapple)Gameplay.GetWeaponFactory().GetWeapon("Grapple");
            float highest = Trace.GetPosition().Y;
            Holding(Keys.Up, () =>
            {
                Hold(Keys.Space, 8);
                Hold(Keys.Q, 3);
                Until(() => grapple.GetLatchTile() >= 0, "the grapple to latch", 60);
                for (int i = 0; i < 30; ++i)
                {
                    Frames(1);
                    highest = Math.Min(highest, Trace.GetPosition().Y);
                }
            });
            Assert.Equal(Room.GetTileMap().GetTileIndex(65, 0), grapple.GetLatchTile());
            Assert.IsType<THTraceGrappleSwingState>(Trace.mCurrentState);
            Assert.True(highest < 200, "Trace swings up to y " + highest);
            Hold(Keys.Space, 3);
            Until(() => Trace.mCurrentState is THTraceIdleState, "Trace to land", 200);

            THTileMap map = Room.GetTileMap();
            int glitchTile = map.GetTileIndex(70, 14);
            Hold(Keys.Right, 120);
            Assert.False(map.GetPassable(glitchTile));
            Assert.Equal(3, Save.GetGlitchBombs());
            Hold(Keys.E, 10);
            Assert.Equal(2, Save.GetGlitchBombs());
            Assert.True(map.GetPassable(glitchTile));

            WalkTo(1190);
            Hold(Keys.Right, 30);
            Assert.True(Trace.GetPosition().X < 1216);
            Frames(5);
            Press(Keys.Right);
            Hold(Keys.Right, 80);
            Assert.True(Trace.GetPosition().X > 1232);
            Until(() => Trace.mCurrentState is THTraceIdleState, "Trace to stand", 60);

            Press(Keys.S);
            Until(() => Gameplay.GetHero() is THDrone && Gameplay.GetDrone().mCurrentState is THDroneIdleState, "the drone to land", 200);
            Hold(Keys.Right, 120);
            Assert.True(Gameplay.GetDrone().GetPosition().X > 1360);
            Assert.True(Trace.GetPosition().X < 1328);
            LeaveToTitle();
        }

        /// <summary>
        /// Through the boss door: the boss room's reveal dialogue plays, the drone stays grounded
        /// while DeformedTrace lives and the ending region is inert. The gun kills the boss: its
        /// key point is saved, its defeat dialogue plays, the drone may launch and the region
        /// wakes. Walking into it starts the ending, then the credits, then the final score, which
        /// shows the run's own time; a run over four hours with few items gets no alternate ending
        /// and goes back to the title.
        /// </summary>
        [Fact]
        public void TheBossFightLeadsToTheEndingCreditsAndFinalScore()
        {
            THSaveData save = PreparedSave("Area1", "SaveRoom1", sPassedKeyPoints, equipped: true, "DataDisruptor", "DroneGun");
            save.mEffectiveFrames = 5 * 60 * 60 * 60;
            Continue(save, SLOT);
            WalkTo(500);
            Until(() => TopState is THGameplayState && Room.GetName() == "BossRoom", "the boss room", 600);
            THCutsceneState reveal = Reach<THCutsceneState>(120);
            Assert.True(Save.IsCompleted("DIALOGUE_DeformedTraceReveal"));
            Reach<THGameplayState>(300);
            Assert.True(reveal.IsFinished() && Save.IsCompleted("DIALOGUE_DeformedTraceReveal_COMPLETED"));

            THDroneGun droneGun = (THDroneGun)Gameplay.GetWeaponFactory().GetWeapon("DroneGun");
            THTriggerRegion ending = Region("Ending");
            Press(Keys.S);
            Assert.False(droneGun.CanFire());
            Assert.IsType<THTrace>(Gameplay.GetHero());
            Assert.False(ending.ShouldTrigger());
            Assert.False(Save.IsCompleted("DeformedTrace"));

            KillBoss();
            Assert.True(Save.IsCompleted("DeformedTrace"));
            Reach<THCutsceneState>(200);
            Assert.True(Save.IsCompleted("DIALOGUE_DeformedTraceDefeat"));
            Reach<THGameplayState>(300);
            Assert.True(Save.IsCompleted("DIALOGUE_DeformedTraceDefeat_COMPLETED"));
            Assert.True(droneGun.CanFire());
            Assert.True(ending.ShouldTrigger());

            Holding(Keys.Left, () => Reach<THEndingState>(600));
            Reach<THCreditsState>(600);
            Assert.True(Save.IsCompleted("DIALOGUE_Ending_COMPLETED"));
            Frames(100);
            Press(Keys.Space);
            THFinalScoreState score = Reach<THFinalScoreState>(300);
            double time = Game.GetSettingsData().mLastEffectiveTimeFrames;
            Assert.InRange(time, 5 * 60 * 60 * 60, Save.mEffectiveFrames);
            Assert.Equal(THUtil.FramesToString((long)Math.Round(time), true), Field<THTextBlock>(score, "mElapsedTimeText").GetText());
            Frames(100);
            Press(Keys.Space);
            WaitFor<THTitleState>(300);
            Assert.False(Save.IsCompleted("DIALOGUE_EndingAlt1") || Save.IsCompleted("DIALOGUE_EndingAlt2"));
        }

        /// <summary>
        /// Speedrun Go starts a new speedrun game whose timer runs on the HUD. The gun found on
        /// the way kills the boss, which records its split; the ending then skips the credits for
        /// the final score, which records the run's time and, for a run under four hours, plays the
        /// second alternate ending before the title.
        /// </summary>
        [Fact]
        public void ASpeedrunTimesTheRunRecordsTheBossSplitAndEndsOnTheFinalScore()
        {
            Game.GetSettingsData().mBestEffectiveTimeFrames = 0;
            Choose(WaitFor<THTitleState>(), "mSpeedrunText");
            Choose(WaitFor<THSpeedrunState>(), "mGoText");
            WaitFor<THGameplayState>(600);
            WaitForControl();
            Assert.True(Save.mIsSpeedRun);
            Assert.Equal(THSaveManager.SPEEDRUN_SAVE, Game.GetCurrentSaveIndex());
            Assert.True(Save.IsCompleted("DIALOGUE_IntroCutscene_COMPLETED") && Save.IsCompleted("DIALOGUE_WhatIsThisPlace_COMPLETED"));
            Assert.NotNull(Field<THSpeedrunUI>(Gameplay.GetHUD(), "mSpeedRunUI"));
            double start = Save.mEffectiveFrames;
            Frames(60);
            Assert.Equal(start + 60, Save.mEffectiveFrames, 3);

            Holding(Keys.Left, () => Reach<THAcquireItemState>(300));
            Reach<THGameplayState>(600);
            Assert.True(Save.IsAcquired("DataDisruptor"));
            WalkTo(500);
            Until(() => TopState is THGameplayState && Room.GetName() == "BossRoom" && Save.IsCompleted("DIALOGUE_DeformedTraceReveal_COMPLETED"), "the boss fight", 600);
            Assert.Empty(Save.mSpeedrunCheckpoints);
            KillBoss();
            Until(() => Save.IsCompleted("DIALOGUE_DeformedTraceDefeat_COMPLETED"), "the boss's death", 200);
            THSpeedrunCheckpoint split = Assert.Single(Save.mSpeedrunCheckpoints);
            Assert.Equal(Game.GetText().GetText("NAME_DeformedTrace"), split.mName);
            Assert.InRange(split.mFrames, (long)start, (long)Save.mEffectiveFrames);

            Holding(Keys.Left, () => Reach<THEndingState>(600));
            Reach<THFinalScoreState>(600);
            // The ending records the time as it fades, a few frames before gameplay stops.
            Assert.InRange(Game.GetSettingsData().mLastEffectiveTimeFrames, split.mFrames, Save.mEffectiveFrames);
            Assert.Equal(Game.GetSettingsData().mLastEffectiveTimeFrames, Game.GetSettingsData().mBestEffectiveTimeFrames);
            Frames(100);
            Press(Keys.Space);
            WaitFor<THTitleState>(300);
            Assert.True(Save.IsCompleted("DIALOGUE_EndingAlt2_COMPLETED"));
        }

        /// <summary>
        /// GO on the randomizer menu runs the generator on the menu's seed and starts a randomizer
        /// speedrun whose save holds that placement; each map slot of Area1 that the run reaches
        /// holds the item the placement gives it. With Show percent on (the randomizer's options)
        /// the HUD shows the share of Area1's four screens seen and of its five items held.
        /// </summary>
        [Fact]
        public void RandomizerGoStartsARunWithTheSeedsItemsOnTheMap()
        {
            Game.GetSettingsData().mRandomizerSeed = "1234567";
            SerializableDictionary<string, string> placement = Placement("1234567");
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            Choose(WaitFor<THRandomizerState>(), "mOptionsText");
            Choose(WaitFor<RandomizerOptionsState>(), "mPercentOnText");
            Press(Keys.Q);
            Choose(WaitFor<THRandomizerState>(), "mGoText");
            WaitFor<THGameplayState>(600);
            WaitForControl();
            Assert.Equal(THSaveManager.RANDOMIZER_SAVE, Game.GetCurrentSaveIndex());
            Assert.True(Save.mIsRandomizer && Save.mIsSpeedRun);
            Assert.Equal("1234567", Save.mRandomizerSeed);
            Assert.Equal(placement, Save.mItemRandom);
            Assert.Equal(new[] { placement["DataDisruptor"] }, Names(Room.GetItems()));
            THTextBlock screens = Field<THTextBlock>(Gameplay.GetHUD(), "mScreenCountText");
            THTextBlock items = Field<THTextBlock>(Gameplay.GetHUD(), "mItemCountText");
            Assert.Equal(("25%", "0%"), (screens.GetText(), items.GetText()));
            Holding(Keys.Left, () => Reach<THAcquireItemState>(300));
            Reach<THGameplayState>(600);
            Frames(1);
            Assert.Equal(("25%", "20%"), (screens.GetText(), items.GetText()));

            Holding(Keys.Right, () => Reach(() => TopState is THGameplayState && Room.GetName() == "Room1", 900, "Room1"));
            Assert.Equal(new[] { placement["Drill"], placement["PowerNodeFragment1"] }.OrderBy(n => n), Names(Room.GetItems()));
            LeaveToTitle();
        }

        /// <summary>
        /// Continue on the randomizer menu resumes the run that GO wrote to the randomizer slot,
        /// with its seed and item map, though Trace left it without saving at a station. Trace
        /// picks up the slot's randomized item on the way to the boss's room (beaten here), and
        /// the ending leads to the randomizer's final score, which records the seed and time.
        /// </summary>
        [Fact]
        public void RandomizerContinuePlaysTheSavedRunToTheRandomizerFinalScore()
        {
            Game.GetSettingsData().mRandomizerSeed = "7654321";
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            Choose(WaitFor<THRandomizerState>(), "mGoText");
            WaitFor<THGameplayState>(600);
            WaitForControl();
            LeaveToTitle();
            Choose(WaitFor<THTitleState>(), "mRandomizerText");
            Choose(WaitFor<THRandomizerState>(), "mContinueText");
            WaitFor<THGameplayState>(600);
            WaitForControl();
            Assert.Equal(THSaveManager.RANDOMIZER_SAVE, Game.GetCurrentSaveIndex());
            Assert.True(Save.mIsRandomizer && Save.mIsSpeedRun);
            Assert.Equal("7654321", Save.mRandomizerSeed);
            Assert.Equal(Placement("7654321"), Save.mItemRandom);
            foreach (string key in new[] { "DeformedTrace", "DIALOGUE_DeformedTraceDefeat", "DIALOGUE_DeformedTraceDefeat_COMPLETED", "DIALOGUE_TraceKilledByElsenova" })
                Save.AddKeyPoint(key);
            string found = Save.mItemRandom["DataDisruptor"];
            Assert.False(Save.IsAcquired(found));

            Holding(Keys.Left, () => Reach<THEndingState>(1500));
            Assert.True(Save.IsAcquired(found));
            Assert.Equal("BossRoom", Room.GetName());
            Reach<THRandoFinalScoreState>(600);
            Assert.Equal("7654321", Game.GetSettingsData().mLastSeed);
            Assert.InRange(Game.GetSettingsData().mLastRandoEffectiveTimeFrames, 1, Save.mEffectiveFrames);
            Frames(100);
            Press(Keys.Q);
            WaitFor<THTitleState>(300);
        }

        /// <summary>
        /// With WEB TRACKER on during play, the tracker's server (the one the game already runs
        /// on port 19906) sends a loopback WebSocket client a snapshot when Trace's hit points
        /// change, and nothing while they stay the same.
        /// </summary>
        [Fact]
        public void TheTrackerSendsASnapshotWhenTracesHitPointsChange()
        {
            Continue(PreparedSave("Area1", "SaveRoom1", sPassedKeyPoints, equipped: true), SLOT);
            Game.GetSettingsData().mOptInTracker = true;
            Frames(1);
            Assert.NotNull(Game.mTracker);
            ConcurrentQueue<string> received = new ConcurrentQueue<string>();
            using (ClientWebSocket client = new ClientWebSocket())
            using (CancellationTokenSource stop = new CancellationTokenSource())
            {
                Assert.True(client.ConnectAsync(new Uri("ws://127.0.0.1:19906"), CancellationToken.None).Wait(5000));
                _ = Task.Run(async () =>
                {
                    byte[] buffer = new byte[1 << 20];
                    while (true)
                    {
                        int length = 0;
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await client.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), stop.Token);
                            length += result.Count;
                        }
                        while (!result.EndOfMessage);
                        received.Enqueue(Encoding.UTF8.GetString(buffer, 0, length));
                    }
                });
                // The server registers the client just after its handshake answer.
                Thread.Sleep(500);
                Frames(30);
                Thread.Sleep(200);
                received.Clear();
                Frames(30);
                Thread.Sleep(200);
                Assert.Empty(received);

                int hitPoints = Save.GetHitPoints();
                Trace.LeechDamage(25);
                Assert.Equal(hitPoints - 25, Save.GetHitPoints());
                Frames(3);
                string expected = "\"CurrentHP\":" + (hitPoints - 25);
                for (int i = 0; i < 50 && !received.Any(m => m.Contains(expected)); ++i)
                    Thread.Sleep(100);
                Assert.Contains(received, m => m.Contains(expected) && m.Contains("\"AreaName\""));
                stop.Cancel();
            }
            LeaveToTitle();
        }

        /// <summary>
        /// Up the ledge right of Ophelia's station and through the door into the Passage: its
        /// GameState trigger has the factory make THDemoEndState (the factory makes nothing from a
        /// name it does not know). The demo end thanks the player, records the time and leads to
        /// the final score; with every item held, the score plays the first alternate ending
        /// before the title.
        /// </summary>
        [Fact]
        public void TheDemoEndRegionLeadsToTheFinalScoreAndTheItemEnding()
        {
            string[] items = Game.GetItemFactory().mItemData.Values.Where(d => !d.mItemRecord.mExcludedFromCount).Select(d => d.mItemRecord.mName).ToArray();
            Continue(PreparedSave("Area6", "Ophelia", sPassedKeyPoints, equipped: true, items), SLOT);
            Assert.Null(Game.GetGameStateFactory().CreateGameState(Game.mContent, "NoSuchState"));
            WalkTo(800);
            Hold(20, Keys.Right, Keys.Space);
            Holding(Keys.Right, () => Until(() => TopState is THDemoEndState, "the demo end", 900));
            Assert.Equal("Passage", Room.GetName());
            Assert.True(Trace.GetInputPaused());
            Assert.Equal(Save.mEffectiveFrames, Game.GetSettingsData().mLastEffectiveTimeFrames);
            for (int i = 0; i < 100 && !(TopState is THFinalScoreState); ++i)
                Press(Keys.Space);
            Assert.IsType<THFinalScoreState>(TopState);
            Frames(100);
            Press(Keys.Space);
            Reach<THTitleState>(600);
            Assert.True(Save.IsCompleted("DIALOGUE_EndingAlt1_COMPLETED"));
        }

        /// <summary>
        /// An Area2 seed whose secret world entrance in the Lab (SelectEntrance, then the wall
        /// type) is the flickering wall that the address disruptor opens; seed 1 gives the
        /// passable wall.
        /// </summary>
        const int FLICKERING_ENTRANCE_SEED = 1234567890;

        /// <summary>
        /// What the area's seed lays out: its glitch groups (a flickering entrance among them) and
        /// each secret area's rooms, doors, items and exit door.
        /// </summary>
        static string Layout(THAreaMap area)
        {
            IEnumerable<THMapObject> objects = area.GetTileMap().GetObjectGroup("Glitches").GetObjects();
            foreach (THSecretArea secret in area.GetSecretAreas())
                foreach (string group in new[] { "Rooms", "Doors", "Objects", "SecretWorlds" })
                    objects = objects.Concat(secret.GetTileMap().GetObjectGroup(group).GetObjects());
            return string.Join(" ", objects.Select(o => o.mName + "@" + o.mObjectData.mXPixels + "," + o.mObjectData.mYPixels + "," + o.mObjectData.mWidthPixels + "," + o.mObjectData.mHeightPixels));
        }

        /// <summary>
        /// Area2's layout built again from the save's seed. Its tile set render target is disposed
        /// here: left to the finalizer, it would wait on the game's thread while LoadRoom waits
        /// for finalizers.
        /// </summary>
        static string RebuiltLayout()
        {
            THAreaMap area = new THAreaMap(Game.mContent.ServiceProvider, "Content/Areas/Area2.xml");
            string layout = Layout(area);
            area.GetTileSetTexture().Dispose();
            return layout;
        }

        /// <summary>Holds a direction until Trace picks up an item, then presses Space until he takes input again.</summary>
        static void PickUp(Keys direction)
        {
            Holding(direction, () => Until(() => TopState is THAcquireItemState, "an item pickup", 900));
            Until(() =>
            {
                if (!(TopState is THGameplayState))
                    Press(Keys.Space);
                return TopState is THGameplayState && !Trace.GetInputPaused();
            }, "the item's message and dialogue to close", 100);
        }

        /// <summary>
        /// A new save's secret world (GenerateNewSave gives Area2 one) is built into the Lab from
        /// the save's Area2 seed, here a flickering wall in the pocket behind the one-tile wall.
        /// The address disruptor (R) opens it; walking in plays the CRT transition, whose glitch
        /// fades from its peak, into the secret area's first room and, the first time, its
        /// dialogue. The generated rooms hold the world's primary and secondary items; right through
        /// them Trace picks up the nearer one, the secondary, and left through the exit door he
        /// comes out in the Lab beside the entrance, with no dialogue. The same seed rebuilds the
        /// same layout; another seed builds another.
        /// </summary>
        [Fact]
        public void TheLabsSecretWorldOpensAndHoldsItsItems()
        {
            THSaveData save = PreparedSave("Area2", "SaveRoom2", sPassedKeyPoints, equipped: true, "AddressDisruptor1", "GlitchTeleport", "GlitchBomb", "PasswordTool", "PowerNode1", "PowerNodeFragment4", "HealthNodeFragment5");
            Game.GetSecretWorldManager().GenerateNewSave(save);
            THSecretWorldSaveData world = Assert.Single(save.mSecretWorldSaveData);
            Assert.Equal("Area2Secret1", world.mSecretWorldName);
            Assert.Contains(world.mPrimaryItem, new[] { "FatBeam", "WebSlicer", "HeatSeeker" });
            save.GetAreaSaveData("Area2").mSeed = FLICKERING_ENTRANCE_SEED;
            Continue(save, SLOT);
            string layout = Layout(Gameplay.GetCurrentArea());
            ToLab();
            THTileMap map = Room.GetTileMap();
            int glitchTile = map.GetTileIndex(70, 14);
            Hold(Keys.Right, 120);
            Holding(Keys.R, () => Until(() => map.GetPassable(glitchTile), "the glitch wall to flip", 60));
            WalkTo(1190);
            Hold(Keys.Right, 30);
            Frames(5);
            Press(Keys.Right);
            Hold(Keys.Right, 80);
            Assert.True(Trace.GetPosition().X > 1232);

            THSecretWorldEntrance entrance = Assert.Single(Room.GetSecretWorldEntranceList());
            int entranceTile = map.GetTileIndex(82, 14);
            Hold(Keys.Right, 60);
            Assert.False(map.GetPassable(entranceTile));
            Assert.IsType<THGameplayState>(TopState);
            Holding(Keys.R, () => Until(() => map.GetPassable(entranceTile), "the entrance to flip", 120));
            Holding(Keys.Right, () => Until(() => TopState is THSecretWorldTransition, "the secret world transition", 120));
            Until(() => Field<float>(THGame.mGraphics, "mCRTEffectStrength") > 5, "the CRT glitch", 10);
            bool glitchingIn() => TopState is THSecretWorldTransition && Field<object>(TopState, "mSubState").ToString() == "GLICH_IN";
            Until(glitchingIn, "the glitch into the secret world", 30);
            // Past the teleport the glitch fades from its peak down to the secret world's strength.
            float last = Field<float>(THGame.mGraphics, "mCRTEffectStrength");
            while (glitchingIn())
            {
                float strength = Field<float>(THGame.mGraphics, "mCRTEffectStrength");
                Assert.InRange(strength, THSecretWorldTransition.SECRET_WORLD_CRT_EFFECT_STRENGTH, last);
                last = strength;
                Frames(1);
            }
            Until(() => TopState is THCutsceneState, "the first secret world dialogue", 60);
            Assert.Equal("DIALOGUE_FirstSecretWorld", Field<THCutsceneData>(TopState, "mCutsceneData").mName);
            THSecretArea secretArea = Gameplay.GetCurrentSecretArea();
            Assert.Equal("Area2Secret1", secretArea.GetName());
            Assert.Same(secretArea, Room.GetAreaMap());
            Assert.Equal("Area2Secret1Room0", Room.GetName());
            Assert.Equal(THSecretWorldTransition.SECRET_WORLD_CRT_EFFECT_STRENGTH, Field<float>(THGame.mGraphics, "mCRTEffectStrength"));
            Reach<THGameplayState>(300);
            Assert.True(Save.IsCompleted("DIALOGUE_FirstSecretWorld_COMPLETED"));

            List<THMapObject> items = secretArea.GetTileMap().GetObjectGroup("Objects").GetObjects().Where(o => o.mType == THMapObjectType.Item).ToList();
            Assert.Equal(new[] { world.mPrimaryItem, world.mSecondaryItem }.OrderBy(n => n), items.Select(o => o.mName).OrderBy(n => n));
            PickUp(Keys.Right);
            Assert.Same(secretArea, Room.GetAreaMap());
            Assert.Contains(Room.GetMapObjects(), o => o.mName == world.mSecondaryItem && o.mType == THMapObjectType.Item);
            Assert.True(Save.IsAcquired(world.mSecondaryItem));

            Holding(Keys.Left, () => Until(() => TopState is THSecretWorldTransition, "the way out", 1500));
            Assert.Equal("Area2Secret1Room0", Room.GetName());
            Until(() => TopState is THGameplayState && !Trace.GetPaused(), "the Lab", 60);
            Frames(30);
            Assert.IsType<THGameplayState>(TopState);
            Assert.False(Gameplay.GetSecretAreaActive());
            Assert.Equal("Lab", Room.GetName());
            Assert.Equal(0, Field<float>(THGame.mGraphics, "mCRTEffectStrength"));
            Assert.InRange(Trace.GetPosition().X, 1232, entrance.GetDoorBounds().CreateBoundingRect().Left);

            Game.SetGameplayPaused(true);
            Assert.Equal(layout, RebuiltLayout());
            Save.GetAreaSaveData("Area2").mSeed = 1;
            Assert.NotEqual(layout, RebuiltLayout());
            LeaveToTitle();
        }

        /// <summary>
        /// The checkpoint region at the left of Area2's save room: walking through it makes the
        /// room the save's respawn point (area, room and the room's centre), in memory only: the
        /// slot's file is not written.
        /// </summary>
        [Fact]
        public void TheCheckpointRegionMakesItsRoomTheRespawnPointWithoutSaving()
        {
            Continue(PreparedSave("Area2", "SaveRoom2", sPassedKeyPoints, equipped: true, "DroneGun", "Grapple", "GlitchTeleport"), SLOT);
            string file = System.IO.Path.Combine(SaveHome, "WelveRex", "Saves", "Save" + SLOT + ".sav");
            DateTime written = System.IO.File.GetLastWriteTimeUtc(file);
            // As if Trace had last saved at Area1's station.
            Save.mSaveArea = "Area1";
            Save.mSaveRoom = "SaveRoom1";
            Save.mSaveRoomPos = new Microsoft.Xna.Framework.Vector2(720, 136);
            THTriggerRegion checkpoint = Region("CheckPoint");
            Assert.True(checkpoint.ShouldTrigger());
            Frames(30);
            Assert.Equal("Area1", Save.mSaveArea);

            WalkTo(560);
            Assert.False(checkpoint.ShouldTrigger());
            Assert.Equal("Area2", Save.mSaveArea);
            Assert.Equal("SaveRoom2", Save.mSaveRoom);
            // SaveRoom2 spans x 512-992 and y 0-272.
            Assert.Equal(new Microsoft.Xna.Framework.Vector2(752, 136), Save.mSaveRoomPos);
            Assert.IsType<THGameplayState>(TopState);
            Assert.Equal(written, System.IO.File.GetLastWriteTimeUtc(file));
            LeaveToTitle();
        }
    }
}
