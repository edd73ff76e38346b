/*
 * Shows a paged cutscene dialogue box, with a portrait beside a teletype text block, both added as
 * children of the window. Initialize picks the portrait from the current save's progress, lays out
 * the text and portrait for the given bounds and side, stores the pages and loads the first one.
 * After that, Advance and Update step through the same mPageIndex, and each new page restarts the
 * teletype. When the pages run out, the text is blanked and Advance returns false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THDialogueWindow : THWindow
	{
		private THTextBlock mTextBlock;
		private THUITexturedQuad mPortraitTexture;
		public static float TEXT_MARGIN_Y = 16;
		public static float TEXT_MARGIN_X = 8;
		public static float PORTRAIT_MARGIN_Y = 8;
		private ContentManager mContent;
		/// <summary>
		/// Index of the next page to load. LoadNextPage increments it after showing a page, so
		/// right after Initialize it is 1, with the first page on screen.
		/// </summary>
		private int mPageIndex = 0;
		private List<THCutscenePage> mPages;
		private bool mUsePromptCursor = false;
		private bool mPlayTeletypeSound = true;
		/// <summary>
		/// Frames left before the current page moves on by itself; zero or below means the page
		/// waits for Advance.
		/// </summary>
		private float mPageDurationTicks;
		
		/// <summary>
		/// Starts with empty bounds and a closed frame; the real size, wrap width and portrait come
		/// from Initialize.
		/// </summary>
		public THDialogueWindow(ContentManager content)
			: base(content, "FramePink", (RectangleF)Rectangle.Empty, false)
		{
			mContent = content;

			mTextBlock = new THTextBlock(
				THGame.mGame.GetFont8x8(),
				"",
				Vector2.Zero,
				int.MaxValue,
				true);
			mPortraitTexture = new THUITexturedQuad();

			AddComponent(mTextBlock);
			AddComponent(mPortraitTexture);
		}

		internal void Initialize(
			RectangleF bounds,
			bool showWindow,
			string portrait,
			bool flip,
			List<THCutscenePage> pages,
			bool usePromptCursor)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG,
				"Initializing dialogue window.");

			mPageIndex = 0;
			mUsePromptCursor = usePromptCursor;
			SetWindowFrameVisible(showWindow);

			Texture2D portraitTexture;
			
			// A null or empty portrait leaves the previous texture in place, while "NONE" clears
			// it.
			if (!String.IsNullOrEmpty(portrait))
			{
				if (portrait == "NONE")
				{
					mPortraitTexture.SetTexture(null);
				}
				else
				{
					// Appends a variant suffix chosen from the save. The checks run in order, so
					// the first acquired item wins: with both RedCoat and BlackCoat the RedCoat
					// variant is used. Without the mJustinBailey flag and with none of the items,
					// the name stays unchanged.
					if (portrait.Contains("Trace"))
					{
						if (!THGame.mGame.GetCurrentSave().mJustinBailey)
						{
							if (THGame.mGame.GetCurrentSave().IsAcquired("RedCoat"))
							{
								portrait += "RedCoat";
							}
							else if (THGame.mGame.GetCurrentSave().IsAcquired("BlackCoat"))
							{
								portrait += "BlackCoat";
							}
							else if (THGame.mGame.GetCurrentSave().IsAcquired("GlitchTeleport"))
							{
								portrait += "LabCoat";
							}
						}
						else
						{
							if (THGame.mGame.GetCurrentSave().IsAcquired("RedCoat"))
							{
								portrait += "LeotardRed";
							}
							else if (THGame.mGame.GetCurrentSave().IsAcquired("BlackCoat"))
							{
								portrait += "LeotardBlack";
							}
							else if (THGame.mGame.GetCurrentSave().IsAcquired("GlitchTeleport"))
							{
								portrait += "LeotardWhite";
							}
							else
							{
								portrait += "Leotard";
							}
						}
					}
					else if (portrait.Contains("Elsenova"))
					{
						// Later story states are tested first, so a save with Grapple and
						// FilterRepaired gets the Repaired variant; with none met, Shadowed is
						// used.
						if (THGame.mGame.GetCurrentSave().IsAcquired("RedCoat"))
						{
							portrait += "Complete";
						}
						else if (THGame.mGame.GetCurrentSave().IsAcquired("Grapple"))
						{
							portrait += "Repaired";
						}
						else if (THGame.mGame.GetCurrentSave().IsCompleted("FilterRepaired"))
						{
							portrait += "Awake";
						}
						else if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_MeetElsenova"))
						{
							portrait += "Asleep";
						}
						else
						{
							portrait += "Shadowed";
						}
					}

					portraitTexture = mContent.Load<Texture2D>("Art/Cutscenes/Portraits/" + portrait);
					mPortraitTexture.SetTexture(portraitTexture);
				}
			}

			Vector2 textPosition = Vector2.Zero;
			int wrapWidth = int.MaxValue;

			if (flip)
			{
				textPosition = new Vector2(
					TEXT_MARGIN_X,
					TEXT_MARGIN_Y);

				mPortraitTexture.SetPosition(new Vector2(
					bounds.Width - (TEXT_MARGIN_X + mPortraitTexture.GetBounds().Width),
					PORTRAIT_MARGIN_Y));
			}
			else
			{
				textPosition = new Vector2(
					TEXT_MARGIN_X + mPortraitTexture.GetBounds().Width + TEXT_MARGIN_X,
					TEXT_MARGIN_Y);

				mPortraitTexture.SetPosition(new Vector2(
					TEXT_MARGIN_X,
					PORTRAIT_MARGIN_Y));
			}

			mPortraitTexture.SetFlip(flip);
			
			// Reserves three X margins plus the portrait width. For example, bounds 400 wide with
			// a 64-wide portrait give 400 - (24 + 64) = 312 pixels of text width.
			wrapWidth = (int)(
				bounds.Width -
				(
					TEXT_MARGIN_X * 3 +
					mPortraitTexture.GetBounds().Width
				)
			);

			mTextBlock.SetPosition(textPosition);
			mTextBlock.SetWrapWidth(wrapWidth);
			
			mPages = pages;

			RectangleF myBounds = GetBounds();
			if (bounds != myBounds)
			{
				SetBounds(bounds);
			}

			// Calls the frame directly because THWindow.OpenImmediate does nothing for a hidden
			// frame; this puts the hidden frame in its opened state.
			if (!showWindow)
			{
				mWindowFrame.OpenImmediate();
			}

			LoadNextPage();
		}

		internal void LoadNextPage()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG,
				"Loading next page.");

			// The else branch also covers repeated calls past the end, leaving an empty text block
			// with no prompt cursor instead of indexing past the list.
			if (mPages.Count > 0 && mPageIndex < mPages.Count)
			{
				mPageDurationTicks = mPages[mPageIndex].mDuration;

				mTextBlock.SetUsePromptCursor(mUsePromptCursor);
				mTextBlock.SetText(mPages[mPageIndex].mText);

				THDebug.PrintVerbose(THLogPriority.DEBUG,
					"Displaying page " + mPageIndex + ": " +
						mPages[mPageIndex].mText);

				mTextBlock.SetAlignment(mPages[mPageIndex].mAlign);
				mTextBlock.SetSpacing(2);
				mTextBlock.SetFramesPerCharacter(
					mPages[mPageIndex].mFramesPerCharacter);
				mTextBlock.SetCharsPerSoundBlip(
					mPages[mPageIndex].mCharsPerSoundBlip);

				mPageIndex++;
			}
			else
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG,
					"No text.  mPages.Count: " + mPages.Count +
					", mPageIndex: " + mPageIndex);

				mTextBlock.SetUsePromptCursor(false);
				mTextBlock.SetText("");
			}
		}

		/// <summary>
		/// Returns true when the input was used. A first call on a typing page finishes it
		/// instantly, and a later call shows the next page; false means the last page is fully
		/// shown.
		/// </summary>
		public bool Advance()
		{
			if (!TeletypeFinished())
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG,
					"Advancing past teletype.");

				SkipTeletype();
				return true;
			}

			if (mPageIndex < mPages.Count)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG,
					"Advancing to next page.");

				LoadNextPage();
				StartTeletype();
				return true;
			}

			return false;
		}

		internal void SetPlayTeletypeSound(bool onoff)
		{
			mPlayTeletypeSound = onoff;
			mTextBlock.SetPlayTeletypeSound(onoff);
		}

		internal void StartTeletype()
		{
			mTextBlock.StartTeletype();
		}

		internal void SkipTeletype()
		{
			mTextBlock.SkipTeletype();
		}

		public bool TeletypeStarted()
		{
			return mTextBlock.TeletypeStarted();
		}

		public bool TeletypeFinished()
		{
			return mTextBlock.TeletypeFinished();
		}

		public override void Update(float elapsedFrames)
		{
			// Counts down in frames, and once the value drops below zero the next page loads and
			// starts typing. Past the last page, LoadNextPage leaves the value negative, so the
			// countdown stops.
			if (mPageDurationTicks > 0)
			{
				mPageDurationTicks -= elapsedFrames;

				if (mPageDurationTicks < 0)
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG,
						"Page duration over.  Loading next page.");

					LoadNextPage();
					StartTeletype();
				}
			}

			base.Update(elapsedFrames);
		}
	}
}
