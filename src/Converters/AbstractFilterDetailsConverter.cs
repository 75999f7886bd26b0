using Caldafen.Bigbox.Plugins;

namespace Caldafen.Bigbox.Converters {
    /// <summary>
    /// Reads the statistics a SelectionSnoop exposes as ActiveSelectionGameListInfo into a
    /// FilterDetails; a value of any other type leaves every field missing.
    /// </summary>
    public abstract class AbstractFilterDetailsConverter : AbstractMetaConverter {
        protected abstract object ProcessFilterDetails(FilterDetails fd);

        protected override object GrabMeta(object value) {
            FilterDetails fd = new FilterDetails();
            if (value is SelectionSnoop.GameListInfo info) {
                fd.GameCountTotal     = info.GamesAvailable;
                fd.GameCountCompleted = info.GamesCompleted;
                // A game counts as played only with a last-played date.
                if (info.GamePlayedLast != null && info.GamePlayedLast.LastPlayedDate != null) {
                    fd.GamePlayedLastName = info.GamePlayedLast.Title;
                    fd.GamePlayedLastDate = info.GamePlayedLast.LastPlayedDate.Value;
                }
                if (info.GamePlayedMost != null) {
                    fd.PlayCount = info.GamePlayedMost.PlayCount;
                    if (info.GamePlayedMost.PlayCount > 0) {
                        fd.GamePlayedMostName = info.GamePlayedMost.Title;
                    }
                }
            }
            return ProcessFilterDetails(fd);
        }
    }
}
