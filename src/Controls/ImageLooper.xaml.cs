/*
 * A WPF control that shows image files one at a time from a folder, a single file or a given list
 * of URIs, alternating between the two Image elements img1 and img2. Changing Path or Shuffle
 * rebuilds the playlist, and rebuilding always clears and stops first, then starts again from the
 * first entry. Showing an image starts a transition, and the transition restarts the timer. The
 * timer's Alarm calls PlayNext, so the timer and PlayNext keep the loop going. The window's
 * Deactivated and Activated events call Pause and Play.
 */
using Caldafen.Bigbox.Utils.Fu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Caldafen.Bigbox.Controls
{
	public partial class ImageLooper : UserControl
	{
		/// <summary>
		/// Lower-case extensions without the dot. They are matched case-insensitively against file
		/// names in both the folder and the single-file case.
		/// </summary>
		private static readonly string[] EXTS = { "bmp", "gif", "jpg", "jpeg", "png", "tif", "tiff" };

		/// <summary>
		/// Index of the next playlist entry to show. It equals the playlist count after the last
		/// entry, which PlayNext treats as the end of a pass.
		/// </summary>
		private int                   _playlistCursor;
		private List<Uri>             _playlist = new List<Uri>();
		/// <summary>
		/// Which cursor parity img1 takes: 0 puts even indexes on img1, 1 puts odd indexes there.
		/// </summary>
		private int                   _img1Parity;
		/// <summary>
		/// Set on the first Loaded even when no window is found, so the handlers are attached at
		/// most once and never retried.
		/// </summary>
		private bool                  _windowListenerAdded;
		/// <summary>
		/// Its Alarm calls PlayNext. OnDurationChanged replaces it, so handlers must be attached to
		/// each new instance.
		/// </summary>
		private PauseableTimer        _disptimer;

		public ImageLooper()
		{
			InitializeComponent();
			Loaded += (o, e) => AddWindowListener();
			// Uses the Duration value at construction time. A later value set on Duration goes
			// through OnDurationChanged, which builds a new timer.
			_disptimer = new PauseableTimer(Duration);
			_disptimer.Alarm += (o, e) => PlayNext();
		}

		#region Properties (Duration)

		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(ImageLooper),
				new FrameworkPropertyMetadata(TimeSpan.FromSeconds(5), FrameworkPropertyMetadataOptions.None, OnDurationChanged));

		public TimeSpan Duration
		{
			get { return (TimeSpan) GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}

		/// <summary>
		/// The old timer is paused with Wait and dropped. The new one gets its own Alarm handler,
		/// and Play then either starts the playlist (both images hidden) or calls Tick on the new
		/// timer.
		/// </summary>
		private static void OnDurationChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			ImageLooper control = (ImageLooper) dobj;
			if (control._disptimer != null) {
				control._disptimer.Wait();
			}
			control._disptimer = new PauseableTimer((TimeSpan) eventArgs.NewValue);
			control._disptimer.Alarm += (o, e) => control.PlayNext();

			control.Play();
		}

		#endregion

		#region Properties (Path)

		public static readonly DependencyProperty PathProperty =
			DependencyProperty.Register("Path", typeof(Uri), typeof(ImageLooper),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnPathChanged));

		public Uri Path
		{
			get { return (Uri) GetValue(PathProperty); }
			set { SetValue(PathProperty, value); }
		}

		/// <summary>
		/// Any Path change, including to null, clears the images and restarts from the first entry
		/// of a rebuilt playlist.
		/// </summary>
		private static void OnPathChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((ImageLooper) dobj).CreatePlaylist();
		}

		#endregion

		#region Properties (Repeat)

		public static readonly DependencyProperty RepeatProperty =
			DependencyProperty.Register("Repeat", typeof(bool), typeof(ImageLooper),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

		public bool Repeat
		{
			get { return (bool) GetValue(RepeatProperty); }
			set { SetValue(RepeatProperty, value); }
		}

		#endregion

		#region Properties (Shuffle)

		public static readonly DependencyProperty ShuffleProperty =
			DependencyProperty.Register("Shuffle", typeof(bool), typeof(ImageLooper),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnShuffleChanged));

		public bool Shuffle
		{
			get { return (bool) GetValue(ShuffleProperty); }
			set { SetValue(ShuffleProperty, value); }
		}

		/// <summary>
		/// Rebuilds even when turning shuffle off, so the order goes back to extension-grouped and
		/// playback restarts from the first entry.
		/// </summary>
		private static void OnShuffleChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((ImageLooper) dobj).CreatePlaylist();
		}

		#endregion

		#region Properties (Stretch)

		public static readonly DependencyProperty StretchProperty =
			DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ImageLooper),
				new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.None, OnStretchChanged));

		public Stretch Stretch
		{
			get { return (Stretch) GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}

		/// <summary>
		/// Both images get the same Stretch, so switching between them never changes the layout
		/// mode.
		/// </summary>
		private static void OnStretchChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			ImageLooper e = (ImageLooper) dobj;
			e.img1.Stretch = (Stretch) eventArgs.NewValue;
			e.img2.Stretch = (Stretch) eventArgs.NewValue;
		}

		#endregion

		#region Properties (Transition)

		public static readonly DependencyProperty TransitionProperty =
			DependencyProperty.Register("Transition", typeof(TransitionMode), typeof(ImageLooper),
				new FrameworkPropertyMetadata(TransitionMode.None, FrameworkPropertyMetadataOptions.None, null));

		public enum TransitionMode
		{
			None,
			Fade,
		}

		public TransitionMode Transition
		{
			get { return (TransitionMode) GetValue(TransitionProperty); }
			set { SetValue(TransitionProperty, value); }
		}

		#endregion

		/// <summary>
		/// Path is cleared first because its change callback rebuilds and clears the playlist.
		/// Setting it after assigning _playlist would wipe the new list. With null uris, the
		/// control is left stopped and empty.
		/// </summary>
		public void CreatePlaylist(Uri[] uris)
		{
			Path = null;
			ClearPlaylist();
			if (uris != null) {
				_playlist = new List<Uri>(uris);
				SetupBackgroundColor();
				PlayNext();
			}
		}

		public void Pause()
		{
			_disptimer.Wait();
		}

		/// <summary>
		/// Both images are hidden only initially or after Stop, so this restarts from the cursor,
		/// which Stop sets to 0. Otherwise it resumes the existing timer.
		/// </summary>
		public void Play()
		{
			if (img1.Visibility == Visibility.Hidden && img2.Visibility == Visibility.Hidden) {
				PlayNext();
				return;
			}
			_disptimer.Tick();
		}

		/// <summary>
		/// Keeps the playlist itself, so a later Play starts the same list from its first entry.
		/// </summary>
		public void Stop()
		{
			_disptimer.Reset();
			_playlistCursor = 0;
			_img1Parity = 0;
			img1.Visibility = Visibility.Hidden;
			img2.Visibility = Visibility.Hidden;
			img1.Source = null;
			img2.Source = null;
		}

		private void AddWindowListener()
		{
			if (_windowListenerAdded) {
				return;
			}
			Window window = Window.GetWindow(this);
			if (window != null) {
				window.Deactivated += (o1, e1) => { Pause(); };
				window.Activated += (o1, e1) => { Play(); };
			}
			_windowListenerAdded = true;
		}

		/// <summary>
		/// Stop runs first so no visible image refers to the emptied list. The background becomes
		/// transparent because the count is now 0.
		/// </summary>
		private void ClearPlaylist()
		{
			Stop();
			_playlist.Clear();
			SetupBackgroundColor();
		}

		/// <summary>
		/// Builds the playlist from Path: every matching image in a folder, or the file itself if
		/// its extension is listed. It then optionally shuffles, converts the paths to URIs and
		/// shows the first entry. A path that is neither an existing folder nor an existing file
		/// gives an empty playlist.
		/// </summary>
		private void CreatePlaylist()
		{
			ClearPlaylist();

			if (Path != null) {
				string       path      = SwissArmyTools.ConvertUriToLocalPath(Path);
				List<string> filePaths = new List<string>();
				if (Directory.Exists(path)) {
					foreach (string ext in EXTS) {
						// A three-letter pattern also finds longer extensions ("*.tif" finds .tiff),
						// so only the exact extension is kept.
						filePaths.AddRange(Directory.GetFiles(path, "*." + ext).Where(f => f.EndsWith("." + ext, StringComparison.OrdinalIgnoreCase)));
					}
				} else if (File.Exists(path)) {
					foreach (string ext in EXTS) {
						// Suffix match in any case. A single file outside EXTS gives an empty
						// playlist.
						if (path.EndsWith("." + ext, StringComparison.OrdinalIgnoreCase)) {
							filePaths.Add(path);
							break;
						}
					}
				}

				// Fisher–Yates from the end: k is in 0..count-1 before the decrement, so the
				// modulo leaves it unchanged. Example: 3 files with draws 2 then 0 swap index 2
				// with itself, then swap index 0 with 1.
				if (Shuffle) {
					int count = filePaths.Count;
					Random rand = new Random();
					while (count > 1) {
						int k = rand.Next(0, count) % count;
						count--;
						string temp = filePaths[k];
						filePaths[k] = filePaths[count];
						filePaths[count] = temp;
					}
				}

				_playlist = new List<Uri>(filePaths.Count);
				foreach (string filePath in filePaths) {
					_playlist.Add(new Uri(filePath));
				}
			}
			SetupBackgroundColor();
			PlayNext();
		}

		private void PlayNext()
		{
			// An empty playlist shows nothing and does not restart the timer.
			if (_playlist.Count == 0) {
				return;
			}

			// A single entry always goes to img1 with no transition, so the timer is not restarted
			// from here.
			if (_playlist.Count == 1) {
				img1.Visibility = Visibility.Visible;
				img2.Visibility = Visibility.Hidden;
				SwissArmyTools.SetImageSourceAsync(img1, _playlist[0], true);
				return;
			}

			// With Repeat off, Stop hides both images. Play then begins a new pass from index 0.
			if (_playlistCursor == _playlist.Count) {
				if (!Repeat) {
					Stop();
					return;
				}
				_playlistCursor = 0;
				// For an odd count, the last and first entries have the same cursor parity, so
				// flipping the parity puts index 0 on the other Image. Example with 3 entries and
				// parity 0: 0→img1, 1→img2, 2→img1, then after the flip 0→img2.
				if (_playlist.Count % 2 == 1) {
					_img1Parity = _img1Parity == 0 ? 1 : 0;
				}
			}

			// The image not chosen still holds the previous picture, which the transition hides or
			// fades out.
			Image imgNEW = (_playlistCursor % 2) == _img1Parity ? img1 : img2;
			Image imgOLD = imgNEW == img1 ? img2 : img1;
			SwissArmyTools.SetImageSourceAsync(imgNEW, _playlist[_playlistCursor++], true);
			StartTransition(imgNEW, imgOLD);
		}

		private void SetupBackgroundColor()
		{
			// Transparent for zero or one entry, and black once images alternate.
			if (_playlist == null || _playlist.Count < 2) {
				gridParent.Background = Brushes.Transparent;
				return;
			}
			gridParent.Background = Brushes.Black;
		}

		private void StartTransition(Image imgNEW, Image imgOLD)
		{
			switch (Transition) {
			case TransitionMode.None: StartTransition_NONE(imgNEW, imgOLD); break;
			case TransitionMode.Fade: StartTransition_FADE(imgNEW, imgOLD); break;
			}
		}

		/// <summary>
		/// Swaps instantly and starts the display interval at once.
		/// </summary>
		private void StartTransition_NONE(Image imgNEW, Image imgOLD)
		{
			imgNEW.Visibility = Visibility.Visible;
			imgOLD.Visibility = Visibility.Hidden;
			_disptimer.Restart();
		}

		/// <summary>
		/// Both images stay visible during the one-second crossfade, fading the new one in over the
		/// old.
		/// </summary>
		private void StartTransition_FADE(Image imgNEW, Image imgOLD)
		{
			imgNEW.Visibility = Visibility.Visible;
			imgOLD.Visibility = Visibility.Visible;

			DoubleAnimationUsingKeyFrames fadeIn = new DoubleAnimationUsingKeyFrames();
			fadeIn.Duration = TimeSpan.FromSeconds(1.0);
			fadeIn.KeyFrames.Add(new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(0.0)));
			// Fades up to 1: the images already show through this control's Opacity, so a
			// partially transparent looper keeps its level.
			fadeIn.KeyFrames.Add(new SplineDoubleKeyFrame(1.0, KeyTime.FromPercent(1.0)));
			Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTarget(fadeIn, imgNEW);

			DoubleAnimationUsingKeyFrames fadeOut = new DoubleAnimationUsingKeyFrames();
			fadeOut.Duration = TimeSpan.FromSeconds(1.0);
			fadeOut.KeyFrames.Add(new SplineDoubleKeyFrame(1.0, KeyTime.FromPercent(0.0)));
			fadeOut.KeyFrames.Add(new SplineDoubleKeyFrame(0.0, KeyTime.FromPercent(1.0)));
			Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTarget(fadeOut, imgOLD);

			Storyboard storyboard = new Storyboard
			{
				Children = { fadeIn, fadeOut },
			};
			// The display interval is counted from the end of the fade, so each image is on screen
			// for about Duration plus one second.
			storyboard.Completed += (o, e) => _disptimer.Restart();
			storyboard.Begin();
		}

	}
}
