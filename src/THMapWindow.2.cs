/*
 * Shows a pausing area map screen: an inner frame holding the auto map of the viewed area, a stack
 * of area overview images where only the viewed area's is enabled, two completion pips, and
 * prompts for placing reminders and paging areas. The constructor works out the starting area from
 * the save's current auto map name. Initialize must run before GetInput or Update, because it
 * builds the text, pips and reminder components that UpdateAreaHighlight and GetInput touch.
 * GetInput pages between areas that have saved auto maps and sets or clears the two reminder
 * slots. While a confirmation box is open, all input goes to that box instead.
 */
namespace WelveRex
{
	using System;
	using System.Collections.Generic;
	using WelveRex.Audio;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	
    class THMapWindow: THWindow
	{
        /// <summary>
        /// Layout in window pixels; the inner map frame spans x 148 to 372 and y 24 to 216.
        /// </summary>
        const int MAP_FRAME_X = 148;
        const int MAP_FRAME_Y = 24;
        const int MAP_FRAME_WIDTH = 224;
        const int MAP_FRAME_HEIGHT = 192;
        const int OVERVIEW_X = 16;
        const int OVERVIEW_Y = 32;
        const int REMINDER_WIDTH = 96;
        const int ICON_SPACING = 8;
        const int FRAME_BORDER = 8;

        /// <summary>
        /// Draws the auto map. It is recentred in the frame whenever its map changes, since its
        /// size depends on the map.
        /// </summary>
        THMapUI mMapUI = null;
        THWindowFrame mMapFrame = null;
        /// <summary>
        /// Slot i holds the overview image for area number i + 1, or stays null when the save has
        /// no auto map for that area.
        /// </summary>
        THUITexturedQuad[] mOverviewMaps = new THUITexturedQuad[9];
        /// <summary>
        /// Area currently shown, which can differ from the area the hero is in; reminders can only
        /// be edited when the two match.
        /// </summary>
        THAreaMapEnum mCurrentArea;
        THTextBlock mMapName = null;
        THUIComponent mReminderButton1 = null;
        THUIComponent mReminderButton2 = null;
        THTextBlock mReminderText1 = null;
        THTextBlock mReminderText2 = null;
        /// <summary>
        /// Yellow pip, shown when every item listed for the viewed area has been collected.
        /// </summary>
        THUITexturedQuad mItemsCompleted = null;
        /// <summary>
        /// Magenta pip, shown when the viewed area's auto map has at least as many screens as the
        /// area's save data counts.
        /// </summary>
        THUITexturedQuad mAreaCompleted = null;

        /// <summary>
        /// Non-null while the clear-reminder confirmation is open; GetInput then feeds input only
        /// to it, and Draw draws it on top.
        /// </summary>
        THMessageBox mConfirmBox = null;
        /// <summary>
        /// Reminder slot, 0 or 1, chosen by the last quick-select press; it is read again when the
        /// confirmation returns.
        /// </summary>
        int mLastReminderIndex = 0;

        public THMapWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen) : base(content, frameSet, bounds, startOpen)
		{
            mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2.0f);

            mMapUI = new THMapUI(THGame.mGame.mContent, bounds.Location);

            THSaveData save = THGame.mGame.GetCurrentSave();
            string currentAutoMapName = save.GetCurrentAutoMapName();
            // Any auto map name containing "Secret" maps to the Secret entry; every other name
            // must match an enum member exactly, or Enum.Parse throws.
            if (currentAutoMapName.Contains("Secret"))
            {
                mCurrentArea = THAreaMapEnum.Secret;
            }
            else
            {
                mCurrentArea = (THAreaMapEnum)Enum.Parse(typeof(THAreaMapEnum), currentAutoMapName);
            }

