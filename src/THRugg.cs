/*
 * A ground creature that paces back and forth along a platform, charges in a roll when a target
 * comes within range, and leaps when the roll runs out of floor. It is a three-state machine
 * updated once per tick. WALK and ROLL move the position directly and probe two tile-map points at
 * the leading edge of the collision box. JUMP runs full tile collision with gravity until it lands
 * and then returns to WALK. A cooldown started on landing delays the next charge, and an ADDRESS
 * glitch removes its allegiance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THRugg : THCreature
    {
        private enum RuggState
        {
            WALK,
            ROLL,
            JUMP
        }

        /// <summary>
        /// Distance in pixels between this creature's position and its target opponent's position
        /// within which WALK starts a roll.
        /// </summary>
        private const float ATTACK_RANGE = 128.0f;
        private const float IDLE_SPEED = 0.5f;
        private const float ROLLING_SPEED = 3.0f;
        private const float JUMP_HEIGHT = 24.0f; // in pixels
        private const float JUMP_TIME = 12.0f; // in frames
        private const float MAX_FALL_SPEED = 5.0f; // in pixels/frame
        /// <summary>
        /// Frames spent walking after a landing before another charge can start.
        /// </summary>
        private const float COOLDOWN_TICKS = 60.0f;
        private const float ROLL_TICKS = 240.0f;

        /// <summary>
        /// Starts as WALK, the enum's first and default value. mCoolDownTicks starts at zero, so
        /// the first range check happens on the first walking update.
        /// </summary>
        RuggState mState;
        bool mRising;
        float mJumpVelocity;
        float mGravity;
        float mCoolDownTicks;
        float mRollTicks;

        /// <summary>
        /// Public and initialised to Left, but the constructor sets it to Right to match the
        /// starting +IDLE_SPEED velocity.
        /// </summary>
        public RuggMovingDirs mMovingDir = RuggMovingDirs.Left;

        public THRugg(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("RuggWalk");

            mMovingDir = RuggMovingDirs.Right;
            mVelocity.X = IDLE_SPEED;

            mSprite.SetPosition(position);

            // With these constants a jump rises exactly JUMP_HEIGHT in JUMP_TIME. Gravity is
            // 2·24/12² ≈ 0.333 px/frame², so −4 px/frame reaches zero after 4 / 0.333 = 12 frames
            // and covers 4·12/2 = 24 pixels. Changing either constant without changing −4 breaks
            // that match.
            mJumpVelocity = -4.0f; // -2 * Height / Time
            mGravity = (2.0f * JUMP_HEIGHT) / (JUMP_TIME * JUMP_TIME);
        }

        public override THAllegiance GetAllegiance()
        {
            // While ADDRESS-glitched it reports no allegiance instead of the base one.
            if (IsGlitched(THGlitchType.ADDRESS))
                return THAllegiance.NONE;

            return base.GetAllegiance();
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Nothing moves while the creature is dead, paused or stunned by damage, but the base
            // update below still runs.
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                if (mMovingDir == RuggMovingDirs.Left)
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                else
                    mSprite.SetFlip(SpriteEffects.None);

                // Only the distance test uses this target. The roll direction below is chosen from
                // the hero's position.
                THCharacter closestCharacter = GetTargetOpponent();

                switch (mState)
                {
                    case RuggState.WALK:
                        {
                            mPosition += mVelocity * elapsedFrames;
                            // The cooldown counts down while walking and is clamped at zero once
                            // expired, so the range check then runs every tick.
                            mCoolDownTicks -= elapsedFrames;
                            if (mCoolDownTicks <= 0.0f)
                            {
                                mCoolDownTicks = 0.0f;
                                Vector2 vectorToCharacter = closestCharacter.mPosition - mPosition;
                                if (vectorToCharacter.Length() <= ATTACK_RANGE)
                                {
                                    if (THGame.GetGameplay().GetHero().mPosition.X < mPosition.X)
                                    {
                                        mVelocity.X = -ROLLING_SPEED;
                                        mMovingDir = RuggMovingDirs.Left;
                                    }
                                    else
                                    {
                                        mVelocity.X = ROLLING_SPEED;
                                        mMovingDir = RuggMovingDirs.Right;
                                    }

                                    mSprite.PlayAnimation("RuggRoll");
                                    GetAdditionalSound("Roar1").Play();
                                    mState = RuggState.ROLL;
                                    // This break leaves the whole switch, so the edge check is
                                    // skipped for this tick.
                                    break;
                                }
                            }

                            THCollidable worldCollisionBounds = GetWorldCollisionBounds();
                            RectangleF boundingBox = worldCollisionBounds.CreateBoundingRect();

                            if (mMovingDir == RuggMovingDirs.Right)
                            {
                                // The walk continues only if the point one pixel above mPosition.Y
                                // at the box's right edge is passable and the point one pixel
                                // below is not, meaning nothing blocks the way and floor is still
                                // underfoot. Otherwise the creature turns back at walking speed.
                                // The Left branch makes the same test at the box's left edge.
                                if (THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y - 1.0f)) && !THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y + 1.0f)))
                                    break;

                                mVelocity.X = -IDLE_SPEED;
                                mMovingDir = RuggMovingDirs.Left;
                            }
                            else if (mMovingDir == RuggMovingDirs.Left)
                            {
                                if (THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y - 1.0f)) && !THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y + 1.0f)))
                                    break;

                                mVelocity.X = IDLE_SPEED;
                                mMovingDir = RuggMovingDirs.Right;
                            }
                        }
                        break;

                    case RuggState.ROLL:
                        {
                            // Rolling moves the position straight by velocity with no tile
                            // collision. The same two probes as in WALK, with the test inverted,
                            // detect a wall or a drop ahead.
                            mPosition += mVelocity * elapsedFrames;

                            THCollidable worldCollisionBounds = GetWorldCollisionBounds();
                            RectangleF boundingBox = worldCollisionBounds.CreateBoundingRect();

                            bool killRoll = false;
                            if (mMovingDir == RuggMovingDirs.Right)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y - 1.0f)) || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y + 1.0f)))
                                    killRoll = true;
                            }
                            else if (mMovingDir == RuggMovingDirs.Left)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y - 1.0f)) || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y + 1.0f)))
                                    killRoll = true;
                            }

                            if (!killRoll)
                                break;

                            // A blocked roll does not turn around. It becomes a jump in the same
                            // direction, starting upward at mJumpVelocity.
                            mVelocity.Y = mJumpVelocity;
                            GetAdditionalSound("Roar2").Play();
                            mState = RuggState.JUMP;
                            mRising = true;
                        }
                        break;

                    case RuggState.JUMP:
                        {
                            // On the first tick past the apex, the small positive velocity is cut
                            // to zero, so the descent starts from rest before gravity is added.
                            // mRising keeps this from happening more than once per jump.
                            if (mRising && mVelocity.Y > 0.0f)
                            {
                                mRising = false;
                                mVelocity.Y = 0.0f;
                            }

                            mVelocity.Y += mGravity * elapsedFrames;
                            // Falling speed is capped at 5 px/frame.
                            if (mVelocity.Y > MAX_FALL_SPEED)
                                mVelocity.Y = MAX_FALL_SPEED;


                            // Horizontal speed is reset to the rolling speed each tick, because
                            // the collision below may have zeroed it.
                            if (mMovingDir == RuggMovingDirs.Right)
                                mVelocity.X = ROLLING_SPEED;
                            else
                                mVelocity.X = -ROLLING_SPEED;

                            Vector2 oldPosition = mPosition;
                            Vector2 oldVelocity = mVelocity;

                            THCollisionResults collisionResults;
                            // Collision uses the saved velocity so the retry below can rerun it
                            // from the same inputs.
                            THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), oldVelocity, elapsedFrames, false, out collisionResults);
                            mPosition = collisionResults.mNewPosition;
                            mVelocity = collisionResults.mNewVelocity;

                            if ((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0 || (collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                // When a vertical hit also reports a side hit, the step is redone
                                // with no horizontal motion. The retry keeps the X from the first
                                // pass but restores the old Y.
                                if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                                {
                                    // we are stuck on some grass likely. Just remove horizontal component and move on
                                    oldVelocity.X = 0.0f;
                                    mPosition.Y = oldPosition.Y;

                                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), oldVelocity, elapsedFrames, false, out collisionResults);
                                    mPosition = collisionResults.mNewPosition;
                                    mVelocity = collisionResults.mNewVelocity;
                                }
                            }

                            // Landing on anything below ends the jump. WALK resumes in the same
                            // direction at walking speed, with a 60-frame cooldown before the next
                            // charge.
                            if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                GetAdditionalSound("Roar3").Play();
                                mSprite.PlayAnimation("RuggWalk");
                                mState = RuggState.WALK;
                                mCoolDownTicks = COOLDOWN_TICKS;
                                mVelocity.X = (mMovingDir == RuggMovingDirs.Right) ? IDLE_SPEED : -IDLE_SPEED;
                            }
                        }
                        break;
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
