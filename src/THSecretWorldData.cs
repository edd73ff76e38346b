using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace WelveRex
{
	/// <summary>
	/// An XML collection of secret worlds.
	/// This mirrors the structure of a secret world XML file.
	/// </summary>
	public class THTemplatePool
	{
		/// <summary>
		/// XmlElement with no wrapper makes each template a repeated mTemplate element directly
		/// inside the pool.
		/// </summary>
		[XmlElement("mTemplate")]
		public List<string> mTemplates;
	}

    /// <summary>
    /// An XML description of a secret world.
    /// </summary>
    public class THSecretWorldData
    {
        // Template variation.
        public float mTemplateVariation = 0.33f;

        // Visual variation.  For example, menacing ceiling caps.
        public float mTemplateVisualVariation = 0.4f;

        /// <summary>
        /// The highest chance if every template were to connect to it's adjacent rooms.
        /// </summary>
        public float mConnectAdjacentRoomsChance = 50.0f;

        // The name of the secret world.
        public string mName;

        // The name of the area this world appears in.
        public string mArea;

        // The difficulty level this world appears in.
        public string mDifficulty;

        // The series of templates of templates in this world.
        public THTemplatePool mTemplatePool;

        // A list of suggested tile set variants for this world.
        [XmlElement("TileSetVariantName")]
        public List<string> mTileSetVariantNames;

        // Above is specific, below is random attributes.

        // The minimum number of vertical levels of templates in the world.
        public int mMinRows;

        // The maximum number of vertical levels of templates in the world.
        public int mMaxRows;

        // The minimum number of templates in a row of templates.
        public int mMinRowLength;

        // The max number of templates in a row of templates.
        public int mMaxRowLength;

        // The shortest height of a row of templates.
        public int mMinRowHeight;

        // The tallest height of a row of templates.
        public int mMaxRowHeight;

        // The minimum length of a corridor between rooms.  Corridors will go realistically be at least as wide 
        // or wider than the smallest room in the world though.
        public int mMinCorridorLength;

        // The maximum length of a corridor between rooms.
        public int mMaxCorridorLength;

        // The minimum number of random templates to put throughout the level.
        public int mMinAdditionalRooms;

        // The maximum number of random templates to put throughout the level.
        public int mMaxAdditionalRooms;
	}
	
	/// <summary>
	/// An XML description of the different item pools that
	/// secret world templates can pull from, given a difficulty level.
	/// </summary>
	public class THItemPool
	{
		/// <summary>
		/// The name is read from an mName attribute. GenerateNewSave looks up the pools
		/// "PrimaryItem" and "SecondaryItem", so every difficulty needs both.
		/// </summary>
		[XmlAttribute("mName")]
		public string mName;
		
		[XmlElement("mItem")]
		public List<string> mItems;
	}
	
	/// <summary>
	/// An XML description of the item pools used by
	/// the secret world templates that fit within a particular
	/// difficulty level.
	/// </summary>
	public class THSecretDifficultySettings
	{
		/// <summary>
		/// This must match each world's mDifficulty exactly, case included, because GenerateNewSave
		/// uses both as dictionary keys.
		/// </summary>
		[XmlAttribute("mName")]
		public string mName;
		
		// The number of secret worlds this difficulty uses.
		public int mNumWorlds;
		
		[XmlElement("mItemPool")]
		public List<THItemPool> mItemPools;
	}
	
	/// <summary>
	/// An XML collection of the secret world settings.
	/// This mirrors the structure of the secret world settings XML file.
	/// </summary>
	public class THSecretWorldSettings
	{
		[XmlElement("THSecretWorldData")]
		public List<THSecretWorldData> mSecretWorlds;
		
		[XmlElement("mDifficulty")]
		public List<THSecretDifficultySettings> mDifficultySettings;
	}
}
