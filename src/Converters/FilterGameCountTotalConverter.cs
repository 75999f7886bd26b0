/*
 * Shows the total game count as text; int.MinValue counts as no value and gives META_NULL.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGameCountTotalConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GameCountTotal == int.MinValue ? MetaStringMaker.META_NULL : fd.GameCountTotal.ToString();
        }
    }
}
