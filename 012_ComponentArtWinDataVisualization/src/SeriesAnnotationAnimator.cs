using System;
using System.Security;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

using AnnotationAnimationKIND = ComponentArt.Win.DataVisualization.Charting.DataPointAnimationKind;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// An Animator class that aggregates and coordinates the animations of all the annotations of a series.
    /// </summary>
    public class SeriesAnnotationAnimator : CompositeAnimator
    {
        /// <summary>
        /// Initializes a new instance of a SeriesAnnotationAnimator.
        /// </summary>
        [SecuritySafeCritical]
        public SeriesAnnotationAnimator()
        {
            this.AnimationKind = AnnotationAnimationKIND.FadeIn;
            this.PointsAnimationOverlap = 0.95;
        }

        /// <summary>
        /// Gets or sets the annotation animation kind.
        /// </summary>
        public AnnotationAnimationKIND AnimationKind
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the PointsAnimationOverlap property.
        /// </summary>
        public double PointsAnimationOverlap
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }
        /// <summary>
        /// Gets or sets the series related to this animator.
        /// </summary>
        internal Series Series
        {
            
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        [SecurityCritical, SecuritySafeCritical]
        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin && Series != null)
            {
                // Animators left from an earlier Begin are discarded so points are not queued
                // twice.
                Clear();
                double pao = Math.Min(1, Math.Max(0, PointsAnimationOverlap));
                // Consecutive points overlap by pao of their own duration. For 5 points and pao
                // 0.95, the divisor is 5 - 4 * 0.95 = 1.2, so each point lasts Duration / 1.2 and
                // the last one ends exactly at Duration.
                double divisor = Series.DataPoints.Count - (Series.DataPoints.Count - 1) * pao;
                double pd = Duration / divisor;
                for (int i = 0; i < Series.DataPoints.Count; i++)
                {
                    Animator animator = DataPointAnimator.GetAnnotationAnimator(AnimationKind, Series.DataPoints[i]);

                    if (animator != null)
                    {
                        animator.Duration = pd;
                        // Each point starts (1 - pao) * pd after the previous one; with pao 1 all
                        // points start together.
                        AppendWithDelay(animator, (1 - pao) * pd);
                        // Points without an annotation animator get no slot and add no delay.
                        animator.SetStatus(status);
                    }
                }
            }
            else
            {
                base.SetStatus(status);
            }
        }
    }
}
