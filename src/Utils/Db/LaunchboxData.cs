/*
 * Answers read-only queries over the LaunchBox plugin data (games, platforms, playlists and
 * platform categories) through one lazily created instance, and keeps two string-keyed caches:
 * summary statistics per game list and emulator details per platform. The Find methods fetch fresh
 * arrays from PluginHelper.DataManager on each call and pass them through SortAndPruneGames for
 * hidden and broken filtering and optional title sorting. The GetGameListInfo overloads build a
 * summary on first request and store it under a prefixed key such as PLATFORM_ or PLAYLIST_, while
 * BuildCache empties both maps and refills them eagerly. Platform details combine Emulators.xml
 * under the application base directory with each platform's games. Cached summaries use the hidden
 * and broken settings read at build time, so a settings change shows only after ClearCache or
 * BuildCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Caldafen.Bigbox.Utils.Fu;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Utils.Db
{

    internal class LaunchboxData
    {

        /// <summary>
        /// Stays null until the first read of Instance creates it.
        /// </summary>
        private static LaunchboxData INSTANCE = null;
        /// <summary>
        /// Guards creation of the instance and also the lazy refill of both caches in the private
        /// key and name lookups.
        /// </summary>
        private static readonly object SINGLETON_LOCK = new object();


        public static LaunchboxData Instance
        {
            get
            {
                // The lock is taken on every read, not only while INSTANCE is null, so two threads
                // can never each construct an instance; every access pays for one lock.
                lock (SINGLETON_LOCK)
                {

                    if (INSTANCE == null)
                    {
                        INSTANCE = new LaunchboxData();
                    }

                }

                return INSTANCE;
            }
        }


        /// <summary>
        /// Summaries keyed by a prefix plus a name or filter value, for example "PLATFORM_" plus
        /// the platform name. Only non-empty game lists get an entry, so a lookup that finds no
        /// games is recomputed on every request.
        /// </summary>
        private Dictionary<string, GameListInfo> _gameListInfoMap;
        /// <summary>
        /// Keyed by platform name and filled only by BuildPlatformInfoMap.
        /// </summary>
        private Dictionary<string, PlatformInfo> _platformInfoMap;

        private LaunchboxData()
        {
            _gameListInfoMap = new Dictionary<string, GameListInfo>();
            _platformInfoMap = new Dictionary<string, PlatformInfo>();
        }

        /// <summary>
        /// BuildGameListInfoMap swaps in a new dictionary on its own, but BuildPlatformInfoMap
        /// swaps only after Emulators.xml has been read. The ClearCache call is therefore what
        /// drops old platform entries when that file is missing or fails to load.
        /// </summary>
        public void BuildCache()
        {
            ClearCache();

            BuildGameListInfoMap();
            BuildPlatformInfoMap();
        }

        public void ClearCache()
        {
            _gameListInfoMap.Clear();
            _platformInfoMap.Clear();
        }

        /// <summary>
        /// Nothing is cached here; the whole library is fetched again on each call.
        /// </summary>
        public IGame[] FindAllGames(bool showHidden = true, bool showBroken = true, bool sort = false)
        {
            IGame[] games = PluginHelper.DataManager.GetAllGames();
            return SortAndPruneGames(games, showHidden, showBroken, sort);
        }

        /// <summary>
        /// Prunes and sorts first, then keeps games whose field selected by filterType matches
        /// filterValue. Developer, genre, play mode and publisher use a membership test on the
        /// game's collection, and the other types use string equality on a single property.
        /// </summary>
        public IGame[] FindAllGamesForFilter(FilterType filterType, string filterValue, bool showHidden = true, bool showBroken = true, bool sort = false)
        {

            // Platform filtering is not done here: this type returns an empty array, not all
            // games.
            if (filterType == FilterType.Platform)
            {
                return new IGame[] { };
            }

            IGame[] allGames = FindAllGames(showHidden, showBroken, sort);
            // With no filter, filterValue is ignored and the pruned list is returned as it is.
            if (filterType == FilterType.None)
            {
                return allGames;
            }


            List<IGame> games = new List<IGame>(allGames.Length);
            foreach (IGame game in allGames)
            {
                // Each branch tests filterType first, so only one field is examined per game, and
                // a null collection counts as no match. For the single-valued fields, string == is
                // ordinal and case-sensitive, and a null filterValue matches games whose property
                // is null.
                if (filterType == FilterType.Developer
                    && game.Developers != null
                    && game.Developers.Contains(filterValue))
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Genre
                    && game.Genres != null
                    && game.Genres.Contains(filterValue))
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.PlayMode
                    && game.PlayModes != null
                    && game.PlayModes.Contains(filterValue))
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Publisher
                    && game.Publishers != null
                    && game.Publishers.Contains(filterValue))
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Rating
                    && game.Rating == filterValue)
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Region
                    && game.Region == filterValue)
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Series
                    && game.Series == filterValue)
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Source
                    && game.Source == filterValue)
                {
                    games.Add(game);
                }
                else if (filterType == FilterType.Status
                    && game.Status == filterValue)
                {
                    games.Add(game);
                }
            }

            // return results
            return games.ToArray();
        }

        /// <summary>
        /// The same flags go to platform.GetAllGames and to SortAndPruneGames, so hidden and broken
        /// games are removed by the pruning step whatever the platform call returns.
        /// </summary>
        public IGame[] FindAllGamesForPlatform(IPlatform platform, bool showHidden = true, bool showBroken = true, bool sort = false)
        {
            // A null platform gives an empty array, never null.
            if (platform == null)
            {
                return new IGame[] { };
            }

            IGame[] searchedGames = platform.GetAllGames(showHidden, showBroken);
            return SortAndPruneGames(searchedGames, showHidden, showBroken, sort);
        }

        public IGame[] FindAllGamesForPlaylist(IPlaylist playlist, bool showHidden = true, bool showBroken = true, bool sort = false)
        {
            if (playlist == null)
            {
                return new IGame[] { };
            }

            // The playlist call always passes true; the caller's showHidden and showBroken flags
            // are applied only by the local pruning.
            IGame[] searchedGames = playlist.GetAllGames(true);
            return SortAndPruneGames(searchedGames, showHidden, showBroken, sort);
        }

        /// <summary>
        /// With showEmpty false, keeps only categories whose GetGameCount under the given flags is
        /// above zero, and the flags have no other effect. Sorting uses SortTitleOrTitle with the
        /// default string comparer, which is culture-sensitive.
        /// </summary>
        public IPlatformCategory[] FindAllPlatformCategories(bool showHidden = true, bool showBroken = true, bool showEmpty = false, bool sort = false)
        {
            IPlatformCategory[] categories = PluginHelper.DataManager.GetAllPlatformCategories();
            if(!showEmpty)
            {
                List<IPlatformCategory> list = new List<IPlatformCategory>(categories.Length);
                foreach (IPlatformCategory category in categories)
                {
                    if (category.GetGameCount(showHidden, showBroken) > 0)
                    {
                        list.Add(category);
                    }
                }
                    
                if(!sort)
                {
                    return list.ToArray();
                }
                return list.OrderBy(o => o.SortTitleOrTitle).ToArray();
            }

            if (!sort)
            {
                // Hands back the same array reference that GetAllPlatformCategories returned.
                return categories;
            }
            return categories.OrderBy(o => o.SortTitleOrTitle).ToArray();
        }

        /// <summary>
        /// Works like FindAllPlatformCategories, using each platform's game count under the given
        /// flags to drop empty platforms.
        /// </summary>
        public IPlatform[] FindAllPlatforms(bool showHidden = true, bool showBroken = true, bool showEmpty = false, bool sort = false)
        {
            IPlatform[] platforms = PluginHelper.DataManager.GetAllPlatforms();
            if (!showEmpty)
            {
                List<IPlatform> list = new List<IPlatform>(platforms.Length);
                foreach (IPlatform platform in platforms)
                {
                    if (platform.GetGameCount(showHidden, showBroken) > 0)
                    {
                        list.Add(platform);
                    }
                }
                
                if (!sort)
                {
                    return list.ToArray();
                }
                return list.OrderBy(o => o.SortTitleOrTitle).ToArray();
            }

            if (!sort)
            {
                // Hands back the same array reference that GetAllPlatforms returned.
                return platforms;
            }

            return platforms.OrderBy(o => o.SortTitleOrTitle).ToArray();
        }

        /// <summary>
        /// Works like FindAllPlatformCategories, using each playlist's game count under the given
        /// flags to drop empty playlists.
        /// </summary>
        public IPlaylist[] FindAllPlaylists(bool showHidden = true, bool showBroken = true, bool showEmpty = false, bool sort = false)
        {
            IPlaylist[] playlists = PluginHelper.DataManager.GetAllPlaylists();
            if (!showEmpty)
            {
                List<IPlaylist> list = new List<IPlaylist>(playlists.Length);
                foreach (IPlaylist playlist in playlists)
                {
                    if (playlist.GetGameCount(showHidden, showBroken) > 0)
                    {
                        list.Add(playlist);
                    }
                }
                
                if (!sort)
                {
                    return list.ToArray();
                }
                return list.OrderBy(o => o.SortTitleOrTitle).ToArray();
            }

            if (!sort)
            {
                return playlists;
            }
            return playlists.OrderBy(o => o.SortTitleOrTitle).ToArray();
        }


        /// <summary>
        /// Returns null when filterType is None, when filterValue is null, or when no game matches.
        /// Null results are not stored, so such calls rescan the library every time.
        /// </summary>
        public GameListInfo GetGameListInfo(FilterType filterType, string filterValue)
        {
            return BuildGameListInfo(filterType, filterValue);
        }

        /// <summary>
        /// Returns null for a null category, or when neither the category nor its linked playlists
        /// yield any game.
        /// </summary>
        public GameListInfo GetGameListInfo(IPlatformCategory category)
        {
            return BuildGameListInfo(category);
        }

        /// <summary>
        /// Returns null for a null platform or a platform with no games under the current settings.
        /// </summary>
        public GameListInfo GetGameListInfo(IPlatform platform)
        {
            return BuildGameListInfo(platform);
        }

        /// <summary>
        /// Returns null for a null playlist or an empty one.
        /// </summary>
        public GameListInfo GetGameListInfo(IPlaylist playlist)
        {
            return BuildGameListInfo(playlist);
        }


        /// <summary>
        /// Scans all platforms linearly and returns the first whose Name equals game.Platform by
        /// ordinal comparison. Returns null when game is null or no name matches; every call
        /// fetches the platform list again.
        /// </summary>
        public IPlatform GetPlatform(IGame  game)
        {
            if (game != null)
            {
                foreach (IPlatform platform in PluginHelper.DataManager.GetAllPlatforms())
                {
                    if (game.Platform == platform.Name)
                    {
                        return platform;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Chains GetPlatform with the platform overload, so the result is null if either step
        /// finds nothing.
        /// </summary>
        public IPlatformCategory GetPlatformCategory(IGame game)
        {
            IPlatform platform = GetPlatform(game);
            if (platform != null)
            {
                return GetPlatformCategory(platform);
            }

            return null;
        }

        /// <summary>
        /// Matches platform.Category against category names by exact string equality, and the first
        /// match wins.
        /// </summary>
        public IPlatformCategory GetPlatformCategory(IPlatform platform)
        {
            if (platform != null)
            {
                foreach (IPlatformCategory category in PluginHelper.DataManager.GetAllPlatformCategories())
                {
                    if (platform.Category == category.Name)
                    {
                        return category;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the platform overload, keyed on the playlist's Category.
        /// </summary>
        public IPlatformCategory GetPlatformCategory(IPlaylist playlist)
        {
            if (playlist != null)
            {
                foreach (IPlatformCategory category in PluginHelper.DataManager.GetAllPlatformCategories())
                {
                    if (playlist.Category == category.Name)
                    {
                        return category;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Looks up by name through the private helper, which builds the platform map first if it
        /// is empty.
        /// </summary>
        public PlatformInfo GetPlatformInfo(IPlatform platform)
        {
            if (platform != null)
            {
                return GetPlatformInfo(platform.Name);
            }

            return null;
        }



        /// <summary>
        /// Example key: FilterType.Genre with value "Puzzle" gives "FILTER_Genre_Puzzle", because
        /// the enum's ToString yields the member name. The flags come from BigboxSettings, and the
        /// list is built unsorted.
        /// </summary>
        private GameListInfo BuildGameListInfo(FilterType filterType, string filterValue)
        {
            if (filterType != FilterType.None && filterValue != null)
            {
                // is this in the map
                string key = $"FILTER_{filterType.ToString()}_{filterValue}";
                if (_gameListInfoMap.ContainsKey(key))
                {
                    return _gameListInfoMap[key];
                }

                // build game list
                bool showBroken = BigboxSettings.Instance.General.ShowBrokenGames;
                bool showHidden = BigboxSettings.Instance.General.ShowHiddenGames;

                // For FilterType.Platform this array is empty, so the method falls through to
                // null.
                IGame[] games = FindAllGamesForFilter(filterType, filterValue, showHidden, showBroken);
                if (games != null && games.Length > 0)
                {
                    GameListInfo info = BuildGameListInfo(games);
                    _gameListInfoMap[key] = info;
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Precondition: games must be non-empty. Every caller checks Length first, because the
        /// last-element reads below would throw on an empty array. The Ids returned identify games,
        /// not titles.
        /// </summary>
        private static GameListInfo BuildGameListInfo(IGame[] games)
        {
            // games completed
            int gamesCompleted = 0;
            foreach (IGame game in games)
            {
                if (game.Completed)
                {
                    gamesCompleted++;
                }
            }

            // last played
            List<IGame> gamesOrderedByLastPlayed = games.OrderBy(o => o.LastPlayedDate)
                .ToList();
            // OrderBy is stable and ascending, so the last element has the latest LastPlayedDate;
            // among equal dates, the game that comes latest in the input wins.
            string mostRecentlyPlayedGameId = gamesOrderedByLastPlayed[gamesOrderedByLastPlayed.Count - 1].Id;

            // most played
            List<IGame> gamesOrderedByCount = games.OrderBy(o => o.PlayCount)
                .ToList();
            // Example: play counts A=5, B=9, C=9 sort to A, B, C, so C's Id is reported as the
            // most played.
            string mostPlayedGameId = gamesOrderedByCount[gamesOrderedByCount.Count - 1].Id;

            // ratings analysis
            int starRatingsNum = 0;
            // Only ratings above zero are counted. Example: ratings 4, 0 and 3 give totalStars 7
            // and starRatingsNum 2, so the average is 3.5. When no game has a rating the average
            // is 0, which avoids dividing by zero.
            float totalStars = 0;
            for (int i = 0; i < games.Length; i++)
            {
                if (games[i].CommunityOrLocalStarRating > 0)
                {
                    totalStars = totalStars + games[i].CommunityOrLocalStarRating;
                    starRatingsNum++;
                }
            }
            double starRatingsAvg = starRatingsNum == 0 ? 0 :(double)totalStars / starRatingsNum;

            // oldest game
            List<IGame> gamesOrderedByAge = games.OrderBy(o => o.ReleaseDate)
                .ToList();
            // The default nullable ordering puts null dates before any value. The loop therefore
            // skips leading nulls and stops at the earliest real date, and oldest stays null only
            // when every game lacks a release date.
            DateTime? oldest = null;
            foreach (IGame game in gamesOrderedByAge)
            {
                oldest = game.ReleaseDate;
                if (oldest.HasValue)
                {
                    break;
                }
            }

            // randomizer
            Random random = new Random();
            // Draws up to NUM_ITEMS distinct random indices whose game is neither hidden nor
            // broken and whose video path converts to a Uri. A repeated index, a hidden or broken
            // game, or a missing video each costs one of MAX_TRIES, and successes cost nothing.
            // Example: with three usable videos, all three are picked and then ten repeated draws
            // end the loop with three Uris.
            int NUM_ITEMS = 10;
            int MAX_TRIES = 10;
            int tries = 0;
            List<int> indexList = new List<int>(NUM_ITEMS);
            List<Uri> filenameList = new List<Uri>(NUM_ITEMS);
            while(indexList.Count < NUM_ITEMS && tries < MAX_TRIES)
            {
                // The upper bound of Random.Next is exclusive, so every index is a valid position
                // in games.
                int index = random.Next(0, games.Length);
                bool added = false;
                if(!indexList.Contains(index))
                {
                    IGame game = games[index];
                    if (!game.Hide && !game.Broken)
                    {
                        // filename
                        Uri newUri = SwissArmyTools.ConvertPathToUri(game.GetVideoPath(false), true);
                        // A null Uri means the game has no usable video, so the draw counts as a
                        // miss.
                        if (newUri != null)
                        {
                            indexList.Add(index);
                            filenameList.Add(newUri);
                            added = true;
                        }
                    }
                }
                // Only misses use up tries, so the loop ends after at most NUM_ITEMS successes
                // plus MAX_TRIES misses.
                if(!added)
                {
                    tries++;
                }
            }

            // create object
            return new GameListInfo(games.Length, gamesCompleted, mostRecentlyPlayedGameId, mostPlayedGameId, starRatingsAvg, starRatingsNum, oldest, filenameList.ToArray());
        }

        /// <summary>
        /// Uses the category's own games under the current settings. When that returns nothing, it
        /// collects games from playlists marked IncludeWithPlatforms whose Category equals this
        /// category's name.
        /// </summary>
        private GameListInfo BuildGameListInfo(IPlatformCategory category)
        {
            if (category != null)
            {
                // is this in the map
                string key = $"CATEGORY_{category.Name}";
                if (_gameListInfoMap.ContainsKey(key))
                {
                    return _gameListInfoMap[key];
                }

                // build game list
                bool showBroken = BigboxSettings.Instance.General.ShowBrokenGames;
                bool showHidden = BigboxSettings.Instance.General.ShowHiddenGames;

                IGame[] games = category.GetAllGames(showHidden, showBroken);
                // This fallback applies no hidden or broken settings. Games are collected from
                // every matching playlist and deduplicated by Id.
                if (games.Length == 0)
                {
                    // special code to find games in playlists, listed on the platform's parent category
                    Dictionary<string, IGame> gameMap = new Dictionary<string, IGame>();

                    foreach (IPlaylist playlist in PluginHelper.DataManager.GetAllPlaylists())
                    {
                        if (playlist.IncludeWithPlatforms && playlist.Category == category.Name)
                        {
                            foreach (IGame game in playlist.GetAllGames(false))
                            {
                                // The first playlist to contain a game Id supplies that game, and
                                // later duplicates are ignored.
                                if (!gameMap.ContainsKey(game.Id))
                                {
                                    gameMap.Add(game.Id, game);
                                }
                            }
                        }
                    }

                    games = gameMap.Values.ToArray();
                }

                if (games != null && games.Length > 0)
                {
                    GameListInfo info = BuildGameListInfo(games);
                    _gameListInfoMap[key] = info;
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// The only non-empty result is a platform's game list under the current hidden and broken
        /// settings, stored under "PLATFORM_" plus the platform name.
        /// </summary>
        private GameListInfo BuildGameListInfo(IPlatform platform)
        {
            if (platform != null)
            {
                // is this in the map
                string key = $"PLATFORM_{platform.Name}";
                if (_gameListInfoMap.ContainsKey(key))
                {
                    return _gameListInfoMap[key];
                }

                // build game list
                bool showBroken = BigboxSettings.Instance.General.ShowBrokenGames;
                bool showHidden = BigboxSettings.Instance.General.ShowHiddenGames;

                IGame[] games = platform.GetAllGames(showHidden, showBroken);
                if (games != null && games.Length > 0)
                {
                    GameListInfo info = BuildGameListInfo(games);
                    _gameListInfoMap[key] = info;
                    return info;
                }
            }

            return null;
        }


        /// <summary>
        /// Unlike the platform and category overloads, this one reads no settings: the summary
        /// covers whatever playlist.GetAllGames(false) returns.
        /// </summary>
        private GameListInfo BuildGameListInfo(IPlaylist playlist)
        {
            if (playlist != null)
            {
                // is this in the map
                string key = $"PLAYLIST_{playlist.Name}";
                if (_gameListInfoMap.ContainsKey(key))
                {
                    return _gameListInfoMap[key];
                }

                // build game list
                IGame[] games = playlist.GetAllGames(false);
                if (games != null && games.Length > 0)
                {
                    GameListInfo info = BuildGameListInfo(games);
                    _gameListInfoMap[key] = info;
                    return info;
                }
            }

            return null;
        }
        



        /// <summary>
        /// Fills the map in this order: platforms, playlists, categories. The prefixes keep a
        /// platform and a playlist with the same name from colliding, and lists without games leave
        /// no entry.
        /// </summary>
        private void BuildGameListInfoMap()
        {
            _gameListInfoMap = new Dictionary<string, GameListInfo>();

            // all platforms
            foreach (IPlatform platform in PluginHelper.DataManager.GetAllPlatforms())
            {
                BuildGameListInfo(platform);
            }

            // all playlists
            foreach (IPlaylist playlist in PluginHelper.DataManager.GetAllPlaylists())
            {
                BuildGameListInfo(playlist);
            }

            // all categories
            foreach (IPlatformCategory category in PluginHelper.DataManager.GetAllPlatformCategories())
            {
                BuildGameListInfo(category);
            }
        }

        private void BuildPlatformInfoMap()
        {
            // The path is built by concatenation, so it assumes BaseDirectory ends with a
            // directory separator.
            string path = $"{AppDomain.CurrentDomain.BaseDirectory}Data\\Emulators.xml";
            if (File.Exists(path))
            {
                // Only IOException is caught, and a read failure leaves _platformInfoMap as it
                // was. XML parse errors are not IOExceptions and propagate to the caller.
                try
                {
                    XElement root;
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        root = XDocument.Load(stream).Root;
                    }

                    // platform to emulator
                    Dictionary<string, Tuple<string, string>> platformEmulators = new Dictionary<string, Tuple<string, string>>();
                    // Only entries marked Default are kept, mapping a platform name to its
                    // emulator id and command line. A later Default entry for the same platform
                    // replaces an earlier one.
                    foreach (XElement ep in root.Elements("EmulatorPlatform"))
                    {
                        if (XmlUtils.YankAsBool(ep, "Default"))
                        {
                            string platform = XmlUtils.YankAsString(ep, "Platform");
                            string emulator = XmlUtils.YankAsString(ep, "Emulator");
                            string commandLine = XmlUtils.YankAsString(ep, "CommandLine");

                            platformEmulators[platform] = new Tuple<string, string>(emulator, commandLine);
                        }
                    }

                    // emulators
                    Dictionary<string, string> emulators = new Dictionary<string, string>();
                    // Maps emulator ID to Title, so the id from the platform mapping can be turned
                    // into a title.
                    foreach (XElement e in root.Elements("Emulator"))
                    {
                        string id = XmlUtils.YankAsString(e, "ID");
                        string title = XmlUtils.YankAsString(e, "Title");

                        emulators[id] = title;
                    }

                    // fill platform map
                    _platformInfoMap = new Dictionary<string, PlatformInfo>();

                    // all platforms
                    bool showBroken = BigboxSettings.Instance.General.ShowBrokenGames;
                    bool showHidden = BigboxSettings.Instance.General.ShowHiddenGames;
                    foreach (IPlatform platform in PluginHelper.DataManager.GetAllPlatforms())
                    {
                        string platformName = platform.Name;
                        string category = platform.Category;
                        string emulator = null;
                        

                        IGame[] games = platform.GetAllGames(showHidden, showBroken);
                        // Emulator choice: if the platform's first game uses either flag, both
                        // flags are counted across all games. UseDosBox is checked first, so a
                        // game with both counts toward DOSBOX.
                        if(games.Length > 0)
                        {
                            // dosbox / scummvm is a special exception
                            if (games[0].UseDosBox || games[0].UseScummVm)
                            {
                                // Example: 4 DOS and 4 Scumm games give DOSBOX, because ties go to
                                // DOSBOX; 2 DOS and 5 Scumm games give SCUMMVM.
                                int dosCount = 0;
                                int scummCount = 0;
                                foreach(IGame game in games)
                                {
                                    if (game.UseDosBox)
                                    {
                                        dosCount++;
                                    }
                                    else if (game.UseScummVm)
                                    {
                                        scummCount++;
                                    }
                                }

                                // emulator is the most-used application
                                if (dosCount >= scummCount)
                                {
                                    emulator = "DOSBOX";
                                }
                                else
                                {
                                    emulator = "SCUMMVM";
                                }
                            }
                        }

                        
                        // Otherwise the default emulator id is looked up for the platform and then
                        // turned into its title. A missing platform or id throws
                        // KeyNotFoundException, which is caught below and leaves emulator null.
                        if(emulator == null)
                        {

                            try
                            {
                                // When the upper-cased title equals "RETROARCH", the command line
                                // is searched for each listed substring in order, and the first
                                // match wins; for example "bsnes" is tested before "snes9x".
                                // Contains is case-sensitive. If nothing matches, the title itself
                                // is kept.
                                emulator = emulators[platformEmulators[platformName].Item1];
                                if (emulator != null)
                                {
                                    // disect 
                                    if (emulator.ToUpper() == "RETROARCH")
                                    {
                                        string cmdline = platformEmulators[platformName].Item2;
                                        if (cmdline.Contains("bluemsx")) { emulator = "BLUEMSX"; }
                                        else if (cmdline.Contains("bsnes")) { emulator = "BSNES"; }
                                        else if (cmdline.Contains("citra")) { emulator = "CITRA"; }
                                        else if (cmdline.Contains("desmume")) { emulator = "DESMUME"; }
                                        else if (cmdline.Contains("emux")) { emulator = "EMUX"; }
                                        else if (cmdline.Contains("fbalpha")) { emulator = "FBALPHA"; }
                                        else if (cmdline.Contains("genesis_plus_gx")) { emulator = "GENESISPLUSGX"; }
                                        else if (cmdline.Contains("handy")) { emulator = "HANDYLYNX"; }
                                        else if (cmdline.Contains("higan")) { emulator = "HIGAN"; }
                                        else if (cmdline.Contains("mednafen")) { emulator = "MEDNAFEN"; }
                                        else if (cmdline.Contains("mgba")) { emulator = "MGBA"; }
                                        else if (cmdline.Contains("mupen64")) { emulator = "MUPEN64"; }
                                        else if (cmdline.Contains("nestopia")) { emulator = "NESTOPIA"; }
                                        else if (cmdline.Contains("picodrive")) { emulator = "PICODRIVE"; }
                                        else if (cmdline.Contains("prosystem")) { emulator = "PROSYSTEM"; }
                                        else if (cmdline.Contains("sameboy")) { emulator = "SAMEBOY"; }
                                        else if (cmdline.Contains("snes9x")) { emulator = "SNES9X"; }
                                        else if (cmdline.Contains("stella")) { emulator = "STELLA"; }
                                        else if (cmdline.Contains("vice")) { emulator = "VICE"; }
                                        else if (cmdline.Contains("virtualjaguar")) { emulator = "VIRTUALJAGUAR"; }
                                        else if (cmdline.Contains("zsnes")) { emulator = "ZSNES"; }
                                    }
                                    else if (emulator.ToUpper().StartsWith("DEMUL"))
                                    {
                                        // Any title starting with "DEMUL" in upper case collapses
                                        // to the single name DEMUL.
                                        emulator = "DEMUL";
                                    }
                                }

                                // Upper-casing here gives every emulator name the same case as the
                                // DOSBOX and SCUMMVM names.
                                emulator = emulator == null ? null : emulator.ToUpper();
                            }
                            catch (KeyNotFoundException)
                            {
                                emulator = null;
                            }
                        }

                        
                        int maxControllers;
                        // TryParse sets maxControllers to 0 when MaxControllers is null, empty or
                        // not a number.
                        int.TryParse(platform.MaxControllers, out maxControllers);

                        // assemble
                        _platformInfoMap[platformName] = new PlatformInfo(platformName, category, emulator, maxControllers);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Double-checked fill: Count is tested outside the lock and again inside, so only one
        /// thread rebuilds. If the map is still empty after a build, because no list has games,
        /// every call rebuilds it again.
        /// </summary>
        private GameListInfo GetGameListInfo(string key)
        {
            if (_gameListInfoMap.Count == 0)
            {

                lock (SINGLETON_LOCK)
                {
                    if (_gameListInfoMap.Count == 0)
                    {
                        BuildGameListInfoMap();
                    }
                }
            }

            if (!_gameListInfoMap.ContainsKey(key))
            {
                return null;
            }

            return _gameListInfoMap[key];
        }

        /// <summary>
        /// Same lazy pattern as the key lookup. When Emulators.xml is missing or no platforms
        /// exist, the map stays empty and each call attempts the build again.
        /// </summary>
        private PlatformInfo GetPlatformInfo(string name)
        {
            if (_platformInfoMap.Count == 0)
            {

                lock (SINGLETON_LOCK)
                {
                    if (_platformInfoMap.Count == 0)
                    {
                        BuildPlatformInfoMap();
                    }
                }
            }

            if (!_platformInfoMap.ContainsKey(name))
            {
                return null;
            }

            return _platformInfoMap[name];
        }

        /// <summary>
        /// When both flags are true, nothing is copied: the input array comes back as it is, or a
        /// sorted copy if sort is set. Otherwise a game is kept when it is visible or showHidden
        /// allows it, and unbroken or showBroken allows it.
        /// </summary>
        private static IGame[] SortAndPruneGames(IGame[] games, bool showHidden = true, bool showBroken = true, bool sort = false)
        {
            if (!showHidden || !showBroken)
            {
                List<IGame> list = new List<IGame>(games.Length);
                foreach (IGame game in games)
                {
                    // The non-short-circuit | gives the same result as || here, since both sides
                    // are plain bools. Example: with showHidden false and showBroken true, hidden
                    // games are dropped and broken ones kept.
                    if ((!game.Hide | showHidden) && (!game.Broken | showBroken))
                    {
                        list.Add(game);
                    }
                }

                if (!sort)
                {
                    return list.ToArray();
                }
                return list.OrderBy(o => o.SortTitleOrTitle).ToArray();
            }

            if (!sort)
            {
                return games;
            }

            return games.OrderBy(o => o.SortTitleOrTitle).ToArray();
        }


        /// <summary>
        /// Read-only summary of one game list. GamePlayedLast and GamePlayedMost hold game Ids,
        /// StarRatingsAvg is 0 when StarRatingsNum is 0, DateLongestAgo is null when no game has a
        /// release date, and RandomVidSnaps holds at most ten entries and may be empty.
        /// </summary>
        public class GameListInfo
        {
            private readonly int _gamesAvailable = 0;
            private readonly int _gamesCompleted = 0;
            private readonly string _gamePlayedLast = null;
            private readonly string _gamePlayedMost = null;
            private readonly double _starRatingsAvg = 0;
            private readonly int _starRatingsNum = 0;
            private readonly DateTime? _dateLongestAgo = null;
            private readonly Uri[] _randomVidSnaps = null;

            public GameListInfo(int gamesAvailable, int gamesCompleted, string gamePlayedLast, string gamePlayedMost, double starRatingsAvg, int starRatingsNum, DateTime? dateLongestAgo, Uri[] randomVidSnaps)
            {
                _gamesAvailable = gamesAvailable;
                _gamesCompleted = gamesCompleted;
                _gamePlayedLast = gamePlayedLast;
                _gamePlayedMost = gamePlayedMost;
                _starRatingsAvg = starRatingsAvg;
                _starRatingsNum = starRatingsNum;
                _dateLongestAgo = dateLongestAgo;
                _randomVidSnaps = randomVidSnaps;
            }

            public int GamesAvailable
            {
                get => _gamesAvailable;
            }

            public int GamesCompleted
            {
                get => _gamesCompleted;
            }

            public string GamePlayedLast
            {
                get => _gamePlayedLast;
            }

            public string GamePlayedMost
            {
                get => _gamePlayedMost;
            }

            public double StarRatingsAvg
            {
                get => _starRatingsAvg;
            }

            public int StarRatingsNum
            {
                get => _starRatingsNum;
            }

            public DateTime? DateLongestAgo
            {
                get => _dateLongestAgo;
            }

            public Uri[] RandomVidSnaps
            {
                get => _randomVidSnaps;
            }
        }


        /// <summary>
        /// Per-platform details. Emulator may be null when no emulator could be determined, and
        /// Players is 0 when MaxControllers did not parse.
        /// </summary>
        public class PlatformInfo
        {
            private readonly string _name = null;
            private readonly string _nameResolved = null;
            private readonly string _category = null;
            private readonly string _categoryResolved = null;
            private readonly string _emulator = null;
            private readonly string _emulatorResolved = null;
            private readonly int _players = 0;

            public PlatformInfo(string name, string category, string emulator, int players)
            {
                _name = name;
                _category = category;
                _emulator = emulator;
                _players = players;

                // The resolved names are computed once here through
                // AssemblyConfig_Themer.Instance, so later changes there show only after the
                // platform map is rebuilt.
                _nameResolved = AssemblyConfig_Themer.Instance.ResolvePlatform(name);
                _categoryResolved = AssemblyConfig_Themer.Instance.ResolvePlatformCategory(category);
                _emulatorResolved = AssemblyConfig_Themer.Instance.ResolveEmulator(emulator);
            }

            public string Name
            {
                get => _name;
            }

            public string NameResolved
            {
                get => _nameResolved;
            }

            public string Category
            {
                get => _category;
            }

            public string CategoryResolved
            {
                get => _categoryResolved;
            }

            public string Emulator
            {
                get => _emulator;
            }

            public string EmulatorResolved
            {
                get => _emulatorResolved;
            }

            public int Players
            {
                get => _players;
            }
        }
    
    }
}
