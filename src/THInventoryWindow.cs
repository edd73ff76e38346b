/*
 * Builds and runs the pause-screen inventory: a grid of collected weapons above a grid of
 * upgrades, the equipped weapon and tool, counts of collected nodes and fragments, and
 * quick-select number badges. The constructor copies the item lists from the current save and lays
 * out the fixed parts. Initialize pauses gameplay, builds the prompt row and registers 24 weapon
 * stops followed by 16 upgrade stops with the cursor group. GetInput turns a 2D cursor position
 * into a flat stop index, keeps mHighlightedItem in step with it, and writes equip and
 * quick-select choices to both the save and the player's trace. While an item popup is open it
 * takes all input, and Update drops it once it finishes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
	/// <summary>
	/// The cursor stops form one flat list. Indices 0 to 23 are the weapon grid, row by row, and 24
	/// to 39 are the upgrade grid. CursorPosToIndex, UpdateQuickSelect and GetInput all rely on
	/// Initialize adding stops in exactly that order.
	/// </summary>
	class THInventoryWindow : THWindow
	{
		/// <summary>
		/// Which grid the cursor is in; the field starts at WEAPONS, the enum's zero value.
		/// </summary>
		private enum THInventoryIconGroups
		{
			WEAPONS,
			TOOLS,
			UPGRADES
		};

		/// <summary>
		/// Grid sizes in icons: the weapon grid has 3 × 8 = 24 slots and the upgrade grid 2 × 8 =
		/// 16, and these products fix the stop indices used throughout.
		/// </summary>
		private const int WEAPON_ROWS                   = 3;
		private const int WEAPON_COLS                   = 8;
		private const int TOOL_ROWS                     = 1;
		private const int TOOL_COLS                     = 3;
		private const int UPGRADE_COLS                  = 8;
		private const int UPGRADE_ROWS                  = 2;
		/// <summary>
		/// Each icon cell is ICON_WIDTH plus ICON_SPACING, 24 pixels, in both directions;
		/// FRAME_BORDER pads the frames and the prompt row.
		/// </summary>
		private const int ICON_WIDTH                    = 16;
		private const int ICON_SPACING                  = 8;
		private const int FRAME_BORDER                  = 8;

		private const int WEAPONS_FRAME_X               = 24;
		private const int WEAPONS_FRAME_Y               = 48;
		/// <summary>
		/// 8 columns of 24 pixels plus the border gives 200, the same width used for the centered
		/// weapons title.
		/// </summary>
		private const int WEAPONS_FRAME_WIDTH           = WEAPON_COLS * ( ICON_WIDTH + ICON_SPACING ) + FRAME_BORDER;
		private const int WEAPONS_FRAME_HEIGHT          = 80;

		private const int TOOLS_FRAME_X                 = WEAPONS_FRAME_X;
		private const int TOOLS_FRAME_Y                 = 152;
		/// <summary>
		/// 3 × 24 + 8 = 80 wide and 1 × 24 + 8 = 32 tall.
		/// </summary>
		private const int TOOLS_FRAME_WIDTH             = TOOL_COLS * ( ICON_WIDTH + ICON_SPACING ) + FRAME_BORDER;
		private const int TOOLS_FRAME_HEIGHT            = ( TOOL_ROWS * ( ICON_WIDTH + ICON_SPACING ) ) + FRAME_BORDER;

		/// <summary>
		/// Added to a cell's top-left corner to get the point where its icon sprite is placed, so
		/// the first weapon cell at (32, 56) puts its icon at (40, 71).
		/// </summary>
		private Vector2 ICON_ORIGIN                     = new Vector2( 8, 15 );

		private const int UPGRADES_X                    = 32;
		private const int UPGRADES_Y                    = 160;
		/// <summary>
		/// 23 × 8 = 184 pixels, the width of the centered upgrades title.
		/// </summary>
		private const int UPGRADES_WIDTH                = 23 * 8;

		private const int EQUIPPED_WEAPON_X             = 328;
		private const int EQUIPPED_WEAPON_Y             = 56;
		private const int EQUIPPED_TOOL_X               = 352;
		private const int EQUIPPED_TOOL_Y               = 56;
		private const int POWERUPS_X                    = 256;
		private const int POWERUPS_Y                    = 160;
		private const int POWERUPS_WIDTH                = 80;

		/// <summary>
		/// Each powerup row sits 16 pixels below the last: health at y 176, power at 192, size and
		/// range at 208. Node icons are at x 264 and the second column is at x 312.
		/// </summary>
		private const int HEALTH_NODE_X                 = 264;
		private const int HEALTH_NODE_Y                 = POWERUPS_Y + 16;
		private const int HEALTH_FRAGMENT_X             = 312;
		private const int HEALTH_FRAGMENT_Y             = HEALTH_NODE_Y;
		private const int POWER_NODE_X                  = 264;
		private const int POWER_NODE_Y                  = HEALTH_NODE_Y + 16;
		private const int POWER_FRAGMENT_X              = 312;
		private const int POWER_FRAGMENT_Y              = POWER_NODE_Y;
		private const int SIZE_NODE_X                   = 264;
		private const int SIZE_NODE_Y                   = POWER_NODE_Y + 16;
		private const int RANGE_NODE_X                  = 312;
		private const int RANGE_NODE_Y                  = SIZE_NODE_Y;

		private const int AXIOM_DISRUPTOR_X             = 240;
		private const int AXIOM_DISRUPTOR_Y             = 48;

		private THCursorGroup mCursorGroup;
		private THWindowFrame mWeaponsFrame;

		private THUISprite mEquippedWeapon;
		private THUISprite mEquippedTool;
		private THTextBlock mDescriptiveText;

		private THUISprite mCursor;
		private THUITexturedQuad mAxiomDisruptorImage;
		/// <summary>
		/// Ten number badges, one per quick-select slot; badge y marks the weapon saved in slot y.
		/// </summary>
		private THUITexturedQuad[] mQuickSelect;

		private THTextBlock mEquipLabel;
		private THUIComponent mEquipButton;
		private THTextBlock mInstructionsLabel;
		private THUIComponent mInstructionsButton;

		private THInventoryIconGroups mIconGroup;
		/// <summary>
		/// Column and row inside the current group's grid, not a flat index; CursorPosToIndex
		/// converts it.
		/// </summary>
		private Point mCursorPos = Point.Zero;
		/// <summary>
		/// Copies of the save's lists. mUpgrades also gets the tools appended after the upgrades,
		/// so the upgrade grid shows both.
		/// </summary>
		private List<THItemData> mWeapons;
		private List<THItemData> mTools;
		private List<THItemData> mUpgrades;

		/// <summary>
		/// Non-null while an item details popup is open; GetInput then sends input only to it, and
		/// Update clears it once it finishes.
		/// </summary>
		private THItemAquiredMessage mItemMessage;

		/// <summary>
		/// Name of the item under the cursor, or null on an empty slot; the equip, details and
		/// quick-select actions all require it to be non-empty.
		/// </summary>
		private String mHighlightedItem;

		public THInventoryWindow(ContentManager content, String frameSet, RectangleF bounds, Boolean startOpen)
			: base(content, frameSet, bounds, startOpen)
		{
			// The inventory frame rolls out twice as fast as the base window's rate.
			mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2);

			mCursorGroup = new THCursorGroup(this);

			// Inner frame around the weapon grid, 200 by 80 pixels at (24, 48).
			mWeaponsFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner",
				(Rectangle)new RectangleF(WEAPONS_FRAME_X, WEAPONS_FRAME_Y,
					WEAPONS_FRAME_WIDTH, WEAPONS_FRAME_HEIGHT),
				true
			);
			AddComponent(mWeaponsFrame);

			// Shows the highlighted item's name, centered across the window width less one icon.
			mDescriptiveText = new THTextBlock(THGame.mGame.GetMediumFont(), "",
				new Vector2(ICON_ORIGIN.X, 16), (int)bounds.Width - ICON_WIDTH);
			mDescriptiveText.SetAlignment(THTextAlignment.Center);
			AddComponent(mDescriptiveText);

			if (THGame.mGame.GetCurrentSave().GetItemCount() > 0)
			{
				mAxiomDisruptorImage = new THUITexturedQuad(content, "Art/Textures/UI/Inventory/AxiomDisruptor_English");
				AddComponent(mAxiomDisruptorImage);
				mAxiomDisruptorImage.SetPosition(new Vector2(AXIOM_DISRUPTOR_X, AXIOM_DISRUPTOR_Y));
			}

			// The badges are created hidden here but added as components only at the end of
			// Initialize; UpdateQuickSelect decides which ones show.
			mQuickSelect = new THUITexturedQuad[10];
			
			for (int x = 0; x < mQuickSelect.Length; x++)
			{
				mQuickSelect[x] = new THUITexturedQuad(content, "Art/Textures/UI/Input/QuickSelect" + (x + 1));
				mQuickSelect[x].SetVisible(false);
			}

			if (THGame.mGame.GetCurrentSave() != null)
			{
				mWeapons = new List<THItemData>(THGame.mGame.GetCurrentSave().GetWeapons());
				mTools = new List<THItemData>(THGame.mGame.GetCurrentSave().GetTools());
				mUpgrades = new List<THItemData>(THGame.mGame.GetCurrentSave().GetUpgrades());
				// Tools follow the upgrades, so with 5 upgrades and 2 tools the tools fill upgrade
				// slots 5 and 6.
				mUpgrades.AddRange(mTools);
			}

			// Each powerup type below gets an animated icon and an "X" count label 8 pixels right
			// of and 8 above it, only when its count is above zero. For 3 health nodes the label
			// reads X3 at (272, 168).
			int healthNodes = THGame.mGame.GetCurrentSave().GetEffectiveHealthNodes();

			if (healthNodes > 0)
			{
				THSprite healthNode = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				healthNode.PlayAnimation("HealthNode", true);
				healthNode.SetLockToBeat(true);
				THUISprite healthNodeIcon = new THUISprite(healthNode, new Vector2(HEALTH_NODE_X, HEALTH_NODE_Y));
				AddComponent(healthNodeIcon);

				String nodes = "X" + healthNodes;
				THTextBlock healthNodeNum = new THTextBlock(THGame.mGame.GetMediumFont(), nodes, 
					new Vector2(HEALTH_NODE_X + 8, HEALTH_NODE_Y - 8), 32);
				AddComponent(healthNodeNum);
			}

			int healthFragments = THGame.mGame.GetCurrentSave().GetEffectiveHealthFragments();

			if (healthFragments > 0)
			{
				THSprite healthFragment = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				healthFragment.PlayAnimation("HealthNodeFragment", true);
				healthFragment.SetLockToBeat(true);
				THUISprite healthFragmentIcon = new THUISprite(healthFragment, new Vector2(HEALTH_FRAGMENT_X, HEALTH_FRAGMENT_Y));
				AddComponent(healthFragmentIcon);

				String frags = "X" + healthFragments;
				THTextBlock healthFragmentNum = new THTextBlock(THGame.mGame.GetMediumFont(), frags, 
					new Vector2(HEALTH_FRAGMENT_X + 8, HEALTH_FRAGMENT_Y - 8), 32);
				AddComponent(healthFragmentNum);
			}

			int powerNodes = THGame.mGame.GetCurrentSave().GetEffectivePowerNodes();

			if (powerNodes > 0)
			{
				THSprite powerNode = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				powerNode.PlayAnimation("PowerNode", true);
				powerNode.SetLockToBeat(true);
				THUISprite powerNodeIcon = new THUISprite(powerNode, new Vector2(POWER_NODE_X, POWER_NODE_Y));
				AddComponent(powerNodeIcon);

				String nodes = "X" + powerNodes;
				THTextBlock powerNodeNum = new THTextBlock(THGame.mGame.GetMediumFont(), nodes, 
					new Vector2(POWER_NODE_X + 8, POWER_NODE_Y - 8), 32);
				AddComponent(powerNodeNum);
			}

			int powerFragments = THGame.mGame.GetCurrentSave().GetEffectivePowerFragments();

			if (powerFragments > 0)
			{
				THSprite powerFragment = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				powerFragment.PlayAnimation("PowerNodeFragment", true);
				powerFragment.SetLockToBeat(true);
				THUISprite powerFragmentIcon = new THUISprite(powerFragment, new Vector2(POWER_FRAGMENT_X, POWER_FRAGMENT_Y));
				AddComponent(powerFragmentIcon);

				String frags = "X" + powerFragments;
				THTextBlock powerFragmentNum = new THTextBlock(THGame.mGame.GetMediumFont(), frags, 
					new Vector2(POWER_FRAGMENT_X + 8, POWER_FRAGMENT_Y - 8), 32);
				AddComponent(powerFragmentNum);
			}

			int sizeNodes = THGame.mGame.GetCurrentSave().GetNumSizeNodes();

			if (sizeNodes > 0)
			{
				THSprite sizeNode = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				sizeNode.PlayAnimation("SizeNode", true);
				sizeNode.SetLockToBeat(true);
				THUISprite sizeNodeIcon = new THUISprite(sizeNode, new Vector2(SIZE_NODE_X, SIZE_NODE_Y));
				AddComponent(sizeNodeIcon);

				String nodes = "X" + sizeNodes;
				THTextBlock sizeNodeNum = new THTextBlock(THGame.mGame.GetMediumFont(), nodes, 
					new Vector2(SIZE_NODE_X + 8, SIZE_NODE_Y - 8), 32);
				AddComponent(sizeNodeNum);
			}

			int rangeNodes = THGame.mGame.GetCurrentSave().GetNumRangeNodes();

			if (rangeNodes > 0)
			{
				THSprite rangeNode = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				rangeNode.PlayAnimation("RangeNode", true);
				rangeNode.SetLockToBeat(true);
				THUISprite rangeNodeIcon = new THUISprite(rangeNode, new Vector2(RANGE_NODE_X, RANGE_NODE_Y));
				AddComponent(rangeNodeIcon);

				String nodes = "X" + rangeNodes;
				THTextBlock rangeNodeNum = new THTextBlock(THGame.mGame.GetMediumFont(), nodes, 
					new Vector2(RANGE_NODE_X + 8, RANGE_NODE_Y - 8), 32);
				AddComponent(rangeNodeNum);
			}

			// This runs before Initialize, while mEquipButton is still null, so it only records
			// the starting group.
			SetIconGroup(mIconGroup);
		}

		internal void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);

			// The cursor sprite is fetched from the group right after the group is initialized
			// with its animation name.
			mCursorGroup.Initialize("WeaponSelectCursor");
			mCursor = mCursorGroup.GetCursor();

			THTextBlock screenName = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("WEAPONS_TITLE"),
				new Vector2(WEAPONS_FRAME_X, WEAPONS_FRAME_Y - THGame.mGame.GetMediumFont().GetLineHeight()), 200);
			screenName.SetAlignment(THTextAlignment.Center);
			AddComponent(screenName);

			THTextBlock upgradesName = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("UPGRADES_TITLE"),
				new Vector2(UPGRADES_X, 144), UPGRADES_WIDTH);
			upgradesName.SetAlignment(THTextAlignment.Center);
			AddComponent(upgradesName);

			THTextBlock powerupsName = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("POWERUPS_TITLE"),
				new Vector2(248, 144), 96);
			powerupsName.SetAlignment(THTextAlignment.Center);
			AddComponent(powerupsName);

			// With a gamepad the prompts are button icons; otherwise they are the bound key names,
			// upper-cased and drawn in the key color.
			if (THInput.GamePadConnected())
			{
				mEquipButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Jump));
				mInstructionsButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
			}
			else
			{
				mEquipButton = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Jump).ToUpper(), Vector2.Zero, 64);
				mEquipButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);

				mInstructionsButton = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drone).ToUpper(), Vector2.Zero, 64);
				mInstructionsButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
			}

			// The equip button sits FRAME_BORDER above the window's bottom edge. Its label starts
			// FRAME_BORDER to its right and is raised one line height from the lower of the
			// button's bottom and that edge. For a 240-pixel window and a 16-pixel button, the
			// button is at y 216, its bottom is at 232, and the label's y is 232 minus the line
			// height.
			float maxHeight = mBounds.Height - (FRAME_BORDER + mEquipButton.GetBounds().Height);
			Vector2 position = new Vector2(FRAME_BORDER, maxHeight);

			mEquipButton.SetPosition(new Vector2(FRAME_BORDER, maxHeight));
			position.X = mEquipButton.GetBounds().Right + FRAME_BORDER;
			position.Y = Math.Min(mEquipButton.GetBounds().Bottom, mBounds.Height - FRAME_BORDER) - THGame.mGame.GetMediumFont().GetLineHeight();
			mEquipLabel = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("EQUIP_LABEL"), position, (int)mBounds.Width - ICON_WIDTH);
			mEquipLabel.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

			maxHeight = mBounds.Height - (FRAME_BORDER + mInstructionsButton.GetBounds().Height);
			// The instructions prompt starts twice FRAME_BORDER to the right of the equip label's
			// bounds and is laid out the same way.
			position = new Vector2(mEquipLabel.GetBounds().Right + (FRAME_BORDER * 2), maxHeight);

			mInstructionsButton.SetPosition(position);
			position.X = mInstructionsButton.GetBounds().Right + FRAME_BORDER;
			position.Y = Math.Min(mInstructionsButton.GetBounds().Bottom, mBounds.Height - FRAME_BORDER) - THGame.mGame.GetMediumFont().GetLineHeight();
			mInstructionsLabel = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("INSTRUCTIONS_LABEL"), position, (int)mBounds.Width - ICON_WIDTH);
			mInstructionsLabel.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

			AddComponent(mEquipButton);
			AddComponent(mEquipLabel);
			AddComponent(mInstructionsButton);
			AddComponent(mInstructionsLabel);

			// The cursor starts on the equipped weapon. If no weapon matches, SetCursorAtStop is
			// not called and mCursorPos stays at (0, 0).
			mHighlightedItem = THGame.mGame.GetCurrentSave().mCurrentWeapon;

			THSprite weaponSprite = null;
			Vector2 position2;

			// One stop is added for each of the 24 weapon cells, even empty ones, so a stop index
			// equals a weapon index, and empty cells get a hidden placeholder sprite. Cell 9 is
			// row 1, column 1, and its icon goes at (24 + 8 + 24, 48 + 8 + 24) + (8, 15) = (64,
			// 95).
			for (int x = 0; x < (WEAPON_ROWS * WEAPON_COLS); x++)
			{
				int yGroup = x / WEAPON_COLS;
				int xGroup = x % WEAPON_COLS;
				position2 = new Vector2(WEAPONS_FRAME_X + FRAME_BORDER + (xGroup * (ICON_WIDTH + ICON_SPACING)),
										WEAPONS_FRAME_Y + FRAME_BORDER + (yGroup * (ICON_WIDTH + ICON_SPACING)));
				position2 += ICON_ORIGIN;

				weaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				if (x < mWeapons.Count)
				{
					weaponSprite.PlayAnimation(mWeapons[x].mIconAnimation, true);

					THUISprite weaponSpot = new THUISprite(weaponSprite, position2);

					mCursorGroup.AddStop(weaponSpot);

					if (mWeapons[x].mItemRecord.mName == mHighlightedItem)
					{
						mCursorGroup.SetCursorAtStop(x);
						mCursorPos.X = xGroup;
						mCursorPos.Y = yGroup;
					}
				}
				else
				{
					weaponSprite.PlayAnimation("DataDisruptorIcon", true);
					weaponSprite.SetVisible(false);

					THUISprite weaponSpot = new THUISprite(weaponSprite, position2);

					mCursorGroup.AddStop(weaponSpot);
				}
			}

			// Needs the weapon stops just added, because badge positions are read from them.
			UpdateQuickSelect();

			THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mCurrentWeapon);

			if (itemData != null)
			{
				weaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				weaponSprite.PlayAnimation(itemData.mIconAnimation, true);
				position2 = new Vector2(EQUIPPED_WEAPON_X, EQUIPPED_WEAPON_Y);
				mEquippedWeapon = new THUISprite(weaponSprite, position2);
				AddComponent(mEquippedWeapon);

				// Item names map to text keys by upper-casing them and adding _NAME, the same rule
				// GetInput uses.
				String topKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
				mDescriptiveText.SetText(THGame.mGame.GetText().GetText(topKey));
			}

			itemData = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mCurrentTool);

			if (itemData != null)
			{
				weaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				weaponSprite.PlayAnimation(itemData.mIconAnimation, true);
				position2 = new Vector2(EQUIPPED_TOOL_X, EQUIPPED_TOOL_Y);
				mEquippedTool = new THUISprite(weaponSprite, position2);
				AddComponent(mEquippedTool);
			}

			// The 16 upgrade stops follow as indices 24 to 39. Cell 10 is row 1, column 2, placed
			// at (32, 160) + (8, 15) + (48, 24) = (88, 199). Upgrades beyond the sixteenth get no
			// cell.
			for (int x = 0; x < (UPGRADE_ROWS * UPGRADE_COLS); x++)
			{
				int yGroup = x / UPGRADE_COLS;
				int xGroup = x % UPGRADE_COLS;
				weaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
				position2 = new Vector2(UPGRADES_X, UPGRADES_Y);
				position2 += ICON_ORIGIN;
				position2.X += xGroup * (ICON_WIDTH + ICON_SPACING);
				position2.Y += yGroup * (ICON_WIDTH + ICON_SPACING);

				if (x < mUpgrades.Count)
				{
					itemData = mUpgrades[x];
					weaponSprite.PlayAnimation(itemData.mIconAnimation, true);
				}
				else
				{
					weaponSprite.PlayAnimation("DataDisruptorIcon", true);
					weaponSprite.SetVisible(false);
				}

				THUISprite weaponSpot = new THUISprite(weaponSprite, position2);
				mCursorGroup.AddStop(weaponSpot);
			}

			// The badges are added after every other component of the window.
			for (int x = 0; x < mQuickSelect.Length; x++)
			{
				AddComponent(mQuickSelect[x]);
			}
		}

		/// <summary>
		/// Flattens a grid position into a stop index: row × 8 + column for weapons, and 24 plus
		/// the same formula otherwise. Upgrade column 3, row 1 maps to 24 + 8 + 3 = 35.
		/// </summary>
		private int CursorPosToIndex(THInventoryIconGroups iconGroup, Point cursorPos)
		{
			int rVal = 0;

			if (iconGroup == THInventoryIconGroups.WEAPONS)
			{
				rVal = cursorPos.Y * WEAPON_COLS + cursorPos.X;
			}
			else
			{
				rVal = (WEAPON_ROWS * WEAPON_COLS);

				rVal += cursorPos.Y * UPGRADE_COLS + cursorPos.X;
			}

			return rVal;
		}

		/// <summary>
		/// Records the active group and enables the equip prompt only outside the upgrade grid,
		/// where Jump does nothing. The null check covers the call made before Initialize creates
		/// the prompt.
		/// </summary>
		private void SetIconGroup(THInventoryIconGroups group)
		{
			mIconGroup = group;

			if (mIconGroup == THInventoryIconGroups.UPGRADES)
			{
				if (mEquipButton != null)
				{
					mEquipButton.SetEnabled(false);
					mEquipLabel.SetEnabled(false);
				}
				return;
			}

			if (mEquipButton != null)
			{
				mEquipButton.SetEnabled(true);
				mEquipLabel.SetEnabled(true);
			}
		}

		/// <summary>
		/// Hides every badge, then compares each held weapon's name with all ten saved quick-select
		/// slots. Each matching badge is shown 4 pixels right of and 6 above that weapon's stop. A
		/// weapon saved in two slots shows two badges at the same spot, and a slot naming a weapon
		/// not in mWeapons stays hidden. This needs the weapon stops that Initialize adds.
		/// </summary>
		internal void UpdateQuickSelect()
		{
			for (int x = 0; x < mQuickSelect.Length; x++)
			{
				mQuickSelect[x].SetVisible(false);
			}

			for (int x = 0; x < WEAPON_ROWS * WEAPON_COLS; x++)
			{
				if (x < mWeapons.Count)
				{
					Vector2 pos = mCursorGroup.GetStop(x).GetPosition();
					pos.X += 4;
					pos.Y -= 6;

					for (int y = 0; y < mQuickSelect.Length; y++)
					{
						if (mWeapons[x].mItemRecord.mName == THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(y))
						{
							mQuickSelect[y].SetPosition(pos);
							mQuickSelect[y].SetVisible(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles one call's input and returns true only when Cancel or Map asks to close the
		/// window. Only one direction is acted on per call, checked in the order Right, Left, Down,
		/// Up. Horizontal moves wrap within a row, while vertical moves past either end of a grid
		/// jump into the other grid, so the two grids form one vertical loop.
		/// </summary>
		public Boolean GetInput(float elapsedFrames)
		{
			// While the details popup is open, it takes all input: Jump, Fire or Drone advances it
			// and nothing else is handled.
			if (mItemMessage != null)
			{
				if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
				    THGame.mGame.mInput.ActionDepressed(THInputActions.Fire) ||
				    THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
				{
					mItemMessage.Advance();
				}

				return false;
			}

			if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
			{
				return true;
			}

			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
			{
				mCursorPos.X++;

				if (mIconGroup == THInventoryIconGroups.WEAPONS)
				{
					mCursorPos.X %= WEAPON_COLS;
				}
				else if (mIconGroup == THInventoryIconGroups.TOOLS)
				{
					mCursorPos.X %= TOOL_COLS;
				}
				else if (mIconGroup == THInventoryIconGroups.UPGRADES)
				{
					mCursorPos.X %= UPGRADE_COLS;
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
			{
				mCursorPos.X--;

				if (mIconGroup == THInventoryIconGroups.WEAPONS)
				{
					if (mCursorPos.X < 0)
						mCursorPos.X = WEAPON_COLS - 1;
				}
				else if (mIconGroup == THInventoryIconGroups.TOOLS)
				{
					if (mCursorPos.X < 0)
						mCursorPos.X = TOOL_COLS - 1;
				}
				else if (mIconGroup == THInventoryIconGroups.UPGRADES)
				{
					if (mCursorPos.X < 0)
						mCursorPos.X = UPGRADE_COLS - 1;
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Down))
			{
				mCursorPos.Y++;

				if (mIconGroup == THInventoryIconGroups.WEAPONS)
				{
					if (mCursorPos.Y >= WEAPON_ROWS)
					{
						SetIconGroup(THInventoryIconGroups.UPGRADES);
						
						// Both grids are 8 columns wide, so the column carries over unchanged.
						mCursorPos.X = Math.Min(mCursorPos.X, UPGRADE_COLS - 1);
						mCursorPos.Y = 0;
					}
				}
				else if (mIconGroup == THInventoryIconGroups.UPGRADES)
				{
					if (mCursorPos.Y >= UPGRADE_ROWS)
					{
						// Moving down out of the upgrade grid wraps to the top weapon row and
						// keeps the column.
						SetIconGroup(THInventoryIconGroups.WEAPONS);
						mCursorPos.Y = 0;
					}
				}
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Up))
			{
				mCursorPos.Y--;

				if (mIconGroup == THInventoryIconGroups.WEAPONS)
				{
					if (mCursorPos.Y < 0)
					{
						// Moving up from the top weapon row wraps to the bottom upgrade row.
						SetIconGroup(THInventoryIconGroups.UPGRADES);
						
						mCursorPos.X = Math.Min(mCursorPos.X, UPGRADE_COLS - 1);
						mCursorPos.Y = UPGRADE_ROWS - 1;
					}
				}
				else
				{
					if (mCursorPos.Y < 0)
					{
						SetIconGroup(THInventoryIconGroups.WEAPONS);
						mCursorPos.Y = WEAPON_ROWS - 1;
					}
				}
			}

			// The highlight and description are refreshed only when the flat index changes, so a
			// call with no movement leaves them as they are.
			int stopNum = CursorPosToIndex(mIconGroup, mCursorPos);
			
			if (stopNum != mCursorGroup.GetCurrentIndex())
			{
				mCursorGroup.SetCursorAtStop(stopNum, true);
				
				if (mIconGroup == THInventoryIconGroups.WEAPONS)
				{
					if (stopNum < mWeapons.Count)
					{
						mHighlightedItem = mWeapons[stopNum].mItemRecord.mName;
						
						String topKey = mHighlightedItem.ToUpperInvariant() + "_NAME";
						mDescriptiveText.SetText(THGame.mGame.GetText().GetText(topKey));
					}
					else
					{
						mHighlightedItem = null;
						mDescriptiveText.SetText("");
					}
				}
				else if (mIconGroup == THInventoryIconGroups.TOOLS)
				{
					int index = stopNum - (WEAPON_ROWS * WEAPON_COLS);
					if (index < mTools.Count)
					{
						mHighlightedItem = mTools[index].mItemRecord.mName;

						String topKey = mHighlightedItem.ToUpperInvariant() + "_NAME";
						mDescriptiveText.SetText(THGame.mGame.GetText().GetText(topKey));
					}
					else
					{
						mHighlightedItem = null;
						mDescriptiveText.SetText("");
					}
				}
				else if (mIconGroup == THInventoryIconGroups.UPGRADES)
				{
					// The index is relative to mUpgrades, which also holds the tools, so stop 35
					// reads mUpgrades[11].
					int index = stopNum - (WEAPON_ROWS * WEAPON_COLS);
					if (index < mUpgrades.Count)
					{
						mHighlightedItem = mUpgrades[index].mItemRecord.mName;

						String topKey = mHighlightedItem.ToUpperInvariant() + "_NAME";
						mDescriptiveText.SetText(THGame.mGame.GetText().GetText(topKey));
					}
					else
					{
						mHighlightedItem = null;
						mDescriptiveText.SetText("");
					}
				}
			}

			mCursorGroup.Update(elapsedFrames);

			// Jump equips the highlighted weapon only when the weapon now held allows unequipping.
			// The save and the trace are both updated, while the icon change and confirm sound
			// depend on finding the item's data.
			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))
			{
				if (mIconGroup == THInventoryIconGroups.WEAPONS &&
				    !String.IsNullOrEmpty(mHighlightedItem))
				{
					if(THGame.GetGameplay().GetTrace().mCurrentWeapon.CanUnequip())
					{
						THGame.mGame.GetCurrentSave().SetCurrentWeapon(mHighlightedItem);
						THGame.GetGameplay().GetTrace().SetCurrentWeapon(mHighlightedItem);

						THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
						if (itemData != null)
						{
							mEquippedWeapon.GetSprite().PlayAnimation(itemData.mIconAnimation, true);
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
						}
					}
				}
				else if (mIconGroup == THInventoryIconGroups.TOOLS &&
				         !String.IsNullOrEmpty(mHighlightedItem))
				{
					if(THGame.GetGameplay().GetTrace().mCurrentTool.CanUnequip())
					{
						THGame.mGame.GetCurrentSave().SetCurrentTool(mHighlightedItem);
						THGame.GetGameplay().GetTrace().SetCurrentTool(mHighlightedItem);

						THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
						if (itemData != null)
						{
							mEquippedTool.GetSprite().PlayAnimation(itemData.mIconAnimation, true);
							THGame.mGame.mAudio.mGenericConfirmSound.Play();
						}
					}
				}
			}
			
			// Drone opens the details popup for the highlighted item in either grid and passes the
			// item's quick-select slot from the save. From the next call on, GetInput sends
			// everything to that popup.
			if (THGame.mGame.mInput.ActionDepressed(THInputActions.Drone) &&
				!String.IsNullOrEmpty(mHighlightedItem))
			{
				THItemData itemData = THGame.mGame.GetItemFactory().GetItemData(mHighlightedItem);
				
				mItemMessage = new THItemAquiredMessage( itemData, THGame.mGame.mContent, THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(mHighlightedItem));
				mItemMessage.Initialize();
				mItemMessage.Open(true);
			}

			// The slot actions are treated as consecutive bit flags: slot x is checked against
			// WeaponQuickSelect1 shifted left x times, so slot 3 uses WeaponQuickSelect1 << 3.
			// Assigning a slot works only in the weapon grid, and the badges are rebuilt after
			// each assignment.
			THInputActions quickSelectAction = THInputActions.WeaponQuickSelect1;

			for (int x = 0; x < mQuickSelect.Length; x++)
			{
				if (THGame.mGame.mInput.ActionDepressed(quickSelectAction) &&
					mIconGroup == THInventoryIconGroups.WEAPONS &&
					!String.IsNullOrEmpty(mHighlightedItem))
				{
					THGame.mGame.GetCurrentSave().SetWeaponQuickSelect(x, mHighlightedItem);
					THGame.mGame.mAudio.mGenericConfirmSound.Play();
					
					UpdateQuickSelect();
				}

				quickSelectAction = (THInputActions)((uint)quickSelectAction << 1);
			}

			return false;
		}

		/// <summary>
		/// Advances the cursor and the popup, and drops the popup once IsFinished reports true so
		/// that GetInput goes back to normal handling.
		/// </summary>
		public override void Update(float elapsedFrames)
		{
			mCursorGroup.Update(elapsedFrames);
			
			if (mItemMessage != null)
			{
				mItemMessage.Update(elapsedFrames);
				
				if (mItemMessage.IsFinished())
				{
					mItemMessage = null;
				}
			}

			base.Update(elapsedFrames);
		}
		/// <summary>
		/// Nothing is drawn while the window is hidden; otherwise the popup is drawn after the
		/// window's components.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!mVisible)
				return;

			base.Draw(spriteBatch);
			
			if (mItemMessage != null)
				mItemMessage.Draw(spriteBatch);
		}
	}
}
