/*
 * Plays the death sequence for the hero, either Trace or the drone, as a game state that runs its
 * own sub-state machine on each update. Initialize picks one of three room change actions from who
 * died and whether the drone shares Trace's room, and that choice sets both the first sub-state
 * and when the screen darkens. Update fades out, pauses, spawns red nanogate particles at the
 * body, swirls them in a helix, and then flies them toward a destination that
 * ComputeNanogateDestPos recomputes every frame. At the end Trace is reloaded at his save station,
 * or a drone death hands control back to Trace, loading his room and fading back in when needed.
 * Draw darkens the scene by mBrightness, then draws the nanogates and the dead character on top.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex {
    //////////////////////////////////////////////////////////////////////
    class THDeathState : THGameState {
        //////////////////////////////////////////////////////////////////////
        private class THNanogate {
            /// <summary>
            /// Picks one random fraction and uses it for both ranges, so a particle's speed cap
            /// scales with its acceleration: a fraction of 0.5 gives acceleration 0.012 + 0.028 *
            /// 0.5 = 0.026 and speed 1 + 3 * 0.5 = 2.5.
            /// </summary>
            public THNanogate(THSprite sprite) {                
                mSprite = sprite;

                float range = MAX_ACCELERATION - MIN_ACCELERATION;
                float randPercent = (float)THGame.mGame.GetDateTimeRandom().NextDouble();
                mAcceleration = MIN_ACCELERATION + range * randPercent;

                range = MAX_SPEED - MIN_SPEED;
                mSpeed = MIN_SPEED + range * randPercent;
            }

            public THSprite mSprite;
            /// <summary>
            /// Starts at zero and is steered toward the particle's helix slot in UpdateNanogates.
            /// </summary>
            public Vector2 mVelocity;
            /// <summary>
            /// Gain applied to the distance to the slot each frame; the swirl uses the random
            /// value, and the leave phase overwrites it with TARGET_ACCELERATION.
            /// </summary>
            public float mAcceleration;
            /// <summary>
            /// Cap on the velocity length in units per frame; the leave phase overwrites it as
            /// well.
            /// </summary>
            public float mSpeed;

            /// <summary>
            /// Ranges for the random values picked in the constructor.
            /// </summary>
            public static float MIN_ACCELERATION = 0.012f;
            public static float MAX_ACCELERATION = 0.04f;

            public static float MIN_SPEED = 1f;
            public static float MAX_SPEED = 4.0f;
        }

        //////////////////////////////////////////////////////////////////////
        enum THDeathSubState {
            /// <summary>
            /// Played in this order; Initialize starts at FADE_OUT only when the screen darkens
            /// before the swirl and otherwise at PAUSE1, and FADE_IN_TO_TRACE is reached only after
            /// a drone death away from Trace's room.
            /// </summary>
            FADE_OUT,
            PAUSE1,
            NANOGATES_SWIRL,
            NANOGATES_LEAVE,
            FADE_IN_TO_TRACE
        };

        enum THRoomChangeAction {
            /// <summary>
            /// Any death other than the drone's: darken first, then swirl.
            /// </summary>
            FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL,
            /// <summary>
            /// Drone died away from Trace: darken while the nanogates leave, then load Trace's
            /// room.
            /// </summary>
            FADE_TO_BLACK_DURING_NANOGATE_LEAVE,
            /// <summary>
            /// Drone died in Trace's room: no room load, and the camera follows the nanogates back
            /// to Trace.
            /// </summary>
            STAY_IN_ROOM
        }

        //////////////////////////////////////////////////////////////////////
        private const float FADE_DURATION = 30;

        /// <summary>
        /// Durations are in frames, counted with the elapsedFrames passed to Update.
        /// </summary>
        private const float PAUSE_DURATION1 = 60;

        private const float NANOGATES_SWIRL_DURATION = 90;

        private const float NANOGATES_LEAVE_DURATION = 90;
        /// <summary>
        /// Offset from Trace's position where his nanogates spawn when he faces right; X is
        /// mirrored when he faces left.
        /// </summary>
        private Vector2 TRACE_HEAD_OFFSET = new Vector2(20, -3);

        private const int NUM_TRACE_NANOGATES = 50;
        private const int NUM_DRONE_NANOGATES = 25;

        /// <summary>
        /// Helix radius and frequency are passed to ComputeWaveMotion; NANOGATE_HEIGHT lifts the
        /// swirl centre above the spawn point.
        /// </summary>
        private const float NANOGATE_RADIUS = 8f;
        private const float NANOGATE_HEIGHT = 48f;
        private const float NANOGATE_FREQUENCY = 1f;

        /// <summary>
        /// In the leave phase each particle's acceleration becomes TARGET_ACCELERATION and its
        /// speed cap is spread between the min and max; the moving target also gains
        /// TARGET_ACCELERATION per frame, up to TARGET_MAX_SPEED.
        /// </summary>
        private const float TARGET_ACCELERATION = 0.5f;
        private const float TARGET_MIN_SPEED = 7.0f;
        private const float TARGET_MAX_SPEED = 12.0f;
        
        /// <summary>
        /// Non-boss foes closer than this to Trace are killed when his room is loaded after a drone
        /// death.
        /// </summary>
        private const float CREATURE_KILL_RADIUS = 272.0f; // 34 * 8

        //////////////////////////////////////////////////////////////////////
        private THRoom mSourceRoom;
        private THHero mCharacter;

        private THDeathSubState mSubState;
        /// <summary>
        /// Counts up during the fades and down during PAUSE1, NANOGATES_SWIRL and NANOGATES_LEAVE,
        /// and is set again at each sub-state change.
        /// </summary>
        private float mFrameCount;
        /// <summary>
        /// Never reset; its negation is the phase input for the helix, so the swirl keeps turning
        /// across sub-states.
        /// </summary>
        private float mTotalElapsedFrames;

        private List<THNanogate> mNanogates;
        /// <summary>
        /// Spawn point, later raised by NANOGATE_HEIGHT; the leave path is measured from this
        /// raised point.
        /// </summary>
        private Vector2 mNanogateSource;
        /// <summary>
        /// Moving centre of the helix: fixed during the swirl and advanced along the path during
        /// the leave.
        /// </summary>
        private Vector2 mNanogateTarget;
        /// <summary>
        /// Starts at zero and grows on each leave frame.
        /// </summary>
        private float mNanogateTargetSpeed;

        private THRoomChangeAction mRoomChangeAction;

        /// <summary>
        /// Distance travelled along the path, capped at the path length so that distanceLerp never
        /// goes above 1.
        /// </summary>
        private float mNanogateDistanceCovered;

        /////////////////////////////////////////////////////////////////////
        public float mFadeDuration = FADE_DURATION;
        /// <summary>
        /// A value of 1 shows the scene normally, and 0 covers it fully with black in Draw.
        /// </summary>
        public float mBrightness = 1.0f;

        //////////////////////////////////////////////////////////////////////
        public THDeathState(THRoom sourceRoom, THHero character) {
            mSourceRoom = sourceRoom;
            mCharacter = character;
        }

        //////////////////////////////////////////////////////////////////////
        public override void Initialize() {
            // Force the bounds to be created so that they're not created later when next
            // room loads and causes a runtime stall.
            mCharacter.GetWorldCollisionBounds().CreateBoundingRect();            
            
            // Default for any character other than the drone.
            mRoomChangeAction = THRoomChangeAction.FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL;

            if (mCharacter == THGame.GetGameplay().GetDrone()) {                
                THTrace trace = THGame.GetGameplay().GetTrace();
                THRoom drone_room = THGame.GetGameplay().GetCurrentRoom();

                // Both the room name and the area name must match, so the same room name in
                // another area counts as a different place.
                if ((trace.GetCurrentRoomName() == drone_room.GetName()) && (trace.GetCurrentAreaName() == drone_room.GetAreaMap().GetName())) {
                    mRoomChangeAction = THRoomChangeAction.STAY_IN_ROOM;
                }
                else {
                    // Only drone deaths away from Trace notify the room; STAY_IN_ROOM skips
                    // OnHeroDied, and neither drone case touches the music volume.
                    mRoomChangeAction = THRoomChangeAction.FADE_TO_BLACK_DURING_NANOGATE_LEAVE;
                    mSourceRoom.OnHeroDied();
                }
            }
            else {
                // Shut off the background music.
                THGame.mGame.mAudio.SetMusicVolume(0.0f);
                mSourceRoom.OnHeroDied();
            }

            // Paused in every case; only the STAY_IN_ROOM ending unpauses it.
            mSourceRoom.SetFullyPaused(true);                        

            if (mRoomChangeAction == THRoomChangeAction.FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL) {
                mSubState = THDeathSubState.FADE_OUT;
                mBrightness = 1.0f;
            }
            else {
                // Drone deaths skip FADE_OUT, so the screen is not darkened before the swirl.
                mSubState = THDeathSubState.PAUSE1;
            }

            // Stays empty until PAUSE1 ends, so Draw has no particles to show before then.
            mNanogates = new List<THNanogate>();
            
            base.Initialize();
        }

        //////////////////////////////////////////////////////////////////////
        internal void CreateNanogates() {
            // Any character other than Trace or the drone gets no particles and a zero source.
            int numNanogates = 0;
            mNanogateSource = Vector2.Zero;

            if (mCharacter == THGame.GetGameplay().GetTrace()) {
                numNanogates = NUM_TRACE_NANOGATES;
                mNanogateSource = TRACE_HEAD_OFFSET;

                // Example: offset (20, -3) with Trace at (100, 200) facing left gives (-20, -3) +
                // (100, 200) = (80, 197).
                if (mCharacter.GetFacing() == THFacingDirs.Left) {
                    mNanogateSource.X = -mNanogateSource.X;
                }

                mNanogateSource += mCharacter.GetPosition();
            }
            else if (mCharacter == THGame.GetGameplay().GetDrone()) {
                numNanogates = NUM_DRONE_NANOGATES;
                // Gets the position of the gun so the nanogates appear to come out of the gun
                mNanogateSource = THGame.GetGameplay().GetDrone().GetMuzzlePos();
            }

            for (int i = 0; i < numNanogates; ++i) {
                // Each particle gets its own sprite, built from the item factory's default sprite
                // data and texture.
                THSprite nanogateSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
                nanogateSprite.PlayAnimation("Nanogate0", true);
                nanogateSprite.SetLockToBeat(false);
				// The random start frame lies in [0, key frame count - 1], so the particles do not
				// animate in step.
				nanogateSprite.SetFrameIndex(THGame.mGame.GetDateTimeRandom().Next(0, nanogateSprite.GetKeyFrameCount()));
                nanogateSprite.SetPosition(mNanogateSource);
                // Red tint; Draw renders these sprites with additive blending.
                nanogateSprite.SetTint(new Color(254, 25, 25, 255));

                mNanogates.Add(new THNanogate(nanogateSprite));                
            }
        }
        
        //////////////////////////////////////////////////////////////////////
        internal void UpdateNanogates(float elapsedFrames, Vector2 target, float distanceLerp) {            
            // Steers every particle toward its own slot on a helix around target. The swirl calls
            // this with distanceLerp 0, and the leave calls it with the fraction of the path
            // covered.
            for (int i = 0; i < mNanogates.Count; ++i) {

                THNanogate nanogate = mNanogates[i];

                // i / Count lies in [0, 1), so after doubling the phases cover [0, 2) and are
                // evenly spaced.
                float pct = (float)i / (float)mNanogates.Count;
                pct *= 2; // go around the helix twice
                // The first argument is the negated running frame total and the second is the
                // particle's phase fraction; the same radius is used on both axes.
                Vector2 offset = THGameObject.ComputeWaveMotion(-mTotalElapsedFrames, pct, NANOGATE_FREQUENCY, 1f, NANOGATE_RADIUS, NANOGATE_RADIUS);

                Vector2 targetPos = target + offset;
                
                Vector2 pos = nanogate.mSprite.GetPosition();
                Vector2 targetVel = targetPos - pos;
                // The pull grows with the distance to the slot, like a spring with no damping
                // term; the speed cap below is what bounds the motion.
                nanogate.mVelocity += targetVel * (float)nanogate.mAcceleration * elapsedFrames;

                float velLen = nanogate.mVelocity.Length();

                // Example: velocity (3, 4) has length 5, and with mSpeed 2.5 it is scaled to (1.5,
                // 2).
                if (velLen > nanogate.mSpeed) {
                    nanogate.mVelocity /= velLen;
                    nanogate.mVelocity *= (float)nanogate.mSpeed;
                }                

                Vector2 newPos = pos;
                newPos += nanogate.mVelocity * elapsedFrames;

                // During the leave the particle is also pulled toward the bare target, not its
                // helix slot, by the fraction of the path covered, so the helix collapses onto one
                // point near the end: newPos (0, 0), target (10, 0) and distanceLerp 0.5 give (5,
                // 0). Only the position is moved; mVelocity keeps its value.
                if (distanceLerp > 0) {
                    Vector2 lerpTargetPos = Vector2.Lerp(newPos, target, distanceLerp);
                    nanogate.mSprite.SetPosition(lerpTargetPos);
                }
                else {
                    nanogate.mSprite.SetPosition(newPos);
                }

                nanogate.mSprite.Update(elapsedFrames);
            }
        }

        //////////////////////////////////////////////////////////////////////
        private Vector2 ComputeNanogateDestPos() {
            // Returns the end of the leave path in the coordinates of the dying character's
            // current area. Update calls this on every leave frame, so a moving destination is
            // followed. For other characters it returns Vector2.Zero.
            Vector2 destPos = Vector2.Zero;

            if (mCharacter == THGame.GetGameplay().GetTrace()) {
                if (THGame.GetGameplay().GetSecretAreaActive()) {
                    // Trace inside a secret area heads for its first secret world door.
                    destPos = THGame.GetGameplay().GetCurrentSecretArea().GetSecretWorldDoors()[0].GetDoorBounds().GetCenter();
                }
                else {
                    // The save position is converted to the current area by adding the save area's
                    // offset and subtracting the current area's: save (100, 50), save area offset
                    // (1000, 0) and current area offset (600, 0) give (500, 50). A missing
                    // AreaInfo skips that offset.
                    destPos = THGame.mGame.GetCurrentSave().mSaveRoomPos;

                    THAreaInfo saveInfo = THGame.mGame.GetGameConstants().GetAreaInfo(THGame.mGame.GetCurrentSave().mSaveArea);
                    if (saveInfo != null) {
                        destPos.X += saveInfo.mX;
                        destPos.Y += saveInfo.mY;
                    }

                    THAreaInfo currentInfo = THGame.mGame.GetGameConstants().GetAreaInfo(THGame.GetGameplay().GetCurrentArea().GetName());
                    if (currentInfo != null) {
                        destPos.X -= currentInfo.mX;
                        destPos.Y -= currentInfo.mY;
                    }
                }
            }
            else if (mCharacter == THGame.GetGameplay().GetDrone()) {
                THTrace trace = THGame.GetGameplay().GetTrace();
                THDrone drone = THGame.GetGameplay().GetDrone();

                // A secret area is loaded but Trace is not in it, so the drone's nanogates fly to
                // its first door.
                if (THGame.GetGameplay().GetSecretAreaActive() && (trace.GetCurrentAreaName() != THGame.GetGameplay().GetCurrentSecretArea().GetName())) {
                    destPos = THGame.GetGameplay().GetCurrentSecretArea().GetSecretWorldDoors()[0].GetDoorBounds().GetCenter();
                }
                else if (!THGame.GetGameplay().GetSecretAreaActive() && trace.GetCurrentAreaName().Contains("Secret")) {
                    int index = trace.GetCurrentAreaName().IndexOf("Secret");
                    string trace_area_name = trace.GetCurrentAreaName().Substring(0, index);

                    // The drone is in a different area from that parent, so the nanogates aim at
                    // Trace's muzzle, translated into the drone's area the same way as the save
                    // point above.
                    if (trace_area_name != drone.GetCurrentAreaName()) {
                        destPos = trace.GetMuzzlePos();

                        THAreaInfo traceInfo = THGame.mGame.GetGameConstants().GetAreaInfo(trace_area_name);
                        if (traceInfo != null) {
                            destPos.X += traceInfo.mX;
                            destPos.Y += traceInfo.mY;
                        }

                        THAreaInfo droneInfo = THGame.mGame.GetGameConstants().GetAreaInfo(drone.GetCurrentAreaName());
                        if (droneInfo != null) {
                            destPos.X -= droneInfo.mX;
                            destPos.Y -= droneInfo.mY;
                        }
                    }
                    else {
                        // Head for the nearest secret world entrance in the drone's area
                        List<THSecretWorldEntrance> doors = THGame.GetGameplay().GetCurrentArea().GetSecretWorldDoors();
                        float closestDistance = float.MaxValue;
                        // If the area has no doors, the destination stays Vector2.Zero.
                        Vector2 closestPos = Vector2.Zero;

                        foreach (THSecretWorldEntrance door in doors) {
                            float distance = (drone.GetPosition() - door.GetDoorBounds().mCenter).Length();
                            if (distance < closestDistance) {
                                closestDistance = distance;
                                closestPos = door.GetDoorBounds().mCenter;
                            }
                        }

                        destPos = closestPos;
                    }
                }
                else {
                    // Both are in the same secret state, or no secret area is involved: the
                    // nanogates aim at Trace's muzzle, translated from his area to the drone's.
                    destPos = trace.GetMuzzlePos();

                    THAreaInfo traceInfo = THGame.mGame.GetGameConstants().GetAreaInfo(trace.GetCurrentAreaName());
                    if (traceInfo != null) {
                        destPos.X += traceInfo.mX;
                        destPos.Y += traceInfo.mY;
                    }

                    THAreaInfo droneInfo = THGame.mGame.GetGameConstants().GetAreaInfo(drone.GetCurrentAreaName());
                    if (droneInfo != null) {
                        destPos.X -= droneInfo.mX;
                        destPos.Y -= droneInfo.mY;
                    }
                }
            }

            return destPos;
        }

        //////////////////////////////////////////////////////////////////////
        public override bool Update(float elapsedFrames, float elapsedMusicFrames) {            
            // Returns false only where the death sequence is finished and true otherwise. The
            // running total drives the helix phase.
            mTotalElapsedFrames += elapsedFrames;

            switch (mSubState) {
                case THDeathSubState.FADE_OUT:
                    mFrameCount += elapsedFrames;

                    if (mFrameCount < FADE_DURATION) {
                        // Brightness falls linearly: 15 of 30 frames gives 0.5.
                        float pct = mFrameCount / FADE_DURATION;
                        mBrightness = 1.0f - pct;
                    }
                    else {
                        mBrightness = 0.0f;
                        // mFrameCount switches from counting up to a 60-frame countdown for the
                        // pause.
                        mFrameCount = PAUSE_DURATION1;
                        mSubState = THDeathSubState.PAUSE1;
                    }
                    break;

                case THDeathSubState.PAUSE1:
                    mFrameCount -= elapsedFrames;

                    if (mFrameCount <= 0) {                    
                        // Particles spawn at the body before the source is raised, so they rise
                        // into the swirl.
                        CreateNanogates();

                        THGame.mGame.mAudio.mNanogateSwirlSound.Play();
                        mNanogateSource.Y -= NANOGATE_HEIGHT; // start above the target

                        mNanogateTarget = mNanogateSource; // The swirl ends at the player, the move begins by going to the target
                        mFrameCount = NANOGATES_SWIRL_DURATION;
                        mSubState = THDeathSubState.NANOGATES_SWIRL;
                    }
                    break;

                case THDeathSubState.NANOGATES_SWIRL:
                    mFrameCount -= elapsedFrames;
                    // With distanceLerp 0 the particles only orbit the fixed target above the
                    // body.
                    UpdateNanogates(elapsedFrames, mNanogateTarget, 0f);

                    if (mFrameCount <= 0) {                        
                        // Speed caps rise with the index: with 50 particles, i = 0 gets 7 and i =
                        // 49 gets 49 / 50 * 5 + 7 = 11.9, so later indexes may move faster.
                        for (int i = 0; i < mNanogates.Count; ++i) {
                            mNanogates[i].mAcceleration = TARGET_ACCELERATION;

                            float range = (TARGET_MAX_SPEED - TARGET_MIN_SPEED);
                            mNanogates[i].mSpeed = ((float)i / (float)mNanogates.Count) * range + TARGET_MIN_SPEED;
                        }
                        
                        if (mRoomChangeAction == THRoomChangeAction.STAY_IN_ROOM) {
                            // We lock the camera to the first nanogate on the target so that the framing looks good during the drone respawn animation.
                            THGame.GetGameplay().GetCamera().SetPositionSmoothing(FADE_DURATION);
                            // Index 0 is the particle with the lowest speed cap.
                            THGame.GetGameplay().GetCamera().Follow(mNanogates[0].mSprite);
                        }
                        THGame.mGame.mAudio.mNanogateLeaveSound.Play();
                        mFrameCount = NANOGATES_LEAVE_DURATION;
                        mSubState = THDeathSubState.NANOGATES_LEAVE;
                    }
                    break;
                
                case THDeathSubState.NANOGATES_LEAVE: 
                    {
                        mFrameCount -= elapsedFrames;

                        // The path is recomputed each frame from the raised source point, so a
                        // moving destination changes its direction.
                        Vector2 dPos = ComputeNanogateDestPos() - mNanogateSource;

                        float totalDistance = dPos.Length();
                        dPos.Normalize();
                        // Speed starts at zero and gains 0.5 per frame; with one-frame steps it
                        // reaches the cap of 12 after 24 frames.
                        mNanogateTargetSpeed += TARGET_ACCELERATION * elapsedFrames;

                        if (mNanogateTargetSpeed > TARGET_MAX_SPEED) {
                            mNanogateTargetSpeed = TARGET_MAX_SPEED;
                        }

                        mNanogateDistanceCovered += mNanogateTargetSpeed * elapsedFrames;                        
                        // The cap holds distanceLerp at 1 once the destination is reached.
                        if (mNanogateDistanceCovered > totalDistance) {
                            mNanogateDistanceCovered = totalDistance;
                        }

                        // Example: 150 covered of 300 gives 0.5, which places the target halfway
                        // along the path and pulls the particles halfway onto it in
                        // UpdateNanogates.
                        float distanceLerp = mNanogateDistanceCovered / totalDistance;

                        mNanogateTarget = mNanogateSource + dPos * mNanogateDistanceCovered;

                        UpdateNanogates(elapsedFrames, mNanogateTarget, distanceLerp);

                        if (mRoomChangeAction == THRoomChangeAction.FADE_TO_BLACK_DURING_NANOGATE_LEAVE) {
                            // Darkens by whichever is further along, time or distance: 45 of 90
                            // frames left gives 0.5, and distanceLerp 0.7 gives 0.3, so brightness
                            // becomes 0.3.
                            float pct = mFrameCount / NANOGATES_LEAVE_DURATION;
                            pct = Math.Min(pct, 1f - distanceLerp);                            
                            mBrightness = pct;
                        }
                        
                        // The leave ends on time out or on arrival, whichever comes first.
                        if ((mFrameCount <= 0) || (distanceLerp >= 1.0f)) {
                            mBrightness = 0.0f;

                            // Scales are reset to 1 before any room is loaded.
                            THGame.mGraphics.SetRenderTargetScale(1.0f);
                            THGame.GetGameplay().mCamera.SetScreenScale(1.0f);
                            mCharacter.SetGroundCreature(null);

                            if (mCharacter == THGame.GetGameplay().GetTrace()) {
                                // Since the game is over, trace respawns at his save point in the standard rooms
                                THRoom room = THGame.GetGameplay().LoadArea(mCharacter, THGame.mGame.GetCurrentSave().mSaveArea, THGame.mGame.GetCurrentSave().mSaveRoom);

                                THGame.mGame.mAudio.SetMusicVolume(1.0f);                                
                                
                                // Trace is placed at the bottom centre of the save station's
                                // collision box in the loaded room.
                                RectangleF box = room.GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect();                                
                                Vector2 pos = box.GetBottomCenter();
                                mCharacter.SetPosition(pos);
                                THGame.mGame.GetCurrentSave().RestoreHitPoints();

                                // Trace is left paused with input paused when this state returns
                                // false.
                                THGame.mGame.AddUIState(new THSaveStationLoadState(mCharacter, null, true));

                                mCharacter.SetPaused(true);
                                mCharacter.SetInputPaused(true);
                                
                                return false;
                            }
                            else if (mCharacter == THGame.GetGameplay().GetDrone()) {                                
                                // Removing the drone's particles means Draw shows none during the
                                // fade in.
                                mNanogates.Clear();

                                mCharacter.SetPaused(true);
                                mCharacter.SetInputPaused(true);

                                THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

                                if (mRoomChangeAction != THRoomChangeAction.STAY_IN_ROOM) {
                                    // With no smoothing, the camera jumps to Trace while the
                                    // screen is black.
                                    THGame.GetGameplay().mCamera.SetPositionSmoothing(0f);
                                    THGame.GetGameplay().mCamera.Follow(THGame.GetGameplay().GetTrace().GetSprite());

                                    string trace_area_name = THGame.GetGameplay().GetTrace().GetCurrentAreaName();
                                    string trace_room_name = THGame.GetGameplay().GetTrace().GetCurrentRoomName();

                                    string secret_area_name = null;

                                    // For an area name containing "Secret", the part before it is
                                    // loaded as the parent area, and the full name is looked up as
                                    // a secret area inside that parent.
                                    if (trace_area_name.Contains("Secret")) {
                                        secret_area_name = trace_area_name;

                                        int index = trace_area_name.IndexOf("Secret");
                                        trace_area_name = trace_area_name.Substring(0, index);
                                    }
                                    
                                    THRoom room = null;    
                                    if (secret_area_name != null) {
                                        THSecretArea secret_area = THGame.GetGameplay().LoadAreaOnly(THGame.GetGameplay().GetTrace(), trace_area_name).GetSecretArea(secret_area_name);

                                        room = secret_area.GetRoom(trace_room_name);
                                        THGame.GetGameplay().SetCurrentSecretArea(secret_area);
                                        THGame.GetGameplay().LoadRoom(secret_area, THGame.GetGameplay().GetTrace(), trace_room_name);

                                        // The CRT effect is turned on inside a secret area and
                                        // turned off when leaving one.
                                        THGame.mGraphics.SetCRTEffectAmount(1.5f, 0.0f);
                                    }
                                    else {
                                        room = THGame.GetGameplay().LoadArea(THGame.GetGameplay().GetTrace(), trace_area_name, trace_room_name);

                                        // Clears a current secret area that Trace is no longer in.
                                        if (THGame.GetGameplay().GetSecretAreaActive() && (THGame.GetGameplay().GetTrace().GetCurrentAreaName() != THGame.GetGameplay().GetCurrentSecretArea().GetName())) {
                                            THGame.GetGameplay().SetCurrentSecretArea(null);

                                            THGame.mGraphics.SetCRTEffectAmount(0.0f, 0.0F);
                                        }
                                    }

                                    // Every non-boss game object in the loaded room is treated as
                                    // a THCreature; only FOE creatures within CREATURE_KILL_RADIUS
                                    // of Trace are killed.
                                    foreach (THGameObject creature in room.GetCreatures()) {
                                        if ((creature is THBoss) == false) {
                                            if (((THCreature)creature).GetAllegiance() == THAllegiance.FOE) {
                                                float distance = (creature.GetPosition() - THGame.GetGameplay().GetTrace().GetPosition()).Length();

                                                if (distance < CREATURE_KILL_RADIUS) {
                                                    creature.SetDead();
                                                }
                                            }
                                        }
                                    }

                                    THGame.GetGameplay().GetTrace().SetGroundCreature(null);

                                    // The fade in counts up from zero.
                                    mFrameCount = 0.0f;
                                    mSubState = THDeathSubState.FADE_IN_TO_TRACE;
                                }
                                else {
                                    // Same room: there is no room load or fade in, and the camera
                                    // glides from the nanogates to Trace instead of jumping.
                                    THGame.GetGameplay().GetCamera().SetPositionSmoothing(FADE_DURATION);
                                    THGame.GetGameplay().GetCamera().Follow(THGame.GetGameplay().GetTrace().GetSprite());
                                    THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);

                                    mSourceRoom.SetFullyPaused(false);

                                    // Control passes back to Trace.
                                    THGame.GetGameplay().SetHero(THGame.GetGameplay().GetTrace());
                                    THGame.GetGameplay().GetTrace().SetInputPaused(false);
                                    THGame.GetGameplay().GetTrace().ActivateForceShield(false);

                                    return false;
                                }
                            }
                        }
                    }
                    break;

                case THDeathSubState.FADE_IN_TO_TRACE:
					mFrameCount += elapsedFrames;

					if (mFrameCount < FADE_DURATION) {
						float pct = mFrameCount / FADE_DURATION;
						// Brightness rises linearly: 15 of 30 frames gives 0.5.
						mBrightness = pct;
					} else {
						// This is the same hand-back to Trace as the same-room ending, done once
						// the fade completes.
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

        //////////////////////////////////////////////////////////////////////
        public override RenderTarget2D Draw(SpriteBatch spriteBatch) {            
            Rectangle bounds = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

            if (mBrightness < 1.0f) {
                // Composite a black overlay over the scene
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                // Lerping from black to transparent leaves alpha at 1 - mBrightness: 0.25 gives
                // about 75% black.
                Color color = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), bounds, color);
                spriteBatch.End();
            }

            THCamera camera = THGame.GetGameplay().GetCamera();
            Effect effect = THGame.mGame.GetSpriteEffect();
            // The nanogates are drawn after the overlay with additive blending and the tinted
            // additive technique, so they show even over full black; the character is drawn after
            // them, also above the overlay.
            effect.CurrentTechnique = effect.Techniques["TintedAdditiveTechnique"];
            THGame.mGraphics.SetEffectViewport(effect, camera);

            // Render nanogates
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);

            foreach (THNanogate nanogate in mNanogates) {
                nanogate.mSprite.Draw(spriteBatch);
            }

            spriteBatch.End();

            // Render the character            
            mCharacter.Draw(spriteBatch, camera, THGame.GetGameplay().GetTraceEffect());

            return base.Draw(spriteBatch);
        }
    }
}
