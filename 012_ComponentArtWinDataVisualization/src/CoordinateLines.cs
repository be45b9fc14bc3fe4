/*
 * Draws the grid lines for one chart axis onto a canvas that becomes this member's visual.
 * CreateVisual stores the context, clears the visual and calls BuildVisual. BuildVisual picks the
 * coordinate values, sets the stroke from the palette, and draws one shape per value through
 * CreateVisualGridSet, CreateFullLine and Line. On rectangular charts each value becomes a
 * straight line across the other axis. On radar charts, x values become spokes from the centre and
 * y values become circles.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;


namespace ComponentArt.Win.DataVisualization.Charting
{
	public class CoordinateLines : MainChartAreaMember, IXYMainChartAreaMember, IRadarMainChartAreaMember
	{
		/// <summary>
		/// Canvas rebuilt from scratch by each BuildVisual call; CreateVisual adds it to Visual.
		/// </summary>
		Canvas visual;
		/// <summary>
		/// Coordinates taken from the axis annotation when no explicit Coordinates are set; read
		/// through ActualCoordinates.
		/// </summary>
		Coordinates computedCoordinates;
		Size size = new Size(0, 0);

		public CoordinateLines()
		{
		}
				
		public bool Major
		{
			get { return (bool)GetValue(MajorProperty); }
			set { SetValue(MajorProperty, value); }
		}
		public static readonly DependencyProperty MajorProperty = DependencyProperty.Register("Major", typeof(bool), typeof(CoordinateLines), new PropertyMetadata(true, OnMajorChanged));
		static void OnMajorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}
		
		public Coordinates Coordinates
		{
			get { return (Coordinates)GetValue(CoordinatesProperty); }
			set { SetValue(CoordinatesProperty, value); }
		}
		public static readonly DependencyProperty CoordinatesProperty = DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(CoordinateLines), new PropertyMetadata(null, OnCoordinatesChanged));
		static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}
		
		
		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}
		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Brush), typeof(CoordinateLines),
			new PropertyMetadata(null, OnStrokeChanged));
		static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}
	
	
		
		
	
		public DoubleCollection StrokeDashArray
		{
			get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
			set { SetValue(StrokeDashArrayProperty, value); }
		}
		public static readonly DependencyProperty StrokeDashArrayProperty =
			DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(CoordinateLines),
			new PropertyMetadata(null, OnStrokeDashArrayChanged));
		static void OnStrokeDashArrayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}
				
		
		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}
		public static readonly DependencyProperty StrokeThicknessProperty =
			DependencyProperty.Register("StrokeThickness", typeof(double), typeof(CoordinateLines),
			new PropertyMetadata(1.0, OnStrokeThicknessChanged));
		static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}

		public string AxisId 
		{ 
			get { return (string)GetValue(AxisIdProperty); }
			set { SetValue(AxisIdProperty, value);} 
		}
		public static readonly DependencyProperty AxisIdProperty =
			DependencyProperty.Register("AxisId", typeof(string), typeof(CoordinateLines),
			new PropertyMetadata(null, OnAxisIdChanged));
		static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateLines uie = (CoordinateLines)o;
		}		
		
		/// <summary>
		/// Explicit Coordinates always win. The setter only writes the computed field, so an
		/// assignment has no visible effect while Coordinates is set.
		/// </summary>
		protected Coordinates ActualCoordinates
		{
			get
			{
				if (Coordinates != null)
					return Coordinates;
				return computedCoordinates;
			}
			set { computedCoordinates = value; }
		}

		/// <summary>
		/// AxisId must name an axis registered with the chart's axes manager.
		/// </summary>
		internal Axis ActualAxis
		{
			get { return Chart.ChartAreasManager.AllAxes[AxisId]; }
		}
		
		

		/// <summary>
		/// Context must be assigned first, because PrepareStyle reads the palette through
		/// Context.Chart.
		/// </summary>
		public override void CreateVisual(object context)
		{
			this.Context = context as IMainChartAreaMemberContext;
			PrepareYAxis();		
			// Clearing first keeps a rebuild from stacking a new grid on the old one.
			Visual.Children.Clear();			
			BuildVisual();
			if (visual != null)
				Visual.Children.Add(visual);
		}

		/// <summary>
		/// Returns true only when at least one value is left to draw. Explicit coordinates are just
		/// bound to the axis; otherwise the axis annotation, or a default one, supplies them.
		/// </summary>
		bool PrepareCoordinates()
		{
			Axis axis = ActualAxis;
			AxisCoordinatesMapping acm = axis.AxisMapping;
			if (Coordinates != null)
			{
				Coordinates.Axis = axis;
			}
			else
			{
				AxisAnnotation annotation = axis.ActualAnnotation;
				if (annotation == null)
					annotation = axis.GetDefaultAxisAnnotation();
				else
				if (annotation.ActualLabelCoordinates != null)
				{
					// Unsubscribing first keeps each rebuild from adding one more handler.
					annotation.ActualLabelCoordinates.PropertyChanged -= LabelCoordinates_PropertyChanged;
					annotation.ActualLabelCoordinates.PropertyChanged += LabelCoordinates_PropertyChanged;
				}
				if (annotation == null)
					return false;

				// When Major is not set explicitly, linear axes use major grid values and
				// logarithmic axes use minor ones. For example, a logarithmic axis with Major
				// untouched gives actualMajor false, so minor coordinates are used.
				bool actualMajor = Utils.IsSet(MajorProperty, this) ? Major : !axis.Logarithmic;
				ActualCoordinates = actualMajor ? annotation.ActualMajorGridLineCoordinates : annotation.ActualMinorGridLineCoordinates;
				// A missing or empty grid set falls back to the label positions.
				if (ActualCoordinates == null || ActualCoordinates.GetCoordinateValues().Count == 0)
					ActualCoordinates = annotation.ActualLabelCoordinates;
			}
			return ActualCoordinates != null && ActualCoordinates.GetCoordinateValues().Count > 0;
		}

		void LabelCoordinates_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// BeginInvoke defers the rebuild until the property change notification has returned;
			// CreateVisual puts the rebuilt canvas into Visual.
			Dispatcher.BeginInvoke(new Action(() =>
				{
					CreateVisual(Context);
				}));
		}

		/// <summary>
		/// Builds a trace string, so values 0 and 10 on a bound axis give " 0 10" inside the
		/// braces.
		/// </summary>
		string CoordinatesToStr()
		{
			string s = "";

			if (this.ActualCoordinates.Axis != null)
			{
				Collection<Coordinate> values = this.ActualCoordinates.GetCoordinateValues();

				for (int i = 0; i < values.Count; i++)
					s += " " + values[i].Value;
			}
			else
			{
				s = "(Axis not set!)";
			}


			return "{" + this.YAxisId + " Coordinates: " + s + "}";
		}

		/// <summary>
		/// Runs on every build and replaces any Stroke value. Axes mapped horizontally draw
		/// vertical lines, hence the vertical brushes.
		/// </summary>
		bool PrepareStyle()
		{
			if (this.AxisMapping.IsHorizontal)
			{
				this.Stroke = Major ? Context.Chart.ChartPalette.VerticalCoordinateLineBrush : Context.Chart.ChartPalette.VerticalMinorCoordinateLineBrush;
			}
			else
			{
				this.Stroke = Major ? Context.Chart.ChartPalette.HorizontalCoordinateLineBrush : Context.Chart.ChartPalette.HorizontalMinorCoordinateLineBrush;
			}
			return true;
		}

		AxisCoordinatesMapping AxisMapping
		{
			get
			{
				return ActualAxis.AxisMapping;
			}
		}

		/// <summary>
		/// Any AxisId other than "XAxis" is treated as a y axis, so the perpendicular mapping is X.
		/// </summary>
		AxisCoordinatesMapping OtherAxisMapping
		{
			get
			{
				if (this.AxisId != "XAxis")
					return CoordinatesMapping.XAxisMapping;
				return CoordinatesMapping.YAxisMapping;
			}
		}

		/// <summary>
		/// The canvas is sized before the checks, so an empty full-size canvas remains when there
		/// is nothing to draw.
		/// </summary>
		internal override void BuildVisual()
		{
			visual = new Canvas();
			visual.Width = this.CoordinatesMapping.Width;
			visual.Height = this.CoordinatesMapping.Height;

			if (!PrepareCoordinates())
				return;

			if (!PrepareStyle())
				return;

			if (ActualCoordinates != null)
			{
				this.CreateVisualGridSet(visual, ActualCoordinates.GetCoordinateValues(), true);
			}
		}




		/// <summary>
		/// A string dimension gives each category a logical span, and lines go at both of its
		/// edges. A left edge equal to the previous right edge is skipped. For example, spans 0–1
		/// and 1–2 give lines at 0, 1 and 2, not 0, 1, 1, 2.
		/// </summary>
		internal void CreateVisualGridSet(Canvas canvas, Collection<Coordinate> annotationValues, bool majorLines)
		{
			if (annotationValues == null || annotationValues.Count == 0)
				return;

			int max = annotationValues.Count;
			double prev = double.MinValue;
			for (int i = 0; i < max; ++i)
			{
				if (AxisMapping.Dimension is DataDimensionString)
				{
					double min = AxisMapping.Dimension.LogicalMin(annotationValues[i].Value);
					double mid = AxisMapping.Dimension.LogicalMax(annotationValues[i].Value);
					if (this.Chart is RadarChart && AxisMapping.IsXAxis)
					{
						// On a radar x axis, each category gets one spoke at the middle of its
						// span. For example, span 2–3 gives a spoke at 2.5.
						CreateFullLine(canvas, (min + mid) / 2, true, majorLines);
					}
					else
					{
						if (min != prev)
							CreateFullLine(canvas, min, true, majorLines);
						CreateFullLine(canvas, mid, true, majorLines);
						prev = mid;
					}
				}
				else
				{
					CreateFullLine(canvas, annotationValues[i].LogicalValue, true, majorLines);
				}
			}
		}

		internal void CreateFullLine(Canvas canvas, double logicalValue, bool onXYPlane, bool majorLines)
		{
			// Values outside the visible logical range draw nothing, so zoomed-out ticks are
			// dropped silently.
			if (logicalValue < AxisMapping.ActualLogicalMinValue || logicalValue > AxisMapping.ActualLogicalMaxValue)
				return;

			double otherLogicalMinValue = OtherAxisMapping.ActualLogicalMinValue;
			double otherLogicalMaxValue = OtherAxisMapping.ActualLogicalMaxValue;
			double depth = CoordinatesMapping.ActualDepth;

			double x, y, x2, y2;
			// An x-axis line keeps x fixed and runs y across the other axis's full range; a y-axis
			// line does the reverse. Both lie at the chart depth.
			if (AxisMapping.IsXAxis)
			{
				x = logicalValue;
				x2 = x;
				y = otherLogicalMinValue;
				y2 = otherLogicalMaxValue;
			}
			else
			{
				x = otherLogicalMinValue;
				x2 = otherLogicalMaxValue;
				y = logicalValue;
				y2 = y;
			}

			Shape shape = Line(x, y, depth, x2, y2, depth, Stroke);

			canvas.Children.Add(shape);
		}

		internal Shape Line(double x1, double y1, double z1, double x2, double y2, double z2, Brush actualBrush)
		{
			Shape shape = null;

			if (CoordinatesMapping.IsRadar)
			{
				// The radar centre is converted to device space once and shared by spokes and
				// circles.
				Point centre = CoordinatesMapping.Target2Device(new Point(CoordinatesMapping.RadarCenterX, CoordinatesMapping.RadarCenterY), 0);
				if (AxisMapping.IsXAxis)
				{
					// The spoke runs from the centre to the point at the other axis's maximum.
					Point p = CoordinatesMapping.Logical2Radar(x2, y2); // note lose Z!
					p = CoordinatesMapping.Target2Device(p, 0);
					Line line = new Line();
					line.X1 = centre.X;
					line.Y1 = centre.Y;
					line.X2 = p.X;
					line.Y2 = p.Y;
					shape = line;
				}
				else
				{
					// A circle is placed by its top-left corner, so it is offset by the radius to
					// centre it.
					double radius = CoordinatesMapping.LogicalY2Radius(y1);
					Ellipse ellipse = new Ellipse();
					ellipse.Width = 2 * radius;
					ellipse.Height = 2 * radius;
					ellipse.SetValue(Canvas.TopProperty, centre.Y - radius);
					ellipse.SetValue(Canvas.LeftProperty, centre.X - radius);
					shape = ellipse;
				}
			}
			else
			{
				Point p1 = CoordinatesMapping.Logical2Device(x1, y1, z1);
				Point p2 = CoordinatesMapping.Logical2Device(x2, y2, z2);
				// Snapping to a half pixel makes a one-pixel line cover exactly one device pixel.
				// The clamp keeps the bottom line inside the canvas. For example, with Height 200
				// and y 200: min(199.5, 200) is 199.5, floor gives 199, plus 0.5 gives 199.5.
				if (p1.Y == p2.Y)
				{
					p1.Y = Math.Floor(Math.Min(CoordinatesMapping.Height - 0.5, p1.Y)) + .5;
					p2.Y = p1.Y;
				}
				else if (p1.X == p2.X)
				{
					// Vertical lines snap the same way without a clamp, so x 12.2 becomes 12.5.
					p1.X = Math.Floor(p1.X) + 0.5;
					p2.X = p1.X;
				}

				Line line = new Line();
				line.X1 = p1.X;
				line.Y1 = p1.Y;
				line.X2 = p2.X;
				line.Y2 = p2.Y;
				shape = line;
			}

			shape.Stroke = actualBrush;
			shape.StrokeThickness = StrokeThickness;
			// Each shape gets its own copy of the dash values rather than the property's
			// collection instance.
			DoubleCollection dc = this.StrokeDashArray;
			if (dc != null)
			{
				DoubleCollection sda = new DoubleCollection();
				for (int i = 0; i < dc.Count; ++i)
					sda.Add(dc[i]);
				shape.StrokeDashArray = sda;
			}

			return shape;
		}



	}
}
