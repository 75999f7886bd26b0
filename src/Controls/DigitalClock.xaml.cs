using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace Caldafen.Bigbox.Controls
{
	public partial class DigitalClock: UserControl
	{
		public static readonly DependencyProperty Hour12Property = DependencyProperty.Register("Hour12", typeof(bool), typeof(DigitalClock),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnHour12Changed));

		private System.Windows.Threading.DispatcherTimer _timer;

		public DigitalClock()
		{
			InitializeComponent();

			//This control belongs to the DigitalClock user control, so register accordingly:
			this.RegisterName(tbDivider.Name, tbDivider);

			this.SetupStoryboard();
			this.UpdateTimeText();
			// The timer runs while the clock is shown, so a removed clock is let go.
			Loaded += (o, e) => this.UpdateTimeText();
			Unloaded += (o, e) => _timer.Stop();
		}

		public bool Hour12
		{
			get { return (bool)GetValue(Hour12Property); }
			set { SetValue(Hour12Property, value); }
		}
		
		private static void OnHour12Changed(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			var me = (DigitalClock)dobj;
			me.Hour12 = (bool)eventArgs.NewValue;
			// Redraws at once instead of waiting for the next minute tick.
			me.UpdateTimeText();
		}

		private void OnTick(object sender, EventArgs e)
		{
			this.UpdateTimeText();
		}

		void SetupStoryboard()
		{
			var blink = new ObjectAnimationUsingKeyFrames();
			// Two-second cycle repeating forever: the divider shows for the first second, hides at
			// 1s and shows again at 2s.
			blink.Duration = TimeSpan.FromSeconds(2);
			blink.RepeatBehavior = RepeatBehavior.Forever;
			blink.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Hidden, TimeSpan.FromSeconds(1)));
			blink.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Visible, TimeSpan.FromSeconds(2)));
			Storyboard.SetTargetProperty(blink, new PropertyPath(UIElement.VisibilityProperty));
			Storyboard.SetTargetName(blink, tbDivider.Name);

			Storyboard story = new Storyboard()
			{
				Children = { blink }
			};

			story.Begin(tbDivider);
		}

		private void UpdateTimeText()
		{
			//On hour update, reset timer:
			if(_timer != null) { _timer.Stop(); }

			//Perform initial hour calculations, on one reading of the clock:
			DateTime now = DateTime.Now;
			int hours = now.Hour;
			int minutes = now.Minute;
			int seconds = now.Second;
			string amPm = null;
			
			if(Hour12)
			{
				// Midnight (0) becomes 12 A, noon stays 12 P, and 13 to 23 become 1 to 11 P.
				if(hours < 12)
				{
					amPm = "A";
					if(hours == 0) { hours = 12; }
				}
				else
				{
					amPm = "P";
					if(hours > 12) { hours -= 12; }
				}
			}

			// Padding gives two digits, so 9 o'clock shows as 09 in either format.
			tbHours.Text = hours.ToString().PadLeft(2, '0');
			tbMinutes.Text = minutes.ToString().PadLeft(2, '0');
			tbAmPm.Text = amPm;

			//Subscribe to a new timer alerting on the top-of-minute - we only need to update once per minute:
			_timer = new System.Windows.Threading.DispatcherTimer();
			// Fires at the next minute boundary. At 10:15:42 the interval is 18s, and at second 0
			// it is a full 60s.
			_timer.Interval = TimeSpan.FromSeconds(60 - seconds);
			this._timer.Tick += this.OnTick;
			_timer.Start();
		}
	}
}
