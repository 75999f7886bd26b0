/*
 * Turns play count, last-played date and the completed flag into one status line. Completed wins
 * over the count. A count of zero, or one that is not an int, gives "Not Played". Thirty plays
 * with no date give "Played 30x".
 */
using System;

namespace Caldafen.Bigbox.Converters {
    /// <summary>
    /// Takes {PlayCount, LastPlayedDate, Completed}; e.g. 12 plays on 03.05.2024 give
    /// "Played 12x (03.05.2024)".
    /// </summary>
    public class GameProgressConverter : AbstractMultiMetaConverter {
        protected override int QueryExpectedValueCount() {
            return 3;
        }

        protected override object GrabMeta(object[] values) {
            int playCount = values[0] is int count ? count : 0;
            DateTime? lastPlayed = values[1] as DateTime?;
            bool completed = values[2] is bool done && done;

            if (completed)      { return "Completed"; }
            if (playCount == 0) { return "Not Played"; }
            return lastPlayed == null
                ? string.Format("Played {0}x", playCount)
                : string.Format("Played {0}x ({1:MM.dd.yyyy})", playCount, lastPlayed.Value);
        }
    }
}
