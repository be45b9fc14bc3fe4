/*
 * Scales longitude by a length factor read from a 5-degree table of absolute latitude and leaves
 * latitude unchanged, so meridians draw in toward the poles.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Robinson projection.
    /// </summary>
    public class RobinsonMapProjection : MapProjection
    {
        /// <summary>
        /// Length factors by latitude, in 5 degree steps from 0 through 90.
        /// </summary>
        Dictionary<double, double> _table =  new Dictionary<double, double>()
        {
            {0.0,1.0000},
            {5.0, .9986},
            {10.0, .9954},
            {15.0, .9900},
            {20.0, .9822},
            {25.0, .9730},
            {30.0, .9600},
            {35.0, .9427},
            {40.0, .9216},
            {45.0, .8962},
            {50.0, .8679},
            {55.0, .8350},
            {60.0, .7986},
            {65.0, .7597},
            {70.0, .7186},
            {75.0, .6732},
            {80.0, .6213},
            {85.0, .5722},
            {90.0, .5322}
        };

        public override Point Convert(Point p)
        {
            double x = p.X;
            double y = Math.Abs(p.Y);
            // The absolute latitude is floored to a multiple of 5, then the factor is blended
            // toward the next row. Latitude -37 uses rows 35 and 40: 0.9427 + (0.9216 -
            // 0.9427)·0.4 = 0.93426, so longitude 100 becomes 93.4. At 90 there is no next row to
            // blend.
            double fLowerLatitude = y - y % 5;
            double fDegreeRecordAdjuster = _table[fLowerLatitude];
            if (fLowerLatitude < 90)
                fDegreeRecordAdjuster += (_table[fLowerLatitude + 5] - fDegreeRecordAdjuster) * ((y - fLowerLatitude) / 5);
            return new Point(x * fDegreeRecordAdjuster, p.Y);
        }
    }
}
