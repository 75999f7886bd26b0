/*
 * Queries LaunchboxData against the fixed library that HostWorld builds. The cases cover
 * statistics for one platform, for a category made only of playlists and for a genre filter, then
 * platform listing and playlist contents under the callers' flags, then the default emulator and
 * player count reported for a platform. Each case starts from HostWorld.Reset, so statistics
 * cached by an earlier case cannot leak into the next.
 */
using System;
using System.Linq;
using Caldafen.Bigbox.Utils.Db;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;
using Xunit;

namespace Caldafen.Bigbox.Themer.Tests
{
    /// <summary>
    /// LaunchboxData as SelectionSnoop, PlatformMetadataTable and ReleaseYearVert call it, with
    /// broken games left out by BigBoxSettings.xml.
    /// </summary>
    public class LaunchboxDataTests
    {
        public LaunchboxDataTests()
        {
            HostWorld.Reset();
        }

        private static IPlatform Platform(string name) => PluginHelper.DataManager.GetPlatformByName(name);

        [Fact]
        public void PlatformStatisticsLeaveOutBrokenGames()
        {
            var info = LaunchboxData.Instance.GetGameListInfo(Platform("Alpha Console"));

            // Alpha Console holds a1, a2, a3 and the broken a5; ShowBrokenGames is false in
            // BigBoxSettings.xml, so a5 is left out and 3 remain.
            Assert.Equal(3, info.GamesAvailable);
            Assert.Equal(1, info.GamesCompleted);
            Assert.Equal("a1", info.GamePlayedLast);
            // a2's 7 plays beat a3's 2 and a1's 3 because a5's 60 plays are excluded along with
            // a5.
            Assert.Equal("a2", info.GamePlayedMost);
            // a1's 4 and a3's 3 stars; a2 is unrated and counts in neither.
            Assert.Equal(3.5, info.StarRatingsAvg);
            Assert.Equal(2, info.StarRatingsNum);
            // The earliest release left is a3's 1988, since a5's 1981 belongs to a broken game.
            Assert.Equal(new DateTime(1988, 6, 1), info.DateLongestAgo);
        }

        [Fact]
        public void EmptyPlatformHasNoStatistics()
        {
            // Empty Box has no games at all, so no statistics object is built and null comes back.
            Assert.Null(LaunchboxData.Instance.GetGameListInfo(Platform("Empty Box")));
        }

        [Fact]
        public void CategoryWithoutPlatformGamesCountsItsPlaylistsOnce()
        {
            var collections = PluginHelper.DataManager.GetPlatformCategoryByName("Collections");

            var info = LaunchboxData.Instance.GetGameListInfo(collections);

            // a1 and a3 from Faves, a3 and b1 from Best.
            Assert.Equal(3, info.GamesAvailable);
            Assert.Equal(1, info.GamesCompleted);
        }

        [Fact]
        public void FilterCountsOnlyThatGenre()
        {
            var info = LaunchboxData.Instance.GetGameListInfo(FilterType.Genre, "Puzzle");

            // The Puzzle filter spans platforms: a2 on Alpha Console and g1 on Gamma Console, with
            // a2's 7 plays ahead of g1's 1.
            Assert.Equal(2, info.GamesAvailable);
            Assert.Equal("a2", info.GamePlayedMost);
        }

        [Fact]
        public void PlatformWithOnlyBrokenGamesIsListedWhenBrokenGamesShow()
        {
            // Arcade's only game, r1, is broken, so whether it is listed turns on the second
            // argument alone while showEmpty stays false.
            Assert.Contains("Arcade", LaunchboxData.Instance.FindAllPlatforms(false, true, showEmpty: false).Select(p => p.Name));
            Assert.DoesNotContain("Arcade", LaunchboxData.Instance.FindAllPlatforms(false, false, showEmpty: false).Select(p => p.Name));
        }

        [Fact]
        public void PlaylistGamesFollowTheCallersFlags()
        {
            // Index 2 is Hidden Gems, the third playlist HostWorld adds, which holds a1 and the
            // hidden a4.
            var playlist = PluginHelper.DataManager.GetAllPlaylists()[2];

            Assert.Equal(new[] { "a1", "a4" }, LaunchboxData.Instance.FindAllGamesForPlaylist(playlist, true, true).Select(g => g.Id));
            // With the first flag false, the hidden a4 drops out.
            Assert.Equal(new[] { "a1" }, LaunchboxData.Instance.FindAllGamesForPlaylist(playlist, false, true).Select(g => g.Id));
        }

        [Fact]
        public void PlatformInfoNamesTheDefaultEmulatorAndPlayers()
        {
            var alpha = LaunchboxData.Instance.GetPlatformInfo(Platform("Alpha Console"));
            // The default emulator's title, Mame, comes back upper-cased.
            Assert.Equal("MAME", alpha.Emulator);
            Assert.Equal(4, alpha.Players);

            // RetroArch is named by the core in its command line.
            Assert.Equal("SNES9X", LaunchboxData.Instance.GetPlatformInfo(Platform("Gamma Console")).Emulator);

            // Mostly DOSBox games outweigh the RetroArch default.
            var beta = LaunchboxData.Instance.GetPlatformInfo(Platform("Beta Computer"));
            Assert.Equal("DOSBOX", beta.Emulator);
            // Players comes from MaxControllers: Alpha Console's "4" gives 4, while Beta
            // Computer's null gives 0.
            Assert.Equal(0, beta.Players);
        }
    }
}
