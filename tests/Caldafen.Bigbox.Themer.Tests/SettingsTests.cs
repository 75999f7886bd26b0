using Caldafen.Bigbox.Utils.Db;
using Xunit;

namespace Caldafen.Bigbox.Themer.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            HostWorld.Reset();
        }

        [Fact]
        public void SettingsAreReadFromTheFilesBesideTheHost()
        {
            Assert.False(BigboxSettings.Instance.General.ShowHiddenGames);
            Assert.Equal(0.45, BigboxSettings.Instance.Sound.VolumeMusic);
            Assert.Equal(new[] { LaunchboxImageType.BoxFront, LaunchboxImageType.NONE }, LaunchboxSettings.Instance.Image.Priorities4BoxFront);
            Assert.Equal(5u, LaunchboxSettings.Instance.Games.CommunityStarRatingThreshold);
        }

        [Fact]
        public void RewritingSettingsRaisesSettingsChangedWithTheNewValues()
        {
            var settings = LaunchboxSettings.Instance;
            try
            {
                Assert.True(HostWorld.Rewrite(settings, "Settings.xml", HostWorld.SettingsXml.Replace("Box - Front, Foo", "Screenshot - Gameplay")));
                Assert.Equal(new[] { LaunchboxImageType.ScreenshotGameplay }, settings.Image.Priorities4BoxFront);
            }
            finally
            {
                HostWorld.Rewrite(settings, "Settings.xml", HostWorld.SettingsXml);
            }
        }
    }
}
