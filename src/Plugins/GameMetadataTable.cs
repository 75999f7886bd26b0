/*
 * Fills a table of labeled text fields for the selected game. BuildMapOfFields2TextBlocks pairs
 * each field with an inherited StretchyTextBlock and MarqueeTextBlock, and SetFieldTags gives each
 * field a fixed label. DoOnSelectionChanged writes the values, or clears every field when no game
 * is selected. Three of the values are produced by calling value converters directly instead of
 * through XAML bindings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins.Data;
using Caldafen.Bigbox.Utils.Db;
using Caldafen.Bigbox.Converters;
using Caldafen.Bigbox.Controls;

namespace Caldafen.Bigbox.Plugins
{
	public class GameMetadataTable : AbstractMetadataTable
	{
		public GameMetadataTable() : base()
		{
			
		}
		
		
		
		
		/// ***************************************
		/// Internals
		/// ***************************************

		internal override Dictionary<FieldNames, Tuple<StretchyTextBlock,MarqueeTextBlock>> BuildMapOfFields2TextBlocks()
		{
			// The same eight field keys are used here, in DoOnSelectionChanged and in
			// SetFieldTags, and each key gets its own pair of text blocks.
			return (new Dictionary<FieldNames, Tuple<StretchyTextBlock, MarqueeTextBlock>> 
			{
				[FieldNames.GameDeveloper] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb0, mtb0),
				[FieldNames.GameEsrbRating] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb1, mtb1),
				[FieldNames.GameGenres] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb2, mtb2),
				[FieldNames.GamePlatform] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb3, mtb3),
				[FieldNames.GamePlayModes] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb4, mtb4),
				[FieldNames.GameProgress] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb5, mtb5),
				[FieldNames.GameReleaseYear] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb6, mtb6),
				[FieldNames.GameStarRating] = new Tuple<StretchyTextBlock, MarqueeTextBlock>(stb7, mtb7),
			});
		}

		internal override void DoOnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
		{
			/* --- If no game is selected, show nothing --- */
			if (game == null)
			{
				// Clearing before the early return keeps the previous game's values from staying
				// on screen.
				ClearAllFieldValues();
				return;
			}

			/* --- Show fields as needed --- */
			SetFieldValue(FieldNames.GameDeveloper, game.Developer, true);
			SetFieldValue(FieldNames.GameEsrbRating, game.Rating, true);
			SetFieldValue(FieldNames.GameGenres, game.GenresString, true);
			SetFieldValue(FieldNames.GamePlatform, game.Platform, true);
			SetFieldValue(FieldNames.GamePlayModes, game.PlayMode, true);
			// The multi-value converter receives PlayCount, LastPlayedDate and Completed in that
			// order, and target type, parameter and culture are all null; the result is turned
			// into text with ToString.
			SetFieldValue(FieldNames.GameProgress, new GameProgressConverter().Convert(new object[] { game.PlayCount, game.LastPlayedDate, game.Completed }, null, null, null).ToString(), true);
			// The single-value converter receives only ReleaseDate, and its result becomes the
			// "Year" field.
			SetFieldValue(FieldNames.GameReleaseYear, new GameReleaseYearConverter().Convert(game.ReleaseDate, null, null, null).ToString(), true);
			// Star rating and favorite status are combined into a single text value by the
			// converter.
			SetFieldValue(FieldNames.GameStarRating, new GameStarRatingFaveConverter().Convert(new object[] { game.StarRating, game.Favorite }, null, null, null).ToString(), true);
		}

		internal override void SetFieldTags()
		{
			// These labels are fixed English strings.
			SetFieldTag(FieldNames.GameDeveloper, "Developer");
			SetFieldTag(FieldNames.GameEsrbRating, "ESRB");
			SetFieldTag(FieldNames.GameGenres, "Genres");
			SetFieldTag(FieldNames.GamePlatform, "Platform");
			SetFieldTag(FieldNames.GamePlayModes, "Modes");
			SetFieldTag(FieldNames.GameProgress, "Progress");
			SetFieldTag(FieldNames.GameReleaseYear, "Year");
			SetFieldTag(FieldNames.GameStarRating, "Rating");
		}

	}

}
