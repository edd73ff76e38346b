/*
 * Turns XML into objects and objects into XML files. Deserialize reads either an entry from a zip
 * file embedded in the game assembly or a file on disk, and by default caches each result under
 * its path string. Serialize writes an object to a file on disk and does not touch that cache.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using WelveRex.Source.Engine;

namespace WelveRex
{
	public class THXMLDataLoader
	{
		private static Dictionary<string, object> mXMLCache = new Dictionary<string, object>();

		public THXMLDataLoader()
		{
		}

		public static object Deserialize(string xmlFile, Type objectDataType)
		{
			// Defaults read from the embedded zip and use the cache.
			return Deserialize(xmlFile, objectDataType, true, true);
		}

		public static object Deserialize(string xmlFile, Type objectDataType, bool useRelativePath, bool useCache)
		{
			// The cache is keyed by path alone, so a hit returns the same object instance as the
			// first load, whatever type this call asks for.
			if (useCache && mXMLCache.ContainsKey(xmlFile))
			{
				return mXMLCache[xmlFile];
			}

			THDebug.PrintVerbose(THLogPriority.DEBUG, "Deserializing XML " + xmlFile);
			XmlSerializer xmlSerializer = new XmlSerializer(objectDataType);
			TextReader textReader;
			MemoryStream stream = null;

			if (useRelativePath)
			{
				THGame.mGame.GetType().Assembly.GetManifestResourceNames();
				Stream resourceStream = THGame.mGame.GetType().Assembly.GetManifestResourceStream("WelveRex.EmbeddedContent.Content.zip");
				if (resourceStream != null)
				{
					THDebug.Print("Successfully retrieved zip file from resource stream.");
					using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(resourceStream))
					{
						string entryFileName = xmlFile;
						// Zip entries are stored without the leading folder. Example:
						// "Content/Data/Rooms.xml" is looked up as "Data/Rooms.xml".
						if(xmlFile.StartsWith("Content/")) entryFileName = xmlFile.Substring("Content/".Length);
						THDebug.Print("calling zipFile.EntryFileNames.Contains()");
						if (zipFile[entryFileName] != null)
						{
							stream = new MemoryStream();
							
							Ionic.Zip.ZipEntry zipEntry = zipFile[entryFileName];
							THDebug.Print("calling zipEntry.Extract()");
							zipEntry.Extract(stream);
							
							stream.Seek(0, SeekOrigin.Begin);							
						}
					}
				}
				// If the embedded zip or the entry is absent, stream is still null and the
				// StreamReader constructor throws ArgumentNullException.
				textReader = new StreamReader(stream);
			}
			else
			{
				textReader = new StreamReader(xmlFile);
			}

			object result = xmlSerializer.Deserialize(textReader);
			// The result is cached before the readers close, and only when caching was asked for.
			if (useCache)
			{
				mXMLCache[xmlFile] = result;
			}

			textReader.Close();
			if(stream != null) stream.Close();

			return result;
		}

		public static void Serialize(string xmlFile, object aObjectData)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(aObjectData.GetType());
			// StreamWriter replaces any existing file. The cache keeps its older object for the
			// same path.
			TextWriter textWriter = new StreamWriter(xmlFile);
			xmlSerializer.Serialize(textWriter, aObjectData);
			textWriter.Close();
		}
	}
}
