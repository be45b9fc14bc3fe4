/*
 * Animates a pie series through one slot in the inherited SubAnimators list: nothing, an angle
 * sweep, or a per-slice fade-in. A type string chooses the animator, and "default" defers the
 * choice. When the status becomes Begin, a deferred default turns into the angle sweep for Pie and
 * Donut and the fade-in otherwise. At the same point, the angle animator gets the series, or the
 * fade-in composite is refilled from the current data points.
 */
using System;
using System.ComponentModel;
using System.Windows;


namespace ComponentArt.Win.DataVisualization.Charting
{
	[TypeConverter(typeof(PieSeriesAnimatorTypeConverter))]
	public class PieSeriesAnimator : SeriesAnimator 
	{
		#region Protected members

		/// <summary>
		/// This is the index of the slice animator in SubAnimators, taken as the list count before
		/// the constructor adds its placeholder.
		/// </summary>
		private int slicesSlot;
		private ComponentArt.Win.DataVisualization.Utils.CompositeAnimator CA;
		/// <summary>
		/// This is true while the animation kind is still to be resolved at Begin.
		/// </summary>
		private bool isDefault = true;
		#endregion

		#region Constructor

		public PieSeriesAnimator()
		{
			slicesSlot = SubAnimators.Count;
			SubAnimators.Add(new ComponentArt.Win.DataVisualization.Utils.EmptyAnimator());
		}

		public static PieSeriesAnimator Create(String animatorType)
		{
			// Input is trimmed and lowercased here and again in SetType, so " Angle " selects the
			// angle animator.
			animatorType = animatorType.Trim().ToLower();
			PieSeriesAnimator a = new PieSeriesAnimator();
			a.SetType(animatorType);
			return a;
		}

		public void SetType(String animatorType)
		{
			animatorType = animatorType.Trim().ToLower();
			// Any unrecognized string falls through to "default".
			if (animatorType == "none")
			{
				SubAnimators[0] = new ComponentArt.Win.DataVisualization.Utils.EmptyAnimator();
				SubAnimators[1] = new ComponentArt.Win.DataVisualization.Utils.EmptyAnimator();
			}
			else if (animatorType == "default")
			{
				// This returns early without touching SubAnimators, so isDefault stays true until
				// SetStatus resolves it.
				isDefault = true;
				return;
			}
			else if (animatorType == "angle")
			{
				CreateAngleAnimator();
			}
			else if (animatorType == "fadein")
			{
				CreateFadeInAnimator();
			}
			else
				{ SetType("default"); return; }
			isDefault = false;
		}

		public override void SetStatus(ComponentArt.Win.DataVisualization.Utils.Animator.AnimationStatus status)
		{
			if (status == AnimationStatus.Begin && Series != null)
			{
				// This is true only for the Pie and Donut kinds, not for their 2D forms.
				bool isActualDonut = (Series.Chart as PieChart).ChartKind == PieChartKind.Donut || (Series.Chart as PieChart).ChartKind == PieChartKind.Pie;
				// The deferred default resolves once the status is Begin: Pie and Donut sweep
				// by angle, other kinds fade in.
				if (isDefault)
					SetType(isActualDonut ? "angle" : "fadein");
				if (SubAnimators[1] is PieDonutAngleAnimator)
				{
					(SubAnimators[1] as PieDonutAngleAnimator).Series = Series;
				}
				else
				{
					// Fade-in members are rebuilt on each Begin, so they always match the
					// current data points.
					PopulateFadeInAnimator();
				}
			}
			base.SetStatus(status);
		}


		#endregion

		#region DataPointAnimationOverlap DependencyProperty

		public static readonly DependencyProperty DataPointAnimationOverlapProperty =
			DependencyProperty.Register("DataPointAnimationOverlap",
				typeof(double),
				typeof(PieSeriesAnimator),
				new PropertyMetadata(SeriesAnimator.DefaultDataPointAnimationOverlap, OnDataPointAnimationOverlapChanged));

		public double DataPointAnimationOverlap
		{
			get { return (double)GetValue(DataPointAnimationOverlapProperty); }
			set { SetValue(DataPointAnimationOverlapProperty, value); }
		}

		private static void OnDataPointAnimationOverlapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			PieSeriesAnimator seriesAnimator = (PieSeriesAnimator)o;
		}
		#endregion

		private void CreateAngleAnimator()
		{
			SubAnimators[slicesSlot] = new PieDonutAngleAnimator() { Series = Series };
		}

		private void CreateFadeInAnimator()
		{
			// The composite starts empty; PopulateFadeInAnimator fills it at Begin.
			CA = new ComponentArt.Win.DataVisualization.Utils.CompositeAnimator { Duration = 1000 }; 
			SubAnimators[slicesSlot] = CA;
		}

		/// <summary>
		/// This does nothing when no fade-in composite exists, and it fills the composite only for
		/// the Pie2D and Donut2D kinds. It clears the composite and adds one fade-in per data point
		/// on that point's main visual, then applies DataPointAnimationOverlap between members.
		/// </summary>
		private void PopulateFadeInAnimator()
		{
			if (Series == null || CA == null)
				return;
			if((Series.OwningChart as PieChart).ChartKind == PieChartKind.Donut2D || (Series.OwningChart as PieChart).ChartKind == PieChartKind.Pie2D)
			{
				CA.Clear();
				for (int i = 0; i < DataPoints.Count; i++)
				{
					ComponentArt.Win.DataVisualization.Utils.FadeInAnimator c = new ComponentArt.Win.DataVisualization.Utils.FadeInAnimator { TargetObject = DataPoints[i].MainVisual };
					CA.Add(c);
				}
				CA.SetMembersOverlap(DataPointAnimationOverlap);
			}
		}

		private DataPointCollection DataPoints
		{
			get { return this.Series.DataPoints; }
		}
	}
}
