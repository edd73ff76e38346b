/*
 * Base for boss creatures. A boss registers itself as its room's boss when built. When dying
 * begins it silences music unless a subclass turned that off, and records a key point in the save.
 * When death completes it releases the room's force fields. On hard difficulty it moves faster.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using WelveRex.Source.Engine;

namespace WelveRex
{
	internal class THBoss : THCreature
	{
		protected bool mPauseMusicOnDeath = true;

		public THBoss(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			// Runs during construction, so a current room must already exist when a boss is
			// spawned.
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
				THGame.mGame.mAudio.SetMusicVolume(0f);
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
				// Hard difficulty scales the base factor by 1.25; for example, a base factor of
				// 0.8 becomes 1.0.
				return base.GetSpeedFactor() * 1.25f;
			}
			return base.GetSpeedFactor();
		}
	}
}
