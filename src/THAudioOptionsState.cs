/*
 * Shows the audio options menu over a background: a heading, SFX and music volume bars holding
 * values from 0 to 10, and on/off choices for the metal ping setting. Initialize builds the text
 * blocks and cursor stops, then UpdateLayout positions them, and UpdateLevels and
 * UpdateHighlighting sync them with the shared settings data. Update fades in, handles menu input,
 * and on cancel fades out with THOptionsState stored as the next state, returning false once the
 * screen is dark. Changes are written straight into the settings object and pushed to audio
 * through ApplySettings; Draw renders into its own render target and returns it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	internal class THAudioOptionsState : THGameState
	{
		GraphicsDeviceManager mDeviceManager;

		ContentManager mContent;

		RenderTarget2D mDrawBuffer;

		THBackgroundSet mBackgroundSet;

		public THCamera mCamera;

		THWindow mWindow;

		THCursorGroup mCursorGroup;

		THTextBlock mHeadingText;

		THTextBlock mSFXText;

		THTextBlock mMusicText;

		THTextBlock mMetalPingText;

		THTextBlock mOnText;

		THTextBlock mOffText;

		THHealthBarUI mSFXVolume;

		THHealthBarUI mMusicVolume;

		private const float FADE_IN_DURATION = 30;

		private const float FADE_OUT_DURATION = 30;

		private const int MENU_Y = 72;

		private const int MENU_WIDTH = 256;

		private const int MENU_INDENT = 16;

		/// <summary>
		/// Running x, y pen used by UpdateLayout; AddHeader rewrites it to the indented line below
		/// the header, and UpdateLayout moves x past the On option before placing Off.
		/// </summary>
		float[] text_position = new float[]{0f, 0f};

		private float mFadeCount;

		/// <summary>
		/// 480 by 270, the same width that UpdateLayout centres on and that the heading text spans.
		/// </summary>
		public static RectangleF WINDOW_BOUNDS = new RectangleF(0f, 0f, 480f, 270f);

		private enum THAudioOptionsSubState
		{
			FADE_IN,
			MAKE_SELECTION,
			FADE_OUT,
			LOAD_NEXT,
			EXIT
		}

		private THAudioOptionsState.THAudioOptionsSubState mSubState;

		public THAudioOptionsState(GraphicsDeviceManager deviceManager, ContentManager content)
		{
			mDeviceManager = deviceManager;
			mContent = content;
			// The window frame is hidden; the cursor group moves between text blocks inside this
			// window.
			mWindow = new THWindow(content, "FramePink", THAudioOptionsState.WINDOW_BOUNDS, true);
			mWindow.SetWindowFrameVisible(false);
			mCursorGroup = new THCursorGroup(mWindow);
		}

		public override void Initialize()
		{
			SetPaused(false);
			mFadeCount = 0;
			RebuildRenderTargets();
			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
			// Only the first background set in the file is used; with none, mBackgroundSet stays
			// null and Update, Draw and Shutdown skip it.
			THBackgroundXML backgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
			if (backgroundXML.mBackgroundSets.Count > 0)
			{
				THBackgroundSetData bgSetData = backgroundXML.mBackgroundSets[0];
				mBackgroundSet = THBackgroundSet.Create(mContent, bgSetData);
			}
			mCamera = new THCamera();
			// The camera is sized to the draw area and centred on it for drawing the background.
			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);
			mCursorGroup.Initialize("CursorSprite");
			mCursorGroup.SetEnableDisableSelections(false);
			mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("AUDIO_TITLE"), new Vector2(0f, 16f), 480, false);
			mHeadingText.SetAlignment(THTextAlignment.Center);
			mHeadingText.SetColor(new Color(255, 141, 160));
			mWindow.AddComponent(mHeadingText);
			mSFXText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("AUDIO_SFX"), Vector2.Zero, 240, false);
			// Stops are added in the order SFX (0), Music (1), then On (2) and Off (3) inside
			// UpdateLayout; the index checks in Update depend on this order.
			mCursorGroup.AddStop(mSFXText);
			mSFXVolume = new THHealthBarUI(mContent, "HealthFG", "HealthBG", 1, Vector2.Zero);
			// The bar shows the stored volume out of a maximum of 10.
			mSFXVolume.SetHP(THGame.mGame.GetSettingsData().mSFXVolume, 10);
			mWindow.AddComponent(mSFXVolume);
			mMusicText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("AUDIO_MUSIC"), Vector2.Zero, 240, false);
			mCursorGroup.AddStop(mMusicText);
			mMusicVolume = new THHealthBarUI(mContent, "HealthFG", "HealthBG", 1, Vector2.Zero);
			mMusicVolume.SetHP(THGame.mGame.GetSettingsData().mMusicVolume, 10);
			mWindow.AddComponent(mMusicVolume);
			// The ping header and options start with empty text; UpdateLayout fills in their text
			// and positions.
			mMetalPingText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 240, false);
			mOnText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 240, false);
			mOffText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 240, false);
			mCursorGroup.SetCursorAtStop(0, false);
			UpdateLayout();
			UpdateLevels();
			UpdateHighlighting();
		}

		public override void Shutdown()
		{
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Shutdown();
			}
			// mDrawBuffer is created in Initialize through RebuildRenderTargets.
			mDrawBuffer.Dispose();
			base.Shutdown();
		}

		public override void RebuildRenderTargets()
		{
			// Any old buffer is disposed of before a new one at the current draw size is created,
			// so only one is held.
			if (mDrawBuffer != null)
			{
				mDrawBuffer.Dispose();
			}
			mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "AudioOptionsState_DrawBuffer");
		}

		internal void UpdateLayout()
		{
			// Both labels use the wider label's width so the two bars line up. Example: label
			// width 64 and bar width 100 give minWidth 180 and textx = (480 - 180) / 2 = 150
			// before THUtil.Round with 8.
			float textWidth = Math.Max(mSFXText.GetBounds().Width, mMusicText.GetBounds().Width);
			float minWidth = Math.Max(textWidth + 16f + mSFXVolume.GetBounds().Width, textWidth + 16f + mMusicVolume.GetBounds().Width);
			int textx = (int)(480 - minWidth) / 2;
			textx = (int)THUtil.Round(textx, 8f);
			// yOffset holds the row's y coordinate: 72, 96, then 120 for the ping header.
			int yOffset = MENU_Y;
			mSFXText.SetPosition(new Vector2(textx, yOffset));
			mSFXVolume.SetPosition(new Vector2(textx + textWidth + 16, yOffset));
			yOffset += 24;
			mMusicText.SetPosition(new Vector2(textx, yOffset));
			mMusicVolume.SetPosition(new Vector2(textx + textWidth + 16, yOffset));
			yOffset += 24;
			text_position[0] = mMusicText.GetBounds().X;
			text_position[1] = yOffset;
			AddHeader(mMetalPingText, THGame.mGame.GetText().GetText("METAL_PING"), text_position, MENU_WIDTH);

			AddOption(mOnText, THGame.mGame.GetText().GetText("ON"), text_position, MENU_WIDTH);
			text_position[0] = mOnText.GetBounds().X + mOnText.GetBounds().Width + 16f;
			AddOption(mOffText, THGame.mGame.GetText().GetText("OFF"), text_position, MENU_WIDTH);

			// Re-places the cursor at its current stop so it matches the stops' new positions.
			mCursorGroup.SetCursorAtStop(mCursorGroup.GetCurrentIndex());
		}

		internal void UpdateLevels()
		{
			mSFXVolume.SetHP(THGame.mGame.GetSettingsData().mSFXVolume, 10);
			mMusicVolume.SetHP(THGame.mGame.GetSettingsData().mMusicVolume, 10);
			// Pushes the edited settings to the audio system on every change.
			THGame.mGame.mAudio.ApplySettings();
		}

		internal void UpdateHighlighting()
		{
			// mDisablePing true enables the On block and disables Off, and false does the reverse,
			// matching the Jump handling in Update.
			if (THGame.mGame.GetSettingsData().mDisablePing)
			{
				mOnText.SetEnabled(true);
				mOffText.SetEnabled(false);
			}
			else
			{
				mOnText.SetEnabled(false);
				mOffText.SetEnabled(true);
			}
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Update(elapsedFrames, mCamera);
			}
			if (mWindow != null)
			{
				mWindow.Update(elapsedFrames);
				mCursorGroup.Update(elapsedFrames);
			}
			switch (mSubState)
			{
				case THAudioOptionsState.THAudioOptionsSubState.FADE_IN:
				{
					// Example: after 15 of 30 frames brightness is 0.5; the clamp holds it at 1
					// once the count passes 30.
					mFadeCount += elapsedFrames;
					float brightness = mFadeCount / FADE_IN_DURATION;
					brightness = MathHelper.Clamp(brightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);
					if (mFadeCount >= FADE_IN_DURATION)
					{
						mSubState = THAudioOptionsState.THAudioOptionsSubState.MAKE_SELECTION;
					}
					break;
				}
				case THAudioOptionsState.THAudioOptionsSubState.MAKE_SELECTION:
				{
					// Returning straight after cancel means no other input is handled in that
					// frame.
					if (THGame.mGame.mInput.CancelDepressed())
					{
						THGame.mGame.mAudio.mDialogCloseSound.Play();
						mNextState = new THOptionsState(mDeviceManager, mContent);
						mSubState = THAudioOptionsState.THAudioOptionsSubState.FADE_OUT;
						return true;
					}
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
					{
						THSettingsData settings = THGame.mGame.GetSettingsData();
						// Jump on On sets mDisablePing true and on Off sets it false; on the
						// volume rows it does nothing.
						if (mCursorGroup.GetCurrentStop() == mOnText)
						{
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
							settings.mDisablePing = true;
							UpdateHighlighting();
						}
						else if (mCursorGroup.GetCurrentStop() == mOffText)
						{
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
							settings.mDisablePing = false;
							UpdateHighlighting();
						}
					}
					THSettingsData settings2 = THGame.mGame.GetSettingsData();
					int currentIndex = this.mCursorGroup.GetCurrentIndex();
					// Up from stop 0 jumps to stop 2 and Down from stop 2 or later returns to 0,
					// so Up and Down cycle through 0, 1 and 2; stop 3 is reached with Left or
					// Right. The cursor group is updated again right after each move, in the same
					// frame.
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
					{
						if (currentIndex <= 0)
						{
							mCursorGroup.SetCursorAtStop(2, true);
						}
						else
						{
							currentIndex--;
							mCursorGroup.SetCursorAtStop(currentIndex, true);
						}
						mCursorGroup.Update(elapsedFrames);
					}
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
					{
						if (currentIndex >= 2)
						{
							mCursorGroup.SetCursorAtStop(0, true);
						}
						else
						{
							currentIndex++;
							mCursorGroup.SetCursorAtStop(currentIndex, true);
						}
						mCursorGroup.Update(elapsedFrames);
					}
					mCursorGroup.GetCurrentStop();
					
					if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
					{
						// On a volume row Left lowers the value by one; at 0 it stays 0 and plays
						// the invalid sound instead.
						if (mCursorGroup.GetCurrentStop() == mSFXText)
						{
							if (settings2.mSFXVolume <= 0)
							{
								settings2.mSFXVolume = 0;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else
							{
								settings2.mSFXVolume--;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericSelectSound.Play();
							}
						}
						else if (mCursorGroup.GetCurrentStop() == mMusicText)
						{
							if (settings2.mMusicVolume <= 0)
							{
								settings2.mMusicVolume = 0;
								this.UpdateLevels();
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else
							{
								settings2.mMusicVolume--;
								this.UpdateLevels();
								THGame.mGame.mAudio.mGenericSelectSound.Play();
							}
						}
						else if (mCursorGroup.GetCurrentStop() == mOnText)
						{
							// On the ping row, Left and Right both swap between On (stop 2) and
							// Off (stop 3).
							mCursorGroup.SetCursorAtStop(3, true);
							mCursorGroup.Update(elapsedFrames);
						}
						else if (mCursorGroup.GetCurrentStop() == mOffText)
						{
							mCursorGroup.SetCursorAtStop(2, true);
							mCursorGroup.Update(elapsedFrames);
						}
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
					{
						if (mCursorGroup.GetCurrentStop() == mSFXText)
						{
							// Right raises the value by one up to 10; at 10 it stays 10 and plays
							// the invalid sound.
							if (settings2.mSFXVolume >= 10)
							{
								settings2.mSFXVolume = 10;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else
							{
								settings2.mSFXVolume++;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericSelectSound.Play();
							}
						}
						else if (mCursorGroup.GetCurrentStop() == mMusicText)
						{
							if (settings2.mMusicVolume >= 10)
							{
								settings2.mMusicVolume = 10;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericInvalidSound.Play();
							}
							else
							{
								settings2.mMusicVolume++;
								UpdateLevels();
								THGame.mGame.mAudio.mGenericSelectSound.Play();
							}
						}
						else if (mCursorGroup.GetCurrentStop() == mOnText)
						{
							mCursorGroup.SetCursorAtStop(3, true);
							mCursorGroup.Update(elapsedFrames);
						}
						else if (mCursorGroup.GetCurrentStop() == mOffText)
						{
							mCursorGroup.SetCursorAtStop(2, true);
							mCursorGroup.Update(elapsedFrames);
						}
					}
					return true;
				}
				case THAudioOptionsState.THAudioOptionsSubState.FADE_OUT:
				{
					float brightness = THGame.mGraphics.GetScreenBrightness();
					// Fades from whatever brightness is current, losing 1/30 per frame; the clamp
					// pins it at exactly 0, so the equality test below is reached.
					brightness -= elapsedFrames / FADE_OUT_DURATION;
					brightness = MathHelper.Clamp(brightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);
					if (brightness == 0f)
					{
						mSubState = THAudioOptionsState.THAudioOptionsSubState.LOAD_NEXT;
					}
					break;
				}
				case THAudioOptionsState.THAudioOptionsSubState.LOAD_NEXT:
					// Returning false reports that the state is finished; mNextState was set when
					// cancel was pressed.
					return false;
			}
			return true;
		}


		// Sets up a text block as a plain header in the window, without adding it as a cursor stop
		public void AddHeader(THTextBlock text_block, string text_string, float[] position, int wrap_width)
		{
			text_block.SetText(text_string);
			text_block.SetPosition(new Vector2(position[0], position[1]));
			text_block.SetWrapWidth(wrap_width);

			mWindow.AddComponent(text_block);

			// After the header is placed, the pen moves to 16 right of the Music label and 8 below
			// the header, where the On option goes.
			text_position[0] = mMusicText.GetBounds().X + 16;
			text_position[1] += text_block.GetBounds().Height + 8;
		}

		public void AddOption(THTextBlock text_block, string text_string, float[] position, int wrap_width)
		{
			text_block.SetText(text_string);
			text_block.SetPosition(new Vector2(position[0], position[1]));
			text_block.SetWrapWidth(wrap_width);
			text_block.SetColor(new Color(255, 141, 160));
			// Unlike AddHeader this leaves text_position unchanged, so the caller moves x before
			// placing the next option.
			mCursorGroup.AddStop(text_block);
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			int beatcount = (int)THGame.mGame.mAudio.GetBeatCount();
			// The background is drawn first and the window over it, all into mDrawBuffer, which is
			// then returned.
			THGame.mGraphics.SetRenderTarget(mDrawBuffer);
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1f, THRenderLayer.BACK);
			}
			if (mWindow != null)
			{
				mWindow.Draw(spriteBatch);
			}
			return mDrawBuffer;
		}
	}
}
