/*
 * Animation channel of float keys, read from XML through the TFloatKey element. Evaluate
 * interpolates linearly between the two keys around the frame. It holds the first value before the
 * first key and the last value after the last key, and returns 0 when there are no keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

/**************************************/
/*	FloatChannel base class */
/**************************************/
namespace WelveRex {
	public class THFloatChannel : THAnimationChannel {
		[XmlElement("TFloatKey")]
		public List<THFloatKey> mKeys;

		public float Evaluate(float frame) {
			return Evaluate(frame, mKeys);
		}

		public static float Evaluate(float frame, List<THFloatKey> keys) {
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
						// For example, keys (t 0, 2) and (t 10, 6) at frame 5 give a delta of 0.5
						// and a result of 4. Keys must be in ascending time order for the pairwise
						// scan to find the right span.
						float delta = (frame - keys[start].mT) / (keys[end].mT - keys[start].mT);
						return MathHelper.Lerp(keys[start].mVal, keys[end].mVal, delta);
					} else if (frame < keys[0].mT) {
						return keys[0].mVal;
					}
					start++;
					end++;
				}
			}

			return 0;
		}
	}
}
