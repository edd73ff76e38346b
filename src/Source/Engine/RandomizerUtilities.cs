using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace WelveRex.Source.Engine
{
    /// <summary>
    /// Collects the generator's log and writes it, and the finished item map, into the Saves
    /// folder beside the save files.
    /// </summary>
    public class RandomizerUtilities
    {
        private List<string> mLog = new List<string>();

        private static string GetSavesPath()
        {
            string path = Path.Combine(StorageDevice.RootPath, "Saves");
            Directory.CreateDirectory(path);
            return path;
        }

        public void LogEntry(string text)
        {
            mLog.Add(text);
        }

        public void SaveLog()
        {
            File.WriteAllLines(Path.Combine(GetSavesPath(), "RandomizerLog.txt"), mLog);
        }

        /// <summary>
        /// The map is keyed by vanilla item name, with the placed item name as value.
        /// </summary>
        public void SaveXML(SerializableDictionary<string, string> items)
        {
            using (Stream stream = File.Create(Path.Combine(GetSavesPath(), "RandomizerItems.xml")))
            {
                new XmlSerializer(typeof(SerializableDictionary<string, string>)).Serialize(stream, items);
            }
        }
    }
}
