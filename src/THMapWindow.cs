/*
 * Shows a pause-time map screen: a large map of one area inside an inner frame, a strip of
 * per-area overview pictures, two completion pips, two placeable reminder markers and left/right
 * prompts for paging between areas. The constructor picks the starting area from the save's
 * current auto map. Initialize must then run once to build and lay out the components, and it
 * pauses gameplay. Each frame the owner calls GetInput, which returns true when the window should
 * close; while a reminder-clear confirmation box is open, that box takes all input, and Draw
 * paints it over the window.
 */
namespace WelveRex
{
    internal class THMapWindow : THWindow
    {
        /// <summary>
        /// The map UI is created at the window's own origin; Initialize later moves it to the
        /// centre of the inner frame once its size is known.
        /// </summary>
        public THMapWindow(Microsoft.Xna.Framework.Content.ContentManager content, string frameSet, RectangleF bounds, bool startOpen) :
            base(content, frameSet, bounds, startOpen)
        {
            // The rollout rate is doubled, so this window opens and closes twice as fast as the
            // frame set's default.
            mWindowFrame.SetRolloutRate(mWindowFrame.GetRolloutRate() * 2.0f);
            mMapUI = new THMapUI(THGame.mGame.mContent, bounds.Location);
            string lAutoMapName = THGame.mGame.GetCurrentSave().GetCurrentAutoMapName();
            // Any current auto map whose name contains "Secret" maps to the single Secret area;
            // Secret disables left/right paging in GetInput.
            if (lAutoMapName.Contains("Secret"))
            {
                mCurrentArea = THAreaMapEnum.Secret;
            }
            else
            {
                // Other names must spell an enum member exactly, because Enum.Parse throws
                // ArgumentException on an unknown name.
                mCurrentArea = (THAreaMapEnum)System.Enum.Parse(typeof(THAreaMapEnum), lAutoMapName);
            }

            // The inner frame is fixed at (148, 24), 224 by 192, relative to this window; the map,
            // its name and the completion pips are all placed against this rectangle.
            mMapFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", (Microsoft.Xna.Framework.Rectangle)new RectangleF(MAP_FRAME_X, MAP_FRAME_Y, MAP_FRAME_WIDTH, MAP_FRAME_HEIGHT), true);
            AddComponent(mMapFrame);
        }

