/*
 * Counts down frames and spawns one Donaught at a time at sprite attachment point 0, linking each
 * new one back to this factory and to the room's breach attractor. OnRoomActivate must find the
 * attractor and OnTraceEnteredRoom must set the activated flag, because UpdateInternal counts down
 * only while both hold, no Donaught is alive, and the attractor is idle and not dying.
 * OnDonaughtDeath and OnBreachAttractorEnabled restart the countdown, and it gets shorter as
 * mAttackPhase rises.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace WelveRex
{
    [THFactory(typeof(THDonaughtFactory))]
    class THDonaughtFactory : THCreature
    {
        /// <summary>
        /// Integer arithmetic runs before the float conversion: 5*60*60/100 = 180 and 10*60*60/100
        /// = 360 frames, the range each spawn delay is drawn from before scaling.
        /// </summary>
        public static float MIN_SPAWN_INTERVAL = 5 * 60 * 60 / 100;
        public static float MAX_SPAWN_INTERVAL = 10 * 60 * 60 / 100;

        ContentManager mContent;
        THBreachAttractor mBreachAttractor;
        THDonaught mCurrentDonaught;
        float mSpawnFrames;
        bool mActivated;
        /// <summary>
        /// Incremented by each OnBreachAttractorEnabled and passed to every spawned Donaught; 1
        /// scales delays by 0.75, 2 or more by 0.5.
        /// </summary>
        int mAttackPhase;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("DonaughtFactory", THDonaughtFactory.Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THDonaughtFactory(content, creatureData, position);
        }

        /// <summary>
        /// Starts assembling with a first delay at a quarter of the normal range, 45 to 90 frames.
        /// </summary>
        public THDonaughtFactory(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            this.mContent = content;

            //sprite
            this.mSprite.PlayAnimation("DonaughtFactoryAssemble", true);
            this.mSprite.SetPosition(position);
            this.mSprite.SetLockToBeat(true);

            //creature property override
            this.mSpawnFrames = this.mRandom.NextFloat(MIN_SPAWN_INTERVAL, MAX_SPAWN_INTERVAL) * 0.25f;
        }

        internal void OnTraceEnteredRoom()
        {
            this.mActivated = true;
        }

        public override void OnRoomActivate()
        {
            base.OnRoomActivate();

            // Caches the first breach attractor in the room; if there is none the field stays null
            // and UpdateInternal never spawns.
            List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();

            foreach (THGameObject obj in creatures)
            {
                if (obj is THBreachAttractor)
                {
                    this.mBreachAttractor = (THBreachAttractor)obj;
                    break;
                }
            }
        }

        public bool SpawnDonaught()
        {
            Vector2 tempVector2 = this.mSprite.GetAttachmentPoint(0);

            // Built by name through the creature factory with no map object, added to the room,
            // then linked back here so OnDonaughtDeath can clear the slot.
            this.mCurrentDonaught = (THDonaught)THGame.GetGameplay().GetCreatureFactory().Create(this.mContent, null, "Donaught", this.mSprite.GetAttachmentPoint(0), false, false);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(this.mCurrentDonaught);
            this.mCurrentDonaught.SetFactory(this, this.mBreachAttractor, this.mAttackPhase);
            this.mCurrentDonaught.Reposition();

            this.GetAdditionalSound("Spawn").Play();
            this.mSprite.PlayAnimation("DonaughtFactoryIdle", true);

            return true;
        }

        internal void OnDonaughtDeath(THDonaught donaught)
        {
            // Only the tracked Donaught clears the slot; the death of any other instance is
            // ignored.
            if (donaught == this.mCurrentDonaught)
            {
                this.mCurrentDonaught = null;
                // While the attractor is busy the delay is not reset and stays at or below zero
                // from the last spawn, so the next update that meets the spawn conditions spawns
                // at once unless OnBreachAttractorEnabled resets it first.
                if (this.mBreachAttractor.GetState() == THBreachAttractorStates.IDLE)
                {
                    this.mSprite.PlayAnimation("DonaughtFactoryAssemble", true);

                    this.mSpawnFrames = this.mRandom.NextFloat(MIN_SPAWN_INTERVAL, MAX_SPAWN_INTERVAL);
                    // Phase 0 keeps 180–360 frames, phase 1 gives 135–270, and phase 2 or more
                    // gives 90–180; the second test only sees values of 2 and up.
                    if (this.mAttackPhase == 1)
                    {
                        this.mSpawnFrames *= 0.75f;
                    }
                    else if (this.mAttackPhase >= 1)
                    {
                        this.mSpawnFrames *= 0.5f;
                    }
                }
            }
        }

        internal void OnBreachAttractorDisabled()
        {
            this.mSprite.PlayAnimation("DonaughtFactoryIdle", true);
        }

        internal void OnBreachAttractorEnabled()
        {
            // The phase rises before the delay is computed, so the first enable already uses phase
            // 1: half the range times 0.75 gives 67.5–135 frames, and phase 2 gives 45–90.
            this.mAttackPhase++;

            // While a Donaught is alive only the phase changes, and that Donaught's death sets the
            // next delay.
            if (this.mCurrentDonaught == null)
            {
                this.mSprite.PlayAnimation("DonaughtFactoryAssemble", true);

                this.mSpawnFrames = this.mRandom.NextFloat(MIN_SPAWN_INTERVAL, MAX_SPAWN_INTERVAL) * 0.5f;
                if (this.mAttackPhase == 1)
                {
                    this.mSpawnFrames *= 0.75f;
                }
                else if (this.mAttackPhase >= 1)
                {
                    this.mSpawnFrames *= 0.5f;
                }
            }
        }

        public THDonaught GetCurrentDonaught()
        {
            return this.mCurrentDonaught;
        }

        public bool IsActive()
        {
            return this.mActivated;
        }

        override protected void UpdateInternal(float elapsedFrames)
        {
            // The countdown freezes while dead, dying or paused, but base.UpdateInternal still
            // runs every update.
            if (this.mIsAlive && !this.mIsDying && !this.mPaused)
            {
                if (this.mActivated && this.mCurrentDonaught == null && this.mBreachAttractor != null && !this.mBreachAttractor.IsDyingOrDead() && this.mBreachAttractor.GetState() == THBreachAttractorStates.IDLE)
                {
                    this.mSpawnFrames -= elapsedFrames;

                    if (this.mSpawnFrames <= 0)
                    {
                        this.SpawnDonaught();
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
