/*
 * For a NormalPlaylist filter, loads artwork through LaunchboxImageCache for the first non-null
 * item among platform, playlist and category, passing along Type and SourceFallback. For any other
 * filter except Favorites, it shows SourceFallback directly. For Favorites, or a NormalPlaylist
 * with none of the three set, it does nothing and the current image stays.
 */
using System;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;

namespace Caldafen.Bigbox.Plugins
{
	public class PlatformImage : AbstractCachedImage
	{
		public PlatformImage() : base()
		{
			
		}




		/// ***************************************
		/// Internals
		/// ***************************************
		
		internal override void DoOnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game, LaunchboxImageCacheReq req)
		{
			// The checks run in order, so when both a platform and a playlist are present the
			// platform's artwork is used.
			if (filterType == FilterType.NormalPlaylist)
			{
				if (platform != null)
				{
					LaunchboxImageCache.Instance.SetImageSourceAsync(this, platform, Type, req, SourceFallback);
					return;
				}
				else if (playlist != null)
				{
					LaunchboxImageCache.Instance.SetImageSourceAsync(this, playlist, Type, req, SourceFallback);
					return;
				}
				else if (category != null)
				{
					LaunchboxImageCache.Instance.SetImageSourceAsync(this, category, Type, req, SourceFallback);
					return;
				}
			}
			else if (filterType != FilterType.Favorites)
			{
				// This path does not consult the cache and uses only the theme-supplied fallback
				// source.
				SwissArmyTools.SetImageSourceAsync(this, SourceFallback, false);
				return;
			}
		}

	}

}
