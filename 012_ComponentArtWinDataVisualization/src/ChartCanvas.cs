/*
 * Wraps a WPF Canvas around an XYMicroMapping that turns data coordinates into pixel positions.
 * The dependency properties for visible X range, effective palette, appearance and padding push
 * their new values into the mapping or into ChartPalette, then call the virtual
 * InvalidateXCoordinates. That method is empty here, so a subclass must override it to redraw.
 * Size changes travel from the SizeChanged event into the mapping, the clip and the virtual
 * OnSizeChanged. Theme and palette choices are handed to Theming.UpdateTheme and
 * Palette.UpdateEffectivePalette, and these resolve the effective values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Implements ISharesTheme only through SharedThemeType, which reports XYChart as the theme
    /// type.
    /// </summary>
    public class ChartCanvas : Canvas, IPalettizable, IThemable, ISharesTheme
    {

        public EventHandler OnRefreshCompleted;

        /// <summary>
        /// Created once per instance, so it is never null unless a caller assigns null to this
        /// public field.
        /// </summary>
        public Dictionary<string, object> MetaData = new Dictionary<string, object>();

        /// <summary>
        /// XYMapping and ChartPalette are created here because the property getters and change
        /// callbacks read through both without null checks.
        /// </summary>
        public ChartCanvas()
        {
            XYMapping = new XYMicroMapping();
            SizeChanged += new SizeChangedEventHandler(ChartCanvas_SizeChanged);
            Loaded += new RoutedEventHandler(ChartCanvas_Loaded);

            ChartPalette = new ChartPalette();
        }

        /// <summary>
        /// Resolves the effective palette again when the canvas is loaded, in addition to the
        /// resolution done on each Palette change.
        /// </summary>
        void ChartCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Palette.UpdateEffectivePalette(this);
        }

        public bool IsRenderingMetaData { get; set; }

        #region XRangeStart property

        public static readonly DependencyProperty XRangeStartProperty =
                DependencyProperty.Register("XRangeStart", typeof(Object), typeof(ChartCanvas),
                new PropertyMetadata(null, OnXRangeStartChanged));

        public object XRangeStart
        {
            get { return GetValue(XRangeStartProperty); }
            set { SetValue(XRangeStartProperty, value); }
        }

        /// <summary>
        /// A null new value is ignored, so clearing XRangeStart leaves the mapping's previous
        /// DataMinimumVisible in place and triggers no redraw.
        /// </summary>
        private static void OnXRangeStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas chartCanvas = (ChartCanvas)o;
            if (e.NewValue == null)
                return;
            // The value is typed as object so the x axis can take non-numeric data, which matches
            // XPixel accepting an object.
            chartCanvas.XAxisMapping.DataMinimumVisible = e.NewValue;
            chartCanvas.InvalidateXCoordinates();                                  
        }

        #endregion XRangeStart property
        #region XRangeEnd property

        public static readonly DependencyProperty XRangeEndProperty =
                DependencyProperty.Register("XRangeEnd", typeof(Object), typeof(ChartCanvas),
                new PropertyMetadata(null, OnXRangeEndChanged));

        public object XRangeEnd
        {
            get { return GetValue(XRangeEndProperty); }
            set { SetValue(XRangeEndProperty, value); }
        }

        /// <summary>
        /// Mirrors OnXRangeStartChanged for the upper bound, and null is ignored the same way.
        /// </summary>
        private static void OnXRangeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas chartCanvas = (ChartCanvas)o;
            if (e.NewValue == null)
                return;
            chartCanvas.XAxisMapping.DataMaximumVisible = e.NewValue;
            chartCanvas.InvalidateXCoordinates();
        }

        #endregion XRangeEnd property

        /// <summary>
        /// Called after every change to the visible range, effective palette, appearance or
        /// padding, so overrides should recompute positions here.
        /// </summary>
        protected virtual void InvalidateXCoordinates()
        {
        }

        #region TimeContext

        /// <summary>
        /// Not a dependency property: it is stored on XAxisMapping, and setting it neither notifies
        /// listeners nor calls InvalidateXCoordinates.
        /// </summary>
        public TimeContext TimeContext
        {
            get
            {
                return XAxisMapping.TimeContext;
            }

            set
            {
                XAxisMapping.TimeContext = value;
            }
        }

        #endregion

        #region TimeUnit

        /// <summary>
        /// Like TimeContext, this passes straight through to XAxisMapping and causes no
        /// invalidation.
        /// </summary>
        public TimeUnit TimeUnit
        {
            get
            {
                return XAxisMapping.TimeUnit;
            }
            set
            {
                XAxisMapping.TimeUnit = value;
            }
        }
        #endregion

        #region DateLevelRange

        public DateTime[] DateLevelRange(DateTime date)
        {
            return XAxisMapping.DateLevelRange(date);
        }

        #endregion

        #region XYMapping

        /// <summary>
        /// Replacing the mapping drops its size, padding and orientation, and the new one gets the
        /// current Padding or size only when they next change.
        /// </summary>
        public XYMicroMapping XYMapping { get; set; }

        /// <summary>
        /// Both axis getters read through XYMapping on every call, so they follow a replaced
        /// mapping.
        /// </summary>
        public XAxisMapping XAxisMapping { get { return XYMapping.XAxisMapping; } }

        public YAxisMapping YAxisMapping { get { return XYMapping.YAxisMapping; } }

        /// <summary>
        /// Y coordinates are always doubles, while XPixel takes an object so dates and other x
        /// values can be mapped.
        /// </summary>
        public double YPixel(double yCoordinate)
        {
            return XYMapping.YPixel(yCoordinate);
        }

        public double XPixel(Object xCoordinate)
        {
            return XYMapping.XPixel(xCoordinate);
        }

        /// <summary>
        /// Setting the orientation changes the mapping directly and does not call
        /// InvalidateXCoordinates.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return XYMapping.Orientation; 
            }
            set
            {
                XYMapping.Orientation = value;
            }
        }

        public double XAxisLength
        {
            get
            {
                // When the orientation is not Vertical, the X axis runs along the height. For
                // example, a 400 by 300 mapping with Horizontal orientation gives XAxisLength 300
                // and YAxisLength 400.
                if (XYMapping.Orientation != Orientation.Vertical)
                    return XYMapping.Size.Height;
                else
                    return XYMapping.Size.Width;
            }
        }

        public double YAxisLength
        {
            get
            {
                // This is the complement of XAxisLength: the two lengths together always cover
                // both dimensions of XYMapping.Size.
                if (XYMapping.Orientation != Orientation.Vertical)
                    return XYMapping.Size.Width;
                else
                    return XYMapping.Size.Height;
            }
        }

        #endregion XYMapping

        /// <summary>
        /// The base version only stores the size. The SizeChanged handler has already updated the
        /// mapping and the clip before calling this, so overrides see current values.
        /// </summary>
        protected virtual void OnSizeChanged(Size newSize)
        {
          XYMapping.Size = newSize;
        }

        void ChartCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Comparing against the stored size skips redundant clip rebuilding and OnSizeChanged
            // calls when the reported size matches what the mapping already holds.
            if (XYMapping.Size != e.NewSize)
            { 
              XYMapping.Size = e.NewSize;
              // Clips children to the rectangle from 0,0 to the new width and height, so drawing
              // that maps outside the canvas is cut off.
              Clip = new RectangleGeometry() { Rect = new Rect() { X = 0, Y = 0, Width = e.NewSize.Width, Height = e.NewSize.Height } };
              OnSizeChanged(e.NewSize);
            }
        }
        void Members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        internal void Trace(string text)
        {
        }

        #region Palette
        /// <summary>
        /// Receives the resolved DataPointsPalette and Appearance from the callbacks below; it is
        /// assigned in the constructor.
        /// </summary>
        public ChartPalette ChartPalette { get; set; } 

        public static readonly DependencyProperty PaletteProperty =
                DependencyProperty.Register("Palette", typeof(Palette), typeof(ChartCanvas),
                new PropertyMetadata(null, OnPaletteChanged));

        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        /// <summary>
        /// Palette changes never reach ChartPalette directly; they go through
        /// UpdateEffectivePalette, and only EffectivePalette changes are applied to ChartPalette.
        /// </summary>
        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            Palette.UpdateEffectivePalette(widget);
        }

        public static readonly DependencyProperty EffectivePaletteProperty =
                DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(ChartCanvas),
                new PropertyMetadata(null, OnEffectivePaletteChanged));

        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }

        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            // The as cast turns a null or non-Palette value into null rather than throwing.
            widget.ChartPalette.DataPointsPalette = e.NewValue as Palette;
            widget.InvalidateXCoordinates();
        }
        #endregion
        #region Theme

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(ChartCanvas),
            new PropertyMetadata(null, OnThemeChanged));

        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Theme and ThemeVariant changes both go to Theming.UpdateTheme, which decides the
        /// effective values.
        /// </summary>
        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            Theming.UpdateTheme(widget);
        }

        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(ChartCanvas),
            new PropertyMetadata(null, OnEffectiveThemeChanged));

        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            // The instance handler it forwards to is empty, so an effective theme change currently
            // causes no redraw.
            widget.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(ChartCanvas),
            new PropertyMetadata(ThemeVariant.Light, OnThemeVariantChanged));

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            Theming.UpdateTheme(widget);
        }

        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(ChartCanvas),
            new PropertyMetadata(ThemeVariant.Light, OnEffectiveThemeVariantChanged));

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            widget.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }

        #endregion
        #region Appearance

        public static readonly DependencyProperty AppearanceProperty =
                DependencyProperty.Register("Appearance", typeof(ChartAppearance), typeof(ChartCanvas),
                new PropertyMetadata(null, OnAppearanceChanged));

        public ChartAppearance Appearance
        {
            get { return (ChartAppearance)GetValue(AppearanceProperty); }
            set { SetValue(AppearanceProperty, value); }
        }

        private static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas widget = (ChartCanvas)o;
            // A direct cast, so a null Appearance is passed through to ChartPalette before the
            // redraw.
            widget.ChartPalette.Appearance = (ChartAppearance)e.NewValue;
            widget.InvalidateXCoordinates();
        }
        #endregion
        #region Padding

        public static readonly DependencyProperty PaddingProperty =
      DependencyProperty.Register("Padding", typeof(Thickness), typeof(ChartCanvas),
      new PropertyMetadata(new Thickness(), OnPaddingChanged));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        private static void OnPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas legend = (ChartCanvas)o;
            // Padding is applied inside the mapping rather than by the canvas layout, so pixel
            // positions shift while the clip still covers the full size.
            legend.XYMapping.Padding = (Thickness)e.NewValue;
            legend.InvalidateXCoordinates();
        }

        #endregion
        #region ISharesTheme Members

        public Type SharedThemeType
        {
            // Always returns typeof(XYChart), whatever subclass of ChartCanvas is in use.
            get { return typeof(XYChart); }
        }

        #endregion
    }


}
