/*
 * Drives the leader of a swarm. It creates its children, circles in a wave around a center that
 * chases the hero horizontally, and fires when the hero is within 24 units horizontally. In idle
 * the center accelerates toward the hero's X within aggro range and is pulled back to the spawn
 * height. The wave point around the center is reached through tile-map collision, and the center
 * is then recomputed from where the body actually ended up. Children read the public center field
 * every update to keep their formation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
    class THSwarmilyParent : THCreature
    {
        private THSwarmilyParentState mState;
        /// <summary>
        /// Public because children read it each update. It equals the drawn position minus the
        /// current wave offset.
        /// </summary>
        public Vector2 mGeneralPosition;
        static private float RADIUS = 24.0f;
        static private float WAVE_PER_BEAT = 1.0f;
        static private float MAX_SPEED = 2.0f;
        static private float ACCELERATION = 0.025f;
        private float mCurrentSpeed;
        private float mStartY;
        private THWeapon mStinger;
        static private float FIRING_RATE = 180;
        static private float AGGRO_RANGE = 224.0f;
        static private float FIRING_RANGE = 24.0f;
        private float mROFCounter = FIRING_RATE;
        private float mTotalElapsedFrames;
        static private int NUM_CHILDREN = 10;
        static private int CHILD_SPREAD_X = 64;
        static private int CHILD_SPREAD_Y = 16;

        public THSwarmilyParent(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            // start as idle
            mSprite.PlayAnimation("SwarmilyParentIdle", true);

            // Position
            mPosition = position;
            mGeneralPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;

            // initial facing is left
            mFacing = THFacingDirs.Left;
            // Spawn height that the center is pulled back toward whenever it drifts vertically.
            mStartY = position.Y;
            mStinger = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SwarmilyProj");

            // Create children
            for (int i = 0; i < NUM_CHILDREN; i++)
            {
                // compute position
                Vector2 childPos = position + new Vector2(mRandom.Next(-CHILD_SPREAD_X, CHILD_SPREAD_X), mRandom.Next(-CHILD_SPREAD_Y, CHILD_SPREAD_Y));
                // Each child is placed at a random offset of -64 to 63 units horizontally and -16
                // to 15 vertically, then added to the room. Linking it afterwards lets SetParent
                // record that offset as its formation slot.
                THSwarmilyChild child = (THSwarmilyChild)THGame.GetGameplay().GetCreatureFactory().Create(content, null, "SwarmilyChild", childPos, false, false);
                THGame.GetGameplay().GetCurrentRoom().AddCreature(child);
                child.SetParent(this);
            }
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                if (mState == THSwarmilyParentState.IDLE)
                {
                    // track hero horizontal position
                    float xDist = Math.Abs(THGame.GetGameplay().GetHero().mPosition.X - mPosition.X);
                    // Within 224 units, X velocity ramps by ACCELERATION per frame toward the
                    // hero, capped at MAX_SPEED either way; from rest it takes 2 / 0.025 = 80
                    // frames to reach full speed. Outside that range, horizontal motion stops at
                    // once.
                    if (xDist < AGGRO_RANGE)
                    {
                        if (mGeneralPosition.X < THGame.GetGameplay().GetHero().mPosition.X)
                        {
                            mVelocity.X = MathHelper.Min(MAX_SPEED, mVelocity.X + ACCELERATION * elapsedFrames);
                        }
                        else if (mGeneralPosition.X > THGame.GetGameplay().GetHero().mPosition.X)
                        {
                            mVelocity.X = MathHelper.Max(-MAX_SPEED, mVelocity.X - ACCELERATION * elapsedFrames);
                        }
                        else
                        {
                           mVelocity.X = 0.0f;
                        }
                    }
                    else
                    {
                        mVelocity.X = 0.0f;
                    }

                    // track origional Y, if changed
                    if (mGeneralPosition.Y > mStartY)
                    {
                        // Vertical correction is not ramped: any offset from the start height
                        // applies the full MAX_SPEED back toward it.
                        mVelocity.Y = -MAX_SPEED;
                    }
                    else if (mGeneralPosition.Y < mStartY)
                    {
                        mVelocity.Y = MAX_SPEED;
                    }
                    else
                    {
                        mVelocity.Y = 0.0f;
                    }

                    // move in velocity direction
                    mGeneralPosition += mVelocity * elapsedFrames;

                    // try to fire in Y direction
                    mROFCounter -= elapsedFrames;
                    // After the delay expires, the counter stays at zero until the hero is within
                    // FIRING_RANGE. The xDist checked there was measured before this frame's move.
                    if (mROFCounter < 0.0f)
                    {
                        mROFCounter = 0.0f;
                        if (xDist <= FIRING_RANGE)
                        {
                            mSprite.PlayAnimation("SwarmilyParentFire", true);
                            mState = THSwarmilyParentState.FIRE;
                        }
                    }

                    // update collisions
                    mTotalElapsedFrames += elapsedFrames;
                    Vector2 offset = THGameObject.ComputeWaveMotion(mTotalElapsedFrames, 0.0f, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);
                    Vector2 target = mGeneralPosition + offset;


                    if (elapsedFrames > 0.0f)
                    {
                        // This is the velocity that would reach the wave point in exactly this
                        // frame. Dividing by elapsedFrames is why a zero-length frame skips
                        // physics and places the body directly.
                        Vector2 wVel = (target - mPosition) / elapsedFrames;
                        bool collided = false;
                        THCollisionResults cResults;
                        collided = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                                       mPosition,
                                                                       mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                                                                       wVel,
                                                                       elapsedFrames,
                                                                       false,
                                                                       out cResults);
                        mPosition = cResults.mNewPosition;
                        // Deriving the center from the resolved position stops the center from
                        // running on past a wall the body is blocked by. A side hit also clears X
                        // velocity, so acceleration restarts from rest.
                        mGeneralPosition = mPosition - offset;
                        if (collided)
                        {
                            if ((cResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                            {
                                mVelocity.X = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        mPosition = target;
                    }
                }
                else if (mState == THSwarmilyParentState.FIRE)
                {
                    // The projectile leaves at 90 degrees on the final key frame. The idle
                    // animation is then queued and the fire delay restarts at FIRING_RATE.
                    if (mSprite.GetFrameIndex() == mSprite.GetKeyFrameCount() - 1)
                    {
                        mStinger.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(90.0f));
                        mSprite.QueueAnimation("SwarmilyParentIdle", 0);
                        mROFCounter = FIRING_RATE;
                        mState = THSwarmilyParentState.IDLE;
                    }
                }
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
