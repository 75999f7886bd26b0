using Caldafen.Bigbox.Utils.Media;
using System;
using System.Xml.Linq;

namespace Caldafen.Bigbox.Utils.Db
{
    /// <summary>
    /// Read-only representation of BigBoxSettings.xml properties.
    /// </summary>
    internal class BigboxSettings : AbstractSettings
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static BigboxSettings INSTANCE = null;

        /// <summary>
        /// Mutex object locked for all instance fetching/instantiation.
        /// </summary>
        private static readonly System.Object SINGLETON_LOCK = new System.Object();

        /// <summary>
        /// Private, internally-mutable object containing controller-related configuration.
        /// </summary>
        private ControllerConfig _controller   = new ControllerConfig();

        /// <summary>
        /// Private, internally-mutable object containing general configuration.
        /// </summary>
        private GeneralConfig    _general      = new GeneralConfig();

        /// <summary>
        /// Private, internally-mutable object containing image configuration.
        /// </summary>
        private ImageConfig      _image        = new ImageConfig();

        /// <summary>
        /// Private, internally-mutable object containing sound configuration.
        /// </summary>
        private SoundConfig      _sound        = new SoundConfig();

        /// <summary>
        /// Private, internally-mutable object containing video configuration.
        /// </summary>
        private VideoConfig      _video        = new VideoConfig();

        /// <summary>
        /// Private, internally-mutable object containing view configuration.
        /// </summary>
        private ViewConfig       _view         = new ViewConfig();

        /// <summary>
        /// Note: this class is singleton. Use of the static Instance property is recommended.
        /// Constructor made private to prevent repeated instantiation.
        /// </summary>
        private BigboxSettings() { }

        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        public static BigboxSettings Instance
        {
            get
            {
                // The check and the creation share one lock, so concurrent first calls build only
                // one instance. INSTANCE is never reassigned once set, so returning it after the
                // lock is released still hands every caller the same object.
                lock (SINGLETON_LOCK)
                {
                    if (INSTANCE == null)
                    {
                        // The constructor loads nothing. Until DoLoadSettingsFromDisk runs, every
                        // config object holds its type defaults: false flags, zero volumes and
                        // button numbers, zero-valued enums and null view strings.
                        INSTANCE = new BigboxSettings();
                    }
                }
                return INSTANCE;
            }
        }

        /// <summary>
        /// Object containing controller-related configuration.
        /// </summary>
        public ControllerConfig Controller
        {
            get
            {
                // Each getter returns the same object on every call. Loading overwrites that
                // object's fields in place rather than replacing it, so a reference kept by a
                // caller reflects later loads.
                return _controller;
            }
        }

        /// <summary>
        /// Object containing general configuration.
        /// </summary>
        public GeneralConfig General
        {
            get
            {
                return _general;
            }
        }

        /// <summary>
        /// Object containing image configuration.
        /// </summary>
        public ImageConfig Image
        {
            get
            {
                return _image;
            }
        }

        /// <summary>
        /// Object containing sound configuration.
        /// </summary>
        public SoundConfig Sound
        {
            get
            {
                return _sound;
            }
        }

        /// <summary>
        /// Object containing video configuration.
        /// </summary>
        public VideoConfig Video
        {
            get
            {
                return _video;
            }
        }

        /// <summary>
        /// Object containing view configuration.
        /// </summary>
        public ViewConfig View
        {
            get
            {
                return _view;
            }
        }

