using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;

namespace Caldafen.Bigbox.Utils.Media;

/// <summary>
/// An object that creates <see cref="IMediaPlayer"/> instances.
/// </summary>
public class  MediaPlayerFactory
{
    private static readonly object  SINGLETON_LOCK = new object();
    private static       MediaPlayerFactory INSTANCE = null;

    private MediaPlayerFactory() { }


    /// <summary>
    /// Gets this singleton instance.
    /// </summary>
    public static MediaPlayerFactory Instance
    {
        get
        {
            lock (SINGLETON_LOCK)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new MediaPlayerFactory();
                    // Runs once, inside the lock, and only when the first instance is created.
                    EmbeddedAssembler.Thump();
                }
            }
            return INSTANCE;
        }
    }


    /// <summary>
    /// Creates an instance of <see cref="IMediaPlayer"/> with the default implementation.
    /// </summary>
    public IMediaPlayer CreateMediaPlayer()
    {
        return CreateMediaPlayer(GetDefaultMediaPlayerImpl());
    }


    /// <summary>
    /// Creates an instance of <see cref="IMediaPlayer"/> with the specified implementation.
    /// </summary>
    public IMediaPlayer CreateMediaPlayer(MediaPlayerImpl impl)
    {
        switch (impl)
        {
            case MediaPlayerImpl.VLC:
                // VLC players made here always request hardware decoding.
                return new MediaPlayer_VLC(true);

            case MediaPlayerImpl.WMP:
                return new MediaPlayer_WMP();

            // Default and any unlisted value fall back to the configured engine. When that setting
            // is itself Default, VLC is used.
            default:
                switch (BigboxSettings.Instance.Video.VideoPlaybackEngine)
                {
                    case MediaPlayerImpl.Default:
                        return new MediaPlayer_VLC(true);

                    default:
                        return CreateMediaPlayer(BigboxSettings.Instance.Video.VideoPlaybackEngine);
                }
        }
    }


    /// <summary>
    /// Gets the default media player implementation.
    /// </summary>
    public MediaPlayerImpl GetDefaultMediaPlayerImpl()
    {
        // A setting of Default means VLC, as in CreateMediaPlayer.
        MediaPlayerImpl impl = BigboxSettings.Instance.Video.VideoPlaybackEngine;
        return impl == MediaPlayerImpl.Default ? MediaPlayerImpl.VLC : impl;
    }
}
