/*
 * Fills alternating bands between consecutive coordinate values of one axis. These are rectangles
 * on rectangular charts, and rings or wedges on radar charts. Values come from explicit
 * Coordinates, or else from the axis annotation's major grid values, falling back to label values.
 * Odd chooses whether bands cover the first, third and later gaps, or the second, fourth and later
 * ones. The fill is Brush when set, otherwise a palette stripe brush chosen by axis orientation
 * and Odd. On rectangular charts a StripeTemplate can replace the plain rectangle, and it receives
 * a CoordinateStripeContext. Changing Odd, AxisId, Coordinates or Brush calls UpdateVisual.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;


namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Data context handed to StripeTemplate for one band. For a string axis, MinValue and MaxValue
	/// are the same category value.
	/// </summary>
	public class CoordinateStripeContext
	{
		public Brush Brush { get; internal set; }
		public Rect Rect { get; internal set; }
		public object MinValue { get; internal set; }
		public object MaxValue { get; internal set; }
		public bool Odd { get; internal set; }
		internal AxisCoordinatesMapping AxisMapping { get; set; }
	}

	public class CoordinateStripes : MainChartAreaMember, IXYMainChartAreaMember, IRadarMainChartAreaMember
	{
		Canvas visual;
		Coordinates computedCoordinates;
		Size size = new Size(0, 0);

		public CoordinateStripes()
		{
		}

		/// <summary>
		/// Backed by MajorProperty, which is registered under the name "Odd". The default true
		/// starts bands at the first gap.
		/// </summary>
		public bool Odd
		{
			get { return (bool)GetValue(MajorProperty); }
			set { SetValue(MajorProperty, value); }
		}
		public static readonly DependencyProperty MajorProperty = DependencyProperty.Register("Odd", typeof(bool), typeof(CoordinateStripes), new PropertyMetadata(true, OnMajorChanged));
		static void OnMajorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateStripes uie = (CoordinateStripes)o;
			uie.UpdateVisual();
		}
		
		public string AxisId 
		{ 
			get { return (string)GetValue(AxisIdProperty); }
			set { SetValue(AxisIdProperty, value);} 
		}
		public static readonly DependencyProperty AxisIdProperty =
			DependencyProperty.Register("AxisId", typeof(string), typeof(CoordinateStripes),
			new PropertyMetadata(null, OnAxisIdChanged));
		static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateStripes uie = (CoordinateStripes)o;
			uie.UpdateVisual();
		}		

		public Coordinates Coordinates
		{
			get { return (Coordinates)GetValue(CoordinatesProperty); }
			set { SetValue(CoordinatesProperty, value); }
		}
		public static readonly DependencyProperty CoordinatesProperty = DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(CoordinateStripes), new PropertyMetadata(null, OnCoordinatesChanged));
		static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateStripes uie = (CoordinateStripes)o;
			uie.UpdateVisual();
		}
		
		public Brush Brush
		{
			get { return (Brush)GetValue(BrushProperty); }
			set { SetValue(BrushProperty, value); }
		}
		public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(CoordinateStripes), new PropertyMetadata(null, OnBrushChanged));
		static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateStripes uie = (CoordinateStripes)o;
			uie.UpdateVisual();
		}

		public DataTemplate StripeTemplate
		{
			get { return (DataTemplate)GetValue(StripeTemplateProperty); }
			set { SetValue(StripeTemplateProperty, value); }
		}
		public static readonly DependencyProperty StripeTemplateProperty =
			DependencyProperty.Register("StripeTemplate", typeof(DataTemplate), typeof(CoordinateStripes),
			new PropertyMetadata(null, OnStripeTemplateChanged));
		static void OnStripeTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CoordinateStripes uie = (CoordinateStripes)o;
			uie.UpdateVisual();
		}
		DataTemplate ActualStripeTemplate
		{
			get
			{
				return StripeTemplate;
			}
		}
		/// <summary>
		/// Brush wins whenever it has been set, even to null. Otherwise, for example, an x axis
		/// with Odd false uses SecondaryVerticalStripeBrush. A null result makes both create
		/// methods draw nothing.
		/// </summary>
		Brush ActualBrush
		{
			get
			{
				if (Utils.IsSet(BrushProperty, this))
 					return Brush;
				else
				if (AxisMapping.IsXAxis)
				{
					if (!Odd)
						return Context.Chart.ChartPalette.SecondaryVerticalStripeBrush;
					else
						return Context.Chart.ChartPalette.PrimaryVerticalStripeBrush;
				}
				else
				{
					if (!Odd)
						return Context.Chart.ChartPalette.SecondaryHorizontalStripeBrush;
					else
						return Context.Chart.ChartPalette.PrimaryHorizontalStripeBrush;
				}
			}
		}
		
		/// <summary>
		/// Explicit Coordinates win; the setter only writes the computed field.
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

		public override void CreateVisual(object context)
		{
			this.Context = context as IMainChartAreaMemberContext;
			
			PrepareYAxis();		
			Visual.Children.Clear();			
			visual = null;
			BuildVisual();
			if (visual != null)
				Visual.Children.Add(visual);
		}
			

		internal Axis ActualAxis
		{
			get { return Chart.ChartAreasManager.AllAxes[AxisId]; }
		}
		
		/// <summary>
		/// Computed coordinates are filled only while ActualCoordinates is null. Once set, later
		/// builds reuse them and only rebind the axis instead of rereading the annotation. Unlike
		/// grid lines, stripes always start from major grid values.
		/// </summary>
		bool PrepareCoordinates()
		{
			Axis axis = ActualAxis;		
			if (axis == null)
				return false;
			if (ActualCoordinates == null)
			{
				AxisAnnotation annotation = axis.ActualAnnotation;
				if (annotation == null)
					annotation = axis.GetDefaultAxisAnnotation();
				if (annotation == null)
					return false;
					
				ActualCoordinates = annotation.ActualMajorGridLineCoordinates;
				if (ActualCoordinates == null || ActualCoordinates.GetCoordinateValues().Count == 0)
					ActualCoordinates = annotation.ActualLabelCoordinates;
			}
			else
			{
				ActualCoordinates.Axis = axis;
			}

			return ActualCoordinates != null && ActualCoordinates.GetCoordinateValues().Count > 0;
		}

		bool PrepareStyle()
		{
			return true;
		}

		AxisCoordinatesMapping AxisMapping
		{
			get
			{
				// Any id other than "XAxis" maps through YAxisMapping.
				if (this.AxisId == "XAxis")
					return CoordinatesMapping.XAxisMapping;
				return CoordinatesMapping.YAxisMapping;
			}
		}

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
		/// When Context is missing or no values exist, the previous canvas and visuals entries are
		/// left untouched. Otherwise the new canvas replaces the "MainVisual" entry.
		/// </summary>
		internal override void BuildVisual()
		{
			if (Context == null || !PrepareCoordinates() || !PrepareStyle())
				return;

			visual = new Canvas();
			visual.Children.Clear();
			visual.Width = CoordinatesMapping.Width;
			visual.Height = CoordinatesMapping.Height;

			if (ActualCoordinates != null)
			{
				Collection<Coordinate> list = ActualCoordinates.GetCoordinateValues();
				Chart.Trace("Stripes coordinates [" +  ActualCoordinates.GetHashCode() +  "] = " + ActualCoordinates.ToString());
				if (Chart is RadarChart)
					this.CreateRadarVisualStripes(list);
				else
					this.CreateXYVisualStripes(list);
			}


			visuals.Clear();
			visuals.Add("MainVisual", visual);
		}


		/// <summary>
		/// Pairs neighbouring values (i, i+1), stepping by two. With five values, Odd true gives
		/// pairs (0,1) and (2,3), and Odd false gives (1,2) and (3,4).
		/// </summary>
		internal void CreateRadarVisualStripes(Collection<Coordinate> annotationValues)
		{
			if (annotationValues == null || annotationValues.Count == 0)
				return;
			
			if (ActualBrush == null)
				return;

			ChartCoordinatesMapping coords = CoordinatesMapping;
			AxisCoordinatesMapping otherAxisCoords = AxisMapping.IsXAxis ? coords.YAxisMapping : coords.XAxisMapping; 
			double omin = otherAxisCoords.ActualLogicalMinValue;
			double omax = otherAxisCoords.ActualLogicalMaxValue;

			Canvas canvas = new Canvas();

			PathGeometry pg = new PathGeometry();

			int start = Odd ? 0 : 1;
			for (int i = start; i < annotationValues.Count-1; i += 2)
			{
				Shape shape;

				double value1 = annotationValues[i].LogicalValue;
				double value2 = annotationValues[i + 1].LogicalValue;
				Point centre = coords.Target2Device(CoordinatesMapping.RadarCenterX, CoordinatesMapping.RadarCenterY, 0);

				if (!AxisMapping.IsXAxis)
				{
					// A ring is one polygon. It traces the inner circle over 201 points (j up to
					// and including 200 closes it), then returns along the outer circle in
					// reverse.
					int points = 200;
					double r1 = CoordinatesMapping.LogicalY2Radius(value1);
					double r2 = CoordinatesMapping.LogicalY2Radius(value2);
					Polygon polygon = new Polygon();
					double angle = 2 * Math.PI / points;
					for (int j = 0; j <= points; ++j)		// go out (arc 1)
						polygon.Points.Add(new Point(centre.X + r1 * Math.Cos(j * angle), centre.Y + r1 * Math.Sin(j * angle)));
					for (int j = 0; j <= points; ++j)		// come back (arc 2)
						polygon.Points.Add(new Point(centre.X + r2 * Math.Cos(2 * Math.PI - j * angle), centre.Y + r2 * Math.Sin(2 * Math.PI - j * angle)));

					shape = polygon;
				}
				else
				{
					double angle1 = CoordinatesMapping.LogicalX2Angle(value1);
					double angle2 = CoordinatesMapping.LogicalX2Angle(value2);
					double r = CoordinatesMapping.LogicalY2Radius(omax);
					// A wedge runs from the centre to the radius of the other axis's maximum. The
					// segment count grows with the arc, about 100 per π plus 2. A span of π/2
					// gives 52 segments: 53 arc points plus the centre.
					int points = (int)((angle2 - angle1) / Math.PI * 100 + 2);
					Polygon polygon = new Polygon();
					polygon.Points.Add(new Point(centre.X, centre.Y));
	 
					double angle = (angle2 - angle1) / points;
					for (int j = 0; j <= points; ++j)
						polygon.Points.Add(new Point(centre.X + r * Math.Cos(angle1 + j * angle), centre.Y + r * Math.Sin(angle1 + j * angle)));

					shape = polygon;
				}

				shape.Fill = ActualBrush;
				canvas.Children.Add(shape);
			}

			this.visual.Children.Add(canvas);
		}


		internal void CreateXYVisualStripes(Collection<Coordinate> annotationValues)
		{
			if (annotationValues == null || annotationValues.Count == 0)
				return;

			if (ActualBrush == null)
				return;

			ChartCoordinatesMapping coords = CoordinatesMapping;
			// The y mapping used below is pointed at this axis's own mapping, so it maps through
			// that axis's range.
			if (AxisId != "XAxis")		// can be YAxis, YAxis2 etc
				coords.YAxisMapping = ActualAxis.AxisMapping;

			AxisCoordinatesMapping otherAxisCoords = AxisMapping.IsXAxis ? coords.YAxisMapping : coords.XAxisMapping; 
			double omin = otherAxisCoords.ActualLogicalMinValue;
			double omax = otherAxisCoords.ActualLogicalMaxValue;
			double min = AxisMapping.ActualLogicalMinValue;
			double max = AxisMapping.ActualLogicalMaxValue;

			bool isString = AxisMapping.Dimension is DataDimensionString;

			Canvas canvas = new Canvas();
			PathGeometry pg = new PathGeometry();
			int start = Odd ? 0 : 1;
			// A string axis gives each category its own band from Data2Logical(value, 0) to
			// Data2Logical(value, 1). Numeric values bound count-1 gaps. For example, values 0,
			// 10, 20, 30 with Odd true give bands 0–10 and 20–30.
			int count = isString ? annotationValues.Count : (annotationValues.Count-1);
			for (int i = start; i < count; i += 2)
			{
				double value1, value2;
				if (isString)
				{
										
					value1 = AxisMapping.Data2Logical(annotationValues[i].Value, 0);
					value2 = AxisMapping.Data2Logical(annotationValues[i].Value, 1);
				}
				else
				{
					value1 = annotationValues[i].LogicalValue;
					value2 = annotationValues[i + 1].LogicalValue;
					// Clamping to the visible range trims bands, and collapsed ones are skipped.
					// With range 5–25, band 0–10 becomes 5–10 and band 20–30 becomes 20–25.
					value1 = Math.Max(min, value1);
					value2 = Math.Min(max, value2);
					if (value1 >= value2)
						continue;
				}

				Point p1, p2;
				if (AxisMapping.IsXAxis)
				{
					// The band spans the other axis's full range, from its minimum corner to its
					// maximum corner.
					p1 = coords.Logical2Device(value1, omin, coords.Depth);
					p2 = coords.Logical2Device(value2, omax, coords.Depth);
				}
				else
				{
					p1 = coords.Logical2Device(omin, value1, coords.Depth);
					p2 = coords.Logical2Device(omax, value2, coords.Depth);
				}

				// Only this band is skipped; the others are still drawn.
				if (!ValidPoint(p1) || !ValidPoint(p2))
					continue;				// should pick up during resize

				// The rectangle is normalised from two opposite corners, whichever order they came
				// in.
				Rect rect = new Rect();
				rect.X = Math.Min(p1.X, p2.X);
				rect.Y = Math.Min(p1.Y, p2.Y);
				rect.Width = Math.Max(0.0, Math.Abs(p2.X - p1.X));
				rect.Height = Math.Max(0.0, Math.Abs(p2.Y - p1.Y));

				FrameworkElement el;
				if (ActualStripeTemplate != null)
				{
					// The template root must be a FrameworkElement; its data context describes
					// this band.
					el = ActualStripeTemplate.LoadContent() as FrameworkElement;
					el.DataContext = new CoordinateStripeContext() { AxisMapping = AxisMapping, Brush = ActualBrush, MinValue=annotationValues[i].Value, MaxValue=isString ? annotationValues[i].Value : annotationValues[i+1].Value, Odd = Odd, Rect=rect };
				}
				else
				{
					el = new Rectangle() { Fill = ActualBrush };
				}

				el.Width = Math.Max(0, rect.Width);
				el.Height = Math.Max(0, rect.Height);
				el.SetValue(Canvas.LeftProperty, rect.X);
				el.SetValue(Canvas.TopProperty, rect.Y);

				canvas.Children.Add(el);
			}

			this.visual.Children.Add(canvas);
		}

		bool ValidPoint(Point p)
		{
			// A point is usable only when both coordinates are finite numbers.
			return !double.IsInfinity(p.X) && !double.IsNaN(p.X) && !double.IsInfinity(p.Y) && !double.IsNaN(p.Y);
		}



	}
}
