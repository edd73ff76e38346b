using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Tharsis.Core;
using log4net;

namespace WelveRex
{
    /// <summary>
    /// Game state for when character has died.
    /// </summary>
    class THDeathState : THGameState
    {
        /// <summary>
        /// Sub-states run in declaration order, except that a death with no fade to black starts at
        /// PAUSE1 and a death that stays in the room returns from NANOGATES_LEAVE without reaching
        /// FADE_IN_TO_TRACE.
        /// </summary>
        private enum THDeathSubState
        {
            FADE_OUT,
            PAUSE1,
            NANOGATES_SWIRL,
            NANOGATES_LEAVE,
            FADE_IN_TO_TRACE
        }

        // Different ways to handle the room change when you die.
        private enum THRoomChangeAction
        {
            FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL,
            FADE_TO_BLACK_DURING_NANOGATE_LEAVE,
            STAY_IN_ROOM
        }

        /// <summary>
        /// Durations are in frames, as counted by the elapsedFrames passed to Update; 30 frames is
        /// half a second at 60 frames per second.
        /// </summary>
        private const float FADE_DURATION = 30.0f;
        private const float PAUSE_DURATION1 = 60.0f;
        private const float NANOGATES_SWIRL_DURATION = 90.0f;
        private const float NANOGATES_LEAVE_DURATION = 90.0f;
        private const int NUM_TRACE_NANOGATES = 50;
        private const int NUM_DRONE_NANOGATES = 25;
        private const float NANOGATE_RADIUS = 8.0f;
        private const float NANOGATE_HEIGHT = 48.0f;
        /// <summary>
        /// ComputeWaveMotion takes this as the period, so every nanogate completes one lap of the
        /// circle per second.
        /// </summary>
        private const float NANOGATE_FREQUENCY = 1.0f; // # of seconds to do one swirl
        /// <summary>
        /// During NANOGATES_LEAVE this acceleration drives both the shared target's speed and each
        /// nanogate's steering.
        /// </summary>
        private const float TARGET_ACCELERATION = 0.5f;
        private const float TARGET_MIN_SPEED = 7.0f;
        private const float TARGET_MAX_SPEED = 12.0f;
        /// <summary>
        /// Foes closer to Trace than this distance are killed when Trace's room is reloaded after
        /// Drone dies.
        /// </summary>
        private const float CREATURE_KILL_RADIUS = 272.0f;

        #region local classes

        /// <summary>
        /// One particle of the death swarm, which steers toward a moving target with its own
        /// acceleration and speed cap.
        /// </summary>
        private class THNanogate
        {
            public static float MIN_ACCELERATION = .012f;
            public static float MAX_ACCELERATION = .04f;
            public static float MIN_SPEED = 1.0f;
            public static float MAX_SPEED = 4.0f;
            public THSprite mSprite;
            public Vector2 mVelocity;

            // these are randomized, slowest nanogates have the lowest values
            public float mAcceleration;
            public float mSpeed;

            public THNanogate(THSprite sprite)
            {
                this.mSprite = sprite;

                // Randomize acceleration
                float a = MAX_ACCELERATION - MIN_ACCELERATION;
                // The same random value sets both acceleration and speed, so a nanogate that
                // accelerates slowly is also slow at top speed, which keeps the swarm strung out.
                float r = (float)THGame.mGame.GetDateTimeRandom().NextDouble();
                this.mAcceleration = MIN_ACCELERATION + a * r;

                // Randomize speed
                a = MAX_SPEED - MIN_SPEED;
                // With r = 0.5 this gives an acceleration of 0.026 and a speed of 2.5.
                this.mSpeed = MIN_SPEED + a * r;
            }
        }

        #endregion

        private THRoom mSourceRoom;
        private THHero mCharacter;
        private THDeathSubState mSubState;
        public float mFadeDuration = FADE_DURATION;
        private float mFrameCount;
        private float mTotalElapsedFrames;
        public float mBrightness = 1.0f;
        private List<THNanogate> mNanogates;
        private Vector2 mNanogateSource;
        private Vector2 mNanogateTarget;
        private float mNanogateTargetSpeed;
        private THRoomChangeAction mRoomChangeAction;
        private float mNanogateDistanceCovered;
        /// <summary>
        /// The particle source sits at this offset from Trace's position; X is mirrored when Trace
        /// faces left.
        /// </summary>
        private Vector2 TRACE_HEAD_OFFSET = new Vector2(20, -3);

