/*
 * Creates Cortants at a fixed point on a random timer, giving each one the horizontal flip the
 * spawner was created with. The first spawn comes after 30 to 59 frames and later ones after
 * random waits below SPAWN_INTERVAL. The countdown runs in UpdateInternal, and each expiry calls
 * SpawnCortant, which asks the creature factory by name and adds the result to the current room.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace WelveRex
{
    [THFactory(typeof(THCortantSpawner))]
    class THCortantSpawner : THCreature
    {
        // Constants

        public const float INITIAL_SPAWN_INTERVAL_MIN = 30;
        public const float INITIAL_SPAWN_INTERVAL_MAX = 60;
        /// <summary>
        /// Six seconds of frames at the target framerate; every wait after the first is 1 to
        /// SPAWN_INTERVAL - 1 frames.
        /// </summary>
        public const float SPAWN_INTERVAL = 6 * THGame.mTargetFramerate;

        // Members

        private float mElapsedFrames = 0;
        private ContentManager mContent;
        private bool mFlipH;

        // Factory Methods

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("CortantSpawner", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject /* optional */, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THCortantSpawner(content, creatureData, position, flipH);
        }

        // Core

        public THCortantSpawner(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH)
            : base(content, creatureData, position)
        {
            // Adjust the spawner to an air tile
            position.Y -= 8;

            // Stores the raised position, so every Cortant starts 8 pixels above the map
            // placement.
            mPosition = position;
            mContent = content;
            mElapsedFrames = mRandom.Next((int)INITIAL_SPAWN_INTERVAL_MIN, (int)INITIAL_SPAWN_INTERVAL_MAX);
            // Every spawned Cortant receives this flip, so all of them walk the same way.
            mFlipH = flipH;
        }

        /// <summary>
        /// Empty override: the spawner ignores Die and keeps running.
        /// </summary>
        public override void Die()
        {
        }

        public bool SpawnCortant()
        {
            THCortant c = (THCortant)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "Cortant", mPosition, mFlipH, false);
            // The position is set again after creation so the new Cortant starts exactly on the
            // spawner.
            c.SetPosition(mPosition);

            THGame.GetGameplay().GetCurrentRoom().AddCreature(c);

            return true;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            mElapsedFrames -= elapsedFrames;

            // At most one spawn per update; a negative remainder shortens the next random wait.
            if(mElapsedFrames <= 0)
            {
                SpawnCortant();

                // Increment Timer
                mElapsedFrames += mRandom.Next(1, (int)SPAWN_INTERVAL);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
