/*
 * Shows collected lore items as an 8 by 4 grid of icons with a moving cursor, a centred
 * description line and a pop-up item message. The constructor builds the inner frame and
 * description text and copies the lore list from the current save. Initialize must run next: it
 * pauses gameplay, creates the cursor and 32 stops and shows the first item's description.
 * GetInput then drives navigation and opening the message. Update and Draw pass through to that
 * message until it reports finished.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THNotesWindow : THWindow
	{
		private const int NOTES_ROWS = 4;

		private const int NOTES_COLS = 8;

		private const int ICON_WIDTH = 16;

		private const int ICON_SPACING = 8;

		private const int FRAME_BORDER = 8;

		private const int DESCRIPTION_Y = 32;

		private const int NOTES_FRAME_X = 92;

		private const int NOTES_FRAME_Y = 96;

		private const int NOTES_FRAME_WIDTH = 200;

		private const int NOTES_FRAME_HEIGHT = 104;

		private const int ICON_ORIGIN_X = 8;

		private const int ICON_ORIGIN_Y = 15;

		/// <summary>
		/// Offset added to every computed grid position, so each icon is shifted by (8, 15).
		/// </summary>
		private Vector2 ICON_ORIGIN = new Vector2(ICON_ORIGIN_X, ICON_ORIGIN_Y);

		private THCursorGroup mCursorGroup;

		private Point mCursorPos = Point.Zero;

		private THWindowFrame mNotesFrame;

		private THTextBlock mDescriptiveText;

		private THUISprite mCursor;

		/// <summary>
		/// The order of this copy decides each item's slot: lore entry i sits at grid index i.
		/// </summary>
		private List<THItemData> mLore;

		private THItemAquiredMessage mItemMessage;

		/// <summary>
		/// Null whenever the cursor rests on an empty slot, and GetInput opens no item message
		/// then.
		/// </summary>
		private string mHighlightedItem;

		public THNotesWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
			: base(content, frameSet, bounds, startOpen)
		{
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2f);
			mCursorGroup = new THCursorGroup(this);
			mNotesFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Rectangle(NOTES_FRAME_X, NOTES_FRAME_Y, NOTES_FRAME_WIDTH, NOTES_FRAME_HEIGHT));
			AddComponent(mNotesFrame);
			// The text starts at x = FRAME_BORDER and is 16 narrower than the window, leaving an
			// 8-pixel margin on each side.
			mDescriptiveText = new THTextBlock(THGame.mGame.GetMediumFont(), "", new Vector2(FRAME_BORDER, DESCRIPTION_Y), (int)bounds.Width - 16);
			mDescriptiveText.SetAlignment(THTextAlignment.Center);
			mDescriptiveText.SetSpacing(1f);
			AddComponent(mDescriptiveText);
			if (THGame.mGame.GetCurrentSave() != null)
			{
				mLore = new List<THItemData>(THGame.mGame.GetCurrentSave().GetLore());
			}
		}

		internal void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);
			mCursorGroup.Initialize("WeaponSelectCursor");
			mCursor = mCursorGroup.GetCursor();
			// Places the title one line height plus 4 pixels above the notes frame.
			THTextBlock titleText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("NOTES_TITLE"), new Vector2(NOTES_FRAME_X, NOTES_FRAME_Y - THGame.mGame.GetMediumFont().GetLineHeight() - 4), NOTES_FRAME_WIDTH);
			titleText.SetAlignment(THTextAlignment.Center);
			AddComponent(titleText);
			if (mLore != null && mLore.Count > 0)
			{
				mHighlightedItem = mLore[0].mItemRecord.mName;
			}
			THSprite iconSprite = null;
			// Lays out 32 stops (NOTES_ROWS times NOTES_COLS) in row-major order at a 24-pixel
			// pitch, which equals ICON_WIDTH plus ICON_SPACING. For example, i = 10 gives row 1,
			// column 2 and position (148, 128) plus ICON_ORIGIN, which is (156, 143).
			for (int i = 0; i < 32; i++)
			{
				int row = i / NOTES_COLS;
				int column = i % NOTES_COLS;
				Vector2 position = new Vector2(100 + column * 24, 104 + row * 24);
				position += ICON_ORIGIN;
				iconSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				THUISprite stop;
				if (i < mLore.Count)
				{
					iconSprite.PlayAnimation(mLore[i].mIconAnimation);
					stop = new THUISprite(iconSprite, position);
					mCursorGroup.AddStop(stop);
				}
				else
				{
					// Empty slots still get a hidden stop so that stop indices stay equal to grid
					// indices and the cursor can land there.
					iconSprite.PlayAnimation("DataDisruptorIcon");
					iconSprite.SetVisible(false);
					stop = new THUISprite(iconSprite, position);
					mCursorGroup.AddStop(stop);
				}
			}
			// Matches the cursor stop to mCursorPos (0, 0) so the first index comparison in
			// GetInput agrees.
			mCursorGroup.SetCursorAtStop(0);
			mCursorPos.X = 0;
			mCursorPos.Y = 0;
			THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
			SetDescriptiveText(itemData);
		}

		/// <summary>
		/// Picks the font from the item's language. Primordial Code always uses its glyph font.
		/// Primordial Script and Vykhya use the medium font when the save's translate flag is set;
		/// otherwise they use their glyph font, and under a Unicode language they read the English
		/// notes text. The tag is the item name upper-cased plus "_NAME", so "Key" looks up
		/// "KEY_NAME". A null item leaves the medium font and empty text.
		/// </summary>
		internal void SetDescriptiveText(THItemData itemData)
		{
			THText textSource = THGame.mGame.GetText();
			THFont font = THGame.mGame.GetMediumFont();
			string description = "";
			if (itemData != null)
			{
				switch (itemData.mItemLanguage)
				{
				case THItemLanguage.PrimordialCode:
					font = THGame.mGame.GetPrimordialCodeFont8x8();
					break;
				case THItemLanguage.PrimordialScript:
					if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
					{
						font = THGame.mGame.GetMediumFont();
					}
					else
					{
						font = THGame.mGame.GetPrimordialScriptFont8x8();
						if (THGame.mGame.LanguageIsUnicode())
						{
							textSource = THGame.mGame.GetEnglishNotesText();
						}
					}
					break;
				case THItemLanguage.Vykhya:
					if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
					{
						font = THGame.mGame.GetMediumFont();
					}
					else
					{
						font = THGame.mGame.GetVykhyaFont8x8();
						if (THGame.mGame.LanguageIsUnicode())
						{
							textSource = THGame.mGame.GetEnglishNotesText();
						}
					}
					break;
				default:
					font = THGame.mGame.GetMediumFont();
					break;
				}
				string tag = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				description = textSource.GetText(tag);
			}
			mDescriptiveText.SetFont(font);
			mDescriptiveText.SetText(description);
		}

		/// <summary>
		/// Row-major index, so (3, 2) maps to 2 * 8 + 3 = 19.
		/// </summary>
		private int CursorPosToIndex(Point cursorPos)
		{
			return cursorPos.Y * NOTES_COLS + cursorPos.X;
		}

		public bool GetInput(float elapsedFrames)
		{
			// While a message is open, Jump, Fire or Drone only advance it, and the window never
			// reports closing.
			if (mItemMessage != null)
			{
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) || THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
				{
					mItemMessage.Advance();
				}
				return false;
			}
			// Cancel or Map is the only path that returns true.
			if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
			{
				return true;
			}
			// Only one direction is handled per call, and each axis wraps: Right from 7 goes to 0,
			// and Up from 0 goes to 3.
			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
			{
				mCursorPos.X++;
				mCursorPos.X %= NOTES_COLS;
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
			{
				mCursorPos.X--;
				if (mCursorPos.X < 0)
				{
					mCursorPos.X = 7;
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
			{
				mCursorPos.Y++;
				if (mCursorPos.Y >= NOTES_ROWS)
				{
					mCursorPos.Y = 0;
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
			{
				mCursorPos.Y--;
				if (mCursorPos.Y < 0)
				{
					mCursorPos.Y = 3;
				}
			}
			int index = CursorPosToIndex(mCursorPos);
			// The stop and description are refreshed only when the index actually changes.
			if (index != mCursorGroup.GetCurrentIndex())
			{
				mCursorGroup.SetCursorAtStop(index);
				if (index < mLore.Count)
				{
					mHighlightedItem = mLore[index].mItemRecord.mName;
					SetDescriptiveText(mLore[index]);
				}
				else
				{
					mHighlightedItem = null;
					mDescriptiveText.SetText("");
				}
			}
			mCursorGroup.Update(elapsedFrames);
			// Only Jump or Drone open the message for the highlighted item. Fire is not checked
			// here.
			if (mHighlightedItem != null && (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Drone)))
			{
				THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
				mItemMessage = new THItemAquiredMessage(itemData, THGame.mGame.mContent);
				mItemMessage.Initialize();
				mItemMessage.Open();
			}
			return false;
		}

		public override void Update(float elapsedFrames)
		{
			mCursorGroup.Update(elapsedFrames);
			if (mItemMessage != null)
			{
				mItemMessage.Update(elapsedFrames);
				if (mItemMessage.IsFinished())
				{
					// Dropping the finished message returns GetInput to grid navigation.
					mItemMessage = null;
				}
			}
			base.Update(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (mVisible)
			{
				base.Draw(spriteBatch);
				if (mItemMessage != null)
				{
					// Drawn after the base so the message appears on top of the window.
					mItemMessage.Draw(spriteBatch);
				}
			}
		}
	}
}