        public THDeathState(THRoom sourceRoom, THHero character)
        {
            this.mSourceRoom = sourceRoom;
            this.mCharacter = character;
        }

        public override void Initialize()
        {
            // Only a side effect of this call matters here, because the rectangle it returns is
            // discarded.
            mCharacter.GetWorldCollisionBounds().CreateBoundingRect();

            // The fade to black step happens for Trace still (at least for now).  However,
            // with Drone if Trace is in the same room where Drone dies, we skip the fade.
            // And if not in the same room, we do the fade during the nanogates leave step.
            mRoomChangeAction = THRoomChangeAction.FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL;
            // Drone's death keeps the music playing, and OnHeroDied is only called when the swarm
            // has to leave for another room.
            if (mCharacter == THGame.GetGameplay().GetDrone())
            {
                if ((THGame.GetGameplay().GetTrace().GetCurrentRoomName() == THGame.GetGameplay().GetCurrentRoom().GetName()) &&
                    (THGame.GetGameplay().GetTrace().GetCurrentAreaName() == THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName()))
                {
                    // Trace is in the same room, so there is no fade and no room change; the
                    // camera follows the swarm to Trace instead.
                    mRoomChangeAction = THRoomChangeAction.STAY_IN_ROOM;
                }
                else
                {
                    mRoomChangeAction = THRoomChangeAction.FADE_TO_BLACK_DURING_NANOGATE_LEAVE;
                    this.mSourceRoom.OnHeroDied();
                }
            }
            else
            {
                THGame.mGame.mAudio.SetMusicVolume(0.0f);
                this.mSourceRoom.OnHeroDied();
            }

            // The room stays frozen while this state runs; only the stay-in-room path of Update
            // unpauses it.
            this.mSourceRoom.SetFullyPaused(true);

            if (mRoomChangeAction == THRoomChangeAction.FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL)
            {
                this.mSubState = THDeathSubState.FADE_OUT;
                this.mBrightness = 1.0f;
            }
            else
            {
                // Without a fade out, mFrameCount starts at zero, so PAUSE1 ends on the first
                // update and the swarm appears at once.
                this.mSubState = THDeathSubState.PAUSE1;
            }

            mNanogates = new List<THNanogate>();

            base.Initialize();
        }

        /// <summary>
        /// Trace's particles start at its head and Drone's at its muzzle; any other character gets
        /// no particles and the swarm stays empty.
        /// </summary>
        internal void CreateNanogates()
        {
            int num = 0;
            this.mNanogateSource = Vector2.Zero;
            if (mCharacter == THGame.GetGameplay().GetTrace())
            {
                num = NUM_TRACE_NANOGATES;
                this.mNanogateSource = TRACE_HEAD_OFFSET;
                if (mCharacter.GetFacing() == THFacingDirs.Left)
                {
                    mNanogateSource.X = -mNanogateSource.X;
                }
                this.mNanogateSource += mCharacter.GetPosition();
            }
            else if (mCharacter == THGame.GetGameplay().GetDrone())
            {
                num = NUM_DRONE_NANOGATES;
                this.mNanogateSource = THGame.GetGameplay().GetDrone().GetMuzzlePos();
            }

            for (int i = 0; i < num; ++i)
            {
                THSprite sprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(),
                                               THGame.mGame.GetItemFactory().GetDefaultTexture());
                sprite.PlayAnimation("Nanogate0", true);
                sprite.SetLockToBeat(false);
                sprite.SetFrameIndex(THGame.mGame.GetDateTimeRandom().Next(0, sprite.GetKeyFrameCount()));
                sprite.SetPosition(this.mNanogateSource);
                // The green and blue channels borrow NUM_DRONE_NANOGATES (25), so changing the
                // Drone particle count also changes the red tint.
                sprite.SetTint(new Color(254, NUM_DRONE_NANOGATES, NUM_DRONE_NANOGATES, 255));
                mNanogates.Add(new THNanogate(sprite));
            }
        }

