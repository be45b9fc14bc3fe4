/*
 * Builds the label visuals for a radar chart's axes: the X labels sit around the outer rim at the
 * top of the Y range, and the Y labels are stacked on the vertical line through the radar centre.
 * Each BuildVisual clears the visual and adds a fresh Canvas. It then loads the label template
 * once per coordinate and sets its DataContext to an AxisAnnotationContext carrying the font brush
 * and format. The label is measured and placed with Canvas.Left and Canvas.Top. A change to the X
 * labels' Orientation triggers UpdateVisual, so the layout follows the new value.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// The labels around the outer side of the radar.
    /// </summary>
    public class RadarXAxisLabels : RadarAxisLabels, IRadarMainChartAreaMember
    {
        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(RadarXLabelOrientation), typeof(RadarXAxisLabels),
            new PropertyMetadata(RadarXLabelOrientation.Horizontal, OnOrientationChanged));

        /// <summary>
        /// Constructor
        /// </summary>
        public RadarXAxisLabels()
        {
        }

        /// <summary>
        /// The orientation of the labels.
        /// The default value is <see cref="RadarXLabelOrientation.Horizontal">Horizontal</see>.
        /// </summary>
        public RadarXLabelOrientation Orientation
        {
            get { return (RadarXLabelOrientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Calls UpdateVisual on the changed instance so that labels already drawn are laid out
        /// again with the new orientation.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarXAxisLabels d = (RadarXAxisLabels)o;
            d.UpdateVisual();
        }

        internal override string LabelTemplateName
        {
            get { return "XAxisLabelTemplate"; }
        }

        internal override Axis Axis
        {
            get { return this.XAxis; }
        }

        internal override void BuildVisual()
        {
            if (!this.CanBuildVisual)
            {
                return;
            }

            // The visual is cleared first so that repeated builds replace the old labels rather
            // than stacking new ones on top of them.
            this.Visual.Children.Clear();
            Canvas labelContainer = new Canvas();
            this.Visual.Children.Add(labelContainer);

            DataTemplate labelTemplate = this.ActualTemplate;

                        // The logical value of the Y axis maximum is the radial coordinate given
                        // to every X label, so each one lands on the outer edge of the radar.
                        double yLogicalMaxValue = this.CoordinatesMapping.YAxisMapping.Data2Logical(
                    this.CoordinatesMapping.YAxisMapping.ActualMaxValue);

            // The radar centre in device coordinates; the outward direction of each label is
            // measured from this point.
            Point c = this.CoordinatesMapping.Target2Device(
                this.CoordinatesMapping.RadarCenterX, this.CoordinatesMapping.RadarCenterY, 0);
            double rMax = this.CoordinatesMapping.LogicalY2Radius(this.CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue);

            AxisAnnotation axisAnnotation = this.Axis.ActualAnnotation;

            // When the axis has no annotation of its own, its default annotation supplies the
            // label coordinates and format.
            if (axisAnnotation == null)
            {
                axisAnnotation = this.Axis.GetDefaultAxisAnnotation();
            }

            System.Collections.ObjectModel.Collection<Coordinate> labelCoordinates = 
                axisAnnotation.ActualLabelCoordinates.GetCoordinateValues();

            string formattingString = axisAnnotation.ActualFormattingString;
            // An annotation without its own formatting string falls back to the format of its
            // first level, if it has any levels.
            if (string.IsNullOrEmpty(formattingString) && axisAnnotation.Levels.Count > 0)
            {
                formattingString = axisAnnotation.Levels[0].FormattingString;
            }

            // The empty container has already been added at this point, so an axis with no label
            // coordinates ends up with an empty canvas.
            if (labelCoordinates == null || labelCoordinates.Count == 0)
            {
                return;
            }

            for (int i = 0; i < labelCoordinates.Count; ++i)
            {
                FrameworkElement labelVisual = labelTemplate.LoadContent() as FrameworkElement;

                AxisAnnotationContext annotationContext = AxisAnnotationContext.CreateContext(labelCoordinates[i], this, this.LabelValueConverter, Utils.GetCulture(this.Axis.Chart.Language));
                if (!Utils.IsSet(FontBrushProperty, this))
                {
                    annotationContext.FontBrush = this.Axis.Chart.Appearance.AxisAnnotationFontBrush;
                }
                else
                {
                    annotationContext.FontBrush = this.FontBrush;
                }

                // A Format that is set to anything except "g" (compared case-insensitively)
                // overrides the format taken from the annotation.
                if (!string.IsNullOrEmpty(this.Format)
                    && this.Format.ToLower() != "g")
                {
                    annotationContext.SetFormattingString(this.Format);
                }
                else
                {
                    annotationContext.SetFormattingString(formattingString);
                }

                labelVisual.DataContext = annotationContext;
                // The label anchor is mapped through Logical2Radar and then Target2Device, which
                // puts it in the same device space as the centre c.
                Point p = this.CoordinatesMapping.Logical2Radar(labelCoordinates[i].LogicalValue, yLogicalMaxValue);
                p = this.CoordinatesMapping.Target2Device(p, 0);

                double left = p.X;
                double top = p.Y;

                // The label joins the container before it is measured, and it is measured against
                // a 1000 by 1000 bound so that DesiredSize reports its natural size.
                labelContainer.Children.Add(labelVisual);
                double labelWidth = 0;
                double labelHeight = 0;
                labelVisual.UpdateLayout();
                labelVisual.Measure(new Size(1000, 1000));
                Size s = labelVisual.DesiredSize;
                labelWidth = s.Width; labelHeight = s.Height;

                // This gives the unit vector from the centre out to the anchor. For example, an
                // anchor at (150,100) with the centre at (100,100) gives ex=1 and ey=0.
                double ex = left - c.X;
                double ey = top - c.Y;
                double r = System.Math.Sqrt(ex * ex + ey * ey);
                ex /= r;
                ey /= r;

                // These two lines centre the label on its anchor, and each orientation below then
                // pushes it outward so it stays clear of the rim.
                left -= labelWidth * 0.5;
                top -= labelHeight * 0.5;

                switch (this.Orientation)
                {
                    case RadarXLabelOrientation.Circular:

                        // Circular labels are moved out by half their height and turned tangent to
                        // the rim. The −180 for ey<0 keeps text upright on the upper half. For
                        // example, a label straight above the centre has ey=−1, so the angle is
                        // −90−90−180 = −360, which draws as horizontal.
                        left += labelHeight * ex * 0.5;
                        top += labelHeight * ey * 0.5;
                        double angle1 = System.Math.Atan2(ey, ex) * 180 / System.Math.PI - 90;
                        if (ey < 0)
                        {
                            angle1 -= 180;
                        }
                        labelVisual.RenderTransform = new RotateTransform() { CenterX = labelWidth * 0.5, CenterY = labelHeight * 0.5, Angle = angle1 };
                        break;
                    case RadarXLabelOrientation.Horizontal:
                        // For example, on the right arm (ex=1, ey=0) a label 40 wide moves 20 to
                        // the right, so its left edge rests on the anchor.
                        left += labelWidth * ex / 2;
                        top += labelHeight * ey / 2;
                        break;
                    case RadarXLabelOrientation.Radial:

                        // Radial labels run along their arm, so they are moved out by half their
                        // width on both axes. The +180 for ex<0 flips left-side text: with ex=−1,
                        // the angle is 180+180 = 360, which draws as horizontal.
                        left += labelWidth * ex * 0.5;
                        top += labelWidth * ey * 0.5;
                        double angle2 = System.Math.Atan2(ey, ex) * 180 / System.Math.PI + (ex < 0 ? 180 : 0);
                        labelVisual.RenderTransform = new RotateTransform() { CenterX = labelWidth * 0.5, CenterY = labelHeight * 0.5, Angle = angle2 };
                        break;
                    default:
                        break;
                }

                // The final position is applied through the Canvas attached properties of the
                // container that was built above.
                labelVisual.SetValue(Canvas.TopProperty, top);
                labelVisual.SetValue(Canvas.LeftProperty, left);
            }
        }
    }

    /// <summary>
    /// The labels on the y-axis of the radar.
    /// </summary>
    public class RadarYAxisLabels : RadarAxisLabels, IRadarMainChartAreaMember
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RadarYAxisLabels()
        {
        }

        internal override string LabelTemplateName
        {
            get { return "YAxisLabelTemplate"; }
        }

        internal override Axis Axis
        {
            get { return this.YAxis; }
        }

        internal override void BuildVisual()
        {
            if (!this.CanBuildVisual)
            {
                return;
            }

            this.Visual.Children.Clear();
            Canvas labelContainer = new Canvas();
            this.Visual.Children.Add(labelContainer);

            DataTemplate labelTemplate = this.ActualTemplate;

            double minRY = this.CoordinatesMapping.XAxisMapping.ActualLogicalMinValue;
            // The coordinates come straight from ActualCoordinates. Unlike the X labels, the
            // Format here is applied without any fallback to the annotation's format.
            System.Collections.ObjectModel.Collection<Coordinate> labelCoordinates = this.ActualCoordinates;

            for (int i = 0; i < labelCoordinates.Count; ++i)
            {
                FrameworkElement labelVisual = labelTemplate.LoadContent() as FrameworkElement;

                AxisAnnotationContext annotationContext = AxisAnnotationContext.CreateContext(labelCoordinates[i], this, this.LabelValueConverter, Utils.GetCulture(this.Axis.Chart.Language));
                if (!Utils.IsSet(FontBrushProperty, this))
                {
                    annotationContext.FontBrush = this.Axis.Chart.Appearance.AxisAnnotationFontBrush;
                }
                else
                {
                    annotationContext.FontBrush = this.FontBrush;
                }

                annotationContext.SetFormattingString(this.Format);

                labelVisual.DataContext = annotationContext;
                labelContainer.Children.Add(labelVisual);
                labelVisual.UpdateLayout();
                labelVisual.Measure(new Size(1000, 1000));
                Size s = labelVisual.DesiredSize;
                // Each label is centred vertically at a point that lies its radius above
                // mid-height, and its left edge sits at the centre X. For example, with Height
                // 400, a radius of 100 and a label 20 high, top = 200−100−10 = 90.
                double radius = this.CoordinatesMapping.LogicalY2Radius(labelCoordinates[i].LogicalValue);
                double left = this.CoordinatesMapping.RadarCenterX;
                double top = this.CoordinatesMapping.Height * 0.5 - radius - s.Height * 0.5;
                labelVisual.SetValue(Canvas.TopProperty, top);
                labelVisual.SetValue(Canvas.LeftProperty, left);
            }
        }
    }
}
