using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    /// <summary>
    /// Holds the glitch definitions of Glitches.XML. It builds glitchable tile groups from the
    /// map's "Glitches" objects, puts them in their base or glitched state, and applies the
    /// address disruptor's glitch damage that flips them between the two.
    /// </summary>
    class THGlitchFactory
    {
        private ContentManager mContent;
        private readonly THGlitchSettings mGlitchSettings;
        private Dictionary<string, THGlitchGroupData> mGroupData;
        private Dictionary<string, THGlitchVisualData> mVisualData;

        /// <summary>
        /// A later entry with the same mName replaces the earlier one.
        /// </summary>
        public THGlitchFactory(ContentManager content, string xmlFile)
        {
            mContent = content;
            mGlitchSettings = (THGlitchSettings)THXMLDataLoader.Deserialize(xmlFile, typeof(THGlitchSettings));
            mGroupData = new Dictionary<string, THGlitchGroupData>();
            foreach (THGlitchGroupData d in mGlitchSettings.mGlitchGroups)
            {
                mGroupData[d.mName] = d;
            }
            mVisualData = new Dictionary<string, THGlitchVisualData>();
            foreach (THGlitchVisualData d in mGlitchSettings.mGlitchVisuals)
            {
                mVisualData[d.mName] = d;
            }
        }

        /// <summary>
        /// Null or unknown names give null.
        /// </summary>
        public THGlitchVisual CreateGlitchVisual(string name)
        {
            if (name == null || !mVisualData.ContainsKey(name))
            {
                return null;
            }
            return new THGlitchVisual(mVisualData[name], mContent);
        }

        /// <summary>
        /// The object's name picks the group definition, and every tile inside its bounds joins
        /// the group. Returns null when no definition has that name. The group starts in its base
        /// state, but nothing is applied to the map until ApplyState.
        /// </summary>
        public THGlitchableTileGroup CreateGlitchableTileGroup(THMapObject glitchObject, THTileMap tileMap)
        {
            if (glitchObject.mName == null || !mGroupData.ContainsKey(glitchObject.mName))
            {
                return null;
            }

            THGlitchableTileGroup group = new THGlitchableTileGroup();
            group.mGlitchData = mGroupData[glitchObject.mName];
            group.mBounds = glitchObject.ConstructBounds();
            group.mGlitchPoints = group.mGlitchData.mGlitchPoints;

            Rectangle tileBounds = GetTileBounds(group);
            THTileMapTile[] tiles = tileMap.GetTiles();
            for (int y = tileBounds.Top; y < tileBounds.Bottom; ++y)
            {
                for (int x = tileBounds.Left; x < tileBounds.Right; ++x)
                {
                    if (tileMap.Contains(x, y))
                    {
                        int index = tileMap.GetTileIndex(x, y);
                        group.mTileList.Add(new THGlitchableTile(index, tiles[index]));
                    }
                }
            }
            return group;
        }

        /// <summary>
        /// The group's bounds in tiles, with Right and Bottom exclusive.
        /// </summary>
        private static Rectangle GetTileBounds(THGlitchableTileGroup group)
        {
            int size = THTileConstants.TILE_SIZE;
            return new Rectangle(group.mBounds.X / size, group.mBounds.Y / size, group.mBounds.Width / size, group.mBounds.Height / size);
        }

        public THTileGlitchStateData GetCurrentState(THGlitchableTileGroup group)
        {
            return group.mGlitched ? group.mGlitchData.mGlitchedState : group.mGlitchData.mBaseState;
        }

        /// <summary>
        /// Puts every tile of the group back as the map had it.
        /// </summary>
        public void RevertTiles(THGlitchableTileGroup group, THTileMap tileMap)
        {
            foreach (THGlitchableTile tile in group.mTileList)
            {
                THTileMapTile baseTile = tile.mBaseTile;
                tileMap.ApplyTileDelegate(tile.mTileIndex, (tiles, i) => tiles[i] = baseTile);
            }
        }

        /// <summary>
        /// Puts the tiles back as the map had them, then applies the current state: the logical
        /// swap (whole tileset tiles, with their collision and properties), then the visual swap
        /// (the drawn index only), then the tile properties. The swap bounds are in tileset tiles
        /// and repeat across the group from its top left. A state with a visual type takes its
        /// tiles out of the normal tile draw, for the room's glitch manager to draw.
        /// Logical swaps tell the current room about the new tile, so this runs only in the
        /// current room.
        /// </summary>
        public void ApplyState(THGlitchableTileGroup group, THTileMap tileMap)
        {
            RevertTiles(group, tileMap);

            THTileGlitchStateData state = GetCurrentState(group);
            if (state == null)
            {
                return;
            }

            Rectangle tileBounds = GetTileBounds(group);
            foreach (THGlitchableTile tile in group.mTileList)
            {
                int index = tile.mTileIndex;
                Point coords = tileMap.GetTileCoords(index);
                int x = coords.X - tileBounds.X;
                int y = coords.Y - tileBounds.Y;

                if (state.mSwapLogicalTilesetBounds.Width > 0 && state.mSwapLogicalTilesetBounds.Height > 0)
                {
                    tileMap.SetNewTileSetTile(index, GetTileSetIndex(tileMap, state.mSwapLogicalTilesetBounds, x, y));
                }
                if (state.mSwapVisuallTilesetBounds.Width > 0 && state.mSwapVisuallTilesetBounds.Height > 0)
                {
                    uint visualIndex = GetTileSetIndex(tileMap, state.mSwapVisuallTilesetBounds, x, y);
                    tileMap.ApplyTileDelegate(index, (tiles, i) => tiles[i].mIndex = visualIndex);
                }
                if (state.mProperties != null)
                {
                    foreach (THTileGlitchProperties property in state.mProperties)
                    {
                        ApplyProperty(tileMap, index, property);
                    }
                }
                if (!string.IsNullOrEmpty(state.mVisualType))
                {
                    tileMap.SetUseAlternateRender(index, true);
                }
            }
        }

        private static uint GetTileSetIndex(THTileMap tileMap, Rectangle tileSetBounds, int x, int y)
        {
            int tileSetX = tileSetBounds.X + x % tileSetBounds.Width;
            int tileSetY = tileSetBounds.Y + y % tileSetBounds.Height;
            return tileMap.mFirstGID + (uint)(tileSetY * tileMap.mTileSetWidthTiles + tileSetX);
        }

        private static void ApplyProperty(THTileMap tileMap, int index, THTileGlitchProperties property)
        {
            switch (property)
            {
                case THTileGlitchProperties.RemovePassability: tileMap.SetPassable(index, false); break;
                case THTileGlitchProperties.ApplyPassability: tileMap.SetPassable(index, true); break;
                case THTileGlitchProperties.ApplyDamageable: tileMap.SetDamageable(index, true); break;
                case THTileGlitchProperties.RemoveDamageable: tileMap.SetDamageable(index, false); break;
                case THTileGlitchProperties.ApplyField: tileMap.SetIsField(index, true); break;
                case THTileGlitchProperties.RemoveField: tileMap.SetIsField(index, false); break;
                case THTileGlitchProperties.ApplySurface: tileMap.SetIsSurface(index, true); break;
                case THTileGlitchProperties.RemoveSurface: tileMap.SetIsSurface(index, false); break;
                case THTileGlitchProperties.ApplyGlitchable: tileMap.SetGlitchable(index, true); break;
                case THTileGlitchProperties.RemoveGlitchable: tileMap.SetGlitchable(index, false); break;
                case THTileGlitchProperties.RenderInBack: SetRenderLayer(tileMap, index, THRenderLayer.BACK); break;
                case THTileGlitchProperties.RenderInFront: SetRenderLayer(tileMap, index, THRenderLayer.FRONT); break;
                case THTileGlitchProperties.Show: tileMap.SetHidden(index, false); break;
                case THTileGlitchProperties.Hide: tileMap.SetHidden(index, true); break;
            }
        }

        /// <summary>
        /// Tile properties can be shared between tiles, so the tile gets its own copy.
        /// </summary>
        private static void SetRenderLayer(THTileMap tileMap, int index, THRenderLayer layer)
        {
            THTileProperties properties = new THTileProperties(tileMap.GetProperties(index));
            properties.mRenderLayer = layer;
            tileMap.SetProperties(index, properties);
        }

        /// <summary>
        /// One hit of a glitch weapon on a group. The weapon needs glitch damage, a glitch type the
        /// group takes and at least the group's glitch level; a unidirectional group that is
        /// already glitched takes nothing. Each hit spends glitch points (WOUNDED); the hit that
        /// uses up the last of them flips the group to its other state and bursts every tile
        /// (DIED), and the group then ignores glitch damage for a short cooldown.
        /// </summary>
        public THDamageResult DisruptGroup(THGlitchableTileGroup group, THTileMap tileMap, THWeapon weapon)
        {
            THGlitchGroupData data = group.mGlitchData;
            int glitchDamage = weapon.GetGlitchDamage();
            if (glitchDamage <= 0 || group.mGlitchCooldownFrames > 0.0f || (weapon.mWeaponData.mGlitchType & data.mGlitchType) == 0)
            {
                return THDamageResult.NONE;
            }
            if (group.mGlitched && data.mUnidirectional)
            {
                return THDamageResult.NONE;
            }
            if (weapon.mWeaponData.mGlitchLevel < data.mGlitchLevel)
            {
                THGame.mGame.mAudio.mGlitchRepelSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f);
                return THDamageResult.NONE;
            }

            group.mGlitchPoints -= glitchDamage;
            if (group.mGlitchPoints > 0)
            {
                THGame.mGame.mAudio.mGlitchDamageSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 2.0f - 1.0f);
                return THDamageResult.WOUNDED;
            }

            group.mGlitched = !group.mGlitched;
            group.mGlitchPoints = data.mGlitchPoints;
            group.mGlitchCooldownFrames = THCharacterFlags.GLITCH_COOLDOWN_FRAMES;
            ApplyState(group, tileMap);

            THGame.mGame.mAudio.mGlitchDestructSound.Play();
            THEffectsManager effects = THGame.GetGameplay().GetEffectsManager();
            foreach (THGlitchableTile tile in group.mTileList)
            {
                Vector2 center = tileMap.GetBounds(tile.mTileIndex).Center;
                // Like glitched characters: level 1 or lower bursts cyan, higher levels red.
                effects.StartExplosion(data.mGlitchLevel <= 1 ? "GlitchTileExplosion" : "AddressDisruptorTileExplosion", center, null, null, THAllegiance.NONE);
                if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
                {
                    effects.StartExplosion("GlitchTileDistortion", center, null, null, THAllegiance.NONE);
                }
            }
            return THDamageResult.DIED;
        }
    }
}
