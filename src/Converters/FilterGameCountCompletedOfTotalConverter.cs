/*
 * Formats completed and total counts as "5 (of 12 total)"; if either count is int.MinValue it
 * returns META_NULL instead.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGameCountCompletedOfTotalConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GameCountCompleted == int.MinValue || fd.GameCountTotal == int.MinValue
                ? MetaStringMaker.META_NULL
                : string.Format("{0} (of {1} total)", fd.GameCountCompleted, fd.GameCountTotal);
        }
    }
}
