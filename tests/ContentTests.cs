using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using WelveRex;
using Xunit;

namespace WelveRex.Tests
{
    public class ContentTests
    {
        [Fact]
        public void DataFilesAreReadFromTheEmbeddedZip()
        {
            GameHarness.Game.GetType();
            THGameConstants constants = (THGameConstants)THXMLDataLoader.Deserialize("Content/XML/GameConstants.XML", typeof(THGameConstants), true, false);
            constants.Initialize();
            Assert.NotNull(constants.GetAreaInfo("Area1"));
        }

        [Fact]
        public void EachKindOfPlaceholderLoadsThroughTheGamesContentManager()
        {
            var content = GameHarness.Game.mContent;
            Texture2D font = content.Load<Texture2D>("Art/Textures/UI/Fonts/Font6x6");
            Assert.Equal(96, font.Width);
            Assert.True(content.Load<SpriteFont>("Art/Textures/UI/Fonts/Moire16XNA").MeasureString("W").X > 0);
            Assert.True(content.Load<SoundEffect>("Audio/SoundEffects/GenericSelect").Duration.TotalSeconds > 0);
            Assert.NotNull(content.Load<Song>("Audio/Music/WelveRex2"));
            Effect creature = content.Load<Effect>("Shaders/THCreatureShader");
            foreach (string technique in new[] { "DefaultTechnique", "DamageTechnique", "GlitchTechnique", "GlitchDamageTechnique", "ScaleTechnique" })
                Assert.NotNull(creature.Techniques[technique]);
            Assert.NotNull(creature.Parameters["Static_Heat_Glitch_W"]);
            Assert.NotNull(creature.Parameters["PulseColor"]);
        }
    }
}
