/*
 * A framed screen control that plays a looping video, an underlay video, a looping image overlay
 * and an audio track inside a rectangle cut out of a frame image. Each dependency property
 * callback forwards its value to the child players, which the constructor builds once after the
 * XAML tree exists. The players live either in a grid inside the CRT curvature container or in the
 * flat grid. Which one depends on VideoSimulateCRT and on whether the effective engine is WMP, and
 * changing either of those moves them. A frame change raises Transition, loads the image
 * asynchronously and shows a black backing after a short delay.
 */
using Caldafen.Bigbox.Utils.Fu;
using Caldafen.Bigbox.Utils.Media;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Caldafen.Bigbox.Controls
{
    /// <summary>
    /// Interaction logic for VideoLooperFramed.xaml
    /// </summary>
    public partial class VideoLooperFramed : UserControl, IContainerTransitionable
    {
        #region Dependency Properties

        /// <summary>
        /// Fixed en-US culture, so position strings always use a dot as the decimal mark whatever
        /// the user's locale. Commas never reach the parser as group separators, because the string
        /// is split on commas first.
        /// </summary>
        private static readonly IFormatProvider FP_NUM_EN_US = CultureInfo.CreateSpecificCulture("en-US");

        #region Aspect Ratio Preserved

        public static readonly DependencyProperty AspectRatioPreservedProperty = DependencyProperty.Register( "AspectRatioPreserved", typeof(bool), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnAspectRatioPreservedPropertyChanged) ) );
        public bool AspectRatioPreserved
        {
            get { return (bool)GetValue(AspectRatioPreservedProperty); }
            set { SetValue(AspectRatioPreservedProperty, value); }
        }

        /// <summary>
        /// Only the underlay and the main looper get the flag. The overlay maps it to Uniform when
        /// true and Fill when false, and the audio track is left alone.
        /// </summary>
        private static void OnAspectRatioPreservedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            me.mtVideoUnderlay.AspectRatioPreserved = (bool)eventArgs.NewValue;
            me.vlooper.AspectRatioPreserved = (bool)eventArgs.NewValue;
            me.ilooperOverlay.Stretch = (bool)eventArgs.NewValue ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.Fill;
        }

        #endregion
        #region Cross Fade

        public static readonly DependencyProperty CrossfadeProperty = DependencyProperty.Register( "Crossfade", typeof(TimeSpan), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCrossfadeChanged) ) );
        public TimeSpan Crossfade
        {
            get { return (TimeSpan)GetValue(CrossfadeProperty); }
            set { SetValue(CrossfadeProperty, value); }
        }

        /// <summary>
        /// Only the main looper takes the crossfade; the underlay and overlay ignore it.
        /// </summary>
        private static void OnCrossfadeChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            me.vlooper.Crossfade = (TimeSpan)eventArgs.NewValue;
        }

        #endregion
        #region Frame Path

        public static readonly DependencyProperty FramePathProperty = DependencyProperty.Register( "FramePath", typeof(Uri), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnFramePathChanged) ) );
        public Uri FramePath
        {
            get { return (Uri)GetValue(FramePathProperty); }
            set { SetValue(FramePathProperty, value); }
        }

        private static void OnFramePathChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // Compares the text forms, so two distinct Uri objects with the same text count as no
            // change and raise no Transition or reload.
            string fpOld = eventArgs.OldValue == null ? null : eventArgs.OldValue.ToString();
            string fpNew = eventArgs.NewValue == null ? null : eventArgs.NewValue.ToString();
            if (fpOld != fpNew)
            {
                // The Transition is raised before the new image starts loading, with the frame
                // image as the sender.
                me.OnTransition(me.imgFrame);
                SwissArmyTools.SetImageSourceAsync(me.imgFrame, (Uri)eventArgs.NewValue, true);
            }
            // Runs on every callback, even when the path text is unchanged, so the black backing
            // always follows whether a frame is set.
            me.SetVisibility4ImageFrameBlackBG(fpNew != null);
        }

        #endregion
        #region Player Impl

        public static readonly DependencyProperty PlayerImplProperty = DependencyProperty.Register( "PlayerImpl", typeof(MediaPlayerImpl), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(MediaPlayerImpl.Default, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnPlayerImplPropertyChanged) ) );
        public MediaPlayerImpl PlayerImpl
        {
            get { return (MediaPlayerImpl)GetValue(PlayerImplProperty); }
            set { SetValue(PlayerImplProperty, value); }
        }

        private static void OnPlayerImplPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The looper is switched before the layout runs, and the layout then reads the new
            // PlayerImpl value itself.
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            me.vlooper.PlayerImpl = (MediaPlayerImpl)eventArgs.NewValue;
            // The engine decides between the CRT grid and the flat grid.
            me.LayoutScreenElements(true);
        }

        #region Player Impl Pooled

        public static readonly DependencyProperty PlayerImplPooledProperty = DependencyProperty.Register( "PlayerImplPooled", typeof(bool), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnPlayerImplPooledPropertyChanged) ) );
        public bool PlayerImplPooled
        {
            get { return (bool)GetValue(PlayerImplPooledProperty); }
            set { SetValue(PlayerImplPooledProperty, value); }
        }

        private static void OnPlayerImplPooledPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // The pooled flag goes to the audio track, underlay and looper only; the image overlay
            // has no player to pool.
            me.mtAudioTrack.PlayerImplPooled = (bool)eventArgs.NewValue;
            me.mtVideoUnderlay.PlayerImplPooled = (bool)eventArgs.NewValue;
            me.vlooper.PlayerImplPooled = (bool)eventArgs.NewValue;
        }

        #endregion
        #region Player Impl Lazily

        public static readonly DependencyProperty PlayerImplLazilyProperty = DependencyProperty.Register( "PlayerImplLazily", typeof(bool), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnPlayerImplLazilyPropertyChanged) ) );
        public bool PlayerImplLazily
        {
            get { return (bool)GetValue(PlayerImplLazilyProperty); }
            set { SetValue(PlayerImplLazilyProperty, value); }
        }

        private static void OnPlayerImplLazilyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // Same three targets as the pooled flag.
            me.mtAudioTrack.PlayerImplLazily = (bool)eventArgs.NewValue;
            me.mtVideoUnderlay.PlayerImplLazily = (bool)eventArgs.NewValue;
            me.vlooper.PlayerImplLazily = (bool)eventArgs.NewValue;
        }

        #endregion

        #endregion
        #region Video Curvature

        public static readonly DependencyProperty VideoCurvatureProperty = DependencyProperty.Register( "VideoCurvature", typeof(double), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoCurvatureChanged) ) );
        public double VideoCurvature
        {
            get { return (double)GetValue(VideoCurvatureProperty); }
            set { SetValue(VideoCurvatureProperty, value); }
        }

        private static void OnVideoCurvatureChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // The curvature applies to the container, so it only bends the players while they sit
            // in the CRT grid.
            me.containerCRT.Curvature = (double)eventArgs.NewValue;
        }

        #endregion
        #region Video Path

        public static readonly DependencyProperty VideoPathProperty = DependencyProperty.Register( "VideoPath", typeof(Uri), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoPathChanged) ) );
        public Uri VideoPath
        {
            get { return (Uri)GetValue(VideoPathProperty); }
            set { SetValue(VideoPathProperty, value); }
        }

        private static void OnVideoPathChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            me.vlooper.Path = (Uri)eventArgs.NewValue;
        }

        #region Video Path Underlay

        public static readonly DependencyProperty VideoPathUnderlayProperty = DependencyProperty.Register( "VideoPathUnderlay", typeof(Uri), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoPathUnderlayChanged) ) );
        public Uri VideoPathUnderlay
        {
            get { return (Uri)GetValue(VideoPathUnderlayProperty); }
            set { SetValue(VideoPathUnderlayProperty, value); }
        }

        private static void OnVideoPathUnderlayChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // The underlay is a separate track from the looper and sits beneath it in both grids.
            me.mtVideoUnderlay.Source = (Uri)eventArgs.NewValue;
        }

        #endregion

        #endregion
        #region Video Position

        /// <summary>
        /// Expected format is "left,top,right,bottom": four fractions of the frame's width and
        /// height that are left outside the video area.
        /// </summary>
        public static readonly DependencyProperty VideoPositionProperty = DependencyProperty.Register( "VideoPosition", typeof(string), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoPositionChanged) ) );
        public string VideoPosition
        {
            get { return (string)GetValue(VideoPositionProperty); }
            set { SetValue(VideoPositionProperty, value); }
        }

        private static void OnVideoPositionChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            me.UpdateVideoPosition((string)eventArgs.NewValue);
        }

        #region Video Position Debug

        public static readonly DependencyProperty VideoPositionDebugProperty = DependencyProperty.Register( "VideoPositionDebug", typeof(bool), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoPositionDebugChanged) ) );
        public bool VideoPositionDebug
        {
            get { return (bool)GetValue(VideoPositionDebugProperty); }
            set { SetValue(VideoPositionDebugProperty, value); }
        }

        private static void OnVideoPositionDebugChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            bool newValue = (bool)eventArgs.NewValue;
            // Hidden rather than Collapsed, so the debug grids keep their layout space while
            // invisible.
            me.gridPosDebug0.Visibility = newValue ? Visibility.Visible : Visibility.Hidden;
            me.gridPosDebug1.Visibility = newValue ? Visibility.Visible : Visibility.Hidden;
            me.gridPosDebug2.Visibility = newValue ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #endregion
        #region Video Simulate CRT

        public static readonly DependencyProperty VideoSimulateCRTProperty = DependencyProperty.Register( "VideoSimulateCRT", typeof(bool), typeof(VideoLooperFramed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVideoSimulateCRTChanged) ) );
        public bool VideoSimulateCRT
        {
            get { return (bool)GetValue(VideoSimulateCRTProperty); }
            set { SetValue(VideoSimulateCRTProperty, value); }
        }

        private static void OnVideoSimulateCRTChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VideoLooperFramed me = (VideoLooperFramed)dobj;
            // Passing true clears both grids before re-adding, which is needed because the players
            // already have a parent.
            me.LayoutScreenElements(true);
        }

        #endregion

        /// <summary>
        /// Raised through OnTransition; a frame change passes the frame image as the sender.
        /// </summary>
        public event EventHandler Transition;

        #endregion

        public VideoLooperFramed()
        {
            // Must run first, because InitializeScreenElements adds to the CRT container and sizes
            // grid rows and columns that come from the XAML.
            InitializeComponent();

            InitializeScreenElements();
        }

        public void OnTransition(object source)
        {
            // With no subscribers this does nothing, and the given source becomes the event's
            // sender.
            Transition?.Invoke(source, EventArgs.Empty);
        }

        #region Screen

        protected ImageLooper ilooperOverlay;
        protected MediaTrack mtAudioTrack;
        protected MediaTrack mtVideoUnderlay;
        protected VideoLooper vlooper;
        /// <summary>
        /// Created in code rather than in the XAML, and placed inside the CRT container during
        /// initialization so its content gets the curvature.
        /// </summary>
        private Grid grid4ScreenMitCRT = new Grid();

        /// <summary>
        /// Sets the frame, the video position and the curvature together. When the frame or the
        /// position actually changes, both screen grids are hidden and shown again 200 ms later, so
        /// the players are not seen while the frame and layout switch. The curvature is written
        /// straight to the container, so the VideoCurvature property keeps its old value.
        /// </summary>
        protected void SetFrameMitPos(Uri framePath, string videoPosition, double crtCurvature)
        {
            System.Windows.Threading.DispatcherTimer dt = null;
            // Uri has an == operator, so this compares values and not references; if nothing
            // changed, no timer is made and the grids stay visible.
            if (FramePath != framePath || VideoPosition != videoPosition)
            {
                this.grid4ScreenMitCRT.Visibility = Visibility.Hidden;
                this.grid4ScreenNonCRT.Visibility = Visibility.Hidden;
                dt = new System.Windows.Threading.DispatcherTimer();
                dt.Interval = TimeSpan.FromMilliseconds(200.0);
                dt.Tick += delegate(object o, EventArgs e)
                {
                    // Stopped on the first tick, so the grids are shown exactly once per change.
                    dt.Stop();
                    this.grid4ScreenMitCRT.Visibility = Visibility.Visible;
                    this.grid4ScreenNonCRT.Visibility = Visibility.Visible;
                };
            }
            // The property setters run their callbacks right away, so the frame transition and the
            // row and column resizing happen while the grids are hidden.
            FramePath = framePath;
            VideoPosition = videoPosition;
            this.containerCRT.Curvature = crtCurvature;
            if (dt != null)
            {
                // Started only after the properties are set, so the 200 ms count from the end of
                // the callbacks.
                dt.Start();
            }
        }

        /// <summary>
        /// Hiding takes effect at once. Showing is delayed by 100 ms, is skipped when the backing
        /// is already visible, and is dropped when the frame has been cleared meanwhile.
        /// </summary>
        protected void SetVisibility4ImageFrameBlackBG(bool visible)
        {
            if (!visible)
            {
                this.imgFrameBlackBG.Visibility = Visibility.Collapsed;
            }
            else if (this.imgFrameBlackBG.Visibility != Visibility.Visible)
            {
                // A new timer is made on each call while the backing is still not visible, so
                // quick repeated calls can leave several pending; each one only sets Visible.
                System.Windows.Threading.DispatcherTimer dt = new System.Windows.Threading.DispatcherTimer();
                dt.Interval = TimeSpan.FromMilliseconds(100.0);
                dt.Tick += delegate(object o, EventArgs e)
                {
                    dt.Stop();
                    if (FramePath != null)
                        this.imgFrameBlackBG.Visibility = Visibility.Visible;
                };
                dt.Start();
            }
        }

        private void InitializeScreenElements()
        {
            this.ilooperOverlay = new ImageLooper();
            // The overlay shows each image for 3 seconds, fades between them and loops; Fill
            // matches the default AspectRatioPreserved of false.
            this.ilooperOverlay.Duration = TimeSpan.FromSeconds(3.0);
            this.ilooperOverlay.Transition = ImageLooper.TransitionMode.Fade;
            this.ilooperOverlay.Stretch = System.Windows.Media.Stretch.Fill;
            this.ilooperOverlay.Repeat = true;

            this.mtAudioTrack = new MediaTrack();
            this.mtAudioTrack.Autoplay = true;
            this.mtAudioTrack.Repeat = true;

            this.mtVideoUnderlay = new MediaTrack();
            this.mtVideoUnderlay.Autoplay = true;
            this.mtVideoUnderlay.Repeat = true;

            // The looper gets Autoplay but, unlike the two tracks, no Repeat here.
            this.vlooper = new VideoLooper();
            this.vlooper.Autoplay = true;

            // Must come before LayoutScreenElements, which may fill this grid.
            this.containerCRT.Children.Add(this.grid4ScreenMitCRT);

            // False skips the clearing, which is only valid here because no player has a parent
            // yet.
            LayoutScreenElements(false);

            // Null fails validation, so the video starts out filling the whole frame area.
            UpdateVideoPosition(null);
        }

        /// <summary>
        /// With true, both grids are emptied first. A WPF element can have only one parent, and
        /// adding a player that is still in the other grid would throw. Children are added in the
        /// same order in both branches: underlay at the back, then looper, then overlay, then audio
        /// track on top.
        /// </summary>
        private void LayoutScreenElements(bool vpSimCrtChanged)
        {
            if (vpSimCrtChanged)
            {
                this.grid4ScreenMitCRT.Children.Clear();
                this.grid4ScreenNonCRT.Children.Clear();
            }
            // Default defers to the engine in the global settings. For example, PlayerImpl Default
            // with the settings on WMP counts as WMP, while an explicit VLC never does.
            bool usingWmp = (PlayerImpl == MediaPlayerImpl.WMP || (PlayerImpl == MediaPlayerImpl.Default && Utils.Db.BigboxSettings.Instance.Video.VideoPlaybackEngine == MediaPlayerImpl.WMP));
            // The CRT grid is used only when both hold; with VLC, or with the CRT flag off, the
            // players go into the flat grid.
            if (VideoSimulateCRT && usingWmp)
            {
                this.grid4ScreenMitCRT.Children.Add(mtVideoUnderlay);
                this.grid4ScreenMitCRT.Children.Add(vlooper);
                this.grid4ScreenMitCRT.Children.Add(ilooperOverlay);
                this.grid4ScreenMitCRT.Children.Add(mtAudioTrack);
            }
            else
            {
                this.grid4ScreenNonCRT.Children.Add(mtVideoUnderlay);
                this.grid4ScreenNonCRT.Children.Add(vlooper);
                this.grid4ScreenNonCRT.Children.Add(ilooperOverlay);
                this.grid4ScreenNonCRT.Children.Add(mtAudioTrack);
            }
        }


        /// <summary>
        /// Turns the position string into star widths and heights for the 3×3 grid around the video
        /// cell. For example, "0.1,0.2,0.1,0.3" gives left 0.1, top 0.2, right 0.1 and bottom 0.3.
        /// That makes centerW 0.8 and centerH 0.5, so the columns are 10*, 80*, 10* and the rows
        /// are 20*, 50*, 30*.
        /// </summary>
        private void UpdateVideoPosition(string pos)
        {
            double left = 0.0;
            double right = 0.0;
            double top = 0.0;
            double bottom = 0.0;
            double centerW = 0.0;
            double centerH = 0.0;
            bool VALID_VIDCOORDS = false;

            if (pos != null)
            {
                // Any count other than four parts, including an empty string (one part), falls
                // through to the full-frame fallback.
                string[] posA = pos.Split(new char[] { ',' });
                if (posA.Length == 4)
                {
                    // NumberStyles.Number allows leading and trailing spaces, so "0.1, 0.2, 0.1,
                    // 0.3" parses as well. The short-circuit stops at the first part that fails.
                    if (double.TryParse(posA[0], System.Globalization.NumberStyles.Number, FP_NUM_EN_US, out left) &&
                        double.TryParse(posA[1], System.Globalization.NumberStyles.Number, FP_NUM_EN_US, out top) &&
                        double.TryParse(posA[2], System.Globalization.NumberStyles.Number, FP_NUM_EN_US, out right) &&
                        double.TryParse(posA[3], System.Globalization.NumberStyles.Number, FP_NUM_EN_US, out bottom))
                    {
                        // Each margin must lie in [0, 1], and each opposing pair must sum to at
                        // most 1, so the centre cell is never negative. For example, left 0.6 with
                        // right 0.5 is rejected.
                        if (left >= 0.0 && left <= 1.0 &&
                            right >= 0.0 && right <= 1.0 &&
                            left + right <= 1.0 &&
                            top >= 0.0 && top <= 1.0 &&
                            bottom >= 0.0 && bottom <= 1.0 &&
                            top + bottom <= 1.0)
                        {
                            centerW = 1.0 - left - right;
                            centerH = 1.0 - top - bottom;
                            VALID_VIDCOORDS = true;
                        }
                    }
                }
            }
            // Wrong counts, unparseable parts and out-of-range values all land here, together with
            // null. Partly parsed values are reset, so a rejected string always means the video
            // fills the whole frame.
            if (!VALID_VIDCOORDS)
            {
                bottom = top = right = left = 0.0;
                centerW = centerH = 1.0;
            }

            // Star weights only matter relative to each other, so the ×100 scaling leaves the
            // proportions unchanged. A weight of zero gives that margin no space.
            this.colW0.Width = new GridLength(left * 100.0, GridUnitType.Star);
            this.colW1.Width = new GridLength(centerW * 100.0, GridUnitType.Star);
            this.colW2.Width = new GridLength(right * 100.0, GridUnitType.Star);
            this.rowH0.Height = new GridLength(top * 100.0, GridUnitType.Star);
            this.rowH1.Height = new GridLength(centerH * 100.0, GridUnitType.Star);
            this.rowH2.Height = new GridLength(bottom * 100.0, GridUnitType.Star);
        }

        #endregion
    }
}
