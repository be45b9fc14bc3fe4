/*
 * Sweeps a pie or donut open by interpolating its begin and end angles and pushing them to the
 * owning PieChart on every tick. NaN marks an angle as unset. On start, unset angles default so
 * the begin angle stays at the series' begin angle and the end angle opens from there to the
 * series' end angle.
 */
using System;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class PieDonutAngleAnimator : ProgressAnimator
    {
        public PieDonutAngleAnimator()
        {
            BeginAngleFrom = double.NaN;
            BeginAngleTo = double.NaN;

            EndAngleFrom = double.NaN;
            EndAngleTo = double.NaN;
        }

        public Series Series { get; set; }

        public double BeginAngleFrom { get; set; }

        public double BeginAngleTo { get; set; }

        public double EndAngleFrom { get; set; }

        public double EndAngleTo { get; set; }

        public override void SetStatus(AnimationStatus status)
        {
			if (status == AnimationStatus.Begin)
            {
                // Defaults are stored back into the properties, so a later start on the same
                // instance reuses them instead of reading the series again.
                if (double.IsNaN(BeginAngleFrom))
                {
                    BeginAngleFrom = Series.BeginPieDonutAngle;
                }

                if (double.IsNaN(BeginAngleTo))
                {
                    BeginAngleTo = BeginAngleFrom;
                }

                if (double.IsNaN(EndAngleFrom))
                {
                    EndAngleFrom = BeginAngleFrom;
                }

                if (double.IsNaN(EndAngleTo))
                {
                    EndAngleTo = Series.EndPieDonutAngle;
                }
            }

            base.SetStatus(status);
        }

        public override void HandleProgress(double p)
        {
            // Only the pie series with Index 0 drives the chart, so SetAnglesAndRefresh runs once
            // per tick. With angles 0 to 360 and p = 0.25, the end angle is 90.
            if ((Series as PieSeries) != null && (Series as PieSeries).Index == 0) 
            {
                PieChart chart = Series.OwningChart as PieChart;
                
                double beginAngle = p * BeginAngleTo + (1 - p) * BeginAngleFrom;
                double endAngle = p * EndAngleTo + (1 - p) * EndAngleFrom;

                chart.SetAnglesAndRefresh(beginAngle, endAngle);
            }
        }
    }
}
