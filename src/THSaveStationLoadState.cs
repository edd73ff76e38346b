/*
 * Plays the sequence after a load at a save station. The screen fades in while the camera pans
 * from the top of the room down to the hero, then after a pause the station opens and the hero
 * gets control back. Initialize sets the start and target camera positions, closes the station and
 * freezes the hero. Update then moves through the sub-states, timing each phase with mFrameCount
 * against mFrameTotal. When the state comes from a death, the game is saved and a result message
 * is shown before the station opens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	internal class THSaveStationLoadState : THGameState
	{
		private enum THSaveStationLoadSubState
		{
			BEGIN,
			CAMERA_PANS_DOWN,
			PAUSE,
			CHOOSE_STORAGE,
			MESSAGE_BOX,
			PAUSE2,
			EGG_OPENS,
			TRACE_HATCHES,
			WAIT_FOR_FRAPS
		}

		/// <summary>
		/// Durations are in the same frame units as elapsedFrames. The 90-frame fade is shorter
		/// than the 240-frame pan, so the screen reaches full brightness at 90/240, or 37.5%, of
		/// the pan.
		/// </summary>
		private const float FADE_IN_DURATION = 90f;

		private const float PAN_DOWN_DURATION = 240f;

		private const float PAUSE_DURATION = 30f;

		private THSaveStationLoadState.THSaveStationLoadSubState mSubState;

		/// <summary>
		/// The pan and both pauses share mFrameTotal and mFrameCount, and each phase resets the
		/// count to 0 and sets its own total before use.
		/// </summary>
		private float mFrameTotal;

		private float mFrameCount;

		private Vector2 mCameraStartPos;

		private Vector2 mCameraTargetPos;

		private THHero mCharacter;

		private bool mCameFromDeathState;

		private THMessageBox mMessageBox;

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
			// The screen starts black and the camera is detached, so Update can place it by hand
			// until the pan ends.
			THGame.mGraphics.SetScreenBrightness(0f);
			THGame.GetGameplay().mCamera.Detach();

			mSubState = THSaveStationLoadSubState.BEGIN;
			THGame.GetGameplay().SetCurrentSecretArea(null);
			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
			RectangleF cameraBounds = currentRoom.GetCameraBounds();
			Vector2 cameraCenter = cameraBounds.GetTopCenter();
			// The start point is the top center of the room's camera bounds, moved down by half
			// the camera height.
			cameraCenter.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2f;
			mCameraStartPos = cameraCenter;
			Vector2 characterCenter = mCharacter.GetPosition();
			characterCenter += mCharacter.GetSprite().GetCameraFollowOffset();
			// The target is the hero's follow point clamped to the room, so the pan ends at a
			// position inside the room.
			mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(characterCenter, currentRoom);
			mFrameTotal = PAN_DOWN_DURATION;
			mFrameCount = 0f;
			THGame.GetGameplay().GetTrace().SetState(THGame.GetGameplay().GetTrace().mHatchState);
			THSaveStation eggState = currentRoom.GetSaveStation();
			// The station is reset to closed at normal speed, so it only opens later in PAUSE or
			// PAUSE2.
			eggState.SetDurationScale(1f);
			eggState.SetClosed();
			eggState.SetJustSavedOrLoaded(true);

			// The hero stays paused until TRACE_HATCHES.
			mCharacter.SetPaused(true);

			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			switch (mSubState)
			{
				case THSaveStationLoadSubState.WAIT_FOR_FRAPS:
					if (THGame.mGame.mInput.KeyDown(Keys.F9))
					{
						mSubState = THSaveStationLoadSubState.BEGIN;
						return Update(elapsedFrames, elapsedMusicFrames);
					}
					break;

				case THSaveStationLoadSubState.BEGIN:
					// The ambient song starts only when the current save holds zero items.
					if (THGame.mGame.GetCurrentSave().GetItemCount() == 0)
					{
						THGame.mGame.mAudio.PlaySong("WelveRex4Ambient", true, false);
					}
					mSubState = THSaveStationLoadSubState.CAMERA_PANS_DOWN;
					// The recursive call lets BEGIN run the first pan frame in the same update.
					return Update(elapsedFrames, elapsedMusicFrames);

				case THSaveStationLoadSubState.CAMERA_PANS_DOWN:
					{
						// Brightness uses the count from before this frame's increment, clamped to
						// 0..1. For example, a count of 45 gives 0.5, and from 90 onward it stays
						// at 1.
						float step11 = Math.Max(0f, Math.Min(1f, mFrameCount / FADE_IN_DURATION));
						THGame.mGraphics.SetScreenBrightness(step11);
						Vector2 cameraPosition = THGame.GetGameplay().mCamera.GetPosition();
						mFrameCount += elapsedFrames;
						// Example: at count 120 of 240, step1 is 0.5 and SmoothStep places the
						// camera halfway. From 240 the camera snaps to the target, follows the
						// hero's sprite and clamps to the room.
						float step1 = mFrameCount / mFrameTotal;
						if (step1 >= 1f)
						{
							THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
							THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
							THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
							mFrameCount = 0f;
							mFrameTotal = PAUSE_DURATION;
							mSubState = THSaveStationLoadSubState.PAUSE;
						}
						else
						{
							Vector2 cameraCurrentPosition;
							Vector2.SmoothStep(ref mCameraStartPos, ref mCameraTargetPos, step1, out cameraCurrentPosition);
							THGame.GetGameplay().mCamera.SetPosition(cameraCurrentPosition);
						}
					}
					break;

				case THSaveStationLoadSubState.PAUSE:
					mFrameCount += elapsedFrames;
					if (mFrameCount >= mFrameTotal)
					{
						// Only the death path goes through storage, the message box and a second
						// pause before the station opens.
						if (mCameFromDeathState)
						{
							mSubState = THSaveStationLoadSubState.CHOOSE_STORAGE;
						}
						else
						{
							THGame.GetGameplay().GetCurrentRoom().GetSaveStation().Open();
							mSubState = THSaveStationLoadSubState.EGG_OPENS;
						}
					}
					break;

				case THSaveStationLoadSubState.CHOOSE_STORAGE:
					// ChooseStorage is polled every frame, and nothing happens until it returns
					// true.
					if (THGame.mGame.GetSaveManager().ChooseStorage())
					{
						THGame.mGame.GetSaveManager().SaveGame(THGame.mGame.GetCurrentSave(), THGame.mGame.GetCurrentSaveIndex());
						THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");

						bool saveSucceeded = true;
						// On a failed save the dirty flag is cleared, and the out-of-disk-space
						// result also shows a dialog. Either way, a box reporting success or
						// failure follows.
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
							mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_COMPLETED"), 0u, 0u, THGame.mGame.mContent);
						}
						else
						{
							mMessageBox = new THMessageBox(THGame.mGame.GetText().GetText("SAVE_FAILED"), 0u, 0u, THGame.mGame.mContent);
						}
						mMessageBox.Initialize();
						// Skipping the teletype shows the full text at once.
						mMessageBox.SkipTeletype();
						mMessageBox.Open(true);
						mSubState = THSaveStationLoadSubState.MESSAGE_BOX;
					}
					break;

				case THSaveStationLoadSubState.MESSAGE_BOX:
					if (mMessageBox.UpdateLoop(elapsedFrames) != THMessageboxResult.CONTINUE)
					{
						// Setting the box to null stops Draw from rendering it.
						mMessageBox = null;
						mFrameCount = 0f;
						mFrameTotal = PAUSE_DURATION;
						mSubState = THSaveStationLoadSubState.PAUSE2;
					}
					break;

				case THSaveStationLoadSubState.PAUSE2:
					mFrameCount += elapsedFrames;
					if (mFrameCount >= mFrameTotal)
					{
						THGame.GetGameplay().GetCurrentRoom().GetSaveStation().Open();
						mSubState = THSaveStationLoadSubState.EGG_OPENS;
					}
					break;

				case THSaveStationLoadSubState.EGG_OPENS:
					// This can wait many frames until the station reports OPEN.
					if (THGame.GetGameplay().GetCurrentRoom().GetSaveStation().GetState() == THSaveStationState.OPEN)
					{
						mSubState = THSaveStationLoadSubState.TRACE_HATCHES;
					}
					break;

				case THSaveStationLoadSubState.TRACE_HATCHES:
					{
						// The room's pixel center becomes the save position, and the hero records
						// the room and area names. The hero is then unpaused, and this is the only
						// place Update returns false.
						Point blockCenter = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
						THGame.mGame.GetCurrentSave().mSaveRoomPos = new Vector2(blockCenter.X, blockCenter.Y);
						mCharacter.RecordCurrentRoom(THGame.GetGameplay().GetCurrentRoom().GetName(), THGame.GetGameplay().GetCurrentArea().GetName());
						mCharacter.SetPaused(false);
						mCharacter.SetInputPaused(false);
						return false;
					}
			}
			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// A box exists only from CHOOSE_STORAGE until it closes, so only the death path draws
			// one.
			if (mMessageBox != null)
			{
				mMessageBox.Draw(spriteBatch);
			}
			return base.Draw(spriteBatch);
		}
	}
}
