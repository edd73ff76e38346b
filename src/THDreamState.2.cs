/*
 * Runs the scripted sequence after the manta boss fight. It waits for an optional defeat dialogue
 * and an explosion delay, collapses Trace, brings in a repair drone, fades to black and plays the
 * dream cutscene. It then loads the "Ophelia" room of Area6, pans the camera down while fading
 * back in, and starts the wake-up and meeting dialogue. Update drives a forward-only substate
 * machine, where mFrameCount serves as each phase's timer, and Draw pushes mBrightness to the
 * screen every frame. Initialize must run before Update, because it sets the first substate and
 * its timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The game state that lives for the whole dream sequence and hands off to the
    /// "DIALOGUE_MeetOphelia" cutscene at the end.
    /// </summary>
    class THDreamState : THGameState
    {
        public float mFadeDuration = 30.0f;
        /// <summary>
        /// Screen brightness from 0 (black) to 1, written by Update during the fade-out and fade-in
        /// and applied by Draw.
        /// </summary>
        public float mBrightness = 1.0f;

        /// <summary>
        /// The durations are frame counts compared against accumulated elapsedFrames, for example
        /// 3.0f * 60.0f = 180 frames for the collapse.
        /// </summary>
        const float TRACE_COLLAPSES_DURATION = 3.0f * 60.0f;
        const float DRONE_PAUSES_DURATION = 1.0f * 60.0f;
        const float FADE_OUT_DURATION = 2.0f * 60.0f;
        const float BOSS_EXPLODE_DURATION = 2.0f * 60.0f;
        const float PAUSE_BEFORE_DREAM_DURATION = 1.0f * 60.0f;
        const float PAN_DOWN_DURATION = 6.0f * 60.0f;
        const float FADE_IN_DURATION = 1.5f * 60.0f;

        THRoom mSourceRoom;
        THTrace mTrace;
        THRepairDrone mDrone;

        THDreamSubState mSubState;

        /// <summary>
        /// The shared phase timer counts down in the wait, collapse, drone-pause and pre-dream
        /// phases, and counts up from 0 in FADE_OUT and CAMERA_PANS_DOWN.
        /// </summary>
        float mFrameCount;
        float mTotalElapsedFrames;

        /// <summary>
        /// Both camera positions are computed once when the Ophelia room is loaded and are
        /// interpolated between during CAMERA_PANS_DOWN.
        /// </summary>
        Vector2 mCameraStartPos;
        Vector2 mCameraTargetPos;

        /// <summary>
        /// Holds whichever cutscene the current phase waits on, and is null when the defeat
        /// dialogue was skipped.
        /// </summary>
        THCutsceneState mCutscene;

        /// <summary>
        /// Phases run strictly in the declared order, and each case in Update only ever moves to
        /// the next one.
        /// </summary>
        enum THDreamSubState
        {
            WAIT_FOR_BOSS_TO_EXPLODE,
            TRACE_COLLAPSES,
            DRONE_ENTERS,
            DRONE_PAUSES,
            FADE_OUT,
            PAUSE_BEFORE_DREAM_CUTSCENE,
            WAIT_FOR_DREAM_CUTSCENE_TO_END,
            CAMERA_PANS_DOWN,
            TRACE_WAKEUP
        }

        /// <summary>
        /// Input is paused here, at construction, so the player cannot act before Initialize or the
        /// first Update.
        /// </summary>
        public THDreamState(THRoom sourceRoom, THTrace character)
        {
            mSourceRoom = sourceRoom;
            mTrace = character;

            character.SetInputPaused(true);
        }

        public override void Initialize()
        {
            mSubState = THDreamSubState.WAIT_FOR_BOSS_TO_EXPLODE;
            // The explosion delay is armed now but counts down only once no defeat dialogue is
            // pending.
            mFrameCount = BOSS_EXPLODE_DURATION;
            base.Initialize();

            // if they have already completed the dialogue, don't waste the player's time
            if(!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_MantaBossDefeat"))
            {
                mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_MantaBossDefeat", THGame.GetGameplay().GetContent(), null);
                THGame.mGame.AddUIState(mCutscene);
            }
        }
        
        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            mTotalElapsedFrames += elapsedFrames;

            switch (mSubState)
            {
                case THDreamSubState.WAIT_FOR_BOSS_TO_EXPLODE:
                    // With a null cutscene (dialogue already completed) the 120-frame delay starts
                    // immediately; otherwise it starts after the dialogue finishes.
                    if (mCutscene == null || mCutscene.IsFinished())
                    {
                        mFrameCount -= elapsedFrames;
                        if (mFrameCount <= 0.0f)
                        {
                            // Dropping the finished defeat dialogue means the wait phases later
                            // test only the cutscenes created in this sequence.
                            mCutscene = null;

                            mTrace.mSprite.PlayAnimation("Death", true);
                            mTrace.mDeathSound.Play();

                            mFrameCount = TRACE_COLLAPSES_DURATION;
                            mSubState = THDreamSubState.TRACE_COLLAPSES;
                        }
                    }
                    break;
                case THDreamSubState.TRACE_COLLAPSES:
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        Microsoft.Xna.Framework.Rectangle roomRect = mSourceRoom.GetPixelBounds();
                        // The drone spawns 32 px right of the room's left edge and 64 px above its
                        // bottom.
                        Vector2 startPos = new Vector2(roomRect.Left + 32, roomRect.Bottom - 64);
                        THMapObject mapObject = new THMapObject();
                        mDrone = (THRepairDrone)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetContent(),
                            mapObject, "RepairDrone", startPos, false, false);
                        THGame.GetGameplay().GetCurrentRoom().AddCreature(mDrone);

                        mDrone.HeadForTrace();
                        // Trace is paused only after the collapse timer has elapsed, so the Death
                        // animation has had its 180 frames to play.
                        mTrace.SetPaused(true);
                        mTrace.SetInputPaused(true);

                        mSubState = THDreamSubState.DRONE_ENTERS;
                    }
                    break;
                case THDreamSubState.DRONE_ENTERS:
                    // There is no timer here, so the sequence stays in this phase until the drone
                    // comes within 32 px of Trace.
                    if ((mDrone.mPosition - mTrace.mPosition).Length() < 32.0f)
                    {
                        mFrameCount = DRONE_PAUSES_DURATION;
                        mSubState = THDreamSubState.DRONE_PAUSES;
                    }
                    break;
                case THDreamSubState.DRONE_PAUSES:
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        // The counter is reset to 0 because FADE_OUT counts up from zero, and a
                        // leftover negative overshoot would lengthen the fade.
                        mFrameCount = 0.0f;
                        mSubState = THDreamSubState.FADE_OUT;
                    }
                    break;
                case THDreamSubState.FADE_OUT:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < FADE_OUT_DURATION)
                    {
                        // At 60 of 120 frames the ratio is 0.5, so the brightness is 0.5.
                        float fadeRatio = mFrameCount / FADE_OUT_DURATION;
                        mBrightness = 1.0f - fadeRatio;
                    }
                    else
                    {
                        // make trace forget about biomatter and hallucinations so fade with combat music doesn't take place after waking up.
                        THGame.mGame.GetCurrentSave().mBiofluxVisions = false;
                        // These save fields are cleared only once the screen is fully black,
                        // before the dream begins.
                        THGame.mGame.GetCurrentSave().mHallucinationAmount = 0.0f;

                        mBrightness = 0.0f;

                        // Music is muted and stopped so the pause and dream cutscene start in
                        // silence.
                        THGame.mGame.mAudio.SetMusicVolume(0.0f);

                        mFrameCount = PAUSE_BEFORE_DREAM_DURATION;
                        mSubState = THDreamSubState.PAUSE_BEFORE_DREAM_CUTSCENE;
                        THGame.mGame.mAudio.StopSong();
                    }
                    break;
                case THDreamSubState.PAUSE_BEFORE_DREAM_CUTSCENE:
                    mFrameCount -= elapsedFrames;
                    if (mFrameCount <= 0.0f)
                    {
                        // The "FeverDream" key point is written to the save before the dream
                        // cutscene is created.
                        THGame.mGame.GetCurrentSave().AddKeyPoint("FeverDream");

                        mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_Dream", THGame.GetGameplay().GetContent(), null);
                        THGame.mGame.AddUIState(mCutscene);
                        mSubState = THDreamSubState.WAIT_FOR_DREAM_CUTSCENE_TO_END;
                    }
                    break;
                case THDreamSubState.WAIT_FOR_DREAM_CUTSCENE_TO_END:
                    // mCutscene was set to the dream cutscene in the previous phase, so it is
                    // non-null here.
                    if (mCutscene.IsFinished())
                    {
                        // The counter is reset because CAMERA_PANS_DOWN counts up from zero for
                        // both its fade-in and its pan.
                        mFrameCount = 0.0f;

                        THGame.GetGameplay().LoadArea(THGame.GetGameplay().GetTrace(), "Area6", "Ophelia");
                        THRoom lowRoom = THGame.GetGameplay().GetCurrentRoom();
                        RectangleF lowRoomRect = lowRoom.GetPixelBounds();

                        // The camera is detached so that CAMERA_PANS_DOWN can position it by hand
                        // until it follows Trace again.
                        THGame.GetGameplay().mCamera.Detach();

                        // Trace is placed at the room's horizontal center, 224 px (7 * 32) above
                        // its bottom edge.
                        mTrace.SetPosition(new Vector2(lowRoomRect.Center.X, lowRoomRect.Bottom - 7.0f * 32.0f));
                        mTrace.SetInputPaused(true);
                        mTrace.mSprite.PlayAnimation("WakeUp", true);
                        // WakeUp is started and then its sprite is paused, and the sprite is
                        // unpaused only when the pan completes.
                        mTrace.mSprite.SetPaused(true);

                        mCameraStartPos = lowRoomRect.GetTopCenter();
                        // The start point is the room's top center moved down by half the camera's
                        // height.
                        mCameraStartPos.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2.0f;

                        Vector2 tracePos = mTrace.GetPosition();
                        tracePos += mTrace.GetSprite().GetCameraFollowOffset();
                        // The target is where following Trace would put the camera (his position
                        // plus the sprite's follow offset, clamped to the room), so the hand-off
                        // to Follow does not jump.
                        mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(tracePos, lowRoom);

                        mSubState = THDreamSubState.CAMERA_PANS_DOWN;
                    }
                    break;
                case THDreamSubState.CAMERA_PANS_DOWN:

                    // fade in
                    float brightness = MathHelper.Clamp(mFrameCount / FADE_IN_DURATION, 0, 1.0f);
                    mBrightness = brightness;

                    Vector2 oldCameraPos = THGame.GetGameplay().mCamera.GetPosition();

                    mFrameCount += elapsedFrames;
                    // For example, at 180 of 360 frames the ratio is 0.5, and SmoothStep eases the
                    // camera toward the target.
                    float ratio = mFrameCount / PAN_DOWN_DURATION;
                    if (ratio >= 1.0f)
                    {
                        // Unpausing the sprite lets the held WakeUp animation play, which
                        // TRACE_WAKEUP then waits on.
                        mTrace.mSprite.SetPaused(false);
                        mTrace.SetPaused(false);

                        // The camera snaps exactly to the target, because the last interpolated
                        // frame may stop short of it.
                        THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
                        THGame.GetGameplay().mCamera.Follow(mTrace.GetSprite());
                        THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

                        mSubState = THDreamSubState.TRACE_WAKEUP;
                    }
                    else
                    {
                        Vector2 cameraPos = new Vector2();
                        Vector2.SmoothStep(ref mCameraStartPos, ref mCameraTargetPos, ratio, out cameraPos);
                        THGame.GetGameplay().mCamera.SetPosition(cameraPos);
                    }
                    break;
                case THDreamSubState.TRACE_WAKEUP:
                    // Once WakeUp ends, Hatch plays, IdleAggro is queued after it, and the meeting
                    // dialogue opens.
                    if (mTrace.mSprite.IsFinished())
                    {
                        mTrace.mSprite.PlayAnimation("Hatch", true);
                        mTrace.mSprite.QueueAnimation("IdleAggro", 0);

                        mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_MeetOphelia", THGame.GetGameplay().GetContent(), null);
                        THGame.mGame.AddUIState(mCutscene);

                        // This is the only path that returns false; every other frame returns
                        // true.
                        return false;
                    }
                    break;
            }
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            Rectangle r = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            // Values at or above 1 are sent as exactly 1.0f, so the screen never goes brighter
            // than full.
            if (mBrightness < 1.0f)
                THGame.mGraphics.SetScreenBrightness(mBrightness);
            else
                THGame.mGraphics.SetScreenBrightness(1.0f);

            THCamera camera = THGame.GetGameplay().GetCamera();

            return base.Draw(spriteBatch);
        }
    }
}
