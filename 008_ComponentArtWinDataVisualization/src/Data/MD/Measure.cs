/*
 * Holds descriptive data for one measure: its names, caption, description, expression, units,
 * numeric precision and scale. It also links to the measure group and measure dimension it belongs
 * to. Every property is a plain settable value with no validation or change notification.
 */
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Measure : IUniqueMember
    {
        public Measure()
        {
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

        public string UniqueName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Expression
        {
            get;
            set;
        }

        public string Units
        {
            get;
            set;
        }

        public int NumericPrecision
        {
            get;
            set;
        }

        public int NumericScale
        {
            get;
            set;
        }

        public MeasureGroup ParentMeasureGroup
        {
            get;
            set;
        }

        public MeasureDimension ParentDimension
        {
            get;
            set;
        }
    }
}
