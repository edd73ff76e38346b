/*
 * Runs the boss that a chrysalis spawns. Thirty frames after it starts updating, it opens the
 * reveal cutscene unless the save already marks it completed, and every 120 frames it strikes
 * itself with its own melee weapon. Damage only lands once the save marks the reveal completed;
 * before that, every hit, including the self-strikes, returns WOUNDED with HP untouched. Death
 * unlocks the Clone trophy, plus Pacifist when no other weapon ever landed. Die records a speedrun
 * checkpoint and opens the defeat cutscene the first time. Draw feeds health loss and a damage
 * pulse into a shader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THDeformedTrace))]	
    class THDeformedTrace : THBoss
    {
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("DeformedTrace", Create);
        }
        
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            // flipH is forwarded so the boss faces the same way as the chrysalis that spawned it.
            return new THDeformedTrace(content, creatureData, position, flipH);
        }
       
        private const float DAMAGE_PERIOD = 120f;

        /// <summary>
        /// Counts down to the next self-strike and is reset to the full period after each one.
        /// </summary>
        private float mDamageTicks = DAMAGE_PERIOD;

        private const float CUTSCENE_PAUSE_FRAMES = 30f;

        private float mCutsceneTicks = CUTSCENE_PAUSE_FRAMES;

        /// <summary>
        /// Set only by hits from a weapon other than mMeleeWeapon that arrive after the reveal is
        /// completed; it stays false if the boss dies only to its own strikes.
        /// </summary>
        private bool mWasAttacked = false;
            
        /// <summary>
        /// Cleared once the delay ends, whether or not a cutscene was created.
        /// </summary>
        private bool doCutscene = true;

        public THDeformedTrace(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH) : base(content, creatureData, position)
        {
            mSprite.SetPosition(position);
            if(flipH){
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            mSprite.PlayAnimation("DeformedTraceIdle", true);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            string defeatCutscene = "DIALOGUE_DeformedTraceReveal_COMPLETED";
            // Until this save entry exists, the hit is reported as WOUNDED without reaching the
            // base damage code.
            if(THGame.mGame.GetCurrentSave().IsCompleted(defeatCutscene)) {
                if (weapon != mMeleeWeapon)
                    mWasAttacked = true;
                return base.TakeDamage(weapon, attacker, ref collisionResults);
            }
            
            return THDamageResult.WOUNDED;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // 30F delay to let camera settle.
            if (mIsAlive && !mIsDying)
            {
                if (doCutscene)
                {
                    mCutsceneTicks -= elapsedFrames;
                    if (mCutsceneTicks <= 0f)
                    {
                        string defeatCutscene = "DIALOGUE_DeformedTraceReveal";
                        if (!THGame.mGame.GetCurrentSave().IsCompleted(defeatCutscene))
                        {
                            THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(defeatCutscene, THGame.GetGameplay().GetContent(), null);
                            if (cutscene != null)
                                THGame.mGame.AddUIState(cutscene);
                        }
                        doCutscene = false;
                    }
                }

                // Runs every frame while alive, including during the cutscene delay; a frame
                // longer than the period still triggers only one strike.
                mDamageTicks -= elapsedFrames;
                if (mDamageTicks <= 0f)
                {
                    mDamageTicks = DAMAGE_PERIOD;

                    THCollisionResults results = new THCollisionResults();
                    TakeDamage(mMeleeWeapon, THGame.GetGameplay().GetHero(), ref results);
                }                
            }
            
            base.UpdateInternal(elapsedFrames);
        }

        public override void BeginDeath()
        {
            base.BeginDeath();
            // Each unlock is guarded by IsUnlocked, so a trophy that is already held is not
            // requested again.
            if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Clone))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Clone);
            }
            if (!mWasAttacked && !THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Pacifist))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Pacifist);
            }
        }
        public override void Die()
        {
            base.Die();
            THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);

            string defeatCutscene = "DIALOGUE_DeformedTraceDefeat";
            // The defeat cutscene is created only while the save has not completed it.
            if (!THGame.mGame.GetCurrentSave().IsCompleted(defeatCutscene))
            {
                THCutsceneState cutscene = THGame.mGame.GetCutsceneFactory().CreateCutscene(defeatCutscene, THGame.GetGameplay().GetContent(), null);
                THGame.mGame.AddUIState(cutscene);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            if (mIsAlive && mSprite.GetVisible())
            {
                // Example: 30 of 120 HP gives 0.75; the clamp keeps the value in 0 to 1 if HP
                // falls outside 0 to max.
                float healthPercent = 1 - (((float)mHitPoints) / ((float)mMaxHitPoints));
                healthPercent = MathHelper.Clamp(healthPercent, 0f, 1f);
                
                // A 20-frame flash gives 0.75. During death, x = 0.5 gives 0.25 * 0.75 = 0.1875,
                // and the larger of the two values is used.
                float pulsePercent = mDamageFlashFrames * 3f/4f / 20f; 
                if (IsDying() && mCreatureData.mDeathDuration > 0)
                {
                    float x = 1f - (mDeathTicks / mCreatureData.mDeathDuration);
                    float deathRatio = (float)System.Math.Pow(x, 2f);
                    pulsePercent = MathHelper.Max(pulsePercent, deathRatio * 3f / 4f);
                }

                if (mDamageFlashFrames > 0 || IsDying())
                {
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }
                // Packs the pulse into X and the health loss into Y of one shader vector.
                THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(pulsePercent, healthPercent, 0f, 0f));
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

                // Each pass in the technique draws the sprite once into the batch, which is
                // flushed at End.
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    mSprite.Draw(spriteBatch);
                    pass.Apply();
                }

                spriteBatch.End();
            }
        }
    }
}
