/*
 * A regular cube dimension with its hierarchies. The list starts empty and is filled by whoever
 * builds the cube.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Dimension : DimensionBase
    {
        public Dimension()
        {
            this.Hierarchies = new List<Hierarchy>();
        }

        public List<Hierarchy> Hierarchies
        {
            get;
            private set;
        }
    }
}
