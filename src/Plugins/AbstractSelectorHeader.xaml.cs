/*
 * A header control for a theme element plugin that shows a title in tbHeader1 and a padded
 * subtitle in tbHeader2 for the current selection. Subclasses supply the text and the level rules
 * through the four abstract methods. The base class stores each selection and rebuilds the text
 * only when it has been invalidated or a subclass asks for a forced rebuild. Most dependency
 * property changes just clear _textInitialized, so the next OnSelectionChanged rebuilds the text.
 * Enter and Escape move between levels 0 and 1 and replay the last selection, while up, down and
 * page keys at level 0 mark a selection change as pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Unbroken.LaunchBox.Plugins;
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
    /// <summary>
    /// Interaction logic for AbstractSelectorHeader.xaml
    /// </summary>
    public abstract partial class AbstractSelectorHeader : UserControl, IBigBoxThemeElementPlugin, Caldafen.Bigbox.Controls.IContainerTransitionable
    {
        /// <summary>
        /// The change callback is empty. Multilevel is read only in OnSelectionChanged, where it
        /// gates the level setup and forced rebuilds, so a change takes effect on the next
        /// selection.
        /// </summary>
        public static readonly DependencyProperty MultilevelProperty = DependencyProperty.Register("Multilevel", typeof(bool), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnMultilevelPropertyChanged));
        public bool Multilevel
        {
            get
            {
                return (bool)GetValue(MultilevelProperty);
            }

            set
            {
                SetValue(MultilevelProperty, value);
            }
        }
        private static void OnMultilevelPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
        }


        public static readonly DependencyProperty PaddingCharProperty = DependencyProperty.Register("PaddingChar", typeof(char), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(' ', FrameworkPropertyMetadataOptions.None, OnPaddingCharPropertyChanged));
        public char PaddingChar
        {
            get
            {
                return (char)GetValue(PaddingCharProperty);
            }

            set
            {
                SetValue(PaddingCharProperty, value);
            }
        }
        /// <summary>
        /// Clearing _textInitialized makes the next OnSelectionChanged rebuild the subtitle with
        /// the new padding character.
        /// </summary>
        private static void OnPaddingCharPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractSelectorHeader selectorHeader = (AbstractSelectorHeader)dobj;

            selectorHeader._textInitialized = false;
        }


        public static readonly DependencyProperty PaddingLengthProperty = DependencyProperty.Register("PaddingLength", typeof(uint), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(default(uint), FrameworkPropertyMetadataOptions.None, OnPaddingLengthPropertyChanged));
        public uint PaddingLength
        {
            get
            {
                return (uint)GetValue(PaddingLengthProperty);
            }

            set
            {
                SetValue(PaddingLengthProperty, value);
            }
        }
        /// <summary>
        /// Like PaddingChar, this only invalidates the text. The new width is applied by
        /// FormatSubheaderText on the next rebuild.
        /// </summary>
        private static void OnPaddingLengthPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractSelectorHeader selectorHeader = (AbstractSelectorHeader)dobj;

            selectorHeader._textInitialized = false;
        }


        public static readonly DependencyProperty TextForcedProperty = DependencyProperty.Register("TextForced", typeof(string), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.None, OnTextForcedPropertyChanged));
        public string TextForced
        {
            get
            {
                return (string)GetValue(TextForcedProperty);
            }

            set
            {
                SetValue(TextForcedProperty, value);
            }
        }
        /// <summary>
        /// Unlike the other callbacks, this one writes both text blocks at once and does not raise
        /// Transition. Clearing the value only invalidates the text, so conjured text returns on
        /// the next selection.
        /// </summary>
        private static void OnTextForcedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractSelectorHeader selectorHeader = (AbstractSelectorHeader)dobj;
            string textForcedNew = (string)eventArgs.NewValue;


            if (textForcedNew == null || textForcedNew.Length == 0)
            {
                selectorHeader._textInitialized = false;

                return;
            }

            // With RemoveEmptyEntries, "A:@:B" gives title "A" and subtitle "B", but ":@:B" makes
            // "B" the title and leaves the subtitle null, which becomes pure padding. Any pieces
            // after the second are ignored.
            string[] textForcedNewMany = textForcedNew.Split(new string[] { ":@:" }, StringSplitOptions.RemoveEmptyEntries);

            string textForcedNewHeader1 = textForcedNewMany.Length > 0 ? textForcedNewMany[0] : string.Empty;
            string textForcedNewHeader2 = textForcedNewMany.Length > 1 ? textForcedNewMany[1] : null;


            selectorHeader.tbHeader1.Text = selectorHeader.UppercaseForced ? textForcedNewHeader1.ToUpper() : textForcedNewHeader1;
            selectorHeader.tbHeader2.Text = selectorHeader.FormatSubheaderText(textForcedNewHeader2);

            selectorHeader._textInitialized = true;
        }


        public static readonly DependencyProperty UppercaseForcedProperty = DependencyProperty.Register("UppercaseForced", typeof(bool), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnUppercaseForcedPropertyChanged));
        public bool UppercaseForced
        {
            get
            {
                return (bool)GetValue(UppercaseForcedProperty);
            }

            set
            {
                SetValue(UppercaseForcedProperty, value);
            }
        }
        private static void OnUppercaseForcedPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractSelectorHeader selectorHeader = (AbstractSelectorHeader)dobj;

            selectorHeader._textInitialized = false;
        }


        public static readonly DependencyProperty ViewTitleProperty = DependencyProperty.Register("ViewTitle", typeof(string), typeof(AbstractSelectorHeader), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.None, OnViewTitlePropertyChanged));
        public string ViewTitle
        {
            get
            {
                return (string)GetValue(ViewTitleProperty);
            }

            set
            {
                SetValue(ViewTitleProperty, value);
            }
        }
        /// <summary>
        /// ViewTitle is only stored here and invalidates the text. Anything that reads it is
        /// outside this class.
        /// </summary>
        private static void OnViewTitlePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            AbstractSelectorHeader selectorHeader = (AbstractSelectorHeader)dobj;

            selectorHeader._textInitialized = false;
        }


        /// <summary>
        /// Set once, at the first Multilevel rebuild. While it is false, Enter and Escape change
        /// nothing and no forced rebuild happens.
        /// </summary>
        private bool _shouldForceReinitializeTextBeAllowed;
        /// <summary>
        /// Set by up, down and page keys at level 0, and cleared at the end of every
        /// OnSelectionChanged. While it is set, Enter and Escape skip their replay of the
        /// selection.
        /// </summary>
        private bool _isOnSelectionChangedPending;
        private bool _textInitialized;
        /// <summary>
        /// Holds the level DetermineLevel returned at the first Multilevel rebuild. _levelCurrent
        /// starts from this value and then moves between 0 and 1.
        /// </summary>
        private uint _levelEntrypt;
        private uint _levelCurrent;

        /// <summary>
        /// This is the last selection passed to OnSelectionChanged. OnEnter and OnEscape replay it
        /// after changing level.
        /// </summary>
        private FilterType _filterType;
        private string _filterValue;
        private IPlatformCategory _category;
        private IPlatform _platform;
        private IPlaylist _playlist;
        private IGame _game;

        private bool _firstTimeCalledConjuredTextToUse = true;

        public AbstractSelectorHeader()
        {
            // InitializeComponent loads the XAML, creating tbHeader1 and tbHeader2. It must run
            // before any code touches them.
            this.InitializeComponent();
            this._textInitialized = false;
        }

        /// <summary>
        /// The selection is always stored, even when no rebuild follows, so later level changes
        /// replay the latest state.
        /// </summary>
        public void OnSelectionChanged(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game)
        {
            this._filterType = filterType;
            this._filterValue = filterValue;
            this._category = category;
            this._platform = platform;
            this._playlist = playlist;
            this._game = game;


            // _shouldForceReinitializeTextBeAllowed starts false, so the first call can rebuild
            // only through !_textInitialized. ShouldForceReinitializeText is reached only when
            // Multilevel is set and forced rebuilds are allowed.
            if (!this._textInitialized || (this.Multilevel && this._shouldForceReinitializeTextBeAllowed && this.ShouldForceReinitializeText(filterType, filterValue, platform, category, playlist, game)))
            {
                // This block runs once per instance, at the first rebuild with Multilevel on. If
                // Multilevel is turned on later, the block runs at that later rebuild instead.
                if (this._firstTimeCalledConjuredTextToUse && this.Multilevel)
                {
                    this._firstTimeCalledConjuredTextToUse = false;
                    this._shouldForceReinitializeTextBeAllowed = ShouldForceReinitializeTextBeAllowed();
                    this._levelEntrypt = DetermineLevel(filterType, filterValue, platform, category, playlist, game);
                    this._levelCurrent = this._levelEntrypt;
                }


                string textToUse1 = TextForced;
                string textToUse2 = null;

                // Forced text wins over conjured text. It splits into title and subtitle as in
                // OnTextForcedPropertyChanged, and only the title follows UppercaseForced.
                if (TextForced == null || TextForced.Length == 0)
                {
                    Tuple<string, string> conjuredText = ConjureTextToUse(filterType, filterValue, platform, category, playlist, game);

                    if (this.UppercaseForced)
                    {
                        textToUse1 = conjuredText.Item1 == null ? null : conjuredText.Item1.ToUpper();
                        textToUse2 = conjuredText.Item2 == null ? null : conjuredText.Item2.ToUpper();
                    }
                    else
                    {
                        textToUse1 = conjuredText.Item1;
                        textToUse2 = conjuredText.Item2;
                    }
                }
                else
                {
                    string[] textForcedMany = TextForced.Split(new string[] { ":@:" }, StringSplitOptions.RemoveEmptyEntries);
                    textToUse1 = textForcedMany.Length > 0 ? textForcedMany[0] : string.Empty;
                    textToUse2 = textForcedMany.Length > 1 ? textForcedMany[1] : null;
                    if (this.UppercaseForced)
                        textToUse1 = textToUse1.ToUpper();
                }

                // Both paths end here, so a null subtitle becomes a full row of padding
                // characters.
                textToUse2 = FormatSubheaderText(textToUse2);

                // Transition is raised before the new text is assigned, so handlers run while the
                // old text is still shown. It is raised only when a line actually differs.
                if (textToUse1 != this.tbHeader1.Text || textToUse2 != this.tbHeader2.Text)
                {
                    OnTransition(this);
                }

                this.tbHeader1.Text = textToUse1;
                this.tbHeader2.Text = textToUse2;

                this._textInitialized = true;
            }

            // The pending flag is cleared even when no rebuild happened. Any later Enter or Escape
            // can then replay the stored selection.
            this._isOnSelectionChangedPending = false;
        }

        internal abstract Tuple<string, string> ConjureTextToUse(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);

        internal abstract uint DetermineLevel(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);

        internal abstract bool ShouldForceReinitializeText(FilterType filterType, string filterValue, IPlatform platform, IPlatformCategory category, IPlaylist playlist, IGame game);

        internal abstract bool ShouldForceReinitializeTextBeAllowed();

        /// <summary>
        /// The level changes from 0 to 1 only when forced rebuilds are allowed. The replayed
        /// OnSelectionChanged updates the text only if it is invalidated or
        /// ShouldForceReinitializeText says so. Subclasses can base that decision on LevelCurrent.
        /// It returns false in every case.
        /// </summary>
        public bool OnEnter()
        {
            if (this._shouldForceReinitializeTextBeAllowed && this._levelCurrent == 0)
            {
                this._levelCurrent = 1;


                // A pending navigation means a new OnSelectionChanged call is expected. In that
                // case the replay is skipped and the refresh is left to that call.
                if (!this._isOnSelectionChangedPending)
                {
                    OnSelectionChanged(this._filterType, this._filterValue, this._platform, this._category, this._playlist, this._game);
                }
            }

            return false;
        }

        /// <summary>
        /// This mirrors OnEnter, moving from level 1 back to 0 under the same allowed and pending
        /// checks.
        /// </summary>
        public bool OnEscape()
        {
            if (this._shouldForceReinitializeTextBeAllowed && this._levelCurrent == 1)
            {
                this._levelCurrent = 0;


                if (!this._isOnSelectionChangedPending)
                {
                    OnSelectionChanged(this._filterType, this._filterValue, this._platform, this._category, this._playlist, this._game);
                }
            }

            return false;
        }

        /// <summary>
        /// Movement only counts at level 0. At any other level the pending flag is left as it is.
        /// </summary>
        public bool OnDown(bool held)
        {
            if (this._levelCurrent == 0)
            {
                this._isOnSelectionChangedPending = true;
            }

            return false;
        }

        public bool OnUp(bool held)
        {
            if (this._levelCurrent == 0)
            {
                this._isOnSelectionChangedPending = true;
            }

            return false;
        }

        public bool OnPageDown()
        {
            if (this._levelCurrent == 0)
            {
                this._isOnSelectionChangedPending = true;
            }

            return false;
        }

        public bool OnPageUp()
        {
            if (this._levelCurrent == 0)
            {
                this._isOnSelectionChangedPending = true;
            }

            return false;
        }

        /// <summary>
        /// Left and right do not affect the level or the pending state.
        /// </summary>
        public bool OnLeft(bool held)
        {
            return false;
        }

        public bool OnRight(bool held)
        {
            return false;
        }

        public event EventHandler Transition;

        /// <summary>
        /// Invoked synchronously with the given source. OnSelectionChanged passes the control
        /// itself.
        /// </summary>
        public void OnTransition(object source)
        {
            this.Transition?.Invoke(source, EventArgs.Empty);
        }

        /// <summary>
        /// OnEnter and OnEscape set only 0 or 1, but the starting value comes from DetermineLevel
        /// and can be any uint. At other values neither key changes it.
        /// </summary>
        protected uint LevelCurrent
        {
            get
            {
                return this._levelCurrent;
            }
        }

        /// <summary>
        /// A null subtitle yields PaddingLength padding characters, which is an empty string at the
        /// default length of 0.
        /// </summary>
        private string FormatSubheaderText(string textToUse)
        {
            if (textToUse == null)
            {
                return string.Empty.PadRight((int)this.PaddingLength, this.PaddingChar);
            }


            // The 2 accounts for the spaces added around the text. For example, PaddingLength 20
            // and "ABCD" give needed 14, half 7, odd 0, left 13 and right 20. The result is " ABCD
            // " with 7 padding characters on each side, 20 characters in all.
            int textPaddingLengthNeeded = ((int)this.PaddingLength) - textToUse.Length - 2;
            int textPaddingLengthNeededHalf = textPaddingLengthNeeded / 2;
            int textPaddingLengthNeededOdd = textPaddingLengthNeeded % 2;

            // Each side always gets exactly half padding characters. An odd remainder is dropped,
            // so "ABC" at length 20 gives 7 and 7 around " ABC ", which is 19 characters.
            int textPaddingLengthLeft = (int)this.PaddingLength - textPaddingLengthNeededHalf - textPaddingLengthNeededOdd;
            int textPaddingLengthRight = textPaddingLengthLeft + textPaddingLengthNeededHalf;


            // If half is 3 or less, including negative values when the text is longer than
            // PaddingLength, the text is returned unchanged, without the surrounding spaces.
            if (textPaddingLengthNeededHalf > 3)
            {
                textToUse = " " + textToUse + " ";
                textToUse = textToUse.PadLeft(textPaddingLengthLeft, this.PaddingChar).PadRight(textPaddingLengthRight, this.PaddingChar);
            }


            return textToUse;
        }
    }
}
