/*
 * Pans the gameplay camera down through the current room with the HUD and hero hidden, then gives
 * the camera back to a character and restores the scene. Initialize sets the start and target
 * positions that Update moves between.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THPanState : THGameState
    {
        enum THPanSubState
        {
            BEGIN,
            CAMERA_PANS_DOWN
        }
        THPanSubState mSubState;

        Vector2 mCameraStartPos;
        Vector2 mCameraTargetPos;

        THCharacter mCharacter;
		public THPanState(THCharacter character)
		{
			mCharacter = character;
		}

		public override void Initialize()
		{
			THGame.GetGameplay().GetHUD().SetVisible(false);
			THGame.GetGameplay().GetHero().mSprite.SetVisible(false);

			THGame.GetGameplay().mCamera.Detach();
			mSubState = THPanSubState.BEGIN;

			THRoom aCurrentRoom = THGame.GetGameplay().GetCurrentRoom();
			RectangleF aRoomRect = aCurrentRoom.GetPixelBounds();

			// Starting half a camera height below the room's top center puts the top edge of the
			// view on the top edge of the room.
			mCameraStartPos = aRoomRect.GetTopCenter();
			mCameraStartPos.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2;
			THGame.GetGameplay().mCamera.SetPosition(mCameraStartPos);

			// The target is the bottom center clamped to the room, so the pan ends where the
			// camera is allowed to rest.
			mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(aRoomRect.GetBottomCenter(), aCurrentRoom);

			base.Initialize();
		}


		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			switch(mSubState)
			{
				case THPanSubState.BEGIN:
					mSubState = THPanSubState.CAMERA_PANS_DOWN;
					// Recursing at once means the first update already moves the camera.
					return Update(elapsedFrames, elapsedMusicFrames);
				case THPanSubState.CAMERA_PANS_DOWN:

					Vector2 aCameraPos = THGame.GetGameplay().mCamera.GetPosition();
					// Moves one pixel per elapsed frame; an overshoot is snapped back to the
					// target below.
					aCameraPos.Y += 1.0f * elapsedFrames;

					if (aCameraPos.Y >= mCameraTargetPos.Y)
					{
						THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
						THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());

						THGame.GetGameplay().GetHUD().SetVisible(true);
						THGame.GetGameplay().GetHero().mSprite.SetVisible(true);

						mCharacter.SetPaused(false);

						THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);

						// Returning false ends the pan once control is restored.
						return false;
					}
					else
					{
						THGame.GetGameplay().mCamera.SetPosition(aCameraPos);
					}

					break;
			}

			return true;
		}
    }
}
