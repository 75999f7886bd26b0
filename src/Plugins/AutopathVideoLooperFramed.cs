/*
 * Drives a framed video looper from Big Box selection changes: each selection chooses a frame
 * image, a video position and a curvature, then what plays inside the frame. Under FramePathRoot,
 * index maps for Categories, Platforms and Playlists are parsed and cached by folder path in a
 * static dictionary shared by instances. OnSelectionChanged routes each selection to a setup
 * method that calls FindFrameInfo and applies the result through SetFrameMitPos. A game then tries
 * its video, then a screenshot slideshow with music, then the fallback video; other selections try
 * their own video, then shuffled random snaps, then the fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caldafen.Bigbox.Controls;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;


namespace Caldafen.Bigbox.Plugins
{
	public class AutopathVideoLooperFramed : VideoLooperFramed, IBigBoxThemeElementPlugin
	{
		/// <summary>
		/// When true, and the global random-game-video setting is also on, a selection without its
		/// own video plays shuffled snaps from its game list instead of VideoPathFallback.
		/// </summary>
		public static readonly new DependencyProperty AllowFallbackRandomProperty =
			DependencyProperty.Register("AllowFallbackRandom", typeof (bool), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

		/// <summary>
		/// Setting this also copies the value into the base FramePath at once; the setup methods
		/// use it whenever no frame image was found for the selection.
		/// </summary>
		public static readonly new DependencyProperty DefaultFramePathProperty =
			DependencyProperty.Register("DefaultFramePath", typeof (Uri), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
					OnDefaultFramePathPropertyChanged));

		/// <summary>
		/// Like DefaultFramePath, this is pushed into the base VideoCurvature when set, and it is
		/// used whenever FindFrameInfo returns no entry.
		/// </summary>
		public static readonly new DependencyProperty DefaultVideoCurvatureProperty =
			DependencyProperty.Register("DefaultVideoCurvature", typeof (double), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None,
					OnDefaultVideoCurvaturePropertyChanged));

		/// <summary>
		/// Pushed into the base VideoPosition when set, and used whenever FindFrameInfo returns no
		/// entry.
		/// </summary>
		public static readonly new DependencyProperty DefaultVideoPositionProperty =
			DependencyProperty.Register("DefaultVideoPosition", typeof (string), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
					OnDefaultVideoPositionPropertyChanged));

		public static readonly new DependencyProperty FramePathRootProperty =
			DependencyProperty.Register("FramePathRoot", typeof (Uri), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnFramePathRootChanged));

		/// <summary>
		/// Video played stretched to fill the area when a selection has no video, no screenshots
		/// and no random snaps.
		/// </summary>
		public static readonly new DependencyProperty VideoPathFallbackProperty =
			DependencyProperty.Register("VideoPathFallback", typeof (Uri), typeof (AutopathVideoLooperFramed),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null));

		/// <summary>
		/// Maps for the current FramePathRoot; while they are null FindFrameInfo finds nothing, so
		/// the Default* properties apply.
		/// </summary>
		private FrameInfoMap _fiMapCategory;
		private FrameInfoMap _fiMapPlatform;
		private FrameInfoMap _fiMapPlaylist;
		/// <summary>
		/// Keyed by the local folder path of FramePathRoot, holding the category, platform and
		/// playlist maps in that order, so controls with the same root share parsed maps.
		/// </summary>
		private static Dictionary<string, Tuple<FrameInfoMap, FrameInfoMap, FrameInfoMap>> MAP_OF_MAPS;


		public AutopathVideoLooperFramed()
		{
			MAP_OF_MAPS = new Dictionary<string, Tuple<FrameInfoMap, FrameInfoMap, FrameInfoMap>>(1);
		}

		public new bool AllowFallbackRandom
		{
			get { return (bool) GetValue(AllowFallbackRandomProperty); }
			set { SetValue(AllowFallbackRandomProperty, value); }
		}

		public new Uri DefaultFramePath
		{
			get { return (Uri) GetValue(DefaultFramePathProperty); }
			set { SetValue(DefaultFramePathProperty, value); }
		}

		private static void OnDefaultFramePathPropertyChanged(DependencyObject dobj,
			DependencyPropertyChangedEventArgs eventArgs)
		{
			AutopathVideoLooperFramed fil = (AutopathVideoLooperFramed) dobj;
			fil.FramePath = (Uri) eventArgs.NewValue;
		}

		public new double DefaultVideoCurvature
		{
			get { return (double) GetValue(DefaultVideoCurvatureProperty); }
			set { SetValue(DefaultVideoCurvatureProperty, value); }
		}

		private static void OnDefaultVideoCurvaturePropertyChanged(DependencyObject dobj,
			DependencyPropertyChangedEventArgs eventArgs)
		{
			AutopathVideoLooperFramed fil = (AutopathVideoLooperFramed) dobj;
			fil.VideoCurvature = (double) eventArgs.NewValue;
		}

		public new string DefaultVideoPosition
		{
			get { return (string) GetValue(DefaultVideoPositionProperty); }
			set { SetValue(DefaultVideoPositionProperty, value); }
		}

		private static void OnDefaultVideoPositionPropertyChanged(DependencyObject dobj,
			DependencyPropertyChangedEventArgs eventArgs)
		{
			AutopathVideoLooperFramed fil = (AutopathVideoLooperFramed) dobj;
			fil.VideoPosition = (string) eventArgs.NewValue;
		}

		public new Uri FramePathRoot
		{
			get { return (Uri) GetValue(FramePathRootProperty); }
			set { SetValue(FramePathRootProperty, value); }
		}

		private static void OnFramePathRootChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			AutopathVideoLooperFramed fil = (AutopathVideoLooperFramed) dobj;
			Uri fpr = (Uri) eventArgs.NewValue;
			if (fpr == null)
			{
				fil._fiMapCategory = null;
				fil._fiMapPlatform = null;
				fil._fiMapPlaylist = null;
				return;
			}

			string folderPath = fpr.ConvertUriToLocalPath();
			// A folder already in the cache reuses its maps without reading the index files again.
			if (MAP_OF_MAPS.ContainsKey(folderPath))
			{
				Tuple<FrameInfoMap, FrameInfoMap, FrameInfoMap> t = MAP_OF_MAPS[folderPath];
				fil._fiMapCategory = t.Item1;
				fil._fiMapPlatform = t.Item2;
				fil._fiMapPlaylist = t.Item3;
				return;
			}

			// A missing index file gives an empty map, because ImportMap skips absent files; the
			// empty maps are still cached and simply match nothing.
			FrameInfoMap mapCategory = new FrameInfoMap($"{folderPath}\\Categories\\@INDEX.txt");
			FrameInfoMap mapPlatform = new FrameInfoMap($"{folderPath}\\Platforms\\@INDEX.txt");
			FrameInfoMap mapPlaylist = new FrameInfoMap($"{folderPath}\\Playlists\\@INDEX.txt");
			MAP_OF_MAPS[folderPath] =
				new Tuple<FrameInfoMap, FrameInfoMap, FrameInfoMap>(mapCategory, mapPlatform, mapPlaylist);
			fil._fiMapCategory = mapCategory;
			fil._fiMapPlatform = mapPlatform;
			fil._fiMapPlaylist = mapPlaylist;
		}

		/// <summary>
		/// The getter reports the looper's current path; the setter ignores its value.
		/// </summary>
		public Uri VideoPath
		{
			get { return vlooper.Path; }
			set { }
		}

		public Uri VideoPathFallback
		{
			get { return (Uri) GetValue(VideoPathFallbackProperty); }
			set { SetValue(VideoPathFallbackProperty, value); }
		}

		/// <summary>
		/// A game takes precedence over everything else; with no game and no filter, platform, then
		/// playlist, then category is tried; a search filter leaves the display unchanged, and any
		/// other filter is looked up by its type and value.
		/// </summary>
		public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform,
			IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			if (game != null)
			{
				SetupControlForGame(game, playlist);
				return;
			}

			if (filterType == FilterType.None)
			{
				if (platform != null)
				{
					SetupControlForPlatform(platform);
				}
				else if (playlist != null)
				{
					SetupControlForPlaylist(playlist);
				}
				else if (category != null)
				{
					SetupControlForPlatformCategory(category);
				}
			}
			else if (filterType != FilterType.Search)
			{
				SetupControlForFilter(filterType, filterValue);
			}
		}

		/// <summary>
		/// None of the key handlers consume input; each of them returns false.
		/// </summary>
		public bool OnDown(bool held)
		{
			return false;
		}

		public bool OnEnter()
		{
			return false;
		}

		public bool OnEscape()
		{
			return false;
		}

		public bool OnLeft(bool held)
		{
			return false;
		}

		public bool OnPageDown()
		{
			return false;
		}

		public bool OnPageUp()
		{
			return false;
		}

		public bool OnRight(bool held)
		{
			return false;
		}

		public bool OnUp(bool held)
		{
			return false;
		}

		/// <summary>
		/// Lookup order: exact key, then (with contingenciesEnabled) a PNG named after the resolved
		/// platform or category name, then the map's DEFAULT entry, then full-screen video. A null
		/// result with framePath set means that frame image with default position and curvature.
		/// </summary>
		private FrameInfo FindFrameInfo(FrameInfoMap map, string key, string relDir, out string framePath,
			bool contingenciesEnabled = true)
		{
			framePath = null;
			// A null map means FramePathRoot is unset, so callers fall back to the Default*
			// properties.
			if (map == null)
			{
				return null;
			}

			FrameInfo fiRet = map.GetFrameInfo(key);
			if (fiRet == null && contingenciesEnabled)
			{
				// Only categories and platforms get the name-based PNG step; playlists go straight
				// to the DEFAULT entry.
				if (relDir == "Categories" || relDir == "Platforms")
				{
					//aight so check if the protostring exists for 'key'...
					string derivedBaseName = relDir == "Categories"
						? AssemblyConfig_Themer.Instance.ResolvePlatformCategory(key)
						: AssemblyConfig_Themer.Instance.ResolvePlatform(key);
					// Example: if the key resolves to the name N under root R, this checks for
					// R\Platforms\N.png.
					framePath = $"{FramePathRoot}\\{relDir}\\{derivedBaseName}.png";
					framePath = new Uri(framePath).ConvertUriToLocalPath();
					if (File.Exists(framePath))
					{
						return null; //we have a protostring-based match
					}

					framePath = null;
				}

				//tho if we've made this far, if there is some kind of map of defaults, find that:
				fiRet = map.GetFrameInfoDefault();
				// With no DEFAULT entry, the static full-screen entry is returned at once and
				// skips the existence check below, so framePath stays null.
				if (fiRet == null)
				{
					return FrameInfoMap.GetFrameInfoVidFS();
				}
			}

			// An entry is returned only when its frame image exists on disk; else its path is not
			// reported either.
			if (fiRet != null)
			{
				// fiRet.Path is relative to the subfolder named by relDir.
				framePath = $"{FramePathRoot}\\{relDir}\\{fiRet.Path}";
				framePath = new Uri(framePath).ConvertUriToLocalPath();
				if (File.Exists(framePath))
				{
					return fiRet;
				}
				framePath = null;
			}

			return null;
		}

		private void SetupControlForFilter(FilterType filterType, string filterValue)
		{
			//NOTE: same as key-by-category-by-name, but specialized:
			LaunchboxData.GameListInfo gli = LaunchboxData.Instance.GetGameListInfo(filterType, filterValue);
			// A filter has no frame entry and no direct video path, so the default frame, position
			// and curvature apply, and only random snaps or the fallback can play.
			SetupControlForPlatformOrCategoryOrPlaylistOrFilter(null, null, null, gli);
		}

		private void SetupControlForGame(IGame game, IPlaylist playlist)
		{
			string frameName;
			// The first pass turns the fallbacks off, so only an exact platform entry counts; if
			// it fails, a playlist shown with platforms is tried with fallbacks, and otherwise the
			// platform is tried again with them.
			FrameInfo fi = FindFrameInfo(_fiMapPlatform, game.Platform, "Platforms", out frameName, false);
			if (fi == null)
			{
				if (playlist != null && playlist.IncludeWithPlatforms)
				{
					fi = FindFrameInfo(_fiMapPlaylist, playlist.Name, "Playlists", out frameName);
				}
				else
				{
					fi = FindFrameInfo(_fiMapPlatform, game.Platform, "Platforms", out frameName);
				}
			}

			// frameName is set only when an image exists, so null means DefaultFramePath; fi can
			// be null while frameName is set (a name-based PNG match), which gives that frame with
			// the default position and curvature.
			Uri tFramePath = frameName == null ? DefaultFramePath : new Uri(frameName);
			string videoPos = fi == null ? DefaultVideoPosition : fi.VPos;
			double crtCurve = fi == null ? DefaultVideoCurvature : fi.CrtC;
			SetFrameMitPos(tFramePath, videoPos, crtCurve);
			// Music left from an earlier screenshot slideshow is stopped before new content is
			// chosen.
			mtAudioTrack.Stop();
			mtAudioTrack.Source = null;
			vlooper.Stretch = Stretch.None;
			string path = game.GetVideoPath(BigboxSettings.Instance.Video.PrioritizeGameThemeVideos);
			if (path != null && File.Exists(path))
			{
				vlooper.Path = path.ConvertPathToUri(false);
				// While a video plays, the screenshot overlay gets a null playlist.
				ilooperOverlay.CreatePlaylist(null);
				return;
			}

			// Without a video, the game's screenshots run as a slideshow with its music, and the
			// looper path is cleared.
			Uri[] pics = FindGameScreenshotPaths(game);
			if (pics != null && pics.Length > 0)
			{
				ilooperOverlay.CreatePlaylist(pics);
				string musicPath = game.GetMusicPath();
				if (musicPath != null && File.Exists(musicPath))
				{
					mtAudioTrack.Source = musicPath.ConvertPathToUri(false);
					mtAudioTrack.Play();
				}

				vlooper.Path = null;
				return;
			}

			// With neither a video nor screenshots, the fallback video is stretched to fill the
			// area instead of keeping its natural size.
			ilooperOverlay.CreatePlaylist(null);
			vlooper.Path = VideoPathFallback;
			vlooper.Stretch = Stretch.Fill;
		}

		/// <summary>
		/// The platform, category and playlist setups differ only in which map, subfolder and game
		/// list they pass on.
		/// </summary>
		private void SetupControlForPlatform(IPlatform platform)
		{
			string frameName;
			FrameInfo fi = FindFrameInfo(_fiMapPlatform, platform.Name, "Platforms", out frameName);
			SetupControlForPlatformOrCategoryOrPlaylistOrFilter(fi, frameName,
				platform.GetPlatformVideoPath(BigboxSettings.Instance.Video.UseRandomGameVideosForMissingPlat,
					true), LaunchboxData.Instance.GetGameListInfo(platform));
		}

		private void SetupControlForPlatformCategory(IPlatformCategory category)
		{
			string frameName;
			FrameInfo fi = FindFrameInfo(_fiMapCategory, category.Name, "Categories", out frameName);
			SetupControlForPlatformOrCategoryOrPlaylistOrFilter(fi, frameName,
				category.GetPlatformVideoPath(BigboxSettings.Instance.Video.UseRandomGameVideosForMissingPlat,
					true), LaunchboxData.Instance.GetGameListInfo(category));
		}

		private void SetupControlForPlaylist(IPlaylist playlist)
		{
			string frameName;
			FrameInfo fi = FindFrameInfo(_fiMapPlaylist, playlist.Name, "Playlists", out frameName);
			SetupControlForPlatformOrCategoryOrPlaylistOrFilter(fi, frameName,
				playlist.GetPlatformVideoPath(BigboxSettings.Instance.Video.UseRandomGameVideosForMissingPlat,
					true), LaunchboxData.Instance.GetGameListInfo(playlist));
		}

		/// <summary>
		/// Shared tail for non-game selections: it applies the frame, then plays the first of these
		/// that is available: an existing vpath at natural size, shuffled random snaps, or the
		/// fallback video stretched to fill.
		/// </summary>
		private void SetupControlForPlatformOrCategoryOrPlaylistOrFilter(FrameInfo fi, string framePathThatWasFound,
			string vpath, LaunchboxData.GameListInfo gli)
		{
			Uri tFramePath = framePathThatWasFound == null ? DefaultFramePath : new Uri(framePathThatWasFound);
			string videoPos = fi == null ? DefaultVideoPosition : fi.VPos;
			double crtCurve = fi == null ? DefaultVideoCurvature : fi.CrtC;

			SetFrameMitPos(tFramePath, videoPos, crtCurve);
			vlooper.Stretch = Stretch.None;
			if (vpath != null && File.Exists(vpath))
			{
				vlooper.Path = vpath.ConvertPathToUri(false);
				return;
			}

			// Both the per-control flag and the global setting must be on, and the game list must
			// hold at least one snap.
			if (AllowFallbackRandom && BigboxSettings.Instance.Video.UseRandomGameVideosForMissingPlat &&
				gli != null && gli.RandomVidSnaps.Length > 0)
			{
				//randomly play games below this filter/etc w/so they look somewhat different each time...
				Random rnd = new Random();
				// Sorting by fresh random keys shuffles the array; for example, three snaps can
				// come out in any of six orders.
				Uri[] newPathAry = gli.RandomVidSnaps.OrderBy(x => rnd.Next()).ToArray();
				vlooper.SetPath(newPathAry); //SetPath() will only USE this if it's different from previous...
				return;
			}

			vlooper.Path = VideoPathFallback;
			vlooper.Stretch = Stretch.Fill;
		}

		/// <summary>
		/// Collects at most seven screenshots: the last title, select, game over and high-score
		/// image seen, and the first three gameplay images.
		/// </summary>
		private Uri[] FindGameScreenshotPaths(IGame game)
		{
			string imgTitle = null;
			string imgSelect = null;
			string imgGameplay1 = null;
			string imgGameplay2 = null;
			string imgGameplay3 = null;
			string imgGameOver = null;
			string imgHighScores = null;
			foreach (ImageDetails det in game.GetAllImagesWithDetails())
			{
				string filePath = det.FilePath;
				switch (det.ImageType)
				{
					case "Screenshot - Game Title":
						imgTitle = filePath;
						break;
					case "Screenshot - Game Select":
						imgSelect = filePath;
						break;
					case "Screenshot - Game Over":
						imgGameOver = filePath;
						break;
					case "Screenshot - High Scores":
						imgHighScores = filePath;
						break;
					//ORDER HERE MATTERS!!!
					case "Screenshot - Gameplay":
						if (imgGameplay1 == null)
						{
							imgGameplay1 = filePath;
						}
						else if (imgGameplay2 == null)
						{
							imgGameplay2 = filePath;
						}
						else if (imgGameplay3 == null)
						{
							imgGameplay3 = filePath;
						}

						break;
				}
			}

			//want these in THIS order...
			List<Uri> retLst = new List<Uri>();
			// The result is ordered title, select, gameplay 1 to 3, game over, high scores;
			// missing images are skipped, so the array can be empty, which callers check.
			if (imgTitle != null)
			{
				retLst.Add(imgTitle.ConvertPathToUri(false));
			}

			if (imgSelect != null)
			{
				retLst.Add(imgSelect.ConvertPathToUri(false));
			}

			if (imgGameplay1 != null)
			{
				retLst.Add(imgGameplay1.ConvertPathToUri(false));
			}

			if (imgGameplay2 != null)
			{
				retLst.Add(imgGameplay2.ConvertPathToUri(false));
			}

			if (imgGameplay3 != null)
			{
				retLst.Add(imgGameplay3.ConvertPathToUri(false));
			}

			if (imgGameOver != null)
			{
				retLst.Add(imgGameOver.ConvertPathToUri(false));
			}

			if (imgHighScores != null)
			{
				retLst.Add(imgHighScores.ConvertPathToUri(false));
			}

			return retLst.ToArray();
		}

		/// <summary>
		/// Immutable entry from one index line: an image path relative to its subfolder, a video
		/// position string and a curvature.
		/// </summary>
		private class FrameInfo
		{
			private readonly double _crtCurve;
			private readonly string _frameName;
			private readonly string _framePath;
			private readonly string _videoPos;

			public FrameInfo(string name, string path, string vpos, string crtc = null)
			{
				_frameName = name;
				_framePath = path;
				_videoPos = vpos;
				// A null or unparsable curvature becomes 0.0; the decimal point is '.' on any
				// system culture, as for the video position.
				if (!double.TryParse(crtc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _crtCurve))
				{
					_crtCurve = 0.0;
				}
			}

			public double CrtC
			{
				get { return _crtCurve; }
			}

			public string Name
			{
				get { return _frameName; }
			}

			public string Path
			{
				get { return _framePath; }
			}

			public string VPos
			{
				get { return _videoPos; }
			}
		}

		private class FrameInfoMap
		{
			/// <summary>
			/// Fields on a line are separated by the three-character token |#|.
			/// </summary>
			private static readonly string[] LINETOK_DELIMITERS = new string[] {"|#|"};

			/// <summary>
			/// Returned when neither the key nor DEFAULT matches: it has no image path, position
			/// 0,0,0,0 and curvature 0.0.
			/// </summary>
			private static readonly FrameInfo FRAME_INFO_VIDEOFS =
				new FrameInfo(null, null, "0,0,0,0", null);

			private static readonly string FRAME_INFO_DEFAULT_NAME = "DEFAULT";
			private readonly Dictionary<string, FrameInfo> _map = new Dictionary<string, FrameInfo>();

			public FrameInfoMap(string mapDefinitionFilename)
			{
				ImportMap(mapDefinitionFilename);
			}

			public FrameInfo GetFrameInfo(string name)
			{
				// Lookups are exact and case-sensitive, because the dictionary uses the default
				// string comparer.
				if (name == null || !_map.ContainsKey(name))
				{
					return null;
				}

				return _map[name];
			}

			public FrameInfo GetFrameInfoDefault()
			{
				return GetFrameInfo(FRAME_INFO_DEFAULT_NAME);
			}

			public static FrameInfo GetFrameInfoVidFS()
			{
				return FRAME_INFO_VIDEOFS;
			}

			/// <summary>
			/// Line format: path |#| position[:curvature] |#| name |#| alias; lines starting with #
			/// are skipped, as are lines without exactly four fields.
			/// </summary>
			private void ImportMap(string mapDefinitionFilename)
			{
				if (File.Exists(mapDefinitionFilename))
				{
					using (TextReader tr = new StreamReader(mapDefinitionFilename))
					{
						string line;
						while ((line = tr.ReadLine()) != null)
						{
							if (!line.StartsWith("#"))
							{
								string[] toks = line.Split(LINETOK_DELIMITERS, StringSplitOptions.None);
								if (toks.Length == 4)
								{
									string framePath = toks[0].Trim();

									//note: vpos,crt
									string vpos = null;
									string crt = null;
									// Example: "0,0,0,0:0.2" gives position "0,0,0,0" and
									// curvature "0.2"; with no colon the curvature stays null, and
									// with two or more colons it is dropped.
									string[] vTmpAry = toks[1].Trim().Split(new char[] {':'});
									if (vTmpAry.Length > 0)
									{
										vpos = vTmpAry[0].Trim();
										if (vTmpAry.Length == 2)
										{
											crt = vTmpAry[1].Trim();
										}
									}

									string name1 = toks[2].Trim();
									string name2 = toks[3].Trim();
									// A later line with the same name replaces the earlier entry.
									_map[name1] = new FrameInfo(name1, framePath, vpos, crt);
									// The alias is skipped when it is empty or DEFAULT, so only
									// the name field can define the DEFAULT entry.
									if (name2.Length > 0 && name2 != FRAME_INFO_DEFAULT_NAME)
									{
										_map[name2] = new FrameInfo(name2, framePath, vpos, crt);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
