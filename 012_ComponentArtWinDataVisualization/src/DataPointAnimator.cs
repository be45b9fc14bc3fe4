/*
 * Picks the animator for one data point's main or annotation visual from a DataPointAnimationKind.
 * GetMainAnimator sends Growing on bubble and marker series to a scale-in animator. Every other
 * request, and every GetAnnotationAnimator call, goes through GetAnimator, which builds the
 * matching animator and binds it to the given visual. Callers get null when the kind is not
 * handled or, for dropping and fading, when the visual is null.
 */
using System;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointAnimator
    {
        #region Caches

        private static Random random = new Random(7);

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Returns a scale-in animator on the point's main visual with its centre set to (0, 0), so
        /// the visual grows from its own origin.
        /// </summary>
        internal static Animator GetScaleInMarkerAnimator(DataPoint dataPoint)
        {

            Series series = dataPoint.Series;
            ChartBase chart = series.OwningChart;
            double cx = dataPoint.X0Target;
            double cy = dataPoint.X1Target;
            double h2 = dataPoint.Y1Target;

            ScaleInAnimator animator;
            animator = new ScaleInAnimator();
            animator.CenterX = 0;
            animator.CenterY = 0;
            animator.TargetObject = dataPoint.MainVisual;

            return animator;

        }

        internal static Animator GetAnnotationAnimator(DataPointAnimationKind kind, DataPoint dataPoint)
        {

            return GetAnimator(kind, dataPoint, dataPoint.AnnotationVisual);

        }

        internal static Animator GetMainAnimator(DataPointAnimationKind kind, DataPoint dataPoint)
        {

            // Only Growing has a special case: bubble and marker series scale in, and all other
            // kinds and series types fall through to GetAnimator.
            if (kind == DataPointAnimationKind.Growing)
            {
                if(dataPoint.Series.ActualChartKind == ChartKind.Bubble || dataPoint.Series.ActualChartKind == ChartKind.Marker)
                {
                    return GetScaleInMarkerAnimator(dataPoint);
                }
            
            }
            return GetAnimator(kind, dataPoint, dataPoint.MainVisual);
            
        }

        private static Animator GetAnimator(
            DataPointAnimationKind kind,
            DataPoint dataPoint,
            FrameworkElement dataPointVisual
        )
        {

            Series series = dataPoint.Series;
            ChartBase chart = series.OwningChart;

            switch (kind)
            {
                // Growing and Bouncing take the DataPoint itself and do no null check on the
                // visual, unlike the cases below.
                case DataPointAnimationKind.Growing:
                    Animator growingAnimator = new BarGrowingAnimator(dataPoint);
                    growingAnimator.TargetObject = dataPointVisual;
                    return growingAnimator;
                case DataPointAnimationKind.Bouncing:
                    BouncingAnimator bouncingAnimator = new BarBouncingAnimator(dataPoint);
                    bouncingAnimator.TargetObject = dataPointVisual;
                    return bouncingAnimator;
                case DataPointAnimationKind.Dropping:
                    {
                        if (dataPointVisual == null)
                        {
                            return null;
                        }
                        DroppingAnimator dropping;
                        // startTop holds the main visual's Canvas.Left and startLeft its
                        // Canvas.Top. Both are read from the main visual even when the annotation
                        // visual is the one animated.
                        double startTop = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
                        double startLeft = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
                        dropping = new DroppingAnimator();
                        dropping.Duration = 1000;
                        // The drop keeps the point's horizontal position but starts twice the plot
                        // height above the top edge. With a plot 300 high the start y is -600, and
                        // the drop ends at the visual's current canvas position.
                        dropping.StartPoint = new Point(startTop, -chart.CoordinatesMapping.Height * 2);
                        dropping.EndPoint = new Point(startTop, startLeft);
                        dropping.TargetObject = dataPointVisual;

                        return dropping;
                    }
                case DataPointAnimationKind.FadeIn:
                    {
                        if (dataPointVisual == null)
                        {
                            return null;
                        }
                        FadeInAnimator fadeIn;
                        fadeIn = new FadeInAnimator();
                        fadeIn.TargetObject = dataPointVisual;
                        return fadeIn;
                    }
                case DataPointAnimationKind.FadeOut:
                    {
                        if (dataPointVisual == null)
                        {
                            return null;
                        }
                        // Fading out reuses FadeInAnimator with From and To swapped, so opacity
                        // runs from 1 down to 0.
                        FadeInAnimator fadeOut;
                        fadeOut = new FadeInAnimator();
                        fadeOut.TargetObject = dataPointVisual;
                        fadeOut.From = 1;
                        fadeOut.To = 0;
                        return fadeOut;
                    }
            }
            // Reached for any kind not handled above.
            return null;

        }

        #endregion
    }
}
