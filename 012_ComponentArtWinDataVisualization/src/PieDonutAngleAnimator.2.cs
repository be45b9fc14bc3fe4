using System;
using System.Security;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// An Animator class that animates the range of angles covered by a Pie or Donut series.
    /// </summary>
    /// <remarks>
    /// In the current implementation (2010.4xxx), it is functional only for the first series of a pie chart.
    /// </remarks>
    public class PieDonutAngleAnimator : ProgressAnimator
    {
        /// <summary>
        /// Initializes a new instance of a PieDonutAngleAnimator class.
        /// </summary>
        [SecurityCritical, SecuritySafeCritical]
        public PieDonutAngleAnimator()
        {
            // NaN marks an angle as unset; SetStatus(From) replaces it with a default taken from
            // the series.
            this.BeginAngleFrom = double.NaN;
            this.BeginAngleTo = double.NaN;
            this.EndAngleFrom = double.NaN;
            this.EndAngleTo = double.NaN;
        }

        /// <summary>
        /// Gets or sets the series involved in the animator.
        /// </summary>
        public Series Series
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the 'from' value of the BeginAngle property.
        /// </summary>
        public double BeginAngleFrom
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the 'to' value of the BeginAngle property.
        /// </summary>
        public double BeginAngleTo
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the 'from' value of the EndAngle property.
        /// </summary>
        public double EndAngleFrom
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the 'to' value of the EndAngle property.
        /// </summary>
        public double EndAngleTo
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        [SecurityCritical, SecuritySafeCritical]
        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.From)
            {
                // Order matters: BeginAngleTo and EndAngleFrom default to the resolved
                // BeginAngleFrom, so it must be filled first. With all four unset, the sweep grows
                // from an empty arc at the begin angle to the series' full range.
                if (double.IsNaN(this.BeginAngleFrom))
                    this.BeginAngleFrom = this.Series.BeginPieDonutAngle;
                if (double.IsNaN(this.BeginAngleTo))
                    this.BeginAngleTo = this.BeginAngleFrom;
                if (double.IsNaN(this.EndAngleFrom))
                    this.EndAngleFrom = this.BeginAngleFrom;
                if (double.IsNaN(this.EndAngleTo))
                    this.EndAngleTo = this.Series.EndPieDonutAngle;
            }
            base.SetStatus(status);
        }

        [SecurityCritical, SecuritySafeCritical]
        public override void HandleProgress(double p)
        {
            PieSeries pieSeries = this.Series as PieSeries;
            // Only a PieSeries at index 0 is animated; any other series ignores progress.
            if (pieSeries != null && pieSeries.Index == 0)
            {
                PieChart pieChart = this.Series.OwningChart as PieChart;
                // Linear interpolation: with p = 0.25, From 0 and To 360 give 90.
                double beginAngle = p * this.BeginAngleTo + (1 - p) * this.BeginAngleFrom;
                double endAngle = p * this.EndAngleTo + (1 - p) * this.EndAngleFrom;
                pieChart.SetAnglesAndRefresh(beginAngle, endAngle);
            }
        }
    }
}
