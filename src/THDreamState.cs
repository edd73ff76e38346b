/*
 * Plays a scripted sequence after a boss fight: an optional defeat dialogue, Trace collapsing, a
 * repair drone walking up to him, a fade to black, a dream cutscene, and then a reload into Area6
 * where the camera pans down onto the waking Trace before a last dialogue. Update runs one
 * sub-state per call and uses mFrameCount as a timer for the current phase, counting down in some
 * phases and up in others. Cutscenes are pushed as UI states and polled through IsFinished. Update
 * writes mBrightness and Draw applies it to the screen each frame, and Update returns false once
 * the final dialogue is queued.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
  internal class THDreamState : THGameState
  {
    /// <summary>
    /// Durations are in the same frame units as elapsedFrames; for example 3 * 60.0f is 180 frames.
    /// </summary>
    private const float TRACE_COLLAPSES_DURATION = 3 * 60.0f;
    private const float DRONE_PAUSES_DURATION    = 1 * 60.0f;
    private const float FADE_OUT_DURATION        = 2 * 60.0f;
    private const float BOSS_EXPLODE_DURATION    = 2 * 60.0f;
    private const float PAUSE_BEFORE_DREAM_DURATION = 60;

    /// <summary>
    /// The fade-in (90 frames) ends a quarter of the way through the 360-frame pan, so the rest of
    /// the pan happens at full brightness.
    /// </summary>
    private const float PAN_DOWN_DURATION = 60 * 6.0f;
    private const float FADE_IN_DURATION  = 60 * 1.5f;

    /// <summary>
    /// States
    /// </summary>
    private enum THDreamSubState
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

    private THRoom mSourceRoom;
    private THTrace mTrace;
    private THRepairDrone mDrone;
    private THDreamSubState mSubState;
    /// <summary>
    /// Counts down in WAIT_FOR_BOSS_TO_EXPLODE, TRACE_COLLAPSES, DRONE_PAUSES and
    /// PAUSE_BEFORE_DREAM_CUTSCENE, and counts up in FADE_OUT and CAMERA_PANS_DOWN, so each
    /// transition sets it before the next phase reads it.
    /// </summary>
    private float mFrameCount;
    private float mTotalElapsedFrames;

    /// <summary>
    /// Both are set once, when entering CAMERA_PANS_DOWN, and the camera is interpolated between
    /// them on every pan frame.
    /// </summary>
    Vector2 mCameraStartPos;
    Vector2 mCameraTargetPos;

    /// <summary>
    /// Holds the cutscene the current phase is waiting on; it is null in the first phase if the
    /// defeat dialogue was already seen.
    /// </summary>
    THCutsceneState mCutscene;

    public float mFadeDuration = 30;
    /// <summary>
    /// 1 is full brightness and 0 is black; Update writes it and Draw applies it.
    /// </summary>
    public float mBrightness = 1;

    /// <summary>
    /// Input is paused as soon as the state is built, so the player loses control before Initialize
    /// runs.
    /// </summary>
    public THDreamState(THRoom sourceRoom, THTrace character) 
    { mSourceRoom = sourceRoom; mTrace = character; character.SetInputPaused(true); }

    public override void Initialize()
    {
      mSubState = THDreamSubState.WAIT_FOR_BOSS_TO_EXPLODE;
      mFrameCount = BOSS_EXPLODE_DURATION;
      base.Initialize();

      // The defeat dialogue plays only once per save; when it is already completed, mCutscene
      // stays null and the explosion countdown starts on the first Update.
      if (!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_MantaBossDefeat"))
      {
        mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_MantaBossDefeat",
                                                                     THGame.GetGameplay().GetContent(), null);
        THGame.mGame.AddUIState(mCutscene);
      }
    }

    public override bool Update(float elapsedFrames, float elapsedMusicFrames)
    {
      mTotalElapsedFrames += elapsedFrames;

      switch (mSubState)
        {
          case THDreamSubState.WAIT_FOR_BOSS_TO_EXPLODE:
              // The 120-frame explosion countdown only runs after the dialogue has finished, so
              // the delay follows the dialogue rather than overlapping it.
              if (mCutscene == null || mCutscene.IsFinished())
              {
                mFrameCount -= elapsedFrames;

                if (mFrameCount <= 0)
                {
                  mCutscene = null;
                  mTrace.mSprite.PlayAnimation("Death", true);
                  mTrace.mDeathSound.Play();

                  mFrameCount = TRACE_COLLAPSES_DURATION;
                  mSubState   = THDreamSubState.TRACE_COLLAPSES;
                }
              }
              break;

          case THDreamSubState.TRACE_COLLAPSES:
            mFrameCount -= elapsedFrames;
            if (mFrameCount <= 0)
            {
              // Create the repair drone at the left side of the room
              Vector2 droneStart = new Vector2(mSourceRoom.GetPixelBounds().Left + 32, 
                                               mSourceRoom.GetPixelBounds().Bottom - 64);
              THMapObject mapObject = new THMapObject();
              // The cast requires the factory to return a THRepairDrone for "RepairDrone"; any
              // other type throws InvalidCastException.
              mDrone = (THRepairDrone)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetContent(), 
                                                                                       mapObject,
                                                                                       "RepairDrone", droneStart, false, false);
              THGame.GetGameplay().GetCurrentRoom().AddCreature(mDrone);
              mDrone.HeadForTrace();

              // Stop Trace from moving
              mTrace.SetPaused(true);
              mTrace.SetInputPaused(true);

              mSubState = THDreamSubState.DRONE_ENTERS;
            }
            break;

          case THDreamSubState.DRONE_ENTERS:
            // This phase has no timer: it waits until the drone is within 32 px of Trace, so the
            // sequence stays here until the drone gets that close.
            if((mDrone.mPosition - mTrace.mPosition).Length() < 32)
            {
              mFrameCount = DRONE_PAUSES_DURATION;
              mSubState   = THDreamSubState.DRONE_PAUSES;
            }
            break;

          case THDreamSubState.DRONE_PAUSES:
            mFrameCount -= elapsedFrames;
            if (mFrameCount <= 0)
            {
              // Reset to zero because FADE_OUT counts up from 0 to FADE_OUT_DURATION.
              mFrameCount = 0;
              mSubState   = THDreamSubState.FADE_OUT;
            }
            break;

          case THDreamSubState.FADE_OUT:
            {
              mFrameCount += elapsedFrames;


              if (mFrameCount < FADE_OUT_DURATION)
              {
                // Brightness falls linearly; for example, after 60 of 120 frames t is 0.5 and
                // brightness is 0.5.
                float t = mFrameCount / FADE_OUT_DURATION;
                mBrightness = 1 - t;
              }
              else
              {
                // The vision and hallucination state is cleared only once the screen is fully
                // black.
                THGame.mGame.GetCurrentSave().mBiofluxVisions = false;
                THGame.mGame.GetCurrentSave().mHallucinationAmount = 0;
                mBrightness = 0;
                THGame.mGame.mAudio.SetMusicVolume(0);

                // This gives 60 frames of black silence before the dream cutscene starts.
                mFrameCount = PAUSE_BEFORE_DREAM_DURATION;
                mSubState = THDreamSubState.PAUSE_BEFORE_DREAM_CUTSCENE;

                THGame.mGame.mAudio.StopSong();
              }
              break;
            }

          case THDreamSubState.PAUSE_BEFORE_DREAM_CUTSCENE:
            mFrameCount -= elapsedFrames;
            if (mFrameCount <= 0)
            {
              // The FeverDream key point is written to the save before the dream cutscene is
              // created.
              THGame.mGame.GetCurrentSave().AddKeyPoint("FeverDream");
              mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_Dream",
                                                                           THGame.GetGameplay().GetContent());
              THGame.mGame.AddUIState(mCutscene);

              mSubState = THDreamSubState.WAIT_FOR_DREAM_CUTSCENE_TO_END;
            }
            break;
          case THDreamSubState.WAIT_FOR_DREAM_CUTSCENE_TO_END:
            // mCutscene was assigned in PAUSE_BEFORE_DREAM_CUTSCENE, so it refers to the dream
            // cutscene here.
            if(mCutscene.IsFinished())
            {
              // Reset to zero because CAMERA_PANS_DOWN counts up for both the fade-in and the pan.
              mFrameCount = 0;

              // After this call GetCurrentRoom returns the room just loaded, and the bounds below
              // are read from it.
              THGame.GetGameplay().LoadArea(THGame.GetGameplay().GetTrace(), "Area6", "Ophelia");

              THRoom curRoom = THGame.GetGameplay().GetCurrentRoom();
              RectangleF pixelBounds = curRoom.GetPixelBounds();

              // The camera is detached so the scripted pan can position it directly; it follows
              // Trace again when the pan ends.
              THGame.GetGameplay().mCamera.Detach();

              // Trace is centred horizontally, 7 * 32 = 224 px above the room's bottom edge.
              mTrace.SetPosition(new Vector2(pixelBounds.Center.X, pixelBounds.Bottom - (7 * 32)));
              mTrace.SetInputPaused(true);

              mTrace.mSprite.PlayAnimation("WakeUp", true);
              // The WakeUp animation is held paused until the pan finishes.
              mTrace.mSprite.SetPaused(true);

              // The pan starts at the room's top centre, shifted down by half the camera's height.
              mCameraStartPos  = pixelBounds.GetTopCenter();
              mCameraStartPos.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2; 

              Vector2 camTargetPos = mTrace.GetPosition();
              camTargetPos        += mTrace.GetSprite().GetCameraFollowOffset();

              // The target is Trace's position plus the sprite's follow offset, clamped to the
              // room so the pan ends where normal following would place the camera.
              mCameraTargetPos     = THGame.GetGameplay().mCamera.ClampToRoomPixels(camTargetPos, curRoom);

              mSubState = THDreamSubState.CAMERA_PANS_DOWN;
            }
            break;
          case THDreamSubState.CAMERA_PANS_DOWN:
            {
              // Uses the count from before this frame's increment; brightness reaches 1 at 90
              // frames and stays clamped there for the rest of the pan.
              float t = MathHelper.Clamp(mFrameCount / FADE_IN_DURATION, 0, 1);
              mBrightness = t;

              Vector2 curPos = THGame.GetGameplay().mCamera.GetPosition();

              mFrameCount += elapsedFrames;

              // Pan progress runs from 0 to 1; for example, at 180 of 360 frames l is 0.5, and
              // SmoothStep eases the motion at both ends.
              float l = mFrameCount / PAN_DOWN_DURATION;
              if(l >= 1)
              {
                // When the pan ends, the camera snaps to the exact target and goes back to
                // following Trace and clamping to the room, and the WakeUp animation resumes.
                mTrace.mSprite.SetPaused(false);
                mTrace.SetPaused(false);
                THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
                THGame.GetGameplay().mCamera.Follow(mTrace.GetSprite());
                THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

                mSubState = THDreamSubState.TRACE_WAKEUP;
              }
              else 
              {
                Vector2 desired;
                Vector2.SmoothStep(ref mCameraStartPos, ref mCameraTargetPos, l, out desired);
                THGame.GetGameplay().mCamera.SetPosition(desired);
              }
            }
            break;
          case THDreamSubState.TRACE_WAKEUP:
            // Waits for the now unpaused WakeUp animation to finish.
            if(mTrace.mSprite.IsFinished())
            {
              mTrace.mSprite.PlayAnimation("Hatch", true);
              // Hatch plays first and IdleAggro is queued to follow it.
              mTrace.mSprite.QueueAnimation("IdleAggro", 0);

              mCutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_MeetOphelia",
                                                                           THGame.GetGameplay().GetContent());
              THGame.mGame.AddUIState(mCutscene);
              // The state ends only after the meeting dialogue has been pushed as a UI state.
              return false;
            }
            break;
        }

      return true;
    }

    public override RenderTarget2D Draw(SpriteBatch spriteBatch)
    {
      Rectangle defaultBounds = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

      // Any brightness of 1 or higher is applied as exactly 1.
      if (mBrightness < 1)
      {
        THGame.mGraphics.SetScreenBrightness(mBrightness);
      }
      else
      {
        THGame.mGraphics.SetScreenBrightness(1);
      }
      THCamera cam = THGame.GetGameplay().GetCamera();
      return base.Draw(spriteBatch);
    }
  }
}
