/*
 * Turns points whose X is longitude and Y is latitude into projected plane coordinates. Subclasses
 * override Convert(Point); the base returns points unchanged. Convert(Rect) builds projected
 * bounds by sampling a grid of points through Convert(Point), and caches the result keyed on the
 * input rectangle; a property change clears the cache.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Abstract notion of a MapProjection. A MapProjection is primarily responsible for
    /// how points get converted to screen positions in the map control.
    /// </summary>
    /// <example>
    /// The following example applies a LambertConformalConicMapProjection to a map.
    /// <code>
    /// &lt;map:Map.Projection&gt;
    ///     &lt;map:LambertConformalConicMapProjection /&gt;
    /// &lt;/map:Map.Projection&gt;
    /// </code>
    /// </example>
    public abstract class MapProjection : INotifyPropertyChanged
    {
        /// <summary>
        /// The last input rectangle and its projected bounds.
        /// </summary>
        Rect _originalBox;
        Rect _convertedBox;
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a point of latitude and longitude by its map projection.
        /// </summary>
        /// <remarks>
        /// Convert in EquirectangularMapProjection does not convert the specified point. Convert in 
        /// MercatorMapProjection converts the specified point from a latitude and longitude coordinate
        /// to a projection coordinate by using the Mercator projection. Convert in RobinsonMapProjection 
        /// converts the specified point from a latitude and longitude coordinate to a projection 
        /// coordinate by using the Robinson projection.
        /// </remarks>
        public virtual Point Convert(Point p)
        {
            return p;
        }

        /// <summary>
        /// Converts a rectangle of latitude and longitude by its map projection.
        /// </summary>
        /// <remarks>
        /// Converts the specified rectangle from a latitude and longitude bounding region to a projection
        /// bounding region.
        /// </remarks>
        public virtual Rect Convert(Rect r)
        {
            if (r != _originalBox)
            {
                _originalBox = r;
                _convertedBox = new Rect();

                // Eight steps per side sample 9 columns and 9 rows, both edges included. A
                // zero-size side uses step 1, so that side is sampled only once. A width of 80
                // gives x = X, X+10, …, X+80.
                double xStep = r.Width > 0 ? r.Width / 8 : 1;
                double yStep = r.Height > 0 ? r.Height / 8 : 1;

                // Inner samples catch curved edges whose extremes lie between the corners.
                for (double x = r.X; x <= r.X + r.Width; x += xStep)
                    for (double y = r.Y; y <= r.Y + r.Height; y += yStep)
                    {
                        ExtendRectToIncludePoint(out _convertedBox, _convertedBox, Convert(new Point(x, y)));
                    }
                // Added explicitly because repeated floating-point steps can stop just short of
                // Right or Bottom.
                ExtendRectToIncludePoint(out _convertedBox, _convertedBox, Convert(new Point(r.Right, r.Bottom)));
            }
            return _convertedBox;
        }

        /// <summary>
        /// Grows inRect to include p and writes the result to outRect. Points with an infinite or
        /// NaN coordinate are skipped.
        /// </summary>
        protected void ExtendRectToIncludePoint(out Rect outRect, Rect inRect, Point p)
        {
            outRect = inRect;
            if (!Double.IsInfinity(p.X) && 
                !Double.IsNaN(p.X) && 
                !Double.IsInfinity(p.Y) && 
                !Double.IsNaN(p.Y))
            {
                // An all-zero Rect means no point has been added yet, so the first point starts a
                // zero-size rectangle at itself instead of being joined with the origin.
                if (inRect != new Rect())
                {
                    outRect.Union(p);
                }
                else
                {
                    outRect = new Rect(p.X, p.Y, 0, 0);
                }
            }
        }
        #endregion

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            _originalBox = Rect.Empty;
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// Keeps the identity Convert, so degrees are used directly as plane coordinates.
    /// </summary>
    public class EquirectangularMapProjection : MapProjection
    {
    }
}
