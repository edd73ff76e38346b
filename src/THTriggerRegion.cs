/*
 * A map region that runs one configured action, such as a message, a cutscene, a kill, a
 * checkpoint save or the final-boss room setup, when a character triggers it. It fires at most
 * once per instance. mTriggered is set after every DoAction call, and it is preset at construction
 * when the region's key point is already completed in the save. ShouldTrigger adds gating on keys
 * completed and items acquired in the current save.
 */
namespace WelveRex {
internal class THTriggerRegion : THGenericRegion {
    #region Actions

    /// <summary>
    /// mTriggered is set at the end whatever the action was, including an action that matches no
    /// case.
    /// </summary>
    internal void DoAction(THCharacter character) {
        switch (this.mAction) {
        case THTriggerAction.Message:
            // The key point is recorded in the save before the message is shown, so a region built
            // later from the same map object starts out already triggered.
            if (!string.IsNullOrEmpty(this.mKeyPointName)) {
                THGame.mGame.GetCurrentSave().AddKeyPoint(this.mKeyPointName);
            }

            THMessageState message = new THMessageState(this.mMapObject.GetProperty("TextKey"));
            THGame.mGame.AddUIState(message);
            break;

        case THTriggerAction.Dialogue:
            if (!string.IsNullOrEmpty(this.mKeyPointName)) {
                THGame.mGame.GetCurrentSave().AddKeyPoint(this.mKeyPointName);
            }

            // The cutscene is chosen by the key point name, which is passed even when it is null
            // or empty.
            THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(this.mKeyPointName, WelveRex.THGame.GetGameplay().GetContent(), null);
            WelveRex.THGame.mGame.AddUIState(cutscene);
            break;

        case THTriggerAction.InstaDeath:
            character.InstaKill();
            break;

        case THTriggerAction.BiofluxVisions:
            THGame.mGame.GetCurrentSave().mBiofluxVisions = true;
            break;

        case THTriggerAction.CheckPoint:
            // The checkpoint stores the current area name, room name and the centre of the room's
            // pixel bounds as the respawn location.
            THGame.mGame.GetCurrentSave().mSaveArea = WelveRex.THGame.GetGameplay().GetCurrentArea().GetName();
            THGame.mGame.GetCurrentSave().mSaveRoom = WelveRex.THGame.GetGameplay().GetCurrentRoom().GetName();
            Microsoft.Xna.Framework.Point newSavePoint = WelveRex.THGame.GetGameplay().GetCurrentRoom().GetPixelBounds().Center;
            THGame.mGame.GetCurrentSave().mSaveRoomPos = new Microsoft.Xna.Framework.Vector2(newSavePoint.X, newSavePoint.Y);
            break;

        case THTriggerAction.EnterFinalBossRoom:
            // The final-boss music starts only if the meeting dialogue is completed or the save is
            // a speed run. The rest of the setup runs either way.
            if (THGame.mGame.GetCurrentSave().IsCompleted("DIALOGUE_AthetosMeet_COMPLETED") || THGame.mGame.GetCurrentSave().mIsSpeedRun) {
                WelveRex.THGame.mGame.mAudio.PlaySong("WelveRex12", true);
            }

            foreach (THGameObject obj in WelveRex.THGame.GetGameplay().GetCurrentRoom().GetCreatures()) {
                if (obj is THDonaughtFactory) {
                    ((THDonaughtFactory)obj).OnTraceEnteredRoom();
                }
                else if (obj is THBreachAttractor) {
                    ((THBreachAttractor)obj).OnTraceEnteredRoom();
                }
            }

            // Each matching region's pixel bounds are converted to tile bounds, and the passable
            // flag is cleared on those tiles, closing the passages.
            foreach (THGenericRegion region in WelveRex.THGame.GetGameplay().GetCurrentRoom().GetGenericRegionsMatching("PassageBlock")) {
                Microsoft.Xna.Framework.Rectangle rect = (Microsoft.Xna.Framework.Rectangle)region.GetBounds().CreateBoundingRect();
                THUtil.PixelBoundsToTileBounds(ref rect);
                WelveRex.THGame.GetGameplay().GetCurrentRoom().GetTileMap().UnSetFlags(rect, THTileFlags.FLAG_PASSABLE);
            }

            break;

        case THTriggerAction.GameState:
            // A missing StateName skips the state change, but the region still counts as
            // triggered.
            string stateName = this.mMapObject.GetProperty("StateName");
            if (!string.IsNullOrEmpty(stateName)) {
                THGameState gameState = THGame.mGame.GetGameStateFactory().CreateGameState(THGame.mGame.mContent, stateName);
                THGame.mGame.AddUIState(gameState);
            }

            break;
        }

        this.mTriggered = true;
    }
    #endregion


    public THTriggerRegion(THMapObject mapObject, RectangleF bounds) : base(mapObject, bounds) {
        this.mMapObject = mapObject;
        // The Action property is required. Enum.Parse throws if it is null or names no known
        // action, ignoring case.
        this.mAction = (THTriggerAction)System.Enum.Parse(typeof(THTriggerAction), mapObject.GetProperty("Action"), true);
        this.mKeyPointName = mapObject.GetProperty("KeyPoint");
        if ( !string.IsNullOrEmpty(this.mKeyPointName) && THGame.mGame.GetCurrentSave().IsCompleted(this.mKeyPointName)) {
            this.mTriggered = true;
        }

        string fullIntersectionProp = mapObject.GetProperty("FullIntersection");
        if ( !string.IsNullOrEmpty(fullIntersectionProp)) {
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace,
            // and throws on anything else.
            this.mFullIntersection = bool.Parse(fullIntersectionProp);
        }
    }

    public bool RequiresFullIntersection() {
        return this.mFullIntersection;
    }

    /// <summary>
    /// Returns false once triggered. Otherwise each property that is present must pass:
    /// RequiredKeys completed, ExcludedKeys not completed, RequiredItems acquired and ExcludedItems
    /// not acquired. Each property string is passed whole as a single key, and only null means
    /// absent, so an empty value is still checked.
    /// </summary>
    public bool ShouldTrigger() {
        bool trigger = !this.mTriggered;
        if (trigger) {
            string requiredKeysProp = this.mMapObject.GetProperty("RequiredKeys");
            if ((requiredKeysProp != null) && !WelveRex.THGame.mGame.GetCurrentSave().IsCompleted(requiredKeysProp)) {
                trigger = false;
            }

            string excludedKeysProp = this.mMapObject.GetProperty("ExcludedKeys");
            if ((excludedKeysProp != null) && WelveRex.THGame.mGame.GetCurrentSave().IsCompleted(excludedKeysProp)) {
                trigger = false;
            }

            string requiredItemsProp = this.mMapObject.GetProperty("RequiredItems");
            if ((requiredItemsProp != null) && !WelveRex.THGame.mGame.GetCurrentSave().IsAcquired(requiredItemsProp)) {
                trigger = false;
            }

            string excludedItemsProp = this.mMapObject.GetProperty("ExcludedItems");
            if ((excludedItemsProp != null) && WelveRex.THGame.mGame.GetCurrentSave().IsAcquired(excludedItemsProp)) {
                trigger = false;
            }
        }


        return trigger;
    }
    private THTriggerAction mAction;
    private string mKeyPointName;
    private bool mTriggered;
    private bool mFullIntersection;
}
}
