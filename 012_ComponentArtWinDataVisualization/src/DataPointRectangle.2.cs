/*
 * Draws one data point as a Grid holding a rounded fill rectangle, with optional outline frames
 * stacked inward as stroked rectangles. Color and ColorShifts changes go to UpdateElementsBrush,
 * and orientation and mapping-mode changes go to UpdateEndPoints. A size change resizes the fill
 * and every frame rectangle already made, then recomputes the gradient end points. Changes to
 * Frames create the frame rectangles that are missing. Any change other than an add discards all
 * of them and rebuilds them from scratch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using ComponentArt.Win.DataVisualization.Common;


namespace ComponentArt.Win.DataVisualization.Charting
{
	public class DataPointRectangle : Grid
	{
		private Rectangle rectangle;
		private LinearGradientBrush linearGradientBrush;

		public DataPointRectangle()
			: base()
		{
			UseLayoutRounding = true;
			rectangle = new Rectangle();
			// These radii hold only until CornerRadius is set; that property writes one value to
			// both.
			rectangle.RadiusX = 5;
			rectangle.RadiusY = 2;
			rectangle.UseLayoutRounding = true;
			Children.Add(rectangle);

			linearGradientBrush = new LinearGradientBrush();
			rectangle.Fill = linearGradientBrush;

			SizeChanged += new SizeChangedEventHandler(DataPointRectangle_SizeChanged);

			Frames = new DataPointRectangleFrameCollection();
			Frames.CollectionChanged += new NotifyCollectionChangedEventHandler(Frames_CollectionChanged);
		}

		/// <summary>
		/// On an add, only the new frames lack a Rectangle, so only they are created. Any other
		/// action resets the children to the fill rectangle alone and clears every frame's
		/// Rectangle, so all frames are rebuilt with new offsets.
		/// </summary>
		void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action != NotifyCollectionChangedAction.Add)
			{
				Children.Clear();
				Children.Add(rectangle);
				foreach (DataPointRectangleFrame frame in Frames)
					frame.Rectangle = null;
			}
			UpdateFrameSet();
		}

		void DataPointRectangle_SizeChanged(object sender, SizeChangedEventArgs e)
		{

			UpdateElementsSize(e.NewSize);

		}


		#region Color DependencyProperty

		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register("Color",
				typeof(Color),
				typeof(DataPointRectangle),
				new PropertyMetadata(OnColorChanged));

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
			dataPointRectangle.UpdateElementsBrush();
		}
		#endregion

		#region IsDataPointVertical DependencyProperty

		public static readonly DependencyProperty IsDataPointVerticalProperty =
			DependencyProperty.Register("IsDataPointVertical",
				typeof(bool),
				typeof(DataPointRectangle),
				new PropertyMetadata(true, OnIsDataPointVerticalChanged));

		public bool IsDataPointVertical
		{
			get { return (bool)GetValue(IsDataPointVerticalProperty); }
			set { SetValue(IsDataPointVerticalProperty, value); }
		}

		private static void OnIsDataPointVerticalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;

			dataPointRectangle.UpdateEndPoints();
		}
		#endregion

		#region IsGradientVertical DependencyProperty

		public static readonly DependencyProperty IsGradientVerticalProperty =
			DependencyProperty.Register("IsGradientVertical",
				typeof(bool),
				typeof(DataPointRectangle),
				new PropertyMetadata(false, OnIsGradientVerticalChanged));

		public bool IsGradientVertical
		{
			get { return (bool)GetValue(IsGradientVerticalProperty); }
			set { SetValue(IsGradientVerticalProperty, value); }
		}

		private static void OnIsGradientVerticalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;

			dataPointRectangle.UpdateEndPoints();
		}
		#endregion

		#region ColorShifts DependencyProperty

		public static readonly DependencyProperty ColorShiftsProperty =
			DependencyProperty.Register("ColorShifts",
				typeof(ColorShiftStopCollection),
				typeof(DataPointRectangle),
				new PropertyMetadata(OnColorShiftsChanged));

		public ColorShiftStopCollection ColorShifts
		{
			get { return (ColorShiftStopCollection)GetValue(ColorShiftsProperty); }
			set { SetValue(ColorShiftsProperty, value); }
		}

		private static void OnColorShiftsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;

			dataPointRectangle.UpdateElementsBrush();
		}
		#endregion

		#region CornerRadius DependencyProperty

		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius",
				typeof(double),
				typeof(DataPointRectangle),
				new PropertyMetadata(OnCornerRadiusChanged));

		public double CornerRadius
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		private static void OnCornerRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
			dataPointRectangle.rectangle.RadiusX = (double)e.NewValue;
			dataPointRectangle.rectangle.RadiusY = (double)e.NewValue;
		}
		#endregion

		#region AbsoluteMappingMode DependencyProperty

		public static readonly DependencyProperty AbsoluteMappingModeProperty =
			DependencyProperty.Register("AbsoluteMappingMode",
				typeof(bool),
				typeof(DataPointRectangle),
				new PropertyMetadata(false, OnAbsoluteMappingModeChanged));

		public bool AbsoluteMappingMode
		{
			get { return (bool)GetValue(AbsoluteMappingModeProperty); }
			set { SetValue(AbsoluteMappingModeProperty, value); }
		}

		private static void OnAbsoluteMappingModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			DataPointRectangle dataPointRectangle = (DataPointRectangle)o;

			dataPointRectangle.UpdateEndPoints();
		}
		#endregion

		public DataPointRectangleFrameCollection Frames { get; private set; }

		/// <summary>
		/// Each frame is inset by the summed thickness of the frames before it. For example, with a
		/// 100x40 fill and thicknesses 2 and 3, the first frame gets margin 0 and size 100x40. The
		/// second gets margin 2 and size 96x36. Margin and StrokeThickness are set only when the
		/// rectangle is created, while the stroke color is recomputed on every pass.
		/// </summary>
		private void UpdateFrameSet()
		{
			double offset = 0;
			Rectangle rect;
			foreach (DataPointRectangleFrame frame in Frames)
			{
				rect = frame.Rectangle;
				if (rect == null)
				{
					rect = new Rectangle();
					rect.UseLayoutRounding = true;
					rect.StrokeThickness = frame.Thickness;

					Children.Add(rect);

					frame.Rectangle = rect;

					rect.Margin = new Thickness(offset);

					rect.StrokeThickness = frame.Thickness;
				}
				// The stroke is the point color shifted by this frame's own ColorShift.
				rect.Stroke = new SolidColorBrush(frame.ColorShift.ApplyOn(Color));

				// The size is clamped at zero when the insets add up to more than the fill.
				rect.Width = System.Math.Max(0, rectangle.Width - 2 * offset);
				rect.Height = System.Math.Max(0, rectangle.Height - 2 * offset);

				offset += frame.Thickness;

			}
		}

		private void UpdateElementsSize(Size size)
		{
			// The fill is sized to the rounded layout size; frame sizes come from these rounded
			// values.
			rectangle.Width = System.Math.Round(size.Width);
			rectangle.Height = System.Math.Round(size.Height);

			double corrected = 0;
			Rectangle rect;
			foreach (DataPointRectangleFrame frame in Frames)
			{
				rect = frame.Rectangle;

				if (rect != null)
				{
					rect.Width = System.Math.Max(0, rectangle.Width - 2 * corrected);
					rect.Height = System.Math.Max(0, rectangle.Height - 2 * corrected);
				}

				corrected += frame.Thickness;
			}

			UpdateEndPoints();
		}

		private void UpdateEndPoints()
		{
			// Upward is true when exactly one of the two flags is set. With the defaults (data
			// point vertical, gradient not vertical), upward is true and the relative gradient
			// runs from (0,0) to (1,0).
			bool upward = (IsGradientVertical != IsDataPointVertical);
			double x = 0;
			double y = 0;
			if (upward)
				x = 1;
			else
				y = 1;

			if (AbsoluteMappingMode)
			{
				// Absolute mode needs a DataPointContext as DataContext; without one, the brush
				// keeps its previous end points and mapping mode.
				DataPointContext context = DataContext as DataPointContext;
				if (context != null)
				{
					if (upward)
					{
						// The gradient runs right to left across the Y axis mapping's full target
						// length, not just across this rectangle.
						x = context.DataPoint.YAxisMapping.TargetLength;
						linearGradientBrush.StartPoint = new Point(x, 0);
						linearGradientBrush.EndPoint = new Point(0, 0);
					}
					else
					{
						y = context.DataPoint.XAxisMapping.TargetLength;
						// The end is anchored at the bottom edge and the gradient spans the X axis
						// target length upward. For example, a height of 80 and a target length of
						// 200 give a start y of -120 and an end y of 80.
						linearGradientBrush.StartPoint = new Point(0, rectangle.Height - y);
						linearGradientBrush.EndPoint = new Point(0, rectangle.Height);
					}

					linearGradientBrush.MappingMode = BrushMappingMode.Absolute;
				}
			}
			else
			{
				linearGradientBrush.StartPoint = new Point(0, 0);
				linearGradientBrush.EndPoint = new Point(x, y);
				linearGradientBrush.MappingMode = BrushMappingMode.RelativeToBoundingBox;
			}
		}

		private void UpdateElementsBrush()
		{
			// Without ColorShifts, the fill is a solid color. With them, gradient stops are
			// derived from Color, and the gradient brush is put back in case a solid fill replaced
			// it earlier.
			if (ColorShifts != null)
			{
				linearGradientBrush.GradientStops = ColorShifts.GradientStopCollection(Color);
				rectangle.Fill = linearGradientBrush;
			}
			else
			{
				rectangle.Fill = new SolidColorBrush(Color);
			}

			Rectangle rect;
			// Frame strokes also follow Color, so they are refreshed here too.
			foreach (DataPointRectangleFrame frame in Frames)
			{
				rect = frame.Rectangle;
				if (rect != null)
				{
					rect.Stroke = new SolidColorBrush(frame.ColorShift.ApplyOn(Color));
				}
			}
		}


	}





}
