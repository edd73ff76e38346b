/*
 * Keeps exactly one spore creature in play at its position. The constructor creates the first
 * spore immediately and adds it to the room. Each spore is linked back to the spawner, and its
 * death clears mCurrentSpore. While that reference is null, UpdateInternal counts down a random
 * delay and then calls SpawnSpungusSpore to create and register a replacement.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THSpungusSporeSpawner))]
    class THSpungusSporeSpawner : THCreature
    {
        /// <summary>
        /// This is the upper bound for the random respawn delays, in frames.
        /// </summary>
        public static float SPAWN_INTERVAL = 120;

        private float mElapsedFrames;
        private ContentManager mContent;
        private THSpungusSpore mCurrentSpore;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpungusSporeSpawner",
                Create);
        }

        public static THCreature Create(
            ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position,
            bool flipH, bool flipV)
        {
            return new THSpungusSporeSpawner(content, creatureData, position);
        }


        public THSpungusSporeSpawner(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            // The spawner's own position, and therefore every spore's start point, is raised 8
            // units above the placed position.
            mPosition.Y -= 8f;
            mContent = content;
            // The first spore exists from the start, so this countdown is only used after that
            // spore dies.
            mElapsedFrames = mRandom.Next(0, (int)SPAWN_INTERVAL);
            mCurrentSpore = (THSpungusSpore)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "SpungusSpore", mPosition, false, false);
            mCurrentSpore.SetSpawner(this);
            mCurrentSpore.OnInitialSpawn();
            THGame.GetGameplay().GetCurrentRoom().AddCreature(mCurrentSpore);
        }

        /// <summary>
        /// The empty override keeps the spawner running no matter what calls Die; the base Die is
        /// never reached.
        /// </summary>
        public override void Die()
        {
        }

        public bool SpawnSpungusSpore()
        {
            // Each replacement starts at the spawner, is linked before OnSubsequentSpawn sets its
            // birth animation and delay, and plays the spawn sound. The method always returns
            // true.
            mCurrentSpore = (THSpungusSpore) THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "SpungusSpore", mPosition, false, false);
            mCurrentSpore.SetPosition(mPosition);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(mCurrentSpore);
           
            mCurrentSpore.SetSpawner(this);
            mCurrentSpore.OnSubsequentSpawn();
            GetAdditionalSound("Spawn").Play();
            return true;
        }

        internal void OnSpungusSporeDeath()
        {
            // Clearing the reference makes UpdateInternal resume the countdown on the next frame.
            mCurrentSpore = null;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mCurrentSpore == null)
            {
                mElapsedFrames -= elapsedFrames;
                if (mElapsedFrames <= 0)
                {
                    SpawnSpungusSpore();
                    // The overshoot is kept. For example, a countdown at -3 followed by a draw of
                    // 50 leaves 47 frames until the next spawn after this spore dies.
                    mElapsedFrames += mRandom.Next(1, (int)SPAWN_INTERVAL);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }

}
