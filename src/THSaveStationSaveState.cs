/*
 * Runs the save station sequence as a frame-driven state machine: the station closes around the
 * character, a 30-frame pause follows, storage is chosen, the game and settings are written, a
 * result message is shown, and the station reopens before control is returned. Update polls the
 * station state and the message box on each call and returns false once the character is released.
 * The character is cast to THTrace for input pausing and drill retraction, so any other character
 * type makes those casts throw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace WelveRex
{
    class THSaveStationSaveState : THGameState
    {
        /// <summary>
        /// Frames to wait after the station reports CLOSED before storage is chosen; mFrameCount
        /// starts at zero as a field default.
        /// </summary>
        public static float PAUSE_DURATION = 30.0f;
        enum THSaveStationSaveSubState
        {
            EGG_CLOSES,
            PAUSE,
            CHOOSE_STORAGE,

            MESSAGE_BOX,
            EGG_OPENS,
            TRACE_HATCHES
        }

        THSaveStationSaveSubState mSubState;
        float mFrameCount;
        THCharacter mCharacter;
        THSaveStation mSaveStation;
        THMessageBox mMessageBox;

        /// <summary>
        /// nextState is stored in the inherited mNextState.
        /// </summary>
        public THSaveStationSaveState(THCharacter character, THSaveStation saveStation, THGameState nextState)
        {
            mCharacter = character;
            mSaveStation = saveStation;
            mNextState = nextState;
        }

        public override void Initialize()
        {
            // The station is set open and then told to close, and EGG_CLOSES waits until it
            // reports CLOSED; the character and its input stay paused until TRACE_HATCHES.
            mSubState = THSaveStationSaveSubState.EGG_CLOSES;
            mSaveStation.SetOpen();
            mSaveStation.SetDurationScale(0.4f);
            mSaveStation.Close();

            mCharacter.SetPaused(true);
            ((THTrace)mCharacter).SetInputPaused(true);

            ((THTrace)mCharacter).RetractDrill();

            base.Initialize();
        }

        public override Boolean Update(float elapsedFrames, float elapsedMusicFrames)
        {
            switch (mSubState)
            {
                case THSaveStationSaveSubState.EGG_CLOSES:
                    {
                        if (mSaveStation.GetState() == THSaveStationState.CLOSED)
                        {
                            mSubState = THSaveStationSaveSubState.PAUSE;
                        }
                        break;
                    }
                case THSaveStationSaveSubState.PAUSE:
                    {
                        mFrameCount += elapsedFrames;
                        if (mFrameCount >= PAUSE_DURATION)
                        {
                            mSubState = THSaveStationSaveSubState.CHOOSE_STORAGE;
                        }
                        break;
                    }
                // ChooseStorage is polled every frame, and the state stays here until it returns
                // true.
                case THSaveStationSaveSubState.CHOOSE_STORAGE:
                    {
                        if (THGame.mGame.GetSaveManager().ChooseStorage())
                        {
                            // The saved spot is the center of the current room's pixel bounds, not
                            // the character's position, and hit points are restored before
                            // SaveGame so the written save holds them restored.
                            THGame.mGame.GetCurrentSave().mSaveArea = THGame.GetGameplay().GetCurrentArea().GetName();
                            THGame.mGame.GetCurrentSave().mSaveRoom = THGame.GetGameplay().GetCurrentRoom().GetName();
                            Point pos = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
                            THGame.mGame.GetCurrentSave().mSaveRoomPos = new Vector2(pos.X, pos.Y);

                            THGame.mGame.GetCurrentSave().RestoreHitPoints();

                            THGame.mGame.GetSaveManager().SaveGame(THGame.mGame.GetCurrentSave(), THGame.mGame.GetCurrentSaveIndex());
                            THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");

                            Boolean saveSucceeded = true;
                            // One result is checked after both writes; on failure the dirty flag
                            // is cleared, only an out-of-space result gets its own dialog, and any
                            // failure shows SAVE_FAILED.
                            if (THSaveManager.GetSaveResult() != THSaveResult.Ok)
                            {
                                saveSucceeded = false;
                                THSaveManager.mSaveResultDirty = false;
                                if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
                                {
                                    THSaveManager.DisplayOutOfSpaceDialog();
                                }
                            }

                            if (saveSucceeded)
                            {
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();
                                mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_COMPLETED"), 0, 0, THGame.mGame.mContent);
                            }
                            else
                            {
                                THGame.mGame.mAudio.mGenericInvalidSound.Play();
                                mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_FAILED"), 0, 0, THGame.mGame.mContent);
                            }

                            // The box's own open and close sounds are turned off because a confirm
                            // or invalid sound has just played, and the text is shown at once
                            // without the teletype effect.
                            mMessageBox.SetPlayCloseSound(false);
                            mMessageBox.SetPlayOpenSound(false);
                            mMessageBox.Initialize();
                            mMessageBox.SkipTeletype();
                            mMessageBox.Open();

                            mSubState = THSaveStationSaveSubState.MESSAGE_BOX;
                        }
                        break;
                    }
                case THSaveStationSaveSubState.MESSAGE_BOX:
                    {
                        // Any result other than CONTINUE drops the box and starts reopening the
                        // station; clearing mMessageBox also stops Draw from drawing it.
                        if (mMessageBox.UpdateLoop(elapsedFrames) != THMessageboxResult.CONTINUE)
                        {
                            mMessageBox = null;

                            mSaveStation.Open();
                            mSubState = THSaveStationSaveSubState.EGG_OPENS;
                        }
                        break;
                    }
                case THSaveStationSaveSubState.EGG_OPENS:
                    {
                        if (mSaveStation.GetState() == THSaveStationState.OPEN)
                        {
                            mSubState = THSaveStationSaveSubState.TRACE_HATCHES;
                        }
                        break;
                    }
                case THSaveStationSaveSubState.TRACE_HATCHES:
                    {
                        // Runs once the station is open again: releases the character and its
                        // input, then returns false to end the sequence.
                        mCharacter.SetPaused(false);
                        ((THTrace)mCharacter).SetInputPaused(false);

                        return false;
                    }
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            if (mMessageBox != null)
            {
                mMessageBox.Draw(spriteBatch);
            }

            return base.Draw(spriteBatch);
        }
    }
}
