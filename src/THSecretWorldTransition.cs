/*
 * Runs a game state that carries the hero through a secret-world entrance to a room in another
 * area, covering the room swap with a CRT glitch. The constructor works out the destination room
 * and door, and Initialize freezes input and the hero. Update then steps through BEGIN,
 * GLITCH_OUT, GLICH_IN and RESUME_PLAY; GLITCH_OUT calls TeleportToNewRoom, which loads the room,
 * applies its scale properties, places the hero by the destination door and starts GLICH_IN. Both
 * glitch phases share mFrameCount and mFrameTotal, which BEGIN and TeleportToNewRoom reset.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using System.Linq;

namespace WelveRex
{
	internal class THSecretWorldTransition : THGameState
	{
		/// <summary>
		/// Sub-states of Update, in the order they run; GLITCH_OUT hands over to GLICH_IN through
		/// TeleportToNewRoom.
		/// </summary>
		private enum THSecretWorldTransitionState 
		{
			BEGIN,
			GLITCH_OUT,
			GLICH_IN,
			RESUME_PLAY
		}

		/// <summary>
		/// Gap added between the hero's collision box and the door edge for left, right and bottom
		/// exits.
		/// </summary>
		private const float EXIT_MARGIN = 2.0f;
		private const float CRT_SYNC_ERROR_AMOUNT = 1.0f;
		private const float CRT_TRANSITION_STRENGTH = 6.0f;
		/// <summary>
		/// Counted in the same units as elapsedFrames, since both glitch phases add elapsedFrames
		/// to mFrameCount until it reaches this value.
		/// </summary>
		private const float GLITCH_DURATION = 7.0f;

		/// <summary>
		/// CRT strength kept while inside a secret area, so GLICH_IN eases down to this value
		/// instead of zero when entering.
		/// </summary>
		public const float SECRET_WORLD_CRT_EFFECT_STRENGTH = 1.5f;

		private THSecretArea mDestSecretArea;
		private THSecretWorldEntrance mSourceDoor;
		private THSecretWorldEntrance mDestDoor;
		private THRoom mSourceRoom;
		private THRoom mDestRoom;
		private THHero mCharacter;

		private THSecretWorldTransitionState mSubState;
		private float mFrameTotal;
		private float mFrameCount;
		/// <summary>
		/// True when moving from a normal area into a secret area; this picks the CRT level
		/// GLICH_IN settles on.
		/// </summary>
		private bool mEnteringSecretArea;


		public THSecretWorldTransition( THSecretWorldEntrance sourceDoor, string destDoor, string destRoom, THHero character )
		{
			mSourceDoor = sourceDoor;
			mSourceRoom = THGame.GetGameplay().GetCurrentRoom();

			// If the source room's map is the current area, the hero is in a normal area: the
			// destination is looked up in the secret area tied to the source door. If not, the
			// destination is a room of the current area and mDestSecretArea stays null, which
			// TeleportToNewRoom passes on as the current secret area.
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


		/// <summary>
		/// Returns true on every frame of the transition and false on the frame RESUME_PLAY gives
		/// control back.
		/// </summary>
		public override bool Update( float elapsedFrames, float elapsedMusicFrames )
		{
			switch ( mSubState )
			{
				case THSecretWorldTransitionState.BEGIN:
                    //if we're passing from a scaled room to a non-scaled room reset
                    if (string.IsNullOrEmpty(mDestRoom.GetProperty("ScreenScale")) && !string.IsNullOrEmpty(mSourceRoom.GetProperty("ScreenScale")))
                    {
                        THGame.mGraphics.SetRenderTargetScale(1.0f);
                        THGame.GetGameplay().mCamera.SetScreenScale(1.0f);
                    }                    

					mFrameCount = 0.0f;
                    mFrameTotal = GLITCH_DURATION;
					mSubState = THSecretWorldTransitionState.GLITCH_OUT;

                    // The entrance CRT effect stays off for the whole transition; RESUME_PLAY
                    // turns it back on for the destination area's map.
                    mSourceRoom.GetAreaMap().SetSecretEntranceCRTEffectEnabled(false);
                    break;

				case THSecretWorldTransitionState.GLITCH_OUT:
					 mFrameCount += elapsedFrames;
					 if ( mFrameCount < mFrameTotal )
					 {
						// The lerp starts from the current CRT amount, which changes each frame,
						// so the ramp eases toward 6. For example, with one frame per update and a
						// start of 0, frame 1 gives 6/7 ≈ 0.86 and frame 2 gives about 2.33. The
						// sync error rises evenly to 1.
						float lerpPercent = mFrameCount / mFrameTotal;
                        float newCRTStrength = 0.0f;
                        newCRTStrength = MathHelper.Lerp(THGame.mGraphics.GetCRTEffectAmount(), CRT_TRANSITION_STRENGTH, lerpPercent);

                        THGame.mGraphics.SetCRTEffectAmount(newCRTStrength, 0.0f);
                        THGame.mGraphics.SetCRTVSyncError(lerpPercent * CRT_SYNC_ERROR_AMOUNT);
					 }
					 else
					 {
                        // On the frame the count reaches the duration, no CRT value is set; the
                        // teleport resets the counter and switches to GLICH_IN.
                        TeleportToNewRoom();
					 }
                    break;

                case THSecretWorldTransitionState.GLICH_IN:
					 mFrameCount += elapsedFrames;
					 if ( mFrameCount < mFrameTotal )
					 {
						// The percentage runs from 1 down to 0, so strength falls from 6. For
						// example, at half duration when entering, the result is 1.5 + 0.5 × 4.5 =
						// 3.75.
						float lerpPercent = 1.0f - (mFrameCount / mFrameTotal);
                        float newCRTStrength = 0.0f;
                        if (mEnteringSecretArea)
                        {
                            newCRTStrength = MathHelper.Lerp(SECRET_WORLD_CRT_EFFECT_STRENGTH, CRT_TRANSITION_STRENGTH, lerpPercent);
                        }
                        else
                        {
                            newCRTStrength = MathHelper.Lerp(0.0f, CRT_TRANSITION_STRENGTH, lerpPercent);
                        }                        

                        THGame.mGraphics.SetCRTEffectAmount(newCRTStrength, 0.0f);
                        THGame.mGraphics.SetCRTVSyncError(lerpPercent * CRT_SYNC_ERROR_AMOUNT);
					 }
					 else
					 {
                         // The ramp ends before the percentage reaches 0, so the final CRT and
                         // sync values are set exactly here.
                         if (mEnteringSecretArea)
                         {
                             THGame.mGraphics.SetCRTEffectAmount(SECRET_WORLD_CRT_EFFECT_STRENGTH, 0.0f);
                         }
                         else
                         {
                             THGame.mGraphics.SetCRTEffectAmount(0.0f, 0.0f);
                         }
                         
                        THGame.mGraphics.SetCRTVSyncError(0.0f);
                        mSubState = THSecretWorldTransitionState.RESUME_PLAY;
					 }
                    break;

                case THSecretWorldTransitionState.RESUME_PLAY:
                    // The destination room was left fully paused by TeleportToNewRoom and only
                    // unpauses here, together with input and the hero.
                    THGame.mGame.mInput.SetPaused(false);
                    mDestRoom.SetFullyPaused(false);
                    mDestRoom.SetFullyInRoom(true);
                    mCharacter.SetPaused(false);
                    mDestRoom.GetAreaMap().SetSecretEntranceCRTEffectEnabled(true);

                    //entering secret are for the first time!
                    if (!THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_FirstSecretWorld"))
                    {
                        // The dialogue is built only while its save entry is not completed, and a
                        // null cutscene is skipped.
                        THCutsceneState cs = THGame.mGame.GetCutsceneFactory().CreateCutscene("DIALOGUE_FirstSecretWorld", THGame.GetGameplay().GetContent(), null);

                        if (cs != null)
                        {
                            THGame.mGame.AddUIState(cs);
                        }  
                    }

                    if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.SecretWorld))
                    {
                        THGame.mGame.GetTrophyManager().Unlock(THTrophies.SecretWorld);
                    } 

                    return false;
			}

			return true;
		}


		/// <summary>
		/// Must run while the CRT effect is at its strongest, because it swaps rooms, moves the
		/// camera and moves the hero in one step.
		/// </summary>
		internal void TeleportToNewRoom()
		{
			THGame.GetGameplay().SetCurrentSecretArea(mDestSecretArea);
			THGame.GetGameplay().LoadRoom(mDestRoom.GetAreaMap(), mCharacter, mDestRoom.GetName());

			// Both rooms stay frozen through GLICH_IN so nothing moves while the screen recovers.
			mSourceRoom.SetFullyPaused(true);
			mDestRoom.SetFullyPaused(true);

			RectangleF destDoorBox = mDestDoor.GetDoorBounds().CreateBoundingRect();

			// If the destination door lies outside the room's camera bounds, those bounds are
			// turned off, so the camera is not clamped away from where the hero appears.
			if (mDestRoom.GetUseCameraBounds() && !destDoorBox.Intersects(mDestRoom.GetCameraBounds()))
			{
				mDestRoom.SetUseCameraBounds(false);
			}

			// Zero smoothing makes the camera jump to the new room instead of panning across.
			THGame.GetGameplay().mCamera.SetPositionSmoothing(0.0f);

            //SCREEN SCALING
            float newScreenScale = 1.0f;
            string screenScale = mDestRoom.GetProperty("ScreenScale");

            if( !String.IsNullOrEmpty( screenScale ) )
            {
                // The invariant culture makes "1.5" parse the same on any locale; a malformed
                // value throws.
                newScreenScale = float.Parse(screenScale, CultureInfo.InvariantCulture);
                if (newScreenScale != THGame.GetGameplay().mCamera.GetScreenScale())
                {
                    THGame.GetGameplay().mCamera.SetScreenScale(newScreenScale);
                }
            }

            //RENDER TARGET SCALING
            float newRenderTargetScale = newScreenScale;
            // With no RenderTargetScale, the render target follows the screen scale; for example,
            // ScreenScale "2" alone gives a render target scale of 2.
            string renderTargetScale = mDestRoom.GetProperty("RenderTargetScale");

            if (!String.IsNullOrEmpty(renderTargetScale))
            {
                newRenderTargetScale = float.Parse(renderTargetScale, CultureInfo.InvariantCulture);
            }

            THGame.mGraphics.SetRenderTargetScale(newRenderTargetScale);

            //POSITION AND DIRECTION
			Vector2 newPosition = mCharacter.GetPosition();
			RectangleF characterBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();

			RectangleF destRoomBounds = mDestRoom.GetPixelBounds();

			if (mDestDoor.GetOpeningDir() == THCollisionDirs.Left)
			{
				// Places the hero's x half its width plus the margin left of the door, at the
				// door's bottom; for example, door left 100 and width 16 give x = 100 − (8 + 2) =
				// 90.
				newPosition = new Vector2(destDoorBox.Left - ((characterBounds.Width / 2.0f) + EXIT_MARGIN), destDoorBox.Bottom);
			}
			else if (mDestDoor.GetOpeningDir() == THCollisionDirs.Top)
			{
				newPosition = new Vector2(destDoorBox.Center.X, destDoorBox.Top);
			}
			else if (mDestDoor.GetOpeningDir() == THCollisionDirs.Right)
			{
				newPosition = new Vector2(destDoorBox.Right + ( ( characterBounds.Width / 2.0f ) + EXIT_MARGIN ), destDoorBox.Bottom );
			}
			else if (mDestDoor.GetOpeningDir() == THCollisionDirs.Bottom)
			{
				// A bottom exit puts the hero below the door by its full collision height plus the
				// margin, centred on the door.
				newPosition = new Vector2(destDoorBox.Center.X, destDoorBox.Bottom + mCharacter.GetWorldCollisionBounds().CreateBoundingRect().Height + EXIT_MARGIN );
			}

			mCharacter.SetPosition(newPosition);

            mFrameCount = 0.0f;
            mFrameTotal = GLITCH_DURATION;
            mSubState = THSecretWorldTransitionState.GLICH_IN;
		}
	}
}
