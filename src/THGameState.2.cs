/*
 * Two modal game states that each drive their own logic from Update and leave by returning false.
 * One shows a localized message box while gameplay is paused. The other runs the sequence after
 * loading at a save station as a frame-timed sub-state machine: it fades in while the camera pans
 * down to the hero, then saves with a result message if arriving from death, then opens the save
 * station and releases the hero. Sub-state fields carry timers and the message box between frames,
 * and Draw renders the box only while one exists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THMessageState : THGameState
    {
        THMessageBox mMessageBox;

        /// <summary>
        /// The key is resolved through the game's text table, so the box holds localized text
        /// rather than the key itself.
        /// </summary>
        public THMessageState(string messageKey)
        {
            string message = THGame.mGame.GetText().GetText(messageKey);
            mMessageBox = new THMessageBox(message, THGame.mGame.mContent);
            mMessageBox.Initialize();
        }

        /// <summary>
        /// Gameplay stays paused from here until Update sees the box report any result other than
        /// Unfinished.
        /// </summary>
        public override void Initialize()
        {
            THGame.mGame.SetGameplayPaused(true);
            mMessageBox.Open(true);
            base.Initialize();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            THMessageboxResult result = mMessageBox.UpdateLoop(elapsedFrames);
            if (result != THMessageboxResult.Unfinished)
            {
                THGame.mGame.SetGameplayPaused(false);
                // Gameplay is unpaused before leaving, because nothing else in this state undoes
                // the pause set in Initialize.
                return false;   // Pop this state.
            }
            else
            {
                return true;
            }
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            mMessageBox.Draw(spriteBatch);

            return base.Draw(spriteBatch);
        }
    }


    /// <summary>
    /// The hero stays paused for the whole sequence and is released only in the final sub-state.
    /// </summary>
    class THSaveStationLoadState : THGameState
    {
        private enum THSaveStationLoadSubState
        {
            BEGIN,
            CAMERA_PANS_DOWN,
            PAUSE,
            CHOOSE_STORAGE,     // Wait for SaveGame UI to open and close.
            MESSAGE_BOX,
            PAUSE2,
            EGG_OPENS,
            TRACE_HATCHES,
            WAIT_FOR_FRAPS,
        };

        private const float FADE_IN_DURATION = 90.0f;   // 1.5s
        private const float PAN_DOWN_DURATION = 240.0f; // 4s
        private const float PAUSE_DURATION = 30.0f;     // 0.5s

        /// <summary>
        /// mFrameCount counts elapsed frames toward mFrameTotal, which is reused as the length of
        /// the pan and of each pause.
        /// </summary>
        private THSaveStationLoadSubState mSubState;
        private float mFrameTotal, mFrameCount;
        private Vector2 mCameraStartPos, mCameraTargetPos;
        THHero mCharacter;
        /// <summary>
        /// Only the three-argument constructor sets this; otherwise it stays false and the
        /// save-and-message steps are skipped.
        /// </summary>
        bool mCameFromDeathState;
        THMessageBox mMessageBox;


        public THSaveStationLoadState(THHero character, THGameState nextState)
        {
            mCharacter = character;
            mNextState = nextState;
        }

        public THSaveStationLoadState(THHero character, THGameState nextState, bool cameFromDeath)
            : this(character, nextState)
        {
            mCameFromDeathState = cameFromDeath;
        }

        public override void Initialize()
        {
            // Brightness starts at zero so the pan sub-state can fade the screen in.
            THGame.mGraphics.SetScreenBrightness(0.0f);
            // The camera is detached so Update can position it directly; it follows the hero again
            // once the pan ends.
            THGame.GetGameplay().mCamera.Detach();
            mSubState = THSaveStationLoadSubState.BEGIN;

            THGame.GetGameplay().SetCurrentSecretArea(null);

            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            // The pan starts at the top centre of the room's camera bounds, lowered by half the
            // camera's height.
            mCameraStartPos = ((RectangleF) room.GetCameraBounds()).GetTopCenter();
            mCameraStartPos.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2.0f;

            Vector2 characterTarget = mCharacter.GetPosition();
            characterTarget += mCharacter.GetSprite().GetCameraFollowOffset();
            // The target is clamped to the room, so the last pan position matches where the
            // clamped, following camera will sit.
            mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(characterTarget, room);

            mFrameTotal = PAN_DOWN_DURATION;
            mFrameCount = 0.0f;

            THGame.GetGameplay().GetTrace().SetState(THGame.GetGameplay().GetTrace().mHatchState);

            THSaveStation saveStation = room.GetSaveStation();
            saveStation.SetDurationScale(1.0f);
            saveStation.SetClosed();
            saveStation.SetJustSavedOrLoaded(true);

            mCharacter.SetPaused(true);

            base.Initialize();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {            
            switch (mSubState)
            {
                case THSaveStationLoadSubState.WAIT_FOR_FRAPS:
                    // For recording trailers, etc.
                    if (THGame.mGame.mInput.mKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F9))
                    {
                        mSubState = THSaveStationLoadSubState.BEGIN;
                        // Re-entering Update runs the new sub-state in this same frame instead of
                        // waiting for the next one.
                        return Update(elapsedFrames, elapsedMusicFrames);
                    }
                    break;

                case THSaveStationLoadSubState.BEGIN:
                    if (!THGame.mGame.GetCurrentSave().IsAcquired("DataDisruptor"))
                    {
                        THGame.mGame.mAudio.PlaySong("WelveRex4Ambient", true, false);
                    }

                    mSubState = THSaveStationLoadSubState.CAMERA_PANS_DOWN;
                    // Switching and recursing lets the pan begin in the same frame as BEGIN.
                    return Update(elapsedFrames, elapsedMusicFrames);   // Kludge.

                case THSaveStationLoadSubState.CAMERA_PANS_DOWN:
                    // The frame count is read before this frame's increment, so brightness is 0 on
                    // the first pan frame and reaches 1 after 90 frames. At 45 frames it is 0.5.
                    float brightness = MathHelper.Clamp(mFrameCount / FADE_IN_DURATION, 0.0f, 1.0f);
                    THGame.mGraphics.SetScreenBrightness(brightness);

                    Vector2 currentCameraPos = THGame.GetGameplay().mCamera.GetPosition();

                    mFrameCount += elapsedFrames;
                    // Progress runs from 0 to 1 over PAN_DOWN_DURATION; at 60 of 240 frames it is
                    // 0.25, which SmoothStep eases before placing the camera.
                    float interpolation = mFrameCount / mFrameTotal;
                    if (interpolation >= 1.0f)
                    {
                        // On the final frame the camera snaps exactly to the target, then resumes
                        // following the hero, clamped to the room.
                        THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
                        THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
                        THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

                        mFrameCount = 0.0f;
                        mFrameTotal = PAUSE_DURATION;
                        mSubState = THSaveStationLoadSubState.PAUSE;
                    }
                    else
                    {
                        Vector2 cameraPos;
                        Vector2.SmoothStep(ref mCameraStartPos, ref mCameraTargetPos, interpolation, out cameraPos);
                        THGame.GetGameplay().mCamera.SetPosition(cameraPos);
                    }
                    break;

                case THSaveStationLoadSubState.PAUSE:
                    mFrameCount += elapsedFrames;
                    
                    if (mFrameCount >= mFrameTotal)
                    {
                        // After a death the game is saved and a message is shown first; otherwise
                        // the station opens right away.
                        if (mCameFromDeathState)
                        {
                            mSubState = THSaveStationLoadSubState.CHOOSE_STORAGE;
                        }
                        else
                        {
                            THSaveStation saveStation = THGame.GetGameplay().GetCurrentRoom().GetSaveStation();
                            saveStation.Open();

                            mSubState = THSaveStationLoadSubState.EGG_OPENS;
                        }
                    }
                    break;

                case THSaveStationLoadSubState.CHOOSE_STORAGE:
                    // This is polled every frame until it returns true, so the state waits here
                    // for the storage choice to finish.
                    if (THGame.mGame.GetSaveManager().ChooseStorage())
                    {
                        THGame.mGame.GetSaveManager().SaveGame(
                            THGame.mGame.GetCurrentSave(),
                            THGame.mGame.GetCurrentSaveIndex());
                        THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");

                        bool success = true;

                        // Check for save error.
                        if (THSaveManager.GetSaveResult() != THSaveResult.Success)
                        {
                            success = false;

                            // The dirty flag is cleared before the out-of-space check, which reads
                            // the same result again.
                            THSaveManager.mSaveResultDirty = false;

                            if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                            {
                                THSaveManager.DisplayOutOfSpaceDialog();
                            }
                        }

                        if (success)
                        {
                            // The box is shown without its teletype effect, so the full text
                            // appears at once.
                            mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_COMPLETED"), 0, 0, THGame.mGame.mContent);
                        }
                        else
                        {
                            mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_FAILED"), 0, 0, THGame.mGame.mContent);
                        }

                        mMessageBox.Initialize();
                        mMessageBox.SkipTeletype();
                        mMessageBox.Open(true);

                        mSubState = THSaveStationLoadSubState.MESSAGE_BOX;
                    }
                    break;

                case THSaveStationLoadSubState.MESSAGE_BOX:
                    THMessageboxResult result = mMessageBox.UpdateLoop(elapsedFrames);
                    if (result != THMessageboxResult.Unfinished)
                    {
                        // Clearing the box makes Draw stop rendering it.
                        mMessageBox = null;
                        mFrameCount = 0.0f;
                        mFrameTotal = PAUSE_DURATION;
                        mSubState = THSaveStationLoadSubState.PAUSE2;
                    }
                    break;

                case THSaveStationLoadSubState.PAUSE2:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount >= mFrameTotal)
                    {
                        THSaveStation saveStation = THGame.GetGameplay().GetCurrentRoom().GetSaveStation();
                        saveStation.Open();

                        mSubState = THSaveStationLoadSubState.EGG_OPENS;
                    }
                    break;

                case THSaveStationLoadSubState.EGG_OPENS:
                    THSaveStation saveStation2 = THGame.GetGameplay().GetCurrentRoom().GetSaveStation();
                    // Opening is animated by the station itself, so this waits each frame until it
                    // reports OPEN.
                    if (saveStation2.GetState() == THSaveStationState.OPEN)
                    {
                        mSubState = THSaveStationLoadSubState.TRACE_HATCHES;
                    }
                    break;

                case THSaveStationLoadSubState.TRACE_HATCHES:
                    // The save position is the room's pixel centre, so a room spanning 0 to 640 by
                    // 0 to 480 stores (320, 240).
                    Point center = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
                    THGame.mGame.GetCurrentSave().mSaveRoomPos = new Vector2(center.X, center.Y);
                    mCharacter.RecordCurrentRoom(
                        THGame.GetGameplay().GetCurrentRoom().GetName(),
                        THGame.GetGameplay().GetCurrentArea().GetName());

                    // Both pauses are cleared so the hero can move and take input once this state
                    // ends.
                    mCharacter.SetPaused(false);
                    mCharacter.SetInputPaused(false);

                    return false;   // Pop this state.
            }


            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            // A box exists only from the storage step until its result is read.
            if (mMessageBox != null)
            {
                mMessageBox.Draw(spriteBatch);
            }


            return base.Draw(spriteBatch);
        }
    }

}
