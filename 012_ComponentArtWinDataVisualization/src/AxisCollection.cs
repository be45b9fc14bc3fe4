using System.Collections.ObjectModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a collection of Y1 and Y2 axes, used by
    /// the axes chart object.
    /// </summary>
    public class AxisCollection : Collection<Axis>
    {
        /// <summary>
        /// Gets a Axis in the collection based on its name.
        /// </summary>
        /// <param name="name">
        /// The name of the axis.
        /// </param>
        /// <returns>
        /// The Axis with the given ID or null if no
        /// such axis exists.
        /// </returns>
        public Axis this[string name]
        {
            get
            {
                // Linear scan by Id; the first match wins, and a null name matches an axis whose
                // Id is null.
                for (int i = 0; i < this.Count; i++)
                {
                    if (name == this[i].Id)
                        return this[i];
                }
                return null;
            }
        }

        /// <summary>
        /// Combines axes with the same name into one. We need this because we 
        /// do not want users to have to define the axes in the chart they are needed
        /// to enable data binding styles, otherwise, binding array would have to match
        /// one-to-one with the axes in the chart. 
        /// </summary>
        internal void CombineSameNameAxes()
        {
            // The upper bound is re-read each pass because duplicates are removed in place, and i
            // advances only when no duplicate is left.
            for (int i = 0; i < this.Count - 1; )
            {
                int j = i + 1;
                bool foundSameAxis = false;
                for (; j < this.Count; j++)
                {
                    if (this[i].Id == this[j].Id)
                    {
                        // A later axis with the same Id is folded into the earlier one, so the
                        // earliest axis is kept and later set values override it.
                        this[i].UpdateFrom(this[j]);
                        foundSameAxis = true;
                        break;
                    }
                }

                // remove the axis with the same id
                if (foundSameAxis)
                {
                    // Only the first duplicate is removed per pass; the same i is checked again,
                    // so three axes with one Id take two passes to merge into one.
                    this.RemoveAt(j);
                }
                else
                {
                    i++;
                }
            }
        }
    }
} // namespace ComponentArt.Win.DataVisualization.Charting
