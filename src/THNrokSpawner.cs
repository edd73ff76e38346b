/*
 * Drops a new Nrok at its own position into the current room, then waits a random delay of 120 to
 * 240 frames before dropping the next. It overrides Die with an empty body, so the spawner stays
 * in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THNrokSpawner : THCreature
    {
        const int INITIAL_Y_SPACING = 90;
        const int INITIAL_X_SPACING = 24;
        public static float MIN_SPAWN_INTERVAL = 120.0f; //frames
        public static float MAX_SPAWN_INTERVAL = 240.0f; //frames

        float mElapsedFrames;

        ContentManager mContent;

        public THNrokSpawner(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mContent = content;
            // The first spawn also waits a random interval rather than happening at once.
            mElapsedFrames = mRandom.Next((int)MIN_SPAWN_INTERVAL, (int)MAX_SPAWN_INTERVAL);
        }

        public override void Die()
        {
            // do not do anything                
        }

        public bool SpawnNrok()
        {
            THGameplayState gameplay = THGame.GetGameplay();
            THCreatureFactory factory = gameplay.GetCreatureFactory();
            THNrok nrok = (THNrok)factory.Create(mContent, null, "Nrok", mPosition, false, false);
            nrok.SetPosition(mPosition);
            gameplay.GetCurrentRoom().AddCreature(nrok);
            return true;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            mElapsedFrames -= elapsedFrames;
            if (mElapsedFrames <= 0.0f)
            {
                SpawnNrok();
                // Adding to the leftover instead of assigning carries any overshoot from a long
                // frame into the next interval.
                mElapsedFrames += mRandom.Next((int)MIN_SPAWN_INTERVAL, (int)MAX_SPAWN_INTERVAL);
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
