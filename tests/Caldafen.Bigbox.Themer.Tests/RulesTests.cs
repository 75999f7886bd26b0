using System;
using System.IO;
using System.Xml.Linq;
using Caldafen.Bigbox.Utils;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;
using Caldafen.Bigbox.Utils.Media;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Standin;
using Xunit;

namespace Caldafen.Bigbox.Themer.Tests
{
    /// <summary>
    /// The rules under the elements: MediaTrack's video volume, the theme cache folder, the cache
    /// clearing on a settings change, and the XML reading the settings rest on.
    /// </summary>
    public class RulesTests
    {
        public RulesTests()
        {
            HostWorld.Reset();
        }

        /// <summary>
        /// The one test that rewrites BigBoxSettings.xml (see HostWorld.Rewrite), so the volume
        /// rules under the first settings run before background music and hidden games go on.
        /// </summary>
        [Fact]
        public void VideoVolumeAndStatisticsFollowBigBoxSettings()
        {
            var shusher = BigboxShusher.Instance;
            var delta = PluginHelper.DataManager.GetPlatformByName("Delta Console");
            string music = Path.GetTempFileName();
            int changes = 0;
            EventHandler counter = (o, e) => changes++;
            try
            {
                // 0.8 video and 0.5 master volume inside BigBox, a fixed 0.5 outside it.
                Assert.Equal(0.4, shusher.Volume4Video, 6);
                HostWorld.State.IsBigBox = false;
                Assert.Equal(0.5, shusher.Volume4Video);
                HostWorld.State.IsBigBox = true;

                // Soundtrack priority and list autoplay are on: a game with music mutes the video.
                shusher.HollaSelection(new Game { MusicPath = music });
                Assert.Equal(0, shusher.Volume4Video);
                shusher.HollaSelection(new Game { MusicPath = music + ".missing" });
                Assert.Equal(0.4, shusher.Volume4Video, 6);

                Assert.Equal(1, LaunchboxData.Instance.GetGameListInfo(delta).GamesAvailable);
                shusher.StateChanged += counter;
                Assert.True(HostWorld.Rewrite(BigboxSettings.Instance, "BigBoxSettings.xml", HostWorld.BigBoxSettingsXml
                    .Replace("<EnableBackgroundMusic>false", "<EnableBackgroundMusic>true")
                    .Replace("<ShowHiddenGames>false", "<ShowHiddenGames>true")));

                // Music\Background beside the host holds a file.
                Assert.Equal(0, shusher.Volume4Video);
                Assert.Equal(1, changes);
                // The cached statistics were dropped and count the hidden game now.
                Assert.Equal(2, LaunchboxData.Instance.GetGameListInfo(delta).GamesAvailable);
            }
            finally
            {
                HostWorld.State.IsBigBox = true;
                shusher.StateChanged -= counter;
                shusher.HollaSelection(null);
                File.Delete(music);
            }
        }

        [Fact]
        public void ThemeCacheFolderFollowsTheCurrentTheme()
        {
            var cache = AssemblyCache.Instance;
            try
            {
                HostWorld.State.BigBoxCurrentTheme = "Alpha";
                string alpha = cache.PathWithinCurrentTheme;
                Assert.Equal($"{AppDomain.CurrentDomain.BaseDirectory}Themes\\Alpha\\Plugins\\Caldafen.Bigbox.Themer\\", alpha);
                cache.PurgeCache();

                Assert.True(cache.CreateCache());
                Assert.True(Directory.Exists(alpha));
                Assert.False(cache.CreateCache());

                HostWorld.State.BigBoxCurrentTheme = "Beta";
                Assert.Equal($"{AppDomain.CurrentDomain.BaseDirectory}Themes\\Beta\\Plugins\\Caldafen.Bigbox.Themer\\", cache.PathWithinCurrentTheme);
                Assert.False(cache.PurgeCache());

                HostWorld.State.BigBoxCurrentTheme = "Alpha";
                Assert.True(cache.PurgeCache());
                Assert.False(Directory.Exists(alpha));
            }
            finally
            {
                HostWorld.State.BigBoxCurrentTheme = "Default";
            }
        }

        [Fact]
        public void XmlReadingGivesTheSettingsTheirDefaults()
        {
            var root = XElement.Parse(HostWorld.BigBoxSettingsXml.Replace("<VolumeMusic>45", "<VolumeMusic>120"));
            Assert.Equal(0, XmlUtils.YankAsPercent01(root, "VolumeMusic"));

            // An empty priority element reads as one unknown type; a missing one stays null.
            Assert.Equal(new[] { LaunchboxImageType.NONE }, LaunchboxSettings.Instance.Image.Priorities4BoxBack);
            Assert.Null(LaunchboxSettings.Instance.Image.Priorities4Cart3D);

            // No VideoPlaybackEngine: pooled players of the default engine are VLC players.
            Assert.Equal(MediaPlayerImpl.VLC, MediaPlayerFactory.Instance.GetDefaultMediaPlayerImpl());
        }
    }
}
