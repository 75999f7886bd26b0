/*
 * An image element that shows a platform or playlist picture for the selected game and keeps it
 * until ImageType changes. OnSelectionChanged loads an image through SetImageSourceAsync only when
 * a game is selected, the control is visible and nothing has been requested since the last
 * ImageType change. ConjureImageToUse picks the path from the platform, else from the playlist, by
 * image type.
 */
using System.Windows;
using System.Windows.Controls;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
    public class GameFilterImage : Image, IBigBoxThemeElementPlugin
    {
        /// <summary>
        /// The default NONE matches no case in ConjureImageToUse and so gives no image path.
        /// </summary>
        public static readonly DependencyProperty ImageTypeProperty =
            DependencyProperty.Register("ImageType", typeof(LaunchboxImageType), typeof(GameFilterImage),
                new FrameworkPropertyMetadata(LaunchboxImageType.NONE, FrameworkPropertyMetadataOptions.None,
                    OnImageTypePropertyChanged));

        /// <summary>
        /// Set once an image has been requested; later selections keep that picture until ImageType
        /// changes and clears the flag.
        /// </summary>
        private bool _imgInitialized;

        public GameFilterImage()
        {
            _imgInitialized = false;
        }

        public LaunchboxImageType ImageType
        {
            get { return (LaunchboxImageType)GetValue(ImageTypeProperty); }
            set { SetValue(ImageTypeProperty, value); }
        }

        private static void OnImageTypePropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            //ensure this image gets recalculated EVERY time... so, wipe out the `_imgInitialized` flag...
            GameFilterImage gfi = (GameFilterImage)dobj;
            gfi._imgInitialized = false;
        }

        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform,
            IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            // An invisible control or a selection without a game loads nothing and leaves the flag
            // clear, so the next eligible selection still loads.
            if (_imgInitialized || game == null || Visibility != Visibility.Visible) return;
            string imgSrcStr = ConjureImageToUse(filterType, filterValue, platform, category, playlist, game);
            // The flag is set even when the path is null, for example for a Disc image type or a
            // filter other than Platform or NormalPlaylist.
            this.SetImageSourceAsync(imgSrcStr, true);
            _imgInitialized = true;
        }

        public bool OnDown(bool held)
        {
            return false;
        }

        public bool OnEnter()
        {
            return false;
        }

        public bool OnEscape()
        {
            return false;
        }

        public bool OnLeft(bool held)
        {
            return false;
        }

        public bool OnPageDown()
        {
            return false;
        }

        public bool OnPageUp()
        {
            return false;
        }

        public bool OnRight(bool held)
        {
            return false;
        }

        public bool OnUp(bool held)
        {
            return false;
        }

        /// <summary>
        /// Only a game listed by platform or playlist yields an image, platform before playlist;
        /// Disc and any other type give null.
        /// </summary>
        private string ConjureImageToUse(FilterType filterType, string filterValue, IPlatform platform,
            IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            //ignore game and other images, this is only for platform:
            if (filterType == FilterType.Platform || filterType == FilterType.NormalPlaylist)
            {
                if (platform != null)
                {
                    // Banner, ClearLogo and Device map to the matching platform paths, and
                    // FanartBackground maps to the background image.
                    switch (ImageType)
                    {
                        case LaunchboxImageType.Banner:
                            return platform.BannerImagePath;
                        case LaunchboxImageType.ClearLogo:
                            return platform.ClearLogoImagePath;
                        case LaunchboxImageType.Device:
                            return platform.DeviceImagePath;
                        case LaunchboxImageType.FanartBackground:
                            return platform.BackgroundImagePath;
                        case LaunchboxImageType.Disc:
                            //not allowed...
                            break;
                    }
                }
                else if (playlist != null)
                {
                    //treat playlists like platforms when choosing images...
                    switch (ImageType)
                    {
                        case LaunchboxImageType.Banner:
                            return playlist.BannerImagePath;
                        case LaunchboxImageType.ClearLogo:
                            return playlist.ClearLogoImagePath;
                        case LaunchboxImageType.Device:
                            return playlist.DeviceImagePath;
                        case LaunchboxImageType.FanartBackground:
                            return playlist.BackgroundImagePath;
                        case LaunchboxImageType.Disc:
                            //not allowed...
                            break;
                    }
                }
            }

            return null;
        }
    }
}
