/*
 * Builds the pop-up shown when an item is acquired: a title, an animated item sprite, a
 * description and rows showing which input uses or selects the item. The constructor picks
 * localization keys from the item's type and name, creates the input prompts as gamepad icon
 * textures or tinted keyboard key text, works out the fragment counter suffix and starts the
 * sprite animation. Initialize resolves those keys with a font and text table chosen by the item's
 * language, then stacks every component downward while adding up a running y offset, which becomes
 * the window height. Advance keeps the lore page counter, which Initialize creates, up to date.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WelveRex;

namespace WelveRex
{
	internal class THItemAquiredMessage : THMessageBox
	{
		/// <summary>
		/// Title block, uppercased, tinted cyan and centered horizontally in Initialize.
		/// </summary>
		private THTextBlock mNameBlock;

		/// <summary>
		/// Created only for LORE items; shows the one-based current page over the page count at the
		/// top right and is refreshed in Advance.
		/// </summary>
		private THTextBlock mPageCount;

		private THTextBlock mSelectLabel;

		/// <summary>
		/// Localization keys built by the constructor and resolved in Initialize through the chosen
		/// text table.
		/// </summary>
		private string mNameKey;

		private string mDescriptionKey;

		/// <summary>
		/// Suffix appended to the resolved name, such as " (2/4)"; stays empty except for fragment
		/// items.
		/// </summary>
		private string mItemCount;

		private THItemData mItemData;

		private THSprite mItemSprite;

		public static int ITEM_MESSAGE_Y = 48;

		public static int ITEM_MARGIN_TOP = 16;

		/// <summary>
		/// Upper limit for the description block's height, reduced in Initialize by however much
		/// taller than one line the title wraps.
		/// </summary>
		private const int MAX_DESCRIPTION_HEIGHT = 128;

		/// <summary>
		/// Use prompts; mUseButtonQuad2 is the second prompt for DroneGun, DataDisruptor and the
		/// three double-tap items. Initialize lays out no use row when mUseButtonQuad1 is null.
		/// </summary>
		private THUIComponent mUseButtonQuad1;

		private THUIComponent mUseButtonQuad2;

		/// <summary>
		/// Select prompts: with a gamepad all four are set to the four weapon-select directions;
		/// with a keyboard only mSelectButtonQuad1 is set, showing the quick-select digit.
		/// </summary>
		private THUIComponent mSelectButtonQuad1;

		private THUIComponent mSelectButtonQuad2;

		private THUIComponent mSelectButtonQuad3;

		private THUIComponent mSelectButtonQuad4;

		/// <summary>
		/// quickSelect of -1 means there is no quick-select slot.
		/// </summary>
		public THItemAquiredMessage(THItemData itemData, ContentManager content, int quickSelect = -1) : base(null, content)
		{
			mItemData = itemData;
			if (quickSelect != -1)
			{
				// Converts the zero-based slot to the digit shown on the prompt: slot 0 shows "1",
				// slot 8 shows "9", slot 9 gives (9 + 1) % 10 = 0 and shows "0".
				quickSelect = (quickSelect + 1) % 10;
			}
			// These start empty so that only the fragment cases produce a counter suffix.
			mItemCount = "";
			mNameKey = "";
			mDescriptionKey = "";
			// Keys are normally the uppercased item name plus "_NAME" or "_DESCRIPTION"; node
			// types use the enum name instead, and LORE uses "_TEXT" for its body.
			switch (mItemData.mItemRecord.mType)
			{
			case THItemType.WEAPON:
				mNameKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptionKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
				// Each prompt follows one pattern: with a gamepad it is a textured quad loaded
				// from the action's button icon, otherwise a 64-wide text block with the key name
				// tinted in the key color.
				if (THInput.GamePadConnected())
				{
					mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Fire));
				}
				else
				{
					mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Fire), Vector2.Zero, 64);
					(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
				}
				// DataDisruptor gets no select prompt; its second use prompt is the lock-position
				// input instead.
				if (itemData.mItemRecord.mName != "DataDisruptor")
				{
					if (THInput.GamePadConnected())
					{
						mSelectButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectUp));
						mSelectButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectDown));
						mSelectButtonQuad3 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectLeft));
						mSelectButtonQuad4 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectRight));
					}
					else if (quickSelect != -1)
					{
						mSelectButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), quickSelect.ToString(), Vector2.Zero, 64);
						(mSelectButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (THInput.GamePadConnected())
				{
					mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.LockPosition));
				}
				else
				{
					mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.LockPosition), Vector2.Zero, 64);
					(mUseButtonQuad2 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
				}
				break;
			case THItemType.TOOL:
			{
				string itemName = itemData.mItemRecord.mName;
				mNameKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptionKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
				// Each named tool maps to its own input action; a tool not listed here gets no use
				// prompt.
				if (itemName == "Drill")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drill));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drill), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (itemName == "AddressDisruptor1" || itemName == "AddressDisruptor2")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.AddressDisruptor));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.AddressDisruptor), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (itemName == "Grapple")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Grapple));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Grapple), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (itemName == "DroneGun")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
						// DroneGun's second prompt is the Grapple input, later laid out under the
						// return-to-trace label.
						mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Grapple));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drone), Vector2.Zero, 64);
						mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Grapple), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
						(mUseButtonQuad2 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (itemName == "GlitchBomb")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.GlitchBomb));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.GlitchBomb), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}

				break;
			}
			// Node types are keyed by their enum name, so every item of one of these types shows
			// the same name and description.
			case THItemType.HEALTH_NODE:
			case THItemType.POWER_NODE:
			case THItemType.RANGE_NODE:
			case THItemType.SIZE_NODE:
				mNameKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
				mDescriptionKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
				break;
			case THItemType.HEALTH_NODE_FRAGMENT:
			{
				mNameKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
				mDescriptionKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
				// Adds one to the save's fragment count and wraps it by the fragments per node,
				// showing a result of 0 as a full set. With 4 per node: 3 saved gives 4 % 4 = 0,
				// shown as " (4/4)"; 5 saved gives 6 % 4 = 2, shown as " (2/4)".
				int numHealthNodeFragments = THGame.mGame.GetCurrentSave().GetNumHealthNodeFragments();
				numHealthNodeFragments++;
				numHealthNodeFragments %= THSaveData.GetFragmentsPerHealthNode();
				if (numHealthNodeFragments == 0)
				{
					numHealthNodeFragments = THSaveData.GetFragmentsPerHealthNode();
				}
				mItemCount = " (" + numHealthNodeFragments + "/" + THSaveData.GetFragmentsPerHealthNode() + ")";
				break;
			}
			case THItemType.POWER_NODE_FRAGMENT:
			{
				mNameKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
				mDescriptionKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
				// Same counter arithmetic as the health fragments, using the power node count and
				// fragments per power node.
				int numPowerNodeFragments = THGame.mGame.GetCurrentSave().GetNumPowerNodeFragments();
				numPowerNodeFragments++;
				numPowerNodeFragments %= THSaveData.GetFragmentsPerPowerNode();
				if (numPowerNodeFragments == 0)
				{
					numPowerNodeFragments = THSaveData.GetFragmentsPerPowerNode();
				}
				mItemCount = " (" + numPowerNodeFragments + "/" + THSaveData.GetFragmentsPerPowerNode() + ")";
				break;
			}
			case THItemType.LORE:
				mNameKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptionKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_TEXT";
				break;
			case THItemType.PERMANENT_UPGRADE:
				mNameKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptionKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
				// These three items show a double-tap prompt: both quads come from the Right
				// action, and Initialize places them side by side.
				if (itemData.mItemRecord.mName == "GlitchTeleport" || itemData.mItemRecord.mName == "RedCoat" || itemData.mItemRecord.mName == "BlackCoat")
				{
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
						mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right), Vector2.Zero, 64);
						mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
						(mUseButtonQuad2 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				else if (itemData.mItemRecord.mName == "DroneTeleport")
				{
					// DroneTeleport's prompt is the Drone input.
					if (THInput.GamePadConnected())
					{
						mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
					}
					else
					{
						mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drone), Vector2.Zero, 64);
						(mUseButtonQuad1 as THTextBlock).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
					}
				}
				break;
			default:
				mNameKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptionKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
				break;
			}
			// The sprite starts from the item factory's default sprite data and texture and is
			// locked to the beat. The pickup animation is played when it is non-empty, otherwise
			// the icon animation.
			mItemSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
			mItemSprite.SetLockToBeat(true);
			if (!string.IsNullOrEmpty(itemData.mPickupAnimation))
			{
				mItemSprite.PlayAnimation(itemData.mPickupAnimation, true);
			}
			else
			{
				mItemSprite.PlayAnimation(itemData.mIconAnimation, true);
			}
		}

		public override void Initialize()
		{
			// Starts from the default message box bounds; only Height is replaced at the end.
			Rectangle finalBounds = (Rectangle)THMessageBox.DEFAULT_BOUNDS;
			THFont thfont = null;
			THText thtext = THGame.mGame.GetText();
			// Untranslated Primordial Script and Vykhya use their 8x8 glyph fonts, and when the
			// game language is Unicode their text comes from the English notes table. Translated
			// text and all other languages use the medium font and the normal text table.
			switch (mItemData.mItemLanguage)
			{
			case THItemLanguage.PrimordialCode:
				thfont = THGame.mGame.GetPrimordialCodeFont8x8();
				break;
			case THItemLanguage.PrimordialScript:
				if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
				{
					thfont = THGame.mGame.GetMediumFont();
				}
				else
				{
					thfont = THGame.mGame.GetPrimordialScriptFont8x8();
					if (THGame.mGame.LanguageIsUnicode())
					{
						thtext = THGame.mGame.GetEnglishNotesText();
					}
				}
				break;
			case THItemLanguage.Vykhya:
				if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
				{
					thfont = THGame.mGame.GetMediumFont();
				}
				else
				{
					thfont = THGame.mGame.GetVykhyaFont8x8();
					if (THGame.mGame.LanguageIsUnicode())
					{
						thtext = THGame.mGame.GetEnglishNotesText();
					}
				}
				break;
			default:
				thfont = THGame.mGame.GetMediumFont();
				break;
			}
			// Every text block wraps inside the window width minus the left and right margins.
			int wrapWidth = finalBounds.Width - (THMessageBox.MARGIN_LEFT + THMessageBox.MARGIN_RIGHT);
			int yOffset = 0;
			yOffset += THItemAquiredMessage.ITEM_MARGIN_TOP;
			string name = thtext.GetText(mNameKey) + mItemCount;
			string description = thtext.GetText(mDescriptionKey);
			// The name is centered: with a 320-wide window and a 100-wide name, nameX = (320 -
			// 100) / 2 = 110.
			mNameBlock = new THTextBlock(thfont, name.ToUpper(), Vector2.Zero, wrapWidth);
			mNameBlock.SetColor(Color.Cyan);
			int nameWidth = (int)mNameBlock.GetBounds().Width;
			int nameX = (finalBounds.Width - nameWidth) / 2;
			Vector2 namePosition = new Vector2((float)nameX, (float)yOffset);
			mNameBlock.SetPosition(namePosition);
			AddComponent(mNameBlock);
			yOffset += (int)mNameBlock.GetBounds().Height;
			// Height of the name beyond one line, greater than 0 only when the name wraps. With a
			// 16-pixel line and a 32-pixel name it is 16, so the description cap drops from 128 to
			// 112.
			float extraNameHeight = mNameBlock.GetBounds().Height - (float)thfont.GetLineHeight();
			yOffset += THMessageBox.SPACING_Y;
			// The offset moves past the sprite's full visual height before it is positioned, so
			// the sprite is placed, horizontally centered, at the bottom edge of the space
			// reserved for it.
			yOffset += (int)mItemSprite.GetVisualBounds().Height;
			Vector2 spritePosition = new Vector2((float)(finalBounds.Width / 2), (float)yOffset);
			THUISprite thuisprite = new THUISprite(mItemSprite, spritePosition);
			AddComponent(thuisprite);
			yOffset += THMessageBox.SPACING_Y;
			mTextBlock = new THTextBlock(thfont, description, Vector2.Zero, wrapWidth, true);
			if (mItemData.mItemRecord.mType == THItemType.LORE)
			{
				// Only lore text uses the prompt cursor, and only lore gets the page counter
				// below.
				mTextBlock.SetUsePromptCursor(true);
			}
			mTextBlock.SetSpacing(1.5f);
			if (extraNameHeight > 0f)
			{
				mTextBlock.SetMaxHeight(WelveRex.THItemAquiredMessage.MAX_DESCRIPTION_HEIGHT - (int)extraNameHeight);
			}
			else
			{
				mTextBlock.SetMaxHeight(WelveRex.THItemAquiredMessage.MAX_DESCRIPTION_HEIGHT);
			}
			Vector2 descriptionPosition = new Vector2((float)THMessageBox.MARGIN_LEFT, (float)yOffset);
			// The description's x is snapped with a step of 8 using THUtil.SnapValue.
			descriptionPosition.X = (float)THUtil.SnapValue((int)descriptionPosition.X, 8);
			mTextBlock.SetPosition(descriptionPosition);
			AddComponent(mTextBlock);
			// Advances by the description's actual height, which the max height set above limits.
			yOffset += (int)mTextBlock.GetBounds().Height;
			yOffset += THMessageBox.SPACING_Y;
			if (mItemData.mItemRecord.mType == THItemType.LORE)
			{
				// Page is zero-based, so page 0 of 3 is shown as "1/3". The counter sits 8 pixels
				// in from the right edge at the same y as the name.
				string pageText = (mTextBlock.GetPage() + 1) + "/" + mTextBlock.GetPageCount();
				mPageCount = new THTextBlock(THGame.mGame.GetMediumFont(), pageText, Vector2.Zero, wrapWidth);
				mPageCount.SetColor(Color.LightGray);
				int pageCountWidth = (int)mPageCount.GetBounds().Width;
				Vector2 pageCountPosition = new Vector2((float)(finalBounds.Width - pageCountWidth - 8), namePosition.Y);
				mPageCount.SetPosition(pageCountPosition);
				AddComponent(mPageCount);
			}
			// Skipped for DataDisruptor, and on a keyboard when no quick-select slot was given.
			if (mSelectButtonQuad1 != null)
			{
				yOffset = LayoutSelectInstruction(yOffset, finalBounds);
			}
			if (mUseButtonQuad1 != null)
			{
				// Double-tap items get one row with both quads; DroneGun and DataDisruptor add a
				// second row that uses mUseButtonQuad2.
				if (mItemData.mItemRecord.mName == "GlitchTeleport" || mItemData.mItemRecord.mName == "RedCoat" || mItemData.mItemRecord.mName == "BlackCoat")
				{
					yOffset = LayoutDoubleTapInstruction(WelveRex.THGame.mGame.GetText().GetText("USE_LABEL"), mUseButtonQuad1, mUseButtonQuad2, yOffset, finalBounds);
				}
				else
				{
					yOffset = LayoutUseInstruction(WelveRex.THGame.mGame.GetText().GetText("USE_LABEL"), mUseButtonQuad1, yOffset, finalBounds);
					if (mItemData.mItemRecord.mName == "DroneGun")
					{
						yOffset = LayoutUseInstruction(WelveRex.THGame.mGame.GetText().GetText("RETURN_TO_TRACE_LABEL"), mUseButtonQuad2, yOffset, finalBounds);
					}
					else if (mItemData.mItemRecord.mName == "DataDisruptor")
					{
						yOffset = LayoutUseInstruction(WelveRex.THGame.mGame.GetText().GetText("LOCK_POSITION_LABEL"), mUseButtonQuad2, yOffset, finalBounds);
					}
				}
			}
			// The window height is the total accumulated offset plus the bottom margin, applied to
			// both the frame and mBounds.
			yOffset += THMessageBox.MARGIN_BOTTOM;
			finalBounds.Height = yOffset;
			mWindowFrame.SetFinalBounds((RectangleF)finalBounds);
			mBounds = (RectangleF)finalBounds;
		}

		/// <summary>
		/// For LORE items, rebuilds the page counter text on every advance so it follows the
		/// description's current page; mPageCount exists only for LORE items.
		/// </summary>
		public override void Advance()
		{
			base.Advance();
			if (mItemData.mItemRecord.mType == THItemType.LORE)
			{
				string pageText = (mTextBlock.GetPage() + 1) + "/" + mTextBlock.GetPageCount();
				mPageCount.SetText(pageText);
			}
		}

		/// <summary>
		/// Lays out the "select" label and the select prompts in one centered row, starting two
		/// vertical spacings below yOffset, and returns the offset at the bottom of that row.
		/// </summary>
		private int LayoutSelectInstruction(int yOffset, Rectangle finalBounds)
		{
			yOffset += THMessageBox.SPACING_Y * 2;
			string label = WelveRex.THGame.mGame.GetText().GetText("SELECT_LABEL");
			mSelectLabel = new THTextBlock(THGame.mGame.GetMediumFont(), label, Vector2.Zero, int.MaxValue);
			Vector2 position = new Vector2((float)(finalBounds.Width / 2), (float)yOffset);
			// The row is as tall as the first select prompt. The label's y is the row bottom minus
			// one medium font line, which lines the label up with the row's bottom, while the
			// prompts are placed at the row top.
			yOffset += (int)mSelectButtonQuad1.GetBounds().Height;
			int y = yOffset - THGame.mGame.GetMediumFont().GetLineHeight();
			// The row width is the label, one horizontal spacing and every prompt that exists; x
			// centers that width and is snapped with a step of 8.
			int rowWidth = (int)mSelectLabel.GetBounds().Width + THMessageBox.SPACING_X + (int)mSelectButtonQuad1.GetBounds().Width;
			if (mSelectButtonQuad2 != null)
			{
				rowWidth += (int)mSelectButtonQuad2.GetBounds().Width;
			}
			if (mSelectButtonQuad3 != null)
			{
				rowWidth += (int)mSelectButtonQuad3.GetBounds().Width;
			}
			if (mSelectButtonQuad4 != null)
			{
				rowWidth += (int)mSelectButtonQuad4.GetBounds().Width;
			}
			int x = (finalBounds.Width - rowWidth) / 2;
			x = THUtil.SnapValue(x, 8);
			mSelectLabel.SetPosition(new Vector2((float)x, (float)y));
			AddComponent(mSelectLabel);
			// Each prompt starts after the previous component's width plus SPACING_X, moving left
			// to right in order.
			if (mSelectButtonQuad1 != null)
			{
				x += (int)mSelectLabel.GetBounds().Width;
				x += THMessageBox.SPACING_X;
				position.X = (float)x;
				mSelectButtonQuad1.SetPosition(position);
				AddComponent(mSelectButtonQuad1);
			}
			if (mSelectButtonQuad2 != null)
			{
				x += (int)mSelectButtonQuad1.GetBounds().Width;
				x += THMessageBox.SPACING_X;
				position.X = (float)x;
				mSelectButtonQuad2.SetPosition(position);
				AddComponent(mSelectButtonQuad2);
			}
			if (mSelectButtonQuad3 != null)
			{
				x += (int)mSelectButtonQuad2.GetBounds().Width;
				x += THMessageBox.SPACING_X;
				position.X = (float)x;
				mSelectButtonQuad3.SetPosition(position);
				AddComponent(mSelectButtonQuad3);
			}
			if (mSelectButtonQuad4 != null)
			{
				x += (int)mSelectButtonQuad3.GetBounds().Width;
				x += THMessageBox.SPACING_X;
				position.X = (float)x;
				mSelectButtonQuad4.SetPosition(position);
				AddComponent(mSelectButtonQuad4);
			}
			return yOffset;
		}

		/// <summary>
		/// Lays out one label and one prompt as a centered row below yOffset and returns the offset
		/// at the bottom of that row. With a 320-wide window, an 80-wide label, a spacing of 8 and
		/// a 16-wide prompt, rowWidth is 104 and x is (320 - 104) / 2 = 108 before snapping.
		/// </summary>
		private int LayoutUseInstruction(string useText, THUIComponent buttonQuad, int yOffset, Rectangle finalBounds)
		{
			yOffset += THMessageBox.SPACING_Y;
			THTextBlock thtextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), useText, Vector2.Zero, int.MaxValue);
			Vector2 position = new Vector2((float)(finalBounds.Width / 2), (float)yOffset);
			yOffset += (int)buttonQuad.GetBounds().Height;
			int y = yOffset - THGame.mGame.GetMediumFont().GetLineHeight();
			int rowWidth = (int)thtextBlock.GetBounds().Width + THMessageBox.SPACING_X + (int)buttonQuad.GetBounds().Width;
			int x = (finalBounds.Width - rowWidth) / 2;
			x = THUtil.SnapValue(x, 8);
			thtextBlock.SetPosition(new Vector2((float)x, (float)y));
			AddComponent(thtextBlock);
			x += (int)thtextBlock.GetBounds().Width;
			x += THMessageBox.SPACING_X;
			position.X = (float)x;
			buttonQuad.SetPosition(position);
			AddComponent(buttonQuad);
			return yOffset;
		}

		/// <summary>
		/// Works like LayoutUseInstruction, but the second prompt follows the first directly, with
		/// no spacing, to show the input pressed twice.
		/// </summary>
		private int LayoutDoubleTapInstruction(string useText, THUIComponent buttonQuad1, THUIComponent buttonQuad2, int yOffset, Rectangle finalBounds)
		{
			yOffset += THMessageBox.SPACING_Y;
			THTextBlock thtextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), useText, Vector2.Zero, int.MaxValue);
			Vector2 position = new Vector2((float)(finalBounds.Width / 2), (float)yOffset);
			yOffset += (int)buttonQuad1.GetBounds().Height;
			int y = yOffset - THGame.mGame.GetMediumFont().GetLineHeight();
			int rowWidth = (int)thtextBlock.GetBounds().Width + THMessageBox.SPACING_X + (int)buttonQuad1.GetBounds().Width;
			int x = (finalBounds.Width - rowWidth) / 2;
			x = THUtil.SnapValue(x, 8);
			thtextBlock.SetPosition(new Vector2((float)x, (float)y));
			AddComponent(thtextBlock);
			x += (int)thtextBlock.GetBounds().Width;
			x += THMessageBox.SPACING_X;
			position.X = (float)x;
			buttonQuad1.SetPosition(position);
			position.X += buttonQuad1.GetBounds().Width;
			buttonQuad2.SetPosition(position);
			AddComponent(buttonQuad1);
			AddComponent(buttonQuad2);
			return yOffset;
		}
	}
}
