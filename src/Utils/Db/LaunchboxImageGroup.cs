/*
 * Named image categories. NONE is the first member, so it is the enum's default value.
 */
namespace Caldafen.Bigbox.Utils.Db
{
    public enum LaunchboxImageGroup
    {
        NONE,
        Backgrounds,
        Boxes3D,
        BoxesBack,
        BoxesFront,
        Carts3D,
        CartsBack,
        CartsFront,
        ClearLogos,
        Screenshots,
        SteamBanners
    }
}
