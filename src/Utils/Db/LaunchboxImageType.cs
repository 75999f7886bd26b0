/*
 * Named kinds of game image. Reconstructed box faces are separate members from the plain box
 * faces, so matching on BoxBack does not match BoxBackReconstructed. NONE is the first member and
 * the enum's default.
 */
namespace Caldafen.Bigbox.Utils.Db
{
    public enum LaunchboxImageType
    {
        NONE,
        AdvertisementFlyerBack,
        AdvertisementFlyerFront,
        ArcadeCabinet,
        ArcadeCircuitBoard,
        ArcadeControlPanel,
        ArcadeControlInformation,
        ArcadeMarquee,
        Banner,
        Box3D,
        BoxBack,
        BoxBackReconstructed,
        BoxFront,
        BoxFrontReconstructed,
        Cart3D,
        CartBack,
        CartFront,
        ClearLogo,
        Device,
        Disc,
        FanartBackground,
        FanartBoxBack,
        FanartBoxFront,
        FanartCartBack,
        FanartCartFront,
        FanartDisc,
        ScreenshotGameOver,
        ScreenshotGameplay,
        ScreenshotGameSelect,
        ScreenshotGameTitle,
        ScreenshotHighScores,
        SteamBanner
    }
}
