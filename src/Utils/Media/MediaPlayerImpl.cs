/*
 * The playback engine choice; Default defers to the engine set in the settings.
 */
namespace Caldafen.Bigbox.Utils.Media
{
    public enum MediaPlayerImpl
    {
        Default,
        VLC,
        WMP
    }
}
