/*
 * Loads localised text: entries are deserialised into mEntries, Initialize indexes them by
 * upper-cased key, and lookups upper-case the requested key, so keys match without regard to case.
 * Add merges another table's index into this one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using WelveRex.Source.Engine;

namespace WelveRex
{
	public class THTextEntry
	{
		[XmlAttribute("mKey")]
		public string mKey;
		
		[XmlText]
		public string mText;

		public THTextEntry()
		{
		}
	}

	public class THText
	{
		[XmlElement("THTextEntry")]
		public List<THTextEntry> mEntries;

		public string mLanguage = "English";

		private Dictionary<string, THTextEntry> mTextDictionary;

		public THText()
		{
			mEntries = new List<THTextEntry>();
			mTextDictionary = new Dictionary<string, THTextEntry>();
		}

		internal void Initialize()
		{
			foreach (THTextEntry textEntry in mEntries)
			{
				// The key is rewritten in place. A later entry with the same key, in any letter
				// case, replaces an earlier one. An entry with a null key throws here.
				textEntry.mKey = textEntry.mKey.ToUpperInvariant();
				mTextDictionary[textEntry.mKey] = textEntry;
			}
		}

		internal void Add(THText other)
		{
			// Copies only the other table's index, so the other table must already be initialized.
			// Its entries override existing keys.
			foreach (KeyValuePair<string, THTextEntry> keyValuePair in other.mTextDictionary)
			{
				mTextDictionary[keyValuePair.Key] = keyValuePair.Value;
			}
		}

		public bool ContainsKey(string key)
		{
			key = key.ToUpperInvariant();
			return mTextDictionary.ContainsKey(key);
		}

		public string GetText(string key)
		{
			string keyToUpper = key.ToUpperInvariant();
			if (mTextDictionary.ContainsKey(keyToUpper))
			{
				return mTextDictionary[keyToUpper].mText;
			}
			// Unknown keys give empty text rather than throwing.
			return "";
		}
	}
}
