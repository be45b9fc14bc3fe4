/*
 * Treats several closed polygons as one shape. A point is inside when any member contains it.
 * Thickening maps each member separately through SimpleLine, and the geometry gives each member
 * its own figure in one PathGeometry.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    // MultiPolygon is a collection of SinglePolygon objects which form closed shape having a hole.
    // Polygons must not intersect.
    // Polygons could be added in any order.

    internal class MultiPolygon : Collection<SinglePolygon>
    {
        public MultiPolygon()
            : base()
        {
        }
        public MultiPolygon(SinglePolygon sPol)
            : this()
        {
            Add(sPol);
        }
        internal bool HasInside(Point p)
        {
            foreach (SinglePolygon pol in this)
                if (pol.HasInside(p))
                    return true;
            return false;
        }

        /// <summary>
        /// The result has one polygon per input polygon, in the same order.
        /// </summary>
        internal MultiPolygon GetThickMultiPolygon(double thicknes)
        {
            MultiPolygon thickMultiPolygon = new MultiPolygon();
            foreach (SinglePolygon pol in this)
            {
                var sLine = pol.ConvertToSimpleLine();
                var thSL = sLine.CreateThickLine(thicknes);
                SinglePolygon thPol = SinglePolygon.GetFromSimpleLine(thSL);
                thickMultiPolygon.Add(thPol);
            }
            return thickMultiPolygon;
        }

        internal Geometry GetGeometry()
        {
            // Under the PathGeometry default even-odd fill, a member lying inside another is left
            // unfilled, which is how a hole appears.
            PathGeometry pg = new PathGeometry();
            foreach (SinglePolygon pol in this)
                pg.Figures.Add(pol.GetPathFigure());
            return pg;
        }
    }
}
