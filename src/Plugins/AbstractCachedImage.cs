/*
 * Provides a base WPF Image for Big Box theme plugins. It turns a set of sizing properties into a
 * LaunchboxImageCacheReq and hands that request, with the current selection, to a subclass.
 * Changing any of the six cache properties rebuilds the request, and so does the Initialized
 * event. OnSelectionChanged forwards each selection to DoOnSelectionChanged and records it, so a
 * later settings change can replay the same selection while the element is loaded. Every
 * navigation handler returns false.
 */
using Caldafen.Bigbox.Utils.Db;
using System;
using System.Windows;
using System.Windows.Controls;

using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
    public abstract class AbstractCachedImage : Image, IBigBoxThemeElementPlugin
    {

        /// <summary>
        /// Height to ask of the cache, in pixels measured at IntendedScreenHeight. Like the other
        /// cache properties, its callback rebuilds the stored request.
        /// </summary>
        public static readonly DependencyProperty CachedHeightProperty = DependencyProperty.Register("CachedHeight", typeof(uint), typeof(AbstractCachedImage), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCachedHeightChanged)));
        public uint CachedHeight
        {
            get { return (uint)GetValue(CachedHeightProperty); }
            set { SetValue(CachedHeightProperty, value); }
        }
        private static void OnCachedHeightChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        public static readonly DependencyProperty CachedWidthProperty = DependencyProperty.Register("CachedWidth", typeof(uint), typeof(AbstractCachedImage), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCachedWidthChanged)));
        public uint CachedWidth
        {
            get { return (uint)GetValue(CachedWidthProperty); }
            set { SetValue(CachedWidthProperty, value); }
        }
        private static void OnCachedWidthChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        public static readonly DependencyProperty CacheIDProperty = DependencyProperty.Register("CacheID", typeof(byte), typeof(AbstractCachedImage), new FrameworkPropertyMetadata((byte)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCacheIDChanged)));
        public byte CacheID
        {
            get { return (byte)GetValue(CacheIDProperty); }
            set { SetValue(CacheIDProperty, value); }
        }
        private static void OnCacheIDChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        /// <summary>
        /// Defaults to null and goes into the request unchanged.
        /// </summary>
        public static readonly DependencyProperty CacheRootProperty = DependencyProperty.Register("CacheRoot", typeof(Uri), typeof(AbstractCachedImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCacheRootChanged)));
        public Uri CacheRoot
        {
            get { return (Uri)GetValue(CacheRootProperty); }
            set { SetValue(CacheRootProperty, value); }
        }
        private static void OnCacheRootChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        /// <summary>
        /// Screen height that CachedHeight was chosen for. The default of 0 turns scaling off, so
        /// CachedHeight is used as given.
        /// </summary>
        public static readonly DependencyProperty IntendedScreenHeightProperty = DependencyProperty.Register("IntendedScreenHeight", typeof(uint), typeof(AbstractCachedImage), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIntendedScreenHeightChanged)));
        public uint IntendedScreenHeight
        {
            get { return (uint)GetValue(IntendedScreenHeightProperty); }
            set { SetValue(IntendedScreenHeightProperty, value); }
        }
        private static void OnIntendedScreenHeightChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        public static readonly DependencyProperty IntendedScreenWidthProperty = DependencyProperty.Register("IntendedScreenWidth", typeof(uint), typeof(AbstractCachedImage), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIntendedScreenWidthChanged)));
        public uint IntendedScreenWidth
        {
            get { return (uint)GetValue(IntendedScreenWidthProperty); }
            set { SetValue(IntendedScreenWidthProperty, value); }
        }
        private static void OnIntendedScreenWidthChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractCachedImage)dobj).UpdateLaunchboxImageCacheReq();
        }

        /// <summary>
        /// Has no change callback, so setting it does not rebuild the request, and it is not passed
        /// into the request.
        /// </summary>
        public static readonly DependencyProperty SourceFallbackProperty = DependencyProperty.Register("SourceFallback", typeof(Uri), typeof(AbstractCachedImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null));
        public Uri SourceFallback
        {
            get { return (Uri)GetValue(SourceFallbackProperty); }
            set { SetValue(SourceFallbackProperty, value); }
        }

        /// <summary>
        /// Has no change callback. OnLaunchboxSettingsChanged reads it, and only the value NONE
        /// lets a settings change replay the selection.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(LaunchboxImageType), typeof(AbstractCachedImage), new FrameworkPropertyMetadata(LaunchboxImageType.NONE, FrameworkPropertyMetadataOptions.None, null));
        public LaunchboxImageType Type
        {
            get { return (LaunchboxImageType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Initialized builds the first request from values already set in markup. Subscribing on
        /// Loaded and unsubscribing on Unloaded means the singleton's event stops referencing this
        /// element once it leaves the tree. A later reload subscribes again.
        /// </summary>
        protected AbstractCachedImage() : base()
        {

            this.Initialized += (object o, EventArgs e) =>
            {
                UpdateLaunchboxImageCacheReq();
            };
            this.Loaded += (object o, RoutedEventArgs e) =>
            {
                LaunchboxSettings.Instance.SettingsChanged += this.OnLaunchboxSettingsChanged;
            };

            this.Unloaded += (object o, RoutedEventArgs e) =>
            {
                LaunchboxSettings.Instance.SettingsChanged -= this.OnLaunchboxSettingsChanged;
            };

        }

        /// <summary>
        /// Implemented by subclasses to show an image for the selection. req is the latest stored
        /// request, and it is null until UpdateLaunchboxImageCacheReq has run once.
        /// </summary>
        internal abstract void DoOnSelectionChanged(FilterType filterType, String filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game, LaunchboxImageCacheReq req);
        private LaunchboxImageCacheReq _cacheReq;

        /// <summary>
        /// The last selection is kept here so OnLaunchboxSettingsChanged can replay it. The flag
        /// tells whether any selection has been seen yet.
        /// </summary>
        private bool _onSelectionChangedCalled = false;
        private String _filterValue;
        private FilterType _filterType;
        private IPlatform _platform;
        private IPlatformCategory _category;
        private IPlaylist _playlist;
        private IGame _game;

        public void OnSelectionChanged(FilterType filterType, String filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            // The subclass is called first with the current request, and the selection is stored
            // afterwards. A replay therefore always uses the most recent call's arguments.
            DoOnSelectionChanged(filterType, filterValue, platform, category, playlist, game, _cacheReq);

            _onSelectionChangedCalled = true;
            _filterType = filterType;
            _filterValue = filterValue;
            _platform = platform;
            _category = category;
            _playlist = playlist;
            _game = game;
        }

        /// <summary>
        /// All eight navigation handlers return false and keep no state.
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

        private void OnLaunchboxSettingsChanged(object source, EventArgs e)
        {
            // Invoke runs the body on the element's own UI thread, which WPF requires before the
            // Type dependency property can be read.
            this.Dispatcher.Invoke(() =>
            {
                // Replays only when Type is NONE and a selection has already been recorded. In
                // every other case a settings change does nothing here.
                if (this.Type == LaunchboxImageType.NONE && this._onSelectionChangedCalled)
                {
                    DoOnSelectionChanged(_filterType, _filterValue, _platform, _category, _playlist, _game, _cacheReq);
                }
            });
        }

        /// <summary>
        /// Scales each cached size by the ratio of the primary screen to the intended screen.
        /// Example: CachedWidth 400, IntendedScreenWidth 1920 and a screen 3840 wide give a scalar
        /// of 2.0 and a width of 800. The cast to uint drops any fraction, so a 1366-wide screen
        /// gives 400 × 0.7115 = 284.58, stored as 284.
        /// </summary>
        private void UpdateLaunchboxImageCacheReq()
        {
            uint width = this.CachedWidth;
            if (this.IntendedScreenWidth > 0) {
                // PrimaryScreenWidth is a double, so the division is done in floating point rather
                // than as an integer division.
                double scalar = SystemParameters.PrimaryScreenWidth / this.IntendedScreenWidth;
                width = (uint)(this.CachedWidth * scalar);
            }

            uint height = this.CachedHeight;
            if (this.IntendedScreenHeight > 0) {
                double scalar = SystemParameters.PrimaryScreenHeight / this.IntendedScreenHeight;
                height = (uint)(this.CachedHeight * scalar);
            }

            // Replaces the stored reference; the previous request object is not modified here.
            _cacheReq = new LaunchboxImageCacheReq(width, height, this.CacheID, this.CacheRoot);
        }
    }
}
