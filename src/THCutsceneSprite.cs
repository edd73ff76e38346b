/*
 * Runs a cutscene sprite from a timed list of events read from XML. Each event can change the
 * animation, play direction, scale and tint, or end the sprite. THCutsceneEvent calls Update each
 * frame with the event time and removes the sprite once Update returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THSpriteEventData
	{
		public THSpriteEventData()
		{
		}

		[XmlAttribute("mT")]
		public float mT;

		[XmlAttribute("mAnimation")]
		public string mAnimation;

		[XmlAttribute("mReverse")]
		public bool mReverse;

		/// <summary>
		/// A value of -1, or any value that is not positive, leaves the sprite's scale unchanged.
		/// </summary>
		[XmlAttribute("mScale")]
		public float mScale = -1.0f;

		[XmlAttribute("mEnd")]
		public bool mEnd;

		public Color mTint = Color.White;
	}

	public class THCutsceneSpriteData
	{
		[XmlAttribute("mSpriteSheet")]
		public string mSpriteSheet;

		[XmlAttribute("mRenderType")]
		public THRenderType mRenderType = THRenderType.Alpha;
		
		[XmlAttribute("mX")]
		public float mX;

		[XmlAttribute("mY")]
		public float mY;
		
		[XmlAttribute("mLockToBeat")]
		public bool mLockToBeat;
		
		[XmlAttribute("mBeatOffset")]
		public float mBeatOffset;

		[XmlAttribute("mTimeStretch")]
		public float mTimeStretch = 1.0f;		

		[XmlElement("THSpriteEvent")]
		public List<THSpriteEventData> mSpriteEvents;
	}

	class THCutsceneSprite
	{
		public THCutsceneSpriteData mCutsceneSpriteData;		
		public THBaseSprite mSprite;		
		public int mSpriteEventIndex;
		/// <summary>
		/// Stays false until the first event fires; only playing sprites are updated here and drawn
		/// by THCutsceneEvent.
		/// </summary>
		public bool mPlaying;

		public THCutsceneSprite(THCutsceneSpriteData data, THBaseSprite sprite)
		{
			mCutsceneSpriteData = data;			
			mSprite = sprite;
		}

		/// <summary>
		/// Uses at most one event per call, in list order, so a later event waits for the one ahead
		/// of it. An mEnd event is never passed, which makes this call and every later call return
		/// false.
		/// </summary>
		public bool Update(float currentTime, float elapsedFrames)
		{
			if (mCutsceneSpriteData.mSpriteEvents != null &&
				mSpriteEventIndex < mCutsceneSpriteData.mSpriteEvents.Count)
			{
				THSpriteEventData nextEvent = mCutsceneSpriteData.mSpriteEvents[mSpriteEventIndex];
				if (currentTime >= nextEvent.mT)
				{
					if (nextEvent.mEnd)
					{
						mPlaying = false;
						return false;
					}

					mPlaying = true;
					mSpriteEventIndex++;

					if (!string.IsNullOrEmpty(nextEvent.mAnimation))
					{
						mSprite.PlayAnimation(nextEvent.mAnimation, true);
					}

					mSprite.SetReverse(nextEvent.mReverse);
					if (nextEvent.mScale > 0.0f)
					{
						mSprite.SetScale(new Vector2(nextEvent.mScale, nextEvent.mScale));
					}
					mSprite.SetTint(nextEvent.mTint);
				}
			}

			if (mPlaying)
			{
				mSprite.Update(elapsedFrames);
			}

			return true;
		}
	}

}
