using Caldafen.Bigbox.Utils.Db;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
	/// <summary>
	/// Shows the selected game's artwork of the configured Type through the shared image cache; a
	/// selection without a game leaves the current image in place.
	/// </summary>
	public class GameImage : AbstractCachedImage
	{
		internal override void DoOnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform,
			IPlatformCategory category, IPlaylist playlist, IGame game, LaunchboxImageCacheReq req)
		{
			if (game != null)
			{
				LaunchboxImageCache.Instance.SetImageSourceAsync(this, game, Type, req, SourceFallback);
			}
		}
	}
}
