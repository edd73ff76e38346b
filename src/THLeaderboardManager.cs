namespace WelveRex
{
	/// <summary>
	/// One row of a score list. Nothing in this file creates or fills one.
	/// </summary>
	class THLeaderboardEntry
	{
		public THLeaderboardEntry()
		{
		}
		
		// The user name
		public string mUserName;
		
		// Rank in the leaderboard
		public int mGlobalRank;
		
		// Time it took to complete the game in milliseconds
		public int mTimeInMilliseconds;
		
		// Percentage of items collected by the player
		public int mItemPercent;
		
		// Percentage of map explored by the player
		public int mMapPercent;
		
		// Number of deaths throughout the entire playthrough
		public int mDeathCount;
		
		// Cheats used
		public bool mCheatsUsed;
	}

	/// <summary>
	/// Score list API. Upload, download and init return at once, the entry count is always 0, and
	/// nothing here adds to mEntries.
	/// </summary>
	class THLeaderboardManager
	{
		private bool mScoresDirty;
		private string mLastDownloadedLeaderboardName;
		private int mLastScoreCount = 20;
		
		public THLeaderboardManager()
		{
		}

		internal void Init()
		{
		}

		internal void UploadScore(string name, int milliseconds,
			int itemPercent, int mapPercent, int deathCount, bool cheatsUsed)
		{
		}

		internal void DownloadScores(string leaderboardName, THLeaderboardScope scope,
			int startIndex, int numScores)
		{
		}

		internal int GetLeaderboardEntryCount(string leaderboardName)
		{
			return 0;
		}
		
		// This flag indicates whether the scores are dirty.
		// If so, it means that the caller should reload them
		// (by calling GetScores) since new scores are available.
		//
		// The flag is cleared when GetScores is called.
		internal bool ScoresDirty()
		{
			// Nothing in this class sets the flag to true, so this returns false.
			return mScoresDirty;
		}
		
		// Gets the most recently downloaded list of scores
		internal System.Collections.Generic.List<THLeaderboardEntry> GetScores()
		{
			mScoresDirty = false;
			// Returns the same list instance on every call, so changes made by the caller remain.
			return mEntries;
		}
		
		public int GetScoreCount()
		{
			// Fixed at 20; it does not follow mEntries.Count.
			return mLastScoreCount;
		}
		
		private System.Collections.Generic.List<THLeaderboardEntry> mEntries =
			new System.Collections.Generic.List<THLeaderboardEntry>();
	}
}
