/*
 * A floating creature that swims in a box around its spawn point and fires a three-way spread at a
 * hero above it. Each update applies weak gravity. In SWIMMING, or while address-glitched, it
 * counts down a direction timer that may call Stroke for an upward push, and a fire timer that
 * switches to FIRE when the hero is in an upward cone. In FIRE, Fire is called when the attack
 * animation reaches its firing frame. Movement is resolved against the room, and hits against
 * walls, floor or the box edges push it back by stroking, firing or reversing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    class THFungine : THCreature
    {
        /// <summary>
        /// Speeds are in pixels per frame. With GRAVITY at 0.0075, the upward 0.4 from a stroke
        /// decays to zero in about 53 frames.
        /// </summary>
        const float STROKE_SPEED = 0.4f;
        const float MAX_Y_VEL = 0.4f;
        const float MIN_Y_VEL = -0.4f;
        const float HORIZONTAL_SPEED = 0.125f;
        const float GRAVITY = 0.0075f;
        const float FIRING_RANGE = 128f;
        const int FIRE_FRAME = 4;
        const float FIRING_RATE = 60f;
        const int STROKE_FRAME = 0;
        /// <summary>
        /// Half-size of the patrol box around mStartingPosition: 48 up and down, 32 left and right.
        /// </summary>
        const float BOUNDS_EXTENTS_Y = 48f;
        const float BOUNDS_EXTENTS_X = 32f;
        const float STROKE_CHANCE = 0.5f;
        const float DIRECTION_CHANGE_INTERVAL = 45f;
        THFungineMovinDir mMovingDir = THFungineMovinDir.STRAIGHT;
        THFungineState mState;

        private float mDirChangeFrames = 0.0f;
        /// <summary>
        /// Starts at FIRING_RATE, so the first shot check waits 60 frames.
        /// </summary>
        private float mROFCounter = FIRING_RATE;
        private THWeapon mWeapon;
        private Vector2 mStartingPosition;

        /// <summary>
        /// Records the spawn point that the bounds checks measure from, and loads the projectile
        /// weapon by name once.
        /// </summary>
        public THFungine(
            ContentManager content,
             THCreatureData creatureData,
             Vector2 position) :
            base(content, creatureData, position)
        {
            mSprite.PlayAnimation("FungineIdle", true);
            mPosition = position;
            mStartingPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;
            mMovingDir = THFungineMovinDir.STRAIGHT;    
            mFacing = THFacingDirs.Right;

            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("FungineProj");
        }

        /// <summary>
        /// An address glitch forces SWIMMING. The update treats an address-glitched creature as
        /// swimming and skips the fire timer, so it keeps drifting and does not start firing while
        /// glitched.
        /// </summary>
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            if (glitchType == THGlitchType.ADDRESS)
            {
                mState = THFungineState.SWIMMING;
            }
        }

        /// <summary>
        /// Restarts the idle animation and kicks upward at full speed. It then picks one of the
        /// first three enum values at random (Next(0,3) yields 0, 1 or 2) to set a horizontal drift
        /// of -0.125, +0.125 or 0.
        /// </summary>
        internal void Stroke()
        {
            mSprite.PlayAnimation("FungineIdle", true);
            mSprite.RestartAnimation();
            mVelocity.Y = MIN_Y_VEL;
            mState = THFungineState.SWIMMING;
            mMovingDir = (THFungineMovinDir)mRandom.Next(0, 3);

            switch (mMovingDir)
            {
                case THFungineMovinDir.LEFT:
                    mVelocity.X = -HORIZONTAL_SPEED;
                    break;

                case THFungineMovinDir.RIGHT:
                    mVelocity.X = HORIZONTAL_SPEED;
                    break;

                case THFungineMovinDir.STRAIGHT:
                    mVelocity.X = 0.0f;
                    break;
            }
        }

        /// <summary>
        /// Fires three shots from "Muzzle0" at 225, 270 and 315 degrees, a 45-degree spread, and
        /// adds an upward kick. It resets the timers so the next shot check is 60 frames away and
        /// the next random stroke 45.
        /// </summary>
        internal void Fire()
        {
            mVelocity.Y = MIN_Y_VEL;

            mWeapon.Fire(
                this,
                "Muzzle0",
                mAllegiance,
                MathHelper.ToRadians(225));

            mWeapon.Fire(
                this,
                "Muzzle0",
                mAllegiance,
                MathHelper.ToRadians(270));

            mWeapon.Fire(
                this,
                "Muzzle0",
                mAllegiance,
                MathHelper.ToRadians(315));

            mSprite.QueueAnimation("FungineIdle", 2);
            mState = THFungineState.SWIMMING;
            mROFCounter = FIRING_RATE;
            mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // Gravity is added before the state logic, and velocity is clamped to ±0.4 in both
                // directions.
                mVelocity.Y += GRAVITY * elapsedFrames;
                mVelocity.Y = MathHelper.Clamp(mVelocity.Y, MIN_Y_VEL, MAX_Y_VEL);

                if (mState == THFungineState.SWIMMING || IsGlitched(THGlitchType.ADDRESS))
                {
                    // The timers freeze while the creature is stunned by damage.
                    if (mDamageStunFrames == 0.0f)
                    {
                        mDirChangeFrames -= elapsedFrames;

                        if (mDirChangeFrames <= 0.0f)
                        {
                            // Every 45 frames there is a 50% chance to stroke, but only while the
                            // creature is not more than 48 pixels above its spawn point, which
                            // caps how high it climbs.
                            if(mRandom.NextDouble() < STROKE_CHANCE && mPosition.Y > mStartingPosition.Y - BOUNDS_EXTENTS_Y)
                            {
                                Stroke();
                            }
                            

                            mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                        }

                        if (!IsGlitched(THGlitchType.ADDRESS))
                        {
                            mROFCounter -= elapsedFrames;

                            // Once the fire timer passes zero it is held at zero, so the aim test
                            // repeats every frame until it succeeds.
                            if (mROFCounter < 0.0f)
                            {
                                mROFCounter = 0.0f;

                                Vector2 heroPos =
                                    THGame.GetGameplay().GetHero().mPosition;

                                // The hero must be above (smaller Y) and within 60 degrees of
                                // straight up, where cosTheta is the dot product with (0,-1). For
                                // example, a hero 60 above and 30 to the side gives cos 60/√4500 ≈
                                // 0.89 and a squared distance of 4500 ≤ 16384 (128²), so the
                                // attack starts.
                                if (heroPos.Y < mPosition.Y)
                                {
                                    Vector2 toHero = Vector2.Normalize(heroPos - mPosition);
                                    Vector2 toAngle = new Vector2(0, -1);
                                    float cosTheta = Vector2.Dot(toHero, toAngle);

                                    if (cosTheta >= 0.5f)
                                    {
                                        float distance = (heroPos - mPosition).LengthSquared();

                                        if (distance <= (FIRING_RANGE * FIRING_RANGE))
                                        {
                                            mSprite.PlayAnimation("FungineAttack", true);
                                            mState = THFungineState.FIRE;
                                            mMovingDir = THFungineMovinDir.STRAIGHT;
                                            mVelocity.X = 0.0f;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (mState == THFungineState.FIRE)
                {
                    // Fires once, on the frame the animation enters FIRE_FRAME; comparing with the
                    // previous frame index stops it firing again while that frame stays on screen.
                    if (mSprite.GetFrameIndex() == FIRE_FRAME && mSprite.GetPreviousFrameIndex()
                        != FIRE_FRAME)
                    {
                        Fire();
                    }
                }

                THCollidable collidable = mSprite.GetLocalCollisionBounds();

                RectangleF collidableAABB, unionAABB;

                // With heroes riding it, the collision box grows to the union of its own local box
                // and each rider's world box, shifted into local space by subtracting mPosition.
                // This includes the riders in the room collision.
                if (mMountedHeroes != null && mMountedHeroes.Count >= 1)
                {
                    collidableAABB = mMountedHeroes[0].GetWorldCollisionBounds().CreateBoundingRect();
                    collidableAABB.Location -= mPosition;
                    unionAABB = collidable.CreateBoundingRect();
                    unionAABB = RectangleF.Union(collidableAABB, unionAABB);

                    for (int i = 1; i < mMountedHeroes.Count; ++i)
                    {
                        collidableAABB = mMountedHeroes[i].GetWorldCollisionBounds().CreateBoundingRect();
                        collidableAABB.Location -= mPosition;
                        unionAABB = RectangleF.Union(collidableAABB, unionAABB);
                    }

                    collidable.InitFromRectangle(unionAABB);
                }

                THCollisionResults collisionResults;
                bool collision = false;

                collision = THRectanglePhysics.ComputeCharacterVersusRoomCollision(
                    this,
                    THGame.GetGameplay().GetCurrentRoom(),
                    mPosition,
                    collidable,
                    mVelocity,
                    elapsedFrames,
                    false,
                    out collisionResults);

                mPosition = collisionResults.mNewPosition;
                mVelocity = collisionResults.mNewVelocity;

                // Only one response is made per hit, checked in order: side, top, bottom. A side
                // hit turns STRAIGHT to RIGHT and RIGHT to LEFT; LEFT keeps the velocity returned
                // by the collision.
                if (collision)
                {
                    if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                    {
                        if (mMovingDir == THFungineMovinDir.STRAIGHT)
                        {
                            mMovingDir = THFungineMovinDir.RIGHT;
                            mVelocity.X = HORIZONTAL_SPEED;
                        }
                        else if (mMovingDir == THFungineMovinDir.RIGHT)
                        {
                            mMovingDir = THFungineMovinDir.LEFT;
                            mVelocity.X = -HORIZONTAL_SPEED;
                        }
                    }
                    else if ((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0)
                    {
                        mVelocity.Y = 0f;
                    }
                    else if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                    {
                        // Floor contact acts as a push-off: a stroke while swimming, or an
                        // immediate shot while in FIRE.
                        if(mState == THFungineState.SWIMMING)
                        {
                            Stroke();
                            mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                        }
                        else if(mState == THFungineState.FIRE)
                        {
                            Fire();
                        }
                    }
                }
                else
                {
                    // These box checks run only on frames with no collision. More than 48 below
                    // the spawn point it pushes up the same way as on a floor hit. More than 32 to
                    // either side it turns back; for example, spawned at X 100, it heads right
                    // below 68 and left above 132.
                    if (mPosition.Y > mStartingPosition.Y + BOUNDS_EXTENTS_Y)
                    {
                        if (mState == THFungineState.SWIMMING)
                        {
                            Stroke();
                            mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                        }
                        else if (mState == THFungineState.FIRE)
                        {
                            Fire();
                        }
                    }

                    if (mPosition.X < mStartingPosition.X - BOUNDS_EXTENTS_X)
                    {
                        mMovingDir = THFungineMovinDir.RIGHT;
                        mVelocity.X = HORIZONTAL_SPEED;
                    }
                    else if (mPosition.X > mStartingPosition.X + BOUNDS_EXTENTS_X)
                    {
                        mMovingDir = THFungineMovinDir.LEFT;
                        mVelocity.X = -HORIZONTAL_SPEED;
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
