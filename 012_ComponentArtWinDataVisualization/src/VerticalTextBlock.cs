/*
 * Shows text turned on its side by hosting an ordinary TextBlock inside a Canvas taken from the
 * control template and rotating it 90 or 270 degrees. The text-formatting dependency properties
 * each copy their new value into the inner TextBlock from a change callback, while TextDirection
 * re-runs the layout directly. Update sizes the canvas using the TextBlock's measured width and
 * height swapped, rotates the TextBlock about its top-left corner and shifts it back inside the
 * canvas. Update runs after the template is applied, whenever the inner TextBlock changes size,
 * and when the direction changes. Border styling is copied to the template Border only once the
 * template exists and Loaded has fired.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class VerticalTextBlock : Control
    {
        /// <summary>
        /// canvas and border come from the template and stay null until OnApplyTemplate; textBlock
        /// is built in the constructor and reused across template changes.
        /// </summary>
        Canvas canvas;
        TextBlock textBlock;
        Border border;

        /// <summary>
        /// Set once in the Loaded handler and never cleared; it gates SetBorderProperties.
        /// </summary>
        bool loaded = false;

        public VerticalTextBlock()
            : base()
        {
            this.DefaultStyleKey = typeof(VerticalTextBlock);

            // Must be created before any property below is set, because their change callbacks
            // write straight into textBlock and would dereference null otherwise.
            textBlock = new TextBlock();

            TextDirection = VerticalTextDirection.Downwards;

            // Seeds the control's own properties from a fresh TextBlock's defaults so both start
            // out equal; the font properties here are inherited Control properties with no
            // callbacks in this class.
            this.FontFamily = textBlock.FontFamily;
            this.FontSize = textBlock.FontSize;
            this.FontStretch = textBlock.FontStretch;
            this.FontStyle = textBlock.FontStyle;
            this.FontWeight = textBlock.FontWeight;
            this.Foreground = textBlock.Foreground;
            LineHeight = textBlock.LineHeight;
            LineStackingStrategy = textBlock.LineStackingStrategy;
            // Set to empty rather than copied; Update returns early on empty Text, so nothing is
            // sized or rotated until real text arrives.
            Text = "";
            TextAlignment = textBlock.TextAlignment;
            TextDecorations = textBlock.TextDecorations;
            TextWrapping = textBlock.TextWrapping;

            // The canvas size and offsets depend on the TextBlock's ActualWidth and ActualHeight,
            // which only settle after layout, so every size change repeats the layout.
            textBlock.SizeChanged += new SizeChangedEventHandler(textBlock_SizeChanged);
            Loaded += new RoutedEventHandler(VerticalTextBlock_Loaded);
        }

        void VerticalTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            loaded = true;
            SetBorderProperties();
        }

        /// <summary>
        /// Whichever of template application and Loaded happens last is the call that takes effect,
        /// since both conditions must hold; Update also calls it on each layout pass.
        /// </summary>
        void SetBorderProperties()
        {
            if (border != null && loaded)
            {
                border.BorderBrush = this.BorderBrush;
                border.BorderThickness = this.BorderThickness;
                border.Background = this.Background;
                border.Padding = this.Padding;
                border.VerticalAlignment = this.VerticalAlignment;
                border.HorizontalAlignment = this.HorizontalAlignment;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            canvas = this.GetTemplateChild("BlockCanvas") as Canvas;
            // Unlike the canvas, the Border is optional: SetBorderProperties skips it when it is
            // null.
            border = this.GetTemplateChild("BorderElement") as Border;

            // The template must provide a Canvas named BlockCanvas. The inner TextBlock is created
            // once and placed in it here, leaving any canvas from an earlier template first.
            Panel oldParent = VisualTreeHelper.GetParent(textBlock) as Panel;
            if (oldParent != null)
                oldParent.Children.Remove(textBlock);
            canvas.Children.Add(textBlock);

            Update();
        }

        void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Exposes the inner collection directly. Content added here bypasses Text, and Update does
        /// nothing while Text is empty, so such content is not rotated or placed until Text has a
        /// value.
        /// </summary>
        public InlineCollection Inlines
        {
            get
            {
                return textBlock.Inlines;
            }
        }

        #region LineHeight

        public static readonly DependencyProperty LineHeightProperty =
    DependencyProperty.Register("LineHeight",
        typeof(double),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnLineHeightChanged));

        public double LineHeight
        {
            get
            {
                return (double)GetValue(LineHeightProperty);
            }
            set
            {
                SetValue(LineHeightProperty, value);
            }
        }

        /// <summary>
        /// Each forwarding callback in this class follows this shape: copy the new value into the
        /// inner TextBlock, whose resulting size change reaches Update through SizeChanged.
        /// </summary>
        private static void OnLineHeightChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.LineHeight = vtb.LineHeight;
        }

        #endregion

        #region LineStackingStrategy

        public static readonly DependencyProperty LineStackingStrategyProperty =
    DependencyProperty.Register("LineStackingStrategy",
        typeof(LineStackingStrategy),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnLineStackingStrategyChanged));

        public LineStackingStrategy LineStackingStrategy
        {
            get
            {
                return (LineStackingStrategy)GetValue(LineStackingStrategyProperty);
            }
            set
            {
                SetValue(LineStackingStrategyProperty, value);
            }
        }

        private static void OnLineStackingStrategyChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.LineStackingStrategy = vtb.LineStackingStrategy;
        }

        #endregion

        #region Text

        public static readonly DependencyProperty TextProperty =
    DependencyProperty.Register("Text",
        typeof(string),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnTextChanged));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.Text = vtb.Text;
        }

        #endregion

        #region TextAlignment


        public static readonly DependencyProperty TextAlignmentProperty =
    DependencyProperty.Register("TextAlignment",
        typeof(TextAlignment),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnTextAlignmentChanged));

        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }

        private static void OnTextAlignmentChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.TextAlignment = vtb.TextAlignment;
        }

        #endregion

        #region TextDecorations

        public static readonly DependencyProperty TextDecorationsProperty =
    DependencyProperty.Register("TextDecorations",
        typeof(TextDecorationCollection),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnTextDecorationsChanged));

        public TextDecorationCollection TextDecorations
        {
            get
            {
                return (TextDecorationCollection)GetValue(TextDecorationsProperty);
            }
            set
            {
                SetValue(TextDecorationsProperty, value);
            }
        }

        private static void OnTextDecorationsChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.TextDecorations = vtb.TextDecorations;
        }

        #endregion

        #region TextWrapping


        public static readonly DependencyProperty TextWrappingProperty =
    DependencyProperty.Register("TextWrapping",
        typeof(TextWrapping),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnTextWrappingChanged));

        public TextWrapping TextWrapping
        {
            get
            {
                return (TextWrapping)GetValue(TextWrappingProperty);
            }
            set
            {
                SetValue(TextWrappingProperty, value);
            }
        }

        private static void OnTextWrappingChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.textBlock.TextWrapping = vtb.TextWrapping;
        }

        #endregion

        #region TextDirection

        public static readonly DependencyProperty TextDirectionProperty =
    DependencyProperty.Register("TextDirection",
        typeof(VerticalTextDirection),
        typeof(VerticalTextBlock),
        new PropertyMetadata(OnTextDirectionChanged));

        public VerticalTextDirection TextDirection
        {
            get
            {
                return (VerticalTextDirection)GetValue(TextDirectionProperty);
            }
            set
            {
                SetValue(TextDirectionProperty, value);
            }
        }

        /// <summary>
        /// Direction does not alter the TextBlock's size, so SizeChanged would not fire; Update is
        /// called directly instead.
        /// </summary>
        private static void OnTextDirectionChanged(
                DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalTextBlock vtb = (VerticalTextBlock)o;
            vtb.Update();
        }

        #endregion

        /// <summary>
        /// Does nothing without text or before the template supplies the canvas.
        /// </summary>
        private void Update()
        {
            if (string.IsNullOrEmpty(Text) || canvas == null)
                return;

            SetBorderProperties();

            // Zero padding keeps ActualWidth and ActualHeight equal to the text's own extent; the
            // control's Padding is applied through the Border instead.
            textBlock.Padding = new Thickness(0);

            // With wrapping and an explicit Height, the unrotated width becomes the vertical room
            // left after padding. Example: Height 200, Padding top 5 and bottom 5 gives width 190,
            // so lines wrap at 190, which turns into the vertical length after rotation.
            if (TextWrapping == TextWrapping.Wrap && !double.IsNaN(Height))
                textBlock.Width = this.Height - Padding.Top - Padding.Bottom;

            // a is the unrotated height and b the unrotated width. The canvas swaps them: text 120
            // wide and 16 tall gives a canvas 16 wide and 120 tall.
            double a;
            double b = textBlock.ActualWidth;

            a = textBlock.ActualHeight;

            canvas.Width = a;
            canvas.Height = b;

            canvas.VerticalAlignment = this.VerticalAlignment;
            canvas.HorizontalAlignment = this.HorizontalAlignment;

            // Origin (0,0) rotates about the TextBlock's top-left corner, which is what the
            // offsets below compensate for.
            RotateTransform transform = new RotateTransform();
            textBlock.RenderTransformOrigin = new Point(0, 0);
            textBlock.RenderTransform = transform;

            if (TextDirection == VerticalTextDirection.Downwards)
            {
                // A 90-degree clockwise turn about the top-left swings the text to x from -a to 0
                // and y from 0 to b; moving Left by a brings it into 0..a, reading top to bottom.
                transform.Angle = 90;
                textBlock.SetValue(Canvas.LeftProperty, a);
                textBlock.SetValue(Canvas.TopProperty, (double)0);
            }
            else
            {
                // A 270-degree turn places the text at x from 0 to a and y from -b to 0; moving
                // Top by b brings it into 0..b, reading bottom to top.
                transform.Angle = 270;
                textBlock.SetValue(Canvas.LeftProperty, (double)0);
                textBlock.SetValue(Canvas.TopProperty, b);
            }
        }
    }
}
