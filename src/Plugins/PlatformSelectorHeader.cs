/*
 * Chooses the header text pair for the platform selector and supplies the level that
 * AbstractSelectorHeader works with. ConjureTextToUse picks top and bottom text from the game, the
 * filter type, ViewTitle and LevelCurrent, while DetermineLevel compares the category with the
 * filter value. ShouldForceReinitializeText is true only in the "CATEGORIES" view, and
 * ShouldForceReinitializeTextBeAllowed is always true.
 */
using System;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins {
    public class PlatformSelectorHeader : AbstractSelectorHeader {
        public PlatformSelectorHeader() : base() { }

        /// <summary>
        /// Returns (topText, bottomText); either can be null: bottomText is set only at level 1 of
        /// the "CATEGORIES" view, and an unrecognised ViewTitle or a filter type missing from the
        /// switch leaves topText null.
        /// </summary>
        internal override Tuple<string, string> ConjureTextToUse(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
            string topText = null;
            string bottomText = null;

            
            // A selected game takes precedence over every filter type and yields an error label.
            if (game != null) {
                topText = "ERR: Not for Games!";
            }
            else if (filterType == FilterType.Platform) {
                if (this.ViewTitle == "CATEGORIES") {
                    topText = "Categories";
                    if (this.LevelCurrent == 1) {
                        topText    = "Platforms";
                        bottomText = category.Name;
                    }
                }
                else if (this.ViewTitle == "PLATFORMS") {
                    topText = "Platforms";
                }
                else if (this.ViewTitle == "PLAYLISTS") {
                    topText = "Playlists";
                }
            }
            else {
                switch (filterType) {
                    case FilterType.Developer:  topText = "Developers";    break;
                    case FilterType.Genre:      topText = "Genres";         break;
                    case FilterType.PlayMode:   topText = "Play Modes";     break;
                    case FilterType.Publisher:  topText = "Publishers";     break;
                    case FilterType.Rating:     topText = "Ratings";        break;
                    case FilterType.Region:     topText = "Region";         break;       // not plural
                    case FilterType.Series:     topText = "Series";         break;       // not plural
                    case FilterType.Source:     topText = "Sources";        break;
                    case FilterType.Status:     topText = "Statuses";       break;
                }
            }

            return new Tuple<string, string>(topText, bottomText);
        }

        internal override uint DetermineLevel(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
            // LaunchBox refuses to show a "Here we are, in a category" header, which causes this hiccup, so...
            if (category == null || filterValue != category.Name) {
                return 1;
            }

            return 0;
        }

        internal override bool ShouldForceReinitializeText(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game) {
            // True only in the "CATEGORIES" view, whatever the selection arguments are.
            return this.ViewTitle == "CATEGORIES";
        }

        internal override bool ShouldForceReinitializeTextBeAllowed() {
            return true;
        }
    }
}
