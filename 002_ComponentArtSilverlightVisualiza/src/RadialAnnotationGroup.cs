/*
 * Places text annotations around a radial range, with one Annotation child of LayoutRoot per
 * value. Each arrange pass calls Draw. Draw first rebuilds the value, angle and text arrays and
 * grows or shrinks the child list to match. It then positions and rotates every child using the
 * range's offset, position and orientation settings. Placement depends on each child's actual
 * size, so any child's size change invalidates arrange and the layout is redone once the text is
 * measured.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Windows;
using ComponentArt.Silverlight.UI;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    [TemplatePart(Name="LayoutRoot",Type=typeof(Canvas))]
    public class RadialAnnotationGroup : Container, IThemeable
    {
        private const double HALF_PI = Math.PI / 2;

        private RangeContext rangeContext;
        private Theme theme;
        private Style annotationStyle;
        /// <summary>
        /// These parallel arrays are rebuilt on every Draw, and index i in each one matches the
        /// i-th child of LayoutRoot.
        /// </summary>
        private double[] values;
        private double[] angles;
        private string[] texts;

        private bool templateApplied;


        internal RadialAnnotationGroup(RangeContext rangeContext)
        {
            this.rangeContext = rangeContext;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            templateApplied = true;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Draw runs after every base arrange, so the placements follow the current size of the
            // scale and of each annotation.
            finalSize = base.ArrangeOverride(finalSize);
            Draw();
            return finalSize;
        }

        internal void Draw()
        {
            if (!templateApplied)
                return;
            // The annotations are rebuilt before the visibility check. When annotations are not
            // visible, the value list is empty and every child is removed.
            CreateAnnotations();

            var range = rangeContext.Range as RadialRange;
            Visibility = range.AnnotationVisibility;
            if (Visibility == Visibility.Collapsed)
                return;

            double scaleSize = range.CalculatedSize;
            double dOffset = range.AnnotationOffset;
            // In relative mode the offset is a fraction of the range size. For example, 0.1 with a
            // size of 150 gives 15 units.
            if (range.AnnotationMappingMode == RangeMappingMode.RelativeToRangeSize)
                dOffset *= scaleSize;

            var radialScale = rangeContext.Scale as RadialScale;
            Point p = radialScale.CalculatedCenterPoint;

            var annotationCount = LayoutRoot.Children.Count;
            for (var i = 0; i < annotationCount; i++)
            {
                var a = LayoutRoot.Children[i] as Annotation;
                a.Text = texts[i];

                double angle = radialScale.NormalizeAngle(angles[i]);
                double bisectingAngle = angle + HALF_PI;

                double annotationHeight = a.ActualHeight;
                double annotationWidth = a.ActualWidth;

                // A ratio of zero marks a label with no measured height yet. Horizontal placement
                // then centers it on the circle.
                double annotationRatio = annotationHeight == 0 ? 0 : annotationWidth / annotationHeight;
                double annotationHalfHeight = annotationHeight / 2;
                double annotationHalfWidth = annotationWidth / 2;

                double distance = scaleSize + dOffset;

                Point point = new Point();
                var annotationPosition = range.AnnotationPosition;
                var annotationTransform = new RotateTransform { Angle = 0 };
                switch (range.AnnotationOrientation)
                {
                    case AnnotationOrientation.Horizontal:
                        // Horizontal labels stay upright. In Middle position, or when the label is
                        // unmeasured, the label's center sits on the circle. Otherwise the center
                        // is moved along the ray by the distance from the box center to its edge,
                        // so an edge touches the circle.
                        if ((annotationRatio == 0) || (annotationPosition == RangePosition.Middle))
                        {
                            point.X = p.X - annotationHalfWidth + distance * Math.Cos(angle);
                            point.Y = p.Y - annotationHalfHeight - distance * Math.Sin(angle);
                        }
                        else 
                        {
                            double temp = 0;
                            // The ray leaves the box through a vertical side when |cot(angle)|
                            // exceeds width/height, giving halfWidth / cos(angle). Otherwise it
                            // leaves through the top or bottom, giving halfHeight / sin(angle).
                            // For example, with a 40×10 label at 45°, 1 is not above 4, so temp =
                            // 5 / 0.707 ≈ 7.07.
                            if (Math.Sin(angle) == 0) temp = annotationHalfWidth;
                            else if (Math.Cos(angle) == 0) temp = annotationHalfHeight;
                            else if (Math.Abs(Math.Cos(angle) / Math.Sin(angle)) > annotationRatio) temp = annotationHalfWidth * Math.Sin(HALF_PI) / Math.Sin(HALF_PI - angle);
                            else temp = annotationHalfHeight * Math.Sin(HALF_PI) / Math.Sin(angle);
                            // Inside pulls the label toward the center by that edge distance, and
                            // any other position pushes it outward.
                            temp = ((annotationPosition == RangePosition.Inside ? -1 : 1)) * Math.Abs(temp);
                            point.X = p.X - annotationHalfWidth + (distance + temp) * Math.Cos(angle);
                            point.Y = p.Y - annotationHalfHeight - (distance + temp) * Math.Sin(angle);                          
                        }
                        break;
                    case AnnotationOrientation.NormalToScale:
                        annotationTransform.Angle = -180 * angle / Math.PI;
                        // Between π/2 and 3π/2 the label is flipped a further 180° so it reads
                        // upright. Its x-axis then points toward the center and its origin is the
                        // outer end. Adding half or all of the width therefore puts the center or
                        // the inner end on the circle. The half-height shift centers the label
                        // across the ray.
                        if (Math.PI + HALF_PI > angle && angle > HALF_PI)
                        {
                            distance += (annotationPosition == RangePosition.Middle ? annotationHalfWidth : annotationPosition == RangePosition.Inside ? 0 : annotationWidth);
                            point.X = p.X + distance * Math.Cos(angle) - annotationHalfHeight * Math.Cos(bisectingAngle);
                            point.Y = p.Y - distance * Math.Sin(angle) + annotationHalfHeight * Math.Sin(bisectingAngle);
                            annotationTransform.Angle += 180;
                        }
                        else
                        {
                            // On the other half, the x-axis points outward and the origin is the
                            // inner end, so the width is subtracted instead.
                            distance -= (annotationPosition == RangePosition.Middle ? annotationHalfWidth : annotationPosition == RangePosition.Outside ? 0 : annotationWidth);
                            point.X = p.X + distance * Math.Cos(angle) + annotationHalfHeight * Math.Cos(bisectingAngle);
                            point.Y = p.Y - distance * Math.Sin(angle) - annotationHalfHeight * Math.Sin(bisectingAngle);
                        }
                        break;
                    case AnnotationOrientation.TangentToScale:
                        // Tangent labels turn a further quarter turn, so the width runs along the
                        // circle and the height runs along the radius.
                        annotationTransform.Angle = -180 * (angle + HALF_PI) / Math.PI;
                        // Between 0 and π the label is flipped to read upright. As in the normal
                        // case, Inside adds nothing, but here height takes the place of width.
                        if (Math.PI > angle && angle > 0)
                        {
                            distance += (annotationPosition == RangePosition.Middle ? annotationHalfHeight : annotationPosition == RangePosition.Inside ? 0 : annotationHeight);
                            point.X = p.X + distance * Math.Cos(angle) + annotationHalfWidth * Math.Cos(bisectingAngle);
                            point.Y = p.Y - distance * Math.Sin(angle) - annotationHalfWidth * Math.Sin(bisectingAngle);
                            annotationTransform.Angle += 180;
                        }
                        else
                        {
                            distance -= (annotationPosition == RangePosition.Middle ? annotationHalfHeight : annotationPosition == RangePosition.Outside ? 0 : annotationHeight);
                            point.X = p.X + distance * Math.Cos(angle) - annotationHalfWidth * Math.Cos(bisectingAngle);
                            point.Y = p.Y - distance * Math.Sin(angle) + annotationHalfWidth * Math.Sin(bisectingAngle);
                        }
                        break;
                }

                a.SetValue(Canvas.TopProperty, point.Y);
                a.SetValue(Canvas.LeftProperty, point.X);
                a.RenderTransform = annotationTransform;
                // Layout rounding is off so the fractional positions computed above are not
                // snapped to whole pixels.
                a.UseLayoutRounding = false;
            }

        }
        
        private void CreateAnnotations()
        {
            // Values start empty, so a hidden range, or a placement the switch does not handle,
            // produces no annotations.
            values = new double[] {};
            angles = null;
            texts = null;

            var range = rangeContext.Range as RadialRange;
            if (range.AnnotationVisibility == Visibility.Visible)
            {
                var placement = range.AnnotationPlacement;
                switch (placement)
                {
                    case AnnotationPlacement.AtMinAndMaxValues:
                        values = new[] { range.MinValue, range.MaxValue };
                        break;
                    case AnnotationPlacement.Custom:
                        // Custom placement is the only case that supplies its own texts, and the
                        // other cases fill them from the numbers below.
                        int count = range.CustomAnnotations.Count;
                        values = new double[count];
                        texts = new string[count];
                        for (var i = 0; i < count; i++)
                        {
                            values[i] = range.CustomAnnotations[i].Value;
                            texts[i] = range.CustomAnnotations[i].Text;
                        }
                        break;
                    case AnnotationPlacement.AtMajorTickMarks:
                        values = range.TickMarks.MajorValues;
                        break;
                    case AnnotationPlacement.DefinedByStep:
                        values = range.CalculateValueRange(range.AnnotationStep);
                        break;
                }
            }

            int annotationCount = values.Length;

            var radialScale = rangeContext.Scale as RadialScale;
            angles = radialScale.CalculateAngleRange(values);

            // The default text is the value's ToString under the current culture. For example, 25
            // becomes "25".
            if (texts == null)
            {
                texts = new string[annotationCount];
                for (var i = 0; i < annotationCount; i++)
                    texts[i] = values[i].ToString();
            }

            var children = LayoutRoot.Children;
            // Extra children are removed from the front, and their size handler is unhooked first
            // so removed controls no longer trigger re-arranges.
            while (children.Count > annotationCount)
            {
                var annotation = children[0] as Annotation;
                annotation.SizeChanged -= annotation_SizeChanged;
                children.RemoveAt(0);
            }
            while (children.Count < annotationCount)
            {
                Annotation a = new Annotation();
                a.UseLayoutRounding = false;
                a.Style = annotationStyle;
                // The handler keeps the layout in step with measured size.
                a.SizeChanged += annotation_SizeChanged;
                if (range.AnnotationTextStyle != null)
                    a.TextStyle = range.AnnotationTextStyle;
                if (range.AnnotationTemplate != null)
                    a.Template = range.AnnotationTemplate;
                children.Add(a);
            }
        }

        private void annotation_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateArrange();
        }


        public Theme Theme
        {
            get
            {
                return theme;
            }
            set
            {
                // A null theme keeps the previous annotation style, which is then reapplied.
                theme = value;
                if (theme != null)
                    annotationStyle = (Style)Theming.GetResource(theme, typeof(Annotation));
                OnApplyTheme();
            }
        }

        public void OnApplyTheme()
        {
            // When LayoutRoot is null nothing is restyled, but children created later still
            // receive the stored style. Every child is cast to Annotation.
            if (LayoutRoot != null)
            {
                foreach (var item in LayoutRoot.Children)
                {
                    var a = (Annotation)item;
                    a.Style = annotationStyle;
                }
            }
        }

    }
}
