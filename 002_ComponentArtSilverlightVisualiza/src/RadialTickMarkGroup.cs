/*
 * Builds and places the major and minor tick marks of a radial range. Every arrange pass calls
 * Draw, which first has CreateTickMarks compute value and angle arrays from the range context's
 * range and scale. CreateTickMarks then grows or trims each canvas so it holds one mark per value,
 * and Draw has PlotTickMark position, scale and rotate each mark. Nothing is drawn until
 * OnApplyTemplate has created the two canvases. A size change on any mark requests another
 * arrange, so marks are replotted once their measured size is known.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ComponentArt.Silverlight;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
	[TemplatePart(Name="LayoutRoot", Type=typeof(Canvas))]
	public class RadialTickMarkGroup:Container, IThemeable
	{
		private RangeContext rangeContext;
		private Canvas majorTickMarks, minorTickMarks;

		/// <summary>
		/// Start empty so MajorValues and MajorAngles are never null before the first draw; entry i
		/// of an angle array belongs to entry i of its value array.
		/// </summary>
		private double[] majorValues=new double[0], majorAngles=new double[0];
		private double[] minorValues=new double[0], minorAngles=new double[0];

		/// <summary>
		/// Draw returns early until this is set, because the canvases exist only after
		/// OnApplyTemplate.
		/// </summary>
		private bool templateApplied=false;

		private Theme theme;
		private Style majorTickMarkStyle, minorTickMarkStyle;

		internal RadialTickMarkGroup(RangeContext rangeContext):base()
		{
			this.rangeContext=rangeContext;
		}
		internal double[] MajorValues
		{
			get { return majorValues; }
		}
		internal double[] MajorAngles
		{
			get { return majorAngles; }
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			minorTickMarks=new Canvas();
			majorTickMarks=new Canvas();

			// Minor marks are added first, so major marks are drawn on top of them.
			LayoutRoot.Children.Add(minorTickMarks);
			LayoutRoot.Children.Add(majorTickMarks);

			templateApplied=true;
		}
		protected override Size ArrangeOverride(Size finalSize)
		{
			finalSize=base.ArrangeOverride(finalSize);
			Draw();
			return finalSize;
		}
		internal void Draw()
		{
			if(!templateApplied) return;

			CreateTickMarks();

			RadialRange range=rangeContext.Range as RadialRange;

			majorTickMarks.Visibility=range.MajorTickMarkVisibility;
			minorTickMarks.Visibility=range.MinorTickMarkVisibility;

			// CreateTickMarks has just matched the child count to this length, so Children[i] is
			// in range.
			int count=majorValues.Length;
			for(int i=0; i<count; i++)
			{
				if(majorTickMarks!=null)
				{
					MajorTickMark tickMark=majorTickMarks.Children[i] as MajorTickMark;
					PlotTickMark(tickMark, majorAngles[i], range.MajorTickMarkSize, range.MajorTickMarkOffset, range.MajorTickMarkPosition, range.MajorTickMarkStretch, range.MajorTickMarkMappingMode, range.MajorTickMarkOrientation);
				}
			}

			count=minorValues.Length;
			for(int i=0; i<count; i++)
			{
				if(minorTickMarks!=null)
				{
					MinorTickMark tickMark=minorTickMarks.Children[i] as MinorTickMark;
					PlotTickMark(tickMark, minorAngles[i], range.MinorTickMarkSize, range.MinorTickMarkOffset, range.MinorTickMarkPosition, range.MinorTickMarkStretch, range.MinorTickMarkMappingMode, range.MinorTickMarkOrientation);
				}
			}
		}
		private void CreateTickMarks()
		{
			RadialRange range=rangeContext.Range as RadialRange;
			RadialScale scale=rangeContext.Scale as RadialScale;

			// Major Tick Marks
			double majorTickMarkStep=range.MajorTickMarkStep;
			// A NaN step means none was set, so the range supplies a default.
			if(double.IsNaN(range.MajorTickMarkStep)) majorTickMarkStep=range.CalculateDefaultStep();

			bool majorTickMarkVisible=range.MajorTickMarkVisibility==Visibility.Visible;
			// Hidden marks give empty arrays, and the loops below then remove every existing mark.
			majorValues=majorTickMarkVisible ? range.CalculateValueRange(majorTickMarkStep) : new double[0];
			majorAngles=majorTickMarkVisible ? scale.CalculateAngleRange(majorValues) : new double[0];

			int count=majorValues.Length;
			UIElementCollection children=majorTickMarks.Children;

			// Existing marks are reused, and only the surplus is removed; its handler is detached
			// so removed marks no longer trigger arranges.
			while(children.Count>count)
			{
				(children[0] as MajorTickMark).SizeChanged-=new SizeChangedEventHandler(tickMark_SizeChanged);
				children.RemoveAt(0);
			}
			while(children.Count<count)
			{
				MajorTickMark tickMark=new MajorTickMark();
				tickMark.Style=majorTickMarkStyle;

				tickMark.SizeChanged+=new SizeChangedEventHandler(tickMark_SizeChanged);

				// The template is set only on new marks, so marks that are already present keep
				// their current template.
				if(range.MajorTickMarkTemplate!=null) tickMark.Template=range.MajorTickMarkTemplate;
				children.Add(tickMark);
			}

			// Minor Tick Marks
			double minorTickMarkStep=range.MinorTickMarkStep;
			if(double.IsNaN(range.MinorTickMarkStep))
			{
				// The default minor step divides the major step. For example, 10 gives 2 through
				// the first branch; 8 gives 2 through the second, since 8/4 is even; 4 gives 2
				// through the last branch, since 4/4 is odd; 3 gives 1.5.
				if(majorTickMarkStep%5==0)
				{
					minorTickMarkStep=majorTickMarkStep/5;
				}
				else if(majorTickMarkStep%2==0 && (majorTickMarkStep/4)%2==0)
				{
					minorTickMarkStep=majorTickMarkStep/4;
				}
				else
				{
					minorTickMarkStep=majorTickMarkStep/2;
				}
			}

			bool minorTickMarkVisible=range.MinorTickMarkVisibility==Visibility.Visible;
			minorValues=minorTickMarkVisible ? range.CalculateValueRange(minorTickMarkStep, 0, true) : new double[0];
			minorAngles=minorTickMarkVisible ? scale.CalculateAngleRange(minorValues) : new double[0];

			count=minorValues.Length;
			children=minorTickMarks.Children;

			while(children.Count>count)
			{
				(children[0] as MinorTickMark).SizeChanged-=new SizeChangedEventHandler(tickMark_SizeChanged);
				children.RemoveAt(0);
			}
			while(children.Count<count)
			{
				MinorTickMark tickMark=new MinorTickMark();
				tickMark.Style=minorTickMarkStyle;

				tickMark.SizeChanged+=new SizeChangedEventHandler(tickMark_SizeChanged);

				if(range.MinorTickMarkTemplate!=null) tickMark.Template=range.MinorTickMarkTemplate;
				children.Add(tickMark);
			}
		}
		/// <summary>
		/// Arranging again replots the marks with their measured widths.
		/// </summary>
		private void tickMark_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			InvalidateArrange();
		}
		private void PlotTickMark(TickMark tickMark, double angle, double size, double offset, RangePosition position, TickMarkStretch stretch, RangeMappingMode mappingMode, TickMarkOrientation orientation)
		{
			RadialRange range=rangeContext.Range as RadialRange;

			// With no stretch, the length is the mark's own width, so the horizontal scale works
			// out to 1.
			if(stretch==TickMarkStretch.None) size=tickMark.ActualWidth;
			// CalculatedSize serves as the radial distance from the scale's center point at which
			// marks are placed.
			double dimension=range.CalculatedSize;

			if(mappingMode==RangeMappingMode.RelativeToRangeSize)
			{
				if(stretch!=TickMarkStretch.None) size*=dimension;
				offset*=dimension;
			}

			// xFactor is the horizontal scale; for example, size 20 on a 10-wide mark gives 2. An
			// unmeasured mark, with width 0, gets 1.
			double xFactor=tickMark.ActualWidth==0 ? 1 : size/tickMark.ActualWidth;
			// ySquish is half the mark's drawn height; the height is scaled only under Uniform
			// stretch.
			double ySquish=((stretch==TickMarkStretch.Uniform ? xFactor : 1)*tickMark.ActualHeight)/2;

			double positionOffset=0;

			// Right and Below share Inside's value, so they also match here. Example: dimension
			// 100, size 10, offset 0, Inside gives r=90, and the mark spans 90 to 100.
			if(position==RangePosition.Inside) positionOffset=-1*size;
			else if(position==RangePosition.Middle) positionOffset=-0.5*size;

			double r=dimension+positionOffset+offset;
			// o is perpendicular to the radius. Shifting the top-left corner by ySquish along o
			// centers the mark's thickness on the radial line.
			double o=angle+Math.PI/2;

			RadialScale scale=rangeContext.Scale as RadialScale;
			Point point=new Point();

			// Inverted anchors the mark at its outer end, r+size, and the extra 180-degree
			// rotation makes it point inward.
			if(orientation==TickMarkOrientation.Inverted)
			{
				point.X=scale.CalculatedCenterPoint.X + (r+size)*Math.Cos(angle) - ySquish*Math.Cos(o);
				// Y is subtracted because screen Y grows downward, while angles are
				// counterclockwise radians.
				point.Y=scale.CalculatedCenterPoint.Y - (r+size)*Math.Sin(angle) + ySquish*Math.Sin(o);
			}
			else
			{
				point.X=scale.CalculatedCenterPoint.X + r*Math.Cos(angle) + ySquish*Math.Cos(o);
				point.Y=scale.CalculatedCenterPoint.Y - r*Math.Sin(angle) - ySquish*Math.Sin(o);
			}

			tickMark.SetValue(Canvas.LeftProperty, point.X);
			tickMark.SetValue(Canvas.TopProperty, point.Y);

			// With width 0, the scale stays identity until the SizeChanged handler triggers a
			// replot.
			ScaleTransform scaleTransform=new ScaleTransform();
			if(tickMark.ActualWidth>0)
			{
				scaleTransform.ScaleX=xFactor;
				if(stretch==TickMarkStretch.Uniform) scaleTransform.ScaleY=xFactor;
			}

			RotateTransform rotateTransform=new RotateTransform();
			// The angle is converted to degrees and negated for screen rotation; for example, π/2
			// becomes -90.
			rotateTransform.Angle=-1*angle*180.0/Math.PI + (orientation==TickMarkOrientation.Inverted ? 180 : 0);

			TransformGroup group=new TransformGroup();
			// Scaling is applied before rotation so the stretch follows the mark's own length and
			// not the screen axes.
			group.Children.Add(scaleTransform);
			group.Children.Add(rotateTransform);

			tickMark.RenderTransform=group;
		}
		#region IThemeable Members

		public Theme Theme
		{
			get { return theme; }
			set 
			{ 
				theme=value;
				// A null theme keeps the previous styles but still reapplies them.
				if(theme!=null)
				{
					majorTickMarkStyle=Theming.GetResource(theme, typeof(MajorTickMark)) as Style;
					minorTickMarkStyle=Theming.GetResource(theme, typeof(MinorTickMark)) as Style;
				}

				OnApplyTheme();
			}
		}
		/// <summary>
		/// Restyles existing marks only; marks created later get the stored style in
		/// CreateTickMarks.
		/// </summary>
		public void OnApplyTheme()
		{
			MajorTickMark majorTickMark;
			MinorTickMark minorTickMark;

			if(majorTickMarks!=null) foreach(UIElement element in majorTickMarks.Children)
			{
				majorTickMark=element as MajorTickMark;
				majorTickMark.Style=majorTickMarkStyle;
			}
			if(minorTickMarks!=null) foreach(UIElement element in minorTickMarks.Children)
			{
				minorTickMark=element as MinorTickMark;
				minorTickMark.Style=minorTickMarkStyle;
			}
		}

		#endregion
	}
}
