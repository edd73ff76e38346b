/*
 * Drives a tile-UV corruption effect in a shader. The constructor fixes the base values: a global
 * tile offset, jittered by a random seeded from the room's pixel bounds, a selection window within
 * 0..1 placed by the date-time random, and a base tile offset multiplier and slider. Update runs a
 * rest/active timer that starts at rest. While active it rerolls the delta values and widens or
 * narrows the window, and each rest restores the base values. BeginDraw sends the summed values to
 * the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    public class THRandomUVPluginData
    {
        public bool mAnimateRandomUV = true;

        public int mMinRestDuration = 60;
        public int mMaxRestDuration = 60;
        public int mMinRandomUVDuration = 1;
        public int mMaxRandomUVDuration = 1;
        public float mChanceToRest = 1f;

        public Vector2 mGlobalTileOffset = Vector2.Zero;

        public int mBaseMinTileOffset;
        public int mBaseMaxTileOffset;
        public int mDeltaMinTileOffset;
        public int mDeltaMaxTileOffset;

        public float mBaseRandomizeGlobalOffsetChance = 0f;
        public int mBaseRandomizeGlobalOffsetRange;
        public float mBasePerTileRandomizeChance = 0f;
        public float mBaseChanceToRandomizeDirectionOfOffset = 0f;

        public float mDeltaRandomizeGlobalOffsetChance = 0f;
        public int mDeltaRandomizeGlobalOffsetRange;
        public float mDeltaPerTileRandomizeChance = 0f;
        public float mDeltaChanceToRandomizeOffsetAmount = 0f;
        public float mDeltaChanceToRandomizeDirectionOfOffset = 0f;
        public float mDeltaChanceToRandomizeSelectionRange = 0f;
    }

    class THRandomUVPlugin
    {        
        public THRandomUVPluginData mRandomizeData;
        public float mRandomizeDuration;
        public float mTotalFrames;

        /// <summary>
        /// Each base value is fixed at construction; each delta is reset when a rest starts.
        /// </summary>
        public Vector2 mBaseGlobalOffset = Vector2.Zero;
        public Vector2 mDeltaGlobalOffset = Vector2.Zero;

        public float mBaseStaticTextureRangeMin;
        public float mBaseStaticTextureRangeMax;
        public float mStaticTextureRangeMin;
        public float mStaticTextureRangeMax;

        private int mBaseTileOffsetMultiplier;
        private int mDeltaTileOffsetMultiplier;

        private float mBaseTileModSlider;
        private float mDeltaTileModSlider;

        /// <summary>
        /// This starts true, so the timer's first expiry ends a rest and starts an active spell
        /// instead of rolling mChanceToRest.
        /// </summary>
        private bool mIsAtRest = true;

        public THRandomUVPlugin(THRandomUVPluginData randomizeData)
        {
            mRandomizeData = randomizeData;

            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            Rectangle roomBounds = room.GetPixelBounds();
            // This is the same seed scheme as the colour plugin, so both plugins seed from the
            // same value in the same room.
            int seed = roomBounds.Y * roomBounds.Width + roomBounds.X;
            THFastRandom ffr = new THFastRandom(seed);

            mBaseGlobalOffset = randomizeData.mGlobalTileOffset;
            if ((float)ffr.NextDouble() < mRandomizeData.mBaseRandomizeGlobalOffsetChance)
            {
                mBaseGlobalOffset.X += ffr.Next(-mRandomizeData.mBaseRandomizeGlobalOffsetRange, mRandomizeData.mBaseRandomizeGlobalOffsetRange);
                mBaseGlobalOffset.Y += ffr.Next(-mRandomizeData.mBaseRandomizeGlobalOffsetRange, mRandomizeData.mBaseRandomizeGlobalOffsetRange);
                
            }

            // The window has width mBasePerTileRandomizeChance and a random start within the space
            // left over; e.g. chance 0.3 and a roll of 0.5 give 0.35..0.65. The start uses the
            // date-time random, so unlike the offsets it moves between visits.
            float chanceForRandomness = randomizeData.mBasePerTileRandomizeChance;
            float range = 1f - chanceForRandomness;
            range = (float)THGame.mGame.GetDateTimeRandom().NextDouble() * range;

            mBaseStaticTextureRangeMin = range;
            mBaseStaticTextureRangeMax = range + chanceForRandomness;
            mStaticTextureRangeMin = mBaseStaticTextureRangeMin;
            mStaticTextureRangeMax = mBaseStaticTextureRangeMax;

            if(mRandomizeData.mAnimateRandomUV)
            {
                mRandomizeDuration = THGame.mGame.GetDateTimeRandom().Next(mRandomizeData.mMinRandomUVDuration, mRandomizeData.mMaxRandomUVDuration);
            }

            // The upper argument here is max + 1, unlike the offset ranges elsewhere in this
            // class.
            mBaseTileOffsetMultiplier = ffr.Next(mRandomizeData.mBaseMinTileOffset, mRandomizeData.mBaseMaxTileOffset + 1);

            if ((float)ffr.NextDouble() < mRandomizeData.mDeltaChanceToRandomizeDirectionOfOffset)
            {
                mBaseTileModSlider = (float)ffr.NextDouble();
            }
        }

        internal void Update(float elapsedFrames)
        {
            if (THGame.mGame.GetSettingsData().mFlickerReduction)
            {
                // Under flicker reduction time runs at a fifth of the speed, as in the colour
                // plugin.
                elapsedFrames *= 0.2f;
            }
            if (!mRandomizeData.mAnimateRandomUV)
            {
                return;
            }

            mTotalFrames += elapsedFrames;
            mRandomizeDuration -= elapsedFrames;

            if (mRandomizeDuration < 0f)
            {
                THFastRandom ffr = THGame.mGame.GetDateTimeRandom();

                // Until the first rest begins, the range fields passed to the effect hold the
                // base window.
                if (mIsAtRest)
                {
                    mIsAtRest = false;
                    // Leaving a rest adds a fresh active duration to the overshoot rather than
                    // assigning it.
                    mRandomizeDuration += ffr.Next(mRandomizeData.mMinRandomUVDuration, mRandomizeData.mMaxRandomUVDuration);
                }
                else
                {
                    // Entering a rest clears every delta and restores the base window, so
                    // BeginDraw sends only base values until the next active spell.
                    if ((float)ffr.NextDouble() <= mRandomizeData.mChanceToRest)
                    {
                        mIsAtRest = true;
                        mRandomizeDuration += ffr.Next(mRandomizeData.mMinRestDuration, mRandomizeData.mMaxRestDuration);
                        mDeltaTileModSlider = 0;
                        mDeltaTileOffsetMultiplier = 0;
                        mStaticTextureRangeMin = mBaseStaticTextureRangeMin;
                        mStaticTextureRangeMax = mBaseStaticTextureRangeMax;
                        mDeltaGlobalOffset = Vector2.Zero;
                    }
                }


                // Each roll below is independent and scales with elapsed frames. They run once
                // right after a rest ends, then on every Update while the timer is negative and
                // the rest roll keeps failing.
                if (!mIsAtRest)
                {
                    if ((float)ffr.NextDouble() < mRandomizeData.mDeltaRandomizeGlobalOffsetChance * elapsedFrames)
                    {
                        // The delta is assigned, not accumulated, so each reroll replaces the
                        // previous one instead of drifting.
                        mDeltaGlobalOffset.X = ffr.Next(-mRandomizeData.mDeltaRandomizeGlobalOffsetRange, mRandomizeData.mDeltaRandomizeGlobalOffsetRange);
                        mDeltaGlobalOffset.Y = ffr.Next(-mRandomizeData.mDeltaRandomizeGlobalOffsetRange, mRandomizeData.mDeltaRandomizeGlobalOffsetRange);
                    }

                    if ((float)ffr.NextDouble() < mRandomizeData.mDeltaChanceToRandomizeOffsetAmount * elapsedFrames)
                    {
                        mDeltaTileOffsetMultiplier = ffr.Next(mRandomizeData.mDeltaMinTileOffset, mRandomizeData.mDeltaMaxTileOffset + 1);
                    }

                    if ((float)ffr.NextDouble() < mRandomizeData.mDeltaChanceToRandomizeDirectionOfOffset * elapsedFrames)
                    {
                        mDeltaTileModSlider = (float)THGame.mGame.GetDateTimeRandom().NextDouble();
                    }

                    if ((float)ffr.NextDouble() < mRandomizeData.mDeltaChanceToRandomizeSelectionRange * elapsedFrames)
                    {
                        // offsetValue maps the roll to -c..c, where c is
                        // mDeltaPerTileRandomizeChance. A positive value moves both ends of the
                        // window outward and a negative one moves them inward; e.g. base
                        // 0.35..0.65, c 0.3 and a roll of 0 give -0.3, so min 0.65 and max 0.35.
                        float offsetValue = (float)ffr.NextDouble();
                        offsetValue -= 0.5f;
                        offsetValue *= 2;
                        offsetValue *= mRandomizeData.mDeltaPerTileRandomizeChance;
                        mStaticTextureRangeMin = mBaseStaticTextureRangeMin - offsetValue;
                        mStaticTextureRangeMax = mBaseStaticTextureRangeMax + offsetValue;

                        // Crossed ends collapse onto the max, so the example above ends as a
                        // zero-width window at 0.35.
                        if (mStaticTextureRangeMin > mStaticTextureRangeMax)
                        {
                            mStaticTextureRangeMin = mStaticTextureRangeMax;
                        }
                    }
                }
            }
        }


        internal void BeginDraw(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            THGraphics.SetEffectParameter(effect, "CorruptionAmount", 1f);
            THGraphics.SetEffectParameter(effect, "GlobalTileOffset", mBaseGlobalOffset + mDeltaGlobalOffset);
            THGraphics.SetEffectParameter(effect, "StaticTextureRangeMin", mStaticTextureRangeMin);
            THGraphics.SetEffectParameter(effect, "StaticTextureRangeMax", mStaticTextureRangeMax);
            // Base and delta multipliers are summed as ints and sent as a float.
            THGraphics.SetEffectParameter(effect, "MaxTileOffset", (float)(mBaseTileOffsetMultiplier + mDeltaTileOffsetMultiplier));
            // The slider is the base plus the delta; during a rest only the base remains.
            THGraphics.SetEffectParameter(effect, "TileModSlider", mBaseTileModSlider + mDeltaTileModSlider);
        }
    }
}
