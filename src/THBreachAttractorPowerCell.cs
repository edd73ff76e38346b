/*
 * Defines the power cell that the breach attractor spawns at its attachment point. The cell plays
 * a construction animation; when that finishes, it calls the attractor's PowerCellComplete once
 * and switches to its idle animation. It takes no damage until the attractor reports the trace in
 * the room. Its death is reported back only to an attractor that is not dying or dead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THBreachAttractorPowerCell))]
    class THBreachAttractorPowerCell : THCreature
    {
        private enum THBreachAttractorPowerCellState
        {
            CONSTRUCT,
            IDLE
        }

        private THBreachAttractorPowerCellState mState;
        
        /// <summary>
        /// Set by the attractor right after creation; TakeDamage and UpdateInternal both use it
        /// without a null check.
        /// </summary>
        private THBreachAttractor mAttractor;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("BreachAttractorPowerCell", Create);
        }
        
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THBreachAttractorPowerCell(content, creatureData, position);
        }

        public THBreachAttractorPowerCell(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("PowerCellConstruction1", true);
            mPosition = position;
            mSprite.SetPosition(position);
            mState = THBreachAttractorPowerCellState.CONSTRUCT;
        }
        
        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        internal void SetAttractor(THBreachAttractor attractor)
        {
            mAttractor = attractor;
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            if (!mAttractor.GetTraceInRoom())
            {
                return THDamageResult.NONE;
            }
            
            // While Elsenova is not OFFSCREEN, a hit larger than the remaining HP first raises HP
            // to one above the hit. For example, 5 HP and an 8-damage hit give 9 HP, which leaves
            // 1 if the base subtracts the damage.
            if (weapon.GetDamage() > mHitPoints && mAttractor.GetElsenova().GetState() != THElsenovaState.OFFSCREEN)
            {
                mHitPoints = weapon.GetDamage() + 1;
            }
            
            return base.TakeDamage(weapon, attacker, ref collisionResults);
        }

        public override void BeginDeath()
        {
            base.BeginDeath();

            if (mAttractor != null)
            {
                // Skipped while the attractor is dying or dead, which lets the attractor's own
                // death kill the cell without re-entering its deactivation handler.
                if (!mAttractor.IsDyingOrDead())
                    mAttractor.OnBreachAttractorPowerCellDeath(this);
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            float scaledElapsedFrames = elapsedFrames;
            if (mIsAlive && !mPaused)
            {
                if (mState == THBreachAttractorPowerCellState.CONSTRUCT)
                {
                    // Checked on each live frame; switching the state to IDLE prevents a second
                    // PowerCellComplete call.
                    if (mSprite.IsFinished())
                    {
                        mAttractor.PowerCellComplete();
                        mState = THBreachAttractorPowerCellState.IDLE;
                        mSprite.PlayAnimation("PowerCellIdle", true);
                    }
                }
            }
            base.UpdateInternal(scaledElapsedFrames);
        }
    }
}
