using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// A named glitch look from Glitches.XML. Each plugin is optional; a missing element leaves
    /// that part of the look out.
    /// </summary>
    public class THGlitchVisualData
    {
        [XmlAttribute("mName")]
        public string mName;

        public THFlickerPluginData mFlicker;

        public THRandomColorPluginData mRandomColor;

        public THRandomUVPluginData mRandomUV;
    }

    /// <summary>
    /// The flicker, colour and tile-offset plugins of one glitch look, as set on a glitch shader
    /// (the creature or glitchable tile effect) around a draw. The colour and offset plugins seed
    /// from the current room, so a visual is made while its room is current.
    /// </summary>
    internal class THGlitchVisual
    {
        THFlickerPlugin mFlicker;
        THRandomColorPlugin mRandomColor;
        THRandomUVPlugin mRandomUV;
        Effect mEffect;

        public THGlitchVisual(THGlitchVisualData visualData, ContentManager content)
        {
            if (visualData.mFlicker != null)
            {
                mFlicker = new THFlickerPlugin(visualData.mFlicker, content);
            }
            if (visualData.mRandomColor != null)
            {
                mRandomColor = new THRandomColorPlugin(visualData.mRandomColor, content);
            }
            if (visualData.mRandomUV != null)
            {
                mRandomUV = new THRandomUVPlugin(visualData.mRandomUV);
            }
        }

        internal void Update(float elapsedFrames)
        {
            if (mFlicker != null)
                mFlicker.Update(elapsedFrames);
            if (mRandomColor != null)
                mRandomColor.Update(elapsedFrames);
            if (mRandomUV != null)
                mRandomUV.Update(elapsedFrames);
        }

        /// <summary>
        /// Sets the plugins' parameters on effect before a draw with it. identifier shifts the
        /// flicker's frame parity, so things sharing a visual flicker out of step.
        /// </summary>
        public void BeginDrawCommon(int identifier, SpriteBatch spriteBatch, Effect effect)
        {
            mEffect = effect;
            if (mFlicker != null)
                mFlicker.BeginDraw(identifier, spriteBatch, effect);
            if (mRandomColor != null)
                mRandomColor.BeginDraw(spriteBatch, effect);
            if (mRandomUV != null)
                mRandomUV.BeginDraw(spriteBatch, effect);
        }

        /// <summary>
        /// Turns the plugins' amounts on the effect from BeginDrawCommon back to zero, so later
        /// draws with that effect are not glitched.
        /// </summary>
        public void EndDrawCommon(SpriteBatch spriteBatch)
        {
            if (mEffect == null)
                return;
            THGraphics.SetEffectParameter(mEffect, "FlickerAmount", 0.0f);
            THGraphics.SetEffectParameter(mEffect, "ColorizeAmount", 0.0f);
            THGraphics.SetEffectParameter(mEffect, "CorruptionAmount", 0.0f);
            mEffect = null;
        }
    }
}