        /// <summary>
        /// Process settings based off XML data that was loaded.
        /// </summary>
        /// <param name="root">Parsed XML settings root.</param>
        /// <returns>true to notify clients that settings were loaded; false otherwise.</returns>
        protected override bool DoLoadSettingsFromDisk(XElement root)
        {
            // controller configuration
            _controller.Enabled          = XmlUtils.YankAsBool(root, "EnableGamepad");
            _controller.UseAllControllers= XmlUtils.YankAsBool(root, "UseAllControllers");
            _controller.UniqueId         = XmlUtils.YankAsGuid(root, "GamepadId");
            // Button numbers are held as sbyte, which limits them to -128 to 127.
            _controller.ButtonBack       = XmlUtils.YankAsSByte(root, "ControllerBackButton");
            _controller.ButtonSelect     = XmlUtils.YankAsSByte(root, "ControllerSelectButton");
            _controller.ButtonPageUp     = XmlUtils.YankAsSByte(root, "ControllerPageUpButton");
            _controller.ButtonPageDown   = XmlUtils.YankAsSByte(root, "ControllerPageDownButton");

            // general configuration
            _general.RememberLastGame        = XmlUtils.YankAsBool(root, "RememberLastGame");
            _general.RememberLastPlatform    = XmlUtils.YankAsBool(root, "RememberLastPlatform");
            _general.ShowBrokenGames         = XmlUtils.YankAsBool(root, "ShowBrokenGames");
            _general.ShowHiddenGames         = XmlUtils.YankAsBool(root, "ShowHiddenGames");
            _general.SkipGameDetailsScreen   = XmlUtils.YankAsBool(root, "SkipGameDetailsScreen");

            // image configuration
            _image.GameImageType             = LaunchboxImageGroupComparator.ConvertFromGroupLB(XmlUtils.YankAsString(root, "GameImageType"));
            
            // sound configuration
            _sound.MusicAutoplayInGameList          = XmlUtils.YankAsBool(   root, "AutoPlayMusicGamesList");
            // The string keys are element names in BigBoxSettings.xml and must match them exactly.
            // Several properties are named differently from their keys, such as
            // MusicAutoplayInRecentFaves from AutoPlayMusicRecentFavorites, so search by key as
            // well as by property when renaming either.
            _sound.MusicAutoplayInGameDetails       = XmlUtils.YankAsBool(   root, "AutoPlayMusicGameDetails");
            _sound.MusicAutoplayInRecentFaves       = XmlUtils.YankAsBool(   root, "AutoPlayMusicRecentFavorites");
            _sound.MusicBackgroundPlayEnabled       = XmlUtils.YankAsBool(   root, "EnableBackgroundMusic");
            // BigboxShusher combines this flag with the two game autoplay flags to decide whether
            // a game's own music mutes videos.
            _sound.MusicSoundtrackHasPriority       = XmlUtils.YankAsBool(   root, "PrioritizeMusicOverVideoAudio");
            // SoundConfig documents these three volumes as [0,1]. BigboxShusher multiplies
            // VolumeVideo by VolumeMaster, and the product only stays in that range if both inputs
            // do.
            _sound.VolumeMaster                     = XmlUtils.YankAsPercent01(root, "VolumeMaster");
            _sound.VolumeMusic                      = XmlUtils.YankAsPercent01(root, "VolumeMusic");
            _sound.VolumeVideo                      = XmlUtils.YankAsPercent01(root, "VolumeVideo");

            // video configuration
            switch (XmlUtils.YankAsString(root, "VideoPlaybackEngine"))
            {
                // The match is exact and case-sensitive on the stored engine name. Any other
                // value, including null, falls through to Default rather than failing.
                case "Windows Media Player":
                    _video.VideoPlaybackEngine               = MediaPlayerImpl.WMP;
                    break;
                case "VLC":
                    _video.VideoPlaybackEngine               = MediaPlayerImpl.VLC;
                    break;
                default:
                    _video.VideoPlaybackEngine               = MediaPlayerImpl.Default;
                    break;
            }
            
            _video.PrioritizeGameThemeVideos         = XmlUtils.YankAsBool(root, "PrioritizeGameThemeVideos");
            _video.UseRandomGameVideosForMissingPlat = XmlUtils.YankAsBool(root, "PlatformsUseRandomGameVideos");

            // view configuration
            _view.CurrentGameListView       = XmlUtils.YankAsString(root, "GamesListView");
            _view.CurrentPlatformListView   = XmlUtils.YankAsString(root, "PlatformsListView");

            // Always true, so any parse that reaches this method is reported to clients as a
            // successful load.
            return true;
        }

