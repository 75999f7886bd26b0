/*
 * Checks through AssemblyConfig_Themer that the default alias config, written beside the plugin
 * when none is there, maps names spelled in different ways onto one short name for each group it
 * covers.
 */
using System.IO;
using Caldafen.Bigbox.Utils.Fu;
using Xunit;

namespace Caldafen.Bigbox.Themer.Tests
{
    public class AliasTests
    {
        public AliasTests()
        {
            // Touching HostWorld runs its static constructor once, which deletes any config beside
            // the plugin so that the default is written on first use.
            HostWorld.Reset();
        }

        [Fact]
        public void ShippedDefaultResolvesEachGroup()
        {
            var config = AssemblyConfig_Themer.Instance;

            // The test output had no config beside the plugin: the default was written there.
            Assert.True(File.Exists(typeof(AssemblyConfig_Themer).Assembly.Location + ".config"));
            Assert.Equal("Consoles", config.ResolvePlatformCategory("home consoles"));
            Assert.Equal("DOSBox", config.ResolveEmulator("DOSBOX"));
            Assert.Equal("E", config.ResolveGameEsrbRating("E - Everyone"));
            Assert.Equal("Shooter", config.ResolveGameGenre("Light Gun"));
            Assert.Equal("Single", config.ResolveGamePlayMode("single player"));
            Assert.Equal("NES", config.ResolvePlatform("Nintendo Entertainment System"));
            // A spelling the config does not list, here with underscores in place of spaces,
            // resolves to null rather than to itself.
            Assert.Null(config.ResolvePlatform("Nintendo_Entertainment_System"));
        }
    }
}
