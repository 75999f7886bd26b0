using Caldafen.Bigbox.Utils.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Caldafen.Bigbox.Controls
{
    /// <summary>
    /// A <see cref="UserControl"/> that encapsulates a pair of <see cref="MediaTrack"/> controls. 
    /// Provides crossfading capabilities, support for playlists, shuffling and repetition.
    /// </summary>
    public partial class MediaTrackList : UserControl
    {
        /// <summary>
        /// Types of media handled by <see cref="MediaTrackList"/>
        /// </summary>
        public enum Mediums
        {
            /// <summary>
            /// Represents any media.
            /// </summary>
            Any,
            /// <summary>
            /// Represents all supported audio formats: mp3, wav, wma.
            /// </summary>
            Audio,
            /// <summary>
            /// Represents all supported video formats: avi, flv, mp4, webm, wmv.
            /// </summary>
            Video
        };

        private static readonly string[] EXTS_AUDIO = { "mp3", "wma", "wav" };
        private static readonly string[] EXTS_VIDEO = { "mp4", "wmv", "avi", "webm", "flv" };
        /// <summary>
        /// Assigned to Path when the playlist came from a list of paths, so Path is non-null while
        /// such a playlist is loaded.
        /// </summary>
        private static readonly Uri URI_INDETERMINATE = new Uri("file://indeterminate");

        private string[] _mediumExtensions;
        private List<Uri> _playlist = new List<Uri>();
        /// <summary>
        /// The paths the playlist is built from. The field is null once cleared, or once Path is set
        /// to anything but the placeholder.
        /// </summary>
        private List<string> _playlistPathUris;
        /// <summary>
        /// Index of the next item to start, not of the one playing.
        /// </summary>
        private int _playlistCursor;
        private bool _windowListenerAdded;
        /// <summary>
        /// When true, Path callback can't recreate the playlist implicitly. Used only for internal hack. 
        /// </summary>
        private bool _onPathChangedBypassCreatePlaylist;
        /// <summary>
        /// Null before the first track and after Stop, which makes Play start the list from the
        /// beginning.
        /// </summary>
        private MediaTrack _mtCurrent;

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="AspectRatioPreserved"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AspectRatioPreservedProperty = DependencyProperty.Register(nameof(AspectRatioPreserved), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAspectRatioPreservedPropertyChanged));
        /// <summary>
        /// Identifies the <see cref="Autoplay"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoplayProperty = DependencyProperty.Register(nameof(Autoplay), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAutoplayChanged));
        /// <summary>
        /// Identifies the <see cref="Crossfade"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CrossfadeProperty = DependencyProperty.Register(nameof(Crossfade), typeof(TimeSpan), typeof(MediaTrackList), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnCrossfadeChanged));
        /// <summary>
        /// Identifies the <see cref="Medium"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MediumProperty = DependencyProperty.Register(nameof(Medium), typeof(Mediums), typeof(MediaTrackList), new FrameworkPropertyMetadata(Mediums.Any, FrameworkPropertyMetadataOptions.None, OnMediumChanged));
        /// <summary>
        /// Identifies the <see cref="Muted"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MutedProperty = DependencyProperty.Register(nameof(Muted), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnMutedChanged));
        /// <summary>
        /// Identifies the <see cref="Path"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(nameof(Path), typeof(Uri), typeof(MediaTrackList), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnPathChanged));
        /// <summary>
        /// Identifies the <see cref="PlayerImpl"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlayerImplProperty = DependencyProperty.Register(nameof(PlayerImpl), typeof(MediaPlayerImpl), typeof(MediaTrackList), new FrameworkPropertyMetadata(MediaPlayerImpl.Default, FrameworkPropertyMetadataOptions.None, OnPlayerImplPropertyChanged));
        /// <summary>
        /// Identifies the <see cref="PlayerImplPooled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlayerImplPooledProperty = DependencyProperty.Register(nameof(PlayerImplPooled), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnPlayerImplPooledPropertyChanged));
        /// <summary>
        /// Identifies the <see cref="PlayerImplLazily"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlayerImplLazilyProperty = DependencyProperty.Register(nameof(PlayerImplLazily), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnPlayerImplLazilyPropertyChanged));
        /// <summary>
        /// Identifies the <see cref="Repeat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RepeatProperty = DependencyProperty.Register(nameof(Repeat), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnRepeatChanged));
        /// <summary>
        /// Identifies the <see cref="Shuffle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShuffleProperty = DependencyProperty.Register(nameof(Shuffle), typeof(bool), typeof(MediaTrackList), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnShuffleChanged));
        /// <summary>
        /// Identifies the <see cref="Speed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register(nameof(Speed), typeof(double), typeof(MediaTrackList), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnSpeedChanged));
        /// <summary>
        /// Identifies the <see cref="Stretch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(MediaTrackList), new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.None, OnStretchPropertyChanged));
        /// <summary>
        /// Identifies the <see cref="Volume"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(nameof(Volume), typeof(double), typeof(MediaTrackList), new FrameworkPropertyMetadata(.5, FrameworkPropertyMetadataOptions.None, OnVolumeChanged));

        #endregion

        #region Dependency Property Wrappers
        /// <summary>
        /// Gets or sets the aspectRatioPreserved 
        /// </summary>
        public bool AspectRatioPreserved
        {
            get => (bool)GetValue(AspectRatioPreservedProperty);
            set => SetValue(AspectRatioPreservedProperty, value);
        }
        private static void OnAspectRatioPreservedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.AspectRatioPreserved = (bool)eventArgs.NewValue;
            mtl.mt2.AspectRatioPreserved = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets the autoplay 
        /// </summary>
        public bool Autoplay
        {
            get => (bool)GetValue(AutoplayProperty);
            set => SetValue(AutoplayProperty, value);
        }
        private static void OnAutoplayChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.Autoplay = (bool)eventArgs.NewValue;
            mtl.mt2.Autoplay = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets the fade 
        /// </summary>
        public TimeSpan Crossfade
        {
            get => (TimeSpan)GetValue(CrossfadeProperty);
            set => SetValue(CrossfadeProperty, value);
        }
        private static void OnCrossfadeChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.Fade = (TimeSpan)eventArgs.NewValue;
            mtl.mt2.Fade = (TimeSpan)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets the medium.
        /// </summary>
        public Mediums Medium
        {
            get => (Mediums)GetValue(MediumProperty);
            set => SetValue(MediumProperty, value);
        }
        private static void OnMediumChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            // The cache is dropped so GetMediumExtensions recomputes it for the new medium before
            // the rebuild.
            mtl._mediumExtensions = null;
            mtl.CreatePlaylist();
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is muted.
        /// </summary>
        public bool Muted
        {
            get => (bool)GetValue(MutedProperty);
            set => SetValue(MutedProperty, value);
        }
        private static void OnMutedChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.Muted = (bool)eventArgs.NewValue;
            mtl.mt2.Muted = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets the playlist.
        /// Set null to clear the playlist. 
        /// </summary>
        public Uri Path
        {
            get => (Uri)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }
        private static void OnPathChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            if (!URI_INDETERMINATE.Equals(eventArgs.NewValue))
                mtl._playlistPathUris = null;
            // The flag is raised only while this class assigns Path itself, so the callback does
            // not overwrite a playlist already built.
            if (!mtl._onPathChangedBypassCreatePlaylist)
                mtl.CreatePlaylist();
        }
        /// <summary>
        /// Gets or sets the type of the player implementation to be used for the inner controls
        /// </summary>
        public MediaPlayerImpl PlayerImpl
        {
            get => (MediaPlayerImpl)GetValue(PlayerImplProperty);
            set => SetValue(PlayerImplProperty, value);
        }
        private static void OnPlayerImplPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.PlayerImpl = (MediaPlayerImpl)eventArgs.NewValue;
            mtl.mt2.PlayerImpl = (MediaPlayerImpl)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets whether there should be 2 static instances of a player implementation
        /// </summary>
        public bool PlayerImplPooled
        {
            get => (bool)GetValue(PlayerImplPooledProperty);
            set => SetValue(PlayerImplPooledProperty, value);
        }
        private static void OnPlayerImplPooledPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.PlayerImplPooled = (bool)eventArgs.NewValue;
            mtl.mt2.PlayerImplPooled = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets whether the instances of a player implementation should be created lazily
        /// </summary>
        public bool PlayerImplLazily
        {
            get => (bool)GetValue(PlayerImplLazilyProperty);
            set => SetValue(PlayerImplLazilyProperty, value);
        }
        private static void OnPlayerImplLazilyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.PlayerImplLazily = (bool)eventArgs.NewValue;
            mtl.mt2.PlayerImplLazily = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets whether to repeat media reproduction.
        /// A single file repeats itself; a longer playlist starts over after its last file. 
        /// </summary>
        public bool Repeat
        {
            get => (bool)GetValue(RepeatProperty);
            set => SetValue(RepeatProperty, value);
        }
        private static void OnRepeatChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            // For longer lists nothing needs updating here, because PlayNext reads Repeat when the
            // cursor reaches the end.
            if (mtl._mtCurrent != null && mtl._playlist.Count == 1)
                mtl._mtCurrent.Repeat = (bool)eventArgs.NewValue;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the playlist is shuffled.
        /// </summary>
        public bool Shuffle
        {
            get => (bool)GetValue(ShuffleProperty);
            set => SetValue(ShuffleProperty, value);
        }
        /// <summary>
        /// Turning Shuffle on or off rebuilds the playlist and restarts playback from its first
        /// item.
        /// </summary>
        private static void OnShuffleChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
            => ((MediaTrackList)dobj).CreatePlaylist();
        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        public double Speed
        {
            get => (double)GetValue(SpeedProperty);
            // The clamp to 0.3..3.0 applies only through this wrapper; for example, 5.0 becomes
            // 3.0 and 0.1 becomes 0.3. Bindings and direct SetValue calls bypass it.
            set => SetValue(SpeedProperty, Math.Min(Math.Max(value, 0.3), 3.0));
        }
        private static void OnSpeedChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            // The players read the property rather than NewValue, which gives the same value.
            mtl.mt1.Speed = mtl.Speed;
            mtl.mt2.Speed = mtl.Speed;
        }
        /// <summary>
        /// Get or sets how the media will be stretched to fill its container.
        /// </summary>
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }
        private static void OnStretchPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.Stretch = mtl.Stretch;
            mtl.mt2.Stretch = mtl.Stretch;
        }
        /// <summary>
        /// Gets or sets the volume. 
        /// </summary>
        public double Volume
        {
            get => (double)GetValue(VolumeProperty);
            // The clamp to 0..1 applies only through this internal setter. Bindings and direct
            // SetValue calls bypass it.
            internal set => SetValue(VolumeProperty, Math.Min(Math.Max(value, 0.0), 1.0));
        }
        private static void OnVolumeChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            MediaTrackList mtl = (MediaTrackList)dobj;
            mtl.mt1.Volume = mtl.Volume;
            mtl.mt2.Volume = mtl.Volume;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of <see cref="MediaTrackList"/>.
        /// </summary>
        public MediaTrackList()
        {
            InitializeComponent();
            mt1.TrackEnding += OnTrackEnding;
            mt2.TrackEnding += OnTrackEnding;
            mt1.TrackEnded += OnTrackEnded;
            mt2.TrackEnded += OnTrackEnded;

            Loaded += delegate
            {
                AddWindowListener();
            };
        }
        /// <summary>
        /// Stops media playback by both track controls.
        /// </summary>
        public void Pause()
        {
            mt1.Pause();
            mt2.Pause();
        }
        /// <summary>
        /// Continues or starts both track controls, when applicable. 
        /// Starts the entire playlist, when <see cref="Path"/> has been first loaded or after a <see cref="Stop"/> call.
        /// </summary>
        public void Play()
        {
            // With no current player, or a stopped one, Play starts the list via PlayNext. After
            // Stop the cursor is 0, so this is the first item.
            if (_mtCurrent == null || _mtCurrent.State == MediaState.Stop)
            {
                PlayNext();
                return;
            }
            // Both players are checked because during a crossfade both may have been paused.
            if (mt1.State == MediaState.Pause)
                mt1.Play();
            if (mt2.State == MediaState.Pause)
                mt2.Play();
        }
        /// <summary>
        /// Stops media playback by both track controls, and resets their <see cref="MediaTrack.Position"/> back to beginning, clearing their <see cref="MediaTrack.Image"/> caches as well.
        /// </summary>
        public void Stop()
        {
            mt1.Stop();
            mt2.Stop();
            // Both are hidden so a stopped player does not keep showing its last frame.
            mt1.Visibility = Visibility.Hidden;
            mt2.Visibility = Visibility.Hidden;
            // Resetting the cursor and the current player makes the next PlayNext start at the
            // first item on mt1.
            _playlistCursor = 0;
            _mtCurrent = null;
        }
        /// <summary>
        /// Accepts file/pack Uris and resolves directories into their file content, forming a playlist for them.
        /// </summary>
        /// <param name="uris">The uris.</param>
        public void SetPath(Uri[] uris)
        {
            // A null array clears the playlist, and null entries are dropped. Each Uri must be
            // absolute, because LocalPath is unavailable on a relative Uri.
            List<string> localPaths = null;
            if (uris != null)
            {
                localPaths = new List<string>(uris.Length);
                foreach (Uri uri in uris)
                    if (uri != null)
                        localPaths.Add(uri.LocalPath);
            }
            // This route takes LocalPath as it is, so pack Uris here are not resolved against the
            // base directory as they are for Path.
            SetPathForUris(localPaths);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Creates a playlist for the specified <see cref="Uri"/>.
        /// </summary>
        /// <param name="u">The uri.</param>
        /// <param name="mediumExt">The medium ext.</param>
        /// <param name="shuffle">if set to <c>true</c>, shuffle the playlist.</param>
        /// <returns>A playlist</returns>
        protected static List<Uri> CreatePlaylist(Uri u, string[] mediumExt, bool shuffle)
        {
            if (u == null)
                return null;
            return CreatePlaylist(new List<Uri>(1) { u }, mediumExt, shuffle);
        }
        /// <summary>
        /// Creates a playlist for the specified list of <see cref="Uri"/>s.
        /// </summary>
        /// <param name="uris">The uris.</param>
        /// <param name="mediumExt">The medium ext.</param>
        /// <param name="shuffle">if set to <c>true</c> [shuffle].</param>
        /// <returns>A playlist</returns>
        protected static List<Uri> CreatePlaylist(List<Uri> uris, string[] mediumExt, bool shuffle)
        {
            if (uris == null)
                return null;
            List<string> paths = new List<string>(uris.Count);
            foreach (Uri uri in uris)
                paths.Add(ResolveUriToLocalPath(uri));
            return CreatePlaylist(paths, mediumExt, shuffle);
        }
        /// <summary>
        /// Creates a playlist for the specified list of paths.
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="mediumExt">The medium ext.</param>
        /// <param name="shuffle">if set to <c>true</c> [shuffle].</param>
        /// <returns>A playlist</returns>
        protected static List<Uri> CreatePlaylist(List<string> paths, string[] mediumExt, bool shuffle)
        {
            // Null input gives null. An empty list, or one with no matching files, gives an empty
            // list.
            if (paths == null)
                return null;

            List<string> localPaths = new List<string>();
            // Paths that are neither an existing directory nor an existing file are skipped
            // silently. A file listed twice appears twice in the playlist.
            foreach (string path in paths)
            {
                if (path != null)
                {
                    // Forward slashes become backslashes so the Windows file-system checks see a
                    // local path.
                    string localPath = path.Replace("/", "\\");

                    // Directories contribute only their top-level files, grouped by extension in
                    // the order of mediumExt rather than in overall name order.
                    if (Directory.Exists(localPath))
                    {
                        foreach (string ext in mediumExt)
                            localPaths.AddRange(Directory.GetFiles(localPath, $"*.{ext}"));
                    }
                    else if (File.Exists(localPath))
                        foreach (string ext in mediumExt)
                            if (localPath.EndsWith($".{ext}", StringComparison.OrdinalIgnoreCase))
                            {
                                // Reached only when a single file ends with one of the listed
                                // extensions, in any case, as in a directory.
                                localPaths.Add(localPath);
                                break;
                            }
                }
            }

            if (shuffle)
            {
                // Fisher-Yates
                int n = localPaths.Count;
                Random rng = new Random();
                while (n > 1)
                {
                    // Next(0, n) already returns 0..n-1, so k is a valid index and is swapped with
                    // the last unshuffled slot. With 3 items, k is drawn from 0..2 and swapped
                    // with index 2, then from 0..1 and swapped with index 1.
                    int k = (rng.Next(0, n) % n);
                    n--;
                    var value = localPaths[k];
                    localPaths[k] = localPaths[n];
                    localPaths[n] = value;
                }
            }

            // Each path must be absolute, since new Uri rejects a relative one.
            List<Uri> ret = new List<Uri>(localPaths.Count);
            foreach (string lpath in localPaths)
                ret.Add(new Uri(lpath));

            return ret;
        }
        /// <summary>
        /// Returns an array of file extensions derived from <see cref="Medium"/>.
        /// </summary>
        /// <returns>An array of file extensions.</returns>
        protected string[] GetMediumExtensions()
        {
            // The result is cached until Medium changes. For Any, audio extensions come before
            // video ones, so directory playlists list audio files first.
            if (_mediumExtensions == null)
            {
                if (Medium == Mediums.Any)
                {
                    List<string> exts = new List<string>();
                    exts.AddRange(EXTS_AUDIO);
                    exts.AddRange(EXTS_VIDEO);
                    _mediumExtensions = exts.ToArray();
                }
                else if (Medium == Mediums.Audio)
                    _mediumExtensions = EXTS_AUDIO;
                else if (Medium == Mediums.Video)
                    _mediumExtensions = EXTS_VIDEO;
            }
            return _mediumExtensions;
        }
        /// <summary>
        /// Sets local paths to be resolved into a playlist.
        /// </summary>
        /// <param name="uris">The list of local paths.</param>
        protected void SetPathForUris(List<string> uris)
        {
            if (uris == null)
            {
                _playlistPathUris = null;
                CreatePlaylistForUris();
                return;
            }
            // SequenceEqual is order-sensitive, so the same paths in a different order still
            // trigger a rebuild.
            if (_playlistPathUris == null || !_playlistPathUris.SequenceEqual(uris))
            {
                // Copied so later changes to the caller's list cannot affect the next comparison.
                _playlistPathUris = new List<string>(uris);
                CreatePlaylistForUris();
            }
        }
        /// <summary>
        /// Sets <see cref="Path"/> and a playlist based on previously validated playlist.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="validatedPlaylist">The validated playlist.</param>
        protected void SetPathAndValidatedPlaylist(Uri path, List<Uri> validatedPlaylist)
        {
            // The comparison ignores order, so the same set of files in another order, such as a
            // reshuffle, does not restart playback.
            if (!validatedPlaylist
                .OrderBy((t) => t.ToString())
                .SequenceEqual(_playlist.OrderBy((t) => t.ToString())))
            {
                ClearPlaylist();
                // Path is set with the bypass flag raised so the callback does not replace the
                // validated list assigned next. ClearPlaylist must run first, because it resets
                // the cursor and current player for PlayNext.
                _onPathChangedBypassCreatePlaylist = true;
                Path = path;
                _onPathChangedBypassCreatePlaylist = false;
                // Copied so the caller's list is not shared with the playlist.
                _playlist = validatedPlaylist.ToList<Uri>();
                PlayNext();
            }
        }
        #endregion

        #region Private Methods

        private void AddWindowListener()
        {
            // Loaded can fire again when the control re-enters the visual tree. The flag keeps the
            // handlers from being attached twice.
            if (!_windowListenerAdded)
            {
                // Only one attempt is made, one second after the first Loaded. If the control has
                // no window at that moment, pause and resume on activation are never wired, and
                // the flag still stays true.
                DispatcherTimer dt = new DispatcherTimer();
                dt.Interval = TimeSpan.FromMilliseconds(1000);
                dt.Tick += delegate
                {
                    Window window = Window.GetWindow(this);
                    if (window != null)
                    {
                        window.Deactivated += delegate { Pause(); };
                        // Activation calls Play, so a stopped or not-yet-started list begins from
                        // its first item whenever the window is activated.
                        window.Activated += delegate { Play(); };
                    }
                    dt.Stop();
                };
                dt.Start();

                _windowListenerAdded = true;
            }
        }
        private void ClearPlaylist()
        {
            Stop();
            _playlist.Clear();
        }
        private void CreatePlaylist()
        {
            if (Path != null && Path != URI_INDETERMINATE)
                CreatePlaylistForPath();
            else
                CreatePlaylistForUris();
        }
        private void CreatePlaylistForPath()
        {
            // Every rebuild stops playback first, so it restarts from the first item even when the
            // content is unchanged.
            ClearPlaylist();
            if (Path != null)
            {
                _playlist = CreatePlaylist(Path, GetMediumExtensions(), Shuffle);
                PlayNext();
            }
        }
        private void CreatePlaylistForUris()
        {
            ClearPlaylist();
            // Null means no paths are set. The playlist then stays empty after ClearPlaylist,
            // which is how a null path clears it.
            if (_playlistPathUris != null)
            {
                // This is potentially a very heavy method
                // so we'll only apply it when uris differ from the ones 
                // that were previously found.
                _playlist = CreatePlaylist(_playlistPathUris, GetMediumExtensions(), Shuffle);
                _onPathChangedBypassCreatePlaylist = true;
                // The bypass flag keeps OnPathChanged from rebuilding the playlist out of this
                // placeholder. Path then reads non-null for a list built from several paths.
                Path = URI_INDETERMINATE;
                _onPathChangedBypassCreatePlaylist = false;
                PlayNext();
            }
        }
        private void OnTrackEnded(object sender, EventArgs e)
        {
            MediaTrack vt = (MediaTrack)sender;
            // A repeating player loops the same file, so it stays visible.
            if (!vt.Repeat)
                vt.Visibility = Visibility.Hidden;
        }

        private void OnTrackEnding(object sender, EventArgs e)
        {
            // The next track starts from TrackEnding, while hiding the old player waits for its
            // TrackEnded. The two tracks therefore overlap for the crossfade. A one-item list has
            // no next track: MediaTrack.Repeat loops it, or it ends.
            if (_playlist.Count > 1)
                PlayNext();
        }

        private void PlayNext()
        {
            if (_playlist.Count == 0)
                return;

            // A one-item list reuses the same player instead of alternating, and never advances
            // the cursor. Looping is left to MediaTrack.Repeat, set below.
            if (_playlist.Count == 1)
            {
                if (_mtCurrent == null)
                    _mtCurrent = mt1;
                _mtCurrent.Source = _playlist[0];
            }
            else
            {
                // The cursor equals Count once the last item has been started. Without Repeat,
                // Stop hides both players and resets the cursor. With Repeat it wraps to 0 and
                // replays the same order, since the shuffle is not redrawn here.
                if (_playlistCursor == _playlist.Count)
                {
                    if (!Repeat)
                    {
                        Stop();
                        return;
                    }
                    _playlistCursor = 0;
                }

                // Players alternate on every track of a multi-item list, so the outgoing one can
                // fade out while the incoming one fades in. The first track after Stop always
                // lands on mt1.
                _mtCurrent = _mtCurrent == null ? mt1 : (_mtCurrent == mt1 ? mt2 : mt1);
                _mtCurrent.Source = _playlist[_playlistCursor++];
            }

            _mtCurrent.Visibility = Visibility.Visible;
            // Only a one-item list delegates Repeat to the player. Longer lists repeat by wrapping
            // the cursor, which reads Repeat at the end of the list.
            _mtCurrent.Repeat = Repeat && _playlist.Count == 1;
            _mtCurrent.Play();
        }
        private static string ResolveUriToLocalPath(Uri uri)
        {
            string localPath = string.Empty;
            // Only file and pack schemes are accepted. A pack Uri is mapped onto a file under the
            // application's base directory, not onto an embedded resource.
            if (uri.Scheme == "file")
                localPath = uri.LocalPath;
            else if (uri.Scheme == "pack")
                localPath = AppDomain.CurrentDomain.BaseDirectory + uri.LocalPath;
            else
                throw new UriFormatException("invalid Uri scheme: only file/pack are accepted");
            return localPath.Replace("/", "\\");
        }
        #endregion
    }
}
