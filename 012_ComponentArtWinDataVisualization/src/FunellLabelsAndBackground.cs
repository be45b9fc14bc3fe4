/*
 * Lays out a funnel chart's labels and the coloured stripes behind its segments. Render calls
 * RenderLabels first. RenderLabels clears all four canvases and builds one label per segment from
 * each enabled template. It sizes the left and right annotation areas on the Funnel to fit the
 * widest label, re-renders the funnel when either area has width, and stores separator y
 * coordinates in LeftY and RightY. Only when that pass succeeds does RenderBackground draw one
 * polygon per segment on each side, spanning vertically between the separators and bounded on the
 * inner edge by the funnel outline. Apart from LeftY and RightY, which carry positions from label
 * placement to background drawing, all state is read from or written to the owning Funnel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Helper class: rendering labels and background.
	/// </summary>
	internal class FunellLabelsAndBackground
	{
		#region private variables
		/// <summary>
		/// The owning chart; the accessors below read through to it, so they always reflect its
		/// current values.
		/// </summary>
		internal Funnel Funnel { get; private set; }
		internal FunnelGeometry Geometry { get { return Funnel.Geometry; } }
		internal FunnelSegments Segments { get { return Funnel.Segments; } }
		/// <summary>
		/// Coordinates of horizontal separators between background fills on the left.
		/// </summary>
		internal double[] LeftY { get; set; }

		/// <summary>
		/// Coordinates of horizontal separators between background fills on the right.
		/// </summary>
		internal double[] RightY { get; set; }

		private Size Size { get { return Funnel.Size; } }

		private Canvas LeftCanvas { get { return Funnel.LeftCanvas; } }
		private Canvas RightCanvas { get { return Funnel.RightCanvas; } }
		private Canvas CenterCanvas { get { return Funnel.CenterCanvas; } }
		private Canvas BackgroundCanvas { get { return Funnel.BackgroundCanvas; } }

		// Annotation sizes
		private double LeftAnnotationsWidth { get { return Funnel.LeftAnnotationsWidth; } set { Funnel.LeftAnnotationsWidth = value; } }
		/// <summary>
		/// These setters write straight into the Funnel, so the widths chosen during label
		/// rendering are visible to the Funnel itself.
		/// </summary>
		private double RightAnnotationsWidth { get { return Funnel.RightAnnotationsWidth; } set { Funnel.RightAnnotationsWidth = value; } }

		private bool ShowLeftStripes { get { return Funnel.ShowLeftStripes; } }
		private bool ShowRightStripes { get { return Funnel.ShowRightStripes; } }

		private bool ShowLeftSegmentLines { get { return Funnel.ShowLeftSegmentLines; } }
		private bool ShowRightSegmentLines { get { return Funnel.ShowRightSegmentLines; } }

		/// <summary>
		/// Brush for stripes on the left
		/// </summary>
		private Brush LeftStripesBrush(FunnelSegment segment)
		{
			// The settings come from the segment's own Funnel. The priority order is: an
			// explicitly set, non-null brush; then the segment's ActualSideColor, passed through
			// the shift gradient when one is non-null and otherwise used as a solid brush; then
			// the default from DefaultValues(). For example, with LeftStripesUseSegmentColor true
			// and no gradient, the result is a SolidColorBrush of ActualSideColor.
			Funnel funnel = segment.Funnel;
			if (Utils.IsSet(Funnel.LeftStripesBrushProperty, funnel) && funnel.LeftStripesBrush != null)
			{ 
				return funnel.LeftStripesBrush;
			}
			else if (funnel.LeftStripesUseSegmentColor || Utils.IsSet(Funnel.LeftStripesShiftGradientProperty, funnel))
			{
				if (funnel.LeftStripesShiftGradient != null) // assume if a gradient is set it's the best one
				{
					return funnel.LeftStripesShiftGradient.GetBrush(segment.ActualSideColor);
				}
				else
				{
					return new SolidColorBrush(segment.ActualSideColor);
				}
			}
			else // default
			{
				return funnel.DefaultValues()["LeftStripesBrush"] as Brush;
			}
		}

		/// <summary>
		/// Brush for lines between segments on the left
		/// </summary>
		private Brush LeftSegmentLinesBrush { get { return Funnel.ActualLeftSegmentLinesBrush; } }

		/// <summary>
		/// Brush for stripes on the right
		/// </summary>
		private Brush RightStripesBrush(FunnelSegment segment)
		{
			// The right-side brush follows the same priority order as LeftStripesBrush, using the
			// Right settings.
			Funnel funnel = segment.Funnel;
			if (Utils.IsSet(Funnel.RightStripesBrushProperty, funnel) && funnel.RightStripesBrush != null)
			{
				return funnel.RightStripesBrush;
			}
			else if (funnel.RightStripesUseSegmentColor || Utils.IsSet(Funnel.RightStripesShiftGradientProperty, funnel))
			{
				if (funnel.RightStripesShiftGradient != null) // assume if a gradient is set it's the best one
				{
					return funnel.RightStripesShiftGradient.GetBrush(segment.ActualSideColor);
				}
				else
				{
					return new SolidColorBrush(segment.ActualSideColor);
				}
			}
			else // default
			{
				return funnel.DefaultValues()["LeftStripesBrush"] as Brush;
			}
		}

		/// <summary>
		/// Brush for lines between segments on the right
		/// </summary>
		private Brush RightSegmentLinesBrush { get { return Funnel.ActualRightSegmentLinesBrush; } }


		#endregion private variables

		public FunellLabelsAndBackground(Funnel funnel)
		{
			this.Funnel = funnel;
		}

		#region internal methods

		/// <summary>
		/// Renders annotations and then background, in needed.
		/// </summary>
		internal void Render()
		{
			// The background depends on annotation widths and separators that only exist after
			// labels are rendered. Forcing layout before drawing lets the stripes use the updated
			// sizes.
			if (RenderLabels())
			{
				Funnel.UpdateLayout();
				RenderBackground();
			}
		}

		/// <summary>
		/// Renders the annotations and raises space so that no annotation is cut off.
		/// </summary>
		/// <returns>
		/// True if rendering succeeded, false if nothing is rendered (too small dimmensions etc.)
		/// </returns>
		internal bool RenderLabels()
		{
			// clear annotation sizes
			LeftAnnotationsWidth = 0;
			// Widths and canvases are reset before the validity check, so an invalid state leaves
			// empty canvases rather than labels from an earlier pass.
			RightAnnotationsWidth = 0;

			// clear the canvases
			BackgroundCanvas.Children.Clear();
			LeftCanvas.Children.Clear();
			RightCanvas.Children.Clear();
			CenterCanvas.Children.Clear();

			// check validity
			if (Size.IsEmpty || !Funnel.IsLoaded || Segments == null || Segments.Count == 0)
			{
				// Returning false makes Render skip the background entirely.
				return false;
			}

			// clear annotation sizes
			LeftAnnotationsWidth = 0;
			RightAnnotationsWidth = 0;

			int i;
			double size;
			for (i = 0; i < Segments.Count; i++)
			{
				// The size is reset for each segment, so a hidden side contributes 0 instead of
				// the other side's width.
				size = 0;
				if (Funnel.ShowLeftLabels)
				{
					size = CreateLabel(Segments[i], Funnel.ActualLeftLabelsTemplate, LeftCanvas, HorizontalAlignment.Left);
					// Each side's width becomes the widest label across all segments.
					LeftAnnotationsWidth = Math.Max(LeftAnnotationsWidth, size);
				}
				if (Funnel.ShowRightLabels)
				{
					size = CreateLabel(Segments[i], Funnel.ActualRightLabelsTemplate, RightCanvas, HorizontalAlignment.Right);
					RightAnnotationsWidth = Math.Max(RightAnnotationsWidth, size);
				}
			}

			// The left width gets 5 units of padding and is at least 30% of the funnel width. For
			// example, a widest label of 40 with a geometry width of 200 gives max(45, 60) = 60.
			// The right width gets no such adjustment.
			if (LeftAnnotationsWidth > 0)
			{
				// adding 5 just make it look nicer
				LeftAnnotationsWidth = Math.Max(LeftAnnotationsWidth + 5, 0.3 * this.Funnel.Geometry.Width);
			}

			// resize
			LeftCanvas.Width = Geometry.Width / 2;
			// The left canvas spans half the funnel width, with a right margin of the left width
			// minus that half. With 60 and 200, the canvas is 100 wide and its right margin is
			// -40.
			LeftCanvas.Margin = new Thickness(0, 0, LeftAnnotationsWidth - Geometry.Width / 2, 0);
			RightCanvas.Width = RightAnnotationsWidth;
			if (RightAnnotationsWidth + LeftAnnotationsWidth > 0)
			{
				// The funnel is re-rendered only when some side area has width. The center labels
				// and separators below read Geometry after this point.
				Funnel.RenderFunnel();
			}

			// set width of annotations containers
			foreach(UIElement ele in LeftCanvas.Children)
			{
				if (ele is FrameworkElement)
				{
					(ele as FrameworkElement).Width = LeftAnnotationsWidth;
				}
			}
			
			// center annotations size does not influence positions of other containers
			for (i = 0; i < Segments.Count; i++)
			{
				// Center labels are created after the re-render and place themselves from the
				// current geometry; their widths are ignored.
				if (Funnel.ShowCenterLabels)
				{
					CreateLabel(Segments[i], Funnel.ActualCenterLabelsTemplate, CenterCanvas, HorizontalAlignment.Center);
				}
			}

			// LeftY and RightY are refreshed for sides that show labels; otherwise they are reset
			// so the background falls back to the segment boundaries.
			if (Funnel.ShowLeftLabels)
				LeftY = RenderLabelsInSection(LeftCanvas, Funnel.BackgroundAreasSeparatorHeight);
			else
				LeftY = null;

			if (Funnel.ShowRightLabels)
				RightY = RenderLabelsInSection(RightCanvas, Funnel.BackgroundAreasSeparatorHeight);
			else
				RightY = null;

			return true;
		}
	
		/// <summary>
		/// Places annotations of one canvas in their final place
		/// </summary>
		/// <returns>
		/// Array of delimiter positions, to help placing other canvas's objects.
		/// </returns>
		private double[] RenderLabelsInSection(Canvas canvas, double minDistance)
		{
			// sections are allways the same size, so check the number of segments
			int segmentNumber = Segments.Count;
			// With no segments there are no separators, and the caller receives null.
			if (segmentNumber == 0)
				return null;

			// calculate positions
			double[] y = CalculateLabelYCoordinates(canvas, minDistance);

			// render labels
			for (int i = 0; i < segmentNumber && i < canvas.Children.Count; i++)
			{
				// This relies on the canvas holding one label per segment, added in segment order,
				// as RenderLabels does.
				var label = canvas.Children[i] as FrameworkElement;
				// Placement stops at the first non-FrameworkElement child or NaN position, so
				// later labels keep the positions CreateLabel gave them.
				if (label == null || double.IsNaN(y[i]))
					break;

				label.SetValue(Canvas.TopProperty, y[i]);
				// A label fills the band down to the next separator minus the gap, except the
				// last, which has no gap below it. For y = [0, 50, 100] and minDistance 4, the
				// heights are 46 and 50.
				label.Height = y[i + 1] - y[i] - ( i == segmentNumber - 1? 0 : minDistance);
				label.Width = canvas.Width;
			}

			// delete excess labels
			while (canvas.Children.Count > segmentNumber)
			{
				// Children beyond the segment count are removed one at a time from index
				// segmentNumber.
				canvas.Children.RemoveAt(segmentNumber);
			}

			return y;
		}

		#endregion internal methods

		#region labels

		/// <summary>
		/// Prepares the content and determines maximum size, but not positions.
		/// </summary>
		/// <returns>Width of the annotation</returns>
		private double CreateLabel(FunnelSegment segment, DataTemplate dataTemplate, Canvas canvas
			, HorizontalAlignment alignment)
		{
			// Without a template nothing is added, and the width contribution is 0.
			if (dataTemplate == null)
				return 0;

			FrameworkElement label = null;
			try
			{
				label = dataTemplate.LoadContent() as FrameworkElement;
			}
			catch
			{
				// If the template fails to load, no label is added and the width contribution is
				// 0.
				return 0;
			}

			if (label == null)
				return 0;
			
			label.Language = Funnel.Language;
			// Template bindings resolve against the segment.
			label.DataContext = segment;

			// center labels specific
			if (alignment == HorizontalAlignment.Center && !Funnel.Is3D)
			{
				// Grid container that has width (needed) to prevent text wrapping when there are more rows than the number of segments
				Grid container = new Grid()
				{
					Width = Geometry.Width,
					Height = segment.H1 - segment.H0
				};

				// In a 2D funnel the label is centred inside a Grid that covers the segment's
				// band. With H0 100 and H1 160, the grid sits at top 100 with height 60, and the
				// label centre lands at 130.
				container.SetValue(Canvas.TopProperty, segment.H0);

				label.HorizontalAlignment = HorizontalAlignment.Center;
				label.VerticalAlignment = VerticalAlignment.Center;

				canvas.Children.Add(container);
				container.Children.Add(label);

				// Layout is forced so that ActualWidth is already valid when it is returned.
				container.UpdateLayout();
				return label.ActualWidth;
			}

			// left/right labels and center for 3D funnel
			// add to canvases now, so they are instantiated properly
			canvas.Children.Add(label);

			// update layout
			label.UpdateLayout();
			// The label is already in the canvas before being measured against the full geometry
			// size, and DesiredSize supplies both its placement and the returned width.
			label.Measure(new Size(Geometry.Width, Geometry.Height));
			Size size = label.DesiredSize;

			if (alignment == HorizontalAlignment.Center)
			{
				// center, reset later
				double x, y;

				// A 3D center label is centred horizontally in the funnel width (width 200 with a
				// label of 50 gives x = 75). Vertically it is centred on the Y of Polar(π/2) at
				// the segment's mid-height.
				x = Geometry.Width / 2 - size.Width / 2;
				y = Geometry.Polar(Math.PI / 2, (segment.H0 + segment.H1) / 2).Y - size.Height / 2;

				// set annotation position 
				if (!double.IsNaN(x))
					label.SetValue(Canvas.LeftProperty, x);
				if (!double.IsNaN(y))
					label.SetValue(Canvas.TopProperty, y);



				return size.Width;
			}
			else
			{
				double x = 0, y;

				// A side label starts at x 0, vertically centred on the segment's band. With H0
				// 100, H1 160 and a label height of 20, y is 120. RenderLabelsInSection later
				// overrides the top.
				y = (segment.H0 + segment.H1) / 2 - size.Height / 2;

				// set annotation position 
				if (!double.IsNaN(x))
					label.SetValue(Canvas.LeftProperty, x);
				if (!double.IsNaN(y))
					label.SetValue(Canvas.TopProperty, y);

				return size.Width;
			}
		}

		/// <summary>
		/// Calculates the positions for the labels (mostly default, if no transofrmation is specified)
		/// </summary>
		private double[] CalculateLabelYCoordinates(Canvas canvas, double minDistance)
		{
			// sections are allways the same size, so check the number of segments
			int segmentNumber = Segments.Count;
			// With no segments the caller receives null.
			if (segmentNumber == 0)
				return null;

			// create container to return
			double[] y = new double[segmentNumber + 1];

			// first check if RenderLabels is to calculate. dafault positions:
			// canvas is in the section and added in the order of array Segments

			if (canvas.Children.Count == 0)
			{
				// default positions
				y[0] = Segments[0].H0;
				// With an empty canvas, the separators are the segment boundaries: the first
				// segment's H0, then each segment's H1.
				for (int i = 1; i <= segmentNumber; i++)
				{
					y[i] = Segments[i - 1].H1;
				}
			}
			else
			{
				// labels are set, we have to adjust positions
				// calc label sizes
				double[] height = new double[segmentNumber];
				int i;
				FrameworkElement element;

				for (i = 0; i < segmentNumber && i < canvas.Children.Count; i++)
				{
					element = canvas.Children[i] as FrameworkElement;
					// Each label is measured within a 1000 by 1000 bound, and the separator gap is
					// added to its height.
					element.Measure(new Size(1000, 1000));
					height[i] = element.DesiredSize.Height + minDistance;
				}

				// calc distance from top
				double[] DelFromUp = new double[segmentNumber + 1];
				double temp = Geometry.FunnelH0;
				for (i = 0; i <= segmentNumber; i++)
				{
					DelFromUp[i] = temp;
					if (i < segmentNumber) // do not calc useless thing
						temp = Math.Max(temp + height[i], Segments[i].H1);
				}

				// calc distance from bottom
				double[] DelFromDown = new double[segmentNumber + 1];
				temp = Geometry.FunnelH1;
				for (i = segmentNumber; i >= 0; i--)
				{
					DelFromDown[i] = temp;
					if (i > 0) // do not calc useless thing
						temp = Math.Min(Segments[i - 1].H0, temp - height[i - 1]);
				}

				// calc y default
				double deltaH = (Geometry.FunnelH1 - Geometry.FunnelH0) / segmentNumber;
				// The returned separators divide FunnelH0..FunnelH1 evenly by segment count; for
				// example, 0..300 with 3 segments gives 0, 100, 200, 300.
				for (i = 0; i <= segmentNumber; i++)
				{
					y[i] = Geometry.FunnelH0 + i * deltaH;
				}
			}
			return y;
		}
		#endregion labels
		#region background

		private void RenderBackground()
		{
			if (Segments == null || Segments.Count == 0)
				return;

			BackgroundCanvas.Children.Clear();

			// left side
			RenderLeftSide();

			//right side
			RenderRightSide();
		}

		private void RenderLeftSide()
		{
			// coordinates of horizontal lines between regions need to be known
			if (LeftY == null)
			{
				// When no label pass has filled LeftY, the separators come from the segment
				// boundaries.
				LeftY = GetYFromSegments();
			}

			for (int i = 0; i < Segments.Count; i++)
			{
				if (ShowLeftStripes)
				{
					// Each segment gets its own stripe and brush, so segment-coloured stripes
					// match their segments.
					BackgroundCanvas.Children.Add(LeftSegmentStripe(i, LeftStripesBrush(Segments[i])));
				}
			}
		}

		/// <summary>
		/// Creates an element showing a partition between given and next segment on the left side.
		/// </summary>
		private Polygon LeftSegmentStripe(int iSegment, Brush brush)
		{
			double sep = Funnel.BackgroundAreasSeparatorHeight;
			Polygon pol = new Polygon();
			pol.Points = new PointCollection();
			// These are outline points at the segment's top and bottom. Adding
			// LeftAnnotationsWidth - sep moves them into background coordinates, leaving a gap of
			// sep before the outline.
			Point top = Geometry.Polar(Math.PI, Segments[iSegment].H0);
			Point bottom = Geometry.Polar(Math.PI, Segments[iSegment].H1);
			double yTop = LeftY[iSegment];
			double yBottom = LeftY[iSegment + 1];

			// set the element 2px up on the upper fill and 2 px down on the lower
			if (iSegment > 0)
				yTop += sep * 0.5;
			// Each shared separator is split between neighbours. With sep 4 and LeftY[1] = 50,
			// stripe 0 ends at 48 and stripe 1 starts at 52. The outer edges of the first and last
			// stripes stay on the separator.
			if (iSegment < Segments.Count - 1)
				yBottom -= sep * 0.5;

			double right = top.X + LeftAnnotationsWidth - sep;
			double left = bottom.X + LeftAnnotationsWidth - sep;

			// The inner corner is cut at 45 degrees: x shrinks by the vertical distance between
			// the outline point and the stripe edge, with a floor of 0. For right 120, top.Y 100
			// and yTop 90, x is 110.
			double upperSect = Math.Max(0, right - Math.Abs(top.Y - yTop)); // sect with horizontal line
			double lowerSect = Math.Max(0, left - Math.Abs(bottom.Y - yBottom));

			// coordinates
			pol.Points.Add(new Point(upperSect, yTop));
			pol.Points.Add(new Point(0, yTop));
			pol.Points.Add(new Point(0, yBottom));
			pol.Points.Add(new Point(lowerSect, yBottom));
			pol.Points.Add(new Point(left, bottom.Y));

			// neck
			if (Segments[iSegment].H0 < Geometry.FunnelHNeck &&
								Geometry.FunnelHNeck < Segments[iSegment].H1)
			{
				// When the neck height falls inside the segment, an extra vertex makes the stripe
				// follow the bend in the outline.
				Point neck = Geometry.Polar(Math.PI, Geometry.FunnelHNeck);
				pol.Points.Add(new Point(neck.X + LeftAnnotationsWidth - sep, neck.Y));
			}

			pol.Points.Add(new Point(right, top.Y));

			pol.Fill = brush;
			return pol;
		}

		/// <summary>
		/// Creates the element in the place between two segments.
		/// </summary>
		private Polygon LeftSegmentPartition(int iSegment, Brush brush)
		{
			if (iSegment >= Segments.Count - 1)
				return null;

			double sep = Funnel.BackgroundAreasSeparatorHeight;


			Polygon pol = new Polygon();
			pol.Points = new PointCollection();
			double rightEdge = LeftAnnotationsWidth + 10;
			double y = LeftY[iSegment + 1];
			double top = y - sep * 0.5, bottom = y + sep * 0.5;

			// coordinates
			pol.Points.Add(new Point(rightEdge, top));
			pol.Points.Add(new Point(0, top));
			pol.Points.Add(new Point(0, bottom));
			pol.Points.Add(new Point(rightEdge, bottom));

			// left cut
			Point next = Geometry.Polar(Math.PI, Segments[iSegment].H1);
			Point prev = Geometry.Polar(Math.PI, Segments[iSegment + 1].H0);
			pol.Points.Add(new Point(prev.X + LeftAnnotationsWidth - sep, prev.Y));
			pol.Points.Add(new Point(next.X + LeftAnnotationsWidth - sep, next.Y));


			pol.Fill = brush;
			return pol;
		}

		private void RenderRightSide()
		{
			// coordinates of horizontal lines between regions need to be known
			if (RightY == null)
			{
				// The same fallback as on the left: the segment boundaries are used when no right
				// label pass set RightY.
				RightY = GetYFromSegments();
			}

			for (int i = 0; i < Segments.Count; i++)
			{
				if (ShowRightStripes)
				{
					BackgroundCanvas.Children.Add(RightSegmentStripe(i, RightStripesBrush(Segments[i])));
				}
			}
		}

		private Polygon RightSegmentStripe(int iSegment, Brush brush)
		{
			double sep = Funnel.BackgroundAreasSeparatorHeight;
			Polygon pol = new Polygon();
			pol.Points = new PointCollection();

			// The right stripe runs from 10 units left of the right annotation area to the
			// funnel's full width, with the same half-gap split at shared separators.
			double left = Funnel.Size.Width - RightAnnotationsWidth - 10;
			double right = this.Funnel.Size.Width;

			double yTop = RightY[iSegment];
			// set the element 2px down on the upper fill and 2 px up on the lower
			if (iSegment > 0)
				yTop += sep * 0.5;

			double yBottom = RightY[iSegment + 1];
			if (iSegment < Segments.Count - 1)
				yBottom -= sep * 0.5;

			// coordinates
			pol.Points.Add(new Point(left, yTop));
			pol.Points.Add(new Point(right, yTop));
			pol.Points.Add(new Point(right, yBottom));
			pol.Points.Add(new Point(left, yBottom));

			// The inner edge follows the outline points from Polar(0) at H1, then the neck if it
			// lies inside the segment, then H0, each offset by LeftAnnotationsWidth + sep.
			Point top = Geometry.Polar(0, Segments[iSegment].H0);
			Point bottom = Geometry.Polar(0, Segments[iSegment].H1);

			pol.Points.Add(new Point(bottom.X + LeftAnnotationsWidth + sep, bottom.Y));

			// neck
			if (Segments[iSegment].H0 < Geometry.FunnelHNeck &&
								Geometry.FunnelHNeck < Segments[iSegment].H1)
			{
				Point neck = Geometry.Polar(0, Geometry.FunnelHNeck);
				pol.Points.Add(new Point(neck.X + LeftAnnotationsWidth + sep, neck.Y));
			}

			pol.Points.Add(new Point(top.X + LeftAnnotationsWidth + sep, top.Y));

			pol.Fill = brush;
			return pol;
		}

		private Polygon RightSegmentPartition(int iSegment, Brush brush)
		{
			if (iSegment >= Segments.Count - 1)
				return null;

			double sep = Funnel.BackgroundAreasSeparatorHeight;

			Polygon pol = new Polygon();
			pol.Points = new PointCollection();
			double left = Funnel.Size.Width - RightAnnotationsWidth - 10;
			double right = Funnel.Size.Width;

			double y = RightY[iSegment + 1];
			double top = y - sep * 0.5, bottom = y + sep * 0.5;

			// coordinates
			pol.Points.Add(new Point(left, top));
			pol.Points.Add(new Point(right, top));
			pol.Points.Add(new Point(right, bottom));
			pol.Points.Add(new Point(left, bottom));

			// right cut
			Point prev = Geometry.Polar(0, Segments[iSegment].H1);
			Point next = Geometry.Polar(0, Segments[iSegment + 1].H0);
			pol.Points.Add(new Point(next.X + LeftAnnotationsWidth + sep, next.Y));
			pol.Points.Add(new Point(prev.X + LeftAnnotationsWidth + sep, prev.Y));

			pol.Fill = brush;
			return pol;
		}

		/// <summary>
		/// reconstructs configuration of the former Y's
		/// </summary>
		private double[] GetYFromSegments()
		{
			int i, n = Segments.Count + 1;
			double[] y = new double[n];

			for (i = 0; i < n - 1; i++)
				y[i] = Segments[i].H0;

			// The array holds every segment's H0 followed by the last segment's H1. Segments
			// [0,50] and [50,120] give [0, 50, 120].
			y[n - 1] = Segments[n - 2].H1;
			return y;
		}

		#endregion


	}
}
