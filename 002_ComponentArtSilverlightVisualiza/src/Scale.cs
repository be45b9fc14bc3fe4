/*
 * Base scale class: it turns a value into a ratio between MinValue and MaxValue, holds its
 * pointers and ranges, and keeps them in the visual tree. The constructor gets a default pointer
 * and range from subclass hooks. Until the template is applied, the first other pointer or range
 * that is added removes that default. Ranges go into the scale's own LayoutRoot canvas and
 * pointers into the gauge's PointerCanvas, and each is placed only once the template exists and,
 * for pointers, a gauge context is known. A property change or a collection change invalidates the
 * arrange. Given a gauge context, the arrange then recomputes size and centre and invalidates each
 * range and pointer so that they redraw.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Base of the scales. A scale maps values from MinValue to MaxValue (on a logarithmic scale,
    /// their logarithms) onto its geometry and owns the pointers and ranges drawn on it. Its
    /// ranges live in its own LayoutRoot canvas, where they draw into the gauge's layers; its
    /// pointers live in the gauge's pointer layer. On every arrange the scale works out its size
    /// and centre, then asks its pointers and ranges to redraw.
    /// </summary>
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public abstract class Scale : Control, IThemeable
    {
        #region Dependency properties
        /// <summary>
        /// All of these share OnPropertyChanged, so setting any of them schedules a new arrange of
        /// the scale, which in turn invalidates its pointers and ranges.
        /// </summary>
        public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(Scale), new PropertyMetadata(0.0, OnPropertyChanged));
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(Scale), new PropertyMetadata(100.0, OnPropertyChanged));
        public static DependencyProperty IsLogarithmicProperty = DependencyProperty.Register("IsLogarithmic", typeof(bool), typeof(Scale), new PropertyMetadata(false, OnPropertyChanged));
        public static DependencyProperty LogBaseProperty = DependencyProperty.Register("LogBase", typeof(double), typeof(Scale), new PropertyMetadata(10.0, OnPropertyChanged));
        public static DependencyProperty ReverseDirectionProperty = DependencyProperty.Register("ReverseDirection", typeof(bool), typeof(Scale), new PropertyMetadata(false, OnPropertyChanged));
        public static DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(Scale), new PropertyMetadata(1.0, OnPropertyChanged));
        /// <summary>
        /// The default puts the scale's centre in the middle of the gauge.
        /// </summary>
        public static DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(Scale), new PropertyMetadata(new Point(0.5, 0.5), OnPropertyChanged));
        public static DependencyProperty ScaleLayoutProperty = DependencyProperty.Register("ScaleLayout", typeof(ScaleLayout), typeof(Scale), new PropertyMetadata(null, OnPropertyChanged));
        #endregion

        #region Fields
        /// <summary>Set by CalculateLocalGeometry.</summary>
        protected double calculatedSize;
        protected Point calculatedCenterPoint;

        /// <summary>
        /// Null until it is assigned; without it ArrangeOverride skips the geometry and no pointer
        /// can be added to the tree.
        /// </summary>
        private GaugeContext gaugeContext;
        private Theme theme;
        private PointerCollection pointers;
        private RangeCollection ranges;
        /// <summary>
        /// Null until OnApplyTemplate runs; the collection handlers also test it to decide whether
        /// a default may still be replaced.
        /// </summary>
        private Canvas layoutRoot;

        // The defaults made by the constructor, until another pointer or range replaces them.
        private Pointer defaultPointer;
        private Range defaultRange;
        #endregion

        /// <summary>
        /// A new scale has a default pointer and range. Until the template is applied, the first
        /// pointer or range added (as XAML does) replaces the default one.
        /// </summary>
        public Scale()
        {
            pointers = new PointerCollection();
            pointers.CollectionChanged += pointers_CollectionChanged;
            ranges = new RangeCollection();
            ranges.CollectionChanged += ranges_CollectionChanged;

            // pointers[0] and ranges[0] are read right after, so each hook must leave at least one
            // item. The defaults are recorded only after both hooks, so the handlers replace
            // nothing while the hooks add.
            CreateDefaultPointer();
            CreateDefaultRange();
            defaultPointer = pointers[0];
            defaultRange = ranges[0];
        }

        #region Abstract methods
        protected abstract void CreateDefaultPointer();
        protected abstract void CreateDefaultRange();

        /// <summary>Sets calculatedSize and calculatedCenterPoint from the gauge's size.</summary>
        protected abstract void CalculateLocalGeometry();
        #endregion

        #region Properties
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }

        public double LogBase
        {
            get { return (double)GetValue(LogBaseProperty); }
            set { SetValue(LogBaseProperty, value); }
        }

        public bool ReverseDirection
        {
            get { return (bool)GetValue(ReverseDirectionProperty); }
            set { SetValue(ReverseDirectionProperty, value); }
        }

        /// <summary>The scale's extent as a fraction of the gauge's size.</summary>
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>The scale's centre as fractions of the gauge's width and height.</summary>
        public Point CenterPoint
        {
            get { return (Point)GetValue(CenterPointProperty); }
            set { SetValue(CenterPointProperty, value); }
        }

        public ScaleLayout ScaleLayout
        {
            get { return (ScaleLayout)GetValue(ScaleLayoutProperty); }
            set { SetValue(ScaleLayoutProperty, value); }
        }

        public PointerCollection Pointers
        {
            get { return pointers; }
        }

        public RangeCollection Ranges
        {
            get { return ranges; }
        }

        public ScaleContext Context
        {
            get { return new ScaleContext(this); }
        }

        internal GaugeContext GaugeContext
        {
            get { return gaugeContext; }
            set { gaugeContext = value; }
        }

        internal double CalculatedSize
        {
            get { return calculatedSize; }
        }

        internal Point CalculatedCenterPoint
        {
            get { return calculatedCenterPoint; }
        }
        #endregion

        /// <summary>
        /// Where a value lies between MinValue (0) and MaxValue (1), measured on the logarithms
        /// of the values on a logarithmic scale. ReverseDirection is left to the callers.
        /// </summary>
        internal double CalculateValueRatio(double value)
        {
            // Example: with Min 0 and Max 100, the value 25 gives 0.25; on a base-10 logarithmic
            // scale from 1 to 1000, the value 10 gives 1/3. Values outside the range give ratios
            // below 0 or above 1, and equal Min and Max divide by zero in double arithmetic.
            if (IsLogarithmic)
            {
                double logMin = Math.Log(MinValue, LogBase);
                return (Math.Log(value, LogBase) - logMin) / (Math.Log(MaxValue, LogBase) - logMin);
            }
            return (value - MinValue) / (MaxValue - MinValue);
        }

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Items added before this point could not be placed in the tree, so all of them are
            // added now, ranges before pointers.
            layoutRoot = GetTemplateChild("LayoutRoot") as Canvas;

            foreach (Range range in Ranges)
                AddToTree(range);
            foreach (Pointer pointer in Pointers)
                AddToTree(pointer);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);

            // Without a gauge context there is no gauge size to work from, so the geometry is left
            // as it is.
            if (GaugeContext != null)
            {
                CalculateLocalGeometry();

                // Invalidating them rather than drawing here lets each range and pointer redraw on
                // its own arrange from the new size and centre.
                foreach (Range range in Ranges)
                    range.InvalidateArrange();
                foreach (Pointer pointer in Pointers)
                    pointer.InvalidateArrange();
            }

            return finalSize;
        }
        #endregion

        #region Themes
        public Theme Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                // A null theme leaves Style as it is, but OnApplyTheme still passes null on to
                // every pointer and range.
                if (theme != null)
                    Style = (Style)Theming.GetResource(theme, DefaultStyleKey);
                OnApplyTheme();
            }
        }

        /// <summary>
        /// Pointers and ranges added later get the theme in the collection handlers instead.
        /// </summary>
        public virtual void OnApplyTheme()
        {
            foreach (Pointer pointer in Pointers)
                pointer.Theme = Theme;
            foreach (Range range in Ranges)
                range.Theme = Theme;
        }
        #endregion

        /// <summary>
        /// Shared change callback: the scale and everything on it is drawn again on the next
        /// arrange.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is shared by every scale property; the work is done on the next
            // arrange, not here.
            Scale scale = d as Scale;
            if (scale != null)
                scale.InvalidateArrange();
        }

        #region Private methods
        private void AddToTree(Range range)
        {
            if (layoutRoot != null)
                layoutRoot.Children.Add(range);
        }

        private void AddToTree(Pointer pointer)
        {
            // This needs the template to be applied, a ScaledGauge in the context and its
            // PointerCanvas; otherwise nothing is added, and OnApplyTemplate tries again.
            ScaledGauge gauge = GaugeContext == null ? null : GaugeContext.Gauge as ScaledGauge;
            if (layoutRoot != null && gauge != null && gauge.PointerCanvas != null)
                gauge.PointerCanvas.Children.Add(pointer);
        }

        private static void RemoveFromTree(FrameworkElement element)
        {
            // Works for ranges and pointers alike, whichever panel holds them.
            Panel parent = element.Parent as Panel;
            if (parent != null)
                parent.Children.Remove(element);
        }

        private void pointers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Pointer pointer in e.OldItems)
                {
                    RemoveFromTree(pointer);
                    pointer.ScaleContext = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (Pointer pointer in e.NewItems)
                {
                    // Each pointer gets a new ScaleContext, since Context builds a fresh one on
                    // every read, along with the scale's current theme.
                    pointer.ScaleContext = Context;
                    pointer.Theme = Theme;
                    AddToTree(pointer);
                }
                // Before the template exists, an added batch that lacks the default removes it,
                // e.g. [default, P] becomes [P]. defaultPointer is cleared before Remove so that
                // the nested change event, which this handler also receives, cannot run this
                // branch again.
                if (defaultPointer != null && layoutRoot == null && !e.NewItems.Contains(defaultPointer))
                {
                    Pointer replaced = defaultPointer;
                    defaultPointer = null;
                    Pointers.Remove(replaced);
                }
            }
            InvalidateArrange();
        }

        private void ranges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Range range in e.OldItems)
                {
                    RemoveFromTree(range);
                    range.ScaleContext = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (Range range in e.NewItems)
                {
                    range.ScaleContext = Context;
                    range.Theme = Theme;
                    AddToTree(range);
                }
                // Same replacement rule as for pointers: only before the template exists, and only
                // once.
                if (defaultRange != null && layoutRoot == null && !e.NewItems.Contains(defaultRange))
                {
                    Range replaced = defaultRange;
                    defaultRange = null;
                    Ranges.Remove(replaced);
                }
            }
            InvalidateArrange();
        }
        #endregion
    }
}
