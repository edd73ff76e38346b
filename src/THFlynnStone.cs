/*
 * A ground creature that patrols a ledge, revs up when the hero enters a window in front of it,
 * then charges until it hits a wall or runs off an edge and falls. UpdateInternal drives a state
 * machine over mState. IDLE counts down cooldown and idle timers and then turns into WALK. WALK
 * steps along and drops back to IDLE at walls, at drops or when the patrol ends. REV waits for its
 * animation and then enters CHARGE. CHARGE either crashes into a wall and returns to IDLE with a
 * cooldown, or leaves the ground and enters FALL, which resumes CHARGE on landing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    class THFlynnStone : THCreature
    {
        /// <summary>
        /// Starts in IDLE with mIdleFrames at zero, so unless the hero is in range the first idle
        /// tick turns it around and starts a walk. A map object with mFlipH set makes it face
        /// right; a null map object or no flip makes it face left.
        /// </summary>
        public THFlynnStone(
            ContentManager content,
            THCreatureData creatureData,
            Vector2 position,
            THMapObject mapObject)
            : base(content, creatureData, position)
        {

            mState = THFlynnStoneState.IDLE;

            mSprite.PlayAnimation("FlynnStoneIdle", true);

            if (mapObject != null && mapObject.mFlipH)
            {
                mFacing = THFacingDirs.Right;
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }

            mSprite.SetPosition(position);

            // The three sounds are looked up once by name from the creature's additional sounds.
            mChargeSound = GetAdditionalSound("Charge");
            mLandSound = GetAdditionalSound("Land");
            mRevSound = GetAdditionalSound("Rev");

        }

        /// <summary>
        /// Runs the base damage handling first and reacts only when the result is WOUNDED. In IDLE
        /// or WALK it turns toward the hero by comparing collision-box centres and then revs; in
        /// REV, CHARGE or FALL its course is unchanged. A hero exactly level on X (distance.X of 0)
        /// makes it face left.
        /// </summary>
        public override THDamageResult TakeDamage(
            THWeapon weapon,
            THCharacter attacker,
            ref THCollisionResults collisionResults)
        {
            THDamageResult damageResult = base.TakeDamage(weapon, attacker, ref collisionResults);

            if (damageResult == THDamageResult.WOUNDED)
            {
                if ((mState == THFlynnStoneState.IDLE) ||
                    (mState == THFlynnStoneState.WALK))
                {
                    Vector2 distance =
                        THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() -
                        GetWorldCollisionBounds().GetCenter();

                    if (distance.X > 0)
                    {
                        mFacing = THFacingDirs.Right;
                    }
                    else
                    {
                        mFacing = THFacingDirs.Left;
                    }

                    EnterRev();
                }
            }

            return damageResult;
        }

        /// <summary>
        /// Resets the time stretch because CHARGE slows the animation to half speed; frames sets
        /// how long IDLE lasts before the next patrol.
        /// </summary>
        private void EnterIdle(float frames)
        {
            mSprite.PlayAnimation("FlynnStoneIdle", true);
            mSprite.SetTimeStretch(1.0F);
            mState = THFlynnStoneState.IDLE;
            mIdleFrames = frames;
        }

        /// <summary>
        /// Also sets the horizontal velocity to 6 in the facing direction. The REV case in
        /// UpdateInternal does not move the position, and CHARGE sets the same speed again on every
        /// frame.
        /// </summary>
        private void EnterRev()
        {
            mState = THFlynnStoneState.REV;
            mSprite.PlayAnimation("FlynnStoneRev", true);
            mSprite.SetTimeStretch(1.0f);
            mRevSound.Play();

            if (mFacing == THFacingDirs.Right)
            {
                mVelocity.X = +6f;
            }
            else 
            {
                mVelocity.X = -6f;
            }
        }

        /// <summary>
        /// Reuses the charge animation at normal speed and restarts the patrol timer at
        /// PATROL_TICKS (120 frames).
        /// </summary>
        private void EnterWalk()
        {
            mState = THFlynnStoneState.WALK;
            mPatrolFrames = PATROL_TICKS;
            mSprite.PlayAnimation("FlynnStoneCharge", true);
            mSprite.SetTimeStretch(1.0f);
        }

        /// <summary>
        /// Plays the same animation as walking at half the time stretch; the speed itself is set
        /// per frame in the CHARGE case.
        /// </summary>
        private void EnterCharge()
        {
            mState = THFlynnStoneState.CHARGE;
            mSprite.PlayAnimation("FlynnStoneCharge", true);
            mSprite.SetTimeStretch(0.5f);
            mChargeSound.Play();
        }

        /// <summary>
        /// Changes only the state. The current animation and velocity carry over, and the FALL case
        /// adds gravity to mVelocity.Y from its current value.
        /// </summary>
        private void EnterFall()
        {
            mState = THFlynnStoneState.FALL;
        }

        /// <summary>
        /// enemyDistance is the hero's centre minus this creature's centre. X must be within 160
        /// either way, and Y between -32 and 96, with positive Y below because gravity adds to Y.
        /// The hero must also be on the side the creature faces. For example, facing right, (100,
        /// 50) starts a rev and (-100, 50) does not.
        /// </summary>
        private bool TryEnterRev(float elapsedFrames, Vector2 enemyDistance)
        {
            if (Math.Abs(enemyDistance.X) <= AGGRO_RANGE_X)
            {
                if (enemyDistance.Y >= AGGRO_RANGE_Y_NEG &&
                    enemyDistance.Y <= AGGRO_RANGE_Y_POS)
                {
                    if ((enemyDistance.X > 0 && mFacing == THFacingDirs.Right) ||
                        (enemyDistance.X < 0 && mFacing == THFacingDirs.Left))
                    {
                        EnterRev();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The state machine runs only while the creature is alive, not paused and not stunned by
        /// damage; base.UpdateInternal runs every frame regardless.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && (mDamageStunFrames == 0))
            {
                // The offset between collision-box centres is computed once per frame and shared
                // by the states that check aggro.
                Vector2 enemyDistance =
                    THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() -
                    GetWorldCollisionBounds().GetCenter();

                switch (mState)
                {
                    case THFlynnStoneState.IDLE:
                        {
                            // The cooldown is set only by a wall crash in CHARGE, and until it
                            // drains the hero cannot trigger another rev. Clamping at zero stops
                            // it from going further negative while the creature idles.
                            mCooldownFrames -= elapsedFrames;

                            if (mCooldownFrames <= 0.0F)
                            {
                                mCooldownFrames = 0.0F;

                                if (TryEnterRev(elapsedFrames, enemyDistance) == true)
                                {
                                    break;
                                }
                            }

                            // When the idle timer runs out the creature turns around and walks the
                            // other way, so patrols alternate direction. For example, after a
                            // crash 64 idle frames pass, then it flips from right to left and
                            // walks for up to 120 frames.
                            mIdleFrames -= elapsedFrames;

                            if (mIdleFrames <= 0.0F)
                            {
                                mIdleFrames = 0.0F;
                                mPatrolFrames = PATROL_TICKS;

                                if (mFacing == THFacingDirs.Right)
                                {
                                    mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    mFacing = THFacingDirs.Right;
                                }

                                EnterWalk();
                            }
                        } break;

                    case THFlynnStoneState.WALK:
                        {
                            // Aggro is checked before moving; if REV starts, this frame's walk is
                            // skipped.
                            if (!TryEnterRev(elapsedFrames, enemyDistance))
                            {
                                if (mFacing == THFacingDirs.Right)
                                {
                                    mVelocity.X = 2f;
                                }
                                else
                                {
                                    mVelocity.X = -2f;
                                }

                                // Tentative position at 2 pixels per frame; the sprite is placed
                                // there before the collision bounds below are read.
                                Vector2 position = mPosition + mVelocity * elapsedFrames;

                                mSprite.SetPosition(position);

                                THCollidable spriteCollidable = GetWorldCollisionBounds();
                                THCollidable spriteChildCollidable = spriteCollidable.GetChildCollision(0);
                                // Only the first child collision box is used for the edge probe.
                                RectangleF spriteChildCollidableAABB = spriteChildCollidable.CreateBoundingRect();

                                // The move is kept only if, at the leading edge plus one more
                                // step, the point one pixel above the feet is passable (no wall)
                                // and the point one pixel below is not (ground remains). If either
                                // test fails the creature goes to IDLE for IDLE_FRAMES and
                                // mPosition stays where it was.
                                bool bottomCheckFailed = false;

                                if (mFacing == THFacingDirs.Right)
                                {
                                    if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                        new Vector2(spriteChildCollidableAABB.Right + mVelocity.X, mPosition.Y - 1)) ||
                                        THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                        new Vector2(spriteChildCollidableAABB.Right + mVelocity.X, mPosition.Y + 1)))
                                    {
                                        bottomCheckFailed = true;
                                        EnterIdle(IDLE_FRAMES);
                                    }
                                }
                                else if (mFacing == THFacingDirs.Left)
                                {
                                    if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                        new Vector2(spriteChildCollidableAABB.Left + mVelocity.X, mPosition.Y - 1)) ||
                                        THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                        new Vector2(spriteChildCollidableAABB.Left + mVelocity.X, mPosition.Y + 1)))
                                    {
                                        bottomCheckFailed = true;
                                        EnterIdle(IDLE_FRAMES);
                                    }
                                }

                                if(!bottomCheckFailed)
                                {
                                    mPosition = position;
                                }

                                // The patrol timer also runs down on a blocked frame, and at zero
                                // the walk ends in IDLE. An unblocked patrol of 120 frames covers
                                // about 240 pixels.
                                mPatrolFrames -= elapsedFrames;

                                if (mPatrolFrames <= 0.0f)
                                {
                                    mPatrolFrames = 0.0f;
                                    EnterIdle(IDLE_FRAMES);
                                }
                            }
                        } break;

                    // Moves at 6 pixels per frame in the facing direction, then either crashes
                    // into a wall or snaps to terrain.
                    case THFlynnStoneState.CHARGE:
                        {
                            if (mFacing == THFacingDirs.Right)
                            {
                                mVelocity.X = +6f;
                            }
                            else
                            {
                                mVelocity.X = -6f;
                            }

                            Vector2 position = mPosition + mVelocity * elapsedFrames;
                            mSprite.SetPosition(position);

                            THCollidable spriteCollidable = mSprite.GetWorldCollisionBounds();
                            THCollidable spriteChildCollidable = spriteCollidable.GetChildCollision(0);
                            RectangleF spriteChildCollidableAABB = spriteChildCollidable.CreateBoundingRect();

                            bool edgeOrWallDetect = false;

                            // Unlike WALK, the wall probe sits at the box edge without adding
                            // velocity and checks only one pixel above the feet; drops are handled
                            // by ElevateToTerrain instead.
                            if (mFacing == THFacingDirs.Right)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteChildCollidableAABB.Right, mPosition.Y - 1)))
                                {
                                    // Debris spawns 16 pixels above the feet at the wall, and on
                                    // the left side its sprite is mirrored. A crash plays the land
                                    // sound, starts the 60-frame cooldown, idles for 64 frames and
                                    // does not advance the position.
                                    Vector2 debrisPosition = new Vector2(spriteChildCollidableAABB.Right, mPosition.Y - 16);
                                    THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("TrapClawDebris", debrisPosition, null, null, THAllegiance.NONE);
                                    edgeOrWallDetect = true;

                                    GetAdditionalSound("Land").Play();
                                    mCooldownFrames = COOLDOWN_TICKS;
                                    EnterIdle(IDLE_FRAMES);
                                }
                            }
                            else if (mFacing == THFacingDirs.Left)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteChildCollidableAABB.Left, mPosition.Y - 1)))
                                {
                                    Vector2 debrisPosition = new Vector2(spriteChildCollidableAABB.Left, mPosition.Y - 16);
                                    THSpriteExplosion explosion = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(
                                      "TrapClawDebris", debrisPosition, null, null, THAllegiance.NONE);

                                    explosion.mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                                    edgeOrWallDetect = true;

                                    GetAdditionalSound("Land").Play();
                                    mCooldownFrames = COOLDOWN_TICKS;
                                    EnterIdle(IDLE_FRAMES);
                                }
                            }

                            if (!edgeOrWallDetect)
                            {
                                // The local (position-relative) child box goes to
                                // ElevateToTerrain, which adjusts position by ref. A false result
                                // means there is no terrain to stand on, and the state becomes
                                // FALL. The adjusted position is committed either way.
                                THCollidable spriteLocalCollidable = mSprite.GetLocalCollisionBounds();
                                THCollidable spriteLocalChildCollidable = spriteLocalCollidable.GetChildCollision(0);
                                spriteChildCollidableAABB = spriteLocalChildCollidable.CreateBoundingRect();

                                int lowestDeltaY;

                                if (THRectanglePhysics.ElevateToTerrain(
                                    THGame.GetGameplay().GetCurrentRoom(), ref position, spriteChildCollidableAABB, true, true,
                                    out lowestDeltaY, null) == false)
                                {
                                    EnterFall();
                                }

                                mPosition = position;
                                mSprite.SetPosition(position);
                            }
                        } break;

                    case THFlynnStoneState.FALL:
                        {
                            // Gravity adds 0.5 per frame, capped at 5, so from rest the cap is
                            // reached after 10 frames.
                            mVelocity.Y += GRAVITY * elapsedFrames;

                            if (mVelocity.Y > MAX_FALL_SPEED)
                            {
                                mVelocity.Y = MAX_FALL_SPEED;
                            }

                            Vector2 oldPosition = mPosition;
                            Vector2 oldVelocity = mVelocity;

                            THCollidable localCollidable = mSprite.GetLocalCollisionBounds();
                            THCollidable localChildCollidable = localCollidable.GetChildCollision(0);
                            RectangleF localChildCollidableAABB = localChildCollidable.CreateBoundingRect();

                            // The fall is resolved against the tile map with the local child box,
                            // and the returned position and velocity replace the current ones.
                            THCollisionResults collisionResults = new THCollisionResults();

                            THRectanglePhysics.ComputeCollision(
                                THGame.GetGameplay().GetCurrentTileMap(),
                                mPosition,
                                localChildCollidableAABB,
                                mVelocity,
                                elapsedFrames,
                                false,
                                out collisionResults);

                            mPosition = collisionResults.mNewPosition;
                            mVelocity = collisionResults.mNewVelocity;

                            // If a vertical hit also touched a side, the step is redone with the
                            // horizontal speed zeroed. The redo keeps the X from the first pass
                            // and the Y from before it.
                            if (((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0) ||
                                ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0))
                            {
                                if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left |
                                    THCollisionDirs.Right)) != 0)
                                {
                                    oldVelocity.X = 0f;
                                    mPosition.Y = oldPosition.Y;

                                    THRectanglePhysics.ComputeCollision(
                                        THGame.GetGameplay().GetCurrentTileMap(),
                                        mPosition,
                                        mSprite.GetLocalCollisionBounds().GetChildCollision(0).CreateBoundingRect(),
                                        oldVelocity,
                                        elapsedFrames,
                                        false,
                                        out collisionResults);

                                    mPosition = collisionResults.mNewPosition;
                                    mVelocity = collisionResults.mNewVelocity;
                                }
                            }

                            // Landing goes straight back to CHARGE without EnterCharge, so the
                            // charge animation and sound are not restarted. The next CHARGE frame
                            // resets the X speed and snaps to terrain.
                            if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                GetAdditionalSound("Land").Play();
                                mState = THFlynnStoneState.CHARGE;
                            }
                        } break;

                    case THFlynnStoneState.REV:
                        {
                            // REV lasts exactly as long as the rev animation; IsFinished gates the
                            // switch to CHARGE.
                            if (mSprite.IsFinished())
                            {
                                EnterCharge();
                            }
                        } break;
                }

                // The sprite art faces left, so facing right mirrors it.
                if (mFacing == THFacingDirs.Right)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Aggro window in pixels for TryEnterRev. It is asymmetric in Y: 32 above the creature's
        /// centre and 96 below.
        /// </summary>
        const float AGGRO_RANGE_X = 160.0F;
        const float AGGRO_RANGE_Y_POS = 96.0F;
        const float AGGRO_RANGE_Y_NEG = -32.0F;
        const float WALK_SPEED = +2.0F;
        const float CHARGE_SPEED = +6.0F;
        /// <summary>
        /// Timers are in frames, the same unit as the elapsedFrames subtracted on each update.
        /// </summary>
        const float IDLE_FRAMES = 64.0F;
        const float PATROL_TICKS = 120.0F;
        const float GRAVITY = +0.5F;
        const float MAX_FALL_SPEED = 5.0F;
        const float AGGRO_SPEED_MULTIPLIER = 2.0F;
        const float COOLDOWN_TICKS = 60.0F;
        /// <summary>
        /// This initial value is replaced by IDLE in the constructor.
        /// </summary>
        THFlynnStoneState mState = THFlynnStoneState.WALK;

        /// <summary>
        /// Counts down; it is set to COOLDOWN_TICKS only by a wall crash.
        /// </summary>
        float mCooldownFrames = 0.0F;
        float mPatrolFrames = 0.0F;
        float mIdleFrames = 0.0F;

        /// <summary>
        /// Loaded in the constructor; the charge and rev sounds play from EnterCharge and EnterRev.
        /// </summary>
        THSoundEffect mChargeSound;
        THSoundEffect mLandSound;
        THSoundEffect mRevSound;
    }
}
