/*
 * Draws the annotation labels of one axis as rows of canvases inside a local StackPanel, with one
 * row per annotation level. Most styling properties are dependency properties whose change
 * callback calls BuildVisual; LabelGap, LabelMargin, the level limits and UseSeriesColor take
 * effect at the next build. BuildVisual tries label sources in order: user Coordinates, the
 * primary Y axis label count for a secondary Y axis, the axis's Annotation, and finally the
 * predefined schemes. It keeps the first scheme whose levels all fit without overlap. The chosen
 * annotation is recorded on both Axis.ActualAnnotation and ActualAxisAnnotation. CreateVisual must
 * supply the CoordinateAxisStackPanel before anything is drawn.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Markup;
  using System.Windows.Media;

  [ContentProperty("Coordinates")]
  public class AxisCoordinates : AxisChartAreaMember
  {
    public static readonly DependencyProperty CoordinatesProperty = DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(AxisCoordinates), new PropertyMetadata(OnCoordinatesChanged));

    public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(AxisCoordinates), new PropertyMetadata(OnTemplateChanged));
    
    /// <summary>
    /// "g" is the default, and label building treats it as no format.
    /// </summary>
    public static readonly DependencyProperty FormattingStringProperty = DependencyProperty.Register("FormattingString", typeof(string), typeof(AxisCoordinates), new PropertyMetadata("g", OnFormattingStringChanged));

    /// <summary>
    /// Scale is pushed onto coordinates only when it is set explicitly on this instance.
    /// </summary>
    public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(AxisCoordinates), new PropertyMetadata(1.0, OnScaleChanged));

    public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(AxisCoordinates), new PropertyMetadata(new FontFamily("Tahoma"), OnFontFamilyChanged));
    
    public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(AxisCoordinates), new PropertyMetadata(11.0, OnFontSizeChanged));
    
    public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(AxisCoordinates), new PropertyMetadata(FontStyles.Normal, OnFontStyleChanged));
    
    public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(AxisCoordinates), new PropertyMetadata(FontWeights.Normal, OnFontWeightChanged));
    
    public static readonly DependencyProperty FontBrushProperty = DependencyProperty.Register("FontBrush", typeof(Brush), typeof(AxisCoordinates), new PropertyMetadata(OnFontBrushChanged));
    
    public static readonly DependencyProperty LabelValueConverterProperty = DependencyProperty.Register("LabelValueConverter", typeof(IValueConverter), typeof(AxisCoordinates), new PropertyMetadata(OnLabelValueConverterChanged));
    
    public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(AxisCoordinates), new PropertyMetadata(OnAngleChanged));
    
    /// <summary>
    /// Minimum device spacing between neighbouring labels; labels closer than this count as
    /// overlapping, and the row is rejected.
    /// </summary>
    public static readonly DependencyProperty LabelGapProperty = DependencyProperty.Register("LabelGap", typeof(double), typeof(AxisCoordinates), new PropertyMetadata(5.0, OnLabelGapChanged));

    /// <summary>
    /// Added to the row depth and used as the starting offset for labels on Right and Bottom axes.
    /// </summary>
    public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(double), typeof(AxisCoordinates), new PropertyMetadata(2.0, OnLabelMarginChanged));
    
    /// <summary>
    /// The effective maximum level is the smaller of this value and Axis.MaximumAnnotationLevel.
    /// </summary>
    public static readonly DependencyProperty MaximumAnnotationLevelProperty = DependencyProperty.Register("MaximumAnnotationLevel", typeof(int), typeof(AxisCoordinates), new PropertyMetadata(int.MaxValue, OnMaximumAnnotationLevelChanged));
    
    /// <summary>
    /// The first level to build, counted from 1. Values below 1 are treated as 1.
    /// </summary>
    public static readonly DependencyProperty MinimumAnnotationLevelProperty = DependencyProperty.Register("MinimumAnnotationLevel", typeof(int), typeof(AxisCoordinates), new PropertyMetadata(1, OnMinimumAnnotationLevelChanged));
    
    public static readonly DependencyProperty UseSeriesColorProperty = DependencyProperty.Register("UseSeriesColor", typeof(bool), typeof(AxisCoordinates), new PropertyMetadata(OnUseSeriesColorChanged));

    /// <summary>
    /// Holds one canvas per built annotation level, in the order set by the axis side.
    /// </summary>
    private StackPanel localStackPanel; 

    /// <summary>
    /// While true, BuildVisual returns immediately. It is set while copying values from the axis so
    /// that those property changes do not rebuild.
    /// </summary>
    private bool holdVisualBuild;

    private bool visible = true;

    public AxisCoordinates()
    {
      this.localStackPanel = new StackPanel();
    }

    public Coordinates Coordinates
    {
      get 
      { 
        return (Coordinates)this.GetValue(AxisCoordinates.CoordinatesProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.CoordinatesProperty, value); 
      }
    }

    private static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      // Like most property callbacks here, this rebuilds every label row synchronously on each
      // change.
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public DataTemplate Template
    {
      get 
      { 
        return (DataTemplate)this.GetValue(AxisCoordinates.TemplateProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.TemplateProperty, value); 
      }
    }

    private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public string FormattingString
    {
      get 
      { 
        return (string)this.GetValue(AxisCoordinates.FormattingStringProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FormattingStringProperty, value); 
      }
    }

    private static void OnFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public double Scale
    {
      get 
      { 
        return (double)this.GetValue(AxisCoordinates.ScaleProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.ScaleProperty, value); 
      }
    }

    private static void OnScaleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public FontFamily FontFamily
    {
      get 
      { 
        return (FontFamily)this.GetValue(AxisCoordinates.FontFamilyProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FontFamilyProperty, value); 
      }
    }

    private static void OnFontFamilyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public double FontSize
    {
      get 
      { 
        return (double)this.GetValue(AxisCoordinates.FontSizeProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FontSizeProperty, value); 
      }
    }

    private static void OnFontSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public FontStyle FontStyle
    {
      get 
      { 
        return (FontStyle)this.GetValue(AxisCoordinates.FontStyleProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FontStyleProperty, value); 
      }
    }

    private static void OnFontStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public FontWeight FontWeight
    {
      get 
      { 
        return (FontWeight)this.GetValue(AxisCoordinates.FontWeightProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FontWeightProperty, value); 
      }
    }

    private static void OnFontWeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public Brush FontBrush
    {
      get 
      { 
        return (Brush)this.GetValue(AxisCoordinates.FontBrushProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.FontBrushProperty, value); 
      }
    }

    private static void OnFontBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public IValueConverter LabelValueConverter
    {
      get
      {
        return (IValueConverter)this.GetValue(AxisCoordinates.LabelValueConverterProperty);
      }
      
      set
      {
        this.SetValue(AxisCoordinates.LabelValueConverterProperty, value);
      }
    }

    private static void OnLabelValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }
    
    public double Angle
    {
      get 
      { 
        return (double)this.GetValue(AxisCoordinates.AngleProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.AngleProperty, value); 
      }
    }

    private static void OnAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
      ac.BuildVisual();
    }

    public double LabelGap
    {
      get 
      { 
        return (double)this.GetValue(AxisCoordinates.LabelGapProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.LabelGapProperty, value); 
      }
    }

    private static void OnLabelGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      // This callback does not rebuild, so the new gap is used only at the next BuildVisual.
      AxisCoordinates ac = (AxisCoordinates)o;
    }

    public double LabelMargin
    {
      get 
      { 
        return (double)this.GetValue(AxisCoordinates.LabelMarginProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.LabelMarginProperty, value); 
      }
    }

    private static void OnLabelMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
    }

    public int MaximumAnnotationLevel
    {
      get 
      { 
        return (int)this.GetValue(AxisCoordinates.MaximumAnnotationLevelProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.MaximumAnnotationLevelProperty, value); 
      }
    }

    private static void OnMaximumAnnotationLevelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
    }

    public int MinimumAnnotationLevel
    {
      get 
      { 
        return (int)this.GetValue(AxisCoordinates.MinimumAnnotationLevelProperty); 
      }
      
      set 
      { 
        this.SetValue(AxisCoordinates.MinimumAnnotationLevelProperty, value); 
      }
    }

    private static void OnMinimumAnnotationLevelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
    }

    public bool UseSeriesColor
    {
      get 
      { 
        return (bool)this.GetValue(AxisCoordinates.UseSeriesColorProperty); 
      }

      set
      {
        this.SetValue(AxisCoordinates.UseSeriesColorProperty, value);
      }
    }

    private static void OnUseSeriesColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      AxisCoordinates ac = (AxisCoordinates)o;
    }


    internal Brush ActualFontBrush
    {
      get
      {
        // Uses an explicitly set FontBrush first, then the chart appearance's annotation brush,
        // and finally a new black brush with alpha 196 of 255.
        if (Utils.IsSet(FontBrushProperty, this))
        {
          return this.FontBrush;
        }
        else if (this.Axis != null && this.Axis.Chart != null && this.Axis.Chart.Appearance != null)
        {
          return this.Axis.Chart.Appearance.AxisAnnotationFontBrush;
        }
        else
        {
          return new SolidColorBrush(Color.FromArgb(196, 0, 0, 0));
        }
      }
    }

    /// <summary>
    /// The annotation that produced the labels now shown. It is reset to null at the start of each
    /// scheme-based build.
    /// </summary>
    internal AxisAnnotation ActualAxisAnnotation
    {
      get;
      private set;
    }

    internal bool InScrollingMode
    {
      get;
      set;
    }


    // Show/Hide this coordinate panel
    public bool Visible
    {
      get
      {
        return this.visible;
      }

      set
      {
        if (this.visible != value)
        {
          this.visible = value;

          if (this.Visual != null)
          {
            this.Visual.Visibility = this.visible ? Visibility.Visible : Visibility.Collapsed;
          }

          if ((this.Axis != null) && (this.Axis.Chart != null))
          {
            // Regenerate series area since it's Y axis may have changed visibility
            this.Axis.Chart.InvalidateSeriesAndChartVisual("AxisCoordinates.Visible changed");
          }
        }
      }
    }
    
    // Adjust the computed axis range settings using Axis Annotation value range. 
    internal bool AdjustYAxisRangeUsingAnnotationValues()
    {
      // In scrolling mode the range is left untouched, and the method reports success.
      if (Axis.InScrollingMode)
      {
        return true;
      }

      AxisCoordinatesMapping axisMapping = null;

      if ((this.Axis != null) && (this.Axis.AxisMapping != null))
      {
        axisMapping = this.Axis.AxisMapping;
        axisMapping.AdjustRangeWithReferenceValue();
                
        Coordinates coordinates = this.Coordinates;

        // Label values come from the user Coordinates, or else from the label coordinates of the
        // annotation last used.
        if ((coordinates == null) && (this.ActualAxisAnnotation != null))
        {
          coordinates = this.ActualAxisAnnotation.ActualLabelCoordinates;
        }

        if (coordinates != null)
        {
          coordinates.Axis = this.Axis;
          Collection<Coordinate> values = coordinates.GetCoordinateValues();

          // The first value becomes the computed minimum and the last the computed maximum. An
          // empty list leaves the range as AdjustRangeWithReferenceValue left it.
          if (values.Count > 0)
          {
            axisMapping.ComputedMaxValue = values[values.Count - 1].Value;
            axisMapping.ComputedMinValue = values[0].Value;
          }

          return true;
        }
      }

      // False means the axis has no mapping or no label coordinates could be found.
      return false;
    }

    public override void CreateVisual(object context)
    {
      // The context is expected to be the CoordinateAxisStackPanel that hosts this member; the
      // member keeps it for all later builds.
      this.AxisStackPanel = context as CoordinateAxisStackPanel;
      this.localStackPanel.Children.Clear();

      if (string.IsNullOrEmpty(this.AxisId))
      {
        this.AxisId = AxisStackPanel.DefaultAxis.Id;
      }

      // orient the stack panel so it's parallel to the axis edge
      if ((AxisStackPanel.Position == AxisPosition.Top) || (AxisStackPanel.Position == AxisPosition.Bottom))
      {
        localStackPanel.Orientation = Orientation.Vertical;
      }
      else
      {
        this.localStackPanel.Orientation = Orientation.Horizontal;
      }

      if (this.AxisStackPanel != null)
      {
        this.Visual.Children.Clear();

        // The local panel is detached from any former parent before being re-added, since it can
        // have only one parent.
        if (this.localStackPanel.Parent != this.Visual)
        {
          Utils.Detach(this.localStackPanel);
          this.Visual.Children.Add(this.localStackPanel);
        }

        // Build the inner visual to populate the localStackPanel
        this.BuildVisual();
      }
    }

    //
    // Build actual visual.
    //
    //  Labels come from the user specified coordinates, then (for a secondary Y axis)
    //  from the primary Y axis label count, then from the axis annotation if set,
    //  and finally from the generated annotation schemes (log axis uses its own scheme).
    //
    internal override void BuildVisual()
    {
      if (this.holdVisualBuild)
      {
        return;
      }

      // Reattaches the local panel if Visual lost it.
      if (this.localStackPanel.Parent == null)
      {
        this.Visual.Children.Add(localStackPanel);
      }
       
      // Nothing can be placed until CreateVisual has supplied the stack panel.
      if (this.AxisStackPanel == null)
      {
        return;
      }

      // ensure axis id is set
      if (string.IsNullOrEmpty(this.AxisId))
      {
        this.AxisId = AxisStackPanel.DefaultAxis.Id;
      }

      if (this.Axis != null)
      {
        this.Axis.Chart.Trace("AxisCoordinates.BuildVisual(): Axis(" + this.Axis.Id + ") Target length=" + AxisMapping.TargetLength);
      }

      // remove any existing children
      localStackPanel.Children.Clear();

      // Set any properties not set from the overrides from the axis.
      this.UsePropertiesFromAxisIfNotDefinedHere();

      //
      // Try to build using user specified labels if any.
      //
      if (this.Coordinates != null)
      {
        if (this.Coordinates.Axis == null)
        {
          this.Coordinates.Axis = AxisStackPanel.DefaultAxis;
        }

        // This path never rejects for overlap, so it fails only when the coordinates produce no
        // values. It then falls through to the annotation paths and skips the secondary-axis
        // branch.
        if (this.BuildVisualFromCoordinates(this.Coordinates))
        {
          // Created from Coordinates overrides.
          return;
        }
      }
      else if (this.Axis.IsSecondaryYAxis)
      {
        if ((this.Axis.AxisMapping == null) || (this.Axis.AxisMapping.Dimension == null))
        {
          return;
        }

        // build labels using primary(left) Y axis coordinates if compatible
        AxisCoordinates primaryAxisCoordinates = this.GetPrimaryAxisCoordinates();
        if (primaryAxisCoordinates != null)
        {
          Coordinates coor = null;
          Coordinates newCoordinates = null;
          int count = 0;

          if (primaryAxisCoordinates.ActualAxisAnnotation != null)
          {
            coor = primaryAxisCoordinates.ActualAxisAnnotation.LabelCoordinates;
          }
          else
          {
            coor = primaryAxisCoordinates.Coordinates;
          }

          if (coor != null)
          {
            count = coor.GetCoordinateValues().Count;
          }
          else
          {
            count = primaryAxisCoordinates.Axis.DefaultAxisLabelCoordinates().GetCoordinateValues().Count;
          }

          newCoordinates = new NumericCoordinates() { NumberOfPoints = count, Axis = this.Axis };

          if (this.BuildVisualFromCoordinates(newCoordinates))
          {
            return;
          }
        }
      }

      //
      // Annotation has been overridden.
      //
      if (this.Axis.Annotation != null)
      {
        this.BuildVisualUsingScheme(this.Axis.Annotation);
        return;
      }
      else  // build from generated annotations
      {
        this.BuildVisualFromAxisAnnotationSchemes();
        return;
      }
    }

    private AxisCoordinates GetPrimaryAxisCoordinates()
    {
      // Only XY charts with a primary Y axis qualify. YAxisArea is searched before Y2AxisArea, and
      // the first AxisCoordinates bound to the primary axis is returned.
      XYChart xyChart = this.Axis.Chart as XYChart;
      if ((xyChart == null) || (this.Axis.PrimaryYAxis == null))
      {
        return null;
      }

      AxisChartAreaMembers list = xyChart.YAxisArea;
      
      for (int i = 0; i < list.Count; i++)
      {
        AxisCoordinates axisCoordinates = list[i] as AxisCoordinates;
        if ((axisCoordinates != null) && (axisCoordinates.Axis == this.Axis.PrimaryYAxis))
        {
          return axisCoordinates;
        }
      }

      list = xyChart.Y2AxisArea;

      for (int i = 0; i < list.Count; i++)
      {
        AxisCoordinates axisCoordinates = list[i] as AxisCoordinates;
        if ((axisCoordinates != null) && (axisCoordinates.Axis == this.Axis.PrimaryYAxis))
        {
          return axisCoordinates;
        }
      }

      return null;
    }

    private void BuildVisualUsingScheme(AxisAnnotation scheme)
    {
      int maxLevel = System.Math.Min(this.MaximumAnnotationLevel, this.Axis.MaximumAnnotationLevel);

      this.ActualAxisAnnotation = null;

      if ((this.Axis.AxisMapping == null) || (this.Axis.AxisMapping.Dimension == null))
      {
        return;
      }

      // remove any existing children
      this.localStackPanel.Children.Clear();

      // Level indices run from MinimumAnnotationLevel-1 up to the smaller of the maximum level and
      // the scheme's level count, with no levels counting as 1. For example, minimum 2, maximum 3
      // and 4 levels build indices 1 and 2.
      int createLevelsCount = System.Math.Min(maxLevel, (scheme.Levels == null || scheme.Levels.Count == 0) ? 1 : scheme.Levels.Count);
      int levelsToCreateBegin = System.Math.Max(1, this.MinimumAnnotationLevel);
      
      bool success = true;

      for (int i = levelsToCreateBegin - 1; i < createLevelsCount; i++)
      {
        scheme.Axis = this.Axis; 
        if (!this.BuildVisualLevelFromAxisAnnotationScheme(scheme, i, true))
        {
          success = false;
          break;
        }
      }

      // The scheme is recorded only when every level fitted without overlap.
      if (success)
      {
        this.Axis.ActualAnnotation = scheme;
        this.ActualAxisAnnotation = scheme;
      }
    }

    private void BuildVisualFromAxisAnnotationSchemes()
    {
      int maxLevel = System.Math.Min(this.MaximumAnnotationLevel, this.Axis.MaximumAnnotationLevel);

      this.ActualAxisAnnotation = null;

      if ((this.Axis.AxisMapping == null) || (this.Axis.AxisMapping.Dimension == null))
      {
        return;
      }

      // log axis uses specialized annotation
      if (this.Axis.Logarithmic)
      {
        // A logarithmic axis builds a single level 0 and records its scheme whatever
        // PopulateCanvas returned.
        AxisAnnotationScheme logarithmicScheme = AxisAnnotationScheme.CreateLogarithmicScheme(this.Axis);
      
        this.BuildVisualLevelFromAxisAnnotationScheme(logarithmicScheme, 0, true);
        this.Axis.ActualAnnotation = logarithmicScheme;
        this.ActualAxisAnnotation = logarithmicScheme;

        return;
      }

      AxisAnnotationSchemeCollection list = this.Axis.AxisMapping.Dimension.GetAnnotationList(this.Axis.Chart.GetAxisAnnotationList(), this.Axis, maxLevel);
      for (int i = 0; i < list.Count; i++)
      {
        // remove any existing children
        this.localStackPanel.Children.Clear();

        int createLevelsCount = (list.Element(i).Levels == null || list.Element(i).Levels.Count == 0) ? 1 : list.Element(i).Levels.Count;
        bool success = true;
        AxisAnnotationScheme scheme = null;

        int levelsToCreateBegin = System.Math.Max(1, this.MinimumAnnotationLevel);

        for (int j = levelsToCreateBegin - 1; j < createLevelsCount; j++)
        {
          // A fresh clone is taken for each level; the clone from the last level built is the one
          // recorded.
          scheme = list.Element(i).Clone();
          scheme.Axis = this.Axis;
          if (!this.BuildVisualLevelFromAxisAnnotationScheme(scheme, j, true))
          {
            success = false;
            break;
          }
        }

        // Candidates are tried in list order, and the first whose levels all fit stops the search.
        // If none fits, ActualAxisAnnotation stays null.
        if (success)
        {
          this.Axis.ActualAnnotation = scheme;
          this.ActualAxisAnnotation = scheme;
          break;
        }
      }
    }

    //
    // Use the properties on the Axis if it is not defined on the coordinates level.
    //
    private void UsePropertiesFromAxisIfNotDefinedHere()
    {
      // Setting FormattingString or FontBrush below would otherwise fire their change callbacks
      // and rebuild in the middle of this build.
      this.holdVisualBuild = true; // to avoid multiple rebuild. 

      // The axis's AnnotationFormattingString is copied only when it is set on the axis and not on
      // this instance.
      if (Utils.IsSet(AxisCoordinates.FormattingStringProperty, this) == false &&
          Utils.IsSet(Axis.AnnotationFormattingStringProperty, this.Axis))
      {
        this.FormattingString = this.Axis.AnnotationFormattingString;
      }

      if (this.ActualUseSeriesColor()) // if the Y Axis is not shared among multiple subseries, then apply the series color. 
      {
        // if Y axis is not shared by multiple series, use series color.
        Collection<Series> subSeries = this.Axis.Chart.RootSeries.GetSimpleSubSeries();
        Series singleUsedSeries = null;

        // The loop ends with a series only when exactly one sub-series uses this axis; a second
        // match resets it to null and stops.
        foreach (Series series in subSeries)
        {
          if (series.ActualYAxis == this.Axis)
          {
            if (singleUsedSeries == null)
            {
              singleUsedSeries = series;
            }
            else
            {
              singleUsedSeries = null;
              break;
            }
          }
        }

        if (singleUsedSeries != null)
        {
          this.FontBrush = new SolidColorBrush(singleUsedSeries.ActualColor);
        }
      }

      this.holdVisualBuild = false;
    }

    //
    // test if we should match the series color.  Only for Y axis and when the color is not overridden. 
    //
    private bool ActualUseSeriesColor()
    {
      // An explicit UseSeriesColor wins. An explicit FontBrush turns coloring off. Otherwise only
      // a secondary Y axis uses the series color.
      if (Utils.IsSet(AxisCoordinates.UseSeriesColorProperty, this))
      {
        return this.UseSeriesColor;
      }
      else if (Utils.IsSet(AxisCoordinates.FontBrushProperty, this))
      {
        return false;
      }
      else
      {
        return this.Axis.IsSecondaryYAxis; 
      }
    }

    //
    // Helper functions.
    //
    //
    private bool BuildVisualLevelFromAxisAnnotationScheme(AxisAnnotation axisAnnotation, int levelIndex, bool breakIfOverlapping)
    {
      // On a Y axis the range is reset from this annotation's label values before the labels are
      // positioned.
      if (this.AxisMapping.IsYAxis)
      {
        this.AdjustYAxisRangeUsingAnnotationValues();
      }

      Coordinates coordinates = axisAnnotation.ActualLabelCoordinates;

      // Copy formatting and style if present
      string mergeCells = null;
      // A level's formatting string, which falls back to the annotation's, is written into the
      // shared label coordinates. Later levels therefore overwrite earlier ones.
      if ((axisAnnotation.Levels != null) && (axisAnnotation.Levels.Count > levelIndex))
      {
        AxisAnnotationLevel level = axisAnnotation.Levels[levelIndex];

        if (string.IsNullOrEmpty(level.ActualFormattingString) == false)
        {
          coordinates.FormattingString = level.ActualFormattingString;
        }

        mergeCells = level.MergeCellsOnEqualProperty;
      }
      
      AxisCoordinateLevel levelCanvas = new AxisCoordinateLevel();
      Canvas canvasLine = new Canvas();

      // Place line canvases in parent in right order
      switch (this.AxisStackPanel.Position)
      {
        case AxisPosition.Bottom:
          this.localStackPanel.Children.Add(canvasLine);
          break;
        case AxisPosition.Top:
          this.localStackPanel.Children.Insert(0, canvasLine);
          break;
        case AxisPosition.Right:
          this.localStackPanel.Children.Add(canvasLine);
          break;
        case AxisPosition.Left:
          this.localStackPanel.Children.Insert(0, canvasLine);
          break;
      }

      bool b = levelCanvas.PopulateCanvas(canvasLine, this, coordinates, breakIfOverlapping, mergeCells);
      if (b)
      {
        return true;
      }
      
      // Remove ourselves if something failed...
      this.localStackPanel.Children.Remove(canvasLine);
      return false;
    }

    private bool BuildVisualFromCoordinates(Coordinates coordinates, bool breakIfOverlapping)
    {
      AxisCoordinateLevel levelCanvas = new AxisCoordinateLevel();
      Canvas canvasLine = new Canvas();

      this.localStackPanel.Children.Add(canvasLine);

      bool b = levelCanvas.PopulateCanvas(canvasLine, this, coordinates, breakIfOverlapping, null);

      if (b)
      {
        // User or generated coordinates are wrapped in a new AxisAnnotation so that
        // ActualAnnotation always describes the labels shown.
        this.Axis.ActualAnnotation = new AxisAnnotation(this.Axis) { LabelCoordinates = coordinates };
        this.ActualAxisAnnotation = this.Axis.ActualAnnotation;

        return true;
      }
      
      // Remove ourselves if something failed...
      this.localStackPanel.Children.Remove(canvasLine);
      return false;
    }

    private bool BuildVisualFromCoordinates(Coordinates coordinates)
    {
      // User-supplied and secondary-axis coordinates are drawn even when labels crowd each other,
      // because overlap is not checked.
      return this.BuildVisualFromCoordinates(coordinates, false);
    }

    internal void Dump(string title)
    {
    }
  }
}
