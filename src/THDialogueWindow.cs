/*
 * Presents cutscene dialogue one page at a time in a framed window, with a text block beside a
 * portrait. Initialize picks the portrait, lays out both components for the given bounds and loads
 * the first page. After that, Advance first completes the running teletype and then moves to the
 * next page, while Update can also move on by itself when a page has a duration. mPageIndex always
 * points at the next page to load, and LoadNextPage, Advance and the timer all share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THDialogueWindow : THWindow
	{
		public static float TEXT_MARGIN_Y = 16;
		public static float TEXT_MARGIN_X = 8;
		public static float PORTRAIT_MARGIN_Y = 8;

		private THTextBlock mTextBlock;
		private THUITexturedQuad mPortraitTexture;
		private ContentManager mContent;

		private int mPageIndex;
		private List<THCutscenePage> mPages;
		private bool mUsePromptCursor;

		private float mPageDurationTicks;
		private bool mPlayTeletypeSound = true;

		/// <summary>
		/// The window starts with empty bounds and an unlimited wrap width; Initialize supplies the
		/// real size and wrap width.
		/// </summary>
		public THDialogueWindow(ContentManager content)
			: base(content, "FramePink", (RectangleF)Rectangle.Empty, false)
		{
			mContent = content;
			mTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(),
				"", Vector2.Zero, int.MaxValue, true);
			mPortraitTexture = new THUITexturedQuad();
			AddComponent(mTextBlock);
			AddComponent(mPortraitTexture);
		}

		/// <summary>
		/// Initializes a dialogue window with a text block on the left side
		/// and a portrait graphic on the right side (portrait not optional)
		/// </summary>
		internal void Initialize(RectangleF bounds, bool showWindow,
			string portrait, bool flip, List<THCutscenePage> pages,
			bool usePromptCursor)
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Initializing dialogue window.");
			mPageIndex = 0;
			mUsePromptCursor = usePromptCursor;

			SetWindowFrameVisible(showWindow);

			// A null or empty portrait keeps whatever texture an earlier call set, while the
			// literal "NONE" clears it.
			if (!String.IsNullOrEmpty(portrait))
			{
				if (portrait == "NONE")
				{
					mPortraitTexture.SetTexture(null);
				}
				else
				{
					// Names containing Trace get a suffix chosen from the current save. The
					// branches are tried in order and the first acquired item wins, so RedCoat
					// beats BlackCoat and GlitchTeleport. When mJustinBailey is false and none of
					// these items is acquired, no suffix is added.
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

					// The final suffixed name must exist as a content asset under this folder, or
					// ContentManager.Load throws.
					Texture2D texture = mContent.Load<Texture2D>("Art/Cutscenes/Portraits/" + portrait);
					mPortraitTexture.SetTexture(texture);
				}
			}

			Vector2 textPos = Vector2.Zero;
			int wrapWidth = int.MaxValue;

            // Example with bounds width 400 and a 64 px wide portrait. Flipped puts the text at
            // (8,16) and the portrait at x = 400 - (8 + 64) = 328. Unflipped puts the portrait at
            // x = 8 and the text at x = 8 + 64 + 8 = 80.
            if (flip)
			{ // text left, portrait right
				textPos = new Vector2(TEXT_MARGIN_X, TEXT_MARGIN_Y);
				mPortraitTexture.SetPosition(new Vector2(bounds.Width - (TEXT_MARGIN_X + mPortraitTexture.GetBounds().Width),
                    PORTRAIT_MARGIN_Y));
			}
			else
			{ // portrait left, text right
				textPos = new Vector2(TEXT_MARGIN_X + mPortraitTexture.GetBounds().Width
                    + TEXT_MARGIN_X, TEXT_MARGIN_Y);
				mPortraitTexture.SetPosition(new Vector2(TEXT_MARGIN_X, PORTRAIT_MARGIN_Y));
			}
			mPortraitTexture.SetFlip(flip);

			// Three margins cover the left edge, the gap beside the portrait and the right edge,
			// so with the numbers above the wrap width is 400 - (24 + 64) = 312 in both layouts.
			wrapWidth = (int)(bounds.Width - (TEXT_MARGIN_X * 3
                + mPortraitTexture.GetBounds().Width));

			mTextBlock.SetPosition(textPos);
			mTextBlock.SetWrapWidth(wrapWidth);

			mPages = pages;

			RectangleF oldBounds = GetBounds();
			if (bounds != oldBounds)
			{
				SetBounds(bounds);
			}

			if (!showWindow)
			{
				mWindowFrame.OpenImmediate();
			}

			// Show the first page
			LoadNextPage();
		}

		/// <summary>
		/// Copies the page at mPageIndex into the text block, including its duration, prompt
		/// cursor, alignment, teletype speed and blip rate, and then increments mPageIndex. Once
		/// every page is used up it blanks the text and turns off the prompt cursor instead,
		/// leaving mPageDurationTicks unchanged.
		/// </summary>
		internal void LoadNextPage()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading next page.");
			if ((mPages.Count > 0) && (mPageIndex < mPages.Count))
			{
				mPageDurationTicks = mPages[mPageIndex].mDuration;
				mTextBlock.SetUsePromptCursor(mUsePromptCursor);
				mTextBlock.SetText(mPages[mPageIndex].mText);
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Displaying page " + mPageIndex + ": " + mPages[mPageIndex].mText);
				mTextBlock.SetAlignment(mPages[mPageIndex].mAlign);
				// Fonts taller than 8 px get 1.5 line spacing and all others get 2.0.
				if (mTextBlock.GetFont().GetLineHeight() > 8)
				{
					mTextBlock.SetSpacing(1.5f);
				}
				else
				{
					mTextBlock.SetSpacing(2.0f);
				}
				mTextBlock.SetFramesPerCharacter(mPages[mPageIndex].mFramesPerCharacter);
				mTextBlock.SetCharsPerSoundBlip(mPages[mPageIndex].mCharsPerSoundBlip);
				mPageIndex++;
			}
			else
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "No text.  mPages.Count: " + mPages.Count + ", mPageIndex: " + mPageIndex);
				mTextBlock.SetUsePromptCursor(false);
				mTextBlock.SetText("");
			}
		}

		/// <summary>
		/// Returns true whenever the press was used: an unfinished teletype is completed at once,
		/// and otherwise the next page is loaded and its teletype started. False means the last
		/// page is already fully shown and nothing is left.
		/// </summary>
		public bool Advance()
		{
			if (!TeletypeFinished())
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Advancing past teletype.");
				SkipTeletype();
				return true;
			}
			else if (mPageIndex < mPages.Count)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Advancing to next page.");
				LoadNextPage();
				StartTeletype();
				return true;
			}
			else
			{
				return false;
			}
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
			// A page whose duration is 0 or less never advances on its own. When the countdown
			// drops below zero, the next page loads with its own duration; after the last page
			// LoadNextPage leaves the value negative, so the timer stops.
			if (mPageDurationTicks > 0)
			{
				mPageDurationTicks -= elapsedFrames;

				if (mPageDurationTicks < 0)
				{
					THDebug.PrintVerbose(THLogPriority.DEBUG, "Page duration over.  Loading next page.");
					LoadNextPage();
					StartTeletype();
				}
			}
			base.Update(elapsedFrames);
		}



	}
}
