/*
 * Builds the pop-up box shown when the player picks up an item. The constructor works out the
 * localized name and description keys from the item's type and name. It also creates the input
 * prompts: gamepad button icons when a pad is connected, otherwise key-name text blocks. Finally
 * it starts the item's sprite animation. Initialize then stacks the name, sprite, description,
 * optional page counter and prompt rows from top to bottom, growing one yOffset to get the box
 * height. Initialize only lays out the prompts the constructor created, since it decides by null
 * checks, and Advance relies on the lore page counter that Initialize creates.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THItemAquiredMessage : THMessageBox
    {
        public static int ITEM_MESSAGE_Y = 48;

        /// <summary>
        /// Passed to SetMaxHeight on the description block, which also supplies the page index and
        /// page count shown for lore items.
        /// </summary>
        protected const int MAX_DESCRIPTION_HEIGHT = 128;
        /// <summary>
        /// Gap between the top of the box and the item name, added first to yOffset in Initialize.
        /// </summary>
        public static int ITEM_MARGIN_TOP = 16;

        /// <summary>
        /// Item name shown in cyan, uppercased and centred horizontally.
        /// </summary>
        protected THTextBlock mNameBlock;
        /// <summary>
        /// Only created for LORE items, in Initialize; Advance writes the current "page/count" text
        /// into it.
        /// </summary>
        protected THTextBlock mPageCount;
        protected THTextBlock mSelectLabel;
        /// <summary>
        /// Localized name plus any fragment suffix such as " (2/4)"; set in the constructor and
        /// read in Initialize.
        /// </summary>
        protected string mName;
        protected string mDescription;
        /// <summary>
        /// Source of the type, name, language and animations that every layout decision here
        /// branches on.
        /// </summary>
        protected THItemData mItemData;
        protected THSprite mItemSprite;

        /// <summary>
        /// Use prompts: a THUITexturedQuad with the gamepad icon or a THTextBlock with the key
        /// text, chosen when constructed. Quad1 is the main action. Quad2 is filled only for
        /// DataDisruptor (lock position), DroneGun (return row), the three coat/teleport upgrades
        /// (second tap) and nothing else.
        /// </summary>
        protected THUIComponent mUseButtonQuad1;
        protected THUIComponent mUseButtonQuad2;

        /// <summary>
        /// Select prompts: all four direction icons on a gamepad, only quad1 (a digit) on keyboard
        /// with a quick-select slot, and none otherwise. LayoutSelectInstruction depends on them
        /// being filled in order.
        /// </summary>
        protected THUIComponent mSelectButtonQuad1;
        protected THUIComponent mSelectButtonQuad2;
        protected THUIComponent mSelectButtonQuad3;
        protected THUIComponent mSelectButtonQuad4;

        /// <summary>
        /// quickSelect of -1 means the item has no slot. Any other value is turned into the single
        /// digit shown on the keyboard select prompt.
        /// </summary>
        public THItemAquiredMessage(THItemData itemData, ContentManager content, int quickSelect)
            : base(null, content)
        {
            mItemData = itemData;
            if (quickSelect != -1)
            {
                // Slot to digit: slot 0 becomes "1", slot 8 becomes "9", and slot 9 becomes (9 +
                // 1) % 10 = 0, shown as "0".
                quickSelect = (quickSelect + 1) % 10;
            }
            // Empty until a case fills them; itemSuffix stays empty except for the two fragment
            // types.
            string itemKey = "";
            string itemInfo = "";
            string itemSuffix = "";
            switch (mItemData.mItemRecord.mType)
            {
                case THItemType.WEAPON:
                    // Keys come from the record name in upper case, e.g. a weapon named
                    // "DataDisruptor" looks up "DATADISRUPTOR_NAME" and
                    // "DATADISRUPTOR_DESCRIPTION".
                    itemKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                    itemInfo = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";

                    // Every prompt below follows this pattern. A connected pad loads the icon
                    // texture named by the input mapping for the action, and the keyboard shows
                    // the bound key text in the game's key colour with a 64-pixel width.
                    if (THInput.GamePadConnected())
                    {
                        mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Fire));
                    }
                    else
                    {
                        mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Fire), Vector2.Zero, 64, false);
                        mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                    }

                    // DataDisruptor gets no select prompt. Instead its second use prompt shows the
                    // LockPosition binding, which Initialize labels with LOCK_POSITION_LABEL.
                    if (itemData.mItemRecord.mName != "DataDisruptor")
                    {
                        if (THInput.GamePadConnected())
                        {
                            mSelectButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectUp));
                            mSelectButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectDown));
                            mSelectButtonQuad3 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectLeft));
                            mSelectButtonQuad4 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponSelectRight));
                        }
                        else
                        {
                            // Without a quick-select slot no keyboard select prompt is made, so
                            // mSelectButtonQuad1 stays null and Initialize skips the whole select
                            // row.
                            if(quickSelect != -1)
                            {
                                mSelectButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), quickSelect.ToString(), Vector2.Zero, 64, false);
                                mSelectButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                            }
                        }
                    }
                    else
                    {
                        if (THInput.GamePadConnected())
                        {
                            mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.LockPosition));
                        }
                        else
                        {
                            mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.LockPosition), Vector2.Zero, 64, false);
                            mUseButtonQuad2.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    break;
                case THItemType.TOOL:
                    string itemName = itemData.mItemRecord.mName;
                    itemKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                    itemInfo = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
                    // Tools are matched by exact record name; any tool not listed here gets no use
                    // prompt and so no prompt row.
                    if (itemName == "Drill")
                    {
                        if (THInput.GamePadConnected())
                        {
                            mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drill));
                        }
                        else
                        {
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drill), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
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
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.AddressDisruptor), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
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
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Grapple), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    else if (itemName == "DroneGun")
                    {
                        if(THInput.GamePadConnected())
                        {
                            mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
                            // DroneGun's second prompt shows the Grapple binding; Initialize
                            // places it on its own row under RETURN_TO_TRACE_LABEL.
                            mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Grapple));
                        }
                        else
                        {
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drone), Vector2.Zero, 64, false);
                            mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Grapple), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                            mUseButtonQuad2.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    else if(itemName == "GlitchBomb")
                    {
                        if(THInput.GamePadConnected())
                        {
                            mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.GlitchBomb));
                        }
                        else
                        {
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.GlitchBomb), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    break;
                case THItemType.HEALTH_NODE:
                case THItemType.POWER_NODE:
                case THItemType.RANGE_NODE:
                case THItemType.SIZE_NODE:
                    // Nodes key off the enum name instead of the record name, e.g. HEALTH_NODE
                    // looks up "HEALTH_NODE_NAME".
                    itemKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
                    itemInfo = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
                    break;
                case THItemType.HEALTH_NODE_FRAGMENT:
                    itemKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
                    itemInfo = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
                    // The suffix counts fragments within the current node. The saved count plus
                    // one is taken modulo the fragments per node, and 0 shows as complete. With 4
                    // per node, a saved 2 gives 3 → " (3/4)", a saved 3 gives 4 % 4 = 0 → "
                    // (4/4)", and a saved 4 gives 5 % 4 = 1 → " (1/4)".
                    int numFragments = THGame.mGame.GetCurrentSave().GetNumHealthNodeFragments();
                    ++numFragments;
                    numFragments = numFragments % THSaveData.GetFragmentsPerHealthNode();
                    if (numFragments == 0)
                    {
                        numFragments = THSaveData.GetFragmentsPerHealthNode();
                    }
                    itemSuffix = " (" + numFragments + "/" + THSaveData.GetFragmentsPerHealthNode() + ")";
                    break;
                case THItemType.POWER_NODE_FRAGMENT:
                    itemKey = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_NAME";
                    itemInfo = mItemData.mItemRecord.mType.ToString().ToUpperInvariant() + "_DESCRIPTION";
                    // Same counting as health fragments but against the power-node count and its
                    // fragments-per-node value.
                    int wpNumFragments = THGame.mGame.GetCurrentSave().GetNumPowerNodeFragments();
                    ++wpNumFragments;
                    wpNumFragments = wpNumFragments % THSaveData.GetFragmentsPerPowerNode();
                    if (wpNumFragments == 0)
                    {
                        wpNumFragments = THSaveData.GetFragmentsPerPowerNode();
                    }
                    itemSuffix = " (" + wpNumFragments + "/" + THSaveData.GetFragmentsPerPowerNode() + ")";
                    break;
                case THItemType.LORE:
                    itemKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                    // Lore pulls its body from a "_TEXT" key rather than "_DESCRIPTION";
                    // Initialize also gives it a prompt cursor and page counter.
                    itemInfo = itemData.mItemRecord.mName.ToUpperInvariant() + "_TEXT";
                    break;
                case THItemType.PERMANENT_UPGRADE:
                    itemKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                    itemInfo = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
                    // These three upgrades get two copies of the Right binding, which
                    // LayoutDoubleTapInstruction draws side by side. Initialize checks the same
                    // three names again.
                    if (itemData.mItemRecord.mName == "GlitchTeleport" 
                        || itemData.mItemRecord.mName == "RedCoat" 
                        || itemData.mItemRecord.mName == "BlackCoat")
                    {
                        if (THInput.GamePadConnected())
                        {
                            mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
                            mUseButtonQuad2 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
                        }
                        else
                        {
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right), Vector2.Zero, 64, false);
                            mUseButtonQuad2 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                            mUseButtonQuad2.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    else if(itemData.mItemRecord.mName == "DroneTeleport")
                    {
                        if(THInput.GamePadConnected())
                        {
                            mUseButtonQuad1 = new THUITexturedQuad(content, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Drone));
                        }
                        else
                        {
                            mUseButtonQuad1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Drone), Vector2.Zero, 64, false);
                            mUseButtonQuad1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                        }
                    }
                    break;
                // Any other type still needs a record name, since both keys are built from it.
                default:
                    itemKey = itemData.mItemRecord.mName.ToUpperInvariant() + "_NAME";
                    itemInfo = itemData.mItemRecord.mName.ToUpperInvariant() + "_DESCRIPTION";
                    break;
            }

            // Both strings are resolved here once; Initialize only reads mName and mDescription.
            mName = THGame.mGame.GetText().GetText(itemKey) + itemSuffix;
            mDescription = THGame.mGame.GetText().GetText(itemInfo);

            // Every item uses the factory's default sprite data and texture; the item-specific
            // look comes only from the animation played below.
            mItemSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());

            mItemSprite.SetLockToBeat(true);
            // The pickup animation wins when set; a null or empty value falls back to the icon
            // animation.
            if (!string.IsNullOrEmpty(itemData.mPickupAnimation))
            {
                mItemSprite.PlayAnimation(itemData.mPickupAnimation, true);
            }
            else
            {
                mItemSprite.PlayAnimation(itemData.mIconAnimation, true);
            }
        }

        /// <summary>
        /// Layout runs top to bottom with yOffset as the running cursor. The width stays that of
        /// DEFAULT_BOUNDS, and the height becomes yOffset plus MARGIN_BOTTOM, then goes to both the
        /// window frame and mBounds. Each component is placed relative to the box's top-left
        /// corner.
        /// </summary>
        public override void Initialize()
        {
            Rectangle finalBounds = (Rectangle)DEFAULT_BOUNDS;

            THFont messageFont = null;
            // Primordial code always uses its own font. Primordial script and Vykhya switch to the
            // normal font only when the matching translate flag in the current save is set. Every
            // other language uses the normal font.
            switch(mItemData.mItemLanguage)
            {
                case THItemLanguage.PrimordialCode:
                    messageFont = THGame.mGame.GetPrimordialCodeFont8x8();
                    break;
                case THItemLanguage.PrimordialScript:
                    if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
                    {
                        messageFont = THGame.mGame.GetFont8x8();
                    }
                    else
                    {
                        messageFont = THGame.mGame.GetPrimordialScriptFont8x8();
                    }
                    break;
                case THItemLanguage.Vykhya:
                    if (THGame.mGame.GetCurrentSave().mTranslateVykhya)
                    {
                        messageFont = THGame.mGame.GetFont8x8();
                    }
                    else
                    {
                        messageFont = THGame.mGame.GetVykhyaFont8x8();
                    }
                    break;
                default:
                    messageFont = THGame.mGame.GetFont8x8();
                    break;
            }

            // Wrap width for the name and description: the box width minus the left and right
            // margins.
            int width = finalBounds.Width - (THMessageBox.MARGIN_LEFT + THMessageBox.MARGIN_RIGHT);

            int yOffset = 0;
            yOffset += ITEM_MARGIN_TOP;
            mNameBlock = new THTextBlock(messageFont, mName.ToUpper(), Vector2.Zero, width, false);
            mNameBlock.SetColor(Color.Cyan);
            int itemTextWidth = (int)mNameBlock.GetBounds().Width;
            // Centres the name: with a 256-wide box and a 96-wide name, textX = (256 - 96) / 2 =
            // 80.
            int textX = (finalBounds.Width - itemTextWidth) / 2;
            Vector2 textPos = new Vector2(textX, yOffset);
            mNameBlock.SetPosition(textPos);
            AddComponent(mNameBlock);
            yOffset += (int)mNameBlock.GetBounds().Height;
            yOffset += THMessageBox.SPACING_Y;


            // yOffset is advanced by the sprite's visual height before itemPos is taken. The
            // position therefore lies on the lower edge of the band reserved for the sprite, at
            // half the box width.
            yOffset += (int)mItemSprite.GetVisualBounds().Height;
            Vector2 itemPos = new Vector2(finalBounds.Width / 2, yOffset);
            THUISprite itemSprite = new THUISprite(mItemSprite, itemPos);
            AddComponent(itemSprite);
            yOffset += THMessageBox.SPACING_Y;

            // Unlike the name block this one wraps (last argument true), and it is stored in the
            // inherited mTextBlock so Advance can read its page.
            mTextBlock = new THTextBlock(messageFont, mDescription, Vector2.Zero, width, true);
            if (mItemData.mItemRecord.mType == THItemType.LORE)
            {
                mTextBlock.SetUsePromptCursor(true);
            }
            mTextBlock.SetSpacing(1.5f);
            mTextBlock.SetMaxHeight(MAX_DESCRIPTION_HEIGHT);
            Vector2 textBlockPos = new Vector2(THMessageBox.MARGIN_LEFT, yOffset);
            // Snaps the left margin to a multiple of 8, as the prompt rows do with their x
            // positions.
            textBlockPos.X = THUtil.SnapValue((int)textBlockPos.X, 8);
            mTextBlock.SetPosition(textBlockPos);
            AddComponent(mTextBlock);
            yOffset += (int)mTextBlock.GetBounds().Height;
            yOffset += THMessageBox.SPACING_Y;

            if (mItemData.mItemRecord.mType == THItemType.LORE)
            {
                // Page shown 1-based: internal page 0 of 3 reads "1/3".
                string pageString = (mTextBlock.GetPage() + 1) + "/" + mTextBlock.GetPageCount();
                mPageCount = new THTextBlock(THGame.mGame.GetFont8x8(), pageString, Vector2.Zero, width, false);
                mPageCount.SetColor(Color.LightGray);
                int pageWidth = (int)mPageCount.GetBounds().Width;
                // Pinned to the top-right corner, 8 pixels from the right edge at MARGIN_TOP. It
                // overlays the name area, so yOffset is not advanced.
                Vector2 pagePos = new Vector2((finalBounds.Width - pageWidth - 8), THMessageBox.MARGIN_TOP);
                mPageCount.SetPosition(pagePos);
                AddComponent(mPageCount);
            }

            // A select row exists only when the constructor made at least the first select prompt.
            if (mSelectButtonQuad1 != null)
            {
                yOffset = LayoutSelectInstruction(yOffset, finalBounds);
            }

            if (mUseButtonQuad1 != null)
            {
                // Name check without a type check; these names receive paired prompts in the
                // constructor only as PERMANENT_UPGRADE items.
                if (mItemData.mItemRecord.mName == "GlitchTeleport"
                    || mItemData.mItemRecord.mName == "RedCoat"
                    || mItemData.mItemRecord.mName == "BlackCoat")
                {
                    yOffset = LayoutDoubleTapInstruction(THGame.mGame.GetText().GetText("USE_LABEL"), mUseButtonQuad1, mUseButtonQuad2, yOffset, finalBounds);
                }
                else
                {
                    // DroneGun and DataDisruptor add a second row beneath the USE row using
                    // mUseButtonQuad2.
                    yOffset = LayoutUseInstruction(THGame.mGame.GetText().GetText("USE_LABEL"), mUseButtonQuad1, yOffset, finalBounds);
                    if (mItemData.mItemRecord.mName == "DroneGun")
                    {
                        yOffset = LayoutUseInstruction(THGame.mGame.GetText().GetText("RETURN_TO_TRACE_LABEL"), mUseButtonQuad2, yOffset, finalBounds);
                    }
                    else if (mItemData.mItemRecord.mName == "DataDisruptor")
                    {
                        yOffset = LayoutUseInstruction(THGame.mGame.GetText().GetText("LOCK_POSITION_LABEL"), mUseButtonQuad2, yOffset, finalBounds);
                    }
                }
            }

            // Closes the box: the accumulated content height plus the bottom margin becomes the
            // final height.
            yOffset += THMessageBox.MARGIN_BOTTOM;
            finalBounds.Height = yOffset;

            mWindowFrame.SetFinalBounds((RectangleF)finalBounds);
            mBounds = (RectangleF)finalBounds;
        }

        /// <summary>
        /// Keeps the lore page counter in step after the base class advances the box. mPageCount
        /// exists only once Initialize has run for a LORE item.
        /// </summary>
        public override void Advance()
        {
            base.Advance();
            if (mItemData.mItemRecord.mType == THItemType.LORE)
            {
                string pageString = (mTextBlock.GetPage() + 1) + "/" + mTextBlock.GetPageCount();
                mPageCount.SetText(pageString);
            }
        }

        /// <summary>
        /// Places the SELECT label and the select prompts on one row and returns the new yOffset.
        /// The row starts two SPACING_Y below the previous content and is as tall as the first
        /// prompt. The label is bottom-aligned by subtracting the font line height from the row's
        /// bottom. The label plus prompts are centred by totalWidth, which adds one SPACING_X and
        /// each prompt's width.
        /// </summary>
        int LayoutSelectInstruction(int yOffset, Rectangle finalBounds)
        {
            yOffset += THMessageBox.SPACING_Y*2;
            string selectText = THGame.mGame.GetText().GetText("SELECT_LABEL");
            // int.MaxValue width keeps the label on one line, so its bounds width is its full text
            // width.
            mSelectLabel = new THTextBlock(THGame.mGame.GetFont8x8(), selectText, Vector2.Zero, int.MaxValue, false);
            Vector2 buttonPos = new Vector2(finalBounds.Width / 2, yOffset);
            yOffset += (int)mSelectButtonQuad1.GetBounds().Height;
            int textYOffset = yOffset - THGame.mGame.GetFont8x8().GetLineHeight();

            int totalWidth = (int)mSelectLabel.GetBounds().Width
                + THMessageBox.SPACING_X
                + (int)mSelectButtonQuad1.GetBounds().Width;
            if(mSelectButtonQuad2 != null)
            {
                totalWidth += (int)mSelectButtonQuad2.GetBounds().Width;              
            }
            if (mSelectButtonQuad3 != null)
            {
                totalWidth += (int)mSelectButtonQuad3.GetBounds().Width;                
            }
            if (mSelectButtonQuad4 != null)
            {
                totalWidth += (int)mSelectButtonQuad4.GetBounds().Width;                
            }
            // Centring example: box 256 wide, totalWidth 100 gives (256 - 100) / 2 = 78 before
            // snapping.
            int textXOffset = (finalBounds.Width - totalWidth) / 2;

            // Snap Offset to tile boundary
            textXOffset = THUtil.SnapValue(textXOffset, 8);

            mSelectLabel.SetPosition(new Vector2(textXOffset, textYOffset));
            AddComponent(mSelectLabel);

            // Each prompt starts after the previous element's width plus SPACING_X, and all share
            // buttonPos.Y, the top of the row. Quad3 reads quad2's width and quad4 reads quad3's,
            // so the prompts must be filled in order.
            if (mSelectButtonQuad1 != null)
            {
                textXOffset += (int)mSelectLabel.GetBounds().Width;
                textXOffset += THMessageBox.SPACING_X;
                buttonPos.X = textXOffset;
                mSelectButtonQuad1.SetPosition(buttonPos);
                AddComponent(mSelectButtonQuad1);
            }

            if (mSelectButtonQuad2 != null)
            {
                textXOffset += (int)mSelectButtonQuad1.GetBounds().Width;
                textXOffset += THMessageBox.SPACING_X;
                buttonPos.X = textXOffset;
                mSelectButtonQuad2.SetPosition(buttonPos);
                AddComponent(mSelectButtonQuad2);
            }

            if (mSelectButtonQuad3 != null)
            {
                textXOffset += (int)mSelectButtonQuad2.GetBounds().Width;
                textXOffset += THMessageBox.SPACING_X;
                buttonPos.X = textXOffset;
                mSelectButtonQuad3.SetPosition(buttonPos);
                AddComponent(mSelectButtonQuad3);
            }

            if (mSelectButtonQuad4 != null)
            {
                textXOffset += (int)mSelectButtonQuad3.GetBounds().Width;
                textXOffset += THMessageBox.SPACING_X;
                buttonPos.X = textXOffset;
                mSelectButtonQuad4.SetPosition(buttonPos);
                AddComponent(mSelectButtonQuad4);
            }

            return yOffset;
        }

        /// <summary>
        /// Lays out one "label + prompt" row, centred and snapped to 8, one SPACING_Y below the
        /// previous content, and returns the row's bottom. The label is created per call and not
        /// kept in a field.
        /// </summary>
        int LayoutUseInstruction(string useText, THUIComponent buttonQuad, int yOffset, Rectangle finalBounds)
        {
            yOffset += THMessageBox.SPACING_Y;
            THTextBlock selectLabel = new THTextBlock(THGame.mGame.GetFont8x8(), useText, Vector2.Zero, int.MaxValue, false);
            Vector2 buttonPos = new Vector2(finalBounds.Width / 2, yOffset);
            yOffset += (int)buttonQuad.GetBounds().Height;
            // Aligns the label's last line with the bottom of the prompt: with a 16-high prompt
            // and 8-high line, the text starts 8 below the row top.
            int textYOffset = yOffset - THGame.mGame.GetFont8x8().GetLineHeight();
            int totalWidth = (int)selectLabel.GetBounds().Width
                + THMessageBox.SPACING_X
                + (int)buttonQuad.GetBounds().Width;
            int textXOffset = (finalBounds.Width - totalWidth) / 2;

            textXOffset = THUtil.SnapValue(textXOffset, 8);

            selectLabel.SetPosition(new Vector2(textXOffset, textYOffset));
            AddComponent(selectLabel);

            textXOffset += (int)selectLabel.GetBounds().Width;
            textXOffset += THMessageBox.SPACING_X;
            buttonPos.X = textXOffset;
            buttonQuad.SetPosition(buttonPos);
            AddComponent(buttonQuad);
            return yOffset;

        }

        /// <summary>
        /// Like LayoutUseInstruction but with two prompts. The second sits directly after the first
        /// with no spacing. Centring counts only the first prompt's width, so the pair extends to
        /// the right of the centred span.
        /// </summary>
        int LayoutDoubleTapInstruction(string useText, THUIComponent buttonQuad1, THUIComponent buttonQuad2, int yOffset, Rectangle finalBounds)
        {
            yOffset += THMessageBox.SPACING_Y;
            THTextBlock selectLabel = new THTextBlock(THGame.mGame.GetFont8x8(), useText, Vector2.Zero, int.MaxValue, false);
            Vector2 buttonPos = new Vector2(finalBounds.Width / 2, yOffset);
            yOffset += (int)buttonQuad1.GetBounds().Height;
            int textYOffset = yOffset - THGame.mGame.GetFont8x8().GetLineHeight();
            int totalWidth = (int)selectLabel.GetBounds().Width
                + THMessageBox.SPACING_X
                + (int)buttonQuad1.GetBounds().Width;
            int textXOffset = (finalBounds.Width - totalWidth) / 2;

            textXOffset = THUtil.SnapValue(textXOffset, 8);

            selectLabel.SetPosition(new Vector2(textXOffset, textYOffset));
            AddComponent(selectLabel);

            textXOffset += (int)selectLabel.GetBounds().Width;
            textXOffset += THMessageBox.SPACING_X;
            buttonPos.X = textXOffset;
            buttonQuad1.SetPosition(buttonPos);
            buttonPos.X = buttonPos.X + buttonQuad1.GetBounds().Width;
            buttonQuad2.SetPosition(buttonPos);
            AddComponent(buttonQuad1);
            AddComponent(buttonQuad2);

            return yOffset;

        }

    }
}
