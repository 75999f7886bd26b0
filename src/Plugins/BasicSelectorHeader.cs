/*
 * A selector header that shows nothing: its text is a pair of nulls, its level is always 0, text
 * is never forced to reinitialize, and every key and selection handler does nothing or returns
 * false.
 */
using System;
using System.Windows.Controls;
using Caldafen.Bigbox.Utils.Db;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
	public class BasicSelectorHeader : AbstractSelectorHeader
	{
		public BasicSelectorHeader()
		{
		}

		public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform,
			IPlatformCategory category, IPlaylist playlist, IGame game)
		{
		}

		public bool OnEnter()
		{
			return false;
		}

		public bool OnEscape()
		{
			return false;
		}

		public bool OnDown(bool held)
		{
			return false;
		}

		public bool OnUp(bool held)
		{
			return false;
		}

		public bool OnPageDown()
		{
			return false;
		}

		public bool OnPageUp()
		{
			return false;
		}

		public bool OnLeft(bool held)
		{
			return false;
		}

		public bool OnRight(bool held)
		{
			return false;
		}

		/// <summary>
		/// Both text values are null for every selection.
		/// </summary>
		internal override Tuple<string, string> ConjureTextToUse(FilterType filterType, string filterValue,
			IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			return new Tuple<string, string>(null, null);
		}

		internal override uint DetermineLevel(FilterType filterType, string filterValue, IPlatform platform,
			IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			return 0u;
		}

		internal override bool ShouldForceReinitializeText(FilterType filterType, string filterValue, IPlatform platform,
			IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			return false;
		}

		/// <summary>
		/// Returning false here and in ShouldForceReinitializeText means no selection forces the
		/// text to reinitialize.
		/// </summary>
		internal override bool ShouldForceReinitializeTextBeAllowed()
		{
			return false;
		}
	}
}