        /// <summary>
        /// distanceLerp is 0 during the swirl; during the leave step it ranges from 0 to 1 and
        /// pulls every particle toward the target until, at 1, they all share its position.
        /// </summary>
        internal void UpdateNanogates(float elapsedFrames, Vector2 target, float distanceLerp)
        {
            for (int i = 0; i < mNanogates.Count; ++i)
            {
                THNanogate nanogate = mNanogates[i];

                // Compute wavy motion around a circle.  Each nanogate will have difference phase to space them
                // out along the circle.
                float phase = (float)i / (float)(mNanogates.Count);
                // The phase spans 0 to 2 across the list, so with 50 nanogates consecutive ones
                // are 0.04 apart.
                phase *= 2.0f;
                Vector2 wave = THGameObject.ComputeWaveMotion(-this.mTotalElapsedFrames, phase, 
                                                              NANOGATE_FREQUENCY, 1.0f, 
                                                              NANOGATE_RADIUS, NANOGATE_RADIUS);
                Vector2 nanogateTarget = target + wave;

                Vector2 guide = nanogateTarget - nanogate.mSprite.GetPosition();
                // Steering grows with distance, and the length clamp below caps the velocity at
                // the nanogate's own speed.
                nanogate.mVelocity += guide * nanogate.mAcceleration * elapsedFrames;
                float len = nanogate.mVelocity.Length();
                if (len > nanogate.mSpeed)
                {
                    nanogate.mVelocity /= len;
                    nanogate.mVelocity *= nanogate.mSpeed;
                }
                Vector2 newPos = nanogate.mSprite.GetPosition() + (nanogate.mVelocity * elapsedFrames);

                // Used during NANOGATES_LEAVE step only
                if (distanceLerp > 0.0f)
                {
                    newPos = Vector2.Lerp(newPos, target, distanceLerp);
                }
                nanogate.mSprite.SetPosition(newPos);
                nanogate.mSprite.Update(elapsedFrames);
            }
        }

