/*
 * Drives a colour-remapping glitch in a shader through a lookup texture. A random seeded from the
 * room picks the base luminance scramble and base UV offset. Update runs a frame-counted timer
 * that alternates between rest and active spells and jitters an extra UV offset. BeginDraw passes
 * the texture, the tints and the summed offset to the effect. Durations and jitter come from the
 * game's date-time random, so they differ between visits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    public class THRandomColorPluginData
    {
        public string mColorTexture;

        public bool mAnimateRandomColor = true;

        /// <summary>
        /// Durations are counted in frames. mChanceToRest is rolled on each Update after an active
        /// spell's timer has expired.
        /// </summary>
        public int mMinRestDuration = 4;
        public int mMaxRestDuration = 60;
        public int mMinRandomColorDuration = 2;
        public int mMaxRandomColorDuration = 25;
        public float mChanceToRest = 0.25f;
        public Color mShadowTint = Color.White;
        public Color mHighlightTint = Color.White;
        public float mShadowHighlightTintAmount = 1f;

        public float mBaseScrambleLuminanceChance = 1f;
        public float mBaseRandomizeColorUVChance = 0.5f;
        public int mBaseRandomizeColorUVRange = 12;
        public float mDeltaRandomizeColorUVChance = 0.25f;
        public int mDeltaRandomizeColorUVRange = 12;
    }

    class THRandomColorPlugin
    {
        public THRandomColorPluginData mRandomizeData;

        private Texture2D mColorTexture;
        public float mRandomizeDuration;
        public float mTotalFrames;

        private Vector2 mBaseColorUVOffset = Vector2.Zero;
        private Vector2 mDeltaColorUVOffset = Vector2.Zero;
        private float mBaseScrambleLuminance;
        private float mShadowHighlightTintAmount;


        private bool mIsAtRest = false;

        public THRandomColorPlugin(THRandomColorPluginData randomizeData, Microsoft.Xna.Framework.Content.ContentManager content)
        {
            mRandomizeData = randomizeData;
            mColorTexture = content.Load<Texture2D>("Art/Textures/Glitches/" + mRandomizeData.mColorTexture);

            InitializeBaseValues();
        }
        internal void InitializeBaseValues()
        {
            THRoom room = THGame.GetGameplay().GetCurrentRoom();
            Rectangle roomBounds = room.GetPixelBounds();
            // The seed depends only on the room's pixel bounds; e.g. X 320, Y 180 and width 320
            // give 180 * 320 + 320 = 57920.
            int seed = roomBounds.Y * roomBounds.Width + roomBounds.X;
            THFastRandom ffr = new THFastRandom(seed);

            mShadowHighlightTintAmount = mRandomizeData.mShadowHighlightTintAmount;

            // If this roll fails, mBaseScrambleLuminance keeps its current value, which is 0 on
            // the first call.
            if ((float)ffr.NextDouble() < mRandomizeData.mBaseScrambleLuminanceChance)
            {
                mBaseScrambleLuminance = 1f;
            }

            if ((float)ffr.NextDouble() < mRandomizeData.mBaseRandomizeColorUVChance)
            {
                // This adds to the current offset rather than replacing it, so calling the method
                // again shifts the base further.
                mBaseColorUVOffset.X += ffr.Next(-mRandomizeData.mBaseRandomizeColorUVRange, mRandomizeData.mBaseRandomizeColorUVRange);
                mBaseColorUVOffset.Y += ffr.Next(-mRandomizeData.mBaseRandomizeColorUVRange, mRandomizeData.mBaseRandomizeColorUVRange);
            }

            if (mRandomizeData.mAnimateRandomColor)
            {
                mRandomizeDuration = THGame.mGame.GetDateTimeRandom().Next(mRandomizeData.mMinRandomColorDuration, mRandomizeData.mMaxRandomColorDuration);
            }
        }


        internal void Update(float elapsedFrames)
        {
            if(THGame.mGame.GetSettingsData().mFlickerReduction)
            {
                // Under flicker reduction each frame counts as 0.2, so the timers and the
                // per-frame chances below run at a fifth of the speed.
                elapsedFrames *= 0.2f;
            }
        
            THFastRandom random = THGame.mGame.GetDateTimeRandom();

            if(!mRandomizeData.mAnimateRandomColor)
            {
                // The method returns before mTotalFrames advances, so mTotalFrames stays 0 while
                // animation is off.
                return;
            }

            mTotalFrames += elapsedFrames;
            mRandomizeDuration -= elapsedFrames;

            // New durations are added to the overshoot rather than assigned; e.g. -0.5 plus a new
            // 10 gives 9.5.
            if (mRandomizeDuration < 0f)
            {
                if (mIsAtRest)
                {
                    mIsAtRest = false;
                    mRandomizeDuration += THGame.mGame.GetDateTimeRandom().Next(mRandomizeData.mMinRandomColorDuration, mRandomizeData.mMaxRandomColorDuration);
                }
                else
                {
                    // If this roll fails, the timer stays negative. The roll then repeats on every
                    // Update, and the delta below can change each frame until a rest starts.
                    if ((float)THGame.mGame.GetDateTimeRandom().NextDouble() <= mRandomizeData.mChanceToRest)
                    {
                        mIsAtRest = true;
                        mDeltaColorUVOffset = Vector2.Zero;
                        mRandomizeDuration += THGame.mGame.GetDateTimeRandom().Next(mRandomizeData.mMinRestDuration, mRandomizeData.mMaxRestDuration);
                    }
                }
                
                if(!mIsAtRest)
                {
                    // This also runs once right after a rest ends. The chance scales with elapsed
                    // frames, e.g. 0.25 at one frame. The delta accumulates, so it wanders until
                    // the next rest zeroes it.
                    if((float)random.NextDouble() < mRandomizeData.mDeltaRandomizeColorUVChance * elapsedFrames)
                    {
                        mDeltaColorUVOffset.X += random.Next(-mRandomizeData.mDeltaRandomizeColorUVRange, mRandomizeData.mDeltaRandomizeColorUVRange);
                        mDeltaColorUVOffset.Y += random.Next(-mRandomizeData.mDeltaRandomizeColorUVRange, mRandomizeData.mDeltaRandomizeColorUVRange);
                    }
                }
            }
                     

        }


        internal void BeginDraw(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            THGraphics.SetEffectParameter(effect, "ColorTexture", mColorTexture);
            THGraphics.SetEffectParameter(effect, "ColorizeAmount", 1f);
            THGraphics.SetEffectParameter(effect, "ColorTextureSize", new Vector2(mColorTexture.Width, mColorTexture.Height));
            THGraphics.SetEffectParameter(effect, "ShadowTint", mRandomizeData.mShadowTint.ToVector4());
            THGraphics.SetEffectParameter(effect, "HighlightTint", mRandomizeData.mHighlightTint.ToVector4());
            THGraphics.SetEffectParameter(effect, "ShadowHighlightTintAmount", mShadowHighlightTintAmount);
            THGraphics.SetEffectParameter(effect, "ScrambleLuminance", mBaseScrambleLuminance);
            

            // Base and delta are summed, so the effect sees only the base offset while at rest.
            THGraphics.SetEffectParameter(effect, "ColorUVOffset", mBaseColorUVOffset + mDeltaColorUVOffset);


        }
    }
}
