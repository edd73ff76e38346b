/*
 * Loads objects from XML with XmlSerializer, either from an entry in a zip embedded in the
 * assembly or from a plain file path, and writes objects back to plain files. Loaded results are
 * cached in a static dictionary keyed by the path string, so later calls for the same path return
 * the same instance.
 */
using System;

using System.Xml.Serialization;
using Ionic.Zip;
using System.Collections.Generic;
using System.IO;


namespace WelveRex
{
	/// <summary>
	/// this class does loading and saving of data that's been defined in XML.
	/// </summary>
	public class THXMLDataLoader
	{
        /// <summary>
        /// Keyed by path only, not by type: a second request for the same path with a different
        /// type still returns the cached object.
        /// </summary>
        private static Dictionary<string,object> mXMLCache = new Dictionary<string, object>();

        public static object Deserialize(string xmlFile, Type objectDataType)
        {
            // Defaults to reading from the embedded content zip and using the cache.
            return Deserialize(xmlFile, objectDataType, true, true);
        }
		public static object Deserialize(string xmlFile, Type objectDataType, bool useRelativePath, bool useCache)
		{
            if (useCache && mXMLCache.ContainsKey(xmlFile))
            {
                return mXMLCache[xmlFile];
            }

            THDebug.PrintVerbose(THLogPriority.DEBUG, "Deserializing XML " + xmlFile);

            XmlSerializer x = new XmlSerializer(objectDataType);

            TextReader reader;
            Stream stream = null;

            if (useRelativePath)
            {
                String[] names = THGame.mGame.GetType().Assembly.GetManifestResourceNames();
                Stream zipStream = THGame.mGame.GetType().Assembly.GetManifestResourceStream("WelveRex.EmbeddedContent.Content.zip");
                if (zipStream != null)
                {
                    THDebug.Print("Successfully retrieved zip file from resource stream.");
                    using (ZipFile zipFile = ZipFile.Read(zipStream))
                    {
                        string xmlSubFile = xmlFile;
                        // Zip entries are stored without the leading "Content/" folder, so
                        // "Content/Foo.xml" is looked up as "Foo.xml".
                        if (xmlFile.StartsWith("Content/"))
                        {
                            xmlSubFile = xmlFile.Substring("Content/".Length);
                        }

                        THDebug.Print("calling zipFile.EntryFileNames.Contains()");
                        if (zipFile[xmlSubFile] != null)
                        {
                            stream = new MemoryStream();
                            ZipEntry zipEntry = zipFile[xmlSubFile];
                            THDebug.Print("calling zipEntry.Extract()");
                            zipEntry.Extract(stream);

                            // Rewinds the stream after extraction so the reader starts at the
                            // first byte.
                            stream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                }

                reader = new StreamReader(stream);
            }
            else
            {
                reader = new StreamReader(xmlFile);
            }

            object xmlData = x.Deserialize(reader);

            if (useCache)
            {
                // Cached before the reader is closed; a fresh object is stored only when caching
                // is enabled.
                mXMLCache[xmlFile] = xmlData;
            }

			reader.Close();
            if (stream != null)
            {
                stream.Close();
            }

			return xmlData;
		}

		public static void Serialize(string xmlFile, object aObjectData)
		{
            // Serializes with the object's runtime type and writes to a plain file path, replacing
            // its contents; it never writes into the embedded zip.
            XmlSerializer x = new XmlSerializer(aObjectData.GetType());
			TextWriter writer = new StreamWriter(xmlFile);
			
			//store the XML data
			x.Serialize(writer, aObjectData);
			writer.Close();
		}
	}
}