        // Nanogates move toward nanogate reclaim source - changed for Drone, if she is going to be in
        // the Trace room then steer toward the drone, otherwise steer toward trace.
        private Vector2 ComputeNanogateDestPos()
        {
            Vector2 source = Vector2.Zero;
            if (mCharacter == THGame.GetGameplay().GetTrace())
            {
                if (THGame.GetGameplay().GetSecretAreaActive())
                {
                    THSecretArea secretArea = THGame.GetGameplay().GetCurrentSecretArea();
                    // This uses the first secret world door of the active secret area, so that
                    // list must not be empty.
                    THCollidable bounds = secretArea.GetSecretWorldDoors()[0].GetDoorBounds();
                    source = bounds.GetCenter();
                }
                else
                {
                    source = THGame.mGame.GetCurrentSave().mSaveRoomPos;

                    // Shift save room position by area info position to get in "world coordinates" (save coordinates are local to save area).
                    THAreaInfo saveInfo = THGame.mGame.GetGameConstants().GetAreaInfo(THGame.mGame.GetCurrentSave().mSaveArea);
                    // An area with no area info adds no offset, so the position is left in that
                    // area's local coordinates.
                    if (saveInfo != null)
                    {
                        source.X += saveInfo.mX;
                        source.Y += saveInfo.mY;
                    }

                    // Shift save to be relative to the position in the current room, because we also shifted the destination position by this amount.
                    THAreaInfo currentInfo = THGame.mGame.GetGameConstants().GetAreaInfo(THGame.GetGameplay().GetCurrentArea().GetName());
                    if (currentInfo != null)
                    {
                        source.X -= currentInfo.mX;
                        source.Y -= currentInfo.mY;
                    }
                }
            }
            else if (mCharacter == THGame.GetGameplay().GetDrone())
            {
                THTrace trace = THGame.GetGameplay().GetTrace();
                THDrone drone = THGame.GetGameplay().GetDrone();

                // If we were in a secret area, old behavior was to move towards the secret area's secret door always, now try to
                // take them out if their in a new area.
                if (THGame.GetGameplay().GetSecretAreaActive() && trace.GetCurrentAreaName() != THGame.GetGameplay().GetCurrentSecretArea().GetName())
                {
                    THSecretArea secretArea = THGame.GetGameplay().GetCurrentSecretArea();
                    source = secretArea.GetSecretWorldDoors()[0].GetDoorBounds().GetCenter();
                }
                // If you die while you're standing at the secret world door, the atlas is running, and you didn't change areas, assume you're
                // still there let nanogates target that secret world door, or would be weird.  If you changed areas don't do this or you
                // end up with nanogates zooming into your pos that you can get trapped in.
                else if (!THGame.GetGameplay().GetSecretAreaActive() && trace.GetCurrentAreaName().Contains("Secret"))
                {
                    // Work out name of default *non-secret* version of trace area and see if it's different from the drone area.
                    int secretIndex = trace.GetCurrentAreaName().IndexOf("Secret");
                    // The non-secret area name is everything before "Secret"; for "XSecretY" that
                    // gives "X".
                    string defaultArea = trace.GetCurrentAreaName().Substring(0, secretIndex);

                    if (defaultArea != drone.GetCurrentAreaName())
                    {
                        // Get trace pos
                        source = trace.GetMuzzlePos();
                	    // Shift trace by its area info position to get in "world coordinates" (secret area bounds are local to each area).
		                THAreaInfo traceInfo = THGame.mGame.GetGameConstants().GetAreaInfo(defaultArea);
                        if (traceInfo != null)
                        {
                            source.X += traceInfo.mX;
                            source.Y += traceInfo.mY;
                        }

                        // Shift so it's relative to the position in the current room, because drone attractor pos will get shifted by this later.
		                THAreaInfo droneInfo = THGame.mGame.GetGameConstants().GetAreaInfo(drone.GetCurrentAreaName());
		                if (droneInfo != null)
                        {
                            source.X -= droneInfo.mX;
                            source.Y -= droneInfo.mY;
                        }
                    }
                    // Otherwise we were still in the same area so trace move towards the secret area door nearest to the drone's death pos.
                    else
                    {
                        THAreaMap area = THGame.GetGameplay().GetCurrentArea();
                        List<THSecretWorldEntrance> entrances = area.GetSecretWorldDoors();
                        // If the area has no secret world doors, the swarm flies to the origin of
                        // the room's coordinates.
                        float shortestLen = Single.MaxValue;
                        Vector2 nearestDoorPos = Vector2.Zero;
                        foreach (THSecretWorldEntrance entrance in entrances)
                        {
                            float len = (drone.GetPosition() - entrance.GetDoorBounds().mCenter).Length();
                            if (len < shortestLen)
                            {
                                shortestLen = len;
                                nearestDoorPos = entrance.GetDoorBounds().mCenter;
                            }
                        }

                        source = nearestDoorPos;
                    }
                }
                // Move towards trace because she's in a normal area.
                else
                {
                    // Get trace position
                    source = trace.GetMuzzlePos();

		            // Shift trace by its area info position to get in "world coordinates" (secret area bounds are local to each area).
		            THAreaInfo traceInfo = THGame.mGame.GetGameConstants().GetAreaInfo(trace.GetCurrentAreaName());
                    if (traceInfo != null)
                    {
                        source.X += traceInfo.mX;
                        source.Y += traceInfo.mY;
                    }

                    // Shift so it's relative to the position in the current room, because drone attractor pos will get shifted by this later.
		            THAreaInfo droneInfo = THGame.mGame.GetGameConstants().GetAreaInfo(drone.GetCurrentAreaName());
		            if (droneInfo != null)
                    {
                        source.X -= droneInfo.mX;
                        source.Y -= droneInfo.mY;
                    }
                }                    
            }

            return source;
        }

        /// <summary>
        /// Returns false when the state is finished. Most sub-states count mFrameCount down;
        /// FADE_OUT and FADE_IN_TO_TRACE count it up.
        /// </summary>
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mTotalElapsedFrames += elapsedFrames;

            switch (this.mSubState)
            {
                case THDeathSubState.FADE_OUT:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < FADE_DURATION)
                    {
                        float p = mFrameCount / FADE_DURATION;
                        mBrightness = 1.0f - p;
                    }
                    else
                    {
                        mBrightness = 0.0f;
                        // The fade-out counter is reused as the countdown for the pause.
                        mFrameCount = PAUSE_DURATION1;
                        mSubState = THDeathSubState.PAUSE1;
                    }
                    break;

