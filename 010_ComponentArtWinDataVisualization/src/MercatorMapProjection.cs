/*
 * Keeps longitude and projects latitude by the Mercator formula. Latitude is first clamped to
 * MinLatitude..MaxLatitude (defaults -60 and 88) so the result stays finite, and each setter
 * raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Specifies a MapProjection based on a conversion of latitude and longitude via Mercator projection.
    /// </summary>
    public class MercatorMapProjection : MapProjection
    {
        double _minAngle = -60;
        double _maxAngle = 88;

        public double MinLatitude
        {
            get
            {
                return _minAngle;
            }
            set
            {
                _minAngle = value;
                OnPropertyChanged(new PropertyChangedEventArgs("MinLatitude"));
            }
        }

        public double MaxLatitude
        {
            get
            {
                return _maxAngle;
            }
            set
            {
                _maxAngle = value;
                OnPropertyChanged(new PropertyChangedEventArgs("MaxLatitude"));
            }
        }

        public override Point Convert(Point p)
        {
            // y = ln(tan(45° + lat/2)), converted back to degrees. Latitude 45 gives ln(tan 67.5°)
            // = ln 2.414 = 0.881 rad, which is 50.5.
            return new Point(p.X, Math.Log(Math.Tan(Math.PI / 4 + Math.Max(MinLatitude, Math.Min(MaxLatitude,p.Y)) * Math.PI / 360)) * 180 / Math.PI);   
        }
    }
}
