// Stand-in for BigBox's plugin API (the host that loads this plugin cannot be had here): only the
// members the plugin calls. The host sets PluginHelper's managers before it creates any element.
using System;
using System.Collections.Generic;
using Unbroken.LaunchBox.Plugins.Data;

namespace Unbroken.LaunchBox.Plugins
{
    public static class PluginHelper
    {
        public static IDataManager DataManager { get; set; }
        public static IStateManager StateManager { get; set; }
    }

    public interface IBigBoxThemeElementPlugin
    {
        void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);
        bool OnUp(bool held);
        bool OnDown(bool held);
        bool OnLeft(bool held);
        bool OnRight(bool held);
        bool OnPageUp();
        bool OnPageDown();
        bool OnEnter();
        bool OnEscape();
    }

    /// <summary>
    /// Only a few of LaunchBox's IDataManager members are declared here. The real interface also
    /// covers emulators, adding items and saving.
    /// </summary>
    public interface IDataManager
    {
        IGame[] GetAllGames();
        IPlatform[] GetAllPlatforms();
        IPlatformCategory[] GetAllPlatformCategories();
        IPlaylist[] GetAllPlaylists();
        IGame GetGameById(string id);
        IPlatform GetPlatformByName(string name);
        IPlatformCategory GetPlatformCategoryByName(string name);
    }

    public interface IStateManager
    {
        bool IsBigBox { get; }
        string BigBoxCurrentTheme { get; }
    }
}

namespace Unbroken.LaunchBox.Plugins.Data
{
    public enum FilterType
    {
        None, Platform, Developer, Genre, PlayMode, Publisher, Rating, Region, Series, Source,
        AllGames = 10, Status, Favorites, NormalPlaylist, Search, Custom
    }

    public class ImageDetails
    {
        public string FilePath { get; set; }
        public string ImageType { get; set; }
    }

    /// <summary>
    /// Read-only here. In LaunchBox, IGame lets plugins set most of these properties.
    /// </summary>
    public interface IGame
    {
        string Id { get; }
        string Title { get; }
        string SortTitle { get; }
        string SortTitleOrTitle { get; }
        string Platform { get; }
        string Developer { get; }
        string[] Developers { get; }
        string Publisher { get; }
        string[] Publishers { get; }
        string GenresString { get; }
        List<string> Genres { get; }
        string PlayMode { get; }
        string[] PlayModes { get; }
        string Rating { get; }
        string Region { get; }
        string Series { get; }
        string Source { get; }
        string Status { get; }
        string Version { get; }
        int? LaunchBoxDbId { get; }
        DateTime? ReleaseDate { get; }
        int? ReleaseYear { get; }
        DateTime? LastPlayedDate { get; }
        DateTime DateAdded { get; }
        DateTime DateModified { get; }
        int PlayCount { get; }
        int StarRating { get; }
        float CommunityStarRating { get; }
        int CommunityStarRatingTotalVotes { get; }
        float CommunityOrLocalStarRating { get; }
        bool Completed { get; }
        bool Favorite { get; }
        bool Broken { get; }
        bool Hide { get; }
        bool Portable { get; }
        bool UseDosBox { get; }
        bool UseScummVm { get; }
        string GetVideoPath(bool highQuality);
        string GetMusicPath();
        ImageDetails[] GetAllImagesWithDetails();
    }

    public interface IPlatform
    {
        string Name { get; }
        string SortTitle { get; }
        string SortTitleOrTitle { get; }
        string Category { get; }
        DateTime? ReleaseDate { get; }
        string MaxControllers { get; }
        string Cpu { get; }
        string Developer { get; }
        string Display { get; }
        string Graphics { get; }
        string Manufacturer { get; }
        string Media { get; }
        string Memory { get; }
        string Sound { get; }
        string ImageType { get; }
        string BannerImagesFolder { get; }
        string ClearLogoImagesFolder { get; }
        string FanartImagesFolder { get; }
        string BannerImagePath { get; }
        string ClearLogoImagePath { get; }
        string DeviceImagePath { get; }
        string BackgroundImagePath { get; }
        IGame[] GetAllGames(bool includeHidden, bool includeBroken);
        int GetGameCount(bool includeHidden, bool includeBroken);
        string GetPlatformVideoPath(bool useGameVideoIfMissing, bool highQuality);
    }

    public interface IPlatformCategory
    {
        string Name { get; }
        string SortTitleOrTitle { get; }
        string BannerImagePath { get; }
        string ClearLogoImagePath { get; }
        string DeviceImagePath { get; }
        string BackgroundImagePath { get; }
        IGame[] GetAllGames(bool includeHidden, bool includeBroken);
        int GetGameCount(bool includeHidden, bool includeBroken);
        string GetPlatformVideoPath(bool useGameVideoIfMissing, bool highQuality);
    }

    public interface IPlaylist
    {
        string Name { get; }
        string PlaylistId { get; }
        string SortTitle { get; }
        string SortTitleOrTitle { get; }
        string Category { get; }
        string SortBy { get; }
        bool IncludeWithPlatforms { get; }
        string BannerImagePath { get; }
        string ClearLogoImagePath { get; }
        string DeviceImagePath { get; }
        string BackgroundImagePath { get; }
        IGame[] GetAllGames(bool sortByTitle);
        int GetGameCount(bool includeHidden, bool includeBroken);
        string GetPlatformVideoPath(bool useGameVideoIfMissing, bool highQuality);
    }
}
