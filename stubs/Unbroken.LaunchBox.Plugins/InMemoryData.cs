// Stand-in for the host's data (BigBox cannot be had here): plain objects that a host program or
// a test fills in. Every query is worked out from the objects that PluginHelper.DataManager holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Unbroken.LaunchBox.Plugins.Data;

namespace Unbroken.LaunchBox.Plugins.Standin
{
    public class Game : IGame
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string SortTitle { get; set; }
        public string SortTitleOrTitle => string.IsNullOrEmpty(SortTitle) ? Title : SortTitle;
        public string Platform { get; set; }
        public string[] Developers { get; set; } = [];
        public string Developer => string.Join("; ", Developers);
        public string[] Publishers { get; set; } = [];
        public string Publisher => string.Join("; ", Publishers);
        public List<string> Genres { get; set; } = [];
        public string GenresString => string.Join("; ", Genres);
        public string[] PlayModes { get; set; } = [];
        public string PlayMode => string.Join("; ", PlayModes);
        public string Rating { get; set; }
        public string Region { get; set; }
        public string Series { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public int? LaunchBoxDbId { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public int? ReleaseYear => ReleaseDate?.Year;
        public DateTime? LastPlayedDate { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime DateModified { get; set; }
        public int PlayCount { get; set; }
        public int StarRating { get; set; }
        public float CommunityStarRating { get; set; }
        public int CommunityStarRatingTotalVotes { get; set; }
        public float CommunityOrLocalStarRating => StarRating > 0 ? StarRating : CommunityStarRating;
        public bool Completed { get; set; }
        public bool Favorite { get; set; }
        public bool Broken { get; set; }
        public bool Hide { get; set; }
        public bool Portable { get; set; }
        public bool UseDosBox { get; set; }
        public bool UseScummVm { get; set; }
        public string VideoPath { get; set; }
        public string MusicPath { get; set; }
        public List<ImageDetails> Images { get; set; } = [];

        /// <summary>
        /// Returns the stored path and ignores highQuality. LaunchBox looks up the game's video
        /// files instead.
        /// </summary>
        public string GetVideoPath(bool highQuality) => VideoPath;
        public string GetMusicPath() => MusicPath;
        /// <summary>
        /// Returns only the images added to Images. LaunchBox finds a game's images in its image
        /// folders.
        /// </summary>
        public ImageDetails[] GetAllImagesWithDetails() => Images.ToArray();

        internal static IGame[] Prune(IEnumerable<IGame> games, bool includeHidden, bool includeBroken)
        {
            return games.Where(g => (includeHidden || !g.Hide) && (includeBroken || !g.Broken)).ToArray();
        }
    }

    /// <summary>
    /// What platforms, categories and playlists share: names, image paths and a video path.
    /// </summary>
    public abstract class GameList
    {
        public string Name { get; set; }
        public string SortTitle { get; set; }
        public string SortTitleOrTitle => string.IsNullOrEmpty(SortTitle) ? Name : SortTitle;
        public string BannerImagePath { get; set; }
        public string ClearLogoImagePath { get; set; }
        public string DeviceImagePath { get; set; }
        public string BackgroundImagePath { get; set; }
        public string VideoPath { get; set; }

        /// <summary>
        /// Returns the stored path and ignores both arguments. Unlike LaunchBox, it never falls
        /// back to a game's video when the list has none of its own.
        /// </summary>
        public string GetPlatformVideoPath(bool useGameVideoIfMissing, bool highQuality) => VideoPath;

        public int GetGameCount(bool includeHidden, bool includeBroken)
        {
            return Game.Prune(Games(), includeHidden, includeBroken).Length;
        }

        protected abstract IEnumerable<IGame> Games();
    }

    public class Platform : GameList, IPlatform
    {
        public string Category { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public string MaxControllers { get; set; }
        public string Cpu { get; set; }
        public string Developer { get; set; }
        public string Display { get; set; }
        public string Graphics { get; set; }
        public string Manufacturer { get; set; }
        public string Media { get; set; }
        public string Memory { get; set; }
        public string Sound { get; set; }
        public string ImageType { get; set; }
        public string BannerImagesFolder { get; set; }
        public string ClearLogoImagesFolder { get; set; }
        public string FanartImagesFolder { get; set; }

        public IGame[] GetAllGames(bool includeHidden, bool includeBroken) => Game.Prune(Games(), includeHidden, includeBroken);

        protected override IEnumerable<IGame> Games()
        {
            return PluginHelper.DataManager.GetAllGames().Where(g => g.Platform == Name);
        }
    }

    public class PlatformCategory : GameList, IPlatformCategory
    {
        public IGame[] GetAllGames(bool includeHidden, bool includeBroken) => Game.Prune(Games(), includeHidden, includeBroken);

        protected override IEnumerable<IGame> Games()
        {
            return PluginHelper.DataManager.GetAllPlatforms()
                .Where(p => p.Category == Name)
                .SelectMany(p => p.GetAllGames(true, true));
        }
    }

    public class Playlist : GameList, IPlaylist
    {
        public string PlaylistId { get; set; } = Guid.NewGuid().ToString();
        public string Category { get; set; }
        public string SortBy { get; set; } = "Default";
        public bool IncludeWithPlatforms { get; set; }
        public List<string> GameIds { get; set; } = [];

        /// <summary>
        /// The listed games in the playlist's order, or by title when sortByTitle is set.
        /// </summary>
        public IGame[] GetAllGames(bool sortByTitle)
        {
            IGame[] games = Games().ToArray();
            return sortByTitle ? games.OrderBy(g => g.SortTitleOrTitle).ToArray() : games;
        }

        protected override IEnumerable<IGame> Games()
        {
            return GameIds.Select(PluginHelper.DataManager.GetGameById).Where(g => g != null);
        }
    }

    public class DataManager : IDataManager
    {
        public List<IGame> Games { get; } = [];
        public List<IPlatform> Platforms { get; } = [];
        public List<IPlatformCategory> PlatformCategories { get; } = [];
        public List<IPlaylist> Playlists { get; } = [];

        public IGame[] GetAllGames() => Games.ToArray();
        public IPlatform[] GetAllPlatforms() => Platforms.ToArray();
        public IPlatformCategory[] GetAllPlatformCategories() => PlatformCategories.ToArray();
        public IPlaylist[] GetAllPlaylists() => Playlists.ToArray();
        public IGame GetGameById(string id) => Games.FirstOrDefault(g => g.Id == id);
        public IPlatform GetPlatformByName(string name) => Platforms.FirstOrDefault(p => p.Name == name);
        public IPlatformCategory GetPlatformCategoryByName(string name) => PlatformCategories.FirstOrDefault(c => c.Name == name);
    }

    public class StateManager : IStateManager
    {
        public bool IsBigBox { get; set; }
        public string BigBoxCurrentTheme { get; set; }
    }
}
