/*
 * Drives a small floating creature that chases the hero while bobbing on a wave. Each update moves
 * an unseen anchor point, mGeneralPosition, toward the hero plus a per-spawn offset, then sets the
 * drawn position to that anchor plus a wave offset. The constructor randomises the wave phase,
 * amplitudes and top speed of each spawn, and SetParent widens its starting offset from the
 * parent, so spawns of the same parent spread out and move out of step.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
	internal class THBlurstSpawn : THCreature
	{
		private static float WAVE_PER_BEAT_X = 6.397f;
		private static float WAVE_PER_BEAT_Y = 8.293f;

		/// <summary>
		/// Anchor that the chase moves; mPosition is this anchor plus the wave offset, so the wave
		/// never feeds back into the chase.
		/// </summary>
		private Vector2 mGeneralPosition;

		private static float MAX_FOLLOW_SPEED = 8f;
		private static float MIN_FOLLOW_SPEED = 2f;
		private static float ACCELERATION = 1/8f;
		private static float MIN_TARGET_DISTANCE = MAX_FOLLOW_SPEED;
		private float mElapsedFrames;
		private float mCurrentSpeed;
		private THBlurst mParent;
		private Vector2 mStartOffset = Vector2.Zero;
		private float mBeatOffset;
		private float mMaxFollowSpeed = MAX_FOLLOW_SPEED;
		private float mAmplitudeX = 20f;
		private float mAmplitudeY = 20f;
		private const float MIN_START_OFFSET_MULTIPLIER = 2f;
		private const float MAX_START_OFFSET_MULTIPLIER = 8f;
		private const float MIN_AMPLITUDE = 10f;
		private const float MAX_AMPLITUDE = 20f;

		public THBlurstSpawn(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			mSprite.PlayAnimation("BlurstSpawn", true);
			mPosition = position;
			mGeneralPosition = position;
			mSprite.SetPosition(position);

			mVelocity = Vector2.Zero;
			mFacing = THFacingDirs.Left;
			// Randomised ranges are: phase in [-1, 1], top speed in [2, 8] and each amplitude in
			// [10, 20].
			mBeatOffset = MathHelper.Lerp(-1f, 1f, (float)mRandom.NextDouble());
			mMaxFollowSpeed = MathHelper.Lerp(MIN_FOLLOW_SPEED, MAX_FOLLOW_SPEED, (float)mRandom.NextDouble());
			mAmplitudeX = MathHelper.Lerp(MIN_AMPLITUDE, MAX_AMPLITUDE, (float)mRandom.NextDouble());
			mAmplitudeY = MathHelper.Lerp(MIN_AMPLITUDE, MAX_AMPLITUDE, (float)mRandom.NextDouble());
		}

		internal void SetParent(THBlurst parent)
		{
			mParent = parent;
			// The offset is the spawn's distance from the parent's first attachment point, scaled
			// by 2 to 8. Example: spawn at (110, 100), attachment point at (100, 100), multiplier
			// 4, giving offset (40, 0), so it chases a point 40 units right of the hero. Before
			// SetParent the offset is zero and the spawn targets the hero itself.
			mStartOffset = mGeneralPosition - parent.GetSprite().GetAttachmentPoint(0);
			mStartOffset = mStartOffset * MathHelper.Lerp(MIN_START_OFFSET_MULTIPLIER, MAX_START_OFFSET_MULTIPLIER, (float)mRandom.NextDouble());
		}

		protected override void UpdateInternal(float elapsedFrames)
		{

			if (mIsAlive && !mPaused && mDamageStunFrames == 0)
			{
				if (THGame.GetGameplay().GetHero() != null)
				{
					Vector2 diff = THGame.GetGameplay().GetHero().GetPosition() + mStartOffset - mGeneralPosition;
					// The stop distance equals the spawn's own top speed, so it halts once one
					// full-speed step would reach the target, and its speed resets to zero.
					if (diff.Length() > mMaxFollowSpeed)
					{
						// Speed grows by 1/8 per frame up to the cap. Example: with a cap of 4 it
						// takes 32 frames to reach full speed, moving 0.125 units in the first
						// frame.
						mCurrentSpeed += ACCELERATION * elapsedFrames;
						if (mCurrentSpeed > mMaxFollowSpeed)
						{
							mCurrentSpeed = mMaxFollowSpeed;
						}
						diff.Normalize();
						mGeneralPosition += diff * (mCurrentSpeed * elapsedFrames);
					}
					else
					{
						mCurrentSpeed = 0f;
					}
				}
				// The wave clock advances only while alive, unpaused and not stunned, so the
				// bobbing freezes during damage stun.
				mElapsedFrames += elapsedFrames;
				mPosition = mGeneralPosition + ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, mAmplitudeX, mAmplitudeY);
			}
			base.UpdateInternal(elapsedFrames);
		}
	}
}
