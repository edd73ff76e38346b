/*
 * Plain data classes held by a save: per-area state with collected items and a position, secret
 * world choices, the five password slots read by the password manager, named speedrun frame
 * counts, and cheat settings that passwords overwrite and restore.
 */
namespace WelveRex
{
	public class THAreaSaveData
	{
		public string mAreaName;
		
		/// <summary>
		/// Names each serialized item element mItem.
		/// </summary>
		[System.Xml.Serialization.XmlElement("mItem")]
		public System.Collections.Generic.HashSet<string> mItems =
			new System.Collections.Generic.HashSet<string>();
		
		/// <summary>
		/// The position is written as attributes of the area element.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("mX")]
		public float mX;
		[System.Xml.Serialization.XmlAttribute("mY")]
		public float mY;
		
		public int mSeed;
		public int mScreenCount;
	}

	public class THSecretWorldSaveData
	{
		public string mAreaName;
		public string mSecretWorldName;
		public string mPrimaryItem;
		public string mSecondaryItem;
	}
	
	public class THPasswordSaveEntry
	{
		public THPasswordSaveEntry()
		{
		}
		
		/// <summary>
		/// Builds an entry that shares no string instance with other; String.Copy throws if other's
		/// password is null.
		/// </summary>
		public THPasswordSaveEntry(THPasswordSaveEntry other)
		{
			mPassword = System.String.Copy(other.mPassword);
			mEnabled = other.mEnabled;
		}
		
		public string mPassword = "";
		public bool mEnabled = false;
	}
	
	public class THSpeedrunCheckpoint
	{
		public THSpeedrunCheckpoint()
		{
		}
		
		public THSpeedrunCheckpoint(string name, long frames)
		{
			mName = name;
			mFrames = frames;
		}
		
		public string mName;
		public long mFrames;
	}

	/// <summary>
	/// Floats start at 1.0 and ints at 0; ActivatePassword overwrites single fields from AXIO
	/// codes, and DeactivatePassword copies them back from the save's default instance.
	/// </summary>
	class THCheatValues
	{
		public float mTraceJumpVelocity = 1.0f;
		public float mTraceGravity = 1.0f;
		public float mTraceJumpReleaseGravity = 1.0f;
		
		public float mDroneJumpVelocity = 1.0f;
		public float mDroneGravity = 1.0f;
		public float mDroneJumpReleaseGravity = 1.0f;
		
		public float mPCWeaponCooldown = 1.0f;
		public float mPCProjectileSpeed = 1.0f;
		public float mPCDamage = 1.0f;
		
		public float mEnemyDamage = 1.0f;
		
		public int mNumSizeNodes;
		public int mNumRangeNodes;
		public int mMaxHitPoints;
		public int mMaxGlitchBombs;
		public int mEffectivePowerNodes;
		
		public float mHealthDropPercent = 1.0f;
		public float mHealthDropAmount = 1.0f;
		public bool mPracticeMenus = false;
		public float mDroneLaunchSpeed = 1.0f;
	}
}
