/*
 * Pauses gameplay and shows a weapon picker over a darkening backdrop, using the ring or linear
 * style chosen in the settings. The constructor reads the save's weapons and current weapon,
 * builds the picker at that weapon's index and places the hint text below it. Update fades the
 * backdrop in, counts the hint down and lets the picker move an unwrapped index, which is wrapped
 * into the weapon list. It then handles input: cancel closes the state, Jump equips the selection
 * if the current weapon can be unequipped, and a quick-select action stores the selection in that
 * slot.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THItemSelectState : THGameState
	{
		THItemSelectUI mWeaponSelectUI;
		THSprite mCursor;
		
		private const int WEAPON_SELECT_X = 232, WEAPON_SELECT_Y = 64;

		private const int TEXT_X = 0, TEXT_Y = 48;
		private const int HINT_TEXT_X = 0, HINT_TEXT_Y = 96;
		private const float FADE_FRAMES = 16;
		private const float HINT_FADE_DURATION = 30f;

		private List<THItemData> mWeapons;
		private THTextBlock mDescriptiveText;
		private THTextBlock mHintTextBlock;

		private string mSelectedWeapon;
		/// <summary>
		/// Picker index that may go below 0 or past the weapon count; it is wrapped only when the
		/// weapon is looked up.
		/// </summary>
		private int mUnwrappedWeaponIndex;

		private float mFadeTicks;
		private float mHintTicks;

		public THItemSelectState()
		{
			if (THGame.mGame.GetCurrentSave() != null)
			{
				mWeapons = THGame.mGame.GetCurrentSave().GetWeapons();
				mSelectedWeapon = THGame.mGame.GetCurrentSave().mCurrentWeapon;
				
				if (mWeapons.Count > 0)
				{
					// The cursor exists only when there are weapons; Update and Draw use a null
					// mCursor to skip the picker.
					mCursor = new THSprite(THGame.mGame.GetUISpriteSheet().mSpriteData, THGame.mGame.GetUISpriteTexture());
					mCursor.PlayAnimation("WeaponSelectCursor", true);
					// Places the cursor half an icon width right of the picker's x and
					// ITEM_SELECT_HEIGHT below its y.
					mCursor.SetPosition(new Vector2(WEAPON_SELECT_X + (THLinearItemSelectUI.ITEM_ICON_WIDTH>>1), WEAPON_SELECT_Y + THLinearItemSelectUI.ITEM_SELECT_HEIGHT));
				}
			}

			THSettingsData settings = THGame.mGame.GetSettingsData();

			mDescriptiveText = new THTextBlock(	THGame.mGame.GetMediumFont(), "", new Vector2(TEXT_X, TEXT_Y),	THGame.mGraphics.GetDefaultBounds().Width, false);
			mDescriptiveText.SetAlignment(THTextAlignment.Center);

			Vector2 hintTextPos = new Vector2(HINT_TEXT_X, HINT_TEXT_Y);
			mHintTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), "", hintTextPos, THGame.mGraphics.GetDefaultBounds().Width, false);
			mHintTextBlock.SetAlignment(THTextAlignment.Center);
			mHintTextBlock.SetVisible(false);

			// The name text is looked up by the weapon's name with "_NAME" appended.
			mDescriptiveText.SetText(THGame.mGame.GetText().GetText(THGame.mGame.GetCurrentSave().mCurrentWeapon + "_NAME"));

			if(mWeapons != null)
			{
				// If no weapon matches the current weapon's name, the index stays 0.
				for (int i = 0; i < mWeapons.Count; i++)
				{
					if (mWeapons[i].mItemRecord.mName == mSelectedWeapon)
					{
						mUnwrappedWeaponIndex = i;
						break;
					}
				}

				if (settings.mItemSelectUI == THItemSelectUIStyle.RING)
				{
					THRingItemSelectUI ringUI = new THRingItemSelectUI(THGame.GetGameplay().GetContent(), WEAPON_SELECT_X, WEAPON_SELECT_Y, mWeapons, mUnwrappedWeaponIndex);

					float radius = ringUI.GetMaxRadius();
					// Centres the ring horizontally and puts its centre one radius plus 2 *
					// PADDING below the description text.
					ringUI.SetPosition(new Vector2(THGraphics.NATIVE_WIDTH >> 1, mDescriptiveText.GetBounds().Bottom + (THRingItemSelectUI.PADDING << 1) + radius));

					mWeaponSelectUI = ringUI;
				}
				else
				{
					mWeaponSelectUI = new THLinearItemSelectUI(THGame.GetGameplay().GetContent(), WEAPON_SELECT_X, WEAPON_SELECT_Y, mWeapons, mUnwrappedWeaponIndex);
				}

				RectangleF bounds = mWeaponSelectUI.GetBounds();
				// The hint sits FADE_FRAMES, 16 pixels, below the picker's bottom edge.
				hintTextPos.Y = bounds.Bottom + FADE_FRAMES;
				mHintTextBlock.SetPosition(hintTextPos);
			}
		}

		public override void Initialize()
		{
			THGame.mGame.SetGameplayPaused(true);
			base.Initialize();
		}

		public override void Shutdown()
		{
			if (mWeaponSelectUI != null)
			{
				mWeaponSelectUI.Shutdown();
			}
			
			base.Shutdown();
		}

		internal void SetHintText(string text, float duration)
		{
			mHintTextBlock.SetText(text);
			mHintTextBlock.SetVisible(true);
			mHintTextBlock.SetAlpha(1.0f);
			mHintTicks = duration;
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			mFadeTicks += elapsedFrames;
			// Capped at 16 so the backdrop fade stops at full strength.
			if (mFadeTicks > FADE_FRAMES)
			{
				mFadeTicks = FADE_FRAMES;
			}

			// only display hint text for the minimum amount of time
			if (mHintTicks >= 0)
			{
				// After SetHintText(..., 90), the hint stays fully opaque for 60 frames. It then
				// fades linearly over the last 30 (alpha 0.5 with 15 left) and is hidden at 0.
				mHintTicks -= elapsedFrames;
				if (mHintTicks <= 0)
				{
					mHintTicks = 0;
					mHintTextBlock.SetVisible(false);
				}
				else if(mHintTicks < HINT_FADE_DURATION)
				{
					float alpha = mHintTicks / HINT_FADE_DURATION;
					mHintTextBlock.SetAlpha(alpha);
				}
			}

			mHintTextBlock.Update(elapsedFrames);
			mDescriptiveText.Update(elapsedFrames);

			THTrace pTrace = THGame.GetGameplay().GetTrace();

			if (mCursor != null)
			{
				// animate
				mWeaponSelectUI.SetActive(true);

				if (mWeapons.Count > 0)
				{
					// inputs
					int newUnwrappedWeaponIndex = mWeaponSelectUI.Update(elapsedFrames, mUnwrappedWeaponIndex);

					if (newUnwrappedWeaponIndex != mUnwrappedWeaponIndex)
					{
						mUnwrappedWeaponIndex = newUnwrappedWeaponIndex;

						// wrap index. no neg
						int index = newUnwrappedWeaponIndex;
						// With 4 weapons, -5 becomes -1 then 3; 9 becomes 9 % 4 = 1.
						while (index < 0)
						{
							index += mWeapons.Count;
						}
						// wrap positive / overflow
						index %= mWeapons.Count;

						mSelectedWeapon = mWeapons[index].mItemRecord.mName;
						mDescriptiveText.SetText(THGame.mGame.GetText().GetText(mSelectedWeapon + "_NAME"));
					}

					mCursor.SetPosition(mWeaponSelectUI.GetCursorPos());
				}

				mCursor.Update(elapsedFrames);
			}

			// Cancel, Jump and quick-select are exclusive: only one branch runs per frame.
			if (THGame.mGame.mInput.CancelDepressed())
			{
				THGame.mGame.mAudio.mDialogCloseSound.Play();
				THGame.mGame.SetGameplayPaused(false);
				return false;
			}
			else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump))	// set current weapon
			{
				if(mSelectedWeapon != null)
				{
					// If the equipped weapon cannot be unequipped, only the invalid sound plays
					// and the state stays open.
					if (pTrace.mCurrentWeapon.CanUnequip())
					{
						// Both the save and the in-play character are switched to the selected
						// weapon.
						THGame.mGame.GetCurrentSave().SetCurrentWeapon(mSelectedWeapon);
						THGame.GetGameplay().GetTrace().SetCurrentWeapon(mSelectedWeapon);

            THGame.mGame.mAudio.mGenericConfirmSound.Play();

            THGame.mGame.SetGameplayPaused(false);
            return false;
          }
          else
          {
            THGame.mGame.mAudio.mGenericInvalidSound.Play();
          }
        }
			}
			else
			{
				THInputActions quickSelectAction = THInputActions.WeaponQuickSelect1;
				// Treats the ten quick-select actions as consecutive single-bit THInputActions
				// values, shifting one bit per slot starting from WeaponQuickSelect1.
				for (int slot = 0; slot < 10; slot++)
				{
					if (THGame.mGame.mInput.ActionDepressed(quickSelectAction) && mSelectedWeapon != null)
					{
						THGame.mGame.GetCurrentSave().SetWeaponQuickSelect(slot, mSelectedWeapon);
						THGame.mGame.mAudio.mGenericConfirmSound.Play();

						SetHintText(THGame.mGame.GetText().GetText("WEAPON_QUICK_SELECT_HINT"), 90);
					}
					quickSelectAction = (THInputActions)((uint)quickSelectAction << 1);
				}
			}

			return true;
		}

		public override void DrawToCustomRenderTargets(SpriteBatch spriteBatch)
		{
			mWeaponSelectUI.DrawItemSelectTexture(spriteBatch, THGame.mGame.GetUIEffect());

			base.DrawToCustomRenderTargets(spriteBatch);
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			// Without weapons, neither the backdrop nor the picker is drawn.
			if(mCursor == null)
			{
				return base.Draw(spriteBatch);
			}

			Rectangle bounds = THGame.mGraphics.GetDefaultBounds();

			// percent runs from 0 to 1 and blends the backdrop from transparent to half-opaque
			// black; at 8 ticks its alpha is about a quarter.
			float percent = (mFadeTicks / FADE_FRAMES);

			spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetUIEffect());
				spriteBatch.Draw(	THGame.mGraphics.GetBlankTexture(), bounds, 
									Color.Lerp(Color.Transparent, new Color(0, 0, 0, 0.5f), percent));
			spriteBatch.End();

			// The picker is drawn between the two batches, outside any Begin/End pair opened here.
			mWeaponSelectUI.Draw(spriteBatch, THGame.mGame.GetUIEffect());

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetUIEffect());
				mCursor.Draw(spriteBatch);
				mDescriptiveText.Draw(spriteBatch);

				mHintTextBlock.Draw(spriteBatch);

      spriteBatch.End();

			return base.Draw(spriteBatch);
		}
	}
}
