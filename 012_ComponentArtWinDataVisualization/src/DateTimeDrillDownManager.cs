/*
 * Drives a chart's time drill-down from a KPI data source. When a data source is set, the full
 * time range becomes the window and the level list is read from its time context. Clicking a data
 * point narrows the window to the clicked node and moves one level finer. The Back and Home
 * commands move coarser again. Data, name and unit changes queue one deferred refresh that pushes
 * the items in the window into the named chart. The chart is looked up only once the element has
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using ComponentArt.Win.DataVisualization.Common;
using System.Windows.Threading;
using System.Collections;
using ComponentArt.Win.DataVisualization.Data;

namespace ComponentArt.Win.DataVisualization.Charting
{
	public class DateTimeDrillDownManager : FrameworkElement
	{
		private ChartBase chart;
		private TimeUnit currentTimeUnit;
		private TimeUnit[] timeLevels;
		private DateTime timeStart;
		private DateTime timeEnd;
		private IEnumerable chartDataSource;
		private bool outputInvalidated = false;

		public DateTimeDrillDownManager()
		{
			// Both commands share one enable test, so Home is enabled exactly when a single Back
			// step would be possible.
			this.Back = new ModelCommand( p => DrillUp(), p => CanDrillUp() );
			this.Home = new ModelCommand( p => DrillHome(), p => CanDrillUp() );
			// Waiting for Loaded lets FindName resolve the chart once this element sits in the
			// same name scope.
			this.Loaded += new RoutedEventHandler( DateTimeDrillDownManager_Loaded );
		}

		void DateTimeDrillDownManager_Loaded( object sender, RoutedEventArgs e )
		{
			ConnectToChart();
		}

		public static readonly DependencyProperty DataSourceProperty
			= DependencyProperty.Register( "DataSource",
				typeof( ComponentArt.Win.DataVisualization.Data.KPIData ),
				typeof( DateTimeDrillDownManager ),
				new PropertyMetadata( null, new PropertyChangedCallback( OnDataSourceChanged ) ) );

		public ComponentArt.Win.DataVisualization.Data.KPIData DataSource
		{
			get { return (ComponentArt.Win.DataVisualization.Data.KPIData)GetValue( DataSourceProperty ); }
			set { SetValue( DataSourceProperty, value ); }
		}

		private static void OnDataSourceChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			DateTimeDrillDownManager dm = (DateTimeDrillDownManager)o;
			ComponentArt.Win.DataVisualization.Data.KPIData input = e.NewValue as ComponentArt.Win.DataVisualization.Data.KPIData;
			// Null or empty input keeps the previous window and levels.
			if( input == null || input.Count == 0 ) return;

			TimeRange trange = input.InputDataTimeRange;
			if( trange == null ) return;

			// A new source resets the window to its whole input range. The current unit is kept.
			dm.timeStart = trange.Start;
			dm.timeEnd = trange.End;
			dm.GetTimeLevels();
			dm.InvalidateOutput();
		}

		public static readonly DependencyProperty TargetChartNameProperty
			= DependencyProperty.Register( "TargetChartName",
				typeof( string ), typeof( DateTimeDrillDownManager ),
				new PropertyMetadata( null, new PropertyChangedCallback( OnTargetChartNameChanged ) ) );

		public string TargetChartName
		{
			get { return (string)GetValue( TargetChartNameProperty ); }
			set { SetValue( TargetChartNameProperty, value ); }
		}

		private static void OnTargetChartNameChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			DateTimeDrillDownManager dm = (DateTimeDrillDownManager)o;
			dm.InvalidateOutput();
		}

		public static readonly DependencyProperty InitialTimeUnitProperty
			= DependencyProperty.Register( "InitialTimeUnit",
				typeof( TimeUnit ),
				typeof( DateTimeDrillDownManager ),
				new PropertyMetadata( TimeUnit.Undefined, new PropertyChangedCallback( OnInitialTimeUnitChanged ) ) );

		public TimeUnit InitialTimeUnit
		{
			get { return (TimeUnit)GetValue( InitialTimeUnitProperty ); }
			set { SetValue( InitialTimeUnitProperty, value ); }
		}

		private static void OnInitialTimeUnitChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
		{
			DateTimeDrillDownManager dm = (DateTimeDrillDownManager)o;
			// The current level restarts at the initial unit, so any drill position is discarded.
			dm.currentTimeUnit = (TimeUnit)e.NewValue;
			dm.InvalidateOutput();
		}

		public ModelCommand Back { get; private set; }
		public ModelCommand Home { get; private set; }

		public void DrillUp()
		{
            if (this.timeLevels == null) return;
            if (this.currentTimeUnit == this.InitialTimeUnit) return; // Can't drill up any more.
            // Starting at index 1 means the coarsest level never has a coarser level to step to. A
            // current unit missing from the list does nothing.
            for ( int i = 1; i < this.timeLevels.Length; ++i )
            {
				if( this.currentTimeUnit == this.timeLevels[i] )
				{
					this.currentTimeUnit = this.timeLevels[i-1];
					// Only the level and the chart change here. timeStart and timeEnd are not
					// touched.
					this.chart.BeginDrillUp();
                    this.Home.OnCanExecuteChanged();
					this.Back.OnCanExecuteChanged();
					return;
				}
            }
		}

		public void DrillHome()
		{
            if( this.timeLevels == null ) return;
            // This stays 0 unless InitialTimeUnit is found at or before the current level's index.
            int initialTimeLevel = 0;
			for ( int i = 1; i < this.timeLevels.Length; ++i )
			{
				if (InitialTimeUnit == timeLevels[i]) initialTimeLevel = i;

				if( this.currentTimeUnit == this.timeLevels[i] )
				{
					this.currentTimeUnit = InitialTimeUnit;
					// For example, with levels Year, Quarter, Month, Day, an initial unit of
					// Quarter and a current unit of Day, i reaches 3 with initialTimeLevel 1, so
					// the chart is told to step up 2 levels.
					this.chart.BeginDrillUp( i - initialTimeLevel );
                    this.Home.OnCanExecuteChanged();
					this.Back.OnCanExecuteChanged();
					return;
				}
			}
		}

		#region private methods

		private void InvalidateOutput()
		{
			// The flag coalesces several property changes in one pass into a single SetOutputData
			// call on the dispatcher queue.
			if( !this.outputInvalidated )
			{
				this.outputInvalidated = true;
				this.Dispatcher.BeginInvoke( (Action)( () => { this.SetOutputData(); } ) );
			}
		}

		//Determines if drill up can be performed.
		private bool CanDrillUp()
		{
			if( this.timeLevels == null ) return false; // There is no time levels defined.
			if( this.currentTimeUnit == this.InitialTimeUnit ) return false; // Can't drill up any more.

			// These are the same tests DrillUp makes, so the commands enable only when DrillUp
			// would change the level.
			for( int i = 1; i < this.timeLevels.Length; ++i )
			{
				if( this.currentTimeUnit == this.timeLevels[i] ) return true;
			}
			
			return false;
		}

		private void GetTimeLevels()
		{
			TimeUnitTypeConverter converter = new TimeUnitTypeConverter();
			// Levels is turned into a comma-separated string and parsed back entry by entry. The
			// list order is the drill order: drilling down moves to the next index and drilling up
			// to the previous one.
			string input = (string)converter.ConvertTo( null, System.Globalization.CultureInfo.CurrentCulture, DataSource.TimeContext.Levels, typeof( string ) );
			
			string[] entries = input.Split( ',' );
			this.timeLevels = new TimeUnit[entries.Length];

			for( int i = 0; i < entries.Length; ++i )
			{
				this.timeLevels[i] = (TimeUnit)converter.ConvertFrom( null, System.Globalization.CultureInfo.CurrentCulture, entries[i] );
			}
		}

		//Connects to the target chart specified by the TargetChartName proprety.
		private void ConnectToChart()
		{
			if( string.IsNullOrEmpty( TargetChartName ) ) throw new ExceptionWithContext( "The property 'TargetChartName' is not set", null, this );
			if( chart != null ) chart.MouseLeftButtonDownOnDataPoint -= new EventHandler<SelectedDataPointEventArgs>( chart_MouseLeftButtonDownOnDataPoint );
			chart = this.FindName( TargetChartName ) as ChartBase;
			// Both failures throw at load time rather than leaving the manager silently detached.
			if( chart == null ) throw new ExceptionWithContext( "The property 'TargetChartName = " + TargetChartName + "' is invalid - there is no such chart.", null, this );

			//Subscribe to receive all the necessary data from the chart.
			chart.MouseLeftButtonDownOnDataPoint += new EventHandler<SelectedDataPointEventArgs>( chart_MouseLeftButtonDownOnDataPoint );
            
            // A data source set before load could not refresh, because chart was still null. This
            // queues that refresh now.
            InvalidateOutput();
		}

		void chart_MouseLeftButtonDownOnDataPoint( object sender, SelectedDataPointEventArgs e )
		{
			if( this.timeLevels == null ) return;

			// The loop stops before the last index, so clicks at the finest level do nothing.
			for( int k = 0; k < this.timeLevels.Length - 1; ++k )
			{
				if( this.currentTimeUnit == this.timeLevels[k] )
				{
					TimeLevel timeLevel = this.DataSource.TimeContext.LevelMap[this.currentTimeUnit];
                    object xdata = e.DataPointContext.DataPoint.X;
                    DateTime clickTime;
                    if (xdata is DateTime)
                    {
                        clickTime = (DateTime)xdata;
                    }
                    else if (xdata is TimeRange)
                        clickTime = (xdata as TimeRange).MidTime;
                    else if (xdata is DataHierarchyNode && (xdata as DataHierarchyNode).Label is TimeNode)
                    {
                        TimeNode tnode1 = (xdata as DataHierarchyNode).Label as TimeNode;
                        // This takes the midpoint. For example, a node from the 1st to the 31st
                        // spans 30 days, so the click time is the 1st plus 15 days, the 16th.
                        clickTime = tnode1.Start + TimeSpan.FromDays((tnode1.End - tnode1.Start).TotalDays * 0.5);
                    }
                    else return;

					// Passing clickTime as both bounds asks for the node at this level that
					// contains that instant. Its range becomes the new window.
					TimeNode[] nodes = timeLevel.GetNodes( this.DataSource.TimeContext, clickTime, clickTime );
					this.timeStart = nodes[0].Start;
					this.timeEnd = nodes[0].End;
					
					this.currentTimeUnit = this.timeLevels[k + 1];
					this.chart.BeginDrillDown( clickTime );
					// This refreshes synchronously instead of queuing, so the new level's items
					// reach the chart right after BeginDrillDown.
					this.SetOutputData();
                    this.Home.OnCanExecuteChanged();
					this.Back.OnCanExecuteChanged();
                    return;
				} // if( this.currentTimeUnit == this.timeLevels[k] )
			} // for( int k = 0; k < this.timeLevels.Length - 1; ++k )
		}

		private void SetOutputData()
		{
			// The flag is cleared before the early return so that a later invalidation can queue a
			// refresh again.
			this.outputInvalidated = false;
			
			if( DataSource == null || this.currentTimeUnit == TimeUnit.Undefined || this.chart == null ) return;
			// Items are fetched for the current window at the current unit's granularity.
			this.chartDataSource = DataSource.GetItemsInRange( this.timeStart, this.timeEnd, this.currentTimeUnit );
			this.chart.DataSource = this.chartDataSource;
		}

		#endregion //private methods
	}
	
	/// <summary>
	/// A delegate-backed ICommand. Bound controls re-query CanExecute only when OnCanExecuteChanged
	/// is called, and the drill methods do that after each level change.
	/// </summary>
	public class ModelCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public ModelCommand( Action<object> execute )
			: this( execute, null )
		{
		}

		public ModelCommand( Action<object> execute, Predicate<object> canExecute )
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		#region ICommand Members

		public event EventHandler CanExecuteChanged;

		[DebuggerStepThrough]
		public bool CanExecute( object parameter )
		{
			// Without a predicate the command is always enabled.
			return _canExecute == null ? true : _canExecute( parameter );
		}

		public void Execute( object parameter )
		{
			// A null action makes Execute do nothing.
			if( _execute != null ) _execute( parameter );
		}

		public void OnCanExecuteChanged()
		{
			// The handler is copied to a local first so a concurrent unsubscribe cannot null it
			// between the check and the call.
			EventHandler handler = CanExecuteChanged;
			if( handler != null ) handler( this, EventArgs.Empty );
		}

		#endregion //ICommand Members
	}
}
