/*
 * Adapts the Meta.Vlc WPF player control to IMediaPlayer. It converts the control's fractional
 * position, 0–100 volume and state changes into the interface's time spans, 0–1 volume and
 * MediaOpened, MediaEnded and MediaRepeating events. Each instance points the control at a libVLC
 * folder that is resolved once per process and shared through a static field: a VLC folder beside
 * the application, or else libraries unpacked from an embedded resource. Setting Source loads the
 * media, with hardware decoding options in 64-bit processes when enabled, and Play waits for the
 * control to be loaded before starting.
 */
using System;
using System.Windows;

using Meta.Vlc;
using Meta.Vlc.Interop.Media;
using Meta.Vlc.Wpf;

using Caldafen.Bigbox.Utils.Fu;

using static System.AppContext;
using static Meta.Vlc.Interop.Media.MediaState;

namespace Caldafen.Bigbox.Utils.Media;

internal class MediaPlayer_VLC : VlcPlayer, IMediaPlayer
{
	// we don't want to use the AppData folder that LaunchBox creates for vlc
	private static          string   LIBVLC_PATH          = null;
	private static readonly string[] VLC_OPTIONS_INIT     = ["--dummy-quiet", "--ignore-config", "--no-video-title-show"];
	private static readonly string[] VLC_OPTIONS_LOADMEDIA = [":avcodec-hw=dxva2"];

	private Uri  _source      =  null;
	private bool _mediaOpened = false;

	private readonly bool _hwDecodingEnabled;

	private readonly Guid _id = Guid.NewGuid();


	protected internal MediaPlayer_VLC(bool hwDecodingEnabled = false)
	{
		// setup the event hookups
		this.StateChanged += OnStateChanged;

		// setup vlc  instance
		this.VlcOption = VLC_OPTIONS_INIT;

		// prepare the media engine
		SetupLibVlcPath();

		// init state
		_hwDecodingEnabled = hwDecodingEnabled;
	}


	public double Aspect
	{
		get
		{
			double width = base.VlcMediaPlayer.VideoSize.Width;
			double height = base.VlcMediaPlayer.VideoSize.Height;

			if (width <= 0 || height <= 0)
			{
				return 0.0;
			}
			return width / height;
		}
	}

	public TimeSpan Duration
	{
		get { return base.Length; }
	}

	public Guid Id
	{
		get { return _id; }
	}

	public MediaPlayerImpl Impl
	{
		get { return MediaPlayerImpl.VLC; }
	}
	
	public bool Muted
	{
		get { return base.IsMute;  }
		set { base.IsMute = value; }
	}

	public TimeSpan Position
	{
		get
		{
			// The base position is a fraction from 0 to 1: with a 60 s duration, 0.25 maps to 15
			// s, and setting 15 s stores 0.25; a zero duration pins it at 0, and anything past the
			// end pins it at 1.
			var ms = Duration.TotalMilliseconds * base.Position;
			return TimeSpan.FromMilliseconds(ms);
		}
		set
		{
			if (Duration == TimeSpan.Zero)
				base.Position = 0;
			else if (value > Duration)
				base.Position = 1;
			else
				base.Position = (float)(value.TotalMilliseconds / Duration.TotalMilliseconds);
		}
	}

	public bool Repeat
	{
		get
		{
			return base.EndBehavior == EndBehavior.Repeat;
		}
		set
		{
			base.EndBehavior = value ? EndBehavior.Repeat : EndBehavior.Stop;
		}
	}

	public Uri Source
	{
		get { return _source; }
		set
		{
			if (_source != value)
			{
				_source = value;
				// Clearing the flag lets the next Playing state raise MediaOpened for the new
				// media.
				_mediaOpened = false;

				if (_source != null)
				{
					Uri uri;
					if (_source.Scheme == "pack")
					{
						// Pack URIs are turned into a file path under the application base
						// directory, using the URI's local path.
						uri = new Uri($"{BaseDirectory}{_source.LocalPath}");
					}
					else
					{
						uri = _source;
					}

					if (_hwDecodingEnabled && Environment.Is64BitProcess)
					{
						base.LoadMediaWithOptions(uri, VLC_OPTIONS_LOADMEDIA);
					}
					else
					{
						base.LoadMedia(uri);
					}
				}
			}
		}
	}

	public double Speed
	{
		get { return base.Rate; }
		set { base.Rate = (float)value; }
	}

	public double Volume
	{
		get { return base.Volume / 100d; }
		set { base.Volume = (int)(value * 100d); }
	}

	System.Windows.Media.Stretch IMediaPlayer.Stretch
	{
		get { return base.Stretch; }
		set { base.Stretch = value; }
	}

	Visibility IMediaPlayer.Visibility
	{
		get { return base.Visibility; }
		set { base.Visibility = value; }
	}

	public void Play()
	{
		if (base.IsLoaded)
		{
			base.Play();
		}
		else
		{
			// Before the control is loaded, playback is deferred to its Loaded event.
			Loaded += OnLoad_LazyPlay;
		}
	}

	void IMediaPlayer.Pause()
	{
		base.Pause();
	}

	public void Stop()
	{
		base.Pause();
		base.Position = 0;
		_mediaOpened = false;
	}


	public event EventHandler MediaEnded;
	public event EventHandler MediaOpened;
	public event EventHandler MediaRepeating;


	private void OnLoad_LazyPlay(object sender, RoutedEventArgs e)
	{
		this.Loaded -= OnLoad_LazyPlay;
		// The handler removes itself so a later Loaded does not start playback again.
		Dispatcher.BeginInvoke(new Action(() => base.Play()));  // async play
	}

	private void OnStateChanged(object sender, ObjectEventArgs<MediaState> e)
	{
		if (e.Value == Playing)
		{
			// only if first MediaOpened
			if (!_mediaOpened)
			{
				_mediaOpened = true;
				MediaOpened?.Invoke(this, EventArgs.Empty);
			}
		}
		else if (e.Value == Ended)
		{
			if (Repeat)
			{
				MediaRepeating?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				MediaEnded?.Invoke(this, EventArgs.Empty);
				// Stop rewinds to the start and re-arms MediaOpened for the next play.
				if (base.EndBehavior == EndBehavior.Stop)
				{
					// VLC will not stop on its own, must do it here!
					this.Stop();
				}
			}
		}
	}

	private void SetupLibVlcPath()
	{
		// The first instance that succeeds caches the path for all later ones; if neither folder
		// exists, DllNotFoundException is thrown from the constructor.
		if (LIBVLC_PATH == null)
		{
			var subdir   = (Environment.Is64BitProcess) ? "x64" : "x86";
			var fullPath = $"{BaseDirectory}\\VLC\\{subdir}\\";

			if (System.IO.Directory.Exists(fullPath))
			{
				LIBVLC_PATH = fullPath;
			}
			else
			{
				var dumped = EmbeddedAssembler.Instance.DumpUnmanagedLibraryResource("VlcLibs", false);
				if (System.IO.Directory.Exists(dumped))
				{
					LIBVLC_PATH= dumped;
				}
			}

			// finally
			if (LIBVLC_PATH == null)
			{
				throw new System.DllNotFoundException("cannot local VLC libs");
			}
		}

		base.LibVlcPath = LIBVLC_PATH;
    }


    // IDISPOSABLE ___________________________________________________

    public void Dispose()
    {
        base.Stop();
    }
}
