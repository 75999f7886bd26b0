/*
 * Joins the last-played game name and its month.day.year date as "Name (date)"; a null name or a
 * DateTime.MinValue date gives META_NULL.
 */
namespace Caldafen.Bigbox.Converters {
    public class FilterGamePlayedLastNameAndWhenConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GamePlayedLastDate == System.DateTime.MinValue || fd.GamePlayedLastName == null
                ? MetaStringMaker.META_NULL
                : string.Format("{0} ({1:MM.dd.yyyy})", fd.GamePlayedLastName, fd.GamePlayedLastDate);
        }
    }
}
