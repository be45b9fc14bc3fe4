namespace ComponentArt.Win.DataVisualization.Charting {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;

	/// <summary>
	/// Highlights superior quarter of a RadarChart
	/// </summary>
	public class RadarGlare : MainChartAreaMember, IRadarMainChartAreaMember {

		#region public double Strength

		/// <summary>
		///     Dependency property for <see cref="Strength"/>.
		/// </summary>
		public static readonly DependencyProperty StrengthProperty =
			DependencyProperty.Register(
					"Strength",
					typeof(double),
					typeof(RadarGlare),
					new PropertyMetadata(0.5,
											OnStrengthChanged));

		/// <summary>
		///     Controls the brightness of the glare.
		///		Values between 0 and 1.
		/// </summary>
		/// <remarks>A value of 0 means no glaring and 1 denotes the highest brightness.</remarks>
		public double Strength {
			get {
				return (double)GetValue(StrengthProperty);
			}
			set {
				SetValue(StrengthProperty, value);
			}
		}

		private static void OnStrengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarGlare target = (RadarGlare)o;
			target.BuildVisual();
		}
		#endregion

		private Point centerDevice;
		private double r;

		/// <summary>
		/// Rebuilds the whole glare. Panel opacity is Strength clamped to [0, 1] and halved, so the
		/// default 0.5 gives 0.25 and any value above 1 gives 0.5.
		/// </summary>
		internal override void BuildVisual() {

			if (!CanBuildVisual) {
				return;
			}

			// r is the radius of the largest logical Y value, so the glare covers the outer radar
			// circle.
			centerDevice = CoordinatesMapping.Target2Device(CoordinatesMapping.RadarCenterX, CoordinatesMapping.RadarCenterY, 0);
			r = CoordinatesMapping.LogicalY2Radius(CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue);

			// Cleared first so that each rebuild replaces the previous glare instead of stacking
			// on it.
			Visual.Children.Clear();

			Canvas glarePanel;

			GradientStopCollection gradientStops;

			gradientStops = new GradientStopCollection();
			gradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 0.0 });
			gradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 0.85 });
			// A stop past 1 means the circle never reaches white. At its edge (offset 1), the
			// color is 0.15 / 0.35, about 43%, of the way from black to white.
			gradientStops.Add(new GradientStop { Color = Colors.White, Offset = 1.2 });

			// At angle 90 the gradient runs from top to bottom before the panel is rotated.
			LinearGradientBrush brush0 = new LinearGradientBrush(gradientStops, 90.0);

			Ellipse e0 = GetCircle();
			e0.Fill = brush0;

			glarePanel = new Canvas();
			glarePanel.Children.Add(e0);

			Visual.Children.Add(glarePanel);


			gradientStops = new GradientStopCollection();
			gradientStops.Add(new GradientStop { Color = Colors.White, Offset = 0.0 });
			gradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 1.0 });

			LinearGradientBrush brush1 = new LinearGradientBrush(gradientStops, 90.0);

			Ellipse e1 = GetEllipse();
			e1.Fill = brush1;

			// The clip set below is in the panel's own coordinates, so the rotation turns it too.
			// Because it is a circle about the rotation center, it stays in place.
			glarePanel.Children.Add(e1);



			// Clip the panel to the radar circle to trim ellipses.
			glarePanel.Clip =
				new EllipseGeometry()
				{
					Center = centerDevice,
					RadiusX = r,
					RadiusY = r
				};

			// Rotate whole panel for 45 degress.
			glarePanel.RenderTransform = new RotateTransform() { Angle = -45, CenterX = centerDevice.X, CenterY = centerDevice.Y };

			// At the end scale the opacity of the panel (and of its children) by the strength
			glarePanel.Opacity = Math.Max(0, Math.Min(1, Strength)) * 0.5;

		}


		private Ellipse GetCircle() {
			Ellipse ellipse = new Ellipse();
			ellipse.Width = 2 * r;
			ellipse.Height = 2 * r;
			ellipse.SetValue(Canvas.TopProperty, centerDevice.Y - r);
			ellipse.SetValue(Canvas.LeftProperty, centerDevice.X - r);
			return ellipse;
		}

		/// <summary>
		/// The ellipse is 1.5r wide and r tall, horizontally centered on the radar, with its top at
		/// the top of the radar circle.
		/// </summary>
		private Ellipse GetEllipse() {
			double width = 1.5 * r;
			double height = r;
			Ellipse ellipse = new Ellipse();
			ellipse.Width = width;
			ellipse.Height = height;
			ellipse.SetValue(Canvas.TopProperty, centerDevice.Y - r);
			ellipse.SetValue(Canvas.LeftProperty, centerDevice.X - width * 0.5);
			return ellipse;
		}
	}
}
