/*
 * Returns the most-played game name unchanged, or META_NULL when that name is null.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGamePlayedMostNameConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GamePlayedMostName == null ? MetaStringMaker.META_NULL : fd.GamePlayedMostName;
        }
    }
}
