/*
 * Chooses and configures the entrance animation for a chart data point. GetAnimator(DataPoint)
 * reads the series' animation kind. When that kind is Default it falls back to GetDefaultAnimator,
 * which maps the series' chart kind to Growing or Bouncing. Both paths end in GetAnimator(kind,
 * dataPoint), which builds an animator around the point's MainVisual. The bouncing and dropping
 * animators read the visual's Canvas.Left and Canvas.Top, so the visual must already be placed
 * before they are requested. BarGrowingAnimator picks its stretch direction from the chart
 * orientation and whether the Y axis is reversed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.Silverlight.Visualization.Charting;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    public class DataPointAnimator
    {
        /// <summary>
        /// Shared by all bouncing animators; the fixed seed makes the sequence of sideways start
        /// offsets repeat from one run to the next.
        /// </summary>
        static Random random = new Random(7);

        /// <summary>
        /// Bar-like, marker and financial kinds grow, bubbles bounce, and pie and doughnut kinds
        /// grow. Auto, None and any other kind get null, meaning no animation.
        /// </summary>
        internal static Animator GetDefaultAnimator(DataPoint dataPoint)
        {
            Series series = dataPoint.Series;
            Chart chart = series.OwningChart;
            ChartKind chartKind = series.ActualChartKind;
            switch (chartKind)
            {
                case ChartKind.Block:
                case ChartKind.Cylinder:
                case ChartKind.RoundedBlock:
                case ChartKind.Rectangle:
                case ChartKind.Marker:
                case ChartKind.Candlestick:
                case ChartKind.OpenHighLowClose:
                    {
                        return GetAnimator(DataPointAnimationKind.Growing, dataPoint);
                    }
                case ChartKind.Bubble:
                    {
                        return GetAnimator(DataPointAnimationKind.Bouncing, dataPoint);
                    }
                case ChartKind.Pie:
                case ChartKind.Pie2D:
                case ChartKind.Doughnut:
                case ChartKind.Doughnut2D:
                    {
                        return GetAnimator(DataPointAnimationKind.Growing,dataPoint);
                    }

                case ChartKind.Auto:
                case ChartKind.None:
                default:
                    {
                        break;
                    }
            }



            return null;
        }

        /// <summary>
        /// The series setting wins unless it is Default, in which case the chart kind decides; the
        /// result may be null.
        /// </summary>
        internal static Animator GetAnimator(DataPoint dataPoint)
        {
            Series series = dataPoint.Series;
            if (series.ActualDataPointAnimation == DataPointAnimationKind.Default)
            {
                return GetDefaultAnimator(dataPoint);
            }
            return GetAnimator(dataPoint.Series.ActualDataPointAnimation, dataPoint);
        }

        /// <summary>
        /// Kinds not listed give null. Only Bouncing and Dropping set a 1000 ms duration; the fade
        /// animators keep their own defaults.
        /// </summary>
        internal static Animator GetAnimator(DataPointAnimationKind kind, DataPoint dataPoint)
        {
            Series series = dataPoint.Series;
            Chart chart = series.OwningChart;
            switch (kind)
            {
                case DataPointAnimationKind.Growing:
                    {
                        return new BarGrowingAnimator(dataPoint); 
                    }
                case DataPointAnimationKind.Bouncing:
                    {
                        BouncingAnimator animator = new BouncingAnimator();
                        animator.TargetObject = dataPoint.MainVisual;
                        animator.EasingFunction = null;

                        animator.DesiredDurationMs = 1000;

                        double left = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
                        double top = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
                        double height = chart.Coordinates.ChartHeight;
                        double width = chart.Coordinates.ChartWidth;
                        double factor = random.NextDouble();
                        // Starts one chart height above the top, shifted sideways by up to a
                        // quarter of the chart width either way. E.g. width 400 gives left + 50
                        // for factor 0.75 and left - 80 for factor 0.1.
                        animator.StartPoint = new Point(left + (factor - 0.5) * width / 2, -height);
                        animator.EndPoint = new Point(left, top);

                        return animator;
                    }
                case DataPointAnimationKind.Dropping:
                    {
                        DroppingAnimator animator = new DroppingAnimator();
                        animator.EasingFunction = null;

                        animator.DesiredDurationMs = 1000;

                        double left = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
                        double top = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
                        // Falls straight down from one chart height above the top to the placed
                        // position.
                        animator.StartPoint = new Point(left, -chart.Coordinates.ChartHeight);
                        animator.EndPoint = new Point(left, top);
                        animator.TargetObject = dataPoint.MainVisual;
                        return animator;
                    }
                case DataPointAnimationKind.FadeIn:
                    {
                        FadeInAnimator animator = new FadeInAnimator();
                        animator.TargetObject = dataPoint.MainVisual;
                        animator.EasingFunction = null;
                        return animator;
                    }
                case DataPointAnimationKind.FadeOut:
                    {
                        // Reuses FadeInAnimator with From and To set to run from 1 to 0.
                        FadeInAnimator animator = new FadeInAnimator();
                        animator.TargetObject = dataPoint.MainVisual;
                        animator.From = 1;
                        animator.To = 0;
                        return animator;
                    }
                default:
                    {
                        return null;
                    }
            }
        }


    }

    /// <summary>
    /// The constructor sets the target and stretch kind once, so later changes to orientation or
    /// axis reversal do not reach an existing animator.
    /// </summary>
    public class BarGrowingAnimator : StretchAnimator
    {
        private DataPoint dataPoint;

        public BarGrowingAnimator(DataPoint dataPoint)
        {
            this.dataPoint = dataPoint;
            TargetObject = dataPoint.MainVisual;
            Chart chart = dataPoint.Chart;
            // Vertical charts use the top-edge kinds and horizontal charts the left-edge kinds; a
            // reversed Y axis switches from the grow-out kind to the shrink-in kind.
            if (chart.Orientation == Orientation.Vertical)
            {
                if (chart.YAxis.Reversed)
                {
                    StretchKind = StretchAnimator.Kind.ShrinkInTopNegative;
                }
                else
                {
                    StretchKind = StretchAnimator.Kind.GrowOutTopNegative;
                }
            }
            else
            {
                if (chart.YAxis.Reversed)
                {
                    StretchKind = StretchAnimator.Kind.ShrinkInLeftPositive;
                }
                else
                {
                    StretchKind = StretchAnimator.Kind.GrowOutLeftPositive;
                }
            }
        }
    }

}
