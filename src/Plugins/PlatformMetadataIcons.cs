/*
 * Shows three icons for the selected platform: its category, its emulator and its controller
 * count. Platform data comes from LaunchboxData.GetPlatformInfo, which is called only when a
 * platform is given. Without that data every icon is cleared, but a selected category can still
 * show its banner. With it, category and emulator use theme-resolved names, and the controller
 * icon is chosen from the player count.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;

namespace Caldafen.Bigbox.Plugins
{
	public class PlatformMetadataIcons : AbstractMetadataIcons
	{
		public PlatformMetadataIcons() : base()
		{

		}




		/// ***************************************
		/// Internals
		/// ***************************************

		internal override Dictionary<FieldNames, System.Windows.Controls.Image> BuildMapOfFields2Images()
		{
			// Each key used by SetFieldImage below maps to its own image control.
			return (new Dictionary<FieldNames, Image>
			{
				[FieldNames.PlatformCategory] = img0,
				[FieldNames.PlatformEmulator] = img1,
				[FieldNames.PlatformControllers] = img2,
			});
		}

		internal override void DoOnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			/* --- Determine relevant data --- */
			LaunchboxData.PlatformInfo platformInfo = platform == null ? null : LaunchboxData.Instance.GetPlatformInfo(platform);

			/* --- If no platform, show nothing --- */
			if (platformInfo == null)
			{
				// Clearing first hides the emulator and controller icons, which have no data here,
				// while the category banner may still be set again just below.
				ClearAllImages();
				if (category != null)
				{
					string categoryResolved = AssemblyConfig_Themer.Instance.ResolvePlatformCategory(category.Name);
					// A category name the themer cannot resolve gives null and a false flag.
					SetFieldImage(FieldNames.PlatformCategory, string.Format(@"Banners\Categories\Banner-Category-{0}.png", categoryResolved), categoryResolved != null);
				}
				return;
			}

			/* --- Prepare stateful icons --- */
			SetFieldImage(FieldNames.PlatformCategory, string.Format(@"Banners\Categories\Banner-Category-{0}.png", platformInfo.CategoryResolved), platformInfo.CategoryResolved != null);
			// A null resolved name yields a path ending in "-.png" and a false flag.
			SetFieldImage(FieldNames.PlatformEmulator, string.Format(@"Banners\Emulators\Banner-Emulator-{0}.png", platformInfo.EmulatorResolved), platformInfo.EmulatorResolved != null);
			// Player counts 1 to 3 pick exact banners, any count of 4 or more shares the "4+"
			// banner (6 gives 4+), and 0 or less hides the icon.
			if (platformInfo.Players == 1)
				SetFieldImage(FieldNames.PlatformControllers, @"Banners\Controllers\Banner-Controller-1.png", true);
			else if (platformInfo.Players == 2)
				SetFieldImage(FieldNames.PlatformControllers, @"Banners\Controllers\Banner-Controller-2.png", true);
			else if (platformInfo.Players == 3)
				SetFieldImage(FieldNames.PlatformControllers, @"Banners\Controllers\Banner-Controller-3.png", true);
			else if (platformInfo.Players >= 4)
				SetFieldImage(FieldNames.PlatformControllers, @"Banners\Controllers\Banner-Controller-4+.png", true);
			else
				SetFieldImage(FieldNames.PlatformControllers, null, false);
		}

	}

}
