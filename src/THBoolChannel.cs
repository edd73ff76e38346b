/*
 * Step channel of boolean keys. Evaluate returns the value of the key that opens the span
 * containing the frame. Before the first key it gives the first value, past the last key it gives
 * the last value, and with no keys it gives false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

/**************************************/
/*	BoolChannel base class */
/**************************************/
namespace WelveRex
{
	public class THBoolChannel : THAnimationChannel
	{
		[XmlElement("THBoolKey")]
		public List<THBoolKey> mKeys;

		public bool Evaluate(float frame)
		{
			return Evaluate(frame, mKeys);
		}

		public static bool Evaluate(float frame, List<THBoolKey> keys)
		{
			if (keys.Count == 1)
			{
				return keys[0].mVal;
			}
			else if (keys.Count > 1)
			{
				int start = 0;
				int end = 1;
				while (start < keys.Count)
				{
					if (end >= keys.Count)
					{
						return keys[start].mVal;
					}
					// A frame equal to a later key's time still takes the earlier value: keys (0,
					// true) and (10, false) give true at frame 10 and false just past it.
					if (frame >= keys[start].mT && frame <= keys[end].mT)
					{
						return keys[start].mVal;
					}
					else if (frame < keys[0].mT)
					{
						return keys[0].mVal;
					}
					start++;
					end++;
				}
			}

			return false;
		}
	}
}
