/*
 * Shows the play count as text, with int.MinValue treated as unset and mapped to META_NULL.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterPlayCountConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.PlayCount == int.MinValue ? MetaStringMaker.META_NULL : fd.PlayCount.ToString();
        }
    }
}
