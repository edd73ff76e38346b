/*
 * Describes the Multi Sprite layer tree as read by XmlSerializer. Layers nest through the
 * recursive Layer element, and the sprite builds its runtime hierarchy from the first top-level
 * layer only.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
#endregion

namespace WelveRex
{
    /// <summary>
    /// Hierarchy Layer from the Multi Sprite Editor
    /// </summary>
    public class THMSHierarchyLayerData
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create each nested layer.
        /// </summary>
        public THMSHierarchyLayerData() {}

        [XmlElementAttribute("Layer")]
        public List<THMSHierarchyLayerData> mLayers;

        [XmlAttributeAttribute("mGroupName")]
        public String mGroupName;

        [XmlAttributeAttribute("mFileName")]
        public String mFileName;

        [XmlAttributeAttribute("mProxyName")]
        public String mProxyName;

        [XmlAttributeAttribute("mObjName")]
        public String mObjName;

        /// <summary>
        /// Each index keeps -1 when its attribute is absent from the XML, because the serializer
        /// only overwrites the fields it finds.
        /// </summary>
        [XmlAttributeAttribute("mAnimationIndex")]
        public Int32 mAnimationIndex = -1;

        [XmlAttributeAttribute("mCollisionIndex")]
        public Int32 mCollisionIndex = -1;

        [XmlAttributeAttribute("mMuzzleIndex")]
        public Int32 mMuzzleIndex = -1;
    }

    /// <summary>
    /// Hierarchy data from the Multi Sprite Editor, sets up the hierarchical structure of sprites.
    /// </summary>
    public class THMSHierarchyData
    {
        public THMSHierarchyData() {}

        [XmlAttributeAttribute("mName")]
        public String mName;

        [XmlElementAttribute("Layer")]
        public List<THMSHierarchyLayerData> mLayers;
    }
}
