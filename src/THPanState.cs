/*
 * Plays a short camera pan from the top of the current room down to its bottom, with the HUD and
 * hero hidden. Control then returns to gameplay with the camera following the given character.
 * Initialize detaches the camera and computes the start and end points, and Update moves the
 * camera 1 px per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace WelveRex {
  class THPanState : THGameState {
    private enum THPanSubState {
      BEGIN,
      CAMERA_PANS_DOWN,
    }
    
    private THPanSubState mSubState;
    private Vector2 mCameraStartPos;
    private Vector2 mCameraTargetPos;
    
    private THCharacter mCharacter;
    
    public THPanState(THCharacter character) {
      mCharacter = character;
    }
    
    public override void Initialize() {
      THGame.GetGameplay().GetHUD().SetVisible(false);
      THGame.GetGameplay().GetHero().mSprite.SetVisible(false);
      
      THGame.GetGameplay().mCamera.Detach();
      
      mSubState = THPanSubState.BEGIN;
      THRoom room = THGame.GetGameplay().GetCurrentRoom();
      RectangleF bounds = room.GetPixelBounds();
      mCameraStartPos = bounds.GetTopCenter();
      // Moves down by half the camera height, so the top of the view lines up with the top of the
      // room.
      mCameraStartPos.Y += THGame.GetGameplay().mCamera.GetSize().Y / 2.0f;
      THGame.GetGameplay().mCamera.SetPosition(mCameraStartPos);
      // The target is clamped to the room, so the pan stops where the view meets the room's bottom
      // edge.
      mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(bounds.GetBottomCenter(), room);
      
      base.Initialize();
    }
    
    public override bool Update(float elapsedFrames, float elapsedMusicFrames) {
      switch (mSubState) {
      case THPanSubState.BEGIN:
        mSubState = THPanSubState.CAMERA_PANS_DOWN;
        // BEGIN advances and recurses at once, so the pan already moves on the first frame.
        return Update(elapsedFrames, elapsedMusicFrames);
      case THPanSubState.CAMERA_PANS_DOWN:
        Vector2 camPos = THGame.GetGameplay().mCamera.GetPosition();
        camPos.Y += 1.0f * elapsedFrames;
        if (camPos.Y >= mCameraTargetPos.Y) {
          // On arrival the camera snaps exactly to the target. Following, visibility, the
          // character and room clamping are then restored, and the method returns false.
          THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
          THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
          THGame.GetGameplay().GetHUD().SetVisible(true);
          THGame.GetGameplay().GetHero().mSprite.SetVisible(true);
          mCharacter.SetPaused(false);
          THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
          return false;
        }
        else {
          THGame.GetGameplay().mCamera.SetPosition(camPos);
        }
        break;
      }
      
      return true;
    }
  }
}
