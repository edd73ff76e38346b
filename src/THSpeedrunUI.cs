/*
 * Draws a speedrun timer and, when enabled in settings during play, checkpoint split times under
 * it. Elapsed time comes from the save's effective frame count at 60 frames per second. The first
 * four checkpoints are listed below the timer at the left position, and any more go in a column at
 * the right position, which is hidden while the glitch ray UI is shown. The longest checkpoint
 * name decides where each split time starts, and Update rescans the names whenever the checkpoint
 * count changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THSpeedrunUI
	{
		private THHUD mHUD;

		private THFont mMainFont;

		private THFont mSmallNameFont;

		private THFont mSmallFont;

		private Vector2 mLeftPosition;

		private Vector2 mRightPosition;

		/// <summary>
		/// Checkpoint count at the last name scan; a change triggers a rescan in Update.
		/// </summary>
		private int mCheckpointCount;

		/// <summary>
		/// Longest checkpoint name seen, in characters; it only grows, since scans use Math.Max
		/// without resetting it.
		/// </summary>
		private int mNameLength;

		private const float REMAIN_SHOWN_TICKS = 180f;

		/// <summary>
		/// False disables checkpoint display, leaving only the timer.
		/// </summary>
		private bool mInGame = true;

		private THSaveData mSaveData;

		public THSpeedrunUI(THHUD hud, THSaveData saveData, bool inGame)
		{
			mHUD = hud;
			mSaveData = saveData;
			mInGame = inGame;
			mMainFont = THGame.mGame.GetUIFont();
			mSmallNameFont = THGame.mGame.GetSmallFont();
			mSmallFont = THGame.mGame.GetUISmallFont();
			if (mInGame && THGame.mGame.GetSettingsData().mShowSpeedRunCheckpoints)
			{
				List<THSpeedrunCheckpoint> checkpoints = THGame.mGame.GetCurrentSave().mSpeedrunCheckpoints;
				mCheckpointCount = checkpoints.Count;
				foreach (THSpeedrunCheckpoint item in checkpoints)
				{
					mNameLength = Math.Max(mNameLength, item.mName.Length);
				}
			}
		}

		internal void SetLeftPosition(Vector2 position)
		{
			mLeftPosition = position;
		}

		internal void SetRightPosition(Vector2 position)
		{
			mRightPosition = position;
			// Ignores the given X and right-aligns the column in a 480-unit width, reserving the
			// longest name plus twelve character widths plus 24; e.g. names of 8 and a width of 6
			// give 480 - (20 × 6 + 24) = 336.
			mRightPosition.X = 480 - ((mNameLength + 1 + 11) * mSmallFont.GetCharWidth() + 24);
		}

		internal void SetFont(THFont font)
		{
			mMainFont = font;
		}

		internal void Update(float elapsedFrames)
		{
			if (mInGame && THGame.mGame.GetSettingsData().mShowSpeedRunCheckpoints)
			{
				List<THSpeedrunCheckpoint> checkpoints = THGame.mGame.GetCurrentSave().mSpeedrunCheckpoints;
				if (mCheckpointCount != checkpoints.Count)
				{
					mCheckpointCount = checkpoints.Count;
					foreach (THSpeedrunCheckpoint item in checkpoints)
					{
						mNameLength = Math.Max(mNameLength, item.mName.Length);
					}
				}
			}
		}

		internal void Draw(SpriteBatch spriteBatch)
		{
			// At 60 frames per second, 5,184,000 frames is 24 hours, the point where a message
			// replaces the time when a HUD is present.
			float seconds = (float)((double)mSaveData.mEffectiveFrames / 60.0);
			float minutes = seconds / 60f;
			int hours = (int)(minutes / 60f);
			// Opens and closes its own batch, so it must be called outside any other Begin/End
			// pair.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Vector2 position = mLeftPosition;
			if (hours >= 24 && mHUD != null)
			{
				mHUD.DrawShadowedString(spriteBatch, mMainFont, "Stop playing and get some sleep!", position, Color.White);
			}
			else
			{
				mMainFont.DrawTime(spriteBatch, (long)Math.Round(mSaveData.mEffectiveFrames), position, Color.White);
				position.Y += 16f;
				if (mInGame && THGame.mGame.GetSettingsData().mShowSpeedRunCheckpoints)
				{
					List<THSpeedrunCheckpoint> checkpoints = THGame.mGame.GetCurrentSave().mSpeedrunCheckpoints;
					for (int i = 0; i < checkpoints.Count && i < 4; i++)
					{
						THSpeedrunCheckpoint checkpoint = checkpoints[i];
						mSmallNameFont.DrawLine(spriteBatch, checkpoint.mName, position, checkpoint.mName.Length, Color.White);
						// The split time starts one character past the longest name, so all times
						// line up.
						mSmallFont.DrawTime(spriteBatch, checkpoint.mFrames, new Vector2(position.X + (float)mNameLength * mSmallNameFont.GetCharWidth() + mSmallNameFont.GetCharWidth(), position.Y), Color.White);
						position.Y += mSmallFont.GetLineHeight();
					}
					if (THGame.GetGameplay().GetHUD().GetGlitchRayUI()
						.GetState() != THGlitchRayUIState.SHOWN)
					{
						position = mRightPosition;
						for (int j = 4; j < checkpoints.Count; j++)
						{
							THSpeedrunCheckpoint checkpoint = checkpoints[j];
							mSmallNameFont.DrawLine(spriteBatch, checkpoint.mName, position, checkpoint.mName.Length, Color.White);
							mSmallFont.DrawTime(spriteBatch, checkpoint.mFrames, new Vector2(position.X + (float)mNameLength * mSmallFont.GetCharWidth() + mSmallFont.GetCharWidth(), position.Y), Color.White);
							position.Y += mSmallFont.GetLineHeight();
						}
					}
				}
			}
			spriteBatch.End();
		}
	}
}