        /// <summary>
        /// Filename representing LaunchBox/BigBox settings.
        /// BigBox settings may differ from LaunchBox, even though it's nominally the same file.
        /// </summary>
        /// <returns>BigBox settings XML filename.</returns>
        protected override string GetSettingsFilename() { return "BigBoxSettings.xml"; }
        /// <summary>
        /// Setters on every nested config class are internal, so only this assembly writes the
        /// values; here that is DoLoadSettingsFromDisk. Other code gets a read-only view.
        /// </summary>
        public class ControllerConfig
        {
            System.Guid _uniqueId;
            sbyte _buttonBack;
            sbyte _buttonSelect;
            sbyte _buttonPageUp;
            sbyte _buttonPageDown;
            bool _enabled;
            bool _useAllControllers;
            
            /// <summary>
            /// Are controllers are enabled on BigBox?
            /// </summary>
            public bool              Enabled                       { get { return _enabled;                   } internal set { _enabled                       = value; } }
            
            /// <summary>
            /// Will all controllers be used for input on BigBox?
            /// </summary>
            public bool              UseAllControllers             { get { return _useAllControllers;         } internal set { _useAllControllers             = value; } }
            
            /// <summary>
            /// Unique identifier mapping desired controller to use on BigBox.
            /// </summary>
            public System.Guid       UniqueId                      { get { return _uniqueId;                  } internal set { _uniqueId                      = value; } }

            /// <summary>
            /// Which button on the controller is the "back" button on BigBox?
            /// </summary>
            public sbyte             ButtonBack                    { get { return _buttonBack;                } internal set { _buttonBack                    = value; } }
            
            /// <summary>
            /// Which button on the controller is the "select" button on BigBox?
            /// </summary>
            public sbyte             ButtonSelect                  { get { return _buttonSelect;              } internal set { _buttonSelect                  = value; } }

            /// <summary>
            /// Which button on the controller is the "page up" button on BigBox?
            /// </summary>
            public sbyte             ButtonPageUp                  { get { return _buttonPageUp;              } internal set { _buttonPageUp                  = value; } }
            
            /// <summary>
            /// Which button on the controller is the "page down" button on BigBox?
            /// </summary>
            public sbyte             ButtonPageDown                { get { return _buttonPageDown;            } internal set { _buttonPageDown                = value; } }
        }

        public class GeneralConfig
        {
            bool _rememberLastGame;
            bool _rememberLastPlatform;
            bool _showBrokenGames;
            bool _showHiddenGames;
            bool _skipGameDetailsScreen;
            
            /// <summary>
            /// Will BigBox remember the last selected game on start?
            /// </summary>
            public bool RememberLastGame                        { get { return _rememberLastGame;                   } internal set { _rememberLastGame                      = value; } }
            
            /// <summary>
            /// Will BigBox remember the last selected platform on start?
            /// </summary>
            public bool RememberLastPlatform                    { get { return _rememberLastPlatform;               } internal set { _rememberLastPlatform                  = value; } }
            
            /// <summary>
            /// Will BigBox display broken games in game lists?
            /// </summary>
            public bool ShowBrokenGames                         { get { return _showBrokenGames;                    } internal set { _showBrokenGames                      = value; } }
            
            /// <summary>
            /// Will BigBox display hidden games in game lists?
            /// </summary>
            public bool ShowHiddenGames                         { get { return _showHiddenGames;                    } internal set { _showHiddenGames                      = value; } }
            
            /// <summary>
            /// Will BigBox skip the game details screen when browsing games?
            /// </summary>
            public bool SkipGameDetailsScreen                   { get { return _skipGameDetailsScreen;              } internal set { _skipGameDetailsScreen                = value; } }
        }

        /// <summary>
        /// GameImageType holds the result of LaunchboxImageGroupComparator.ConvertFromGroupLB
        /// applied to the stored text, not the text itself.
        /// </summary>
        public class ImageConfig
        {
            LaunchboxImageGroup _gameImageType;

            /// <summary>
            /// Which image category should games preferentially display?
            /// </summary>
            public LaunchboxImageGroup GameImageType            { get { return _gameImageType;                      } internal set { _gameImageType                        = value; } }
        }

