/*
 * Runs a stationary nest that releases a fixed pool of flying bugs into the room, at most one per
 * sprite attachment point, at a steady interval. All bugs are built in advance in a reservoir.
 * Spawning moves the next bug into the room and into the slot array indexed by attachment point,
 * and each bug reports its death so its slot can refill. An address glitch stops bug spawning,
 * removes the nest's sprite collision, detaches live bugs and switches to timed bursts of health
 * pickups. Death detaches the bugs, drops items and plays the death animation and optional shatter
 * effects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    [THFactory(typeof(THSpitbugNest))]
    class THSpitbugNest : THCreature
    {
        private ContentManager mContent;
        /// <summary>
        /// Filled completely in the constructor. Each entry is nulled once its bug is released, and
        /// mSpitBugsSpawned indexes the next one to hand out.
        /// </summary>
        private THSpitBug[] mSpitBugReservoir;
        /// <summary>
        /// One slot per sprite attachment point. A null entry is free for the next spawn, and
        /// OnSpitBugDeath clears slots again.
        /// </summary>
        private THSpitBug[] mCurrentSpitBugs;
        private int mCurrentSpitBugCount;
        private int mSpitBugsSpawned;
        /// <summary>
        /// Countdown in frames to the next bug or health burst, reset to SPAWN_INTERVAL each time
        /// it expires.
        /// </summary>
        private float mElapsedFrames;
        public static int TOTAL_SPITBUGS = 9;
        private int mGlitchHealthDrops;
        public static float SPAWN_INTERVAL = 180;
        private const float HEALTHDROP_DISTANCE = 8.0f;
        private const float SPAWN_SPEED = 4.0f;
        private const int HEALTHDROP_RADIUS = 8;
        private const int HP_PER_GLICH_HEALTHDROP = 32;
        private const int TOTAL_GLITCH_HEALTHDROPS = 50;
        /// <summary>
        /// Registers Create under "SpitbugNest" so the creature factory can build nests by that
        /// name.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpitbugNest", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject,
            THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THSpitbugNest(content, creatureData, position);
        }

        public THSpitbugNest(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mContent = content;

            // start in nest idle state
            mSprite.PlayAnimation("SpitBugNestIdle", true);

            // position
            mSprite.SetPosition(position);
            mSprite.SetLockToBeat(true);

            // reservoir
            mSpitBugReservoir = new THSpitBug[TOTAL_SPITBUGS];
            // Each bug is created at the nest's position, which becomes the start point its drift
            // distance is measured from.
            for (int i = 0; i < TOTAL_SPITBUGS; i++)
            {
                mSpitBugReservoir[i] = (THSpitBug)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "SpitBug", position, false, false);
            }
            // The number of live bugs at once is capped by the sprite's attachment point count.
            // The first spawn delay that follows is 30 to 89 frames, because Random.Next excludes
            // its upper bound.
            mCurrentSpitBugs = new THSpitBug[mSprite.GetNumAttachmentPoints()];

            // first spitbug spawns either imminantly or with short delay
            mElapsedFrames = mRandom.Next(30, 90);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
            if (glitchType == THGlitchType.ADDRESS)
            {
                THSprite sprite = (THSprite) mSprite;
                // With its collision flags cleared, the glitched nest stops colliding through its
                // sprite. Detaching the live bugs stops their drift away from the nest, and their
                // deaths are no longer reported here.
                sprite.SetSpriteCollisionFlags(THSpriteCollisionFlags.NONE);

                // Checkout all spitbugs
                for (int i = 0; i < mCurrentSpitBugs.Length; i++)
                {
                    if (mCurrentSpitBugs[i] != null)
                    {
                        mCurrentSpitBugs[i].SetNest(null);
                    }
                }
            }
        }
        public override THAllegiance GetAllegiance()
        {
            // An address-glitched nest reports allegiance to everyone; otherwise the base
            // allegiance applies.
            if ((GetGlitchTypes() & THGlitchType.ADDRESS) == THGlitchType.ADDRESS)
                return THAllegiance.ALL;
            return base.GetAllegiance();
        }
        public override void BeginDeath()
        {
            // Unattach any spitbugs
            for (int i = 0; i < mCurrentSpitBugs.Length; i++)
            {
                if (mCurrentSpitBugs[i] != null)
                {
                    mCurrentSpitBugs[i].SetNest(null);
                }
            }
            // Detaching every bug before this array is dropped means no bug still points here to
            // reach OnSpitBugDeath. UpdateInternal skips its work while dying, so it never reads
            // the null array.
            mCurrentSpitBugs = null;
            mSprite.SetLockToBeat(false);

            // play spitbug death sound
            GetAdditionalSound("Roar1").Play();

            // create item drop(s)
            CreateItemDrop();

            mIsDying = true;
            mSprite.PlayAnimation("SpitBugNestDeath", true);
            if (! String.IsNullOrEmpty(mCreatureData.mDeathShatter))
            {
                THSpriteShatterData shatter = THGame.GetGameplay().GetEffectsManager().GetSpriteShatterData(mCreatureData.mDeathShatter);
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                // The shatter effect is applied once per iteration requested by the shatter data.
                for (int i = 0; i < shatter.GetNumIterations(); i++)
                {
                    THSpriteShatter.DoSpriteShatter(particleManager, shatter, mSprite, THGame.GetGameplay().GetCreatureEffect(), Vector2.Zero);
                }
            }
        }
        public override void Die()
        {
        }

        public bool SpawnSpitBug(int index)
        {
            if (mSpitBugsSpawned > TOTAL_SPITBUGS)
                return false;

            // The next reservoir bug is placed on the chosen attachment point, added to the room
            // and stored in that slot. Its reservoir entry is cleared, so each prebuilt bug is
            // released once.
            Vector2 position = mSprite.GetAttachmentPoint(index);
            THSpitBug spawnedBug = mSpitBugReservoir[mSpitBugsSpawned];
            spawnedBug.SetPosition(position);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(spawnedBug);
            mCurrentSpitBugs[index] = spawnedBug;
            mCurrentSpitBugCount ++;
            mSpitBugReservoir[mSpitBugsSpawned] = null;
            mSpitBugsSpawned++;
            // Linking the nest last means the bug begins drifting away from the nest on its next
            // update.
            spawnedBug.SetNest(this);

            // play spitbug spawn sound
            GetAdditionalSound("Roar2").Play();
            
            return true;
        }
        public bool SpawnHealthDrop()
        {
            // The post-increment counts every call, so there are at most 50 bursts; later calls do
            // nothing but still return true.
            if (mGlitchHealthDrops++ < TOTAL_GLITCH_HEALTHDROPS)
            {

                int index = mRandom.Next(0, mSprite.GetNumAttachmentPoints());
                Vector2 position = mSprite.GetAttachmentPoint(index);
                // The target lies 8 units beyond a random attachment point, on the line from the
                // nest's position through that point, so drops fly outward.
                Vector2 direction = position - mPosition;
                direction.Normalize();
                Vector2 target = position + direction * HEALTHDROP_DISTANCE;

                // generate healthdrops within distance
                THItemData data = THGame.mGame.GetItemFactory().GetItemData("HealthDrop1");
                // Integer division sets the burst size from the item's value: a value of 8 gives
                // 32 / 8 = 4 drops, and any remainder is dropped.
                int numDrops = HP_PER_GLICH_HEALTHDROP / (int)data.mValue;
                for (int i = 0; i < numDrops; i++)
                {
                    // compute random direction away from nest
                    Vector2 delta = new Vector2(mRandom.Next(-HEALTHDROP_RADIUS, HEALTHDROP_RADIUS), mRandom.Next(-HEALTHDROP_RADIUS, HEALTHDROP_RADIUS));
                    // Each offset component is an integer from -8 to 7, so every drop gets a
                    // slightly different heading. Each drop starts at the attachment point with a
                    // velocity of length SPAWN_SPEED.
                    Vector2 newTarget = target + delta;
                    Vector2 item_dir = newTarget - position;
                    item_dir.Normalize();
                    item_dir *= SPAWN_SPEED;

                    // create health drop item
                    THConsumableItem drop = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop1", position);
                    drop.SetSpawnVelocity(item_dir);
                    THGame.GetGameplay().GetCurrentRoom().AddConsumable(drop);
                }

                // play sound
                GetAdditionalSound("Roar2").Play();
            }

            return true;
        }
        internal void OnSpitBugDeath(THSpitBug spitbug)
        {
            for (int i=0; i<mCurrentSpitBugs.Length; i++)
            {
                if (mCurrentSpitBugs[i] == spitbug)
                {
                    mCurrentSpitBugs[i] = null;
                    mCurrentSpitBugCount --;
                    return;
                }
            }
            // A report from a bug that holds no slot here is treated as an error.
            throw new Exception("Spitbug notified Nest of death, but Nest doesn't contain spitbug!");
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && ! mIsDying && !mPaused)
            {
                if (! IsGlitched(THGlitchType.ADDRESS))
                {
                    // Nothing spawns while all slots are full or the reservoir is used up. The
                    // countdown is frozen meanwhile, so after a death the next bug appears once
                    // the remaining countdown runs out.
                    if (mCurrentSpitBugCount < mCurrentSpitBugs.Length && mSpitBugsSpawned < TOTAL_SPITBUGS)
                    {
                        // compute if next spitbug should spawn
                        mElapsedFrames -= elapsedFrames;
                        if (mElapsedFrames <= 0.0f)
                        {
                            // look for open spiral
                            for (int i = 0; i < mCurrentSpitBugs.Length; i++)
                            {
                                if (mCurrentSpitBugs[i] == null)
                                {
                                    SpawnSpitBug(i);
                                    break;
                                }
                            }

                            // reset interval
                            mElapsedFrames = SPAWN_INTERVAL;
                        }
                    }
                }
                else
                {
                    // While address-glitched, the same countdown paces health bursts instead of
                    // bugs, one burst per SPAWN_INTERVAL frames.
                    mElapsedFrames -= elapsedFrames;
                    if (mElapsedFrames <= 0.0f)
                    {
                        // spawn healthdrops on nest, in random directions
                        SpawnHealthDrop();

                        // reset interval
                        mElapsedFrames = SPAWN_INTERVAL;
                    }
                }
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
