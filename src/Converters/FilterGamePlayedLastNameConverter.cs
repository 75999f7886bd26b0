/*
 * Returns the last-played game name unchanged, or META_NULL when the name is null.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGamePlayedLastNameConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GamePlayedLastName == null ? MetaStringMaker.META_NULL : fd.GamePlayedLastName;
        }
    }
}