        /// <summary>
        /// BigboxShusher rereads this object after every settings change. Background play,
        /// recent-favourites autoplay, or soundtrack priority together with list or details
        /// autoplay each make muting of videos possible.
        /// </summary>
        public class SoundConfig
        {
            bool _musicAutoplayInGameList;
            bool _musicAutoplayInGameDetails;
            bool _musicAutoplayInRecentFaves;
            bool _musicBackgroundPlayEnabled;
            bool _musicSoundtrackHasPriority;
            double _volumeMaster;
            double _volumeMusic;
            double _volumeVideo;
            
            /// <summary>
            /// Will BigBox play music in the game browser?
            /// </summary>
            public bool MusicAutoplayInGameList                 { get { return _musicAutoplayInGameList;            } internal set { _musicAutoplayInGameList              = value; } }
            
            /// <summary>
            /// Will BigBox play music in the game details screen?
            /// </summary>
            public bool MusicAutoplayInGameDetails              { get { return _musicAutoplayInGameDetails;         } internal set { _musicAutoplayInGameDetails           = value; } }
            
            /// <summary>
            /// Will BigBox play music in the recent favorites screen?
            /// </summary>
            public bool MusicAutoplayInRecentFaves              { get { return _musicAutoplayInRecentFaves;         } internal set { _musicAutoplayInRecentFaves           = value; } }
            
            /// <summary>
            /// Will BigBox play background music when nothing else is playing?
            /// </summary>
            public bool MusicBackgroundPlayEnabled              { get { return _musicBackgroundPlayEnabled;         } internal set { _musicBackgroundPlayEnabled           = value; } }
            
            /// <summary>
            /// Will BigBox prioritize music over video audio?
            /// </summary>
            public bool MusicSoundtrackHasPriority              { get { return _musicSoundtrackHasPriority;         } internal set { _musicSoundtrackHasPriority           = value; } }

            /// <summary>
            /// Master BigBox volume [0,1].
            /// </summary>
            public double VolumeMaster                          { get { return _volumeMaster;                       } internal set { _volumeMaster                         = value; } }
            
            /// <summary>
            /// Music BigBox volume [0,1].
            /// </summary>
            public double VolumeMusic                           { get { return _volumeMusic;                        } internal set { _volumeMusic                          = value; } }
            
            /// <summary>
            /// Video BigBox volume [0,1].
            /// </summary>
            public double VolumeVideo                           { get { return _volumeVideo;                        } internal set { _volumeVideo                          = value; } }
        }

        /// <summary>
        /// After a load, VideoPlaybackEngine always holds one of three values. Unrecognised engine
        /// names become MediaPlayerImpl.Default.
        /// </summary>
        public class VideoConfig
        {
            bool _prioritizeGameThemeVideos;
            bool _useRandomGameVideosForMissingPlat;
            MediaPlayerImpl _videoPlaybackEngine;
            
            /// <summary>
            /// Will BigBox preferentially show the theme video over the game video (if one is available)?
            /// </summary>
            public bool PrioritizeGameThemeVideos               { get { return _prioritizeGameThemeVideos;          } internal set { _prioritizeGameThemeVideos            = value; } }
            
            /// <summary>
            /// Will BigBox use a random game video in a platform if no platform theme video exists?
            /// </summary>
            public bool UseRandomGameVideosForMissingPlat       { get { return _useRandomGameVideosForMissingPlat;  } internal set { _useRandomGameVideosForMissingPlat   = value; } }
            
            /// <summary>
            /// Via which media player will BigBox play videos?
            /// </summary>
            public MediaPlayerImpl VideoPlaybackEngine          { get { return _videoPlaybackEngine;                } internal set { _videoPlaybackEngine                  = value; } }
        }

        /// <summary>
        /// Unlike the playback engine, view names are kept as the raw strings from the file, with
        /// no mapping to known views.
        /// </summary>
        public class ViewConfig
        {
            string _currentGameListView;
            string _currentPlatformListView;
            
            /// <summary>
            /// Current view on the game list.
            /// </summary>
            public string CurrentGameListView                   { get { return _currentGameListView;                } internal set { _currentGameListView                  = value; } }
            
            /// <summary>
            /// Current view on the platform list.
            /// </summary>
            public string CurrentPlatformListView               { get { return _currentPlatformListView;            } internal set { _currentPlatformListView              = value; } }
        }
    }
}
