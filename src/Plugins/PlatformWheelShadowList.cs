namespace Caldafen.Bigbox.Plugins {
    /// <summary>
    /// Platform variant; all behavior comes from AbstractWheelShadowList.
    /// </summary>
    public class PlatformWheelShadowList : AbstractWheelShadowList {
        public PlatformWheelShadowList() : base() { }
    }
}
