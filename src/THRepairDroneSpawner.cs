/*
 * Creates repair drones at a fixed point, but only while the "RepairDronesEnabled" save flag is
 * set. A countdown in mElapsedFrames starts at a random 30–60 frames. Each time it runs out,
 * SpawnRepairDrone adds a new drone to the current room and a random wait of up to 1080 frames is
 * added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THRepairDroneSpawner))]
    class THRepairDroneSpawner : THCreature
    {
        public const float INITIAL_SPAWN_INTERVAL_MIN = 30f;
        public const float INITIAL_SPAWN_INTERVAL_MAX = 60f;
        public const float SPAWN_INTERVAL = 1080f; // 18 seconds

        float mElapsedFrames = 0f;

        ContentManager mContent;

        /// <summary>
        /// Registers Create under the "RepairDroneSpawner" name for the creature factory.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("RepairDroneSpawner", new THCreatureCreationDelegate(THRepairDroneSpawner.Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THRepairDroneSpawner(content, creatureData, position);
        }

        public THRepairDroneSpawner(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            // The content manager is kept because drones are created later, during updates.
            mContent = content;
            mElapsedFrames = THGame.mGame.GetDateTimeRandom().Next((int)INITIAL_SPAWN_INTERVAL_MIN, (int)INITIAL_SPAWN_INTERVAL_MAX);
        }

        /// <summary>
        /// Does nothing and skips the base handling, so a call to Die leaves the spawner in place.
        /// </summary>
        public override void Die()
        {
            return;
        }

        public bool SpawnRepairDrone()
        {
            // Passes null as the map object, the case that the THRepairDrone constructor turns
            // into a falling egg. The drone is created at the spawner's own position.
            THRepairDrone drone = (THRepairDrone)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "RepairDrone", mPosition, false, false);
            drone.SetPosition(mPosition);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(drone);
            return true;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (THGame.mGame.GetCurrentSave().IsCompleted("RepairDronesEnabled"))
            {
                // The countdown runs only while drones are enabled; the base update runs either
                // way.
                mElapsedFrames -= elapsedFrames;

                if (mElapsedFrames <= 0f)
                {
                    SpawnRepairDrone();
                    // The new wait is added rather than assigned, so any overshoot carries over.
                    // For example, at −0.5 with a draw of 500, the next spawn comes 499.5 frames
                    // later.
                    mElapsedFrames += THGame.mGame.GetDateTimeRandom().Next(1, (int)SPAWN_INTERVAL);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
