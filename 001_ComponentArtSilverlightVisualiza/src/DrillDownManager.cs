using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Silverlight.Visualization.Charting
{
  /// <summary>
  /// This class defines the basic functionality of a chart drill-down manager.
  /// The drill-down manager is in charge of interaction with the end-user 
  /// and morphing between two charts back and forth.  As part of the process, 
  /// it records the drill-down path of charts and restores them when 
  /// drilling back.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The <see cref="DrillDownManager" /> class does not generate actual 
  /// drill-down charts.  Instead, it relies on its subclass to providing 
  /// chart objects that are suitable for drilling.
  /// </para>
  /// <h3>Prerequisites</h3>
  /// <para>
  /// This documentation assumes that you are familiar with charting with 
  /// ComponentArt.Silverlight.Visualization.Charting.
  /// </para>
  /// <h3>Using DrillDownManager</h3>
  /// <para>
  /// Define a custom drilling manager as a subclass of the DrillDownManager 
  /// class and override <see cref="DrillDownManager.GetDrillChart(Chart,object)"/>.
  /// </para>
  /// <para>
  /// If the lower-level chart is available immediately, return it from 
  /// GetDrillChart.  If it has to be generated first, return null and call 
  /// <see cref="DrillDownManager.DrillChartReady(Chart)"/> once the chart 
  /// has been populated.
  /// </para>
  /// <code>
  ///     //-- C#
  ///     public class CustomDrillDownManager : DrillDownManager
  ///     {
  ///       public CustomDrillDownManager(Chart chart) : base(chart)
  ///       {
  ///         this.FadingDuration = TimeSpan.FromSeconds(1);
  ///         this.MorphingDuration = TimeSpan.FromSeconds(1);
  ///       }
  /// 
  ///       public override Chart GetDrillChart(Chart currentChart, object xCoordinate)
  ///       {
  ///         return this.CreateLowerLevelChart(xCoordinate);
  ///       }
  ///     }
  /// </code>
  /// </remarks>
  public abstract class DrillDownManager
  {
    /// <summary>
    /// Stores the current drill down state which represents the chart currently being drilled.
    /// </summary>
    private DrillDownState CurrentDrillState;

    /// <summary>
    /// Holds the states of the higher-level charts, with the direct parent of the current chart on
    /// top. Its count equals the current drill depth, so Back can only step up as many times as
    /// there are entries.
    /// </summary>
    private Stack<DrillDownState> drillPath = new Stack<DrillDownState>();

    Animator fadeOutAnimator;

    Animator drillMorpherAnimator;
    Animator backMorpherAnimator;
    Animator fadeInAnimation;

    CompositeAnimator drillCA;
    FadeInAnimator drillFAOld;
    FadeInAnimator drillFANew;
    PieDoughnutAngleAnimator drillAA;

    PieDoughnutAngleAnimator backAA;
    CompositeAnimator backCA;
    FadeInAnimator backFAOld;
    FadeInAnimator backFANew;

    bool newChartIsReady;
    Rect curentDataPointRect;

    /// <summary>
    /// The x-coordinate of the step in progress. It is passed to DrillStepCompleted, and during a
    /// back step it names the range of the parent chart to fade in.
    /// </summary>
    object curentXCoordinate;
    bool drillStep1FadeOutCompleted;

    /// <summary>
    /// Blocks overlapping transitions. Drill and Back set it, and each animation chain clears it at
    /// its last step or at any early exit. A call made while it is set returns false and does
    /// nothing.
    /// </summary>
    bool active;
    /// <summary>
    /// Counts the back steps still to run after the current one. The final back step of a chain
    /// checks it and calls Back again until it reaches zero.
    /// </summary>
    int numberOfRemainingBackSteps;

    /// <summary>
    /// Occurs after the user has clicked on a chart bar element which is expected to result in drilling.
    /// </summary>
    public event EventHandler<DrillDownEventArgs> DrillStepCompleted;

    /// <summary>
    /// Occurs after the user has clicked on background elements to drill back to the previous level chart.
    /// </summary>
    /// <remarks>
    /// In the case of a multi-step drill back (either through calling the <see cref="DrillDownManager.Back()"/> 
    /// method or through the drill-back user interface), the event is raised once after the 
    /// final drill-back step.
    /// </remarks>
    public event EventHandler BackStepCompleted;

    /// <summary>
    /// Occurs after the user has clicked on background elements to drill back to the previous level chart.
    /// </summary>
    /// <remarks>
    /// The event is raised in the case of a multi-step drill back (either through calling the 
    /// <see cref="DrillDownManager.Back()"/> method or through the drill-back user interface), after every 
    /// intermediate drill-back step.  The <see cref="DrillDownManager.BackStepCompleted"/> event is raised 
    /// after the final drill-back step.
    /// </remarks>
    public event EventHandler IntermediateBackStepCompleted;

    /// <summary>
    /// The current chart being shown.
    /// </summary>
    public Chart CurrentChart
    {
      get => this.CurrentDrillState.Chart;
    }

    /// <summary>
    /// Overriden in derived classes, this method should return the chart beneath the specified xCoordinate value.
    /// </summary>
    /// <param name="currentChart">The current chart from where to drill down. This parameter is the same as the <see cref="DrillDownManager.CurrentChart"/> property.</param>
    /// <param name="xCoordinate">The x-coordiate of the data point on <paramref name="currentChart"/> to drill into.</param>
    public abstract Chart GetDrillChart(Chart currentChart, object xCoordinate);

    /// <summary>
    /// Constructs a default chart drill-down manager
    /// </summary>
    public DrillDownManager()
    {
      // DrillDownState is a struct, so its field can be assigned without first constructing a
      // state. Drill, Back and DrillChartReady throw until SetInitialChart supplies a chart.
      this.CurrentDrillState.Chart = null;
      this.FadingDuration = TimeSpan.FromSeconds(1);
      this.MorphingDuration = TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// Constructs a chart drill-down manager with an initial chart
    /// </summary>
    /// <param name="chart"></param>
    public DrillDownManager(Chart chart)
    {
      this.CurrentDrillState = new DrillDownState(chart, null);
      this.FadingDuration = TimeSpan.FromSeconds(1);
      this.MorphingDuration = TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// Method to designate the initial chart that must correspond to the top of the drill-down stack.
    /// </summary>
    public void SetInitialChart(Chart chart)
    {
      this.CurrentDrillState = new DrillDownState(chart, null);
    }

    /// <summary>
    /// Gets or sets the duration of the pre-drill and post drill-back fading animations
    /// </summary>
    public TimeSpan FadingDuration { get; set; }

    /// <summary>
    /// Gets or sets the duration of the drill and drill-back morphing animations
    /// between the current chart and the adjacent series.
    /// </summary>
    public TimeSpan MorphingDuration { get; set; }

    /// <summary>
    /// Drills down to a new chart (lower-level).
    /// </summary>
    /// <remarks>
    /// Usually call by a visual response invoked by the user.
    /// </remarks>
    public virtual bool Drill(object xCoordinate)
    {
      if ( this.CurrentDrillState.Chart == null )
      {
        throw new Exception("Initial chart not set.");
      }

      if ( this.active )
      {
        return false;
      }

      this.active = true;

      if ( this.IsXYChart() )
      {
        this.DrillXYChart(xCoordinate);
      }
      else
      {
        this.DrillPieChart(xCoordinate);
      }
      return true;
    }

    /// <summary>
    /// This method should be called by derived classes when a drill chart is ready to display.
    /// </summary>
    /// <remarks>
    /// The passed in chart must contain valid data that corresponds to the x-coodinate provided in 
    /// <see cref="DrillDownManager.GetDrillChart(Chart,object)"/>
    /// </remarks>
    public void DrillChartReady(Chart newChart)
    {
      if ( this.CurrentDrillState.Chart == null )
      {
        throw new Exception("Initial chart not set.");
      }

      // Drill has already pushed the parent state, so at this point Previous is the parent of the
      // chart that has just arrived.
      this.CurrentDrillState = new DrillDownState(newChart, this.curentXCoordinate);
      this.newChartIsReady = true;

      if ( this.IsXYChart() )
      {
        // On an XY chart, step 2 needs both the fade-out to have finished and the new chart to be
        // ready. Whichever of the two happens second starts step 2. If the chart arrives while the
        // fade is still running, DrillStep1FadeOutCompleted starts it instead.
        if ( this.drillStep1FadeOutCompleted )
        {
          this.DrillStep2ActivateNewChart();
        }
      }
      else
      {
        // The pie path has no fade-out to wait for, so it goes straight on to the morph.
        this.DrillPieChartStep2RecreateNewChart();
      }
    }

    /// <summary>
    /// Drills back to the previous chart (higher-level).
    /// </summary>
    /// <remarks>
    /// Usually call by a visual response invoked by the user.
    /// If there is at least one lower-level chart (i.e., a chart has been drilled down to), calling
    /// this method will return the current chart to the previous one.
    /// </remarks>
    public virtual bool Back()
    {
      if ( this.CurrentDrillState.Chart == null )
      {
        throw new Exception("Initial chart not set.");
      }

      if ( this.active )
      {
        return false;
      }

      this.active = true;

      if ( IsXYChart() )
      {
        this.BackXYChart();
      }
      else
      {
        this.BackPieChart();
      }

      return true;
    }

    /// <summary>
    /// Drills back several steps on the drill down chart path.
    /// </summary>
    /// <param name="numberOfSteps">Number of chart drill-up steps to undertake</param>
    /// <remarks>
    /// Usually invoked through user interface code (e.g. a user going back a few steps in the
    /// drill-down chart path.  As many steps as there are charts on the drill down path
    /// stack will be traveled backwards.
    /// </remarks>
    public virtual bool Back(int numberOfSteps)
    {
      if ( this.CurrentDrillState.Chart == null )
      {
        throw new Exception("Initial chart not set.");
      }

      if ( this.active )
      {
        return false;
      }

      // Back runs one step now, and this field schedules the rest. For example, n = 3 leaves 2
      // remaining, giving three steps in total. Any n of 1 or less gives exactly one step.
      this.numberOfRemainingBackSteps = numberOfSteps - 1;

      // Back sets active itself, so that flag is left unset here.
      this.Back();

      return true;
    }

    bool IsXYChart()
    {
      return this.CurrentDrillState.Chart.RootSeries.GetChartCategory() == ChartCategory.XYChart;
    }

    DrillDownState Previous
    {
      // Peek throws on an empty stack. The back paths check Count before they use this property.
      get => this.drillPath.Peek();
    }

    void DrillPieChart(object xCoordinate)
    {
      this.curentXCoordinate = xCoordinate;
      // The state is pushed before GetDrillChart is called, so that Previous already refers to the
      // parent when the new chart comes back, whether it returns from this call or later through
      // DrillChartReady.
      this.drillPath.Push(this.CurrentDrillState);

      this.CurrentDrillState.EnterTransitionState();

      this.drillStep1FadeOutCompleted = false;
      // A null result means the chart will arrive later through DrillChartReady, which then
      // continues the chain.
      Chart nextChart = this.GetDrillChart(this.CurrentDrillState.Chart, xCoordinate);

      if ( nextChart != null )
      {
        this.CurrentDrillState = new DrillDownState(nextChart, this.curentXCoordinate);
        this.DrillPieChartStep2RecreateNewChart();
        this.newChartIsReady = true;
      }
    }

    void DrillPieChartStep2RecreateNewChart()
    {
      // Finds the parent slice nearest to the clicked x. Its actual angles become the new pie's
      // starting span, so the new chart appears to open out of that slice. If no slice is found,
      // the drill ends quietly.
      DataPoint dp = this.FindDataPoint(this.Previous.Chart, this.CurrentDrillState.XCoordinate);
      if ( dp == null )
      {
        this.active = false;
        return;
      }

      this.CurrentDrillState.EnterTransitionState();

      // The chart is kept collapsed while its angles are narrowed, so that its first visible
      // layout already shows the narrow span. LayoutUpdated then starts the cross-fade.
      this.CurrentDrillState.Chart.Visibility = Visibility.Collapsed;
      this.CurrentDrillState.Chart.EnableAnimation = false;

      this.CurrentDrillState.Chart.LayoutUpdated += DrillPieChartStep3FadeInNewChart;

      this.CurrentDrillState.Series.BeginPieDoughnutAngle = dp.ActualAngle0;
      this.CurrentDrillState.Series.EndPieDoughnutAngle = dp.ActualAngle1;
      try
      {
        // Any exception from UpdateVisual is swallowed, and the transition goes on regardless.
        this.CurrentDrillState.Series.UpdateVisual();
      }
      catch { }

      this.CurrentDrillState.Chart.Visibility = Visibility.Visible;
      AttachNewChart();
    }

    void DrillPieChartStep3FadeInNewChart(object sender, EventArgs e)
    {
      // LayoutUpdated fires repeatedly, so the handler unsubscribes itself to make the fade start
      // only once.
      this.CurrentDrillState.Chart.LayoutUpdated -= DrillPieChartStep3FadeInNewChart;

      this.drillCA = new CompositeAnimator();

      this.drillFAOld = new FadeInAnimator();
      this.drillFAOld.TargetObject = this.Previous.Chart;
      this.drillFAOld.From = 1;
      this.drillFAOld.To = 0;
      this.drillCA.Add(this.drillFAOld);

      this.drillFANew = new FadeInAnimator();
      this.drillFANew.TargetObject = this.CurrentDrillState.Chart;
      this.drillFANew.From = 0;
      this.drillFANew.To = 1;
      this.drillCA.Add(this.drillFANew);

      this.drillCA.Completed += DrillPieChartStep3OpenNewChart;
      this.drillCA.Animate(this.FadingDuration);
    }

    void DrillPieChartStep3OpenNewChart(object sender, EventArgs e)
    {
      this.Previous.Chart.Visibility = Visibility.Collapsed;
      this.CurrentDrillState.Chart.Visibility = Visibility.Visible;

      this.drillAA = new PieDoughnutAngleAnimator();
      this.drillAA.BeginAngleFrom = this.CurrentDrillState.Series.BeginPieDoughnutAngle;
      // BeginAngle and EndAngle were captured when the state was built, before the series was
      // narrowed. The animation therefore widens the pie back out to its full span.
      this.drillAA.BeginAngleTo = this.CurrentDrillState.BeginAngle;
      this.drillAA.EndAngleFrom = this.CurrentDrillState.Series.EndPieDoughnutAngle;
      this.drillAA.EndAngleTo = this.CurrentDrillState.EndAngle;
      this.drillAA.Series = this.CurrentDrillState.Series;
      this.drillAA.Completed += DrillStep4InvokeCompletedEvent;
      this.drillAA.Animate(this.MorphingDuration);
    }

    void BackPieChart()
    {
      // With nothing left on the path, the call only clears active. Back still returns true.
      if ( this.drillPath.Count <= 0 )
      {
        this.active = false;
        return;
      }

      // The parent slice is looked up by the x-coordinate stored with the current chart, the same
      // one the drill opened from.
      DataPoint dp = this.FindDataPoint(this.Previous.Chart, this.CurrentDrillState.XCoordinate);
      if ( dp == null )
      {
        this.active = false;
        return;
      }

      this.backAA = new PieDoughnutAngleAnimator();
      // This is the reverse of the drill morph: the current pie shrinks into the parent slice it
      // came from.
      this.backAA.BeginAngleFrom = this.CurrentDrillState.BeginAngle;
      this.backAA.BeginAngleTo = dp.ActualAngle0;
      this.backAA.EndAngleFrom = this.CurrentDrillState.EndAngle;
      this.backAA.EndAngleTo = dp.ActualAngle1;
      this.backAA.Series = this.CurrentDrillState.Series;
      this.backAA.Completed += BackPieChartStep2FadInBackChart;
      this.backAA.Animate(this.MorphingDuration);
    }

    void BackPieChartStep2FadInBackChart(object sender, EventArgs e)
    {
      this.Previous.Chart.Visibility = Visibility.Visible;

      this.backCA = new CompositeAnimator();

      this.backFAOld = new FadeInAnimator();
      this.backFAOld.TargetObject = this.Previous.Chart;
      this.backFAOld.From = 0;
      this.backFAOld.To = 1;
      this.backCA.Add(this.backFAOld);

      this.backFANew = new FadeInAnimator();
      this.backFANew.TargetObject = this.CurrentDrillState.Chart;
      this.backFANew.From = 1;
      this.backFANew.To = 0;
      this.backCA.Add(this.backFANew);

      this.backCA.Completed += BackPieChartStep3InvokeCompleted;
      this.backCA.Animate(this.FadingDuration);
    }

    void BackPieChartStep3InvokeCompleted(object sender, EventArgs e)
    {
      this.CurrentDrillState.Chart.Visibility = Visibility.Collapsed;

      this.CurrentDrillState.EnterTransitionState();
      // The leaving chart's series gets its full span back, so that if the same chart is drilled
      // into again, its captured angles are the original ones.
      this.CurrentDrillState.Series.BeginPieDoughnutAngle = this.CurrentDrillState.BeginAngle;
      this.CurrentDrillState.Series.EndPieDoughnutAngle = this.CurrentDrillState.EndAngle;

      // The pop waits until the animations have finished, because Previous has to refer to the
      // parent for the whole transition.
      this.CurrentDrillState = this.drillPath.Pop();
      this.CurrentDrillState.ExitTransitionState();

      if ( this.numberOfRemainingBackSteps > 0 )
      {
        if ( this.IntermediateBackStepCompleted != null )
        {
          this.IntermediateBackStepCompleted(this, EventArgs.Empty);
        }

        this.numberOfRemainingBackSteps--;
        // active is cleared before Back is called again; otherwise Back would see a transition in
        // progress and return false.
        this.active = false;
        this.Back();
      }
      else
      {
        if ( this.BackStepCompleted != null )
        {
          this.BackStepCompleted(this, EventArgs.Empty);
        }

        this.active = false;
      }
    }

    void DrillXYChart(object xCoordinate)
    {
      this.curentXCoordinate = xCoordinate;
      this.drillPath.Push(this.CurrentDrillState);

      this.CurrentDrillState.EnterTransitionState();
      // The morph rectangle is taken from the parent chart before GetDrillChart replaces
      // CurrentDrillState.
      this.curentDataPointRect = this.GetMorphingRect(this.CurrentDrillState.Chart, xCoordinate);

      this.fadeOutAnimator = new XRangeOpacityAnimator(this.CurrentDrillState.Chart, xCoordinate, xCoordinate, false);
      this.fadeOutAnimator.Completed += DrillStep1FadeOutCompleted;

      this.drillStep1FadeOutCompleted = false;
      Chart nextChart = this.GetDrillChart(this.CurrentDrillState.Chart, xCoordinate);

      if ( nextChart != null )
      {
        this.CurrentDrillState = new DrillDownState(nextChart, xCoordinate);
        this.newChartIsReady = true;
      }
      else
      {
        this.newChartIsReady = false;
      }

      // The fade starts only after GetDrillChart has run, so a chart that is returned at once is
      // already flagged as ready when the fade ends.
      this.fadeOutAnimator.Animate(this.FadingDuration);
    }

    void DrillStep1FadeOutCompleted(object sender, EventArgs e)
    {
      this.drillStep1FadeOutCompleted = true;

      if ( this.newChartIsReady )
      {
        this.DrillStep2ActivateNewChart();
      }
    }

    void DrillStep2ActivateNewChart()
    {
      // The new chart takes the parent's size, so the stretch runs over the same area.
      this.CurrentDrillState.Chart.Width = this.Previous.Chart.Width;
      this.CurrentDrillState.Chart.Height = this.Previous.Chart.Height;
      this.Previous.Chart.Visibility = Visibility.Collapsed;
      // The parent's overlays are restored while it is collapsed, ready for when it is shown again
      // on the way back.
      this.Previous.ExitTransitionState();

      AttachNewChart();
      this.CurrentDrillState.Chart.Visibility = Visibility.Visible;
      // The stretch has to wait for DataStructureCreated and then the next LayoutUpdated. Only
      // then does the new chart's plot area have measured sizes.
      this.CurrentDrillState.Chart.DataStructureCreated += DrillStep2BAttachLayoutUpdatedHandler;
    }

    void AttachNewChart()
    {
      this.CurrentDrillState.Chart.EnableAnimation = false;

      // A Panel host keeps every chart as a sibling, and the Contains check stops a chart from
      // being added twice. Single-content hosts swap their content instead. Any other parent
      // throws.
      if ( this.Previous.Chart.Parent is Panel )
      {
        var p = this.Previous.Chart.Parent as Panel;
        if ( !p.Children.Contains(this.CurrentDrillState.Chart) )
        {
          p.Children.Add(this.CurrentDrillState.Chart);
        }
      }
      else if ( this.Previous.Chart.Parent is ContentPresenter )
      {
        var p = this.Previous.Chart.Parent as ContentPresenter;
        p.Content = this.CurrentDrillState.Chart;
      }
      else if ( this.Previous.Chart.Parent is ContentControl )
      {
        var p = this.Previous.Chart.Parent as ContentControl;
        p.Content = this.CurrentDrillState.Chart;
      }
      else if ( this.Previous.Chart.Parent is Border )
      {
        var p = this.Previous.Chart.Parent as Border;
        p.Child = this.CurrentDrillState.Chart;
      }
      else if ( this.Previous.Chart.Parent is Popup )
      {
        var p = this.Previous.Chart.Parent as Popup;
        p.Child = this.CurrentDrillState.Chart;
      }
      else
      {
        throw new Exception("Parent of the drill-down chart must be a 'Panel', 'ContentPresenter', 'ContentControl', 'Border' or 'Popup' object");
      }
    }

    void DrillStep2BAttachLayoutUpdatedHandler(object sender, EventArgs e)
    {
      this.CurrentDrillState.Chart.DataStructureCreated -= DrillStep2BAttachLayoutUpdatedHandler;
      this.CurrentDrillState.Chart.LayoutUpdated += DrillStep3StretchNewChart;
    }

    void DrillStep3StretchNewChart(object sender, EventArgs e)
    {
      this.CurrentDrillState.Chart.LayoutUpdated -= DrillStep3StretchNewChart;

      this.CurrentDrillState.EnterTransitionState();
      this.drillMorpherAnimator = MorphingBetweenSeriesAndRectangle(this.CurrentDrillState.Chart, this.curentDataPointRect, false);
      this.drillMorpherAnimator.Completed += DrillStep4InvokeCompletedEvent;
      this.drillMorpherAnimator.Animate(this.MorphingDuration);
    }

    void DrillStep4InvokeCompletedEvent(object sender, EventArgs e)
    {
      this.CurrentDrillState.ExitTransitionState();

      if ( this.DrillStepCompleted != null )
      {
        this.DrillStepCompleted(this, new DrillDownEventArgs(this.curentXCoordinate));
      }

      // This runs after the handlers, so any layout they change is applied before the next drill
      // or back is accepted.
      this.CurrentDrillState.Chart.UpdateLayout();
      this.active = false;
    }


    void BackXYChart()
    {
      if ( this.drillPath.Count <= 0 )
      {
        this.active = false;
        return;
      }

      this.CurrentDrillState.EnterTransitionState();
      // The target rectangle is measured on the parent chart, at the x-coordinate the current
      // chart was drilled from.
      this.curentDataPointRect = this.GetMorphingRect(this.Previous.Chart, this.CurrentDrillState.XCoordinate);
      this.backMorpherAnimator = MorphingBetweenSeriesAndRectangle(this.CurrentDrillState.Chart, this.curentDataPointRect, true);
      this.backMorpherAnimator.Completed += BackStep2ActivateBackChart;
      this.backMorpherAnimator.Animate(this.MorphingDuration);
    }

    void BackStep2ActivateBackChart(object sender, EventArgs e)
    {
      this.CurrentDrillState.EnterTransitionState();

      this.CurrentDrillState.Chart.Visibility = Visibility.Collapsed;
      // The coordinate is saved before the pop, so the fade-in knows which range of the parent to
      // bring back.
      this.curentXCoordinate = this.CurrentDrillState.XCoordinate;
      this.CurrentDrillState = this.drillPath.Pop();
      this.CurrentDrillState.Chart.Visibility = Visibility.Visible;

      this.CurrentDrillState.ExitTransitionState();

      // The fade waits for the parent's layout, because it was only just made visible.
      this.CurrentDrillState.Chart.LayoutUpdated += BackStep3FadeInBackChart;
    }

    void BackStep3FadeInBackChart(object sender, EventArgs e)
    {
      this.CurrentDrillState.Chart.LayoutUpdated -= BackStep3FadeInBackChart;

      this.CurrentDrillState.EnterTransitionState();
      this.fadeInAnimation = new XRangeOpacityAnimator(this.CurrentDrillState.Chart, this.curentXCoordinate, this.curentXCoordinate, true);
      this.fadeInAnimation.Completed += BackStep4InvokeCompletedEvent;
      this.fadeInAnimation.Animate(this.FadingDuration);
    }

    void BackStep4InvokeCompletedEvent(object sender, EventArgs e)
    {
      this.CurrentDrillState.ExitTransitionState();

      if ( this.numberOfRemainingBackSteps > 0 )
      {
        if ( this.IntermediateBackStepCompleted != null )
        {
          this.IntermediateBackStepCompleted(this, EventArgs.Empty);
        }

        this.numberOfRemainingBackSteps--;
        this.active = false;
        this.Back();
      }
      else
      {
        if ( this.BackStepCompleted != null )
        {
          this.BackStepCompleted(this, EventArgs.Empty);
        }

        this.active = false;
      }
    }

    internal DataPoint FindDataPoint(Chart curentChart, object xCoordinate)
    {
      var s = curentChart.DataSeries[0] as Series;
      if ( s == null ) { this.active = false; return null; }

      try
      {
        // Picks the point with the smallest logical distance to xCoordinate, and keeps the first
        // point on a tie. An empty series returns null, and so does any exception raised here,
        // which also clears active.
        double minDelta = double.MaxValue;
        DataPoint dp = null;

        DataDimension dimension = curentChart.XAxis.Dimension;
        for ( int x = 0; x < s.DataPoints.Count; x++ )
        {
          double delta = Math.Abs(dimension.Logical(s.DataPoints[x].X) - dimension.Logical(xCoordinate));

          if ( delta < minDelta )
          {
            minDelta = delta;
            dp = s.DataPoints[x];
          }
        }

        return dp;
      }
      catch
      {
        this.active = false;
        return null;
      }
    }

    internal Rect GetMorphingRect(Chart curentChart, object xCoordinate)
    {
      // The rectangle used here is the clicked bar's own device rectangle, not a whole x-range
      // band.
      if ( SpecialCaseOfChart(curentChart) )
      {
        // Special case:
        // Most bar backgrounds are not transparent, but with a single series column
        // chart, the original chart area may comprises of many bars, this one in particular
        // have a bar on the x-axis hover.  In this case, don't use the general approach of 
        // morphing between the entire chart to the target bar because it will look awkward.
        // Instead, we need to treat every bar with the original chart area as a group to 
        // morph and construct.
        DataPoint singleDataPoint = this.FindDataPoint(curentChart, xCoordinate);
        Rect specialCaseSingleSeriesColumnChartRect = (singleDataPoint.Builder as DataPointBarVisualBuilder).DeviceRect();
        return specialCaseSingleSeriesColumnChartRect;
      }
      else
      {
        // The x-range band of the coordinate spans the whole plot height in a vertical chart, or
        // the whole plot width in a horizontal one.
        double min = curentChart.XAxis.Dimension.LogicalMin(xCoordinate);
        double max = curentChart.XAxis.Dimension.LogicalMax(xCoordinate);

        double v0 = curentChart.XAxis.Logical2Device(min);
        double v1 = curentChart.XAxis.Logical2Device(max);

        if ( curentChart.Orientation == System.Windows.Controls.Orientation.Vertical )
        {
          return new Rect(v0, 0, v1 - v0, curentChart.Coordinates.CenterCanvasHeight);
        }
        else
        {
          return new Rect(0, v0, curentChart.Coordinates.CenterCanvasWidth, v1 - v0);
        }
      }
    }

    internal static Animator MorphingBetweenSeriesAndRectangle(Chart chart, Rect rect, bool collapsing)
    {
      if ( SpecialCaseOfChart(chart) )
      {
        // Special case should be handled differently (see the code comments in
        // GetMorphingRect).  So here, we need to identify the rect for each data point
        // by dividng the chart into even sectors.

        var srcSeries = chart.DataSeries[0] as Series;
        var ca = new CompositeAnimator();

        int numberOfBars = srcSeries.DataPoints.Count;
        for ( int i = 0; i < numberOfBars; i++ )
        {
          var dp = srcSeries.DataPoints[i];
          var morpher = new DataPointBarStretchAnimator(dp);
          // The rectangle is split into even slots, one per bar. For example, width 300 with 10
          // bars gives slot i at X + 30i, 29 wide, which leaves a 1-pixel gap. The width never
          // falls below 1.
          var newRect = new Rect(rect.X + i * rect.Width / numberOfBars, rect.Y, Math.Max(1, (rect.Width / numberOfBars) - 1), rect.Height);

          // When collapsing, the bars shrink into the slots; when expanding, they grow out of
          // them.
          if ( collapsing )
          {
            morpher.ToRect = newRect;
          }
          else
          {
            morpher.FromRect = newRect;
          }
          ca.Add(morpher);
        }

        return ca;
      }
      else
      {
        var stretchAnimator = new StretchAnimator();

        // The full rectangle is the whole plot canvas. Collapsing goes from it to rect, and
        // expanding goes from rect to it.
        Rect fullRect = new Rect(0, 0,
            chart.Coordinates.CenterCanvas.ActualWidth,
            chart.Coordinates.CenterCanvas.ActualHeight);

        if ( collapsing )
        {
          stretchAnimator.FromRect = fullRect;
          stretchAnimator.ToRect = rect;
        }
        else
        {
          stretchAnimator.FromRect = rect;
          stretchAnimator.ToRect = fullRect;
        }
        stretchAnimator.TargetObject = chart.Coordinates.CenterCanvas;
        return stretchAnimator;
      }
    }

    static bool SpecialCaseOfChart(Chart chart)
    {
      // True only for a chart with a single bar-kind XY series. This decides between morphing per
      // bar and stretching the whole canvas.
      return chart.DataSeries.Count == 1 &&
        chart.DataSeries[0] is Series &&
        (chart.DataSeries[0] as Series).GetChartCategory() == ChartCategory.XYChart &&
        (chart.DataSeries[0] as Series).IsBarKind;
    }

    private struct DrillDownState
    {
      public Chart Chart;
      public object XCoordinate;

      // Used to support mutli-level DrillDownPieChart.

      public double BeginAngle;
      public double EndAngle;

      public Visibility ShadowVisibility;
      public Visibility DataPointAnnotationVisibility;
      public Visibility HighlightVisibility;

      public bool HighlightDataPointsOnHover;
      public bool EnableDataPointPopup;

      /// <summary>
      /// Captures the chart's angles and overlay settings when the state is built, so that
      /// ExitTransitionState can restore them later. A first series that is not a Series defaults
      /// to 0 and 360.
      /// </summary>
      public DrillDownState(Chart chart, object xCoordinate)
      {
        this.Chart = chart;
        this.XCoordinate = xCoordinate;

        Series s = chart.DataSeries[0] as Series;
        if ( s != null )
        {
          BeginAngle = s.BeginPieDoughnutAngle;
          EndAngle = s.EndPieDoughnutAngle;
        }
        else
        {
          BeginAngle = 0;
          EndAngle = 360;
        }

        this.ShadowVisibility = this.Chart.ShadowCanvas != null ? this.Chart.ShadowCanvas.Visibility : Visibility.Visible;
        this.DataPointAnnotationVisibility = this.Chart.DataPointAnnotationCanvas != null ? this.Chart.DataPointAnnotationCanvas.Visibility : Visibility.Visible;
        this.HighlightVisibility = this.Chart.Coordinates != null && this.Chart.Coordinates.HighlightCanvas != null ? this.Chart.Coordinates.HighlightCanvas.Visibility : Visibility.Visible;

        this.HighlightDataPointsOnHover = this.Chart.HighlightDataPointOnHover;
        this.EnableDataPointPopup = this.Chart.EnableDataPointPopup;
      }

      /// <remarks>
      /// The first data series of the chart, if it is of type Series.
      /// </remarks>
      public Series Series
      {
        get => this.Chart.DataSeries[0] as Series;
      }

      /// <summary>
      /// Hides the shadows, annotations and highlights, and turns off hover and popups, so that
      /// none of them show or respond during the animations.
      /// </summary>
      public void EnterTransitionState()
      {
        if ( this.Chart.ShadowCanvas != null ) { this.Chart.ShadowCanvas.Visibility = Visibility.Collapsed; }
        if ( this.Chart.DataPointAnnotationCanvas != null ) { this.Chart.DataPointAnnotationCanvas.Visibility = Visibility.Collapsed; }
        if ( this.Chart.Coordinates != null && this.Chart.Coordinates.HighlightCanvas != null ) { this.Chart.Coordinates.HighlightCanvas.Visibility = Visibility.Collapsed; }

        this.Chart.HighlightDataPointOnHover = false;
        this.Chart.EnableDataPointPopup = false;
      }

      public void ExitTransitionState()
      {
        if ( this.Chart.ShadowCanvas != null ) { this.Chart.ShadowCanvas.Visibility = this.ShadowVisibility; }
        if ( this.Chart.DataPointAnnotationCanvas != null ) { this.Chart.DataPointAnnotationCanvas.Visibility = this.DataPointAnnotationVisibility; }
        if ( this.Chart.Coordinates != null && this.Chart.Coordinates.HighlightCanvas != null ) { this.Chart.Coordinates.HighlightCanvas.Visibility = this.HighlightVisibility; }

        this.Chart.HighlightDataPointOnHover = this.HighlightDataPointsOnHover;
        this.Chart.EnableDataPointPopup = this.EnableDataPointPopup;
      }
    }
  }
}
