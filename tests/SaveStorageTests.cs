using System;
using System.IO;
using System.Xml.Serialization;
using WelveRex;
using Xunit;

namespace WelveRex.Tests
{
    public class SaveStorageTests
    {
        [Fact]
        public void SaveGameThenLoadGameReadsTheSaveBack()
        {
            string home = Path.Combine(Path.GetTempPath(), "welverex-save-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            THSaveManager manager = new THSaveManager();
            Assert.True(manager.ChooseStorage());

            // A save as the game holds one: read from XML like DefaultSaveData.XML.
            THSaveData save = (THSaveData)new XmlSerializer(typeof(THSaveData)).Deserialize(new StringReader(
                "<THSaveData><mSaveArea>Area2</mSaveArea><mSaveRoom>Room3</mSaveRoom><mNumDeaths>7</mNumDeaths></THSaveData>"));
            manager.SaveGame(save, 1);

            Assert.True(File.Exists(Path.Combine(home, "WelveRex", "Saves", "Save1.sav")));
            THSaveData loaded = manager.LoadGame(1);
            Assert.Equal("Area2", loaded.mSaveArea);
            Assert.Equal("Room3", loaded.mSaveRoom);
            Assert.Equal(7, loaded.mNumDeaths);
            Assert.Null(manager.LoadGame(2));
        }
    }
}
