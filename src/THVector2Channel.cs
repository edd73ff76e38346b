/*
 * Animation channel of Vector2 keys, read from XML through the THVector2Key element. Evaluate
 * interpolates component-wise between the two keys around the frame. It holds the end values
 * outside the key range and returns Vector2.Zero when there are no keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;


/**************************************/
/*	Vector2Channel base class */
/**************************************/
namespace WelveRex {
	public class THVector2Channel : THAnimationChannel {
		[XmlElement("THVector2Key")]
		public List<THVector2Key> mKeys;

		public Vector2 Evaluate(float frame) {
			return Evaluate(frame, mKeys);
		}

		public static Vector2 Evaluate(float frame, List<THVector2Key> keys) {
			if (keys.Count == 1) {
				return keys[0].mVal;
			} else if (keys.Count > 1) {
				int start = 0;
				int end = 1;
				while (start < keys.Count) {
					if (end >= keys.Count) {
						return keys[start].mVal;
					}
					if (frame >= keys[start].mT && frame <= keys[end].mT) {
						float delta = (frame - keys[start].mT) / (keys[end].mT - keys[start].mT);
						// For example, keys (t 0, (0, 0)) and (t 4, (8, 4)) at frame 1 give a
						// delta of 0.25 and a result of (2, 1). Keys must be in ascending time
						// order.
						return Vector2.Lerp(keys[start].mVal, keys[end].mVal, delta);
					} else if (frame < keys[0].mT) {
						return keys[0].mVal;
					}
					start++;
					end++;
				}
			}

			return Vector2.Zero;
		}
	}
}
