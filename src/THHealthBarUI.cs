/*
 * Draws a health bar made of repeated segments. Each segment is one background-texture width and
 * stands for a set number of HP, so the bar's total width grows with max HP. SetHP updates the HP
 * values and the component bounds, which CustomDraw reads. CustomDraw draws in two sprite batches:
 * first the shadow, background and white end caps with the default technique, then the foreground
 * cut to the current HP width. When graphics detail allows, the foreground uses a shader pulse
 * timed to the music beat.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THHealthBarUI : THUIComponent
    {
        ContentManager mContent;

        Texture2D mHealthBGTexture;
        Texture2D mHealthFGTexture;

        float mCurrentHP = 200.0f;
        float mMaxHP = 200.0f;

        float mSegmentWidth;
        int mSegmentHeight;

        float mPointsPerSegment = 100.0f;

        bool mDropShadow = true;
        bool mEndCaps = true;

        public THHealthBarUI(ContentManager content, string fgTexture, string bgTexture, float pointsPerSegment, Vector2 position)
            : base(position)
        {
            mContent        = content;
            mHealthBGTexture= content.Load<Texture2D>("Art/Textures/UI/HUD/"+bgTexture);
            mHealthFGTexture= content.Load<Texture2D>("Art/Textures/UI/HUD/"+fgTexture);

            mSegmentWidth = mHealthBGTexture.Width;
            mSegmentHeight = mHealthBGTexture.Height;

            mPointsPerSegment = pointsPerSegment;

            // Bar width is the number of segments times the segment width; for example, 200 max HP
            // at 100 points per segment with a 32-pixel texture gives 2 * 32 = 64 pixels.
            mBounds = new RectangleF(position.X, position.Y, mMaxHP / pointsPerSegment * mSegmentWidth, mSegmentHeight);
        }

        internal void SetHP(int current, int max)
        {
            mCurrentHP = current;
            mMaxHP = max;

            // Only the width depends on HP, so position and height stay as set in the constructor.
            mBounds.Width = mMaxHP / mPointsPerSegment * mSegmentWidth;
        }

        #region Base class overrides
        public override bool UsesCustomDraw()
        {
            return true;
        }
        #endregion

        internal void EnableDropShadow(bool onoff)
        {
            mDropShadow = onoff;
        }

        internal void EnableEndCaps(bool onoff)
        {
            mEndCaps = onoff;
        }

        public override void CustomDraw(SpriteBatch spriteBatch, RasterizerState rasterizerState)
        {
            // Bounds are relative to the parent, so the parent's location is added to get the
            // screen position.
            Vector2 vec2 = mBounds.Location;
            if (mParent != null)
            {
                RectangleF pbounds = mParent.GetBounds();
                vec2 += pbounds.Location;
            }

            Effect effect = THGame.mGame.GetUIEffect();

            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetUIViewport(effect);

            // Despite the name, this holds pixels per HP point; with a 32-pixel segment at 100
            // points it is 0.32.
            float segments_per_point = (mSegmentWidth / mPointsPerSegment);
            float max_width = segments_per_point * mMaxHP;

            float health_width = segments_per_point * mCurrentHP;
            // Any positive health shows at least 1 pixel (1 HP at 0.32 px/point becomes 1). Health
            // that is close to full but not full is capped one pixel short, so a damaged bar never
            // looks full.
            if (health_width > 0)
            {
                if (health_width < 1)
                    health_width = 1;
                else if (health_width < max_width && health_width > (max_width - 1))
                    health_width = max_width - 1;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, rasterizerState, effect);
            // The shadow is one pixel lower and two pixels wider than the bar, so it shows below
            // and to the right.
            Rectangle sourceRect = new Rectangle((int)vec2.X, (int)vec2.Y + 1, (int)max_width + 2, mSegmentHeight);
            if (mDropShadow == true)
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), sourceRect, Color.Black);
            sourceRect = new Rectangle((int)vec2.X, (int)vec2.Y, (int)max_width, mSegmentHeight);
            // The source rectangle uses screen coordinates, and the PointWrap sampler tiles the
            // texture, so segments repeat across max_width.
            spriteBatch.Draw(mHealthBGTexture, vec2, sourceRect, Color.White);
            if (mEndCaps == true)
            {
                // The end caps are one-pixel white columns just outside the left and right edges,
                // reusing the background's Y and height.
                sourceRect.X = (int)vec2.X - 1;
                sourceRect.Width = 1;
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), sourceRect, Color.White);
                sourceRect.X = (int)vec2.X + (int)max_width;
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), sourceRect, Color.White);
            }
            spriteBatch.End();

            if (THGame.mGame.GetSettingsData().mGraphicsDetail >= 0)
                effect.CurrentTechnique = effect.Techniques["HealthBarTechnique"];
            else
                effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

            sourceRect.X = (int)vec2.X;
            // The foreground keeps the background's Y and height but is only as wide as current
            // health, rounded to whole pixels.
            sourceRect.Width = (int)System.Math.Round(health_width);

            if (THGame.mGame.GetSettingsData().mGraphicsDetail >= 0)
            {
                if (mEnabled == true)
                {
                    float beat_count = THGame.mGame.mAudio.GetBeatCount();
                    THTrackListing currentTrack = THGame.mGame.mAudio.GetCurrentTrack();
                    if (currentTrack != null)
                    {
                        beat_count *= currentTrack.mHealthBarMultiplier;
                    }
                    // Only the fraction of the scaled beat count is kept; for example, 3.25 beats
                    // with a multiplier of 2 gives 6.5, so pct is 0.5 and the pulse sits halfway
                    // across the filled width.
                    float pct = beat_count % 1.0f;
                    float pos = (float)(sourceRect.Width) * pct;

                    float val = 1.0f;

                    //full health pulses bigger!
                    if (health_width != max_width)
                    {
                        val = health_width / max_width;
                    }

                    THGraphics.SetEffectParameter(effect, "PulseVal", val);
                    THGraphics.SetEffectParameter(effect, "PulsePos", pos);
                }
                else
                {
                    // A disabled bar zeroes both pulse values, leaving no pulse.
                    THGraphics.SetEffectParameter(effect, "PulseVal", 0.0f);
                    THGraphics.SetEffectParameter(effect, "PulsePos", 0.0f);
                }
                // The shader gets the filled area's screen rectangle so it can place the pulse in
                // pixel terms.
                THGraphics.SetEffectParameter(effect, "PixelBounds", new Vector4(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height));
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, rasterizerState, effect);
            spriteBatch.Draw(mHealthFGTexture, vec2, sourceRect, Color.White);
            spriteBatch.End();

            // The shared UI effect goes back to the default technique so later UI drawing does not
            // inherit the health-bar shader.
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
        }
    }
}
