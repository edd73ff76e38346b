/*
 * Describes the map XML document as classes that XmlSerializer fills in: the root map with its
 * tilesets, tile layers and object groups, down to per-tile properties and collision polylines.
 * THMapObjectGroup then turns each deserialized object group into runtime THMapObject entries. For
 * an object with a gid, it uses the tile set to look up the tile that the gid names. THMapObject
 * gathers the object's property pairs into a dictionary and takes its type and name from the
 * object itself or, failing that, from its tile's properties. Lookups by name and property reads
 * are then served from these runtime objects.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	/// <summary>
	/// Image element of a tileset, holding its source path and pixel size as given in the XML.
	/// </summary>
	public class THTileSetImage
	{
        [XmlAttribute("source")]
        public string mFileName;

        [XmlAttribute("width")]
        public int mWidthPixels;

        [XmlAttribute("height")]
        public int mHeightPixels;
    }


    // --------------------------------------------------------------
    public class THMapObjectPropertyData
    {
        /// <summary>
        /// One name/value pair from a properties element; both parts are kept as strings, so any
        /// conversion is left to whoever reads them.
        /// </summary>
        [XmlAttribute("name")]
        public string mName;

        [XmlAttribute("value")]
        public string mValue;
    }


    // --------------------------------------------------------------
    public class THMapObjectPropertyList
    {
        /// <summary>
        /// Each property child element becomes one list entry, in document order.
        /// </summary>
        [XmlElement("property")]
        public List<THMapObjectPropertyData> mPropertyList;
    }


    // --------------------------------------------------------------
    public class THTilePolyLine
    {
        /// <summary>
        /// Raw text of the points attribute; this class does not split it into coordinates.
        /// </summary>
        [XmlAttribute("points")]
        public string mPoints;
    }


    // --------------------------------------------------------------
    public class THTileEllipse
    {
        // Tiled support for this doesn't really exist at the moment, but keeping it here so we can
        // add this to the XML in case we want to easily expand support for this at any point.
    }


    // --------------------------------------------------------------
    public class THTileCollisionObject
    {
        [XmlAttribute("x")]
        public float mXPixels;

        [XmlAttribute("y")]
        public float mYPixels;

        /// <summary>
        /// XmlSerializer leaves this null when the object has no polyline child, so a null value
        /// separates polyline objects from the others.
        /// </summary>
        [XmlElement("polyline")]
        public THTilePolyLine mPolyLine;

        /// <summary>
        /// An empty ellipse element still deserializes to a non-null instance, so only whether it
        /// is present carries meaning.
        /// </summary>
        [XmlElement("ellipse")]
        public THTileEllipse mEllipse;
    }


    // --------------------------------------------------------------
    public class THTileCollisionGroup
    {
        /// <summary>
        /// Each object child of a tile's objectgroup element becomes one collision object.
        /// </summary>
        [XmlElement("object")]
        public List<THTileCollisionObject> mCollisionObjects;
    }

    
    // --------------------------------------------------------------
    public class THTileSetTileData
    {
        [XmlAttribute("id")]
        public int mID;

        /// <summary>
        /// Both this and the collision group stay null when the tile element lacks the matching
        /// child element.
        /// </summary>
        [XmlElement("properties")]
        public THMapObjectPropertyList mProperties;

        [XmlElement("objectgroup")]
        public THTileCollisionGroup mCollisionGroup;
    }


    // --------------------------------------------------------------
	public class THTileSetData
	{
        [XmlAttribute("firstgid")]
        public int mFirstGID;

		[XmlAttribute("name")]
        public string mName;

        [XmlAttribute("tilewidth")]
        public int mTileWidth;

        [XmlAttribute("tileheight")]
        public int mTileHeight;

        [XmlElement("image")]
		public THTileSetImage mImage;

        /// <summary>
        /// Per-tile entries from tile elements, each carrying an id plus an optional property list
        /// and collision group.
        /// </summary>
        [XmlElement("tile")]
        public List<THTileSetTileData> Tiles;
    }

    // ----------------------------------------------------------------
	public class THTileMapLayerData
	{
        [XmlAttribute("name")]
        public string mName;

        [XmlAttribute("width")]
        public int mWidthTiles;
		
        [XmlAttribute("height")]
        public int mHeightTiles;

        /// <summary>
        /// Kept unparsed, as the raw text of the data element.
        /// </summary>
        [XmlElement("data")]
        public string mData;
    }


    // --------------------------------------------------------------
	public class THMapObjectData
	{
        // GID (probably) stands for 'Global Tile ID'
        [XmlAttribute("gid")]
        public uint mGID = 0xffffffff;

        [XmlAttribute("name")]
		public string mName;

        [XmlAttribute("type")]
        public string mType;

        [XmlAttribute("x")]
		public float mXPixels;

        [XmlAttribute("y")]
		public float mYPixels;

        [XmlAttribute("width")]
		public float mWidthPixels;

        [XmlAttribute("height")]
		public float mHeightPixels;

        [XmlAttribute("rotation")]
		public float mRotation;

        [XmlElement("properties")]
        public THMapObjectPropertyList mProperties;

        /// <summary>
        /// Copies all fields one level deep, so mProperties still refers to the same property list
        /// as the source.
        /// </summary>
        public THMapObjectData ShallowClone()
        {
            return (THMapObjectData)this.MemberwiseClone();
        }
    }

    // ------------------------------------------------
    // ------------------------------------------------
    internal class THMapObject
    {
        public THMapObjectData mObjectData;
        /// <summary>
        /// Stays Generic unless the object's type attribute or its tile's Type property names an
        /// enum member.
        /// </summary>
        public THMapObjectType mType = THMapObjectType.Generic;
        public string mName = "";
        /// <summary>
        /// Property pairs keyed by name; if a name repeats in the XML, only its last value is kept.
        /// </summary>
        private Dictionary<string, string> mProperties;
        // Direct links to Tile Properties and flip flags for safety and ease of use
        public THTileProperties mTileProperties;
        public bool mFlipH;
        public bool mFlipV;

        #region Constructor / Cloning
        /// <summary>
        /// Gives an empty object with no tile properties and no flips, named with the empty string.
        /// </summary>
        public THMapObject()
        {
            mObjectData = new THMapObjectData();
            mProperties = new Dictionary<string, string>();
            mTileProperties = null;
        }

        /// <summary>
        /// Fields are copied by reference except mObjectData, which is cloned one level deep.
        /// Position or size edits on the clone therefore leave the original alone, while the
        /// property dictionary and tile properties stay shared.
        /// </summary>
        public THMapObject ShallowClone()
        {
            THMapObject cloneMapObject = (THMapObject)this.MemberwiseClone();
            cloneMapObject.mObjectData = this.mObjectData.ShallowClone();
            return cloneMapObject;
        }

        /// <summary>
        /// Builds a runtime object from deserialized data; tileProperties may be null, and then
        /// only the object's own type and name are used.
        /// </summary>
        public THMapObject(THMapObjectData objectData, THTileProperties tileProperties, bool flipH, bool flipV)
        {
            mObjectData = objectData;
            mProperties = new Dictionary<string, string>();
            mTileProperties = tileProperties;
            mFlipH = flipH;
            mFlipV = flipV;

            if (objectData.mProperties != null)
            {
                foreach (THMapObjectPropertyData property in objectData.mProperties.mPropertyList)
                {
                    mProperties[property.mName] = property.mValue;
                }
            }

            if (!string.IsNullOrEmpty(objectData.mType))
            {
                // An explicit type attribute wins over the tile's Type property. The parse ignores
                // case, so for example "generic" matches Generic, and a name that matches no
                // member makes Enum.Parse throw.
                mType = (THMapObjectType)System.Enum.Parse(typeof(THMapObjectType), objectData.mType, true);
            }
            else if (tileProperties != null && !string.IsNullOrEmpty(tileProperties.GetProperty("Type")))
            {
                mType = (THMapObjectType)System.Enum.Parse(typeof(THMapObjectType), tileProperties.GetProperty("Type"), true);
            }

            // With no name of its own and no tile properties, mName takes the object's null or
            // empty name rather than keeping the initial empty string.
            if (string.IsNullOrEmpty(objectData.mName) && tileProperties != null)
            {
                this.mName = tileProperties.GetProperty("Name");
            }
            else
            {
                this.mName = objectData.mName;
            }
        }
        #endregion // Constructor / Cloning

        #region Accessors
        /// <summary>
        /// Returns null for a key that was never set, rather than throwing.
        /// </summary>
        public string GetProperty(string key)
        {
            if (mProperties.ContainsKey(key))
            {
                return mProperties[key];
            }

            return null;
        }

        public string SetProperty(string key, string value)
        {
            // Adds or overwrites the entry and returns the value just stored.
            return mProperties[key] = value;
        }

        public Rectangle ConstructBounds()
        {
            // Bounds come from the object's pixel position and size; they are built as a
            // RectangleF and then converted to Rectangle.
            return (Rectangle)new RectangleF(mObjectData.mXPixels, mObjectData.mYPixels, mObjectData.mWidthPixels, mObjectData.mHeightPixels);
        }
        #endregion // Accessors
    }


    #region THMapObjectGroupData
    // ------------------------------------------
    // ------------------------------------------
    public class THMapObjectGroupData
    {
        [XmlAttribute("name")]
        public string mName;

        [XmlAttribute("width")]
        public int mWidthTiles;

        [XmlAttribute("height")]
        public int mHeightTiles;

        /// <summary>
        /// Objects appear in document order, which is the order THMapObjectGroup builds them in.
        /// </summary>
        [XmlElement("object")]
        public List<THMapObjectData> mObjects;
    }
    #endregion // THMapObjectGroupData


    #region THMapObjectGroup
    // -----------------------------------------------
    // -----------------------------------------------
    internal class THMapObjectGroup
    {
        /// <summary>
        /// Runtime objects, in the order they were built or passed in.
        /// </summary>
        private List<THMapObject> mObjectList;

        /// <summary>
        /// Keeps the given list itself, so later changes the caller makes to it show up in this
        /// group.
        /// </summary>
        public THMapObjectGroup(List<THMapObject> objects)
        {
            mObjectList = objects;
        }

        // --------------------------------------------
        // --------------------------------------------
        public THMapObjectGroup(THMapObjectGroupData groupData, THTileSet tileSet)
        {
            // Each deserialized object becomes one THMapObject, in document order.
            mObjectList = new List<THMapObject>();

            foreach (THMapObjectData objectData in groupData.mObjects)
            {
                // mGID keeps its initial 0xffffffff (uint.MaxValue) when the object has no gid
                // attribute, and the branch below uses that value to tell plain objects from tile
                // objects.
                THMapObject newMOData;

                // If the object doesn't define an explicit tile type, we
                // need to check if it comes from the TileSet (its GID is a TileSet type tile),
                // and use that tile's properties as supplemental data (name, id, and width/height, depending on type)
                if (objectData.mGID != uint.MaxValue)
                {
                    // The top two bits of the gid carry the flip flags and are masked off to get
                    // the tile id. For example, 0x80000005 gives tile 5 with a horizontal flip and
                    // no vertical flip.
                    uint gid = (objectData.mGID & 0x3fffffff);
                    bool flipH = false;
                    bool flipV = false;

                    flipH = ((objectData.mGID & 0x80000000) > 0);
                    flipV = ((objectData.mGID & 0x40000000) > 0);
                    
                    // When the tile set does not resolve the gid, the tile properties stay null,
                    // so the object falls back on its own type and name only.
                    THTileSetTile tile = tileSet.GetTile((int)gid);
                    THTileProperties tileProperties = null;
                    if (tile != null)
                    {
                        tileProperties = tile.GetProperties();
                    }

                    newMOData = new THMapObject(objectData, tileProperties, flipH, flipV);
                }
                else
                {
                    // If it _does_ define an explicit tile type, just use that and be done with it.
                    newMOData = new THMapObject(objectData, null, false, false);
                }

                mObjectList.Add(newMOData);
            }
        }

        // ------------------------------------------------
		// ------------------------------------------------
        public THMapObject GetObject(string name)
        {
            // Searches the list one object at a time by name. When names repeat, the first in list
            // order wins, and null is returned when none match.
            foreach (THMapObject mapObject in mObjectList)
            {
                if (mapObject.mName == name)
                {
                    return mapObject;
                }
            }

            return null;
        }

        // ------------------------------------------------
        // ------------------------------------------------
        public List<THMapObject> GetObjects()
        {
            // Returns the internal list itself, so callers that change it change this group.
            return mObjectList;
        }
    }
    #endregion // THMapObjectGroup


    #region THTileMapData
    // ------------------------------------------------
    // ------------------------------------------------
    [XmlRoot("map")]
	public class THTileMapData
	{
        /// <summary>
        /// Root of the map XML; each tileset, layer and objectgroup element adds one entry to the
        /// matching list, in document order.
        /// </summary>
        [XmlAttribute("orientation")]
        public string mOrientation;

        [XmlAttribute("width")]
        public int mWidthTiles;
		
        [XmlAttribute("height")]
        public int mHeightTiles;

        [XmlAttribute("tilewidth")]
        public int mTileWidth;

        [XmlAttribute("tileheight")]
        public int mTileHeight;

        [XmlElement("tileset")]
        public List<THTileSetData> mTilesets;

        [XmlElement("layer")]
        public List<THTileMapLayerData> mLayers;

        [XmlElement("objectgroup")]
        public List<THMapObjectGroupData> mObjectGroups;
	}
    #endregion // THTileMapData
}
