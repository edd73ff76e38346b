/*
 * Pendulum swing on the grapple. mSwingLerp runs from 0 to 1 across the arc at 1/42 per frame and
 * bounces at each end. Each step eases it with ComputeSwingPower and snaps it to one of seven
 * animation frames, whose angle places the sprite. The same eased value, left unsnapped, traces
 * where the feet would travel, and that feet path is tested against the room using bounds that
 * shrink under the latch tile. Init sizes the rope with ComputeSwingRadius and pre-simulates up to
 * seven frames to step out of an initial collision. Cleanup and ExitSwing are static, so the
 * reel-in state shares them.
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
    class THTraceGrappleSwingState : THTraceState
    {
        public THTraceGrappleSwingState()
        {

        }

        public override bool CanFire()
        {
            return false;
        }

        /// <summary>
        /// Most one-frame steps Init takes to move out of a collision before it gives up and falls.
        /// </summary>
        const int mMaxPreSimulationFrames = 7;
        Vector2 mLatchPosition;
        /// <summary>
        /// mRadius places the snapped sprite. mReelInRadius is the length that mRadius moves toward
        /// and also sets the unsnapped feet path. mMaxRadius caps lengthening with Down.
        /// </summary>
        float mRadius;
        float mReelInRadius;
        float mMaxRadius;
        THFacingDirs mSwingDir;
        /// <summary>
        /// The snapped angles bound where the sprite is placed; the unsnapped angles bound the
        /// continuous feet path and are steepened in Init.
        /// </summary>
        float mSnappedMaxAngle;
        float mSnappedMinAngle;
        float mUnsnappedMinAngle;
        float mUnsnappedMaxAngle;
        /// <summary>
        /// Position along the arc: 0 at the min-angle end, 1 at the max-angle end.
        /// </summary>
        float mSwingLerp;
        float mMuzzleToFeetDistance;
        /// <summary>
        /// Unsnapped feet position from the last accepted step; the next step's feet velocity is
        /// measured from it.
        /// </summary>
        Vector2 mLastFeetpos;

        bool mRetractToMinLength = false;

        int mLatchTileIndex;
        RectangleF mLatchTileBounds;

        const float SWING_POW = 1.33f;
        const float SWING_FRAMES = 42f;
        /// <summary>
        /// One full traverse of the arc, from 0 to 1, takes 42 frames.
        /// </summary>
        const float PERCENT_PER_FRAME = 1f / SWING_FRAMES;
        const int ANIMATION_FRAMES = 7;
        /// <summary>
        /// The animation frame taken as hanging straight; its attachment height gives the
        /// muzzle-to-feet distance.
        /// </summary>
        const int MID_SWING_FRAME = 3;
        const float REEL_SPEED = 2.0f;

        const float UNSNAPPED_X_OFFSET = 2.0f;
        const float UNSNAPPED_Y_OFFSET = 8.0f;

        public override THCharacterState Init(THCharacter character)
        {
            mGrounded = false;
            mGrappling = true;

            return Init(character, false);
        }

        /// <summary>
        /// Produces the latch position and the current, target and maximum rope lengths, or returns
        /// false when the character can't hang from the latch. The reel-in state uses it too.
        /// </summary>
        public static bool ComputeSwingRadius(THTrace trace, out Vector2 latchPosition, out float muzzleToFeetDistance, out float currentRadius, out float targetRadius, out float maxRadius, out Vector2 muzzlePos)
        {
            THSprite sprite = (THSprite)trace.GetSprite();

            latchPosition = trace.mGrapple.GetLatchPosition();

            muzzlePos = trace.GetMuzzlePos();

            // Moves the muzzle to 0.1 below the latch if it was above it, and to 0.1 past the
            // latch on the side opposite the facing direction if it was on the facing side.
            if (muzzlePos.Y < latchPosition.Y)
            {
                muzzlePos.Y = latchPosition.Y + 0.1f;
            }
            if (muzzlePos.X < latchPosition.X && trace.GetFacing() == THFacingDirs.Left)
            {
                muzzlePos.X = latchPosition.X + 0.1f;
            }
            else if (muzzlePos.X > latchPosition.X && trace.GetFacing() == THFacingDirs.Right)
            {
                muzzlePos.X = latchPosition.X - 0.1f;
            }

            Vector2 dist = latchPosition - muzzlePos;
            currentRadius = dist.Length();

            maxRadius = 66.0f;

            THSpriteAnimation anim = sprite.GetAnimation("GrappleSwing");
            THFrameData straightFrame = anim.GetKeyFrame(MID_SWING_FRAME);
            muzzleToFeetDistance = Math.Abs(straightFrame.mAttachmentPoints[0].mY);
            
            int tile;
            // When ground is found, the position left in trace.mPosition is read as the feet
            // height, and the rope can be no longer than the gap. For example, feet Y 150, latch Y
            // 80 and a muzzle-to-feet distance of 20 give 150 - 80 - 20 - 1 = 49. That becomes the
            // maximum and, against a current length of 55, the target.
            if (THRectanglePhysics.ElevateToTerrain(
                THGame.GetGameplay().GetCurrentRoom(),
                ref trace.mPosition,
                sprite.GetLocalCollisionBounds().CreateBoundingRect(),
                true,
                true,
                out tile,
                trace))
            {
                float feetY = trace.mPosition.Y;
                float muzzleY = latchPosition.Y;
                float yDist = feetY - muzzleY;

                targetRadius = yDist - muzzleToFeetDistance;

                targetRadius = targetRadius - 1.0f;      // Otherwise we hit the ceiling

                maxRadius = targetRadius;

                // Less than 12 units of room below the latch means the character can't hang there.
                if (targetRadius < 12.0f)
                {
                    return false;
                }

                // Only reel IN if we have to.
                targetRadius = Math.Min(currentRadius, targetRadius);
            }
            else
            {
                targetRadius = currentRadius;
            }

            // Final limits: a negative target fails, a target below 12 lifts both lengths to 12,
            // and a target above the 66-unit rope is capped at 66.
            if (targetRadius < 0)
            {
                return false;
            }
            else if (targetRadius < 12)
            {
                targetRadius = 12.0f;
                currentRadius = 12.0f;
            }
            else if (targetRadius > 66.0f)           // Based on the rope's length.
            {
                targetRadius = 66.0f;
            }
            
            return true;
        }

        public THCharacterState Init(THCharacter character, bool retract)
        {
            base.Init(character);

            mGrounded = false;
            mGrappling = true;

            THSprite sprite = (THSprite)mTrace.GetSprite();

            mTrace.SetGroundCreature(null);

            mRetractToMinLength = retract;

            Vector2 muzzlePos;
            
            // On failure, the detach sound plays and the character falls with zero elapsed frames.
            if (!ComputeSwingRadius(
                mTrace,
                out mLatchPosition,
                out mMuzzleToFeetDistance,
                out mRadius,
                out mReelInRadius,
                out mMaxRadius,
                out muzzlePos))
            {
                mTrace.mGrapple.GetDetachSound().Play();

                return ExitSwing(
                    mTrace, 
                    THJumpSubState.FALL,
                    0);
            }

            Vector2 snappedMinAngle = new Vector2(-2, -1);
            Vector2 snappedMaxAngle = new Vector2(2, -1);
            snappedMinAngle.Normalize();
            snappedMaxAngle.Normalize();
            mSnappedMinAngle = THUtil.GetAngleFromVector(snappedMinAngle);
            mSnappedMaxAngle = THUtil.GetAngleFromVector(snappedMaxAngle);

            // The unsnapped limits take the snapped max direction, scale it by mReelInRadius,
            // shift it by (-2, -8) and renormalize, mirroring X for the min. With a length of 40
            // that is about (35.8, -17.9) moved to (33.8, -25.9), which is steeper. This uses the
            // computed length even when retracting, because the override to 12 happens later.
            snappedMaxAngle *= mReelInRadius;
            snappedMaxAngle.X = snappedMaxAngle.X - UNSNAPPED_X_OFFSET;
            snappedMaxAngle.Y = snappedMaxAngle.Y - UNSNAPPED_Y_OFFSET;
            snappedMaxAngle.Normalize();
            snappedMinAngle = snappedMaxAngle;
            snappedMinAngle.X = -snappedMaxAngle.X;
            mUnsnappedMinAngle = THUtil.GetAngleFromVector(snappedMinAngle);       // Vector from start pos to end pos
            mUnsnappedMaxAngle = THUtil.GetAngleFromVector(snappedMaxAngle);

            THTileMap tileMap = THGame.GetGameplay().GetCurrentTileMap();
            // The latch tile's bounds are kept for ComputeVirtualSwingBounds.
            mLatchTileIndex = mTrace.mGrapple.GetLatchTile();
            mLatchTileBounds = tileMap.GetBounds(mLatchTileIndex);

            Vector2 deltaPos = mLatchPosition - muzzlePos;

            mTrace.mSprite.PlayAnimation("GrappleSwing", true);

            if (mRetractToMinLength)
            {
                mReelInRadius = 12.0f;
            }

            THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);

            sprite.SetPaused(true);

            // A zero rope vector defaults to -UnitY so the angle is still defined.
            Vector2 initialSwingVec = deltaPos;
            if (initialSwingVec == Vector2.Zero)
            {
                initialSwingVec = -Vector2.UnitY;
            }
            else
            {
                initialSwingVec.Normalize();
            }
            float initialAngle = THUtil.GetAngleFromVector(initialSwingVec);
            float posAngle = initialAngle;
            
            // The starting angle is clamped to the unsnapped range and turned into a 0-1 fraction
            // of it.
            if (posAngle < mUnsnappedMinAngle)
            {
                posAngle = mUnsnappedMinAngle;
            }
            else if (posAngle > mUnsnappedMaxAngle)
            {
                posAngle = mUnsnappedMaxAngle;
            }


            float delta = mUnsnappedMaxAngle - mUnsnappedMinAngle;
            mSwingLerp = posAngle - mUnsnappedMinAngle;
            mSwingLerp = mSwingLerp / delta;

            // 0.7518797 is 1 / 1.33, the reciprocal of SWING_POW. Easing with the reciprocal
            // undoes the easing, so when ComputeSwingCollision eases mSwingLerp again it gets back
            // the clamped starting fraction.
            mSwingLerp = ComputeSwingPower(mSwingLerp, 0.7518797f);

            if (mTrace.GetFacing() == THFacingDirs.Left)
            {
                mSwingDir = THFacingDirs.Left;
            }
            else
            {
                mSwingDir = THFacingDirs.Right;
            }

            Vector2 initialDirVec = THUtil.GetVectorFromAngle(posAngle);
            // Pre-simulation starts from the feet position on the unsnapped path at the starting
            // angle, at mReelInRadius plus the muzzle-to-feet distance from the latch.
            float reelInDist = mReelInRadius + mMuzzleToFeetDistance;
            Vector2 startFeetPos = mLatchPosition - (initialDirVec * reelInDist);
            Vector2 newFeetPos = startFeetPos;
            Vector2 lastFeetPos = startFeetPos;

            THCollisionResults results;
            int startFrame = sprite.GetFrameIndex();
            THFacingDirs startFacing = mTrace.GetFacing();
            Vector2 startPos = mTrace.GetPosition();

            float elapsedFrames = 1;

            int numIterations = 0;
            bool collision;

            // Each colliding step adopts the collision's feet position as the next start and
            // advances the swing one frame in its direction. The loop stops on the first clear
            // step, at either end of the arc, or after mMaxPreSimulationFrames steps.
            do
            {
                collision = ComputeSwingCollision(mSwingLerp, elapsedFrames, startFeetPos, out newFeetPos, out results);

                if (collision)
                {
                    startFeetPos = newFeetPos;

                    elapsedFrames = 1;

                    numIterations++;

                    if (mSwingDir == THFacingDirs.Right)
                    {
                        mSwingLerp -= elapsedFrames * PERCENT_PER_FRAME;

                        if (mSwingLerp <= 0)
                            break;
                    }
                    else
                    {
                        mSwingLerp += elapsedFrames * PERCENT_PER_FRAME;

                        if (mSwingLerp >= 1)
                            break;
                    }
                }
                else
                {
                    THDebug.Print("GRAPPLE:\tDone pre-simulating. startPos: " + lastFeetPos + 
                        ", endPos: " + newFeetPos + ", iterations: "+numIterations);

                    mLastFeetpos = newFeetPos;

                    break;
                }
            } while (collision && numIterations < mMaxPreSimulationFrames);

            // This SHOULD be indicating that we already collided during our pre-simulation phase.
            // I don't think we can REALLY get furhter into the swing than 7 pixels, but in theory
            // it's possible.
            if (collision)
            {
                // Restore previous data.
                sprite.SetFrameIndex(startFrame);
                // Needed because every ComputeSwingCollision call has already set the trace's
                // position, facing and frame.
                mTrace.mSprite.SetFacing(startFacing);
                mTrace.SetFacing(startFacing);
                mTrace.SetPosition(startPos);
                mTrace.mVelocity = Vector2.Zero;

                mTrace.mGrapple.GetDetachSound().Play();

                // Exit to falling.
                return ExitSwing(mTrace, 
                    THJumpSubState.FALL,
                    elapsedFrames);
            }

            mTrace.mGrapple.EnterSwing();

            return this;
        }

        /// <summary>
        /// Eases a 0-1 fraction around 0.5 as sign(u)·(1 - (1 - |u|)^pow) with u = 2·lerp - 1,
        /// keeping 0, 0.5 and 1 fixed. With pow 1.33 the value moves 1.33 times as fast at the
        /// middle and slows to a stop at the ends; e.g. 0.75 becomes about 0.80.
        /// </summary>
        float ComputeSwingPower(float lerp, float pow)
        {
            // Convert from -1.0f - 1.0f.
            lerp = (lerp - 0.5f) * 2.0f;

            float sign = Math.Sign(lerp);
            lerp = Math.Abs(lerp);
            lerp = 1.0f - lerp;

            lerp = (float)Math.Pow(lerp, pow);

            lerp = 1.0f - lerp;
            lerp *= sign;

            // Convert from 0.0f - 1.0f.
            lerp = (lerp + 1.0f) * 0.5f;

            return lerp;
        }

        /// <summary>
        /// Floor of lerp times numFrames, capped at the last frame: with 7 frames, 0.5 gives 3 and
        /// 1.0 gives 6 rather than 7.
        /// </summary>
        int ComputeFrameIndex(float lerp, int numFrames)
        {
            float frame = lerp;
            frame *= (float)numFrames;

            int frameIndex = (int)Math.Floor(frame);
            frameIndex = Math.Min(frameIndex, numFrames - 1);

            return frameIndex;
        }

        THCollidable ComputeVirtualSwingBounds(Vector2 currentFeetPos, Vector2 lastFeetPos, RectangleF latchTileBounds)
        {
            // If we've entered the latch tile space we need to start modifying our collision bounds.
            THCollidable swingBounds = mTrace.mSprite.GetLocalCollisionBounds();

            RectangleF boundsF = swingBounds.CreateBoundingRect();

            // dist is the smaller of the current and previous feet distances below the latch
            // tile's bottom, less 1, capped at the full height. The bounds keep their bottom edge
            // and their top moves down; e.g. a height of 24 with the feet 10 below gives a height
            // of 9 and Y moved down by 15.
            float distToTop = currentFeetPos.Y - latchTileBounds.Bottom;
            float lastDistToTop = lastFeetPos.Y - latchTileBounds.Bottom;
            float dist = Math.Min(lastDistToTop, distToTop);
            dist--;   // We don't want the bounds to reach ALL the way to the feet.

            // Collision bounds is not allowed to extend through the top of the latch tile, rather it must shrink as it gets closer.
            dist = Math.Min(dist, boundsF.Height);

            float distRemaining = boundsF.Height - dist;
            boundsF.Height = dist;
            boundsF.Y += distRemaining;

            swingBounds.InitFromRectangle(boundsF);

            return swingBounds;
        }

        /// <summary>
        /// Undoes what both grapple states set up on entry: unpauses the sprite, returns the
        /// grapple to its base state and, if camera smoothing is on, starts easing it off.
        /// </summary>
        public static void Cleanup(THTrace trace)
        {
            trace.mSprite.SetPaused(false);

            trace.mGrapple.RevertToBaseState();

            if (THGame.GetGameplay().GetCamera().GetPositionSmoothing() > 0)
            {
                THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
            }
        }

        /// <summary>
        /// Puts the trace into the jump state with the given sub-state and pushes it out of any
        /// ceiling it overlaps. It then runs one collision step at the current velocity, taking the
        /// corrected position and velocity if that step hits anything, and returns the jump state
        /// itself.
        /// </summary>
        public static THCharacterState ExitSwing(THTrace trace, THJumpSubState subState, float elapsedFrames)
        {
            Cleanup(trace);

            // We need to make sure we're not tugging at a ceiling.
            trace.mJumpState.Init(trace, subState);
            THCollidable collidable = trace.mSprite.GetLocalCollisionBounds();
            RectangleF ceilingTestBounds = collidable.CreateBoundingRect();
            ceilingTestBounds.Offset(trace.mPosition);
            float dist;
            THRectanglePhysics.GetCeilingDelta(ref ceilingTestBounds, THGame.GetGameplay().GetCurrentTileMap(), out dist);

            if (dist > 0)
            {
                trace.mPosition.Y += dist;
                trace.mVelocity = Vector2.Zero;
            }

            THCollisionResults results;
            
            collidable = trace.mSprite.GetLocalCollisionBounds();

            THRectanglePhysics.ComputeCharacterVersusRoomCollision(trace,
                THGame.GetGameplay().GetCurrentRoom(),
                trace.mPosition,
                collidable,
                trace.mVelocity,
                elapsedFrames,
                false,
                out results);

            if (results.mCollisionDirs != THCollisionDirs.None)
            {
                trace.SetPosition(results.mNewPosition);
                trace.mVelocity = results.mNewVelocity;
            }

            return trace.mJumpState;
        }

        /// <summary>
        /// Poses the trace for swingLerp and then tests the feet path. The eased value picks a
        /// frame from 0 to 6, that index over 6 sets the snapped angle, and the trace is placed at
        /// mRadius along it with its facing and frame set. The same eased value, unsnapped, gives
        /// unsnappedFeetPosition at mReelInRadius plus the muzzle-to-feet distance. The move there
        /// from lastFeetPos is tested, and the method returns true on any collision.
        /// </summary>
        public bool ComputeSwingCollision(float swingLerp, float elapsedFrames, Vector2 lastFeetPos, out Vector2 unsnappedFeetPosition, out THCollisionResults results)
        {
            float aLerp = ComputeSwingPower(swingLerp, SWING_POW);
            
            int index = ComputeFrameIndex(aLerp, ANIMATION_FRAMES);

            THSprite sprite = (THSprite)mTrace.GetSprite();

            // The end of the swing reports as frame 6 to the angle calculation.
            float lerp = index;
            lerp /= 6.0f;

            float snappedAngle = MathHelper.Lerp(mSnappedMinAngle, mSnappedMaxAngle, lerp);
            Vector2 normal = THUtil.GetVectorFromAngle(snappedAngle);
            Vector2 snappedFeetPos = mLatchPosition - (normal * mRadius);

            mTrace.SetFacing(mSwingDir);
            if (mSwingDir == THFacingDirs.Left)
            {
                sprite.SetFacing(THFacingDirs.Left);
            }
            else
            {
                sprite.SetFacing(THFacingDirs.Right);
                // Swinging right plays the frames in reverse, so eased index 0 shows frame 6; the
                // snapped angle above was already taken from the unreversed index.
                index = ANIMATION_FRAMES - 1 - index;   // We just play the animation in reverse.
            }
            sprite.SetFrameIndex(index);

            Vector2 muzzlePos = sprite.GetAttachmentOffset(0);
            Vector2 position = snappedFeetPos - muzzlePos;
            mTrace.SetPosition(position);

            float unsnappedAngle = MathHelper.Lerp(mUnsnappedMinAngle, mUnsnappedMaxAngle, (aLerp));

            Vector2 unsnappedVec = THUtil.GetVectorFromAngle(unsnappedAngle);

            float feetReelInRadius = mReelInRadius + mMuzzleToFeetDistance;

            // This is where the feet would be
            unsnappedFeetPosition = mLatchPosition - (unsnappedVec * feetReelInRadius);

            Vector2 feetVelocity = Vector2.Zero;
            if (elapsedFrames > 0)
            {
                feetVelocity = unsnappedFeetPosition - lastFeetPos;
                feetVelocity = feetVelocity / elapsedFrames;
            }

            // Feet velocity is limited to 4 per axis per frame before the collision test.
            feetVelocity.X = MathHelper.Clamp(feetVelocity.X, -4.0f, 4.0f);
            feetVelocity.Y = MathHelper.Clamp(feetVelocity.Y, -4.0f, 4.0f);

            THCollidable virtualCollisionBounds = ComputeVirtualSwingBounds(unsnappedFeetPosition, lastFeetPos, mLatchTileBounds);
            // Bounds squeezed to 2 units wide or less count as a collision, with default results.
            if (virtualCollisionBounds.GetWidth() <= 2.0f)
            {
                THDebug.PrintVerbose("virtualBounds width < 2.0f!  Exiting collision.");

                results = new THCollisionResults();

                return true;
            }

            THRectanglePhysics.ComputeCharacterVersusRoomCollision(mTrace,
                THGame.GetGameplay().GetCurrentRoom(),
                lastFeetPos,
                virtualCollisionBounds,
                feetVelocity,
                elapsedFrames,
                false,
                out results);

            if (results.mCollisionDirs != THCollisionDirs.None)
                return true;

            return false;
        }

        public override THCharacterState Update(float elapsedFrames)
        {
            if (!mRetractToMinLength && mTrace.mInput.ActionDepressed(THInputActions.Grapple))
            {
                mRetractToMinLength = true;
            }

            // As in the reel-in state, Grapple starts retraction at 2 per frame down to 12. Here
            // the flag clears only when mReelInRadius reaches 12, not when mRadius catches up.
            if (mRetractToMinLength)
            {
                mReelInRadius -= elapsedFrames * REEL_SPEED;

                if (mReelInRadius < 12.0f)
                {
                    mReelInRadius = 12.0f;
                    mRetractToMinLength = false;
                }
            }

            THSprite sprite = (THSprite)mTrace.GetSprite();

            // mRadius chases mReelInRadius; once it has caught up, Down and Up change both
            // directly at 1 per frame, within 12 and mMaxRadius.
            if (mRadius > mReelInRadius)
            {
                mRadius -= elapsedFrames * REEL_SPEED;

                if (mRadius < mReelInRadius)
                {
                    mRadius = mReelInRadius;
                }
            }
            else if (mTrace.mInput.ActionDown(THInputActions.Down))
            {
                mRadius += elapsedFrames * 1.0f;

                if (mRadius > mMaxRadius)
                {
                    mRadius = mMaxRadius;
                }

                mReelInRadius = mRadius;
            }
            else if (mTrace.mInput.ActionDown(THInputActions.Up))
            {
                mRadius -= elapsedFrames * 1.0f;

                if (mRadius < 12.0f)
                {
                    mRadius = 12.0f;
                }

                mReelInRadius = mRadius;
            }

            bool exitSwing = false;
            float oldSwingLerp = mSwingLerp;

            // Swinging right lowers the lerp and swinging left raises it. At an end, holding the
            // current swing direction releases the rope there. Otherwise the overshoot is
            // reflected and the direction flips, e.g. 0.01 - 0.0238 becomes 0.0138, and 1.01
            // becomes 0.99.
            if (mSwingDir == THFacingDirs.Right)
            {
                mSwingLerp -= elapsedFrames * PERCENT_PER_FRAME;

                if (mSwingLerp <= 0)
                {
                    if (mTrace.mInput.ActionDown(THInputActions.Right))
                    {
                        exitSwing = true;
                        mSwingLerp = 0;
                    }
                    else
                    {
                        mSwingLerp = -mSwingLerp;
                        mSwingDir = THFacingDirs.Left;
                    }
                }
            }
            else
            {
                mSwingLerp += elapsedFrames * PERCENT_PER_FRAME;

                if (mSwingLerp >= 1)
                {
                    if (mTrace.mInput.ActionDown(THInputActions.Left))
                    {
                        exitSwing = true;
                        mSwingLerp = 1;
                    }
                    else
                    {
                        mSwingLerp = 1 - (mSwingLerp % 1);
                        mSwingDir = THFacingDirs.Right;
                    }
                }
            }

            if (!exitSwing && mTrace.mInput.ActionDepressed(THInputActions.Jump))
            {
                exitSwing = true;
            }

            THCollisionResults results;
            Vector2 currentFeetPos;
            
            // On a collision while swinging right below 0.5 or left above 0.5, the swing first
            // tries reversing from the previous lerp with zero elapsed frames. If that pose is
            // clear, the swing bounces with the jump sound and mLastFeetpos stays unchanged.
            if (ComputeSwingCollision(mSwingLerp, 
                elapsedFrames, mLastFeetpos, out currentFeetPos, out results))
            {
                Vector2 correctPosition = results.mNewPosition;

                if (results.mCollisionDirs != THCollisionDirs.None)
                {
                    if (mSwingDir == THFacingDirs.Right)
                    {
                        if (mSwingLerp < 0.5f)
                        {
                            mSwingDir = THFacingDirs.Left;
                            mSwingLerp = oldSwingLerp;
                            
                            if (!ComputeSwingCollision(mSwingLerp, 0, mLastFeetpos, out currentFeetPos, out results))
                            {
                                mTrace.mJumpSound.Play();

                                return this;
                            }
                        }
                    }
                    else if (mSwingDir == THFacingDirs.Left)
                    {
                        if (mSwingLerp > 0.5f)
                        {
                            mSwingDir = THFacingDirs.Right;
                            mSwingLerp = oldSwingLerp;
                            
                            if (!ComputeSwingCollision(mSwingLerp, 0, mLastFeetpos, out currentFeetPos, out results))
                            {
                                mTrace.mJumpSound.Play();

                                return this;
                            }
                        }
                    }

                    // Otherwise the trace takes the collision's corrected position, stops, and
                    // detaches into a fall.
                    mTrace.SetPosition(correctPosition);
                }

                mTrace.mVelocity = Vector2.Zero;
                mTrace.mGrapple.GetDetachSound().Play();

                return ExitSwing(mTrace,
                    THJumpSubState.FALL, elapsedFrames);
            }

            if (exitSwing)
            {
                mTrace.mMovingDir = mSwingDir;
                mTrace.mVelocity = results.mNewVelocity;
                mTrace.SetPosition(currentFeetPos);     // This is where we detached - we don't want to snap our Trace to the sprite center.
                THJumpSubState jumpState;

                // Leaving with an upward or level velocity becomes a mid-jump whose vertical speed
                // is |2·lerp - 1| times 0.7 of the initial jump velocity. That is the full 0.7 at
                // either end and zero at the middle. A downward velocity simply falls.
                if (results.mNewVelocity.Y <= 0)
                {
                    float midSwingDist = (mSwingLerp * 2) - 1;
                    mTrace.mVelocity.Y = Math.Abs(midSwingDist) * mTrace.GetInitialJumpVelocity() * 0.7f;

                    jumpState = THJumpSubState.MIDJUMP;
                }
                else
                {
                    jumpState = THJumpSubState.FALL;
                }

                return ExitSwing(
                    mTrace,
                    jumpState,
                    elapsedFrames);
            }

            // Only a step with no collision and no exit becomes the reference for the next frame's
            // feet velocity.
            mLastFeetpos = currentFeetPos;

            return this;
        }

    }
}
