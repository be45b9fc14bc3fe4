/*
 * Runs the animated drill-down and drill-up transitions of a chart as a state machine driven by
 * three inputs: animation completion, the chart's CustomDrawing callback after it renders a new
 * data source, and data sources pushed in through the DataSource setter. A drill down fades out
 * everything except the chosen X range or slice, waits for and loads the child data, then expands
 * the new series out of the chosen point's rectangle or angles. A drill up reverses this, using a
 * stack of TransitionState snapshots that hold each level's data source, geometry and chart
 * settings. Every public entry point does nothing unless the manager is Ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Only one transition runs at a time; transitionStep decides how each callback is handled, so
    /// callers must not start a new drill until TransitionCompleted or the step events have fired.
    /// </summary>
    internal class TransitionManager
    {
        #region Types, Events...

        // Transition 
        enum TransitionStatus
        {
            /// <summary>
            /// A drill runs Step1, then WaitingForDataSource only if no source arrived during the
            /// fade-out, then ProcessingDataSource, Step2 and back to Ready; the back sequence
            /// never waits because its source is taken from the stored history.
            /// </summary>
            Ready,  
            DrillTransitionStep1,
            DrillWaitingForDataSource,
            DrillProcessingDataSource,
            DrillTransitionStep2,
            BackTransitionStep1,
            BackWaitingForDataSource,
            BackProcessingDataSource,
            BackTransitionStep2
        }

        // Event delclarations
        public event EventHandler TransitionCompleted;
        /// <summary>
        /// DrillStepCompleted fires once per finished drill down and carries the drill target;
        /// BackStepCompleted fires for each level popped, while TransitionCompleted fires only
        /// after a whole drill down or a whole multi-level drill up.
        /// </summary>
        public event EventHandler<DrillDownEventArgs> DrillStepCompleted;
        public event EventHandler BackStepCompleted;

        #endregion

        #region Fields

        /// <summary>
        /// A value type, so a copy returned by Peek or assigned to a local does not change the
        /// stacked entry; DrillUpStep has to pop and push to replace a field.
        /// </summary>
        private struct TransitionState
        {
            /// <summary>
            /// Every snapshot refers to the same chart, so members that read through Chart always
            /// see the chart's current content, not the content at snapshot time.
            /// </summary>
            public Chart Chart;
            private object xCoordinate;                         // XRange selected Data Point X coordinate
            public DataPoint DataPoint;                          // Selected data point 
            public double BeginAngle, EndAngle;                 // Pie/doughnut original series range angles 
            public double DataPointAngle0, DataPointAngle1;     // Selected DP angles 
            public Rect DataPointRectangle;                // Selected DP Rectangle in the chart device coordinates 
            public object DataSource;
            public Visibility DataPointAnnotationVisibility;
            public Visibility HighlightVisibility;
            public bool HighlightDataPointsOnHover;
            public bool EnableDataPointPopup;
            public bool EnableShadows;

            /// <summary>
            /// Captures the chart's current data source and display settings so that
            /// ExitTransitionState can later put them back; angles default to the full 0 to 360
            /// range when the chart has no series.
            /// </summary>
            public TransitionState(Chart chart)
            {
                this.Chart = chart;

                DataSource = this.Chart.InternalDataSource;
                xCoordinate = null;
                BeginAngle = 0;
                EndAngle = 360;
                DataPoint = null;
                DataPointRectangle = Rect.Empty;
                DataPointAngle0 = 0;
                DataPointAngle1 = 0;
                EnableShadows = this.Chart.EnableShadows;
                DataPointAnnotationVisibility = this.Chart.DataPointAnnotationCanvas != null ? this.Chart.DataPointAnnotationCanvas.Visibility : Visibility.Visible;
                HighlightVisibility = (this.Chart.Coordinates != null && this.Chart.Coordinates.HighlightCanvas != null) ?
                    this.Chart.Coordinates.HighlightCanvas.Visibility : Visibility.Visible;
                HighlightDataPointsOnHover = this.Chart.HighlightDataPointOnHover;
                EnableDataPointPopup = this.Chart.EnableDataPointPopup;

                // Overrides the 0/360 defaults with the actual angles of the first series, so a
                // partial pie keeps its own span.
                if (this.Series != null)
                {
                    BeginAngle = this.Series.BeginPieDoughnutAngle;
                    EndAngle = this.Series.EndPieDoughnutAngle;
                }
            }
            
            /// <summary>
            /// Read live from the chart rather than stored, so on any snapshot, Previous included,
            /// it returns the chart's current first series, or null when it has none or it is not a
            /// Series.
            /// </summary>
            public Series Series
            {
                get
                {
                    if (Chart.DataSeries.Count == 0)
                        return null;

                    return Chart.DataSeries[0] as Series;
                }
            }

            /// <summary>
            /// The setter picks the data point whose logical X is nearest the target; for example,
            /// with points at logical 0, 1 and 2 and a target at 1.4, the distances are 1.4, 0.4
            /// and 0.6, so point 1 is chosen.
            /// </summary>
            internal object DrillTarget
            {
                get
                {
                    return xCoordinate;
                }
                set
                {
                    xCoordinate = value;

                    if (xCoordinate != null)
                    {
                        double oldDistance = double.MaxValue;

                        DataPoint = null;

                        Axis axis = Series.XAxis;
                        DataDimension dim = axis.Dimension;

                        // The strict less-than keeps the first point on ties.
                        for (int i = 0; i < Series.DataPoints.Count; i++)
                        {
                            double dist = System.Math.Abs(dim.Logical(Series.DataPoints[i].X) - dim.Logical(xCoordinate));

                            if (dist < oldDistance)
                            {
                                oldDistance = dist;
                                DataPoint = Series.DataPoints[i];
                            }
                        }

                        // With no data points DataPoint stays null, and the angles and rectangle
                        // keep their earlier values.
                        if (DataPoint != null)
                        {
                            BeginAngle = Series.BeginPieDoughnutAngle;
                            EndAngle = Series.EndPieDoughnutAngle;

                            DataPoint.PrepareForRendering();

                            DataPointAngle0 = DataPoint.ActualAngle0;
                            DataPointAngle1 = DataPoint.ActualAngle1;

                            // A single rectangle-kind series takes the bar's own device rectangle;
                            // every other case builds a band covering the target's X range.
                            if (SpecialCaseOfChart(DataPoint.Chart))
                                DataPointRectangle = (DataPoint.Builder as DataPointBarVisualBuilder).DeviceRect();
                            else
                            {
                                // The target's logical range is mapped to device units; a
                                // horizontal chart gets a vertical band across the full canvas
                                // height, and a vertical chart gets a horizontal band across the
                                // full width.
                                double xmin = dim.LogicalMin(xCoordinate);
                                double xmax = dim.LogicalMax(xCoordinate);
                                double left = axis.Logical2Device(xmin);
                                double right = axis.Logical2Device(xmax);

                                if (DataPoint.Chart.Orientation == System.Windows.Controls.Orientation.Horizontal)
                                    DataPointRectangle = new Rect(left, 0, right - left, DataPoint.Chart.Coordinates.CenterCanvasHeight);
                                else
                                    DataPointRectangle = new Rect(0, left, DataPoint.Chart.Coordinates.CenterCanvasWidth, right - left);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Turns off shadows, annotations, highlight, hover highlighting and popups for the
            /// length of the animation; the values captured by the constructor are what
            /// ExitTransitionState restores.
            /// </summary>
            public void EnterTransitionState()
            {
                Chart.Trace("EnterTransitionState");
                Chart.EnableShadows = false;

                if (Chart.DataPointAnnotationCanvas != null)
                    Chart.DataPointAnnotationCanvas.Visibility = Visibility.Collapsed;

                if (Chart.Coordinates != null && Chart.Coordinates.HighlightCanvas != null)
                    Chart.Coordinates.HighlightCanvas.Visibility = Visibility.Collapsed;

                Chart.HighlightDataPointOnHover = false;
                Chart.EnableDataPointPopup = false;
            }

            /// <summary>
            /// Restores the values captured when this snapshot was built, not the values present
            /// when EnterTransitionState ran.
            /// </summary>
            public void ExitTransitionState()
            {
                Chart.Trace("ExitTransitionState");

                Chart.EnableShadows = EnableShadows;

                if (Chart.DataPointAnnotationCanvas != null)
                    Chart.DataPointAnnotationCanvas.Visibility = DataPointAnnotationVisibility;

                if (Chart.Coordinates != null && Chart.Coordinates.HighlightCanvas != null)
                    Chart.Coordinates.HighlightCanvas.Visibility = HighlightVisibility;

                Chart.HighlightDataPointOnHover = HighlightDataPointsOnHover;
                Chart.EnableDataPointPopup = EnableDataPointPopup;
            }
        }

        /// <summary>
        /// One entry per completed drill level; the top entry is the level a drill up returns to.
        /// </summary>
        Stack<TransitionState> drillPath = new Stack<TransitionState>();
        Chart chart;                         // link to the chart
        /// <summary>
        /// During a drill it holds a source that arrived while fading out until the fade ends;
        /// during a drill up it holds the previous level's source until the first back animation
        /// completes.
        /// </summary>
        object dataSource = null;           // data source to be given to the chart at the end of the current step
        /// <summary>
        /// Any source that arrives during a back sequence overwrites this, so the last one wins.
        /// </summary>
        object savedDataSource = null;      // data source to be used after a buck-up action
        TransitionStatus transitionStep;
        /// <summary>
        /// Counts the levels still to pop after the current back step; each completed back step
        /// starts the next while it is above zero.
        /// </summary>
        int numberOfRemainingStepsBack;
        Animator fadeOutAnimator;
        Animator drillMorpherAnimator;
        Animator backMorpherAnimator;
        Animator fadeInAnimator;
        /// <summary>
        /// Snapshot of the level now on screen; it is pushed when a drill completes and replaced by
        /// the popped entry when a drill up completes.
        /// </summary>
        TransitionState CurrentDrillState;

        #endregion

        #region Construction

        /// <summary>
        /// Subscribes to CustomDrawing so that a finished render of a new data source can move the
        /// state machine forward.
        /// </summary>
        public TransitionManager(Chart chart)
        {
            CurrentDrillState = new TransitionState(chart);

            chart.CustomDrawing += HandleLayoutUpdated;
            this.chart = chart;

            // With these defaults each drill half lasts 0.5 s and each back half lasts 2.5 s.
            DrillDownTransitionDuration = TimeSpan.FromSeconds(1.0);
            BackUpTransitionDuration = TimeSpan.FromSeconds(5.0);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every state change is traced, which records the sequence of steps taken.
        /// </summary>
        private TransitionStatus TransitionStep
        {
            get
            {
                return transitionStep;
            }
            set
            {
                // Trace for debug
                Trace(" ---> [" + value + "]");

                // the actual setter
                transitionStep = value;
            }
        }

        public TimeSpan DrillDownTransitionDuration { get; set; }
        public TimeSpan BackUpTransitionDuration { get; set; }

        /// <summary>
        /// Each half of the transition gets half the configured time, for example 1.0 s gives 0.5 s
        /// for the fade and 0.5 s for the morph.
        /// </summary>
        private TimeSpan DrillHalfDuration
        {
            get
            {
              return TimeSpan.FromSeconds(DrillDownTransitionDuration.TotalSeconds * 0.5);
            }
        }

        private TimeSpan BackHalfDuration
        {
            get
            {
                return TimeSpan.FromSeconds(BackUpTransitionDuration.TotalSeconds * 0.5);
            }
        }

        private Rect CurentDataPointRect
        {
            get
            {
                return CurrentDrillState.DataPointRectangle;
            }
        }

        private object DrillTarget
        {
            get
            {
                return CurrentDrillState.DrillTarget;
            }
        }

        // This setter is a callback triggered when the chart needs a new data source to display 
        public object DataSource
        {
            get 
            { 
                return dataSource; 
            }
            set 
            {
                HandleDataSourceSet(value);
            }
        }

        #endregion

        #region EventHandlers

        // 'Layout updated' means that the chart received a new data source 
        // and had completed rendering at a data point initial prositions 
        private void HandleLayoutUpdated(object sender, EventArgs e)
        {
            Trace("HandleLayoutUpdated()");

            // Renders in any other state, including ones that follow a source passed straight
            // through while Ready, are ignored.
            switch (TransitionStep)
            {
                case TransitionStatus.DrillProcessingDataSource:
                    DrillProcessingDataSource_LayoutCompleted();
                    break;

                case TransitionStatus.BackProcessingDataSource:
                    BackProcessingDataSource_LayoutCompleted();
                    break;
            }
        }

        // Animation phase is finished 
        private void HandleAnimationCompleted(object sender, EventArgs e)
        {
            Trace("HandleAnimationCompleted()");

            OnAnimationCompleted();
        }

        private void OnAnimationCompleted()
        {
            Trace("OnAnimationCompleted()");

            // Only the four animated steps react; a completion that arrives in any other state is
            // dropped.
            switch (TransitionStep)
            {
                case TransitionStatus.DrillTransitionStep1:
                    DrillTransitionStep1_AnimationCompleted();
                    break;

                case TransitionStatus.DrillTransitionStep2:
                    DrillTransitionStep2_AnimationCompleted();
                    break;

                case TransitionStatus.BackTransitionStep1:
                    BackTransitionStep1_AnimationCompleted();
                    break;

                case TransitionStatus.BackTransitionStep2:
                    BackTransitionStep2_AnimationCompleted();
                    break;
            }
        }

        // A data source is given to the transition manager
        private void HandleDataSourceSet(object value)
        {
            Trace("TransitionManager.DataSource = " + Chart.ToString(value));

            // Null sources are ignored in every state, so null can never be forwarded to the chart
            // through this path.
            if (value != null)
            {
                switch (TransitionStep)
                {
                    // Outside a transition the manager is transparent and forwards the source at
                    // once.
                    case TransitionStatus.Ready:
                        // Just pass the data source to the chart 
                        Trace("DataSource '" + Chart.ToString(value) + "' passed back to the chart");
                        this.chart.SetDataSource(value);
                        this.dataSource = null;
                        break;

                    // Arrives while the fade-out is still running, so it is only stored here and
                    // applied when the fade completes.
                    case TransitionStatus.DrillTransitionStep1:
                        DrillTransitionStep1_SetDataSource(value);

                        break;

                    case TransitionStatus.DrillWaitingForDataSource:
                        DrillWaitingForDataSource_SetDataSource(value);
                        break;

                    // Sources arriving after the child data is already loading are discarded.
                    case TransitionStatus.DrillProcessingDataSource:
                    case TransitionStatus.DrillTransitionStep2:
                        // We can't set data source at that point
                        // it will be passed by the process handler
                        break;

                    // Sources arriving during a drill up are kept and applied when the sequence
                    // ends, so they are not overwritten by the history's restored source.
                    case TransitionStatus.BackTransitionStep1:
                    case TransitionStatus.BackWaitingForDataSource:
                    case TransitionStatus.BackProcessingDataSource:
                    case TransitionStatus.BackTransitionStep2:

                        // We save the data source to be restored 
                        // at the end of backing transition process 
                        savedDataSource = value;

                        Trace("DataSource saved for future use");
                        break;
                }
            }
        }

        #endregion

        #region Drilling 

        /// <summary>
        /// Decides between range-based opacity and stretch animators for XY charts and per-slice
        /// color and angle animators for pie and doughnut charts.
        /// </summary>
        private bool IsXYChart()
        {
            return this.chart.RootSeries.GetChartCategory() == ChartCategory.XYChart;
        }

        /// <summary>
        /// Stack.Peek throws on an empty stack; it is only reached after DrillUpStep has checked
        /// the count, or during a back sequence before the final pop.
        /// </summary>
        private TransitionState Previous
        {
            get
            {
                return drillPath.Peek();
            }
        }

        /// <summary>
        /// Starts the drill-down sequence; the data for the new level must be supplied afterwards
        /// through DataSource, either during the fade-out or after it.
        /// </summary>
        public void BeginDrillDown(object drillTarget)
        {
            if (TransitionStep != TransitionStatus.Ready)      // If a drill transition is already in progress, do nothing 
                return;

            Trace(">>>>>>>>> BeginDrillDown @ " + drillTarget.ToString());

            // The target must be set first, because it fills in DataPoint, the angles and the
            // rectangle, which the fade-out animator built next reads.
            CurrentDrillState.DrillTarget = drillTarget;

            // Get the first animation used in the sequence
            GetFadeOutAnimator();

            // Makes some chart settings changes on the chart to accelerate the rendering time 
            CurrentDrillState.EnterTransitionState();

            // <----- TransitionStep
            TransitionStep = TransitionStatus.DrillTransitionStep1;

            // Start the 'fade-out' animation
            if (fadeOutAnimator != null)
                fadeOutAnimator.Animate(DrillHalfDuration);
            else
                OnAnimationCompleted();
        }

        // The 'fade-out' animation is the first part of the Transition 
        internal void GetFadeOutAnimator()               // Has to be internal for testing only
        {
            // Detaches the handler from the previous animator so that a late completion from it
            // cannot advance the state machine.
            if (fadeOutAnimator != null)
            {
                fadeOutAnimator.Completed -= this.HandleAnimationCompleted;
            }

            // XY charts fade everything outside the target's X range; other charts fade every
            // slice except the selected one.
            if (IsXYChart())
            {
                fadeOutAnimator = new XRangeOpacityAnimator(chart, DrillTarget, DrillTarget, false);
            }
            else
            {
                fadeOutAnimator = DataPointFadeAnimator(false);
            }

            fadeOutAnimator.Completed += this.HandleAnimationCompleted;
        }

        /// <summary>
        /// If a source arrived during the fade it is loaded now and the render callback continues
        /// the sequence; otherwise the manager waits for DataSource to be set.
        /// </summary>
        void DrillTransitionStep1_AnimationCompleted()
        {
            if (dataSource != null)
            {
                // <----- TransitionStep
                TransitionStep = TransitionStatus.DrillProcessingDataSource;

                chart.SetDataSource(dataSource);
                dataSource = null;
            }
            else
            {
                // <----- TransitionStep
                TransitionStep = TransitionStatus.DrillWaitingForDataSource;
            }
        }

        /// <summary>
        /// Only the first source received during the fade is kept; later ones are ignored.
        /// </summary>
        void DrillTransitionStep1_SetDataSource(object dataSource)
        {
            // Set the data source to be used when the transition step 2 is completed
            // and rendering the new data source 
            if (this.dataSource == null)
                this.dataSource = dataSource;
        }

        /// <summary>
        /// The null check repeats the filter in HandleDataSourceSet; the state changes before
        /// SetDataSource so the render callback it causes is handled as processing.
        /// </summary>
        void DrillWaitingForDataSource_SetDataSource(object data)
        {
            if (data == null)
                return;

            // <----- TransitionStep
            TransitionStep = TransitionStatus.DrillProcessingDataSource;

            ReportDataSource(data);

            chart.SetDataSource(data); 
        }

        /// <summary>
        /// The chart has drawn the child data in its normal layout, so the morph can now start it
        /// from the selected point's shape.
        /// </summary>
        void DrillProcessingDataSource_LayoutCompleted()
        {
            // <----- TransitionStep
            TransitionStep = TransitionStatus.DrillTransitionStep2;

            // Prepare next animator object 
            GetDrillMorpherAnimator();

            // Start the 'reveal' animation, with the remained duration
            drillMorpherAnimator.Animate(DrillHalfDuration);
        }

        // The 'reveal' animation is the second part of the Transition 
        void DrillTransitionStep2_AnimationCompleted()
        {
            // Restore previous chart settings
            CurrentDrillState.ExitTransitionState();

            // <----- TransitionStep
            TransitionStep = TransitionStatus.Ready;

            // Send event 'HierarchicalDataTransitioned' 
            if (DrillStepCompleted != null)
                DrillStepCompleted(this, new DrillDownEventArgs(DrillTarget));

            // Redraw chart if something has been modified during the drill down action 
            // (for example the annotations)
            chart.UpdateLayout();

            // Push the completed 'from' state of the transition to the transition history 
            drillPath.Push(CurrentDrillState);

            // Prepare a clean state for the next transition step
            CurrentDrillState = new TransitionState(chart);

            // Send event 'TransitionCompleted' 
            if (TransitionCompleted != null)
                TransitionCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the expanding animator: for XY charts from the selected point's rectangle to the
        /// full canvas, and for pies from the selected slice's angles out to the full series span.
        /// </summary>
        private void GetDrillMorpherAnimator()
        {
            if (drillMorpherAnimator != null)
            {
                drillMorpherAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                drillMorpherAnimator = MorphingBetweenSeriesAndRectangle(CurrentDrillState.Series, CurentDataPointRect, false);
            }
            else
            {
                // Special case for Pie/Doughnut charts 

                PieDoughnutAngleAnimator animator = new PieDoughnutAngleAnimator();

                // For example, a slice from 90 to 150 degrees on a 0 to 360 pie grows the new
                // series from 90..150 to 0..360.
                animator.BeginAngleFrom = CurrentDrillState.DataPointAngle0;
                animator.BeginAngleTo = CurrentDrillState.BeginAngle;
                animator.EndAngleFrom = CurrentDrillState.DataPointAngle1;
                animator.EndAngleTo = CurrentDrillState.EndAngle;

                animator.Series = CurrentDrillState.Series;
                animator.EasingFunction = null;
                drillMorpherAnimator = animator;
            }

            drillMorpherAnimator.Completed += this.HandleAnimationCompleted;
        }

        #endregion

        #region Drilling up 

        /// <summary>
        /// The count is capped at the history depth, so asking for 5 steps with 2 stored levels
        /// pops 2, leaving 1 step remaining after the first; zero or less returns true and does
        /// nothing, and a busy manager returns false.
        /// </summary>
        public virtual bool BeginDrillUp(int numberOfStepsBack)
        {
            Trace("<<<<<<<< BeginDrillUp(" + numberOfStepsBack + ")");

            // Forget about the saved data source in the case 
            // the previous backing process has been interrupted 
            savedDataSource = null;

            numberOfStepsBack = Math.Min(numberOfStepsBack, drillPath.Count);

            if (numberOfStepsBack <= 0)
                return true;

            numberOfRemainingStepsBack = numberOfStepsBack - 1;

            return DrillUpStep();
        }

        /// <summary>
        /// Pops exactly one level; returns false if a transition is running or there is no history.
        /// </summary>
        public virtual bool BeginDrillUp()
        {
            TraceEnter("BeginDrillUp()");

            savedDataSource = null;
            numberOfRemainingStepsBack = 0;     // Only one step back

            bool done = DrillUpStep();

            chart.TraceExit("BeginDrillUp");

            return done;
        }

        /// <summary>
        /// Runs one level of drill up and returns false without changing anything if the manager is
        /// busy or the history is empty.
        /// </summary>
        private bool DrillUpStep()
        {
            if (TransitionStep != TransitionStatus.Ready || drillPath.Count <= 0)
                return false;

            TraceEnter("DrillUpStep()");

            // Makes some chart settings changes on the chart to accelerate the rendering time 
            CurrentDrillState.EnterTransitionState();

            // Get the first animator used in the sequence
            GetBackMorpherAnimator();

            // <----- TransitionStep
            TransitionStep = TransitionStatus.BackTransitionStep1;

            // With no animator the first step completes at once through the same dispatcher.
            if (backMorpherAnimator != null)
            {
                backMorpherAnimator.Animate(BackHalfDuration);
            }
            else
            {
                Trace("BackMorpherAnimator is null !!!!!!!");
                OnAnimationCompleted();
            }

            // On the last step, a source received during earlier back steps replaces the one
            // stored for the level being restored; because the entry is a struct copy, it is
            // written back by popping and pushing.
            if (numberOfRemainingStepsBack == 0 && savedDataSource != null)
            {
                TransitionState previous = Previous;
                Trace("TransitionManager.DrillUpStep(): The cashed data source " + Chart.ToString(previous.DataSource) + " replaced by saved " + Chart.ToString(savedDataSource));
                previous.DataSource = savedDataSource;    
                drillPath.Pop();
                drillPath.Push(previous);
                savedDataSource = null;
            }

            // The source of the level being returned to is loaded once the collapse animation
            // ends.
            dataSource = Previous.DataSource;

            TraceExit("DrillUpStep()");

            return true;
        }

        /// <summary>
        /// Builds the collapsing animator: for XY charts from the full canvas into the rectangle of
        /// the point that was drilled, and for pies from the current span back to that slice's
        /// angles.
        /// </summary>
        private void GetBackMorpherAnimator()
        {
            if (backMorpherAnimator != null)
            {
                backMorpherAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                backMorpherAnimator = MorphingBetweenSeriesAndRectangle(CurrentDrillState.Series, Previous.DataPointRectangle, true); 
            }
            else
            {
                // Special case for Pie/Doughnut charts 
                
                PieDoughnutAngleAnimator animator = new PieDoughnutAngleAnimator();

                // This mirrors the drill morph: the current span shrinks back to the angles the
                // drilled slice had on the parent level.
                animator.BeginAngleFrom = CurrentDrillState.BeginAngle;
                animator.BeginAngleTo = Previous.DataPointAngle0;
                animator.EndAngleFrom = CurrentDrillState.EndAngle;
                animator.EndAngleTo = Previous.DataPointAngle1;

                animator.Series = this.CurrentDrillState.Series;
                animator.EasingFunction = null;
                backMorpherAnimator = animator;
            }

            backMorpherAnimator.Completed += this.HandleAnimationCompleted;
        }

        #region TransitionStep1Backward

        /// <summary>
        /// Loads the parent level's data; the render callback that follows starts the fade-in.
        /// </summary>
        private void BackTransitionStep1_AnimationCompleted()
        {
            Trace("BackTransitionStep1_AnimationCompleted()");

            ReportDataSource(dataSource);

            // <----- TransitionStep
            TransitionStep = TransitionStatus.BackProcessingDataSource;

            // !!!!!!!!!! Data source retrieval may take a while : DB, SOAP, REST ...
            chart.SetDataSource(this.dataSource);
            // Cleared so that a later drill's fade-out does not find and load this stale source.
            this.dataSource = null;
        }

        /// <summary>
        /// Runs after the parent data has rendered and reveals its other points or slices again.
        /// </summary>
        void BackProcessingDataSource_LayoutCompleted()
        {
            Trace("BackProcessingDataSource_LayoutCompleted()");

            // obtain an animator depending of chart type 
            GetBackFadeInAnimator(); 

            TransitionStep = TransitionStatus.BackTransitionStep2;

            if (fadeInAnimator != null)
            {
                fadeInAnimator.Animate(BackHalfDuration);
            }
            else
            {
                Trace("BackFadeInAnimator not created !!!!!!!!!");
                OnAnimationCompleted();
            }
        }

        /// <summary>
        /// Fades back in what the drill faded out, using the previous level's target or selected
        /// slice.
        /// </summary>
        private void GetBackFadeInAnimator()
        {
            if (fadeInAnimator != null)
            {
                fadeInAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                fadeInAnimator = new XRangeOpacityAnimator(chart, Previous.DrillTarget, Previous.DrillTarget, true);
            }
            else
            {
                // Special case for Pie/Doughnut charts 

                TransitionState previous = Previous;

                // The stored angles of the level being restored are written to the chart's current
                // series, undoing the span change left by the collapse.
                previous.Series.BeginPieDoughnutAngle = Previous.BeginAngle; 
                Previous.Series.EndPieDoughnutAngle = Previous.EndAngle; 

                fadeInAnimator = DataPointFadeAnimator(true);
            }

            fadeInAnimator.Completed += this.HandleAnimationCompleted;
        }

        #endregion

        #region TransitionStep2Backward

        /// <summary>
        /// Ends one back level: the popped snapshot becomes current and the chart settings it
        /// captured are restored.
        /// </summary>
        private void BackTransitionStep2_AnimationCompleted()
        {
            Trace("BackTransitionStep2_AnimationCompleted() >>>>>>>>");

            // Restore the saved state (chart options, before the BackUp action)
            CurrentDrillState = drillPath.Pop();
            CurrentDrillState.ExitTransitionState();

            TransitionStep = TransitionStatus.Ready;

            // Notify : BackUp action completed 
            if (BackStepCompleted != null)
                BackStepCompleted(this, EventArgs.Empty);

            // Further levels run back to back with no data source request between them, because
            // each level's source comes from its stored snapshot.
            if (numberOfRemainingStepsBack > 0)
            {
                numberOfRemainingStepsBack--;
                DrillUpStep();
            }
            else
            {
                // A source received after the last step started is applied directly once all
                // levels are done.
                if (savedDataSource != null)
                {
                    chart.InternalDataSource = savedDataSource;
                    savedDataSource = null;
                }

                savedDataSource = null;

                // Notify : all the BackUp action completed 
                if (TransitionCompleted != null)
                    TransitionCompleted(this, EventArgs.Empty);
            }
        }

        #endregion
        #endregion

        #region AnimatorProvider

        #region special -purpose animators

        /// <summary>
        /// Builds one color animator per data point, skipping the selected one, on the current
        /// level for a fade-out or the previous level for a fade-in; returns null when there is no
        /// series.
        /// </summary>
        private Animator DataPointFadeAnimator(bool fadeIn)
        {
            TransitionState state = fadeIn ? Previous : CurrentDrillState;
            DataPoint ignoredDataPoint = state.DataPoint;
            Series series = state.Series;

            if (series == null)
                return null;

            CompositeAnimator compositeAnimator = new CompositeAnimator();

            for (int i = 0; i < series.DataPoints.Count; i++)
            {
                // Points are matched by X value, so every point sharing the selected point's X is
                // left untouched.
                if (series.DataPoints[i].X.Equals(ignoredDataPoint.X))
                    continue;

                ColorAnimator animator = new ColorAnimator();
                animator.EasingFunction = null;
                animator.TargetObject = series.DataPoints[i];
                animator.TargetProperty = "Color";

                Color color = series.DataPoints[i].ActualColor;

                // Alpha 1 out of 255 makes the point almost invisible while keeping its RGB, so
                // the fade changes only opacity.
                if (fadeIn)
                {
                    animator.From = Color.FromArgb(1, color.R, color.G, color.B);
                    animator.To = color;
                }
                else
                {
                    animator.From = color;
                    animator.To = Color.FromArgb(1, color.R, color.G, color.B);
                }

                compositeAnimator.Add(animator);
            }

            return compositeAnimator;
        }    

        #endregion

        #region main-purpose animator

        /// <summary>
        /// Animates between the full plot area and a rectangle; collapsing moves toward the
        /// rectangle and expanding starts from it.
        /// </summary>
        internal Animator MorphingBetweenSeriesAndRectangle(Series series, Rect rect, bool collapsing)
        {
            if (SpecialCaseOfChart(chart))
            {
                CompositeAnimator animator = new CompositeAnimator();

                int n = series.DataPoints.Count;

                for (int i = 0; i < n; i++)
                {
                    DataPoint dp = series.DataPoints[i];
                    DataPointBarStretchAnimator animator_i = new DataPointBarStretchAnimator(dp);

                    // Each bar gets an equal horizontal slice of the rectangle with a 1-unit gap;
                    // for example, X=100, Width=40 and 4 points give slices at 100, 110, 120 and
                    // 130, each 9 wide, and the width never drops below 1.
                    Rect seriesRect = new Rect(rect.X + i * rect.Width / n, rect.Y, Math.Max(1, rect.Width / n - 1), rect.Height);

                    if (collapsing)
                        animator_i.ToRect = seriesRect;
                    else    //expanding
                        animator_i.FromRect = seriesRect;

                    animator.Add(animator_i);
                }

                return animator;
            }
            else
            {
                // Generic XYChart (can be used for pie-doughnut too)
                StretchAnimator animator = new StretchAnimator();

                // The full center canvas, used as the expanded end of the stretch.
                Rect initialRect = new Rect(0, 0, chart.Coordinates.CenterCanvasWidth, chart.Coordinates.CenterCanvasHeight);

                // Only the collapsing direction also sets From 0 and To 1; the expanding direction
                // leaves them unset.
                if (collapsing)
                {
                    animator.FromRect = initialRect;
                    animator.ToRect = rect;
                    animator.From = 0;
                    animator.To = 1;
                }
                else    // expanding
                {
                    animator.FromRect = rect;
                    animator.ToRect = initialRect;
                }

                // stretch only the canvas containing the series 
                animator.TargetObject = chart.Coordinates.CenterCanvas;

                return animator;
            }
        }

        /// <summary>
        /// True only when the chart has exactly one series, that series is a Series and its actual
        /// kind is Rectangle; these bar charts are morphed bar by bar instead of by stretching the
        /// canvas.
        /// </summary>
        private static bool SpecialCaseOfChart(Chart chart)
        {
            if (chart.DataSeries.Count == 1 && chart.DataSeries[0] is Series &&
                chart.DataSeries[0].ActualChartKind == ChartKind.Rectangle)
            {
                return true;    // Single series rectangle chart 
            }
            return false;
        }

        #endregion
        #endregion

        #region Debugging 

        /// <summary>
        /// Writes the item count for collections, otherwise the source's ToString, to the trace.
        /// </summary>
        void ReportDataSource(object dataSource)
        {
            if (dataSource == null)
            {
                Trace("   NULL");
                return;
            }

            ICollection collection = dataSource as ICollection;

            if (collection != null)
            {
                Trace("   Number of points = " + collection.Count);
            }
            else
            {
                Trace("   " + dataSource.ToString());
            }
        }

        /// <summary>
        /// Each trace line is prefixed with the current step, so log lines can be matched to the
        /// state machine.
        /// </summary>
        void Trace(string message)
        {
            chart.Trace("[" + TransitionStep + "] " + message);
        }

        void TraceEnter(string message)
        {
            chart.TraceEnter("[" + TransitionStep + "] " + message);
        }

        void TraceExit(string message)
        {
            chart.TraceExit("[" + TransitionStep + "] " + message);
        }

        #endregion
    }
}
