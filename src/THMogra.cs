/*
 * A ground creature runs one of three states, idle, walk or fall, each update. Idle counts down 90
 * frames and then walks. Walk moves 0.5 per frame the way it faces for up to 180 frames, then
 * idles again, and a wall or drop ahead turns it round into idle. Idle and walk both switch to
 * fall when the point just under the feet is passable, and fall runs tile collision until it
 * lands, then idles. The constructor sets the facing and enters idle. The sprite flip is redone
 * from the facing at the start of every active update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Ground creature (Mogra and SmallMogra) that rests, then walks a stretch the way it faces,
    /// turning round at walls and ledges. With no floor under it, it falls until it lands. Its
    /// animations are named after its creature data: "MograIdle" and "MograWalk", or
    /// "SmallMograIdle" and "SmallMograWalk". A map object flipped horizontally starts it facing
    /// right.
    /// </summary>
    class THMogra : THCreature
    {
        /// <summary>
        /// Speed in world units per frame. A walk that is not interrupted covers 0.5 * 180 = 90
        /// units.
        /// </summary>
        const float WALK_SPEED = 0.5f;
        /// <summary>
        /// Both durations are in frames and are counted down by elapsedFrames.
        /// </summary>
        const float IDLE_FRAMES = 90.0f;
        const float WALK_FRAMES = 180.0f;
        /// <summary>
        /// The fall speed grows by 0.25 per frame and stops at 5, which it reaches after 20 frames.
        /// </summary>
        const float GRAVITY = 0.25f;
        const float MAX_FALL_SPEED = 5.0f;

        THMograState mState;
        /// <summary>
        /// Countdown for IDLE and WALK only; FALL ends on landing, not on a timer.
        /// </summary>
        float mStateFrames;
        /// <summary>
        /// Taken from the creature data's name, so the animation names follow that data.
        /// </summary>
        string mAnimationPrefix;

        public THMogra(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            mAnimationPrefix = creatureData.mName;

            if (mapObject != null && mapObject.mFlipH)
            {
                mFacing = THFacingDirs.Right;
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }

            mSprite.SetPosition(position);
            EnterIdle();
        }

        private void EnterIdle()
        {
            mState = THMograState.IDLE;
            mStateFrames = IDLE_FRAMES;
            mSprite.PlayAnimation(mAnimationPrefix + "Idle");
        }

        private void EnterWalk()
        {
            mState = THMograState.WALK;
            mStateFrames = WALK_FRAMES;
            mSprite.PlayAnimation(mAnimationPrefix + "Walk");
        }

        /// <summary>
        /// Velocity starts from zero, so a walk never carries sideways speed into the fall.
        /// </summary>
        private void EnterFall()
        {
            mState = THMograState.FALL;
            mVelocity = Vector2.Zero;
            mSprite.PlayAnimation(mAnimationPrefix + "Idle");
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Dead, paused or stunned skips movement entirely, but the base update below still
            // runs.
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                THTileMap tileMap = THGame.GetGameplay().GetCurrentTileMap();

                // The flip is set before the state runs, so a turn made later in this update shows
                // on the next one.
                if (mFacing == THFacingDirs.Right)
                    mSprite.SetFlip(SpriteEffects.None);
                else
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);

                // The position is at the feet, so a passable point just below it means the floor
                // is gone.
                if (mState != THMograState.FALL && tileMap.GetPointPassable(new Vector2(mPosition.X, mPosition.Y + 1.0f)))
                {
                    EnterFall();
                }

                switch (mState)
                {
                    case THMograState.IDLE:
                        {
                            // Leftover time below zero is dropped, because EnterWalk resets the
                            // countdown to the full 180.
                            mStateFrames -= elapsedFrames;
                            if (mStateFrames <= 0.0f)
                            {
                                EnterWalk();
                            }
                        }
                        break;

                    case THMograState.WALK:
                        {
                            // For example, facing left with elapsedFrames 2 gives a step of -1.0.
                            float step = WALK_SPEED * elapsedFrames;
                            if (mFacing == THFacingDirs.Left)
                                step = -step;

                            RectangleF bounds = GetWorldCollisionBounds().CreateBoundingRect();
                            // Probes one step past the leading side. For example, with bounds.Left
                            // 100 and a step of -0.5, the probe is at x 99.5.
                            float edge = (step > 0.0f ? bounds.Right : bounds.Left) + step;

                            // A wall just above the feet or a drop just below the leading edge
                            // turns it round, and it rests before walking back.
                            if (!tileMap.GetPointPassable(new Vector2(edge, mPosition.Y - 1.0f)) || tileMap.GetPointPassable(new Vector2(edge, mPosition.Y + 1.0f)))
                            {
                                // The break leaves the switch, so it does not move this frame and
                                // the walk countdown is not reduced.
                                mFacing = (mFacing == THFacingDirs.Right) ? THFacingDirs.Left : THFacingDirs.Right;
                                EnterIdle();
                                break;
                            }

                            // X moves without tile collision, so the two probes above are all that
                            // keep it out of walls.
                            mPosition.X += step;

                            mStateFrames -= elapsedFrames;
                            if (mStateFrames <= 0.0f)
                            {
                                EnterIdle();
                            }
                        }
                        break;

                    case THMograState.FALL:
                        {
                            mVelocity.X = 0.0f;
                            mVelocity.Y += GRAVITY * elapsedFrames;
                            if (mVelocity.Y > MAX_FALL_SPEED)
                                mVelocity.Y = MAX_FALL_SPEED;

                            THCollisionResults collisionResults;
                            // Local collision bounds are passed together with the position; the
                            // results replace both the position and the velocity.
                            THRectanglePhysics.ComputeCollision(tileMap, mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults);
                            mPosition = collisionResults.mNewPosition;
                            mVelocity = collisionResults.mNewVelocity;

                            // Once it has landed, the floor probe finds solid ground on the next
                            // update, so it does not fall again at once.
                            if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                            {
                                mVelocity = Vector2.Zero;
                                EnterIdle();
                            }
                        }
                        break;
                }
            }

            // Always called, whether or not the state machine ran.
            base.UpdateInternal(elapsedFrames);
        }
    }
}
