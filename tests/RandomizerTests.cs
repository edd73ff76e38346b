/*
 * Checks the randomizer's generator and what depends on it. Place writes the difficulty into the
 * shared game's settings, then builds a Generator from the seed alone and returns its item map, so
 * the difficulty it set stays in the settings afterwards. The tests cover four things: the same
 * seed gives the same map, a reachability sweep finds every progression item, the map survives a
 * round trip through the save manager, and the tracker's WebSocket server sends a snapshot to a
 * loopback client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using WelveRex;
using WelveRex.Source.Engine;
using Xunit;

namespace WelveRex.Tests
{
    public class RandomizerTests
    {
        static SerializableDictionary<string, string> Place(int seed, RandomizerDifficultySetting difficulty)
        {
            GameHarness.Game.GetSettingsData().mRandomizerDifficulty = difficulty;
            return new Generator(seed).OutputDict;
        }

        [Fact]
        public void TheSameSeedGivesTheSamePlacementAndAnotherSeedAnother()
        {
            SerializableDictionary<string, string> first = Place(1234567, RandomizerDifficultySetting.DEFAULT);
            // Every location gets one entry, keyed by its vanilla item name; the sweep below reads
            // placement[location.VanillaItemName] the same way.
            Assert.Equal(LocationData.AllLocations.Count, first.Count);
            Assert.Equal(first, Place(1234567, RandomizerDifficultySetting.DEFAULT));
            Assert.NotEqual(first, Place(7654321, RandomizerDifficultySetting.DEFAULT));
        }

        /// <summary>
        /// Plays the placement through: collects every location the powers held so far reach,
        /// until nothing new is reachable. Every progression item must be collected.
        /// </summary>
        [Theory]
        [InlineData(RandomizerDifficultySetting.DEFAULT)]
        [InlineData(RandomizerDifficultySetting.ADVANCED)]
        [InlineData(RandomizerDifficultySetting.MASOCHIST)]
        public void EveryProgressionItemIsPlacedWhereTheLogicReachesIt(RandomizerDifficultySetting difficulty)
        {
            // The seeds are 7919, 15838 and so on up to 158380, twenty per difficulty.
            for (int seed = 1; seed <= 20; ++seed)
            {
                SerializableDictionary<string, string> placement = Place(seed * 7919, difficulty);
                List<Item> pool = Generator.GetItemPool(difficulty);
                Powers powers = Powers.None;
                HashSet<string> collected = new HashSet<string>();
                bool progress = true;
                // Each pass collects every location the current powers reach. The loop ends after
                // a pass that adds nothing, and collected only grows over a finite set of
                // locations.
                while (progress)
                {
                    progress = false;
                    foreach (Location location in LocationData.AllLocations)
                    {
                        if (!collected.Contains(location.VanillaItemName) && location.CanPlace(powers, difficulty))
                        {
                            collected.Add(location.VanillaItemName);
                            // The item placed at the collected location is looked up by name in
                            // the pool, and its powers are OR'ed into the running set.
                            powers |= pool.Find(item => item.Name == placement[location.VanillaItemName]).ProvidesPowers;
                            progress = true;
                        }
                    }
                }
                foreach (Item item in pool)
                {
                    // collected holds vanilla names, so mapping each through placement gives the
                    // items actually picked up.
                    if (item.IsProgressional)
                        Assert.Contains(item.Name, collected.Select(name => placement[name]));
                }
            }
        }

        [Fact]
        public void TheRandomizedItemMapSurvivesSaveAndLoad()
        {
            THGame game = GameHarness.Game;
            THSaveData save = new THSaveData();
            save.CopySaveData(game.GetDefaultSave());
            save.mIsRandomizer = true;
            save.mItemRandom = Place(99, RandomizerDifficultySetting.DEFAULT);
            // The map is written to slot 4 and read back from the same slot below.
            game.GetSaveManager().SaveGame(save, 4);

            THSaveData loaded = game.GetSaveManager().LoadGame(4);
            Assert.True(loaded.mIsRandomizer);
            Assert.Equal(save.mItemRandom, loaded.mItemRandom);
        }

        [Fact]
        public void AWebSocketClientOnLoopbackReceivesATrackerSnapshot()
        {
            THGame game = GameHarness.Game;
            game.GetSettingsData().mOptInTracker = true;
            // One frame lets the game act on the opt-in and create mTracker.
            GameHarness.Frames(1);
            Assert.NotNull(game.mTracker);

            using (ClientWebSocket client = new ClientWebSocket())
            {
                Assert.True(client.ConnectAsync(new Uri("ws://127.0.0.1:19906"), CancellationToken.None).Wait(5000));
                // The server registers the client just after its handshake answer.
                Thread.Sleep(500);
                // The snapshot read below is expected after Reset, so the client must already be
                // registered.
                game.mTracker.Reset();
                byte[] buffer = new byte[1 << 20];
                int length = 0;
                WebSocketReceiveResult result;
                // A message may arrive in several parts. Each receive writes after the bytes
                // already held, into a 1,048,576-byte buffer, until EndOfMessage.
                do
                {
                    var receive = client.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), CancellationToken.None);
                    Assert.True(receive.Wait(5000));
                    result = receive.Result;
                    length += result.Count;
                }
                while (!result.EndOfMessage);
                string json = Encoding.UTF8.GetString(buffer, 0, length);
                Assert.Contains("\"LocationsData\"", json);
                Assert.Contains("\"CurrentHP\"", json);
            }
            // The opt-in is turned off again because the following tests share the same game.
            game.GetSettingsData().mOptInTracker = false;
        }
    }
}
