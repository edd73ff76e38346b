/*
 * Runs the save sequence at a save station as a game state that advances one sub-state per Update
 * call. The station closes, a short pause passes, and once storage is chosen the game and its
 * settings are written and a result message is shown. The station then reopens and the hero
 * regains control, at which point Update returns false. Draw overlays the message box only while
 * one exists.
 */
using WelveRex;
using Bomber;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	// Token: 0x02000289 RID: 649
	internal class THSaveStationSaveState : THGameState
	{
		// Token: 0x0400114D RID: 4429
		public static float PAUSE_DURATION = 30f;

		// Token: 0x0400114E RID: 4430
		private THSaveStationSaveState.THSaveStationSaveSubState mSubState;

		// Token: 0x0400114F RID: 4431
		private float mFrameCount;

		// Token: 0x04001150 RID: 4432
		private THCharacter mCharacter;

		// Token: 0x04001151 RID: 4433
		private THSaveStation mSaveStation;

		// Token: 0x04001152 RID: 4434
		private THMessageBox mMessageBox;

		/// <summary>
		/// nextState is kept in the inherited mNextState field.
		/// </summary>
		public THSaveStationSaveState(THCharacter character, THSaveStation saveStation, THGameState nextState)
		{
			mCharacter = character;
			mSaveStation = saveStation;
			mNextState = nextState;
		}

		public override void Initialize()
		{
			// Setting the station open before closing makes it play its close animation from the
			// open pose, at a 0.4 duration scale. The character must be a THTrace, or the casts
			// throw an InvalidCastException.
			mSubState = THSaveStationSaveSubState.EGG_CLOSES;
			mSaveStation.SetOpen();
			mSaveStation.SetDurationScale(0.4f);
			mSaveStation.Close();
			mCharacter.SetPaused(true);
			((THTrace)mCharacter).SetInputPaused(true);
			((THTrace)mCharacter).RetractDrill();
			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			switch (mSubState)
			{
				case THSaveStationSaveSubState.EGG_CLOSES:
					// This waits on the station's own animation state. Nothing here limits how
					// long the wait lasts.
					if (mSaveStation.GetState() == THSaveStationState.CLOSED)
					{
						mSubState = THSaveStationSaveSubState.PAUSE;
					}
					break;
				case THSaveStationSaveSubState.PAUSE:
					// mFrameCount starts at 0 and is used only for this 30-frame pause.
					mFrameCount += elapsedFrames;
					if (mFrameCount >= PAUSE_DURATION)
					{
						mSubState = THSaveStationSaveSubState.CHOOSE_STORAGE;
					}
					break;
				case THSaveStationSaveSubState.CHOOSE_STORAGE:
					// ChooseStorage is polled every frame until it returns true. Then the current
					// area, the room and the room's pixel center are stored as the save point, hit
					// points are restored, and both the save slot and Settings.xml are written.
					if (THGame.mGame.GetSaveManager().ChooseStorage())
					{
						THGame.mGame.GetCurrentSave().mSaveArea = THGame.GetGameplay().GetCurrentArea().GetName();
						THGame.mGame.GetCurrentSave().mSaveRoom = THGame.GetGameplay().GetCurrentRoom().GetName();
						Point roomCenter = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
						THGame.mGame.GetCurrentSave().mSaveRoomPos = new Vector2(roomCenter.X, roomCenter.Y);
						THGame.mGame.GetCurrentSave().RestoreHitPoints();
						THGame.mGame.GetSaveManager().SaveGame(THGame.mGame.GetCurrentSave(), THGame.mGame.GetCurrentSaveIndex());
						THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
						bool saved = true;
						// The result is read after both writes. On failure the dirty flag is
						// cleared, and running out of disk space also shows its own dialog.
						if (THSaveManager.GetSaveResult() != THSaveResult.Success)
						{
							saved = false;
							THSaveManager.mSaveResultDirty = false;
							if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
							{
								THSaveManager.DisplayOutOfSpaceDialog();
							}
						}
						if (saved)
						{
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
							mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_COMPLETED"), 0u, 0u, THGame.mGame.mContent);
						}
						else
						{
							THGame.mGame.mAudio.mGenericInvalidSound.Play();
							mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_FAILED"), 0u, 0u, THGame.mGame.mContent);
						}
						// The result appears instantly with no teletype effect and no open or
						// close sounds, since a confirm or invalid sound has already played.
						mMessageBox.SetPlayCloseSound(false);
						mMessageBox.SetPlayOpenSound(false);
						mMessageBox.Initialize();
						mMessageBox.SkipTeletype();
						mMessageBox.Open();
						mSubState = THSaveStationSaveSubState.MESSAGE_BOX;
					}
					break;
				case THSaveStationSaveSubState.MESSAGE_BOX:
					// Any result other than CONTINUE dismisses the box and starts reopening the
					// station.
					if (mMessageBox.UpdateLoop(elapsedFrames) != THMessageboxResult.CONTINUE)
					{
						mMessageBox = null;
						mSaveStation.Open();
						mSubState = THSaveStationSaveSubState.EGG_OPENS;
					}
					break;
				case THSaveStationSaveSubState.EGG_OPENS:
					if (mSaveStation.GetState() == THSaveStationState.OPEN)
					{
						mSubState = THSaveStationSaveSubState.TRACE_HATCHES;
					}
					break;
				case THSaveStationSaveSubState.TRACE_HATCHES:
					// Control returns to the hero only after the station is fully open.
					mCharacter.SetPaused(false);
					((THTrace)mCharacter).SetInputPaused(false);
					return false;
			}
			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// The message box is drawn before the base state's own drawing.
			if (mMessageBox != null)
			{
				mMessageBox.Draw(spriteBatch);
			}
			return base.Draw(spriteBatch);
		}

		// Token: 0x0200028A RID: 650
		private enum THSaveStationSaveSubState
		{
			// Token: 0x04001154 RID: 4436
			EGG_CLOSES,
			// Token: 0x04001155 RID: 4437
			PAUSE,
			// Token: 0x04001156 RID: 4438
			CHOOSE_STORAGE,
			// Token: 0x04001157 RID: 4439
			MESSAGE_BOX,
			// Token: 0x04001158 RID: 4440
			EGG_OPENS,
			// Token: 0x04001159 RID: 4441
			TRACE_HATCHES
		}
	}
}
