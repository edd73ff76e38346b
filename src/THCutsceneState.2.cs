/*
 * Runs a scripted cutscene as a game state. Initialize loads optional background sets and global
 * sprites, applies the cutscene's pause flags to the room and hero, and records a save key point;
 * it then either waits out an initial delay or loads the first event. Update drives a three-state
 * machine (PAUSE, DISPLAY_CURRENT_EVENT, END), with LoadNextEvent advancing through the event
 * list. Alongside the events, Update ticks a global animation clock that spawns timed text events
 * and advances global sprites. End_Cutscene restores the gameplay pause flags and marks
 * completion, and Draw layers everything onto the UI buffer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	internal class THCutsceneState : THGameState
	{
		/// <summary>
		/// Only stores its arguments; nothing is loaded or paused until Initialize runs.
		/// </summary>
		public THCutsceneState(THCutsceneData custceneData, ContentManager content, THGameState nextState)
		{
			this.mCutsceneData = custceneData;
			this.mContent = content;
			this.mNextState = nextState;
		}

		public override void Initialize()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Initializing CutsceneState");
			// With no background XML the dictionary stays null, and that null is what each
			// THCutsceneEvent receives.
			if (!string.IsNullOrEmpty(this.mCutsceneData.mBackgroundXML))
			{
				THBackgroundXML thbackgroundXML = (THBackgroundXML)THXMLDataLoader.Deserialize(this.mCutsceneData.mBackgroundXML, typeof(THBackgroundXML));
				this.mBackgroundSetDictionary = new Dictionary<string, THBackgroundSet>();
				foreach (THBackgroundSetData thbackgroundSetData in thbackgroundXML.mBackgroundSets)
				{
					// Indexer assignment means a later set with a duplicate name replaces the
					// earlier one instead of throwing.
					this.mBackgroundSetDictionary[thbackgroundSetData.mName] = THBackgroundSet.Create(this.mContent, thbackgroundSetData);
				}
			}
			this.mGlobalSprites = new List<THCutsceneSprite>();
			this.mCamera = new THCamera();
			// The camera spans the default resolution and is centred on it, so its top-left is the
			// origin; at 1280x720 the position is (640, 360), from integer division before the
			// cast.
			this.mCamera.SetBounds(THGame.mGraphics.GetDefaultWidth(), THGame.mGraphics.GetDefaultHeight());
			this.mCamera.SetPosition((float)(THGame.mGraphics.GetDefaultWidth() / 2), (float)(THGame.mGraphics.GetDefaultHeight() / 2));
			if (THGame.IsGameplay())
			{
				THGame.GetGameplay().GetCurrentRoom().SetLogicPaused(this.mCutsceneData.mPauseRoomUpdate);
				THGame.GetGameplay().GetHero().SetPaused(this.mCutsceneData.mPauseTraceUpdate);
				// The grapple is detached only when the hero keeps updating during the cutscene.
				if (!this.mCutsceneData.mPauseTraceUpdate)
				{
					THGame.GetGameplay().GetTrace().DetachGrapple(0.1f);
				}
				THGame.GetGameplay().GetHero().SetInputPaused(this.mCutsceneData.mPauseTraceInput);
			}
			// Marks the cutscene as started; End_Cutscene adds the same name with "_COMPLETED"
			// once it finishes.
			THGame.mGame.GetCurrentSave().AddKeyPoint(this.mCutsceneData.mName);
			if (this.mCutsceneData.mGlobalSprites != null)
			{
				foreach (THCutsceneSpriteData thcutsceneSpriteData in this.mCutsceneData.mGlobalSprites)
				{
					THBaseSprite thsprite = new THSprite(this.mContent, "Content/Art/Sprites/Packed/" + thcutsceneSpriteData.mSpriteSheet);
					thsprite.SetPosition(new Vector2(thcutsceneSpriteData.mX, thcutsceneSpriteData.mY));
					thsprite.SetLockToBeat(thcutsceneSpriteData.mLockToBeat);
					thsprite.SetBeatOffset(thcutsceneSpriteData.mBeatOffset);
					thsprite.SetTimeStretch(thcutsceneSpriteData.mTimeStretch);
					THCutsceneSprite item = new THCutsceneSprite(thcutsceneSpriteData, thsprite);
					this.mGlobalSprites.Add(item);
				}
			}
			// With a positive delay the state starts in PAUSE, and the PAUSE branch in Update
			// loads the first event once the counter reaches zero.
			this.mEventIndex = 0;
			if (this.mCutsceneData.mDelay > 0f)
			{
				this.mPauseCounter = this.mCutsceneData.mDelay;
				this.mSubState = THCutsceneState.THCutsceneSubState.PAUSE;
			}
			else
			{
				this.LoadNextEvent();
			}
			base.Initialize();
		}

		internal void LoadNextEvent()
		{
			THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading next event.");
			// Running past the last event only switches to END; the next Update pass is what calls
			// End_Cutscene.
			if (this.mEventIndex >= this.mCutsceneData.mEvents.Count)
			{
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Going to END substate.");
				this.mSubState = THCutsceneState.THCutsceneSubState.END;
				return;
			}
			THCutsceneEventData thcutsceneEventData = this.mCutsceneData.mEvents[this.mEventIndex];
			switch (thcutsceneEventData.mType)
			{
			case THCutsceneEventType.DIALOGUE:
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading dialogue event.");
				this.LoadDialogueEvent(thcutsceneEventData);
				break;
			case THCutsceneEventType.PAUSE:
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Loading pause event.");
				this.LoadPauseEvent(thcutsceneEventData);
				break;
			// Music fade-out and trace kill take no time. Each advances the index and recurses at
			// once, so the following event loads in the same call. The early return skips the
			// shared increment below, which would otherwise skip an event.
			case THCutsceneEventType.FADE_OUT_MUSIC:
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Fading out music.");
				this.mMusicFadeCount = thcutsceneEventData.mDuration;
				this.mMusicFadeDuration = thcutsceneEventData.mDuration;
				this.mPauseCounter = 0f;
				this.mFadingOutMusic = true;
				this.mEventIndex++;
				this.LoadNextEvent();
				return;
			case THCutsceneEventType.KILL_TRACE:
				THDebug.PrintVerbose(THLogPriority.DEBUG, "Killing Trace.");
				THGame.GetGameplay().GetTrace().InstaKill();
				this.mEventIndex++;
				this.LoadNextEvent();
				return;
			}
			// After this, mEventIndex points at the next event not yet loaded, which Update peeks
			// at to decide whether to pause between events.
			this.mEventIndex++;
		}

		internal void LoadDialogueEvent(THCutsceneEventData eventData)
		{
			// In PROMPT progression the dialogue window opens immediately.
			bool isWindowOpen = this.mCutsceneData.mProgressionType == THCutsceneProgressionType.PROMPT;
			THBackgroundSet backgroundSet = null;
			RectangleF bounds = default(RectangleF);
			// The previous event's background set and bounds are handed to the new event so it can
			// continue from them; on the first dialogue they are null and default.
			if (this.mCurrentEvent != null)
			{
				backgroundSet = this.mCurrentEvent.GetBackgroundSet();
				bounds = this.mCurrentEvent.GetBounds();
			}
			this.mCurrentEvent = new THCutsceneEvent(eventData, this.mCutsceneData, this.mContent, this.mBackgroundSetDictionary, backgroundSet, bounds, isWindowOpen);
			// A dialogue event that names a music track cancels any fade-out still running.
			if (!string.IsNullOrEmpty(eventData.mMusicTrack))
			{
				this.mFadingOutMusic = false;
			}
			this.mSubState = THCutsceneState.THCutsceneSubState.DISPLAY_CURRENT_EVENT;
		}

		internal void LoadPauseEvent(THCutsceneEventData pauseEvent)
		{
			// A pause closes the previous dialogue window so nothing stays on screen during the
			// wait.
			if (this.mCurrentEvent != null && this.mCurrentEvent.IsWindowOpen())
			{
				this.mCurrentEvent.CloseWindow(true);
			}
			this.mPauseCounter = pauseEvent.mDuration;
			this.mSubState = THCutsceneState.THCutsceneSubState.PAUSE;
		}

		/// <summary>
		/// Restores the room's logic and applies the hero's on-finish pause flags; Update returns
		/// false on the same frame this runs.
		/// </summary>
		internal void End_Cutscene()
		{
			if (THGame.IsGameplay())
			{
				THGame.GetGameplay().GetCurrentRoom().SetLogicPaused(false);
				if (this.mCutsceneData.mPauseTraceInputOnFinish)
				{
					THGame.GetGameplay().GetHero().SetInputPaused(true);
				}
				else
				{
					THGame.GetGameplay().GetHero().SetInputPaused(false);
				}
				if (this.mCutsceneData.mPauseTraceUpdateOnFinish)
				{
					THGame.GetGameplay().GetHero().SetPaused(true);
				}
				else
				{
					THGame.GetGameplay().GetHero().SetPaused(false);
				}
			}
			if (this.mFadingOutMusic)
			{
				// If a fade is still under way when the cutscene ends, the music is cut straight
				// to silence.
				THGame.mGame.mAudio.SetMusicVolume(0f);
			}
			THGame.mGame.GetCurrentSave().AddKeyPoint(this.mCutsceneData.mName + "_COMPLETED");
			this.mFinished = true;
		}

		public bool IsFinished()
		{
			return this.mFinished;
		}

		public override bool Update(float elapsedFrames, float elapsedMusicFrames)
		{
			// Music-synced cutscenes run on music time, and any step above 2 frames is reduced to
			// 1; for example 3.5 becomes 1 while 1.8 is kept.
			if (this.mCutsceneData.mSynchronizeToMusic)
			{
				elapsedFrames = elapsedMusicFrames;
				if (elapsedFrames > 2f)
				{
					elapsedFrames = 1f;
				}
			}
			if (this.mFadingOutMusic)
			{
				this.mMusicFadeCount -= elapsedFrames;
				this.mMusicFadeCount = MathHelper.Max(this.mMusicFadeCount, 0f);
				// Volume is the fraction of the fade left; with a 60-frame fade, 15 frames in
				// gives 45/60 = 0.75.
				float musicVolume = this.mMusicFadeCount / this.mMusicFadeDuration;
				THGame.mGame.mAudio.SetMusicVolume(musicVolume);
			}
			// The skip prompt exists only in TIMED progression. While the box is open the event
			// loop below keeps running.
			if (this.mCutsceneData.mProgressionType == THCutsceneProgressionType.TIMED)
			{
				if (this.mConfirmBox != null)
				{
					THMessageboxResult thmessageboxResult = this.mConfirmBox.UpdateLoop(elapsedFrames);
					if (thmessageboxResult != THMessageboxResult.NONE)
					{
						// OK ends the cutscene at once; NO and CANCEL just dismiss the box, so the
						// skip buttons can open it again.
						if (thmessageboxResult == THMessageboxResult.OK)
						{
							this.End_Cutscene();
							this.mConfirmBox = null;
							return false;
						}
						if (thmessageboxResult == THMessageboxResult.NO)
						{
							this.mConfirmBox = null;
						}
						else if (thmessageboxResult == THMessageboxResult.CANCEL)
						{
							this.mConfirmBox = null;
						}
					}
				}
				else if (THGame.mGame.mInput.ActionDepressed(THInputActions.Grapple) || THGame.mGame.mInput.ActionDepressed(THInputActions.Menu) || THGame.mGame.mInput.ActionDepressed(THInputActions.Back))
				{
					// Pressing any of the three actions opens a yes/no skip confirmation that
					// defaults to NO and shows its text without the teletype effect.
					this.mConfirmBox = new THMessageBox(THGame.mGame.GetText().GetText("SKIP_CUTSCENE"), THMessageBoxFlags.YES | THMessageBoxFlags.NO, THMessageBoxFlags.NO, THGame.mGame.mContent);
					this.mConfirmBox.SetPlayCloseSound(false);
					this.mConfirmBox.Initialize();
					this.mConfirmBox.SkipTeletype();
					this.mConfirmBox.Open(true);
				}
			}
			bool flag;
			// The loop repeats whenever an event finishes or a pause expires, so several state
			// changes can happen within one frame.
			do
			{
				flag = false;
				switch (this.mSubState)
				{
				case THCutsceneState.THCutsceneSubState.PAUSE:
					this.mPauseCounter -= elapsedFrames;
					this.mPauseCounter = MathHelper.Max(this.mPauseCounter, 0f);
					// The counter is clamped at zero first, so this exact comparison is reliable.
					if (this.mPauseCounter == 0f)
					{
						flag = true;
						this.LoadNextEvent();
					}
					break;
				case THCutsceneState.THCutsceneSubState.DISPLAY_CURRENT_EVENT:
				{
					bool flag2 = this.mCurrentEvent.Update(elapsedFrames);
					if (!flag2)
					{
						// When the finished event was the last one, the cutscene ends here without
						// going through the END state.
						if (this.mEventIndex >= this.mCutsceneData.mEvents.Count)
						{
							this.End_Cutscene();
							return false;
						}
						THCutsceneEventData thcutsceneEventData = this.mCutsceneData.mEvents[this.mEventIndex];
						// TIMED cutscenes, and events flagged to skip the breather, move straight
						// to the next event. Otherwise a BREATHER_DURATION pause (25 frames) comes
						// between events.
						if (this.mCutsceneData.mProgressionType == THCutsceneProgressionType.TIMED || thcutsceneEventData.mSkipBreather)
						{
							flag = true;
							this.LoadNextEvent();
						}
						else
						{
							this.mSubState = THCutsceneState.THCutsceneSubState.PAUSE;
							this.mPauseCounter = THCutsceneState.BREATHER_DURATION;
						}
					}
					break;
				}
				case THCutsceneState.THCutsceneSubState.END:
					this.End_Cutscene();
					return false;
				}
			}
			while (flag);
			this.mGlobalAnimCounter += elapsedFrames;
			// At most one global text event is spawned per frame, even if the clock has passed
			// several start times.
			if (this.mCutsceneData.mGlobalTextEvents != null && this.mGlobalTextEventIndex < this.mCutsceneData.mGlobalTextEvents.Count)
			{
				THTextEventData thtextEventData = this.mCutsceneData.mGlobalTextEvents[this.mGlobalTextEventIndex];
				if (this.mGlobalAnimCounter >= thtextEventData.mT)
				{
					this.mGlobalTextEventIndex++;
					THTextEvent item = new THTextEvent(thtextEventData);
					this.mGlobalTextEvents.Add(item);
				}
			}
			// Finished items are gathered first and removed afterwards, because a List cannot be
			// changed while a foreach walks it.
			List<THTextEvent> list = new List<THTextEvent>();
			foreach (THTextEvent thtextEvent in this.mGlobalTextEvents)
			{
				bool flag3 = thtextEvent.Update(elapsedFrames);
				if (!flag3)
				{
					list.Add(thtextEvent);
				}
			}
			foreach (THTextEvent item2 in list)
			{
				this.mGlobalTextEvents.Remove(item2);
			}
			List<THCutsceneSprite> list2 = new List<THCutsceneSprite>();
			foreach (THCutsceneSprite thcutsceneSprite in this.mGlobalSprites)
			{
				// Sprites receive the global clock as well as the frame step; any sprite whose
				// Update returns false is removed below.
				bool flag2 = thcutsceneSprite.Update(this.mGlobalAnimCounter, elapsedFrames);
				if (!flag2)
				{
					list2.Add(thcutsceneSprite);
				}
			}
			foreach (THCutsceneSprite item3 in list2)
			{
				this.mGlobalSprites.Remove(item3);
			}
			list2.Clear();
			return true;
		}

		public override RenderTarget2D Draw(SpriteBatch spriteBatch)
		{
			if (this.mCurrentEvent != null)
			{
				this.mCurrentEvent.DrawCellularAutomata(spriteBatch);
			}
			THGame.mGraphics.SetRenderTarget(THGame.mGraphics.GetUIBuffer());
			// A transparent background colour skips the full-screen fill, so anything already in
			// the UI buffer shows through.
			if (this.mCutsceneData.mBackgroundColor != Color.Transparent)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), THGame.mGraphics.GetDrawBounds(), this.mCutsceneData.mBackgroundColor);
				spriteBatch.End();
			}
			// The flicker-reduction setting hides every global sprite.
			if (this.mGlobalSprites != null && !THGame.mGame.GetSettingsData().mFlickerReduction)
			{
				Vector2 topLeft = this.mCamera.GetTopLeft();
				Effect spriteEffect = THGame.mGame.GetSpriteEffect();
				spriteEffect.CurrentTechnique = spriteEffect.Techniques["DefaultTechnique"];
				THGraphics.SetEffectParameter(spriteEffect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
				THGraphics.SetEffectParameter(spriteEffect, "ViewportSize", this.mCamera.GetSize());
				THGraphics.SetEffectParameter(spriteEffect, "ViewportPos", topLeft);
				if (this.mGlobalSprites.Count > 0)
				{
					// The batch is restarted only when a sprite's render type differs from the
					// tracked one. START uses additive blending, and every other type is drawn
					// with the UI blend state and tracked as Alpha.
					THRenderType threnderType = THRenderType.Alpha;
					spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
					foreach (THCutsceneSprite thcutsceneSprite in this.mGlobalSprites)
					{
						if (thcutsceneSprite.mPlaying)
						{
							if (thcutsceneSprite.mCutsceneSpriteData.mRenderType != threnderType)
							{
								spriteBatch.End();
								if (thcutsceneSprite.mCutsceneSpriteData.mRenderType == THRenderType.START)
								{
									spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
									threnderType = THRenderType.START;
								}
								else
								{
									spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, spriteEffect);
									threnderType = THRenderType.Alpha;
								}
							}
							thcutsceneSprite.mSprite.Draw(spriteBatch);
						}
					}
					spriteBatch.End();
				}
			}
			if (this.mGlobalTextEvents.Count > 0)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(), SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetUIEffect());
				foreach (THTextEvent thtextEvent in this.mGlobalTextEvents)
				{
					thtextEvent.Draw(spriteBatch);
				}
				spriteBatch.End();
			}
			if (this.mCurrentEvent != null)
			{
				this.mCurrentEvent.Draw(spriteBatch);
			}
			// Screen brightness is reset to full on every draw.
			THGame.mGraphics.SetScreenBrightness(1f);
			if (this.mConfirmBox != null)
			{
				this.mConfirmBox.Draw(spriteBatch);
			}
			return base.Draw(spriteBatch);
		}

		private ContentManager mContent;

		protected THCutsceneData mCutsceneData;

		private THMessageBox mConfirmBox;

		public THCamera mCamera;

		/// <summary>
		/// Index of the next event to load, not of the event currently showing.
		/// </summary>
		private int mEventIndex;

		private int mGlobalTextEventIndex;

		private THCutsceneEvent mCurrentEvent;

		/// <summary>
		/// Length in frames of the pause inserted between non-TIMED events.
		/// </summary>
		public static float BREATHER_DURATION = 25f;

		private THCutsceneState.THCutsceneSubState mSubState;

		private Dictionary<string, THBackgroundSet> mBackgroundSetDictionary;

		/// <summary>
		/// Null until Initialize runs, which is why Draw checks it.
		/// </summary>
		private List<THCutsceneSprite> mGlobalSprites;

		/// <summary>
		/// Created with the object so Update and Draw can use it before any text event exists.
		/// </summary>
		private List<THTextEvent> mGlobalTextEvents = new List<THTextEvent>();

		/// <summary>
		/// Frames left in the current PAUSE substate; Update clamps it at zero.
		/// </summary>
		private float mPauseCounter;

		/// <summary>
		/// Frames since the cutscene started, compared against each global text event's mT.
		/// </summary>
		private float mGlobalAnimCounter;

		/// <summary>
		/// Starts at 1 and is replaced by the event duration when a fade begins.
		/// </summary>
		private float mMusicFadeDuration = 1f;

		private bool mFadingOutMusic;

		private float mMusicFadeCount;

		private bool mFinished;

		private enum THCutsceneSubState
		{
			PAUSE,
			DISPLAY_CURRENT_EVENT,
			END
		}
	}
}
