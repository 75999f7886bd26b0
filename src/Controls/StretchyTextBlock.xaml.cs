/*
 * Shows one string in an inner TextBlock on a Canvas, either at a fixed font size or at a searched
 * size that makes the measured text fit the canvas width, height or both. Changes to Text,
 * FontSize, HorizontalAlignment and Stretch, and every resize, all lead to UpdateControlLayout.
 * That method picks the font size first and then sets the horizontal position.
 */
using Caldafen.Bigbox.Utils.Fu;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caldafen.Bigbox.Controls
{
    public partial class StretchyTextBlock : UserControl
    {
        /// <summary>
        /// These are the bounds of the font-size search. A fitted size is always below the upper
        /// bound.
        /// </summary>
        private static readonly double FONT_SIZE_MIN = 0;
        private static readonly double FONT_SIZE_MAX = 300;

        /// <summary>
        /// None applies FontSize as given, Fill fits the text inside both canvas dimensions,
        /// Horizontal fits only the width and Vertical only the height.
        /// </summary>
        public enum StretchMode
        {
            None,
            Fill,
            Horizontal,
            Vertical
        }

        public StretchyTextBlock()
        {
            InitializeComponent();
            // Both the fitted size and the position depend on the canvas's actual size, so a
            // resize redoes them.
            SizeChanged += (o, e) => { UpdateControlLayout(); };
        }

        /// <summary>
        /// This property is declared on this class, apart from the inherited Control font size. It
        /// reaches the inner TextBlock only when Stretch is None.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
            nameof(FontSize),
            typeof(double),
            typeof(StretchyTextBlock),
            new FrameworkPropertyMetadata((double)12, FrameworkPropertyMetadataOptions.None, OnFontSizePropertyChanged)
        );

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        private static void OnFontSizePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            StretchyTextBlock tbc = (StretchyTextBlock)dobj;
            tbc.UpdateControlLayout();
        }

        /// <summary>
        /// This is the class's own alignment property, and it places the text inside the canvas.
        /// Stretch is not handled, so that value leaves the text where it was.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register(
            nameof(HorizontalAlignment),
            typeof(HorizontalAlignment),
            typeof(StretchyTextBlock),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.None, OnHorizontalAlignmentPropertyChanged)
        );

        public HorizontalAlignment HorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty);
            set => SetValue(HorizontalAlignmentProperty, value);
        }

        private static void OnHorizontalAlignmentPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            StretchyTextBlock tbc = (StretchyTextBlock)dobj;
            tbc.UpdateControlLayout();
        }

        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(
            nameof(Stretch),
            typeof(StretchMode),
            typeof(StretchyTextBlock),
            new FrameworkPropertyMetadata(StretchMode.None, FrameworkPropertyMetadataOptions.None, OnStretchPropertyChanged)
        );

        public StretchMode Stretch
        {
            get => (StretchMode)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        private static void OnStretchPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            StretchyTextBlock tbc = (StretchyTextBlock)dobj;
            tbc.UpdateControlLayout();
        }


        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(StretchyTextBlock),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnTextPropertyChanged)
        );

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            StretchyTextBlock tbc = (StretchyTextBlock)dobj;
            // The inner TextBlock must get the new text before layout runs, because the guards and
            // measurements read tb.Text.
            tbc.tb.Text = (string)eventArgs.NewValue;
            tbc.UpdateControlLayout();
        }

        internal TextBlock GetTextBlock()
        {
            return tb;
        }

        private void UpdateControlLayout()
        {
            // Callbacks can fire before the named parts exist or before the canvas has a measured
            // size, and those calls are dropped. Empty text also returns early and keeps the
            // previous size and position.
            if (!IsInitialized) return;
            if (!housingCanvas.IsMeasureValid) return;
            if (tb == null) return;
            if (tb.Text.Length <= 0) return;

            // Font size goes first because the alignment step measures the text at the size just
            // chosen.
            UpdateControlLayout_FONTSIZE();
            UpdateControlLayout_ALIGNMENT();
        }

        private void UpdateControlLayout_ALIGNMENT()
        {
            // diff is the canvas width left beside the text. With a 200-wide canvas and 120-wide
            // text it is 80, which gives Left 80 for Right and 40 for Center. It goes negative
            // when the text is wider than the canvas.
            double actualW = housingCanvas.ActualWidth;

            Size tbWH = tb.MeasureText();
            double diff = actualW - tbWH.Width;

            if (HorizontalAlignment == HorizontalAlignment.Left)
            {
                tb.SetValue(Canvas.LeftProperty, 0.0);
                tb.SetValue(Canvas.RightProperty, diff);
            }
            else if (HorizontalAlignment == HorizontalAlignment.Right)
            {
                tb.SetValue(Canvas.LeftProperty, diff);
                tb.SetValue(Canvas.RightProperty, 0.0);
            }
            else if (HorizontalAlignment == HorizontalAlignment.Center)
            {
                tb.SetValue(Canvas.LeftProperty, diff / 2.0);
                tb.SetValue(Canvas.RightProperty, diff / 2.0);
            }
        }

        private void UpdateControlLayout_FONTSIZE()
        {
            if (Stretch == StretchMode.None)
            {
                tb.FontSize = FontSize;
            }
            else
            {
                double actualW = housingCanvas.ActualWidth;
                double actualH = housingCanvas.ActualHeight;

                double min = FONT_SIZE_MIN;
                double max = FONT_SIZE_MAX;
                bool isDone = false;
                // Bisection on font size. The largest size found to fit is kept, so the result
                // sits within half a point of the fitting boundary.
                while (!isDone)
                {
                    // Take text that fits up to size 40. The midpoints 150, 75, 56.25, 46.875 and
                    // 42.19 shrink max, while 37.5 and 39.84 raise min. Then 41.02, 40.43 and
                    // 40.14 shrink max, the gap is about 0.29, and 39.84 is kept. Ten halvings of
                    // 300 always drop below 0.5.
                    tb.FontSize = (min + max) / 2.0;
                    Size tbSize = tb.MeasureText();
                    if (Stretch == StretchMode.Fill)
                    {
                        // A size is too big if either dimension overflows. An exact match on both
                        // ends the search at that size.
                        if (tbSize.Width > actualW || tbSize.Height > actualH)
                            max = tb.FontSize;
                        else if (tbSize.Width < actualW || tbSize.Height < actualH)
                            min = tb.FontSize;
                        else if (tbSize.Width == actualW && tbSize.Height == actualH)
                            isDone = true;
                    }
                    else if (Stretch == StretchMode.Horizontal)
                    {
                        if (tbSize.Width > actualW)
                            max = tb.FontSize;
                        else if (tbSize.Width < actualW)
                            min = tb.FontSize;
                        else if (tbSize.Width == actualW)
                            isDone = true;
                    }
                    else if (Stretch == StretchMode.Vertical)
                    {
                        if (tbSize.Height > actualH)
                            max = tb.FontSize;
                        else if (tbSize.Height < actualH)
                            min = tb.FontSize;
                        else if (tbSize.Height == actualH)
                            isDone = true;
                    }

                    // min holds the largest size measured to fit, or 0 if none did, whereas the
                    // last midpoint may overflow.
                    if (!isDone && max - min <= 0.5)
                    {
                        tb.FontSize = min;
                        isDone = true;
                    }
                }
            }
        }
    }
}
