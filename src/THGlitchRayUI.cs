/*
 * Shows a column of changing hexadecimal readouts, whose first row can be replaced by a hidden
 * message. Show sets SHOWN from any state, Hide moves only SHOWN into HIDING, and UpdateShowHide
 * keeps drawing for 180 frames before switching to HIDDEN and clearing the message. While the UI
 * is not hidden, Update rerolls values when the music beat, the sixteenth-beat count or the frame
 * count crosses an integer. Draw right-aligns the three rows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	enum THGlitchRayUIState
	{
		HIDDEN = 0,
		SHOWN = 1,
		HIDING = 2
	}

	class THGlitchRayUI
	{
		/// <summary>
		/// Starts as HIDDEN, the enum's zero value.
		/// </summary>
		private THGlitchRayUIState mState;
		private THHUD mHUD;
		private ContentManager mContent;
		private THFont mFont;

		private uint mIP = 0;

		// These are fake registers to make the display look cool
		private uint mR0 = 0;
		private uint mR1 = 0;

		private float mLastBeatCount = 0.0f;
		private string mIPString;
		private string mR0String;
		private string mR1String;

		private string mHiddenText;

		private float mTotalFrames = 0.0f;
		private float mLastTotalFrames = 0.0f;

		private float mRemainShownTicks = 0;
		private const float REMAIN_SHOWN_TICKS = 180;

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
			if (mState == THGlitchRayUIState.SHOWN)
			{
				mState = THGlitchRayUIState.HIDING;
				// Calling Hide again while HIDING leaves the running countdown untouched.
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

			// Each boundary check compares the integer parts of the current and previous values,
			// so beat 2.9 followed by 3.1 rerolls the instruction pointer once.
			if (mState != THGlitchRayUIState.HIDDEN)
			{
				int a = (int)beatCount;
				int b = (int)mLastBeatCount;

				// Instruction pointer changes every full beat
				if (a != b)
				{
					// The signed offset wraps through uint in the default unchecked context, and
					// the modulo step then rounds down to a multiple of 4, for example 0x1003 to
					// 0x1000.
					mIP += (uint)THGame.mGame.GetDateTimeRandom().Next(-65535, 65535);
					mIP -= (mIP % 4);
					mIPString = String.Format("{0:X8}:Ahz", mIP);
				}

				a = (int)(beatCount * 16);
				b = (int)(mLastBeatCount * 16);

				// R0 changes every sixteenth beat
				if (a != b)
				{
					// Next can return -1 here, which casts to 0xFFFFFFFF.
					mR0 = (uint)THGame.mGame.GetDateTimeRandom().Next(-1, int.MaxValue);
					mR0String = String.Format("{0:X8}:0hz", mR0);
				}

				// Frame time accumulates only while the UI is not hidden.
				mTotalFrames += elapsedFrames;
				a = (int)mTotalFrames;
				b = (int)mLastTotalFrames;

				// R1 changes every frame
				if (a != b)
				{
					mR1 = (uint)THGame.mGame.GetDateTimeRandom().Next(-1, int.MaxValue);
					mR1String = String.Format("{0:X8}:1hz", mR1);
				}
			}

			// The previous values are recorded even while hidden, so the first visible update
			// compares against the last frame rather than a stale reading.
			mLastTotalFrames = mTotalFrames;
			mLastBeatCount = beatCount;
		}

		internal void Draw(SpriteBatch spriteBatch)
		{
			if (mState == THGlitchRayUIState.HIDDEN)
			{
				return;
			}

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
				SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Color c = Color.White;

			// A hidden message takes the first row; when mTranslatePrimordial is set it is drawn
			// in the medium font, otherwise in the primordial script font.
			if (mHiddenText != null)
			{
				if (THGame.mGame.GetCurrentSave().mTranslatePrimordial)
				{
					mHUD.DrawShadowedString(spriteBatch, THGame.mGame.GetMediumFont(), mHiddenText,
						new Vector2(480 - (mHiddenText.Length * 8) - 16, 56), c);
				}
				else
				{
					mHUD.DrawShadowedString(spriteBatch, THGame.mGame.GetPrimordialScriptFont8x8(), mHiddenText,
						new Vector2(480 - (mHiddenText.Length * 8) - 16, 56), c);
				}
			}
			else
			{

			// Right alignment counts 8 px per character and ends each string 16 px left of x =
			// 480; a 12-character readout starts at 480 - 96 - 16 = 368.
			mHUD.DrawString(spriteBatch, mFont, mIPString,
					new Vector2(480 - (mIPString.Length * 8) - 16, 56), c);
			}

			mHUD.DrawString(spriteBatch, mFont, mR0String,
				new Vector2(480 - (mR0String.Length * 8) - 16, 64), c);

			mHUD.DrawString(spriteBatch, mFont, mR1String,
				new Vector2(480 - (mR1String.Length * 8) - 16, 72), c);

			spriteBatch.End();
		}

	}
}
