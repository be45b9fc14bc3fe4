/*
 * Lambert conformal conic projection with standard parallels 30 and 60 by default and an Origin
 * whose X is the central longitude and whose Y is the latitude placed at y = 0. Like the Albers
 * class, it converts degrees to radians, applies the cone formulas and scales x and y back by
 * 180/π; each setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Lambert conformal conic projection.
    /// </summary>
    public class LambertConformalConicMapProjection : MapProjection
    {
        double _firstStandardParallel = 30;
        double _secondStandardParallel = 60;
        Point _origin = new Point(0.0, 0.0);

        public double FirstStandardParallel
        {
            get
            {
                return _firstStandardParallel;
            }
            set
            {
                _firstStandardParallel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FirstStandardParallel"));
            }
        }

        public double SecondStandardParallel
        {
            get
            {
                return _secondStandardParallel;
            }
            set
            {
                _secondStandardParallel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SecondStandardParallel"));
            }
        }

        public Point Origin
        {
            get
            {
                return _origin;
            }
            set
            {
                _origin = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Origin"));
            }
        }

        public override Point Convert(Point p)
        {
            double lon = p.X * Math.PI / 180;
            double lon0 = Origin.X * Math.PI / 180;
            double lat1 = p.Y * Math.PI / 180;
            double lat00 = Origin.Y * Math.PI / 180;
            double lat01 = FirstStandardParallel * Math.PI / 180;
            double lat02 = SecondStandardParallel * Math.PI / 180;

            // n is the cone constant ln(cos φ1 / cos φ2) / ln(tan(45°+φ2/2) / tan(45°+φ1/2)). With
            // 30 and 60 it is ln 1.732 / ln 2.155 = 0.549 / 0.768 ≈ 0.716. Equal parallels give
            // 0/0.
            double n = Math.Log(Math.Cos(lat01) / Math.Cos(lat02)) / 
                Math.Log(Math.Tan(Math.PI/4 + lat02/2) / Math.Tan(Math.PI/4 + lat01/2));
            // Common factor cos φ1 · tan^n(45° + φ1/2) / n, shared by both radii.
            double fWest = Math.Cos(lat01) * 
                Math.Pow(Math.Tan(Math.PI/4 + lat01/2), n) / n;
            // P is the radius for the point's latitude and P0 the radius for Origin.Y. At latitude
            // -90 the cotangent term, and therefore P, becomes infinite.
            double P = fWest * Math.Pow(1/Math.Tan(Math.PI/4 + lat1/2), n);
            double P0 = fWest * Math.Pow(1/Math.Tan(Math.PI/4 + lat00/2), n);

            // θ turns the longitude offset from Origin.X into a cone angle. x and y place the
            // point on the flattened cone, with y measured from the Origin.Y arc.
            double θ = n * (lon - lon0);
            double x = P * Math.Sin(θ);
            double y = P0 - P * Math.Cos(θ);

            return new Point(x * 180 / Math.PI, y * 180 / Math.PI);
        }
    }
}
