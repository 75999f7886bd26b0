/*
 * Shows the completed-game count as text, treating int.MinValue as no value and returning
 * META_NULL.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGameCountCompletedConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GameCountCompleted == int.MinValue ? MetaStringMaker.META_NULL : fd.GameCountCompleted.ToString();
        }
    }
}
