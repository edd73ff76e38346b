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
            THSaveManager manager = GameHarness.Game.GetSaveManager();
            Assert.True(manager.ChooseStorage());

            // A save as the game holds one: read from XML like DefaultSaveData.XML.
            THSaveData save = (THSaveData)new XmlSerializer(typeof(THSaveData)).Deserialize(new StringReader(
                "<THSaveData><mSaveArea>Area2</mSaveArea><mSaveRoom>Room3</mSaveRoom><mNumDeaths>7</mNumDeaths></THSaveData>"));
            manager.SaveGame(save, 2);

            Assert.True(File.Exists(Path.Combine(GameHarness.SaveHome, "WelveRex", "Saves", "Save2.sav")));
            THSaveData loaded = manager.LoadGame(2);
            Assert.Equal("Area2", loaded.mSaveArea);
            Assert.Equal("Room3", loaded.mSaveRoom);
            Assert.Equal(7, loaded.mNumDeaths);
            manager.DeleteGame(2);
            Assert.Null(manager.LoadGame(2));
        }
    }
}
