/*
 * A cube's name and caption and its dimensions, the measure dimension among them.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Cube
    {
        public Cube()
        {
            this.Dimensions = new List<DimensionBase>();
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

        public List<DimensionBase> Dimensions
        {
            get;
            private set;
        }
    }
}
