/*
 * Bonne projection about StandardParallel (default 45). Degrees are turned into radians and
 * projected, and x and y are scaled back by 180/π; the setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Bonne projection.
    /// </summary>
    public class BonneMapProjection : MapProjection
    {
        double _standardParallel = 45;

        public double StandardParallel
        {
            get
            {
                return _standardParallel;
            }
            set
            {
                _standardParallel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("StandardParallel"));
            }
        }

        public override Point Convert(Point p)
        {
            double lat1 = p.Y * Math.PI / 180;
            double lat0 = StandardParallel * Math.PI / 180;
            double lon = p.X * Math.PI / 180;

            // phi is the radius of the arc for the point's latitude, cot(lat0) + lat0 - lat. E is
            // the angle along that arc, chosen so that the arc length phi·E equals lon·cos(lat).
            double phi = 1 / Math.Tan(lat0) + lat0 - lat1;
            double E = lon * Math.Cos(lat1) / phi;

            double x = phi * Math.Sin(E);
            // On the central meridian E is 0, so y reduces to lat - lat0 and the standard parallel
            // lies at y = 0.
            double y = 1 / Math.Tan(lat0) - phi * Math.Cos(E);

            return new Point(x * 180 / Math.PI, y * 180 / Math.PI);
        }
    }
}
