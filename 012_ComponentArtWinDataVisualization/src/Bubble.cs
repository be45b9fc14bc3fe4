/*
 * Draws a round bubble marker from three ellipses stacked in a grid: a filled body, a translucent
 * white highlight in the top middle cell, and an outline on top. The Brush, HasGradient,
 * BorderThickness and HasReflection dependency properties update those ellipses through their
 * change callbacks. With a gradient, the body and outline use a vertical blend from the chosen
 * solid color down to a darker shade of it. Without one, they use the brush as set.
 */
using System ;
using System.Windows ;
using System.Windows.Controls ;
using System.Windows.Media ;
using System.Windows.Media.Animation ;
using System.Windows.Shapes ;
using ComponentArt.Win.DataVisualization.Utils ;
using ComponentArt.Win.DataVisualization.Input;

namespace ComponentArt.Win.DataVisualization.Charting
{
	public class Bubble : Grid
	{
		public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(Bubble), new PropertyMetadata(null, OnBrushChanged));
		public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(double), typeof(Bubble), new PropertyMetadata(1d, OnBorderThicknessChanged));
		public static readonly DependencyProperty HasReflectionProperty = DependencyProperty.Register("HasReflection", typeof(bool), typeof(Bubble), new PropertyMetadata(true, OnHasReflectionChanged));
		public static readonly DependencyProperty HasGradientProperty = DependencyProperty.Register("HasGradient", typeof(bool), typeof(Bubble), new PropertyMetadata(true, OnHasGradientChanged));

		private Ellipse mainEllipse;
		private Ellipse borderEllipse;
		private Ellipse reflectionEllipse;

		private Brush mainBrush = new SolidColorBrush(Colors.Red);

		public Bubble()
		{
			// Two equal rows and columns in the ratio 1:6:1 place the highlight in the top half,
			// across the middle three quarters of the width.
			this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			mainEllipse = new Ellipse();
			// The spans cover every row and column, so the body fills the whole bubble.
			mainEllipse.SetValue(Grid.RowSpanProperty, 3);
			mainEllipse.SetValue(Grid.ColumnSpanProperty, 3);
			mainEllipse.Fill = mainBrush;
			this.Children.Add(mainEllipse);

			reflectionEllipse = new Ellipse();
			reflectionEllipse.SetValue(Grid.RowProperty, 0);
			reflectionEllipse.SetValue(Grid.ColumnProperty, 1);

			var gradientStops = new GradientStopCollection();
			// The highlight fades from white at alpha 180 at the top of its cell to fully
			// transparent at the bottom.
			gradientStops.Add(new GradientStop() { Offset = 0, Color = Color.FromArgb(180, 255, 255, 255) });
			gradientStops.Add(new GradientStop() { Offset = 1, Color = Color.FromArgb(0, 255, 255, 255) });

			reflectionEllipse.Fill = new LinearGradientBrush() { GradientStops = gradientStops , StartPoint = new Point(0,0) , EndPoint = new Point(0,1)};


			this.Children.Add(reflectionEllipse);

			// The outline is added last, so it is drawn above the body and the highlight.
			borderEllipse = new Ellipse();
			borderEllipse.SetValue(Grid.RowSpanProperty, 3);
			borderEllipse.SetValue(Grid.ColumnSpanProperty, 3);
			borderEllipse.Fill = null;
			borderEllipse.Stroke = GetGradientBrush();
			borderEllipse.StrokeThickness = 1;
			this.Children.Add(borderEllipse);

			// HasGradient defaults to true, so this replaces the fills set above with the gradient
			// made from the default red.
			UpdateBrush();
		}

		public Brush Brush
		{
			get
			{
				return (Brush)this.GetValue(Bubble.BrushProperty);
			}
			set
			{
				this.SetValue(Bubble.BrushProperty, value);
			}
		}
		private static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var bubble = (Bubble)o;
			// Any brush is stored, but only a SolidColorBrush is tinted into a gradient; a null or
			// non-solid brush gets the shading fallback while HasGradient is true.
			bubble.mainBrush = e.NewValue as Brush;
			bubble.UpdateBrush();
		}

		public double BorderThickness
		{
			get
			{
				return (double)this.GetValue(Bubble.BorderThicknessProperty);
			}
			set
			{
				this.SetValue(Bubble.BorderThicknessProperty, value);
			}
		}
		private static void OnBorderThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var bubble = (Bubble)o;
			bubble.borderEllipse.StrokeThickness = (double)e.NewValue;
		}

		public bool HasReflection
		{
			get
			{
				return (bool)this.GetValue(Bubble.HasReflectionProperty);
			}
			set
			{
				this.SetValue(Bubble.HasReflectionProperty, value);
			}
		}
		private static void OnHasReflectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var bubble = (Bubble)o;
			bubble.reflectionEllipse.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
		}

		public bool HasGradient
		{
			get
			{
				return (bool)this.GetValue(Bubble.HasGradientProperty);
			}
			set
			{
				this.SetValue(Bubble.HasGradientProperty, value);
			}
		}
		private static void OnHasGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var bubble = (Bubble)o;
			bubble.UpdateBrush();
		}

		private void UpdateBrush()
		{
			Brush brush;
			if (HasGradient)
			{
				brush = GetGradientBrush();
			}
			else
			{
				brush = mainBrush;
			}

			mainEllipse.Fill = brush;
			borderEllipse.Stroke = brush;
		}
		
		private Brush GetGradientBrush()
		{
			// Darkens the color by removing 70% of its channel sum. Each pass takes the same
			// amount from every nonzero channel, capped at the smallest nonzero channel so that
			// none goes below zero, and at most three passes run. Example: (200,100,50) sums to
			// 350, so the target is 105. The first pass finds a minimum of 50 and n of 3, so it
			// subtracts 35 from each channel, giving (165,65,15) and a target of 0. The loop then
			// stops, and the gradient runs from (200,100,50) to (165,65,15).
			var scb = mainBrush as SolidColorBrush;
			Color color1, color2;

			if (scb != null)
			{
				var c0 = scb.Color;
				color1 = c0;

				var percentage = 0.7;

				int r = c0.R;
				int g = c0.G;
				int b = c0.B;

				var sum = r + g + b;
				var target = (int)(sum * (1 - percentage));

				for (int j = 0; j < 3; j++)
				{
					if (target <= 0)
						break;

					int min = 255;
					int n = 0;

					if (r > 0)
					{
						min = r;
						n = 1;
					}
					if (0 < g)
					{
						min = Math.Min(min, g);
						n++;
					}
					if (0 < b)
					{
						min = Math.Min(min, b);
						n++;
					}
					int subs = target / Math.Max(n, 1);
					subs = Math.Min(subs, min);
					if (r > 0)
					{
						r -= subs;
						target -= subs;
					}
					if (g > 0)
					{
						g -= subs;
						target -= subs;
					}
					if (b > 0)
					{
						b -= subs;
						target -= subs;
					}
				}

				color2 = Color.FromArgb(255, (byte)r, (byte)g, (byte)b);
			}
			else
			{
				// A null or non-solid brush gets a shading overlay that runs from transparent
				// black to black at alpha 80.
				color1 = Color.FromArgb(0, 0, 0, 0);
				color2 = Color.FromArgb(80, 0, 0, 0);
			}

			var gradientStops = new GradientStopCollection();
			gradientStops.Add(new GradientStop() { Offset = 0, Color = color1 });
			gradientStops.Add(new GradientStop() { Offset = 1, Color = color2 });

			// In relative units, (0,0) to (0,1) runs from top to bottom, so the darker stop sits
			// at the bottom of the bubble.
			var brush = new LinearGradientBrush() { GradientStops = gradientStops, StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };

			return brush;
		}
	}
}
