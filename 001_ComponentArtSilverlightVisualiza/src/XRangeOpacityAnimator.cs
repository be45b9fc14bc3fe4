using ComponentArt.Silverlight.UI.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	/// <summary>
	/// Fades the chart's center canvas everywhere outside an x range through a horizontal opacity
	/// mask. The range stays fully opaque, while the alpha outside it follows the progress value.
	/// The x coordinates are converted to canvas pixels once, when the Prepared status arrives, and
	/// reused on every progress step.
	/// </summary>
	public class XRangeOpacityAnimator : ProgressAnimator
	{
		double x0Canvas, x1Canvas;
		double canvasWidth;
		FrameworkElement visual;

		public XRangeOpacityAnimator(Chart chart, object x0Coordinate, object x1Coordinate, bool fadeIn)
			: this()
		{
			this.Chart = chart;
			this.X0Coordinate = x0Coordinate;
			this.X1Coordinate = x1Coordinate;
			if (fadeIn)
			{
				this.From = 0;
				this.To = 1;
			}
			else
			{
				this.From = 1;
				this.To = 0;
			}
		}

		public XRangeOpacityAnimator()
			: base()
		{
		}

		public Chart Chart { get; set; }

		public object X0Coordinate { get; set; }

		public object X1Coordinate { get; set; }

		public override void SetStatus(Animator.AnimationStatus status)
		{
			// Without a chart or any coordinate, the call returns before the base class sees the
			// status. When only one coordinate is given, it is used for both ends.
			if (this.Chart == null || (X0Coordinate == null && X1Coordinate == null))
				return;

			if (status == AnimationStatus.Prepared)
			{
				if (X0Coordinate == null)
					X0Coordinate = X1Coordinate;
				else if (X1Coordinate == null)
					X1Coordinate = X0Coordinate;

				this.visual = this.Chart.Coordinates.CenterCanvas;
				this.canvasWidth = this.Chart.Coordinates.CenterCanvasWidth;
				Axis axis = this.Chart.XAxis;
				DataDimension dimension = axis.Dimension;
				// Uses the logical minimum of the start coordinate and the logical maximum of the
				// end, so the range covers both values in full.
				x0Canvas = axis.Logical2Device(dimension.LogicalMin(X0Coordinate));
				x1Canvas = axis.Logical2Device(dimension.LogicalMax(X1Coordinate));
			}

			base.SetStatus(status);
		}

		/// <summary>
		/// Example: canvas width 400, range 100 to 300 and p 0.5 give alpha 127 outside the range.
		/// The stops fall at 0, 0.2475, 0.25, 0.75, 0.7525 and 1, and the one-pixel gaps make sharp
		/// edges.
		/// </summary>
		public override void HandleProgress(double p)
		{
			GradientStopCollection gradientStopCollection = new GradientStopCollection ();
			GradientStop st;
			Color c1 = Color.FromArgb((byte)(p * 255.0), 0, 0, 0);
			Color c2 = Color.FromArgb((byte)(255), 0, 0, 0);
			
			st = new GradientStop();
			st.Color = c1;
			st.Offset = 0.00;
			gradientStopCollection.Add(st);
			
			if (x0Canvas > 1)
			{
				st = new GradientStop();
				st.Color = c1;
				st.Offset = (x0Canvas - 1) / this.canvasWidth;
				gradientStopCollection.Add(st);
			}
			
			st = new GradientStop();
			st.Color = c2;
			st.Offset = x0Canvas / this.canvasWidth;
			gradientStopCollection.Add(st);
			
			st = new GradientStop ();
			st.Color = c2;
			st.Offset = x1Canvas / this.canvasWidth;
			gradientStopCollection.Add(st);

			// When the range reaches within one pixel of the right edge, the trailing stops are
			// left out, so the last opaque stop carries on to the end.
			if (x1Canvas < this.canvasWidth - 1)
			{ 
				st = new GradientStop();
				st.Color = c1;
				st.Offset = (x1Canvas + 1) / this.canvasWidth;
				gradientStopCollection.Add(st);

				st = new GradientStop();
				st.Color = c1;
				st.Offset = 1.00;
				gradientStopCollection.Add(st);
			}

			LinearGradientBrush lgBrush = new LinearGradientBrush 
                                     (gradientStopCollection, 
                                      0); // Angle of 0 degrees makes the gradient horizontal

			this.visual.OpacityMask = lgBrush;
		}
	}
};
