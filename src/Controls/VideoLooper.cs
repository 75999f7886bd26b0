/*
 * Sets up a MediaTrackList that always loops video. Through a VideoLooper reference, Medium and
 * Repeat can be read, but setting them throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;

namespace Caldafen.Bigbox.Controls
{
    public class VideoLooper : MediaTrackList
    {
        public VideoLooper() : base()
        {
            base.Medium = MediaTrackList.Mediums.Video;
            base.Repeat = true;
        }

        public new Mediums Medium
        {
            get => (Mediums)GetValue(MediaTrackList.MediumProperty);
            // The hiding covers only access typed as VideoLooper. A MediaTrackList reference still
            // reaches the base setter.
            set { throw new InvalidOperationException("cannot manually set Medium for VideoLooper"); }
        }

        public new bool Repeat
        {
            get => (bool)GetValue(MediaTrackList.RepeatProperty);
            set { throw new InvalidOperationException("cannot manually set Medium for VideoLooper"); }
        }
    }
}
