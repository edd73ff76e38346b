using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    internal class THCutsceneState : THGameState
    {
        // singular event = single slide in cutscene
        protected static RectangleF CONFIRMATION_BOUNDS = new RectangleF(48, 48, 128, 36);

        // time between finishing one event and starting the next; does not elapse while game is paused
        public static float BREATHER_DURATION = 25;

        enum THCutsceneSubState
        {
            PAUSE,
            DISPLAY_CURRENT_EVENT,
            END
        }

        private ContentManager mContent;
        protected THCutsceneData mCutsceneData;
        private THMessageBox mConfirmBox; // message box to confirm skip ends the cutscene
        private bool mPaused;
        private bool mSongPlayingBeforePause = true; // just to be safe...?
        public THCamera mCamera;

        private int mEventIndex;			// event index in the list of events
        private int mGlobalTextEventIndex;	// text event text index in the list of text events
        private THCutsceneEvent mCurrentEvent; //current event
        private THCutsceneSubState mSubState; //which (sub)state?

        // each event (slide) has its own background, but they can be cached in a dictionary
        private Dictionary<string, THBackgroundSet> mBackgroundSetDictionary;
        // Global background sprites (Mostly used for moving backgrounds)
        private List<THCutsceneSprite> mGlobalSprites;

        private List<THTextEvent> mGlobalTextEvents = new List<THTextEvent>();

        private float mPauseCounter;			// cutscene is paused while this is > 0
        private float mGlobalAnimCounter;		// used to AnimateSpite as needed

        // music synchronization & transition
        private float mMusicFadeDuration = 1;
        private bool mFadingOutMusic;
        private float mMusicFadeCount;

        private bool mFinished; // mark this once we encounter the last event and have nowhere to go

        /// <summary>
        /// Only stores its inputs; loading waits for Initialize.
        /// </summary>
        public THCutsceneState(THCutsceneData custceneData, ContentManager content, THGameState nextState)
        {
            mCutsceneData = custceneData;
            mContent = content;
            mNextState = nextState;
        }

        public override void Initialize()
        {	
            // we don't want to call load next event until the party has arrived, so call it from here
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Initializing CutsceneState");
            // pull in the background sprites (specific for this cutscene) if applicable
            if (!string.IsNullOrEmpty(mCutsceneData.mBackgroundXML))
            {
                THBackgroundXML bgXML = ( THBackgroundXML ) THXMLDataLoader.Deserialize(mCutsceneData.mBackgroundXML, typeof(THBackgroundXML));

                mBackgroundSetDictionary = new Dictionary<string, THBackgroundSet>();

                // cache every background from the xml in a dictionary by name
                // Load each actual background file from content
                foreach (THBackgroundSetData bsd in bgXML.mBackgroundSets)
                {
                    // A later background set with the same name replaces an earlier one.
                    mBackgroundSetDictionary[bsd.mName] = THBackgroundSet.Create(mContent, bsd);
                }
            }

            // initialize various things
            mGlobalSprites = new List<THCutsceneSprite>();

            mCamera = new THCamera();
            mCamera.SetBounds(THGame.mGraphics.GetDefaultWidth(), THGame.mGraphics.GetDefaultHeight());
            mCamera.SetPosition(THGame.mGraphics.GetDefaultWidth() / 2, THGame.mGraphics.GetDefaultHeight() / 2);

            // freeze game's internal stuff as desired
            if (THGame.IsGameplay())
            {
                THGame.GetGameplay().GetCurrentRoom().SetLogicPaused(mCutsceneData.mPauseRoomUpdate);
                THGame.GetGameplay().GetHero().SetPaused(mCutsceneData.mPauseTraceUpdate);

                // When the hero keeps updating, his grapple is detached so any motion he had can
                // wind down instead of hanging on.
                if (!mCutsceneData.mPauseTraceUpdate)
                {
                    // Chances are the cutscene starts when trace is already moving; if we don't freeze him
                    // we probably want to let his momentum wind off at least somewhat
                    THGame.GetGameplay().GetTrace().DetachGrapple(0.10f);
                }

                // Input is paused separately from updating, so a hero can keep moving under
                // physics while ignoring the player.
                THGame.GetGameplay().GetHero().SetInputPaused(mCutsceneData.mPauseTraceInput);
            }

            // mark the save to indicate we passed through a cutscene that allows skipping
            THGame.mGame.GetCurrentSave().AddKeyPoint(mCutsceneData.mName);

            // initialize things based on cutscene and event data
            if (mCutsceneData.mGlobalSprites != null)
            {
                // one by one, create the sprites from nothing
                // we only pass in a file path to where they are supposed to be
                // since new/remote game consoles would do this differently
                // there is some redundancy in the model for add/subtract sprites, but whatever, this works
                foreach (THCutsceneSpriteData _cutsceneSpriteData in mCutsceneData.mGlobalSprites)
                {
                    THBaseSprite newSprite = new THSprite(mContent, "Content/Art/Sprites/Packed/" + _cutsceneSpriteData.mSpriteSheet);
                    newSprite.SetPosition( new Vector2( _cutsceneSpriteData.mX, _cutsceneSpriteData.mY ) );
                    newSprite.SetLockToBeat( _cutsceneSpriteData.mLockToBeat );
                    newSprite.SetBeatOffset( _cutsceneSpriteData.mBeatOffset );
                    newSprite.SetTimeStretch( _cutsceneSpriteData.mTimeStretch );

                    THCutsceneSprite cutsceneSprite = new THCutsceneSprite( _cutsceneSpriteData, newSprite );
                    mGlobalSprites.Add( cutsceneSprite );
                }
            }

            mEventIndex = 0;

            // The opening delay reuses the PAUSE substate, so it counts down like any pause and a
            // timed cutscene can be skipped during it. With no delay the first event loads at
            // once, and an empty event list goes straight to END.
            if (mCutsceneData.mDelay > 0)
            {
                //if its a timed cutscene the delay is also timed (obviously), but keep in mind these events can be skipped
                mPauseCounter = mCutsceneData.mDelay;
                mSubState = THCutsceneSubState.PAUSE;
            }
            else
            {
                LoadNextEvent(); // no delay means next event immediately
            }

            base.Initialize();
        }

        internal void LoadNextEvent()
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading next event.");
            // if there are no more events, end the cutscene
            if (mEventIndex >= mCutsceneData.mEvents.Count)
            {
                THDebug.PrintVerbose(THLogPriority.DEBUG, "Going to END substate.");
                mSubState = THCutsceneSubState.END;
                return;
            }

            // this is the thing to display next
            THCutsceneEventData currentEventData = mCutsceneData.mEvents[mEventIndex];
            switch( currentEventData.mType )
            {
                case THCutsceneEventType.DIALOGUE:
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading dialogue event.");
                    LoadDialogueEvent(currentEventData);
                    break;
                case THCutsceneEventType.PAUSE:
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading pause event.");
                    LoadPauseEvent(currentEventData);
                    break;
                case THCutsceneEventType.FADE_OUT_MUSIC:
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "Fading out music.");
                    mMusicFadeCount = currentEventData.mDuration;
                    mMusicFadeDuration = currentEventData.mDuration;
                    mPauseCounter = 0;
                    mFadingOutMusic = true;
                    // since our data model assumes music fades are timed to dialogue... oh well!
                    mEventIndex++;
                    LoadNextEvent();
                    return; // don't increment the event index
                case THCutsceneEventType.KILL_TRACE:
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "Killing Trace.");
                    THGame.GetGameplay().GetTrace().InstaKill(); // Kill him temporarily RIP
                    mEventIndex++;
                    LoadNextEvent();
                    return; // don't increment the event index
            }

            // mEventIndex always points at the next event to load, not the one on screen, so
            // Update compares it to the count to tell whether the shown event was the last.
            mEventIndex++;
        }

        internal void LoadDialogueEvent(THCutsceneEventData eventData)
        {
            bool hasPrompt = ( mCutsceneData.mProgressionType == THCutsceneProgressionType.PROMPT );

            // The outgoing event's background set and bounds are handed to the new event; for the
            // first dialogue they are null and an empty rectangle.
            THBackgroundSet previousBackgroundSet = null;
            RectangleF mPreviousBounds = new RectangleF();
            if (mCurrentEvent != null)
            {
                previousBackgroundSet = mCurrentEvent.GetBackgroundSet();
                mPreviousBounds = mCurrentEvent.GetBounds();
            }

            mCurrentEvent = new THCutsceneEvent(eventData,
                mCutsceneData,
                mContent,
                mBackgroundSetDictionary,
                previousBackgroundSet,
                mPreviousBounds,
                hasPrompt );

            // A dialogue that names a music track stops any fade in progress, so the volume is no
            // longer lowered from here on.
            if (!string.IsNullOrEmpty(eventData.mMusicTrack))
            {
                mFadingOutMusic = false;
            }
        mSubState = THCutsceneSubState.DISPLAY_CURRENT_EVENT;
        }

        internal void LoadPauseEvent(THCutsceneEventData pauseEvent)
        {
            // close previous window (if any)
            if (mCurrentEvent != null && mCurrentEvent.IsWindowOpen())
            {
                mCurrentEvent.CloseWindow(true);
            }
            mPauseCounter = pauseEvent.mDuration;
            mSubState = THCutsceneSubState.PAUSE;
        }

        internal void End_Cutscene()
        {
            if ( THGame.IsGameplay() )
            {
                // Room logic is always released here whatever mPauseRoomUpdate was; the hero's
                // input and update pauses follow the OnFinish flags instead.
                THGame.GetGameplay().GetCurrentRoom().SetLogicPaused( false );        // release whatever pauses we had irrespective of what the cutscene set them as (if any)

                if( mCutsceneData.mPauseTraceInputOnFinish )
                {
                    // probably need to set this more than once in case trace stopped temporarily and lifted this by accident
                    THGame.GetGameplay().GetHero().SetInputPaused( true );

                }
                else
                {
                    THGame.GetGameplay().GetHero().SetInputPaused( false );
                }

                if( mCutsceneData.mPauseTraceUpdateOnFinish)
                {
                    THGame.GetGameplay().GetHero().SetPaused( true );
                }
                else
                {
                    THGame.GetGameplay().GetHero().SetPaused( false );
                }
            }

            // Only a fade still running at the end, including a skip partway through, snaps the
            // music to silence.
            if (mFadingOutMusic)
            {
                // end abruptly silent in case song was in the middle of fade out
                THGame.mGame.mAudio.SetMusicVolume(0);
            }

            // Paired with the key point added in Initialize; the suffixed one is added only when
            // the cutscene ends, by skip or by running out of events.
            THGame.mGame.GetCurrentSave().AddKeyPoint(mCutsceneData.mName + "_COMPLETED");

            mFinished = true; // mark as done for external querying
        }

        public bool IsFinished()
        {
            return mFinished;
        }

        public override bool Update( float elapsedFrames, float elapsedMusicFrames )
        {
            if (mCutsceneData.mSynchronizeToMusic)
            {
                elapsedFrames = elapsedMusicFrames;
                // With music sync on, time comes from music frames, and any step above 2 is cut to
                // a single frame so pauses and fades don't jump after a stall: 5 becomes 1, while
                // 2 stays 2.
                if( elapsedFrames > 2 )
                {
                    // don't go crazy if for some reason we spend too long in a frame
                    elapsedFrames = 1;
                }
            }

            // handle singular event transitions; we may need to loop this so cache the state of skip
            bool skipped = false;
            if (mCutsceneData.mProgressionType == THCutsceneProgressionType.TIMED)
            {
                // Only timed cutscenes can be skipped. While the prompt is open it takes every
                // update; any answer unpauses and resumes the song, and only OK ends the cutscene.
                if (mConfirmBox != null)
                {
                    // if we ask to skip then disallow all updates until reset
                    THMessageboxResult answer = mConfirmBox.UpdateLoop(elapsedFrames);
                    if (answer != THMessageboxResult.CONTINUE)
                    {
                        mPaused = false;
                        if (mSongPlayingBeforePause)
                        {
                            THGame.mGame.mAudio.ResumeSong();
                        }
                        //if true, the cutscene is over... maybe a little abruptly here...
                        if (answer == THMessageboxResult.OK)
                        {
                            End_Cutscene();
                            mConfirmBox = null;
                            return false;
                        }
                        else if (answer == THMessageboxResult.NO)
                        {
                            //close textbox & resume cutscene
                            mConfirmBox = null;
                        }
                        else if (answer == THMessageboxResult.CANCEL)
                        {
                            //close textbox & resume cutscene
                            mConfirmBox = null;
                        }
                    }
                }
                else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Grapple) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu) || THGame.mGame.mInput.ActionDepressed(THInputActions.Back))
                {
                    //launch "skip?" prompt
                    mConfirmBox = new THMessageBox(THGame.mGame.GetText().GetText("SKIP_CUTSCENE"), THMessageBoxFlags.YES | THMessageBoxFlags.NO,
                                                (THMessageBoxFlags.NO), THGame.mGame.mContent, CONFIRMATION_BOUNDS, false);
                    mConfirmBox.SetPlayCloseSound(false);
                    mConfirmBox.Initialize();
                    mConfirmBox.SkipTeletype();
                    mConfirmBox.Open(true);

                    // The song is paused only if it was playing, so it isn't started on resume if
                    // it was silent.
                    if (THGame.mGame.mAudio.IsMusicPlaying())
                    {
                        mSongPlayingBeforePause = true;
                        THGame.mGame.mAudio.PauseSong();
                    }
                    mPaused = true;
                }
            }

            // Returning true keeps this state alive while every timer, fade, sprite and text event
            // stands still.
            if (mPaused)
            {
                return true;     // while paused nothing else updates
            }

            // The fade runs here, apart from the substate, so it carries on across later events
            // until a dialogue with a music track cancels it.
            if (mFadingOutMusic)
            {
                mMusicFadeCount -= elapsedFrames;
                mMusicFadeCount = MathHelper.Max( mMusicFadeCount, 0 );
                // The volume is the fraction of fade time left: with a 60-frame fade, after 15
                // frames the count is 45 and the volume 0.75. A zero duration gives volume 0 at
                // once instead of dividing by zero.
                float fadeNormal = mMusicFadeDuration > 0 ? mMusicFadeCount / mMusicFadeDuration : 0;            // get as a % of 1
                THGame.mGame.mAudio.SetMusicVolume( fadeNormal );
            }

            // If there is a cutscene with no content after initialization, Skip events can open and update the next event, or end the cutscene.
            // Skip events cause the cutscene to update again immediately afterward, until there is an event to process.
            // Certain event types, such as Pause, can also cause the cutscene to update multiple times in quick succession for the sake of better performance.
            do
            {
                skipped = false;
                switch (mSubState)
                {
                    case THCutsceneSubState.PAUSE:
                        //cutscene-wide pause (a few things rely on this)
                        mPauseCounter -= elapsedFrames;
                        mPauseCounter = MathHelper.Max(mPauseCounter, 0);
                        if (mPauseCounter == 0)
                        {
                            skipped = true;
                            LoadNextEvent();
                        }
                        break;
                    case THCutsceneSubState.DISPLAY_CURRENT_EVENT:
                        if (!mCurrentEvent.Update(elapsedFrames))
                        {
                            if (mEventIndex >= mCutsceneData.mEvents.Count)
                            {
                                End_Cutscene();
                                return false;
                            }
                            // This reads mSkipBreather from the upcoming event, not the one that
                            // just finished; timed cutscenes always chain at once, others wait
                            // BREATHER_DURATION frames first.
                            THCutsceneEventData currentEventData = mCutsceneData.mEvents[mEventIndex];
                            if (mCutsceneData.mProgressionType == THCutsceneProgressionType.TIMED || currentEventData.mSkipBreather)
                            {
                                skipped = true;
                                LoadNextEvent(); // if this cutscene uses full manual prompts, it will wait for the prompt anyways
                            }
                            else
                            {
                                mSubState = THCutsceneSubState.PAUSE;
                                mPauseCounter = BREATHER_DURATION;
                            }
                        }
                        break;
                    case THCutsceneSubState.END:
                        End_Cutscene();
                        return false;
                }
            } while (skipped);
            //kill loop if no continue or break command got triggered

            // global time pass count -- for things like TextEvents
            mGlobalAnimCounter += elapsedFrames;

            // sync check on whether we should spawn a new global text event
            if (mCutsceneData.mGlobalTextEvents != null && mGlobalTextEventIndex < mCutsceneData.mGlobalTextEvents.Count)
            {
                THTextEventData nextGlobalTextEventData = mCutsceneData.mGlobalTextEvents[mGlobalTextEventIndex];
                if (mGlobalAnimCounter >= nextGlobalTextEventData.mT)
                {
                    mGlobalTextEventIndex++;

                    THTextEvent newTextEvent = new THTextEvent(nextGlobalTextEventData);
                    mGlobalTextEvents.Add(newTextEvent);
                }
            }

            // update all global text events--to display text "in the background" of the current event
            List<THTextEvent> mDeadTextEvents = new List<THTextEvent>();
            foreach (THTextEvent currentTextEvent in mGlobalTextEvents)
            {
                if (!currentTextEvent.Update(elapsedFrames))
                {
                    mDeadTextEvents.Add(currentTextEvent);
                }
            }
            foreach (THTextEvent deadTextEvent in mDeadTextEvents)
            {
                mGlobalTextEvents.Remove(deadTextEvent);
            }

            // update all sprite events
            List<THCutsceneSprite> mDeadSprites = new List<THCutsceneSprite>();
            foreach ( THCutsceneSprite cutsceneSprite in mGlobalSprites )
            {
                if( !cutsceneSprite.Update( mGlobalAnimCounter, elapsedFrames ) )
                {
                    mDeadSprites.Add( cutsceneSprite );
                }
            }

            foreach ( THCutsceneSprite cutsceneSprite in mDeadSprites )
            {
                mGlobalSprites.Remove( cutsceneSprite );
            }

            mDeadSprites.Clear();
            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            
            // Drawn before the UI buffer becomes the render target.
            if (mCurrentEvent != null)
            {
                mCurrentEvent.DrawCellularAutomata(spriteBatch);
            }

            THGame.mGraphics.SetRenderTarget(THGame.mGraphics.GetUIBuffer());

            if (mCutsceneData.mBackgroundColor != Color.Transparent)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), THGame.mGraphics.GetDrawBounds(), mCutsceneData.mBackgroundColor);
                spriteBatch.End();
            }

            // render sprites here
            if (mGlobalSprites != null && !THGame.mGame.GetSettingsData().mFlickerReduction)
            {
                // do a quick effect configuration in case this user hasn't loaded the level yet
                Vector2 TopLeft = mCamera.GetTopLeft();
                Effect effect = THGame.mGame.GetSpriteEffect();
                effect.CurrentTechnique = effect.Techniques[ "DefaultTechnique" ];
                THGraphics.SetEffectParameter(effect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
                THGraphics.SetEffectParameter(effect, "ViewportSize", mCamera.GetSize());
                THGraphics.SetEffectParameter(effect, "ViewportPos", TopLeft);

                if( mGlobalSprites.Count > 0 )
                {
                    THRenderType lastType = THRenderType.Alpha;

                    spriteBatch.Begin( SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect );

                    foreach (THCutsceneSprite p in mGlobalSprites)
                    {
                        // Sprites that aren't playing are skipped here, not removed.
                        if ( p.mPlaying )
                        {
                            // Blend state is fixed per Begin, so a change of render type ends the
                            // batch and starts one with the matching blend.
                            if ( p.mCutsceneSpriteData.mRenderType != lastType )
                            {
                                spriteBatch.End();

                                if( p.mCutsceneSpriteData.mRenderType == THRenderType.Additive )
                                {
                                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                                    lastType = THRenderType.START;
                                }
                                else
                                {
                                    spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                                    lastType = THRenderType.Alpha;
                                }
                            }

                            p.mSprite.Draw( spriteBatch );
                        }
                    }
                    spriteBatch.End();
                }
            }

            if (mGlobalTextEvents.Count > 0)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetUIEffect());
                foreach (THTextEvent p in mGlobalTextEvents)
                {
                    p.Draw(spriteBatch);
                }
                spriteBatch.End();
            }

            // render the active event's things (this way text etc go OVER background)
            if (mCurrentEvent != null)
            {
                mCurrentEvent.Draw(spriteBatch);
            }

            THGame.mGraphics.SetScreenBrightness(1f);

            //should render over everything else (in this case, the Event's TextBox won't hide it!)
            if (mConfirmBox != null)
            {
                mConfirmBox.Draw(spriteBatch);
            }
            
            return base.Draw(spriteBatch);
        }
    }
}
