using System;
using System.IO;
using System.Threading;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Standin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caldafen.Bigbox.Themer.Tests
{
    /// <summary>
    /// The host's part for the tests: the data files beside the host, written before any settings
    /// class reads them, and the stand-in data the plugin reads through PluginHelper.
    /// </summary>
    internal static class HostWorld
    {
        // The very expression the plugin builds its paths with.
        public static readonly string DataDir = $"{AppDomain.CurrentDomain.BaseDirectory}Data\\";

        public const string BigBoxSettingsXml = @"<LaunchBox><BigBoxSettings>
  <ShowHiddenGames>false</ShowHiddenGames>
  <ShowBrokenGames>false</ShowBrokenGames>
  <VolumeMaster>50</VolumeMaster>
  <VolumeVideo>80</VolumeVideo>
  <VolumeMusic>45</VolumeMusic>
  <EnableBackgroundMusic>false</EnableBackgroundMusic>
  <PrioritizeMusicOverVideoAudio>true</PrioritizeMusicOverVideoAudio>
  <AutoPlayMusicGamesList>true</AutoPlayMusicGamesList>
</BigBoxSettings></LaunchBox>";

        public const string SettingsXml = @"<LaunchBox><Settings>
  <FrontImageTypePriorities>Box - Front, Foo</FrontImageTypePriorities>
  <BackImageTypePriorities></BackImageTypePriorities>
  <ConsiderCommunityStarRatings>true</ConsiderCommunityStarRatings>
  <MinimumCommunityRatingCountBeforeConsidering>5</MinimumCommunityRatingCountBeforeConsidering>
</Settings></LaunchBox>";

        public const string EmulatorsXml = @"<LaunchBox>
  <Emulator><ID>e-mame</ID><Title>Mame</Title></Emulator>
  <Emulator><ID>e-ra</ID><Title>RetroArch</Title></Emulator>
  <EmulatorPlatform><Emulator>e-mame</Emulator><Platform>Alpha Console</Platform><CommandLine></CommandLine><Default>true</Default></EmulatorPlatform>
  <EmulatorPlatform><Emulator>e-ra</Emulator><Platform>Gamma Console</Platform><CommandLine>-L ""cores\snes9x_libretro.dll""</CommandLine><Default>true</Default></EmulatorPlatform>
  <EmulatorPlatform><Emulator>e-ra</Emulator><Platform>Beta Computer</Platform><CommandLine>-L ""cores\nestopia_libretro.dll""</CommandLine><Default>true</Default></EmulatorPlatform>
</LaunchBox>";

        public static readonly DataManager Data = new DataManager();
        public static readonly StateManager State = new StateManager { IsBigBox = true, BigBoxCurrentTheme = "Default" };

        static HostWorld()
        {
            // No alias config beside the plugin: the plugin writes its default on first use.
            File.Delete(typeof(Utils.Db.LaunchboxData).Assembly.Location + ".config");
            Directory.CreateDirectory(DataDir);
            // Background music beside the host, which BigboxShusher looks for once.
            Directory.CreateDirectory($@"{AppContext.BaseDirectory}\Music\Background");
            File.WriteAllText($@"{AppContext.BaseDirectory}\Music\Background\theme.mp3", "");
            File.WriteAllText($"{DataDir}BigBoxSettings.xml", BigBoxSettingsXml);
            File.WriteAllText($"{DataDir}Settings.xml", SettingsXml);
            File.WriteAllText($"{DataDir}Emulators.xml", EmulatorsXml);

            Platform("Alpha Console", "Consoles", "4");
            Platform("Beta Computer", "Computers", null);
            Platform("Gamma Console", "Consoles", "2");
            Platform("Delta Console", "Consoles", null);
            Platform("Empty Box", "Consoles", null);
            Platform("Arcade", null, null);
            Data.PlatformCategories.Add(new PlatformCategory { Name = "Consoles" });
            Data.PlatformCategories.Add(new PlatformCategory { Name = "Collections" });

            Game("a1", "Alpha Console", "Shooter", completed: true, lastPlayed: new DateTime(2024, 3, 5), plays: 3, stars: 4, released: new DateTime(1990, 1, 1));
            Game("a2", "Alpha Console", "Puzzle", lastPlayed: new DateTime(2023, 1, 1), plays: 7);
            Game("a3", "Alpha Console", "Shooter", plays: 2, stars: 3, released: new DateTime(1988, 6, 1));
            Game("a4", "Delta Console", "Shooter", completed: true, plays: 50, stars: 5, released: new DateTime(1980, 1, 1)).Hide = true;
            Game("d1", "Delta Console", "Shooter");
            Game("a5", "Alpha Console", "Shooter", plays: 60, released: new DateTime(1981, 1, 1)).Broken = true;
            Game("b1", "Beta Computer", "Adventure").UseDosBox = true;
            Game("b2", "Beta Computer", "Adventure").UseDosBox = true;
            Game("b3", "Beta Computer", "Adventure").UseScummVm = true;
            Game("g1", "Gamma Console", "Puzzle", plays: 1);
            Game("r1", "Arcade", "Fighting").Broken = true;

            Data.Playlists.Add(new Playlist { Name = "Faves", Category = "Collections", IncludeWithPlatforms = true, GameIds = ["a1", "a3"] });
            Data.Playlists.Add(new Playlist { Name = "Best", Category = "Collections", IncludeWithPlatforms = true, GameIds = ["a3", "b1"] });
            Data.Playlists.Add(new Playlist { Name = "Hidden Gems", GameIds = ["a1", "a4"] });

            PluginHelper.DataManager = Data;
            PluginHelper.StateManager = State;
        }

        /// <summary>
        /// Runs the static constructor once and drops what earlier cases cached.
        /// </summary>
        public static void Reset()
        {
            Utils.Db.LaunchboxData.Instance.ClearCache();
        }


        /// <summary>
        /// Rewrites a file beside the host and waits for the settings class to raise SettingsChanged.
        /// The writer holds the file for heldMs after writing, as a slow writer does.
        /// Under Mono the watcher's event names a path that does not exist, so each settings class
        /// reloads only once a run: each file is rewritten by one test only, and not back.
        /// </summary>
        public static bool Rewrite(Utils.Db.AbstractSettings settings, string file, string xml, int heldMs = 0)
        {
            using (var changed = new ManualResetEventSlim())
            {
                EventHandler handler = (o, e) => changed.Set();
                settings.SettingsChanged += handler;
                try
                {
                    using (var writer = new StreamWriter(new FileStream($"{DataDir}{file}", FileMode.Create, FileAccess.Write, FileShare.None)))
                    {
                        writer.Write(xml);
                        writer.Flush();
                        Thread.Sleep(heldMs);
                    }
                    return changed.Wait(TimeSpan.FromSeconds(10));
                }
                finally
                {
                    settings.SettingsChanged -= handler;
                }
            }
        }

        private static void Platform(string name, string category, string maxControllers)
        {
            Data.Platforms.Add(new Platform { Name = name, Category = category, MaxControllers = maxControllers });
        }

        private static Game Game(string id, string platform, string genre, bool completed = false, DateTime? lastPlayed = null, int plays = 0, int stars = 0, DateTime? released = null)
        {
            var game = new Game { Id = id, Title = id.ToUpper(), Platform = platform, Genres = [genre], Completed = completed, LastPlayedDate = lastPlayed, PlayCount = plays, StarRating = stars, ReleaseDate = released };
            Data.Games.Add(game);
            return game;
        }
    }
}
