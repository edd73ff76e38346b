/*
 * Builds and drives the in-game heads-up display: health, breath, drone and bomb bars, the
 * equipped-weapon frame with its quick-select badge, a timed hint line, a scrolling 24x24 minimap,
 * and extra randomizer text (seed, last item collected, per-area screen and item percentages). The
 * constructor loads every widget once and places it on fixed screen coordinates. Each frame,
 * Update reads the current save, the hero and the drone, restacks the bars, counts down the hint
 * and last-item timers, and recomputes the randomizer percentages and minimap offset. Draw then
 * renders the result. UpdateSelectedItems rebuilds the weapon icons and is called separately
 * whenever the weapon or item list changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using WelveRex;
using WelveRex.Source.Engine;

namespace WelveRex
{
  class THHUD
  {
    // area count HUD elements
    public int[] mCurrentAreaItemCount = new int[12];
    /// <summary>
    /// Totals per area, indexed by the integer value of THAreaMapEnum. GetAreaScreenCounts fills
    /// the totals and the current screen counts, and GetItemCounts fills the current item counts;
    /// the two pairs are divided in Update to get percentages.
    /// </summary>
    public int[] mTotalAreaItemCount = new int[12];
    public int[] mCurrentAreaScreenCount = new int[12];
    public int[] mTotalAreaScreenCount = new int[12];
    private THTextBlock mScreenCountText;
    private THTextBlock mItemCountText;
    /// <summary>
    /// Area whose automap is current, parsed from the automap name in GetItemCounts and used by
    /// Update to index the count arrays.
    /// </summary>
    public THAreaMapEnum current_index;

    public THHealthBarUI mTraceHealthBarUI;
    public THHealthBarUI mBreathUI;
    public THHealthBarUI mDroneHealthBarUI;
    public THHealthBarUI mBombBarUI;
    public THGlitchRayUI mGlitchRayUI;
    public THWallTeleportUI mWallTeleportUI;
    public THMapUI mMapUI;
    private THSpeedrunUI mSpeedRunUI;
    private THConsoleUI mConsoleUI;
    private Texture2D[] mQuickSelect;
    private ContentManager mContent;
    private RasterizerState mRasterizerState;

    private bool mVisible = true;
    private THTextBlock mHintTextBlock;
    private string mHintText = "";

    //Rando Text Blocks
    private THTextBlock mSeedLabel;
    private THTextBlock mSeedText;
    /// <summary>
    /// Pairs each label block with the block showing its value. The seed label and seed value are
    /// the only pair added here.
    /// </summary>
    Dictionary<THTextBlock, THTextBlock> mLabelToText = new Dictionary<THTextBlock, THTextBlock>();
    List<THTextBlock> mLabels = new List<THTextBlock>(); //so we can have manual padding to the label lengths

    //real values for rando HUD elements
    public static Vector2 HINT_POS = new Vector2(0, 32);
    /// <summary>
    /// Top-left corner of the seed label when it is left-aligned; the label and value are placed
    /// from here to the right.
    /// </summary>
    public static Vector2 SEED_POS = new Vector2(24, 260); //this is the leftside seed pos
    /// <summary>
    /// Right edge at which the seed label and value end when right alignment is chosen; Update
    /// subtracts their combined width from this X.
    /// </summary>
    public static Vector2 SEED_POS_RIGHT = new Vector2(456, 260); //both these vectors need to be changed with SEED_POS
    public static Vector2 TRACE_HEALTH_BAR_POS = new Vector2(24, 24);
    public static Vector2 DRONE_HEALTH_BAR_POS = new Vector2(24, 32);
    public static Vector2 BOMB_BAR_POS = new Vector2(24, 32);

    public static Vector2 MAP_POS = new Vector2(432, 24);
    /// <summary>
    /// 24x24 window the minimap is clipped to, at (432, 24). It serves as both the scissor
    /// rectangle in Draw and the reference for centring the player in Update.
    /// </summary>
    public static RectangleF MAP_CLIP_RECT = new RectangleF(MAP_POS.X, MAP_POS.Y, 24, 24);

    private static RectangleF LAST_WEAPON_BOUNDS = new RectangleF(366, 21, 32, 32);
    private static RectangleF CURRENT_WEAPON_BOUNDS = new RectangleF(396, 21, 32, 32);
    /// <summary>
    /// Frame drawn around the minimap, 6 pixels wider on every side than the clip window: (426, 18,
    /// 36, 36).
    /// </summary>
    private static RectangleF MAP_FRAME_BOUNDS = new RectangleF(MAP_POS.X - 6, MAP_POS.Y - 6, 36, 36);

    private const float HINT_FADE_DURATION = 0.0f;

    private THWindowFrame mEquippedWeaponFrame;
    private THWindowFrame mLastWeaponFrame;

    private THSprite mLastObtainedWeapon;
    private THWindowFrame mMapFrame;

    private THSprite mSelectedWeaponSprite;
    private THUITexturedQuad mLockedQuad;

    /// <summary>
    /// Frames left before the hint text is hidden; SetHintText sets it and Update counts it down.
    /// </summary>
    private float mHintTicks = 0.0f;

    /// <summary>
    /// Frames left before the last-obtained-item frame is hidden in randomizer mode; SetLastItem
    /// sets it to 600.
    /// </summary>
    private float mLastItemTicks = 0.0f;

    private THSaveData mSaveData;
    /// <summary>
    /// Index into the save's item list of the item shown in the last-item frame, set by
    /// UpdateSelectedItems.
    /// </summary>
    private int mPreviousItemCount;
    private int mCurrentItemCount;

    public THHUD(ContentManager content, THSaveData saveData)
    {
      mContent = content;
      mSaveData = saveData;

      // The bar maxima passed here (100 for health, breath and drone, 1 for bombs) are only
      // starting values; Update passes the real current and maximum values to every bar each
      // frame.
      mTraceHealthBarUI = new THHealthBarUI(content, "HealthFG", "HealthBG", 100.0f, TRACE_HEALTH_BAR_POS);
      // The breath bar and drone bar start at the same point. Update moves the drone and bomb bars
      // down so they never overlap the breath bar while it shows.
      mBreathUI = new THHealthBarUI(content, "BreathFG", "HealthBG", 100.0f, DRONE_HEALTH_BAR_POS);
      mDroneHealthBarUI = new THHealthBarUI(content, "DroneHealthFG", "HealthBG", 100.0f, DRONE_HEALTH_BAR_POS);
      mBombBarUI = new THHealthBarUI(content, "BombFG", "BombBG", 1.0f, BOMB_BAR_POS);
      mBombBarUI.EnableDropShadow(false);
      mBombBarUI.EnableEndCaps(false);
      // The bomb bar starts disabled and without shadow or end caps. Draw shows it only once the
      // save allows at least one glitch bomb.
      mBombBarUI.SetEnabled(false);


      mSpeedRunUI = new THSpeedrunUI(this, saveData, true);

      mGlitchRayUI = new THGlitchRayUI(content, this);
      mConsoleUI = new THConsoleUI(this);

      mWallTeleportUI = new THWallTeleportUI(content, this);

      mHintTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), mHintText, HINT_POS, 480, false);
      mHintTextBlock.SetAlignment(THTextAlignment.Center);
      mHintTextBlock.SetVisible(false);
      mHintTextBlock.SetTextEffects(THTextEffectsEnum.OUTLINE);

      mMapUI = new THMapUI(THGame.mGame.mContent, MAP_POS);

      mEquippedWeaponFrame = new THWindowFrame(THGame.mGame.mContent, "FrameEquipped", CURRENT_WEAPON_BOUNDS, true);

      mLockedQuad = new THUITexturedQuad(THGame.mGame.mContent, "Art/Textures/UI/HUD/LockPosition");
      // By default the lock icon sits just left of the equipped-weapon frame and is centred on it
      // vertically. For example, with a 10x8 icon it lands at X 396 - 10 = 386 and Y 37 - 4 = 33.
      Vector2 lockPos = new Vector2(CURRENT_WEAPON_BOUNDS.X, CURRENT_WEAPON_BOUNDS.Center.Y);
      lockPos.X -= mLockedQuad.GetBounds().Width;
      lockPos.Y -= (int)(mLockedQuad.GetBounds().Height / 2.0f);

      // Randomizer saves get the last-item frame, the seed text and the percentage counters. These
      // fields stay null in other saves, so every use of them below sits behind an mIsRandomizer
      // check.
      if (THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        mLastWeaponFrame = new THWindowFrame(THGame.mGame.mContent, "FrameLast", LAST_WEAPON_BOUNDS, true);

        // In randomizer mode the lock icon moves to the right of the map frame's left edge, to X
        // 426 + icon width + 20.
        lockPos.X = MAP_FRAME_BOUNDS.X + mLockedQuad.GetBounds().Width + 20;


        //sets up the randomizer only text on the HUD
        if (THGame.mGame.GetSettingsData().mShowSeed)
          {
            // The label uses the small font for Japanese text and the UI font otherwise; the seed
            // value below always uses the UI font.
            THFont font = (THGame.mGame.GetSettingsData().mLanguage == THLanguageOption.Japanese)
            ? THGame.mGame.GetSmallFont() : THGame.mGame.GetUIFont();


            mSeedLabel = new THTextBlock(font, THGame.mGame.GetText().GetText("SEED_HUD"), SEED_POS,
            480, false);
            mSeedLabel.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mSeedLabel.SetEffectOffset(1);

            Vector2 textOffsetFromFrame = SEED_POS;
            // The value starts where the label ends. For example, a 40-pixel label puts the value
            // at X 24 + 40 = 64.
            textOffsetFromFrame.X = SEED_POS.X + mSeedLabel.GetBounds().Width;

            mSeedText = new THTextBlock(THGame.mGame.GetUIFont(), "0",
            textOffsetFromFrame, 480, false);
            // The seed value is coloured by the randomizer difficulty of the current save.
            mSeedText.SetColor(GetDifficultyColor());
            mSeedText.SetTextEffects(THTextEffectsEnum.OUTLINE);
            mSeedText.SetEffectOffset(1);

            mLabels.Add(mSeedLabel);
            mLabelToText[mSeedLabel] = mSeedText;


            // This alignment setting is applied again in Update, which recomputes both positions
            // each frame for right alignment.
            if (THGame.mGame.GetSettingsData().mSeedAlignLeft)
            {mSeedLabel.SetAlignment(THTextAlignment.Left);}
            else
            {mSeedLabel.SetAlignment(THTextAlignment.Right);}

            mSeedLabel.SetVisible(true);
          }

        Vector2 hudscreenprintPos = new Vector2(MAP_FRAME_BOUNDS.X , MAP_FRAME_BOUNDS.Y - 8);
        // Screen percentage sits 8 pixels above the map frame and is centred across its 36-pixel
        // width.
        mScreenCountText = new THTextBlock(THGame.mGame.GetUIFont(), "0%", hudscreenprintPos, (int)MAP_FRAME_BOUNDS.Width, false);
        mScreenCountText.SetAlignment(THTextAlignment.Center);
        mScreenCountText.SetColor(Color.White);
        mScreenCountText.SetTextEffects(THTextEffectsEnum.OUTLINE);
        mScreenCountText.SetEffectOffset(1);
        mScreenCountText.SetVisible(THGame.mGame.GetSettingsData().mEnablePercent);

        // Item percentage sits at the same height, centred over the equipped-weapon frame.
        Vector2 itemprintPos = new Vector2(CURRENT_WEAPON_BOUNDS.X, MAP_FRAME_BOUNDS.Y - 8);
        mItemCountText = new THTextBlock(THGame.mGame.GetUIFont(), "0%", itemprintPos, (int)CURRENT_WEAPON_BOUNDS.Width, false);
        mItemCountText.SetAlignment(THTextAlignment.Center);
        mItemCountText.SetColor(Color.White);
        mItemCountText.SetTextEffects(THTextEffectsEnum.OUTLINE);
        mItemCountText.SetEffectOffset(1);
        mItemCountText.SetVisible(THGame.mGame.GetSettingsData().mEnablePercent);

      }
      mLockedQuad.SetPosition(lockPos);

      mQuickSelect = new Texture2D[10];

      for (int i = 0; i < 10; i++)
      {
        // Loads the ten badges QuickSelect1 to QuickSelect10; entry i is the badge for
        // quick-select slot i, drawn in Draw.
        mQuickSelect[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect" + (i + 1));
      }

      mMapFrame = new THWindowFrame(THGame.mGame.mContent, "FrameInner", MAP_FRAME_BOUNDS, true);

      // Enables the scissor test so that the minimap drawn with this state in Draw is cut to the
      // rectangle set on the graphics device.
      mRasterizerState = new RasterizerState()
      {
        CullMode = CullMode.None,
        ScissorTestEnable = true
      };
    }


    /// <summary>
    /// Counts how many items in the current area's item list are among the items the save has
    /// collected, and stores the count for that area. Names are matched through a set, so each
    /// entry of the area list counts at most once per name match. For example, collected {A, B, C}
    /// and area list [A, D, C] give 2.
    /// </summary>
    public void GetItemCounts()
    {
       // this is mainly a delta check: we only want to act on a NEW get
      // 1. create seen items hashset
      // 2. get name of current automap file (i.e. "Area10") to use as key for saveData.mAreaSaveData
      // 3. create the area save data use it, specifically its mItems list of strings
      // 4. get count of matches between set and list
      HashSet<string> itemSet = new HashSet<string>();
      string currentAutoMap = mSaveData.GetCurrentAutoMapName();

      THAreaSaveData areaSaveData = mSaveData.GetAreaSaveData(currentAutoMap); // so it stops getting the weird next area items

      foreach(var item in mSaveData.mItems)
      {
        itemSet.Add(item.mName);
      }

      int totalItems = 0;

        // Parses the automap name as an area value. Values above 8 return before counting, so
        // their entry in mCurrentAreaItemCount stays unchanged.
        current_index = (THAreaMapEnum)Enum.Parse(typeof(THAreaMapEnum), currentAutoMap);
		if ((int)current_index > 8)
		{
       		return;
   		} 
    foreach(string item in areaSaveData.mItems)
      {
        if(itemSet.Contains(item) == true)
        {
          totalItems++;
        }
      }
      // Writes the count only when it differs from the stored value, so an unchanged area leaves
      // the array as it is.
      if (mCurrentAreaItemCount[(int)current_index] != totalItems)
        {
          mCurrentAreaItemCount[(int)current_index] = totalItems;
        }

    }
    /// <summary>
    /// For each area value up to 8, copies the area's total item count, total screen count and
    /// visited screen count into the arrays. Areas with no automap in the save are skipped and keep
    /// their earlier values.
    /// </summary>
    public void GetAreaScreenCounts()
    {
      for (THAreaMapEnum i = THAreaMapEnum.Area1; (int)i < 9; i++)
      {
        THAreaSaveData totalScreenCount = mSaveData.GetAreaSaveData(i.ToString());
        THAutoMapData curMap = mSaveData.GetAutoMap(i.ToString());
        if(curMap != null)
        {
          mTotalAreaItemCount[(int)i] = totalScreenCount.mItems.Count;
          mCurrentAreaScreenCount[(int)i] =  curMap.mScreenCount;
          mTotalAreaScreenCount[(int)i] = totalScreenCount.mScreenCount;
        }
      }
    }
    public THGlitchRayUI GetGlitchRayUI()
    {
      return mGlitchRayUI;
    }

    public THWallTeleportUI GetWallTeleportUI()
    {
      return mWallTeleportUI;
    }

    public THConsoleUI GetConsoleUI()
    {
      return mConsoleUI;
    }

    public bool GetVisible()
    {
      return mVisible;
    }

    internal void SetVisible(bool onoff)
    {
      mVisible = onoff;
    }

    /// <summary>
    /// Rebuilds the equipped-weapon icon and, in randomizer mode, the last-obtained-item icon. It
    /// reads the hero, the current weapon and the save's item list.
    /// </summary>
    internal void UpdateSelectedItems()
    {


      THItemData itemData = null;

      // When Trace is the active hero, the icon shows the save's current weapon; for any other
      // hero it shows the DroneDrill item.
      if ((THGame.GetGameplay().GetHero() == THGame.GetGameplay().GetTrace()))
      {
        itemData = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mCurrentWeapon);
      }
      else
      {
        itemData = THGame.mGame.GetItemFactory().GetItemData("DroneDrill");
      }

      if (itemData != null && !THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        // Outside randomizer mode, a known weapon gets a fresh sprite playing its icon animation,
        // offset by (16, 23) from the equipped frame's position.
        mSelectedWeaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(),
          THGame.mGame.GetItemFactory().GetDefaultTexture());

        mSelectedWeaponSprite.PlayAnimation(itemData.mIconAnimation, true);

        Vector2 position = mEquippedWeaponFrame.GetPosition();
        position += new Vector2(16, 23);
        mSelectedWeaponSprite.SetPosition(position);
      }



      // Once the save holds any items, the sprite is replaced again. It is shown at the same
      // offset when item data was found and hidden otherwise, so Draw can still draw the frame
      // without an icon.
      if (THGame.mGame.GetCurrentSave().mItems.Count > 0)
      {


        mSelectedWeaponSprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(),
          THGame.mGame.GetItemFactory().GetDefaultTexture());

        if (itemData != null)
        {
          mSelectedWeaponSprite.PlayAnimation(itemData.mIconAnimation, true);

          Vector2 position = mEquippedWeaponFrame.GetPosition();
          position += new Vector2(16, 23);
          mSelectedWeaponSprite.SetPosition(position);
          mSelectedWeaponSprite.SetVisible(true);
        }
        else
        {
          mSelectedWeaponSprite.SetVisible(false);
        }
      }



      if (THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        THGame.GetGameplay().GetCurrentArea();
        THGame.GetGameplay().GetCurrentRoom();



      // The last item in the save's list is treated as the most recently obtained one. For
      // example, with 5 items, index 4 is shown.
      mCurrentItemCount = THGame.mGame.GetCurrentSave().mItems.Count;


      mPreviousItemCount = mCurrentItemCount - 1;

        THItemData lastItemCollected = null;

        // With an empty list the index would be -1, so lookup happens only when at least one item
        // exists.
        if (THGame.mGame.GetCurrentSave().mItems.Count > 0)
        {
          lastItemCollected = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mItems[mPreviousItemCount].mName);
        }

        if (lastItemCollected != null)
        {
          mLastObtainedWeapon = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(),
            THGame.mGame.GetItemFactory().GetDefaultTexture());

          mLastObtainedWeapon.PlayAnimation(lastItemCollected.mIconAnimation, true);

          // Uses the same (16, 23) offset as the equipped icon, measured from the last-item frame.
          Vector2 position = mLastWeaponFrame.GetPosition();
          position += new Vector2(16, 23);
          mLastObtainedWeapon.SetPosition(position);
          // Shows the frame and restarts its 600-frame display timer.
          SetLastItem();

          mPreviousItemCount = mCurrentItemCount;

        }

      }
    }

    /// <summary>
    /// Shows text in the centred outlined hint line at full opacity for the given number of frames;
    /// Update hides it when the count reaches zero.
    /// </summary>
    internal void SetHintText(string text, float duration)
    {
      mHintTextBlock.SetText(text);
      mHintTextBlock.SetVisible(true);
      mHintTextBlock.SetAlpha(1.0f);
      mHintTicks = duration;
    }

    /// <summary>
    /// Makes the last-item frame and icon visible at full opacity. Requires mLastObtainedWeapon to
    /// have been created by UpdateSelectedItems first.
    /// </summary>
    internal void SetLastItem()
    {
      mLastWeaponFrame.SetVisible(true);
      mLastObtainedWeapon.SetVisible(true);
      mLastWeaponFrame.SetAlpha(1.0f);
      mLastItemTicks = 600.0f;
    }

    /// <summary>
    /// Draws the render frame rate at the top-left corner of the title-safe area, within its own
    /// Begin/End batch.
    /// </summary>
    private void DrawFPS(SpriteBatch spriteBatch)
    {
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone);
      Rectangle safe = THGame.mGame.GraphicsDevice.Viewport.TitleSafeArea;

      Vector2 screenPosition = new Vector2(safe.X, safe.Y);
      Vector2 screenCenter = new Vector2(safe.X + safe.Width / 2.0f, safe.Y + safe.Height / 2.0f);

      string debugString = "FPS: " + THGame.mGame.GetRenderFPS().ToString();
      DrawShadowedString(spriteBatch, THGame.mGame.GetMediumFont(), debugString, screenPosition, Color.White);
      spriteBatch.End();
    }

    /// <summary>
    /// Draws the text in black one pixel down and to the right first, then in the given colour on
    /// top, so the black copy reads as a drop shadow.
    /// </summary>
    internal void DrawShadowedString(SpriteBatch spriteBatch, THFont font, string value, Vector2 position, Color color)
    {
      Vector2 shadowPosition = position + new Vector2(1.0f, 1.0f);
      font.DrawLine(spriteBatch, value, shadowPosition, value.Length, Color.Black);
      font.DrawLine(spriteBatch, value, position, value.Length, color);
    }

    internal void DrawString(SpriteBatch spriteBatch, THFont font, string value, Vector2 position, Color color)
    {
      font.DrawLine(spriteBatch, value, position, value.Length, color);
    }

    /// <summary>
    /// Per-frame layout and state refresh. It must run before Draw, since Draw uses the positions,
    /// texts and visibility set here.
    /// </summary>
    internal void Update(float elapsedFrames)
    {
      THTrace trace = THGame.GetGameplay().GetTrace();
      THDrone drone = THGame.GetGameplay().GetDrone();

      mTraceHealthBarUI.SetHP(THGame.mGame.GetCurrentSave().GetHitPoints(),
        THGame.mGame.GetCurrentSave().GetMaxHitPoints());

      mBreathUI.SetHP(trace.GetBreathPoints(), trace.GetMaxBreathPoints());
      mBombBarUI.SetHP(THGame.mGame.GetCurrentSave().GetGlitchBombs(), THGame.mGame.GetCurrentSave().GetMaxGlitchBombs());

      mDroneHealthBarUI.SetHP(drone.GetHitPoints(), drone.GetMaxHitPoints());
      // The drone and bomb bars start from their base Y of 32 and are pushed down 8 pixels for
      // each bar shown above them.
      Vector2 droneBarPos = DRONE_HEALTH_BAR_POS;

      Vector2 bombBarPos = BOMB_BAR_POS;

      // The breath bar shows whenever breath is below maximum, so both lower bars drop to Y 40.
      if (trace.GetBreathPoints() < trace.GetMaxBreathPoints())
      {
        droneBarPos.Y += 8;
        bombBarPos.Y += 8;
      }
      mDroneHealthBarUI.SetPosition(droneBarPos);

      // The drone bar shows while the drone is the active hero or damaged; only the bomb bar moves
      // for it. With breath and drone both showing, the bomb bar ends at Y 48.
      if (drone.GetIsActiveHero() || drone.GetHitPoints() < drone.GetMaxHitPoints())
      {
        bombBarPos.Y += 8;
      }
      mBombBarUI.SetPosition(bombBarPos);

      // Speedrun timers sit under the bar stack: left text starts at 24 + 12 = 36 and gains 8 for
      // each of the breath, drone and bomb bars that shows, and right text sits at Y 24 + 36 = 60.
      if (THGame.mGame.GetCurrentSave().mIsSpeedRun)
      {
        Vector2 leftPos = TRACE_HEALTH_BAR_POS;
        Vector2 rightPos = leftPos;
        leftPos.Y += 12;
        if (trace.GetBreathPoints() < trace.GetMaxBreathPoints())
        {
          leftPos.Y += 8;
        }

        if (drone.GetIsActiveHero() || drone.GetHitPoints() < drone.GetMaxHitPoints())
        {
          leftPos.Y += 8;
        }

        if (THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() > 0)
        {
          leftPos.Y += 8;
        }

        rightPos.Y += 36;

        mSpeedRunUI.SetLeftPosition(leftPos);
        mSpeedRunUI.SetRightPosition(rightPos);
        mSpeedRunUI.Update(elapsedFrames);
      }

      // The enabled state of the health, breath and drone bars follows whether music is currently
      // playing.
      mTraceHealthBarUI.SetEnabled(THGame.mGame.mAudio.IsMusicPlaying());
      mBreathUI.SetEnabled(THGame.mGame.mAudio.IsMusicPlaying());
      mDroneHealthBarUI.SetEnabled(THGame.mGame.mAudio.IsMusicPlaying());

      // Counts the hint timer down by the elapsed frames. When it reaches or passes zero it is
      // clamped to zero and the hint is hidden.
      if (mHintTicks >= 0.0f)
      {
        mHintTicks -= elapsedFrames;
        if (mHintTicks <= 0.0f)
        {
          mHintTicks = 0.0f;
          mHintTextBlock.SetVisible(false);
        }
        else if (mHintTicks < HINT_FADE_DURATION)
        {
          // The alpha is the fraction of the fade window left, applied only while the timer is
          // inside that window.
          float alpha = mHintTicks / HINT_FADE_DURATION;
          mHintTextBlock.SetAlpha(alpha);
        }
      }

      // The last-item timer runs only in randomizer saves that hold items. At zero the frame and
      // icon are hidden, matching the ticks > 0 test in Draw.
      if (THGame.mGame.GetCurrentSave().mIsRandomizer && THGame.mGame.GetCurrentSave().mItems.Count > 0
        && mLastItemTicks >= 0.0f)
      {
        mLastItemTicks -= elapsedFrames;
        if (mLastItemTicks <= 0.0f)
        {
          mLastItemTicks = 0.0f;
          mLastWeaponFrame.SetVisible(false);
          mLastObtainedWeapon.SetVisible(false);
        }
        else if (mLastItemTicks < HINT_FADE_DURATION)
        {
          float alpha = mLastItemTicks / HINT_FADE_DURATION;
          mLastWeaponFrame.SetAlpha(alpha);
        }
      }

      mHintTextBlock.Update(elapsedFrames);

      mGlitchRayUI.Update(elapsedFrames);

      mWallTeleportUI.Update(elapsedFrames);

      mConsoleUI.Update(elapsedFrames);

      // Update the layout of anything relevant to randomizer.
      THSaveData savedata = THGame.mGame.GetCurrentSave(); //for refering to in the if statement

      if (THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        //randomizer only HUD text
        if (THGame.mGame.GetSettingsData().mShowSeed)
          {
            mSeedText.SetText(savedata.mRandomizerSeed);

            if (THGame.mGame.GetSettingsData().mSeedAlignLeft)
            {mSeedLabel.SetPosition(SEED_POS);}
            else
            {
              // Right alignment places the label so that label and value together end at
              // SEED_POS_RIGHT.X. For example, a 30-pixel label and a 50-pixel value put the label
              // at 456 - 80 = 376 and the value at 406.
              float totalwidth = mSeedLabel.GetBounds().Width + mSeedText.GetBounds().Width;
              Vector2 textOffsetRight = new Vector2(SEED_POS_RIGHT.X - totalwidth, SEED_POS_RIGHT.Y);
              mSeedLabel.SetPosition(textOffsetRight);
              textOffsetRight.X += mSeedLabel.GetBounds().Width;
              mSeedText.SetPosition(textOffsetRight);
            }

            mSeedLabel.Update(elapsedFrames);
            mSeedText.Update(elapsedFrames);
          }

          // Area totals are refreshed before the item count, because both percentages below index
          // the arrays with current_index as set by GetItemCounts.
          if (THGame.mGame.GetSettingsData().mEnablePercent)
          {
            GetAreaScreenCounts();
            GetItemCounts();


            // Area10 shows empty counters instead of percentages.
            if (current_index == THAreaMapEnum.Area10)
            {
                mScreenCountText.SetText("");
                mItemCountText.SetText("");
            }
            else
            {


            // Percentages are floored, and a zero total gives 0 instead of dividing by zero, which
            // throws for decimal. For example, 7 of 20 screens gives 35%, and 2 of 3 gives 66%
            // since 66.67 is floored.
            decimal screenCountUpdate = mTotalAreaScreenCount[(int)current_index] == 0 ? 0 :
                                        Math.Floor((decimal)mCurrentAreaScreenCount[(int)current_index] /
                                                             mTotalAreaScreenCount[(int)current_index] * 100);

            mScreenCountText.SetText(screenCountUpdate.ToString() + "%");

            decimal itemCountUpdate = mTotalAreaItemCount[(int)current_index] == 0 ? 0 :
                                      Math.Floor((decimal)mCurrentAreaItemCount[(int)current_index] /
                                                          mTotalAreaItemCount[(int)current_index] * 100);

            mItemCountText.SetText(itemCountUpdate.ToString() + "%");
        }
            mItemCountText.Update(elapsedFrames);
            mScreenCountText.Update(elapsedFrames);
          }
      }


      // Sets the save's current automap on the minimap every frame before updating it, so an area
      // change shows at once.
      mMapUI.SetAutoMap(THGame.mGame.GetCurrentSave().GetCurrentAutoMap());

      mMapUI.Update(elapsedFrames);

      // Get the position of the player on the minimap
      Vector2 traceLoc = mMapUI.Get_Relative_Player_Location();

      // shift to new position of the minimap clipper. it is the hidden focus of the minimap
      // (since it is only 24x24 in size, mMapUI will see it's new position, not it's hardcoded original position)
      // The point offset would be calulated via subtraction, but is bad because of rounding errors
      Vector2 minimapcurrent = MAP_CLIP_RECT.Location + traceLoc; //the current pos of the player playing(mapUI -> getpositon)
      // The clip window's centre is (444, 36); the goal is to move the map until the player's
      // point lands there.
      Vector2 minimaporigin = MAP_CLIP_RECT.Center; //the original center of the minimap
      // The offset is how far the player's point is from the centre. For example, traceLoc (30.6,
      // 12) gives point (462.6, 36) and an offset of (18.6, 0).
      Vector2 minimapmovement = minimapcurrent - minimaporigin;

      // remove decimals caused by subtraction
      minimapmovement.X = (int) minimapmovement.X;
      // Offsets are truncated to whole pixels, so (18.6, 0) becomes (18, 0).
      minimapmovement.Y = (int) minimapmovement.Y;

      // Shifting the map back by the offset puts the player near the window centre. In the example
      // the map moves to (414, 24), placing the player at 444.6, within a pixel of centre.
      mMapUI.SetPosition(MAP_CLIP_RECT.Location - minimapmovement);


    }

    /// <summary>
    /// Picks the seed value colour: blue for the RANDOMIZER setting, green for ADVANCED, and red
    /// for every other setting.
    /// </summary>
    public Color GetDifficultyColor()
    {
      if(THGame.mGame.GetCurrentSave().mRandomizerDifficulty == RandomizerDifficultySetting.RANDOMIZER)
      {
        return Color.CustomBlue;
      }
      else if (THGame.mGame.GetCurrentSave().mRandomizerDifficulty == RandomizerDifficultySetting.ADVANCED)
      {
        return Color.CustomGreen;
      }
      else
      {
        return Color.CustomRed;
      }
    }

    /// <summary>
    /// Renders the HUD when visible. The bars draw on their own, the frames and text share one
    /// sprite batch, and the minimap draws last in its own clipped pass. Hiding the HUD stops
    /// drawing only; Update keeps changing state.
    /// </summary>
    internal void Draw(SpriteBatch spriteBatch)
    {
      if (!mVisible)
      {
        return;
      }

      mTraceHealthBarUI.CustomDraw(spriteBatch, RasterizerState.CullNone);

      THTrace trace = THGame.GetGameplay().GetTrace();
      THDrone drone = THGame.GetGameplay().GetDrone();

      if (trace.GetBreathPoints() < trace.GetMaxBreathPoints())
      {
        mBreathUI.CustomDraw(spriteBatch, RasterizerState.CullNone);
      }

      // The drone bar needs a drone in the save as well as the active-or-damaged test Update uses
      // for layout.
      if (THGame.mGame.GetCurrentSave().mHasDrone)
      {
        if (drone.GetIsActiveHero() || drone.GetHitPoints() < drone.GetMaxHitPoints())
        {
          mDroneHealthBarUI.CustomDraw(spriteBatch, RasterizerState.CullNone);
        }
      }

      if (THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() > 0)
      {
        mBombBarUI.CustomDraw(spriteBatch, RasterizerState.CullNone);
      }

      // One batch covers the hint, the randomizer text, the weapon frames and the map frame. It
      // must end before the minimap pass, which uses a different rasterizer state.
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
        DepthStencilState.None, RasterizerState.CullNone);


      if (mHintTextBlock.GetVisible())
      {
        mHintTextBlock.Draw(spriteBatch);
      }


      if (THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        //randomizer only HUD stuff
        if (THGame.mGame.GetSettingsData().mShowSeed)
        {
          mSeedLabel.Draw(spriteBatch);
          mSeedText.Draw(spriteBatch);
        }

        if (THGame.mGame.GetSettingsData().mEnablePercent)
        {
          mScreenCountText.Draw(spriteBatch);
          mItemCountText.Draw(spriteBatch);
        }
      }

      // Make sure get item window is shown so rooms don't look empty

      if (mSelectedWeaponSprite != null || THGame.mGame.GetCurrentSave().mIsRandomizer)
      {
        // The equipped frame is drawn whenever an icon exists, and always in randomizer mode, even
        // with no icon.
        mEquippedWeaponFrame.Draw(spriteBatch);

        if (mSelectedWeaponSprite != null)
        {
          mSelectedWeaponSprite.Draw(spriteBatch);

          // Finds the first quick-select slot holding the current weapon and draws that slot's
          // badge 4 pixels right of and 6 pixels above the icon's position. If no slot matches, no
          // badge is drawn.
          for (int i = 0; i < 10; i++)
          {
            Vector2 position = mSelectedWeaponSprite.GetPosition();
            position.X += 4;
            position.Y -= 6;

            if (THGame.mGame.GetCurrentSave().mCurrentWeapon == THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(i))
            {
              spriteBatch.Draw(mQuickSelect[i], position, Color.White);
              break;
            }
          }
        }

        // The last-item frame shows only while its timer is running, in a randomizer save with at
        // least one item.
        if (THGame.mGame.GetCurrentSave().mIsRandomizer && mLastItemTicks > 0.0f && 
          THGame.mGame.GetCurrentSave().mItems.Count > 0)
        {
          mLastWeaponFrame.Draw(spriteBatch);
          mLastObtainedWeapon.Draw(spriteBatch);
        }
      }

      mMapFrame.Draw(spriteBatch);

      // The lock icon shows only while the hero's LockPosition action is held.
      if (THGame.GetGameplay().GetHero().mInput.ActionDown(THInputActions.LockPosition))
      {
        mLockedQuad.Draw(spriteBatch);
      }

      // Ends the shared batch so the minimap can start its own draw with the scissor-enabled
      // state.
      spriteBatch.End();

      GraphicsDevice graphs = THGame.mGame.GraphicsDevice;
      // The device scissor rectangle and the minimap's own rectangle are both set to the 24x24
      // clip window, so only that part of the scrolled map is visible.
      graphs.ScissorRectangle = MAP_CLIP_RECT;

      mMapUI.SetScissorRect(MAP_CLIP_RECT);

      mMapUI.CustomDraw(spriteBatch, mRasterizerState);

      // Puts the device back on the plain CullNone state so that the glitch ray, wall teleport,
      // console and speedrun overlays drawn afterwards are not clipped to the minimap.
      graphs.RasterizerState = RasterizerState.CullNone;

      mGlitchRayUI.Draw(spriteBatch);

      mWallTeleportUI.Draw(spriteBatch);

      mConsoleUI.Draw(spriteBatch);

      // Speedrun timers are drawn only in speedrun saves; Update positions and updates them under
      // the same condition.
      if (THGame.mGame.GetCurrentSave().mIsSpeedRun)
      {
        mSpeedRunUI.Draw(spriteBatch);
      }
    }
  }
}
