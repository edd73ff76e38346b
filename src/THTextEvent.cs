/*
 * Shows a timed block of teletype text. THTextEventData carries the position, width, timing,
 * typing speed and colour from XML. THTextEvent builds a text block that starts typing at once,
 * fades it in and out on each Update, and stops once its duration runs out.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THTextEventData
	{
		[XmlAttribute("mT")]
		public float mT;

		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mX")]
		public float mX;

		[XmlAttribute("mY")]
		public float mY;

		[XmlAttribute("mWidth")]
		public int mWidth = 256;

		[XmlAttribute("mDuration")]
		public float mDuration;
		
		[XmlAttribute("mFadeInDuration")]
		public float mFadeInDuration;

		[XmlAttribute("mFadeOutDuration")]
		public float mFadeOutDuration;

		[XmlAttribute("mPlayTeletypeSound")]
		public bool mPlayTeletypeSound;
		
		[XmlTextAttribute]
		public string mText;

		[XmlAttribute("mFramesPerCharacter")]
		public float mFramesPerCharacter = 2.0f;

		[XmlAttribute("mCharsPerSoundBlip")]
		public int mCharsPerSoundBlip = 2;

		[XmlAttribute("mR")]
		public int mR = 255;

		[XmlAttribute("mG")]
		public int mG = 255;

		[XmlAttribute("mB")]
		public int mB = 255;
	}

	public class THTextEvent
	{
		THTextEventData mEventData;
		THTextBlock mTextBlock;
		float mFrameCount;

		public THTextEvent(THTextEventData eventData)
		{
			mEventData = eventData;
			
			// Setup text block.
			mTextBlock = new THTextBlock(THGame.mGame.GetMediumFont(), eventData.mText, new Vector2(eventData.mX, eventData.mY), eventData.mWidth, true);
			mTextBlock.SetSpacing(2.0f);
			mTextBlock.SetFramesPerCharacter(eventData.mFramesPerCharacter);
			mTextBlock.SetCharsPerSoundBlip(eventData.mCharsPerSoundBlip);
			mTextBlock.SetPlayTeletypeSound(eventData.mPlayTeletypeSound);
			Color c = new Color(eventData.mR, eventData.mG, eventData.mB);
			mTextBlock.SetColor(c);
			mTextBlock.StartTeletype();
		}

		public bool Update(float elapsedFrames)
		{
			// Update duration.
			mFrameCount += elapsedFrames;
			 
			// Update fade in / out.
			float fadeInAlpha = 1.0f;
			// A fade length of zero or less turns that fade off instead of being divided by.
			if (mEventData.mFadeInDuration > 0.0f)
			{
			    fadeInAlpha = mFrameCount / mEventData.mFadeInDuration;
			    fadeInAlpha = MathHelper.Clamp(fadeInAlpha, 0.0f, 1.0f);
			}

			float fadeOutAlpha = 1.0f;
			if (mEventData.mFadeOutDuration > 0.0f)
			{
			    // The fade-out counts back from the end: mDuration 100, mFadeOutDuration 20 and 90
			    // frames elapsed give 0.5. Taking the minimum lets both ramps limit a short event.
			    fadeOutAlpha = (mEventData.mDuration - mFrameCount) / mEventData.mFadeOutDuration;
			    fadeOutAlpha = MathHelper.Clamp(fadeOutAlpha, 0.0f, 1.0f);
			}			

			// Use the min of the two.
			float alpha = Math.Min(fadeInAlpha, fadeOutAlpha);
			mTextBlock.SetAlpha(alpha);
			
			// Update text block.
			mTextBlock.Update(elapsedFrames);

			// The text block still updates on the final frame; false tells the caller that the
			// event is over.
			if (mFrameCount >= mEventData.mDuration)
			{
				return false;
			}

			return true;
		}

		internal void Draw(SpriteBatch spriteBatch)
		{			
			mTextBlock.Draw(spriteBatch);
		}
	}
}
