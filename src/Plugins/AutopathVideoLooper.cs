using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using Caldafen.Bigbox.Utils.Fu;
using Caldafen.Bigbox.Controls;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins {

	/// <summary>
	/// Loops videos chosen from the current selection by searching a fixed series of roots for a
	/// matching folder or file.
	/// </summary>
	public class AutopathVideoLooper : VideoLooper, IBigBoxThemeElementPlugin {
		#region Fields & Properties
		#region Autopath
		/// <summary>
		/// Context looks up the selection itself. ContextParent looks up its parent. ContextKids
		/// plays the children: a category's platforms, a playlist's games, or a platform's own
		/// folder. Off freezes the video.
		/// </summary>
		public enum AutopathMode {
			Context,
			ContextKids,
			ContextParent,
			Off
		}

		public static readonly DependencyProperty AutopathProperty = DependencyProperty.Register(nameof(Autopath), typeof(AutopathMode), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(AutopathMode.Context, FrameworkPropertyMetadataOptions.None));
		public AutopathMode Autopath {
			get => (AutopathMode)this.GetValue(AutopathProperty);
			set => this.SetValue(AutopathProperty, value);
		}

		public static readonly DependencyProperty AllowMultipleVideosProperty = DependencyProperty.Register(nameof(AllowMultipleVideos), typeof(bool), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
		public bool AllowMultipleVideos {
			get => (bool)this.GetValue(AllowMultipleVideosProperty);
			set => this.SetValue(AllowMultipleVideosProperty, value);
		}

		public static readonly DependencyProperty AllowFallbackParentProperty = DependencyProperty.Register(nameof(AllowFallbackParent), typeof(bool), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
		public bool AllowFallbackParent {
			get => (bool)this.GetValue(AllowFallbackParentProperty);
			set => this.SetValue(AllowFallbackParentProperty, value);
		}

		/// <summary>
		/// A folder relative to AutopathRoot, searched first. Null skips that attempt.
		/// </summary>
		public static readonly DependencyProperty AutopathBaseProperty = DependencyProperty.Register(nameof(AutopathBase), typeof(string), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
		public string AutopathBase {
			get => (string)this.GetValue(AutopathBaseProperty);
			set => this.SetValue(AutopathBaseProperty, value);
		}

		public static readonly DependencyProperty AutopathRootProperty = DependencyProperty.Register(nameof(AutopathRoot), typeof(string), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
		public string AutopathRoot {
			get => (string)this.GetValue(AutopathRootProperty);
			set => this.SetValue(AutopathRootProperty, value);
		}
		#endregion

		#region Fallback
		/// <summary>
		/// Sets how many roots are searched: 1 is AutopathBase only, 2 adds the theme folder, 3
		/// adds the shared Videos folder.
		/// </summary>
		public enum FallbackMode {
			StopAfterTry1,
			StopAfterTry2,
			StopAfterTry3
		}

		public static readonly DependencyProperty FallbackProperty = DependencyProperty.Register(nameof(Fallback), typeof(FallbackMode), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(FallbackMode.StopAfterTry3, FrameworkPropertyMetadataOptions.None));
		public FallbackMode Fallback {
			get => (FallbackMode)this.GetValue(FallbackProperty);
			set => this.SetValue(FallbackProperty, value);
		}

		/// <summary>
		/// Assigned to the base path whenever a selection finds nothing. Null by default.
		/// </summary>
		public static readonly DependencyProperty FallbackPathProperty = DependencyProperty.Register(nameof(FallbackPath), typeof(Uri), typeof(AutopathVideoLooper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
		public Uri FallbackPath {
			get => (Uri)this.GetValue(FallbackPathProperty);
			set => this.SetValue(FallbackPathProperty, value);
		}
		#endregion

		#region Path
		/// <summary>
		/// The setter discards every value, so markup cannot set a path. This class assigns
		/// base.Path directly instead.
		/// </summary>
		new public Uri Path {
			get => base.Path;

			// We need to hide the protected Path so we can throw out it's value. Without this,
			// LB might try to migrate its value to the new Autopath component
			set { }
		}
		#endregion
		#endregion

		public AutopathVideoLooper() : base() {
		}

		#region IPlugin
		public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
			// When Off, the current video stays as it is and no path is recomputed.
			if (this.Autopath == AutopathMode.Off) return;  // block changes when plugin is disabled

			// A selected game takes priority over every filter type.
			if (game != null) {                             // game selected - doesn't even bother with other filters 
				this.SetPathForGame(game, platform, category, playlist);
			} 
			else if (filterType == FilterType.AllGames) {   // allgame "NIL" filter selected
				// The order matters: platform, then playlist, then category. Only the first
				// non-null one is used.
				if (platform != null) {                     
					this.SetPathForPlatform(platform, category);
				} 
				else if (playlist != null) {
					this.SetPathForPlaylist(playlist, category);
				} 
				else if (category != null) {
					this.SetPathForPlatformCategory(category);
				}
			}
			else if (filterType == FilterType.Custom) {      // not handled by LB - specific category/characters/year...
				this.SetPathForFilterNIL();
			} 
			else {                                           // other regular filter
				this.SetPathForFilter(filterType, filterValue);
			}
		}

		public bool OnDown(bool held) {
			return false;
		}

		public bool OnEnter() {
			return false;
		}
		public bool OnEscape() {
			return false;
		}
		public bool OnLeft(bool held) {
			return false;
		}
		public bool OnPageDown() {
			return false;
		}
		public bool OnPageUp() {
			return false;
		}
		public bool OnRight(bool held) {
			return false;
		}
		public bool OnUp(bool held) {
			return false;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Gets our AutopathRoot parameter if valued, otherwise it returns the default app path.
		/// </summary>
		private string GetAutopathRoot() {
			// A null or empty AutopathRoot falls back to the application's base directory.
			if (this.AutopathRoot != null && this.AutopathRoot != String.Empty) {
				return this.AutopathRoot;
			}
			else return AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Finds a video at a relative path by checking up to three override paths relative to our Assets folders.
		/// </summary>
		/// <param name="relPath">the relative path to our asset. This function looks for files and folders matching this file as well as its subsequent parents.</param>
		/// <param name="forceDir">Enforce attempts to find a folder first before trying to find a file.</param>
		private bool ProcessRelativePath(string relPath, bool forceDir = false) {
			// The folder search runs through all three roots before any file search starts, so a
			// matching folder under the shared Videos root wins over a matching file under
			// AutopathBase. With forceDir set, file names are never tried.
			bool success = ProcessRelativePathN(relPath, true);
			if (!success && !forceDir) success = ProcessRelativePathN(relPath, false);

			return success;
		}

		/// <summary>
		/// Tries one root per attempt: 1 is AutopathBase, 2 is the current theme's Videos folder, 3
		/// is the shared Videos folder. It recurses to the next attempt until one sets a playlist
		/// or attempt 3 is done, and it returns whether any attempt succeeded.
		/// </summary>
		private bool ProcessRelativePathN(string relPath, bool folder, int attempt = 1) {

			// Unwinds the current ProcessRelativePath recursion if the fallback mode stops at this attempt
			if (attempt > 1 && this.Fallback == FallbackMode.StopAfterTry1 ||
				attempt > 2 && this.Fallback == FallbackMode.StopAfterTry2) return false;

			// Tracks our up-stack success
			bool success = false;

			// Our new path that we test for file/folder validity
			// If still null after this block, we know this attempt failed and skip further below
			string newPath = null;

			//
			// Attempt 1: Try our AutopathBase if valued
			//
			if (attempt == 1 && AutopathBase != null) {
				// With AutopathBase null, attempt 1 builds no path and moves straight to attempt
				// 2. Under StopAfterTry1 that means nothing is found.
				newPath = $@"{GetAutopathRoot()}/{AutopathBase}/{relPath}";
			}

			//
			// Attempt 2: Try to the current theme's Videos folder
			//
			else if (attempt == 2) {
				IStateManager state = PluginHelper.StateManager;
				if (state != null) {
					// Without a state manager, attempt 2 builds no path and the search goes on to
					// attempt 3.
					newPath = $@"{GetAutopathRoot()}/Themes/{state.BigBoxCurrentTheme}/Videos/{relPath}";
				}
			}

			//
			// Attempt 3: Try the /LaunchBox/Videos folder
			//
			else if (attempt == 3) {
				newPath = $@"{GetAutopathRoot()}/Videos/{relPath}";
			}

			if (newPath != null) {
				// Change forward slashes to backslashes
				// If this step is not done, string replacements later fail to match
				newPath = newPath.Replace("/", "\\");

				//
				// Valid Folder
				//
				if (folder && Directory.Exists(newPath)) {
					Uri newPathUri = new Uri(newPath);
					List<Uri> newPlaylist = Controls.MediaTrackList.CreatePlaylist(newPathUri, this.GetMediumExtensions(), this.Shuffle);
					// A folder with no playable media counts as a failure, so the next root is
					// still tried.
					if (newPlaylist.Count > 0) {
						// Without AllowMultipleVideos, only the first entry of the list as
						// CreatePlaylist returned it is kept.
						if (newPlaylist.Count > 1 && !this.AllowMultipleVideos) newPlaylist.RemoveRange(1, newPlaylist.Count - 1);
						this.SetPathAndValidatedPlaylist(newPathUri, newPlaylist);
						success = true;
					}
				}

				//
				// Valid File
				//
				else if (!folder) {
					// Original file extension may be changed by media playlist checks, so strip it from our new path
					int nameEndIndex = newPath.LastIndexOfAny(new char[] { '\\', '/' }); 
					// Splits the last path segment off as a bare name so any listed extension can
					// match. For example "C:\LB\Videos\Platforms\Arcade" gives the directory
					// "C:\LB\Videos\Platforms\" and the name "Arcade".
					string newDir = newPath.Substring(0, nameEndIndex + 1);

					// Check if our directory at least exists before we bother searching
					if (Directory.Exists(newDir)) {
						string newFile = (newPath.Remove(0, nameEndIndex + 1));

						// Build list of potentially valid files - thanks StackOverflow! :D
						List<string> newPlaylist = new List<string>();
						foreach (var ext in this.GetMediumExtensions()) {
							newPlaylist.AddRange(Directory.GetFiles(newDir, $@"{newFile}.{ext}", SearchOption.TopDirectoryOnly));
							// Also collects numbered variants such as "Arcade-01.mp4" next to the
							// bare "Arcade.mp4".
							newPlaylist.AddRange(Directory.GetFiles(newDir, $@"{newFile}-??.{ext}", SearchOption.TopDirectoryOnly));
						}
						if (newPlaylist.Count > 0) {
							List<Uri> validatedPlaylist = Controls.MediaTrackList.CreatePlaylist(newPlaylist, this.GetMediumExtensions(), this.Shuffle);
							if (validatedPlaylist.Count > 0) {
								if (validatedPlaylist.Count > 1 && !this.AllowMultipleVideos) validatedPlaylist.RemoveRange(1, validatedPlaylist.Count - 1);
								// The base path is the containing directory, not the matched file.
								// The files themselves travel in the playlist.
								this.SetPathAndValidatedPlaylist(new Uri(newDir), validatedPlaylist);
								success = true;
							}
						}
					}
				}
			}

			// Recurse until success
			return success || attempt >= 3 ? success : ProcessRelativePathN(relPath, folder, ++attempt);
		}

		/// <summary>
		/// Handles a regular filter selection.
		/// </summary>
		/// <param name="type">The type of filter.</param>
		/// <param name="value">The current filter.</param>
		private void SetPathForFilter(FilterType type, string value) {
			// Tracks our up-stack success
			bool success = false;

			//
			// Filter as Parent
			//
			if (this.Autopath == AutopathMode.Context) {

				// Check if we have a valid filter video, e.g. Genre/Shooter
				success = this.ProcessRelativePath(
					$@"{type}/{SwissArmyTools.SanitizeFilename(value, '_')}"
				);
			}

			// Restore path if no success
			if (!success) base.Path = this.FallbackPath;
		}

		private void SetPathForFilterNIL() {
			// Not used for now
		}

		/// <summary>
		/// The ContextKids mode runs no lookup for games, so it always ends on FallbackPath. The
		/// game asset sits in a folder named after game.Platform, with the sanitized title as the
		/// file or folder name.
		/// </summary>
		private void SetPathForGame(IGame game, IPlatform platform, IPlatformCategory category, IPlaylist playlist) {
			// Tracks our up-stack success
			bool success = false;

			//
			// Game as Parent
			//
			if (this.Autopath == AutopathMode.Context) {

				// Look for our game asset, first by platform
				success = this.ProcessRelativePath(
					$@"{game.Platform}/{SwissArmyTools.SanitizeFilename(game.Title, '_')}"
				);

				// If still no success, then fall to parent context, but only if caller permits it
				if (!success && this.AllowFallbackParent) {

					// First to playlist parent check
					if (playlist != null) {
						// A playlist parent excludes the platform parent; the platform is checked
						// only when no playlist is selected.
						success = this.ProcessRelativePath(
							$@"Playlists/{SwissArmyTools.SanitizeFilename(playlist.Name, '_')}"
						);
					}

					// Then platform parent check
					else if (platform != null) {
						success = this.ProcessRelativePath(
							$@"Platforms/{SwissArmyTools.SanitizeFilename(platform.Name, '_')}"
						);
					}
				}
			}

			//
			// Parent as Parent
			//
			else if (this.Autopath == AutopathMode.ContextParent) {

				// First checks if in playlist parent context
				if (playlist != null) {
					success = this.ProcessRelativePath(
						$@"Playlists/{SwissArmyTools.SanitizeFilename(playlist.Name, '_')}"
					);
				}

				// Then checks for a platform parent context
				else if (platform != null) {
					success = this.ProcessRelativePath(
						$@"Platforms/{SwissArmyTools.SanitizeFilename(platform.Name, '_')}"
					);
				}

				// If no success and caller allows fallbacks, then fall to category parent context
				if (!success && this.AllowFallbackParent && category != null) {
					success = this.ProcessRelativePath(
						$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
					);
				}
			}

			// Restore path if no success
			if (!success) base.Path = this.FallbackPath;
		}

		private void SetPathForPlatform(IPlatform platform, IPlatformCategory category) {
			// Tracks our up-stack success
			bool success = false;

			//
			// Platform as Parent
			//
			if (this.Autopath == AutopathMode.Context) {

				// Check if we have a valid platform video
				success = this.ProcessRelativePath(
					$@"Platforms/{SwissArmyTools.SanitizeFilename(platform.Name, '_')}"
				);

				// If still no success, then fall to parent context, but only if caller permits it
				if (!success && this.AllowFallbackParent && category != null) {
					success = this.ProcessRelativePath(
						$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
					);
				}
			}

			//
			// Parent as Parent
			//
			else if (this.Autopath == AutopathMode.ContextParent) {

				// First tries to play a parent category
				if (category != null) {
					success = this.ProcessRelativePath(
						$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
					);
				}
			}

			//
			// xPanel-Only
			//
			else if (this.Autopath == AutopathMode.ContextKids) {

				// Check the platform subfolder only for a valid platform video
				success = this.ProcessRelativePath(
					$@"{SwissArmyTools.SanitizeFilename(platform.Name, '_')}", true
				);
			}

			// Restore path if no success
			if (!success) base.Path = this.FallbackPath;
		}

		private void SetPathForPlatformCategory(IPlatformCategory category) {
			// Tracks our up-stack success
			bool success = false;

			//
			// Category as Parent
			//
			if (this.Autopath == AutopathMode.Context) {

				// Check if we have a valid category video
				success = this.ProcessRelativePath(
					$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
				);
			}

			//
			// xPanel-Only
			// 'Category as Parent' not currently allowed for platforms
			else if (this.Autopath == AutopathMode.ContextKids) {

				// Dynamically create a list of platforms according to its groups
				List<string> mediaList = new List<string>();
				// Collects the video of every platform whose Category equals this category's name
				// exactly, in the order GetAllPlatforms returns them. This list is not trimmed by
				// AllowMultipleVideos.
				IPlatform[] platforms = PluginHelper.DataManager.GetAllPlatforms();

				foreach(IPlatform p in platforms) {
					if (p.Category == category.Name) {
						if (File.Exists(p.GetPlatformVideoPath(true, true))) {
							mediaList.Add(p.GetPlatformVideoPath(true, true));
						}
					}
				}

				// Actually sets the path reference in the base class
				this.SetPathForUris(mediaList);

				// Check if our dynamic list of platform videos has any items
				success = mediaList.Count > 0;
			}

			// Restore path if no success
			if (!success) base.Path = this.FallbackPath;
		}

		private void SetPathForPlaylist(IPlaylist playlist, IPlatformCategory category) {
			// Tracks our up-stack success
			bool success = false;

			//
			// Playlist as Parent
			//
			if (this.Autopath == AutopathMode.Context) {

				// Check if we have a valid playlist video
				success = this.ProcessRelativePath(
					$@"Playlists/{SwissArmyTools.SanitizeFilename(playlist.Name, '_')}"
				);

				// If still no success, then fall to parent context, but only if caller permits it
				if (!success && this.AllowFallbackParent && category != null) {
					success = this.ProcessRelativePath(
						$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
					);
				}
			}

			//
			// Parent as Parent
			// 'Playlist as Parent' not currently allowed for platforms
			//
			else if (this.Autopath == AutopathMode.ContextParent) {

				// First tries to play a parent category
				if (category != null) {
					success = this.ProcessRelativePath(
						$@"Platform Categories/{SwissArmyTools.SanitizeFilename(category.Name, '_')}"
					);
				}
			}

			//
			// xPanel-Only
			//
			else if (this.Autopath == AutopathMode.ContextKids) {

				// Dynamically create a list of games according to its playlist
				List<string> mediaList = new List<string>();
				// Collects each playlist game's video that exists, by the path that was checked.
				// This list is not trimmed by AllowMultipleVideos.
				IGame[] playlistGames = playlist.GetAllGames(!this.Shuffle);
				foreach (IGame game in playlistGames) {
					if (File.Exists(game.GetVideoPath(false))) {
						mediaList.Add(game.GetVideoPath(false));
					}
				}

				// Actually sets the path reference in the base class
				this.SetPathForUris(mediaList);

				// Check if our dynamic list of game videos has any items
				success = mediaList.Count > 0;
			}

			// Restore path if no success
			if (!success) base.Path = this.FallbackPath;
		}
		#endregion
	}
}
