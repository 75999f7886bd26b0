/*
 * Shows a row of metadata icons for the Big Box selection, using WPF images held in stackPanel. A
 * subclass builds the field-to-Image map during construction and, in DoOnSelectionChanged, shows
 * or hides icons through ClearAllImages and SetFieldImage; OnSelectionChanged then sets icon
 * margins from IconSpacing. FieldOrder, a comma-separated list of FieldNames, or SetFieldOrder
 * decides which mapped images sit in the panel and in what order, so an unlisted field never
 * appears. Navigation input is never claimed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Caldafen.Bigbox.Utils.Fu;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
    ///
    /// AbstractMetadataIcons
    /// 

    public abstract partial class AbstractMetadataIcons : UserControl, IBigBoxThemeElementPlugin
    {
        /// <summary>
        /// FieldOrder text must match these names exactly, since parsing is case-sensitive; a name
        /// the subclass does not map parses fine but never places an image.
        /// </summary>
        public enum FieldNames
        {
            None = 0,

            GameBroken,
            GameCompleted,
            GameEmulator,
            GameEsrbRating,
            GameFavorite,
            GameGenre,
            GamePlatform,
            GamePlatformCategory,
            GamePlayMode,
            GamePortable,
            GameStarRating,
            PlatformCategory,
            PlatformEmulator,
            PlatformControllers,
        }


        /// Ctor, Init, mapped up after xaml inits components ///
        public AbstractMetadataIcons()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the subclass can put XAML-named Image elements in
            // the map; the override runs before the subclass constructor body, so it must not rely
            // on state that body sets.
            _mapField2Img = BuildMapOfFields2Images();
        }

        // hookup for xaml dependency properties or via code behind...

        public string FieldOrder { set { SetValue(FieldOrderProperty, value); } }
        /// <summary>
        /// Replaces the whole order; null leaves it empty and so empties the panel. A duplicate
        /// throws ArgumentException after the list has been cleared and partly refilled, and before
        /// the panel is rearranged.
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
            ArrangeFieldImages();
        }


        /// <summary>
        /// Spacing is given for a 1920-wide screen and scaled in ApplyIconSpacing; a change here
        /// only re-places the images, and margins follow on the next OnSelectionChanged.
        /// </summary>
        public int IconSpacing { get { return (int)GetValue(IconSpacingProperty); } set { SetValue(IconSpacingProperty, value); } }




        // convert properties to dependency properties to support xaml bindings and also Themer.Lib plugin attribute declarations...

        public static readonly DependencyProperty FieldOrderProperty =
            DependencyProperty.Register("FieldOrder", typeof(string), typeof(AbstractMetadataIcons),
            new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.None, OnFieldOrderPropertyChanged));
        /// <summary>
        /// For "GameGenre, GameFavorite" the parts are trimmed and parsed into that order; an
        /// unknown name or an empty part, as from a trailing comma, is rethrown as one
        /// ArgumentException quoting the whole string.
        /// </summary>
        private static void OnFieldOrderPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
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
            ((AbstractMetadataIcons)dobj).SetFieldOrder(fields.ToArray());
        }


        public static readonly DependencyProperty IconSpacingProperty =
            DependencyProperty.Register("IconSpacing", typeof(int), typeof(AbstractMetadataIcons),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnIconSpacingPropertyChanged));
        private static void OnIconSpacingPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ((AbstractMetadataIcons)dobj).ArrangeFieldImages();
        }



        /// <summary>
        /// Called once from the constructor; a null Image value is allowed and is skipped by every
        /// helper here.
        /// </summary>
        internal abstract Dictionary<FieldNames, Image> BuildMapOfFields2Images();
        internal abstract void DoOnSelectionChanged(FilterType filterType, String filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);



        /// Internals ///

        private readonly Dictionary<FieldNames, Image> _mapField2Img;
        private readonly List<FieldNames> _fieldsOrdered = new List<FieldNames>();



        // Plugin impl...

        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            DoOnSelectionChanged(filterType, filterValue, platform, category, playlist, game);
            // Must follow the subclass update, because spacing is only given to icons whose
            // Visibility is Visible at that point.
            ApplyIconSpacing();
        }
        /// <summary>
        /// Every navigation callback returns false, reporting the input as not handled.
        /// </summary>
        public bool OnDown(bool held) { return false; }
        public bool OnEnter() { return false; }
        public bool OnEscape() { return false; }
        public bool OnLeft(bool held) { return false; }
        public bool OnPageDown() { return false; }
        public bool OnPageUp() { return false; }
        public bool OnRight(bool held) { return false; }
        public bool OnUp(bool held) { return false; }



        // helpers for subclasses...

        protected void ClearAllImages()
        {
            // Covers every mapped image, including ones the field order leaves out of the panel.
            foreach (FieldNames field in _mapField2Img.Keys)
            {
                Image img = _mapField2Img[field];
                if (img != null)
                {
                    img.Source = null;
                    img.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Unmapped fields and null images are ignored; passing a flag as yesSetIt lets a subclass
        /// show or hide a yes/no icon, such as a favorite, in one call.
        /// </summary>
        protected void SetFieldImage(FieldNames field, string namedResource, bool yesSetIt = true)
        {
            if (_mapField2Img.ContainsKey(field))
            {
                Image img = _mapField2Img[field];
                if (img != null)
                {
                    if (yesSetIt)
                    {
                        SwissArmyTools.SetImageSourceAsyncForNamedResource(img, namedResource);
                        img.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        img.Source = null;
                        img.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }



        // internal machinery...

        private void ApplyIconSpacing()
        {
            // For IconSpacing 12 on a 1280-wide primary screen the margin is 12 * 1280 / 1920 = 8.
            double margin = IconSpacing * SystemParameters.PrimaryScreenWidth / 1920;
            Image first = null, last = null;
            foreach (UIElement child in stackPanel.Children)
            {
                if (child.Visibility == Visibility.Visible)
                {
                    // The cast holds because ArrangeFieldImages only adds Image elements.
                    Image img = (Image)child;
                    if (first == null) { first = img; }
                    last = img;
                    img.Margin = new Thickness(0, 0, margin, 0);
                }
            }
            // Unless the row is left-aligned the first icon also gets a left margin, and when
            // right-aligned the last icon loses its right margin, so three visible icons
            // right-aligned end up with left|right margins of m|m, 0|m and 0|0.
            if (first != null && HorizontalAlignment != System.Windows.HorizontalAlignment.Left) { first.Margin = new Thickness(margin, 0, first.Margin.Right, 0); }
            if (last != null && HorizontalAlignment == System.Windows.HorizontalAlignment.Right) { last.Margin = new Thickness(last.Margin.Left, 0, 0, 0); }
        }
        private void ArrangeFieldImages()
        {
            // Clearing first matters because a WPF element can have only one parent, so re-adding
            // a child still in the panel would throw.
            this.stackPanel.Children.Clear();
            foreach (FieldNames field in _fieldsOrdered)
            {
                if (_mapField2Img.ContainsKey(field) && _mapField2Img[field] != null)
                {
                    stackPanel.Children.Add(_mapField2Img[field]);
                }
            }
        }
    }
}
