/*
 * A WPF control that shows one line of text (stb) inside housingCanvas and, when the text is wider
 * than the canvas, scrolls it by animating its Canvas.Left. Every property change, and the Loaded
 * event, rebuilds the animation through SetupScrollAnimation. That method does nothing until the
 * control is loaded, because it needs the canvas's laid-out width. It stops any previous
 * storyboard, then builds a forever-repeating keyframe animation for the chosen mode. The speed
 * properties are times per ten characters, not pixel rates.
 */
using Caldafen.Bigbox.Utils.Fu;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Caldafen.Bigbox.Controls
{
	public partial class MarqueeTextBlock : UserControl
	{
		/// <summary>
		/// The running scroll storyboard, or null. It is begun as controllable with this control as
		/// owner so SetupScrollAnimation can stop it.
		/// </summary>
		private Storyboard _sbMarquee;

		public MarqueeTextBlock()
		{
			InitializeComponent();
			// Property changes before loading are ignored by SetupScrollAnimation, so this first
			// call applies all of them at once.
			Loaded += (o, e) => SetupScrollAnimation();
		}

		#region Properties (Scroll)

		public static readonly DependencyProperty ScrollProperty =
			DependencyProperty.Register("Scroll", typeof(ScrollMode), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(ScrollMode.Off, FrameworkPropertyMetadataOptions.None, OnScrollPropertyChanged));

		public enum ScrollMode
		{
			Off,
			LeftTypewriter,
			LeftWraparound,
		}

		public ScrollMode Scroll
		{
			get { return (ScrollMode) GetValue(ScrollProperty); }
			set { SetValue(ScrollProperty, value); }
		}

		private static void OnScrollPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MarqueeTextBlock) dobj).SetupScrollAnimation();
		}

		#endregion

		#region Properties (ScrollDelayBeg)

		/// <summary>
		/// Hold time at the start position, added before every scroll pass, including each repeat.
		/// </summary>
		public static readonly DependencyProperty ScrollDelayBegProperty =
			DependencyProperty.Register("ScrollDelayBeg", typeof(TimeSpan), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnScrollDelayBegPropertyChanged));

		public TimeSpan ScrollDelayBeg
		{
			get { return (TimeSpan) GetValue(ScrollDelayBegProperty); }
			set { SetValue(ScrollDelayBegProperty, value); }
		}

		private static void OnScrollDelayBegPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MarqueeTextBlock) dobj).SetupScrollAnimation();
		}

		#endregion

		#region Properties (ScrollDelayEnd)

		/// <summary>
		/// Hold time at the end position before the text scrolls back (typewriter) or restarts
		/// (wraparound).
		/// </summary>
		public static readonly DependencyProperty ScrollDelayEndProperty =
			DependencyProperty.Register("ScrollDelayEnd", typeof(TimeSpan), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnScrollDelayEndPropertyChanged));

		public TimeSpan ScrollDelayEnd
		{
			get { return (TimeSpan) GetValue(ScrollDelayEndProperty); }
			set { SetValue(ScrollDelayEndProperty, value); }
		}

		private static void OnScrollDelayEndPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MarqueeTextBlock) dobj).SetupScrollAnimation();
		}

		#endregion

		#region Properties (ScrollSpeed)

		/// <summary>
		/// Time to scroll ten characters' worth of distance. Typewriter scales it by the
		/// overflowing characters, wraparound by the whole text length.
		/// </summary>
		public static readonly DependencyProperty ScrollSpeedProperty =
			DependencyProperty.Register("ScrollSpeed", typeof(TimeSpan), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(TimeSpan.FromSeconds(5), FrameworkPropertyMetadataOptions.None, OnScrollSpeedPropertyChanged));

		public TimeSpan ScrollSpeed
		{
			get { return (TimeSpan) GetValue(ScrollSpeedProperty); }
			set { SetValue(ScrollSpeedProperty, value); }
		}

		private static void OnScrollSpeedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MarqueeTextBlock) dobj).SetupScrollAnimation();
		}

		#endregion

		#region Properties (ScrollSpeedReverse)

		/// <summary>
		/// Time per ten characters for the typewriter mode's return scroll. Wraparound does not use
		/// it.
		/// </summary>
		public static readonly DependencyProperty ScrollSpeedReverseProperty =
			DependencyProperty.Register("ScrollSpeedReverse", typeof(TimeSpan), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(TimeSpan.FromSeconds(2), FrameworkPropertyMetadataOptions.None, OnScrollSpeedReversePropertyChanged));

		public TimeSpan ScrollSpeedReverse
		{
			get { return (TimeSpan) GetValue(ScrollSpeedReverseProperty); }
			set { SetValue(ScrollSpeedReverseProperty, value); }
		}

		private static void OnScrollSpeedReversePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((MarqueeTextBlock) dobj).SetupScrollAnimation();
		}

		#endregion

		#region Properties (Text)

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(MarqueeTextBlock),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnTextPropertyChanged));

		public string Text
		{
			get { return      (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// The new text is copied into stb before measuring, because the animation lengths depend
		/// on its width.
		/// </summary>
		private static void OnTextPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			MarqueeTextBlock e = (MarqueeTextBlock) dobj;
			e.stb.Text = (string) eventArgs.NewValue;
			e.SetupScrollAnimation();
		}

		#endregion

		private void SetupScrollAnimation()
		{
			if (!IsLoaded) {
				return;
			}

			// Stopping with the same owner removes the animated Canvas.Left value. With Off, or
			// text that fits, no new storyboard is made.
			if (_sbMarquee != null) {
				_sbMarquee.Stop(this);
				_sbMarquee = null;
			}

			if (Scroll != ScrollMode.Off) {
				switch (Scroll) {
				case ScrollMode.LeftTypewriter: SetupScrollAnimation_TYPEWRITER(); break;
				case ScrollMode.LeftWraparound: SetupScrollAnimation_WRAPAROUND(); break;
				}
			}
		}

		/// <summary>
		/// Slides the text left just far enough to show its end, holds, slides back, and repeats.
		/// Text that fits the canvas gets no animation.
		/// </summary>
		private void SetupScrollAnimation_TYPEWRITER()
		{
			double canvasWidth = housingCanvas.ActualWidth;
			double textWidth   = SwissArmyTools.MeasureText(stb.GetTextBlock()).Width;
			double delta       = textWidth - canvasWidth;
			if (delta > 0) {
				// Average character width, so overflowChars is how many characters overflow.
				// Example: canvas 200 wide, text 500 wide with 50 characters gives 10 per
				// character, delta 300, overflowChars 30.
				double charWidth     = textWidth / stb.Text.Length;
				double overflowChars = delta / charWidth;

				// Example: overflowChars 30, ScrollSpeed 5 s and ScrollSpeedReverse 2 s give 15 s
				// out and 6 s back.
				TimeSpan scrollOut  = TimeSpan.FromMilliseconds(overflowChars / 10 * ScrollSpeed.TotalMilliseconds);
				TimeSpan scrollBack = TimeSpan.FromMilliseconds(overflowChars / 10 * ScrollSpeedReverse.TotalMilliseconds);

				// Key times are cumulative: hold at 0 until ScrollDelayBeg, slide to -delta, hold
				// for ScrollDelayEnd, then slide back to 0.
				DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, TimeSpan.Zero));
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, ScrollDelayBeg));
				doubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(-delta, ScrollDelayBeg + scrollOut));
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(-delta, ScrollDelayBeg + scrollOut + ScrollDelayEnd));
				doubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, scrollBack + ScrollDelayBeg + scrollOut + ScrollDelayEnd));

				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Canvas.LeftProperty));
				// The target is found by name in this control's namescope, which is why Begin is
				// passed this.
				Storyboard.SetTargetName(doubleAnimation, stb.Name);

				_sbMarquee = new Storyboard();
				_sbMarquee.Children.Add(doubleAnimation);
				_sbMarquee.RepeatBehavior = RepeatBehavior.Forever;
				// Controllable (true) so the later Stop(this) call can stop it.
				_sbMarquee.Begin(this, true);
			}
		}

		/// <summary>
		/// Moves the whole text from the right edge fully off the left edge, then repeats.
		/// </summary>
		private void SetupScrollAnimation_WRAPAROUND()
		{
			double canvasWidth = housingCanvas.ActualWidth;
			double textWidth   = SwissArmyTools.MeasureText(stb.GetTextBlock()).Width;

			if (textWidth - canvasWidth > 0.0) {
				// The duration uses the whole text length. Example: 50 characters at ScrollSpeed 5
				// s take 25 s to cover canvasWidth + textWidth.
				TimeSpan scroll = TimeSpan.FromMilliseconds((stb.Text.Length / 10.0) * ScrollSpeed.TotalMilliseconds);

				DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();
				// Starts just past the right edge (canvasWidth) and ends fully off the left
				// (-textWidth), then jumps back to canvasWidth on the next repeat.
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(canvasWidth, TimeSpan.Zero));
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(canvasWidth, ScrollDelayBeg));
				doubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(-textWidth, ScrollDelayBeg + scroll));
				doubleAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(-textWidth, ScrollDelayBeg + scroll + ScrollDelayEnd));

				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Canvas.LeftProperty));
				Storyboard.SetTargetName(doubleAnimation, stb.Name);

				_sbMarquee = new Storyboard();
				_sbMarquee.Children.Add(doubleAnimation);
				_sbMarquee.RepeatBehavior = RepeatBehavior.Forever;
				_sbMarquee.Begin(this, true);
			}
		}
	}
}