                case THDeathSubState.PAUSE1:         
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        CreateNanogates();
                        THGame.mGame.mAudio.mNanogateSwirlSound.Play();
                        // The swarm circles a point NANOGATE_HEIGHT above where the particles
                        // spawned, and the leave path also starts from that raised point.
                        mNanogateSource.Y -= NANOGATE_HEIGHT;
                        mNanogateTarget = mNanogateSource;
                        mFrameCount = NANOGATES_SWIRL_DURATION;
                        mSubState = THDeathSubState.NANOGATES_SWIRL;
                    }
                    break;

                case THDeathSubState.NANOGATES_SWIRL:
                    mFrameCount -= elapsedFrames;
                    UpdateNanogates(elapsedFrames, mNanogateTarget, 0.0f);
                    if (mFrameCount <= 0.0f)
                    {
                        for (int i = 0; i < mNanogates.Count; ++i)
                        {
                            mNanogates[i].mAcceleration = TARGET_ACCELERATION;
                            float speedRange = TARGET_MAX_SPEED - TARGET_MIN_SPEED;
                            // Speeds are spread evenly across the list, from 7 at index 0 up to
                            // just under 12 for the last nanogate, so the swarm stretches into a
                            // trail during the leave.
                            mNanogates[i].mSpeed = ((float)i / (float)(mNanogates.Count)) * speedRange + TARGET_MIN_SPEED;
                        }

                        if (this.mRoomChangeAction == THRoomChangeAction.STAY_IN_ROOM)
                        {
                            THGame.GetGameplay().GetCamera().SetPositionSmoothing(FADE_DURATION);
                            // The camera follows nanogate 0, the slowest, so the screen trails the
                            // swarm toward Trace.
                            THGame.GetGameplay().GetCamera().Follow(mNanogates[0].mSprite);
                        }

                        THGame.mGame.mAudio.mNanogateLeaveSound.Play();

                        mFrameCount = NANOGATES_LEAVE_DURATION;
                        mSubState = THDeathSubState.NANOGATES_LEAVE;
                    }
                    break;

                case THDeathSubState.NANOGATES_LEAVE:
                    mFrameCount -= elapsedFrames;

                    // The destination is computed again every frame, so the swarm keeps chasing it
                    // if it moves.
                    Vector2 nanogateDest = ComputeNanogateDestPos();

                    Vector2 guide = nanogateDest - mNanogateSource;
                    // If the destination equals the source, this length is zero and both Normalize
                    // and the division below get zero input.
                    float distToHero = guide.Length();
                    guide.Normalize();

                    // Speed up as we get closer
                    mNanogateTargetSpeed += TARGET_ACCELERATION * elapsedFrames;
                    if (mNanogateTargetSpeed > TARGET_MAX_SPEED)
                    {
                        mNanogateTargetSpeed = TARGET_MAX_SPEED;
                    }

                    // Speed starts at zero and rises by 0.5 per frame up to 12, so the target
                    // covers 0.25, then 0.75, then 1.5 units in its first frames.
                    mNanogateDistanceCovered += mNanogateTargetSpeed * elapsedFrames;
                    if (mNanogateDistanceCovered > distToHero)
                    {
                        mNanogateDistanceCovered = distToHero;
                    }

                    // Percent of the way from start to finish, from 0 - 1
                    float distanceLerp = mNanogateDistanceCovered / distToHero;

                    // Move directly toward hero, but keep the spread.  When they're 100% of the way to the hero,
                    // make them all at the same position.
                    mNanogateTarget = mNanogateSource + guide * mNanogateDistanceCovered;
                    UpdateNanogates(elapsedFrames, mNanogateTarget, distanceLerp);

                    if (this.mRoomChangeAction == THRoomChangeAction.FADE_TO_BLACK_DURING_NANOGATE_LEAVE)
                    {
                        // Brightness follows whichever is lower: the time left or the distance
                        // still to cover, so the screen is black on arrival even if time remains.
                        float frac = mFrameCount / NANOGATES_LEAVE_DURATION;
                        frac = Math.Min(frac, 1.0f - distanceLerp);
                        mBrightness = frac;
                    }

                    // End when either the time has expired or they have all reached the hero.
                    if (mFrameCount <= 0.0f || distanceLerp >= 1.0f)
                    {
                        mBrightness = 0.0f;
                        // Render and camera scale are reset before any area is loaded.
                        THGame.mGraphics.SetRenderTargetScale(1.0f);
                        THGame.GetGameplay().mCamera.SetScreenScale(1.0f);

                        if (mCharacter == THGame.GetGameplay().GetTrace())
                        {
                            // The load happens before the position is set so Trace never appears
                            // for a frame at the spot where it died.
                            THRoom room = THGame.GetGameplay().LoadArea(mCharacter, THGame.mGame.GetCurrentSave().mSaveArea, THGame.mGame.GetCurrentSave().mSaveRoom);
                            THGame.mGame.mAudio.SetMusicVolume(1.0f);

                            // Trace appears at save station position, so put him in the room do before we spawn at
                            // a dirty location.  Otherwise, he'll flash at whereever he died before teleporting.
                            THSaveStation saveStation = room.GetSaveStation();
                            RectangleF bounds = saveStation.GetWorldCollisionBounds().CreateBoundingRect();
                            Vector2 traceSpawn = bounds.GetBottomCenter();
                            mCharacter.SetPosition(traceSpawn);

                            // Restore hit points to their max values.
                            THGame.mGame.GetCurrentSave().RestoreHitPoints();

                            // Activate save station for trace.
                            THGame.mGame.AddUIState(new THSaveStationLoadState(mCharacter, null, true));
                            mCharacter.SetPaused(true);
                            mCharacter.SetInputPaused(true);
                            // The save station load state takes over from here, with Trace paused
                            // until that state releases it.
                            return false;
                        }
                        else if (mCharacter == THGame.GetGameplay().GetDrone())
                        {
                            // The particles are cleared so they are not drawn over Trace's room
                            // while it fades in.
                            this.mNanogates.Clear();
                            mCharacter.SetPaused(true);
                            mCharacter.SetInputPaused(true);
                            THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

                            // Load the new area where trace was at last (if different).
                            if (mRoomChangeAction != THRoomChangeAction.STAY_IN_ROOM)
                            {
                                // Smoothing is turned off so the camera jumps straight to Trace in
                                // the newly loaded room rather than panning across.
                                THGame.GetGameplay().mCamera.SetPositionSmoothing(0.0f);
                                THGame.GetGameplay().mCamera.Follow(THGame.GetGameplay().GetTrace().GetSprite());
                                string areaName = THGame.GetGameplay().GetTrace().GetCurrentAreaName();
                                string roomName = THGame.GetGameplay().GetTrace().GetCurrentRoomName();

                                // Strip "Secret" from area name - storing it so then we can load team again.
                                string secretAreaName = null;
                                if (areaName.Contains("Secret"))
                                {
                                    secretAreaName = areaName;
                                    int secretIndex = areaName.IndexOf("Secret");
                                    areaName = areaName.Substring(0, secretIndex);
                                }

                                THRoom sourceRoom = null;
                                // If they had been in a secret area, load the vanilla area first, then the secret area so the connection objects
                                // get set up properly.  If we skip that step, we get a crash when loading the secret area, then returning to the vanilla
                                // one, because none of the connections back to the secret area are hooked up.
                                if (secretAreaName != null)
                                {
                                    // The non-secret area has to be loaded before the secret one
                                    // so the connections back from the secret area are hooked up.
                                    THAreaMap vanillaArea = THGame.GetGameplay().LoadAreaOnly(THGame.GetGameplay().GetTrace(), areaName);
                                	THSecretArea secretArea = vanillaArea.GetSecretArea(secretAreaName);
                                    sourceRoom = secretArea.GetRoom(roomName);
                                    THGame.GetGameplay().SetCurrentSecretArea(secretArea);
                                    THGame.GetGameplay().LoadRoom(secretArea, THGame.GetGameplay().GetTrace(), roomName);

                                    // For Crevix, add the pixelation effect back because that's the astral plane
                                    THGame.mGraphics.SetCRTEffectAmount(1.5f, 0.0f);
                                }
                                else
                                {
                                    sourceRoom = THGame.GetGameplay().LoadArea(THGame.GetGameplay().GetTrace(), areaName, roomName);

                                    // If we're not a secret area and we're in the atlas, remove the "astral" shader effect from Crevix
                                    if (THGame.GetGameplay().GetSecretAreaActive() && THGame.GetGameplay().GetTrace().GetCurrentAreaName() != THGame.GetGameplay().GetCurrentSecretArea().GetName())
                                    {
                                        THGame.GetGameplay().SetCurrentSecretArea(null);
                                        THGame.mGraphics.SetCRTEffectAmount(0.0f, 0.0f);
                                    }                                
                                }

                                // When drone dies any baddies in the room where Trace is at that moment are instantly destroyed in order to prevent
                                // players from luring the ship
								// Also, in the astral plane these glitch creatures will emerge from the walls and not despawn.  The player
								// won't be able to attack them, but whatever.
                                List<THGameObject> creatures = sourceRoom.GetCreatures();
                                // Bosses are skipped; every other object in the room is cast to
                                // THCreature and killed only if it is a foe within
                                // CREATURE_KILL_RADIUS of Trace.
                                foreach (THGameObject gameObj in creatures)
                                {
                                    if (!(gameObj is THBoss))
                                    {
                                        THCreature creature = (THCreature)gameObj;
                                        if (creature.GetAllegiance() == THAllegiance.FOE)
                                        {
                                            Vector2 diff = gameObj.GetPosition() - THGame.GetGameplay().GetTrace().GetPosition();
                                            if (diff.Length() < CREATURE_KILL_RADIUS)
                                            {
                                                gameObj.SetDead();
                                            }
                                        }
                                    }
                                }

                                mFrameCount = 0.0f;
                                mSubState = THDeathSubState.FADE_IN_TO_TRACE;
                            }
                            // If current room was same as trace, stay in room and open trace shield back up and we're done.
                            else
                            {
                                // The same room stays loaded, so the camera pans smoothly to Trace
                                // and control passes straight back to it without a fade.
                                THGame.GetGameplay().GetCamera().SetPositionSmoothing(FADE_DURATION);
                                THGame.GetGameplay().GetCamera().Follow(THGame.GetGameplay().GetTrace().GetSprite());
                                THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
                                this.mSourceRoom.SetFullyPaused(false);
                                
                                THGame.GetGameplay().SetHero(THGame.GetGameplay().GetTrace());
                                THGame.GetGameplay().GetTrace().SetInputPaused(false);
                                THGame.GetGameplay().GetTrace().ActivateForceShield(false);
                                return false;
                            }                           
                        }
                    }
                    break;

                case THDeathSubState.FADE_IN_TO_TRACE:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < FADE_DURATION)
                    {
                        float p = mFrameCount / FADE_DURATION;
                        mBrightness = p;
                    }
                    else
                    {
                        THGame.GetGameplay().SetHero(THGame.GetGameplay().GetTrace());
                        THGame.GetGameplay().GetTrace().SetInputPaused(false);
                        THGame.GetGameplay().GetTrace().ActivateForceShield(false);
                        mBrightness = 1.0f;
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            Rectangle bounds = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

            // Full brightness draws no overlay; otherwise a black quad is laid over the screen,
            // opaque when brightness is 0.
            if (mBrightness < 1.0f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred,
                                  BlendState.NonPremultiplied,
                                  SamplerState.PointClamp,
                                  DepthStencilState.None,
                                  RasterizerState.CullNone);
                // Lerping from black to transparent at brightness 0.25 gives an overlay at 75
                // percent opacity.
                Color color = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), bounds, color);
                spriteBatch.End();
            }

            // Draw nanogates
            THCamera camera = THGame.GetGameplay().GetCamera();
            Effect basicEffect = THGame.mGame.GetSpriteEffect();
            // The nanogates are drawn additively with the camera's viewport, so they glow on top
            // of the black overlay.
            basicEffect.CurrentTechnique = basicEffect.Techniques["TintedAdditiveTechnique"];
            THGame.mGraphics.SetEffectViewport(basicEffect, camera);
            spriteBatch.Begin(SpriteSortMode.Immediate,
                              BlendState.Additive,
                              SamplerState.PointClamp,
                              DepthStencilState.None,
                              RasterizerState.CullNone,
                              basicEffect);
            foreach (THNanogate nanogate in mNanogates)
            {
                nanogate.mSprite.Draw(spriteBatch);
            }
            spriteBatch.End();

            // The dead character is drawn after the overlay, so it stays visible while the screen
            // goes dark.
            mCharacter.Draw(spriteBatch, camera, THGame.GetGameplay().GetTraceEffect());

            return (base.Draw(spriteBatch));
        }
    }
}
