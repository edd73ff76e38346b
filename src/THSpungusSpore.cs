/*
 * Runs one floating spore creature. After a random idle delay it rises at a fixed upward speed and
 * wobbles sideways at random, and it dies when it touches tiles (once clear of its start), touches
 * the hero, or leaves the room. A spawner links itself through SetSpawner and then calls
 * OnInitialSpawn or OnSubsequentSpawn to set the delay and animation. On death the spore tells
 * that spawner, so the spawner can make a replacement. It also releases any heroes standing on it.
 * An ADDRESS glitch turns it into a tile-textured, invulnerable solid surface that the hero does
 * not destroy by touching.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THSpungusSpore))]
    class THSpungusSpore : THCreature
    {
        /// <summary>
        /// The spore only ever moves from IDLE to DRIFTING; nothing sets it back to IDLE.
        /// </summary>
        private enum SporeState
        {
            IDLE = 0,
            DRIFTING,
        }

        private const float FIRST_SPAWN_TICKS = 600; //10 seconds
        private const float SUBSEQUENT_SPAWN_TICKS = 1200; //20 seconds
        private const float SMOOTH_FRAMES = 8f;
        private const float RANDOMIZE_TICKS = 2f;
        private const float SPEED = 0.5f;
        private const float SPAWN_DISTANCE = 32f;

        /// <summary>
        /// This is the anchor for the distance check that delays tile collision until the spore has
        /// moved away from where it was created.
        /// </summary>
        private Vector2 mSpawnPosition;
        private THSpungusSporeSpawner mSpawner;
        private SporeState mState;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpungusSpore",
                Create);
        }

        public static THCreature Create(
            ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position,
            bool flipH, bool flipV)
        {
            return new THSpungusSpore(content, creatureData, position);
        }

        /// <summary>
        /// mTicks is a countdown while IDLE and a counter that climbs toward RANDOMIZE_TICKS while
        /// DRIFTING. The default of 2 only decides the idle delay if neither spawn method is
        /// called.
        /// </summary>
        private float mTicks  = RANDOMIZE_TICKS;

        public THSpungusSpore(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mPosition = position;
            mSprite.SetPosition(position);
            // The upward velocity is only applied once DRIFTING begins. Later updates change X
            // only, so the vertical speed stays at -SPEED.
            mVelocity = new Vector2(0, -SPEED);
            mSpawnPosition = position;
        }

        internal void OnInitialSpawn()
        {
            mSprite.PlayAnimation("SpungusSporeIdle", true);
            // The delay is random within 0 to FIRST_SPAWN_TICKS, so spores created at the same
            // time start rising at different moments.
            mTicks = mRandom.NextFloat(0, FIRST_SPAWN_TICKS);
        }

        internal void OnSubsequentSpawn()
        {
            // The birth animation plays once, then the idle loop is queued behind it. The idle
            // delay is drawn from the longer 0 to SUBSEQUENT_SPAWN_TICKS range.
            mSprite.PlayAnimation("SpungusSporeBirth", true);
            mSprite.QueueAnimation("SpungusSporeIdle");
            mTicks = mRandom.NextFloat(0, SUBSEQUENT_SPAWN_TICKS);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            //@info hackhackhack oh god this is deliciously awful
            if (glitchType == THGlitchType.ADDRESS)
            {
                // The cast assumes mSprite is a THSprite. Drawing with the room's tile set texture
                // and setting SOLID_SURFACE lets the spore act as ground, which is what
                // mMountedHeroes tracks.
                THSprite s = (THSprite)mSprite;
                Texture2D tile_texture = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetTileSetTexture();
                s.SetTexture(tile_texture);
                mSprite.SetSpriteCollisionFlags(THSpriteCollisionFlags.INVULNERABLE | THSpriteCollisionFlags.SOLID_SURFACE);
            }
        }

        public override void Die()
        {
            // Telling the spawner clears its current spore, which restarts its respawn countdown.
            base.Die();
            if (mSpawner != null)
            {
                mSpawner.OnSpungusSporeDeath();
            }

            if (mMountedHeroes != null)
            {
                // Each mounted hero gets its ground creature cleared, so no hero is left standing
                // on a dead spore.
                foreach (var hero in mMountedHeroes)
                {
                    hero.SetGroundCreature(null);
                }
            }
        }

        internal void SetSpawner(THSpungusSporeSpawner spawner)
        {
            mSpawner = spawner;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                if (mState == SporeState.IDLE)
                {
                    // Any negative leftover carries into DRIFTING. For example, -1.5 means the
                    // first sideways change waits until the counter climbs back to 2.
                    mTicks -= elapsedFrames;
                    if (mTicks <= 0)
                    {
                        mState = SporeState.DRIFTING;
                    }
                }
                else
                {
                    // In DRIFTING the same counter accumulates. Each time it passes
                    // RANDOMIZE_TICKS the excess is kept and one new sideways target is picked.
                    mTicks += elapsedFrames;
                    if (mTicks >= RANDOMIZE_TICKS)
                    {
                        mTicks -= RANDOMIZE_TICKS;
                        float velocity_x = MathHelper.Lerp(-SPEED, SPEED, (float)mRandom.NextDouble());
                        // The new X velocity is an exponential blend: one eighth of the random
                        // target plus seven eighths of the old value. Starting from 0 with a
                        // target of 0.4 gives 0.05, so direction changes stay gradual.
                        mVelocity.X = (velocity_x / SMOOTH_FRAMES) + (mVelocity.X * (SMOOTH_FRAMES - 1) / SMOOTH_FRAMES);
                    }

                    mPosition += mVelocity * elapsedFrames;
                    mSprite.SetPosition(mPosition);

                    bool unspawn = false;

                    //Check to see if there's a wall we should die on
                    //@compare Similar to hero smushing
                    THCollisionResults results;
                    // Tile collision is only tested once the spore is more than 32 units from its
                    // spawn point, so tiles around the start point cannot unspawn it.
                    if ((mPosition - mSpawnPosition).Length() > SPAWN_DISTANCE)
                    {
                        THCollidable local_collidable = mSprite.GetLocalCollisionBounds();

                        // Mounted heroes' world bounds are shifted into the spore's local space
                        // and merged with its own bounds. A wall touching a rider therefore also
                        // unspawns the spore.
                        if (mMountedHeroes != null && mMountedHeroes.Count >= 1)
                        {
                            THCollidable world_collidable = mMountedHeroes[0].GetWorldCollisionBounds();
                            RectangleF rectf = world_collidable.CreateBoundingRect();
                            rectf.Location -= mPosition;
                            RectangleF united_rect = local_collidable.CreateBoundingRect();
                            united_rect = RectangleF.Union(rectf, united_rect);

                            for (int index = 1; index < mMountedHeroes.Count; index++)
                            {
                                THCollidable hero_collidable = mMountedHeroes[index].GetWorldCollisionBounds();
                                rectf = hero_collidable.CreateBoundingRect();
                                rectf.Location -= mPosition;
                                united_rect = RectangleF.Union(rectf, united_rect);
                            }

                            local_collidable.InitFromRectangle(united_rect);
                        }

                        // With zero velocity the call only tests overlap at the current position,
                        // and its result alone decides whether the spore unspawns.
                        unspawn = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                        mPosition, local_collidable.CreateBoundingRect(),
                        Vector2.Zero, elapsedFrames,
                        false, out results);
                    }

                    //@info hack hack hack (won't collide with player if address glitched, no "check address" glitch
                    if (!IsGlitched(THGlitchType.ADDRESS))
                    {
                        // Touching the hero unspawns the spore, unless it is ADDRESS-glitched and
                        // serving as a platform.
                        if (mSprite.GetWorldCollisionBounds().Intersects(THGame.GetGameplay().GetHero().GetWorldCollisionBounds()))
                        {
                            unspawn = true;
                        }
                        
                    }

                    // The position is truncated to int before testing it against the room's pixel
                    // bounds. Leaving the room counts as an unspawn.
                    if (!THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Contains((int)mPosition.X, (int)mPosition.Y))
                    {
                        unspawn = true;
                    }

                    if (unspawn)
                    {
                        Die();
                    }
                }

            }

            // The base update runs every frame, whether the spore is alive, paused or neither.
            base.UpdateInternal(elapsedFrames);
        }

    }

}
