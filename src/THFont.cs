/*
 * Draws bitmap text from one texture laid out as a grid of equal-size glyph cells, where a
 * character code picks its cell left to right, top to bottom. Strings are converted to code page
 * 437 bytes so each byte indexes one cell. WrapText breaks text into lines that fit a pixel width,
 * and DrawLines draws those lines under a shared character limit for typewriter reveals. Numbers
 * and frame-count clocks are drawn digit by digit with zero padding, and width measurement assumes
 * every glyph is mCharWidth wide unless a subclass overrides the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	class THFont
	{
		private Texture2D mFontTexture;
		/// <summary>
		/// These 8 px defaults apply only to the parameterless constructor, which also leaves
		/// mFontTexture and mEncoding unset.
		/// </summary>
		protected int mCharWidth = 8;
		protected int mCharHeight = 8;
		protected int mSpaceWidth = 8;
		private Encoding mEncoding;
		private bool mIsPremultiplied = false;
        private bool mUsesSpaces = true;
		/// <summary>
		/// Pixel shift added to every source rectangle, so the glyph grid can start anywhere inside
		/// the texture.
		/// </summary>
		protected Vector2 mOffset = Vector2.Zero;

		public THFont()
		{
		}

		public THFont(ContentManager content, string textureName,
			int charWidth, int charHeight)
		{
			mFontTexture = content.Load<Texture2D>(
				"Art/Textures/UI/Fonts/" + textureName);

			mCharWidth = charWidth;
			mCharHeight = charHeight;
			// Space width follows char width here and in SetCharWidth, so the gap WrapText adds
			// between words equals one glyph.
			mSpaceWidth = mCharWidth;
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

		public void SetCharWidth(int carWidth)
		{
			mCharWidth = carWidth;
			mSpaceWidth = carWidth;
		}

		public void SetCharHeight(int carHeight)
		{
			mCharHeight = carHeight;
		}

		public void SetOffset(Vector2 offset)
		{
			mOffset = offset;
		}

		public Vector2 GetOffset()
		{
			return mOffset;
		}

		public void SetIsPremultiplied(bool onoff)
		{
			mIsPremultiplied = onoff;
		}

		public bool IsPremultiplied()
		{
			return mIsPremultiplied;
		}

		public void SetUsesSpaces(bool onoff)
		{
			mUsesSpaces = onoff;
		}

        public bool GetUsesSpaces()
        {
            return mUsesSpaces;
        }

		/// <summary>
		/// Monospaced measurement: "abc" with 8 px glyphs measures 24.
		/// </summary>
		public virtual float MeasureWidth(string text)
		{
			return text.Length * mCharWidth;
		}

		/// <summary>
		/// Greedy wrap: each '\n' starts a new paragraph, and a word joins the current line while
		/// the line width plus a space plus the word still fits. A word wider than width is never
		/// split and sits alone on its own line. Example at width 80 with 8 px glyphs: "hello big
		/// world" gives "hello big" (40 + 8 + 24 = 72) and then "world", because 72 + 8 + 40
		/// exceeds 80. Null text yields an empty list.
		/// </summary>
		public List<string> WrapText(string text, int width)
		{
			List<string> lines = new List<string>();

			if (text != null)
			{
				int spaceWidth = mSpaceWidth;
				// In character mode glyphs are packed with no gap, so every character becomes a
				// separate word fitted with zero separation.
				if (!mUsesSpaces)
				{
					spaceWidth = 0; // We're essentially right-justifying each line
				}

				string[] inputLines = text.Split(new char[] { '\n' });
				foreach (string inputLine in inputLines)
				{
					string[] words = null;
					if (mUsesSpaces)
					{
						words = inputLine.Split(new char[] { ' ' });
					}
					else
					{
						// If we're using characters instead of words, then create a 
						// 2D array with just each individual character.
						words = new string[inputLine.Length];
						for (int i = 0; i < inputLine.Length; i++)
						{
							words[i] = inputLine[i].ToString();
						}
					}

					string outputLine = "";
					foreach (string word in words)
					{
						int currentWidth = (int)MeasureWidth(outputLine);
						int wordWidth = (int)MeasureWidth(word);

						// An empty line takes the next word without a width check, which is how an
						// overlong word still gets placed.
						if (currentWidth == 0)
						{
							outputLine = word;
						}
						else if (currentWidth + spaceWidth + wordWidth <= width)
						{
							if (mUsesSpaces)
							{
								outputLine += " " + word;
							}
							else
							{
								outputLine += word;
							}
						}
						else
						{
							lines.Add(outputLine);
							outputLine = word;
						}
					}
					// Flushes the last partial line of each paragraph, so an empty paragraph still
					// produces one empty line.
					lines.Add(outputLine);
				}
			}

			return lines;
		}

		public virtual void DrawLine(SpriteBatch spriteBatch, string text,
			Vector2 position, int numChars, Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			// Grid size: a 128 px wide texture with 8 px cells has 16 cells per row.
			int charsPerRow = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			// Code page 437 is a single-byte encoding, so each byte selects exactly one cell.
			byte[] bytes = mEncoding.GetBytes(text);
			int charsToDraw = Math.Min(numChars, bytes.Length);
	
			for (int i = 0; i < charsToDraw; i++)
			{
				byte b = bytes[i];
				// Example with 16 cells per row: 'A' is byte 65, giving column 1 and row 4, so the
				// source rectangle starts at (8, 32) plus mOffset.
				int col = b % charsPerRow;
				int row = b / charsPerRow;

				Rectangle sourceRect = new Rectangle(
                    col * mCharWidth + (int)mOffset.X,
                    row * mCharHeight + (int)mOffset.Y,
					mCharWidth, mCharHeight);

				spriteBatch.Draw(mFontTexture, position, sourceRect, color);
				position.X += mCharWidth;
			}
		}

		/// <summary>
		/// Draws right to left: position first jumps to the last cell of the padded field, and each
		/// digit and padding zero then moves one cell left. For example, 7 with padding 3 draws
		/// "007". Zero has no digits, so padding 2 draws "00" and padding 0 draws nothing. The
		/// return value is the digit count, not the drawn width.
		/// </summary>
		public virtual int DrawNumber(SpriteBatch spriteBatch, int number,
			int padding, Vector2 position, Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			int charsPerRow = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			int digits;
			if (number != 0)
			{
				// Log10 gives the digit count for positive values: 345 gives 2.54, truncated to 2,
				// plus 1 makes 3 digits.
				digits = (int)Math.Log10(number) + 1;
			}
			else
			{
				digits = 0;
			}
            int drawPadding = Math.Max(padding, digits);

            position.X += (drawPadding - 1) * mCharWidth;
			for (int i = 0; i < digits; i++)
			{
				int n = number % 10;
				number = number / 10;

				// Digits are located by their ASCII codes, using the same cell layout as the
				// encoded bytes in DrawLine.
				byte b = (byte)(n + '0');
				int col = b % charsPerRow;
				int row = b / charsPerRow;

				Rectangle sourceRect = new Rectangle(
                    col * mCharWidth + (int)mOffset.X,
                    row * mCharHeight + (int)mOffset.Y,
					mCharWidth, mCharHeight);

				spriteBatch.Draw(mFontTexture, position, sourceRect, color);
				position.X -= mCharWidth;
			}

            // Pad it out with zeroes
			for (; padding > digits; padding--)
			{
				byte b = (byte)('0');
				int col = b % charsPerRow;
				int row = b / charsPerRow;

				Rectangle sourceRect = new Rectangle(
                    col * mCharWidth + (int)mOffset.X,
                    row * mCharHeight + (int)mOffset.Y,
					mCharWidth, mCharHeight);

				spriteBatch.Draw(mFontTexture, position, sourceRect, color);
				position.X -= mCharWidth;
			}

			return digits;
		}

		public virtual void DrawCharacter(SpriteBatch spriteBatch, char character,
			Vector2 position, Color color)
		{
			int textureWidth = mFontTexture.Width;
			int textureHeight = mFontTexture.Height;
			int charsPerRow = textureWidth / mCharWidth;
			int rows = textureHeight / mCharHeight;

			// The char code is used directly, without the code page conversion; for an ASCII
			// character such as ':' both give the same cell.
			int b = character;
			int col = b % charsPerRow;
			int row = b / charsPerRow;

			Rectangle sourceRect = new Rectangle(
                col * mCharWidth + (int)mOffset.X,
                row * mCharHeight + (int)mOffset.Y,
				mCharWidth, mCharHeight);

			spriteBatch.Draw(mFontTexture, position, sourceRect, color);
			position.X += mCharWidth;
		}

        /// <summary>
        /// Treats 60 frames as a second and splits the count into hours, minutes, seconds and
        /// leftover frames, drawn as two-digit fields with colons between them. Each field advances
        /// two cells and each colon advances one. Example: 223530 frames is 3725 seconds plus 30
        /// frames, which is 62 minutes 5 seconds, or 1 hour 2 minutes, so it draws "01:02:05:30".
        /// </summary>
        public virtual void DrawTime(SpriteBatch spriteBatch, long totalFrames,
            Vector2 position, Color color)
        {
            long frames = totalFrames / 60;
            int ticks = (int)(totalFrames % 60);
            int seconds = (int)(frames % 60);
            long minutes = frames / 60;
            int minutesInt = (int)(minutes % 60);
            int hours = (int)(minutes / 60);

            DrawNumber(spriteBatch, hours, 2, position, color);
            position.X += (mCharWidth * 2);
            DrawCharacter(spriteBatch, ':', position, color);
            position.X += mCharWidth;
            DrawNumber(spriteBatch, minutesInt, 2, position, color);
            position.X += (mCharWidth * 2);
            DrawCharacter(spriteBatch, ':', position, color);
            position.X += mCharWidth;
            DrawNumber(spriteBatch, seconds, 2, position, color);
            position.X += (mCharWidth * 2);
            DrawCharacter(spriteBatch, ':', position, color);
            position.X += mCharWidth;
            DrawNumber(spriteBatch, ticks, 2, position, color);
        }

		/// <summary>
		/// numChars is a budget shared by all rows: each row draws at most what is left, and
		/// drawing stops once the budget is spent, so a partial reveal can span several lines. Only
		/// rows from startingLine up to, but not including, endingLine are drawn.
		/// </summary>
		internal void DrawLines(SpriteBatch spriteBatch, List<string> lines,
			int startingLine, int endingLine, Vector2 startPosition,
			int wrapWidth, int numChars, float spacing,
			THTextAlignment alignment, Color color)
		{
			Vector2 position = startPosition;
			int currentCharIndex = 0;
			for (int row = startingLine; row < endingLine; row++)
			{
				int lineLength = Math.Min(lines[row].Length, numChars - currentCharIndex);
                int lineX = (int)MeasureWidth(lines[row]);
                if (alignment == THTextAlignment.Center)
				{
					// Centering uses integer division: a wrap width of 312 and a 100 px line give
					// x = start + 106. Left alignment keeps startPosition.X, since nothing else
					// changes position.X.
					position.X = (int)(startPosition.X + ((wrapWidth - lineX) / 2));
				}
				DrawLine(spriteBatch, lines[row], position, lineLength, color);

				currentCharIndex += lineLength;
				if (currentCharIndex >= numChars)
				{
					break;
				}
				// The row step is spacing times line height, truncated, so 1.5 times 8 gives 12
				// px.
				position.Y += (int)(spacing * GetLineHeight());
			}
		}

		/// <summary>
		/// Draws every line in full and steps down by mCharHeight with no extra spacing, unlike
		/// DrawLines.
		/// </summary>
		internal void DrawText(SpriteBatch spriteBatch, string text, Vector2 position,
			Color color)
		{
			string[] lines = text.Split(new char[] { '\n' });
			for (int i = 0; i < lines.Length; i++)
			{
				DrawLine(spriteBatch, lines[i], position, int.MaxValue, color);
				position.Y += mCharHeight;
			}
		}
	}
}