        /// <summary>
        /// Builds every child component, so it is to be called once after construction; calling it
        /// again would add a second set of components.
        /// </summary>
        internal void Initialize()
        {
            // Gameplay stays paused while the map is open.
            THGame.mGame.SetGameplayPaused(true);

            // Create all of our components
            // Map name           
            string mapNameText = THGame.mGame.GetText().GetText("NAME_" + THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName());
            // The area name sits along the bottom inside edge of the inner frame: its top is the
            // frame bottom minus one small-font line minus 4 pixels, and the block spans the frame
            // width with centred text.
            mMapName = new THTextBlock(THGame.mGame.GetSmallFont(), mapNameText, new Microsoft.Xna.Framework.Vector2(MAP_FRAME_X, (MAP_FRAME_Y + MAP_FRAME_HEIGHT) - THGame.mGame.GetSmallFont().GetLineHeight() - 4), MAP_FRAME_WIDTH, false);
            mMapName.SetAlignment(THTextAlignment.Center);
            AddComponent(mMapName);

            // Items completed
            mItemsCompleted = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/CompletionPip");
            // The yellow items pip sits 22 pixels left of the inner frame's right edge, below its
            // top border; the magenta area pip follows 2 pixels to its right. UpdateAreaHighlight
            // decides whether either is shown.
            mItemsCompleted.SetPosition(new Microsoft.Xna.Framework.Vector2(mMapFrame.GetBounds().Right - 22.0f, mMapFrame.GetBounds().Top + FRAME_BORDER));
            mItemsCompleted.SetColor(Microsoft.Xna.Framework.Color.Yellow);
            AddComponent(mItemsCompleted);

            // Area completed
            mAreaCompleted = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/CompletionPip");
            mAreaCompleted.SetPosition(new Microsoft.Xna.Framework.Vector2(mItemsCompleted.GetBounds().Right + 2.0f, mItemsCompleted.GetBounds().Top));
            mAreaCompleted.SetColor(Microsoft.Xna.Framework.Color.Magenta);
            AddComponent(mAreaCompleted);

            // Map
            AddComponent(mMapUI);
            Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2();
            // The map is centred horizontally in the inner frame and vertically in the frame minus
            // one border's height, with the results truncated to whole pixels; for example, a
            // 160-wide map gets X = 148 + (224 - 160) * 0.5 = 180.
            pos.X = (int)(MAP_FRAME_X + ((MAP_FRAME_WIDTH - mMapUI.GetBounds().Width) * .5f));
            pos.Y = (int)(MAP_FRAME_Y + ((MAP_FRAME_HEIGHT - FRAME_BORDER - mMapUI.GetBounds().Height) * .5f));
            mMapUI.SetPosition(pos);

            THSaveData lSaveData = THGame.mGame.GetCurrentSave();

            // Overview maps            
            float xMostBottom = 0;
            // Slot i holds the overview picture for "Area" + (i + 1), and it is filled only when
            // the save has an auto map for that area; the other slots stay null, and
            // UpdateAreaHighlight and GetInput skip them.
            for (int i = 0; i < 9; i++)
            {
                int iArea = i + 1;
                if (lSaveData.GetAutoMap("Area" + iArea) != null)
                {
                    THUITexturedQuad mapOverview = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Map/AreaOverview" + iArea);
                    // Every overview picture is placed at the same point (16, 32), so they
                    // overlap, and enabling or disabling them in UpdateAreaHighlight marks the
                    // area being viewed.
                    mapOverview.SetPosition(new Microsoft.Xna.Framework.Vector2(OVERVIEW_X, OVERVIEW_Y));
                    // Despite its name, xMostBottom tracks the lowest bottom edge among the
                    // overview pictures, so the reminder rows start directly below them; it stays
                    // 0 if no area has an auto map.
                    xMostBottom = System.Math.Max(xMostBottom, mapOverview.GetBounds().Bottom);
                    mOverviewMaps[i] = mapOverview;
                    AddComponent(mapOverview);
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
                mReminderButton1 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.WeaponQuickSelect1).ToUpper(), Microsoft.Xna.Framework.Vector2.Zero, 64, false);
                mReminderButton2 = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.WeaponQuickSelect2).ToUpper(), Microsoft.Xna.Framework.Vector2.Zero, 64, false);
                ((THTextBlock)mReminderButton1).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                ((THTextBlock)mReminderButton2).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
            }
            // Reminder prompts show a button icon with a gamepad connected and the bound key's
            // upper-cased name otherwise. Each label sits 6 pixels to the right of its prompt, and
            // its top is one small-font line above the prompt's bottom, so the label's baseline
            // lines up with the prompt's bottom.
            Microsoft.Xna.Framework.Vector2 reminderPos = new Microsoft.Xna.Framework.Vector2(OVERVIEW_X, xMostBottom);
            mReminderButton1.SetPosition(reminderPos);
            reminderPos.X = mReminderButton1.GetBounds().Right + 6.0f;
            reminderPos.Y = mReminderButton1.GetBounds().Bottom - THGame.mGame.GetSmallFont().GetLineHeight();
            mReminderText1 = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("MAP_SET_REMINDER") + " 1", reminderPos, REMINDER_WIDTH, false);

            // The second reminder row starts 2 pixels below the first prompt's bottom.
            reminderPos = new Microsoft.Xna.Framework.Vector2(OVERVIEW_X, mReminderButton1.GetBounds().Bottom + 2);
            mReminderButton2.SetPosition(reminderPos);
            reminderPos.X = mReminderButton2.GetBounds().Right + 6.0f;
            reminderPos.Y = mReminderButton2.GetBounds().Bottom - THGame.mGame.GetSmallFont().GetLineHeight();
            mReminderText2 = new THTextBlock(THGame.mGame.GetSmallFont(), THGame.mGame.GetText().GetText("MAP_SET_REMINDER") + " 2", reminderPos, REMINDER_WIDTH, false);

            AddComponent(mReminderButton1);
            AddComponent(mReminderButton2);
            AddComponent(mReminderText1);
            AddComponent(mReminderText2);

            // Needs the pips, the overview slots and the reminder components built above, since it
            // changes their visibility and enabled state.
            UpdateAreaHighlight();

            // Left and right toggles
            THUIRenderableComponent leftInput;
            THUIRenderableComponent rightInput;
            if (THInput.GamePadConnected())
            {
                leftInput = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Left));
                rightInput = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/Input/" + THGame.mGame.mInput.GetButtonIconFromAction(THInputActions.Right));
            }
            else
            {
                leftInput = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Left).ToUpper(), Microsoft.Xna.Framework.Vector2.Zero, 64, false);
                ((THTextBlock)leftInput).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
                rightInput = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.mInput.GetKeyTextFromAction(THInputActions.Right).ToUpper(), Microsoft.Xna.Framework.Vector2.Zero, 64, false);
                ((THTextBlock)rightInput).SetColor(THGame.mGame.GetGameConstants().mKeyColor);
            }
            // Each toggle prompt sits one border in from a bottom corner of the window. Its
            // label's top is the lower of the prompt's bottom and the inner bottom edge, minus one
            // medium-font line, so labels line up even when icon heights differ.
            float yInput = mBounds.Height - (FRAME_BORDER + leftInput.GetBounds().Height);
            Microsoft.Xna.Framework.Vector2 leftInputPos = new Microsoft.Xna.Framework.Vector2(FRAME_BORDER, yInput);
            leftInput.SetPosition(leftInputPos);
            leftInputPos.X += FRAME_BORDER + leftInput.GetBounds().Width;
            leftInputPos.Y = Microsoft.Xna.Framework.MathHelper.Min(leftInput.GetBounds().Bottom, mBounds.Height - FRAME_BORDER) - THGame.mGame.GetMediumFont().GetLineHeight();
            THTextBlock leftText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MAP_LEFT_LABEL"), leftInputPos, (int)mBounds.Width - 16, false);
            leftText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);
            yInput = mBounds.Height - (FRAME_BORDER + rightInput.GetBounds().Height);
            Microsoft.Xna.Framework.Vector2 rightInputPos = new Microsoft.Xna.Framework.Vector2(mBounds.Width - (FRAME_BORDER + rightInput.GetBounds().Width), yInput);
            rightInput.SetPosition(rightInputPos);
            // The right label is created at the origin only so its width can be measured; it is
            // then placed to the left of the right prompt, one border away.
            THTextBlock rightText = new THTextBlock(THGame.mGame.GetMediumFont(), THGame.mGame.GetText().GetText("MAP_RIGHT_LABEL"), Microsoft.Xna.Framework.Vector2.Zero, (int)mBounds.Width - 16, false);
            rightInputPos.X -= rightText.GetBounds().Width + FRAME_BORDER;
            rightInputPos.Y = Microsoft.Xna.Framework.MathHelper.Min(rightInput.GetBounds().Bottom, mBounds.Height - FRAME_BORDER) - THGame.mGame.GetMediumFont().GetLineHeight();
            rightText.SetPosition(rightInputPos);
            rightText.SetColor(THGame.mGame.GetGameConstants().mLabelColor);

            AddComponent(leftInput);
            AddComponent(leftText);
            AddComponent(rightInput);
            AddComponent(rightText);
        }

        /// <summary>
        /// Brings the overview pictures, completion pips and reminder rows up to date for
        /// mCurrentArea; it runs after Initialize builds the window and after every area change in
        /// GetInput.
        /// </summary>
        internal void UpdateAreaHighlight()
        {
            mItemsCompleted.SetVisible(false);
            mAreaCompleted.SetVisible(false);
            THSaveData lSaveData = THGame.mGame.GetCurrentSave();
            // The loop uses each enum value's integer as its slot in mOverviewMaps and its name as
            // the save-data key, and it stops before the value 9.
            for (THAreaMapEnum i = THAreaMapEnum.Area1; (int)i < 9; i++)
            {
                THUITexturedQuad curMap = mOverviewMaps[(int)i];
                if (curMap != null)
                {
                    // Only the viewed area's overview picture is enabled; the others that exist
                    // are disabled, so the viewed area stands out. While the Secret area is shown,
                    // none of them is enabled and both pips stay hidden.
                    if (i == mCurrentArea)
                    {
                        curMap.SetEnabled(true);

                        // Check for our completeness                
                        THAreaSaveData areaSaveData = lSaveData.GetAreaSaveData(i.ToString());
                        if (areaSaveData != null)
                        {
                            // The hero's item record names are gathered into a set so the area's
                            // item set can be tested with IsSubsetOf; an area that lists no items
                            // counts as complete.
                            System.Collections.Generic.HashSet<string> heroItems = new System.Collections.Generic.HashSet<string>();
                            foreach (THItemRecord itemRecord in lSaveData.mItems)
                            {
                                heroItems.Add(itemRecord.mName);
                            }
                            if (areaSaveData.mItems.IsSubsetOf(heroItems))
                            {
                                mItemsCompleted.SetVisible(true);
                            }

                            THAutoMapData lAutoMapData = lSaveData.GetAutoMap(i.ToString());
                            // The area pip needs both the area save data and an auto map, and
                            // shows once the number of screens mapped is at least the area's
                            // screen count.
                            if (lAutoMapData != null && lAutoMapData.mScreenCount >= areaSaveData.mScreenCount)
                            {
                                mAreaCompleted.SetVisible(true);
                            }
                        }
                    }
                    else
                    {
                        curMap.SetEnabled(false);
                    }
                }
            }

            // Reminders belong to the auto map the hero is in, so the reminder rows are shown only
            // while that area is the one displayed.
            if (lSaveData.GetCurrentAutoMap().mAreaName == mCurrentArea.ToString())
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
        /// Handles one frame of input and returns true only when Cancel or the Map action asks the
        /// window to close; every other path returns false.
        /// </summary>
        public bool GetInput(float elapsedFrames)
        {
            THSaveData lSaveData = THGame.mGame.GetCurrentSave();

            // While the confirmation box is open it receives all input, and the method returns
            // false before any other action is checked.
            if (mConfirmBox != null)
            {
                THMessageboxResult lResult = mConfirmBox.UpdateLoop(elapsedFrames);
                switch (lResult)
                {
                    case THMessageboxResult.OK:
                        {
                            THAutoMapData lCurAutoMap = lSaveData.GetCurrentAutoMap();
                            // The box asks whether to clear a reminder, and its YES option returns
                            // OK. The choice is checked against the hero's current map cell: if
                            // the reminder is already on that cell it is cleared to (-1, -1);
                            // otherwise it is moved to that cell.
                            if (lCurAutoMap.GetReminders().Count > 0)
                            {
                                Microsoft.Xna.Framework.Point lHeroPosInMaps = lCurAutoMap.GetMapPosition(THGame.GetGameplay().GetHero().GetPosition());
                                if (lHeroPosInMaps == lCurAutoMap.GetReminder(mLastReminderIndex))
                                {
                                    lCurAutoMap.SetReminder(mLastReminderIndex, new Microsoft.Xna.Framework.Point(-1, -1));
                                    THGame.mGame.mAudio.mGenericBackSound.Play();
                                }
                                else
                                {
                                    lCurAutoMap.SetReminder(mLastReminderIndex, lHeroPosInMaps);
                                    THGame.mGame.mAudio.mGenericConfirmSound.Play();
                                }
                            }
                            mConfirmBox = null;
                            break;
                        }
                    case THMessageboxResult.NO:
                    case THMessageboxResult.CANCEL:
                        mConfirmBox = null;
                        break;
                    case THMessageboxResult.CONTINUE:
                        break;
                    case THMessageboxResult.CLOSED:
                        mConfirmBox = null;
                        break;
                    default:
                        break;
                }

                // CONTINUE leaves the box open so it is updated again next frame; every other
                // result drops it.
                return false;
            }

            else if (THGame.mGame.mInput.CancelDepressed() || THGame.mGame.mInput.ActionDepressed(THInputActions.Map))
            {
                return true;
            }

            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect1) ||
                     THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect2))
            {
                // When both quick-select actions are pressed, the second reminder wins. The index
                // is kept in a field because a confirmation box may need it on a later frame.
                mLastReminderIndex = 0;
                if (THGame.mGame.mInput.ActionDepressed(THInputActions.WeaponQuickSelect2))
                {
                    mLastReminderIndex = 1;
                }

                THAutoMapData lCurAutoMap = lSaveData.GetCurrentAutoMap();
                // Reminders can only be placed while viewing the area the hero is in, since their
                // position comes from the hero's location.
                if (lCurAutoMap.mAreaName == mCurrentArea.ToString())
                {
                    // An empty reminder slot, (-1, -1), is filled at once with the hero's map
                    // cell. An occupied slot opens a yes/no box instead, with NO preselected,
                    // teletype skipped and no close sound, and the box's result is applied in the
                    // branch above.
                    if (lCurAutoMap.GetReminder(mLastReminderIndex) == new Microsoft.Xna.Framework.Point(-1, -1))
                    {
                        Microsoft.Xna.Framework.Point lHeroPosInMaps = lCurAutoMap.GetMapPosition(THGame.GetGameplay().GetHero().GetPosition());
                        lCurAutoMap.SetReminder(mLastReminderIndex, lHeroPosInMaps);
                        THGame.mGame.mAudio.mGenericConfirmSound.Play();
                    }
                    else
                    {
                        mConfirmBox = new THMessageBox(THGame.mGame.GetText().GetText("MAP_CLEAR_REMINDER"), THMessageBoxFlags.YES | THMessageBoxFlags.NO, THMessageBoxFlags.NO, THGame.mGame.mContent);
                        mConfirmBox.SetPlayCloseSound(false);
                        mConfirmBox.Initialize();
                        mConfirmBox.SkipTeletype();
                        mConfirmBox.Open(true);
                    }
                }
            }

            else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left) || THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
            {
                // Paging is refused while the Secret area is shown.
                if (mCurrentArea == THAreaMapEnum.Secret)
                {
                    //can't switch - we're showing just the secret map
                    THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    return false;
                }
                THGame.mGame.mAudio.mGenericSelectSound.Play();
                string lNextArea = null;
                THAutoMapData lNextMap = null;
                // Steps one area at a time in the pressed direction, wrapping from Area9 to Area1
                // and from below the first value to Area9, until it reaches an area that has an
                // auto map. Areas the save has not mapped are skipped.
                do
                {
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Left))
                    {
                        mCurrentArea = mCurrentArea - 1;
                        if (mCurrentArea < 0)
                        {
                            mCurrentArea = THAreaMapEnum.Area9;
                        }
                    }
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Right))
                    {
                        mCurrentArea = mCurrentArea + 1;
                        if (mCurrentArea > THAreaMapEnum.Area9)
                        {
                            mCurrentArea = THAreaMapEnum.Area1;
                        }
                    }

                    lNextArea = mCurrentArea.ToString();
                    lNextMap = lSaveData.GetAutoMap(lNextArea);
                } while (lNextMap == null);

                // After the switch, the highlight, the name, the map contents and its centring are
                // all redone, because the new map's size can differ from the old one.
                UpdateAreaHighlight();
                string mapNameText = THGame.mGame.GetText().GetText("NAME_" + lNextArea);
                mMapName.SetText(mapNameText);
                mMapUI.SetVisible(true);
                mMapUI.SetAutoMap(lNextMap);

                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2();
                pos.X = (int)(MAP_FRAME_X + ((MAP_FRAME_WIDTH - mMapUI.GetBounds().Width) * .5f));
                pos.Y = (int)(MAP_FRAME_Y + ((MAP_FRAME_HEIGHT - FRAME_BORDER - mMapUI.GetBounds().Height) * .5f));
                mMapUI.SetPosition(pos);
            }

            return false;
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // The confirmation box is not a child component, so it is drawn here after the window
            // so that it appears on top.
            if (mConfirmBox != null)
            {
                mConfirmBox.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Pixel layout values, relative to the window's top-left corner.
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

        THMapUI mMapUI;
        THWindowFrame mMapFrame;
        /// <summary>
        /// One slot per area, indexed as described in Initialize; a null slot means the save has no
        /// auto map for that area.
        /// </summary>
        THUITexturedQuad[] mOverviewMaps = new THUITexturedQuad[9];
        THAreaMapEnum mCurrentArea;
        THTextBlock mMapName;
        THUIComponent mReminderButton1;
        THUIComponent mReminderButton2;
        THTextBlock mReminderText1;
        THTextBlock mReminderText2;
        THUITexturedQuad mItemsCompleted;
        THUITexturedQuad mAreaCompleted;

        THMessageBox mConfirmBox;
        /// <summary>
        /// Set to 0 or 1 when a quick-select action is pressed; it tells the confirmation handling
        /// which reminder to clear or move.
        /// </summary>
        int mLastReminderIndex;
    }
}
