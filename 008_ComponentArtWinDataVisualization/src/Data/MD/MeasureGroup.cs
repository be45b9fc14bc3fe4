/*
 * Groups measures under a name, caption and description, with a link back to its measure
 * dimension. Measures starts empty, cannot be replaced and raises no change events.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MeasureGroup
    {
        public MeasureGroup()
        {
            this.Measures = new List<Measure>();
        }

        public string Name
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public MeasureDimension ParentDimension
        {
            get;
            set;
        }

        /// <summary>
        /// Adding a measure here does not set that measure's ParentMeasureGroup; the caller keeps
        /// the two in step.
        /// </summary>
        public List<Measure> Measures
        {
            get;
            private set;
        }
    }
}
