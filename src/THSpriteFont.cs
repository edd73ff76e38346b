/*
 * Adapts an XNA SpriteFont loaded from content to the THFont interface, drawing with
 * SpriteBatch.DrawString at the given position shifted by mOffset. Widths come from MeasureString,
 * with the width of "W" used as the nominal character width.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THSpriteFont : THFont
	{
		private SpriteFont mSpriteFont;

		private StringBuilder mStringBuilder;

		public THSpriteFont(ContentManager content, string fontName)
		{
			mSpriteFont = content.Load<SpriteFont>(fontName);
			mSpaceWidth = (int)MeasureWidth(" ");
			mCharWidth = (int)MeasureWidth("W");
			mCharHeight = mSpriteFont.LineSpacing;
			mStringBuilder = new StringBuilder(256);
		}

		public override float MeasureWidth(string text)
		{
			return mSpriteFont.MeasureString(text).X;
		}

		public override void DrawLine(SpriteBatch spriteBatch, string text, Vector2 position, int numChars, Color color)
		{
			// Draws only the first numChars characters; Substring throws if numChars exceeds the
			// text length.
			spriteBatch.DrawString(mSpriteFont, text.Substring(0, numChars), position + mOffset, color);
		}

		public override int DrawNumber(SpriteBatch spriteBatch, int number, int padding, Vector2 position, Color color)
		{
			mStringBuilder.Clear();
			// Builds a "D" format from padding, e.g. 7 with padding 3 draws "007"; returns the
			// drawn character count, which includes any minus sign.
			mStringBuilder.Append("D");
			mStringBuilder.Append(padding);
			string format = mStringBuilder.ToString();
			string text = number.ToString(format);
			spriteBatch.DrawString(mSpriteFont, text, position + mOffset, color);
			return text.Length;
		}

		public override void DrawCharacter(SpriteBatch spriteBatch, char character, Vector2 position, Color color)
		{
			spriteBatch.DrawString(mSpriteFont, character.ToString(), position + mOffset, color);
		}
	}
}
