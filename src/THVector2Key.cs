/*
 * Pairs a float key mT with a Vector2; XmlSerializer writes mT as an attribute and mVal as a child
 * element.
 */
using Microsoft.Xna.Framework;
using THLib;
using System.Xml.Serialization;

namespace WelveRex
{
	public struct THVector2Key
	{
		[XmlAttribute("mT")]
		public float mT;
		public Vector2 mVal;
	}
}
