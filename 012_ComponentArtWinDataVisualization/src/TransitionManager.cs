using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;


namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Helper class for animated transitions.
	/// </summary>
    internal class TransitionManager
    {
        #region Auxiliary types and fields: TransitionState, TransitionStatus

        // Each state remembers everything needed for transition back or up

        private struct TransitionState
        {
            public ChartBase Chart;
            internal object DrillTarget
            {
                // TransitionState is a struct, so this setter only changes the copy it runs on.
                // Setting it through the CurrentDrillState field updates the stored state, but
                // setting it on a value read from Previous or popped from drillPath does not.
                get { return xCoordinate; }
                set 
                {
                    xCoordinate = value;
                    // A null target leaves DataPoint, the angles and DataPointRectangle at their
                    // earlier values. No nearest point is searched for.
                    if( xCoordinate != null )
                    {
                        // This is a linear nearest-point search on the ordinal X dimension. With
                        // logical X values 0, 1 and 2 and a target at 1.4, the distances are 1.4,
                        // 0.4 and 0.6, so the second point wins. On equal distances the strict <
                        // keeps the earlier point.
                        double distanceMin = double.MaxValue;
                        DataPoint = null;
                        // Series is null when the chart has no data series, so this line needs at
                        // least one series to be present.
                        Axis axis = Series.ActualXAxis;
                        DataDimension ordinalDimension = axis.AxisMapping.Dimension;
                        for (int i = 0; i < Series.DataPoints.Count; i++)
                        {
                            double distance = Math.Abs(ordinalDimension.Logical(Series.DataPoints[i].X) - ordinalDimension.Logical(xCoordinate));
                            if (distance < distanceMin)
                            {
                                distanceMin = distance;
                                DataPoint = Series.DataPoints[i];
                            }
                        }
                        // DataPoint stays null only when the series has no points. In that case
                        // the angles and the rectangle keep their earlier values.
                        if (DataPoint != null)
                        {
                            BeginAngle = Series.BeginPieDonutAngle;
                            EndAngle = Series.EndPieDonutAngle;
                            // PrepareForRendering runs before ActualAngle0 and ActualAngle1 are
                            // read, so the angles are current before they are copied.
                            DataPoint.PrepareForRendering();
                            DataPointAngle0 = DataPoint.ActualAngle0;
                            DataPointAngle1 = DataPoint.ActualAngle1;
                            if (SpecialCaseOfChart(DataPoint.Chart))
                            {
                                // A single bar series uses the bar's own device rectangle.
                                // MorphingBetweenSeriesAndRectangle later splits this rectangle
                                // into one slot per point.
                                DataPointRectangle = (DataPoint.Builder as DataPointBarVisualBuilder).DeviceRect();
                            }
                            else
                            {
                                // Other XY charts span the whole logical slot of the target, from
                                // LogicalMin to LogicalMax, across the full plot height, or the
                                // full plot width when the chart is horizontal.
                                double xMin = ordinalDimension.LogicalMin(xCoordinate);
                                double xMax = ordinalDimension.LogicalMax(xCoordinate);

                                double xMin2Device = axis.AxisMapping.Logical2Device(xMin);
                                double xMax2Device = axis.AxisMapping.Logical2Device(xMax);

                                if (!DataPoint.Chart.IsHorizontal)
                                {
                                    // vertical 
                                    DataPointRectangle = new Rect(xMin2Device, 0.0, xMax2Device - xMin2Device, DataPoint.Chart.CoordinatesMapping.Height);
                                }
                                else
                                {
                                    // horizontal
                                    DataPointRectangle = new Rect(0.0, xMin2Device, DataPoint.Chart.CoordinatesMapping.Width, xMax2Device - xMin2Device);
                                }
                            }
                        }
                    }
                }
            }

            public Series Series
            {
                // Only the first data series is used. Multi-series charts are handled through
                // their first series alone.
                get 
                {
                    if (Chart.DataSeries.Count == 0)
                    {
                        return null;
                    }
                    return Chart.DataSeries[0] as Series;
                }
            }
            public DataPoint DataPoint;
            object xCoordinate;

            public double BeginAngle;
            public double EndAngle;
            public double DataPointAngle0;
            public double DataPointAngle1;
            public Rect DataPointRectangle;

            public object DataSource;

            public Visibility DataPointAnnotationVisibility;
            public Visibility HighlightVisibility;
            public bool HighlightDataPointsOnHover;
            public bool EnableDataPointPopup;

            public bool EnableShadows;

            /// <summary>
            /// This snapshots the chart settings that EnterTransitionState overrides, so
            /// ExitTransitionState can restore them. DataSource is captured here, and DrillUpStep
            /// later reloads it from this state.
            /// </summary>
            public TransitionState(ChartBase chart)
            {
                Chart = chart;
                DataSource = Chart.InternalDataSource; 
                xCoordinate = null;
                BeginAngle = 0.0;
                // These are the defaults when the chart has no series; otherwise the series' pie
                // or donut angles replace them.
                EndAngle = 360.0;  // full circle
                DataPoint = null;
                DataPointRectangle = Rect.Empty;
                DataPointAngle0 = 0.0;
                DataPointAngle1 = 0.0;
                EnableShadows = Chart.EnableShadows;
                // When a canvas is missing, Visible is recorded, so nothing is hidden on restore.
                DataPointAnnotationVisibility = Chart.DataPointAnnotationCanvas != null ? Chart.DataPointAnnotationCanvas.Visibility : Visibility.Visible;
                HighlightVisibility = this.Chart.HighlightCanvas != null ? this.Chart.HighlightCanvas.Visibility : Visibility.Visible;
                HighlightDataPointsOnHover = Chart.HighlightDataPointOnHover;
                EnableDataPointPopup = Chart.EnableDataPointPopup;

                if (Series != null)
                {
                    BeginAngle = Series.BeginPieDonutAngle;
                    EndAngle = Series.EndPieDonutAngle;
                }
            }
            /// <summary>
            /// This turns off shadows, annotations, highlight, hover and popups while the animation
            /// plays. The matching ExitTransitionState must run on a state captured before this
            /// call, or the disabled values would be restored.
            /// </summary>
            public void EnterTransitionState()
            {
                Chart.Trace("EnterTransitionState");
                Chart.EnableShadows = false;
                if (Chart.DataPointAnnotationCanvas != null)
                {
                    Chart.DataPointAnnotationCanvas.Visibility = Visibility.Collapsed;
                }
                if (Chart.HighlightCanvas != null)
                {
                    Chart.HighlightCanvas.Visibility = Visibility.Collapsed;
                }
                Chart.HighlightDataPointOnHover = false;
                Chart.HideAllPopupsNow();
                Chart.EnableDataPointPopup = false;
            }
            public void ExitTransitionState()
            {
                Chart.Trace("ExitTransitionState");
                Chart.EnableShadows = EnableShadows;
                if (Chart.DataPointAnnotationCanvas != null)
                {
                    Chart.DataPointAnnotationCanvas.Visibility = DataPointAnnotationVisibility;
                }
                if (Chart.HighlightCanvas != null)
                {
                    Chart.HighlightCanvas.Visibility = HighlightVisibility;
                }
                Chart.HighlightDataPointOnHover = HighlightDataPointsOnHover;
                Chart.EnableDataPointPopup = EnableDataPointPopup;
            }
        }

        private enum TransitionStatus
        {
            Ready,

            /// <summary>
            /// The states run in order: Step1 animation, then waiting for or processing the data
            /// source, then a layout pass, then the Step2 animation, then back to Ready. Each
            /// handler checks the current value before it acts.
            /// </summary>
            DrillTransitionStep1,           // Half-drill - playing the first time-step animation
            DrillWaitingForDataSource,      // Waiting for DataSource to be set explicitly
            DrillProcessingDataSource,      // In the middle of Layout cycle
            DrillTransitionStep2,           // Half-drill - playing the second time-step animation

            BackTransitionStep1,            // Half-drill back - playing the first time-step animation
            BackWaitingForDataSource,       // Waiting for DataSource to be set from the informer
            BackProcessingDataSource,       // In the middle of Layout cycle
            BackTransitionStep2             // Half-drill back - playing the second time-step animation
        }

        #endregion

        #region Public: constructor, drill down, drill up

        #region TransitionManager Events

		/// <summary>
		/// Occurs when Transition is completed animating
		/// </summary>
        public event EventHandler TransitionCompleted;

		/// <summary>
		/// Occurs when Drill step is completed animating
		/// </summary>
        public event EventHandler<DrillDownEventArgs> DrillStepCompleted;
		
		/// <summary>
		/// Occurs when Back step is completed animating
		/// </summary>
        public event EventHandler BackStepCompleted;

        #endregion

        private Stack<TransitionState> drillPath = new Stack<TransitionState>();

        /// <summary>
        /// Initializes a new instance of the TransitionManager class.
        /// </summary>
		/// <param name="chart">
		/// The chart.
		/// </param>
        public TransitionManager(ChartBase chart)
		{
            // The chart is captured before any drill starts, so the top-level settings and data
            // source can be restored when drilling back.
            this.CurrentDrillState = new TransitionState(chart);
		    // CustomDrawing marks the end of a layout pass. During a ProcessingDataSource state it
		    // starts the second animation half.
		    chart.CustomDrawing += this.HandleLayoutUpdated;
		    this.chart = chart;

            // Each duration is split into two halves, one for each animation step. With the
            // defaults, a drill runs 0.5 s plus 0.5 s and a back step runs 2.5 s plus 2.5 s.
            DrillDownTransitionDuration = TimeSpan.FromSeconds(1.0);
            DrillBackTransitionDuration = TimeSpan.FromSeconds(5.0);
		}

		/// <summary>
		/// Transition manager status
		/// </summary>
        private TransitionStatus TransitionStep
		{
			get { return this.transitionStep; }
			set
			{
                this.Trace(" ---> [" + value + "]");
                this.transitionStep = value;
			}
		}

		/// <summary>
		/// Drill down transition duration
		/// </summary>
        public TimeSpan DrillDownTransitionDuration { get; set; }

        /// <summary>
		/// Back transition duration
		/// </summary>
        public TimeSpan DrillBackTransitionDuration { get; set; }

        private TimeSpan DrillHalfDuration
        {
            get { return TimeSpan.FromSeconds(this.DrillDownTransitionDuration.TotalSeconds * 0.5); }
        }

        private TimeSpan BackHalfDuration
        {
            get { return TimeSpan.FromSeconds(this.DrillBackTransitionDuration.TotalSeconds * 0.5); }
        }

        private Rect CurentDataPointRect
        {
            get { return this.CurrentDrillState.DataPointRectangle; }
        }

        private object DrillTarget
        {
            get { return this.CurrentDrillState.DrillTarget; }
        }
           
		/// <summary>
		/// Gets or sets Transition manager data source
		/// </summary>
        public object DataSource
        {
            get { return this.dataSource; }
            set { this.HandleDataSourceSet(value); }
        }

		/// <summary>
		/// Initiates the drill down transition.
		/// </summary>
		/// <param name="drillTarget">
		/// The drill target.
		/// </param>
        public void BeginDrillDown(object drillTarget)
        {
            // Drill requests made while a transition is running are dropped without notice.
            if (TransitionStep != TransitionStatus.Ready)
            {
                return;
            }
            this.Trace(">>>>>>>>> BeginDrillDown @ " + drillTarget.ToString());
            // This assignment must come before GetFadeOutAnimator, because the animators read
            // DrillTarget, DataPoint and DataPointRectangle from this state.
            this.CurrentDrillState.DrillTarget = drillTarget;

            this.GetFadeOutAnimator();
            this.CurrentDrillState.EnterTransitionState();

            TransitionStep = TransitionStatus.DrillTransitionStep1;
            if (this.fadeOutAnimator != null)
            {
                this.fadeOutAnimator.Animate(this.DrillHalfDuration);
            }
            else
            {
                OnAnimationCompleted();     // this cannot happen (bar and pie always have animators)
            }
        }

		/// <summary>
		/// Initiates the drill up transition.
		/// </summary>
		/// <param name="numberOfStepsBack">
		/// The number of drill up steps.
		/// </param>
		/// <returns>
		/// True on success.
		/// </returns>
        public virtual bool BeginDrillUp(int numberOfStepsBack)
        {
            this.Trace("<<<<<<<< BeginDrillUp(" + numberOfStepsBack + ")");

            // A data source delivered during an earlier back transition is discarded, so it cannot
            // override the restored level.
            this.savedDataSource = null;
            // The request is clamped to the stack depth. For example, asking for 5 steps with 2
            // states stacked does 2 steps. Zero or negative values do nothing and still return
            // true.
            numberOfStepsBack = Math.Min(numberOfStepsBack, this.drillPath.Count);
            if (numberOfStepsBack <= 0)
            {
                return true;
            }
            // One step starts now. The rest are chained from
            // BackTransitionStep2_AnimationCompleted, one per completed step.
            this.numberOfRemainingStepsBack = numberOfStepsBack - 1;

            // Then drill back a single step
            
            return this.DrillUpStep();
        }

		/// <summary>
		/// Initiates single drill up step.
		/// </summary>
		/// <returns>
		/// True on success;False on failure.
		/// </returns>
        public virtual bool BeginDrillUp()
        {
            this.TraceEnter("BeginDrillUp()");
            this.savedDataSource = null;
            this.numberOfRemainingStepsBack = 0;
            bool retVal = DrillUpStep();
            this.chart.TraceExit("BeginDrillUp");
            return retVal;
        }

        #endregion


        #region Helpers

        internal void GetFadeOutAnimator()
        {            
            if (this.fadeOutAnimator != null)
            {
                // The handler is detached from the previous animator first, so a stale animator
                // that completes later cannot advance the state machine.
                this.fadeOutAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                // For XY charts, every point outside the target's X range is faded. Pie and bar
                // charts fade the other data points by color instead.
                this.fadeOutAnimator = new XRangeOpacityAnimator(this.chart, this.DrillTarget, this.DrillTarget, false);
            }
            else
            {
                // this works for pie and bar, but the effect for pie is not too good (functional, but not pretty)
                this.fadeOutAnimator = this.DataPointFadeAnimator(false); 
            }
            this.fadeOutAnimator.Completed += this.HandleAnimationCompleted;
        }

		/// <summary>
		/// Raises the animation completed event.
		/// </summary>
        private void OnAnimationCompleted()
        {
            this.Trace("OnAnimationCompleted()");
            switch (this.TransitionStep)
            {
                case TransitionStatus.DrillTransitionStep1:
                    this.DrillTransitionStep1_AnimationCompleted();
                    break;
                case TransitionStatus.DrillTransitionStep2:
                    this.DrillTransitionStep2_AnimationCompleted();
                    break;
                case TransitionStatus.BackTransitionStep1:
                    this.BackTransitionStep1_AnimationCompleted();
                    break;
                case TransitionStatus.BackTransitionStep2:
                    this.BackTransitionStep2_AnimationCompleted();
                    break;
            }
        }

        private void DrillTransitionStep1_AnimationCompleted()
        {
            // If the data source arrived during the fade-out, it is applied now. Otherwise the
            // manager waits for the DataSource setter.
            if (this.dataSource != null)
            {
                this.TransitionStep = TransitionStatus.DrillProcessingDataSource;
                this.chart.SetDataSource(this.dataSource);
                // The stored value is cleared so the next transition does not reuse it.
                this.dataSource = null;
            }
            else
            {   
                this.TransitionStep = TransitionStatus.DrillWaitingForDataSource;
            }
        }

        private void DrillTransitionStep2_AnimationCompleted()
        {
            this.CurrentDrillState.ExitTransitionState();

            this.TransitionStep = TransitionStatus.Ready;
            // Next deliver the event to the content that 
            // owns the manager
            if( this.DrillStepCompleted != null )
            {
                DrillStepCompleted( this, new DrillDownEventArgs( DrillTarget ) );
            }
            // The event and layout update run before the state is pushed, while CurrentDrillState
            // still holds this drill's target and rectangle.
            this.chart.UpdateLayout();

            // push the current drill state to drill really back
            this.drillPath.Push(this.CurrentDrillState);

            // start another transition state
            this.CurrentDrillState = new TransitionState(this.chart);

            // Last fire off the transition was completed event
            // notifying the view if necessary
            if( this.TransitionCompleted != null )
            {
                this.TransitionCompleted(this, EventArgs.Empty);
            }
        }

        private void DrillTransitionStep1_SetDataSource(object dataSource)
        {
            // Any value other than null should be used just once after 
            // the drill transition step1
            if (this.dataSource == null)
            {
                this.dataSource = dataSource;
            }
        }

        private void DrillWaitingForDataSource_SetDataSource(object data)
        {
            if (data == null)
            {
                return;
            }
            this.TransitionStep = TransitionStatus.DrillProcessingDataSource;
            this.ReportDataSource(data);
            this.chart.SetDataSource(data);
        }

        private void DrillProcessingDataSource_LayoutCompleted()
        {
            this.TransitionStep = TransitionStatus.DrillTransitionStep2;
            this.GetDrillMorpherAnimator();
            this.drillMorpherAnimator.Animate(this.DrillHalfDuration);
        }

        private void GetDrillMorpherAnimator()
        {
            if (this.drillMorpherAnimator != null)
            {
                this.drillMorpherAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                // Drilling in expands the picture from the drilled point's rectangle to the full
                // plot area.
                this.drillMorpherAnimator = this.MorphingBetweenSeriesAndRectangle(this.CurrentDrillState.Series, this.CurentDataPointRect, false);
            }
            else
            {
                PieDonutAngleAnimator animator = new PieDonutAngleAnimator();
                // A pie grows from the drilled slice's angles to the full begin and end angles of
                // the series.
                animator.BeginAngleFrom = this.CurrentDrillState.DataPointAngle0;
                animator.BeginAngleTo = this.CurrentDrillState.BeginAngle;
                animator.EndAngleFrom = this.CurrentDrillState.DataPointAngle1;
                animator.EndAngleTo = this.CurrentDrillState.EndAngle;
                animator.Series = this.CurrentDrillState.Series;

                this.drillMorpherAnimator = animator;
            }
            this.drillMorpherAnimator.Completed += this.HandleAnimationCompleted;
        }

        private void DrillFinish()
        {
            this.Trace("DrillFinish()");

            this.CurrentDrillState.ExitTransitionState();

            this.TransitionStep = TransitionStatus.Ready;
            // Next deliver the event to the content that 
            // owns the manager
            if (this.DrillStepCompleted != null)
            {
                DrillStepCompleted(this, new DrillDownEventArgs(DrillTarget));
            }
            this.chart.UpdateLayout();

            // push the current drill state to drill really back
            this.drillPath.Push(this.CurrentDrillState);

            // start another transition state
            this.CurrentDrillState = new TransitionState(this.chart);

            // Last fire off the transition was completed event
            // notifying the view if necessary
            if (this.TransitionCompleted != null)
            {
                this.TransitionCompleted(this, EventArgs.Empty);
            }
        }

        private bool DrillUpStep()
        {
            // A back request is refused while another transition runs or when there is nothing to
            // step back to.
            if (this.TransitionStep != TransitionStatus.Ready || this.drillPath.Count <= 0)
            {
                return false;
            }
            this.TraceEnter("DrillUpStep()");
            // The current level's settings are saved by this state and disabled for the back
            // animation.
            this.CurrentDrillState.EnterTransitionState();

            this.GetBackMorpherAnimator();

            this.TransitionStep = TransitionStatus.BackTransitionStep1;
            if (this.backMorpherAnimator != null)
            {
                this.backMorpherAnimator.Animate(this.BackHalfDuration);
            }
            else
            {
                this.Trace("BackMorpherAnimator is null !!!!!!!");
                this.OnAnimationCompleted();    // this should not happen (bar and pie always have animators)
            }

            // when steping back by more than one step for each StepBack() call
            // the chart will ask for the data only 
            // when the last, actual step is done !!!

            // Don't change the numberOfRemainingStepsBack;
            // it is set in the BeginDrillUp(int drillBackSteps)
            if( this.numberOfRemainingStepsBack == 0 )
            {
                // set the saved data source in the previous drill state
                if( this.savedDataSource != null )
                {
                    // The state is popped, changed and pushed again because Stack<T> of a struct
                    // returns a copy, and changing Peek() would be lost.
                    TransitionState prev = this.drillPath.Pop();
                    this.Trace("TransitionManager.DrillUpStep(): The cashed data source " + ChartBase.ToString(prev.DataSource) + " replaced by saved " + ChartBase.ToString(this.savedDataSource));
                    prev.DataSource = this.savedDataSource;
                    this.drillPath.Push(prev);
                    this.savedDataSource = null;
                }
            }
            // The animation runs first and is only then given the data source of the level it
            // returns to. Step1 completion applies it.
            this.dataSource = this.Previous.DataSource;
            this.TraceExit("DrillUpStep()");
            return true;
        }

        private void GetBackMorpherAnimator()
        {
            if (this.backMorpherAnimator != null)
            {
                this.backMorpherAnimator.Completed -= this.HandleAnimationCompleted;
            }
            
            if (IsXYChart())
            {
                // Stepping back collapses the whole area into the rectangle of the point that was
                // drilled on the previous level.
                this.backMorpherAnimator = this.MorphingBetweenSeriesAndRectangle(this.CurrentDrillState.Series, this.Previous.DataPointRectangle, true);
            }
            else
            {
                PieDonutAngleAnimator animator = new PieDonutAngleAnimator();

                // A pie shrinks from the full angles to the previous slice's angles.
                animator.BeginAngleFrom = this.CurrentDrillState.BeginAngle;
                animator.BeginAngleTo = this.Previous.DataPointAngle0;
                animator.EndAngleFrom = this.CurrentDrillState.EndAngle;
                animator.EndAngleTo = this.Previous.DataPointAngle1;
                animator.Series = this.CurrentDrillState.Series;

                this.backMorpherAnimator = animator;
            }
            this.backMorpherAnimator.Completed += this.HandleAnimationCompleted;
        }

        private void BackTransitionStep1_AnimationCompleted()
        {
            this.Trace("BackTransitionStep1_AnimationCompleted()");
            this.ReportDataSource(this.dataSource);
            // process the data source
            this.TransitionStep = TransitionStatus.BackProcessingDataSource;
            // The data source is cleared after it is applied. Layout completion then triggers the
            // fade-in.
            this.chart.SetDataSource(this.dataSource);
            this.dataSource = null;
        }

        private void BackProcessingDataSource_LayoutCompleted()
        {
            this.Trace("BackProcessingDataSource_LayoutCompleted()");
            this.GetBackFadeInAnimator();
            this.TransitionStep = TransitionStatus.BackTransitionStep2;
            if (this.fadeInAnimator != null)
            {
                this.fadeInAnimator.Animate(this.BackHalfDuration);
            }
            else
            {
                this.Trace("BackFadeInAnimator not created !!!!!!!!!");
                this.OnAnimationCompleted();    // this should not happen (bar and pie always have animators)
            }
        }

        private void GetBackFadeInAnimator()
        {
            if (this.fadeInAnimator != null)
            {
                this.fadeInAnimator.Completed -= this.HandleAnimationCompleted;
            }

            if (IsXYChart())
            {
                this.fadeInAnimator = new XRangeOpacityAnimator(this.chart, this.Previous.DrillTarget, this.Previous.DrillTarget,  true);
            }
            else
            {
                // for the pies, make the pie angles those of the back ranges
                PieChart pie = this.Previous.Series.OwningChart as PieChart;
                // The previous pie's begin and end angles are restored before the fade-in, so it
                // reappears with its earlier span.
                pie.StartingAngle = this.Previous.BeginAngle;
                pie.EndingAngle = this.Previous.EndAngle;
                this.fadeInAnimator = this.DataPointFadeAnimator(true);
            }
            this.fadeInAnimator.Completed += this.HandleAnimationCompleted;
        }

		/// <summary>
		/// Gets whether the chart is cartesian or not.
		/// </summary>
		/// <returns>True if the chart is cartesian.</returns>
        private bool IsXYChart()
        {
            // We can drill into different series kinds, but not
            // yet into different chart kinds.
            return this.chart.RootSeries.GetChartCategory() == ChartCategory.XYChart;
        }

        private void BackTransitionStep2_AnimationCompleted()
        {
            this.Trace("BackTransitionStep2_AnimationCompleted() >>>>>>>>");
            // The popped state becomes current, and its saved settings from before the drill are
            // restored.
            this.CurrentDrillState = this.drillPath.Pop();
            this.CurrentDrillState.ExitTransitionState();
            this.TransitionStep = TransitionStatus.Ready;
            // Next deliver the event to the content that 
            // owns the manager
            if (this.BackStepCompleted != null)
            {
                this.BackStepCompleted(this, EventArgs.Empty);
            }

            // Chained steps fire BackStepCompleted for each level, but TransitionCompleted fires
            // only after the last one.
            if( this.numberOfRemainingStepsBack > 0 )
            {
                this.numberOfRemainingStepsBack--;
                this.DrillUpStep();
            }
            else
            {
                // Recover the cached data source, if this is necessary
                if( this.savedDataSource != null && chart.InternalDataSource != this.savedDataSource)
                {
                    chart.InternalDataSource = this.savedDataSource;
                }
                this.savedDataSource = null;

                // Last fire off the transition was completed event
                // notifying the view if necessary
                if( this.TransitionCompleted != null )
                {
                    this.TransitionCompleted(this, EventArgs.Empty);
                }
            }
        }

        object savedDataSource;

        private void HandleDataSourceSet(object value)
        {
            this.Trace("TransitionManager.DataSource = " + ChartBase.ToString(value));
            if( value != null )
            {
                // When the DataSource is given in arbitrary time, but not
                // within the DrillDownResponse call
                switch( TransitionStep )
                {
                    // Sources set during processing or Step2 are ignored. States that are not
                    // listed, which are the back states, keep the value for the next back step.
                    case  TransitionStatus.DrillProcessingDataSource:
                        // the DrillDown event has already been fired off and the 
                        // data source delivered; the new data source already
                        // in the DataContext of the view.
                        break;
                    case  TransitionStatus.DrillTransitionStep2:
                        // it's too late to change the data source. 
                        break;
                    case  TransitionStatus.DrillWaitingForDataSource:
                        this.DrillWaitingForDataSource_SetDataSource(value);
                        break;
                    case  TransitionStatus.DrillTransitionStep1:
                        this.DrillTransitionStep1_SetDataSource(value);
                        break;
                    case  TransitionStatus.Ready:
                        // DataSource set delayed - while in Ready state!
                        this.Trace("DataSource '" + ChartBase.ToString(value) + "' passed back to the chart");
                        // Outside a transition the value goes straight to the chart.
                        chart.SetDataSource(value);
                        this.dataSource = null;
                        break;
                    default:
                        // this is needed only for drill back data source
                        Trace("DataSource saved for future use");
                        this.savedDataSource = value;
                        break;
                }
            }
        }

        private TransitionState Previous
        {
            // Peek throws when drillPath is empty. Callers reach this only after DrillUpStep has
            // checked the count or while a back transition is running.
            get { return this.drillPath.Peek(); }
        }

        ChartBase chart;
        object dataSource;
        TransitionStatus transitionStep;
        TransitionState CurrentDrillState; // done _during_ entirely the event propagation from drill down / up event initiation to data arrival (will be saved or used for creating a new one). Contains last current state variables.
        int numberOfRemainingStepsBack;
        Animator fadeOutAnimator;
        Animator drillMorpherAnimator;
        Animator backMorpherAnimator;
        Animator fadeInAnimator;

        private void DumpDataPoints( Series series, string p )
        {
            foreach( DataPoint point in series.DataPoints )
            {
            } 
        }

        #region Animations

		/// <summary>
		/// Creates an animator fading the data points other than the drill data point.
		/// </summary>
		/// <param name="fadeIn">
		/// whether or not it's a fade in.
		/// </param>
		/// <returns>
		/// A color animator.
		/// </returns>
        private Animator DataPointFadeAnimator(bool fadeIn)
        {
            // Fade-out targets the current level. Fade-in targets the level being returned to,
            // which is still on the stack.
            TransitionState state = fadeIn ? this.Previous : this.CurrentDrillState;
            DataPoint drillDataPoint = state.DataPoint;
            Series series = state.Series; // definitely not a multiseries
            if( series == null )
            {
                return null;
            }

            CompositeAnimator retVal = new CompositeAnimator();
            for (int i = 0; i < series.DataPoints.Count; i++)
            {
                // Points are matched by X with Equals, so every point that shares the drilled X
                // value stays unfaded.
                if (!series.DataPoints[i].X.Equals(drillDataPoint.X))
                {
                    ColorAnimator animator = new ColorAnimator();
                    animator.TargetObject = series.DataPoints[i];
                    animator.TargetProperty = "Color";
                    Color color = series.DataPoints[i].ActualColor;
                    if (fadeIn)
                    {
                        // Alpha 1 rather than 0 keeps each point barely visible, with the same RGB
                        // value, so only the alpha changes.
                        animator.From = Color.FromArgb(1, color.R, color.G, color.B);
                        animator.To = color;
                    }
                    else // fade out
                    {
                        animator.From = color;
                        animator.To = Color.FromArgb(1, color.R, color.G, color.B);
                    }
                    retVal.Add(animator);
                }
            }
            return retVal;
        }

        internal Animator MorphingBetweenSeriesAndRectangle(Series series, Rect rect, bool collapsing)
        {
            if (SpecialCaseOfChart(this.chart))
            {
                CompositeAnimator result = new CompositeAnimator();
                series.OwningChart.CenterCanvas.OpacityMask = null;
                // Each bar is given its own slot inside the rectangle. For example, a rectangle at
                // X=100 with width 60 and 3 points gives slots at 100, 120 and 140, each 19 wide,
                // with at least 1 pixel always kept.
                int count = series.DataPoints.Count;
                for (int i = 0; i < count; i++)
                {
                    DataPoint dp = series.DataPoints[i];
                    DataPointBarStretchAnimator animator = new DataPointBarStretchAnimator(dp);
                    // this is incredibly ugly !!! but it works!
                    Rect subrect = new Rect(rect.X + i * rect.Width / count,
                            rect.Y, Math.Max(1.0, rect.Width / count - 1.0), rect.Height);
                    // Collapsing stretches the bars into the slots; expanding grows them out of
                    // the slots. The other end of each animator is left at its default.
                    if (collapsing)
                    {
                        animator.ToRect = subrect;
                    }
                    else
                    {
                        animator.FromRect = subrect;
                    }
                    result.Add(animator);
                }
                return result;
            }
            StretchAnimator stretchAnimator = new StretchAnimator();
            Rect wholeArea = new Rect(0.0, 0.0, this.chart.CoordinatesMapping.Width, this.chart.CoordinatesMapping.Height);
            if (collapsing)
            {
                stretchAnimator.FromRect = wholeArea;
                stretchAnimator.ToRect = rect;

                // Only the collapsing direction sets From and To on the stretch animator.
                stretchAnimator.From = 0;
                stretchAnimator.To = 1;
            }
            else
            {
                stretchAnimator.FromRect = rect;
                stretchAnimator.ToRect = wholeArea;
            }

            stretchAnimator.TargetObject = this.chart.CenterCanvas;

            return stretchAnimator;
        }

        private static bool SpecialCaseOfChart(ChartBase chart)
        {
            // A chart counts as the bar case only when it has exactly one series, that series is
            // an XY series, and it is a bar kind.
            return chart.DataSeries.Count == 1
                && chart.DataSeries[0] is Series
                && ((Series)chart.DataSeries[0]).GetChartCategory() == ChartCategory.XYChart
                && ((Series)chart.DataSeries[0]).IsBarKind;
        }
        #endregion
        #region Event Handlers and Animation Creation

        #region Drill down, drill up

        private void HandleLayoutUpdated(object sender, EventArgs e)
        {
            this.Trace("HandleLayoutUpdated()");

            switch (this.TransitionStep)
            {
                case TransitionStatus.DrillProcessingDataSource:
                    this.DrillProcessingDataSource_LayoutCompleted();
                    break;
                case TransitionStatus.BackProcessingDataSource:
                    this.BackProcessingDataSource_LayoutCompleted();
                    break;
            }
        }

        private void HandleAnimationCompleted(object sender, EventArgs e)
        {
            this.Trace("HandleAnimationCompleted()");
            this.OnAnimationCompleted();
        }

        #endregion

        #endregion

        #region Diagnostics

		/// <summary>
		/// Dumps the status to the chart trace log.
		/// </summary>
		/// <param name="dataSource">The data.</param>
		[System.Diagnostics.Conditional("TRACE")]
        private void ReportDataSource(object dataSource)
        {
            if ( dataSource == null)
            {
                this.Trace("   NULL");
                return;
            }

            ICollection collection = dataSource as ICollection;
            if( collection != null )
            {
                this.Trace("   Number of points = " + collection.Count);
            }
            else
            {
                this.Trace("   " + dataSource.ToString());            
            }
        }

		/// <summary>
		/// Writes a message to the trace log.
		/// </summary>
		/// <param name="message">
		/// The message to trace.
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
        private void Trace(string message)
        {
            this.chart.Trace("[" + this.TransitionStep + "] " + message);
        }

		/// <summary>
		/// Traces a message to the trace log, starts capturing nested traces.
		/// </summary>
		/// <param name="message">
		/// The message to trace.
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
        private void TraceEnter(string message)
        {
            this.chart.TraceEnter("[" + this.TransitionStep + "] " + message);
        }

		/// <summary>
		/// Traces a message to the trace log, stops capturing nested traces.
		/// </summary>
		/// <param name="message">
		/// The message to trace.
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
        private void TraceExit(string message)
        {
            this.chart.TraceExit("[" + this.TransitionStep + "] " + message);
        }
        #endregion

        #endregion
    }
}
