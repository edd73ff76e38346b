using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace WelveRex
{
	// Trigger region contains behavior useful for proximity based trigger events.
	class THTriggerRegion : THGenericRegion
	{
		private THTriggerAction mAction;
		private string mKeyPointName;
		private bool mTriggered;
		private bool mFullIntersection;

		// Constructor
		public THTriggerRegion(THMapObject mapObject, RectangleF bounds) : base(mapObject, bounds)
		{
			mMapObject = mapObject;

			// Parsing ignores case but throws if the Action property is missing or names no
			// THTriggerAction value, so a bad map object fails at load time.
			mAction = (THTriggerAction)Enum.Parse(typeof(THTriggerAction), mapObject.GetProperty("Action"), true);

			// Form scene key point name, initialize repeat test value.
			mKeyPointName = mapObject.GetProperty("KeyPoint");

			// A key point already completed in the current save starts the region as triggered, so
			// one-shot events stay spent after reloading.
			if (false == String.IsNullOrEmpty(mKeyPointName))
			{
				// check if it's been triggered already
				if (THGame.mGame.GetCurrentSave().IsCompleted(mKeyPointName))
				{
					mTriggered = true;
				}
			}

			// full intersection means that the region must be completely within the object to trigger.
			string fullIntersect = mapObject.GetProperty("FullIntersection");
			if (false == String.IsNullOrEmpty(fullIntersect))
			{
				// Boolean.Parse accepts only "true" or "false" in any case and throws on other
				// text.
				mFullIntersection = Boolean.Parse(fullIntersect);
			}
		}

		public bool RequiresFullIntersection()
		{
			return mFullIntersection;
		}

		// Determine if this trigger should perform its action.
		public bool ShouldTrigger()
		{
			// Once triggered, no key or item condition is read again, so the region fires at most
			// once per load.
			bool shouldTrigger = !mTriggered;
			if (shouldTrigger)
			{
				// may or may not have properties
				string reqKeys = mMapObject.GetProperty("RequiredKeys");
				// Each property is checked as one whole name, and any failed check clears the
				// result without stopping the later checks.
				if (null != reqKeys)
				{
					// check to make sure key has been acquired, return false if not
					if (!THGame.mGame.GetCurrentSave().IsCompleted(reqKeys))
					{
						shouldTrigger = false;
					}
				}

				// may or may not have properties
				string exKeys = mMapObject.GetProperty("ExcludedKeys");
				if (null != exKeys)
				{
					// check to make sure key has been acquired, return false if exlusion is present
					if (THGame.mGame.GetCurrentSave().IsCompleted(exKeys))
					{
						shouldTrigger = false;
					}
				}

				// may or may not have properties
				string reqItems = mMapObject.GetProperty("RequiredItems");
				if (null != reqItems)
				{
					// check to make sure key has been acquired, return false if not
					if (!THGame.mGame.GetCurrentSave().IsAcquired(reqItems))
					{
						shouldTrigger = false;
					}
				}

				// may or may not have properties
				string exItems = mMapObject.GetProperty("ExcludedItems");
				if (null != exItems)
				{
					// check to make sure key has been acquired, return false if exlusion is present
					if (THGame.mGame.GetCurrentSave().IsAcquired(exItems))
					{
						shouldTrigger = false;
					}
				}
			}
			return shouldTrigger;
		}

		/// <summary>
		/// Every action, including InstaDeath and CheckPoint, marks the region as triggered at the
		/// end, so it never repeats until the region is rebuilt.
		/// </summary>
		internal void DoAction(THCharacter character)
		{
			// Switch on action.
			switch (mAction)
			{
				case THTriggerAction.Message:
					{
						if (false == String.IsNullOrEmpty(mKeyPointName))
						{
							// The key point is recorded before the message is shown, so saving
							// while the message is open still counts the event as done.
							THGame.mGame.GetCurrentSave().AddKeyPoint(mKeyPointName);
						}

						// Get the text key based on properties.
						string textKey = mMapObject.GetProperty("TextKey");

						// Create message UI state and push onto stack.
						THMessageState message = new THMessageState(textKey);

						THGame.mGame.AddUIState(message);

						break;
					}

				case THTriggerAction.Dialogue:
					{
						if (false == String.IsNullOrEmpty(mKeyPointName))
						{
							THGame.mGame.GetCurrentSave().AddKeyPoint(mKeyPointName);
						}
						// The key point name also serves as the cutscene name, so Dialogue regions
						// need a KeyPoint property.
						THCutsceneState cutsceneState = THGame.mGame.GetCutsceneFactory().CreateCutscene(mKeyPointName, THGame.GetGameplay().GetContent(), null);
						THGame.mGame.AddUIState(cutsceneState);
						break;
					}

				case THTriggerAction.InstaDeath:
					{
						character.InstaKill();

						break;
					}

				case THTriggerAction.BiofluxVisions:
					{
						THGame.mGame.GetCurrentSave().mBiofluxVisions = true;
						break;
					}

				case THTriggerAction.CheckPoint:
					{
						// save latest spot
						THGame.mGame.GetCurrentSave().mSaveArea = THGame.GetGameplay().GetCurrentArea().GetName();
						THGame.mGame.GetCurrentSave().mSaveRoom = THGame.GetGameplay().GetCurrentRoom().GetName();
						// The checkpoint respawn position is the room's pixel center, not where
						// the character touched the region.
						Point roomCenter = THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
						THGame.mGame.GetCurrentSave().mSaveRoomPos = new Vector2(roomCenter.X, roomCenter.Y);
						break;
					}
				case THTriggerAction.EnterFinalBossRoom:
					{
						// play final boss song
						if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_AthetosMeet_COMPLETED") || THGame.mGame.GetCurrentSave().mIsSpeedRun)
						{
							THGame.mGame.mAudio.PlaySong("WelveRex12", true);
						}
						List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
						foreach (THGameObject creature in creatures)
						{
							// Only THDonaughtFactory and THBreachAttractor creatures get the
							// room-entry notice; other creatures are skipped.
							if (creature is THDonaughtFactory)
							{
								THDonaughtFactory factory = (THDonaughtFactory)creature;
								factory.OnTraceEnteredRoom();
							}
							else if (creature is THBreachAttractor)
							{
								THBreachAttractor breach = (THBreachAttractor)creature;
								breach.OnTraceEnteredRoom();
							}
						}

						// make all passage blocks unpassable
						List<THGenericRegion> regions = THGame.GetGameplay().GetCurrentRoom().GetGenericRegionsMatching("PassageBlock");
						foreach (THGenericRegion PassageBlockRegion in regions)
						{
							Rectangle bounds = (Rectangle)PassageBlockRegion.GetBounds().CreateBoundingRect();
							// Region bounds are in pixels while tile flags are set per tile, so
							// the rectangle is converted in place before clearing passability.
							THUtil.PixelBoundsToTileBounds(ref bounds);
							THGame.GetGameplay().GetCurrentRoom().GetTileMap().UnSetFlags(bounds, THTileFlags.FLAG_PASSABLE);
						}


						break;
					}
				case THTriggerAction.GameState:
					{
						// get state name
						string stateName = mMapObject.GetProperty("StateName");
						// A missing or empty StateName pushes no state, but the region is still
						// marked as triggered.
						if (!String.IsNullOrEmpty(stateName))
						{
							// create state
							THGameState gameState = THGame.mGame.GetGameStateFactory().CreateGameState(THGame.mGame.mContent, stateName);
							THGame.mGame.AddUIState(gameState);
						}
						break;
					}

			}

			// set flag as triggered
			this.mTriggered = true;
		}
	}
}
