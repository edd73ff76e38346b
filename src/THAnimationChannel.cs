/*
 * Empty base class that the bool, float and Vector2 key channels derive from.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

/**************************************/
/*	AnimationChannel base class */
/**************************************/
namespace WelveRex {
	public class THAnimationChannel {}
}
