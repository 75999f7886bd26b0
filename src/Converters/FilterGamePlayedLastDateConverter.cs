/*
 * Formats the last-played date as month.day.year with two-digit month and day; DateTime.MinValue
 * counts as unset and gives META_NULL.
 */
using System;

namespace Caldafen.Bigbox.Converters {
    public class FilterGamePlayedLastDateConverter : AbstractFilterDetailsConverter {
        protected override object ProcessFilterDetails(FilterDetails fd) {
            return fd.GamePlayedLastDate == DateTime.MinValue ? MetaStringMaker.META_NULL : fd.GamePlayedLastDate.ToString("MM.dd.yyyy");
        }
    }
}
