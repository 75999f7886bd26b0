/*
 * Hosts child elements in parentControl and animates their opacity with keyframe storyboards when
 * content changes, picking the effect from the Transition property. Setting Transition calls
 * ConfigureTransitionMode, which hooks either Loaded (cross modes) or DataContextChanged (fade
 * modes). In the cross modes, each child implementing IContainerTransitionable raises Transition,
 * and the control fades imgTransition, given that child or the event sender, out over the content.
 * Every animation holds still for DurationDelay and then ramps over Duration. ContentOpacity
 * follows parentControl's Opacity through a watcher so bindings can read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using Caldafen.Bigbox.Utils.Fu;

namespace Caldafen.Bigbox.Controls
{
	[ContentProperty("Children")]
	public partial class ContainerTrans: UserControl
	{
		/// <summary>
		/// Off is the default, and because the change callback runs only on a change, a control
		/// left at Off never hooks any event.
		/// </summary>
		public enum TransitionMode { Crossfade, Crosslite, Fadeintro, Fadeoutro, Off }

		/// <summary>
		/// Registered read-only, so only this class can assign Children, through the key; the
		/// getter reads through the key's DependencyProperty.
		/// </summary>
		public static readonly DependencyPropertyKey ChildrenProperty = DependencyProperty.RegisterReadOnly("Children", typeof(UIElementCollection), typeof(ContainerTrans), new PropertyMetadata());
		/// <summary>
		/// Has a private setter; it is written only from the watcher on parentControl's Opacity.
		/// </summary>
		public static readonly DependencyProperty ContentOpacityProperty = DependencyProperty.Register("ContentOpacity", typeof(Double), typeof(ContainerTrans),
			new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, null));
		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(ContainerTrans),
			new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1), FrameworkPropertyMetadataOptions.None, null));
		public static readonly DependencyProperty DurationDelayProperty = DependencyProperty.Register("DurationDelay", typeof(TimeSpan), typeof(ContainerTrans),
			new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, null));
		public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(TransitionMode), typeof(ContainerTrans),
			new FrameworkPropertyMetadata(TransitionMode.Off, FrameworkPropertyMetadataOptions.None, OnTransitionPropertyChanged));

		/// <summary>
		/// Held in a field so the watcher and its PropertyChanged handler stay referenced for the
		/// control's lifetime.
		/// </summary>
		private DependencyPropertyWatcher<double> dpw;

		public ContainerTrans()
		{
			InitializeComponent();
			Children = parentControl.Children;
			// Keeps ContentOpacity equal to parentControl's Opacity, including the values set
			// frame by frame while a storyboard animates it.
			dpw = new DependencyPropertyWatcher<double>(parentControl, "Opacity");
			dpw.PropertyChanged += new DependencyPropertyChangedEventHandler((o, e) =>
			{
				ContentOpacity = (double)e.NewValue;
			});
		}

		public UIElementCollection Children
		{
			get { return (UIElementCollection)GetValue(ChildrenProperty.DependencyProperty); }
			private set { SetValue(ChildrenProperty, value); }
		}

		public double ContentOpacity
		{
			get { return (double)GetValue(ContentOpacityProperty); }
			private set { SetValue(ContentOpacityProperty, value); }
		}

		public TimeSpan Duration
		{
			get { return (TimeSpan)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}

		public TimeSpan DurationDelay
		{
			get { return (TimeSpan)GetValue(DurationDelayProperty); }
			set { SetValue(DurationDelayProperty, value); }
		}

		public TransitionMode Transition
		{
			get { return (TransitionMode)GetValue(TransitionProperty); }
			set { SetValue(TransitionProperty, value); }
		}

		private static void OnTransitionPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			var me = (ContainerTrans)dobj;
			me.ConfigureTransitionMode();
		}


		/// <summary>
		/// imgTransition goes from 1 to 0 over the total time. Unless lite, parentControl goes from
		/// 0 to 1 over the same frames, so the two cross. With lite, only imgTransition fades and
		/// the content keeps its own opacity.
		/// </summary>
		private void AnimateTransition_CROSSFADE(UIElement source, bool lite = false)
		{
			imgTransition.SetImageSource(source, false);

			var init = new DoubleAnimationUsingKeyFrames();
			init.BeginTime = TimeSpan.Zero;
			init.Duration = Duration + DurationDelay;
			init.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0)));
			// With Duration 1s and DurationDelay 0.5s, the total is 1.5s: opacity holds at 1 until
			// 0.5s, then falls to 0 at 1.5s.
			init.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(DurationDelay)));
			init.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromPercent(1)));
			Storyboard.SetTargetProperty(init, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTargetName(init, imgTransition.Name);

			DoubleAnimationUsingKeyFrames cross = null;
			if(!lite)
			{
				cross = new DoubleAnimationUsingKeyFrames();
				cross.BeginTime = TimeSpan.Zero;
				cross.Duration = Duration + DurationDelay;
				cross.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromPercent(0)));
				cross.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(DurationDelay)));
				cross.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(1)));
				Storyboard.SetTargetProperty(cross, new PropertyPath(UIElement.OpacityProperty));
				Storyboard.SetTargetName(cross, parentControl.Name);
			}

			Storyboard story = new Storyboard();
			story.Children.Add(init);
			if(!lite) { story.Children.Add(cross); }
			// Target names are resolved from imgTransition's namescope, so parentControl must also
			// be findable there for the cross animation.
			story.Begin(imgTransition);
		}

		/// <summary>
		/// Brings the content in from 0 after the delay; the reverse of
		/// AnimateTransition_FADEOUTRO.
		/// </summary>
		private void AnimateTransition_FADEINTRO()
		{
			var fade = new DoubleAnimationUsingKeyFrames();
			fade.BeginTime = TimeSpan.Zero;
			fade.Duration = Duration + DurationDelay;
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromPercent(0)));
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(DurationDelay)));
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(1)));
			Storyboard.SetTargetProperty(fade, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTargetName(fade, parentControl.Name);

			Storyboard story = new Storyboard()
			{
				Children = {fade}
			};

			story.Begin(imgTransition);
		}

		private void AnimateTransition_FADEOUTRO()
		{
			var fade = new DoubleAnimationUsingKeyFrames();
			fade.BeginTime = TimeSpan.Zero;
			fade.Duration = Duration + DurationDelay;
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0)));
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(DurationDelay)));
			fade.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromPercent(1)));
			Storyboard.SetTargetProperty(fade, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTargetName(fade, parentControl.Name);

			Storyboard story = new Storyboard()
			{
				Children = {fade}
			};

			story.Begin(imgTransition);
		}

		/// <summary>
		/// Only children present in parentControl when this runs get a handler; elements added
		/// afterwards are not hooked.
		/// </summary>
		private void AttachTransitionableContentListeners()
		{
			// Read once and captured, so a later change to Transition does not alter the lite flag
			// in handlers already attached.
			bool lite = this.Transition == TransitionMode.Crosslite;

			foreach(UIElement elem in parentControl.Children)
			{
				if(typeof(IContainerTransitionable).IsAssignableFrom(elem.GetType()))
				{
					((IContainerTransitionable)elem).Transition += new EventHandler((o, e) =>
					{
						// A null sender is ignored and starts no animation.
						if(o != null)
						{
							// A UIElement sender becomes the source for imgTransition; any other
							// sender falls back to the child that raised the event.
							if(typeof(UIElement).IsAssignableFrom(o.GetType())) { this.AnimateTransition_CROSSFADE((UIElement)o, lite); }
							else { this.AnimateTransition_CROSSFADE(elem, lite); }
						}
					});
				}
			}
		}

		private void ConfigureTransitionMode()
		{
			if(this.Transition == TransitionMode.Crossfade || this.Transition == TransitionMode.Crosslite)
			{
				// Waiting for Loaded means the listeners attach after XAML content has been added
				// to Children. They attach once: a later Loaded would add them again.
				RoutedEventHandler onLoaded = null;
				onLoaded = new RoutedEventHandler((o, e) => { this.Loaded -= onLoaded; this.AttachTransitionableContentListeners(); });
				this.Loaded += onLoaded;
			}
			else if(this.Transition == TransitionMode.Fadeintro)
			{
				// The fade runs on every DataContext change, replaying the intro each time the
				// bound data is swapped.
				this.DataContextChanged += new DependencyPropertyChangedEventHandler((o, e) => { this.AnimateTransition_FADEINTRO(); });
			}
			else if(this.Transition == TransitionMode.Fadeoutro)
			{
				this.DataContextChanged += new DependencyPropertyChangedEventHandler((o, e) => { this.AnimateTransition_FADEOUTRO(); });
			}
		}
	}
}
