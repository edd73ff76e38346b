/*
 * Runs the video options screen: it fades in, lets the player change display settings, then saves
 * them and fades out to the options menu. The constructor builds the borderless window and its
 * cursor group. Initialize must run before Update or Draw, because it builds the render target,
 * camera, background and every text block. Update steps through the sub-states in order: FADE_IN,
 * MAKE_SELECTION, FADE_OUT, LOAD_NEXT. Each change the player makes writes to the shared
 * THSettingsData or calls THGraphics, and UpdateHighlighting then redraws the value text and the
 * on/off pairs from those settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	/// <summary>
	/// Video options menu: window scale changed with Left/Right, and choice pairs for fullscreen,
	/// vsync, graphics detail and flicker reduction picked with Jump. Changes are applied through
	/// THGraphics at once. Cancel saves Settings.xml, fades out and moves on to THOptionsState.
	/// </summary>
	internal class THVideoOptionsState : THGameState
	{
		GraphicsDeviceManager mDeviceManager;

		ContentManager mContent;

		RenderTarget2D mDrawBuffer;

		THBackgroundSet mBackgroundSet;

		public THCamera mCamera;

		THWindow mWindow;

		THCursorGroup mCursorGroup;

		THTextBlock mHeadingText;

		THTextBlock mWindowScaleText;

		THTextBlock mWindowScaleValueText;

		THTextBlock mFullscreenOnText;

		THTextBlock mFullscreenOffText;

		THTextBlock mVSyncOnText;

		THTextBlock mVSyncOffText;

		THTextBlock mDetailHighText;

		THTextBlock mDetailLowText;

		THTextBlock mFlickerOnText;

		THTextBlock mFlickerOffText;

		/// <summary>
		/// Both fades last 30 frames; fade-in counts up mFadeCount, fade-out subtracts 1/30 of full
		/// brightness per elapsed frame.
		/// </summary>
		private const float FADE_IN_DURATION = 30;

		private const float FADE_OUT_DURATION = 30;

		private const int MENU_X = 96;

		private const int MENU_Y = 64;

		private const int MENU_WIDTH = 256;

		private const int ROW_SPACING = 24;

		private const int COLUMN_SPACING = 16;

		/// <summary>
		/// mGraphicsDetail is only ever tested against 0, so HIGH stores the default 9 and LOW 0.
		/// </summary>
		private const int GRAPHICS_DETAIL_HIGH = 9;

		private const int GRAPHICS_DETAIL_LOW = 0;

		private float mFadeCount;

		/// <summary>
		/// The window is built from these bounds, and the heading is centred across the same
		/// 480-pixel width.
		/// </summary>
		public static RectangleF WINDOW_BOUNDS = new RectangleF(0f, 0f, 480f, 270f);

		private enum THVideoOptionsSubState
		{
			FADE_IN,
			MAKE_SELECTION,
			FADE_OUT,
			LOAD_NEXT
		}

		/// <summary>
		/// Left at its default, the first enum value FADE_IN, so every fresh instance starts by
		/// fading in.
		/// </summary>
		private THVideoOptionsState.THVideoOptionsSubState mSubState;

		public THVideoOptionsState(GraphicsDeviceManager deviceManager, ContentManager content)
		{
			mDeviceManager = deviceManager;
			mContent = content;
			// The window frame is hidden right after creation, so only the background and text
			// show.
			mWindow = new THWindow(content, "FramePink", THVideoOptionsState.WINDOW_BOUNDS, true);
			mWindow.SetWindowFrameVisible(false);
			// The cursor group is bound to the window here, but it gets its sprite and stops only
			// in Initialize.
			mCursorGroup = new THNearestCursorGroup(mWindow);
		}

		public override void Initialize()
		{
			SetPaused(false);
			mFadeCount = 0;
			RebuildRenderTargets();
			// The shared background effect is reset to its default technique before the background
			// set is built.
			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
			THBackgroundXML backgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
			// Only the first set listed in the XML is used; with an empty list mBackgroundSet
			// stays null, and Update, Draw and Shutdown skip it.
			if (backgroundXML.mBackgroundSets.Count > 0)
			{
				mBackgroundSet = THBackgroundSet.Create(mContent, backgroundXML.mBackgroundSets[0]);
			}
			mCamera = new THCamera();
			// The camera covers the whole draw area and is centred on it, so the background is
			// drawn with no scroll offset.
			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);
			mCursorGroup.Initialize("CursorSprite");
			mCursorGroup.SetEnableDisableSelections(false);
			mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("VIDEO_TITLE"), new Vector2(0f, 16f), 480, false);
			mHeadingText.SetAlignment(THTextAlignment.Center);
			mHeadingText.SetColor(THOptionsState.SELECTION_COLOR);
			mWindow.AddComponent(mHeadingText);

			// Labels go in the first column, choices in the second. The window scale label is a
			// stop itself, like the volume labels in the audio menu, so stop 0 is window scale.
			THTextBlock fullscreenText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("VIDEO_FULLSCREEN"), Vector2.Zero, MENU_WIDTH, false);
			THTextBlock vsyncText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("VIDEO_VSYNC"), Vector2.Zero, MENU_WIDTH, false);
			THTextBlock detailText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("VIDEO_GRAPHICS_DETAIL"), Vector2.Zero, MENU_WIDTH, false);
			THTextBlock flickerText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("VIDEO_FLICKER_REDUCTION"), Vector2.Zero, MENU_WIDTH, false);
			mWindowScaleText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("VIDEO_WINDOW_SCALE"), Vector2.Zero, MENU_WIDTH, false);

			// The option column starts after the widest label, so every row's choices line up
			// whatever the translated label lengths.
			float labelWidth = Math.Max(mWindowScaleText.GetBounds().Width, fullscreenText.GetBounds().Width);
			labelWidth = Math.Max(labelWidth, vsyncText.GetBounds().Width);
			labelWidth = Math.Max(labelWidth, detailText.GetBounds().Width);
			labelWidth = Math.Max(labelWidth, flickerText.GetBounds().Width);
			float labelX = MENU_X;
			// For example, if the widest label is 120 pixels wide, options start at 96 + 120 + 16
			// = 232; rows then sit at y 64, 88, 112, 136 and 160.
			float optionX = labelX + labelWidth + COLUMN_SPACING;
			float y = MENU_Y;

			mWindowScaleText.SetPosition(new Vector2(labelX, y));
			// Being the first stop added, the scale label becomes stop 0, the stop the cursor is
			// placed on at the end of Initialize.
			mCursorGroup.AddStop(mWindowScaleText);
			// Starts empty; UpdateHighlighting fills it with the scale and an "X", such as "2X".
			mWindowScaleValueText = new THTextBlock(THGame.mGame.GetMediumFont(), "", new Vector2(optionX, y), MENU_WIDTH, false);
			mWindowScaleValueText.SetColor(THOptionsState.SELECTION_COLOR);
			mWindow.AddComponent(mWindowScaleValueText);
			y += ROW_SPACING;

			mFullscreenOnText = AddChoiceRow(fullscreenText, "ON", labelX, optionX, y);
			mFullscreenOffText = AddChoice("OFF", mFullscreenOnText, y);
			y += ROW_SPACING;

			mVSyncOnText = AddChoiceRow(vsyncText, "ON", labelX, optionX, y);
			mVSyncOffText = AddChoice("OFF", mVSyncOnText, y);
			y += ROW_SPACING;

			mDetailHighText = AddChoiceRow(detailText, "VIDEO_DETAIL_HIGH", labelX, optionX, y);
			mDetailLowText = AddChoice("VIDEO_DETAIL_LOW", mDetailHighText, y);
			y += ROW_SPACING;

			mFlickerOnText = AddChoiceRow(flickerText, "ON", labelX, optionX, y);
			mFlickerOffText = AddChoice("OFF", mFlickerOnText, y);

			// The cursor starts on window scale, and UpdateHighlighting runs once so the pairs
			// match the saved settings before the first frame.
			mCursorGroup.SetCursorAtStop(0, false);
			UpdateHighlighting();
		}

		/// <summary>
		/// Places a row label, which is not a stop, and the row's first choice.
		/// </summary>
		private THTextBlock AddChoiceRow(THTextBlock label, string choiceKey, float labelX, float optionX, float y)
		{
			label.SetPosition(new Vector2(labelX, y));
			mWindow.AddComponent(label);
			THTextBlock choice = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText(choiceKey), new Vector2(optionX, y), MENU_WIDTH, false);
			choice.SetColor(THOptionsState.SELECTION_COLOR);
			mCursorGroup.AddStop(choice);
			return choice;
		}

		/// <summary>
		/// Places the second choice of a row 16 pixels right of the first, on the same line.
		/// </summary>
		private THTextBlock AddChoice(string choiceKey, THTextBlock previous, float y)
		{
			// The second choice's x comes from the first choice's measured right edge, so it sits
			// 16 pixels past that text whatever its length.
			THTextBlock choice = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText(choiceKey), new Vector2(previous.GetBounds().Right + COLUMN_SPACING, y), MENU_WIDTH, false);
			choice.SetColor(THOptionsState.SELECTION_COLOR);
			mCursorGroup.AddStop(choice);
			return choice;
		}

		public override void Shutdown()
		{
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Shutdown();
			}
			// mDrawBuffer is created only by RebuildRenderTargets, so Shutdown relies on
			// Initialize having run.
			mDrawBuffer.Dispose();
			base.Shutdown();
		}

		public override void RebuildRenderTargets()
		{
			// The old target is disposed before a new one replaces it, so a rebuild after a
			// resolution change does not leak the previous buffer.
			if (mDrawBuffer != null)
			{
				mDrawBuffer.Dispose();
			}
			mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "VideoOptionsState_DrawBuffer");
		}

		/// <summary>
		/// The largest scale whose 480 x 270 multiple still fits the desktop, at least 1.
		/// </summary>
		internal int GetMaxWindowScale()
		{
			DisplayMode displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			// Integer division rounds down on each axis, and the smaller result is used; with a
			// 480 x 270 default, a 1920 x 1080 desktop gives 4 and a 2560 x 1440 desktop gives 5.
			// The outer Max keeps the result at 1 even when the desktop is smaller than the
			// default size.
			return Math.Max(1, Math.Min(displayMode.Width / THGame.mGraphics.GetDefaultWidth(), displayMode.Height / THGame.mGraphics.GetDefaultHeight()));
		}

		/// <summary>
		/// Of each pair, the enabled entry reflects the current setting.
		/// </summary>
		internal void UpdateHighlighting()
		{
			THSettingsData settings = THGame.mGame.GetSettingsData();
			mWindowScaleValueText.SetText(settings.mWindowScale + "X");
			mFullscreenOnText.SetEnabled(settings.mFullscreen);
			mFullscreenOffText.SetEnabled(!settings.mFullscreen);
			mVSyncOnText.SetEnabled(settings.mVSync);
			mVSyncOffText.SetEnabled(!settings.mVSync);
			// Any detail value above 0 counts as high, so a value of 5 enables the HIGH entry just
			// as 9 does.
			mDetailHighText.SetEnabled(settings.mGraphicsDetail > 0);
			mDetailLowText.SetEnabled(settings.mGraphicsDetail <= 0);
			mFlickerOnText.SetEnabled(settings.mFlickerReduction);
			mFlickerOffText.SetEnabled(!settings.mFlickerReduction);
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
				case THVideoOptionsState.THVideoOptionsSubState.FADE_IN:
				{
					// Brightness is mFadeCount / 30 clamped to 0..1, for example 0.5 after 15
					// frames; the menu takes input only once the count reaches 30.
					mFadeCount += elapsedFrames;
					float brightness = MathHelper.Clamp(mFadeCount / FADE_IN_DURATION, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);
					if (mFadeCount >= FADE_IN_DURATION)
					{
						mSubState = THVideoOptionsState.THVideoOptionsSubState.MAKE_SELECTION;
					}
					break;
				}
				case THVideoOptionsState.THVideoOptionsSubState.MAKE_SELECTION:
				{
					THSettingsData settings = THGame.mGame.GetSettingsData();
					// Cancel is checked before any other input, so a back press in the same frame
					// as Left or Jump leaves the screen without applying the other input.
					if (THGame.mGame.mInput.CancelDepressed())
					{
						// Saved on every back press, as the options menu does. Only an unreported
						// out-of-disk result keeps the player here.
						THGame.mGame.GetSaveManager().SaveObject(settings, "Settings.xml");
						bool doFade = true;
						// mSaveResultDirty is cleared so a failed result is handled once; a
						// failure other than out-of-disk still lets the fade go ahead.
						if (THSaveManager.GetSaveResult() != THSaveResult.Ok && THSaveManager.mSaveResultDirty)
						{
							THSaveManager.mSaveResultDirty = false;
							if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
							{
								THSaveManager.DisplayOutOfSpaceDialog();
								doFade = false;
							}
						}
						if (doFade)
						{
							THGame.mGame.mAudio.mDialogCloseSound.Play();
							// The next state is chosen now but takes over only after the fade-out
							// ends and Update returns false.
							mNextState = new THOptionsState(mDeviceManager, mContent);
							mSubState = THVideoOptionsState.THVideoOptionsSubState.FADE_OUT;
						}
						// Returns at once so no other input is processed in the frame the fade-out
						// starts.
						return true;
					}
					if (mCursorGroup.GetCurrentStop() == mWindowScaleText &&
						(THGame.mGame.mInput.ActionDepressed(THInputActions.Left) || THGame.mGame.mInput.ActionDepressed(THInputActions.Right)))
					{
						// The scale stays within 1 and the largest that fits the desktop. At a
						// limit the invalid sound plays instead of the select sound.
						int scale = settings.mWindowScale + (THGame.mGame.mInput.ActionDepressed(THInputActions.Left) ? -1 : 1);
						// For example, Left at scale 1 gives 0, which plays the invalid sound; the
						// setting itself is not changed.
						if (scale < 1 || scale > GetMaxWindowScale())
						{
							THGame.mGame.mAudio.mGenericInvalidSound.Play();
						}
						else
						{
							THGame.mGraphics.SetWindowScale(scale);
							THGame.mGame.mAudio.mGenericSelectSound.Play();
						}
						UpdateHighlighting();
					}
					else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
					{
						THUIComponent stop = mCursorGroup.GetCurrentStop();
						// The break leaves the switch, so no confirm sound plays and nothing
						// changes.
						if (stop == mWindowScaleText)
						{
							// Jump does nothing on the scale row.
							break;
						}
						THGame.mGame.mAudio.mGenericConfirmSound.Play();
						// Fullscreen goes through THGraphics.SetFullScreen. Vsync is written to
						// the settings first and then applied with ApplySettings. Detail and
						// flicker are only stored in the settings here.
						if (stop == mFullscreenOnText || stop == mFullscreenOffText)
						{
							THGame.mGraphics.SetFullScreen(stop == mFullscreenOnText);
						}
						else if (stop == mVSyncOnText || stop == mVSyncOffText)
						{
							settings.mVSync = (stop == mVSyncOnText);
							THGame.mGraphics.ApplySettings();
						}
						else if (stop == mDetailHighText || stop == mDetailLowText)
						{
							settings.mGraphicsDetail = (stop == mDetailHighText) ? GRAPHICS_DETAIL_HIGH : GRAPHICS_DETAIL_LOW;
						}
						else if (stop == mFlickerOnText || stop == mFlickerOffText)
						{
							settings.mFlickerReduction = (stop == mFlickerOnText);
						}
						UpdateHighlighting();
					}
					break;
				}
				case THVideoOptionsState.THVideoOptionsSubState.FADE_OUT:
				{
					// The fade-out starts from whatever brightness is current and drops 1/30 per
					// elapsed frame, so from full brightness it takes 30 frames.
					float brightness = THGame.mGraphics.GetScreenBrightness();
					brightness -= elapsedFrames / FADE_OUT_DURATION;
					brightness = MathHelper.Clamp(brightness, 0f, 1f);
					THGame.mGraphics.SetScreenBrightness(brightness);
					if (brightness == 0f)
					{
						mSubState = THVideoOptionsState.THVideoOptionsSubState.LOAD_NEXT;
					}
					break;
				}
				case THVideoOptionsState.THVideoOptionsSubState.LOAD_NEXT:
					// The only path that returns false, reached one update after brightness hits
					// exactly 0.
					return false;
			}
			return true;
		}

		/// <summary>
		/// Draws the background's back layer and then the window into this state's own buffer, and
		/// returns that buffer for the caller to present.
		/// </summary>
		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			THGame.mGame.mAudio.GetBeatCount();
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
