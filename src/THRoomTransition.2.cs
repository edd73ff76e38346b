/*
 * Moves the hero through a door into a named door of another room on the same area map, one step
 * per Update call, using the THRoomSlideState machine. Initialize pauses input and the hero, picks
 * the slide direction from which side of the source door the hero stands on, and picks the exit
 * margin and fade length from the destination room's type, its music and the destination door's
 * TrapDoor property. Update pulls the hero into the door, then zooms or fades the old room out.
 * TranslateToNewRoom then loads the destination room, places the hero at the destination door and
 * sets up a camera scroll. After the scroll the room fades in, or a staged boss reveal runs, the
 * hero is pushed out, and Update returns false once play resumes.
 */
using WelveRex;
using System;
using System.Globalization;
using System.Linq;
using Bomber;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	// Token: 0x0200028F RID: 655
	internal class THRoomTransition : THGameState
	{
		// Token: 0x0400116F RID: 4463
		public const float UP_LEFT_RIGHT_EXIT_MARGIN = 4f;

		// Token: 0x04001170 RID: 4464
		public const float DOWN_EXIT_MARGIN = 8f;

		// Token: 0x04001172 RID: 4466
		public static float SCROLL_SPEED = 8f;

		// Token: 0x04001173 RID: 4467
		public static float SUCK_SPEED = 1.5f;

		// Token: 0x04001174 RID: 4468
		private const float ZOOM_DURATION = 60f;

		// Token: 0x04001175 RID: 4469
		public const float NORMAL_FADE_DURATION = 15f;

		// Token: 0x04001176 RID: 4470
		public const float BOSS_ROOM_FADE_DURATION = 30f;

		// Token: 0x04001177 RID: 4471
		public const float MUSIC_CHANGE_FADE_DURATION = 60f;

		// Token: 0x04001178 RID: 4472
		public static float BOSS_DOOR_EXIT_MARGIN = 16f;

		// Token: 0x04001179 RID: 4473
		public static float TRAP_DOOR_EXIT_MARGIN = 16f;

		// Token: 0x0400117A RID: 4474
		public static float BOSS_ROOM_DRAMATIC_PAUSE_DURATION = 60f;

		// Token: 0x0400117B RID: 4475
		public static float BOSS_FADE_DURATION = 90f;

		// Token: 0x0400117C RID: 4476
		private THDoor mSourceDoor;

		// Token: 0x0400117D RID: 4477
		private THDoor mDestDoor;

		// Token: 0x0400117E RID: 4478
		private THRoom mSourceRoom;

		// Token: 0x0400117F RID: 4479
		private THRoom mDestRoom;

		// Token: 0x04001180 RID: 4480
		private THHero mCharacter;

		// Token: 0x04001181 RID: 4481
		public float mExitMargin = 4f;

		// Token: 0x04001182 RID: 4482
		private THRoomTransition.THRoomSlideDir mSlideDir;

		// Token: 0x04001183 RID: 4483
		private THRoomTransition.THRoomSlideState mSlideState;

		// Token: 0x04001184 RID: 4484
		private Vector2 mCameraStartPos;

		// Token: 0x04001185 RID: 4485
		private Vector2 mCameraTargetPos;

		// Token: 0x04001186 RID: 4486
		private float mDistance;

		// Token: 0x04001187 RID: 4487
		private float mFrameTotal;

		// Token: 0x04001188 RID: 4488
		private float mFrameCount;

		// Token: 0x04001189 RID: 4489
		public float mFadeDuration = 15f;

		// Token: 0x0400118A RID: 4490
		private float mStartScreenScale = 1f;

		// Token: 0x0400118B RID: 4491
		private float mEndScreenScale = 1f;

		// Token: 0x0400118C RID: 4492
		private float mEndRenderTargetScale = 1f;

		// Token: 0x0400118D RID: 4493
		private bool mTrapDoor;

		/// <summary>
		/// The source room is whatever room is current when this runs, so construct the transition
		/// before another room is loaded. The destination room is looked up by name on that room's
		/// area map, and the destination door is looked up by name inside it.
		/// </summary>
		public THRoomTransition(THDoor sourceDoor, string destDoor, string destRoom, THHero character)
		{
			mSourceDoor = sourceDoor;
			mSourceRoom = THGame.GetGameplay().GetCurrentRoom();
			mDestRoom = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetRoom(destRoom);
			mDestDoor = mDestRoom.GetDoor(destDoor);
			mCharacter = character;
		}

		public override void Initialize()
		{
			// Input and the hero stay paused for the whole transition. Only the RESUME_PLAY step
			// turns input back on, and only the boss pause and RESUME_PLAY unpause the hero.
			THGame.mGame.mInput.SetPaused(true);
			mCharacter.SetPaused(true);
			RectangleF characterBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
			mSlideState = THRoomSlideState.SUCK_CHARACTER_INTO_DOOR;
			// A vertical door means a horizontal slide. For example, with the door at X=200 and
			// the hero's bounds at X=180, the hero is left of the door and slides RIGHT. A
			// horizontal door slides DOWN when the hero is above its Y, otherwise UP.
			if (mSourceDoor.GetOrientation() == THDoorOrientation.Vertical)
			{
				if (characterBounds.X < mSourceDoor.GetPosition().X)
				{
					mSlideDir = THRoomSlideDir.RIGHT;
				}
				else
				{
					mSlideDir = THRoomSlideDir.LEFT;
				}
			}
			else if (characterBounds.Y < mSourceDoor.GetPosition().Y)
			{
				mSlideDir = THRoomSlideDir.DOWN;
			}
			else
			{
				mSlideDir = THRoomSlideDir.UP;
			}

			// Boss rooms always use margin 16 and fade 30. Other rooms use margin 8 going down and
			// 4 otherwise, and a 60-frame fade when the music track changes, else 15 frames.
			if (mDestRoom.GetRoomType() == THRoomType.Boss)
			{
				mExitMargin = BOSS_DOOR_EXIT_MARGIN;
				mFadeDuration = BOSS_ROOM_FADE_DURATION;
			}
			else
			{
				if (mSlideDir == THRoomSlideDir.DOWN)
				{
					mExitMargin = DOWN_EXIT_MARGIN;
				}
				else
				{
					mExitMargin = UP_LEFT_RIGHT_EXIT_MARGIN;
				}
				if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
				{
					mFadeDuration = MUSIC_CHANGE_FADE_DURATION;
				}
				else
				{
					mFadeDuration = NORMAL_FADE_DURATION;
				}
			}

			// bool.Parse throws a FormatException for any text other than true or false. A true
			// value sets the margin to 16, overriding the margin chosen above, boss rooms
			// included.
			string trapDoor = mDestDoor.GetMapObject().GetProperty("TrapDoor");
			if (!string.IsNullOrEmpty(trapDoor))
			{
				mTrapDoor = bool.Parse(trapDoor);
				if (mTrapDoor)
				{
					mExitMargin = TRAP_DOOR_EXIT_MARGIN;
				}
			}
			THGame.mGame.mAudio.mEnterDoorSound.Play();
			base.Initialize();
		}

		/// <summary>
		/// Each call advances only the current state. It returns true while the transition is still
		/// running.
		/// </summary>
		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			switch (mSlideState)
			{
				case THRoomSlideState.SUCK_CHARACTER_INTO_DOOR:
				{
					// The hero moves SUCK_SPEED pixels per frame along the slide direction, so 2
					// elapsed frames move it 3 pixels.
					Vector2 position = mCharacter.GetPosition();
					switch (mSlideDir)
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
					RectangleF collisionBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
					RectangleF visualBounds = mCharacter.GetVisualBounds();
					// The union covers both the collision box and the drawn sprite, so the whole
					// visible hero must pass the edge.
					RectangleF characterBounds = RectangleF.Union(collisionBounds, visualBounds);
					bool insideDoor = false;
					// The test uses the destination door's bounds and fires once the trailing edge
					// of the union passes the same-side edge of that box. For example, moving
					// RIGHT, the union's left edge must exceed the door's left edge.
					RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
					switch (mSlideDir)
					{
						case THRoomSlideDir.RIGHT:
							if (characterBounds.Left > doorBounds.Left)
							{
								insideDoor = true;
							}
							break;
						case THRoomSlideDir.LEFT:
							if (characterBounds.Right < doorBounds.Right)
							{
								insideDoor = true;
							}
							break;
						case THRoomSlideDir.DOWN:
							if (characterBounds.Top > doorBounds.Top)
							{
								insideDoor = true;
							}
							break;
						case THRoomSlideDir.UP:
							if (characterBounds.Bottom < doorBounds.Bottom)
							{
								insideDoor = true;
							}
							break;
					}
					if (insideDoor)
					{
						// If the destination has a ScreenScale, the zoom from 1 to that scale
						// happens later, after arrival. If only the source has one, ZOOM_IN first
						// returns the camera to scale 1, and the break leaves the switch before
						// the fade-out setup. With neither, both scales stay 1 and no zoom runs.
						string destScale = mDestRoom.GetProperty("ScreenScale");
						if (!string.IsNullOrEmpty(destScale))
						{
							mStartScreenScale = 1f;
							mEndScreenScale = float.Parse(destScale, CultureInfo.InvariantCulture);
						}
						else
						{
							string sourceScale = mSourceRoom.GetProperty("ScreenScale");
							if (!string.IsNullOrEmpty(sourceScale))
							{
								mStartScreenScale = THGame.GetGameplay().mCamera.GetScreenScale();
								mEndScreenScale = 1f;
								mFrameCount = 0f;
								mSlideState = THRoomSlideState.ZOOM_IN;
								break;
							}
						}
						// The render-target scale defaults to the target screen scale unless the
						// destination's RenderTargetScale property overrides it.
						mEndRenderTargetScale = mEndScreenScale;
						string renderTargetScale = mDestRoom.GetProperty("RenderTargetScale");
						if (!string.IsNullOrEmpty(renderTargetScale))
						{
							mEndRenderTargetScale = float.Parse(renderTargetScale, CultureInfo.InvariantCulture);
						}
						mFrameCount = 0f;
						mFrameTotal = mFadeDuration;
						mSlideState = THRoomSlideState.FADE_OUT;
					}
					break;
				}
				// Over 60 frames the screen scale eases with SmoothStep while the source room
				// darkens linearly. For example, at frame 30 the progress is 0.5, so the
				// brightness is 0.5. Music dims too when the track changes.
				case THRoomSlideState.ZOOM_IN:
					mFrameCount += elapsedFrames;
					if (mFrameCount < ZOOM_DURATION)
					{
						float progress = mFrameCount / ZOOM_DURATION;
						float scale = MathHelper.SmoothStep(mStartScreenScale, mEndScreenScale, progress);
						THGame.GetGameplay().mCamera.SetScreenScale(scale);
						mSourceRoom.GetAreaMap().SetBrightness(1f - progress);
						if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
						{
							THGame.mGame.mAudio.SetMusicVolume(1f - progress);
						}
					}
					else
					{
						// Setting the start scale equal to the end scale stops the later arrival
						// zoom from running again.
						mStartScreenScale = mEndScreenScale;
						THGame.mGraphics.SetRenderTargetScale(mEndRenderTargetScale);
						THGame.GetGameplay().mCamera.SetScreenScale(mEndScreenScale);
						TranslateToNewRoom();
					}
					break;
				// This is a linear fade over mFrameTotal. With 15 frames, at frame 5 the
				// brightness is 1 − 5/15 ≈ 0.67.
				case THRoomSlideState.FADE_OUT:
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						float progress = mFrameCount / mFrameTotal;
						mSourceRoom.GetAreaMap().SetBrightness(1f - progress);
						if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
						{
							THGame.mGame.mAudio.SetMusicVolume(1f - progress);
						}
					}
					else
					{
						TranslateToNewRoom();
					}
					break;
				// mFrameTotal comes from TranslateToNewRoom as distance divided by 8. A distance
				// of 0 gives a total of 0, so any positive frame count makes the progress infinite
				// and the scroll finishes at once.
				case THRoomSlideState.TRANSLATE_CAMERA_TO_NEW_ROOM:
				{
					THGame.GetGameplay().mCamera.GetPosition();
					mFrameCount += elapsedFrames;
					float progress = mFrameCount / mFrameTotal;
					if (progress >= 1f)
					{
						// Snap to the exact target, then give the camera back its follow target
						// and room clamp, which TranslateToNewRoom had switched off.
						THGame.GetGameplay().mCamera.SetPosition(mCameraTargetPos);
						THGame.GetGameplay().mCamera.Follow(mCharacter.GetSprite());
						THGame.GetGameplay().mCamera.SetClampToCurrentRoom(true);
						THGame.GetGameplay().mCamera.Update(elapsedFrames);
						if (mTrapDoor)
						{
							mDestRoom.DisableForceFields(true);
						}
						string bossName = mDestRoom.GetProperty("BossName");
						THBoss boss = null;
						// Only a boss room whose BossName is not yet completed in the save, and
						// whose creature of that name is a THBoss, gets the boss reveal. In that
						// case the map is lit but its tiles, background and creatures are black
						// and sprite tiles are off, so the later boss stages can brighten them.
						// The normal fade-in is skipped.
						if (mDestRoom.GetRoomType() == THRoomType.Boss && !THGame.mGame.GetCurrentSave().IsCompleted(bossName))
						{
							mDestRoom.DisableForceFields(true);
							boss = mDestRoom.GetCreature(bossName) as THBoss;
						}
						if (boss != null)
						{
							mDestRoom.GetAreaMap().SetBrightness(1f);
							mDestRoom.GetAreaMap().SetTileBrightnesss(0f);
							mDestRoom.GetAreaMap().SetBackgroundBrightness(0f);
							mDestRoom.GetAreaMap().SetSpriteTilesEnabled(false);
							mDestRoom.SetCreatureBrightness(0f);
							THGame.mGame.mAudio.mEnterDoorSound.Play();
							mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
						}
						else
						{
							// The ordinary path fades in over mFadeDuration and, if the screen
							// scales differ, starts a separate zoom state alongside.
							mFrameCount = 0f;
							mFrameTotal = mFadeDuration;
							mSlideState = THRoomSlideState.FADE_IN;
							if (mStartScreenScale != mEndScreenScale)
							{
								THZoomState zoomState = new THZoomState(mStartScreenScale, mEndScreenScale, ZOOM_DURATION);
								THGame.mGame.AddUIState(zoomState);
							}
						}
					}
					else
					{
						Vector2 cameraPos;
						Vector2.SmoothStep(ref mCameraStartPos, ref mCameraTargetPos, progress, out cameraPos);
						THGame.GetGameplay().mCamera.SetPosition(cameraPos);
					}
					break;
				}
				// Brightness rises linearly from 0 to 1, and the door sound plays when the hero
				// starts to come out.
				case THRoomSlideState.FADE_IN:
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						mDestRoom.GetAreaMap().SetBrightness(mFrameCount / mFrameTotal);
					}
					else
					{
						mDestRoom.GetAreaMap().SetBrightness(1f);
						THGame.mGame.mAudio.mEnterDoorSound.Play();
						mSlideState = THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR;
					}
					break;
				// The hero keeps moving the same way as on entry. It counts as out once its
				// trailing edge passes the door's far side plus mExitMargin. For example, moving
				// RIGHT with the door's right edge at 100 and a margin of 4, the left edge must
				// exceed 104.
				case THRoomSlideState.SPIT_CHARACTER_OUT_OF_DOOR:
				{
					Vector2 position = mCharacter.GetPosition();
					switch (mSlideDir)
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
					RectangleF collisionBounds = mCharacter.GetWorldCollisionBounds().CreateBoundingRect();
					RectangleF visualBounds = mCharacter.GetVisualBounds();
					RectangleF characterBounds = RectangleF.Union(collisionBounds, visualBounds);
					bool outOfDoor = false;
					RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
					switch (mSlideDir)
					{
						case THRoomSlideDir.RIGHT:
							if (characterBounds.Left > doorBounds.Right + mExitMargin)
							{
								outOfDoor = true;
							}
							break;
						case THRoomSlideDir.LEFT:
							if (characterBounds.Right < doorBounds.Left - mExitMargin)
							{
								outOfDoor = true;
							}
							break;
						case THRoomSlideDir.DOWN:
							if (characterBounds.Top > doorBounds.Bottom + mExitMargin)
							{
								outOfDoor = true;
							}
							break;
						case THRoomSlideDir.UP:
							if (characterBounds.Bottom < doorBounds.Top - mExitMargin)
							{
								outOfDoor = true;
							}
							break;
					}
					if (outOfDoor)
					{
						// Trap-door rooms call EnableForceFields with false and go straight to
						// resuming play, skipping any boss staging.
						if (mTrapDoor)
						{
							mDestRoom.EnableForceFields(false);
							mSlideState = THRoomSlideState.RESUME_PLAY;
						}
						else
						{
							string bossName = mDestRoom.GetProperty("BossName");
							// In an unbeaten boss room with a THBoss present, the hero is unpaused
							// but input stays paused and is cleared, so the player cannot act
							// during the pause. Roar1 plays only if the boss has it. Force fields
							// are enabled whether or not the boss was found.
							if (mDestRoom.GetRoomType() == THRoomType.Boss && !THGame.mGame.GetCurrentSave().IsCompleted(bossName))
							{
								THBoss boss = mDestRoom.GetCreature(bossName) as THBoss;
								if (boss != null)
								{
									mFrameCount = 0f;
									mFrameTotal = BOSS_ROOM_DRAMATIC_PAUSE_DURATION;
									mSlideState = THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE;
									mCharacter.SetPaused(false);
									THGame.mGame.mInput.SetPaused(true);
									THGame.mGame.mInput.Clear();
									if (boss.GetAdditionalSound("Roar1") != null)
									{
										boss.GetAdditionalSound("Roar1").Play();
									}
								}
								else
								{
									mSlideState = THRoomSlideState.RESUME_PLAY;
								}
								mDestRoom.EnableForceFields(true);
							}
							else
							{
								mSlideState = THRoomSlideState.RESUME_PLAY;
							}
						}
					}
					break;
				}
				case THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE:
					// After the 60-frame pause, the tiles fade in over mFadeDuration, which
					// Initialize set to 30 for boss rooms unless something else changed it. A
					// pending screen zoom also starts here.
					mFrameCount += elapsedFrames;
					if (mFrameCount >= mFrameTotal)
					{
						mFrameCount = 0f;
						mFrameTotal = mFadeDuration;
						mSlideState = THRoomSlideState.BOSS_ROOM_FADE_IN;
						if (mStartScreenScale != mEndScreenScale)
						{
							THZoomState zoomState = new THZoomState(mStartScreenScale, mEndScreenScale, ZOOM_DURATION);
							THGame.mGame.AddUIState(zoomState);
						}
					}
					break;
				case THRoomSlideState.BOSS_ROOM_FADE_IN:
					// Tiles and background brighten together while creatures stay dark. At the end
					// everything on the map is set to full brightness before the second pause.
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						float progress = mFrameCount / mFrameTotal;
						mDestRoom.GetAreaMap().SetTileBrightnesss(progress);
						mDestRoom.GetAreaMap().SetBackgroundBrightness(progress);
					}
					else
					{
						mDestRoom.GetAreaMap().SetBrightness(1f);
						mDestRoom.GetAreaMap().SetTileBrightnesss(1f);
						mDestRoom.GetAreaMap().SetBackgroundBrightness(1f);
						mFrameCount = 0f;
						mFrameTotal = BOSS_ROOM_DRAMATIC_PAUSE_DURATION;
						mSlideState = THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE_2;
					}
					break;
				case THRoomSlideState.BOSS_ROOM_DRAMATIC_PAUSE_2:
					// After the second pause, creatures fade in over 90 frames, and Roar2 plays if
					// both the boss and the sound exist.
					mFrameCount += elapsedFrames;
					if (mFrameCount >= mFrameTotal)
					{
						mFrameCount = 0f;
						mFrameTotal = BOSS_FADE_DURATION;
						mSlideState = THRoomSlideState.BOSS_FADE_IN;
						string bossName = mDestRoom.GetProperty("BossName");
						THBoss boss = mDestRoom.GetCreature(bossName) as THBoss;
						if (boss != null && boss.GetAdditionalSound("Roar2") != null)
						{
							boss.GetAdditionalSound("Roar2").Play();
						}
					}
					break;
				case THRoomSlideState.BOSS_FADE_IN:
					// The boss track starts only once creatures are fully lit, and sprite tiles
					// come back on at the same moment.
					mFrameCount += elapsedFrames;
					if (mFrameCount < mFrameTotal)
					{
						mDestRoom.SetCreatureBrightness(mFrameCount / mFrameTotal);
					}
					else
					{
						THGame.mGame.mAudio.PlaySong(mDestRoom.GetMusicTrack(), true);
						THDebug.PrintVerbose(THLogPriority.DEBUG, "BOSSDEBUG:  Done playing boss track");
						mDestRoom.GetAreaMap().SetSpriteTilesEnabled(true);
						mDestRoom.SetCreatureBrightness(1f);
						mSlideState = THRoomSlideState.RESUME_PLAY;
					}
					break;
				case THRoomSlideState.RESUME_PLAY:
				{
					THGame.mGame.mInput.SetPaused(false);
					mDestRoom.SetFullyPaused(false);
					mDestRoom.SetFullyInRoom(true);
					mCharacter.SetPaused(false);
					string bossName = mDestRoom.GetProperty("BossName");
					THBoss boss = mDestRoom.GetCreature(bossName) as THBoss;
					if (boss != null)
					{
						THDebug.PrintVerbose(THLogPriority.DEBUG, "BOSSDEBUG:  Loading cutscene");
						string cutsceneName = string.Concat("DIALOGUE_", bossName, "Meet");
						if (!THGame.mGame.GetCurrentSave().IsCompleted(cutsceneName))
						{
							THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(cutsceneName, THGame.GetGameplay().GetContent(), null);
							if (cutscene != null)
							{
								THGame.mGame.AddUIState(cutscene);
							}
						}
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// This is reached from the end of ZOOM_IN or FADE_OUT, with both rooms already dark. It
		/// moves the game into the destination room and sets up the camera scroll.
		/// </summary>
		internal void TranslateToNewRoom()
		{
			if (mDestRoom.GetMusicTrack() != mSourceRoom.GetMusicTrack())
			{
				THGame.mGame.mAudio.SetMusicVolume(0f);
			}
			mSourceRoom.GetAreaMap().SetBrightness(0f);
			mDestRoom.GetAreaMap().SetBrightness(0f);
			// HallucinationAmount only raises the save's value, and only when mBiofluxVisions is
			// set. For example, a room value of 0.3 with a saved 0.5 keeps 0.5.
			string hallucination = mDestRoom.GetProperty("HallucinationAmount");
			if (!string.IsNullOrEmpty(hallucination))
			{
				float amount = float.Parse(hallucination, CultureInfo.InvariantCulture);
				if (THGame.mGame.GetCurrentSave().mBiofluxVisions)
				{
					THGame.mGame.GetCurrentSave().mHallucinationAmount = Math.Max(amount, THGame.mGame.GetCurrentSave().mHallucinationAmount);
				}
			}
			THGame.GetGameplay().LoadRoom(mDestRoom.GetAreaMap(), mCharacter, mDestRoom.GetName());
			// Both rooms are frozen during the scroll, and only RESUME_PLAY unpauses the
			// destination room.
			mSourceRoom.SetFullyPaused(true);
			mDestRoom.SetFullyPaused(true);
			// A room's camera bounds are turned off for good if the destination door lies outside
			// them.
			if (mDestRoom.GetUseCameraBounds())
			{
				RectangleF doorBounds = mDestDoor.GetWorldCollisionBounds().CreateBoundingRect();
				if (!doorBounds.Intersects((RectangleF)mDestRoom.GetCameraBounds()))
				{
					mDestRoom.SetUseCameraBounds(false);
				}
			}
			THGame.mGraphics.SetRenderTargetScale(mEndRenderTargetScale);
			// The camera is detached and unclamped so the scroll can pass freely across room
			// edges.
			THGame.GetGameplay().mCamera.Detach();
			THGame.GetGameplay().mCamera.SetClampToCurrentRoom(false);
			Vector2 position = mCharacter.GetPosition();
			RectangleF visualBounds = mCharacter.mSprite.GetVisualBounds();
			Vector2 origin = mCharacter.mSprite.GetOrigin();
			// The hero is placed against the destination door's collision edge on the slide side.
			// For example, moving RIGHT with the door's right edge at 500, a visual width of 32
			// and origin X of 16, X becomes 484.
			switch (mSlideDir)
			{
				case THRoomSlideDir.RIGHT:
					position.X = mDestDoor.GetWorldCollisionBounds().GetRight() - visualBounds.Width;
					position.X += origin.X;
					break;
				case THRoomSlideDir.LEFT:
					position.X = mDestDoor.GetWorldCollisionBounds().GetLeft();
					position.X += origin.X;
					break;
				case THRoomSlideDir.DOWN:
					position.Y = mDestDoor.GetWorldCollisionBounds().GetBottom() - visualBounds.Height;
					position.Y += origin.Y;
					break;
				case THRoomSlideDir.UP:
					position.Y = mDestDoor.GetWorldCollisionBounds().GetTop();
					position.Y += origin.Y;
					break;
			}
			mCharacter.SetPosition(position);
			// The camera aims at the hero position plus the sprite's follow offset, clamped to the
			// destination room.
			position += mCharacter.GetSprite().GetCameraFollowOffset();
			mCharacter.mSprite.SetPosition(position);
			mCameraStartPos = THGame.GetGameplay().mCamera.GetPosition();
			mCameraTargetPos = THGame.GetGameplay().mCamera.ClampToRoomPixels(position, mDestRoom);
			Vector2 offset = mCameraTargetPos - mCameraStartPos;
			mDistance = offset.Length();
			// The scroll moves SCROLL_SPEED pixels per frame, so 320 pixels take 40 frames.
			mFrameTotal = mDistance / SCROLL_SPEED;
			mFrameCount = 0f;
			mSlideState = THRoomSlideState.TRANSLATE_CAMERA_TO_NEW_ROOM;
		}

		// Token: 0x0200028E RID: 654
		private enum THRoomSlideDir
		{
			// Token: 0x04001167 RID: 4455
			UP,
			// Token: 0x04001168 RID: 4456
			DOWN,
			// Token: 0x04001169 RID: 4457
			LEFT,
			// Token: 0x0400116A RID: 4458
			RIGHT
		}

		// Token: 0x02000290 RID: 656
		private enum THRoomSlideState
		{
			// Token: 0x04001171 RID: 4465
			SUCK_CHARACTER_INTO_DOOR,
			// Token: 0x0400118F RID: 4495
			ZOOM_IN,
			// Token: 0x04001190 RID: 4496
			FADE_OUT,
			// Token: 0x04001191 RID: 4497
			TRANSLATE_CAMERA_TO_NEW_ROOM,
			// Token: 0x04001192 RID: 4498
			FADE_IN,
			// Token: 0x04001193 RID: 4499
			SPIT_CHARACTER_OUT_OF_DOOR,
			// Token: 0x04001194 RID: 4500
			BOSS_ROOM_DRAMATIC_PAUSE,
			// Token: 0x04001195 RID: 4501
			BOSS_ROOM_FADE_IN,
			// Token: 0x04001196 RID: 4502
			BOSS_ROOM_DRAMATIC_PAUSE_2,
			// Token: 0x04001197 RID: 4503
			BOSS_FADE_IN,
			// Token: 0x04001198 RID: 4504
			RESUME_PLAY
		}
	}
}
