/*
 * Keeps longitude and maps latitude to 1.25·ln(tan(45° + 0.4·lat)) in degrees. Latitude 45 gives
 * 1.25·ln(tan 63°) ≈ 0.843 rad ≈ 48.3.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Miller projection.
    /// </summary>
    public class MillerMapProjection : MapProjection
    {
        public override Point Convert(Point p)
        {
            return new Point(p.X, 1.25 * 
                Math.Log(Math.Tan(Math.PI / 4 + 0.4 * p.Y * Math.PI / 180)) * 180 / Math.PI );
        }
    }
}
