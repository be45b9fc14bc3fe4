/*
 * Animates a pie or doughnut series' begin and end angles by linear interpolation. NaN marks an
 * endpoint that the Prepared status fills in from the series.
 */
using System;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	public class PieDoughnutAngleAnimator : ProgressAnimator
	{
		public PieDoughnutAngleAnimator()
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
		
		/// <summary>
		/// Series must be set before Prepared arrives. With nothing set, the begin angle stays
		/// fixed and the end angle sweeps from the begin angle out to the series' end angle.
		/// </summary>
		public override void SetStatus(Animator.AnimationStatus status)
		{
			if (status == Animator.AnimationStatus.Prepared)
			{
				if (Double.IsNaN(BeginAngleFrom))
					BeginAngleFrom = Series.BeginPieDoughnutAngle; 
				if (Double.IsNaN(BeginAngleTo))
					BeginAngleTo = BeginAngleFrom;

				if (Double.IsNaN(EndAngleFrom))
					EndAngleFrom = BeginAngleFrom; 
				if (Double.IsNaN(EndAngleTo))
					EndAngleTo = Series.EndPieDoughnutAngle;
			}
			else
			{
				// Any other status snaps to the final angles and then detaches the series, so
				// later HandleProgress calls change nothing.
				HandleProgress(1);
				this.Series = null;
			}

			base.SetStatus(status);
		}

		public override void HandleProgress(double p)
		{
			if (this.Series != null)
			{
				// Holds visual updates while both angles change, then restores the caller's
				// previous setting. Example: p 0.25 with an end range of 0 to 360 gives an end
				// angle of 90.
				bool oldHoldVisualUpdate = this.Series.HoldVisualUpdate;
				this.Series.HoldVisualUpdate = true;
				this.Series.BeginPieDoughnutAngle = p * BeginAngleTo + (1 - p) * BeginAngleFrom;
				this.Series.EndPieDoughnutAngle = p * EndAngleTo + (1 - p) * EndAngleFrom;
				this.Series.HoldVisualUpdate = oldHoldVisualUpdate;
			}
		}
	}
};
