// Stand-in for the VLC player library (a renderer, which cannot be had here): it keeps the values
// set on it and reports Playing when loaded media is played. It decodes nothing and loads no
// native library.
using System;
using System.Windows;
using System.Windows.Media;
using Meta.Vlc.Interop.Media;

namespace Meta.Vlc
{
    public class ObjectEventArgs<T> : EventArgs
    {
        public ObjectEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class VlcMediaPlayer
    {
        public Size VideoSize { get; internal set; }
    }
}

namespace Meta.Vlc.Interop.Media
{
    public enum MediaState
    {
        Playing,
        Ended
    }
}

namespace Meta.Vlc.Wpf
{
    public enum EndBehavior
    {
        Stop,
        Repeat
    }

    public class VlcPlayer : System.Windows.Controls.Control
    {
        private Uri _media;

        public event EventHandler<ObjectEventArgs<MediaState>> StateChanged;

        public string[] VlcOption { get; set; }
        public string LibVlcPath { get; set; }
        public VlcMediaPlayer VlcMediaPlayer { get; } = new VlcMediaPlayer();
        public TimeSpan Length { get; protected set; } = TimeSpan.Zero;
        public bool IsMute { get; set; }
        public float Position { get; set; }
        public float Rate { get; set; } = 1f;
        public int Volume { get; set; } = 100;
        public EndBehavior EndBehavior { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;

        public void LoadMedia(Uri uri)
        {
            _media = uri;
            Position = 0;
        }

        public void LoadMediaWithOptions(Uri uri, params string[] options)
        {
            // The options are ignored here, while Meta.Vlc applies them to the media it creates.
            LoadMedia(uri);
        }

        public void Play()
        {
            if (_media != null)
            {
                StateChanged?.Invoke(this, new ObjectEventArgs<MediaState>(MediaState.Playing));
            }
        }

        /// <summary>
        /// Empty in this stub. Meta.Vlc's Pause halts playback and reports the state change.
        /// </summary>
        public void Pause()
        {
        }

        public void Stop()
        {
            Position = 0;
        }
    }
}
