/*
 * Albers conic projection with two standard parallels (defaults 0 and 60) and an Origin whose X is
 * the central longitude and whose Y is the latitude placed at y = 0. Inputs in degrees are
 * converted to radians, projected, and scaled back by 180/π, and every setter raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Albers projection.
    /// </summary>
    public class AlbersMapProjection : MapProjection
    {
        double _firstStandardParallel;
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

            // n is the cone constant, the mean of the sines of the two parallels. With 0 and 60 it
            // is 0.5·(0 + 0.866) = 0.433. An n of 0 makes the radii below infinite or NaN.
            double n = 0.5 * (Math.Sin(lat01) + Math.Sin(lat02));
            double theta = n * (lon - lon0);
            // C is cos²(first parallel) + 2n·sin(first parallel). no is the radius for the point's
            // latitude and no0 the radius for Origin.Y.
            double C = Math.Pow(Math.Cos(lat01), 2) + 2 * n * Math.Sin(lat01);
            double no = Math.Sqrt(C - 2 * n * Math.Sin(lat1))/n;
            double no0 = Math.Sqrt(C - 2 * n * Math.Sin(lat00)) / n;
            // theta turns the longitude offset from Origin.X into an angle on the cone. y is
            // measured from the Origin.Y arc, so a point there with theta 0 gets y = 0.
            double x = no * Math.Sin(theta);
            double y = no0 - no * Math.Cos(theta);

            return new Point(x * 180 / Math.PI, y * 180 / Math.PI);
        }
    }
}
