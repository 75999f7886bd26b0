/*
 * Builds an in-memory library and installs it as PluginHelper's data and state managers.
 * Everything here is linked by exact strings: a platform names its category, a game names its
 * platform, and the playlist lists game Ids. A misspelt string makes the lookup give null or leave
 * the game out. The games differ in completion, favourite, broken, hidden, rating and play
 * history, so elements have different states to show.
 */
using System;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Standin;

namespace ThemeHost
{
    /// <summary>
    /// The host's data: a few platforms in their categories, a playlist shown with the platforms,
    /// and games that differ in what the elements show.
    /// </summary>
    internal static class HostData
    {
        /// <summary>
        /// Returns the filled manager. It must run before any element asks PluginHelper for data,
        /// because the standin lists read PluginHelper.DataManager on every query.
        /// </summary>
        public static DataManager Fill()
        {
            var data = new DataManager();

            // Platforms and playlists find these entries through GetPlatformCategoryByName on
            // their Category string.
            data.PlatformCategories.Add(new PlatformCategory { Name = "Consoles" });
            data.PlatformCategories.Add(new PlatformCategory { Name = "Computers" });

            // Platform.GetAllGames keeps the games whose Platform equals this Name exactly.
            data.Platforms.Add(new Platform { Name = "Nintendo Entertainment System", Category = "Consoles", MaxControllers = "4", ReleaseDate = new DateTime(1985, 10, 18), Manufacturer = "Nintendo", Cpu = "Ricoh 2A03", Memory = "2 KB" });
            data.Platforms.Add(new Platform { Name = "Super Nintendo Entertainment System", Category = "Consoles", MaxControllers = "2", Manufacturer = "Nintendo", Cpu = "Ricoh 5A22" });
            data.Platforms.Add(new Platform { Name = "MS-DOS", Category = "Computers", MaxControllers = "1", Manufacturer = "Microsoft" });

            data.Games.Add(new Game { Id = "nes-1", Title = "Star Blaster", Platform = "Nintendo Entertainment System", Genres = ["Shooter"], PlayModes = ["Single Player"], Rating = "E - Everyone", Developers = ["Orbit Works"], StarRating = 4, Completed = true, PlayCount = 12, LastPlayedDate = new DateTime(2024, 3, 5), ReleaseDate = new DateTime(1987, 6, 1) });
            // Not completed and played 30 times, so GameProgressConverter gives "Played 30x
            // (01.20.2024)". With 5 stars and Favorite set, GameStarRatingFaveConverter gives "5
            // of 5 Stars, Favorite".
            data.Games.Add(new Game { Id = "nes-2", Title = "Block Drop", Platform = "Nintendo Entertainment System", Genres = ["Puzzle"], PlayModes = ["Multiplayer", "Cooperative"], Rating = "E - Everyone", StarRating = 5, Favorite = true, PlayCount = 30, LastPlayedDate = new DateTime(2024, 1, 20), ReleaseDate = new DateTime(1989, 9, 1) });
            // Broken games are still listed in the games view, because the host asks the platform
            // for games with includeBroken true.
            data.Games.Add(new Game { Id = "nes-3", Title = "The Lost Cave", Platform = "Nintendo Entertainment System", Genres = ["Platform"], PlayModes = ["Single Player"], Broken = true, ReleaseDate = new DateTime(1986, 2, 1) });
            // Has no own StarRating, so CommunityOrLocalStarRating falls back to the community
            // value of 3.6.
            data.Games.Add(new Game { Id = "snes-1", Title = "Sky Racer", Platform = "Super Nintendo Entertainment System", Genres = ["Racing"], PlayModes = ["Multiplayer"], Rating = "T - Teen", CommunityStarRating = 3.6f, CommunityStarRatingTotalVotes = 40, PlayCount = 2, LastPlayedDate = new DateTime(2023, 11, 2), ReleaseDate = new DateTime(1992, 7, 1) });
            // Hidden, so it is missing from the Super Nintendo games view. It still appears in the
            // Shooters playlist, because Playlist.GetAllGames does not drop hidden games.
            data.Games.Add(new Game { Id = "snes-2", Title = "Night Patrol", Platform = "Super Nintendo Entertainment System", Genres = ["Shooter", "Action"], PlayModes = ["Single Player"], Rating = "M - Mature", Hide = true });
            data.Games.Add(new Game { Id = "dos-1", Title = "Cellar Quest", Platform = "MS-DOS", Genres = ["Adventure"], PlayModes = ["Single Player"], UseDosBox = true, Portable = true, StarRating = 3, ReleaseDate = new DateTime(1991, 4, 1) });
            data.Games.Add(new Game { Id = "dos-2", Title = "Moon Base", Platform = "MS-DOS", Genres = ["Strategy"], PlayModes = ["Single Player"], UseDosBox = true, PlayCount = 1, LastPlayedDate = new DateTime(2022, 8, 8) });

            // IncludeWithPlatforms puts this playlist fourth in the platforms view, after the
            // three platforms. Its Ids resolve through GetGameById, and an unknown Id is skipped.
            data.Playlists.Add(new Playlist { Name = "Shooters", Category = "Consoles", IncludeWithPlatforms = true, GameIds = ["nes-1", "snes-2"] });

            PluginHelper.DataManager = data;
            // Elements that check IsBigBox or the theme name read these values.
            PluginHelper.StateManager = new StateManager { IsBigBox = true, BigBoxCurrentTheme = "Default" };
            return data;
        }
    }
}
