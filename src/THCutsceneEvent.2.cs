/*
 * Plays one event of a cutscene. The constructor applies the event's background, sprites, bounds,
 * music, sound and hero pose and opens a dialogue window; after that, Update is called each frame
 * until it returns false, and Draw renders the current frame. In INPUT mode a small state machine
 * goes from fade-in, through the pages, to a fade-out or a window close, driven by Jump, Fire or
 * Menu presses. In TIMED mode the event ends once its duration is exceeded, and Draw computes the
 * fades from elapsed frames. The background set and bounds can carry over from the previous event,
 * so the previous event's GetBackgroundSet and GetBounds results can be passed into the next
 * constructor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System;
using System.Xml.Serialization;

namespace WelveRex
{
	class THCutsceneEvent
	{		
		ContentManager mContent;						
		THDialogueWindow mDialogueWindow;
		RasterizerState mRasterizerState;		
		THBackgroundSet mBackgroundSet;		
		Vector2 mTextPos = Vector2.Zero;
		/// <summary>
		/// Default window rectangle; the constructor always replaces it with the event's own
		/// bounds.
		/// </summary>
		RectangleF mCurrentBounds = new RectangleF(48.0f, 176.0f, 384.0f, 180.0f);		

		public THCamera mCamera;

		THCutsceneEventData mEventData;
		THCutsceneData mCutsceneData;

		THCutsceneEventSubState mSubState;

		Dictionary<string, THBackgroundSet> mBackgroundSetDictionary;
		List<THCutsceneSprite> mEventSprites;

		/// <summary>
		/// Index of the next entry in mEventData.mSoundEvents to fire; it only moves forward.
		/// </summary>
		int mSoundEventIndex;

		/// <summary>
		/// Frames since the event began, counted before any early return; it drives the TIMED
		/// ending and the TIMED fades.
		/// </summary>
		float mDurationCounter;
		/// <summary>
		/// Frames counted only on updates that get past the state machine; it is the time used for
		/// the camera curve, sound events and sprite events.
		/// </summary>
		float mAnimCounter;

		/// <summary>
		/// Fade progress in INPUT mode, from 0 to 1. It rises during FADE_IN_DIALOGUE and falls
		/// during FADE_OUT, and Draw uses it for alpha and for the colour fade.
		/// </summary>
		float mFadeAmount;
		
		public static float BREATHER_DURATION = 25.0f;

		/// <summary>
		/// Stages of an INPUT event; a TIMED event stays in DISPLAY_CURRENT_DIALOGUE for its whole
		/// life.
		/// </summary>
		private enum THCutsceneEventSubState
		{
			FADE_IN_DIALOGUE = 0,
			DISPLAY_CURRENT_DIALOGUE = 1,
			FADE_OUT = 2,
			END = 3,
		}

		public THCutsceneEvent(THCutsceneEventData eventData, THCutsceneData cutsceneData, 
			ContentManager content, Dictionary<string, THBackgroundSet> backgroundDictionary,
			THBackgroundSet lastBackgroundSet, RectangleF lastBounds, bool usePromptCursor)
		{
			mEventData = eventData;
			mCutsceneData = cutsceneData;
			mContent = content;
			mBackgroundSetDictionary = backgroundDictionary;
			mDialogueWindow = new THDialogueWindow(content);						
			// The scissor test is enabled so that sprites drawn with this state are clipped to the
			// event's scissor rectangle in Draw.
			mRasterizerState = new RasterizerState();
			mRasterizerState.CullMode = CullMode.None;
			mRasterizerState.ScissorTestEnable = true;
			mEventSprites = new List<THCutsceneSprite>();																

			mCamera = new THCamera();
			mCamera.SetBounds(THGame.mGraphics.GetDefaultWidth(), THGame.mGraphics.GetDefaultHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDefaultWidth() / 2, THGame.mGraphics.GetDefaultHeight() / 2);

			// A zero fade length would divide by zero in Update and Draw; with 0.001 frames the
			// fade completes on the first frame instead.
			if (eventData.mFadeInDuration == 0.0f)
			{
				eventData.mFadeInDuration = 0.001f;
			}

			if (eventData.mFadeOutDuration == 0.0f)
			{
				eventData.mFadeOutDuration = 0.001f;
			}

			// Extract background set.
			if (mBackgroundSetDictionary != null && !string.IsNullOrEmpty(eventData.mBackgroundSet))
			{
				// NONE clears the background on purpose, while an empty name or no dictionary
				// keeps lastBackgroundSet.
				if (eventData.mBackgroundSet == "NONE")
				{
					mBackgroundSet = null;
				}
				else if (eventData.mBackgroundSet == "AthetosPan")
				{
					// Easter egg.
					if (THGame.mGame.GetCurrentSave().mJustinBailey && THGame.mGame.GetCurrentSave().IsCompleted("FeverDream"))
					{
						// When both save checks pass, a different dictionary entry replaces the
						// requested set. A missing key in any of these lookups throws
						// KeyNotFoundException.
						mBackgroundSet = mBackgroundSetDictionary["AthetosPanLeotard"];
					}
					else
					{
						mBackgroundSet = mBackgroundSetDictionary[eventData.mBackgroundSet];
					}
				}
				else
				{
					mBackgroundSet = mBackgroundSetDictionary[eventData.mBackgroundSet];
				}
			}
			else
			{
				// No background is named, so the previous event's set carries over.
				mBackgroundSet = lastBackgroundSet;
			}

			// Setup sprites.
			if (eventData.mSprites != null)
			{
				foreach (THCutsceneSpriteData spriteData in eventData.mSprites)
				{
					// Sprite sheets are loaded from the packed sprites folder. Each sprite stays
					// hidden until its first sprite event fires in THCutsceneSprite.Update.
					THBaseSprite sprite = new THSprite(mContent, "Content/Art/Sprites/Packed/" + spriteData.mSpriteSheet);					
					sprite.SetPosition(new Vector2(spriteData.mX, spriteData.mY));
					sprite.SetLockToBeat(spriteData.mLockToBeat);
					sprite.SetBeatOffset(spriteData.mBeatOffset);
					sprite.SetTimeStretch(spriteData.mTimeStretch);
					THCutsceneSprite cutsceneSprite = new THCutsceneSprite(spriteData, sprite);					
					mEventSprites.Add(cutsceneSprite);
				}
			}

			// A negative component means it is inherited from the previous event. For example, mX
			// = -1 and mY = 200 with last bounds (48, 176, 384, 180) give X = 48 and Y = 200, and
			// the width and height come from the event unless they are negative too.
			RectangleF currentBounds = new RectangleF(eventData.mX, eventData.mY, eventData.mWidth, eventData.mHeight);
			if (currentBounds.X < 0.0f) currentBounds.X = lastBounds.X;
			if (currentBounds.Y < 0.0f) currentBounds.Y = lastBounds.Y;
			if (currentBounds.Width < 0.0f) currentBounds.Width = lastBounds.Width;
			if (currentBounds.Height < 0.0f) currentBounds.Height = lastBounds.Height;
			mCurrentBounds = currentBounds;

			// SETUP DIALOGUE WINDOW			
			mDialogueWindow.Initialize(mCurrentBounds, eventData.mShowWindow, eventData.mPortrait, eventData.mFlip, eventData.mPages, usePromptCursor);
			mDialogueWindow.SetPlayTeletypeSound(eventData.mPlayTeletypeSound);
			mDialogueWindow.SetPlayCloseSound(false);
			mDialogueWindow.Open(true);

			// Handle music.
			if (!string.IsNullOrEmpty(eventData.mMusicTrack))
			{
				// STOP pauses the current song instead of starting one; any other name plays at
				// full music volume.
				if (eventData.mMusicTrack != "STOP")
				{
					THGame.mGame.mAudio.PlaySong(eventData.mMusicTrack, eventData.mLoopMusic);
					THGame.mGame.mAudio.SetMusicVolume(1.0f);
				}
				else
				{
					THGame.mGame.mAudio.PauseSong();
				}
			}			

			// Handle sound.
			if (!string.IsNullOrEmpty(eventData.mSoundEffect))
			{
				// This sound plays once, when the event is built, unlike mSoundEvents, which
				// Update fires by time.
				THGame.mGame.mAudio.CreateSoundEffect(eventData.mSoundEffect).Play();
			}
			
			// Set facing, end animation for the trace.
			if (THGame.IsGameplay())
			{
				// Facing and animation are applied only during gameplay and only when a hero
				// exists. The animation must also exist on the hero's sprite, which is cast to
				// THSprite for that check.
				if (eventData.mHeroFacingDir != THFacingDirs.None && THGame.GetGameplay().GetHero() != null)
				{
					THGame.GetGameplay().GetHero().SetFacing(eventData.mHeroFacingDir);
				}
			
				if (!string.IsNullOrEmpty(eventData.mHeroAnim) &&
					THGame.GetGameplay().GetHero() != null &&
					((THSprite)THGame.GetGameplay().GetHero().GetSprite()).GetAnimation(eventData.mHeroAnim) != null)
				{
					THGame.GetGameplay().GetHero().GetSprite().PlayAnimation(eventData.mHeroAnim, true);
				}
			}

			// Only INPUT events fade in through the state machine; TIMED events get their fades in
			// Draw from mDurationCounter.
			if (mCutsceneData.mProgressionType == THCutsceneProgressionType.INPUT)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Fading in dialogue.");
				mSubState = THCutsceneEventSubState.FADE_IN_DIALOGUE;
			}
			else
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Displaying next dialogue event without fading in.");
				mSubState = THCutsceneEventSubState.DISPLAY_CURRENT_DIALOGUE;
			}			  
		}

		public THBackgroundSet GetBackgroundSet()
		{
			return mBackgroundSet;
		}

		public RectangleF GetBounds()
		{
			return mCurrentBounds;
		}

		public bool IsWindowOpen()
		{
			return mDialogueWindow.IsOpen();
		}

		internal void CloseWindow(bool playSound)
		{
			mDialogueWindow.Close(playSound);
		}

		/// <summary>
		/// Advances the event by elapsedFrames and returns false once it is finished. A false
		/// return also skips the background, camera, sound and sprite updates for that frame. For
		/// example, a TIMED event with mDuration 120 returns false on the first update where the
		/// counter goes above 120.
		/// </summary>
		public bool Update(float elapsedFrames)
		{			
			mDurationCounter += elapsedFrames;
			if (mCutsceneData.mProgressionType == THCutsceneProgressionType.TIMED)
			{
				if (mDurationCounter > mEventData.mDuration)
				{
					return false;
				}
			}					

			// The window is updated in every state so that its opening and closing animations keep
			// running.
			mDialogueWindow.Update(elapsedFrames);

			switch (mSubState)
			{
				case THCutsceneEventSubState.FADE_IN_DIALOGUE:
					if (mCutsceneData.mProgressionType == THCutsceneProgressionType.INPUT)
					{
					   // Any of the three actions during the fade-in skips to full visibility and
					   // starts the text at once.
					   if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
						   THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) ||
							THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
					    {
						   mDialogueWindow.StartTeletype();
						   mSubState = THCutsceneEventSubState.DISPLAY_CURRENT_DIALOGUE;
						    mFadeAmount = 1.0f;
					    }
					   else
					    {
						   // The fade grows by elapsed/duration on each update; with a 30-frame
						   // fade and 1 frame per update it reaches 1 after 30 updates. The clamp
						   // makes the exact comparison with 1.0 reachable.
						   mFadeAmount += elapsedFrames / mEventData.mFadeInDuration;
						   mFadeAmount = MathHelper.Clamp(mFadeAmount, 0.0f, 1.0f);
						   if (mFadeAmount == 1.0f)
						   {
							   mSubState = THCutsceneEventSubState.DISPLAY_CURRENT_DIALOGUE;
						   }
					    }
					}
					break;

				case THCutsceneEventSubState.DISPLAY_CURRENT_DIALOGUE:

					// Make sure the teletype has started.
					if (!mDialogueWindow.TeletypeStarted())
					{
						// Start the dialogue once the window is open.
						if (!mEventData.mShowWindow || mDialogueWindow.GetWindowFrameState() == THWindowFrameState.OPEN)
						{
							// The text starts only once, and it waits while the window frame is
							// still opening.
							mDialogueWindow.StartTeletype();
						}
					}

					if (mCutsceneData.mProgressionType == THCutsceneProgressionType.INPUT)
					{
						if ((THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
						   THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) ||
							THGame.mGame.mInput.ActionDepressed(THInputActions.Menu)))
						{
							// If we can't go to the next page, move on to the next dialogue event.
							if (!mDialogueWindow.Advance())
							{
								// Advance returning false means the last page is showing, so the
								// event either fades out or closes its window and waits in END.
								if (mEventData.mDoFadeOut)
								{
									mSubState = THCutsceneEventSubState.FADE_OUT;
								}
								else
								{
									if (mEventData.mShowWindow)
									{
										mDialogueWindow.Close(true);
									}

									// END is also reached when no window is shown; the event then
									// finishes on the next update, because the frame is not
									// CLOSING.
									mSubState = THCutsceneEventSubState.END;
								}
							}
						}
					}
					break;

				case THCutsceneEventSubState.FADE_OUT:
					if (mCutsceneData.mProgressionType == THCutsceneProgressionType.INPUT)
					{
						if (!mEventData.mDoFadeOut && !mEventData.mAlphaOut)
						{
							return false;
						}

						// A press during the fade-out ends the event immediately.
						if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
							THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) ||
							THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
						{
							return false;
						}

						// Keep the same fade amount so that we can fade out
						// from any point without jumping.
						mFadeAmount -= elapsedFrames / mEventData.mFadeOutDuration;
						mFadeAmount = MathHelper.Clamp(mFadeAmount, 0.0f, 1.0f);
						if (mFadeAmount == 0.0f)
						{
							THDebug.PrintVerbose(THLogPriority.DEBUG, "Current event done fading out.  Loading next event.");
							return false;
						}
					}
					break;

				case THCutsceneEventSubState.END:

					// Allow time for the window to close.
					if (mDialogueWindow.GetWindowFrameState() != THWindowFrameState.CLOSING)
					{
						THDebug.PrintVerbose(THLogPriority.DEBUG, "Dialogue window closed.  Loading next event.");
						return false;
					}
					break;

				default:
					break;
			}
			
			// Update the background.
			if (mBackgroundSet != null)
			{
				// The background animates with the same camera that the event draws with.
				mBackgroundSet.Update(elapsedFrames, mCamera);
			}

			// Update camera.
			mAnimCounter += elapsedFrames;			
			// The camera follows the translation curve sampled at mAnimCounter; without a curve it
			// stays centred on the default screen size.
			if (mEventData.mCameraTranslation != null)
			{
				Vector2 t = mEventData.mCameraTranslation.Evaluate(mAnimCounter);
				mCamera.SetPosition(t);
			}
			else
			{
				mCamera.SetPosition(THGame.mGraphics.GetDefaultWidth() / 2, THGame.mGraphics.GetDefaultHeight() / 2);
			}

			// Update sound events.			
			if (mEventData.mSoundEvents != null &&
				mSoundEventIndex < mEventData.mSoundEvents.Count)
			{
				// At most one sound fires per update, in list order, and a later entry waits for
				// the one ahead of it. Entries that share the same mT therefore go off on
				// consecutive updates.
				THSoundEventData soundEvent = mEventData.mSoundEvents[mSoundEventIndex];
				if (mAnimCounter >= soundEvent.mT)
				{
					THSoundEffect s = THGame.mGame.mAudio.CreateSoundEffect(soundEvent.mName, 2);
					s.SetVolume(soundEvent.mVolume);
					s.Play(soundEvent.mPitch);
					mSoundEventIndex++;
				}
			}

			// Update sprites.
			List<THCutsceneSprite> removeList = new List<THCutsceneSprite>();
			// Finished sprites are collected first and removed after the loop, because removing
			// from mEventSprites inside the foreach would throw.
			foreach (THCutsceneSprite eventSprite in mEventSprites)
			{
				if (!eventSprite.Update(mAnimCounter, elapsedFrames))
				{
					removeList.Add(eventSprite);
				}
			}
			foreach (THCutsceneSprite removeSprite in removeList)
			{
				mEventSprites.Remove(removeSprite);
			}
			removeList.Clear();
									
			return true;
		}
		
		/// <summary>
		/// Passes the call to the background set and does nothing when there is none.
		/// </summary>
		internal void DrawCellularAutomata(SpriteBatch spriteBatch)
		{			
			if (mBackgroundSet != null)
			{
				mBackgroundSet.DrawCellularAutomata(spriteBatch);
			}
		}

		/// <summary>
		/// Draws the background, the sprites, the dialogue window and then a full-screen fade
		/// overlay. Here a is the alpha for background and sprites, and c is how far the fade
		/// colour has cleared, where 1 means no overlay.
		/// </summary>
		internal void Draw(SpriteBatch spriteBatch)
		{						
			float a = 1.0f;
			float c = 1.0f;
			Color fadeColor = Color.Black;
			if (mCutsceneData.mProgressionType == THCutsceneProgressionType.INPUT)
			{
				// Handle fade in / out.
				switch (mSubState)
				{					
					// In INPUT mode both values come from mFadeAmount. FADE_OUT and END share the
					// fade-out settings and use whatever mFadeAmount currently holds.
					case THCutsceneEventSubState.FADE_IN_DIALOGUE:
						if (mEventData.mAlphaIn)
						{
							a = mFadeAmount;
						}
						if (mEventData.mDoFadeIn)
						{
							c = mFadeAmount;
							fadeColor = mEventData.mFadeInColor;
						}
						break;

					case THCutsceneEventSubState.FADE_OUT:
					case THCutsceneEventSubState.END:
						if (mEventData.mAlphaOut)
						{
							a = mFadeAmount;
						}
						if (mEventData.mDoFadeOut)
						{
							c = mFadeAmount;
							fadeColor = mEventData.mFadeOutColor;
						}
						break;

					default:
						break;
				}
			}
			else
			{
				// TIMED mode ramps from elapsed frames: with mFadeInDuration 40 and 10 frames
				// elapsed, f = 0.25.
				if (mDurationCounter < mEventData.mFadeInDuration)
				{
					float f = mDurationCounter / mEventData.mFadeInDuration;
					if (mEventData.mAlphaIn)
					{
						a = f;
					}
					if (mEventData.mDoFadeIn)
					{
						c = f;
						fadeColor = mEventData.mFadeInColor;
					}
				}

				// The fade-out covers the last mFadeOutDuration frames. With mDuration 120,
				// mFadeOutDuration 30 and 105 frames elapsed, 15 frames remain, so f = 0.5. Min
				// keeps the lower value where the fade-in and fade-out overlap.
				float remainingEventDuration = mEventData.mDuration - mDurationCounter;
				if (remainingEventDuration < mEventData.mFadeOutDuration)
				{
					float f = remainingEventDuration / mEventData.mFadeOutDuration;
					f = MathHelper.Clamp(f, 0.0f, 1.0f);
					if (mEventData.mAlphaOut)
					{
						a = Math.Min(a, f);
					}
					if (mEventData.mDoFadeOut)
					{
						c = Math.Min(c, f);
						fadeColor = mEventData.mFadeOutColor;
					}
				}
			}			

			// Draw the background.
			if (mBackgroundSet != null)
			{				
				mBackgroundSet.SetAlpha(a);
				mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1.0f, THRenderLayer.BACK);
			}

			// Draw sprites.
			if (mEventSprites != null)
			{
				// Setup shaders and scissor rect.
				GraphicsDevice device = THGame.mGame.GraphicsDevice;
				if (mEventData != null)
				{
					// The X, Y, Z and W of mScissorRect are used as x, y, width and height.
					device.ScissorRectangle = (Rectangle)new RectangleF(mEventData.mScissorRect.X, mEventData.mScissorRect.Y,
														mEventData.mScissorRect.Z, mEventData.mScissorRect.W);
				}
				else
				{
					device.ScissorRectangle = new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
				}
					
				Vector2 cameraTopLeft = mCamera.GetTopLeft();	
				// The sprite effect gets the render target size and the camera's size and top-left
				// before any batch begins.
				Effect spriteEffect = THGame.mGame.GetSpriteEffect();
				spriteEffect.CurrentTechnique = spriteEffect.Techniques["DefaultTechnique"];
				THGraphics.SetEffectParameter(spriteEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
				THGraphics.SetEffectParameter(spriteEffect, "ViewportSize", mCamera.GetSize());
				THGraphics.SetEffectParameter(spriteEffect, "ViewportPos", cameraTopLeft);
			
				Color tint = Color.White;
				// Sprite alpha follows a; for example, a = 0.5 gives A = 127 after truncation.
				tint.A = (byte)(255.0f * a);

				// Render sprites.
				if (mEventSprites.Count > 0)
				{
					// Batches start with the UI blend state and are restarted only when a sprite's
					// render type differs from the current one. START switches to additive
					// blending, and every other type returns to the UI blend state.
					THRenderType rendertype = THRenderType.Alpha;
					spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp,
						DepthStencilState.None, mRasterizerState, spriteEffect);
					foreach (THCutsceneSprite eventSprite in mEventSprites)
					{
						if (eventSprite.mPlaying)
						{
							// Switch blend states if necessary.
							if (eventSprite.mCutsceneSpriteData.mRenderType != rendertype)
							{
								spriteBatch.End();
								if (eventSprite.mCutsceneSpriteData.mRenderType == THRenderType.START)
								{
									spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp,
										DepthStencilState.None, mRasterizerState, spriteEffect);
									rendertype = THRenderType.START;
								}
								else
								{
									spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp,
										DepthStencilState.None, mRasterizerState, spriteEffect);
									rendertype = THRenderType.Alpha;
								}
							}

							eventSprite.mSprite.SetTint(tint);
							eventSprite.mSprite.Draw(spriteBatch);
						}
					}
					spriteBatch.End();
				}

				// Reset rasterizer state.
				device.RasterizerState = RasterizerState.CullNone;
			}

			// Draw the UI window.		
			mDialogueWindow.Draw(spriteBatch);

			// Fade to image.			
			if (c < 1.0f)
			{
				// The overlay is drawn last, so it covers the window too. Lerp from fadeColor to
				// transparent by c gives the full fadeColor at c = 0 and half of each colour
				// component at c = 0.5.
				spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp,
				DepthStencilState.None, RasterizerState.CullNone);
				fadeColor = Color.Lerp(fadeColor, Color.Transparent, c);
				spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), THGame.mGraphics.GetDrawBounds(), fadeColor);			
				spriteBatch.End();
			}
		}		
	}
}
