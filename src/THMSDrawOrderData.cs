/*
 * Lists the draw order of render layers, where each entry's mAnimationIndex must match a
 * registered render layer or the dictionary lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace WelveRex
{   
    public class THMSDrawOrderLayerData
    {
        [XmlAttributeAttribute("mAnimationIndex")]
        public Int32 mAnimationIndex = -1;
    }

    public class THMSDrawOrderData
    {
        [XmlElementAttribute("Layer")]
        public List<THMSDrawOrderLayerData> mLayers;
    }
}
