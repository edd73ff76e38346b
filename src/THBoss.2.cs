/*
 * Base for boss creatures. Construction registers the boss with the current room. Its death can
 * silence the music and records a save key point, and Die lifts the room's force fields. On HARD
 * difficulty the boss runs a quarter faster.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THBoss : THCreature
    {
        public THBoss(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            THGame.GetGameplay().GetCurrentRoom().SetBoss(this);
        }

        protected void SetPauseMusicOnDeath(bool onoff)
        {
            mPauseMusicOnDeath = onoff;
        }

        public override void BeginDeath()
        {
            base.BeginDeath();
            if (mPauseMusicOnDeath)
            {
                THGame.mGame.mAudio.SetMusicVolume(0);
            }
            THGame.mGame.GetCurrentSave().AddKeyPoint(mCreatureData.mName);
        }

        public override void Die()
        {
            base.Die();
            THGame.GetGameplay().GetCurrentRoom().DisableForceFields(false);
        }

        public override float GetSpeedFactor()
        {
            if (THGame.mGame.GetCurrentSave().mDifficulty == THDifficultySetting.HARD)
            {
                // With a base factor of 1.0 this returns 1.25, so each elapsed frame advances the
                // boss by 1.25 frames.
                return base.GetSpeedFactor() * 1.25f;
            }

            return base.GetSpeedFactor();
        }

        protected bool mPauseMusicOnDeath = true;
    }
}
