/*
 * Shows or hides eleven game banner icons for whichever game is currently selected.
 * BuildMapOfFields2Images links each game field to one of the inherited img0–img10 controls.
 * DoOnSelectionChanged then calls SetFieldImage for each field, using those same keys. Each call
 * passes a relative image path built from the game's data, plus a flag that is true only when a
 * usable value was found. Most values are first passed through the AssemblyConfig_Themer
 * resolvers, so the theme chooses which image name a raw value maps to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Utils.Fu;

namespace Caldafen.Bigbox.Plugins
{
	public class GameMetadataIcons : AbstractMetadataIcons
	{
		public GameMetadataIcons() : base()
		{
			
		}




		/// ***************************************
		/// Internals
		/// ***************************************

		internal override Dictionary<FieldNames, System.Windows.Controls.Image> BuildMapOfFields2Images()
		{
			// Each key used by a SetFieldImage call in DoOnSelectionChanged appears here exactly
			// once, paired with its own image control.
			return (new Dictionary<FieldNames, Image>
			{
				[FieldNames.GameBroken] = img0,
				[FieldNames.GameCompleted] = img1,
				[FieldNames.GameEmulator] = img2,
				[FieldNames.GameEsrbRating] = img3,
				[FieldNames.GameFavorite] = img4,
				[FieldNames.GameGenre] = img5,
				[FieldNames.GamePlatform] = img6,
				[FieldNames.GamePlatformCategory] = img7,
				[FieldNames.GamePlayMode] = img8,
				[FieldNames.GamePortable] = img9,
				[FieldNames.GameStarRating] = img10,
			});
		}

		internal override void DoOnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			/* --- If no game is selected, show no icons --- */
			if (game == null)
			{
				// Clearing before the early return keeps icons from the previously selected game
				// from lingering when the selection becomes empty.
				ClearAllImages();
				return;
			}

			/* --- Determine relevant data --- */
			IPlatform gamePlatform = platform ?? LaunchboxData.Instance.GetPlatform(game);
			IPlatformCategory gamePlatformCategory = category ?? LaunchboxData.Instance.GetPlatformCategory(game);
			LaunchboxData.PlatformInfo gamePlatformInfo = LaunchboxData.Instance.GetPlatformInfo(gamePlatform);

			/* --- Prepare stateful icons that can be determined as simple booleans --- */
			SetFieldImage(FieldNames.GameBroken, @"Banners\Banner-Broken.png", game.Broken);
			SetFieldImage(FieldNames.GameCompleted, @"Banners\Banner-Completed.png", game.Completed);
			SetFieldImage(FieldNames.GameFavorite, @"Banners\Banner-Favorite.png", game.Favorite);
			SetFieldImage(FieldNames.GamePortable, @"Banners\Banner-Portable.png", game.Portable);
			// When EmulatorResolved is null the formatted path ends in "Banner-Emulator-.png", but
			// the flag passed with it is false in that case.
			SetFieldImage(FieldNames.GameEmulator, string.Format(@"Banners\Emulators\Banner-Emulator-{0}.png", gamePlatformInfo.EmulatorResolved), gamePlatformInfo.EmulatorResolved != null);

			/* --- Prepare stateful icons that require aliasing for values --- */
			string gameEsrbRating = game.Rating == null ? null : AssemblyConfig_Themer.Instance.ResolveGameEsrbRating(game.Rating);
			// A null Rating skips the resolver entirely, so gameEsrbRating stays null and the flag
			// is false.
			SetFieldImage(FieldNames.GameEsrbRating, string.Format(@"Banners\EsrbRatings\Banner-EsrbRating-{0}.png", gameEsrbRating), gameEsrbRating != null);
			// Only the first genre picks the banner, so for genres ["RPG", "Action"] only "RPG" is
			// resolved; a null or empty list gives null and a false flag.
			string gameGenre = game.Genres != null && game.Genres.Count > 0 ? game.Genres.ElementAt(0) : null;
			string gameGenreResolved = gameGenre == null ? null : AssemblyConfig_Themer.Instance.ResolveGameGenre(gameGenre);
			SetFieldImage(FieldNames.GameGenre, string.Format(@"Banners\Genres\Banner-Genre-{0}.png", gameGenreResolved), gameGenreResolved != null);
			// The platform banner comes from the Buttons folder, while every other icon here uses
			// Banners.
			string gamePlatformResolved = gamePlatform == null ? null : AssemblyConfig_Themer.Instance.ResolvePlatform(gamePlatform.Name);
			SetFieldImage(FieldNames.GamePlatform, string.Format(@"Buttons\Platforms\Button-Platform-{0}.png", gamePlatformResolved), gamePlatformResolved != null);
			string gamePlatformCategoryResolved = gamePlatformCategory == null ? null : AssemblyConfig_Themer.Instance.ResolvePlatformCategory(gamePlatformCategory.Name);
			SetFieldImage(FieldNames.GamePlatformCategory, string.Format(@"Banners\Categories\Banner-Category-{0}.png", gamePlatformCategoryResolved), gamePlatformCategoryResolved != null);
			// As with genres, only PlayModes[0] is used; a null or empty array gives a false flag.
			string gamePlayMode = game.PlayModes != null && game.PlayModes.Length > 0 ? game.PlayModes[0] : null;
			string gamePlayModeResolved = gamePlayMode == null ? null : AssemblyConfig_Themer.Instance.ResolveGamePlayMode(gamePlayMode);
			SetFieldImage(FieldNames.GamePlayMode, string.Format(@"Banners\PlayModes\Banner-PlayMode-{0}.png", gamePlayModeResolved), gamePlayModeResolved != null);

			/* --- Prepare custom star rating icons --- */
			if (game.StarRating > 0)
				switch (game.StarRating)
				{
					// This switch runs only when the user's own StarRating is above zero, so a
					// personal rating always wins over the community one; values 1 to 5 pick the
					// plain banners.
					case 1:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-1.png", true);
						break;
					case 2:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-2.png", true);
						break;
					case 3:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-3.png", true);
						break;
					case 4:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-4.png", true);
						break;
					case 5:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-5.png", true);
						break;
					default:
						// A positive user rating outside 1–5 hides the star icon rather than
						// falling through to the community rating.
						SetFieldImage(FieldNames.GameStarRating, null, false);
						break;
				}
			else if (game.CommunityStarRatingTotalVotes >= LaunchboxSettings.Instance.Games.CommunityStarRatingThreshold)
				switch ((int)Math.Round(game.CommunityStarRating))
				{
					// This path is reached only when StarRating is zero or less and the vote count
					// meets the configured threshold; Math.Round uses banker's rounding, so 3.6
					// gives C4, 2.5 gives C2 and 3.5 gives C4.
					case 1:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-C1.png", true);
						break;
					case 2:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-C2.png", true);
						break;
					case 3:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-C3.png", true);
						break;
					case 4:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-C4.png", true);
						break;
					case 5:
						SetFieldImage(FieldNames.GameStarRating, @"Banners\StarRatings\Banner-StarRating-C5.png", true);
						break;
					default:
						// A community average that rounds to 0 (for example 0.4) or to anything
						// above 5 hides the icon.
						SetFieldImage(FieldNames.GameStarRating, null, false);
						break;
				}
			else
				SetFieldImage(FieldNames.GameStarRating, null, false);
		}
	}

}
