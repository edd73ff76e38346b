/*
 * Shows the newest messages as a small fading log: AddLine writes into a three-slot ring, Update
 * ages every slot by the elapsed frames, and Draw walks backwards from the newest slot, stacking
 * lines upward and fading each one once it has been shown for a while.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THConsoleUI
	{
		private const int Margin = 12;
		private const int Line_Count = 3;
		private const int Line_Separation = 2;

		private const float Show_Frames = 300;
		private const float Fade_Frames = 180;

		private readonly THHUD mHUD;
		private readonly string[] mLines;
		private readonly float[] mLineAges;

		private int mNextLine;

		public THConsoleUI(THHUD hud)
		{
			mHUD = hud;
			mLines = new string[Line_Count];
			mLineAges = new float[Line_Count];
		}

		/// <summary>
		/// mNextLine always names the slot to overwrite next, so a fourth line replaces the first
		/// one and resets its age to 0.
		/// </summary>
		internal void AddLine(string line)
		{
			mLineAges[mNextLine] = 0;
			mLines[mNextLine++] = line;
			if (mNextLine >= Line_Count)
			{
				mNextLine = 0;
			}
		}

		internal void Update(float elapsedFrames)
		{
			for (int i = 0; i < Line_Count; i++)
			{
				mLineAges[i] += elapsedFrames;
			}
		}

		internal void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
				SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Color c = Color.White;

			THFont font = THGame.mGame.GetSettingsData().mLanguage == THLanguageOption.Japanese ? THGame.mGame.GetSmallFont() : THGame.mGame.GetConsoleFont();
			int charWidth = font.GetCharWidth();
			int y = 258 - charWidth;
			charWidth += Line_Separation;

			string[] lines = mLines;
			float[] ages = mLineAges;
			// The newest line sits just before mNextLine; when mNextLine is 0, cur is -1 and the
			// wrap below turns it into slot 2.
			int cur = mNextLine - 1;
			for (int i = 0; i < Line_Count; i++)
			{
				int index = cur - i;
				index += index < 0 ? Line_Count : 0;
				string line = lines[index];
				if (line == null)
				{
					break;
				}

				float age = ages[index];
				// Walking backwards, each slot is at least as old as the one before, so the first
				// empty or expired slot ends the loop; 480 is Show_Frames plus Fade_Frames, the
				// age at which alpha reaches 0.
				if (age > 480)
				{
					break;
				}

				float alpha = 1;
				age -= Show_Frames;
				if (age > 0)
				{
					// Example: age 390 is 90 frames into the fade, so alpha is 1 - 90/180 = 0.5
					// and A becomes 127.
					alpha -= (age / Fade_Frames);
				}

				c.A = (byte)(alpha * 255);

				mHUD.DrawString(spriteBatch, font, line,
					new Vector2(Margin, y - (charWidth * i)), c);
			}

			spriteBatch.End();
		}
	}
}
