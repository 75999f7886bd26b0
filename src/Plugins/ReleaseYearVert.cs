/*
 * Vertical text block that shows a release year for the current Big Box selection.
 * OnSelectionChanged takes the game's release date, else the platform's; if neither has one and
 * GuessYear is set, it asks LaunchboxData for a GameListInfo and uses its DateLongestAgo. The year
 * goes into Text, or TextIfNoYear when no date was found. All navigation callbacks return false.
 */
using System;
using System.Windows;
using Caldafen.Bigbox.Utils.Db;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins {
    public class ReleaseYearVert : Controls.VerticalTextBlock, IBigBoxThemeElementPlugin {
        #region DEPENDENCY PROPERTY: GuessYear
        /// <summary>
        /// Defaults to false, so the game-list fallback is off unless a theme sets it.
        /// </summary>
        public static readonly DependencyProperty GuessYearProperty = DependencyProperty.Register(
        nameof(GuessYear), typeof (bool), typeof (ReleaseYearVert), new FrameworkPropertyMetadata(
        false, FrameworkPropertyMetadataOptions.None, null));
        public bool GuessYear {
            get {
                return (bool) GetValue(GuessYearProperty);
            }
            set {
                SetValue(GuessYearProperty, value);
            }
        }
        #endregion

        #region DEPENDENCY PROPERTY: TextIfNoYear
        /// <summary>
        /// Defaults to an empty string, so nothing is shown when no year is found unless a theme
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty TextIfNoYearProperty = DependencyProperty.Register(
        nameof(TextIfNoYear), typeof(string), typeof(ReleaseYearVert), new FrameworkPropertyMetadata(
        string.Empty, FrameworkPropertyMetadataOptions.None, null));
        public string TextIfNoYear {
            get {
                return (string) GetValue(TextIfNoYearProperty);
            }
            set {
                SetValue(TextIfNoYearProperty, value);
            }
        }
        #endregion

        #region IBigBoxThemeElementPlugin
        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
            DateTime? release = null;

            if (game != null) {
                release = game.ReleaseDate;
            }
            else if (platform != null) {
                release = platform.ReleaseDate;
            }

            // The fallback ignores the game: a game without a release date is looked up through
            // the platform, playlist, category or filter passed with it, in that order, and
            // FilterType.None with none of these leaves release null.
            if (release == null && GuessYear == true) {
                LaunchboxData.GameListInfo glInfo = null;
                if (platform != null) {
                    glInfo = LaunchboxData.Instance.GetGameListInfo(platform);
                }
                else if (playlist != null) {
                    glInfo = LaunchboxData.Instance.GetGameListInfo(playlist);
                }
                else if (category != null) {
                    glInfo = LaunchboxData.Instance.GetGameListInfo(category);
                }
                else if(filterType != FilterType.None) {
                    glInfo = LaunchboxData.Instance.GetGameListInfo(filterType, filterValue);
                }

                // A null glInfo, or one without DateLongestAgo, leaves release null.
                release = glInfo?.DateLongestAgo;
            }

            this.Text = release == null ? this.TextIfNoYear : release.Value.Year.ToString();
        }

        public bool OnDown(bool held) { return false; }
        public bool OnEnter() { return false; }
        public bool OnEscape() { return false; }
        public bool OnLeft(bool held) { return false; }
        public bool OnPageDown() { return false; }
        public bool OnPageUp() { return false; }
        public bool OnRight(bool held) { return false; }
        public bool OnUp(bool held) { return false; }
        #endregion
    }
}
