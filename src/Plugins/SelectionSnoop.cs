/*
 * Exposes the current Big Box selection as bindable properties. Each OnSelectionChanged call
 * stores the filter type and value, works out the active game, platform, category and playlist,
 * and, when no game is selected, builds a GameListInfo snapshot, with every property setter
 * raising PropertyChanged. The nested GameListInfo copies LaunchboxData's counts and resolves its
 * last- and most-played game IDs into IGame objects through PluginHelper.DataManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Caldafen.Bigbox.Utils.Db;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;
using PluginHelper = Unbroken.LaunchBox.Plugins.PluginHelper;

namespace Caldafen.Bigbox.Plugins {
    public class SelectionSnoop : FrameworkElement, IBigBoxThemeElementPlugin, INotifyPropertyChanged {
        #region PROPERTIES (NOTIFY)
        /// <summary>
        /// Each Active* setter below is private and raises PropertyChanged on every assignment,
        /// even when the value is unchanged, so bindings refresh once per selection change.
        /// </summary>
        private FilterType _activeFilterType;
        public FilterType ActiveFilterType {
            get { return _activeFilterType; }
            private set {
                _activeFilterType = value;
                this.NotifyPropertyChanged("ActiveFilterType");
            }
        }

        private string _activeFilterValue;
        public string ActiveFilterValue {
            get { return _activeFilterValue; }
            private set {
                _activeFilterValue = value;
                this.NotifyPropertyChanged("ActiveFilterValue");
            }
        }

        private IGame _activeGame;
        public IGame ActiveGame {
            get { return _activeGame; }
            private set {
                _activeGame = value;
                this.NotifyPropertyChanged("ActiveGame");
            }
        }

        private IPlatform _activePlatform;
        public IPlatform ActivePlatform {
            get { return _activePlatform; }
            private set {
                _activePlatform = value;
                this.NotifyPropertyChanged("ActivePlatform");
            }
        }

        private IPlatformCategory _activePlatformCategory;
        public IPlatformCategory ActivePlatformCategory {
            get { return _activePlatformCategory; }
            private set {
                _activePlatformCategory = value;
                this.NotifyPropertyChanged("ActivePlatformCategory");
            }
        }

        private IPlaylist _activePlaylist;
        public IPlaylist ActivePlaylist {
            get { return _activePlaylist; }
            private set {
                _activePlaylist = value;
                this.NotifyPropertyChanged("ActivePlaylist");
            }
        }

        private GameListInfo _activeSelectionGameListInfo;
        public GameListInfo ActiveSelectionGameListInfo {
            get { return _activeSelectionGameListInfo; }
            private set {
                _activeSelectionGameListInfo = value;
                this.NotifyPropertyChanged("ActiveSelectionGameListInfo");
            }
        }
        #endregion
        #region METHODS OF INTEREST
        /// <summary>
        /// Setters fire one at a time, so a subscriber reacting to one property may briefly see the
        /// others still holding the previous selection's values.
        /// </summary>
        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
            this.ActiveFilterType = filterType;
            this.ActiveFilterValue = filterValue;

            Utils.Db.LaunchboxData.GameListInfo newGameCountInfo = null;

            // For a game, platform and category are derived from it, the playlist is cleared, and
            // no game-list info is fetched, so ActiveSelectionGameListInfo ends up null.
            if (game != null)  {
                this.ActiveGame             = game;
                this.ActivePlatform         = LaunchboxData.Instance.GetPlatform(game);
                // Reads the ActivePlatform assigned just above, so these two lines must stay in
                // this order.
                this.ActivePlatformCategory = LaunchboxData.Instance.GetPlatformCategory(this.ActivePlatform);
                this.ActivePlaylist         = null;
            }
            else {
                this.ActiveGame             = null;
                // Without a game, the first non-null of platform, playlist and category wins; the
                // chosen one also decides the category and the source of list info.
                if (platform != null) {
                    this.ActivePlatform         = platform;
                    this.ActivePlatformCategory = LaunchboxData.Instance.GetPlatformCategory(this.ActivePlatform);
                    this.ActivePlaylist         = null;
                    newGameCountInfo            = LaunchboxData.Instance.GetGameListInfo(platform);
                }
                else if (playlist != null) {
                    this.ActivePlatform         = null;
                    // For a playlist, the category comes from the playlist itself and no platform
                    // is set.
                    this.ActivePlatformCategory = LaunchboxData.Instance.GetPlatformCategory(playlist);
                    this.ActivePlaylist         = playlist;
                    newGameCountInfo            = LaunchboxData.Instance.GetGameListInfo(playlist);
                }
                else if (category != null) {
                    this.ActivePlatform         = null;
                    this.ActivePlatformCategory = category;
                    this.ActivePlaylist         = null;

                    newGameCountInfo = LaunchboxData.Instance.GetGameListInfo(category);
                }
                else {
                    this.ActivePlatform         = null;
                    this.ActivePlatformCategory = null;
                    this.ActivePlaylist         = null;
                    // Nothing specific is selected, so the list info comes from the filter type
                    // and value alone; this call is made even when filterType is None.
                    newGameCountInfo = LaunchboxData.Instance.GetGameListInfo(filterType, filterValue);
                }
            }

            // Wraps LaunchboxData's result in the nested GameListInfo, which resolves the last-
            // and most-played IDs to IGame objects at this point; set last, after the other
            // properties.
            this.ActiveSelectionGameListInfo = newGameCountInfo == null
            ? null
            : new GameListInfo(newGameCountInfo.GamesAvailable,
                               newGameCountInfo.GamesCompleted,
                               newGameCountInfo.GamePlayedLast,
                               newGameCountInfo.GamePlayedMost,
                               newGameCountInfo.StarRatingsAvg,
                               newGameCountInfo.StarRatingsNum,
                               newGameCountInfo.DateLongestAgo
                               );
        }
        #endregion
        #region OTHER BS (INTERFACE-RELATED, ETC.)
        /// <summary>
        /// All navigation callbacks return false; the element only reacts to selection changes.
        /// </summary>
        public bool OnPageUp()   { return false; }
        public bool OnPageDown() { return false; }
        public bool OnUp(bool held) { return false; }
        public bool OnDown(bool held) { return false; }
        public bool OnLeft(bool held) { return false; }
        public bool OnRight(bool held) { return false; }
        public bool OnEnter() { return false; }
        public bool OnEscape() { return false; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no one is subscribed; otherwise it reuses one PropertyChangedEventArgs
        /// per property name, creating it on the first notification for that name.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName) {
            if (this.PropertyChanged != null && this._pceArgsCache != null) {
                if (!this._pceArgsCache.ContainsKey(propertyName)) { this._pceArgsCache[propertyName] = new PropertyChangedEventArgs(propertyName); }
                this.PropertyChanged.Invoke(this, this._pceArgsCache[propertyName]);
            }
        }
        private readonly Dictionary<string, PropertyChangedEventArgs> _pceArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        #endregion

        #region INNER / NESTED // classes

        /// <summary>
        /// Read-only snapshot of list statistics: game counts, rating average and number,
        /// DateLongestAgo and the two games, all fixed at construction.
        /// </summary>
        public class GameListInfo {
            private readonly int      _gamesAvailable;
            private readonly int      _gamesCompleted;
            private readonly IGame    _gamePlayedLast;
            private readonly IGame    _gamePlayedMost;
            private readonly double   _starRatingsAvg;
            private readonly int      _starRatingsNum;
            private readonly DateTime? _dateLongestAgo;

            /// <summary>
            /// gamePlayedLast and gamePlayedMost are game IDs, resolved here with GetGameById; the
            /// snapshot keeps the IGame results, not the IDs.
            /// </summary>
            public GameListInfo(int gamesAvailable, int gamesCompleted, string gamePlayedLast, string gamePlayedMost, double starRatingsAvg, int starRatingsNum, DateTime? dateLongestAgo) {
                this._gamesAvailable = gamesAvailable;
                this._gamesCompleted = gamesCompleted;
                this._gamePlayedLast = PluginHelper.DataManager.GetGameById(gamePlayedLast);
                this._gamePlayedMost = PluginHelper.DataManager.GetGameById(gamePlayedMost);
                this._starRatingsAvg = starRatingsAvg;
                this._starRatingsNum = starRatingsNum;
                this._dateLongestAgo = dateLongestAgo;
            }

            public int    GamesAvailable    { get { return this._gamesAvailable; }    }
            public int    GamesCompleted    { get { return this._gamesCompleted; }    }
            public IGame  GamePlayedLast    { get { return this._gamePlayedLast; }    }
            public IGame  GamePlayedMost    { get { return this._gamePlayedMost; }    }
            public double StarRatingsAvg    { get { return this._starRatingsAvg; }    }
            public int    StarRatingsNum    { get { return this._starRatingsNum; }    }
            public DateTime? DateLongestAgo { get { return this._dateLongestAgo; } }
        }
        #endregion
    }
}
