/*
 * Adapts WPF's MediaElement to IMediaPlayer, re-raising its routed MediaOpened and MediaEnded
 * events as plain events and adding MediaRepeating. Repeat is kept in a field and acted on only
 * when media ends: the player either seeks back near the start and raises MediaRepeating, or
 * closes the media and raises MediaEnded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static System.Windows.Visibility;

namespace Caldafen.Bigbox.Utils.Media;


internal class MediaPlayer_WMP : System.Windows.Controls.MediaElement, IMediaPlayer
{
    private bool _repeat;

    private readonly Guid _id = Guid.NewGuid();


    protected internal MediaPlayer_WMP()
    {
        base.MediaEnded += OnMediaEnded;
        base.MediaOpened += OnMediaOpened;

        // MediaElement accepts Play, Pause and Stop calls only in Manual mode.
        this.LoadedBehavior = MediaState.Manual;
    }


    public new event EventHandler MediaEnded;
    public new event EventHandler MediaOpened;
    public event EventHandler MediaRepeating;


    private void OnMediaEnded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (Repeat)
        {
            // Repeating seeks to 100 ms instead of closing the media.
            Position = TimeSpan.FromMilliseconds(100);
            MediaRepeating?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            // Close runs before MediaEnded, so handlers see the media already released.
            Close();
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnMediaOpened(object sender, System.Windows.RoutedEventArgs e)
    {
        MediaOpened?.Invoke(this, EventArgs.Empty);
    }


    // PROPERTIES ________________________________________________________________________________________________________

    public double Aspect
    {
        get
        {
            // Natural sizes are 0 until media opens, so Aspect is 0.0 then; 1920×1080 gives about
            // 1.78.
            double width  = NaturalVideoWidth;
            double height = NaturalVideoHeight;

            if (width <= 0 || height <= 0)
            {
                return 0.0;
            }
            return width / height;
        }
    }

    public TimeSpan Duration
    {
        get
        {
            // Before media opens, or for media without a fixed length, NaturalDuration has no time
            // span and Zero is returned.
            return NaturalDuration.HasTimeSpan
                       ? NaturalDuration.TimeSpan
                       : TimeSpan.Zero;
        }
    }

    public Guid Id
    {
        get { return _id; }
    }

    public MediaPlayerImpl Impl
    {
        get { return MediaPlayerImpl.WMP; }
    }

    public bool Muted
    {
        get
        {
            return base.IsMuted;
        }
        set
        {
            base.IsMuted = value;
        }
    }

    public bool Repeat
    {
        get
        {
            return _repeat;
        }
        set
        {
            _repeat = value;
        }
    }

    public double Speed
    {
        get { return base.SpeedRatio; }
        set { base.SpeedRatio = value; }
    }


    //  ________________________________________________________________________________________________________
    public void Stop()
    {
        base.Stop();
        // Close after Stop also releases the loaded media.
        base.Close();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// These explicit members forward to MediaElement's own properties of the same names, whose
    /// values, such as Volume from 0 to 1, pass through unchanged.
    /// </summary>
    TimeSpan    IMediaPlayer.Position   { get { return Position;       } set { Position = value;    } }
    Uri         IMediaPlayer.Source     { get { return Source;         } set { Source = value;      } }
    Stretch     IMediaPlayer.Stretch    { get { return Stretch;        } set { Stretch = value;     } }
    double      IMediaPlayer.Volume     { get { return Volume;         } set { Volume = value;      } }
    Visibility  IMediaPlayer.Visibility { get { return this.Visibility;} set { this.Visibility = value; } }

    void IMediaPlayer.Pause()
	{
		base.Pause();
	}

    void IMediaPlayer.Play()
    {
        base.Play();
    }
}
