using System.Collections.Generic;

namespace Caldafen.Bigbox.Utils.Media;

/// <summary>
/// An thread-safe object that effectively manages media player instances.
/// </summary>
public class MediaPlayerPool
{
    /// <summary>
    /// Pairs a pooled player with its borrowed flag. Players stay in the list for the pool's whole
    /// lifetime.
    /// </summary>
    private class MediaPlayerTracked
    {
        private readonly IMediaPlayer _mp;

        private bool _isBorrowed;

        public MediaPlayerTracked(IMediaPlayer mp, bool isBorrowed = false)
        {
            _mp = mp;
            _isBorrowed = isBorrowed;
        }

        public bool IsBorrowed
        {
            get { return _isBorrowed; }
            set { _isBorrowed = value; }
        }

        public IMediaPlayer MediaPlayer
        {
            get { return _mp; }
        }
    }

    /// <summary>
    /// Caps the number of players ever created, because the list never shrinks.
    /// </summary>
    private static readonly int MAX_COUNT_PLAYERS = 8;
    private static readonly object  SINGLETON_LOCK = new object();
    private static MediaPlayerPool INSTANCE;

    private readonly List<MediaPlayerTracked> _mpList;

    private MediaPlayerPool()
    {
        _mpList = new List<MediaPlayerTracked>(MAX_COUNT_PLAYERS);
    }


    /// <summary>
    /// Gets this singleton instance.
    /// </summary>
    public static MediaPlayerPool Instance
    {
        get
        {
            lock (SINGLETON_LOCK)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new MediaPlayerPool();
                }
            }
            return INSTANCE;
        }
    }


    /// <summary>
    /// Borrows a media player of the specified implementation type.
    /// </summary>
    /// <param name="impl">Implementation of media player desired</param>
    /// <returns>null if max pool size reached and no media players were available</returns>
    public IMediaPlayer BorrowMediaPlayer(MediaPlayerImpl impl)
    {
        // Borrowing and returning share the singleton lock, so every change to pool state is
        // serialized.
        lock (SINGLETON_LOCK)
        {
            if (impl == MediaPlayerImpl.Default)
            {
                // This is resolved first so that a Default request reuses players already created
                // for the configured engine.
                impl = MediaPlayerFactory.Instance.GetDefaultMediaPlayerImpl();
            }

            // look for media players that are not signed out across instances 
            // and are of the specified implementation
            foreach (var mp in _mpList)
            {
                if (!mp.IsBorrowed && mp.MediaPlayer.Impl == impl)
                {
                    mp.IsBorrowed = true;
                    return mp.MediaPlayer;
                }
            }

            // otherwise, create new and add to the list map
            if (_mpList.Count < MAX_COUNT_PLAYERS)
            {
                // A new player is added already marked as borrowed. Once 8 players exist and none
                // of the requested type is free, null is returned; idle players of the other type
                // are not converted.
                var mpNew = MediaPlayerFactory.Instance.CreateMediaPlayer(impl);
                var mpTrc = new MediaPlayerTracked(mpNew, true);
                _mpList.Add(mpTrc);
                return mpNew;
            }
        }

        // finally, there are no available instances and none can be created
        return null;
    }


    /// <summary>
    /// Returns the media player - make it available for another code execution block.
    /// </summary>
    /// <param name="mp"></param>
    /// <returns>true if the media player was returned</returns>
    public bool ReturnMediaPlayer(IMediaPlayer mp)
    {
        lock (SINGLETON_LOCK)
        {
            foreach (var mpTrc in _mpList)
            {
                // Players are matched by Id, not by reference, so a wrapper reporting the same Id
                // returns the pooled player. An unknown player gives false.
                if (mpTrc.MediaPlayer.Id == mp.Id)
                {
                    mpTrc.IsBorrowed = false;
                    return true;
                }
            }
        }
        return false;
    }
}
