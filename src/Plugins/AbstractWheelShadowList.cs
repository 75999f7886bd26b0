/*
 * Provides a BigBox theme list control that fills itself once with games, platforms or playlists,
 * sorts them by a derived key, and draws each row through an item template generated for the
 * current display mode. The host calls OnSelectionChanged to populate Items and _mapId2LIT, and
 * the ViewSelection property then selects a row by its id. DisplayModeOrder parses a
 * comma-separated list of DisplayModes into _dmOrdered. Page up and page down step
 * _dmCycleIteratorPosition through that list, raise Transition and rebuild the template. Icon
 * modes use nested Grid subclasses that look up the game, platform or playlist for their bound Id
 * and load a named button image beside the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using System.Windows.Data;
using Caldafen.Bigbox.Controls;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;
using System.Windows.Media;

namespace Caldafen.Bigbox.Plugins
{
	/// <summary>
	/// Wheel component with some limited shadow scroll effects.
	/// </summary>
	public abstract class AbstractWheelShadowList :
		ListBox,
		IBigBoxThemeElementPlugin,
		IContainerTransitionable
	{
		// Item style.
		public static readonly DependencyProperty ItemFontFamilyProperty = DependencyProperty.Register("ItemFontFamily", typeof(FontFamily), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemFontFamilyPropertyChanged)));
		/// <summary>
		/// Defaults to 12.0, the same default as LiTemplate_TextIcon.FontSize, so text-only and
		/// icon modes start at the same size.
		/// </summary>
		public static readonly DependencyProperty ItemFontSizeProperty = DependencyProperty.Register("ItemFontSize", typeof(double), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(12.0, new PropertyChangedCallback(OnItemFontSizePropertyChanged)));
		public static readonly DependencyProperty ItemFontWeightProperty = DependencyProperty.Register("ItemFontWeight", typeof(System.Windows.FontWeight), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(System.Windows.FontWeights.Normal, new PropertyChangedCallback(OnItemFontWeightPropertyChanged)));
		public static readonly DependencyProperty ItemHorizontalAlignmentProperty = DependencyProperty.Register("ItemHorizontalAlignment", typeof(System.Windows.HorizontalAlignment), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(System.Windows.HorizontalAlignment.Left, new PropertyChangedCallback(OnItemHorizontalAlignmentPropertyChanged)));
		/// <summary>
		/// Defaults to 0.0, and LiTemplate_TextIcon collapses its image at any height of zero or
		/// less, so icons stay hidden until a theme sets a positive ItemIconHeight.
		/// </summary>
		public static readonly DependencyProperty ItemIconHeightProperty = DependencyProperty.Register("ItemIconHeight", typeof(double), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnItemIconHeightPropertyChanged)));
		public static readonly DependencyProperty ItemIconMarginProperty = DependencyProperty.Register("ItemIconMargin", typeof(System.Windows.Thickness), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(new Thickness(0), new PropertyChangedCallback(OnItemIconMarginPropertyChanged)));
		public static readonly DependencyProperty ItemMarginProperty = DependencyProperty.Register("ItemMargin", typeof(System.Windows.Thickness), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(new Thickness(0), new PropertyChangedCallback(OnItemMarginPropertyChanged)));
		public static readonly DependencyProperty ItemTextTrimmingProperty = DependencyProperty.Register("ItemTextTrimming", typeof(TextTrimming), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(TextTrimming.None, new PropertyChangedCallback(OnItemTextTrimmingPropertyChanged)));
		// Display mode.
		public static readonly DependencyProperty DisplayModeOrderProperty = DependencyProperty.Register("DisplayModeOrder", typeof(string), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDisplayModeOrderPropertyChanged)));
		/// <summary>
		/// Has no change callback because it is an output: ConfigureListBoxItemTemplate writes the
		/// human-readable name of the current mode here, for example "Star Rating", so a theme can
		/// show it.
		/// </summary>
		public static readonly DependencyProperty DisplayModeTitleProperty = DependencyProperty.Register("DisplayModeTitle", typeof(string), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(null, null));
		// View state.
		public static readonly DependencyProperty ViewSelectionProperty = DependencyProperty.Register("ViewSelection", typeof(string), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnViewSelectionPropertyChanged)));
		/// <summary>
		/// Has no callback, but BuildTupleList reads it when no game is passed: "PLATFORMS" or
		/// "PLAYLISTS" selects the collection to load, and any other value yields an empty list.
		/// </summary>
		public static readonly DependencyProperty ViewTitleProperty = DependencyProperty.Register("ViewTitle", typeof(string), typeof(AbstractWheelShadowList), new FrameworkPropertyMetadata(null, null));
		
		/// <summary>
		/// Maps each row's Id to its ListItemTuple so ViewSelection can find a row without scanning
		/// Items; when two rows share an Id, the one added later replaces the earlier entry.
		/// </summary>
		private readonly Dictionary<string, ListItemTuple> _mapId2LIT = new Dictionary<string, ListItemTuple>();
		/// <summary>
		/// Holds the parsed display modes in the order the theme listed them, and
		/// _dmCycleIteratorPosition indexes into it; the two are reset together whenever
		/// DisplayModeOrder changes.
		/// </summary>
		private readonly List<DisplayModes> _dmOrdered = new List<DisplayModes>();

		/// <summary>
		/// Becomes true after the first OnSelectionChanged call, which turns every later call into
		/// a no-op so the list is built only once.
		/// </summary>
		private bool _listInitialized;
		private int _dmCycleIteratorPosition;

		/// <summary>
		/// Defers template creation to the Initialized event so that it runs after all attribute
		/// values from the markup have been applied, instead of once per property.
		/// </summary>
		public AbstractWheelShadowList()
		{
			_listInitialized = false;

			// Do stuff when the object is completely initialized.
			this.Initialized += (o, e) =>
			{
				ConfigureListBoxItemTemplate();
			};

			// Generic settings.
			ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
			// Both scroll bars are disabled; rows are still brought into view in code through
			// ScrollIntoView in UpdateSelectionWithinList.
			ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
		}

		
		#region CLR properties
		/// <summary>
		/// Write-only from code; the value is read back only through the DependencyProperty
		/// callback, which parses it.
		/// </summary>
		public string DisplayModeOrder
		{
			set { SetValue(DisplayModeOrderProperty, value); }
		}
		/// <summary>
		/// Read-only from code because ConfigureListBoxItemTemplate sets it with SetValue on the
		/// DependencyProperty.
		/// </summary>
		public string DisplayModeTitle
		{
			get { return (string)GetValue(DisplayModeTitleProperty); }
		}
		public FontFamily ItemFontFamily
		{
			get { return (FontFamily)GetValue(ItemFontFamilyProperty); }
			set { SetValue(ItemFontFamilyProperty, value); }
		}
		public double ItemFontSize
		{
			get { return (double)GetValue(ItemFontSizeProperty); }
			set { SetValue(ItemFontSizeProperty, value); }
		}
		public FontWeight ItemFontWeight
		{
			get { return (FontWeight)GetValue(ItemFontWeightProperty); }
			set { SetValue(ItemFontWeightProperty, value); }
		}
		public System.Windows.HorizontalAlignment ItemHorizontalAlignment
		{
			get { return (System.Windows.HorizontalAlignment)GetValue(ItemHorizontalAlignmentProperty); }
			set { SetValue(ItemHorizontalAlignmentProperty, value); }
		}
		public double ItemIconHeight
		{
			get { return (double)GetValue(ItemIconHeightProperty); }
			set { SetValue(ItemIconHeightProperty, value); }
		}
		public System.Windows.Thickness ItemIconMargin
		{
			get { return (System.Windows.Thickness)GetValue(ItemIconMarginProperty); }
			set { SetValue(ItemIconMarginProperty, value); }
		}
		public System.Windows.Thickness ItemMargin
		{
			get { return (System.Windows.Thickness)GetValue(ItemMarginProperty); }
			set { SetValue(ItemMarginProperty, value); }
		}
		public TextTrimming ItemTextTrimming
		{
			get { return (TextTrimming)GetValue(ItemTextTrimmingProperty); }
			set { SetValue(ItemTextTrimmingProperty, value); }
		}
		public string ViewSelection
		{
			set { SetValue(ViewSelectionProperty, value); }
		}
		public string ViewTitle
		{
			get { return (string)GetValue(ViewTitleProperty); }
			set { SetValue(ViewTitleProperty, value); }
		}
		#endregion  // End of CLR properties.


		// Item style.

		private static void OnItemFontFamilyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			// The IsInitialized guard skips rebuilding while markup is still being applied; the
			// Initialized handler in the constructor builds the template once with the final
			// values. The handlers for the other item style properties below follow the same rule.
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemFontSizePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemFontWeightPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemHorizontalAlignmentPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemIconHeightPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemIconMarginPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemMarginPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}
		private static void OnItemTextTrimmingPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}


		// Display mode.

		private static void OnDisplayModeOrderPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Parsing goes into a local list first, so a bad entry throws before _dmOrdered is
			// touched and the previous modes and position stay in effect.
			var desiredDisplayModes = new List<DisplayModes>();
			if (eventArgs.NewValue != null)
			{
				// Splits on commas and trims each part, so "TextOnly, TextIconGameFavorite" yields
				// two modes; a trailing comma leaves an empty part, which Enum.Parse rejects.
				foreach (string s in ((string)eventArgs.NewValue).Split(','))
				{
					try
					{
						// Parsing is case-sensitive (ignoreCase is false), so the names must match
						// the DisplayModes members exactly.
						desiredDisplayModes.Add((DisplayModes)Enum.Parse(typeof(DisplayModes), s.Trim(), false));
					}
					catch (ArgumentException)
					{
						// Rethrows with the whole attribute value so the offending
						// DisplayModeOrder string is visible, not just the one bad part.
						throw new ArgumentException("invalid DisplayModeOrder: " + eventArgs.NewValue);
					}
				}
			}

			var wsl = (AbstractWheelShadowList)dobj;

			// Reset the list.
			wsl._dmOrdered.Clear();
			wsl._dmOrdered.AddRange(desiredDisplayModes);
			// The position goes back to 0 so it always indexes inside the new list; a null value
			// leaves the list empty, and ConfigureListBoxItemTemplate then falls back to TextOnly.
			wsl._dmCycleIteratorPosition = 0;

			if (wsl.IsInitialized)
			{
				wsl.ConfigureListBoxItemTemplate();
			}
		}

		// View state.

		private static void OnViewSelectionPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			// Handler only, but not added to xml schema.
			var wsl = (AbstractWheelShadowList)dobj;
			// Runs without an IsInitialized check because it only changes the selection, not the
			// template.
			wsl.UpdateSelectionWithinList((string)eventArgs.NewValue);
		}
		

		#region IBigBoxThemeElementPlugin implementation
		public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			// Only the first call does any work; later selection changes from the host never
			// rebuild or re-sort the list.
			if (_listInitialized)
			{
				return;
			} 

			// Rows are ordered by TextForSort using the default string comparer, under which null
			// keys would come first; ListItemTuple replaces null and empty keys with the title, so
			// every row has a key.
			foreach (var item in BuildTupleList(filterType, filterValue, platform, category, playlist, game).OrderBy(o => o.TextForSort).ToList())
			{
				Items.Add(item);
				// Items and _mapId2LIT are filled in the same pass, so each id that
				// UpdateSelectionWithinList can find refers to an item present in the ListBox.
				_mapId2LIT[item.Id] = item;
			}

			_listInitialized = true;
		}
		/// <summary>
		/// Page up steps forward through the display modes, and it reports the key as handled only
		/// when there is more than one mode to switch between.
		/// </summary>
		public bool OnPageUp()
		{
			return IterDisplayModeNext();
		}
		public bool OnPageDown()
		{
			return IterDisplayModePrev();
		}
		/// <summary>
		/// The directional, enter and escape handlers all return false, so the host handles those
		/// keys itself; this control reacts only to page up and page down.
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

		public bool OnRight(bool held)
		{
			return false;
		}

		public bool OnUp(bool held)
		{
			return false;
		}

		#endregion


		#region IContainerTransitionable implementation
		/// <summary>
		/// Transition event.
		/// </summary>
		public event EventHandler Transition;

		/// <summary>
		/// Raise a transition event.
		/// </summary>
		public void OnTransition(object source)
		{
			// Raised with the given source as sender and EventArgs.Empty; with no subscribers
			// nothing happens.
			Transition?.Invoke(source, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Returns unsorted rows; OnSelectionChanged does the ordering. A non-null game means a
		/// game list, loaded by filter type, and otherwise ViewTitle chooses platforms or
		/// playlists.
		/// </summary>
		private List<ListItemTuple> BuildTupleList(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			// Both visibility settings are read once here and passed to every data lookup below,
			// so games, platforms and playlists are filtered the same way.
			bool showBroken = BigboxSettings.Instance.General.ShowBrokenGames;
			bool showHidden = BigboxSettings.Instance.General.ShowHiddenGames;
			var result = new List<ListItemTuple>();

			if (game != null)
			{
				IGame[] rawGames = null;
				bool allowReordering = false;

				if (filterType == FilterType.AllGames)
				{
					rawGames = LaunchboxData.Instance.FindAllGames(showHidden, showBroken);
				}
				else if (filterType == FilterType.Platform)
				{
					if (playlist != null)
					{
						rawGames = LaunchboxData.Instance.FindAllGamesForPlaylist(playlist, showHidden, showBroken);
						// Playlist-specific sort keys are used only when the playlist's SortBy is
						// something other than "Default"; every other game list sorts by
						// SortTitle.
						allowReordering = playlist.SortBy != "Default";
					}
					else if (platform != null)
					{
						rawGames = LaunchboxData.Instance.FindAllGamesForPlatform(platform, showHidden, showBroken);
					}
				}
				else
				{
					rawGames = LaunchboxData.Instance.FindAllGamesForFilter(filterType, filterValue, showHidden, showBroken);
				}

				// Set sorting value based on active sort for playlist; use default behavior othewise.
				if (allowReordering)
				{
					foreach (var rawGame in rawGames)
					{
						// Game rows use the game Id as their key, which LiTemplate_TextIcon_Game
						// later resolves through GetGameById.
						result.Add(new ListItemTuple(rawGame.Id, rawGame.Title, ChooseSortString(rawGame, playlist)));
					}
				}
				else
				{
					foreach (var rawGame in rawGames)
					{
						result.Add(new ListItemTuple(rawGame.Id, rawGame.Title, rawGame.SortTitle));
					}
				}
			}
			else if (this.ViewTitle == "PLATFORMS")
			{
				// Platform rows use the name as both Id and text, because LiTemplate_TextIcon_Plat
				// looks platforms and playlists up by name. Empty platforms are excluded.
				foreach (var platformRaw in LaunchboxData.Instance.FindAllPlatforms(showHidden, showBroken, showEmpty: false))
				{
					result.Add(new ListItemTuple(platformRaw.Name, platformRaw.Name, platformRaw.SortTitle));
				}

				foreach (var playlistRaw in LaunchboxData.Instance.FindAllPlaylists(showHidden, showBroken, showEmpty: false))
				{
					// In the platforms view, only playlists flagged IncludeWithPlatforms are mixed
					// in among the platforms.
					if (playlistRaw.IncludeWithPlatforms)
					{
						result.Add(new ListItemTuple(playlistRaw.Name, playlistRaw.Name, playlistRaw.SortTitle));
					}
				}
			}
			else if (this.ViewTitle == "PLAYLISTS")
			{
				foreach (var playlistRaw in LaunchboxData.Instance.FindAllPlaylists(showHidden, showBroken, showEmpty: false))
				{
					result.Add(new ListItemTuple(playlistRaw.Name, playlistRaw.Name, playlistRaw.SortTitle));
				}
			}

			return result;
		}

		/// <summary>
		/// Determine the appropriate sorting value for the given Game based on the current sort key.
		/// Both the game and this.View are expected to correspond to the same Playlist.
		/// </summary>
		private string ChooseSortString(IGame game, IPlaylist playlist)
		{
			// Each key is a string because OnSelectionChanged sorts every row with one string
			// comparison. A null return, or a SortBy value that matches no case, makes
			// ListItemTuple fall back to the title.
			switch (playlist.SortBy)
			{
				case "Default":
					return game.SortTitle;
				case "Manual":
					// Games are pre-sorted (hopefully) by the playlist.
					return game.SortTitle;
				case "DateAdded":
					// Subtracting from Int64.MaxValue reverses the order so later dates sort
					// first; every result has 19 digits, so text order equals numeric order. For
					// ticks 100 and 200, the keys end in ...707 and ...607, and the later date
					// sorts first.
					return (Int64.MaxValue - game.DateAdded.Ticks).ToString();
				case "DateModified":
					return (Int64.MaxValue - game.DateModified.Ticks).ToString();
				case "Developer":
					return game.Developer;
				case "Favorite":
					// Negating the flag makes favorites produce "False", which sorts before
					// "True", so favorites come first.
					return (!game.Favorite).ToString();
				case "GameCompleted":
					return (!game.Completed).ToString();
				case "Genre":
					// Game may belong to multiple genres; sort by the aggregate genre.
					return game.GenresString;
				case "LastPlayed":
					// Never-played games get a null key here, and ListItemTuple replaces it with
					// the title, which is then compared against the 19-digit keys of played games.
					if (game.LastPlayedDate == null)
					{
						return null;
					}
					return (Int64.MaxValue - game.LastPlayedDate.Value.Ticks).ToString();
				case "LaunchBoxId":
					if (!game.LaunchBoxDbId.HasValue)
					{
						return null;
					}
					// Zero-padding to 10 digits keeps numeric order under string comparison: id 7
					// becomes "0000000007", which sorts before "0000000042".
					return game.LaunchBoxDbId.ToString().PadLeft(10, '0');
				case "Platform":
					return game.Platform;
				case "PlayCount":
					// Padded for the same reason as LaunchBoxId, so a play count of 9 does not
					// sort after 10.
					return game.PlayCount.ToString().PadLeft(10, '0');
				case "PlayMode":
					return game.PlayMode;
				case "Portable":
					return (!game.Portable).ToString();
				case "Publisher":
					return game.Publisher;
				case "Rating":
					return game.Rating;
				case "Region":
					return game.Region;
				case "ReleaseDate":
					if (game.ReleaseDate == null)
					{
						return null;
					}
					return (Int64.MaxValue - game.ReleaseDate.Value.Ticks).ToString();
				case "ReleaseDateYear":
					if (game.ReleaseYear == null)
					{
						return null;
					}
					return game.ReleaseYear.ToString();
				case "Series":
					return game.Series;
				case "Source":
					return game.Source;
				case "StarRating":
					// The rating is converted with ToString without padding.
					return game.StarRating.ToString();
				case "Status":
					return game.Status;
				case "Title":
					return game.SortTitle;
				case "Version":
					return game.Version;
			}

			return null;
		}

		/// <summary>
		/// Extracts the current display model from the _dmOrder collection and sets the ListBox item
		/// template accordingly.
		/// </summary>
		private void ConfigureListBoxItemTemplate()
		{
			// Adding TextOnly here, rather than only using it locally, means the page handlers
			// then see one mode and return false.
			if (_dmOrdered.Count == 0)
			{
				// Fallback if no valid DisplayModeOrder attribute found on XAML.
				_dmOrdered.Add(DisplayModes.TextOnly);
			}
			// _dmCycleIteratorPosition is valid here because it is reset to 0 whenever the list is
			// replaced and the iterator methods wrap it within Count.
			var currDisplayMode = _dmOrdered[_dmCycleIteratorPosition];

			// Dynamically generate an item template.

			FrameworkElementFactory fef = null;
			string displayModeTitle = null;

			if (currDisplayMode == DisplayModes.TextOnly)
			{
				// Simple case, doesn't require lots of work.  Only sets and binds essential properties.

				fef = new FrameworkElementFactory(typeof(LiTemplate_TextOnly));
				// Binds to the row's Text property, so the data context of each generated element
				// is a ListItemTuple.
				fef.SetValue(TextBlock.TextProperty, new Binding("Text"));
				// The font family is applied only when one is set, so a null family leaves the
				// TextBlock with its inherited font.
				if (ItemFontFamily != null)
				{
					fef.SetValue(TextBlock.FontFamilyProperty, ItemFontFamily);
				}
				fef.SetValue(TextBlock.FontSizeProperty, ItemFontSize);
				fef.SetValue(TextBlock.FontWeightProperty, ItemFontWeight);
				fef.SetValue(TextBlock.HorizontalAlignmentProperty, ItemHorizontalAlignment);
				fef.SetValue(TextBlock.TextTrimmingProperty, ItemTextTrimming);
				fef.SetValue(TextBlock.MarginProperty, ItemMargin);

				displayModeTitle = "TextOnly";
			}
			else
			{
				// Icon-enhanced modes.

				Type liClassType = null;

				// Every DisplayModes value other than TextOnly has a case here, so liClassType is
				// set for each mode that reaches this switch.
				switch (currDisplayMode)
				{
					case DisplayModes.TextIconGameCategory:
						liClassType = typeof(LiTemplate_TextIcon_GameCategory);
						displayModeTitle = "Category";
						break;
					case DisplayModes.TextIconGameCompleted:
						liClassType = typeof(LiTemplate_TextIcon_GameCompleted);
						displayModeTitle = "Completed";
						break;
					case DisplayModes.TextIconGameEsrbRating:
						liClassType = typeof(LiTemplate_TextIcon_GameEsrbRating);
						displayModeTitle = "ESRB Rating";
						break;
					case DisplayModes.TextIconGameFavorite:
						liClassType = typeof(LiTemplate_TextIcon_GameFavorite);
						displayModeTitle = "Favorite";
						break;
					case DisplayModes.TextIconGameGenre:
						liClassType = typeof(LiTemplate_TextIcon_GameGenre);
						displayModeTitle = "Genre";
						break;
					case DisplayModes.TextIconGamePlatform:
						liClassType = typeof(LiTemplate_TextIcon_GamePlatform);
						displayModeTitle = "Platform";
						break;
					case DisplayModes.TextIconGamePlayMode:
						liClassType = typeof(LiTemplate_TextIcon_GamePlayMode);
						displayModeTitle = "Play Mode";
						break;
					case DisplayModes.TextIconGameStarRating:
						liClassType = typeof(LiTemplate_TextIcon_GameStarRating);
						displayModeTitle = "Star Rating";
						break;
					case DisplayModes.TextIconPlatCategory:
						liClassType = typeof(LiTemplate_TextIcon_PlatCategory);
						displayModeTitle = "Category";
						break;
					case DisplayModes.TextIconPlatControllers:
						liClassType = typeof(LiTemplate_TextIcon_PlatControllers);
						displayModeTitle = "Players";
						break;
					case DisplayModes.TextIconPlatPlatform:
						liClassType = typeof(LiTemplate_TextIcon_PlatPlatform);
						displayModeTitle = "Platform";
						break;
				}

				// Furnish the template with element properties.

				fef = new FrameworkElementFactory(liClassType);
				fef.SetValue(LiTemplate_TextIcon.TextProperty, new Binding("Text"));
				// Binding Id is what triggers the icon lookup, through OnIdPropertyChanged in
				// LiTemplate_TextIcon.
				fef.SetValue(LiTemplate_TextIcon.IdProperty, new Binding("Id"));
				fef.SetValue(LiTemplate_TextIcon.FontSizeProperty, ItemFontSize);
				fef.SetValue(LiTemplate_TextIcon.IconHeightProperty, ItemIconHeight);
				fef.SetValue(LiTemplate_TextIcon.IconMarginProperty, ItemIconMargin);
				fef.SetValue(LiTemplate_TextIcon.HorizontalAlignmentProperty, ItemHorizontalAlignment);
				fef.SetValue(LiTemplate_TextIcon.TextTrimmingProperty, ItemTextTrimming);
				fef.SetValue(LiTemplate_TextIcon.MarginProperty, ItemMargin);
			}

			// Assigning a new DataTemplate makes the ListBox regenerate every row with the new
			// element type and the current style values.
			var dt = new DataTemplate();
			dt.VisualTree = fef;
			this.ItemTemplate = dt;
			// The title is written after the template is swapped, so DisplayModeTitle always names
			// the mode that is being shown.
			this.SetValue(DisplayModeTitleProperty, displayModeTitle);
		}

		/// <summary>
		/// Move to the next DisplayMode.
		/// </summary>
		private bool IterDisplayModeNext()
		{
			// With zero or one mode there is nothing to cycle, so the key is not consumed and no
			// transition is raised.
			if (_dmOrdered.Count > 1)
			{
				// Wraps from the last mode back to the first: with 3 modes, position 2 becomes 0.
				if (_dmCycleIteratorPosition == _dmOrdered.Count - 1)
				{
					_dmCycleIteratorPosition = 0;
				}
				else
				{
					_dmCycleIteratorPosition++;
				}

				// Transition is raised before ConfigureListBoxItemTemplate, so handlers run while
				// the old template is still in place.
				OnTransition(this);

				ConfigureListBoxItemTemplate();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Cycle to the previous DisplayMode.
		/// </summary>
		private bool IterDisplayModePrev()
		{
			if (_dmOrdered.Count > 1)
			{
				// Wraps from the first mode to the last: with 3 modes, position 0 becomes 2.
				if (_dmCycleIteratorPosition == 0)
				{
					_dmCycleIteratorPosition = _dmOrdered.Count - 1;
				}
				else
				{
					_dmCycleIteratorPosition--;
				}

				// Notify others about the TransitionEffect opportunity associated with this transition.
				OnTransition(this);

				ConfigureListBoxItemTemplate();
				return true;
			}
			else
			{
				return false;
			}
		}

		private void UpdateSelectionWithinList(string newIdSelection)
		{
			// Ids arrive from the host through ViewSelection; a null id, or one not loaded by
			// OnSelectionChanged (including any id set before the list is filled), clears the
			// selection.
			if (newIdSelection != null && _mapId2LIT.ContainsKey(newIdSelection))
			{
				var lit = _mapId2LIT[newIdSelection];

				// No SelectedValuePath is set, so SelectedValue compares against the items
				// themselves, and the ListItemTuple instance from the map selects its own row.
				this.SelectedValue = lit;

				// This can help emphasize the currently selected game.
				// But at the edges you'll run into an awkward situation where the selected item is no
				// longer centered in the wheel.
				this.ScrollIntoView(lit);
			}
			else
			{
				// An index of -1 clears the selection, so the list shows no highlighted row.
				this.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Implements a control to show only text.
		/// </summary>
		/// <seealso cref="System.Windows.Controls.TextBlock" />
		private class LiTemplate_TextOnly :
			TextBlock
		{
			/// <summary>
			/// Exists as its own type so the TextOnly template can be created by type through
			/// FrameworkElementFactory.
			/// </summary>
			public LiTemplate_TextOnly()
			{
			}
		}

		/// <summary>
		/// Implements a control to show text with an icon to the left of the text.
		/// </summary>
		/// <seealso cref="System.Windows.Controls.Grid" />
		private abstract class LiTemplate_TextIcon :
			Grid
		{
			/// <summary>
			/// These properties are set by the generated template; each callback copies its value
			/// onto the inner TextBlock or Image, because the Grid itself draws no text.
			/// </summary>
			public static readonly DependencyProperty FontSizeProperty =
				DependencyProperty.Register("FontSize", typeof(double), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						12.0,
						OnFontSizePropertyChanged));
			public static readonly DependencyProperty IconHeightProperty =
				DependencyProperty.Register("IconHeight", typeof(double), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						0.0,
						OnIconHeightPropertyChanged));
			public static readonly DependencyProperty IconMarginProperty =
				DependencyProperty.Register("IconMargin", typeof(System.Windows.Thickness), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						new System.Windows.Thickness(0),
						OnIconMarginPropertyChanged));
			public static readonly DependencyProperty IdProperty =
				DependencyProperty.Register("Id", typeof(string), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						null,
						OnIdPropertyChanged));
			public static readonly DependencyProperty TextProperty =
				DependencyProperty.Register("Text", typeof(string), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						null,
						OnTextPropertyChanged));
			public static readonly DependencyProperty TextTrimmingProperty =
				DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(LiTemplate_TextIcon),
					new FrameworkPropertyMetadata(
						TextTrimming.None,
						OnTextTrimmingPropertyChanged));

			/// <summary>
			/// Protected so the Game and Plat dispatchers can clear Source directly when an id
			/// matches nothing.
			/// </summary>
			protected readonly Image _img = new Image();
			private readonly TextBlock _tb = new TextBlock();

			public LiTemplate_TextIcon()
			{
				// The first column sizes to the icon and the second takes the rest for the text,
				// so the icon always sits to the left.
				ColumnDefinitions.Add(new ColumnDefinition() { Width = System.Windows.GridLength.Auto });
				ColumnDefinitions.Add(new ColumnDefinition());
				this.Children.Add(_tb);
				this.Children.Add(_img);

				Grid.SetColumn(_img, 0);
				Grid.SetColumn(_tb, 1);

				// Starts collapsed so no space is reserved until a positive IconHeight arrives.
				_img.Visibility = Visibility.Collapsed;
				_tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;

				RenderOptions.SetBitmapScalingMode(_img, BitmapScalingMode.HighQuality);
			}

			private static void OnFontSizePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj)._tb.FontSize = (double)eventArgs.NewValue;
			}

			private static void OnIconHeightPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj)._img.Height = (double)eventArgs.NewValue;
				((LiTemplate_TextIcon)dobj)._img.Visibility = (double)eventArgs.NewValue <= 0 ? Visibility.Collapsed : Visibility.Visible;
			}

			private static void OnIconMarginPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj)._img.Margin = (System.Windows.Thickness)eventArgs.NewValue;
			}

			private static void OnIdPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj).UpdateImageForId((string)eventArgs.NewValue);
			}

			private static void OnTextPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj)._tb.Text = (string)eventArgs.NewValue;
			}

			private static void OnTextTrimmingPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
			{
				((LiTemplate_TextIcon)dobj)._tb.TextTrimming = (TextTrimming)eventArgs.NewValue;
			}

			/// <summary>
			/// Update the image at _img for the data element associated with id.
			/// </summary>
			protected abstract void UpdateImageForId(string id);

			protected void SetImageForNamedResource(string namedResource, string namedResourceAlt = null)
			{
				// Images are loaded through the shared helper with the resource name, and an
				// optional alternative name is passed along.
				SwissArmyTools.SetImageSourceAsyncForNamedResource(_img, namedResource, false, namedResourceAlt);
			}

			protected void SetImageToBlank()
			{
				// The blank button is shown for known items that have no matching icon, while
				// unknown ids clear the image entirely.
				SwissArmyTools.SetImageSourceAsyncForNamedResource(_img, "Buttons\\Button-Blank.png", false, null);
			}
		}

		/// <summary>
		/// Dispatches a BigBox Game ID to the appropriate LiTemplate_TextIcon_Game implementation.
		/// </summary>
		private abstract class LiTemplate_TextIcon_Game :
			LiTemplate_TextIcon
		{
			protected sealed override void UpdateImageForId(string id)
			{
				// A null id, or one that GetGameById cannot resolve, leaves the image empty rather
				// than blank.
				if (id != null)
				{
					var game = PluginHelper.DataManager.GetGameById(id);
					if (game != null)
					{
						SetImageForGame(game);
						return;
					}
				}
				_img.Source = null;
			}

			/// <summary>
			/// Update _img based on the Game-specific logic in the implementing class.
			/// </summary>
			protected abstract void SetImageForGame(IGame game);
		}

		private class LiTemplate_TextIcon_GameCategory :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// Give in to the reality that we have to do a lot of computation and data traversal to get category.

				foreach (var platform in PluginHelper.DataManager.GetAllPlatforms())
				{
					if (platform.Name == game.Platform)
					{
						var platformInfo = LaunchboxData.Instance.GetPlatformInfo(platform);
						if (platformInfo != null && platformInfo.CategoryResolved != null)
						{
							SetImageForNamedResource($"Buttons\\Button-Category-{platformInfo.CategoryResolved}.png");
							return;
						}
					}
				}
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_GameCompleted :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// Chooses between the completed and not-completed icons from the flag.
				switch (game.Completed)
				{
					case true:
						SetImageForNamedResource("Buttons\\Button-Completed.png");
						break;
					case false:
						SetImageForNamedResource("Buttons\\Button-Completed-Not.png");
						break;
					default:
						SetImageToBlank();
						break;
				}
			}
		}

		private class LiTemplate_TextIcon_GameFavorite :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// Chooses between the favorite and not-favorite icons from the flag.
				switch (game.Favorite)
				{
					case true:
						SetImageForNamedResource("Buttons\\Button-Favorite.png");
						break;
					case false:
						SetImageForNamedResource("Buttons\\Button-Favorite-Not.png");
						break;
					default:
						SetImageToBlank();
						break;
				}
			}
		}

		private class LiTemplate_TextIcon_GameGenre :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// This grabs the first genre on the list only.
				var rawGenre = game.Genres != null && game.Genres.Count > 0 ? game.Genres.ElementAt(0) : null;

				if (rawGenre != null)
				{
					// The raw genre is mapped through the themer; a genre it cannot resolve gets
					// the blank image instead of a missing file name.
					var genreResolved = AssemblyConfig_Themer.Instance.ResolveGameGenre(rawGenre);
					if (genreResolved != null)
					{
						SetImageForNamedResource($"Buttons\\Button-Genre-{genreResolved}.png");
						return;
					}
				}
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_GamePlatform :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// The game's platform name is resolved through the themer and chooses an image
				// under the Platforms folder.
				string platformResolved = AssemblyConfig_Themer.Instance.ResolvePlatform(game.Platform);
				if (platformResolved != null)
				{
					SetImageForNamedResource($"Buttons\\Platforms\\Button-Platform-{platformResolved}.png");
				}
				else
				{
					SetImageToBlank();
				}
				
			}
		}

		private class LiTemplate_TextIcon_GamePlayMode :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// This grabs the first PlayMode only.
				var rawPlayMode = game.PlayModes != null && game.PlayModes.Length > 0 ? game.PlayModes[0] : null;
				if (rawPlayMode != null)
				{
					// As with genres, only the first play mode is resolved, and an unresolved one
					// shows the blank image.
					var playModeResolved = AssemblyConfig_Themer.Instance.ResolveGamePlayMode(rawPlayMode);
					if (playModeResolved != null)
					{
						SetImageForNamedResource($"Buttons\\Button-PlayMode-{playModeResolved}.png");
						return;
					}
				}
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_GameStarRating :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// A personal rating above zero always takes precedence; values 1 to 5 pick an
				// icon, and anything higher shows the blank image without trying the community
				// rating.
				if (game.StarRating > 0)
				{
					switch (game.StarRating)
					{
						case 1:
							SetImageForNamedResource("Buttons\\Button-StarRating-1.png");
							return;
						case 2:
							SetImageForNamedResource("Buttons\\Button-StarRating-2.png");
							return;
						case 3:
							SetImageForNamedResource("Buttons\\Button-StarRating-3.png");
							return;
						case 4:
							SetImageForNamedResource("Buttons\\Button-StarRating-4.png");
							return;
						case 5:
							SetImageForNamedResource("Buttons\\Button-StarRating-5.png");
							return;
						default:
							SetImageToBlank();
							return;
					}
				}

				// The community rating is used only when its vote count reaches the configured
				// threshold, and those icons use the C-prefixed names.
				if (game.CommunityStarRatingTotalVotes >= LaunchboxSettings.Instance.Games.CommunityStarRatingThreshold)
				{
					// Math.Round rounds halves to even by default, so 3.6 gives 4 but 2.5 gives 2;
					// a result of 0 or above 5 falls through to the blank image.
					switch ((int)Math.Round(game.CommunityStarRating))
					{
						case 1:
							SetImageForNamedResource("Buttons\\Button-StarRating-C1.png");
							return;
						case 2:
							SetImageForNamedResource("Buttons\\Button-StarRating-C2.png");
							return;
						case 3:
							SetImageForNamedResource("Buttons\\Button-StarRating-C3.png");
							return;
						case 4:
							SetImageForNamedResource("Buttons\\Button-StarRating-C4.png");
							return;
						case 5:
							SetImageForNamedResource("Buttons\\Button-StarRating-C5.png");
							return;
					}
				}
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_GameEsrbRating :
			LiTemplate_TextIcon_Game
		{
			protected override void SetImageForGame(IGame game)
			{
				// The game's rating string is resolved through the themer, and an unresolved
				// rating shows the blank image.
				var esrbRating = AssemblyConfig_Themer.Instance.ResolveGameEsrbRating(game.Rating);
				if (esrbRating != null)
				{
					SetImageForNamedResource($"Buttons\\Button-EsrbRating-{esrbRating}.png");
				}
				else
				{
					SetImageToBlank();
				}
			}
		}

		/// <summary>
		/// Dispatches a BigBox Platform ID to the appropriate LiTemplate_TextIcon_Plat implementation.
		/// Also accepts Playlist IDs in some cases.
		/// </summary>
		private abstract class LiTemplate_TextIcon_Plat :
			LiTemplate_TextIcon
		{
			protected sealed override void UpdateImageForId(string id)
			{
				// Lookup is by name, as BuildTupleList stores platform and playlist names as ids;
				// a platform wins when a playlist has the same name.
				var platform = PluginHelper.DataManager.GetPlatformByName(id);
				if (platform != null)
				{
					SetImageForPlatform(platform);
					return;
				}

				// Playlists are matched by a linear scan of every playlist; if neither a platform
				// nor a playlist matches, the image is cleared.
				var playlists = PluginHelper.DataManager.GetAllPlaylists();
				foreach (var playlist in playlists)
				{
					if (playlist.Name == id)
					{
						SetImageForPlaylist(playlist);
						return;
					}
				}

				_img.Source = null;
			}

			/// <summary>
			/// Update _img based on Platform-specific logic in the implementing class.
			/// </summary>
			protected abstract void SetImageForPlatform(IPlatform platform);

			/// <summary>
			/// Update _img based on Playlist-specific logic in the implementing class.
			/// </summary>
			protected abstract void SetImageForPlaylist(IPlaylist playlist);
		}

		private class LiTemplate_TextIcon_PlatCategory :
			LiTemplate_TextIcon_Plat
		{
			protected override void SetImageForPlatform(IPlatform platform)
			{
				// Both platforms and playlists resolve their category by name and then share
				// SetImageForPlatformCategory.
				SetImageForPlatformCategory(PluginHelper.DataManager.GetPlatformCategoryByName(platform.Category));
			}

			protected override void SetImageForPlaylist(IPlaylist playlist)
			{
				SetImageForPlatformCategory(PluginHelper.DataManager.GetPlatformCategoryByName(playlist.Category));
			}

			private void SetImageForPlatformCategory(IPlatformCategory category)
			{
				if (category != null)
				{
					// The category name is resolved through the themer; a missing category object
					// or an unresolved name gives the blank image.
					var categoryResolved = AssemblyConfig_Themer.Instance.ResolvePlatformCategory(category.Name);
					if (categoryResolved != null)
					{
						SetImageForNamedResource($"Buttons\\Button-Category-{categoryResolved}.png");
						return;
					}
				}
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_PlatControllers :
			LiTemplate_TextIcon_Plat
		{
			protected override void SetImageForPlatform(IPlatform platform)
			{
				var platformInfo = LaunchboxData.Instance.GetPlatformInfo(platform);

				if (platformInfo != null)
				{
					// Player counts 1 to 3 have their own icons, any count of 4 or more shares the
					// "4+" icon, and 0 or a negative count shows the blank image.
					if (platformInfo.Players == 1)
					{
						SetImageForNamedResource("Buttons\\Button-Players-1.png");
						return;
					}
					else if (platformInfo.Players == 2)
					{
						SetImageForNamedResource("Buttons\\Button-Players-2.png");
						return;
					}
					else if (platformInfo.Players == 3)
					{
						SetImageForNamedResource("Buttons\\Button-Players-3.png");
						return;
					}
					else if (platformInfo.Players >= 4)
					{
						SetImageForNamedResource("Buttons\\Button-Players-4+.png");
						return;
					}
				}
				SetImageToBlank();
			}

			protected override void SetImageForPlaylist(IPlaylist playlist)
			{
				// Playlists have no player count, so they always show the blank image in this
				// mode.
				SetImageToBlank();
			}
		}

		private class LiTemplate_TextIcon_PlatPlatform :
			LiTemplate_TextIcon_Plat
		{
			protected override void SetImageForPlatform(IPlatform platform)
			{
				if (platform != null)
				{
					string platformResolved = AssemblyConfig_Themer.Instance.ResolvePlatform(platform.Name);
					if (platformResolved != null)
					{
						// Passes the blank button as the alternative resource name along with the
						// resolved platform image.
						SetImageForNamedResource($"Buttons\\Platforms\\Button-Platform-{platformResolved}.png", namedResourceAlt: "Buttons\\Button-Blank.png");
						return;
					}
				}
				SetImageToBlank();
			}

			protected override void SetImageForPlaylist(IPlaylist playlist)
			{
				// Playlists have no platform image in this mode, so they always get the blank
				// image.
				SetImageToBlank();
			}
		}

		/// <summary>
		/// Members are named exactly as DisplayModeOrder must spell them. Modes with Game in the
		/// name expect game ids as row ids, and modes with Plat in the name expect platform or
		/// playlist names.
		/// </summary>
		public enum DisplayModes
		{
			TextOnly,
			TextIconGameCategory,
			TextIconGameCompleted,
			TextIconGameEsrbRating,
			TextIconGameFavorite,
			TextIconGameGenre,
			TextIconGamePlatform,
			TextIconGamePlayMode,
			TextIconGameStarRating,
			TextIconPlatCategory,
			TextIconPlatControllers,
			TextIconPlatPlatform
		}

		/// <summary>
		/// Is the data context of each row: Id feeds selection and icon lookup, Text is displayed,
		/// and TextForSort orders the list once when it is built.
		/// </summary>
		private class ListItemTuple
		{
			private readonly string _id;
			private readonly string _text;
			private readonly string _textForSort;

			public ListItemTuple(string id, string text, string textForSort)
			{
				_id = id;
				_text = text;
				// A null or empty sort key, such as one ChooseSortString returns for a missing
				// date, falls back to the title.
				if (textForSort != null && textForSort.Length > 0)
				{
					_textForSort = textForSort;
				}
				else if (text.StartsWith("A ", StringComparison.OrdinalIgnoreCase) || text.StartsWith("An ", StringComparison.OrdinalIgnoreCase) || text.StartsWith("The ", StringComparison.OrdinalIgnoreCase))
				{
					// Drops a leading article, matched case-insensitively, up to the first space:
					// "The Legend" becomes "Legend" and "An Apple" becomes "Apple". "Alpha" is
					// unchanged because the article must be followed by a space.
					_textForSort = text.Substring(text.IndexOf(" ") + 1);
				}
				else
				{
					_textForSort = text;
				}
			}

			public string Id
			{
				get { return _id; }
			}

			public string Text
			{
				get { return _text; }
			}

			public string TextForSort
			{
				get { return _textForSort; }
			}
		}
	}
}
