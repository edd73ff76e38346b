/*
 * Moves the hero through a door into another area as a five-step state machine driven by Update.
 * Initialize freezes input and the hero, picks a slide direction from the hero's side of the
 * source door, and stores the hero's offset from that door. Update pushes the hero into the door
 * at a fixed speed, fades screen and music to black, loads the destination area and places the
 * hero at the matching door. It then fades back in, pushes the hero out until clear by a margin,
 * lifts the pauses and returns false. The one direction steers both slides and the placement.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THAreaTransition : THGameState
    {
        /// <summary>
        /// Default for mExitMargin, copied in by Initialize. The out-slide must clear the
        /// destination door by this many units.
        /// </summary>
        public static float EXIT_MARGIN = 4;
        /// <summary>
        /// Frame counts for the two fades; both fade branches compare the shared counter against
        /// them.
        /// </summary>
        public static float FADE_OUT_DURATION = 90;
        public static float FADE_IN_DURATION = 60;
        /// <summary>
        /// Units moved per elapsed frame during both slides, so 1.5 units when one frame elapses.
        /// </summary>
        public const float SUCK_SPEED = 1.5f;

        /// <summary>
        /// Chosen once in Initialize and reused for the in-slide, the placement at the destination
        /// door and the out-slide.
        /// </summary>
        enum THRoomSlideDir
        {
            UP,
            DOWN,
            LEFT,
            RIGHT
        }

        /// <summary>
        /// Update runs these in order. RESUME_PLAY is also the fallback when the source door is
        /// missing.
        /// </summary>
        enum THRoomSlideState
        {
            SUCK_CHARACTER_INTO_DOOR,
            FADE_OUT,
            FADE_IN,
            SPIT_CHARACTER_OUT_OF_DOOR, 
            RESUME_PLAY
        }
        /// <summary>
        /// Door names are looked up in whichever room is current: mSourceDoor before the area
        /// loads, mDestDoor after.
        /// </summary>
        private string mSourceDoor;
        private string mDestDoor;
        private string mSourceRoom;
        /// <summary>
        /// Passed to LoadArea together with mDestArea.
        /// </summary>
        private string mDestRoom;
        private string mDestArea;
        private THHero mCharacter;
        private THRoomSlideDir mSlideDir;
        private THRoomSlideState mSlideState;
        public float mExitMargin = 4;

        /// <summary>
        /// Shared by both fades and reset to 0 before each one.
        /// </summary>
        private float mFrameTotal;
        private float mFrameCount;

        /// <summary>
        /// Hero position minus source door position. It is reused at the destination so the hero
        /// keeps its place along the door, while the crossing axis is replaced.
        /// </summary>
        private Vector2 mStartingOffsetFromDoor;

        public THAreaTransition(string sourceDoor, string sourceRoom, string destDoor, string destRoom, string destArea, THHero character)
        {
            mSourceRoom = sourceRoom;
            mDestRoom = destRoom;
            mSourceDoor = sourceDoor;
            mDestDoor = destDoor;
            mDestArea = destArea;
            mCharacter = character;
        }


        public override void Initialize()
        {
            THGame.mGame.mInput.SetPaused(true);
            mCharacter.SetPaused(true);

            // The box's X and Y are compared with the door position to tell which side the hero is
            // on.
            RectangleF charBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();

            mSlideState = THRoomSlideState.SUCK_CHARACTER_INTO_DOOR;

            THDoor door = THGame.GetGameplay().GetCurrentRoom().GetDoor(mSourceDoor);
            // With no source door the state goes straight to resuming play, which undoes the
            // pauses above.
            if (door == null)
            {
                THDebug.Print(THLogPriority.ERROR, "Door " + mSourceDoor + " was not found in this room.  Did the character go outside the room bounds?");    
                mSlideState = THRoomSlideState.RESUME_PLAY;
                return;
            }

            // A vertical door is crossed sideways: a box starting left of the door's X slides
            // right, otherwise left. A horizontal door is crossed vertically: above its Y slides
            // down, otherwise up.
            if (door.GetOrientation() == THDoor.THDoorOrientation.VERTICAL)
            {
                if (charBounds.X < door.GetPosition().X)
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
                if (charBounds.Y < door.GetPosition().Y)
                {
                    mSlideDir = THRoomSlideDir.DOWN;
                }
                else
                {
                    mSlideDir = THRoomSlideDir.UP;
                }
            }
            mStartingOffsetFromDoor = mCharacter.GetPosition() - door.GetPosition();
            mExitMargin = EXIT_MARGIN;
            // The door sound plays here on entry and again when the fade-in ends.
            THGame.mGame.mAudio.mEnterDoorSound.Play();
            base.Initialize();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            switch(mSlideState)
            {
                case THRoomSlideState.SUCK_CHARACTER_INTO_DOOR:
                    // keep sucking the character into the door until they are completely sucked in (leaving behind their doppleganger)
                    Vector2 position = mCharacter.GetPosition();
                    // Each Update moves the hero by SUCK_SPEED times the elapsed frames in the
                    // chosen direction.
                    switch(mSlideDir)
                    {
                        case THRoomSlideDir.RIGHT:
                            position.X += SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.LEFT:
                            position.X -= SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.DOWN:
                            position.Y += SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.UP:
                            position.Y -= SUCK_SPEED * elapsedFrames;
                            break;
                    }
                    mCharacter.SetPosition(position);
                    THCollidable collidabeWorld = mCharacter.GetWorldCollisionBounds();
                    RectangleF charBoundsWorld = collidabeWorld.CreateBoundingRect();
                    RectangleF charVisualBounds = mCharacter.GetVisualBounds();
                    // The union of collision and visual bounds makes the test wait for whichever
                    // part of the hero trails furthest back.
                    RectangleF charCombinedBounds = RectangleF.Union(charBoundsWorld, charVisualBounds);

                    bool passedThroughDoor = false;
                    // The door is fetched again on each update. Initialize returned early if it
                    // was missing, so this repeats a lookup that succeeded.
                    THDoor door = THGame.GetGameplay().GetCurrentRoom().GetDoor(mSourceDoor);
                    THCollidable doorCollidable = door.GetWorldCollisionBounds();
                    RectangleF doorBounds = doorCollidable.CreateBoundingRect();
                    // Sliding right ends once the trailing left edge is past the door's left edge,
                    // and the other three cases mirror this with the matching edge.
                    switch (mSlideDir)
                    {
                        case THRoomSlideDir.RIGHT:
                            if (charCombinedBounds.Left > doorBounds.Left)
                                passedThroughDoor = true;
                            break;
                        case THRoomSlideDir.LEFT:
                            if (charCombinedBounds.Right < doorBounds.Right)
                                passedThroughDoor = true;
                            break;
                        case THRoomSlideDir.DOWN:
                            if (charCombinedBounds.Top > doorBounds.Top)
                                passedThroughDoor = true;
                            break;
                        case THRoomSlideDir.UP:
                            if (charCombinedBounds.Bottom < doorBounds.Bottom)
                                passedThroughDoor = true;
                            break;
                    }
                    if (passedThroughDoor == true)
                    {
                        mFrameCount = 0;
                        mFrameTotal = FADE_OUT_DURATION;
                        mSlideState = THRoomSlideState.FADE_OUT;
                    }
                    break;

                case THRoomSlideState.FADE_OUT:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < mFrameTotal)
                    {
                        // Screen brightness and music volume fall together, so 45 of 90 frames
                        // sets both to 0.5.
                        float fadeLerpValue = mFrameCount / mFrameTotal;
                        THGame.mGraphics.SetScreenBrightness(1.0f - fadeLerpValue);

                        float volume = 1.0f - fadeLerpValue;
                        THGame.mGame.mAudio.SetMusicVolume(volume);
                    }
                    else
                    {
                        // Both values are forced to exactly 0, since the counter may overshoot the
                        // total.
                        THGame.mGraphics.SetScreenBrightness(0);
                        THGame.mGame.mAudio.SetMusicVolume(0);

                        // The camera is detached and unclamped before the area loads, and is
                        // reattached and clamped only after the hero has been placed.
                        THGame.GetGameplay().mCamera.Detach();
                        THGame.GetGameplay().mCamera.SetClampToCurrentRoom(false);
                        THGame.GetGameplay().LoadArea(mCharacter, mDestArea, mDestRoom);

                        THRoom current = THGame.GetGameplay().GetCurrentRoom();

                        // The new room stays fully paused until RESUME_PLAY.
                        current.SetFullyPaused(true);

                        THDoor destinationDoor = current.GetDoor(mDestDoor);

                        // Project character through to the destination door.
                        Vector2 targetPosition = destinationDoor.GetPosition() + mStartingOffsetFromDoor;
                        // Along the crossing axis the stored offset is replaced. Moving right, X
                        // is the door's right edge minus the sprite width plus the origin's X. For
                        // example, an edge at 200, width 16 and origin 8 give 192. Moving left
                        // uses the left edge plus the origin's X; down and up do the same with
                        // bottom, height and top.
                        RectangleF spriteVisualBounds = mCharacter.mSprite.GetVisualBounds();
                        Vector2 origin = mCharacter.mSprite.GetOrigin();

                        switch (mSlideDir)
                        {
                            case THRoomSlideDir.RIGHT:
                                {
                                    THCollidable dc = destinationDoor.GetWorldCollisionBounds();
                                    targetPosition.X = dc.GetRight() - spriteVisualBounds.Width;
                                    targetPosition.X += origin.X;
                                }
                                break;
                            case THRoomSlideDir.LEFT:
                                {
                                    THCollidable dc = destinationDoor.GetWorldCollisionBounds();
                                    targetPosition.X = dc.GetLeft();
                                    targetPosition.X += origin.X;
                                }
                                break;
                            case THRoomSlideDir.DOWN:
                                {
                                    THCollidable dc = destinationDoor.GetWorldCollisionBounds();
                                    targetPosition.Y = dc.GetBottom() - spriteVisualBounds.Height;
                                    targetPosition.Y += origin.Y;
                                }
                                break;
                            case THRoomSlideDir.UP:
                                {
                                    THCollidable dc = destinationDoor.GetWorldCollisionBounds();
                                    targetPosition.Y = dc.GetTop();
                                    targetPosition.Y += origin.Y;
                                }
                                break;
                        }
                        mCharacter.SetPosition(targetPosition);

                        // Following, clamping and one camera Update put the camera on the hero
                        // before brightness returns.
                        THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
                        THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
                        THGame.GetGameplay().mCamera.Update(elapsedFrames);

                        mFrameCount = 0;
                        mFrameTotal = FADE_IN_DURATION;
                        mSlideState = THRoomSlideState.FADE_IN;
                    }
                    break;

                case THRoomSlideState.FADE_IN:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount < mFrameTotal)
                    {
                        // Only brightness rises in this branch, so 30 of 60 frames gives 0.5;
                        // music volume is left as the fade-out set it.
                        float fadeLerpValue = mFrameCount / mFrameTotal;
                        THGame.mGraphics.SetScreenBrightness(fadeLerpValue);
                    }
                    else
                    {
                        THGame.mGraphics.SetScreenBrightness(1.0f);
                        THGame.mGame.mAudio.mEnterDoorSound.Play();

                        mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
                    }
                    break;

                case THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR:
                    // Same direction and speed as the in-slide, so the hero keeps moving the way
                    // it entered.
                    Vector2 newPosition = mCharacter.GetPosition();
                    switch (mSlideDir)
                    {
                        case THRoomSlideDir.RIGHT:
                            newPosition.X += SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.LEFT:
                            newPosition.X -= SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.DOWN:
                            newPosition.Y += SUCK_SPEED * elapsedFrames;
                            break;
                        case THRoomSlideDir.UP:
                            newPosition.Y -= SUCK_SPEED * elapsedFrames;
                            break;
                    }
                    mCharacter.SetPosition(newPosition);
                    THCollidable roomDoorCollidableWorld = mCharacter.GetWorldCollisionBounds();
                    RectangleF charBoundsWorldRoomDoor = roomDoorCollidableWorld.CreateBoundingRect();
                    RectangleF charVisualBoundsRoomDoor = mCharacter.GetVisualBounds();
                    RectangleF charCombinedBoundsRoomDoor = RectangleF.Union(charBoundsWorldRoomDoor, charVisualBoundsRoomDoor);
                    bool passedThroughDoorRoomDoor = false;
                    THRoom dest = THGame.GetGameplay().GetCurrentRoom();
                    THDoor exitDoor = dest.GetDoor(mDestDoor);
                    RectangleF destinationRect = exitDoor.GetWorldCollisionBounds().CreateBoundingRect();
                    // Exit needs the trailing edge to clear the far side of the destination door
                    // plus mExitMargin. Moving right past a door whose right edge is 200 needs a
                    // left edge above 204. Moving down uses a fixed 8 instead of the margin.
                    switch (mSlideDir)
                    {
                        case THRoomSlideDir.RIGHT:
                            if (charCombinedBoundsRoomDoor.Left > destinationRect.Right + mExitMargin)
                                passedThroughDoorRoomDoor = true;
                            break;
                        case THRoomSlideDir.LEFT:
                            if (charCombinedBoundsRoomDoor.Right < destinationRect.Left - mExitMargin)
                                passedThroughDoorRoomDoor = true;
                            break;
                        case THRoomSlideDir.DOWN:
                            if (charCombinedBoundsRoomDoor.Top > destinationRect.Bottom + 8)
                                passedThroughDoorRoomDoor = true;
                            break;
                        case THRoomSlideDir.UP:
                            if (charCombinedBoundsRoomDoor.Bottom < destinationRect.Top - mExitMargin)
                                passedThroughDoorRoomDoor = true;
                            break;
                    }
                    if (passedThroughDoorRoomDoor)
                    {
                        mSlideState = THRoomSlideState.RESUME_PLAY;
                    }
                    break;

                case THRoomSlideState.RESUME_PLAY:
                    // This releases what Initialize and the fade-out froze, and returning false
                    // ends the state.
                    THGame.mGame.mInput.SetPaused(false);
                    THRoom r = THGame.GetGameplay().GetCurrentRoom();
                    r.SetFullyPaused(false);
                    mCharacter.SetPaused(false);
                    return false;
            }
            return true;
        }
    }
}
