/*
 * Defines animators for a single data point's visual. BarGrowingAnimator chooses a stretch
 * direction at construction from the chart's orientation and Y-axis reversal. BarBouncingAnimator,
 * on start, drops its visual from above the plot, with a random horizontal offset, onto the
 * visual's canvas position. ScaleInAnimator scales a FrameworkElement about a fixed center by the
 * progress value.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

    // These animators animate the passed object

    public class BarGrowingAnimator: StretchAnimator {
        private  DataPoint dataPoint;

        public BarGrowingAnimator(DataPoint dataPoint) : base() {
            this.dataPoint = dataPoint;         
            TargetObject = dataPoint.MainVisual;

            ChartBase chart = dataPoint.Chart;
            // Bars grow from the baseline. Vertical charts start from the bottom, or the top when
            // the Y axis is reversed; horizontal charts start from the left, or the right when it
            // is reversed.
            if (!chart.IsHorizontal) {
                if (chart.YAxis.Reversed) {
                    StretchKind = StretchAnimator.Kind.StartFromTop; 
                } else {
                    // chart.YAxis.Reversed == false
                    StretchKind = StretchAnimator.Kind.StartFromBottom; 
                }
            } else {
                // chart.IsHorizontal == true
                if (chart.YAxis.Reversed) {
                    // reversed
                    StretchKind = StretchAnimator.Kind.StartFromRight;   
                } else {
                    StretchKind = StretchAnimator.Kind.StartFromLeft;   
                }
            }
            
        }
    }    

    public class BarBouncingAnimator: BouncingAnimator {
        private DataPoint dataPoint;
        /// <summary>
        /// The fixed seed is shared by every instance, so the sequence of horizontal offsets
        /// repeats on each run of the process.
        /// </summary>
        private static  System.Random rnd = new System.Random(13);

        public BarBouncingAnimator(DataPoint dataPoint) : base() { 
            this.dataPoint = dataPoint;
            Duration = 1000;
        }

        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Started) {
                // MainVisual is read at start rather than at construction, so the visual present
                // when the animation starts is the one that moves.
                TargetObject = dataPoint.MainVisual;

                ChartBase chart = dataPoint.Chart;
                double left = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
                double top = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
                double height = chart.CoordinatesMapping.Height;
                double width = chart.CoordinatesMapping.Width;

                double rnd1 = rnd.NextDouble();
                // The start x lies within a quarter of the plot width either side of the bar: for
                // width 400 and rnd1 0.75 it is left + 50. The start y is two plot heights above
                // the top.
                StartPoint = new Point(left + (rnd1 - 0.5) * width / 2, -height * 2);
                EndPoint = new Point(left, top);
            } 

            base.SetStatus(status);
        }
    }
    
    public class ScaleInAnimator: ProgressAnimator {
        public ScaleInAnimator() {
        }

        public double CenterX { get; set; }
        public double CenterY { get; set; }

        /// <summary>
        /// A target that is not a FrameworkElement leaves the status unforwarded, so the base never
        /// receives it.
        /// </summary>
        public override void SetStatus (AnimationStatus status) {
            FrameworkElement element = TargetObject as FrameworkElement;
            if (element == null) return;
                             
            base.SetStatus(status);
		}
				
		public override void HandleProgress (double p) {
            FrameworkElement element = TargetObject as FrameworkElement;
            if (element == null) return;

            // Each frame a fresh transform replaces any existing RenderTransform. At p 0 the
            // element collapses onto (CenterX, CenterY); at p 1 it shows at full size.
            element.RenderTransform = new ScaleTransform { ScaleX = p, ScaleY = p, CenterX = CenterX, CenterY = CenterY };
		}
	}
}
