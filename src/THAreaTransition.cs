/*
 * Runs a door-to-door move between areas as a game state. Input and hero are paused, the hero
 * slides into the source door, screen and music fade out, the destination area and room are
 * loaded, the hero is placed at the destination door, the screen fades back in, and the hero
 * slides out before everything is unpaused. Update steps a state machine held in mSlideState and
 * returns true until RESUME_PLAY runs. The slide direction chosen in Initialize is used on both
 * sides, and the hero's offset from the source door is carried over to the destination door.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
	class THAreaTransition : THGameState
	{
		/// <summary>
		/// World units per frame for both sliding phases; at elapsedFrames 2 the hero moves 3
		/// units.
		/// </summary>
		public const float SUCK_SPEED = 1.5f;

		/// <summary>
		/// Copied into mExitMargin by Initialize; the spit-out phase compares the hero against the
		/// destination door edge plus or minus this distance.
		/// </summary>
		public static float EXIT_MARGIN = 4;

		/// <summary>
		/// Fade lengths are in frames; the fade-out lowers music volume together with screen
		/// brightness.
		/// </summary>
		public static float FADE_OUT_DURATION = 90;

		public static float FADE_IN_DURATION = 60;

		string mSourceDoor;

		string mDestDoor;

		string mSourceRoom;

		string mDestRoom;

		string mDestArea;

		THHero mCharacter;

		private enum THRoomSlideDir
		{
			UP,
			DOWN,
			LEFT,
			RIGHT
		}

		THRoomSlideDir mSlideDir;

		private enum THRoomSlideState
		{
			SUCK_CHARACTER_INTO_DOOR,
			FADE_OUT,
			FADE_IN,
			SPIT_CHARACTER_OUT_OF_DOOR,
			RESUME_PLAY
		}

		THRoomSlideState mSlideState;

		/// <summary>
		/// Length of the running fade, set to FADE_OUT_DURATION or FADE_IN_DURATION as each fade
		/// starts, when mFrameCount is also reset to 0.
		/// </summary>
		float mFrameTotal;

		float mFrameCount;

		/// <summary>
		/// Hero position minus source door position, captured in Initialize; at the destination
		/// door it keeps the hero's place across the door, while the coordinate along the slide
		/// direction is overwritten.
		/// </summary>
		Vector2 mStartingOffsetFromDoor;

		public float mExitMargin = EXIT_MARGIN;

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
			// Input and the hero stay paused for the whole transition; only RESUME_PLAY unpauses
			// them.
			THGame.mGame.mInput.SetPaused(true);
			mCharacter.SetPaused(true);
			RectangleF charCollisionBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
			mSlideState = THRoomSlideState.SUCK_CHARACTER_INTO_DOOR;
			THDoor door = THGame.GetGameplay().GetCurrentRoom().GetDoor(mSourceDoor);
			if (door == null)
			{
				THDebug.Print(THLogPriority.ERROR, "Door " + mSourceDoor + " was not found in this room.  Did the character go outside the room bounds?");
				// Jumping to RESUME_PLAY makes the next Update unpause input and hero and end the
				// transition without any sliding or fading.
				mSlideState = THRoomSlideState.RESUME_PLAY;
				return;
			}
			// The hero is pulled toward the door from the side it is on. For a horizontal door
			// (rooms left and right, see THDoor) a hero left of it moves RIGHT; for a vertical
			// door a hero above it moves DOWN.
			if (door.GetOrientation() == THDoorOrientation.HORIZONTAL)
			{
				if (charCollisionBounds.X < door.GetPosition().X)
				{
					mSlideDir = THRoomSlideDir.RIGHT;
				}
				else
				{
					mSlideDir = THRoomSlideDir.LEFT;
				}
			}
			else if (charCollisionBounds.Y < door.GetPosition().Y)
			{
				mSlideDir = THRoomSlideDir.DOWN;
			}
			else
			{
				mSlideDir = THRoomSlideDir.UP;
			}
			mStartingOffsetFromDoor = mCharacter.GetPosition() - door.GetPosition();
			mExitMargin = EXIT_MARGIN;
			THGame.mGame.mAudio.mEnterDoorSound.Play();
			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			THRoomSlideState state = mSlideState;
			switch (state)
			{
				case THAreaTransition.THRoomSlideState.SUCK_CHARACTER_INTO_DOOR:
				{
					// Move the character into the door.
					Vector2 position = mCharacter.GetPosition();
					switch (mSlideDir)
					{
						case THAreaTransition.THRoomSlideDir.RIGHT:
							position.X += SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.LEFT:
							position.X -= SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.DOWN:
							position.Y += SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.UP:
							position.Y -= SUCK_SPEED * elapsedFrames;
							break;
					}
					mCharacter.SetPosition(position);
					RectangleF charCollisionBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
					RectangleF charVisBounds = mCharacter.GetVisualBounds();
					RectangleF totalCharBounds = RectangleF.Union(charCollisionBounds, charVisBounds);
					bool finishedSucking = false;
					// The source door is looked up again each frame; this phase is reached only
					// when Initialize found it.
					RectangleF doorWorldColBounds = THGame.GetGameplay().GetCurrentRoom().GetDoor(mSourceDoor).GetWorldCollisionBounds().CreateBoundingRect();
					// The hero counts as inside once the union of its collision and visual bounds
					// passes the door's near edge. Example for RIGHT: door left edge 100, hero
					// left edge 99.5; one 1.5-unit step gives 101 > 100, so the fade-out starts.
					switch (mSlideDir)
					{
						case THAreaTransition.THRoomSlideDir.RIGHT:
							if (totalCharBounds.Left > doorWorldColBounds.Left)
							{
								finishedSucking = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.LEFT:
							if (totalCharBounds.Right < doorWorldColBounds.Right)
							{
								finishedSucking = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.DOWN:
							if (totalCharBounds.Top > doorWorldColBounds.Top)
							{
								finishedSucking = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.UP:
							if (totalCharBounds.Bottom < doorWorldColBounds.Bottom)
							{
								finishedSucking = true;
							}

							break;
					}
					if (finishedSucking)
					{
						mFrameCount = 0;
						mFrameTotal = FADE_OUT_DURATION;
						mSlideState = THRoomSlideState.FADE_OUT;
					}
					break;
				}
				case THAreaTransition.THRoomSlideState.FADE_OUT:
				{
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						// Example: 45 of 90 frames gives alpha 0.5, so brightness and music volume
						// are both 0.5.
						float alpha = mFrameCount / mFrameTotal;
						THGame.mGraphics.SetScreenBrightness(1 - alpha);
						float newMusicVolume = 1 - alpha;
						THGame.mGame.mAudio.SetMusicVolume(newMusicVolume);
					}
					else
					{
						// mFrameCount can overshoot mFrameTotal, so the end values are set to
						// exactly 0 rather than computed.
						THGame.mGraphics.SetScreenBrightness(0);
						THGame.mGame.mAudio.SetMusicVolume(0);
						// The camera is detached and its room clamp turned off before LoadArea
						// swaps the current room; it follows the hero and is clamped again only
						// after the hero has been placed.
						THGame.GetGameplay().mCamera.Detach();
						THGame.GetGameplay().mCamera.SetClampToCurrentRoom(false);
						THGame.GetGameplay().LoadArea(mCharacter, mDestArea, mDestRoom);
						THRoom destRoom = THGame.GetGameplay().GetCurrentRoom();
						// The new room stays fully paused through the fade-in and spit-out;
						// RESUME_PLAY unpauses it.
						destRoom.SetFullyPaused(true);
						THDoor doorDest = destRoom.GetDoor(mDestDoor);
						Vector2 startingPos = doorDest.GetPosition() + mStartingOffsetFromDoor;
						RectangleF visBounds = mCharacter.mSprite.GetVisualBounds();
						Vector2 origin = mCharacter.mSprite.GetOrigin();
						// Each case replaces only the slide axis so the hero sits at the door edge
						// it will walk out from; visual bounds and origin turn that edge into a
						// sprite position. Example for RIGHT: door right edge 200, visual width
						// 16, origin x 8 gives X = 200 - 16 + 8 = 192.
						switch (mSlideDir)
						{
							case THAreaTransition.THRoomSlideDir.RIGHT:
								// Character should be placed at the very right side of a RIGHT door
								startingPos.X = doorDest.GetWorldCollisionBounds().GetRight() - visBounds.Width;
								startingPos.X += origin.X;
								break;
							case THAreaTransition.THRoomSlideDir.LEFT:
								// Character should be placed at the very left side of a LEFT door
								startingPos.X = doorDest.GetWorldCollisionBounds().GetLeft();
								startingPos.X += origin.X;
								break;
							case THAreaTransition.THRoomSlideDir.DOWN:
								// Character should be placed at the very bottom of a DOWN door
								startingPos.Y = doorDest.GetWorldCollisionBounds().GetBottom() - visBounds.Height;
								startingPos.Y += origin.Y;
								break;
							case THAreaTransition.THRoomSlideDir.UP:
								// Character should be placed at the very top of an UP door
								startingPos.Y = doorDest.GetWorldCollisionBounds().GetTop();
								startingPos.Y += origin.Y;
								break;
						}
						mCharacter.SetPosition(startingPos);
						THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
						THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
						// Updating once here moves the camera onto the hero in this same frame,
						// before the fade-in starts showing the room.
						THGame.GetGameplay().mCamera.Update(elapsedFrames);
						mFrameCount = 0;
						mFrameTotal = FADE_IN_DURATION;
						mSlideState = THAreaTransition.THRoomSlideState.FADE_IN;
					}

					break;
				}
				case THAreaTransition.THRoomSlideState.FADE_IN:
				{
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						// Brightness rises linearly, e.g. 30 of 60 frames gives 0.5; music volume
						// is not touched in this phase.
						float alpha = mFrameCount / mFrameTotal;
						THGame.mGraphics.SetScreenBrightness(alpha);
					}
					else
					{
						THGame.mGraphics.SetScreenBrightness(1f);
						// The door sound plays again as the hero starts walking out.
						THGame.mGame.mAudio.mEnterDoorSound.Play();
						mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
					}

					break;
				}
				case THAreaTransition.THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR:
				{
					Vector2 position = mCharacter.GetPosition();
					switch (mSlideDir)
					{
						case THAreaTransition.THRoomSlideDir.RIGHT:
							position.X += SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.LEFT:
							position.X -= SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.DOWN:
							position.Y += SUCK_SPEED * elapsedFrames;
							break;
						case THAreaTransition.THRoomSlideDir.UP:
							position.Y -= SUCK_SPEED * elapsedFrames;
							break;
					}
					mCharacter.SetPosition(position);
					RectangleF charCollisionBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
					RectangleF charVisBounds = mCharacter.GetVisualBounds();
					RectangleF totalCharBounds = RectangleF.Union(charCollisionBounds, charVisBounds);
					bool finishedSpitting = false;
					// Uses the destination door, since LoadArea has made the destination room
					// current.
					RectangleF doorWorldColBounds = THGame.GetGameplay().GetCurrentRoom().GetDoor(mDestDoor).GetWorldCollisionBounds().CreateBoundingRect();
					// The exit ends once the hero's combined bounds are fully past the door's far
					// side plus a margin. Example for RIGHT: door right edge 200 and mExitMargin 4
					// need a left edge above 204.
					switch (mSlideDir)
					{
						case THAreaTransition.THRoomSlideDir.RIGHT:
							if (totalCharBounds.Left > doorWorldColBounds.Right + mExitMargin)
							{
								finishedSpitting = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.LEFT:
							if (totalCharBounds.Right < doorWorldColBounds.Left - mExitMargin)
							{
								finishedSpitting = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.DOWN:
							if (totalCharBounds.Top > doorWorldColBounds.Bottom + 8)
							{
								finishedSpitting = true;
							}

							break;
						case THAreaTransition.THRoomSlideDir.UP:
							if (totalCharBounds.Bottom < doorWorldColBounds.Top - mExitMargin)
							{
								finishedSpitting = true;
							}

							break;
					}
					if (finishedSpitting)
					{
						mSlideState = THRoomSlideState.RESUME_PLAY;
					}

					break;
				}
				case THAreaTransition.THRoomSlideState.RESUME_PLAY:
				{
					// Unpauses input, the room and the hero; this is the only case in which Update
					// returns false, ending the transition.
					THGame.mGame.mInput.SetPaused(false);
					THGame.GetGameplay().GetCurrentRoom().SetFullyPaused(false);
					mCharacter.SetPaused(false);
					return false;
				}
			}
			return true;
		}
	}
}
