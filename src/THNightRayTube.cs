/*
 * Runs a fixed emitter that alternates between a waiting phase and a short steam burst, and
 * triggers a separate night-ray creature that it creates in its constructor. UpdateInternal drives
 * a two-state timer. In IDLE, mCounter counts down only while the night ray is not airborne; when
 * it runs out, the tube strikes the ray, plays steam and switches to FIRE. In FIRE, three particle
 * spawners emit upward until the same counter runs out again. Die and OnRoomDeactivate both return
 * the spawners to the gameplay particle manager.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    [THFactory(typeof(THNightRayTube))]
    class THNightRayTube : THCreature
    {
        private enum NightRayTubeState
        {
            IDLE,
            FIRE
        };

        private const float FIRING_RANGE = 192f;
        private const float FIRING_DURATION = 30f;
        private const float COOLDOWN = 120f;
        private const int NUM_SPAWNERS = 3;

        private NightRayTubeState mState;
        private float mCounter = COOLDOWN;
        private float mFiringRange = FIRING_RANGE;

        private List<THParticleSpawner> mSpawners;

        private THWeapon mWeapon;

        private THSoundEffect mSteamSound;

        private THNightRay mNightRay;

        
        /// <summary>
        /// Registers Create under the "NightRayTube" name so the creature factory can build this
        /// type by name.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("NightRayTube", new THCreatureCreationDelegate(THNightRayTube.Create));
        }
        
        /// <summary>
        /// Factory entry point. The map object and flip flags are ignored; only content, creature
        /// data and position reach the constructor.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THNightRayTube(content, creatureData, position);
        }

        public THNightRayTube(ContentManager content, THCreatureData creatureData, Vector2 position)
            :base(content, creatureData, position)
        {
            mSprite.PlayAnimation("NightRayTubeIdle", true);
            mSprite.SetPosition(position);

            // Three spawners are allocated from the gameplay particle manager with the "Steam"
            // spawner data. Each starts at emission scale 0, so nothing is emitted until FIRE
            // turns it up.
            this.mSpawners = new List<THParticleSpawner>();
            THParticleManager pm = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            for (int i = 0; i < NUM_SPAWNERS; i++)
            {
                THParticleSpawner spawner = pm.AllocateSpawner(content, pm.GetSpawnerData("Steam"), THGame.mGame.GetSpriteEffect());
                this.mSpawners.Add(spawner);
                spawner.SetEmissionScale(0f);
            }

            mSteamSound = GetAdditionalSound("Steam");

            this.mFiringRange = FIRING_RANGE;
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("Steam");

            // Create the night ray and add it to the room
            Vector2 raypos = mSprite.GetAttachmentPoint(1);
            // The night ray is built through the creature factory at attachment point 1 and added
            // to the current room as its own creature. The tube keeps the reference so its timer
            // can poll IsAirborne and call Stroke.
            mNightRay = (THNightRay)THGame.GetGameplay().GetCreatureFactory().Create(content, null, "NightRay", raypos, false, false);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(mNightRay);
        }

        /// <summary>
        /// Removes every spawner from the particle manager before the base death handling runs.
        /// </summary>
        public override void Die()
        {
            if (mSpawners != null)
            {
                THParticleManager pm = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < mSpawners.Count; i++)
                {
                    pm.RemoveSpawner(mSpawners[i]);
                }
            }

            base.Die();
        }
        /// <summary>
        /// Leaving the room also hands the spawners back to the particle manager, after the base
        /// class has handled the deactivation.
        /// </summary>
        public override void OnRoomDeactivate()
        {
            base.OnRoomDeactivate();

            if (mSpawners != null)
            {
                THParticleManager pm = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < mSpawners.Count; i++)
                {
                    pm.RemoveSpawner(mSpawners[i]);
                }
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // The state machine advances only while alive, unpaused and not stunned; the base
            // update below runs on every call.
            if (mIsAlive && !mPaused && (mDamageStunFrames == 0f)) 
            {
                switch (mState)
                {
                    case NightRayTubeState.IDLE:
                        // If the night ray is already striking, wait even longer
                        if (!mNightRay.IsAirborne())
                        {
                            // Time spent while the ray is airborne does not count. Example at one
                            // frame per update: from 120 the counter reaches exactly 0 after 120
                            // updates and drops below zero on the 121st, which starts the burst.
                            mCounter -= elapsedFrames;
                            if (mCounter < 0f)
                            {
                                // The counter is reused as the burst timer, giving 30 frames of
                                // FIRE.
                                mCounter = FIRING_DURATION;
                                mState = NightRayTubeState.FIRE;

                                // Begin the striking
                                mNightRay.Stroke();
                                mSteamSound.Play();
                            }
                        }
                        break;

                    case NightRayTubeState.FIRE:
                        // Spawners are placed again on every FIRE frame, spawner i at attachment
                        // point i, so they follow the sprite.
                        for (int i = 0; i < NUM_SPAWNERS; i++)
                        {
                            Vector2 pos = mSprite.GetAttachmentPoint(i);
                            mSpawners[i].SetPosition(pos);
                            mSpawners[i].SetEmissionScale(1f);

                            // -UnitY points up in screen coordinates where Y grows downward, so
                            // the steam is aimed straight up.
                            float angle = THUtil.GetAngleFromVector(-Vector2.UnitY);
                            mSpawners[i].SetRotation(angle);
                        }

                        mCounter -= elapsedFrames;
                        // This test uses <= 0, so at one frame per update a 30-frame burst ends on
                        // exactly the 30th update.
                        if (mCounter <= 0)
                        {
                            mState = NightRayTubeState.IDLE;
                            // Resetting to COOLDOWN and zeroing every spawner's emission returns
                            // the tube to the state the constructor left it in.
                            mCounter = COOLDOWN;

                            if (mSpawners != null)
                            {
                                for (int i = 0; i < mSpawners.Count; i++)
                                {
                                    mSpawners[i].SetEmissionScale(0f);
                                }
                            }
                        }
                        break;

                }
            
            }
            
            base.UpdateInternal(elapsedFrames);
        }

    }
}
