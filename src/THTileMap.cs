/*
 * Models a tile map read from XML and provides small operations that change one tile at a time.
 * The XmlSerializer-attributed classes mirror the map document's tilesets, layers and object
 * groups. THMapObjectGroup turns the deserialized object data into THMapObject instances, looking
 * up tile-based objects in a THTileSet to get their properties and flip flags. Each functor struct
 * exposes Apply(tiles, index), which changes one element of a tile array in place, and
 * THWalkOnWaterFunctor's Remove restores tiles from the map's master tiles.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using WelveRex;

namespace WelveRex
{
    /// <summary>
    /// Resets every impassable or damageable tile to a default tile; passable, non-damageable tiles
    /// are left unchanged.
    /// </summary>
    struct THClearSolidTilesFunctor
    {
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            if (tiles[index].GetPassable() == false || tiles[index].GetDamageable())
            {
                // The replacement tile starts from defaults, so the bounds are saved first and
                // written back; every other field of the old tile is dropped.
                RectangleF bounds = tiles[index].mBounds;
                tiles[index] = new THTileMapTile();
                tiles[index].mBounds = bounds;
            }
        }
    }

    struct THSetFlagsFunctor
    {
        private THTileFlags mFlags;

        public THSetFlagsFunctor(THTileFlags flags)
        {
            this.mFlags = flags;
        }

        /// <summary>
        /// The OR only adds bits, so flags the tile already has stay set.
        /// </summary>
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            tiles[index].mFlags |= this.mFlags;
        }
    }

    struct THUnSetFlagsFunctor
    {
        private THTileFlags mFlags;

        public THUnSetFlagsFunctor(THTileFlags flags)
        {
            this.mFlags = flags;
        }

        /// <summary>
        /// AND with the complement clears exactly the stored bits; for example, stored flags A|B
        /// applied to a tile with A|C leave only C.
        /// </summary>
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            tiles[index].mFlags &= ~this.mFlags;
        }
    }

    struct THSetCollisionShapeFunctor
    {
        private THTileCollisionShape mShape;

        public THSetCollisionShapeFunctor(THTileCollisionShape shape)
        {
            this.mShape = shape;
        }

        /// <summary>
        /// The shape is OR-ed into the existing one, combining shapes as bit flags rather than
        /// replacing them.
        /// </summary>
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            tiles[index].mCollisionShape |= this.mShape;
        }
    }

    struct THSetPropertiesFunctor
    {
        private THTileProperties mProperties;

        public THSetPropertiesFunctor(THTileProperties properties)
        {
            this.mProperties = properties;
        }

        /// <summary>
        /// Builds a new property set from the tile's current properties, adds the stored ones, and
        /// writes the merged set back. The merged set's flags are then OR-ed into the tile flags,
        /// so this can add flags but never clears them.
        /// </summary>
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            THTileProperties newProps = new THTileProperties(tiles[index].GetProperties());
            newProps.AddProperties(this.mProperties);

            tiles[index].SetProperties(newProps);
            tiles[index].mFlags |= newProps.GetFlags();
        }
    }

    struct THWalkOnWaterFunctor
    {
        private THTileMap mTileMap;

        public THWalkOnWaterFunctor(THTileMap tileMap)
        {
            this.mTileMap = tileMap;
        }

        /// <summary>
        /// Makes passable, non-glitchable field tiles impassable, but skips any tile whose bounds
        /// overlap the trace's world collision bounds or, when the drone is the active hero, the
        /// drone's.
        /// </summary>
        internal void Apply(THTileMapTile[] tiles, int index)
        {
            if (tiles[index].GetPassable() && tiles[index].GetIsField() && tiles[index].GetGlitchable() == false)
            {
                RectangleF bounds = tiles[index].mBounds;
                bool isBlocked = false;

                isBlocked |= bounds.Intersects(THGame.GetGameplay().GetTrace().GetWorldCollisionBounds().CreateBoundingRect());

                // The drone is tested only if the trace did not already block the tile and the
                // drone is the active hero.
                if (isBlocked == false && THGame.GetGameplay().GetDrone().GetIsActiveHero())
                {
                    isBlocked |= bounds.Intersects(THGame.GetGameplay().GetDrone().GetWorldCollisionBounds().CreateBoundingRect());
                }

                if (isBlocked == false)
                {
                    tiles[index].SetPassable(false);
                }
            }
        }

        /// <summary>
        /// Undoes Apply: an impassable, non-glitchable field tile is replaced wholesale by the
        /// master tile at the same index. This relies on the master array having the same layout as
        /// tiles.
        /// </summary>
        internal void Remove(THTileMapTile[] tiles, int index)
        {
            if (tiles[index].GetPassable() == false && tiles[index].GetIsField() && tiles[index].GetGlitchable() == false)
            {
                THTileMapTile[] masterTiles = mTileMap.GetMasterTiles();
                tiles[index] = masterTiles[index];
            }
        }
    }

    class THTileConstants
    {
        public const int TILE_SIZE = 16;
    }

    /// <summary>
    /// Root of the deserialized map document; each List field collects all repeated child elements
    /// of that name.
    /// </summary>
    [XmlRoot("map")]
    public class THTileMapData
    {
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

    public class THTileSetImage
    {
        [XmlAttribute("source")]
        public string mFileName;
        [XmlAttribute("width")]
        public int mWidthPixels;
        [XmlAttribute("height")]
        public int mHeightPixels;
    }

    public class THMapObjectPropertyData
    {
        [XmlAttribute("name")]
        public string mName;
        [XmlAttribute("value")]
        public string mValue;
    }

    public class THMapObjectPropertyList
    {
        [XmlElement("property")]
        public List<THMapObjectPropertyData> mPropertyList;
    }

    public class THTilePolyLine
    {
        [XmlAttribute("points")]
        public string mPoints;
    }

    public class THTileEllipse
    {
    }

    public class THTileCollisionObject
    {
        [XmlAttribute("x")]
        public float mXPixels;
        [XmlAttribute("y")]
        public float mYPixels;
        [XmlElement("polyline")]
        public THTilePolyLine mPolyLine;
        [XmlElement("ellipse")]
        public THTileEllipse mEllipse;
    }

    public class THTileCollisionGroup
    {
        [XmlElement("object")]
        public List<THTileCollisionObject> mCollisionObjects;
    }

    public class THTileSetTileData
    {
        [XmlAttribute("id")]
        public int mID;
        [XmlElement("properties")]
        public THMapObjectPropertyList mProperties;
        [XmlElement("objectgroup")]
        public THTileCollisionGroup mCollisionGroup;
    }

    /// <summary>
    /// mFirstGID is the first global tile id assigned to this tileset.
    /// </summary>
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
        [XmlElement("tile")]
        public List<THTileSetTileData> Tiles;
    }

    public class THTileMapLayerData
    {
        [XmlAttribute("name")]
        public string mName;
        [XmlAttribute("width")]
        public int mWidthTiles;
        [XmlAttribute("height")]
        public int mHeightTiles;
        /// <summary>
        /// The layer's tile data is kept as the raw text of the data element.
        /// </summary>
        [XmlElement("data")]
        public string mData;
    }

    public class THMapObjectData
    {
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
        /// <summary>
        /// The all-ones default marks an object with no gid attribute; THMapObjectGroup compares
        /// against it to decide whether the object comes from a tile.
        /// </summary>
        [XmlAttribute("gid")]
        public uint mGID = 0xffffffff;
        [XmlElement("properties")]
        public THMapObjectPropertyList mProperties;

        /// <summary>
        /// MemberwiseClone copies field values only, so the clone shares the mProperties list
        /// object with the original.
        /// </summary>
        public THMapObjectData ShallowClone()
        {
            return (THMapObjectData)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// A runtime map object built from its XML data and, for tile objects, the tile's properties,
    /// flip flags and a name/value property table.
    /// </summary>
    class THMapObject
    {
        public THMapObjectType mType = THMapObjectType.Generic;
        public string mName = "";
        public THMapObjectData mObjectData;
        private Dictionary<string, string> mProperties;
        public THTileProperties mTileProperties;
        public bool mFlipH;
        public bool mFlipV;

        public THMapObject()
        {
            mObjectData = new THMapObjectData();
            mProperties = new Dictionary<string, string>();
            mTileProperties = null;
        }

        /// <summary>
        /// The object data is cloned as well, so changing the clone's position or size leaves the
        /// original alone. The mProperties dictionary and mTileProperties are still shared, so
        /// SetProperty on a clone also changes the original.
        /// </summary>
        public THMapObject ShallowClone()
        {
            THMapObject newObject = (THMapObject)this.MemberwiseClone();
            newObject.mObjectData = mObjectData.ShallowClone();

            return newObject;
        }

        public THMapObject(THMapObjectData objectData, THTileProperties tileProperties,
            bool flipH, bool flipV)
        {
            mObjectData = objectData;
            mProperties = new Dictionary<string, string>();
            mTileProperties = tileProperties;
            mFlipH = flipH;
            mFlipV = flipV;

            if (objectData.mProperties != null)
            {
                // When two properties share a name, the later one overwrites the earlier.
                foreach (THMapObjectPropertyData propertyData in objectData.mProperties.mPropertyList)
                {
                    mProperties[propertyData.mName] = propertyData.mValue;
                }
            }

            // Type precedence: the object's own type attribute, then the tile's "Type" property,
            // otherwise Generic. Parsing ignores case, and Enum.Parse throws for a name that is
            // not in THMapObjectType.
            if (!String.IsNullOrEmpty(objectData.mType))
            {
                mType = (THMapObjectType)Enum.Parse(typeof(THMapObjectType), objectData.mType, true);
            }
            else if ((tileProperties != null) && !String.IsNullOrEmpty(tileProperties.GetProperty("Type")))
            {
                mType = (THMapObjectType)Enum.Parse(typeof(THMapObjectType), tileProperties.GetProperty("Type"), true);
            }

            // The tile's "Name" is used only when the object has no name and tile properties
            // exist. Otherwise the object's own name is used, which may be null or empty.
            if (String.IsNullOrEmpty(objectData.mName) && (tileProperties != null))
            {
                mName = tileProperties.GetProperty("Name");
            }
            else
            {
                mName = objectData.mName;
            }
        }

        /// <summary>
        /// Returns null for a missing key rather than throwing.
        /// </summary>
        public string GetProperty(string key)
        {
            if (mProperties.ContainsKey(key))
            {
                return mProperties[key];
            }

            return null;
        }

        /// <summary>
        /// Adds or overwrites the key and returns the assigned value.
        /// </summary>
        public string SetProperty(string key, string value)
        {
            return mProperties[key] = value;
        }

        public Rectangle ConstructBounds()
        {
            // The float rectangle is converted to integer bounds by RectangleF's explicit cast.
            RectangleF retBounds = new RectangleF(mObjectData.mXPixels, mObjectData.mYPixels,
                mObjectData.mWidthPixels, mObjectData.mHeightPixels);

            return (Rectangle)retBounds;
        }
    }

    class THMapObjectGroup
    {
        private List<THMapObject> mObjectList;

        public THMapObjectGroup(List<THMapObject> objects)
        {
            mObjectList = objects;
        }

        /// <summary>
        /// Builds one THMapObject per object element. Objects with a gid take tile properties from
        /// tileSet and flip flags from the gid; objects without one get no tile properties and no
        /// flips.
        /// </summary>
        public THMapObjectGroup(THMapObjectGroupData groupData, THTileSet tileSet)
        {
            mObjectList = new List<THMapObject>();
            foreach (THMapObjectData oData in groupData.mObjects)
            {
                THMapObject object1;
                if (oData.mGID != 0xffffffff)
                {
                    // Masking with 0x3fffffff removes the two high flip bits to leave the tile id.
                    // For example, gid 0x80000005 gives tile 5 with flipH true and flipV false.
                    uint gidNoFlags = oData.mGID & 0x3fffffff;
                    bool flipH = false;
                    bool flipV = false;

                    flipH = (oData.mGID & 0x80000000) != 0;
                    flipV = (oData.mGID & 0x40000000) != 0;

                    THTileSetTile tile = tileSet.GetTile((int)gidNoFlags);
                    THTileProperties tileProps = null;
                    // An id with no tile in the tileset still produces an object, just with null
                    // tile properties.
                    if (tile != null)
                    {
                        tileProps = tile.GetProperties();
                    }

                    object1 = new THMapObject(oData, tileProps, flipH, flipV);
                }
                else
                {
                    object1 = new THMapObject(oData, null, false, false);
                }

                mObjectList.Add(object1);
            }
        }

        /// <summary>
        /// Linear search that returns the first object with an equal name, or null if none matches.
        /// </summary>
        public THMapObject GetObject(string name)
        {
            foreach (THMapObject object1 in mObjectList)
            {
                if (object1.mName == name)
                {
                    return object1;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the group's own list, not a copy, so callers that modify it modify the group.
        /// </summary>
        public List<THMapObject> GetObjects()
        {
            return mObjectList;
        }
    }

    /// <summary>
    /// Deserialized form of an objectgroup element; mObjects collects every object child element.
    /// </summary>
    public class THMapObjectGroupData
    {
        [XmlAttribute("name")]
        public string mName;
        [XmlAttribute("width")]
        public int mWidthTiles;
        [XmlAttribute("height")]
        public int mHeightTiles;
        [XmlElement("object")]
        public List<THMapObjectData> mObjects;
    }
}
