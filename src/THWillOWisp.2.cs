/*
 * Runs a bobbing wisp creature with three phases. In IDLE it roams and bounces off tiles. In
 * ATTRACT it accelerates toward the target opponent. In LEECH it clings to the hero, draining
 * health every few frames until it has grown enough to mature. A mature wisp whose animation has
 * finished dies and spawns three children, which scatter at high speed and slow down before they
 * can aggro. Physics runs on mGeneralPosition, and the drawn position adds a wave offset each
 * frame.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THWillOWisp))]
    class THWillOWisp : THCreature
    {
        /// <summary>
        /// The order is IDLE, then ATTRACT, then LEECH. Leaving the room during LEECH resets to
        /// IDLE.
        /// </summary>
        private enum THWillOWispState
        {
            IDLE = 0,
            ATTRACT,
            LEECH,
        }

        private const float WAVE_PER_BEAT_X = 3f / 4;
        private const float WAVE_PER_BEAT_Y = 3f / 4;
        private const float WAVE_AMPLITUDE_X = 8;
        private const float WAVE_AMPLITUDE_Y = 8;
        private const float IDLE_SPEED = 0.5f;
        private const float MAX_SPEED = 2;
        /// <summary>
        /// Children launch at 4 units per frame, double the attract speed cap.
        /// </summary>
        private const float CHILD_SPEED = MAX_SPEED * 2;
        private const float ACCELERATION = 75f / 1000f;
        private const float AGGRO_RANGE = 128;

        private const float LEECH_RADIUS = 7f;
        private const float LEECH_PERIOD = 5f;
        private const int LEECH_DAMAGE = 8;
        /// <summary>
        /// At 8 points per successful leech, 19 leeches (152 points) are needed to start maturing.
        /// </summary>
        private const int LEECH_TO_ADULT = 150;

        private const int NUM_CHILDREN = 3;
        /// <summary>
        /// New children wait 240 frames before they can aggro, decaying toward IDLE_SPEED
        /// meanwhile.
        /// </summary>
        private const float SPAWN_COOLDOWN = 60 * 4f;
        private const float SPAWN_DRAG = 0.05f;

        private THWillOWispState mState;
        /// <summary>
        /// This is the physics and collision position. mPosition is this plus the wave offset.
        /// </summary>
        private Vector2 mGeneralPosition;
        private float mElapsedFrames;
        private float mBeatOffset;
        private Vector2 mLeechOffset;
        private float mLeechFrames;
        private int mLeechPoints;
        private bool mMaturing;
        private bool mSpawnChildren;
        private float mSpawnCooldown;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("WillOWisp",
                Create);
        }

        public static THCreature Create(
            ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position,
            bool flipH, bool flipV)
        {
            return new THWillOWisp(content, creatureData, position);
        }

        private bool mTryToLeech = true;

        public THWillOWisp(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("WillOWispChild");
            mGeneralPosition = position;
            // The wave phase is offset by a quarter per mCreaturesSpawned, so wisps differing in
            // that count bob out of step.
            mBeatOffset = mCreaturesSpawned * 0.25f;
            Vector2 waveOffset = ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X,
                            WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
            mPosition = position + waveOffset;
            mSprite.SetPosition(position);
            mState = THWillOWispState.IDLE;
            // The starting velocity is one of four diagonals, moving IDLE_SPEED on each axis.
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

        internal void SetSpawnCoolDown(float coolDown)
        {
            mSpawnCooldown = coolDown;
        }

        public override void Die()
        {
            // The flag is negated when passed to the base Die, so a wisp that splits passes false.
            base.Die(!mSpawnChildren);
            if (mSpawnChildren)
            {
                //Compute a random angle offset to spawn infants at
                float spawn_angle_interval = (float)(2 * System.Math.PI / NUM_CHILDREN);
                // The three children are spread 120 degrees apart, with the whole set rotated by a
                // random amount within one interval.
                float spawn_angle_offset = mRandom.NextFloat(0, spawn_angle_interval);

                for (int child_index = 0; child_index < NUM_CHILDREN; child_index++)
                {
                    //create and pass
                    float final_angle = spawn_angle_interval * child_index + spawn_angle_offset;
                    Vector2 velocity = THUtil.GetVectorFromAngle(final_angle);
                    velocity *= CHILD_SPEED;

                    THWillOWisp new_child = (THWillOWisp)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().mContent, null, "WillOWisp", mPosition, false, false);
                    THGame.GetGameplay().GetCurrentRoom().AddCreature(new_child);
                    // The cooldown is set before the velocity so the child begins in the
                    // drag-and-wait state.
                    new_child.SetSpawnCoolDown(SPAWN_COOLDOWN);

                    new_child.SetVelocity(velocity);
                }
            }
        }

        public override void OnRoomExit(THRoom room)
        {
            // Leaving the room during LEECH drops back to IDLE and turns off the leech check.
            if (mState == THWillOWispState.LEECH)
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
                THCharacter targetPlayer = GetTargetOpponent();
                Vector2 heroPosition = targetPlayer.GetPosition();
                Vector2 vectorFromHeroToEnemypos = heroPosition - mGeneralPosition;
                Vector2 waveOffset = ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X,
                                WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
                // ADDRESS glitch forces idle roaming whatever mState holds. The glitch check below
                // also blocks aggro.
                if (mState == THWillOWispState.IDLE || (mGlitchTypes & THGlitchType.ADDRESS) != 0)
                {
                    // The cooldown is clamped at 0 so it cannot run negative while the wisp idles.
                    mSpawnCooldown = Math.Max(mSpawnCooldown - elapsedFrames, 0);
                    if (mSpawnCooldown <= 0 && vectorFromHeroToEnemypos.Length() < AGGRO_RANGE
                        && (mGlitchTypes & THGlitchType.ADDRESS) == 0)
                    {
                        mState = THWillOWispState.ATTRACT;
                        mTryToLeech = true;
                    }
                    else
                    {
                        //Collide with tiles and stuff
                        bool collided = false;
                        THCollisionResults results;
                        collided = THRectanglePhysics.ComputeCollision(
                            THGame.GetGameplay().GetCurrentTileMap(),
                            mGeneralPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            mVelocity, elapsedFrames,
                            false, out results);

                        mGeneralPosition = results.mNewPosition;
                        if (collided)
                        {
                            // On a tile hit, each axis that struck a surface has its velocity
                            // reversed, giving a bounce.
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
                            // Without a hit, the velocity comes back from the physics result
                            // instead.
                            mVelocity = results.mNewVelocity;
                        }

                        if(mSpawnCooldown > 0)
                        {
                            // Velocity decays 5% per frame, but each axis is floored at IDLE_SPEED
                            // with its sign kept. A child at 4 on X slows to 0.5 and stays there.
                            // An axis that is exactly 0 stays 0.
                            mVelocity -= mVelocity * SPAWN_DRAG * elapsedFrames;
                            if(Math.Abs(mVelocity.X) < IDLE_SPEED)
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
                    if (vectorFromHeroToEnemypos != Vector2.Zero)
                    {
                        Vector2 normalizedVector = vectorFromHeroToEnemypos;
                        normalizedVector.Normalize();
                        float max_length;
                        if (mVelocity != Vector2.Zero)
                        {
                            max_length = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                        }
                        else
                        {
                            max_length = MAX_SPEED;
                        }
                        Vector2 appliedAcceleration = normalizedVector * ACCELERATION * elapsedFrames;
                        // Acceleration is always toward the target; unlike the distance band
                        // elsewhere, there is no repel zone.
                        mVelocity += appliedAcceleration;
                        // If speed is already above MAX_SPEED, that speed becomes the cap. A fast
                        // child that aggroes keeps its speed but cannot increase it.
                        float tempLength = MathHelper.Min(max_length, mVelocity.Length());
                        if (tempLength != 0)
                        {
                            Vector2 temporaryNormalizedVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = temporaryNormalizedVelocity * tempLength;
                        }
                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                    }

                    bool collided = false;
                    //Collide with tiles and stuff
                    THCollisionResults results;
                    collided = THRectanglePhysics.ComputeCollision(
                            THGame.GetGameplay().GetCurrentTileMap(),
                            mGeneralPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            mVelocity, elapsedFrames,
                            false, out results);
                    if (collided)
                    {
                        // Speed is kept and moved onto the free axis with that axis's sign. A zero
                        // component there stops the wisp.
                        if ((results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                        {
                            //LIKE HERO FRICTION, BUT GODDAMNED WORSE
                            var temp_length = mVelocity.Length();
                            mVelocity.X = 0;
                            mVelocity.Y = Math.Sign(mVelocity.Y) * temp_length;
                        }
                        else if ((results.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                        {    
                            //FRICTION BY THE LIGHT OF A THOUSAND SUNS
                            var temp_length = mVelocity.Length();
                            mVelocity.Y = 0;
                            mVelocity.X = Math.Sign(mVelocity.X) * temp_length;
                        }
                    }

                    mGeneralPosition = results.mNewPosition;

                    if(mTryToLeech)
                    {
                        float deepest_overlap = 0;
                        THCollisionResults results2 = new THCollisionResults();
                        THCollidable cc = mSprite.GetLocalCollisionBounds();
                        cc.mCenter = mGeneralPosition;
                        // Overlap is tested with the wisp's own bounds recentered on
                        // mGeneralPosition against the target's world bounds.
                        if(targetPlayer.GetWorldCollisionBounds().ComputeDeepestCollision(cc, ref deepest_overlap, ref results2))
                        { 
                            mState = THWillOWispState.LEECH;
                            // The offset from the target's center is stored so the wisp stays
                            // where it latched.
                            mLeechOffset = mGeneralPosition - targetPlayer.GetWorldCollisionBounds().mCenter;
                        }
                    }

                }
                else if (mState == THWillOWispState.LEECH)
                {
                    //this is defintiely not designed to support multiple players
                    mGeneralPosition = targetPlayer.GetWorldCollisionBounds().mCenter + mLeechOffset;;
                    // The offset shrinks by 5% each update, regardless of frame length, pulling
                    // the wisp toward the hero's center.
                    mLeechOffset *= (1f-0.05f);
                    mLeechFrames += elapsedFrames;

                    if (mLeechFrames >= LEECH_PERIOD)
                    {
                        // The leftover is kept, so one drain happens every 5 frames. Damage goes
                        // to the gameplay hero, not to targetPlayer.
                        mLeechFrames -= LEECH_PERIOD;
                        THDamageResult result = THGame.GetGameplay().GetHero().LeechDamage(LEECH_DAMAGE);
                        // Only damage that landed counts toward growth and plays the leech sound.
                        if (result != THDamageResult.NOT_DAMAGED)
                        {
                            GetAdditionalSound("Leech").Play();
                            mLeechPoints += LEECH_DAMAGE;
                            if (!mMaturing)
                            {
                                // Crossing 150 points starts the mature animation once; later
                                // leeches check whether it has finished.
                                if (mLeechPoints >= LEECH_TO_ADULT)
                                {
                                    mMaturing = true;
                                    mSprite.PlayAnimation("WillOWispMature");
                                }
                            }
                            else
                            {
                                // Splitting waits for both a successful leech and a finished
                                // mature animation.
                                if (mSprite.IsFinished())
                                {
                                    mSpawnChildren = true;
                                    //there is a distinct possibility this may call into GameObject code that isn't expecting it
                                    Die();
                                }
                            }
                        }
                    }

                }

                // The wave offset is added after the physics position is settled, so collisions
                // use the unwaved position.
                mPosition = mGeneralPosition + waveOffset;
            }
            base.UpdateInternal(elapsedFrames);
        }
    }

}
