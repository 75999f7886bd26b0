using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Caldafen.Bigbox.Utils;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;
using Caldafen.Bigbox.Utils.Media;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Controls
{
	/// <summary>
	/// Interaction logic for MediaTrack.xaml
	/// </summary>
	public partial class MediaTrack : UserControl, IBigBoxThemeElementPlugin
	{
		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty AspectRatioPreservedProperty
				= DependencyProperty.Register("AspectRatioPreserved", typeof(Boolean), typeof(MediaTrack),
					new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAspectRatioPreservedPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty AutoplayProperty
				= DependencyProperty.Register("Autoplay", typeof(Boolean), typeof(MediaTrack),
					new FrameworkPropertyMetadata(false));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty FadeProperty
			= DependencyProperty.Register("Fade", typeof(TimeSpan), typeof(MediaTrack),
				new FrameworkPropertyMetadata(TimeSpan.Zero));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty MutedProperty
			= DependencyProperty.Register("Muted", typeof(Boolean), typeof(MediaTrack),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnMutedPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity",
			typeof(Double), typeof(MediaTrack), new FrameworkPropertyMetadata(1.0));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty PlayerImplProperty = DependencyProperty.Register("PlayerImpl",
			typeof(MediaPlayerImpl), typeof(MediaTrack), new FrameworkPropertyMetadata(MediaPlayerImpl.Default,
				FrameworkPropertyMetadataOptions.None, OnPlayerImplPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty PlayerImplPooledProperty
				= DependencyProperty.Register("PlayerImplPooled", typeof(Boolean), typeof(MediaTrack),
					new FrameworkPropertyMetadata(false));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty PlayerImplLazilyProperty
				= DependencyProperty.Register("PlayerImplLazily", typeof(Boolean), typeof(MediaTrack),
					new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnPlayerImplLazilyPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty RepeatProperty = DependencyProperty.Register("Repeat",
			typeof(Boolean), typeof(MediaTrack), new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.None, OnRepeatPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty SourceProperty
			= DependencyProperty.Register("Source", typeof(Uri), typeof(MediaTrack),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSourcePropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty SpeedProperty
				= DependencyProperty.Register("Speed", typeof(Double), typeof(MediaTrack),
					new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnSpeedPropertyChanged));

		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty StretchProperty
				= DependencyProperty.Register("Stretch", typeof(Stretch), typeof(MediaTrack),
					new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.None, OnStretchPropertyChanged));
		/// <summary>
		/// DependencyProperty
		/// </summary>
		public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume",
			typeof(Double), typeof(MediaTrack), new FrameworkPropertyMetadata(1.0,
				FrameworkPropertyMetadataOptions.None, OnVolumePropertyChanged));

		private Storyboard?    _sbFading;
		/// <summary>
		/// The state is tracked locally rather than queried from the player. Play, Pause and Stop
		/// rely on it to skip repeated calls.
		/// </summary>
		private MediaState     _medState;
		private IMediaPlayer?  _mediaPlayer;
		private PauseableTimer? _fadeoutTimer;
		/// <summary>
		/// Holds the Source whose repeat fade-in has already run. It is compared by reference
		/// equality with Source.
		/// </summary>
		private Uri? _sourceRepeatingTrack4SB;

		private Boolean _windowListenerAdded;

		/// <summary>MediaTrack</summary>
		public MediaTrack()
		{
			InitializeComponent();

			// The starting volume comes from the shared setting. It is re-read on each load and
			// whenever that setting changes.
			this.Volume = BigboxShusher.Instance.Volume4Video;

			Loaded += (o, e) => ConfigMediaPlayer(true);
			Unloaded += (o, e) => ConfigMediaPlayer(false);
			SizeChanged += (o, e) => ConfigVideoAspectRatio();
		}

		/// <summary>Prevents the video being stretched to fill space</summary>
		public Boolean AspectRatioPreserved
		{
			get => (Boolean)GetValue(AspectRatioPreservedProperty);
			set => SetValue(AspectRatioPreservedProperty, value);
		}
		private static void OnAspectRatioPreservedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MediaTrack)dobj).ConfigVideoAspectRatio();
		}

		/// <summary>Flags the element to perform play operation when the Source becomes available</summary>
		public Boolean Autoplay
		{
			get => (Boolean)GetValue(AutoplayProperty);
			set => SetValue(AutoplayProperty, value);
		}

		/// <summary>Interval which media playback fades</summary>
		public TimeSpan Fade
		{
			get => (TimeSpan)GetValue(FadeProperty);
			set => SetValue(FadeProperty, value);
		}

		/// <summary>Allos the media output to be muted</summary>
		public Boolean Muted
		{
			get => (Boolean)GetValue(MutedProperty);
			set => SetValue(MutedProperty, value);
		}
		private static void OnMutedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			var c = (MediaTrack)dobj;
			if (c._mediaPlayer != null)
				c._mediaPlayer.Muted = (Boolean)eventArgs.NewValue;
		}

		/// <summary>Opacity of the media element</summary>
		public Double Opacity
		{
			get => (Double)GetValue(OpacityProperty);
			set
			{
				// The 0–1 clamp applies only through this CLR setter, for the same reason as
				// Volume.
				SetValue(OpacityProperty, Math.Min(Math.Max(value, 0.0), 1.0));
			}
		}

		/// <summary>Specified player implementation</summary>
		public MediaPlayerImpl PlayerImpl
		{
			get => (MediaPlayerImpl)GetValue(PlayerImplProperty);
			set => SetValue(PlayerImplProperty, value);
		}
		/// <summary>
		/// The implementation is fixed once a player exists. PlayerImpl must be set before Loaded,
		/// or, when lazy, before the first Source.
		/// </summary>
		private static void OnPlayerImplPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			if (((MediaTrack)dobj)._mediaPlayer != null)
				throw new InvalidOperationException("implementation has already been defined");
		}

		/// <summary>Flags last player impl instance was returned to poolfor future reuse</summary>
		public Boolean PlayerImplPooled
		{
			get => (Boolean)GetValue(PlayerImplPooledProperty);
			set => SetValue(PlayerImplPooledProperty, value);
		}

		/// <summary>Bootstrap loading deferred until Source Uri property is defined</summary>
		public Boolean PlayerImplLazily
		{
			get => (Boolean)GetValue(PlayerImplLazilyProperty);
			set => SetValue(PlayerImplLazilyProperty, value);
		}
		private static void OnPlayerImplLazilyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			var c = (MediaTrack)dobj;
			// Only applies while loaded and without a Source. Turning lazy on removes the player,
			// and turning it off creates one.
			if (c.Source == null && c.IsLoaded)
				c.ConfigMediaPlayer(!((Boolean)eventArgs.NewValue));
		}

		/// <summary>Restart media playback when finsished</summary>
		public Boolean Repeat
		{
			get => (Boolean)GetValue(RepeatProperty);
			set => SetValue(RepeatProperty, value);
		}
		private static void OnRepeatPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			var c = (MediaTrack)dobj;
			if (c._mediaPlayer != null)
				c._mediaPlayer.Repeat = (Boolean)eventArgs.NewValue;
		}

		/// <summary>Uri of the resource to play</summary>
		public Uri? Source
		{
			get => (Uri?)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}
		private static void OnSourcePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			MediaTrack c = (MediaTrack)dobj;

			// Clearing the tracker makes SetupStoryboard treat the next open as a first play, so a
			// new Source fades in even with Repeat on.
			c._sourceRepeatingTrack4SB = null;

			// Lazy loading of player implementation when Source becomes available
			if (c.PlayerImplLazily)
			{
				// Only the null/non-null transitions create or tear down the player. Switching
				// from one non-null Uri to another reuses the existing player.
				if (eventArgs.OldValue == null)
				{
					// Defer load of server-side player impl until source is pending. Before
					// Loaded, Loaded creates it, so it is configured once
					if (c.IsLoaded)
						c.ConfigMediaPlayer(true);
				}
				else if (eventArgs.NewValue == null)
				{
					// Rollback: Remove the internal child if source isn't longer available
					c.ConfigMediaPlayer(false);
				}
			}

			if (c._mediaPlayer != null)
			{
				c._mediaPlayer.Source = (Uri?)eventArgs.NewValue;

				if (c.Autoplay)
					c.Play();
			}
		}

		/// <summary>Playback speed of the media file</summary>
		public Double Speed
		{
			get => (Double)GetValue(SpeedProperty);
			set => SetValue(SpeedProperty, value);
		}
		private static void OnSpeedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			MediaTrack c = (MediaTrack)dobj;
			if (c._mediaPlayer != null)
				c._mediaPlayer.Speed = (double)eventArgs.NewValue;
		}

		/// <summary>Gets the current player state</summary>
		public MediaState State => _medState;

		/// <summary>Determines how source media resource is displayed</summary>
		public Stretch Stretch
		{
			get => (Stretch)GetValue(StretchProperty);
			set => SetValue(StretchProperty, value);
		}
		private static void OnStretchPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MediaTrack)dobj).ConfigVideoAspectRatio();
		}

		/// <summary>Volume of the audio output</summary>
		public Double Volume
		{
			get => (Double)GetValue(VolumeProperty);
			// The 0–1 clamp applies only through this setter. Bindings, styles and XAML write the
			// dependency property with SetValue directly.
			internal set => SetValue(VolumeProperty, Math.Min(Math.Max(value, 0.0), 1.0));
		}
		private static void OnVolumePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			MediaTrack c = (MediaTrack)dobj;
			if (c._mediaPlayer != null)
				c._mediaPlayer.Volume = (Double)eventArgs.NewValue;
		}

		/// <summary>Pause media playback</summary>
		public void Pause()
		{
			if (_mediaPlayer == null)
				return;

			if (_medState == MediaState.Play)
			{
				_fadeoutTimer?.Wait();
				_sbFading?.Pause(this);
				_mediaPlayer.Pause();
				_medState = MediaState.Pause;
			}
		}

		/// <summary>Begin media playback</summary>
		public void Play()
		{
			if (_mediaPlayer == null)
				return;
			
			if (_medState != MediaState.Play)
			{
				// The fade-out timer and the storyboard are resumed and paused in step with Play
				// and Pause, so TrackEnding stays aligned with playback position.
				_fadeoutTimer?.Tick();
				_sbFading?.Resume(this);
				_mediaPlayer.Play();

				if (this.Speed != 1.0 && _mediaPlayer.Impl == MediaPlayerImpl.WMP)
				{
					// WMP-04:
					// In order to change playback rate, run WMP at 100%, then set rate after 500ms
					// Set playback speed at 100% rate compensate backwards
					_mediaPlayer.Speed = 1.0;

					// The timer reads this.Speed when it fires, so a Speed change made during the
					// 500 ms wait is the one applied.
					DispatcherTimer dtSpeedHack = new DispatcherTimer();
					dtSpeedHack.Interval = TimeSpan.FromMilliseconds(500);
					dtSpeedHack.Tick += (o, e) =>
					{
						dtSpeedHack.Stop();
						if (_mediaPlayer != null)
							_mediaPlayer.Speed = this.Speed;
					};
					dtSpeedHack.Start();
				}

				_medState = MediaState.Play;
			}
		}

		/// <summary>Stop media playback and reset playhead</summary>
		public void Stop()
		{
			if (_mediaPlayer == null)
				return;
			
			// Only Play and Pause states are torn down, but the player is always hidden. It stays
			// hidden until OnMediaOpened shows it again.
			if (_medState == MediaState.Play || _medState == MediaState.Pause)
			{
				if (_fadeoutTimer != null)
				{
					_fadeoutTimer.Wait();
					_fadeoutTimer = null;
				}
				
				if (_sbFading != null)
				{
					_sbFading.Stop(this);
					_sbFading = null;
				}

				_mediaPlayer.Stop();
				_medState = MediaState.Stop;
				// Clearing the tracker means replaying the same Source fades in again.
				_sourceRepeatingTrack4SB = null;
			}

			// Prime UI by setting visibility to hidden
			_mediaPlayer.Visibility = Visibility.Hidden;
		}
		/// <summary>TrackEnded</summary>
		public event EventHandler? TrackEnded;
		protected virtual void OnTrackEnded(EventArgs e)
		{
			TrackEnded?.Invoke(this, e);
		}
		/// <summary>TrackEnding</summary>
		public event EventHandler? TrackEnding;
		protected virtual void OnTrackEnding(EventArgs e)
		{
			// The timer is cleared before raising the event, so a later Pause or Stop does not act
			// on a timer that has already fired.
			_fadeoutTimer = null;
			TrackEnding?.Invoke(this, e);
		}

		#region Custom Code

		/// <inheritdoc/>
		public void OnSelectionChanged(FilterType filterType, String filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			BigboxShusher.Instance.HollaSelection(game);
		}

		#endregion

		#region IBigBoxThemeElementPlugin Stub Methods

		/// <inheritdoc/>
		public bool OnDown(bool held) => false;
		/// <inheritdoc/>
		public bool OnEnter() => false;
		/// <inheritdoc/>
		public bool OnEscape() => false;
		/// <inheritdoc/>
		public bool OnLeft(bool held) => false;
		/// <inheritdoc/>
		public bool OnPageDown() => false;
		/// <inheritdoc/>
		public bool OnPageUp() => false;
		/// <inheritdoc/>
		public bool OnRight(bool held) => false;
		/// <inheritdoc/>
		public bool OnUp(bool held) => false;

		#endregion

		#region Private Code

		/// <summary>Minimizes media exposure when application is not focused</summary>
		private void AddWindowListener()
		{
			// Listeners are attached at most once per instance across load/unload cycles.
			if (_windowListenerAdded)
				return;

			// 3.0.3.0: Must wait 1000ms for the element's first render until it can
			// can trust that Window.GetWindow() will produce a non-NULL reference
			if (!ChildOfMediaTrackList())
			{
				DispatcherTimer dt = new DispatcherTimer();
				dt.Interval = TimeSpan.FromMilliseconds(1000);
				dt.Tick += (o, e) =>
				{
					dt.Stop();
					Window? w = Window.GetWindow(this);
					if (w != null)
					{
						// Deactivation pauses playback and activation calls Play.
						w.Deactivated += (o1, e1) => this.Pause();
						w.Activated += (o1, e1) => this.Play();
					}
				};
				dt.Start();
			}

			_windowListenerAdded = true;
		}

		/// <summary>
		/// Tests whether or not origin is a child of MediaTrackList instance. With this,
		/// there is not a need (or benefit) to implement for example UserControl.Load. MTL
		/// implements IUserControl, and thus taps into the LB startup triggers
		/// </summary>
		private Boolean ChildOfMediaTrackList()
		{
			DependencyObject o = this;
			while (o != null)
			{
				if (typeof(MediaTrackList).IsAssignableFrom(o.GetType()))
					return true;
				o = LogicalTreeHelper.GetParent(o);
			}
			return false;
		}

		private void ConfigMediaPlayer(Boolean loaded)
		{
			if (loaded)
			{
				// Skip configuration if PlayerImplLazily == true && Source == null
				if (!PlayerImplLazily || Source != null)
				{
					if (_mediaPlayer == null)
					{
						if (this.PlayerImplPooled)
							_mediaPlayer = MediaPlayerPool.Instance.BorrowMediaPlayer(PlayerImpl);
						else
							_mediaPlayer = MediaPlayerFactory.Instance.CreateMediaPlayer(PlayerImpl);
					}

					// Configure defaults
					if (_mediaPlayer != null)
					{
						mpNullMessage.Visibility = Visibility.Hidden;
						try { housingGrid.Children.Add((UIElement)_mediaPlayer); }
						catch (ArgumentException) { } // throws when key pooled player control condition is present

						// Repeats are routed through OnMediaOpened so every loop rebuilds the
						// storyboard and restarts the fade.
						_mediaPlayer.MediaOpened += this.OnMediaOpened;
						_mediaPlayer.MediaRepeating += this.OnMediaOpened;
						_mediaPlayer.MediaEnded += this.OnMediaEnded;
						_mediaPlayer.Muted = this.Muted;
						_mediaPlayer.Repeat = this.Repeat;
						_mediaPlayer.Speed = this.Speed;
						_mediaPlayer.Volume = this.Volume;
						_mediaPlayer.Source = Source;
						// The state is reset to Stop so that the Autoplay call below is not
						// skipped by Play's state check.
						_medState = MediaState.Stop;

						// Autoplay is held back while the element is not Visible.
						if (this.Autoplay && Visibility == Visibility.Visible)
							Play();

						// Subscribing before reading Volume4Video means a change raised between
						// the two steps is not lost.
						BigboxShusher.Instance.StateChanged += OnBigboxShusherStateChanged;
						this.Volume = BigboxShusher.Instance.Volume4Video;

						AddWindowListener();
					}
					else
						mpNullMessage.Visibility = Visibility.Visible;
				}
			}
			else
			{
				if (_mediaPlayer != null)
				{
					_mediaPlayer.MediaOpened -= this.OnMediaOpened;
					_mediaPlayer.MediaRepeating -= this.OnMediaOpened;
					_mediaPlayer.MediaEnded -= this.OnMediaEnded;
					Stop();

					// Detaching the control from housingGrid before returning it to the pool
					// leaves it without a parent, so another MediaTrack can host it. A player the
					// pool rejects is disposed.
					housingGrid.Children.Clear();
					if (!MediaPlayerPool.Instance.ReturnMediaPlayer(_mediaPlayer))
						_mediaPlayer.Dispose();
					_mediaPlayer = null;
				}

				BigboxShusher.Instance.StateChanged -= OnBigboxShusherStateChanged;
			}
		}

		private void ConfigVideoAspectRatio()
		{
			if (_mediaPlayer != null)
			{
				// Stretch.None means automatic here and is never passed to the player; it resolves
				// to Fill or Uniform.
				if (Stretch == Stretch.None)
				{
					if (this.AspectRatioPreserved)
					{
						double threshold = 0.20;
						double aspectRatioElement = this._mediaPlayer.Aspect;
						if (aspectRatioElement > 0)
						{
							// This compares the video aspect with the element aspect relative to
							// the video. For example, 16:9 (1.778) in a 4:3 box (1.333) differs by
							// 0.25, which exceeds 0.20, so Uniform is used. In a 1.6 box it
							// differs by 0.10, so Fill is used. Before layout, ActualHeight is 0:
							// the ratio becomes infinity (Uniform), or NaN when the width is also
							// 0, and NaN fails the test (Fill).
							double parentElement = this.ActualWidth / this.ActualHeight;
							double aspectRatioDiff = Math.Abs((aspectRatioElement - parentElement) / aspectRatioElement);
							if (aspectRatioDiff > threshold)
								_mediaPlayer.Stretch = Stretch.Uniform;
							else
								_mediaPlayer.Stretch = Stretch.Fill;
						}
						else
							_mediaPlayer.Stretch = Stretch.Fill;
					}
					else
						_mediaPlayer.Stretch = Stretch.Fill;
				}
				else
					_mediaPlayer.Stretch = Stretch;
			}
		}

		private void OnBigboxShusherStateChanged(object source, EventArgs e)
		{
			// Raised from non-ui thread, so we need to Invoke() dispatch back to ui-thread its occuring on
			Dispatcher.Invoke(() =>
			{
				this.Volume = BigboxShusher.Instance.Volume4Video;
			});
		}

		private void OnMediaEnded(object? sender, EventArgs e)
		{
			// Resetting to Stop lets the next Play call go through its state check.
			_medState = MediaState.Stop;
			OnTrackEnded(e);
		}

		/// <summary>Called when media data is available from pipeline</summary>
		private void OnMediaOpened(Object? sender, EventArgs e)
		{
			if (_mediaPlayer == null)
				return;

			TimeSpan tsFade = SetupStoryboard();

			// Begin with isControllable true is what lets Pause(this), Resume(this) and Stop(this)
			// control this storyboard later.
			if (_sbFading != null)
				_sbFading.Begin(this, true);

			if (!Repeat)
			{
				// The timer exists only without Repeat. Its alarm raises TrackEnding at the point
				// where the fade-out starts.
				_fadeoutTimer = new PauseableTimer(tsFade);
				_fadeoutTimer.Alarm += (o, ea) => OnTrackEnding( EventArgs.Empty );
				_fadeoutTimer.Tick();
			}
			
			ConfigVideoAspectRatio();

			if (_mediaPlayer != null)
				_mediaPlayer.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Sets up animations
		/// </summary>
		/// <returns>duration of media</returns>
		private TimeSpan SetupStoryboard()
        {
			// SetupStoryboard reads _mediaPlayer without a null check, so callers must confirm a
			// player is attached. A Speed of zero or less, or an unknown (zero) duration, yields
			// no storyboard and a zero return.
			if (Speed <= 0 || _mediaPlayer.Duration == TimeSpan.Zero)
			{
				_sbFading = null;
				return TimeSpan.Zero;
			}

			// Calculate duration (speed effected)
			double durTotalMs = _mediaPlayer.Duration.TotalMilliseconds;
			durTotalMs /= Speed;

			TimeSpan tsFadeIn = this.Fade;
			TimeSpan tsFadeOut = this.Fade;

			// With Repeat, the first open of a Source fades in but does not fade out. Later loops
			// of the same Source, arriving through MediaRepeating, get no fades, so both fractions
			// are 0 and no storyboard is built.
			if (this.Repeat)
			{
				// Fade transitions if Source property updated
				if (this.Source == _sourceRepeatingTrack4SB)
				{
					tsFadeIn = TimeSpan.Zero;
					tsFadeOut = TimeSpan.Zero;
				}
				else
				{
					// Track current media for future comparison
					_sourceRepeatingTrack4SB = this.Source;
					
					// Always disable repeating fadeout if *first time*
					tsFadeOut = TimeSpan.Zero;
				}
			}

			// Each fade is capped at half the scaled duration, so the fade-in and fade-out can
			// meet but never cross. An 8 s Fade on a 10 s track gives 0.8, which is capped to 0.5.
			double percentFadeIn = Math.Min(tsFadeIn.TotalMilliseconds / durTotalMs, 0.5);
			double percentFadeOut = Math.Min(tsFadeOut.TotalMilliseconds / durTotalMs, 0.5);

			_sbFading = null;
			if (percentFadeIn > 0 || percentFadeOut > 0)
			{
				// Create DoubleAnimation, animate Opacity. If this element has an opacity
				// specified in the XAML, set the animation to be relative to it
				DoubleAnimationUsingKeyFrames animOpacity = new DoubleAnimationUsingKeyFrames();
				animOpacity.BeginTime = TimeSpan.Zero;
				animOpacity.Duration = new Duration( new TimeSpan(0, 0, 0, 0, (int)durTotalMs) );

				// Key Frame: 0%
				if (percentFadeIn > 0)
					animOpacity.KeyFrames.Add( new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(0.00)) );
				// Key Frame: [Fade]% - User defined
				animOpacity.KeyFrames.Add( new SplineDoubleKeyFrame(Opacity, KeyTime.FromPercent(percentFadeIn)) );
				// Key Frame: [100%-Fade]% - User defined
				animOpacity.KeyFrames.Add( new SplineDoubleKeyFrame(Opacity, KeyTime.FromPercent(1.0 - percentFadeOut)) );
				// Key Frame: 100%
				if (percentFadeOut > 0)
					animOpacity.KeyFrames.Add( new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(1.00)) );

				Storyboard.SetTargetProperty(animOpacity, new PropertyPath(UIElement.OpacityProperty));
				Storyboard.SetTarget(animOpacity, this);

				// Create DoubleAnimation, animate Volume. It targets this control's Volume, which
				// OnVolumePropertyChanged hands on to the player. It fades to and from the volume
				// set on the control, and lets go of it when done, so later settings are heard
				double volume = (double)GetAnimationBaseValue(VolumeProperty);
				DoubleAnimationUsingKeyFrames animVolume = new DoubleAnimationUsingKeyFrames();
				animVolume.BeginTime = TimeSpan.Zero;
				animVolume.FillBehavior = FillBehavior.Stop;
				animVolume.Duration = new Duration( new TimeSpan(0, 0, 0, 0, (int)durTotalMs) );

				// Key Frame: 0%
				if (percentFadeIn > 0)
					animVolume.KeyFrames.Add( new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(0.00)) );
				// Key Frame: [Fade]% - User defined
				animVolume.KeyFrames.Add( new SplineDoubleKeyFrame(volume, KeyTime.FromPercent(percentFadeIn)) );
				// Key Frame: [100%-Fade]% - User defined
				animVolume.KeyFrames.Add( new SplineDoubleKeyFrame(volume, KeyTime.FromPercent(1.0 - percentFadeOut)) );
				// Key Frame: 100%
				if (percentFadeOut > 0)
					animVolume.KeyFrames.Add( new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(1.00)) );

				Storyboard.SetTargetProperty(animVolume, new PropertyPath(MediaTrack.VolumeProperty));
				Storyboard.SetTarget(animVolume, this);

				// Storyboard definition
				_sbFading = new Storyboard();
				_sbFading.Children.Add(animOpacity);
				_sbFading.Children.Add(animVolume);
			}

			// The return value is the playback time before the fade-out begins, and it becomes the
			// fade-out timer's interval. For example, a 20 s track at Speed 2 lasts 10000 ms; with
			// a 2 s Fade both fractions are 0.2, so this returns 8000 ms. Without a fade-out, it
			// returns the whole scaled duration.
			return new TimeSpan(0, 0, 0, 0, (int)(durTotalMs * (1.0 - percentFadeOut)));
		}

		#endregion
	}
}
