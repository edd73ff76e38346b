/*
 * Runs a paused game state that carries the hero through a secret-world entrance, either from the
 * current area into one of its secret areas or back out again. The constructor resolves the
 * destination room and door up front, and Initialize pauses input and the hero. Update then steps
 * a small state machine: BEGIN settles the screen scale, GLITCH_OUT ramps the CRT distortion up,
 * TeleportToNewRoom loads the room and places the hero, GLICH_IN ramps the distortion back down,
 * and RESUME_PLAY unpauses everything. Update returns true while the transition runs and false
 * once it is over.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Globalization;


namespace WelveRex
{
	class THSecretWorldTransition : THGameState
	{
		private enum THSecretWorldTransitionState
		{
			BEGIN,		// gather information...
			GLITCH_OUT, 
			GLICH_IN,
			RESUME_PLAY
		}
				
		private THSecretArea mDestSecretArea = null; 		// set for only one transition type
		private THSecretWorldEntrance mSourceDoor = null; 	// set only for one transition type
		private THSecretWorldEntrance mDestDoor = null;
		private THRoom mSourceRoom = null;
		private THRoom mDestRoom = null;
		private THHero mCharacter = null;
		private THSecretWorldTransitionState mSubState;
		/// <summary>
		/// Progress through the current glitch phase. Both phases reset these to 0 and
		/// GLITCH_DURATION, so t = count / total; after 3.5 of 7 frames, t is 0.5.
		/// </summary>
		private float mFrameTotal = 0;
		private float mFrameCount = 0;

		// This is used to reset the CRT Effect if needed..
		private bool mEnteringSecretArea = false; 
		// Padding for being spit out of the level without being in collision.
		private const float EXIT_MARGIN = 2f;

		// Error for glitch effects..
		private const float CRT_SYNC_ERROR_AMOUNT = 1f;

		// Peak intensity for CRT Effect during the transition..
		private const float CRT_TRANSITION_STRENGTH = 6f;

		// Frames
		private const float GLITCH_DURATION = 7f;

		/// <summary>
		/// Resting CRT strength kept while inside a secret area, and the level GLICH_IN settles on
		/// when entering one.
		/// </summary>
		public const float SECRET_WORLD_CRT_EFFECT_STRENGTH = 1.5f;

		public THSecretWorldTransition(THSecretWorldEntrance sourceDoor, string destDoor, string destRoom, THHero character)
		{
			// If moving from main world to secret world
			mSourceDoor = sourceDoor;
			mSourceRoom = THGame.GetGameplay().GetCurrentRoom();
			// When the source room's map is the current area, the hero is in the main world, and
			// the secret area is found from the source door. Otherwise the destination room is
			// looked up in the current area.
			if (mSourceRoom.GetAreaMap() == THGame.GetGameplay().GetCurrentArea())
			{
				mEnteringSecretArea = true;
				mDestSecretArea = mSourceRoom.GetAreaMap().GetSecretArea(sourceDoor);
				mDestRoom = mDestSecretArea.GetRoom(destRoom);
			}
			else
			{
				mEnteringSecretArea = false;
				mDestSecretArea = null;
				mDestRoom = THGame.GetGameplay().GetCurrentArea().GetRoom(destRoom);
			}

			// The destination door is looked up by name in the resolved room, and
			// TeleportToNewRoom places the hero against it.
			mDestDoor = mDestRoom.GetSecretWorldEntrance(destDoor);
			mCharacter = character;
		}

		public override void Initialize()
		{
			THGame.mGame.mInput.SetPaused(true);
			mCharacter.SetPaused(true);
			mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
			mSubState = THSecretWorldTransitionState.BEGIN;
			THGame.mGame.mAudio.mSecretWorldEntranceSound.Play();
			base.Initialize();
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			switch (mSubState)
			{
				case THSecretWorldTransitionState.BEGIN:
					// A destination without its own ScreenScale would otherwise keep the source
					// room's scale, so both scales are reset to 1. A destination that has one gets
					// it applied in TeleportToNewRoom. BEGIN lasts a single update.
					string destRoomScreenScaleVal = mDestRoom.GetProperty("ScreenScale");
					if (string.IsNullOrEmpty(destRoomScreenScaleVal))
					{
						string sourceRoomScreenScaleVal = mSourceRoom.GetProperty("ScreenScale");
						if (!string.IsNullOrEmpty(sourceRoomScreenScaleVal))
						{
							THGame.mGraphics.SetRenderTargetScale(1f);
							THGame.GetGameplay().mCamera.SetScreenScale(1f);
						}
					}
					mFrameCount = 0;
					mFrameTotal = GLITCH_DURATION;
					mSubState = THSecretWorldTransitionState.GLITCH_OUT;
					// Disable effects for smoother transition...
					mSourceRoom.GetAreaMap().SetSecretEntranceCRTEffectEnabled(false);
					break;

				case THSecretWorldTransitionState.GLITCH_OUT:
					// Glitch everything crazy crazy levels
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						float t = mFrameCount / mFrameTotal;
						float newCRTStrength = 0f;
						// The start value is the amount set on the previous frame, so each step
						// closes a fraction t of the remaining gap, and the ramp toward 6 is
						// steeper than linear. The sync error grows linearly from 0 to 1.
						newCRTStrength = MathHelper.Lerp(THGame.mGraphics.GetCRTEffectAmount(), CRT_TRANSITION_STRENGTH, t);
						THGame.mGraphics.SetCRTEffectAmount(newCRTStrength, 0);
						THGame.mGraphics.SetCRTVSyncError(t * CRT_SYNC_ERROR_AMOUNT);
					}
					else
					{
						// TeleportToNewRoom resets the counter and switches to GLICH_IN.
						TeleportToNewRoom();
					}

					break;

				// Show CRT effects at full blast...
				case THSecretWorldTransitionState.GLICH_IN:
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						// With t falling from 1 to 0, the strength eases down to its resting
						// value. When entering at t = 0.5, it is 1.5 + 0.5 × 4.5 = 3.75.
						float t = 1f - (mFrameCount / mFrameTotal);	// reverse the equation
						float newCRTStrength = 0f;
						if( mEnteringSecretArea )
							newCRTStrength = MathHelper.Lerp(SECRET_WORLD_CRT_EFFECT_STRENGTH, CRT_TRANSITION_STRENGTH, t);
						else 
							newCRTStrength = MathHelper.Lerp(0, CRT_TRANSITION_STRENGTH, t);
						THGame.mGraphics.SetCRTEffectAmount(newCRTStrength, 0);
						THGame.mGraphics.SetCRTVSyncError(t * CRT_SYNC_ERROR_AMOUNT);
					}
					else
					{
						// The last in-progress frame stops short of t = 0, so the resting values
						// are set exactly here.
						if( mEnteringSecretArea )
							THGame.mGraphics.SetCRTEffectAmount(SECRET_WORLD_CRT_EFFECT_STRENGTH, 0);
						else 
							THGame.mGraphics.SetCRTEffectAmount(0,0);
						THGame.mGraphics.SetCRTVSyncError(0);
						mSubState = THSecretWorldTransitionState.RESUME_PLAY;
					}
						
					break;

					// Final state. Return to the game..
				case THSecretWorldTransitionState.RESUME_PLAY:
					// Undoes the pauses from Initialize and TeleportToNewRoom. It also turns the
					// entrance effects back on for the destination map, since BEGIN turned them
					// off on the source map.
					THGame.mGame.mInput.SetPaused(false);
					mDestRoom.SetFullyPaused(false);
					mDestRoom.SetFullyInRoom(true);
					mCharacter.SetPaused(false);
					// Reenable effects. 
					mDestRoom.GetAreaMap().SetSecretEntranceCRTEffectEnabled(true);

					// The first-secret-world dialogue is queued on each transition until the save
					// marks it completed. A null cutscene is skipped.
					if (!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_FirstSecretWorld"))
					{
						THCutsceneState cSt = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_FirstSecretWorld", THGame.GetGameplay().GetContent(), null);
						if (cSt != null)
							THGame.mGame.AddUIState(cSt);						
					}

					if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.SecretWorld))
					{
						THGame.mGame.GetTrophyManager().Unlock(THTrophies.SecretWorld);
					}
					return false;
			}
			return true;
		}

		internal void TeleportToNewRoom()
		{
			THGame.GetGameplay().SetCurrentSecretArea(mDestSecretArea);
			// The current secret area is set first; when leaving a secret area, mDestSecretArea is
			// null.
			THGame.GetGameplay().LoadRoom(mDestRoom.GetAreaMap(), mCharacter, mDestRoom.GetName());

			mSourceRoom.SetFullyPaused(true);
			mDestRoom.SetFullyPaused(true);

			RectangleF destDoorBounds = mDestDoor.GetDoorBounds().CreateBoundingRect();
			// If the door lies outside the room's camera bounds, those bounds are switched off, so
			// the camera can show the hero at the door.
			if (mDestRoom.GetUseCameraBounds() && !destDoorBounds.Intersects((RectangleF)mDestRoom.GetCameraBounds()))
				mDestRoom.SetUseCameraBounds(false);

			// Zero smoothing makes the camera jump to the new room instead of panning across.
			THGame.GetGameplay().mCamera.SetPositionSmoothing(0f);	
			
			// enforce a scale which wasn't explicitly set as it's needed for relative positioning.
			float screenScale = 1.0f;
			string destRoomScaleVal = mDestRoom.GetProperty("ScreenScale");
			if ( !string.IsNullOrEmpty(destRoomScaleVal))
			{
				// The invariant culture makes "1.5" parse the same whatever the machine's locale.
				screenScale = float.Parse(destRoomScaleVal, CultureInfo.InvariantCulture);
				if( screenScale != THGame.GetGameplay().mCamera.GetScreenScale() )
					THGame.GetGameplay().mCamera.SetScreenScale(screenScale);
			}

			// The render scale falls back to the screen scale. With ScreenScale 2 and no
			// RenderTargetScale it is 2, and with neither property it is 1.
			float renderScale = screenScale;
			string renderScaleVal = mDestRoom.GetProperty("RenderTargetScale");
			if (!string.IsNullOrEmpty(renderScaleVal))
			{
				renderScale = float.Parse(renderScaleVal, CultureInfo.InvariantCulture);
			}

			THGame.mGraphics.SetRenderTargetScale(renderScale);
			
			Vector2 currCharMiddlePosition = mCharacter.GetPosition();
			RectangleF charBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
			RectangleF mDestPixelBounds = mDestRoom.GetPixelBounds();

			// Place player appropriately
			if( mDestDoor.GetOpeningDir() == THCollisionDirs.Left )
			{
				// For a left opening, the hero stands outside the door by half its width plus the
				// margin. With the door's left edge at 100 and a hero width of 16, x = 100 − (8 +
				// 2) = 90.
				currCharMiddlePosition = new Vector2(destDoorBounds.Left - (charBounds.Width/2f + EXIT_MARGIN), destDoorBounds.Bottom);
			}
			else if( mDestDoor.GetOpeningDir() == THCollisionDirs.Top ) 
			{
				currCharMiddlePosition = new Vector2(destDoorBounds.Center.X, destDoorBounds.Top);
			}
			else if( mDestDoor.GetOpeningDir() == THCollisionDirs.Right ) 
			{
				currCharMiddlePosition = new Vector2(destDoorBounds.Right + (charBounds.Width/2f + EXIT_MARGIN), destDoorBounds.Bottom);
			}
			else if( mDestDoor.GetOpeningDir() == THCollisionDirs.Bottom ) 
			{
				// For a bottom opening, the hero goes below the door by its full height plus the
				// margin. If the opening direction is none of the four, the position is left
				// unchanged.
				currCharMiddlePosition = new Vector2(destDoorBounds.Center.X, destDoorBounds.Bottom + mCharacter.GetWorldCollisionBounds().CreateBoundingRect().Height + EXIT_MARGIN);
			}
			
			mCharacter.SetPosition(currCharMiddlePosition);

			// These resets drive the GLICH_IN countdown on the next update.
			mFrameCount = 0;
			mFrameTotal = GLITCH_DURATION;
			mSubState = THSecretWorldTransitionState.GLICH_IN;
		}
	}
}
