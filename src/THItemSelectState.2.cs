/*
 * Runs a paused overlay for choosing a weapon. The constructor reads the save's weapon list and
 * current weapon, then builds a ring or linear selector according to the settings. It also places
 * the cursor, the weapon-name text and a hidden hint line. Each Update fades in a dark backdrop,
 * counts down the hint, and lets the selector move an unwrapped index. That index is wrapped into
 * the list to pick a weapon and refresh its name. Cancel exits without changes. Jump equips the
 * chosen weapon when the current one CanUnequip. Quick-select actions bind the chosen weapon to a
 * slot and show a hint.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THItemSelectState : THGameState
	{
		// How long hint text takes to fade out and deactivate.
		private const float HINT_FADE_DURATION = 30.0f;

		private const int WEAPON_SELECT_X = 232;
		private const int WEAPON_SELECT_Y = 64;

		private const int TEXT_X = 0;
		private const int TEXT_Y = 48;
        private const int HINT_TEXT_X = 0;
        private const int HINT_TEXT_Y = 96;
		/// <summary>
		/// FADE_FRAMES is both the backdrop fade length and the pixel gap between the selector and
		/// the hint text.
		/// </summary>
		private const float FADE_FRAMES = 16.0f;
		
        private THItemSelectUI mWeaponSelectUI;
		private THSprite mCursor;
		
		private List<THItemData> mWeapons;
		private THTextBlock mDescriptiveText;
        private THTextBlock mHintTextBlock;
        private string mSelectedWeapon;
        /// <summary>
        /// The selector may move this index outside 0..Count-1; Update wraps it before indexing
        /// mWeapons. It stays 0 if the current weapon isn't found in the list.
        /// </summary>
        int mUnwrappedWeaponIndex;
       	float mFadeTicks;

        // How long before hint text deactivates. If negative, it stays on forever.
        private float mHintTicks;

		public THItemSelectState()
		{
			// With no save, mWeapons and mCursor stay null and no selector is built.
			if (THGame.mGame.GetCurrentSave() != null)
			{
				mWeapons = THGame.mGame.GetCurrentSave().GetWeapons();
				mSelectedWeapon = THGame.mGame.GetCurrentSave().mCurrentWeapon;

				// The cursor exists only when there are weapons, and Update and Draw use a null
				// mCursor to skip all selection work.
				if (mWeapons.Count > 0)
				{
					mCursor = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData,
										   THGame.mGame.GetUISpriteTexture());
					mCursor.PlayAnimation("WeaponSelectCursor", true);
					// The cursor starts horizontally centred on an icon at X 232, just below the
					// selector row at Y 64 + the selection height.
					mCursor.SetPosition(new Vector2((WEAPON_SELECT_X + (THLinearItemSelectUI.ITEM_ICON_WIDTH >> 1)), (WEAPON_SELECT_Y + (THLinearItemSelectUI.ITEM_SELECT_HEIGHT))));
				}
			}

            THSettingsData settings = THGame.mGame.GetSettingsData();

			mDescriptiveText = new THTextBlock(THGame.mGame.GetFont8x8(), "", new Vector2(TEXT_X, TEXT_Y), (int)THGame.mGraphics.GetDefaultBounds().Width, false);
			mDescriptiveText.SetAlignment(THTextAlignment.Center);
            Vector2 hintTextPos = new Vector2(HINT_TEXT_X, HINT_TEXT_Y);
			mHintTextBlock = new THTextBlock(THGame.mGame.GetFont8x8(), "", hintTextPos, (int)THGame.mGraphics.GetDefaultBounds().Width, false);
			mHintTextBlock.SetAlignment(THTextAlignment.Center);
            mHintTextBlock.SetVisible(false);

			// Weapon names are looked up as the weapon's name followed by "_NAME".
			mDescriptiveText.SetText(THGame.mGame.GetText().GetText(THGame.mGame.GetCurrentSave().mCurrentWeapon + "_NAME"));
			
			if (mWeapons != null)
			{
                // The first weapon whose record name matches the saved current weapon sets the
                // starting index.
                for (int i = 0; i < mWeapons.Count; ++i)
                {
                    if (mWeapons[i].mItemRecord.mName == mSelectedWeapon)
                    {
                        mUnwrappedWeaponIndex = i;
                        break;
                    }
                }

                if (settings.mItemSelectUI == THItemSelectUIStyle.RING)
                {
                    THRingItemSelectUI radialItemSelect = new THRingItemSelectUI(THGame.GetGameplay().GetContent(),
                            WEAPON_SELECT_X, WEAPON_SELECT_Y,
                            mWeapons, mUnwrappedWeaponIndex);
                    float radius = radialItemSelect.GetMaxRadius();
                    // The ring's centre is placed one radius below a point 32 pixels under the
                    // name text, so the ring's top edge sits 32 pixels below the text.
                    radialItemSelect.SetPosition(new Vector2(240, mDescriptiveText.GetBounds().Bottom + 32 + radius));
                    mWeaponSelectUI = radialItemSelect;
                }
                else
                {
                    THLinearItemSelectUI linearItemSelect = new THLinearItemSelectUI(THGame.GetGameplay().GetContent(),
                            WEAPON_SELECT_X, WEAPON_SELECT_Y,
                            mWeapons, mUnwrappedWeaponIndex);
                    mWeaponSelectUI = linearItemSelect;
                }
				
				// The hint line goes FADE_FRAMES (16) pixels below whichever selector was built.
				RectangleF linearSelectBounds = mWeaponSelectUI.GetBounds();
				hintTextPos.Y = linearSelectBounds.Bottom + FADE_FRAMES;
				mHintTextBlock.SetPosition(hintTextPos);
			}
		}

		public override void Initialize()
		{
			// set the game to paused while in this screen
			THGame.mGame.SetGameplayPaused(true);

			base.Initialize();
		}

        public override void Shutdown()
        {
            if (mWeaponSelectUI != null)
                mWeaponSelectUI.Shutdown();
            base.Shutdown();
        }

        /// <summary>
        /// The duration is in frames. The alpha is reset to opaque so a hint that was fading shows
        /// fully again.
        /// </summary>
        internal void SetHintText(string text, float duration)
        {
            mHintTextBlock.SetText(text);
            mHintTextBlock.SetVisible(true);
            mHintTextBlock.SetAlpha(1.0f);
            mHintTicks = duration;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // Fade the background window in if not already.
            mFadeTicks += elapsedFrames;
            // The fade counter is clamped at 16 so the backdrop lerp in Draw never goes past 1.
            if (mFadeTicks > FADE_FRAMES)
            {
                mFadeTicks = FADE_FRAMES;
            }

            // At the default of 0, the first Update drops below zero, clamps back to 0 and hides
            // the hint, so the hint stays hidden until SetHintText is called. Only a negative
            // duration skips this block.
            if (mHintTicks >= 0)
            {
                mHintTicks -= elapsedFrames;
                if (mHintTicks <= 0)
                {
                    mHintTicks = 0;
                    mHintTextBlock.SetVisible(false);
                }
                else if (mHintTicks < HINT_FADE_DURATION)
                {
                    // Only the last 30 frames fade. With a 90-frame hint, the text is opaque for
                    // 60 frames and has alpha 0.5 when 15 remain.
                    float alpha = mHintTicks / HINT_FADE_DURATION;
                    mHintTextBlock.SetAlpha(alpha);
                }
            }
            mHintTextBlock.Update(elapsedFrames);
            mDescriptiveText.Update(elapsedFrames);

            THTrace gameTrace = THGame.GetGameplay().GetTrace();

            if (mCursor != null)
            {
                mWeaponSelectUI.SetActive(true);

                if (mWeapons.Count > 0)
                {
                    int newWeaponIndex = mWeaponSelectUI.Update(elapsedFrames, mUnwrappedWeaponIndex);
                    if (newWeaponIndex != mUnwrappedWeaponIndex)
                    {
                        mUnwrappedWeaponIndex = newWeaponIndex;
                        int trueIndex = newWeaponIndex;
                        // The index is wrapped by adding Count until it is non-negative, then
                        // taking the modulo. With 4 weapons, -1 becomes 3 and 5 becomes 1.
                        while (trueIndex < 0)
                            trueIndex += mWeapons.Count;
                        trueIndex = trueIndex % mWeapons.Count;
                        mSelectedWeapon = mWeapons[trueIndex].mItemRecord.mName;
                        mDescriptiveText.SetText(THGame.mGame.GetText().GetText(mSelectedWeapon + "_NAME"));
                    }

                    // The cursor follows the selector's reported position every frame, whether or
                    // not the selection changed.
                    mCursor.SetPosition(mWeaponSelectUI.GetCursorPos());
                }

                mCursor.Update(elapsedFrames);


            }

            // Cancel is checked before Jump, so pressing both closes the screen without equipping.
            if (THGame.mGame.mInput.CancelDepressed())
            {
               	THGame.mGame.mAudio.mDialogCloseSound.Play();
                THGame.mGame.SetGameplayPaused(false);
                return false;
            }

            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) )
            {
                if (mSelectedWeapon != null)
                {
                    // HACK: Particle laser can't unequip while a projectile is active, so we have to check here.
                    if (gameTrace.mCurrentWeapon.CanUnequip())
                    {
                        // The choice is written to both the save and the live character.
                        THGame.mGame.GetCurrentSave().SetCurrentWeapon(mSelectedWeapon);
                        THGame.GetGameplay().GetTrace().SetCurrentWeapon(mSelectedWeapon);
                        THGame.mGame.mAudio.mGenericConfirmSound.Play();
                        THGame.mGame.SetGameplayPaused(false);
                        return false;
                    }
                    else
                    {
                        // When the current weapon can't be unequipped, the screen stays open after
                        // the invalid sound.
                        THGame.mGame.mAudio.mGenericInvalidSound.Play();
                    }
                }
            }
            else
            {
                // Check to see if we're quick selecting an item.
                int bitFlag = (int)THInputActions.QuickSelect0;
                // Shifting the flag left once per slot gives QuickSelect0 << i for slot i,
                // covering slots 0 to 9. Every slot pressed in the same frame is bound.
                for (int i = 0; i < 10; i++)
                {
                    if (THGame.mGame.mInput.ActionDepressed((THInputActions)bitFlag))
                    {
                        if (mSelectedWeapon != null)
                        {
                            THGame.mGame.GetCurrentSave().SetWeaponQuickSelect(i, mSelectedWeapon);
                            THGame.mGame.mAudio.mGenericConfirmSound.Play();
                            SetHintText(THGame.mGame.GetText().GetText("WEAPON_QUICK_SELECT_HINT"), 90.0f);
                        }
                    }
                    bitFlag <<= 1;
                }
            }

            return true;
        }

        public override void DrawToCustomRenderTargets(SpriteBatch spriteBatch)
        {
            // The selector renders its item texture in this custom-render-target pass, separate
            // from the main Draw.
            mWeaponSelectUI.DrawItemSelectTexture(spriteBatch, THGame.mGame.GetUIEffect());
            base.DrawToCustomRenderTargets(spriteBatch);
        }

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// Without weapons, none of the overlay (backdrop, selector, cursor or text) is drawn.
			if (mCursor == null)
			{
				return base.Draw(spriteBatch);
			}
			Rectangle bounds = THGame.mGraphics.GetDefaultBounds();
            // The backdrop lerps from transparent to half-opaque black. At 8 of 16 frames it is a
            // quarter-opaque black.
            float lerpAmount = mFadeTicks / FADE_FRAMES;
			spriteBatch.Begin(SpriteSortMode.Deferred,
							  THGame.mGraphics.GetUIBlendState(),
							  SamplerState.PointWrap,
							  DepthStencilState.None,
							  RasterizerState.CullNone,
							  THGame.mGame.GetUIEffect());
			spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(),
							 bounds,
							 Color.Lerp(Color.Transparent, new Color(0, 0, 0, .5f), lerpAmount));
			spriteBatch.End();
            mWeaponSelectUI.Draw(spriteBatch, THGame.mGame.GetUIEffect());

			// The cursor and text are drawn in a second batch after the selector, so they appear
			// on top of it.
			spriteBatch.Begin(SpriteSortMode.Deferred,
							  BlendState.NonPremultiplied,
							  SamplerState.PointClamp,
							  DepthStencilState.None,
							  RasterizerState.CullNone,
							  THGame.mGame.GetUIEffect());
			mCursor.Draw(spriteBatch);
			mDescriptiveText.Draw(spriteBatch);
			mHintTextBlock.Draw(spriteBatch);
			spriteBatch.End();
            return base.Draw(spriteBatch);
		}
	}
}
