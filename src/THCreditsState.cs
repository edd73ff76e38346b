/*
 * Runs the end-credits screen as a game state. Initialize loads the tentacle backdrop and a
 * credits XML file for the current language, and lays the credit text out in a window with no
 * frame. It then sets scroll rates so that the text and the backdrop both finish moving when the
 * song reaches TOTAL_SONG_FRAMES. Update moves both layers by the elapsed music frames, keeps the
 * trace sprite fixed to the backdrop, and steps through fade-in, scrolling and fade-out before it
 * returns false. Draw renders the backdrop, the sprite and the window into an off-screen buffer
 * and returns that buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THCreditsState : THGameState
    {
        /// <summary>
        /// mSubState is never assigned in the constructor or in Initialize, so it starts at the
        /// enum default, FADE_IN.
        /// </summary>
        private enum THCreditsSubState
        {
            FADE_IN,
            SCROLL_CREDITS,
            FADE_OUT,
            LOAD_NEXT,
            EXIT
        }

        /// <summary>
        /// Both fades take 90 frames to go between full and zero brightness: fade-in divides a
        /// running count by 90, and fade-out subtracts elapsedFrames/90 on each update.
        /// </summary>
        private const float FADE_IN_DURATION = 90f;
        private const float FADE_OUT_DURATION = 90f;
        private const int WRAP_WIDTH = 400;
        private const int CREDITS_X = 40;
        private const int SPACE_AFTER_HEADING = 8;
        private const int SPACE_BETWEEN_ENTRIES = 8;
        private const int SPACE_BETWEEN_SECTIONS = 32;
        /// <summary>
        /// These are the sprite's coordinates within the backdrop texture; Update adds the
        /// backdrop's scroll offset so the sprite moves with the texture.
        /// </summary>
        private const float TRACE_X = 234f;
        private const float TRACE_Y = 1012f;
        /// <summary>
        /// This is the music-frame count at which both scrolls should end; Initialize subtracts the
        /// frames of the song already played.
        /// </summary>
        private const float TOTAL_SONG_FRAMES = 14400f;
        /// <summary>
        /// These rates are negative pixels per music frame and are set in Initialize, so both
        /// layers move upward.
        /// </summary>
        private float mCreditsScrollRate = 1f;
        private float mTentaclesScrollRate = 1f;
        private THCreditsXML mCreditsXML;
        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private RenderTarget2D mDrawBuffer;
        private Texture2D mTentaclesTexture;
        private THSprite mTraceSprite;
        public THCamera mCamera;

        private THWindow mCreditsWindow;
        private float mFadeCount;
        private THSaveData mSaveData;
        private THCreditsSubState mSubState;

        private Vector2 mCreditsScrollPos;
        private Vector2 mTentaclesScrollPos;
        /// <summary>
        /// This is the backdrop height minus 272. It limits how far the backdrop scrolls and scales
        /// the black-to-white tint in Draw.
        /// </summary>
        private float mTentaclesScrollAmount;

        public THCreditsState(GraphicsDeviceManager deviceManager, ContentManager content, THSaveData saveData, THSprite traceSprite)
        {
            mDeviceManager = deviceManager;
            mContent = content;
            mSaveData = saveData;
            mTraceSprite = traceSprite;
        }

        public override void Initialize()
        {
            SetPaused(false);
            mFadeCount = 0f;
            RebuildRenderTargets();
            THGame.mGame.GetBackgroundEffect().CurrentTechnique = THGame.mGame.GetBackgroundEffect().Techniques["DefaultTechnique"];
            mTentaclesTexture = mContent.Load<Texture2D>("Art/Textures/UI/Credits/TentaclesFull");
            // The path is built from the language enum's name, and the result is cast, so a file
            // that deserializes to another type throws here.
            var xml = (THCreditsXML) THXMLDataLoader.Deserialize("Content/Text/Credits_" + THGame.mGame.GetLanguage().ToString() + ".xml",
                typeof (THCreditsXML));
            xml.Initialize();
            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());
            mCamera.SetPosition(THGame.mGraphics.GetDrawWidth()/2, THGame.mGraphics.GetDrawHeight()/2);

            mCreditsScrollPos = new Vector2(CREDITS_X, 272f);
            mTentaclesScrollPos = Vector2.Zero;

            // The 9999999 height is only a placeholder; CreateCreditsWindow replaces it with the
            // measured content height unless the XML has no sections.
            mCreditsWindow =
                CreateCreditsWindow(xml, new RectangleF(mCreditsScrollPos.X, mCreditsScrollPos.Y, 480, 9999999f));
            // The text travels its own height plus its 272 starting offset. For example, a
            // 1000-pixel window with 2400 song frames already played gives totalFrames = 12000 and
            // a rate of -1272/12000, about -0.106 pixels per frame.
            float creditsHeight = mCreditsWindow.GetBounds().Height + 272f;
            // If the song is at or past TOTAL_SONG_FRAMES, this value is zero or negative, and the
            // rates below become infinite or positive.
            float totalFrames = TOTAL_SONG_FRAMES - THGame.mGame.mAudio.GetCurrentSongFrames();
            mCreditsScrollRate = (-creditsHeight)/totalFrames;

            // For example, a 1000-pixel-high texture gives 728: the backdrop stops at -728, which
            // leaves its bottom 272 rows at the top of the view.
            mTentaclesScrollAmount = mTentaclesTexture.Height - 272;
            mTentaclesScrollRate = -mTentaclesScrollAmount/totalFrames;

            var traceStartPos = new Vector2(TRACE_X, TRACE_Y);
            mTraceSprite.PlayAnimation("Death", true);
            // Jumping to the last key frame shows the final pose of the "Death" animation instead
            // of playing it from the start.
            mTraceSprite.SetFrameIndex(mTraceSprite.GetKeyFrameCount() - 1);
            mTraceSprite.SetFacing(THFacingDirs.Right);
            mTraceSprite.SetPosition(traceStartPos);
        }

        public override void Shutdown()
        {
            mDrawBuffer.Dispose();
            base.Shutdown();
        }

        public override void RebuildRenderTargets()
        {
            // The old buffer is disposed before it is replaced, so calling this again does not
            // leave an undisposed render target behind.
            if (mDrawBuffer != null)
                mDrawBuffer.Dispose();
            mDrawBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "CreditsState_DrawBuffer");
        }

        /// <summary>
        /// Stacks text vertically from y 0 in window-local space, centred within WRAP_WIDTH. For
        /// example, a 20-pixel heading and two 16-pixel entries add 20+8+16+8+16+32 = 100.
        /// </summary>
        public THWindow CreateCreditsWindow(THCreditsXML creditsXML, RectangleF windowBounds)
        {
            var window = new THWindow(mContent, "FramePink", windowBounds, true);
            window.SetWindowFrameVisible(false);
            float curHeight = 0f;
            // With no sections, the window keeps the bounds it was given, including the
            // placeholder height.
            if (creditsXML.mSections == null)
                return window;
            foreach (THCreditSection creditSection in creditsXML.mSections)
            {
                var headingPos = new Vector2(0, curHeight);
                var headingText = new THTextBlock(THGame.mGame.GetHeadingFont(), creditSection.mTitle, headingPos, WRAP_WIDTH,
                    false);
                headingText.SetTextEffects(THTextEffectsEnum.OUTLINE);
                headingText.SetEffectOffset(1.5f);
                headingText.SetColor(creditSection.GetHeadingColor());
                headingText.SetAlignment(THTextAlignment.Center);
                window.AddComponent(headingText);
                curHeight += headingText.GetBounds().Height;
                curHeight += SPACE_AFTER_HEADING;
               
                // The continue skips the 32-pixel section gap, so an empty section adds only its
                // heading height plus 8.
                if ((creditSection.mCreditsEntries == null) || (creditSection.mCreditsEntries.Count <= 0))
                    continue;
                for (int c = 0; c < creditSection.mCreditsEntries.Count; c++)
                {
                    var entryPos = new Vector2(0, curHeight);
                    string creditEntry = creditSection.mCreditsEntries[c];
                    var entryText = new THTextBlock(THGame.mGame.GetMediumFont(), creditEntry, entryPos, WRAP_WIDTH, false);
                    entryText.SetTextEffects(THTextEffectsEnum.OUTLINE);
                    entryText.SetEffectOffset(1.5f);
                    entryText.SetColor(creditSection.GetEntryColor());
                    entryText.SetAlignment(THTextAlignment.Center);
                    window.AddComponent(entryText);
                    curHeight += entryText.GetBounds().Height;
                    // Spacing goes only between entries, not after the last one, because the
                    // section gap follows.
                    if (c < creditSection.mCreditsEntries.Count - 1)
                        curHeight += SPACE_BETWEEN_ENTRIES;
                }
                curHeight += SPACE_BETWEEN_SECTIONS;
            }
            // The accumulated height becomes the real window height, which Update uses to detect
            // when the credits have scrolled off.
            windowBounds.Height = curHeight;
            window.SetBounds(windowBounds);
            return window;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // Scrolling is driven by music frames, not game frames, so the text stays in step with
            // the song. The credits have no limit, but the backdrop is clamped at
            // -mTentaclesScrollAmount.
            mCreditsScrollPos.Y += mCreditsScrollRate*elapsedMusicFrames;
            mTentaclesScrollPos.Y += mTentaclesScrollRate*elapsedMusicFrames;
            mTentaclesScrollPos.Y = Math.Max(mTentaclesScrollPos.Y, -mTentaclesScrollAmount);
            if (mCreditsWindow != null)
            {
                mCreditsWindow.SetPosition(mCreditsScrollPos);
                mCreditsWindow.Update(elapsedFrames);
            }
            // The offsets are truncated to ints in the same way as the backdrop's draw position in
            // Draw, so the sprite and the texture move together in whole pixels.
            var tracePosition = new Vector2((int) mTentaclesScrollPos.X + TRACE_X, (int) mTentaclesScrollPos.Y + TRACE_Y);
            mTraceSprite.SetPosition(tracePosition);

            switch (mSubState)
            {
                case THCreditsSubState.FADE_IN:
                    mFadeCount += elapsedFrames;
                    // For example, after 45 frames the brightness is 45/90 = 0.5.
                    float screenBrightness = mFadeCount/FADE_IN_DURATION;
                    screenBrightness = MathHelper.Clamp(screenBrightness, 0.0f, 1f);
                    THGame.mGraphics.SetScreenBrightness(screenBrightness);
                    if (mFadeCount >= FADE_IN_DURATION)
                        mSubState = THCreditsSubState.SCROLL_CREDITS;
                    break;

                case THCreditsSubState.SCROLL_CREDITS:
                    // This ends once the window's top has risen above the origin by more than its
                    // height, or when OK or Cancel is pressed. The next state is set before the
                    // fade begins.
                    if ((-mCreditsScrollPos.Y > mCreditsWindow.GetBounds().Height) ||
                        (THGame.mGame.mInput.CancelDepressed() || (THGame.mGame.mInput.OKDepressed())))
                    {
                        mNextState = new THFinalScoreState(mDeviceManager, mContent, mSaveData);
                        mSubState = THCreditsSubState.FADE_OUT;
                    }
                    break;

                case THCreditsSubState.FADE_OUT:
                    float screenBrightness2 = THGame.mGraphics.GetScreenBrightness();
                    screenBrightness2 -= elapsedFrames / FADE_OUT_DURATION;
                    screenBrightness2 = MathHelper.Clamp(screenBrightness2, 0.0f, 1f);
                    THGame.mGraphics.SetScreenBrightness(screenBrightness2);

                    // Music volume follows brightness, so sound and picture fade out together. The
                    // exact zero test works because Clamp pins the value to 0.
                    float musicVol = screenBrightness2;
                    THGame.mGame.mAudio.SetMusicVolume(musicVol);
                    if (screenBrightness2 == 0f)
                        mSubState = THCreditsSubState.LOAD_NEXT;
                    break;

                case THCreditsSubState.LOAD_NEXT:
                    // This is the only substate that returns false; every other substate,
                    // including EXIT, falls through to return true.
                    return false;
            }
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
             int beatCount = (int)THGame.mGame.mAudio.GetBeatCount();
            THGame.mGraphics.SetRenderTarget(mDrawBuffer);
            // The tint goes from 0 at the start to 1 at full scroll, so the backdrop brightens
            // from black; halfway gives mid-grey. The clamp in Update keeps it at or below 1.
            float colorLerpVal = Math.Abs(mTentaclesScrollPos.Y/mTentaclesScrollAmount);
            Color lerpColor = Color.Lerp(Color.Black, Color.White, colorLerpVal);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone);

            var tentaclesDrawPos = new Vector2((int) mTentaclesScrollPos.X, (int) mTentaclesScrollPos.Y);
            spriteBatch.Draw(mTentaclesTexture, tentaclesDrawPos, lerpColor);
           mTraceSprite.Draw(spriteBatch);
            spriteBatch.End();
            // The window is drawn after End, so it appears over the backdrop and the sprite in the
            // same buffer.
            if (mCreditsWindow != null)
                mCreditsWindow.Draw(spriteBatch);
            return mDrawBuffer;
        }
    }
}
