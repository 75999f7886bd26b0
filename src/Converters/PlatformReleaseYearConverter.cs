/*
 * Declares no members, so it converts exactly as AbstractMetaDtYearConverter does.
 */
namespace Caldafen.Bigbox.Converters {
    public class PlatformReleaseYearConverter : AbstractMetaDtYearConverter {
    }
}
