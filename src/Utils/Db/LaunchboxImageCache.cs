using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caldafen.Bigbox.Utils.Db
{
    internal class LaunchboxImageCache
    {
        /// <summary>
        /// Each call takes the lock, so the first caller on any thread builds the one instance.
        /// </summary>
        public static LaunchboxImageCache Instance
        {
            get
            {
                lock (SINGLETON_LOCK)
                {
                    if (INSTANCE == null)
                        INSTANCE = new LaunchboxImageCache();
                }
                return INSTANCE;
            }
        }

        /// <summary>
        /// The cache root and name are read from AssemblyCache once here, so a later theme change
        /// is not reflected until the process restarts.
        /// </summary>
        private LaunchboxImageCache()
        {
            _cachePathLB = $"{AppDomain.CurrentDomain.BaseDirectory}Images\\Cache\\";

            _cachePathLB_AO = Fu.AssemblyCache.Instance.PathWithinCurrentTheme;
            _cachePathLB_AONAME = Fu.AssemblyCache.Instance.Name;
        }

        #region PUBLIC INTERACES
        public async Task<ImageSource> FetchImage(IGame game,
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            if (game == null)
                return null;
            // NONE means "whatever this platform displays". The platform's image group picks a
            // priority list, and each entry in it is tried in order until one yields an image.
            if (type == LaunchboxImageType.NONE) // Trying to get any old type of image.
            {
                // The game carries only its platform's name, so the platform object is found by
                // comparing names; if none matches, the priority lookup is skipped.
                foreach (var platform in PluginHelper.DataManager.GetAllPlatforms())
                {
                    if (platform.Name == game.Platform)
                    {
                        // Find what priority list suits this particular randomly-drawn game.
                        LaunchboxImageType[] matrixPriority = null;
                        var gpt = LaunchboxImageGroupComparator.ConvertFromGroupLB(platform.ImageType);

                        // A platform with no image group of its own follows Bigbox's global game
                        // image type.
                        if (gpt == LaunchboxImageGroup.NONE)
                        {
                            gpt = BigboxSettings.Instance.Image.GameImageType; // get Bigbox's default game image type...
                        }

                        var priorities = LaunchboxSettings.Instance.Image;
                        switch (gpt)
                        {
                            case LaunchboxImageGroup.Backgrounds:
                                matrixPriority = priorities.Priorities4Background;
                                break;
                            case LaunchboxImageGroup.Boxes3D:
                                matrixPriority = priorities.Priorities4Box3D;
                                break;
                            case LaunchboxImageGroup.BoxesBack:
                                matrixPriority = priorities.Priorities4BoxBack;
                                break;
                            case LaunchboxImageGroup.BoxesFront:
                                matrixPriority = priorities.Priorities4BoxFront;
                                break;
                            case LaunchboxImageGroup.Carts3D:
                                matrixPriority = priorities.Priorities4Cart3D;
                                break;
                            case LaunchboxImageGroup.CartsBack:
                                matrixPriority = priorities.Priorities4CartBack;
                                break;
                            case LaunchboxImageGroup.CartsFront:
                                matrixPriority = priorities.Priorities4CartFront;
                                break;
                            case LaunchboxImageGroup.ClearLogos:
                                matrixPriority = priorities.Priorities4ClearLogo;
                                break;
                            case LaunchboxImageGroup.Screenshots:
                                matrixPriority = priorities.Priorities4Screenshot;
                                break;
                            case LaunchboxImageGroup.SteamBanners:
                                matrixPriority = priorities.Priorities4SteamBanner;
                                break;
                            default:
                                break;
                        }

                        // An image group without a priority list falls through to a plain lookup
                        // of NONE itself.
                        if (matrixPriority == null)
                            break;

                        // Run through our priority list...
                        foreach (var imgTypeCurr in matrixPriority)
                        {
                            // NONE entries are skipped because fetching NONE again would
                            // re-enter this same priority search and never end.
                            if (imgTypeCurr != LaunchboxImageType.NONE)
                            {
                                var imgSourceTmp = await FetchImage(game, imgTypeCurr, req);
                                if (imgSourceTmp != null)
                                    return imgSourceTmp;
                            }
                        }

                        break; // (found the suitable platfor object, so leave the foreach loop)
                    }
                }
            }

            // Okay, so we didn't get a valid priority-bound image, so let's just try to get whatever we asked for.

            var pathREL = GenerateImagePathREL(game, type);
            var pathABS = ResolveImagePathFULL(pathREL, req);

            // Only a complete miss goes back to LaunchBox; once any variant exists on disk, new
            // LaunchBox images for this key are not picked up until the cache folder is cleared.
            if (pathABS == null) // Cache is missing the image-- so we need to pull it out of Launchbox and store it
                return await CacheImages(game, type, req);

            // Cache should now have a copy we can load from disk
            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;
            // A width or height of 0 comes from a null request and is passed on unchanged.
            return await Fu.SwissArmyTools.LoadImageAsync(pathABS, width, height);
        }
        public async Task<ImageSource> FetchImage(IPlatform platform, 
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            if (platform == null)
                return null;

            var pathREL = GenerateImagePathREL(platform, type);
            var pathABS = ResolveImagePathFULL(pathREL, req);

            if (pathABS == null) // Cache is missing the image-- so we need to pull it out of Launchbox and store it
                return await CacheImages(platform, type, req);

            // Cache should now have a copy we can load from disk
            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;
            return await Fu.SwissArmyTools.LoadImageAsync(pathABS, width, height);
        }
        public async Task<ImageSource> FetchImage(IPlatformCategory category,
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            if (category == null)
                return null;

            var pathREL = GenerateImagePathREL(category, type);
            var pathABS = ResolveImagePathFULL(pathREL, req);

            if (pathABS == null) // Cache is missing the image-- so we need to pull it out of Launchbox and store it
                return await CacheImages(category, type, req);

            // Cache should now have a copy we can load from disk
            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;
            return await Fu.SwissArmyTools.LoadImageAsync(pathABS, width, height);
        }
        public async Task<ImageSource> FetchImage(IPlaylist playlist,
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            if (playlist == null)
                return null;

            var pathREL = GenerateImagePathREL(playlist, type);
            var pathABS = ResolveImagePathFULL(pathREL, req);

            if (pathABS == null) // Cache is missing the image-- so we need to pull it out of Launchbox and store it
                return await CacheImages(playlist, type, req);

            // Cache should now have a copy we can load from disk
            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;
            return await Fu.SwissArmyTools.LoadImageAsync(pathABS, width, height);
        }
        #endregion

        #region FETCH AND CACHE
        /// <summary>
        /// As async void this cannot be awaited and its exceptions do not reach the caller; it
        /// returns at the first await, and the Image is set later. The fallback URI is used only
        /// when no cached or LaunchBox image was found.
        /// </summary>
        public async void SetImageSourceAsync(Image img, IGame game, LaunchboxImageType type,
            LaunchboxImageCacheReq req = null, Uri uriFallback = null)
        {
            if (img != null)
            {
                var imgSrc = await FetchImage(game, type, req);
                if (imgSrc == null)
                    Fu.SwissArmyTools.SetImageSourceAsync(img, uriFallback, false);
                else
                    img.Source = imgSrc;
            }
        }
        public async void SetImageSourceAsync(Image img, IPlatform platform, LaunchboxImageType type,
            LaunchboxImageCacheReq req = null, Uri uriFallback = null)
        {
            if (img != null)
            {
                var imgSrc = await FetchImage(platform, type, req);
                if (imgSrc == null)
                    Fu.SwissArmyTools.SetImageSourceAsync(img, uriFallback, false);
                else
                    img.Source = imgSrc;
            }
        }
        public async void SetImageSourceAsync(Image img, IPlatformCategory category, LaunchboxImageType type,
            LaunchboxImageCacheReq req = null, Uri uriFallback = null)
        {
            if (img != null)
            {
                var imgSrc = await FetchImage(category, type, req);
                if (imgSrc == null)
                    Fu.SwissArmyTools.SetImageSourceAsync(img, uriFallback, false);
                else
                    img.Source = imgSrc;
            }
        }
        public async void SetImageSourceAsync(Image img, IPlaylist playlist, LaunchboxImageType type,
            LaunchboxImageCacheReq req = null, Uri uriFallback = null)
        {
            if (img != null)
            {
                var imgSrc = await FetchImage(playlist, type, req);
                if (imgSrc == null)
                    Fu.SwissArmyTools.SetImageSourceAsync(img, uriFallback, false);
                else
                    img.Source = imgSrc;
            }
        }
        #endregion

        #region PRIVATE INTERNALS (just bigbox use this format, nothing else OUTSIDE of THIS CLASS)
        private readonly string _cachePathLB;
        private readonly string _cachePathLB_AO;
        private readonly string _cachePathLB_AONAME;
        #endregion

        #region HIDDEN PRIVATE INTERNALS--games, platforms, categories, playlists
        /// <summary>
        /// Every LaunchBox image of the requested type is saved as "{key}-{n}.tif", n counting from
        /// 0, so the resolver can later pick among them at random. The image returned is the last
        /// one loaded, and it is null when nothing matched.
        /// </summary>
        private async Task<ImageSource> CacheImages(IGame game, 
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            // NOTE: It's okay if we get nulls here, because this means Launchbox doesn't have a copy of the specific image type we want.
            ImageSource imgFirst = null;
            uint count = 0;

            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;

            var nameREL = GenerateImagePathREL(game, type);
            var cacheDIR = SurmiseCachePathFromCacheRequest(req);
            if (!System.IO.Directory.Exists(cacheDIR))
                System.IO.Directory.CreateDirectory(cacheDIR);
            var pathABS = $"{cacheDIR}{nameREL}";

            foreach (var detailCurr in game.GetAllImagesWithDetails())
            {
                if (LaunchboxImageTypeComparator.IsEqual(type, detailCurr.ImageType))
                {
                    // Important: W-H tells us what size to save the thumbnail AS.
                    imgFirst = await Fu.SwissArmyTools.LoadImageAsync(new Uri(detailCurr.FilePath), width, height);

                    // Note: JPEG images have smaller file sizes than PNGs, if that's what you want... (it's never what I want)
                    Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
                }
            }

            // Custom chicanery to extract the image Clear Logos if they don't have an "official" path for it (which is the default for games)
            if (imgFirst == null && type == LaunchboxImageType.ClearLogo)
            {
                // This reads from LaunchBox's own image cache folder, not from this class's cache.
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync($"{_cachePathLB}.bbflow-Game-ClearLogo-{game.Id}", width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            return imgFirst;
        }
        /// <summary>
        /// For banners, clear logos and fanart a platform's whole image folder is cached when it
        /// exists, giving one variant per file. Device images and any other type use a single path
        /// or nothing.
        /// </summary>
        private async Task<ImageSource> CacheImages(IPlatform platform, 
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            ImageSource imgFirst = null;
            uint count = 0;

            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;

            var nameREL = GenerateImagePathREL(platform, type);
            var cacheDIR = SurmiseCachePathFromCacheRequest(req);
            if (!System.IO.Directory.Exists(cacheDIR))
                System.IO.Directory.CreateDirectory(cacheDIR);
            var pathABS = $"{cacheDIR}{nameREL}";

            System.Collections.Generic.List<string> paths = new System.Collections.Generic.List<string>(1);

            if (type == LaunchboxImageType.Banner)
            {
                var img_path_dir = platform.BannerImagesFolder;
                // A missing folder falls back to the single configured banner path.
                if (img_path_dir != null && System.IO.Directory.Exists(img_path_dir))
                    paths.AddRange(System.IO.Directory.GetFiles(img_path_dir));
                else
                    paths.Add(platform.BannerImagePath);
            }
            else if (type == LaunchboxImageType.ClearLogo)
            {
                var img_path_dir = platform.ClearLogoImagesFolder;
                if (img_path_dir != null && System.IO.Directory.Exists(img_path_dir))
                    paths.AddRange(System.IO.Directory.GetFiles(img_path_dir));
                else
                    paths.Add(SurmiseClearLogoPath(platform));
            }
            else if (type == LaunchboxImageType.Device)
            {
                paths.Add(platform.DeviceImagePath);
            }
            else if (type == LaunchboxImageType.FanartBackground)
            {
                // Fanart has no single-path fallback, so a platform without a fanart folder caches
                // nothing here.
                var img_path_dir = platform.FanartImagesFolder;
                if (img_path_dir != null && System.IO.Directory.Exists(img_path_dir))
                    paths.AddRange(System.IO.Directory.GetFiles(img_path_dir));
            }

            foreach (var imgCurr in paths)
            {
                // The file list comes from the folder unfiltered, so every file in it is loaded as
                // an image.
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync(imgCurr, width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            // Custom chicanery to extract the image Clear Logos if they don't have an "official" path for it (which is the default for games)
            if (imgFirst == null && type == LaunchboxImageType.ClearLogo)
            {
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync($"{_cachePathLB}.bbflow-PlatformOrCategoryOrPlaylist-Clear Logo-{Fu.SwissArmyTools.SanitizeFilename(platform.Name)}", width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            return imgFirst;
        }
        /// <summary>
        /// Categories and playlists have at most one source per type, so at most one variant, "-0",
        /// is written before the clear-logo fallback.
        /// </summary>
        private async Task<ImageSource> CacheImages(IPlatformCategory category, 
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            ImageSource imgFirst = null;
            uint count = 0;

            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;

            var nameREL = GenerateImagePathREL(category, type);
            var cacheDIR = SurmiseCachePathFromCacheRequest(req);
            if (!System.IO.Directory.Exists(cacheDIR))
                System.IO.Directory.CreateDirectory(cacheDIR);
            var pathABS = $"{cacheDIR}{nameREL}";

            string path = null;
            switch (type)
            {
                case LaunchboxImageType.Banner:
                    path = category.BannerImagePath; // May not exist physically - theme designer is RESPONSIBLE for this.
                    break;
                case LaunchboxImageType.ClearLogo:
                    path = SurmiseClearLogoPath(category); // (platform.ClearLogoImagePath IS A LIE!!!)
                    break;
                case LaunchboxImageType.Device:
                    path = category.DeviceImagePath;
                    break;
                case LaunchboxImageType.FanartBackground:
                    path = category.BackgroundImagePath;
                    break;
                default:
                    break;
            }

            // A path that is set but points to no file still gets loaded and saved; the result of
            // that is up to LoadImageAsync and SaveImageAsync.
            if (path != null)
            {
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync(path, width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            // Custom chicanery to extract the image Clear Logos if they don't have an "official" path for it (which is the default for games)
            if (imgFirst == null && type == LaunchboxImageType.ClearLogo)
            {
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync($"{_cachePathLB}.bbflow-Platform-Category-Clear Logo-{Fu.SwissArmyTools.SanitizeFilename(category.Name)}", width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            return imgFirst;
        }
        private async Task<ImageSource> CacheImages(IPlaylist playlist, 
            LaunchboxImageType type, LaunchboxImageCacheReq req = null)
        {
            ImageSource imgFirst = null;
            uint count = 0;

            uint width = req == null ? 0 : req.Width;
            uint height = req == null ? 0 : req.Height;

            var nameREL = GenerateImagePathREL(playlist, type);
            var cacheDIR = SurmiseCachePathFromCacheRequest(req);
            if (!System.IO.Directory.Exists(cacheDIR))
                System.IO.Directory.CreateDirectory(cacheDIR);
            var pathABS = $"{cacheDIR}{nameREL}";

            string path = null;
            switch (type)
            {
                case LaunchboxImageType.Banner:
                    path = playlist.BannerImagePath; // May not exist physically - theme designer is RESPONSIBLE for this.
                    break;
                case LaunchboxImageType.ClearLogo:
                    path = SurmiseClearLogoPath(playlist); // (playlist.ClearLogoImagePath IS A LIE!!!)
                    break;
                case LaunchboxImageType.Device:
                    path = playlist.DeviceImagePath;
                    break;
                case LaunchboxImageType.FanartBackground:
                    path = playlist.BackgroundImagePath;
                    break;
                default:
                    break;
            }

            if (path != null)
            {
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync(path, width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }

            // Custom chicanery to extract the image Clear Logos if they don't have an "official" path for it (which is the default for games)
            if (imgFirst == null && type == LaunchboxImageType.ClearLogo)
            {
                imgFirst = await Fu.SwissArmyTools.LoadImageAsync($"{_cachePathLB}.bbflow-Playlist-Clear Logo-{Fu.SwissArmyTools.SanitizeFilename(playlist.Name)}", width, height);
                Fu.SwissArmyTools.SaveImageAsync(imgFirst, $"{pathABS}-{count++}.{IMAGE_FORMAT}");
            }
            return imgFirst;
        }
        /// <summary>
        /// Games and playlists are keyed by their IDs; platforms and categories are keyed by their
        /// sanitized names, so two of them whose names sanitize alike share cache files.
        /// </summary>
        private static string GenerateImagePathREL(IGame game, LaunchboxImageType type)
        {
            if (game != null)
                return $"{game.Id}-{type.ToString()}";
            return null;
        }
        private static string GenerateImagePathREL(IPlatform platform, LaunchboxImageType type)
        {
            if (platform != null)
                return $"{Fu.SwissArmyTools.SanitizeFilename(platform.Name)}-{type.ToString()}";
            return null;
        }
        private static string GenerateImagePathREL(IPlatformCategory category, LaunchboxImageType type)
        {
            if (category != null)
                return $"{Fu.SwissArmyTools.SanitizeFilename(category.Name)}-{type.ToString()}";
            return null;
        }
        private static string GenerateImagePathREL(IPlaylist playlist, LaunchboxImageType type)
        {
            if (playlist != null)
                return $"{playlist.PlaylistId}-{type.ToString()}";
            return null;
        }

        /// <summary>
        /// A null request resolves against "Cache-0" under the theme-local root, the same folder
        /// CacheImages writes to for a null request.
        /// </summary>
        private string ResolveImagePathFULL(string pathREL, LaunchboxImageCacheReq req)
        {
            var cacheDIR = SurmiseCachePathFromCacheRequest(req);

            // If this directory exists, we've previously cached results...
            if (System.IO.Directory.Exists(cacheDIR))
            {
                // Any file whose name starts with pathREL counts as a cached variant, so
                // "{id}-ClearLogo" matches "{id}-ClearLogo-0.tif", "{id}-ClearLogo-1.tif" and so
                // on; no match, or no directory, returns null and makes the caller rebuild the
                // cache.
                var files = System.IO.Directory.GetFiles(cacheDIR, $"{pathREL}*");
                if (files.Length == 1)
                {
                    // We're either returning the actually requested image (not just first) or
                    // THE ONLY ONE AVAILABLE

                    return files[0];
                }
                else if (files.Length > 1)
                {
                    // This requires GenerateImagePathREL to be invoked WITHOUT any cache ID
                    return files[new Random(DateTime.Now.Millisecond).Next(files.Length)];
                }
            }

            return null;
        }
        private string SurmiseCachePathFromCacheRequest(LaunchboxImageCacheReq req)
        {
            // Without a root the theme-local path is used as is; with a root the add-on's name is
            // appended so that several add-ons can share one root.
            var cacheROOT = req == null || req.CacheRoot == null
                ?
                _cachePathLB_AO
                :
                $"{Fu.SwissArmyTools.ConvertUriToLocalPath(req.CacheRoot)}\\{_cachePathLB_AONAME}\\";
            // CacheID is a byte, so there are at most 256 cache folders per root; a null request
            // and an explicit ID of 0 share "Cache-0".
            uint cacheID = (uint)(req?.CacheID ?? 0);

            // Each CacheID gets its own folder so that images saved at one width and height never
            // mix with another size. With no root and CacheID 3 this gives "{theme
            // path}\LaunchboxImageCache\Cache-3\".
            return $"{cacheROOT}\\LaunchboxImageCache\\Cache-{cacheID}\\";
        }
        /// <summary>
        /// Lookup order is the current theme's clear logo, then LaunchBox's platform image folder,
        /// then platform.ClearLogoImagePath. The recursion goes at most one level deep because the
        /// inner call passes false.
        /// </summary>
        private static string SurmiseClearLogoPath(IPlatform platform, bool lookInThemeFolder = true)
        {
            if (platform != null)
            {
                // Setting lookInThemeFolder to true will cause part of this method to wind up recursively invoked-- but with it locked to "false"
                // Setting lookInThemeFolder to false will use platform.ClearLogoPath for the discovery path instead
                var url = lookInThemeFolder ?
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Themes/{PluginHelper.StateManager.BigBoxCurrentTheme}/Images/Platforms/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(platform.Name)}.png"
                    :
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Images/Platforms/{Fu.SwissArmyTools.SanitizeFilename(platform.Name)}/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(platform.Name)}.png";

                // The path mixes "/" and "\" separators; converting it to a URI and back yields a
                // local path that File.Exists can test.
                url = Fu.SwissArmyTools.ConvertPathToUri(url, false).LocalPath;

                if (!System.IO.File.Exists(url))
                {
                    if (!lookInThemeFolder)
                        return platform.ClearLogoImagePath;
                    return SurmiseClearLogoPath(platform, false);
                }

                return url;
            }

            return null;
        }
        /// <summary>
        /// Same three-step lookup as the platform overload, under "Platform Categories".
        /// </summary>
        private static string SurmiseClearLogoPath(IPlatformCategory category, bool lookInThemeFolder = true)
        {
            if (category != null)
            {
                // Setting lookInThemeFolder to true will cause part of this method to wind up recursively invoked-- but with it locked to "false"
                // Setting lookInThemeFolder to false will use category.ClearLogoPath for the discovery path instead
                var url = lookInThemeFolder ?
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Themes/{PluginHelper.StateManager.BigBoxCurrentTheme}/Images/Platform Categories/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(category.Name)}.png"
                    :
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Images/Platform Categories/{Fu.SwissArmyTools.SanitizeFilename(category.Name)}/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(category.Name)}.png";

                url = Fu.SwissArmyTools.ConvertPathToUri(url, false).LocalPath;

                if (!System.IO.File.Exists(url))
                {
                    if (!lookInThemeFolder)
                        return category.ClearLogoImagePath;
                    return SurmiseClearLogoPath(category, false);
                }

                return url;
            }

            return null;
        }
        /// <summary>
        /// Same three-step lookup as the platform overload, under "Playlists"; note that the folder
        /// is named after the playlist's name while the cache key uses its PlaylistId.
        /// </summary>
        private static string SurmiseClearLogoPath(IPlaylist playlist, bool lookInThemeFolder = true)
        {
            if (playlist != null)
            {
                // Setting lookInThemeFolder to true will cause part of this method to wind up recursively invoked-- but with it locked to "false"
                // Setting lookInThemeFolder to false will use playlist.ClearLogoPath for the discovery path instead
                var url = lookInThemeFolder ?
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Themes/{PluginHelper.StateManager.BigBoxCurrentTheme}/Images/Playlists/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(playlist.Name)}.png"
                    :
                    $"{AppDomain.CurrentDomain.BaseDirectory}/Images/Playlists/{Fu.SwissArmyTools.SanitizeFilename(playlist.Name)}/Clear Logo/{Fu.SwissArmyTools.SanitizeFilename(playlist.Name)}.png";

                url = Fu.SwissArmyTools.ConvertPathToUri(url, false).LocalPath;

                if (!System.IO.File.Exists(url))
                {
                    if (!lookInThemeFolder)
                        return playlist.ClearLogoImagePath;
                    return SurmiseClearLogoPath(playlist, false);
                }

                return url;
            }

            return null;
        }
        #endregion

        #region SINGLETON
        /// <summary>
        /// Every cache file is written and matched as TIFF; changing this leaves older files in
        /// place, and the prefix match in ResolveImagePathFULL still picks them up.
        /// </summary>
        private static readonly string IMAGE_FORMAT = "tif";
        private static readonly object SINGLETON_LOCK = new object();
        private static LaunchboxImageCache INSTANCE = null;
        #endregion
    }

    /// <summary>
    /// Width and Height give the size images are saved and loaded at, with 0 passed on when not
    /// set. CacheID picks the cache subfolder and CacheRoot replaces the theme-local root.
    /// </summary>
    internal class LaunchboxImageCacheReq
    {
        /// <summary>
        /// Requests that differ only in size must use different cache IDs, because the size itself
        /// is not part of the file name.
        /// </summary>
        public LaunchboxImageCacheReq(uint width = 0,
            uint height = 0, byte cacheID = 0, Uri cacheRoot = null)
        {
            _width = width;
            _height = height;
            _cacheID = cacheID;
            _cacheRoot = cacheRoot;
        }

        public byte CacheID { get { return _cacheID; } }
        public Uri CacheRoot { get { return _cacheRoot; } }
        public uint Height { get { return _height; } }
        public uint Width { get { return _width; } }

        #region INTERNALS
        private readonly uint _width;
        private readonly uint _height;
        private readonly byte _cacheID;
        private readonly Uri _cacheRoot;
        #endregion
    }
}
