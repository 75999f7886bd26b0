/*
 * A common surface over playback engines, covering source, transport calls, timing, display
 * settings, and open, end and repeat events. Impl reports which engine backs an instance, and
 * Dispose releases it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Caldafen.Bigbox.Utils.Media
{
    public interface IMediaPlayer : IDisposable
    {
        double Aspect { get; }

        TimeSpan Duration { get; }

        Guid Id { get; }

        MediaPlayerImpl Impl { get; }

        bool Muted { get; set; }

        TimeSpan Position { get; set; }

        bool Repeat { get; set; }

        Uri Source { get; set; }

        double Speed { get; set; }

        Stretch Stretch { get; set; }

        Visibility Visibility { get; set; }

        double Volume { get; set; }

        void Pause();

        void Play();

        void Stop();


        event EventHandler MediaEnded;

        event EventHandler MediaOpened;

        event EventHandler MediaRepeating;
    }
}
