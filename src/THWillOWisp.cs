/*
 * Runs a small floating creature that drifts and bounces until the target opponent is near, then
 * homes in, latches on and drains it with periodic leech damage; after enough draining it matures
 * and dies, releasing three children. Physics and distance checks use mGeneralPosition, and
 * mPosition is that point plus a wave offset from ComputeWaveMotion phased by mBeatOffset.
 * UpdateInternal handles IDLE, ATTRACT and LEECH; the ADDRESS glitch forces the idle branch and
 * blocks aggro. Die spawns children through the creature factory and gives each a spawn cooldown
 * that delays aggro and applies drag. OnRoomExit breaks any latch.
 */
using System;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /**
     *  The Wisp creature.
     */
    [THFactoryAttribute(typeof(THWillOWisp))]
    internal class THWillOWisp : THCreature
    {
        // Types
        private enum THWillOWispState
        {
            IDLE,
            ATTRACT,
            LEECH,
        };

        // Members
        private THWillOWispState mState;

        /// <summary>
        /// Wave-free position used for collision, distance to the target and latching.
        /// </summary>
        private Vector2 mGeneralPosition;
        /// <summary>
        /// Accumulated time that drives the wave phase.
        /// </summary>
        private float mElapsedFrames;
        /// <summary>
        /// Per-instance wave phase offset, so wisps created at different creature counts sway out
        /// of step.
        /// </summary>
        private float mBeatOffset;
        /// <summary>
        /// Offset from the target's centre at latch time; it shrinks by 5% each update, so after 14
        /// updates it is about 0.49 of its starting size.
        /// </summary>
        private Vector2 mLeechOffset;
        /// <summary>
        /// Accumulates elapsed frames in LEECH; one drain is attempted per LEECH_PERIOD.
        /// </summary>
        private float mLeechFrames;
        /// <summary>
        /// Total successful drain damage; at 8 per drain, 19 successful drains (152 points) are
        /// needed to pass LEECH_TO_ADULT of 150.
        /// </summary>
        private int mLeechPoints;
        /// <summary>
        /// Set once on reaching LEECH_TO_ADULT; after that, each successful drain checks whether
        /// the mature animation has finished.
        /// </summary>
        private bool mMaturing;
        /// <summary>
        /// Set just before the maturity death so that Die spawns children.
        /// </summary>
        private bool mSpawnChildren;
        /// <summary>
        /// While positive, it blocks aggro and applies drag in the idle branch.
        /// </summary>
        private float mSpawnCooldown;

        private const float WAVE_PER_BEAT_X = 0.75f;     // Beats per second
        private const float WAVE_PER_BEAT_Y = 0.75f;     // Beats per second
        private const float WAVE_AMPLITUDE_X = 8.0f;     // Pixels
        private const float WAVE_AMPLITUDE_Y = 8.0f;     // Pixels
        private const float IDLE_SPEED = 0.5f;           // Pixels per frame
        private const float MAX_SPEED = 2f;              // Pixels per frame
        private const float CHILD_SPEED = 4f;            // Pixels per frame
        private const float ACCELERATION = 0.075f;       // Pixels per frame squared
        private const float AGGRO_RANGE = 128.0f;        // Pixels
        private const float LEECH_RADIUS = 7.0f;         // Pixels
        private const float LEECH_PERIOD = 5.0f;         // Ticks
        private const int LEECH_DAMAGE = 8;
        private const int LEECH_TO_ADULT = 150;
        private const int NUM_CHILDREN = 3;
        private const float SPAWN_COOLDOWN = 240.0f;
        /// <summary>
        /// Fraction of velocity removed per frame while the spawn cooldown is active.
        /// </summary>
        private const float SPAWN_DRAG = 0.05f;

        /// <summary>
        /// Cleared on room exit while latched and set again on the next aggro, controlling whether
        /// ATTRACT may latch.
        /// </summary>
        private bool mTryToLeech = true;

        // Methods
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("WillOWisp", new THCreatureCreationDelegate(Create));

        }

        public static THCreature Create(Microsoft.Xna.Framework.Content.ContentManager content,
                                        THMapObject mapObject, THCreatureData creatureData,
                                        Vector2 position, bool flipH, bool flipV)
        {
            return new THWillOWisp(content, creatureData, position);
        }

        public THWillOWisp(Microsoft.Xna.Framework.Content.ContentManager content,
                                 THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("WillOWispChild", true);
            mGeneralPosition = position;
            // A quarter beat per creature spawned so far; for example, a count of 4 gives a 1.0
            // offset.
            mBeatOffset = THCreature.mCreaturesSpawned * 0.25f;
            // mElapsedFrames is still 0 here, so this is the wave offset at the start of the
            // phase.
            Vector2 waveOffset = ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
            mPosition = position + waveOffset;
            mSprite.SetPosition(position);

            mState = THWillOWispState.IDLE;
            // Next(0, 4) yields 0 to 3, choosing one of four diagonal drift directions at 0.5
            // pixels per frame on each axis.
            switch (mRandom.Next(0, 4))
            {
                case 0:
                    mVelocity = new Vector2(IDLE_SPEED, IDLE_SPEED);
                    break;

                case 1:
                    mVelocity = new Vector2(IDLE_SPEED, -IDLE_SPEED);
                    break;

                case 2:
                    mVelocity = new Vector2(-IDLE_SPEED, IDLE_SPEED);
                    break;

                case 3:
                    mVelocity = new Vector2(-IDLE_SPEED, -IDLE_SPEED);
                    break;
            }

            mFacing = THFacingDirs.Left;
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        /// <summary>
        /// Called on each child by Die so new wisps do not aggro at once.
        /// </summary>
        internal void SetSpawnCoolDown(float coolDown)
        {
            mSpawnCooldown = coolDown;
        }

        public override void Die()
        {
            // Passes the inverse of mSpawnChildren to the base overload.
            base.Die(!mSpawnChildren);

            if (mSpawnChildren)
            {
                // Spawn 3 more Wills at 2PI/3 (equidistant) from the central axis this one.
                float deltaAngle = (float)Math.PI * 2.0f / 3.0f;
                // A random rotation of the three evenly spaced directions; an offset of 0.5
                // radians gives angles of 0.5, about 2.59 and about 4.69.
                float offsetAngle = mRandom.NextFloat(0.0f, deltaAngle);
                for (int angleNum = 0; angleNum < NUM_CHILDREN; angleNum++)
                {
                    Vector2 vel = THUtil.GetVectorFromAngle((deltaAngle * angleNum) + offsetAngle);
                    vel *= CHILD_SPEED;
                    // Each child is created by the factory with no map object at this wisp's waved
                    // position; SetVelocity below replaces the random drift its constructor picks.
                    THWillOWisp o = (THGame.GetGameplay().GetCreatureFactory().Create(
                        THGame.GetGameplay().GetCurrentRoom().GetAreaMap().mContent, null, "WillOWisp", mPosition,
                        false, false) as THWillOWisp);
                    THGame.GetGameplay().GetCurrentRoom().AddCreature(o);
                    o.SetSpawnCoolDown(SPAWN_COOLDOWN);
                    o.SetVelocity(vel);
                }
            }
        }

        public override void OnRoomExit(THRoom room)
        {
            // Leaving the room while latched returns the wisp to IDLE, and clearing mTryToLeech
            // stops ATTRACT from relatching until the next aggro sets it again.
            if(mState == THWillOWispState.LEECH)
            {
                mState = THWillOWispState.IDLE;
                mTryToLeech = false;
            }
            base.OnRoomExit(room);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                mElapsedFrames += elapsedFrames;
                THCharacter target = GetTargetOpponent();
                // Measured from the wave-free position.
                Vector2 collisionDelta = target.GetPosition() - mGeneralPosition;
                
                Vector2 waveOffset = ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);

                // The ADDRESS glitch routes any state into this branch without changing mState, so
                // the former state resumes once the glitch is gone.
                if (mState == THWillOWispState.IDLE || (mGlitchTypes & THGlitchType.ADDRESS) != 0)
                {
                    mSpawnCooldown = Math.Max(0.0f, mSpawnCooldown - elapsedFrames);
                    // Aggro requires the spawn cooldown to be over, the target within 128 pixels
                    // and no ADDRESS glitch; the wisp does not move on the frame it aggroes.
                    if (mSpawnCooldown <= 0 &&
                        collisionDelta.Length() < AGGRO_RANGE && (mGlitchTypes & THGlitchType.ADDRESS) == 0 )
                    {
                        mState = THWillOWispState.ATTRACT;
                        mTryToLeech = true;
                    }
                    else
                    {
                        THCollisionResults results;
                        bool solidCollision = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                            mGeneralPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out results);

                        mGeneralPosition = results.mNewPosition;
                        

                        // Reflects each axis on a hit from that side; the else-if chains mean each
                        // axis is reversed at most once per update.
                        if (solidCollision)
                        {
                            if ((results.mCollisionDirs & THCollisionDirs.Right) != 0)
                            {
                                mVelocity.X = -mVelocity.X;
                            }
                            else if ((results.mCollisionDirs & THCollisionDirs.Left) != 0)
                            {
                                mVelocity.X = -mVelocity.X;
                            }

                            if ((results.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                mVelocity.Y = -mVelocity.Y;
                            }
                            else if ((results.mCollisionDirs & THCollisionDirs.Top) != 0)
                            {
                                mVelocity.Y = -mVelocity.Y;
                            }
                        }
                        else
                        {
                            // Without a collision, the velocity reported by the physics step is
                            // used.
                            mVelocity = results.mNewVelocity;
                        }
                        if(mSpawnCooldown > 0.0f)
                        {
                            // drag slows the little guy down as he flies away
                            mVelocity -= mVelocity * SPAWN_DRAG * elapsedFrames;
                            // Keep the velocity at a minimum
                            if (Math.Abs(mVelocity.X) < IDLE_SPEED)
                            {
                                mVelocity.X = Math.Sign(mVelocity.X) * IDLE_SPEED;
                            }
                            if (Math.Abs(mVelocity.Y) < IDLE_SPEED)
                            {
                                mVelocity.Y = Math.Sign(mVelocity.Y) * IDLE_SPEED;
                            }
                        }
                    }
                }
                else if (mState == THWillOWispState.ATTRACT)
                {
                    if (collisionDelta != Vector2.Zero)
                    {
                        // Steers straight toward the target, with no repel band, using the same
                        // speed limit as the idle-to-chase logic: at most max(2, current speed).
                        Vector2 toward = collisionDelta;
                        toward.Normalize();

                        float limitSpeed = 0.0f;
                        if (mVelocity != Vector2.Zero)
                        {
                            limitSpeed = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                        }
                        else
                        {
                            limitSpeed = MAX_SPEED;
                        }
                        // Adds 0.075 pixels per frame for each elapsed frame in the target's
                        // direction.
                        Vector2 deltaVelocity = toward * ACCELERATION * elapsedFrames;
                        mVelocity += deltaVelocity;
                        float speed = MathHelper.Min(limitSpeed, mVelocity.Length());
                        if (speed != 0.0f)
                        {
                            Vector2 normalizedVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = normalizedVelocity * speed;
                        }
                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                    }

                    // Apply velocity, and check to ensure that the enemy doesn't collide with solid matter.
                    THCollisionResults results;
                    if (THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                            mGeneralPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out results))
                    {
                        // Set the resulting direction vector
                        if ((results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                        {
                            // Bounce in the X direction.
                            float magnitude = mVelocity.Length();
                            mVelocity.X = 0;
                            mVelocity.Y = Math.Sign(mVelocity.Y) * magnitude;
                        }
                        else if ((results.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                        {
                            // Bounce in the Y direction.
                            float magnitude = mVelocity.Length();
                            mVelocity.Y = 0;
                            mVelocity.X = Math.Sign(mVelocity.X) * magnitude;
                        }
                    }

                    // The out parameter is always filled, so the wave-free position always follows
                    // the physics result.
                    mGeneralPosition = results.mNewPosition;

                    if (mTryToLeech)
                    {
                        // Check for collision
                        float minOverlapArea = 0;
                        THCollisionResults leechCollisionResults = new THCollisionResults();
                        THCollidable temp = mSprite.GetLocalCollisionBounds();
                        temp.mCenter = mGeneralPosition;
                        if (target.GetWorldCollisionBounds().ComputeDeepestCollision(temp, ref minOverlapArea, ref leechCollisionResults))
                        {
                            mState = THWillOWispState.LEECH;
                            // Records where on the target the latch happened, relative to the
                            // target's centre.
                            mLeechOffset = mGeneralPosition - target.GetWorldCollisionBounds().mCenter;
                        }
                    }
                }
                else if (mState == THWillOWispState.LEECH)
                {
                    //anchor to the target, continue wave motion relative to that.
                    mGeneralPosition = target.GetWorldCollisionBounds().mCenter + mLeechOffset;
                    mLeechOffset *= 0.95f;
                    mLeechFrames += elapsedFrames;

                    if (mLeechFrames >= LEECH_PERIOD)
                    {
                        // Subtracting rather than resetting carries leftover frames into the next
                        // period.
                        mLeechFrames -= LEECH_PERIOD;

                        // Attempt to damage/leech target.
                        if (THGame.GetGameplay().GetHero().LeechDamage(LEECH_DAMAGE) != THDamageResult.NONE)
                        {
                            // worked
                            GetAdditionalSound("Leech").Play();
                            mLeechPoints += LEECH_DAMAGE;
                            if (!mMaturing)
                            {
                                if (mLeechPoints >= LEECH_TO_ADULT)
                                {
                                    mMaturing = true;
                                    mSprite.PlayAnimation("WillOWispMature", true);
                                }
                            }
                            else
                            {
                                // Death waits for the mature animation to finish and is only
                                // checked on a successful drain.
                                if (mSprite.IsFinished())
                                {
                                    mSpawnChildren = true;
                                    Die();
                                }
                            }
                        }
                    }
                }
                // Applies the wave to the wave-free position in every state.
                mPosition = mGeneralPosition + waveOffset;
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
