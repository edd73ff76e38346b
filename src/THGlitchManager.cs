using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The glitches of one room: its glitchable tile groups, built from the map's "Glitches"
    /// objects, and the glitch visuals in use there, which it updates. Groups are built and put in
    /// their base state when the room is activated, and the tiles are put back as the map had them
    /// when it is deactivated, so every visit starts unglitched.
    /// </summary>
    internal class THGlitchManager
    {
        private List<THMapObject> mGlitchObjects;
        private List<THGlitchableTileGroup> mGroups;
        private Dictionary<int, THGlitchableTileGroup> mTileGroups = new Dictionary<int, THGlitchableTileGroup>();
        /// <summary>
        /// One visual per look for all groups in the room, so same-looking groups flicker together
        /// apart from their flicker offsets.
        /// </summary>
        private Dictionary<string, THGlitchVisual> mGroupVisuals = new Dictionary<string, THGlitchVisual>();
        private List<THGlitchVisual> mVisuals = new List<THGlitchVisual>();
        private THTileMap mTileMap;

        /// <summary>
        /// glitchObjects are the room's "Glitches" map objects: each one's name is a
        /// THGlitchGroupData name and its bounds hold the tiles of the group.
        /// </summary>
        public THGlitchManager(THTileMap tileMap, List<THMapObject> glitchObjects)
        {
            mTileMap = tileMap;
            mGlitchObjects = glitchObjects;
        }

        /// <summary>
        /// Called once the room is the current room, because visuals and logical tile swaps read
        /// it. The first call builds the groups from the tiles as the map has them then; every
        /// call puts the groups in their base state.
        /// </summary>
        public void Activate()
        {
            THGlitchFactory factory = THGame.GetGameplay().GetGlitchFactory();
            if (mGroups == null)
            {
                mGroups = new List<THGlitchableTileGroup>();
                foreach (THMapObject glitchObject in mGlitchObjects)
                {
                    THGlitchableTileGroup group = factory.CreateGlitchableTileGroup(glitchObject, mTileMap);
                    if (group == null)
                    {
                        continue;
                    }
                    mGroups.Add(group);
                    foreach (THGlitchableTile tile in group.mTileList)
                    {
                        mTileGroups[tile.mTileIndex] = group;
                    }
                }
            }

            foreach (THGlitchableTileGroup group in mGroups)
            {
                group.mGlitched = false;
                group.mGlitchPoints = group.mGlitchData.mGlitchPoints;
                group.mGlitchCooldownFrames = 0.0f;
                factory.ApplyState(group, mTileMap);
                UpdateGroupVisual(group);
            }
        }

        /// <summary>
        /// Puts every group's tiles back as the map had them and drops the visuals.
        /// </summary>
        public void Deactivate()
        {
            if (mGroups != null)
            {
                THGlitchFactory factory = THGame.GetGameplay().GetGlitchFactory();
                foreach (THGlitchableTileGroup group in mGroups)
                {
                    factory.RevertTiles(group, mTileMap);
                    group.mVisual = null;
                }
            }
            mGroupVisuals.Clear();
            mVisuals.Clear();
        }

        /// <summary>
        /// A new visual of the named look, updated by this manager; null for unknown looks.
        /// </summary>
        public THGlitchVisual CreateGlitchVisual(string name)
        {
            THGlitchVisual visual = THGame.GetGameplay().GetGlitchFactory().CreateGlitchVisual(name);
            if (visual != null)
            {
                mVisuals.Add(visual);
            }
            return visual;
        }

        /// <summary>
        /// Glitch damage from weapon on the group holding the tile. NONE when no group holds it or
        /// the weapon cannot glitch it, so the room can go on with its other tile damage.
        /// </summary>
        public THDamageResult DamageTile(int tileIndex, THWeapon weapon)
        {
            THGlitchableTileGroup group;
            if (!mTileGroups.TryGetValue(tileIndex, out group))
            {
                return THDamageResult.NONE;
            }

            THDamageResult result = THGame.GetGameplay().GetGlitchFactory().DisruptGroup(group, mTileMap, weapon);
            if (result == THDamageResult.DIED)
            {
                UpdateGroupVisual(group);
            }
            return result;
        }

        public void Update(float elapsedFrames)
        {
            if (mGroups != null)
            {
                foreach (THGlitchableTileGroup group in mGroups)
                {
                    if (group.mGlitchCooldownFrames > 0.0f)
                    {
                        group.mGlitchCooldownFrames -= elapsedFrames;
                    }
                }
            }
            foreach (THGlitchVisual visual in mVisuals)
            {
                visual.Update(elapsedFrames);
            }
        }

        /// <summary>
        /// Draws the tiles of the given layer that belong to groups whose state has a look, with
        /// the glitchable tile effect. Those tiles are left out of the normal tile draw, so this
        /// runs right after it, with the same tile colour.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, THCamera camera, THRenderLayer layer, Color tileColor)
        {
            if (mGroups == null)
            {
                return;
            }

            Effect effect = THGame.GetGameplay().GetGlitchableTileEffect();
            THGame.mGraphics.SetEffectViewport(effect, camera);
            Texture2D tileSetTexture = mTileMap.GetTileSet().GetTexture();

            foreach (THGlitchableTileGroup group in mGroups)
            {
                if (group.mVisual == null)
                {
                    continue;
                }

                group.mVisual.BeginDrawCommon(group.mFlickerOffset, spriteBatch, effect);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                foreach (THGlitchableTile tile in group.mTileList)
                {
                    if (!mTileMap.GetHidden(tile.mTileIndex))
                    {
                        Point coords = mTileMap.GetTileCoords(tile.mTileIndex);
                        mTileMap.DrawSingleTile(spriteBatch, tileSetTexture, coords.X, coords.Y, layer, ref tileColor);
                    }
                }
                spriteBatch.End();
                group.mVisual.EndDrawCommon(spriteBatch);
            }
        }

        /// <summary>
        /// Gives the group the look of its current state. The flicker offset is the group's place
        /// in the room plus the state's shift directions, so groups flicker out of step.
        /// </summary>
        private void UpdateGroupVisual(THGlitchableTileGroup group)
        {
            THTileGlitchStateData state = THGame.GetGameplay().GetGlitchFactory().GetCurrentState(group);
            group.mVisual = null;
            if (state == null || string.IsNullOrEmpty(state.mVisualType))
            {
                return;
            }

            THGlitchVisual visual;
            if (!mGroupVisuals.TryGetValue(state.mVisualType, out visual))
            {
                visual = CreateGlitchVisual(state.mVisualType);
                mGroupVisuals[state.mVisualType] = visual;
            }
            group.mVisual = visual;
            group.mFlickerOffset = mGroups.IndexOf(group) + (int)state.mShiftDirs;
        }
    }
}
