/*
 * Plays the item pickup sequence while gameplay is frozen. Initialize pauses the hero, room,
 * projectiles and game audio, halves the music, and builds the message. For tools and weapons it
 * also builds a block of random glyph lines. Update steps four sub-states in order: the hero and
 * item glow white, a pair of sprite explosions plays, the glow reverses while the glyph block
 * fades, and the acquired-item message waits for Jump or Fire. ResumePlay hands the item to the
 * hero, may queue a follow-up state and lifts the pauses; Update returns false straight after it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace WelveRex
{
    internal class THAcquireItemState : THGameState
    {
        // flash has to outlast the sprite flash, but it's to cover up the trace sprite swap
        public static float mFadeOutDuration = 30;

        /// <summary>
        /// Frame count for the reverse glow. Update's third sub-state turns the white fade from 1
        /// back to 0 over this span, four times the 30-frame glow-up.
        /// </summary>
        public static float mFadeInDuration = 120;

        /// <summary>
        /// Draw reads only its Location, (112, 16). The const fields can be used here even though
        /// they are declared below, because they are compile-time values.
        /// </summary>
        private static RectangleF PRIMORDIAL_CODE_BOUNDS = new RectangleF(PRIMORDIAL_CODE_X, PRIMORDIAL_CODE_Y, PRIMORDIAL_CODE_WIDTH, PRIMORDIAL_CODE_HEIGHT);

        /// <summary>
        /// The glyph block always has this many lines, and each one is either blank or a
        /// random-length run built in Initialize.
        /// </summary>
        private const int PRIMORDIAL_CODE_LINES = 20;
        private const int MIN_PRIMORDIAL_CODE_LINE_LENGTH = 8;
        /// <summary>
        /// Bounds handed to THFastRandom.Next for a line's length. The final slot of each line
        /// holds a '\0', so a line of length n counts at most n minus one characters.
        /// </summary>
        private const int MAX_PRIMORDIAL_CODE_LINE_LENGTH = 32;
        private const float PRIMORDIAL_CODE_SPACING = 1.5f;
        private const float PRIMORDIAL_CODE_WIDTH = 256;
        private const float PRIMORDIAL_CODE_HEIGHT = 240;
        private const float PRIMORDIAL_CODE_X = 112;
        private const float PRIMORDIAL_CODE_Y = 16;
        /// <summary>
        /// Peak opacity of the glyphs; Draw multiplies it by mCodeAlpha.
        /// </summary>
        private const float PRIMORDIAL_CODE_ALPHA = 0.7f;
        /// <summary>
        /// Frames the teletype takes to reveal every counted character; copied into
        /// mCodeFrameTotal.
        /// </summary>
        private const float PRIMRODIAL_CODE_TELETYPE_DURATION = 60;

        private THHero mHero;
        private THItem mItem;
        /// <summary>
        /// Built in Initialize with the quick-select slot, opened when the reverse glow ends, and
        /// polled until it reports finished.
        /// </summary>
        private THItemAquiredMessage mItemMessage;

        /// <summary>
        /// Selects the branch Update runs. mFrameCount and mFrameTotal are reset on each transition
        /// so they time the new sub-state.
        /// </summary>
        private THAcquireItemSubState mSubState;
        private float mFrameTotal;
        private float mFrameCount;
        /// <summary>
        /// Music volume captured in Initialize so ResumePlay can put it back.
        /// </summary>
        private float mPreviousMusicVolume = 1.0f;

        private List<string> mPrimordialCode;
        /// <summary>
        /// Upper bound of the teletype: one per blank line plus length minus one for each other
        /// line.
        /// </summary>
        private int mTotalCodeChars = 0;
        
        // tracks teletype progress
        private int mCurrentCodeChars = 0;
        // add an extra fade animation after the primordial code is fully revealed so that it
        // doesn't suddenly disappear into a dramatic gameplay shot
        private float mCodeFrameCount = 0;
        /// <summary>
        /// Stays 0 for items that are neither tools nor weapons. This does no harm, because only
        /// Update's tool and weapon branch divides by it.
        /// </summary>
        private float mCodeFrameTotal;
        // current fade
        private float mCodeAlpha = 1;

        /// <summary>
        /// Entered strictly in declaration order, and each value names what is on screen while
        /// Update sits in it.
        /// </summary>
        private enum THAcquireItemSubState
        {
            TRACE_GLOWS_WHITE,
            SPRITE_FLASH_PLAYS,
            TRACE_FADES_BACK_IN,
            DISPLAY_MESSAGE, 
        }

        public THAcquireItemState(THHero hero, THItem item)
        {
            mHero = hero;
            mItem = item;
        }

        public override void Initialize()
        {
            // Everything frozen here is released again at the end of ResumePlay.
            mHero.SetPaused(true);
            THGame.GetGameplay().GetCurrentRoom().SetFullyPaused(true);
            THGame.GetGameplay().GetEffectsManager().SetProjectilesPaused(true);
            THGame.mGame.mAudio.PauseGame();

            mSubState = THAcquireItemSubState.TRACE_GLOWS_WHITE;
            mFrameCount = 0;
            // The first sub-state times the glow-up against mFadeOutDuration.
            mFrameTotal = mFadeOutDuration;

            // Save for restore.  Reduce music, start flash.
            mPreviousMusicVolume = THGame.mGame.mAudio.GetMusicVolume();
            // The volume is halved rather than set outright, so a saved 0.8 plays at 0.4 during
            // the sequence.
            THGame.mGame.mAudio.SetMusicVolume(mPreviousMusicVolume * 0.5f);

            THGame.mGame.GetItemFactory().GetWhiteOutSound().Play();

            // Register this new quick select item and pass to the item message so it can display the button assignment.
            int quickSelect = -1;

            // The slot comes from the save, so the message can show which button the new item
            // lands on.
            quickSelect = THGame.mGame.GetCurrentSave().GetNextAvailableQuickSelect();

            mItemMessage = new THItemAquiredMessage(mItem.mItemData, THGame.mGame.mContent, quickSelect);
            mItemMessage.Initialize();

            // initialize primordial code
            if (mItem.mItemData.mItemRecord.mType == THItemType.TOOL || mItem.mItemData.mItemRecord.mType == THItemType.WEAPON)
            {
                // Seeding from the name's hash makes the same item produce the same glyph block
                // whenever that hash repeats.
                THFastRandom rand = new THFastRandom(mItem.mItemData.mItemRecord.mName.GetHashCode());

                mPrimordialCode = new List<string>();

                // tracks indent level
                int indent = 0;
                for (int i=0; i<PRIMORDIAL_CODE_LINES; i++)
                {
                    // About one line in ten is blank. A blank line still counts one character, so
                    // the teletype lingers on it briefly.
                    if (rand.NextFloat() < 0.1f)
                    {
                        // empty line
                        mPrimordialCode.Add("");
                        // This keeps mTotalCodeChars in step with the teletype's per-character
                        // progress.
                        mTotalCodeChars += 1;
                        continue;
                    }

                    int length = rand.Next(MIN_PRIMORDIAL_CODE_LINE_LENGTH, MAX_PRIMORDIAL_CODE_LINE_LENGTH);
                    char[] line_contents = new char[length];

                    // The indent drifts by two. A first draw below 0.125 indents; otherwise a
                    // second draw below 0.25 outdents. Each line therefore moves at most one step.
                    if (rand.NextFloat() < 0.25f/2)
                    {
                        indent += 2;
                    }
                    else if (rand.NextFloat() < 0.5f/2)
                    {
                        indent -= 2;
                    }
                    // Clamping keeps the indent from going negative or reaching the terminator
                    // slot. For example, a length of 10 caps it at 9, which leaves no glyphs on
                    // that line.
                    indent = (int)MathHelper.Clamp(indent, 0, length - 1);
                    // print spaces
                    int c;
                    // Leading spaces are counted as characters, so the teletype reveals
                    // indentation too.
                    for (c=0; c<indent && c<length-1; c++)
                    {
                        line_contents[c] = ' ';
                        mTotalCodeChars += 1;
                    }

                    for (c=indent; c<length-1; c++)
                    {
                        // One draw per glyph picks roughly 10% hex digits, 10% spaces and 80%
                        // lowercase letters.
                        float rand_glyph = rand.NextFloat();

                        if (rand_glyph < 0.1f)
                        {
                            // print a hex digit
                            int rand_num = rand.Next(0, 16);
                            // Values below 10 become the digits '0' to '9'.
                            if (rand_num < 10)
                            {
                                line_contents[c] = (char)('0' + rand_num);
                            }
                            else
                            {
                                // Values 10 to 15 map to 'A' to 'F'.
                                line_contents[c] = (char)('A' + rand_num - 10);
                            }
                        }
                        else if (rand_glyph < 0.2f)
                        {
                            // print space
                            line_contents[c] = ' ';
                        }
                        else
                        {
                            // print lower case char
                            line_contents[c] = (char)rand.Next('a', 'z' + 1);
                        }

                        mTotalCodeChars += 1;
                    }
                    // The '\0' stays in the string but is not counted. A length of 10 with indent
                    // 2 gives 2 spaces, 7 glyphs and the terminator, adding 9 to mTotalCodeChars.
                    line_contents[length - 1] = '\0';

                    string str = new String(line_contents);

                    mPrimordialCode.Add(str);
                }

                mCodeFrameTotal = PRIMRODIAL_CODE_TELETYPE_DURATION;
            }

            base.Initialize();
        }

        internal void ResumePlay()
        {
            // For this one item a THEpiphanyState is queued and the saved music volume is not
            // restored here. Every other item gets its volume back.
            if (mItem.mItemData.mItemRecord.mName == "DataDisruptor")
            {
                THEpiphanyState epiphanyState = new THEpiphanyState();

                THGame.mGame.AddUIState(epiphanyState);
            }
            else
            {
                THGame.mGame.mAudio.SetMusicVolume(mPreviousMusicVolume);
            }

            // The item record is granted before any cutscene is queued or play is unpaused.
            mHero.AcquireItem(mItem.mItemData.mItemRecord);

            // The dialogue key is built from the name, so a name of Foo gives DIALOGUE_FooAcquire.
            // The cutscene is skipped when the save marks that key completed, or when the factory
            // returns null.
            string directory_name = "DIALOGUE_" + mItem.mItemData.mItemRecord.mName + "Acquire";

            if (THGame.mGame.GetCurrentSave().IsCompleted(directory_name) == false)
            {
                THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(directory_name, THGame.GetGameplay().GetContent(), null);

                if (cutscene != null)
                {
                    THGame.mGame.AddUIState(cutscene);
                }
            }

            // This undoes the four pauses from Initialize.
            mHero.SetPaused(false);
            THGame.GetGameplay().GetCurrentRoom().SetFullyPaused(false);
            THGame.GetGameplay().GetEffectsManager().SetProjectilesPaused(false);
            THGame.mGame.mAudio.ResumeGame();
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // for primordial code, progress the teletype
            if (mItem.mItemData.mItemRecord.mType == THItemType.TOOL || mItem.mItemData.mItemRecord.mType == THItemType.WEAPON)
            {
                // The teletype advances in every sub-state from the first Update, and clamping
                // stops it at the full count.
                mCodeFrameCount += elapsedFrames;
                mCodeFrameCount = MathHelper.Clamp(mCodeFrameCount, 0, mCodeFrameTotal);
                float teletype_progress = mCodeFrameCount / mCodeFrameTotal;
                // For example, 30 of 60 frames with 400 total characters reveals 200.
                mCurrentCodeChars = (int)MathHelper.Lerp(0, mTotalCodeChars, teletype_progress);
            }

            switch(mSubState) 
            {
                case THAcquireItemSubState.TRACE_GLOWS_WHITE:
                    mFrameCount += elapsedFrames;
                    // A clamped ratio from 0 to 1 drives the white fade while the area map dims to
                    // no lower than 0.75. At 15 of 30 frames the fade is 0.5 and the brightness
                    // 0.875.
                    float glowLerpValue = MathHelper.Clamp(mFrameCount / mFrameTotal, 0, 1);

                    mHero.SetWhiteFade(glowLerpValue);
                    mItem.SetWhiteFade(glowLerpValue);
                    THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetBrightness(1.0f - glowLerpValue * 0.25f);
                    
                    if (mFrameCount >= mFrameTotal)
                    {
                        // switch sprites for the little trace
                        Vector2 cutskeletonCenter = mHero.GetWorldCollisionBounds().mCenter;

                        // Both effects are centred on the hero's collision centre, and their
                        // animation lengths set the next sub-state's duration.
                        THSpriteExplosion explosion = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("AcquireItem", cutskeletonCenter, null, null, THAllegiance.NONE);
                        THSpriteExplosion distortion = THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("AcquireItemDistortion", cutskeletonCenter, null, null, THAllegiance.NONE);

                        // HACK: Use this item when it's acquired as a precog cage breaker.
                        if (mItem.mItemData.mItemRecord.mName == "DataDisruptor")
                        {
                            // The Trace sprite is reinitialized and updated with zero elapsed time
                            // while the hero is still fully white.
                            THGame.GetGameplay().GetTrace().InitializeSprite(THGame.GetGameplay().GetContent(), "Trace", null);
                            THGame.GetGameplay().GetTrace().mSprite.Update(0);
                        }

                        // The pickup is killed and hidden, leaving only the two explosions on
                        // screen.
                        mItem.Die();
                        mItem.mSprite.SetVisible(false);

                        // Waiting for the longer of the two animations means neither is cut short
                        // before the pickup sound.
                        mFrameTotal = MathHelper.Max(explosion.mSprite.mCurrentAnimation.GetDuration(), distortion.mSprite.mCurrentAnimation.GetDuration());
                        mFrameCount = 0;
                        mSubState = THAcquireItemSubState.SPRITE_FLASH_PLAYS;
                    }
                    break;
                case THAcquireItemSubState.SPRITE_FLASH_PLAYS:
                    mFrameCount += elapsedFrames;
                    if (mFrameCount >= mFrameTotal)
                    {
                        THGame.mGame.GetItemFactory().GetItemPickupSound().Play();

                        mFrameTotal = mFadeInDuration;
                        mFrameCount = 0;
                        mSubState = THAcquireItemSubState.TRACE_FADES_BACK_IN;
                    }
                    break;
                case THAcquireItemSubState.TRACE_FADES_BACK_IN:
                    mFrameCount += elapsedFrames;
                    // This mirrors the glow-up: the fade is 1 at the start of the 120 frames and 0
                    // at the end, and brightness climbs back to 1.
                    float fadeinLerpValue = 1.0f - MathHelper.Clamp(mFrameCount / mFrameTotal, 0, 1);

                    mHero.SetWhiteFade(fadeinLerpValue);
                    mItem.SetWhiteFade(fadeinLerpValue);
                    THGame.GetGameplay().GetCurrentRoom().GetAreaMap().SetBrightness(1.0f - fadeinLerpValue * 0.25f);

                    // The glyph block fades with the glow. At 60 of 120 frames its alpha factor is
                    // 0.5.
                    mCodeAlpha = fadeinLerpValue;

                    if (mFrameCount >= mFrameTotal)
                    {
                        // Speed-run saves skip the message entirely.
                        if (THGame.mGame.GetCurrentSave().mIsSpeedRun == true)
                        {
                            ResumePlay();
                            return false;// kill self

                        }

                        // Only open the item message.
                        mItemMessage.Open(true);

                        // From here on, only the message is updated and input is read.
                        mSubState = THAcquireItemSubState.DISPLAY_MESSAGE;
                    }
                    break;
                case THAcquireItemSubState.DISPLAY_MESSAGE:
                    mItemMessage.Update(elapsedFrames);

                    // Either action advances the message; the check is made on every Update while
                    // the message is shown.
                    if (THGame.mGame.mInput.ActionDepressed(THInputActions.Jump) ||
                        THGame.mGame.mInput.ActionDepressed(THInputActions.Fire))
                    {
                        mItemMessage.Advance();
                    }
                    // Returning false, as in the speed-run branch, ends the state after play
                    // resumes.
                    if (mItemMessage.IsFinished() == true)
                    {
                        ResumePlay();
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            // draw primordial code behind trace (so wayyyyy behind it, theres a neat 
            // effect if you drape it over the edges of each primordial hack)
            if (mCurrentCodeChars > 0 && mCodeAlpha > 0)
            {
                // The effect and its technique are set before Begin so the batch is drawn with
                // them.
                Effect effect = THGame.mGame.GetUIEffect();
                effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

                THGame.mGraphics.SetUIViewport(effect);

                spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                Color color = new Color(0xFF, 0x00, 0x20);
                // At full mCodeAlpha this is 1 * 0.7 * 255 = 178.5, truncated to 178.
                color.A = (byte)(mCodeAlpha*PRIMORDIAL_CODE_ALPHA*255);

                THFont font = THGame.mGame.GetPrimordialCodeFont8x8();

                // mCurrentCodeChars caps how many counted characters are drawn, which produces the
                // teletype; every line is passed on every frame.
                font.DrawLines(spriteBatch, mPrimordialCode, 0, mPrimordialCode.Count - 1, 
                    PRIMORDIAL_CODE_BOUNDS.Location, 480, mCurrentCodeChars, PRIMORDIAL_CODE_SPACING, THTextAlignment.Left, color);

                spriteBatch.End();
            }

            // The message is drawn after the glyph block so it sits on top. It is drawn in every
            // sub-state, not only after it is opened.
            mItemMessage.Draw(spriteBatch);
            return base.Draw(spriteBatch);
        }
    }
}
