/*
 * Dimension that holds a cube's measure groups and measures. Both lists start empty and cannot be
 * replaced, only filled, and they raise no change events.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MeasureDimension : DimensionBase
    {
        public MeasureDimension()
        {
            this.MeasureGroups = new List<MeasureGroup>();
            this.Measures = new List<Measure>();
        }

        public List<MeasureGroup> MeasureGroups
        {
            get;
            private set;
        }

        public List<Measure> Measures
        {
            get;
            private set;
        }
    }
}
