/*
 * Runs a rideable creature that shuttles along a row of station regions in a room. On room
 * activation it gathers the OracaStation regions, orders them by their StationNum property and
 * snaps to the bottom center of the station closest to Trace. When Trace mounts, the camera zooms
 * in and GoToNextStation picks a target from the current fractional position and facing, turning
 * first when the facing is wrong. UpdateInternal then walks toward the target, stops on arrival,
 * and after a turn finishes either resumes the trip or idles. Dismounting zooms the camera out and
 * stops a walk.
 */
using System.Collections.Generic;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    // Oraca -- stationed on a set track, player can ride him to progress along the set track

    class THOraca : THCreature
    {
        /// <summary>
        /// IDLE stands still, WALK moves toward mTargetStation, and TURN waits for the turn
        /// animation to end before reversing mFacing.
        /// </summary>
        private enum THOracaState
        {
            TURN,
            IDLE,
            WALK
        }

        /// <summary>
        /// Horizontal pixels moved per elapsed frame while walking. It is also passed to
        /// IsEqualFloat as the margin for deciding that the creature is at a station.
        /// </summary>
        private const float RUN_SPEED = 6.0f;

        private const float ATTACK_PERIOD = 24.0f;

        private THOracaState mState = THOracaState.WALK;

        THSoundEffect mGallopSound;

        /// <summary>
        /// Indexed by each station's StationNum, so index order is travel order. The position math
        /// assumes that X grows with the index.
        /// </summary>
        private THGenericRegion[] mStations;

        private int mCurrentStationIndex = 0;
        private int mTargetStationIndex = 0;

        private THGenericRegion mCurrentStation;
        private THGenericRegion mTargetStation;

        private bool mOnRoute = false;

        Vector2 mBasePosition;

        public THOraca(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject) : base(content, creatureData, position)
        {
            mState = THOracaState.IDLE;
            mSprite.PlayAnimation("Oraca", true);
            mGallopSound = GetAdditionalSound("Gallop");
        }

        /// <summary>
        /// Returns a fractional station index for the current X. The result is a whole index when
        /// IsEqualFloat matches station i within RUN_SPEED, or i plus the fraction of the way to
        /// station i+1 when strictly between the two. For stations at X 100 and 300 and a position
        /// of 150, the result is i + 50 / 200 = i + 0.25. The loop never tests the last station, so
        /// being at it, being past it, or matching nothing all give mStations.Length - 1.
        /// </summary>
        float GetCurrentStation()
        {
            for (int i = 0; i < mStations.Length - 1; ++i)
            {
                THGenericRegion s0 = mStations[i];
                Vector2 p0 = GetTargetPosition(s0);

                if (THUtil.IsEqualFloat(p0.X, mPosition.X, RUN_SPEED))
                {
                    return i;
                }
                else
                {
                    // Check whether we're between this station and the next one
                    THGenericRegion s1 = mStations[i + 1];
                    Vector2 p1 = GetTargetPosition(s1);

                    if (mPosition.X > p0.X && mPosition.X < p1.X)
                    {
                        float range = p1.X - p0.X;
                        float offset = mPosition.X - p0.X;
                        float stationOffset = offset / range;

                        return i + stationOffset;
                    }
                }
            }

            return mStations.Length - 1;
        }

        /// <summary>
        /// Uses the bottom center of the station's bounds as the standing point. A null station
        /// falls back to the target station in mStations, and to Vector2.Zero when that entry is
        /// null or out of range.
        /// </summary>
        Vector2 GetTargetPosition(THGenericRegion station)
        {
            if (station != null)
            {
                return station.GetBounds().CreateBoundingRect().GetBottomCenter();
            }
            else
            {
                if (mStations != null && mStations.Length > mTargetStationIndex)
                {
                    if (mStations[mTargetStationIndex] != null)
                        return mStations[mTargetStationIndex].GetBounds().CreateBoundingRect().GetBottomCenter();
                    else
                        return Vector2.Zero;
                }
                else
                {
                    return Vector2.Zero;
                }
            }
        }

        public override void OnRoomActivate()
        {
            base.OnRoomActivate();

            THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
            // The room must hold at least one OracaStation region, since stations[0] is read
            // below.
            List<THGenericRegion> stations = currentRoom.GetGenericRegionsMatching("OracaStation");
            float closestDistance = float.MaxValue;

            mStations = new THGenericRegion[stations.Count];
            mCurrentStationIndex = 0;
            mCurrentStation = stations[0];

            // First off, we need to figure out what stations are in the room (and what order they come in)
            for (int i = 0; i < stations.Count; ++i)
            {
                THGenericRegion station = stations[i];
                int stationNum;
                // A missing or unparsable StationNum leaves stationNum at 0. The values must run
                // from 0 to Count - 1 to fit the array.
                int.TryParse(station.GetMapObject().GetProperty("StationNum"), out stationNum);

                mStations[stationNum] = station;

                // Next we need to figure out the closest station
                Vector2 displacement = station.GetBounds().GetCenter() - THGame.GetGameplay().GetTrace().GetPosition();

                // Distance is measured from each station's center to Trace, and the nearest
                // station becomes the starting one.
                if (displacement.Length() < closestDistance)
                {
                    closestDistance = displacement.Length();
                    mCurrentStationIndex = stationNum;
                    mCurrentStation = station;
                }
            }

            // Facing right if the room's center is to the right of the station, left otherwise
            if (currentRoom.GetPixelBounds().Center.X > mCurrentStation.GetBounds().GetCenter().X)
            {
                mFacing = THFacingDirs.Right;
            }
            else
            {
                mFacing = THFacingDirs.Left;
            }

            // The art faces left when unflipped, so facing right needs a horizontal flip.
            // UpdateInternal repeats this mapping on every update.
            if (mFacing == THFacingDirs.Right)
            {
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mSprite.SetFlip(SpriteEffects.None);
            }

            // Snapping to the station's standing point makes GetCurrentStation return a whole
            // index when the first trip starts.
            mPosition = GetTargetPosition(mCurrentStation);
            mBasePosition = mPosition;

            mSprite.SetPosition(mPosition);
            mSprite.SetCameraFollowOffset(new Vector2(0, -160.0f));

        }

        public override void OnRoomDeactivate()
        {
            base.OnRoomDeactivate();
        }

        public override void OnHeroMount(THHero hero)
        {
            if (hero == THGame.GetGameplay().GetTrace()) // race condition -- if the hero goes directly to Oraca
            {
                base.OnHeroMount(hero);

                // While riding, both the render target scale and the camera's screen scale go to
                // 2. The render target is only changed when it is not already at 2.
                THCamera camera = THGame.GetGameplay().GetCamera();
                if (THGame.mGraphics.GetRenderTargetScale() != 2.0f)
                {
                    THGame.mGraphics.SetRenderTargetScale(2.0f);
                }
                camera.SetScreenScale(2.0f, 30.0f);

                GoToNextStation();
            }
        }

        public override void OnHeroDismount(THHero hero)
        {
            if (hero == THGame.GetGameplay().GetTrace()) // race condition -- if the hero goes directly to Oraca
            {
                base.OnHeroDismount(hero);

                THCamera camera = THGame.GetGameplay().GetCamera();
                camera.SetScreenScale(1.0f, 30.0f);

                // A walk in progress stops where it is. A running turn is left to finish, and TURN
                // then idles if no hero remains mounted.
                if (mState == THOracaState.WALK)
                {
                    EnterIdle();
                }
            }
        }

        void EnterIdle()
        {
            mSprite.PlayAnimation("Oraca", true);
            mState = THOracaState.IDLE;
        }

        void EnterTurn()
        {
            mSprite.PlayAnimation("OracaTurn", true);
            mState = THOracaState.TURN;
        }

        void EnterWalk()
        {
            mState = THOracaState.WALK;
            mSprite.PlayAnimation("OracaWalk", true);
        }

        /// <summary>
        /// Either chooses mTargetStation and enters WALK, or enters TURN and returns early without
        /// changing mTargetStation. Once the turn ends, UpdateInternal calls this again if a hero
        /// is still mounted. The end stations force the direction: at the last one the target is
        /// the one before it and the creature must face left, and at station 0 the target is 1 and
        /// it must face right.
        /// </summary>
        internal void GoToNextStation()
        {
            mOnRoute = true;

            float currentStation = GetCurrentStation();

            // Exact comparison works here because GetCurrentStation returns whole values as
            // converted ints.
            if (currentStation == mStations.Length - 1)
            {
                mTargetStationIndex = mStations.Length - 2;

                if (mFacing != THFacingDirs.Left)
                {
                    EnterTurn();
                    return;
                }
                else
                {
                    EnterWalk();
                }
            }
            else if (currentStation == 0)
            {
                mTargetStationIndex = 1;

                if (mFacing != THFacingDirs.Right)
                {
                    EnterTurn();
                    return;
                }
                else
                {
                    EnterWalk();
                }
            }
            else
            {
                // Between stations the rider's facing decides the direction. The TURN check stops
                // a turn that has just finished from starting another one straight away.
                if (mMountedHeroes != null && mMountedHeroes.Count > 0)
                {
                    if (mMountedHeroes[0].GetFacing() != mFacing && mState != THOracaState.TURN)
                    {
                        EnterTurn();
                        return;
                    }
                }

                if (mFacing == THFacingDirs.Right)
                {
                    mTargetStationIndex = (int)currentStation + 1;
                }
                else
                {
                    // Facing left from a fractional position, the floor station is the nearer one
                    // on the left: from 2.25 the target is 2, while from exactly 2.0 it is 1.
                    // Facing right, both 2.25 and 2.0 target 3.
                    if (currentStation % 1 > 0)
                    {
                        mTargetStationIndex = (int)currentStation;
                    }
                    else
                    {
                        mTargetStationIndex = (int)currentStation - 1;
                    }
                }

                EnterWalk();
            }

            mTargetStation = mStations[mTargetStationIndex];
        }

        /// <summary>
        /// The state machine runs only while the creature is alive, unpaused and not stunned by
        /// damage. The base update runs in every case.
        /// </summary>
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                if (mMountedHeroes != null && mMountedHeroes.Count > 0)
                {
                    // Any mounted hero other than the current gameplay hero is dismounted before
                    // the creature moves.
                    for (int i = 0; i < mMountedHeroes.Count; ++i)
                    {
                        THHero hero = mMountedHeroes[i];
                        if (hero != THGame.GetGameplay().GetHero())
                        {
                            OnHeroDismount(hero);
                        }
                    }
                }

                if (mDamageStunFrames == 0)
                {
                    switch (mState)
                    {
                        case THOracaState.WALK:

                            if (mFacing == THFacingDirs.Right)
                            {
                                mVelocity.X = RUN_SPEED;
                            }
                            else
                            {
                                mVelocity.X = -RUN_SPEED;
                            }

                            // The step is tested before it is taken. Arrival is therefore detected
                            // one step early, and X is snapped onto the target instead of
                            // overshooting it.
                            Vector2 nextPosition = mPosition + (mVelocity * elapsedFrames);
                            Vector2 target = GetTargetPosition(mTargetStation);

                            if (THUtil.IsEqualFloat(nextPosition.X, target.X, RUN_SPEED))
                            {
                                mOnRoute = false;

                                nextPosition.X = target.X;

                                mCurrentStationIndex = mTargetStationIndex;
                                mCurrentStation = mTargetStation;

                                // Stop

                                EnterIdle();
                            }

                            SetPosition(nextPosition);

                            // Footsteps, based on animation frames
                            if (mSprite.GetFrameIndex() != mSprite.GetPreviousFrameIndex())
                            {
                                if (mSprite.GetFrameIndex() == 1)
                                {
                                    mGallopSound.Play();
                                }
                            }

                            break;
                        case THOracaState.TURN:
                            {
                                // The facing only flips after the turn animation ends, so
                                // GoToNextStation sees the new facing when it picks the next
                                // target.
                                if (mSprite.IsFinished())
                                {
                                    if (mFacing == THFacingDirs.Right)
                                        mFacing = THFacingDirs.Left;
                                    else
                                        mFacing = THFacingDirs.Right;

                                    if (mMountedHeroes != null && mMountedHeroes.Count >= 1)
                                    {
                                        GoToNextStation();
                                    }
                                    else
                                    {
                                        EnterIdle();
                                    }
                                }
                            }
                            break;
                        case THOracaState.IDLE:
                            break;
                    }

                    if (mFacing == THFacingDirs.Right)
                    {
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }
                    else
                    {
                        mSprite.SetFlip(SpriteEffects.None);
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
