/*
 * Runs a creature that paces left and right, catches a nearby drone-gun projectile in its mouth,
 * carries it to a station region, fires it back out, and then returns home. UpdateInternal drives
 * a four-phase machine in mState: IDLE (patrol and scan), RISE (travel to the station), SPITOUT
 * (wait) and RETURN (travel back). While a projectile is held in mSwallowProj, it is moved to
 * sprite attachment point 1 at the end of every update. The constructor records mStartPos and
 * mStartFacing so RETURN can restore the exact spawn pose. Create returns null instead of a
 * creature once the current save has "RedCoat" acquired.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The Daraga creature.
    /// </summary>
    [THFactoryAttribute(typeof(THDaraga))]
    class THDaraga : THCreature
    {
        private THDaragaState mState;
        /// <summary>
        /// A drone-gun projectile is caught when it is within this many pixels of the mouth
        /// attachment point; exactly 16 still counts, because only a distance above 16 is rejected.
        /// </summary>
        private const float SWALLOW_RADIUS = 16.0f;
        private const float SPEED = 1.0f;
        /// <summary>
        /// Frames per patrol leg; at SPEED 1 and one frame per update, each leg covers 180 pixels
        /// before the creature turns around.
        /// </summary>
        private const float PATROL_TICKS = 180.0f;
        /// <summary>
        /// Frames the creature waits at the station after firing before it heads home.
        /// </summary>
        private const float SPITOUT_TICKS = 60.0f;
        private float mPatrolFrames = 0;
        private float mSpitoutFrames;
        /// <summary>
        /// Attachment index used for the catch test; it stays 0 here, while carrying and firing use
        /// attachment 1.
        /// </summary>
        private int mMouthIndex = 0;
        /// <summary>
        /// Non-null only from the catch in IDLE until the release at the end of RISE.
        /// </summary>
        private THDroneGunProjectile mSwallowProj;

        /// <summary>
        /// Centre of the station region, set at catch time and checked for arrival in RISE.
        /// </summary>
        private Vector2 mDestination;

        /// <summary>
        /// Spawn position and facing, restored exactly when RETURN arrives.
        /// </summary>
        Vector2 mStartPos;
        THFacingDirs mStartFacing;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Daraga", new THCreatureCreationDelegate(Create));

        }

        public static THCreature Create(Microsoft.Xna.Framework.Content.ContentManager content,
                                        THMapObject mapObject, THCreatureData creatureData,
                                        Vector2 position, bool flipH, bool flipV)
        {
            // get rid of this monster after Daraga place
            if (THGame.mGame.GetCurrentSave().IsAcquired("RedCoat"))
            {
                return null;
            }
            return new THDaraga(content, creatureData, position, mapObject);
        }

        public THDaraga(Microsoft.Xna.Framework.Content.ContentManager content,
                                 THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            mState = THDaragaState.IDLE;
            mSprite.PlayAnimation("DaragaMouthOpenIdle", true);

            // flip graphic and patrol left/right
            if (mapObject != null && mapObject.mFlipH == true)
            {
                mFacing = THFacingDirs.Right;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }
            mStartFacing = mFacing;

            mStartPos = position;
            mSprite.SetPosition(position);
            // Starts with a full patrol leg, so the first turn comes after PATROL_TICKS frames.
            mPatrolFrames = PATROL_TICKS;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // All movement and state changes are skipped while dead, paused or damage-stunned, but
            // base.UpdateInternal below still runs.
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                switch (mState)
                {
                    case THDaragaState.IDLE:
                        // Moves with the velocity set on the previous update before recomputing
                        // it.
                        mPosition += mVelocity * elapsedFrames;
                        // When the countdown reaches zero or below, facing flips and the timer
                        // resets to the full 180 frames; any overshoot is discarded rather than
                        // carried over.
                        mPatrolFrames -= elapsedFrames;
                        if (mPatrolFrames <= 0)
                        {
                            mPatrolFrames = PATROL_TICKS;
                            if (mFacing == THFacingDirs.Right)
                            {
                                mFacing = THFacingDirs.Left;
                            }
                            else
                            {
                                mFacing = THFacingDirs.Right;
                            }
                        }

                        // Patrol is horizontal only; this also clears any vertical component left
                        // over from RETURN.
                        mVelocity.Y = 0;

                        if (mFacing == THFacingDirs.Right)
                        {
                            mVelocity.X = SPEED;
                        }
                        else
                        {
                            mVelocity.X = -SPEED;
                        }

                        // Scans the back-layer alpha projectile list; the list is fetched again
                        // for both the count and each item.
                        for (int i = 0; i < THGame.GetGameplay().GetEffectsManager().GetProjectiles(THRenderLayer.BACK, THRenderType.Alpha).Count; i++)
                        {
                            THProjectile p = THGame.GetGameplay().GetEffectsManager().GetProjectiles(THRenderLayer.BACK, THRenderType.Alpha)[i];
                            if (p is THDroneGunProjectile)
                            {
                                // Distance is measured from the mouth attachment point, not from
                                // mPosition.
                                Vector2 delta = mSprite.GetAttachmentPoint(mMouthIndex) - p.mPosition;
                                if (delta.Length() > SWALLOW_RADIUS)
                                {
                                    continue;
                                }

                                mSwallowProj = p as THDroneGunProjectile;
                                mSwallowProj.SetSwallowed(true);
                                GetAdditionalSound("MouthClose").Play();
                                mSprite.PlayAnimation("DaragaMouthClosedIdle", true);

                                // ask room to find daraga's station to move to
                                Rectangle r = THGame.GetGameplay().GetCurrentRoom().GetGenericRegionsMatching("DaragaStation")[0].GetMapObject().ConstructBounds();
                                mDestination = new Vector2(r.Center.X, r.Center.Y);
                                // Velocity is the unit direction times SPEED; for example, a
                                // destination 30 pixels right and 40 pixels up gives (0.6, -0.8).
                                mVelocity = (mDestination - mPosition);
                                mVelocity.Normalize();
                                mVelocity *= SPEED;

                                // Facing follows the horizontal direction only; a purely vertical
                                // path (X of 0) counts as Left.
                                if (mVelocity.X > 0)
                                {
                                    mFacing = THFacingDirs.Right;
                                }
                                else
                                {
                                    mFacing = THFacingDirs.Left;
                                }

                                mState = THDaragaState.RISE;
                                // Leaves only the projectile loop, so at most one projectile is
                                // caught per update; the break below then leaves the switch.
                                break;
                            }
                        }
                        break;

                    case THDaragaState.RISE:
                        mPosition += mVelocity * elapsedFrames;

                        // A 2-pixel tolerance is used because steps of SPEED times elapsedFrames
                        // rarely land exactly on the destination; the position is not snapped
                        // here.
                        if ((mPosition - mDestination).Length() <= 2)
                        {
                            mSprite.PlayAnimation("DaragaMouthOpenIdle", true);

                            // The projectile leaves from attachment 1 at its weapon's projectile
                            // speed, moving horizontally with its sign set by the current facing.
                            mSwallowProj.mPosition = mSprite.GetAttachmentPoint(1);
                            mSwallowProj.mVelocity = new Vector2(mSwallowProj.mWeapon.mWeaponData.mProjectileSpeed, 0);
                            if (mFacing == THFacingDirs.Left)
                            {
                                mSwallowProj.mVelocity.X *= -1;
                            }
                            mSwallowProj.SetSwallowed(false);
                            // Clearing the reference stops the end-of-update pinning to the mouth.
                            mSwallowProj = null;
                            GetAdditionalSound("Fire").Play();
                            mSpitoutFrames = 0;
                            mState = THDaragaState.SPITOUT;
                        }
                        break;

                    case THDaragaState.SPITOUT:
                        // Velocity is not applied in this phase, so the creature holds still for
                        // SPITOUT_TICKS frames.
                        mSpitoutFrames += elapsedFrames;
                        if (mSpitoutFrames >= SPITOUT_TICKS)
                        {
                            // Heads straight back to the spawn point at SPEED, choosing facing
                            // from the horizontal sign as in the catch step.
                            mVelocity = mStartPos - mPosition;
                            mVelocity.Normalize();
                            mVelocity *= SPEED;

                            if (mVelocity.X > 0)
                            {
                                mFacing = THFacingDirs.Right;
                            }
                            else
                            {
                                mFacing = THFacingDirs.Left;
                            }
                            mState = THDaragaState.RETURN;
                        }
                        break;

                    case THDaragaState.RETURN:
                        mPosition += mVelocity * elapsedFrames;

                        // Within 2 pixels it snaps to the exact spawn point and restores the spawn
                        // facing and a full patrol leg, so patrol resumes as it did at spawn.
                        if ((mPosition - mStartPos).Length() <= 2)
                        {
                            mPosition = mStartPos;
                            mFacing = mStartFacing;
                            mPatrolFrames = PATROL_TICKS;

                            mState = THDaragaState.IDLE;
                        }
                        break;
                }

                // Flip is reapplied after every phase, because facing can change in any of them.
                if (mFacing == THFacingDirs.Right)
                {
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }

                // Runs after movement, so a held projectile tracks the sprite position of this
                // frame.
                if (mSwallowProj != null)
                {
                    mSwallowProj.mPosition = mSprite.GetAttachmentPoint(1);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
