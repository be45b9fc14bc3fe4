using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Internal. Sets animation timing properties in series animators in a composite series.
    /// </summary>
    internal class CompositeSeriesAnimator
    {
        /// <summary>
        /// Returns the Animator with animation timing properties set for the passed in composite series.
        /// </summary>
        /// <param name="compositeSeries">The composite series whose animator timing properties are set.</param>
        /// <returns>The composite series' animator timing properties set.</returns>
        internal static Animator GetDefaultAnimator(CompositeSeries compositeSeries)
        {
            // Each sub-series animator is appended with a delay of 30% of the previous non-null
            // animator's DesiredDurationMs. The first gets 0. For example, after a 1000 ms
            // animator the next is given 300.
            CompositeAnimator c = new CompositeAnimator();
            double delay = 0;
            for (int i = 0; i < compositeSeries.SubSeries.Count; i++)
            {
                Animator a = compositeSeries.SubSeries[i].ActualAnimator;
                if (a != null)
                {
                    c.AppendWithDelay(a, delay);
                    delay = a.DesiredDurationMs * 0.3;
                }
            }

            // Null when no sub-series has an animator.
            if (c.Count == 0)
            {
                return null;
            }
            return c;
        }
    }
}
