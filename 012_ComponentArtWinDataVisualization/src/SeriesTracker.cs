/*
 * Draws crosshair lines and a marker circle on each tracked series' data point at the X under the
 * mouse, sliding them to new positions with an animation. SeriesId is either a comma-separated id
 * list or "*" for every simple sub-series. It drives CreateSeriesTrackingData, which rebuilds the
 * per-series shapes, point arrays and animator, resolves the series and refills the canvas. On
 * each hover with a new X, the handler computes one end point per series. It then either jumps
 * straight there or starts the animator. The animator drives AnimationProgress, and through it
 * MoveTo interpolates from the start points to the end points. Dispose detaches the visual and
 * removes the two handlers added in StartContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
	public class SeriesTracker : MainChartAreaMember, IXYMainChartAreaMember, IDisposable
	{
		private bool eventHandlersDefined;
		private Canvas canvas;
		/// <summary>
		/// Each direction has a solid light line and a dashed dark line. MoveTo gives both the same
		/// coordinates.
		/// </summary>
		private Line[] horizontal1;
		private Line[] vertical1;
		private Line[] horizontal2;
		private Line[] vertical2;
		private Ellipse[] circles;
		private Series[] series;
		private string[] seriesNames;
		/// <summary>
		/// Length of every per-series array. The removal loop relies on it still describing the old
		/// arrays when a rebuild begins.
		/// </summary>
		private int nSeries;
		/// <summary>
		/// startPoints hold where the last finished move ended, and endPoints hold the target from
		/// the latest hover.
		/// </summary>
		private Point[] startPoints;
		private Point[] endPoints;
		private DoubleAnimator animator;
		/// <summary>
		/// The last hovered X. Null means there is no position yet, so the next hover jumps instead
		/// of animating.
		/// </summary>
		private object oldXCoordinate;
		private Brush lightBrush = new SolidColorBrush(Color.FromArgb(192, 255, 255, 255));
		private Brush darkBrush = new SolidColorBrush(Color.FromArgb(192, 32, 32, 32));
		private Brush darkTransparentBrush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));

		///<summary>
		/// Creates an instance of the SeriesTracker.
		/// </summary>
		public SeriesTracker()
		{
			Visual.Opacity = 0;
			Visual.UseLayoutRounding = true;
			canvas = new Canvas();
			Visual.Children.Add(canvas);
			// The canvas holds every line and circle and is excluded from hit testing, as are the
			// shapes themselves.
			canvas.IsHitTestVisible = false;
		}

		/// <summary>
		/// Disposes of the resources created by the object.
		/// </summary>
		public void Dispose()
		{
			if (Visual != null)
			{
				Utils.Detach(Visual);					
			}
			if (eventHandlersDefined && Chart != null)
			{
				Chart.MouseHoverOverCoordinateSystem -= new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
				// The left-button event was wired to the same hover handler, so both subscriptions
				// are removed here.
				Chart.MouseLeftButtonDownOnCoordinateSystem -= new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
				eventHandlersDefined = false;
			}
		}
		/// <summary>
		/// The VerticalVisible dependency property.
		/// </summary>
		public static readonly DependencyProperty VerticalVisibleProperty =
			DependencyProperty.Register("VerticalVisible", typeof(bool), typeof(SeriesTracker), new PropertyMetadata(true, OnVerticalVisibleChanged));

		public bool VerticalVisible
		{
			get
			{
				return (bool)GetValue(VerticalVisibleProperty);
			}
			set
			{
				SetValue(VerticalVisibleProperty, value);
			}
		}


		private static void OnVerticalVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesTracker tracker = (SeriesTracker)o;
		}

		/// <summary>
		/// The HorizontalVisible dependency property.
		/// </summary>
		public static readonly DependencyProperty HorizontalVisibleProperty =
			DependencyProperty.Register("HorizontalVisible", typeof(bool), typeof(SeriesTracker), new PropertyMetadata(false, OnHorizontalVisibleChanged));

		public bool HorizontalVisible
		{
			get
			{
				return (bool)GetValue(HorizontalVisibleProperty);
			}
			set
			{
				SetValue(HorizontalVisibleProperty, value);
			}
		}


		private static void OnHorizontalVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesTracker tracker = (SeriesTracker)o;
		}

		/// <summary>
		/// The SeriesId dependency property.
		/// </summary>
		public static readonly DependencyProperty SeriesIdProperty =
			DependencyProperty.Register("SeriesId", typeof(string), typeof(SeriesTracker), new PropertyMetadata(OnSeriesIdChanged));

		public string SeriesId
		{
			get
			{
				return (string)GetValue(SeriesIdProperty);
			}
			set
			{
				SetValue(SeriesIdProperty, value);
			}
		}


		private static void OnSeriesIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesTracker tracker = (SeriesTracker)o;
			tracker.CreateSeriesTrackingData();
		}

		/// <summary>
		/// The AnimationProgress dependency property.
		/// </summary>
		public static readonly DependencyProperty AnimationProgressProperty =
			DependencyProperty.Register("AnimationProgress", typeof(double), typeof(SeriesTracker), new PropertyMetadata(1.0, OnAnimationProgressChanged));

		public double AnimationProgress
		{
			get
			{
				return (double)GetValue(AnimationProgressProperty);
			}
			set
			{
				SetValue(AnimationProgressProperty, value);
			}
		}


		private static void OnAnimationProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesTracker tracker = (SeriesTracker)o;
			// Each animation step moves every shape to the interpolated position for the new
			// progress value.
			tracker.MoveTo((double)e.NewValue);
		}

		/// <summary>
		/// The MarkerSize dependency property.
		/// </summary>
		public static readonly DependencyProperty MarkerSizeProperty =
			DependencyProperty.Register("MarkerSize", typeof(double), typeof(SeriesTracker), new PropertyMetadata(9.0, OnMarkerSizeChanged));

		public double MarkerSize
		{
			get
			{
				return (double)GetValue(MarkerSizeProperty);
			}
			set
			{
				SetValue(MarkerSizeProperty, value);
			}
		}


		private static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesTracker tracker = (SeriesTracker)o;
		}

		private void CreateSeriesTrackingData()
		{
			// Old shapes must be detached while nSeries still matches the old arrays, before the
			// arrays are replaced below.
			RemoveSeriesTrackingData();
			if (SeriesId == null || SeriesId.Trim() == "")
			{
				series = null;
				nSeries = 0;
				return;
			}
			// "*" snapshots the ids of the root's simple sub-series at call time. With no chart
			// yet, it yields no series.
			if (SeriesId == "*")
			{
				Collection<Series>c = Chart == null ? null : Chart.RootSeries.GetSimpleSubSeries();
				nSeries = (c == null) ? 0 : c.Count;
				if (nSeries == 0)
				{
					series = null;
					return;
				}
				seriesNames = new string[nSeries];
				for (int i = 0; i < nSeries; i++)
				{
					seriesNames[i] = c[i].Id;
				}
			}
			else
			{
				seriesNames = SeriesId.Split(',');
				nSeries = seriesNames.Length;
			}
			horizontal1 = new Line[nSeries];
			horizontal2 = new Line[nSeries];
			vertical1 = new Line[nSeries];
			vertical2 = new Line[nSeries];
			circles = new Ellipse[nSeries];
			series = new Series[nSeries];
			startPoints = new Point[nSeries];
			endPoints = new Point[nSeries];
			// The animator runs AnimationProgress from 0 to 1, which feeds MoveTo through the
			// property callback.
			animator = new DoubleAnimator() { From = 0, To = 1, TargetObject = this, TargetProperty = "AnimationProgress" };
			for (int i = 0; i < nSeries; i++)
			{
				seriesNames[i] = seriesNames[i].Trim();
				CreateSeriesTrackingData(i);
			}
			PopulateSeriesList();
			PopulateContents();
			// Reset so the first hover after a rebuild places the shapes without animating.
			oldXCoordinate = null;
		}

		private void CreateSeriesTrackingData(int i)
		{
			horizontal1[i] = new Line() { StrokeThickness = 1, Stroke = lightBrush };
			horizontal2[i] = new Line() { StrokeThickness = 1, Stroke = darkBrush, StrokeDashArray = NewStrokeDashArray() };
			vertical1[i] = new Line() { StrokeThickness = 1, Stroke = lightBrush };
			vertical2[i] = new Line() { StrokeThickness = 1, Stroke = darkBrush, StrokeDashArray = NewStrokeDashArray() };
			// The negative half-size margin centres the circle on its Canvas Left and Top. With
			// MarkerSize 9, the margin is -4.5, so a 9×9 circle sits centred on the point.
			// MarkerSize is read only here, so a new value appears after the next rebuild.
			circles[i] = new Ellipse() { Width = MarkerSize, Height = MarkerSize, Fill = lightBrush, StrokeThickness = 1, Stroke = darkTransparentBrush, Margin = new Thickness(-MarkerSize / 2, -MarkerSize / 2, 0, 0) };
			// The high ZIndex keeps the circles above the lines on the shared canvas.
			circles[i].SetValue(Panel.ZIndexProperty, 100);

			horizontal1[i].IsHitTestVisible = false;
			horizontal2[i].IsHitTestVisible = false;
			vertical1[i].IsHitTestVisible = false;
			vertical2[i].IsHitTestVisible = false;
			circles[i].IsHitTestVisible = false;
		}

		private void RemoveSeriesTrackingData()
		{
			for (int i = 0; i < nSeries; i++)
			{
				RemoveSeriesTrackingData(i);
			}
			horizontal1 = null;
			horizontal2 = null;
			vertical1 = null;
			vertical2 = null;
			circles = null;
		}

		private void RemoveSeriesTrackingData(int i)
		{
			Utils.Detach(horizontal1[i]);
			Utils.Detach(horizontal2[i]);
			Utils.Detach(vertical1[i]);
			Utils.Detach(vertical2[i]);
			Utils.Detach(circles[i]);
		}

		private DoubleCollection NewStrokeDashArray()
		{
			return new DoubleCollection {3, 3};
		}

		private void MoveTo(double progress)
		{
			// The plot bounds come from mapping the axis logical minimum and maximum to device
			// space. Min and Max then sort them, so the lines span the full plot whichever way
			// each axis runs.
			Point min = CoordinatesMapping.Logical2Device(CoordinatesMapping.XAxisMapping.ActualLogicalMinValue, CoordinatesMapping.YAxisMapping.ActualLogicalMinValue, 0);
			Point max = CoordinatesMapping.Logical2Device(CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue, CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue, 0);
			double left = Math.Min(min.X, max.X);
			double right = Math.Max(min.X, max.X);
			double top = Math.Min(min.Y, max.Y);
			double bottom = Math.Max(min.Y, max.Y);
			for (int i = 0; i < nSeries; i++)
			{
				Point current;
				if (progress == 1)
				{
					current = new Point(endPoints[i].X, endPoints[i].Y);
				}
				else
				{
					// Linear interpolation: with a start X of 100, an end X of 200 and progress
					// 0.25, the current X is 125.
					current = new Point(progress * endPoints[i].X + (1 - progress) * startPoints[i].X, progress * endPoints[i].Y + (1 - progress) * startPoints[i].Y);
				}
				vertical1[i].X1 = current.X;
				vertical1[i].X2 = current.X;
				vertical1[i].Y1 = top;
				vertical1[i].Y2 = bottom;
				horizontal1[i].X1 = left;
				horizontal1[i].X2 = right;
				horizontal1[i].Y1 = current.Y;
				horizontal1[i].Y2 = current.Y;
				vertical2[i].X1 = current.X;
				vertical2[i].X2 = current.X;
				vertical2[i].Y1 = top;
				vertical2[i].Y2 = bottom;
				horizontal2[i].X1 = left;
				horizontal2[i].X2 = right;
				horizontal2[i].Y1 = current.Y;
				horizontal2[i].Y2 = current.Y;
				circles[i].SetValue(Canvas.LeftProperty, current.X);
				circles[i].SetValue(Canvas.TopProperty, current.Y);
				// Once the move is essentially complete, the start point snaps to the end point,
				// so the next animation begins from where the shapes now are.
				if (progress > 0.999)
				{
					startPoints[i].X = endPoints[i].X;
					startPoints[i].Y = endPoints[i].Y;
				}
			}
		}

		public override void OnMouseEnter(Point position)
		{
			base.OnMouseEnter(position);
			Visual.Visibility = Visibility.Visible;
		}

		public override void OnMouseLeave(Point position)
		{
			base.OnMouseLeave(position);
			Visual.Visibility = Visibility.Collapsed;
		}

		public override void OnMouseLeftButtonDown(Point position)
		{
			Visual.Visibility = Visibility.Collapsed;
		}

		public override void OnMouseLeftButtonUp(Point position)
		{
			Visual.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Called when <seealso cref="P:Visible"/> changes.
		/// </summary>
		/// <param name="visible">The current <seealso cref="P:Visible"/> state.</param>
		public override void OnVisibleChanged(bool visible)
		{
		}

		/// <summary>
		/// Creates the visual for the member.
		/// </summary>
		/// <param name="context">The context for the main chart area member. This varies between members.</param>
		public override void CreateVisual(object context)
		{
			// A different context restarts tracking: the data is rebuilt and handlers are attached
			// if not yet present.
			if (Context == null || Context != context as IMainChartAreaMemberContext)
			{
				StartContext(context);
			}
		}

		private void StartContext(object context)
		{
			Context = context as IMainChartAreaMemberContext;
			CreateSeriesTrackingData();
			if (!eventHandlersDefined)
			{
				Chart.MouseHoverOverCoordinateSystem += new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
				Chart.MouseLeftButtonDownOnCoordinateSystem += new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
				eventHandlersDefined = true;				
				// CreateSeriesTrackingData has already resolved the list once context is set. This
				// second pass runs only on first subscription.
				PopulateSeriesList();
			}
		}

		private void PopulateSeriesList()
		{
			// Without a context or chart, the series slots stay null until StartContext runs.
			if (Context != null && Chart != null)
			{
				for (int i = 0; i < nSeries; i++)
				{
					series[i] = Chart.SeriesHierarchyRoot.GetSeries(seriesNames[i]) as Series;
				}
			}
		}

		/// <summary>
		/// HorizontalVisible and VerticalVisible are read only here, so they take effect on the
		/// next rebuild. Circles are added after all lines.
		/// </summary>
		private void PopulateContents()
		{
			canvas.Children.Clear();
			for (int i = 0; i < nSeries; i++)
			{
				if (HorizontalVisible)
				{
					canvas.Children.Add(horizontal1[i]);
					canvas.Children.Add(horizontal2[i]);
				}
				if (VerticalVisible)
				{
					canvas.Children.Add(vertical1[i]);
					canvas.Children.Add(vertical2[i]);
				}
			}
			for (int i = 0; i < nSeries; i++)
			{
				canvas.Children.Add(circles[i]);
			}
		}

		private void Chart_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!Visible)
			{
				return;
			}
			Visual.Opacity = 0;
		}

		private void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
		{
			if (!Visible)
			{
				return;
			}
			// A null Y or no tracked series hides everything, and oldXCoordinate is left
			// unchanged.
			if (e.YCoordinate == null || series == null)
			{
				Visual.Opacity = 0;
				return;
			}
			// Only a change of X does any work, so hovering up and down at the same X leaves the
			// shapes in place.
			if (!Object.Equals(oldXCoordinate, e.XCoordinate))
			{
				if (e.XCoordinate == null)
				{
					Visual.Opacity = 0;
				}
				else
				{
					Visual.Opacity = 1;
					for (int i = 0; i < nSeries; i++)
					{
						if (series[i] != null && series[i].Visible)
						{
							DataPoint p = series[i].GetPointAtX(e.XCoordinate);
							if (p != null)
							{
								DataPointContext c = new DataPointContext(p);
								circles[i].Fill = c.DataPoint.Brush;
								Point p2 = c.Position(0.5, 1);
								// Positions snap to half pixels, so 120.7 becomes 120.5 and the
								// 1-pixel lines fall on pixel centres. A series with no point at
								// this X keeps its previous end point and visibility.
								endPoints[i] = new Point(Math.Floor(p2.X) + 0.5, Math.Floor(p2.Y) + 0.5);
								SetPointVisibility(i, Visibility.Visible);
							}
						}
						else
						{
							SetPointVisibility(i, Visibility.Collapsed);
						}
					}
					if (oldXCoordinate == null)
					{
						// The first placement after a reset jumps straight to the end points.
						MoveTo(1);
					}
					else if (AnimationProgress > 0.999)
					{
						// The duration scales with series 0's horizontal travel over the axis
						// length. A 150 px move on a 600 px axis takes 1 × 0.25 = 0.25 s. While an
						// animation is still running, only the end points change, and MoveTo reads
						// them on each step.
						double aTime = 1;
						double percent = Math.Abs(endPoints[0].X - startPoints[0].X) / Context.CoordinatesMapping.XAxisMapping.TargetLength;
						animator.Animate(TimeSpan.FromSeconds(aTime * percent));
					}
				}
				oldXCoordinate = e.XCoordinate;
			}
		}

		/// <summary>
		/// Shows or hides all five shapes of one series together, keeping its marker and lines in
		/// step.
		/// </summary>
		private void SetPointVisibility(int pointIndex, Visibility visibility)
		{
			circles[pointIndex].Visibility = visibility;
			horizontal1[pointIndex].Visibility = visibility;
			horizontal2[pointIndex].Visibility = visibility;
			vertical1[pointIndex].Visibility = visibility;
			vertical2[pointIndex].Visibility = visibility;
		}
	}
}
