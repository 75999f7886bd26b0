/*
 * Checks that the Bigbox and Launchbox settings singletons expose the values stored in the host's
 * settings files, and that rewriting a file updates a settings object that was obtained before the
 * rewrite.
 */
using Caldafen.Bigbox.Utils.Db;
using Xunit;

namespace Caldafen.Bigbox.Themer.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so HostWorld.Reset runs before
        /// every test.
        /// </summary>
        public SettingsTests()
        {
            HostWorld.Reset();
        }

        [Fact]
        public void SettingsAreReadFromTheFilesBesideTheHost()
        {
            Assert.False(BigboxSettings.Instance.General.ShowBrokenGames);
            Assert.Equal(0.45, BigboxSettings.Instance.Sound.VolumeMusic);
            Assert.Equal(new[] { LaunchboxImageType.BoxFront, LaunchboxImageType.NONE }, LaunchboxSettings.Instance.Image.Priorities4BoxFront);
            // The threshold is unsigned, so the expected value needs the u suffix to match its
            // type.
            Assert.Equal(5u, LaunchboxSettings.Instance.Games.CommunityStarRatingThreshold);
        }

        [Fact]
        public void RewritingSettingsRaisesSettingsChangedWithTheNewValues()
        {
            var settings = LaunchboxSettings.Instance;
            // Confirms that the key is absent beforehand, so the later assertion can only pass
            // through the rewrite.
            Assert.Null(settings.Image.Priorities4Box3D);

            // The writer still holds the file when the watcher reads it, so the retry reads it.
            Assert.True(HostWorld.Rewrite(settings, "Settings.xml", HostWorld.SettingsXml.Replace("</Settings>", "<Box3dImageTypePriorities>Box - 3D</Box3dImageTypePriorities></Settings>"), heldMs: 1500));
            // The instance from before the rewrite is reused, so this proves the existing object
            // took the new value.
            Assert.Equal(new[] { LaunchboxImageType.Box3D }, settings.Image.Priorities4Box3D);
        }
    }
}
