/*
 * Fills a table of labelled platform facts whenever the Big Box selection changes.
 * BuildMapOfFields2TextBlocks ties each field to its pair of text blocks, SetFieldTags gives each
 * field its label, and DoOnSelectionChanged calls ClearAllFieldValues and then writes new values
 * through SetFieldValue. Hardware facts come straight from the selected platform; counts, last-
 * and most-played games and ratings come from one GameListInfo fetched from LaunchboxData for the
 * platform, playlist or category, which is also the fallback source of the release year.
 */
using System;
using System.Collections.Generic;
using Caldafen.Bigbox.Controls;
using Unbroken.LaunchBox.Plugins;

namespace Caldafen.Bigbox.Plugins {
    public class PlatformMetadataTable : AbstractMetadataTable {
        public PlatformMetadataTable() : base() { }

        /// <summary>
        /// Pairs each of the 16 fields with one StretchyTextBlock and one MarqueeTextBlock,
        /// numbered 0 to 15 in the order listed, so reordering entries changes which blocks show
        /// which field.
        /// </summary>
        internal override Dictionary<FieldNames, Tuple<StretchyTextBlock, MarqueeTextBlock>>
        BuildMapOfFields2TextBlocks() {
            return new Dictionary<FieldNames, Tuple<StretchyTextBlock, MarqueeTextBlock>>() {
                { FieldNames.PlatformControllers, new Tuple<StretchyTextBlock, MarqueeTextBlock>(   stb0,  mtb0) },
                { FieldNames.PlatformCpu, new Tuple<StretchyTextBlock, MarqueeTextBlock>(           stb1,   mtb1) },
                { FieldNames.PlatformDeveloper, new Tuple<StretchyTextBlock, MarqueeTextBlock>(     stb2,   mtb2) },
                { FieldNames.PlatformDisplay, new Tuple<StretchyTextBlock, MarqueeTextBlock>(       stb3,   mtb3) },
                { FieldNames.PlatformGamesCompleted, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb4,   mtb4) },
                { FieldNames.PlatformGraphics, new Tuple<StretchyTextBlock, MarqueeTextBlock>(      stb5,   mtb5) },
                { FieldNames.PlatformLastPlayedDate, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb6,   mtb6) },
                { FieldNames.PlatformLastPlayedGame, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb7,   mtb7) },
                { FieldNames.PlatformLastPlayedGada, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb8,   mtb8) },
                { FieldNames.PlatformManufacturer, new Tuple<StretchyTextBlock, MarqueeTextBlock>(  stb9,   mtb9) },
                { FieldNames.PlatformMedia, new Tuple<StretchyTextBlock, MarqueeTextBlock>(        stb10,  mtb10) },
                { FieldNames.PlatformMemory, new Tuple<StretchyTextBlock, MarqueeTextBlock>(       stb11,  mtb11) },
                { FieldNames.PlatformMostPlayedGame, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb12,  mtb12) },
                { FieldNames.PlatformReleaseYear, new Tuple<StretchyTextBlock, MarqueeTextBlock>(   stb13,  mtb13) },
                { FieldNames.PlatformSound, new Tuple<StretchyTextBlock, MarqueeTextBlock>(         stb14,  mtb14) },
                { FieldNames.PlatformStarRatingsAvg, new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb15,  mtb15) },
            };
        }

        /// <summary>
        /// The filterType, filterValue and game arguments are not read; only platform, category and
        /// playlist decide what is shown.
        /// </summary>
        internal override void DoOnSelectionChanged(Unbroken.LaunchBox.Plugins.Data.FilterType filterType, string filterValue, Unbroken.LaunchBox.Plugins.Data.IPlatform platform, Unbroken.LaunchBox.Plugins.Data.IPlatformCategory category, Unbroken.LaunchBox.Plugins.Data.IPlaylist playlist, Unbroken.LaunchBox.Plugins.Data.IGame game) {
            // Runs before any field is written, so every SetFieldValue call below starts from the
            // cleared table for this selection.
            this.ClearAllFieldValues();

            // platform-only cool stuff. other fields are derived from gamelist data below
            bool releaseYearSet = false;
            if (platform != null) {
                // Only a platform with a ReleaseDate fills the year here; the date goes through
                // PlatformReleaseYearConverter and its result is stored as a string.
                if (platform.ReleaseDate != null) {
                    this.SetFieldValue(FieldNames.PlatformReleaseYear, new Converters.PlatformReleaseYearConverter().Convert(platform.ReleaseDate, null, null, null).ToString());
                    releaseYearSet = true;
                }

                this.SetFieldValue(FieldNames.PlatformControllers, platform.MaxControllers);
                this.SetFieldValue(FieldNames.PlatformCpu,         platform.Cpu);
                this.SetFieldValue(FieldNames.PlatformDeveloper,   platform.Developer);
                this.SetFieldValue(FieldNames.PlatformDisplay,     platform.Display);
                this.SetFieldValue(FieldNames.PlatformGraphics,    platform.Graphics);
                this.SetFieldValue(FieldNames.PlatformManufacturer,platform.Manufacturer);
                this.SetFieldValue(FieldNames.PlatformMedia,       platform.Media);
                this.SetFieldValue(FieldNames.PlatformMemory,      platform.Memory);
                this.SetFieldValue(FieldNames.PlatformSound,       platform.Sound);
            }

            // at this point, we need to compute the playlist IGameInfo values because getting the GameList
            // for a Playlist is expensive, and we want to piggy back off of that getting for the other values.
            Utils.Db.LaunchboxData.GameListInfo glInfo;
            // Picks the game-list source in the order platform, playlist, category; when none is
            // given there is nothing to count.
            if (platform != null) {
                glInfo = Utils.Db.LaunchboxData.Instance.GetGameListInfo(platform);
            }
            else if (playlist != null) {
                glInfo = Utils.Db.LaunchboxData.Instance.GetGameListInfo(playlist);
            }
            else if (category != null) {
                glInfo = Utils.Db.LaunchboxData.Instance.GetGameListInfo(category);
            }
            else {
                glInfo = null;
            }

            // Without list info the five list-derived fields are set to null and the method
            // returns early, so the release-year fallback below is skipped too.
            if (glInfo == null) {
                this.SetFieldValue(FieldNames.PlatformGamesCompleted,   null);
                this.SetFieldValue(FieldNames.PlatformLastPlayedDate,   null);
                this.SetFieldValue(FieldNames.PlatformLastPlayedGame,   null);
                this.SetFieldValue(FieldNames.PlatformMostPlayedGame,   null);
                this.SetFieldValue(FieldNames.PlatformStarRatingsAvg,   null);
                return;
            }

            // GamePlayedLast and GamePlayedMost hold game IDs; GetGameById resolves them, and the
            // lines below check each result for null.
            Unbroken.LaunchBox.Plugins.Data.IGame lastPlayedGame = PluginHelper.DataManager.GetGameById(glInfo.GamePlayedLast);
            Unbroken.LaunchBox.Plugins.Data.IGame mostPlayedGame = PluginHelper.DataManager.GetGameById(glInfo.GamePlayedMost);

            // Example: 3 completed out of 40 available shows "3 of 40 Games".
            this.SetFieldValue(FieldNames.PlatformGamesCompleted,   String.Format("{0} of {1} Games", glInfo.GamesCompleted, glInfo.GamesAvailable));
            // A game counts as last played only when it was found and has a LastPlayedDate;
            // otherwise the text is "None Played".
            this.SetFieldValue(FieldNames.PlatformLastPlayedGame,   (lastPlayedGame != null && lastPlayedGame.LastPlayedDate != null) ? lastPlayedGame.Title : "None Played");
            // A found game with no LastPlayedDate gives an empty date string, since String.Format
            // renders a null argument as empty; a missing game gives string.Empty directly.
            this.SetFieldValue(FieldNames.PlatformLastPlayedDate,   lastPlayedGame == null ? string.Empty : String.Format("{0:MM.dd.yyyy}", lastPlayedGame.LastPlayedDate), false);
            // Same test as the last-played game field, combining title and month.day.year date
            // into one string.
            this.SetFieldValue(FieldNames.PlatformLastPlayedGada,   (lastPlayedGame != null && lastPlayedGame.LastPlayedDate != null) ? String.Format("{0} ({1:MM.dd.yyyy})", lastPlayedGame.Title, lastPlayedGame.LastPlayedDate) : "None Played");
            // A missing game or one with a PlayCount of 0 shows "None Played"; otherwise PlayCount
            // 7 gives "Title (7x)".
            this.SetFieldValue(FieldNames.PlatformMostPlayedGame,   (mostPlayedGame == null || mostPlayedGame.PlayCount == 0) ? "None Played" : String.Format("{0} ({1}x)", mostPlayedGame.Title, mostPlayedGame.PlayCount));
            // With no ratings the average is not shown; otherwise it is rounded to one decimal,
            // e.g. average 3.46 over 12 ratings gives "3.5 of 12 Rated".
            this.SetFieldValue(FieldNames.PlatformStarRatingsAvg,   glInfo.StarRatingsNum == 0 ? "None Rated" : String.Format("{0:0.0} of {1} Rated", glInfo.StarRatingsAvg, glInfo.StarRatingsNum));
            // Falls back to the year of the list's DateLongestAgo when the platform gave no
            // release date, or to null when that is missing too.
            if (releaseYearSet == false) {
                this.SetFieldValue(FieldNames.PlatformReleaseYear,glInfo.DateLongestAgo != null ? glInfo.DateLongestAgo.Value.Year.ToString() : null);
            }
        }

        /// <summary>
        /// PlatformLastPlayedGame and PlatformLastPlayedGada share the label "Last Played", while
        /// PlatformLastPlayedDate gets an empty label.
        /// </summary>
        internal override void SetFieldTags() {
            SetFieldTag(FieldNames.PlatformControllers,        "Controllers");
            SetFieldTag(FieldNames.PlatformCpu,                "CPU");
            SetFieldTag(FieldNames.PlatformDeveloper,          "Developer");
            SetFieldTag(FieldNames.PlatformDisplay,            "Display");
            SetFieldTag(FieldNames.PlatformGraphics,           "Graphics");
            SetFieldTag(FieldNames.PlatformManufacturer,       "Manufacturer");
            SetFieldTag(FieldNames.PlatformMedia,              "Media");
            SetFieldTag(FieldNames.PlatformMemory,             "Memory");
            SetFieldTag(FieldNames.PlatformSound,              "Sound");
            SetFieldTag(FieldNames.PlatformReleaseYear,        "Year");
            SetFieldTag(FieldNames.PlatformGamesCompleted,     "Completed");
            SetFieldTag(FieldNames.PlatformLastPlayedGame,     "Last Played");
            SetFieldTag(FieldNames.PlatformLastPlayedDate,       "");
            SetFieldTag(FieldNames.PlatformLastPlayedGada,     "Last Played");
            SetFieldTag(FieldNames.PlatformMostPlayedGame,     "Most Played");
            SetFieldTag(FieldNames.PlatformStarRatingsAvg,     "Star Rating");
        }
    }
}