	        // Map Inner
            mMapFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", new Microsoft.Xna.Framework.Rectangle((int)MAP_FRAME_X, (int)MAP_FRAME_Y, (int)MAP_FRAME_WIDTH, (int)MAP_FRAME_HEIGHT), true);
            AddComponent(mMapFrame);
        }

        internal void Initialize()
        {
            // Gameplay is paused while the map is up.
            THGame.mGame.SetGameplayPaused(true);

            // The title is the localized text keyed "NAME_" plus the area map name of the hero's
            // room, so the window opens on the hero's area.
            string areaName = THGame.mGame.GetText().GetText("NAME_" + THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName());
            mMapName = new THTextBlock(THGame.mGame.GetFont8x8(), areaName, new Vector2(MAP_FRAME_X, 200), MAP_FRAME_WIDTH, false);
            mMapName.SetAlignment(THTextAlignment.Center);
            AddComponent(mMapName);

            // The pips sit inside the frame's top-right corner: with the frame's right edge at 372
            // and top at 24, the items pip lands at (350, 32) and the area pip sits 2 pixels to
            // its right.
            mItemsCompleted = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/CompletionPip");
            mItemsCompleted.SetPosition(new Vector2(mMapFrame.GetBounds().Right - 22, mMapFrame.GetBounds().Top + FRAME_BORDER));
            mItemsCompleted.SetColor(Color.Yellow);
            AddComponent(mItemsCompleted);

            mAreaCompleted = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/CompletionPip");
            mAreaCompleted.SetPosition(new Vector2(mItemsCompleted.GetBounds().Right + 2, mItemsCompleted.GetBounds().Top));
            mAreaCompleted.SetColor(Color.Magenta);
            AddComponent(mAreaCompleted);

            AddComponent(mMapUI);
            Vector2 mapPos;
            // Centres the map in the frame, leaving out an 8-pixel strip at the bottom. A 160 by
            // 120 map lands at x 148 + (224 - 160) / 2 = 180 and y 24 + (192 - 8 - 120) / 2 = 56;
            // the int casts keep it on whole pixels.
            mapPos.X = (int)(MAP_FRAME_X + (MAP_FRAME_WIDTH - mMapUI.GetBounds().Width) * 0.5f);
            mapPos.Y = (int)(MAP_FRAME_Y + (MAP_FRAME_HEIGHT - 8 - mMapUI.GetBounds().Height) * 0.5f);
            mMapUI.SetPosition(mapPos);

            //
            // Build area overview maps
            //
            THSaveData save = THGame.mGame.GetCurrentSave();
            // Lowest bottom edge among the overview images; it stays 0 if the save has none of the
            // Area1 to Area9 maps, which puts the reminder prompts at the top.
            float mapBottom = 0;
            // Only the names Area1 to Area9 are looked up here, so no other area gets an overview
            // image.
            for (int i = 0; i < 9; ++i)
            {
                int nextAreaNumber = i + 1;
                THAutoMapData nextArea = save.GetAutoMap("Area" + nextAreaNumber);
                if (nextArea != null)
                {
                    THUITexturedQuad quad = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/AreaOverview" + nextAreaNumber);
                    // All overview images share one position, so they overlap, and
                    // UpdateAreaHighlight enables only the viewed area's image.
                    quad.SetPosition(new Vector2(OVERVIEW_X, OVERVIEW_Y));
                    mapBottom = Math.Max(mapBottom, quad.GetBounds().Bottom);
                    mOverviewMaps[i] = quad;
                    AddComponent(quad);
                }
            }

            // Reminders
            if (THInput.GamePadConnected())
            {
                mReminderButton1 = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponQuickSelect1));
                mReminderButton2 = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.WeaponQuickSelect2));
            }
            else
            {
                mReminderButton1 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.WeaponQuickSelect1).ToUpper(), Vector2.Zero, 64, false);
                mReminderButton2 = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.WeaponQuickSelect2).ToUpper(), Vector2.Zero, 64, false);
                mReminderButton1.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                mReminderButton2.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
            }

            // Button 1 sits just under the overviews, with its label 6 pixels to the right and the
            // label's position set 6 pixels above the button's bottom. Button 2 starts 2 pixels
            // below button 1 and repeats that layout.
            Vector2 textPos = new Vector2(OVERVIEW_X, mapBottom);
            mReminderButton1.SetPosition(textPos);
            textPos.X = mReminderButton1.GetBounds().Right + 6;
            textPos.Y = mReminderButton1.GetBounds().Bottom - 6;
            mReminderText1 = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("MAP_SET_REMINDER") + " 1", textPos, REMINDER_WIDTH, false);

            textPos = new Vector2(OVERVIEW_X, mReminderButton1.GetBounds().Bottom + 2);
            mReminderButton2.SetPosition(textPos);
            textPos.X = mReminderButton2.GetBounds().Right + 6;
            textPos.Y = mReminderButton2.GetBounds().Bottom - 6;
            mReminderText2 = new THTextBlock(THGame.mGame.GetFont6x6(), THGame.mGame.GetText().GetText("MAP_SET_REMINDER") + " 2", textPos, REMINDER_WIDTH, false);

            AddComponent(mReminderButton1);
            AddComponent(mReminderButton2);
            AddComponent(mReminderText1);
            AddComponent(mReminderText2);

            // Called only after the reminder components exist, because it sets their visibility.
            UpdateAreaHighlight();

            THUIComponent leftButton;
            THUIComponent rightButton;

            // Gamepad prompts are button icon textures; keyboard prompts are the bound key names,
            // upper-cased and drawn in the key colour. Both kinds are THUIComponents, so the
            // layout below treats them the same.
            if (THInput.GamePadConnected())
            {
                leftButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Left));
                rightButton = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
            }
            else
            {
                leftButton = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Left).ToUpper(), Vector2.Zero, 64, false);
                leftButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                rightButton = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right).ToUpper(), Vector2.Zero, 64, false);
                rightButton.SetColor(THGame.mGame.GetGameConstants().mKeyColor);
            }

            // Instructions text on bottom
            float instructionsY = (mBounds.Height) - 24;
            Vector2 leftPos = new Vector2(FRAME_BORDER, instructionsY);
            leftButton.SetPosition(leftPos);
            leftPos.X = leftPos.X + FRAME_BORDER + leftButton.GetBounds().Width;
            leftPos.Y = leftButton.GetBounds().Bottom - FRAME_BORDER;
            THTextBlock leftLabel = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("MAP_LEFT_LABEL"), leftPos, (int)mBounds.Width - OVERVIEW_X, false);
            leftLabel.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

            // The right button is right-aligned 8 pixels in from the window's right edge.
            Vector2 rightPos = new Vector2((mBounds.Width) - (FRAME_BORDER + rightButton.GetBounds().Width), instructionsY);
            rightButton.SetPosition(rightPos);
            // The right label is built at the origin first, so its measured width can place it 8
            // pixels left of the right button.
            THTextBlock rightLabel = new THTextBlock(THGame.mGame.GetFont8x8(), THGame.mGame.GetText().GetText("MAP_RIGHT_LABEL"), Vector2.Zero, (int)mBounds.Width - OVERVIEW_X, false);
            rightPos.X = rightPos.X - (rightLabel.GetBounds().Width + FRAME_BORDER);
            rightPos.Y = rightButton.GetBounds().Bottom - FRAME_BORDER;
            rightLabel.SetPosition(rightPos);
            rightLabel.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

            AddComponent(leftButton);
            AddComponent(leftLabel);
            AddComponent(rightButton);
            AddComponent(rightLabel);
        }

        /// <summary>
        /// Hides both pips first and re-shows them only if the viewed area qualifies, so pips from
        /// a previously viewed area never linger. It enables the overview of mCurrentArea and
        /// disables the rest. The reminder prompts show only when the viewed area is the area of
        /// the hero's current auto map.
        /// </summary>
        internal void UpdateAreaHighlight()
        {
            mItemsCompleted.SetVisible(false);
            mAreaCompleted.SetVisible(false);

            THSaveData save = THGame.mGame.GetCurrentSave();

            // Walks ids with integer values 0 through 8 and uses each as the index into
            // mOverviewMaps.
            for (THAreaMapEnum id = THAreaMapEnum.Area1; (int)id < 9; ++id)
            {
                THUITexturedQuad quad = mOverviewMaps[(int)id];
                if (quad != null)
                {
                    if (id == mCurrentArea)
                    {
                        quad.SetEnabled(true);

                        // Do items completion checkmarks
                        THAreaSaveData areaSave = save.GetAreaSaveData(id.ToString());
                        // Without area save data neither pip can be checked, so both stay hidden.
                        if (areaSave != null)
                        {
                            // Names of all items collected in the save. The items pip shows when
                            // every item the area lists is among them, which also holds when the
                            // area lists none.
                            HashSet<string> allItems = new HashSet<string>();
                            foreach (THItemRecord item in save.mItems)
                            {
                                allItems.Add(item.mName);
                            }

                            // Check items
                            if (areaSave.mItems.IsSubsetOf(allItems))
                            {
                                mItemsCompleted.SetVisible(true);
                            }

                            // Check map
                            THAutoMapData map = save.GetAutoMap(id.ToString());
                            // For example, an area whose save data counts 40 screens counts as
                            // complete once its auto map holds 40 or more.
                            if ((map != null) && (map.mScreenCount >= areaSave.mScreenCount))
                            {
                                mAreaCompleted.SetVisible(true);
                            }
                        }
                    }
                    else
                    {
                        quad.SetEnabled(false);
                    }
                }
            }

            // The hero's area is compared with the viewed one by name.
            if (save.GetCurrentAutoMap().mAreaName == mCurrentArea.ToString())
            {
                mReminderButton1.SetVisible(true);
                mReminderButton2.SetVisible(true);
                mReminderText1.SetVisible(true);
                mReminderText2.SetVisible(true);
            }
            else
            {
                mReminderButton1.SetVisible(false);
                mReminderButton2.SetVisible(false);
                mReminderText1.SetVisible(false);
                mReminderText2.SetVisible(false);
            }
        }

        /// <summary>
        /// Returns true when cancel or the Map action is pressed, asking the owner to close the
        /// window; every other path returns false. At most one action is handled per call, checked
        /// in this order: open confirmation, close, reminders, area paging.
        /// </summary>
        public bool GetInput(float elapsedFrames)
        {
            THSaveData save = THGame.mGame.GetCurrentSave();

            // Confirm message representing reminder being cleared
            if (mConfirmBox != null)
            {
                // The box is polled on each call. CONTINUE leaves it open and each other handled
                // result drops it. The method then returns false, so no other input is read that
                // frame.
                THMessageboxResult confirmResult = mConfirmBox.UpdateLoop(elapsedFrames);
                switch (confirmResult)
                {
                    case THMessageboxResult.NO:
                    case THMessageboxResult.CANCEL:
                        mConfirmBox = null;
                        break;
                    case THMessageboxResult.OK:
                        // Perform selection

                        THAutoMapData autoMap = save.GetCurrentAutoMap();
                        // On OK, the slot is cleared when the hero stands on its stored cell;
                        // otherwise it is moved to the hero's cell.
                        if (autoMap.GetReminders().Count != 0)
                        {
                            // Converts the hero's world position to a cell on the current auto
                            // map; reminders are stored as such cells.
                            Point mapPos = autoMap.GetMapPosition(THGame.GetGameplay().GetHero().GetPosition());

                            // Confirm
                            if (mapPos == autoMap.GetReminder(mLastReminderIndex))
                            {
                                // Clear reminder
                                autoMap.SetReminder(mLastReminderIndex, new Point(-1, -1));
                                THGame.mGame.mAudio.mGenericBackSound.Play();
                            }
                            else
                            {
                                // Confirm our reminder
                                autoMap.SetReminder(mLastReminderIndex, mapPos);
                                THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            }
                        }
                        
                        mConfirmBox = null;
                        break;

                    case THMessageboxResult.CLOSED:
                        mConfirmBox = null;
                        break;

                    case THMessageboxResult.CONTINUE:
                        break;
                }

                return false;
            }

            if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
            {
                return true;
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect1) || THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect2))
            {
                // Slot 1 wins when both quick-select actions are pressed together.
                mLastReminderIndex = 0;
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect2))
                {
                    mLastReminderIndex = 1;
                }

                THAutoMapData autoMap = save.GetCurrentAutoMap();
                // Reminders belong to the hero's current auto map, so they are only edited while
                // that map's area is on screen; otherwise the press is ignored.
                if (autoMap.mAreaName == mCurrentArea.ToString())
                {
                    // (-1, -1) marks an empty slot. An empty slot is filled at once with the
                    // hero's cell; an occupied one asks for confirmation first.
                    if (autoMap.GetReminder(mLastReminderIndex) == new Point(-1, -1))
                    {
                        // Place reminder
                        Point mapPos = autoMap.GetMapPosition(THGame.GetGameplay().GetHero().GetPosition());
                        autoMap.SetReminder(mLastReminderIndex, mapPos);
                        THGame.mGame.mAudio.mGenericConfirmSound.Play();
                    }
                    else
                    {
                        // Clear reminder
                        mConfirmBox = new THMessageBox(THGame.mGame.GetText().GetText("MAP_CLEAR_REMINDER"), THMessageBoxFlags.YES | THMessageBoxFlags.NO, THMessageBoxFlags.NO, THGame.mGame.mContent);
                        mConfirmBox.SetPlayCloseSound(false);
                        mConfirmBox.Initialize();
                        mConfirmBox.SkipTeletype();
                        mConfirmBox.Open(true);
                    }
                }
                return false;
            }
            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left) || THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
            {
                // Paging from the Secret area is refused with the invalid sound.
                if (mCurrentArea == THAreaMapEnum.Secret)
                {
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    return false;
                }

                THGame.mGame.mAudio.mGenericSelectSound.Play();
                string nextMap = null;
                THAutoMapData nextAutoMap = null;
                // Steps one area per pass until the save holds an auto map for the new area, so
                // areas without a map are skipped. Going below 0 wraps to Area9 and going above 8
                // wraps to Area1. For example, from Area2, pressing left with no Area1 map wraps
                // on to Area9. The loop ends only when an area with a map is reached.
                do
                {
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
                    {
                        mCurrentArea = mCurrentArea - 1;
                        if ((int)mCurrentArea < 0)
                        {
                            mCurrentArea = THAreaMapEnum.Area9;
                        }
                    }

                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
                    {
                        mCurrentArea = mCurrentArea + 1;
                        if ((int)mCurrentArea > 8)
                        {
                            mCurrentArea = THAreaMapEnum.Area1;
                        }
                    }

                    nextMap = mCurrentArea.ToString();
                    nextAutoMap = save.GetAutoMap(nextMap);
                } while (nextAutoMap == null);

                // Refreshes the pips, overview and reminder visibility for the new area before the
                // map itself is swapped.
                UpdateAreaHighlight();

                string nextMapName = THGame.mGame.GetText().GetText("NAME_" + nextMap);
                mMapName.SetText(nextMapName);

                // The map is shown and re-centred with the same formula as Initialize, since the
                // new map can differ in size.
                mMapUI.SetVisible(true);
                mMapUI.SetAutoMap(nextAutoMap);
                Vector2 mapPos;
                mapPos.X = (int)(MAP_FRAME_X + (MAP_FRAME_WIDTH - mMapUI.GetBounds().Width) * 0.5f);
                mapPos.Y = (int)(MAP_FRAME_Y + (MAP_FRAME_HEIGHT - 8 - mMapUI.GetBounds().Height) * 0.5f);
                mMapUI.SetPosition(mapPos);
            }

            return false;
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The confirmation is drawn after the window so it appears on top.
            base.Draw(spriteBatch);
            if (mConfirmBox != null)
            {
                mConfirmBox.Draw(spriteBatch);
            }
        }
    }
}
