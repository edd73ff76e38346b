/*
 * Drives a random glitch flicker and feeds it to a shader. The constructor loads the glitch sprite
 * sheet, plays the configured animation and waits one random rest period. Each Update counts time
 * down; when it expires, the flicker level takes a random step between 0 and mMaxFlickerFrame,
 * then a new wait is drawn. BeginDraw sends the keyframe for that level, plus the flip and mask
 * texture, to the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	public class THFlickerPluginData
	{
		public string mFlickerAnimation;

		public int mMinRestLength;

		public bool mInvert;

		/// <summary>
		/// Upper bound paired with mMinRestLength for every rest wait, both at construction and
		/// whenever the level returns to 0.
		/// </summary>
		public int mMaxMaxRestLength = 45;

		public int mMinFlickerLength = 2;

		public int mMaxFlickerLength = 10;

		public float mChanceToIncrease = 0.5f;

		public float mChanceToDecrease = 0.65f;

		public float mChanceForAdditionalIncrease = 0.15f;

		public float mFlipHChance = 0.4f;

		public float mFlipVChance = 0.1f;

		/// <summary>
		/// Top flicker level; the level is clamped to 0..this and used as the keyframe index in
		/// BeginDraw.
		/// </summary>
		public int mMaxFlickerFrame = 8;

		public float mFlickerTimeScale = 1.5f;
	}

	internal class THFlickerPlugin
	{
		public THFlickerPluginData mFlickerData;

		public THSprite mFlickerSprite;

		public int mFlickerFrame;

		public float mFlickerDuration;

		public float mTotalFrames;

		public bool mIsFlickerIncreasing = true;

		public Vector2 mFlickerFlip = new Vector2(0f, 0f);

		private THFastRandom mRandom;

		public THFlickerPlugin(THFlickerPluginData flickerData, ContentManager content)
		{
			mFlickerData = flickerData;
			mRandom = THGame.mGame.GetDateTimeRandom();
			mFlickerDuration = mRandom.Next(mFlickerData.mMinRestLength, mFlickerData.mMaxMaxRestLength);
			mFlickerSprite = new THSprite(content, "Content/Art/Sprites/Packed/Glitches.xml");
			mFlickerSprite.PlayAnimation(mFlickerData.mFlickerAnimation, true);
		}

		internal void Update(float elapsedFrames)
		{
			if (THGame.mGame.GetSettingsData().mFlickerReduction)
			{
				// With flicker reduction on, time runs at a fifth of the speed, so an elapsed 1
				// counts as 0.2 and every wait lasts five times longer.
				elapsedFrames *= 0.2f;
			}
			// Example: elapsed 3 with a time scale of 1.5 advances both counters by 2.
			mTotalFrames += elapsedFrames / mFlickerData.mFlickerTimeScale;
			mFlickerDuration -= elapsedFrames / mFlickerData.mFlickerTimeScale;
			if (!(mFlickerDuration < 0f))
			{
				return;
			}
			int step = 0;
			// Leaving rest always steps up, and the horizontal and vertical flips are rerolled
			// only here, so they hold for the whole burst.
			if (mFlickerFrame == 0)
			{
				step = 1;
				mIsFlickerIncreasing = true;
				if (mRandom.NextDouble() < (double)mFlickerData.mFlipHChance)
				{
					mFlickerFlip.X = 1f;
				}
				else
				{
					mFlickerFlip.X = 0f;
				}
				if (mRandom.NextDouble() < (double)mFlickerData.mFlipVChance)
				{
					mFlickerFlip.Y = 1f;
				}
				else
				{
					mFlickerFlip.Y = 0f;
				}
			}
			else if (mFlickerFrame == mFlickerData.mMaxFlickerFrame)
			{
				// At the top level the walk always steps down.
				step = -1;
			}
			else if (mIsFlickerIncreasing)
			{
				// A failed increase roll gets a second, separate roll for a decrease, and only
				// that case turns the walk downward.
				if (mRandom.NextDouble() < (double)mFlickerData.mChanceToIncrease)
				{
					step = 1;
				}
				else if (mRandom.NextDouble() < (double)mFlickerData.mChanceToDecrease)
				{
					step = -1;
					mIsFlickerIncreasing = false;
				}
				else
				{
					step = 0;
				}
			}
			else
			{
				// Once falling, the walk never rises again until it reaches 0.
				float roll = (float)mRandom.NextDouble();
				if (roll < mFlickerData.mChanceToDecrease)
				{
					step = -1;
				}
				else
				{
					step = 0;
				}
			}
			// Each extra step doubles step (1, 2, 4...), checked against the frame before the step
			// is applied, so the step can overshoot the range; the clamp below keeps the frame
			// within 0..mMaxFlickerFrame.
			while (step != 0 && mFlickerFrame + step > 0 && mFlickerFrame + step < mFlickerData.mMaxFlickerFrame && mRandom.NextDouble() < (double)mFlickerData.mChanceForAdditionalIncrease)
			{
				step += step;
			}
			mFlickerFrame += step;
			mFlickerFrame = (int)MathHelper.Clamp(mFlickerFrame, 0f, mFlickerData.mMaxFlickerFrame);
			float maxLength = mFlickerData.mMaxFlickerLength;
			float amount = (float)mFlickerFrame / (float)mFlickerData.mMaxFlickerFrame;
			// Higher levels give longer waits: with mMaxFlickerLength 10, level 4 of 8 gives
			// amount 0.5 and a bound of 15.
			maxLength *= MathHelper.Lerp(1f, 2f, amount);
			if (mFlickerFrame > 0)
			{
				// The bound passed is (int)maxLength, so a fractional bound is truncated before picking
				// the next duration.
				mFlickerDuration += mRandom.Next(mFlickerData.mMinFlickerLength, (int)maxLength);
			}
			else
			{
				// Back at level 0, the next wait is a rest period.
				mFlickerDuration += mRandom.Next(mFlickerData.mMinRestLength, mFlickerData.mMaxMaxRestLength);
			}
		}

		internal void BeginDraw(int identifier, SpriteBatch spriteBatch, Effect effect)
		{
			int frame = (int)mTotalFrames;
			// The identifier shifts the parity, so different callers alternate out of step.
			frame += identifier;
			int parity = frame & 1;
			// Odd frames show the current level's keyframe and even frames show keyframe 0. For
			// example, a frame count of 7 with identifier 0 gives parity 1, so the current level's
			// keyframe is used.
			int currentKeyFrame = mFlickerFrame * parity;
			THGraphics.SetEffectParameter(effect, "FlickerAmount", 1f);
			THGraphics.SetEffectParameter(effect, "FlickerFlip", mFlickerFlip);
			THGraphics.SetEffectParameter(effect, "FlickerMask", mFlickerSprite.GetTexture());
			THFrameData kframe = mFlickerSprite.GetCurrentAnimation().GetKeyFrame(currentKeyFrame);
			THGraphics.SetEffectParameter(effect, "FlickerFrameBounds", new Vector4(kframe.mU, kframe.mV, kframe.mUVWidth, kframe.mUVHeight));
			THGraphics.SetEffectParameter(effect, "FlickerTextureSize", new Vector2(mFlickerSprite.GetTexture().Width, mFlickerSprite.GetTexture().Height));
		}
	}
}
