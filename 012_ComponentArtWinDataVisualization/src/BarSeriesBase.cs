/*
 * Holds the shared state for bar series. BarKind chooses the bar shape and is mapped onto the base
 * ChartKind, both in the constructor and whenever it changes. Point drawing goes through a
 * DataTemplate resolved by ActualDataPointRectangleTemplate, which tries an explicit template,
 * then a chart-level "Bar" template, then the owning chart's default "Rectangle" template. A width
 * cap, a width threshold, an animator mirrored into the base animator property, and a default
 * animator built on request complete the type, which is abstract, so only derived series are
 * created.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using ComponentArt.Win.DataVisualization.Common;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// Represents a generic series that displays Bars (filled profiles) for its data items.
    /// </summary>
    public abstract class BarSeriesBase : Series, IXYMainChartAreaMember
    {
        // There are several series subtypes:
        //   (1) BarSeries - has a single Y co-ordinate for each data item.

        public BarSeriesBase()
            : base()
        {
            // UsesRectangleTemplate is set first. MapToChartSeries then runs because the BarKind
            // default, Rectangle, never raises the change callback, so ChartKind would otherwise
            // not match it.
            this.UsesRectangleTemplate = true;
            this.MapToChartSeries();
        }


        /// <summary>
        /// Gets or sets the type of Bar to be drawn by this series. 
        /// </summary>
        public BarKind BarKind
        {
            get { return (BarKind)GetValue(BarKindProperty); }
            set { SetValue(BarKindProperty, value); }
        }

        public static readonly DependencyProperty BarKindProperty =
            DependencyProperty.Register("BarKind", typeof(BarKind), typeof(BarSeriesBase),
            new PropertyMetadata(BarKind.Rectangle, OnBarKindChanged));

        /// <summary>
        /// Called when the BarKind property has changed.
        /// </summary>
        private static void OnBarKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeriesBase series = (BarSeriesBase)o;
            // ChartKind is remapped before the redraw, so the redraw uses the new shape.
            series.MapToChartSeries();
            series.UpdateChartVisual();
        }

        private void MapToChartSeries()
        {
            // Each listed BarKind maps to the ChartKind of the same name; any value not listed
            // leaves ChartKind as it was.
            switch (this.BarKind)
            {
                case BarKind.Block: this.ChartKind = ChartKind.Block; break; 
                case BarKind.Cylinder: this.ChartKind = ChartKind.Cylinder; break;
                case BarKind.RoundedBlock: this.ChartKind = ChartKind.RoundedBlock; break;
                case BarKind.Rectangle: this.ChartKind = ChartKind.Rectangle; break;
            }
        }
        
        /// <summary>
        /// Gets or sets the default Bar animator used by the base series.
        /// </summary>
        public BarSeriesAnimator Animator
        {
            get { return (BarSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(BarSeriesAnimator), typeof(BarSeriesBase),
            new PropertyMetadata(null, OnAnimatorChanged));

        /// <summary>
        /// Called when the Animator property has changed.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Follows the area animator's pattern: the new animator is pointed at this series, and
            // the value, including null, is copied into SeriesBase.AnimatorProperty.
            BarSeriesBase series = (BarSeriesBase)o;

            // The animator we just set needs a reference to its owning series
            if (e.NewValue != null)
                (e.NewValue as BarSeriesAnimator).Series = series;

            // Set the value in the base class
            series.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
        }

        /// <summary>
        /// Gets or sets a template used to draw points for this series in rectangular areas.
        /// </summary>
        [TypeConverter(typeof(DefaultDataTemplateConverter))]
        public object DataPointRectangleTemplate
        {
            get
            {
                return (DataTemplate)GetValue(DataPointRectangleTemplateProperty);
            }

            set
            {
                // A string is run through DefaultDataTemplateConverter; if that yields no
                // DataTemplate, nothing is stored and the previous template stays.
                if (value is string)
                {
                    DefaultDataTemplateConverter converter = new DefaultDataTemplateConverter();

                    DataTemplate template = converter.ConvertFrom(null, CultureInfo.CurrentCulture, (string)value) as DataTemplate;
                    if (template != null)
                    {
                        SetValue(DataPointRectangleTemplateProperty, template);

                    }
                }
                else if (value is DataTemplate)
                {
                    // A DataTemplate is stored directly. Any other value, including null, is
                    // ignored, so this setter never clears the property.
                    SetValue(DataPointRectangleTemplateProperty, value);
                }

            }
        }

        public static readonly DependencyProperty DataPointRectangleTemplateProperty =
            DependencyProperty.Register("DataPointRectangleTemplate", typeof(object),
            typeof(BarSeriesBase), new PropertyMetadata(null, OnDataPointRectangleTemplateChanged));

        /// <summary>
        /// Called when the DataPointRectangleTemplate property has changed.
        /// </summary>
        private static void OnDataPointRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeriesBase series = (BarSeriesBase)o;

            // Only a series attached to a Chart requests invalidation; without one, nothing
            // happens.
            if (series.Chart != null)
            {
                series.Chart.InvalidateChartVisual("OnDataPointRectangleTemplateChanged");
            }
        }

        /// <summary>
        /// Gets or sets the maximum width (in pixels) of Bar data points in the series.
        /// </summary>
        /// <value>The maximum width.</value>
        public double MaximumBarWidth
        {
            get { return (double)GetValue(MaximumBarWidthProperty); }
            set { SetValue(MaximumBarWidthProperty, value); }
        }

        /// <summary>
        /// The default of Double.MaxValue places no practical upper limit on bar width.
        /// </summary>
        public static readonly DependencyProperty MaximumBarWidthProperty =
            DependencyProperty.Register("MaximumBarWidth", typeof(double), typeof(BarSeriesBase),
            new PropertyMetadata(Double.MaxValue, OnMaximumBarWidthChanged));

        /// <summary>
        /// Called when the MaximumBarWidth property has changed.
        /// </summary>
        private static void OnMaximumBarWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeriesBase series = (BarSeriesBase)o;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the minimum data point width (in pixels) before the series converts to an Area chart.
        /// </summary>
        /// <value>The minimum width in pixels.</value>
        public int MinimumBarWidthBeforeConvertingToArea
        {
            get { return (int)GetValue(MinimumBarWidthBeforeConvertingToAreaProperty); }
            set { SetValue(MinimumBarWidthBeforeConvertingToAreaProperty, value); }
        }

        /// <summary>
        /// Defaults to 4 pixels. Its change handler is empty, so a new value requests no redraw.
        /// </summary>
        public static readonly DependencyProperty MinimumBarWidthBeforeConvertingToAreaProperty =
            DependencyProperty.Register("MinimumBarWidthBeforeConvertingToArea", typeof(int), typeof(BarSeriesBase),
            new PropertyMetadata(4, OnMinimumBarWidthBeforeConvertingToAreaChanged));

        /// <summary>
        /// Called when the MinimumBarWidthBeforeConvertingToArea property has changed.
        /// </summary>
        private static void OnMinimumBarWidthBeforeConvertingToAreaChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Indicates whether the data points for this series are determined by a rectangle template.
        /// </summary>
        public bool UsesRectangleTemplate { get; set; }

        // Use this to determine how to draw data points.
        /// <summary>
        /// Gets the actual data point rectangle template used.
        /// </summary>
        internal DataTemplate ActualDataPointRectangleTemplate
        {
            get
            {
                try
                {
                    // Resolution order: the series' own template, then the chart's "Bar" shape
                    // template, then the owning chart's DefaultDataTemplates entry under
                    // "Rectangle", and otherwise null.
                    if (this.DataPointRectangleTemplate != null)
                    {
                        return (this.DataPointRectangleTemplate as DataTemplate);
                    }
                    else
                    {
                        DataTemplate dpt = this.Chart.GetSeriesShapeTemplate("Bar");
                        if (dpt != null)
                            return dpt;

                        try
                        {
                            // Keys are checked with LINQ Contains over objects, so the string key
                            // is matched by equality. Any exception from this lookup yields null
                            // instead of the wrapped error below.
                            if (this.OwningChart.DefaultDataTemplates.Keys.Cast<object>().Contains("Rectangle"))
                                return (this.OwningChart.DefaultDataTemplates["Rectangle"] as DataTemplate);
                            return null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the inner lookup, such as from the explicit template or
                    // GetSeriesShapeTemplate, are wrapped with the template dictionary attached as
                    // context.
                    throw new ExceptionWithContext("Cannot load default 'Rectangle' data point template.", ex, this,
                      "Template Dictionary", this.OwningChart.DefaultDataTemplates);
                }
            }
        }

        private BarSeriesAnimator createdAnimator;

        /// <summary>
        /// Returns the default animator for this series.
        /// </summary>
        public override Animator DefaultAnimator()
        {
            // As with the area series, each call made with no Animator set builds a fresh
            // BarSeriesAnimator and overwrites createdAnimator.
            if (Animator == null)
            {
                createdAnimator = new BarSeriesAnimator() { Series = this };
                return createdAnimator;
            }

            return Animator;
        }
    }
}
