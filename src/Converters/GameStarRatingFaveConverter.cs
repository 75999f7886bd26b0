namespace Caldafen.Bigbox.Converters {
    /// <summary>
    /// Takes {StarRating, Favorite}; e.g. 4 and a favorite give "4 of 5 Stars, Favorite".
    /// </summary>
    public class GameStarRatingFaveConverter : AbstractMultiMetaConverter {
        protected override int QueryExpectedValueCount() {
            return 2;
        }

        protected override object GrabMeta(object[] values) {
            int stars = values[0] is int rating ? rating : 0;
            bool favorite = values[1] is bool fave && fave;

            string text = stars >= 1 && stars <= 5 ? string.Format("{0} of 5 Stars", stars) : "Not Rated";
            return favorite ? text + ", Favorite" : text;
        }
    }
}
