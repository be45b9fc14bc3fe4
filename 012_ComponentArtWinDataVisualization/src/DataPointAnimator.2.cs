/*
 * Static factory that turns a DataPointAnimationKind into an animator for a data point's main or
 * annotation visual. GetMainAnimator special-cases growing bubbles and markers with a scale-in
 * from the visual's origin. Every other request goes through GetAnimator, which builds a growing,
 * bouncing, dropping, fade-in or fade-out animator aimed at the given visual, and returns null for
 * any other kind.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;


	internal class DataPointAnimator {        

        private static System.Random random = new System.Random(7);
        
        internal static Animator GetScaleInMarkerAnimator(DataPoint dataPoint) {
            Series series = dataPoint.Series;
            ChartBase chart = series.OwningChart;
            double xLeft = dataPoint.X0Target;
            double xRight = dataPoint.X1Target;               
            double yTop = dataPoint.Y1Target;               
            
            // The center (0,0) is the element's own top-left corner, so the marker grows out from
            // there.
            ScaleInAnimator animator = new ScaleInAnimator { CenterX = 0, CenterY = 0, TargetObject = dataPoint.MainVisual };

            return animator;
        }

        internal static Animator GetAnnotationAnimator(DataPointAnimationKind kind, DataPoint dataPoint) {
            return DataPointAnimator.GetAnimator(kind, dataPoint, dataPoint.AnnotationVisual);
        }

        internal static Animator GetMainAnimator(DataPointAnimationKind kind, DataPoint dataPoint) {
            // Only Growing is special-cased, and only for the Bubble and Marker chart kinds; all
            // other kinds use the stretch-based growing animator.
            if (kind == DataPointAnimationKind.Growing) {
                if (dataPoint.Series.ActualChartKind == ChartKind.Bubble ||
                    dataPoint.Series.ActualChartKind == ChartKind.Marker) {
                    return GetScaleInMarkerAnimator(dataPoint);
                }
            }
            return DataPointAnimator.GetAnimator(kind, dataPoint, dataPoint.MainVisual);
        }

        private static Animator GetAnimator(DataPointAnimationKind kind, DataPoint dataPoint, FrameworkElement dataPointVisual) {
			Series series = dataPoint.Series;
			ChartBase chart = series.OwningChart;
                                   
			switch (kind) {
				case DataPointAnimationKind.Growing:
                    Animator growingAnimator = new BarGrowingAnimator(dataPoint);
                    // The constructor targets MainVisual; this line redirects the animator to the
                    // visual passed in, such as the annotation.
                    growingAnimator.TargetObject = dataPointVisual;
                    return growingAnimator;
				case DataPointAnimationKind.Bouncing:                          
                    return new BarBouncingAnimator(dataPoint){ TargetObject = dataPointVisual };

                case DataPointAnimationKind.Dropping:
				    // Dropping, FadeIn and FadeOut return null when the visual is absent, so
				    // callers must accept a null animator.
				    if (dataPointVisual == null) return null;
                    DroppingAnimator droppingAnimator = new DroppingAnimator();
                    droppingAnimator.Duration = 1000;
				    double left = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
				    double top = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
				    // The drop starts at the point's canvas x, two plot heights above the top, and
				    // lands on its current canvas position.
				    droppingAnimator.StartPoint = new Point(left, -chart.CoordinatesMapping.Height * 2);
                    droppingAnimator.EndPoint = new Point(left, top);
                    droppingAnimator.TargetObject = dataPointVisual;
				    return droppingAnimator;

                case DataPointAnimationKind.FadeIn: 
				    if (dataPointVisual == null) return null;
                    FadeInAnimator fadeInAnimator = new FadeInAnimator();
                    fadeInAnimator.TargetObject = dataPointVisual;
					return fadeInAnimator;

                case DataPointAnimationKind.FadeOut:
                    if (dataPointVisual == null) return null;
                    // Fade-out reuses the fade-in animator with From and To swapped to 1 and 0.
                    FadeInAnimator fadeOutAnimator = new FadeInAnimator(); 
                    fadeOutAnimator.TargetObject = dataPointVisual;
                    fadeOutAnimator.From = 1;
                    fadeOutAnimator.To = 0;
                    return fadeOutAnimator;

				default: break;
			}
			return null;
		}               
	}
}
