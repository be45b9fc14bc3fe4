/*
 * Lays out the value labels of one linear range on its scale. Draw runs on each arrange once the
 * template is applied. It first has CreateAnnotations rebuild the values, points and texts arrays
 * and bring the number of Annotation children to the same count, then it places each child by its
 * index, so the three arrays and the children of LayoutRoot must stay aligned. A change in a
 * label's size asks for another arrange, because placement reads each label's ActualWidth and
 * ActualHeight. Theme picks the Annotation style, which is set on new labels and applied again to
 * existing ones.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// The labels of a linear range, the twin of RadialAnnotationGroup: one Annotation per
    /// labelled value, centred on the value's point on the scale and moved across the scale by
    /// the range's AnnotationOffset. Inside puts a label's near edge on that line on the
    /// positive side (as strips and tick marks do), Outside on the negative side, Middle centres
    /// it. NormalToScale turns the text across the scale, TangentToScale along it.
    /// </summary>
    [TemplatePart(Name="LayoutRoot",Type=typeof(Canvas))]
    public class LinearAnnotationGroup : Container, IThemeable
    {
        /// <summary>
        /// Gives access to the range and the scale being labelled; Draw and CreateAnnotations cast
        /// them to LinearRange and LinearScale.
        /// </summary>
        private RangeContext rangeContext;
        private Theme theme;
        private Style annotationStyle;
        /// <summary>
        /// Parallel arrays filled by CreateAnnotations: values[i] is drawn at points[i] and shows
        /// texts[i].
        /// </summary>
        private double[] values;
        private Point[] points;
        private string[] texts;

        /// <summary>
        /// Draw does nothing until OnApplyTemplate has run, because the labels are children of the
        /// template's LayoutRoot.
        /// </summary>
        private bool templateApplied;

        internal LinearAnnotationGroup(RangeContext rangeContext)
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
            finalSize = base.ArrangeOverride(finalSize);
            // Labels are placed again on every arrange, after the base layout, so a changed range,
            // scale or label size is picked up.
            Draw();
            return finalSize;
        }

        internal void Draw()
        {
            if (!templateApplied)
                return;
            // Runs before the visibility check: for a range that is not Visible, values is empty,
            // so every existing label is removed.
            CreateAnnotations();

            var range = rangeContext.Range as LinearRange;
            Visibility = range.AnnotationVisibility;
            if (Visibility == Visibility.Collapsed)
                return;

            // Distance of the labels across the scale; under RelativeToRangeSize it is a fraction
            // of the range's calculated size, e.g. 0.5 with a size of 40 gives 20.
            double dOffset = range.AnnotationOffset;
            if (range.AnnotationMappingMode == RangeMappingMode.RelativeToRangeSize)
                dOffset *= range.CalculatedSize;

            // As in LinearScale.CalculatePoint, values run along X on a vertical scale.
            var scale = rangeContext.Scale as LinearScale;
            bool alongX = scale.Orientation == Orientation.Vertical;

            // NormalToScale gives -90 on a vertical scale and 0 on a horizontal one,
            // TangentToScale the reverse; any other orientation leaves the label unturned.
            double angle = 0;
            if (range.AnnotationOrientation == AnnotationOrientation.NormalToScale)
                angle = alongX ? -90 : 0;
            else if (range.AnnotationOrientation == AnnotationOrientation.TangentToScale)
                angle = alongX ? 0 : -90;

            // The loop relies on CreateAnnotations having made the child count equal to the length
            // of texts and points.
            var annotationCount = LayoutRoot.Children.Count;
            for (var i = 0; i < annotationCount; i++)
            {
                var a = LayoutRoot.Children[i] as Annotation;
                a.Text = texts[i];

                double width = a.ActualWidth;
                double height = a.ActualHeight;

                // The label turns about its centre, so a turned label spans its height along X.
                double across = (alongX == (angle == 0)) ? height : width;
                // Example on a horizontal scale with angle 0: a label 30 wide has across 30,
                // Inside gives shift 15, and with an offset of 20 its centre moves 35 in X;
                // Outside gives -15, Middle 0.
                double shift = range.AnnotationPosition == RangePosition.Inside ? across / 2 :
                    range.AnnotationPosition == RangePosition.Outside ? -across / 2 : 0;

                // Point is a struct, so moving center leaves points[i] as it was.
                Point center = points[i];
                if (alongX)
                    center.Y += dOffset + shift;
                else
                    center.X += dOffset + shift;

                // The label's centre lands on center, and the rotation turns it about that same
                // centre, so the turn doesn't move it.
                a.SetValue(Canvas.LeftProperty, center.X - width / 2);
                a.SetValue(Canvas.TopProperty, center.Y - height / 2);
                a.RenderTransform = new RotateTransform { Angle = angle, CenterX = width / 2, CenterY = height / 2 };
                a.UseLayoutRounding = false;
            }
        }

        /// <summary>
        /// Computes values, points and texts, then adds or removes labels so that the count
        /// matches; existing labels are reused.
        /// </summary>
        private void CreateAnnotations()
        {
            // Reset on each call: texts stays null unless Custom supplies them, and values stays
            // empty when labels are hidden or no case matches.
            values = new double[] {};
            texts = null;

            var range = rangeContext.Range as LinearRange;
            if (range.AnnotationVisibility == Visibility.Visible)
            {
                switch (range.AnnotationPlacement)
                {
                    case AnnotationPlacement.AtMinAndMaxValues:
                        values = new[] { range.MinValue, range.MaxValue };
                        break;
                    case AnnotationPlacement.Custom:
                        int count = range.CustomAnnotations.Count;
                        values = new double[count];
                        texts = new string[count];
                        for (var i = 0; i < count; i++)
                        {
                            values[i] = range.CustomAnnotations[i].Value;
                            texts[i] = range.CustomAnnotations[i].Text;
                        }
                        break;
                    // Labels follow the range's major tick values, or below, values the range
                    // generates from AnnotationStep.
                    case AnnotationPlacement.AtMajorTickMarks:
                        values = range.TickMarks.MajorValues;
                        break;
                    case AnnotationPlacement.DefinedByStep:
                        values = range.CalculateValueRange(range.AnnotationStep);
                        break;
                }
            }

            int annotationCount = values.Length;

            var scale = rangeContext.Scale as LinearScale;
            // The scale maps all values at once, in the same order.
            points = scale.CalculatePointRange(values);

            // Without custom texts each label shows its value's ToString under the current
            // culture, e.g. 2.5 shows as "2.5".
            if (texts == null)
            {
                texts = new string[annotationCount];
                for (var i = 0; i < annotationCount; i++)
                    texts[i] = values[i].ToString();
            }

            var children = LayoutRoot.Children;
            // Surplus labels are removed from the front, after their size handler is detached; the
            // remaining labels are reused and get their text in Draw.
            while (children.Count > annotationCount)
            {
                var annotation = children[0] as Annotation;
                annotation.SizeChanged -= annotation_SizeChanged;
                children.RemoveAt(0);
            }
            // New labels take the theme's style and the range's text style and template where
            // these are set.
            while (children.Count < annotationCount)
            {
                Annotation a = new Annotation();
                a.UseLayoutRounding = false;
                a.Style = annotationStyle;
                a.SizeChanged += annotation_SizeChanged;
                if (range.AnnotationTextStyle != null)
                    a.TextStyle = range.AnnotationTextStyle;
                if (range.AnnotationTemplate != null)
                    a.Template = range.AnnotationTemplate;
                children.Add(a);
            }
        }

        /// <summary>
        /// A label's size is known only after its own layout, so a change runs Draw again through
        /// an arrange.
        /// </summary>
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
                // With a null theme, annotationStyle keeps its last value and is still applied
                // again to the existing labels.
                theme = value;
                if (theme != null)
                    annotationStyle = (Style)Theming.GetResource(theme, typeof(Annotation));
                OnApplyTheme();
            }
        }

        public void OnApplyTheme()
        {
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
