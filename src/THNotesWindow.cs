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

		private Vector2 ICON_ORIGIN = new Vector2(8f, 15f);

		private THCursorGroup mCursorGroup;

		private Point mCursorPos = Point.Zero;

		private THWindowFrame mNotesFrame;

		private THTextBlock mDescriptiveText;

		private THUISprite mCursor;

		private List<THItemData> mLore;

		private THItemAquiredMessage mItemMessage;

		private string mHighlightedItem;

		public THNotesWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
			: base(content, frameSet, bounds, startOpen)
		{
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2f);
			mCursorGroup = new THCursorGroup(this);
			mNotesFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Rectangle(92, 96, 200, 104));
			AddComponent(mNotesFrame);
			// The 8 px x offset and the width minus 16 leave equal side margins.
			mDescriptiveText = new THTextBlock(THGame.mGame.GetMediumFont(), "", new Vector2(8f, 32f), (int)bounds.Width - 16);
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
			// The title sits just above the notes frame: its top edge minus one line height and 4
			// px.
			THTextBlock tHTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("NOTES_TITLE"), new Vector2(92f, 96 - THGame.mGame.GetMediumFont().GetLineHeight() - 4), 200);
			tHTextBlock.SetAlignment(THTextAlignment.Center);
			AddComponent(tHTextBlock);
			if (mLore != null && mLore.Count > 0)
			{
				mHighlightedItem = mLore[0].mItemRecord.mName;
			}
			THSprite tHSprite = null;
			// All 32 grid slots get a stop, with empty ones hidden, so a stop's index always
			// equals the grid index from CursorPosToIndex.
			for (int i = 0; i < 32; i++)
			{
				int num = i / 8;
				int num2 = i % 8;
				// Slot pitch is 24 px (16 icon plus 8 spacing), starting at the frame corner (92,
				// 96) plus its 8 px border. For i = 10 (row 1, column 2) that gives (148, 128),
				// then (156, 143) once ICON_ORIGIN is added.
				Vector2 vector = new Vector2(100 + num2 * 24, 104 + num * 24);
				vector += ICON_ORIGIN;
				tHSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				THUISprite stop;
				// This needs mLore, which the constructor sets only when a save existed.
				if (i < mLore.Count)
				{
					tHSprite.PlayAnimation(mLore[i].mIconAnimation);
					stop = new THUISprite(tHSprite, vector);
					mCursorGroup.AddStop(stop);
				}
				else
				{
					tHSprite.PlayAnimation("DataDisruptorIcon");
					tHSprite.SetVisible(false);
					stop = new THUISprite(tHSprite, vector);
					mCursorGroup.AddStop(stop);
				}
			}
			mCursorGroup.SetCursorAtStop(0);
			mCursorPos.X = 0;
			mCursorPos.Y = 0;
			THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
			SetDescriptiveText(itemData);
		}

		internal void SetDescriptiveText(THItemData itemData)
		{
			THText tHText = THGame.mGame.GetText();
			THFont tHFont = THGame.mGame.GetMediumFont();
			string text = "";
			if (itemData != null)
			{
				switch (itemData.mItemLanguage)
				{
				case THItemLanguage.PrimordialCode:
					tHFont = THGame.mGame.GetPrimordialCodeFont8x8();
					break;
				case THItemLanguage.PrimordialScript:
					if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
					{
						tHFont = THGame.mGame.GetMediumFont();
					}
					else
					{
						tHFont = THGame.mGame.GetPrimordialScriptFont8x8();
						// With a Unicode UI language, the name comes from the English notes text,
						// since it is drawn in the script font.
						if (THGame.mGame.LanguageIsUnicode())
						{
							tHText = THGame.mGame.GetEnglishNotesText();
						}
					}
					break;
				case THItemLanguage.Vykhya:
					if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
					{
						tHFont = THGame.mGame.GetMediumFont();
					}
					else
					{
						tHFont = THGame.mGame.GetVykhyaFont8x8();
						if (THGame.mGame.LanguageIsUnicode())
						{
							tHText = THGame.mGame.GetEnglishNotesText();
						}
					}
					break;
				default:
					tHFont = THGame.mGame.GetMediumFont();
					break;
				}
				// For example, a record named "Foo" looks up "FOO_NAME".
				string tag = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				text = tHText.GetText(tag);
			}
			mDescriptiveText.SetFont(tHFont);
			mDescriptiveText.SetText(text);
		}

		private int CursorPosToIndex(Point cursorPos)
		{
			return cursorPos.Y * 8 + cursorPos.X;
		}

		public bool GetInput(float elapsedFrames)
		{
			// While a note is open, input only advances it and the window cannot be closed.
			if (mItemMessage != null)
			{
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) || THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) || THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
				{
					mItemMessage.Advance();
				}
				return false;
			}
			// Returns true only here: cancel or map with no note open.
			if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
			{
				return true;
			}
			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
			{
				mCursorPos.X++;
				mCursorPos.X %= 8;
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
				if (mCursorPos.Y >= 4)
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
			int num = CursorPosToIndex(mCursorPos);
			// The text and font are refreshed only when the cursor reaches a different slot.
			if (num != mCursorGroup.GetCurrentIndex())
			{
				mCursorGroup.SetCursorAtStop(num);
				if (num < mLore.Count)
				{
					mHighlightedItem = mLore[num].mItemRecord.mName;
					SetDescriptiveText(mLore[num]);
				}
				else
				{
					// A null highlight on empty slots keeps the open check below from firing.
					mHighlightedItem = null;
					mDescriptiveText.SetText("");
				}
			}
			mCursorGroup.Update(elapsedFrames);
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
					// Dropping the message hands input back to the grid.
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
					mItemMessage.Draw(spriteBatch);
				}
			}
		}
	}
}
