/*
 * XML-mapped sprite explosion and shatter data, read from repeated THSpriteExplosion and
 * THSpriteShatter elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelveRex {
	public class THExplosionSettings {
		[XmlElement("THSpriteExplosion")]
		public List<THSpriteExplosionData> mSpriteExplosions;
		[XmlElement("THSpriteShatter")]
		public List<THSpriteShatterData> mDeathShatters;
	}
}
