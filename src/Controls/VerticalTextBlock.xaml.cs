/*
 * Shows text one character per row by giving the string to an ItemsControl as its items source.
 * Effect and HorizontalAlignment are passed on to that ItemsControl, and Transition is raised just
 * before the shown text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Caldafen.Bigbox.Controls
{
    public partial class VerticalTextBlock : UserControl, IContainerTransitionable
    {
        /// <summary>
        /// This property hides the inherited Effect, so the effect lands on the character list
        /// rather than on the whole control.
        /// </summary>
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register(
            nameof(Effect),
            typeof(Effect),
            typeof(VerticalTextBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnEffectPropertyChanged)
        );

        public Effect Effect
        {
            get => (Effect)GetValue(EffectProperty);
            set => SetValue(EffectProperty, value);
        }

        private static void OnEffectPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VerticalTextBlock vTB = (VerticalTextBlock)dobj;
            vTB.itemsControl.Effect = (Effect)eventArgs.NewValue;
        }

        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register(
            nameof(HorizontalAlignment),
            typeof(HorizontalAlignment),
            typeof(VerticalTextBlock),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange, OnHorizontalAlignmentPropertyChanged)
        );

        public HorizontalAlignment HorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty);
            set => SetValue(HorizontalAlignmentProperty, value);
        }

        private static void OnHorizontalAlignmentPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VerticalTextBlock vTB = (VerticalTextBlock)dobj;
            // Alignment is applied by rebuilding the items panel as an aligned StackPanel.
            // IsItemsHost makes the generated characters go into it. Setting the default Left on a
            // fresh control raises no callback.
            FrameworkElementFactory fwFac = new FrameworkElementFactory(typeof(StackPanel));
            fwFac.SetValue(Panel.IsItemsHostProperty, true);
            fwFac.SetValue(StackPanel.HorizontalAlignmentProperty, (HorizontalAlignment)eventArgs.NewValue);
            vTB.itemsControl.ItemsPanel = new ItemsPanelTemplate(fwFac);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(VerticalTextBlock),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnTextPropertyChanged)
        );

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            VerticalTextBlock vTB = (VerticalTextBlock)dobj;
            if (((string)eventArgs.NewValue) != ((string)eventArgs.OldValue))
            {
                // Handlers run while the old characters are still shown, because ItemsSource is
                // replaced only afterwards.
                vTB.OnTransition(vTB);
                // A string enumerates as its chars, so "ABC" gives three items stacked top to
                // bottom.
                vTB.itemsControl.ItemsSource = (string)eventArgs.NewValue;
            }
        }

        public VerticalTextBlock()
        {
            InitializeComponent();
        }

        public event EventHandler Transition;
        /// <summary>
        /// The given source becomes the sender. Nothing is raised when no handler is attached.
        /// </summary>
        public void OnTransition(object source)
        {
            Transition?.Invoke(source, EventArgs.Empty);
        }
    }
}
