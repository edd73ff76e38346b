/*
 * Holds credits data read by XmlSerializer: each section has a title, a list of entry strings and
 * two colors given as hex strings. THCreditsXML.Initialize passes over every section and turns
 * those strings into colors, so it must run after deserializing and before GetHeadingColor or
 * GetEntryColor is used.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WelveRex
{
	public class THCreditSection
	{
		[XmlAttribute("mHeadingColor")]
		public string mHeadingColorString;

		[XmlAttribute("mEntryColor")]
		public string mEntryColorString;

		[XmlAttribute("mTitle")]
		public string mTitle;

		[XmlElement("THCreditsEntry")]
		public List<string> mCreditsEntries;

		Color mHeadingColor;

		Color mEntryColor;

		public Color GetHeadingColor()
		{
			return mHeadingColor;
		}

		public Color GetEntryColor()
		{
			return mEntryColor;
		}

		internal void Initialize()
		{
			// Parses the string as base 16; for "FF8DA0" rgb is 0xFF8DA0, which the shifts and
			// masks split into red 255, green 141, blue 160.
			uint rgb = Convert.ToUInt32(mHeadingColorString, 16);
			mHeadingColor = new Color((int)(rgb >> 16 & 255u), (int)(rgb >> 8 & 255u), (int)(rgb & 255u));
			rgb = Convert.ToUInt32(mEntryColorString, 16);
			mEntryColor = new Color((int)(rgb >> 16 & 255u), (int)(rgb >> 8 & 255u), (int)(rgb & 255u));
		}
	}

	public class THCreditsXML
	{
		public string mLanguage = "English";

		[XmlElement("THCreditSection")]
		public List<THCreditSection> mSections;

		internal void Initialize()
		{
			if (mSections != null)
			{
				foreach (var current in mSections)
				{
					current.Initialize();
				}
			}
		}
	}
}
