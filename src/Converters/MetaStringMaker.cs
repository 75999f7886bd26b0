/*
 * Holds META_NULL, the placeholder text the converters return when there is no value.
 */
namespace Caldafen.Bigbox.Converters {
    internal class MetaStringMaker {
        public static string META_NULL = "---";
    }
}
