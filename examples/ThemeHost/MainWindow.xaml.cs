/*
 * Plays BigBox's part for one window. It starts in the platforms view, which lists the platforms
 * and then every playlist shown with them. Enter opens a fresh games view for the selected entry,
 * and Escape goes back to the platform index it remembered, or closes the window. Show sets the
 * panel, its items and the index together, and Select then uses that shared state. Select passes
 * each selection to every element's OnSelectionChanged and to every wheel's ViewSelection. Each
 * key goes first to every element, and the host moves only when none of them claims the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caldafen.Bigbox.Plugins;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace ThemeHost
{
    /// <summary>
    /// Does BigBox's part: it keeps a selection in the view shown, tells that view's elements of
    /// every move, and hands them each key first.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One selectable item of a view, with the arguments BigBox passes for it.
        /// </summary>
        private sealed class Selection
        {
            /// <summary>
            /// For platforms and playlists this is the name, and for games it is the game Id.
            /// Wheels get this value as their ViewSelection.
            /// </summary>
            public string Id;
            public FilterType FilterType;
            public string FilterValue;
            public IPlatform Platform;
            public IPlatformCategory Category;
            public IPlaylist Playlist;
            public IGame Game;
        }

        /// <summary>
        /// The panel whose children count as the current view's elements.
        /// </summary>
        private Panel _view;
        private List<Selection> _items;
        private int _index;
        /// <summary>
        /// The platforms-view index saved on Enter, so Escape can bring back the same entry.
        /// </summary>
        private int _platformIndex;

        public MainWindow()
        {
            InitializeComponent();
            KeyDown += OnKeyDown;
            // Waits for Loaded so the platform view's elements exist before the first selection
            // reaches them.
            Loaded += (o, e) => Show(platformsView, PlatformsViewItems(), 0);
        }

        /// <summary>
        /// Reads _view's children again on each use, so it always gives the elements of the view
        /// shown now.
        /// </summary>
        private IEnumerable<IBigBoxThemeElementPlugin> Elements => _view.Children.OfType<IBigBoxThemeElementPlugin>();

        /// <summary>
        /// Builds the list in data order, platforms first and then playlists. With HostData that
        /// gives the three platforms, then Shooters. A category name that matches nothing leaves
        /// Category null.
        /// </summary>
        private static List<Selection> PlatformsViewItems()
        {
            var data = PluginHelper.DataManager;
            var items = data.GetAllPlatforms()
                .Select(p => new Selection { Id = p.Name, FilterType = FilterType.Platform, FilterValue = p.Name, Platform = p, Category = data.GetPlatformCategoryByName(p.Category) })
                .ToList();
            items.AddRange(data.GetAllPlaylists().Where(p => p.IncludeWithPlatforms)
                .Select(p => new Selection { Id = p.Name, FilterType = FilterType.NormalPlaylist, FilterValue = p.Name, Playlist = p, Category = data.GetPlatformCategoryByName(p.Category) }));
            return items;
        }

        private static List<Selection> GamesViewItems(Selection list)
        {
            // A playlist keeps its own order and hides nothing. A platform drops hidden games but
            // keeps broken ones, so Super Nintendo gives only Sky Racer.
            IGame[] games = list.Playlist != null ? list.Playlist.GetAllGames(false) : list.Platform.GetAllGames(false, true);
            return games
                .Select(g => new Selection { Id = g.Id, FilterType = FilterType.Platform, FilterValue = list.FilterValue, Platform = list.Platform, Category = list.Category, Playlist = list.Playlist, Game = g })
                .ToList();
        }

        private void Show(Panel view, List<Selection> items, int index)
        {
            // Only the platforms view is switched on and off. A games view lives inside gamesHost,
            // and that content is cleared when going back, so the old GamesView and its elements
            // are dropped.
            platformsView.Visibility = view == platformsView ? Visibility.Visible : Visibility.Collapsed;
            if (view == platformsView)
            {
                gamesHost.Content = null;
            }
            _view = view;
            _items = items;
            Select(index);
        }

        private void Select(int index)
        {
            // An empty list, such as a platform with no games, sends no notification and leaves
            // _index as it was.
            if (_items.Count == 0)
            {
                return;
            }
            // Clamps rather than wraps. With 4 items, index -1 becomes 0 and index 8 becomes 3.
            _index = Math.Max(0, Math.Min(_items.Count - 1, index));
            Selection s = _items[_index];
            foreach (var element in Elements)
            {
                element.OnSelectionChanged(s.FilterType, s.FilterValue, s.Platform, s.Category, s.Playlist, s.Game);
            }
            // A theme binds each wheel's ViewSelection to the id of the view's selected item.
            foreach (var wheel in _view.Children.OfType<AbstractWheelShadowList>())
            {
                wheel.ViewSelection = s.Id;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Every element hears the key; one that answers true keeps it from the host.
            Func<IBigBoxThemeElementPlugin, bool> handler = e.Key switch
            {
                Key.Up => p => p.OnUp(e.IsRepeat),
                Key.Down => p => p.OnDown(e.IsRepeat),
                Key.Left => p => p.OnLeft(e.IsRepeat),
                Key.Right => p => p.OnRight(e.IsRepeat),
                Key.PageUp => p => p.OnPageUp(),
                Key.PageDown => p => p.OnPageDown(),
                Key.Enter => p => p.OnEnter(),
                Key.Escape => p => p.OnEscape(),
                _ => null
            };
            // Keys outside the map stay unhandled, so WPF still handles them as usual.
            if (handler == null)
            {
                return;
            }
            // Marks the key handled even when neither an element nor the host acts on it.
            e.Handled = true;
            // ToList calls every element before Any checks the results. Without it, Any would stop
            // at the first true and later elements would never hear the key.
            if (Elements.Select(handler).ToList().Any(kept => kept))
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up: case Key.Left: Select(_index - 1); break;
                case Key.Down: case Key.Right: Select(_index + 1); break;
                // Page keys jump five items. Select clamps the result, so from index 1 of 4 items
                // PageDown lands on 3.
                case Key.PageUp: Select(_index - 5); break;
                case Key.PageDown: Select(_index + 5); break;
                case Key.Enter:
                    // Enter does nothing in a games view.
                    if (_view == platformsView)
                    {
                        // Saved before Show, because Show resets _index to the first game.
                        _platformIndex = _index;
                        var games = new GamesView();
                        gamesHost.Content = games;
                        Show(games.Elements, GamesViewItems(_items[_index]), 0);
                    }
                    break;
                case Key.Escape:
                    if (_view != platformsView)
                    {
                        // Rebuilds the platforms list, and Select clamps the saved index to its
                        // new length.
                        Show(platformsView, PlatformsViewItems(), _platformIndex);
                    }
                    else
                    {
                        Close();
                    }
                    break;
            }
        }
    }
}
