using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Base of the gauges. The template supplies a root canvas holding, from back to front, the
    /// frame, the background, the element layer, the inner content and the cover; each is
    /// optional. Inner content elements are placed by the attached properties Left, Top,
    /// HorizontalOffset, VerticalOffset and InnerContentMappingMode. The gauge draws on every
    /// arrange, after recording the arranged size as ControlWidth and ControlHeight.
    /// </summary>
    [TemplatePart(Name = "RootCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "FrameCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "BackgroundCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "ElementsCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "InnerContentCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "CoverCanvas", Type = typeof(Canvas))]
    public abstract class Gauge : Control, IThemeable, IControl
    {
        #region Dependency properties
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Gauge), new PropertyMetadata(0.0, new PropertyChangedCallback(OnValuePropertyChanged)));

        public static DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Gauge), new PropertyMetadata(0.0));
        public static DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Gauge), new PropertyMetadata(0.0));
        public static DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(Gauge), new PropertyMetadata(0.0));
        public static DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(Gauge), new PropertyMetadata(0.0));
        public static DependencyProperty InnerContentMappingModeProperty = DependencyProperty.RegisterAttached("InnerContentMappingMode", typeof(ContentMappingMode), typeof(Gauge), new PropertyMetadata(ContentMappingMode.Absolute));
        public static DependencyProperty SizingMethodProperty = DependencyProperty.RegisterAttached("SizingMethod", typeof(SizingMode), typeof(Gauge), new PropertyMetadata(SizingMode.Scaled));
        #endregion

        #region Template parts
        protected Canvas canvasRoot;
        protected Canvas canvasFrame;
        protected Canvas canvasBackground;
        protected Canvas canvasElements;
        protected Canvas canvasInnerContent;
        protected Canvas canvasCover;
        #endregion

        private ContentCollection innerContent;

        /// <summary>
        /// Each gauge type has its own default style. A size change asks for another arrange,
        /// since drawing reads the laid-out size of the gauge.
        /// </summary>
        public Gauge()
        {
            this.DefaultStyleKey = this.GetType();
            this.innerContent = new ContentCollection();
            this.innerContent.CollectionChanged += innerContent_CollectionChanged;
            this.SizeChanged += delegate { this.InvalidateArrange(); };
        }

        #region Properties
        public virtual double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public abstract Theme Theme { get; set; }

        public GaugeContext Context
        {
            get { return new GaugeContext(this); }
        }

        /// <summary>
        /// Elements shown inside the gauge, above its scales' strips, tick marks and annotations.
        /// </summary>
        public ContentCollection InnerContent
        {
            get { return this.innerContent; }
        }

        /// <summary>The size the gauge was last arranged to.</summary>
        public double ControlWidth { get; private set; }
        public double ControlHeight { get; private set; }

        /// <summary>The size of the gauge face within the control; set by the subclass.</summary>
        public double GaugeWidth { get; protected set; }
        public double GaugeHeight { get; protected set; }
        #endregion

        #region Attached properties
        public static double GetLeft(DependencyObject element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(DependencyObject element, double value) { element.SetValue(LeftProperty, value); }
        public static double GetTop(DependencyObject element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(DependencyObject element, double value) { element.SetValue(TopProperty, value); }
        public static double GetHorizontalOffset(DependencyObject element) { return (double)element.GetValue(HorizontalOffsetProperty); }
        public static void SetHorizontalOffset(DependencyObject element, double value) { element.SetValue(HorizontalOffsetProperty, value); }
        public static double GetVerticalOffset(DependencyObject element) { return (double)element.GetValue(VerticalOffsetProperty); }
        public static void SetVerticalOffset(DependencyObject element, double value) { element.SetValue(VerticalOffsetProperty, value); }
        public static ContentMappingMode GetInnerContentMappingMode(DependencyObject element) { return (ContentMappingMode)element.GetValue(InnerContentMappingModeProperty); }
        public static void SetInnerContentMappingMode(DependencyObject element, ContentMappingMode value) { element.SetValue(InnerContentMappingModeProperty, value); }
        public static SizingMode GetSizingMethod(DependencyObject element) { return (SizingMode)element.GetValue(SizingMethodProperty); }
        public static void SetSizingMethod(DependencyObject element, SizingMode value) { element.SetValue(SizingMethodProperty, value); }
        #endregion

        #region Events
        public event ValueChangedHandler ValueChanged;

        internal void OnValueChanged(Pointer pointer)
        {
            if (ValueChanged != null)
                ValueChanged(this, new PointerEventArgs(pointer));
        }
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            canvasRoot = GetTemplateChild("RootCanvas") as Canvas;
            canvasFrame = GetTemplateChild("FrameCanvas") as Canvas;
            canvasBackground = GetTemplateChild("BackgroundCanvas") as Canvas;
            canvasElements = GetTemplateChild("ElementsCanvas") as Canvas;
            canvasInnerContent = GetTemplateChild("InnerContentCanvas") as Canvas;
            canvasCover = GetTemplateChild("CoverCanvas") as Canvas;

            if (canvasInnerContent != null)
            {
                foreach (FrameworkElement element in InnerContent)
                    canvasInnerContent.Children.Add(element);
            }

            Licensing.VerifyLicense(this);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);

            ControlWidth = finalSize.Width;
            ControlHeight = finalSize.Height;
            Draw();

            return finalSize;
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// Places the inner content; subclasses draw their own parts after this.
        /// </summary>
        protected virtual void Draw()
        {
            foreach (FrameworkElement element in InnerContent)
                ArrangeInnerElement(element);
        }

        /// <summary>
        /// Places an inner element at its Left and Top, taken as fractions of the control's size
        /// under RelativeToGaugeSize, plus its offsets.
        /// </summary>
        protected virtual void ArrangeInnerElement(FrameworkElement element)
        {
            double left = GetLeft(element);
            double top = GetTop(element);

            if (GetInnerContentMappingMode(element) == ContentMappingMode.RelativeToGaugeSize)
            {
                left *= ControlWidth;
                top *= ControlHeight;
            }

            element.SetValue(Canvas.LeftProperty, left + GetHorizontalOffset(element));
            element.SetValue(Canvas.TopProperty, top + GetVerticalOffset(element));
        }

        public virtual void OnApplyTheme()
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Without a theme the gauge keeps its default style (Themes/generic.xaml); with one, the
        /// theme is applied again, so the style for the current type or orientation is looked up.
        /// </summary>
        protected void ApplyDefaultTheme()
        {
            Theme = Theme;
        }

        /// <summary>
        /// An element's set Width and Height, or its laid-out size where they are not set.
        /// </summary>
        protected static Size GetLayoutSize(FrameworkElement element)
        {
            return new Size(
                double.IsNaN(element.Width) ? element.ActualWidth : element.Width,
                double.IsNaN(element.Height) ? element.ActualHeight : element.Height);
        }

        public void TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Gauge gauge = d as Gauge;
            if (gauge != null)
                gauge.Value = (double)e.NewValue;
        }

        private void innerContent_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (canvasInnerContent == null)
                return;

            if (e.OldItems != null)
            {
                foreach (FrameworkElement element in e.OldItems)
                    canvasInnerContent.Children.Remove(element);
            }
            if (e.NewItems != null)
            {
                foreach (FrameworkElement element in e.NewItems)
                    canvasInnerContent.Children.Add(element);
            }
            InvalidateArrange();
        }
        #endregion
    }
}
