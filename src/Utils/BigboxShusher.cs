using Caldafen.Bigbox.Utils.Db;
using System;
using System.IO;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Utils
{
    /// <summary>
    /// Singleton determining BigBox video volume, muting it when background music or game music takes priority.
    /// </summary>
    internal class BigboxShusher
    {
        private static BigboxShusher INSTANCE = null;
        private static readonly System.Object SINGLETON_LOCK = new System.Object();

        /// <summary>
        /// Private backing field for Volume4Video
        /// </summary>
        private double _volume4Video;

        /// <summary>
        /// Stores whether or not background music files exist.
        /// </summary>
        private bool _bgmIsAvailable;

        /// <summary>
        /// Stores whether or not, based on previously loaded settings, video playback potentially needs to be silenced.
        /// </summary>
        private bool _videoMayNeedToBeSilenced;

        /// <summary>
        /// The currently-selected, directly-hovered game, if any.
        /// </summary>
        private IGame _selectedGame;

        /// <summary>
        /// Constructor. Instance retrieval recommended *not* via this method, but via static member Instance.
        /// </summary>
        private BigboxShusher()
        {
            // Checked only once, when the singleton is built, so music added to or removed from
            // the folder later is not seen. Only files directly in the folder count; subfolders
            // are not searched.
            string bgmPath = $@"{AppContext.BaseDirectory}\Music\Background";
            _bgmIsAvailable = Directory.Exists(bgmPath) && Directory.GetFiles(bgmPath).Length > 0;

            // Subscribed for the life of the process; this class never detaches the handler.
            BigboxSettings.Instance.SettingsChanged += OnBigboxSettingsChanged;
            // Must run before UpdateVolume4Video, which reads the flag this sets. The settings
            // handler keeps the same order.
            UpdateVideoMayNeedToBeSilenced();
            UpdateVolume4Video();
        }

        /// <summary>
        /// Lazy-initialized, singleton instance of this class.
        /// </summary>
        public static BigboxShusher Instance
        {
            get
            {
                lock (SINGLETON_LOCK)
                {
                    if (INSTANCE == null)
                    {
                        INSTANCE = new BigboxShusher();
                    }
                }
                return INSTANCE;
            }
        }

        /// <summary>
        /// Volume for BigBox video playback.
        /// </summary>
        public double Volume4Video
        {
            get
            {
                // Outside BigBox, or while no state manager exists, a fixed 0.5 is returned and
                // the computed volume is ignored.
                return PluginHelper.StateManager != null && PluginHelper.StateManager.IsBigBox ? _volume4Video : 0.5;
            }
        }

        /// <summary>
        /// When the selected game changes, notify this listener.
        /// </summary>
        /// <param name="game">The newly-selected game, if any.</param>
        public void HollaSelection(IGame game)
        {
            // Passing null means no game is selected, which rules out soundtrack muting.
            _selectedGame = game;
            UpdateVolume4Video();
        }

        /// <summary>
        /// Notify states clients of change.
        /// </summary>
        public event System.EventHandler StateChanged;

        /// <summary>
        /// Whenever settings change, respond by (potentially) updating the current video volume.
        /// </summary>
        private void OnBigboxSettingsChanged(System.Object source, System.EventArgs e)
        {
            // things that may have impacted volume:
            // - bgm disabled
            // - bgm priority
            // - music volume modified
            // - video volume modified
            UpdateVideoMayNeedToBeSilenced();
            UpdateVolume4Video();
        }

        /// <summary>
        /// Check to see whether or not video playback may potentially need to be
        /// silenced at some point. Often, if no actions that could trigger muting of
        /// video playback is possible, then no further state tracking will occur.
        /// </summary>
        private void UpdateVideoMayNeedToBeSilenced()
        {
            BigboxSettings.SoundConfig sounds = BigboxSettings.Instance.Sound;
            _videoMayNeedToBeSilenced = sounds.MusicBackgroundPlayEnabled
                || sounds.MusicAutoplayInRecentFaves
                || (sounds.MusicSoundtrackHasPriority && (sounds.MusicAutoplayInGameDetails || sounds.MusicAutoplayInGameList))
                ;
        }

        /// <summary>
        /// Mute video playback if required. Otherwise, allow video playback at configured
        /// volume.
        /// </summary>
        private void UpdateVolume4Video()
        {
            BigboxSettings.SoundConfig sounds = BigboxSettings.Instance.Sound;
            // For example, a video volume of 0.8 and a master volume of 0.5 give 0.4.
            double volume = sounds.VolumeVideo * sounds.VolumeMaster;

            // only test for mutedness if muting is even a possibility
            if (_videoMayNeedToBeSilenced)
            {
                // Background music is checked first. The game's soundtrack is only considered when
                // background music does not apply.
                if (sounds.MusicBackgroundPlayEnabled && _bgmIsAvailable)
                {
                    volume = 0;
                }
                else if (_selectedGame != null && sounds.MusicSoundtrackHasPriority)
                {
                    if (sounds.MusicAutoplayInGameDetails || sounds.MusicAutoplayInGameList)
                    {
                        string musicPath = _selectedGame.GetMusicPath();
                        // A null path or a missing file leaves the video audible. The disk is
                        // checked again on every selection change.
                        if (musicPath != null && File.Exists(musicPath))
                        {
                            volume = 0;
                        }
                    }
                }
            }

            // StateChanged fires only when the value actually changes. The field starts at 0, so a
            // first result of 0 raises nothing, and during construction there are no subscribers
            // yet.
            if (_volume4Video != volume)
            {
                _volume4Video = volume;
                StateChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }
}
