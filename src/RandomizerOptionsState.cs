/*
 * A settings screen for the randomizer, built as a game state with five rows, each a label
 * followed by two mutually exclusive text options that act as cursor stops. Initialize lays the
 * rows out by moving a shared x/y pen, text_position, through AddHeader and AddOption, then marks
 * the stored choice of each setting in UpdateHighlighting. Update fades the screen in, writes the
 * chosen value into the global settings data when the player confirms, and on cancel saves those
 * settings and fades out towards THRandomizerState. Draw renders into a private render target, so
 * Initialize has to run before Draw or Shutdown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace WelveRex
{
	internal class RandomizerOptionsState : THGameState
	{
		/// <summary>
		/// The window fills a 480 by 270 area, and the heading uses the same 480 width so it can be
		/// centred across it.
		/// </summary>
		public static RectangleF WINDOW_BOUNDS = new RectangleF(0f, 0f, 480f, 270f);
		/// <summary>
		/// The colour shared by the heading and every option text.
		/// </summary>
		public static Color SELECTION_COLOR = new Color(255, 141, 160);

		private GraphicsDeviceManager mDeviceManager;
		private ContentManager mContent;
		private RenderTarget2D mDrawBuffer;
		private THBackgroundSet mBackgroundSet;
		/// <summary>
		/// Public and created in Initialize; the background set is scrolled against it in Update
		/// and drawn through it in Draw.
		/// </summary>
		public THCamera mCamera;
		private THWindow mWindow;

		/// <summary>
		/// While this is non-null it receives the per-frame update in place of the main window and
		/// cursor group, and it is drawn over them.
		/// </summary>
		private THInputConfigWindow mInputConfigWindow;
		private THCursorGroup mCursorGroup;

		private THTextBlock mHeadingText;
		private THTextBlock mCheckpointsText;
		private THTextBlock mSeedText;
		private THTextBlock mAlignmentText;
		private THTextBlock mCrowdControlText;
		private THTextBlock mPercentLabel;
		// spot settings states here
		private THTextBlock mCheckpointsOnText;
		private THTextBlock mCheckpointsOffText;
		private THTextBlock mSeedOnText;
		private THTextBlock mSeedOffText;
		private THTextBlock mAlignmentLeftText;
		private THTextBlock mAlignmentRightText;
		private THTextBlock mCrowdControlOnText;
		private THTextBlock mCrowdControlOffText;
		private THTextBlock mPercentOnText;
		private THTextBlock mPercentOffText;
		// then spots for the description
		private THTextBlock mDescriptionText;
		private THTextBlock mTrackerLabelText;
		private THTextBlock mTrackerOnText;
		private THTextBlock mTrackerOffText;

		private const float FADE_IN_DURATION = 30f;

		private const float FADE_OUT_DURATION = 30f;

		private const int MENU_Y = 56;

		private const int MENU_WIDTH = 256;

		private const int MENU_INDENT = 16;

		private float mFadeCount;

		/// <summary>
		/// This is never assigned before the first Update, so it starts at FADE_IN, the enum's zero
		/// value.
		/// </summary>
		private RandomizerOptionsState.THOptionsSubState mSubState;

		/// <summary>
		/// The pen for the layout: index 0 is x and index 1 is y. AddHeader also writes to it
		/// directly, whatever array it is passed.
		/// </summary>
		private float[] text_position = new float[2];

		public RandomizerOptionsState(GraphicsDeviceManager deviceManager, ContentManager content)
		{
			mDeviceManager = deviceManager;
			mContent = content;
			// The frame is hidden straight away, so only the components added to the window are
			// shown.
			mWindow = new THWindow(content, "FramePink", WINDOW_BOUNDS, true);
			mWindow.SetWindowFrameVisible(false);
			// Options become stops of this cursor group in AddOption, so it must exist before
			// Initialize runs.
			mCursorGroup = new THNearestCursorGroup(mWindow);
		}

		public override void Initialize()
		{
			SetPaused(false);
			mFadeCount = 0f;

			// This creates mDrawBuffer, which Draw and Shutdown use without a null check.
			RebuildRenderTargets();
			THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
			THBackgroundXML thbackgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize("Content/Art/Backgrounds/XML/SelectSaveGameBackgrounds.xml", typeof(THBackgroundXML));
			// When the XML has no background sets, mBackgroundSet stays null, and Update and Draw
			// skip it.
			if (thbackgroundXML.mBackgroundSets.Count > 0)
			{
				THBackgroundSetData thbackgroundSetData = thbackgroundXML.mBackgroundSets[0];
				mBackgroundSet = THBackgroundSet.Create(mContent, thbackgroundSetData);
			}
			mCamera = new THCamera();
			// The camera is bounded to the draw area and centred in it, so a 480 by 270 draw size
			// puts it at (240, 135).
			mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
			mCamera.SetPosition(THGame.mGraphics.GetDrawWidth() / 2, THGame.mGraphics.GetDrawHeight() / 2);
			mCursorGroup.Initialize("CursorSprite");
			mCursorGroup.SetEnableDisableSelections(false);

			mHeadingText = new THTextBlock(THGame.mGame.GetHeadingFont(), THGame.mGame.GetText().GetText("RANDOMIZER_OPTIONS_TITLE"), new Vector2(0f, 16f), 480, false);
			mHeadingText.SetAlignment(THTextAlignment.Center);
			mHeadingText.SetColor(SELECTION_COLOR);
			mWindow.AddComponent(mHeadingText);

			// The blocks start empty and unplaced. AddHeader, AddOption and AddDescription later
			// give each one its text, position and wrap width.
			mCheckpointsText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mCheckpointsOnText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mCheckpointsOffText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mSeedText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mSeedOnText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mSeedOffText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mAlignmentText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mAlignmentLeftText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mAlignmentRightText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mPercentLabel = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mPercentOnText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mPercentOffText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mTrackerLabelText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mTrackerOnText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mTrackerOffText = new THTextBlock(THGame.mGame.GetMediumFont(), "", Vector2.Zero, 0, false);
			mDescriptionText = new THTextBlock(THGame.mGame.GetSmallFont(), "", Vector2.Zero, 0, false);

			float rowSpacing = 8f;
			// Each row starts with its label at x = 55, 8 pixels below the bottom of the block
			// above it.
			text_position[0] = 55;
			// Sets the first row's y to 8 pixels below the heading's bottom edge.
			text_position[1] = mHeadingText.GetBounds().Height + mHeadingText.GetBounds().Y + rowSpacing;

			AddHeader(mCheckpointsText, THGame.mGame.GetText().GetText("SPEEDRUN_CHECKPOINTS"), text_position, MENU_WIDTH);
			AddOption(mCheckpointsOnText, THGame.mGame.GetText().GetText("ON"), text_position, MENU_WIDTH);
			// Places the second option 16 pixels to the right of the first one's right edge. An
			// "ON" block 20 pixels wide starting at 71 ends at 91, so "OFF" starts at 107.
			text_position[0] = 71 + mCheckpointsOnText.GetBounds().Width + 16;
			AddOption(mCheckpointsOffText, THGame.mGame.GetText().GetText("OFF"), text_position, MENU_WIDTH);
			text_position[0] = 55;
			// Resets x to the label column and moves y to 8 pixels below this row's options, ready
			// for the next label.
			text_position[1] = mCheckpointsOffText.GetBounds().Height + mCheckpointsOffText.GetBounds().Y + rowSpacing;

			AddHeader(mSeedText, THGame.mGame.GetText().GetText("SHOW_SEED"), text_position, MENU_WIDTH);
			AddOption(mSeedOnText, THGame.mGame.GetText().GetText("ON"), text_position, MENU_WIDTH);
			text_position[0] = 71 + mSeedOnText.GetBounds().Width + 16;
			AddOption(mSeedOffText, THGame.mGame.GetText().GetText("OFF"), text_position, MENU_WIDTH);
			text_position[0] = 55;
			text_position[1] = mSeedOffText.GetBounds().Height + mSeedOffText.GetBounds().Y + rowSpacing;

			AddHeader(mAlignmentText, THGame.mGame.GetText().GetText("SEED_ALIGNMENT"), text_position, MENU_WIDTH);
			AddOption(mAlignmentLeftText, THGame.mGame.GetText().GetText("LEFT"), text_position, MENU_WIDTH);
			text_position[0] = 71 + mAlignmentLeftText.GetBounds().Width + 16;
			AddOption(mAlignmentRightText, THGame.mGame.GetText().GetText("RIGHT"), text_position, MENU_WIDTH);
			text_position[0] = 55;
			text_position[1] = mAlignmentLeftText.GetBounds().Height + mAlignmentLeftText.GetBounds().Y + rowSpacing;

			AddHeader(mPercentLabel, THGame.mGame.GetText().GetText("SHOW_PERCENT"), text_position, MENU_WIDTH);
			AddOption(mPercentOnText, THGame.mGame.GetText().GetText("ON"), text_position, MENU_WIDTH);
			text_position[0] = 71 + mPercentOnText.GetBounds().Width + 16;
			AddOption(mPercentOffText, THGame.mGame.GetText().GetText("OFF"), text_position, MENU_WIDTH);
			text_position[0] = 55;
			text_position[1] = mPercentOffText.GetBounds().Height + mPercentOffText.GetBounds().Y + rowSpacing;

			AddHeader(mTrackerLabelText, "WEB TRACKER", text_position, MENU_WIDTH);
			AddOption(mTrackerOnText, THGame.mGame.GetText().GetText("ON"), text_position, MENU_WIDTH);
			text_position[0] = 71 + mPercentOnText.GetBounds().Width + 16;
			AddOption(mTrackerOffText, THGame.mGame.GetText().GetText("OFF"), text_position, MENU_WIDTH);
			// The description column starts 16 pixels to the right of the widest-looking label,
			// the alignment label, and its top goes back to the first row's y, so it sits beside
			// the option rows.
			text_position[0] = 55 + mAlignmentText.GetBounds().Width + 16;
			text_position[1] = mHeadingText.GetBounds().Height + mHeadingText.GetBounds().Y + rowSpacing;

			AddDescription(mDescriptionText, "", text_position, MENU_WIDTH);

			// Puts the cursor on the first stop that was added, the checkpoints "ON" option.
			mCursorGroup.SetCursorAtStop(0, false);

			UpdateLayout();
			UpdateHighlighting();
		}

		/// <summary>
		/// Adds a row label to the window and moves the pen to the option line below it: x becomes
		/// 71, which is 16 pixels in from the label, and y grows by the label's height plus 8.
		/// </summary>
		public void AddHeader(THTextBlock text_block, string text_string, float[] position, int wrap_width)
		{
			text_block.SetText(text_string);
			text_block.SetPosition(new Vector2(position[0], position[1]));
			text_block.SetWrapWidth(wrap_width);
			mWindow.AddComponent(text_block);
			text_position[0] = 71;
			text_position[1] += text_block.GetBounds().Height + 8;
		}

		/// <summary>
		/// An option is registered as a cursor stop and is not added to the window here. The pen is
		/// left unchanged, so the caller must move x before adding the second option of a row.
		/// </summary>
		public void AddOption(THTextBlock text_block, string text_string, float[] position, int wrap_width)
		{
			text_block.SetText(text_string);
			text_block.SetPosition(new Vector2(position[0], position[1]));
			text_block.SetWrapWidth(wrap_width);
			text_block.SetColor(SELECTION_COLOR);
			mCursorGroup.AddStop(text_block);
		}

		/// <summary>
		/// The description wraps 45 pixels narrower than the given width, so MENU_WIDTH 256 becomes
		/// 211.
		/// </summary>
		public void AddDescription(THTextBlock text_block, string text_string, float[] position, int wrap_width)
		{
			text_block.SetText(text_string);
			text_block.SetPosition(new Vector2(position[0], position[1]));
			mDescriptionText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
			text_block.SetWrapWidth(wrap_width - 45);
			mWindow.AddComponent(text_block);
		}

		/// <summary>
		/// Called every frame from Update with the stop under the cursor. Both options of a setting
		/// show the same description text, and a stop that matches no option leaves the previous
		/// text in place.
		/// </summary>
		private void UpdateDesc(THUIComponent getStop)
		{
			if (getStop == mCheckpointsOnText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_CHECKPOINT"));
			}
			else if (getStop == mCheckpointsOffText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_CHECKPOINT"));
			}
			else if (getStop == mSeedOnText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_SEED"));
			}
			else if (getStop == mSeedOffText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_SEED"));
			}
			else if (getStop == mAlignmentLeftText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_ALIGNMENT"));
			}
			else if (getStop == mAlignmentRightText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_ALIGNMENT"));
			}
			else if (getStop == mPercentOnText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_PERCENT"));
			}
			else if (getStop == mPercentOffText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_PERCENT"));
			}
			else if (getStop == mTrackerOnText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_PERCENT"));
			}
			else if (getStop == mTrackerOffText)
			{
				mDescriptionText.SetText(THGame.mGame.GetText().GetText("RANDOMIZER_DESCRIPTION_PERCENT"));
			}
		}

		public override void Shutdown()
		{
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Shutdown();
			}
			// This has no null check, so Shutdown relies on Initialize having created the buffer
			// first.
			mDrawBuffer.Dispose();
			base.Shutdown();
		}

		public override void RebuildRenderTargets()
		{
			// The old buffer is released before a new one is made, so this can be called again,
			// for example after the draw size changes.
			if (mDrawBuffer != null)
			{
				mDrawBuffer.Dispose();
			}
			mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "OptionsState_DrawBuffer");
		}

		internal void UpdateLayout()
		{
			// Puts the cursor back on the stop it already has, so it is placed again at that
			// stop's current position.
			int pCurrentIndex = mCursorGroup.GetCurrentIndex();
			mCursorGroup.SetCursorAtStop(pCurrentIndex);
		}

		internal void UpdateHighlighting()
		{
			// For each setting, the option that matches the stored bool is enabled and its partner
			// is disabled, so exactly one option in each row is enabled.
			THSettingsData pData = THGame.mGame.GetSettingsData();

			if (pData.mShowSpeedRunCheckpoints == true)
			{
				mCheckpointsOnText.SetEnabled(true);
				mCheckpointsOffText.SetEnabled(false);
			}
			if (pData.mShowSpeedRunCheckpoints == false)
			{
				mCheckpointsOnText.SetEnabled(false);
				mCheckpointsOffText.SetEnabled(true);
			}

			if (pData.mShowSeed == true)
			{
				mSeedOnText.SetEnabled(true);
				mSeedOffText.SetEnabled(false);
			}
			if (pData.mShowSeed == false)
			{
				mSeedOnText.SetEnabled(false);
				mSeedOffText.SetEnabled(true);
			}

			if (pData.mSeedAlignLeft == true)
			{
				mAlignmentLeftText.SetEnabled(true);
				mAlignmentRightText.SetEnabled(false);
			}
			if (pData.mSeedAlignLeft == false)
			{
				mAlignmentLeftText.SetEnabled(false);
				mAlignmentRightText.SetEnabled(true);
			}

			if (pData.mEnablePercent == true)
			{
				mPercentOnText.SetEnabled(true);
				mPercentOffText.SetEnabled(false);
			}
			if (pData.mEnablePercent == false)
			{
				mPercentOnText.SetEnabled(false);
				mPercentOffText.SetEnabled(true);
			}

			if (pData.mOptInTracker == true)
			{
				mTrackerOnText.SetEnabled(true);
				mTrackerOffText.SetEnabled(false);
			}
			if (pData.mOptInTracker == false)
			{
				mTrackerOnText.SetEnabled(false);
				mTrackerOffText.SetEnabled(true);
			}
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// The description follows the cursor in every substate, including the fade states.
			UpdateDesc(mCursorGroup.GetCurrentStop());
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Update(elapsedFrames, mCamera);
			}
			// While the input configuration window is open, the main window and the cursor group
			// are not updated, so cursor movement pauses.
			if (mInputConfigWindow != null)
			{
				mInputConfigWindow.Update(elapsedFrames);
				if (mInputConfigWindow.IsFinished())
				{
					mInputConfigWindow = null;
				}
			}
			else if (mWindow != null)
			{
				mWindow.Update(elapsedFrames);
				mCursorGroup.Update(elapsedFrames);
			}

			switch (mSubState)
			{
				case RandomizerOptionsState.THOptionsSubState.FADE_IN:
					{
						mFadeCount += elapsedFrames;
						// The fade-in brightness is the share of the 30 frames that have passed.
						// After 15 frames it is 0.5, and after 30 or more frames it is clamped to
						// 1 and selection begins.
						float brightness = mFadeCount / FADE_IN_DURATION;
						brightness = MathHelper.Clamp(brightness, 0f, 1f);
						THGame.mGraphics.SetScreenBrightness(brightness);
						if (mFadeCount >= FADE_IN_DURATION)
						{
							mSubState = RandomizerOptionsState.THOptionsSubState.MAKE_SELECTION;
						}
						break;
					}
				case RandomizerOptionsState.THOptionsSubState.MAKE_SELECTION:
					{
						if (THGame.mGame.mInput.CancelDepressed())
						{
							// The settings are saved on every cancel, whether or not anything was
							// changed.
							THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
							bool canLeave = true;
							// Leaving is blocked only when the save failed, the dirty flag is set,
							// and the failure was out of disk space. Clearing the flag means the
							// dialog is shown once for that result, and any other failed result
							// still lets the player leave.
							if (THSaveManager.GetSaveResult() != THSaveResult.Ok)
							{
								if (THSaveManager.mSaveResultDirty)
								{
									THSaveManager.mSaveResultDirty = false;
									if (THSaveManager.GetSaveResult() == THSaveResult.OutOfDiskSpace)
									{
										THSaveManager.DisplayOutOfSpaceDialog();
										canLeave = false;
									}
								}
							}
							if (canLeave)
							{
								THGame.mGame.mAudio.mDialogCloseSound.Play();
								// The next state is stored before the fade starts. Update only
								// reports that the state is done once the LOAD_NEXT substate is
								// reached.
								mNextState = new THRandomizerState(mDeviceManager, mContent, false, false);
								mSubState = RandomizerOptionsState.THOptionsSubState.FADE_OUT;
							}
						}
						else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
						{

							THGame.mGame.mAudio.mGenericConfirmSound.Play();
							mCursorGroup.GetCurrentStop();
							THSettingsData data = THGame.mGame.GetSettingsData();

							// Checks the stop under the cursor against each option in turn. A
							// match sets the matching setting in the shared settings data, which
							// is saved later on cancel.
							if (mCursorGroup.GetCurrentStop() == this.mCheckpointsOnText)
							{
								data.mShowSpeedRunCheckpoints = true;
							}
							else if (mCursorGroup.GetCurrentStop() == mCheckpointsOffText)
							{
								data.mShowSpeedRunCheckpoints = false;
							}
							else if (mCursorGroup.GetCurrentStop() == mSeedOnText)
							{
								data.mShowSeed = true;
							}
							else if (mCursorGroup.GetCurrentStop() == mSeedOffText)
							{
								data.mShowSeed = false;
							}
							else if (mCursorGroup.GetCurrentStop() == mAlignmentLeftText)
							{
								data.mSeedAlignLeft = true;
							}
							else if (mCursorGroup.GetCurrentStop() == mAlignmentRightText)
							{
								data.mSeedAlignLeft = false;
							}
							else if (mCursorGroup.GetCurrentStop() == mPercentOnText)
							{
								data.mEnablePercent = true;
							}
							else if (mCursorGroup.GetCurrentStop() == mPercentOffText)
							{
								data.mEnablePercent = false;
							}
							else if (mCursorGroup.GetCurrentStop() == mTrackerOnText)
							{
								data.mOptInTracker = true;
							}
							else if (mCursorGroup.GetCurrentStop() == mTrackerOffText)
							{
								data.mOptInTracker = false;
							}
							// Refreshes the enabled pair so the new choice is shown at once.
							UpdateHighlighting();
						}
						break;
					}
				case RandomizerOptionsState.THOptionsSubState.INPUT_CONFIG:
					if (mInputConfigWindow.GetInput(elapsedFrames) != THInputConfigResult.CONTINUE)
					{
						mInputConfigWindow.Close();
						mSubState = RandomizerOptionsState.THOptionsSubState.MAKE_SELECTION;
					}
					break;
				case RandomizerOptionsState.THOptionsSubState.FADE_OUT:
					{
						float brightness = THGame.mGraphics.GetScreenBrightness();
						// Brightness falls by 1/30 for each elapsed frame, starting from its
						// current value. From full brightness at one frame per update, it reaches
						// 0 after 30 updates.
						brightness -= elapsedFrames / FADE_OUT_DURATION;
						// The clamp stops at exactly 0, so the equality test below succeeds even
						// when the last step would go negative.
						brightness = MathHelper.Clamp(brightness, 0f, 1f);
						THGame.mGraphics.SetScreenBrightness(brightness);
						if (brightness == 0f)
						{
							mSubState = RandomizerOptionsState.THOptionsSubState.LOAD_NEXT;
						}
						break;
					}
				case RandomizerOptionsState.THOptionsSubState.LOAD_NEXT:
					// Returning false from Update signals that this state has finished. Every
					// other path returns true.
					return false;
			}
			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			THGame.mGame.mAudio.GetBeatCount();
			// Everything is drawn into the private buffer, which is returned for the caller to
			// composite. The input configuration window is drawn last, so it appears above the
			// menu.
			THGame.mGraphics.SetRenderTarget(mDrawBuffer);
			if (mBackgroundSet != null)
			{
				mBackgroundSet.Draw(spriteBatch, mCamera, Vector2.Zero, 1f, THRenderLayer.BACK);
			}
			if (mWindow != null)
			{
				mWindow.Draw(spriteBatch);
			}
			if (mInputConfigWindow != null)
			{
				mInputConfigWindow.Draw(spriteBatch);
			}
			return mDrawBuffer;
		}

		/// <summary>
		/// FADE_IN comes first, so it is the value an unassigned field starts with.
		/// </summary>
		private enum THOptionsSubState
		{
			FADE_IN,
			MAKE_SELECTION,
			INPUT_CONFIG,
			FADE_OUT,
			LOAD_NEXT,
			EXIT
		}
	}
}
