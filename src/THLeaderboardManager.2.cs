/*
 * Keeps leaderboard rows in a list shared with callers, plus a flag for polling: a caller checks
 * ScoresDirty, then GetScores hands back the list and clears the flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Dynamite.Renderer;
using Dynamite.ParticleSystem;
using WelveRex;

namespace WelveRex
{
	class THLeaderboardEntry
	{
		public THLeaderboardEntry()
		{
		}
		
		public string mUserName;
		public int mGlobalRank;
		public int mTimeInMilliseconds;
		public int mItemPercent;
		public int mMapPercent;
		public int mDeathCount;
		public bool mCheatsUsed;
	}
	
	class THLeaderboardManager
	{
		bool mScoresDirty;
		/// <summary>
		/// GetScoreCount returns this value unchanged, and it starts at 20.
		/// </summary>
		int mLastScoreCount = 20;
		string mLastDownloadedLeaderboardName;
		List<THLeaderboardEntry> mEntries = new List<THLeaderboardEntry>();

		public THLeaderboardManager()
		{
		}

		internal void Init() 
		{
		}

		internal void UploadScore(string name, int milliseconds, int itemPercent, int mapPercent, int deathCount, bool cheatsUsed) 
		{
		}

		internal void DownloadScores(string leaderboardName, THLeaderboardScope scope, int startIndex, int numScores) 
		{
		}

		internal int GetLeaderboardEntryCount(string leaderboardName) 
		{ 
			return 0;
		}

		internal bool ScoresDirty() 
		{ 
			return mScoresDirty; 
		}
		
		/// <summary>
		/// Returns the live list rather than a copy, so a caller's changes show up in mEntries;
		/// fetching it marks the current scores as consumed.
		/// </summary>
		internal List<THLeaderboardEntry> GetScores() 
		{ 
			mScoresDirty = false;
			return mEntries; 
		}
		public int GetScoreCount()
		{
			return mLastScoreCount;
		}
	}
}
