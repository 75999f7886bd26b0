using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Caldafen.Bigbox.Utils.Media;

/// <summary>
/// An <see cref="IMediaPlayer"/> wrapper that executes all internal player control method calls 
/// on its owning control's thread.
/// </summary>
internal class MediaPlayer_XTHREAD : Grid, IMediaPlayer
{
	private readonly IMediaPlayer    _mpWrapped;
	private readonly DispatcherPriority _priority;


	// ________________________________________________________________________________________________________
	protected internal MediaPlayer_XTHREAD(IMediaPlayer mpWrapped)
	{
		// All setters and control calls are queued at Background priority on this grid's
		// dispatcher and return immediately.
		_priority = DispatcherPriority.Background;
		_mpWrapped = mpWrapped;
		_mpWrapped.MediaEnded += OnMediaEnded;
		_mpWrapped.MediaOpened += OnMediaOpened;
		_mpWrapped.MediaRepeating += OnMediaRepeating;
		// The wrapped player must be a UIElement. It becomes this grid's child, so showing or
		// hiding the grid covers it too.
		this.Children.Add((UIElement)_mpWrapped);
	}


	public double Aspect
	{
		// Getters read the wrapped player directly on the calling thread.
		get { return _mpWrapped.Aspect; }
	}

	public TimeSpan Duration
	{
		get { return _mpWrapped.Duration; }
	}

	public Guid Id
	{
		// Id is passed through, so the pool's Id matching treats the wrapper and the wrapped
		// player as one.
		get { return _mpWrapped.Id; }
	}

	public MediaPlayerImpl Impl
	{
		get { return _mpWrapped.Impl; }
	}

	public bool Muted
	{
		get
		{
			return _mpWrapped.Muted;
		}
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Muted = value, _priority);
		}
	}

	public TimeSpan Position
	{
		get
		{
			return _mpWrapped.Position;
		}
		// The setter returns before the value is applied, so an immediate read can still see the
		// old position.
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Position = value, _priority);
		}
	}

	public bool Repeat
	{
		get
		{
			return _mpWrapped.Repeat;
		}
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Repeat = value, _priority);
		}
	}
	
	public Uri Source
	{
		get { return _mpWrapped.Source; }
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Source = value, _priority);
		}
	}

	public double Speed
	{
		get
		{
			return _mpWrapped.Speed;
		}
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Speed = value, _priority);
		}
	}

	public System.Windows.Media.Stretch Stretch
	{
		get { return _mpWrapped.Stretch; }
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Stretch = value, _priority);
		}
	}

	System.Windows.Visibility IMediaPlayer.Visibility
	{
		get { return this.Visibility; }
		// Visibility is applied to the grid, not to the wrapped player.
		set { this.Visibility = value; }
	}

	public double Volume
	{
		get
		{
			return _mpWrapped.Volume;
		}
		set
		{
			// fire and forget my friend
			this.Dispatcher.InvokeAsync(() => _mpWrapped.Volume = value, _priority);
		}
	}

	public void Pause()
	{
		// fire and forget my friend
		this.Dispatcher.InvokeAsync(() => _mpWrapped.Pause(), _priority);
	}

	public void Play()
	{
		// fire and forget my friend
		this.Dispatcher.InvokeAsync(() => _mpWrapped.Play(), _priority);
	}

	public void Stop()
	{
		// fire and forget my friend
		this.Dispatcher.InvokeAsync(() => _mpWrapped.Stop(), _priority);
	}


	// events _____________________________________

	public event EventHandler MediaEnded;
	public event EventHandler MediaOpened;
	public event EventHandler MediaRepeating;

	private void OnMediaEnded(object sender, EventArgs e)
	{
		// Events are re-raised with this wrapper as sender.
		MediaEnded?.Invoke(this, EventArgs.Empty);
	}

	private void OnMediaOpened(object sender, EventArgs e)
	{
		MediaOpened?.Invoke(this, EventArgs.Empty);
	}

	private void OnMediaRepeating(object sender, EventArgs e)
	{
		MediaRepeating?.Invoke(this, EventArgs.Empty);
	}


    // IDISPOSABLE ___________________________________________________

    public void Dispose()
    {
        // Queued like the control calls, so it runs on the owning thread after them.
        this.Dispatcher.InvokeAsync(() => _mpWrapped.Dispose(), _priority);
    }
}
