/*
 * Draws text from a bitmap font laid out as a grid of fixed-size glyph cells, where a character's
 * byte value picks its row and column. WrapText splits text into lines that fit a pixel width.
 * DrawLines draws those lines against a running character budget, so text can be revealed a few
 * characters at a time. DrawNumber and DrawTime draw zero-padded digits, stepping right to left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Text;

namespace WelveRex
{
	class THFont
	{
		/// <summary>
		/// Width counted between words when wrapping; the full constructor sets it to one character
		/// width.
		/// </summary>
		protected int mSpaceWidth = 8;
		private Texture2D mFontTexture;
		private int mCharWidth = 8;
		private int mCharHeight = 8;
		private Encoding mEncoding;

		public THFont()
		{
		}

		public THFont(
			ContentManager content,
			string textureName,
			int charWidth,
			int charHeight)
		{
			mFontTexture = content.Load<Texture2D>("Art/Textures/UI/Fonts/" + textureName);
			mCharWidth = charWidth;
			mCharHeight = charHeight;
			mSpaceWidth = mCharWidth;

			// Code page 437 maps each char to a single byte, and DrawLine uses that byte as the
			// glyph's cell index.
			mEncoding = Encoding.GetEncoding(437);
		}

		public Texture2D GetTexture()
		{
			return mFontTexture;
		}

		public int GetCharWidth()
		{
			return mCharWidth;
		}

		public virtual int GetLineHeight()
		{
			return mCharHeight;
		}

		public virtual float MeasureWidth(string text)
		{
			return text.Length * mCharWidth;
		}

		/// <summary>
		/// Wraps each '\n'-separated paragraph greedily, adding words to a line while line + space
		/// + word fits. With width 40 and 8-pixel glyphs, "ab cd efgh" gives "ab cd" (16 + 8 + 16 =
		/// 40) and then "efgh". A word wider than the limit gets a line of its own, whole. Null
		/// gives an empty list, but "" gives one empty line.
		/// </summary>
		public List<string> WrapText(string text, int width)
		{
			List<string> lines = new List<string>();

			if (text != null)
			{
				string[] paragraphs = text.Split('\n');
				foreach (string paragraph in paragraphs)
				{
					string[] words = paragraph.Split(' ');

					string currentLine = "";
					for (int i = 0; i < words.Length; ++i)
					{
						string currentWord = words[i];

						// how long will the line be if we add the next word
						int lineWidth = (int)MeasureWidth(currentLine);
						int wordWidth = (int)MeasureWidth(currentWord);

						if (lineWidth == 0)
						{
							currentLine = currentWord;
						}
						else if (lineWidth + mSpaceWidth + wordWidth <= width)
						{
							currentLine = currentLine + " " + currentWord;
						}
						else
						{
							lines.Add(currentLine);
							currentLine = currentWord;
						}
					}
					lines.Add(currentLine);
				}
			}
			return lines;
		}

		public virtual void DrawLine(
			SpriteBatch spriteBatch,
			string text,
			Vector2 position,
			int numChars,
			Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			int cols = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			// Finds each glyph in the grid: a 128-pixel-wide texture with 8-pixel cells has 16
			// columns, so byte 65 draws from column 1, row 4.
			byte[] bytes = mEncoding.GetBytes(text);
			int limit = Math.Min(numChars, bytes.Length);

			for (int i = 0; i < limit; ++i)
			{
				int charNum = bytes[i];
				int col = charNum % cols;
				int row = charNum / cols;

				Rectangle clipRect = new Rectangle(
					col * mCharWidth,
					row * mCharHeight,
					mCharWidth,
					mCharHeight);

				spriteBatch.Draw(
					mFontTexture,
					position,
					clipRect,
					color);

				position.X += mCharWidth;
			}
		}

		public virtual int DrawNumber(
			SpriteBatch spriteBatch,
			int number,
			int padding,
			Vector2 position,
			Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			int cols = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			int numDigits;
			if (number != 0)
			{
				// Counts digits with log10, so 305 gives 2 + 1 = 3. Zero gets no digits, so only
				// padding zeros are drawn for it.
				numDigits = (int)Math.Log10(number) + 1;
			}
			else
			{
				numDigits = 0;
			}

			int realPadding = Math.Max(padding, numDigits);

			// Drawing starts at the rightmost slot and moves left. For 7 with padding 2, the 7
			// lands one cell to the right and one padding zero fills the left cell, giving "07"; 0
			// with padding 2 draws two padding zeros.
			position.X += (realPadding-1) * mCharWidth;
			for (int i=0;  i<numDigits;  ++i)
			{
				int digit = number % 10;
				number /= 10;

				int lChar = '0' + digit;
				int col = lChar % cols;
				int row = lChar / cols;

				Rectangle clipRect = new Rectangle(
					col * mCharWidth,
					row * mCharHeight,
					mCharWidth,
					mCharHeight);

				spriteBatch.Draw(
					mFontTexture,
					position,
					clipRect,
					color);

				position.X -= mCharWidth;
			}

			while (padding > numDigits)
			{
				int digit = 0;
				int lChar = '0' + digit;
				int col = lChar % cols;
				int row = lChar / cols;

				Rectangle clipRect = new Rectangle(
					col * mCharWidth,
					row * mCharHeight,
					mCharWidth,
					mCharHeight);

				spriteBatch.Draw(
					mFontTexture,
					position,
					clipRect,
					color);

				position.X -= mCharWidth;
				padding--;
			}

			return numDigits;
		}

		public virtual void DrawCharacter(
			SpriteBatch spriteBatch,
			char character,
			Vector2 position,
			Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			int cols = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			int lChar = character;
			int col = lChar % cols;
			int row = lChar / cols;

			Rectangle clipRect = new Rectangle(
				col * mCharWidth,
				row * mCharHeight,
				mCharWidth,
				mCharHeight);

			spriteBatch.Draw(
				mFontTexture,
				position,
				clipRect,
				color);

			position.X += mCharWidth;
		}

		public virtual void DrawTime(
			SpriteBatch spriteBatch,
			long totalFrames,
			Vector2 position,
			Color color)
		{
			// Assumes 60 frames per second and prints hours:minutes:seconds:frames, each with two
			// digits. 3725 frames is 62 seconds with 5 frames left over, giving "00:01:02:05".
			long totalSeconds = totalFrames / 60;
			long j = totalFrames % 60;
			long k = totalSeconds % 60;
			long totalMinutes = totalSeconds / 60;
			long l = totalMinutes % 60;
			long totalHours = totalMinutes / 60;

			int hours = (int)totalHours;
			DrawNumber(spriteBatch, hours, 2, position, color);
			position.X += mCharWidth * 2;
			DrawCharacter(spriteBatch, ':', position, color);
			position.X += mCharWidth;
			DrawNumber(spriteBatch, (int)l, 2, position, color);
			position.X += mCharWidth * 2;
			DrawCharacter(spriteBatch, ':', position, color);
			position.X += mCharWidth;
			DrawNumber(spriteBatch, (int)k, 2, position, color);
			position.X += mCharWidth * 2;
			DrawCharacter(spriteBatch, ':', position, color);
			position.X += mCharWidth;
			DrawNumber(spriteBatch, (int)j, 2, position, color);
		}
		
		internal void DrawLines(
			SpriteBatch spriteBatch,
			List<string> lines,
			int startingLine,
			int endingLine,
			Vector2 startPosition,
			int wrapWidth,
			int numChars,
			float spacing,
			THTextAlignment alignment,
			Color color)
		{
			Vector2 textPosition = startPosition;
			int numCharsDrawn = 0;

			for (int i = startingLine; i < endingLine; ++i)
			{
				// numChars is a budget shared by all lines. Lines of 5 and 7 characters with
				// numChars 8 draw all of the first and 3 of the second, then return.
				int numCharsToDraw = Math.Min(lines[i].Length, numChars - numCharsDrawn);
				
				int lineLength = (int)MeasureWidth(lines[i]);
				// Centering treats wrapWidth as the box width, so a 40-pixel line in a 100-pixel
				// wrap starts 30 pixels in. Left alignment keeps the start X for every line.
				if (alignment == THTextAlignment.Center)
				{
					textPosition.X = (int)(
						startPosition.X +
						(wrapWidth - lineLength) / 2);
				}
				
				DrawLine(
					spriteBatch,
					lines[i],
					textPosition,
					numCharsToDraw,
					color);

				numCharsDrawn += numCharsToDraw;
				if (numCharsDrawn >= numChars)
				{
					return;
				}

				textPosition.Y += (int)(spacing * GetLineHeight());
			}
		}

		internal void DrawText(
			SpriteBatch spriteBatch,
			string text,
			Vector2 position,
			Color color)
		{
			// No wrapping or budget here: each line is drawn in full, one glyph height below the
			// last.
			string[] lines = text.Split('\n');

			for (int i = 0; i < lines.Length; ++i)
			{
				DrawLine(
					spriteBatch,
					lines[i],
					position,
					int.MaxValue,
					color);

				position.Y += mCharHeight;
			}
		}
	}
}
