/*
 * Loads explosion, death-shatter and surface-effect definitions from XML at construction and
 * indexes them by name. It then holds the live sprite explosions and projectiles added to it in
 * two effect layers, each split into lists by render type. Update walks the layers with mSafeToAdd
 * cleared, so anything spawned mid-update is queued rather than added to a list being enumerated.
 * Draw and DrawDistortions then render those lists together with the particle manager. Named
 * explosions can instead come from reusable caches, which OnRoomExit and OnAreaShutdown drop by
 * duration.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex {
    internal class THEffectsManager {
        /// <summary>
        /// Deserialized once in the constructor; its sprite explosion and death shatter lists feed
        /// the two name dictionaries below.
        /// </summary>
        private THExplosionSettings mExplosionSettings;
        /// <summary>
        /// Indexed by (int)THRenderLayer; each layer keeps active, to-add and to-remove lists
        /// indexed by (int)THRenderType.
        /// </summary>
        private THEffectLayer[] mLayers = new THEffectLayer[2];
        private THSpriteSheetData mSpriteEffectsSheet;
        private Texture2D mSpriteEffectsTexture;
        /// <summary>
        /// Lookups by mName; when two entries share a name, the later one in the XML replaces the
        /// earlier.
        /// </summary>
        private Dictionary<string, THSpriteExplosionData> mSpriteExplosionDictionary;
        private Dictionary<string, THSpriteShatterData> mDeathShatterDictionary;
        private Dictionary<string, THSurfaceEffect> mSurfaceEffectDictionary;
        /// <summary>
        /// Reusable explosions by name, made on first use; each is dropped when its data's
        /// mCacheDuration (room or area) ends.
        /// </summary>
        private Dictionary<string, THExplosionCache> mExplosionCaches = new Dictionary<string, THExplosionCache>();
        /// <summary>
        /// False only while Update runs. Adding to a List that a foreach is enumerating throws
        /// InvalidOperationException, so adds made then go to the layer's to-add lists instead.
        /// </summary>
        private bool mSafeToAdd = true;
        private BlendState mSubtractBlendState;
        /// <summary>
        /// Stops the whole Update, including the particle manager; drawing still happens.
        /// </summary>
        private bool mPaused;
        /// <summary>
        /// Skips only projectile updates; explosions and particles keep running, and queued
        /// projectiles stay queued.
        /// </summary>
        private bool mProjectilesPaused;
        private THParticleManager mParticleManager;
        /// <summary>
        /// Runs in this order because the sprite sheet XML names the texture to load, and sound
        /// setup reads THGame.mGame.mAudio, which must already exist.
        /// </summary>
        public THEffectsManager(ContentManager content) {
            mExplosionSettings = (THExplosionSettings) THXMLDataLoader.Deserialize("Content/XML/Explosions.XML", typeof(THExplosionSettings));
            THSurfaceEffectSettings surfaceSettings = (THSurfaceEffectSettings) THXMLDataLoader.Deserialize("Content/XML/SurfaceEffects.XML", typeof(THSurfaceEffectSettings));
            mParticleManager = new THParticleManager(content);
            mSpriteEffectsSheet = (THSpriteSheetData) THXMLDataLoader.Deserialize("Content/Art/Sprites/Packed/SpriteEffects.xml", typeof(THSpriteSheetData));
            mSpriteEffectsTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteEffectsSheet.mSpriteData.mTextureName);
            mSpriteExplosionDictionary = new Dictionary<string, THSpriteExplosionData>();
            mDeathShatterDictionary = new Dictionary<string, THSpriteShatterData>();
            THSoundEffect effect;
            foreach (THSpriteExplosionData spriteData in mExplosionSettings.mSpriteExplosions) {
                if (!string.IsNullOrEmpty(spriteData.mSoundName)) {
                    // Explosions pass mSoundCount to the audio call; the shatter loop below uses
                    // the call without a count.
                    effect = THGame.mGame.mAudio.CreateSoundEffect(spriteData.mSoundName, spriteData.mSoundCount);
                    spriteData.SetSoundEffect(effect);
                }
                mSpriteExplosionDictionary[spriteData.mName] = spriteData;
            }
            foreach (THSpriteShatterData spriteData in mExplosionSettings.mDeathShatters) {
                if (!string.IsNullOrEmpty(spriteData.mSoundName)) {
                    effect = THGame.mGame.mAudio.CreateSoundEffect(spriteData.mSoundName);
                    spriteData.SetSoundEffect(effect);
                }
                mDeathShatterDictionary[spriteData.mName] = spriteData;
            }
            mSurfaceEffectDictionary = new Dictionary<string, THSurfaceEffect>();
            foreach (THSurfaceEffectData surfaceData in surfaceSettings.mSurfaceEffects) {
                mSurfaceEffectDictionary[surfaceData.mName] = new THSurfaceEffect(surfaceData);
            }
            // Fills every slot of mLayers starting at FRONT; UpdateLayer, Draw and
            // AddSpriteExplosion index these layers without null checks.
            for (THRenderLayer layer = THRenderLayer.FRONT; (int) layer < mLayers.Length; layer++) {
                mLayers[(int) layer] = new THEffectLayer();
            }
            // Kept for the negative pass of DrawDistortions.
            mSubtractBlendState = THGame.mGraphics.GetSubtractBlendState();
        }
        internal void Shutdown() {
            mParticleManager.Shutdown();
        }
        /// <summary>
        /// Ending an area drops both ROOM- and AREA-duration explosion caches; OnRoomExit drops
        /// only ROOM ones.
        /// </summary>
        internal void OnAreaShutdown() {
            mParticleManager.OnAreaShutdown();
            DropExplosionCaches(THEffectCacheDuration.ROOM);
            DropExplosionCaches(THEffectCacheDuration.AREA);
        }
        internal void SetPaused(bool onoff) {
            mPaused = onoff;
        }
        internal void SetProjectilesPaused(bool onoff) {
            mProjectilesPaused = onoff;
        }
        /// <summary>
        /// Returns null for unknown names; a null name makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public THSpriteExplosionData GetSpriteExplosionData(string name) {
            if (mSpriteExplosionDictionary.ContainsKey(name)) {
                return mSpriteExplosionDictionary[name];
            }
            return null;
        }
        public THSpriteShatterData GetSpriteShatterData(string name) {
            if (mDeathShatterDictionary.ContainsKey(name)) {
                return mDeathShatterDictionary[name];
            }
            return null;
        }
        /// <summary>
        /// Null or unknown names return null without playing any sound or creating an explosion.
        /// </summary>
        public THSpriteExplosion AddSpriteExplosion(string name, Vector2 position, THWeapon weapon, THCharacter character, THAllegiance allegiance) {
            if (name != null && mSpriteExplosionDictionary.ContainsKey(name)) {
                return AddSpriteExplosion(mSpriteExplosionDictionary[name], position, weapon, character, allegiance);
            }
            return null;
        }
        /// <summary>
        /// Allegiance comes from the character, or NONE when there is no character.
        /// </summary>
        public THSpriteExplosion AddSpriteExplosion(string name, Vector2 position, THWeapon weapon, THCharacter character) {
            THAllegiance allegiance = THAllegiance.NONE;
            if (character != null)
                allegiance = character.GetAllegiance();
            return AddSpriteExplosion(name, position, weapon, character, allegiance);
        }
        /// <summary>
        /// Always builds a new explosion, unlike StartExplosion, which reuses explosions from a
        /// cache.
        /// </summary>
        public THSpriteExplosion AddSpriteExplosion(THSpriteExplosionData data, Vector2 position, THWeapon weapon, THCharacter character, THAllegiance allegiance) {
            THSpriteExplosion explosion = new THSpriteExplosion(data, position, weapon, character, allegiance);
            AddSpriteExplosion(explosion);
            return explosion;
        }
        /// <summary>
        /// The sound plays as soon as the explosion is added, even when it is only queued. The
        /// layer comes from the explosion data's mRenderLayer and the list from the sprite's render
        /// type. A queued explosion is merged when UpdateLayer next runs for its render type. If
        /// Update has already passed that type this frame, the merge waits for the next Update.
        /// </summary>
        internal void AddSpriteExplosion(THSpriteExplosion explosion) {
            if (explosion.mExplosionData.GetSoundEffect() != null) {
                explosion.mExplosionData.GetSoundEffect().Play();
            }
            THEffectLayer layer = mLayers[(int) explosion.mExplosionData.mRenderLayer];
            if (mSafeToAdd)
                layer.mSpriteExplosions[(int) explosion.GetSprite().GetRenderType()].Add(explosion);
            else
                layer.mSpriteExplosionsToAdd[(int) explosion.GetSprite().GetRenderType()].Add(explosion);
        }
        /// <summary>
        /// Builds the cache for a named explosion ahead of its first use. Null, unknown and
        /// already cached names do nothing.
        /// </summary>
        internal void CacheExplosion(string name) {
            if (name != null && mSpriteExplosionDictionary.ContainsKey(name) && !mExplosionCaches.ContainsKey(name)) {
                mExplosionCaches[name] = new THExplosionCache(mSpriteExplosionDictionary[name], mSpriteEffectsSheet.mSpriteData, mSpriteEffectsTexture, THGame.mGame.GetSpriteEffect());
            }
        }
        public THSpriteExplosion StartExplosion(string name, Vector2 position, THWeapon weapon = null, THCharacter character = null) {
            THAllegiance allegiance = THAllegiance.NONE;
            if (character != null)
                allegiance = character.GetAllegiance();
            return StartExplosion(name, position, weapon, character, allegiance);
        }
        /// <summary>
        /// Starts the next free explosion of the named cache, making the cache if needed. Returns
        /// null for null or unknown names and while every explosion of the cache is still running.
        /// </summary>
        public THSpriteExplosion StartExplosion(string name, Vector2 position, THWeapon weapon, THCharacter character, THAllegiance allegiance) {
            // Called first so the first StartExplosion for a name builds its cache; the check
            // below then covers null and unknown names.
            CacheExplosion(name);
            if (name == null || !mExplosionCaches.ContainsKey(name)) {
                return null;
            }
            // The cache returns null when none of its explosions is free, and that null is passed
            // straight back to the caller.
            THSpriteExplosion explosion = mExplosionCaches[name].StartExplosion(position, weapon, character, null, null, allegiance);
            if (explosion != null) {
                // A reused explosion keeps the scale and damage a former caller gave it.
                explosion.SetOverallScale(Vector2.One);
                explosion.SetCausesDamage(false);
                // Goes through the same add path as new explosions, so the sound plays and
                // mid-update starts are queued.
                AddSpriteExplosion(explosion);
            }
            return explosion;
        }
        /// <summary>
        /// Collects the matching keys first, because removing from a Dictionary while enumerating
        /// it throws.
        /// </summary>
        private void DropExplosionCaches(THEffectCacheDuration duration) {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, THExplosionCache> item in mExplosionCaches) {
                if (item.Value.GetDuration() == duration)
                    names.Add(item.Key);
            }
            foreach (string name in names) {
                mExplosionCaches.Remove(name);
            }
        }
        internal void AddProjectile(THProjectile projectile) {
            // Projectiles take their render layer from the firing weapon's data, not from the
            // projectile itself.
            THEffectLayer layer = mLayers[(int) projectile.mWeapon.mWeaponData.mProjectileRenderLayer];
            if (mSafeToAdd)
                layer.mProjectiles[(int) projectile.GetSprite().GetRenderType()].Add(projectile);
            else
                layer.mProjectilesToAdd[(int) projectile.GetSprite().GetRenderType()].Add(projectile);
        }
        /// <summary>
        /// Returns the live active list, so changes made by the caller change what the manager
        /// updates and draws. Queued projectiles are not included.
        /// </summary>
        public List<THProjectile> GetProjectiles(THRenderLayer layer, THRenderType renderType) {
            return mLayers[(int) layer].mProjectiles[(int) renderType];
        }
        public THParticleManager GetParticleManager() {
            return mParticleManager;
        }
        public THSpriteData GetSpriteEffectsData() {
            return mSpriteEffectsSheet.mSpriteData;
        }
        public Texture2D GetSpriteEffectsTexture() {
            return mSpriteEffectsTexture;
        }
        public THSurfaceEffect GetSurfaceEffect(string name) {
            // Unlike the other getters, an unknown name throws KeyNotFoundException instead of
            // returning null.
            return mSurfaceEffectDictionary[name];
        }
        internal void OnRoomActivate() {
            mParticleManager.OnRoomActivate();
        }
        /// <summary>
        /// Each projectile, queued or active, gets OnRoomExit before its list is cleared. Explosion
        /// lists are left as they are.
        /// </summary>
        internal void OnRoomExit() {
            DropExplosionCaches(THEffectCacheDuration.ROOM);
            foreach (THEffectLayer layer in mLayers) {
                foreach (List<THProjectile> renderTypeList in layer.mProjectilesToAdd) {
                    foreach (THProjectile projectile in renderTypeList) {
                        projectile.OnRoomExit();
                    }
                    renderTypeList.Clear();
                }
                foreach (List<THProjectile> renderTypeList in layer.mProjectiles) {
                    foreach (THProjectile projectile in renderTypeList) {
                        projectile.OnRoomExit();
                    }
                    renderTypeList.Clear();
                }
            }
        }
        /// <summary>
        /// Updates one render type of one layer. It first updates the active list and removes
        /// finished entries. Then, while anything is queued, it merges the queue and updates the
        /// whole list again. Because mSafeToAdd is still false, explosions spawned in a pass are
        /// queued and cause another pass, and the loop ends when a pass queues nothing. Each extra
        /// pass also updates the explosions already in the list by elapsedFrames again. Example:
        /// one explosion queued during the first pass gives one more pass over the list with it.
        /// </summary>
        internal void UpdateLayer(THRenderLayer renderLayer, THRenderType renderType, float elapsedFrames) {
            THEffectLayer layer = mLayers[(int) renderLayer];
            List<THSpriteExplosion> explosionList = layer.mSpriteExplosions[(int) renderType];
            List<THSpriteExplosion> explosionListToAdd = layer.mSpriteExplosionsToAdd[(int) renderType];
            List<THSpriteExplosion> explosionListToRemove = layer.mSpriteExplosionsToRemove[(int) renderType];
            foreach (THSpriteExplosion explosion in explosionList) {
                explosion.Update(elapsedFrames);
                if (explosion.IsFinished()) {
                    explosionListToRemove.Add(explosion);
                }
            }
            // Removal waits until the foreach above has finished, since removing during
            // enumeration would throw.
            foreach (THSpriteExplosion explosion in explosionListToRemove) {
                explosionList.Remove(explosion);
            }
            explosionListToRemove.Clear();
            while (explosionListToAdd.Count > 0) {
                foreach (THSpriteExplosion explosion in explosionListToAdd) {
                    explosionList.Add(explosion);
                }
                explosionListToAdd.Clear();
                foreach (THSpriteExplosion explosion in explosionList) {
                    explosion.Update(elapsedFrames);
                    if (explosion.IsFinished()) {
                        explosionListToRemove.Add(explosion);
                    }
                }
                foreach (THSpriteExplosion explosion in explosionListToRemove) {
                    explosionList.Remove(explosion);
                }
                explosionListToRemove.Clear();
            }
            // Projectiles follow the same update, remove and merge cycle as explosions above,
            // checking ShouldRemove instead of IsFinished.
            if (!mProjectilesPaused) {
                List<THProjectile> projectileList = layer.mProjectiles[(int) renderType];
                List<THProjectile> projectileListToAdd = layer.mProjectilesToAdd[(int) renderType];
                List<THProjectile> projectileListToRemove = layer.mProjectilesToRemove[(int) renderType];
                foreach (THProjectile projectile in projectileList) {
                    projectile.Update(elapsedFrames);
                    if (projectile.ShouldRemove()) {
                        projectileListToRemove.Add(projectile);
                    }
                }
                foreach (THProjectile projectile in projectileListToRemove) {
                    projectileList.Remove(projectile);
                }
                projectileListToRemove.Clear();
                while (projectileListToAdd.Count > 0) {
                    foreach (THProjectile projectile in projectileListToAdd) {
                        projectileList.Add(projectile);
                    }
                    projectileListToAdd.Clear();
                    foreach (THProjectile projectile in projectileList) {
                        projectile.Update(elapsedFrames);
                        if (projectile.ShouldRemove()) {
                            projectileListToRemove.Add(projectile);
                        }
                    }
                    foreach (THProjectile projectile in projectileListToRemove) {
                        projectileList.Remove(projectile);
                    }
                    projectileListToRemove.Clear();
                }
            }
        }
        /// <summary>
        /// Only the Alpha, START and Distortion lists of each layer are updated here. Particles
        /// update after every layer, with mSafeToAdd restored.
        /// </summary>
        internal void Update(float elapsedFrames) {
            if (mPaused) {
                return;
            }
            // From here until it is set back, AddSpriteExplosion and AddProjectile queue instead
            // of adding directly.
            mSafeToAdd = false;
            for (THRenderLayer renderLayer = THRenderLayer.FRONT; (int) renderLayer < mLayers.Length; renderLayer++) {
                UpdateLayer(renderLayer, THRenderType.Alpha, elapsedFrames);
                UpdateLayer(renderLayer, THRenderType.START, elapsedFrames);
                UpdateLayer(renderLayer, THRenderType.Distortion, elapsedFrames);
            }
            mSafeToAdd = true;
            mParticleManager.Update(elapsedFrames);
        }
        /// <summary>
        /// Draws one layer in a fixed order. Projectiles for each render type come first, each type
        /// in its own batch with that type's blend state. Next come alpha explosions with
        /// NonPremultiplied blending and the alpha particles. Last come START explosions with
        /// additive blending and the START particles. Distortion explosions are left to
        /// DrawDistortions.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, THCamera camera, THRenderLayer renderLayer) {
            Effect effect = THGame.mGame.GetSpriteEffect();
            THGame.mGraphics.SetEffectViewport(effect, camera);
            THEffectLayer layer = mLayers[(int) renderLayer];
            //draw projectiles
            for (THRenderType renderType = THRenderType.START; (int) renderType < 6; renderType++) {
                List<THProjectile> projectileList = layer.mProjectiles[(int) renderType];
                if (projectileList.Count > 0) {
                    BlendState blendState = THUtil.GetBlendState(renderType);
                    spriteBatch.Begin(SpriteSortMode.Deferred, blendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                    foreach (THProjectile projectile in projectileList) {
                        projectile.Draw(spriteBatch);
                    }
                    spriteBatch.End();
                }
            }
            List<THSpriteExplosion> explosionList;
            //draw alpha explosions
            explosionList = layer.mSpriteExplosions[(int) THRenderType.Alpha];
            // Finished explosions may still be in the list until the next Update removes them, so
            // they are skipped here.
            if (explosionList.Count > 0) {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                foreach (THSpriteExplosion explosion in explosionList) {
                    if (!explosion.IsFinished()) {
                        // SpriteBatch binds its Effect at Begin, so a different explosion effect
                        // ends the batch and starts a new one with DefaultTechnique and the camera
                        // viewport. BackToFront sorting then applies only within each batch.
                        if (explosion.GetEffect() != effect) {
                            effect = explosion.GetEffect();
                            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                            THGame.mGraphics.SetEffectViewport(effect, camera);
                            spriteBatch.End();
                            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                        }
                        explosion.Draw(spriteBatch);
                    }
                }
                spriteBatch.End();
            }
            mParticleManager.Draw(THGame.mGame.GraphicsDevice, camera, renderLayer, THRenderType.Alpha, BlendState.NonPremultiplied);
            // The same pass as the alpha explosions above, with additive blending for the START
            // render type.
            explosionList = layer.mSpriteExplosions[(int) THRenderType.START];
            if (explosionList.Count > 0) {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                foreach (THSpriteExplosion explosion in explosionList) {
                    if (!explosion.IsFinished()) {
                        if (explosion.GetEffect() != effect) {
                            effect = explosion.GetEffect();
                            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                            THGame.mGraphics.SetEffectViewport(effect, camera);
                            spriteBatch.End();
                            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                        }
                        explosion.Draw(spriteBatch);
                    }
                }
                spriteBatch.End();
            }
            mParticleManager.Draw(THGame.mGame.GraphicsDevice, camera, renderLayer, THRenderType.START, BlendState.Additive);
        }
        /// <summary>
        /// Draws only layer 0's distortion explosions and the FRONT distortion particles, twice.
        /// The first pass uses DistortionSign 1 with additive blending, and the second uses -1 with
        /// the subtract blend state. Unlike Draw, it neither skips finished explosions nor switches
        /// to each explosion's own effect.
        /// </summary>
        internal void DrawDistortions(SpriteBatch spriteBatch, THCamera camera) {
            Effect effect = THGame.mGame.GetSpriteEffect();
            THGame.mGraphics.SetEffectViewport(effect, camera);
            THEffectLayer layer = mLayers[0];
            //positive stuff first
            THGraphics.SetEffectParameter(effect, "DistortionSign", 1.0f);
            List<THSpriteExplosion> explosionList = layer.mSpriteExplosions[(int) THRenderType.Distortion];
            if (explosionList.Count > 0) {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                foreach (THSpriteExplosion explosion in explosionList) {
                    explosion.Draw(spriteBatch);
                }
                spriteBatch.End();
            }
            mParticleManager.Draw(THGame.mGame.GraphicsDevice, camera, THRenderLayer.FRONT, THRenderType.Distortion, BlendState.Additive);
            THGraphics.SetEffectParameter(effect, "DistortionSign", -1.0f);
            if (explosionList.Count > 0) {
                spriteBatch.Begin(SpriteSortMode.BackToFront, mSubtractBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
                foreach (THSpriteExplosion explosion in explosionList) {
                    explosion.Draw(spriteBatch);
                }
                spriteBatch.End();
            }
            mParticleManager.Draw(THGame.mGame.GraphicsDevice, camera, THRenderLayer.FRONT, THRenderType.Distortion, mSubtractBlendState);
        }
    }
}
