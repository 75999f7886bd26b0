/*
 * Picks the two header lines shown above the game list. DetermineLevel returns 1 when there is no
 * filter value and the view is not a platform- or category-scoped NormalPlaylist; otherwise it
 * returns 0. ConjureTextToUse reads the inherited LevelCurrent: level 0 shows "Games" over a
 * subtitle taken from the filter, and level 1 shows the game's platform over its title. A text
 * refresh is requested whenever a game is selected, but it is permitted only in the
 * TextListWithDetails view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;

namespace Caldafen.Bigbox.Plugins
{
	public class GameSelectorHeader : AbstractSelectorHeader
	{
		public GameSelectorHeader() : base()
		{
			
		}




		/// ***************************************
		/// Internals
		/// ***************************************

		internal override Tuple<string,string> ConjureTextToUse(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			/* --- Determine the text to show --- */
			string topText = null, bottomText = filterValue;
			if (LevelCurrent == 0)
			{
				topText = "Games";
				// For Favorites the subtitle becomes "All Games"; for NormalPlaylist it prefers
				// the platform name, then the playlist name; in every other case it stays
				// filterValue.
				if (filterType == FilterType.Favorites)
					bottomText = "All Games";
				else if (filterType == FilterType.NormalPlaylist)
					if (platform != null)
						bottomText = platform.Name;
					else if (playlist != null)
						bottomText = playlist.Name;
			}
			else
			{
				// Level 1 uses the selected game's Platform text as the top line and its Title as
				// the bottom line.
				topText = game.Platform;
				bottomText = game.Title;
			}

			/* --- Return Value --- */
			return new Tuple<string, string>(topText, bottomText);
		}

		internal override uint DetermineLevel(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			// Examples: Favorites with a null filterValue gives 1; NormalPlaylist with a platform
			// set and a null filterValue gives 0; any non-null filterValue gives 0.
			if (filterValue == null && (filterType != FilterType.NormalPlaylist || (platform == null && category == null)))
				return 1;

			return 0;
		}

		internal override bool ShouldForceReinitializeText(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			return game != null;
		}

		internal override bool ShouldForceReinitializeTextBeAllowed()
		{
			// The value is compared as an exact, case-sensitive string.
			return BigboxSettings.Instance.View.CurrentGameListView == "TextListWithDetails";
		}

	}

}
