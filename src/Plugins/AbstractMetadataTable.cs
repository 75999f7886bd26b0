/*
 * Shows a two-column table of tag and value text rows for the Big Box selection inside a WPF grid.
 * A subclass supplies, per field, a pair of a tag StretchyTextBlock and a value MarqueeTextBlock,
 * writes the tag texts once in SetFieldTags, and fills values in DoOnSelectionChanged through
 * ClearAllFieldValues and SetFieldValue. FieldOrder or SetFieldOrder places the mapped pairs on
 * even grid rows in order and sizes the rows so unused ones shrink to nothing. ColumnBalance
 * splits width between the tag and value columns, while TagEffect, TagFontFamily and TagFontWeight
 * are copied onto a fixed array of tag controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Caldafen.Bigbox.Converters;
using Caldafen.Bigbox.Controls;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
    ///
    /// AbstractMetadataTable
    /// 

    public abstract partial class AbstractMetadataTable : UserControl, IBigBoxThemeElementPlugin
    {
        /// <summary>
        /// FieldOrder text must match these names exactly, since parsing is case-sensitive; a name
        /// the subclass does not map parses fine but takes no row.
        /// </summary>
        public enum FieldNames
        {
            None = 0,

            GameDeveloper,
            GameEsrbRating,
            GameGenres,
            GamePlatform,
            GamePlayModes,
            GameProgress,
            GameReleaseYear,
            GameStarRating,

            PlatformControllers,
            PlatformCpu,
            PlatformDeveloper,
            PlatformDisplay,
            PlatformGraphics,
            PlatformManufacturer,
            PlatformMedia,
            PlatformMemory,
            PlatformReleaseYear,
            PlatformSound,
            PlatformGamesCompleted,
            PlatformLastPlayedDate,
            PlatformLastPlayedGame,
            PlatformLastPlayedGada,
            PlatformMostPlayedGame,
            PlatformStarRatingsAvg,
        }


        /// Ctor, Init, mapped up after xaml inits components ///
        public AbstractMetadataTable()
        {
            InitializeComponent();
            // These sixteen controls are the only targets of the TagEffect, TagFontFamily and
            // TagFontWeight callbacks.
            _tagControls = new UserControl[]
            {
                stb0,  stb1,  stb2,  stb3,  stb4,  stb5,  stb6,  stb7,  stb8,  stb9, stb10, stb11, stb12, stb13, stb14, stb15,
            };
            // The map must exist before SetFieldTags, since SetFieldTag reads it and would fail on
            // a null map.
            _mapField2Tb = BuildMapOfFields2TextBlocks();
            SetFieldTags();
        }

        // hookup for xaml dependency properties

        public double ColumnBalance { get { return Math.Min(Math.Max(-1, (double)GetValue(ColumnBalanceProperty)), 1); }
                                      // The stored value is not clamped; the getter limits it to
                                      // -1 through 1, so a stored 3 reads as 1.
                                      set { SetValue(ColumnBalanceProperty, value); } }
        // hookup for xaml dependency properties:
        public string           FieldOrder { set { SetValue(FieldOrderProperty, value); } }
        public Effect           TagEffect { get { return (Effect)GetValue(TagEffectProperty); }
                                            set { SetValue(TagEffectProperty, value); } }
        public FontFamily       TagFontFamily { get { return (FontFamily)GetValue(TagFontFamilyProperty); }
                                                set { SetValue(TagFontFamilyProperty, value); } }
        public FontWeight       TagFontWeight { get { return (FontWeight)GetValue(TagFontWeightProperty); }
                                                set { SetValue(TagFontWeightProperty, value); } }
        /// <summary>
        /// Replaces the whole order; null leaves it empty and so empties the grid. A duplicate
        /// throws ArgumentException after the list has been cleared and partly refilled, and before
        /// rows are rearranged.
        /// </summary>
        public void SetFieldOrder(FieldNames[] fields)
        {
            _fieldsOrdered.Clear();
            if (fields != null)
            {
                foreach (FieldNames field in fields)
                {
                    if (_fieldsOrdered.Contains(field))
                    {
                        throw new ArgumentException("field listed more than once: " + field);
                    }
                    _fieldsOrdered.Add(field);
                }
            }
            ArrangeFieldRows();
        }



        // convert properties to dependency properties to support xaml bindings and also Themer.Lib plugin attribute declarations...

        public static readonly DependencyProperty ColumnBalanceProperty =
            DependencyProperty.Register("ColumnBalance", typeof(double), typeof(AbstractMetadataTable),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnColumnBalancePropertyChanged));
        private static void OnColumnBalancePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractMetadataTable amt = ((AbstractMetadataTable)dobj);
            // The two star widths always sum to 95: balance 0 gives 47.5 each, -1 gives 0 and 95,
            // and 0.5 gives 95 * 0.75 = 71.25 and 23.75. The default of 0.0 raises no change, so
            // the XAML widths stand until a value is set.
            double wTag = 95 * ((amt.ColumnBalance + 1) * .5);
            double wVal = 95 - wTag;
            amt.columnMetaTag.Width = new GridLength(wTag, GridUnitType.Star);
            amt.columnMetaVal.Width = new GridLength(wVal, GridUnitType.Star);
        }


        public static readonly DependencyProperty FieldOrderProperty =
            DependencyProperty.Register("FieldOrder", typeof(string), typeof(AbstractMetadataTable),
            new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.None, OnOrderPropertyChanged));
        /// <summary>
        /// "GameDeveloper, GameGenres" becomes those two fields in that order; an unknown or empty
        /// part, as from a trailing comma, is rethrown as one ArgumentException quoting the whole
        /// string, and null gives an empty order.
        /// </summary>
        private static void OnOrderPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            List<FieldNames> fields = new List<FieldNames>();
            if (eventArgs.NewValue != null)
            {
                foreach (string field in ((string)eventArgs.NewValue).Split(new char[] { ',' }))
                {
                    try { fields.Add((FieldNames)Enum.Parse(typeof(FieldNames), field.Trim())); }
                    catch (ArgumentException) { throw new ArgumentException("invalid FieldOrder: " + eventArgs.NewValue); }
                }
            }
            ((AbstractMetadataTable)dobj).SetFieldOrder(fields.ToArray());
        }

        public static readonly DependencyProperty TagEffectProperty =
            DependencyProperty.Register("TagEffect", typeof(Effect), typeof(AbstractMetadataTable),
            new FrameworkPropertyMetadata((Effect)null, FrameworkPropertyMetadataOptions.None, OnTagEffectPropertyChanged));
        private static void OnTagEffectPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The same Effect instance goes to every tag control, and null removes any effect.
            Effect effect = (Effect)eventArgs.NewValue;
            foreach (UserControl tagControl in ((AbstractMetadataTable)dobj)._tagControls)
            {
                tagControl.Effect = effect;
            }
        }

        public static readonly DependencyProperty TagFontFamilyProperty =
            DependencyProperty.Register("TagFontFamily", typeof(FontFamily), typeof(AbstractMetadataTable),
            new FrameworkPropertyMetadata((FontFamily)null, FrameworkPropertyMetadataOptions.None, OnTagFontFamilyPropertyChanged));
        private static void OnTagFontFamilyPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            FontFamily fontFamily = (FontFamily)eventArgs.NewValue;
            foreach (UserControl tagControl in ((AbstractMetadataTable)dobj)._tagControls)
            {
                tagControl.FontFamily = fontFamily;
            }
        }

        public static readonly DependencyProperty TagFontWeightProperty =
            DependencyProperty.Register("TagFontWeight", typeof(FontWeight), typeof(AbstractMetadataTable),
            new FrameworkPropertyMetadata(FontWeights.Normal, FrameworkPropertyMetadataOptions.None, OnTagFontWeightPropertyChanged));
        private static void OnTagFontWeightPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The default Normal raises no change, so tag weights keep their XAML values until
            // another weight is set.
            FontWeight weight = (FontWeight)eventArgs.NewValue;
            foreach (UserControl tagControl in ((AbstractMetadataTable)dobj)._tagControls)
            {
                tagControl.FontWeight = weight;
            }
        }




        /// <summary>
        /// Item1 is the tag and Item2 the value; both are added to the grid and ClearAllFieldValues
        /// writes to Item2 without a null check, so every tuple and both of its items need to be
        /// set.
        /// </summary>
        internal abstract Dictionary<FieldNames, Tuple<StretchyTextBlock, MarqueeTextBlock>> BuildMapOfFields2TextBlocks();
        internal abstract void DoOnSelectionChanged(FilterType filterType, String filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);
        /// <summary>
        /// Called once, from the constructor, after the map and tag array are built.
        /// </summary>
        internal abstract void SetFieldTags();



        /// Internals ///

        private readonly UserControl[] _tagControls;
        private readonly Dictionary<FieldNames, Tuple<StretchyTextBlock, MarqueeTextBlock>> _mapField2Tb;
        private readonly List<FieldNames> _fieldsOrdered = new List<FieldNames>();



        // Plugin impl...

        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            // Unlike the icon control, no layout step follows the subclass update; row placement
            // changes only with the field order.
            DoOnSelectionChanged(filterType, filterValue, platform, category, playlist, game);
        }
        public bool OnDown(bool held) { return false; }
        public bool OnEnter() { return false; }
        public bool OnEscape() { return false; }
        public bool OnLeft(bool held) { return false; }
        public bool OnPageDown() { return false; }
        public bool OnPageUp() { return false; }
        public bool OnRight(bool held) { return false; }
        public bool OnUp(bool held) { return false; }



        // helpers for subclasses...

        protected void ClearAllFieldValues()
        {
            foreach (FieldNames field in _mapField2Tb.Keys)
            {
                // Values become null rather than the backup string, so a field the subclass leaves
                // unset shows empty.
                _mapField2Tb[field].Item2.Text = null;
            }
        }

        // call from overridden DoOnSelectionChanged to set values:
        protected void SetFieldTag(FieldNames field, string text) { if(_mapField2Tb.ContainsKey(field)) { _mapField2Tb[field].Item1.Text = text; } }
        /// <summary>
        /// With the default flag, SetFieldValue(field, "") shows MetaStringMaker.META_NULL; passing
        /// false shows the empty string as given. Unmapped fields are ignored.
        /// </summary>
        protected void SetFieldValue(FieldNames field, string text, bool useBackupForEmptyString = true) { if (_mapField2Tb.ContainsKey(field)) { _mapField2Tb[field].Item2.Text = useBackupForEmptyString ? UseBackupForEmptyString(text) : text; } }



        // internal machinery...

        private void ArrangeFieldRows()
        {
            // Removes every grid child, not just field rows, and frees each element so it can be
            // re-added without a second-parent error.
            grid.Children.Clear();

            int gridRowIndex = 0;
            foreach (FieldNames field in _fieldsOrdered)
            {
                // Unmapped fields are skipped and do not advance the row index.
                if (_mapField2Tb.ContainsKey(field))
                {
                    Tuple<StretchyTextBlock, MarqueeTextBlock> tup = _mapField2Tb[field];
                    PlopFieldRow(tup.Item1, tup.Item2, gridRowIndex);
                    // Fields sit on rows 0, 2, 4 and so on; the odd rows between them are spacers.
                    gridRowIndex += 2;
                }
            }

            // first EMPTY fields use Pixel dims 0, thus last FILLED field extends down to bottom
            //    Pixel dims needed because Star dims can't be zero and inner workings need a zero not small nubbin dims
            // CYNICAL METADATA ROW WEIGHTS...

            // maxRow counts the rows of the placed fields only, so fields left out take no room.
            int maxRow = gridRowIndex;
            gridRowIndex = 0;
            // With 4 placed fields, tag rows get 80/4 = 20 stars and spacers get 20/4 - 1 = 4,
            // across rows 0 to 7. With none, the divisions give infinity as doubles, but maxRow
            // is 0, so every row is zeroed.
            double wField = 80.0 / (maxRow / 2), wSpacer = 20.0 / (maxRow / 2) - 1.0;


            // Every RowDefinition is walked, so a grid of 10 rows with 3 placed fields gives stars
            // to rows 0 to 5 (tags 80/3, about 26.67; spacers 20/3 - 1, about 5.67) and zero to
            // rows 6 to 9.
            foreach (RowDefinition rdf in grid.RowDefinitions)
            {
                if(gridRowIndex < maxRow)
                {
                    double w = (gridRowIndex % 2 == 0) ? wField : wSpacer;
                    rdf.Height = new GridLength(w, GridUnitType.Star);
                }
                else
                {
                    rdf.Height = new GridLength(0);
                }
                gridRowIndex++;
            }
        }
        private void PlopFieldRow(UIElement name, UIElement value, int index)
        {
            grid.Children.Add(name);
            grid.Children.Add(value);
            Grid.SetRow(name, index);
            Grid.SetRow(value, index);
            Grid.SetColumn(name, 0);
            Grid.SetColumn(value, 2);
        }
        private string UseBackupForEmptyString(string s)
        {
            // Only null and "" are replaced; a whitespace string such as " " is kept as is.
            return ((!String.IsNullOrEmpty(s)) ? s : MetaStringMaker.META_NULL);
        }
    }
}
