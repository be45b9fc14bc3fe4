/*
 * Shows one hover popup that lists, for each series named in a comma-separated id list, the data
 * point at the X coordinate under the mouse. CreateVisual leads to StartContext, which subscribes
 * to the chart's hover and mouse-leave events. Each hover resolves the series lazily through
 * PrepareSeries and looks up one point per series. PopulateVisual then fills and places the popup,
 * but only when the chosen point differs from the last one. The popup and its template rows are
 * built once and then rebound, and changing SeriesIdsCSS discards them so the next hover rebuilds
 * everything.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
	public class SeriesAnnotationTracker : MainChartAreaMember, IXYMainChartAreaMember
	{
		private bool eventHandlersDefined;
		/// <summary>
		/// Resolved from seriesIds in the same order and length. It is null until PrepareSeries
		/// runs, and again after the id list changes. A slot is null when its id names nothing the
		/// chart returns as a Series.
		/// </summary>
		private Series[] series;
		/// <summary>
		/// Parallel to series. Every hover overwrites each slot with that series' point at the
		/// hovered X, and PopulateVisual builds its row contexts from these slots.
		/// </summary>
		private DataPoint[] dataPoints;
		/// <summary>
		/// The point chosen by the last hover. Comparing against it keeps the popup from being
		/// repopulated while the mouse stays on the same X.
		/// </summary>
		private DataPoint currentDataPoint;
		private string[] seriesIds;
		/// <summary>
		/// Created lazily by PopulateVisual and reused afterwards. It is disposed and nulled
		/// whenever the id list changes.
		/// </summary>
		private DashboardPopup popup;
		private Grid popupContainer;

		///<summary>
		/// Creates an instance of the SeriesAnnotationTracker.
		/// </summary>
		public SeriesAnnotationTracker()
		{
			Visual.Opacity = 0;
			Visual.UseLayoutRounding = true;
		}

		

		/// <summary>
		/// The IndexTemplate dependency property.
		/// </summary>
		public static readonly DependencyProperty IndexTemplateProperty =
			DependencyProperty.Register("IndexTemplate", typeof(DataTemplate), typeof(SeriesAnnotationTracker), new PropertyMetadata(OnIndexTemplateChanged));

		public DataTemplate IndexTemplate
		{
			get
			{
				return (DataTemplate)GetValue(IndexTemplateProperty);
			}
			set
			{
				SetValue(IndexTemplateProperty, value);
			}
		}


		private static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesAnnotationTracker tracker = (SeriesAnnotationTracker)o;
		}

		/// <summary>
		/// The DataPointTemplate dependency property.
		/// </summary>
		public static readonly DependencyProperty DataPointTemplateProperty =
			DependencyProperty.Register("DataPointTemplate", typeof(DataTemplate), typeof(SeriesAnnotationTracker), new PropertyMetadata(OnDataPointTemplateChanged));

		public DataTemplate DataPointTemplate
		{
			get
			{
				return (DataTemplate)GetValue(DataPointTemplateProperty);
			}
			set
			{
				SetValue(DataPointTemplateProperty, value);
			}
		}


		private static void OnDataPointTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesAnnotationTracker tracker = (SeriesAnnotationTracker)o;
		}

		/// <summary>
		/// The SeriesIdsCSS dependency property.
		/// </summary>
		public static readonly DependencyProperty SeriesIdsCSSProperty =
			DependencyProperty.Register("SeriesIdsCSS", typeof(string), typeof(SeriesAnnotationTracker), new PropertyMetadata(OnSeriesIdsCSSChanged));

		public string SeriesIdsCSS
		{
			get
			{
				return (string)GetValue(SeriesIdsCSSProperty);
			}
			set
			{
				SetValue(SeriesIdsCSSProperty, value);
			}
		}


		private static void OnSeriesIdsCSSChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesAnnotationTracker tracker = (SeriesAnnotationTracker)o;
			// A null value becomes an empty string, which Split turns into one empty entry.
			// PrepareSeries treats that as no series. For example, "a, b" becomes ["a", "b"] after
			// the Trim loop.
			tracker.seriesIds = ((string)e.NewValue ?? "").Split(',');
			for (int i = 0; i < tracker.seriesIds.Length; i++)
			{
				tracker.seriesIds[i] = tracker.seriesIds[i].Trim();
			}
			// The popup rows remember their series index in Tag. Dropping the series, the current
			// point and the popup forces the next hover to resolve the new ids and build matching
			// rows.
			tracker.series = null;
			tracker.currentDataPoint = null;
			if (tracker.popup != null)
			{
				tracker.popup.Dispose();
				tracker.popup = null;
			}
		}

		/// <summary>
		/// The ShowDefaultChrome dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowDefaultChromeProperty =
			DependencyProperty.Register("ShowDefaultChrome", typeof(bool), typeof(SeriesAnnotationTracker), new PropertyMetadata(true, OnShowDefaultChromeChanged));

		public bool ShowDefaultChrome
		{
			get
			{
				return (bool)GetValue(ShowDefaultChromeProperty);
			}
			set
			{
				SetValue(ShowDefaultChromeProperty, value);
			}
		}


		private static void OnShowDefaultChromeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesAnnotationTracker tracker = (SeriesAnnotationTracker)o;
		}

		public override void OnMouseEnter(Point position)
		{
			base.OnMouseEnter(position);
			Visual.Visibility = Visibility.Visible;
			ShowPopup(true);
		}

		public override void OnMouseLeave(Point position)
		{
			base.OnMouseLeave(position);
			Visual.Visibility = Visibility.Collapsed;
			ShowPopup(false);
		}

		/// <summary>
		/// A pressed left button hides the popup at once. The hover handler also suppresses it for
		/// as long as Chart.LeftMouseButtonDown holds.
		/// </summary>
		public override void OnMouseLeftButtonDown(Point position)
		{
			Visual.Visibility = Visibility.Collapsed;
			ShowPopup(false);
		}

		public override void OnMouseLeftButtonUp(Point position)
		{
			Visual.Visibility = Visibility.Visible;
			ShowPopup(true);
		}

		/// <summary>
		/// Creates the visual for the member.
		/// </summary>
		/// <param name="context">The context for the main chart area member. This varies between members.</param>
		public override void CreateVisual(object context)
		{
			// Only the first context is adopted; later calls leave the existing context in place.
			if (Context == null)
			{
				StartContext(context);
			}
		}

		

		/// <summary>
		/// Only the hide case does anything: HideNow is called when a popup exists. A true argument
		/// has no effect here, so showing happens through PopulateVisual and MoveTo.
		/// </summary>
		private void ShowPopup(bool toShow)
		{
			if (popup != null && !toShow)
			{
				popup.HideNow();
			}
		}

		private void StartContext(object context)
		{
			Context = context as IMainChartAreaMemberContext;

			// The flag stops the handlers from being attached twice if StartContext runs again.
			if (!eventHandlersDefined)
			{
				Chart.MouseHoverOverCoordinateSystem += new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
				Chart.MouseLeave += new MouseEventHandler(Chart_MouseLeave);
				eventHandlersDefined = true;
			}
		}

		private void Chart_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!Visible)
			{
				return;
			}
			TurnOffPopup();
		}

		private void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
		{
			// A hidden member or a held left button hides the popup immediately without touching
			// any cached state.
			if (!Visible || Chart.LeftMouseButtonDown)
			{
				if (popup != null)
				{
					popup.HideNow();
				}
				return;
			}
			// A null coordinate on either axis hides the popup through the gentler Hide path.
			if (e.XCoordinate == null || e.YCoordinate == null)
			{
				TurnOffPopup();
				return;
			}
			// A null series after this call means no usable ids yet. That covers SeriesIdsCSS
			// never having been set, or being set to an empty list.
			PrepareSeries();
			if (series == null)
			{
				return;
			}
			DataPoint nextDataPoint = null;				
			// nextDataPoint ends up as the point of the last listed series that has one at this X.
			// With ids "a,b,c" where c has no point there, b's point is chosen.
			for (int i = 0; i < dataPoints.Length; i++)
			{
				dataPoints[i] = series[i] == null ? null : series[i].GetPointAtX(e.XCoordinate);
				if (dataPoints[i] != null)
				{
					nextDataPoint = dataPoints[i];
				}
			}
			// Object.Equals also handles two nulls. Moving within the same X therefore leaves the
			// popup untouched.
			if (!Object.Equals(nextDataPoint, currentDataPoint))
			{
				currentDataPoint = nextDataPoint;
				if (currentDataPoint != null)
				{
					PopulateVisual(currentDataPoint);
				}
				else
				{
					TurnOffPopup();
				}
			}
		}

		/// <summary>
		/// Precedence is the IndexTemplate property if Utils.IsSet reports it set, then the point's
		/// series default, then the embedded "IndexTemplate" resource.
		/// </summary>
		private DataTemplate ActualIndexTemplate(DataPoint dataPoint)
		{
			if (Utils.IsSet(IndexTemplateProperty, this))
			{
				return IndexTemplate;
			}
			else if (dataPoint != null && dataPoint.Series != null)
			{
				return dataPoint.Series.DefaultIndexTemplate;
			}
			return TemplateFromResource("IndexTemplate");
		}

		private DataTemplate ActualDataPointTemplate(DataPoint dataPoint)
		{
			if (Utils.IsSet(DataPointTemplateProperty, this))
			{
				return DataPointTemplate;
			}
			else if (dataPoint != null && dataPoint.Series != null)
			{
				return dataPoint.Series.DefaultDataTemplate;
			}
			return TemplateFromResource("DataPointTemplate");
		}

		/// <summary>
		/// The converter looks the name up in the embedded SeriesTrackerTemplates.xaml dictionary.
		/// It throws, listing the known keys, when the name is absent.
		/// </summary>
		private DataTemplate TemplateFromResource(string templateName)
		{
			return new SeriesTrackerTemplateNameConverter().ConvertFrom(templateName) as DataTemplate;
		}

		private void PrepareSeries()
		{
			// Runs only once per id list: the arrays are allocated only while series is null and
			// ids exist.
			if (seriesIds != null && series == null)
			{
				if (seriesIds.Length == 1 && seriesIds[0].Trim() == "")
				{
					series = null;
					return;
				}
				else
				{
					series = new Series[seriesIds.Length];
					dataPoints = new DataPoint[seriesIds.Length];
					for (int i = 0; i < series.Length; i++)
					{
						// An unknown id, or one that resolves to something other than a Series,
						// leaves a null slot. Later loops skip null slots.
						series[i] = Chart.RootSeries.GetSeries(seriesIds[i]) as Series;
						if (series[i] != null)
						{
							dataPoints[i] = null;
						}
					}
				}
			}
		}

		private DataTemplate ActualValueTemplate
		{
			get
			{
				return TemplateFromResource("DefaultValueTemplate");
			}
		}

		/// <summary>
		/// The popup's X is 10 right of the first point's Position(0.5, 1). Its Y is the mean Y of
		/// every listed series that has a point. For points at Y 100 and 140, the centre Y is 120.
		/// </summary>
		private void PopulateVisual(DataPoint firstDataPoint)
		{
			DataPointContext firstDataPointContext = new DataPointContext(firstDataPoint);

			DataPointContext[] dataPointContexts = new DataPointContext[series.Length];
			double xSum = 0;
			double ySum = 0;
			int count = 0;
			for (int i = 0; i < series.Length; i++)
			{
				Series s = series[i];
				DataPoint p = s == null ? null : s.GetPointAtX(firstDataPoint.X);
				// Contexts come from dataPoints as filled by the hover handler. A series with no
				// point at X gets a null context.
				dataPointContexts[i] = dataPoints[i] == null ? null : new DataPointContext(dataPoints[i]);
				if (dataPointContexts[i] != null)
				{
					Point position = dataPointContexts[i].Position(0.5, 1);
					count++;
					xSum += position.X;
					ySum += position.Y;
				}
			}
			// With no point in any series there is nothing to place, so the popup is left as it
			// was.
			if (count == 0)
			{
				return;
			}
			Point popupCenter = new Point(firstDataPointContext.Position(0.5, 1).X + 10, ySum / count);
			// Build path, taken once per popup. Rows are created only for series that are visible
			// and have a point at this X at build time. Each row's Tag records its series index
			// for the rebind path below.
			if (popup == null)
			{
				popup = firstDataPoint.Chart.CreatePopup();
				popup.IndexTemplate = null;
				popup.ValueTemplate = null;
				popup.PointerVisibility = Visibility.Collapsed;
				popup.AlignmentX = AlignmentX.Right;
				popup.AlignmentY = AlignmentY.Center;
				popupContainer = firstDataPoint.Chart.InnerGrid;
				popup.IsHitTestVisible = false;

				// With chrome, a header row comes from the index template and is bound to the
				// first point. Without chrome, the popup's ValueTemplate is the embedded
				// "DefaultValueTemplate".
				if (ShowDefaultChrome)
				{
					DataTemplate iTemplate = ActualIndexTemplate(firstDataPoint);
					if (iTemplate != null)
					{
						FrameworkElement indexContent = iTemplate.LoadContent() as FrameworkElement;
						indexContent.DataContext = firstDataPointContext;
						popup.Index = indexContent;
					}
				}
				else
				{
					popup.ValueTemplate = ActualValueTemplate;
				}

				popup.ShowChrome = ShowDefaultChrome;

				StackPanel valueStackPanel = new StackPanel() { Orientation = Orientation.Vertical };
				popup.Value = valueStackPanel;

				for (int i = 0; i < series.Length; i++)
				{
					if (series[i] != null && series[i].Visible)
					{
						DataPoint p = series[i].GetPointAtX(firstDataPoint.X);
						if (p != null)
						{
							DataTemplate vTemplate = ActualDataPointTemplate(p);
							FrameworkElement valueContent = vTemplate.LoadContent() as FrameworkElement;
							valueContent.DataContext = dataPointContexts[i];
							valueContent.Tag = i;
							valueStackPanel.Children.Add(valueContent);
						}
					}
				}
			}
			else
			{
				// Rebind path: the header gets a fresh context for the first point. Each row takes
				// its series' new context through the index kept in Tag, and rows of now-hidden
				// series keep their old context.
				FrameworkElement indexContent = popup.Index as FrameworkElement;
				if (indexContent != null)
				{
					indexContent.DataContext = new DataPointContext(firstDataPoint);
				}
				StackPanel valueStackPanel = popup.Value as StackPanel;
				if (valueStackPanel != null)
				{
					for (int i = 0; i < valueStackPanel.Children.Count; i++)
					{
						FrameworkElement row = valueStackPanel.Children[i] as FrameworkElement;
						if (series[(int)row.Tag].Visible)
						{
							row.DataContext = dataPointContexts[(int)row.Tag];
						}
					}
				}
			}
			popup.Visibility = Visibility.Visible;
			if (count > 0)
			{
				MoveTo(popupCenter);
			}
		}

		private void TurnOffPopup()
		{
			if (popup != null)
			{
				popup.Hide();
			}
		}

		/// <summary>
		/// Shows the popup inside the chart's inner grid. The right and centre alignment set at
		/// creation governs how it sits relative to the point.
		/// </summary>
		private void MoveTo(Point point)
		{
			if (popup != null)
			{
				popup.Visibility = Visibility.Visible;
				popup.Show(popupContainer, point);
			}
		}
	}

	
}
