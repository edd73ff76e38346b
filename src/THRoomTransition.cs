/*
 * Plays the animated passage of the hero through a door into another room as a frame-driven state
 * machine. The constructor resolves the destination room and door by name from the current area
 * map, Initialize pauses input and the hero and picks a slide direction, exit margin and fade
 * length, and Update advances the active state once per call until it returns false. The hero is
 * drawn into the door, the old room fades or zooms out, TranslateToNewRoom loads the new room and
 * places hero and camera, the camera scrolls over, and the new room fades in while the hero is
 * pushed out the far side. Boss rooms whose boss exists and is not completed in the save add
 * pauses, roars and staged brightness fades before control and a possible meeting cutscene resume.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WelveRex;
using System;
using System.Globalization;

namespace WelveRex
{
    class THRoomTransition : THGameState
    {
        /// <summary>
        /// Set once in Initialize and used for the inward push, the arrival placement in
        /// TranslateToNewRoom and the outward push; only the hero's position and the door edge
        /// tests depend on it.
        /// </summary>
        enum THRoomSlideDir
        {
            UP,
            DOWN,
            LEFT,
            RIGHT
        };

        /// <summary>
        /// States in the order Update normally moves through them; ZOOM_IN replaces FADE_OUT only
        /// when leaving a room with a ScreenScale property for one without, and the four BOSS_
        /// states run only for a boss room whose boss creature exists and is not completed in the
        /// save.
        /// </summary>
        enum THRoomSlideState
        {
            SUCK_CHARACTER_INTO_DOOR,
            ZOOM_IN,
            FADE_OUT,
            TRANSLATE_CAMERA_TO_NEW_ROOM,
            FADE_IN,
            SPIT_CHARACTER_OUT_OF_DOOR,
            BOSS_ROOM_DRAMATIC_PAUSE,
            BOSS_ROOM_FADE_IN,
            BOSS_ROOM_DRAMATIC_PAUSE_2,
            BOSS_FADE_IN,
            RESUME_PLAY
        }

        /// <summary>
        /// Pixels per frame: SCROLL_SPEED sets the length of the camera scroll in
        /// TranslateToNewRoom, and SUCK_SPEED moves the hero in and out of the door, e.g. 1.5
        /// pixels per frame covers 90 pixels over 60 frames.
        /// </summary>
        public static float SCROLL_SPEED = 8.0f;
        public static float SUCK_SPEED = 1.5f;

        /// <summary>
        /// Extra pixels the hero must clear beyond the far edge of the destination door before the
        /// outward push ends; downward exits use the larger value, and boss and trap doors override
        /// both in Initialize.
        /// </summary>
        public const float UP_LEFT_RIGHT_EXIT_MARGIN = 4.0f;
        public const float DOWN_EXIT_MARGIN = 8.0f;
        public static float BOSS_DOOR_EXIT_MARGIN = 16.0f;
        public static float TRAP_DOOR_EXIT_MARGIN = 16.0f; // Needs to be same size as boss door exit margin.
        /// <summary>
        /// Both are chosen in Initialize; mFadeDuration is the frame count used by FADE_OUT,
        /// FADE_IN and BOSS_ROOM_FADE_IN.
        /// </summary>
        public float mExitMargin = UP_LEFT_RIGHT_EXIT_MARGIN;
        public float mFadeDuration = NORMAL_FADE_DURATION;

        /// <summary>
        /// Durations are in frames and are measured by summing elapsedFrames.
        /// </summary>
        private const float ZOOM_DURATION = 60.0f;
        public const float NORMAL_FADE_DURATION = 15.0f;

        /// <summary>
        /// Boss intro timings: the pause length is used twice, before and after the room fade, and
        /// the boss fade drives creature brightness; MUSIC_CHANGE_FADE_DURATION replaces the normal
        /// fade when the two rooms have different music tracks.
        /// </summary>
        public static float BOSS_ROOM_DRAMATIC_PAUSE_DURATION = 60.0f;
        public const float BOSS_ROOM_FADE_DURATION = 30.0f;
        public static float BOSS_FADE_DURATION = 90.0f;
        public const float MUSIC_CHANGE_FADE_DURATION = 60.0f;

        THDoor mSourceDoor;
        THDoor mDestDoor;
        THRoom mSourceRoom;
        THRoom mDestRoom;
        THHero mCharacter;
        THRoomSlideDir mSlideDir;
        THRoomSlideState mSlideState;

        /// <summary>
        /// Camera scroll endpoints and length are set in TranslateToNewRoom; mFrameTotal and
        /// mFrameCount are reused as the timer of whichever timed state is active, so each entry
        /// into a timed state resets mFrameCount to zero first.
        /// </summary>
        Vector2 mCameraStartPos;
        Vector2 mCameraTargetPos;
        float mDistance;
        float mFrameTotal;
        float mFrameCount;

        /// <summary>
        /// Screen scale before and after the door, and the render target scale applied on arrival;
        /// all stay 1 unless either room has a ScreenScale property or the destination has
        /// RenderTargetScale.
        /// </summary>
        float mStartScreenScale = 1.0f;
        float mEndScreenScale = 1.0f;
        float mEndRenderTargetScale = 1.0f;
        /// <summary>
        /// Set from the destination door's TrapDoor property; when true, DisableForceFields is
        /// called on arrival and EnableForceFields once the hero is out, and the trap door path
        /// takes precedence over the boss intro.
        /// </summary>
        bool mTrapDoor = false;

        /// <summary>
        /// Looks the destination room up by name in the area map of the room currently loaded, and
        /// the destination door by name in that room; the hero is not moved until Initialize and
        /// Update run.
        /// </summary>
        public THRoomTransition(THDoor sourceDoor, String destDoor, String destRoom, THHero character)
        {
            mSourceDoor = sourceDoor;
            mSourceRoom = THGame.GetGameplay().GetCurrentRoom();
            mDestRoom = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetRoom(destRoom);
            mDestDoor = mDestRoom.GetDoor(destDoor);
            mCharacter = character;
        }

        public override void Initialize()
        {
            // Input and the hero are paused here; the hero is released early only for a boss
            // intro, and input only in RESUME_PLAY.
            THGame.mGame.mInput.SetPaused(true);
            mCharacter.SetPaused(true);

            RectangleF rect = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();

            mSlideState = THRoomSlideState.SUCK_CHARACTER_INTO_DOOR;
            // A horizontal door is crossed sideways: a hero whose collision box starts left of the
            // door position moves RIGHT, otherwise LEFT; a vertical door gives DOWN when the
            // hero's top is above the door position, else UP.
            if (mSourceDoor.GetOrientation() == THDoorOrientation.HORIZONTAL)
            {
                if (rect.X < mSourceDoor.GetPosition().X)
                {
                    mSlideDir = THRoomSlideDir.RIGHT;
                }
                else
                {
                    mSlideDir = THRoomSlideDir.LEFT;
                }
            }
            else
            {
                if (rect.Y < mSourceDoor.GetPosition().Y)
                {
                    mSlideDir = THRoomSlideDir.DOWN;
                }
                else
                {
                    mSlideDir = THRoomSlideDir.UP;
                }
            }

            // Boss rooms get the 16-pixel margin and a 30-frame fade; other rooms get 8 pixels
            // going down and 4 otherwise, with a 60-frame fade when the music track changes and 15
            // frames when it does not.
            if (mDestRoom.GetRoomType() == THRoomType.Boss)
            {
                mExitMargin = BOSS_DOOR_EXIT_MARGIN;
                mFadeDuration = BOSS_ROOM_FADE_DURATION;
            }
            else
            {
                if (mSlideDir == THRoomSlideDir.DOWN)
                {
                    mExitMargin = DOWN_EXIT_MARGIN;
                }
                else
                {
                    mExitMargin = UP_LEFT_RIGHT_EXIT_MARGIN;
                }

                if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
                {
                    mFadeDuration = MUSIC_CHANGE_FADE_DURATION;
                }
                else
                {
                    mFadeDuration = NORMAL_FADE_DURATION;
                }
            }

            // Open/Close force field doors
            String trapDoorString = mDestDoor.GetMapObject().GetProperty("TrapDoor");
            // Boolean.Parse accepts only true or false text, in any letter case, and throws
            // FormatException on anything else; a false value keeps the margin chosen above.
            if (!String.IsNullOrEmpty(trapDoorString))
            {
                mTrapDoor = Boolean.Parse(trapDoorString);
                if (mTrapDoor)
                {
                    mExitMargin = TRAP_DOOR_EXIT_MARGIN;
                }
            }
            THGame.mGame.mAudio.mEnterDoorSound.Play();

            base.Initialize();
        }

        /// <summary>
        /// Advances the active state by elapsedFrames and returns false only from RESUME_PLAY, true
        /// on every other call; each call makes at most one state change.
        /// </summary>
        public override Boolean Update(float elapsedFrames, float elapsedMusicFrames)
        {
            switch (mSlideState)
            {
                case THRoomSlideState.SUCK_CHARACTER_INTO_DOOR:
                    {
                        // The hero is pushed SUCK_SPEED * elapsedFrames pixels in the slide
                        // direction, e.g. 1.5 pixels for a single frame or 3 for a two-frame step.
                        Vector2 characterPosition = mCharacter.GetPosition();

                        switch (mSlideDir)
                        {
                            case THRoomSlideDir.RIGHT:
                                {
                                    characterPosition.X += SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.LEFT:
                                {
                                    characterPosition.X -= SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.DOWN:
                                {
                                    characterPosition.Y += SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.UP:
                                {
                                    characterPosition.Y -= SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                        }
                        mCharacter.SetPosition(characterPosition);

                        RectangleF characterBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
                        RectangleF characterVisualBounds = mCharacter.GetVisualBounds();
                        // The near edge of the union of collision and visual bounds must pass the
                        // matching edge of the destination door's world bounds, e.g. moving RIGHT,
                        // the union's left edge must exceed the door's left edge, so both boxes
                        // have fully crossed that line.
                        RectangleF unionCharacterBounds = RectangleF.Union(characterBounds, characterVisualBounds);
                        Boolean done = false;
                        RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
                        switch (mSlideDir)
                        {
                            case THRoomSlideDir.RIGHT:
                                {
                                    // Use char vis bounds
                                    if (unionCharacterBounds.Left > doorBounds.Left)
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.LEFT:
                                {
                                    if (unionCharacterBounds.Right < doorBounds.Right)
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.DOWN:
                                {
                                    if (unionCharacterBounds.Top > doorBounds.Top)
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.UP:
                                {
                                    if (unionCharacterBounds.Bottom < doorBounds.Bottom)
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                        }

                        if (done)
                        {
                            // A destination with ScreenScale keeps a start of 1 and an end parsed
                            // with the invariant culture, e.g. "1.5", and zooms after arrival;
                            // leaving a ScreenScale room for one without zooms back to 1 now in
                            // ZOOM_IN, and the break skips the setup below, so
                            // mEndRenderTargetScale keeps its initial 1 and the old room darkens
                            // through ZOOM_IN instead of FADE_OUT.
                            String screenScale = mDestRoom.GetProperty("ScreenScale");
                            if (!String.IsNullOrEmpty(screenScale))
                            {
                                mStartScreenScale = 1.0f;
                                mEndScreenScale = float.Parse(screenScale, CultureInfo.InvariantCulture);
                            }
                            else if (!String.IsNullOrEmpty(mSourceRoom.GetProperty("ScreenScale")))
                            {
                                mStartScreenScale = THGame.GetGameplay().mCamera.GetScreenScale();
                                mEndScreenScale = 1.0f;

                                mFrameCount = 0.0f;
                                mSlideState = THRoomSlideState.ZOOM_IN;
                                break;
                            }

                            // The render target scale follows the end screen scale unless
                            // RenderTargetScale overrides it, e.g. ScreenScale "2" with no
                            // RenderTargetScale gives 2 for both.
                            mEndRenderTargetScale = mEndScreenScale;
                            String endRenderTargetScale = mDestRoom.GetProperty("RenderTargetScale");
                            if (!String.IsNullOrEmpty(endRenderTargetScale))
                            {
                                mEndRenderTargetScale = float.Parse(endRenderTargetScale, CultureInfo.InvariantCulture);
                            }

                            // FADE_OUT runs for mFadeDuration frames, e.g. 15 for a door between
                            // rooms with the same music.
                            mFrameCount = 0.0f;
                            mFrameTotal = mFadeDuration;
                            mSlideState = THRoomSlideState.FADE_OUT;
                        }
                        break;
                    }

                case THRoomSlideState.ZOOM_IN:
                    {
                        // ZOOM_IN uses the fixed 60-frame duration; at frame 30, t is 0.5, so the
                        // old room is at half brightness and the scale is halfway along the
                        // smoothstep curve between start and end.
                        mFrameCount += elapsedFrames;
                        if (mFrameCount < ZOOM_DURATION)
                        {
                            float t = mFrameCount / ZOOM_DURATION;
                            float lerpVal = MathHelper.SmoothStep(mStartScreenScale, mEndScreenScale, t);
                            THGame.GetGameplay().mCamera.SetScreenScale(lerpVal);
                            mSourceRoom.GetAreaMap().SetBrightness(1.0f - t);

                            if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
                            {
                                float musicFade = 1.0f - t;
                                THGame.mGame.mAudio.SetMusicVolume(musicFade);
                            }
                        }
                        else
                        {
                            // The last step inside the range stops short of t = 1, so the final
                            // scales are applied here exactly; copying the end scale into the
                            // start scale makes the later mStartScreenScale != mEndScreenScale
                            // checks false, so no second zoom is queued after arrival.
                            mStartScreenScale = mEndScreenScale;
                            THGame.mGraphics.SetRenderTargetScale(mEndRenderTargetScale);
                            THGame.GetGameplay().mCamera.SetScreenScale(mEndScreenScale);
                            TranslateToNewRoom();
                        }
                        break;
                    }

                case THRoomSlideState.FADE_OUT:
                    {
                        mFrameCount += elapsedFrames;
                        // Brightness and, on a music change, volume fall linearly, e.g. with a
                        // 60-frame fade both are 0.75 at frame 15.
                        if (mFrameCount < mFrameTotal)
                        {
                            float t = mFrameCount / mFrameTotal;
                            mSourceRoom.GetAreaMap().SetBrightness(1.0f - t);

                            if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
                            {
                                float musicFade = 1.0f - t;
                                THGame.mGame.mAudio.SetMusicVolume(musicFade);
                            }
                        }
                        else
                        {
                            TranslateToNewRoom();
                        }
                        break;
                    }

                case THRoomSlideState.TRANSLATE_CAMERA_TO_NEW_ROOM:
                    {
                        Vector2 camPos = THGame.GetGameplay().mCamera.GetPosition();

                        // mFrameTotal comes from TranslateToNewRoom as distance / SCROLL_SPEED; a
                        // zero distance gives a zero total, so the first positive step makes t
                        // infinite and the scroll ends at once.
                        mFrameCount += elapsedFrames;

                        float t = mFrameCount / mFrameTotal;
                        if (t >= 1.0f)
                        {
                            // On arrival the camera is snapped exactly to the target, then made to
                            // follow the hero's sprite and clamped to the room again, undoing the
                            // detach and unclamp done in TranslateToNewRoom.
                            THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
                            THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
                            THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
                            THGame.GetGameplay().mCamera.Update(elapsedFrames);

                            // Open/Close trap doors - must set the open state here or heroes may get locked inside a trapdoor
                            if (mTrapDoor)
                            {
                                mDestRoom.DisableForceFields(true);
                            }

                            // Setup boss room
                            String bossName = mDestRoom.GetProperty("BossName");
                            // For a boss room whose boss the save does not list as completed, the
                            // named creature is fetched; when it exists, FADE_IN is skipped and
                            // the room is shown at full area brightness but with dark tiles,
                            // background and creatures and no sprite tiles, which the boss states
                            // then reveal step by step.
                            THBoss boss = null;
                            if ((mDestRoom.GetRoomType() == THRoomType.Boss) && (!THGame.mGame.GetCurrentSave().IsCompleted(bossName)))
                            {
                                mDestRoom.DisableForceFields(true);
                                boss = mDestRoom.GetCreature(bossName) as THBoss;
                            }

                            if (boss != null)
                            {
                                mDestRoom.GetAreaMap().SetBrightness(1.0f);
                                mDestRoom.GetAreaMap().SetTileBrightnesss(0.0f);
                                mDestRoom.GetAreaMap().SetBackgroundBrightness(0.0f);
                                mDestRoom.GetAreaMap().SetSpriteTilesEnabled(false);
                                mDestRoom.SetCreatureBrightness(0.0f);
                                THGame.mGame.mAudio.mEnterDoorSound.Play();
                                mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
                            }
                            else
                            {
                                // Ordinary arrivals fade in over mFadeDuration; a pending scale
                                // change from ScreenScale is handed to a 60-frame THZoomState
                                // added as a UI state.
                                mFrameCount = 0.0f;
                                mFrameTotal = mFadeDuration;
                                mSlideState = THRoomSlideState.FADE_IN;

                                if (mStartScreenScale != mEndScreenScale)
                                {
                                    THZoomState zoomState = new THZoomState(mStartScreenScale, mEndScreenScale, ZOOM_DURATION);
                                    THGame.mGame.AddUIState(zoomState);
                                }
                            }
                        }
                        else
                        {
                            // Position eases by smoothstep, so for a 30-frame scroll the camera is
                            // at the midpoint at frame 15 and moves slowest near both ends.
                            Vector2 lerpPos = Vector2.SmoothStep(mCameraStartPos, mCameraTargetPos, t);
                            THGame.GetGameplay().mCamera.SetPosition(lerpPos);
                        }
                        break;
                    }

                case THRoomSlideState.FADE_IN:
                    {
                        mFrameCount += elapsedFrames;
                        if (mFrameCount < mFrameTotal)
                        {
                            float t = mFrameCount / mFrameTotal;
                            // Only the overall area brightness is raised here, from 0 to 1.
                            mDestRoom.GetAreaMap().SetBrightness(t);
                        }
                        else
                        {
                            mDestRoom.GetAreaMap().SetBrightness(1.0f);
                            THGame.mGame.mAudio.mEnterDoorSound.Play();
                            mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
                        }
                        break;
                    }

                case THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR:
                    {
                        // Same per-frame push as SUCK_CHARACTER_INTO_DOOR, continuing in the same
                        // direction from the spot where TranslateToNewRoom placed the hero.
                        Vector2 characterPosition = mCharacter.GetPosition();

                        switch (mSlideDir)
                        {
                            case THRoomSlideDir.RIGHT:
                                {
                                    characterPosition.X += SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.LEFT:
                                {
                                    characterPosition.X -= SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.DOWN:
                                {
                                    characterPosition.Y += SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                            case THRoomSlideDir.UP:
                                {
                                    characterPosition.Y -= SUCK_SPEED * elapsedFrames;
                                    break;
                                }
                        }

                        mCharacter.SetPosition(characterPosition);

                        RectangleF characterBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
                        RectangleF characterVisualBounds = mCharacter.GetVisualBounds();
                        RectangleF unionCharacterBounds = RectangleF.Union(characterBounds, characterVisualBounds);
                        Boolean done = false;
                        RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
                        // Done once the union box is past the door's far edge plus mExitMargin,
                        // e.g. moving RIGHT with a door right edge at 100 and a margin of 4, the
                        // union's left edge must exceed 104; at 1.5 pixels per frame a 16-pixel
                        // margin adds about 11 frames of walking.
                        switch (mSlideDir)
                        {
                            case THRoomSlideDir.RIGHT:
                                {
                                    if (unionCharacterBounds.Left > (doorBounds.Right + mExitMargin))
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.LEFT:
                                {
                                    if (unionCharacterBounds.Right < (doorBounds.Left - mExitMargin))
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.DOWN:
                                {
                                    if (unionCharacterBounds.Top > (doorBounds.Bottom + mExitMargin))
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                            case THRoomSlideDir.UP:
                                {
                                    if (unionCharacterBounds.Bottom < (doorBounds.Top - mExitMargin))
                                    {
                                        done = true;
                                    }
                                    break;
                                }
                        }

                        if (done)
                        {
                            // A trap door ends the transition here and skips the boss checks, even
                            // in a boss room.
                            if (mTrapDoor)
                            {
                                mDestRoom.EnableForceFields(false);
                                mSlideState = THRoomSlideState.RESUME_PLAY;
                            }
                            else
                            {
                                String bossName = mDestRoom.GetProperty("BossName");
                                // The intro starts only when the unbeaten boss creature exists:
                                // the hero is unpaused for the pause but input stays paused and is
                                // cleared, and the first roar plays only if the boss has that
                                // sound; force fields are enabled in this branch whether or not
                                // the creature exists.
                                if ((mDestRoom.GetRoomType() == THRoomType.Boss) && (!THGame.mGame.GetCurrentSave().IsCompleted(bossName)))
                                {
                                    THBoss thBoss = mDestRoom.GetCreature(bossName) as THBoss;
                                    if (thBoss != null)
                                    {
                                        mFrameCount = 0.0f;
                                        mFrameTotal = THRoomTransition.BOSS_ROOM_DRAMATIC_PAUSE_DURATION;
                                        mSlideState = THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE;
                                        mCharacter.SetPaused(false);
                                        THGame.mGame.mInput.SetPaused(true);
                                        THGame.mGame.mInput.Clear();
                                        if (thBoss.GetAdditionalSound("Roar1") != null)
                                        {
                                            thBoss.GetAdditionalSound("Roar1").Play();
                                        }
                                    }
                                    else
                                    {
                                        mSlideState = THRoomSlideState.RESUME_PLAY;
                                    }
                                    mDestRoom.EnableForceFields(true);
                                }
                                else
                                {
                                    mSlideState = THRoomSlideState.RESUME_PLAY;
                                }
                            }
                        }
                        break;
                    }

                case THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE:
                    {
                        // Waits 60 frames with nothing changing, then starts the room fade using
                        // mFadeDuration, which is 30 here because Initialize chose it for the boss
                        // room; a pending scale change is queued as in the ordinary arrival.
                        mFrameCount += elapsedFrames;

                        if (mFrameCount >= mFrameTotal)
                        {
                            mFrameCount = 00.0f;
                            mFrameTotal = mFadeDuration;
                            mSlideState = THRoomSlideState.BOSS_ROOM_FADE_IN;

                            if (mStartScreenScale != mEndScreenScale)
                            {
                                THZoomState zoomState = new THZoomState(mStartScreenScale, mEndScreenScale, ZOOM_DURATION);
                                THGame.mGame.AddUIState(zoomState);
                            }
                        }

                        break;
                    }

                case THRoomSlideState.BOSS_ROOM_FADE_IN:
                    {
                        // Tiles and background rise together over the fade while creatures stay
                        // dark; at the end all three area brightness levels are forced to 1 and
                        // the second 60-frame pause begins.
                        mFrameCount += elapsedFrames;
                        if (mFrameCount < mFrameTotal)
                        {
                            float t = mFrameCount / mFrameTotal;
                            mDestRoom.GetAreaMap().SetTileBrightnesss(t);
                            mDestRoom.GetAreaMap().SetBackgroundBrightness(t);
                        }
                        else
                        {
                            mDestRoom.GetAreaMap().SetBrightness(1.0f);
                            mDestRoom.GetAreaMap().SetTileBrightnesss(1.0f);
                            mDestRoom.GetAreaMap().SetBackgroundBrightness(1.0f);

                            mFrameCount = 0.0f;
                            mFrameTotal = BOSS_ROOM_DRAMATIC_PAUSE_DURATION;

                            mSlideState = THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE_2;
                        }
                        break;
                    }

                case THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE_2:
                    {
                        // After the second pause the 90-frame creature fade begins along with the
                        // second roar, which plays only when the boss and its Roar2 sound both
                        // exist.
                        mFrameCount += elapsedFrames;

                        if (mFrameCount >= mFrameTotal)
                        {
                            mFrameCount = 0.0f;
                            mFrameTotal = BOSS_FADE_DURATION;

                            mSlideState = THRoomSlideState.BOSS_FADE_IN;

                            // Play Second Roar
                            String bossName = mDestRoom.GetProperty("BossName");
                            THBoss thBoss = mDestRoom.GetCreature(bossName) as THBoss;
                            if ((thBoss != null) && (thBoss.GetAdditionalSound("Roar2") != null))
                            {
                                thBoss.GetAdditionalSound("Roar2").Play();
                            }
                        }

                        break;
                    }

                case THRoomSlideState.BOSS_FADE_IN:
                    {
                        // Creatures brighten linearly, e.g. 0.5 at frame 45 of 90; at the end the
                        // destination track starts, sprite tiles come back and creature brightness
                        // is set to 1.
                        mFrameCount += elapsedFrames;
                        if (mFrameCount < mFrameTotal)
                        {
                            float t = mFrameCount / mFrameTotal;
                            mDestRoom.SetCreatureBrightness(t);
                        }
                        else
                        {
                            THGame.mGame.mAudio.PlaySong(mDestRoom.GetMusicTrack(), true);

                            THDebug.PrintVerbose(THLogPriority.DEBUG, "BOSSDEBUG:  Done playing boss track");

                            mDestRoom.GetAreaMap().SetSpriteTilesEnabled(true);
                            mDestRoom.SetCreatureBrightness(1.0f);
                            mSlideState = THRoomSlideState.RESUME_PLAY;
                        }
                        break;
                    }

                case THRoomSlideState.RESUME_PLAY:
                    {
                        // Releases input, the hero and the destination room, then returns false to
                        // end the transition.
                        THGame.mGame.mInput.SetPaused(false);
                        mDestRoom.SetFullyPaused(false);
                        mDestRoom.SetFullyInRoom(true);
                        mCharacter.SetPaused(false);

                        // Check for boss room cutscene
                        String bossName = mDestRoom.GetProperty("BossName");
                        if (mDestRoom.GetCreature(bossName) as THBoss != null)
                        {
                            THDebug.PrintVerbose(THLogPriority.DEBUG, "BOSSDEBUG:  Loading cutscene");

                            String cutsceneMeet = "DIALOGUE_" + bossName + "Meet";

                            if (!THGame.mGame.GetCurrentSave().IsCompleted(cutsceneMeet))
                            {
                                THCutsceneState cs = THGame.mGame.GetCutsceneFactory().CreateCutscene(cutsceneMeet, THGame.GetGameplay().GetContent(), null);
                                if (cs != null)
                                {
                                    THGame.mGame.AddUIState(cs);
                                }
                            }
                        }

                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Swaps the game to the destination room and sets up the camera scroll; called from
        /// ZOOM_IN or FADE_OUT once the old room has darkened, and it always leaves the state at
        /// TRANSLATE_CAMERA_TO_NEW_ROOM.
        /// </summary>
        internal void TranslateToNewRoom()
        {
            // The preceding ramp ends its last step short of zero, so volume on a music change and
            // both rooms' brightness are forced to 0 here before the swap.
            if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
            {
                THGame.mGame.mAudio.SetMusicVolume(0.0f);
            }

            mSourceRoom.GetAreaMap().SetBrightness(0.0f);
            mDestRoom.GetAreaMap().SetBrightness(0.0f);

            // With the save's mBiofluxVisions flag set, the stored amount becomes the larger of
            // the two, e.g. a stored 0.3 with a room value of 0.2 stays 0.3, while a room value of
            // 0.5 raises it to 0.5; without the flag the property is ignored.
            String hallucinationAmountString = mDestRoom.GetProperty("HallucinationAmount");
            if (!String.IsNullOrEmpty(hallucinationAmountString))
            {
                float hallucinationAmount = float.Parse(hallucinationAmountString, CultureInfo.InvariantCulture);

                // Only increase it, not lower it
                if (THGame.mGame.GetCurrentSave().mBiofluxVisions)
                {
                    THGame.mGame.GetCurrentSave().mHallucinationAmount = Math.Max(hallucinationAmount, THGame.mGame.GetCurrentSave().mHallucinationAmount);
                }
            }

            // Both rooms are fully paused after loading and stay so through the scroll and fade;
            // RESUME_PLAY unpauses only the destination.
            THGame.GetGameplay().LoadRoom(mDestRoom.GetAreaMap(), mCharacter, mDestRoom.GetName());

            mSourceRoom.SetFullyPaused(true);
            mDestRoom.SetFullyPaused(true);

            // If the arrival door does not touch the destination's camera bounds, camera bounds
            // are switched off for that room.
            if (mDestRoom.GetUseCameraBounds())
            {
                RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
                if (!doorBounds.Intersects((RectangleF)mDestRoom.GetCameraBounds()))
                {
                    mDestRoom.SetUseCameraBounds(false);
                }
            }

            THGame.mGraphics.SetRenderTargetScale(mEndRenderTargetScale);

            // The camera is detached from the hero unless the free camera cheat is on, and
            // unclamped so it can be moved directly across the room boundary; the end of
            // TRANSLATE_CAMERA_TO_NEW_ROOM restores following and clamping.
            if (!THCamera.Free_Cam_Cheat)
            {
                THGame.GetGameplay().mCamera.Detach();
            }
            THGame.GetGameplay().mCamera.SetClampToCurrentRoom(false);

            // Only the coordinate on the travel axis is changed, against one edge of the
            // destination door plus the sprite origin, e.g. moving RIGHT with a door right edge of
            // 200, a visual width of 16 and origin X of 8, X becomes 200 - 16 + 8 = 192; LEFT and
            // UP use the door's left or top plus the origin.
            Vector2 characterPos = mCharacter.GetPosition();

            RectangleF visualBounds = mCharacter.mSprite.GetVisualBounds();

            Vector2 originDiff = mCharacter.mSprite.GetOrigin();

            switch (mSlideDir)
            {
                case THRoomSlideDir.RIGHT:
                    {
                        characterPos.X = mDestDoor.GetWorldCollisionBounds().GetRight() - visualBounds.Width;
                        characterPos.X += originDiff.X;
                        break;
                    }
                case THRoomSlideDir.LEFT:
                    {
                        characterPos.X = mDestDoor.GetWorldCollisionBounds().GetLeft();
                        characterPos.X += originDiff.X;
                        break;
                    }
                case THRoomSlideDir.DOWN:
                    {
                        characterPos.Y = mDestDoor.GetWorldCollisionBounds().GetBottom() - visualBounds.Height;
                        characterPos.Y += originDiff.Y;
                        break;
                    }
                case THRoomSlideDir.UP:
                    {
                        characterPos.Y = mDestDoor.GetWorldCollisionBounds().GetTop();
                        characterPos.Y += originDiff.Y;
                        break;
                    }
            }
            mCharacter.SetPosition(characterPos);

            // The sprite is moved to the hero position plus the camera follow offset, and that
            // point, clamped to the room in pixels, becomes the scroll target; with the free
            // camera cheat the target is the sprite's visual position instead.
            characterPos = characterPos + mCharacter.GetSprite().GetCameraFollowOffset();
            mCharacter.mSprite.SetPosition(characterPos);

            mCameraStartPos = THGame.GetGameplay().mCamera.GetPosition();
            if (THCamera.Free_Cam_Cheat)
            {
                mCameraTargetPos = mCharacter.mSprite.GetVisualPosition();
            }
            else
            {
                mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(characterPos, mDestRoom);
            }

            // Scroll length in frames is the straight-line distance over SCROLL_SPEED, e.g. a move
            // of (240, 0) pixels takes 240 / 8 = 30 frames.
            Vector2 diff = mCameraTargetPos - mCameraStartPos;
            mDistance = diff.Length();

            mFrameTotal = mDistance / THRoomTransition.SCROLL_SPEED;
            mFrameCount = 0.0f;

            mSlideState = THRoomSlideState.TRANSLATE_CAMERA_TO_NEW_ROOM;
        }
    }
}
