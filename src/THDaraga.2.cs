/*
 * Drives a creature that paces back and forth, swallows a drone-gun projectile that comes within
 * reach of its mouth, carries it to the room's station region, spits it out and flies back home.
 * UpdateInternal runs a four-state machine once per frame: IDLE patrols and scans for projectiles,
 * RISE flies to the station, SPITOUT waits, and RETURN flies back to the start. mSwallowProj is
 * set only between the swallow and the spit, and while set it is pinned to sprite attachment point
 * 1 after every step. Create yields no creature once the save has acquired "RedCoat".
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THDaraga))]
    class THDaraga : THCreature
    {
        /// <summary>
        /// States advance strictly IDLE, RISE, SPITOUT, RETURN and back to IDLE; nothing else in
        /// this class changes the state.
        /// </summary>
        private enum THDaragaState
        {
            IDLE,
            RISE,
            SPITOUT,
            RETURN
        }

        private const float SWALLOW_RADIUS = 16f;
        private const float SPEED = 1f;

        private THDaragaState mState = THDaragaState.IDLE;

        /// <summary>
        /// Counts down during IDLE; when it reaches zero the patrol direction flips and the counter
        /// refills to PATROL_TICKS. At SPEED 1 and one elapsed frame per update, each leg covers
        /// about 180 pixels.
        /// </summary>
        private float mPatrolFrames = PATROL_TICKS;
        /// <summary>
        /// Counts up from zero in SPITOUT until it reaches SPITOUT_TICKS, which makes the pause
        /// about 60 frames.
        /// </summary>
        private float mSpitoutFrames = 0;
        private const float PATROL_TICKS = 180f;
        private const float SPITOUT_TICKS = 60f;

        /// <summary>
        /// Attachment point used to test whether a projectile is close enough to swallow; carrying
        /// and releasing the projectile use point 1 instead.
        /// </summary>
        private int mMouthIndex = 0;
        /// <summary>
        /// Non-null only from the swallow in IDLE until the release in RISE.
        /// </summary>
        private THDroneGunProjectile mSwallowProj;

        /// <summary>
        /// Centre of the station region's bounds, fixed at the moment of the swallow.
        /// </summary>
        private Vector2 mDestination;
        /// <summary>
        /// Start position and facing are restored exactly in RETURN, so every patrol cycle starts
        /// from the same place and direction.
        /// </summary>
        private Vector2 mStartPos;
        private THFacingDirs mStartFacing;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Daraga", Create);
        }

        /// <summary>
        /// Returns null, so no creature is spawned, when the current save has acquired "RedCoat".
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            THSaveData save = THGame.mGame.GetCurrentSave();

            if (save.IsAcquired("RedCoat"))
            {
                return null;
            }

            return new THDaraga(content, creatureData, position, mapObject);
        }

        /// <summary>
        /// A horizontally flipped map object starts the creature facing Right with a flipped
        /// sprite; the unflipped sprite is used for Left, matching the per-frame flip in
        /// UpdateInternal.
        /// </summary>
        public THDaraga(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            mState = THDaragaState.IDLE;
            mSprite.PlayAnimation("DaragaMouthOpenIdle", true);

            if (mapObject != null && mapObject.mFlipH)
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
            mPatrolFrames = PATROL_TICKS;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // While damage-stunned the whole state machine is frozen, but base.UpdateInternal
                // below still runs.
                if (mDamageStunFrames == 0)
                {
                    switch (mState)
                    {
                        case THDaragaState.IDLE:
                            // Moves with the velocity left from the previous frame before the
                            // velocity is recomputed below.
                            mPosition += mVelocity * elapsedFrames;

                            mPatrolFrames -= elapsedFrames;

                            // Example: mPatrolFrames 0.5 minus an elapsed 1 gives -0.5, so it
                            // refills to 180 and the facing flips.
                            if(mPatrolFrames <= 0)
                            {
                                mPatrolFrames = PATROL_TICKS;
                                if(mFacing == THFacingDirs.Right)
                                {
                                    this.mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    this.mFacing = THFacingDirs.Right;
                                }
                            }

                            mVelocity.Y = 0f;
                            if (mFacing == THFacingDirs.Right)
                            {
                                mVelocity.X = SPEED;
                            }
                            else
                            {
                                mVelocity.X = -SPEED;
                            }

                            // Detect an eligible drone gun proj
                            List<THProjectile> projectiles = THGame.GetGameplay().GetEffectsManager().
                                GetProjectiles(THRenderLayer.BACK, THRenderType.Alpha);

                            // Every drone-gun projectile in the list is tested; the first one
                            // within reach is swallowed.
                            foreach (THProjectile proj in projectiles)
                            {
                                // Only drone-gun projectiles are swallowed; the distance is taken
                                // from the mouth attachment point, so a projectile exactly 16
                                // pixels away still counts.
                                if (proj is THDroneGunProjectile)
                                {
                                    Vector2 delta = mSprite.GetAttachmentPoint(mMouthIndex) - proj.mPosition;
                                    if (delta.Length() <= SWALLOW_RADIUS)
                                    {
                                        // swallow!
                                        this.mSwallowProj = proj as THDroneGunProjectile;
                                        this.mSwallowProj.SetSwallowed(true);

                                        GetAdditionalSound("MouthClose").Play();
                                        mSprite.PlayAnimation("DaragaMouthClosedIdle", true);

                                        // calc receptacle
                                        THRoom room = THGame.GetGameplay().GetCurrentRoom();
                                        // Takes the first region named "DaragaStation"; the
                                        // indexing throws if the room has none.
                                        List<THGenericRegion> regions = room.GetGenericRegionsMatching("DaragaStation");
                                        THGenericRegion station = regions[0];
                                        Point dst = station.GetMapObject().ConstructBounds().Center;
                                        mDestination = new Vector2(dst.X, dst.Y);

                                        // Normalizing then scaling gives a unit direction times
                                        // SPEED, so the flight is 1 pixel per elapsed frame in a
                                        // straight line to the station.
                                        mVelocity = mDestination - mPosition;
                                        mVelocity.Normalize();
                                        mVelocity *= SPEED;

                                        // A purely vertical flight (X velocity 0) falls to the
                                        // else branch and faces Left.
                                        if (mVelocity.X > 0)
                                        {
                                            mFacing = THFacingDirs.Right;
                                        }
                                        else
                                        {
                                            mFacing = THFacingDirs.Left;
                                        }

                                        mState = THDaragaState.RISE;
                                        // Leaves only the foreach, so at most one projectile is
                                        // swallowed per frame; the break after the loop ends the
                                        // IDLE case.
                                        break;
                                    }
                                }
                            }
                            break;
                        case THDaragaState.RISE:
                            {
                                this.mPosition += mVelocity * elapsedFrames;

                                // Arrival tolerance is 2 pixels; at 1 pixel per elapsed frame the
                                // position cannot step over that window in one normal update.
                                Vector2 delta = mPosition - this.mDestination;
                                if (delta.Length() <= 2f)
                                {
                                    mSprite.PlayAnimation("DaragaMouthOpenIdle", true);

                                    // detach from bone
                                    mSwallowProj.mPosition = mSprite.GetAttachmentPoint(1);

                                    // The projectile leaves horizontally at its weapon's
                                    // projectile speed, in the facing direction chosen at the
                                    // swallow.
                                    mSwallowProj.mVelocity = new Vector2(mSwallowProj.mWeapon.mWeaponData.mProjectileSpeed, 0f);

                                    if (mFacing == THFacingDirs.Left)
                                    {
                                        mSwallowProj.mVelocity.X *= -1f;
                                    }

                                    // Clearing the reference ends the per-frame pinning below, so
                                    // the projectile flies freely from here.
                                    mSwallowProj.SetSwallowed(false);
                                    mSwallowProj = null;

                                    this.GetAdditionalSound("Fire").Play();

                                    mSpitoutFrames = 0f;
                                    mState = THDaragaState.SPITOUT;
                                }
                            }
                            break;
                        case THDaragaState.SPITOUT:
                            // No movement happens in SPITOUT; the creature hovers at the station
                            // while the counter runs.
                            this.mSpitoutFrames += elapsedFrames;

                            if (mSpitoutFrames >= SPITOUT_TICKS)
                            {
                                // Same normalized heading as the trip out, but aimed back at
                                // mStartPos.
                                mVelocity = mStartPos - mPosition;
                                mVelocity.Normalize();
                                mVelocity *= SPEED;

                                if (mVelocity.X > 0)
                                {
                                    this.mFacing = THFacingDirs.Right;
                                }
                                else
                                {
                                    this.mFacing = THFacingDirs.Left;
                                }

                                mState = THDaragaState.RETURN;
                            }
                            break;
                        case THDaragaState.RETURN:
                            mPosition += mVelocity * elapsedFrames;

                            // Snapping to mStartPos removes the up-to-2-pixel overshoot so the
                            // next patrol starts exactly at home.
                            if ((mPosition - mStartPos).Length() <= 2f)
                            {
                                mPosition = mStartPos;
                                mFacing = mStartFacing;
                                mPatrolFrames = PATROL_TICKS;

                                mState = THDaragaState.IDLE;
                            }
                            break;
                    }

                    // Applied after the state update so a facing change made this frame shows
                    // immediately.
                    if (mFacing == THFacingDirs.Right)
                    {
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }
                    else
                    {
                        mSprite.SetFlip(SpriteEffects.None);
                    }

                    // Keeps the swallowed projectile riding on attachment point 1 as the creature
                    // moves during RISE.
                    if (mSwallowProj != null)
                    {
                        this.mSwallowProj.mPosition = mSprite.GetAttachmentPoint(1);
                    }
                }
            }

            // Runs even when dead, paused or stunned, so base behaviour is never skipped.
            base.UpdateInternal(elapsedFrames);
        }
    }
}
