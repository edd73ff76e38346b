/*
 * Drives a HUD overlay of three changing hex readouts, right-aligned near the top of the screen,
 * with hidden text taking the first one's place when set. Show and Hide drive a small state
 * machine: hiding lingers for a fixed number of frames before the overlay vanishes and its hidden
 * text is cleared. Update rerolls the readouts at three rates tied to the audio beat count and to
 * frames. Draw does nothing while hidden.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THGlitchRayUI
	{
		/// <summary>
		/// Frames the overlay stays up after Hide before it becomes HIDDEN.
		/// </summary>
		private const float REMAIN_SHOWN_TICKS = 180;

		private THGlitchRayUIState mState = THGlitchRayUIState.HIDDEN;

		private THHUD mHUD;

		private ContentManager mContent;

		private THFont mFont;

		private uint mIP;

		private uint mR0;

		private uint mR1;

		private float mLastBeatCount = 0;

		private string mIPString;

		private string mR0String;

		private string mR1String;

		private string mHiddenText;

		private float mTotalFrames = 0;
		private float mLastTotalFrames = 0;

		private float mRemainShownTicks = 0;

		public THGlitchRayUI(ContentManager content, THHUD hud)
		{
			mHUD = hud;

			mContent = content;

			mFont = THGame.mGame.GetPrimordialCodeFont8x8();
			
			mIP = (uint)THGame.mGame.GetDateTimeRandom().Next(0, 134217727);
			mR0 = (uint)THGame.mGame.GetDateTimeRandom().Next(0, 134217727);
			mR1 = (uint)THGame.mGame.GetDateTimeRandom().Next(0, 134217727);

			mIPString = String.Format("{0:X8}:Ahz", mIP);
			mR0String = String.Format("{0:X8}:0hz", mR0);
			mR1String = String.Format("{0:X8}:1hz", mR1);
		}
		
		internal void Show()
		{
			mState = THGlitchRayUIState.SHOWN;
		}

		internal void Hide()
		{
			// Only a shown overlay starts hiding, so repeated Hide calls do not restart the
			// countdown. Show, by contrast, works from any state and cancels a pending hide.
			if (mState == THGlitchRayUIState.SHOWN)
			{
				mState = THGlitchRayUIState.HIDING;
				mRemainShownTicks = REMAIN_SHOWN_TICKS;
			}
		}

		public THGlitchRayUIState GetState()
		{
			return mState;
		}

		internal void SetHiddenText(string text)
		{
			mHiddenText = text;
		}

		private void UpdateShowHide(float elapsedFrames)
		{
			switch (mState)
			{
				case THGlitchRayUIState.HIDING:
					mRemainShownTicks -= elapsedFrames;
					if (mRemainShownTicks <= 0)
					{
						mRemainShownTicks = 0;
						mState = THGlitchRayUIState.HIDDEN;
						mHiddenText = null;
					}
					break;
			}
		}

		internal void Update(float elapsedFrames)
		{
			UpdateShowHide(elapsedFrames);

			float beatCount = THGame.mGame.mAudio.GetNonSyncedBeatCount();

			if (mState != THGlitchRayUIState.HIDDEN)
			{
				int curInt = (int)beatCount;
				int lastInt = (int)mLastBeatCount;

				// Each check compares the integer part now against its value at the last update,
				// so it fires once per crossing: mIP once per beat, mR0 once per sixteenth of a
				// beat and mR1 once per whole frame.
				if (curInt != lastInt)
				{
					// Fake assembly code
					mIP += (uint)THGame.mGame.GetDateTimeRandom().Next(-65535, 65535);
					// Rounds mIP down to a multiple of 4 after the random step, so a value ending
					// in 0A becomes one ending in 08.
					mIP -= (mIP % 4);
					mIPString = String.Format("{0:X8}:Ahz", mIP);
				}

				int curInt16 = (int)(beatCount * 16);
				int lastInt16 = (int)(mLastBeatCount * 16);

				if (curInt16 != lastInt16)
				{
					// Fake memory addresses
					mR0 = (uint)THGame.mGame.GetDateTimeRandom().Next(-1, int.MaxValue);
					mR0String = String.Format("{0:X8}:0hz", mR0);
				}

				mTotalFrames += elapsedFrames;

				int curFrameInt = (int)mTotalFrames;
				int lastFrameInt = (int)mLastTotalFrames;

				if (curFrameInt != lastFrameInt)
				{
					// Fake memory addresses
					mR1 = (uint)THGame.mGame.GetDateTimeRandom().Next(-1, int.MaxValue);
					mR1String = String.Format("{0:X8}:1hz", mR1);
				}
			}

			// The last values are stored even while hidden, so the first update after Show
			// compares against the previous update rather than an older value.
			mLastTotalFrames = mTotalFrames;
			mLastBeatCount = beatCount;
		}

		internal void Draw(SpriteBatch spriteBatch)
		{
			if (mState == THGlitchRayUIState.HIDDEN)
			{
				return;
			}

			spriteBatch.Begin(
				SpriteSortMode.Deferred,
				BlendState.NonPremultiplied,
				SamplerState.PointClamp,
				DepthStencilState.None,
				RasterizerState.CullNone);

			Color color = Color.White;
				
			// Each string is right-aligned to x = 480 minus a 16-pixel margin, assuming 8-pixel
			// glyphs, so a 12-character readout starts at 480 - 96 - 16 = 368.
			if (mHiddenText != null)
			{
				// Hard-coding hack.
				if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
				{
					mHUD.DrawShadowedString(
						spriteBatch,
						THGame.mGame.GetFont8x8(),
						mHiddenText,
						new Vector2(480 - (mHiddenText.Length * 8) - 16, 56),
						color);
				}
				else
				{
					mHUD.DrawShadowedString(
						spriteBatch,
						THGame.mGame.GetPrimordialScriptFont8x8(),
						mHiddenText,
						new Vector2(480 - (mHiddenText.Length * 8) - 16, 56),
						color);
				}
			}
			else
			{
				mHUD.DrawString(
					spriteBatch,
					mFont,
					mIPString,
					new Vector2(480 - (mIPString.Length * 8) - 16, 56),
					color);
			}

			mHUD.DrawString(
				spriteBatch,
				mFont,
				mR0String,
				new Vector2(480 - (mR0String.Length * 8) - 16, 64),
				color);

			mHUD.DrawString(
				spriteBatch,
				mFont,
				mR1String,
				new Vector2(480 - (mR1String.Length * 8) - 16, 72),
				color);

			spriteBatch.End();
		}
	}
}
