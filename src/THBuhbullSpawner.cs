/*
 * A spawner that never moves and keeps a room supplied with Buhbulls. On construction it scatters
 * a column of Buhbulls from its own position up to the room's top edge. After that, a frame
 * countdown creates a new Buhbull at its position each time it runs out.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace WelveRex
{
    class THBuhbullSpawner : THCreature
    {
        // Constants

        private const int INITIAL_Y_SPACING = 90;
        private const int INITIAL_X_SPACING = 24;

        /// <summary>
        /// Three seconds' worth of frames at the game's target framerate.
        /// </summary>
        public static float SPAWN_INTERVAL = 3.0f * THGame.mTargetFramerate;

        // Instance Members

        private float mElapsedFrames = 0;
        private ContentManager mContent;

        // Core

        public THBuhbullSpawner(ContentManager content, THCreatureData creatureData,  Vector2 position)
            : base(content, creatureData, position)
        {
            mContent = content;
            // A random start of 0 to SPAWN_INTERVAL - 1 frames keeps several spawners out of step.
            mElapsedFrames = mRandom.Next(0, (int)SPAWN_INTERVAL);

            // Spawn a bunch of buhbulls starting at the spawner position and working towards the top
            int py = (int)position.Y;
            int px = (int)position.X;
            Rectangle spawnP = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
            // The bound is checked before each step, so the last Buhbull can land at or above the
            // top edge. Each step rises 1 to 89 pixels and shifts X by -24 to 23 from the spawner.
            while (py > (spawnP.Top))
            {
                py -= mRandom.Next(1, INITIAL_Y_SPACING);
                px = (int)position.X + mRandom.Next(-INITIAL_X_SPACING, INITIAL_X_SPACING);
                THBuhbull b = (THBuhbull) THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "Buhbull", new Vector2(px, py), false, false);
                THGame.GetGameplay().GetCurrentRoom().AddCreature(b);
            }
        }

        /// <summary>
        /// Empty override: calls to Die leave the spawner in place and still spawning.
        /// </summary>
        public override void Die()
        {
        }

        public bool SpawnBuhbull()
        {
            THBuhbull b = (THBuhbull)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "Buhbull", mPosition, false, false);
            // The position is set again after creation so the sprite and creature both start
            // exactly on the spawner.
            b.SetPosition(mPosition);

            THGame.GetGameplay().GetCurrentRoom().AddCreature(b);

            return true;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            mElapsedFrames -= elapsedFrames;

            // At most one spawn per update; any leftover negative time is carried into the next
            // wait of 1 to SPAWN_INTERVAL - 1 frames.
            if (mElapsedFrames <= 0)
            {
                SpawnBuhbull();

                // Increment Timer
                mElapsedFrames += mRandom.Next(1, (int)SPAWN_INTERVAL);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
