/*
 * Loads spawner and particle-object definitions from two XML files into name-keyed dictionaries.
 * It then hands out particle buffers, one per spawner definition or per shatter-data-and-texture
 * pair, and files each buffer in a per-layer list indexed by render type. Spawners created through
 * AllocateSpawner are kept in a list. Update first advances every filed buffer that has live
 * particles and then lets each spawner emit. Draw renders one layer and one render type per call.
 * OnAreaShutdown drops only the shatter buffers, while Shutdown releases the buffers in both
 * dictionaries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace WelveRex
{
    internal class THParticleManager
    {
        private ContentManager mContent;
        private readonly THParticleSettings mParticleSettings;
        private Dictionary<string, THParticleSpawnerData> mSpawnerDataDictionary;
        private THParticleObjectSettings mParticleObjectSettings;
        private Dictionary<string, THParticleObjectData> mParticleObjectDataDictionary;
        /// <summary>
        /// Keyed by the data object itself, and THParticleSpawnerData doesn't override equality, so
        /// spawners share a buffer only when they hold the same data instance, which is what
        /// GetSpawnerData returns for a given name.
        /// </summary>
        private Dictionary<THParticleSpawnerData, THParticleBuffer> mSpawnerBufferDictionary;
        /// <summary>
        /// Keyed by the pair, so one shatter definition applied to two different textures gets two
        /// separate buffers.
        /// </summary>
        private Dictionary<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer> mShatterBufferDictionary;
        private List<THParticleSpawner> mSpawnerList;
        /// <summary>
        /// One entry per render layer, indexed by the THRenderLayer value; each layer holds buffer
        /// lists indexed by THRenderType.
        /// </summary>
        private THParticleManagerLayer[] mLayers = new THParticleManagerLayer[2];

        public THParticleManager(ContentManager content)
        {
            mContent = content;
            mParticleSettings = (THParticleSettings)THXMLDataLoader.Deserialize("Content/XML/Particles.XML", typeof(THParticleSettings));
            mSpawnerDataDictionary = new Dictionary<string, THParticleSpawnerData>();
            // If the XML repeats a name, the later entry overwrites the earlier one here.
            foreach (THParticleSpawnerData data in mParticleSettings.mParticleSpawners)
                mSpawnerDataDictionary[data.mName] = data;
            mParticleObjectSettings = (THParticleObjectSettings)THXMLDataLoader.Deserialize("Content/XML/ParticleObjects.XML", typeof(THParticleObjectSettings));
            mParticleObjectDataDictionary = new Dictionary<string, THParticleObjectData>();
            foreach (THParticleObjectData data in mParticleObjectSettings.mParticleObjects)
                mParticleObjectDataDictionary[data.mName] = data;
            mSpawnerBufferDictionary = new Dictionary<THParticleSpawnerData, THParticleBuffer>();
            mShatterBufferDictionary = new Dictionary<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer>();
            mSpawnerList = new List<THParticleSpawner>();
            // Walks the enum from FRONT up to the array length, casting each value to an array
            // index.
            for (THRenderLayer i = THRenderLayer.FRONT; (int)i < mLayers.Length; i++)
                mLayers[(int)i] = new THParticleManagerLayer();
        }

        internal void Shutdown()
        {
            // Releases every buffer held by both dictionaries before clearing them, so a later
            // allocation with the same key builds a fresh buffer.
            foreach (KeyValuePair<THParticleSpawnerData, THParticleBuffer> item in mSpawnerBufferDictionary)
                item.Value.Shutdown();
            foreach (KeyValuePair<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer> item in mShatterBufferDictionary)
                item.Value.Shutdown();
            mSpawnerBufferDictionary.Clear();
            mShatterBufferDictionary.Clear();
        }

        internal void OnAreaShutdown()
        {
            // Iterates a copy because RemoveBuffer deletes entries from mShatterBufferDictionary,
            // and changing a Dictionary while enumerating it throws InvalidOperationException.
            Dictionary<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer> temp_dictionary = new Dictionary<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer>(mShatterBufferDictionary);
            foreach (KeyValuePair<Tuple<THSpriteShatterData, Texture2D>, THParticleBuffer> item in temp_dictionary)
            {
                // Taken out of the layer lists before Shutdown, so Update, Draw and OnRoomActivate
                // stop visiting the buffer.
                RemoveBuffer(item.Value);
                item.Value.Shutdown();
            }
            mShatterBufferDictionary.Clear();
        }

        public THParticleSpawnerData GetSpawnerData(string name)
        {
            // Returns null for an unknown name instead of throwing.
            if (mSpawnerDataDictionary.ContainsKey(name))
                return mSpawnerDataDictionary[name];
            return null;
        }

        /// <summary>
        /// When this data already has a buffer, that buffer is returned and the effect, technique
        /// and size from later callers are ignored.
        /// </summary>
        public THParticleBuffer AllocateBuffer(THParticleSpawnerData spawnerData, Effect effect, string technique, int size)
        {
            if (!mSpawnerBufferDictionary.ContainsKey(spawnerData))
            {
                THParticleBuffer buffer = new THParticleBuffer(mContent, spawnerData, effect, technique, size);
                mSpawnerBufferDictionary[spawnerData] = buffer;
                THParticleManagerLayer layer;
                if (spawnerData != null)
                    layer = mLayers[(int)spawnerData.mRenderLayer];
                else
                    layer = mLayers[(int)THRenderLayer.FRONT];
                // Filed under the layer and render type named in the data, which is where Update
                // and Draw look for it.
                layer.mBufferLists[(int)spawnerData.mRenderType].Add(buffer);
                return buffer;
            }
            else
            {
                return mSpawnerBufferDictionary[spawnerData];
            }
        }

        /// <summary>
        /// Shatter buffers take their layer and render type from the arguments rather than from
        /// data, and the first call for a given pair fixes both.
        /// </summary>
        public THParticleBuffer AllocateShatterBuffer(THSpriteShatterData explosionData, Texture2D texture, THRenderLayer renderLayer, Effect effect, string technique, int size, THRenderType renderType)
        {
            Tuple<THSpriteShatterData, Texture2D> key = new Tuple<THSpriteShatterData, Texture2D>(explosionData, texture);
            if (!mShatterBufferDictionary.ContainsKey(key))
            {
                THParticleBuffer buffer = new THParticleBuffer(mContent, texture, effect, technique, renderType, size);
                mShatterBufferDictionary[key] = buffer;
                THParticleManagerLayer layer = mLayers[(int)renderLayer];
                layer.mBufferLists[(int)renderType].Add(buffer);
                return buffer;
            }
            else
            {
                return mShatterBufferDictionary[key];
            }
        }

        /// <summary>
        /// Removes the buffer from every layer list and then from whichever dictionary maps to it;
        /// it doesn't call Shutdown, so the caller does that, as OnAreaShutdown does.
        /// </summary>
        internal void RemoveBuffer(THParticleBuffer buffer)
        {
            foreach (THParticleManagerLayer layer in mLayers)
                foreach (List<THParticleBuffer> list in layer.mBufferLists)
                    list.Remove(buffer);
            if (mSpawnerBufferDictionary.ContainsValue(buffer))
            {
                // Keys are gathered first and removed afterwards, because removing while
                // enumerating Keys would throw; every key that maps to this buffer is removed.
                List<THParticleSpawnerData> mark_for_death_list = new List<THParticleSpawnerData>();
                foreach (THParticleSpawnerData key in mSpawnerBufferDictionary.Keys)
                {
                    if (mSpawnerBufferDictionary[key] == buffer)
                        mark_for_death_list.Add(key);
                }
                foreach (THParticleSpawnerData to_remove in mark_for_death_list)
                    mSpawnerBufferDictionary.Remove(to_remove);
            }
            else if(mShatterBufferDictionary.ContainsValue(buffer))
            {
                List<Tuple<THSpriteShatterData, Texture2D>> mark_for_death_list = new List<Tuple<THSpriteShatterData, Texture2D>>();
                foreach (Tuple<THSpriteShatterData, Texture2D> key in mShatterBufferDictionary.Keys)
                {
                    if (mShatterBufferDictionary[key] == buffer)
                        mark_for_death_list.Add(key);
                }
                foreach (Tuple<THSpriteShatterData, Texture2D> to_remove in mark_for_death_list)
                    mShatterBufferDictionary.Remove(to_remove);
            }
        }

        public THParticleSpawner AllocateSpawner(ContentManager content, THParticleSpawnerData spawnerData, Effect effect)
        {
            // The spawner's constructor calls back into AllocateBuffer, so its buffer already
            // exists and is filed in a layer before the spawner joins the update list.
            THParticleSpawner spawner = new THParticleSpawner(content, spawnerData, this, effect);
            mSpawnerList.Add(spawner);
            return spawner;
        }

        internal void RemoveSpawner(THParticleSpawner spawner)
        {
            // Only stops this spawner from emitting; its buffer stays filed, so existing particles
            // keep updating and drawing.
            mSpawnerList.Remove(spawner);
        }

        public THGameObject CreateParticleObject(ContentManager content, THMapObject mapObject)
        {
            // Looks up by the map object's name; names without a particle-object definition yield
            // null.
            if (mParticleObjectDataDictionary.ContainsKey(mapObject.mName))
            {
                THParticleObjectData data = mParticleObjectDataDictionary[mapObject.mName];
                if (mapObject.mName == "Steam")
                    return new THParticleObject(content, data, mapObject);
                else
                    return new THParticleObject(content, data, mapObject);
            }
            else
            {
                return null;
            }
        }

        internal void OnRoomActivate()
        {
            // Notifies every filed buffer, including empty ones, unlike Update and Draw, which
            // skip buffers with no live particles.
            foreach (THParticleManagerLayer layer in mLayers)
                foreach (List<THParticleBuffer> list in layer.mBufferLists)
                    foreach (THParticleBuffer buffer in list)
                        buffer.OnRoomActivate();
        }

        internal void Update(float elapsedFrames)
        {
            // Buffers are advanced before spawners emit, so particles created in this call move
            // only by the sub-frame time Spawn simulates for them, not by another buffer update in
            // the same frame.
            for (THRenderLayer i = THRenderLayer.FRONT; (int)i < mLayers.Length; i++)
            {
                THParticleManagerLayer layer = mLayers[(int)i];
                for (int j = 0; j < layer.mBufferLists.Count; j++)
                    foreach (THParticleBuffer buffer in layer.mBufferLists[j])
                        if (buffer.GetAliveCount() > 0)
                            buffer.Update(elapsedFrames);
            }
            foreach (THParticleSpawner spawner in mSpawnerList)
                spawner.Update(elapsedFrames);
        }

        internal void Draw(GraphicsDevice device, THCamera camera, THRenderLayer renderLayer, THRenderType renderType, BlendState blendState)
        {
            // Depth testing and culling are switched off and sampler 0 is set to point sampling
            // with clamping on every call, before any buffer draws.
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.PointClamp;
            THParticleManagerLayer layer = mLayers[(int)renderLayer];
            foreach (THParticleBuffer buffer in layer.mBufferLists[(int)renderType])
            {
                if (buffer.GetAliveCount() > 0)
                {
                    // Blend state is set again before each buffer's Draw, so a state changed
                    // inside one buffer's Draw is reset for the next.
                    device.BlendState = blendState;
                    buffer.Draw(device, camera.GetTopLeft(), camera.GetSize());
                }
            }
        }
    }
}
