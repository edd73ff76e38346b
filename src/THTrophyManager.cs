/*
 * Tracks unlock state in memory for every value of THTrophies. All values start locked, and Unlock
 * refuses every trophy except Cryptologist once the current save has used cheats.
 */
using System;
using System.Collections.Generic;

namespace WelveRex
{
	internal class THTrophyManager
    {
		private Dictionary<THTrophies, bool> mIsUnlocked = new Dictionary<THTrophies, bool>();
		private bool mTrophiesDirty;
		private bool mTrophiesRequested;

		public THTrophyManager()
		{
			foreach (THTrophies trophy in (THTrophies[]) Enum.GetValues(typeof(THTrophies))) {
				// Seeding every enum value means IsUnlocked never misses a defined trophy in the
				// dictionary.
				mIsUnlocked[trophy] = false;
			}
		}

		internal void Init()
		{
		}

		public bool IsUnlocked(THTrophies trophyId)
		{
			return mIsUnlocked[trophyId];
		}

		internal void Unlock(THTrophies trophyId)
		{
			// Cryptologist is the one trophy that can still be unlocked after cheats are used.
			if(!THGame.mGame.GetCurrentSave().mCheatsUsed || trophyId == THTrophies.Cryptologist)
				mIsUnlocked[trophyId] = true;;
		}

		internal void Update(float elapsedFrames)
		{
			if (mTrophiesDirty)
			{
			}
		}
	}
}
